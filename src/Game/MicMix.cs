using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

namespace Game
{
  /// <summary>
  /// Plays the microphone through one of several mixer groups, cycling them on a timer when
  /// auto_loop_effects is set.
  /// </summary>
  [RequireComponent( typeof( AudioSource ) )]
	public class MicMix : MonoBehaviour {
    public AudioMixerGroup[] GroupEffects;

    public float TIMER_TIME = 2;
    public int effect_current_id = 0;
    public bool auto_loop_effects = false;

    private float timer = 0.0f;

    private AudioSource audio_source;

    // use this for initialization
    void Start () {
      ResetRecording();
    }

    // update is called once per frame
    void Update () {
      if ( auto_loop_effects ) {
        timer += Time.deltaTime;
        if ( timer > TIMER_TIME ) {
          // Subtracts instead of resetting so leftover time carries into the next period.
          timer -= TIMER_TIME;
          // Needs at least one group; an empty array gives a modulo by zero.
          effect_current_id = (effect_current_id + 1) % GroupEffects.Length;
          audio_source.outputAudioMixerGroup = GroupEffects[ effect_current_id ];
        }
      }
    }

    void OnValidate() {
      // Clamps the id into the array bounds.
      effect_current_id = effect_current_id < 0 ? 0 : (effect_current_id >= GroupEffects.Length ? GroupEffects.Length - 1 : effect_current_id);
      if ( audio_source != null ) { audio_source.outputAudioMixerGroup = GroupEffects[ effect_current_id ]; }
    }

    private void OnApplicationPause( bool pauseStatus ) {
      Debug.Log( "pauseStatus " + pauseStatus );
      // Resuming from pause restarts the microphone; pausing stops playback and the device.
      if ( !pauseStatus ) {
        ResetRecording();
      }else if ( audio_source ) { 
        audio_source.Stop();
        Microphone.End( null );
      }
    }

    private void ResetRecording() {
      if ( audio_source == null ) { audio_source = GetComponent<AudioSource>(); }

      // Busy-waits below until the device reports data, blocking the main thread until then; with no
      // microphone Start gives no clip and there is nothing to wait for.
      audio_source.clip = Microphone.Start( null, true, 10, 44100 );
      audio_source.loop = true;
      while ( audio_source.clip != null && Microphone.GetPosition(null) <= 0){}
      audio_source.Play();
    }
	}
}
