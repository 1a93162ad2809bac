// The host's part that Unity's editor files would hold: the scene and the prefab assets, built on the engine
// stand-in with the names src/ looks up, and each UI control wired to its script method as the inspector would.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Every helper below creates its object under a parent and returns the new GameObject, so calls
/// nest (UI inside UI) and the result can be wired at once. All wiring happens in the one Start
/// call.
/// </summary>
public static class GameScene
{
    /// <summary>Builds the prefabs and the scene on a fresh engine and starts it: Awake, OnEnable, then the
    /// first frame with Start.</summary>
    public static void Start()
    {
        // This must come first. Everything created and registered below goes into the lists that
        // Reset empties, so without it a second Start would keep the first scene's objects and
        // resources.
        Host.Reset();
        // The four materials are registered before any element is built, because Node loads
        // NodePointMaterial through Resources.Load while the prefabs are made. Registered later,
        // every node would get a null material.
        foreach (string name in new[] { "NodePointMaterial", "PivotPointMaterial", "AnchorPointMaterial", "SplitJointMaterial" })
            Host.AddResource(name, new Material(name));

        // Asset takes the prefab out of the scene's roots, so it gets no Awake, Update or other
        // message and Player.Find cannot reach it. Both assembly scripts receive this one as
        // SubAssemblyObject.
        GameObject subAssembly = Asset(new GameObject("SubAssembly", typeof(SubAssemblyScript), typeof(Rigidbody)));
        GameObject plottingPoint = Asset(new GameObject("PlottingPoint", typeof(RectTransform)));
        GameObject projectileNumber = Asset(new GameObject("ProjectileNumber", typeof(RectTransform), typeof(Text)));
        GameObject fileButton = Asset(new GameObject("FileButton", typeof(RectTransform), typeof(Button)));
        // The label is a Text child of the file button prefab. Player.Find can match a path step
        // against the first Text under an object, so a file button can be named by its label text.
        UI("Label", fileButton, typeof(Text));

        // With node (2, 0, 0), Node1 sits at (-2, 0, 0) and Node2 at (2, 0, 0), four units apart.
        // The rectangle is scaled to 0.2 by 0.2 by 4.
        GameObject structureElement = Element("Structure Element", typeof(StructEleScript), new Vector3(2, 0, 0), new Vector3(0.2f, 0.2f, 4));
        // Child 1 is the Rectangle, because Element creates Nodes first. Only the structure
        // element's rectangle gets a collider.
        structureElement.transform.GetChild(1).gameObject.AddComponent<BoxCollider>();
        // Parts reads the node references that Element stored on NodeConnectionScript, plus the
        // Rectangle child, and the tuple copies all three into the element's own script.
        StructEleScript structEleScript = structureElement.GetComponent<StructEleScript>();
        (structEleScript.NodeObj01, structEleScript.NodeObj02, structEleScript.Rectangle) = Parts(structureElement);

        GameObject track = Element("Track", typeof(TrackScript), new Vector3(2, 0, 0), new Vector3(0.1f, 0.1f, 4));
        TrackScript trackScript = track.GetComponent<TrackScript>();
        (trackScript.NodeObj01, trackScript.NodeObj02, trackScript.Rectangle) = Parts(track);

        // The projectile's nodes lie on the z axis at -0.25 and 0.25, half a unit apart, inside a
        // 0.5 cube.
        GameObject projectile = Element("Projectile", typeof(ProjectileScript), new Vector3(0, 0, 0.25f), new Vector3(0.5f, 0.5f, 0.5f));
        ProjectileScript projectileScript = projectile.GetComponent<ProjectileScript>();
        (projectileScript.NodeObj01, projectileScript.NodeObj02, projectileScript.Rectangle) = Parts(projectile);
        // Child 0 is the Nodes holder that Element made, the parent of both node objects.
        projectileScript.NodeHolder = projectile.transform.GetChild(0).gameObject;

        GameObject mainAssemblyPrefab = Asset(new GameObject("MainAssembly", typeof(AssemblyManagementScript)));
        mainAssemblyPrefab.GetComponent<AssemblyManagementScript>().SubAssemblyObject = subAssembly;
        // The prefab can be loaded by Resources.Load under this path. The scene's own
        // MainAssembly, built further down, is a separate object given the same SubAssembly
        // prefab.
        Host.AddResource("Prefabs/MainAssembly", mainAssemblyPrefab);

        // The scene.
        GameObject canvas = new GameObject("Canvas", typeof(RectTransform), typeof(GUIScript));
        // 800 by 600 matches the fixed screen size that Camera projects onto in
        // WorldToScreenPoint.
        canvas.GetComponent<RectTransform>().sizeDelta = new Vector2(800, 600);
        GUIScript gui = canvas.GetComponent<GUIScript>();

        GameObject simulationPanel = UI("SimulationPanel", canvas);
        // These are declared before the buttons exist so the lambdas below can capture them. The
        // Button calls fill them in before any click can run, so each handler gets its own button
        // object.
        GameObject startButton = null, stopButton = null;
        startButton = Button("StartButton", simulationPanel, () => gui.SimulationRun(startButton));
        stopButton = Button("StopButton", simulationPanel, () => gui.SimulationStop(stopButton));
        Button("EditButton", simulationPanel, gui.EditMode);
        Button("ResetButton", simulationPanel, gui.ResetSimulation);
        // This dropdown becomes the camera script's third projectile dropdown further down, next
        // to the two graph dropdowns.
        GameObject readoutDropdown = ProjectileDropdown(simulationPanel, projectileNumber);
        foreach (string readout in new[] { "Displacement", "Velocity", "Acceleration", "Force" })
            UI("Values", UI(readout, simulationPanel), typeof(Text)).GetComponent<Text>().text = new Vector3().ToString();
        GameObject elapsedTime = UI("ElapsedTime", simulationPanel, typeof(Text));
        elapsedTime.GetComponent<Text>().text = "0";

        GameObject editPanel = UI("EditPanel", canvas);
        // The option order fixes the indices: Build is 0 and Delete is 4.
        GameObject modeDropdown = Dropdown("ModeDropdown", editPanel, "Build", "Select Pivot", "Select Anchor", "Select Split Joint", "Delete");
        // The new index is dropped, and ChangeMode receives the dropdown object itself.
        modeDropdown.GetComponent<Dropdown>().onValueChanged.AddListener(_ => gui.ChangeMode(modeDropdown));
        // These three buttons pass the prefab assets made above, not scene objects.
        Button("StructureElementButton", editPanel, () => gui.instantiateObject(structureElement));
        Button("ProjectileButton", editPanel, () => gui.instantiateObject(projectile));
        Button("TrackButton", editPanel, () => gui.instantiateObject(track));
        Button("SimulateButton", editPanel, gui.SimulationMode);
        // The button is created without a listener because the camera script it calls is built
        // later. OrientTop is attached once that script exists.
        GameObject topViewButton = Button("TopViewButton", editPanel, null);
        GameObject[] graphDropdowns = new GameObject[2];
        GraphScript[] graphs = new GraphScript[2];
        for (int i = 0; i < 2; i++)
        {
            // This is a copy per pass. Otherwise the lambdas below would all share the loop
            // variable i, which is 2 once the loop ends, and graphs[2] is out of range.
            int n = i;
            GameObject settings = UI("GraphingPanel" + (i + 1) + "Settings", editPanel);
            graphDropdowns[i] = ProjectileDropdown(settings, projectileNumber);
            GameObject attribute = Dropdown("AttributeDropdown", settings, "Displacement", "Velocity", "Acceleration", "Force");
            // graphs[n] is read when the event fires, not now. The array is filled only in the
            // next loop, so the listeners rely on no choice being made before that loop has run.
            attribute.GetComponent<Dropdown>().onValueChanged.AddListener(_ => graphs[n].SetAttribute(attribute));
            GameObject axis = Dropdown("AxisDropdown", settings, "x", "y", "z");
            axis.GetComponent<Dropdown>().onValueChanged.AddListener(_ => graphs[n].SetAxis(axis));
        }
        for (int i = 0; i < 2; i++)
        {
            // Each graph is a canvas child named GraphingPanel1 or GraphingPanel2, separate from
            // its settings panel under EditPanel.
            GameObject graph = UI("GraphingPanel" + (i + 1), canvas, typeof(GraphScript));
            graphs[i] = graph.GetComponent<GraphScript>();
            GameObject maskWindow = UI("MaskWindow", graph);
            // The mask window is 300 by 200, and the background's anchors from (0, 0) to (1, 1)
            // stretch it over the whole window.
            maskWindow.GetComponent<RectTransform>().sizeDelta = new Vector2(300, 200);
            RectTransform background = UI("Background", maskWindow).GetComponent<RectTransform>();
            (background.anchorMin, background.anchorMax) = (new Vector2(0, 0), new Vector2(1, 1));
            // Title holds the Text's GameObject, not the Text component.
            graphs[i].Title = UI("Title", graph, typeof(Text));
            graphs[i].PlottingPointPrefab = plottingPoint;
            // Both graphs share the simulation panel's one ElapsedTime object.
            graphs[i].ElapsedTimeText = elapsedTime;
        }

        Button("SaveButton", canvas, gui.OnSaveScene);
        Button("LoadButton", canvas, gui.OnLoadScene);
        Button("ExitButton", canvas, gui.ExitProgram);
        // FilePanel builds the name input, scroll view and two buttons under the panel and returns
        // fileButton unchanged, so one tuple sets all three fields, for save and load alike.
        SaveScript save = UI("SavePanel", canvas, typeof(SaveScript)).GetComponent<SaveScript>();
        (save.TextInputBox, save.ScrollView, save.FileButtonPrefab) = FilePanel(save.gameObject, save.OnSubmit, save.OnCancel, fileButton);
        LoadScript load = UI("LoadPanel", canvas, typeof(LoadScript)).GetComponent<LoadScript>();
        (load.TextInputBox, load.ScrollView, load.FileButtonPrefab) = FilePanel(load.gameObject, load.OnSubmit, load.OnCancel, fileButton);
        // NoticePanel holds a Window with a Notice heading, a close button and an empty Message
        // text.
        GameObject window = UI("Window", UI("NoticePanel", canvas));
        UI("Heading", window, typeof(Text)).GetComponent<Text>().text = "Notice";
        Button("CloseButton", window, gui.CloseNoticePanel);
        UI("Message", window, typeof(Text));

        GameObject cameraObject = new GameObject("CameraObject", typeof(CameraManagementScript));
        // The tag matters: Camera.main returns only a camera whose object carries MainCamera, is
        // in the scene and is active in the hierarchy.
        GameObject mainCamera = new GameObject("MainCamera", typeof(Camera)) { tag = "MainCamera" };
        mainCamera.transform.SetParent(cameraObject.transform);
        mainCamera.transform.position = new Vector3(10, 10, 10);
        // From (10, 10, 10), a yaw of 225 turns the camera to face negative x and z, and the pitch
        // of 45 tilts it downward.
        mainCamera.transform.rotation = Quaternion.Euler(45, 225, 0);
        CameraManagementScript cameraScript = cameraObject.GetComponent<CameraManagementScript>();
        (cameraScript.ProjectileDropDown1, cameraScript.ProjectileDropDown2, cameraScript.ProjectileDropDown3) = (graphDropdowns[0], graphDropdowns[1], readoutDropdown);
        topViewButton.GetComponent<Button>().onClick.AddListener(cameraScript.OrientTop);
        // Each of the three projectile dropdowns gets the camera's GameObject, not its Camera
        // component.
        foreach (ProjectileDropDownScript dropdown in new[] { graphDropdowns[0], graphDropdowns[1], readoutDropdown }.Select(d => d.GetComponent<ProjectileDropDownScript>()))
            dropdown.CameraObject = mainCamera;

        // This is the scene's working assembly, handed to the GUI script below together with the
        // Camera component.
        GameObject mainAssembly = new GameObject("MainAssembly", typeof(AssemblyManagementScript));
        mainAssembly.GetComponent<AssemblyManagementScript>().SubAssemblyObject = subAssembly;
        (gui.MainAssembly, gui.MainCamera) = (mainAssembly, mainCamera.GetComponent<Camera>());

        // Awake and OnEnable are sent only now, after every field above is set. Marked assets are
        // no longer roots and get none.
        Host.StartScene();
        // The first frame sends Start to the scripts enabled by StartScene, then their first
        // Update.
        Host.RunFrame();
    }

