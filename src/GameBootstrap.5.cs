/*
 * Builds the HUD's XP bar and level badge, the admin panel's level buttons, the start menu with
 * its login and register pages, and the server-side loot drop. The XP display shares three fields:
 * RefreshXpUi sets xpTarget, the AnimateXp coroutine moves xpShown toward it, and ApplyXpFill
 * draws xpShown. BuildXpUi must run first, because RefreshXpUi does nothing while xpFill is null.
 * Loot tables and spawn data are read from Resources on first use and then kept in fields. In the
 * menu, SubmitLogin checks the input, builds a hash and a payload, and starts networking;
 * EnterGame then saves the remembered login and builds the world and HUD.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Kleines Hardcore-MMO. Läuft als Host oder als Client, der sich
/// auf einen gemeinsamen Server verbindet.
/// </summary>
public partial class GameBootstrap : MonoBehaviour
{
    // Netzwerk
    public static GameBootstrap Instance { get; private set; }
    /// <summary>
    /// False when no NetworkManager exists. True for a host as well as a pure server.
    /// </summary>
    public static bool IsServerRunning => NetworkManager.Singleton != null && NetworkManager.Singleton.IsServer;
    public bool IsDedicated { get; private set; }
    public NetPlayer LocalNet { get; set; }
    public GameObject MobPrefab { get; private set; }
    public GameObject LootPrefab { get; private set; }
    public bool HasLocalPlayer => player != null;
    /// <summary>
    /// Reads player directly, so it throws while there is no local player; check HasLocalPlayer
    /// first.
    /// </summary>
    public Vector2 LocalPlayerPos => player.position;
    /// <summary>
    /// Packs the state into one byte: facing is ORed in unshifted, 4 is added while the squared
    /// speed is above 0.01 (speed above 0.1), and 8 while inside. For example, facing 2 while
    /// moving outdoors gives 6.
    /// </summary>
    public byte LocalPlayerAnim => (byte)(facing | (playerBody.linearVelocity.sqrMagnitude > 0.01f ? 4 : 0) | (inside ? 8 : 0));
    public string LocalPlayerName => playerName;
    public int LocalPlayerLevel => playerLevel;
    /// <summary>Die Füße des Spielers, wie UpdateInteraction sie berechnet.</summary>
    public Vector2 PlayerFeet => (Vector2)player.position - new Vector2(0f, FeetOffset);
    public bool PlayerAlive => !isDead;
    public Transform PlayerTransform => player;
    public Sprite SquareSprite => squareSprite;
    /// <summary>Friedlich: solange true, greifen die Monster niemanden an (Admin-Panel).</summary>
    public bool MobsPassive { get; private set; }

    // ---------- Level & Schaden ----------

    void BuildXpUI()
    {
        // Makes repeated calls harmless, so only one bar is ever built.
        if (xpFill != null) return;
        Sprite track = MakeGlassRect(96, 24, 0.55f, 0.25f);
        Sprite fill = MakeGlassRect(96, 24, 0.9f, 0.55f);

        // The bar is anchored to the top-left corner and is 560 wide; topInset pushes it further
        // down.
        RectTransform barRt = MakeRect("XpBar", hudPanel.transform,
            new Vector2(0, 1), new Vector2(560, 56), new Vector2(50, -(8 + topInset)));
        Image barImg = barRt.gameObject.AddComponent<Image>();
        barImg.sprite = track;
        barImg.type = Image.Type.Sliced;
        barImg.color = new Color(0.12f, 0.14f, 0.2f, 1f);
        barImg.raycastTarget = false;

        var fillGo = new GameObject("Fill", typeof(RectTransform), typeof(Image));
        xpFill = fillGo.GetComponent<RectTransform>();
        xpFill.SetParent(barRt, false);
        // The fill hangs on the bar's left edge and stretches vertically. A height delta of -12
        // leaves 6 px top and bottom, and only sizeDelta.x changes later.
        xpFill.anchorMin = new Vector2(0, 0);
        xpFill.anchorMax = new Vector2(0, 1);
        xpFill.pivot = new Vector2(0, 0.5f);
        // An 8 px left inset; with the 544 px maximum width in ApplyXpFill, a full bar also leaves
        // 8 px on the right (8 + 544 + 8 = 560).
        xpFill.anchoredPosition = new Vector2(8, 0);
        xpFill.sizeDelta = new Vector2(0, -12);
        Image fillImg = fillGo.GetComponent<Image>();
        fillImg.sprite = fill;
        fillImg.type = Image.Type.Sliced;
        fillImg.color = new Color(0.28f, 0.55f, 1f, 1f);
        fillImg.raycastTarget = false;

        // The label covers the whole bar and sits above the fill because it is created after it.
        xpText = MakeText(barRt, "", 28, Color.white, TextAnchor.MiddleCenter);
        Stretch(xpText.rectTransform, 0);
        Shadow shx = xpText.gameObject.AddComponent<Shadow>();
        shx.effectColor = new Color(0, 0, 0, 0.6f);
        shx.effectDistance = new Vector2(2, -2);

        // Level-Abzeichen rechts neben dem Balken
        RectTransform badgeRt = MakeRect("LevelBadge", hudPanel.transform,
            new Vector2(0, 1), new Vector2(200, 56), new Vector2(622, -(8 + topInset)));
        Image badge = badgeRt.gameObject.AddComponent<Image>();
        badge.sprite = track;
        badge.type = Image.Type.Sliced;
        badge.color = new Color(0.12f, 0.14f, 0.2f, 1f);
        badge.raycastTarget = false;

        levelText = MakeText(badgeRt, "", 32, new Color(0.65f, 0.8f, 1f), TextAnchor.MiddleCenter);
        Stretch(levelText.rectTransform, 0);
        Shadow shl = levelText.gameObject.AddComponent<Shadow>();
        shl.effectColor = new Color(0, 0, 0, 0.6f);
        shl.effectDistance = new Vector2(2, -2);

        // Sets xpTarget and starts AnimateXp. Because xpShown is snapped right after, the
        // coroutine finds no gap and ends after one frame.
        RefreshXpUi();
        xpShown = xpTarget; // beim Start sofort stehen, nicht von Null aus einlaufen
        ApplyXpFill();
    }

    void RefreshXpUi()
    {
        if (xpFill == null) return;
        bool cap = playerLevel >= MaxLevel;
        int need = XpForNext(playerLevel);
        // Fraction of the current level's requirement, e.g. 250 of 1,000 XP gives 0.25. At the
        // level cap the bar is shown full.
        xpTarget = cap ? 1f : Mathf.Clamp01(playerXp / (float)need);
        if (xpTarget < xpShown) xpShown = 0f; // Stufenaufstieg: Balken startet von null
        // "N0" adds the culture's thousands separators and no decimals.
        xpText.text = cap ? "MAX" : playerXp.ToString("N0") + " / " + need.ToString("N0") + " XP";
        levelText.text = "Lv. " + playerLevel.ToString("N0");
        // Stufe über der eigenen Figur mitführen (immer aktuell halten)
        if (nameMr != null)
        {
            // The text over the player's own figure is rewritten here so it shows the new level
            // straight away.
            TextMesh tm = nameMr.GetComponent<TextMesh>();
            if (tm != null) tm.text = playerName + "  Lv." + playerLevel.ToString("N0");
        }
        // At most one animation runs at a time. A later refresh only moves xpTarget, and the
        // running coroutine follows it.
        if (xpAnim == null) xpAnim = StartCoroutine(AnimateXp());
    }

    IEnumerator AnimateXp()
    {
        // Erst im nächsten Frame loslegen: so kehrt StartCoroutine nie nach dem Ende zurück und
        // überschreibt xpAnim = null nicht.
        yield return null;
        // Speed is 1.2 bar widths per second in unscaled time, so it also runs at timeScale 0. A
        // move from 0 to 1 takes about 0.83 s.
        while (Mathf.Abs(xpShown - xpTarget) > 0.001f)
        {
            xpShown = Mathf.MoveTowards(xpShown, xpTarget, 1.2f * Time.unscaledDeltaTime);
            ApplyXpFill();
            yield return null;
        }
        xpShown = xpTarget; // exakt drauf, keine Rundungs-Reste
        ApplyXpFill();
        // Clearing the handle lets the next RefreshXpUi start a fresh coroutine.
        xpAnim = null;
    }

    void ApplyXpFill()
    {
        // Width in pixels, e.g. xpShown 0.25 gives 136 of 544.
        xpFill.sizeDelta = new Vector2(544 * xpShown, -12);
        // nur sichtbar, sobald überhaupt ein Stückchen Fortschritt drin ist
        xpFill.GetComponent<Image>().enabled = xpShown > 0.005f;
    }


    // ---------- Admin: Level ----------

    void BuildAdminLevel()
    {
        AdminSection("LEVEL");
        // Each button sends an admin operation with a value through NetAdmin and writes a line to
        // the admin log.
        AdminButton("+100 XP", () => { NetAdmin(NetPlayer.AdminOp.AddXp, 100f); AdminLog("+100 XP"); });
        AdminButton("+10.000 XP", () => { NetAdmin(NetPlayer.AdminOp.AddXp, 10000f); AdminLog("+10.000 XP"); });
        AdminButton("+1 Mio XP", () => { NetAdmin(NetPlayer.AdminOp.AddXp, 1000000f); AdminLog("+1 Mio XP"); });
        // The lambdas read playerLevel when clicked, not when built, so "+1" and "+10" always
        // apply to the current local level.
        AdminButton("Level +1", () => { NetAdmin(NetPlayer.AdminOp.SetLevel, playerLevel + 1); AdminLog("Level " + (playerLevel + 1)); });
        AdminButton("Level +10", () => { NetAdmin(NetPlayer.AdminOp.SetLevel, playerLevel + 10); AdminLog("Level " + (playerLevel + 10)); });
        AdminButton("Level auf 100", () => { NetAdmin(NetPlayer.AdminOp.SetLevel, 100); AdminLog("Level 100"); });
        AdminButton("Level auf 1.000", () => { NetAdmin(NetPlayer.AdminOp.SetLevel, 1000); AdminLog("Level 1.000"); });
        AdminButton("Level auf 100.000", () => { NetAdmin(NetPlayer.AdminOp.SetLevel, 100000); AdminLog("Level 100.000"); });
        AdminButton("Level auf 1.000.000", () => { NetAdmin(NetPlayer.AdminOp.SetLevel, 1000000); AdminLog("Maximales Level"); });
        AdminButton("Level auf 1", () => { NetAdmin(NetPlayer.AdminOp.SetLevel, 1); AdminLog("Level zurückgesetzt"); });

        // The death controls are appended to the panel directly below this level block.
        BuildAdminDeath();
    }

    // ---------- Beute: Tabellen ----------

    /// <summary>Beutetabelle des Mobs aus loot.json, Fallback "default".</summary>
    LootTable LootTableFor(string mobId)
    {
        // Loaded only once. The dictionary is created before reading, so a missing or broken file
        // is not read again and leaves every lookup empty.
        if (lootTables == null)
        {
            lootTables = new Dictionary<string, LootTable>();
            TextAsset ta = Resources.Load<TextAsset>("loot");
            if (ta == null) { Debug.LogError("loot.json fehlt in Assets/Resources!"); }
            else
            {
                LootData data = JsonUtility.FromJson<LootData>(ta.text);
                // When a mob id appears twice, the later table replaces the earlier one.
                foreach (LootTable t in data.tables) lootTables[t.mob] = t;
            }
        }
        LootTable one;
        if (lootTables.TryGetValue(mobId, out one)) return one;
        // HashSet.Add returns true only on the first insert, so the warning is logged once per mob
        // id. The "loot:" prefix keeps these keys apart from any other entries in warnedMobs.
        if (warnedMobs.Add("loot:" + mobId))
            Debug.LogWarning("Beute: Keine Tabelle für '" + mobId + "' in loot.json, nehme 'default'.");
        // If "default" is also missing, one stays null.
        lootTables.TryGetValue("default", out one);
        return one; // bei kaputter/fehlender Datei null → es fällt nichts
    }


    // ---------- Spawn‑Ringe ----------

    /// <summary>Welche Mobs in einem Spawn‑Ring erscheinen (gibt die id zurück).</summary>
    string PickRingMob(int ring)
    {
        if (!spawnDataLoaded)
        {
            // The flag is set before loading, so a missing file is warned about only once and is
            // not retried.
            spawnDataLoaded = true;
            TextAsset ta = Resources.Load<TextAsset>("spawns");
            if (ta == null) Debug.LogWarning("spawns.json fehlt in Assets/Resources, nehme die Monster aus world.json.");
            else spawnData = JsonUtility.FromJson<SpawnData>(ta.text);
        }
        // Rings beyond the spawns.json list, or a missing file, fall back to the ring's single mob
        // from world.json.
        if (spawnData != null && spawnData.rings != null && ring < spawnData.rings.Length)
        {
            // An empty or missing mobs list returns null and also falls through to the fallback.
            string picked = PickWeighted(spawnData.rings[ring].mobs);
            if (picked != null) return picked;
        }
        return world.rings[ring].mob;
    }

    /// <summary>Wählt aus einer gewichteten Liste (id, w) zufällig.</summary>
    static string PickWeighted(LootPick[] list)
    {
        // Null tells callers that nothing could be picked.
        if (list == null || list.Length == 0) return null;
        float total = 0f;
        // Negative weights count as zero.
        foreach (LootPick e in list) total += Mathf.Max(0f, e.w);
        // r lies between 0 and total. Example with weights 3 and 1: total 4; r = 2.5 leaves -0.5
        // after the first entry, so the first is picked; r = 3.5 leaves 0.5, then -0.5, so the
        // second is picked.
        float r = Random.value * total;
        foreach (LootPick e in list)
        {
            r -= Mathf.Max(0f, e.w);
            if (r < 0f) return e.id;
        }
        // Reached when r equals total, or when every weight is zero (r stays 0 and never drops
        // below it); the last id is then returned.
        return list[list.Length - 1].id;
    }

    // ---------- Beute: Drop ----------

    /// <summary>Server: lässt die zufälligen Items des besiegten Mobs zu Boden fallen.</summary>
    public void ServerRollLoot(Mob m, ulong[] attackers)
    {
        // Grauer Name: Beute gibt es nur, wenn mindestens ein Mitkämpfer
        // für diesen Mob noch XP bekommt (XP-Faktor > 0).
        bool anyConnected = false;
        // Attackers without a NetPlayer are skipped. An empty array means no drop at all.
        foreach (ulong ai in attackers)
        {
            NetPlayer ap = NetPlayer.ForClient(ai);
            if (ap != null && XpFactor(m.level, ap.Level) > 0f) { anyConnected = true; break; }
        }
        if (!anyConnected)
        {
            Debug.Log("Beute: " + m.def.name + " Lv." + m.level + " ist für alle Mitkämpfer zu schwach (grauer Name), nichts fällt.");
            return;
        }

        LootTable table = LootTableFor(m.def.id);
        if (table == null) return; // erste Ladefehler sind bereits im Log
        // Gives at least one roll even when maxDrops is 0 or negative.
        int max = Mathf.Max(1, table.maxDrops);
        string label = m.def.name + " Lv." + m.level;
        for (int i = 0; i < max; i++)
        {
            // Every roll is independent; e.g. dropChance 0.3 with maxDrops 3 gives 0.9 items on
            // average.
            if (Random.value >= table.dropChance)
            {
                Debug.Log("Beute: " + label + " – Pech, kein Drop.");
                continue; 
            }
            string id = PickWeighted(table.items);
            // An unknown or missing id costs that roll; the loop goes on with the next.
            if (id == null || ItemDb.Get(id) == null)
            {
                Debug.LogWarning("Beute: Item '" + id + "' fehlt in items.json");
                continue;
            }
            Rarity r;
            // The rarity is picked by name; null or an unknown name gives Common.
            if (!System.Enum.TryParse(PickWeighted(table.rarities), out r)) r = Rarity.Common;
            // Scatters the item within 0.6 units of the mob so several drops do not stack.
            Vector2 pos = (Vector2)m.transform.position + Random.insideUnitCircle * 0.6f;
            NetLoot.Spawn(this, id, r, Random.Range(int.MinValue, int.MaxValue), pos);
            // RarityNames is indexed by the enum's integer value.
            Debug.Log("Beute: " + m.def.name + " lässt " + id + " ("
                      + ItemDb.RarityNames[(int)r] + ") fallen.");
        }
    }

    // ---------- Inventar ----------

    public bool HasFreeBagSlot
    {
        // A linear scan; an empty bag counts as full.
        get { foreach (InvSlot s in bagSlots) if (s.item == null) return true; return false; }
    }

    /// <summary>
    /// Pickup needs a living player outdoors with at least one empty bag slot.
    /// </summary>
    public bool CanPickUpLoot => player != null && PlayerAlive && !inside && HasFreeBagSlot;

    // ---------- Startmenü ----------

    void BuildMenu(Transform canvas)
    {
        // These sprites are stored in fields because MakeMenuField, MakeMenuToggle and
        // MakeMenuButton read them, so they must exist before those helpers run.
        menuFieldSprite = MakeGlassRect(96, 26, 0.85f, 0.25f);
        menuCardSprite = MakeGlassRect(256, 72, 0.1f, 0.35f);
        menuBtnSprite = MakeGlassRect(96, 30, 0.5f, 0.5f);

        menuPanel = new GameObject("Menu", typeof(RectTransform));
        Stretch(menuPanel.GetComponent<RectTransform>(), 0);
        menuPanel.transform.SetParent(canvas, false);

        Text title = MakeText(menuPanel.transform, "MEIN SPIEL", 110, Color.white, TextAnchor.MiddleCenter);
        Place(title.rectTransform, new Vector2(0.5f, 0.5f), new Vector2(1000, 160), new Vector2(0, 640));
        AddShadow(title);
        Text sub = MakeText(menuPanel.transform, "Hardcore-MMO · nur ein Leben", 40,
            new Color(1, 1, 1, 0.75f), TextAnchor.MiddleCenter);
        Place(sub.rectTransform, new Vector2(0.5f, 0.5f), new Vector2(1000, 60), new Vector2(0, 545));

        RectTransform card = MakeRect("Card", menuPanel.transform, new Vector2(0.5f, 0.5f),
            new Vector2(920, 960), new Vector2(0, 20));
        Image cardImg = card.gameObject.AddComponent<Image>();
        cardImg.sprite = menuCardSprite;
        cardImg.type = Image.Type.Sliced;
        cardImg.color = new Color(0.92f, 0.97f, 1f, 0.35f);

        // The "remember" option defaults to on when nothing has been saved yet.
        bool remember = PlayerPrefs.GetInt(PrefRemember, 1) == 1;
        string savedName = PlayerPrefs.GetString(PrefName, ""); // bisheriger Schlüssel

        loginPage = MakePage(card, "ANMELDEN");
        loginName = MakeMenuField(loginPage.transform, "Name", new Vector2(0, 220));
        loginName.characterLimit = 16;
        loginPass = MakeMenuField(loginPage.transform, "Passwort", new Vector2(0, 70));
        loginPass.contentType = InputField.ContentType.Password;
        loginPass.characterLimit = 64;
        loginRemember = MakeMenuToggle(loginPage.transform, "Name und Passwort merken",
                                       new Vector2(0, -60), remember);
        MakeMenuButton(loginPage.transform, "ANMELDEN", new Vector2(0, -200),
                       new Vector2(780, 130), new Color(0.25f, 0.62f, 0.36f),
                       () => SubmitLogin(false, false));
        MakeMenuLink(loginPage.transform, "Noch kein Konto?  <b>Konto erstellen</b>",
                     new Vector2(0, -350), () => ShowMenuPage(true));
        MakeMenuLink(loginPage.transform, "Ohne Server?  <b>Als Host spielen</b>",
                     new Vector2(0, -435), () => SubmitLogin(false, true));

        loginName.text = savedName;
        // Only the hash is stored, never the password. The field shows a placeholder text, and the
        // flag tells SubmitLogin to send the stored hash.
        if (remember && savedName.Length > 0 && PlayerPrefs.HasKey(PrefHash))
        {
            loginPass.text = "gespeichert";
            usingSavedLogin = true;
        }
        // The listener is added only after the placeholder is set, so filling it in does not clear
        // the flag. Any edit to the password drops the saved hash.
        loginPass.onValueChanged.AddListener(_ => usingSavedLogin = false);
        loginName.onValueChanged.AddListener(_ =>
        {
            // The hash is built from the name as well, so a new name makes the saved hash useless
            // and the placeholder is cleared.
            if (usingSavedLogin) { usingSavedLogin = false; loginPass.text = ""; }
        });

        registerPage = MakePage(card, "KONTO ERSTELLEN");
        regName = MakeMenuField(registerPage.transform, "Name (3–16 Zeichen)", new Vector2(0, 240));
        regName.characterLimit = 16;
        regPass = MakeMenuField(registerPage.transform, "Passwort (mind. 4 Zeichen)", new Vector2(0, 100));
        regPass.contentType = InputField.ContentType.Password;
        regPass.characterLimit = 64;
        regPass2 = MakeMenuField(registerPage.transform, "Passwort wiederholen", new Vector2(0, -40));
        regPass2.contentType = InputField.ContentType.Password;
        regPass2.characterLimit = 64;
        regRemember = MakeMenuToggle(registerPage.transform, "Name und Passwort merken",
                                     new Vector2(0, -160), remember);
        MakeMenuButton(registerPage.transform, "KONTO ERSTELLEN", new Vector2(0, -290),
                       new Vector2(780, 130), new Color(0.22f, 0.48f, 0.88f),
                       () => SubmitLogin(true, false));
        MakeMenuLink(registerPage.transform, "Schon ein Konto?  <b>Anmelden</b>",
                     new Vector2(0, -410), () => ShowMenuPage(false));

        // With no saved name the register page opens first.
        ShowMenuPage(savedName.Length == 0);

        // menuStatus is created after ShowMenuPage has already called MenuStatus, which is why
        // MenuStatus checks for null.
        menuStatus = MakeText(menuPanel.transform, "", 40, new Color(1f, 0.85f, 0.5f), TextAnchor.MiddleCenter);
        Place(menuStatus.rectTransform, new Vector2(0.5f, 0.5f), new Vector2(1000, 110), new Vector2(0, -540));
        AddShadow(menuStatus);
    }

    void ShowMenuPage(bool register)
    {
        // A name typed on one page is copied to the other, but only into an empty field.
        if (register && regName.text.Length == 0) regName.text = loginName.text;
        if (!register && loginName.text.Length == 0) loginName.text = regName.text;
        loginPage.SetActive(!register);
        registerPage.SetActive(register);
        MenuStatus("");
    }

    void SubmitLogin(bool register, bool host)
    {
        // Blocks a second submit while a connection attempt is under way.
        if (connecting) return;
        string name = (register ? regName.text : loginName.text).Trim();
        if (!AccountStore.ValidName(name))
        {
            MenuStatus("Name: 3–16 Zeichen, nur Buchstaben, Zahlen, _ und -");
            return;
        }
        string hash;
        if (register)
        {
            if (regPass.text.Length < 4)
            {
                MenuStatus("Passwort: mindestens 4 Zeichen");
                return;
            }
            if (regPass.text != regPass2.text)
            {
                MenuStatus("Die beiden Passwörter sind nicht gleich");
                return;
            }
            // Only the hash of name and password goes into the payload.
            hash = AccountStore.ClientHash(name, regPass.text);
        }
        else if (usingSavedLogin)
        {
            hash = PlayerPrefs.GetString(PrefHash, "");
        }
        else
        {
            if (loginPass.text.Length < 4)
            {
                MenuStatus("Passwort: mindestens 4 Zeichen");
                return;
            }
            hash = AccountStore.ClientHash(name, loginPass.text);
        }

        playerName = name;
        pendingHash = hash;
        pendingRemember = (register ? regRemember : loginRemember).isOn;

        // Host play uses Auto mode instead of Login or Register.
        AccountStore.LoginMode mode = host ? AccountStore.LoginMode.Auto
            : (register ? AccountStore.LoginMode.Register : AccountStore.LoginMode.Login);
        loginPayload = AccountStore.MakePayload(mode, name, hash);

        string ip = DefaultServerIp;
        connecting = true;
        MenuStatus(host ? "Starte Host ..." : (register ? "Erstelle Konto ..." : "Melde an ..."));

        // When StartNetwork returns false, nothing more happens here.
        if (!StartNetwork(host ? NetMode.Host : NetMode.Client, ip)) return;

        if (host) EnterGame();
        // Client: wartet auf die Antwort des Servers
    }

    void EnterGame()
    {
        // Makes a second call harmless once the player exists.
        if (player != null) return;
        connecting = false;
        // The name is always saved; the hash only when remember is on, and otherwise it is
        // deleted.
        PlayerPrefs.SetString(PrefName, playerName);
        PlayerPrefs.SetInt(PrefRemember, pendingRemember ? 1 : 0);
        if (pendingRemember && !string.IsNullOrEmpty(pendingHash))
            PlayerPrefs.SetString(PrefHash, pendingHash);
        else
            PlayerPrefs.DeleteKey(PrefHash);
        PlayerPrefs.Save();

        menuPanel.SetActive(false);
        BuildWorld();
        // The HUD goes on the same canvas the menu was placed under.
        BuildHud(menuPanel.transform.parent);
        StartCoroutine(ZoneLoop());
        StartCoroutine(ChestButtonGuard());
        StartCoroutine(PlayerSortGuard());
    }

    void MenuStatus(string s) { if (menuStatus != null) menuStatus.text = s; }

    // ----- Menü-Bausteine (dasselbe Glas-Design wie das HUD) -----

    GameObject MakePage(Transform card, string heading)
    {
        GameObject page = new GameObject(heading, typeof(RectTransform));
        page.transform.SetParent(card, false);
        Stretch(page.GetComponent<RectTransform>(), 0);
        Text t = MakeText(page.transform, heading, 56, Color.white, TextAnchor.MiddleCenter);
        Place(t.rectTransform, new Vector2(0.5f, 0.5f), new Vector2(800, 90), new Vector2(0, 385));
        AddShadow(t);
        return page;
    }

    InputField MakeMenuField(Transform parent, string placeholder, Vector2 pos)
    {
        RectTransform rt = MakeRect("Field", parent, new Vector2(0.5f, 0.5f),
                                    new Vector2(780, 120), pos);
        Image bg = rt.gameObject.AddComponent<Image>();
        bg.sprite = menuFieldSprite;
        bg.type = Image.Type.Sliced;
        bg.color = new Color(1, 1, 1, 0.95f);
        InputField field = rt.gameObject.AddComponent<InputField>();
        field.targetGraphic = bg;
        Text text = MakeText(rt, "", 46, new Color(0.1f, 0.12f, 0.16f), TextAnchor.MiddleLeft);
        Text hint = MakeText(rt, placeholder, 46, new Color(0.1f, 0.12f, 0.16f, 0.45f), TextAnchor.MiddleLeft);
        Stretch(text.rectTransform, 30);
        Stretch(hint.rectTransform, 30);
        field.textComponent = text;
        field.placeholder = hint;
        return field;
    }

    Toggle MakeMenuToggle(Transform parent, string label, Vector2 pos, bool on)
    {
        RectTransform rt = MakeRect("Toggle", parent, new Vector2(0.5f, 0.5f),
                                    new Vector2(780, 80), pos);
        // The transparent image is the hit area for clicks on the box and the label.
        rt.gameObject.AddComponent<Image>().color = Color.clear; // nur die Klickfläche
        RectTransform box = MakeRect("Box", rt, new Vector2(0, 0.5f),
                                     new Vector2(64, 64), new Vector2(10, 0));
        Image boxImg = box.gameObject.AddComponent<Image>();
        boxImg.sprite = menuFieldSprite;
        boxImg.type = Image.Type.Sliced;
        boxImg.color = new Color(1, 1, 1, 0.95f);
        Image check = MakeRect("Check", box, new Vector2(0.5f, 0.5f),
                               new Vector2(38, 38), Vector2.zero).gameObject.AddComponent<Image>();
        check.sprite = menuFieldSprite;
        check.type = Image.Type.Sliced;
        check.color = new Color(0.25f, 0.62f, 0.36f);
        Text l = MakeText(rt, label, 40, Color.white, TextAnchor.MiddleLeft);
        Place(l.rectTransform, new Vector2(0, 0.5f), new Vector2(680, 80), new Vector2(100, 0));
        AddShadow(l);
        Toggle toggle = rt.gameObject.AddComponent<Toggle>();
        toggle.targetGraphic = boxImg;
        // The check image is shown only while the toggle is on.
        toggle.graphic = check;
        toggle.isOn = on;
        return toggle;
    }

    void MakeMenuButton(Transform parent, string text, Vector2 pos, Vector2 size,
                        Color color, UnityEngine.Events.UnityAction onClick)
    {
        RectTransform rt = MakeRect(text + "Button", parent, new Vector2(0.5f, 0.5f), size, pos);
        Image img = rt.gameObject.AddComponent<Image>();
        img.sprite = menuBtnSprite;
        img.type = Image.Type.Sliced;
        img.color = color;
        Button b = rt.gameObject.AddComponent<Button>();
        b.targetGraphic = img;
        ColorBlock cb = b.colors;
        cb.pressedColor = new Color(0.75f, 0.75f, 0.75f, 1f);
        cb.fadeDuration = 0.08f;
        b.colors = cb;
        b.onClick.AddListener(onClick);
        // Tall buttons (over 110, such as the 130 main buttons) get size 52 text, smaller ones 40.
        Text t = MakeText(rt, text, size.y > 110 ? 52 : 40, Color.white, TextAnchor.MiddleCenter);
        Stretch(t.rectTransform, 0);
        AddShadow(t);
    }

    /// <summary>Textknopf ohne Fläche (z.B. „Konto erstellen")</summary>
    GameObject MakeMenuLink(Transform parent, string text, Vector2 pos, UnityEngine.Events.UnityAction onClick)
    {
        RectTransform rt = MakeRect("Link", parent, new Vector2(0.5f, 0.5f),
                                    new Vector2(780, 80), pos);
        // The transparent image gives the link a clickable area without drawing anything.
        rt.gameObject.AddComponent<Image>().color = Color.clear;
        rt.gameObject.AddComponent<Button>().onClick.AddListener(onClick);
        Text t = MakeText(rt, text, 40, new Color(1, 1, 1, 0.9f), TextAnchor.MiddleCenter);
        // Rich text lets the <b> tags in link labels render as bold.
        t.supportRichText = true;
        Stretch(t.rectTransform, 0);
        AddShadow(t);
        return rt.gameObject;
    }

    static void AddShadow(Text t)
    {
        // One shared shadow style for the menu texts; it is slightly softer and lower than the XP
        // bar's shadow.
        Shadow s = t.gameObject.AddComponent<Shadow>();
        s.effectColor = new Color(0, 0, 0, 0.55f);
        s.effectDistance = new Vector2(2, -3);
    }
}
