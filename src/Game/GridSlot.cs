/*
 * One cell of a UI grid. It holds its integer coordinates and walkability, exposes its first child
 * as its item, and takes drops through IDropHandler. setColorDebug tints the cell's Image and can
 * label it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Game {
    public class GridSlot : MonoBehaviour, IDropHandler {
        public Text _text_debug;
        public Vector2 position { get; set; }
        public bool is_walkable { get; set; }

        /// <summary>
        /// Casts truncate the stored floats; Setup stores whole numbers, so the values come back
        /// exact.
        /// </summary>
        public int X { get { return (int)position.x; } }
        public int Y { get { return (int)position.y; } }

        public void Setup(int x, int y) {
            this.position = new Vector2(x, y);
            this.is_walkable = true;
        }

        public GameObject item {
            get {
                // Only the first child counts; an empty slot gives null.
                if (this.transform.childCount > 0) return this.transform.GetChild(0).gameObject;
                else return null;
            }
        }

        public void OnDrop(PointerEventData eventData) {
            // This is needed for the OnDrop to fire
        }

        public void setColorDebug(Color cc, string str = "") {
            Image img = this.gameObject.GetComponent<Image>();

            img.color = cc;
            if (_text_debug != null) _text_debug.text = str;
        }
    }
}
