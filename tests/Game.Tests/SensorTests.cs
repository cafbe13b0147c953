using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // J6: the robot's SENSOR and BUTTON notifications come out of the IR checks, the touch (none once the robot drops), the battery notches and the IR light.
    public class SensorTests : EngineTest
    {
        [Fact]
        public void NotificationsReachTheChecksTheBatteryAndTheIrLight()
        {
            Scenes.StartRemoteController(RobotType.DRAWER);
            Device.Robot robot = Scenes.ConnectRobot();
            Transform battery = GUI_Main_Base.s_current.transform.Find("battery");
            GameObject light = GUI_remote_controller.s_current._sensor_ir0.transform.Find("light").gameObject;
            string Lit() { string s = ""; foreach (string n in new[] { "bottom", "bar2", "bar1", "top" }) s += battery.Find(n).gameObject.activeSelf ? 1 : 0; return s; }
            Assert.Equal("1111", Lit());

            robot.irOn = 3000; robot.irOff = 500; robot.button = 1; robot.battery = 1300;
            Run(1f);
            Assert.Equal(1, RobotControllerBLE.CheckVisibilityIR(0));
            Assert.Equal(2500, RobotControllerBLE.IntensityIR(0));
            Assert.True(RobotControllerBLE.CheckTouch());
            Assert.True(light.activeSelf);
            Assert.Equal("1100", Lit());

            robot.irOn = 600; robot.button = 0; robot.battery = 1100;
            Run(1f);
            Assert.Equal(0, RobotControllerBLE.CheckVisibilityIR(0));
            Assert.False(RobotControllerBLE.CheckTouch() || light.activeSelf);
            Assert.Equal("1000", Lit());

            // a dropped robot reads as not touched
            robot.button = 1;
            robot.Drop();
            Host.Frame(DT);
            Assert.False(RobotControllerBLE.CheckTouch());
        }
    }
}
