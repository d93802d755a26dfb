/*
 * Builds and runs the shared game world from the world.json resource. LoadWorld reads the data and
 * sorts object indices into chunks. BuildCity also creates sprites, colliders and signs for a
 * playing host or client, while BuildServerWorld skips the visuals. Whenever a server runs,
 * ServerWorldLoop ticks every half second: it keeps collider-only physics chunks and monster spawn
 * slots around each outdoor player and drops those that fall out of range. TrySpawnPack places
 * packs whose levels scale between a ring's bounds, and it uses those colliders to keep monsters
 * out of houses and trees. Two more coroutines keep the player's draw order and the chest button
 * in step with the game state.
 */
using System.Collections.Generic;
using System.Collections;
using System.Text;
using UnityEngine;

using System;
using UnityEngine.UI;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using Unity.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;

using UnityEngine.EventSystems;


public partial class GameBootstrap : MonoBehaviour
{
    int currentZone = -1;

    // ---------- Chunk-World ----------
    readonly Dictionary<int, WorldChunk> loadedChunks = new Dictionary<int, WorldChunk>();
    readonly List<SavedItem> pendingItemAdds = new List<SavedItem>();
    readonly List<System.Action> pendingChests = new List<System.Action>();
    readonly Dictionary<ulong, PlayerSave> pendingLogins = new Dictionary<ulong, PlayerSave>();
    readonly Dictionary<string, NetPlayer> onlineAccounts = new Dictionary<string, NetPlayer>();

    bool adminToInventory = true;

    /// <summary>
    /// BuildCity sets this to the sprite index of the object flagged bar; it stays -1 when
    /// world.json flags none.
    /// </summary>
    int barSpriteIndex = -1;

    /// <summary>
    /// Special entries from world.json, keyed by object index and rebuilt by BuildCity; a later
    /// entry with the same index replaces an earlier one.
    /// </summary>
    Dictionary<int, WorldSpecial> wSpecial = new Dictionary<int, WorldSpecial>();

    float targetZoom = 5f;
    string currentLine = "";
    Color glassTint = new Color(0.92f, 0.97f, 1f, 1f);
    Color symbolColor = new Color(1f, 1f, 1f, 0.95f);
    // HUD
    readonly List<InvSlot> bagSlots = new List<InvSlot>();
    readonly List<InvSlot> equipSlots = new List<InvSlot>();
    readonly SpriteRenderer[] equipLayers = new SpriteRenderer[5];
    /// <summary>
    /// Five kinds, matching the five renderers in equipLayers.
    /// </summary>
    static readonly ItemKind[] LayerKinds = { ItemKind.Hose, ItemKind.Schuhe, ItemKind.Brust, ItemKind.Helm, ItemKind.Waffe };
    /// <summary>
    /// Eight equipment slots in slot order; Spezial appears three times, so three slots accept that
    /// kind.
    /// </summary>
    public static readonly ItemKind[] EquipSlotKinds = { ItemKind.Helm, ItemKind.Waffe, ItemKind.Brust, ItemKind.Spezial, ItemKind.Hose, ItemKind.Spezial, ItemKind.Schuhe, ItemKind.Spezial };
    /// <summary>
    /// Four-step frame sequence that returns to frame 0 between frames 1 and 2.
    /// </summary>
    static readonly int[] WalkCycle = { 0, 1, 0, 2 };
    string lastTotals = "";
    readonly List<UnityEngine.UI.Image> radarDots = new List<UnityEngine.UI.Image>();
    float maxHealth = 100f, health = 100f, shownHealth = 100f;
    bool overheadVisible = true;
    HashSet<string> bakedSet = new HashSet<string>();
    readonly List<WorldItem> worldItems = new List<WorldItem>();

    public readonly List<Mob> mobs = new List<Mob>();
    readonly List<DeathChest> chests = new List<DeathChest>();
    float lastAttack = -10f;
    int mobLevel = 1, playerLevel = 1;

    ushort netPort = 7777;

