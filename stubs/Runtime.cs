// Stand-in for the Unity engine (not Unity's code): time, input, screen, logging, PlayerPrefs,
// Resources and scene loading.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float timeScale = 1f;
    }

    public enum KeyCode
    {
        None,
        A,
        D,
        S,
        W,
        Space,
        Escape,
        F10,
        F11,
        F12
    }

    public enum TouchPhase
    {
        Began,
        Ended,
        Canceled
    }

    public struct Touch
    {
        public Vector2 position;
        public TouchPhase phase;
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();

        public static Touch[] touches { get; private set; } = new Touch[0];

        public static int touchCount
        {
            get { return touches.Length; }
        }

        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }

        /// <summary>
        /// The host's side: a key pressed or released for the next frame.
        /// </summary>
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && held.Add(key)) down.Add(key);
            if (!pressed && held.Remove(key)) up.Add(key);
        }

        /// <summary>
        /// The host's side: the touches of the next frame.
        /// </summary>
        public static void SetTouches(params Touch[] frameTouches)
        {
            touches = frameTouches;
        }

        internal static void EndFrame()
        {
            down.Clear();
            up.Clear();
            touches = new Touch[0];
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed values in this stub; Unity reports the size of the actual window or screen.
        /// </summary>
        public static int width = 1280;
        public static int height = 720;
    }

    public static class Application
    {
        public static void OpenURL(string url)
        {
            // Only prints the address; Unity hands it to the system to open.
            Console.WriteLine("[application] open " + url);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Console.WriteLine(format, args);
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            Console.WriteLine("Error: " + string.Format(format, args));
        }

        /// <summary>
        /// Does nothing in this stub; Unity draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0, bool depthTest = true)
        {
        }
    }

    /// <summary>
    /// Saved as "key, type, value" lines in the file at path: by default the PLAYERPREFS setting,
    /// else a file in the user's application data folder.
    /// </summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string file = Environment.GetEnvironmentVariable("PLAYERPREFS")
            ?? System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "unity-standin", "playerprefs.txt");

        public static string Path
        {
            get { return file; }
            set
            {
                file = value;
                values = null;
            }
        }

        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                if (!File.Exists(file)) return values;
                foreach (var cols in File.ReadAllLines(file).Select(l => l.Split('\t')).Where(c => c.Length == 3))
                {
                    values[cols[0]] = cols[1] == "int" ? (object) int.Parse(cols[2], CultureInfo.InvariantCulture) : cols[2];
                }
                return values;
            }
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            object value;
            return Values.TryGetValue(key, out value) && value is int ? (int) value : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            object value;
            return Values.TryGetValue(key, out value) && value is string ? (string) value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = value;
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value;
        }

        /// <summary>
        /// Values reach the file only when Save is called here; Unity also writes preferences to
        /// disk when the application quits.
        /// </summary>
        public static void Save()
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(file)));
            File.WriteAllLines(file, Values.Select(p => string.Format(CultureInfo.InvariantCulture, "{0}\t{1}\t{2}", p.Key, p.Value is int ? "int" : "string", p.Value)));
        }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        /// <summary>
        /// The host's side: a prefab built by the starting program, loaded under path.
        /// </summary>
        public static void Register(string path, GameObject prefab)
        {
            assets[path] = Engine.Prefab(prefab);
        }

        public static Object Load(string path)
        {
            return Load<Object>(path);
        }

        public static T Load<T>(string path) where T : Object
        {
            Object asset;
            if (assets.TryGetValue(path + ":" + typeof(T).Name, out asset) || assets.TryGetValue(path, out asset)) return asset as T;
            if (typeof(T) == typeof(TextAsset))
            {
                var folder = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", System.IO.Path.GetDirectoryName(path));
                var found = Directory.Exists(folder) ? Directory.GetFiles(folder, System.IO.Path.GetFileName(path) + ".*").FirstOrDefault() : null;
                asset = found == null ? null : new TextAsset { text = File.ReadAllText(found) };
            }
            else if (typeof(T) == typeof(Sprite) || typeof(T) == typeof(Texture2D) || typeof(T) == typeof(AudioClip))
            {
                // Any path gives a new empty object of these types here, unlike Unity, which
                // returns null when no asset exists at that path.
                asset = (T) Activator.CreateInstance(typeof(T));
            }
            if (asset != null) asset.name = path;
            return (T) (assets[path + ":" + typeof(T).Name] = asset);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }

        public GameObject[] GetRootGameObjects()
        {
            return Engine.Objects.Where(g => g.transform.parent == null).ToArray();
        }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene()
        {
            return new Scene { buildIndex = Engine.ActiveScene };
        }

        /// <summary>
        /// The returned operation has no progress or isDone members, unlike Unity's AsyncOperation.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            Engine.PendingScene = sceneBuildIndex;
            return new AsyncOperation();
        }
    }
}

namespace UnityEngine
{
    public class AsyncOperation
    {
    }
}
