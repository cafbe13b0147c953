// Stand-in for the asset-store DisruptorUnity3d.RingBuffer<T>: a lock-free single-producer single-consumer ring buffer.
using System.Threading;

namespace DisruptorUnity3d
{
    public class RingBuffer<T>
    {
        readonly T[] entries;
        long head, tail; // consumed and produced counts

        public RingBuffer(int size) { entries = new T[size]; }

        public int Capacity { get { return entries.Length; } }

        public int Count { get { return (int)(Volatile.Read(ref tail) - Volatile.Read(ref head)); } }

        // Waits for the consumer while the buffer is full.
        public void Enqueue(T item)
        {
            long t = tail;
            SpinWait spin = new SpinWait();
            while (t - Volatile.Read(ref head) >= entries.Length) spin.SpinOnce();
            entries[t % entries.Length] = item;
            Volatile.Write(ref tail, t + 1);
        }

        public bool TryDequeue(out T item)
        {
            long h = head;
            if (h >= Volatile.Read(ref tail)) { item = default(T); return false; }
            item = entries[h % entries.Length];
            entries[h % entries.Length] = default(T);
            Volatile.Write(ref head, h + 1);
            return true;
        }
    }
}
