/*
 * Loads item definitions from a JSON text resource once, caches them in a list and an id lookup,
 * and rolls concrete items from them. Create scales a definition's values by the rarity multiplier
 * with random spread, then adds one random bonus line per rarity step. The seeded overload makes
 * rolls repeatable without disturbing the global random sequence.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Alle Item-Definitionen aus Assets/Resources/items.json.
/// </summary>
public static class ItemDb
{
    /// <summary>Jedes Item darf mehrere Zeilen haben; Seltenheit = Anzahl extra Bonus-Zeilen.</summary>
    public static readonly string[] RarityNames = { "Gewöhnlich", "Selten", "Episch", "Legendär", "Mythisch" };
    /// <summary>
    /// Indexed by the rarity's integer value, like RarityNames and Mult, so all three arrays must
    /// keep five entries in the same order.
    /// </summary>
    public static readonly Color[] RarityColors =
    {
        new Color(0.72f, 0.72f, 0.76f),
        new Color(0.30f, 0.58f, 1.00f),
        new Color(0.70f, 0.38f, 0.95f),
        new Color(1.00f, 0.80f, 0.22f),
        new Color(1.00f, 0.35f, 1.00f)
    };
    /// <summary>
    /// Scales every rolled value; index 2 (Episch in RarityNames) multiplies by 1.6.
    /// </summary>
    public static readonly float[] Mult = { 1f, 1.25f, 1.6f, 2.1f, 2.8f };

    [Serializable] public class Def
    {
        public string id, name, kind, mainLabel;
        public float mainBase;
        public string extraLabel; public float extraBase; public bool extraPercent;
    }

    [Serializable] class DefList
    {
        public Def[] items;
    }

    static List<Def> all;
    static Dictionary<string, Def> byId;

    public static List<Def> All
    {
        get
        {
            // Loads on first access or after Reload; a missing resource leaves both caches empty,
            // so Get then returns null for every id.
            if (all == null)
            {
                all = new List<Def>(); byId = new Dictionary<string, Def>();
                var ta = Resources.Load<TextAsset>("items");
                if (ta == null) { Debug.LogError("items.json fehlt in Assets/Resources!"); return all; }
                // A duplicate id appears twice in the list, while the lookup keeps the later
                // definition.
                foreach (var d in JsonUtility.FromJson<DefList>(ta.text).items) { all.Add(d); byId[d.id] = d; }
            }
            return all;
        }
    }
    /// <summary>
    /// Clearing only the list is enough, since the next All access rebuilds the lookup too.
    /// </summary>
    public static void Reload() { all = null; }
    public static Def Get(string id) { var _ = All; return byId.TryGetValue(id, out Def d) ? d : null; }
    /// <summary>
    /// Unparseable kinds become Material, so such items draw from the armor bonus pool in Create.
    /// </summary>
    public static ItemKind KindOf(string s) => Enum.TryParse<ItemKind>(s, out var k) ? k : ItemKind.Material;

    // Zufalls-Bonus-Zeilen je Waffe bzw. Ruestung (Label, Wert, %).
    static readonly (string, float, bool)[] WeaponBonus =
    { ("Krit-Chance", 2f, true), ("Krit-Schaden", 6f, true), ("Angriffstempo", 3f, true), ("Lebensraub", 1f, true), ("Schaden", 1.5f, false) };
    static readonly (string, float, bool)[] ArmorBonus =
    { ("Leben", 6f, false), ("Regeneration", 0.3f, false), ("Bewegung", 1.5f, true), ("Ausweichen", 1.5f, true), ("Dornen", 1f, false) };

    public static Item Create(string id, Rarity rarity)
    {
        var d = Get(id);
        if (d == null) { Debug.LogError("Unbekannte Item-ID: " + id); return null; }
        var kind = KindOf(d.kind);
        int r = (int)rarity; float m = Mult[r];
        var item = new Item { name = d.name, kind = kind, id = d.id, rarity = rarity, color = RarityColors[r] };
        // Example: mainBase 10 at multiplier 1.6 with spread 0.92–1.08 gives 14.72 to 17.28,
        // rounded to 15–17; the floor of 1 keeps small bases from rolling zero.
        item.stats.Add(new StatLine { label = d.mainLabel, value = Mathf.Max(1, Mathf.Round(d.mainBase * m * UnityEngine.Random.Range(0.92f, 1.08f))) });
        if (!string.IsNullOrEmpty(d.extraLabel))
            item.stats.Add(new StatLine { label = d.extraLabel, value = Round(d.extraBase * m, d.extraPercent), percent = d.extraPercent });

        // je Seltenheitsstufe eine Zufalls-Bonus-Zeile der Liste (ohne Duplikate der Hauptlabels)
        var pool = new List<(string, float, bool)>(kind == ItemKind.Waffe ? WeaponBonus : ArmorBonus);
        pool.RemoveAll(x => x.Item1 == d.mainLabel || x.Item1 == d.extraLabel);
        // The rarity index is the bonus count, capped by what the pool holds; each pick is
        // removed, so no bonus repeats.
        for (int i = 0; i < r && pool.Count > 0; i++)
        {
            int k = UnityEngine.Random.Range(0, pool.Count);
            var b = pool[k]; pool.RemoveAt(k);
            item.stats.Add(new StatLine
            {
                label = b.Item1, percent = b.Item3, IsBonus = true,
                value = Round(b.Item2 * m * UnityEngine.Random.Range(0.85f, 1.2f), b.Item3 || b.Item2 < 1f)
            });
        }
        return item;
    }

    /// <summary>Wie Create(), aber mit fixem Seed: gleicher Seed ergibt dieselben Werte.
    /// Der Zufallszustand wird danach wiederhergestellt.</summary>
    public static Item Create(string id, Rarity rarity, int seed)
    {
        // Restoring the saved state leaves callers' later random draws unaffected by this seeded
        // roll.
        var keep = UnityEngine.Random.state;
        UnityEngine.Random.InitState(seed);
        Item it = Create(id, rarity);
        UnityEngine.Random.state = keep;
        return it;
    }

    static float Round(float v, bool oneDecimal) =>
        oneDecimal ? Mathf.Round(v * 10f) / 10f : Mathf.Max(1, Mathf.Round(v));
}
