using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Game.Tests.RunProgramTests;

namespace Game.Tests
{
    // J12: a procedure built in its editor (GUI_Crea.EditProcedure), saved on leaving, then run from the main program.
    public class ProcedureTests : EngineTest
    {
        [Fact]
        public void ASavedProcedureRunsItsOwnBlocksFromTheMainProgram()
        {
            Device.Robot robot = EditorWithRobot();
            GameObject cyan = GUI_TabManager.s_current.getSingleTabById("cyan")._cnt;
            // P1 stays hidden in the cyan tab until the procedure is saved.
            Assert.False(cyan.transform.Find("P1").gameObject.activeSelf);
            GUI_Crea.s_current.EditProcedure(1);
            Run(1f);
            Assert.Equal("EditProcedure", SceneManager.GetActiveScene().name);
            // The procedure editor starts with its own start block at (0,3), so its blocks go from
            // column 1.
            Assert.IsType<BloccoStart>(BlockGrid.instance.GetBlock(0, 3));
            Place("green", "ActionoTurn", 1, 3, "turn_right");
            Timer(2, 3);
            GUI_Crea.s_current.ReturMainMenu();
            Host.Frame(DT);
            SimplePopup sp = SystemPopup.s_current.sp;
            sp.ClosePopup((int)RESPONSE_POPUP.YES);
            Host.Frame(DT);
            // Leaving asks to save; after YES the frames bring back CreateFlowBlock.
            Run(0.2f);
            string dir = Path.Combine(persistent, "current_" + GUI_Crea.ROBOT);
            Assert.True(File.Exists(Path.Combine(dir, "P1.prc")) && File.Exists(Path.Combine(dir, "logic", "P1.lgc")));
            Assert.Equal("CreateFlowBlock", SceneManager.GetActiveScene().name);
            // The tab is fetched again because the editor scene was loaded anew.
            cyan = GUI_TabManager.s_current.getSingleTabById("cyan")._cnt;
            Assert.True(cyan.transform.Find("P1").gameObject.activeSelf);

            Place("cyan", "P1", 1, 3, null);
            Place("pink", "led", 2, 3, "led_fix");
            Place("yellow", "end", 3, 3, null);
            GUI_Crea.s_current.StartScheme();
            List<string> got = Watch(robot, 1.5f);
            var expected = new List<string>();
            // The procedure's turn is resent every 6 frames while its 1 s timer runs.
            for (int f = 3; f <= 57; f += 6) expected.Add(f + ":M2,255,250,1,255,250");
            // At frame 63 the stop, the LED and the end's LED off all arrive in one frame.
            expected.AddRange(new[] { "63:M0,0,8,0,0,8", "63:L3", "63:L0" });
            Assert.Equal(expected, got.Take(expected.Count));
            Assert.False(LogicBlockManager.isPlaying);
        }
    }
}
