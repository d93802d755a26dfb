using System.Text;
using Xunit;

public class RulesTests
{
    // The level curve and the XP factor that kills, loot and name colours rest on.
    [Fact]
    public void XpCurveAndFactor()
    {
        Assert.Equal(20, GameBootstrap.XpForNext(1));
        Assert.True(GameBootstrap.XpForNext(100) > GameBootstrap.XpForNext(10));
        Assert.Equal(1f, GameBootstrap.XpFactor(98, 100));
        Assert.Equal(1f / 3f, GameBootstrap.XpFactor(96, 100), 3);
        Assert.Equal(0f, GameBootstrap.XpFactor(95, 100));
        Assert.Equal(2f, GameBootstrap.XpFactor(110, 100));
        Assert.Equal(1f, GameBootstrap.XpFactor(5, 5));
    }

    // Items rebuilt from the same seed carry the same stats, as inventory and gear rely on.
    [Fact]
    public void SeededItemsRepeat()
    {
        using var h = new Harness();
        Item a = ItemDb.Create("iron_sword", Rarity.Mystic, 42), b = ItemDb.Create("iron_sword", Rarity.Mystic, 42);
        Assert.Equal(a.stats.Count, b.stats.Count);
        for (int i = 0; i < a.stats.Count; i++) Assert.Equal((a.stats[i].label, a.stats[i].value), (b.stats[i].label, b.stats[i].value));
        // Main and extra line, and one bonus line per rarity step while the pool lasts.
        Assert.Equal(2 + 3, a.stats.Count);
        Assert.Null(ItemDb.Create("gibtsnicht", Rarity.Common, 1));
    }

    // The login payload: an old version is told apart from a broken payload.
    [Fact]
    public void LoginPayload()
    {
        byte[] ok = AccountStore.MakePayload(AccountStore.LoginMode.Register, " Anna ", "h");
        Assert.True(AccountStore.ReadPayload(ok, out int v, out var mode, out string name, out string hash));
        Assert.Equal((3, AccountStore.LoginMode.Register, "Anna", "h"), (v, mode, name, hash));
        Assert.True(AccountStore.ReadPayload(Encoding.UTF8.GetBytes("2"), out v, out _, out name, out _));
        Assert.Equal(2, v);
        Assert.Null(name);
        Assert.False(AccountStore.ReadPayload(Encoding.UTF8.GetBytes("3\n1\nAnna\n"), out _, out _, out _, out _));
        Assert.False(AccountStore.ReadPayload(new byte[600], out _, out _, out _, out _));
    }
}
