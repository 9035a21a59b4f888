// Stand-in for the Unity engine (not Unity's code): assets, renderers, camera, animator, light,
// particles and audio. Nothing is drawn; every renderer counts as seen.
using System;

namespace UnityEngine
{
    public class Shader : Object
    {
        /// <summary>
        /// Returns a shader for any name in this stub, unlike Unity, where an unknown name gives
        /// null.
        /// </summary>
        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
    }

    public class Sprite : Object
    {
    }

    public class TextAsset : Object
    {
        public string text;
    }

    public class Material : Object
    {
        public Texture mainTexture;
        public Color color = Color.white;
        public Vector2 mainTextureScale = Vector2.one;
        public Vector2 mainTextureOffset;

        public Material(Shader shader)
        {
            name = shader == null ? "Default" : shader.name;
        }

        public Material(Material source)
        {
            name = source.name;
            mainTexture = source.mainTexture;
            color = source.color;
            mainTextureScale = source.mainTextureScale;
            mainTextureOffset = source.mainTextureOffset;
        }

        /// <summary>
        /// Sets the main color whatever the property name in this stub; Unity sets only the named
        /// property.
        /// </summary>
        public void SetColor(string propertyName, Color value)
        {
            color = value;
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public bool receiveShadows = true;
        public Material sharedMaterial;
        bool ownMaterial;

        public bool isVisible
        {
            // Always true in this stub; in Unity it is true only while some camera renders the
            // object.
            get { return true; }
        }

        public Material material
        {
            get
            {
                if (!ownMaterial) sharedMaterial = sharedMaterial == null ? new Material((Shader) null) : new Material(sharedMaterial);
                ownMaterial = true;
                return sharedMaterial;
            }
        }

        void Start()
        {
            if (enabled) SendMessage("OnBecameVisible");
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class TrailRenderer : Renderer
    {
    }

    public class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
    }

    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float range = 10;
    }

    public class ParticleSystem : Component
    {
        public bool enableEmission = true;
    }

    public class Camera : Behaviour
    {
        public static Camera main
        {
            get { return Array.Find(FindObjectsOfType<Camera>(), c => c.enabled && c.gameObject.tag == "MainCamera"); }
        }
    }

    public class Canvas : Behaviour
    {
    }

    public class Animator : Behaviour
    {
        [SerializeField] string trigger;

        public string lastTrigger
        {
            get { return trigger; }
        }

        public void SetTrigger(string name)
        {
            // Only records the name in this stub; no state machine runs, unlike Unity's Animator.
            trigger = name;
        }
    }

    public class AudioClip : Object
    {
        public float length = 1;
    }

    /// <summary>
    /// A clip plays for its length in game time; each clip that starts prints its name.
    /// </summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        public bool loop;
        public bool playOnAwake = true;
        public float time { get; private set; }
        public bool isPlaying { get; private set; }

        public void Play()
        {
            if (clip == null) return;
            time = 0;
            isPlaying = true;
            Console.WriteLine("[audio] " + clip.name);
        }

        public void Stop()
        {
            time = 0;
            isPlaying = false;
        }

        public void PlayOneShot(AudioClip oneShot)
        {
            Console.WriteLine("[audio] " + oneShot.name);
        }

        void Update()
        {
            if (!isPlaying) return;
            time += Time.deltaTime;
            if (time < clip.length) return;
            if (loop) time -= clip.length;
            else Stop();
        }
    }
}
