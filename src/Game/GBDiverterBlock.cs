/*
 * Configures a diverter block: the user picks a sensor condition from a tooltip, which creates a
 * child object holding the matching logic component, adds a DiverterLogic component, shows both
 * exits and calls Setup on the child logic. ChangeState resets everything when the block goes back
 * to placeholder, and it runs the first configuration step on CONFIG. Saving writes the selected
 * condition type followed by the logic's own parameters. Loading rebuilds the block by replaying
 * the saved condition through SelectedTooltip. A separate input-field path parses an integer count
 * and then places the block.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Tutorial;

namespace Game
{
    public class GBDiverterBlock : GraphicBlock
    {
        /// <summary>
        /// Condition buttons. Only the one whose name is "cmd_" plus the selected tooltip string
        /// stays active, and ActivateButton toggles the Button component only on active ones.
        /// </summary>
        public GameObject[] _gobjs_controller;

        public GameObject _other_bkg;

        /// <summary>
        /// Exit objects, addressed by index 0 and 1 in ActivateExit; _exits_img is toggled as a
        /// group by ExitCounter.
        /// </summary>
        public GameObject[] _exits;
        public GameObject[] _exits_img;

        public InputField _select_counter;

        public GameObject _cmd_exit;
        public Text       _txt_exit;

        /// <summary>
        /// Starts as NONE. AddLogic compares against it to skip re-adding the same condition, and
        /// SetupLogicBlock, GetParamsGraphicBlock and LoadGraphicBlock read it.
        /// </summary>
        GB_ConditionType _selected_controller;


        /// <summary>
        /// Set from the child created by AddLogic. It keeps its previous value when the type name
        /// does not resolve, and SetupLogicBlock and GetParamsGraphicBlock dereference it.
        /// </summary>
        LogicBlock _logic_block_active;

        /// <summary>
        /// Filled by WriteInput from the input field, and set to 0 when parsing fails.
        /// </summary>
        int _n_cicli_counter;
        int _n_exit_random;

        public override void ChangeState(StateGraphicBlock state)
        {
            // Block-specific cleanup runs before base.ChangeState records the new state, so
            // _actual_state still holds the previous state during this switch.
            switch (state) {
                case StateGraphicBlock.PLACEHOLDER:
                    _first_config_step = 0;
                    // Clearing the selection means the next AddLogic never returns early on its
                    // equality check.
                    _selected_controller = GB_ConditionType.NONE;
                    CleanAll();
                    break;
                case StateGraphicBlock.CONFIG:
                    // -1 makes StepConfig resume from _first_config_step.
                    StepConfig(-1);
                    break;
                case StateGraphicBlock.PLACED:
                    break;
            }
            base.ChangeState(state);
        }

        public override void ShowInputField()
        {
            // Buttons stay disabled while typing; passing false leaves _first_config_step
            // untouched.
            ActivateButton(false);
            _select_counter.gameObject.SetActive(true);
            _select_counter.text = "2";
            _select_counter.ActivateInputField();
            _select_counter.Select();
            // Selecting the whole text waits one frame, after the field's own activation has
            // placed the caret.
            StartCoroutine(WaitEndFrame());
        }

        IEnumerator WaitEndFrame()
        {
            yield return new WaitForEndOfFrame();

            _select_counter.caretPosition = 0;
            // Caret at 0 and anchor at the text length select all of it, e.g. the single character
            // of "2", so typing replaces the default.
            _select_counter.selectionAnchorPosition = _select_counter.text.Length;
        }

        /// <summary>
        /// Parses the count from the argument, or from the field when the argument is null or
        /// empty. On success it sets up the logic, moves to PLACED and re-enables the buttons,
        /// which also sets _first_config_step to the parameter count.
        /// </summary>
        public void WriteInput(string str_edit = null)
        {
            if (str_edit == null || str_edit.Length <= 0)
                str_edit = _select_counter.text;

            bool res = int.TryParse(str_edit, out _n_cicli_counter);

            // A non-number such as "abc" leaves the block in its current state with the count at
            // 0.
            if (!res) {
                _n_cicli_counter = 0;
                return;
            }
            Debug.Log("WI ::" + str_edit);
            SetupLogicBlock();

            SetState(StateGraphicBlock.PLACED);	
            ActivateButton(true);
        }

        //SE FALLISCE RIMETTO NULLA E NON SELEZIONO NIENTE
        public void ResetLogicBlock()
        {
            // Nothing is reset while the grid is in deleting mode.
            if (BlockGrid.instance.deleting)
                return;

            CleanButton();

            // Dropping the second parameter lets configuration restart at step 0 with only the
            // first entry.
            if(_parameters.Count > 1)
                _parameters.RemoveAt(1);

            StepConfig(0);

            ExitCounter(false);
        }

        /// <summary>
        /// Shows or hides every exit image together; by default it shows them.
        /// </summary>
        void ExitCounter(bool on = true) 
        {
            foreach (GameObject gobj in _exits_img) 
                gobj.SetActive(on);
        }


        //----------------------------------
        public override void OpenTooltip(GameObject go, GameObject reference)
        {
            if (BlockGrid.instance.deleting)
                return;

            // SelectedTooltip is passed as the callback, so a choice in the tooltip drives the
            // rest of the configuration, and the buttons stay disabled until SelectedTooltip
            // re-enables them.
            UITooltip.Show(reference, SelectedTooltip, go);
            ActivateButton(false);
        }

        /// <summary>
        /// Expects strings shaped like type_value: "controllerdiv_ir1" splits into "controllerdiv"
        /// and "ir1". Only the controllerdiv type is acted on; other types are ignored.
        /// </summary>
        public override void SelectedTooltip(string str_condition)
        {
            // Null or single-character input falls back to the ir1 condition by recursing once
            // with that string.
            if (str_condition == null || str_condition.Length <= 1)
            {
                SelectedTooltip("controllerdiv_ir1");
                return;
            }

            string[] arr = str_condition.Split('_');
            // A string without an underscore cannot be split into type and value, so it is
            // ignored.
            if (arr.Length < 2)
                return;

            string type_tool = arr[0];
            string val_tool = arr[1];



            Debug.Log("str " + str_condition);

            if (type_tool == "controllerdiv")
            {
                // Order matters here: AddLogic must create _logic_block_active before
                // SetupLogicBlock calls Setup on it.
                AddLogic(val_tool);

                // For "controllerdiv_ir1" this keeps only the button named "cmd_controllerdiv_ir1"
                // visible.
                UpdateGraphicCondition(str_condition);

                // Shows both exits with their Image components disabled.
                ActivateExit(2, true);

                SetupLogicBlock();
                ActivateButton(true);

                return;
            }
        }

        /// <summary>
        /// Runs StepConfig after a 0.15 second delay.
        /// </summary>
        IEnumerator NextStepConfig(int n_step)
        {
            yield return new WaitForSeconds(0.15f);
            this.StepConfig(n_step);
        }

        /// <summary>
        /// Appends when at most one parameter exists and otherwise overwrites index 1, so this
        /// method never grows the list past two.
        /// </summary>
        void SetSecondParameter(GB_ParameterType pt)
        {
            if (_parameters.Count <= 1)
                _parameters.Add(pt);
            else
                _parameters[1] = pt;
        }

        //---------------------------------- UI
        void UpdateGraphicCondition(string str_value_condition)
        {
            string player_go_name = "cmd_" + str_value_condition;

            foreach (GameObject gobj in _gobjs_controller) {
                gobj.SetActive(player_go_name == gobj.name);
            }
        }

        /// <summary>
        /// Enables or disables the Button on every visible controller button and on the exit
        /// command, then releases the current block. When enabling, it sets _first_config_step to
        /// the parameter count, so a later StepConfig(-1) treats configuration as finished and goes
        /// straight to PLACED.
        /// </summary>
        void ActivateButton(bool active)
        {
            foreach (GameObject gobj in _gobjs_controller) {
                if (!gobj.activeSelf)
                    continue;
                gobj.GetComponent<Button>().enabled = active;
            }

            if (_cmd_exit.activeSelf)
                _cmd_exit.GetComponent<Button>().enabled = active;

            if (active)
                _first_config_step = _parameters.Count;

            Block.ReleaseCurrentBlock();
        }

        void CleanButton()
        {
            foreach (GameObject gobj in _gobjs_controller) {
                gobj.SetActive(false);
            }
            _select_counter.gameObject.SetActive(false);
            _cmd_exit.SetActive(false);
        }

        void CleanAll()
        {
            CleanButton();
            ActivateExit(0, false);
            ExitCounter(false);
        }

        /// <summary>
        /// Unlike ActivateButton, this touches every controller button, including hidden ones.
        /// </summary>
        public override void EnableConditions(bool value)
        {
            foreach (GameObject gobj in _gobjs_controller) 
            {
                gobj.GetComponent<Button>().enabled = value;            
            }
        }

        //---------------------------------- GRAPHIC
        void SetBkg(bool if_bkg)
        {
            // Exactly one of the RawImage on this object and _other_bkg is visible, and all exits
            // are hidden.
            RawImage bkg   = this.transform.GetComponent<RawImage>();
            bkg.enabled    = if_bkg;
            _other_bkg.SetActive(!if_bkg);

            ActivateExit(0, false);
        }			

        //---------------------------------- GRAPHIC
        void ActivateExit(int n = 2, bool only_logic = false)
        {
            if (n == 0) 
            {
                foreach (GameObject gobj in _exits) {
                    gobj.SetActive(false);
                }
                return;
            }

            foreach (GameObject gobj in _exits) {
                gobj.SetActive(false);
            }

            List<int> ints = new List<int>();

            if (n == 2) {
                ints.Add(0);
                ints.Add(1);
            }
        
            Debug.Log("ActivateExit " + n);
            for (int i = 0; i < ints.Count; i++)
            {
                int n_exit = ints[i];
                Debug.Log(" AE " + n_exit + " __ " + _exits.Length);

                // Exits without an Image component are activated but otherwise left as they are.
                Image img = _exits[n_exit].GetComponent<Image>();

                _exits[n_exit].SetActive(true); 

                if (only_logic)
                {
                    if (img != null) 
                    {
                        img.enabled = false;
                    }                
                }
                else 
                {
                    if (img != null) 
                    {
                        img.enabled = true;
                    }
                }
            }           
        }

        /// <summary>
        /// Always shows the exit command. Values below 2, including the default -1, give a blank
        /// label and leave the exits unchanged. A value of 2 shows "2" and calls ActivateExit(2)
        /// with images visible.
        /// </summary>
        void SetNumberExit(int n = -1)
        {
            _cmd_exit.SetActive(true);

            if (n < 2)
            {
                _txt_exit.text = " ";
                return;
            }

            string str_v = n.ToString();
            Debug.Log("----- " + str_v);
            _txt_exit.text = str_v;

            ActivateExit(n);
        }

        //------------------------------- PARAMETERS
        public void AddLogic(string str_value) 
        {
            // Upper-cases the value and parses it as an enum name, so "ir1" becomes IR1;
            // Enum.Parse throws on a name that GB_ConditionType lacks.
            GB_ConditionType gbct = (GB_ConditionType)System.Enum.Parse(typeof(GB_ConditionType), str_value.ToUpper());

            // Picking the same condition again keeps the existing logic untouched.
            if (gbct == _selected_controller)
                return;

            //delete old script because he change condition
            LogicBlock lbs = this.transform.GetComponent<LogicBlock>();
            if (lbs != null)
                Destroy(lbs);

            // The previous condition's child is found by its logic name and destroyed, e.g.
            // "IRLogicShortRange" for IR1.
            if (_selected_controller != GB_ConditionType.NONE) 
            {
                string old_name = GetLogicName(_selected_controller);
                Transform old_tf   = transform.Find(old_name);
                if (old_tf != null) 
                { 
                    Destroy(old_tf.gameObject);
                }
            }


            _selected_controller = gbct;

            string new_name = GetLogicName(_selected_controller);
            string f_name   = GetFullNameLogic(_selected_controller);
            // Type.GetType resolves the namespaced name from GetFullNameLogic. When it does not
            // resolve, no child is created.
            System.Type t   = System.Type.GetType(f_name);
        
            if (t != null) 
            {                	
                GameObject gm_child = new GameObject(new_name);
                gm_child.AddComponent(t);
                gm_child.transform.parent = transform; 
                _logic_block_active = gm_child.GetComponent<LogicBlock>();                
            }

            // Adds DiverterLogic after any LogicBlock on this object was queued for destruction;
            // Unity's Destroy completes at the end of the frame.
            this.gameObject.AddComponent<DiverterLogic>();
        }

        //---------------------------------- SETUP BLOCK
        public override void SetupLogicBlock()
        {
            // Each of the three handled conditions calls Setup with a single true. TIMER and NONE
            // fall through without any call.
            if (_selected_controller == GB_ConditionType.PRESSION)
            {
                _logic_block_active.Setup(new object[]{true});
                return;
            }


            if (_selected_controller == GB_ConditionType.IR1)
            {
                _logic_block_active.Setup(new object[]{true});
                return;
            }
            if (_selected_controller == GB_ConditionType.IR2)
            {       
                _logic_block_active.Setup(new object[]{true});
                return;
            }
        }

        //---------------------------------- SAVELOAD
        public override object[] GetParamsGraphicBlock()
        {
            // The layout is the condition type at index 0, followed by the logic's parameters, so
            // two logic values give a three-element array.
            object[] objs_logic = _logic_block_active.GetParamsForGraphicBlock();


            object[] tutto = new object[objs_logic.Length + 1];
            tutto[0] = _selected_controller;

            for (int i = 0; i < objs_logic.Length; i++) 
            {
                tutto[i+1] = objs_logic[i];
            }

            return tutto;
        }

        public override void LoadGraphicBlock(object[] vars)
        {
            // Performs the same reset as ChangeState(PLACEHOLDER), but writes _actual_state
            // directly, so base.ChangeState and its release of the current block are bypassed.
            _first_config_step = 0;
            _selected_controller = GB_ConditionType.NONE;
            CleanAll();
            this._actual_state = StateGraphicBlock.PLACEHOLDER;

            Debug.Log(" --- " + vars.Length);

            // Only vars[0] is read. The condition name is lower-cased and replayed: IR2 becomes
            // "controllerdiv_ir2", which rebuilds the logic and exits through SelectedTooltip.
            GB_ConditionType gbct = (GB_ConditionType)vars[0];
            SelectedTooltip("controllerdiv_" + gbct.ToString().ToLower());
        }

    }
}
