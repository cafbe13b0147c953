/*
 * Thin wrappers that send messages to Unity's console as info or error.
 */
using UnityEngine;

namespace box
{
    static class Log
    {
        public static void Dbg(string msg)
        {
            Debug.Log(msg);
        }

        public static void Err(string msg)
        {
            Debug.LogError(msg);
        }
    }
}
