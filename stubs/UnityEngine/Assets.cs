// Stand-in for Unity's asset types (UnityEngine.Sprite, Texture2D, Material, Font, AudioClip; engine not available here).
using System;

namespace UnityEngine
{
    public enum TextureFormat
    {
        ARGB32 = 5
    }

    public enum FilterMode
    {
        Point,
        Bilinear
    }

    public class Texture2D : Object
    {
        // Allocated when first written or read: textures loaded for sprites are never decoded.
        private Color[] pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; }

        public int height { get; }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        // Counts the Apply calls (a renderer redraws when it changes).
        public uint updateCount { get; private set; }

        // Row by row from the bottom-left, index y * width + x.
        public void SetPixels(Color[] colors)
        {
            pixels = (Color[])colors.Clone();
        }

        public Color[] GetPixels() => pixels == null ? new Color[width * height] : (Color[])pixels.Clone();

        public void Apply() => updateCount++;
    }

    public class Sprite : Object
    {
        internal Sprite(string name, Texture2D texture, Rect rect)
        {
            this.name = name;
            this.texture = texture;
            this.rect = rect;
        }

        public Texture2D texture { get; }

        // The sprite's cell in its texture, in pixels.
        public Rect rect { get; }
    }

    public class Material : Object
    {
        public Texture2D mainTexture { get; set; }
    }

    public class Font : Object
    {
        public Font(string name)
        {
            this.name = name;
        }
    }

    // Only its name is kept: nothing is played.
    public class AudioClip : Object
    {
        internal AudioClip(string name)
        {
            this.name = name;
        }
    }
}
