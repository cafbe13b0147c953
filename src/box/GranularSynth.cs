/*
 * Changes the length and pitch of interleaved float audio by granular synthesis. The input is cut
 * into fixed-size grains, and each grain is read at a pitch-dependent step with cubic Hermite
 * interpolation and added into the output; consecutive copies are joined with linear fades. Writes
 * that pass the end of output go into future_output. On the next call, old_future_output is copied
 * onto the start of the new output, and the first frames are eased from the previous buffer's last
 * sample. One overload takes fixed multipliers and the other asks a callback at each grain; the
 * static reportedError flag is shared by both.
 */
using UnityEngine;
using UnityEngine.UI;

namespace box
{
    public static class GranularSynth
    {
        /// <summary>
        /// Writes one sample little-endian at offset. With 1 byte, -1..1 maps to unsigned 0..255,
        /// so 0 gives 127. With 2, 3 or 4 bytes, the float is scaled to a 32-bit pattern and only
        /// its top numBytes bytes are kept, so 16- and 24-bit output is that pattern truncated. Any
        /// other numBytes writes nothing.
        /// </summary>
        private static void FloatToPCM(byte[] PCM, int offset, float in_f, int numBytes)
        {
            if (numBytes == 1) // 1 byte for PCM means it's unsigned
            {
                PCM[offset] = (byte)(((in_f * 0.5f) + 0.5f) * 255f);
                return;
            }
            else // else it's signed. Signed for PCM 16 etc is using two's complement form
            {
                uint i;
                // Negative values scale by 2^31 and positive ones by 2^31-1, following the uneven
                // two's-complement range.
                if (in_f < 0)
                    i = (uint)(in_f * 2147483648);
                else
                    i = (uint)(in_f * 2147483647.0);

                switch (numBytes)
                {
                    case 4:
                        PCM[offset + 3] = (byte)((i >> 24) & 0xFF);
                        PCM[offset + 2] = (byte)((i >> 16) & 0xFF);
                        PCM[offset + 1] = (byte)((i >> 8) & 0xFF);
                        PCM[offset + 0] = (byte)(i & 0xFF);
                        break;
                    case 3:
                        PCM[offset + 2] = (byte)((i >> 24) & 0xFF);
                        PCM[offset + 1] = (byte)((i >> 16) & 0xFF);
                        PCM[offset + 0] = (byte)((i >> 8) & 0xFF);
                        break;
                    case 2:
                        PCM[offset + 1] = (byte)((i >> 24) & 0xFF);
                        PCM[offset + 0] = (byte)((i >> 16) & 0xFF);
                        break;
                }
            }
        }

        /// <summary>
        /// Inverse of FloatToPCM. The numBytes bytes are placed in the top of a 32-bit word, so
        /// every width shares bit 31 as the sign and one scale. Negatives are reinterpreted as int
        /// and divided by 2^31, others by 2^31-1. Example: 2-byte 0x00 0x40 builds 0x40000000,
        /// about 0.5; 1-byte 255 gives 1 and 0 gives -1.
        /// </summary>
        private static void PCMToFloat(out float o, byte[] PCM, int offset, int numBytes)
        {
            if (numBytes == 1) // 1 byte for PCM means it's unsigned
            {
                o = ((float)PCM[offset] / 255f - 0.5f) * 2f;
                return;
            }
            else // else it's signed. Signed for PCM 16 etc is using two's complement form
            {
                uint i_unsigned = 0;

                switch (numBytes)
                {
                    case 4:
                        i_unsigned = (uint)((PCM[offset + 3] << 24) + (PCM[offset + 2] << 16) + (PCM[offset + 1] << 8) + (PCM[offset + 0]));
                        break;
                    case 3:
                        i_unsigned = (uint)((PCM[offset + 2] << 24) + (PCM[offset + 1] << 16) + (PCM[offset + 0] << 8));
                        break;
                    case 2:
                        i_unsigned = (uint)((PCM[offset + 1] << 24) + (PCM[offset + 0] << 16));
                        break;
                }

                if ((i_unsigned & 0x80000000) > 0)
                    o = (int)i_unsigned / 2147483648.0f;
                else
                    o = ((float)i_unsigned / 2147483647.0f);
            }
        }

