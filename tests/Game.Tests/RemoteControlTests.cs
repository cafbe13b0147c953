using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // J7: the panels the robot asks for, a held move button, its release (also while the robot is away), the debug
    // motors, a LED mode, the exit to the main menu, refused while a video records; the free robot's single-motor panel.
    public class RemoteControlTests : EngineTest
    {
        [Fact]
        public void HeldButtonDrivesReleaseStopsLedsBlinkAndExitReturns()
        {
            Scenes.StartRemoteController(RobotType.DRAWER);
            Device.Robot robot = Scenes.ConnectRobot();
            GUI_remote_controller rc = GUI_remote_controller.s_current;
            Assert.True(rc._move_motor.activeSelf && !rc._arms_motor.activeSelf && !rc._generic_motor.activeSelf);
            // The controller component stays off here; the panel's buttons send to the robot
            // themselves.
            Assert.False(PlayerRobot.s_current.GetComponent<RobotControllerBLE>().enabled);
            Button_Move up = rc._move_motor.transform.Find("up").GetComponent<Button_Move>();
            Assert.True(up.but.interactable);
            up.OnPointerDown(null);
            byte[] forward = { 2, 255, 250, 1, 255, 250 };
            Assert.Equal(forward, robot.motorsOut);
            // Cleared so the check below proves a resend during the hold, not the first send.
            robot.motorsOut = null;
            Run(1.05f);
            Assert.Equal(forward, robot.motorsOut);
            Assert.Equal(Color.red, rc.transform.Find("debug_motors/motor_0/value").GetComponent<UnityEngine.UI.Image>().color);
            up.OnPointerUp(null);
            // The release sends a stop that keeps 250 in its time fields.
            Assert.Equal(new byte[] { 0, 0, 250, 0, 0, 250 }, robot.motorsOut);

            rc.LedToggle(2);
            Assert.Equal(1, robot.led);
            // Mode 2 toggles between 1 and 2 about every half second.
            Run(0.55f);
            Assert.Equal(2, robot.led);
            Run(0.5f);
            Assert.Equal(1, robot.led);
            rc.StartVideo();
            Host.Frame(DT);
            GUI_remote_controller.ExitToMainMenu();
            // The exit is refused while the video records; by 10.1 s the recording has stopped.
            Run(10.1f);
            Assert.False(rc.videoCapture.isRunning);
            GUI_remote_controller.ExitToMainMenu();
            // The second exit turns the LEDs off at once; the menu appears within 0.7 s.
            Assert.Equal(0, robot.led);
            Run(0.7f);
            Assert.NotNull(Object.FindObjectOfType<GUI_main_menu>());
        }

        // A hold released while the robot is away ends there: nothing repeats once it is back, and the next press drives.
        [Fact]
        public void AHoldReleasedWhileTheRobotIsAwayEndsThere()
        {
            Scenes.StartRemoteController(RobotType.DRAWER);
            Device.Robot robot = Scenes.ConnectRobot();
            GUI_remote_controller rc = GUI_remote_controller.s_current;
            Button_Move up = rc._move_motor.transform.Find("up").GetComponent<Button_Move>();
            Button_Move down = rc._move_motor.transform.Find("down").GetComponent<Button_Move>();
            up.OnPointerDown(null);
            robot.Drop();
            Run(0.1f);
            // While the robot is away, the buttons are not interactable.
            Assert.False(up.but.interactable);
            up.OnPointerUp(null);
            Scenes.ConnectRobot();
            robot.motorsOut = null;
            Run(1.05f);
            // No packet in 1.05 s after reconnecting: the hold ended with its release.
            Assert.Null(robot.motorsOut);
            down.OnPointerDown(null);
            Assert.Equal(new byte[] { 1, 255, 250, 2, 255, 250 }, robot.motorsOut);
        }

        [Fact]
        public void TheFreeRobotDrivesEachMotorAlone()
        {
            Scenes.StartRemoteController(RobotType.FREE);
            Device.Robot robot = Scenes.ConnectRobot();
            GUI_remote_controller rc = GUI_remote_controller.s_current;
            Assert.True(rc._generic_motor.activeSelf && !rc._move_motor.activeSelf && !rc._arms_motor.activeSelf);
            Button_Move back = rc._generic_motor.transform.Find("motor1_back").GetComponent<Button_Move>();
            back.OnPointerDown(null);
            // Only motor 1's fields carry the command; motor 0's stay zero.
            Assert.Equal(new byte[] { 0, 0, 0, 2, 255, 250 }, robot.motorsOut);
            back.OnPointerUp(null);
            Run(0.2f);
            // Its stop, 0.2 s after release, keeps 250 in the last field.
            Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 250 }, robot.motorsOut);
        }
    }
}
