// Gemeinsame Figurengrafik fuer Spieler und Mobs: kleiner Held mit Bart, 16x16 Pixel,
// je Richtung 3 Gehphasen: schreitet aus, steht, schreitet auf der anderen Seite aus.
// Richtungen: vorn (zur Kamera hin), hinten, links, rechts (rechts = links gespiegelt).
using UnityEngine;

public static class CharacterArt
{
    static readonly Color32 Outline = new Color32(0x26,0x22,0x34,0xff);
    static readonly Color32 Skin = new Color32(0xF0,0xC8,0xA0,0xff);
    static readonly Color32 SkinSh = new Color32(0xD6,0xA6,0x80,0xff);
    static readonly Color32 Hair = new Color32(0x6E,0x42,0x1E,0xff);
    static readonly Color32 HairLt = new Color32(0x96,0x62,0x30,0xff);
    static readonly Color32 Tunic = new Color32(0x2F,0x5F,0xD0,0xff);
    static readonly Color32 TunicLt = new Color32(0x54,0x86,0xF0,0xff);
    static readonly Color32 TunicDk = new Color32(0x22,0x42,0xA0,0xff);
    static readonly Color32 Belt = new Color32(0x5A,0x38,0x1C,0xff);
    static readonly Color32 Buckle = new Color32(0xEC,0xC4,0x40,0xff);
    static readonly Color32 Pants = new Color32(0x3A,0x3F,0x66,0xff);
    static readonly Color32 Boots = new Color32(0x4A,0x2E,0x1A,0xff);
    static readonly Color32 Eye = new Color32(0x1E,0x18,0x28,0xff);
    static readonly Color32 Shadow = new Color32(0,0,0,70);
    const int CS = 16;

    // Rueckgabe: [Richtung 0 vorn/1 hinten/2 links/3 rechts][Gehphase 0..2]
    public static Sprite[][] Build()
    {
        var s = new Sprite[4][];
        for (int d = 0; d < 4; d++)
        {
            s[d] = new Sprite[3];
            for (int f = 0; f < 3; f++) s[d][f] = Draw(d, f);
        }
        return s;
    }

