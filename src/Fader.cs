/*
 * Drives an Image either as a fade overlay that eases its alpha toward a target, or as a flares
 * sprite that flashes blue and red each second. Awake stores the component in the static instance
 * field, so other code calls SetAlpha and SetMode through it.
 */
using UnityEngine;
using UnityEngine.UI;

public class Fader : MonoBehaviour
{
    public float alpha;
    public static Fader instance;
    FaderModeEnum mode;
    Sprite flares;
    Image image;

    public enum FaderModeEnum
    {
        Fader,
        Flares
    }


    void Awake()
    {
        flares = Resources.Load<Sprite>("GUI/Textures/flares");
        image = GetComponent<Image>();
        instance = this;
    }

    public void SetAlpha(float newAlpha)
    {
        // Clearing the sprite makes the overlay a flat color; the new alpha is eased in by Update,
        // not applied at once.
        image.sprite = null;
        alpha = newAlpha;
    }

    public void SetMode(FaderModeEnum mode)
    {
        this.mode = mode;
        if (mode == FaderModeEnum.Fader)
        {
            // Entering Fader mode sets black at the target alpha, so the overlay jumps there
            // instead of easing.
            image.color = new Color(0, 0, 0, alpha);
        }
    }

    void Update()
    {
        if (mode == FaderModeEnum.Fader)
        {
            // Each frame closes about 4*deltaTime of the gap to the target; at 60 fps that is
            // roughly 6.7% per frame.
            image.color = new Color(image.color.r, image.color.g, image.color.b, Mathf.Lerp(image.color.a, alpha, Time.deltaTime * 4));
        }
        if (mode == FaderModeEnum.Flares)
        {
            image.sprite = flares;
            // Fractional second: below 0.6 is blue, then red, blue and red in tenths; from 0.9 to
            // 1.0 nothing is set, so red remains.
            var time = Time.time - ((int)Time.time);
            if (time < 0.6f) image.color = Color.blue;
            else if (time >= 0.6f && time < 0.7f) image.color = Color.red;
            else if (time >= 0.7f && time < 0.8f) image.color = Color.blue;
            else if (time >= 0.8f && time < 0.9f) image.color = Color.red;
        }
    }
}
