using System;
using System.IO;
using System.Linq;
using System.Text;
using TORDAZA;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    // J17: the AudioSource filters on the engine's audio step, fed by the test's microphone, recorded by AudioOutput; the UI clip pool.
    public class AudioEffectsTests : EngineTest
    {
        static float[] Sine(float amplitude) { return Enumerable.Range(0, 100).Select(i => amplitude * Mathf.Sin(i * Mathf.PI / 50)).ToArray(); }

        // builds an object with an AudioSource, what build adds and an AudioOutput after it; plays the microphone
        // (through Mic when build added one) for the given time; returns the WAV's samples
        float[] Record(string file, float seconds, float[] mic, Action<GameObject> build)
        {
            Microphone.SetDevice("mic", mic);
            GameObject go = null;
            Host.BuildScene(() => { go = new GameObject(file); go.AddComponent<AudioSource>(); build(go); go.AddComponent<AudioOutput>().out_path = file; });
            Host.Frame(DT);
            Mic m = go.GetComponent<Mic>();
            if (m != null) m.StartMic();
            Run(seconds);
            if (m != null) { m.StopMic(); Assert.False(go.GetComponent<AudioSource>().isPlaying); }
            Object.Destroy(go);
            Host.Frame(DT);
            Microphone.SetDevice(null, null);
            byte[] wav = File.ReadAllBytes(Path.Combine(persistent, file));
            Assert.Equal("RIFF", Encoding.ASCII.GetString(wav, 0, 4));
            Assert.Equal(wav.Length - 8, BitConverter.ToInt32(wav, 4));
            Assert.Equal("WAVEfmt ", Encoding.ASCII.GetString(wav, 8, 8));
            // This is the fmt chunk size 16, PCM with 1 channel (0x10001), 48000 Hz, 96000 bytes/s
            // (48000 × 2) and align 2 with 16 bits (0x100002).
            Assert.Equal(new[] { 16, 0x10001, 48000, 96000, 0x100002 }, Enumerable.Range(0, 5).Select(i => BitConverter.ToInt32(wav, 16 + 4 * i)));
            Assert.Equal("data", Encoding.ASCII.GetString(wav, 36, 4));
            Assert.Equal(wav.Length - 44, BitConverter.ToInt32(wav, 40));
            // The 16-bit samples are scaled back by 32767, so a full-scale sample reads as 1.
            return Enumerable.Range(0, (wav.Length - 44) / 2).Select(i => BitConverter.ToInt16(wav, 44 + 2 * i) / 32767f).ToArray();
        }

        static void Near(double[] expected, params float[] actual)
        {
            for (int i = 0; i < expected.Length; i++) Assert.Equal(expected[i], actual[i], 0.0005);
        }

        static int Crossings(float[] y, int from, int to)
        {
            int n = 0;
            // Sign changes between samples from and to - 1, so a pure tone gives two crossings per
            // period.
            for (int i = from + 1; i < to; i++) if ((y[i - 1] < 0) != (y[i] < 0)) n++;
            return n;
        }

        [Fact]
        public void FiltersRecorderAndClipPool()
        {
            var dc = new float[] { 0.2f };
            float[] y = Record("damped.wav", 0.5f, dc, go => { go.AddComponent<Mic>(); go.AddComponent<AudioEffectExpDamped>().decay_time = 10f / 44100; });
            Near(new[] { 0.1, 0.15, 0.2 }, y[0], y[1], y.Last()); // y[n] = 0.25 (x + x) + m y[n-1], m = 0.5 (halved on 2 channels, recorded as their sum)
            y = Record("cos.wav", 0.5f, new[] { 0.025f }, go => { go.AddComponent<Mic>(); go.AddComponent<AudioEffectExpDampedCos>(); });
            Near(new[] { 0.0125, 0.773, 0.773 }, y[0], y[299], y.Last()); // 0.25 (x + x) times the sum of the 300 taps
            y = Record("granular.wav", 1f, Sine(0.4f), go => { go.AddComponent<Mic>(); var g = go.AddComponent<AudioEffectGranularSynth>(); g.grain_size_sec = 0.005f; g.cross_fade_seconds = 0.001f; });
            Assert.InRange(Crossings(y, 0, 48000), 400, 470); // 441 Hz an octave lower
            float[] synth = Record("micsynth.wav", 1f, Sine(0.4f), go => { var g = go.AddComponent<MicSynth>(); g.grain_size_sec = 0.005f; g.cross_fade_seconds = 0.001f; });
            // MicSynth alone must record exactly what Mic with the granular filter records under
            // the same grain settings.
            Assert.Equal(y, synth.Take(y.Length));
            y = Record("gcos.wav", 1f, Sine(0.4f), go => { go.AddComponent<Mic>(); var g = go.AddComponent<AudioEffectGranularSynthCos>(); g.grain_size_sec = 0.005f; g.cross_fade_seconds = 0.001f; g.pitch_multiplier_min = 0.5f; g.pitch_multiplier_max = 1.5f; });
            // At 48000 samples/s, the first 0.1 s and the span from 0.45 to 0.55 s give different
            // crossing counts, so the pitch moves within 0.5 to 1.5 over time.
            Assert.InRange(Crossings(y, 0, 4800), 120, 140);
            Assert.InRange(Crossings(y, 21600, 26400), 40, 50);
            y = Record("norm.wav", 1.5f, Sine(0.125f), go => { go.AddComponent<Mic>(); go.AddComponent<AudioEffectNormalize>().threshold_max = 0.5f; });
            Near(new[] { 0.25, 0.9128 }, y.Take(40000).Max(), y.Skip(50000).Max()); // peak 0.25 blended toward 1 by smootherstep(0.1, 0.5, 0.25) on each channel, recorded as their sum
            y = Record("norm48.wav", 1.5f, Sine(0.125f), go => { go.AddComponent<Mic>(); var n = go.AddComponent<AudioEffectNormalize>(); n.threshold_max = 0.5f; n.sample_rate = 48000; });
            Near(new[] { 0.25, 0.9128 }, y.Take(45000).Max(), y.Skip(50000).Max()); // a window of 48000 samples
            y = Record("loud.wav", 0.2f, new[] { 0.6f }, go => go.AddComponent<Mic>());
            Near(new[] { 1.0 }, y.Last()); // 0.6 on each channel is clipped, not wrapped
            var groups = new[] { new AudioMixerGroup(), new AudioMixerGroup() };
            AudioSource src = null;
            y = Record("mix.wav", 2.1f, dc, go => { src = go.GetComponent<AudioSource>(); var m = go.AddComponent<MicMix>(); m.GroupEffects = groups; m.auto_loop_effects = true; });
            // Within 2.1 s, auto_loop_effects has moved the source on to the second group.
            Assert.Same(groups[1], src.outputAudioMixerGroup);
            Near(new[] { 0.4 }, y.Last());

            // Each clip is 0.1 s (4800 samples at 48 kHz), so all have ended by the 0.3 s run
            // below.
            AudioClip button = AudioClip.Create("Button", 4800, 1, 48000, false), wood = AudioClip.Create("Wood", 4800, 1, 48000, false), wood2 = AudioClip.Create("Wood2", 4800, 1, 48000, false);
            Sounds sounds = null;
            SoundOnTrigger trigger = null;
            Collider floor = null;
            Host.BuildScene(() =>
            {
                sounds = new GameObject("Sounds").AddComponent<Sounds>();
                sounds.clips.SafeAdd("Button", button);
                sounds.sounds = new[] { new Sounds.Sound { Name = "Wood", clips = new[] { wood, wood2 }, pitch = new Vector2(0.1f, 0.2f), volume = Vector2.one, volumeScale = 0.5f } };
                trigger = new GameObject("Door").AddComponent<SoundOnTrigger>();
                floor = new GameObject("Floor") { tag = "Wood" }.AddComponent<Collider>();
            });
            Host.Frame(DT);
            Assert.True(trigger.GetComponent<Collider>().isTrigger && trigger.GetComponent<Rigidbody>().isKinematic);
            AudioSource a = Sounds.PlayClip("Button");
            Assert.True(a.clip == button && a.isPlaying);
            // Three entries against a floor tagged Wood pick the Wood sound at random. The test
            // needs at least one of them to play wood2.
            for (int i = 0; i < 3; i++) trigger.SendMessage("OnTriggerEnter", floor);
            AudioSource b = sounds.GetComponents<AudioSource>().First(s => s.clip == wood2); // a random clip, the last one too
            Assert.True(b.isPlaying && b != a && b.volume == 0.5f);
            // 1 plus the sound's pitch range of 0.1 to 0.2.
            Assert.InRange(b.pitch, 1.1f, 1.2f);
            Assert.Equal(6, sounds.GetComponents<AudioSource>().Length);
            // the 3D pool is four sources of its own, on children of the pool's object
            Assert.Equal(4, sounds.sources_3d.Length);
            Assert.All(sounds.sources_3d, s => Assert.Same(sounds.transform, s.transform.parent));
            Run(0.3f);
            // Finished pool sources give their clips back.
            Assert.True(a.clip == null && b.clip == null);
        }

        [Fact]
        public void FiltersMixBothChannelsAndStartWithoutAMicrophone()
        {
            // a stereo clip with the sine on the left only is mixed as one with half of it on each side
            Action<GameObject, float, float> play = (go, left, right) =>
            {
                AudioClip c = AudioClip.Create("sine", 100, 2, 48000, false);
                // The samples are interleaved stereo frames, left then right.
                c.SetData(Sine(1f).SelectMany(v => new[] { left * v, right * v }).ToArray(), 0);
                AudioSource s = go.GetComponent<AudioSource>();
                s.clip = c;
                s.loop = true;
                s.Play();
            };
            var filters = new Action<GameObject>[] {
                go => { },
                go => go.AddComponent<AudioEffectExpDamped>(),
                go => go.AddComponent<AudioEffectExpDampedCos>(),
                go => { var g = go.AddComponent<AudioEffectGranularSynth>(); g.grain_size_sec = 0.005f; g.cross_fade_seconds = 0.001f; },
                go => { var g = go.AddComponent<AudioEffectGranularSynthCos>(); g.grain_size_sec = 0.005f; g.cross_fade_seconds = 0.001f; },
                go => go.AddComponent<AudioEffectNormalize>().threshold_max = 0.5f,
            };
            foreach (Action<GameObject> filter in filters)
            {
                // At 0.1 on each side, or 0.2 on the left alone, the mix must be the same, and
                // each recording must be identical sample for sample. Max over 0.15 shows the
                // signal passed the filter.
                float[] both = Record("both.wav", 1.2f, null, go => { play(go, 0.1f, 0.1f); filter(go); });
                Assert.InRange(both.Max(), 0.15f, 1f);
                Assert.Equal(both, Record("left.wav", 1.2f, null, go => { play(go, 0.2f, 0f); filter(go); }));
            }

            // with no microphone, the rigs that start it themselves go on without it
            Host.BuildScene(() =>
            {
                new GameObject("mix").AddComponent<AudioSource>().gameObject.AddComponent<MicMix>();
                new GameObject("synth").AddComponent<AudioSource>().gameObject.AddComponent<MicSynth>();
            });
            // On a background thread with a 5 s Join, a frame that waits on a missing microphone
            // fails the test instead of hanging it.
            var start = new System.Threading.Thread(() => Host.Frame(DT)) { IsBackground = true };
            start.Start();
            Assert.True(start.Join(5000));
        }
    }
}
