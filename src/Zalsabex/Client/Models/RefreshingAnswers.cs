using System;
using System.Collections.Generic;

namespace Zalsabex.Client.Models
{
    // Bounded memo for keyed answers: an entry appears on first request and is
    // asked then; it is asked again on a later read once marked stale. The
    // cache holds at most `capacity` entries, the oldest created evicted first.
    //
    // An ask in flight is not repeated. If the entry was marked stale while
    // its ask was in flight, a successful answer triggers one catch-up ask.
    // A failed first ask drops the entry, so the next request starts over;
    // a later failure marks the entry stale.
    public sealed class RefreshingAnswers<TAnswer> where TAnswer : class
    {
        sealed class Entry
        {
            public TAnswer Answer;
            public bool Answered;
            public bool Stale;
            public bool InFlight;
        }

        readonly int _capacity;
        readonly Func<TAnswer> _create;
        readonly Dictionary<string, Entry> _entries = new();
        readonly LinkedList<string> _order = new();

        public RefreshingAnswers(int capacity, Func<TAnswer> create)
        {
            _capacity = capacity;
            _create = create;
        }

        // Holder for the key's answer, asking once on first request (and when
        // stale).
        public TAnswer Get(string key, Action<TAnswer, Action<bool>> ask)
        {
            if (!_entries.TryGetValue(key, out var entry))
            {
                // Evicts by creation order, not by last use: reads never move a key, so a busy old
                // entry still goes first. A capacity of zero or less empties the cache before each
                // insert.
                while (_order.Count >= _capacity && _order.First != null)
                {
                    _entries.Remove(_order.First.Value);
                    _order.RemoveFirst();
                }
                // The holder is created and returned before any answer arrives; the ask fills it
                // in place later.
                entry = new Entry { Answer = _create() };
                _entries[key] = entry;
                _order.AddLast(key);
                _Ask(key, entry, ask);
            }
            else if (entry.Stale && !entry.InFlight)
                _Ask(key, entry, ask);
            return entry.Answer;
        }

        // Marks every cached entry stale, so each is re-asked on its next read.
        public void MarkAllStale()
        {
            foreach (var entry in _entries.Values)
                entry.Stale = true;
        }

        public void Clear()
        {
            // Clearing while asks are in flight leaves their callbacks with entries no longer
            // live, so they neither re-ask nor remove.
            _entries.Clear();
            _order.Clear();
        }

        void _Ask(string key, Entry entry, Action<TAnswer, Action<bool>> ask)
        {
            // Cleared before asking so a MarkAllStale during the flight is visible when the
            // callback runs.
            entry.Stale = false;
            entry.InFlight = true;
            ask(entry.Answer, ok =>
            {
                entry.InFlight = false;
                // The key may have been evicted or replaced by a newer entry; only the same live
                // entry may re-ask or be removed.
                bool live = _entries.TryGetValue(key, out var current) && ReferenceEquals(current, entry);
                if (ok)
                {
                    entry.Answered = true;
                    if (entry.Stale && live)
                        _Ask(key, entry, ask);   // invalidated while in flight — one catch-up ask
                }
                else if (!entry.Answered && live)
                {
                    // The first ask of the entry's life failed: drop it, so the
                    // next request creates and asks afresh.
                    _entries.Remove(key);
                    _order.Remove(key);
                }
                else
                    entry.Stale = true;
            });
        }
    }
}
