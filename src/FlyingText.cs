/*
 * Floating label that fades its TextMesh toward transparent black while moving along its local
 * back axis, and destroys itself three seconds after Awake.
 */
using UnityEngine;

public class FlyingText : MonoBehaviour {

    TextMesh tmesh;
    void Awake()
    {
        tmesh = GetComponent<TextMesh>();
        Destroy(this.gameObject, 3);
    }

    public void SetText(string text)
    {
        tmesh.text = text;
    }

    void Update()
    {
        tmesh.color = Color.Lerp(tmesh.color, new Color(0, 0, 0, 0), Time.deltaTime * 2);
        transform.Translate(Vector3.back * Time.deltaTime * 30);
    }
}
