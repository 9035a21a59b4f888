/*
 * Pulses the local scale in a sine wave around the starting scale, for example 0.8 to 1.2 times
 * with multiplier 0.2, and pauses while the optional renderer is not visible.
 */
using UnityEngine;

public class WaveScale : MonoBehaviour {

    Vector3 standardScale;
    public Renderer renderer;
    public float multiplier = 0.2f;
    public float time = 1f;

    void Start()
    {
        standardScale = transform.localScale;
    }

	// Update is called once per frame
	void Update () {
        if (renderer != null && !renderer.isVisible) return;
        float m = Mathf.Sin(Time.time * time);
        transform.localScale = standardScale * (1 + m * multiplier);
	}
}
