// Stand-in for the main camera's glitch image effect (a renderer's part, not drawn here).
using UnityEngine;

public class GlitchEffect : MonoBehaviour
{
    public static GlitchEffect Instance { get; private set; }

    public float intensity;

    void Awake()
    {
        Instance = this;
    }
}
