namespace Zalsabex.Client.Models
{
    /// <summary>
    /// The deck's photo loads. At most <c>max</c> run at once. A waiting thumbnail is always started before any
    /// other load. Other loads only start while fewer than <c>max - reserve</c> are running, so the reserved slots
    /// stay free for thumbnails.
    /// </summary>
    public sealed class DropsArtQueue<T> where T : class
    {
        /// <summary>
        /// A reserve of 0 lets other loads use every slot; reserve must stay below max so other
        /// loads can still run at all.
        /// </summary>
        private readonly int _max;
        private readonly int _reserve;
        private readonly System.Action<T> _start;
        private readonly object _gate = new object();
        private readonly System.Collections.Generic.Queue<T> _thumbs = new System.Collections.Generic.Queue<T>();
        private readonly System.Collections.Generic.Queue<T> _rest = new System.Collections.Generic.Queue<T>();
        /// <summary>
        /// Loads are tracked by reference, so two equal but distinct loads both count as running.
        /// </summary>
        private readonly System.Collections.Generic.HashSet<T> _running =
            new System.Collections.Generic.HashSet<T>(System.Collections.Generic.ReferenceEqualityComparer.Instance);

        public DropsArtQueue(int max, int reserve, System.Action<T> start)
        {
            // max 3 with reserve 1: thumbnails may fill three slots, other loads only two.
            if (max < 1 || reserve < 0 || reserve >= max)
            {
                throw new System.ArgumentOutOfRangeException(nameof(reserve));
            }
            _max = max;
            _reserve = reserve;
            _start = start;
        }

        public int Running { get { lock (_gate) { return _running.Count; } } }

        /// <summary>
        /// Add one load: thumb = it is a thumbnail. Starts at once if a slot is free.
        /// </summary>
        public void Add(T load, bool thumb)
        {
            lock (_gate)
            {
                (thumb ? _thumbs : _rest).Enqueue(load);
            }
            // Pump runs outside the lock because it takes the lock itself and calls start without
            // it.
            Pump();
        }

        /// <summary>
        /// The load is done, whether it arrived, failed or was cancelled. False if it was never started here.
        /// </summary>
        public bool Finished(T load)
        {
            lock (_gate)
            {
                // A second Finished for the same load returns false and frees no slot.
                if (!_running.Remove(load))
                {
                    return false;
                }
            }
            // A freed slot goes first to a waiting thumbnail.
            Pump();
            return true;
        }

        /// <summary>
        /// Start waiting loads while slots are free. The start itself runs outside the lock.
        /// </summary>
        private void Pump()
        {
            for (;;)
            {
                T next;
                lock (_gate)
                {
                    // Thumbnails are checked first, so one waiting is never held back by other
                    // loads.
                    if (_thumbs.Count > 0 && _running.Count < _max)
                    {
                        next = _thumbs.Dequeue();
                    }
                    else if (_rest.Count > 0 && _running.Count < _max - _reserve)
                    {
                        next = _rest.Dequeue();
                    }
                    else
                    {
                        break;
                    }
                    // The load is counted before start runs, so a start that calls Finished at
                    // once finds it running.
                    _running.Add(next);
                }
                // Start may re-enter Add or Finished; the lock is not held here.
                _start(next);
            }
        }
    }
}
