// Der Barkeeper: weisses Hemd, dunkle Weste, roter Kragen, goldener Knopf, weisse Schürze,
// kurzes dunkles Haar, Schnurrbart. Pixelart wie CharacterArt: 16x16.
using UnityEngine;

public static class Bartender
{
    static readonly Color32 Outline = new Color32(0x26,0x22,0x34,0xff);
    static readonly Color32 Skin = new Color32(0xF0,0xC8,0xA0,0xff);
    static readonly Color32 SkinSh = new Color32(0xD6,0xA6,0x80,0xff);
    static readonly Color32 Hair = new Color32(0x26,0x20,0x2C,0xff);
    static readonly Color32 HairLt = new Color32(0x60,0x58,0x74,0xff);
    static readonly Color32 Shirt = new Color32(0xF0,0xF0,0xF6,0xff);
    static readonly Color32 Vest = new Color32(0x3A,0x30,0x46,0xff);
    static readonly Color32 Red = new Color32(0xC8,0x28,0x34,0xff);
    static readonly Color32 Belt = new Color32(0x32,0x28,0x28,0xff);
    static readonly Color32 Apron = new Color32(0xEC,0xEC,0xF4,0xff);
    static readonly Color32 ApronSh = new Color32(0xCE,0xCE,0xDE,0xff);
    static readonly Color32 Pants = new Color32(0x28,0x26,0x34,0xff);
    static readonly Color32 Boots = new Color32(0x1E,0x1A,0x24,0xff);
    static readonly Color32 Eye = new Color32(0x1E,0x18,0x28,0xff);
    static readonly Color32 Must = new Color32(0x46,0x2C,0x20,0xff);
    static readonly Color32 Glass = new Color32(0xC4,0xE4,0xF6,0xff);
    static readonly Color32 GlassLt = new Color32(0xFF,0xFF,0xFF,0xff);
    static readonly Color32 Gold = new Color32(0xE6,0xBE,0x46,0xff);
    static readonly Color32 Shadow = new Color32(0,0,0,70);
    const int CS = 16;
    const float FeetOffset = 0.49f;

    /// <summary>
    /// Null until Create first runs; each later Create replaces this shared array.
    /// </summary>
    public static Sprite[] Frames;    // [0] = Ruhe, [1] = Glas angehoben

    public static SpriteRenderer Create(Vector2 feetPos)
    {
        // Both frames are drawn anew on every call, so each Create builds two new textures.
        Frames = new[] { Draw(0), Draw(1) };
        var sr = new GameObject("Barkeeper").AddComponent<SpriteRenderer>();
        sr.sprite = Frames[0];
        // The sprite is 16 px at 16 per unit and is scaled by 1.2, so it is 1.2 units tall. With
        // its pivot centred 0.49 above feetPos, its bottom edge sits 0.11 below the feet, where
        // the shadow rows lie.
        sr.transform.position = new Vector3(feetPos.x, feetPos.y + FeetOffset, 0f);
        sr.transform.localScale = Vector3.one * 1.2f;   // etwas grösser als die Gäste
        // Sorting uses the feet's world y, so feetPos must be given in world space to order
        // correctly against furniture placed through MapObjects.SortOrderFor.
        sr.sortingOrder = MapObjects.SortOrderFor(feetPos.y);
        var col = sr.gameObject.AddComponent<BoxCollider2D>();
        col.size = new Vector2(0.4f, 0.22f);
        // The local size and offset scale with the 1.2 factor. This gives a 0.48 by 0.264 box
        // centred 0.13 above the feet.
        col.offset = new Vector2(0f, -0.3f);
        return sr;
    }