    static readonly UnityEngine.Vector2 BarOrigin = new UnityEngine.Vector2(1000f, 0f);

    static readonly string[] ZoneNames = { "Stadt", "Grüne Wiesen", "Düsterwald", "Sumpf" };

    // ----- Spieler-Ebene -----
    IEnumerator PlayerSortGuard()
    {
        // Holds the previous frame's inside flag, so the diagnosis starts only on the frame the
        // player enters and not on every frame spent inside.
        bool wasInside = false;
        while (true)
        {
            // Runs once per frame and does nothing until the player, its renderer and the name
            // mesh all exist.
            yield return null;
            if (player == null || playerSr == null || nameMr == null) continue;
            // Depth comes from the feet, not the pivot: MapObjects sorts indoors and WorldSort
            // outdoors. For example, feet at y = 2.5 outdoors give -round(2.5 * 16) = -40.
            float feetY = player.position.y - FeetOffset;
            int order = inside ? MapObjects.SortOrderFor(feetY) : WorldSort.SortOrderFor(feetY);
            playerSr.sortingOrder = order;
            // The name sorts one step above the player sprite, so it is drawn in front of it.
            nameMr.sortingOrder = order + 1;
            if (inside)
            {
                // While inside, the renderer is switched on again every frame, overriding anything
                // that disabled it.
                playerSr.enabled = true;
                if (!wasInside)
                {
                    Debug.Log("Bar: Spieler-Ebene = " + order + " bei y=" + feetY);
                    StartCoroutine(BarDiagnose());
                }
            }
            wasInside = inside;
        }
    }

    IEnumerator BarDiagnose()
    {
        // Waits a second after entering, then gives up if the player has already left or the
        // renderer is gone.
        yield return new WaitForSeconds(1f);
        if (!inside || playerSr == null) yield break;
        var sb = new StringBuilder();
        sb.AppendLine("=== Bar-Diagnose ===");
        sb.AppendLine("Spieler: aktiv=" + playerSr.gameObject.activeInHierarchy + " enabled=" + playerSr.enabled
            + " sprite=" + (playerSr.sprite != null ? playerSr.sprite.name : "KEIN SPRITE")
            + " farbe=" + playerSr.color + " ebene=" + playerSr.sortingOrder
            + " layer=" + playerSr.sortingLayerName + " pos=" + player.position + " scale=" + player.lossyScale);
        sb.AppendLine("Kamera: pos=" + cam.transform.position + " size=" + cam.orthographicSize);
        Vector2 pos = player.position;
        // Checks every enabled, active sprite renderer except the player's own. Children of the
        // player are always listed; other renderers are listed only if their bounds contain the
        // player's position taken at their own z.
        foreach (SpriteRenderer sr in FindObjectsByType<SpriteRenderer>(FindObjectsSortMode.None))
        {
            if (sr == playerSr || !sr.enabled || !sr.gameObject.activeInHierarchy) continue;
            if (sr.transform.IsChildOf(player))
                sb.AppendLine("Kind des Spielers: " + sr.name + " ebene=" + sr.sortingOrder + " enabled=" + sr.enabled);
            else if (sr.bounds.Contains(new Vector3(pos.x, pos.y, sr.bounds.center.z)))
                sb.AppendLine("Liegt über/unter dem Spieler: " + sr.name + " ebene=" + sr.sortingOrder + " layer=" + sr.sortingLayerName + " pos=" + sr.transform.position);
        }
        // The whole report goes out as a single log entry.
        Debug.Log(sb.ToString());
    }

