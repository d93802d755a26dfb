using System.Linq;
using UnityEngine;
using Xunit;
public class Scratch
{
    [Fact]
    public void Fight()
    {
        using var h = new Harness().Host();
        h.Walk(0, -1, 20f);
        h.Run("wait 6");
        var sb = new System.Text.StringBuilder();
        for (int i = 0; i < 6; i++)
        {
            var mobs = Object.FindObjectsByType<Mob>(FindObjectsSortMode.None);
            if (mobs.Length == 0) { h.Run("wait 3"); continue; }
            Vector2 me = h.Game.PlayerFeet;
            var m = mobs.OrderBy(x => ((Vector2)x.transform.position - me).sqrMagnitude).First();
            Vector2 d = (Vector2)m.transform.position - me;
            float dist = d.magnitude;
            d = d.normalized;
            h.Run($"stick {d.x.ToString(System.Globalization.CultureInfo.InvariantCulture)} {d.y.ToString(System.Globalization.CultureInfo.InvariantCulture)}", "wait " + ((dist - 1f) / 4f).ToString(System.Globalization.CultureInfo.InvariantCulture), "stick 0 0", "wait 8");
            sb.AppendLine(h.Screen());
        }
        System.IO.File.WriteAllText("/tmp/f.txt", sb + h.Log);
    }
}
