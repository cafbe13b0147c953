// Stand-in for Unity's Transform and RectTransform: hierarchy, sibling order, local/world position, rotation, scale.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();
        internal Vector3 _lp;
        internal Quaternion _lr = Quaternion.identity;
        internal Vector3 _ls = Vector3.one;

        internal Transform() { hasChanged = true; }

        public bool hasChanged { get; set; }
        internal void Changed() { hasChanged = true; foreach (Transform c in _children) c.Changed(); }

        internal virtual Vector3 GetLocalPosition() { return _lp; }
        internal virtual void SetLocalPosition(Vector3 v) { _lp = v; }
        internal virtual void CopyLocal(Transform t) { _lp = t.GetLocalPosition(); _lr = t._lr; _ls = t._ls; }

        public Transform parent { get { return _parent; } set { SetParent(value, true); } }
        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, _parent)) return;
            for (Transform a = p; a is object; a = a._parent)
                if (ReferenceEquals(a, this)) { Debug.LogError("Cannot set the parent of the GameObject to one of its children."); return; }
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            Attach(p);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                Vector3 ps = p is null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
            Changed();
            Host.Reparented(_go);
        }
        internal void Attach(Transform p)
        {
            _parent?._children.Remove(this);
            _parent = p;
            p?._children.Add(this);
        }

        public int childCount { get { return _children.Count; } }
        public Transform GetChild(int index) { return _children[index]; }
        public int GetSiblingIndex() { return _parent is null ? 0 : _parent._children.IndexOf(this); }
        public void SetSiblingIndex(int index)
        {
            if (_parent is null) return;
            List<Transform> l = _parent._children;
            l.Remove(this);
            l.Insert(Math.Max(0, Math.Min(index, l.Count)), this);
        }
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                Transform f = null;
                foreach (Transform c in t._children) if (c.name == part) { f = c; break; }
                if (f is null) return null;
                t = f;
            }
            return t;
        }
        public IEnumerator GetEnumerator() { for (int i = 0; i < _children.Count; i++) yield return _children[i]; }

        public Vector3 localPosition { get { return GetLocalPosition(); } set { SetLocalPosition(value); Changed(); } }
        public Vector3 position
        {
            get { return _parent is null ? localPosition : _parent.TransformPoint(localPosition); }
            set { localPosition = _parent is null ? value : _parent.InverseTransformPoint(value); }
        }
        public Quaternion localRotation { get { return _lr; } set { _lr = value; Changed(); } }
        public Quaternion rotation
        {
            get { return _parent is null ? _lr : _parent.rotation * _lr; }
            set { localRotation = _parent is null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }
        public Vector3 localScale { get { return _ls; } set { _ls = value; Changed(); } }
        public Vector3 lossyScale { get { return _parent is null ? _ls : Vector3.Scale(_parent.lossyScale, _ls); } }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 localEulerAngles { get { return _lr.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
        public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }
        public Vector3 up { get { return rotation * Vector3.up; } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = localPosition + _lr * Vector3.Scale(_ls, p);
            return _parent is null ? v : _parent.TransformPoint(v);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (_parent is object) p = _parent.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(_lr) * (p - localPosition);
            return new Vector3(Div(v.x, _ls.x), Div(v.y, _ls.y), Div(v.z, _ls.z));
        }
        public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }
        public Matrix4x4 localToWorldMatrix
        {
            get { Matrix4x4 m = Matrix4x4.TRS(localPosition, _lr, _ls); return _parent is null ? m : _parent.localToWorldMatrix * m; }
        }
        public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

        public void LookAt(Transform target, Vector3 worldUp)
        {
            Vector3 d = target.position - position;
            if (d.x != 0f || d.y != 0f || d.z != 0f) rotation = Quaternion.LookRotation(d, worldUp);
        }

        static float Div(float a, float b) { return b == 0f ? 0f : a / b; }
    }

    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        Vector2 _anchored, _anchorMin = new Vector2(0.5f, 0.5f), _anchorMax = new Vector2(0.5f, 0.5f), _pivot = new Vector2(0.5f, 0.5f), _sizeDelta = new Vector2(100f, 100f);

        internal RectTransform() { }

        public Vector2 anchoredPosition { get { return _anchored; } set { _anchored = value; Changed(); } }
        public Vector2 sizeDelta { get { return _sizeDelta; } set { _sizeDelta = value; Changed(); } }
        public Vector2 anchorMin { get { return _anchorMin; } set { _anchorMin = value; Changed(); } }
        public Vector2 anchorMax { get { return _anchorMax; } set { _anchorMax = value; Changed(); } }
        public Vector2 pivot { get { return _pivot; } set { _pivot = value; Changed(); } }
        public Rect rect { get { Vector2 s = Size(); return new Rect(-_pivot.x * s.x, -_pivot.y * s.y, s.x, s.y); } }

        public Vector2 offsetMin
        {
            get { return new Vector2(_anchored.x - _sizeDelta.x * _pivot.x, _anchored.y - _sizeDelta.y * _pivot.y); }
            set
            {
                Vector2 o = offsetMin, d = new Vector2(value.x - o.x, value.y - o.y);
                _sizeDelta = new Vector2(_sizeDelta.x - d.x, _sizeDelta.y - d.y);
                anchoredPosition = new Vector2(_anchored.x + d.x * (1f - _pivot.x), _anchored.y + d.y * (1f - _pivot.y));
            }
        }
        public Vector2 offsetMax
        {
            get { return new Vector2(_anchored.x + _sizeDelta.x * (1f - _pivot.x), _anchored.y + _sizeDelta.y * (1f - _pivot.y)); }
            set
            {
                Vector2 o = offsetMax, d = new Vector2(value.x - o.x, value.y - o.y);
                _sizeDelta = new Vector2(_sizeDelta.x + d.x, _sizeDelta.y + d.y);
                anchoredPosition = new Vector2(_anchored.x + d.x * _pivot.x, _anchored.y + d.y * _pivot.y);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 p = ParentSize();
            if (axis == Axis.Horizontal) _sizeDelta.x = size - p.x * (_anchorMax.x - _anchorMin.x);
            else _sizeDelta.y = size - p.y * (_anchorMax.y - _anchorMin.y);
            Changed();
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            float x0 = r.x, y0 = r.y, x1 = r.x + r.width, y1 = r.y + r.height;
            fourCornersArray[0] = TransformPoint(new Vector3(x0, y0, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(x0, y1, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(x1, y1, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(x1, y0, 0f));
        }

        Vector2 ParentSize() { return _parent is RectTransform p ? p.Size() : new Vector2(0f, 0f); }
        Vector2 Size()
        {
            Vector2 p = ParentSize();
            return new Vector2(p.x * (_anchorMax.x - _anchorMin.x) + _sizeDelta.x, p.y * (_anchorMax.y - _anchorMin.y) + _sizeDelta.y);
        }
        // The point the anchored position is measured from, in the parent's space.
        Vector2 AnchorRef()
        {
            if (!(_parent is RectTransform p)) return new Vector2(0f, 0f);
            Rect r = p.rect;
            return new Vector2(r.x + r.width * (_anchorMin.x + (_anchorMax.x - _anchorMin.x) * _pivot.x),
                               r.y + r.height * (_anchorMin.y + (_anchorMax.y - _anchorMin.y) * _pivot.y));
        }

        internal override Vector3 GetLocalPosition() { Vector2 a = AnchorRef(); return new Vector3(a.x + _anchored.x, a.y + _anchored.y, _lp.z); }
        internal override void SetLocalPosition(Vector3 v) { Vector2 a = AnchorRef(); _anchored = new Vector2(v.x - a.x, v.y - a.y); _lp.z = v.z; }
        internal override void CopyLocal(Transform t)
        {
            base.CopyLocal(t);
            if (t is RectTransform r) { _anchorMin = r._anchorMin; _anchorMax = r._anchorMax; _pivot = r._pivot; _sizeDelta = r._sizeDelta; _anchored = r._anchored; }
            else SetLocalPosition(_lp);
        }
    }
}
