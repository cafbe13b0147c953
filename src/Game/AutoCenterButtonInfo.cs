/*
 * Lays out an icon and a text label side by side, with a 20-unit gap, and centres the pair on its
 * parent. If the pair is too wide, the text is narrowed so the pair fits the width of limit. Start
 * subscribes to language changes so the layout is redone when the text changes. OnDestroy
 * unsubscribes only while the language manager still exists.
 */
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

namespace Game {
    public class AutoCenterButtonInfo : MonoBehaviour {
        public RectTransform limit;
        [Space(10)]
        public Image img;
        public Text text;

        void Start() {
			LanguageManager lm = LanguageManager.Instance;
			lm.OnChangeLanguage += OnChangeLanguage;
			AutoResize();
		}

		void AutoResize() {
			// Example: icon 40, text 300 and limit 300 give a total of 360, which is too wide. The
			// text is cut to 300-20-40 = 240 and the total becomes 300. The icon is then centred
			// at -150+20 = -130, and the text at -90+120 = 30.
			float totalWidth = img.preferredWidth + 20f + text.preferredWidth;
			Vector2 sizeDeltaText = new Vector2(text.preferredWidth, text.rectTransform.sizeDelta.y);

			if(totalWidth > limit.sizeDelta.x) {
				sizeDeltaText.x = limit.sizeDelta.x - 20f - img.preferredWidth;
				totalWidth = limit.sizeDelta.x;
			}

			float nextPosX = -totalWidth/2f;

			img.rectTransform.anchoredPosition = new Vector2(nextPosX + img.preferredWidth/2f, 0f);

			nextPosX += img.preferredWidth + 20f;
			text.rectTransform.anchoredPosition = new Vector2(nextPosX + sizeDeltaText.x/2f, 0f);
			text.rectTransform.sizeDelta = sizeDeltaText;
		}

		void OnDestroy() {
			if(LanguageManager.HasInstance)
				LanguageManager.Instance.OnChangeLanguage -= OnChangeLanguage;
		}

		void OnChangeLanguage(LanguageManager languageManager) {
			AutoResize();
		}
    }
}
