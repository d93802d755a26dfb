// Die Bar: ein Innenraum aus Ausschnitten des Bildes "bar" (16 Pixel je Einheit).
// Boden 10x10 Felder, umgeben von Wänden; der Ausgang liegt unten in der Mitte.
using System.Collections.Generic;
using UnityEngine;

public static class BarRoom
{
    const int WallOrder = 5, WallDecoOrder = 6;

    /// <summary>
    /// Names and Rects are parallel: entry i uses Rects[i*4 .. i*4+3], so adding or reordering one
    /// requires the same change in the other.
    /// </summary>
    static readonly string[] Names = { "barrel", "clock", "counter_left", "counter_mid", "counter_right", "crate", "dartboard", "door_gap", "floor_a", "floor_b", "jukebox", "mat", "plant", "rug", "shelf", "sign_bar", "stool", "table_a", "table_b", "wall_back", "wall_bottom", "wall_side_l", "wall_side_r", "wall_window" };
    // x, y, Breite, Höhe in Pixeln des Bildes
    static readonly int[] Rects = { 50,49,16,20,  33,76,16,16,  67,49,16,20,  84,49,16,20,  101,49,16,20,  169,76,16,15,
        50,76,16,16,  118,49,32,16,  67,76,16,16,  84,76,16,16,  132,0,24,30,  151,49,32,16,  33,49,16,22,
        34,0,64,32,  99,0,32,32,  0,76,32,16,  101,76,16,16,  157,0,32,26,  0,49,32,26,  0,0,16,48,  118,76,16,16,  135,76,16,16,  152,76,16,16,
        17,0,16,48 };

    public static readonly Vector2 SpawnFeet = new Vector2(6f, 1.6f);   // Fußpunkt beim Betreten
    public static readonly Vector2 ExitPoint = new Vector2(6f, 1.3f);   // Punkt am Ausgang

    static Dictionary<string, Sprite> sprites;
    static Transform root;

