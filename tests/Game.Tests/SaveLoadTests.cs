using System.Collections.Generic;
using System.IO;
using System.Linq;
using BLE;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // J13 from the header's save and load buttons (GUI_Main_Base.Save_Build / Load_Build → LoadPopup): a program saved under
    // a name, the grid reset, the program loaded back and run, then deleted from its row.
    public class SaveLoadTests : EngineTest
    {
        // Each block with its cell and parameters, each link by its two blocks.
        internal static string[] Program()
        {
            return BlockGrid.instance.blockList.Select(b => b.prefabName + b.GetCurrentPosition() + string.Join(",", b.GetComponent<GraphicBlock>()?.GetParamsGraphicBlock() ?? new object[0]))
                .Concat(LinkManager.activeLinks.Select(l => l.Key.parentBlock.GetCurrentPosition() + ">" + l.Value.parentBlock.GetCurrentPosition())).OrderBy(s => s).ToArray();
        }

        // Play, then the motor packets the robot receives until the program has ended.
        static List<string> Packets(Device.Robot robot)
        {
            var p = new List<string>();
            byte[] m = robot.motorsOut;
            GUI_Crea.s_current.StartScheme();
            // A fixed 200 frames; the program must have ended within them.
            for (int i = 0; i < 200; i++) {
                Host.Frame(DT);
                if (robot.motorsOut != m) p.Add(string.Join(",", m = robot.motorsOut));
            }
            Assert.False(LogicBlockManager.isPlaying);
            return p;
        }

        // The popup the queue shows next answered (its close animation's event played); its body.
        internal static string Answer(RESPONSE_POPUP rp)
        {
            // One frame for the queue to show the popup. The body is read before closing, and two
            // frames let the close animation's event play.
            Host.Frame(DT);
            SimplePopup sp = SystemPopup.s_current.sp;
            string body = sp._txt_body.text;
            sp.ClosePopup((int)rp);
            Host.Frame(DT);
            Host.Frame(DT);
            return body;
        }

        [Fact]
        public void AProgramIsSavedLoadedBackAndDeleted()
        {
            Scenes.Editor(RobotType.ELEVATOR);
            Run(0.1f);
            // Connected directly, without Connect's readiness check.
            ManagerDeviceBLE.singleton().Connect(Device.Robot.inRange[0].address);
            Run(0.1f);
            Device.Robot robot = Device.Robot.inRange[0];
            Scenes.Drop(Scenes.Palette("green", "ActionoMove"), Scenes.Cell(1, 3));
            Scenes.Choose("move_up");
            Block cond = Scenes.Drop(Scenes.Palette("yellow", "condition"), Scenes.Cell(2, 3));
            Scenes.Choose("controller_timer");
            cond.GetComponent<GBConditionBlock>().WriteInput("1");
            Block motor = Scenes.Drop(Scenes.Palette("green", "ActionoMotorLine"), Scenes.Cell(5, 5));
            Scenes.Choose("rotation_left");
            Block end = Scenes.Drop(Scenes.Palette("yellow", "condition"), Scenes.Cell(6, 5));
            Scenes.Choose("controller_timer");
            end.GetComponent<GBConditionBlock>().WriteInput("0.5");
            cond.GetComponentsInChildren<LinkSlot>().Single(s => s.linkType == LinkType.OUT).ClickCallback(null);
            // From the timer's OUT slot to the motor's IN slot; the motor at (5,5) is reached only
            // through this link.
            motor.GetComponentsInChildren<LinkSlot>().Single(s => s.linkType == LinkType.IN).ClickCallback(null);
            string[] program = Program();
            List<string> packets = Packets(robot);
            Assert.Contains("1,255,250,0,0,250", packets);
            Assert.Contains("2,255,250,0,0,250", packets);

            GUI_Main_Base.s_current.Save_Build();
            LoadPopup lp = SystemPopup.s_current.lp;
            Assert.True(lp.gameObject.activeSelf && lp._btn_save.activeSelf && lp._if_name_file.enabled);
            // A dotted name keeps its dot: ".lab" is appended, and the folder takes the name as
            // typed.
            lp._if_name_file.text = "walk.v2";
            lp.CallSaveGame();
            Answer(RESPONSE_POPUP.OK);
            Assert.Equal("walk.v2.lab", lp._cnt.GetComponentInChildren<SaveLine>()._text_name.text);
            Assert.True(File.Exists(persistent + "/programs_section/walk.v2/walk.v2.lab"));
            lp.SimpleClose();
            Host.Frame(DT);

            GUI_Crea.s_current.ResetGrid();
            // ResetGrid asks first; after YES one block, the start, remains.
            Answer(RESPONSE_POPUP.YES);
            Assert.Single(BlockGrid.instance.blockList);

            GUI_Main_Base.s_current.Load_Build();
            // In load mode the name field is read-only.
            Assert.True(lp._btn_load.activeSelf && !lp._if_name_file.enabled);
            lp._cnt.GetComponentInChildren<SaveLine>().SelectFile();
            // Selecting the row fills in the name without ".lab".
            Assert.Equal("walk.v2", lp._if_name_file.text);
            lp.CallLoadGame();
            Run(0.2f);
            Assert.Equal(program, Program());
            // The loaded program sends the same packets as before the save.
            Assert.Equal(packets, Packets(robot));

            GUI_Main_Base.s_current.Load_Build();
            lp._cnt.GetComponentInChildren<SaveLine>().CancelFile();
            // CancelFile asks first; YES removes the program's folder and its row.
            Answer(RESPONSE_POPUP.YES);
            Assert.False(Directory.Exists(persistent + "/programs_section/walk.v2"));
            Assert.Null(lp._cnt.GetComponentInChildren<SaveLine>());
        }
    }
}
