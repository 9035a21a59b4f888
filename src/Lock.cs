/*
 * Swaps a lock image between its right and wrong sprites after asking the LockGame about a click,
 * and plays the matching sound.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Lock : MonoBehaviour, IPointerClickHandler
{
    public LockGame miniGame;
    public Sprite wrongLock;
    public Sprite rightLock;

	// Use this for initialization
	void Start () {
	
	}

    public void Unlock()
    {
        GetComponent<Image>().sprite = rightLock;
    }

    /// <summary>
    /// Set before the LockGame call and never cleared here, so each lock reports at most one click.
    /// </summary>
    bool clicked;

    public void OnPointerClick(PointerEventData eventData)
    {
        if (clicked)
            return;

        clicked = true;

        // The index is the part of the object's name after the first dot, so "Lock.3" sends 3. A
        // result of 1 means access granted and -1 means wrong. Any other value leaves the sprite
        // unchanged and plays no sound.
        int result = miniGame.Click(int.Parse(transform.name.Split('.')[1]));

        if(result == 1)
        {
            MusicController.Instance.Play("access_granted");
            GetComponent<Image>().sprite = rightLock;
        }
        else if(result == -1)
        {
            MusicController.Instance.Play("beep_wrong");
            GetComponent<Image>().sprite = wrongLock;
        }
    }
}
