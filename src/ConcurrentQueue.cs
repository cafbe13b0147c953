/*
 * FIFO wrapper for use across threads. Every enqueue, dequeue, peek, clear, copy and enumeration
 * on the inner Queue<T> takes a lock on that queue's SyncRoot, so a producer and a consumer on
 * different threads can share one instance. TryDequeue lets a consumer poll an empty queue without
 * the InvalidOperationException that Dequeue throws.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class ConcurrentQueue<T> : ICollection, IEnumerable<T>
{
    private readonly Queue<T> _queue;

    public ConcurrentQueue()
    {
        _queue = new Queue<T>();
    }

    // Return an IEnumerator<T> interface for our type (T, 
    // for example string). 
    public IEnumerator<T> GetEnumerator()
    {
        // The lock is held from the first MoveNext until the enumeration ends or the enumerator is
        // disposed. Enqueue and Dequeue on other threads wait during that time.
        lock (SyncRoot)
        {
            foreach (var item in _queue)
            {
                yield return item;
            }
        }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public void CopyTo(Array array, int index)
    {
        lock (SyncRoot)
        {
            ((ICollection)_queue).CopyTo(array, index);
        }
    }

    public int Count
    {
        get { return _queue.Count; }
    }

    public object SyncRoot
    {
        get { return ((ICollection)_queue).SyncRoot; }
    }

    public bool IsSynchronized
    {
        get { return true; }
    }

    public void Enqueue(T item)
    {
        lock (SyncRoot)
        {
            _queue.Enqueue(item);
        }
    }

    public T Dequeue()
    {
        lock (SyncRoot)
        {
            return _queue.Dequeue();
        }
    }

    /// <summary>
    /// The emptiness check and the dequeue happen under one lock, so another thread cannot empty
    /// the queue between them.
    /// </summary>
    internal bool TryDequeue(out T item)
    {
        lock (SyncRoot)
        {
            if (_queue.Count == 0)
            {
                item = default(T);
                return false;
            }
            item = _queue.Dequeue();
            return true;
        }
    }

    public T Peek()
    {
        lock (SyncRoot)
        {
            return _queue.Peek();
        }
    }

    public void Clear()
    {
        lock (SyncRoot)
        {
            _queue.Clear();
        }
    }
}
