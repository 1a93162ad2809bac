/*
 * Keeps a projectile element's rectangle and two nodes in a fixed straight shape along z. During a
 * simulation it samples the motion of the parent Rigidbody at the rectangle's position on each
 * physics step. OnEnable records the node positions, registers with the main assembly's
 * AssemblyManagementScript and subscribes to GUIScript's simulate events, and OnDisable reverses
 * all three. OnSimulation captures the start position and the Rigidbody, and FixedUpdate derives
 * displacement, velocity, acceleration and force from them. The getters expose single axes, and
 * showReadouts decides whether each step is also pushed to the GUI text.
 */
using UnityEngine;

public class ProjectileScript : MonoBehaviour {

    public GameObject Rectangle;
    public GameObject NodeHolder;
    public GameObject NodeObj01;
    public GameObject NodeObj02;

    Vector3 Displacement;
    Vector3 InitialPosition;

    Vector3 Velocity;
    Vector3 InitialVelocity;
    float Speed;

    Vector3 Acceleration;

    Vector3 Force;
    bool simulating; 

    NodeConnectionScript NCS;
    GameObject Canvas;
    GUIScript gUIScript;

    Vector3 Node1ExpectedPosition;
    Vector3 Node2ExpectedPosition;
    
    AssemblyManagementScript AMS;
    private float StartTime;

    GraphScript GS;
    GUIScript gUIS;

    Rigidbody RB;

    bool ShowOnReadouts;

    /// <summary>
    /// Seeds the expected node positions so NodeMoved reports no movement until a node is shifted
    /// away from where it was when enabled.
    /// </summary>
    void OnEnable() {
        GS = GameObject.Find("/Canvas/GraphingPanel1").GetComponent<GraphScript>();
        Node1ExpectedPosition = NodeObj01.transform.position;
        Node2ExpectedPosition = NodeObj02.transform.position;

        NCS = gameObject.GetComponent<NodeConnectionScript>();

        Canvas = GameObject.Find("Canvas");
        gUIScript = Canvas.GetComponent<GUIScript>();

        simulating = false;

        AMS = gUIScript.getMainAssembly().GetComponent<AssemblyManagementScript>();
        AMS.UpdateProjectilesList(gameObject, true);

        // Both handlers are removed again in OnDisable, so disabling and re-enabling does not add
        // duplicate subscriptions.
        GUIScript.OnSimulate += OnSimulation;

        GUIScript.OnSimulateEnd += OnEnd;
    }

    private void OnSimulation() {
        // The static event reaches every subscribed projectile, and only those active in the
        // hierarchy start sampling.
        if(gameObject.activeInHierarchy) {
            simulating = true;

            InitialPosition = Rectangle.transform.position;
            InitialVelocity = new Vector3(0f,0f,0f);
            gUIS = GameObject.Find("Canvas").GetComponent<GUIScript>();

            // The Rigidbody sits on the parent object, so motion is read from the parent rather
            // than from this element.
            RB = gameObject.transform.parent.gameObject.GetComponent<Rigidbody>();
        }
    }

    private void OnEnd()
    {
        simulating = false;
    }

    /// <summary>
    /// Re-forms the element after one node was dragged: the moved node stays put, the other node
    /// goes 0.5 along z from it, and the rectangle goes halfway between. For example, node 1 moved
    /// to (2,0,1) puts the rectangle at (2,0,1.25) and node 2 at (2,0,1.5).
    /// </summary>
    public void UpdateLocalPosition() {
        AMS = gUIScript.getMainAssembly().GetComponent<AssemblyManagementScript>();

        // Node 1 is tested first, so if both nodes moved, node 1 decides the layout.
        if (NodeMoved(NodeObj01)) {
            // The node being repositioned loses its first connection, because it will no longer
            // sit at the connected point.
            if (NCS.getNodeObjConnection(2).Count > 0) {
                AMS.RemoveConnections(NodeObj02, NCS.getNodeObjConnection(2)[0], NCS);
            }

            Rectangle.transform.position = new Vector3(NodeObj01.transform.position.x,
                NodeObj01.transform.position.y, NodeObj01.transform.position.z + 0.25f);
            NodeObj02.transform.position = new Vector3(NodeObj01.transform.position.x,
                NodeObj01.transform.position.y, NodeObj01.transform.position.z + 0.5f);
        }
        else if (NodeMoved(NodeObj02)) {
            if (NCS.getNodeObjConnection(1).Count > 0) {
                AMS.RemoveConnections(NodeObj01, NCS.getNodeObjConnection(1)[0], NCS);
            }

            Rectangle.transform.position = new Vector3(NodeObj02.transform.position.x,
                NodeObj02.transform.position.y, NodeObj02.transform.position.z - 0.25f);
            NodeObj01.transform.position = new Vector3(NodeObj02.transform.position.x,
                NodeObj02.transform.position.y, NodeObj02.transform.position.z - 0.5f);
        }
        else {
            
        }

        //update expected position
        Node1ExpectedPosition = NodeObj01.transform.position;
        // Both baselines are refreshed even when nothing moved, so the next call only detects
        // moves made after this one.
        Node2ExpectedPosition = NodeObj02.transform.position;
    }

