/*
 * Keyboard hooks that open the system popups: L opens load, S opens save and F opens the FAQ,
 * while E does nothing. Start initializes SoundCollector first.
 */
using TORDAZA;
using UnityEngine;

namespace Game {
    public class GUI_test_bis : MonoBehaviour {
        public GameObject A;
        public GameObject B;

        void Start() {
            SoundCollector.singleton().Initialize();
        }
        void Update() {
            if (Input.GetKeyDown(KeyCode.L)) {
                SystemPopup.OpenLoad();
            }
            if (Input.GetKeyDown(KeyCode.S)) {
                SystemPopup.OpenSave();
            }
            if (Input.GetKeyDown(KeyCode.E)) {
            }
            if (Input.GetKeyDown(KeyCode.F)) {
                SystemPopup.OpenFaqPopUp();
            }
        }

        void Responsed(RESPONSE_POPUP rp) {
            Debug.Log(" Responsed popup :: " + rp.ToString());
        }

    } // class : MonoBehaviour
} // namespace
