/*
 * Drives the look of one tab button. OpenButton plays the open animation and disables clicks on
 * the button; CloseButton plays the close animation and enables them again. SelectTab passes
 * clicks on to GUI_TabManager.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game
{
    public class GUI_TabButton : MonoBehaviour
    {

        private Animator _anim;
        private Button _btn;

        // Use this for initialization
        void Awake()
        {
            _anim = GetComponent<Animator>();
            _btn = GetComponent<Button>();
        }

        // Update is called once per frame
        void Update()
        {

        }

        public void CloseButton()
        {
            // Animator and Button are optional; a missing one is skipped.
            if (_anim)
            {
                _anim.Play("tab_btn_close");
            }
            if (_btn)
            {
                _btn.enabled = true;
            }
        }
        public void OpenButton()
        {
            if (_anim)
            {
                _anim.Play("tab_btn_open");
            }
            if (_btn)
            {
                _btn.enabled = false;
            }
        }

        public void SelectTab(string id_tab)
        {
            GUI_TabManager.ActivateTabById(id_tab);
        }

    } // class
} // namespace 
