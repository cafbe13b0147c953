/*
 * Provides a generic helper that exchanges two variables' values by reference.
 */
using UnityEngine;

namespace box {
    public static class UtilityFunctions {
        public static void Swap<T>(ref T lhs, ref T rhs) {
            T temp = lhs;
            lhs = rhs;
            rhs = temp;
        }
    }
}
