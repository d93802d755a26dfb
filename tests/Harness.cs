using System;
using System.Globalization;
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

    /// <param name="version">another version.json for the update server (implies updates)</param>
    public Harness(string platform = "LinuxPlayer", bool updates = false, string data = null, string version = null)
    {
        Data = data ?? Path.Combine(Path.GetTempPath(), "meinspiel-test-" + Guid.NewGuid().ToString("N"));
        string served = Path.Combine(AppContext.BaseDirectory, "updates");
        if (version != null)
        {
            string copy = Path.Combine(Data, "updates");
            Directory.CreateDirectory(copy);
            File.Copy(Path.Combine(served, "MeinSpiel-Windows.zip"), Path.Combine(copy, "MeinSpiel-Windows.zip"));
            File.WriteAllText(Path.Combine(copy, "version.json"), version);
            served = copy;
        }
        Environment.SetEnvironmentVariable("MEINSPIEL_DATA", Data);
        Environment.SetEnvironmentVariable("MEINSPIEL_PLATFORM", platform);
        Environment.SetEnvironmentVariable("MEINSPIEL_UPDATES", updates || version != null ? served : null);
        EngineLoop.Reset();
        NetPlayer.All.Clear();
        // The accounts folder is fixed at first use for the whole process; each game here gets its own.
        typeof(AccountStore).GetField("dir", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        Console.SetOut(log);
        Driver.Print = s => Output.AppendLine(s);
        // The loop runs in fixed steps, so a fixed seed makes every run of a test the same.
        UnityEngine.Random.InitState(20261213);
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

    /// <summary>Lets the game run until the screen shows what is asked for, at most the given seconds.</summary>
    public bool Until(Func<string, bool> seen, float seconds)
    {
        for (float t = 0f; t < seconds; t += 0.2f)
        {
            if (seen(Screen())) return true;
            Step(0.2f);
        }
        return seen(Screen());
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

    /// <summary>Steers the joystick towards a point until the feet are within the given distance.</summary>
    public Harness WalkTo(Vector2 target, float within = 1f)
    {
        Vector2 d = target - Game.PlayerFeet;
        if (d.magnitude <= within) return this;
        Vector2 n = d.normalized;
        string x = n.x.ToString(CultureInfo.InvariantCulture), y = n.y.ToString(CultureInfo.InvariantCulture);
        return Run($"stick {x} {y}", "wait " + ((d.magnitude - within) / 4f).ToString(CultureInfo.InvariantCulture), "stick 0 0");
    }

    /// <summary>Clicks buttons of the admin panel and closes it again.</summary>
    public Harness Admin(params string[] buttons)
    {
        Run("click AdminButton");
        foreach (string b in buttons) Run("click " + b);
        return Run("click Close");
    }

    public Mob NearestMob()
    {
        Mob best = null;
        foreach (Mob m in UnityEngine.Object.FindObjectsByType<Mob>(FindObjectsSortMode.None))
            if (best == null || Dist(m) < Dist(best)) best = m;
        return best;
    }

    public float Dist(Component c) => Vector2.Distance(Game.PlayerFeet, c.transform.position);

    /// <summary>Walks out of the city to the south until monsters are near.</summary>
    public Harness GoHunting()
    {
        Walk(0, -1, 20f);
        for (int i = 0; i < 10 && NearestMob() == null; i++) Run("wait 2");
        return this;
    }

    public void Dispose()
    {
        EngineLoop.Quit();
        EngineLoop.Reset();
        NetPlayer.All.Clear();
        Console.SetOut(console);
        if (!KeepData) try { Directory.Delete(Data, true); } catch (IOException) { }
    }
}
