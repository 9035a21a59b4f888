// Stand-in for the Unity engine (not Unity's code): the player loop, scene loading, Awake/Start,
// coroutines, Instantiate and Destroy. The starting program registers scenes here and runs frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Game.Tests")]

namespace UnityEngine
{
    public static class Engine
    {
        public const int FramesPerSecond = 30;
        public static readonly Dictionary<int, Action> Scenes = new Dictionary<int, Action>();
        public static readonly List<Exception> Exceptions = new List<Exception>();

        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal static bool Loading;
        internal static int ActiveScene;
        internal static int PendingScene = -1;

        static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly List<Component> unstarted = new List<Component>();
        static readonly Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();

        public static void LoadScene(int index)
        {
            foreach (var go in Objects.Where(g => g.transform.parent == null).ToArray())
            {
                DestroyNow(go);
            }
            Objects.Clear();
            Coroutines.Clear();
            unstarted.Clear();
            destroyQueue.Clear();
            Loading = true;
            try
            {
                Scenes[index]();
            }
            finally
            {
                Loading = false;
            }
            ActiveScene = index;
            foreach (var go in Objects.ToArray())
            {
                go.awake = true;
            }
            foreach (var go in Objects.Where(g => g.transform.parent == null).ToArray())
            {
                Awaken(go);
            }
        }

        /// <summary>
        /// Takes a tree built in a scene out of the scene, as an asset that is only ever copied.
        /// </summary>
        public static GameObject Prefab(GameObject root)
        {
            foreach (var go in root.Tree())
            {
                Objects.Remove(go);
                go.awake = false;
            }
            return root;
        }

        /// <summary>
        /// One frame: Start for new components, coroutines, the input's events, Update,
        /// FixedUpdate, LateUpdate, then the frame's destroys.
        /// </summary>
        public static void Frame(Action inputEvents = null)
        {
            // Each frame advances a fixed timeScale / 30 seconds, 1/30 at scale 1, not the real
            // elapsed time that Unity uses.
            Time.deltaTime = Time.timeScale / FramesPerSecond;
            Time.time += Time.deltaTime;
            Time.frameCount++;

            for (var started = true; started;)
            {
                started = false;
                foreach (var c in unstarted.ToArray())
                {
                    if (c.started || c.destroyed || !c.gameObject.activeInHierarchy || (c is Behaviour && !((Behaviour) c).enabled)) continue;
                    c.started = started = true;
                    Message(c, "Start");
                }
                unstarted.RemoveAll(c => c.started || c.destroyed);
            }

            // Coroutines resume here, before Update; Unity resumes them after Update.
            foreach (var coroutine in Coroutines.ToArray())
            {
                if (coroutine.owner == null || !coroutine.owner.gameObject.activeInHierarchy) coroutine.done = true;
                else if (Time.frameCount >= coroutine.resumeFrame && Time.time >= coroutine.resumeAt) Step(coroutine);
            }
            Coroutines.RemoveAll(c => c.done);
            if (inputEvents != null) inputEvents();

            var live = Objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components)
                .Where(c => c.started && (Method(c.GetType(), "Update") ?? Method(c.GetType(), "FixedUpdate") ?? Method(c.GetType(), "LateUpdate")) != null).ToArray();
            // FixedUpdate runs exactly once per frame, after Update, unlike Unity, which runs it
            // zero or more times on a fixed step before Update.
            foreach (var message in new[] { "Update", "FixedUpdate", "LateUpdate" })
            {
                foreach (var c in live)
                {
                    if (!c.destroyed && (!(c is Behaviour) || ((Behaviour) c).enabled) && c.gameObject.activeInHierarchy)
                    {
                        Message(c, message);
                    }
                }
            }

            foreach (var entry in destroyQueue.Where(e => e.Value <= Time.time).ToArray())
            {
                destroyQueue.Remove(entry);
                DestroyNow(entry.Key);
            }

            Input.EndFrame();

            if (PendingScene >= 0)
            {
                var index = PendingScene;
                PendingScene = -1;
                LoadScene(index);
            }
        }

        internal static void Awaken(GameObject root)
        {
            if (!root.awake) return;
            foreach (var go in root.Tree(false))
            {
                foreach (var c in go.components.Where(c => !c.awake).ToArray())
                {
                    Awake(c);
                }
            }
        }

        internal static void Awake(Component c)
        {
            c.awake = true;
            unstarted.Add(c);
            Message(c, "Awake");
        }

