using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class DeathTests
{
    // Job 14: death screen, respawn at level 1, a chest with bag and gear where the player fell;
    // its button opens the chest window, one item is taken, then the rest.
    [Fact]
    public void DeathChestHoldsTheItems()
    {
        using var h = new Harness().Host();
        h.Admin("Level auf 100", "Baseballkappe", "Lederhose", "Eisenschwert").Run("wait 0.5");
        h.Admin("Sofort sterben").Run("wait 1");
        string screen = h.Screen();
        Assert.Contains("DU BIST GESTORBEN", screen);
        Assert.Matches(@"\[Welt\] 19:5\d bei", screen);
        Assert.DoesNotContain("Kiste öffnen", screen);
        Assert.Empty(h.Me.Account.items);
        // The death screen covers the HUD's buttons.
        h.Run("click AdminButton", "click WIEDERBELEBEN", "wait 1");
        Assert.Contains("! kein Knopf: AdminButton", h.Output.ToString());
        screen = h.Screen();
        Assert.DoesNotContain("DU BIST GESTORBEN", screen);
        Assert.Contains("Lv. 1", screen);
        Assert.Contains("100 / 100", screen);
        h.Run("click Kiste öffnen");
        Assert.Contains("INHALT (3)", h.Screen());
        Assert.Contains("verschwindet in 19:", h.Screen());
        h.Run("click Eisenschwert", "click Nehmen", "wait 0.2");
        Assert.Contains("INHALT (2)", h.Screen());
        Assert.Equal("iron_sword", h.Me.Account.items.Single().id);
        h.Run("click Alles nehmen", "wait 0.5");
        Assert.Equal(3, h.Me.Account.items.Count);
        Assert.Empty(h.Me.Account.chests);
        Assert.Equal(0, h.Count<DeathChest>());
        Assert.DoesNotContain("KISTE", h.Screen());
    }

    // A chest nobody empties counts down and is gone after 20 minutes.
    [Fact]
    public void ChestExpires()
    {
        using var h = new Harness().Host();
        h.Admin("Lederhose").Run("wait 0.5");
        h.Admin("Sofort sterben").Run("wait 0.5", "click WIEDERBELEBEN", "wait 0.5");
        Assert.Equal(1, h.Count<DeathChest>());
        h.Step(1190f, 0.5f);
        Assert.Matches(@"\[Welt\] 0:(0\d|1[01]) bei", h.Screen());
        h.Step(12f, 0.5f);
        Assert.Equal(0, h.Count<DeathChest>());
        h.Run("click AdminButton");
        Assert.Contains("Eine Kiste ist verschwunden", h.Screen());
    }

    // Job 14 and 12: XP that reaches a dead player (from a monster he hit, killed by another)
    // brings no level-up heal: he stays dead until he respawns.
    [Fact]
    public void XpLeavesTheDeadDead()
    {
        using var h = new Harness().Host();
        h.Admin("Sofort sterben").Run("wait 0.5");
        h.Me.ServerAddXp(100);
        h.Run("wait 0.5");
        Assert.False(h.Me.Alive);
        Assert.Contains("DU BIST GESTORBEN", h.Screen());
    }

    // Job 12: the XP bar's fill follows the XP of a new character, and again after a respawn.
    [Fact]
    public void XpBarFillFollowsTheXp()
    {
        using var h = new Harness().Host();
        RectTransform fill = Object.FindObjectsByType<RectTransform>(FindObjectsSortMode.None).Single(r => r.name == "Fill" && r.parent.name == "XpBar");
        for (int round = 0; round < 2; round++)
        {
            h.Admin("+100 XP").Run("wait 2");
            Match xp = Regex.Match(h.Screen(), @"\[UI\] (\d+) / (\d+) XP");
            Assert.True(xp.Success);
            Assert.True(fill.sizeDelta.x > 0f);
            Assert.Equal(544f * int.Parse(xp.Groups[1].Value) / int.Parse(xp.Groups[2].Value), fill.sizeDelta.x, 1);
            h.Admin("Sofort sterben").Run("wait 0.5", "click WIEDERBELEBEN", "wait 1");
        }
    }
}
