// Stand-in for Unity's coroutines and yield instructions, run by Host.Frame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour _owner;
        internal IEnumerator _root;
        internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal bool _done, _stopped;
        internal object _wait;
        internal double _until;
        internal int _frame;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;
        public WaitForSeconds(float seconds) { _seconds = seconds; }
    }

    public class WaitForSecondsRealtime
    {
        internal readonly float _seconds;
        public WaitForSecondsRealtime(float time) { _seconds = time; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    static class Coroutines
    {
        static readonly List<Coroutine> _all = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour m, IEnumerator routine)
        {
            if (routine == null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
            if (m._go is null || m._destroyed || !m._go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + m.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { _owner = m, _root = routine };
            co._stack.Push(routine);
            _all.Add(co);
            Step(co);
            return co;
        }

        static bool Alive(Coroutine co) { return !co._done && !co._stopped; }

        static void Step(Coroutine co)
        {
            while (Alive(co))
            {
                IEnumerator top = co._stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(co); return; }
                if (!Alive(co)) return;
                if (!more)
                {
                    co._stack.Pop();
                    if (co._stack.Count == 0) { Finish(co); return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator e2) { co._stack.Push(e2); continue; }
                // A yielded WWW resumes at once here, whereas Unity waits until its download is
                // done.
                if (y is WWW || y is Coroutine c && c._done) continue;
                co._wait = y;
                co._frame = Host.frameCount;
                co._until = y is WaitForSeconds s ? Time._time + s._seconds : y is WaitForSecondsRealtime r ? Time._real + r._seconds : 0;
                return;
            }
        }

        // A coroutine waiting on this one resumes as soon as it ends.
        static void Finish(Coroutine co)
        {
            co._done = true;
            foreach (Coroutine w in _all.ToArray())
                if (ReferenceEquals(w._wait, co) && Alive(w)) { w._wait = null; Step(w); }
        }

        static bool Ready(Coroutine co, bool endOfFrame)
        {
            object y = co._wait;
            if (y is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame || co._frame >= Host.frameCount) return false;
            if (y is WaitForSeconds) return Time._time >= co._until;
            if (y is WaitForSecondsRealtime) return Time._real >= co._until;
            if (y is Coroutine c) return c._done;
            if (y is AsyncOperation op) return op.isDone;
            return true;
        }

        internal static void Run(bool endOfFrame)
        {
            foreach (Coroutine co in _all.ToArray())
            {
                if (!Alive(co)) continue;
                if (!co._owner || !co._owner._go.activeInHierarchy) { co._stopped = true; continue; }
                if (Ready(co, endOfFrame)) { co._wait = null; Step(co); }
            }
            _all.RemoveAll(c => !Alive(c));
        }

        // Stops the owner's coroutines: the one started with routine, or all when routine is null.
        internal static void Stop(MonoBehaviour m, IEnumerator routine)
        {
            foreach (Coroutine co in _all)
                if (ReferenceEquals(co._owner, m) && (routine == null || ReferenceEquals(co._root, routine))) co._stopped = true;
        }

        internal static void Clear() { foreach (Coroutine co in _all) co._stopped = true; _all.Clear(); }
    }
}
