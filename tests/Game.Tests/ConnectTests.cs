using BLE;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // J5 from the header's BLE icon: the popup's rows, a row tapped, the wait panel, a motor packet and the battery, then
    // disconnect from the popup (also issue 6's test of the connect job); a robot dropping out, BLE off and on; a robot
    // switched off after the scan.
    public class ConnectTests : EngineTest
    {
        [Fact]
        public void ThePopupListsConnectsAndDisconnectsTheRobot()
        {
            Scenes.StartRemoteController(RobotType.DRAWER);
            Device.Robot robot = Device.Robot.inRange[0];
            // Starting the controller has already run the first init.
            Assert.False(BLEController.firstInitBLEFramework);
            Assert.Single(ManagerDeviceBLE.singleton().devices);
            GUI_Main_Base.s_current.ToggleBLEConnection();
            Host.Frame(DT);
            BlePopup popup = SystemPopup.s_current.ble;
            DeviceLine row = Assert.Single(popup._cnt.GetComponentsInChildren<DeviceLine>());
            Assert.Equal("0011223344550001", row._text_name.text);
            row.SelectDevice();
            GameObject wait = GUI_Main_Base.s_current.waitForConnection.gameObject;
            Assert.True(wait.transform.Find("image").gameObject.activeSelf);
            Run(0.1f);
            Assert.True(RobotControllerBLE.isConnectionReady());
            // The robot subscribes to exactly these two characteristics, no more.
            Assert.True(robot.subscribed.SetEquals(new[] { Device.Robot.BUTTON, Device.Robot.SENSOR }));
            RobotControllerBLE.MoveAction(STATE_MOVE.UP);
            Assert.Equal(new byte[] { 2, 255, 250, 1, 255, 250 }, robot.motorsOut);
            Assert.Equal(1f, RobotControllerBLE.BatteryValue());
            robot.battery = 1300;
            // The battery value follows the new reading only after some frames.
            Run(0.2f);
            Assert.Equal(0.5f, RobotControllerBLE.BatteryValue());
            // The wait panel shows success about 2 s after connecting and is gone about 2 s after
            // that.
            Run(2f);
            Assert.True(wait.transform.Find("success").gameObject.activeSelf);
            Run(2f);
            Assert.False(wait.activeSelf);

            GUI_Main_Base.s_current.ToggleBLEConnection();
            Host.Frame(DT);
            // The connected robot's row shows its icon.
            Assert.True(Assert.Single(popup._cnt.GetComponentsInChildren<DeviceLine>()).bt_icon.activeSelf);
            popup.DisconnectDevice();
            Host.Frame(DT);
            Assert.False(RobotControllerBLE.isConnected() || robot.connected);
            Assert.False(GUI_Main_Base.s_current.iconBle_on[0].activeSelf);
        }

        [Fact]
        public void ADroppedRobotIsClearedAndScannedForAgain()
        {
            Scenes.StartRemoteController(RobotType.DRAWER);
            Device.Robot robot = Scenes.ConnectRobot();
            robot.rssi = -40;
            robot.Drop();
            // The drop is seen on the first frame and the rescan fills the list on the next. The
            // rssi of -40 shows the entry is fresh.
            Host.Frame(DT);
            Assert.False(RobotControllerBLE.isConnected());
            Host.Frame(DT);
            Assert.Equal(-40, Assert.Single(ManagerDeviceBLE.singleton().devices).rssi);

            Scenes.ConnectRobot();
            // Toggling off disconnects. Toggling on rescans, which the new rssi of -45 shows.
            RobotControllerBLE.ToggleConnection();
            Host.Frame(DT);
            Assert.False(RobotControllerBLE.isConnected() || robot.connected);
            robot.rssi = -45;
            RobotControllerBLE.ToggleConnection();
            Host.Frame(DT);
            Assert.Equal(-45, Assert.Single(ManagerDeviceBLE.singleton().devices).rssi);
        }

        [Fact]
        public void ARobotSwitchedOffAfterTheScanFailsToConnect()
        {
            Scenes.StartRemoteController(RobotType.DRAWER);
            GUI_Main_Base.s_current.ToggleBLEConnection();
            Host.Frame(DT);
            // The popup was filled before the robot left range, so its row points at a robot that
            // is gone.
            Device.Robot.inRange.Clear();
            SystemPopup.s_current.ble._cnt.GetComponentInChildren<DeviceLine>().SelectDevice();
            GameObject wait = GUI_Main_Base.s_current.waitForConnection.gameObject;
            // The panel still waits at 4.5 s and shows fail by 5.5 s.
            Run(4.5f);
            Assert.True(wait.transform.Find("image").gameObject.activeSelf);
            Run(1f);
            Assert.True(wait.transform.Find("fail").gameObject.activeSelf);
            Assert.False(RobotControllerBLE.isConnected() || GUI_Main_Base.s_current.iconBle_on[0].activeSelf);
            Assert.True(GUI_Main_Base.s_current.iconBle_off[0].activeSelf);
        }
    }
}
