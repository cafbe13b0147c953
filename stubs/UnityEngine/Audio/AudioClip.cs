// Stand-in for Unity: AudioClip, sample data kept in memory (interleaved floats).
using System;
using System.Text;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        internal float[] data;
        AudioClip() { }
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return frequency == 0 ? 0f : (float)samples / frequency; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        }

        // wraps round the end of the clip, as Unity's does
        public bool SetData(float[] data, int offsetSamples)
        {
            if (this.data.Length == 0) return false;
            for (int i = 0; i < data.Length; i++) this.data[(offsetSamples * channels + i) % this.data.Length] = data[i];
            return true;
        }

        // Resources.Load<AudioClip>: a clip from a PCM WAV file's bytes (8/16/24/32-bit int, 32-bit float); null if not one
        internal static AudioClip FromWav(string name, byte[] wav)
        {
            if (wav.Length < 12 || Encoding.ASCII.GetString(wav, 0, 4) != "RIFF" || Encoding.ASCII.GetString(wav, 8, 4) != "WAVE") return null;
            int format = 0, ch = 0, rate = 0, bits = 0;
            for (int p = 12; p + 8 <= wav.Length; )
            {
                string id = Encoding.ASCII.GetString(wav, p, 4);
                int size = BitConverter.ToInt32(wav, p + 4), at = p + 8;
                if (id == "fmt ")
                {
                    format = BitConverter.ToUInt16(wav, at);
                    ch = BitConverter.ToUInt16(wav, at + 2);
                    rate = BitConverter.ToInt32(wav, at + 4);
                    bits = BitConverter.ToUInt16(wav, at + 14);
                    if (format == 0xFFFE) format = BitConverter.ToUInt16(wav, at + 24);
                }
                else if (id == "data" && ch > 0)
                {
                    int bytes = bits / 8, n = Math.Min(size, wav.Length - at) / (bytes * ch);
                    if ((format != 1 && format != 3) || bytes < 1 || bytes > 4 || (format == 3 && bytes != 4)) return null;
                    AudioClip clip = Create(name, n, ch, rate, false);
                    for (int i = 0; i < n * ch; i++)
                    {
                        int q = at + i * bytes;
                        clip.data[i] = format == 3 ? BitConverter.ToSingle(wav, q)
                            : bytes == 1 ? (wav[q] - 128) / 128f
                            : bytes == 2 ? BitConverter.ToInt16(wav, q) / 32768f
                            : bytes == 3 ? ((wav[q] | wav[q + 1] << 8 | wav[q + 2] << 16) << 8 >> 8) / 8388608f
                            : BitConverter.ToInt32(wav, q) / 2147483648f;
                    }
                    return clip;
                }
                p = at + size + (size & 1);
            }
            return null;
        }
    }
}
