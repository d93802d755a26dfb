using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class AccountTests
{
    static PlayerSave Saved(Harness h) => JsonUtility.FromJson<PlayerSave>(File.ReadAllText(Path.Combine(AccountStore.Dir, "anna.json")));

    // Job 17: level, XP, health, position and items are saved each minute and on quit, and come
    // back at the next login.
    [Fact]
    public void AccountIsKeptAcrossStarts()
    {
        string data;
        Vector2 left;
        using (var h = new Harness())
        {
            data = h.Data;
            h.KeepData = true;
            h.Host().Admin("Level auf 100", "Schaden 25", "Eisenschwert").Run("wait 0.5");
            h.Walk(-1, 0, 10f).Run("wait 0.2");
            left = h.Pos;
            h.Run("wait 60");
            PlayerSave auto = Saved(h);
            Assert.Equal(100, auto.level);
            Assert.True(auto.hasPos);
            h.Walk(0, 1, 2f).Run("wait 0.2");
            left = h.Pos;
            EngineLoop.Quit();
            PlayerSave quit = Saved(h);
            Assert.Equal(left.y, quit.y, 1);
            Assert.Equal(75f, quit.hp, 0);
            Assert.Equal("iron_sword", quit.items.Single().id);
        }
        using (var h = new Harness(data: data))
        {
            h.Run("click Als Host", "wait 1");
            string screen = h.Screen();
            Assert.Contains("Lv. 100", screen);
            Assert.Contains("75 / 1090", screen);
            Assert.Equal(left.x, h.Pos.x, 1);
            Assert.Equal(left.y, h.Pos.y, 1);
            Assert.Equal("iron_sword", h.Me.Account.items.Single().id);
        }
    }
}
