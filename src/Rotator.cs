using UnityEngine;

public class Rotator : MonoBehaviour {

    public Vector3 axis;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        // axis holds degrees per second about each local axis.
        transform.localEulerAngles += axis * Time.deltaTime;
	}
}
