/*
 * Defines the answers and popup kinds, the DataPopup record that describes one queued popup, and
 * the SimplePopup panel that shows it. A panel holds two callbacks: _callback_popup, set by Show,
 * tells the queue owner the popup is done, and _action_response carries the user's answer to the
 * caller. ClosePopup, called with an answer value (Escape passes 0), records the answer and starts
 * the close animation. ClosedPopUp then fires the callbacks, resets the state, clears added
 * objects and hides the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

namespace Game
{
    /// <summary>
    /// Handlers pass these as ints: NONE 0, OK 1, CANCEL 2, YES 3, CLOSE 4, SELECT_B 5, and NO has
    /// the same value as CANCEL.
    /// </summary>
    public enum RESPONSE_POPUP { NONE, OK = 1, CANCEL, YES, CLOSE, SELECT_B, NO = CANCEL }
    public enum POPUP_TYPE { SIMPLE, SIMPLE_YES, FAQ }

    /// <summary>
    /// Plain description of a popup waiting in the queue; the Set methods choose the type and fill
    /// in the texts.
    /// </summary>
    public class DataPopup
    {
        public string _title;
        public string _body;
        public POPUP_TYPE _p_type;
        /// <summary>
        /// Marks an info popup, one opened without a callback: its panel turns see-through, lets
        /// clicks pass and hides its OK button.
        /// </summary>
        public bool _info;
        public GameObject _go;
        public bool _light;
        public Action<RESPONSE_POPUP> _callback_popup;
        
        public void SetQuestion(string title, string body, Action<RESPONSE_POPUP> response)
        {
            _p_type = POPUP_TYPE.SIMPLE_YES;
            SetGenericData(title, body, response);
        }

        public void SetSimple(string title, string body, Action<RESPONSE_POPUP> response)
        {
            _p_type = POPUP_TYPE.SIMPLE;
            SetGenericData(title, body, response);
        }

        public void SetSimpleImage(string title, string body,GameObject p_go, Action<RESPONSE_POPUP> response)
        {
            _p_type = POPUP_TYPE.SIMPLE;
            _go = p_go;
            SetGenericData(title, body, response);
        }

        /// <summary>
        /// Title and body are translated only when they contain the delimiter, so plain text passes
        /// unchanged; only the title is upper-cased.
        /// </summary>
        void SetGenericData(string title, string body, Action<RESPONSE_POPUP> response)
        {
            if (Localization.hasDelimiter(title))
            {
                title = Localization.getTranslation(title, '$').ToUpper();
            }

            if (Localization.hasDelimiter(body))
            {
                body = Localization.getTranslation(body, '$');
            }

            _title = title;
            _body = body;
            _callback_popup = response;
        }

        /// <summary>
        /// FAQ popups carry no answer callback.
        /// </summary>
        public void SetFaqPopUp() { _p_type = POPUP_TYPE.FAQ; _callback_popup = null; }

        public void SetLight() { _light = true; }
    }

    public class SimplePopup : MonoBehaviour
    {
        public Text _txt_title;
        public Text _txt_body;
        public Text _txt_image_body;
        public List<Button> _buttons;
        public GameObject _go_to_add;
        public ButtonResponse _callback_popup;

        [HideInInspector]
        public Action<RESPONSE_POPUP> _action_response;

        public Animator _anim;

        public RESPONSE_POPUP _last_rp;

        /// <summary>
        /// Kept so Show can restore the normal background after an info popup has cleared it.
        /// </summary>
        private Color originalBkgColor;

        public delegate void ButtonResponse(RESPONSE_POPUP rp);

        void Awake()
        {
            _anim = transform.GetComponent<Animator>();
            _last_rp = RESPONSE_POPUP.NONE;
            originalBkgColor = GetComponent<RawImage>().color;
        }

        void Update()
        {
            // Fires the callback once while moving into the named state; it is then cleared, so
            // later frames of the transition and ClosedPopUp do not fire it again.
            if (_anim.IsInTransition(0))
            {
                if (_anim.GetNextAnimatorStateInfo(0).IsName(" animController.stateA"))
                {
                    if (_callback_popup != null) { _callback_popup(_last_rp); _callback_popup = null; }
                    Debug.Log(" -- Update --");
                }
            }

            if (Input.GetKeyDown(KeyCode.Escape)) { ClosePopup(0); return; }
        }

        public void Show(DataPopup dp, ButtonResponse cp)
        {
            _callback_popup = cp;
            RawImage background = GetComponent<RawImage>();
            background.raycastTarget = !dp._info;
            background.color = dp._info ? Color.clear : originalBkgColor;
            SetAndOpenPopUp(dp._title, dp._body, dp._callback_popup, dp._p_type);

            // An attached object switches the panel to the image layout, with the body shown under
            // it.
            if (dp._go != null)
            {
                SetGameObjectAndImage(dp._go, dp._body);
            }

            // This comes after SetAndOpenPopUp because OpenPopup turns the buttons on again;
            // hiding button 0 any earlier would be undone.
            if (dp._info)
            {
                _buttons[0].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Resets the panel for new content: the body text is turned on, the image text off, and
        /// old attached objects are removed, then the answer action is stored and the buttons are
        /// chosen for the type.
        /// </summary>
        public void SetAndOpenPopUp(string title, string body, System.Action<RESPONSE_POPUP> act_res, POPUP_TYPE popup_type = POPUP_TYPE.SIMPLE)
        {
            if (_txt_title != null)
            {
                _txt_title.text = title;
            }
            
            if (_txt_body.text != null)
            {
                _txt_body.gameObject.SetActive(true);
                _txt_body.text = body;
            }
            
            if (_txt_image_body != null)
            {
                _txt_image_body.gameObject.SetActive(false);
            }
            
            CleanGoToAdd();
            _action_response = act_res;
            OpenPopup(popup_type);
        }

        public void SetGameObjectAndImage(GameObject go, string body)
        {
            if (_txt_body.text != null)
            {
                _txt_body.gameObject.SetActive(false);
            }
            
            if (_txt_image_body != null)
            {
                _txt_image_body.gameObject.SetActive(true);
                _txt_image_body.text = body;
            }

            // The object becomes a child of _go_to_add, so CleanGoToAdd destroys it on the next
            // open or close.
            go.transform.parent = _go_to_add.transform;
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = Vector3.zero;
        }

        /// <summary>
        /// Needs at least three buttons: SIMPLE shows button 0, SIMPLE_YES shows buttons 1 and 2,
        /// and any other type, such as FAQ, shows none.
        /// </summary>
        void OpenPopup(POPUP_TYPE popup_type)
        {
            gameObject.SetActive(true);
            foreach (Button b in _buttons) { b.gameObject.SetActive(false); }

            if (popup_type == POPUP_TYPE.SIMPLE)
            {
                _buttons[0].gameObject.SetActive(true);
                return;
            }

            if (popup_type == POPUP_TYPE.SIMPLE_YES)
            {
                _buttons[1].gameObject.SetActive(true);
                _buttons[2].gameObject.SetActive(true);
                return;
            }

        }

        /// <summary>
        /// Only records the answer and sets the "close" trigger; hiding the panel and running the
        /// callbacks are left to ClosedPopUp.
        /// </summary>
        public void ClosePopup(int n_response)
        {
            RESPONSE_POPUP rp = (RESPONSE_POPUP)n_response;
            _last_rp = rp;
            _anim.SetTrigger("close");
        }

        public virtual void ClosedPopUp()
        {
            Debug.Log("ClosedPopUp " + _txt_title.text);
            // The action response fires only for a real answer, while the queue callback fires
            // unless Update already did, so the queue moves on even on NONE.
            if (_action_response != null && _last_rp != RESPONSE_POPUP.NONE) { _action_response(_last_rp); }
            if (_callback_popup != null) { _callback_popup(_last_rp); }
            // The reset lets the next popup start with NONE and no leftover action.
            _last_rp = RESPONSE_POPUP.NONE;
            _action_response = null;

            CleanGoToAdd();
            gameObject.SetActive(false);
        }

        void CleanGoToAdd()
        {
            if (_go_to_add != null)
            {
                foreach (Transform t in _go_to_add.transform)
                {
                    Destroy(t.gameObject);
                }
            }
        }

        public void PlayButtonSound()
        {
            TORDAZA.Sounds.PlayClip("Button");
        }

        public void PlayBackButton()
        {
            TORDAZA.Sounds.PlayClip("Cancel");
        }
    }
}
