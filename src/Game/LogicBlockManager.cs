/*
 * Runs a block program one active block at a time. A static instance, set in Awake and left
 * disabled until StartScheme, evaluates the active block each frame and then runs any PostEvaluate
 * requests queued during that frame. When a block reports its successor through the callback that
 * Setup installed, the old block exits and highlighting moves to the new one. A null successor
 * ends the scheme and raises the finished event.
 */
using UnityEngine;
using System.Collections.Generic;
using Game;

namespace Game {

	public class LogicBlockManager : MonoBehaviour {

    public delegate void OnSchemeFinishedEventDelegate();

    public static OnSchemeFinishedEventDelegate onSchemeFinishedEventDelegate;
    static LogicBlockManager manager;

		LogicBlock first;

		LogicBlock active;

		List<LogicBlock> blocks;

		List<LogicBlock> postEvaluate = new List<LogicBlock>();

		void Awake() {
			manager = this;
			enabled = false;
		}

		void SwitchOnBlock(bool on = true) {
			LogicBlock current = active;
			if (current == null) return;
			// Besides the active block and its brothers, the following block is highlighted too,
			// except when the active block is a ProcedureLogicManager.
			if (!current.GetType ().Equals(typeof(ProcedureLogicManager)) && current.nextBlock != null) {
				current.nextBlock.SwitchOnBlock (on);	
			}

			do {
				current.SwitchOnBlock (on);
				current = current.brotherBlock;
			} while (current != null);
		}

        void ValidEvaluation(LogicBlock next) {
        active.OnExitBlock ();
            SwitchOnBlock(false);
            active = next;
            SwitchOnBlock();
            if (active == null) {

            if (onSchemeFinishedEventDelegate != null)
            {
                onSchemeFinishedEventDelegate();
            }

                StopScheme ();
			}
		}

		public static void AddToPostEvaluate(LogicBlock lb) {
			manager.postEvaluate.Add (lb);
		}

		void Update() {
			if (active != null) {
				active.Evaluate ();
				// Queued blocks run only after the whole evaluation pass, and the queue is then
				// emptied, so each request fires once.
				foreach (LogicBlock l in postEvaluate) {
					l.PostEvaluate();
				}
				postEvaluate.Clear ();
			}
		}

		public static void Setup(List<LogicBlock> scheme, LogicBlock first) {
			manager.blocks = scheme;
			foreach(LogicBlock l in manager.blocks) {
				Block me = l.GetComponent<Block> ();
				// A next that points at a non-main green block is redirected to the main block of
				// that stack, so the stack is entered through its head.
				if(me != null && l.nextBlock != null) {
					BloccoVerde bv = l.nextBlock.GetComponent<BloccoVerde> ();
					if (bv != null && !bv.isMain) {
						Block main = bv.GetMain () as Block;
						if (main != null) {
							l.nextBlock = main.GetComponent<LogicBlock> ();
						}
					}
				}
				// This replaces any callback set earlier on the listed blocks.
				l.onValidEvaluation = manager.ValidEvaluation;
			}
			manager.first = first;
		}

		public static void StartScheme(LogicBlock first = null) {
			if (manager.blocks == null)
				return;
			if(first != null)
				manager.first = first; //else -> the first has been given in Setup()
			
			RobotControllerBLE.StartScheme ();
			manager.active = manager.first;
			manager.enabled = true;
			foreach(LogicBlock l in manager.blocks) {
				if (l != null) {
					l.StartSimulation ();
				}
			}
			manager.postEvaluate.Clear ();
		}

		public static bool isPlaying { get { return manager != null && manager.active != null; } }

	  public static void StopScheme() {

			// Highlights are cleared even when no scheme is running, before the early return.
			manager.SwitchOnBlock (false);

			if (manager.blocks == null || !manager.enabled)
				return;
			
			foreach (LogicBlock l in manager.blocks) {
				l.StopSimulation();
			}
		  manager.enabled = false;
			manager.postEvaluate.Clear ();

			manager.active = null;

        StopAudio();
		}

    public static void StopAudio() {
      RobotControllerBLE.StopSound();
		}

    
  }

}
