/*
 * Extension methods on Transform measure distances, pick the nearest collider, and blend or copy
 * poses. They also build matrices, set layers through a whole hierarchy and map bounds between
 * local and world space. Each method reads or writes only the transforms it is given, and they
 * share no state.
 */
using UnityEngine;

namespace TORDAZA {

	public static class TransformExtensions {
		public static float Distance(this Transform a, Transform b) {
			return Vector3.Distance(a.position, b.position);
		}

		public static Collider FindNearest(this Transform t, Collider[] c) {
			if (c == null || c.Length == 0)
				return null;
			
			int cx = c.Length;
			Collider nearest = null;
			float dist = float.MaxValue;

			for (int i = 0; i < cx; i++) {
				// Squared distances sort the same way as real distances, so the square root is
				// skipped. Because the test is strict, the earlier collider wins when two are
				// equally near.
				float nt = (t.position - c [i].transform.position).sqrMagnitude;

				if (nt < dist) {
					dist = nt;
					nearest = c [i];
				}
			}

			return nearest;
		}

		public static void Lerp (this Transform t, Transform a, Transform b, float w) {
			// Vector3.Lerp and Quaternion.Lerp clamp w to 0..1, so w=0 copies a's pose and w=1
			// copies b's; scale is left as it was.
			t.position = Vector3.Lerp (a.position, b.position, w);
			t.rotation = Quaternion.Lerp (a.rotation, b.rotation, w);
		}

		public static void SetLocalCenterPosition(this Transform t, Vector3 p) {
			Bounds b = t.gameObject.GetMeshBounds ();
			// Subtracting the bounds center shifts the transform so that this center, rather than
			// the pivot, ends up at p.
			t.localPosition = p - b.center;
		}

		public static Matrix4x4 GetRelativeTransform (this Transform transform, Transform referenceTransform) {
			// Applying the inverse of the reference's local-to-world matrix after this transform's
			// matrix maps points from this transform's local space into the reference's local
			// space.
			return referenceTransform.localToWorldMatrix.inverse * transform.localToWorldMatrix;
		}

		public static Matrix4x4 GetWorldMatrix(this Transform transform) {
			// lossyScale only approximates scale under rotated, non-uniformly scaled parents, so
			// the result can differ from localToWorldMatrix there.
			return Matrix4x4.TRS (transform.position, transform.rotation, transform.lossyScale);
		}

		public static void Identity(this Transform t) {
			// Only local values are reset, so the world pose still follows the parent.
			t.localScale = Vector3.one;
			t.localPosition = Vector3.zero;
			t.localEulerAngles = Vector3.zero;
		}

		public static void SetLayer(this Transform trans, int layer) {
			trans.gameObject.layer = layer;

			foreach (Transform child in trans) {
				// The recursion reaches every descendant, not just direct children.
				SetLayer (child, layer);
			}
		}

		public static void SetLayer(this Transform trans, string layer_name ) {
			// The name is looked up once, and the children go through the int overload.
			int layer = LayerMask.NameToLayer (layer_name);

			trans.gameObject.layer = layer;

			foreach (Transform child in trans) {
				SetLayer (child, layer);
			}
		}

		public static Bounds TransformBounds (this Transform self, Bounds bounds) {
			var center = self.TransformPoint (bounds.center);

			var corners = bounds.GetCorners (true);
			// The box starts at zero size on the mapped center and grows to hold every mapped
			// corner. The result is an axis-aligned box around the rotated original, which can be
			// larger than the source box.
			var nb = new Bounds(center, Vector3.zero);

			foreach (var c in corners) {
				nb.Encapsulate (self.TransformPoint (c));
			}

			return nb;
		}

		public static Bounds InverseTransformBounds (this Transform self, Bounds bounds) {
			var center = self.InverseTransformPoint (bounds.center);

			var corners = bounds.GetCorners (true);
			var nb = new Bounds(center, Vector3.zero);

			foreach (var c in corners) {
				// The same corner-by-corner growth as TransformBounds, but mapping from world
				// space into this transform's local space.
				nb.Encapsulate (self.InverseTransformPoint (c));
			}

			return nb;
		}

		public static Vector3 localForward(this Transform t) {
			// MultiplyVector ignores translation and brings the world forward axis back into this
			// transform's own space, where scale can change its length.
			return t.worldToLocalMatrix.MultiplyVector (t.forward);
		}

		public static Vector3 localUp(this Transform t) {
			return t.worldToLocalMatrix.MultiplyVector (t.up);
		}

		public static void CopyFrom(this Transform t, Transform from) {
			t.position = from.position;
			t.rotation = from.rotation;
			// Position and rotation are copied in world space but scale comes from localScale, so
			// world scale matches only when both parents scale alike.
			t.localScale = from.localScale;
		}

		public static void CopyFrom(this Transform t, Matrix4x4 from) {
			t.position = from.GetTranslation ();
			t.rotation = from.GetRotation ();
			t.localScale = from.GetSignedXYZScale ();
		}
	}
}
