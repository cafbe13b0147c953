/*
 * Sends a fixed command to motor 2 at 0.1 on the first evaluation and at 0 on exit or stop.
 * Stacked and following blocks are handled as in the other action blocks. Loading restores only
 * the next block, not a brother.
 */
using System.Collections;
using UnityEngine;

namespace Game {

	public class PauseLogic : LogicBlock {

		private int idMotor;
		private float intensity;
		private bool activated;

        public override void Evaluate () {
			// The activated flag keeps the command from being resent every frame.
			if (!activated)
			{
					RobotControllerBLE.BlockMotorCommand(2, 0.1f, true, 8888888f);
					activated = true;
				}

			base.Evaluate ();
			if (next)
				next.Evaluate ();
		}

		public override void OnExitBlock() {
			base.OnExitBlock ();
			if (next)
				next.OnExitBlock ();
			activated = false;
            RobotControllerBLE.BlockMotorCommand(2, 0f, true, 8888888f);
		}

		/// <summary>
		/// Unlike exit, stopping does not pass on to the brother or next blocks.
		/// </summary>
		public override void StopSimulation( ) {
			activated = false;
			RobotControllerBLE.BlockMotorCommand (2, 0f, true, 8888888f);
		}

		public override string ToString() {
			return base.ToString ();
		}

		/// <summary>
		/// A pause has no settings, so index 2 is empty and the next id sits at index 3.
		/// </summary>
		public override void ReadParameters(params object[] p) {
			base.ReadParameters (p);
			Debug.Log (GetType ().Name + " ID: " + Id);
			StartCoroutine (this.FinalizeSetup ());
		}

		IEnumerator FinalizeSetup() {
			yield return new WaitForEndOfFrame ();
			ProcedureLogicManager plm = parameters [parameters.Length-1] as ProcedureLogicManager;
			next = plm.GetLogicBlockById (int.Parse (parameters [3].ToString ()));
			if (next != null) {
				Debug.Log (GetType ().Name + " NEXT ID: " + next.Id);
			}
		}
	}
}
