// Stand-in for Unity's WWW: file:// URLs, jar: StreamingAssets URLs and plain paths are read at once.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class WWW
    {
        readonly byte[] _bytes = new byte[0];

        public WWW(string url)
        {
            string path = url;
            int jar = url.IndexOf("!/assets/", StringComparison.Ordinal);
            if (url.StartsWith("jar:", StringComparison.Ordinal) && jar >= 0) path = Host.assetsPath + "/StreamingAssets/" + url.Substring(jar + 9);
            else if (url.StartsWith("file://", StringComparison.Ordinal)) path = Uri.UnescapeDataString(url.Substring(7));
            try { _bytes = File.ReadAllBytes(path); }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException) { error = "Cannot open " + path + ": " + e.Message; }
        }

        public bool isDone { get { return true; } }
        public string error { get; }
        public byte[] bytes { get { return _bytes; } }
        public int size { get { return _bytes.Length; } }
        public string text { get { return Resources.Decode(_bytes); } }
    }
}
