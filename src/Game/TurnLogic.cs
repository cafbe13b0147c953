/*
 * A program block that turns the robot by driving its two motor sets in opposite directions.
 * Evaluate starts the turn once per entry. It looks along the brother chain for a MoveLogic; if it
 * finds one, MoveLogic.MotorsTurn combines the two, and if not, the motors are driven alone.
 * Control then passes to next. OnExitBlock and StopSimulation clear the flag and stop the motors.
 * ReadParameters loads the intensity at once and resolves block links at the end of the frame.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using SmartLocalization;

namespace Game {
    public class TurnLogic : LogicBlock {

        private bool activated;
        private float intensity;

        /// <summary>
        /// Positive intensity means a right turn; zero counts as left.
        /// </summary>
        public bool isRight { get { return (intensity > 0f); } }

        public override void Evaluate() {

            // Once activated, later evaluations skip the motor start but still run base.Evaluate
            // and next, until OnExitBlock or StopSimulation clears the flag.
            if (!activated) { //para que no me lo vuelvan a mover por cada entrada

                float intensity_MOVE = this.intensity;
                // Only the standalone motor call uses this inverted value; MotorsTurn receives the
                // block itself.
                if (PlayerRobot.selected_robot == RobotType.ANALYZER) intensity_MOVE *= -1;

                CheckMoveTurn();
                // CheckMoveTurn sets activated when it finds a MoveLogic, so this call is skipped
                // then.
                if (!activated) Motors(intensity_MOVE); //si no detecta que hay un bloque de movimiento solo mueve la rueda

                activated = true;
            }

            base.Evaluate();
            if (next) next.Evaluate();
        }

        public override void OnExitBlock() {
            base.OnExitBlock();
            if (next) next.OnExitBlock();
            // Cleared so the next entry starts the motors again.
            activated = false;
            Motors(0);
        }

        public override void StopSimulation() {
            activated = false;
            MoveLogic.Motors(0, true);
        }

        public static void Motors(float intensity) {
            // Zero stops through MoveLogic.Motors. Any other value drives motor 0 with -intensity
            // and motor 1 with +intensity, so 0.5 gives -0.5 and 0.5.
            if (intensity == 0) MoveLogic.Motors(0, true);
            else {
                RobotControllerBLE.BlockMotorCommand(0, -intensity, false); //Sincrono con 1º set motor
                RobotControllerBLE.BlockMotorCommand(1, intensity, true);  //Asíncrono con 2º set motor
            }
        }


        public override void Setup(object[] vars) {
            // Going through ToString accepts either a number or numeric text; text that isn't a
            // number makes float.Parse throw.
            this.intensity = float.Parse(vars[0].ToString());
        }


        public override object[] GetParamsForGraphicBlock() {
            object[] obj = { intensity };
            return obj;
        }


        public override object[] GetParamsForSerialize() {
            return GetParamsForGraphicBlock();
        }

        public override string StringToSerialize() {
            // Appends # and the intensity to the base string.
            string st = base.StringToSerialize() + "#" + intensity;
            return st;
        }


        private void CheckMoveTurn() {
            // Starts at brother and follows brotherBlock, stopping at the first MoveLogic.
            var bro = this.brother; MoveLogic tmp = null;
            while (bro != null) {
                tmp = bro as MoveLogic; if (tmp != null) break; bro = bro.brotherBlock;
            }
            if (tmp != null) {
                // The MoveLogic is marked as activated, and this block sets its own flag, so
                // Evaluate makes no separate motor call.
                tmp.JustActivated();
                MoveLogic.MotorsTurn(tmp, this);
                activated = true;
            }
        }

        /// <summary>
        /// Setting this from outside makes Evaluate skip both the brother search and its own motor
        /// command until the flag is cleared.
        /// </summary>
        public void JustActivated() {
            this.activated = true;
        }
        /*---------------------------------------------------------------------------------------------------------------*/
        /*SERIALIZACIÓN*/
        /*---------------------------------------------------------------------------------------------------------------*/

        public override void ReadParameters(object[] p) {
            base.ReadParameters(p);
            Debug.Log(GetType().Name + " ID: " + Id);
            // In parameters, index 2 holds the intensity, 3 the next id, 4 the brother id, and the
            // last element the ProcedureLogicManager.
            Setup(new object[] {
                parameters[2]
            });
            StartCoroutine(FinalizeSetup());
        }

        IEnumerator FinalizeSetup() {
            // Links are resolved after the end of the frame; until then next and brother keep
            // their earlier values.
            yield return new WaitForEndOfFrame();
            var plm = parameters[parameters.Length - 1] as ProcedureLogicManager;
            next = plm.GetLogicBlockById(int.Parse(parameters[3].ToString()));
            brother = plm.GetLogicBlockById(int.Parse(parameters[4].ToString()));
            if (next != null)
                Debug.Log(GetType().Name + " NEXT ID: " + next.Id);
            if (brother != null)
                Debug.Log(GetType().Name + " BROTHER ID: " + brother.Id);
        }
    }
}
