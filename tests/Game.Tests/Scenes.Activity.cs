// The guided activity: scene ActivityTutorial (MAKE_ACTIVITY), entered from the main menu's LEARN answer.
//   Activity(steps): the app in the main menu, the editor's prefabs and scenes, and "ActivityTutorial": EditorScene(true) whose
//     BlockProgramTutorial gets its glow and its tutorials, serialized scene data built here. tutorials[0] is Attivita1 (its
//     program, StreamingAssets/Programs/Attivita1/Attivita1.lab: start, move, a link start -> move, a turn under the move):
//     the given steps, or its own (popup, place the move, popup, the link, popup, place the turn). With steps, the scene also
//     holds a panel tagged "Tutorial" with a button "target" and an input "field". The tutorial's statics start as at launch.
//   Learn(): the main menu's LEARN, the Drawer, its first activity; the scene loads and the tutorial starts.
//   Step(type, action, tag, name, text): a step as the inspector saves it (strings empty, never null).
// Every editor scene holds a BlockProgramTutorial: Block.EndDragR calls TutorialRuntime.Execute on every drop, which needs
// the instance. It is disabled in CreateFlowBlock and EditProcedure (no Start, so no Init; BlockPlaced
// answers true while disabled; GUI_Crea's exit destroys it) and enabled in ActivityTutorial and ActivityProcedure, whose
// Init handles MAKE_ACTIVITY and EDIT_ACTIVITY. Attivita1 has no EDIT step, so no ActivityProcedure here.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Tutorial;
using UnityEngine;
using UnityEngine.UI;
using TutorialAsset = Tutorial.Tutorial;

namespace Game.Tests
{
    public static partial class Scenes
    {
        public static void Activity(params Step[] steps)
        {
            typeof(TutorialRuntime).GetMethod("ResetTutorial", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            MainMenu();
            RegisterEditor();
            Host.RegisterScene("ActivityTutorial", () => ActivityScene(steps));
        }

        public static void Learn()
        {
            GUI_main_menu.s_current.MoveTo("LEARN");
            GUI_main_menu.s_current.GoTo((int)RobotType.DRAWER);
            SystemPopup.s_current.selp.SelectionInPopup((int)RESPONSE_POPUP.OK);
            for (int i = 0; i < 30; i++) Host.Frame(Setup.DT);
        }

        static void ActivityScene(Step[] steps)
        {
            BlockProgramTutorial bpt = EditorScene(true);
            bpt.glow = new Material(Shader.Find("UI/Default"));
            TutorialAsset t = ScriptableObject.CreateInstance<TutorialAsset>();
            t.steps = steps.Length > 0 ? steps.ToList() : Attivita1();
            Setup.Serialized(bpt, "tutorials", new List<TutorialAsset> { t });
            if (steps.Length == 0) return;
            GameObject panel = Setup.Child(new GameObject("Tutorials"), "panel");
            panel.tag = "Tutorial";
            Setup.Add<MaskedImage>(panel, "target").gameObject.AddComponent<Button>();
            Setup.Add<InputField>(panel, "field");
        }

        static List<Step> Attivita1()
        {
            return new List<Step> {
                Step(StepType.POPUP, ActionType.NONE, "", "", "$790$"),
                Step(StepType.ACTION, ActionType.PLACE, "ElementGreen", "ActionoMove", "$791$"),
                Step(StepType.POPUP, ActionType.NONE, "", "", "$792$"),
                Step(StepType.ACTION, ActionType.LINK, "", "", "$793$"),
                Step(StepType.POPUP, ActionType.NONE, "", "", "$794$"),
                Step(StepType.ACTION, ActionType.PLACE, "ElementGreen", "ActionoTurn", "$791$") };
        }

        public static Step Step(StepType type, ActionType action, string tag, string name, string text)
        {
            Step s = ScriptableObject.CreateInstance<Step>();
            s.stepType = type;
            s.actionType = action;
            s.action = action.ToString();
            s.tag = tag;
            s.nameInScene = name;
            s.subjectId = "";
            s.displayText = text;
            return s;
        }
    }
}
