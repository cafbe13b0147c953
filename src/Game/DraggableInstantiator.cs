/*
 * Palette entry inside a scroll list that creates blocks. Drags are passed to the nearest ancestor
 * ScrollRect until the pointer has risen more than 120 pixels from where the drag began. At that
 * point a clone of itemToIntantiate is spawned at the pointer, the palette's own drag is ended,
 * and the ongoing drag is handed to the clone, which is marked draggable at once.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Tutorial;


using UnityEngine.UI;

namespace Game
{
public class DraggableInstantiator : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public int id = -1;

    public DraggableItem itemToIntantiate;
    public Transform parent;
    public Text _title = null;

    float yStartDrag;
    GameObject scrollRect;

    public bool popUpAbleToOpen;

    void Start()
    {
        Transform element = this.transform.parent;
        ScrollRect scrollView = null;
        // Requires a ScrollRect on some ancestor; without one, element becomes null and the lookup
        // throws.
        while (scrollView == null)
        {
            scrollView = element.GetComponent<ScrollRect>();
            element = element.parent;
        }
        scrollRect = scrollView.gameObject;
    }

    public void OnBeginDrag(PointerEventData data)
    {		
        popUpAbleToOpen = true;
        yStartDrag = data.position.y;
        ExecuteEvents.Execute (scrollRect, data, ExecuteEvents.beginDragHandler);
	}

	public void OnDrag(PointerEventData data)
    {
		// Only upward travel counts: a drag starting at y 300 spawns once y passes 420.
		if (data.position.y - yStartDrag > 120) {
			Instantiate (data);
			ExecuteEvents.Execute (gameObject, data, ExecuteEvents.endDragHandler);
		} else {
			ExecuteEvents.Execute (scrollRect, data, ExecuteEvents.dragHandler);
		}
	}

	public void OnEndDrag(PointerEventData data)
    {
		ExecuteEvents.Execute (scrollRect, data, ExecuteEvents.endDragHandler);
	}

    public void Instantiate(PointerEventData data) {

		GameObject clone = Instantiate (data.position);

		if (BlockProgramTutorial.isActive) { 	// spawn palla quando si sta facendo il tutorial
			TutorialObject oldtutobj = this.gameObject.GetComponent<TutorialObject>();
			string old_id = oldtutobj.id;

			TutorialObject newtutobj = clone.AddComponent<TutorialObject>();
			newtutobj.id = old_id;
		}

  		DraggableItem item = clone.GetComponent<DraggableItem>();
		// FirstDrag lets the clone move without the long press.
		if(item != null) item.FirstDrag ();

		// Repointing pointerDrag sends the rest of this gesture's drag events to the clone.
		data.pointerDrag = clone;
		ExecuteEvents.Execute (clone, data, ExecuteEvents.beginDragHandler);
	}

	public GameObject Instantiate(Vector2 pos)
    {
        GameObject clone = Instantiate (itemToIntantiate.gameObject, parent);
		clone.GetComponent<RectTransform> ().position = pos;

        clone.transform.localScale = new Vector3(0.4f, 0.4f, 1f); 

        clone.name = "tmp";	

		GraphicBlock b = clone.GetComponent<GraphicBlock> ();
		if (b != null) {
			b.SetId (id);
		}
			
		return clone;
    }

    public void setButton(int p_id, Transform p_grid)
    {
        id = p_id;
        parent = p_grid;

        // testo lablel bottone
        if ( _title != null)
            _title.text = SoundCollector.singleton().getNamebyID(id);
    }
}
}
