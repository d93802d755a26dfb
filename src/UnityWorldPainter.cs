/*
 * Serializable data shapes for world.json, read with JsonUtility, plus shared helpers for depth
 * sorting, item sprites, stat text and inventory slots. CitySpriteDef rectangles are in pixels of
 * the source image, while CityColDef boxes are in world units relative to an object's foot point.
 * WorldData keeps objects as parallel lists indexed by object number. ItemArt cuts 16-pixel cells
 * from per-item sheets and caches them by key, and InvSlot uses them to refresh its icon and
 * label.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Resources;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;

using Unity.Collections;
using UnityEngine.SceneManagement;


[Serializable]
public class CityColDef
{
    public float x;
    public float y;
    public float w;
    public float h;
}

[Serializable]
public class CitySpriteDef
{
    public string name;
    public int x;
    public int y;
    public int w;
    public int h;
    public List<CityColDef> cols;
}

[Serializable]
public class WorldSpecial
{
    public int i;
    public string label;
    public bool bar;
}

[Serializable]
public class WorldRing
{
    public string name;
    public int lvMin;
    public int lvMax;
    public string mob;
    public int perChunk;
}

[Serializable]
public class WorldData
{
    public float originX;
    public float originY;
    public float ppu;
    public float spawnX;
    public float spawnY;
    public float centerX;
    public float centerY;
    public float boundaryR;
    public float r2;
    public float r3;
    public int size;
    public int chunk;
    public int chunks;
    public List<string> baked;
    public List<CitySpriteDef> sprites;
    /// <summary>
    /// objS, objX and objY are parallel: entry i describes object i, and objS indexes sprites.
    /// </summary>
    public List<int> objS;
    public List<float> objX;
    public List<float> objY;
    public List<int> objF;
    public List<WorldSpecial> special;
    public List<WorldRing> rings;
}

public static class WorldSort
{
    public static int SortOrderFor(float y)
    {
        // 16 steps per unit, with lower y drawn in front. For example, y = 2.5 gives -40 and y =
        // -1 gives 16; results are clamped to ±30000.
        return UnityEngine.Mathf.Clamp(-UnityEngine.Mathf.RoundToInt(y * 16f), -30000, 30000);
    }
}

// ---------- Items ----------

public static class ItemArt
{
    static readonly System.Collections.Generic.Dictionary<string, Sprite> sprites = new System.Collections.Generic.Dictionary<string, Sprite>();
    static Sprite Get(string key, string file, Rect rect)
    {
        // A cached sprite that was destroyed compares equal to null and is rebuilt.
        if (sprites.TryGetValue(key, out Sprite s) && s != null) return s;
        Texture2D texture = Resources.Load<Texture2D>(file);
        if (texture == null) { Debug.LogError($"Textur '{file}' fehlt in Assets/Resources!"); return null; }
        texture.filterMode = FilterMode.Point;
        // The pivot is at the center and the scale is 16 pixels per unit, so one cell is one unit
        // wide.
        s = Sprite.Create(texture, rect, new Vector2(0.5f, 0.5f), 16f);
        sprites[key] = s;
        return s;
    }

    public static Sprite Icon(string id, Rarity rar)
    {
        // Icon sheets hold one 16-pixel cell per rarity in a row; for example, rarity 2 starts at
        // x = 32.
        return Get("i" + id + ((int)rar), "Items/" + id + "_icon", new Rect((int)rar * 16, 0, 16, 16));
    }

    public static Sprite Worn(string id, Rarity rar, int dir, int frame)
    {
        // Worn sheets hold 12 cells per rarity, 3 frames per direction; for example, rarity 1,
        // direction 2, frame 1 is column 12 + 6 + 1 = 19.
        int col = (int)rar * 12 + dir * 3 + frame;
        return Get("w" + id + col, "Items/" + id + "_worn", new Rect(col * 16, 0, 16, 16));
    }

}

public class StatLine
{
    public string label;
    public float value;
    public bool percent;
    public bool IsBonus;
    public string Text()
    {
        // For example, 12.345 with percent set gives "+12.3 % " followed by the label.
        string v = percent ? value.ToString("0.#") + " %" : value.ToString("0.#");
        return "+" + v + " " + label;
    }
}

public class Item
{
    public ItemKind kind;
    public string name;
    public Color color;
    public string id;
    public Rarity rarity;
    public int uid;
    public int seed;
    /// <summary>
    /// An item with an id uses its sheet art in a white tint; one without uses the fallback sprite
    /// tinted by color.
    /// </summary>
    public bool HasArt => !string.IsNullOrEmpty(id);
    public Color TintColor
    {
        get
        {
            return HasArt ? Color.white : color;
        }
    }
    public Sprite IconSprite(Sprite fallback)
    {
        if (!HasArt) return fallback;
        return ItemArt.Icon(id, rarity);
    }
    public Color RarityColor => ItemDb.RarityColors[(int)rarity];
    public List<StatLine> stats = new List<StatLine>();
}

public class InvSlot
{
    public Item item;
    public bool isEquip;
    public ItemKind accepts;
    public UnityEngine.UI.Image icon; public UnityEngine.UI.Text label;
    public string hint = "";
    Sprite baseSprite;

    /// <summary>
    /// Bag slots take anything and equipment slots only their accepted kind; an empty item always
    /// fits.
    /// </summary>
    public bool CanHold(Item i) => i == null || !isEquip || i.kind == accepts;
    public void Refresh()
    {
        // The editor-assigned sprite is remembered on the first refresh and then serves as the
        // fallback for items without art.
        if (baseSprite == null)
        {
            baseSprite = icon.sprite;
        }

        bool i = item != null;
        icon.enabled = i;
        if (i)
        {
            icon.sprite = item.IconSprite(baseSprite);
            ((UnityEngine.UI.Graphic)icon).color = item.TintColor;
        }

        label.text = i ? item.name : hint;
        // The label uses the rarity color for items with art, white for other items, and
        // half-transparent white for an empty slot's hint.
        Color c = i ? item.HasArt ? item.RarityColor : UnityEngine.Color.white : new UnityEngine.Color(1f, 1f, 1f, 0.55f);
        ((UnityEngine.UI.Graphic)label).color = c; label.alignment = i ? UnityEngine.TextAnchor.LowerCenter : UnityEngine.TextAnchor.MiddleCenter;
    }
}
