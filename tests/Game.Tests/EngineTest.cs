using System;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    // Each test starts on a fresh engine: Assets/ of the repo, an empty persistent folder, no objects.
    public abstract class EngineTest : IDisposable
    {
        public const float DT = Setup.DT;
        protected readonly string persistent;

        protected EngineTest()
        {
            // Each test gets its own temp folder, so files such as photos and tutorials never leak
            // between tests.
            persistent = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            Host.assetsPath = Path.Combine(RepoRoot(), "Assets");
            Host.persistentDataPath = persistent;
            Host.Reset();
            Device.Robot.Reset();
            UnityEngine.Android.Permission.granted.Clear();
            android.media.MediaScannerConnection.scanned.Clear();
            Microphone.SetDevice(null, null);
            Scenes.FreshBle();
        }

        public void Dispose()
        {
            Host.Reset();
            // A file left locked must not fail the test, so the delete error is ignored.
            try { Directory.Delete(persistent, true); } catch (IOException) { }
        }

        public static string RepoRoot([CallerFilePath] string file = "")
        {
            // CallerFilePath gives this source file's path at build time. Two folders up from
            // tests/Game.Tests is the repo root.
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), "..", ".."));
        }

        // Runs frames of DT for the given time.
        protected static void Run(float seconds)
        {
            // The 1e-4 margin stops float drift from adding a frame. Run(DT) always runs exactly
            // one frame.
            for (float t = 0; t < seconds - 1e-4f; t += DT) Host.Frame(DT);
        }
    }
}
