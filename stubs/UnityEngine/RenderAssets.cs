// Stand-in for UnityEngine (Unity): Texture2D (pixels kept in memory, PNG size from its header), Sprite,
// Font and Material as data holders; nothing is drawn. Not Unity's code; written for this project's callers.
using System;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Texture, sprite, font and material data holders whose texture pixels are written only by
    /// SetPixel. The PNG reader reads just the first 24 bytes, checks the signature and the IHDR
    /// tag, and takes the big-endian width and height, so a texture loaded from a file has the
    /// right size but clear pixels.
    /// </summary>
    public enum TextureFormat { RGBA32 = 4 }
    public enum FilterMode { Point, Bilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum SpriteMeshType { FullRect, Tight }

    public class Texture2D : Object
    {
        readonly Color32[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            if (width <= 0 || height <= 0) throw new ArgumentException("Texture2D: width and height must be above 0");
            this.width = width; this.height = height;
            pixels = new Color32[width * height];
        }

        public int width { get; }
        public int height { get; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height) return;
            pixels[y * width + x] = color;
        }
        /// <summary>
        /// This is empty here, whereas Unity uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply() { }

        // Stand-in only (used by Resources.Load<Texture2D>): a texture of the PNG's size, pixels clear; null if missing.
        public static Texture2D FromPngFile(string file)
        {
            if (!File.Exists(file)) return null;
            byte[] head = new byte[24];
            using (var fs = File.OpenRead(file))
                if (fs.Read(head, 0, 24) < 24) throw new InvalidDataException("not a PNG: " + file);
            byte[] sig = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            for (int i = 0; i < 8; i++)
                if (head[i] != sig[i]) throw new InvalidDataException("not a PNG: " + file);
            if (head[12] != 'I' || head[13] != 'H' || head[14] != 'D' || head[15] != 'R') throw new InvalidDataException("PNG without IHDR: " + file);
            int w = (head[16] << 24) | (head[17] << 16) | (head[18] << 8) | head[19];
            int h = (head[20] << 24) | (head[21] << 16) | (head[22] << 8) | head[23];
            return new Texture2D(w, h, TextureFormat.RGBA32, false) { name = Path.GetFileNameWithoutExtension(file) };
        }
    }

    public class Sprite : Object
    {
        Sprite() { }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }          // in pixels, from the rect's lower left corner
        public float pixelsPerUnit { get; private set; }
        public Vector4 border { get; private set; }         // left, bottom, right, top in pixels

        // local bounds: the rect in world units around the pivot
        public Bounds bounds => new Bounds(
            new Vector3((rect.width / 2f - pivot.x) / pixelsPerUnit, (rect.height / 2f - pivot.y) / pixelsPerUnit, 0f),
            new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f));

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
            => Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero);

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude,
            SpriteMeshType meshType, Vector4 border)
        {
            if (texture == null) throw new ArgumentNullException(nameof(texture));
            if (rect.xMin < 0 || rect.yMin < 0 || rect.xMax > texture.width || rect.yMax > texture.height)
            {
                Debug.LogError("Could not create sprite (" + rect.x + ", " + rect.y + ", " + rect.width + ", " + rect.height
                    + ") from a texture (" + texture.name + ") of size " + texture.width + "x" + texture.height);
                return null;
            }
            return new Sprite
            {
                texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit, border = border,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), name = ""
            };
        }
    }

    public class Material : Object
    {
        internal Material(string name) { this.name = name; }
    }

    public class Font : Object
    {
        public Font() { material = new Material("Font Material"); }
        public Material material { get; set; }
    }
}

namespace UnityEngine.Tilemaps
{
    // Only imported by the game; nothing in it is used.
    internal static class TilemapsNamespace { }
}
