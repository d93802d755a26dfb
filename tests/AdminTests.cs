using System.Linq;
using UnityEngine;
using Xunit;

public class AdminTests
{
    // Job 15 and 13: the host is always admin; the panel changes health (HUD bar), level, gear by
    // rarity, teleports and zooms; passive monsters attack nobody.
    [Fact]
    public void AdminPanel()
    {
        using var h = new Harness().Host();
        Assert.True(h.Me.IsAdmin);
        h.Admin("Schaden 25", "Max-Leben +20").Run("wait 1");
        Assert.Contains("75 / 120", h.Screen());
        h.Admin("Seltenheit", "Seltenheit", "Lederweste").Run("wait 0.5");
        Assert.Equal((int)Rarity.Epic, h.Me.Account.items.Single().r);
        h.Admin("+100 XP");
        Assert.True(h.Until(s => s.Contains("LEVEL UP!"), 1f));
        Assert.Matches(@"\[UI\] Lv\. [3-9]\b", h.Screen());
        h.Walk(1, 0, 2f).Admin("Zum Startpunkt", "Zoom zurücksetzen").Run("wait 1");
        Assert.Equal(Vector2.zero, h.Pos);
        Assert.Equal(5f, Camera.main.orthographicSize, 1);
    }

    [Fact]
    public void PassiveMonstersAttackNobody()
    {
        using var h = new Harness().Host();
        h.Run("click AdminButton", "click Monster: angriffslustig");
        Assert.Contains("Monster greifen niemanden an", h.Screen());
        h.Run("click Close").GoHunting();
        Mob m = h.NearestMob();
        h.WalkTo(m.transform.position, 3f);
        float d = h.Dist(m);
        h.Run("wait 5");
        Assert.Equal(d, h.Dist(m), 1);
        Assert.Contains("100 / 100", h.Screen());
    }

    // Job 12: monster names are coloured by the level gap; far below the player they turn grey.
    [Fact]
    public void MobNamesFollowTheLevelGap()
    {
        using var h = new Harness().Host().GoHunting();
        TextMesh name = Object.FindObjectsByType<TextMesh>(FindObjectsSortMode.None).First(t => t.text.StartsWith("Schleim"));
        Assert.NotEqual(new Color(0.6f, 0.6f, 0.6f), name.color);
        h.Admin("Level auf 100").Run("wait 1");
        Assert.Equal(new Color(0.6f, 0.6f, 0.6f), name.color);
    }
}