    // ----- Truhen-Knopf -----
    IEnumerator ChestButtonGuard()
    {
        while (true)
        {
            // Polls five times a second instead of every frame.
            yield return new WaitForSeconds(0.2f);
            if (hudPanel == null || chestBtn == null) continue;
            Transform hud = hudPanel.transform;
            // Destroys every HUD child named ChestBtn except the button held in chestBtn, so only
            // one such button remains.
            for (int i = hud.childCount - 1; i >= 0; i--)
            {
                Transform child = hud.GetChild(i);
                if (child.name == "ChestBtn" && child.gameObject != chestBtn) Destroy(child.gameObject);
            }
            // Forgets the remembered chest once the feet are farther than MinZoom from it.
            if (nearChest != null && Vector2.Distance(PlayerFeet, nearChest.transform.position) > MinZoom) nearChest = null;
            // The button shows only when a chest is in range, the player is alive and no chest is
            // open; SetActive runs only when that state changes.
            bool show = nearChest != null && !isDead && openChest == null;
            if (chestBtn.activeSelf != show) chestBtn.SetActive(show);
        }
    }

    // ----- Mobs -----
    public MobDef CachedMobDef(string id)
    {
        // Builds the id lookup on the first call from MobDb.All(); if two definitions share an id,
        // the last one wins.
        if (mobDefCache == null) { mobDefCache = new Dictionary<string, MobDef>(); foreach (var m in MobDb.All()) mobDefCache[m.id] = m; }
        mobDefCache.TryGetValue(id, out MobDef d);
        // An unknown id returns null and warns once per id, because HashSet.Add returns false for
        // repeats.
        if (d == null && warnedMobs.Add(id))
            Debug.LogWarning($"Spawner: Monster '{id}' steht nicht in mobs.json (Assets/Resources/mobs.json)! Dort fehlt der Eintrag.");
        return d;
    }
    readonly System.Collections.Generic.HashSet<string> warnedMobs = new System.Collections.Generic.HashSet<string>();
    // ---------- Welt und Stadt ----------

    /// <summary>
    /// Lädt Assets/Resources/world.json nach 'world' und ordnet die Objekte den Chunks zu
    /// (chunkObjs, Nummer wie ChunkIndexAt). Fehlt die Datei, bleibt 'world' leer und es wird
    /// nichts gebaut.
    /// </summary>
    bool LoadWorld()
    {
        TextAsset ta = Resources.Load<TextAsset>("world");
        if (ta == null) { Debug.LogError("world.json fehlt in Assets/Resources!"); return false; }
        world = JsonUtility.FromJson<WorldData>(ta.text);
        // One list per chunk in a square grid, indexed as cy * chunks + cx like ChunkIndexAt; for
        // example, chunks = 4 gives 16 lists.
        chunkObjs = new List<int>[world.chunks * world.chunks];
        for (int c = 0; c < chunkObjs.Length; c++) chunkObjs[c] = new List<int>();
        // Objekte außerhalb des Chunk-Rasters bekommen keinen Chunk und damit keine Server-Physik.
        for (int i = 0; i < world.objS.Count; i++)
        {
            // Each object goes into the chunk that holds its foot point; objS, objX and objY are
            // parallel lists by object index.
            int idx = ChunkIndexAt(new Vector2(world.objX[i], world.objY[i]));
            if (idx >= 0) chunkObjs[idx].Add(i);
        }
        Debug.Log("Welt: " + world.objS.Count + " Objekte, " + world.rings.Count + " Ringe geladen");
        return true;
    }

