using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // The main menu (J3): panels, routes of the chosen robot, the back key: to the main panel, then the quit question.
    public class MainMenuTests : EngineTest
    {
        [Fact]
        public void MakeRoutesTheRobotToTheEditorAndBackAsksToQuit()
        {
            Scenes.MainMenu();
            Animator menu = GUI_main_menu.s_current._animator_main;
            GUI_main_menu.s_current.MoveTo("REMOTE_CONTROLLER");
            Assert.True(menu.GetCurrentAnimatorStateInfo(0).IsName("anim_enter_sel_controller"));
            SimplePopup sp = SystemPopup.s_current.sp;
            for (int back = 0; back < 2; back++) {
                // The key is held for one Run and released for another, so each pass is read as a
                // single press.
                Input.SetKey(KeyCode.Escape, true);
                Run(DT);
                Input.SetKey(KeyCode.Escape, false);
                Run(DT);
                Assert.True(menu.GetCurrentAnimatorStateInfo(0).IsName("anim_enter_main"));
                // The first Escape only returns to the main panel; the second, on the main panel,
                // opens the quit question.
                Assert.Equal(back == 1, sp.gameObject.activeSelf);
            }
            Assert.Equal("EXIT", sp._txt_title.text);
            Assert.Equal("Are you sure you want to close the app?", sp._txt_body.text);
            sp.ClosePopup((int)RESPONSE_POPUP.YES);
            Host.Frame(DT);
            // YES only sets Host.quitRequested, so the test process keeps running.
            Assert.True(Host.quitRequested);

            GUI_main_menu.s_current.MoveTo("MAKE");
            Assert.Equal("MAKE", GUI_Main_Base.s_current._txt_title.text);
            // The elevator's index routes MAKE to the free editor with the ElevatorBase robot.
            GUI_main_menu.s_current.GoTo((int)RobotType.ELEVATOR);
            Run(DT);
            Assert.Equal("CreateFlowBlock", SceneManager.GetActiveScene().name);
            Assert.Equal(STATUS_GAME.MAKE_FREE, PlayerRobot.last_active_status_game);
            Assert.Equal(RobotType.ELEVATOR, PlayerRobot.selected_robot);
            Assert.Equal("ElevatorBase", GUI_Crea.ROBOT);
        }

        [Fact]
        public void LearnAsksForTheActivityAndBuildOpensTheViewer()
        {
            Scenes.MainMenu();
            // the robots with a picture show it at full scale; FREE has none: the placeholder at half scale, hidden in LEARN
            Transform[] panels = Enumerable.Range(0, 4).Select(i => GUI_main_menu.s_current._panel_robot.transform.Find("sel robot_" + i)).ToArray();
            Assert.Equal(new[] { 1f, 1f, 1f, 0.5f }, panels.Select(p => p.Find("robot/image").localScale.x));
            Assert.Equal("work_in_progress", panels[3].Find("robot/image").GetComponent<Image>().sprite.name);
            GUI_main_menu.s_current.MoveTo("LEARN");
            // LEARN hides the fourth panel, the one with the placeholder.
            Assert.Equal(new[] { true, true, true, false }, panels.Select(p => p.gameObject.activeSelf));
            GUI_main_menu.s_current.GoTo((int)RobotType.DRAWER);
            SelectPopup selp = SystemPopup.s_current.selp;
            Assert.Equal("SELECT THE ACTIVITY", selp._txt_title.text);
            Assert.Equal("DRAW A SQUARE", selp._sel_b.GetComponentInChildren<SelectGeneric>()._txt.text);
            // SELECT_B takes the activity shown on button B, so the drawer's square activity is
            // Attivita2 on DrawerAdvanced.
            selp.SelectionInPopup((int)RESPONSE_POPUP.SELECT_B);
            Run(DT);
            Assert.Equal("ActivityTutorial", SceneManager.GetActiveScene().name);
            Assert.Equal(STATUS_GAME.MAKE_ACTIVITY, PlayerRobot.last_active_status_game);
            Assert.Equal("Attivita2", Tutorial.BlockProgramTutorial.ACTIVITY);
            Assert.Equal("DrawerAdvanced", GUI_Crea.ROBOT);

            // Back to the main menu first; the same SelectPopup is shown again for BUILD.
            GUI_Crea.ExitMainMenu();
            Run(DT);
            GUI_main_menu.s_current.MoveTo("BUILD");
            GUI_main_menu.s_current.GoTo((int)RobotType.DRAWER);
            Assert.Equal("SELECT THE ROBOT", selp._txt_title.text);
            Assert.Equal("ADVANCED DRAWER", selp._sel_b.GetComponentInChildren<SelectGeneric>()._txt.text);
            // Closed without a choice. FREE then goes to the viewer with no popup, which is why
            // the scene change needs 0.6 s.
            selp.SelectionInPopup((int)RESPONSE_POPUP.CLOSE);
            GUI_main_menu.s_current.GoTo((int)RobotType.FREE);
            Run(0.6f);
            Assert.Equal("Viewer", SceneManager.GetActiveScene().name);
            Assert.Equal("Free", LoaderModelTimeline.MODEL_SELECTED);
            Assert.Equal(STATUS_GAME.BUILD, PlayerRobot.last_active_status_game);
        }
    }
}
