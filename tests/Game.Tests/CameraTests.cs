using System.IO;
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
            // The finally block resets the camera so the next test starts without it.
            WebCamTexture.SetDevice("back");
            try {
                Scenes.StartRemoteController(RobotType.DRAWER);
                GUI_remote_controller rc = GUI_remote_controller.s_current;
                SimplePopup popup = SystemPopup.s_current.sp;
                rc.TakePhoto();
                // The controller is hidden for the capture frame and back on the next.
                Assert.False(rc.gameObject.activeSelf);
                Host.Frame(DT);
                Assert.True(rc.gameObject.activeSelf);
                Assert.Single(Directory.GetFiles(Path.Combine(persistent, "MyImages"), "Robomaker_*.jpg"));
                // The popup title appears a frame after the file is written.
                Host.Frame(DT);
                Assert.Equal(Localization.getTranslation("$408$").ToUpper(), popup._txt_title.text);
                popup.ClosePopup((int)RESPONSE_POPUP.OK);
                Host.Frame(DT);

                rc.StartVideo();
                Run(10.1f);
                // The countdown last showed 9 and was then closed when the clip ended at 10 s.
                Assert.Equal("9", GUI_countdown.s_current._tx_num.text);
                Assert.False(GUI_countdown.s_current.gameObject.activeSelf); // closed at 10 s, its clip ended
                Host.Frame(DT);
                string video = Assert.Single(Directory.GetFiles(Path.Combine(persistent, "DCIM", "Camera"), "game_capturing-*.mp4"));
                // Each line after the first is a frame, about 150 over the 10 s, with two either
                // side allowed.
                Assert.InRange(File.ReadAllLines(video).Length - 1, 148, 152);
                // Only the saved video goes to the media scanner.
                Assert.Equal(video, Path.GetFullPath(Assert.Single(android.media.MediaScannerConnection.scanned)));
                Assert.Equal(Localization.getTranslation("$410$").ToUpper(), popup._txt_title.text);
            }
            finally { WebCamTexture.SetDevice(null); }
        }
    }
}
