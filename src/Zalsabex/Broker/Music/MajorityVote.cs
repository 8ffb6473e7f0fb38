using System.Collections.Generic;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// Counts votes for values and names the one with the most. On a tie the value that reached the
    /// top count first wins. Null votes are not counted; with no votes Value is the default.
    /// </summary>
    internal sealed class MajorityVote<T>
    {
        private readonly Dictionary<T, int> _votes = new Dictionary<T, int>();
        private T _leader;
        private int _leadercount;

        public int Count { get; private set; }

        public T Value => _leader;

        public void Add(T value)
        {
            if (value == null) return;
            _votes.TryGetValue(value, out var n);
            _votes[value] = ++n;
            Count++;
            if (n > _leadercount)
            {
                _leader = value;
                _leadercount = n;
            }
        }
    }
}
