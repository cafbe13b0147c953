/*
 * The base class for program blocks, holding the ordered parameter list, the configuration step
 * counter and a state that moves from START to PLACEHOLDER, CONFIG and PLACED. SetState plays a
 * build sound and calls the overridable ChangeState only when the state actually changes.
 * StepConfig then walks _parameters in one of three ways: it applies default parameters all at
 * once, shows an input field, or opens a tooltip loaded from a resource named after the parameter.
 * Subclasses override the virtual hooks for tooltips, logic setup and save/load, and the helpers
 * map condition types to logic component names.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using Tutorial;

namespace Game
{
    public class GraphicBlock : MonoBehaviour
    {
        public GraphicBlockType _graphic_block_type;

        /// <summary>
        /// Ordered configuration steps. _first_config_step indexes into this list and equals its
        /// count once configuration is finished.
        /// </summary>
        public List<GB_ParameterType> _parameters;
        public string[] _default_params;


        [HideInInspector]
        public StateGraphicBlock _actual_state;
        [HideInInspector]
        public int _first_config_step;         


        //block param
        public int _id_block;

        void Start()
        {
            // Only a block still in START becomes a placeholder; one already given a state, for
            // example by loading, keeps that state.
            if (_actual_state == StateGraphicBlock.START) 
            {           
                ChangeState(StateGraphicBlock.PLACEHOLDER);
                _first_config_step = 0;
            }
        }

        public virtual void SetId(int id)
        {
            _id_block = id;
        }
            
        public void SetState(StateGraphicBlock state)
        {          
            // Requests for the current state are ignored, so the build sound and ChangeState run
            // once per transition.
            if (state != _actual_state)
            {                
                if (state == StateGraphicBlock.CONFIG) {
                    PlaySoundBuild();
                }                
                ChangeState(state);
            }
        }

        void PlaySoundBuild()
        {
            if (!BlockProgramTutorial.isActive)
                TORDAZA.Sounds.PlayClip("Build_0" + UnityEngine.Random.Range(1, 3), false);
        }

        public void PlayButtonSound()
        {
            TORDAZA.Sounds.PlayClip("Button", false);
        }



        /// <summary>
        /// Overrides run their own work before or after this call. Placing releases the current
        /// block.
        /// </summary>
        public virtual void ChangeState(StateGraphicBlock state)
        {            
            if (state == StateGraphicBlock.PLACED)
            {
                Block.ReleaseCurrentBlock();

            }
            _actual_state = state;
        }

        //nuovo stato, elimina stato prima del blocco
        //fa lo step di configurazione ed invoca SetState(PLACED).
        public virtual void StepConfig(int step = -1)
        {        
            if (_graphic_block_type != GraphicBlockType.LED)
                Debug.Log(this);

            LinkManager.Discard();
            if (step < 0) 
            {
                step = _first_config_step;
            }

            if (step >= _parameters.Count) 
            {           
                SetState(StateGraphicBlock.PLACED);
                return;
            }

            // When defaults exist and configuration has not started, every default string is fed
            // to SelectedTooltip, the step counter jumps to the end and the block is placed, which
            // skips user input entirely.
            if (_default_params.Length > 0 && _first_config_step == 0)
            {                
                _first_config_step = _parameters.Count;
                foreach (string str in _default_params)
                {
                    SelectedTooltip(str);
                }
                SetState(StateGraphicBlock.PLACED);
                SetupLogicBlock();
                return;                
            }

            // Input-text steps stop here; the subclass's input handling is responsible for
            // finishing the step.
            if (_parameters[step] == GB_ParameterType.INPUT_TEXT)
            {
                ShowInputField();                
                return;             
            }


            //Apre il tooltip che mostra il tooltip della sezione corrispondente alla configurazione
            string name_param =  _parameters[step].ToString().ToLower();
            string str_res    = "tooltip/cnt_" + name_param + "_tooltip" ;
            GameObject cnt_p  = Instantiate(Resources.Load(str_res, typeof(GameObject))) as GameObject;
            // For a parameter x, this loads "tooltip/cnt_x_tooltip" and anchors the tooltip on the
            // child "cmd_x", which must exist.
            GameObject cnt_reference = this.transform.Find("cmd_" + name_param).gameObject;
            OpenTooltip(cnt_p, cnt_reference);
        }

        public virtual void SetupLogicBlock() 
        {		
        }

        //this call every time when select somthing form a tooltip
        public virtual void SelectedTooltip(string str_action)
        {
            Debug.Log("SelectedTooltip base " + str_action);
        }

        public virtual void  ShowInputField() 
        {
        }

        public virtual void OpenTooltip(GameObject go, GameObject reference)
        {
            if (BlockGrid.instance.deleting)
                return;
            
            // The base version shows the tooltip with no selection callback.
            UITooltip.SetContent(go);
            UITooltip.Show(reference, null, null);
        }

    


        /// <summary>
        /// Hides ph_params and returns true only when its name is "cmd_" plus str_type; null input
        /// returns false.
        /// </summary>
        public bool UpdateSingleSelection(GameObject ph_params, string str_type)
        {
            if (ph_params != null && ph_params.name == ("cmd_" + str_type)) 
            {
                ph_params.SetActive(false);
                return true;               
            }
            return false;
        }

        /// <summary>
        /// Leaves only the object named "cmd_" plus str_action visible and clickable. Every other
        /// object is hidden and its Button is disabled.
        /// </summary>
        public void UpdateSingleSelectionButtons(GameObject[] gobjs_params, string str_action)
        {
            foreach (GameObject o in gobjs_params)
            {
                string pname = "cmd_" + str_action;
                bool selected = (o.name == pname);
                Debug.Log("__ " + o.name + " :: " + selected) ;
                o.SetActive(o.name == pname);
                o.transform.GetComponent<Button>().enabled = (o.name == pname);
            }
        }

        /// <summary>
        /// Child object names for each condition's logic. Any other type, including NONE, gives
        /// "NULL".
        /// </summary>
        protected string GetLogicName(GB_ConditionType gbct)
        {         
            if (gbct == GB_ConditionType.IR1)
                return "IRLogicShortRange";
            if (gbct == GB_ConditionType.IR2)
                return "IRLogicLongRange";
            if (gbct == GB_ConditionType.PRESSION)
                return "TouchLogic";
            if (gbct == GB_ConditionType.TIMER)
                return "TimerLogic";
            return "NULL";
        }

        /// <summary>
        /// The same mapping with the Game namespace prefix, so Type.GetType can resolve the class.
        /// </summary>
        protected string GetFullNameLogic(GB_ConditionType gbct)
        {         
            if (gbct == GB_ConditionType.IR1)
                return "Game.IRLogicShortRange";
            if (gbct == GB_ConditionType.IR2)
                return "Game.IRLogicLongRange";
            if (gbct == GB_ConditionType.PRESSION)
                return "Game.TouchLogic";
            if (gbct == GB_ConditionType.TIMER)
                return "Game.TimerLogic";
            return "NULL";
        }

        //---------------------------------- SAVELOAD
        public virtual void LoadGraphicBlock(params object[] vars)
        {
        }

        /// <summary>
        /// Base blocks save nothing and return null.
        /// </summary>
        public virtual object[] GetParamsGraphicBlock()
        {
            return null;
        }

        public virtual void EnableConditions(bool value) 
        {          
        }

        public virtual void EnableParams(bool value) 
        {          
        }
    }
}
