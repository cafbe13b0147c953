// Stand-in for Unity's Application: the phone's platform, the folders the host set, Quit as a flag the host reads.
namespace UnityEngine
{
    public static class Application
    {
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static bool isEditor { get { return false; } }
        public static string dataPath { get { return Host.assetsPath; } }
        public static string streamingAssetsPath { get { return Host.assetsPath + "/StreamingAssets"; } }
        public static string persistentDataPath { get { return Host.persistentDataPath; } }
        public static void Quit() { Host.quitRequested = true; }
    }

    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, IPhonePlayer = 8, Android = 11, WebGLPlayer = 17 }
}
