/*
 * Draws lines in immediate-mode GUI. Every overload ends in the four-argument Vector2 version,
 * with GUI.contentColor and width 1 as defaults. A Rect is read as a line from (x,y) to (x+width,
 * y+height). The full version stretches a shared 1x1 texture by scaling and rotating the GUI
 * matrix around the start point. It then restores GUI.matrix and GUI.color.
 */
using UnityEngine;

namespace Game {

    public class Drawing {

        public static Texture2D lineTex;

        public static void DrawLine(Rect rect) { DrawLine( rect, GUI.contentColor, 1.0f); }
        public static void DrawLine(Rect rect, Color color) { DrawLine( rect, color, 1.0f); }
        public static void DrawLine(Rect rect, float width) { DrawLine( rect, GUI.contentColor, width); }
        public static void DrawLine(Rect rect, Color color, float width) {
            DrawLine(new Vector2(rect.x, rect.y), new Vector2(rect.x + rect.width, rect.y + rect.height), color, width);
        }
        public static void DrawLine(Vector2 pointA, Vector2 pointB) { DrawLine( pointA, pointB, GUI.contentColor, 1.0f); }
        public static void DrawLine(Vector2 pointA, Vector2 pointB, Color color) { DrawLine( pointA, pointB, color, 1.0f); }
        public static void DrawLine(Vector2 pointA, Vector2 pointB, float width) { DrawLine( pointA, pointB, GUI.contentColor, width); }

        public static void DrawLine(Vector2 pointA, Vector2 pointB, Color color, float width) {
            Matrix4x4 matrix = GUI.matrix;
            // Created once on first use and shared by all calls.
            if (!lineTex) { lineTex = new Texture2D(1, 1); }
            Color savedColor = GUI.color;
            GUI.color = color;
            // Vector3.Angle is unsigned (0 to 180). Because GUI y grows downward, a line going up
            // the screen gets a negative angle. From (0,10) to (10,0) that gives -45.
            float angle = Vector3.Angle(pointB - pointA, Vector2.right);
            if (pointA.y > pointB.y) { angle = -angle; }
            // Scaling x by the length and y by the width turns the 1x1 rect drawn at pointA into a
            // bar length by width, which the rotation then turns.
            GUIUtility.ScaleAroundPivot(new Vector2((pointB - pointA).magnitude, width), new Vector2(pointA.x, pointA.y + 0.5f));
            GUIUtility.RotateAroundPivot(angle, pointA);
            GUI.DrawTexture(new Rect(pointA.x, pointA.y, 1, 1), lineTex);
            GUI.matrix = matrix;
            GUI.color = savedColor;
        }




    }
}