    // Lädt das Bild und baut die Bar um origin herum
    public static bool Build(Vector2 origin)
    {
        var tex = Resources.Load<Texture2D>("bar");
        if (tex == null)
        {
            Debug.LogError("Bar: Das Bild 'bar' fehlt. Lege bar.png in den Ordner Assets/Resources.");
            return false;
        }
        tex.filterMode = FilterMode.Point;
        sprites = new Dictionary<string, Sprite>();
        for (int i = 0; i < Names.Length; i++)
        {
            int x = Rects[i * 4], y = Rects[i * 4 + 1], w = Rects[i * 4 + 2], h = Rects[i * 4 + 3];
            // Rects are measured from the image's top edge; Unity's origin is bottom-left, hence
            // the flip. Example: y=49, h=20 on a 96-pixel-high image gives 27.
            var rect = new Rect(x, tex.height - y - h, w, h);
            // Pivot at bottom centre, so every Put coordinate is the piece's foot point; 16 pixels
            // per unit makes a 16-pixel piece one tile wide.
            sprites[Names[i]] = Sprite.Create(tex, rect, new Vector2(0.5f, 0f), 16f);   // Fußpunkt Mitte unten
        }
        root = new GameObject("Bar").transform;
        root.position = origin;

        // Boden (Schachbrett)
        for (int ty = 1; ty <= 10; ty++)
            for (int tx = 1; tx <= 10; tx++)
                Put((tx + ty) % 2 == 0 ? "floor_a" : "floor_b", tx + 0.5f, ty, 0);

        // Hinterwand: 12 Stücke, zwei davon mit Fenster
        for (int i = 0; i < 12; i++)
        {
            string nm;
            switch (i)
            {
                case 2: case 9: nm = "wall_window"; break;
                default: nm = "wall_back"; break;
            }
            Put(nm, i + 0.5f, 11f, WallOrder);
        }
        // Seitenwände
        for (int row = 1; row <= 10; row++)
        {
            Put("wall_side_l", 0.5f, row, WallOrder);
            Put("wall_side_r", 11.5f, row, WallOrder);
        }
        // Front: Leisten links und rechts, in der Mitte der Ausgang
        for (int col = 0; col < 12; col++)
        {
            // Columns 5 and 6 stay open for the 2-unit-wide exit, filled only visually by door_gap
            // at x=6.
            if (col == 5 || col == 6) continue;
            Put("wall_bottom", col + 0.5f, 0f, WallOrder);
        }
        Put("door_gap", 6f, 0f, WallOrder);

        // Teppich und Matte am Ausgang
        Put("rug", 6f, 2.6f, 1);
        Put("mat", 6f, 1.05f, 1);

        // Kleinkram an der Hinterwand
        Put("sign_bar", 6f, 13f, WallDecoOrder);
        Put("dartboard", 1.5f, 12.3f, WallDecoOrder);
        Put("clock", 10.5f, 12.3f, WallDecoOrder);

        // Einrichtung, nach Fußpunkt tiefensortiert
        PutSorted("shelf", 4f, 11f); PutSorted("shelf", 6f, 11f); PutSorted("shelf", 8f, 11f);
        PutSorted("counter_left", 3.5f, 8f); PutSorted("counter_mid", 4.5f, 8f); PutSorted("counter_mid", 5.5f, 8f);
        PutSorted("counter_mid", 6.5f, 8f); PutSorted("counter_mid", 7.5f, 8f); PutSorted("counter_right", 8.5f, 8f);
        // Hocker vor der Theke
        PutSorted("stool", 4f, 6.95f); PutSorted("stool", 5.5f, 6.95f); PutSorted("stool", 7f, 6.95f); PutSorted("stool", 8.5f, 6.95f);
        PutSorted("table_a", 3f, 3.8f);
        PutSorted("table_b", 9f, 3.8f);
        PutSorted("stool", 1.7f, 3.6f); PutSorted("stool", 4.4f, 3.6f); PutSorted("stool", 7.6f, 3.6f); PutSorted("stool", 10.3f, 3.6f);
        PutSorted("jukebox", 10.2f, 6.3f);
        PutSorted("barrel", 1.6f, 10f);
        PutSorted("plant", 10.4f, 10f);
        PutSorted("crate", 1.6f, 1.4f);
        PutSorted("plant", 10.4f, 1.4f);

        // Kollision
        Box(0.5f, 7f, 1f, 14f);                      // linke Wand
        Box(11.5f, 7f, 1f, 14f);                     // rechte Wand
        Box(6f, 12.5f, 12f, 3f);                     // Hinterwand
        Box(2.5f, 0.5f, 5f, 1f);                     // Front links des Ausgangs
        Box(9.5f, 0.5f, 5f, 1f);                     // Front rechts des Ausgangs
        // The box below the exit still blocks walking further south, so leaving the room must be
        // handled by something other than walking through.
        Box(6f, -0.5f, 2f, 1f);                      // Unterkante des Ausgangs
        // The counter spans x 3..9, matching the counter pieces from 3.5 to 8.5 one unit wide
        // each.
        Box(6f, 8.55f, 6f, 1.1f);                    // Theke
        Box(4f, 7.2f, 0.6f, 0.35f);                  // Hocker vor der Theke
        Box(5.5f, 7.2f, 0.6f, 0.35f);
        Box(7f, 7.2f, 0.6f, 0.35f);
        Box(8.5f, 7.2f, 0.6f, 0.35f);
        Box(1.7f, 3.85f, 0.6f, 0.35f);               // Hocker an den Tischen
        Box(4.4f, 3.85f, 0.6f, 0.35f);
        Box(7.6f, 3.85f, 0.6f, 0.35f);
        Box(10.3f, 3.85f, 0.6f, 0.35f);
        Box(3f, 4.5f, 1.8f, 0.9f);                   // Tisch links
        Box(9f, 4.5f, 1.8f, 0.9f);                   // Tisch rechts
        Box(10.2f, 6.7f, 1.3f, 0.8f);                // Musikautomat
        Box(1.6f, 10.35f, 0.8f, 0.6f);               // Fass
        Box(10.4f, 10.3f, 0.6f, 0.5f);               // Pflanze
        Box(1.6f, 1.8f, 0.9f, 0.7f);                 // Kiste
        Box(10.4f, 1.7f, 0.6f, 0.5f);                // Pflanze
        return true;
    }

    static void Put(string name, float x, float y, int order)
    {
        var sr = new GameObject(name).AddComponent<SpriteRenderer>();
        sr.sprite = sprites[name];
        sr.transform.SetParent(root, false);
        sr.transform.localPosition = new Vector3(x, y, 0f);
        sr.sortingOrder = order;
    }

    // tiefensortiert, siehe MapObjects.SortOrderFor (Wurzel-y = Boden-y)
    static void PutSorted(string name, float x, float y) { Put(name, x, y, MapObjects.SortOrderFor(root.position.y + y)); }

    /// <summary>
    /// Colliders sit on separate children without sprites, so their sizes are tuned by hand to the
    /// art and do not follow sprite bounds.
    /// </summary>
    static void Box(float x, float y, float w, float h)
    {
        var go = new GameObject("Collider");
        go.transform.SetParent(root, false);
        go.transform.localPosition = new Vector3(x, y, 0f);
        var col = go.AddComponent<BoxCollider2D>();
        col.size = new Vector2(w, h);
    }
}
