/*
 * Small helpers for colour blending, integer clamping, easing curves and sine waves mapped into
 * 0..1.
 */
using System;
using UnityEngine;

namespace box {
    public static class Math {
        public const float Tau = 6.28318548202514647f;

        public static Color lerp(Color c0, Color c1, float a) {
            Color lerped = new Color(
	            Mathf.Lerp(c0.r, c1.r, a),
	            Mathf.Lerp(c0.g, c1.g, a),
	            Mathf.Lerp(c0.b, c1.b, a),
	            Mathf.Lerp(c0.a, c1.a, a)
            );

            return lerped;
        }

        /// <summary>
        /// Converts a red-yellow-blue colour to RGB by trilinear blending of eight corner colours.
        /// The r channel blends along each edge, then b, then g, which is used as yellow, blends
        /// the two results. Input alpha is clamped but unused; every corner has alpha 1. Example:
        /// (0,0,0) gives white and (1,0,0) gives red.
        /// </summary>
        public static Color rgb_from_ryb(Color ryb) {
            Color white = new Color(1.0f, 1.0f, 1.0f);
            Color red = new Color(1.0f, 0.0f, 0.0f);
            Color yellow = new Color(1.0f, 1.0f, 0.0f);
            Color blue = new Color(0.163f, 0.373f, 0.6f);
            Color green = new Color(0.0f, 0.66f, 0.2f);
            Color orange = new Color(1.0f, 0.5f, 0.0f);
            Color violet = new Color(0.5f, 0.0f, 0.5f);
            Color black = new Color(0.2f, 0.094f, 0.0f);

            ryb.r = Mathf.Clamp01(ryb.r);
            ryb.g = Mathf.Clamp01(ryb.g);
            ryb.b = Mathf.Clamp01(ryb.b);
            ryb.a = Mathf.Clamp01(ryb.a);

            Color x0 = lerp(white, red, ryb.r);
            Color x1 = lerp(blue, violet, ryb.r);
            Color l1 = lerp(x0, x1, ryb.b);

            Color x2 = lerp(yellow, orange, ryb.r);
            Color x3 = lerp(green, black, ryb.r);
            Color l2 = lerp(x2, x3, ryb.b);

            Color l3 = lerp(l1, l2, ryb.g);

            return l3;
        }

        public static int MaxInt(int a, int b) {
            return a > b ? a : b;
        }

        public static int MinInt(int a, int b) {
            return a < b ? a : b;
        }

        /// <summary>
        /// The lower bound is applied first, so when min &gt; max the result is max.
        /// </summary>
        public static int ClampInt(int v, int min, int max) {
            return MinInt(MaxInt(v, min), max);
        }

        /// <summary>
        /// Both curves give 0 at or below edge0 and 1 at or above edge1; smootherstep's quintic
        /// also flattens its second derivative at both ends. Equal edges divide by zero.
        /// </summary>
        public static float smoothstep(float edge0, float edge1, float x) {
            // Scale, bias and saturate x to 0..1 range
            float xx = Mathf.Clamp((x - edge0) / (edge1 - edge0), 0f, 1f);
            // Evaluate polynomial
            return xx * xx * (3.0f - 2.0f * xx);
        }

        public static float smootherstep(float edge0, float edge1, float x) {
            // Scale, and clamp x to 0..1 range
            x = Mathf.Clamp((x - edge0) / (edge1 - edge0), 0.0f, 1.0f);
            // Evaluate polynomial
            return x * x * x * (x * (6.0f * x - 15.0f) + 10.0f);
        }

        /// <summary>
        /// Maps sine from -1..1 into 0..1, e.g. 0 rad gives 0.5; Cos01 gives 1 at 0 rad.
        /// </summary>
        public static float Sin01(float radiants) {
            float y = 0.5f + Mathf.Sin(radiants) * 0.5f;
            return y;
        }

        public static float Cos01(float radiants) {
            float y = 0.5f + Mathf.Cos(radiants) * 0.5f;
            return y;
        }
    }
}
