/*
 * Runs the player each frame, builds UI sprites and widgets in code, handles server-side account
 * logins and saves, and builds the admin panel. Each frame, Update turns the joystick into
 * velocity, facing, walk animation and sort order, moves the camera and picks up nearby world
 * items. On the server, the approval callback runs TryLogin, which parks each accepted save in
 * pendingLogins under the client id. AttachAccount later moves that save into onlineAccounts once
 * the NetPlayer exists, and DetachAccount saves it and removes it again. The admin panel needs
 * hudPanel, panelSprite and squareSprite in place before BuildAdminUI runs, and each admin button
 * lands in the grid made by the most recent AdminSection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public partial class GameBootstrap : MonoBehaviour
{
    void Update()
    {
        // Nothing runs until a player exists, including the camera follow and item pickup below.
        if (player == null) return;
        // While a transition runs, input is zeroed so the player stops and shows the idle frame.
        Vector2 dir = transitioning ? Vector2.zero : joystick.Direction;
        // The velocity is the stick direction times 4, so a stick length of 0.5 moves 2 units per
        // second.
        playerBody.linearVelocity = dir * 4f;
        // The sort order comes from the feet position (y minus FeetOffset), so sprites overlap by
        // their base; the ordering differs between inside and outside.
        playerSr.sortingOrder = inside ? MapObjects.SortOrderFor(player.position.y - FeetOffset) : WorldSort.SortOrderFor(player.position.y - FeetOffset);
        // The name label is kept one order above the player sprite so the player never covers it.
        nameMr.sortingOrder = playerSr.sortingOrder + 1;
        UpdateInteraction();
        UpdateNpc();
        UpdateHealth();
        // The dead zone is a squared length of 0.04, which means the stick must be longer than 0.2
        // before the player walks or turns.
        if (dir.sqrMagnitude > 0.04f)
        {
            // Facing index: 2 is left and 3 is right when horizontal wins, 0 is down and 1 is up
            // otherwise. A tie such as (0.5, -0.5) is not "greater", so it gives 0.
            if (Mathf.Abs(dir.x) > Mathf.Abs(dir.y)) facing = dir.x < 0f ? 2 : 3;
            else facing = dir.y < 0f ? 0 : 1;
            // animTime grows by 8 per second and the floor of it mod 4 indexes WalkCycle, so each
            // step lasts 1/8 s and a full cycle 0.5 s.
            animTime += Time.deltaTime * 8f;
            playerSr.sprite = walkFrames[facing][WalkCycle[(int)animTime % 4]];
        }
        else
        {
            // Resetting the timer makes the next walk start at the first WalkCycle entry; frame 0
            // of the row is the standing pose.
            animTime = 0f;
            playerSr.sprite = walkFrames[facing][0];
        }
        // This eases the zoom toward targetZoom, covering about a sixth of the gap each frame at
        // 60 fps.
        cam.orthographicSize = Mathf.Lerp(cam.orthographicSize, targetZoom, 10f * Time.deltaTime);
        // z = -10 keeps the orthographic camera in front of the sprites at z 0.
        cam.transform.position = new Vector3(player.position.x, player.position.y, -10f);
        // The loop runs backwards so that RemoveAt does not shift the items still to be visited.
        for (int i = worldItems.Count - 1; i >= 0; i--)
        {
            WorldItem w = worldItems[i];
            // The scale pulses between 0.44 and 0.56 with a period of about 1.57 s (4 rad/s).
            w.t.localScale = Vector3.one * (0.5f + 0.06f * Mathf.Sin(Time.time * 4f));
            // AddItem runs only inside the radius. If it returns false, the item stays on the
            // ground and is offered again next frame.
            if (Vector2.Distance(player.position, w.t.position) < PickupRadius && AddItem(w.item))
            {
                Destroy(w.t.gameObject);
                worldItems.RemoveAt(i);
            }
        }
    }
    /// <summary>
    /// Creates a child RectTransform placed relative to one anchor point; SetParent with false
    /// keeps the local values set by Place.
    /// </summary>
    RectTransform MakeRect(string name, Transform parent, Vector2 anchor, Vector2 size, Vector2 pos)
    {
        RectTransform rt = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
        rt.SetParent(parent, false);
        Place(rt, anchor, size, pos);
        return rt;
    }
    /// <summary>
    /// raycastTarget is off so decorative images never swallow clicks meant for the button beneath
    /// them.
    /// </summary>
    Image AddImage(Transform parent, string name, Sprite sprite, Color color, Vector2 size, Vector2 pos = default)
    {
        RectTransform rt = MakeRect(name, parent, new Vector2(0.5f, 0.5f), size, pos);
        Image img = rt.gameObject.AddComponent<Image>();
        img.sprite = sprite;
        img.color = color;
        img.raycastTarget = false;
        return img;
    }
    void Place(RectTransform rt, Vector2 anchor, Vector2 size, Vector2 pos)
    {
        // Anchors and pivot all sit on the same point, so size is absolute pixels and pos is an
        // offset from that point of the parent.
        rt.anchorMin = rt.anchorMax = rt.pivot = anchor;
        rt.sizeDelta = size;
        rt.anchoredPosition = pos;
    }
    /// <summary>
    /// Fills the parent, inset by margin on every side.
    /// </summary>
    void Stretch(RectTransform rt, float margin = 0f)
    {
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = new Vector2(margin, margin);
        rt.offsetMax = new Vector2(-margin, -margin);
    }
    /// <summary>
    /// The text is created at the default rect size; callers size it with Place or Stretch.
    /// </summary>
    Text MakeText(Transform parent, string s, int size, Color c, TextAnchor anchor = TextAnchor.MiddleCenter)
    {
        GameObject go = new GameObject("Text", typeof(RectTransform));
        go.transform.SetParent(parent, false);
        Text t = go.AddComponent<Text>();
        t.font = font;
        t.text = s;
        t.fontSize = size;
        t.color = c;
        t.alignment = anchor;
        t.raycastTarget = false;
        return t;
    }
    /// <summary>
    /// This is a 1x1 solid texture; Point filtering keeps it flat when stretched, and 1 pixel per
    /// unit makes the sprite one world unit across.
    /// </summary>
    Sprite MakeSquare(Color c)
    {
        Texture2D tex = new Texture2D(1, 1);
        tex.SetPixel(0, 0, c);
        tex.Apply();
        tex.filterMode = FilterMode.Point;
        return Sprite.Create(tex, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f), 1f);
    }
    /// <summary>
    /// This is smoothstep: x is clamped into [a, b] as t and eased as 3t² − 2t³. For example, a =
    /// 0.4, b = 1, x = 0.7 gives t = 0.5 and a result of 0.5.
    /// </summary>
    static float Sstep(float a, float b, float x)
    {
        float t = Mathf.Clamp01((x - a) / (b - a));
        return t * t * (3f - 2f * t);
    }
    /// <summary>
    /// Draws a white disc whose shading lives only in alpha, so an Image color tints it; size is s
    /// pixels and fill sets the base opacity.
    /// </summary>
    Sprite MakeGlassDisc(int s, float fill, float highlight)
    {
        Texture2D tex = new Texture2D(s, s, TextureFormat.RGBA32, false);
        tex.wrapMode = TextureWrapMode.Clamp;
        float r = s * 0.5f;
        float feather = 1.5f;
        Vector2 light = new Vector2(-1f, 1f).normalized;
        for (int y = 0; y < s; y++)
        {
            for (int x = 0; x < s; x++)
            {
                // p is the pixel centre scaled to the range −1..1, so d = 1 is the disc edge.
                Vector2 p = new Vector2((x + 0.5f - r) / r, (y + 0.5f - r) / r);
                float d = p.magnitude;
                // The edge is antialiased over 1.5 pixels: with r = 48, coverage is 0 at d = 1 and
                // 1 from d ≈ 0.969 inward.
                float cov = Mathf.Clamp01((1f - d) * r / feather);
                if (cov <= 0f)
                {
                    tex.SetPixel(x, y, Color.clear);
                    continue;
                }
                // Opacity rises by up to 0.1 between 40 % of the radius and the edge.
                float v = fill + 0.1f * Sstep(0.4f, 1f, d);
                // The light comes from the upper left. Because the dot is squared, the rim
                // brightens at both the upper-left and lower-right edges and stays dim on the
                // other diagonal.
                float dot = d > 0.001f ? Vector2.Dot(p / d, light) : 0f;
                float rim = Sstep(0.82f, 0.97f, d);
                v += rim * (0.12f + 0.5f * dot * dot);
                // The main highlight blob is centred up-left at (−0.30, 0.46) with radius 0.34;
                // scaling x by 0.75 stretches it sideways.
                Vector2 hp = (p - new Vector2(-0.30f, 0.46f));
                hp.x *= 0.75f;
                float hn = Mathf.Clamp01(1f - hp.magnitude / 0.34f);
                v += hn * hn * highlight;
                // A fainter glow of at most 0.10 sits at the lower right.
                Vector2 hp2 = p - new Vector2(0.28f, -0.55f);
                float hn2 = Mathf.Clamp01(1f - hp2.magnitude / 0.5f);
                v += hn2 * hn2 * 0.10f;
                tex.SetPixel(x, y, new Color(1f, 1f, 1f, Mathf.Clamp01(v) * cov));
            }
        }
        tex.Apply();
        return Sprite.Create(tex, new Rect(0, 0, s, s), Vector2.one * 0.5f, 100f);
    }
    /// <summary>
    /// Draws a rounded square with a signed distance: each pixel is clamped into the inner box of
    /// half-size b, and dist is its distance from that box minus radius, negative inside.
    /// </summary>
    Sprite MakeGlassRect(int s, float radius, float fill, float highlight)
    {
        Texture2D tex = new Texture2D(s, s, TextureFormat.RGBA32, false);
        tex.wrapMode = TextureWrapMode.Clamp;
        float half = s * 0.5f;
        float b = half - radius;
        Vector2 light = new Vector2(-1f, 1f).normalized;
        // The highlight centre is the top-left corner's arc centre, pushed half a radius toward
        // the light.
        Vector2 blobC = new Vector2(-b, b) + light * radius * 0.5f;
        for (int y = 0; y < s; y++)
        {
            for (int x = 0; x < s; x++)
            {
                Vector2 local = new Vector2(x + 0.5f - half, y + 0.5f - half);
                Vector2 clamped = new Vector2(Mathf.Clamp(local.x, -b, b), Mathf.Clamp(local.y, -b, b));
                Vector2 q = local - clamped;
                float qm = q.magnitude;
                float dist = qm - radius;
                // This gives about one pixel of antialiasing: fully opaque for dist ≤ −0.5 and
                // clear for dist ≥ 0.5.
                float cov = Mathf.Clamp01(0.5f - dist);
                if (cov <= 0f)
                {
                    tex.SetPixel(x, y, Color.clear);
                    continue;
                }
                // depth counts pixels inside the edge. Across the inner box q is zero, so depth
                // equals radius, and with radius 26 the edge tint still adds about 0.017 there.
                float depth = -dist;
                float v = fill;
                v += 0.06f * (1f - Sstep(0f, 40f, depth));
                float dot = qm > 0.001f ? Vector2.Dot(q / qm, light) : 0f;
                // The rim spans the outer 10 pixels. On straight sides q is axis-aligned, so dot²
                // = 0.5 and the rim adds 0.37; only the corners vary.
                float rimW = 1f - Sstep(0f, 10f, depth);
                v += rimW * (0.12f + 0.5f * dot * dot);
                float hn = Mathf.Clamp01(1f - Vector2.Distance(local, blobC) / (radius * 0.40f));
                v += hn * hn * highlight;
                tex.SetPixel(x, y, new Color(1f, 1f, 1f, Mathf.Clamp01(v) * cov));
            }
        }
        tex.Apply();
        // The 9-slice border keeps the corners from stretching when Image.Type.Sliced resizes the
        // sprite; radius 26 gives a border of 30 pixels.
        int border = Mathf.CeilToInt(radius) + 4;
        return Sprite.Create(tex, new Rect(0, 0, s, s), new Vector2(0.5f, 0.5f), 100f, 0,
            SpriteMeshType.FullRect, new Vector4(border, border, border, border));
    }
    /// <summary>
    /// Draws a soft black ring: alpha rises between 0.70 and 0.86 of the radius and falls back to
    /// zero at the edge, peaking at 0.35 when d = 0.86.
    /// </summary>
    Sprite MakeShadow()
    {
        int s = 128;
        Texture2D tex = new Texture2D(s, s, TextureFormat.RGBA32, false);
        tex.wrapMode = TextureWrapMode.Clamp;
        float c = s * 0.5f;
        for (int y = 0; y < s; y++)
            for (int x = 0; x < s; x++)
            {
                float d = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), new Vector2(c, c)) / c;
                float a = Sstep(0.70f, 0.86f, d) * (1f - Sstep(0.86f, 1.0f, d)) * 0.35f;
                tex.SetPixel(x, y, new Color(0, 0, 0, a));
            }
        tex.Apply();
        return Sprite.Create(tex, new Rect(0, 0, s, s), Vector2.one * 0.5f, 100f);
    }
    void SetupServerAccounts(NetworkManager nm)
    {
        // Each connecting client is approved only when TryLogin returns no reason, and a player
        // object is created only for approved clients.
        nm.ConnectionApprovalCallback = (NetworkManager.ConnectionApprovalRequest req, NetworkManager.ConnectionApprovalResponse res) =>
        {
            string reject = TryLogin(req.Payload, req.ClientNetworkId);
            res.Approved = reject == null;
            res.CreatePlayerObject = res.Approved;
            res.Reason = reject ?? "";
            if (reject != null) Debug.Log("Server: Anmeldung abgelehnt: " + reject);
        };
        // Dropping the pending entry on disconnect stops a connection that never finished from
        // blocking that name in the duplicate check.
        nm.OnClientDisconnectCallback += (ulong id) => { pendingLogins.Remove(id); };
        Debug.Log("Server: Konten liegen in " + AccountStore.Dir);
        // Autosaves run every 60 seconds for as long as this component's coroutines run.
        StartCoroutine(AutoSaveLoop());
    }
    /// <summary>
    /// Returns null on success and a user-facing German reason otherwise. On success the save sits
    /// in pendingLogins until AttachAccount takes it.
    /// </summary>
    string TryLogin(byte[] payload, ulong clientId)
    {
        if (!AccountStore.ReadPayload(payload, out int version, out AccountStore.LoginMode mode, out string name, out string password))
            return "Ungültige Anmeldedaten";
        if (version != 3) return "Alte Spielversion – bitte neu herunterladen";
        // Auto mode (log in, or create a new account) is honoured only for the host's own client; a
        // remote client asking for it is downgraded to a normal login, so it still has to match an
        // existing account and password.
        if (mode == AccountStore.LoginMode.Auto && clientId != NetworkManager.ServerClientId)
            mode = AccountStore.LoginMode.Login;
        if (!AccountStore.ValidName(name)) return "Name ungültig: 3–16 Zeichen, nur Buchstaben, Zahlen, _ und -";
        // Duplicates are compared by AccountStore.Key, both against attached players and against
        // logins approved but not yet attached.
        string key = AccountStore.Key(name);
        if (onlineAccounts.ContainsKey(key)) return "Dieser Spieler ist schon online";
        foreach (PlayerSave p in pendingLogins.Values)
            if (AccountStore.Key(p.name) == key) return "Dieser Spieler ist schon online";
        PlayerSave save = AccountStore.Load(name, out bool damaged);
        // A damaged account file rejects the login instead of being treated as missing, otherwise
        // Auto mode would create a fresh account and overwrite the stored one.
        if (damaged) return "Konto-Datei beschädigt – bitte beim Admin melden";
        if (save == null && mode == AccountStore.LoginMode.Login) return "Kein Konto mit diesem Namen – erst „Konto erstellen“";
        if (save != null && mode == AccountStore.LoginMode.Register) return "Der Name ist schon vergeben";
        // Reaching here with no save means mode is Register or Auto; the new account is written
        // to disk at once, before the player object exists.
        if (save == null)
        {
            save = new PlayerSave { name = name, created = DateTime.UtcNow.ToString("o") };
            AccountStore.SetPassword(save, password);
            AccountStore.Save(save);
            Debug.Log("Server: neues Konto '" + name + "' angelegt");
        }
        else if (!AccountStore.CheckPassword(save, password)) return "Falsches Passwort";
        // The entry is keyed by client id, so a later success for the same client replaces it.
        pendingLogins[clientId] = save;
        return null;
    }
    /// <summary>
    /// Binds a spawned NetPlayer to the save approved for its client and loads it into the player.
    /// </summary>
    public void AttachAccount(NetPlayer p)
    {
        if (!pendingLogins.TryGetValue(p.OwnerClientId, out PlayerSave save))
        {
            // If the server's own client has no pending entry, it is logged in here from
            // loginPayload; a successful TryLogin fills the pendingLogins slot read on the next
            // line.
            if (p.OwnerClientId == NetworkManager.ServerClientId && loginPayload != null && TryLogin(loginPayload, p.OwnerClientId) == null)
                save = pendingLogins[p.OwnerClientId];
            else
            {
                Debug.LogWarning("Server: Spieler " + p.OwnerClientId + " hat kein Konto, wird nicht gespeichert");
                return;
            }
        }
        // The player is registered online before its save loads, so further logins with the same
        // name are refused from now on.
        pendingLogins.Remove(p.OwnerClientId);
        onlineAccounts[AccountStore.Key(save.name)] = p;
        p.ServerLoad(save);
        Debug.Log("Server: " + save.name + " angemeldet (Lv." + save.level + ")");
    }
    public void DetachAccount(NetPlayer p)
    {
        // Players that never received an account are neither saved nor unregistered.
        if (p.Account == null) return;
        // Saving happens before removal from onlineAccounts, so the name cannot log in again until
        // its data is written.
        SaveAccount(p);
        onlineAccounts.Remove(AccountStore.Key(p.Account.name));
        Debug.Log("Server: " + p.Account.name + " abgemeldet und gespeichert");
    }
    void SaveAccount(NetPlayer p)
    {
        try
        {
            p.ServerWriteSave();
            AccountStore.Save(p.Account);
        }
        catch (Exception e) { Debug.LogError("Server: Speichern von " + p.Account.name + " fehlgeschlagen: " + e.Message); }
    }
    void SaveAllAccounts()
    {
        foreach (NetPlayer p in NetPlayer.All)
            if (p.Account != null) SaveAccount(p);
    }
    IEnumerator AutoSaveLoop()
    {
        // The loop never ends by itself; it stops only when the coroutine is stopped with its
        // object.
        while (true)
        {
            yield return new WaitForSeconds(60f);
            SaveAllAccounts();
        }
    }
    void OnApplicationQuit()
    {
        // Only the server saves on quit; clients hold no account files.
        if (IsServerRunning) SaveAllAccounts();
    }
    public void ApplySpawnPosition(Vector2 center)
    {
        // Teleports at once only when the player and world exist and the player is outside;
        // otherwise the position is stored in pendingSpawn.
        if (player != null && world != null && !inside) Teleport(center);
        else pendingSpawn = center;
    }
    void BuildAdminUI(Transform canvas)
    {
        // This sprite is shared by the open button and every AdminButton, so it must exist before
        // BuildAdminButtons runs.
        adminBtnSprite = MakeGlassRect(96, 26f, 0.50f, 0.50f);
        RectTransform adminBtnRt = MakeGlassButton(hudPanel.transform, "AdminButton", new Vector2(1f, 1f), new Vector2(-50f, -(70f + topInset + 320f)), 130f, ToggleAdmin);
        adminOpenBtn = adminBtnRt.gameObject;
        adminOpenBtn.SetActive(adminAllowed);
        // Draws a three-slider icon: bars at y 18, 0 and −18, with knobs at x −12, 12 and −4.
        for (int i = 0; i < 3; i++)
        {
            float y = 18f - i * 18f;
            float x = new[] { -12f, 12f, -4f }[i];
            AddImage(adminBtnRt, "Bar", squareSprite, symbolColor, new Vector2(54f, 6f), new Vector2(0f, y));
            AddImage(adminBtnRt, "Knob", squareSprite, symbolColor, new Vector2(10f, 16f), new Vector2(x, y));
        }
        adminPanelObj = new GameObject("AdminPanel", typeof(RectTransform), typeof(Image));
        RectTransform panel = adminPanelObj.GetComponent<RectTransform>();
        panel.SetParent(canvas, false);
        // The panel spans the bottom of the canvas with 40 px side margins; its top sits 1140 px
        // above the bottom, so it is 1100 px tall.
        panel.anchorMin = new Vector2(0f, 0f);
        panel.anchorMax = new Vector2(1f, 0f);
        panel.pivot = new Vector2(0.5f, 0f);
        panel.offsetMin = new Vector2(40f, 40f);
        panel.offsetMax = new Vector2(-40f, 1140f);
        Image bg = adminPanelObj.GetComponent<Image>();
        bg.sprite = panelSprite;
        bg.type = Image.Type.Sliced;
        bg.color = new Color(0.10f, 0.14f, 0.22f, 0.94f);
        Text title = MakeText(panel, "ADMIN-PANEL", 48, new Color(1f, 0.85f, 0.4f), TextAnchor.MiddleCenter);
        Place(title.rectTransform, new Vector2(0.5f, 1f), new Vector2(700f, 80f), new Vector2(0f, -20f));
        RectTransform close = MakeGlassButton(panel, "Close", new Vector2(1f, 1f), new Vector2(-24f, -12f), 90f, ToggleAdmin);
        Image x1 = AddImage(close, "X1", squareSprite, symbolColor, new Vector2(40f, 6f), Vector2.zero);
        Image x2 = AddImage(close, "X2", squareSprite, symbolColor, new Vector2(40f, 6f), Vector2.zero);
        x1.rectTransform.localRotation = Quaternion.Euler(0, 0, 45);
        x2.rectTransform.localRotation = Quaternion.Euler(0, 0, -45);
        RectTransform scrollRt = new GameObject("Scroll", typeof(RectTransform)).GetComponent<RectTransform>();
        scrollRt.SetParent(panel, false);
        scrollRt.anchorMin = Vector2.zero;
        scrollRt.anchorMax = Vector2.one;
        // The scroll area leaves 90 px at the bottom for the status line and 120 px at the top for
        // the title and close button.
        scrollRt.offsetMin = new Vector2(24f, 90f);
        scrollRt.offsetMax = new Vector2(-24f, -120f);
        // RectMask2D clips the list. The clear Image gives the viewport a raycast target, so
        // dragging on empty space still scrolls.
        RectTransform vpRt = new GameObject("Viewport", typeof(RectTransform), typeof(RectMask2D), typeof(Image)).GetComponent<RectTransform>();
        vpRt.SetParent(scrollRt, false);
        Stretch(vpRt, 0f);
        vpRt.GetComponent<Image>().color = Color.clear;
        // Content hangs from the top and grows downward. The ContentSizeFitter sets its height
        // from the layout's preferred size, which gives ScrollRect its scroll range.
        RectTransform cnt = new GameObject("Content", typeof(RectTransform), typeof(VerticalLayoutGroup), typeof(ContentSizeFitter)).GetComponent<RectTransform>();
        cnt.SetParent(vpRt, false);
        cnt.anchorMin = new Vector2(0f, 1f);
        cnt.anchorMax = new Vector2(1f, 1f);
        cnt.pivot = new Vector2(0.5f, 1f);
        cnt.sizeDelta = Vector2.zero;
        cnt.anchoredPosition = Vector2.zero;
        VerticalLayoutGroup vlg = cnt.GetComponent<VerticalLayoutGroup>();
        vlg.spacing = 16f;
        vlg.padding = new RectOffset(10, 10, 10, 30);
        vlg.childControlWidth = true;
        vlg.childControlHeight = true;
        vlg.childForceExpandWidth = true;
        vlg.childForceExpandHeight = false;
        cnt.GetComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        adminContent = cnt;
        ScrollRect sr = scrollRt.gameObject.AddComponent<ScrollRect>();
        sr.viewport = vpRt;
        sr.content = cnt;
        sr.horizontal = false;
        sr.vertical = true;
        sr.movementType = ScrollRect.MovementType.Elastic;
        sr.scrollSensitivity = 40f;
        adminStatus = MakeText(panel, "", 32, new Color(1f, 1f, 1f, 0.85f), TextAnchor.MiddleCenter);
        Place(adminStatus.rectTransform, new Vector2(0.5f, 0f), new Vector2(920f, 60f), new Vector2(0f, 18f));
        BuildAdminButtons();
        // The panel starts hidden; ToggleAdmin shows it.
        adminPanelObj.SetActive(false);
    }
    /// <summary>
    /// Order matters: every button goes into the grid of the AdminSection called most recently
    /// before it.
    /// </summary>
    void BuildAdminButtons()
    {
        AdminSection("LEBEN");
        AdminButton("Schaden 10", () => AdminHealth(-10f));
        AdminButton("Schaden 25", () => AdminHealth(-25f));
        AdminButton("Heilen 10", () => AdminHealth(10f));
        AdminButton("Heilen 25", () => AdminHealth(25f));
        AdminButton("Voll heilen", () => AdminSetHealth(maxHealth));
        AdminButton("Leben auf 10 %", () => AdminSetHealth(maxHealth * 0.1f));
        AdminButton("Leben auf 1", () => AdminSetHealth(1f));
        AdminButton("Max-Leben +20", () => AdminMaxHealth(20f));
        AdminButton("Max-Leben -20", () => AdminMaxHealth(-20f));
        AdminSection("ITEMS");
        // The label is declared first so the click handler can capture it; the handler reads it
        // only on click, after the assignment.
        Text targetLabel = null;
        targetLabel = AdminButton("Ziel: Rucksack", () =>
        {
            adminToInventory = !adminToInventory;
            targetLabel.text = adminToInventory ? "Ziel: Rucksack" : "Ziel: Boden";
            AdminLog(adminToInventory ? "Items landen im Rucksack" : "Items liegen vor dir auf dem Boden");
        });
        AdminButton("Rucksack leeren", AdminClearBag);
        BuildAdminGear();
        BuildAdminMobs();
        BuildAdminLevel();
        AdminSection("SPIELER");
        AdminButton("Zum Startpunkt", AdminTeleportStart);
        AdminButton("Zoom zurücksetzen", () => { targetZoom = 5f; AdminLog("Zoom zurückgesetzt"); });
    }
    /// <summary>
    /// Adds a heading and then a new three-column grid of 290×90 cells, and makes that grid the
    /// target for later AdminButton calls.
    /// </summary>
    void AdminSection(string title)
    {
        Text head = MakeText(adminContent, title, 40, new Color(1f, 0.85f, 0.4f), TextAnchor.MiddleLeft);
        LayoutElement le = head.gameObject.AddComponent<LayoutElement>();
        le.preferredHeight = 64f;
        GameObject gridGo = new GameObject("Grid", typeof(RectTransform), typeof(GridLayoutGroup));
        gridGo.transform.SetParent(adminContent, false);
        GridLayoutGroup grid = gridGo.GetComponent<GridLayoutGroup>();
        grid.cellSize = new Vector2(290f, 90f);
        grid.spacing = new Vector2(14f, 14f);
        grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
        grid.constraintCount = 3;
        grid.childAlignment = TextAnchor.UpperCenter;
        adminGrid = grid.transform;
    }
    /// <summary>
    /// Returns the button's label so callers can change its text later, as the target toggle does.
    /// </summary>
    Text AdminButton(string label, UnityEngine.Events.UnityAction onClick)
    {
        RectTransform rt = new GameObject("Btn", typeof(RectTransform)).GetComponent<RectTransform>();
        rt.SetParent(adminGrid, false);
        Image img = rt.gameObject.AddComponent<Image>();
        img.sprite = adminBtnSprite;
        img.type = Image.Type.Sliced;
        img.color = new Color(0.4f, 0.55f, 0.85f, 1f);
        Button btn = rt.gameObject.AddComponent<Button>();
        btn.targetGraphic = img;
        ColorBlock cb = btn.colors;
        cb.highlightedColor = Color.white;
        cb.pressedColor = new Color(0.7f, 0.7f, 0.7f, 1f);
        cb.fadeDuration = 0.08f;
        btn.colors = cb;
        btn.onClick.AddListener(onClick);
        Text t = MakeText(rt, label, 30, Color.white, TextAnchor.MiddleCenter);
        Stretch(t.rectTransform, 8f);
        return t;
    }
    void AdminLog(string message)
    {
        adminStatus.text = message;
    }
    public void SetAdminAllowed(bool allowed)
    {
        // Repeated calls with the same value do nothing. Revoking access while the panel is open
        // closes it through ToggleAdmin.
        if (allowed == adminAllowed) return;
        adminAllowed = allowed;
        if (adminOpenBtn != null) adminOpenBtn.SetActive(allowed && !adminOpen);
        if (!allowed && adminOpen) ToggleAdmin();
    }
    void ToggleAdmin()
    {
        // Opening is refused without permission, while closing always works.
        if (!adminOpen && !adminAllowed) return;
        adminOpen = !adminOpen;
        // The stick is reset on open so the player does not keep walking behind the panel.
        if (adminOpen) joystick.ResetStick();
        SetHudButtons(!adminOpen);
        adminPanelObj.SetActive(adminOpen);
    }
    void SetHudButtons(bool visible)
    {
        // Every HUD child except HealthBar is toggled, and the admin button stays hidden without
        // permission even when the rest reappear.
        foreach (Transform child in hudPanel.transform)
            if (child.name != "HealthBar")
                child.gameObject.SetActive(visible && (child.gameObject != adminOpenBtn || adminAllowed));
    }
    void AdminHealth(float delta)
    {
        NetAdmin(NetPlayer.AdminOp.AddHp, delta);
        // The status line reports the request sent through NetAdmin, not a confirmed result.
        AdminLog(delta < 0f ? "Schaden " + (-delta) : "Heilen " + delta);
    }
    void AdminSetHealth(float value)
    {
        NetAdmin(NetPlayer.AdminOp.SetHp, value);
        // The label rounds up, so a maxHealth of 125 at 10 % shows "Leben auf 13".
        AdminLog("Leben auf " + Mathf.CeilToInt(value));
    }
    void AdminMaxHealth(float delta)
    {
        NetAdmin(NetPlayer.AdminOp.AddMaxHp, delta);
        AdminLog("Max-Leben " + (delta > 0f ? "+" : "") + delta);
    }
    void AdminClearBag()
    {
        NetAdmin(NetPlayer.AdminOp.ClearBag, 0f);
        AdminLog("Rucksack geleert");
    }
    void AdminTeleportStart()
    {
        // Teleporting to the start is refused while the player is inside.
        if (inside) { AdminLog("Erst die Bar verlassen"); return; }
        Teleport(Vector2.zero);
        AdminLog("Zum Startpunkt teleportiert");
    }
}
