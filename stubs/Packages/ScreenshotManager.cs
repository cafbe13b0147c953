// Stand-in for the asset-store ScreenshotManager: saves a texture into the gallery folder
// <persistentDataPath>/<album>/<name>.<ext>, encoded as the extension says.
using System.IO;
using UnityEngine;

public static class ScreenshotManager
{
    public static void SaveImage(Texture2D texture, string fileName, string albumName, string fileType)
    {
        string dir = Path.Combine(Application.persistentDataPath, albumName);
        Directory.CreateDirectory(dir);
        byte[] bytes = fileType.ToLower() == "png" ? texture.EncodeToPNG() : texture.EncodeToJPG();
        File.WriteAllBytes(Path.Combine(dir, fileName + "." + fileType), bytes);
    }
}
