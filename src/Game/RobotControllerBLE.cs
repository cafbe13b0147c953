/*
 * Drives one BLE robot from game code. Start registers the robot device type with
 * ManagerDeviceBLE, allows one connection with manual connecting, and takes the connect and
 * disconnect callbacks to keep the device in a static field. Motors are driven in two ways:
 * realtime methods fill a two-slot static array and send it at once, while block commands set
 * per-motor durations that Update counts down and resends in steps of at most 0.1 s. IR readings
 * arrive through a device callback, go into a ring cache and are averaged with the extremes
 * dropped. Static query methods read those values, the button, LEDs and battery, and return
 * neutral values when no device is connected.
 */
using UnityEngine;
using System.Collections;
using BLE;
using Admin;
//.................ABILITA USO DEL FRAMEWORK BLE VENDOR DEPENDINT
namespace Game
{
	public class RobotControllerBLE : MonoBehaviour {

		public static float CLUSTER_VALUE 		= 1;
		/// <summary>
		/// Intensity given to one motor on diagonal moves, against 1 on the other.
		/// </summary>
		public static float TURN_VALUE 			= 0.65f;
		public static float SPEED_LOW 			= 0.7f;

		/// <summary>
		/// Set on connection and cleared on disconnection; most static methods check it for null
		/// before use.
		/// </summary>
		static 		    BLEStarterRobotBot_DeviceBLE DEVICE;
		GameObject 	    robotMic;
		public BLEWalkieTalkieBot BLEBot;

		/// <summary>
		/// Set in Awake; the block-command and IR methods use it without a null check.
		/// </summary>
		static RobotControllerBLE instance;

		//..................... BLOCK COMMAND STRUCTURE
		protected struct MotorCommand {
			public int 		what;
			public float 	intensity;
			public float 	duration;
		}

		/// <summary>
		/// Slot 0 and slot 1 are the two motors sent by ApplyRealtimeCommands; the arms command
		/// uses slot 1 only.
		/// </summary>
		static MotorCommand[] realtimeCommand = new MotorCommand[2];
		/// <summary>
		/// Block commands whose duration Update counts down; only indexes 0 and 1 are read by the
		/// loops.
		/// </summary>
		MotorCommand[] command = new MotorCommand[3];
		bool updateCommand;
		Timer timerStep = new Timer();

		int[] sensorsValues = new int[2];
		static int OFF_LIMIT = 2000;
		/// <summary>
		/// Raw limits above which an IR reading counts as invalid (-1) in CheckVisibilityIR and
		/// IntensityIR.
		/// </summary>
		static int ON_LIMIT  = 4000;
		static int THRESHOLD_VISIBILITY = 1500;
		/// <summary>
		/// Eight samples per channel; the average drops the highest and lowest, so it divides by 6.
		/// </summary>
		static int CACHE_NUMBERS = 8;
		public static int WHITE_THRESHOLD = 700;


		private int[][]    sensorsChache;
		private int 	   indexSensorsCache;
		float timestamp = 0;

		void Awake()
		{
			instance = this;
			// The ROBOTMIC object is created once and kept across scene loads.
			if (robotMic==null) {
				robotMic = Instantiate(Resources.Load("ROBOTMIC")) as GameObject;
				BLEBot = robotMic.GetComponent<BLEWalkieTalkieBot>();
				DontDestroyOnLoad(robotMic);
			}
		}
		void Start () {
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
            ManagerDeviceBLE.singleton ().initialize ("Game.BLEStarterRobotBot_DeviceBLE");
			// Must follow initialize, because limits apply only to types registered there.
			ManagerDeviceBLE.singleton ().setupMaxNumDevices ("Game.BLEStarterRobotBot_DeviceBLE",1);
			ManagerDeviceBLE.singleton ().connectionAutomatic = false;
			// Plain assignment, so these replace any handlers set elsewhere.
			ManagerDeviceBLE.onConnectionDone     = new ManagerDeviceBLE.OnConnectionDone (NewConnection);
			ManagerDeviceBLE.onDisconnectionDone  = new ManagerDeviceBLE.OnDisconnectionDone(OnDisconnected);

		}
        IEnumerator TraceBatteryLevel()
        {
			Debug.Log("WAIT FOR TRACING...");

			// Waits 10 s, then logs the battery value once per second for as long as the coroutine
			// runs.
			yield return new WaitForSeconds(10.0f);   // waiting 10 sec when connection perform.
			Debug.Log("BEGIN TRACING...");

			while (true)
            {
				if (RobotControllerBLE.DEVICE!=null)
					Debug.Log ("BATTERY: "+RobotControllerBLE.DEVICE.BatteryValue ());
				else 
					Debug.Log ("Waiting for device...");

				yield return new WaitForSeconds(1);
			}
		}

