using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/**
	\class NodeConnectionScript
	\brief This class is associated with each node structure in an assembly.  It serves as a container class to hold information about that node structure, such as connections, type, and object assocaition.
*/
public class NodeConnectionScript : MonoBehaviour
{

    //! \var string Node1Type
    //! \brief string representation of the type associated with node 1
    [SerializeField]
    private string Node1Type;

    //! \var string Node2Type
    //! \brief string representation of the type associated with node 2
    [SerializeField]
    private string Node2Type;

    //! \var GameObject Node1AssocitatedObject
    //! \brief the GameObject that node 1 is associated with
    [SerializeField]
    private GameObject Node1AssocitatedObject;

    //! \var GameObject Node2AssocitatedObject
    //! \brief the GameObject that node 2 is associated with
    [SerializeField]
    private GameObject Node2AssocitatedObject;

    //! \var GameObject Canvas
    //! \brief the canvas in the scene associated with this script
    private GameObject Canvas;

    //! \var GUIScript gUIScript
    //! \brief the GUIScript associated with this script
    private GUIScript gUIScript;
    
    //! \var string TempNode1Type
    //! \brief used for before updating node1type to check type
    private string TempNode1Type;

    //! \var string TempNode2Type
    //! \brief used for before updating node2type to check type
    private string TempNode2Type;

    //! \var GameObject NodeObj01
    //! \brief Node 1 of the physics node
    public GameObject NodeObj01;

    //! \var GameObject NodeObj02
    //! \brief Node 2 of the physics node
    public GameObject NodeObj02;

    //! \var Material Pivot
    //! \brief Material to attach to Node 1 or 2 to represent a pivot
    [HideInInspector]
    public Material Pivot;

    //! \var Material Anchor
    //! \brief Material to attach to Node 1 or 2 to represent an anchor
    [HideInInspector]
    public Material Anchor;

    //! \var Material SplitJoint
    //! \brief Material to attach to node 1 or 2 to represent a split joint
    [HideInInspector]
    public Material SplitJoint;

    //! \var Material Standard
    //! \brief  Material to attach as the default
    [HideInInspector]
    public Material Standard;

    //! \var List<GameObject> NodeObj01Connection
    //! \brief the node 2 objects connected to node 1
    [SerializeField]
    private List<GameObject> NodeObj01Connection = new List<GameObject>();

    //! \var List<GameObject> NodeObj02Connection
    //! \brief the node 1 objects connected to node 2
    [SerializeField]
    private List<GameObject> NodeObj02Connection = new List<GameObject>();

    /*
	 * return the node connection list
	 * This method returns the node connections (physics nodes).
	 */
    public List<GameObject> getNodeObjConnection(int node)
    {
        if (node == 1)
        {
            return NodeObj01Connection;
        }
        else if (node == 2)
        {
            return NodeObj02Connection;
        }
        else
        {
            Debug.Log("Fatal Error: Node not found!");
            return null;
        }
    }

    /*
	 * This method sets the temporary node type for each node.
	 */
    public void setTempNodeType(GameObject node, string type)
    {
        if(node == NodeObj01)
        {
            TempNode1Type = type;
        }else if(node == NodeObj02)
        {
            TempNode2Type = type;
        }
        else
        {
            Debug.Log("Fatal Error: node not found!");
        }
    }

    /*
	 * This method returns the temporary node type for each node.
	 */
    public string getTempNodeType(GameObject node)
    {
        if(node == NodeObj01)
        {
            return TempNode1Type;
        } else if (node == NodeObj02)
        {
            return TempNode2Type;
        }
        else
        {
            Debug.Log("Fatal Error: node not found!");
            return null;
        }
    }


    void OnEnable()
    {
        gUIScript = GameObject.Find("Canvas").GetComponent<GUIScript>();
        // The subscription is paired with OnDisable, so a disabled node never receives edit-mode
        // toggles.
        GUIScript.toggleEditMode += OnEditMode;
        // The materials are looked up by name in Resources. SetNodeType later reads these fields
        // by reflection using the type string, so the field names Pivot, Anchor, SplitJoint and
        // Standard must match the node-type strings exactly.
        Pivot = Resources.Load<Material>("PivotPointMaterial");
        Anchor = Resources.Load<Material>("AnchorPointMaterial");
        SplitJoint = Resources.Load<Material>("SplitJointMaterial");
        Standard = Resources.Load<Material>("NodePointMaterial");
    }

    void OnDisable()
    {
        GUIScript.toggleEditMode -= OnEditMode;
    }

