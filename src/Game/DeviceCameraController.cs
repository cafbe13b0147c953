/*
 * Shows the device camera feed in a RawImage and exposes it through static accessors, such as
 * those used by Capture. Awake registers the instance only when a camera exists, then picks a
 * resolution by screen width and starts playback. Each frame, Update keeps the material's mirror
 * vector, the image rotation, the aspect ratio and the UV flip in step with the feed. The static
 * accessors read instance, which stays unset when no camera was found.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace Game {
    public class DeviceCameraController : MonoBehaviour {

        private static DeviceCameraController instance;

        public Material mat;

        public RawImage image;
        public RectTransform imageParent;

        public AspectRatioFitter imageFitter;

        private WebCamTexture activeCameraTexture;
        
        Vector3 rotationVector = new Vector3(0f, 0f, 0f);

        private Rect defaultRect = new Rect(0f, 0f, 1f, 1f);
        /// <summary>
        /// Starts at y=1 with height -1, which flips the image vertically.
        /// </summary>
        private Rect fixedRect = new Rect(0f, 1f, 1f, -1f);

        void Awake() {
            if (WebCamTexture.devices.Length == 0) {
                Debug.Log("No devices cameras found");
                return;
            }
            instance = this;
            Init();
        }

        void Init() {
            // Under 1280 px the default request is used; 2048 or more asks for width 1920;
            // anything between asks for 1280x720. A 1920-wide screen gets 1280x720.
            if (Screen.width < 1280)
                activeCameraTexture = new WebCamTexture();
            else if (Screen.width >= 2048)
            {
                activeCameraTexture = new WebCamTexture();
                activeCameraTexture.requestedWidth = 1920;
            }
            else
                activeCameraTexture = new WebCamTexture(1280, 720);
            image.texture = activeCameraTexture;
            image.material.mainTexture = activeCameraTexture;
            activeCameraTexture.Play();
        }

        public void PreDestroyCamera() {
            if (activeCameraTexture != null && activeCameraTexture.isPlaying) {
                activeCameraTexture.Stop();
                // Important! Avoid leaks
                DestroyImmediate(activeCameraTexture);
                // After this, Update returns early and Texture() returns null.
                activeCameraTexture = null;
            }
        }

        public static Material Material() {
            return instance.mat;
        }

        public static WebCamTexture Texture() {
            return instance.activeCameraTexture;
        }

        public static int ToInt32() {
            return instance.activeCameraTexture.GetNativeTexturePtr().ToInt32();
        }

        void Update() {
            if (activeCameraTexture == null)
                return;

            // Skips frames while the texture still reports a tiny size, as it does before the
            // camera delivers frames.
            if (activeCameraTexture.width < 100)
                return;

            Vector4 v = new Vector4(1f, 0f, 1f, 0f);
            if (activeCameraTexture.videoVerticallyMirrored) {
                v.z = -1f;
                v.w = 1f;
            }
            // x is always flipped, so v is (-1,1,1,0), or (-1,1,-1,1) when the feed is vertically
            // mirrored.
            v.x = -1f;
            v.y = 1f;
            mat.SetVector("_Mirrors", v);

            // The image is rotated against the feed's reported angle: a feed at 90 degrees gives
            // the image a z rotation of -90.
            rotationVector.z = -activeCameraTexture.videoRotationAngle;
            image.rectTransform.localEulerAngles = rotationVector;

            // Fix aspect ratio.
            float aspectRatio = (float)activeCameraTexture.width / (float)activeCameraTexture.height;
            // A 1280x720 feed gives 1.778.
            imageFitter.aspectRatio = aspectRatio;

            // Fix if video is mirrored.
            image.uvRect = activeCameraTexture.videoVerticallyMirrored ? fixedRect : defaultRect;
        }
    }
}
