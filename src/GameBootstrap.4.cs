/*
 * Builds and drives several pieces of the game's client UI and state: the chest loot window, the
 * death screen, auto-attack, equipment drawn on the figure, item info, admin buttons, and level
 * and XP math. Server messages about inventory, items and chests are applied to the bag and
 * equipment slots and to the chests list. Messages that arrive before the bag slots and player
 * exist are queued, and FlushPendingNet replays them later. LateUpdate is the per-frame entry
 * point. It lazily builds the XP and death UI, redraws equipment layers and stat totals, and tries
 * an attack. The loot window shares openChest, nearChest and selectedItem with the chest
 * callbacks, and CloseLoot is the one place that restores the HUD.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public partial class GameBootstrap : MonoBehaviour
{
    // ------- Kisten -------

    private void BuildLootUI(Transform canvas)
    {
        // Builds the loot window once, under the given canvas, and leaves it hidden at the end;
        // OpenLoot shows it and RefreshLoot fills it.
        lootRoot = new GameObject("Loot", typeof(RectTransform));
        RectTransform root = lootRoot.GetComponent<RectTransform>();
        root.SetParent(canvas, false);
        Stretch(root, 0f);

        // A full-screen dimmed button behind the panel, so tapping outside the panel closes the
        // window.
        RectTransform dim = new GameObject("Dim", typeof(RectTransform), typeof(Image), typeof(Button)).GetComponent<RectTransform>();
        dim.SetParent(root, false);
        Stretch(dim, 0f);
        dim.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.55f);
        Button dimBtn = dim.GetComponent<Button>();
        dimBtn.transition = Selectable.Transition.None;
        dimBtn.onClick.AddListener(CloseLoot);

        RectTransform panel = new GameObject("Panel", typeof(RectTransform), typeof(Image)).GetComponent<RectTransform>();
        panel.SetParent(root, false);
        panel.anchorMin = Vector2.zero;
        panel.anchorMax = Vector2.one;
        panel.offsetMin = new Vector2(40f, 90f);
        // The panel is inset 40 on each side and 90 at the bottom; at the top it is inset 90 plus
        // topInset.
        panel.offsetMax = new Vector2(-40f, -(90f + topInset));
        Image panelImg = panel.GetComponent<Image>();
        panelImg.sprite = panelSprite;
        panelImg.type = Image.Type.Sliced;
        panelImg.color = new Color(0.92f, 0.97f, 1f, 0.7f);

        Text lootHead = MakeText(panel, "KISTE", 56, Color.white, TextAnchor.MiddleCenter);
        Place(lootHead.rectTransform, new Vector2(0.5f, 1f), new Vector2(600f, 100f), new Vector2(0f, -35f));

        RectTransform close = MakeGlassButton(panel, "Close", new Vector2(1f, 1f), new Vector2(-30f, -25f), 100f, delegate { CloseLoot(); });
        // The close icon is two thin bars of the same size, turned +45 and -45 degrees to form an
        // X.
        Image x1 = AddImage(close, "X1", squareSprite, symbolColor, new Vector2(46f, 7f), Vector2.zero);
        Image x2 = AddImage(close, "X2", squareSprite, symbolColor, new Vector2(46f, 7f), Vector2.zero);
        x1.rectTransform.localRotation = Quaternion.Euler(0f, 0f, 45f);
        x2.rectTransform.localRotation = Quaternion.Euler(0f, 0f, -45f);

        lootTitle = MakeText(panel, "WAREN", 40, Color.white, TextAnchor.MiddleLeft);
        Place(lootTitle.rectTransform, new Vector2(0f, 1f), new Vector2(500f, 60f), new Vector2(60f, -150f));
        lootTimer = MakeText(panel, "", 40, new Color(1f, 0.85f, 0.4f), TextAnchor.MiddleRight);
        Place(lootTimer.rectTransform, new Vector2(1f, 1f), new Vector2(500f, 60f), new Vector2(-60f, -150f));

        RectTransform scroll = new GameObject("Scroll", typeof(RectTransform), typeof(Image), typeof(RectMask2D), typeof(ScrollRect)).GetComponent<RectTransform>();
        scroll.SetParent(panel, false);
        scroll.anchorMin = Vector2.zero;
        scroll.anchorMax = Vector2.one;
        // The scroll area leaves 220 units at the top for the headings and 470 at the bottom for
        // the detail text, the message line and the two buttons.
        scroll.offsetMin = new Vector2(40f, 470f);
        scroll.offsetMax = new Vector2(-40f, -220f);
        // The image is almost fully transparent but still takes raycasts, so drags on empty space
        // between cells reach the ScrollRect.
        scroll.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.01f);
        ScrollRect sv = scroll.GetComponent<ScrollRect>();
        sv.horizontal = false;
        sv.movementType = ScrollRect.MovementType.Clamped;

        GameObject contentGo = new GameObject("Content", typeof(RectTransform), typeof(GridLayoutGroup), typeof(ContentSizeFitter));
        lootContent = contentGo.GetComponent<RectTransform>();
        lootContent.SetParent(scroll, false);
        // Content is anchored to the top edge, stretched to full width, with a top pivot. The
        // ContentSizeFitter sets its height from the grid, so it grows downward as rows are added.
        lootContent.anchorMin = new Vector2(0f, 1f);
        lootContent.anchorMax = new Vector2(1f, 1f);
        lootContent.pivot = new Vector2(0.5f, 1f);
        lootContent.anchoredPosition = Vector2.zero;
        GridLayoutGroup glg = contentGo.GetComponent<GridLayoutGroup>();
        glg.cellSize = new Vector2(RadarSize, RadarSize);
        glg.spacing = new Vector2(20f, 20f);
        glg.padding = new RectOffset(BagRows, BagRows, 10, 10);
        glg.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
        // Three cells per row; for example, 7 items give three rows, the last holding one cell.
        glg.constraintCount = 3;
        glg.childAlignment = TextAnchor.UpperCenter;
        contentGo.GetComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;

        sv.content = lootContent;
        sv.viewport = scroll;

        lootDetail = MakeText(panel, "", 34, Color.white, TextAnchor.UpperLeft);
        lootDetail.supportRichText = true;
        Place(lootDetail.rectTransform, new Vector2(0.5f, 0f), new Vector2(900f, 240f), new Vector2(0f, 215f));
        lootMsg = MakeText(panel, "", 34, new Color(1f, 0.55f, 0.4f), TextAnchor.MiddleCenter);
        Place(lootMsg.rectTransform, new Vector2(0.5f, 0f), new Vector2(900f, 50f), new Vector2(0f, 155f));

        RectTransform takeR = MakePill(panel, "Take", "Nehmen", new Vector2(0.5f, 0f), new Vector2(430f, 110f), new Vector2(-225f, 35f), delegate { TakeSelected(); });
        takeBtn = takeR.GetComponent<Button>();
        // Take All sends -1 in place of an item uid; see TakeAll.
        MakePill(panel, "TakeAll", "Alles nehmen", new Vector2(0.5f, 0f), new Vector2(430f, 110f), new Vector2(225f, 35f), delegate { TakeAll(); });

        lootRoot.SetActive(false);
    }

    private void OpenLoot()
    {
        // Opens the chest the player currently stands near; with no near chest nothing changes.
        if (nearChest == null) return;
        openChest = nearChest;
        selectedItem = null;
        // While the window is open, the chest button, HUD, name and overhead bar are hidden and
        // the stick is reset. CloseLoot undoes this only if a chest was open.
        chestBtn.SetActive(false);
        joystick.ResetStick();
        hudPanel.SetActive(false);
        if (nameMr != null) nameMr.enabled = false;
        SetOverheadBar(false);
        lootRoot.SetActive(true);
        lootMsg.text = "";
        RefreshLoot();
        // Any previous timer coroutine is stopped first, so only one coroutine writes lootTimer.
        if (lootTimerRoutine != null) StopCoroutine(lootTimerRoutine);
        lootTimerRoutine = StartCoroutine(LootTimerRoutine());
    }

    // Nur wenn eine Kiste offen war, kommt das HUD zurück.
    private void CloseLoot()
    {
        // The flag is read before openChest is cleared. Otherwise the HUD would never come back,
        // and closing an already closed window would still show it.
        bool wasOpen = openChest != null;
        openChest = null;
        selectedItem = null;
        if (lootRoot != null) lootRoot.SetActive(false);
        if (wasOpen)
        {
            hudPanel.SetActive(true);
            if (nameMr != null) nameMr.enabled = true;
            SetOverheadBar(true);
        }
        // The chest button reappears only while a chest is near and the player is alive.
        if (chestBtn != null) chestBtn.SetActive(nearChest != null && !isDead);
    }

    private IEnumerator LootTimerRoutine()
    {
        // Runs until openChest becomes null, which CloseLoot does, and updates the countdown four
        // times a second.
        while (openChest != null)
        {
            int s = Mathf.CeilToInt(openChest.remaining);
            // Formats whole seconds rounded up as m:ss; for example, remaining 124.3 gives s = 125
            // and the text ends in 2:05.
            lootTimer.text = "verschwindet in " + (s / 60) + ":" + (s % 60).ToString("00");
            yield return new WaitForSeconds(0.25f);
        }
    }

    // Die Zeit der Kiste ist abgelaufen.
    public void ChestExpired(DeathChest c)
    {
        // Only removes the chest from the list and closes the window if it is the open one; this
        // method does not destroy the chest object.
        chests.Remove(c);
        if (openChest == c) CloseLoot();
        AdminLog("Eine Kiste ist verschwunden");
    }

    private void RefreshLoot()
    {
        if (openChest == null) return;
        // Rebuilds the grid from scratch on every call by destroying all old cells, then adding
        // one cell per item in chest order.
        for (int i = lootContent.childCount - 1; i >= 0; i--) Destroy(lootContent.GetChild(i).gameObject);
        lootTitle.text = "INHALT (" + openChest.items.Count + ")";
        foreach (Item it in openChest.items)
        {
            // The click handler gets its own copy of the item.
            Item captured = it;
            GameObject cell = new GameObject("Cell", typeof(RectTransform), typeof(Image), typeof(Button));
            cell.transform.SetParent(lootContent, false);
            Image bg = cell.GetComponent<Image>();
            bg.sprite = slotSprite;
            bg.type = Image.Type.Sliced;
            // The selected item's cell gets a light blue background; all others get glassTint.
            bg.color = (it == selectedItem) ? new Color(0.55f, 0.8f, 1f, 1f) : glassTint;
            cell.GetComponent<Button>().onClick.AddListener(delegate { SelectLootItem(captured); });
            RectTransform rt = cell.GetComponent<RectTransform>();
            // Icon and name ignore raycasts, so taps land on the cell's Button.
            AddImage(rt, "Icon", it.IconSprite(squareSprite), it.TintColor, new Vector2(140f, 140f), new Vector2(0f, 30f)).raycastTarget = false;
            Text nm = MakeText(rt, it.name, 28, it.HasArt ? it.RarityColor : Color.white, TextAnchor.LowerCenter);
            Stretch(nm.rectTransform, 10f);
            nm.raycastTarget = false;
        }
        UpdateLootDetail();
    }

    private void SelectLootItem(Item it)
    {
        // Selecting an item rebuilds the whole grid so the highlight moves, and clears any old
        // message such as a full-bag warning.
        selectedItem = it;
        lootMsg.text = "";
        RefreshLoot();
    }

    private void UpdateLootDetail()
    {
        // Without a selection the Take button is disabled, and a hint is shown instead of item
        // details.
        if (selectedItem == null)
        {
            lootDetail.text = "<color=#dddddd>Tippe einen Gegenstand an, um ihn anzusehen.</color>";
            takeBtn.interactable = false;
            return;
        }
        takeBtn.interactable = true;
        Item it = selectedItem;
        string hex = "#" + ColorUtility.ToHtmlStringRGB(it.RarityColor);
        string head = "<size=40><b><color=" + hex + ">" + it.name + "</color></b></size>";
        // Items with art show their rarity and stat lines, with bonus lines in green; any other
        // item is labelled Material.
        if (it.HasArt)
        {
            head += "   <color=" + hex + ">" + ItemDb.RarityNames[(int)it.rarity] + "</color>\n";
            foreach (StatLine sl in it.stats)
                head += (sl.IsBonus ? "<color=#a8f0a8>" : "<color=#ffffff>") + sl.Text() + "</color>   ";
        }
        else head += "\nMaterial";
        lootDetail.text = head;
    }

    private void TakeSelected()
    {
        // Only sends a request; the item leaves the chest when the server answers through
        // OnChestItemTaken.
        if (openChest == null || selectedItem == null || LocalNet == null) return;
        // The free-slot check runs on the client before the request, so a full bag only shows the
        // message and nothing is sent.
        if (!HasFreeBagSlot) { lootMsg.text = "Rucksack ist voll!"; return; }
        lootMsg.text = "";
        LocalNet.ChestTakeRpc(openChest.id, selectedItem.uid);
    }

    private void TakeAll()
    {
        if (openChest == null || LocalNet == null) return;
        if (!HasFreeBagSlot) { lootMsg.text = "Rucksack ist voll!"; return; }
        lootMsg.text = "";
        // -1 stands in for the item uid in this request, with the same bag check as TakeSelected.
        LocalNet.ChestTakeRpc(openChest.id, -1);
    }

    // Meldet jede Kiste pro Bild; "nicht nah" löscht nur die eigene Kiste.
    public void ChestProximity(DeathChest chest, bool near)
    {
        // When several chests are near in one frame, the last to report wins. A chest that reports
        // not near only clears nearChest if it is that chest, so it cannot clear another chest's
        // claim.
        if (near) nearChest = chest;
        else if (nearChest == chest) nearChest = null;
    }

    private RectTransform MakePill(Transform parent, string name, string label, Vector2 anchor, Vector2 size, Vector2 pos, UnityEngine.Events.UnityAction onClick)
    {
        // Builds a labelled pill button: a sliced glass image as target graphic, a white
        // highlight, a grey pressed colour and an 0.08 second fade, with the label stretched over
        // it.
        RectTransform bt = MakeRect(name, parent, anchor, size, pos);
        Image bi = bt.gameObject.AddComponent<Image>();
        bi.sprite = MakeGlassRect(96, 26, 0.5f, 0.5f); bi.type = Image.Type.Sliced;
        bi.color = new Color(0.4f, 0.55f, 0.85f);
        Button b = bt.gameObject.AddComponent<Button>();
        b.targetGraphic = bi;
        ColorBlock cb = b.colors;
        cb.highlightedColor = Color.white; cb.pressedColor = new Color(0.7f, 0.7f, 0.7f);
        cb.fadeDuration = 0.08f;
        b.colors = cb;
        b.onClick.AddListener(onClick);
        Stretch(MakeText(bt, label, 48, Color.white).rectTransform);
        return bt;
    }

    // ------- Tod -------

    private void BuildDeathUI()
    {
        deathRoot = new GameObject("Death", typeof(RectTransform), typeof(Image), typeof(CanvasGroup));
        RectTransform root = deathRoot.GetComponent<RectTransform>();
        // The death screen sits beside hudPanel under the same parent, so it is not hidden
        // together with the HUD.
        root.SetParent(hudPanel.transform.parent, false);
        Stretch(root);
        deathRoot.GetComponent<Image>().color = new Color(0.2f, 0f, 0f, 0.75f);
        // The CanvasGroup's alpha is what DeathFade ramps up.
        deathGroup = deathRoot.GetComponent<CanvasGroup>();
        Text head = MakeText(root, "DU BIST GESTORBEN", 84, new Color(1f, 0.4f, 0.35f));
        Place(head.rectTransform, new Vector2(0.5f, 0.5f), new Vector2(1000f, 140f), new Vector2(0f, 260f));
        AddShadow(head);
        deathInfo = MakeText(root, "Nach der Wiederbelebung beginnst du wieder auf Stufe 1.\nRucksack und Ausrüstung liegen in einer Kiste dort, wo du gefallen bist.", 40, Color.white);
        Place(deathInfo.rectTransform, new Vector2(0.5f, 0.5f), new Vector2(960f, 220f), new Vector2(0f, 60f));
        MakeMenuButton(root, "WIEDERBELEBEN", new Vector2(0f, -200f), new Vector2(700f, 130f),
            new Color(0.25f, 0.62f, 0.36f), delegate { if (LocalNet != null) LocalNet.RequestRespawnRpc(); });
        // Wer schon tot geladen wurde, sieht den Bildschirm sofort.
        deathRoot.SetActive(isDead);
    }

    private void SetDead(bool dead)
    {
        // isDead is stored even before the death UI exists; BuildDeathUI later reads it to show
        // the screen at once.
        isDead = dead;
        if (deathRoot == null) return;
        deathRoot.SetActive(dead);
        if (!dead) return;
        joystick.ResetStick();
        // Dying closes any open loot window and resets the stick.
        CloseLoot();
        // Moves the death screen to the last sibling so it draws above the other UI.
        deathRoot.transform.SetAsLastSibling();
        StartCoroutine(DeathFade());
    }

    private IEnumerator DeathFade()
    {
        // Fades in over about 0.6 seconds of frame time. The last line forces full opacity,
        // because the loop stops just below 1.
        for (float t = 0f; t < 1f; t += Time.deltaTime / 0.6f) { deathGroup.alpha = t; yield return null; }
        deathGroup.alpha = 1f;
    }

    // ------- Kampf -------

    // Schlägt den nächsten Mob in Reichweite; Reichweite und Tempo prüft der Server selbst.
    private void AutoAttack()
    {
        // Runs every frame from LateUpdate and returns early while dead, while inside is set, or
        // while not connected.
        if (isDead || inside || LocalNet == null) return;
        // Angriffstempo aus dem getragenen Gear verkürzt die Pause wie auf dem Server.
        GetTotals().TryGetValue("Angriffstempo", out float tempo);
        // The wait between attacks shrinks with attack speed from gear: with no Angriffstempo
        // total it is AttackCooldown; with a total equal to NetPlayer.StartHealth it is half of
        // that.
        if (Time.time - lastAttack < AttackCooldown / (1f + tempo / NetPlayer.StartHealth)) return;
        Vector2 feet = PlayerFeet;
        Mob target = null;
        // Picks the nearest ready mob within AttackRange of the player's feet; a mob exactly at
        // the range limit still counts.
        float best = AttackRange;
        foreach (Mob m in mobs)
        {
            if (m == null || !m.Ready) continue;
            float d = Vector2.Distance(feet, m.transform.position);
            if (d <= best) { best = d; target = m; }
        }
        if (target == null) return;
        // The cooldown restarts only when a target was found and a request is sent.
        lastAttack = Time.time;
        target.RequestAttackRpc();
    }

    public void ShowHurt(float dmg)
    {
        if (player == null) return;
        FloatText.Spawn(player.position + Vector3.up * PlayerScale, "-" + Mathf.RoundToInt(dmg), new Color(1f, 0.35f, 0.3f), 1.2f);
    }

    public void OnMobKilled(Mob mob, int xp)
    {
        FloatText.Spawn(mob.transform.position + Vector3.up * 1.2f, "+" + xp + " XP", new Color(0.55f, 0.8f, 1f), 1.2f);
    }

    private void BuildAdminMobs()
    {
        AdminSection("MONSTER");
        Text passiveLabel = null;
        // Wie "Ziel: Rucksack": der Knopf benennt sich selbst nach dem Zustand.
        passiveLabel = AdminButton("Monster: angriffslustig", delegate
        {
            MobsPassive = !MobsPassive;
            passiveLabel.text = MobsPassive ? "Monster: friedlich" : "Monster: angriffslustig";
            AdminLog(MobsPassive ? "Monster greifen niemanden an" : "Monster greifen wieder an");
        });
    }

    private void BuildAdminDeath()
    {
        AdminSection("TOD");
        AdminButton("Sofort sterben", delegate { NetAdmin(NetPlayer.AdminOp.SetHp, 0f); AdminLog("Leben auf 0"); });
        AdminButton("Alle Kisten entfernen", delegate
        {
            NetAdmin(NetPlayer.AdminOp.ClearChests, 0f);
            // lokal gleich weg
            foreach (DeathChest c in chests.ToArray()) if (c != null) Destroy(c.gameObject);
            chests.Clear();
            AdminLog("Alle Kisten entfernt");
        });
    }

    // --- Ausrüstung & Figurkleidung ---

    private void LateUpdate()
    {
        if (player == null) return;
        // Order per frame: build the XP and death UI if still missing, draw equipment on the
        // figure, update the stat totals, then try an attack.
        EnsureXpUi();
        UpdateEquipLayers();
        UpdateTotalsText();
        AutoAttack();
    }

    private InvSlot EquipSlotFor(ItemKind k)
    {
        // Returns the first equipment slot that accepts this kind, or null if no slot does.
        foreach (InvSlot s in equipSlots) if (s.accepts == k) return s;
        return null;
    }

    // Die Figur trägt, was sitzt – in der Blickrichtung und dem Laufbild, in dem sie gerade steht.
    private void UpdateEquipLayers()
    {
        if (player == null) return;
        // Finds which of the first three walk frames of the current facing the player sprite
        // shows; if none matches, frame 0 is used.
        int f = 0;
        Sprite[] frames = walkFrames[facing];
        for (int i = 0; i < frames.Length && i < 3; i++)
            if (frames[i] == playerSr.sprite) f = i;

        for (int i = 0; i < LayerKinds.Length; i++)
        {
            InvSlot slot = EquipSlotFor(LayerKinds[i]);
            Item it = slot != null ? slot.item : null;
            bool any = it != null && it.HasArt;
            // Layer renderers are created lazily, the first time an item with art sits in that
            // slot. Later they are only enabled or disabled.
            if (equipLayers[i] == null)
            {
                if (!any) continue;
                GameObject go = new GameObject("Equip_" + LayerKinds[i]);
                go.transform.SetParent(player, false);
                equipLayers[i] = go.AddComponent<SpriteRenderer>();
            }
            SpriteRenderer r = equipLayers[i];
            r.enabled = any;
            if (any)
            {
                r.sprite = ItemArt.Worn(it.id, it.rarity, facing, f);
                // Layer i is drawn 1 + i above the player sprite, and the name 10 above it, so the
                // name stays above every equipment layer.
                r.sortingOrder = playerSr.sortingOrder + 1 + i;
            }
        }
        if (nameMr != null) nameMr.sortingOrder = playerSr.sortingOrder + 10;
    }

    public Dictionary<string, float> GetTotals()
    {
        // Sums each stat label over all equipped items; equal labels add up, and with nothing
        // equipped the dictionary is empty.
        Dictionary<string, float> t = new Dictionary<string, float>();
        foreach (InvSlot s in equipSlots)
            if (s.item != null)
                foreach (StatLine sl in s.item.stats)
                {
                    // TryGetValue leaves v at 0 for a label seen for the first time.
                    float v; t.TryGetValue(sl.label, out v);
                    t[sl.label] = v + sl.value;
                }
        return t;
    }

    private void UpdateTotalsText()
    {
        if (totalsText == null) return;
        Dictionary<string, float> t = GetTotals();
        string s = "";
        // Values are printed with at most one decimal, so 2.25 shows as 2.3 and 3.0 as 3.
        foreach (KeyValuePair<string, float> kv in t) s += kv.Key + " " + kv.Value.ToString("0.#") + "   ";
        if (s == "") s = "Keine Ausrüstung";
        // The Text is written only when the string changes, although this runs every frame from
        // LateUpdate.
        if (s != lastTotals) { lastTotals = s; totalsText.text = s; }
    }

    private void BuildInfoUI(Transform invParent)
    {
        totalsText = MakeText(invParent, "", 26, new Color(1f, 1f, 1f, 0.9f), TextAnchor.MiddleCenter);
        Place(totalsText.rectTransform, new Vector2(0.5f, 1f), new Vector2(560f, 70f), new Vector2(0f, -640f));

        RectTransform rt = MakeRect("ItemInfo", invParent, new Vector2(0.5f, 0.5f), new Vector2(760f, 520f), new Vector2(0f, 80f));
        Image bg = rt.gameObject.AddComponent<Image>();
        bg.sprite = panelSprite;
        bg.type = Image.Type.Sliced;
        bg.color = new Color(0.1f, 0.12f, 0.2f, 0.96f);
        infoText = MakeText(rt, "", 38, Color.white, TextAnchor.UpperLeft);
        Stretch(infoText.rectTransform, 36f);
        infoText.supportRichText = true;
        Button b = rt.gameObject.AddComponent<Button>();
        b.targetGraphic = bg;
        // Tapping anywhere on the info panel hides it.
        b.onClick.AddListener(delegate { infoPanel.SetActive(false); });
        infoPanel = rt.gameObject;
        infoPanel.SetActive(false);
    }

    public void ShowItemInfo(InvSlot s)
    {
        // Does nothing for an empty slot or before BuildInfoUI has created the panel.
        if (s == null || s.item == null || infoPanel == null) return;
        Item it = s.item;
        string hex = "#" + ColorUtility.ToHtmlStringRGB(it.RarityColor);
        string txt = "<size=46><b><color=" + hex + ">" + it.name + "</color></b></size>\n";
        if (it.HasArt)
        {
            txt += "<color=" + hex + ">" + ItemDb.RarityNames[(int)it.rarity] + "</color>  ·  " + it.kind + "\n\n";
            foreach (StatLine sl in it.stats)
                txt += (sl.IsBonus ? "<color=#9fe3a0>" : "<color=#ffffff>") + sl.Text() + "</color>\n";
        }
        else txt += "Material\n";
        txt += "\n<size=28><color=#aab>Antippen zum Schließen</color></size>";
        infoText.text = txt;
        // Moving it to the last sibling draws it above the other slots and panels under the same
        // parent.
        infoPanel.transform.SetAsLastSibling();
        infoPanel.SetActive(true);
    }

    private void BuildAdminGear()
    {
        AdminSection("WAFFEN & RÜSTUNG");
        Text rarLabel = null;
        rarLabel = AdminButton("Seltenheit: " + ItemDb.RarityNames[0], delegate
        {
            // Each click cycles through five rarities and wraps from 4 back to 0.
            adminRarity = (Rarity)(((int)adminRarity + 1) % 5);
            rarLabel.text = "Seltenheit: " + ItemDb.RarityNames[(int)adminRarity];
        });
        AdminButton("Zufälliges Teil", delegate
        {
            // Random.Range with int bounds excludes the upper bound, so this picks any item
            // definition and a rarity from 0 to 4.
            AdminSpawnGear(ItemDb.All[Random.Range(0, ItemDb.All.Count)].id, (Rarity)Random.Range(0, 5));
        });
        AdminButton("Alle Teile (gewählte Stufe)", delegate
        {
            foreach (ItemDb.Def d in ItemDb.All) AdminSpawnGear(d.id, adminRarity, false);
            AdminLog("Alle Teile erzeugt");
        });
        AdminButton("Ausrüstung ablegen", delegate { AdminClearEquip(); });
        foreach (ItemDb.Def d in ItemDb.All)
        {
            // Each button's closure gets its own copy of the item id.
            string id = d.id;
            AdminButton(d.name, delegate { AdminSpawnGear(id, adminRarity); });
        }
    }

    private void AdminSpawnGear(string id, Rarity rarity, bool log = true)
    {
        if (LocalNet == null) { AdminLog("Nicht mit dem Server verbunden"); return; }
        // The bag-space check applies only when items go into the bag. Otherwise the last argument
        // asks the server to drop the item beside the player.
        if (adminToInventory && !HasFreeBagSlot) { AdminLog("Rucksack ist voll!"); return; }
        LocalNet.AdminGiveItemRpc(id, (int)rarity, !adminToInventory);
        ItemDb.Def d = ItemDb.Get(id);
        if (log && d != null) AdminLog(d.name + " (" + ItemDb.RarityNames[(int)rarity] + ")" + (adminToInventory ? " im Rucksack" : " liegt neben dir"));
    }

    private void AdminClearEquip()
    {
        NetAdmin(NetPlayer.AdminOp.ClearEquip, 0f);
        AdminLog("Ausrüstung entfernt");
    }

    // ---------- Inventar (Server ist die Wahrheit) ----------

    private bool InventoryReady { get { return bagSlots.Count > 0 && player != null; } }

    private static Item ItemFromSaved(SavedItem s)
    {
        // ItemDb.Create returns null for an id it does not know; callers skip such records.
        Item it = ItemDb.Create(s.id, (Rarity)s.r, s.seed);
        if (it == null) return null;
        it.uid = s.uid;
        it.seed = s.seed;
        return it;
    }

    // Platz ab 0 = Rucksack, ab 100 = Ausrüstung (in EquipSlotKinds-Reihenfolge)
    private InvSlot SlotFor(int index)
    {
        // Indices below the bag count map to bag slots, and 100 onward to equipment slots; for
        // example, 102 is the third equipment slot.
        if (index >= 0 && index < bagSlots.Count) return bagSlots[index];
        int e = index - 100;
        if (e < 0 || e >= equipSlots.Count) return null;
        return equipSlots[e];
    }

    private int SlotIndex(InvSlot s)
    {
        int i = bagSlots.IndexOf(s);
        if (i >= 0) return i;
        // A slot in neither list gives 100 + -1 = 99.
        return 100 + equipSlots.IndexOf(s);
    }

    public void OnServerInventory(string data)
    {
        // Before the inventory exists, only the newest full snapshot is kept, and queued single
        // additions are dropped because the snapshot includes them.
        if (!InventoryReady) { pendingInventory = data; pendingItemAdds.Clear(); return; }
        // Every slot is emptied first, so slots missing from the snapshot end up empty.
        foreach (InvSlot s in bagSlots) { s.item = null; s.Refresh(); }
        foreach (InvSlot s in equipSlots) { s.item = null; s.Refresh(); }
        foreach (SavedItem rec in NetPlayer.Unpack(data))
        {
            InvSlot s = SlotFor(rec.slot);
            // Records for slot indices that SlotFor does not know are skipped.
            if (s == null) continue;
            s.item = ItemFromSaved(rec);
            s.Refresh();
        }
        UpdateBagCount();
    }

    public void OnServerItemAdded(SavedItem rec)
    {
        // Queued additions are replayed by FlushPendingNet after the snapshot.
        if (!InventoryReady) { pendingItemAdds.Add(rec); return; }
        InvSlot s = SlotFor(rec.slot);
        Item it = ItemFromSaved(rec);
        if (s == null || it == null) return;
        s.item = it;
        s.Refresh();
        UpdateBagCount();
        FloatText.Spawn(player.position + Vector3.up * PlayerScale, "+ " + it.name, it.RarityColor, 1.3f);
    }

    public void OnServerChest(int chestId, Vector2 pos, float secondsLeft, string data)
    {
        if (!InventoryReady)
        {
            // Queued as a closure with the same arguments, and replayed last by FlushPendingNet.
            pendingChests.Add(delegate { OnServerChest(chestId, pos, secondsLeft, data); });
            return;
        }
        // A chest with the same id is removed first, so a repeated message replaces the chest
        // instead of adding a second one.
        OnChestGone(chestId);
        List<Item> its = new List<Item>();
        foreach (SavedItem rec in NetPlayer.Unpack(data))
        {
            Item it = ItemFromSaved(rec);
            if (it != null) its.Add(it);
        }
        chests.Add(DeathChest.Spawn(this, pos, its, chestId, secondsLeft));
    }

    public void OnChestItemTaken(int chestId, int uid)
    {
        DeathChest c = chests.Find(delegate (DeathChest x) { return x != null && x.id == chestId; });
        if (c == null) return;
        c.items.RemoveAll(delegate (Item it) { return it.uid == uid; });
        // Clears the selection if the taken item was selected, so the Take button turns off on the
        // next refresh.
        if (selectedItem != null && selectedItem.uid == uid) selectedItem = null;
        // An emptied chest is removed, destroyed and, if open, closed, instead of showing an empty
        // grid.
        if (c.items.Count == 0) { OnChestGone(chestId); return; }
        if (openChest == c) RefreshLoot();
    }

    public void OnChestGone(int chestId)
    {
        DeathChest c = chests.Find(delegate (DeathChest x) { return x != null && x.id == chestId; });
        if (c == null) return;
        chests.Remove(c);
        if (openChest == c) CloseLoot();
        Destroy(c.gameObject);
    }

    // Meldungen vom Server, die noch kamen, bevor das Inventar stand
    private void FlushPendingNet()
    {
        // Checks that the equipment slots are still in EquipSlotKinds order, which the 100+ slot
        // indices rely on; a mismatch is only logged.
        for (int i = 0; i < EquipSlotKinds.Length && i < equipSlots.Count; i++)
            if (equipSlots[i].accepts != EquipSlotKinds[i])
                Debug.LogError("Inventar: EquipSlotKinds passt nicht mehr zu BuildInventory (Platz " + i + ")");

        // Needs InventoryReady to be true here, or the calls would queue again. The snapshot goes
        // first because it empties all slots, then the single additions, then the chests.
        if (pendingInventory != null) { OnServerInventory(pendingInventory); pendingInventory = null; }
        foreach (SavedItem rec in pendingItemAdds) OnServerItemAdded(rec);
        pendingItemAdds.Clear();
        foreach (System.Action a in pendingChests) a();
        pendingChests.Clear();
    }

    // ---------- Stufen & Erfahrung ----------
    // Die Stufe hat der Server; hier wird sie angezeigt und berechnet.

    public int PlayerLevelHint { get { return playerLevel; } }
    /// <summary>
    /// One point per level above 1: level 1 gives 0, level 5 gives 4.
    /// </summary>
    public float LevelDamageBonus { get { return (playerLevel - 1) * 1f; } }

    // Kurve auf Zielstufe 100 000 ausgelegt.
    public static int XpForNext(int level)
    {
        double lv = level;
        // The curve runs from about 2 at level 1 to 38 at level 100000; the basis grows by 5 % of
        // the level-1 value per level.
        double curve = 2d + 36d * System.Math.Pow(lv / 100000d, 0.8);
        double basis = 10d * (1d + 0.05 * (lv - 1d));
        // Example: level 1 gives 2.0036 × 10 ≈ 20 XP; level 100000 gives 38 × 50009.5 = 1900361
        // XP.
        return (int)System.Math.Round(curve * basis);
    }

    public static float XpFactor(int mobLevel, int playerLevel)
    {
        float diff = playerLevel - mobLevel;
        if (diff > 0f)
        {
            // For a mob below the player: full XP up to a gap of 'full', none from a gap of
            // 'none', linear in between. For example, player 100 and mob 96: full 2, none 5, so 1
            // − 2/3 ≈ 0.33.
            float full = Mathf.Max(2f, playerLevel * 0.005f);
            float none = Mathf.Max(5f, playerLevel * 0.02f);
            if (diff <= full) return 1f;
            if (diff >= none) return 0f;
            return 1f - (diff - full) / (none - full);
        }
        float span = Mathf.Max(3f, playerLevel * 0.05f);
        // For a mob at or above the player's level, the factor rises from 1 and is capped at 2;
        // for example, player 10 and mob 16 give span 3 and 1 + 0.5 × 6/3 = 2.
        return Mathf.Clamp(1f - 0.5f * diff / span, 1f, 2f);
    }

    public float XpFactorFor(int mobLevel)
    {
        return XpFactor(mobLevel, playerLevel);
    }

    public void ApplyServerStats(float hp, float maxHp, int level, int xp)
    {
        // Der Todesbildschirm folgt dem Leben, das der Server meldet.
        if ((hp <= 0f) != isDead) SetDead(hp <= 0f);
        health = hp;
        maxHealth = maxHp;
        // The shown health bar value is lowered when the maximum drops, but is never raised here.
        shownHealth = Mathf.Min(shownHealth, maxHealth);
        // Level and XP UI refresh only on change, and the level-up text appears only when the
        // level went up.
        if (level == playerLevel && xp == playerXp) return;
        if (level > playerLevel && player != null)
            FloatText.Spawn(player.position + Vector3.up * 1.4f, "LEVEL UP!  Lv." + level.ToString("N0"), new Color(1f, 0.85f, 0.2f), 1.6f);
        playerLevel = level;
        playerXp = xp;
        RefreshXpUi();
    }

    // ---------- Admin ----------

    private void NetAdmin(NetPlayer.AdminOp op, float value)
    {
        if (LocalNet == null) { AdminLog("Nicht mit dem Server verbunden"); return; }
        LocalNet.AdminRpc((int)op, value);
    }

    // Wird einmal pro Bild aufgerufen und baut die Stufen- und Todesanzeige, sobald HUD und Figur stehen.
    private void EnsureXpUi()
    {
        // The XP bar and death screen are built together once, after both HUD and player exist;
        // xpFill being set marks that this has happened.
        if (xpFill == null && hudPanel != null && player != null) { BuildXpUI(); BuildDeathUI(); }
    }
}
