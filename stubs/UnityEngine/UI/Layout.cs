// Stand-in for Unity: UnityEngine.UI layout components. Plain state: there is no layout pass.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// These bodies are empty, so no child or fitter RectTransform is ever resized, unlike in
    /// Unity.
    /// </summary>
    public abstract class LayoutGroup : UIBehaviour { }
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
        public Vector2 spacing { get; set; } = Vector2.zero;
    }

    public class ContentSizeFitter : UIBehaviour { }

    public class AspectRatioFitter : UIBehaviour
    {
        public float aspectRatio { get; set; } = 1f;
    }
}
