/*
 * Builds a scrolling list of sound buttons from SoundCollector at Start, and opens or closes it
 * with animator triggers. Arrow buttons scroll the list by one item, and scroll changes show or
 * hide the arrows. A click finds the button's index in soundButtons, maps it to a file name
 * through getFileNamebyID and asks GUI_remote_controller.s_current to play it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Game {
    public class GUI_SoundList : MonoBehaviour {
        [SerializeField] private GameObject soundItem;
        [SerializeField] private RectTransform contentTransform;
        [SerializeField] private RectTransform arrowListButton;
        [SerializeField] private ScrollRect listRect;
        [SerializeField] private GameObject arrowUp, arrowDown;
        [SerializeField] private float scrollUpLimit, scrollDownLimit;
        [SerializeField] private Animator listAnimator;
        List<Button> soundButtons = new List<Button>();
        bool listOpen = false;

        void Start() {
            listOpen = false;
            SoundCollector.singleton().Initialize();
            List<SoundSource> soundList             = SoundCollector.singleton().GetAllSoundSources();
            Vector2           sizeDelta             = contentTransform.sizeDelta;
            // The content's existing size is discarded and the height is rebuilt from zero.
            sizeDelta = Vector2.zero;
            for (int i = 0 ; i < soundList.Count ; i++) {
                SoundSource     currSound  = soundList[i];
                GameObject      instaiated = Instantiate(soundItem, contentTransform);
                RectTransform   rt         = instaiated.GetComponent<RectTransform>();
                Vector2         pos        = rt.anchoredPosition;
                // Item i is shifted down by (i+1) times (item height + 5), e.g. with 40 px items
                // the first sits 45 below its prefab position and the second 90.
                pos.y -= (instaiated.GetComponent<RectTransform>().sizeDelta.y + 5) * (i + 1);
                instaiated.GetComponent<RectTransform>().anchoredPosition = pos;

                instaiated.GetComponentInChildren<Text>().text = Localization.getTranslation(currSound.short_name);

                instaiated.name = soundItem.name + "_" + (i + 1);
                Button btn = instaiated.GetComponent<Button>();
                // btn is declared inside the loop body, so each listener captures its own button.
                btn.onClick.AddListener(delegate() {
                    SoundButtonCallback(btn);
                });
                soundButtons.Add(btn);
                sizeDelta.y += instaiated.GetComponent<RectTransform>().sizeDelta.y + 5;
            }
            // Adds 30 px of bottom padding, e.g. 3 items of 40 give 3×45+30 = 165.
            sizeDelta.y += 30;
            contentTransform.sizeDelta = sizeDelta;
            listRect.onValueChanged.AddListener(UpdateArrows);
        }
        public void ShowSoundList() {
            if (!listOpen) {
                listAnimator.SetTrigger("open");
                listOpen = true;
            }
            else {
                listAnimator.SetTrigger("close");
                listOpen = false;
            }
            Debug.Log("Show/Not show sound list!");
        }

        public void ArrowClick(bool which = true) {
            Vector2 pos = contentTransform.anchoredPosition;
            if (which)
            {
                Debug.Log("List up");
                // One step is one item plus its 5 px gap, the same spacing Start uses.
                pos.y += soundItem.GetComponent<RectTransform>().sizeDelta.y + 5;
            }
            else {
                Debug.Log("List down");
                pos.y -= soundItem.GetComponent<RectTransform>().sizeDelta.y + 5;
            }
            contentTransform.anchoredPosition = pos;
        }

        void SoundButtonCallback(Button btn) {
            // Falls back to index 0 if the button is not in the list.
            int index = 0;
            // Find element id
            for (int i = 0 ; i < soundButtons.Count ; i++) {
                if (soundButtons[i].gameObject.Equals(btn.gameObject)) {
                    index = i;
                    break;
                }
            }
            Debug.Log(index);
            string sound_file_name = SoundCollector.singleton().getFileNamebyID(index);

            GUI_remote_controller.s_current.GUI_PlaySound(sound_file_name);
        }

        public void UpdateArrows(Vector2 value) {
            Vector2 position = contentTransform.anchoredPosition;
            // The limits come from the inspector and are compared with the content's anchored y.
            arrowUp.SetActive(position.y > scrollUpLimit);
            arrowDown.SetActive(position.y < scrollDownLimit);
        }
    }
}
