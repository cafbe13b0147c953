// Stand-in for Unity's GameObject: active state, tag, layer, components (AddComponent runs Awake/OnEnable), tag search.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true, _asset, _dontDestroy;
        internal string _tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            _components.Add(new Transform { _go = this });
            Host.Created(this);
        }

        public Transform transform { get { return (Transform)_components[0]; } }
        /// <summary>
        /// Any int is kept as the layer here, whereas Unity accepts only 0 to 31 and logs an error
        /// otherwise.
        /// </summary>
        public int layer { get; set; }
        public string tag { get { return _tag; } set { _tag = value; } }
        public bool activeSelf { get { return _activeSelf; } }
        public bool activeInHierarchy { get { Transform p = transform._parent; return _activeSelf && (p is null || p._go.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            _activeSelf = value;
            Host.Refresh(this);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType)) { if (componentType == typeof(RectTransform)) MakeRect(); return transform; }
            foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type t in r._types)
                    if (t == typeof(RectTransform)) MakeRect();
                    else if (t != null && !t.IsAbstract && GetComponent(t) == null) AddComponent(t);
            for (Type b = componentType; b != null; b = b.BaseType)
                if (b.Name == "Canvas" || b.Namespace != null && (b.Namespace == "UnityEngine.UI" || b.Namespace.StartsWith("UnityEngine.UI."))) { MakeRect(); break; }
            var c = (Component)Activator.CreateInstance(componentType, true);
            c._go = this;
            _components.Add(c);
            Host.RefreshComponent(c);
            return c;
        }

        // Replaces the Transform by a RectTransform keeping place, parent and children.
        internal void MakeRect()
        {
            Transform old = transform;
            if (old is RectTransform) return;
            var rt = new RectTransform { _go = this };
            rt._parent = old._parent;
            if (old._parent is object) old._parent._children[old._parent._children.IndexOf(old)] = rt;
            foreach (Transform c in old._children) { c._parent = rt; rt._children.Add(c); }
            _components[0] = rt;
            rt.CopyLocal(old);
            old._destroyed = true;
        }

        public T GetComponent<T>() { foreach (Component c in _components) if (c is T t) return t; return default(T); }
        public Component GetComponent(Type type) { foreach (Component c in _components) if (type.IsInstanceOfType(c)) return c; return null; }
        public T[] GetComponents<T>() { var r = new List<T>(); foreach (Component c in _components) if (c is T t) r.Add(t); return r.ToArray(); }
        public Component[] GetComponents(Type type) { return _components.FindAll(c => type.IsInstanceOfType(c)).ToArray(); }
        public T GetComponentInChildren<T>() { T[] r = GetComponentsInChildren<T>(); return r.Length > 0 ? r[0] : default(T); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { var r = new List<T>(); Collect(this, r, includeInactive); return r.ToArray(); }

        static void Collect<T>(GameObject g, List<T> r, bool all)
        {
            if (!all && !g.activeInHierarchy) return;
            foreach (Component c in g._components) if (c is T t) r.Add(t);
            foreach (Transform ch in g.transform._children) Collect(ch._go, r, all);
        }

        public static GameObject FindGameObjectWithTag(string tag) { GameObject[] r = FindGameObjectsWithTag(tag); return r.Length > 0 ? r[0] : null; }
        /// <summary>
        /// A tag that no object carries gives an empty array here, whereas Unity throws when the
        /// tag is not defined.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var r = new List<GameObject>();
            foreach (GameObject g in Host.SceneObjects(true)) if (g._tag == tag) r.Add(g);
            return r.ToArray();
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var g = new GameObject(type.ToString());
            // Unity's CreatePrimitive also adds a collider, but this one adds none.
            g.AddComponent<MeshFilter>();
            g.AddComponent<MeshRenderer>();
            return g;
        }
    }

    public enum PrimitiveType { Sphere = 0 }

    public struct LayerMask
    {
        static readonly string[] Names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        public static int NameToLayer(string layerName) { return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(Names, layerName); }
    }
}
