/*
 * A composite block holding condition sub-blocks, each built from the graphic_block/gb_condition
 * resource and placed at the position of a slot object in _gobjs_condition. Configuration is a
 * chain. StepConfig creates one condition for the current step and hands it PlacedCondition as a
 * callback. When that condition finishes, the callback advances _first_config_step and calls
 * StepConfig again, until the step reaches the parameter or slot count and the block becomes
 * PLACED. Saving stores the first two conditions' parameter arrays, and loading rebuilds those two
 * directly, without the callback chain.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Game
{
    public class GBSetConditionBlock : GraphicBlock
    {
        public GameObject[] _gobjs_condition;
        public List<GBConditionBlock> _gb_condition_blocks;

        public RectTransform _rt_icon;  //icona da spostare a fine stack

        public override void SetId (int id ) {
            // Scales the block to 0.35 before recording the id.
            this.transform.localScale = new Vector3(0.35f, 0.35f, 1f);
            base.SetId(id);
        }

        /// <summary>
        /// Destroys the children under every slot as well as each tracked condition, then empties
        /// the list so later indexes start again from zero.
        /// </summary>
        public void CleanAll() {
            foreach (GameObject gobj in _gobjs_condition) {
                foreach (Transform child in gobj.transform) {
                   Destroy(child.gameObject);
                }
            }
            foreach (GBConditionBlock gb in _gb_condition_blocks) {
                Destroy(gb.gameObject);
            }
            _gb_condition_blocks.Clear();
        }

        //---------------------------------- GRAPHIC STATE
        public override void ChangeState(StateGraphicBlock state)
        {
            switch (state) {
                case StateGraphicBlock.PLACEHOLDER:
                    _first_config_step = 0;
                    CleanAll();
                    break;
                case StateGraphicBlock.CONFIG:
                    StepConfig(-1);
                    break;
                case StateGraphicBlock.PLACED:
                    break;
            }
            base.ChangeState(state);
        }
            

        /// <summary>
        /// A step of -1 resumes from _first_config_step. The chain stops at the lower of the
        /// parameter count and the slot count: 3 parameters and 2 slots place the block after two
        /// conditions.
        /// </summary>
        public override void StepConfig(int step = -1)
        {                  
            if (step < 0) 
            {
                step = _first_config_step;
            }

            if (step >= _parameters.Count || step >= _gobjs_condition.Length)
            {
                SetState(StateGraphicBlock.PLACED);
                return;
            }

            GameObject condition_go      = Instantiate(Resources.Load("graphic_block/gb_condition", typeof(GameObject))) as GameObject;
            condition_go.transform.parent     = this.transform;

            condition_go.transform.localPosition = _gobjs_condition[step].transform.localPosition;
            condition_go.transform.localScale = new Vector3(0.95f, 0.95f, 0.95f);
            // Names are 1-based, so step 0 creates "condition_1".
            condition_go.name = "condition_" + (1 + step);

            GBConditionBlock gb_condition_block = condition_go.GetComponent<GBConditionBlock>();
            // Without a GBConditionBlock, the chain stops here and the block is not placed.
            if (gb_condition_block == null) {
                Debug.Log("Condition no found");
                return;
            }

            // The added ButtonEventsDraggableItem gets this block's DraggableItem as its parent.
            condition_go.AddComponent<ButtonEventsDraggableItem>().parent = this.GetComponent<DraggableItem>();

            gb_condition_block.HideExit();
            gb_condition_block.FixedBlock();

            _gb_condition_blocks.Add(gb_condition_block);

            // PlacedCondition is the callback that continues the chain once this condition is
            // configured.
            gb_condition_block.StepConfig(PlacedCondition);
        }

        public void PlacedCondition()
        {
            // Keeps the icon last among the children, so it draws over newly added conditions.
            MoveInHierarchy(0);

            _first_config_step = _first_config_step + 1;
            StepConfig(-1);
        }

        //---------------------------------- SETUP BLOCK
        public override object[] GetParamsGraphicBlock()
        {
            // Needs at least two conditions in the list. Each entry is the nested array returned
            // by that condition's own GetParamsGraphicBlock.
            object[] vars_ret = new object[2];

            vars_ret[0] = _gb_condition_blocks[0].GetParamsGraphicBlock();
            vars_ret[1] = _gb_condition_blocks[1].GetParamsGraphicBlock();

            return vars_ret;
        }


        public void MoveInHierarchy(int delta = 0) 
        {
            // delta is not read; the icon always moves to the end of the sibling list.
            _rt_icon.transform.SetSiblingIndex(this.transform.childCount);
        }

        public override void LoadGraphicBlock(object[] vars)
        {
            // Marks configuration as finished and sets the state directly, which skips
            // ChangeState's cleanup and the configuration chain.
            _first_config_step = _parameters.Count;
            _actual_state = StateGraphicBlock.PLACED;

            // Each entry must be an object[] in the order written by GetParamsGraphicBlock.
            object[] var_1 = (object[])vars[0];
            InstantiateConditionBlock(0, var_1);


            object[] var_2 = (object[])vars[1];
            InstantiateConditionBlock(1, var_2);            
        }

        /// <summary>
        /// Built the same way as in StepConfig, but with no name, no drag component and no
        /// callback; the condition is filled straight from vars.
        /// </summary>
        void InstantiateConditionBlock(int step, params object[] vars)
        {
            GameObject condition_go      = Instantiate(Resources.Load("graphic_block/gb_condition", typeof(GameObject))) as GameObject;
            condition_go.transform.parent     = this.transform;
            condition_go.transform.localPosition = _gobjs_condition[step].transform.localPosition;
            condition_go.transform.localScale = new Vector3(0.95f, 0.95f, 0.95f);


            GBConditionBlock gb_condition_block = condition_go.GetComponent<GBConditionBlock>();
            if (gb_condition_block == null) {
                Debug.Log("Condition no found");
                return;
            }

            gb_condition_block.HideExit();
            gb_condition_block.FixedBlock();

            _gb_condition_blocks.Add(gb_condition_block);

            gb_condition_block.LoadGraphicBlock(vars);
        }



    }
}
