// Stand-in for Unity's PlayerPrefs: kept in persistentDataPath/PlayerPrefs.txt (one "key<TAB>value" a line), written on each Set.
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, string> _prefs;
        static string FilePath { get { return Path.Combine(Host.persistentDataPath, "PlayerPrefs.txt"); } }

        static Dictionary<string, string> Prefs
        {
            get
            {
                if (_prefs != null) return _prefs;
                _prefs = new Dictionary<string, string>();
                if (File.Exists(FilePath))
                    foreach (string line in File.ReadAllLines(FilePath))
                    {
                        int i = line.IndexOf('\t');
                        if (i > 0) _prefs[line.Substring(0, i)] = line.Substring(i + 1);
                    }
                return _prefs;
            }
        }

        public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
        public static int GetInt(string key) { return Prefs.TryGetValue(key, out string v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : 0; }
        public static void SetInt(string key, int value) { Prefs[key] = value.ToString(CultureInfo.InvariantCulture); Save(); }

        static void Save()
        {
            var lines = new List<string>();
            foreach (var kv in Prefs) lines.Add(kv.Key + "\t" + kv.Value);
            File.WriteAllLines(FilePath, lines);
        }

        internal static void Unload() { _prefs = null; }
    }
}
