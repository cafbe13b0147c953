/*
 * Keeps a table of which BLE device types the app may connect to, runs the scan-then-connect cycle
 * through the native BLEController, and passes controller events to per-device DeviceBLE objects.
 * initialize registers DeviceBLE subclasses under their static DEVICE_NAME, hooks the controller
 * events and starts the framework, and a scan begins once initialization succeeds.
 * HandlePeripheralScan keeps only registered names, strongest signal first. NextConnect then walks
 * that list one device at a time, and each connection completes through ScanServices or
 * SubscriptionACK before the next is tried. Disconnection is chained one peripheral per disconnect
 * event, with an optional rescan once none remain. MessageSender queues SendMessage calls from any
 * thread and delivers a bounded number per frame in Update.
 */
using SimpleJSON;
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace BLE {
	// main class for manage N devices connection.
	public class ManagerDeviceBLE {
		//................... All delegates
		public delegate void OnConnectionDone( DeviceBLE device );
		public delegate void OnDisconnectionDone( DeviceBLE device );
		public delegate void OnPeripheralScanDone();


		/// <summary>
		/// When true, losing the last connected device starts a new scan; disconnect overwrites it
		/// with its scanOnEnd argument and initialize sets it back to true.
		/// </summary>
		private bool scanAfterDisconnection = true;
		//................... Classe interna in cui viene messo ts che la periferica e il massimo numero di connessioni permesse
		private class ConnectionParams
		{
			public Type     type;				// il tipo di classe
			/// <summary>
			/// A negative limit means unlimited; Available compares counterActive against it, so a
			/// limit of 1 with one active connection returns false.
			/// </summary>
			public int     maxConnection; 		// massimo numero di connessioni possibili ma -1 infinite
			public int     counterActive;		// numero di connessione attive
			public ConnectionParams() {
			}
			/// <summary>
			/// Setup also zeroes the active counter, not just the limit.
			/// </summary>
			public void Setup(int v) {
				maxConnection = v;
				Reset();
			}
			public void Reset() {
				counterActive = 0;
			}
			/// <summary>
			/// Called with +1 from ConnectionDone and -1 from OnDisconnected, keyed by device name.
			/// </summary>
			public void Add(int v) {
				counterActive += v;
			}
			public bool Available() {
				return maxConnection < 0 || (counterActive < maxConnection);
			}
		}
		//..................Array in cui vengono messi come chiave i nome delle periferiche e come argomento sono un array dei tipi
		//ovvero classi che contengono le caratteristiche delle periferiche.
		private Dictionary<string, ConnectionParams> connectionPermitted = new Dictionary<string, ConnectionParams>();
		//.................... Array delle periferiche che si vuole connettersi
		private Dictionary<string, DeviceBLE> devicesConnected = new Dictionary<string, DeviceBLE>();
		//...................Management flag
		private bool enableConnection = true;
		private bool autoConnection = true;
		/// <summary>
		/// Set only when NextConnect has examined every found device (true if at least one device
		/// is held), and cleared when the last device disconnects.
		/// </summary>
		private bool isConnected;
		private bool disconnectAll;
		/// <summary>
		/// disconnectAll makes OnDisconnected request the next device's disconnect;
		/// disconnectProcess blocks new disconnect and StartScan calls until a tracked peripheral
		/// reports its disconnection.
		/// </summary>
		private bool disconnectProcess;
		//..................Event
		public static OnConnectionDone 			onConnectionDone;
		public static OnDisconnectionDone 		onDisconnectionDone;
		public static OnPeripheralScanDone 		onPeripheralScanDone;
		//................... Variabile interne
		private List<DeviceINFO>            devicesFounded = new List<DeviceINFO>();
		/// <summary>
		/// Index of the next devicesFounded entry NextConnect will try; reset to 0 on every scan
		/// result.
		/// </summary>
		private int 						idDevicesExaminated;
		/// <summary>
		/// Address of the connection in progress, needed because the connect-error event carries
		/// only a message and the pending entry must still be removed from devicesConnected.
		/// </summary>
		private string 						tryToConnect;

		private static ManagerDeviceBLE managerBT = new ManagerDeviceBLE();
		public  static ManagerDeviceBLE singleton() {
			return managerBT;
		}
		/// <summary>
		/// Binds the controller's static events to this instance's handlers; initialize calls it
		/// only when BLEController.firstInitBLEFramework is true.
		/// </summary>
		private void SetupEvent() {
			BLEControllerEventHandler.OnBleDidInitializeEvent                   += new BLEControllerEventHandler.OnBleDidInitializeEventDelegate(HandleOnBleDidInitializeEvent);
			BLEControllerEventHandler.OnBleDidInitializeErrorEvent              += new BLEControllerEventHandler.OnBleDidInitializeErrorEventDelegate(HandleOnBleDidInitializeErrorEvent);
			BLEControllerEventHandler.OnBleDidConnectEvent                      += new BLEControllerEventHandler.OnBleDidConnectEventDelegate(HandleOnBleDidConnectEvent);
			BLEControllerEventHandler.OnBleDidConnectErrorEvent                 += new BLEControllerEventHandler.OnBleDidConnectErrorEventDelegate(HandleOnBleDidConnectErrorEvent);
			BLEControllerEventHandler.OnBleDidReceiveDataEvent                  += new BLEControllerEventHandler.OnBleDidReceiveDataEventDelegate(HandleOnDidReceiveDataEvent);
			BLEControllerEventHandler.OnBleDidReceiveACKSubscriptionEvent       += new BLEControllerEventHandler.OnBleDidReceiveACKSubscriptionEventDelegate (SubscriptionACK);
			BLEControllerEventHandler.OnBleDidCompletePeripheralScanEvent       += new BLEControllerEventHandler.OnBleDidCompletePeripheralScanEventDelegate(HandlePeripheralScan);
			BLEControllerEventHandler.OnBleDidDisconnectEvent                   += new BLEControllerEventHandler.OnBleDidDisconnectEventDelegate(OnDisconnected);
			BLEControllerEventHandler.OnBleDidReceiveErrorWriteEvent            += new BLEControllerEventHandler.OnBleDidReceiveErrorWriteEventDelegate(WriteError);
		}
		//.............. Property
		public Dictionary<string, DeviceBLE> connections { get { return devicesConnected;  } }
		public bool connectionEnabled {
			get {return enableConnection;}
			set { enableConnection = value; }
		}
		public bool connectionAutomatic {
			get {return autoConnection;}
			set { autoConnection = value;}
		}
		//........... Se false non posso far nessun azione finche non e' true
		public bool isConnectionReady() {
			return isConnected;
		}
		//........... Si deve inizializzare le periferiche che necessitano di connessioni.
		public void setupDevices( params string[] paramsDevices ) {
			//........... Esamina le periferiche BLE a cui connettersi
			if (paramsDevices.Length == 0)
				return;

			// Each argument is a type name that Type.GetType can resolve; the type's static
			// DEVICE_NAME gives the key, and Dictionary.Add throws if the same name is registered
			// twice.
			for (Int32 i=0; i<paramsDevices.Length; i++) {
				Type  type = Type.GetType(paramsDevices[i]);
				string nameDevice = type.GetProperty("DEVICE_NAME").GetValue(null, null) as string;
				ConnectionParams c   = new ConnectionParams ();
				c.type = type;
				// New entries start unlimited until setupMaxNumDevices sets a limit.
				c.Setup (-1);
				connectionPermitted.Add (nameDevice,c);
			}
		}
		// Il numero massimo di connessioni possibili per ogni periferica
		public void setupMaxNumDevices( params object[] paramsDevices ) {
			//........... Esamina le periferiche BLE a cui connettersi
			if (paramsDevices.Length == 0)
				return;
			// Arguments come in pairs of type name and boxed int, e.g.
			// ("Game.BLEStarterRobotBot_DeviceBLE", 1); an odd count is ignored entirely.
			if ((paramsDevices.Length%2) != 0)
				return;
			for (Int32 i=0; i<paramsDevices.Length; i+=2) {
				Type  type = Type.GetType(paramsDevices[i]as string);
				string nameDevice = type.GetProperty("DEVICE_NAME").GetValue(null, null) as string;
				// Types not registered through setupDevices are skipped, so this must run after
				// initialize or setupDevices.
				if (connectionPermitted.ContainsKey (nameDevice))
					connectionPermitted [nameDevice].Setup ((Int32)paramsDevices [i + 1]);
			}
		}
		//........... BLE frameworkd initialization
		public void initialize( params string[] paramsDevices ) {

			setupDevices (paramsDevices);
			scanAfterDisconnection = true;

			if (BLEController.firstInitBLEFramework) {
				SetupEvent();
				BLEController.InitBLEFramework ();
			}
			return;
		}
		//................... Disconnection all device
		public void disconnect( string peripheralID, bool scanOnEnd = false, bool allDevices = false ) {
			if (disconnectProcess)
				return;
			// The settings are stored for OnDisconnected, which runs when the controller reports
			// the disconnection.
			scanAfterDisconnection = scanOnEnd;
			disconnectAll = allDevices;
			disconnectProcess = true;
			BLEController.DisconnectPeripheral (peripheralID);
		}
		private void OnDisconnected(string peripheralID) {
			BLEController.ClearWriteCommands ();

			// Unknown peripheral IDs stop here and leave every flag unchanged.
			if (!devicesConnected.ContainsKey (peripheralID)) return;
			disconnectProcess = false;
			DeviceBLE currentDEVICE = devicesConnected [peripheralID];

			// Frees the connection slot so a later NextConnect can use it again.
			connectionPermitted [currentDEVICE.name].Add (-1);
			currentDEVICE.HandleOnDidReceiveDisconnect ();
			devicesConnected.Remove (peripheralID);
			if (onDisconnectionDone != null)
				onDisconnectionDone (currentDEVICE);

			// With no devices left, the flags are cleared and an optional scan starts; otherwise,
			// with disconnectAll, the next device is disconnected with the same settings.
			if (devicesConnected.Count == 0) {
				disconnectAll = false;
				isConnected = false;
				if (scanAfterDisconnection)
					StartScan();
			} else 	if (disconnectAll) {
				disconnect(FirstOfDictionary(devicesConnected).Value.deviceID,scanAfterDisconnection,true);
			}
		}
		//..................... Errore inizializzazione BLE
		private void HandleOnBleDidInitializeErrorEvent( string errorMessage ) {
			Debug.Log("ManagerDeviceBLE: HandleOnBleDidInitializeErrorEvent: Error initializing BLE Framework: " + errorMessage);
		}

		private void HandleOnBleDidInitializeEvent() {
			Debug.Log("ManagerDeviceBLE: HandleOnBleDidInitializeEvent: BLE framework successful initialization");
			StartScan ();
		}
		/// <summary>
		/// If devices are connected, they are all disconnected first with scanOnEnd true, and the
		/// scan then starts from OnDisconnected once the dictionary is empty.
		/// </summary>
		public void StartScan() {
			if (disconnectProcess)
				return;
			devicesFounded.Clear ();
			if (devicesConnected.Count>0) {
				disconnect (FirstOfDictionary(devicesConnected).Value.deviceID,true,true);
			} 
			else {
				BLEController.ScanForPeripherals ();
			}
		}
		public void StartAdvScan(int offsetByte, int numBytes) {
			BLEController.ScanForAdvPeripherals (offsetByte, numBytes);
		}
		public void StopScan() {
			BLEController.StopScan ();
		}
		public List<DeviceINFO> devices {
			get { return devicesFounded;}
			set {}
		}
		/// <summary>
		/// devicesFounded is cleared in StartScan, not here, so results add to the current list.
		/// </summary>
		private void HandlePeripheralScan( JSONArray array ) {
			if (!enableConnection)
				return;
			idDevicesExaminated = 0;
			for (Int32 i=0; i<array.Count; i++) {
				JSONNode node = array [i];

				string nameDevice = (string)node["name"];
				// Unregistered names are dropped, which is why Connect and NextConnect can index
				// connectionPermitted by any found name.
				if (!connectionPermitted.ContainsKey(nameDevice))
					continue;
				DeviceINFO di = new DeviceINFO ();
				di.name = nameDevice;
				di.address = (string)node["address"];
				di.advertising = (string)node["advertising"];
				di.rssi = node ["rssi"].AsInt;
				Debug.Log ("advertising " + di.advertising);
				devicesFounded.Add (di);
			}
			// Sorts by RSSI descending, e.g. -40 before -70, so the strongest signal is tried
			// first.
			devicesFounded.Sort ( (DeviceINFO x, DeviceINFO y)  => y.rssi.CompareTo (x.rssi));
			if (onPeripheralScanDone!=null)
				onPeripheralScanDone ();
			// With autoConnection off, connecting waits for StartConnection or Connect.
			if (autoConnection)
				NextConnect ();
		}
		//........ Method chiamati da MESSAGE.UNITY
		public void Connect(string p_address) {
			// Connects to the scanned device with this address without checking the connection
			// limit; an address already in devicesConnected makes Dictionary.Add throw.
			for (Int32 i=0; i<devicesFounded.Count; i++) {
				DeviceINFO d = devicesFounded [i];
				if (d.address == p_address) {
					ConnectionParams cp = connectionPermitted [d.name];
					Type type = cp.type;
					DeviceBLE deviceBTINSTANCE = Activator.CreateInstance (type) as DeviceBLE;
					deviceBTINSTANCE.name 		= d.name;
					tryToConnect = deviceBTINSTANCE.deviceID	= d.address;

					devicesConnected.Add (deviceBTINSTANCE.deviceID,deviceBTINSTANCE);
					BLEController.ConnectPeripheral (deviceBTINSTANCE.deviceID);					
				}
			}
		}
		public void Bond(string p_address) {

			BLEController.BondPeripheral (p_address);
		}
		//..................... Start the connection procedure
		public void StartConnection() {
			NextConnect ();
		}
		//.................... Connette perifieriche fino a esaurimento
		private void NextConnect() {
			if (!enableConnection)
				return;
			// Once every found entry is examined, readiness means at least one device is held; if
			// none is, scanning starts again.
			if (idDevicesExaminated >= devicesFounded.Count) {
				isConnected = devicesConnected.Count>0;
				if (!isConnected) {
					StartScan ();
				}
				return;
			}
			//........  Ho periferiche valide da analizzare
			DeviceINFO di	= devicesFounded[idDevicesExaminated++];

			//.......... La periferica puo connettersi alla app
			if (connectionPermitted.ContainsKey (di.name)) {
				ConnectionParams cp = connectionPermitted [di.name];

				// Entries that are over their limit or unregistered are skipped by recursion, so
				// at most one ConnectPeripheral request is pending; the next step runs from
				// ConnectionDone or the connect-error handler.
				if (cp.Available ()) {
					Type type = cp.type;
					DeviceBLE deviceBTINSTANCE = Activator.CreateInstance (type) as DeviceBLE;
					deviceBTINSTANCE.name 		= di.name;
					tryToConnect = deviceBTINSTANCE.deviceID	= di.address;

					// The device is stored before the connection completes so that the connect,
					// data and ACK events can find it by ID.
					devicesConnected.Add (deviceBTINSTANCE.deviceID,deviceBTINSTANCE);
					BLEController.ConnectPeripheral (deviceBTINSTANCE.deviceID);

				} else {
					NextConnect ();
				}

			} else 	{
				//..... Cerca la periferica da analizzare fino a esaurimento.
				NextConnect ();
			}

		}
		private void HandleOnBleDidConnectEvent( string peripheralID ) {

			tryToConnect = string.Empty;
			ScanServices (peripheralID);
		}
		private void HandleOnBleDidConnectErrorEvent( string errorMessage ) {
			Debug.Log ("ManagerDeviceBLE: HandleOnBleDidConnectErrorEvent: Error connect BLE Framework: " + errorMessage);
			// Removes the pending device by its stored address, then moves on to the next
			// candidate.
			devicesConnected.Remove (tryToConnect);
			tryToConnect = string.Empty;
			NextConnect ();
		}
		/// <summary>
		/// Calls a public method of the device by name through reflection; userParameters must
		/// match its signature, and an unknown peripheralID throws KeyNotFoundException.
		/// </summary>
		public void Command(string peripheralID,string command, params object[] userParameters) {
			DeviceBLE    currentDEVICE = devicesConnected[peripheralID];
			Type   	type = currentDEVICE.GetType();
			MethodInfo 	method = type.GetMethod(command);
			if (method != null) {
				method.Invoke(currentDEVICE,userParameters);
			} else 	{
				Debug.Log("Mothod " + command + " NOT exits in " + type.ToString());
			}
		}
		private void ConnectionDone(DeviceBLE device) {
			if (onConnectionDone!=null)
				onConnectionDone (device);

			// The slot is counted only when the device reports its setup as complete.
			connectionPermitted[device.name].Add (1);
			if (autoConnection)
				NextConnect ();
		}
		private void ScanServices(string peripheralID) {
			DeviceBLE currentDEVICE = devicesConnected[peripheralID];
			// If the device's ScanServices returns false, completion comes later, when
			// SubscriptionACK reports true.
			if (currentDEVICE.ScanServices ()) {
				ConnectionDone(currentDEVICE);
			}
		}
		private void SubscriptionACK( string peripheralID,string UuidCharacteristic ) {
			DeviceBLE    currentDEVICE = devicesConnected[peripheralID];
			if (currentDEVICE.SubscriptionACK (UuidCharacteristic)) {
				ConnectionDone(currentDEVICE);
			}
		}
		private void HandleOnDidReceiveDataEvent( string peripheralID,string UuidCharacteristic, byte[] data) {
			DeviceBLE    currentDEVICE = devicesConnected[peripheralID];
			currentDEVICE.HandleOnDidReceiveDataEvent (UuidCharacteristic,data);
		}

		private void WriteError() {
			Debug.Log ("WriteError");
			// Lets the controller move on to its next queued write after a failed one.
			BLEController.NextWriteFromError ();
		}

		//...................... Utilities
		public static    string BytesToString(params byte[] data) {
			string result = string.Empty;
			for (Int32 i=0; i<data.Length; i++)
				result+=string.Empty + String.Format ("{0:X2}", data [i]);
			return	result.ToLower ();
		}
		//...................... Utility
		public static byte[] StringToBytes( string hexString) {
			// An odd-length string returns a single zero byte rather than throwing; "0aff" gives
			// {0x0A, 0xFF}.
			if ((hexString.Length % 2) != 0)
				return new byte[1];
			byte[] returnBytes = new byte[hexString.Length/2];
			for (int i = 0; i < returnBytes.Length; i++)
				returnBytes[i] = Byte.Parse(hexString.Substring(i*2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
			return returnBytes;
		}
		public static int ByteToInt(params byte[] b) {
			int result = 0;
			for (int i = 0; i < b.Length; i++) {
				// Big-endian: {0x01, 0x02} gives 258; beyond four bytes the high bits are shifted
				// out.
				result = ((result << 8)) | b[i];
			}
			return result;
		}
		public static KeyValuePair<T,K> FirstOfDictionary<T,K>(Dictionary<T,K> d) {
			// Both callers reach this only when the dictionary is non-empty, so the first entry in
			// enumeration order is returned.
			var x = d.GetEnumerator();
			x.MoveNext();
			return x.Current;
		}
    }
    //..................... OGGETTO CHE VIENE PASSATO NEL CONTEXT DI MSGUNITY DOVE E' INSERITO NEL CODA DI LAVORO.
    public class MessageSender : MonoBehaviour {
        private struct MessageData
        {
            public MonoBehaviour receiver;
            public string method;
            public string message;
        }
        /// <summary>
        /// Caps delivery per frame so a long backlog is spread over several frames.
        /// </summary>
        public const int MAX_MESSAGES_PER_FRAME = 100;
        ConcurrentQueue<MessageData> queue;
        /// <summary>
        /// Set in Awake and cleared in OnDestroy.
        /// </summary>
        public static MessageSender Instance { get; private set; }
        void Awake()
        {
            queue = new ConcurrentQueue<MessageData>();
            Instance = this;
        }
        public void Enqueue( MonoBehaviour receiver, string method, string message)
        {
            MessageData ms = new MessageData();
            ms.receiver  = receiver;
            ms.method    = method;
            ms.message   = message;
            // The queue is concurrent, so Enqueue may run off the main thread; SendMessage itself
            // runs only in Update.
            queue.Enqueue(ms);
        }
        void Start ()
        {
        }

        void Update ()
        {
            MessageData d = new MessageData();
            // The counter is checked before TryDequeue, so once the cap is reached no message is
            // dequeued and lost.
            for (int i = 0; i < MAX_MESSAGES_PER_FRAME && queue.TryDequeue(out d); ++i)
            {
                d.receiver.SendMessage( d.method, d.message);
            }
        }
        void OnDestroy ()
        {
            Instance = null;
        }
    }
}
