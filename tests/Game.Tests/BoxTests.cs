using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using box;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // J19: the box library's granular pitch/time change (both forms), the stream wire format, Math and the local address.
    public class BoxTests
    {
        /// <summary>
        /// This input repeats every 7 frames with values from -0.3 to 0.3, so equal values recur at
        /// i, i+7, i+14.
        /// </summary>
        static float[] Input(int n) { return Enumerable.Range(0, n).Select(i => (i % 7) * 0.1f - 0.3f).ToArray(); }

        // 100 Hz, grains of 10 frames, cross-fades of 2 frames
        static float[] Adjust(float[] x, float time, float pitch, out float[] future, float[] oldFuture = null, float last = 0f)
        {
            float[] y;
            // The block is mono at 100 Hz, with grains of 0.1 s = 10 frames and cross-fades of
            // 0.02 s = 2 frames.
            GranularSynth.GranularTimePitchAdjust(x, new[] { last }, out y, oldFuture ?? new float[1], out future, 1, 100, time, pitch, 0.1f, 0.02f);
            return y;
        }

        [Fact]
        public void GranularTimePitchAdjustRepeatsOrResamplesGrains()
        {
            float[] x = Input(40), f;
            // At unity, y[0] is the passed last value and oldFuture is added over the start. From
            // frame 3 on, output equals input and nothing carries over.
            float[] y = Adjust(x, 1f, 1f, out f, new[] { 0.5f, 0.5f, 0.5f }, 0.7f);
            Assert.Equal(0.7f, y[0]);
            Assert.Equal(x[2] + 0.5f, y[2], 5);
            Assert.Equal(x.Skip(3), y.Skip(3));
            Assert.All(f, v => Assert.Equal(0f, v));

            // Time 2 plays each 10-frame grain twice, giving 40 → 80 frames. Output 10-19 repeats
            // x[0..9] (stretched[15] = x[5]), and 20-29 plays x[10..19].
            float[] stretched = Adjust(x, 2f, 1f, out f);
            Assert.Equal(80, stretched.Length);
            Assert.Equal(x[5], stretched[15]);
            Assert.Equal(x[15], stretched[25]);

            // Pitch 2 reads the grain at twice the rate, so y[3] = x[6]. y[7] = x[4], not x[14],
            // so the read does not run straight on.
            y = Adjust(x, 1f, 2f, out f);
            Assert.Equal(x[6], y[3]);
            Assert.Equal(x[4], y[7]);

            x = Input(30);
            // At half rate y[20+k] = x[20+k/2], so y[26] = x[23]. The last grain spills 10 frames
            // past the block into future: f[0] = x[25], f[4] = x[27].
            y = Adjust(x, 1f, 0.5f, out f);
            Assert.Equal(x[3], y[6]);
            Assert.Equal(x[23], y[26]);
            Assert.Equal(x[25], f[0]);
            Assert.Equal(x[27], f[4]);

            float[] shortBlock = Input(5);
            // A 5-frame block is shorter than a grain. It passes through unchanged, and its future
            // is all zero.
            Assert.Equal(shortBlock, Adjust(shortBlock, 1f, 0.5f, out f));
            Assert.Equal(new float[5], f);
            // 5 × 0.5 = 2.5 gives 2 frames.
            Assert.Equal(shortBlock.Take(2), Adjust(shortBlock, 0.5f, 1f, out f)); // what output holds of it

            // the callback form: multipliers per grain, asked at the output time of the grain's start, twice
            x = Input(40);
            var times = new List<float>();
            // The final 300 is a start position in frames: 300 / 100 Hz = 3 s. Each grain lasts
            // 0.2 s at time 2, so the four grains start at 3, 3.2, 3.4 and 3.6.
            GranularSynth.GranularTimePitchAdjust(x, new[] { 0f }, out y, new float[1], out f, 1, 100, 0.1f, 0.02f,
                (float t, out float tm, out float pm) => { times.Add(t); tm = 2f; pm = 1f; }, 300);
            Assert.Equal(stretched, y);
            Assert.Equal(new[] { 3f, 3.2f, 3.4f, 3.6f, 3f, 3.2f, 3.4f, 3.6f }, times.Select(t => (float)System.Math.Round(t, 3)));
            GranularSynth.GranularTimePitchAdjust(shortBlock, new[] { 0f }, out y, new float[1], out f, 1, 100, 0.1f, 0.02f,
                (float t, out float tm, out float pm) => { tm = pm = 1f; });
            Assert.Equal(shortBlock, y);
            // Here the future holds one zero, not one per frame as in the fixed form.
            Assert.Equal(new[] { 0f }, f);
            // stereo, 15 frames: the last grain ends with the input, as in the fixed form
            float[] stereo = Input(30), fixedForm;
            // 30 samples over 2 channels make 15 frames: one full grain plus 5 frames.
            GranularSynth.GranularTimePitchAdjust(stereo, new float[2], out fixedForm, new float[1], out f, 2, 100, 1f, 1f, 0.1f, 0.02f);
            GranularSynth.GranularTimePitchAdjust(stereo, new float[2], out y, new float[1], out f, 2, 100, 0.1f, 0.02f,
                (float t, out float tm, out float pm) => { tm = pm = 1f; });
            Assert.Equal(30, y.Length);
            Assert.Equal(fixedForm, y);
        }

        [Fact]
        public void StreamExtensionReadsBackWhatItWrites()
        {
            // This array is big enough that its length does not fit in two bytes.
            var big = new byte[200000];
            for (int i = 0; i < big.Length; i++) big[i] = (byte)i;
            var s = new MemoryStream();
            s.WriteBool(true);
            s.WriteBool(false);
            s.WriteInt(-123456);
            // é makes the byte length differ from the character count.
            s.WriteString("héllo");
            s.WriteString("");
            s.WriteByteArray(new byte[] { 9, 8, 7, 6 }, 1, 2);
            s.WriteByteArray(big);
            s.WriteByte(2);
            s.Position = 0;
            bool err;
            Assert.True(s.ReadBool(out err) && !err);
            Assert.False(s.ReadBool(out err) || err);
            Assert.Equal(-123456, s.ReadInt(out err));
            Assert.Equal("héllo", s.ReadString(out err));
            Assert.Equal("", s.ReadString(out err));
            Assert.False(err);
            // Only the 2 bytes from offset 1 were written.
            Assert.Equal(new byte[] { 8, 7 }, s.ReadByteArray(out err));
            Assert.Equal(big, s.ReadByteArray(out err));
            Assert.False(err);
            // A lone byte 2 is not read back as a bool and sets err. Past the end, ReadInt gives
            // -1 with err.
            s.ReadBool(out err);
            Assert.True(err);
            Assert.Equal(-1, s.ReadInt(out err));
            Assert.True(err);

            s = new MemoryStream();
            // The length says 10 but one byte follows. Both readers report err, and ReadString
            // returns "".
            s.WriteInt(10);
            s.WriteByte(1);
            s.Position = 0;
            Assert.Equal("", s.ReadString(out err));
            Assert.True(err);
            s.Position = 0;
            s.ReadByteArray(out err);
            Assert.True(err);
        }

        [Fact]
        public void MathAndLocalAddress()
        {
            // Alpha comes out as 1 though 0 went in.
            Assert.Equal(new Color(1f, 0.5f, 0f, 1f), box.Math.rgb_from_ryb(new Color(1f, 1f, 0f, 0f)));
            Assert.Equal(new Color(1f, 1f, 1f, 1f), box.Math.rgb_from_ryb(new Color(-1f, 0f, 0f)));
            Assert.Equal(new Color(0.5f, 0.25f, 0f, 0.5f), box.Math.lerp(new Color(0f, 0f, 0f, 0f), new Color(1f, 0.5f, 0f, 1f), 0.5f));
            // When min exceeds max, max wins.
            Assert.Equal(3, box.Math.ClampInt(5, 10, 3));
            Assert.Equal(7, box.Math.ClampInt(7, 0, 9));
            Assert.Equal(0.5f, box.Math.smoothstep(0f, 1f, 0.5f));
            // t = 0.4 / 2 = 0.2, and 3t² - 2t³ = 0.12 - 0.016 = 0.104.
            Assert.Equal(0.104f, box.Math.smoothstep(0f, 2f, 0.4f), 5);
            // Values past edge1 clamp to 1.
            Assert.Equal(1f, box.Math.smootherstep(0f, 1f, 3f));
            // 6t⁵ - 15t⁴ + 10t³ at t = 0.2 is 0.00192 - 0.024 + 0.08 = 0.05792.
            Assert.Equal(0.05792f, box.Math.smootherstep(0f, 1f, 0.2f), 5);
            // Sin01 and Cos01 map -1..1 onto 0..1: sin 0 → 0.5, cos π → 0.
            Assert.Equal(0.5f, box.Math.Sin01(0f));
            Assert.Equal(0f, box.Math.Cos01(box.Math.Tau / 2), 6);
            Assert.Equal(AddressFamily.InterNetwork, IPAddress.Parse(box.Net.GetLocalIPAddress()).AddressFamily);
        }
    }
}
