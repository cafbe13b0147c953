/*
 * Receives plugin callbacks as string messages on a MonoBehaviour and raises them again as typed
 * static events. Most messages are fields separated by '~', with the peripheral ID first. A status
 * of exactly "Success" selects the normal event, and any other status selects the matching error
 * event, which gets the whole raw message. Received data arrives in Base64 and is decoded to
 * bytes. After a successful scan, the handler fetches the device list through
 * BLEController.GetListOfDevices and parses it as JSON. All events are static, so subscribers need
 * no reference to the one handler object that BLEController creates.
 */
using System;
using UnityEngine;


namespace BLE
{
    public class BLEControllerEventHandler : MonoBehaviour
    {

        public delegate void OnBleDidCompletePeripheralScanErrorEventDelegate(string errorMessage);
        public delegate void OnBleDidCompletePeripheralScanEventDelegate(SimpleJSON.JSONArray peripherals);
        public delegate void OnBleDidConnectErrorEventDelegate(string errorMessage);
        public delegate void OnBleDidConnectEventDelegate(string peripheralID);
        public delegate void OnBleDidDisconnectErrorEventDelegate(string errorMessage);
        public delegate void OnBleDidDisconnectEventDelegate(string peripheralID);
        public delegate void OnBleDidInitializeErrorEventDelegate(string errorMessage);
        public delegate void OnBleDidInitializeEventDelegate();
        public delegate void OnBleDidReceiveACKSubscriptionEventDelegate(string peripheralID, string UuidCharacteristic);
        public delegate void OnBleDidReceiveAckWriteEventDelegate();
        public delegate void OnBleDidReceiveDataEventDelegate(string peripheralID, string UuidCharacteristic, byte[] data);
        public delegate void OnBleDidReceiveErrorWriteEventDelegate();

        //OnBleDidConnect: peripheralID ~ Success
        public static event OnBleDidConnectEventDelegate OnBleDidConnectEvent;

        /// <summary>
        /// Needs at least two '~' fields. A message without '~' makes comps[1] throw
        /// IndexOutOfRangeException before any event is raised. Example: "dev1~Success" raises
        /// OnBleDidConnectEvent with "dev1", while "dev1~Timeout" raises OnBleDidConnectErrorEvent
        /// with the full "dev1~Timeout".
        /// </summary>
        void OnBleDidConnect(string message)
        {
            Debug.Log("OnBleDidConnect: "+ message);

            string[] comps = message.Split('~');
            string peripheral = comps[0];
            string status = comps[1];

            if (status == "Success")
            {
                if (OnBleDidConnectEvent != null)
                {
                    OnBleDidConnectEvent(peripheral);
                }
            }
            else
            {
                if (OnBleDidConnectErrorEvent != null)
                {
                    OnBleDidConnectErrorEvent(message);
                }
            }
        }


        //OnBleDidDisconnect: peripheralID ~ Success
        public static event OnBleDidDisconnectEventDelegate OnBleDidDisconnectEvent;
        /// <summary>
        /// Parses the message the same way as OnBleDidConnect. The status comparison is exact and
        /// case-sensitive, so "success" counts as an error.
        /// </summary>
        void OnBleDidDisconnect(string message)
        {
            Debug.Log("OnBleDidDisconnect: "+ message);

            string[] comps      = message.Split('~');
            string peripheral   = comps[0];
            string status       = comps[1];

            if (status == "Success")
            {
                if (OnBleDidDisconnectEvent != null)
                {
                    OnBleDidDisconnectEvent(peripheral);
                }
            }
            else
            {
                if (OnBleDidDisconnectErrorEvent != null)
                {
                    OnBleDidDisconnectErrorEvent(message);
                }
            }

        }



        // OnBleDidReceiveData: peripheralID ~ [Characteristic UUID] ~ [BASE64]
        public static event OnBleDidReceiveDataEventDelegate OnBleDidReceiveDataEvent;
        /// <summary>
        /// The fields are the peripheral, the characteristic UUID and a Base64 payload. The payload
        /// is decoded before subscribers are checked, so invalid Base64 throws FormatException even
        /// when no one is listening. Extra '~' fields are ignored, and fewer than three throw
        /// IndexOutOfRangeException.
        /// </summary>
        void OnBleDidReceiveData(string message)
        {
            string[] comps = message.Split('~');
            string peripheral = comps[0];
            string UuidCharacteristic = comps[1];

            byte[] byteArray;

            byteArray   = Convert.FromBase64String(comps [2]);

            if (OnBleDidReceiveDataEvent != null)
            {
                OnBleDidReceiveDataEvent(peripheral, UuidCharacteristic, byteArray);
            }

        }



