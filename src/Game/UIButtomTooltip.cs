/*
 * Button handlers for tooltip content. StartAction closes the shared tooltip with the action name
 * as its response and sets GUI_Crea.dirtyProcedure; the other two handlers play the button and
 * cancel sounds.
 */
using UnityEngine;
using UnityEngine.UI;
using TORDAZA;
using UnityEngine.EventSystems;

namespace Game
{
    public class UIButtomTooltip : MonoBehaviour
    {

        public void StartAction(string name_action){
            UITooltip.CloseTooltip( name_action );

            GUI_Crea.dirtyProcedure = true;
        }

        void Start() {
            Debug.Log("startbutton tooltip " + name);
	}

        public void PlayButtonSound() {
	    TORDAZA.Sounds.PlayClip("Button", false);
        }
        public void PlayBackButton() {
	    TORDAZA.Sounds.PlayClip("Cancel", false);
        }
    }
}
