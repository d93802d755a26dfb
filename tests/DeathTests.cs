using System.IO;
using System.Linq;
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
        h.Run("click WIEDERBELEBEN", "wait 1");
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
}
