using UnityEngine;

namespace TORDAZA {

	/// <summary>
	/// Reads a translation, rotation and scale matrix back into its parts.
	/// </summary>
	public static class MatrixExtensions {
		public static Vector3 GetTranslation(this Matrix4x4 m) {
			return m.GetColumn(3);
		}

		public static Quaternion GetRotation(this Matrix4x4 m) {
			return Quaternion.LookRotation(m.GetColumn(2), m.GetColumn(1));
		}

		/// <summary>
		/// A mirrored matrix gets its negative scale on x, since GetRotation reads y and z.
		/// </summary>
		public static Vector3 GetSignedXYZScale(this Matrix4x4 m) {
			Vector3 x = m.GetColumn(0), y = m.GetColumn(1), z = m.GetColumn(2);
			float sx = Vector3.Dot(Vector3.Cross(y, z), x) < 0 ? -x.magnitude : x.magnitude;
			return new Vector3(sx, y.magnitude, z.magnitude);
		}
	}
}
