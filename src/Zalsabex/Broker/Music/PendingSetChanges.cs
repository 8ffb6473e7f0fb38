using System.Collections.Generic;
using System.Linq;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// A desired-state map for changes still waiting behind an active scan.
    /// Each item has at most one pending transition: repeated same-direction
    /// events are already covered, and reversals replace the earlier instruction.
    /// </summary>
    internal sealed class PendingSetChanges<T>
    {
        private readonly Dictionary<T, bool> _changes = new Dictionary<T, bool>();

        public int PendingTrackCount { get { return _changes.Count; } }
        public int AddCount { get; private set; }
        public int RemoveCount { get; private set; }
        public long TransitionCount { get; private set; }
        /// <summary>
        /// Worked example: three events on one track and one on another give 4 transitions and 2
        /// pending, so 2 were overwritten.
        /// </summary>
        public long OverwrittenTransitionCount { get { return TransitionCount - PendingTrackCount; } }

        public void MarkAdded(T item)
        {
            Set(item, true);
        }

        public void MarkRemoved(T item)
        {
            Set(item, false);
        }

        /// <summary>
        /// The item's membership if a transition is pending, else whatever the
        /// committed set says. This is what a later transition has to weigh its
        /// instruction against, or it would resend the state that is already there.
        /// </summary>
        public bool IsMember(T item, HashSet<T> committed)
        {
            if (_changes.TryGetValue(item, out var shouldbemember))
                return shouldbemember;
            return committed.Contains(item);
        }

        /// <summary>
        /// Record an instruction about one item's membership and report whether
        /// anything changed. Against the committed set.
        /// </summary>
        public bool SetMember(T item, bool shouldbemember, HashSet<T> committed)
        {
            // An instruction matching the effective state is dropped, so flapping back to the
            // original state leaves the older pending entry and its counts unchanged.
            if (shouldbemember == IsMember(item, committed)) return false;
            Set(item, shouldbemember);
            return true;
        }

        /// <summary>
        /// The item's membership if a transition is pending, else whether it is in
        /// the committed set or the set currently dispatched.
        /// </summary>
        public bool IsMember(T item, HashSet<T> committed, HashSet<T> inflight)
        {
            if (_changes.TryGetValue(item, out var shouldbemember))
                return shouldbemember;
            return committed.Contains(item) || inflight.Contains(item);
        }

        /// <summary>
        /// Against the committed set and the dispatched one, so a track that has
        /// just been dispatched still counts as a member.
        /// </summary>
        public bool SetMember(T item, bool shouldbemember, HashSet<T> committed, HashSet<T> inflight)
        {
            if (shouldbemember == IsMember(item, committed, inflight)) return false;
            Set(item, shouldbemember);
            return true;
        }

        private void Set(T item, bool shouldadd)
        {
            if (_changes.TryGetValue(item, out var previousshouldadd))
            {
                // A reversal moves one count across; a repeat in the same direction leaves both
                // counts as they are but still counts a transition.
                if (previousshouldadd != shouldadd)
                {
                    if (shouldadd)
                    {
                        RemoveCount -= 1;
                        AddCount += 1;
                    }
                    else
                    {
                        AddCount -= 1;
                        RemoveCount += 1;
                    }
                }
            }
            else if (shouldadd) AddCount += 1;
            else RemoveCount += 1;

            // Every recorded Set adds to TransitionCount, including one that repeats the pending
            // direction.
            TransitionCount += 1;
            _changes[item] = shouldadd;
        }

        /// <summary>
        /// Apply every pending transition to <paramref name="target"/> and clear the
        /// set. Returns the change in the set's size.
        /// </summary>
        public int ApplyTo(HashSet<T> target)
        {
            var before = target.Count;
            foreach (var change in _changes)
            {
                if (change.Value)
                    target.Add(change.Key);
                else
                    target.Remove(change.Key);
            }

            Clear();
            return target.Count - before;
        }

        /// <summary>
        /// Apply only the pending removals to <paramref name="target"/>. This is
        /// the running-scan form: a track removed while a refresh is active must not keep running simply
        /// because it used to be queued.
        /// </summary>
        public int ApplyRemovalsTo(HashSet<T> target) { return ApplyRemovalsTo(target, null); }

        /// <summary>
        /// The running-scan form that leaves removals of dispatched items pending:
        /// a dispatched track leaves on its natural completion.
        /// </summary>
        public int ApplyRemovalsTo(HashSet<T> target, HashSet<T> inflight)
        {
            var before = target.Count;
            var removals = new List<T>();
            foreach (var change in _changes)
                if (!change.Value && (inflight == null || !inflight.Contains(change.Key)))
                    removals.Add(change.Key);

            foreach (var item in removals)
            {
                target.Remove(item);
                _changes.Remove(item);
            }

            // Dropping the applied removals from the counts keeps AddCount and RemoveCount equal
            // to what is still pending.
            RemoveCount -= removals.Count;
            // Each applied removal takes away one transition, not all the transitions for that
            // item, so OverwrittenTransitionCount can change here.
            TransitionCount -= removals.Count;

            return target.Count - before;
        }

        public void Clear()
        {
            _changes.Clear();
            AddCount = 0;
            RemoveCount = 0;
            TransitionCount = 0;
        }
    }
}
