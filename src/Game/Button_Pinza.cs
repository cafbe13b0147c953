/*
 * A Button_Move whose held repeat stops 2.5 seconds after the press. The override of command
 * records last_security, and this Update skips repeats once that time has passed.
 */
using UnityEngine;

namespace Game {
    public class Button_Pinza : Button_Move {

        private float last_security;

        public override void command() {
            last_security = Time.time;
            base.command();
        }

        void Update() {
            if (RobotControllerBLE.isConnectionReady()) {
                but.interactable = true;
            }
            else {
                but.interactable = false;
            }

            if (but != null && !but.interactable) return;

            if (click && Time.time - last_security > 2.5f) { //si llevamos 2.5 segundos pulsados parar
                return;
            }

            if (click && Time.time - last >= 1f) {
                // Repeats call base.command, which leaves last_security unchanged, so the window
                // counts from the press. With a press at 0, repeats fire at 1 and 2, and stop
                // after 2.5.
                base.command();
            }

        }
    }
}
