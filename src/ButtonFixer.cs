/*
 * On Awake, gives each Image here and in the children a new material built from the UI/Default
 * shader.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonFixer : MonoBehaviour {

	void Awake()
    {
        foreach (var graphic in transform.GetComponentsInChildren<Image>())
        {
            graphic.material = new Material(Shader.Find("UI/Default"));
        }
    }
}
