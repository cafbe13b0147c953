using System.Collections.Generic;
using UnityEngine;

namespace TORDAZA{
public static class Vectors {
  /// <summary>
  /// Returns a Bounds whose center is the midpoint of the 2D extremes and whose size is their span,
  /// with z left at zero; a single point gives a zero-size box at that point.
  /// </summary>
  public static Bounds GetPointCloudAABB(List<Vector2> pointCloud)
        {
            if (pointCloud.Count == 0)
            {
                // An empty list yields the invalid-bounds sentinel rather than a zero box at the
                // origin, so callers can tell "no points" from "one point at zero".
                return BoundsExtensions.GetInvalidBoundsInstance();
            }

            var min = pointCloud[0];
            var max = pointCloud[0];

            // Starts at 1 because min and max are already seeded from the first point.
            for (var i = 1; i < pointCloud.Count; i++)
            {
                var point = pointCloud[i];

                min = Vector2.Min(point, min);
                max = Vector2.Max(point, max);
            }
            
            // Example: points (0,0) and (4,2) give center (2,1) and size (4,2).
            return new Bounds((min + max) * 0.5f, max - min);
        }    

  
    public static float Dot( this Vector3 a, Vector3 b ) {
      return Vector3.Dot( a, b );
    }

    /// <summary>
    /// Vector3 is a value type, so v is taken by reference and the caller's vector is clamped.
    /// </summary>
    public static void Clamp( ref this Vector3 v, float min, float max ) {
        v.x = Mathf.Clamp( v.x, min, max );
        v.y = Mathf.Clamp( v.y, min, max );
        v.z = Mathf.Clamp( v.z, min, max );
    }
    public static void Clamp( ref this Vector3 v, Vector3 min, Vector3 max ) {
        v.x = Mathf.Clamp( v.x, min.x, max.x );
        v.y = Mathf.Clamp( v.y, min.y, max.y );
        v.z = Mathf.Clamp( v.z, min.z, max.z );
    }

