using UnityEngine;
using RootMotion.FinalIK;

public class VRIK_Pass_Hands : MonoBehaviour {

	public GameObject leftWrist;//gameobject with IK solver on it
	public GameObject rightWrist;//gameobject with IK solver on it

	private GameObject markerHandGrip;//gameobject with IK solver on it
	private GameObject markerForeGrip;//gameobject with IK solver on it

	GameObject currentLeftWrist;//current gameobject enabled
	GameObject currentRightWrist;//current gameobject enabled

	VRIK vrik;

	void Start () {

		vrik = this.GetComponent<VRIK>();

	}

	public void AssignMarkerIKSolvers(){
	}
	public void AssignHandsIKSolvers(){
	}
}
