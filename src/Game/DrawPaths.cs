/*
 * Draws a path of grid slots as UI rectangles under the one registered instance, which Start
 * stores in s_current so the static DrawThePath can reach it. Each call first destroys every
 * existing child, then places one "line_rect" prefab per slot and stretches each one toward the
 * next slot along a straight axis.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Game {
  public class DrawPaths : MonoBehaviour {

    public Canvas canvas;
    public static DrawPaths s_current;

    public DrawPaths() {
    }

	  void Start () {
      s_current = this;
	  }

    /// <summary>
    /// Start must have run first, because s_current is read here without a check.
    /// </summary>
    public static void DrawThePath(List<Vector2> path) {

      int childs = s_current.transform.childCount;

      // Clears the previous drawing; Unity carries out the removal at the end of the frame.
      for (int q = childs - 1; q >= 0; q--) {
        Object.Destroy(s_current.transform.GetChild(q).gameObject);
      }


      for (int k = 0; k < path.Count; k++) {
        Vector2 p = DynamicGrid.GetPositionSlot(path[k]);
        GameObject ar = Instantiate(Resources.Load("line_rect", typeof(GameObject))) as GameObject;
        ar.transform.SetParent(s_current.transform);
        ar.transform.localScale = Vector3.one;
        ar.transform.position = p;

        // The last slot has no next slot, so it keeps the prefab's default size.
        if (k != path.Count - 1) {
          Vector2 pn = DynamicGrid.GetPositionSlot(path[k + 1]);
          RectTransform rt = ar.transform.GetComponent<RectTransform>();
          Vector2 size = rt.sizeDelta;
          float mod = 6;

          if (p.x == pn.x) {   // verticale
            // The screen distance is divided by the canvas scaleFactor to get canvas units; for
            // example, slots 120 apart with scaleFactor 2 give a height of 60.
            size = new Vector2(mod, Mathf.Abs(p.y - pn.y) / s_current.canvas.scaleFactor);
            // When the next slot is lower, the rectangle is placed there instead, so it always
            // starts from the smaller coordinate whichever way the path runs.
            if (pn.y < p.y)
              ar.transform.position = pn;
          }
          else if (pn.y == p.y) { // orizzontale
            size = new Vector2(Mathf.Abs(pn.x - p.x) / s_current.canvas.scaleFactor, mod);
            if (pn.x < p.x)
              ar.transform.position = pn;
          }
          else { 
            // Diagonal steps keep the prefab's original size.
            Debug.Log("DIAGONALE");
          }

          rt.sizeDelta = size;
        }
      }
    }

	  void Update () {
	  }
  }
}