    /// <summary>
    /// Menü-Spiel (Host oder Client): die Stadt aus world.json mit Sprites, Kollidern und Schildern,
    /// dann steht der Spieler am Startpunkt. Läuft hier auch der Server (Host), startet die
    /// Server-Welt mit, damit um den Host herum Monster erscheinen.
    /// </summary>
    void BuildCity()
    {
        // Without world data nothing is built and the player is not teleported.
        if (!LoadWorld()) return;
        // Die Sprites heißen wie ihre Definition: daran erkennen FindHouses und MapObjects
        // "house", "tree", "bush" und "rock".
        wSprites = new Sprite[world.sprites.Count];
        // All sprites are cut from the single 'city' texture. If it is missing, wSprites stays all
        // null and the objects below are still created, but without images.
        Texture2D tex = Resources.Load<Texture2D>("city");
        if (tex == null) Debug.LogError("Stadt: Das Bild 'city' fehlt in Assets/Resources!");
        else
        {
            // Point filtering keeps the pixel art sharp when scaled.
            tex.filterMode = FilterMode.Point;
            for (int s = 0; s < wSprites.Length; s++)
            {
                CitySpriteDef d = world.sprites[s];
                // Wie bei der Bar zählt y im Bild von oben. Der Drehpunkt liegt unten in der Mitte,
                // so ist (objX, objY) der Fußpunkt des Objekts, beim Haus die Tür.
                wSprites[s] = Sprite.Create(tex, new Rect(d.x, tex.height - d.y - d.h, d.w, d.h), new Vector2(0.5f, 0f), world.ppu);
                wSprites[s].name = d.name;
            }
        }
        // Cleared first so that a repeated build keeps no entries from an earlier world.
        wSpecial.Clear();
        foreach (WorldSpecial sp in world.special) wSpecial[sp.i] = sp;

        cityRoot = new GameObject("City");
        // One GameObject per world object, placed under cityRoot at z = 0.
        for (int i = 0; i < world.objS.Count; i++)
        {
            CitySpriteDef d = world.sprites[world.objS[i]];
            var go = new GameObject(d.name);
            go.transform.SetParent(cityRoot.transform, false);
            go.transform.position = new Vector3(world.objX[i], world.objY[i], 0f);
            var sr = go.AddComponent<SpriteRenderer>();
            sr.sprite = wSprites[world.objS[i]];
            // Tiefe nach dem Fußpunkt, wie beim Spieler draußen.
            sr.sortingOrder = WorldSort.SortOrderFor(world.objY[i]);
            // Kollider in Einheiten: Mitte relativ zum Fußpunkt, dazu Breite und Höhe.
            foreach (CityColDef c in d.cols)
            {
                var box = go.AddComponent<BoxCollider2D>();
                box.offset = new Vector2(c.x, c.y);
                box.size = new Vector2(c.w, c.h);
            }
            // Only objects with a special entry continue on to the label code.
            if (!wSpecial.TryGetValue(i, out WorldSpecial special)) continue;
            // Das Haus mit bar = true ist das, dessen Tür in die Bar führt.
            if (special.bar) { barSpriteIndex = world.objS[i]; barHouseSprite = sr.sprite; }
            // Schild knapp über dem Objekt, über allem anderen gezeichnet.
            var tm = new GameObject("Label").AddComponent<TextMesh>();
            tm.transform.SetParent(go.transform, false);
            // The pixel height divided by ppu gives the sprite's height in units, so the label
            // sits 0.2 units above its top.
            tm.transform.localPosition = new Vector3(0f, d.h / world.ppu + 0.2f, 0f);
            tm.text = special.label;
            tm.font = font;
            tm.fontSize = 64;
            tm.characterSize = 0.05f;
            tm.anchor = TextAnchor.LowerCenter;
            tm.alignment = TextAlignment.Center;
            tm.color = new Color(1f, 0.93f, 0.7f);
            MeshRenderer mr = tm.GetComponent<MeshRenderer>();
            mr.sharedMaterial = font.material;
            mr.sortingOrder = 32000;
        }
        if (barHouseSprite == null) Debug.LogWarning("Stadt: Kein Haus mit bar = true in world.json, die Bar ist nicht zu betreten.");

        // Die vom Server gemeldete Stelle des Kontos geht vor, sonst der Startpunkt der Welt.
        Teleport(pendingSpawn ?? new Vector2(world.spawnX, world.spawnY));
        // Cleared so that a later build falls back to the world's spawn point.
        pendingSpawn = null;
        // A host also runs the spawn loop; a pure client does not.
        if (IsServerRunning) StartCoroutine(ServerWorldLoop());
    }

    /// <summary>
    /// Dedicated-Server: dieselben Weltdaten ohne Sprites, dann die Server-Welt.
    /// </summary>
    void BuildServerWorld()
    {
        if (!LoadWorld()) return;
        // The loop starts only if loading succeeded.
        StartCoroutine(ServerWorldLoop());
    }

