using UnityEngine;

public class AutoDestroy : MonoBehaviour
{
    public float time;
    private float startTime;

    // Use this for initialization
    void Start()
    {
        startTime = Time.time;
        // Removed at once when Wallet.WasInGame is already set, whatever time says.
        if (Wallet.WasInGame) Destroy(gameObject);
    }

    // Update is called once per frame
    void Update()
    {
        if (Time.time - startTime > time) Destroy(gameObject);
    }
}
