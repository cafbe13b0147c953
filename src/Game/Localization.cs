/*
 * Keeps one persistent instance that holds the selectable stores, each pairing a name, store code,
 * language code and flag, and the static language state the rest of the UI reads. Awake restores
 * the saved store index from PlayerPrefs or falls back to the device language. setLanguage
 * resolves a code through the SmartLocalization LanguageManager, then replaces the tutorial child
 * with the matching XLS_TUTORIAL resource. Text lookups read keys wrapped in '$' and resolve them
 * through the manager. Tutorial strings come from the loaded XLS_ParseTranslation, either by key
 * or in sequence within the activity set by setCurrentActivity. The dropdown writes the chosen
 * index back to PlayerPrefs and reapplies the language.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using Object = UnityEngine.Object;
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;

namespace Game
{
	public class Localization : MonoBehaviour {

		static string NO_SET_LANGUAGE = "NONE";
		static string DEFAULT_LANGUAGE = "it";
		static string language = DEFAULT_LANGUAGE;
		static LanguageManager language_manager;
		static Localization Instance;

		static public string getLanguage() {
			return language;
		}
						
		static public void setLanguage(string lang) {
			if (language_manager==null) {
				language_manager = LanguageManager.Instance;
			}

			SmartCultureInfo language_info;
			// Resolution tries the exact code, or the device culture for null or "NONE", then the
			// first two letters, then the default; an unsupported "en-GB" would fall back to "en",
			// and failing that to "it".
			if (lang==null || lang==NO_SET_LANGUAGE) {
				language_info = language_manager.GetDeviceCultureIfSupported();				
			} else {
				language_info = language_manager.GetCultureInfo(lang);				
			}

			if (language_info==null && lang!=null) {
				language_info = language_manager.GetCultureInfo(lang.Substring(0,2));
			}

			if (language_info==null) {
				language_info = language_manager.GetCultureInfo(DEFAULT_LANGUAGE);
			}

			lang = language_info.languageCode;
			language_manager.ChangeLanguage(lang);
			language = lang;

			// Earlier tutorial prefabs are destroyed first so only the one for the current
			// language stays under Instance; this needs Awake to have set Instance.
			while (Instance.transform.childCount>0) {
				DestroyImmediate(Instance.transform.GetChild(0).gameObject);
			}
			
			// The resource name is the upper-cased resolved code, so "it" loads "XLS_TUTORIAL/IT".
			GameObject go = Resources.Load<GameObject>("XLS_TUTORIAL/"+lang.ToUpper());				
			go = Instantiate(go);
			go.transform.parent = Instance.transform;			
			prefab = go.GetComponent<XLS_ParseTranslation>();
		}						

		static XLS_ParseTranslation prefab = null;

		void Awake()
		{			
			// Only the first instance survives scene loads; later copies destroy themselves before
			// touching the language.
			if(Instance == null) {				
				language_manager = SmartLocalization.LanguageManager.Instance;
				Instance = this;
				DontDestroyOnLoad(gameObject);
			} else {				
				DestroyImmediate(gameObject);
				return;
			}									
		
			if (PlayerPrefs.HasKey("langSelected")) {									
				int idx = PlayerPrefs.GetInt("langSelected");
				storeSelected = idx;				
				Store st = stores[idx];
				setLanguage(st.codeLang);
			} else {
				setLanguage(NO_SET_LANGUAGE);
			}

			// This also runs after a saved index is loaded, so a saved store whose language fell
			// back to another is replaced by the first store with the language in use.
			for (int i=0; i<stores.Length && stores[storeSelected].codeLang!=language; i++) {
				if (stores[i].codeLang==language) {
					storeSelected = i;
					break;
				}
			}

		}

		void OnChangeLanguage(LanguageManager thisLanguageMnager) {

		}

		void OnDestroy() {

		}
		static int idActivity = 0;
		static int idActivityString = 0;
		public static void setCurrentActivity(string name) {
			// A name such as "Attivita3" gives activity index 2, and the sequential string counter
			// restarts for the new activity.
			idActivity = int.Parse(name.Replace("Attivita", string.Empty)) - 1;			
			idActivityString = 0;
		}
		public static string getTutorialString(string reference) {
			string ret = string.Empty;
			// References in the form "$key$" are looked up by key; anything else returns the next
			// string of the current activity, so call order decides which string comes back.
			if (hasDelimiter(reference)) {
				int idx = reference.IndexOf(DELIMITER);
				reference = reference.Substring(1); 
				idx = reference.IndexOf(DELIMITER);			
        		string key = reference.Substring(0, idx);			        		
				ret = prefab.GetTranslationByKey(key);
			} else {
				int idx = idActivityString;
				idActivityString++;
				ret = prefab.activities[idActivity].strings[idx];
			}			
			// Literal backslash-n sequences in the data become real line breaks.
			ret = ret.Replace("\\n", "\n");
			return ret;
		}
		private const char DELIMITER = '$'; 
		public static string getTranslation(string txt, char delimiter = DELIMITER) {  
			int idx = txt.IndexOf(DELIMITER); 
			// Only text that starts with the delimiter is translated; anything else returns a
			// fixed marker string.
			if (idx!=0) {
				return "NOT DELIMITER";
			}
			txt = txt.Substring(1);
			idx = txt.IndexOf(DELIMITER);			
			string key = txt.Substring(0, idx);			
			return getTranslationByKey(key);
		}
		public static bool hasDelimiter(string txt) {
			int idx = txt.IndexOf(DELIMITER); 			
			if (idx!=0) {
				return false;
			}
			return true;
		}

		public static string getTranslationByKey(string key) {
			string lkey = key;
			// Manager keys carry a leading underscore, added when missing; an unknown key comes
			// back as given, without the underscore.
			if (key[0]!='_') {
				lkey = '_'+key;
			}
			if (!language_manager.HasKey(lkey)) {				
				return key;
			}
			
			return language_manager.GetTextValue(lkey);
		}

		public static string Delimiter(int key) {
			// Numbers are zero-padded to three digits, so 7 gives "$007$".
			return Delimiter(key.ToString().PadLeft(3, '0'));
		}

		private static string Delimiter(string key) {
			return DELIMITER + key + DELIMITER;
		}

		public static void SetText(Text textObject, string localizedKey, bool upperCase = true) {
			string txt = getTranslation(localizedKey);
			if (upperCase) {				
				txt = txt.ToUpper();
			}
			if (textObject) {				
				textObject.text = txt;
				// Best fit lets the text shrink to size 10 but never grow past the font size
				// already set.
				textObject.resizeTextMinSize = 10;
                textObject.resizeTextMaxSize = textObject.fontSize;
                textObject.resizeTextForBestFit = true;
			}
		}

		[Serializable]
		public struct Store {
			public string name;
			public string codeStore;
			public string codeLang;
			public string codeFlag;
		}

		/// <summary>
		/// Store entries are set in the inspector; storeSelected indexes into this array.
		/// </summary>
		[Space(5)]		
		public Store[] stores;

		Dropdown drop;
		int storeSelected;

		void OnChangeLanguage() {
			// The dropdown index equals the store index because InitDropdown builds one option per
			// store in order.
			storeSelected = drop.value;
			Store st = stores[drop.value];
			
			setLanguage(st.codeLang);
			SetGfxStore();
			
			PlayerPrefs.SetInt("langSelected", storeSelected);
			TORDAZA.Sounds.PlayClip("Button");
		}
		void SetGfxStore() {			
			StartCoroutine(GfxDropdown());
		}

		IEnumerator GfxDropdown() {
			// The caption is then rewritten to show the store's name and flag instead of the
			// numeric option text.
			yield return new WaitForEndOfFrame();
			Store st = stores[storeSelected];
			Image flag = drop.captionText.GetComponentInChildren<Image>();
			flag.sprite = Resources.Load<Sprite>("flags/"+st.codeFlag);
			drop.captionText.text = st.name;
		}

		public static void ShowDropdown() {
			Instance.InitDropdown();
		}

		void InitDropdown() {				
			drop = FindObjectOfType<Dropdown>();

			// Adding the options entries inside Dropdown
            List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();
            for (int i=0; i<stores.Length; i++) {
            	Dropdown.OptionData od = new Dropdown.OptionData();
            	// The option text is the store index; LocalizationSelection parses it back to show
            	// that store's name and flag.
            	od.text = i.ToString();            	
            	options.Add(od);
            }
            drop.options = options;
            drop.value = storeSelected;
            
            SetGfxStore();

			// This is called each time the "onValueChanged" event is triggered
			drop.onValueChanged.AddListener(delegate {
				OnChangeLanguage();
			});
		}

		public static Store GetStore(int idx) {
			return Instance.stores[idx];
		}

		public static string codeStore() {
			return Instance.stores[Instance.storeSelected].codeStore;
		}

		public static string codeFlag() {
			return Instance.stores[Instance.storeSelected].codeFlag;
		}

		public static string codeLang() {
			return Instance.stores[Instance.storeSelected].codeLang;
		}

		public static int store {
			get {
				return Instance.storeSelected;
			}
			set {
				// Negative values are ignored and leave the selection unchanged.
				if (value>=0) {
					Instance.storeSelected = value;					
				}
			}
		}
	}
}