        static void Message(Component c, string name)
        {
            var method = Method(c.GetType(), name);
            // The return value is dropped, so an IEnumerator Start does not run as a coroutine
            // here, as it would in Unity.
            if (method != null && method.GetParameters().Length == 0) Call(c, method, null);
        }

        /// <summary>
        /// The script method of that name with at most one parameter, looked up once for each type.
        /// </summary>
        internal static MethodInfo Method(Type type, string name)
        {
            MethodInfo method;
            var key = (type, name);
            if (methods.TryGetValue(key, out method)) return method;
            for (var t = type; method == null && t != typeof(Component); t = t.BaseType)
            {
                method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && m.GetParameters().Length <= 1).OrderBy(m => m.GetParameters().Length).FirstOrDefault();
            }
            return methods[key] = method;
        }

        internal static void Call(Component c, MethodInfo method, object value)
        {
            try
            {
                method.Invoke(c, method.GetParameters().Length == 0 ? null : new[] { value });
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException);
            }
        }

        internal static void Step(Coroutine coroutine)
        {
            bool more;
            try
            {
                more = coroutine.routine.MoveNext();
            }
            catch (Exception e)
            {
                Report(e);
                more = false;
            }
            coroutine.done = !more;
            // Only WaitForSeconds delays; any other yielded value, a nested coroutine included,
            // waits one frame, whereas Unity waits for a yielded coroutine to finish.
            var wait = more ? coroutine.routine.Current as WaitForSeconds : null;
            coroutine.resumeFrame = Time.frameCount + 1;
            coroutine.resumeAt = Time.time + (wait == null ? 0 : wait.seconds);
        }

        static void Report(Exception e)
        {
            Exceptions.Add(e);
            Console.WriteLine("Exception: " + e);
        }

        internal static void Destroy(Object obj, float t)
        {
            if (obj != null) destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            var go = obj as GameObject;
            if (go == null)
            {
                var component = (Component) obj;
                if (component.awake) Message(component, "OnDestroy");
                component.gameObject.components.Remove(component);
                component.destroyed = true;
                return;
            }
            go.transform.SetParent(null, false);
            foreach (var g in go.Tree().ToArray())
            {
                foreach (var c in g.components)
                {
                    if (c.awake) Message(c, "OnDestroy");
                    c.destroyed = true;
                }
                Objects.Remove(g);
                g.destroyed = true;
            }
        }

        internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
        {
            var source = original is Component ? ((Component) original).gameObject : (GameObject) original;
            var map = new Dictionary<Object, Object>();
            var copy = Copy(source, null, map);
            foreach (var pair in map.Where(p => p.Key is Component))
            {
                foreach (var field in Serialized(pair.Key.GetType()))
                {
                    field.SetValue(pair.Value, Remap(field.GetValue(pair.Key), map));
                }
            }
            copy.name = source.name + "(Clone)";
            copy.transform.localPosition = position ?? source.transform.position;
            copy.transform.localRotation = rotation ?? source.transform.localRotation;
            Awaken(copy);
            return map[original];
        }

        static GameObject Copy(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name) { tag = source.tag, isStatic = source.isStatic };
            go.activeSelf = source.activeSelf;
            go.transform.SetParent(parent, false);
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (var c in source.components.Skip(1))
            {
                var component = (Component) Activator.CreateInstance(c.GetType(), true);
                component.gameObject = go;
                go.components.Add(component);
                map[c] = component;
            }
            foreach (Transform child in source.transform)
            {
                Copy(child.gameObject, go.transform, map);
            }
            return go;
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            Object mapped;
            if (value is Object && map.TryGetValue((Object) value, out mapped)) return mapped;
            var array = value as Object[];
            if (array == null) return value;
            var result = (Object[]) Array.CreateInstance(array.GetType().GetElementType(), array.Length);
            for (var i = 0; i < array.Length; i++)
            {
                result[i] = (Object) Remap(array[i], map);
            }
            return result;
        }

        /// <summary>
        /// The fields Unity would serialize: public or [SerializeField], not delegates or events.
        /// </summary>
        static FieldInfo[] Serialized(Type type)
        {
            FieldInfo[] result;
            if (fields.TryGetValue(type, out result)) return result;
            var list = new List<FieldInfo>();
            // UnityEvent fields are left out here, so copies keep their constructor defaults;
            // Unity serializes them and copies their persistent listeners.
            for (var t = type; t != typeof(Object); t = t.BaseType)
            {
                list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly
                        && !typeof(Delegate).IsAssignableFrom(f.FieldType) && !typeof(Events.UnityEventBase).IsAssignableFrom(f.FieldType)));
            }
            return fields[type] = list.ToArray();
        }
    }
}
