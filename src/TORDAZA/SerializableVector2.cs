using UnityEngine;

namespace TORDAZA {

	/// <summary>
	/// A Vector2 that BinaryFormatter can write; it converts to and from Vector2 implicitly.
	/// </summary>
	[System.Serializable]
	public struct SerializableVector2 {
		public float x, y;

		public static implicit operator Vector2(SerializableVector2 v) {
			return new Vector2(v.x, v.y);
		}

		public static implicit operator SerializableVector2(Vector2 v) {
			return new SerializableVector2 { x = v.x, y = v.y };
		}
	}
}
