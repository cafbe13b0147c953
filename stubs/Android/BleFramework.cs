// Stand-in for the Java BLE plugin com.teldevio.ble.BleFramework: talks to the robots in range (Device.Robot.inRange)
// and answers through UnitySendMessage to the GameObject "BLEControllerEventHandler", fields separated by '~'. A connect
// to an address not in range is answered, as by Android's GATT, only at the connect timeout, with a disconnection.
using System;
using System.Collections.Generic;
using System.Text;
using Device;
using UnityEngine;

namespace com.teldevio.ble
{
    public class BleFramework
    {
        internal static BleFramework instance;
        const float CONNECT_TIMEOUT = 5f; // s of game time
        List<Robot> found = new List<Robot>();
        Dictionary<string, float> connecting = new Dictionary<string, float>(); // address: Time.time of its timeout
        int advOffset, advBytes;

        public static BleFramework getInstance(object activity)
        {
            if (instance == null) instance = new BleFramework();
            Step();
            return instance;
        }

        // The robots' clock: notifications and connect timeouts fall due by Time.time. The engine calls it each frame.
        public static void Step()
        {
            foreach (Robot r in Robot.inRange.ToArray()) r.Step();
            if (instance == null) return;
            foreach (KeyValuePair<string, float> c in new List<KeyValuePair<string, float>>(instance.connecting))
                if (Time.time >= c.Value) { instance.connecting.Remove(c.Key); Send("OnBleDidDisconnect", c.Key + "~Success"); }
        }

        internal static void Send(string method, string message)
        {
            com.unity3d.player.UnityPlayer.UnitySendMessage("BLEControllerEventHandler", method, message);
        }

        static Robot InRange(string address)
        {
            return Robot.inRange.Find(r => r.address == address);
        }

        static Robot Connected(string address)
        {
            Robot r = InRange(address);
            return r != null && r.connected ? r : null;
        }

        public void _InitBLEFramework()
        {
            Send("OnBleDidInitialize", "Success");
        }

        // A scan ends within the call that starts it: it lists the robots then in range.
        public void _ScanForPeripherals(int offsetByte, int numBytes)
        {
            found = new List<Robot>(Robot.inRange);
            advOffset = offsetByte;
            advBytes = numBytes;
            Send("OnBleDidCompletePeripheralScan", "Success");
        }

        public void _ScanForAdvPeripherals(int offsetByte, int numBytes)
        {
            _ScanForPeripherals(offsetByte, numBytes);
        }

        public void _StopScan() { }

        public bool _SearchDevicesDidFinish()
        {
            return true;
        }

        // {"data":[{"name","address","advertising": base64 of numBytes advertised bytes from offsetByte,"rssi"}]}
        public string _GetListOfDevices()
        {
            StringBuilder s = new StringBuilder("{\"data\":[");
            for (int i = 0; i < found.Count; i++) {
                Robot r = found[i];
                int start = Math.Min(advOffset, r.advertisement.Length);
                byte[] adv = new byte[Math.Min(advBytes, r.advertisement.Length - start)];
                Array.Copy(r.advertisement, start, adv, 0, adv.Length);
                s.Append(i > 0 ? "," : "").Append("{\"name\":\"" + r.name + "\",\"address\":\"" + r.address + "\",\"advertising\":\""
                    + Convert.ToBase64String(adv) + "\",\"rssi\":" + r.rssi + "}");
            }
            return s.Append("]}").ToString();
        }

        public bool _IsDeviceConnected(string peripheralID)
        {
            return Connected(peripheralID) != null;
        }

        // {"services":[{"Uuid","characteristics":[...]}]}
        public string _GetListServices(string peripheralID)
        {
            if (Connected(peripheralID) == null) return "{\"services\":[]}";
            return "{\"services\":[{\"Uuid\":\"" + Robot.SERVICE + "\",\"characteristics\":[\"" + string.Join("\",\"", Robot.CHARACTERISTICS) + "\"]}]}";
        }

        public bool _ConnectPeripheralAtIndex(int peripheralIndex)
        {
            return peripheralIndex >= 0 && peripheralIndex < found.Count && _ConnectPeripheral(found[peripheralIndex].address);
        }

        public bool _ConnectPeripheral(string address)
        {
            Robot r = InRange(address);
            if (r == null) connecting[address] = Time.time + CONNECT_TIMEOUT;
            else { r.connected = true; Send("OnBleDidConnect", address + "~Success"); }
            return r != null;
        }

        public bool _CreateBondPeripheral(string address)
        {
            Robot r = InRange(address);
            if (r != null) r.bonded = true;
            return r != null;
        }

        public bool _RemoveBondPeripheral(string address)
        {
            Robot r = InRange(address);
            if (r != null) r.bonded = false;
            return r != null;
        }

        public void _DisconnectPeripheral(string peripheralID)
        {
            Robot r = InRange(peripheralID);
            if (r != null) r.Disconnect();
            connecting.Remove(peripheralID);
            Send("OnBleDidDisconnect", peripheralID + "~Success");
        }

        // Only a write with response is acknowledged.
        public bool _SendData(string peripheralID, string characteristic, byte[] data, bool withResponse)
        {
            Robot r = Connected(peripheralID);
            bool ok = r != null && r.Receive(characteristic, (byte[])data.Clone());
            if (withResponse) Send("OnBleDidReceiveACKWrite", ok ? "Success" : "Failed");
            return ok;
        }

        public bool _SetCharacteristicNotification(string peripheralID, string characteristic, bool enabled)
        {
            Robot r = Connected(peripheralID);
            if (r == null) return false;
            r.Subscribe(characteristic, enabled);
            Send("OnBleDidReceiveACKSubscription", peripheralID + "~" + characteristic);
            return true;
        }
    }
}