		void NewConnection( DeviceBLE d ) {
			Debug.Log ("DEVICE NAME: " + d.name);

			GUI_Main_Base.singleton().ble_popup_active = true;

			// The cast holds because only the robot device type is registered in Start.
			DEVICE = (BLEStarterRobotBot_DeviceBLE)d;
			InitializeSensorsCaching ();
            InitRealtimeCommands();

			// Starts the device's send loop, which feeds queued bytes to the robot.
			StartCoroutine (DEVICE.FIFO_SendByte());
		}
		public void OnDisconnected( DeviceBLE d ) {
			//..............Deactivate all coroutine
			if (DEVICE!=null) StopCoroutine (DEVICE.FIFO_SendByte());
			DEVICE = null;
		}
		public static bool isConnectionReady () {
			return DEVICE!=null?DEVICE.isConnected:false;
		}
		public static bool isConnectionEnabled () {
			return ManagerDeviceBLE.singleton ().connectionEnabled;
		}
		public static bool isConnected() {
			return (DEVICE!=null);
		}
		/// <summary>
		/// Flips the enable flag; disabling disconnects the held device (scanOnEnd false, so no
		/// rescan), and enabling starts a scan.
		/// </summary>
		public static void ToggleConnection() {
			//........... Inverte il flag di connessione e disconnette la periferica gia connessa.
			bool wasEnabled = ManagerDeviceBLE.singleton ().connectionEnabled;
			if (wasEnabled)
				Debug.Log ("DISABLE BLE");
			else
				Debug.Log ("ENABLE BLE");

			ManagerDeviceBLE.singleton ().connectionEnabled = !wasEnabled;
			if (wasEnabled) {
				if (DEVICE != null)
					ManagerDeviceBLE.singleton ().disconnect (DEVICE.deviceID);
			} else {
				ManagerDeviceBLE.singleton ().StartScan();		
			}
		}
		void OnApplicationPause (bool pauseStatus) {
		}
		//............. Resetta tutti i comandi e mette il robot in stop.
		void InitRealtimeCommands() {
			for (int i = 0; i < 2; i++) {
				realtimeCommand[i].what      = BLEStarterRobotBot_DeviceBLE.MOTOR_BRAKE;
				realtimeCommand[i].intensity = 0;
				realtimeCommand[i].duration  = 0;
			}
		}
		//............. Movimenti base del robot
		public static void MoveAction( STATE_MOVE sm ) {
			RobotDescription rd = PlayerRobot.selected_robot_decription;
			// Every move starts both motors at full power for 2.5 s; the cases below change
			// direction and, for diagonals, one motor's power.
			realtimeCommand [0].duration = realtimeCommand [1].duration = 2.5f;
			realtimeCommand [0].intensity = realtimeCommand [1].intensity = 1f;
			switch (sm) {
			case STATE_MOVE.DOWN_RIGHT:
			case STATE_MOVE.DOWN_LEFT:
			case STATE_MOVE.DOWN:
				// _direct_drive_motor swaps the codes; straight moves give the two slots opposite
				// codes, and UP_RIGHT, for example, runs slot 1 at 0.65 and slot 0 at 1.
				realtimeCommand [0].what = rd._direct_drive_motor?BLEStarterRobotBot_DeviceBLE.MOTOR_FORWARD:BLEStarterRobotBot_DeviceBLE.MOTOR_BACKWARD;
				realtimeCommand [1].what = rd._direct_drive_motor?BLEStarterRobotBot_DeviceBLE.MOTOR_BACKWARD:BLEStarterRobotBot_DeviceBLE.MOTOR_FORWARD;
				if (sm == STATE_MOVE.DOWN_RIGHT) {
					realtimeCommand [1].intensity = TURN_VALUE;
				} else if (sm == STATE_MOVE.DOWN_LEFT) {
					realtimeCommand [0].intensity = TURN_VALUE;
				}
				break;
			case STATE_MOVE.UP:
			case STATE_MOVE.UP_RIGHT:
			case STATE_MOVE.UP_LEFT:
				realtimeCommand[0].what = rd._direct_drive_motor?BLEStarterRobotBot_DeviceBLE.MOTOR_BACKWARD:BLEStarterRobotBot_DeviceBLE.MOTOR_FORWARD;
				realtimeCommand[1].what = rd._direct_drive_motor?BLEStarterRobotBot_DeviceBLE.MOTOR_FORWARD:BLEStarterRobotBot_DeviceBLE.MOTOR_BACKWARD;
				if (sm == STATE_MOVE.UP_RIGHT) {
					realtimeCommand [1].intensity = TURN_VALUE;
				} else if (sm == STATE_MOVE.UP_LEFT) {
					realtimeCommand [0].intensity = TURN_VALUE;
				}
				break;
			case STATE_MOVE.LEFT:
				// LEFT and RIGHT give both slots the same direction code.
				realtimeCommand [0].what = realtimeCommand [1].what =	rd._direct_drive_motor?BLEStarterRobotBot_DeviceBLE.MOTOR_FORWARD:BLEStarterRobotBot_DeviceBLE.MOTOR_BACKWARD;
				break;
			case STATE_MOVE.RIGHT:
				realtimeCommand [0].what = realtimeCommand [1].what =	rd._direct_drive_motor?BLEStarterRobotBot_DeviceBLE.MOTOR_BACKWARD:BLEStarterRobotBot_DeviceBLE.MOTOR_FORWARD;
				break;
			case STATE_MOVE.STOP:
				realtimeCommand [0].what = realtimeCommand [1].what = BLEStarterRobotBot_DeviceBLE.MOTOR_BRAKE;
				realtimeCommand [0].intensity = realtimeCommand [1].intensity = 0f;
				break;
			}
			ApplyRealtimeCommands ();
		}
		//................. Movimento frecce
		public static void RealtimeArmsCommand( ARMS_MOVE pm ) {
			RobotDescription rd = PlayerRobot.selected_robot_decription;
			// Only slot 1 changes; slot 0 keeps its last values and is sent again with it.
			realtimeCommand[1].intensity = 1f;
			switch (pm) {
			case ARMS_MOVE.UP:
				realtimeCommand [1].what = rd._arm_motors?BLEStarterRobotBot_DeviceBLE.MOTOR_FORWARD:BLEStarterRobotBot_DeviceBLE.MOTOR_BACKWARD;
				break;
			case ARMS_MOVE.DOWN:
				realtimeCommand [1].what = rd._arm_motors?BLEStarterRobotBot_DeviceBLE.MOTOR_BACKWARD:BLEStarterRobotBot_DeviceBLE.MOTOR_FORWARD;
				break;
			case ARMS_MOVE.STOP:
				realtimeCommand [1].what = BLEStarterRobotBot_DeviceBLE.MOTOR_BRAKE;
				realtimeCommand [1].intensity = 0f;
				break;
			}
			realtimeCommand [1].duration  = 2.5f;
			ApplyRealtimeCommands ();
		}
		public static void RealtimeMotorCommand( int idMotor, float power = 1f ) {
			// The sign of power picks the direction and its size is clamped to 0..1, e.g. -1.5
			// gives backward at 1, and 0 gives brake.
			float intensity 		= Mathf.Clamp01(Mathf.Abs(power));
			realtimeCommand[idMotor].what  = intensity == 0 ? BLEStarterRobotBot_DeviceBLE.MOTOR_BRAKE:( power > 0 ?    BLEStarterRobotBot_DeviceBLE.MOTOR_FORWARD :  BLEStarterRobotBot_DeviceBLE.MOTOR_BACKWARD );
			realtimeCommand[idMotor].duration  = 2.5f;
			realtimeCommand[idMotor].intensity = intensity;
			ApplyRealtimeCommands ();
		}
		static void ApplyRealtimeCommands() {
			int[] what = new int[2];
			float[] intensity = new float[2];
			float[] duration = new float[2];
			for (int i = 0; i < 2; i++) {
				what[i]      = realtimeCommand[i].what;
				intensity[i] = realtimeCommand[i].intensity;
				duration[i]  = realtimeCommand[i].duration;
			}
			// debugMotors is updated even when no device is connected.
			debugMotors.SetValues (what, intensity);
			if (DEVICE!=null)
				DEVICE.Motors (what, intensity, duration);
		}
		//........... Ecamina se ci sono dei comandi da trasmettere con intensita e durata e esegue fino alla soglia del tempo di invio comandi.
		void UpdateRuntimeMotorsCommands() {
			if (DEVICE==null)
				return;
			int[] what 		  = new int[2];
			float[] intensity = new float[2];
			float[] duration  = new float[2];
			float minTime = float.MaxValue;

			for (int i = 0; i < 2; i++) {
				//---  Update del tempo.	Il motivo	e perche se il timer dello step e stato fermato forzatamente, dal robot principale per qualche motivo devo poter aggiornare il tempo.
				if (timerStep.running)
					command[i].duration -= Time.deltaTime;

				command[i].duration = Mathf.Clamp(command[i].duration,0,float.MaxValue);
				//--- COMMAND IS DONE
				if(command[i].duration <= 0)
                {
                    //.... Nel caso sia finito
                    continue;
                }	
					//................. PREPARO IL COMANDO DA TRASMETTERE CORRENTE
				what[i]      = command[i].what;
				intensity[i] = command[i].intensity;

				// Trovo la durata di suddetto comando che tra tutti sara la piu minima in modo che tutti il comandi avendo la loro giusta durata lavorino in sincrono.
				float t = command[i].duration>2.5f?2.5f:command[i].duration;
				if (t<minTime)
					minTime = t;
			}
			// ...Test finishing command
			if (timerStep.Update (-1)) {
				// Prelevo i comandi.  Oppure se il comando e forzato deve essere cmq attiva e potenza a pieno.
				updateCommand=true;
			}
			//..... UPDATE
			if (updateCommand) {
				CheckMotors ();
				if (minTime != float.MaxValue) {
					for (int i = 0; i < 2; i++) {
						duration[i] = minTime;
					}
				}

				// The next resend comes after at most 0.1 s, or sooner when a command ends
				// earlier, e.g. 0.05.
				timerStep.Start(minTime>0.1f?0.1f:minTime);
				updateCommand = false;
				DEVICE.Motors (what, intensity, duration);
			} 
		}
		//................... Se la durata e minore o = a 0 devono essere forzati a zero.
		void CheckMotors() {
			for (int i = 0; i < 2; i++)
				if (command[i].duration <= 0) {
					command [i].what = BLEStarterRobotBot_DeviceBLE.MOTOR_BRAKE;
					command [i].intensity = 0;
					command [i].duration = 0;
				}
		}
		//................. Imposta il comando con la durata necessaria
		public static void BlockMotorCommand( int idMotor, float power = 1f, bool updateCommand = true, float d = 8888888f) {
			float intensity = Mathf.Clamp01(Mathf.Abs(power));
			instance.command[idMotor].what      = intensity == 0 ? BLEStarterRobotBot_DeviceBLE.MOTOR_BRAKE:( power > 0 ?    BLEStarterRobotBot_DeviceBLE.MOTOR_FORWARD :  BLEStarterRobotBot_DeviceBLE.MOTOR_BACKWARD );
			instance.command[idMotor].duration  = intensity == 0 ? 0.1f : d;
			instance.command[idMotor].intensity = intensity;
			instance.updateCommand = updateCommand;
		}
		///......... Motor duration update
		void Update() {
			UpdateRuntimeMotorsCommands ();
		}
		//................ Se realtime le principali coroutine si disattivano perche usano lo update principale della classe
		public static void RealtimeMode( bool realtime ) {
			if (instance != null)
				instance.enabled = !realtime;
		}
		//............. Ferma i comandi futuri
		public static void StartScheme() {
			// Clears both block slots and stops the timer, so nothing is sent until a new
			// BlockMotorCommand.
			for (int i = 0; i < 2; i++) {
				instance.command[i].what = 0;
				instance.command[i].intensity = 0;
				instance.command[i].duration = 0;
			}
			instance.timerStep.Stop ();
			instance.updateCommand = false;
		}
		public static void PlaySound( int n_sound, bool loop ) { PlaySound(SoundCollector.singleton().getFileNamebyID(n_sound)); }
		public static void PlaySound( string soundName ) {
	
			// A sound starts only while the device is in SOUND_STREAMING_WAIT; otherwise the call
			// is ignored.
			if (DEVICE!=null && DEVICE.GetStatusStreaming() == BLEStarterRobotBot_DeviceBLE.SOUND_STREAMING_WAIT) {
				DEVICE.PlayStreamAudioSfx(soundName,instance.BLEBot);
			}
		}
		public static bool isPlayingAudio() {
			return DEVICE!=null && DEVICE.GetStatusStreaming() == BLEStarterRobotBot_DeviceBLE.SOUND_STREAMING_SEND;
		}
		public static void StopSound() {
			if (DEVICE!=null)
				DEVICE.StopAudio();
		}



