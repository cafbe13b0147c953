/*
 * Manages a set of colored tabs that hold draggable block buttons. Tabs are SingleTab entries set
 * in the inspector and found by id. ActivateTabById closes the open tab and opens another, except
 * while LogicBlockManager.isPlaying. At Start the pink tab gets an LED button plus one button per
 * SoundSource, and the green tab gets action blocks from PlayerRobot.GetBlocksByID. The static
 * helpers use s_current, set in Awake, and ValidatePosition checks a block's bottom edge against
 * the panel's scaled height from GetY.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.UI;

namespace Game
{
    /// <summary>
    /// Inspector record for one tab: its id, its button, its content root and the color given to
    /// the underline image.
    /// </summary>
    [Serializable]
    public class SingleTab
    {
        public string id;
        public GUI_TabButton _btn;
        public GameObject _cnt;
        public Color _color;
    }

    public class GUI_TabManager : MonoBehaviour
    {

        public Image _img_line;
        public Transform _grid;
        public SingleTab[] _single_tabs;

        public Canvas _canvas;
        public Canvas _canvasGrid;
        public GameObject _button_play;

        /// <summary>
        /// The open tab; null until the first ActivateTabById.
        /// </summary>
        private SingleTab _st_active;

        public static GUI_TabManager s_current;

        /// <summary>
        /// Number of procedure slots P1..P4 that ReloadProcedureTab labels; GUI_Crea.procedureNames
        /// needs at least this many entries.
        /// </summary>
        private int n_procedures = 4;


        // Use this for initialization
        void Awake()
        {
            // Set in Awake so that the static helpers work from other objects' Start.
            s_current = this;
        }

        // Use this for initialization
        void Start()
        {
            CreateLedButton();

            SoundCollector.singleton().Initialize();
            List<SoundSource> soundList = SoundCollector.singleton().GetAllSoundSources();
            if (soundList != null)
            {
                for (int i = 0; i < soundList.Count; i++)
                {
                    // Sound buttons fill loc_1 onward, because CreateLedButton uses loc_0.
                    CreateSoundButton(soundList[i], i + 1);
                }
            }
            ReloadActionTab();
            ActivateTabById("green");
        }

        // Update is called once per frame
        void Update()
        {

        }

        public static void ResetTab()
        {
            s_current.ReloadActionTab();
            s_current.ReloadProcedureTab();
        }

        public void ReloadActionTab()
        {
            ClearAllMotorButton();
            string[] arr_block = PlayerRobot.GetBlocksByID(GUI_Crea.ROBOT);
            if (arr_block != null)
            {
                for (int i = 0; i < arr_block.Length; i++)
                {
                    // In MAKE_ACTIVITY the MotorLineButton block is skipped. The other blocks keep
                    // their index i, so the skipped block's loc_ slot stays empty.
                    if (PlayerRobot.last_active_status_game == STATUS_GAME.MAKE_ACTIVITY && arr_block[i] == "MotorLineButton")
                    {
                        continue;
                    }
                    CreatMotorButton(i, arr_block[i]);
                }
            }
        }

        public void ReloadProcedureTab()
        {
            var single_tab = getSingleTabById("cyan");
            var content_tab = single_tab._cnt;

            for (int i = 0; i < n_procedures; i++)
            {
                // Each slot is found by the path "P<n>/label", with n starting at 1.
                Transform t = content_tab.transform.Find("P" + (i + 1) + "/label");
                t.GetComponent<Text>().text = GUI_Crea.procedureNames[i];
            }
        }


        public void ProcedureDrag(int which, bool enabled)
        {
            SingleTab single_tab = getSingleTabById("cyan");
            GameObject content_tab = single_tab._cnt;

            // which is 1-based like P1..P4. The toggle needs both the active child and its
            // "_disabled" variant.
            Transform activo = content_tab.transform.Find("P" + which);
            Transform disabled = content_tab.transform.Find("P" + which + "_disabled");

            if (activo != null && disabled != null)
            {
                activo.gameObject.SetActive(enabled);
                disabled.gameObject.SetActive(!enabled);
            }
        }

        public static float GetY()
        {
            float s_factor = s_current._canvas.scaleFactor;
            RectTransform rt_mtw = s_current.transform.GetComponent<RectTransform>();
            // Panel height in screen units: sizeDelta.y times the canvas scale, e.g. 200 × 1.5 =
            // 300.
            return rt_mtw.sizeDelta.y * s_factor;
        }

        public static bool ValidatePosition(Transform t_block)
        {
            float s_factor = s_current._canvasGrid.scaleFactor;
            RectTransform rt_block = t_block.GetComponent<RectTransform>();
            Vector3 block_pos = t_block.position;
            float b_y = rt_block.sizeDelta.y * rt_block.lossyScale.y;
            // Bottom edge of the block: its y minus scaled height × pivot × grid scale. E.g.
            // y=500, height 100, lossy scale 1, pivot 0.5, factor 1 gives 450, which is valid
            // against 300.
            float y_block = block_pos.y - (b_y * rt_block.pivot.y * s_factor);
            return y_block > GetY();
        }


        private void ClearAllMotorButton()
        {
            SingleTab single_tab = getSingleTabById("green");
            // Slot objects are children and buttons are their children, so the slots stay and only
            // the buttons are destroyed.
            foreach (Transform l in single_tab._cnt.transform)
            {
                foreach (Transform t_block in l)
                {
                    Destroy(t_block.gameObject);
                }
            }
        }

        private void CreatMotorButton(int n_pos, string id)
        {
            SingleTab single_tab = getSingleTabById("green");
            Transform t_loc = single_tab._cnt.transform.Find("loc_" + n_pos);
            GameObject b =
            Instantiate(Resources.Load("Prefabs/" + id, typeof(GameObject))) as GameObject;
            // The name becomes "Actiono" + id with every "Button" removed, e.g. MotorLineButton
            // becomes ActionoMotorLine.
            b.name = "Actiono" + id;
            b.name = b.name.Replace("Button", string.Empty);
            b.transform.parent = t_loc;
            b.transform.localScale = Vector3.one;
            b.transform.localPosition = Vector3.zero;
            b.transform.tag = "ElementGreen";
            DraggableInstantiator di = b.transform.GetComponent<DraggableInstantiator>();
            // The slot index is passed as the button's number.
            di.setButton(n_pos, _grid);
            // While the block tutorial runs, the tutorial component on new buttons is turned off.
            if (Tutorial.BlockProgramTutorial.isActive) {
                Tutorial.TutorialObject temp_tutorial = b.GetComponent<Tutorial.TutorialObject>();
                temp_tutorial.enabled = false;
            }

        }


        private void CreateLedButton()
        {
            SingleTab single_tab = getSingleTabById("pink");
            Transform t_loc = single_tab._cnt.transform.Find("loc_" + 0);
            GameObject b =
            Instantiate(Resources.Load("Prefabs/Led", typeof(GameObject))) as GameObject;
            b.name = "led";
            b.transform.parent = t_loc;
            b.transform.localScale = Vector3.one;
            b.transform.localPosition = Vector3.zero;
            DraggableInstantiator di = b.transform.GetComponent<DraggableInstantiator>();
            di.setButton(0, _grid);
            if (Tutorial.BlockProgramTutorial.isActive) {
                Tutorial.TutorialObject temp_tutorial = b.GetComponent<Tutorial.TutorialObject>();
                temp_tutorial.enabled = false;
            }
        }

        private void CreateSoundButton(SoundSource ss, int n_pos)
        {
            SingleTab single_tab = getSingleTabById("pink");
            Transform t_loc = single_tab._cnt.transform.Find("loc_" + n_pos);
            GameObject b =
            Instantiate(Resources.Load("Prefabs/SoundButton", typeof(GameObject))) as GameObject;
            b.name = "sound" + ss.id;
            b.transform.parent = t_loc;
            b.transform.localScale = Vector3.one;
            b.transform.localPosition = Vector3.zero;
            DraggableInstantiator di = b.transform.GetComponent<DraggableInstantiator>();
            // Sound buttons are given the sound's id, not their slot position.
            di.setButton(ss.id, _grid);
            if (Tutorial.BlockProgramTutorial.isActive) {
                Tutorial.TutorialObject temp_tutorial = b.GetComponent<Tutorial.TutorialObject>();
                temp_tutorial.enabled = false;
            }
        }

        public static void ActivateTabById(string p_id)
        {
            if (LogicBlockManager.isPlaying)
            {
                return;
            }

            SingleTab st_new = s_current.getSingleTabById(p_id);
            // Selecting the tab that is already open does nothing.
            if (st_new == s_current._st_active)
            {
                return;
            }
            //Close old tab 
            s_current.CloseCurrentTab();

            //Open new tab 
            st_new._btn.OpenButton();
            // The object shown or hidden is two levels above the content root.
            st_new._cnt.transform.parent.parent.gameObject.SetActive(true);
            s_current._img_line.color = st_new._color;

            s_current._st_active = st_new;

        }

        public void CloseCurrentTab()
        {
            if (_st_active == null)
            {
                return;
            }

            _st_active._btn.CloseButton();
            _st_active._cnt.transform.parent.parent.gameObject.SetActive(false);
        }

        public SingleTab getSingleTabById(string p_id)
        {
            // The first matching id wins; an unknown id returns null.
            foreach (SingleTab st in _single_tabs)
            {
                if (st.id == p_id)
                {
                    return st;
                }
            }
            return null;
        }


        public void PlayButtonSound()
        {
            // No button sound plays while a program is running.
            if (LogicBlockManager.isPlaying)
            {
                return;
            }

            TORDAZA.Sounds.PlayClip("Button");
        }

    } // class
} // namespace 
