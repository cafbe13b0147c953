// Stand-in for Unity's UnityEngine.Object: destroyed objects compare equal to null, deferred Destroy, Instantiate, FindObjectOfType.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace UnityEngine
{
    public class Object
    {
        string _name = "";
        internal bool _destroyed;

        public string name { get { return GetName(); } set { SetName(value); } }
        internal virtual string GetName() { return _name; }
        internal virtual void SetName(string value) { _name = value; }
        internal virtual bool IsAlive { get { return !_destroyed; } }
        internal Object ShallowCopy() { return (Object)MemberwiseClone(); }

        static bool IsNull(Object o) { return o is null || !o.IsAlive; }
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public override bool Equals(object other) { return base.Equals(other); }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return IsAlive ? name + " (" + GetType().FullName + ")" : "null"; }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t) { if (obj) Host.ScheduleDestroy(obj, t); }
        public static void DestroyObject(Object obj) { Destroy(obj, 0f); }
        public static void DestroyImmediate(Object obj) { if (obj) Host.DestroyNow(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (!go) return;
            if (go.transform._parent is object) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
            go._dontDestroy = true;
        }

        public static Object Instantiate(Object original) { return Cloner.Clone(original, null, false); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Clone(original, null, false); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Cloner.Clone(original, parent, true); }

        public static T FindObjectOfType<T>() where T : Object
        {
            // Only components are searched, so with GameObject as T this gives null, while Unity
            // returns a GameObject from the scene.
            foreach (GameObject g in Host.SceneObjects(true))
                foreach (Component c in g._components) if (c is T t) return t;
            return null;
        }
        /// <summary>
        /// With GameObject as T this gives an empty array, while Unity returns the scene's
        /// GameObjects.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var r = new List<T>();
            foreach (GameObject g in Host.SceneObjects(true))
                foreach (Component c in g._components) if (c is T t) r.Add(t);
            return r.ToArray();
        }
    }

    // Instantiate: copies the hierarchy; fields are copied as Unity's serializer would (all but [NonSerialized] state of engine types),
    // references to objects inside the original hierarchy are pointed at their clones.
    static class Cloner
    {
        static readonly Assembly Engine = typeof(Object).Assembly;
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Object Clone(Object original, Transform parent, bool withParent)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            // An object outside a hierarchy gets a memberwise copy, so its lists, arrays and class
            // fields stay shared with the original; Unity copies serialized fields into new
            // instances.
            if (src is null) { Object o = original.ShallowCopy(); o._destroyed = false; o.name = original.name + "(Clone)"; return o; }
            var map = new Dictionary<Object, Object>();
            var comps = new List<Component>();
            GameObject root;
            Host._suspend++;
            try
            {
                root = CloneObject(src, map, comps);
                foreach (Component c in comps) CopyFields(c, map[c], c.GetType(), map, 0);
                root.name = src.name + "(Clone)";
                Transform st = src.transform, rt = root.transform;
                if (withParent && parent is object) rt.SetParent(parent, false);
                else { rt.position = st.position; rt.rotation = st.rotation; }
                rt.hasChanged = true;
            }
            finally { Host._suspend--; }
            Host.Refresh(root);
            return map[original];
        }

        static GameObject CloneObject(GameObject src, Dictionary<Object, Object> map, List<Component> comps)
        {
            var g = new GameObject(src.name) { _tag = src._tag, layer = src.layer, _activeSelf = src._activeSelf };
            if (src.transform is RectTransform) g.MakeRect();
            g.transform.CopyLocal(src.transform);
            map[src] = g;
            map[src.transform] = g.transform;
            for (int i = 1; i < src._components.Count; i++)
            {
                Component s = src._components[i];
                var d = (Component)Activator.CreateInstance(s.GetType(), true);
                d._go = g;
                g._components.Add(d);
                map[s] = d;
                comps.Add(s);
            }
            foreach (Transform child in src.transform._children.ToArray())
                CloneObject(child.gameObject, map, comps).transform.Attach(g.transform);
            return g;
        }

        static bool Base(Type t) { return t == null || t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour); }

        static void CopyFields(object s, object d, Type t, Dictionary<Object, Object> map, int depth)
        {
            for (; !Base(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Fields))
                    if (!f.IsLiteral && !f.IsNotSerialized && (t.Assembly == Engine || Serialized(f)))
                        f.SetValue(d, Copy(f.GetValue(s), map, depth));
        }

        static bool Serialized(FieldInfo f)
        {
            return !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && Serializable(f.FieldType, true);
        }

        static bool Serializable(Type t, bool container)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return container && t.GetArrayRank() == 1 && Serializable(t.GetElementType(), false);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return container && Serializable(t.GetGenericArguments()[0], false);
            return !t.IsAbstract && !typeof(Delegate).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly && (t.Assembly == Engine || t.IsSerializable);
        }

        static object Copy(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out Object c) ? c : o;
            Type t = v.GetType();
            if (t.IsValueType || v is string) return v;
            if (v is Delegate dl)
                return dl.Target is Object tg && map.TryGetValue(tg, out Object nt) && dl.GetInvocationList().Length == 1 ? Delegate.CreateDelegate(t, nt, dl.Method) : v;
            if (v is Array a)
            {
                var r = (Array)a.Clone();
                if (a.Rank == 1 && !t.GetElementType().IsValueType) for (int i = 0; i < a.Length; i++) r.SetValue(Copy(a.GetValue(i), map, depth), i);
                return r;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var r = (IList)Activator.CreateInstance(t);
                foreach (object e in (IList)v) r.Add(Copy(e, map, depth));
                return r;
            }
            // Past depth 8 a nested class value keeps the original's reference, while Unity's
            // serializer goes down 10 levels.
            if (depth < 8 && t.Assembly != typeof(object).Assembly && (t.Assembly == Engine || t.IsSerializable))
            {
                object d = t.GetConstructor(Fields & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(t, true) : FormatterServices.GetUninitializedObject(t);
                CopyFields(v, d, t, map, depth + 1);
                return d;
            }
            return v;
        }
    }
}
