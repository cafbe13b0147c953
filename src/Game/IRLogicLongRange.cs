/*
 * Gates a logic block on long-range IR sensor 0. Evaluate invokes onValidEvaluation with the next
 * block when RobotControllerBLE.CheckVisibilityIR(0) matches the seen flag: 1 when seen is true, 0
 * when it is false. Setup sets the flag, StringToSerialize writes it after a "#", and
 * ReadParameters restores it and then resolves the next block by id at the end of the frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Game
{
    public class IRLogicLongRange : LogicBlock
    {
        [SerializeField] private bool seen;

        public override void Evaluate()
        {
            if(seen)
            {
                if(RobotControllerBLE.CheckVisibilityIR(0) == 1)
                {
                    onValidEvaluation.Invoke(next);
                }
            } else {
                if(RobotControllerBLE.CheckVisibilityIR(0) == 0)
                {
                    onValidEvaluation.Invoke(next);
                }
            }
        }

        public override void Setup(object[] vars)
        {
            seen = bool.Parse(vars[0].ToString());
        }

        public override object[] GetParamsForGraphicBlock()
        {
            object[] parameters = {
                seen
            };
            return parameters;
        }

        public override object[] GetParamsForSerialize()
        {
            return GetParamsForGraphicBlock();
        }

        public override string StringToSerialize()
        {
            // bool.ToString writes "True" or "False", and bool.Parse in Setup reads either one
            // back.
            return base.StringToSerialize() + "#" + seen.ToString();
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

            // The last element of parameters is cast to the ProcedureLogicManager that resolves
            // parameters[3], the next block's id. If no block is found, next stays null and the
            // log is skipped.
            ProcedureLogicManager plm = parameters[parameters.Length - 1] as ProcedureLogicManager;
            next = plm.GetLogicBlockById(int.Parse(parameters[3].ToString()));
            if(next != null)
            {
                Debug.Log(this.GetType().Name + " NEXT ID: " + next.Id);
            }
        }
    }
}
