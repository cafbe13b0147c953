/*
 * Keeps the state of one device (id, name, connection flag) and a sensor-data callback, with
 * virtual hooks that subclasses override; the base hooks do nothing, return true, or only clear
 * the connection flag. DeviceINFO is a plain record of a scanned device's name, address,
 * advertising text and rssi.
 */
using System;

namespace BLE
{
    public class DeviceBLE
    {
        public string deviceID;
        public string name;
        public bool isConnected;

        public delegate void OnDidReceiveSensorsData();
        public OnDidReceiveSensorsData onDidReceiveSensorsData;

        public DeviceBLE()
        {
            
        }

        public virtual void HandleOnDidReceiveDataEvent(string UuidCharacteristic, byte[] data) {

        }


        public virtual bool ScanServices()
        {
            return true;
        }

        public virtual bool SubscriptionACK(string UuidCharacteristic)
        {
            return true;
        }

        public virtual void HandleOnDidReceiveDisconnect()
        {
            isConnected = false;
        }

        /// <summary>
        /// Case-insensitive substring test that returns false, rather than throwing, when either
        /// argument is null; both strings are lowered with the current culture before Contains.
        /// </summary>
        public bool stringContains(string id, string what)
        {

            if (id == null || what == null)
                return false;

            return id.ToLower().Contains(what.ToLower());

        }
    }


    public class DeviceINFO
    {
        public string name;
        public string address;
        public string advertising;
        public int rssi;
        public DeviceINFO()
        {
            
        }

    }
}
