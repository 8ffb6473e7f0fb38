/*
 * Keeps a zone's play history as a list of (item id, track index) pairs, with the newest at the
 * end and at most 500 entries kept. Every change first calls Dirty, which raises a flag and tells
 * the zone. EndMutation then writes the list to the zone's database, or deletes it when empty, and
 * clears the flag. Load replaces the list from the database. SnapshotForUndo and Undo copy the
 * list out and put it back.
 */
using System.Collections.Generic;
using Base;
using Zalsabex.Broker.Music;
using Zalsabex.Broker.Transport;
using Eldelin;
using System.Linq;
using Broker = Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Transport
{
    class HistoryUndoState
    {
        /// <summary>
        /// Pairs of item id and track index, oldest first.
        /// </summary>
        internal List<System.Tuple<long, int>> Items;
    }

    public sealed class History
    {
        readonly Zone _zone;

        private Zalsabex.Logging.Logger Log { get { return _zone.Log; } }

        /// <summary>
        /// _Trim drops the oldest entries so that the count never stays above this after a Push.
        /// </summary>
        const int MaxHistoryItems = 500;
        bool _dirty;
        List<System.Tuple<long, int>> _items = new List<System.Tuple<long, int>>();

        public History(Zone zone)
        {
            _zone = zone;
        }

        /// <summary>
        /// Only the first call after EndMutation notifies the zone. Later calls do nothing until
        /// EndMutation clears the flag again.
        /// </summary>
        internal void Dirty()
        {
            if (!_dirty)
            {
                _dirty = true;
                _zone.Dirty();
            }
        }

        public bool IsEmpty { get { return _items.Count == 0; } }

        /// <summary>
        /// Select plus ToList builds a new list, so later pushes, pops or clears on _items do not
        /// alter the snapshot.
        /// </summary>
        internal HistoryUndoState SnapshotForUndo()
        {
            return new HistoryUndoState
            {
                Items = _items.Select((x) => x).ToList(),
            };
        }

        internal void Undo(HistoryUndoState state)
        {
            Dirty();

            RemoveAll();
            _items = state.Items;
        }

        /// <summary>
        /// Persists at most once per batch of changes. A history that ends up empty is deleted from
        /// the database rather than stored as an empty list.
        /// </summary>
        internal void EndMutation()
        {
            if (_dirty)
            {
                _dirty = false;
                if (_items.Count == 0)
                {
                    _zone.Database.DeleteHistory();
                }
                else
                {
                    _zone.Database.PutHistory(_items);
                }
            }
        }

        internal void Load()
        {
            _items = _zone.Database.GetHistory().ToList();
        }

        internal void RemoveAll()
        {
            Dirty();

            _items.Clear();
        }

        /// <summary>
        /// Takes the newest entry from the end. On an empty list it returns false with zeroed
        /// outputs and does not mark the history dirty.
        /// </summary>
        public bool TryPop(out long itemid, out int trackidx)
        {
            if (_items.Count == 0)
            {
                itemid = 0L;
                trackidx = 0;
                return false;
            }
            else
            {
                Dirty();

                var last = _items[_items.Count - 1];
                _items.RemoveAt(_items.Count - 1);
                itemid = last.Item1;
                trackidx = last.Item2;
                return true;
            }
        }

        /// <summary>
        /// Removes from index 0, so the oldest entries go first. For example, 503 items gives count
        /// 3, which leaves the newest 500.
        /// </summary>
        private void _Trim()
        {
            if (_items.Count > MaxHistoryItems)
            {
                var count = _items.Count - MaxHistoryItems;
                _items.RemoveRange(0, count);
            }
        }

        /// <summary>
        /// Drops every entry whose item id is in the set, whatever its track index. The history is
        /// marked dirty even when nothing matches.
        /// </summary>
        public void DeleteHistoryItems(IEnumerable<long> itemids)
        {
            var ids = itemids.ToSet();
            Dirty();

            _items = _items.Where((x) => !ids.Contains(x.Item1)).ToList();
        }

        public void Push(long itemid, int trackidx)
        {
            Dirty();

            _items.Add(System.Tuple.Create(itemid, trackidx));
            _Trim();
        }
    }
}
