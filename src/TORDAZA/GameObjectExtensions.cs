using UnityEngine;

namespace TORDAZA {

	public static class GameObjectExtensions {
		/// <summary>
		/// A new empty child, at the parent's origin.
		/// </summary>
		public static GameObject AddEmpty(this GameObject go, string name) {
			GameObject child = new GameObject(name);
			child.transform.SetParent(go.transform, false);
			return child;
		}

		public static Renderer GetRenderer(this GameObject go) {
			return go.GetComponent<Renderer>();
		}

		/// <summary>
		/// Every renderer of the object and its children shares mat.
		/// </summary>
		public static void SetMaterial(this GameObject go, Material mat) {
			foreach (Renderer r in go.GetComponentsInChildren<Renderer>(true)) {
				r.sharedMaterial = mat;
			}
		}

		/// <summary>
		/// Bounds of the meshes of the object and its children, in the object's local space.
		/// </summary>
		public static Bounds GetLocalBounds(this GameObject go) {
			Bounds b = BoundsExtensions.GetInvalidBoundsInstance();
			foreach (MeshFilter mf in go.GetComponentsInChildren<MeshFilter>(true)) {
				if (mf.sharedMesh != null) {
					b.Encapsulate(go.transform.InverseTransformBounds(mf.transform.TransformBounds(mf.sharedMesh.bounds)));
				}
			}
			return b;
		}

		/// <summary>
		/// Bounds of the object's own mesh, in mesh space; invalid when it has none.
		/// </summary>
		public static Bounds GetMeshBounds(this GameObject go) {
			MeshFilter mf = go.GetComponent<MeshFilter>();
			return mf != null && mf.sharedMesh != null ? mf.sharedMesh.bounds : BoundsExtensions.GetInvalidBoundsInstance();
		}

		/// <summary>
		/// The first child named name; recursive searches the grandchildren too, depth first.
		/// </summary>
		public static GameObject Find(this GameObject go, string name, bool recursive) {
			foreach (Transform child in go.transform) {
				if (child.name == name) return child.gameObject;
				if (recursive) {
					GameObject found = child.gameObject.Find(name, true);
					if (found != null) return found;
				}
			}
			return null;
		}
	}
}
