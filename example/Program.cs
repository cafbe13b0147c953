// The start: plays the engine's part and starts the app.
//   example [seconds] [persistent folder]   (seconds: 10; folder: $APP_PERSISTENT_DATA or <temp>/robot-app)
// PlayerPrefs are kept in <persistent folder>/PlayerPrefs.txt ("langSelected<TAB>1" picks the second language).
using System;
using System.Globalization;
using System.IO;
using BLE;
using Game;
using UnityEngine;
using UnityEngine.UI;

static class Program
{
    static void Main(string[] args)
    {
        float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 10f;
        Host.assetsPath = Path.Combine(Root(Environment.CurrentDirectory) ?? Root(AppDomain.CurrentDomain.BaseDirectory), "Assets");
        Host.persistentDataPath = args.Length > 1 ? args[1]
            : Environment.GetEnvironmentVariable("APP_PERSISTENT_DATA") ?? Path.Combine(Path.GetTempPath(), "robot-app");
        Debug.Log("Persistent folder: " + Host.persistentDataPath);

        Setup.Start();
        for (float t = 0.5f; t < seconds && !Host.quitRequested; t += Setup.DT) Host.Frame(Setup.DT);

        Debug.Log("Language: " + Localization.getLanguage());
        if (GUI_main_menu.s_current)
            foreach (Text name in GUI_main_menu.s_current._panel_robot.GetComponentsInChildren<Text>()) Debug.Log("Robot: " + name.text);
        foreach (DeviceINFO d in ManagerDeviceBLE.singleton().devices) Debug.Log("Found: " + d.name + " " + d.address + " rssi " + d.rssi);
    }

    // The checkout holding Assets/: the current folder or the program's, or one above them.
    static string Root(string d)
    {
        while (d != null && !Directory.Exists(Path.Combine(d, "Assets"))) d = Path.GetDirectoryName(d);
        return d;
    }
}