        // OnBleDidReceiveACKWrite: Success
        public static event OnBleDidReceiveAckWriteEventDelegate OnBleDidReceiveAckWriteEvent;
        /// <summary>
        /// A "Success" message moves BLEController's write queue forward, because InitBLEFramework
        /// subscribes WriteACK to OnBleDidReceiveAckWriteEvent. Any other message raises
        /// OnBleDidReceiveErrorWriteEvent, which has no arguments and which BLEController does not
        /// subscribe to. Calling BLEController.NextWriteFromError moves the queue forward in that
        /// case.
        /// </summary>
        void OnBleDidReceiveACKWrite(string message)
        {
            if (message == "Success")
            {
                if (OnBleDidReceiveAckWriteEvent != null)
                {
                    OnBleDidReceiveAckWriteEvent();
                }
            }
            else
            {
                if (OnBleDidReceiveErrorWriteEvent != null)
                {
                    OnBleDidReceiveErrorWriteEvent();
                }
            }

        }



        // OnBleDidReceiveACKSubscription: peripheralID ~ [Characteristic UUID]
        public static event OnBleDidReceiveACKSubscriptionEventDelegate OnBleDidReceiveACKSubscriptionEvent;
        /// <summary>
        /// The message is split only when there is a subscriber, so with no subscribers even a
        /// malformed message is ignored. SubscriptionACK in the device class enables the next
        /// waiting notification when it receives such an ACK.
        /// </summary>
        void OnBleDidReceiveACKSubscription(string message)
        {

            if (OnBleDidReceiveACKSubscriptionEvent != null)
            {
                string[] comps = message.Split('~');
                string peripheral = comps[0];
                string UuidCharacteristic = comps[1];

                OnBleDidReceiveACKSubscriptionEvent(peripheral,  UuidCharacteristic);
            }

        }


        // OnBleDidInitializeEvent 
        public static event OnBleDidInitializeEventDelegate OnBleDidInitializeEvent;
        /// <summary>
        /// Success is matched against the whole message, not a '~' field. On failure the message
        /// goes unchanged to OnBleDidInitializeErrorEvent.
        /// </summary>
        void OnBleDidInitialize(string message)
        {
            if (message == "Success")
            {
                if (OnBleDidInitializeEvent != null)
                {
                    OnBleDidInitializeEvent();
                }
            }
            else
            {
                if (OnBleDidInitializeErrorEvent != null)
                {
                    OnBleDidInitializeErrorEvent(message);
                }
            }

        }


        /// <summary>
        /// on ble did complete peripheral scan.
        /// </summary>
        /// <param name="message">Message.</param>
        //OnBleDidCompletePeripheralScan
        public static event OnBleDidCompletePeripheralScanEventDelegate OnBleDidCompletePeripheralScanEvent;
        /// <summary>
        /// On success, the device list is fetched synchronously from the plugin rather than read
        /// from the message. When N["data"] compares equal to null, subscribers receive a new empty
        /// JSONArray instead of null.
        /// </summary>
        void OnBleDidCompletePeripheralScan(string message)
        {
            if (message == "Success")
            {
				string list = BLEController.GetListOfDevices ();
				SimpleJSON.JSONNode N = SimpleJSON.JSONNode.Parse( list );

				SimpleJSON.JSONArray peripherals = new SimpleJSON.JSONArray ();
				if (N ["data"] != null) {
					peripherals = N ["data"].AsArray;
				}

                if (OnBleDidCompletePeripheralScanEvent != null)
                {
                    OnBleDidCompletePeripheralScanEvent(peripherals);
                }
            }
            else
            {
                if (OnBleDidCompletePeripheralScanErrorEvent != null)
                {
                    OnBleDidCompletePeripheralScanErrorEvent(message);
                }
            }

        }


        /*
         * EVENTS ERROR
         */

        public static event OnBleDidInitializeErrorEventDelegate OnBleDidInitializeErrorEvent;
        /// <summary>
        /// The connect, disconnect and scan error events receive the raw message with the
        /// peripheral ID and status still joined, so subscribers that need those fields have to
        /// split it themselves.
        /// </summary>
        public static event OnBleDidConnectErrorEventDelegate OnBleDidConnectErrorEvent;
        public static event OnBleDidDisconnectErrorEventDelegate OnBleDidDisconnectErrorEvent;
        public static event OnBleDidCompletePeripheralScanErrorEventDelegate OnBleDidCompletePeripheralScanErrorEvent;

        public static event OnBleDidReceiveErrorWriteEventDelegate OnBleDidReceiveErrorWriteEvent;

       


    }
}
