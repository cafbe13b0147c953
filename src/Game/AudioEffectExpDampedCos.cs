/*
 * Mixes each audio block down to mono, scales it by attenuation, convolves it with an
 * exponentially decaying kernel and writes the result back to every channel. Start builds the
 * kernel once. OnAudioFilterRead then calls ApplyEffect for each block, which returns the block's
 * output plus a tail of convolution values that fall past the block's end. That tail is swapped
 * into old_future_output and added to the front of the next block, so the decay continues across
 * block boundaries; these two arrays are the only state carried between calls.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game
{
  [RequireComponent( typeof( AudioSource ) )]
	public class AudioEffectExpDampedCos : MonoBehaviour {

    private AudioSource audio_source;

    /// <summary>
    /// Built only in Start, so changing decay_time or frequency afterwards does not change the
    /// sound.
    /// </summary>
    private float[] kernel;

    /// <summary>
    /// Tail carried into the next block; the initial single zero lets the first block run with
    /// nothing to add.
    /// </summary>
    private float[] old_future_output = new float[ 1 ];
    private float[] future_output;

    public uint sample_rate = 44100; //gets overwritten by value from AudioSettings.outputSampleRate
    public float decay_time = 0.005f;
    public float frequency = 440f;
    public float attenuation = 0.25f;

    // use this for initialization
    void Start () {
      if ( audio_source == null ) { audio_source = GetComponent<AudioSource>(); }

      ComputeKernel( out kernel, sample_rate, decay_time, frequency );
    }

    // update is called once per frame
    void Update () {
	  }

    void OnAudioFilterRead( float[] data, int channels ) {
      
      // data is interleaved by channel, so each frame holds one value per channel in a row.
      int sample_count = data.Length / channels;

      // stereo to mono, and apply attenuation
      float[] mono_data = new float[ sample_count ];
      for( int sample_index = 0; sample_index != sample_count; sample_index += 1 ) {
        mono_data[ sample_index ] = 0;
        for( int channel_index = 0; channel_index < channels; channel_index += 1 ) {
          mono_data[ sample_index ] += data[ sample_index * channels + channel_index ];
        }
        mono_data[ sample_index ] *= attenuation;
      }

      float[] mono_output;
      // numChannels is 1 because the data is already mono at this point.
      ApplyEffect( mono_data, out mono_output, old_future_output, out future_output, 1, kernel );
      box.UtilityFunctions.Swap( ref old_future_output, ref future_output );

      // mono to stereo
      float channel_overlapping_attenuation = 1.0f / channels;
      // Each channel gets the same mono value divided by the channel count; with two channels each
      // gets half.
      for( int sample_index = 0; sample_index != sample_count; sample_index += 1 ) {
        for( int channel_index = 0; channel_index < channels; channel_index += 1 ) {
          data[ sample_index * channels + channel_index ] = mono_output[ sample_index ] * channel_overlapping_attenuation;
        }
      }

    }

    void ComputeKernel( out float[] kernel, uint sampleRate, float decayTime, float frequency ) {
      // Rounds the decay time up to a whole number of periods of frequency: 0.005 s at 440 Hz is
      // 2.2 periods, rounded up to 3, giving about 0.00682 s.
      float correctedDecayTime = Mathf.Ceil( decayTime * frequency ) / frequency;
      Debug.Log( "correctedDecayTime = " + correctedDecayTime );

      // Truncates to whole samples: 44100 × 0.00682 gives a kernel of about 300 entries.
      uint kernelLen = (uint)( sampleRate * correctedDecayTime );

      kernel = new float[ kernelLen ];

      // lambda times correctedDecayTime is the same constant for every setting, so the kernel
      // falls to the same fraction of its first value by its end, whatever its length.
      float lambda = 4.8520303f / correctedDecayTime;
      Debug.Log( "Mathf.Exp( - lambda * correctedDecayTime ) = " + Mathf.Exp( - lambda * correctedDecayTime ) );

      for( int sample_index = 0; sample_index != kernel.Length; sample_index += 1 ) {
        // t runs from 0 up to just below correctedDecayTime, since sample_index never reaches
        // kernel.Length.
        float t = (float)sample_index / kernel.Length * correctedDecayTime;

        kernel[ sample_index ] = Mathf.Exp( - lambda * t );
      }
    }

    void ApplyEffect( float[] input, out float[] output, float[] old_future_output, out float[] future_output, int numChannels, float[] kernel ) {
      int input_len = input.Length / numChannels;
      int output_len = input_len;

      // for every sample in input, we add up to kernel.Length samples to output
      output = new float[ output_len * numChannels ];
      // Sized so that every kernel tap from any input sample lands either in output or here.
      future_output = new float[ (output_len + kernel.Length) * numChannels ];

      for( int i = 0; i != output.Length; i += 1 ) { output[i] = 0; }
      for( int i = 0; i != future_output.Length; i += 1 ) { future_output[i] = 0; }

      // fill all that from old output that we can before continuing
      int old_output_sample_index;
      // Copies the carried tail into the start of the new block and stops at whichever array ends
      // first.
      for( old_output_sample_index = 0; old_output_sample_index != output.Length && old_output_sample_index != old_future_output.Length; old_output_sample_index += 1 ) {
        output[ old_output_sample_index ] = old_future_output[ old_output_sample_index ];
      }

      // Only when the old tail is longer than this block is there leftover to move into the new
      // tail, shifted back by the block length.
      if( old_output_sample_index == output.Length ) {
        // carry over further values to new future_output
        for( ; old_output_sample_index < old_future_output.Length && (old_output_sample_index - output.Length) < future_output.Length; old_output_sample_index += 1 ) {
          future_output[ old_output_sample_index - output.Length ] = old_future_output[ old_output_sample_index ];
        }
      }


      // for every sample in input...
      for( int sampleIndex = 0; sampleIndex != input.Length; sampleIndex += 1 ) {
        
        // ...for every channel...
        for( int channelIndex = 0; channelIndex != numChannels; channelIndex += 1 ) {
          float inputValue = input[ sampleIndex * numChannels + channelIndex ];

          int kernelIndex;
          // Taps that land inside the block go to output, and the rest fall to the loop below.
          // With 1024 samples, sampleIndex 1000 and a 300-entry kernel, 24 taps go here and 276 go
          // to future_output at indices 0 to 275.
          for( kernelIndex = 0; kernelIndex != kernel.Length && sampleIndex + kernelIndex != input_len; kernelIndex += 1 ) {
            int outputSampleIndex = ( sampleIndex + kernelIndex ) * numChannels + channelIndex;
            float numToAdd = inputValue * kernel[ kernelIndex ];

            output[ outputSampleIndex ] += numToAdd;
          }
          for( ; kernelIndex != kernel.Length; kernelIndex += 1 ) {
            int totalOutputSampleIndex = ( sampleIndex + kernelIndex ) * numChannels + channelIndex;
            float valueToAdd = inputValue * kernel[ kernelIndex ];
            int futureOutputSampleIndex = ( totalOutputSampleIndex - output.Length );

            future_output[ futureOutputSampleIndex ] += valueToAdd;
          }
        }

        
      }
    }
	}
}
