/*
 * Stretches a structure element's rectangle between its two nodes. It centres the rectangle at
 * their midpoint, turns it so its local z axis runs along the line between them, and scales z to
 * their distance while keeping the x scale as the cross-section for both x and y. OnEnable caches
 * the manager found on the object named "MainAssembly" and the rectangle's BoxCollider.
 */
using UnityEngine;

public class StructEleScript : MonoBehaviour {

    public GameObject NodeObj01;
    public GameObject NodeObj02;

    public GameObject Rectangle;

    private Vector3 NodePoint01;
    private Vector3 NodePoint02;
    private Vector3 rotation;

    GameObject mainAssemblyObject;
    AssemblyManagementScript assemblyManagementScript;

    BoxCollider boxCollider;

    private void OnEnable() {
        mainAssemblyObject = GameObject.Find("MainAssembly");
        assemblyManagementScript = mainAssemblyObject.GetComponent<AssemblyManagementScript>();

        boxCollider = Rectangle.GetComponent<BoxCollider>();

        if (NodeObj01 == null || NodeObj02 == null) {
            Debug.Log("ERROR: Variable has null value.");
        }
    }

    public void UpdateLocalPosition() {
        NodePoint01 = NodeObj01.transform.position;
        NodePoint02 = NodeObj02.transform.position;
        
        float constWidth = Rectangle.transform.localScale.x;

        // Midpoint of the two nodes. For example, (0,0,0) and (3,4,0) give (1.5,2,0).
        Rectangle.transform.position = new Vector3((NodePoint02.x + NodePoint01.x) / 2, (NodePoint02.y + NodePoint01.y) / 2, (NodePoint02.z + NodePoint01.z) / 2);

        //heavy trig function
        if (NodePoint01.x <= NodePoint02.x) {
            // X tilt is elevation: atan of height difference over horizontal distance. Y turns by the
            // xz heading plus 90 so the local z axis runs node to node.
            rotation = new Vector3(Mathf.Rad2Deg * (Mathf.Atan((NodePoint01.y - NodePoint02.y) / (Mathf.Sqrt(Mathf.Pow((NodePoint01.z - NodePoint02.z), 2f) +
            Mathf.Pow((NodePoint02.x - NodePoint01.x), 2f))))), 90f + (Mathf.Rad2Deg * Mathf.Atan((NodePoint01.z - NodePoint02.z)
            / (NodePoint02.x - NodePoint01.x))), 0f);
        }
        else {
            // When node 1 has the larger x, the same yaw aims local z from node 2 to node 1, so
            // the elevation is negated. For example, node 1 at (3,4,0) and node 2 at the origin
            // give a yaw of 90 and a tilt of -53.13.
            rotation = new Vector3(-Mathf.Rad2Deg * (Mathf.Atan((NodePoint01.y - NodePoint02.y) / (Mathf.Sqrt(Mathf.Pow((NodePoint01.z - NodePoint02.z), 2f) +
            Mathf.Pow((NodePoint02.x - NodePoint01.x), 2f))))), 90f + (Mathf.Rad2Deg * Mathf.Atan((NodePoint01.z - NodePoint02.z)
            / (NodePoint02.x - NodePoint01.x))), 0f);
        }
        // Nodes that share x and z have no heading (0/0); the base yaw of 90 is kept.
        if (float.IsNaN(rotation.y)) {
            rotation.y = 90f;
        }


        Rectangle.transform.rotation = Quaternion.Euler(rotation);
        // boxCollider was taken from Rectangle, so its transform is the rectangle's own transform.
        boxCollider.transform.rotation = Quaternion.Euler(rotation);
        
        // Length along z is the distance between the nodes, so (0,0,0) and (3,4,0) give 5.
        Rectangle.transform.localScale = new Vector3(constWidth, constWidth, Mathf.Sqrt(Mathf.Pow((NodePoint02.x - NodePoint01.x),2f) +
            Mathf.Pow((NodePoint01.y - NodePoint02.y),2f) + Mathf.Pow((NodePoint01.z-NodePoint02.z),2f)));
        boxCollider.transform.localScale = new Vector3(constWidth, constWidth, Mathf.Sqrt(Mathf.Pow((NodePoint02.x - NodePoint01.x), 2f) +
            Mathf.Pow((NodePoint01.y - NodePoint02.y), 2f) + Mathf.Pow((NodePoint01.z - NodePoint02.z), 2f)));
    }
}
