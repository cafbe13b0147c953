using System.Linq;
using Tutorial;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // J14: the guided activity from the main menu's answer: Attivita1's stored program rebuilt step by step, skip, play.
    public class ActivityTests : EngineTest
    {
        [Fact]
        public void RebuildsTheStoredProgramStepByStep()
        {
            Scenes.MainMenu();
            Scenes.Learn();
            Assert.Equal("ActivityTutorial", SceneManager.GetActiveScene().name);
            Assert.Equal("Attivita1", BlockProgramTutorial.ACTIVITY);
            Block start = BlockGrid.instance.blockList.Single();
            Assert.False(start.enabled);
            Assert.False(GUI_Crea.s_current.play.gameObject.activeSelf);
            Transform buttons = SystemPopup.s_current._button_tutorial.transform;
            Assert.True(buttons.Find("button_skip").gameObject.activeInHierarchy && !buttons.Find("button_back").gameObject.activeSelf);
            SimplePopup sp = SystemPopup.s_current.sp;
            Assert.Equal("TUTORIAL", sp._txt_title.text);
            Assert.Equal("Draw a line: build the robot's program one step at a time.", sp._txt_body.text);
            sp.ClosePopup((int)RESPONSE_POPUP.OK);
            Host.Frame(DT);
            Run(0.5f);
            Text tip = Object.FindObjectOfType<TutorialTooltip>().GetComponentInChildren<Text>();
            Assert.Equal("Drag the highlighted block into the lit cell.", tip.text);
            Assert.Equal(BlockGrid.instance.CellCenterPosition(2, 3), (Vector2)BlockGrid.instance.transform.Find("gb_move(Clone)").localPosition);

            GameObject move = Scenes.Palette("green", "ActionoMove");
            Assert.Null(Scenes.Drop(move, Scenes.Cell(3, 3)));
            Run(0.1f);
            Assert.Equal(Localization.getTranslation("$414$"), sp._txt_body.text);
            Assert.Single(BlockGrid.instance.blockList);
            sp.ClosePopup((int)RESPONSE_POPUP.OK);
            Host.Frame(DT);
            Block b = Scenes.Drop(move, Scenes.Cell(2, 3));
            Scenes.Choose("move_up");
            Run(0.1f);
            Assert.Same(b, BlockGrid.instance.GetBlock(2, 3));
            Assert.Null(BlockGrid.instance.transform.Find("gb_move(Clone)"));
            Assert.Equal("Link the START block to the MOVE block.", sp._txt_body.text);
            sp.ClosePopup((int)RESPONSE_POPUP.OK);
            Host.Frame(DT);

            start.GetComponentsInChildren<LinkSlot>()[0].ClickCallback(null);
            b.GetComponentInChildren<LinkSlot>().ClickCallback(null);
            Run(0.1f);
            Assert.Same(b, start.GetNext()[0]);
            Assert.Equal("Now put the TURN block under the MOVE block.", sp._txt_body.text);

            SystemPopup.s_current.GoSkipForTutorial(null);
            Run(1f);
            Assert.Equal("gb_turn", BlockGrid.instance.GetBlock(2, 4).prefabName);
            Assert.Equal(3, BlockGrid.instance.blockList.Count);
            Assert.True(BlockProgramTutorial.isActivityEnded);
            Assert.True(GUI_Crea.s_current.play.gameObject.activeSelf);
            Assert.Single(Object.FindObjectsOfType<TutorialGlow>());
            Assert.Equal("Press PLAY to start the Robot!", tip.text);
        }
    }
}
