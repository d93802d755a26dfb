/*
 * Runs the rucksack drag-and-drop, entering and leaving the bar behind a black fade, the
 * bartender's talk button, typed dialogue and shop overlay, and the HUD and overhead health bars.
 * The Build methods create the UI objects and store them in fields. UpdateInteraction, UpdateNpc
 * and UpdateHealth then read those fields and advance by Time.deltaTime, so the Build methods must
 * run first. Shared flags such as transitioning, inside, dialogOpen, shopOpen and the inventory
 * panel's active state decide which buttons may show. Transition, Fade, Slide and EndDialog are
 * coroutines, so their effects spread over several frames.
 */
using UnityEngine;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Netcode;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public partial class GameBootstrap : MonoBehaviour
{
    // -- Rucksack -------------------------------------------------------
    void UpdateBagCount()
    {
        // Counts occupied slots by testing each item for null; the total shown after the slash is
        // the literal 100.
        int filled = 0;
        foreach (InvSlot s in bagSlots) if (s.item != null) filled++;
        bagCountText.text = filled + " / " + 100;
    }

    /// <summary>Beginnt das Ziehen eines Items: ein Symbol folgt dem Finger, das Symbol im Feld wird abgeblendet.</summary>
    public void BeginItemDrag(InvSlot s, PointerEventData e)
    {
        // The ghost is parented to invPanel so that MoveGhost can convert pointer positions into
        // that panel's local space; it is 100 by 100 and uses the item's icon and tint.
        ghost = AddImage(invPanel.transform, "Ghost", s.item.IconSprite(squareSprite), s.item.TintColor,
            new Vector2(100f, 100f), Vector2.zero);
        Color c = s.item.TintColor;
        // The slot keeps its tint at 30% alpha until EndItemDrag calls Refresh.
        s.icon.color = new Color(c.r, c.g, c.b, 0.3f);
        // Places the ghost under the pointer at once instead of at the position given to AddImage.
        MoveGhost(e);
    }
    public void MoveGhost(PointerEventData e)
    {
        // Without an active drag the field is null, for example after EndItemDrag or
        // CloseInventory, and the call does nothing.
        if (ghost == null) return;
        Vector2 lp;
        // Passing a null camera is what Unity expects for a Screen Space Overlay canvas; lp is the
        // pointer position relative to invPanel's pivot.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            (RectTransform)invPanel.transform, e.position, null, out lp);
        ghost.rectTransform.anchoredPosition = lp;
    }
    /// <summary>Ziehen beendet, Feld neu darstellen.</summary>
    public void EndItemDrag(InvSlot s)
    {
        // Clearing the field matters because MoveGhost and CloseInventory test it against null.
        if (ghost != null) Destroy(ghost.gameObject);
        // Refresh redraws the source slot at full alpha whether or not TryMove changed it.
        ghost = null; s.Refresh();
    }

    /// <summary>Verschiebt ein Item von 'from' nach 'to'; tauscht, wenn das Ziel schon ein Item trägt.</summary>
    public void TryMove(InvSlot from, InvSlot to)
    {
        // Dropping on the same slot, or dragging from an empty one, changes nothing.
        if (from == to || from.item == null) return;
        // Both directions are checked before anything changes, so a refused swap leaves both slots
        // untouched.
        if (!to.CanHold(from.item)) return;                 // Ziel nimmt dieses Item nicht an
        if (to.item != null && !from.CanHold(to.item)) return;
        // One swap covers both cases: if the target was empty, t is null and the source ends up
        // empty.
        Item t = to.item; to.item = from.item; from.item = t;
        from.Refresh(); to.Refresh();
        UpdateBagCount();
        // The local swap happens first; the two slot indices go out through InvMoveRpc only when
        // LocalNet exists.
        if (LocalNet != null) LocalNet.InvMoveRpc(SlotIndex(from), SlotIndex(to));
    }

    // -- Interaktion ----------------------------------------------------
    void OpenInventory()
    {
        // ResetStick is called before the HUD is hidden, as in Transition and OpenDialog.
        joystick.ResetStick();
        hudPanel.SetActive(false);
        nameMr.enabled = false;
        // Only stores a flag; UpdateHealth applies it to the overhead renderers each frame.
        SetOverheadBar(false);
        invPanel.SetActive(true);
    }
    void CloseInventory()
    {
        // Closing during a drag removes the ghost here as well.
        if (ghost != null) Destroy(ghost.gameObject);
        ghost = null;
        invPanel.SetActive(false);
        hudPanel.SetActive(true);
        nameMr.enabled = true;
        SetOverheadBar(true);

        // Every close sets the camera's culling mask back to worldMask.
        cam.cullingMask = worldMask;
    }

    // -- Interaktions-Knopf (unten mittig) -------------------------------
    void BuildInteractUI(Transform canvas)
    {
        // Bottom-centre anchor, 380 by 120, raised 660 units; BuildDialogUI puts TalkButton at the
        // same spot.
        RectTransform bt = MakeRect("InteractButton", hudPanel.transform,
            new Vector2(0.5f, 0f), new Vector2(380f, 120f), new Vector2(0f, 660f));
        Image bi = bt.gameObject.AddComponent<Image>();
        // Sliced drawing stretches the middle of the glass sprite to fill 380 by 120 and keeps its
        // borders unscaled.
        bi.sprite = MakeGlassRect(96, 26, 0.5f, 0.5f); bi.type = Image.Type.Sliced;
        bi.color = new Color(0.4f, 0.55f, 0.85f);
        Button b = bt.gameObject.AddComponent<Button>();
        b.targetGraphic = bi;
        // ColorBlock is a struct, so it is copied, edited and assigned back; the changes apply
        // only after that assignment.
        ColorBlock cb = b.colors;
        cb.highlightedColor = Color.white; cb.pressedColor = new Color(0.7f, 0.7f, 0.7f);
        cb.fadeDuration = 0.08f;
        b.colors = cb;
        b.onClick.AddListener(OnInteract);
        // The label text is replaced by UpdateInteraction whenever the button is visible.
        interactLabel = MakeText(bt, "Betreten", 48, Color.white, TextAnchor.MiddleCenter);
        Stretch(interactLabel.rectTransform);
        // Hidden until UpdateInteraction finds the player at a door or at the bar exit.
        interactBtn = bt.gameObject; interactBtn.SetActive(false);

        // Abblende über allem, fängt erst während des Übergangs Eingaben ab
        RectTransform fr = MakeRect("Fade", canvas, new Vector2(0.5f, 0.5f), Vector2.zero, Vector2.zero);
        // Stretched over the whole canvas, not under hudPanel, so it still covers the screen while
        // the HUD is hidden.
        Stretch(fr);
        fade = fr.gameObject.AddComponent<Image>();
        // Starts fully transparent and lets clicks through; Transition turns raycastTarget on only
        // while it runs.
        fade.color = new Color(0, 0, 0, 0); fade.raycastTarget = false;
    }

    /// <summary>
    /// Collects, once, every SpriteRenderer whose sprite name is exactly "house"; UpdateInteraction
    /// calls this only while the list is null, so houses created later are not picked up.
    /// </summary>
    void FindHouses()
    {
        houses = new List<Transform>();
        foreach (SpriteRenderer sr in UnityEngine.Object.FindObjectsByType<SpriteRenderer>(FindObjectsSortMode.None))
            if (sr.sprite != null && sr.sprite.name == "house") houses.Add(sr.transform);
    }

    void UpdateInteraction()
    {
        // Any open overlay, the admin view or a running transition hides the button and skips the
        // distance test.
        if (transitioning || invPanel.activeSelf || adminOpen) { interactBtn.SetActive(false); return; }
        // player.position is the body centre; subtracting FeetOffset gives the feet point used for
        // doors and the exit, and Teleport adds it back.
        Vector2 feet = (Vector2)player.position - new Vector2(0f, FeetOffset);
        bool near = false; string text = "";
        if (!inside)
        {
            if (houses == null) FindHouses();
            foreach (Transform h in houses)
            {
                // Destroyed houses compare equal to null in Unity and are skipped.
                if (h == null) continue;
                Vector2 hp = (Vector2)h.position;
                // Door zone relative to the house pivot: within 0.8 horizontally, from 0.7 below
                // to 0.5 above. Example: house at (10, 5), feet at (10.5, 4.5) gives 0.5 < 0.8,
                // 4.5 > 4.3 and 4.5 < 5.5, so it matches; the first match wins and is kept in
                // currentHouse for EnterBar.
                if (Mathf.Abs(feet.x - hp.x) < 0.8f && feet.y > hp.y - 0.7f && feet.y < hp.y + 0.5f)
                { currentHouse = h; near = true; text = "Betreten"; break; }
            }
        }
        else
        {
            Vector2 exitPoint = BarOrigin + BarRoom.ExitPoint;
            // Exit zone: horizontally within PlayerScale of the exit point, vertically anywhere
            // below exitPoint.y + PickupRadius.
            if (Mathf.Abs(feet.x - exitPoint.x) < PlayerScale && feet.y < exitPoint.y + PickupRadius)
            { near = true; text = "Verlassen"; }
        }
        interactBtn.SetActive(near);
        if (near) interactLabel.text = text;
    }

    void OnInteract()
    {
        if (transitioning) return;
        // The bar interior is built on first entry; if BarRoom.Build reports false, barBuilt stays
        // false, nothing happens and the next press tries again. The bartender is created once,
        // right after a successful build.
        if (!inside) { if (!barBuilt) { barBuilt = BarRoom.Build(BarOrigin); if (barBuilt) CreateBartender(); } if (!barBuilt) return; StartCoroutine(Transition(EnterBar)); }
        else         StartCoroutine(Transition(LeaveBar));
    }

    /// <summary>
    /// Runs at the fade's midpoint, while the screen is black. The return point is 0.9 below the
    /// entered house's pivot, the outdoor zoom is saved and zoom 7 is set for inside.
    /// </summary>
    void EnterBar() { returnFeet = (Vector2)currentHouse.position + new Vector2(0f, -0.9f); outdoorZoom = targetZoom; targetZoom = 7f; cam.backgroundColor = new Color(0.07f, 0.05f, 0.06f); inside = true; Teleport(BarOrigin + BarRoom.SpawnFeet + new Vector2(0f, FeetOffset)); }
    /// <summary>
    /// Restores the saved zoom and the outdoor background colour, then returns the player to the
    /// point stored on entry.
    /// </summary>
    void LeaveBar()  { targetZoom = outdoorZoom; cam.backgroundColor = new Color(0.30f, 0.62f, 0.28f); inside = false; Teleport(returnFeet + new Vector2(0f, FeetOffset)); }

    void Teleport(Vector2 centerPos)
    {
        // Zeroing velocity stops any carried motion; both the body and the transform get the new
        // position.
        playerBody.linearVelocity = Vector2.zero;
        playerBody.position = centerPos;
        player.position = centerPos;
        // Pushes the transform change to the physics scene at once, so physics in the same frame
        // sees the new position.
        Physics2D.SyncTransforms();
        // The camera is placed on the player directly at z = -10 instead of travelling there.
        cam.transform.position = new Vector3(centerPos.x, centerPos.y, -10f);
    }

    IEnumerator Transition(Action midpoint)
    {
        // transitioning blocks new presses in OnInteract and hides the interact and talk buttons
        // until the fade back ends.
        transitioning = true;
        joystick.ResetStick();
        // The now-opaque fade image absorbs UI taps during both halves of the fade.
        fade.raycastTarget = true;
        yield return Fade(0f, 1f);
        midpoint();
        yield return Fade(1f, 0f);
        fade.raycastTarget = false;
        transitioning = false;
    }

    IEnumerator Fade(float from, float to)
    {
        // t grows by deltaTime / 0.25, so a fade takes about 0.25 s; at 60 fps each step is about
        // 0.067, roughly 15 frames. The loop can stop short of 1, so the target colour is set
        // after it.
        for (float t = 0f; t < 1f; t += Time.deltaTime / 0.25f)
        { fade.color = new Color(0, 0, 0, Mathf.Lerp(from, to, t)); yield return null; }
        fade.color = new Color(0, 0, 0, to);
    }

    // -- Barkeeper -----------------------------------------------------
    void CreateBartender()
    {
        // Fixed offset (6, 9.1) from BarOrigin; UpdateNpc measures TalkRange from this point.
        npcFeet = BarOrigin + new Vector2(6f, 9.1f);
        npcSr = Bartender.Create(npcFeet);
    }

    // -- Dialog + Shop -------------------------------------------------
    void BuildDialogUI(Transform canvas)
    {
        // "Ansprechen"-Knopf an derselben Stelle wie der Interaktions-Knopf
        RectTransform bt = MakeRect("TalkButton", hudPanel.transform,
            new Vector2(0.5f, 0f), new Vector2(380f, 120f), new Vector2(0f, 660f));
        Image bi = bt.gameObject.AddComponent<Image>();
        bi.sprite = MakeGlassRect(96, 26, 0.5f, 0.5f); bi.type = Image.Type.Sliced;
        bi.color = new Color(0.4f, 0.55f, 0.85f);
        Button b = bt.gameObject.AddComponent<Button>();
        b.targetGraphic = bi;
        ColorBlock cb = b.colors;
        cb.highlightedColor = Color.white; cb.pressedColor = new Color(0.7f, 0.7f, 0.7f);
        cb.fadeDuration = 0.08f;
        b.colors = cb;
        b.onClick.AddListener(OnTalk);
        talkLabel = MakeText(bt, "Ansprechen", 48, Color.white, TextAnchor.MiddleCenter);
        Stretch(talkLabel.rectTransform);
        talkBtn = bt.gameObject; talkBtn.SetActive(false);

        // Dialog: abgedunkelter Hintergrund + Sprechblase, die von unten hereinfährt
        dialogRoot = new GameObject("Dialog", typeof(RectTransform));
        RectTransform dr = dialogRoot.GetComponent<RectTransform>(); dr.SetParent(canvas, false); Stretch(dr);
        RectTransform dim = new GameObject("Dim", typeof(RectTransform), typeof(Image)).GetComponent<RectTransform>();
        dim.SetParent(dr, false); Stretch(dim);
        dim.GetComponent<Image>().color = new Color(0, 0, 0, 0.45f);
        // The bubble starts at y = -440, below the bottom edge; OpenDialog slides it up to 100 and
        // EndDialog back down.
        dialogPanel = MakeRect("Bubble", dr, new Vector2(0.5f, 0f), new Vector2(960f, 420f), new Vector2(0f, -440f));
        Image bub = dialogPanel.gameObject.AddComponent<Image>();
        bub.sprite = panelSprite; bub.type = Image.Type.Sliced;
        bub.color = new Color(0.92f, 0.97f, 1f, 0.85f);
        Button clk = dialogPanel.gameObject.AddComponent<Button>();
        // No transition, so a tap anywhere on the bubble advances the dialogue without a visual
        // change.
        clk.targetGraphic = bub; clk.transition = Selectable.Transition.None;
        clk.onClick.AddListener(OnDialogClick);
        dialogName = MakeText(dialogPanel, "", 40, new Color(1f, 0.85f, 0.4f), TextAnchor.MiddleLeft);
        Place(dialogName.rectTransform, new Vector2(0f, 1f), new Vector2(600f, 60f), new Vector2(60f, -35f));
        dialogText = MakeText(dialogPanel, "", 46, Color.white, TextAnchor.UpperLeft);
        dialogText.rectTransform.anchorMin = Vector2.zero; dialogText.rectTransform.anchorMax = Vector2.one;
        // Text inset 60 at the sides, 100 from the bottom for the hint and 110 from the top for
        // the name.
        dialogText.rectTransform.offsetMin = new Vector2(60f, 100f); dialogText.rectTransform.offsetMax = new Vector2(-60f, -110f);
        dialogHint = MakeText(dialogPanel, "", 30, new Color(1, 1, 1, 0.8f), TextAnchor.LowerRight);
        Place(dialogHint.rectTransform, new Vector2(1f, 0f), new Vector2(520f, 50f), new Vector2(-60f, 35f));
        dialogRoot.SetActive(false);

        // Der Shop
        shopRoot = new GameObject("Shop", typeof(RectTransform));
        RectTransform sr = shopRoot.GetComponent<RectTransform>(); sr.SetParent(canvas, false); Stretch(sr);
        // The dim layer is also a Button, so a tap beside the panel closes the shop.
        RectTransform sdim = new GameObject("Dim", typeof(RectTransform), typeof(Image), typeof(Button))
            .GetComponent<RectTransform>(); sdim.SetParent(sr, false); Stretch(sdim);
        sdim.GetComponent<Image>().color = new Color(0, 0, 0, 0.55f);
        Button dimBtn = sdim.GetComponent<Button>(); dimBtn.transition = Selectable.Transition.None;
        dimBtn.onClick.AddListener(CloseShop);
        RectTransform panel = new GameObject("Panel", typeof(RectTransform), typeof(Image))
            .GetComponent<RectTransform>(); panel.SetParent(sr, false);
        panel.anchorMin = Vector2.zero; panel.anchorMax = Vector2.one;
        // Inset 40 at the sides, 90 at the bottom and 90 plus topInset at the top.
        panel.offsetMin = new Vector2(40f, 90f); panel.offsetMax = new Vector2(-40f, -(90f + topInset));
        Image paneBg = panel.GetComponent<Image>(); paneBg.sprite = panelSprite; paneBg.type = Image.Type.Sliced;
        paneBg.color = new Color(0.92f, 0.97f, 1f, 0.7f);
        Text title = MakeText(panel, "TESTBAR", 56, Color.white, TextAnchor.MiddleCenter);
        Place(title.rectTransform, new Vector2(0.5f, 1f), new Vector2(600f, 100f), new Vector2(0f, -35f));
        RectTransform close = MakeGlassButton(panel, "Close", new Vector2(1f, 1f),
            new Vector2(-30f, -25f), 100f, () => CloseShop());
        Image x1 = AddImage(close, "X1", squareSprite, symbolColor,
            new Vector2(46f, 7f), Vector2.zero);
        Image x2 = AddImage(close, "X2", squareSprite, symbolColor,
            new Vector2(46f, 7f), Vector2.zero);
        // Two thin bars turned by +45 and -45 degrees form the X on the close button.
        x1.rectTransform.localRotation = Quaternion.Euler(0, 0, 45);
        x2.rectTransform.localRotation = Quaternion.Euler(0, 0, -45);
        Text soon = MakeText(panel, "WAREN", 40, Color.white, TextAnchor.MiddleLeft);
        Place(soon.rectTransform, new Vector2(0f, 1f), new Vector2(500f, 60f), new Vector2(60f, -150f));
        // 3 x 4 Raster aus leeren Glasfeldern
        for (int row = 0; row < 4; row++)
            for (int col = 0; col < 3; col++)
            {
                // Columns sit at x = -280, 0 and 280; rows start at -230 and step down 280, and
                // each slot is RadarSize square. No handlers are attached.
                Image c = MakeRect("ShopSlot", panel, new Vector2(0.5f, 1f),
                    new Vector2(RadarSize, RadarSize), new Vector2((col - 1) * 280f, -230f - row * 280f)).gameObject.AddComponent<Image>();
                c.sprite = slotSprite; c.type = Image.Type.Sliced; c.color = glassTint;
            }
        Text emptyHint = MakeText(panel, "Das Regal ist noch leer.", 40, new Color(1, 1, 1, 0.7f), TextAnchor.MiddleCenter);
        Place(emptyHint.rectTransform, new Vector2(0.5f, 0f), new Vector2(800f, 60f), new Vector2(0f, 80f));
        shopRoot.SetActive(false);
    }

    void OnTalk()
    {
        // The shop opens through the dialogue's end callback, after the last line is dismissed and
        // the bubble has slid out.
        OpenDialog("Barkeeper", new[] { "Willkommen in der Testbar! Guck dir meine Waren in Ruhe an." },
            () => OpenShop());
    }

    void OpenDialog(string who, string[] lines, Action onEnd)
    {
        // A second call while a dialogue is open is ignored, its callback included.
        if (dialogOpen) return;
        dialogOpen = true; dialogClosing = false;
        dialogLines = lines; dialogEnd = onEnd;
        joystick.ResetStick();
        hudPanel.SetActive(false);
        dialogName.text = who;
        dialogRoot.SetActive(true);
        // StartLine(0) needs at least one entry in lines.
        StartLine(0);
        StartCoroutine(Slide(dialogPanel, -440f, 100f, 0.25f));
    }

    void StartLine(int index)
    {
        lineIndex = index; currentLine = dialogLines[index];
        // typed counts revealed characters as a float; UpdateNpc raises it each frame.
        typed = 0f; lineDone = false;
        dialogText.text = ""; dialogHint.text = "";
    }

    void FinishLine()
    {
        dialogText.text = currentLine; lineDone = true;
        dialogHint.text = "Tippen zum Weiterlesen";
    }

    void OnDialogClick()
    {
        // Taps during the slide-out are ignored.
        if (dialogClosing) return;
        if (!lineDone) { FinishLine(); return; }    // erstes Tippen zeigt die ganze Zeile, weiteres Tippen geht weiter
        if (lineIndex + 1 < dialogLines.Length) { StartLine(lineIndex + 1); return; }
        // After the last line has been shown in full, the next tap closes the dialogue.
        StartCoroutine(EndDialog());
    }

    IEnumerator EndDialog()
    {
        dialogClosing = true;
        yield return Slide(dialogPanel, 100f, -440f, 0.2f);
        dialogRoot.SetActive(false);
        // Cleared before the callback runs, so OpenDialog called from inside it is not rejected.
        dialogOpen = false;
        // The callback is taken and cleared before it is invoked. The HUD comes back only without
        // a callback, because OpenShop leaves it hidden and CloseShop restores it.
        Action end = dialogEnd; dialogEnd = null;
        if (end != null) end(); else hudPanel.SetActive(true);
    }

    void OpenShop()
    {
        shopOpen = true;
        shopRoot.SetActive(true);
    }

    void CloseShop()
    {
        shopOpen = false;
        shopRoot.SetActive(false);
        hudPanel.SetActive(true);
    }

    IEnumerator Slide(RectTransform rt, float fromY, float toY, float time)
    {
        float t = 0f;
        while (t < 1f)
        {
            // Ease-out curve: at half the time, t = 0.5 gives e = 0.75, so three quarters of the
            // distance is covered. x is always forced to 0.
            float e = 1f - (1f - t) * (1f - t);                      // Ease-out
            rt.anchoredPosition = new Vector2(0f, Mathf.Lerp(fromY, toY, e));
            yield return null; t += Time.deltaTime / time;
        }
        // The loop can stop short of t = 1, so the end position is set explicitly.
        rt.anchoredPosition = new Vector2(0f, toY);
    }

    void UpdateNpc()
    {
        // Alternates two frames, switching every 0.7 s, as floor(Time.time / 0.7) taken modulo 2.
        if (npcSr != null) npcSr.sprite = Bartender.Frames[(int)(Time.time / 0.7f) % 2];   // Stehanimation
        bool near = false;
        // The talk button appears only inside the bar, with no transition, dialogue, shop,
        // inventory or admin view open.
        if (npcSr != null && inside && !transitioning && !dialogOpen && !shopOpen && !invPanel.activeSelf && !adminOpen)
            near = Vector2.Distance((Vector2)player.position - new Vector2(0f, FeetOffset), npcFeet) < TalkRange;
        talkBtn.SetActive(near);

        if (dialogOpen && !lineDone)                            // buchstabenweises Schreiben der aktuellen Zeile
        {
            // Reveals 60 characters per second; after 0.1 s typed is 6 and six characters show. n
            // is capped at the line length, and reaching it finishes the line.
            typed += Time.deltaTime * 60f;
            int n = Mathf.Min((int)typed, currentLine.Length);
            dialogText.text = currentLine.Substring(0, n);
            if (n >= currentLine.Length) FinishLine();
        }
        if (dialogOpen && lineDone)                             // pulsierender Weiter-Hinweis
            dialogHint.color = new Color(1, 1, 1, 0.45f + 0.4f * Mathf.Sin(Time.time * 5f));
    }

    // -- Lebensbalken ---------------------------------------------------
    // Farbverlauf von Rot (leer) nach Grün (voll).
    static Color HealthColor(float fraction)
    {
        // InverseLerp clamps, so fractions at or below 0.1 give hue 0 (red) and 1 gives hue 0.33
        // (green); 0.55 gives t = 0.5 and hue 0.165, a yellow.
        float t = Mathf.InverseLerp(0.1f, 1f, fraction);        // unter 10 % durchgehend rot
        return Color.HSVToRGB(Mathf.Lerp(0f, 0.33f, t), 0.75f, 0.9f);
    }

    void BuildHealthUI()
    {
        Sprite glassDark  = MakeGlassRect(96, 30, 0.55f, 0.25f);
        Sprite glassLight = MakeGlassRect(96, 30, 0.9f, 0.55f);
        RectTransform hpBound = MakeRect("HealthBar", hudPanel.transform,
            new Vector2(0f, 1f), new Vector2(560f, 84f), new Vector2(50f, -(70f + topInset)));
        Image back = hpBound.gameObject.AddComponent<Image>();
        back.sprite = glassDark; back.type = Image.Type.Sliced;
        back.color = new Color(0.12f, 0.14f, 0.20f);

        GameObject fir = new GameObject("Fill", typeof(RectTransform), typeof(Image));
        bigFill = fir.GetComponent<RectTransform>();
        bigFill.SetParent(hpBound, false);
        // Anchored to the left edge with a left pivot, so a change in width grows or shrinks the
        // fill from the left; -16 height and 544 width leave an 8-unit margin all round.
        bigFill.anchorMin = new Vector2(0f, 0f); bigFill.anchorMax = new Vector2(0f, 1f);
        bigFill.pivot = new Vector2(0f, 0.5f);
        bigFill.anchoredPosition = new Vector2(8f, 0f);
        bigFill.sizeDelta = new Vector2(560f - 16f, -16f);
        bigFillImg = fir.GetComponent<Image>();
        bigFillImg.sprite = glassLight; bigFillImg.type = Image.Type.Sliced;
        bigFillImg.raycastTarget = false;

        hpText = MakeText(hpBound, "100 / 100", 36, Color.white, TextAnchor.MiddleCenter);
        Stretch(hpText.rectTransform);
        var sh = hpText.gameObject.AddComponent<Shadow>();
        sh.effectColor = new Color(0, 0, 0, 0.6f); sh.effectDistance = new Vector2(2f, -2f);

        // kleiner Balken über dem Kopf des Spielers, als Kind des Spielers
        Texture2D pt = MakePillTexture();
        // A 128 by 64 pill with 32-pixel left and right borders keeps rounded ends when sliced. At
        // 400 pixels per unit the back's ends are 0.08 units wide; at 640 the fill's are 0.05.
        Sprite overheadGlass = Sprite.Create(pt, new Rect(0, 0, 128, 64), new Vector2(0.5f, 0.5f), 400f, 0, SpriteMeshType.FullRect, new Vector4(32, 0, 32, 0));
        Sprite overheadGlassLight = Sprite.Create(pt, new Rect(0, 0, 128, 64), new Vector2(0.5f, 0.5f), 640f, 0, SpriteMeshType.FullRect, new Vector4(32, 0, 32, 0));
        hpBackSr = new GameObject("HpBack").AddComponent<SpriteRenderer>();
        hpBackSr.sprite = overheadGlass; hpBackSr.drawMode = SpriteDrawMode.Sliced;
        hpBackSr.size = new Vector2(0.88f, 0.16f);
        hpBackSr.color = new Color(0.10f, 0.08f, 0.12f, 0.95f);
        hpBackSr.transform.SetParent(player, false);
        hpBackSr.transform.localPosition = new Vector3(0, 0.6f, 0);
        // The bars are children of the scaled player, so dividing by PlayerScale cancels that
        // scale and sizes stay in world units.
        hpBackSr.transform.localScale = Vector3.one / PlayerScale;         // Skalierung des Spielers ausgleichen
        hpFillSr = new GameObject("HpFill").AddComponent<SpriteRenderer>();
        hpFillSr.sprite = overheadGlassLight; hpFillSr.drawMode = SpriteDrawMode.Sliced;
        hpFillSr.transform.SetParent(player, false);
        hpFillSr.transform.localScale = Vector3.one / PlayerScale;
    }

    /// <summary>Blendet den Balken über dem Kopf ein oder aus.</summary>
    void SetOverheadBar(bool visible) { overheadVisible = visible; }

    Texture2D MakePillTexture()
    {
        Texture2D tex = new Texture2D(128, 64, TextureFormat.RGBA32, false);
        tex.wrapMode = TextureWrapMode.Clamp;
        float rOuter = 32f;
        for (int y = 0; y < 64; y++)
            for (int x = 0; x < 128; x++)
            {
                float px = x + 0.5f;
                // Clamping x to 32 to 96 finds the nearest point on the pill's centre line, so d
                // is the distance to that segment.
                float dx = Mathf.Clamp(px, rOuter, 128f - rOuter);
                float d = Vector2.Distance(new Vector2(px, y + 0.5f), new Vector2(dx, rOuter));
                // alpha falls from 1 to 0 across one pixel at radius 32, which smooths the edge.
                float alpha = Mathf.Clamp01(rOuter - d);                  // weich abgeschnittene Kanten
                float variety = 0.70f + 0.30f * ((y + 0.5f) / 64f);       // nach oben heller
                // Within 5 pixels of the outline and in the upper half, brightness is set to full
                // white.
                if (d > rOuter - 5f && (y + 0.5f) / 64f > 0.5f) variety = 1f;     // heller Rand in der oberen Hälfte
                tex.SetPixel(x, y, new Color(variety, variety, variety, alpha));
            }
        tex.Apply();
        return tex;
    }

    void UpdateHealth()
    {
        // angezeigter Wert läuft dem echten Wert langsam nach
        shownHealth = Mathf.MoveTowards(shownHealth, health, maxHealth * 0.6f * Time.deltaTime);
        float f = Mathf.Clamp01(shownHealth / maxHealth);
        Color c = HealthColor(f);
        bigFill.sizeDelta = new Vector2((560f - 16f) * f, -16f);
        bigFillImg.color = c;
        // Below 0.5% the fill is hidden rather than drawn as a sliver.
        bigFillImg.enabled = f > 0.005f;
        // The text uses the real health, rounded up, not the lagging shownHealth.
        hpText.text = Mathf.CeilToInt(health) + " / " + Mathf.CeilToInt(maxHealth);

        // Overhead fill width is 0.8 times the fraction, never less than 0.1; the back is 0.88
        // wide.
        float sc = Mathf.Max(0.8f * f, 0.1f);
        hpBackSr.enabled = overheadVisible; hpFillSr.enabled = overheadVisible && f > 0.005f;
        hpFillSr.color = c;
        hpFillSr.size = new Vector2(sc, 0.1f);
        // Local position times the player's scale gives a world offset of -0.4 + sc/2, so the
        // fill's left edge stays at -0.4 inside the back, which spans -0.44 to 0.44.
        hpFillSr.transform.localPosition = new Vector3((-0.4f + sc * 0.5f)/PlayerScale, 0.6f, 0);   // links bündig im Hintergrund
        // Sorting is taken from the player each frame, so the bars stay drawn just above the
        // player's sprite.
        hpBackSr.sortingOrder  = playerSr.sortingOrder + 1;
        hpFillSr.sortingOrder  = playerSr.sortingOrder + 2;
    }
}
