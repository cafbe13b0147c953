/*
 * Keeps a single persistent popup manager, created from the SystemPopup resource on first use, and
 * a queue of DataPopup entries. The static Open methods only add to the queue; when nothing is
 * showing, Update puts the head on the FAQ, light or normal panel, and the panel's done callback
 * removes it at the end of that frame so the next entry can show. Load, save, BLE and selection
 * popups are opened directly and are not queued. The remaining members are helpers for tutorial
 * buttons, sounds and procedure validation.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

namespace Game
{ 
    public class SystemPopup : MonoBehaviour
    {
        public SimplePopup sp, sp_light;
        public LoadPopup lp;
        public SelectPopup selp;
        public FaqPopup faq;
        public BlePopup ble;

        /// <summary>
        /// Set by Awake; s_current is the accessor that creates the instance when it is missing.
        /// </summary>
        [HideInInspector]
        public static SystemPopup current;
        List<DataPopup> _data_popups;
        /// <summary>
        /// Holds -1 while no queued popup is on screen and 0 while the head of the queue is shown.
        /// </summary>
        int _current_popup;

        public GameObject _button_tutorial;

        public static SystemPopup s_current
        {
            get {
                if (current == null)
                {
                    // Instantiating the prefab runs its Awake, which sets current before the
                    // getter returns it.
                    Instantiate(Resources.Load("SystemPopup"));
                }
                return current;
            }
        }

        /// <summary>
        /// Reflects only queued popups; the load and selection panels do not change it.
        /// </summary>
        public static bool isOpen
        {
            get
            {
                if(s_current == null) { return false; }
                return s_current._current_popup >= 0;
            }
        }

        public static bool isOpenFaq
        {
            get
            {
                if (s_current == null) { return false; }
                return s_current.faq.isActiveAndEnabled;
            }
        }

        void Awake()
        {
            current = this;
            // Survives scene loads, so the queue and the panels persist.
            DontDestroyOnLoad(this);
            _current_popup = -1;
            if (_data_popups == null) { _data_popups = new List<DataPopup>(); }
        }

        void Update()
        {
            // Only one queued popup shows at a time; new entries wait until the index returns to
            // -1.
            if (_current_popup == -1 && _data_popups.Count > 0)
            {
                _current_popup = 0;
                DataPopup dp = _data_popups[_current_popup];
                if (dp._p_type == POPUP_TYPE.FAQ)
                {
                    faq.Show(CallbackFromPopup);
                }
                else
                {
                    (dp._light ? sp_light : sp).Show(dp, CallbackFromPopup);
                }
            }
        }

        /// <summary>
        /// Given to every panel as its done callback; the answer itself is not used here.
        /// </summary>
        public void CallbackFromPopup(RESPONSE_POPUP rp)
        {
            StartCoroutine(WaitEndFrame()); 
        }


        IEnumerator WaitEndFrame()
        {
            // Removal waits for the end of the frame, so the next entry cannot appear before the
            // following Update.
            yield return new WaitForEndOfFrame();
            _data_popups.RemoveAt(0);
            _current_popup = -1;
        }




		//------------ STATIC METHODS----------------------------------


		public static void OpenQuestionPopUp(string title, string body, System.Action<RESPONSE_POPUP> callback)
		{
			DataPopup dp = new DataPopup();
			dp.SetQuestion(title, body, callback);
			s_current._data_popups.Add(dp);
		}

        public static void OpenLightPopUp(string title, string body, System.Action<RESPONSE_POPUP> callback)
        {
            // The entry is already queued when SetLight runs; this works because Update reads
            // _light only when it shows the entry, after this call has returned.
            DataPopup dp = OpenSimplePopUp(title, body, callback);
            dp.SetLight();
        }

        public static DataPopup OpenSimplePopUp(string title, string body, System.Action<RESPONSE_POPUP> callback)
        {
            DataPopup dp = new DataPopup();
            // A null callback makes an info popup: no button, a clear background and clicks that
            // pass through.
            dp._info = (callback == null);
            dp.SetSimple(title, body, callback);
            s_current._data_popups.Add(dp);
            return dp;
        }

        public static void OpenImagePopUp(string title, string body, GameObject p_go, System.Action<RESPONSE_POPUP> callback)
        {
            DataPopup dp = new DataPopup();
            dp.SetSimpleImage(title, body, p_go, callback);
            s_current._data_popups.Add(dp);
        }

        public static void OpenImagePopUp(string title, string body, string name_sprite, System.Action<RESPONSE_POPUP> callback)
        {
            // The sprite is placed on the loaded prefab's Image, and the copy made from that
            // prefab is what the popup shows.
            GameObject go_full = Resources.Load("Prefabs/clean_image") as GameObject;
            Image img = go_full.GetComponent<Image>();
            Sprite sp = Resources.Load<Sprite>(name_sprite);
            if (img != null) { img.sprite = sp; img.SetNativeSize(); }
            go_full = Instantiate<GameObject>(go_full);
            OpenImagePopUp(title, body, go_full, callback);
        }

        public static void OpenFaqPopUp()
        {
            DataPopup dp = new DataPopup();
            dp.SetFaqPopUp();
            s_current._data_popups.Add(dp);
        }

        public static void CloseSimplePopUp()
		{
			// Closes the panel showing the head entry directly, skipping the animation;
			// ClosedPopUp still runs with whatever answer was last recorded.
			if (s_current._current_popup >= 0) { (s_current._data_popups[0]._light ? s_current.sp_light : s_current.sp).ClosedPopUp(); }
		}

        public static void OpenLoad()
        {
            if (s_current.lp != null)
            {
                s_current.lp.gameObject.SetActive(true);
                s_current.lp.OpenLoad();
            }
        }

        public static void OpenSave()
        {
            if (s_current.lp != null)
            {
                s_current.lp.gameObject.SetActive(true);
                s_current.lp.OpenSave();
            }

        }

        public static void OpenBle()
        {
            if (s_current.ble != null)
            {
                s_current.ble.gameObject.SetActive(true);
                s_current.ble.Open();
            }
        }


        public static void SaveProcedure(InputField name_field)
        {
            if (s_current.lp != null) { s_current.lp.CallSaveProcedure(name_field);  }
        }


        public static void tempOpen() { s_current.sp.gameObject.SetActive(true); }

        public static void OpenSelect(string title, GameObject sel_A, GameObject sel_B, System.Action<RESPONSE_POPUP> callback)
        {
            s_current.selp.gameObject.SetActive(true);
            s_current.selp.Show(title, sel_A, sel_B, callback);
        }

        /// <summary>
        /// Closes the current popup, ends the tutorial unless an activity is being edited, and
        /// exits to the main menu.
        /// </summary>
        public void GoBackForTutorial()
        {
            CloseSimplePopUp();
            TORDAZA.Sounds.PlayClip("Cancel");
            if(Tutorial.BlockProgramTutorial.isActive
                && PlayerRobot.last_active_status_game != STATUS_GAME.EDIT_ACTIVITY)
            {
                Tutorial.BlockProgramTutorial.DestroyTutorial();
            }
            GUI_Crea.ExitMainMenu();
        }

        public void GoSkipForTutorial(Button b)
        {
            // Does nothing once the tutorial activity has ended.
            if (Tutorial.BlockProgramTutorial.isActivityEnded == true)
                return;
            
            PlaySoundClick();
            CloseSimplePopUp();
            Tutorial.TutorialRuntime.instance.SkipTutorial();
        }

        public void PlaySoundClick()
        {
            TORDAZA.Sounds.PlayClip("Button");
        }

        /// <summary>
        /// Child 0 is always turned on; child 1 is hidden only in MAKE_ACTIVITY.
        /// </summary>
        public static void ShowButtonForTutorial(bool active = true)
        {
            GameObject go = s_current._button_tutorial;
            go.SetActive(active);
            go.transform.GetChild(0).gameObject.SetActive(true);
            if (PlayerRobot.last_active_status_game == STATUS_GAME.MAKE_ACTIVITY) { go.transform.GetChild(1).gameObject.SetActive(false); }
            else { go.transform.GetChild(1).gameObject.SetActive(true); }
        }

        /// <summary>
        /// A procedure counts as valid when the first block in the scene's BlockGrid list is valid,
        /// so a grid holding at least one block must exist.
        /// </summary>
        public static bool IsValidProcedure()
        {
            BlockGrid bg = FindObjectOfType<BlockGrid>();
            List<Block> lst = bg.blockList;
            Block first_block = lst[0];
            return first_block.IsValid();
        }
    }
}
