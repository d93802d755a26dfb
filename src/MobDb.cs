using UnityEngine;

[System.Serializable]
public class MobDef
{
    public string id, name;
    public float scale;          // Bildgrösse dieser Art, 0 = normal
    public float health;         // Trefferpunkte
    public float healthPerLevel;
    public float damage;         // Schaden pro Treffer
    public float damagePerLevel;
    public float armor;          // Rüstung
    public float armorPerLevel;
    public float speed;          // Laufgeschwindigkeit
    public float aggroRange;     // Sichtweite, in der ein Mob einen Spieler angreift
    public float attackRange;
    public float attackCooldown; // Sekunden zwischen zwei Schlägen
    public float xp;             // Erfahrung beim Besiegen
    public float xpPerLevel;     // Zuwachs der Erfahrung je eine Stufe mehr
}

[System.Serializable]
public class MobDefList { public MobDef[] mobs; }

// Die Monsterarten aus "mobs.json" in Assets/Resources.
public static class MobDb
{
    // Werte wachsen linear mit der Stufe
    public static float Scale(float basis, float perLevel, int level)
    {
        // Level 1 gives the base value; example 100 base, 0.2 per level, level 6 gives
        // 100*(1+0.2*5) = 200.
        return basis * (1f + perLevel * (level - 1));
    }

    /// <summary>
    /// Loads and parses the file again on every call; a missing file gives an empty array, not
    /// null.
    /// </summary>
    public static MobDef[] All()
    {
        TextAsset asset = Resources.Load<TextAsset>("mobs");
        if (asset == null)
        {
            Debug.LogError("mobs.json fehlt in Assets/Resources!");
            return new MobDef[0];
        }
        return JsonUtility.FromJson<MobDefList>(asset.text).mobs;
    }

    public static MobDef Get(string id)
    {
        // Linear search; returns null for an unknown id, which callers must handle.
        foreach (var m in All()) if (m.id == id) return m;
        return null;
    }
}
