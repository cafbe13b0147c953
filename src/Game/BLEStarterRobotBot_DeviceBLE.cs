/*
 * Drives one BLE peripheral with motors, LEDs, sensors and audio. It maps the known characteristic
 * UUIDs to the identifiers the plugin reports, enables notifications one at a time, and packs
 * commands into fixed-size byte payloads. ScanServices requests the first notification, and each
 * subscription ACK then enables the next waiting one. When none are left, isConnected becomes true
 * and Motors and SendActivations stop returning early. Incoming notifications go by characteristic
 * index to callbacks that keep the latest sensor and button bytes. Audio frames pack two 4-bit
 * codes per byte: EncodeSendAudio fills a locking FIFO that the FIFO_SendByte coroutine drains,
 * and ADPCM_callback decodes frames into a shared ring buffer.
 */
using BLE;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using DisruptorUnity3d;
using SimpleJSON;
using System;

namespace Game
{
    
    public class BLEStarterRobotBot_DeviceBLE : DeviceBLE
    {
        /// <summary>
        /// Shared decoder for both static callbacks. ADPCM_Sync_callback passes sync values to it
        /// and ADPCM_callback decodes with it, so its state is shared across all instances.
        /// </summary>
        static box.ADPCM adpcm = new box.ADPCM();

        /// <summary>
        /// Holds 1048576 floats. Each accepted ADPCM_callback call adds 40.
        /// </summary>
        static public RingBuffer<float> mono_queue = new RingBuffer<float>(1048576);

        /// <summary>
        /// Holds encoded 20-byte frames between EncodeSendAudio, which enqueues them, and
        /// FIFO_SendByte, which dequeues and sends them.
        /// </summary>
        private ConcurrentQueue<byte[]> fifo_to_send = new ConcurrentQueue<byte[]>();

        public static string DEVICE_NAME
        {

            get {
                return "XStRobot";            
            }
        }

        //  0=Brake, 1=Forward, 2=Backward
        static public int MOTOR_BRAKE       = 0;
        static public int MOTOR_FORWARD     = 1;
        static public int MOTOR_BACKWARD    = 2;


        /// <summary>
        /// Values of state_audio_streaming. StartAudio moves from WAIT to SEND and StopAudio moves
        /// back to WAIT.
        /// </summary>
        static public int SOUND_STREAMING_WAIT  = 0;
        static public int SOUND_STREAMING_SEND  = 1;
        static public int SOUND_STREAMING_READ  = 2;


        /// <summary>
        /// Accepts only 20-byte frames, which hold 40 codes. Each byte gives its low nibble first
        /// and then its high nibble, so pcm[2i] comes from bits 0-3 of data[i] and pcm[2i+1] from
        /// bits 4-7. Decoded values are divided by 32768, so 16384 becomes 0.5, and are queued in
        /// order.
        /// </summary>
        public static void ADPCM_callback(byte[] data)
        {
            if (data.Length != 20)
            {
                Debug.LogWarning("data length != 20 (" + data.Length + ")");
                return;
            }

            int[] pcm = new int[2*20];

            for (int i = 0; i < 20; i++)
            {
                pcm[i*2] = adpcm.Decode((byte)((data[i] >> 0) & 0xF));
                pcm[i*2+1] = adpcm.Decode((byte)((data[i] >> 4) & 0xF));
            }

            float[] mono = new float[40];
            for (int i = 0; i < 40; i++)
            {
                mono[i] = pcm[i] / 32768.0f;
                mono_queue.Enqueue(mono[i]);
            }
        }


        /// <summary>
        /// Reads a 6-byte little-endian record: bytes 0-1 make the 16-bit n_out and bytes 2-5 make
        /// the 32-bit t0_out. Example: 28 00 10 00 00 00 gives n_out 40 and t0_out 16. The byte-5
        /// term is masked with a long constant and cast back to int, so a top byte of 0x80 or
        /// higher makes t0_out negative.
        /// </summary>
        public static void ADPCM_Sync_callback(byte[] data)
        {
            if (data.Length != 6)
            {
                Debug.LogWarning("data length != 6 (" + data.Length + ")");
                return;
            }

            short n_out = (short)((data[0] << 0) & 0x000000FF);
            n_out |= (short)((data[1] << 8) & 0x0000FF00); 
            int t0_out = ((data[2] << 0) & 0x000000FF);
            t0_out |= ((data[3] << 8) & 0x0000FF00);
            t0_out |= ((data[4] << 16) & 0x00FF0000);
            t0_out |= (int)((data[5] << 24) & 0xFF000000L);

            adpcm.ReceiveSync(n_out, t0_out);
        }


