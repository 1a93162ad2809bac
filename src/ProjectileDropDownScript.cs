using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/**
	\class ProjectileDropDownScript
	\brief This class represents the dropdown boxes and the areas that they are rendered on in simulation mode that house graphing tools.
*/
public class ProjectileDropDownScript : MonoBehaviour, IPointerExitHandler, IPointerEnterHandler
{
    //! \var GameObject ProjectileNumber
    //! \brief Prefab used to position a number above the projectile, to identify it. (dynamically)
    public GameObject ProjectileNumber;

    //! \var GameObject CameraObject
    //! \brief Object holding the camera, used to position the ProjectileNumber above the projectile correctly (dynamically)
    public GameObject CameraObject;

    //! \var GameObject MainAssembly
    //! \brief Reference to the main assembly of the scene.
    private GameObject MainAssembly;

    //! \var Camera MainCamera
    //! \brief reference to the actual camera object of the scene
    private Camera MainCamera;

    //! \var GUIScript gUIScript
    //! \brief reference to the gui script of the scene
    private GUIScript gUIScript;

    //! \var Dropdown DD
    //! \brief reference to the drop down box object of the scene
    private Dropdown DD;

    //! \var bool DisplayingNumbers
    //! \brief flag to signify if the projectile numbers are on or off
    private bool DisplayingNumbers;

    //! \var GameObject CurrentProjectile
    //! \brief reference to the current projectile selected of the dropdown box
    private GameObject CurrentProjectile;

    //! \var List<GameObject> CurrentProjectileNumbers
    //! \brief referenence to the number prefabs being displayed above the projectiles
    private List<GameObject> CurrentProjectileNumbers = new List<GameObject>();

    //! \var List<GameObject> ProjectilesList
    //! \brief List of projectiles in the scene
    public List<GameObject> ProjectilesList = new List<GameObject>();

    //! \var List<string> ProjectileLabel
    //! \brief text labels of the drop down box options (i.e: "Projectile 0")
    private List<string> ProjectileLabel = new List<string>();

    /*
	 * called when projectile numbers are shown, takes in a list of gameobjects that represent the current projectiles in the scene and
	 * proceeds to assign numbers and compile a list of these things that are showing.  Sets the projectile display flag to true when done.
	 */
    private void ShowProjectileNumbers(List<GameObject> ProjectilesList)
    {
        //Give a number identifier to the user of each projectile below each respective ball.
        for (int i = 0; i < ProjectilesList.Count; i++)
        {
            if (ProjectilesList[i] != null)  //Ensure it hasnt been deleted.
            {
                var NumberObj = Instantiate(ProjectileNumber);	//Create a new "number prefab").
                NumberObj.transform.SetParent(gUIScript.gameObject.transform); //Place it on the canvas.
                // The screen point from WorldToScreenPoint is used directly as anchoredPosition.
                // This assumes the canvas anchors line up with the screen's bottom-left, and the
                // projectile's second child is used as the ball's position.
                NumberObj.GetComponent<RectTransform>().anchoredPosition = MainCamera.WorldToScreenPoint(ProjectilesList[i].transform.GetChild(1).transform.position); //set it to the correct position relative to the ball.
                // The label is the list index, which matches the "Projectile i" dropdown entries
                // because both come from the same list order. Deleted entries are skipped but keep
                // their numbers.
                NumberObj.GetComponentInChildren<Text>().text = i.ToString();	//Put the number on it
                CurrentProjectileNumbers.Add(NumberObj);	//Add it to the number list.
                // The flag is set only when at least one number is created.
                DisplayingNumbers = true;
            }
        }
    }

    void OnEnable()
    {
        // The handler stays subscribed while the panel is hidden, so it is removed first to be
        // added only once.
        GUIScript.OnSimulate -= OnSimulation;
        GUIScript.OnSimulate += OnSimulation;
        MainCamera = CameraObject.GetComponent<Camera>();
        gUIScript = GameObject.Find("Canvas").GetComponent<GUIScript>();
        DD = gameObject.GetComponent<Dropdown>();
        // The selection is read before the options are rebuilt, and the same index is applied to
        // the new list if it still holds that many. ClearOptions may have changed DD.value by then.
        var SelectedOption = DD.value;
        UpdateDropdownOptions();
        // Rebuilding the options also shows the numbers, so they are hidden straight away when the
        // panel is enabled.
        HideProjectileNumbers();
        if (ProjectilesList.Count > SelectedOption)
        {
            CurrentProjectile = ProjectilesList[SelectedOption];
            UpdateGraphs();
        }
    }

    void OnDestroy()
    {
        GUIScript.OnSimulate -= OnSimulation;
    }

    //! \fn void OnSimulation()
    //! \brief when the simulate event is raised, this method takes care of updating anything in the sim
	/**
	This method takes care of updating anything in simulation
	**/
    public void OnSimulation()
    {
        var SelectedOption = DD.value;
        UpdateDropdownOptions();
        DD.value = SelectedOption;
        if (ProjectilesList.Count > 0)
        {
            CurrentProjectile = ProjectilesList[DD.value];
        }
        Debug.Log("Updating Graphs");
        UpdateGraphs();
        HideProjectileNumbers();
    }

    /*
	 * called when projectile numbers are hidden in sim.  simply deletes the items in the list and clears it.
	 * sets the display flag to false afterwards.
	 */
    private void HideProjectileNumbers()
    {
        foreach (var item in CurrentProjectileNumbers)
        {
            Destroy(item);
        }
        CurrentProjectileNumbers.Clear(); //delete all of the current projectile numbers in the list and clear it.
        DisplayingNumbers = false;
    }

