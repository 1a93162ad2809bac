/*
 * Stretches Rectangle between two node objects: it sits at their midpoint, turns toward the line
 * between them, and scales along local z to their distance while x and y take the current x scale.
 * FollowCurser calls UpdateLocalPosition each frame a node is dragged.
 */
using UnityEngine;

public class TrackScript : MonoBehaviour {
    public GameObject NodeObj01, NodeObj02, Rectangle;
    private Vector3 NodePoint01, NodePoint02, rotation;
    GameObject mainAssemblyObject;
    AssemblyManagementScript assemblyManagementScript;

    private void OnEnable() {
        mainAssemblyObject = GameObject.Find("MainAssembly");
        assemblyManagementScript = mainAssemblyObject.GetComponent<AssemblyManagementScript>();

        if(NodeObj01 == null || NodeObj02 == null) {
            Debug.Log("ERROR: Variable has null value.");
            return;
        }
    }

    public void UpdateLocalPosition() {
        NodePoint01 = NodeObj01.transform.position;
        NodePoint02 = NodeObj02.transform.position;
        float trackWidth = Rectangle.transform.localScale.x;
        Rectangle.transform.position = new Vector3((NodePoint02.x + NodePoint01.x)/2, (NodePoint02.y + NodePoint01.y)/2, (NodePoint02.z + NodePoint01.z)/2);
        // Yaw is 90 plus an arctangent within ±90, so local z never points toward −x; when node 1
        // lies right of node 2 the pitch sign flips. Example: (0,0,0) to (2,0,0) gives yaw 90,
        // pitch 0, length 2.
        if(NodePoint01.x < NodePoint02.x || NodePoint01.x == NodePoint02.x) {
            // When both nodes share an x value, the yaw term divides by zero and Atan of an
            // infinity gives +-90 degrees, so yaw becomes 0 or 180; if they also share z, the
            // quotient is NaN and the base yaw of 90 is kept below.
            rotation = new Vector3(Mathf.Rad2Deg*Mathf.Atan((NodePoint01.y - NodePoint02.y)/Mathf.Sqrt(Mathf.Pow(NodePoint01.z - NodePoint02.z, 2) + Mathf.Pow(NodePoint02.x - NodePoint01.x, 2))), 90+Mathf.Rad2Deg*Mathf.Atan((NodePoint01.z - NodePoint02.z)/(NodePoint02.x - NodePoint01.x)), 0);
        } else {
            rotation = new Vector3(-Mathf.Rad2Deg*Mathf.Atan((NodePoint01.y - NodePoint02.y)/Mathf.Sqrt(Mathf.Pow(NodePoint01.z - NodePoint02.z, 2) + Mathf.Pow(NodePoint02.x - NodePoint01.x, 2))), 90+Mathf.Rad2Deg*Mathf.Atan((NodePoint01.z - NodePoint02.z)/(NodePoint02.x - NodePoint01.x)), 0);
        }
        if(float.IsNaN(rotation.y)) {
            rotation.y = 90;
        }
        Rectangle.transform.rotation = Quaternion.Euler(rotation);
        Rectangle.transform.localScale = new Vector3(trackWidth, trackWidth, Mathf.Sqrt(Mathf.Pow(NodePoint02.x - NodePoint01.x,2) + Mathf.Pow(NodePoint01.y - NodePoint02.y,2) + Mathf.Pow(NodePoint01.z - NodePoint02.z,2)));
    }
}
