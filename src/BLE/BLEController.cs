/*
 * Wraps calls into a native Android BLE plugin and keeps acknowledged writes in order. Every
 * bridge call goes through AndroidCall, which gets the current Unity activity, asks the plugin
 * class for its instance for that activity, and calls a method named by a string. InitBLEFramework
 * has to run first: it creates the persistent handler object that receives plugin callbacks and
 * subscribes WriteACK to the write-acknowledgement event. Writes with a response go into three
 * parallel lists and only the head is sent; each ACK or NextWriteFromError removes the head and
 * sends the next, so at most one acknowledged write is pending at the plugin.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace BLE
{

    public class BLEController {

        /// <summary>
        /// Null until InitBLEFramework runs. firstInitBLEFramework reports this null state, and it
        /// is also the guard that keeps initialization from running twice.
        /// </summary>
        static private BLEControllerEventHandler eventController = null;

		/// <summary>
		/// Limit on queued acknowledged writes. Once 1024 entries are pending, counting the one in
		/// flight, WriteCommand with withResponse true drops the new write without any signal.
		/// </summary>
		static int LIST_COMMAND_LIMIT = 1024;
        /// <summary>
        /// commands, uuidCommands and peripheralCommands form one FIFO split across three lists.
        /// Index 0 in each is the write waiting for its ACK, and every add or remove touches all
        /// three so the indices stay aligned.
        /// </summary>
        static List<byte[]> commands = new List<byte[]>();
        static List<string> uuidCommands = new List<string>();
        static List<string> peripheralCommands = new List<string>();

        /// <summary>
        /// Reads UnityPlayer.currentActivity, passes it to the plugin's static getInstance and
        /// calls the named void method with args. Each Java reference is released by its using
        /// block after the call. This path needs the Android Java bridge, and InitBLEFramework is
        /// the only method here that checks Application.platform before calling.
        /// </summary>
        static private void AndroidCall(string name, params object[] args) {
			using (AndroidJavaClass cls_UnityPlayer  = new AndroidJavaClass ("com.unity3d.player.UnityPlayer")) {
				using (AndroidJavaObject activity = cls_UnityPlayer.GetStatic<AndroidJavaObject> ("currentActivity"))
				{
					using(AndroidJavaClass cls_com = new AndroidJavaClass("com.teldevio.ble.BleFramework"))
					{
						using(AndroidJavaObject instance_BleFramework = cls_com.CallStatic<AndroidJavaObject>("getInstance", (object)activity))
						{
							instance_BleFramework.Call(name,args);
						}
					}
				}
			}
        }

		/// <summary>
		/// Uses the same lookup chain as the void overload, but returns the Java method's result
		/// converted to T. The bool and string queries below go through it.
		/// </summary>
		static private T AndroidCall<T>(string name, params object[] args) {
			using (AndroidJavaClass cls_UnityPlayer  = new AndroidJavaClass ("com.unity3d.player.UnityPlayer")) {
				using (AndroidJavaObject activity = cls_UnityPlayer.GetStatic<AndroidJavaObject> ("currentActivity"))
				{
					using(AndroidJavaClass cls_com = new AndroidJavaClass("com.teldevio.ble.BleFramework"))
					{
						using(AndroidJavaObject instance_BleFramework = cls_com.CallStatic<AndroidJavaObject>("getInstance", (object)activity))
						{
							return instance_BleFramework.Call<T>(name,args);
						}
					}
				}
			}
        }


        /// <summary>
        /// True until InitBLEFramework has run once, so callers can tell whether setup is still
        /// needed.
        /// </summary>
        public static bool firstInitBLEFramework
        {
            get { return (eventController == null); }
        }


        /// <summary>
        /// Setup that runs only once. The handler object is created and kept across scene loads so
        /// callbacks keep arriving, and then the Android plugin is initialized. WriteACK is
        /// subscribed inside the guard, so repeated calls never attach it twice; a double
        /// subscription would remove two queued writes per ACK.
        /// </summary>
        public static void InitBLEFramework()
        {

            if (eventController == null) {
                GameObject go = new GameObject ("BLEControllerEventHandler");
                eventController = go.AddComponent<BLEControllerEventHandler>();
                GameObject.DontDestroyOnLoad(go);

                if(Application.platform == RuntimePlatform.Android)
                    AndroidCall ("_InitBLEFramework");

                BLEControllerEventHandler.OnBleDidReceiveAckWriteEvent += WriteACK;
            }
        }


		/// <summary>
		/// Returns without scanning unless the plugin reports that the previous search has
		/// finished. The arguments 5 and 8 are passed through to the plugin unchanged.
		/// </summary>
		public static void ScanForPeripherals()
		{
			if (!SearchDevicesDidFinish ()) // esta escanenado, sino crasheat android
				return;
			
			AndroidCall ("_ScanForPeripherals", 5, 8);
        }

        /// <summary>
        /// Unlike ScanForPeripherals, this calls the plugin without checking SearchDevicesDidFinish
        /// first.
        /// </summary>
        public static void ScanForAdvPeripherals(int offsetByte, int numBytes)
        {
			AndroidCall ("_ScanForAdvPeripherals", offsetByte, numBytes);
		}

        public static void StopScan()
        {
			AndroidCall ("_StopScan");
        }

		public static bool SearchDevicesDidFinish()
		{
			return AndroidCall<bool> ("_SearchDevicesDidFinish");
        }

        public static bool IsDeviceConnected(string peripheralID) {
			return AndroidCall<bool> ("_IsDeviceConnected", peripheralID);
        }


        /// <summary>
        /// Returns the plugin's JSON text. After a successful scan, the event handler reads the
        /// "data" array from it.
        /// </summary>
        public static string GetListOfDevices()
        {
			return AndroidCall<string> ("_GetListOfDevices");
        }


        /// <summary>
        /// Returns JSON text. ScanServices reads a "services" array from it, where each item has
        /// "Uuid" and "characteristics".
        /// </summary>
        public static string GetListOfServices(string peripheralID)
        {

			return AndroidCall<string> ("_GetListServices", peripheralID);
        }


        
        public static bool ConnectPeripheralAtIndex(int peripheralIndex)
        {
			return AndroidCall<bool> ("_ConnectPeripheralAtIndex", peripheralIndex);
        }

        public static bool ConnectPeripheral(string peripheralID)
        {
			return AndroidCall<bool> ("_ConnectPeripheral", peripheralID);
        }

        public static bool BondPeripheral(string peripheralID)
        {
			return AndroidCall<bool> ("_CreateBondPeripheral", peripheralID);
        }

        public static bool RemoveBondPeripheral(string peripheralID)
        {
			return AndroidCall<bool> ("_RemoveBondPeripheral", peripheralID);
        }


        public static void DisconnectPeripheral(string peripheralID)
        {
			AndroidCall ("_DisconnectPeripheral", peripheralID);
        }
        

        /// <summary>
        /// Only WriteCommand and WriteACK call this, so every write goes through one of those two
        /// paths.
        /// </summary>
        static bool SendData(string peripheralID, string Uuid, byte[] data, int length, bool withResponse)
        {
			return AndroidCall<bool> ("_SendData", peripheralID, Uuid, data, withResponse);
        }

        public static bool ReadData(string peripheralID, string Uuid)
        {
			return true;
        }

        public static bool SetCharacteristicNotification(string peripheralID, string Uuid, bool enabled)
        {
			return AndroidCall<bool> ("_SetCharacteristicNotification", peripheralID, Uuid, enabled);
        }
			


        ///// queue utils
        public static bool queueWithValue()
        {
            return commands.Count > 0;
	    }

        /// <summary>
        /// With withResponse false the data is sent at once and never queued, so it can go out
        /// while an acknowledged write is still pending. With true the write is appended, and it is
        /// sent immediately only if it became the only entry (Count == 1). Otherwise WriteACK sends
        /// it later. Example: three calls in a row send only the first one, and the other two wait
        /// for two ACKs.
        /// </summary>
        public static void WriteCommand(string peripheralID, string chUuid, byte[] data, bool withResponse = true)
        {
            if (withResponse)
            {
                if(commands.Count < LIST_COMMAND_LIMIT)
                {
                    uuidCommands.Add(chUuid);
                    commands.Add(data);
                    peripheralCommands.Add(peripheralID);
                    if (commands.Count == 1)
                    {
                        SendData(peripheralID, chUuid, data,data.Length, true);
                    }
                }
			}
			else
            {
                SendData(peripheralID, chUuid, data,data.Length, false);
			}
        }

        /// <summary>
        /// Runs on each successful write ACK. It removes the acknowledged head and sends the new
        /// head if one exists. An ACK that arrives while the queue is empty changes nothing.
        /// </summary>
        static void WriteACK()
        {
            if (commands.Count > 0)
            {
                commands.RemoveAt(0);
                uuidCommands.RemoveAt(0);
                peripheralCommands.RemoveAt(0);

                if (commands.Count > 0)
                {
                    string peripheralID = peripheralCommands[0];
                    string uuid = uuidCommands[0];
                    byte[] data = commands[0];

                    SendData(peripheralID, uuid, data, data.Length,true);
                }
            }
        }

        /// <summary>
        /// Use after a write error to drop the failed head in the same way an ACK would, so later
        /// queued writes still get sent.
        /// </summary>
        public static void NextWriteFromError()
        {
            WriteACK();
        }

        /// <summary>
        /// Pending writes are discarded; a write already in flight still produces an ACK, so it
        /// stays at the head for that ACK to pop.
        /// </summary>
        public static void ClearWriteCommands()
        {
            // Example: with 4 entries, RemoveRange(1, 3) leaves only the head in each list. With 0
            // or 1 entries nothing changes.
            if (commands.Count > 1)
            {
                commands.RemoveRange(1, commands.Count - 1);
                uuidCommands.RemoveRange(1, uuidCommands.Count - 1);
                peripheralCommands.RemoveRange(1, peripheralCommands.Count - 1);
            }
        }



    }
}
