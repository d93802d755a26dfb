/*
 * Sets up the multiplayer session and several side systems of the bootstrap. StartNetwork builds a
 * NetworkManager at runtime from prefabs in Resources. RemoveNetwork tears it down over two frames
 * after a failed start, or after a disconnect before the player exists, and resets the shared
 * connecting flag. Dedicated mode reads "-server" and "-port" from the command line, starts a
 * server-only session and then keeps a status text updated. The radar and the zone banner are
 * coroutines that poll the player's feet every 0.1 s and 0.5 s, while the update path checks a
 * remote version file, shows a panel on the menu, and downloads and installs a new build on
 * Android or Windows, with the updating flag keeping a second download from starting.
 */
using System;
using System.Collections;
using System.IO.Compression;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// Baut beim Spielstart alles per Code auf. Zwei Wege:
///   - Editor/Mobil (ohne Kommandozeilenargument): zeigt ein Startmenü, Host oder Client starten.
///   - Dedicated-Server-Build mit "-server [-port N]": startet sofort einen Server, kein Menü, kein Grafikarbeitsspeicher.
public partial class GameBootstrap : MonoBehaviour
{
    // ------------------------------------------------------------- Netzwerk

    private bool StartNetwork(NetMode mode, string ip)
    {
        // Instance is set first, so it points at this bootstrap even when the start fails below.
        Instance = this;
        // All three prefabs are loaded from Resources. If any one is missing, the start aborts
        // with a menu status, and connecting is cleared before returning false.
        var playerPrefab = Resources.Load<GameObject>("Net/NetPlayer");
        MobPrefab = Resources.Load<GameObject>("Net/NetMob");
        LootPrefab = Resources.Load<GameObject>("Net/NetLoot");
        if (playerPrefab == null || MobPrefab == null || LootPrefab == null)
        {
            Debug.LogError("Netzwerk: NetPlayer-, NetMob- oder NetLoot.prefab fehlt in Assets/Resources/Net. Menü oben: MeinSpiel → Netzwerk-Prefabs neu bauen.");
            MenuStatus("Netzwerk-Prefabs fehlen (siehe Console)");
            connecting = false;
            return false;
        }

        var go = new GameObject("NetworkManager");
        // The object is created inactive so the transport, the config and the prefab list are all
        // in place before its components come alive; it is activated only after the prefabs are
        // registered.
        go.SetActive(false);
        var transport = go.AddComponent<UnityTransport>();
        var nm = go.AddComponent<NetworkManager>();
        // Connection approval is on, and the client sends loginPayload as connection data, or an
        // empty array if there is none. Host and server pass the same manager to
        // SetupServerAccounts.
        nm.NetworkConfig = new NetworkConfig
        {
            NetworkTransport = transport,
            PlayerPrefab = playerPrefab,
            EnableSceneManagement = false,
            ConnectionApproval = true,
            ConnectionData = loginPayload ?? new byte[0]
        };
        // Mob and loot prefabs are registered alongside the player prefab so that the server can
        // spawn them as network objects.
        nm.AddNetworkPrefab(playerPrefab);
        nm.AddNetworkPrefab(MobPrefab);
        nm.AddNetworkPrefab(LootPrefab);
        go.SetActive(true);   // NetworkBehaviour registrieren sich erst bei aktivem Objekt

        transport.SetConnectionData(ip, netPort, mode == NetMode.Client ? null : "0.0.0.0");

        if (mode != NetMode.Client)
        {
            SetupServerAccounts(nm);
        }

        // On the server, each connect is only logged. On a client, only the local client's own
        // connect leads into EnterGame.
        nm.OnClientConnectedCallback += id =>
        {
            if (nm.IsServer) { Debug.Log("Server: Spieler " + id + " verbunden (" + nm.ConnectedClientsIds.Count + " online)"); return; }
            if (id == nm.LocalClientId) EnterGame();
        };
        // On a client, an empty DisconnectReason is reported as an unreachable server with ip and
        // port. Only while no player exists yet is the menu told and the network removed. A reason
        // containing "Alte Spielversion" also opens the update panel as required.
        nm.OnClientDisconnectCallback += id =>
        {
            if (nm.IsServer) { Debug.Log("Server: Spieler " + id + " getrennt"); return; }
            string why = string.IsNullOrEmpty(nm.DisconnectReason) ? "Server nicht erreichbar (" + ip + ":" + netPort + ")" : nm.DisconnectReason;
            Debug.LogWarning("Netzwerk: getrennt: " + why);
            if (player == null) { MenuStatus(why); if (why.Contains("Alte Spielversion")) ShowUpdatePanel(true); StartCoroutine(RemoveNetwork(go)); }
        };

        // Server is the fallback for any mode that is neither Client nor Host.
        bool ok = mode == NetMode.Client ? nm.StartClient()
                : mode == NetMode.Host ? nm.StartHost()
                                       : nm.StartServer();
        // A failed start removes the half-built manager in a coroutine, which also resets
        // connecting.
        if (!ok)
        {
            Debug.LogError("Netzwerk: Start fehlgeschlagen. Läuft auf diesem Gerät schon ein Server auf Port " + netPort + "? Oder falsches Passwort?");
            MenuStatus("Start fehlgeschlagen (Port belegt oder falsches Passwort?)");
            StartCoroutine(RemoveNetwork(go));
            return ok;
        }
        // For a client, true only means the attempt has begun; the game is entered later from the
        // connect callback.
        if (mode == NetMode.Client)
        {
            Debug.Log("Netzwerk: verbinde mit " + ip + ":" + netPort);
            return ok;
        }
        Debug.Log("Netzwerk: " + (mode == NetMode.Host ? "Host" : "Server") + " läuft auf Port " + netPort);
        return ok;
    }