        public delegate void Characteristic_CallBack(byte[] data);

        /// <summary>
        /// Notification state of each characteristic. NULL means it is never subscribed, WAIT means
        /// it is still to be enabled, and ACTIVE means a subscription request has been sent.
        /// </summary>
        public enum Notify_Type
        {
            NOTIFY_NULL = 0,
            NOTIFY_WAIT,
            NOTIFY_ACTIVE
        };

        /// <summary>
        /// These values index both the characteristics table and characteristics_callbacks, so the
        /// order here has to match both arrays. _COUNT equals their length, 6.
        /// </summary>
        public enum Characteristics
        {
            ADPCM_IN    =   0,
            ADPCM_IN_SYNC,
            BUTTON_IN,
            SENSOR_IN,
            MOTORS_OUT,
	        LED_OUT,
	        _COUNT
        };

	    public struct Characteristic
        {
		    /// <summary>
		    /// api_identifier starts empty and ScanServices fills it with the characteristic string
		    /// the plugin reported. uuid is the value checked against that string with
		    /// stringContains.
		    /// </summary>
		    public string api_identifier;
            public Notify_Type notify;
            public string uuid;
	    };



        /// <summary>
        /// Entries follow the Characteristics order. Only the two NOTIFY_WAIT entries, BUTTON_IN
        /// and SENSOR_IN, get notifications enabled, and the NOTIFY_NULL entries are never
        /// subscribed here.
        /// </summary>
        Characteristic[] characteristics = new Characteristic[]
        {
			new Characteristic() {  api_identifier = string.Empty, 
									notify = Notify_Type.NOTIFY_NULL,
									uuid =	"ab210776-333a-666b-2018-bdc2924135a3"
                                },

			new Characteristic() {  api_identifier = string.Empty,
									notify = Notify_Type.NOTIFY_NULL,
									uuid ="ab210776-333a-666b-2018-bdc2924135a4"
                                },

			new Characteristic() {  api_identifier = string.Empty,
									notify = Notify_Type.NOTIFY_WAIT,
									uuid = "ab210776-333a-666b-2018-bdc2924135b1"
                                },

			new Characteristic() {  api_identifier = string.Empty,
									notify = Notify_Type.NOTIFY_WAIT,
									uuid = "ab210776-333a-666b-2018-bdc2924135b2"
                                },
			new Characteristic() {  api_identifier = string.Empty,
									notify = Notify_Type.NOTIFY_NULL,
									uuid = "ab210776-333a-666b-2018-bdc2924135c1"
                                },
			new Characteristic() {  api_identifier = string.Empty,
									notify = Notify_Type.NOTIFY_NULL,
									uuid = "ab210776-333a-666b-2018-bdc2924135c2"
                                }
        };


