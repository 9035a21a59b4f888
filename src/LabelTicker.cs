/*
 * Counts a Text label's number from start toward end with eased motion, showing the rounded-up
 * value through the format string.
 */
using UnityEngine;
using UnityEngine.UI;

public class LabelTicker : MonoBehaviour {

    public float start;
    public float end;
    public float startTime;
    public float duration;
    public string format;

    float current;
    Text text;

	// Use this for initialization
	void Start () {
        text = GetComponent<Text>();
	}
	
	// Update is called once per frame
	void Update () {
        if (current != end)
        {
            // Lerp by deltaTime/duration slows down as it nears end, so the ceiling hides the
            // tail, for example 99.2 shows as 100; a duration of zero gives t of infinity, which
            // Lerp clamps to 1, so the value jumps straight to end.
            current = Mathf.Lerp(current, end, Time.deltaTime / duration);
            text.text = string.Format(format, Mathf.CeilToInt(current).ToString());
        }
	}

    public void Animate(float start, float end, float duration, string format = "{0}")
    {
        this.format = format;
        this.current = start;
        this.start = start;
        this.end = end;
        this.duration = duration;
        this.startTime = Time.time;
    }
}
