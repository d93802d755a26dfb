/*
 * Shows a short-lived text label that rises and fades out. Spawn builds the object with a small
 * random sideways offset. Update moves it up at 1.1 units per second and removes it after 0.9
 * seconds.
 */
using UnityEngine;

/// Pixel-style floating number/word ("+5", "MISS", "Stunned!") that drifts up and
/// fades. Cosmetic and local only, not networked.
public class FloatText : MonoBehaviour
{
    private TextMesh tm;
    private float life;
    private const float Duration = 0.9f;

    public static void Spawn(Vector3 pos, string text, Color color, float size = 1f)
    {
        var go = new GameObject("FloatText");
        go.transform.position = pos + new Vector3(Random.Range(-0.15f, 0.15f), 0f, 0f);
        var ft = go.AddComponent<FloatText>();
        ft.tm = go.AddComponent<TextMesh>();
        var font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        ft.tm.font = font;
        var mr = go.GetComponent<MeshRenderer>();
        mr.material = font.material;
        // The high order draws the text above renderers with lower sorting order.
        mr.sortingOrder = 30000;
        ft.tm.text = text;
        ft.tm.fontSize = 56;
        ft.tm.characterSize = 0.06f * size;
        ft.tm.anchor = TextAnchor.MiddleCenter;
        ft.tm.color = color;
    }

    private void Update()
    {
        life += Time.deltaTime;
        transform.position += Vector3.up * 1.1f * Time.deltaTime;
        var c = tm.color;
        // Alpha holds at 1 for the first half, then falls linearly; at life 0.675, 1 - (0.75 -
        // 0.5) * 2 = 0.5.
        c.a = Mathf.Clamp01(1f - (life / Duration - 0.5f) * 2f);
        tm.color = c;
        if (life >= Duration) Destroy(gameObject);
    }
}
