// Stand-in for Unity: AudioSource, AudioListener, AudioSettings. Each frame the host's MixFrame plays every
// playing source into a stereo block of that frame's length at 48000 Hz and hands it to the OnAudioFilterRead
// of the components beside it, then the mix of all sources to those beside the AudioListener, as Unity's audio thread does.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f, pitch = 1f;
        public bool loop, mute, playOnAwake = true;
        public AudioMixerGroup outputAudioMixerGroup;
        public bool isPlaying { get { return playing || shots.Count > 0; } }

        // playback state, not copied by Instantiate
        [NonSerialized] bool playing;
        [NonSerialized] double position; // in clip samples
        [NonSerialized] readonly List<KeyValuePair<AudioClip, double>> shots = new List<KeyValuePair<AudioClip, double>>();
        static readonly List<AudioSource> active = new List<AudioSource>();

        public void Play() { position = 0; playing = true; Track(); }
        public void Stop() { playing = false; position = 0; shots.Clear(); }
        public void PlayOneShot(AudioClip clip) { if (clip != null) { shots.Add(new KeyValuePair<AudioClip, double>(clip, 0)); Track(); } }
        void Track() { if (!active.Contains(this)) active.Add(this); }

        const int Rate = 48000, Channels = 2;
        static double clock;
        static readonly Dictionary<Type, MethodInfo> filters = new Dictionary<Type, MethodInfo>();

        // the audio clock starts again with the host, so a run's blocks repeat
        internal static void Reset() { clock = 0; active.Clear(); }

        // called by Host.Frame once per frame, after LateUpdate: mixes dt seconds of every playing source
        internal static void MixFrame(float dt)
        {
            long from = (long)Math.Round(clock * Rate);
            clock += dt;
            int frames = (int)((long)Math.Round(clock * Rate) - from);
            Microphone.Capture(dt);
            if (frames <= 0) return;
            float[] mix = new float[frames * Channels];
            active.RemoveAll(s => s == null || !s.isPlaying);
            foreach (AudioSource s in active.ToArray())
            {
                if (!s.enabled || !s.gameObject.activeInHierarchy) continue;
                float[] block = new float[frames * Channels];
                float gain = s.mute ? 0f : s.volume;
                if (s.playing && s.clip != null) s.playing = Read(s.clip, ref s.position, s.loop, s.pitch, gain, block);
                for (int i = 0; i < s.shots.Count; i++)
                {
                    double p = s.shots[i].Value;
                    if (Read(s.shots[i].Key, ref p, false, s.pitch, gain, block)) s.shots[i] = new KeyValuePair<AudioClip, double>(s.shots[i].Key, p);
                    else s.shots.RemoveAt(i--);
                }
                if (s.GetComponent<AudioListener>() == null) Filter(s.gameObject, block);
                for (int i = 0; i < mix.Length; i++) mix[i] += block[i];
            }
            foreach (AudioListener l in Object.FindObjectsOfType<AudioListener>())
                if (l.enabled && l.gameObject.activeInHierarchy) Filter(l.gameObject, (float[])mix.Clone());
        }

        // adds the clip from position on, resampled to 48000 Hz by linear interpolation; false once a clip that does not loop has ended
        static bool Read(AudioClip c, ref double position, bool loop, float pitch, float gain, float[] block)
        {
            int n = c.samples, ch = c.channels;
            if (n == 0) return false;
            double step = (double)c.frequency * pitch / Rate;
            for (int i = 0; i < block.Length / Channels; i++, position += step)
            {
                if (position >= n - 1e-6) { if (!loop) { position = 0; return false; } position = Math.Max(0, position - n) % n; }
                int i0 = (int)position, i1 = i0 + 1 < n ? i0 + 1 : loop ? 0 : i0;
                float f = (float)(position - i0);
                for (int k = 0; k < Channels; k++)
                {
                    int kc = Math.Min(k, ch - 1);
                    block[i * Channels + k] += gain * (c.data[i0 * ch + kc] * (1 - f) + c.data[i1 * ch + kc] * f);
                }
            }
            if (position >= n - 1e-6 && !loop) { position = 0; return false; }
            return true;
        }

        // OnAudioFilterRead(float[], int) of each enabled component of the object, in component order
        static void Filter(GameObject go, float[] data)
        {
            foreach (Component c in go.GetComponents<Component>())
            {
                MethodInfo m = FilterOf(c.GetType());
                if (m == null || (c is Behaviour b && !b.enabled)) continue;
                try { m.Invoke(c, new object[] { data, Channels }); }
                catch (TargetInvocationException e) { Debug.LogError(e.InnerException.ToString()); }
            }
        }

        static MethodInfo FilterOf(Type t)
        {
            MethodInfo m;
            if (filters.TryGetValue(t, out m)) return m;
            for (Type u = t; u != null && m == null; u = u.BaseType)
                m = u.GetMethod("OnAudioFilterRead", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, new[] { typeof(float[]), typeof(int) }, null);
            return filters[t] = m;
        }
    }

    public sealed class AudioListener : Behaviour { }

    public sealed class AudioSettings
    {
        public static int outputSampleRate { get { return 48000; } }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
}
