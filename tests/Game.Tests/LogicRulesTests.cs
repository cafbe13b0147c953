using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static Game.Tests.RunProgramTests;

namespace Game.Tests
{
    // The rules J11 and J12 rest on: the .lgc line of each logic, and the motor heartbeat of RobotControllerBLE.
    public class LogicRulesTests : EngineTest
    {
        // A loaded logic's line rebuilt from what it read: settings (a diverter's condition, then its exits' ids), next, brother.
        static string Line(LogicBlock l)
        {
            // A null settings array counts as empty. A LogicBlock first setting (a diverter's
            // condition) is written whole; later ones (its exits) only by id.
            var p = (l.GetParamsForSerialize() ?? new object[0]).Select((v, i) => v is LogicBlock b ? (i == 0 ? b.StringToSerialize() : "" + b.Id) : v);
            // A missing next or brother is written as -1. For example, "1#Game.MoveLogic#1#3#2" is
            // id 1 with one setting, next 3 (the timer) and brother 2 (the turn below it).
            return l.Id + "#" + l.GetType() + "#" + string.Join("#", p) + "#" + (l.nextBlock ? l.nextBlock.Id : -1) + "#" + (l.brotherBlock ? l.brotherBlock.Id : -1);
        }

        [Fact]
        public void EachLogicWritesItsLgcLineAndReadsItBack()
        {
            Scenes.Editor(RobotType.DRAWER);
            Place("green", "ActionoMove", 1, 3, "move_up");
            Place("green", "ActionoTurn", 1, 4, "turn_left");
            Timer(2, 3);
            GameObject[] exits = Place("yellow", "diverter", 3, 3, "controllerdiv_pression").GetComponent<GBDiverterBlock>()._exits;
            Link(exits[0], Place("green", "ActionoMotorLine", 5, 1, "rotation_left"));
            Link(exits[1], Place("pink", "led", 5, 5, "led_flash"));
            Place("pink", "sound1", 5, 6, "playsound_loop");
            Place("yellow", "condition", 6, 1, "controller_ir1");
            Place("yellow", "condition", 6, 5, "controller_ir2");
            Block pause = Place("green", "ActionoMove", 7, 1, "move_stop"); // no palette entry carries PauseLogic: a green block given one
            // DestroyImmediate, because Destroy waits for the frame's end and the MoveLogic would
            // still be serialized below.
            Object.DestroyImmediate(pause.GetComponent<MoveLogic>());
            pause.gameObject.AddComponent<PauseLogic>();
            Place("yellow", "condition", 8, 1, "controller_pression");
            string dir = Path.Combine(persistent, "lgc");
            SchemeSerializer.SerializeProcedureLogic(dir, 1);
            string[] lines = File.ReadAllLines(Path.Combine(dir, "logic", "P1.lgc"));
            // Id 0 is the start's LinkLogic. The diverter's line carries its condition as
            // "Game.TouchLogic#True", then its exits 5 and 6.
            Assert.Equal(new[] { "0#Game.LinkLogic##1#-1", "1#Game.MoveLogic#1#3#2", "2#Game.TurnLogic#-1#-1#-1", "3#Game.TimerLogic#1#4#-1",
                "4#Game.DiverterLogic#Game.TouchLogic#True#5#6#-1#-1", "5#Game.MotorLogic#0#-1#8#-1", "6#Game.LedLogic#1#9#7",
                "7#Game.SoundLogic#1#True#-1#-1", "8#Game.IRLogicShortRange#True#10#-1", "9#Game.IRLogicLongRange#True#-1#-1",
                "10#Game.PauseLogic##11#-1", "11#Game.TouchLogic#True#-1#-1" }, lines);

            // Read back onto a fresh manager, so nothing of the editor's logics is reused.
            var plm = new GameObject("procedure").AddComponent<ProcedureLogicManager>();
            SchemeSerializer.DeserializeProcedureLogic(1, plm, dir);
            Host.Frame(DT);
            // Ids run densely from 0, so each line's index is its logic's id.
            Assert.Equal(lines, lines.Select((_, id) => Line(plm.GetLogicBlockById(id))));
        }

        [Fact]
        public void MotorCommandsAreResentEveryTenthOfASecondUntilTheirTimeIsOut()
        {
            Scenes.MainMenu();
            Device.Robot robot = Connect();
            RobotControllerBLE.BlockMotorCommand(0, 1f, false, 0.35f);
            RobotControllerBLE.BlockMotorCommand(1, -0.5f, true, 0.35f);
            // The command is resent every 6 frames, and its time field counts down from 35 (the
            // 0.35 s given) to 4. At frame 21 the time is out and a stop follows, itself repeated
            // every 6 frames.
            Assert.Equal(new[] { "0:M1,255,35,2,127,35", "6:M1,255,24,2,127,24", "12:M1,255,14,2,127,14", "18:M1,255,4,2,127,4",
                "21:M0,0,0,0,0,0", "27:M0,0,0,0,0,0", "33:M0,0,0,0,0,0" }, Watch(robot, 0.6f));
            // Without a time, the first packet differs from the resends.
            RobotControllerBLE.BlockMotorCommand(0, 1f);
            RobotControllerBLE.BlockMotorCommand(1, 0f);
            List<string> got = Watch(robot, 0.4f);
            Assert.Equal("0:M1,255,8,0,0,8", got[0]);
            // Only the first packet and the last three are pinned, so the count in between is not.
            Assert.Equal(new[] { "6:M1,255,250,0,0,250", "12:M1,255,250,0,0,250", "18:M1,255,250,0,0,250" }, got.Skip(got.Count - 3));
        }
    }
}
