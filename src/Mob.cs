/*
 * Runs a networked enemy whose combat logic executes only on the server, while every peer builds
 * its own stats and visuals. Spawn records the id and level, OnNetworkSpawn copies them into
 * network variables on the server, and each peer calls Setup once that id resolves through the
 * game's cache, retrying from Update until it does. Each frame the server picks the nearest living
 * outdoor player, steps the Idle/Chase/Windup/Strike machine, and publishes position and a packed
 * animation byte; clients ease toward that position and decode the byte. Player hits arrive
 * through a server RPC that applies armor, knockback and aggro, broadcasts the hit, and on death
 * hands loot and experience to recorded attackers before despawning.
 */
using System.Collections.Generic;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

// Ein Monster im Netzwerk. Die Gegner-Logik (Aggro, Verfolgen,
// Angreifen, Schaden) laeuft nur auf dem Server;
// alle sehen dieselben Bewegungen, per NetworkVariable synchron.
public class Mob : NetworkBehaviour
{
    /// <summary>
    /// Stays null until Setup runs; Update, both RPC handlers and Ready treat null as not yet
    /// initialised.
    /// </summary>
    [System.NonSerialized] public MobDef def;
    public int level = 1;
    public float maxHealth;
    public float health;
    public float damage;
    public float armor;
    public float speed;

    GameBootstrap game;
    SpriteRenderer sr, barBack, barFill;
    TextMesh nameTm;
    Rigidbody2D rb;
    /// <summary>
    /// Written only on the server, in OnNetworkSpawn, RequestAttackRpc and ServerThink; clients
    /// only read them.
    /// </summary>
    readonly NetworkVariable<FixedString32Bytes> netId = new NetworkVariable<FixedString32Bytes>();
    readonly NetworkVariable<int> netLevel = new NetworkVariable<int>(1);
    readonly NetworkVariable<float> netHealth = new NetworkVariable<float>(0f);
    readonly NetworkVariable<Vector2> netPos = new NetworkVariable<Vector2>();
    /// <summary>
    /// Packed as dir in bits 0-1, anim frame in bits 2-4 and flipX in bit 5; dir 2, anim 3, flipped
    /// gives 2 | 12 | 32 = 46.
    /// </summary>
    readonly NetworkVariable<byte> netAnim = new NetworkVariable<byte>();
    /// <summary>
    /// Three facing rows of five frames, indexed as dir * 5 + frame.
    /// </summary>
    Sprite[] frames = new Sprite[15];
    enum State { Idle, Chase, Windup, Strike }
    State state = State.Idle;
    /// <summary>
    /// timer runs the windup and strike phases, cooldown the gap between attacks, flash the red hit
    /// tint, animTime the walk cycle, colorTimer the name recolouring.
    /// </summary>
    float timer, cooldown, flash, animTime, colorTimer;
    /// <summary>
    /// Clients jump straight to the synced position when they are more than this many units away.
    /// </summary>
    const float SnapDistance = 5f;
    /// <summary>
    /// Only used as a height factor: times the body scale it gives visualTop.
    /// </summary>
    const float HitRangeSlack = 1.5f;
    /// <summary>
    /// 0 faces down, 1 up, 2 sideways, as set by Face.
    /// </summary>
    int dir;
    bool flipX;
    /// <summary>
    /// Knockback velocity added to movement on the server; it decays in ServerThink.
    /// </summary>
    Vector2 knock;
    bool dead;
    float visualTop; // Hoehe der Lebensleiste ueber dem Mob
    /// <summary>
    /// Client ids of every player who landed a hit; repeated hits collapse, and Die rewards each id
    /// once.
    /// </summary>
    readonly HashSet<ulong> attackers = new HashSet<ulong>();
    /// <summary>
    /// Set by Spawn before the network spawn so the server's OnNetworkSpawn can copy them into
    /// netId and netLevel.
    /// </summary>
    string spawnId;
    int spawnLevel;

    /// <summary>
    /// Linear scaling: xp 10, xpPerLevel 0.2, level 3 gives 10 * 1.4 = 14.
    /// </summary>
    public float XpReward { get { return MobDb.Scale(def.xp, def.xpPerLevel, level); } }
    public bool Ready { get { return def != null && !dead; } }

