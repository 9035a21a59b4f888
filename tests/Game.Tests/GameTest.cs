using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DalriVex.Center;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each test starts the program as a new player: its own PlayerPrefs file, the statics of a fresh
/// start, and the scenes as the starting program builds them, driven by its commands.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected GameTest()
    {
        Scenes.Register();
        PlayerPrefs.Path = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid() + ".txt");
        Restart();
        Time.time = 0;
        Time.timeScale = 1;
        SGAds.VideoReady = true;
        SGAds.Result = ShowResult.Finished;
        SGIAP.Paid = false;
        L.Translate("English");
        Engine.Exceptions.Clear();
    }

    public void Dispose()
    {
        Assert.Empty(Engine.Exceptions);
    }

    /// <summary>
    /// What a new start of the program forgets: Wallet's cached values.
    /// </summary>
    protected static void Restart()
    {
        foreach (var field in new[] { "soft", "maxSoft", "fuel", "lastFuelConsume" })
        {
            typeof(Wallet).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }
        Wallet.WasInGame = false;
        Wallet.LastWin = false;
    }

    protected static void Start(int scene)
    {
        Engine.LoadScene(scene);
        Commands.Frame();
    }

    protected static void Run(params string[] commands)
    {
        foreach (var command in commands)
        {
            Commands.Run(command);
        }
    }

    protected static void Until(Func<bool> condition, float seconds = 60)
    {
        for (var i = 0; i < seconds * Engine.FramesPerSecond && !condition(); i++)
        {
            Commands.Frame();
        }
        Assert.True(condition());
    }

    protected static string Printed(params string[] commands)
    {
        return Printed(() => Run(commands));
    }

    protected static string Printed(Action action)
    {
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }

    protected static string Text(string path)
    {
        return Commands.Find(path).GetComponent<Text>().text;
    }

    protected static bool Shown(string path)
    {
        var go = Commands.Find(path);
        return go != null && Commands.Shown(go);
    }

    protected static T Find<T>(string path)
    {
        return Commands.Find(path).GetComponent<T>();
    }

    /// <summary>
    /// Within distance of the axis-aligned segment from a to b.
    /// </summary>
    protected static bool OnSegment(Vector2 a, Vector2 b, Vector2 point, float distance = 0.01f)
    {
        var closest = new Vector2(Mathf.Clamp(point.x, Mathf.Min(a.x, b.x), Mathf.Max(a.x, b.x)), Mathf.Clamp(point.y, Mathf.Min(a.y, b.y), Mathf.Max(a.y, b.y)));
        return Vector2.Distance(point, closest) < distance;
    }

    protected static bool OnStreet(Street street, Vector2 point)
    {
        return OnSegment(new Vector2(street.x0, street.y0), new Vector2(street.x1, street.y1), point);
    }

    protected static string Key(Vector2 direction)
    {
        return "key " + (direction == Vector2.up ? "W" : direction == Vector2.down ? "S" : direction == Vector2.left ? "A" : "D");
    }

    /// <summary>
    /// The highway ends, where reaching one while escaping wins.
    /// </summary>
    protected static IEnumerable<Crossroad> Exits
    {
        get { return GameBehaviour.instance.world.Streets.Where(s => s.size == Street.StreetSize.Highway).SelectMany(s => new[] { s.Crossroads[0], s.Crossroads[1] }); }
    }

    /// <summary>
    /// Drives the player with the keys along the shortest way of crossroads to a crossroad (past no
    /// bank and through no exit), then on to the next one given, until done; each frame first lets
    /// react answer what shows.
    /// </summary>
    protected static void Drive(Vector2 to, Vector2? then, Func<bool> done, Action react = null)
    {
        var player = Player.instance;
        var crossroads = GameBehaviour.instance.world.Streets.SelectMany(s => s.Crossroads).ToList();
        var exits = Exits.Select(c => c.position).ToList();
        Func<Vector2, Vector2, bool> same = (a, b) => Vector2.Distance(a, b) < 0.01f;
        List<Vector2> route = null;
        for (var i = 0; i < 300 * Engine.FramesPerSecond && !done(); i++)
        {
            if (react != null) react();
            var at = route == null ? -1 : route.FindLastIndex(p => same(p, player.endCrossroad.position));
            if (at < 0)
            {
                var from = player.endCrossroad.position;
                var previous = new Dictionary<Vector2, Vector2> { { from, from } };
                var queue = new Queue<Vector2>(new[] { from });
                while (queue.Count > 0 && !previous.Keys.Any(p => same(p, to)))
                {
                    var p = queue.Dequeue();
                    foreach (var c in crossroads.Where(c => same(c.position, p)).SelectMany(BaseUnit.GetAvailableMoves).Where(c => !previous.ContainsKey(c.position) && (then.HasValue || !PassesABank(p, c.position)) && (same(c.position, to) || !exits.Any(e => same(e, c.position)))))
                    {
                        previous[c.position] = p;
                        queue.Enqueue(c.position);
                    }
                }
                route = new List<Vector2> { previous.Keys.First(p => same(p, to)) };
                while (route[0] != from) route.Insert(0, previous[route[0]]);
                if (then.HasValue && (route.Count < 2 || !same(route[route.Count - 2], then.Value))) route.Add(then.Value);
                at = 0;
            }
            var want = at + 1 < route.Count ? (route[at + 1] - route[at]).normalized : Vector2.zero;
            if (want != Vector2.zero && (i == 0 || player.NextMoveVector != want))
            {
                Run(Key(want));
            }
            Commands.Frame();
        }
        Assert.True(done(), "stuck at " + player.Position2d + " in " + GameBehaviour.instance.Stage);
    }

    static bool PassesABank(Vector2 from, Vector2 to)
    {
        return GameBehaviour.instance.PoiGameObjects.Any(g => OnSegment(from, to, new Vector2(g.transform.localPosition.x, g.transform.localPosition.z), 2));
    }

    /// <summary>
    /// Drives onto the street segment that holds bank i, until the lock game has opened.
    /// </summary>
    protected static void DriveToBank(int i)
    {
        var bank = GameBehaviour.instance.PoiGameObjects[i].transform.localPosition;
        var at = new Vector2(bank.x, bank.z);
        var sides = GameBehaviour.instance.world.Streets.Where(s => OnStreet(s, at)).Select(s => BaseUnit.GetAvailableMovesOnStreet(s, at)).OrderByDescending(m => m.Count).First();
        Drive(sides[0].position, sides.Count > 1 ? sides[1].position : at, () => GameBehaviour.instance.Stage == GameBehaviour.GameStage.Hacking);
        Commands.Frame();
    }

    /// <summary>
    /// Play from the menu; the tutorial already done unless asked for.
    /// </summary>
    protected static GameBehaviour Play(bool tutorial = false)
    {
        if (!tutorial) PlayerPrefs.SetInt("assistant", (int) Assistant.AssistantStateEnum.Done);
        Start(Scenes.Menu);
        Run("click Menu/Play");
        Until(() => GameBehaviour.instance != null && GameBehaviour.instance.Stage == GameBehaviour.GameStage.LookForBank);
        return GameBehaviour.instance;
    }
}
