// Stand-in for Unity's UnityEngine.Resources (engine not available here): files under Resources/ beside the game's
// assembly, and the prefabs that the host registers (Engine.RegisterPrefab).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<(Type, string), Object> loaded = new Dictionary<(Type, string), Object>();
        private static readonly Dictionary<string, Sprite[]> sheets = new Dictionary<string, Sprite[]>();
        private static readonly Dictionary<string, Object> builtin = new Dictionary<string, Object> { ["Arial.ttf"] = new Font("Arial") };

        private static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        // A prefab (its GameObject, or its root's component T), a ScriptableObject from <path>.json,
        // a Sprite from <path>.png, an AudioClip from <path>.wav or .ogg; null when there is none. Loaded once.
        public static T Load<T>(string path) where T : Object
        {
            if (Engine.prefabs.TryGetValue(path, out GameObject prefab)) return prefab is T asGameObject ? asGameObject : prefab.GetComponent<T>();
            if (loaded.TryGetValue((typeof(T), path), out Object cached)) return (T)cached;
            string file = Path.Combine(Root, path);
            Object asset = null;
            if (typeof(ScriptableObject).IsAssignableFrom(typeof(T)) && File.Exists(file + ".json"))
            {
                asset = (Object)Activator.CreateInstance(typeof(T), true);
                JsonUtility.FromJsonOverwrite(File.ReadAllText(file + ".json"), asset);
            }
            else if (typeof(T) == typeof(Sprite) && File.Exists(file + ".png"))
            {
                (int width, int height) = PngSize(file + ".png");
                asset = new Sprite(null, new Rect(0, 0, width, height));
            }
            else if (typeof(T) == typeof(AudioClip) && (File.Exists(file + ".wav") || File.Exists(file + ".ogg")))
            {
                asset = new AudioClip(null);
            }
            if (asset is null) return null;
            asset.name = Path.GetFileName(path);
            loaded[(typeof(T), path)] = asset;
            return (T)asset;
        }

        // Sprites of a sheet <path>.png cut into squares as high as the image, left to right.
        public static T[] LoadAll<T>(string path) where T : Object
        {
            if (!sheets.TryGetValue(path, out Sprite[] sheet))
            {
                string file = Path.Combine(Root, path) + ".png";
                if (!File.Exists(file)) return new T[0];
                (int width, int height) = PngSize(file);
                string name = Path.GetFileName(path);
                sheet = Enumerable.Range(0, width / height)
                    .Select(i => new Sprite(name + "_" + i, new Rect(i * height, 0, height, height)))
                    .ToArray();
                sheets[path] = sheet;
            }
            return sheet.OfType<T>().ToArray();
        }

        public static Object GetBuiltinResource(Type type, string path) =>
            builtin.TryGetValue(path, out Object resource) && type.IsInstanceOfType(resource) ? resource : null;

        // Width and height from the IHDR chunk, which follows the 8-byte signature (big-endian, bytes 16-23).
        private static (int, int) PngSize(string file)
        {
            var header = new byte[24];
            using (FileStream stream = File.OpenRead(file)) stream.ReadExactly(header);
            return (ReadInt(header, 16), ReadInt(header, 20));
        }

        private static int ReadInt(byte[] bytes, int at) => bytes[at] << 24 | bytes[at + 1] << 16 | bytes[at + 2] << 8 | bytes[at + 3];
    }
}
