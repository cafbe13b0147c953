using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // J9: a photo saved through ScreenshotManager and a 10 s video through the Capturing plugin, each with its popup.
    public class CameraTests : EngineTest
    {
        [Fact]
        public void APhotoAndAVideoAreSavedWithTheirPopups()
        {
            WebCamTexture.SetDevice("back");
            try {
                Scenes.StartRemoteController(RobotType.DRAWER);
                GUI_remote_controller rc = GUI_remote_controller.s_current;
                SimplePopup popup = SystemPopup.s_current.sp;
                rc.TakePhoto();
                Assert.False(rc.gameObject.activeSelf);
                Host.Frame(DT);
                Assert.True(rc.gameObject.activeSelf);
                Assert.Single(Directory.GetFiles(Path.Combine(persistent, "MyImages"), "Robomaker_*.jpg"));
                Host.Frame(DT);
                Assert.Equal(Localization.getTranslation("$408$").ToUpper(), popup._txt_title.text);
                popup.ClosedPopUp();

                rc.StartVideo();
                MethodInfo render = typeof(Capture).GetMethod("OnRenderImage", BindingFlags.Instance | BindingFlags.NonPublic);
                for (float t = 0; t < 10.1f; t += DT) {
                    Host.Frame(DT);
                    render.Invoke(rc.videoCapture, new object[] { null, null });
                }
                Assert.True(GUI_countdown.s_current.gameObject.activeSelf);
                Assert.Equal("9", GUI_countdown.s_current._tx_num.text);
                Host.Frame(DT);
                string video = Assert.Single(Directory.GetFiles(Path.Combine(persistent, "DCIM", "Camera"), "game_capturing-*.mp4"));
                Assert.InRange(File.ReadAllLines(video).Length - 1, 148, 152);
                Assert.Equal(video, Path.GetFullPath(Assert.Single(android.media.MediaScannerConnection.scanned)));
                Assert.Equal(Localization.getTranslation("$410$").ToUpper(), popup._txt_title.text);
            }
            finally { WebCamTexture.SetDevice(null); }
        }
    }
}
