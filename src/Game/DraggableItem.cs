/*
 * A block that can be moved only after a long press. Pointer down starts a 0.5 s countdown in
 * Update; when it runs out the item pulses and becomes valid, while release or exit cancels it.
 * FirstDrag also marks it valid. A valid item follows the pointer during the drag; otherwise every
 * drag event goes to the grid's ScrollRect so the grid scrolls. valid is cleared at the end of
 * each drag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game
{
public class DraggableItem : MonoBehaviour, IDragHandler, IEndDragHandler, IBeginDragHandler, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
    public static DraggableItem currentDragged;

    protected bool invalidDrag;

    /// <summary>
    /// Seconds left before the long press triggers; -1 means no countdown is running.
    /// </summary>
    float timeDown = -1;
    static float TIMER_DRAG = 0.5f;

    bool valid = false;

    Coroutine boing;
    /// <summary>
    /// Resting scale, the same 0.4 used when blocks are placed; Boing recaptures it from the
    /// current scale.
    /// </summary>
    Vector3 refScale = new Vector3(0.4f, 0.4f, 1);

    void Start()
    {
        
    }

    public void OnPointerDown (PointerEventData eventData)
    {
        timeDown = TIMER_DRAG;
    }

    public void OnPointerUp (PointerEventData eventData)
    {
        timeDown = -1;
    }

    public void OnPointerExit (PointerEventData eventData)
    {
        timeDown = -1;
    }

    public virtual void OnBeginDrag(PointerEventData eventData)
    {
        // Stops a running pulse before valid is checked; if the drag begins mid-pulse, Boing never
        // sets valid and the gesture scrolls the grid.
        PrepareForDragging();

        if (valid) {
            BeginDrag(eventData);

        } else {
            ExecuteEvents.Execute(BlockGrid.instance.gridRect.gameObject , eventData, ExecuteEvents.beginDragHandler);
		}

        timeDown = -1;
    }

    public virtual void OnDrag(PointerEventData eventData)
    {
        if (valid) {        
            Drag(eventData);

        } else {
			ExecuteEvents.Execute(BlockGrid.instance.gridRect.gameObject , eventData, ExecuteEvents.dragHandler);
		}
    }

    public virtual void OnEndDrag(PointerEventData eventData)
    {
        if (valid) {
            EndDrag(eventData);

        } else {
			ExecuteEvents.Execute(BlockGrid.instance.gridRect.gameObject , eventData, ExecuteEvents.endDragHandler);
		}
        valid = false;
        timeDown = -1;
    }

    public void FirstDrag() {
        valid = true;
    }

    public void StartClick() {
        timeDown = TIMER_DRAG;
    }

    void PrepareForDragging() {
        StopAllCoroutines();
        transform.localScale = refScale;
    }

    public virtual void BeginDrag(PointerEventData eventData) {
        currentDragged = this;
        // More than one touch marks the drag invalid, and Drag then leaves the item in place.
        invalidDrag = Input.touchCount > 1;
    }

    public virtual void Drag(PointerEventData eventData ) {
        invalidDrag = Input.touchCount > 1;
        if (!invalidDrag)
        {
            // Position is set in screen coordinates from Input.mousePosition, not from eventData.
            transform.position = Input.mousePosition;
        }

    }

    public virtual void EndDrag(PointerEventData eventData) {
        currentDragged = null;
        invalidDrag = Input.touchCount > 1;
    }

    void Update() {
        if(timeDown > 0) {
            timeDown -= Time.deltaTime;
            if(timeDown <= 0) {
                StartBoing();
                timeDown = -1;
            }
        }
    }

    void StopBoing()
    {
        if(boing != null) {
            this.transform.localScale = refScale;
            StopCoroutine(boing);
            boing = null;
        }
    }

    void StartBoing() {
        if (boing != null) {
            StopBoing();
        }
        boing = this.StartCoroutine(Boing());
    }

    IEnumerator Boing() {
        refScale = this.transform.localScale;
        // Grows 10% over 0.1 s, then shrinks back over 0.1 s; valid is set only after both halves
        // finish.
        Vector3 target = this.transform.localScale * 1.1f;

        float duration = 0.1f;
        float time = 0;
        while (time < duration) {
            yield return new WaitForEndOfFrame();
            time += Time.deltaTime;
            this.transform.localScale = Vector3.Lerp(refScale, target, time / duration);
        }   
        this.transform.localScale = target;


        time = 0;
        while (time < duration) {
            yield return new WaitForEndOfFrame();
            time += Time.deltaTime;
            this.transform.localScale = Vector3.Lerp(target, refScale, time / duration);
        }  
        this.transform.localScale = refScale;

        valid = true;
    }
}
}
