using System;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Runs the game as the start program does, with the player loop stepped in game time.</summary>
public sealed class Harness : IDisposable
{
    public const float Frame = 1f / 30f;
    public readonly Driver Driver = new Driver();
    public readonly StringBuilder Output = new StringBuilder();
    public readonly string Data;
    /// <summary>Keeps the data folder for a next start of the game.</summary>
    public bool KeepData;
    readonly StringWriter log = new StringWriter();
    readonly TextWriter console = Console.Out;

    public Harness(string platform = "LinuxPlayer", bool updates = false, string data = null)
    {
        Data = data ?? Path.Combine(Path.GetTempPath(), "meinspiel-test-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("MEINSPIEL_DATA", Data);
        Environment.SetEnvironmentVariable("MEINSPIEL_PLATFORM", platform);
        Environment.SetEnvironmentVariable("MEINSPIEL_UPDATES", updates ? Path.Combine(AppContext.BaseDirectory, "updates") : null);
        EngineLoop.Reset();
        NetPlayer.All.Clear();
        // The accounts folder is fixed at first use for the whole process; each game here gets its own.
        typeof(AccountStore).GetField("dir", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        Console.SetOut(log);
        Driver.Print = s => Output.AppendLine(s);
        Driver.BuildScene();
        Step(0.1f);
    }

    public string Log => log.ToString();
    public GameBootstrap Game => Driver.Game;

    /// <summary>Carries out start-program commands; "wait" lets game time pass.</summary>
    public Harness Run(params string[] commands)
    {
        foreach (string c in commands)
        {
            Step(Driver.Execute(c));
            Driver.Continue();
        }
        return this;
    }

    public void Step(float seconds, float frame = Frame)
    {
        for (float t = 0f; t < seconds; t += frame) EngineLoop.Step(frame);
    }

    public string Screen()
    {
        Output.Clear();
        Run("screen");
        return Output.ToString();
    }

    /// <summary>Hosts a game from the login page, as a new user would.</summary>
    public Harness Host(string name = "Anna", string password = "geheim")
    {
        return Run("click Schon ein Konto", "type Name " + name, "type Passwort " + password, "click Als Host", "wait 1");
    }

    public NetPlayer Me => NetPlayer.ForClient(0);
    public Vector2 Pos => Game.LocalPlayerPos;
    public int Count<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectsByType<T>(FindObjectsSortMode.None).Length;

    /// <summary>Walks with the joystick held in one direction.</summary>
    public Harness Walk(float x, float y, float seconds) => Run($"stick {x} {y}", "wait " + seconds, "stick 0 0");

    public void Dispose()
    {
        EngineLoop.Quit();
        EngineLoop.Reset();
        NetPlayer.All.Clear();
        Console.SetOut(console);
        if (!KeepData) try { Directory.Delete(Data, true); } catch (IOException) { }
    }
}