    static Sprite Draw(int frame)   // 0 = Ruhe, 1 = rechter Arm mit Glas angehoben
    {
        // chr holds only the figure, with row 0 at the top. Later R calls overwrite earlier ones,
        // so the head and the glass are drawn after the parts they overlap.
        var chr = new Color32[CS * CS];
        // Fills a w by s rectangle starting at (x, y) and drops any pixels that fall outside the
        // 16x16 grid.
        void R(int x, int y, int w, int s, Color32 t)
        {
            for (int yy = y; yy < y + s; yy++)
                for (int xx = x; xx < x + w; xx++)
                    if (xx >= 0 && xx < CS && yy >= 0 && yy < CS) chr[yy * CS + xx] = t;
        }
        bool Solid(int x, int y) { return x >= 0 && x < CS && y >= 0 && y < CS && chr[y * CS + x].a > 0; }

        // Beine + Schuhe
        int[] legs = { 5, 9 };
        for (int i = 0; i < 2; i++) { R(legs[i], 12, 2, 2, Pants); R(legs[i], 14, 2, 1, Boots); }
        // In frame 1 the right sleeve, hand and glass all move up one row together.
        int rh = frame == 1 ? -1 : 0;   // rechter Arm hoch
        // Arme + weisse Hemdsärmel
        R(3, 8, 2, 3, Shirt); R(3, 11, 2, 1, Skin);              // linke Hand
        R(11, 8 + rh, 2, 3, Shirt); R(11, 11 + rh, 2, 1, Skin);  // rechte Hand
        R(13, 9 + rh, 2, 3, Glass); R(13, 9 + rh, 1, 1, GlassLt); // Glas in der Hand
        // Oberkörper: Weste, Hemdbrust in der Mitte
        R(5, 8, 6, 3, Vest);
        R(7, 8, 2, 3, Shirt);                                    // Hemdbrust
        R(6, 8, 4, 1, Red);                                      // Kragen
        R(8, 10, 1, 1, Gold);                                    // Knopf
        // Hüfte: Gürtel, weisse Schürze
        R(5, 11, 6, 1, Belt);
        // The apron covers x 5 to 10 in rows 12 and 13 and hides the trousers drawn there earlier,
        // so only the boots in row 14 show below it.
        R(5, 12, 6, 2, Apron);
        R(5, 13, 6, 1, ApronSh);
        // Kopf (Augen geradeaus, kurzes Haar)
        R(4, 1, 8, 7, Skin);
        R(4, 1, 8, 2, Hair);
        R(4, 3, 1, 2, Hair);
        R(11, 3, 1, 2, Hair);
        R(6, 1, 4, 1, HairLt);
        R(6, 4, 1, 1, Hair);
        R(9, 4, 1, 1, Hair);
        R(6, 5, 1, 1, Eye);
        R(9, 5, 1, 1, Eye);
        R(5, 6, 6, 1, Must);
        R(5, 7, 6, 1, SkinSh);

        // Schatten am Boden
        var buf = new Color32[CS * CS];
        // Indices 224 and 240 are the starts of rows 14 and 15, which gives an 8-pixel band and a
        // 10-pixel band of shadow under the feet.
        for (int x = 4; x < 12; x++) buf[224 + x] = Shadow;
        for (int x = 3; x < 13; x++) buf[240 + x] = Shadow;
        // Umriss
        for (int y = 0; y < CS; y++)
            for (int x = 0; x < CS; x++)
                if (chr[y * CS + x].a == 0 && (Solid(x-1,y) || Solid(x+1,y) || Solid(x,y-1) || Solid(x,y+1)))
                    buf[y * CS + x] = Outline;
        // Outline pixels go only where chr is transparent but touches an opaque neighbour, and
        // there they overwrite the shadow; copying chr last keeps the figure on top.
        for (int i = 0; i < CS * CS; i++) if (chr[i].a > 0) buf[i] = chr[i];

        var tex = new Texture2D(CS, CS, TextureFormat.RGBA32, false);
        tex.filterMode = FilterMode.Point;
        tex.wrapMode = TextureWrapMode.Clamp;
        // Rows are written flipped (CS - 1 - y) because Texture2D counts rows from the bottom.
        for (int y = 0; y < CS; y++)
            for (int x = 0; x < CS; x++)
                tex.SetPixel(x, CS - 1 - y, buf[y * CS + x]);
        tex.Apply();
        // With the pivot at the centre and 16 pixels per unit, the sprite is one world unit square
        // before scaling.
        return Sprite.Create(tex, new Rect(0, 0, 16, 16), new Vector2(0.5f, 0.5f), 16f);
    }
}
