using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Xunit;

namespace Game.Tests
{
    // J21: the legacy JSON tutorial stepping through a lesson of the test's own (Tutorial/Attivita1.lab and .tut); testHref.
    public class LegacyTutorialTests : EngineTest
    {
        [Fact]
        public void StepsThroughItsLesson()
        {
            // The host assets are copied into a folder of this test's own, so the lesson's files
            // can be added without touching Host.assetsPath's tree.
            string assets = Path.Combine(persistent, "Assets"), tut = Path.Combine(assets, "StreamingAssets", "Tutorial");
            foreach (string f in Directory.GetFiles(Host.assetsPath, "*", SearchOption.AllDirectories))
            {
                // The substring keeps its leading separator, so the paths are concatenated:
                // Path.Combine would return the rooted second part alone.
                string to = assets + f.Substring(Host.assetsPath.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                // File.Copy without overwrite throws on an existing file, so this needs persistent
                // to start without an Assets folder.
                File.Copy(f, to);
            }
            Directory.CreateDirectory(tut);
            // The .lab holds an empty SerializableProject; only the .tut steps are under test
            // here.
            using (FileStream s = File.Create(Path.Combine(tut, "Attivita1.lab"))) new BinaryFormatter().Serialize(s, new SerializableProject());
            File.WriteAllText(Path.Combine(tut, "Attivita1.tut"), @"{ ""steps"": [ { ""what"": ""x"", ""tutorials"": [
                { ""popup"": ""popup text"" },
                { ""command"": [ { ""highlight"": [ ""Panel"", ""target"" ] }, { ""glowColor"": [ 0, 1, 0 ] }, { ""click"": [ ""Panel"", ""target"", ""disable"" ] } ] },
                { ""disable"": [ ""Panel"", ""panel"" ] },
                { ""removeTag"": [ ""Panel"", ""panel"" ] } ] },
                { ""what"": ""end"", ""tutorials"": [] } ] }");
            // Switched only after the copy and the lesson files exist, so the editor and the
            // lesson both read from the copy.
            Host.assetsPath = assets;
            Scenes.Editor(RobotType.DRAWER);
            // the lesson's strings, one activity of them, in the language chosen again
            Resources.Load<GameObject>("XLS_TUTORIAL/EN").GetComponent<XLS_ParseTranslation>().activities =
                new[] { new XLS_ParseTranslation.Translations { strings = new[] { "Tocca il bottone" } } };
            // Anything logged while the language is set again is captured, and any exception text
            // in it fails the test.
            var awake = new StringWriter();
            TextWriter stdout = System.Console.Out;
            System.Console.SetOut(awake);
            try { Localization.setLanguage("en"); }
            finally { System.Console.SetOut(stdout); }
            Assert.DoesNotContain("Exception", awake.ToString());
            GameObject panel = Scenes.Legacy("Attivita1");
            Host.Frame(DT);
            Assert.True(TutorialManager.isActive && TutorialManager.isActivity);
            SimplePopup sp = SystemPopup.s_current.sp;
            // The body comes from the replaced translation activities, not from the .tut's "popup
            // text".
            Assert.Equal("Tocca il bottone", sp._txt_body.text);
            sp.ClosePopup((int)RESPONSE_POPUP.OK);
            Host.Frame(DT);
            // Two frames after OK before the command group's highlight and glow are in place.
            Host.Frame(DT);
            GameObject target = panel.transform.Find("target").gameObject;
            Assert.Single(Object.FindObjectsOfType<TutorialGlow>());
            // While target is highlighted, the panel's other button stays disabled.
            Assert.False(panel.transform.Find("other").GetComponent<Button>().enabled);
            Run(0.1f);
            Assert.True(panel.tag == "Panel" && !TutorialManager.isActivityEnded); // the group waits for its click
            // The click goes straight to the notifier the click command put on target, with no
            // event data.
            target.GetComponent<TutorialNotifier>().OnPointerClick(null);
            Run(0.1f);
            // After the click the notifier is gone, the "disable" argument has turned target's
            // button off, and the disable and removeTag steps have run.
            Assert.Null(target.GetComponent<TutorialNotifier>());
            Assert.False(target.GetComponent<Button>().enabled);
            Assert.Equal("Untagged", panel.tag);
            Assert.True(TutorialManager.isActivityEnded);
            GameObject play = GameObject.FindGameObjectWithTag("ButtonPlay");
            // The end step arms the play button with its own notifier.
            play.GetComponent<TutorialNotifier>().OnPointerClick(null);
            Run(0.1f);
            Assert.Null(play.GetComponent<TutorialNotifier>());
            Assert.Single(Object.FindObjectsOfType<TutorialGlow>()); // the play button's glow stays while no robot is connected

            TextPic pic = panel.AddComponent<TextPic>(); // testHref logs the link clicked
            pic.text = "Build <a href=robot>the robot</a>, then <a href=menu>go back</a>";
            panel.AddComponent<testHref>();
            var log = new StringWriter();
            TextWriter console = System.Console.Out;
            System.Console.SetOut(log);
            // GetComponent returns the first component implementing the interface, so this is the
            // handler the EventSystem would reach.
            try { panel.GetComponent<IPointerClickHandler>().OnPointerClick(null); } // the click as the EventSystem finds its handler
            finally { System.Console.SetOut(console); }
            Assert.Equal("Click on the robot", log.ToString().Trim());
        }
    }
}
