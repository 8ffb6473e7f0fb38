using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// The immediate/background discipline and the count pair.
    /// Immediate tracks queue separately from ordinary background work.
    /// </summary>
    internal sealed class TwoLaneQueue<T>
        where T : class
    {
        public int ImmediateCount { get { return _immediate.Count; } }
        public int BackgroundCount { get { return _background.Count; } }
        public int Count { get { return _immediate.Count + _background.Count; } }
        public bool Contains(T item) { return _immediate.Contains(item) || _background.Contains(item); }

        public int Total { get { return _progress.Total; } }
        public int Completed { get { return _progress.Completed; } }

        /// <summary>Settle the pair, clearing it when every counted item is done.</summary>
        public void Settle()
        {
            _progress.Settle();
        }

        public void Add(T item, bool immediate)
        {
            // Only an actual insertion charges; an item added twice to the same lane is counted
            // once. The same item in both lanes is charged twice.
            if ((immediate ? _immediate : _background).Add(item))
                _progress.Charge(1);
        }

        public void Remove(T item)
        {
            // Both lanes are checked so an item held in both is refunded twice, matching its two
            // charges.
            if (_immediate.Remove(item)) _progress.Refund(1);
            if (_background.Remove(item)) _progress.Refund(1);
        }

        /// <summary>
        /// Bring up the next piece of work, throwing out queued items that have
        /// fallen away since they were added.
        /// </summary>
        public T ToLiveHead(bool immediate, Func<T, List<T>> batchfor, Action<T> ondropped, out List<T> batch)
        {
            if (ondropped == null) throw new ArgumentNullException("ondropped");

            return QueueDrain.ToLiveHead(immediate ? _immediate : _background, batchfor, x =>
            {
                Remove(x);
                ondropped(x);
            }, out batch);
        }

        /// <summary>
        /// Take a chosen batch out of both queues: an item can be in both queues,
        /// so it has to leave both.
        /// </summary>
        public Dispatch Take(IEnumerable<T> batch)
        {
            // The count removed includes items found in both lanes, so Run credits exactly what
            // Add charged.
            return new Dispatch(QueueDrain.RemoveFromBoth(batch, _immediate, _background));
        }

        /// <summary>
        /// Send a dispatched batch of <paramref name="dispatch"/> items through
        /// <paramref name="work"/>, and credit the count pair only once the work
        /// reports done, so a batch that goes unanswered stays outstanding.
        /// <paramref name="after"/> runs after the credit.
        /// </summary>
        public void Run(Dispatch dispatch, Action<Action> work, Action after)
        {
            if (work == null) throw new ArgumentNullException("work");
            if (after == null) throw new ArgumentNullException("after");

            work(() =>
            {
                // The credit comes only from the completion callback, so a work item that never
                // calls back leaves its items outstanding.
                _progress.Credit(dispatch.Memberships);
                after();
            });
        }

        /// <summary>What a <see cref="Take"/> removed, released by <see cref="Run"/>.</summary>
        public readonly struct Dispatch
        {
            internal readonly int Memberships;
            internal Dispatch(int memberships) { Memberships = memberships; }
        }

        private readonly HashSet<T> _immediate = new HashSet<T>();
        private readonly HashSet<T> _background = new HashSet<T>();
        private readonly ProgressPair _progress = new ProgressPair();
    }
}
