/*
 * Records the screen to an MP4 file through an Android Java plugin. Off the editor, Awake makes a
 * JarCallback helper and asks the plugin for the DCIM folder. It then ensures a Camera subfolder,
 * publishes that folder in GalleryPath and creates the plugin instance. StartCapturing sets up
 * half-screen-size capture and opens a new file. While running, OnRenderImage sends device-camera
 * frames at videoFrameRate. StopCapturing passes the folder and file name to the JarCallback
 * before stopping. The static Blit copies the camera texture through the camera controller's
 * material into a shared render texture.
 */
using UnityEngine;
using System;
using System.IO;

namespace Game {
    [RequireComponent(typeof(Camera))]
    public class Capture : MonoBehaviour {

        public static string GalleryPath = string.Empty;

        /// <summary>
        /// Created on the first Blit with the camera texture's size and reused by every later call.
        /// </summary>
        public static RenderTexture rt = null;

        public static void Blit() {
            if (rt == null)
                rt = new RenderTexture(DeviceCameraController.Texture().width, DeviceCameraController.Texture().height, 24);
            Graphics.Blit(DeviceCameraController.Texture(), rt, DeviceCameraController.Material());
        }

        private string videoDir = "";
        private float startTime = 0;
        private float nextCaptureTime = 0;
        private string lastFileName;

        public int videoWidth = 720;
        public int videoHeight = 1094;
        public int videoFrameRate = 15;
        public int videoBitRate = 3000;

        public string fileName = "game_capturing-";

        public bool isRunning { get; private set; }

        private bool isInizialized { get; set; }

        private JarCallback callbackJar;

        private void Awake() {
            if (callbackJar == null) {
                GameObject go = new GameObject("JarCallback");
                callbackJar = go.AddComponent<JarCallback>();
            }

            isRunning = false;
            isInizialized = false;
            Init();
        }

        private void Init() {
            if (!Application.isEditor) {
                using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity")) {
                    using (AndroidJavaClass _jClass = new AndroidJavaClass("com.teldevio.audioVideoRecorder.Capturing")) {
                        videoDir = _jClass.CallStatic<string>("getDirectoryDCIM");
                        if (!Directory.Exists(videoDir + "Camera/"))
                            Directory.CreateDirectory(videoDir + "Camera/");
                        // The folder is created if missing and then appended, so later file names
                        // land inside Camera/.
                        videoDir += "Camera/";
                        GalleryPath = videoDir;
                        _jClass.CallStatic("CreateInstance", jo, Screen.width, Screen.height);
                    }
                }

                // Set only on a device; in the editor Init does nothing and this stays false.
                isInizialized = true;
            }
        }

        private void AndroidStaticCall(string name, params object[] args) {
            // Opens fresh Java handles on each call and disposes them after invoking the named
            // static plugin method with args.
            using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity")) {
                using (AndroidJavaClass javaClass = new AndroidJavaClass("com.teldevio.audioVideoRecorder.Capturing")) {
                    javaClass.CallStatic(name, args);
                }
            }
        }

        void OnRenderImage(RenderTexture src, RenderTexture dest) {
            Graphics.Blit(src, dest);

            if (isRunning) {
                float t = Time.time - startTime;

                // nextCaptureTime starts at 0 and moves forward by 1/videoFrameRate for each frame
                // sent. At 15 fps frames are due at 0, 0.067 and 0.133 s. When rendering is
                // slower, each render sends one frame until the schedule catches up.
                if (t >= nextCaptureTime) {
                    // The frame sent is the device camera's native texture, not the src image
                    // being rendered.
                    CaptureFrame(DeviceCameraController.ToInt32());

                    nextCaptureTime += 1f / videoFrameRate;
                }
            }
        }

        public void StartCapturing() {

            AndroidStaticCall("initCapturing", Screen.width / 2, Screen.height / 2, videoFrameRate, videoBitRate);

            DateTime date = DateTime.Now;

            // The name holds day, month, year, time and milliseconds; hh is a 12-hour clock, so
            // morning and evening times share the same digits.
            string nameFile = fileName + date.ToString("ddMMyy-hhmmss.fff") + ".mp4";
            lastFileName = nameFile;
            AndroidStaticCall("startCapturing", videoDir + nameFile);

            startTime = Time.time;
            nextCaptureTime = 0;

            isRunning = true;
        }

        private void CaptureFrame(int textureID) {
            AndroidStaticCall("captureFrame", textureID);
        }

        public void StopCapturing() {
            isRunning = false;
            // These are copied to the JarCallback before stopping, so they are in place when its
            // OnMediaDone runs.
            callbackJar.GalleryPath = GalleryPath;
            callbackJar.lastFileName = lastFileName;
            AndroidStaticCall("stopCapturing");
        }
    }
}
