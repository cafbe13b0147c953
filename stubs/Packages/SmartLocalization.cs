// Stand-in for the asset-store SmartLocalization package. The languages it has are the lines of Resources
// "SmartLocalizationLanguages" (one culture code a line); each language's texts are Resources "Language.<code>",
// in the resx text format (<data name="KEY" xml:space="preserve"> <value>text</value> </data>).
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;

namespace SmartLocalization
{
    public delegate void ChangeLanguageEventHandler(LanguageManager thisLanguageManager);

    public class SmartCultureInfo
    {
        public string languageCode;
    }

    public class LanguageManager : MonoBehaviour
    {
        static LanguageManager instance;
        static readonly Regex entry = new Regex("<data\\s+name=\"([^\"]*)\"[^>]*>\\s*<value>(.*?)</value>", RegexOptions.Singleline);

        public ChangeLanguageEventHandler OnChangeLanguage;
        List<SmartCultureInfo> cultures = new List<SmartCultureInfo>();
        Dictionary<string, string> texts = new Dictionary<string, string>();

        // Created on first use and kept across scenes.
        public static LanguageManager Instance {
            get {
                if (instance == null) {
                    GameObject go = new GameObject("LanguageManager");
                    instance = go.AddComponent<LanguageManager>();
                    DontDestroyOnLoad(go);
                    foreach (string line in Resources.Load<TextAsset>("SmartLocalizationLanguages").text.Split('\n')) {
                        if (line.Trim().Length > 0) instance.cultures.Add(new SmartCultureInfo { languageCode = line.Trim() });
                    }
                }
                return instance;
            }
        }

        public static bool HasInstance { get { return instance != null; } }

        public SmartCultureInfo GetCultureInfo(string languageCode)
        {
            return cultures.Find(c => c.languageCode == languageCode);
        }

        // The process's culture, by full name (e.g. "en-GB") or else by language ("en"); null when not had.
        public SmartCultureInfo GetDeviceCultureIfSupported()
        {
            CultureInfo device = CultureInfo.CurrentCulture;
            return GetCultureInfo(device.Name) ?? GetCultureInfo(device.TwoLetterISOLanguageName);
        }

        public void ChangeLanguage(string languageCode)
        {
            TextAsset file = Resources.Load<TextAsset>("Language." + languageCode);
            if (file == null) {
                Debug.LogError("LanguageManager: no Language." + languageCode);
                return;
            }
            texts.Clear();
            foreach (Match m in entry.Matches(file.text)) {
                texts[m.Groups[1].Value] = m.Groups[2].Value.Replace("&lt;", "<").Replace("&gt;", ">")
                    .Replace("&quot;", "\"").Replace("&apos;", "'").Replace("&amp;", "&");
            }
            if (OnChangeLanguage != null) OnChangeLanguage(this);
        }

        public bool HasKey(string key)
        {
            return texts.ContainsKey(key);
        }

        public string GetTextValue(string key)
        {
            string value;
            return texts.TryGetValue(key, out value) ? value : null;
        }
    }
}
