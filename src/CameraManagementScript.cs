using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Controls the movement and orientation of the camera and determines what view each button does.
/// </summary>
public class CameraManagementScript : MonoBehaviour
{
    public GameObject ProjectileDropDown1, ProjectileDropDown2, ProjectileDropDown3;
    private GameObject MainCamera;  // The camera which all other objects inherit
    private const int TransitionSpeed = 10;
    private bool CanSwitch;
    private ProjectileDropDownScript PDS1, PDS2, PDS3;  // Scripts for each dropdown

    // Positions/rotations/angle of camera when it's in a desired position
    private Vector3 TopPosition, BottomPosition, RightPosition, LeftPosition, FrontPosition, BackPosition, FreePosition;
    private Quaternion TopRotation, BottomRotation, RightRotation, LeftRotation, FrontRotation, BackRotation, FreeRotation;

    // Camera is set to this angle in default view
    private Vector3 initialPosition;
    private Quaternion initialRotation;
    private const int borderWidth = 5;

    private bool simulating;  // True if the system is currently simulating
    private GameObject MainAssembly;  // The parent object that contains all the masses, anchors, and pivot points.
    private AssemblyManagementScript AMS;
    private float XMax, YMax, XMin, YMin;
    private List<GameObject> node;
    private Vector3 TargetPos;

    private void Start()
    {
        PDS1 = ProjectileDropDown1.GetComponent<ProjectileDropDownScript>();
        PDS2 = ProjectileDropDown2.GetComponent<ProjectileDropDownScript>();
        PDS3 = ProjectileDropDown3.GetComponent<ProjectileDropDownScript>();
        MainCamera = GameObject.Find("CameraObject/MainCamera");
        CanSwitch = false;
        // Sets values for each position/state
        TopPosition = new Vector3(0, 10, 0);
        TopRotation = Quaternion.Euler(90, 90, 0);
        BottomPosition = new Vector3(0, -10, 0);
        BottomRotation = Quaternion.Euler(-90, -90, 0);
        LeftPosition = new Vector3(0, 0, 10);
        LeftRotation = Quaternion.Euler(0, -180, 0);
        RightPosition = new Vector3(0, 0, -10);
        RightRotation = Quaternion.Euler(0, 0, 0);
        FrontPosition = new Vector3(-10, 0, 0);
        FrontRotation = Quaternion.Euler(0, 90, 0);
        BackPosition = new Vector3(10, 0, 0);
        BackRotation = Quaternion.Euler(0, -90, 0);
        FreePosition = new Vector3(10, 10, 10);
        FreeRotation = Quaternion.Euler(45, 225, 0);
        // Static events keep references to this instance; nothing in this class ever unsubscribes.
        GUIScript.toggleEditMode += OnEditMode;
        GUIScript.toggleSimulationMode += OnSimulationMode;
        GUIScript.OnSimulate += Simulate;
        GUIScript.OnSimulateEnd += OnSimulationEnd;
    }

    private void OnEditMode()
    {
        CanSwitch = true;  // Allows camera to move
        simulating = false;
    }

    private void OnSimulationMode()
    {
        // Resets the bounds so the framing in SimulateCam starts from the origin rather than from
        // the previous run.
        XMax = YMax = XMin = YMin = 0;
        StartCoroutine(FreeCam(FreePosition, FreeRotation, false));
    }

    private void OnSimulationEnd()
    {
        simulating = false;
        StartCoroutine(FreeCam(FreePosition, FreeRotation, false));
        // Set after the coroutine starts, but the coroutine itself finishes with CanSwitch = false
        // as well, so views stay locked after a simulation ends.
        CanSwitch = false;
    }

    private void Update()
    {
        // Keyboard shortcut for views
        if (Input.GetKeyDown("[7]") ||Input.GetKeyDown("7"))
        {
            OrientTop();
        }
        if (Input.GetKeyDown("[1]") || Input.GetKeyDown("1"))
        {
            OrientBottom();
        }
        if (Input.GetKeyDown("[4]") || Input.GetKeyDown("4"))
        {
            OrientLeft();
        }
        if (Input.GetKeyDown("[6]") || Input.GetKeyDown("6"))
        {
            OrientRight();
        }
        if (Input.GetKeyDown("[2]") || Input.GetKeyDown("2"))
        {
            OrientFront();
        }
        if (Input.GetKeyDown("[8]") || Input.GetKeyDown("8"))
        {
            OrientBack();
        }
        if (Input.GetKeyDown("[5]") || Input.GetKeyDown("5"))
        {
            OrientFree();
        }
    }