        /// <summary>
        /// Checks every reported characteristic string against every known uuid, and each match
        /// stores the reported string. If several reported strings match one entry, the last one
        /// wins. After that, callbacks are rebuilt, ACTIVE entries are reset to WAIT and the
        /// BUTTON_IN notification is requested first, and SubscriptionACK enables the rest. It
        /// returns false and leaves isConnected false for SubscriptionACK to set.
        /// </summary>
        public override bool ScanServices()
        {
            // Obtenemos un array con todos los UUID extraidos de los servicios
            string listServices = BLEController.GetListOfServices(deviceID);
            JSONNode N = JSONNode.Parse(listServices);
            JSONArray arrayServices = N["services"].AsArray;

            for (int s=0;s<arrayServices.Count;s++)
            {
                JSONNode service = arrayServices[s];
                string serviceUuid = (string)service["Uuid"];

                JSONArray arrayCharacteristicUuid = service["characteristics"].AsArray;

                for (int i=0;i<arrayCharacteristicUuid.Count;i++)
                {
                    string characteristicUuid = (string)arrayCharacteristicUuid[i];

                    for (int c = 0; c != characteristics.Length; c++)
                    {
                        if (stringContains(characteristicUuid, characteristics[c].uuid))
                        {
                            Debug.Log("Found " + characteristicUuid);
                            characteristics[c].api_identifier = characteristicUuid;
                        }
                    }
                }
            }

            // Index i handles notifications from characteristics[i]. Only BUTTON_IN and SENSOR_IN
            // have handlers.
            characteristics_callbacks = null;
            characteristics_callbacks = new Characteristic_CallBack[]
            {
                null,
                null,
                BUTTON_callback,
                SENSOR_callback,
                null,
                null
            };


            // Also clears isConnected, so Motors and SendActivations skip sending until the
            // subscription chain completes again.
            ResetAllACK();

            // Activating Notifications
            for (int c = 0; c != characteristics.Length; c++)
            {
                Characteristic ch = characteristics[c];
                if (stringContains(ch.api_identifier, "ab210776-333a-666b-2018-bdc2924135b1"))
                {
                    Debug.Log("scan services SetCharacteristicNotification DvID:: " + deviceID + " uid  " + ch.api_identifier);

                    characteristics[c].notify = Notify_Type.NOTIFY_ACTIVE;
                    BLEController.SetCharacteristicNotification(deviceID, ch.api_identifier, true);
                    break;
                }
            }
            return false;
        }


        /// <summary>
        /// Moves every ACTIVE notification back to WAIT so the next subscription chain enables it
        /// again, and marks the device as not connected.
        /// </summary>
        public void ResetAllACK()
        {
            isConnected = false;
            for (int c = 0; c != characteristics.Length; c++)
            {
                Characteristic ch = characteristics[c];
                if (ch.notify == Notify_Type.NOTIFY_ACTIVE)
                {
                    characteristics[c].notify = Notify_Type.NOTIFY_WAIT;
                    Debug.Log(" -- " + ch.api_identifier + " :: ACTIVE TO WAIT");
                }
            }
        }

        public override void HandleOnDidReceiveDisconnect()
        {
			isConnected = false;
        }


        /// <summary>
        /// Enables at most one waiting notification per ACK, whichever UUID was acknowledged, and
        /// returns false when it does. Entries whose api_identifier has a length of 1 or less are
        /// skipped, so characteristics not found in ScanServices cannot stall the chain. Example
        /// after ScanServices: BUTTON_IN is ACTIVE and SENSOR_IN is WAIT. The first ACK enables
        /// SENSOR_IN and returns false, and the second finds nothing waiting, sets isConnected and
        /// returns true.
        /// </summary>
        public override bool SubscriptionACK(string UuidCharacteristic)
        {
            Debug.Log(" -- SubscriptionACK  :: " + UuidCharacteristic);

            for (int c = 0; c != characteristics.Length; c++)
            {
                Characteristic ch = characteristics[c];
                if (ch.api_identifier.Length <= 1) continue;



                if (ch.notify == Notify_Type.NOTIFY_WAIT)
                {

                    Debug.Log("SetCharacteristicNotification DvID:: " + deviceID + " uid  " + ch.api_identifier);

                    characteristics[c].notify = Notify_Type.NOTIFY_ACTIVE;
                    BLEController.SetCharacteristicNotification(deviceID, ch.api_identifier, true);

                    return false;

                }
            }

            isConnected = true;

            return true;
        }


        /// <summary>
        /// Finds the characteristic whose stored api_identifier exactly equals the incoming UUID
        /// and passes the bytes to its callback. Null or empty payloads and unknown UUIDs are
        /// ignored.
        /// </summary>
        public override void HandleOnDidReceiveDataEvent(string UuidCharacteristic, byte[] data)
        {

            if (data == null || data.Length <= 0)
            {
                return;
            }

            bool found = false;
                
            for (int c = 0; c != characteristics.Length; c++)
            {
        
                Characteristic ch = characteristics[c];

                if (UuidCharacteristic == ch.api_identifier)
                {
                    // Se ejecuta dependiendo del device
                    characteristics_callbacks[c](data);
                    found = true;

                    break;
                }
                
            }
        }
        
        // -----------------------------------------

        Characteristic_CallBack[] characteristics_callbacks;

        int debug_counter;

        /// <summary>
        /// Running extremes of the samples seen by EncodeSendAudio, which micValue reports. Both
        /// start at 0, so max is never below 0 and min never above 0.
        /// </summary>
        public float max;
        public float min;

