using System.Collections.Generic;

namespace Base
{
    /// <summary>
    /// Small, thread-safe, bounded FIFO buffer for URIs that arrive before the app
    /// is initialized (cold launch via a zalsabex: URI). Once the buffer is full, new
    /// entries evict the oldest (FIFO-evict) so a pathological launch cannot grow
    /// memory without bound.
    /// </summary>
    public sealed class PendingUriBuffer
    {
        public const int DefaultCapacity = 16;

        private readonly int _capacity;
        private readonly object _lock = new object();
        private readonly Queue<string> _queue = new Queue<string>();
        private long _droppedCount;

        public PendingUriBuffer() : this(DefaultCapacity)
        {
        }

        public PendingUriBuffer(int capacity)
        {
            // Zero or a negative capacity falls back to 16 rather than throwing.
            _capacity = capacity > 0 ? capacity : DefaultCapacity;
        }

        /// <summary>Adds a URI, evicting the oldest entry if at capacity. Ignores null/empty.</summary>
        public void Add(string uri)
        {
            if (string.IsNullOrEmpty(uri))
            {
                return;
            }
            lock (_lock)
            {
                // Once full, each Add drops the oldest URI; with capacity 16, the 17th Add evicts
                // the first.
                if (_queue.Count >= _capacity)
                {
                    _queue.Dequeue();
                    // The count keeps growing across drains and is never reset.
                    _droppedCount++;
                }
                _queue.Enqueue(uri);
            }
        }

        /// <summary>Drains and returns every buffered URI in FIFO order, leaving the buffer empty.</summary>
        public List<string> DrainAll()
        {
            lock (_lock)
            {
                // The list is copied before Clear, under the lock, so a concurrent Add lands
                // either in this batch or in the next one.
                var items = new List<string>(_queue);
                _queue.Clear();
                return items;
            }
        }

        /// <summary>Number of URIs currently buffered.</summary>
        public int Count
        {
            get
            {
                lock (_lock)
                {
                    return _queue.Count;
                }
            }
        }

        /// <summary>Number of URIs dropped due to overflow (oldest-eviction).</summary>
        public long DroppedCount
        {
            get
            {
                lock (_lock)
                {
                    return _droppedCount;
                }
            }
        }
    }
}