    /// <summary>
    /// Fields are filled before NetworkObject.Spawn because the server's OnNetworkSpawn reads them
    /// during that call; levels below 1 become 1.
    /// </summary>
    public static Mob Spawn(GameBootstrap g, MobDef d, int lvl, Vector2 pos)
    {
        var obj = (GameObject)Instantiate(g.MobPrefab, pos, Quaternion.identity);
        obj.name = "Mob_" + d.name;
        var mob = obj.GetComponent<Mob>();
        mob.spawnId = d.id;
        mob.spawnLevel = Mathf.Max(1, lvl);
        obj.GetComponent<NetworkObject>().Spawn(true);
        return mob;
    }

    #region Netzwerk

    public override void OnNetworkSpawn()
    {
        game = GameBootstrap.Instance;
        // The server publishes id, level and start position; a client starts at the last synced
        // position.
        if (IsServer)
        {
            netId.Value = spawnId;
            netLevel.Value = spawnLevel;
            netPos.Value = transform.position;
        }
        else
        {
            transform.position = netPos.Value;
        }
        netHealth.OnValueChanged += OnHealthChanged;
        if (game != null) game.mobs.Add(this);
        TrySetup();
    }

    public override void OnNetworkDespawn()
    {
        netHealth.OnValueChanged -= OnHealthChanged;
        if (game != null) game.mobs.Remove(this);
    }

    /// <summary>
    /// Removes the mob again if it is destroyed without going through a despawn.
    /// </summary>
    public override void OnDestroy()
    {
        if (game != null) game.mobs.Remove(this);
        base.OnDestroy();
    }

    /// <summary>
    /// Returns quietly while the game is missing, the id has not arrived or the cache lacks the
    /// definition; Update keeps calling until Setup has run.
    /// </summary>
    void TrySetup()
    {
        if (def != null || game == null) return;
        string id = netId.Value.ToString();
        if (id.Length == 0) return;
        MobDef d = game.CachedMobDef(id);
        if (d == null) return;
        Setup(d, netLevel.Value);
    }

    void Setup(MobDef d, int lvl)
    {
        def = d;
        level = Mathf.Max(1, lvl);
        // Example: health 50, healthPerLevel 0.1, level 5 gives 50 * 1.4 = 70.
        maxHealth = health = MobDb.Scale(d.health, d.healthPerLevel, level);
        damage = MobDb.Scale(d.damage, d.damagePerLevel, level);
        armor = MobDb.Scale(d.armor, d.armorPerLevel, level);
        speed = d.speed;
        // A scale of zero or below means 1.2; the collider is sized relative to 1.2, so the
        // default keeps a 0.9 by 0.4 box.
        float bodyScale = d.scale <= 0f ? 1.2f : d.scale;
        if (IsServer)
        {
            netHealth.Value = health;
            // Physics exists only on the server; clients move the transform directly.
            rb = gameObject.AddComponent<Rigidbody2D>();
            rb.gravityScale = 0f;
            rb.freezeRotation = true;
            rb.mass = 50f;
            var box = gameObject.AddComponent<BoxCollider2D>();
            box.size = new Vector2(0.9f, 0.4f) * (bodyScale / 1.2f);
            box.offset = new Vector2(0f, 0.25f);
            // Only the collider under game.PlayerTransform is excluded from collisions with this
            // mob.
            Collider2D playerCol = game.PlayerTransform != null ? game.PlayerTransform.GetComponent<Collider2D>() : null;
            if (playerCol != null) Physics2D.IgnoreCollision(box, playerCol);
        }
        else if (netHealth.Value > 0f) health = netHealth.Value;

        // Without visuals sr stays null, which makes Update and ServerThink skip all sprite work.
        if (game.IsDedicated) return;

        Texture2D tex = Resources.Load<Texture2D>("Mobs/" + d.id);
        if (tex == null)
        {
            Debug.LogError("Textur 'Mobs/" + d.id + "' fehlt in Assets/Resources!");
        }
        else
        {
            // Cells are 24 by 24 pixels and rows are counted from the top, because texture y
            // starts at the bottom: with height 72, row 1 starts at y 24. At 16 pixels per unit a
            // frame is 1.5 units tall, pivoted near its foot. If the texture is missing, every
            // frame stays null.
            tex.filterMode = FilterMode.Point;
            // "Mobs/<id>.png": 3 Zeilen (Blickrichtungen)
            // mit je 5 Bildern (stehen/gehen/gehen/schlagen/schlag).
            for (int row = 0; row < 3; row++)
                for (int i = 0; i < 5; i++)
                    frames[row * 5 + i] = Sprite.Create(tex,
                        new Rect(i * 24, tex.height - 24 - row * 24, 24, 24),
                        new Vector2(0.5f, 0.03f), 16f);
        }

        var visual = new GameObject("Visual");
        visual.transform.SetParent(transform, false);
        visual.transform.localScale = Vector3.one * bodyScale;
        sr = visual.AddComponent<SpriteRenderer>();
        sr.sprite = frames[0];
        // With the default scale this is 1.8, so the bar sits at 2.0 and the name at 2.12.
        visualTop = HitRangeSlack * bodyScale;

        var white = MakeWhite();
        barBack = MakeBar("BarBack", white, new Vector2(0.5f, 0.5f), new Color(0.05f, 0.05f, 0.08f, 0.85f));
        barBack.transform.localPosition = new Vector3(0f, visualTop + 0.2f, 0f);
        barBack.transform.localScale = new Vector3(1.04f, 0.17f, 1f);
        // A left pivot lets the fill shrink toward its left edge; MakeBar builds a separate sprite
        // for it because a sprite's pivot is fixed.
        barFill = MakeBar("BarFill", white, new Vector2(0f, 0.5f), new Color(0.85f, 0.15f, 0.15f, 1f));
        // Shifted by -0.5 so the fill, at full width 1, starts just inside the 1.04-wide backing.
        barFill.transform.localPosition = new Vector3(-0.5f, visualTop + 0.2f, 0f);

        // Name und Level, farblich nach Gefahr.
        var nameObj = new GameObject("Name");
        nameObj.transform.SetParent(transform, false);
        nameObj.transform.localPosition = new Vector3(0f, visualTop + 0.32f, 0f);
        nameTm = nameObj.AddComponent<TextMesh>();
        Font font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        nameTm.font = font;
        nameObj.GetComponent<MeshRenderer>().material = font.material;
        // N0 formats the level with digit grouping and no decimals.
        nameTm.text = d.name + "  Lv." + level.ToString("N0");
        nameTm.fontSize = 48;
        nameTm.characterSize = 0.045f;
        nameTm.anchor = TextAnchor.LowerCenter;
        nameTm.alignment = TextAlignment.Center;
        nameTm.color = LevelColor(game.XpFactorFor(level));
        UpdateBar();
    }

