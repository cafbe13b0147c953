// The guided activity (scenes/ActivityTutorial, built by the example), entered from the main menu's LEARN answer.
//   Learn(robot, answer, steps): the tutorial's statics as at launch, LEARN, the robot, its first (OK) or second (SELECT_B)
//     activity; the scene loads and the tutorial starts. Given steps replace the activity's own tutorial, and the
//     header's procedure field is tagged "Tutorial" for them.
using System.Collections.Generic;
using System.Reflection;
using Tutorial;
using UnityEngine;

namespace Game.Tests
{
    public static partial class Scenes
    {
        public static void Learn(RobotType robot = RobotType.DRAWER, RESPONSE_POPUP answer = RESPONSE_POPUP.OK, params Step[] steps)
        {
            typeof(TutorialRuntime).GetMethod("ResetTutorial", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            if (steps.Length > 0)
                Host.RegisterScene("ActivityTutorial", () =>
                {
                    Setup.ActivityScene();
                    Setup.Serialized(Object.FindObjectOfType<BlockProgramTutorial>(), "tutorials", new List<Tutorial.Tutorial> { Setup.Tutorial(steps) });
                    Object.FindObjectOfType<GUI_Main_Base>().procedureField.tag = "Tutorial";
                });
            GUI_main_menu.s_current.MoveTo("LEARN");
            GUI_main_menu.s_current.GoTo((int)robot);
            SystemPopup.s_current.selp.SelectionInPopup((int)answer);
            for (int i = 0; i < 30; i++) Host.Frame(Setup.DT);
        }
    }
}
