// Start program: does Unity's part for MEIN SPIEL on the stand-in in stubs/. It builds the scene
// Unity would load (a camera tagged MainCamera and a GameObject with GameBootstrap), runs the
// player loop and takes typed commands for input and the screen (see README.md).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Program
{
    public static int Main(string[] args)
    {
        var driver = new Driver();
        driver.BuildScene();
        var lines = new ConcurrentQueue<string>();
        // Standard input is read beside the loop; at its end the game goes on running.
        new Thread(() => { string l; while ((l = Console.ReadLine()) != null) lines.Enqueue(l); }) { IsBackground = true }.Start();
        Console.CancelKeyPress += (s, e) => { e.Cancel = true; EngineLoop.RequestQuit(); };
        using var term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; EngineLoop.RequestQuit(); });
        EngineLoop.Run(() => driver.BetweenFrames(lines));
        return 0;
    }
}

/// <summary>The typed commands: input to the game and a look at its screen.</summary>
public class Driver
{
    public GameBootstrap Game { get; private set; }
    public Action<string> Print = Console.WriteLine;
    Action afterWait;
    float resume;

    public void BuildScene()
    {
        var camGo = new GameObject("Main Camera", typeof(Camera));
        camGo.tag = "MainCamera";
        Game = new GameObject("GameBootstrap").AddComponent<GameBootstrap>();
    }

    /// <summary>Carries out the commands that wait, once the first frame has run (Start has built the
    /// menu) and the last command's wait is over.</summary>
    public void BetweenFrames(ConcurrentQueue<string> lines)
    {
        if (Time.frameCount == 0 || Time.unscaledTime < resume) return;
        Continue();
        while (lines.TryDequeue(out string line))
        {
            float wait = Execute(line);
            if (wait > 0f) { resume = Time.unscaledTime + wait; break; }
        }
    }

    /// <summary>Runs what a command left to do once its wait is over.</summary>
    public void Continue()
    {
        Action a = afterWait;
        afterWait = null;
        a?.Invoke();
    }

