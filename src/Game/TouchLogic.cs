/*
 * Passes control to the next block when the touch state from RobotControllerBLE.CheckTouch equals
 * the touched flag, so true waits for a press and false waits for no press. Setup sets the flag,
 * StringToSerialize appends it after a "#", and ReadParameters reads it back from parameters[2].
 * parameters[3] holds the next block's id, which is resolved after the frame ends through the
 * ProcedureLogicManager in the array's last slot.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Game
{
    public class TouchLogic : LogicBlock
    {
        private bool touched;

        public override void Evaluate()
        {
            if(RobotControllerBLE.CheckTouch() == touched)
            {
                onValidEvaluation.Invoke(next);
            }
        }

        public override void Setup(object[] vars)
        {
            touched = bool.Parse(vars[0].ToString());
        }

        public override object[] GetParamsForGraphicBlock()
        {
            object[] parameters = {
                touched
            };
            return parameters;
        }

        public override object[] GetParamsForSerialize()
        {
            return GetParamsForGraphicBlock();
        }

        public override string StringToSerialize()
        {
            return base.StringToSerialize() + "#" + touched.ToString();
        }

        public override void ReadParameters(object[] p)
        {
            base.ReadParameters(p);
            Debug.Log(this.GetType().Name + " ID: " + Id);

            Setup(new object[] {
                parameters[2]
            });

            StartCoroutine(FinalizeSetup());
        }

        IEnumerator FinalizeSetup()
        {
            yield return new WaitForEndOfFrame();

            ProcedureLogicManager plm = parameters[parameters.Length - 1] as ProcedureLogicManager;
            next = plm.GetLogicBlockById(int.Parse(parameters[3].ToString()));
            if(next != null)
            {
                Debug.Log(this.GetType().Name + " NEXT ID: " + next.Id);
            }
        }
    }
}
