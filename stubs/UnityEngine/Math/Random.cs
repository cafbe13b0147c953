// Stand-in for Unity: UnityEngine.Random, on System.Random.
using System;

namespace UnityEngine
{
    public static class Random
    {
        /// <summary>
        /// This stub gives no way to set or read the seed, unlike Unity's Random.InitState and
        /// Random.state.
        /// </summary>
        static System.Random s_Rng = new System.Random();

        // 0..1, both ends included
        public static float value { get { return s_Rng.Next(0, 0x1000001) / 16777216f; } }

        public static float Range(float min, float max) { return min + (max - min) * value; }

        // max excluded; max below min gives (max, min]
        public static int Range(int min, int max)
        {
            if (min < max) return s_Rng.Next(min, max);
            return min == max ? min : max + 1 + s_Rng.Next(0, min - max);
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f), t = Range(0f, 2f * Mathf.PI), r = Mathf.Sqrt(1f - z * z);
                return new Vector3(r * Mathf.Cos(t), r * Mathf.Sin(t), z);
            }
        }
    }
}
