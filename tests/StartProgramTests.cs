using System.Collections.Concurrent;
using System.IO;
using UnityEngine;
using Xunit;

public class StartProgramTests
{
    // Commands already waiting on standard input run only once the first frame has built the menu.
    [Fact]
    public void CommandsWaitForTheFirstFrame()
    {
        using var h = new Harness();
        EngineLoop.Reset();
        var driver = new Driver { Print = s => h.Output.AppendLine(s) };
        driver.BuildScene();
        EngineLoop.Run(() => driver.BetweenFrames(new ConcurrentQueue<string>(new[] { "click Schon ein Konto", "quit" })));
        Assert.Contains("> Schon ein Konto", h.Output.ToString());
    }

    // A label that is exactly the text goes before one that only contains it.
    [Fact]
    public void ExactLabelGoesFirst()
    {
        using var h = new Harness().Host();
        h.Admin("Leben auf 1").Run("wait 0.5");
        Assert.Contains("[UI] 1 / 100", h.Screen());
        h.Admin("Level auf 100").Run("wait 0.5").Admin("Level auf 1").Run("wait 0.5");
        Assert.Contains("[UI] Lv. 1\n", h.Screen());
    }

    // A full-screen panel takes the touch: behind the required-update panel the menu's buttons are
    // out of reach, its own button is not.
    [Fact]
    public void CoveredButtonsAreOutOfReach()
    {
        using var h = new Harness("WindowsPlayer", version: "{\"protocol\":4,\"androidBuild\":2,\"windowsBuild\":2}");
        h.Run("wait 0.5", "click Schon ein Konto", "click Als Host", "click JETZT AKTUALISIEREN", "wait 1");
        Assert.Contains("! kein Knopf: Schon ein Konto", h.Output.ToString());
        Assert.Contains("! kein Knopf: Als Host", h.Output.ToString());
        Assert.False(h.Game.HasLocalPlayer);
        Assert.True(File.Exists(Path.Combine(Application.temporaryCachePath, "update", "update.bat")));
    }
}
