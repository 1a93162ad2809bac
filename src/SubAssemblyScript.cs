/*
 * Collects joint requests for one sub-assembly, as pivots and split joints to other
 * sub-assemblies. UsePhysics turns them into Unity joints: an anchored body becomes kinematic
 * without gravity, each pivot becomes a ConfigurableJoint with locked linear motion, and each
 * split joint becomes a FixedJoint. The fixed joints are destroyed when the OnSimulate event
 * fires. Toggling edit mode empties both lists.
 */
using System.Collections.Generic;
using UnityEngine;

public class SubAssemblyScript : MonoBehaviour {
    List<Pivot> Pivots = new List<Pivot>();
    List<SplitJoint> splitJoints = new List<SplitJoint>();

    bool anchored;

    /// <summary>
    /// Subscribed in Start and removed in OnDestroy, so the handlers live as long as the object.
    /// </summary>
    void Start() {
        GUIScript.toggleEditMode += ClearLists;
        GUIScript.OnSimulate += OnSimulation;
    }

    void OnDestroy() {
        GUIScript.toggleEditMode -= ClearLists;
        GUIScript.OnSimulate -= OnSimulation;
    }

	public void AddSplitJoint(GameObject locationObj, GameObject foreignSubAssembly) {
		SplitJoint newSplitJoint = new SplitJoint();
		newSplitJoint.setSplitJoint (locationObj, foreignSubAssembly);
		splitJoints.Add (newSplitJoint);
	}

    /// <summary>
    /// Requests are appended without any duplicate check, so adding the same pair twice creates two
    /// joints.
    /// </summary>
    public void AddPivot(GameObject locationObj, GameObject foreignSubAssembly) {
        Pivot newPivot = new Pivot();
        newPivot.setPivot(locationObj, foreignSubAssembly);
        Pivots.Add(newPivot);
    }

    public void SetAnchored(bool set) {
        anchored = set;
    }

    public void UsePhysics() {
        Rigidbody myRigidBody = GetComponent<Rigidbody>();//Unity physics engine
        if (anchored) {
            myRigidBody.useGravity = false;
            myRigidBody.isKinematic = true;
        }
        else {
            myRigidBody.useGravity = true;
            myRigidBody.isKinematic = false;
        }

        // Only linear axes are locked and angular motion keeps ConfigurableJoint's default of
        // free, so the bodies can rotate about the shared point.
        foreach (Pivot Obj in Pivots) {//hinged joint for pivot
            ConfigurableJoint myJoint = gameObject.AddComponent<ConfigurableJoint>();
            // ConfigurableJoint.anchor is in local space, so the pivot's world position is
            // converted to this sub-assembly's space.
            myJoint.anchor = transform.InverseTransformPoint(Obj.getPivotPt());
            // Connects to the other sub-assembly's Rigidbody, and a null body would join to the
            // world instead.
            myJoint.connectedBody = Obj.getRidgidbody();
            myJoint.xMotion = ConfigurableJointMotion.Locked;
            myJoint.yMotion = ConfigurableJointMotion.Locked;
            myJoint.zMotion = ConfigurableJointMotion.Locked;
        }

		foreach (SplitJoint Obj in splitJoints) {//fixed joint for overlapping point
			// No anchor is set, so the joint keeps the pose the two bodies have when it is
			// created.
			FixedJoint newFixedJoint = gameObject.AddComponent<FixedJoint> ();
			newFixedJoint.connectedBody = Obj.getRidgidbody ();
			// The joint is stored so OnSimulation can later remove it.
			Obj.setFixedJoint (newFixedJoint);
		}
    }

    public void ClearLists() {
        Pivots.Clear();
		splitJoints.Clear ();
    }

    /// <summary>
    /// Only the FixedJoint components are destroyed, and the entries stay in the list until
    /// ClearLists runs.
    /// </summary>
    public void OnSimulation() {
		foreach (SplitJoint Obj in splitJoints) {
			Destroy (Obj.getFixedJoint ());
		}
    }

    /// <summary>
    /// Holds the pivot point object and the other body, and reads the point's position at the time
    /// of each call.
    /// </summary>
    private class Pivot {
        GameObject pivotPoint;
        GameObject foreignBody;

        public Pivot() {

        }

        public void setPivot(GameObject Obj, GameObject foreignObj) {
            pivotPoint = Obj;
            foreignBody = foreignObj;
        }

        public Vector3 getPivotPt() {
            return pivotPoint.transform.position;
        }

        public Rigidbody getRidgidbody() {
            return foreignBody.GetComponent<Rigidbody>();
        }
	}

	/// <summary>
	/// Like Pivot, but it also keeps the FixedJoint created for it so that joint can be destroyed
	/// later.
	/// </summary>
	private class SplitJoint{
		GameObject SplitJointPoint;
		GameObject foreignBody;
        FixedJoint fixedJoint;

		public SplitJoint(){

		}

		public void setSplitJoint(GameObject Obj, GameObject foreignObj){
			SplitJointPoint = Obj;
			foreignBody = foreignObj;
		}

		public Vector3 getSplitJointPt(){
			return SplitJointPoint.transform.position;
		}

		public Rigidbody getRidgidbody(){
			return foreignBody.GetComponent<Rigidbody> ();
		}

		public void setFixedJoint(FixedJoint FJ){
			fixedJoint = FJ;
		}

		public FixedJoint getFixedJoint(){
			return fixedJoint;
		}
	}
}
