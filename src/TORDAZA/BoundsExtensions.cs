using System.Collections.Generic;
using UnityEngine;

namespace TORDAZA {

	public static class BoundsExtensions {
		/// <summary>
		/// Bounds with min above max, centred at the origin: Encapsulate takes the first point or
		/// bounds it is given as they are.
		/// </summary>
		public static Bounds GetInvalidBoundsInstance() {
			return new Bounds(Vector3.zero, Vector3.one * -float.MaxValue);
		}

		/// <summary>
		/// The 8 corners; with all false, only min and max.
		/// </summary>
		public static IEnumerable<Vector3> GetCorners(this Bounds b, bool all) {
			Vector3 min = b.min, max = b.max;
			yield return min;
			yield return max;
			if (!all) yield break;
			yield return new Vector3(max.x, min.y, min.z);
			yield return new Vector3(min.x, max.y, min.z);
			yield return new Vector3(min.x, min.y, max.z);
			yield return new Vector3(max.x, max.y, min.z);
			yield return new Vector3(max.x, min.y, max.z);
			yield return new Vector3(min.x, max.y, max.z);
		}
	}
}
