/*
 * Drives the switch between edit and simulation modes for the whole scene. It keeps an inactive
 * clone of the assembly, taken on entering simulation mode, and swaps that clone back in when
 * editing or resetting, while toggling the edit and simulation panels. Mode changes reach other
 * scripts through four static events; the camera and graph scripts subscribe, so starting a run
 * raises OnSimulate to begin camera tracking and plotting, and stopping raises OnSimulateEnd. It
 * also places new objects into the assembly, tracks the edit tool chosen in a dropdown, writes
 * projectile readouts and shows a notice panel.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class GUIScript : MonoBehaviour {

	// Variables
	private GraphScript GraphingPanel1Script;
	private AssemblyManagementScript assemblyManagementScript;
	private GameObject SimulationPanel;  // In game GUI
	private GameObject EditPanel;  // In Game GUI
	/// <summary>
	/// Snapshot made by SimulationMode. It stays null until simulation mode has been entered once,
	/// and while it is null replaceAssembly swaps nothing.
	/// </summary>
	private GameObject savedAssembly;  // Duplicate of MainAssembly used to save the System state.
	private GameObject StartButton;
	private GameObject SavePanel;
	private GameObject LoadPanel;
	private GameObject NoticePanel;
	/// <summary>
	/// Holds one of Build, Pivot, Anchor, SplitJoint or Delete, as set by ChangeMode; it starts as
	/// Build.
	/// </summary>
	private string mode;  // Edit mode selection
	private bool simulating;
	private bool editing;
	private Dropdown DD1;
	private Dropdown DD2;
	private GameObject ProjectileNumber;
    private List<GameObject> CurrentProjectileNumbers;

	// GameObjects
	public GameObject MainAssembly;  // Overarching Assembly Object which contains all individual objects
	public Camera MainCamera;

	// Events to trigger
	public delegate void Simulate();
	/// <summary>
	/// These events are static, so every subscriber in the scene hears each raise, whichever
	/// GUIScript instance raises it.
	/// </summary>
	public static event Simulate OnSimulate;
	public delegate void SimulateEnd();
	public static event SimulateEnd OnSimulateEnd;
	public delegate void ToggleEditMode();
	public static event ToggleEditMode toggleEditMode;
	public delegate void ToggleSimulationMode();
	public static event ToggleSimulationMode toggleSimulationMode;

	private void Start () {
		GraphingPanel1Script = GameObject.Find("/Canvas/GraphingPanel1").GetComponent<GraphScript>();
		DD1 = GameObject.Find("/Canvas/EditPanel/GraphingPanel1Settings/ProjectileDropdown").GetComponent<Dropdown>();
		DD2 = GameObject.Find("/Canvas/EditPanel/GraphingPanel2Settings/ProjectileDropdown").GetComponent<Dropdown>();
		editing = false;
		mode = "Build";
		assemblyManagementScript = MainAssembly.GetComponent<AssemblyManagementScript>();
		assemblyManagementScript.clearLists();
	    // GameObject.Find only returns active objects, so each panel is looked up while still
	    // active and only then hidden; a later lookup would return null.
	    SimulationPanel = GameObject.Find("SimulationPanel");
	    SimulationPanel.SetActive(true);
	    EditPanel = GameObject.Find("EditPanel");
	    EditPanel.SetActive(false);
		SavePanel = GameObject.Find("SavePanel");
		SavePanel.SetActive(false);
		LoadPanel = GameObject.Find("LoadPanel");
		LoadPanel.SetActive(false);
		NoticePanel = GameObject.Find("NoticePanel");
		NoticePanel.SetActive(false);
	}

	public AssemblyManagementScript replaceAssembly(GameObject old)
	{
		// With no snapshot, the old assembly is kept and the current script is returned unchanged.
		// Otherwise the clone is activated and renamed MainAssembly, so later lookups by that
		// name, such as the camera script's, find it.
		if(savedAssembly != null)
		{
			Destroy(old);
			savedAssembly.SetActive(true);
			MainAssembly = savedAssembly;
			MainAssembly.name = "MainAssembly";
			assemblyManagementScript = MainAssembly.GetComponent<AssemblyManagementScript>();

		}
		return assemblyManagementScript;
	}

	public void SimulationRun(GameObject StartBtn)
	{
		simulating = true;
		// OnSimulate runs first so the graph's StartPlotting sets its Simulating flag and start
		// time before the elapsed-time loop below checks them; in the other order that loop would
		// end at once.
		OnSimulate();
		StartCoroutine(GraphingPanel1Script.setElapsedTimeText());
		StartButton = StartBtn;
		StartButton.SetActive(false);
		Debug.Log("Simulating");
	}

	public void SimulationStop(GameObject StopBtn)
	{
		simulating = false;
		if (StartButton != null)
		{
			StartButton.SetActive(true);
		}
		OnSimulateEnd();
	}

	public void ResetSimulation()
	{
		if (!simulating)
		{
			// A reset restores the snapshot, then passes through edit mode and straight back into
			// simulation mode via WaitForNextFrame, which takes a fresh snapshot of the restored
			// assembly.
			AssemblyManagementScript AMS = replaceAssembly(MainAssembly);
			editing = true;
			SimulationPanel.SetActive(false);
			EditPanel.SetActive(true);  // Switch panels
			StartCoroutine(WaitForNextFrame(AMS,true));
		}
		else
		{
			Debug.Log("You must stop the simulation before you can go into edit mode!.");
			NotifyUser("You must stop the simulation before you can go into edit mode.");
		}
	}

	public bool IsSimulating()
	{
		return simulating;
	}

	/// <summary>
	/// Replaces the displayed Assembly with the orignal one, puts into edit mode
	/// </summary>
	public void EditMode()
	{
		if (!simulating)
		{
			editing = true;
			SimulationPanel.SetActive(false);
			EditPanel.SetActive(true);  // Switch panels
			AssemblyManagementScript AMS = replaceAssembly(MainAssembly);
			StartCoroutine(WaitForNextFrame(AMS, false));
		}
		else
		{
			Debug.Log("You must stop the simulation before you can go into edit mode!.");
			NotifyUser("You must stop the simulation before you can go into edit mode.");
		}

	}

	public bool isEditing()
	{
		return editing;
	}

	private IEnumerator WaitForNextFrame(AssemblyManagementScript AMS, bool isResetting)
	{
		// The edit-mode handlers run only after the next physics step, not in the call that
		// swapped the assembly.
		yield return new WaitForFixedUpdate();
		if (toggleEditMode != null)
		{
			toggleEditMode();
		}
		AMS.OnEditMode();
		// Only a reset continues into SimulationMode; EditMode leaves the scene in edit mode.
		if (isResetting)
		{
			SimulationMode();
		}
	}

	/// <summary>
	/// Replaces displayed Assembly with the duplicated one, puts into simulation mode.
	/// </summary>
	public void SimulationMode()
	{
		if (toggleSimulationMode != null)
		{
			toggleSimulationMode();
		}
        editing = false;
		EditPanel.SetActive(false);
		SimulationPanel.SetActive(true);
	    // Clones the assembly at the origin and keeps the clone inactive as the snapshot that
	    // replaceAssembly later restores; the live MainAssembly is the one that runs.
	    savedAssembly  = Instantiate(MainAssembly, new Vector3(0,0,0), Quaternion.identity);
	    savedAssembly.SetActive(false);
	    if (MainAssembly != null)
	    {
	        assemblyManagementScript.OnSimulationMode();
	    }
	}

	/// <summary>
	/// Exits the game.
	/// </summary>
	public void ExitProgram()
	{
		Application.Quit();
	}

	public void instantiateObject(GameObject placeableObject)
	{
		// Edit mode is switched off while the new object is set up and switched back on once the
		// follow-cursor coroutine has started.
		assemblyManagementScript.SetEditMode(false);
		GameObject placedObject = Instantiate(placeableObject, new Vector3(0, 0, 0), Quaternion.identity);  // Instantiates and places object in the MainAssembly
		NodeConnectionScript nodeConnectionScript = placedObject.GetComponent<NodeConnectionScript>();
		nodeConnectionScript.ClearAllLists();
		nodeConnectionScript.InitialiseNodeTypes();
		// Parenting comes before OnObjectLoaded, so that refresh runs with the object already
		// inside the assembly.
		placedObject.transform.parent = MainAssembly.transform;  // Sets Main Assembly to parent of the new object
		nodeConnectionScript.OnObjectLoaded();  // Refreshes System state
		StartCoroutine(assemblyManagementScript.SimpleFollowCurser(placedObject));
		assemblyManagementScript.OnEditMode();
		if (assemblyManagementScript == null)
		{
			assemblyManagementScript = GameObject.Find("MainAssembly").GetComponent<AssemblyManagementScript>();
		}
		assemblyManagementScript.AddSceneObject(placedObject);
	}

	public void OnLoadScene()
	{
		if (!simulating)
		{
			LoadPanel.SetActive(true);
		}
		else
		{
			Debug.Log("You must stop this simulation before you can load a new one.");
			NotifyUser("You must stop the simulation before you can load a new one.");
		}
	}

	public void OnSaveScene()
	{
		SavePanel.SetActive(true);
	}

	public GameObject getMainAssembly()
	{
		return MainAssembly;
	}

	public void setMainAssembly(GameObject MA)
	{
		MainAssembly = MA;
		assemblyManagementScript = MainAssembly.GetComponent<AssemblyManagementScript>();
	}

	/// <summary>
	/// Changes Edit Mode
	/// </summary>
	public void ChangeMode(GameObject calledFrom)
	{
		int value = calledFrom.GetComponent<Dropdown>().value;
		List<Dropdown.OptionData> options = calledFrom.GetComponent<Dropdown>().options;
		// Maps the selected option's label to a mode key; for example, Select Split Joint gives
		// SplitJoint. An unknown label only logs and keeps the previous mode.
		switch (options[value].text)
		{
			case "Build":
				mode = "Build";
				break;
			case "Select Pivot":
				mode = "Pivot";
				break;
			case "Select Anchor":
				mode = "Anchor";
				break;
            case "Select Split Joint":
                mode = "SplitJoint";
                break;
			case "Delete":
				mode = "Delete";
				break;
			default:
				Debug.Log("Fatal Error: Mode not found");
				break;
		}
	}

	/// <summary>
	/// Returns the current Edit Mode being used.
	/// </summary>
	public string GetMode()
	{
		return mode;
	}

	public void SetDisplacementText( Vector3 dis)
	{
		// If the readout object is missing or inactive, GameObject.Find returns null and the
		// resulting exception is swallowed, so the text stays as it was, for example while the
		// simulation panel is hidden. The velocity, acceleration and force setters follow the same
		// pattern.
		try {
			GameObject.Find("/Canvas/SimulationPanel/Displacement/Values").GetComponent<Text>().text = dis.ToString();
		} catch
		{
		}
	}

	public void SetVelocityText(Vector3 vel)
	{
		try
		{GameObject.Find("/Canvas/SimulationPanel/Velocity/Values").GetComponent<Text>().text = vel.ToString();}
		catch
		{
		}
	}

	public void SetAccelerationText(Vector3 Acc)
	{
		try
		{GameObject.Find("/Canvas/SimulationPanel/Acceleration/Values").GetComponent<Text>().text = Acc.ToString();}
		catch
		{
		}
	}

	public void SetForceText(Vector3 frc)
	{
		try
		{GameObject.Find("/Canvas/SimulationPanel/Force/Values").GetComponent<Text>().text = frc.ToString();}
		catch
		{
		}
	}

	public void NotifyUser(string message)
	{
		// Expects the message Text as the third child of the panel's first child.
		Text messages = NoticePanel.transform.GetChild(0).GetChild(2).gameObject.GetComponent<Text>();
		messages.text = message;
		NoticePanel.SetActive(true);
	}

	public void CloseNoticePanel()
	{
		NoticePanel.SetActive(false);
	}

	
}
