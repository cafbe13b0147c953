// Stand-in for Unity's Resources: prefabs and other assets (a Material) the host registered, and files under
// Assets/Resources: TextAsset from .txt/.json/.xml/.bytes/.csv, AudioClip from a PCM .wav, blank Texture2D/Sprite of
// the image's size from .png/.jpg.
// Names match without case, as in Unity; each asset is loaded once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly string[] TextExt = { ".txt", ".json", ".xml", ".bytes", ".csv" }, ImageExt = { ".png", ".jpg", ".jpeg" };
        static readonly Dictionary<string, Object> _loaded = new Dictionary<string, Object>();

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path, Type systemTypeInstance)
        {
            Type t = systemTypeInstance;
            if (Host._assets.TryGetValue(path, out Object a) && a && t.IsInstanceOfType(a)) return a;
            foreach (string file in Files(path))
            {
                string ext = Path.GetExtension(file).ToLowerInvariant();
                Type kind = Array.IndexOf(TextExt, ext) >= 0 ? typeof(TextAsset) : ext == ".wav" ? typeof(AudioClip)
                    : Array.IndexOf(ImageExt, ext) < 0 ? null : t == typeof(Sprite) ? typeof(Sprite) : typeof(Texture2D);
                if (kind == null || !t.IsAssignableFrom(kind)) continue;
                string key = file + "|" + kind.Name;
                if (_loaded.TryGetValue(key, out Object o)) return o;
                string name = Path.GetFileNameWithoutExtension(file);
                byte[] bytes = File.ReadAllBytes(file);
                if (kind == typeof(TextAsset)) o = new TextAsset(bytes) { name = name };
                else if (kind == typeof(AudioClip)) o = AudioClip.FromWav(name, bytes);
                else
                {
                    ImageSize(bytes, out int w, out int h);
                    var tex = new Texture2D(w, h) { name = name };
                    o = kind == typeof(Texture2D) ? tex : (Object)Sprite.Create(tex, new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f));
                    o.name = name;
                }
                return _loaded[key] = o;
            }
            return null;
        }

        // Files named <path>.<ext> under Assets/Resources, any case.
        static IEnumerable<string> Files(string path)
        {
            string dir = Path.Combine(Host.assetsPath, "Resources");
            string[] parts = path.Split('/');
            for (int i = 0; i < parts.Length - 1; i++)
            {
                if (!Directory.Exists(dir)) yield break;
                string next = null;
                foreach (string d in Directory.GetDirectories(dir))
                    if (string.Equals(Path.GetFileName(d), parts[i], StringComparison.OrdinalIgnoreCase)) { next = d; break; }
                if (next == null) yield break;
                dir = next;
            }
            if (!Directory.Exists(dir)) yield break;
            string[] files = Directory.GetFiles(dir);
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string f in files)
                if (string.Equals(Path.GetFileNameWithoutExtension(f), parts[parts.Length - 1], StringComparison.OrdinalIgnoreCase)) yield return f;
        }

        static void ImageSize(byte[] b, out int w, out int h)
        {
            w = h = 2;
            if (b.Length > 24 && b[0] == 0x89 && b[1] == 'P') { w = b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19]; h = b[20] << 24 | b[21] << 16 | b[22] << 8 | b[23]; return; }
            for (int i = 2; i + 8 < b.Length && b[i] == 0xFF;)
            {
                int m = b[i + 1];
                if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC) { h = b[i + 5] << 8 | b[i + 6]; w = b[i + 7] << 8 | b[i + 8]; return; }
                i += 2 + (b[i + 2] << 8 | b[i + 3]);
            }
        }

        internal static string Decode(byte[] bytes)
        {
            using (var r = new StreamReader(new MemoryStream(bytes), Encoding.UTF8, true)) return r.ReadToEnd();
        }

        internal static void Clear() { _loaded.Clear(); }
    }

    public class TextAsset : Object
    {
        readonly byte[] _bytes;
        internal TextAsset(byte[] bytes) { _bytes = bytes; }
        public string text { get { return Resources.Decode(_bytes); } }
    }
}
