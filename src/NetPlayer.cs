/*
 * Represents one networked player: the owning client writes its position and animation byte every
 * frame and passes the server-written stats on to GameBootstrap. Other clients that are not
 * dedicated servers draw the player from those values, with smoothing, a walk cycle and a name
 * tag. Only the server changes HP, level, XP, gear stats, the item list and death chests, all kept
 * in the PlayerSave held in Account. The server reports those changes to the owner through
 * owner-targeted RPCs that forward to GameBootstrap. Item lists travel as text built by Pack and
 * read back by Unpack.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

/// <summary>Ein Spieler der synchronisierten Welt. Der Besitzer sendet seine Position an den
/// Server: netPos/netAnim sind owner-schreibbar. Schaden, XP, Gegenstände und Truhen sind dagegen
/// server-autoritativ: der Server hält pro Spieler Gear, Level und HP und spiegelt
/// HP/MaxHp/Level in NetworkVariables zurück. Auf den anderen Geräten wird der Spieler
/// aus diesen Werten angezeigt.</summary>
public class NetPlayer : NetworkBehaviour
{
    /// <summary>
    /// Also serves as the divisor 100 in the percentage formulas below (attack speed, crit, leech),
    /// so changing it changes those too.
    /// </summary>
    public const float StartHealth = 100f; // Basis-HP

    /// <summary>
    /// Sprite cache shared by all instances, built on the first remote spawn and indexed
    /// [direction][frame]; direction is the low two bits of netAnim.
    /// </summary>
    static Sprite[][] frames;
    static Font font;
    /// <summary>
    /// Walking frame order: standing, step one, standing, step two.
    /// </summary>
    static readonly int[] WalkCycle = { 0, 1, 0, 2 };
    /// <summary>
    /// Distance from the synced centre down to the feet; used for sorting, chest placement and
    /// chest reach.
    /// </summary>
    const float FeetOffset = 0.49f;
    const float PlayerScale = 1.2f;
    const float SnapDistance = 5f; // Sprünge (Welten) am Gast ohne Glätten
    /// <summary>
    /// Bag slots are 0..BagSize-1 and equipment slots start at EquipBase, so the ranges stay apart
    /// only while BagSize is at most EquipBase.
    /// </summary>
    public const int BagSize = 100;
    public const int EquipBase = 100;

    // -------- NetworkVariables (geschrieben vom Besitzer bzw. vom Server) --------
    readonly NetworkVariable<Vector2> netPos = new NetworkVariable<Vector2>(Vector2.zero, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    readonly NetworkVariable<byte> netAnim = new NetworkVariable<byte>(0, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);          // Richtung | Gehen<<2 | DrinnenBit<<3
    /// <summary>
    /// Default permissions make these server-written; owner and viewers only read them.
    /// </summary>
    readonly NetworkVariable<FixedString64Bytes> netName = new NetworkVariable<FixedString64Bytes>();
    readonly NetworkVariable<float> netHp = new NetworkVariable<float>(StartHealth);
    readonly NetworkVariable<float> netMaxHp = new NetworkVariable<float>(StartHealth);
    readonly NetworkVariable<int> netLevel = new NetworkVariable<int>(1);
    readonly NetworkVariable<int> netXp = new NetworkVariable<int>(0);
    readonly NetworkVariable<bool> netAdmin = new NetworkVariable<bool>(false);
    public bool IsAdmin => netAdmin.Value;

    public Vector2 Center => netPos.Value;
    public Vector2 Feet => netPos.Value - new Vector2(0, FeetOffset);
    public int Level => netLevel.Value;
    public bool Inside => (netAnim.Value & 8) != 0;
    public bool Alive => netHp.Value > 0f;
    /// <summary>
    /// Every spawned instance on this machine, added on spawn and removed on despawn.
    /// </summary>
    public static readonly List<NetPlayer> All = new List<NetPlayer>();

    /// <summary>Der Server-Spieler zu einer Verbindung.</summary>
    public static NetPlayer ForClient(ulong clientId)
    {
        // Linear scan; returns the first instance owned by that client, or null when none is
        // spawned.
        foreach (var p in All) if (p.OwnerClientId == clientId) return p;
        return null;
    }

    // Werte der angelegten Ausrüstung, nur auf dem Server
    readonly Dictionary<string, float> gear = new Dictionary<string, float>();
    /// <summary>
    /// Starts ten seconds in the past so the very first attack passes the cooldown check.
    /// </summary>
    float lastAttack = -10f;
    public PlayerSave Account { get; private set; } // nur Server
    float animTime;
    SpriteRenderer body;
    TextMesh nameTag;
    MeshRenderer nameMr;

    public override void OnNetworkSpawn()
    {
        // Registered before the early returns, so owner and dedicated-server instances are listed
        // too.
        All.Add(this);
        // Only the server links the saved account, for every spawned player including the host's
        // own.
        if (IsServer && GameBootstrap.Instance != null) GameBootstrap.Instance.AttachAccount(this);
        // The owning instance builds no body or name tag, so ShowRemote never runs for it.
        if (IsOwner)
        {
            var b = GameBootstrap.Instance;
            if (b != null) b.LocalNet = this;
            return;
        }
        // A dedicated server draws nothing; body stays null and Update skips ShowRemote.
        if (GameBootstrap.Instance != null && GameBootstrap.Instance.IsDedicated) return;
        // Art and font are loaded by the first remote player and reused by all later ones.
        if (frames == null) frames = CharacterArt.Build();
        if (font == null) font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        var go = new GameObject("Body");
        body = go.AddComponent<SpriteRenderer>();
        go.transform.SetParent(transform, false);
        go.transform.localScale = Vector3.one * PlayerScale;
        body.sprite = frames[0][0];
        var tag = new GameObject("NameTag");
        nameTag = tag.AddComponent<TextMesh>();
        tag.transform.SetParent(transform, false);
        tag.transform.localPosition = new Vector3(0, 0.9f, 0);
        nameTag.font = font;
        nameTag.fontSize = 64;
        nameTag.characterSize = 0.05f;
        nameTag.anchor = TextAnchor.LowerCenter;
        nameTag.alignment = TextAlignment.Center;
        nameTag.color = Color.white;
        nameMr = tag.GetComponent<MeshRenderer>();
        nameMr.sharedMaterial = font.material;
        // Sets the text once now; the two handlers keep it current when name or level change.
        RefreshNameTag();
        netName.OnValueChanged += OnNameChanged;
        netLevel.OnValueChanged += OnLevelChanged;
        // Smoothing starts from the synced position rather than from the origin.
        transform.position = netPos.Value;
    }

    public override void OnNetworkDespawn()
    {
        if (IsServer && GameBootstrap.Instance != null) GameBootstrap.Instance.DetachAccount(this);
        All.Remove(this);
        // Unsubscribing is harmless for the owner and the dedicated server, which never
        // subscribed.
        netName.OnValueChanged -= OnNameChanged;
        netLevel.OnValueChanged -= OnLevelChanged;
    }

    void OnNameChanged(FixedString64Bytes oldName, FixedString64Bytes newName) { RefreshNameTag(); }
    void OnLevelChanged(int oldLevel, int newLevel) { RefreshNameTag(); }
    void RefreshNameTag()
    {
        // N0 adds culture-dependent digit grouping, e.g. level 12345 may read 12,345.
        if (nameTag != null) nameTag.text = netName.Value + "  Lv." + netLevel.Value.ToString("N0");
    }

    void Update()
    {
        if (!IsSpawned) return;
        // Owners push state every frame and never render; viewers render only if a body was built.
        if (IsOwner) { SendLocal(); return; }
        if (body != null) ShowRemote();
    }

    void SendLocal() // Besitzer: Position/Animation melden, HP/Stats vom Server übernehmen
    {
        var b = GameBootstrap.Instance;
        if (b == null || !b.HasLocalPlayer) return;
        // netPos is owner-writable, so only this branch moves the player; the server repositions
        // through SpawnAtRpc instead.
        netPos.Value = b.LocalPlayerPos;
        netAnim.Value = b.LocalPlayerAnim;
        // Server-written stats are handed to GameBootstrap each frame.
        b.ApplyServerStats(netHp.Value, netMaxHp.Value, netLevel.Value, netXp.Value);
        b.SetAdminAllowed(netAdmin.Value);
    }

    void ShowRemote() // Zuschauer: weich zur gemeldeten Position, Animation lokal abspielen
    {
        Vector2 target = netPos.Value;
        Vector2 cur = transform.position;
        // Gaps over 5 units (compared squared) jump; otherwise the step 1-exp(-15*dt) is
        // frame-rate independent, about 0.22 of the remaining gap per frame at 60 fps.
        if ((target - cur).sqrMagnitude > SnapDistance * SnapDistance) cur = target; // gerade hierher gekommen
        else cur = Vector2.Lerp(cur, target, 1f - Mathf.Exp(-15f * Time.deltaTime));
        transform.position = cur;
        // Dead players stay spawned but are hidden, body and name together.
        body.enabled = Alive;
        nameMr.enabled = Alive;
        int dir = netAnim.Value & 3;
        // Walking advances 8 cycle steps per second; after 0.3 s animTime is 2.4, index 2, so
        // WalkCycle gives frame 0.
        if ((netAnim.Value & 4) != 0) { animTime += Time.deltaTime * 8f; body.sprite = frames[dir][WalkCycle[(int)animTime % 4]]; }
        else { animTime = 0f; body.sprite = frames[dir][0]; }
        float feetY = cur.y - FeetOffset;
        // Positions with x above 500 use MapObjects ordering, all others WorldSort, both keyed on
        // feet height.
        body.sortingOrder = cur.x > 500f ? MapObjects.SortOrderFor(feetY) : WorldSort.SortOrderFor(feetY);
        // The name tag always draws one step above the body.
        nameMr.sortingOrder = body.sortingOrder + 1;
    }

    // ------------------------------------------------------------------
    // Server-Autorität: Schaden, XP, Respawn.
    // ------------------------------------------------------------------

    float Gear(string key) { gear.TryGetValue(key, out float v); return v; }

    /// <summary>Ein Schlag: Basis-Schaden + Gear. Rückgabe false bei zu schnellem Schlagen.</summary>
    public bool ServerTryAttack(out float dmg, out bool crit)
    {
        dmg = 0f; crit = false;
        // Attack speed acts as a percentage: 25 Angriffstempo gives 0.8 / 1.25 = 0.64 s.
        float cd = 0.8f / (1f + Gear("Angriffstempo") / StartHealth);
        // Only 80% of the cooldown is enforced, so with 0.64 s a swing after 0.512 s passes; a
        // rejected swing leaves lastAttack unchanged.
        if (Time.time - lastAttack < cd * 0.8f) return false;
        lastAttack = Time.time;
        // Example: level 5 with 3 Schaden gives 2 + 4 + 3 = 9 before crit and spread.
        dmg = 2f + (Level - 1) * 1f + Gear("Schaden");
        // Krit-Chance is a percent: 20 means Random.value must be below 0.2.
        crit = Random.value * StartHealth < Gear("Krit-Chance");
        // The crit multiplier is 1.5 plus Krit-Schaden percent, e.g. 50 gives 2.0.
        if (crit) dmg *= 1.5f + Gear("Krit-Schaden") / StartHealth;
        // The final ±10% spread applies to crits as well.
        dmg *= Random.Range(0.9f, 1.1f);
        return true;
    }

    /// <summary>Nach einem bestätigten Treffer: Lebensraub aus dem Gear zurück.</summary>
    public void ServerAfterHit(float dmg)
    {
        float leech = Gear("Lebensraub");
        // Lebensraub is a percent of damage dealt: 20 damage with 5 heals 1 HP.
        if (leech > 0f) ServerHeal(dmg * leech / StartHealth);
    }

    public void ServerHeal(float amount)
    {
        // Dead players cannot be healed; HP never exceeds netMaxHp.
        if (!Alive) return;
        netHp.Value = Mathf.Min(netMaxHp.Value, netHp.Value + amount);
    }

    public void ServerHurt(float raw)
    {
        // Dead players and players inside take no damage.
        if (!Alive || Inside) return; // drinnen ist man sicher
        // Armour reduces damage with diminishing effect: 40 Rüstung halves it, raw 10 becomes 5;
        // every hit deals at least 1.
        float dmg = Mathf.Max(1f, raw * 40f / (40f + Gear("Rüstung")));
        netHp.Value = Mathf.Max(0f, netHp.Value - dmg);
        // The owner gets the damage left after armour, then CheckDeath handles a drop to 0 HP.
        ShowHurtRpc(dmg);
        CheckDeath();
    }

    /// <summary>XP aufs Konto. Mehrere Level-Ups auf einmal möglich; beim Aufstieg voll heilen.</summary>
    public void ServerAddXp(int amount)
    {
        // Non-positive amounts and players at the level cap are ignored.
        if (amount <= 0 || Level >= 1000000) return;
        int lvl = Level;
        int xp = netXp.Value + amount;
        bool rose = false;
        // Each pass pays the cost of the current level, so one large award can climb several
        // levels.
        while (lvl < 1000000 && xp >= GameBootstrap.XpForNext(lvl)) { xp -= GameBootstrap.XpForNext(lvl); lvl++; rose = true; }
        // Leftover XP is discarded at the cap.
        if (lvl >= 1000000) xp = 0;
        SetLevel(lvl, xp);
        // Full heal only when at least one level was gained and the player is alive.
        if (rose && Alive) netHp.Value = netMaxHp.Value; // Tote bleiben tot
    }

    /// <summary>
    /// Clamps the level to 1..1,000,000 and sets max HP to 100 plus 10 per level above 1, e.g. 140
    /// at level 5.
    /// </summary>
    void SetLevel(int lvl, int xp)
    {
        lvl = Mathf.Clamp(lvl, 1, 1_000_000);
        netLevel.Value = lvl;
        netXp.Value = xp;
        netMaxHp.Value = StartHealth + (lvl - 1) * 10f;
        // HP is lowered to fit a smaller max but never raised; callers heal separately.
        netHp.Value = Mathf.Min(netHp.Value, netMaxHp.Value);
    }

    public void ServerLoad(PlayerSave s)
    {
        // Set first, because every item and chest method reads Account.
        Account = s;
        if (s.items == null) s.items = new List<SavedItem>(); // alte Kontendateien
        if (s.chests == null) s.chests = new List<SavedChest>();
        // Uids start at 1; items and chests draw from this one counter.
        if (s.nextUid < 1) s.nextUid = 1;
        netName.Value = s.name;
        // The host (client id 0) is always admin, besides the accounts AccountStore lists.
        netAdmin.Value = AccountStore.IsAdmin(s.name) || OwnerClientId == 0; // Host immer
        if (netAdmin.Value) Debug.Log("Server: " + s.name + " ist Admin");
        SetLevel(s.level, s.xp);
        // A stored max HP replaces the level-derived value, so admin AddMaxHp changes persist.
        if (s.maxHp > 0f) netMaxHp.Value = s.maxHp;
        // Negative stored hp means full HP; any other value is capped at max.
        netHp.Value = s.hp < 0f ? netMaxHp.Value : Mathf.Min(s.hp, netMaxHp.Value);
        // The owner writes position, so the saved spot is sent to it rather than set here.
        if (s.hasPos) SpawnAtRpc(new Vector2(s.x, s.y));
        // Runs after HP is set, because it derives deathHandled from Alive.
        ServerLoadInventory();
    }

    /// <summary>
    /// Copies live values into Account; Account must already be set.
    /// </summary>
    public void ServerWriteSave()
    {
        Account.level = Level;
        Account.xp = netXp.Value;
        Account.hp = netHp.Value;
        Account.maxHp = netMaxHp.Value;
        // Position is stored only outside and when non-zero; otherwise the previously stored
        // position stays.
        if (!Inside && netPos.Value != Vector2.zero) { Account.hasPos = true; Account.x = netPos.Value.x; Account.y = netPos.Value.y; }
    }

    // ---- Gegenstände: der Server ist die Wahrheit über Rucksack + Ausrüstung ----

    /// <summary>Admin-Befehle: der Server prüft IsAdmin selbst. Nicht-Admin → ignoriert.</summary>
    bool ServerCheckAdmin(string what)
    {
        if (netAdmin.Value) return true;
        // Refusals are only logged; the caller gets no reply.
        Debug.LogWarning("Server: " + (Account != null ? Account.name : "Spieler " + OwnerClientId) + " ist kein Admin und wollte: " + what);
        return false;
    }

    /// <summary>Admin-Befehle: 0 HP geben · 1 HP setzen · 2 Max-HP geben · 3 XP geben ·
    /// 4 Level setzen · 5 Tasche leeren · 6 Ausrüstung leeren · 7 Truhen leeren.</summary>
    public enum AdminOp { AddHp, SetHp, AddMaxHp, AddXp, SetLevel, ClearBag, ClearEquip, ClearChests }

    [Rpc(SendTo.Server)]
    public void AdminRpc(int op, float value)
    {
        if (!ServerCheckAdmin(((AdminOp)op).ToString())) return;
        switch ((AdminOp)op)
        {
            case AdminOp.AddHp: netHp.Value = Mathf.Clamp(netHp.Value + value, 0f, netMaxHp.Value); break;
            case AdminOp.SetHp: netHp.Value = Mathf.Clamp(value, 0f, netMaxHp.Value); break;
            // Max HP never drops below 10, and current HP follows it down.
            case AdminOp.AddMaxHp: netMaxHp.Value = Mathf.Max(10f, netMaxHp.Value + value); netHp.Value = Mathf.Min(netHp.Value, netMaxHp.Value); break;
            case AdminOp.AddXp: ServerAddXp((int)value); break;
            // Setting the level also zeroes XP.
            case AdminOp.SetLevel: SetLevel((int)value, 0); break;
            // Item ops need a loaded account; HP and level ops do not.
            case AdminOp.ClearBag: if (Account != null) AdminClearItems(false); break;
            case AdminOp.ClearEquip: if (Account != null) AdminClearItems(true); break;
            case AdminOp.ClearChests: if (Account != null) Account.chests.Clear(); break;
        }
        // Runs after every op, so setting HP to 0 drops a death chest and healing a dead player
        // resets the death flag.
        CheckDeath();
    }
    /// <summary>
    /// Account must be non-null wherever Items is read.
    /// </summary>
    List<SavedItem> Items => Account.items;

    SavedItem ItemAt(int slot)
    {
        // First item in that slot, or null when it is empty.
        foreach (var it in Items) if (it.slot == slot) return it;
        return null;
    }

    static ItemKind KindOf(SavedItem it)
    {
        var d = ItemDb.Get(it.id);
        // Ids unknown to ItemDb count as Material.
        return d != null ? ItemDb.KindOf(d.kind) : ItemKind.Material;
    }

    /// <summary>
    /// A bag slot 0..99 or one of the equipment slots counted from 100.
    /// </summary>
    static bool ValidSlot(int s) =>
        (s >= 0 && s < BagSize) ||
        (s >= EquipBase && s < EquipBase + GameBootstrap.EquipSlotKinds.Length);

    /// <summary>
    /// A bag slot or an empty source accepts anything; an equipment slot needs the item kind listed
    /// for it in EquipSlotKinds.
    /// </summary>
    static bool SlotAccepts(int slot, SavedItem it)
    {
        if (it == null || slot < EquipBase) return true;
        return GameBootstrap.EquipSlotKinds[slot - EquipBase] == KindOf(it);
    }

    /// <summary>
    /// Returns the lowest empty bag slot, or -1 when all 100 are taken.
    /// </summary>
    int FreeBagSlot()
    {
        for (int i = 0; i < BagSize; i++)
            if (ItemAt(i) == null) return i;
        return -1;
    }

    /// <summary>Einen bestätigten Gegenstand einpacken (false = Tasche voll).</summary>
    public bool ServerGiveItem(string id, Rarity rarity, int seed)
    {
        // Unknown ids are refused the same way as a full bag.
        if (Account == null || ItemDb.Get(id) == null) return false;
        int slot = FreeBagSlot();
        if (slot < 0) return false;
        // The uid comes from the account counter, so it stays unique across items and chests.
        var si = new SavedItem { uid = Account.nextUid++, id = id, r = (int)rarity, seed = seed, slot = slot };
        Items.Add(si);
        // The owner receives only the new item, not a full resend.
        InvAddRpc(si.uid, si.id, si.r, si.seed, si.slot);
        return true;
    }

    /// <summary>Verschieben/Anlegen/Ausziehen: liegt am Ziel schon ein Gegenstand, werden beide
    /// vertauscht. Der Server entscheidet, ob der Zug gültig ist.</summary>
    [Rpc(SendTo.Server)]
    public void InvMoveRpc(int from, int to)
    {
        // Moving an item onto its own slot does nothing.
        if (Account == null || from == to) return;
        var a = ItemAt(from); var b = ItemAt(to);
        // The source must hold an item, the target must be a valid slot, and both items must fit
        // where they land.
        if (a == null || !ValidSlot(to) || !SlotAccepts(to, a) || !SlotAccepts(from, b))
        {
            SendInventory(); // ungültiger Zug: Gerät übernimmt die Server-Wahrheit
            return;
        }
        a.slot = to;
        // b moves to the source slot, completing the swap; an empty target just receives a.
        if (b != null) b.slot = from;
        // Gear is rebuilt only when an equipment slot took part; a valid move sends nothing back
        // to the owner.
        if (from >= EquipBase || to >= EquipBase) RecomputeGear();
    }

    void RecomputeGear()
    {
        // Rebuilt from scratch: each equipped item's stats are recreated from id, rarity and seed
        // and summed per label.
        gear.Clear();
        foreach (var it in Items)
        {
            if (it.slot < EquipBase) continue;
            var stats = ItemDb.Create(it.id, (Rarity)it.r, it.seed);
            // Ids ItemDb cannot create add nothing.
            if (stats == null) continue;
            foreach (var i in stats.stats) gear[i.label] = Gear(i.label) + i.value;
        }
    }

    /// <summary>Den ganzen Inventarstand an den Besitzer schicken.</summary>
    void SendInventory() => InvFullRpc(Pack(Items));

    void ServerLoadInventory()
    {
        // A player who loads already dead counts as handled, so loading drops no second chest.
        deathHandled = !Alive;
        RecomputeGear();
        SendInventory();
        // Empty or expired chests are removed before the rest are sent to the owner.
        PruneChests();
        foreach (var c in Account.chests) SendChest(c);
    }

    // ---- Sterben + Totenkiste ----
    const float ChestLifetime = 1200f; // 20 Minuten bis die Kiste verschwindet
    const float ChestReach = 3f;
    /// <summary>
    /// Set once per death so items drop only once; cleared when the player is alive again.
    /// </summary>
    bool deathHandled;

    /// <summary>Beim ersten Tod: Tasche + Ausrüstung in eine Truhe am Ort (außen) bzw. am
    /// Nullpunkt (drinnen) packen.</summary>
    void CheckDeath()
    {
        // Alive clears the flag; a dead player with no account or already handled is skipped.
        if (Alive) { deathHandled = false; return; }
        if (deathHandled || Account == null) return;
        deathHandled = true;
        // Dead with an empty inventory still counts as handled and creates no chest.
        if (Items.Count == 0) return;
        // A player who dies inside gets the chest at the origin.
        Vector2 at = Inside ? Vector2.zero : Feet;
        // The chest id uses the item uid counter; expiry is stored as UTC ticks 1200 s ahead.
        var chest = new SavedChest { id = Account.nextUid++, x = at.x, y = at.y,
            expires = System.DateTime.UtcNow.AddSeconds(ChestLifetime).Ticks,
            items = new List<SavedItem>(Items) };
        Items.Clear();
        Account.chests.Add(chest);
        // The owner then sees an empty inventory, zero gear and the new chest.
        RecomputeGear();
        SendInventory();
        SendChest(chest);
    }

    void PruneChests()
    {
        long now = System.DateTime.UtcNow.Ticks;
        // Expiry compares raw UTC ticks.
        Account.chests.RemoveAll(c => c.items.Count == 0 || c.expires <= now);
    }

    void SendChest(SavedChest c)
    {
        // Remaining seconds come from the stored ticks; a chest whose time has run out is not
        // sent.
        float left = (float)(new System.DateTime(c.expires, System.DateTimeKind.Utc) - System.DateTime.UtcNow).TotalSeconds;
        if (left > 0f) ChestRpc(c.id, new Vector2(c.x, c.y), left, Pack(c.items));
    }

    /// <summary>Aus einer Truhe in die Tasche nehmen (uid -1 = alles herausnehmen).</summary>
    [Rpc(SendTo.Server)]
    public void ChestTakeRpc(int chestId, int uid)
    {
        // Dead players cannot loot.
        if (Account == null || !Alive) return;
        PruneChests();
        var c = Account.chests.Find(x => x.id == chestId);
        // For an unknown or pruned chest, the owner is told it is gone.
        if (c == null) { ChestGoneRpc(chestId); return; }
        // Anything over 3 units from the feet is ignored without reply.
        if (Vector2.Distance(Feet, new Vector2(c.x, c.y)) > ChestReach) return; // nicht in Reichweite
        // Loops over a copy because items are removed from c.items inside the loop.
        foreach (var it in c.items.ToArray())
        {
            // uid -1 takes every item; any other uid takes only the matching one.
            if (uid >= 0 && it.uid != uid) continue;
            int slot = FreeBagSlot();
            // Stops when the bag fills; the rest stays in the chest.
            if (slot < 0) break;
            c.items.Remove(it);
            it.slot = slot;
            Items.Add(it);
            InvAddRpc(it.uid, it.id, it.r, it.seed, it.slot);
            ChestItemTakenRpc(chestId, it.uid);
        }
        // An emptied chest is removed from the account.
        if (c.items.Count == 0) Account.chests.Remove(c);
    }

    /// <summary>Admin: Gegenstand per Katalog geben. toGround: nicht einpacken, sondern
    /// neben die Füße legen.</summary>
    [Rpc(SendTo.Server)]
    public void AdminGiveItemRpc(string id, int rarity, bool toGround)
    {
        if (!ServerCheckAdmin("Item " + id)) return;
        // Each given item gets a fresh random seed.
        int seed = Random.Range(int.MinValue, int.MaxValue);
        if (toGround)
        {
            var b = GameBootstrap.Instance;
            // Drops within 1.2 units of the feet; unknown ids drop nothing, and the bag branch
            // refuses them too.
            if (b != null && ItemDb.Get(id) != null) NetLoot.Spawn(b, id, (Rarity)rarity, seed, Feet + Random.insideUnitCircle * PlayerScale);
        }
        else ServerGiveItem(id, (Rarity)rarity, seed);
    }

    /// <summary>Admin: Ausrüstung oder Tasche leeren.</summary>
    void AdminClearItems(bool equip)
    {
        // equip=true removes slots from 100 up; false removes bag slots.
        Items.RemoveAll(it => (it.slot >= EquipBase) == equip);
        RecomputeGear();
        SendInventory();
    }

    /// <summary>Gegenstände als Text: Felder mit ',' getrennt, Einträge mit ';'.</summary>
    static string Pack(List<SavedItem> list)
    {
        var sb = new StringBuilder();
        // uid 7, id sword, rarity 2, seed 42, slot 101 packs as "7,sword,2,42,101;", so ids must
        // contain neither ',' nor ';'.
        foreach (var it in list) sb.Append(it.uid).Append(',').Append(it.id).Append(',').Append(it.r).Append(',').Append(it.seed).Append(',').Append(it.slot).Append(';');
        return sb.ToString();
    }

    public static List<SavedItem> Unpack(string s)
    {
        var list = new List<SavedItem>();
        foreach (var part in s.Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries))
        {
            var p = part.Split(',');
            // Entries without exactly five fields are skipped; a non-numeric field makes int.Parse
            // throw.
            if (p.Length == 5) list.Add(new SavedItem { uid = int.Parse(p[0], CultureInfo.InvariantCulture), id = p[1],
                r = int.Parse(p[2], CultureInfo.InvariantCulture), seed = int.Parse(p[3], CultureInfo.InvariantCulture),
                slot = int.Parse(p[4], CultureInfo.InvariantCulture) });
        }
        return list;
    }

    /// <summary>
    /// Owner-side receivers pass server data to GameBootstrap and do nothing when it is missing.
    /// </summary>
    [Rpc(SendTo.Owner)] void InvFullRpc(string data) { var b = GameBootstrap.Instance; if (b != null) b.OnServerInventory(data); }
    [Rpc(SendTo.Owner)] void InvAddRpc(int uid, string id, int r, int seed, int slot) { var b = GameBootstrap.Instance; if (b != null) b.OnServerItemAdded(new SavedItem { uid = uid, id = id, r = r, seed = seed, slot = slot }); }
    [Rpc(SendTo.Owner)] void ChestRpc(int chestId, Vector2 pos, float secondsLeft, string data) { var b = GameBootstrap.Instance; if (b != null) b.OnServerChest(chestId, pos, secondsLeft, data); }
    [Rpc(SendTo.Owner)] void ChestItemTakenRpc(int chestId, int uid) { var b = GameBootstrap.Instance; if (b != null) b.OnChestItemTaken(chestId, uid); }
    [Rpc(SendTo.Owner)] void ChestGoneRpc(int chestId) { var b = GameBootstrap.Instance; if (b != null) b.OnChestGone(chestId); }

    // -------- Respawn und Meldungen an den Besitzer --------

    [Rpc(SendTo.Server)]
    public void RequestRespawnRpc() // der Server prüft selbst, ob der Spieler tot ist
    {
        // The server respawns only dead players, whatever the client asks.
        if (Alive) return;
        // Respawning resets progress: level 1, XP 0, then full HP at the level-1 max.
        SetLevel(1, 0);
        netHp.Value = netMaxHp.Value;
        // CheckDeath now sees the player alive and clears the death flag.
        CheckDeath();
    }

    /// <summary>
    /// The owner applies the position locally; netPos follows only when the owner's SendLocal
    /// writes it.
    /// </summary>
    [Rpc(SendTo.Owner)]
    void SpawnAtRpc(Vector2 center)
    {
        var b = GameBootstrap.Instance;
        if (b != null) b.ApplySpawnPosition(center);
    }

    /// <summary>
    /// The owner learns the damage dealt after armour.
    /// </summary>
    [Rpc(SendTo.Owner)]
    void ShowHurtRpc(float dmg)
    {
        var b = GameBootstrap.Instance;
        if (b != null) b.ShowHurt(dmg);
    }
}