    /// <summary>
    /// Uses Unity's Vector3 equality, which tolerates tiny float differences. Any object other than
    /// the two nodes is logged and reported as not moved.
    /// </summary>
    private bool NodeMoved(GameObject node) {
        if (node == NodeObj01) {
            if (NodeObj01.transform.position == Node1ExpectedPosition) {
                return false;
            }
            else
                return true;
        }
        else if (node == NodeObj02) {
            if (NodeObj02.transform.position == Node2ExpectedPosition) {
                return false;
            }
            else
                return true;
        }
        else
            Debug.Log("Fatal Error: Node not found!");

        return false;
    }

    void OnDisable() {
        GUIScript.OnSimulate -= OnSimulation;
        GUIScript.OnSimulateEnd -= OnEnd;
        AMS.UpdateProjectilesList(gameObject, false);
    }

    /// <summary>
    /// Only lowercase 'x', 'y' and 'z' are recognised, and any other character is logged and yields
    /// 0.
    /// </summary>
    public float GetDisplacement(char Direction)
    {
        switch (Direction)
        {
            case 'x':
                return Displacement.x;
            case 'y':
                return Displacement.y;
            case 'z':
                return Displacement.z;
            default:
                Debug.Log("Fatal Error: Direction not found");
                return 0f;
        }
    }

    /// <summary>
    /// Same axis rules as GetDisplacement, reading the last sampled velocity.
    /// </summary>
    public float GetVelocity(char Direction)
    {
        switch (Direction)
        {
            case 'x':
                return Velocity.x;
            case 'y':
                return Velocity.y;
            case 'z':
                return Velocity.z;
            default:
                Debug.Log("Fatal Error: Direction not found");
                return 0f;
        }
    }

    public float GetAcceleration(char Direction)
    {
        switch (Direction)
        {
            case 'x':
                return Acceleration.x;
            case 'y':
                return Acceleration.y;
            case 'z':
                return Acceleration.z;
            default:
                Debug.Log("Fatal Error: Direction not found");
                return 0f;
        }
    }

    public float GetForce(char Direction)
    {
        switch (Direction)
        {
            case 'x':
                return Force.x;
            case 'y':
                return Force.y;
            case 'z':
                return Force.z;
            default:
                Debug.Log("Fatal Error: Direction not found");
                return 0f;
        }
    }

    /// <summary>
    /// Runs once per physics step, and all four values keep their last sampled value after the
    /// simulation ends.
    /// </summary>
    private void FixedUpdate()
    {
        if (simulating)
        {
            
            Displacement = new Vector3(Rectangle.transform.position.x-InitialPosition.x,
                Rectangle.transform.position.y - InitialPosition.y,
                Rectangle.transform.position.z - InitialPosition.z);

            // Acceleration is computed before Velocity is overwritten, so it is the change since
            // the previous step divided by the step length. For example, a y velocity going from 0
            // to -0.196 with a fixedDeltaTime of 0.02 gives -9.8.
            Acceleration = ((RB.GetPointVelocity(Rectangle.transform.position)) - Velocity) / Time.fixedDeltaTime;

            Velocity = RB.GetPointVelocity(Rectangle.transform.position);

            // Uses the mass of the whole parent Rigidbody, not a share for this element.
            Force = RB.mass * Acceleration;

            if (ShowOnReadouts) {
                gUIScript.SetDisplacementText(Displacement);
                gUIScript.SetVelocityText(Velocity);
                gUIScript.SetAccelerationText(Acceleration);
                gUIScript.SetForceText(Force);
            }
        }
    }

    /// <summary>
    /// Readouts are off by default, since the field starts false.
    /// </summary>
    public void showReadouts(bool show) {
        ShowOnReadouts = show;
    }
}
