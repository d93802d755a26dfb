/*
 * Builds a timed item pile in the world and runs its countdown each frame until it expires. Spawn
 * creates the root object, a sprite child and a timer label child, and hands in the game reference
 * that Update needs. Each frame Update lowers the remaining time, refreshes the label only when
 * the whole second changes, bobs and flickers the sprite, and tells the game whether the player's
 * feet are near. On expiry it calls ChestExpired and destroys itself; OnDestroy then reports the
 * chest as not near.
 */
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

/// Item pile a dead player drops. Counts down and expires; reports to the game
/// whether the local player stands near it.
public class DeathChest : MonoBehaviour
{
    public int id;
    public List<Item> items = new List<Item>();

    private GameBootstrap game;
    private SpriteRenderer sr;
    private TextMesh timerTm;
    private MeshRenderer timerMr;
    /// <summary>
    /// Starting at -1 makes the first Update always write the label, since any positive remaining
    /// rounds up to at least 1.
    /// </summary>
    private int shownSec = -1;
    private float bob;

    /// <summary>
    /// Spawn overwrites this default with secondsLeft.
    /// </summary>
    public float remaining = Lifetime;
    public const float Lifetime = 1200f; // 20min

    public static DeathChest Spawn(GameBootstrap g, Vector2 pos, List<Item> content, int chestId, float secondsLeft)
    {
        var go = new GameObject("DeathChest");
        go.transform.position = pos;
        var bc = go.AddComponent<DeathChest>();
        bc.game = g;
        bc.items = content;
        bc.id = chestId;
        bc.remaining = secondsLeft;

        var visual = new GameObject("Visual");
        visual.transform.SetParent(go.transform, false);
        visual.transform.localScale = Vector3.one * 1.2f;
        bc.sr = visual.AddComponent<SpriteRenderer>();

        // Fall back to a colored square if the chest texture is missing.
        var chestTex = Resources.Load<Texture2D>("chest");
        if (chestTex != null)
        {
            chestTex.filterMode = FilterMode.Point;
            // The pivot sits near the bottom edge, at 16 texture pixels per world unit.
            bc.sr.sprite = Sprite.Create(chestTex, new Rect(0, 0, chestTex.width, chestTex.height),
                new Vector2(0.5f, 0.1f), 16f);
        }
        else
        {
            bc.sr.sprite = g.SquareSprite;
            bc.sr.color = new Color(0.6f, 0.4f, 0.2f);
            visual.transform.localScale = Vector3.one * 0.7f;
        }
        bc.sr.sortingOrder = WorldSort.SortOrderFor(pos.y);

        var tmGo = new GameObject("Timer");
        tmGo.transform.SetParent(go.transform, false);
        tmGo.transform.localPosition = new Vector3(0, 1.3f, 0);
        bc.timerTm = tmGo.AddComponent<TextMesh>();
        var font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        bc.timerTm.font = font;
        bc.timerMr = tmGo.GetComponent<MeshRenderer>();
        bc.timerMr.material = font.material;
        // One above the sprite so the timer draws over the chest.
        bc.timerMr.sortingOrder = bc.sr.sortingOrder + 1;
        bc.timerTm.fontSize = 48;
        bc.timerTm.characterSize = 0.05f;
        bc.timerTm.anchor = TextAnchor.LowerCenter;
        bc.timerTm.alignment = TextAlignment.Center;
        return bc;
    }

    private void Update()
    {
        // Only Spawn sets game, so a chest made any other way stays inert.
        if (game == null) return;
        remaining -= Time.deltaTime;
        if (remaining <= 0f)
        {
            game.ChestExpired(this);
            // Destroy runs OnDestroy, which clears the proximity flag after ChestExpired.
            Destroy(gameObject);
            return;
        }

        // Flicker close to expiring.
        sr.color = remaining < 30f
            ? new Color(1f, 1f, 1f, 0.5f + 0.5f * Mathf.Sin(Time.time * 10f))
            : Color.white;

        // Timer text.
        int sec = Mathf.CeilToInt(remaining);
        // For example, remaining 75.3 gives sec 76 and text "1:16"; at 60 or below the label turns
        // red.
        if (sec != shownSec)
        {
            shownSec = sec;
            int m = sec / 60;
            int s = sec % 60;
            timerTm.text = m + ":" + s.ToString("00");
            timerTm.color = sec <= 60 ? new Color(1f, 0.4f, 0.4f) : new Color(1f, 0.9f, 0.5f);
        }

        bob += Time.deltaTime * 3f;
        // The offset swings between 0 and 0.08 units.
        sr.transform.localPosition = new Vector3(0, 0.04f + Mathf.Sin(bob) * 0.04f, 0);

        float dist = Vector2.Distance(game.PlayerFeet, transform.position);
        // Proximity is sent every frame, true within 1.5 units of the chest's position.
        game.ChestProximity(this, dist < 1.5f);
    }

    private void OnDestroy()
    {
        if (game != null) game.ChestProximity(this, false);
    }
}
