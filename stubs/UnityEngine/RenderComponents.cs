// Stand-in for UnityEngine (Unity): Renderer, SpriteRenderer, MeshRenderer and TextMesh as data holders
// (no drawing), their enums, and RequireComponent. Not Unity's code; written for this project's callers.
using System;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, MiddleLeft = 3, MiddleCenter, MiddleRight, LowerCenter = 7, LowerRight }
    public enum TextAlignment { Left, Center }
    public enum SpriteDrawMode { Simple, Sliced }

    // AddComponent adds the named components first when the GameObject lacks them.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;

        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) { m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3)
            : this(requiredComponent, requiredComponent2) { m_Type2 = requiredComponent3; }
    }

    public class Renderer : Component
    {
        Material mat;

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public Material material { get => mat; set => mat = value; }
        public Material sharedMaterial { get => mat; set => mat = value; }

        // world-space box; a renderer with no geometry is a point at its position
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        Sprite spr;
        Vector2 drawSize;

        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public SpriteDrawMode drawMode { get; set; }

        public Sprite sprite
        {
            get => spr;
            set
            {
                spr = value;
                if (drawMode == SpriteDrawMode.Simple && spr != null) drawSize = spr.rect.size / spr.pixelsPerUnit;
            }
        }

        // the drawn size in local units; follows the sprite in Simple mode
        public Vector2 size { get => drawSize; set => drawSize = value; }

        public override Bounds bounds
        {
            get
            {
                Vector3 pos = transform.position, scale = transform.lossyScale;
                if (spr == null) return new Bounds(pos, Vector3.zero);
                Bounds local = spr.bounds;
                Vector3 c = local.center, s = local.size;
                if (drawMode != SpriteDrawMode.Simple)
                {
                    // pivot stays where it is; the rect grows to the drawn size
                    var pivotFrac = new Vector2(spr.pivot.x / spr.rect.width, spr.pivot.y / spr.rect.height);
                    s = new Vector3(drawSize.x, drawSize.y, 0f);
                    c = new Vector3((0.5f - pivotFrac.x) * s.x, (0.5f - pivotFrac.y) * s.y, 0f);
                }
                if (flipX) c.x = -c.x;
                c = Vector3.Scale(c, scale);
                s = Vector3.Scale(s, scale);
                return new Bounds(pos + c, new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)));
            }
        }
    }

    [RequireComponent(typeof(MeshRenderer))]
    public class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; }
        public float characterSize { get; set; } = 1f;
        public TextAnchor anchor { get; set; } = TextAnchor.UpperLeft;
        public TextAlignment alignment { get; set; } = TextAlignment.Left;
        public Color color { get; set; } = Color.white;
    }
}
