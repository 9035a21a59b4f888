/*
 * Offers one method that plays a sound by name through the music controller.
 */
using UnityEngine;

public class PlaySound : MonoBehaviour {

    public void Play(string name)
    {
        MusicController.Instance.Play(name);
    }
}
