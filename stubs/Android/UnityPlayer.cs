// Stand-in for the Android Java classes com.unity3d.player.UnityPlayer and android.app.Activity (the phone's app side).
namespace com.unity3d.player
{
    public class UnityPlayer
    {
        public static android.app.Activity currentActivity = new android.app.Activity();

        // Delivered with SendMessage at the start of the next frame, never at once.
        public static void UnitySendMessage(string gameObject, string method, string message)
        {
            UnityEngine.Host.QueueMessage(gameObject, method, message);
        }
    }
}

namespace android.app
{
    public class Activity
    {
        public Activity getApplicationContext() { return this; }
    }
}
