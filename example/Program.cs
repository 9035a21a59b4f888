/*
 * Drives the game from lines read on standard input. Main registers the scene builders, loads the
 * trailer scene if any argument is "trailer" and the menu otherwise, runs one frame, then passes
 * each line to Commands.Run until input ends or "quit". Each command becomes one or more calls to
 * Commands.Frame, which wraps Engine.Frame. Key and touch input is set through Input before a
 * frame and changed before the next; clicks run as the frame's input events. Find, Shown and Show
 * read the active scene to report what a player would see.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Program
{
    public static void Main(string[] args)
    {
        Scenes.Register();
        // The trailer scene is chosen when "trailer" appears anywhere among the arguments.
        Engine.LoadScene(args.Contains("trailer") ? Scenes.Trailer : Scenes.Menu);
        // This first frame runs Start on the freshly awoken scene components before any command is
        // read.
        Commands.Frame();
        string line;
        // The loop ends when ReadLine gives null at the end of input, or when Run returns false
        // for quit.
        while ((line = Console.ReadLine()) != null && Commands.Run(line))
        {
        }
    }
}

/// <summary>
/// The typed commands: the player's input and the player loop, as Unity would pass them on.
/// </summary>
public static class Commands
{
    /// <summary>
    /// Returns false only for quit; every other line, including blank or malformed ones, keeps the
    /// loop going.
    /// </summary>
    public static bool Run(string line)
    {
        var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        try
        {
            // A blank line splits into no words and maps to the empty case, which does nothing.
            switch (words.Length == 0 ? "" : words[0])
            {
                case "": break;
                case "quit": return false;
                // Example: "wait 1.5" runs Math.Round(1.5 * 30) = 45 frames.
                case "wait": Wait(Number(words[1])); break;
                // Key names are matched without regard to case; an unknown name throws
                // ArgumentException, which the catch below reports.
                case "key": Key((KeyCode) Enum.Parse(typeof(KeyCode), words[1], true)); break;
                // The path is everything after the first "click" in the raw line, so object names
                // that contain spaces survive, which Split would break apart.
                case "click": Click(line.Substring(line.IndexOf("click") + 5).Trim()); break;
                // A tap is a touch that begins and ends at the same point.
                case "tap": Touch(new Vector2(Number(words[1]), Number(words[2])), new Vector2(Number(words[1]), Number(words[2]))); break;
                case "swipe": Touch(new Vector2(Number(words[1]), Number(words[2])), new Vector2(Number(words[3]), Number(words[4]))); break;
                case "show": Show(); break;
                // The words after the path are joined again with single spaces, so items with
                // spaces match, but runs of spaces shrink to one.
                case "menu": Menu(words[1], string.Join(" ", words.Skip(2))); break;
                default: Console.WriteLine("commands: wait SECONDS, key NAME, click PATH, tap X Y, swipe X1 Y1 X2 Y2, show, menu PATH ITEM, quit"); break;
            }
        }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
        {
            // Missing arguments, bad numbers and unknown key names end here; other exception types
            // are not filtered in and leave Run.
            Console.WriteLine("bad command: " + line);
        }
        return true;
    }

    static float Number(string text)
    {
        // Invariant culture makes "0.5" parse the same under any locale.
        return float.Parse(text, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// One frame. While a city is generated on its worker thread, frames keep real time, as
    /// Unity's would.
    /// </summary>
    public static void Frame(Action inputEvents = null)
    {
        var start = DateTime.UtcNow;
        Engine.Frame(inputEvents);
        // Frames are slowed only while World is missing and a Loader or VideoLoader exists; at all
        // other times they run as fast as the machine allows.
        if (GameObject.Find("World") == null && (Object.FindObjectsOfType<Loader>().Any() || Object.FindObjectsOfType<VideoLoader>().Any()))
        {
            // Pads each frame to 1000 / 30 = 33 ms with integer division. A frame that took 10 ms
            // sleeps 23 ms, and one that took 40 ms sleeps 0.
            Thread.Sleep(Math.Max(0, 1000 / Engine.FramesPerSecond - (int) (DateTime.UtcNow - start).TotalMilliseconds));
        }
    }

    public static void Wait(float seconds)
    {
        // Seconds round to whole frames. "wait 0.01" gives Math.Round(0.3) = 0, so no frame runs.
        for (var i = 0; i < Math.Round(seconds * Engine.FramesPerSecond); i++)
        {
            Frame();
        }
    }

    static void Key(KeyCode key)
    {
        // The key is down during one frame and up during the next, so a single command is one
        // press and one release.
        Input.SetKey(key, true);
        Frame();
        Input.SetKey(key, false);
        Frame();
    }

    static void Touch(Vector2 from, Vector2 to)
    {
        // The Began touch sits at the start point in the first frame and the Ended touch at the
        // end point in the second; a swipe has no Moved phase between them.
        Input.SetTouches(new Touch { position = from, phase = TouchPhase.Began });
        Frame();
        Input.SetTouches(new Touch { position = to, phase = TouchPhase.Ended });
        Frame();
    }

    public static GameObject Find(string path)
    {
        // Splits once at most. "Menu/Top/Soft" gives the root "Menu" and the relative path
        // "Top/Soft" for Transform.Find.
        var names = path.Split(new[] { '/' }, 2);
        var root = SceneManager.GetActiveScene().GetRootGameObjects().FirstOrDefault(g => g.name == names[0]);
        // A bare root name returns the root itself, and a missing root returns null without any
        // search below it.
        var found = root == null || names.Length == 1 ? root?.transform : root.transform.Find(names[1]);
        return found == null ? null : found.gameObject;
    }

    /// <summary>
    /// Active, on an enabled canvas, not scaled to nothing, and not inside a window whose animator
    /// was last told to close.
    /// </summary>
    public static bool Shown(GameObject go)
    {
        if (!go.activeInHierarchy) return false;
        // Walks from the object up to its root, so one hidden ancestor hides everything below it.
        for (var t = go.transform; t != null; t = t.parent)
        {
            var animator = t.GetComponent<Animator>();
            var canvas = t.GetComponent<Canvas>();
            // A zero localScale counts as hidden; the bonus prefab builds its OneMore and Next
            // buttons that way.
            if ((animator != null && animator.lastTrigger == "close") || (canvas != null && !canvas.enabled) || t.localScale == Vector3.zero) return false;
        }
        return true;
    }

    static void Click(string path)
    {
        var go = Find(path);
        if (go == null || !Shown(go))
        {
            Console.WriteLine("not shown: " + path);
            return;
        }
        // Climbs to the root object, where Scenes.Canvas puts the GraphicRaycaster.
        var root = go.transform;
        while (root.parent != null) root = root.parent;
        var raycaster = root.GetComponent<GraphicRaycaster>();
        if (raycaster != null && !raycaster.enabled)
        {
            Console.WriteLine("clicks are off");
            return;
        }
        // The handlers run inside Engine.Frame, after Start and coroutines and before Update.
        Frame(() =>
        {
            try
            {
                var data = new PointerEventData();
                // The calls follow a real press: pointer-down handlers, then click handlers, then
                // the Button's onClick, then the Toggle flip. A Button or Toggle that is not
                // interactable is skipped, but the pointer handlers still run.
                foreach (var handler in go.GetComponents<IPointerDownHandler>()) handler.OnPointerDown(data);
                foreach (var handler in go.GetComponents<IPointerClickHandler>()) handler.OnPointerClick(data);
                var button = go.GetComponent<Button>();
                if (button != null && button.interactable) button.onClick.Invoke();
                var toggle = go.GetComponent<Toggle>();
                if (toggle != null && toggle.interactable) toggle.isOn = !toggle.isOn;
            }
            catch (Exception e)
            {
                // A throwing handler is recorded in Engine.Exceptions like any script exception,
                // and the frame goes on.
                Engine.Exceptions.Add(e);
                Console.WriteLine("Exception: " + e);
            }
        });
    }

    static void Menu(string path, string item)
    {
        var go = Find(path);
        // Searches every component of the object, public and non-public instance methods alike,
        // for the first whose ContextMenu item text equals item exactly.
        var method = go == null ? null : go.GetComponents<Component>()
            .SelectMany(c => c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Select(m => new { c, m }))
            .FirstOrDefault(x => x.m.GetCustomAttribute<ContextMenu>() != null && x.m.GetCustomAttribute<ContextMenu>().menuItem == item);
        if (method == null)
        {
            Console.WriteLine("no menu item " + item + " on " + path);
            return;
        }
        // The method runs at once, outside any frame, with no arguments.
        method.m.Invoke(method.c, null);
        Console.WriteLine("ran " + item);
    }

    static void Show()
    {
        // Prints the scene index, the open windows and every shown UI element under each canvas
        // root, then game, trailer and city state where those objects exist.
        Console.WriteLine("scene " + SceneManager.GetActiveScene().buildIndex);
        // A window counts as open only while its animator's last trigger is "open"; windows from
        // Scenes.Window begin with "close".
        Console.WriteLine("windows open: " + string.Join(", ", Object.FindObjectsOfType<Animator>().Where(a => a.lastTrigger == "open").Select(a => a.name)));
        foreach (var root in SceneManager.GetActiveScene().GetRootGameObjects().Where(r => r.GetComponent<Canvas>() != null))
        {
            ShowUI(root.transform, root.name);
        }

        var game = GameBehaviour.instance;
        // The game lines print only once both the GameBehaviour and Player instances exist.
        if (game != null && Player.instance != null)
        {
            var player = Player.instance;
            Console.WriteLine("stage: " + game.Stage + (GameGUI.instance.blockMove ? ", driving blocked" : ""));
            Console.WriteLine("player: at " + player.Position2d + " heading " + player.MoveVector + " on "
                + string.Join(", ", (player.Streets ?? new Street[0]).Select(s => "World/street." + s.id + " " + s.size)));
            foreach (var poi in game.PoiGameObjects)
            {
                // Each bank's reward is the text of the first TextMesh found under it.
                Console.WriteLine("bank " + poi.name + ": reward " + poi.GetComponentInChildren<TextMesh>().text + " at " + Flat(poi.transform.localPosition));
            }
            var units = Object.FindObjectsOfType<Policeman>();
            Console.WriteLine("police: " + units.Length + " units" + (units.Any(u => u.isAlarm) ? ", alarm" : "") + string.Concat(units.Select(u => " " + Flat(u.transform.localPosition) + (u.isAlarm ? "!" : ""))));
        }
        if (Object.FindObjectsOfType<VideoLoader>().Any())
        {
            Console.WriteLine("animations:" + string.Concat(Object.FindObjectsOfType<Animator>().Select(a => " " + a.name + " " + (a.lastTrigger ?? "idle"))));
            // A light range of 0 prints as off, which is how Scenes.PoliceCar builds it; any
            // positive range prints as alarm.
            Console.WriteLine("police lights:" + string.Concat(Object.FindObjectsOfType<PoliceBlink>().Select(b => " " + b.transform.parent.name + (b.GetComponent<Light>().range > 0 ? " alarm" : " off"))));
            Console.WriteLine("cities: " + SceneManager.GetActiveScene().GetRootGameObjects().Count(g => g.name.StartsWith("World")));
        }
        var world = GameObject.Find("World");
        if (world != null)
        {
            // Only endsign objects that are direct children of World count; the line says shown if
            // any of their renderers is enabled.
            var exits = GameObject.FindGameObjectsWithTag("endsign").Where(e => e.transform.parent == world.transform);
            Console.WriteLine("exits" + (exits.Any(e => e.GetComponent<MeshRenderer>().enabled) ? " (shown):" : " (hidden):") + string.Concat(exits.Select(e => " " + Flat(e.transform.localPosition))));
            var streets = world.GetComponentsInChildren<StreetInfo>().Select(s => s.street).ToArray();
            // Streets are counted per size, with groups in order of first appearance.
            Console.WriteLine("streets: " + streets.Length + " (" + string.Join(", ", streets.GroupBy(s => s.size).Select(g => g.Key + " " + g.Count())) + ")");
            Console.WriteLine("highways:" + string.Concat(streets.Where(s => s.size == Street.StreetSize.Highway).Select(s => " World/street." + s.id + (s.Horizontal ? " (horizontal)" : " (vertical)"))));
        }
    }

    static string Flat(Vector3 position)
    {
        // Drops the height: position (x, y, z) prints as (x, z), the spot on the ground plane.
        return new Vector2(position.x, position.z).ToString();
    }

    static void ShowUI(Transform t, string path)
    {
        // A hidden node hides its whole subtree, since the recursion stops here.
        if (!Shown(t.gameObject)) return;
        var text = t.GetComponent<Text>();
        if (text != null) Console.WriteLine(path + ": " + text.text);
        var selectable = t.GetComponent<Selectable>();
        // Anything Selectable, or with a pointer-click handler, prints as a control: toggles show
        // on or off, and everything else shows as "button".
        if (selectable != null || t.GetComponent<IPointerClickHandler>() != null)
        {
            var toggle = selectable as Toggle;
            Console.WriteLine(path + " [" + (toggle != null ? (toggle.isOn ? "on" : "off") : "button") + (selectable != null && !selectable.interactable ? ", not interactable" : "") + "]");
        }
        foreach (Transform child in t)
        {
            ShowUI(child, path + "/" + child.name);
        }
    }
}
