/*
 * Base class for program blocks. Each block has a next block, reached by reporting it through
 * onValidEvaluation, and a brother chain of stacked blocks that are evaluated, started and exited
 * alongside it. CreateLogicFromBlock turns graphic blocks into this structure, and ReadParameters,
 * which subclasses extend, reads saved values back.
 */
using UnityEngine;
using System.Collections.Generic;
using Shapes2D;

namespace Game {

	public class LogicBlock : MonoBehaviour {

		[SerializeField]
		protected LogicBlock next;
		[SerializeField]
		protected LogicBlock brother;

		protected int serializationId;

		public int Id {
			get { return serializationId; }
			set { serializationId = value; }
		}

		public delegate void OnValidEvaluation(LogicBlock n);

		public OnValidEvaluation onValidEvaluation;

		protected object[] parameters;

		public bool IsActive () { 
			return false;
		}

		public bool IsSelected () {
			return false;
		}

		public bool IsRunning () {
			return false;
		}

		public virtual void PostEvaluate() {
		}

		public virtual void Evaluate() {
			if (brother != null) {
				brother.Evaluate ();
			}
		}

		public virtual void CreateLogicFromBlock(Block block) {
			Block[] blocks = block.GetNext ();
			if (blocks.Length > 0) {
				Block b = blocks [0];
				if (b != null) {
					next = blocks [0].GetComponent<LogicBlock> ();
				}
			}
			// For a main green block, its stack becomes the brother chain. A next found on any
			// stacked block is moved onto this block, with the last one found winning, so only the
			// head leads onward.
			BloccoVerde bv = block as BloccoVerde;
			if (bv != null && bv.isMain) {
				IStackable s = bv.GetNextStackable ();
				LogicBlock parent = this;
				while (s != null) {
					parent.brother = (s as Block).GetComponent<LogicBlock>();
					parent = parent.brother;
					s.AssignMain (bv);
					if (parent != this && parent.next != null) {
						next = parent.next;
						parent.next = null;
					}
					s = s.GetNextStackable ();
				}
			}
		}

		/// <summary>
		/// Only direct children are checked, in transform order; subclasses take element 0 as their
		/// condition.
		/// </summary>
		public LogicBlock[] LogicBlockInChildren() {
			List<LogicBlock> logicBlocks = new List<LogicBlock>();
			foreach (Transform t in transform) {
				LogicBlock l = (t.GetComponent<LogicBlock> ());
				if (l != null) {
					logicBlocks.Add (l);
				}
			}
			return logicBlocks.ToArray();
		}
		public virtual void Setup(params object[] vars) {

		}

		public virtual object[] GetParamsForGraphicBlock() {
			return null;
		}

		public virtual object[] GetParamsForSerialize() {
			return null;
		}

		public LogicBlock nextBlock { 
			get { return next; }
			set { next = value; }
		}

		public LogicBlock brotherBlock { 
			get { return brother; }
			set { brother = value; }
		}

		public virtual void OnExitBlock() {
			if (brother!=null)
				brother.OnExitBlock ();
		}
		public override string ToString() {
			return GetType ().ToString();
		}

		public void SwitchOnBlock(bool on = true) {
			Block b = transform.GetComponent<Block>();
			if (b != null) {
				if(on)
					b.Activate();
				else
					b.Deactivate();
			}
		}

		public virtual void ReadParameters(params object[] p) {
			object[] pg = p [0] as object[];
			// The stored values get one extra slot. For example, with four stored values,
			// parameters has five entries and index 4 holds the manager, which subclasses read as
			// the last element.
			parameters = new object[pg.Length+1];
			int i;
			for (i = 0; i < pg.Length; i++) {
				parameters [i] = pg [i];
			}
			parameters [i] = p [1]; //procedure logic manager
			// Index 0 of the stored values is read as the block's id and must parse as an integer.
			Id = int.Parse( parameters [0].ToString ());
		}

		public virtual void StartSimulation() {
			if (brother != null) {
				brother.StartSimulation ();
			}
		}

		public virtual void StopSimulation() {
			// Stopping reuses the exit path, which by default also exits the brother chain.
			OnExitBlock ();
		}

		public virtual string StringToSerialize() {
			return ToString();
		}
	}
}
