// Stand-in for Unity's Component, Behaviour and MonoBehaviour (enabled state, coroutines, SendMessage).
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject _go;

        internal override bool IsAlive { get { return !_destroyed && _go is object; } }
        internal override string GetName() { return _go is null ? base.GetName() : _go.name; }
        internal override void SetName(string value) { if (_go is null) base.SetName(value); else _go.name = value; }

        public GameObject gameObject { get { return _go; } }
        public Transform transform { get { return _go?.transform; } }
        /// <summary>
        /// Any string is kept as a tag here, whereas Unity throws when the tag is not defined in
        /// the project.
        /// </summary>
        public string tag { get { return _go.tag; } set { _go.tag = value; } }

        public T GetComponent<T>() { return _go.GetComponent<T>(); }
        public T[] GetComponents<T>() { return _go.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return _go.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return _go.GetComponentsInChildren<T>(); }

        public void SendMessage(string methodName, object value) { Host.Send(_go, methodName, value); }
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set { if (_enabled == value) return; _enabled = value; Host.RefreshComponent(this); }
        }
        public bool isActiveAndEnabled { get { return _enabled && _go is object && _go.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool _awoken, _started, _live;

        public Coroutine StartCoroutine(IEnumerator routine) { return Coroutines.Start(this, routine); }
        public Coroutine StartCoroutine(string methodName) { return Coroutines.Start(this, Host.Call(this, methodName, null, false) as IEnumerator); }
        public void StopCoroutine(IEnumerator routine) { Coroutines.Stop(this, routine); }
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine._stopped = true; }
        public void StopAllCoroutines() { Coroutines.Stop(this, null); }
    }
}
