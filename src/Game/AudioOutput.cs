/*
 * Records the audio passing through this component to a 16-bit mono WAV file. The audio thread
 * mixes each block to mono and pushes it onto a 64-slot ring buffer, and Update on the main thread
 * drains that buffer and appends the samples to the file. Start reserves 44 zero bytes for the
 * header. OnDestroy seeks back to fill the header in, using the final file length for the size
 * fields, and then closes the file.
 */
using System;
using System.IO;
using System.Text;

using UnityEngine;
using UnityEngine.UI;

using DisruptorUnity3d;

namespace Game
{
  public class AudioOutput : MonoBehaviour {
    /// <summary>
    /// Relative to Application.persistentDataPath.
    /// </summary>
    public string out_path = "out_audio.wav";

    private int sample_rate;

    /// <summary>
    /// Written into the header; Start replaces it with the output sample rate.
    /// </summary>
    private int outputRate = 44100;

    private RingBuffer< float[] > mono_queue = new RingBuffer< float[] >( 64 );

    private FileStream out_file;
    private bool closed = false;

    /// <summary>
    /// Size of the standard PCM WAV header that WriteHeader fills in.
    /// </summary>
    private const int headerSize = 44;

    void Start () {
      string real_out_path = Path.Combine( Application.persistentDataPath, out_path );
      Debug.Log( "real out path: " + real_out_path );
      out_file = new FileStream( real_out_path, FileMode.Create );
      for( int i = 0; i < headerSize; i++ ) { //preparing the header
        out_file.WriteByte( new byte() );
      }

      sample_rate = AudioSettings.outputSampleRate;
      outputRate = sample_rate;
    }

    void Update () {
      while ( mono_queue.Count != 0 ) {
        float[] out_data = null;
        if ( mono_queue.TryDequeue( out out_data ) ) {
          ConvertAndWrite( out_file, out_data );
        }
      }
    }

    void OnDestroy() {
      // closed makes sure the header is written and the file closed at most once.
      if ( closed == false && out_file != null ) {
        closed = true;
        WriteHeader( out_file );
        out_file = null;
      }
    }

    void OnAudioFilterRead (float[] data, int channels) {
      int sample_count = data.Length / channels;
      float[] mono_data = new float[ sample_count ];
      // The channel sum is not averaged, so values can go past 1; they are clipped during
      // conversion.
      for( int sample_index = 0; sample_index != sample_count; sample_index += 1 ) {
        mono_data[ sample_index ] = 0;
        for ( int channel_index = 0; channel_index < channels; channel_index += 1 ) {
          mono_data[ sample_index ] += data[ sample_index * channels + channel_index ];
        }
      }

      // When all 64 slots are full, the block is dropped with an error log rather than making the
      // audio thread wait.
      if ( mono_queue.Capacity == mono_queue.Count ) {
        Debug.LogError( "cannot store more samples on mono queue of AudioOutput for '" + out_path + "'" );
        return;
      }

      mono_queue.Enqueue( mono_data );
    }

    private void ConvertAndWrite( FileStream fileStream, float[] dataSource ) {//converts and writes data to filestream
      short[] intData = new short[ dataSource.Length ];
      //converting in 2 float[] steps to Int16[], //then Int16[] to Byte[]

      Byte[] bytesData = new Byte[ dataSource.Length * 2 ];
      //bytesData array is twice the size of
      //dataSource array because a float converted in Int16 is 2 bytes
      float rescale_factor = 32767f;

      // For example, 0.5 becomes 16383, because the cast truncates 16383.5.
      for( int i = 0; i < dataSource.Length; i++ ) {
        // Scales -1..1 to the 16-bit range; values outside it are clipped to it.
        intData[ i ] = (short)(Mathf.Clamp( dataSource[ i ], -1f, 1f ) * rescale_factor);

        // BitConverter uses the machine's byte order, so the samples match WAV's little-endian
        // layout only on little-endian hosts.
        Byte[] byteArr = BitConverter.GetBytes( intData[ i ] );
        byteArr.CopyTo( bytesData, i * 2 );
      }

      fileStream.Write( bytesData, 0, bytesData.Length );
    }

    private void WriteHeader( FileStream fileStream ) {
      fileStream.Seek( 0, SeekOrigin.Begin );

      Byte[] riff = Encoding.UTF8.GetBytes( "RIFF" );
      fileStream.Write( riff, 0, 4 );

      // Length is a long, so GetBytes yields 8 bytes and only the low 4 are written. For 1000
      // samples the file is 2044 bytes, which gives 2036 here and 2000 for the data size below.
      Byte[] chunkSize = BitConverter.GetBytes( fileStream.Length - 8 );
      fileStream.Write( chunkSize, 0, 4 );

      Byte[] wave = Encoding.UTF8.GetBytes( "WAVE" );
      fileStream.Write( wave, 0, 4 );

      Byte[] fmt = Encoding.UTF8.GetBytes( "fmt " );
      fileStream.Write( fmt, 0, 4 );

      Byte[] subChunk1 = BitConverter.GetBytes( 16 );
      fileStream.Write( subChunk1, 0, 4 );

      // The value 1 serves both as the PCM format code and as the channel count.
      UInt16 one = 1;

      Byte[] audioFormat = BitConverter.GetBytes( one );
      fileStream.Write( audioFormat, 0, 2 );

      Byte[] numChannels = BitConverter.GetBytes( one );
      fileStream.Write( numChannels, 0, 2 );

      Byte[] sampleRate = BitConverter.GetBytes( this.outputRate );
      fileStream.Write( sampleRate, 0, 4 );

      Byte[] byteRate = BitConverter.GetBytes( this.outputRate * 2 );
      // sampleRate * bytesPerSample * number of channels, here sampleRate*2*1

      fileStream.Write( byteRate, 0, 4 );

      // Bytes per frame: one channel of two bytes.
      UInt16 blockAlign = 2;
      fileStream.Write( BitConverter.GetBytes( blockAlign ), 0, 2 );

      UInt16 bps = 16;
      Byte[] bitsPerSample = BitConverter.GetBytes( bps );
      fileStream.Write( bitsPerSample, 0, 2 );

      Byte[] datastring = Encoding.UTF8.GetBytes( "data" );
      fileStream.Write( datastring, 0, 4 );

      Byte[] subChunk2 = BitConverter.GetBytes( fileStream.Length - headerSize );
      fileStream.Write( subChunk2, 0, 4 );

      // Closing here ends the recording; OnDestroy then drops its reference to the stream.
      fileStream.Close();
    }
  }
}
