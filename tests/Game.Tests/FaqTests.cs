using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // The FAQ (J15): pages of the current screen from StreamingAssets/Faq/base.json.
    public class FaqTests : EngineTest
    {
        [Fact]
        public void FaqShowsTheMainMenuPagesAndPagesForward()
        {
            Scenes.MainMenu();
            GUI_Main_Base.s_current.FaqButton();
            // The popup fills its page a frame after opening.
            Run(DT);
            FaqPopup faq = SystemPopup.s_current.faq;
            Assert.True(SystemPopup.isOpenFaq);
            Assert.Equal("HELP", faq._txt_title.text);
            Assert.Equal("Choose what to do: build, learn, make or control your robot.", faq._txt_image_body.text);
            Assert.True(faq._txt_image_body.gameObject.activeSelf);
            Assert.Equal("main_menu", faq._go_to_add.GetComponentInChildren<Image>().sprite.name);
            Assert.True(faq._btn_right.activeSelf);
            // On the first page only the right arrow shows.
            Assert.False(faq._btn_left.activeSelf);

            faq.ChangePage(1);
            Run(DT);
            Assert.Equal("CONNECT THE ROBOT", faq._txt_title.text);
            Assert.True(faq._txt_body.gameObject.activeSelf);
            Assert.Equal(0, faq._go_to_add.transform.childCount);
            // The main menu has two pages, so the second hides the right arrow.
            Assert.False(faq._btn_right.activeSelf);
            Assert.True(faq._btn_left.activeSelf);

            faq.ClosePopup(0);
            // Closing takes two frames before isOpen clears.
            Host.Frame(DT);
            Run(DT);
            Assert.False(SystemPopup.isOpen);
        }

        [Fact]
        public void EveryScreenHasPagesAndMakeFreeKeepsTheRobotsBlocks()
        {
            Scenes.MainMenu();
            PlayerRobot.selected_robot = RobotType.FREE;
            GUI_Crea.ROBOT = "Free";
            // Every status and panel pair must give at least one page.
            foreach (STATUS_GAME s in Enum.GetValues(typeof(STATUS_GAME)))
                foreach (MAIN_PANEL p in Enum.GetValues(typeof(MAIN_PANEL)))
                {
                    PlayerRobot.last_active_status_game = s;
                    PlayerRobot.last_active_main_panel = p;
                    Assert.True(FaqManager.ShowFaq().Count > 0);
                }
            PlayerRobot.last_active_status_game = STATUS_GAME.EDIT;
            // In edit mode a free robot gets 2 pages and the analyzer gets 1.
            Assert.Equal(2, FaqManager.ShowFaq().Count);
            PlayerRobot.selected_robot = RobotType.ANALYZER;
            GUI_Crea.ROBOT = "AnalyzerBase";
            Assert.Equal(1, FaqManager.ShowFaq().Count);
        }
    }
}
