// Stand-in for Unity: Microphone. There is no device unless a test installs one with SetDevice; while it records,
// each frame writes that frame's length of the device's samples into the clip Start returned.
using System;

namespace UnityEngine
{
    public static class Microphone
    {
        static string device;
        static float[] input;
        static long read;
        static AudioClip clip;
        static bool looping;
        static int position;
        static double clock;

        public static string[] devices { get { return device == null ? new string[0] : new[] { device }; } }

        // test API: installs the one microphone, named name, whose input is samples, repeated; name null removes it
        public static void SetDevice(string name, float[] samples)
        {
            End(null);
            device = name;
            input = samples ?? new float[0];
            read = 0;
        }

        // deviceName null is the default (the one) device; the device's first 10 ms buffer arrives at once
        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            if (device == null || (deviceName != null && deviceName != device)) { Debug.LogError("Microphone: no such device"); return null; }
            clip = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
            looping = loop;
            position = 0;
            clock = 0;
            Write(frequency / 100);
            return clip;
        }

        public static int GetPosition(string deviceName) { return clip == null ? 0 : position; }

        public static void End(string deviceName) { clip = null; }

        // called by AudioSource.MixFrame each frame
        internal static void Capture(float dt)
        {
            if (clip == null) return;
            long from = (long)Math.Round(clock * clip.frequency);
            clock += dt;
            Write((int)((long)Math.Round(clock * clip.frequency) - from));
        }

        static void Write(int n)
        {
            for (int i = 0; i < n && clip != null; i++)
            {
                clip.data[position++] = input.Length == 0 ? 0f : input[read++ % input.Length];
                if (position == clip.samples) { if (looping) position = 0; else clip = null; }
            }
        }
    }
}