    /*
	 * When the delete method in the move script is called, it calls this one to be sure all of the structure specific data is removed correctly.
	 */
    public void OnDelete(AssemblyManagementScript AMS)
    {
        //turn off all associations, including the connections
        foreach (var item in NodeObj01Connection)
        {
            item.SetActive(false);
        }
        foreach (var item in NodeObj02Connection)
        {
            item.SetActive(false);
        }
        AMS.RemoveNode(NodeObj01);
        AMS.RemoveNode(NodeObj02);
        // Each side's removal call is passed only the first connection. When a list is empty, that
        // side is skipped.
        if (NodeObj01Connection.Count > 0)
        {
            AMS.RemoveConnections(NodeObj01, NodeObj01Connection[0], this);
        }
        if (NodeObj02Connection.Count > 0)
        {
            AMS.RemoveConnections(NodeObj02, NodeObj02Connection[0], this);
        }
        // Anchors are also kept in a separate list by the manager, so they are removed here as
        // well.
        if (Node1Type == "Anchor")
        {
            AMS.RemoveAnchors(NodeObj01);
        }
        if (Node2Type == "Anchor")
        {
            AMS.RemoveAnchors(NodeObj02);
        }
    }

    /*
	 * When the edit mode button is clicked on the GUI, the assocaited method is called, which basically does setup stuff
	 * makes sure everything is in the appropriate materials for the mode, and adds everything to the special lists.
	 */
    public void OnEditMode()
    {
        var temp = gUIScript.getMainAssembly().GetComponent<AssemblyManagementScript>();
        // Structures that are inactive in the hierarchy are not re-registered.
        if (gameObject.activeInHierarchy)
        {
            // An associated object is set only while a pivot or split joint is active, so only
            // those nodes and their partner nodes are re-registered. Both are passed with
            // "Standard" as the old type.
            if (Node1AssocitatedObject != null)
            {
                temp.UpdateTypeList(NodeObj01, Node1Type, "Standard");
                temp.UpdateTypeList(Node1AssocitatedObject, Node1Type, "Standard");
            }
            if (Node2AssocitatedObject != null)
            {
                temp.UpdateTypeList(NodeObj02, Node2Type, "Standard");
                temp.UpdateTypeList(Node2AssocitatedObject, Node2Type, "Standard");
            }
        }
    }

    /*
	 * Accessor for the node types for each node
	 */
    public string GetNodeType(GameObject node)
    {
        if (node == NodeObj01)
        {
            if (Node1Type == "Pivot")
            {
                return "Pivot";
            }
            else if (Node1Type == "Anchor")
            {
                return "Anchor";
            }
            else if (Node1Type == "SplitJoint")
            {
                return "SplitJoint";
            }
            else
            {
                return "Standard";
            }
        }
        else if (node == NodeObj02)
        {
            if (Node2Type == "Pivot")
            {
                return "Pivot";
            }
            else if (Node2Type == "Anchor")
            {
                return "Anchor";
            }
            else if (Node2Type == "SplitJoint")
            {
                return "SplitJoint";
            }
            else
            {
                return "Standard";
            }
        }
        else
        {
            Debug.Log("Fatal Error: Node not found.");
            return null;
        }
    }

    /*
	 * Sets the default to each node.
	 */
    public void InitialiseNodeTypes()
    {
        Node1Type = "Standard";
        Node2Type = "Standard";
    }

    /*
	 * Sets the node type to the given type of the given node.  Used for initialisation
	 */
    private void SetNodeType(string type, GameObject node, string oldType)
    {
        // Reflection picks the public Material field whose name equals the type string. A type
        // with no matching public field makes GetField return null and throw here.
        var NewNodeType = (Material)GetType().GetField(type).GetValue(this);
        node.GetComponentInChildren<MeshRenderer>().material = NewNodeType;
        // This assumes the structure is a direct child of the assembly that holds
        // AssemblyManagementScript.
        var AssemblyManageScriptInstance = transform.parent.gameObject.GetComponent<AssemblyManagementScript>();
        // The manager is given both the new type and the old type, so it can move the node between
        // its per-type lists.
        AssemblyManageScriptInstance.UpdateTypeList(node, type, oldType);   //get the manager script to updte the lists accordingly.
        if (node == NodeObj01)
        {
            Node1Type = type;
        }
        else if (node == NodeObj02)
        {
            Node2Type = type;
        }
        else
        {
            Debug.Log("Fatal Error: Node not found.");
        }
    }

