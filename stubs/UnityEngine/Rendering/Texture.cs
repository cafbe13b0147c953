// Stand-in for Unity: textures, sprites, render textures, Graphics.Blit and the web camera. Texture2D and
// RenderTexture keep their pixels (row 0 at the bottom, as in Unity); nothing is rendered, so the screen is blank (black).
using System;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }

    public class Texture : Object
    {
        static int lastId;
        readonly int id = ++lastId;
        internal Color[] px;
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public Vector2 texelSize { get { return new Vector2(1f / width, 1f / height); } }

        // there is no GPU: the pointer is the texture's own number
        public IntPtr GetNativeTexturePtr() { return new IntPtr(id); }

        internal Color Pixel(int x, int y) { return px == null || x < 0 || y < 0 || x >= width || y >= height ? Color.black : px[y * width + x]; }
    }

    public class Texture2D : Texture
    {
        internal readonly bool alpha;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            alpha = textureFormat != TextureFormat.RGB24;
            px = new Color[width * height];
            if (!alpha) for (int i = 0; i < px.Length; i++) px[i].a = 1f;
        }

        public Color GetPixel(int x, int y) { return px[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)]; }
        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height) return;
            if (!alpha) color.a = 1f;
            px[y * width + x] = color;
        }

        public Color32[] GetPixels32() { return Array.ConvertAll(px, c => (Color32)c); }
        public void Apply() { }

        // reads RenderTexture.active, or the screen, which is blank
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture from = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    SetPixel(destX + x, destY + y, from == null ? Color.black : from.Pixel((int)source.x + x, (int)source.y + y));
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture, rect = rect }; }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            px = new Color[width * height];
        }
    }

    public sealed class Graphics
    {
        // a copy, scaled to the destination; the material's shader cannot run here. A null dest is the screen.
        public static void Blit(Texture source, RenderTexture dest) { Blit(source, dest, null); }
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
            if (dest == null) return;
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++)
                    dest.px[y * dest.width + x] = source.Pixel(x * source.width / dest.width, y * source.height / dest.height);
        }
    }

    public struct WebCamDevice
    {
        public string name { get; internal set; }
    }

    // no camera on this host unless a test installs one with SetDevice: devices is empty and Play starts nothing
    public sealed class WebCamTexture : Texture
    {
        static string device;
        public static WebCamDevice[] devices { get { return device == null ? new WebCamDevice[0] : new[] { new WebCamDevice { name = device } }; } }
        // test API: installs the one camera, named name; null removes it
        public static void SetDevice(string name) { device = name; }
        public int requestedWidth { get; set; }
        public int requestedHeight { get; set; }
        public bool isPlaying { get; private set; }
        public bool videoVerticallyMirrored { get { return false; } }
        public int videoRotationAngle { get { return 0; } }

        public WebCamTexture() { width = height = 16; }
        public WebCamTexture(int requestedWidth, int requestedHeight) : this() { this.requestedWidth = requestedWidth; this.requestedHeight = requestedHeight; }

        public void Play() { isPlaying = devices.Length > 0; }
        public void Stop() { isPlaying = false; }
    }
}
