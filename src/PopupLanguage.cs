/*
 * Shows a language popup that scales its container and fades a black backdrop in over 0.15 seconds
 * of unscaled time, then fills the dropdown through Localization. The static current points at the
 * last awakened popup; OpenPopup loads the "PopupLanguage" resource when none exists, and
 * ClosePopup only deactivates it.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupLanguage : MonoBehaviour {
	static PopupLanguage current = null;

    public Image      black;
    public GameObject container;
    Color             blackColor;

    OldTimer          show = new OldTimer();
        
    void Awake() {
        current = this;
        blackColor = black.color;
    }

    void Update() {
        if (show.running) {
            show.Update(Time.unscaledDeltaTime);
            container.transform.localScale = Vector3.one * show.progress;
            Color c = blackColor;
            // Backdrop alpha scales the inspector alpha, reaching the original colour at full
            // progress.
            c.a = show.progress * blackColor.a;
            black.color = c;
        }
    }

    void StartShow () {
        show.Start (0.15f, OldTimer.Type.NORMAL);
        container.transform.localScale = Vector3.zero;
        black.color = new Color(0,0,0,0);
        gameObject.SetActive(true);            

        Game.Localization.ShowDropdown();

        PlayClick();
    }

    public static void OpenPopup() {
        if (current == null) {
            Instantiate(Resources.Load("PopupLanguage"));
        }
        // This relies on the instantiated prefab's Awake having set current.
        current.StartShow();
    }
    
    public void ClosePopup() {
        gameObject.SetActive(false);        
    }

    public void PlayClick() {
        TORDAZA.Sounds.PlayClip("Button");
    }
}
