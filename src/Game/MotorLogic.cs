/*
 * Runs one motor at a stored intensity while its block is active. The command is sent once on the
 * first Evaluate, and exit or stop sends intensity 0 to the same motor. Stacked and following
 * blocks are evaluated and exited along with it.
 */
using System.Collections;
using UnityEngine;

namespace Game {

	public class MotorLogic : LogicBlock {

		private int idMotor;
		private float intensity;
		private bool activated;

		public override void Evaluate () {

			if (!activated) {
				RobotControllerBLE.BlockMotorCommand (idMotor, intensity, true, 8888888f);
				activated = true;
			}

			base.Evaluate ();
			if (next)
				next.Evaluate ();
		}

		public override void OnExitBlock() {
			RobotControllerBLE.BlockMotorCommand (idMotor, 0f, true, 8888888f);
			base.OnExitBlock ();
			if (next)
				next.OnExitBlock ();
			// Cleared after the stop, so the next activation sends the command again.
			activated = false;
		}

		public override void StartSimulation( ) {
			activated = false;
		}

		public override void StopSimulation( ) {
			activated = false;
			RobotControllerBLE.BlockMotorCommand (idMotor, 0f, true, 8888888f);
		}

		public override void Setup(params object[] vars) {
			idMotor = int.Parse (vars [0].ToString ());
			intensity = float.Parse (vars [1].ToString ());
		}

		public override object[] GetParamsForGraphicBlock() {
			object[] pbg = { intensity };
			return pbg;
		}

		public override object[] GetParamsForSerialize() {
			// Motor id and intensity, in the order Setup reads them.
			object[] params_serialize = { idMotor, intensity };
			return params_serialize;
		}

		public override string StringToSerialize() {
			// For motor 1 at 0.5 this gives Game.MotorLogic#1#0.5, since the base returns the full
			// type name.
			return base.StringToSerialize() + "#" + idMotor + "#" + intensity;
		}

		public override void ReadParameters(params object[] p) {
			base.ReadParameters (p);
			Debug.Log (GetType ().Name + " ID: " + Id);
			// Saved layout: indexes 2 and 3 feed Setup, and 4 and 5 are the next and brother ids.
			Setup (parameters [2], parameters [3]);
			StartCoroutine (this.FinalizeSetup ());
		}

		IEnumerator FinalizeSetup() {
			yield return new WaitForEndOfFrame ();
			ProcedureLogicManager plm = parameters [parameters.Length-1] as ProcedureLogicManager;
			next = plm.GetLogicBlockById (int.Parse (parameters [4].ToString ()));
			brother = plm.GetLogicBlockById (int.Parse (parameters [5].ToString ()));
			if (next != null) {
				Debug.Log (GetType ().Name + " NEXT ID: " + next.Id);
			}
			if (brother != null) {
				Debug.Log (GetType ().Name + " BROTHER ID: " + brother.Id);
			}
		}
	}
}