    static Sprite Draw(int direction, int frame)
    {
        // direction: 0 = vorn, 1 = hinten, 2 = links, 3 = rechts
        // frame 0 = Ruhepose, frame 1/2 = die beiden Schrittphasen (gegengleich)
        var chr = new Color32[CS * CS];
        void R(int x, int y, int w, int s, Color32 t)
        {
            for (int yy = y; yy < y + s; yy++)
                for (int xx = x; xx < x + w; xx++)
                    if (xx >= 0 && xx < CS && yy >= 0 && yy < CS)
                        chr[yy * CS + xx] = t;
        }
        bool Solid(int x, int y) { return x >= 0 && x < CS && y >= 0 && y < CS && chr[y * CS + x].a > 0; }

        bool mirror = (direction == 3);    // Rechts = Links gespiegelt
        // Right-facing frames are drawn as left-facing and flipped at texture upload, so both
        // sides always match.
        int dir = (direction == 3) ? 2 : direction;   // 3 zeichnen wir wie 2 und spiegeln hinterher

        if (dir == 0 || dir == 1)
        {
            // Vorn/Hinten: Standbild mit kleinem Beinversatz in den Gehphasen
            int[] legs = { 5, 9 };
            for (int leg = 0; leg < 2; leg++)
            {
                // In the front/back views the stepping leg is one row shorter, lifting its boot by
                // one pixel.
                bool forward = (frame == 1 && leg == 0) || (frame == 2 && leg == 1);
                if (forward) { R(legs[leg], 12, 2, 1, Pants); R(legs[leg], 13, 2, 1, Boots); }
                else         { R(legs[leg], 12, 2, 2, Pants); R(legs[leg], 14, 2, 1, Boots); }
            }
            int[] arms = { 3, 11 };
            for (int arm = 0; arm < 2; arm++)
            {
                int v = 0;
                // Arms swing against the legs: the side whose leg steps forward swings its arm
                // down by one pixel.
                if (frame == 1) v = (arm == 0) ? 1 : -1;       // linker Arm vor, rechter zurueck (gegengleich)
                else if (frame == 2) v = (arm == 0) ? -1 : 1;
                R(arms[arm], 8 + v, 2, 3, TunicDk);
                R(arms[arm], 11 + v, 2, 1, Skin);
            }
            R(5, 8, 6, 3, Tunic);
            if (dir == 0) R(6, 8, 4, 1, TunicLt);              // Kragen
            R(5, 11, 6, 1, Belt);
            if (dir == 0) R(7, 11, 2, 1, Buckle);
            if (dir == 0)
            {
                // vorn: Gesicht, Haare, Bart, Augen
                R(4, 1, 8, 7, Skin); R(4, 1, 8, 3, Hair);
                R(4, 4, 8, 1, Hair);
                R(4, 5, 1, 2, Hair); R(11, 5, 1, 2, Hair);
                R(6, 2, 3, 1, HairLt);
                R(6, 5, 1, 2, Eye); R(9, 5, 1, 2, Eye);
                R(5, 7, 6, 1, SkinSh);
            }
            else
            {
                // hinten: Hinterkopf mit Haaren, Nacken
                R(4, 1, 8, 7, Hair);
                R(6, 2, 4, 1, HairLt);
                R(5, 7, 6, 1, SkinSh);
            }
        }
        else
        {
            // Seite (links): ein Bein vorn / beide gleich / das andere Bein vorn
            int[] legBase = { 6, 8 };
            int[] legV = new int[2]; bool[] span = new bool[2];
            // Frames 1 and 2 swap the horizontal offset and which leg is raised; frame 0 uses the
            // default zeros and false, so both legs stand level at x 6 and 8.
            if (frame == 1) { legV = new[] { -1, 1 }; span = new[] { true, false }; }
            else if (frame == 2) { legV = new[] { 1, -1 }; span = new[] { false, true }; }
            for (int leg = 0; leg < 2; leg++)
            {
                int x = legBase[leg] + legV[leg];
                if (span[leg])   // angehobenes Bein: kuerzer, Fuss eine Reihe hoeher
                {
                    R(x, 12, 2, 1, Pants);
                    // Boots are one pixel wider than the leg and extend toward the front (left),
                    // forming the toe in profile.
                    R(x - 1, 13, 3, 1, Boots);
                }
                else
                {
                    R(x, 12, 2, 2, Pants);
                    R(x - 1, 14, 3, 1, Boots);
                }
            }
            R(5, 8, 6, 3, Tunic);
            R(5, 11, 6, 1, Belt);
            // In profile the single visible arm swings -1, 0 or +1 pixel with the frame, against
            // the leg pattern.
            int arm = (frame == 1 ? -1 : (frame == 0 ? 0 : 1));
            R(7 + arm, 8, 2, 3, TunicDk);
            R(7 + arm, 11, 2, 1, Skin);
            // Profil nach links: Gesicht vorn, Haare zum Nacken hin
            R(4, 1, 8, 7, Skin);
            R(4, 1, 8, 3, Hair);
            R(8, 4, 4, 3, Hair);
            R(4, 4, 1, 1, Hair);
            R(6, 2, 3, 1, HairLt);
            R(5, 5, 1, 2, Eye);
            R(8, 5, 1, 2, SkinSh);
            R(5, 7, 6, 1, SkinSh);
        }

        // Schatten unter den Fuessen
        var buf = new Color32[CS * CS];
        // Same two shadow rows as the bartender; the index is row*16 + x.
        for (int x = 4; x < 12; x++) buf[224 + x] = Shadow;
        for (int x = 3; x < 13; x++) buf[240 + x] = Shadow;
        // Umriss um den Koerper
        for (int y = 0; y < CS; y++)
            for (int x = 0; x < CS; x++)
                if (chr[y * CS + x].a == 0 && (Solid(x-1,y) || Solid(x+1,y) || Solid(x,y-1) || Solid(x,y+1)))
                    buf[y * CS + x] = Outline;
        for (int i = 0; i < CS * CS; i++) if (chr[i].a > 0) buf[i] = chr[i];

        var tex = new Texture2D(CS, CS, TextureFormat.RGBA32, false);
        tex.filterMode = FilterMode.Point;
        tex.wrapMode = TextureWrapMode.Clamp;
        for (int y = 0; y < CS; y++)
            for (int x = 0; x < CS; x++)
            {
                // The mirror happens at upload, so shadow and outline are flipped along with the
                // body; 15 - x stays inside 0..15.
                int sx = mirror ? (15 - x) : x;
                tex.SetPixel(x, CS - 1 - y, buf[y * CS + sx]);
            }
        tex.Apply();
        return Sprite.Create(tex, new Rect(0, 0, 16, 16), new Vector2(0.5f, 0.5f), 16f);
    }
}
