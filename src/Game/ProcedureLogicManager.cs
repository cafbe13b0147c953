/*
 * Runs a procedure as a sub-program of LogicBlocks read from a '#'-separated text stream. Evaluate
 * forwards to the active block. Each loaded block reports completion through ValidEvaluation,
 * which exits that block and moves to the one it names; when that is null, the manager's own
 * onValidEvaluation fires with nextBlock. Start, stop and exit reset active to blocks[0] and reach
 * every block, so the list must not be empty at those calls.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;

namespace Game
{
    //It's used to execute a procedure
    //each block it's an individual logicblock
    public class ProcedureLogicManager : LogicBlock
    {

        //procedure identifier
        int idProcedure;
        //It's the beginning logic block
        LogicBlock active;
        //this procedure is being executed
        bool executing = false;

        //Logic parsed from the graphic logic
        [SerializeField]
        List<LogicBlock> blocks = new List<LogicBlock>();

        public override void Evaluate()
        {
            Debug.Log("PRC ACTIVE: " + active);
            active.Evaluate();
        }

        /// <summary>
        /// The finished block exits before active moves on, so it is shut down before the next one
        /// is evaluated.
        /// </summary>
        void ValidEvaluation(LogicBlock next)
        {
            Debug.Log("END " + active + " -> next: " + (next != null ? next.ToString() : "null"));
            active.OnExitBlock();
            active = next;

            if (active == null)
                onValidEvaluation(this.nextBlock);
        }

        public override void OnExitBlock()
        {
            base.OnExitBlock();

            executing = false;
            active = blocks[0];

            foreach (LogicBlock l in blocks)
                l.StopSimulation();
        }

        public override void StartSimulation()
        {
            executing = true;
            active = blocks[0];

            foreach (LogicBlock l in blocks)
                l.StartSimulation();
        }

        public override void StopSimulation()
        {
            executing = false;
            active = blocks[0];

            foreach (LogicBlock l in blocks)
                l.StopSimulation();
        }

        public void SetBlocks(List<LogicBlock> logics)
        {
            blocks = logics;
        }

        public override void Setup(object[] vars)
        {
            // The cast unboxes, so vars[0] must be a boxed int. SchemeSerializer adds one to this
            // id to pick the logic file: 0 loads P1.lgc.
            idProcedure = (int)vars[0];
        }

        //For cloning usage (OnBeginDrag), return an object containing all parameters to re-set it
        public override object[] GetParamsForGraphicBlock()
        {
            object[] param = { this.idProcedure};
            return param;
        }

        public override void ReadParameters(object[] parameters)
        {
            //Can't read a project here
        }

        public void BeginReadParameters(StreamReader stream)
        {
            // Destroy only takes effect at the end of the frame, so the old container lingers
            // briefly beside the new one, which receives all rebuilt blocks.
            Transform logicContainer = transform.Find("LogicContainer");
            if(logicContainer != null)
                Destroy(logicContainer.gameObject);

            GameObject lContainer = new GameObject();
            lContainer.name = "LogicContainer";
            lContainer.transform.parent = this.gameObject.transform;

            blocks.Clear();

            while (!stream.EndOfStream)
            {
                string line = stream.ReadLine();
                string[] readValues = line.Split('#');

                // Field 1 normally holds a full type name such as Game.MoveLogic, which
                // Type.GetType resolves; a line whose name does not resolve is skipped.
                string sType = readValues[1]; //GRAPHIC's BLOCK TYPE

                System.Type blockType = System.Type.GetType(sType);

                if (blockType != null) //object is added, else skip the line
                {                    
                    //ESSENTIALLY, INSTANTIATING 
                    LogicBlock addedLogic = lContainer.AddComponent(blockType) as LogicBlock;

                    blocks.Add(addedLogic);
                    // Each block gets its split fields plus this manager, which blocks such as
                    // MoveLogic use to resolve ids through GetLogicBlockById.
                    addedLogic.ReadParameters(new object[2] { readValues, this });

                    addedLogic.onValidEvaluation = ValidEvaluation;
                }
            }
        }

        public LogicBlock GetLogicBlockById(int blockId)
        {
            Debug.Log("BlockId: " + blockId);
            // Linear search returning the first match, or null for -1 and unknown ids.
            foreach(LogicBlock l in blocks)
            {
                if(l.Id == blockId)
                {
                    Debug.Log(l);
                    return l;
                }
            }

            return null;
        }


    }
}
