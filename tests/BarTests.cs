using UnityEngine;
using Xunit;

public class BarTests
{
    // Job 7: enter the bar through the house door, talk to the bartender, read the dialog, see the
    // shop, leave the bar in front of the door.
    [Fact]
    public void BarDialogAndShop()
    {
        using var h = new Harness().Host();
        h.Run("stick 0 1", "wait 0.45", "stick 0 0");
        h.Run("click Betreten", "wait 1");
        Assert.True(h.Pos.x > 500f);
        h.Walk(0, 1, 1.5f);
        h.Run("click Ansprechen", "wait 0.3", "click Bubble");
        Assert.Contains("Willkommen in der Testbar!", h.Screen());
        h.Run("click Bubble", "wait 1");
        string shop = h.Screen();
        Assert.Contains("TESTBAR", shop);
        Assert.Contains("Das Regal ist noch leer.", shop);
        h.Run("click Close");
        h.Walk(0, -1, 1.5f);
        h.Run("click Verlassen", "wait 1");
        // Back in front of the bar house, whose door is at (0, 1).
        Assert.True(Vector2.Distance(h.Game.PlayerFeet, new Vector2(0f, 1f)) < 1f);
    }
}
