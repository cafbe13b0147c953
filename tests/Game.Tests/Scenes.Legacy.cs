// The legacy tutorial (Game.TutorialManager) in a block editor scene "LegacyTutorial", entered from the editor (MAKE_FREE).
//   Legacy(activity), after Editor(robot): sets TutorialManager.ACTIVITY, loads the scene (EditorScene(), the manager with its
//     glow material, and "panel", tag "Panel", holding the buttons "target" and "other" with masked images) and gives the panel.
using Game;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Game.Tests
{
    public static partial class Scenes
    {
        public static GameObject Legacy(string activity)
        {
            GameObject panel = null;
            Host.RegisterScene("LegacyTutorial", () =>
            {
                Setup.EditorScene();
                new GameObject("TutorialManager").AddComponent<TutorialManager>().glow = new Material(Shader.Find("UI/Default"));
                panel = new GameObject("panel");
                panel.AddComponent<RectTransform>();
                panel.tag = "Panel";
                foreach (string n in new[] { "target", "other" }) Setup.Add<MaskedImage>(panel, n).gameObject.AddComponent<Button>();
            });
            TutorialManager.ACTIVITY = activity;
            SceneManager.LoadScene("LegacyTutorial");
            Host.Frame(Setup.DT);
            return panel;
        }
    }
}
