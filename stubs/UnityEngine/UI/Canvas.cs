// Stand-in for Unity: Canvas, CanvasGroup, CanvasRenderer. Plain state; nothing is drawn.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public float scaleFactor { get; set; } = 1f;
    }

    public sealed class CanvasGroup : Behaviour
    {
        public bool blocksRaycasts { get; set; } = true;
    }

    public sealed class CanvasRenderer : Component { }
}
