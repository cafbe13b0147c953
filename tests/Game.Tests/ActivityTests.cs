using System.Collections.Generic;
using System.Linq;
using Tutorial;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // J14: the guided activity from the main menu's answer: Attivita1's stored program rebuilt step by step, skip, play;
    // every activity skipped and run; Attivita6's procedure edited in ActivityProcedure.
    public class ActivityTests : EngineTest
    {
        // The popup the queue shows next, answered OK.
        static void Ok()
        {
            // The short run lets the queue show its next popup before sp is read, and the longer
            // run lets the close finish.
            Run(0.1f);
            SimplePopup sp = SystemPopup.s_current.sp;
            sp.ClosePopup((int)RESPONSE_POPUP.OK);
            Run(0.5f);
        }

        // A tap on a palette tab: its button's SelectTab and the tutorial's listener on it.
        static void Tap(string tab)
        {
            SingleTab st = GUI_TabManager.s_current.getSingleTabById(tab);
            st._btn.SelectTab(tab);
            // The listener gets null event data, so its handling of the tap must not depend on a
            // pointer event.
            st._btn.GetComponent<TutorialListener>().OnPointerClick(null);
            Run(0.5f);
        }

        static string Blocks() { return string.Join(" ", BlockGrid.instance.blockList.Select(b => b.prefabName)); }

        [Fact]
        public void RebuildsTheStoredProgramStepByStep()
        {
            Scenes.MainMenu();
            Scenes.Learn();
            Assert.Equal("ActivityTutorial", SceneManager.GetActiveScene().name);
            Assert.Equal("Attivita1", BlockProgramTutorial.ACTIVITY);
            Block start = BlockGrid.instance.blockList.Single();
            // The START block is there from the start but disabled, and play stays hidden until
            // the activity ends (checked after the skip).
            Assert.False(start.enabled);
            Assert.False(GUI_Crea.s_current.play.gameObject.activeSelf);
            Transform buttons = SystemPopup.s_current._button_tutorial.transform;
            Assert.True(buttons.Find("button_skip").gameObject.activeInHierarchy && !buttons.Find("button_back").gameObject.activeSelf);
            SimplePopup sp = SystemPopup.s_current.sp;
            Assert.Equal("TUTORIAL", sp._txt_title.text);
            Assert.Equal("Draw a line: build the robot's program one step at a time.", sp._txt_body.text);
            sp.ClosePopup((int)RESPONSE_POPUP.OK);
            Host.Frame(DT);
            Run(0.5f);
            Text tip = Object.FindObjectOfType<TutorialTooltip>().GetComponentInChildren<Text>();
            Assert.Equal("Drag the highlighted block into the lit cell.", tip.text);
            // The ghost gb_move(Clone) marks the lit cell (2, 3). A placed MOVE replaces it, and a
            // drop anywhere else is refused.
            Assert.Equal(BlockGrid.instance.CellCenterPosition(2, 3), (Vector2)BlockGrid.instance.transform.Find("gb_move(Clone)").localPosition);

            GameObject move = Scenes.Palette("green", "ActionoMove");
            // A drop on the wrong cell gives no block, shows the $414$ warning and leaves START
            // alone on the grid.
            Assert.Null(Scenes.Drop(move, Scenes.Cell(3, 3)));
            Run(0.1f);
            Assert.Equal(Localization.getTranslation("$414$"), sp._txt_body.text);
            Assert.Single(BlockGrid.instance.blockList);
            sp.ClosePopup((int)RESPONSE_POPUP.OK);
            Host.Frame(DT);
            Block b = Scenes.Drop(move, Scenes.Cell(2, 3));
            Scenes.Choose("move_up");
            Run(0.1f);
            Assert.Same(b, BlockGrid.instance.GetBlock(2, 3));
            Assert.Null(BlockGrid.instance.transform.Find("gb_move(Clone)"));
            Assert.Equal("Link the START block to the MOVE block.", sp._txt_body.text);
            sp.ClosePopup((int)RESPONSE_POPUP.OK);
            Host.Frame(DT);

            // The link runs from START's first slot to the MOVE block's slot, and the order
            // matters for start.GetNext().
            start.GetComponentsInChildren<LinkSlot>()[0].ClickCallback(null);
            b.GetComponentInChildren<LinkSlot>().ClickCallback(null);
            Run(0.1f);
            Assert.Same(b, start.GetNext()[0]);
            Assert.Equal("Now put the TURN block under the MOVE block.", sp._txt_body.text);

            // Skipping mid-activity builds the remaining TURN at (2, 4) and ends the activity with
            // play shown and a single glow left.
            SystemPopup.s_current.GoSkipForTutorial(null);
            Run(1f);
            Assert.Equal("gb_turn", BlockGrid.instance.GetBlock(2, 4).prefabName);
            Assert.Equal(3, BlockGrid.instance.blockList.Count);
            Assert.True(BlockProgramTutorial.isActivityEnded);
            Assert.True(GUI_Crea.s_current.play.gameObject.activeSelf);
            Assert.Single(Object.FindObjectsOfType<TutorialGlow>());
            Assert.Equal("Press PLAY to start the Robot!", tip.text);
        }

        // Each activity of the start's robot descriptions, from the menu: its own first popup; the skip rebuilds its program
        // (Attivita6's EDIT step reloads P1 and keeps the program's place), play is offered and drives the robot.
        [Fact]
        public void EveryActivityOpensWithItsOwnStepsAndRunsAfterTheSkip()
        {
            Scenes.MainMenu();
            Device.Robot robot = RunProgramTests.Connect();
            // Each row holds the robot type, the answer to the menu's question, the key of the
            // first popup's text, the grid's blocks in list order and the motor packet after 0.1 s
            // of play.
            foreach (var (r, answer, text, blocks, packet) in new[] {
                (RobotType.DRAWER, RESPONSE_POPUP.OK, "$790$", "start gb_move gb_turn", "1,255,250,1,165,250"),
                (RobotType.DRAWER, RESPONSE_POPUP.SELECT_B, "$795$", "start gb_turn gb_move", "1,255,250,1,165,250"),
                (RobotType.ELEVATOR, RESPONSE_POPUP.OK, "$798$", "start gb_move gb_arm", "1,255,250,1,255,250"),
                (RobotType.ELEVATOR, RESPONSE_POPUP.SELECT_B, "$800$", "start gb_arm gb_move gb_turn", "2,255,250,1,255,250"),
                (RobotType.ANALYZER, RESPONSE_POPUP.OK, "$804$", "start gb_turn gb_move", "1,165,250,2,255,250"),
                (RobotType.ANALYZER, RESPONSE_POPUP.SELECT_B, "$805$", "start gb_procedure1 gb_move", "1,255,250,2,255,250") })
            {
                Scenes.Learn(r, answer);
                Assert.Equal(Localization.getTranslation(text), SystemPopup.s_current.sp._txt_body.text);
                SystemPopup.s_current.GoSkipForTutorial(null);
                Run(1f);
                Assert.Equal(blocks, Blocks());
                Assert.Single(LinkManager.activeLinks);
                Assert.True(BlockProgramTutorial.isActivityEnded && GUI_Crea.s_current.play.gameObject.activeSelf);
                GUI_Crea.s_current.StartScheme();
                Run(0.1f);
                Assert.Equal(packet, string.Join(",", robot.motorsOut));
                // Back to the menu before each row, so that every Learn starts its activity
                // afresh.
                GUI_Crea.s_current.ReturMainMenu();
                Run(0.1f);
            }
            // Attivita6's skip reloaded both of its procedures, each under its own name
            Assert.Equal(new[] { "P1", "P2" }, GUI_Crea.procedureNames.Take(2));
        }

        // Attivita6: P1 first. Its EDIT step opens ActivityProcedure on the stored P1, rebuilt step by step; BACK returns to
        // the program with P1 in the palette, whose steps end with play: P1 turns for its second, then the move. Again, the
        // skip from inside P1 returns and ends with the whole program.
        [Fact]
        public void AvoidObstaclesEditsItsProcedureAndComesBack()
        {
            Scenes.MainMenu();
            Device.Robot robot = RunProgramTests.Connect();
            void EditP1()
            {
                Scenes.Learn(RobotType.ANALYZER, RESPONSE_POPUP.SELECT_B);
                Ok();
                Tap("cyan");
                GUI_Crea.s_current.EditProcedure(1);
                Run(1.5f);
                Assert.Equal("ActivityProcedure", SceneManager.GetActiveScene().name);
                // The procedure scene opens with only its "in" block, whatever P1 held before.
                Assert.Equal("in", Blocks());
                Assert.Equal("P1", GUI_Main_Base.s_current.procedureField.text);
                Assert.Equal(Localization.getTranslation("$808$"), SystemPopup.s_current.sp._txt_body.text);
            }
            EditP1();
            Ok();
            RunProgramTests.Place("green", "ActionoTurn", 1, 3, "turn_right");
            Ok();
            Tap("yellow");
            RunProgramTests.Timer(2, 3);
            // This is the stored P1: in, then TURN, then the condition.
            Assert.Equal("in gb_turn gb_condition", Blocks());
            Ok();
            SystemPopup.s_current.GoBackForTutorial();
            Run(1.5f);
            Assert.Equal("ActivityTutorial", SceneManager.GetActiveScene().name);
            // BACK returns to a program of START alone. P1 is then placed from the cyan tab at (2,
            // 3) and linked from START at (0, 3).
            Assert.Equal("start", Blocks());
            Ok();
            Tap("cyan");
            Block p = RunProgramTests.Place("cyan", "P1", 2, 3, null);
            Ok();
            RunProgramTests.Link(BlockGrid.instance.GetBlock(0, 3).GetComponentsInChildren<LinkSlot>()[0].gameObject, p);
            Ok();
            Tap("green");
            RunProgramTests.Place("green", "ActionoMove", 3, 3, "move_up");
            Assert.True(BlockProgramTutorial.isActivityEnded && GUI_Crea.s_current.play.gameObject.activeSelf);
            GUI_Crea.s_current.StartScheme();
            List<string> got = RunProgramTests.Watch(robot, 1.1f);
            // P1's turn goes out first, at frame 3. The move's packet only follows at frame 64,
            // after one other packet at 63.
            Assert.Equal("3:M1,255,250,2,255,250", got[0]);
            Assert.Equal(new[] { "63:M0,0,8,0,0,8", "64:M2,255,250,2,255,250" }, got.SkipWhile(g => !g.StartsWith("63:")).Take(2));

            GUI_Crea.s_current.ReturMainMenu();
            Run(0.1f);
            // The skip is now taken from inside the procedure, and it must still return to the
            // program with it rebuilt whole.
            EditP1();
            SystemPopup.s_current.GoSkipForTutorial(null);
            Run(1.5f);
            Assert.Equal("ActivityTutorial", SceneManager.GetActiveScene().name);
            Assert.Equal("start gb_procedure1 gb_move", Blocks());
            Assert.Single(LinkManager.activeLinks);
            Assert.True(BlockProgramTutorial.isActivityEnded && GUI_Crea.s_current.play.gameObject.activeSelf);
        }
    }
}
