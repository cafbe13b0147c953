using UnityEngine;
using UnityEngine.UI;

namespace Game
{
  /// <summary>
  /// Plays the microphone through a fixed granular time and pitch shift.
  /// </summary>
  [RequireComponent( typeof( AudioSource ) )]
	public class MicSynth : MonoBehaviour {

    private AudioSource audio_source;

    /// <summary>
    /// One-element buffers so the first call has a prior tail and a prior last sample to read.
    /// </summary>
    private float[] old_future_output = new float[ 1 ];
    private float[] old_output_last = new float[ 1 ];

    private float[] future_output;
    public uint sample_rate = 44100; //gets overwritten by value from AudioSettings.outputSampleRate
    public float time_multiplier = 1f;
    public float pitch_multiplier = 0.5f;
    public float grain_size_sec = 0.1f;
    public float cross_fade_seconds = 0.02f;

    // use this for initialization
    void Start () {
      ResetRecording();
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

      // The last output sample is passed in and stored after the call so the next block can
      // continue from it.
      box.GranularSynth.GranularTimePitchAdjust( mono_in_data, old_output_last, out mono_out_data, old_future_output, out future_output, 1, sample_rate, time_multiplier, pitch_multiplier, grain_size_sec, cross_fade_seconds );
      // The swap makes this block's tail the next block's input.
      box.UtilityFunctions.Swap( ref old_future_output, ref future_output );
      // Indexing the last element needs a non-empty block.
      old_output_last[ 0 ] = mono_out_data[ mono_out_data.Length -1 ];


      // mono to stereo
      float channel_overlap_attenuation = 1.0f / channels;
      for( int sampleIndex = 0; sampleIndex != sample_count; sampleIndex += 1 ) {
        for( int channelIndex = 0; channelIndex < channels; channelIndex += 1 ) {
          data[ sampleIndex * channels + channelIndex ] = mono_out_data[ sampleIndex ] * channel_overlap_attenuation;
        }
      }
    }

    private void OnApplicationPause( bool pauseStatus ) {
      Debug.Log( "pauseStatus " + pauseStatus );
      if ( !pauseStatus ) {
        // Resuming from pause restarts the microphone; pausing stops playback and the device.
        ResetRecording();
      }else if ( audio_source ) { 
        audio_source.Stop();
        Microphone.End( null );
      }
    }

    private void ResetRecording() {
      if ( audio_source == null ) { audio_source = GetComponent<AudioSource>(); }

      // A 10-second looping clip at sample_rate Hz.
      audio_source.clip = Microphone.Start( null, true, 10, (int)sample_rate );
      audio_source.loop = true;
      // Busy-waits on the main thread until the device reports data, so playback does not start on
      // an empty clip; with no microphone Start gives no clip and there is nothing to wait for.
      while ( audio_source.clip != null && Microphone.GetPosition(null) <= 0){}
      audio_source.Play();
    }
	}
}
