/*
 * Holds a zone's play queue as two lists of the same items, one in insertion order and one in
 * shuffle order; Items returns whichever list the zone's shuffle flag selects, and a nullable
 * cursor indexes into that list. Mutating methods call Dirty, which flags the queue and the zone,
 * and EndMutation later settles the batch. It trims overflow, recomputes counts and durations,
 * writes changed item indices to the database, announces new items to the query manager, moves the
 * current flag and fires Changed. Public API methods run their work through Post and answer
 * callers through the ClientContext's own Post. Cursor changes are written to the database
 * alongside the in-memory value.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Base;
using Eldelin;
using PribeNia;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Concurrency;
using Zalsabex.Logging;
using Zalsabex.Storage;

namespace Zalsabex.Broker.Transport
{
    public sealed class Queue : SharedObject<Queue, TransportThread>, Zalsabex.Broker.Api.Queue
    {
        /// <summary>
        /// Static key for the Changed event; OnChanged raises it with this queue as the argument,
        /// and the explicit event accessors attach handlers to it.
        /// </summary>
        private static Event<Action<Zalsabex.Broker.Api.Queue>> ChangedEvent = new Event<Action<Zalsabex.Broker.Api.Queue>>();

        internal readonly Zone _zone;
        /// <summary>
        /// Insertion order; it holds the same items as _shuffleitems, and DebugStuff and
        /// EndMutation rely on both lists having equal counts.
        /// </summary>
        List<TransportItem> _ordereditems = new List<TransportItem>();
        List<TransportItem> _shuffleitems = new List<TransportItem>();
        /// <summary>
        /// These four cached values are recomputed only in EndMutation and are read by the API
        /// getters, so between batches they describe the queue as of the last settle.
        /// </summary>
        private int _apilengthseconds;
        private int _apicount;
        private int _apilengthsecondsremaining;
        private int _apicountremaining;
        /// <summary>
        /// Index into Items (the active list), or null when nothing is current; CurrentItem treats
        /// an index at or past the end the same as null.
        /// </summary>
        private int? _cursor;

        /// <summary>
        /// Items added since the last EndMutation; the index pass skips their per-item update
        /// notifications because they are announced once, with an owner, at the end of the batch.
        /// </summary>
        HashSet<TransportItem> _newitems = new HashSet<TransportItem>();

        /// <summary>
        /// Upper bound enforced by EndMutation, which trims from the front but never at or past the
        /// cursor.
        /// </summary>
        int QueueMaxLength = 8000;

        Logger Log { get { return _zone.Log; } }

        public Queue(Zone zone)
        {
            _zone = zone;
        }

        /// <summary>
        /// Carries what LoadData reads from the database into Init.
        /// </summary>
        internal class QueueLoadData
        {
            public IEnumerable<Tuple<long, TransportItemRecord>> Items;
            public bool GotCursor;
            public long ItemId;
            public int TrackIdx;
        }

        /// <summary>
        /// When TryGetCursor returns false, ItemId and TrackIdx hold whatever it wrote to the out
        /// parameters, and Init ignores them because GotCursor is false.
        /// </summary>
        internal QueueLoadData LoadData()
        {
            long cursor_itemid;
            int cursor_trackidx;
            var got_cursor = _zone.Database.TryGetCursor(out cursor_itemid, out cursor_trackidx);

            return new QueueLoadData
            {
                Items = _zone.Database.LoadQueueItems(),
                GotCursor = got_cursor,
                ItemId = cursor_itemid,
                TrackIdx = cursor_trackidx
            };
        }

        /// <summary>
        /// The zone turns the records into items, and the callback rebuilds both lists by sorting
        /// on the persisted Index and ShuffleIndex, so both saved orders return. All loaded items
        /// are marked new so the next EndMutation gives them an owner and announces them. A saved
        /// cursor that no longer matches any item is logged along with the item list and left
        /// unset. cb_done runs in either case.
        /// </summary>
        internal void Init(QueueLoadData data, Action cb_done)
        {
            _zone.LoadItems(data.Items,
                delegate (IEnumerable<TransportItem> items)
                {
                    // Marked dirty before the lists change so the next EndMutation processes this
                    // load.
                    Dirty();

                    _ordereditems = items.OrderBy(x => x.Index).ToList();
                    _shuffleitems = items.OrderBy(x => x.ShuffleIndex).ToList();

                    _newitems.AddAll(_ordereditems);

                    if (data.GotCursor)
                    {
                        var itemid = data.ItemId;
                        var trackidx = data.TrackIdx;

                        if (!TrySetCursor(itemid, trackidx))
                        {
                            Log.WriteWarning("load: faiload: led to setcursor {0},{1}", itemid, trackidx);
                            Log.WriteWarning("items:");
                            foreach (var item in Items)
                            {
                                Log.WriteWarning("{0}    {1} - {2}", item.ItemId, item.Tracks[0].Track.Album.PerformedBy, item.Tracks[0].Track.Title);
                            }
                        }
                    }

                    cb_done();
                });
        }

        /// <summary>
        /// Each item drops the deleted track keys itself; items left with no tracks are gathered
        /// and removed in one _RemoveItems call after the loop, so the list being enumerated is not
        /// modified mid-loop and the cursor and database are handled once.
        /// </summary>
        internal void NotifyTracksDeleted(HashSet<TransportTrackKey> keys)
        {
            Dirty();

            var deleteditems = new List<TransportItem>();

            var items = Items;
            foreach (var item in items)
            {
                item.NotifyTracksDeleted(keys);

                if (item.Tracks.Count == 0)
                    deleteditems.Add(item);
            }

            if (deleteditems.Count > 0)
                _RemoveItems(deleteditems);
        }

        /// <summary>
        /// Each item is copied with a fresh item id from the zone, and the dictionary maps original
        /// to copy. Both snapshot lists therefore refer to the same copy objects in their own
        /// orders. The cursor is kept as a plain index, which stays meaningful because both lists
        /// keep their shape.
        /// </summary>
        internal QueueUndoState SnapshotForUndo()
        {
            var itemcopies = _ordereditems.ToDictionary(x => x, x => x.WithItemId(_zone.GetNextItemId()));

            return new QueueUndoState
            {
                Items = _ordereditems.Select(x => itemcopies[x]).ToList(),
                ShuffleItems = _shuffleitems.Select(x => itemcopies[x]).ToList(),
                Cursor = _cursor,
            };
        }

        /// <summary>
        /// RemoveAll runs with for_replace false, so it also clears the zone's undo state and
        /// deletes the current items from history and the database before the snapshot copies go
        /// in. The cursor is assigned directly rather than through TrySetCursor, so no database
        /// cursor write happens here. The copies are marked new so EndMutation assigns their owner
        /// and announces them.
        /// </summary>
        internal void Undo(QueueUndoState state)
        {
            Dirty();

            RemoveAll();

            _ordereditems.AddRange(state.Items);
            _shuffleitems.AddRange(state.ShuffleItems);

            _cursor = state.Cursor;

            _newitems.AddAll(state.Items);
        }

        /// <summary>
        /// MemberwiseClone copies every field by reference; the two lists are replaced with new
        /// List objects so later adds and removes on one instance do not appear in the other. The
        /// _newitems set and the item objects themselves remain shared between copy and original.
        /// </summary>
        protected override Queue Copy()
        {
            var copy = MemberwiseClone() as Queue;
            copy._ordereditems = new List<TransportItem>(_ordereditems);
            copy._shuffleitems = new List<TransportItem>(_shuffleitems);
            return copy;
        }

        /// <summary>
        /// When debug logging is on, prints one row per index: the ordered item on the left, the
        /// shuffle item on the right, and a marker on the row whose index equals the cursor. It
        /// then throws if a cursor exists on an empty queue or if the two lists differ in length.
        /// </summary>
        private void DebugStuff()
        {
            if (Log.IsDebugEnabled == true)
            {
                for (int i = 0; i < Items.Count; i++)
                {
                    Log.WriteDebug("{0,80}  {1}  {2,-80}",
                        String.Format("{0} - {1}", _ordereditems[i].Tracks[0].Track.Album.PerformedBy, _ordereditems[i].Tracks[0].Track.Title),
                        _cursor == i ? "<--->" : "     ",
                        String.Format("{0} - {1}", _shuffleitems[i].Tracks[0].Track.Album.PerformedBy, _shuffleitems[i].Tracks[0].Track.Title));
                }
            }

            if (_cursor.HasValue && Items.Count == 0)
                throw new InvalidOperationException("Cursor must be null when there are no items");

            if (_ordereditems.Count != _shuffleitems.Count)
                throw new InvalidOperationException("ordereditems.count != shuffleitems.count");
        }

        /// <summary>
        /// The item that last received SetIsCurrent(true), so EndMutation toggles the flag only
        /// when the current item actually changes.
        /// </summary>
        TransportItem _last_current;
        /// <summary>
        /// Set by Dirty and cleared by EndMutation, so any number of mutations between them are
        /// settled once.
        /// </summary>
        bool _dirty;

        /// <summary>
        /// Does nothing unless Dirty was called since the last settle.
        /// </summary>
        internal void EndMutation()
        {
            if (!_dirty)
                return;

            // Removes up to Count minus QueueMaxLength items from the front, stopping at the
            // cursor so the current and future items stay; for example, with 8005 items and cursor
            // 3 only indices 0 to 2 go. With a null cursor the lifted comparison i >= _cursor is
            // false, so all overflow items are eligible.
            if (Items.Count > QueueMaxLength)
            {
                var itemstoremove = new List<TransportItem>();
                for (var i = 0; i < Items.Count - QueueMaxLength; i++)
                {
                    if (i >= _cursor)
                        break;
                    itemstoremove.Add(Items[i]);
                }

                Log.WriteTrace("queue got oversized. trimming {0} items from start", itemstoremove.Count);
                // _RemoveItems shifts the cursor down for each removed item before it, keeping the
                // current item under the cursor.
                _RemoveItems(itemstoremove);
            }

            _dirty = false;

            _apicount = Items.Count;
            _apilengthseconds = Items.Sum(x => x.Tracks.Sum(y => y.Track.LengthSeconds));

            _apicountremaining = 0;
            _apilengthsecondsremaining = 0;

            // A null cursor is treated as one past the end, so no item counts as remaining.
            var cursor = _cursor ?? Items.Count;

            for (int i = 0; i < Items.Count; i++)
            {
                var item = Items[i];
                if (i >= cursor)
                {
                    // The current item counts only from its TrackIndex on; for example, an item
                    // with 4 tracks and TrackIndex 1 adds 3 tracks and their lengths.
                    if (i == cursor)
                    {
                        // items starting at track offset count
                        for (int j = 0; j < item.Tracks.Count; j++)
                        {
                            var track = item.Tracks[j];
                            if (j >= item.TrackIndex)
                            {
                                _apicountremaining++;
                                _apilengthsecondsremaining += track.Track.LengthSeconds;
                            }
                        }
                    }
                    else
                    {
                        // Every item after the current one counts in full.
                        _apicountremaining += item.Tracks.Count;
                        _apilengthsecondsremaining += item.Tracks.Sum(y => y.Track.LengthSeconds);
                    }
                }
            }

            var updatedindices = new List<Tuple<long, TransportItemRecord>>();

            // build index of shuffleitem indices for fast lookups
            var itemshuffleindex = new Dictionary<TransportItem, int>();
            for (int i = 0; i < _shuffleitems.Count; i++)
            {
                var item = _shuffleitems[i];
                itemshuffleindex[item] = i;
            }

            // update all of the indices on the queue items
            for (int i = 0; i < Items.Count; i++)
            {
                var item = _ordereditems[i];
                var shufflei = itemshuffleindex[item];
                // An item is rewritten when its position in either list changed or it was flagged
                // dirty. Existing items are wrapped in NotifyBeginUpdate and OnChanged. New items
                // skip both because they are announced after the loop. Every rewritten record is
                // collected for one database write.
                if (item.Index != i || item.ShuffleIndex != shufflei || item.IsDirty)
                {
                    item.IsDirty = false;
                    var isnew = _newitems.Contains(item);
                    if (!isnew)
                        _zone.QueryManager.NotifyBeginUpdate(item);
                    item.Index = i;
                    item.ShuffleIndex = shufflei;
                    updatedindices.Add(Tuple.Create(item.ItemId, item.ToTransportItemRecord()));
                    if (!isnew)
                        item.OnChanged();
                }

                // Tracks flagged dirty fire their own change notification, independent of whether
                // their item moved.
                foreach (var track in item.Tracks)
                {
                    if (track.IsDirty)
                    {
                        track.IsDirty = false;
                        track.OnChanged();
                    }
                }
            }

            // The first pass already set ShuffleIndex for every item it reached, so this pass acts
            // only on shuffle entries that pass did not settle; its changes are not added to
            // updatedindices.
            for (int i = 0; i < _shuffleitems.Count; i++)
            {
                var item = _shuffleitems[i];
                if (item.ShuffleIndex != i)
                {
                    item.IsDirty = false;
                    var isnew = _newitems.Contains(item);
                    if (!isnew)
                        _zone.QueryManager.NotifyBeginUpdate(item);
                    item.Index = i;
                    if (!isnew)
                        item.OnChanged();
                }
            }

            if (updatedindices.Count > 0)
                _zone.Database.PutQueueItems(updatedindices);

            // New items get this queue as owner and a single update notification, and the set is
            // emptied so the next batch starts clean.
            if (_newitems.Count > 0)
            {
                foreach (var item in _newitems)
                {
                    item.SetOwner(this);
                    _zone.QueryManager.NotifyBeginUpdate(item);
                }
                _newitems.Clear();
            }

            // The current flag moves from the previously current item to the new one, if any; both
            // sides handle null.
            var current = CurrentItem;
            if (current != _last_current)
            {
                if (_last_current != null)
                {
                    _last_current.SetIsCurrent(false);
                }
                if (current != null)
                {
                    current.SetIsCurrent(true);
                }
                _last_current = current;
            }

            // Changed fires once per settled batch.
            OnChanged();
        }

        /// <summary>
        /// Loop mode affects no state held here; marking dirty makes the next EndMutation recompute
        /// and fire Changed.
        /// </summary>
        internal void NotifyLoopSet()
        {
            Dirty();
        }

        internal int? Cursor { get { return _cursor; } }

        /// <summary>
        /// Looks the id up in the active list; an unknown id yields null and thus false.
        /// </summary>
        internal bool TrySetCursor(long itemid, int trackidx = 0)
        {
            var item = Items.FirstOrDefault(x => x.ItemId == itemid);

            return TrySetCursor(item, trackidx);
        }

        /// <summary>
        /// Returns false for a null item or a trackidx above the track count; a trackidx equal to
        /// the count is accepted. Dirty is called before the lookup. When the item is not in Items
        /// the result is still true, but the cursor, TrackIndex and database are left as they were.
        /// </summary>
        internal bool TrySetCursor(TransportItem item, int trackidx = 0)
        {
            if (item == null)
            {
                return false;
            }
            if (trackidx > item.Tracks.Count)
            {
                return false;
            }

            Dirty();

            var index = Items.IndexOf(item);
            if (index != -1)
            {
                _cursor = index;
                item.TrackIndex = trackidx;
                // Persisted as item id plus track index rather than list position, which lets Init
                // find the item again by id after reload.
                _zone.Database.SetCursor(item.ItemId, trackidx);
            }

            return true;
        }

        /// <summary>
        /// Null on an empty queue, with no cursor, or with the cursor at or past the end.
        /// </summary>
        public TransportItem CurrentItem
        {
            get
            {
                if (Items.Count == 0)
                    return null;

                if (_cursor.HasValue == false)
                    return null;

                if (_cursor.Value >= Items.Count)
                    return null;

                return Items[_cursor.Value];
            }
        }

        /// <summary>
        /// The item after the current one in the active order; null when the current item is last
        /// or there is none.
        /// </summary>
        public TransportItem NextItem
        {
            get
            {
                if (Items.Count == 0)
                    return null;

                if (_cursor.HasValue == false)
                    return null;

                if ((_cursor.Value + 1) >= Items.Count)
                    return null;

                return Items[_cursor.Value + 1];
            }
        }

        /// <summary>
        /// On enable, items up to and including the cursor keep their insertion order and only the
        /// rest are shuffled. For example, with 10 items and cursor 3, indices 0 to 3 stay and 4 to
        /// 9 are shuffled. On disable, the ordered list takes the shuffle list's prefix and then
        /// the remaining items in their original relative order. Either way the item at the cursor
        /// index is the same in both lists, so switching lists keeps it current; with no cursor the
        /// whole list counts as prefix.
        /// </summary>
        internal void NotifyShuffleChanged(bool shuffle)
        {
            Dirty();

            Log.WriteInfo("[transport] queue: shuffle " + (shuffle ? "enabled" : "disabled"));

            if (shuffle)
            {
                var startindex = _cursor == null ? Items.Count : _cursor.Value + 1;

                var pastitems = _ordereditems.Take(startindex).ToList();
                var futureitems = _ordereditems.Skip(startindex).ToList();

                TransportUtil.SmartShuffle(futureitems, Log);

                _shuffleitems.Replace(pastitems.Concat(futureitems));
            }
            else
            {
                var startindex = _cursor == null ? Items.Count : _cursor.Value + 1;

                var pastitems = _shuffleitems.Take(startindex).ToList();

                var back_set = _shuffleitems.Skip(startindex).ToSet();

                var futureitems = _ordereditems.Where(x => back_set.Contains(x)).ToList();

                _ordereditems.Replace(pastitems.Concat(futureitems));
            }
        }

        /// <summary>
        ///  returns false if there is no cursor, true otherwise
        /// </summary>
        /// <returns></returns>
        public bool AdvanceCursor()
        {
            // Dirty is called even when there is no cursor and nothing changes.
            Dirty();

            if (_cursor == null)
            {
                return false;
            }

            // The current item is removed and reinserted at the cursor index in both lists. In the
            // active list this leaves it where it was; in the other list it lands at the same
            // index, so a later shuffle switch finds it under the cursor.
            var current = CurrentItem;
            if (CurrentItem != null)
            {
                _ordereditems.Remove(current);
                _shuffleitems.Remove(current);

                _ordereditems.Insert((_cursor.Value), current);
                _shuffleitems.Insert((_cursor.Value), current);
            }

            // we were playing the last track?
            if (_cursor == Items.Count - 1)
            {
                _cursor = null;
                _zone.Database.DeleteCursor();
                return true;
            }
            // The next item keeps whatever TrackIndex it already has, and that pair is saved.
            _cursor = _cursor + 1;
            _zone.Database.SetCursor(CurrentItem.ItemId, CurrentItem.TrackIndex);

            return true;
        }

        /// <summary>
        /// The shuffle list's prefix up to and including the cursor is kept, and the new items are
        /// mixed into the remaining tail only; with no cursor the prefix is the whole list, so
        /// AddShuffled works on an empty tail.
        /// </summary>
        void _AddShuffled(IEnumerable<TransportItem> items)
        {
            var startindex = _cursor == null ? Items.Count : _cursor.Value + 1;

            var pastitems = _shuffleitems.Take(startindex).ToList();
            var futureitems = _shuffleitems.Skip(startindex).ToList();

            futureitems.AddShuffled(items);

            _shuffleitems.Replace(pastitems.Concat(futureitems));
        }

        public void InsertBefore(TransportItem item, bool shuffle_items = false)
        {
            InsertBefore(new[] { item }, shuffle_items);
        }

        /// <summary>
        /// Inserts at the cursor index, so the current item and everything after shift right while
        /// the cursor number stays, leaving the first inserted item under the cursor. With no
        /// cursor the items go at the end. When not shuffling them, the same index is used in the
        /// shuffle list.
        /// </summary>
        public void InsertBefore(IEnumerable<TransportItem> items, bool shuffle_items = false)
        {
            Dirty();

            var cursor = _cursor == null ? _ordereditems.Count : _cursor.Value;

            _ordereditems.InsertRange(cursor, items);

            if (shuffle_items)
                _AddShuffled(items);
            else
                _shuffleitems.InsertRange(cursor, items);

            _newitems.AddAll(items);
        }

        public void InsertFront(TransportItem item, bool shuffle_items = false)
        {
            InsertFront(new[] { item }, shuffle_items);
        }

        /// <summary>
        /// Inserts right after the current item, or at the end when there is no cursor. In that
        /// case the cursor moves to the item now at the insertion index of the active list; for
        /// example, with 5 items and no cursor, it points at index 5.
        /// </summary>
        public void InsertFront(IEnumerable<TransportItem> items, bool shuffle_items = false)
        {
            Dirty();

            var cursor = _cursor == null ? _ordereditems.Count : _cursor.Value + 1;

            _ordereditems.InsertRange(cursor, items);

            if (shuffle_items)
                _AddShuffled(items);
            else
                _shuffleitems.InsertRange(cursor, items);

            _newitems.AddAll(items);

            if (!_cursor.HasValue)
            {
                TrySetCursor(Items[cursor].ItemId, 0);
            }
        }

        /// <summary>
        /// Appends to the ordered list. The shuffle list gets either the first item followed by the
        /// shuffled rest (is_from_here) or all items shuffled. The return value is the item to
        /// start with: items[0] when the zone is not shuffling, otherwise the first one in the
        /// shuffle list's new tail. The cursor is not touched, and an empty sequence makes the
        /// index access throw.
        /// </summary>
        public TransportItem InsertEndForPlayNow(IEnumerable<TransportItem> eitems, bool is_from_here = false)
        {
            var items = eitems.ToList();

            Dirty();

            _ordereditems.AddRange(items);
            _newitems.AddAll(items);

            TransportItem ret;

            if (is_from_here)
            {
                var items_to_shuffle = items.Skip(1).ToList();
                items_to_shuffle.Shuffle();
                _shuffleitems.Add(items[0]);
                _shuffleitems.AddRange(items_to_shuffle);
                ret = items[0];
            }
            else
            {
                var items_to_shuffle = items.ToList();
                items_to_shuffle.Shuffle();
                _shuffleitems.AddRange(items_to_shuffle);
                ret = items_to_shuffle[0];
            }

            if (!_zone._shuffle)
            {
                return items[0];
            }
            return ret;
        }

        public void InsertEnd(TransportItem item, bool for_loop = false)
        {
            InsertEnd(new[] { item }, for_loop);
        }

        /// <summary>
        /// items is enumerated several times here, so it must yield the same items each time.
        /// for_loop appends to the shuffle list in the given order instead of mixing the items into
        /// the shuffle future.
        /// </summary>
        public void InsertEnd(IEnumerable<TransportItem> items, bool for_loop = false)
        {
            Dirty();

            _ordereditems.AddRange(items);

            if (for_loop)
            {
                _shuffleitems.AddRange(items);
            }
            else
            {
                _AddShuffled(items);
            }

            _newitems.AddAll(items);

            if (!_cursor.HasValue)
            {
                // Points the cursor at the first appended item; for example, 3 existing items plus
                // 2 new gives index 3.
                TrySetCursor(Items[Items.Count - items.Count()].ItemId, 0);
            }
        }

        private void _PlayFromHere(long item_id)
        {
            // if Radiance is active just don't change the track
            if (_zone._module.RadianceMeasurement != null)
            {
                return;
            }

            // An unknown id leaves playback unchanged.
            var item = Items.FirstOrDefault(x => x.ItemId == item_id);

            if (item != null)
            {
                _PlayFromHere((Zalsabex.Broker.Api.TransportTrack)item.Tracks.First());
            }
        }

        private void _PlayFromHere(Zalsabex.Broker.Api.TransportItem apiitem)
        {
            // if Radiance is active just don't change the track
            if (_zone._module.RadianceMeasurement != null)
            {
                return;
            }

            // Matches by reference against the API object rather than by item id.
            var item = Items.FirstOrDefault(x => (object)x == (object)apiitem);

            if (item != null)
            {
                _PlayFromHere((Zalsabex.Broker.Api.TransportTrack)item.Tracks.First());
            }
        }

        private void _PlayFromHere(Zalsabex.Broker.Api.TransportTrack apitrack)
        {
            // if Radiance is active just don't change the track
            if (_zone._module.RadianceMeasurement != null)
            {
                return;
            }

            // The lookup and playback run inside the callback given to the zone's source
            // selection.
            _zone._SelectSource(
                delegate
                {
                    TransportItem item;
                    int trackindex;

                    if (_FindTrack(apitrack, out item, out trackindex))
                    {
                        Dirty();

                        if (CurrentItem != null
                            && item != CurrentItem
                            && _zone._loop == LoopMode.Loop)
                        {
                            // Applies only in Loop mode when the target is a different item from
                            // the current one. For example, with current at index 2 and target at
                            // 5, copies of items 2, 3 and 4 get fresh ids, are reset, and are
                            // appended in order before the target plays.
                            var loopstartindex = Items.IndexOf(CurrentItem);
                            var loopendindex = Items.IndexOf(item);

                            if (loopendindex > loopstartindex)
                            {
                                // Because this track is in the future, we want to loop all the way into the future
                                // Insert copies of everything from the current track up to this track
                                // Play the copy

                                var items = new List<TransportItem>();
                                for (int i = loopstartindex; i < loopendindex; i++)
                                {
                                    var srcitem = Items[i];
                                    var newitem = srcitem.WithItemId(_zone.GetNextItemId());
                                    newitem.Reset();
                                    items.Add(newitem);
                                }

                                InsertEnd(items, for_loop: true);
                            }
                        }

                        // The original target item is played, not a copy, starting at the matched
                        // track.
                        _zone._PlayNow(item, trackindex);
                    }
                });
        }

        /// <summary>
        /// Searches the active list by reference; the first match wins and gives the item and the
        /// track's position within it. No match yields null and 0.
        /// </summary>
        private bool _FindTrack(Zalsabex.Broker.Api.TransportTrack apitrack, out TransportItem out_item, out int out_trackindex)
        {
            foreach (TransportItem item in Items)
            {
                var i = 0;
                foreach (TransportTrack track in item.Tracks)
                {
                    if ((object)apitrack == (object)track)
                    {
                        out_item = item;
                        out_trackindex = i;
                        return true;
                    }
                    i++;
                }
            }

            out_item = null;
            out_trackindex = 0;

            return false;
        }

        void Zalsabex.Broker.Api.Queue.GetItems(ResultCallback<IList<Zalsabex.Broker.Api.TransportItem>> cb_result)
        {
            Post(
                delegate (ClientContext clientcx)
                {
                    // The array is taken on the queue's side before posting back, so the caller
                    // holds a snapshot that later mutations do not change.
                    var items = Items.ToArray();
                    clientcx.Post(
                        delegate
                        {
                            cb_result(items);
                        });
                });
        }

        /// <summary>
        /// Dirty and clearing the undo state happen before validation, so a rejected move still
        /// does both. Items not in the queue are silently dropped from the move. Only the active
        /// list is reordered; the other list keeps its order. Moved items are reinserted as a block
        /// in their given order.
        /// </summary>
        private void _MoveItems(IEnumerable<Zalsabex.Broker.Api.TransportItem> eitems, InsertionPoint insertionpoint, Zalsabex.Broker.Api.TransportItem relative_to_item, ResultCallback cb_result)
        {
            var wasplaying = CurrentItem;

            Dirty();

            _zone._ClearUndoState();

            var qitems = eitems.Select(x => (TransportItem)x).Where(x => Items.Contains(x)).ToList();
            var qitemset = qitems.ToSet();

            if (relative_to_item != null && !Items.Contains(relative_to_item))
            {
                Debug.WriteCritical("[queue] tried to move items relative to unknown item");
                cb_result(Base.Status.InvalidArgument);
                return;
            }
            else if (relative_to_item != null && qitemset.Contains(relative_to_item))
            {
                Debug.WriteCritical("[queue] tried to move items relative to an item being moved");
                cb_result(Base.Status.InvalidArgument);
                return;
            }
            else
            {
                Items.RemoveAll(x => qitemset.Contains(x));

                var relativEindex = -1;
                if (relative_to_item != null)
                {
                    // The index is taken after the removal, so it refers to the shortened list;
                    // for example, a relative item at index 4 with After inserts the block at 5.
                    relativEindex = Items.IndexOf((TransportItem)relative_to_item);
                    if (relativEindex == -1)
                    {
                        // relative_to_item was checked to be in Items and not among the moved
                        // items, so it is still present after the removal.
                        throw new InvalidOperationException();
                    }
                }

                switch (insertionpoint)
                {
                    case InsertionPoint.Beginning:
                        Items.InsertRange(0, qitems);
                        break;
                    case InsertionPoint.After:
                        Items.InsertRange(relativEindex + 1, qitems);
                        break;
                    case InsertionPoint.Before:
                        Items.InsertRange(relativEindex, qitems);
                        break;
                    case InsertionPoint.End:
                        Items.InsertRange(Items.Count, qitems);
                        break;
                    default:
                        throw new InvalidOperationException();
                }

                if (wasplaying != null)
                {
                    // Moves shift positions, so the cursor is re-found by the previously current
                    // item and its track index.
                    TrySetCursor(wasplaying, wasplaying.TrackIndex);
                }

                // check again in case we were stopped and just started playing
                if (_cursor == null && insertionpoint == InsertionPoint.End)
                {
                    // Points the cursor at the first moved item, which the End case placed at
                    // Count minus the moved count.
                    TrySetCursor(Items[Items.Count - qitems.Count].ItemId, 0);
                }

                cb_result(Status.Success);
            }
        }

        /// <summary>
        /// Clear all stuff after the current song -- delete from queue and history
        /// </summary>
        internal void ClearFuture(bool isplaying)
        {
            // Removal starts after the current item when playing and at the current item when not;
            // for example, with cursor 2, 6 items and isplaying, indices 3 to 5 go. With no cursor
            // nothing is removed.
            Log.WriteDebug("ClearFuture(isplaying={0} cursor={1})", isplaying, _cursor);
            var itemstoremove = new List<Zalsabex.Broker.Api.TransportItem>();
            for (int i = (_cursor ?? Items.Count) + (isplaying ? 1 : 0); i < Items.Count; i++)
            {
                itemstoremove.Add(Items[i]);
            }
            _RemoveItems(itemstoremove);
        }

        internal bool HasFuture(bool isplaying)
        {
            // Uses the same start index as ClearFuture, so it is true exactly when ClearFuture
            // would remove something.
            if ((_cursor ?? Items.Count) + (isplaying ? 1 : 0) < Items.Count)
            {
                Log.WriteDebug("HasFuture({0}) => true", isplaying);
                return true;
            }

            Log.WriteDebug("HasFuture({0}) => false", isplaying);
            return false;
        }

        internal void RemoveAll(bool for_replace = false)
        {
            // for_replace is passed through; when true, the zone's undo state is kept.
            Log.WriteDebug($"RemoveAll ({Items.Count} items)");

            // clone the items because _RemoveItems edits Items, so we can't
            // pass Items itself while it is being enumerated
            _RemoveItems(Items.Select(x => (TransportItem)x).ToList(), for_replace: for_replace);
        }

        private void _RemoveItems(IEnumerable<Zalsabex.Broker.Api.TransportItem> items, bool for_replace = false)
        {
            Log.WriteDebug("Remove({0} items, for_replace={1})", items.Count(), for_replace);

            Dirty();

            // Captured before any removal so playback can be stopped if the current item goes.
            var wasplaying = CurrentItem;

            if (!for_replace)
                _zone._ClearUndoState();

            var toremove = items.Select(x => (TransportItem)x).ToSet();
            var items_removed_ids = new List<long>();

            // The list that is not active; it is filtered once after the loop.
            var remainingitems = Items == _shuffleitems ? _ordereditems : _shuffleitems;

            for (int i = 0; i < Items.Count; i++)
            {
                var item = Items[i];
                if (toremove.Contains(item))
                {
                    if (wasplaying == item)
                    {
                        _zone._Stop(true);
                    }
                    _NotifyRemoved(item);
                    // Only removals strictly before the cursor shift it down. For example, with
                    // cursor 4, removing indices 1 and 3 leaves cursor 2. Removing the current
                    // item itself leaves the cursor on the item that follows.
                    if (_cursor != null && i < _cursor.Value)
                        _cursor = _cursor.Value - 1;

                    // i is decremented so the item that slides into this slot is examined next.
                    Items.RemoveAt(i--);
                    items_removed_ids.Add(item.ItemId);
                }
            }

            remainingitems.RemoveAll(x => toremove.Contains(x));

            // Removed items are deleted by id from both history and the database.
            _zone.History.DeleteHistoryItems(items_removed_ids);

            _zone.Database.DeleteQueueItems(items_removed_ids);

            if (Items.Count == 0)
            {
                _cursor = null;
                _zone.Database.DeleteCursor();
            }
            else if (_cursor < 0)
            {
                // Otherwise, a remaining current item is saved again with its track index, and a
                // cursor left past the end is cleared along with the saved cursor.
                TrySetCursor(Items.First(), 0);
            }
            else if (CurrentItem != null)
            {
                TrySetCursor(CurrentItem, CurrentItem.TrackIndex);
            }
            else
            {
                _cursor = null;
                _zone.Database.DeleteCursor();
            }

            Debug.WriteInfo("after removeall ordered count {0} shuffle count {1}", _ordereditems.Count, _shuffleitems.Count);
        }

        public int? CurrentItemIndex
        {
            get
            {
                // Read is given a lambda over the instance rather than returning _cursor directly.
                return Read(self => self._cursor);
            }
        }

        void _NotifyRemoved(TransportItem item)
        {
            // Ownership is dropped before the update notification goes out.
            item.Disown();
            _zone.QueryManager.NotifyBeginUpdate(item);
        }

        internal void Dirty()
        {
            if (_dirty)
                return;

            // WriteBarrier is reached only on the first Dirty of a batch, before anything is
            // changed; the zone is flagged too.
            WriteBarrier();
            _dirty = true;
            _zone.Dirty();
        }

        internal void NotifyTrackUpdated()
        {
            Dirty();
        }

        public Zalsabex.Broker.Api.Zone Zone { get { return _zone; } }

        /// <summary>
        /// These API getters return the cached values as of the last EndMutation.
        /// </summary>
        int Zalsabex.Broker.Api.Queue.LengthSeconds { get { return Read(self => self._apilengthseconds); } }
        int Zalsabex.Broker.Api.Queue.Count { get { return Read(self => self._apicount); } }
        int Zalsabex.Broker.Api.Queue.LengthSecondsRemaining { get { return Read(self => self._apilengthsecondsremaining); } }
        int Zalsabex.Broker.Api.Queue.TrackCountRemaining { get { return Read(self => self._apicountremaining); } }

        internal List<TransportItem> Items
        {
            // Chosen on each access from the zone's flag; a reference kept across a flag change
            // still points at the old list.
            get { return _zone._shuffle ? _shuffleitems : _ordereditems; }
        }

        internal bool IsEmpty => Items.Count == 0;

        void Zalsabex.Broker.Api.Queue.Play(Zalsabex.Broker.Api.TransportTrack track)
        {
            // Play and PlayFromHere route to the same internal methods.
            Post(
                delegate (ClientContext clientcx)
                {
                    _PlayFromHere(track);
                });
        }

        void Zalsabex.Broker.Api.Queue.Play(Zalsabex.Broker.Api.TransportItem item)
        {
            Post(
                delegate (ClientContext clientcx)
                {
                    _PlayFromHere(item);
                });
        }

        void Zalsabex.Broker.Api.Queue.PlayFromHere(long item_id)
        {
            Post(
                delegate (ClientContext clientcx)
                {
                    _PlayFromHere(item_id);
                });
        }

        void Zalsabex.Broker.Api.Queue.PlayFromHere(Zalsabex.Broker.Api.TransportTrack track)
        {
            Post(
                delegate (ClientContext clientcx)
                {
                    _PlayFromHere(track);
                });
        }

        void Zalsabex.Broker.Api.Queue.PlayFromHere(Zalsabex.Broker.Api.TransportItem item)
        {
            Post(
                delegate (ClientContext clientcx)
                {
                    _PlayFromHere(item);
                });
        }

        void Zalsabex.Broker.Api.Queue.RemoveAll()
        {
            Post(
                delegate (ClientContext clientcx)
                {
                    RemoveAll();
                });
        }

        void Zalsabex.Broker.Api.Queue.RemoveItems(IEnumerable<Zalsabex.Broker.Api.TransportItem> items)
        {
            Post(
                delegate (ClientContext clientcx)
                {
                    _RemoveItems(items);
                });
        }

        void Zalsabex.Broker.Api.Queue.MoveItems(IEnumerable<Zalsabex.Broker.Api.TransportItem> items, InsertionPoint insertionpoint, Zalsabex.Broker.Api.TransportItem relative_to_item, ResultCallback cb_done)
        {
            Post(
                delegate (ClientContext clientcx)
                {
                    _MoveItems(
                        items,
                        insertionpoint,
                        relative_to_item,
                        delegate (Result result)
                        {
                            // A null cb_done is allowed; the result is otherwise delivered on the
                            // client's context.
                            if (cb_done != null)
                                clientcx.Post(delegate { cb_done(result); });
                        }
                    );
                });
        }

        void Zalsabex.Broker.Api.Queue.ItemsQuery(ResultCallback<Query<Zalsabex.Broker.Api.TransportItem>> cb_result)
        {
            // Read before posting, so the identity is the caller's rather than whatever is current
            // when the delegate runs.
            var conn = ConnectionIdentity.Current;

            Post(
                delegate (ClientContext clientcx)
                {
                    // The query is handed to the zone's query manager, which receives the item
                    // notifications sent from EndMutation and _RemoveItems.
                    var query = new Query<TransportItem, Zalsabex.Broker.Api.TransportItem, TransportThread>(new QueueItemsQuery(this), conn);
                    _zone.QueryManager.Manage(query);

                    clientcx.Post(delegate { cb_result(query); });
                });
        }

        private void OnChanged()
        {
            FireEvent(ChangedEvent, h => h(this));
        }

        event System.Action<Zalsabex.Broker.Api.Queue> Zalsabex.Broker.Api.Queue.Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }

        /// <summary>
        /// Empties the collections and releases their capacity, and clears the cursor and last
        /// current item without notifying anyone or touching the database.
        /// </summary>
        public void Dispose()
        {
            _ordereditems.Clear();
            _ordereditems.TrimExcess();

            _shuffleitems.Clear();
            _shuffleitems.TrimExcess();

            _newitems.Clear();
            _newitems.TrimExcess();

            _last_current = null;

            _cursor = null;
        }
    }
}