    /// <summary>
    /// It returns its argument, so a constructor can be wrapped inline.
    /// </summary>
    private static GameObject Asset(GameObject root)
    {
        Host.MarkAsset(root);
        return root;
    }

    /// <summary>An element prefab: child 0 "Nodes" with Node1 and Node2 at -node and +node, child 1 "Rectangle".</summary>
    private static GameObject Element(string name, Type script, Vector3 node, Vector3 rectangleScale)
    {
        // Each element root carries NodeConnectionScript next to its own script, and Parts later
        // reads the node references from it.
        GameObject root = Asset(new GameObject(name, typeof(NodeConnectionScript), script));
        // For example, the Track element is registered as Prefabs/Track.
        Host.AddResource("Prefabs/" + name, root);
        // Nodes must be made before Rectangle so they become children 0 and 1, the indices Parts
        // and Start rely on.
        GameObject nodes = Child("Nodes", root);
        NodeConnectionScript nodeConnectionScript = root.GetComponent<NodeConnectionScript>();
        nodeConnectionScript.NodeObj01 = Node("Node1", nodes, -node);
        nodeConnectionScript.NodeObj02 = Node("Node2", nodes, node);
        Child("Rectangle", root, typeof(MeshRenderer)).transform.localScale = rectangleScale;
        return root;
    }

