/*
 * A block that calls a procedure identified by idProcedure, with its display name taken from
 * GUI_Crea.procedureNames at that index. Entering CONFIG runs the base configuration step and then
 * forces PLACED, which writes the name into the child Text named "label". Saving defers to the
 * attached LogicBlock, and loading restores only the id and the shown name.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game
{
    public class GBProcedureBlock : GraphicBlock
    {
        public int idProcedure = 0;

        public GameObject[] gobjsParams;


        //====================================
        public override void ChangeState(StateGraphicBlock state)
        {
            // Here base.ChangeState runs first, so the nested SetState(PLACED) under CONFIG sees
            // CONFIG as current and re-enters this method for PLACED.
            base.ChangeState(state);

            switch (state)
            {
                case StateGraphicBlock.PLACEHOLDER:
                    _first_config_step = 0;
                    break;
                case StateGraphicBlock.CONFIG:
                    StepConfig(-1);
                    this.SetState(StateGraphicBlock.PLACED);
                    break;
                case StateGraphicBlock.PLACED:
                    Transform tr = this.gameObject.transform.Find("label");
                    // idProcedure must be a valid index into procedureNames.
                    tr.GetComponent<Text>().text = GUI_Crea.procedureNames[idProcedure];
                    break;
            }
        }

        public override void ShowInputField()
        {
            gobjsParams[0].GetComponent<Text>().text = GUI_Crea.procedureNames[idProcedure];
        }


        public override void SetupLogicBlock()
        {
            LogicBlock lb = GetComponent<LogicBlock>();
            // Setup receives the id as its only argument, so a LogicBlock must be on this object.
            lb.Setup(new object[]{idProcedure});
        }

        //---------------------------------- SAVELOAD
        public override object[] GetParamsGraphicBlock()
        {
            return GetComponent<LogicBlock>().GetParamsForGraphicBlock();
        }

        public override void LoadGraphicBlock(object[] vars)
        {
            // vars[0] must be a boxed int; the unboxing cast throws on any other type.
            this.idProcedure = (int)vars[0];
            gobjsParams[0].GetComponent<Text>().text = GUI_Crea.procedureNames[idProcedure];
        }
    }
}
