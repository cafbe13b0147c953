// Stand-in for Unity's UnityEngine.Android.Permission and the phone's permission dialog, where the user allows every
// request: the grant is recorded at once and the answer reaches the asking GameObject on the next frame.
using System.Collections.Generic;

namespace UnityEngine.Android
{
    public struct Permission
    {
        public static HashSet<string> granted = new HashSet<string>();

        public static bool HasUserAuthorizedPermission(string permission)
        {
            return granted.Contains(permission);
        }

        internal static void Ask(string permission, string gameObject, string method)
        {
            granted.Add(permission);
            com.unity3d.player.UnityPlayer.UnitySendMessage(gameObject, method, permission);
        }
    }
}
