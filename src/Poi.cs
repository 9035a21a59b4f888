using UnityEngine;

public class Poi : MonoBehaviour {
    TextMesh text;
	// Use this for initialization
	void Awake () {
        // Uses the first TextMesh found on this object or its children.
        text = GetComponentInChildren<TextMesh>();
    }

    public void SetText(string text)
    {
        this.text.text = text;
    }

	// Update is called once per frame
	void Update () {
	
	}
}
