/*
 * Drives the robot's motors for one program step at a stored intensity, and stops them when the
 * step ends. Evaluate sends a motor command only on its first call after a reset, guarded by
 * activated, and then passes evaluation on to the next block. OnExitBlock and StopSimulation clear
 * the guard and zero the motors. If a TurnLogic lies along the brother chain, MotorsTurn merges
 * the move and the turn into one command. ReadParameters sets the intensity at once, but resolves
 * the next and brother ids only at the end of the frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Game
{
    public class MoveLogic : LogicBlock
    {

        [SerializeField]
        private float intensity = 0f;

        bool activated = false;

        private bool monoMotor = false;

        public override void Evaluate()
        {
            if (!activated)
            {
                float i = intensity;

                //if analyzer (differential drive: sx becomes dx and viceversa
                if (PlayerRobot.selected_robot == RobotType.ANALYZER)
                    i *= -1;


                Debug.Log("MONO MOTOR: " + monoMotor);

                //warship specific (move using motor 0)
                if (monoMotor)
                {
                    
                    RobotControllerBLE.BlockMotorCommand(0, intensity, true);
                    activated = true;
                }
                else
                {
                    //Find any turn just after this move
                    CheckMoveTurn();
                                
                    //if there isn't any turn just next to this move
                    if (!activated)
                        Motors(i);

                    //checkmove turn sets it to true
                    activated = true;
                }

            }
            base.Evaluate();
            if (next) next.Evaluate();
        }

        //This block as ended it's evaluation, notify the next one
        public override void OnExitBlock()
        {
            base.OnExitBlock();

            if (next) next.OnExitBlock();

            activated = false;

            //player for warship
            if (monoMotor)
            {                
                RobotControllerBLE.BlockMotorCommand(0, 0);
                return;
            }
            
            Motors(0);
        }

        public override void StopSimulation()
        {
            activated = false;

            if(monoMotor)
            {
                RobotControllerBLE.BlockMotorCommand(0, 0);
                return;
            }

            Motors(0);
        }

        public override void Setup(object[] vars)
        {
            // vars[0] is parsed through its string form, so it may be a boxed float or a text
            // field from a .lgc line; non-numeric text makes float.Parse throw.
            intensity = float.Parse(vars[0].ToString());
            monoMotor = PlayerRobot.selected_robot_decription._arm_motors;
        }

        public override object[] GetParamsForGraphicBlock()
        {
            object[] p = { this.intensity };
            return p;
        }

        public override object[] GetParamsForSerialize()
        {
            return GetParamsForGraphicBlock();
        }

        public override string StringToSerialize()
        {
            return this.intensity + "";
        }

        public void JustActivated()
        {
            activated = true;
        }

        private void CheckMoveTurn()
        {
            // Starts at brother, follows each brotherBlock and stops at the first TurnLogic. With
            // none in the chain nothing is sent here, and Evaluate drives both motors straight.
            LogicBlock b = brother;

            TurnLogic t = null;
            while (b != null)
            {
                t = b as TurnLogic;
                if (t != null)
                    break;

                b = b.brotherBlock;
            }

            if (t != null)
                MotorsTurn(this, t);
        }

        public static void MotorsTurn(MoveLogic ml, TurnLogic tl)
        {
            // The move is marked activated before the zero check, so a zero intensity sends no
            // command at all and leaves the turn block unmarked.
            ml.JustActivated();

            if (ml.intensity == 0)
                return;

            float i = ml.intensity;

            //if analyzer, inverted as in Evaluate
            if (PlayerRobot.selected_robot == RobotType.ANALYZER)
                i *= -1;

            // Both motors first get the move value, and then only the motor on the turn side (1
            // for right, 0 for left) is overwritten. For i > 0, right sets motor 1 to +TURN_VALUE
            // and left sets motor 0 to -TURN_VALUE; for i < 0 the signs swap.
            Motors(i, false);

            if (i > 0)
                RobotControllerBLE.BlockMotorCommand(tl.isRight ? 1 : 0, tl.isRight ? RobotControllerBLE.TURN_VALUE : -RobotControllerBLE.TURN_VALUE);
            else
                RobotControllerBLE.BlockMotorCommand(tl.isRight ? 1 : 0, tl.isRight ? -RobotControllerBLE.TURN_VALUE : RobotControllerBLE.TURN_VALUE);
            tl.JustActivated();
        }

        public static void Motors(float intensity, bool updateCommand = true)
        {

            // Motor 0 is always sent with false, and only the motor 1 call carries updateCommand,
            // so MotorsTurn can pass false and end with its own turn command.
            RobotControllerBLE.BlockMotorCommand(0, intensity, false);
            RobotControllerBLE.BlockMotorCommand(1, intensity, updateCommand);

        }

        public override void ReadParameters(object[] p)
        {
            base.ReadParameters(p);
            Debug.Log(this.GetType().Name + " ID: " + Id);

            // parameters[2] is the intensity field of a .lgc line laid out as
            // id#type#intensity#next#brother.
            Setup(new object[1] { parameters[2] });
            StartCoroutine(FinalizeSetup());
        }

        IEnumerator FinalizeSetup()
        {
            // Waiting until the end of the frame lets BeginReadParameters add every block of the
            // file first, so ids of later lines can be found.
            yield return new WaitForEndOfFrame();

            // The manager is the last entry of parameters; -1 or any unknown id leaves next or
            // brother null.
            ProcedureLogicManager plm = parameters[parameters.Length - 1] as ProcedureLogicManager;

            int nextId = int.Parse(parameters[3].ToString());
            int brotherId = int.Parse(parameters[4].ToString());

            next = plm.GetLogicBlockById(nextId);
            brother = plm.GetLogicBlockById(brotherId);

            if (next != null)
                Debug.Log(this.GetType().Name + " ID: " + Id + " NEXT ID: " + next.Id);

            if (brother != null)
                Debug.Log(this.GetType().Name + " ID: " + Id + " BROTHER ID: " + brother.Id);
        }
    }
}
