using System.Linq;
using UnityEngine;
using Xunit;

public class WorldTests
{
    // Job 6: the joystick walks, the camera follows and zooms, the city stands, the zone banner
    // greets the first ring. Job 16: the radar counts the monsters that come.
    [Fact]
    public void WalkOutOfTheCity()
    {
        using var h = new Harness().Host();
        string city = h.Screen();
        Assert.Contains("[Welt] Bar bei", city);
        Assert.Contains("Keine Monster", city);
        Vector2 start = h.Pos;
        Camera cam = Camera.main;
        float zoom = cam.orthographicSize;
        h.Run("click ZoomIn", "wait 1");
        Assert.True(cam.orthographicSize < zoom * 0.85f);
        h.Walk(0, -1, 17f);
        Assert.InRange(start.y - h.Pos.y, 65f, 71f);
        Assert.True(Mathf.Abs(h.Pos.y - cam.transform.position.y) < 0.5f);
        Assert.Contains("Grüne Wiesen / Lv. 1 – 5", h.Screen());
        h.Run("wait 8");
        Assert.True(h.Count<Mob>() >= 2);
        Assert.Matches(@"\[UI\] \d+ Monster", h.Screen());
    }
}
