/*
 * Shows a loading overlay whose sprites spin and reverse direction every time[i] seconds, while
 * the LOADING label is revealed letter by letter ahead of random characters. Show resets the timer
 * and activates it, and with stopAfterRendering set the callback fires once just after the label
 * finishes.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Text;

public class Loading : MonoBehaviour
{
    public Image[] spritesToRotate;
    public float[] speeds;
    public float[] time;

    public bool stopAfterRendering;
    public bool infiniteLoop;

    private Action loadingCallback;
    private float startTime;
    private bool callbackFired;

    public Text text;
    public float timeToRenderText = 2f;
    private string validText = "LOADING";
    private string randomLetters = "QWERTYUIOPASDFGHJKLZXCVBNM1234567890";

    public static Loading Instance { get; private set; }

    void Awake()
    {
        // Awake deactivates the object, so it stays hidden until Show is called.
        Instance = this;
        text.text = randomLetters;
        gameObject.SetActive(false);
    }

    string GetRandomLetters(int count)
    {
        var r = new System.Random();
        var sb = new StringBuilder();
        for (var i = 0; i < count; i++)
        {
            sb.Append(randomLetters[r.Next(0, randomLetters.Length)]);
        }
        return sb.ToString();
    }

    public void Show(bool stopAfterRendering, Action callback, bool infiniteLoop = false)
    {
        this.infiniteLoop = infiniteLoop;
        this.stopAfterRendering = stopAfterRendering;
        loadingCallback = callback;
        callbackFired = false;
        startTime = Time.time;
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    void Start()
    {
        text.text = GetRandomLetters(validText.Length);
    }

    void Update()
    {
        if (stopAfterRendering && Time.time - startTime > timeToRenderText+0.1f && !callbackFired && loadingCallback != null)
        {
            callbackFired = true;
            loadingCallback();
        }

        for (var i = 0; i < spritesToRotate.Length; i++)
        {
            var s = spritesToRotate[i];
            // With time 0.5 and 1.2 seconds elapsed, t is 2, an even period, so the sprite turns
            // in the negative direction.
            var t = (int)((Time.time - startTime) / time[i]);
            var sp = Time.deltaTime * speeds[i];
            if (t % 2 == 0)
                sp *= -1;
            s.transform.localEulerAngles += new Vector3(0, 0, sp);
        }

        var secondsPerLetter = timeToRenderText/validText.Length;
        // With seven letters over 2 seconds, each letter takes about 0.29 seconds. Past the full
        // word the label stops updating, while infiniteLoop pins n at 0 so every letter stays
        // random.
        var n = (int) ((Time.time - startTime)/secondsPerLetter);
        if (infiniteLoop)
            n = 0;

        if (n > validText.Length)
            return;

        text.text = validText.Substring(0, n) + GetRandomLetters(validText.Length-n);

        transform.SetAsLastSibling();
    }
}
