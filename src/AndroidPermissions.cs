/*
 * Asks for each Android permission in the list that the user has not yet granted, one at a time.
 * Start launches a coroutine that sends one request and then yields frame by frame until any of
 * the three callbacks clears the wait flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Android;

public class AndroidPermissions : MonoBehaviour {
    public string[] permissions;
    void Start() {
        StartCoroutine(CheckAllPermissions());
    }
    IEnumerator CheckAllPermissions() {
        // The flag is shared with the callback lambdas, so any outcome (granted, denied or denied
        // with don't ask again) ends the wait before the next permission is requested.
        bool wait = false;
        foreach (string p in permissions) {
            if (!Permission.HasUserAuthorizedPermission(p)) {
                wait = true;
                AndroidPermissionsManager.RequestPermission(new[] { p }, new AndroidPermissionCallback(grantedPermission => {
                    wait = false;
                }, deniedPermission => {
                    wait = false;
                }, deniedPermissionAndDontAskAgain => {
                    wait = false;
                }));
            }
            while (wait) yield return new WaitForEndOfFrame();
        }
    }
}