    /// <summary>
    /// Moves the camera in and out of the intended view position.
    /// </summary>
    private IEnumerator Orient(Vector3 Position, Quaternion Rotation, bool leaveInState)
    {

        CanSwitch = false;  // Prevents button from being pressed again while the camera is still animating
        // The camera is perspective while moving and switches to orthographic only once it has
        // arrived at an axis view.
        MainCamera.GetComponent<Camera>().orthographic = false;

        // double equal signs are bad for the floats so had to use this
        while (Vector3.Distance(MainCamera.transform.position, Position) > 0.5f)
        {
            // With TransitionSpeed 10 at 60 fps the factor is about 0.17, so roughly a sixth of
            // the remaining distance is covered each frame.
            MainCamera.transform.position = Vector3.Slerp(MainCamera.transform.position, Position, TransitionSpeed * Time.deltaTime);
            MainCamera.transform.rotation = Quaternion.Slerp(MainCamera.transform.rotation, Rotation, TransitionSpeed * Time.deltaTime);
            yield return new WaitForEndOfFrame();
        }

        // Jump camera to position for precision.
        MainCamera.GetComponent<Camera>().orthographic = true;
        // Snaps exactly to the preset once the camera is within 0.5 units, since the slerp only
        // closes a fraction of the gap each frame and would never land on the target.
        MainCamera.transform.position = Position;
        MainCamera.transform.rotation = Rotation;
        // CanSwitch stays false for the whole animation, so views cannot be changed mid-flight;
        // leaveInState decides whether they can be changed afterwards.
        CanSwitch = leaveInState;
        // Called after the camera has settled, so the dropdown number labels are placed against
        // the final view.
        PDS1.RefreshNumberLocations();
        PDS2.RefreshNumberLocations();
        PDS3.RefreshNumberLocations();
        yield return 0;
    }

    private IEnumerator FreeCam(Vector3 Position, Quaternion Rotation, bool leaveInState)
    {
        CanSwitch = false;  // Prevents button from being pressed again while the camera is still animating
        MainCamera.GetComponent<Camera>().orthographic = false;

        // double equal signs are bad for the floats so had to use this
        while (Vector3.Distance(MainCamera.transform.position, Position) > 1)
        {
            MainCamera.transform.position = Vector3.Slerp(MainCamera.transform.position, Position, TransitionSpeed * Time.deltaTime);
            MainCamera.transform.rotation = Quaternion.Slerp(MainCamera.transform.rotation, Rotation, TransitionSpeed * Time.deltaTime);
            yield return new WaitForEndOfFrame();
        }

        // Jump camera to position for precision.
        MainCamera.transform.position = Position;
        MainCamera.transform.rotation = Rotation;
        CanSwitch = leaveInState;
        PDS1.RefreshNumberLocations();
        PDS2.RefreshNumberLocations();
        PDS3.RefreshNumberLocations();
        yield return 0;
    }

    public void Simulate()
    {
        simulating = true;
        MainAssembly = GameObject.Find("MainAssembly");
        AMS = MainAssembly.GetComponent<AssemblyManagementScript>();
        node = AMS.getObjList();
        TargetPos = new Vector3(0.0f, 0.0f, 0.0f);
        StartCoroutine(SimulateCam());
    }

    private IEnumerator SimulateCam()
    {
        // The rotation is fixed once here; only the position follows the assembly during the loop.
        MainCamera.transform.rotation = Quaternion.Euler(5, 180, 0);

        while (simulating)
        {

            for (int i = 0; i < node.Count; i++)
            {
                // Entries in the list can be null, so those are skipped.
                if (node[i] != null)
                {
                    Vector3 pos = node[i].transform.position;

                    // Because of the else-if, a single position can only extend one side of the
                    // range in each pass.
                    if (pos.x > XMax)
                    {
                        XMax = pos.x;
                    }
                    else if (pos.x < XMin)
                    {
                        XMin = pos.x;
                    }

                    if (pos.y > YMax)
                    {
                        YMax = pos.y;
                    }
                    else if (pos.y < YMin)
                    {
                        YMin = pos.y;
                    }
                }

            }


            TargetPos.x = (XMin + XMax) / 2.0f;
            TargetPos.y = (YMin + YMax) / 2.0f;
            // Backs the camera off so that half the X span plus a 5-unit margin fits inside half
            // the field of view. For example, with a span of 10 and a 60° FOV: (5+5)/tan30° ≈
            // 17.3.
            TargetPos.z = ((XMax - XMin) / 2.0f + 5.0f) / Mathf.Tan(MainCamera.GetComponent<Camera>().fieldOfView * Mathf.Deg2Rad / 2);

            // The factor is divided by 1000, so it stays near 0 and the result is close to
            // TargetPos.
            MainCamera.transform.position = Vector3.Slerp(TargetPos, transform.position, (TransitionSpeed * Time.deltaTime) / 1000);
            yield return new WaitForSeconds(0.01f);
            yield return null;

        }

        yield return null;
    }

    // Calling these functions wil allow you to move the camera to the respective location
    public void OrientTop()
    {
		if (CanSwitch)
			StartCoroutine(Orient(TopPosition, TopRotation, true));
    }

    private void OrientBottom()
    {
		if (CanSwitch)
			StartCoroutine(Orient(BottomPosition, BottomRotation, true));
    }

    private void OrientLeft()
    {
		if (CanSwitch)
			StartCoroutine(Orient(LeftPosition, LeftRotation, true));
    }

    private void OrientRight()
    {
		if (CanSwitch)
			StartCoroutine(Orient(RightPosition, RightRotation, true));
    }

    private void OrientFront()
    {
		if (CanSwitch)
			StartCoroutine(Orient(FrontPosition, FrontRotation, true));
    }

    private void OrientBack()
    {
		if (CanSwitch)
			StartCoroutine(Orient(BackPosition, BackRotation, true));
    }

    private void OrientFree()
    {
        if (CanSwitch)
        {
            StartCoroutine(FreeCam(FreePosition, FreeRotation, true));
        }
    }
}