    /*
	 * When a node type changes, based upon the GUI button clicks, this method changes the type of a node, as well as the 
	 * appropriete connections associated with it.
	 */
    public void UpdateNodeType(GameObject node, string type)
    {
        string oldType;
        if (node == NodeObj01)
        {
            oldType = Node1Type;
            // An anchor may apply to any number of connections, so every connected node gets the
            // same type. Selecting the current type again toggles it, and all of those nodes go
            // back to Standard.
            if (type == "Anchor")
            {
                if (type != Node1Type)
                {
                    SetNodeType(type, node, oldType);  //update the node
                    foreach (var item in NodeObj01Connection)      //update the connections. 
                    {
                        // A connected node's structure script lives two levels up, on the node's
                        // grandparent. The same layout is assumed wherever connections are
                        // resolved.
                        var temp = item.transform.parent.parent.gameObject.GetComponent<NodeConnectionScript>();
                        temp.SetNodeType(type, item, oldType); //recall this function to test the other connection types.
                    }
                }
                else
                {
                    SetNodeType("Standard", node, oldType);
                    foreach (var item in NodeObj01Connection)
                    {
                        var temp = item.transform.parent.parent.gameObject.GetComponent<NodeConnectionScript>();
                        temp.SetNodeType("Standard", item, oldType); //recall this function to test the other connection types.
                    }
                }
            }
            else if (NodeObj01Connection.Count == 1)
            {
                if (type != Node1Type)
                {
                    SetNodeType(type, node, oldType);  //update the node
                    var temp = NodeObj01Connection[0].transform.parent.parent.gameObject.GetComponent<NodeConnectionScript>();
                    temp.SetNodeType(type, NodeObj01Connection[0], oldType); //recall this function to test the other connection types.
                    Node1AssocitatedObject = type != "Standard" ? NodeObj01Connection[0] : null;
                }
                else
                {
                    SetNodeType("Standard", node, oldType);  //update the node
                    var temp = NodeObj01Connection[0].transform.parent.parent.gameObject.GetComponent<NodeConnectionScript>();
                    temp.SetNodeType("Standard", NodeObj01Connection[0], oldType); //recall this function to test the other connection types.
                    Node1AssocitatedObject = null;
                }
            }
            else
            {
                // With zero or several connections, a Standard request is silently ignored and
                // only pivot or split-joint requests warn the user.
                if (type != "Standard" && type != "Anchor")
                {
                    Debug.Log("Error: Pivots and split joints must only be between 2 nodes.  Try Reconnecting them.");
                    gUIScript.NotifyUser("Error: Pivots and split joints must only be between 2 nodes.  Try Reconnecting them.");
                }
            }
        }
        else if (node == NodeObj02)
        {
            oldType = Node2Type;

            if (type == "Anchor")
            {
                if (type != Node2Type)
                {
                    SetNodeType(type, node, oldType);  //update the node
                    foreach (var item in NodeObj02Connection)      //update the connections.
                    {
                        var temp = item.transform.parent.parent.gameObject.GetComponent<NodeConnectionScript>();
                        temp.SetNodeType(type, item, oldType); //recall this function to test the other connection types.
                    }
                }
                else
                {
                    SetNodeType("Standard", node, oldType);
                    foreach (var item in NodeObj02Connection)
                    {
                        var temp = item.transform.parent.parent.gameObject.GetComponent<NodeConnectionScript>();
                        temp.SetNodeType("Standard", item, oldType); //recall this function to test the other connection types.
                    }
                }
            }
            else if (NodeObj02Connection.Count == 1)
            {
                if (type != Node2Type) //dont it if they are the same type
                {
                    SetNodeType(type, node, oldType);  //update the node
                    var temp = NodeObj02Connection[0].transform.parent.parent.gameObject.GetComponent<NodeConnectionScript>();
                    temp.SetNodeType(type, NodeObj02Connection[0], oldType); //recall this function to test the other connection types.
                    Node2AssocitatedObject = type != "Standard" ? NodeObj02Connection[0] : null;
                }
                else
                {
                    SetNodeType("Standard", node, oldType);  //update the node
                    var temp = NodeObj02Connection[0].transform.parent.parent.gameObject.GetComponent<NodeConnectionScript>();
                    temp.SetNodeType("Standard", NodeObj02Connection[0], oldType); //recall this function to test the other connection types.
                    Node2AssocitatedObject = null;
                }
            }
            else
            {
                if (type != "Standard" && type != "Anchor")
                {
                    Debug.Log("Error: Pivots and split joints must only be between 2 nodes. Try Reconnecting them.");
                    gUIScript.NotifyUser("Error: Pivots and split joints must only be between 2 nodes. Try Reconnecting them.");
                }
            }
        }
        else
        {
            Debug.Log("Fatal Error: Node not found.");
        }

    }

    /*
	 * Method to clear out the lists.
	 */
    public void ClearAllLists()
    {
        NodeObj01Connection.Clear();
        NodeObj02Connection.Clear();
    }

