/*
 * Mono damping filter for the attached AudioSource. Each audio callback sums the channels into one
 * signal, scales it by attenuation and runs it through a one-pole feedback filter y[n] = x[n] +
 * m·y[n-1]. It then writes an equal share of the result back to every channel. Until Start runs
 * ComputeData, m stays 0 and the filter only passes the scaled signal through. The last output
 * sample is kept between callbacks so the decay carries across buffer boundaries.
 */
using System;
using UnityEngine;

namespace Game {
    [RequireComponent(typeof(AudioSource))]
    public class AudioEffectExpDamped : MonoBehaviour {
        public uint sample_rate = 44100;
        public float decay_time = 0.005f;
        public float attenuation = 0.25f;

        private AudioSource audio_source;

        private float lambda;
        private float m;

        /// <summary>
        /// Holds the final filtered sample of the previous buffer; one slot is enough because the
        /// filter runs on a single downmixed channel.
        /// </summary>
        private float[] old_output_last = new float[1];

        void Start() {
            if (this.audio_source == null) {
                this.audio_source = this.GetComponent<AudioSource>();
            }
            ComputeData(this.sample_rate, this.decay_time);
        }

        void Update() {

        }

        void OnAudioFilterRead(float[] data, int channels) {
            int N = data.Length / channels;
            float[] original = new float[N];
            for (int i = 0; i != N; i++) {
                original[i] = 0;
                for (int j = 0; j < channels; j++) {
                    original[i] += data[i * channels + j];
                }
                original[i] *= this.attenuation;
            }

            float[] output;

            // The channel count of 1 matches the mono buffer built above, so output has exactly N
            // samples.
            this.ApplyEffect(original, this.old_output_last, out output, 1, this.m);


            for (int i = 0; i != N; i++) {
                for (int j = 0; j < channels; j++) {
                    // Dividing by the channel count offsets the summing done in the downmix.
                    data[i * channels + j] = output[i] * (1.0f / channels);
                }
            }
        }

        /// <summary>
        /// With the defaults 44100 and 0.005, lambda is about 1386 and deltaT about 0.0000227, giving
        /// m ≈ 0.969. Positive inputs keep m between 0 and 1.
        /// </summary>
        void ComputeData(float sample_rate, float decay_time) {
            // ln(1024) makes the impulse response fall to 1/1024 of its start after decay_time
            // seconds, since exp(-ln(1024)/decay_time · decay_time) = 1/1024.
            float base_lambda = (float)System.Math.Log(1024);
            float lambda = base_lambda / decay_time;
            float deltaT = 1.0f / sample_rate;
            this.m = Mathf.Exp(-lambda * deltaT);
        }

        void ApplyEffect(float[] input, float[] old_output_last_sample,out float[] output, int numChannels, float m) {
            int N = input.Length / numChannels;
            output = new float[N * numChannels];
            for (int n = 0; n != output.Length; n++) {
                output[n] = 0;
            }
            for (int n = 0; n != input.Length; n++) {
                for (int nc = 0; nc != numChannels; nc++) {
                    float y = input[n * numChannels + nc];
                    // The first sample of a buffer feeds back from the value stored at the end of
                    // the previous call, not from zero.
                    float last_y_tmp = (n == 0) ? old_output_last_sample[nc] : output[(n - 1) * numChannels + nc];
                    output[n * numChannels + nc] = y + m * (last_y_tmp);
                }
            }
            for (int n = 0; n != numChannels; n++) {
                old_output_last_sample[n] = output[input.Length - numChannels + n];
            }
        }
    }
}
