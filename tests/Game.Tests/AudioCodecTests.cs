using System;
using System.Collections.Generic;
using System.Reflection;
using BLE;
using Xunit;

namespace Game.Tests
{
    // The rules J8 rests on: the IMA ADPCM codec, the resampling of each audio block to 4 kHz, the pacing of the packets.
    public class AudioCodecTests : EngineTest
    {
        [Fact]
        public void AdpcmDecodesWhatItEncodedWithinItsStep()
        {
            var enc = new box.ADPCM();
            var dec = new box.ADPCM();
            // The private step table and encoder index are read so that the error bound follows
            // the step the encoder was at for each sample.
            var steps = (ushort[])typeof(box.ADPCM).GetField("StepSizeTable", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            FieldInfo index = typeof(box.ADPCM).GetField("enc_index", BindingFlags.NonPublic | BindingFlags.Instance);
            for (int i = 0; i < 400; i++) {
                // A 200 Hz sine at 4 kHz (20 samples per period, peak 16000). The step is read
                // before Encode moves the index.
                int x = (int)(16000 * Math.Sin(2 * Math.PI * 200 * i / 4000.0)), step = steps[(short)index.GetValue(enc)];
                int y = dec.Decode(enc.Encode(x));
                // The first 10 samples are skipped while the step adapts up from its starting
                // index.
                if (i >= 10) Assert.InRange(Math.Abs(y - x), 0, step / 8);
            }
        }

        [Fact]
        public void TimeAdjustSpansTheBlockWithTheNewRatesLength()
        {
            float[] ramp = new float[800];
            for (int i = 0; i < ramp.Length; i++) ramp[i] = i;
            box.GranularSynth.TimeAdjust(ramp, out float[] o, 1, 4000f / 48000);
            // 800 samples from 48 kHz to 4 kHz is 66.7, giving 66. Output i reads input i * 800 /
            // 65 (13 * 800 / 65 = 160), with the last one held at 799.
            Assert.Equal(66, o.Length);
            Assert.Equal(0f, o[0]);
            Assert.Equal(800f / 65, o[1], 3);
            Assert.Equal(160f, o[13], 3);
            Assert.Equal(799f, o[65]);
        }

        [Fact]
        public void TheFifoSendsAtMostSixteenPacketsEachTenMilliseconds()
        {
            Scenes.StartRemoteController(RobotType.DRAWER);
            Device.Robot robot = Scenes.ConnectRobot();
            var device = (BLEStarterRobotBot_DeviceBLE)ManagerDeviceBLE.singleton().connections[robot.address];
            for (int i = 0; i < 40; i++) device.EncodeSendAudio(new float[40]);
            var counts = new List<int>();
            for (int i = 0; i < 40; i++) {
                UnityEngine.Host.Frame(0.001f);
                counts.Add(robot.adpcm.Count);
            }
            // Bursts of 16 packets about every 10 frames of 1 ms take the 40 packets through 16,
            // 32 and 40.
            int a = counts.IndexOf(16), b = counts.IndexOf(32), c = counts.IndexOf(40);
            Assert.All(counts, n => Assert.Contains(n, new[] { 0, 16, 32, 40 }));
            Assert.InRange(b - a, 10, 11);
            Assert.InRange(c - b, 10, 11);
        }
    }
}
