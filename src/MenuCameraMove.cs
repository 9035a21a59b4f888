using UnityEngine;

public class MenuCameraMove : MonoBehaviour {

    Vector3 startPos;

    public float radius = 100;
    public float speed = 0.01f;
	// Use this for initialization
	void Start () {
        startPos = transform.localPosition;
    }
	
	// Update is called once per frame
	void Update () {
        float time = Time.time * speed;
	    
        // Circles startPos horizontally; with speed 0.01 one lap takes about 628 seconds.
        transform.localPosition = startPos + new Vector3(Mathf.Cos(time) * radius, 0, Mathf.Sin(time) * radius);
	}
}