        int index;

        /// <summary>
        /// Encoder state for this device's outgoing audio. It is separate from the static decoder
        /// used for incoming frames.
        /// </summary>
        box.ADPCM adpcm_encdec = new box.ADPCM();

        /// <summary>
        /// The last five flags sent, each treated as on when it is 1 or more. SendActivations
        /// stores the caller's array itself, so later index writes change that caller's array too.
        /// </summary>
        int[] activations_value = new int[5];


        int state_audio_streaming = SOUND_STREAMING_WAIT;


        byte[] packet;

        // ADPCM
        public void EncodeSendAudio(float[] mono_8kHz)
        {
            // Uses the first 40 samples, so mono_8kHz needs at least 40. The loop updates max and
            // min. Each sample is scaled by 32767 and truncated, so 0.5 becomes 16383, then
            // encoded. The even sample goes into the low nibble and the odd sample into the high
            // nibble, and the 20-byte frame is queued for FIFO_SendByte.
            for (int i = 0; i != 40; ++i)
            {
                if (max < mono_8kHz[i]) max = mono_8kHz[i];
                if (min > mono_8kHz[i]) min = mono_8kHz[i];
            }

            byte[] adpcm = new byte[20];

            for (int i = 0; i != 20; ++i)
            {
                adpcm[i] = (byte)((adpcm_encdec.Encode((int)(mono_8kHz[i * 2 + 0] * 32767.0f))) & 0x0F);
                adpcm[i] |= (byte)((adpcm_encdec.Encode((int)(mono_8kHz[i * 2 + 1] * 32767.0f)) << 4) & 0xF0);
            }

            // Wraps at 65535. For example, 65520 + 40 becomes 25.
            index = (index + 40) % 65535;
            int t0 = (int)(mono_8kHz[0] * 32767.0f);

            byte[] sync = new byte[6];
            sync[0] = (byte)((index >> 0) & 0x000000FF);
            sync[1] = (byte)((index >> 4) & 0x000000FF);    //  ?? pueden ser datos sucios

            fifo_to_send.Enqueue(adpcm);
        }


        // *******************************************************

        public string micValue()
        {
            return "MAX : " + max + "\n MIN: " + min;
        }




        public byte[] lastRecievedMessageSensors = new byte[6];
        /// <summary>
        /// Stores the 6-byte frame that IRValueON, IRValueOFF and BatteryValue read, then calls
        /// onDidReceiveSensorsData. Frames of any other length are logged and dropped, and the
        /// previous values stay in place.
        /// </summary>
        public void SENSOR_callback(byte[] data)
        {
            if (data.Length != 6)
            {
                Debug.LogWarning("data length != 6 (" + data.Length + ")");
                return;
            }

            lastRecievedMessageSensors = data;
            onDidReceiveSensorsData();
        }

        /// <summary>
        /// Reads the pair at offset 2*idSensor and passes it to ByteToInt as {byte index+1, byte
        /// index}, so the higher-offset byte comes first. idSensor 0 reads bytes 0-1. An idSensor
        /// of 3 or more indexes past the 6-byte frame and throws IndexOutOfRangeException.
        /// </summary>
        public int IRValueON(int idSensor = 0)
        {
            int index = 0+(idSensor*2);
            byte[] value = new byte[2] {lastRecievedMessageSensors[index+1], lastRecievedMessageSensors[index]};
            return BLE.ManagerDeviceBLE.ByteToInt(value);
        }

        /// <summary>
        /// Uses the same byte order as IRValueON, starting two bytes later, so idSensor 0 reads
        /// bytes 2-3.
        /// </summary>
        public int IRValueOFF(int idSensor = 0)
        {
            int index = 2+(idSensor*2);
            byte[] value = new byte[2] {lastRecievedMessageSensors[index+1], lastRecievedMessageSensors[index]};
            return BLE.ManagerDeviceBLE.ByteToInt(value);
        }

        /// <summary>
        /// Reads bytes 4-5 of the sensor frame in the same order as the IR values.
        /// </summary>
        public int BatteryValue()
        {
            int index = 4;
            byte[] value = new byte[2] {lastRecievedMessageSensors[index+1], lastRecievedMessageSensors[index]};
            return BLE.ManagerDeviceBLE.ByteToInt(value);
        }

