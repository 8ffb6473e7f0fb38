/*
 * Keeps an ordered queue of pending edits to one playlist held by an outside music service, and
 * pushes them to that service one at a time. Insert, remove and move edits become per-service work
 * items, split into chunks of at most fifty tracks for two services, while the third service gets
 * one item that replaces the whole track list. Each item can also replay its edit on a plain track
 * list, so the queue keeps a local copy of what the service should hold without fetching it again.
 * Draining runs on the media thread only after the broker's load status reports ready and the
 * service's current track list is known; afterwards the playlist is synced, and the queue is
 * removed once it is empty. The queue and its last known service list can be saved as a data
 * message and rebuilt through the second constructor.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Base;


namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// Per-playlist owner of the pending edits; it gives itself up through the playlist's
    /// RemoveSyncQueue when draining finishes or the service state cannot be reconciled.
    /// </summary>
    public class PlaylistSyncQueue
    {
        /// <summary>
        /// Builds an empty queue for a playlist that has no saved queue. The service's track list
        /// is read from the playlist's media file and becomes the current service state; because no
        /// expected state is set, the load-status handler later accepts that list without comparing
        /// it to anything.
        /// </summary>
        public PlaylistSyncQueue(State state, Playlist playlist)
        {
            Log.WriteDebug("new PlaylistSyncQueue created from playlist for " + playlist.ToString() + ", filekey: " + playlist.FileKey + ", filekeysooid: " + playlist.FileKeySooid);

            _queue = new Queue<PlaylistSyncQueueItem>();
            _state = state;
            _playlist = playlist;
            // The callback may run after the constructor returns. _Spin does nothing until
            // _current_service_state is set here. A manual playlist connected to a stream has no
            // storage location, so there is no service state to fetch for it.
            if (_playlist.StorageBackendId is Guid storagebackendid)
                _state.Storage.GetStorageBackendById(storagebackendid).GetMediaFiles(new[] { (Sooid)_playlist.FileKeySooid }, (files =>
                {
                    Log.WriteDebug($"constructor, got media file for playlist {_playlist}, files count: {files.Count}");
                    var file = files.FirstOrDefault();
                    // With no media file the service list stays unknown, so _Spin stays idle for
                    // this queue.
                    if (file is not null)
                    {
                        // Each line of the playlisttracks tag is decoded as one track id; empty
                        // lines are skipped.
                        _current_service_state = file.Tags.First("playlisttracks").Split(_playlisttracksseparators, StringSplitOptions.RemoveEmptyEntries).Select(x => Sooid.Decode(x)).ToList();
                        _Spin();
                    }
                }));
            _expected_service_state = null;

            _state.LoadStatus.Changed += ev_loadstatus_changed;

            // Calling the handler once with the present status lets a queue created while the
            // broker is already ready start at once; _last_brokerready starts false, so only a
            // ready status does anything here.
            ev_loadstatus_changed(_state.LoadStatus);
        }

        /// <summary>
        /// Rebuilds a queue saved by ToDataMessage. Each saved item is replayed through the public
        /// Queue methods, which also mark the playlist dirty and call _Spin; _Spin returns at once
        /// here because the ready flag is still false and no current service state exists yet. Like
        /// those methods, this constructor must run on the media thread.
        /// </summary>
        public PlaylistSyncQueue(State state, Playlist playlist, LoadPlaylistSyncQueue syncqueue)
        {
            Log.WriteDebug("new PlaylistSyncQueue created from db load for " + playlist.ToString());

            _queue = new Queue<PlaylistSyncQueueItem>();
            _state = state;
            _playlist = playlist;

            foreach (var item in syncqueue.Items)
            {
                if (item.Op == LoadPlaylistSyncQueueOp.Insert)
                {
                    if(item.InsertIndex.HasValue)
                        this.QueueInsert(state, item.InsertIndex.Value, null, item.InsertItems);
                }
                else if (item.Op == LoadPlaylistSyncQueueOp.Remove)
                {
                    this.QueueRemove(state, item.ItemsBeforeOp, null, item.RemoveIndices);
                }
                else if (item.Op == LoadPlaylistSyncQueueOp.Move)
                {
                    if (item.InsertIndex.HasValue)
                        this.QueueMove(state, item.ItemsBeforeOp, null, item.InsertIndex.Value, item.RemoveIndices[0]);
                }
                else if (item.Op == LoadPlaylistSyncQueueOp.Update)
                {
                    // An update item keeps the whole track list in InsertItems, so that list is
                    // passed as the list after the operation, which is the argument QueueInsert
                    // uses on its whole-list path.
                    this.QueueInsert(state, 0, item.InsertItems, null);
                }
            }
            // The saved service list becomes the expected state, which the load-status handler
            // compares with the service's actual list once the broker is ready.
            _expected_service_state = syncqueue.ServiceState.ToList();

            _state.LoadStatus.Changed += ev_loadstatus_changed;

            ev_loadstatus_changed(_state.LoadStatus);
        }


        /// <summary>
        /// Acts only when readiness flips, so repeated status events with the same outcome do
        /// nothing. Ready means the playlist has a storage backend and none of the startup,
        /// loading, failure, upgrade, cleanup, corruption or storage-unavailable flags is set.
        /// </summary>
        void ev_loadstatus_changed(Zalsabex.Broker.Api.LoadStatus status)
        {
            Log.WriteDebug("ev_loadstatus_changed, " + status.IsStartup + " " + status.IsTransportLoading + " " + status.IsLibraryLoading + " " + status.IsLibraryLoadFailed + " " + status.IsLibraryLoadIncompatible + " " + status.IsLibraryUpgradingDatabase + " " + status.IsLibraryCleaningDatabase + " " + status.IsDatabaseCorrupt + " " + status.IsDatabaseStorageUnavailable);
            var storagebackend = _playlist.StorageBackendId is Guid storagebackendid ? _state.Storage.GetStorageBackendById(storagebackendid) : null;
            var brokerready = storagebackend is not null && !status.IsStartup && !status.IsTransportLoading && !status.IsLibraryLoading && !status.IsLibraryLoadFailed && !status.IsLibraryLoadIncompatible && !status.IsLibraryUpgradingDatabase && !status.IsLibraryCleaningDatabase && !status.IsDatabaseCorrupt && !status.IsDatabaseStorageUnavailable;
            if (brokerready == _last_brokerready)
                return;

            _last_brokerready = brokerready;

            // Only a queue with an expected state, such as a rebuilt one, fetches the service list
            // here and checks it before draining resumes.
            if (_expected_service_state is not null && brokerready)
            {
                storagebackend.GetMediaFiles(new[] { (Sooid)_playlist.FileKeySooid }, (files =>
                {
                    Log.WriteDebug($"ev_loadstatus_changed, got media file for playlist {_playlist}");
                    var file = files.FirstOrDefault();
                    if (file is not null)
                    {
                        var service_state = file.Tags.First("playlisttracks").Split(_playlisttracksseparators, StringSplitOptions.RemoveEmptyEntries).Select(x => Sooid.Decode(x)).ToList();

                        // An empty expected list skips the check, and the fetched list is adopted
                        // as is. When the lists differ, the oldest queued item is taken off; if
                        // there is none, or if applying it to the fetched list changes that list,
                        // the queue is dropped from the playlist and no draining follows.
                        if (_expected_service_state.Count > 0 && !_expected_service_state.SequenceEqual(service_state))
                        {
                            if (!_queue.TryDequeue(out PlaylistSyncQueueItem item))
                            {
                                _queue.Clear();
                                _playlist.RemoveSyncQueue();
                                return;
                            }

                            _expected_service_state = item.Apply(service_state);
                            if (!_expected_service_state.SequenceEqual(service_state))
                            {
                                _queue.Clear();
                                _playlist.RemoveSyncQueue();
                                return;
                            }
                        }

                        // The fetched list replaces any state read by the first constructor, and
                        // draining restarts from it.
                        _current_service_state = service_state;
                        _Spin();
                    }
                }));
            }

            // Also runs when the broker turns not ready or no fetch is made; _Spin then either
            // exits or drains from the state already known.
            _Spin();
        }

        /// <summary>
        /// Connects the playlist to the stream the token names and runs what is queued.
        /// </summary>
        public void OnConnect(State state, Sooid streamtoken)
        {
            _playlist.SetStreamToken(streamtoken);
            _Spin();
        }

        /// <summary>
        /// Ends the playlist's stream: the token goes and the queue with its pending work is dropped.
        /// </summary>
        public void OnDisconnect(State state)
        {
            _playlist.SetStreamToken(null);
            _playlist.RemoveSyncQueue();
        }

        /// <summary>
        /// Empties the queue and turns draining off for the rest of this object's life, since only
        /// this method sets the flag. A loop already running ends after its current item because
        /// its next peek finds nothing, and that run's delayed sync still takes place.
        /// </summary>
        public void Clear()
        {
            _isdisabled = true;
            _queue.Clear();
        }

        /// <summary>
        /// Separator between the encoded track ids inside the playlisttracks tag.
        /// </summary>
        readonly static char[] _playlisttracksseparators = new[] { '\n' };
        readonly Queue<PlaylistSyncQueueItem> _queue;
        readonly State _state;
        readonly Playlist _playlist;
        /// <summary>
        /// Taken with a zero timeout in _Spin so that only one drain loop runs; a second call
        /// returns at once and leaves newly queued items to the loop already running.
        /// </summary>
        readonly SemaphoreSlim _sem = new(1, 1);
        /// <summary>
        /// The current state is the list the service is believed to hold; it is advanced by Apply
        /// after each successful item and is null until first read, which keeps _Spin idle. The
        /// expected state is a saved list that is checked against the service once the broker is
        /// ready.
        /// </summary>
        List<Sooid> _current_service_state, _expected_service_state;
        bool _last_brokerready;
        bool _isdisabled;
        /// <summary>
        /// Largest number of tracks in one insert item, or of indices in one remove item.
        /// </summary>
        readonly int _partition_size = 50;
        /// <summary>
        /// First wait in milliseconds before retrying after a network error; it doubles with each
        /// retry and is reset after each success.
        /// </summary>
        readonly int _initial_delay = 100;
        /// <summary>
        /// Counts drain runs; the delayed sync at the end of _Spin proceeds only if no later run
        /// started during its wait.
        /// </summary>
        int _spin_seq;
        readonly static Zalsabex.Logging.Logger Log = Playlist.Log.WithPrefix("syncqueue").WithDebugFlag("playlistsyncdebug");

        /// <summary>
        /// Includes the item currently being run, since an item is dequeued only after it succeeds.
        /// </summary>
        public int Count => _queue.Count;

        // Queue ops ////////////
        abstract class PlaylistSyncQueueItem
        {
            public PlaylistSyncQueueItem(State state)
            {
                State = state;
            }

            public virtual Task<Result> Run()
            {
                return Imp();
            }

            protected State State { get; private set; }
            protected abstract Task<Result> Imp();

            public abstract List<Sooid> Apply(List<Sooid> before_state);

            public abstract MusicDb.PlaylistSyncQueueItem ToDataMessage();
        }

        /// <summary>
        /// Inserts one block of tracks at a single index; the service call is left to the
        /// subclasses.
        /// </summary>
        abstract class InsertItem : PlaylistSyncQueueItem
        {
            protected readonly Sooid _filekeysooid;
            protected readonly int _insertidx;
            protected readonly IList<Sooid> _trackidstoinsert;

            public InsertItem(State state, Sooid filekeysooid, int insertidx, IList<Sooid> trackidstoinsert) : base(state)
            {
                _filekeysooid = filekeysooid;
                _insertidx = insertidx;
                _trackidstoinsert = trackidstoinsert;
            }

            /// <summary>
            /// Works on a copy, so the caller's list is left as it was. Example: [a,b] with index 1
            /// and [x,y] gives [a,x,y,b]. An index past the end of the list throws.
            /// </summary>
            public override List<Sooid> Apply(List<Sooid> before_state)
            {
                var after_state = new List<Sooid>(before_state);
                after_state.InsertRange(_insertidx, _trackidstoinsert);
                return after_state;
            }

            public override MusicDb.PlaylistSyncQueueItem ToDataMessage()
            {
                MusicDb.PlaylistSyncQueueItem rv = new();
                rv.Op = MusicDb.PlaylistSyncQueueOp.Insert;
                rv.InsertIndex = _insertidx;
                rv.InsertItems = _trackidstoinsert.ToList();
                return rv;
            }
        }

        class TidalInsertItem : InsertItem
        {
            public TidalInsertItem(State state, Sooid filekeysooid, int insertidx, IList<Sooid> trackidstoinsert) : base(state, filekeysooid, insertidx, trackidstoinsert)
            {
                Log.WriteDebug($"new TidalInsertItem for playlist with filekey {filekeysooid}");
            }

            /// <summary>
            /// Turns the callback-based service call into a task that completes with the callback's
            /// result; _Spin awaits it before it touches the next item.
            /// </summary>
            protected override Task<Result> Imp()
            {
                var tcs = new TaskCompletionSource<Result>();
                State.Tidal.InsertItemsToPlaylist(_filekeysooid, _insertidx, _trackidstoinsert, false, new ResultCallback((result) =>
                {
                    tcs.SetResult(result);
                }));
                return tcs.Task;
            }
        }

        class KKBoxInsertItem : InsertItem
        {
            public KKBoxInsertItem(State state, Sooid filekeysooid, int insertidx, IList<Sooid> trackidstoinsert) : base(state, filekeysooid, insertidx, trackidstoinsert)
            {
            }

            /// <summary>
            /// Same callback-to-task wrapping as the Tidal insert, made against the KKBox client.
            /// </summary>
            protected override Task<Result> Imp()
            {
                var tcs = new TaskCompletionSource<Result>();
                State.KKBox.InsertItemsToPlaylist(_filekeysooid, _insertidx, _trackidstoinsert, new ResultCallback((result) =>
                {
                    tcs.SetResult(result);
                }));
                return tcs.Task;
            }
        }

        /// <summary>
        /// Removes tracks by index. _existing_sooids is the track list as it stood before the whole
        /// removal, and it is passed unchanged to the service call.
        /// </summary>
        abstract class RemoveItem : PlaylistSyncQueueItem
        {
            protected readonly Sooid _filekeysooid;
            protected readonly IList<Sooid> _existing_sooids;
            protected readonly IList<int> _indicestoremove;

            public RemoveItem(State state, Sooid filekeysooid, IList<Sooid> existing_sooids, IList<int> indicestoremove) : base(state)
            {
                _filekeysooid = filekeysooid;
                _existing_sooids = existing_sooids;
                _indicestoremove = indicestoremove;
            }

            /// <summary>
            /// Removes in the stored order, which QueueRemove makes descending so that each removal
            /// leaves the remaining indices valid. Example: [a,b,c,d] with [3,1] removes d and then
            /// b, leaving [a,c]; ascending [1,3] would throw at 3 because the list has shrunk to
            /// three items.
            /// </summary>
            public override List<Sooid> Apply(List<Sooid> before_state)
            {
                var after_state = new List<Sooid>(before_state);
                foreach (var idx in _indicestoremove)
                {
                    after_state.RemoveAt(idx);
                }
                return after_state;
            }

            public override MusicDb.PlaylistSyncQueueItem ToDataMessage()
            {
                MusicDb.PlaylistSyncQueueItem rv = new();
                rv.Op = MusicDb.PlaylistSyncQueueOp.Remove;
                rv.RemoveIndices = _indicestoremove.ToList();
                rv.ItemsBeforeOp = _existing_sooids.ToList();
                return rv;
            }
        }

        class TidalRemoveItem : RemoveItem
        {
            public TidalRemoveItem(State state, Sooid filekeysooid, IList<Sooid> existing_sooids, IList<int> indicestoremove) : base(state, filekeysooid, existing_sooids, indicestoremove)
            {
            }

            /// <summary>
            /// Same task wrapping as the inserts, this time for a Tidal removal.
            /// </summary>
            protected override Task<Result> Imp()
            {
                var tcs = new TaskCompletionSource<Result>();
                State.Tidal.RemoveItemsFromPlaylist(_filekeysooid, _existing_sooids, _indicestoremove, false, new ResultCallback((result) =>
                {
                    tcs.SetResult(result);
                }));
                return tcs.Task;
            }
        }

        class KKBoxRemoveItem : RemoveItem
        {
            public KKBoxRemoveItem(State state, Sooid filekeysooid, IList<Sooid> existing_sooids, IList<int> indicestoremove) : base(state, filekeysooid, existing_sooids, indicestoremove)
            {
            }

            protected override Task<Result> Imp()
            {
                var tcs = new TaskCompletionSource<Result>();
                State.KKBox.RemoveItemsFromPlaylist(_filekeysooid, _existing_sooids, _indicestoremove, new ResultCallback((result) =>
                {
                    tcs.SetResult(result);
                }));
                return tcs.Task;
            }
        }

        /// <summary>
        /// Moves one track from one index to another, and carries the list as it stood before the
        /// move.
        /// </summary>
        abstract class MoveItem : PlaylistSyncQueueItem
        {
            protected readonly Sooid _filekeysooid;
            protected readonly IList<Sooid> _existing_sooids;
            protected readonly int _insertidx, _removeidx;

            public MoveItem(State state, Sooid filekeysooid, IList<Sooid> existing_sooids, int insertidx, int removeidx) : base(state)
            {
                _filekeysooid = filekeysooid;
                _existing_sooids = existing_sooids;
                _insertidx = insertidx;
                _removeidx = removeidx;
            }

            /// <summary>
            /// The insert index counts positions after the removal. Example: [a,b,c,d] with remove
            /// 0 and insert 2 first gives [b,c,d], then [b,c,a,d].
            /// </summary>
            public override List<Sooid> Apply(List<Sooid> before_state)
            {
                var after_state = new List<Sooid>(before_state);
                var track_to_move = after_state[_removeidx];
                after_state.RemoveAt(_removeidx);
                after_state.Insert(_insertidx, track_to_move);
                return after_state;
            }

            /// <summary>
            /// The single remove index is saved as a one-element list, which the second constructor
            /// reads back as RemoveIndices[0].
            /// </summary>
            public override MusicDb.PlaylistSyncQueueItem ToDataMessage()
            {
                MusicDb.PlaylistSyncQueueItem rv = new();
                rv.Op = MusicDb.PlaylistSyncQueueOp.Move;
                rv.InsertIndex = _insertidx;
                rv.RemoveIndices = new[] { _removeidx };
                rv.ItemsBeforeOp = _existing_sooids.ToList();
                return rv;
            }
        }

        class TidalMoveItem : MoveItem
        {
            public TidalMoveItem(State state, Sooid filekeysooid, IList<Sooid> existing_sooids, int insertidx, int removeidx) : base(state, filekeysooid, existing_sooids, insertidx, removeidx)
            {
            }

            protected override Task<Result> Imp()
            {
                var tcs = new TaskCompletionSource<Result>();
                State.Tidal.MoveItemsInPlaylist(_filekeysooid, _existing_sooids, _insertidx, _removeidx, false, new ResultCallback((result) =>
                {
                    tcs.SetResult(result);
                }));
                return tcs.Task;
            }
        }

        class KKBoxMoveItem : MoveItem
        {
            public KKBoxMoveItem(State state, Sooid filekeysooid, IList<Sooid> existing_sooids, int insertidx, int removeidx) : base(state, filekeysooid, existing_sooids, insertidx, removeidx)
            {
            }

            protected override Task<Result> Imp()
            {
                var tcs = new TaskCompletionSource<Result>();
                State.KKBox.MoveItemsInPlaylist(_filekeysooid, _existing_sooids, _insertidx, _removeidx, new ResultCallback((result) =>
                {
                    tcs.SetResult(result);
                }));
                return tcs.Task;
            }
        }

        /// <summary>
        /// Sends the service's whole track list in one call instead of describing an edit, so Apply
        /// ignores the old list and returns a copy of the stored one.
        /// </summary>
        class QobuzUpdateItem : PlaylistSyncQueueItem
        {
            readonly Sooid _filekeysooid;
            readonly IList<Sooid> _trackidsafterinsert;

            public QobuzUpdateItem(State state, Sooid filekeysooid, IList<Sooid> trackidsafterinsert) : base(state)
            {
                _filekeysooid = filekeysooid;
                _trackidsafterinsert = trackidsafterinsert;
            }

            public override List<Sooid> Apply(List<Sooid> before_state)
            {
                return _trackidsafterinsert.ToList();
            }

            protected override Task<Result> Imp()
            {
                var tcs = new TaskCompletionSource<Result>();
                State.Qobuz.UpdatePlaylistTracks(_filekeysooid, _trackidsafterinsert, false, new ResultCallback((result) =>
                {
                    tcs.SetResult(result);
                }));
                return tcs.Task;
            }

            /// <summary>
            /// Saved with the Update op and the full list in InsertItems; the second constructor
            /// passes that list back as the list after the operation.
            /// </summary>
            public override MusicDb.PlaylistSyncQueueItem ToDataMessage()
            {
                MusicDb.PlaylistSyncQueueItem rv = new();
                rv.Op = MusicDb.PlaylistSyncQueueOp.Update;
                rv.InsertItems = _trackidsafterinsert.ToList();
                return rv;
            }
        }

        /// <summary>
        /// Queues an insert and starts draining. The whole-list service gets one update item built
        /// from itemsafterop; the other two get one item per chunk of toinsert. The index advances
        /// by fifty after each chunk, so chunks of 50, 50 and 20 starting at index 10 go to 10, 60
        /// and 110, back to back. A playlist type that matches no branch queues nothing but is
        /// still marked dirty.
        /// </summary>
        public void QueueInsert(State state, int insertidx, IList<Sooid> itemsafterop, IList<Sooid> toinsert)
        {
            Log.WriteDebug("QueueInsert for " + _playlist.ToString());
            _state.MediaThread.Check();
            if (_playlist.Type == Zalsabex.Broker.Api.PlaylistType.Qobuz)
            {
                _queue.Enqueue(new QobuzUpdateItem(state, (Sooid)_playlist.FileKeySooid, itemsafterop));
            }
            else
            {
                foreach (var items in toinsert.Partition(_partition_size))
                {
                    if (_playlist.Type == Zalsabex.Broker.Api.PlaylistType.Tidal)
                    {
                        _queue.Enqueue(new TidalInsertItem(state, (Sooid)_playlist.FileKeySooid, insertidx, items));
                    }
                    else if (_playlist.Type == Zalsabex.Broker.Api.PlaylistType.KKBox)
                    {
                        _queue.Enqueue(new KKBoxInsertItem(state, (Sooid)_playlist.FileKeySooid, insertidx, items));
                    }
                    insertidx += _partition_size;
                }
            }
            _playlist.Dirty(true);
            _Spin();
        }

        /// <summary>
        /// Queues a removal. The whole-list service gets an update from itemsafterop; the others
        /// get items of up to fifty indices each, taken from the highest index down, and every item
        /// carries the same pre-removal list.
        /// </summary>
        public void QueueRemove(State state, IList<Sooid> existing_sooids, IList<Sooid> itemsafterop, IList<int> removedindices_ascending)
        {
            Log.WriteDebug("QueueRemove for " + _playlist.ToString());
            _state.MediaThread.Check();
            if (_playlist.Type == Zalsabex.Broker.Api.PlaylistType.Qobuz)
            {
                _queue.Enqueue(new QobuzUpdateItem(state, (Sooid)_playlist.FileKeySooid, itemsafterop));
            }
            else
            {
                // iterate over removed items in descending order of idx
                foreach (var items in removedindices_ascending.Reverse().Chunk(_partition_size))
                {
                    if (_playlist.Type == Zalsabex.Broker.Api.PlaylistType.Tidal)
                    {
                        _queue.Enqueue(new TidalRemoveItem(state, (Sooid)_playlist.FileKeySooid, existing_sooids, items));
                    }
                    else if (_playlist.Type == Zalsabex.Broker.Api.PlaylistType.KKBox)
                    {
                        _queue.Enqueue(new KKBoxRemoveItem(state, (Sooid)_playlist.FileKeySooid, existing_sooids, items));
                    }
                }
            }
            _playlist.Dirty(true);
            _Spin();
        }

        /// <summary>
        /// Queues a move of exactly one track, so nothing needs chunking.
        /// </summary>
        public void QueueMove(State state, IList<Sooid> existing_sooids, IList<Sooid> itemsafterop, int insertidx, int removeidx)
        {
            Log.WriteDebug("QueueMove for " + _playlist.ToString());
            _state.MediaThread.Check();
            if (_playlist.Type == Zalsabex.Broker.Api.PlaylistType.Qobuz)
            {
                _queue.Enqueue(new QobuzUpdateItem(state, (Sooid)_playlist.FileKeySooid, itemsafterop));
            }
            else if (_playlist.Type == Zalsabex.Broker.Api.PlaylistType.Tidal)
            {
                _queue.Enqueue(new TidalMoveItem(state, (Sooid)_playlist.FileKeySooid, existing_sooids, insertidx, removeidx));
            }
            else if (_playlist.Type == Zalsabex.Broker.Api.PlaylistType.KKBox)
            {
                _queue.Enqueue(new KKBoxMoveItem(state, (Sooid)_playlist.FileKeySooid, existing_sooids, insertidx, removeidx));
            }


            _playlist.Dirty(true);
            _Spin();
        }

        /// <summary>
        /// Drains the queue in order, one awaited service call at a time. It returns at once unless
        /// the broker is ready and the service list is known, and the zero-timeout semaphore keeps
        /// it to one loop. The head item stays queued while it runs and is dequeued only after
        /// success. Because the method is async void, its callers carry on as soon as the first
        /// await is reached.
        /// </summary>
        async void _Spin()
        {
            Log.WriteDebug($"_Spin start for {_playlist}, broker ready? {_last_brokerready}, _current_service_state == null? {_current_service_state is null}");
            _state.MediaThread.Check();
            if (!_last_brokerready || _current_service_state is null)
            {
                Log.WriteDebug("_Spin start for " + _playlist.ToString() + ", exiting because broker ready set to false or current service state is null");
                return;
            }

            if (_sem.Wait(0))
            {
                var spin_seq = 0;
                try
                {
                    // Each run that takes the semaphore gets a new number, kept locally for the
                    // check after the delay.
                    spin_seq = ++_spin_seq;
                    int delay = _initial_delay;
                    if (_isdisabled)
                    {
                        Log.WriteDebug($"_Spin start for {_playlist}, ({spin_seq}), exiting because isdisabled is true");
                    }
                    else if (_queue.Count == 0)
                    {
                        Log.WriteDebug($"_Spin start for {_playlist}, ({spin_seq}), exiting because queue is empty");
                    }
                    else
                    {
                        while (_queue.TryPeek(out PlaylistSyncQueueItem next))
                        {
                            Log.WriteDebug($"    _Spin loop for {_playlist}, ({spin_seq}), queue count: {_queue.Count}");
                            var res = await next.Run();
                            Log.WriteDebug($"    _Spin loop, after run for {_playlist}, ({spin_seq}), res: {res}");
                            // On success the local service list advances by the item's own edit,
                            // so later items stay in step without a fetch. If the queue was
                            // emptied while the call ran, the dequeue fails and the loop ends.
                            if (res.IsSuccess)
                            {
                                _current_service_state = next.Apply(_current_service_state);
                                delay = _initial_delay;
                                _playlist.Dirty(true);
                                if (_queue.TryDequeue(out PlaylistSyncQueueItem _))
                                    continue;
                                break;
                            }
                            else if (res.Status == Status.NetworkError)
                            {
                                _playlist.Dirty(true);
                                await Task.Delay(delay);
                                delay *= 2;
                            }
                            else
                            {
                                Log.WriteWarning($"    _Spin loop for {_playlist}, ({spin_seq}), exiting due to error {res}");
                                _queue.Clear();
                                _playlist.Dirty(true);
                                break;
                            }
                        }
                    }
                }
                finally
                {
                    // Released before the five-second wait, so new work can start a loop in the
                    // meantime; that loop raises _spin_seq, and this run then skips its sync.
                    _sem.Release();
                    Log.WriteDebug($"_Spin end for {_playlist}, ({spin_seq}), after releasing semaphore");

                    //HACK: We have a good guess where the service state should be.
                    //However there are currently some buggy interactions in the current sync which have come about that lead to edge cases
                    //where anything goes. We do not yet understand what exactly those edge cases are.
                    //Only when the queue is empty do we check against the true backend state, and then only to either
                    //declare that we are in sync, or that we are dropping our attempt to sync to match the unexpected
                    //external change and revert back to reading the actual state for display purposes.
                    await Task.Delay(5000);
                    // If any run started during the wait, that run owns the final sync and this
                    // one does nothing.
                    if (spin_seq == _spin_seq)
                    {
                        _playlist.SyncPlaylist(result =>
                        {
                            Log.WriteDebug($"_Spin end for {_playlist}, ({spin_seq}), after syncplaylist call, queue count: {_queue.Count}, {result}");
                            if (result.IsFailure) return;
                            // Checked again because the sync completes later: a run started
                            // meanwhile, or newly queued items, keep the queue in place. A failed
                            // sync leaves everything as it was.
                            if (spin_seq == _spin_seq && _queue.Count == 0)
                            {
                                _playlist.RemoveSyncQueue();
                                Log.WriteDebug($"_Spin end for {_playlist}, ({spin_seq}), after removing sync queue");
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Saves the pending items in queue order, head first, together with the current service
        /// list, which is empty when not yet known. The second constructor reads these back as its
        /// queue and its expected state, and an empty list makes the reloaded queue skip its
        /// comparison. An item that is being run is still at the head, so it is saved too.
        /// </summary>
        public MusicDb.PlaylistSyncQueue ToDataMessage()
        {
            Log.WriteDebug("SyncQueue ToDataMessage");
            MusicDb.PlaylistSyncQueue rv = new();
            rv.Items = _queue.Select(x => x.ToDataMessage()).ToList();
            rv.ServiceState = _current_service_state ?? new List<Sooid>();
            return rv;
        }
    }
}
