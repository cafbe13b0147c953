/*
 * Branches between two following blocks using a child condition. Each Evaluate runs the condition
 * synchronously, and the valid flag is set only if the condition fires its callback during that
 * run. If the flag is set, the yes block goes to the listener; otherwise the no block does. The
 * flag is then cleared, so every evaluation decides afresh. When the block is loaded from saved
 * values, the condition is built from its type name and the branch ids are resolved after the
 * frame ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Game {

  public class DiverterLogic : LogicBlock {

    /**
    * 
    * 
    * 
                /--0--\
    Logic  -> Condition
                \--1--/
    * 
    */
    private LogicBlock condition;
		private LogicBlock yes;
		private LogicBlock no;

    private bool valid;
    
    public override void Evaluate () {

      // This call must come before the check below, because OnValidCondition can only set valid
      // from inside it.
      condition.Evaluate ();
			if(valid) {
				onValidEvaluation.Invoke (yes);
			} else {
				onValidEvaluation.Invoke (no);
			
			}
      // Cleared so that a success in one frame does not carry over into the next.
      valid = false;
		}

    private void OnValidCondition(LogicBlock next) {
			valid = true;
    }

    public override void OnExitBlock() {
      condition.OnExitBlock();
    }

    public override void StartSimulation() {
      condition.StartSimulation();
    }

    public override void StopSimulation() {
      condition.StopSimulation();
    }

		public override void CreateLogicFromBlock(Block block) {
			Block[] blocks = block.GetNext ();
			LogicBlock[] l = new LogicBlock [blocks.Length+1];
      l[0] = LogicBlockInChildren()[0]; // Condition
			for(int i = 0; i < blocks.Length; i++) {
        // Output order is yes first, then no; an unlinked exit stays null, which ends the program.
        l[i+1] = blocks[i] == null ? null : blocks[i].GetComponent<LogicBlock>(); // Yes-No (Da 1 a N)
      }
			Setup (l);
		}

		public override void Setup(params object[] vars) {
      condition = vars[0] as LogicBlock;
			Debug.Log ("VARS: " + vars[0]);
			if (condition == null) {
				return;
			}
			Debug.Log ("CONDITION: " + condition);
			condition.onValidEvaluation = OnValidCondition;

			if(vars.Length > 1) {
        yes = vars[1] as LogicBlock;
				no = vars[2] as LogicBlock;
			}
		}
    public override object[] GetParamsForSerialize() {
      object[] pbg = { condition, yes, no };
      return pbg;
    }
		public override string StringToSerialize() {
			return condition.StringToSerialize() + "#" + yes.StringToSerialize() + "#" + no.StringToSerialize();
		}
		public override void ReadParameters(params object[] p) {
			base.ReadParameters (p);
			Debug.Log (GetType ().Name + " ID: " + Id);

			// Saved layout: index 2 holds the condition's type name, 3 its setup value, 4 and 5
			// the yes and no ids, and the last slot the ProcedureLogicManager.
			LogicBlock lb = System.Activator.CreateInstance (System.Type.GetType (parameters [2].ToString ())) as LogicBlock;
			lb.onValidEvaluation = OnValidCondition;
			this.condition = lb;
			condition.Setup (parameters [3]);

			StartCoroutine (this.FinalizeSetup ());
		}

		IEnumerator FinalizeSetup() {
			// Branch ids are looked up only after the current frame ends, not while the parameters
			// are being read.
			yield return new WaitForEndOfFrame ();
			ProcedureLogicManager plm = parameters [parameters.Length-1] as ProcedureLogicManager;
			yes = plm.GetLogicBlockById (int.Parse (parameters [4].ToString ()));
			no = plm.GetLogicBlockById (int.Parse (parameters [5].ToString ())); 
			if (yes != null) {
				Debug.Log (GetType ().Name + " YES ID: " + yes.Id);
			}
			if (no != null) {
				Debug.Log (GetType ().Name + " NO ID: " + no.Id);
			}
		}
	}

}
