// Stand-in for Unity: UnityEngine.UI graphics (Graphic, Image, RawImage, Text, VertexHelper, GraphicRaycaster).
// Plain state: nothing is drawn and no raycast hits a graphic.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        static Material s_DefaultGraphicMaterial;
        Material m_Material;
        Color m_Color = Color.white;

        public static Material defaultGraphicMaterial => s_DefaultGraphicMaterial ?? (s_DefaultGraphicMaterial = new Material(Shader.Find("UI/Default")));
        public virtual Material defaultMaterial => defaultGraphicMaterial;
        public virtual Material material { get { return m_Material != null ? m_Material : defaultMaterial; } set { m_Material = value; } }
        public virtual Texture mainTexture => null;
        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;

        // There is no canvas rebuild: nothing is drawn, so marking dirty has nothing to redo.
        public virtual void SetAllDirty() { }
        public virtual void SetNativeSize() { }
        public Rect GetPixelAdjustedRect() { return rectTransform.rect; }
        protected virtual void OnPopulateMesh(VertexHelper vh) { vh.Clear(); }
    }

    public abstract class MaskableGraphic : Graphic
    {
        // No Mask exists here, so the material stays as given.
        public virtual Material GetModifiedMaterial(Material baseMaterial) { return baseMaterial; }
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
        public float preferredWidth => sprite == null ? 0 : sprite.rect.width;

        public override void SetNativeSize()
        {
            if (sprite == null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
        }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public override Texture mainTexture => texture;

        public override void SetNativeSize()
        {
            if (texture == null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(Mathf.Round(texture.width * uvRect.width), Mathf.Round(texture.height * uvRect.height));
        }
    }

    public class Text : MaskableGraphic
    {
        string m_Text = string.Empty;
        public virtual string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }
        public int fontSize { get; set; } = 14;
        public bool resizeTextForBestFit { get; set; }
        public int resizeTextMinSize { get; set; } = 10;
        public int resizeTextMaxSize { get; set; } = 40;

        // There is no font: each character is taken as half the font size wide.
        public virtual float preferredWidth
        {
            get
            {
                int n = 0;
                foreach (string line in text.Split('\n')) n = System.Math.Max(n, line.Length);
                return n * fontSize * 0.5f;
            }
        }
    }

    public class VertexHelper
    {
        readonly List<Vector3> m_Positions = new List<Vector3>();
        readonly List<Color32> m_Colors = new List<Color32>();
        readonly List<Vector2> m_Uv0 = new List<Vector2>(), m_Uv1 = new List<Vector2>();
        readonly List<int> m_Indices = new List<int>();

        public void Clear() { m_Positions.Clear(); m_Colors.Clear(); m_Uv0.Clear(); m_Uv1.Clear(); m_Indices.Clear(); }

        public void AddVert(Vector3 position, Color32 color, Vector2 uv0, Vector2 uv1, Vector3 normal, Vector4 tangent)
        {
            m_Positions.Add(position); m_Colors.Add(color); m_Uv0.Add(uv0); m_Uv1.Add(uv1);
        }

        public void AddTriangle(int idx0, int idx1, int idx2) { m_Indices.Add(idx0); m_Indices.Add(idx1); m_Indices.Add(idx2); }
    }

    public class GraphicRaycaster : UIBehaviour
    {
        // Nothing is drawn, so nothing is hit; Unity appends hits to the list and so leaves it as it is.
        public virtual void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) { }
    }
}