    private static (GameObject, GameObject, GameObject) Parts(GameObject element)
    {
        NodeConnectionScript nodeConnectionScript = element.GetComponent<NodeConnectionScript>();
        return (nodeConnectionScript.NodeObj01, nodeConnectionScript.NodeObj02, element.transform.GetChild(1).gameObject);
    }

    private static GameObject Node(string name, GameObject parent, Vector3 position)
    {
        GameObject node = Child(name, parent, typeof(MeshRenderer));
        node.transform.position = position;
        node.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
        // The material is null unless NodePointMaterial was registered first, as Start does.
        node.GetComponent<MeshRenderer>().material = Resources.Load<Material>("NodePointMaterial");
        return node;
    }

    private static GameObject Child(string name, GameObject parent, params Type[] components)
    {
        GameObject child = new GameObject(name, components);
        child.transform.SetParent(parent.transform);
        return child;
    }

    /// <summary>
    /// RectTransform always comes first, then the extra types. For example, UI("Values", p,
    /// typeof(Text)) gives an object with a RectTransform and a Text.
    /// </summary>
    private static GameObject UI(string name, GameObject parent, params Type[] components)
        => Child(name, parent, new[] { typeof(RectTransform) }.Concat(components).ToArray());

    private static GameObject Button(string name, GameObject parent, UnityAction onClick)
    {
        GameObject button = UI(name, parent, typeof(Button));
        // A null action leaves the button without a listener, as happens for TopViewButton.
        if (onClick != null) button.GetComponent<Button>().onClick.AddListener(onClick);
        return button;
    }