    // ---------- Chunk-Welt (Freie Welt) ----------
    readonly Dictionary<int, List<SpawnSlot>> chunkSlots = new Dictionary<int, List<SpawnSlot>>();
    /// <summary>
    /// Collider-only chunk objects keyed by chunk index. They exist only for chunks near an outdoor
    /// player that are not also in loadedChunks.
    /// </summary>
    readonly Dictionary<int, GameObject> physChunks = new Dictionary<int, GameObject>();

    // Liefert die Spawn-Punkte eines Chunks, deterministisch aus der Chunk-Nummer
    List<SpawnSlot> MakeSlots(int idx)
    {
        // Seeding with the chunk index yields the same home points whenever a dropped chunk is
        // rebuilt.
        int cx = idx % world.chunks, cy = idx / world.chunks;
        var rnd = new System.Random(idx * 7919 + 13);
        var slots = new List<SpawnSlot>();
        float ox = world.originX + cx * world.chunk, oy = world.originY + cy * world.chunk;
        // 60 % of chunks want two slots and the rest want one.
        int want = rnd.NextDouble() < 0.6 ? 2 : 1;
        // At most 30 random tries, so a chunk can end with fewer slots, or none, if its points
        // land in zone 0 or beyond the boundary margin.
        for (int tries = 0; tries < 30 && slots.Count < want; tries++)
        {
            // Points keep 6 units from each chunk edge. For example, with chunk = 32 and originX =
            // 0, chunk column 1 gives x between 38 and 58.
            var l = new Vector2(ox + 6 + (float)rnd.NextDouble() * (world.chunk - 12), oy + 6 + (float)rnd.NextDouble() * (world.chunk - 12));
            int z = ZoneAt(l);
            if (z == 0) continue;
            var dx = l.x - world.centerX;
            var dy = l.y - world.centerY;
            if (Mathf.Sqrt(dx * dx + dy * dy) > world.boundaryR - HealthPerLevel) continue;
            // Zone z uses world.rings[z - 1]. The first spawn attempt comes 1 to 5 seconds from
            // now, which is not deterministic.
            slots.Add(new SpawnSlot { home = new Vector2(l.x, l.y), ring = z - 1, nextTry = Time.time + 1f + (float)rnd.NextDouble() * 4f });
        }
        return slots;
    }

    /// <summary>
    /// Die Kollider der Objekte eines Chunks auf einem GameObject, damit TrySpawnPack keine Packs
    /// in Häuser und Bäume setzt. ServerWorldLoop zerstört es wieder, wenn der Chunk wegfällt.
    /// </summary>
    GameObject BuildPhysChunk(int idx)
    {
        var go = new GameObject("PhysChunk_" + idx);
        // All colliders sit on one object at the origin, each offset by its object's foot point
        // plus the collider's own offset.
        foreach (int i in chunkObjs[idx])
            foreach (CityColDef c in world.sprites[world.objS[i]].cols)
            {
                var box = go.AddComponent<BoxCollider2D>();
                box.offset = new Vector2(world.objX[i] + c.x, world.objY[i] + c.y);
                box.size = new Vector2(c.w, c.h);
            }
        return go;
    }

    int ChunkIndexAt(Vector2 p)
    {
        // FloorToInt makes points left of or below the origin negative, and those return -1. For
        // example, with origin 0, chunk = 32 and chunks = 4, the point (70, 10) gives cx 2, cy 0
        // and index 2.
        int cx = Mathf.FloorToInt((p.x - world.originX) / world.chunk);
        int cy = Mathf.FloorToInt((p.y - world.originY) / world.chunk);
        if (cx < 0 || cy < 0 || cx >= world.chunks || cy >= world.chunks) return -1;
        return cy * world.chunks + cx;
    }

    /// <summary>
    /// Squared distance to the nearest outdoor player's feet, or float.MaxValue if there is none;
    /// callers compare it with squared radii such as 60 * 60.
    /// </summary>
    float NearestPlayerSq(Vector2 p)
    { float best = float.MaxValue; foreach (var pl in NetPlayer.All) if (!pl.Inside) best = Mathf.Min(best, (pl.Feet - p).sqrMagnitude); return best; }