    // NetworkManager in der nächsten Runde vollständig entfernen (Singleton muss frei werden)
    private IEnumerator RemoveNetwork(GameObject go)
    {
        // Waiting one frame lets the callback or start call that queued this removal return first.
        // Shutdown runs only while the manager is still listening, and the object is destroyed one
        // frame after that.
        yield return null;
        var nm = go != null ? go.GetComponent<NetworkManager>() : null;
        if (nm != null && nm.IsListening) nm.Shutdown();
        yield return null;
        if (go != null) Destroy(go);
        connecting = false;
    }

    private static bool WantsDedicated()
    {
        // Dedicated mode depends only on "-server" appearing anywhere among the arguments.
        var args = Environment.GetCommandLineArgs();
        return Array.IndexOf(args, "-server") >= 0;
    }

    private static ushort PortFromArgs()
    {
        var args = Environment.GetCommandLineArgs();
        int i = Array.IndexOf(args, "-port");
        ushort p;
        // The port is the argument right after "-port". If "-port" is missing, is the last
        // argument, or is followed by something that is not a number from 0 to 65535, the port is
        // 7777. Example: "-port 9000" gives 9000, while "-port 70000" gives 7777.
        return i >= 0 && i + 1 < args.Length && ushort.TryParse(args[i + 1], out p) ? p : (ushort)7777;
    }

    private void StartDedicated()
    {
        // The IsDedicated guard turns a second call into a no-op. The flag is set before
        // StartNetwork and reset if the start fails.
        if (IsDedicated) return;
        netPort = PortFromArgs();
        IsDedicated = true;
        if (!StartNetwork(NetMode.Server, "0.0.0.0")) { IsDedicated = false; return; }
        Application.targetFrameRate = 30;   // Grafikkarte bleibt kalt, im Container kaum Last
        menuPanel.SetActive(false);
        // The world is built and the status loop started only after the server is running. The
        // menu panel's parent serves as the canvas for the status text.
        BuildServerWorld();
        StartCoroutine(ServerStatus(menuPanel.transform.parent));
    }