        /// <summary>
        /// DIFF is ON minus OFF for the same sensor.
        /// </summary>
        public string RecievedMessageSensorsToString(int idSensor = 0)
        {
            int on = IRValueON(idSensor);
            int off = IRValueOFF(idSensor);

            return "ON: " + on.ToString() + " - OFF: " + off.ToString() +" - DIFF: "+ (on-off).ToString();
        }



        public byte[] lastRecievedButtonPressed = new byte[1];
        /// <summary>
        /// Keeps only 1-byte frames. ButtonValue returns byte 0 of the latest frame, or 0 before
        /// any frame has arrived.
        /// </summary>
        public void BUTTON_callback(byte[] data)
        {
            if (data.Length != 1)
            {
                Debug.LogWarning("data length != 1 (" + data.Length + ")");
                return;
            }
            lastRecievedButtonPressed = data;
        }

        public byte ButtonValue()
        {
            return lastRecievedButtonPressed[0];
        }


        // *******************************************************

        public void Motors(int[] commands, float[] forces, float[] times)
        {

			// Builds a 6-byte payload with 3 bytes for each of motors 0 and 1: the command
			// (MOTOR_BRAKE, MOTOR_FORWARD or MOTOR_BACKWARD), the force times 255, and the time
			// clamped to [0, 2.55] and multiplied by 100. Example: command 1, force 0.5, time 0.5
			// gives bytes 1, 127, 50. It is sent with response, so it waits its turn in
			// BLEController's write queue. Each array needs at least 2 entries, and nothing is
			// sent while disconnected.
			if (!isConnected)
				return;

            byte[] raw = new byte[6];
			for (int i=0; i<2; i++) 
			{
				raw[i*3+0] = (byte) commands[i];


				raw[i*3+1] = (byte)(forces[i]*255f);

				float timeTmp = Mathf.Clamp(times[i], 0f, 2.55f);
				int t = (int) (timeTmp  * 100f);

				raw[i*3+2] = (byte)(t);
			}

            BLEController.WriteCommand(deviceID, characteristics[(int)Characteristics.MOTORS_OUT].api_identifier, raw, true);
        }


        // ********************************************************

        private bool GetBit(byte b, int bitNumber)
        {
            return (b & (1 << bitNumber)) != 0;
        }

        /// <summary>
        /// BitArray.CopyTo puts bit 0 into the least significant bit of the byte. Any length other
        /// than 8 throws ArgumentException.
        /// </summary>
        private byte ConvertToByte(System.Collections.BitArray bits)
        {
            if (bits.Count != 8)
            {
                throw new System.ArgumentException("bits");
            }
            byte[] bytes = new byte[1];
            bits.CopyTo(bytes, 0);
            return bytes[0];
        }

        public int[] GetLeds()
        {
			return activations_value;
        }

		public int GetLedValue(int n_led)
		{
			return activations_value[n_led];
		}



        /// <summary>
        /// Packs flags 0-4 into bits 0-4 of one byte, each set when the flag is 1 or more. Example:
        /// {1,0,1,0,1} becomes 0b10101 = 21. The byte is written without response, so it skips the
        /// write queue. commands needs at least 5 entries. While disconnected it returns before
        /// storing commands.
        /// </summary>
        public void SendActivations(int[] commands)
        {
			if (!isConnected)
				return;

            activations_value = commands;

            System.Collections.BitArray bits = new System.Collections.BitArray(8);
            bits.Set(0, (commands[0] >= 1 ? true:false));
            bits.Set(1, (commands[1] >= 1 ? true : false));
            bits.Set(2, (commands[2] >= 1 ? true : false));
            bits.Set(3, (commands[3] >= 1 ? true : false));
            bits.Set(4, (commands[4] >= 1 ? true : false));

            byte[] raw = new byte[1];
            raw[0] = ConvertToByte(bits);

            BLEController.WriteCommand(deviceID, characteristics[(int)Characteristics.LED_OUT].api_identifier, raw, false);
        }

        /// <summary>
        /// Changes flags 0 and 1 in activations_value before calling SendActivations, so the new
        /// values stay even if the send is skipped.
        /// </summary>
        public void SetLeds(int value1, int value2)
        {
            activations_value[0]= value1;
            activations_value[1]= value2;

            SendActivations(activations_value);
        }




