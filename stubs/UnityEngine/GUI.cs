// Stand-in for Unity's immediate-mode GUI (GUI, GUIStyle, GUIUtility, TextAnchor) and RectTransformUtility.
// Nothing is drawn: GUI.matrix and GUI.color are plain state, TextField returns its text.
namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, MiddleCenter }

    public class GUIStyle
    {
        public TextAnchor alignment;
    }

    public static class GUI
    {
        public static Matrix4x4 matrix = Matrix4x4.identity;
        public static Color color = Color.white, contentColor = Color.white;
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static string TextField(Rect position, string text, GUIStyle style) { return text; }
        public static void DrawTexture(Rect position, Texture image) { }
    }

    public static class GUIUtility
    {
        public static void ScaleAroundPivot(Vector2 scale, Vector2 pivot)
        {
            Vector3 p = pivot;
            GUI.matrix = Matrix4x4.TRS(p, Quaternion.identity, new Vector3(scale.x, scale.y, 1)) * Matrix4x4.TRS(-p, Quaternion.identity, Vector3.one) * GUI.matrix;
        }
        public static void RotateAroundPivot(float angle, Vector2 pivot)
        {
            Vector3 p = pivot;
            GUI.matrix = Matrix4x4.TRS(p, Quaternion.Euler(0, 0, angle), Vector3.one) * Matrix4x4.TRS(-p, Quaternion.identity, Vector3.one) * GUI.matrix;
        }
    }

    public static class RectTransformUtility
    {
        // The camera is null for a screen-space overlay canvas: screen point to the rect's local plane.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 p = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
            localPoint = new Vector2(p.x, p.y);
            return true;
        }
    }
}
