using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ItemTests
{
    static int Bag(Harness h) => h.Me.Account.items.Count(i => i.slot < NetPlayer.EquipBase);

    // Job 8: open the inventory, tap an item on the first opening, equip it by dragging; the
    // server checks the kind and recomputes the gear; the totals line and the worn layer follow.
    [Fact]
    public void InventoryShowsAndEquips()
    {
        using var h = new Harness().Host();
        h.Admin("Baseballkappe", "Eisenschwert").Run("wait 0.5", "click InventoryButton");
        Assert.Contains("RUCKSACK", h.Screen());
        Assert.Contains("2 / 100", h.Screen());
        h.Run("tap 0");
        Assert.Contains("Baseballkappe / Gewöhnlich  ·  Helm", h.Screen());
        Assert.Contains("Keine Ausrüstung", h.Screen());
        // The sword does not fit the helmet slot: nothing moves.
        h.Run("drag 1 100");
        Assert.Equal(2, Bag(h));
        h.Run("drag 0 100", "wait 0.2");
        Assert.Equal(100, h.Me.Account.items.Single(i => i.id == "baseball_cap").slot);
        Assert.Matches(@"\[UI\] Rüstung \d", h.Screen());
        Assert.Contains("1 / 100", h.Screen());
        Assert.Contains(Object.FindObjectsByType<SpriteRenderer>(FindObjectsSortMode.None), r => r.name == "Equip_Helm" && r.enabled);
        // Closing and opening again builds no second totals line.
        h.Run("click Close", "click InventoryButton");
        Assert.Single(h.Screen().Split('\n'), l => l.StartsWith("[UI] Rüstung"));
    }

    // The server is the judge of a move: a wrong kind or a missing item is refused and the
    // device gets the server's inventory back.
    [Fact]
    public void ServerRefusesWrongMoves()
    {
        using var h = new Harness().Host();
        h.Admin("Eisenschwert").Run("wait 0.5");
        h.Me.InvMoveRpc(0, 100);
        Assert.Equal(0, h.Me.Account.items[0].slot);
        h.Me.InvMoveRpc(5, 101);
        h.Me.InvMoveRpc(0, 101);
        Assert.Equal(101, h.Me.Account.items[0].slot);
        h.Me.InvMoveRpc(101, 250);
        Assert.Equal(101, h.Me.Account.items[0].slot);
    }

    // Job 11: loot on the ground is picked up into the bag by walking over it; loot nobody takes
    // blinks and is gone after three minutes.
    [Fact]
    public void LootIsPickedUpOrDespawns()
    {
        using var h = new Harness().Host();
        h.Admin("Ziel: Rucksack", "Lederhose").Run("wait 0.2");
        NetLoot loot = Object.FindObjectsByType<NetLoot>(FindObjectsSortMode.None).Single();
        h.WalkTo((Vector2)loot.transform.position - new Vector2(0f, 0.49f), 0.2f).Run("wait 1.5");
        Assert.Equal(0, h.Count<NetLoot>());
        Assert.Equal("leather_pants", h.Me.Account.items.Single().id);
        // Dropped and left behind in the bar, where nothing is picked up.
        h.Run("stick 0 1", "wait 1", "stick 0 0");
        h.Admin("Lederhose").Run("click Betreten", "wait 1");
        Assert.Equal(1, h.Count<NetLoot>());
        h.Step(170f, 0.5f);
        Assert.Equal(1, h.Count<NetLoot>());
        h.Step(11f, 0.5f);
        Assert.Equal(0, h.Count<NetLoot>());
        Assert.Single(h.Me.Account.items);
    }
}