        // *****************

        public void SendActivationStreamingAudio(int v)
        {
            activations_value[2] = v;
            SendActivations(activations_value);
        }

        public void SendActivationAudioRecognition(int v)
        {
            activations_value[3] = v;
            SendActivations(activations_value);
        }

        /// <summary>
        /// SendActivationIR sets flag 4 and SendActivationBattery clears it, so the two share one
        /// bit.
        /// </summary>
        public void SendActivationIR()
        {
            Debug.Log("SendActivationIR");
            activations_value[4] =1;
            SendActivations(activations_value);
        }

        public void SendActivationBattery()
        {
            Debug.Log("SendActivationBattery");
            activations_value[4] = 0;
            SendActivations(activations_value);
        }

        // *******************************************************

        bool StartAudio()
        {
            // Sets flag 2 on the peripheral and then enters SEND, which is the state SendAudio and
            // StopMic require. It returns true in every case.
            SendActivationStreamingAudio(1);

            state_audio_streaming = SOUND_STREAMING_SEND;

            return true;
        }

        public void StopAudio()
        {
            state_audio_streaming = SOUND_STREAMING_WAIT;
            SendActivationStreamingAudio(0);
        }


        /// <summary>
        /// Does nothing unless streaming is in WAIT and bot is not null. Otherwise it enables
        /// streaming and passes this device and fileName to bot.StartSampleSfx. The state stays in
        /// SEND until StopAudio or StopMic runs.
        /// </summary>
        public void PlayStreamAudioSfx(string fileName, BLEWalkieTalkieBot bot)
        {
            Debug.Log(" --- " + fileName + " :: " + state_audio_streaming);

            if (state_audio_streaming != SOUND_STREAMING_WAIT)
            {
                return;
            }

            if (bot == null)
            {
                return;
            }

            bool result = StartAudio();

            Debug.Log(" --- " + result);

            bot.StartSampleSfx(this, fileName);

        }


		/// <summary>
		/// Uses the same guards as PlayStreamAudioSfx, then passes this device to bot.PlayMic.
		/// </summary>
		public void StartMic(BLEWalkieTalkieBot bot)
		{
			if (state_audio_streaming != SOUND_STREAMING_WAIT) return;

			if (bot == null)
				return;

			StartAudio();

			bot.PlayMic (this);
		}

		/// <summary>
		/// Acts only in SEND. Streaming stops before the bot is told, so any SendAudio call after
		/// this point is ignored.
		/// </summary>
		public void StopMic(BLEWalkieTalkieBot bot)
		{
			if (state_audio_streaming != SOUND_STREAMING_SEND) return;

			if (bot == null)
				return;

            StopAudio();

            bot.StopMic();
		}


        /// <summary>
        /// Writes the frame only while in SEND. It uses no response, so audio frames skip the
        /// acknowledged write queue.
        /// </summary>
        public void SendAudio(byte[] sync, byte[] adpcm_mono)
        {
            if (state_audio_streaming != SOUND_STREAMING_SEND) return;

            BLEController.WriteCommand(deviceID, characteristics[(int)Characteristics.ADPCM_IN].api_identifier, adpcm_mono, false);

        }

        public int GetStatusStreaming()
        {
            return state_audio_streaming;
        }




        /// <summary>
        /// Unlike SendAudio, this ignores the streaming state. FIFO_SendByte calls it for each
        /// dequeued frame.
        /// </summary>
        public void SendDataAudio(byte[] adpcm_mono)
        {
            BLEController.WriteCommand(deviceID, characteristics[(int)Characteristics.ADPCM_IN].api_identifier, adpcm_mono, false);
        }



        /// <summary>
        /// Runs as a Unity coroutine that loops until it is stopped. Every 0.01 s of real time it
        /// sends up to 16 queued frames, so at most about 1600 frames per second, and
        /// Time.timeScale does not slow it. An empty FIFO just means a pass sends nothing.
        /// </summary>
        public IEnumerator FIFO_SendByte()
        {
            while (true)
            {
                for(int i=0;i!=16;i++)
                {
                    if (fifo_to_send.TryDequeue(out packet))
                        SendDataAudio(packet);
                }
                yield return new WaitForSecondsRealtime(0.01f);
            }

        }


    }
}
