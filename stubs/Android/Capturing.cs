// Stand-in for the Java video recorder plugin com.teldevio.audioVideoRecorder.Capturing: writes the file it was given
// with the frames it received (a text file: the settings, then one captured texture id a line), then tells "JarCallback".
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace com.teldevio.audioVideoRecorder
{
    public class Capturing
    {
        static int width, height, frameRate, bitRate;
        static string path;
        static List<int> frames = new List<int>();

        public static string getDirectoryDCIM()
        {
            return Path.Combine(Application.persistentDataPath, "DCIM") + "/";
        }

        public static void CreateInstance(object activity, int screenWidth, int screenHeight) { }

        public static void initCapturing(int w, int h, int fps, int bitrate)
        {
            width = w; height = h; frameRate = fps; bitRate = bitrate;
        }

        public static void startCapturing(string filePath)
        {
            path = filePath;
            frames.Clear();
        }

        public static void captureFrame(int textureId)
        {
            if (path != null) frames.Add(textureId);
        }

        public static void stopCapturing()
        {
            if (path == null) return;
            List<string> lines = new List<string> { width + "x" + height + " " + frameRate + "fps " + bitRate + "kbps" };
            foreach (int f in frames) lines.Add(f.ToString());
            File.WriteAllLines(path, lines.ToArray());
            com.unity3d.player.UnityPlayer.UnitySendMessage("JarCallback", "OnMediaDone", path);
            path = null;
        }
    }
}
