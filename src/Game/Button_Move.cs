/*
 * Makes a UI element a hold-to-repeat button. A press fires onClick once through command, and
 * while it is held Update fires command again each time a second has passed. Release, exit or a
 * forced release fires onUp and returns the animation to Normal. ForcePointerUp lets another
 * script end the press, but not while a mouse or touch is still down over this button.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

using System.Collections.Generic;

namespace Game {
    public class Button_Move : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler, IPointerEnterHandler {
        public UnityEvent onClick, onUp;
        public bool debug = false;
        private Animator anim;

        /// <summary>
        /// Time.time of the most recent command; Update compares against it for the one-second
        /// repeat.
        /// </summary>
        public float last = 0;

        /// <summary>
        /// True from a press until its release, exit or forced release; onUp fires only while this
        /// is true, so each press gets at most one onUp.
        /// </summary>
        public bool click = false;

        public Button but;

        void Awake() {
            but = GetComponent<Button>();
            anim = GetComponent<Animator>();
            // Starts non-interactable, so OnPointerDown ignores presses until an Update sees a
            // ready connection.
            but.interactable = false;
        }

        #region Interfaces

        public void OnPointerEnter(PointerEventData eventData) {
            if (Input.touchCount > 0) {
                if (Input.GetTouch(0).phase == TouchPhase.Began) {
                    Debug.Log("##################### TOUCH ################### " + gameObject.name);
                }
            }
        }

        public void OnPointerDown(PointerEventData eventData) {
            if (but != null && !but.interactable) return;

            // Pressed plays only on the change from released, so repeated downs, such as those
            // from button_move_plus, don't restart it.
            if (!this.click && anim != null)
                anim.Play("Pressed");

            this.click = true;

            this.command();


        }

        //LLAMANDO DESDE BOTONERA MAS
        public void ForcePointerUp() {
            // If a mouse button or touch is still down and the raycast finds this button, the
            // press is kept and nothing is released.
            if (Input.GetMouseButton(0) || Input.touchCount > 0) {
                if (isPointerInButton()) {
                    Debug.Log(" --- > 2");
                    return;
                }
            }

            if (this.click) {

                this.onUp.Invoke();

                if (anim != null) anim.Play("Normal");
            }
            this.click = false;
        }

        public void OnPointerUp(PointerEventData eventData) {

            // A press already held is still released when the button turns non-interactable, so
            // onUp fires and the animation resets.
            if (but != null && !but.interactable && !this.click) return;

            if (this.click) {

                this.onUp.Invoke();

                if (anim != null) anim.Play("Normal");
            }

            this.click = false;
        }

        public void OnPointerExit(PointerEventData eventData) {
            if (but != null && !but.interactable && !this.click) return;

            if (this.click) {
                if (anim != null) anim.Play("Normal");
                this.onUp.Invoke();
            }
            this.click = false;
        }

        #endregion

        public virtual void command() {
            this.onClick.Invoke();

            last = Time.time;
        }

        bool isPointerInButton() {
            // Builds a pointer event at Input.mousePosition and looks for this exact GameObject
            // among all raycast hits; hits on children don't count.
            PointerEventData eventData = new PointerEventData(EventSystem.current);
            eventData.position = Input.mousePosition;

            List<RaycastResult> results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(eventData, results);

            foreach (RaycastResult item in results) {
                if (item.gameObject == this.gameObject) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Interactable follows the connection every frame. While disconnected, the handlers above
        /// return early, except the release of a press already held.
        /// </summary>
        void Update() {
            if (RobotControllerBLE.isConnectionReady()) {
                but.interactable = true;
            }
            else {
                but.interactable = false;
            }

            if (but != null && !but.interactable) return;

            // Example: a press at t=3.0 sets last to 3.0, so the first repeat comes on the first
            // frame with t >= 4.0, then at 5.0, and so on.
            if (click && Time.time - last >= 1f) {
                command();
            }

        }
    }
}