    static Sprite MakeWhite()
    {
        var t = new Texture2D(1, 1, TextureFormat.RGBA32, false);
        t.SetPixel(0, 0, Color.white);
        t.Apply();
        t.filterMode = FilterMode.Point;
        return Sprite.Create(t, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f), 1f);
    }

    SpriteRenderer MakeBar(string n, Sprite white, Vector2 pivot, Color c)
    {
        var bar = new GameObject(n);
        bar.transform.SetParent(transform, false);
        var bsr = bar.AddComponent<SpriteRenderer>();
        bsr.sprite = pivot.x < 0.1f ? Sprite.Create(white.texture, new Rect(0, 0, 1, 1), pivot, 1f) : white;
        bsr.color = c;
        return bsr;
    }

    static Color LevelColor(float xpFactor)
    {
        // Checked in order: 0.01 or less grey, below 0.7 green, from 1.7 red, from 1.25 orange,
        // otherwise white; 1.5 therefore shows orange.
        if (xpFactor <= 0.01f) return new Color(0.6f, 0.6f, 0.6f);
        if (xpFactor < 0.7f) return new Color(0.6f, 0.9f, 0.6f);   // viel leichter als ich
        if (xpFactor >= 1.7f) return new Color(1f, 0.35f, 0.35f);  // viel staerker als ich
        if (xpFactor >= 1.25f) return new Color(1f, 0.7f, 0.3f);   // etwas staerker als ich
        return Color.white;
    }

    // Die Leiste von links her auffuellen, Farbe von Rot nach Gruen.
    void UpdateBar()
    {
        if (barFill == null) return;
        // The width never reaches zero; hue runs from 0 at 10 percent health or less to 0.33 at
        // full, so 55 percent gives hue 0.165.
        float pct = Mathf.Clamp01(health / maxHealth);
        barFill.transform.localScale = new Vector3(Mathf.Max(0.0001f, pct), 0.11f, 1f);
        barFill.color = Color.HSVToRGB(Mathf.Lerp(0f, 0.33f, Mathf.InverseLerp(0.1f, 1f, pct)), 0.75f, 0.9f);
    }

    void OnHealthChanged(float oldValue, float newValue)
    {
        // The server already set health itself; a client without def has no bar yet and reads
        // netHealth later in Setup.
        if (IsServer || def == null) return;
        health = newValue;
        UpdateBar();
    }

    #endregion

    void Update()
    {
        if (def == null) { TrySetup(); return; }
        if (dead || game == null) return;
        float dt = Time.deltaTime;
        if (IsServer) ServerThink(dt);
        else ClientFollow(dt);
        if (sr == null) return;
        // The bar, fill and name draw at increasing orders above the body so they stay on top of
        // it.
        int sort = WorldSort.SortOrderFor(transform.position.y);
        sr.sortingOrder = sort;
        barBack.sortingOrder = sort + 1;
        barFill.sortingOrder = sort + 2;
        nameTm.GetComponent<MeshRenderer>().sortingOrder = sort + 3;
        // die Farbe wechselt mit der Spielerstaerke und damit selten;
        // sie muss nicht jeden Frame neu berechnet werden
        colorTimer -= dt;
        if (colorTimer <= 0f)
        {
            colorTimer = 0.5f;
            nameTm.color = LevelColor(game.XpFactorFor(level));
        }
        if (flash > 0f)
        {
            flash -= dt;
            // HitRpc sets 0.12 seconds of tint; the frame it runs out, the colour resets to white.
            sr.color = flash > 0f ? new Color(1f, 0.5f, 0.5f) : Color.white;
        }
    }

    void ServerThink(float dt)
    {
        if (cooldown > 0f) cooldown -= dt;
        Vector2 pos = transform.position;
        NetPlayer target = null;
        float best = float.MaxValue;
        foreach (var p in NetPlayer.All)
        {
            if (!p.Alive || p.Inside) continue;
            // Squared distances are enough to find the nearest player; players who are dead or
            // inside are never targeted.
            float d = (p.Feet - pos).sqrMagnitude;
            if (d < best) { best = d; target = p; }
        }
        Vector2 delta = target != null ? target.Feet - pos : Vector2.zero;
        float dist = delta.magnitude;
        // Friedlich: die Gegner greifen niemanden an
        bool hostile = target != null && !game.MobsPassive;
        Vector2 vel = Vector2.zero;
        int anim = 0;
        switch (state)
        {
            case State.Idle:
                // Chasing starts below aggroRange but only stops beyond 1.8 times it; with 5 the
                // mob engages under 5 and gives up over 9.
                if (hostile && dist < def.aggroRange) state = State.Chase;
                break;
            case State.Chase:
                if (!hostile || dist > def.aggroRange * 1.8f)
                {
                    state = State.Idle;
                    break;
                }
                Face(delta);
                // With attackRange 1 the mob walks while farther than 0.85, stands facing in
                // between, and winds up once within 1 and off cooldown.
                if (dist <= def.attackRange && cooldown <= 0f)
                {
                    state = State.Windup;
                    timer = 0.5f;
                }
                else if (dist > def.attackRange * 0.85f)
                {
                    vel = delta.normalized * speed;
                    animTime += dt * 6f;
                    // Six steps per second through stand, walk, stand, walk.
                    anim = new[] { 0, 1, 0, 2 }[(int)animTime % 4];
                }
                break;
            case State.Windup:
                anim = 3;
                timer -= dt;
                if (timer <= 0f)
                {
                    // The blow lands after the 0.5-second windup only if the target is still
                    // within 1.3 times attackRange; the 0.25-second strike and the cooldown follow
                    // either way.
                    if (hostile && dist <= def.attackRange * 1.3f) target.ServerHurt(damage);
                    state = State.Strike;
                    timer = 0.25f;
                }
                break;
            case State.Strike:
                anim = 4;
                timer -= dt;
                if (timer <= 0f)
                {
                    cooldown = def.attackCooldown;
                    state = State.Chase;
                }
                break;
        }
        // Rueckstoss klingt ab, Bewegung ueber die Physik
        knock = Vector2.MoveTowards(knock, Vector2.zero, 14f * dt);
        rb.linearVelocity = vel + knock;
        if (sr != null)
        {
            sr.sprite = frames[dir * 5 + anim];
            sr.flipX = flipX;
        }
        netPos.Value = transform.position;
        netAnim.Value = (byte)(dir | (anim << 2) | (flipX ? 32 : 0));
    }

    void ClientFollow(float dt)
    {
        Vector2 target = netPos.Value;
        Vector2 cur = transform.position;
        // weiter Sprung: direkt hin
        Vector2 next = (target - cur).sqrMagnitude > SnapDistance * SnapDistance
            ? target
            : Vector2.Lerp(cur, target, 1f - Mathf.Exp(-15f * dt));
        transform.position = next;
        int anim = netAnim.Value;
        // The frame bits are capped at 4 so they stay within a row.
        sr.sprite = frames[(anim & 3) * 5 + Mathf.Min((anim >> 2) & 7, 4)];
        sr.flipX = (anim & 32) != 0;
    }

    void Face(Vector2 to)
    {
        // When both axes are equal the vertical rows win; sideways frames are flipped when the
        // target lies to the right.
        if (Mathf.Abs(to.x) > Mathf.Abs(to.y))
        {
            dir = 2;
            flipX = to.x > 0f;
        }
        else
        {
            dir = to.y < 0f ? 0 : 1;
            flipX = false;
        }
    }

    #region Kampf

    // Ein Spieler säbelt auf den Mob ein
    [Rpc(SendTo.Server)]
    public void RequestAttackRpc(RpcParams rpcParams = default)
    {
        // The sender's player must exist, be alive, be outside and stand within 3.2 units, and
        // ServerTryAttack must allow the swing.
        if (dead || def == null) return;
        NetPlayer attacker;
        if ((attacker = NetPlayer.ForClient(rpcParams.Receive.SenderClientId)) == null
            || !attacker.Alive || attacker.Inside) return;
        if (Vector2.Distance(attacker.Feet, transform.position) > 3.2f) return;
        float dmg;
        bool crit;
        if (!attacker.ServerTryAttack(out dmg, out crit)) return;
        // Armor scales damage by 40 / (40 + armor) with a floor of 1: 20 damage against armor 10
        // becomes 16.
        dmg = Mathf.Max(1f, dmg * 40f / (40f + armor));
        attacker.ServerAfterHit(dmg);
        health -= dmg;
        // Local health may go negative; the synced value stops at zero.
        netHealth.Value = Mathf.Max(0f, health);
        attackers.Add(attacker.OwnerClientId);
        knock = ((Vector2)transform.position - attacker.Feet).normalized * 4f;
        // In passive mode a hit does not start a chase.
        if (state == State.Idle && !game.MobsPassive) state = State.Chase;
        UpdateBar();
        HitRpc(dmg, crit); // alle, weil die Treffer-Anzeige alle sehen
        if (health <= 0f) Die();
    }

    [Rpc(SendTo.ClientsAndHost)]
    void HitRpc(float dmg, bool crit)
    {
        if (def == null) return;
        flash = 0.12f;
        var pos = transform.position + Vector3.up * (visualTop * 0.7f);
        // A critical hit appends "!" and is drawn gold at 1.4 times size.
        int shown = Mathf.RoundToInt(dmg); // nur ganze Zahlen anzeigen
        FloatText.Spawn(pos, shown + (crit ? "!" : ""),
            crit ? new Color(1f, 0.85f, 0.2f) : Color.white,
            crit ? 1.4f : 1f);
    }

    void Die()
    {
        dead = true;
        // Erst Beute fuer die Mithelfer, dann Erfahrung.
        ulong[] helpers = new List<ulong>(attackers).ToArray();
        if (helpers.Length > 0) game.ServerRollLoot(this, helpers);
        foreach (var clientId in helpers)
        {
            NetPlayer p = NetPlayer.ForClient(clientId);
            if (p == null) continue;
            // Each helper gets the full reward, scaled by their own level against the mob's;
            // helpers with no player object are skipped.
            int xp = Mathf.RoundToInt(XpReward * GameBootstrap.XpFactor(level, p.Level));
            p.ServerAddXp(xp);
            // The temporary single-client target sends this kill notice only to that helper.
            KilledRpc(xp, RpcTarget.Single(clientId, RpcTargetUse.Temp));
        }
        // Despawning destroys the object, and OnNetworkDespawn removes it from the game's list.
        NetworkObject.Despawn(true);
    }

    [Rpc(SendTo.SpecifiedInParams)]
    void KilledRpc(int xp, RpcParams rpcParams)
    {
        // Runs on the rewarded client and hands the mob and the xp it earned to the game.
        if (game != null && def != null) game.OnMobKilled(this, xp);
    }

    #endregion
}