    private IEnumerator ServerStatus(Transform canvas)
    {
        var t = MakeText(canvas, "", 48, Color.white, TextAnchor.MiddleCenter);
        Place(t.rectTransform, new Vector2(0.5f, 0.5f), new Vector2(1000f, 400f), Vector2.zero);
        cam.backgroundColor = new Color(0.08f, 0.1f, 0.14f);
        // Because nextLog starts at 0, the first status line is logged immediately and then once
        // every 60 s, while the on-screen text refreshes every second.
        float nextLog = 0f;
        while (true)
        {
            var nm = NetworkManager.Singleton;
            // With no NetworkManager singleton, zero players are shown.
            int online = nm != null ? nm.ConnectedClientsIds.Count : 0;
            string status = "SERVER läuft auf Port " + netPort + "\nSpieler online: " + online + "\nMonster: " + mobs.Count;
            t.text = status;
            if (Time.time >= nextLog)
            {
                nextLog = Time.time + 60f;
                Debug.Log("Server: " + status.Replace("\n", " | "));
            }
            yield return new WaitForSeconds(1f);
        }
    }

    private void BuildRadar()
    {
        // One 64-pixel soft dot sprite is shared by the background disc, the own marker and every
        // blip.
        radarDotSprite = MakeDot(64);
        // The radar is anchored to the top-right corner and pushed down by 550 plus topInset.
        radarRoot = MakeRect("Radar", hudPanel.transform, new Vector2(1f, 1f), new Vector2(RadarSize, RadarSize), new Vector2(-50f, -(550f + topInset)));
        AddImage(radarRoot, "Shadow", shadowSprite, Color.white, Vector2.one * RadarSize * 1.15f, new Vector2(0f, -14f));
        AddImage(radarRoot, "Back", radarDotSprite, new Color(0.05f, 0.08f, 0.12f, 0.45f), Vector2.one * RadarSize, Vector2.zero);
        AddImage(radarRoot, "Glass", MakeGlassDisc(256, 0.06f, 0.30f), glassTint, Vector2.one * RadarSize, Vector2.zero);
        AddImage(radarRoot, "LineH", squareSprite, new Color(1f, 1f, 1f, 0.15f), new Vector2(RadarSize - 30f, 2f), Vector2.zero);
        AddImage(radarRoot, "LineV", squareSprite, new Color(1f, 1f, 1f, 0.15f), new Vector2(2f, RadarSize - 30f), Vector2.zero);
        radarMe = AddImage(radarRoot, "Me", radarDotSprite, Color.white, new Vector2(18f, 18f), Vector2.zero);
        radarText = MakeText(radarRoot, "", 30, Color.white, TextAnchor.UpperCenter);
        Place(radarText.rectTransform, new Vector2(0.5f, 0f), new Vector2(400f, 50f), new Vector2(0f, -55f));
        var sh = radarText.gameObject.AddComponent<Shadow>();
        sh.effectColor = new Color(0f, 0f, 0f, 0.7f);
        sh.effectDistance = new Vector2(2f, -2f);
        StartCoroutine(RadarLoop());
    }

    private IEnumerator RadarLoop()
    {
        while (true)
        {
            yield return new WaitForSeconds(0.1f);
            // Nothing is drawn until both the player and the radar exist.
            if (player == null || radarRoot == null) continue;
            radarRoot.gameObject.SetActive(!inside);  // in der Grotte sieht man nur die Karte
            if (inside) continue;
            // Blip slots are reused by index. used counts the slots filled in this pass, and slots
            // beyond it are hidden afterwards, so the dot list only ever grows.
            Vector2 me = PlayerFeet;
            float range = MaxZoom;
            int used = 0;
            int mobCount = 0;
            // Null mobs and mobs that are not Ready are skipped and not counted. MaxZoom is passed
            // as the blip size for each mob.
            foreach (var m in mobs)
            {
                if (m == null || !m.Ready) continue;
                mobCount++;
                PlaceRadarDot(used++, (Vector2)m.transform.position - me, new Color(1f, 0.3f, 0.25f), range);
            }
            // Other players get a fixed size of 16. The own player, dead players and players
            // inside are skipped, and none of them count toward the text.
            foreach (var np in NetPlayer.All)
            {
                if (np.IsOwner || !np.Alive || np.Inside) continue;
                PlaceRadarDot(used++, np.Feet - me, new Color(0.35f, 0.7f, 1f), 16f);
            }
            for (int i = used; i < radarDots.Count; i++) radarDots[i].enabled = false;
            // The own marker is moved to the end so it draws above blips created later.
            radarMe.transform.SetAsLastSibling();
            radarText.text = mobCount == 0 ? "Keine Monster" : mobCount + " Monster";
        }
    }

