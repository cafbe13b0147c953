/*
 * Wraps a child condition block: evaluating this block evaluates the condition. When the condition
 * reports success through its callback, this block passes its own next block to its listener.
 * Lifecycle calls go to the base first and then to the condition.
 */
using UnityEngine;

namespace Game {
  public class ConditionLogic : LogicBlock {

		[SerializeField]
		private LogicBlock condition;

		public override void Evaluate () {
			
			condition.Evaluate ();
		}
		
		/// <summary>
		/// Ignores the block the condition passes in and hands on this block's own next instead.
		/// </summary>
		private void OnValidCondition(LogicBlock n) {
			onValidEvaluation.Invoke (next);
		}

		public override void OnExitBlock() {
			base.OnExitBlock ();
			condition.OnExitBlock ();
		}

		public override void StartSimulation() {
			base.StartSimulation ();
			condition.StartSimulation ();
		}

		public override void StopSimulation() {
			base.StopSimulation ();
			condition.StopSimulation ();
		}

		public override void CreateLogicFromBlock(Block block) {
			base.CreateLogicFromBlock (block);
			Setup (LogicBlockInChildren()[0]);
		}

		public override void Setup(params object[] vars) {
			condition = vars [0] as LogicBlock;
			if (condition == null) {
				return;
			}
			condition.onValidEvaluation = OnValidCondition;
		}

		public override object[] GetParamsForSerialize() {
			object[] pbg = { condition };
			return pbg;
		}

		public override void ReadParameters(params object[] parameters) {
			Setup (parameters [1]);
		}
	}

}
