// Stand-in for the asset-store AndroidPermissionsManager: asks the Android stand-in (UnityEngine.Android.Permission)
// and calls back, once per permission, when the answer comes on the next frame.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Android;

public class AndroidPermissionCallback
{
    public Action<string> granted, denied, deniedAndDontAskAgain;

    public AndroidPermissionCallback(Action<string> onGranted, Action<string> onDenied, Action<string> onDeniedAndDontAskAgain)
    {
        granted = onGranted; denied = onDenied; deniedAndDontAskAgain = onDeniedAndDontAskAgain;
    }
}

public class AndroidPermissionsManager : MonoBehaviour
{
    static AndroidPermissionsManager receiver;
    static Queue<AndroidPermissionCallback> waiting = new Queue<AndroidPermissionCallback>();

    public static void RequestPermission(string[] permissionNames, AndroidPermissionCallback callback)
    {
        if (receiver == null) {
            GameObject go = new GameObject("AndroidPermissionsManager");
            receiver = go.AddComponent<AndroidPermissionsManager>();
            DontDestroyOnLoad(go);
            waiting.Clear();
        }
        foreach (string p in permissionNames) {
            waiting.Enqueue(callback);
            Permission.Ask(p, "AndroidPermissionsManager", "OnPermissionGranted");
        }
    }

    void OnPermissionGranted(string permission)
    {
        waiting.Dequeue().granted(permission);
    }
}
