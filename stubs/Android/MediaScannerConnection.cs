// Stand-in for the Android SDK class android.media.MediaScannerConnection: records the paths given to the gallery.
using System.Collections.Generic;

namespace android.media
{
    public class MediaScannerConnection
    {
        public static List<string> scanned = new List<string>();

        public static void scanFile(object context, string[] paths, string[] mimeTypes, object callback)
        {
            scanned.AddRange(paths);
        }
    }
}
