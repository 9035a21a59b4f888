/*
 * Generates a fixed-seed World on a background thread, then on the main thread renders it, places
 * three copies and destroys the listed objects. After ten seconds of game time it triggers the
 * animators and starts the police alarms. The done field is a stage counter: 0 while generating, 1
 * when generated, 2 when rendered, 3 when finished. The thread only sets 1, and Update moves
 * through the later stages.
 */
using UnityEngine;
using System.Threading;
using UnityEngine.UI;

public class VideoLoader : MonoBehaviour {

    Thread worldGenerateThread;
    int done = 0;

    World w;
    System.Diagnostics.Stopwatch sw;
    public Button button;
    public GameObject[] toDestroy;
    public Animator[] toMove;
    public PoliceBlink[] polices;

	// Use this for initialization
	void Start () {
        sw = new System.Diagnostics.Stopwatch();
       
        // Only generation runs on the thread; rendering and Instantiate wait for Update because
        // Unity objects must be created on the main thread.
        worldGenerateThread = new Thread(() => 
        {
            sw.Start();
            Debug.LogFormat("Start {0}", sw.ElapsedMilliseconds);
            w = new World(hSizeMin: 800, hSizeMax: 1000, vSizeMin: 800, vSizeMax: 1000, seed: 1798311006);
            w.Generate();
            Debug.LogFormat("Generated {0}", sw.ElapsedMilliseconds);
            done = 1;
        });
        worldGenerateThread.Start();
    }

    void Render()
    {
        // Setting 2 first keeps Update from calling Render again on the next frame.
        done = 2;
        var worldGo = w.Render(0);
        Instantiate(worldGo, new Vector3(-887.1f, 0, 0), Quaternion.identity);
        Instantiate(worldGo, new Vector3(-887.1f, 0, 970.3f), Quaternion.identity);
        Instantiate(worldGo, new Vector3(0, 0, 970.3f), Quaternion.identity);
        Debug.LogFormat("Rendered {0}", sw.ElapsedMilliseconds);
        Debug.LogFormat("World seed: {0}", w.Seed);
        foreach (var i in toDestroy)
        {
            Destroy(i);
        }
    }

    public void Go()
    {
        Time.timeScale = 1f;
        button.gameObject.SetActive(false);
    }

	// Update is called once per frame
	void Update () {
        if (done == 1) Render();
        // Time.time is scaled game time, so this wait does not advance while timeScale is 0.
        if (done == 2 && Time.time > 10)
        {
            Debug.Log("MOVE");
            foreach(var animator in toMove)
            {
                animator.SetTrigger("move");
            }

            foreach(var police in polices)
            {
                police.StartAlarmEffect();
            }

            done = 3;
        }
	}
}