    /// <summary>
    /// Expects exactly three points; the point counts as inside when, for each edge, it is not on
    /// the outer side of that edge's in-plane perpendicular, so points on an edge count as inside.
    /// </summary>
    public static bool IsInsideTriangle( this Vector3 point, Vector3[] trianglePoints ) {
        Vector3 ap = trianglePoints[1] - trianglePoints[0];
        Vector3 bp = trianglePoints[2] - trianglePoints[0];
        // The triangle normal; crossing each edge with it gives a vector in the triangle's plane
        // pointing away from the interior for this winding.
        Vector3 cross = Vector3.Cross(ap, bp);

        for (int i = 0; i < 3; i++) {
            // The modulo wraps the last edge back to the first point, giving edges 0-1, 1-2 and
            // 2-0.
            Vector3 edge = (trianglePoints[(i + 1) % 3] - trianglePoints[i]);
            Vector3 cp = Vector3.Cross(edge, cross);
            Vector3 pv = point - trianglePoints[i];
            float dot = Vector3.Dot(cp, pv);

            // A positive dot means the point lies beyond this edge, so one failing edge settles
            // the answer.
            if (dot > 0) {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// A zero component divides to positive or negative infinity, not an exception, since these are
    /// floats.
    /// </summary>
    public static Vector3 GetInverse(this Vector3 vector) {
        return new Vector3(1 / vector.x, 1 / vector.y, 1 / vector.z);
    }

    public static Vector3 GetVectorWithAbsComponents(this Vector3 vector) {
        return new Vector3(Mathf.Abs(vector.x), Mathf.Abs(vector.y), Mathf.Abs(vector.z));
    }

    public static float GetAbsDot(this Vector3 v1, Vector3 v2) {
        return Mathf.Abs(Vector3.Dot(v1, v2));
    }

    /// <summary>
    /// Throws on an empty list because points[0] is read before the loop; the loop also revisits
    /// index 0, which leaves the result unchanged.
    /// </summary>
    public static void GetMinMaxPoints(List<Vector3> points, out Vector3 min, out Vector3 max) {
        min = points[0];
        max = points[0];

        for (int i = 0; i < points.Count; i++) {
            min = Vector3.Min(min, points[i]);
            max = Vector3.Max(max, points[i]);
        }
    }

    public static List<Vector3> GetTransformedPoints(List<Vector3> pointsToTransform, Matrix4x4 transformMatrix) {
            if (pointsToTransform.Count == 0) {
                return new List<Vector3>();
            }

            var transformedPoints = new List<Vector3>(pointsToTransform.Count);

            foreach (var point in pointsToTransform) {
                transformedPoints.Add(transformMatrix.MultiplyPoint(point));
            }

            return transformedPoints;
        }

    public static List<Vector3> ApplyOffsetToPoints(List<Vector3> pointsToOffset, Vector3 offsetVector) {
            if (pointsToOffset.Count == 0) {
                return new List<Vector3>();
            }

            var offsetPoints = new List<Vector3>(pointsToOffset.Count);

            foreach (var point in pointsToOffset) {
                offsetPoints.Add(point + offsetVector);
            }

            return offsetPoints;
        }

    public static Vector3 GetAveragePoint(List<Vector3> pointsToAverage) {
            var averagedPoint = Vector3.zero;

            foreach (var point in pointsToAverage) {
                averagedPoint += point;
            }

            // An empty list returns zero rather than dividing by a count of zero.
            return pointsToAverage.Count > 0 ? averagedPoint * (1.0f / pointsToAverage.Count) : Vector3.zero;
        }

    /// <summary>
    /// Returns Vector3.zero for an empty list; on equal distances the earlier point wins because
    /// the test is strict.
    /// </summary>
    public static Vector3 GetPointClosestToPoint( List<Vector3> points, Vector3 point ) {
            float minDistance = float.MaxValue;
            Vector3 result = Vector3.zero;
            foreach (var aPoint in points) {
                var dist = (aPoint - point).magnitude;
                if (dist < minDistance) {
                    minDistance = dist;
                    result = aPoint;
                }
            }
            return result;
        }

    /// <summary>
        /// Lerp between one vector and another based on weight.
        /// </summary>
        /// <param name="fromVector">The first vector.</param>
        /// <param name="toVector">The second vector.</param>
        /// <param name="weight">The weight, 0 to 1.</param>
        /// <returns>Lerped vector.</returns>
        public static Vector3 Lerp(Vector3 fromVector, Vector3 toVector, float weight) {
            // Weights outside 0..1 snap to the nearest endpoint instead of extrapolating.
            if (weight <= 0) {
                return fromVector;
            } else if (weight >= 1) {
                return toVector;
            }
            return Vector3.Lerp(fromVector, toVector, weight);
        }
        
        /// <summary>
        /// Spherically interpolate between one vector and another based on weight.
        /// </summary>
        /// <param name="fromVector">The first vector.</param>
        /// <param name="toVector">The second vector.</param>
        /// <param name="weight">The weight, 0 to 1.</param>
        /// <returns>Spherically nterpolated vector.</returns>
        public static Vector3 Slerp(Vector3 fromVector, Vector3 toVector, float weight) {
            if (weight <= 0) {
                return fromVector;
            } else if (weight >= 1) {
                return toVector;
            }
            return Vector3.Slerp(fromVector, toVector, weight);
        }

        /// <summary>
        /// Returns the vertical component of the vector using the vertical direction as the normal.
        /// Multiples by the specified weight.
        /// </summary>
        /// <param name="v">Vector to extract vertical component from.</param>
        /// <param name="verticalAxis">The direction used for extracting the vertical component.</param>
        /// <param name="weight">The weight to multiply by.</param>
        /// <returns>Vertical component.</returns>
        public static Vector3 ExtractVertical(Vector3 v, Vector3 verticalAxis, float weight)
        {
            // A zero weight skips the projection altogether.
            if (weight == 0) {
                return Vector3.zero;
            }
            return Vector3.Project(v, verticalAxis) * weight;
        }

        /// <summary>
        /// Returns the horizontal component of the vector using the up direction as the vertical normal.
        /// Multiples by the specified weight.
        /// </summary>
        /// <param name="v">Vector to extract horizontal component from.</param>
        /// <param name="normal">The up normal.</param>
        /// <param name="weight">The weight to multiply by.</param>
        /// <returns>Horizontal component.</returns>
        public static Vector3 ExtractHorizontal(Vector3 v, Vector3 normal, float weight)
        {
            if (weight == 0) {
                return Vector3.zero;
            }
            // OrthoNormalize normalizes the normal and makes projectNormal the unit part of v
            // perpendicular to it, so the projection below keeps only the horizontal part.
            var projectNormal = v;
            Vector3.OrthoNormalize(ref normal, ref projectNormal);
            return Vector3.Project(v, projectNormal) * weight;
        }

        /// <summary>
        /// Clamps the direction to a cone around the normalDirection based on clampWeight.
        /// Tests the angle between the two vectors and then increments clampSmoothing which multiplies the angle using a sin
        /// function.
        /// </summary>
        /// <param name="direction">The direction to clamp.</param>
        /// <param name="normalDirection">The normal direction.</param>
        /// <param name="clampWeight">The weight of the cone where a weight of 1 will always return a vector in the clamped direction
        /// and a direction of zero will return the direction vector.</param>
        /// <param name="clampSmoothing">The amount of smoothing to apply to the clamp.</param>
        /// <param name="changed">Did the vector get clamped?</param>
        /// <returns>The clamped direction.</returns>
        public static Vector3 ClampDirection(Vector3 direction, Vector3 normalDirection, float clampWeight, int clampSmoothing, out bool changed)
        {
            changed = false;
            if (clampWeight <= 0) {
                return direction;
            } else if (clampWeight >= 1) {
                changed = true;
                return normalDirection;
            }

            var angle = Vector3.Angle(normalDirection, direction);
            // Maps the angle onto 1 for the same direction down to 0 for opposite directions; for
            // example 90 degrees gives 0.5.
            var angleWeight = 1 - (angle / 180);
            // Directions already inside the cone pass through unchanged.
            if (angleWeight > clampWeight) {
                return direction;
            }
            changed = true;
            // The clampWeight > 0 checks always hold here because weights of 0 and below have
            // already returned.
            var weight = clampWeight > 0 ? Mathf.Clamp(1.0f - (clampWeight - angleWeight) / (1 - angleWeight), 0, 1): 1;
            var weightAngle = clampWeight > 0 ? Mathf.Clamp(angleWeight / clampWeight, 0, 1) : 1;
            // Each pass feeds the weight through sin(w * pi/2), which keeps it in 0..1 but pushes
            // it toward 1; for example 0.5 becomes about 0.707 after one pass.
            while (clampSmoothing > 0)
            {
                var radian = weightAngle * Mathf.PI * 0.5f;
                weightAngle = Mathf.Sin(radian);
                clampSmoothing--;
            }
            return Vector3.Slerp(normalDirection, direction, weightAngle * weight);
        }

        /// <summary>
        /// Clamps the direction to a cone around the normalDirection based on clampWeight.
        /// Tests the angle between the two vectors and then increments clampSmoothing which multiplies the angle using a sin
        /// function.
        /// </summary>
        /// <param name="direction">The direction to clamp.</param>
        /// <param name="normalDirection">The normal direction.</param>
        /// <param name="clampWeight">The weight of the cone where a weight of 1 will always return a vector in the clamped direction
        /// and a direction of zero will return the direction vector.</param>
        /// <param name="clampSmoothing">The amount of smoothing to apply to the clamp.</param>
        /// <param name="clampValue">Returns the 1-slerpWeight</param>
        /// <returns>The clamped direction.</returns>
        public static Vector3 ClampDirection(Vector3 direction, Vector3 normalDirection, float clampWeight, int clampSmoothing, out float clampValue)
        {
            // Starts at 1 so both early returns report full clamping; a direction inside the cone
            // resets it to 0.
            clampValue = 1;
            if (clampWeight <= 0) {
                return direction;
            } else if (clampWeight >= 1) {
                // Unlike the other overload, a weight of 1 or more leaves clampValue at 1 without
                // any separate changed flag.
                return normalDirection;
            }

            var angle = Vector3.Angle(normalDirection, direction);
            var angleWeight = 1 - (angle / 180);
            if (angleWeight > clampWeight) {
                clampValue = 0;
                return direction;
            }

            var weight = clampWeight > 0 ? Mathf.Clamp(1.0f - (clampWeight - angleWeight) / (1 - angleWeight), 0, 1): 1;
            var weightAngle = clampWeight > 0 ? Mathf.Clamp(angleWeight / clampWeight, 0, 1) : 1;
            while (clampSmoothing > 0)
            {
                var radian = weightAngle * Mathf.PI * 0.5f;
                weightAngle = Mathf.Sin(radian);
                clampSmoothing--;
            }
            var slerpWeight = weightAngle * weight;
            // For example, a slerp weight of 0.3 gives a clampValue of 0.7.
            clampValue = 1 - slerpWeight;
            return Vector3.Slerp(normalDirection, direction, slerpWeight);
        }

        /// <summary>
        /// Returns where the given line will collide with the specified plane. Any unit vector
        /// returned from the method will be in the direction of the line. If the vector is
        /// identical the line will not collide with the plane.
        /// </summary>
        /// <param name="origin">The origin of the line.</param>
        /// <param name="direction">The direction of the line.</param>
        /// <param name="planeNormal">The normal of the plane.</param>
        /// <param name="planePoint">The point on the plane.</param>
        /// <returns>The intersection point.</returns>
        public static Vector3 LineToPlane(Vector3 origin, Vector3 direction, Vector3 planeNormal, Vector3 planePoint)
        {
            float d = Vector3.Dot(planePoint - origin, planeNormal);
            float n = Vector3.Dot(direction, planeNormal);
            // A line parallel to the plane returns Vector3.zero, which cannot be told apart from a
            // real hit at the origin.
            if (n == 0) {
                return Vector3.zero;
            }
            // d / n is measured along the unnormalized direction, so it is applied to that same
            // direction.
            var distance = d / n;
            return origin + direction * distance;
        }

        /// <summary>
        /// Applies a quaternion rotation after converting the specified euler angle to radians.
        /// </summary>
        /// <param name="v">Vector3 to apply rotation to</param>
        /// <param name="eulers">Euler rotation</param>
        public static Vector3 Rotate(this Vector3 v, Vector3 eulers) {
            return Quaternion.Euler(eulers) * v;
        }

        /// <summary>
        /// Calculate the mod of the vector with the specified mod value.
        /// </summary>
        /// <param name="v">Vector to get mod of .</param>
        /// <param name="mod">The mod value.</param>
        public static Vector3 Mod(this Vector3 v, Vector3 mod) {
            v.x = Maths.Modf(v.x, mod.x);
            v.y = Maths.Modf(v.y, mod.y);
            v.z = Maths.Modf(v.z, mod.z);
            return v;
        }

        /// <summary>
        /// Adds euler angles and applies a mod between 360 degrees to the vector.
        /// </summary>
        /// <param name="v">Vector to add euler angles to .</param>
        /// <param name="x">The pitch.</param>
        /// <param name="y">The roll.</param>
        /// <param name="z">The yaw.</param>
        public static Vector3 AddAngle(this Vector3 v, float x, float y, float z) {
            v.x += x;
            v.y += y;
            v.z += z;
            // Wraps each component through Maths.Modf with 360.
            return v.Mod(new Vector3(360, 360, 360));
        }

        #region random

        /// <summary>
        /// Treats x as the minimum and y as the maximum of the range.
        /// </summary>
        public static float Rand(this Vector2 v) {
            return Random.Range(v.x, v.y);
        }

        /// <returns>A random normalized direction.</returns>
        public static Vector3 Rand() {
            return Random.onUnitSphere;
        }
        /// <summary>
        /// With the defaults of 1 and 1 this gives a unit direction, as the overload above does.
        /// </summary>
        public static Vector3 Rand(float min = 1, float max = 1) {
            return Random.onUnitSphere * Random.Range(min, max);
        }

        #endregion random

    }
}
