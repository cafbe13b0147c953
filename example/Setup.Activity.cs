// The guided activities: scenes ActivityTutorial (MAKE_ACTIVITY) and ActivityProcedure (EDIT_ACTIVITY), the block editor
// whose BlockProgramTutorial gets its glow and its tutorials, serialized scene data: tutorials[N-1] is AttivitaN, rebuilding
// StreamingAssets/Programs/AttivitaN/AttivitaN.lab. Each: start, a block linked from it, one or two blocks under that one;
// Attivita6: its procedure P1 made first (tap the tab, EDIT; in ActivityProcedure: IN, turn, timer; BACK), then start,
// P1 linked, a move after P1. A tab's content is found once the tab is open: a CLICK on the tab, then a NEW_PHASE.
// Every editor scene holds a BlockProgramTutorial: Block.EndDragR calls TutorialRuntime.Execute on every drop, which needs
// the instance. It is disabled in CreateFlowBlock and EditProcedure (no Start, so no Init; BlockPlaced answers true while
// disabled; GUI_Crea's exit destroys it) and enabled here, where Init handles MAKE_ACTIVITY and EDIT_ACTIVITY.
using System.Collections.Generic;
using System.Linq;
using Tutorial;
using UnityEngine;
using TutorialAsset = Tutorial.Tutorial;

public static partial class Setup
{
    public static void ActivityScene()
    {
        BlockProgramTutorial bpt = EditorScene(true);
        bpt.glow = new Material(Shader.Find("UI/Default"));
        Serialized(bpt, "tutorials", new List<TutorialAsset> {
            Tutorial(Popup("$790$"), Place("Move"), Popup("$792$"), Link(), Popup("$794$"), Place("Turn")),
            Tutorial(Popup("$795$"), Place("Turn"), Popup("$796$"), Link(), Popup("$797$"), Place("Move")),
            Tutorial(Popup("$798$"), Place("Move"), Popup("$792$"), Link(), Popup("$799$"), Place("Arm")),
            Tutorial(Popup("$800$"), Place("Arm"), Popup("$801$"), Link(), Popup("$802$"), Place("Move"), Popup("$803$"), Place("Turn")),
            Tutorial(Popup("$804$"), Place("Turn"), Popup("$796$"), Link(), Popup("$797$"), Place("Move")),
            Tutorial(Popup("$805$"), Open("cyan"), Act(ActionType.EDIT, "Tab", "tab_cyan", "$807$"),
                Popup("$808$"), Place("Turn"), Popup("$809$"), Open("yellow"), Phase(), Act(ActionType.PLACE, "Element", "condition", "$791$"),
                Popup("$810$"), Act(ActionType.CLICK, "Tutorial", "button_back", "$811$"),
                Popup("$812$"), Open("cyan"), Phase(), Act(ActionType.PLACE, "Element", "P1", "$791$"), Popup("$813$"), Link(),
                Popup("$814$"), Open("green"), Phase(), Place("Move")) });
    }

    static Step Popup(string text) { return Step(StepType.POPUP, ActionType.NONE, "", "", text); }
    static Step Phase() { return Step(StepType.NEW_PHASE, ActionType.NONE, "", "", ""); }
    static Step Act(ActionType action, string tag, string name, string text) { return Step(StepType.ACTION, action, tag, name, text); }
    static Step Place(string block) { return Act(ActionType.PLACE, "ElementGreen", "Actiono" + block, "$791$"); }
    static Step Link() { return Act(ActionType.LINK, "", "", "$793$"); }
    static Step Open(string tab) { return Act(ActionType.CLICK, "Tab", "tab_" + tab, "$806$"); }

    public static TutorialAsset Tutorial(params Step[] steps)
    {
        TutorialAsset t = ScriptableObject.CreateInstance<TutorialAsset>();
        t.steps = steps.ToList();
        return t;
    }

    // A step as the inspector saves it (strings empty, never null).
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
