using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The popup queue (J4): one popup at a time, translated, the answer to the caller.
    public class PopupTests : EngineTest
    {
        [Fact]
        public void QuestionAnswerReachesTheCallerThenTheNextPopupShows()
        {
            Scenes.MainMenu();
            RESPONSE_POPUP answer = RESPONSE_POPUP.NONE;
            // A "$n$" prefix picks the translation of the text; "Prova" below has none and shows
            // as given.
            SystemPopup.OpenQuestionPopUp("$408$Acquisizione Foto", "$409$Hai acquisito l'immagine", rp => answer = rp);
            SystemPopup.OpenSimplePopUp("Prova", "$021$Tieni da parte questo blocco", rp => { });
            Run(DT);
            SimplePopup sp = SystemPopup.s_current.sp;
            Assert.Equal("PHOTO CAPTURE", sp._txt_title.text);
            Assert.Equal("You have taken a picture of your Robot. Open your device's gallery to see it", sp._txt_body.text);
            // The question shows button 2 and hides button 0; the simple popup below shows button
            // 0.
            Assert.True(sp._buttons[2].gameObject.activeSelf);
            Assert.False(sp._buttons[0].gameObject.activeSelf);
            Assert.True(SystemPopup.isOpen);

            sp.ClosePopup((int)RESPONSE_POPUP.YES);
            // One frame after the answer, the callback has it and the popup is hidden.
            Host.Frame(DT);
            Assert.Equal(RESPONSE_POPUP.YES, answer);
            Assert.False(sp.gameObject.activeSelf);
            // The queued popup appears only two frames later.
            Run(2 * DT);
            Assert.True(sp.gameObject.activeSelf);
            Assert.Equal("Prova", sp._txt_title.text);
            Assert.Equal("Keep this block aside, you will need it later.", sp._txt_body.text);
            Assert.True(sp._buttons[0].gameObject.activeSelf);
        }

        [Fact]
        public void LightPopupShowsInTheLightOneAndImagePopupShowsItsImage()
        {
            Scenes.MainMenu();
            SystemPopup s = SystemPopup.s_current;
            // A null callback is accepted for the light popup.
            SystemPopup.OpenLightPopUp("$020$BLOCCO COMPLETATO", "$021$Tieni da parte", null);
            SystemPopup.OpenImagePopUp("$436$INFORMAZIONE", "$704$Accendi il robot", "Faq/main_menu", rp => { });
            Run(DT);
            Assert.True(s.sp_light.gameObject.activeSelf);
            // The light popup opens in sp_light and leaves sp hidden; it has no buttons.
            Assert.False(s.sp.gameObject.activeSelf);
            Assert.Equal("BLOCK COMPLETED", s.sp_light._txt_title.text);
            Assert.False(s.sp_light._buttons[0].gameObject.activeSelf);
            SystemPopup.CloseSimplePopUp();
            // CloseSimplePopUp hides the light popup at once, with no frame run.
            Assert.False(s.sp_light.gameObject.activeSelf);

            Run(2 * DT);
            Assert.Equal("INFORMATION", s.sp._txt_title.text);
            Assert.True(s.sp._txt_image_body.gameObject.activeSelf);
            // The image popup's sprite is named by the last segment of its path.
            Assert.Equal("main_menu", s.sp._go_to_add.GetComponentInChildren<UnityEngine.UI.Image>().sprite.name);
        }
    }
}
