// Stand-in for Unity's ScriptableObject.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var o = (T)Activator.CreateInstance(typeof(T), true);
            Host.Call(o, "Awake", null, false);
            Host.Call(o, "OnEnable", null, false);
            return o;
        }
    }
}
