using BLE;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The rules J5-J7 rest on: BLEController's acknowledged write queue, ManagerDeviceBLE's scan list, the IR trimmed mean.
    public class BleRulesTests : EngineTest
    {
        /// <summary>
        /// Only the first write with response goes out at once; each later one waits for the ACK of
        /// the one before.
        /// </summary>
        [Fact]
        public void WritesWithResponseGoOneAtATimeEachOnTheAckBefore()
        {
            BLEController.InitBLEFramework();
            Device.Robot robot = Device.Robot.inRange[0];
            robot.connected = true;
            byte[][] m = { new byte[] { 1, 1, 1, 1, 1, 1 }, new byte[] { 2, 2, 2, 2, 2, 2 }, new byte[] { 0, 0, 0, 0, 0, 0 } };
            foreach (byte[] p in m) BLEController.WriteCommand(robot.address, Device.Robot.MOTORS_OUT, p);
            // m[1] and m[2] are still queued here.
            Assert.Equal(m[0], robot.motorsOut);
            // With false the write skips the queue and lands at once, though two writes with
            // response are still pending.
            BLEController.WriteCommand(robot.address, Device.Robot.LED_OUT, new byte[] { 3 }, false);
            Assert.Equal(3, robot.led);
            Host.Frame(DT); // one ACK, none for the write without response
            Assert.Equal(m[1], robot.motorsOut);
            Host.Frame(DT);
            Assert.Equal(m[2], robot.motorsOut);
            // a disconnect drops the pending writes while m[2] is in flight: the next ones still wait for its ACK
            BLEController.ClearWriteCommands();
            BLEController.WriteCommand(robot.address, Device.Robot.MOTORS_OUT, m[0]);
            BLEController.WriteCommand(robot.address, Device.Robot.MOTORS_OUT, m[1]);
            // The queue restarted, but nothing new is sent before m[2] is acknowledged.
            Assert.Equal(m[2], robot.motorsOut);
            Host.Frame(DT);
            Assert.Equal(m[0], robot.motorsOut);
            Host.Frame(DT);
            Assert.Equal(m[1], robot.motorsOut);
        }

        [Fact]
        public void TheScanKeepsOnlyTheRobotsStrongestFirst()
        {
            // This robot keeps its default name. It is listed ahead of inRange[0], so the list
            // runs by rssi, strongest first.
            Device.Robot.inRange.Add(new Device.Robot("00:11:22:33:44:66") { rssi = -40 });
            // This device is stronger at -30 but named "XStRobot2", and it is left out of the
            // list.
            Device.Robot.inRange.Add(new Device.Robot("00:11:22:33:44:77") { name = "XStRobot2", rssi = -30 });
            Setup.Prefabs();
            Host.BuildScene(() => Object.Instantiate(Resources.Load("PLAYER")));
            // 0.1 s of frames lets the scan run and fill devices.
            Run(0.1f);
            Assert.Equal(new[] { "00:11:22:33:44:66", "00:11:22:33:44:55" }, ManagerDeviceBLE.singleton().devices.ConvertAll(d => d.address));
        }

        [Fact]
        public void TheIrReadingIsATrimmedMeanOfEightWithSaturationLimits()
        {
            Scenes.StartRemoteController(RobotType.DRAWER);
            Device.Robot robot = Scenes.ConnectRobot();
            // A long notify interval leaves the explicit Notify calls below as the only samples.
            robot.notifyEvery = 1000f;
            Run(0.2f);
            // Each frame takes one sample. The reading is irOn - irOff over the last eight
            // samples.
            void Feed(int on, int off, int n) { robot.irOn = on; robot.irOff = off; for (int i = 0; i < n; i++) { robot.Notify(); Host.Frame(DT); } }
            Feed(2000, 0, 8);
            // The window now holds six 2000s, one 9000 and one 0. Dropping the highest and lowest
            // leaves a mean of 2000, so the outlier neither shifts the value nor saturates it.
            Feed(9000, 0, 1);
            Feed(0, 0, 1);
            Assert.Equal(2000, RobotControllerBLE.IntensityIR(0));
            Assert.Equal(1, RobotControllerBLE.CheckVisibilityIR(0));
            Feed(1700, 200, 8);
            // 1700 - 200 = 1500, which counts as not visible, while 2000 did.
            Assert.Equal(1500, RobotControllerBLE.IntensityIR(0));
            Assert.Equal(0, RobotControllerBLE.CheckVisibilityIR(0));
            // An irOn of 4001 marks all eight samples as saturated, so both readings become -1.
            Feed(4001, 0, 8);
            Assert.Equal(-1, RobotControllerBLE.IntensityIR(0));
            Assert.Equal(-1, RobotControllerBLE.CheckVisibilityIR(0));
            // The difference is only 999, yet an irOff of 2001 still gives -1.
            Feed(3000, 2001, 8);
            Assert.Equal(-1, RobotControllerBLE.IntensityIR(0));
            Assert.Equal(-1, RobotControllerBLE.CheckVisibilityIR(0));
        }
    }
}
