/*
 * Gates a logic block on line detection with IR sensor 0. StartSimulation records the sensor's
 * intensity as a white baseline, and each Evaluate asks BlackLine how far the current reading has
 * dropped below it. With seen false, the block passes control to next when a drop is detected;
 * with seen true, it passes when none is. Parameters round-trip through Setup, StringToSerialize
 * and ReadParameters, and the next block is looked up by id after the frame ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Game
{
    public class IRLogicShortRange : LogicBlock
    {
        [SerializeField] private bool seen;

        private int whiteValue;

        public override void Evaluate()
        {
            if(!seen)
            {
                if(BlackLine(whiteValue, 0) > 0)
                {
                    onValidEvaluation.Invoke(next);
                }
            } else {
                if(BlackLine(whiteValue, 0) == 0)
                {
                    onValidEvaluation.Invoke(next);
                }
            }
        }

        /// <summary>
        /// Example: a white value of 800 and a reading of 500 give a diff of 300. That 300 is
        /// returned as is if it reaches WHITE_THRESHOLD, and 0 is returned otherwise, so a nonzero
        /// result is never below the threshold.
        /// </summary>
        public static int BlackLine(int white, int idIR)
        {
            int diff = white - RobotControllerBLE.IntensityIR(idIR);
            Debug.Log("DIFF: " + diff + " WHITE: " + white);

            if(diff < RobotControllerBLE.WHITE_THRESHOLD)
            {
                return 0;
            } else {
                return diff;
            }
        }

        public override void StartSimulation()
        {
            whiteValue = RobotControllerBLE.IntensityIR(0);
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

            ProcedureLogicManager plm = parameters[parameters.Length - 1] as ProcedureLogicManager;
            next = plm.GetLogicBlockById(int.Parse(parameters[3].ToString()));
            if(next != null)
            {
                Debug.Log(this.GetType().Name + " NEXT ID: " + next.Id);
            }
        }
    }
}
