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
        // Null until SetPixels: a new texture reads as transparent.
        private Color[] pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; }

        public int height { get; }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        // Row by row from the bottom-left, index y * width + x.
        public void SetPixels(Color[] colors)
        {
            pixels = (Color[])colors.Clone();
        }

        public Color[] GetPixels() => pixels == null ? new Color[width * height] : (Color[])pixels.Clone();

        // Sends the pixels to the graphics card in Unity; here they are read where they are.
        public void Apply() { }
    }

    public class Sprite : Object
    {
        internal Sprite(string name, Rect rect)
        {
            this.name = name;
            this.rect = rect;
        }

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
