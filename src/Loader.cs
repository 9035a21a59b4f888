/*
 * Generates the world on a worker thread so loading does not stall frames. Once Update sees
 * generation is done, it builds the scene objects on the main thread and attaches GameBehaviour to
 * the rendered world.
 */
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class Loader : MonoBehaviour {
    private Thread worldGenerateThread;
    private int done = 0;
    private World w;
    private Stopwatch sw;
    // Use this for initialization
    void Start ()
    {

        Loading.Instance.Show(false, null);

        sw = new Stopwatch();
        worldGenerateThread = new Thread(() =>
        {
            sw.Start();
            Debug.LogFormat("Start {0}", sw.ElapsedMilliseconds);
             w = new World(400*2f, 500*2f, 400*2f, 500*2f);
             w.Generate();
             Debug.LogFormat("Generated {0}", sw.ElapsedMilliseconds);
             done = 1;
        });
        worldGenerateThread.Start();
    }

    private void Render()
    {
        // done moves to 2 first so Update does not render a second time.
        done = 2;
        GameObject world = w.Render(60);
        Debug.LogFormat("Rendered {0}", sw.ElapsedMilliseconds);
        Debug.LogFormat("World seed: {0}", w.Seed);

        var gb = world.AddComponent<GameBehaviour>();
        // world is assigned after AddComponent but before GameBehaviour.Start, which runs later
        // and seeds from it.
        gb.world = w;

        Loading.Instance.Hide();
    }
	
    // Update is called once per frame
    void Update () {
        if(done == 1)
            Render();

    }
}
