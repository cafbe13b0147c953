/*
 * Passes control to the next block once a set number of seconds has built up. Each Evaluate adds
 * Time.deltaTime to timer and invokes onValidEvaluation once the total reaches duration. timer
 * returns to zero in StartSimulation, StopSimulation and OnExitBlock, so counting restarts after
 * any of those calls. duration is saved after a "#" and restored through Setup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Game
{
    public class TimerLogic : LogicBlock
    {
        private float timer;
        [SerializeField] private float duration;

        public override void Evaluate()
        {
            // Time is counted only while Evaluate is being called. With a duration of 2 and frames
            // of about 0.02 s, the block fires on roughly the hundredth call. It then fires again
            // on every later call until timer is reset.
            timer += Time.deltaTime;

            if(timer >= duration)
            {
                onValidEvaluation.Invoke(next);
            }
        }

        public override void StartSimulation()
        {
            base.StartSimulation();

            timer = 0;
        }

        public override void StopSimulation()
        {
            base.StopSimulation();

            timer = 0;
        }

        public override void OnExitBlock()
        {
            base.OnExitBlock();

            timer = 0;
        }

        public override void Setup(object[] vars)
        {
            duration = float.Parse(vars[0].ToString());
        }

        public override object[] GetParamsForGraphicBlock()
        {
            object[] parameters = {
                duration
            };
            return parameters;
        }

        public override object[] GetParamsForSerialize()
        {
            return GetParamsForGraphicBlock();
        }

        public override string StringToSerialize()
        {
            return base.StringToSerialize() + "#" + duration;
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