    IEnumerator ServerWorldLoop()
    {
        int cn = world.chunks;
        // players collects the 3×3 chunks around each outdoor player and keep collects the 5×5
        // chunks. A chunk created within one chunk of a player therefore survives until that
        // player is more than two chunks away.
        var players = new HashSet<int>(); var keep = new HashSet<int>(); var drop = new List<int>();
        while (true)
        {
            yield return new WaitForSeconds(0.5f);
            players.Clear(); keep.Clear();
            foreach (var p in NetPlayer.All)
            {
                if (p.Inside) continue; // am Chunk zählt nur der äußere Platz
                int pc = ChunkIndexAt(p.Feet);
                // A player outside the chunk grid marks no chunks.
                if (pc < 0) continue;
                int pcx = pc % cn, pcy = pc / cn;
                for (int dy = -2; dy <= 2; dy++)
                    for (int dx = -2; dx <= 2; dx++)
                    {
                        int cx = pcx + dx, cy = pcy + dy;
                        if (cx < 0 || cy < 0 || cx >= cn || cy >= cn) continue;
                        keep.Add(cy * cn + cx);
                        if (Mathf.Abs(dx) <= 1 && Mathf.Abs(dy) <= 1) players.Add(cy * cn + cx);
                    }
            }
            drop.Clear();
            // A physics chunk is dropped once it leaves the 5×5 range, or when loadedChunks
            // already holds that chunk.
            foreach (var kv in physChunks) if (!keep.Contains(kv.Key) || loadedChunks.ContainsKey(kv.Key)) drop.Add(kv.Key);
            foreach (int c in drop) { Destroy(physChunks[c]); physChunks.Remove(c); }
            // Physics chunks are built before the spawn pass below, so TrySpawnPack's overlap test
            // can see them.
            foreach (int idx in players)
                if (!loadedChunks.ContainsKey(idx) && !physChunks.ContainsKey(idx)) physChunks[idx] = BuildPhysChunk(idx);
            // Slots are created once per chunk and reused as long as the chunk stays in keep.
            foreach (int idx in players)
                if (!chunkSlots.ContainsKey(idx)) chunkSlots[idx] = MakeSlots(idx);
            drop.Clear();
            foreach (var kv in chunkSlots) if (!keep.Contains(kv.Key)) drop.Add(kv.Key);
            foreach (int c in drop)
            {
                // Dropping a chunk despawns its pack members that are still spawned and destroys
                // their objects.
                foreach (var sl in chunkSlots[c]) foreach (var m in sl.pack) if (m != null && m.IsSpawned) m.NetworkObject.Despawn(true);
                chunkSlots.Remove(c);
            }
            foreach (var kv in chunkSlots)
            {
                foreach (var s in kv.Value)
                {
                    // A live slot turns dead once all its members are gone, then waits PackRespawn
                    // seconds. A dead slot spawns again only when an outdoor player is within 60
                    // units of its home.
                    if (s.alive) { s.pack.RemoveAll(m => m == null); if (s.pack.Count == 0) { s.alive = false; s.nextTry = Time.time + PackRespawn; } }
                    else if (Time.time >= s.nextTry && NearestPlayerSq(s.home) <= 60 * 60) TrySpawnPack(s);
                }
            }
        }
    }
    void TrySpawnPack(SpawnSlot s)
    {
        WorldRing ring = world.rings[s.ring];
        MobDef def = CachedMobDef(PickRingMob(s.ring));
        // If the mob id is unknown, the slot retries after 30 seconds.
        if (def == null) { s.nextTry = Time.time + 30; return; }
        // The pack center jitters up to 5 units on each axis. It must stay in the slot's own zone
        // and at least 14 units from every outdoor player; otherwise the slot retries in 3
        // seconds.
        Vector2 l = s.home + new Vector2(UnityEngine.Random.Range(-5f, 5f), UnityEngine.Random.Range(-5f, 5f));
        if (ZoneAt(l) != s.ring + 1) { s.nextTry = Time.time + 3; return; }
        if (NearestPlayerSq(l) < 14 * 14) { s.nextTry = Time.time + 3; return; }
        float dx = l.x - world.centerX, dy = l.y - world.centerY; float d = Mathf.Sqrt(dx * dx + dy * dy);
        float ang = Mathf.Atan2(dy, dx);
        ZoneRadii(s.ring + 1, ang, out float loose, out float opaque);
        // InverseLerp clamps t between 0 at this zone's loose radius and 1 at its opaque radius in
        // that direction. For example, lvMin 3, lvMax 7 and t 0.5 give level 5.
        float t = Mathf.InverseLerp(loose, opaque, d);
        int lvl = Mathf.RoundToInt(Mathf.Lerp(ring.lvMin, ring.lvMax, t));
        // The integer Range excludes its maximum, so a pack has 2 to 7 mobs.
        int n = UnityEngine.Random.Range(2, 8);
        var pack = new List<Mob>();
        // The spread grows with pack size; for example, 7 mobs give 1.6 + 2.45 = 4.05 units.
        float groupRadius = 1.6f + 0.35f * n;
        for (int i = 0; i < n; i++)
        {
            // Each mob gets up to 8 position tries, and a mob that finds no free spot is skipped.
            for (int tr = 0; tr < 8; tr++)
            {
                Vector2 cand = l + UnityEngine.Random.insideUnitCircle * groupRadius;
                if (ZoneAt(cand) != s.ring + 1) continue;
                // Each member must lie in the zone, at least 12 units from players and at least
                // 0.7 units clear of any 2D collider.
                if (NearestPlayerSq(cand) < 12 * 12) continue;
                if (Physics2D.OverlapCircle(cand, 0.7f) != null) continue;
                // Each member's level varies by -1, 0 or +1 and is clamped to the ring's range.
                int mLvl = UnityEngine.Mathf.Clamp(lvl + UnityEngine.Random.Range(-1, 2), ring.lvMin, ring.lvMax);
                pack.Add(Mob.Spawn(this, def, mLvl, new Vector2(cand.x, cand.y)));
                break;
            }
        }
        if (pack.Count < 2) // nicht genug Platz -> rückgängig, später neu versuchen
        {
            foreach (var m in pack) if (m != null && m.IsSpawned) m.NetworkObject.Despawn(true);
            s.nextTry = Time.time + 2;
            return;
        }
        s.pack = pack;
        s.alive = true;
    }