        /// <summary>
        /// Converts every sample to interleaved PCM bytes with FloatToPCM and opens the file in
        /// Create mode. Logs and returns false if the file cannot be opened.
        /// </summary>
        private static bool WriteWaveFile(string fileName, float[] dataFloat, ushort numChannels, uint sampleRate, ushort numBytes)
        {
            byte[] data = new byte[dataFloat.Length * numBytes];
            for (int i = 0; i < dataFloat.Length; ++i)
            {
                FloatToPCM(data, i * numBytes, dataFloat[i], numBytes);
            }

            uint subChunk2Size = (uint)data.Length;
            ushort bitsPerSample = (ushort)(numBytes * 8);

            System.IO.FileStream f;
            try
            {
                f = new System.IO.FileStream(fileName, System.IO.FileMode.Create, System.IO.FileAccess.Write);
            }
            catch (System.Exception)
            {
                Debug.Log("[-----ERROR-----] Could not open " + fileName + " for writing.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Loads a whole file; on any exception, data is null and the result is false.
        /// </summary>
        private static bool ReadFileIntoMemory(string fileName, out byte[] data)
        {
            try
            {
                data = System.IO.File.ReadAllBytes(fileName);
            }
            catch(System.Exception)
            {
                data = null;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Catmull-Rom cubic through B at t=0 and C at t=1, with slopes taken from the neighbours A
        /// and D. At t=1 the coefficients sum to exactly C, so adjacent segments join without a
        /// jump.
        /// </summary>
        private static float CubicHermite(float A, float B, float C, float D, float t)
        {
            float aa = (-(A) / 2.0f + (3.0f * B) / 2.0f - (3.0f * C) / 2.0f + (D) / 2.0f);
            float bb = (A - (5.0f * B) / 2.0f + (2.0f * C) - (D) / 2.0f);
            float cc = (-(A) / 2.0f + (C) / 2.0f);
            float dd = B;
            return aa * t * t * t + bb * t * t + cc * t + dd;
        }

        /// <summary>
        /// Interpolates one channel at a fractional frame position from four surrounding frames.
        /// Each frame index becomes an interleaved index by frame*numChannels+channel. At frame 0
        /// the left neighbour repeats frame 0, and near the end each index is clamped to the last
        /// array element. Example: sampleFloat 2.25, 2 channels, channel 1 uses frames 1..4, which
        /// are indices 3,5,7,9, at t=0.25.
        /// </summary>
        private static float SampleChannelFractional(float[] input, float sampleFloat, ushort channel, ushort numChannels)
        {
            int preInt = (int)sampleFloat;
            float fractional = sampleFloat - Mathf.Floor(sampleFloat);

            int indexFirst = preInt > 0 ? preInt - 1 : preInt;
            int indexSecond = preInt;
            int indexThird = preInt + 1;
            int indexFourth = preInt + 2;

            indexFirst = indexFirst * numChannels + channel;
            indexSecond = indexSecond * numChannels + channel;
            indexThird = indexThird * numChannels + channel;
            indexFourth = indexFourth * numChannels + channel;
            indexFirst = Mathf.Min(indexFirst, input.Length - 1);
            indexSecond = Mathf.Min(indexSecond, input.Length - 1);
            indexThird = Mathf.Min(indexThird, input.Length - 1);
            indexFourth = Mathf.Min(indexFourth, input.Length - 1);

            return CubicHermite(input[indexFirst], input[indexSecond], input[indexThird], input[indexFourth], fractional);
        }

        /// <summary>
        /// Stretches audio by plain resampling, so pitch moves with length. Output frame k reads
        /// the input position totalSamples*k/(outputSamples-1), so the last output frame reads
        /// position totalSamples, which is clamped. Example: 100 frames at multiplier 2 give 200
        /// frames, and frame 199 reads position 100.
        /// </summary>
        public static void TimeAdjust(float[] input, out float[] output, ushort numChannels, float timeMultiplier)
        {
            int totalSamples = input.Length / numChannels;
            int outputSamples = (int)(totalSamples * timeMultiplier);
            output = new float[outputSamples * numChannels];
            for (int outputSampleIndex = 0; outputSampleIndex < outputSamples; ++outputSampleIndex)
            {
                float fraction = outputSampleIndex / (float)(outputSamples - 1);
                float sampleFloat = totalSamples * fraction;
                for (ushort channel = 0; channel < numChannels; ++channel)
                {
                    output[(outputSampleIndex * numChannels) + channel] = SampleChannelFractional(input, sampleFloat, channel, numChannels);
                }
            }
        }

        /// <summary>
        /// Set the first time the cross-fade warning is logged and never cleared here, so that
        /// warning appears at most once across all calls and both overloads.
        /// </summary>
        static bool reportedError = false;
        /// <summary>
        /// Adds one grain into the output starting at output frame outputSampleIndex. It reads
        /// input frames grainStart, grainStart+pitchMultiplier, and so on, below
        /// grainStart+grainSize, so pitch 2 writes half as many frames and pitch 0.5 twice as many.
        /// Samples are summed, not assigned, which lets overlapping fade-out and fade-in copies
        /// mix. Returns the frames written, which callers add to their write position.
        /// </summary>
        private static int SplatGrainToOutput(
            float[] input, float[] output, float[] future_output, ushort numChannels,
            int grainStart, int grainSize, int outputSampleIndex, ECrossFade crossFade, int crossFadeSize, float pitchMultiplier, bool isFinalGrain)
        {
            int numSamplesWritten = 0;

            int outputIndex = outputSampleIndex * numChannels;

            // A zero fade length would divide by zero in the fade ramp below, so after logging it
            // is forced to 1.
            if (crossFadeSize == 0)
            {
                Log.Err("crossFadeSize is 0!");
                crossFadeSize = 1;
            }

            float[] current_output = output;
            int current_output_offset = 0;
            for (float i = 0; i < grainSize; i += pitchMultiplier, ++numSamplesWritten)
            {
                // When the next frame would pass the end of output, writing moves to
                // future_output, and current_output_offset turns indices into positions within it.
                // Once future_output is also full, the grain stops early.
                if (outputIndex + numChannels > current_output_offset + current_output.Length)
                {
                    if (current_output == output)
                    {
                        current_output = future_output;
                        current_output_offset = output.Length;
                    }
                    else
                        break;
                }

                float inputSampleIndex = grainStart + i;
                if (((int)inputSampleIndex) * numChannels + numChannels > input.Length) // hit the end of input audio!
                    break;

                // multiplier to "fade out"
                float outMultiplier = 1f;
                // The ramp runs over the first crossFadeSize steps of i, which counts input frames
                // rather than output frames, and stays at 1 afterwards; Out mirrors it. Example:
                // crossFadeSize 4, i=1 gives In 0.25 and Out 0.75; from i=4 on, In is 1 and Out is
                // 0.
                if (crossFade != ECrossFade.None)
                {
                    if (i <= crossFadeSize)
                        outMultiplier = i / crossFadeSize;

                    if (crossFade == ECrossFade.Out)
                        outMultiplier = 1f - outMultiplier;
                }

                for (ushort channel = 0; channel < numChannels; ++channel)
                {
                    current_output[outputIndex + channel - current_output_offset] += SampleChannelFractional(input, inputSampleIndex, channel, numChannels) * outMultiplier;
                }
                outputIndex += numChannels;
            }

            // Warns when a non-final grain wrote fewer frames than the fade length, so its ramp
            // never completed.
            if (!isFinalGrain && crossFadeSize > numSamplesWritten && !reportedError)
            {
                Debug.Log("[-----ERROR-----] cross fade is longer than a grain size! (error only reported once)\n");
                reportedError = true;
            }

            return numSamplesWritten;
        }

        /// <summary>
        /// Chooses the gain ramp in SplatGrainToOutput: None adds at full gain, In rises from 0 to
        /// 1, and Out falls from 1 to 0 and then adds nothing.
        /// </summary>
        public enum ECrossFade
        {
            None,   // grain n
            In,     // grain n
            Out     // grain n-1
        };

        /// <summary>
        /// Given a time in seconds, returns the time and pitch multipliers for one grain. The
        /// callback overload calls it once per grain in each of its two passes.
        /// </summary>
        public delegate void Callback(float time, out float timeMultiplier, out float pitchMultiplier);

        /// <summary>
        /// Fixed-multiplier version. Output and future_output are both totalSamples*timeMultiplier
        /// frames long. For each grain, the output window ends at (grain end)*timeMultiplier, and
        /// copies of the grain are added until the write position reaches that end. Stretching
        /// therefore repeats grains, while pitchMultiplier only sets each copy's read step. Needs
        /// old_future_output non-null and old_output_last_sample holding at least numChannels
        /// values.
        /// </summary>
        public static void GranularTimePitchAdjust(
                float[] input,
                float[] old_output_last_sample,
                out float[] output,
                float[] old_future_output,
                out float[] future_output,
                ushort numChannels,
                uint sampleRate,
                float timeMultiplier,
                float pitchMultiplier,
                float grainSizeSeconds,
                float crossFadeSeconds)
        {
            // Fade length in frames, e.g. 48000 Hz * 0.01 s = 480.
            int crossFadeSize = (int)(sampleRate * crossFadeSeconds);

            int totalSamples = input.Length / numChannels;
            int outputSamples = (int)(totalSamples * timeMultiplier);
            output = new float[outputSamples * numChannels];
            future_output = new float[outputSamples * numChannels];
            // initializing memory...
            for (int i = 0; i != future_output.Length; ++i)
            {
                future_output[i] = 0f;
                output[i] = 0f;
            }

            // The previous spill is copied, not added, onto the start of output; anything longer
            // than output continues into future_output, and anything beyond both is dropped. New
            // grains are then summed on top.
            int old_output_copy_index = 0;
            for (; old_output_copy_index != output.Length && old_output_copy_index != old_future_output.Length; ++old_output_copy_index)
            {
                output[old_output_copy_index] = old_future_output[old_output_copy_index];
            }
            if (old_output_copy_index == output.Length)
            {
                for (; old_output_copy_index < old_future_output.Length && old_output_copy_index - output.Length < future_output.Length; ++old_output_copy_index)
                {
                    future_output[old_output_copy_index - output.Length] = old_future_output[old_output_copy_index];
                }
            }

            // example: sampleRate = 2 ^^ 4 = 16
            // grainSizeSeconds = 0.5
            // grainSize = 16 * 0.5 = 8
            int grainSize = (int)(sampleRate * grainSizeSeconds);

            // example of time multiplier: timeMultiplier = 5.5
            // 8 * 5.5 = 44
            // useful to calculate "stretchMultiplier" for each new output as a grain is sampled

            // example: totalSamples = 16 * 3 = 48 samples
            // 48 / 8 = 6 grains total
            int numGrains = totalSamples / grainSize;

            // Here the input is copied over the start of output unprocessed, as far as output
            // holds it, and future_output stays zero.
            if (numGrains == 0)
            {
                Log.Err("numGrains is 0! grainSizeSeconds is too large for this buffer of " + input.Length + "samples at " + sampleRate + "Hz sample rate!");
                System.Array.Copy(input, output, Math.MinInt(input.Length, output.Length));
                return;
            }

            // there's leftover "trash" samples
            if (totalSamples % grainSize != 0)
            {
                // but we'll make an extra grain, we could end up with some overlap in
                // later testing, but we'll just accept that because we don't want to
                // lose trash audio samples
                numGrains += 1;
            }

            // outputSampleWindowStart is the next output frame to write; grainNIndexWritten is the
            // grain index last written, -1 before any.
            int outputSampleWindowStart = 0;
            int grainNIndexWritten = -1;

            // M grains
            for (int grainIndex = 0; grainIndex < numGrains; ++grainIndex)
            {
                int grainStart = grainIndex * grainSize;
                // Window end scales the unstretched grain end, e.g. grain 2 of size 8 at
                // multiplier 1.5 ends at (16+8)*1.5 = 36.
                int outputSampleWindowEnd = (int)((grainStart + grainSize) * timeMultiplier);

                // we want to keep splatting grains until we reach the length of unmodified audio

                while (outputSampleWindowStart < outputSampleWindowEnd)
                {
                    // Only used to silence the short-grain warning for the last grain.
                    bool isFinalGrain = (grainIndex == numGrains - 1);
                    // image you have:
                    // X X X X O
                    //         ^ we're at O now
                    //           we want to write new samples until we hit the end of the unmodified audio sample
                    // X X X X O O O O
                    //             ^ we're at O now
                    //               we want to write new samples until we hit the end of the
                    //               unmodified audio sample again with a new consecutive grain

                    // draw each sound wave individually because they're technically different waves
                    // we want to start splatting grains from the start of the sound, but overlap
                    // consecutive grains with an ending-cross fade out and a starting-cross fade in

                    if (grainNIndexWritten == -1 || grainNIndexWritten == grainIndex - 1)
                    {
                        // no cross fade for the first and last grains (shouldn't be any clipping anyway)
                        // or: only write "in" fade after writing "out" fade
                        outputSampleWindowStart += SplatGrainToOutput(input, output, future_output, numChannels, grainStart, grainSize, outputSampleWindowStart, ECrossFade.None, crossFadeSize, pitchMultiplier, isFinalGrain);
                        // If room remains in this grain's window after its full-gain copy, the
                        // else branch fills it: audio from the start of the next grain fades out
                        // while this grain fades in again at the same position, and both are
                        // added.
                        grainNIndexWritten = grainIndex;
                    }
                    else
                    {
                        // write the last "out" fade grain over this set of new grains
                        SplatGrainToOutput(input, output, future_output, numChannels, ((grainNIndexWritten + 1) * grainSize), grainSize, outputSampleWindowStart, ECrossFade.Out, crossFadeSize, pitchMultiplier, isFinalGrain);

                        // and splatter "in" sound on top
                        int numSamplesWritten = SplatGrainToOutput(input, output, future_output, numChannels, grainStart, grainSize, outputSampleWindowStart, ECrossFade.In, crossFadeSize, pitchMultiplier, isFinalGrain);
                        if (numSamplesWritten == 0)
                        {
                            Debug.LogError("numSamplesWritten for cross fade In is 0. outputSampleIndex = " + outputSampleWindowStart + " outputSampleWindowEnd = " + outputSampleWindowEnd);
                            // A zero-length In write means output space or input ran out. Breaking
                            // leaves this window so the while loop cannot spin without advancing;
                            // the next grain is still processed.
                            break;
                        }
                        outputSampleWindowStart += numSamplesWritten;
                        grainNIndexWritten = grainIndex;
                    }
                    
                }
            }

            // once we have written all samples and reach the end of our desired output audio
            // length... we should have a sharp edge that might need smoothing
            // https://forum.audacityteam.org/t/sliding-and-overlapping-windows/60439
            // ^ this has a way of smoothing it out
            for (int i = 0; i != crossFadeSize; ++i)
            {
                for (int channel = 0; channel != numChannels; ++channel)
                {
                    // smootherstep eases from 0 to 1, so frame 0 equals old_output_last_sample and
                    // the new audio is fully reached by frame crossFadeSize. Output must hold at
                    // least crossFadeSize frames.
                    float frac = i / (float)crossFadeSize;
                    float x = Math.smootherstep(0.0f, 1.0f, frac);
                    int outIndex = i * numChannels + channel;

                    output[outIndex] =
                        Mathf.Lerp(old_output_last_sample[channel], output[outIndex], x);
                }
            }
        }

        /// <summary>
        /// Variable-multiplier version; each grain's multipliers come from the callback. The time
        /// passed is starting_sample_index plus the output frames laid out before this grain, in
        /// seconds. A first pass only sums the grain lengths to size the buffers, and the second
        /// pass asks again at the same times to place the grains. The callback must give the same
        /// answers for the same time, or the window ends will not match the buffer size.
        /// </summary>
        public static void GranularTimePitchAdjust(
                float[] input,
                float[] old_output_last_sample,
                out float[] output,
                float[] old_future_output,
                out float[] future_output,
                ushort numChannels,
                uint sampleRate,
                float grainSizeSeconds,
                float crossFadeSeconds,
                Callback callback,
                uint starting_sample_index = 0)
        {
            int crossFadeSize = (int)(sampleRate * crossFadeSeconds);

            int totalSamples = input.Length / numChannels;
            int grainSize = (int)(sampleRate * grainSizeSeconds);
            int numGrains = totalSamples / grainSize;

            // Unlike the fixed overload, output is a clone of the input and future_output is a
            // single zero, so the next call carries over only that zero.
            if (numGrains == 0)
            {
                Log.Err("numGrains is 0! grainSizeSeconds is too large for this buffer of " + input.Length + "samples at " + sampleRate + "Hz sample rate!");
                output = (float[])input.Clone();
                future_output = new float[1];
                future_output[0] = 0f;
                return;
            }

            // there's leftover "trash" samples, make an extra grain for them
            if (totalSamples % grainSize != 0)
            {
                numGrains += 1;
            }

            // the multipliers may change per grain, so the output length is summed up first
            int outputSamples = 0;
            for (int grainIndex = 0; grainIndex < numGrains; ++grainIndex)
            {
                int grainStart = grainIndex * grainSize;
                int grainEnd = grainStart + grainSize;
                // The last, partial grain is clamped to the frames that exist, e.g. 50 frames with
                // grain 16: grain 3 covers 48..50, length 2.
                grainEnd = Math.MinInt(grainEnd, totalSamples);
                int grainLength = grainEnd - grainStart;

                float timeMultiplier = 1f;
                float pitchMultiplier = 1f;
                // Time for this grain is the input-frame offset plus the stretched lengths of
                // earlier grains.
                uint sampleIndex = starting_sample_index + (uint)outputSamples;
                callback((float)sampleIndex / sampleRate, out timeMultiplier, out pitchMultiplier);
                outputSamples += (int)(grainLength * timeMultiplier);
            }

            output = new float[outputSamples * numChannels];
            future_output = new float[outputSamples * numChannels];
            // initializing memory...
            for (int i = 0; i != future_output.Length; ++i)
            {
                future_output[i] = 0f;
                output[i] = 0f;
            }

            int old_output_copy_index = 0;
            for (; old_output_copy_index != output.Length && old_output_copy_index != old_future_output.Length; ++old_output_copy_index)
            {
                output[old_output_copy_index] = old_future_output[old_output_copy_index];
            }
            if (old_output_copy_index == output.Length)
            {
                for (; old_output_copy_index < old_future_output.Length && old_output_copy_index - output.Length < future_output.Length; ++old_output_copy_index)
                {
                    future_output[old_output_copy_index - output.Length] = old_future_output[old_output_copy_index];
                }
            }

            int outputSampleWindowStart = 0;
            int grainNIndexWritten = -1;
            // Running sum of stretched grain lengths, so each window end depends on every earlier
            // multiplier.
            int outputSampleWindowEnd = 0;

            for (int grainIndex = 0; grainIndex < numGrains; ++grainIndex)
            {
                int grainStart = grainIndex * grainSize;

                float timeMultiplier = 1f;
                float pitchMultiplier = 1f;
                uint sampleIndex = starting_sample_index + (uint)outputSampleWindowEnd;
                callback((float)sampleIndex / sampleRate, out timeMultiplier, out pitchMultiplier);
                // Here the full grainSize is added even for the last, partial grain, so the final
                // window can run past the sized output. SplatGrainToOutput then spills into
                // future_output or stops at the end of input.
                outputSampleWindowEnd += (int)(grainSize * timeMultiplier);

                while (outputSampleWindowStart < outputSampleWindowEnd)
                {
                    bool isFinalGrain = (grainIndex == numGrains - 1);

                    if (grainNIndexWritten == -1 || grainNIndexWritten == grainIndex - 1)
                    {
                        outputSampleWindowStart += SplatGrainToOutput(input, output, future_output, numChannels, grainStart, grainSize, outputSampleWindowStart, ECrossFade.None, crossFadeSize, pitchMultiplier, isFinalGrain);
                        grainNIndexWritten = grainIndex;
                    }
                    else
                    {
                        // write the last "out" fade grain over this set of new grains
                        SplatGrainToOutput(input, output, future_output, numChannels, ((grainNIndexWritten + 1) * grainSize), grainSize, outputSampleWindowStart, ECrossFade.Out, crossFadeSize, pitchMultiplier, isFinalGrain);

                        // and splatter "in" sound on top
                        int numSamplesWritten = SplatGrainToOutput(input, output, future_output, numChannels, grainStart, grainSize, outputSampleWindowStart, ECrossFade.In, crossFadeSize, pitchMultiplier, isFinalGrain);
                        if (numSamplesWritten == 0)
                        {
                            Debug.LogError("numSamplesWritten for cross fade In is 0. outputSampleIndex = " + outputSampleWindowStart + " outputSampleWindowEnd = " + outputSampleWindowEnd);
                            break;
                        }
                        outputSampleWindowStart += numSamplesWritten;
                        grainNIndexWritten = grainIndex;
                    }
                }
            }

            // smooth the edge towards the last sample of the previous output
            for (int i = 0; i != crossFadeSize; ++i)
            {
                for (int channel = 0; channel != numChannels; ++channel)
                {
                    // Same edge easing as the fixed overload.
                    float frac = i / (float)crossFadeSize;
                    float x = Math.smootherstep(0.0f, 1.0f, frac);
                    int outIndex = i * numChannels + channel;

                    output[outIndex] =
                        Mathf.Lerp(old_output_last_sample[channel], output[outIndex], x);
                }
            }
        }
    }
}