    /// <summary>Carries out one command; returns the seconds the game should run before the next one.</summary>
    public float Execute(string line)
    {
        string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0) return 0f;
        string rest = line.Trim().Substring(w[0].Length).Trim();
        switch (w[0])
        {
            case "click": Click(rest); return 0f;
            case "type" when w.Length >= 3: Type(string.Join(" ", w, 1, w.Length - 2), w[w.Length - 1]); return 0f;
            case "stick" when w.Length == 3: Stick(Num(w[1]), Num(w[2])); return 0f;
            case "tap" when w.Length == 2:
                SlotUI s = Slot(w[1]);
                if (s == null) return 0f;
                var tap = Pointer(s.transform.position);
                s.OnPointerDown(tap);
                s.OnPointerUp(tap);
                return 0f;
            case "drag" when w.Length == 3: return Drag(Slot(w[1]), Slot(w[2]));
            case "wait" when w.Length == 2: return Num(w[1]);
            case "screen": Screen(); return 0f;
            case "quit": Application.Quit(); return 0f;
        }
        Print("! unbekannter Befehl: " + line);
        return 0f;
    }

    static float Num(string s) => float.Parse(s, System.Globalization.CultureInfo.InvariantCulture);

    static PointerEventData Pointer(Vector2 pos) => new PointerEventData(EventSystem.current) { position = pos };

    static string Plain(string s) => Regex.Replace(s ?? "", "<[^>]+>", "");

    static IEnumerable<T> Below<T>(Transform t) where T : Component
    {
        T c = t.GetComponent<T>();
        if (c != null) yield return c;
        foreach (Transform child in t)
            foreach (T d in Below<T>(child)) yield return d;
    }

    // A button whose label or name is exactly TEXT goes before one whose label only contains it.
    void Click(string what)
    {
        Selectable hit = null;
        foreach (Selectable b in UnityEngine.Object.FindObjectsByType<Selectable>(FindObjectsSortMode.None))
        {
            if (!b.gameObject.activeInHierarchy || !b.enabled || !b.interactable || !(b is Button || b is Toggle)) continue;
            bool exact = b.gameObject.name == what, part = false;
            foreach (Text t in Below<Text>(b.transform))
                if (t.gameObject.activeInHierarchy) { exact |= Plain(t.text) == what; part |= Plain(t.text).Contains(what); }
            if (!(exact || part) || Covered(b)) continue;
            if (exact) { hit = b; break; }
            if (hit == null) hit = b;
        }
        if (hit == null) { Print("! kein Knopf: " + what); return; }
        Print("> " + what);
        if (hit is Toggle toggle) toggle.isOn = !toggle.isOn;
        else ((Button)hit).onClick.Invoke();
    }

    // A touch reaches no button that a full-screen Image drawn after it (and not one of its parents) takes.
    static bool Covered(Selectable b)
    {
        Transform root = b.transform;
        while (root.parent != null) root = root.parent;
        var drawn = new List<Transform>(Below<Transform>(root));
        int at = drawn.IndexOf(b.transform);
        foreach (Image img in UnityEngine.Object.FindObjectsByType<Image>(FindObjectsSortMode.None))
            if (img.isActiveAndEnabled && img.raycastTarget && FullScreen(img.rectTransform)
                && drawn.IndexOf(img.transform) > at && !b.transform.IsChildOf(img.transform)) return true;
        return false;
    }

    // The rect and each parent's up to the canvas are stretched to their parent.
    static bool FullScreen(RectTransform rt)
    {
        for (Transform t = rt; t != null && t.GetComponent<Canvas>() == null; t = t.parent)
            if (!(t is RectTransform r) || r.anchorMin != Vector2.zero || r.anchorMax != Vector2.one
                || r.offsetMin != Vector2.zero || r.offsetMax != Vector2.zero) return false;
        return true;
    }

    void Type(string hint, string text)
    {
        foreach (InputField f in UnityEngine.Object.FindObjectsByType<InputField>(FindObjectsSortMode.None))
        {
            var ph = f.placeholder as Text;
            if (!f.gameObject.activeInHierarchy || ph == null || !ph.text.StartsWith(hint)) continue;
            f.text = text;
            return;
        }
        Print("! kein Feld: " + hint);
    }

    void Stick(float x, float y)
    {
        JoystickUI[] sticks = UnityEngine.Object.FindObjectsByType<JoystickUI>(FindObjectsSortMode.None);
        if (sticks.Length == 0) { Print("! kein Joystick"); return; }
        JoystickUI j = sticks[0];
        var e = Pointer((Vector2)j.transform.position + new Vector2(x, y) * j.radius);
        if (x == 0f && y == 0f) j.OnPointerUp(e);
        else j.OnPointerDown(e);
    }

    /// <summary>0–99 the bag, 100 and up the equipment slots in their order; only open slots count.</summary>
    SlotUI Slot(string number)
    {
        int n = int.Parse(number);
        var bag = new List<SlotUI>();
        var equip = new List<SlotUI>();
        foreach (SlotUI s in UnityEngine.Object.FindObjectsByType<SlotUI>(FindObjectsSortMode.None))
            (s.scroll != null ? bag : equip).Add(s);
        List<SlotUI> list = n >= 100 ? equip : bag;
        int i = n >= 100 ? n - 100 : n;
        if (i < list.Count) return list[i];
        Print("! kein Platz " + number + " (Inventar offen?)");
        return null;
    }

    float Drag(SlotUI from, SlotUI to)
    {
        if (from == null || to == null) return 0f;
        var e = Pointer(from.transform.position);
        from.OnPointerDown(e);
        // In the bag an item drags only after it was held for a moment.
        afterWait = () =>
        {
            e.pointerDrag = from.gameObject;
            from.OnBeginDrag(e);
            e.position = to.transform.position;
            from.OnDrag(e);
            to.OnDrop(e);
            from.OnEndDrag(e);
        };
        return 0.3f;
    }

    void Screen()
    {
        Print("=== Bildschirm ===");
        foreach (Text t in UnityEngine.Object.FindObjectsByType<Text>(FindObjectsSortMode.None))
            if (t.enabled && t.color.a > 0.01f && !string.IsNullOrEmpty(t.text))
                Print("[UI] " + Plain(t.text).Replace("\n", " / "));
        foreach (TextMesh t in UnityEngine.Object.FindObjectsByType<TextMesh>(FindObjectsSortMode.None))
            if (!string.IsNullOrEmpty(t.text))
                Print("[Welt] " + t.text + " bei " + (Vector2)t.transform.position);
        if (Game != null && Game.HasLocalPlayer) Print("Spieler bei " + Game.LocalPlayerPos);
        Print("Monster: " + UnityEngine.Object.FindObjectsByType<Mob>(FindObjectsSortMode.None).Length
            + ", Beute am Boden: " + UnityEngine.Object.FindObjectsByType<NetLoot>(FindObjectsSortMode.None).Length);
    }
}