    /*
	 * listens to see if the pointer returns to leave the button in the ui.  Function is called when this happens, and
	 * calls hideprojectile numbers, which stops the numbers from displaying, deletes them, and clears the list.  The flag is set to false
	 * and when all is done, it determines if the projectiles list is greater than the current selection in the drop down box.
	 * if it is, the current projectile object is updated and the graph updates are called to update the dropdow box and the graphing tools.
	 */
    public void OnPointerExit(PointerEventData eventData)
    {
        HideProjectileNumbers();
        // This guards against a stale dropdown index after the projectile list has shrunk.
        if (ProjectilesList.Count > DD.value)
        {
            CurrentProjectile = ProjectilesList[DD.value];
        }

        UpdateGraphs();
    }

    /*
	 * function is called ot update the dropdown options of the bttrom bar when entering the pointer into the boundaries of that button.
	 * First empties the projectiles in the projectile list, and then calls the update dropdown box method.
	 */
    public void OnPointerEnter(PointerEventData eventData)
    {
        // UpdateDropdownOptions clears and replaces this list on its own, so clearing it here
        // first has no further effect.
        ProjectilesList.Clear();
        UpdateDropdownOptions();
    }

    //! \fn void UpdateDropDownOptions()
    //! \brief called to update the dropdown options in the drop down box for simulation and edit mode.
	/**
	This method updates the dropdown options in the dropdown menu
	**/
    private void UpdateDropdownOptions()
    {
        DD.ClearOptions(); //clear the current options in the drop down box.
        ProjectilesList.Clear(); //clear the projectiles list.
        ProjectileLabel.Clear(); //clear the label of the dropdown options in the box.

        MainAssembly = gUIScript.getMainAssembly();  //retrieve the main assembly 
        // The manager's list is copied, so the clearing above and later clears never touch the
        // manager's own list.
        ProjectilesList = new List<GameObject>(MainAssembly.GetComponent<AssemblyManagementScript>().getProjectileList());	//Get the list of projectiles

        // The numbers are shown while the pointer is over the dropdown and removed again on exit.
        ShowProjectileNumbers(ProjectilesList);	//Give the projectiles a number so the user can select them.

        for (int i = 0; i < ProjectilesList.Count; i++) //Fill up the dropdown list with numbers based on how many projectiles there are.
        {
            ProjectileLabel.Add("Projectile " + i); //add the "Projectile i" to the list.
        }

        DD.AddOptions(ProjectileLabel); //add the options in the list to the dropdown list
        DD.RefreshShownValue();

        if (ProjectileLabel.Count > 0)
        {
            CurrentProjectile = ProjectilesList[DD.value]; //update which projectile is selected in the drop down panel.
        }

    }

    /*
	 * Sometimes when the hide numbers and display numbers methods are called, the numbers dont align to the balls accordingly 
	 * if the camera is moved while the numbers are being displayed, so refreshing the numbers does the trick to realign everything.
	 */
    public void RefreshNumberLocations()
    {
        if (DisplayingNumbers == true)
        {
            HideProjectileNumbers();
            // Numbers are regenerated from the manager's current list rather than ProjectilesList,
            // so the indices follow the manager's order.
            ShowProjectileNumbers(gUIScript.getMainAssembly().GetComponent<AssemblyManagementScript>().getProjectileList());
        }
    }

    //! \fn void UpdateGraphs()
    //! \brief This method updates the graphs of a given panel/graph with data from a given projectile object and updates the dropdown to display that data
	/**
	This method updates all of the graphs with the data from a given object
	**/
    public void UpdateGraphs()
    {
        ProjectilesList.TrimExcess();
        if (ProjectilesList.Count != 0) //dont do anything if there are no projectiles on screen.
        {
            // The dropdown's role is decided by its parent's name. Renaming those panels makes it
            // fall through to the bottom-panel readout branch.
            if (gameObject.transform.parent.name == "GraphingPanel1Settings")
            {
                GraphScript GraphPanel1 = GameObject.Find("/Canvas/GraphingPanel1").GetComponent<GraphScript>();  //update graphing panel 1
                Debug.Log("Setting Graphing Panel 1 to display projectile " + CurrentProjectile.name);
                GraphPanel1.SetProjectile(CurrentProjectile);
            }
            else if (gameObject.transform.parent.name == "GraphingPanel2Settings")
            {
                GraphScript GraphPanel2 = GameObject.Find("/Canvas/GraphingPanel2").GetComponent<GraphScript>(); //update graphing panel 2
                Debug.Log("Setting Graphing Panel 2 to display projectile " + CurrentProjectile.name);
                GraphPanel2.SetProjectile(CurrentProjectile);
            }
            else    //dropdown is at the bottom panel, so update that.
            {
                //Turn off all Current readouts
                foreach (var ProjectilesInScene in ProjectilesList)
                {
                    if (ProjectilesInScene != null)
                    {
                        var tempReadout = ProjectilesInScene.GetComponent<ProjectileScript>();
                        tempReadout.showReadouts(false);
                    }
                }

                // CurrentProjectile is not checked for null, although entries in the list above
                // may be.
                var temp = CurrentProjectile.GetComponent<ProjectileScript>();
                temp.showReadouts(true);//turn on the selected one.
            }
        }
    }



}
