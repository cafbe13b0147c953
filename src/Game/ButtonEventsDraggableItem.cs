/*
 * Relays pointer and drag events from a child button to its parent DraggableItem, so pressing the
 * button still long-presses and drags the item. The Button is disabled between begin and end of a
 * drag, so finishing a drag on it does not also fire its click.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Game
{
public class ButtonEventsDraggableItem : MonoBehaviour, IDragHandler, IEndDragHandler, IBeginDragHandler, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler {

    public DraggableItem parent;
    Button button;

    void Awake() {
        button = GetComponent<Button>();     
    }

    public void OnPointerDown(PointerEventData eventData) {
        ExecuteEvents.Execute(parent.gameObject, eventData, ExecuteEvents.pointerDownHandler);
    }

    public void OnPointerUp(PointerEventData eventData) {
        ExecuteEvents.Execute(parent.gameObject, eventData, ExecuteEvents.pointerUpHandler);
    }

    public void OnPointerExit(PointerEventData eventData) {
        ExecuteEvents.Execute(parent.gameObject, eventData, ExecuteEvents.pointerExitHandler);
    }

    public virtual void OnBeginDrag(PointerEventData eventData) {
        ExecuteEvents.Execute(parent.gameObject, eventData, ExecuteEvents.beginDragHandler);
        // button is null when the object has no Button; the relay still runs.
        if(button != null) button.enabled = false;
    }

    public virtual void OnDrag(PointerEventData eventData) {
        ExecuteEvents.Execute(parent.gameObject, eventData, ExecuteEvents.dragHandler);
    }

    public virtual void OnEndDrag(PointerEventData eventData) {
        ExecuteEvents.Execute(parent.gameObject, eventData, ExecuteEvents.endDragHandler);
        if(button != null) button.enabled = true;
    }
}
}
