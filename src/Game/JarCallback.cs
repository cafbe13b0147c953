/*
 * Holds the folder and file name of the last recording, filled in by Capture.StopCapturing. When
 * OnMediaDone runs, it asks Android's MediaScannerConnection to scan GalleryPath + lastFileName so
 * the file shows in the gallery. The message argument is not read.
 */
using UnityEngine;

namespace Game {
    public class JarCallback : MonoBehaviour {

        public string lastFileName;
        public string GalleryPath;
        void OnMediaDone(string message) {
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject context = jo.Call<AndroidJavaObject>("getApplicationContext");

            AndroidJavaClass mediaScannerClass = new AndroidJavaClass("android.media.MediaScannerConnection");
            string filePath = GalleryPath + lastFileName;
            mediaScannerClass.CallStatic("scanFile", context, new string[] { filePath }, null, null);
        }


    }
}
