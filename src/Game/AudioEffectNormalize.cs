/*
 * Keeps a rolling window of the mixed-down signal. Once the window is full and its absolute peak
 * reaches threshold_min, each block is rescaled so the window's range from min_val to max_val maps
 * onto 0 up to a target level. The window is a List used as a ring buffer, with
 * sample_window_idx_first at the newest entry and sample_window_idx_last at the oldest. It is
 * rebuilt on the main thread whenever time_window changes, and the lock on samples_window keeps
 * that rebuild apart from the audio thread's reads and writes.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

namespace Game
{
  [RequireComponent( typeof( AudioSource ) )]
	public class AudioEffectNormalize : MonoBehaviour {

    private AudioSource audio_source;

    public uint sample_rate = 44100; //gets overwritten by value from AudioSettings.outputSampleRate
    public float time_window = 1.0f;

    [Range( 0.0f, 1.0f )]
    public float threshold_min = 0.1f;

    [Range( 0.0f, 1.0f )]
    public float threshold_max = 0.1f;

    private float old_time_window = 0;
    private int sample_window_length = 0;

    private List< float > samples_window = new List< float >();
    private int sample_window_idx_first = -1;
    private int sample_window_idx_last = -1;

    void OnValidate() {
      // Keeps threshold_min no larger than threshold_max.
      threshold_min = threshold_min <= threshold_max ? threshold_min : threshold_max;
    }

    // use this for initialization
    void Start () {
      if ( audio_source == null ) { audio_source = GetComponent<AudioSource>(); }

      update_window_array_size();
    }

    private void update_window_array_size() {
      lock ( samples_window ) {
        if ( old_time_window != time_window ) {
          // At 1.0 s and 44100 Hz this is 44100 entries; it must be at least one, because the ring
          // indices below are taken modulo Capacity.
          sample_window_length = (int)(time_window * sample_rate);
          samples_window.Clear();
          samples_window.Capacity = sample_window_length;
          // Filled with zeros so that every index below Capacity can be assigned directly.
          for ( int i = 0; i != samples_window.Capacity; i += 1) {
            samples_window.Add( 0 );
          }
          // -1 marks the window as empty again.
          sample_window_idx_first = -1;
          sample_window_idx_last = -1;

          old_time_window = time_window;
        }
      }
    }

    // update is called once per frame
    void Update () {
      update_window_array_size();
    }

    void OnAudioFilterRead( float[] data, int channels ) {
      
      int sample_count = data.Length / channels;

      float channel_overlap_attenuation = 1.0f / channels;


      // The window is shared with update_window_array_size on the main thread.
      lock ( samples_window ) {
        // AND WRITE DATA TO SAMPLES_WINDOW
        for( int sample_index = 0; sample_index != sample_count; sample_index += 1 ) {
          float sample = 0.0f;
          for( int channel_index = 0; channel_index < channels; channel_index += 1 ) {
            sample += data[ sample_index * channels + channel_index ];
          }

          // write first sample to window
          int new_first_idx = (sample_window_idx_first+1) % samples_window.Capacity;

          // On the first write both indices become 0. After that the oldest index moves only when
          // the newest would land on it, which drops the oldest sample. With a capacity of 3, the
          // fourth write goes to index 0 and moves the oldest to index 1.
          if ( new_first_idx == sample_window_idx_last || sample_window_idx_last == -1 ) {
            // make front overtake window by one sample
            sample_window_idx_last = sample_window_idx_last + 1 == samples_window.Capacity ? 0 : sample_window_idx_last+1; 
          }
          sample_window_idx_first = new_first_idx;
          samples_window[ new_first_idx ] = sample;
        }

        float min_val = float.MaxValue;
        float max_val = 0.0f;
        float elements_num = 0.0f;

        int it = sample_window_idx_last;
        int did_one = 0;
        // When the window is full the start and stop indices are the same, so did_one forces the
        // first pass through the loop.
        while ( it != (sample_window_idx_first+1) % samples_window.Capacity || did_one == 0 ) {
          did_one = 1;
          float cur = samples_window[ it ];
          float cur_val = cur < 0 ? -cur : cur;
        

          elements_num += 1.0f;
          min_val = cur_val < min_val ? cur_val : min_val;
          max_val = cur_val > max_val ? cur_val : max_val;

          // Caps the scan at one pass over the window.
          if ( elements_num > samples_window.Capacity ) {
            break;
          }

          it = it+1 == samples_window.Capacity ? 0 : it+1;
        }


        // elements_num reaches Capacity only after the ring has wrapped, so nothing is changed
        // until a full window has been collected.
        if ( elements_num == samples_window.Capacity && max_val >= threshold_min ) {
          float smooth_factor = box.Math.smootherstep( threshold_min, threshold_max, max_val );
          // Blends the target peak from max_val (factor 0) toward 1 (factor 1).
          float threshold_max_blend = max_val * (1f - smooth_factor) + smooth_factor * 1f;


          // try to adjust data
          for ( int sample_index = 0; sample_index != sample_count; sample_index += 1 ) {
            float sample_sum = 0.0f;
            for( int channel_index = 0; channel_index < channels; channel_index += 1 ) {
              sample_sum += data[ sample_index * channels + channel_index ];
            }

            float val_sign = Mathf.Sign( sample_sum );
            float val_abs = sample_sum * val_sign;

            // For example, with min_val 0, max_val 0.5 and a target of 1, a sum of 0.25 becomes
            // 0.5.
            float new_val_abs = ((val_abs - min_val) / (max_val - min_val)) * threshold_max_blend;
            float new_val = new_val_abs * val_sign;

            // write values back
            for ( int channel_index = 0; channel_index < channels; channel_index += 1 ) {
              // The same mixed value goes to every channel, without dividing by the channel count.
              data[ sample_index * channels + channel_index ] = new_val;
            }
          }
        }
      }

      
    }
	}
}