    /*
	 * Method to search a list for a given item.  Returns the index of the element if found, otherwise it returns -1.
	 */
    private static int LinearSearch(List<GameObject> list, GameObject SearchFor)
    { 
        // A value of -1 means not found and is also returned for an empty list. Callers compare
        // against -1.
        if (list.Count != 0) //linear search
        {
            //Find the index of the element.
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i] == SearchFor)
                {
                    return i; //index
                }
            }

            return -1; //not found
        }

        return -1;
    }

    /*
	 * Method to clear the connection lists of a given structure (node).
	 */
    public IEnumerator ClearConnectionList(GameObject node)
    {
        if (node == NodeObj01)
        {
            NodeObj01Connection.Clear();
        }
        else if (node == NodeObj02)
        {
            NodeObj02Connection.Clear();
        }
        else
        {
            Debug.Log("Fatal Error: Node not found.");
        }

        // These are written as coroutines but do all of their work before the first yield.
        yield return null;
    }

    /*
	 * Method to update the connection lists of a given strucuture (node).  This is done acccording to the GUI interaction.
	 */
    public IEnumerator UpdateConnection(GameObject node, GameObject ConnectedNode, bool isConnected)
    {
        int locationIndex;
        //Update the items in the list.
        if (node == NodeObj01)    //Depending on the original option, should remove based accordingly
        {
            if (isConnected)
            {
                // Adding is idempotent: duplicates and self-connections are never stored.
                if (LinearSearch(NodeObj01Connection, ConnectedNode) == -1) //add if it is not already in the list.
                    if (ConnectedNode != node)  //dont add itlsef.
                        NodeObj01Connection.Add(ConnectedNode);
            }
            else
            {
                if (NodeObj01Connection.Count != 0)
                {
                    locationIndex = LinearSearch(NodeObj01Connection, ConnectedNode);
                    if (locationIndex != -1)  //remove if it is found.
                    {
                        NodeObj01Connection.RemoveAt(locationIndex);
                        // The backing array is shrunk after every removal.
                        NodeObj01Connection.TrimExcess(); //Trim array
                    }
                }
            }
        }
        else if (node == NodeObj02)
        {
            if (isConnected)
            {
                if (LinearSearch(NodeObj02Connection, ConnectedNode) == -1) //add if it is not already in the list.
                    if (ConnectedNode != node)
                        NodeObj02Connection.Add(ConnectedNode);
            }
            else
            {
                if (NodeObj02Connection.Count != 0)
                {
                    locationIndex = LinearSearch(NodeObj02Connection, ConnectedNode);
                    if (locationIndex != -1)  //remove if it is found.
                    {
                        NodeObj02Connection.RemoveAt(locationIndex);
                        NodeObj02Connection.TrimExcess(); //Trim array
                    }
                }
            }
        }
        else
        {
            Debug.Log("Fatal Error: node not found.");
        }

        yield return null;
    }

    /*
	 * Accessor for node lists.
	 */
    public List<GameObject> GetNodeList(GameObject node)
    {
        List<GameObject> temp;

        //Update the items in the list.
        if (node == NodeObj01)    //Depending on the original option, should remove based accordingly
        {
            // This returns the live list, not a copy, so callers that modify it change this
            // structure.
            temp = NodeObj01Connection;
        }
        else if (node == NodeObj02)
        {
            temp = NodeObj02Connection;
        }
        else
        {
            Debug.Log("ERROR: Node not found.");
            temp = null;
        }

        return temp;
    }


    /*
	 * This method returns the connections of this structure.  It checks the node type and only adds the appropriate
	 * connections respectively.
	 */
    public List<GameObject> getConnectionList()
    {
        List<GameObject> temp = new List<GameObject>();

        // Pivot and split-joint sides are left out, so those connections do not count as rigid
        // links.
        if (Node1Type != "Pivot" && Node1Type != "SplitJoint")
        {
            for (int i = 0; i < NodeObj01Connection.Count; i++)
            {
                temp.Add(NodeObj01Connection[i].transform.parent.parent.gameObject); //add the connection
            }
        }
        if (Node2Type != "Pivot" && Node2Type != "SplitJoint")
        {
            for (int i = 0; i < NodeObj02Connection.Count; i++)
            {
                temp.Add(NodeObj02Connection[i].transform.parent.parent.gameObject); //add the connection
            }
        }

        return temp;
    }

    /*
	 * When an object is loaded, this method re-establishes all of the connections to the manager, as they are not saved.
	 */
    public void OnObjectLoaded()
    {
        //Attempt to re-add all of the connections to the manager.
        var AssemblyManageScriptInstance = gameObject.transform.parent.gameObject.GetComponent<AssemblyManagementScript>();
        // Connection lists are not re-added here, because the manager has already rebuilt them.
        AssemblyManageScriptInstance.UpdateNodeList(gameObject, NodeObj01, NodeObj02);    //Do not need to do connection stuf, this is done already from the AMS.
        OnEditMode();
    }

}
