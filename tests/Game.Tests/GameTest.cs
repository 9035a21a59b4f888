using System;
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
        PoliceController.lookRadius = 15;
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
