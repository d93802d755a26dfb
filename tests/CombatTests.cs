using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class CombatTests
{
    static TextMesh WorldText(string start) =>
        Object.FindObjectsByType<TextMesh>(FindObjectsSortMode.None).FirstOrDefault(t => t.text.StartsWith(start));

    // Job 9 and 13: a pack spawns in the ring, a monster chases the player, winds up and strikes;
    // the damage shows over the player and in the health bar.
    [Fact]
    public void MonstersChaseAndStrike()
    {
        using var h = new Harness().Host().GoHunting();
        Mob m = h.NearestMob();
        Assert.NotNull(m);
        h.WalkTo(m.transform.position, 4f);
        float before = h.Dist(m);
        h.Run("wait 1");
        Assert.True(h.Dist(m) < before - 0.5f);
        Assert.True(h.Until(s => Regex.IsMatch(s, @"\[Welt\] -\d+ bei"), 4f));
        Assert.Matches(@"\[UI\] [1-9]?\d / 100", h.Screen());
        Assert.True(h.Me.Alive);
    }

    // Job 10 and 12: the player hits the nearest monster on his own; a kill gives XP (shown at the
    // monster), fills the XP bar up to a level-up, and rolls the loot table.
    [Fact]
    public void KillingMonstersGivesXpAndLoot()
    {
        using var h = new Harness().Host().GoHunting();
        bool sawXp = false;
        for (int i = 0; i < 20 && h.Me.Level < 2; i++)
        {
            Mob m = h.NearestMob();
            if (m == null) { h.Run("wait 2"); continue; }
            // A float text lives 0.9 s: the one of the last kill is gone before the next look.
            h.Admin("Voll heilen").WalkTo(m.transform.position, 1.2f).Run("wait 1");
            sawXp |= h.Until(s => Regex.IsMatch(s, @"\[Welt\] \+\d+ XP bei"), 4f);
        }
        Assert.True(sawXp);
        Assert.True(h.Me.Level >= 2);
        Assert.Matches(@"\[UI\] \d+ / \d+ XP", h.Screen());
        Assert.Contains("Lv. " + h.Me.Level, h.Screen());
        Assert.Contains("Beute: Schleim", h.Log);
    }

    // Job 10: worn Angriffstempo makes the player strike more often in the same time, as the
    // server counts it. The monsters here cannot die, so the hits never run out of targets.
    [Fact]
    public void AttackSpeedFollowsTheGear()
    {
        using var h = new Harness().Host();
        h.Admin("Level auf 100").Run("wait 0.2").Admin("Voll heilen", "Seltenheit", "Seltenheit", "Seltenheit", "Seltenheit", "Eisenschwert").Run("wait 0.5");
        h.GoHunting().WalkTo(h.NearestMob().transform.position, 1.2f);
        int bare = Hits(h, 20f);
        h.Run("click InventoryButton", "drag 0 101", "wait 0.2");
        Assert.Matches(@"\[UI\] .*Angriffstempo 1\d", h.Screen());
        h.Run("click Close");
        int armed = Hits(h, 20f);
        Assert.True(armed >= bare + 2, bare + " Treffer ohne, " + armed + " mit Schwert");
    }

    // Each accepted hit shows its damage over the monster.
    static int Hits(Harness h, float seconds)
    {
        var seen = new System.Collections.Generic.HashSet<FloatText>();
        int hits = 0;
        for (float t = 0f; t < seconds; t += Harness.Frame)
        {
            foreach (Mob m in Object.FindObjectsByType<Mob>(FindObjectsSortMode.None)) m.health = 1e6f;
            h.Step(Harness.Frame);
            foreach (FloatText f in Object.FindObjectsByType<FloatText>(FindObjectsSortMode.None))
                if (seen.Add(f) && Regex.IsMatch(f.GetComponent<TextMesh>().text, @"^\d+!?$")) hits++;
        }
        return hits;
    }
}
