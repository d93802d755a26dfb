/*
 * Scans every sprite renderer in the scene. For house, tree, bush and rock sprites, it adds a box
 * collider at the object's base if none exists and sets the draw order from that base's world
 * height.
 */
using UnityEngine;

/// <summary>
/// Ergaenzt fehlende Kollider an Haeusern, Baeumen, Bueschen und Felsen und setzt
/// die Tiefe (sortingOrder) nach der Fusshoehe: Tiefe = Basis minus Fusshoehe * 50.
/// </summary>
public static class MapObjects
{
    const int SortBase = 16000;
    const float SortFactor = 50f;

    /// <summary>
    /// Lower feet get higher orders and draw in front: feet at y 2 give 16000 minus 100, 15900,
    /// while y 3 gives 15850.
    /// </summary>
    public static int SortOrderFor(float feetY) => SortBase - Mathf.RoundToInt(feetY * SortFactor);

    public static void Prepare()
    {
        foreach (var sr in Object.FindObjectsByType<SpriteRenderer>(FindObjectsSortMode.None))
        {
            if (sr.sprite == null) continue;
            Vector2 feet, size;
            switch (sr.sprite.name)
            {
                case "house":
                    feet = new Vector2(0f, 1.775f);
                    size = new Vector2(3.25f, 3.05f);
                    break;
                case "tree":
                    feet = new Vector2(0f, 0.5f);
                    size = new Vector2(0.55f, 0.45f);
                    break;
                case "bush":
                    feet = new Vector2(0f, 0.4f);
                    size = new Vector2(0.8f, 0.45f);
                    break;
                case "rock":
                    feet = new Vector2(0f, 0.42f);
                    size = new Vector2(0.7f, 0.4f);
                    break;
                default:
                    continue;
            }
            // An existing collider is kept as is, but the sort order below is still set.
            if (sr.GetComponent<Collider2D>() == null)
            {
                var col = sr.gameObject.AddComponent<BoxCollider2D>();
                col.offset = feet; col.size = size;
            }
            // feet is a local offset, so it is converted to world space to include position and
            // scale.
            sr.sortingOrder = SortOrderFor(sr.transform.TransformPoint(feet).y);
        }
    }
}