    class WorldItem
    {
        public Transform t;
        public Item item;
    }

    class WorldChunk
    {
        public int cx, cy;
        public GameObject root;
        public Sprite groundSprite;
        public Texture2D groundTex;
        public bool groundIsAsset, cancelled, hasBar;
    }

    [Serializable]
    public class LootPick
    {
        public string id;
        public float w;
    }

    [Serializable]
    public class LootTable
    {
        public string mob;
        public float dropChance;
        public int maxDrops;
        public LootPick[] items;
        public LootPick[] rarities;
    }

    [Serializable]
    class LootData
    {
        public LootTable[] tables;
    }

    [Serializable]
    class SpawnRing
    {
        public LootPick[] mobs;
    }

    [Serializable]
    class SpawnData
    {
        public SpawnRing[] rings;
    }

    [Serializable]
    class RemoteVersion
    {
        public int protocol;
        public int androidBuild;
        public int windowsBuild;
    }

    /// <summary>
    /// MakeSlots fixes home and ring. alive and nextTry switch the slot between waiting to spawn
    /// and tracking a pack, and pack holds the members until all of them become null.
    /// </summary>
    class SpawnSlot
    {
        public Vector2 home;
        public int ring;
        public bool alive;
        public float nextTry;
        public List<Mob> pack = new List<Mob>();
    }

    enum NetMode
    {
        Host,
        Client,
        Server
    }
}
