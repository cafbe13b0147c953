using System.IO;
using System.Linq;
using Xunit;

namespace Game.Tests
{
    // The rules J13 rests on: the name a program is saved under, and the working program kept between visits to the editor.
    public class SaveLoadRulesTests : EngineTest
    {
        [Fact]
        public void AnEmptyNameIsRefusedAndAnExistingNameAsksBeforeOverwriting()
        {
            Scenes.Editor(RobotType.ELEVATOR);
            GUI_Main_Base.s_current.Save_Build();
            LoadPopup lp = SystemPopup.s_current.lp;
            lp.CallSaveGame();
            Assert.Equal(Localization.getTranslation("$504$"), SaveLoadTests.Answer(RESPONSE_POPUP.OK));
            Assert.Empty(Directory.GetDirectories(persistent + "/programs_section"));

            lp._if_name_file.text = "walk";
            lp.CallSaveGame();
            SaveLoadTests.Answer(RESPONSE_POPUP.OK);
            string file = persistent + "/programs_section/walk/walk.lab";
            byte[] saved = File.ReadAllBytes(file);
            Scenes.Drop(Scenes.Palette("green", "ActionoMove"), Scenes.Cell(1, 3));
            Scenes.Choose("move_up");
            lp._if_name_file.text = "walk";
            lp.CallSaveGame();
            Assert.Equal(Localization.getTranslation("$096$").Replace("###", "walk"), SaveLoadTests.Answer(RESPONSE_POPUP.NO));
            Assert.Equal(saved, File.ReadAllBytes(file));
            lp._if_name_file.text = "walk";
            lp.CallSaveGame();
            SaveLoadTests.Answer(RESPONSE_POPUP.YES);
            Assert.NotEqual(saved, File.ReadAllBytes(file));
        }

        // Leaving for the main menu saves current_<ROBOT>/current.lab, also after an activity left before its end; entering
        // again rebuilds it, a motor stop as stop.
        [Fact]
        public void TheWorkingProgramIsRestoredOnEnteringTheEditor()
        {
            Scenes.MainMenu();
            Scenes.Learn(RobotType.ELEVATOR);
            GUI_Crea.ExitMainMenu();
            Run(0.1f);
            GUI_main_menu.s_current.GoToMake();
            Run(0.1f);
            Scenes.Drop(Scenes.Palette("green", "ActionoMove"), Scenes.Cell(1, 3));
            Scenes.Choose("move_down");
            Block motor = Scenes.Drop(Scenes.Palette("green", "ActionoMotorLine"), Scenes.Cell(4, 5));
            Scenes.Choose("rotation_stop");
            string[] program = SaveLoadTests.Program();
            Assert.Contains("gb_motor(4.0, 5.0)0", program);

            GUI_Crea.ExitMainMenu();
            Run(1f);
            Assert.True(File.Exists(persistent + "/current_ElevatorBase/current.lab"));
            Assert.False(motor);
            GUI_main_menu.s_current.GoToMake();
            Run(0.2f);
            Assert.Equal(program, SaveLoadTests.Program());
            Assert.True(BlockGrid.instance.GetBlock(4, 5).transform.Find("cmd_rotation_stop").gameObject.activeSelf);
        }

        // A block put back after a refused drop comes last in the grid's list but keeps its place in the saved order: the links
        // are restored between the same blocks.
        [Fact]
        public void LinksAreRestoredBetweenTheSameBlocksAfterARefusedDrop()
        {
            Scenes.Editor(RobotType.ELEVATOR);
            Block move = RunProgramTests.Place("green", "ActionoMove", 1, 3, "move_up");
            Block cond = RunProgramTests.Place("yellow", "condition", 2, 3, "controller_timer");
            Block turn = RunProgramTests.Place("green", "ActionoTurn", 5, 3, "turn_left");
            RunProgramTests.Link(cond.GetComponentsInChildren<LinkSlot>().Single(s => s.linkType == LinkType.OUT).gameObject, turn);
            Scenes.Move(move, Scenes.Cell(2, 3));
            string[] program = SaveLoadTests.Program();
            Assert.Contains("(2.0, 3.0)>(5.0, 3.0)", program);

            GUI_Crea.ExitMainMenu();
            Run(1f);
            GUI_main_menu.s_current.GoToMake();
            Run(0.2f);
            Assert.Equal(program, SaveLoadTests.Program());
        }

        // A restored set-condition keeps its own two conditions when it is moved: nothing to configure again.
        [Fact]
        public void ARestoredSetConditionIsMovedWithItsTwoConditions()
        {
            Scenes.Editor(RobotType.ELEVATOR);
            Scenes.Drop(Scenes.Palette("green", "ActionoMove"), Scenes.Cell(1, 3));
            Scenes.Choose("move_up");
            Scenes.Drop(Scenes.Palette("yellow", "setcondition"), Scenes.Cell(2, 3));
            Scenes.Choose("controller_timer");
            Scenes.Choose("controller_pression");
            string[] program = SaveLoadTests.Program();

            GUI_Crea.ExitMainMenu();
            Run(1f);
            GUI_main_menu.s_current.GoToMake();
            Run(0.2f);
            Assert.Equal(program, SaveLoadTests.Program());
            Block red = BlockGrid.instance.GetBlock(2, 3);
            Scenes.Move(red, Scenes.Cell(2, 3));
            Assert.False(UITooltip.IsOpen());
            Assert.Equal(2, red.GetComponentsInChildren<GBConditionBlock>().Length);
            Assert.Equal(program, SaveLoadTests.Program());
        }
    }
}
