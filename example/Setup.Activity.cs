// The guided activities: scenes ActivityTutorial (MAKE_ACTIVITY) and ActivityProcedure (EDIT_ACTIVITY), the block editor
// whose BlockProgramTutorial gets its glow and its tutorials, serialized scene data: tutorials[N-1] is AttivitaN, rebuilding
// StreamingAssets/Programs/AttivitaN/AttivitaN.lab. Attivita1: start, move, a link start -> move, a turn under the move.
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
            Tutorial(Step(StepType.POPUP, ActionType.NONE, "", "", "$790$"),
                Step(StepType.ACTION, ActionType.PLACE, "ElementGreen", "ActionoMove", "$791$"),
                Step(StepType.POPUP, ActionType.NONE, "", "", "$792$"),
                Step(StepType.ACTION, ActionType.LINK, "", "", "$793$"),
                Step(StepType.POPUP, ActionType.NONE, "", "", "$794$"),
                Step(StepType.ACTION, ActionType.PLACE, "ElementGreen", "ActionoTurn", "$791$")) });
    }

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
