/*
 * Presses or releases a group of Button_Move buttons at once. ClickButtonPlus calls
 * OnPointerDown(null) on each one. UpButtonPlus calls ForcePointerUp, which leaves any button
 * still under the pointer pressed.
 */
using UnityEngine;

namespace Game {
    public class button_move_plus : MonoBehaviour {
        public Button_Move[] bms;
        public void ClickButtonPlus() {
            Debug.Log("CLICK button plus " + gameObject.name);

            foreach (Button_Move item in bms) {
                item.OnPointerDown(null);
            }
        }

        public void UpButtonPlus() {
            Debug.Log("UP button plus " + gameObject.name);

            foreach (Button_Move item in bms) {
                item.ForcePointerUp();
            }
        }
    }
}
