// Stand-in for the robot at the other end of the BLE plugin (a device, not rebuilt): it advertises, takes a connection,
// lists its six characteristics, keeps what the app writes to it and, once BUTTON and SENSOR are both subscribed,
// notifies them every notifyEvery seconds of Time.time. Tests and the host set its public members.
using System;
using System.Collections.Generic;
using com.teldevio.ble;
using UnityEngine;

namespace Device
{
    public class Robot
    {
        public const string SERVICE = "ab210776-333a-666b-2018-bdc2924135a0";
        public const string ADPCM_IN = "ab210776-333a-666b-2018-bdc2924135a3", ADPCM_IN_SYNC = "ab210776-333a-666b-2018-bdc2924135a4",
            BUTTON = "ab210776-333a-666b-2018-bdc2924135b1", SENSOR = "ab210776-333a-666b-2018-bdc2924135b2",
            MOTORS_OUT = "ab210776-333a-666b-2018-bdc2924135c1", LED_OUT = "ab210776-333a-666b-2018-bdc2924135c2";
        public static readonly string[] CHARACTERISTICS = { ADPCM_IN, ADPCM_IN_SYNC, BUTTON, SENSOR, MOTORS_OUT, LED_OUT };

        // The robots in range (one by default).
        public static List<Robot> inRange = new List<Robot> { new Robot("00:11:22:33:44:55") };

        // Back to one robot fresh in range and a fresh plugin.
        public static void Reset()
        {
            inRange = new List<Robot> { new Robot("00:11:22:33:44:55") };
            BleFramework.instance = null;
        }

        public struct Motor { public int direction, power, duration; } // 0 brake 1 forward 2 backward; 0..255; tens of ms

        public string name = "XStRobot", address;
        public int rssi = -55;
        public byte[] advertisement; // flags, then maker data: the 6 address bytes and 0, 1
        public bool connected, bonded;
        public HashSet<string> subscribed = new HashSet<string>();

        public Motor[] motors = new Motor[2];
        public byte[] motorsOut; // the last MOTORS_OUT packet
        public byte led;
        public List<byte> leds = new List<byte>(); // every LED byte received, in order
        public List<byte[]> adpcm = new List<byte[]>();

        public int irOn, irOff, battery = 1600;
        public byte button;
        public float notifyEvery = 0.1f;
        float nextNotify;

        public Robot(string address)
        {
            this.address = address;
            advertisement = new byte[13];
            new byte[] { 2, 1, 6, 9, 0xFF }.CopyTo(advertisement, 0);
            string[] hex = address.Split(':');
            for (int i = 0; i < 6 && i < hex.Length; i++) advertisement[5 + i] = Convert.ToByte(hex[i], 16);
            advertisement[12] = 1;
        }

        bool Notifying { get { return connected && subscribed.Contains(BUTTON) && subscribed.Contains(SENSOR); } }

        internal void Subscribe(string characteristic, bool enabled)
        {
            bool was = Notifying;
            if (enabled) subscribed.Add(characteristic); else subscribed.Remove(characteristic);
            if (!was) nextNotify = Time.time + notifyEvery;
        }

        internal bool Receive(string characteristic, byte[] data)
        {
            switch (characteristic) {
                case MOTORS_OUT:
                    if (data.Length != 6) return false;
                    motorsOut = data;
                    for (int i = 0; i < 2; i++) motors[i] = new Motor { direction = data[3 * i], power = data[3 * i + 1], duration = data[3 * i + 2] };
                    return true;
                case LED_OUT:
                    if (data.Length != 1) return false;
                    leds.Add(led = data[0]);
                    return true;
                case ADPCM_IN:
                    adpcm.Add(data);
                    return true;
                case ADPCM_IN_SYNC:
                    return true;
            }
            return false;
        }

        internal void Disconnect()
        {
            connected = false;
            subscribed.Clear();
        }

        internal void Step()
        {
            if (Notifying && Time.time >= nextNotify) {
                Notify();
                nextNotify = Time.time + notifyEvery;
            }
        }

        // Sends BUTTON (1 byte) and SENSOR (IR on, IR off, battery: 16 bit little-endian) now, when subscribed.
        public void Notify()
        {
            if (!Notifying) return;
            BleFramework.Send("OnBleDidReceiveData", address + "~" + BUTTON + "~" + Convert.ToBase64String(new[] { button }));
            byte[] s = { (byte)irOn, (byte)(irOn >> 8), (byte)irOff, (byte)(irOff >> 8), (byte)battery, (byte)(battery >> 8) };
            BleFramework.Send("OnBleDidReceiveData", address + "~" + SENSOR + "~" + Convert.ToBase64String(s));
        }

        // The robot drops the connection by itself.
        public void Drop()
        {
            if (!connected) return;
            Disconnect();
            BleFramework.Send("OnBleDidDisconnect", address + "~Success");
        }
    }
}
