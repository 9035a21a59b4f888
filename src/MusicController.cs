/*
 * Plays background music and one-shot sounds through a single AudioSource. FixedUpdate starts
 * music whenever the source's time is zero and StopMusic has not been called. ChangePhase switches
 * between the two clip lists. The music and sounds settings in PlayerPrefs control music and
 * one-shots separately.
 */
using UnityEngine;

public class MusicController : MonoBehaviour
{
    public static MusicController Instance { get; private set; }

    public AudioClip[] clips1;
    public AudioClip[] clips2;
    private AudioSource src;
    private int phase = 1;
    private int clipIndex = -1;
    private bool stop = false;

    void Awake()
    {
        Instance = this;
    }

	void Start () {
        src = gameObject.AddComponent<AudioSource>();
        src.volume = 0.85f;
        src.loop = false;
    }

    void Play()
    {
        if (PlayerPrefs.GetInt("music", 1) == 0) return;

        stop = false;

        var rand = new System.Random();
        var clips = clips1;
        if (clips.Length == 0) return;
        if (phase == 2)
            clips = clips2;

        // The index is drawn only once; later calls reuse it and wrap to 0 if it is past the end
        // of the current list.
        if (clipIndex < 0)
            clipIndex = rand.Next(0, clips.Length);
        if (clipIndex >= clips.Length) clipIndex = 0;
        var clip = clips[clipIndex];
        src.clip = clip;
        src.Play();
    }
	

    void FixedUpdate() {
        // Checked on every fixed step: when the source is at time 0 and music is not stopped, a
        // clip is started.
        if (src.time == 0 && !stop)
            Play();
    }

    public void UpdateSettings()
    {
        if (PlayerPrefs.GetInt("music", 1) == 1)
        {
            if (src != null && !src.isPlaying && !stop)
                Play();
        }
        else if (src != null)
        {
            src.Stop();
        }
    }

    public void StopMusic()
    {
        if (src != null)
            src.Stop();
        stop = true;
    }

    /// <summary>
    /// One-shots follow the sounds setting, not the music setting, and play over the current clip.
    /// </summary>
    public void Play(AudioClip clip)
    {
        if (PlayerPrefs.GetInt("sounds", 1) == 0) return;
        src.PlayOneShot(clip);
    }

    public void Play(string name)
    {
        Play(Resources.Load<AudioClip>("Sounds/Sounds/" + name));
    }

    public void ChangePhase(int phase)
    {
        this.phase = phase;
        Play();
    }
}
