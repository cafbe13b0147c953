/*
 * Drives the robot's two LEDs according to a mode: 0 lights both steadily, 1 flashes both, and 2
 * alternates between them. Each Evaluate advances the pattern by the frame time and then evaluates
 * the stacked and following blocks in the same frame. Exit and stop turn both LEDs off and reset
 * the pattern, so the next run starts lit.
 */
using UnityEngine;
using System.Collections;

namespace Game {

	public class LedLogic : LogicBlock {

		[SerializeField]
		private int led_mode;

		int[] leds;
		float timer;
		bool active;

        float activationTime = 0.5f;

		public override void Evaluate () {

			switch (led_mode) {
			case 0:
				Debug.Log ("LED FIXED");
				if (!active) {
					RobotControllerBLE.SetLeds (1, 1);
					active = true;
				}
				break;
			// Flashing traced with activationTime 0.5: the first call lights both LEDs. Once timer
			// reaches 0.5 they are switched off on every call. At 1.0 the flag and timer reset, so
			// the next call lights them again, giving half a second on and half a second off.
			case 1:
				Debug.Log ("LED FLASHING");
				if (!active) {
					RobotControllerBLE.SetLeds (1, 1);
					active = true;
				} else if (timer >= activationTime) {
					RobotControllerBLE.SetLeds (0, 0);
				}
				timer += Time.deltaTime;
				if (timer >= activationTime*2) {
					active = false;
					timer = 0.0f;
				}
				break;
			// Same cycle as mode 1, but the two halves light one LED and then the other.
			case 2:
				Debug.Log ("LED ALTERNATE FLASHING");
				if (!active) {
					RobotControllerBLE.SetLeds (1, 0);
					active = true;
				} else if (timer >= activationTime) {
					RobotControllerBLE.SetLeds (0, 1);
				}
				timer += Time.deltaTime;
				if (timer >= activationTime*2) {
					active = false;
					timer = 0.0f;
				}
				break;
			}

			base.Evaluate ();
			// Unity's object test is false both for null and for destroyed blocks.
			if (next)
				next.Evaluate ();
		}

		public override void OnExitBlock() {
			base.OnExitBlock ();

			RobotControllerBLE.SetLeds (0, 0);
			timer = 0.0f;
			active = false;

			Debug.Log ("LED LOGIC: OnExitBlock()");
			if (next)
				next.OnExitBlock ();
		}

		public override void StartSimulation( ) {
			Debug.Log ("LED LOGIC: StartSimulation()");
			timer = 0.0f;
			active = false;
		}

		public override void StopSimulation( ) {
			Debug.Log ("LED LOGIC: StopSimulation()");
			RobotControllerBLE.SetLeds (0, 0);
			timer = 0.0f;
			active = false;
		}

		public override void Setup(params object[] vars) {
			Debug.Log ("LED LOGIC: Setup()");
			led_mode = int.Parse(vars [0].ToString ());
			leds = RobotControllerBLE.GetLeds ();
		}

		public override object[] GetParamsForGraphicBlock() {
			object[] pbg = { led_mode };
			return pbg;
		}

		public override object[] GetParamsForSerialize() {
			return GetParamsForGraphicBlock ();
		}

		public override string StringToSerialize() {
			return string.Empty + led_mode;
		}

		public override void ReadParameters(params object[] p) {
			base.ReadParameters (p);
			Debug.Log (GetType ().Name + " ID: " + Id);
			Setup (parameters [2]);
			StartCoroutine (this.FinalizeSetup ());
		}

		IEnumerator FinalizeSetup() {
			yield return new WaitForEndOfFrame ();
			ProcedureLogicManager plm = parameters [parameters.Length-1] as ProcedureLogicManager;
			next = plm.GetLogicBlockById (int.Parse (parameters [3].ToString ()));
			brother = plm.GetLogicBlockById (int.Parse (parameters [4].ToString ()));
			if (next != null) {
				Debug.Log (GetType ().Name + " NEXT ID: " + next.Id);
			}
			if (brother != null) {
				Debug.Log (GetType ().Name + " BROTHER ID: " + brother.Id);
			}
		}
	}

}
