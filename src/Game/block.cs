/*
 * Makes a UI element draggable that always snaps back. OnBeginDrag stores its position and turns
 * off raycast blocking on its CanvasGroup, so drop targets under it, such as GridSlot, receive the
 * pointer. OnDrag follows the pointer, and OnEndDrag restores blocking and the stored position. A
 * CanvasGroup component is needed. typeOfItem holds one of four Slot values and is not read here.
 */
using UnityEngine;
using UnityEngine.EventSystems;
namespace Game {
    public class block : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler {
        public Vector3 positionToReturnTo;

        public enum Slot {
            ONE,
            TWO,
            THREE,
            FOUR
        };

        public Slot typeOfItem;

        public void OnBeginDrag(PointerEventData eventData) {
            this.positionToReturnTo = transform.position;
            GetComponent<CanvasGroup>().blocksRaycasts = false;

            Debug.Log("OnBeginDrag");
        }

        public void OnDrag(PointerEventData eventData) {
            transform.position = eventData.position;

            Debug.Log("OnDrag");
        }

        public void OnEndDrag(PointerEventData eventData) {
            GetComponent<CanvasGroup>().blocksRaycasts = true;
            transform.position = this.positionToReturnTo;

            Debug.Log("OnEndDrag");
        }


    }
}