    private void PlaceRadarDot(int i, Vector2 offset, Color c, float size)
    {
        // Dots are created on demand until index i exists.
        while (radarDots.Count <= i)
            radarDots.Add(AddImage(radarRoot, "Dot", radarDotSprite, Color.white, Vector2.one * 14f, Vector2.zero));
        float radius = RadarSize * 0.5f - 14f;
        // wer weiter weg ist, erscheint am Rand des Radars und ist blasser
        Vector2 pos = offset / 60f * radius;
        if (pos.magnitude > radius) { pos = pos.normalized * radius; c.a = 0.5f; size *= 0.7f; }
        var img = radarDots[i];
        img.enabled = true;
        img.color = c;
        img.rectTransform.anchoredPosition = pos;
        img.rectTransform.sizeDelta = Vector2.one * size;
    }

    private Sprite MakeDot(int s)
    {
        // Alpha is clamp(c - d): full inside, falling to zero over the last pixel at the rim,
        // which gives a smooth edge. For s = 64, c is 32, so a pixel centre at distance 31.5 gets
        // alpha 0.5.
        var tex = new Texture2D(s, s, TextureFormat.RGBA32, false);
        tex.wrapMode = TextureWrapMode.Clamp;
        float c = s * 0.5f;
        for (int y = 0; y < s; y++)
        for (int x = 0; x < s; x++)
        {
            float d = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), new Vector2(c, c));
            tex.SetPixel(x, y, new Color(1f, 1f, 1f, Mathf.Clamp01(c - d)));
        }
        tex.Apply();
        // The pivot is at the centre, at 100 pixels per unit.
        return Sprite.Create(tex, new Rect(0, 0, s, s), new Vector2(0.5f, 0.5f), 100f);
    }

    // ----------------------------------------------------------- Update

    /// Die eingebettete Build-Zahl (Assets/Resources/build.txt). 0, wenn keine vorhanden ist.
    private static int LocalBuild()
    {
        // A missing asset or text that is not a number gives 0, so any remote build above 0 counts
        // as newer.
        var ta = Resources.Load<TextAsset>("build");
        int b;
        return ta != null && int.TryParse(ta.text.Trim(), out b) ? b : 0;
    }

    /// Neuester weitergegebener APK-Stand vom Update-Server (ohne Passwort abrufbar).
    private IEnumerator CheckForUpdate()
    {
        // Only the Android and Windows players check; the editor and other platforms stop here.
        if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.WindowsPlayer) yield break;
        if (Application.platform == RuntimePlatform.Android)
        {
            // verworfene Installationsdatei aus früheren Runden wieder löschen
            try
            {
                // A leftover update.apk in the cache directory is deleted. Errors are ignored and
                // the check goes on.
                string apk = new AndroidJavaClass("com.unity3d.player.UnityPlayer")
                    .GetStatic<AndroidJavaObject>("currentActivity").Call<AndroidJavaObject>("getCacheDir").Call<string>("getAbsolutePath") + "/update.apk";
                if (System.IO.File.Exists(apk)) System.IO.File.Delete(apk);
            }
            catch { }
        }
        // schneller Check, damit auch die letzte Runde noch vor dem Spielstart sieht, ob es eine neue gibt
        using (var req = UnityWebRequest.Get("https://updates.example/downloads/version.json?t=" + DateTime.UtcNow.Ticks))
        {
            req.timeout = 6;
            yield return req.SendWebRequest();
            // A failed request or unreadable JSON ends the check without any message.
            if (req.result != UnityWebRequest.Result.Success) yield break;
            RemoteVersion rv = null;
            try { rv = JsonUtility.FromJson<RemoteVersion>(req.downloadHandler.text); } catch { }
            if (rv == null) yield break;
            // The platform's build number is compared with the local build. The update is marked
            // required when protocol differs from 3.
            int left = Application.platform == RuntimePlatform.Android ? rv.androidBuild : rv.windowsBuild;
            if (left > LocalBuild()) ShowUpdatePanel(rv.protocol != 3);
        }
    }

    /// Zeigt den Update-Hinweis, den Updatedownload nur einmal starten.
    public void ShowUpdatePanel(bool required)
    {
        // The panel only appears while the menu is visible; during play the call does nothing.
        if (menuPanel == null || !menuPanel.activeSelf) return;   // im Spiel nächste Runde der Prüfung abwarten
        if (updatePanel == null) BuildUpdatePanel();
        updatePanel.SetActive(true);
        updatePanel.transform.SetAsLastSibling();
        // While a download runs the text is left alone so it does not overwrite progress. The
        // "Später" button is hidden when the update is required or already running.
        if (!updating)
            updateText.text = required ? "Neue Version nötig\n<size=36>Diese Version passt nicht mehr zum Server.</size>"
                                       : "Neue Version verfügbar\n<size=36>Mit Neuerungen und Fehlerbehebungen.</size>";
        updateLaterBtn.SetActive(!required && !updating);
    }

    private void BuildUpdatePanel()
    {
        // The panel is built on first use under the menu panel, as a full-size overlay dimmed with
        // 60 percent black.
        updatePanel = new GameObject("UpdatePanel", typeof(RectTransform), typeof(Image));
        var panelRt = updatePanel.GetComponent<RectTransform>();
        panelRt.SetParent(menuPanel.transform, false);
        Stretch(panelRt, 0f);
        updatePanel.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.6f);
        var card = MakeRect("Card", panelRt, new Vector2(0.5f, 0.5f), new Vector2(880f, 640f), new Vector2(0f, 20f));
        var img = card.gameObject.AddComponent<Image>();
        img.sprite = menuCardSprite;
        img.type = Image.Type.Sliced;
        img.color = new Color(0.14f, 0.2f, 0.3f, 0.97f);
        updateText = MakeText(card, "", 56, Color.white);
        updateText.supportRichText = true;
        Place(updateText.rectTransform, new Vector2(0.5f, 0.5f), new Vector2(800f, 280f), new Vector2(0f, 150f));
        AddShadow(updateText);
        MakeMenuButton(card, "JETZT AKTUALISIEREN", new Vector2(0f, -70f), new Vector2(780f, 130f),
            new Color(0.25f, 0.62f, 0.36f), StartUpdate);
        // "Später" only hides the panel, so the next ShowUpdatePanel call shows it again.
        updateLaterBtn = MakeMenuLink(card, "Später", new Vector2(0f, -220f), () => updatePanel.SetActive(false));
    }

    private void StartUpdate()
    {
        // While updating is set, further taps are ignored, and the platform decides which
        // installer runs.
        if (updating) return;
        StartCoroutine(Application.platform == RuntimePlatform.Android ? UpdateAndroid() : UpdateWindows());
    }

    private IEnumerator UpdateWindows()
    {
        updating = true;
        updateLaterBtn.SetActive(false);
        // The temp folder is wiped and recreated so files from an earlier attempt do not make the
        // extraction fail on existing files.
        string temp = System.IO.Path.Combine(Application.temporaryCachePath, "update");
        try
        {
            if (System.IO.Directory.Exists(temp)) System.IO.Directory.Delete(temp, true);
            System.IO.Directory.CreateDirectory(temp);
        }
        catch (Exception e) { UpdateFailed(e.Message); yield break; }
        string zip = System.IO.Path.Combine(temp, "MeinSpiel-Windows.zip");
        using (var req = new UnityWebRequest("https://updates.example/downloads/MeinSpiel-Windows.zip?t=" + DateTime.UtcNow.Ticks))
        {
            req.downloadHandler = new DownloadHandlerFile(zip);
            var op = req.SendWebRequest();
            // Progress is rounded to a whole percent and redrawn every frame until the request is
            // done.
            while (!op.isDone) { updateText.text = "Lade Update ...\n<size=44>" + Mathf.RoundToInt(req.downloadProgress * 100) + " %</size>"; yield return null; }
            if (req.result != UnityWebRequest.Result.Success) { UpdateFailed(req.error); yield break; }
        }
        updateText.text = "Installiere ...\n<size=36>Das Spiel startet gleich neu.</size>";
        yield return null;
        // One frame is yielded first so the "Installiere" text shows before the extraction blocks.
        // On success the game quits, leaving the batch file to copy the files.
        string err = InstallWindowsUpdate(temp, zip);
        if (err != null) UpdateFailed(err);
        else Application.Quit();
    }

    private IEnumerator UpdateAndroid()
    {
        updating = true;
        updateLaterBtn.SetActive(false);
        AndroidJavaObject activity = null;
        string apk = null;
        try
        {
            // If the activity or cache path cannot be reached, the update falls back to a browser
            // download.
            activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
            apk = activity.Call<AndroidJavaObject>("getCacheDir").Call<string>("getAbsolutePath") + "/update.apk";
        }
        catch (Exception e) { Debug.LogWarning("Update: " + e.Message); }
        if (apk == null) { UpdateViaBrowser(); yield break; }
        using (var req = new UnityWebRequest("https://updates.example/downloads/MeinSpiel.apk?t=" + DateTime.UtcNow.Ticks))
        {
            req.downloadHandler = new DownloadHandlerFile(apk);
            var op = req.SendWebRequest();
            while (!op.isDone)
            {
                updateText.text = "Lade Update ...\n<size=44>" + Mathf.RoundToInt(req.downloadProgress * 100) + " %</size>";
                yield return null;
            }
            if (req.result != UnityWebRequest.Result.Success) { UpdateFailed(req.error); yield break; }
        }
        // Android verlangt beim ersten Mal eine eigene Einstellung „Apps aus dieser Quelle zulassen“. Geführt dahin, dann von selbst weitermachen.
        if (!CanInstallPackages(activity))
        {
            updateText.text = "Einmal erlauben\n<size=34>Gleich öffnet sich eine Einstellung:\n„Aus dieser Quelle zulassen“ einschalten,\ndann zurück zum Spiel.</size>";
            yield return new WaitForSeconds(2.5f);
            OpenInstallPermissionSettings(activity);
            // After the settings open, permission is polled every 0.5 s for up to 180 s, which is
            // at most 360 checks, before giving up.
            for (float waited = 0f; !CanInstallPackages(activity) && waited < 180f; waited += 0.5f)
                yield return new WaitForSeconds(0.5f);
            if (!CanInstallPackages(activity)) { UpdateFailed("Installieren wurde nicht erlaubt."); yield break; }
        }
        // direkt den Installer aufrufen. Das Systemfenster mit „Installieren“ öffnet sich.
        try
        {
            // The installer is given a content URI rather than a file path, is started as a new
            // task, and gets read permission through the flag.
            var uri = new AndroidJavaClass("android.net.Uri").CallStatic<AndroidJavaObject>("parse",
                "content://com.meldara.meinspiel.update/update.apk");
            var intent = new AndroidJavaObject("android.content.Intent", "android.intent.action.VIEW");
            intent.Call<AndroidJavaObject>("setDataAndType", uri, "application/vnd.android.package-archive");
            intent.Call<AndroidJavaObject>("addFlags", 0x10000000 /*NEW_TASK*/ | 0x00000001 /*GRANT_READ*/);
            activity.Call("startActivity", intent);
            updateText.text = "Fast fertig\n<size=36>Tippe auf „Installieren“.\nDein Konto bleibt erhalten.</size>";
        }
        catch (Exception e) { Debug.LogWarning("Update: Installer ließ sich nicht öffnen: " + e.Message); UpdateViaBrowser(); }
    }

    private static bool CanInstallPackages(AndroidJavaObject activity)
    {
        // Any exception counts as allowed, so the update goes straight on to the installer
        // attempt.
        try { return activity.Call<AndroidJavaObject>("getPackageManager").Call<bool>("canRequestPackageInstalls"); }
        catch { return true; }
    }

    private static void OpenInstallPermissionSettings(AndroidJavaObject activity)
    {
        try
        {
            // The "package:" URI points the settings screen at this app's own identifier.
            var uri = new AndroidJavaClass("android.net.Uri").CallStatic<AndroidJavaObject>("parse", "package:" + Application.identifier);
            var intent = new AndroidJavaObject("android.content.Intent", "android.settings.MANAGE_UNKNOWN_APP_SOURCES", uri);
            activity.Call("startActivity", intent);
        }
        catch (Exception e) { Debug.LogWarning("Update: Einstellung ließ sich nicht öffnen: " + e.Message); }
    }

    private void UpdateViaBrowser()
    {
        // updating is cleared because the browser now handles the download, so StartUpdate can run
        // again.
        updating = false;
        updateText.text = "Download startet ...\n<size=34>Danach die Datei öffnen und „Installieren“ tippen.\nDein Konto bleibt erhalten.</size>";
        Application.OpenURL("https://updates.example/downloads/MeinSpiel.apk?t=" + DateTime.UtcNow.Ticks);
    }

    private void UpdateFailed(string why)
    {
        updating = false;
        // The "Später" button comes back so the player can close the panel.
        updateText.text = "Update fehlgeschlagen\n<size=32>" + why + "\nAlternativ: https://updates.example</size>";
        updateLaterBtn.SetActive(true);
    }

    /// Windows kann die laufende Datei nicht ersetzen. Kleine Stapeldatei, die nach dem Beenden kopiert und das Spiel neu startet.
    private string InstallWindowsUpdate(string temp, string zip)
    {
        try
        {
            // The zip is extracted into "neu". If a subfolder with the game's name exists, that
            // folder is the source; otherwise the extraction root is used.
            string extracted = System.IO.Path.Combine(temp, "neu");
            ZipFile.ExtractToDirectory(zip, extracted);
            string src = System.IO.Path.Combine(extracted, "MeinSpiel");
            if (!System.IO.Directory.Exists(src)) src = extracted;
            // The game directory is the parent of the data folder, and the executable is expected
            // there.
            string dir = System.IO.Path.GetDirectoryName(Application.dataPath);
            string exe = System.IO.Path.Combine(dir, "MeinSpiel.exe");
            int pid = System.Diagnostics.Process.GetCurrentProcess().Id;
            string bat = System.IO.Path.Combine(temp, "update.bat");
            // The batch file loops while the current PID still appears in tasklist, pausing about
            // a second each round through ping. robocopy then copies subfolders with 5 retries 1 s
            // apart and no output, and finally the game is started again.
            System.IO.File.WriteAllText(bat,
                "@echo off\r\n" +
                ":warten\r\n" +
                "tasklist /FI \"PID eq " + pid + "\" | find \"" + pid + "\" >nul && (ping -n 2 127.0.0.1 >nul & goto warten)\r\n" +
                "robocopy \"" + src + "\" \"" + dir + "\" /E /R:5 /W:1 /NFL /NDL /NJH /NJS >nul\r\n" +
                "start \"\" \"" + exe + "\"\r\n");
            // cmd runs the batch without a window. The method returns null on success and
            // otherwise the exception message, which UpdateWindows then shows.
            var psi = new System.Diagnostics.ProcessStartInfo("cmd.exe", "/c \"" + bat + "\"")
                { CreateNoWindow = true, UseShellExecute = false };
            System.Diagnostics.Process.Start(psi);
            return null;
        }
        catch (Exception e) { return e.Message; }
    }

    // Zonen: Lage deterministisch aus world.centerX/Y.
    private static float ZWob(float th) { return 7f * Mathf.Sin(2f * th + 0.4f) + 5f * Mathf.Sin(3f * th + 1.9f) + 3f * Mathf.Sin(5f * th + 0.8f); }
    /// <summary>
    /// Both curves depend only on the angle. ZWob moves the ring borders by at most 15 units either
    /// way, and ZCityR keeps the city edge between 48 and 66, so the borders are fixed shapes
    /// around the centre.
    /// </summary>
    private static float ZCityR(float th) { return 57f + 4f * Mathf.Sin(2f * th + 0.7f) + 3f * Mathf.Sin(3f * th + 2.1f) + 2f * Mathf.Sin(5f * th + 4f); }

    /// 0 = Stadt, 1 und 2 = Ringe, 3 = Verlorener Boden.
    public int ZoneAt(Vector2 p)
    {
        // Without a world, every point counts as city.
        if (world == null) return 0;
        float dx = p.x - world.centerX, dy = p.y - world.centerY;
        float d = Mathf.Sqrt(dx * dx + dy * dy);
        float th = Mathf.Atan2(dy, dx);
        float w = ZWob(th);
        // Zones are tested from the inside out, and the city gets an extra 8 units. Example: at an
        // angle where ZCityR is 57, a distance of 60 is below 65, so it is zone 0.
        if (d < ZCityR(th) + 8f) return 0;
        if (d < world.r2 + w) return 1;
        if (d < world.r3 + w) return 2;
        return 3;
    }

    private void ZoneRadii(int zone, float th, out float inner, out float outer)
    {
        float w = ZWob(th);
        // Zone 1 runs from the city edge plus 8 to r2, and zone 2 from r2 to r3. Any other zone, 0
        // included, gets r3 up to boundaryR minus 8. These borders must stay in line with ZoneAt.
        switch (zone) { case 2: inner = world.r2 + w; break; case 1: inner = ZCityR(th) + 8f; break; default: inner = world.r3 + w; break; }
        switch (zone) { case 2: outer = world.r3 + w; break; case 1: outer = world.r2 + w; break; default: outer = world.boundaryR - 8f; break; }
    }

    private IEnumerator ZoneLoop()
    {
        while (hudPanel == null) yield return null;
        zoneBanner = MakeText(hudPanel.transform, "", 56, new Color(1f, 0.93f, 0.7f), TextAnchor.MiddleCenter);
        Place(zoneBanner.rectTransform, new Vector2(0.5f, 1f), new Vector2(900f, 170f), new Vector2(0f, -(190f + topInset)));
        zoneBanner.raycastTarget = false;
        var sh = zoneBanner.gameObject.AddComponent<Outline>();
        sh.effectColor = new Color(0f, 0f, 0f, 0.9f);
        sh.effectDistance = new Vector2(3f, -3f);
        // The banner starts fully transparent.
        zoneBanner.color = new Color(1f, 1f, 1f, 0f);
        while (true)
        {
            yield return new WaitForSeconds(0.5f);
            if (inside || player == null) continue;
            int z = ZoneAt(PlayerFeet);
            if (z != currentZone)
            {
                // A currentZone below zero means no zone has been found yet, so a first reading of
                // the city stays silent.
                bool first = currentZone < 0;
                currentZone = z;
                if (first && z == 0) continue;   // am Start nicht sofort ankündigen
                // Rings are looked up at z - 1 for zones 1 to 3, and ZoneNames at z.
                string lv = z == 0 ? "Sichere Zone" : "Lv. " + world.rings[z - 1].lvMin + " – " + world.rings[z - 1].lvMax;
                // A banner that is still showing is stopped so the new zone replaces it at once.
                if (bannerRoutine != null) StopCoroutine(bannerRoutine);
                bannerRoutine = StartCoroutine(BannerShow(ZoneNames[z] + "\n<size=34>" + lv + "</size>"));
            }
        }
    }

    private IEnumerator BannerShow(string text)
    {
        zoneBanner.supportRichText = true;
        zoneBanner.text = text;
        var baseCol = new Color(1f, 0.93f, 0.7f);
        float t = 0f;
        // Unscaled time keeps the fade running at any time scale: 0.4 s fade in, 3 s hold, 1 s
        // fade out. The final colours are set directly because t overshoots its limit.
        while (t < 0.4f) { t += Time.unscaledDeltaTime; zoneBanner.color = new Color(baseCol.r, baseCol.g, baseCol.b, t / 0.4f); yield return null; }
        zoneBanner.color = baseCol;
        yield return new WaitForSecondsRealtime(3f);
        t = 0f;
        while (t < 1f) { t += Time.unscaledDeltaTime; zoneBanner.color = new Color(baseCol.r, baseCol.g, baseCol.b, 1f - t); yield return null; }
        zoneBanner.color = new Color(baseCol.r, baseCol.g, baseCol.b, 0f);
    }
}
