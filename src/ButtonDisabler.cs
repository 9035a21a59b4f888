/*
 * Tints every child Image with the Button's normal or disabled color so the Images match its
 * interactable state, once at Start and again whenever that state changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonDisabler : MonoBehaviour {

    Button button;
    Image[] content;
    bool cachedEnabled;
	// Use this for initialization
	void Start () {
        button = GetComponent<Button>();
        // GetComponentsInChildren also returns an Image on this object itself, so the button's own
        // background is tinted as well.
        content = GetComponentsInChildren<Image>();
        cachedEnabled = button.interactable;
        Set(cachedEnabled);
    }

    void Set(bool active)
    {
        foreach (Image image in content)
        {
            if (active) image.color = button.colors.normalColor;
            else image.color = button.colors.disabledColor;
        }
    }
	
	// Update is called once per frame
	void Update () {
        // Comparing against the cached flag means Set runs only on a change, not every frame.
        if (button.interactable != cachedEnabled)
        {
            cachedEnabled = button.interactable;
            Set(cachedEnabled);
        }
    }
}
