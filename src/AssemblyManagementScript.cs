/*
 * Tracks the node handles of placed objects and lets the user drag, snap, retype and delete them
 * in edit mode. In simulation mode it groups connected objects under new sub-assembly parents and
 * hands pivots, split joints and anchors to them. Editing runs as a chain of coroutines:
 * CheckCurserPosition polls the cursor each frame and hands a click to MouseDownOnNode.
 * MouseDownOnNode either retypes the node or starts FollowCurser, and each of these restarts
 * CheckCurserPosition when done. The Moving, snapFlag, locationIndex and intersectionRange fields
 * are shared across these coroutines. A node's placeable object is two parents up and its
 * sub-assembly three parents up.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// Implements a object management system which allows development of a build system at run time
[System.Serializable]
public class AssemblyManagementScript : MonoBehaviour {
    /// <summary>
    /// Node, MouseDownFlag and MouseOverFlag are parallel lists: index i of each flag list belongs
    /// to Node[i], so UpdateNodeList and RemoveNode must add and remove entries in step.
    /// </summary>
    [SerializeField] private List<GameObject> Node = new List<GameObject>();
    [SerializeField] private List<bool> MouseDownFlag = new List<bool> ();
    [SerializeField] private List<bool> MouseOverFlag = new List<bool> ();
    private List<bool> removedFlag = new List<bool> ();
    /// <summary>
    /// Each Pivots and SplitJoints entry holds two nodes in the order UpdateTypeList pairs them;
    /// applyPhysics gives the joint to the first node's sub-assembly.
    /// </summary>
    [SerializeField] private List<GameObject[]> Pivots = new List<GameObject[]> ();
    [SerializeField] private List<GameObject> Anchors = new List<GameObject> ();
    [SerializeField] private List<GameObject[]> SplitJoints = new List<GameObject[]> ();
    /// <summary>
    /// firstNode is true while UpdateTypeList waits for the first node of a pair; Moving is true
    /// while a clicked node is being handled, which keeps CheckCurserPosition's loop from running.
    /// </summary>
    private bool firstNode = true, EditMode, Moving, MouseUp, BreakFlag, JustMoved;
    [SerializeField] private List<GameObject> AssemblyElements = new List<GameObject>();

    private Vector3 NodePos, MousePos;
    /// <summary>
    /// Half-width in screen pixels of the square hit box around a node, recomputed from that node's
    /// camera depth before each use.
    /// </summary>
    private float intersectionRange;
    [Tooltip("The range around a node to snap to.")]
    const int RangeMultiplier = 100;
    private GameObject Canvas, OtherNode;
    private GUIScript gUIScript;
    private string mode;
    private bool snapFlag;
    public Camera VeiwCamera;
    public GameObject SubAssemblyObject;
    /// <summary>
    /// Index into FollowCurser's OtherNodes of the node the dragged node is snapped to, or -1 when
    /// it is not snapped.
    /// </summary>
    private int locationIndex = -1;
    /// <summary>
    /// Visited is the working list for Assemble's traversal; SubAssembly holds every parent made by
    /// CreateSubAssembly, which applyPhysics walks.
    /// </summary>
    private List<GameObject> Visited = new List<GameObject>(), SubAssembly = new List<GameObject>();
    public List<GameObject> Projectiles = new List<GameObject>();

    public void AddSceneObject(GameObject obj) {
        AssemblyElements.Add(obj);
    }

    public void RemoveAnchors(GameObject obj) {
        Anchors.Remove(obj);
        Anchors.TrimExcess();
    }
    /// <summary>
    /// The object leaves the list first and is destroyed last, so OnDelete runs while it still
    /// exists; Unity defers the actual destruction to the end of the frame.
    /// </summary>
    public void DeleteSceneObject(GameObject obj) {
        AssemblyElements.Remove(obj);
        
        // Calls 'OnDelete' method to proceed with deletion
        NodeConnectionScript nodeConnectionScript = obj.GetComponent<NodeConnectionScript>();
        nodeConnectionScript.OnDelete(this);

        Destroy(obj);
    }
    /// <summary>
    /// Adding does not check for duplicates; removal takes out only the first match and does
    /// nothing when the object is absent.
    /// </summary>
    public void UpdateProjectilesList(GameObject Proj, bool isInScene) {
        // Add or remove object from projectile list
        if(isInScene) {
            Projectiles.Add(Proj);
        } else {
            if(Projectiles.IndexOf(Proj) != -1) {
                Projectiles.RemoveAt(Projectiles.IndexOf(Proj));
            }
        }
        Projectiles.TrimExcess();
    }
    /// <summary>
    /// Builds a new list with all nodes first and then all projectiles, so changing it does not
    /// touch either field.
    /// </summary>
    public List<GameObject> getObjList() {
        return Node.Concat(Projectiles).ToList();
    }

    /// <summary>
    /// The flag entries are removed at the node's index before the node itself, keeping the three
    /// parallel lists aligned; a node not in the list changes nothing.
    /// </summary>
    public void RemoveNode(GameObject node) {
        if(Node.IndexOf(node) != -1) {
            MouseDownFlag.RemoveAt(Node.IndexOf(node));
            MouseOverFlag.RemoveAt(Node.IndexOf(node));
        }
        Node.Remove(node);
        Node.TrimExcess();
    }

    // Updates node typing and lists
    public void UpdateTypeList(GameObject node, string type, string oldType) {
        if(type == "SplitJoint" || oldType == "SplitJoint" || type == "Pivot" || oldType == "Pivot") {
            // If first loop iteration, set key pair
            if(firstNode) {
                OtherNode = node;
                firstNode = false;
            } else {
                // Remove if already added
                if(oldType == "Pivot") {
                    // FindListIndex returns -1 when no pair matches and RemoveAt(-1) throws, so
                    // the catch turns a missing pair into a log message and the new pair is still
                    // added below.
                    try {
                        Pivots.RemoveAt(FindListIndex(Pivots, node, OtherNode)); // Find index of node pair
                    } catch {
                        Debug.Log("Fatal Error: Unable to locate Pivot");
                    }
                } else if(oldType == "SplitJoint") {
                    try {
                        SplitJoints.RemoveAt(FindListIndex(SplitJoints, node, OtherNode)); // Find index of node pair
                    } catch {
                        Debug.Log("Fatal Error: Unable to locate SplitJoint");
                    }
                }
                
                if(type == "Pivot") {
                    GameObject[] Pivot = new GameObject[] {node, OtherNode};
                    Pivots.Add(Pivot);
                }
                else if(type == "SplitJoint") {
                    GameObject[] SplitJoint = new GameObject[] {node, OtherNode};
                    SplitJoints.Add(SplitJoint);
                }
                // Resetting here makes the next Pivot or SplitJoint call start a new pair.
                firstNode = true;
            }
        }

        // Update Anchor list
        if(oldType == "Anchor") {
            Anchors.Remove(node);
        }
        if(type == "Anchor") {
            Anchors.Add(node);
        }
    }

    /// <summary>
    /// Returns the index of the first array holding both nodes in either order, or, when other is
    /// null, the first holding node in either slot; -1 if none. With {A,B},{C,D}: (D, C) gives 1
    /// and (B, null) gives 0.
    /// </summary>
    private int FindListIndex(List<GameObject[]> list, GameObject node, GameObject other) {
        int result = -1, i = 0;

        // Pivot and SplitJoint Node must have a pair
        if(other != null) {
            foreach(GameObject[] arr in list) {
                if(node == arr[0] && other == arr[1]) {
                    result = i;
                    break;
                } else if(other == arr[0] && node == arr[1]) {
                    result = i;
                    break;
                }
                i++;
            }

        // Anchor nodes, on the other hand, do not require a pair
        } else {
            foreach(GameObject[] arr in list) {
                if(node == arr[0]) {
                    result = i;
                    break;
                } else if(node == arr[1]) {
                    result = i;
                    break;
                }
                i++;
            }
        }
        
        return result;
    }

    /// <summary>
    /// Links node with otherNode and with every node already on otherNode's list, in both
    /// directions, so a node joining a shared point is connected to all nodes there. Each update is
    /// its own coroutine, started but not awaited.
    /// </summary>
    private void AddConnections(GameObject node, GameObject otherNode, NodeConnectionScript nodeConnectionScript) {
        // Update node1 and node2
        StartCoroutine(nodeConnectionScript.UpdateConnection(node, otherNode, true));

        // Get node parent, then get NodeConnectionScript 
        GameObject otherGameObject = otherNode.transform.parent.parent.gameObject;
        NodeConnectionScript otherNodeConnectionScript = otherGameObject.GetComponent<NodeConnectionScript>();
        List<GameObject> list = otherNodeConnectionScript.GetNodeList(otherNode);
        for(int i = 0; i < list.Count; i++) {
            GameObject TempGameObject = list[i].transform.parent.parent.gameObject;
            NodeConnectionScript TempNodeConnectionScript = TempGameObject.GetComponent<NodeConnectionScript>();
            StartCoroutine(nodeConnectionScript.UpdateConnection(node, list[i], true));
            StartCoroutine(TempNodeConnectionScript.UpdateConnection(list[i], node, true));
        }
        StartCoroutine(otherNodeConnectionScript.UpdateConnection(otherNode, node, true));
    }
    
    /// <summary>
    /// Undoes AddConnections: node returns to Standard type, otherNode and every node on
    /// otherNode's list drop their link to node, and node's own list is cleared last.
    /// </summary>
    public void RemoveConnections(GameObject node, GameObject otherNode, NodeConnectionScript nodeConnectionScript) {
        nodeConnectionScript.UpdateNodeType(node, "Standard");

        // Get node parent, then get NodeConnectionScript 
        GameObject otherGameObject = otherNode.transform.parent.parent.gameObject;
        NodeConnectionScript otherNodeConnectionScript = otherGameObject.GetComponent<NodeConnectionScript>();
        StartCoroutine(otherNodeConnectionScript.UpdateConnection(otherNode, node, false));
        
        // Get other connected nodes to current node
        List<GameObject> list = otherNodeConnectionScript.GetNodeList(otherNode);
        for(int i = 0; i < list.Count; i++) {
            GameObject TempGameObject = list[i].transform.parent.parent.gameObject;
            NodeConnectionScript TempNodeConnectionScript = TempGameObject.GetComponent<NodeConnectionScript>();
            StartCoroutine(TempNodeConnectionScript.UpdateConnection(list[i], node, false));
        }
        StartCoroutine(nodeConnectionScript.ClearConnectionList(node));
    }

    /// <summary>
    /// Needs a scene object named Canvas with a GUIScript; the mode read here is the one
    /// CheckCurserPosition starts with.
    /// </summary>
    void OnEnable() {
        snapFlag = false;

        // Camera and Canvas
        VeiwCamera = Camera.main;

        Canvas = GameObject.Find("Canvas");
        gUIScript = Canvas.GetComponent<GUIScript>();
        mode = gUIScript.GetMode();
    }

    public void OnEditMode() {
        StopAllCoroutines(); // Ends the CheckCurserPosition already running, so only one copy runs
        ShowAllSpecialNodes(); // Show all nodes for editing instead of only standard nodes

        EditMode = true;
        StartCoroutine(CheckCurserPosition());
    }
    
    /// <summary>
    /// Clearing EditMode ends the CheckCurserPosition and FollowCurser loops at their next check.
    /// Assemble must run before applyPhysics, because applyPhysics reaches each node's
    /// SubAssemblyScript three parents up, which exists only after Assemble reparents the objects.
    /// </summary>
    public void OnSimulationMode() {
        EditMode = false;

        Assemble();
        applyPhysics();
    }

    public void SetEditMode(bool set) {
        EditMode = set;
    }

    /// <summary>
    /// Only the node list and its two flag lists are cleared; pairs, anchors, elements and
    /// projectiles are kept.
    /// </summary>
    public void clearLists() {
        Node.Clear();
        MouseDownFlag.Clear();
        MouseOverFlag.Clear();
    }

    /// <summary>
    /// Each node gets its own false MouseDown and MouseOver entries, so index i of all three lists
    /// still refers to the same node.
    /// </summary>
    public void UpdateNodeList(GameObject parent, GameObject node1, GameObject node2) {
        // Used as a helper method to help the 'CheckCurserPosition' method keep track of nodes and alert MouseDown and MouseOver objects
        Node.Add(node1);
        MouseDownFlag.Add(false);
        MouseOverFlag.Add(false);
        Node.Add(node2);
        MouseDownFlag.Add(false); 
        MouseOverFlag.Add(false);
    }

    private IEnumerator CheckCurserPosition() { // Check cursor against each node to determin if the user has clicked or hovered over
        BreakFlag = false;

        // Loops once per frame until edit mode ends or a click sets Moving; on a click it ends
        // with yield break, and the handler it starts restarts it later.
        while(EditMode && !Moving) {
            if(mode != "Delete") {
                for(int i=0; i < Node.Count; i++) {
                    Vector3 MousePos = Input.mousePosition;
                    NodePos = VeiwCamera.WorldToScreenPoint(Node[i].transform.position);
                    // The hit range shrinks with distance: RangeMultiplier 100 over a screen depth
                    // of 20 gives a 5-pixel half-width around the node's screen point, and a depth
                    // of 50 gives 2 pixels.
                    intersectionRange = RangeMultiplier/VeiwCamera.WorldToScreenPoint(Node[i].transform.position).z;
                    if((NodePos.x - intersectionRange < MousePos.x && MousePos.x < NodePos.x + intersectionRange && NodePos.y - intersectionRange < MousePos.y && MousePos.y < NodePos.y + intersectionRange)) {                    
                        if(Input.GetMouseButtonDown(0)) {
                            // One object at a time can be placed
                            for(int j = 0; j < MouseDownFlag.Count; j++) {
                                // Node i is claimed as soon as any flag in the list is still
                                // false; this coroutine then ends and MouseDownOnNode takes over.
                                if(!MouseDownFlag[j]) {
                                    MouseDownFlag[i] = true;
                                    Moving = true;

                                    StartCoroutine(MouseDownOnNode(Node[i], i)); 
                                    BreakFlag = true; // Allows break of the 'for' loop 
                                    yield break;
                                }
                            }
                        } else {
                            // Hovering without a click clears any press on this node and shows it
                            // once, on the frame the cursor enters its box.
                            Moving = false;
                            MouseDownFlag[i] = false;
                            
                            if(!MouseOverFlag[i]) {
                                MouseOverFlag[i] = true;
                                
                                // Show the mouse overed upon node
                                MouseOverNode(Node[i]);
                            }
                        }
                    } else {
                        // Outside the hit box only Standard nodes are hidden; nodes of any other
                        // type stay visible.
                        MouseOverFlag[i] = false;

                        // Hide the node if not MouseDown
                        if(!MouseDownFlag[i]) {
                            GameObject TempGameObj = Node[i].transform.parent.parent.gameObject;
                            NodeConnectionScript TempNCS = TempGameObj.GetComponent<NodeConnectionScript>();
                            if(TempNCS.GetNodeType(Node[i])=="Standard") {
                                Node[i].SetActive(false);
                            }
                        }
                    }
                    if(BreakFlag) {
                        yield break;
                    }
                }
            } else {
                // Deletion Mode
                for(int i = 0; i < AssemblyElements.Count; i++) {
                    Vector3 MousePos = Input.mousePosition;
                    // Each element is tested at the screen position of its child 1, using the
                    // intersectionRange last set by the node loop or FollowCurser, since it is not
                    // recomputed here.
                    Vector3 ObjPosition = VeiwCamera.WorldToScreenPoint(AssemblyElements[i].transform.GetChild(1).position); // *child 1 to get visual mesh
                    if((ObjPosition.x - intersectionRange < MousePos.x && MousePos.x < ObjPosition.x + intersectionRange && ObjPosition.y - intersectionRange < MousePos.y && MousePos.y < ObjPosition.y + intersectionRange) && Input.GetMouseButtonDown(0)) {
                        DeleteSceneObject(AssemblyElements[i]);
                    }
                }
            }
            // The mode is reread every frame, so switching to or from Delete takes effect on the
            // next frame.
            mode = gUIScript.GetMode();
            yield return null;
        }
        yield return null;
    }

    /// <summary>
    /// In Build mode the press becomes a drag; in any other mode the mode string itself becomes the
    /// node's new type, Moving is cleared and CheckCurserPosition is restarted after the wait.
    /// </summary>
    private IEnumerator MouseDownOnNode(GameObject node, int flagPos) { // Check mode, and perform corresponding action
        GameObject Canvas = GameObject.Find("Canvas");
        GUIScript gUIScript = Canvas.GetComponent<GUIScript>();

        GameObject placeableObj = node.transform.parent.parent.gameObject;
        NodeConnectionScript NCS = placeableObj.GetComponent<NodeConnectionScript>();
        string mode = gUIScript.GetMode(); // Get Build System Mode
        if(mode == "Build") {
            StartCoroutine(FollowCurser(node, flagPos));
        } else {
            // Update node type and exit
            NCS.UpdateNodeType(node, mode);
            Moving = false;
            MouseUp = false;
            yield return new WaitUntil(() => MouseUp = true);
            StartCoroutine(CheckCurserPosition());
        }
    }

    void OnMouseUp() {
        MouseUp = true;
    }

    void MouseOverNode(GameObject node) {
        // Show the mouse overed upon node
        node.SetActive(true);
    }

    /// <summary>
    /// Drags node with the cursor until the left button is released or edit mode ends. It snaps
    /// onto a nearby node of another object and unsnaps when the cursor leaves that node's hit box.
    /// </summary>
    public IEnumerator FollowCurser(GameObject node, int flagPos) { // Has node follow the element move until mouse up        
        // Identify node type
        GameObject PlaceableObject = node.transform.parent.parent.gameObject;
        NodeConnectionScript nodeConnectionScript = PlaceableObject.GetComponent<NodeConnectionScript>();
        
        // Screen-space depth of the node at the start; reusing it in ScreenToWorldPoint keeps the
        // dragged node at that distance from the camera.
        float initialPosRelToCam = VeiwCamera.WorldToScreenPoint(node.transform.position).z;
        Vector2 mousePos = new Vector2();
        
        // Update list of other nodes that are not connected for snapping process
        List<GameObject> OtherNodes = new List<GameObject>();
        if(Node.Count != 0) {
            for(int i = 0; i < Node.Count; i++) {
                // Nodes under the same parent as the dragged node are left out, so it cannot snap
                // to its own siblings.
                if(node.transform.parent.gameObject != Node[i].transform.parent.gameObject) {
                    OtherNodes.Add(Node[i]);
                    removedFlag.Add(true); // Set removed flags to true
                }
            }
        }

        while(MouseDownFlag[flagPos] && EditMode) {
            NodePos = VeiwCamera.WorldToScreenPoint(node.transform.position);
            mousePos.x = Input.mousePosition.x;
            mousePos.y = Input.mousePosition.y;

            if(OtherNodes.Count != 0) {
                for(int i = 0; i < OtherNodes.Count; i++) {
                    Vector3 OtherNodePos = VeiwCamera.WorldToScreenPoint(OtherNodes[i].transform.position);
                    // Each other node gets a hit range from its own depth; the shared field keeps
                    // the value of the last node checked.
                    intersectionRange = RangeMultiplier/OtherNodePos.z;

                    // Check node positions and snap node if close enough
                    if((OtherNodePos.x - intersectionRange < mousePos.x && mousePos.x < OtherNodePos.x + intersectionRange && OtherNodePos.y - intersectionRange < mousePos.y && mousePos.y < OtherNodePos.y + intersectionRange)) {
                        GameObject PlaceableObj = OtherNodes[i].transform.parent.parent.gameObject;
                        NodeConnectionScript NCS = PlaceableObj.GetComponent<NodeConnectionScript>();
                        // Only one snap at a time: snapFlag stays set until WaitUntilCurserFree
                        // clears it after unsnapping, or until the drag ends.
                        if(!snapFlag) {
                            // Only attach to nodes that can be connected to
                            if(NCS.GetNodeType(OtherNodes[i]) != "Pivot" && NCS.GetNodeType(OtherNodes[i]) != "SplitJoint") {

                                Vector3 OtherNodePosition = OtherNodes[i].transform.position;

                                // Attach nodes
                                node.transform.position = OtherNodePosition;
                                snapFlag = true;

                                // Update node list connections
                                AddConnections(node, OtherNodes[i], nodeConnectionScript);

                                locationIndex = i;
                            }
                        }
                    } else {
                        // Detach node when not in snap range
                        if(i == locationIndex) {
                            // Only the node last snapped to triggers an unsnap, and locationIndex
                            // is reset first so this runs once when the cursor leaves.
                            locationIndex = -1;
                            RemoveConnections(node, OtherNodes[i], nodeConnectionScript);

                            // Allow freemoving only when not colliding (over the same node), does not snap until then.
                            StartCoroutine(WaitUntilCurserFree(OtherNodePos));
                        }
                        
                        // Default follow curser
                        if(!snapFlag) {
                            // While snapFlag is still set after an unsnap, the node stays at the
                            // old snap point instead of following the cursor.
                            node.transform.position = VeiwCamera.ScreenToWorldPoint(new Vector3(mousePos.x, mousePos.y, initialPosRelToCam));
                        }
                    }
                }
            } else {
                // Default follow curser
                node.transform.position = VeiwCamera.ScreenToWorldPoint(new Vector3(mousePos.x, mousePos.y, initialPosRelToCam));
            }
            
            // Update track if Structural Element
            if(node.transform.parent.parent.gameObject.GetComponent<StructEleScript>() != null) {
                // Each frame the owning object refits itself to the moved node through the first
                // of StructEleScript, ProjectileScript or TrackScript found on it; an object with
                // none only logs.
                StructEleScript TempSES = PlaceableObject.GetComponent<StructEleScript>();
                TempSES.UpdateLocalPosition();
            // Otherwise if it is a projectile then update its position
            } else if(node.transform.parent.parent.gameObject.GetComponent<ProjectileScript>() != null) {
                ProjectileScript TempPS = PlaceableObject.GetComponent<ProjectileScript>();
                TempPS.UpdateLocalPosition();
            } else if(node.transform.parent.parent.gameObject.GetComponent<TrackScript>() != null) {
                TrackScript TempTS = PlaceableObject.GetComponent<TrackScript>();
                TempTS.UpdateLocalPosition();
            } else {
                Debug.Log("Fatal error: Object type not found!");
            }
            
            // Exit MouseDown if mouse is un-pressed
            if(Input.GetMouseButtonUp(0)) {
                // Clearing the flag makes the while condition fail at the next check, after this
                // frame's yield.
                MouseDownFlag[flagPos] = false;
            }
            yield return null; // Holds while loop until next frame
        }
        
        // Free moving ended
        snapFlag = false;
        // Moving must be false before the restart, or CheckCurserPosition's loop would not run;
        // snapFlag is cleared just above so the next drag can snap.
        Moving = false;
        OtherNodes.Clear();

        StartCoroutine(CheckCurserPosition()); // Restart CheckCurserPos
    }

    /// <summary>
    /// Keeps snapFlag set until the cursor leaves a box 2 pixels wider on each side than
    /// intersectionRange around the old snap point, then clears it. With a range of 10, the cursor
    /// must get at least 12 pixels from the point along x or y. The shared range is reread each
    /// frame.
    /// </summary>
    private IEnumerator WaitUntilCurserFree(Vector3 OtherNodePos) {
        Vector2 mousePos = new Vector2();
        mousePos.x = Input.mousePosition.x;
        mousePos.y = Input.mousePosition.y;
        while(OtherNodePos.x - (intersectionRange + 2) < mousePos.x && mousePos.x < OtherNodePos.x + (intersectionRange + 2) && OtherNodePos.y - (intersectionRange + 2) < mousePos.y && mousePos.y < OtherNodePos.y + (intersectionRange + 2)) {
            mousePos.x = Input.mousePosition.x;
            mousePos.y = Input.mousePosition.y;
            yield return null;
        }
        snapFlag = false;
        yield return null;
    }

    /// <summary>
    /// Each frame moves the object to the cursor at a fixed depth of 10 units from the camera,
    /// until the left button is pressed.
    /// </summary>
    public IEnumerator SimpleFollowCurser(GameObject gameObject) {
        Vector3 mousePos = new Vector3();
        while(!Input.GetMouseButtonDown(0)) {
            mousePos.x = Input.mousePosition.x;
            mousePos.y = Input.mousePosition.y;
            mousePos.z = Input.mousePosition.z;
            gameObject.transform.position = VeiwCamera.ScreenToWorldPoint(new Vector3(mousePos.x, mousePos.y, 10));
            yield return null;
        }
        yield return null;
    }

    /// <summary>
    /// Activates both nodes of every recorded Pivot and SplitJoint pair and every anchor node, so
    /// typed nodes are visible when editing begins.
    /// </summary>
    public void ShowAllSpecialNodes() {
        // Pivot nodes
        foreach(GameObject[] Pivot in Pivots) {
            Pivot[0].SetActive(true);
            Pivot[1].SetActive(true);
        }

        // SplitJoint nodes
        foreach(GameObject[] SplitJoint in SplitJoints) {
            SplitJoint[0].SetActive(true);
            SplitJoint[1].SetActive(true);
        }

        // Anchors nodes
        foreach(GameObject Anchor in Anchors) {
            Anchor.SetActive(true);
        }
    }

    /// <summary>
    /// Splits the direct children into connected groups and gives each group a new sub-assembly
    /// parent. The child list is taken before any parent is made, so the new parents, also children
    /// of this object, are never grouped themselves.
    /// </summary>
    public void Assemble() {
        List<GameObject> ListObjects = new List<GameObject>();
        List<GameObject> ObjListMinusChild = new List<GameObject>();
        int total = transform.childCount;
        Visited.Clear();
        for(int i = 0; i < total; i++) {
            ListObjects.Add(transform.GetChild(i).gameObject);
        }
        List<GameObject> TempObjList = new List<GameObject>();
        ObjListMinusChild = ListObjects;
        while(ObjListMinusChild.Count != 0) {
            // From the second pass on, TempObjList is the same list object as Visited, so this
            // Clear also empties Visited and each traversal starts with nothing marked.
            TempObjList.Clear();
            TempObjList = DepthFirstTrav(ObjListMinusChild[0], Visited);
            // Create element that is a parent for all current connected nodes
            CreateSubAssembly(TempObjList); // Apply ChildParent to attached objects
            // Except drops the group just reparented; the loop ends when every child is in a
            // group, and an object with no connections forms a group of one.
            ObjListMinusChild = ObjListMinusChild.Except(TempObjList).ToList(); // Remove visited from of all to visit
            ObjListMinusChild.TrimExcess();
        }
    }

    /// <summary>
    /// The parent is created at the world origin with no rotation under this object; assigning
    /// transform.parent keeps each child's world position, so grouped objects do not move.
    /// </summary>
    private void CreateSubAssembly(List<GameObject> Child) {
        GameObject ParentObj = Instantiate(SubAssemblyObject, new Vector3(0, 0, 0), Quaternion.identity);
        ParentObj.transform.parent = transform;
        SubAssembly.Add(ParentObj);
        for(int i = 0; i < Child.Count; i++) {
            Child[i].transform.parent = ParentObj.transform;
        }
    }

    /// <summary>
    /// Adds Obj and, recursively, every object reachable through connection lists to VisitedList
    /// and returns that same list. The recursive calls fill the shared list themselves; the Concat
    /// result is not kept. Recursion depth grows with the length of a connected chain.
    /// </summary>
    private List<GameObject> DepthFirstTrav(GameObject Obj, List<GameObject> VisitedList) {
        NodeConnectionScript NCS = Obj.GetComponent<NodeConnectionScript>();
        List<GameObject> NeighborList = NCS.getConnectionList();
        VisitedList.Add(Obj);
        for(int i = 0; i < NeighborList.Count; i++) {
            if(!VisitedList.Contains(NeighborList[i])) {
                VisitedList.Concat(DepthFirstTrav(NeighborList[i], VisitedList));
            }
        }
        return VisitedList;
    }

    /// <summary>
    /// Each node's sub-assembly is three parents up. A pair's first node's sub-assembly gets the
    /// joint, with the second node's sub-assembly as partner, and each anchor marks its
    /// sub-assembly. Physics is switched on for each sub-assembly only after all joints and anchors
    /// are set.
    /// </summary>
    private void applyPhysics() {
        // Pivot Nodes
        for(int i = 0; i < Pivots.Count; i++) {
            SubAssemblyScript TempSubAssemblyScript = Pivots[i][0].transform.parent.parent.parent.gameObject.GetComponent<SubAssemblyScript>();
            TempSubAssemblyScript.AddPivot(Pivots[i][0], Pivots[i][1].transform.parent.parent.parent.gameObject);
        }

        // SplitJoint Nodes
        for(int i = 0; i < SplitJoints.Count; i++) {
            SubAssemblyScript TempSubAssemblyScript = SplitJoints[i][0].transform.parent.parent.parent.gameObject.GetComponent<SubAssemblyScript>();
            TempSubAssemblyScript.AddSplitJoint(SplitJoints[i][0], SplitJoints[i][1].transform.parent.parent.parent.gameObject);
        }

        // Anchors Nodes
        for(int i = 0; i < Anchors.Count; i++) {
            SubAssemblyScript TempSubAssemblyScript = Anchors[i].transform.parent.parent.parent.gameObject.GetComponent<SubAssemblyScript>();
            TempSubAssemblyScript.SetAnchored(true);
        }
        // Apply physics to all nodes
        foreach(GameObject ParentObj in SubAssembly) {
            SubAssemblyScript NSAS = ParentObj.GetComponent<SubAssemblyScript>();
            NSAS.UsePhysics();
        }
    }
    /// <summary>
    /// Re-links nodes that share a position and restores each node's type from its stored temporary
    /// type when they differ. Each matching pair is met in both orders, so AddConnections runs from
    /// each side.
    /// </summary>
    public void ReconstructConnections() {
        foreach(GameObject node in Node) {
            GameObject PlaceableObj = node.transform.parent.parent.gameObject;
            NodeConnectionScript NCS = PlaceableObj.GetComponent<NodeConnectionScript>();
            if(node != null) {
                foreach(GameObject otherNode in Node) {
                    // Unity's Vector3 equality is approximate, so positions that differ only by
                    // tiny floating-point error still count as the same point.
                    if(node != otherNode && node.transform.position == otherNode.transform.position) {
                        AddConnections(node, otherNode, NCS);
                    }
                }
            }
            if(NCS.GetNodeType(node) != NCS.getTempNodeType(node)) {
                NCS.UpdateNodeType(node, NCS.getTempNodeType(node));
            }
        }
    }
    /// <summary>
    /// Returns null only when the list is empty; otherwise i is used directly as the list index.
    /// </summary>
    public GameObject getProjectile(int i) {
        if(Projectiles.Count != 0) {
            return Projectiles[i];
        } else {
            return null;
        }
    }
    /// <summary>
    /// Returns the live list rather than a copy, so callers' changes affect this manager.
    /// </summary>
    public List<GameObject> getProjectileList() {
        // Returns projectile list
        return Projectiles;
    }
}
