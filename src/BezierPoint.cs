/*
 * Lets a spline control point add a neighbouring point after or before itself through the
 * SplineManipulator on its parent. Each method reads the manipulator's Path, creates a point with
 * AddPoint, sets its sibling order, position, right axis and index, then calls RecreatePath.
 */
using UnityEngine;

[ExecuteInEditMode]
public class BezierPoint : MonoBehaviour
{

	[HideInInspector]
	public int index = -1;

	public GameObject AddPointNext ()
	{
		var splineManipulator = transform.parent.GetComponent<SplineManipulator> ();
		BezierSpline path = splineManipulator.Path;
		GameObject newPoint = null;
		// Appends two units along this point's right axis when the spline is empty or index times
		// four equals its point count; otherwise the new point goes midway in t between this point
		// and the next.
		if (path.Count () == 0 || index * 4 == path.Count ())
		{
			newPoint = splineManipulator.AddPoint (gameObject.transform.position + gameObject.transform.right * 2);
			newPoint.transform.right = gameObject.transform.right;
			BezierPoint bp = newPoint.GetComponent<BezierPoint> ();
			bp.index = index + 1;

			splineManipulator.RecreatePath ();

		} else
		{
			// Example: with 4 segments and index 1, t runs from 0.25 to 0.5, so the new point is
			// placed at InterpolatePositions(0.375).
			float interval_0 = index / (float)path.NumSegments ();
			float interval_1 = (index + 1) / (float)path.NumSegments ();

			float average = (interval_0 + interval_1) / 2;

			newPoint = splineManipulator.AddPoint (Vector3.zero);
			// Adding at zero and then calling SetSiblingIndex(index + 1) puts the new child
			// directly after this one before its real position is set.
			newPoint.transform.SetSiblingIndex (index + 1);
			newPoint.transform.position = path.InterpolatePositions (average);
			newPoint.transform.right = gameObject.transform.right;

			BezierPoint bp = newPoint.GetComponent<BezierPoint> ();
			bp.index = index + 1;

			splineManipulator.RecreatePath ();
		}

		return newPoint;
	}

	public GameObject AddPointPrev ()
	{
		var splineManipulator = transform.parent.GetComponent<SplineManipulator> ();

		BezierSpline path = splineManipulator.Path;
		GameObject newPoint = null;

		// Prepends two units behind this point when the spline is empty or this is the first
		// point; otherwise the new point goes midway in t between this point and the previous one.
		if (path.Count () == 0 || index == 0)
		{
			newPoint = splineManipulator.AddPoint (Vector3.zero);
			newPoint.transform.SetSiblingIndex (0);
			newPoint.transform.position = gameObject.transform.position - gameObject.transform.right * 2;
			newPoint.transform.right = gameObject.transform.right;

			BezierPoint bp = newPoint.GetComponent<BezierPoint> ();
			bp.index = 0;

			splineManipulator.RecreatePath ();

		} else
		{

			float interval_0 = index / (float)path.NumSegments ();
			float interval_1 = (index - 1) / (float)path.NumSegments ();

			float average = (interval_0 + interval_1) / 2;

			newPoint = splineManipulator.AddPoint (Vector3.zero);
			newPoint.transform.SetSiblingIndex (index);
			newPoint.transform.position = path.InterpolatePositions (average);
			newPoint.transform.right = gameObject.transform.right;
			BezierPoint bp = newPoint.GetComponent<BezierPoint> ();
			bp.index = 0;

			splineManipulator.RecreatePath ();
		}

		return newPoint;
	}
}