    private static GameObject Dropdown(string name, GameObject parent, params string[] options)
    {
        GameObject dropdown = UI(name, parent, typeof(Dropdown));
        Dropdown control = dropdown.GetComponent<Dropdown>();
        // The caption is a Label Text child. A projectile dropdown is made with an empty options
        // list.
        control.captionText = UI("Label", dropdown, typeof(Text)).GetComponent<Text>();
        control.AddOptions(options.ToList());
        return dropdown;
    }

    private static GameObject ProjectileDropdown(GameObject parent, GameObject projectileNumber)
    {
        GameObject dropdown = Dropdown("ProjectileDropdown", parent);
        // All projectile dropdowns share the one ProjectileNumber prefab.
        dropdown.AddComponent<ProjectileDropDownScript>().ProjectileNumber = projectileNumber;
        return dropdown;
    }

    /// <summary>NameInput, ScrollView/Viewport/Content, SubmitButton and CancelButton under panel.</summary>
    private static (GameObject, GameObject, GameObject) FilePanel(GameObject panel, UnityAction submit, UnityAction cancel, GameObject fileButton)
    {
        GameObject nameInput = UI("NameInput", panel, typeof(InputField));
        GameObject scrollView = UI("ScrollView", panel);
        // Content sits under Viewport, which sits under ScrollView. Only ScrollView is returned.
        UI("Content", UI("Viewport", scrollView));
        Button("SubmitButton", panel, submit);
        Button("CancelButton", panel, cancel);
        return (nameInput, scrollView, fileButton);
    }
}