		//........... SENSOR IR CACHING
		private void InitializeSensorsCaching() {
			// The device calls UpdateSensorsValues on new data; the cache is allocated only once
			// and kept across reconnections.
			DEVICE.onDidReceiveSensorsData = UpdateSensorsValues;
			if (sensorsChache == null) {
				sensorsChache = new int[CACHE_NUMBERS][];
				for (int i=0; i<sensorsChache.Length; i++)
					sensorsChache [i] = new int[2] {0,0 };
			}


		}
		private void UpdateSensorsValues() {
			int[] tempValue = new int[2];
			// Only sensor 0 is read, stored as [ON, OFF], matching the indexes that
			// CheckVisibilityIR uses for idIR 0.
			tempValue[0] = DEVICE.IRValueON(0);
			tempValue[1] = DEVICE.IRValueOFF(0);
			// Logs at most once per second.
			if (Time.realtimeSinceStartup - timestamp > 1f) {
				Debug.Log("IR:: ON: "+tempValue[0]+" -- OFF: "+tempValue[1]);
				Debug.Log("BATTERY: " + DEVICE.BatteryValue());

				timestamp = Time.realtimeSinceStartup;
			}
			sensorsChache [indexSensorsCache ++] = tempValue;
			// Ring buffer: after index 7 the write position goes back to 0.
			if (indexSensorsCache > (sensorsChache.Length - 1))
				indexSensorsCache = 0;
			UpdateReferenceSensors ();
		}
		private void UpdateReferenceSensors() {
			for (int i = 0; i < sensorsValues.Length; i++) {
				sensorsValues [i] = 0;
				int maxValue = int.MinValue;
				int minValue = int.MaxValue;
				for (int s = 0; s < sensorsChache.Length; s++) {
					int value = sensorsChache[s][i];
					maxValue = Mathf.Max (maxValue, value);
					minValue = Mathf.Min (minValue, value);
					sensorsValues [i] += value;
				}
				// Trimmed mean with integer division: samples 10,10,10,10,10,10,0,100 sum to 160,
				// minus 100 and 0 gives 60, and 60/6 = 10.
				sensorsValues [i] -= (maxValue + minValue);
				sensorsValues [i] /= (sensorsChache.Length -2); //--> Media countando il valore max e min utilizzato per filtrare
			}
        }
        public static int CheckVisibilityIR(int idIR) {
           
            int OFF = instance.sensorsValues[idIR * 2 + 1];
            int ON = instance.sensorsValues[idIR * 2 ];
            // Returns -1 if either average is over its limit, 1 if ON exceeds OFF by more than
            // 1500 (ON 3000 and OFF 1000 give 1), and 0 otherwise.
            if (OFF > OFF_LIMIT)
                return -1;
            if (ON > ON_LIMIT)
                return -1;
            return ((ON - OFF) > THRESHOLD_VISIBILITY) ? 1 : 0;
        }
		public static int IntensityIR(int idIR) {
			int OFF = instance.sensorsValues[idIR * 2 + 1];
			int ON = instance.sensorsValues[idIR * 2 ];
			if (OFF > OFF_LIMIT)
				return -1;
			if (ON > ON_LIMIT)
				return -1;
			// Same validity checks, but returns the raw difference, e.g. 2000.
			return (ON - OFF);
		}
		public static bool CheckTouch() {
			if (DEVICE == null)
				return false;
			return DEVICE.ButtonValue()!=0;
		}
		public static int[] GetLeds() {
			if (DEVICE == null)
				return null;
			// Returns a new array holding the device's first two LED values.
			int[] result = new int[2];
			int[] cur = DEVICE.GetLeds ();
			for (int i = 0; i < 2; i++)
				result[i]=cur [i]; 
			return result;
		}
		public static void SetLeds(int value1,int value2) {
			if (DEVICE == null)
				return;
			DEVICE.SetLeds (value1, value2);
		}
		public static void SendActivationIR() {
			if (DEVICE == null)
				return;
			DEVICE.SendActivationIR ();
		}
		public static void SendActivationBattery() {
			if (DEVICE == null)
				return;
			DEVICE.SendActivationBattery();
		}
		//................. Percentuale di carica della batteria
		static float 	BATTERY_LOW  = 1000;
		static float 	BATTERY_HIGH = 1600;
		/// <summary>
		/// A raw value of 0 is reported as full (1); otherwise 1000 maps to 0 and 1600 to 1, so
		/// 1300 gives 0.5, and the result is not clamped, so 1700 gives about 1.17.
		/// </summary>
		public static float BatteryValue() {
			if (DEVICE == null)
				return -1;
			int curValue = DEVICE.BatteryValue();
			if (curValue == 0)
				return 1;
			return (curValue - BATTERY_LOW)/(BATTERY_HIGH-BATTERY_LOW);
		}
	}
}
