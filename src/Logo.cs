/*
 * Reloads the logo sprite from a resource directory whenever the selected flag code changes,
 * trying the flag code, then the language code, then "en".
 */
using UnityEngine;
using UnityEngine.UI;

public class Logo : MonoBehaviour {
    public bool resize = false;       
    string current = "--";    
    public string directory = string.Empty;

    void Update() {
        if (Game.Localization.codeFlag()!=current) {
        	current = Game.Localization.codeFlag();
        	Sprite logo = Resources.Load<Sprite>(directory+"/"+current);
            if (logo==null) {
            	string lang = Game.Localization.codeLang();
            	logo = Resources.Load<Sprite>(directory+"/"+lang);	
	            if (logo==null) {
	            	logo = Resources.Load<Sprite>(directory+"/en");	
	            }	            
	        }

            Image img = GetComponent<Image>();
            // With resize the sprite keeps its native aspect but is scaled back to the previous
            // height; old height 100 and native 300x200 give scale 2, so 150x100.
            if (resize) {
	            float oldYSize = img.rectTransform.sizeDelta.y;
	            img.sprite = logo;
	            img.SetNativeSize();
	            Vector2 size = img.rectTransform.sizeDelta;
	            float curScaleY = size.y/oldYSize;
	            size /= curScaleY;	            
	            img.rectTransform.sizeDelta = size;
	        } else {
	        	img.sprite = logo;
	        }
        }
    }
}
