/*
 * Stores a cubic Bezier path as parallel lists of world positions and normals, with four control
 * points per segment, so the segment count is the point count divided by four. Interpolation maps
 * a global t in [0,1] to a segment and a local ratio, then evaluates the Bernstein form. Tangents,
 * length estimates and forward stepping build on the same mapping. Add, Insert and Remove change
 * both lists together, while one Set overload and Translate change positions alone. Append and
 * PreAppend splice another spline on, reshaping the joint and also writing into the other spline.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class BezierSpline
{
	const int DEFAULT_CAPACITY = 32;

	[SerializeField]
	List<Vector3>
		worldPositions = new List<Vector3> (DEFAULT_CAPACITY);
	[SerializeField]
	List<Vector3>
		worldNormals = new List<Vector3> (DEFAULT_CAPACITY);



	/// <summary>
	/// Calcola la posizione del punto utilizzando la tecnica di Bezier.
	/// </summary>
	/// <param name="points">Punti.</param>
	Vector3 InterpolateBezier3 (List<Vector3> points, float t)
	{
		if (points == null || points.Count == 0)
		{
			throw new System.Exception ();
		}

		// t is clamped to [0,1], and t == 1 returns the last point, because sIdx would otherwise
		// equal the segment count and index past the end.
		t = Mathf.Max (Mathf.Min (t, 1.0f), 0.0f);
		if (t == 1.0f)
		{
			return points [points.Count - 1];
		}

		// Example: 12 points give 3 segments; t = 0.5 gives 1.5, so sIdx is 1, points 4 to 7 are
		// used, and the local ratio is 0.5.
		int segments = points.Count / 4;
		int sIdx = (int)(t * segments);
		int i = sIdx * 4;

		Vector3 A = points [i];
		Vector3 B = points [i + 1];
		Vector3 C = points [i + 2];
		Vector3 D = points [i + 3];

		float ratio = t * segments - sIdx;
		return InterpolateSegmentBezier3 (A, B, C, D, ratio);
	}

	public static Vector3 InterpolateSegmentBezier3 (Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float s)
	{
		float f = 1.0f - s;
		float ftsq = f * f;
		float ftcb = ftsq * f;
		float ssq = s * s;
		float scb = ssq * s;

		// Cubic Bernstein form (1-s)^3 p0 + 3s(1-s)^2 p1 + 3s^2(1-s) p2 + s^3 p3; s = 0 gives p0
		// and s = 1 gives p3.
		return ftcb * p0 + 3.0f * s * ftsq * p1 + 3.0f * ssq * f * p2 + scb * p3;
	}

	/// <summary>
	/// Uses the same segment mapping as InterpolateBezier3, for Vector4 points, with the Bernstein
	/// weights written out inline.
	/// </summary>
	Vector4 InterpolateBezier4 (List<Vector4> points, float t)
	{
		if (points == null || points.Count == 0)
		{
			throw new System.Exception ();
		}

		t = Mathf.Max (Mathf.Min (t, 1.0f), 0.0f);
		if (t == 1.0f)
		{
			return points [points.Count - 1];
		}

		int segments = points.Count / 4;
		int sIdx = (int)(t * segments);
		int i = sIdx * 4;

		Vector4 A = points [i];
		Vector4 B = points [i + 1];
		Vector4 C = points [i + 2];
		Vector4 D = points [i + 3];

		float ratio = t * segments - sIdx;
		float ratioRev = 1.0f - ratio;
		float ratioRevSq = ratioRev * ratioRev;
		float ratioRevCb = ratioRevSq * ratioRev;
		float ratioSq = ratio * ratio;
		float ratioCb = ratioSq * ratio;

		return ratioRevCb * A + 3.0f * ratio * ratioRevSq * B + 3.0f * ratioSq * ratioRev * C + ratioCb * D;
	}

	/// <summary>
	/// Applicare a una transform.position per ottenere la posizione assoluta.
	/// </summary>
	public void Interpolate (float t, ref Vector3 pos, ref Vector3 norm)
	{
		// Normals go through the same t mapping, so the normal is a Bezier blend of that segment's
		// four normal entries.
		pos = InterpolateBezier3 (worldPositions, t);
		norm = InterpolateBezier3 (worldNormals, t);
	}

	public Vector3 InterpolatePositions (float t)
	{
		return InterpolateBezier3 (worldPositions, t);
	}

	public Vector3 InterpolateNormals (float t)
	{
		return InterpolateBezier3 (worldNormals, t);
	}
		
	/// <summary>
	/// Evaluates one segment directly by index and local t, without clamping; segment k uses points
	/// 4k to 4k+3.
	/// </summary>
	public Vector3 InterpolateSegmentPositions (int segment, float t)
	{
		int i = segment * 4;
		Vector3 A = GetPosition (i);
		Vector3 B = GetPosition (i + 1);
		Vector3 C = GetPosition (i + 2);
		Vector3 D = GetPosition (i + 3);

		return InterpolateSegmentBezier3 (A, B, C, D, t);
	}


	/// <summary>
	/// Applicare ad una transform.rotation per ottenere la rotazione assoluta.
	/// Da usarsi SOLO per orientare la transform.forward.
	/// </summary>
	public Vector3 InterpolateTangent (float t)
	{
		if (worldPositions == null || worldPositions.Count == 0)
		{
			throw new System.Exception ();
		}

		t = Mathf.Max (Mathf.Min (t, 1.0f), 0.0f);
		if (t == 1.0f)
		{
			// At t == 1 the tangent is taken at 0.99, which is still inside the last segment,
			// because sIdx would otherwise run past the last group.
			return InterpolateTangent (0.99f);
		}

		// segments
		int segments = worldPositions.Count / 4;
		int sIdx = (int)(t * segments);
		int i = sIdx * 4;

		Vector3 a = worldPositions [i];
		Vector3 b = worldPositions [i + 1];
		Vector3 c = worldPositions [i + 2];
		Vector3 d = worldPositions [i + 3];

		float r = t * segments - sIdx;
		float rRev = 1.0f - r;
		float rRevSq = rRev * rRev;

		float rSq = r * r;

		// Derivative of the cubic with respect to the local ratio r, not the global t; multiplying
		// its length by the segment count gives the rate per unit of t.
		return -3.0f * rRevSq * a + 3.0f * rRevSq * b - 6.0f * r * rRev * b - 3 * rSq * c + 6.0f * r * rRev * c +
		3 * rSq * d;
	}

	public int Count ()
	{
		return worldPositions.Count;
	}

	public int NumSegments ()
	{
		return Count () / 4;
	}

	public void Add (Vector3 p, Vector3 n)
	{
		worldPositions.Add (p);
		worldNormals.Add (n);
	}

	public void Insert (int index, Vector3 p, Vector3 n)
	{
		worldPositions.Insert (index, p);
		worldNormals.Insert (index, n);
	}

	public void Insert (int index, Vector3 p)
	{
		// Points added without a normal get Vector3.up.
		Insert (index, p, Vector3.up);
	}

	public void Add (Vector3 p)
	{
		Add (p, Vector3.up);
	}

	public void Remove (int index)
	{
		worldPositions.RemoveAt (index);
		worldNormals.RemoveAt (index);
	}



	public Vector3 GetPosition (int index)
	{
		return worldPositions [index];
	}

	public Vector3 GetNormal (int index)
	{
		return worldNormals [index];
	}

	public void Set (int index, Vector3 p, Vector3 n)
	{
		worldPositions [index] = p;
		worldNormals [index] = n;
	}

	/// <summary>
	/// Updates the position only; the normal at that index keeps its old value.
	/// </summary>
	public void Set (int index, Vector3 p)
	{
		worldPositions [index] = p;
	}

	public void SetNormal (int id, Vector3 normal)
	{
		worldNormals [id] = normal;
	}

	public Vector3 FirstPosition (int offset = 0)
	{
		return worldPositions [offset];
	}

	/// <summary>
	/// offset counts back from the end: 0 is the last point and 3 is the first point of the last
	/// segment.
	/// </summary>
	public Vector3 LastPosition (int offset = 0)
	{
		return worldPositions [Count () - 1 - offset];
	}


	/// <summary>
	/// Approximates arc length by summing straight distances between samples taken every step in t;
	/// the default 0.001 takes about a thousand samples, and a smaller step follows the curve more
	/// closely at more cost.
	/// </summary>
	public float Length (float step = 0.001f)
	{
		float len = 0;
		Vector3 first = InterpolateBezier3 (worldPositions, 0.0f);
		Vector3 last = first;

		for (float i = step; i <= 1.0f; i += step)
		{
			last = InterpolateBezier3 (worldPositions, i);
			len += Vector3.Distance (last, first);
			first = last;
		}

		return len;
	}


	/// <summary>
	/// Only positions are shifted; normals are not changed.
	/// </summary>
	public void Translate (Vector3 delta)
	{
		for (int i = 0; i < Count (); i++)
		{
			worldPositions [i] += delta;
		}
	}

	/// <summary>
	/// Walks forward from t = from by about distance world units. Each of numIteration steps
	/// advances t by distance / numIteration divided by the tangent length times the segment count,
	/// which is the rate of position per unit of t. Example: distance 3 over 15 iterations moves
	/// about 0.2 units per step. The loop stops early once t passes 1, so the result may exceed 1.
	/// </summary>
	public float GetPointForwardFrom (float from, float distance, int numIteration = 15)
	{
		float result = from;

		float iterStep = 1.0f / numIteration;
		for (int i = 0; i < numIteration; i++)
		{
			Vector3 fw = InterpolateTangent (result);
			float fwScale = fw.magnitude;
			fwScale *= NumSegments ();

			result += distance * iterStep / fwScale;

			if (result > 1.0f)
			{
				break;
			}
		}

		return result;
	}

	public void Reset ()
	{
		worldPositions.Clear ();
		worldNormals.Clear ();
	}

	/// <summary>
	/// Moves point 0 and places its handles 1/3 and 2/3 of a unit along the unit direction toward
	/// point 3, so handle spacing does not scale with segment length; needs at least four points.
	/// </summary>
	public void RecalculateFirstSegment (Vector3 firstPoint)
	{
		worldPositions [0] = firstPoint;


		Vector3 dir = (worldPositions [3] - firstPoint).normalized;
		worldPositions [1] = firstPoint + dir / 3.0f;
		worldPositions [2] = firstPoint + dir * 2 / 3.0f;
	}

	/// <summary>
	/// Same as RecalculateFirstSegment for the last point, with its two handles stepped back toward
	/// the first point of the last segment.
	/// </summary>
	public void RecalculateLastSegment (Vector3 lastPoint)
	{
		int lastIndex = Count () - 1;
		worldPositions [lastIndex] = lastPoint;

		Vector3 dir = (worldPositions [lastIndex - 3] - lastPoint).normalized;
		worldPositions [lastIndex - 2] = lastPoint + dir * 2 / 3.0f;
		worldPositions [lastIndex - 1] = lastPoint + dir / 3.0f;

	}

	/// <summary>
	/// Joins path onto the end: the joint becomes a shared point with handles n*K on either side
	/// along one line, then every point of path is added, in reverse when reversed is true. The
	/// joint therefore appears at the end of this spline and again at the start of the copied
	/// group, which keeps the groups of four intact. path itself is also modified.
	/// </summary>
	public void Append (BezierSpline path, float K, bool reversed = false)
	{
		int i = reversed == false ? 3 : path.Count () - 4;
		Vector3 n = LastPosition (3) - path.GetPosition (i);
		// n runs from path's segment-start point (index 3, or Count - 4 when reversed) to this
		// spline's last-segment start; newPosition is the midpoint of those two minus the current
		// last point.
		Vector3 newPosition = LastPosition (3) - n * 0.5f;
		newPosition -= LastPosition (0);
		float scale = n.magnitude;
		n /= scale;

		//modifico il primo dell'oldSpline
		i = reversed == false ? 1 : path.Count () - 2;
		int j = reversed == false ? 0 : path.Count () - 1;

		// The last point moves halfway toward that midpoint. Example: last-segment start (0,0,0),
		// path point (4,0,0) and last point (2,2,0) give midpoint (2,0,0), newPosition (0,-2,0)
		// and a new last point of (2,1,0).
		Set (Count () - 1, LastPosition (0) + newPosition * 0.5f);
		path.Set (j, LastPosition (0));
		path.Set (i, LastPosition (0) - n * K);
		Set (Count () - 2, LastPosition (0) + n * K);

		if (reversed == false)
		{
			int pathCount = path.Count ();
			for (int k = 0; k < pathCount; k++)
			{
				Add (path.GetPosition (k), path.GetNormal (k));
			}
		} else
		{
			int pathCount = path.Count ();
			for (int k = pathCount - 1; k >= 0; k--)
			{
				Add (path.GetPosition (k), path.GetNormal (k));
			}
		}
	}

	/// <summary>
	/// Mirror of Append at the front. Point 0 moves halfway toward the midpoint of point 3 and
	/// path's point 3, and handles are set on either side. Each of path's points is inserted at
	/// index 0 in forward order, so path ends up reversed ahead of this spline, with its point 0
	/// next to the joint.
	/// </summary>
	public void PreAppend (BezierSpline path, float K)
	{
		Vector3 n = GetPosition (3) - path.GetPosition (3);
		Vector3 newPosition = GetPosition (3) - n * 0.5f;
		newPosition -= FirstPosition (0);
		float scale = n.magnitude;
		n /= scale;

		//modifico il primo dell'oldSpline
		Set (0, FirstPosition (0) + newPosition * 0.5f);
		path.Set (0, FirstPosition (0));
		Set (1, FirstPosition (0) + n * K);
		path.Set (1, FirstPosition (0) - n * K);

		int pathCount = path.Count ();
		for (int k = 0; k < pathCount; k++)
		{
			Insert (0, path.GetPosition (k), path.GetNormal (k));
		}
	}
}
