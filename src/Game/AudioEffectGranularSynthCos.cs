/*
 * Sends each block through the same mono path into box.GranularSynth.GranularTimePitchAdjust, but
 * the time and pitch multipliers come from cos_callback, which the synth calls with a time value.
 * starting_sample_index grows by each block's length and is passed in, so those calls keep
 * counting across blocks instead of starting again from zero. The output tail and the last output
 * sample carry between blocks as in the other granular effects.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

namespace Game
{
  [RequireComponent( typeof( AudioSource ) )]
	public class AudioEffectGranularSynthCos : MonoBehaviour {

    private AudioSource audio_source;

    private float[] old_future_output = new float[ 1 ];
    private float[] old_output_last = new float[ 1 ];

    private float[] future_output;
    /// <summary>
    /// Running count of mono output samples produced so far; it is the offset for the next block.
    /// </summary>
    private uint starting_sample_index = 0;
    public uint sample_rate = 44100; //gets overwritten by value from AudioSettings.outputSampleRate
    public float pitch_multiplier_min = 0.9f;
    public float pitch_multiplier_max = 1.1f;
    public float grain_size_sec = 0.1f;
    public float cross_fade_seconds = 0.02f;
    public float cos_frequency = 1f;

    // use this for initialization
    void Start () {
      if ( audio_source == null ) { audio_source = GetComponent<AudioSource>(); }
    }

    // update is called once per frame
    void Update () {
	  }

    void OnAudioFilterRead( float[] data, int channels ) {
      int sample_count = data.Length / channels;

      // stereo to mono
      float[] mono_in_data = new float[ sample_count ];
      for( int sample_index = 0; sample_index != sample_count; sample_index += 1 ) {
        mono_in_data[ sample_index ] = 0;
        for( int channel_index = 0; channel_index < channels; channel_index += 1 ) {
          mono_in_data[ sample_index ] += data[ sample_index * channels + channel_index ];
        }
      }

      float[] mono_out_data;

      box.GranularSynth.Callback callback = new box.GranularSynth.Callback( cos_callback );

      box.GranularSynth.GranularTimePitchAdjust( mono_in_data, old_output_last, out mono_out_data,
        old_future_output, out future_output,
        1, sample_rate, grain_size_sec, cross_fade_seconds, callback, starting_sample_index );
      // Grows by the mono block length, for example 1024 for a 1024-frame block, whatever the
      // channel count.
      starting_sample_index += (uint)mono_out_data.Length;

      box.UtilityFunctions.Swap( ref old_future_output, ref future_output );
      old_output_last[ 0 ] = mono_out_data[ mono_out_data.Length -1 ];


      // mono to stereo
      float channel_overlap_attenuation = 1.0f / channels;
      for( int sampleIndex = 0; sampleIndex != sample_count; sampleIndex += 1 ) {
        for( int channelIndex = 0; channelIndex < channels; channelIndex += 1 ) {
          data[ sampleIndex * channels + channelIndex ] = mono_out_data[ sampleIndex ] * channel_overlap_attenuation;
        }
      }
    }

    /// <summary>
    /// Leaves time unchanged, because tm is always 1, and varies pitch with a cosine at
    /// cos_frequency cycles per unit of the time argument.
    /// </summary>
    void cos_callback( float time, out float tm, out float pm ) {
      tm = 1.0f;
      // Maps the Cos01 value linearly onto the span: 0 gives pitch_multiplier_min and 1 gives
      // pitch_multiplier_max, so with the defaults 0.5 gives 1.0.
      pm = pitch_multiplier_min + box.Math.Cos01( cos_frequency * 2 * Mathf.PI * time ) * (pitch_multiplier_max - pitch_multiplier_min);
    }
	}
}
