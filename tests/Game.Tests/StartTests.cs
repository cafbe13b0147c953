using System;
using System.Globalization;
using System.Linq;
using BLE;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // The start through the example's own setup (J1) and the language picker (J2).
    public class StartTests : EngineTest, IDisposable
    {
        readonly CultureInfo device = CultureInfo.CurrentCulture;

        void IDisposable.Dispose()
        {
            CultureInfo.CurrentCulture = device;
            Dispose();
        }

        static string[] RobotNames()
        {
            return GUI_main_menu.s_current._panel_robot.GetComponentsInChildren<Text>().Select(t => t.text).ToArray();
        }

        [Fact]
        public void StartLoadsTheDeviceLanguageNamesTheRobotsAndScans()
        {
            CultureInfo.CurrentCulture = new CultureInfo("en-GB");
            Setup.Start();
            Run(1f);
            Assert.Equal("en", Localization.getLanguage());
            Assert.Equal(new[] { "Drawer", "Elevator", "Analyzer", "Free" }, RobotNames());
            Assert.Contains(ManagerDeviceBLE.singleton().devices, d => d.address == "00:11:22:33:44:55");
        }

        [Fact]
        public void LanguagePickedInThePopupIsUsedAndKept()
        {
            CultureInfo.CurrentCulture = new CultureInfo("it-IT");
            Setup.Start();
            Run(0.5f);
            Assert.Equal("Disegnatore", RobotNames()[0]);
            UnityEngine.Object.FindObjectOfType<Flag>().OpenPopupLanguage();
            Run(0.5f);
            Text title = GUI_Main_Base.s_current._txt_title;
            title.fontSize = 400; // "MAKE" 800 wide, more than its 800 bar less the 20 gap
            UnityEngine.Object.FindObjectOfType<Dropdown>().value = 1;
            Assert.Equal(new Vector2(780f, 100f), title.rectTransform.sizeDelta);
            Assert.Equal(10f, title.rectTransform.anchoredPosition.x);
            Assert.Equal("Exit", Localization.getTranslation("$999998$Uscita"));
            Assert.Equal(new[] { "Drawer", "Elevator", "Analyzer", "Free" }, RobotNames());
            Assert.Equal("gb", Localization.codeFlag());

            Host.Reset();
            Setup.Start();
            Run(0.5f);
            Assert.Equal("en", Localization.getLanguage());
            Assert.Equal("Drawer", RobotNames()[0]);
        }
    }
}
