using System.Collections.Generic;
using System.Linq;
using BLE;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // J11: a block program built in the editor and run on the robot from GUI_Crea.StartScheme.
    public class RunProgramTests : EngineTest
    {
        // The robot the last scan found, connected through ManagerDeviceBLE.Connect as the BLE popup's row does.
        internal static Device.Robot Connect()
        {
            // One Run lets the scan fill inRange; the second completes the connection before the
            // readiness check.
            Run(0.1f);
            ManagerDeviceBLE.singleton().Connect(Device.Robot.inRange[0].address);
            Run(0.1f);
            Assert.True(RobotControllerBLE.isConnectionReady());
            return Device.Robot.inRange[0];
        }

        internal static Device.Robot EditorWithRobot()
        {
            Scenes.Editor(RobotType.DRAWER);
            return Connect();
        }

        internal static Block Place(string tab, string entry, int x, int y, string answer)
        {
            Block b = Scenes.Drop(Scenes.Palette(tab, entry), Scenes.Cell(x, y));
            // Blocks with no choice to make (end, procedures) pass null.
            if (answer != null) Scenes.Choose(answer);
            return b;
        }

        // A condition block on a timer of 1 s, typed into its seconds field (the field's end of edit).
        internal static void Timer(int x, int y)
        {
            // WriteInput ends the field's edit, which sets the timer to 1 s.
            Place("yellow", "condition", x, y, "controller_timer").GetComponent<GBConditionBlock>().WriteInput("1");
        }

        internal static void Link(GameObject from, Block to)
        {
            // The order matters: the first click picks the exit, the second the target's first
            // slot.
            from.GetComponent<LinkSlot>().ClickCallback(null);
            to.GetComponentInChildren<LinkSlot>().ClickCallback(null);
        }

        // Frames for the given time; what reached the robot by frame: "<frame>:M<motor packet>" or "<frame>:L<LED byte>".
        internal static List<string> Watch(Device.Robot robot, float seconds)
        {
            var got = new List<string>();
            byte[] m = robot.motorsOut;
            int l = robot.leds.Count;
            // The 1e-4 margin keeps float rounding from adding a frame: 1.5 s gives exactly 1.5 /
            // DT frames.
            for (int f = 0; f * DT < seconds - 1e-4f; f++) {
                Host.Frame(DT);
                // Compared by reference, so each new packet array counts, even when its bytes
                // repeat.
                if (robot.motorsOut != m) got.Add(f + ":M" + string.Join(",", m = robot.motorsOut));
                // LED bytes sent before the watch started are skipped.
                for (; l < robot.leds.Count; l++) got.Add(f + ":L" + robot.leds[l]);
            }
            return got;
        }

        [Fact]
        public void MoveTimerLedEndReachesTheRobotInOrder()
        {
            Device.Robot robot = EditorWithRobot();
            Place("green", "ActionoMove", 1, 3, "move_up");
            Timer(2, 3);
            Place("pink", "led", 3, 3, "led_fix");
            Place("yellow", "end", 4, 3, null);
            GUI_Crea.s_current.StartScheme();
            List<string> got = Watch(robot, 1.5f);
            var expected = new List<string>();
            // The move is resent every 6 frames from frame 2 through 56; the stop comes at 62, 60
            // frames after the move, when the 1 s timer ends.
            for (int f = 2; f <= 56; f += 6) expected.Add(f + ":M1,255,250,1,255,250");
            expected.AddRange(new[] { "62:M0,0,8,0,0,8", "62:L3", "62:L0" });
            Assert.Equal(expected, got.Take(expected.Count));
            // After the end, only LED off or stop packets may arrive.
            Assert.All(got.Skip(expected.Count), s => Assert.Matches(":(L0|M0,0,\\d+,0,0,\\d+)$", s));
            Assert.False(LogicBlockManager.isPlaying);
            Assert.True(GUI_Crea.s_current.play.gameObject.activeSelf);
        }

        [Fact]
        public void ADiverterOnTheTouchTakesYesOrNo()
        {
            Device.Robot robot = EditorWithRobot();
            Place("green", "ActionoMove", 1, 3, "move_up");
            Timer(2, 3);
            GameObject[] exits = Place("yellow", "diverter", 3, 3, "controllerdiv_pression").GetComponent<GBDiverterBlock>()._exits;
            Link(exits[0], Place("pink", "led", 5, 1, "led_fix"));
            const string turnRight = "M2,255,250,1,255,250";
            // the no exit unlinked: yes still runs, no ends the program
            robot.button = 1;
            GUI_Crea.s_current.StartScheme();
            string yes = string.Join(" ", Watch(robot, 1.2f));
            GUI_Crea.s_current.StopScheme();
            robot.button = 0;
            GUI_Crea.s_current.StartScheme();
            string end = string.Join(" ", Watch(robot, 1.2f));
            Assert.True(yes.Contains(":L3"), yes);
            Assert.True(!end.Contains(":L3") && !LogicBlockManager.isPlaying, end);

            // With no linked, the released button now drives the turn and never reaches the LED.
            Link(exits[1], Place("green", "ActionoTurn", 5, 5, "turn_right"));
            GUI_Crea.s_current.StartScheme();
            string no = string.Join(" ", Watch(robot, 1.2f));
            Assert.True(no.Contains(turnRight) && !no.Contains(":L3"), no);
        }
    }
}
