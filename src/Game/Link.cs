/*
 * Defines the pieces of the visual wiring between blocks. Link is a drawn connection between an IN
 * and an OUT slot that can be removed by clicking it in delete mode. LinkSlot is a connection
 * point that finds its owning Block, reports clicks to LinkManager in sub-grid coordinates, and
 * pulses green. CustomRawImage builds a single quad whose texture coordinates run from begin to
 * end along a chosen direction, or a corner quad that carries begin and direction in its second UV
 * channel.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Game
{
    /// <summary>
    /// Only OnPointerClick does anything: in delete mode it removes this line and reports a null IN
    /// to the OUT slot's block through LinkCreated.
    /// </summary>
    public class Link : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler, IPointerUpHandler
    {
        public LinkSlot IN, OUT;

        public void OnPointerClick(PointerEventData data)
        {
            if (BlockGrid.instance.deleting)
            {
                LinesBuilder.instance.Delete(this);
                OUT.parentBlock.LinkCreated(null, OUT);
            }
        }

        public void OnPointerDown(PointerEventData data)
        {

        }
        public void OnPointerEnter(PointerEventData data)
        {

        }
        public void OnPointerExit(PointerEventData data)
        {

        }
        public void OnPointerUp(PointerEventData data)
        {

        }

    }

    public class LinkSlot : MonoBehaviour
    {
        [HideInInspector]
        public int orderIdentifier = -1;
        /// <summary>
        /// Passed to LinkManager.SetLink with the parent block's type when the slot is clicked.
        /// </summary>
        public uint compatibility;
        /// <summary>
        /// Offset in sub-grid units inside the owning block's cell.
        /// </summary>
        public Vector2 localPosition;
        public LinkType linkType;
        [HideInInspector]
        public Block parentBlock;

        private RawImage ri;
        /// <summary>
        /// Rectangle size and anchored position saved in Awake, used as the base that UpdatePing
        /// grows from and SetActive(true) restores.
        /// </summary>
        private Vector2 sizeRI;
        private Vector2 positionRI;



        /// <summary>
        /// Example: cell (2,1), SUB_GRID_SIZE 3 and localPosition (3,1) give (9,4) as the point
        /// sent to LinkManager.
        /// </summary>
        public void ClickCallback(BaseEventData data)
        {
            var PosGriglia = parentBlock.GetCurrentPosition();
            uint type = parentBlock.GetBlockType();
            var pos = PosGriglia * BlockGrid.SUB_GRID_SIZE + localPosition;
            LinkManager.SetLink(pos, compatibility, type, this);
        }

        /// <summary>
        /// Starts at the parent, so a Block on the slot's own object is ignored; the slot must sit
        /// under a Block, or the search runs out of ancestors and throws. The size is read before
        /// StartPing and Expand so the saved values are the originals.
        /// </summary>
        void Awake()
        {
            var ancestor = this.transform.parent;
            while (parentBlock == null)
            {
                parentBlock = ancestor.GetComponent<Block>();
                ancestor = ancestor.parent;
            }
            ri = GetComponent<RawImage>();

            sizeRI = ri.GetComponent<RectTransform>().rect.size;

            StartPing();
            Expand();
            SetActive(false);
        }

        /// <summary>
        /// true undoes any pulse by restoring the saved size and position and turns the slot green;
        /// false only makes it white and leaves the size as it is.
        /// </summary>
        public void SetActive(bool isActive)
        {
            if (isActive)
            {
                var reftr = this.gameObject.GetComponent<RectTransform>();
                reftr.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, sizeRI.x);
                reftr.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, sizeRI.y);
                reftr.anchoredPosition = positionRI;
                ri.color = Color.green;
            }
            else
            {
                ri.color = Color.white;
            }
        }

        /// <summary>
        /// Linked(true) disables the image only; the object stays active.
        /// </summary>
        public void Linked(bool linked)
        {
            ri.enabled = !linked;
        }

        public void StartPing()
        {
            var tr = ri.GetComponent<RectTransform>();

            this.positionRI = tr.anchoredPosition;
        }

        /// <summary>
        /// Does nothing once the slot is solid green from SetActive(true). Mathf.Lerp clamps t, so
        /// alpha stays in 0..0.99. The growth is size times (curve value minus 1) times 8, and the
        /// position shifts by that amount times the pivot's offset from centre. Example: width 20,
        /// curve 1.1 and pivot x 1 give a delta of 16, a width of 36 and a shift of 8.
        /// </summary>
        public void UpdatePing(float t)
        {
            if (ri.color == Color.green) return;

            Color color = Color.green;
            color.a = Mathf.Lerp(0, .99f, t);

            Debug.Log("LinkSlot Alpha " + color.a);

            ri.color = color;

            var tr = ri.GetComponent<RectTransform>();

            float size_factor = Tutorial.TutorialRuntime.GlowCurve.Evaluate(t);

            Debug.Log("GlowCurve.Evaluate(" + t + ") = " + size_factor);

            var delta_x = (sizeRI.x * (size_factor - 1)) * 8f;
            var delta_y = (sizeRI.y * (size_factor - 1)) * 8f;

            var position = new Vector2((tr.pivot.x - 0.5f) * delta_x, (tr.pivot.y - 0.5f) * delta_y);

            tr.anchoredPosition = positionRI + new Vector2(position.x, position.y);

            tr.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, sizeRI.x + delta_x);
            tr.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, sizeRI.y + delta_y);
        }

        /// <summary>
        /// Adds an empty Text child 40 units larger than the slot in each direction and turns off
        /// raycasts on the slot's own image, so pointer hits land on the larger invisible Text.
        /// </summary>
        void Expand()
        {
            GameObject go = new GameObject("Expansion");

            go.transform.SetParent(this.transform, true);

            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;

            Text t = go.AddComponent<Text>();
            t.text = string.Empty;

            RectTransform r = (RectTransform)t.GetComponent<Transform>();

            // Refers to the same RawImage as the field it shadows.
            var ri = GetComponent<RawImage>();

            r.sizeDelta = ri.GetComponent<RectTransform>().sizeDelta + new Vector2(40, 40);
            ri.raycastTarget = false;
        }
    }

    public class CustomRawImage : RawImage
    {
        /// <summary>
        /// Selects the texture-coordinate layout in OnPopulateMesh; for corners it goes into the
        /// second UV channel instead.
        /// </summary>
        public int direction = 0;
        public bool angolo = false;
        /// <summary>
        /// Texture-coordinate range along the segment; the defaults 0 and 1 show the texture once.
        /// </summary>
        int begin = 0, end = 1;

        /// <summary>
        /// SetAllDirty makes the UI rebuild the mesh with the new range; Increment and Decrement
        /// change only end, by one.
        /// </summary>
        public void SetLength(int Begin, int End)
        {
            begin = Begin;
            end = End;

            SetAllDirty();
        }
        public void Increment()
        {
            end++;
            SetAllDirty();
        }
        public void Decrement()
        {
            end--;
            SetAllDirty();
        }

        /// <summary>
        /// Draws nothing without a texture. For straight segments, UV0 spans begin to end along one
        /// axis: direction 0 runs left to right, 1 runs right to left, 2 runs from end at the
        /// bottom to begin at the top, and 3 is the reverse. With a repeating texture, begin 0 and
        /// end 3 tile it three times. Any other direction adds no vertices.
        /// </summary>
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            Texture tex = mainTexture;
            vh.Clear();
            if (tex != null)
            {
                var r = GetPixelAdjustedRect();
                var v = new Vector4(r.x, r.y, r.x + r.width, r.y + r.height);

                Color32 color32 = color;

                if (!angolo)
                {
                    if (direction == 0)
                    {
                        vh.AddVert(new Vector3(v.x, v.y), color32, new Vector2(begin, 0), new Vector2(0, 1), -Vector3.forward, Vector3.right);
                        vh.AddVert(new Vector3(v.x, v.w), color32, new Vector2(begin, 1), new Vector2(0, 1), -Vector3.forward, Vector3.right);
                        vh.AddVert(new Vector3(v.z, v.w), color32, new Vector2(end, 1), new Vector2(1, 1), -Vector3.forward, Vector3.right);
                        vh.AddVert(new Vector3(v.z, v.y), color32, new Vector2(end, 0), new Vector2(1, 1), -Vector3.forward, Vector3.right);
                    }
                    else if (direction == 1)
                    {
                        //go down but abs y
                        vh.AddVert(new Vector3(v.x, v.y), color32, new Vector2(end, 0), new Vector2(0, 1), -Vector3.forward, Vector3.right);
                        vh.AddVert(new Vector3(v.x, v.w), color32, new Vector2(end, 1), new Vector2(0, 1), -Vector3.forward, Vector3.right);
                        vh.AddVert(new Vector3(v.z, v.w), color32, new Vector2(begin, 1), new Vector2(1, 1), -Vector3.forward, Vector3.right);
                        vh.AddVert(new Vector3(v.z, v.y), color32, new Vector2(begin, 0), new Vector2(1, 1), -Vector3.forward, Vector3.right);
                    }
                    else if (direction == 2)
                    {
                        //go right but abs x
                        vh.AddVert(new Vector3(v.x, v.y), color32, new Vector2(0, end), new Vector2(0, 1), -Vector3.forward, Vector3.right);
                        vh.AddVert(new Vector3(v.x, v.w), color32, new Vector2(0, begin), new Vector2(0, 1), -Vector3.forward, Vector3.right);
                        vh.AddVert(new Vector3(v.z, v.w), color32, new Vector2(1, begin), new Vector2(1, 1), -Vector3.forward, Vector3.right);
                        vh.AddVert(new Vector3(v.z, v.y), color32, new Vector2(1, end), new Vector2(1, 1), -Vector3.forward, Vector3.right);
                    }
                    else if (direction == 3)
                    {
                        //go left but abs x
                        vh.AddVert(new Vector3(v.x, v.y), color32, new Vector2(0, begin), new Vector2(0, 1), -Vector3.forward, Vector3.right);
                        vh.AddVert(new Vector3(v.x, v.w), color32, new Vector2(0, end), new Vector2(0, 1), -Vector3.forward, Vector3.right);
                        vh.AddVert(new Vector3(v.z, v.w), color32, new Vector2(1, end), new Vector2(1, 1), -Vector3.forward, Vector3.right);
                        vh.AddVert(new Vector3(v.z, v.y), color32, new Vector2(1, begin), new Vector2(1, 1), -Vector3.forward, Vector3.right);
                    }
                }
                else
                {
                    // Corner pieces map the full texture once and put begin and direction into the
                    // second UV channel of every vertex.
                    vh.AddVert(new Vector3(v.x, v.y), color32, new Vector2(0, 0), new Vector2(begin, direction), -Vector3.forward, Vector3.right);
                    vh.AddVert(new Vector3(v.x, v.w), color32, new Vector2(0, 1), new Vector2(begin, direction), -Vector3.forward, Vector3.right);
                    vh.AddVert(new Vector3(v.z, v.w), color32, new Vector2(1, 1), new Vector2(begin, direction), -Vector3.forward, Vector3.right);
                    vh.AddVert(new Vector3(v.z, v.y), color32, new Vector2(1, 0), new Vector2(begin, direction), -Vector3.forward, Vector3.right);
                }
                // Two triangles cover the quad, using vertices ordered from bottom-left through
                // top-left and top-right to bottom-right.
                vh.AddTriangle(0, 1, 2);
                vh.AddTriangle(2, 3, 0);
            }
        }
    }
}
