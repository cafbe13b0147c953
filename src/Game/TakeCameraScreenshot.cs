/*
 * Captures the screen into croppedCapture for a caller-supplied callback, and can save captures as
 * JPG through ScreenshotManager. TakeScreenshot sets one of two flags and allocates a fresh
 * screen-sized texture. On the camera's next OnPostRender, the plain mode reads pixels at once.
 * The GUI mode waits for the end of the frame so overlays are drawn first. Both modes clear their
 * flag before invoking the callback.
 */
using UnityEngine;
using System.Collections;

namespace Game {
  public class TakeCameraScreenshot : MonoBehaviour {

    public Texture2D croppedCapture;

    private Camera cameraReference;
    private bool takeScreenshot;
    private bool takeScreenshotWithGUI;

    public delegate void ScreenshotCallback(Texture2D capture);

    private ScreenshotCallback callback;

    /// <summary>
    /// OnPostRender is only sent to scripts on a GameObject that has a Camera, so this component
    /// must sit on one.
    /// </summary>
    void Awake () {
        cameraReference = this.gameObject.GetComponent<Camera>();
    }

    void OnPostRender() {
      if (takeScreenshot) {
        float x = 0;
        float y = 0;

        // Reads from the active render target starting at the bottom-left corner; the rectangle is
        // one pixel smaller than the texture on each axis.
        croppedCapture.ReadPixels(new Rect(x, y, croppedCapture.width - 1, croppedCapture.height - 1), 0, 0);
        croppedCapture.Apply();
        takeScreenshot = false;

        // The flag is cleared before the callback, so the callback may request another capture.
        callback(croppedCapture);
      } else if (takeScreenshotWithGUI) {
        StartCoroutine(SaveWithGUI());
      }
    }

    IEnumerator SaveWithGUI() {
      yield return new WaitForEndOfFrame();
      float x = 0;
      float y = 0;

      croppedCapture.ReadPixels(new Rect(x, y, croppedCapture.width - 1, croppedCapture.height - 1), 0, 0);
      croppedCapture.Apply();
      takeScreenshotWithGUI   = false;

      callback(croppedCapture);
    }

    /// <summary>
    /// Takes the screenshot.
    /// </summary>
    /// <param name="Callback">Callback.</param>
    /// <param name="withGUI">Saved with or without GUI</param>
    public void TakeScreenshot(ScreenshotCallback Callback, bool withGUI = false) {
      callback = Callback;
      if (!withGUI)
        takeScreenshot = true;
      else takeScreenshotWithGUI = true;

      // Each request replaces the previous texture; it is created before the next render, so
      // OnPostRender finds it ready.
      croppedCapture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24
                                     , false);
    }

    /// <summary>
    /// Crops a screen-sized region from the centre of the render texture; for example, 2048×1536
    /// with a 1920×1080 screen gives offsets 64 and 228.
    /// </summary>
    public void SaveImage(RenderTexture myRenderTexture) {
      int offsetX = (myRenderTexture.width - Screen.width) / 2;
      int offsetY = (myRenderTexture.height- Screen.height) /2;

      if (croppedCapture == null)
        croppedCapture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24
                                       , false);

      // ReadPixels reads from RenderTexture.active, so the texture is made active only for the
      // read and cleared afterwards.
      RenderTexture.active = myRenderTexture;

      croppedCapture.ReadPixels(new Rect(offsetX, offsetY, Screen.width, Screen.height), 0, 0);
      croppedCapture.Apply();

      RenderTexture.active = null;

      ScreenshotManager.SaveImage(croppedCapture, "Robomaker_" + System.DateTime.Now.ToString("yyyyMMdd_hhmmss"), "MyImages", "jpg");
    }

    /// <summary>
    /// Saves whatever croppedCapture currently holds, without capturing anything new.
    /// </summary>
    public void SaveImage() {
      ScreenshotManager.SaveImage(croppedCapture, "Robomaker_" + System.DateTime.Now.ToString("yyyyMMdd_hhmmss"), "MyImages", "jpg");
    }
  }

}
