// The remote controller (scenes/RemoteController, built by the example) and the BLE connection.
//   FreshBle(): the app's BLE statics (ManagerDeviceBLE, the plugin events, the write queue, the device) as at a phone's start.
//   StartRemoteController(robot): the main menu (MainMenu()), the robot chosen, GoToRemoteControllerSel.
//   ConnectRobot(): the header's BLE icon, the popup's first row tapped; returns once the wait panel has closed (4 s).
using System.Reflection;
using BLE;
using UnityEngine;
using static Setup;

namespace Game.Tests
{
    public static partial class Scenes
    {
        // The BLE statics live as long as the process (the phone starts RobotControllerBLE once): a fresh start for a test.
        public static void FreshBle()
        {
            const BindingFlags S = BindingFlags.NonPublic | BindingFlags.Static;
            typeof(ManagerDeviceBLE).GetField("managerBT", S).SetValue(null, new ManagerDeviceBLE());
            ManagerDeviceBLE.onConnectionDone = null;
            ManagerDeviceBLE.onDisconnectionDone = null;
            ManagerDeviceBLE.onPeripheralScanDone = null;
            foreach (FieldInfo f in typeof(BLEControllerEventHandler).GetFields(S)) f.SetValue(null, null);
            foreach (string q in new[] { "commands", "uuidCommands", "peripheralCommands" })
                ((System.Collections.IList)typeof(BLEController).GetField(q, S).GetValue(null)).Clear();
            typeof(RobotControllerBLE).GetField("DEVICE", S).SetValue(null, null);
        }

        // The app started into the main menu, the robot chosen, then the main menu's way into scenes/RemoteController.
        public static void StartRemoteController(RobotType robot)
        {
            MainMenu();
            PlayerRobot.selected_robot = robot;
            GUI_main_menu.s_current.GoToRemoteControllerSel();
            Host.Frame(DT);
            Host.Frame(DT);
        }

        // The BLE icon, the popup's row tapped, until the wait panel has closed again.
        public static Device.Robot ConnectRobot()
        {
            GUI_Main_Base.s_current.ToggleBLEConnection();
            Host.Frame(DT);
            SystemPopup.s_current.ble._cnt.GetComponentInChildren<DeviceLine>().SelectDevice();
            for (int i = 0; i < 250; i++) Host.Frame(DT);
            return Device.Robot.inRange[0];
        }
    }
}
