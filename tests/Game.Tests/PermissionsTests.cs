using UnityEngine;
using UnityEngine.Android;
using Xunit;

namespace Game.Tests
{
    // J18: AndroidPermissions.Start asks each permission not yet granted, one at a time, through AndroidPermissionsManager.
    public class PermissionsTests : EngineTest
    {
        [Fact]
        public void StartAsksEachMissingPermissionInTurn()
        {
            const string camera = "android.permission.CAMERA", mic = "android.permission.RECORD_AUDIO", files = "android.permission.WRITE_EXTERNAL_STORAGE";
            // Camera is granted beforehand, so only the microphone and the files are asked.
            Permission.granted.Add(camera);
            Host.BuildScene(() => new GameObject("Permissions").AddComponent<AndroidPermissions>().permissions = new[] { camera, mic, files });
            Host.Frame(DT);
            Assert.True(Permission.HasUserAuthorizedPermission(mic));
            Assert.False(Permission.HasUserAuthorizedPermission(files));
            // One permission per frame: files is granted only on the frame after the microphone.
            Host.Frame(DT);
            Assert.True(Permission.HasUserAuthorizedPermission(files));
        }
    }
}
