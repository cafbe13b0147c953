/*
 * Swaps this Image's sprite for the flag of the selected store whenever that flag code changes,
 * and opens the language popup on request.
 */
using UnityEngine;
using UnityEngine.UI;

public class Flag : MonoBehaviour {
    string current = "--";    

    void Update() {
        if (Game.Localization.codeFlag()!=current) {
            current = Game.Localization.codeFlag();
            GetComponent<Image>().sprite = Resources.Load<Sprite>("flags/"+current);
        }
    }

    public void OpenPopupLanguage() {
        PopupLanguage.OpenPopup();
    }
}
