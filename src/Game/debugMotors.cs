/*
 * Shows motor state on a set of singleDebugMotors displays. Start registers the static instance
 * and fills in command 2 and force 0 for two motors. SetValues goes through that instance, so it
 * works only after Start.
 */
using UnityEngine;

namespace Game {
    public class debugMotors : MonoBehaviour {

        public static debugMotors s_current;

        public singleDebugMotors[] single_motors;

        // Use this for initialization
        void Start() {
            s_current = this;

            int[] commands = new int[] { 2, 2 };
            float[] forces = new float[2];

            SetValues(commands, forces);
        }

        public static void SetValues(int[] p_commands, float[] p_forces) {
            s_current.UpdateMotors(p_commands, p_forces);
        }

        /// <summary>
        /// Indexes both arrays by display, so each needs at least as many entries as single_motors.
        /// </summary>
        void UpdateMotors(int[] p_commands, float[] p_forces) {
            for (int i = 0; i < single_motors.Length; i++) {
                single_motors[i].SetValueMotor(p_commands[i], p_forces[i]);
            }
        }

    }
}
