/*
 * Plays the "button" sound through the music controller's shared instance when a pointer presses
 * down on this object's Selectable, but only while that Selectable is interactable.
 */
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.UI;

public class ButtonClick : MonoBehaviour, IPointerDownHandler
{

    Selectable button;

    public void OnPointerDown(PointerEventData eventData)
    {
        if (button.interactable)
        {
            MusicController.Instance.Play("button");
        }
    }

    void Start()
    {
        button = GetComponent<Selectable>();
    }

    // Update is called once per frame
    void Update()
    {

    }
}
