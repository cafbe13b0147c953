/*
 * Passes control straight on: each Evaluate reports the linked next block to the listener. Loading
 * restores only that next block, read from index 3 of the saved values once the frame ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Game {

    public class LinkLogic : LogicBlock {
     
        public override void Evaluate () {
			onValidEvaluation.Invoke (next);
        }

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
