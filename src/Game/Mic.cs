/*
 * Plays the default microphone as a looping clip through this object's AudioSource. Start
 * registers the instance in s_mic and stops any recording, and from then on the static
 * StartRecording and StopRecording act on that instance. A static flag remembers whether recording
 * was on, so losing focus stops it and regaining focus starts it again.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game
{
  [RequireComponent( typeof( AudioSource ) )]
  public class Mic : MonoBehaviour {
    public uint sample_rate = 44100; //gets overwritten by value from AudioSettings.outputSampleRate
    static public Mic s_mic = null;
    private AudioSource audio_source;

    private static bool was_recording_before_focus_lost = false;


    // Use this for initialization
    void Start () {
      s_mic = this;

      // Must come after the s_mic assignment, because StopRecording reads s_mic.
      StopRecording();
    }

    // Update is called once per frame
    void Update () {
      
    }

    static public void StartRecording() {
      s_mic.ResetRecording();
    }
    public void StartMic() {
      ResetRecording();
    }

    public void StopMic() {
      StopRecording();
    }


    private void ResetRecording() {
      if ( audio_source == null ) { audio_source = GetComponent<AudioSource>(); }

      // With no device, nothing starts and the flag keeps its previous value.
      if ( Microphone.devices.Length == 0 ) {
        return;
      }

      audio_source.clip = Microphone.Start( null, true, 10, (int)sample_rate );
      audio_source.loop = true;
      // Busy-waits on the main thread until the device reports data, so playback does not start on
      // an empty clip.
      while ( Microphone.GetPosition(null) <= 0){}
      audio_source.Play();

      was_recording_before_focus_lost = true;
    }

    static public void StopRecording() {
      if ( s_mic.audio_source != null ) {
        s_mic.audio_source.Stop();
      }
      Microphone.End( null );

      was_recording_before_focus_lost = false;
    }

    public void OnApplicationFocus( bool focus ) {
      if( focus && was_recording_before_focus_lost ) {
        StartRecording();
      }

      if ( !focus && was_recording_before_focus_lost ) {
        StopRecording();
        was_recording_before_focus_lost = true; // yes TRUE, was recording before focus lost
      }
    }
  }
}
