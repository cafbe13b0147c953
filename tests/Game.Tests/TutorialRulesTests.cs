using Tutorial;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // J14's rules: Step.Resolve by step type and action, and the INPUT step's check of the typed value.
    public class TutorialRulesTests : EngineTest
    {
        static SimplePopup Popup { get { return SystemPopup.s_current.sp; } }
        static string Tip { get { return Object.FindObjectOfType<TutorialTooltip>().GetComponentInChildren<Text>().text; } }

        /// <summary>
        /// OK closes the popup. One frame and half a second then let the next step come up.
        /// </summary>
        static void Ok()
        {
            Popup.ClosePopup((int)RESPONSE_POPUP.OK);
            Host.Frame(DT);
            Run(0.5f);
        }

        [Fact]
        public void ResolveActsByStepTypeAndAction()
        {
            Scenes.MainMenu();
            // Only the first popup, the click and the last popup wait. The highlight and the two
            // steps with nothing to act on go straight on.
            Scenes.Learn(RobotType.DRAWER, RESPONSE_POPUP.OK, Setup.Step(StepType.POPUP, ActionType.NONE, "", "", "$020$"),
                Setup.Step(StepType.ACTION, ActionType.CLICK, "ElementGreen", "ActionoMove", "$021$"),
                Setup.Step(StepType.ACTION, ActionType.HIGHLIGHT, "ElementGreen", "ActionoMove", ""),
                Setup.Step(StepType.ACTION, ActionType.NONE, "ElementGreen", "ActionoMove", ""),
                Setup.Step(StepType.NONE, ActionType.NONE, "ElementGreen", "ActionoMove", ""),
                Setup.Step(StepType.POPUP, ActionType.NONE, "", "", "$792$"));
            Assert.Equal("TUTORIAL", Popup._txt_title.text);
            Assert.Equal("BLOCK COMPLETED", Popup._txt_body.text);
            Ok();
            Assert.Equal("Keep this block aside, you will need it later.", Tip);
            // A CLICK step shows its tooltip and no glow.
            Assert.Empty(Object.FindObjectsOfType<TutorialGlow>());
            TutorialListener l = Object.FindObjectOfType<TutorialListener>();
            Assert.Equal("ActionoMove", l.name);
            // The click is raised with no event data, directly on the listener.
            l.OnPointerClick(null);
            Run(0.5f);
            Assert.Null(Object.FindObjectOfType<TutorialListener>());
            // The glow left by the highlight step stays up.
            Assert.Single(Object.FindObjectsOfType<TutorialGlow>());
            Assert.Equal("Link the START block to the MOVE block.", Popup._txt_body.text);
            Ok();
            Assert.True(BlockProgramTutorial.isActivityEnded);
        }

        [Fact]
        public void InputGoesOnOnlyAtTheExpectedValue()
        {
            Step input = Setup.Step(StepType.ACTION, ActionType.INPUT, "Tutorial", "procedure_name", "");
            // The field must be given 3 for the tutorial to go on.
            input.inputValue = 3;
            Scenes.MainMenu();
            Scenes.Learn(RobotType.DRAWER, RESPONSE_POPUP.OK, Setup.Step(StepType.POPUP, ActionType.NONE, "", "", "$020$"), input,
                Setup.Step(StepType.POPUP, ActionType.NONE, "", "", "$792$"));
            Ok();
            InputField f = GUI_Main_Base.s_current.procedureField;
            Assert.True(f.enabled);
            f.text = "2";
            f.onEndEdit.Invoke(f.text);
            Run(0.1f);
            Assert.Equal("ERROR", Popup._txt_title.text);
            Assert.Equal("Wrong input! Expected value:", Popup._txt_body.text);
            Ok();
            f.text = "x";
            // A value that is not a number brings no popup and leaves the field open.
            f.onEndEdit.Invoke(f.text);
            Run(0.1f);
            Assert.False(Popup.gameObject.activeSelf);
            Assert.True(f.enabled);
            f.text = "3";
            f.onEndEdit.Invoke(f.text);
            Run(0.5f);
            // The right value closes the field and leads to the next step.
            Assert.False(f.enabled);
            Assert.Equal("Link the START block to the MOVE block.", Popup._txt_body.text);
            Ok();
            Assert.True(BlockProgramTutorial.isActivityEnded);
        }
    }
}
