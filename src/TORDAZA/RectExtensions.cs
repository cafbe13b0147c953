/*
 * Extensions on Rect that snap a point to the nearest of the rectangle's four corners or its
 * center.
 */
using UnityEngine;

namespace TORDAZA
{
	public static class RectExtensions
	{
		public static Vector2 GetClosestPointToPoint (this Rect rectangle, Vector2 point)
		{
			Vector2[] points = GetCornerAndCenterPoints(rectangle);
			
			int closestIndex = 0;
			float closestDistance = float.MaxValue;
			
			for (int i = 0; i < points.Length; i++) {
				float distance = (points[i] - point).magnitude;
				
				// With the strict comparison, ties keep the earlier point, in the order corners,
				// then center.
				if (distance < closestDistance) {
					closestDistance = distance;
					closestIndex = i;
				}
			}
			
			return points[closestIndex];
		}

		public static Vector2[] GetCornerAndCenterPoints (this Rect rectangle)
		{
			return new Vector2[] {
				new Vector2(rectangle.xMin, rectangle.yMin),
				new Vector2(rectangle.xMax, rectangle.yMin),
				new Vector2(rectangle.xMax, rectangle.yMax),
				new Vector2(rectangle.xMin, rectangle.yMax),
				rectangle.center
			};
		}
	}
}
