/*
 * Creates a spline GameObject whose SplineManipulator starts with one point at the origin, then
 * adds further points through the BezierPoint components of existing points.
 */
using UnityEngine;

public class SplineGenerator : MonoBehaviour
{

	public Material pointsMaterial;

	private SplineManipulator currentSpline;

	public GameObject GenerateSpline (Transform parent = null)
	{	
		var splineGo = new GameObject ("spline");
		splineGo.transform.parent = parent;
		currentSpline = splineGo.AddComponent<SplineManipulator> ();
		currentSpline.PointsMaterial = pointsMaterial;

		return currentSpline.AddPoint (Vector3.zero);
	}

	public GameObject AddPointLast ()
	{	
		// Takes the last child of the spline made by GenerateSpline, so GenerateSpline must have
		// run first.
		GameObject go = currentSpline.transform.GetChild (currentSpline.transform.childCount - 1).gameObject;
		GameObject newPoint = go.GetComponent<BezierPoint> ().AddPointNext ();
	
		return newPoint;
	}
	public GameObject AddPointNext (GameObject go)
	{
		// Returns null when go has no BezierPoint.
		if (go.GetComponent<BezierPoint> () != null)
			return go.GetComponent<BezierPoint> ().AddPointNext ();

		return null;
	}

	public GameObject AddPointPrev (GameObject go)
	{
		if (go.GetComponent<BezierPoint> () != null)
			return go.GetComponent<BezierPoint> ().AddPointPrev ();

		return null;
	}
}
