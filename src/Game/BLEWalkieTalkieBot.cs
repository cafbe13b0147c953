/*
 * Streams the audio heard by this object's AudioSource to a BLE device. While a device is set,
 * each audio callback downmixes to mono, resamples to 4000 Hz, cuts the result into 40-sample
 * frames and hands each full frame to the device to encode and send. Samples that don't fill a
 * frame are carried into the next callback. The sound comes either from a Mic component
 * (PlayMic/StopMic) or from a one-shot clip in Resources (StartSampleSfx), which a coroutine ends
 * after the clip's length. Local playback is silenced unless debug_listen is set, and an optional
 * ADPCM round trip writes codec output into the buffer.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Game {

	[RequireComponent(typeof(AudioSource))]
    public class BLEWalkieTalkieBot : MonoBehaviour {

        /// <summary>
        /// Non-null while encoding; the audio callback checks it to decide whether to stream at
        /// all.
        /// </summary>
        private BLE.DeviceBLE device;

        private int sample_rate;

        public bool debug_listen;
        private bool debug_adpcm;


        box.ADPCM adpcm = new box.ADPCM();
        private float waitAudioSfx = 2.0f;

        /// <summary>
        /// Holds the tail of resampled audio that did not fill a 40-sample frame; 39 slots suffice
        /// because a tail is always shorter than a frame.
        /// </summary>
        float[] remaining_8kHz_samples = new float[40 - 1];
        private int remaining_8kHz_samples_count;

        public BLEWalkieTalkieBot() {

        }

        void Start() {
            // Read here because the callback divides by this rate when resampling.
            this.sample_rate = AudioSettings.outputSampleRate;
        }

        void Update() {

        }

        /// <summary>
        /// A null device leaves any current device in place.
        /// </summary>
        public void StartEncode(BLE.DeviceBLE d) {
            if (d != null) {
                this.device = d;
                Debug.Log("StartEncode DeviceBLE");
            }
        }

        public void StopEncode() {
            Debug.Log("::StopEncode");
            this.device = null;
        }

        /// <summary>
        /// Without a Mic component on this object, neither the mic nor encoding is started.
        /// </summary>
        public void PlayMic(BLE.DeviceBLE d) {
            Mic mic = transform.GetComponent<Mic>();
            if (mic == null) {
                return;
            }
            mic.StartMic();

            this.StartEncode(d);
        }

        public void StopMic() {
            Mic mic = transform.GetComponent<Mic>();
            if (mic == null) {
                return;
            }
            mic.StopMic();

            this.StopEncode();
        }

        public void StartSampleSfx(BLE.DeviceBLE d, string fileName) {
            AudioSource audioSource = transform.GetComponent<AudioSource>();
            AudioClip clipToPlay = Resources.Load<AudioClip>("Robot SFX/" + fileName);
            if (clipToPlay != null && audioSource != null) {
                Debug.Log("StartSampleSfx");
                audioSource.volume = 1f;
                audioSource.clip = clipToPlay;
                audioSource.PlayOneShot(clipToPlay);
                // The coroutine waits this long before stopping, so the device gets the whole
                // clip.
                this.waitAudioSfx = clipToPlay.length;

                StartEncode(d);
                StartCoroutine("WaitAndStopAudio");
            }
        }

        /// <summary>
        /// Ends a clip stream: after the wait it stops the source, tells the device to stop audio,
        /// and clears the device so the callback stops sending.
        /// </summary>
        IEnumerator WaitAndStopAudio() {
            AudioSource audio_to_stream = transform.GetComponent<AudioSource>();

            yield return new WaitForSeconds(this.waitAudioSfx);
            audio_to_stream.Stop();
            audio_to_stream.clip = null;

            if (this.device is BLEStarterRobotBot_DeviceBLE) {
                (this.device as BLEStarterRobotBot_DeviceBLE).StopAudio();
            }
            this.StopEncode();
        }


        void OnAudioFilterRead(float[] data, int channels) {
            int k = 0;
            if (this.device != null) {
                int N = data.Length / channels;
                float[] original = new float[N];
                int new_sample_rate = 4000;
                int resamples = (int)((N * (float)new_sample_rate) / this.sample_rate);
                for (int i = 0; i != N; i++) {
                    float avg = 0;
                    for (int j = 0; j != channels; j++) {
                        avg += data[i * channels + j];
                    }
                    original[i] = avg / channels;
                }
                float[] resampled_mic_temp;

                box.GranularSynth.TimeAdjust(original, out resampled_mic_temp, 1, ((1.0f * new_sample_rate) / this.sample_rate));

                float[] resampled_mic = new float[40];

                int n = 0;

                // Leftovers from the previous callback start the new frame.
                for (n = 0; n != remaining_8kHz_samples_count; n++) {
                    resampled_mic[n] = remaining_8kHz_samples[n];
                }
                remaining_8kHz_samples_count = 0;


                int source = 0;

                while (source != resampled_mic_temp.Length) {

                    // A frame is sent only when enough new samples remain to complete it. With 10
                    // carried over and 25 new samples, 0 + 30 > 25, so the else branch stores all
                    // 35 in the leftover buffer.
                    if (source + (40 - n) <= resampled_mic_temp.Length) {
                        int target = n;

                        while (target != 40) {
                            resampled_mic[target] = resampled_mic_temp[source];
                            target++;
                            source++;
                        }
                        // Following frames start empty, since the carry-over has been used.
                        n = 0;



                        // Only this device type receives frames; for others the frame is built and
                        // discarded.
                        if (this.device is BLEStarterRobotBot_DeviceBLE) {
                            (this.device as BLEStarterRobotBot_DeviceBLE).EncodeSendAudio(resampled_mic);
                        }

                        if (this.debug_adpcm) {
                            byte[] encoded = new byte[40 / 2];
                            for (int i = 0; i != 40 / 2; i++) {
                                // Scales each float to a 16-bit range and packs two 4-bit codes
                                // per byte, with the first sample in the low nibble.
                                encoded[i] = (byte)(((adpcm.Encode((int)(resampled_mic[i * 2] * 32767.0f))) & 0x0f));
                                encoded[i] |= (byte)((((adpcm.Encode((int)(resampled_mic[(i * 2) + 1] * 32767.0f))) << 4) & 0xf0));
                            }

                            // Decoded samples overwrite the callback buffer from its start, each
                            // copied to every channel, so a listener hears the codec output.
                            for (int i = 0; i != 40 / 2; i++) {
                                short f1 = adpcm.Decode((byte)(encoded[i] & 0x0f));
                                short f2 = adpcm.Decode((byte)(encoded[i] & 0xf0));
                                for (int j = 0; j != channels; j++) {
                                    data[k * channels + j] = f1 / 32767.0f;
                                }
                                k++;

                                for (int j = 0; j != channels; j++) {
                                    data[k * channels + j] = f2 / 32767.0f;
                                }
                                k++;
                            }
                        }
                    } else {
                        // Keeps the partial frame's start so the next loop pass or callback can
                        // finish it.
                        for (int j = 0; j != n; j++)
                            remaining_8kHz_samples[remaining_8kHz_samples_count++] = resampled_mic[j];

                        for (; source != resampled_mic_temp.Length; source++)
                            remaining_8kHz_samples[remaining_8kHz_samples_count++] = resampled_mic_temp[source];
                    }
                }
            }

            // Zeroing stops the streamed sound from also playing locally.
            if (!debug_listen) {
                for (int i = 0; i != data.Length; i++) {
                    data[i] = 0;
                }
            }
        }
    }
}
