/*
 * Plays a sound chosen by id while its block is active. Evaluate does not play the sound directly;
 * it queues this block so the manager calls PostEvaluate after the frame's evaluation pass. With
 * loop on, the sound is queued again whenever the robot reports no audio playing. Exit and stop
 * halt the sound.
 */
using System.Collections;
using UnityEngine;

namespace Game {

	public class SoundLogic : LogicBlock {

		private int idSound;
		private bool loop;

		private bool execute;
		private string soundName;

		public override void Evaluate () {

			if (!execute) {
				LogicBlockManager.AddToPostEvaluate (this);
				execute = true;
			} else if(!RobotControllerBLE.isPlayingAudio() && loop) {
				LogicBlockManager.AddToPostEvaluate (this);
			}

			base.Evaluate ();
			if (next)
				next.Evaluate ();
		}

		public override void PostEvaluate( ) {
			RobotControllerBLE.PlaySound (soundName);
		}

		public override void OnExitBlock() {
			RobotControllerBLE.StopSound ();
			base.OnExitBlock ();
			if (next)
				next.OnExitBlock ();
			// Reset so the next activation queues the sound again.
			execute = false;
		}

		public override void StopSimulation( ) {
			execute = false;

			RobotControllerBLE.StopSound();
		}

		public override void Setup(params object[] vars) {
			idSound = int.Parse (vars [0].ToString ());
			// bool.Parse accepts only true or false text, in any case, which matches what
			// bool.ToString writes.
			loop = bool.Parse(vars[1].ToString());
            soundName = SoundCollector.singleton().getFileNamebyID(idSound);
		}

		public override object[] GetParamsForGraphicBlock() {
			object[] pbg = { idSound, loop };
			return pbg;
		}

		public override object[] GetParamsForSerialize() {
			return GetParamsForGraphicBlock ();
		}

		public override string StringToSerialize() {
			// Sound 3 with loop on is written as 3#True.
			return idSound + "#" + loop;
		}

		public override void ReadParameters(params object[] p) {
			base.ReadParameters (p);
			Debug.Log (GetType ().Name + " ID: " + Id);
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
