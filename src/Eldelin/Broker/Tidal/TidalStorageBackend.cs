/*
 * Keeps a user's remote favorite tracks, favorite albums and playlists mirrored as media files for
 * the storage layer, and sends library edits back through the proxy. A sync builds a Scan whose
 * work items run through a two-priority queue. They fill the scan's own TidalCachedLibrary and
 * report LibraryItems, which are diffed against _existing_files into added or modified
 * notifications. When the scan's reference count reaches zero, its library replaces the cached
 * one, is stored, and is diffed again for removals. Write operations hold a delay-sync count and
 * start a forced sync once the last one completes.
 */
namespace Eldelin.Broker.Tidal
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;
    using System.Text;

    using Base;

    using Zalsabex.Chirp;

    using Eldelin.Storage;
    using Eldelin.Broker.Api;
    using Eldelin.JSONExtensions;
    using Zalsabex.JSONExtensions;

    using Zalsabex.BackgroundScheduler;
    using Messaging;

    using Eldelin.Msg.Metadata;
    using Eldelin.Msg.Service;
    using Eldelin.Broker.ServiceMonikers;
    using Eldelin.Msg.Common;

    using DateTime = System.DateTime;

    /// <summary>
    /// Work runs as queued WorkItem objects whose completion callbacks drive _Spin.
    /// Change-detection notifications are posted to the thread captured in BeginChangeDetection.
    /// _lock guards the known-file map and the library while diffing or answering queries.
    /// </summary>
    class TidalStorageBackend :
        IStorageBackend,
        IDisposable
    {
        string IStorageBackend.PathPrefixKey => "";
        /// <summary>
        /// Starting limits for in-flight high- and low-priority requests. The constructor's
        /// UpdateBits call replaces them at once with the settings' values (default 8 and 2). _Spin
        /// stops dequeuing when a pending counter exceeds its limit.
        /// </summary>
        private int MaxPendingOpCount = 4;
        private int MaxLowPendingOpCount = 2;

        /// <summary>
        /// Static, so every instance shares it and UpdateBits on any instance overwrites it for
        /// all. It sets how long after LastScanned a full rescan becomes due, and the width of the
        /// time buckets that ModificationTime rounds to.
        /// </summary>
        static TimeSpan FullRefreshInterval = TimeSpan.FromHours(72);

        /// <summary>
        /// Settings for the two request limits. The constructor subscribes to their Changed events,
        /// so a new value reaches MaxPendingOpCount and MaxLowPendingOpCount without recreating the
        /// backend; Dispose unsubscribes.
        /// </summary>
        private readonly Bit bit_max_pending_http_requests_high = Bits.Get("zalsabex.broker.storage.tidal.max_pending_http_requests_high");
        private readonly Bit bit_max_pending_http_requests_low = Bits.Get("zalsabex.broker.storage.tidal.max_pending_http_requests_low");

        /// <summary>
        /// Setting in hours that feeds FullRefreshInterval; it is watched for changes like the
        /// limits above.
        /// </summary>
        private readonly Bit bit_metadata_refresh_interval_hours = Bits.Get("zalsabex.broker.storage.tidal.metadata_refresh_interval_hours");
        /// <summary>
        /// Read once per instance (default 8). NeedsFullSync compares it with the per-user registry
        /// value and a successful sync writes it back, so raising the setting forces one full
        /// rescan for each user.
        /// </summary>
        private readonly int CurrentSyncVersion = Bits.Get("zalsabex.broker.storage.tidal.sync_version").GetInt(8);

        /// <summary>
        /// Guards _existing_files, the change-detection callbacks and reads of _cachedlibrary in
        /// the public query and edit methods; the scan work items themselves do not take it.
        /// </summary>
        private readonly object _lock = new object();

        private readonly Guid _uniqueId;
        private readonly State _state;
        private readonly Module _module;
        /// <summary>
        /// Metadata service proxy used for track and album media lookups. Every lookup passes the
        /// module's collection, and its replies are written into the media cache, which is the only
        /// source _TrackToMediaFile reads from.
        /// </summary>
        private readonly Zalsabex.ServiceProxies.MetadataService2.Proxy _md2 = new Zalsabex.ServiceProxies.MetadataService2.Proxy(null, null);

        private readonly Zalsabex.Tidal.Proxy _proxy;
        /// <summary>
        /// Per-user directory under the configured cache location; the constructor creates it when
        /// absent.
        /// </summary>
        private readonly string _cache_dir;
        private readonly TidalCache _cache;
        /// <summary>
        /// Last finished library snapshot. Scans read it to decide what to refetch, and
        /// ev_libraryupdated replaces it as a whole with the scan's library, so entries a scan does
        /// not carry over are gone afterwards.
        /// </summary>
        private TidalCachedLibrary _cachedlibrary;

        /// <summary>
        /// Per-user registry value holding the sync version of the last successful sync.
        /// </summary>
        private EldelinRegistry _reg_sync_version;

        /// <summary>
        /// Current change-detection handle. It is non-null while change detection is active, and
        /// BeginChangeDetection allows only one at a time.
        /// </summary>
        private TidalStorageChangeDetection _cd;
        private StorageBackendMediaFilesAddedDelegate _cb_added;
        private StorageBackendMediaFilesRemovedDelegate _cb_removed;
        private StorageBackendMediaFilesModifiedDelegate _cb_modified;

        /// <summary>
        /// Thread captured when change detection begins; all added, removed and modified
        /// notifications are posted to it instead of running on the scanning path.
        /// </summary>
        private CallingThread _cb_cx;

        private bool _isdisposed;

        /// <summary>
        /// Items the consumer already knows about, keyed by id. It is seeded from the files passed
        /// to BeginChangeDetection and updated as items are reported. Null means change detection
        /// is off, and the diff handlers then report nothing.
        /// </summary>
        private Dictionary<Sooid, LibraryItem> _existing_files;

        /// <summary>
        /// Number of in-flight remote calls per priority; _Spin compares these with the limits
        /// before starting another item.
        /// </summary>
        private int _pendingopcount;
        private int _lopendingopcount;

        /// <summary>
        /// Set the first time NeedsFullSync returns true, so a version mismatch forces only one
        /// full sync per instance, even if that sync fails.
        /// </summary>
        private bool _didfullsync;

        /// <summary>
        /// Pinned modification time for a version-forced full sync. While set, ModificationTime
        /// returns it instead of the bucketed time, and a successful sync clears it.
        /// </summary>
        private DateTime? _fullsync_modtime;
        /// <summary>
        /// Delay-sync state: whether every write finished so far touched playlists only, and the
        /// count of write items still outstanding. The flag starts true because it is combined with
        /// AND.
        /// </summary>
        private bool _delay_sync_isplaylistonly = true;
        private int _delay_sync_refcount;

        /// <summary>
        /// Handle returned by BeginChangeDetection. Ending through a handle that is no longer
        /// current does nothing, so a late call on an old handle cannot end a newer session.
        /// </summary>
        private class TidalStorageChangeDetection :
            IEndChangeDetection
        {
            private TidalStorageBackend _owner;

            public TidalStorageChangeDetection(TidalStorageBackend owner)
            {
                _owner = owner;
            }

            public void EndChangeDetection()
            {
                _owner._EndChangeDetection(this);
            }
        }

        /// <summary>
        /// Snapshot of one reported item: its id plus creation and modification times as ticks.
        /// ev_items_discovered compares these tick values to decide between added, modified and
        /// unchanged.
        /// </summary>
        private class LibraryItem
        {
            public override string ToString()
                => $"LibraryItem[ItemId={ItemId}, CreationTime={CreationTime} ModificationTime={ModificationTime}]";

            /// <summary>
            /// Copies the consumer's stored tick values, so the first diff compares like with like.
            /// </summary>
            public LibraryItem(ExistingMediaFile mf)
            {
                ItemId = mf.Key;
                CreationTime = mf.CreationTime;
                ModificationTime = mf.ModificationTime;
            }

            /// <summary>
            /// A null time is stored as 0 ticks, so an unknown time compares equal only to another
            /// unknown one. _TrackToMediaFile turns a 0 creation time into the smallest DateTime
            /// for the import date.
            /// </summary>
            public LibraryItem(Sooid itemid, DateTime? created = null, DateTime? modified = null)
            {
                ItemId = itemid;
                CreationTime = created == null ? 0 : created.Value.Ticks;
                ModificationTime = modified == null ? 0 : modified.Value.Ticks;
            }

            public Sooid ItemId { get; private set; }
            public long CreationTime { get; private set; }
            public long ModificationTime { get; private set; }
        }

        /// <summary>
        /// One sync run. Every ScanWorkItem holds a reference from its creation until it completes;
        /// when the count drops to zero, the scan's library is handed to LibraryUpdated and its
        /// callbacks get Success. Cancel and the first failure end it early without publishing the
        /// library. All calls must come from the creating thread.
        /// </summary>
        private class Scan
        {
            /// <summary>
            /// Shared by all scans, so ids keep increasing across backends; _SyncPlaylist uses the
            /// id to tell whether _scan is still its own scan.
            /// </summary>
            private static int __id = 0;
            private int _id;
            private int _tid; // thread id of the creating thread (all function called must be on this thread)

            private TidalStorageBackend _backend;
            private IList<ResultCallback> _cb_results;

            private bool _isplaylistonly;

            public bool ForceFullScan { get; set; } = false;

            public bool IsPlaylistOnly => _isplaylistonly;

            public bool IsCanceled { get; private set; }
            public bool IsFinished { get; private set; }

            private int _refcount;

            public int Id { get { return _id; } }

            /// <summary>
            /// Library this scan builds. CheckSyncTimestampWorkItem starts it almost empty, and
            /// _SyncPlaylist starts it as a clone of the current library; work items then add
            /// entries to it.
            /// </summary>
            internal TidalCachedLibrary CachedLibrary { get; set; }


            public Scan(TidalStorageBackend backend, bool isplaylistonly = false)
            {
                _id = ++__id;

                _backend = backend;
                _tid = System.Threading.Thread.CurrentThread.ManagedThreadId;
                _cb_results = new List<ResultCallback>();
                _isplaylistonly = isplaylistonly;
            }

            /// <summary>
            /// Scan state has no synchronization; each member calls this to throw if used from a
            /// thread other than the creator's.
            /// </summary>
            private void CheckThread()
            {
                if (_tid != System.Threading.Thread.CurrentThread.ManagedThreadId)
                    throw new InvalidOperationException($"scan {_id} crossthreaded at {System.Environment.StackTrace}");
            }

            /// <summary>
            /// Lets the very first IncRef start from zero. After that, reaching zero means the scan
            /// is done, so an IncRef at zero throws.
            /// </summary>
            private bool _first = true;

            /// <summary>
            /// Called from each ScanWorkItem constructor. Example: CheckSyncTimestampWorkItem takes
            /// the count from 0 to 1, its four full-sync children raise it to 5, and its own
            /// completion lowers it to 4. Once the scan is canceled or finished, increments are
            /// ignored.
            /// </summary>
            public void IncRef()
            {
                CheckThread();
                if (IsCanceled || IsFinished) // Too late to inc
                    return;

                if ((!_first) && (_refcount == 0))
                    throw new InvalidOperationException($"scan {_id}: tried to incref at 0");

                _first = false;

                _refcount = _refcount + 1;
            }

            /// <summary>
            /// Called when a work item completes. Children are created, and so counted, before
            /// their parent completes, so the count reaches zero only when no work for the scan
            /// remains. The library is then published first and the callbacks run second, after the
            /// LibraryUpdated handlers.
            /// </summary>
            public void DecRef()
            {
                CheckThread();
                if (IsCanceled || IsFinished) // That's it! No more changes!
                    return;

                if (_refcount == 0)
                    throw new InvalidOperationException($"scan {_id}: tried to decref at 0");

                _refcount = _refcount - 1;

                if (_refcount == 0)
                {
                    Debug.WriteTrace($"[tidal/storage] scan {_id}: finished");
   
                    IsFinished = true;

                    OnLibraryUpdated();
                    ProcessCallbacks(Status.Success);
                }
            }

            public event Action<Scan, IList<LibraryItem>> ItemsDiscovered;
            public event Action<Scan, TidalCachedLibrary> LibraryUpdated;

            /// <summary>
            /// Ends the scan with Canceled. Queued items for it later run only to report Canceled,
            /// and their DecRef calls are ignored.
            /// </summary>
            public void Cancel()
            {
                CheckThread();
                if (IsCanceled || IsFinished)
                    return;

                Debug.WriteTrace($"[tidal/storage] scan {_id}: canceling");

                IsCanceled = IsFinished = true; // jam in before calling process callbacks because it might get deleted

                ProcessCallbacks(Status.Canceled);
            }


            /// <summary>
            /// The first failure ends the scan with that result. LibraryUpdated is never raised, so
            /// the cached library keeps its earlier state; items already reported during the scan
            /// stay in the known files.
            /// </summary>
            public void OnFailed(Result result)
            {
                CheckThread();

                if (IsCanceled || IsFinished) // in the process of being canceled
                    return;

                IsCanceled = IsFinished = true; // jam in before calling process callbacks because it might get deleted

                ProcessCallbacks(result);
            }

            /// <summary>
            /// Empty batches are dropped here, so handlers never see an empty list.
            /// </summary>
            public void OnItemsDiscovered(IList<LibraryItem> items)
            {
                CheckThread();

                if (items.Count == 0)
                    return;

                if (ItemsDiscovered != null)
                    ItemsDiscovered(this, items);
            }

            /// <summary>
            /// Raised only from DecRef when the count reaches zero; a scan with no library set
            /// publishes nothing.
            /// </summary>
            public void OnLibraryUpdated()
            {
                CheckThread();

                Debug.WriteTrace($"[tidal/storage] scan {_id}: OnLibraryUpdated CachedLibrary={CachedLibrary} LibraryUpdated={LibraryUpdated}");

                if (CachedLibrary != null && LibraryUpdated != null)
                    LibraryUpdated(this, CachedLibrary);
            }

            public void AddCallBack(ResultCallback cb)
            {
                CheckThread();
                _cb_results.Add(cb);
            }

            /// <summary>
            /// Each registered callback runs once and the list is then emptied, so a later call
            /// reports to no one.
            /// </summary>
            public void ProcessCallbacks(Result result)
            {
                CheckThread();

                foreach (var cb_result in _cb_results)
                    cb_result(result);
                _cb_results.Clear();
            }

            /// <summary>
            /// The scan's root item is CheckSyncTimestampWorkItem; everything else is queued from
            /// it, and the outcome comes back through cb_result.
            /// </summary>
            public void Run(ResultCallback cb_result)
            {
                Debug.WriteTrace($"[tidal/storage] scan {_id}: starting");

                CheckThread();
                AddCallBack(cb_result);

                _backend.Enqueue(new CheckSyncTimestampWorkItem(_backend, this));
            }
        }

        /// <summary>
        /// Unit of queued work. Imp reports completion through its callback, and the callback _Spin
        /// passes resumes draining the queues.
        /// </summary>
        private abstract class WorkItem
        {
            protected abstract void Imp(ResultCallback cb_result);

            /// <summary>
            /// Chooses the queue and the pending counter. Callers set it in an object initializer,
            /// which runs before Enqueue reads it.
            /// </summary>
            public bool IsLowPriority { get; set; }
            protected TidalStorageBackend Backend { get; private set; }

            public WorkItem(TidalStorageBackend backend)
            {
                Backend = backend;
            }

            public virtual void Run(ResultCallback cb_result)
            {
                Imp(cb_result);
            }
        }

        /// <summary>
        /// Work item tied to a scan. It takes a scan reference when constructed and releases it
        /// when done, fails the scan on an unsuccessful result, and waits once after an invalid
        /// access token.
        /// </summary>
        private abstract class ScanWorkItem : WorkItem
        {
            public Scan Scan { get; private set; }
            private bool _retried;

            public ScanWorkItem(TidalStorageBackend backend, Scan scan)
                : base(backend)
            {
                Scan = scan;
                // Counting at construction, not at run time, keeps the scan alive while the item
                // waits in the queue.
                Scan.IncRef();
            }

            /// <summary>
            /// A canceled scan's item reports Canceled without running; DecRef would be ignored
            /// anyway.
            /// </summary>
            public override void Run(ResultCallback cb_result)
            {
                if (Scan.IsCanceled)
                {
                    cb_result(Status.Canceled);
                    return;
                }

                base.Run((result) =>
                {
                    // On the first invalid-token result, the item waits 30 seconds instead of
                    // completing, so the scan's count stays up. If a token is present by then, the
                    // whole item runs again with the same outer callback. _retried stops a second
                    // wait, so a repeated invalid token falls through to the failure path below.
                    if (result.Status == Zalsabex.Tidal.TidalStatus.AccessTokenInvalid && !_retried)
                    {
                        _retried = true;
                        CallingThread.Current.AddOneShotTimer(30 * 1000, () => {

                            if (Backend.Module.HasAccessToken)
                            {
                                // the token got refreshed since, try again
                                Run(cb_result);
                            }
                            else
                            {
                                // No token after the wait: fail the scan and complete this item
                                // with the original result.
                                Scan.OnFailed(result);
                                Scan.DecRef();
                                cb_result(result);
                            }
                        });

                        return;
                    }

                    // Any failure ends the whole scan. DecRef is still called, and is ignored once
                    // the scan has ended.
                    if (!result.IsSuccess)
                        Scan.OnFailed(result);

                    Scan.DecRef();
                    cb_result(result);
                });
            }
        }

        /// <summary>
        /// Root item of each full sync. It fetches the account's change timestamps, chooses between
        /// a full rescan and an incremental one, and queues the listing items that fill the scan's
        /// library.
        /// </summary>
        private class CheckSyncTimestampWorkItem : ScanWorkItem
        {
            public CheckSyncTimestampWorkItem(TidalStorageBackend backend, Scan scan)
                : base(backend, scan)
            {
            }

            protected override void Imp(ResultCallback cb_result)
            {
                Backend.IncrementPendingOpCount(this);
                Backend._proxy.GetSyncTimestamp(Backend._proxy.UserId, async (result) => {

                    Backend.DecrementPendingOpCount(this);
                    Debug.WriteTrace("[tidal/storage] got timestamps");

                    if (result.IsSuccess)
                    {
                        // The new library starts with only LastScanned from the previous one.
                        // Every other part is either refetched by queued items or copied from the
                        // cached library below. A library never scanned gives DateTime.MinValue.
                        var laslScanned = Backend.CachedLibrary.LastScanned ?? DateTime.MinValue;

                        Scan.CachedLibrary = new TidalCachedLibrary
                        {
                            LastScanned = laslScanned
                        };

                        var now = DateTime.UtcNow;
                        var dofullupdate = false;
                        // NeedsFullSync records that it fired, so it is called once here and its
                        // answer reused.
                        var forcefullupdate = Backend.NeedsFullSync();

                        // A due refresh is confirmed twice: after the first yes the settings are
                        // updated, since FullRefreshInterval may change, and the check is
                        // repeated. The pending counter is raised around the await so _Spin counts
                        // it as in flight, and an update failure is only logged. A version-forced
                        // sync goes ahead whatever the second check says.
                        if (Backend._ReadyForFullRefresh() || forcefullupdate)
                        {                            
                            Backend.IncrementPendingOpCount(this);
                            Debug.WriteTrace("[tidal/storage] probably going to do a full refresh..checking bits");
                            try { await Bits.Update(); } catch (Exception e) { Log.WriteException("error updating bits", e); }
                            Backend.DecrementPendingOpCount(this);

                            if (Backend._ReadyForFullRefresh() || forcefullupdate)
                            {
                                Debug.WriteTrace("[tidal/storage] going for it");
                                dofullupdate = true;
                            }
                            else
                            {
                                Debug.WriteTrace("[tidal/storage] nope, bits said no.");
                            }
                        }

                        // Full rescan. ForceFullScan makes album items refetch instead of reusing
                        // cached tracks, LastScanned restarts the refresh interval once this
                        // library is installed, and all four listings start from offset 0.
                        if (dofullupdate)
                        {
                            Debug.WriteInfo($"[tidal/storage] forcing refresh because it's been more than {FullRefreshInterval} since we synced or there was a version bump");
                            Scan.ForceFullScan = true;
                            Scan.CachedLibrary.LastScanned = DateTime.UtcNow; // all up to date
                            Scan.CachedLibrary.UpdatedFavoriteAlbums = result.Value.UpdatedFavoriteAlbums;
                            Scan.CachedLibrary.UpdatedFavoriteTracks = result.Value.UpdatedFavoriteTracks;
                            Scan.CachedLibrary.UpdatedFavoritePlaylists = result.Value.UpdatedFavoritePlaylists;
                            Scan.CachedLibrary.UpdatedPlaylists = result.Value.UpdatedPlaylists;
                            Backend.Enqueue(new ScanFavoriteAlbumsWorkItem(Backend, Scan, 0));
                            Backend.Enqueue(new ScanFavoriteTracksWorkItem(Backend, Scan, 0));
                            Backend.Enqueue(new ScanFavoritePlaylistsWorkItem(Backend, Scan, 0));
                            Backend.Enqueue(new ScanPlaylistsWorkItem(Backend, Scan, 0));
                        }
                        else // Incremental
                        {
                            // Incremental scan: favorite albums and tracks are refetched only when
                            // their remote timestamp differs from the cached one, and never for a
                            // playlist-only scan.
                            if (!Scan.IsPlaylistOnly)
                            {
                                Debug.WriteInfo("favorite albums cached ts {0} result ts {1}",
                                    Backend.CachedLibrary.UpdatedFavoriteAlbums,
                                    result.Value.UpdatedFavoriteAlbums);

                                Debug.WriteInfo("favorite tracks cached ts {0} result ts {1}",
                                    Backend.CachedLibrary.UpdatedFavoriteTracks,
                                    result.Value.UpdatedFavoriteTracks);
                            }

                            Debug.WriteInfo("favorite playlists cached ts {0} result ts {1}",
                                Backend.CachedLibrary.UpdatedFavoritePlaylists,
                                result.Value.UpdatedFavoritePlaylists);

                            Debug.WriteInfo("playlists cached ts {0} result ts {1}",
                                Backend.CachedLibrary.UpdatedPlaylists,
                                result.Value.UpdatedPlaylists);

                            // Example: a cached album timestamp equal to the reply's, or a
                            // playlist-only scan, takes the else branch and carries the previous
                            // albums and timestamp into the new library. A different timestamp
                            // queues a fresh listing and records the new timestamp.
                            if (!Scan.IsPlaylistOnly && Backend.CachedLibrary.UpdatedFavoriteAlbums != result.Value.UpdatedFavoriteAlbums)
                            {

                                Debug.WriteTrace("[tidal/storage]     favorite albums changed");
                                Backend.Enqueue(new ScanFavoriteAlbumsWorkItem(Backend, Scan, 0)); // no idea how many we've seen
                                Scan.CachedLibrary.UpdatedFavoriteAlbums = result.Value.UpdatedFavoriteAlbums;
                            }
                            else
                            {
                                Scan.CachedLibrary.FavoriteAlbums = Backend.CachedLibrary.FavoriteAlbums;
                                Scan.CachedLibrary.UpdatedFavoriteAlbums = Backend.CachedLibrary.UpdatedFavoriteAlbums;
                            }

                            // Same rule for favorite tracks.
                            if (!Scan.IsPlaylistOnly && Backend.CachedLibrary.UpdatedFavoriteTracks != result.Value.UpdatedFavoriteTracks)
                            {
                                Debug.WriteTrace("[tidal/storage]     favorite tracks changed");
                                Backend.Enqueue(new ScanFavoriteTracksWorkItem(Backend, Scan, 0)); // no idea how many we've seen
                                Scan.CachedLibrary.UpdatedFavoriteTracks = result.Value.UpdatedFavoriteTracks;
                            }
                            else
                            {
                                Scan.CachedLibrary.FavoriteTracks = Backend.CachedLibrary.FavoriteTracks;
                                Scan.CachedLibrary.UpdatedFavoriteTracks = Backend.CachedLibrary.UpdatedFavoriteTracks;
                            }

                            {
                                // Playlist listings are always queued; playlists whose LastUpdated
                                // is unchanged are skipped one by one inside those items.
                                Debug.WriteTrace("[tidal/storage]     will scan favorite playlists");
                                Backend.Enqueue(new ScanFavoritePlaylistsWorkItem(Backend, Scan, 0));
                            }

                            {
                                Debug.WriteTrace("[tidal/storage]     will scan playlists");
                                Backend.Enqueue(new ScanPlaylistsWorkItem(Backend, Scan, 0));
                            }

                            // Playlist timestamps are stored unconditionally, since both listings
                            // always run.
                            Scan.CachedLibrary.UpdatedFavoritePlaylists = result.Value.UpdatedFavoritePlaylists;
                            Scan.CachedLibrary.UpdatedPlaylists = result.Value.UpdatedPlaylists;
                        }

                        // Success is reported only after the children are queued and counted, so
                        // the scan cannot reach zero here.
                        cb_result(Status.Success);
                    }
                    else
                    {
                        cb_result(result);
                    }
                });
            }
        }

        /// <summary>
        /// Lists one page of 50 favorite tracks from the offset and fetches their media in one
        /// metadata call, which is cached. Each track that has media is recorded in the scan's
        /// library and reported, and then the next page is queued.
        /// </summary>
        private class ScanFavoriteTracksWorkItem : ScanWorkItem
        {
            private int _offset;

            public ScanFavoriteTracksWorkItem(TidalStorageBackend backend, Scan scan, int offset)
                : base(backend, scan)
            {
                _offset = offset;
            }

            protected override void Imp(ResultCallback cb_result)
            {                   
                Backend.IncrementPendingOpCount(this);
                Backend.Proxy.GetFavoriteTracks(Backend.Proxy.UserId, _offset, 50, async (Result<Zalsabex.Tidal.PartialList<Zalsabex.Tidal.TimestampedItem<Zalsabex.Tidal.Track>>> result) => {

                    Backend.DecrementPendingOpCount(this);
                    if (result.IsSuccess)
                    {
                        var ids = result.Value.Items.Select(x => TidalUtils.ToTidalTrackSooid(x.Item.TrackId).ToString()).ToList();

                        var mediaresult =  
                            await Backend._md2.GetTracksMedia(ids, new[] { Backend.Module.TidalContext.Collection });

                        if (mediaresult.IsSuccess)
                        {
                            // Metadata replies keyed by track id. Tracks with no reply are left
                            // out below, since _Locked_GetMediaFile cannot build a media file
                            // without cached media.
                            var dict = new Dictionary<Sooid, Zalsabex.ServiceProxies.MetadataService2.Media>();
                            foreach (var media in mediaresult.Value.media)
                            {
                                Sooid sooid = new Sooid(media.trackId);
                                dict[sooid] = media;
                                Backend.Cache.PutMedia(sooid, media);
                            }

                            var resultitems = new List<LibraryItem>();

                            foreach (var item in result.Value.Items)
                            {
                                if (dict.TryGetValue(TidalUtils.ToTidalTrackSooid(item.Item.TrackId), out var media))
                                {                                    
                                    var sooid = TidalUtils.ToTidalTrackSooid(item.Item.TrackId);
                                    // Modified is the backend's bucketed ModificationTime rather
                                    // than a remote value, so a rescan in the same time bucket
                                    // reports no change.
                                    var cacheditem = new TidalCachedTrack
                                    {
                                        TrackId = sooid,
                                        Created = item.Created,
                                        Modified = Backend.ModificationTime
                                    };
                                    Scan.CachedLibrary.FavoriteTracks[sooid] = cacheditem;
                                    resultitems.Add(new LibraryItem(sooid, item.Created, Backend.ModificationTime));
                                }
                            }                            

                            Scan.OnItemsDiscovered(resultitems);

                            // Paging rule shared by the listing items: another page is queued
                            // while TotalCount exceeds Offset plus the page length and the page is
                            // not empty. Example: TotalCount 120, offset 50 and 50 items give 120
                            // > 100, so offset 100 is queued; that page of 20 gives 120 > 120,
                            // false, and paging stops. An empty page always stops it.
                            if (result.Value.TotalCount > result.Value.Items.Count + result.Value.Offset &&
                                result.Value.Items.Count > 0)
                            {
                                Backend.Enqueue(new ScanFavoriteTracksWorkItem(
                                    Backend, Scan, result.Value.Offset + result.Value.Items.Count));
                            }
                            cb_result(Status.Success);
                        }
                        else
                        {
                            // A failed metadata lookup fails the whole scan.
                            Debug.WriteInfo("GetTracksMedia failed in ScanFavoriteTracksWorkItem");
                            cb_result(mediaresult);
                        }                        
                    }
                    else
                    {
                        cb_result(result);
                    }
                });
            }
        }

        /// <summary>
        /// Lists one page of favorite albums and queues one album-tracks item per album, passing
        /// the time it was favorited. The next page is queued by the same paging rule.
        /// </summary>
        private class ScanFavoriteAlbumsWorkItem : ScanWorkItem
        {
            private int _offset;

            public ScanFavoriteAlbumsWorkItem(TidalStorageBackend backend, Scan scan, int offset)
                : base(backend, scan)
            {
                _offset = offset;
            }

            protected override void Imp(ResultCallback cb_result)
            {
                Backend.IncrementPendingOpCount(this);
                Backend.Proxy.GetFavoriteAlbums(Backend.Proxy.UserId, _offset, 50, (Result<Zalsabex.Tidal.PartialList<Zalsabex.Tidal.TimestampedItem<Zalsabex.Tidal.Album>>> result) => {

                    Backend.DecrementPendingOpCount(this);
                    if (result.IsSuccess)
                    {
                        foreach (var item in result.Value.Items)
                        {
                            var sooid = TidalUtils.ToTidalAlbumSooid(item.Item.AlbumId);
                            Backend.Enqueue(new ScanAlbumTracksWorkItem(Backend, Scan, sooid, item.Created));
                        }

                        if (result.Value.TotalCount > result.Value.Items.Count + result.Value.Offset && result.Value.Items.Count > 0)
                        {
                            Backend.Enqueue(new ScanFavoriteAlbumsWorkItem(Backend, Scan, result.Value.Offset + result.Value.Items.Count));
                        }

                        cb_result(Status.Success);
                    }
                    else
                    {
                        cb_result(result);
                    }
                });
            }
        }

        /// <summary>
        /// Resolves one favorite album to its tracks. It reuses the cached track list unless the
        /// scan forces a full rescan; otherwise it fetches the album's media, caches it and records
        /// the album in the scan's library.
        /// </summary>
        private class ScanAlbumTracksWorkItem : ScanWorkItem
        {
            private Sooid _albumid;
            private DateTime? _created;

            public ScanAlbumTracksWorkItem(TidalStorageBackend backend, Scan scan, Sooid albumid, DateTime? created)
                : base(backend, scan)
            {
                _albumid = albumid;
                _created = created;
            }

            /// <summary>
            /// Being async void, Imp returns to its caller at the first await and reports through
            /// cb_result after the metadata call completes.
            /// </summary>
            protected async override void Imp(ResultCallback cb_result)
            {
                if (!Scan.ForceFullScan)
                {
                    // Only a cached album with at least one track is reused; an empty one is
                    // refetched.
                    if (Backend.CachedLibrary.FavoriteAlbums.TryGetValue(_albumid, out var cachedalbum) && cachedalbum.TrackIds.Count > 0)
                    {
                        Scan.CachedLibrary.FavoriteAlbums[_albumid] = cachedalbum;
                        // Tracks of a reused album get the album's favorited time and the current
                        // bucketed modification time, the same values a fresh fetch gives them.
                        var cacheditems = cachedalbum.TrackIds.Select(x => new LibraryItem(x, _created, Backend.ModificationTime)).ToList();
                        Scan.OnItemsDiscovered(cacheditems);
                        cb_result(Status.Success);
                        return;
                    }
                }

                Backend.IncrementPendingOpCount(this);
                var result = await Backend._md2.GetAlbumMedia(_albumid.ToString(), new[] { Backend.Module.TidalContext.Collection });
                Backend.DecrementPendingOpCount(this);

                // An album is recorded only when the reply has media. A successful reply with no
                // media passes to cb_result as is, so the album is left out without failing the
                // scan.
                if (result.IsSuccess && result.Value.media.Count > 0)
                {                    
                    var resultitems = new List<LibraryItem>();
                    foreach (var media in result.Value.media)
                    {
                        Sooid sooid = new Sooid(media.trackId);
                        Backend.Cache.PutMedia(sooid, media);
                        resultitems.Add(new LibraryItem(sooid, _created, Backend.ModificationTime));
                    }
                    Scan.CachedLibrary.FavoriteAlbums[_albumid] = new TidalCachedAlbum
                    {
                        AlbumId = _albumid,
                        TrackIds = resultitems.Select(x => x.ItemId).ToList(),
                        Created = _created,
                        Modified = DateTime.UtcNow
                    };

                    Scan.OnItemsDiscovered(resultitems);
                    cb_result(Status.Success);
                }
                else if (result.Status == Status.NotFound)
                {
                    // An album that no longer exists is skipped instead of failing the scan.
                    cb_result(Status.Success);
                }
                else
                {
                    cb_result(result);
                }
            }
        }

        /// <summary>
        /// Fetches every track of one playlist with its ETag, caches their media and records the
        /// playlist in the scan's library, reporting the playlist itself as the item. The extra
        /// callback tells the queuing item the outcome. The listing items pass a no-op, while
        /// ScanSinglePlaylistWorkItem passes its own completion, so it finishes only after this
        /// item does.
        /// </summary>
        private class ScanPlaylistWorkItem : ScanWorkItem
        {
            private Sooid _playlistid;
            private DateTime? _created;
            private DateTime? _modified;
            private ResultCallback _cb_result;

            public ScanPlaylistWorkItem(TidalStorageBackend backend, Scan scan,
                Sooid playlistid, DateTime? created, DateTime? modified, ResultCallback cb_result)
                : base(backend, scan)
            {
                _playlistid = playlistid;
                _created = created;
                _modified = modified;
                _cb_result = cb_result;
            }

            /// <summary>
            /// For a canceled scan, the extra callback is told Canceled here before base.Run
            /// reports Canceled to cb_result.
            /// </summary>
            public override void Run(ResultCallback cb_result)
            {
                if (Scan.IsCanceled)
                    _cb_result(Status.Canceled);
                base.Run(cb_result);
            }

            protected override void Imp(ResultCallback cb_result)
            {
                Backend.IncrementPendingOpCount(this);
                Backend.Proxy.GetAllPlaylistTracks(_playlistid.StringData, async (Result<(IList<Zalsabex.Tidal.Track> , string)> tracksresult) =>
                {

                    Backend.DecrementPendingOpCount(this);
                    if (tracksresult.IsSuccess)
                    {
                        var track_ids = new List<long>();
                        var track_sooids = new List<Sooid>();
                        var playlistid = TidalUtils.ToTidalPlaylistSooid(_playlistid.StringData);
                        foreach (var track in tracksresult.Value.Item1)
                        {
                            var trackid = TidalUtils.ToTidalTrackSooid(track.TrackId);
                            track_ids.Add(TinySooid.Get(trackid));
                            track_sooids.Add(trackid);
                        }

                        var result =
                            await Backend._md2.GetTracksMedia(track_sooids.Select(x => x.ToString()).ToList(), new[] { Backend.Module.TidalContext.Collection });
                        // Only an exact Success status records the playlist; every other status
                        // takes the failure path.
                        if (result.Status == Status.Success)
                        {
                            foreach (var media in result.Value.media)
                            {
                                Sooid sooid = new Sooid(media.trackId);
                                Backend.Cache.PutMedia(sooid, media);
                            }

                            // TrackIds keeps every playlist track in playlist order, including
                            // ones absent from the metadata reply. The ETag from the track fetch
                            // is later sent with edits to this playlist.
                            Scan.CachedLibrary.Playlists[playlistid] = new TidalCachedPlaylist
                            {
                                PlaylistId = playlistid,
                                TrackIds = track_sooids,
                                Created = _created,
                                Modified = _modified,
                                ETag = tracksresult.Value.Item2
                            };

                            // Only the playlist is reported as a library item; its tracks become
                            // items only through favorite tracks or albums.
                            var resultitems = new[] { new LibraryItem(playlistid, _created, _modified) };
                            Scan.OnItemsDiscovered(resultitems);

                            cb_result(Status.Success);
                            _cb_result(Status.Success);
                        }
                        else
                        {
                            Debug.WriteInfo("GetTrackLites failed in ScanPlaylistWorkItem");
                            cb_result(result);
                            _cb_result(result);
                        }
                    }
                    else if (tracksresult.Status == Status.NotFound)
                    {
                        // A vanished playlist completes as success for both callbacks.
                        cb_result(Status.Success);
                        _cb_result(Status.Success);
                    }
                    else
                    {
                        cb_result(tracksresult);
                        _cb_result(tracksresult);
                    }
                });
            }
        }


        /// <summary>
        /// Refreshes one playlist. It fetches the header and stops if LastUpdated matches the entry
        /// in the scan's library. Otherwise it caches the header and queues the track fetch,
        /// handing over its own callback, so this item completes when the track fetch does.
        /// </summary>
        private class ScanSinglePlaylistWorkItem : ScanWorkItem
        {
            private Sooid _playlistid;

            public ScanSinglePlaylistWorkItem(TidalStorageBackend backend, Scan scan, Sooid playlistid)
                : base(backend, scan)
            {
                _playlistid = playlistid;
            }

            protected override void Imp(ResultCallback cb_result)
            {
                Backend.IncrementPendingOpCount(this);
                Backend.Proxy.GetPlaylist(_playlistid.StringData, (Result<Zalsabex.Tidal.Playlist> result) => {

                    Backend.DecrementPendingOpCount(this);
                    if (result.IsSuccess)
                    {
                        var playlist = result.Value;
                        var playlistid = TidalUtils.ToTidalPlaylistSooid(playlist.PlaylistId);


                        // Compared against the scan's library, which _SyncPlaylist cloned from the
                        // current one.
                        Scan.CachedLibrary.Playlists.TryGetValue(playlistid, out var cachedplaylist);
                        if (cachedplaylist != null && cachedplaylist.Modified == playlist.LastUpdated)
                        {
                            Log.WriteDebug($"[tidal/storage] playlist {playlistid} has not been updated, skipping sync");
                            Backend.LogIfRotatedWithoutTimestampBump(playlistid, playlist);
                            cb_result(Status.Success);
                            return;
                        }

                        // The header is cached before the tracks are fetched, so
                        // _PlaylistToMediaFile can find it once the item is reported.
                        Backend.Cache.PutTidalPlaylist(playlistid, playlist);

                        // Creation time is passed as null here; _SyncPlaylist reads it from the
                        // cached header instead.
                        Backend.Enqueue(new ScanPlaylistWorkItem(Backend, Scan, playlistid, null, playlist.LastUpdated, cb_result));
                    }
                    else
                    {
                        if (result.Status == Status.NotFound)
                        {
                            // A missing playlist completes as success instead of failing the scan.
                            cb_result(Status.Success);
                        }
                        else
                            cb_result(result);
                    }
                });
            }
        }

        /// <summary>
        /// Lists one page of the user's own playlists. With the optimized-syncing setting on (its
        /// default), a playlist whose LastUpdated matches the cached entry is copied into the
        /// scan's library and reported with its cached times, so nothing changes downstream. The
        /// rest get their header cached and a track fetch queued.
        /// </summary>
        private class ScanPlaylistsWorkItem : ScanWorkItem
        {
            private int _offset;

            public ScanPlaylistsWorkItem(TidalStorageBackend backend, Scan scan, int offset)
                 : base(backend, scan)
            {
                _offset = offset;
            }

            protected override void Imp(ResultCallback cb_result)
            {
                Backend.IncrementPendingOpCount(this);
                Backend.Proxy.GetPlaylists(Backend.Proxy.UserId, _offset, 50, (Result<Zalsabex.Tidal.PartialList<Zalsabex.Tidal.Playlist>> result) => {
                    Backend.DecrementPendingOpCount(this);
                    if (result.IsSuccess)
                    {
                        foreach (var playlist in result.Value.Items)
                        {
                            var playlistid = TidalUtils.ToTidalPlaylistSooid(playlist.PlaylistId);
                            if (Bits.Get("zalsabex.broker.core.tidal.optimized_playlist_syncing").GetBool(true) && Backend.CachedLibrary.Playlists.TryGetValue(playlistid, out var cachedplaylist) && playlist.LastUpdated == cachedplaylist.Modified )
                            {
                                Log.WriteDebug($"[tidal/storage] playlist {playlistid} has not been updated, skipping sync");
                                Backend.LogIfRotatedWithoutTimestampBump(playlistid, playlist);
                                // The cached entry must be carried over, because the scan's
                                // library replaces the cached one when the scan finishes and would
                                // otherwise drop this playlist.
                                Scan.CachedLibrary.Playlists[playlistid] = cachedplaylist;
                                var resultitems = new[] { new LibraryItem(playlistid, cachedplaylist.Created, cachedplaylist.Modified) };
                                Scan.OnItemsDiscovered(resultitems);

                                continue;
                            }

                            // Cached before queuing the track fetch, so the header is present when
                            // the playlist is turned into a media file.
                            Backend.Cache.PutTidalPlaylist(playlistid, playlist);
                            // The no-op callback leaves completion to the queued item's own scan
                            // reference.
                            Backend.Enqueue(new ScanPlaylistWorkItem(Backend, Scan, playlistid, null, playlist.LastUpdated, 
                                (Result result1) => { return; }));
                        }


                        if (result.Value.TotalCount > result.Value.Items.Count + result.Value.Offset &&
                            result.Value.Items.Count > 0)
                        {
                            Backend.Enqueue(new ScanPlaylistsWorkItem(Backend, Scan, result.Value.Offset + result.Value.Items.Count));
                        }

                        cb_result(Status.Success);
                    }
                    else
                    {
                        if (result.Status == Status.NotFound)
                        {
                            cb_result(Status.Success);
                        }
                        else
                            cb_result(result);
                    }
                });
            }
        }

        /// <summary>
        /// Same as the playlist listing but for favorited playlists, whose track fetch also gets
        /// the time the playlist was favorited.
        /// </summary>
        private class ScanFavoritePlaylistsWorkItem : ScanWorkItem
        {
            private int _offset;

            public ScanFavoritePlaylistsWorkItem(TidalStorageBackend backend, Scan scan, int offset)
                : base(backend, scan)
            {
                _offset = offset;
            }

            protected override void Imp(ResultCallback cb_result)
            {
                Backend.IncrementPendingOpCount(this);
                Backend.Proxy.GetFavoritePlaylists(Backend.Proxy.UserId, _offset, 50, (Result<Zalsabex.Tidal.PartialList<Zalsabex.Tidal.TimestampedItem<Zalsabex.Tidal.Playlist>>> result) =>
                {
                    Backend.DecrementPendingOpCount(this);
                    if (result.IsSuccess)
                    {
                        foreach (var item in result.Value.Items)
                        {
                            var playlistid = TidalUtils.ToTidalPlaylistSooid(item.Item.PlaylistId);

                            if (Bits.Get("zalsabex.broker.core.tidal.optimized_playlist_syncing").GetBool(true) && Backend.CachedLibrary.Playlists.TryGetValue(playlistid, out var cachedplaylist) && item.Item.LastUpdated == cachedplaylist.Modified)
                            {
                                Log.WriteDebug($"[tidal/storage] playlist {playlistid} has not been updated, skipping sync");
                                Backend.LogIfRotatedWithoutTimestampBump(playlistid, item.Item);
                                // Carried into the scan's library for the same reason as in the
                                // playlist listing.
                                Scan.CachedLibrary.Playlists[playlistid] = cachedplaylist;
                                var resultitems = new[] { new LibraryItem(playlistid, cachedplaylist.Created, cachedplaylist.Modified) };
                                Scan.OnItemsDiscovered(resultitems);

                                continue;
                            }

                            Backend.Cache.PutTidalPlaylist(playlistid, item.Item);

                            Backend.Enqueue(new ScanPlaylistWorkItem(Backend, Scan, playlistid, item.Created, item.Item.LastUpdated,
                                (Result result1) => { return; }));
                        }

                        if (result.Value.TotalCount > result.Value.Items.Count + result.Value.Offset &&
                            result.Value.Items.Count > 0)
                        {
                            Backend.Enqueue(new ScanFavoritePlaylistsWorkItem(
                                Backend, Scan, result.Value.Offset + result.Value.Items.Count));
                        }

                        cb_result(Status.Success);
                    }
                    else
                    {
                        if (result.Status == Status.NotFound)
                        {
                            cb_result(Status.Success);
                        }
                        else
                            cb_result(result);
                    }
                });
            }
        }

        /// <summary>
        /// Availability and disk-scan state never change for this backend, so subscribers are
        /// discarded.
        /// </summary>
        public event StorageBackendAvailabilityChangedDelegate AvailabilityChanged { add { } remove { } }
        public event StorageBackendIsScanningDiskChangedDelegate IsScanningDiskChanged { add { } remove { } }
        public StorageBackendType Type => StorageBackendType.Tidal;
        /// <summary>
        /// No forced scan is offered; ForceScan throws.
        /// </summary>
        public bool SupportsForceScan => false;
        public bool SupportsRealTimeWatching => false;
        public string ReasonForNotAvailable => null;
        public Guid UniqueId => _uniqueId;
        public string DisplayName => "My Tidal Library";
        public bool IsAvailable => true;
        public bool IsScanningDisk => false;
        public int? ScannedFileCount => null;


        /// <summary>
        /// Loads the stored library for this user, or starts with an empty one so scans have
        /// something to compare against. It then applies the settings and subscribes to their
        /// changes.
        /// </summary>
        public TidalStorageBackend(State state, Guid uniqueid, Module module, Zalsabex.Tidal.Proxy proxy, TidalCache cache)
        {
            _module = module;
            _state = state;
            _proxy = proxy;
            _cache = cache;
            _uniqueId = uniqueid;

            // The directory name comes from an MD5 of the user id, one per user.
            _cache_dir = Path.Combine(state.Config.CacheLocation, "tidal", Utils.StringMD5(_proxy.UserId));

            _cachedlibrary = _cache.GetLibrary(_proxy.UserId);
            if (_cachedlibrary == null)
            {
                _cachedlibrary = new TidalCachedLibrary();
            }

            // Registry key also derived from the user id's MD5, so each user has a separate sync
            // version.
            _reg_sync_version = new EldelinRegistry("Core", "tidal_storage_sync_version_" + Utils.StringMD5(_proxy.UserId));
            // Created before any scan, so VerifyAndBeginSyncCallbacks works for the first one.
            _future_scan_callbacks = new List<ResultCallback>();

            UpdateBits();
            bit_max_pending_http_requests_high.Changed += ev_bit_changed;
            bit_max_pending_http_requests_low.Changed += ev_bit_changed;
            bit_metadata_refresh_interval_hours.Changed += ev_bit_changed;

            if (!System.IO.Directory.Exists(_cache_dir))
            {
                System.IO.Directory.CreateDirectory(_cache_dir);
            }
        }

        void ev_bit_changed(Bit a)
        {
            UpdateBits();
        }

        /// <summary>
        /// Applies the current settings with defaults 8, 2 and 72 hours. The interval goes to the
        /// static field, which also moves the time buckets of ModificationTime.
        /// </summary>
        void UpdateBits()
        {
            MaxPendingOpCount = bit_max_pending_http_requests_high.GetInt(8);
            MaxLowPendingOpCount = bit_max_pending_http_requests_low.GetInt(2);
            FullRefreshInterval = TimeSpan.FromHours(bit_metadata_refresh_interval_hours.GetInt(72));
        }

        /// <summary>
        /// Modification time given to scanned items. Normally it is now rounded down to a multiple
        /// of FullRefreshInterval counted from DateTime's tick zero. Every call inside one bucket
        /// returns the same instant, so rescans leave items unchanged; the first scan in a new
        /// bucket gives every item a new time, which ev_items_discovered reports as modified.
        /// During a version-forced full sync the pinned time is returned instead.
        /// </summary>
        public DateTime ModificationTime
        {
            get
            {
                if (_fullsync_modtime != null)
                    return _fullsync_modtime.Value;

                // Example: with a 72-hour interval, calls made 10 and 50 hours after a bucket
                // boundary both return that boundary; a call 75 hours after it returns the next
                // one.
                long now = DateTime.UtcNow.Ticks;
                return new DateTime(now - (now % FullRefreshInterval.Ticks), DateTimeKind.Utc);
            }
        }

        /// <summary>
        /// Stops diffing: with _existing_files null, both diff handlers return early and
        /// notifications stop. A handle that is no longer current is ignored.
        /// </summary>
        void _EndChangeDetection(TidalStorageChangeDetection cd)
        {
            lock (_lock)
            {
                if (_cd != cd)
                    return;

                Debug.WriteTrace("[tidal] ending change detection");

                _cb_cx = null;
                _cb_added = null;
                _cb_removed = null;
                _existing_files = null;

                _cd = null;
            }
        }

        /// <summary>
        /// Every remote call is bracketed by this and the decrement, using the same item, so the
        /// counter of that item's priority returns to its previous value when the call ends.
        /// </summary>
        private void IncrementPendingOpCount(WorkItem item)
        {
            if (item.IsLowPriority)
                _lopendingopcount++;
            else
                _pendingopcount++;
        }

        private void DecrementPendingOpCount(WorkItem item)
        {
            if (item.IsLowPriority)
                _lopendingopcount--;
            else
                _pendingopcount--;
        }

        /// <summary>
        /// Each write item calls this in its constructor, before it is queued, so a sync started by
        /// one finishing write waits for the others.
        /// </summary>
        private void IncrementDelaySync()
        {
            _delay_sync_refcount++;
        }

        /// <summary>
        /// When the last outstanding write completes, a forced sync runs. It is playlist-only only
        /// if every write completed since the previous such sync was a playlist edit. Example: a
        /// playlist update (true) followed by a track removal (false) gives false, so a full sync
        /// runs. The flag is reset to true afterwards.
        /// </summary>
        private void DecrementDelaySync(bool isplaylistonly = false)
        {            
            _delay_sync_isplaylistonly = isplaylistonly && _delay_sync_isplaylistonly;
            if (--_delay_sync_refcount == 0)
            {
                _Sync(force: true, isplaylistonly: _delay_sync_isplaylistonly);
                _delay_sync_isplaylistonly = true;
            }
        }

        /// <summary>
        /// Scan in progress, or null; _Spin drops scan work items that belong to any other scan.
        /// </summary>
        Scan _scan;
        IList<ResultCallback> _future_scan_callbacks;

        /// <summary>
        /// Queues a callback for the current scan, or for the next scan if none is running.
        /// </summary>
        void AddSyncCallBack(ResultCallback cb_result)
        {
            _future_scan_callbacks.Add(cb_result);
            VerifyAndBeginSyncCallbacks();
        }

        /// <summary>
        /// Moves waiting callbacks onto the current scan. Each new scan calls this right after it
        /// is created, so callbacks queued while idle report that scan's outcome.
        /// </summary>
        void VerifyAndBeginSyncCallbacks()
        {
            if (_scan != null)
            {
                foreach(var cb in _future_scan_callbacks)
                {
                    _scan.AddCallBack(cb);
                }

                _future_scan_callbacks.Clear();
            }
        }

        Module Module { get { return _module; } }
        State State { get { return _state; } }

        Zalsabex.Tidal.Proxy Proxy { get { return _proxy; } }
        TidalCache Cache { get { return _cache; } }
        TidalCachedLibrary CachedLibrary { get { return _cachedlibrary; } }

        /// <summary>
        /// Runs its body once. It cancels the running scan, clears the sync status and unsubscribes
        /// from settings; _Spin and the periodic timer check _isdisposed and stop working.
        /// </summary>
        public void Dispose()
        {
            Debug.WriteDebug("[tidal/storage] dispose");

            if (_isdisposed)
                return;

            _isdisposed = true;

            if (_scan != null)
                _scan.Cancel();

            _state.BackgroundWork.TidalLibrarySync.UpdateLastSyncTime(null);
            _state.BackgroundWork.TidalLibrarySync.Update(isSyncing: false);

            bit_max_pending_http_requests_high.Changed -= ev_bit_changed;
            bit_max_pending_http_requests_low.Changed -= ev_bit_changed;
            bit_metadata_refresh_interval_hours.Changed -= ev_bit_changed;
        }

        public void ForceScan()
        {
            throw new global::System.NotSupportedException();
        }

        /// <summary>
        /// Starts the only allowed change-detection session. It captures the calling thread for
        /// notifications, copies the known files into _existing_files and starts a forced sync. A
        /// two-hour timer then requests non-forced syncs, which are skipped while a scan is
        /// running.
        /// </summary>
        public IEndChangeDetection BeginChangeDetection(
                IEnumerable<ExistingMediaFile> existingFiles,
                StorageBackendMediaFilesAddedDelegate cb_added,
                StorageBackendMediaFilesRemovedDelegate cb_removed,
                StorageBackendMediaFilesModifiedDelegate cb_modified)
        {
            lock (_lock)
            {
                Debug.WriteTrace("[tidal] beginning change detection");

                if (_cd != null)
                    throw new InvalidOperationException("only one change detection allowed at a time");

                _cd = new TidalStorageChangeDetection(this);

                _cb_cx = CallingThread.Current;
                _cb_added = cb_added;
                _cb_removed = cb_removed;
                _cb_modified = cb_modified;

                _existing_files = new Dictionary<Sooid, LibraryItem>();

                foreach (var mf in existingFiles)
                    _existing_files[mf.Key] = new LibraryItem(mf);

                // Forced, so a scan already running is canceled and restarted with the new
                // known-file map in place.
                _Sync(force: true);

                CallingThread.Current.AddPeriodicTimer((int)TimeSpan.FromHours(2).TotalMilliseconds,
                    () =>
                    {
                        if (_isdisposed)
                            return true;

                        _Sync();

                        return false;
                    });

                return _cd;
            }
        }


        /// <summary>
        /// Forced: a running scan is canceled and replaced.
        /// </summary>
        public void Sync()
        {
            _Sync(force: true);
        }

        /// <summary>
        /// Not forced: ignored while any scan is running.
        /// </summary>
        public void SyncPlaylists()
        {
            _Sync(isplaylistonly: true);
        }

        /// <summary>
        /// Retries every second while any scan runs, with no limit, and then refreshes the single
        /// playlist.
        /// </summary>
        public void SyncPlaylist(Sooid playlistSooid, ResultCallback<MediaFile> cb_result)
        {
            Debug.WriteTrace($"[tidal/storage] sync playlist={playlistSooid}");

            // verify if there's a _scan in progress
            if (_scan != null)
            {
                Log.WriteTrace("Sync playlist requested, but a sync is in progress. Waiting...");
                CallingThread.Current.AddOneShotTimer(1000, () =>
                {
                    SyncPlaylist(playlistSooid, cb_result);
                });
            }
            else
            {
                _SyncPlaylist(playlistSooid, cb_result);
            }
        }

        /// <summary>
        /// Runs a scan for one playlist without the timestamp check, then answers with the
        /// playlist's media file or an error status. The root item runs directly rather than
        /// through the queue; its track fetch is queued.
        /// </summary>
        public void _SyncPlaylist(Sooid playlistSooid, ResultCallback<MediaFile> cb_result)
        {

            _state.BackgroundWork.TidalLibrarySync.Update(isSyncing: true);

            _scan = new Scan(this, false);
            _scan.ItemsDiscovered += ev_items_discovered;
            _scan.LibraryUpdated += ev_libraryupdated;

            VerifyAndBeginSyncCallbacks();

            var sw = global::System.Diagnostics.Stopwatch.StartNew();

            var sid = _scan.Id;

            // Starts from the current library because the finished scan's library replaces the
            // cached library whole; starting from an empty one would make every other item look
            // deleted.
            _scan.CachedLibrary = this.CachedLibrary.Clone();

            var item = new ScanSinglePlaylistWorkItem(this, _scan, playlistSooid);

            item.Run((result)=> {

                // Clears _scan only if it is still this scan; otherwise a forced sync started
                // meanwhile owns it.
                if (_scan?.Id == sid)
                {
                    _scan = null;
                    _state.BackgroundWork.TidalLibrarySync.Update(isSyncing: false);
                }

                if (result.IsSuccess)
                {
                    Log.WriteTrace($"[tidal/storage] sync playlist {playlistSooid} successful for scan {sid}: {sw.ElapsedMilliseconds}ms");
                    // The media file is built from the cached header, with its creation and
                    // LastUpdated times; without a header the caller gets NotFound.
                    if (Cache.TryGetTidalPlaylist(playlistSooid, out var playlist))
                    {
                        var d = new LibraryItem(playlistSooid, playlist.Created, playlist.LastUpdated);
                        cb_result(_PlaylistToMediaFile(d, playlist));
                    }
                    else
                    {
                        cb_result(Status.NotFound);
                    }
                }
                else
                {
                    Log.WriteTrace($"[tidal/storage] sync playlist {playlistSooid} unsuccessful for scan {sid}: {sw.ElapsedMilliseconds}ms, {result}");

                    cb_result(result.Status);
                }
            
            });
        }

        /// <summary>
        /// Starts a library scan. A non-forced request is ignored while one runs; a forced one
        /// cancels it. Example: canceling a full scan for a playlist-only request gives a full
        /// scan, because the new scan is playlist-only only if both were.
        /// </summary>
        void _Sync(bool force = false, bool isplaylistonly = false)
        {
            Debug.WriteTrace($"[tidal/storage] sync force={force}, isplaylistonly={isplaylistonly}");

            if (!force && _scan != null)
            {
                Log.WriteTrace("[tidal/storage] sync requested, but another is in progress. Ignoring request");
                return;
            }

            if (_scan != null)
            {
                Log.WriteTrace("[tidal/storage] canceling in-progress sync");
                isplaylistonly = _scan.IsPlaylistOnly && isplaylistonly;
                _scan.Cancel();
                _scan = null;
            }

            _state.BackgroundWork.TidalLibrarySync.Update(isSyncing: true);

            _scan = new Scan(this, isplaylistonly: isplaylistonly);
            _scan.ItemsDiscovered += ev_items_discovered;
            _scan.LibraryUpdated += ev_libraryupdated;

            VerifyAndBeginSyncCallbacks();

            var sw = global::System.Diagnostics.Stopwatch.StartNew();

            // On completion, success or not, _scan is cleared and the syncing status reset.
            _scan.Run((result)=> {

                _scan = null;
                _state.BackgroundWork.TidalLibrarySync.Update(isSyncing: false);

                if (result.IsSuccess)
                {
                    Log.WriteTrace("[tidal/storage] sync completed successfully in {0}ms", sw.ElapsedMilliseconds);
                    _state.BackgroundWork.TidalLibrarySync.UpdateLastSyncTime(DateTime.UtcNow);

                    // Only a successful sync records the version and unpins the modification time,
                    // so a failed version-forced sync keeps the pinned time for later scans in
                    // this instance.
                    _reg_sync_version.Int = CurrentSyncVersion;
                    _fullsync_modtime = null;
                }
                else
                {
                    Log.WriteTrace("[tidal/storage] sync completed unsuccessfully in {0}ms: {1}", sw.ElapsedMilliseconds, result);
                }            
            });
        }

        /// <summary>
        /// Flattens a library into items keyed by id. Later writes overwrite earlier ones: album
        /// tracks first, then favorite tracks, then playlists. Example: a track both on a favorite
        /// album and among favorite tracks keeps the favorite track's times.
        /// </summary>
        Dictionary<Sooid, LibraryItem> _ComputeLibraryItems(TidalCachedLibrary library)
        {
            var resultitems = new Dictionary<Sooid, LibraryItem>();
            foreach (var album in library.FavoriteAlbums.Values)
            {
                foreach (var trackid in album.TrackIds)
                {
                    resultitems[trackid] = new LibraryItem(trackid, album.Created, album.Modified);
                }

            }
            foreach (var track in library.FavoriteTracks.Values)
            {
                resultitems[track.TrackId] = new LibraryItem(track.TrackId, track.Created, track.Modified);
            }
            foreach (var playlist in library.Playlists.Values)
            {
                resultitems[playlist.PlaylistId] = new LibraryItem(playlist.PlaylistId, playlist.Created, playlist.Modified);
            }

            return resultitems;
        }

        /// <summary>
        /// Runs when a scan finishes. It stores and installs the new library, then, if change
        /// detection is on, reports ids that dropped out of the library as removed and library
        /// items not yet known as added.
        /// </summary>
        void ev_libraryupdated(Scan scan, TidalCachedLibrary library)
        {
            Debug.WriteInfo("[tidal/storage] Scan reported Library updated LastScanned=" + library.LastScanned.ToString());

            lock (_lock)
            {
                if (_isdisposed)
                {
                    Debug.WriteInfo("     not reporting changes because dispose");
                    return;
                }

                if (!scan.IsPlaylistOnly)
                {
                    Debug.WriteInfo("[tidal/storage] Library for userid {0} has:", Proxy.UserId);
                    Debug.WriteInfo("[tidal/storage]     {0} tracks", library.FavoriteTracks.Count);
                    Debug.WriteInfo("[tidal/storage]     {0} albums", library.FavoriteAlbums.Count);
                }
                Debug.WriteInfo("[tidal/storage]     {0} favorite + created playlists", library.Playlists.Count);

                // Stored before the diff, so the persisted library matches _cachedlibrary even
                // when change detection is off.
                Cache.PutLibrary(Proxy.UserId, library);

                _cachedlibrary = library;

                if (_existing_files == null) // not doing change detection
                {
                    Debug.WriteInfo("     not syncing changes because change detection inactive");
                    return;
                }

                var computedliberary = _ComputeLibraryItems(library);

                // remove from _existing_files anything not in local library

                var deleted = _existing_files.Keys.Except(computedliberary.Keys).ToList();
                // Removals go out in batches of 50, each posted to the change-detection thread. In
                // C# each foreach iteration has its own variable, so every posted action keeps its
                // own batch. The ids leave _existing_files right away.
                if (deleted.Count > 0)
                {
                    Debug.WriteInfo("[tidal/storage] Syncing {0} deletes", deleted.Count);
                    foreach (var partition in deleted.Partition(50))
                        _cb_cx.Post(() => {

                            if (_cb_removed != null)
                                _cb_removed(this, partition);

                        }
                        );
                    foreach (var r in deleted)
                    {
                        _existing_files.Remove(r);
                    }
                }

                // any track or album not in _existing_files is a new file
                var adds = computedliberary.Values.Where(x => !_existing_files.ContainsKey(x.ItemId)).ToList();
                // Items not yet known are converted and posted in batches of 50.
                if (adds.Count > 0)
                {
                    Debug.WriteInfo("[tidal/storage] Syncing {0} adds", adds.Count);
                    var partitionsize = 50;
                    foreach (var partition in adds.Partition(partitionsize))
                    {
                        NotifyAdds(partition.ToList());
                    }
                }
            }
        }

        /// <summary>
        /// Converts items to media files from the caches, dropping any that cannot be built, and
        /// posts them as added.
        /// </summary>
        void NotifyAdds(IList<LibraryItem> litems)
        {
            if (litems.Count > 0)
            {
                var mfs = GetMediaFiles(litems);
                NotifyMediaFilesAdded(mfs);
            }
        }

        /// <summary>
        /// Same conversion as NotifyAdds; the inner call resolves to the MediaFile overload because
        /// mfs is a list of MediaFile.
        /// </summary>
        void NotifyMediaFilesAdded(IList<LibraryItem> litems, string tag = null)
        {
            if (litems.Count > 0)
            {
                var mfs = GetMediaFiles(litems);
                NotifyMediaFilesAdded(mfs);
            }
        }

        /// <summary>
        /// Reports items right after a local change, before the next sync confirms them. Only ids
        /// not already known are taken. They are recorded in _existing_files, so a later scan
        /// compares against them and reports them only if their times differ.
        /// </summary>
        void FakeDiscovery(IList<LibraryItem> litems)
        {
            lock (_lock)
            {
                if (_isdisposed)
                    return;

                if (_existing_files == null)
                    return;

                var newlitems = litems.Where(x => !_existing_files.ContainsKey(x.ItemId)).ToList();

                if (newlitems.Count == 0)
                    return;

                Debug.WriteInfo("[tidal/storage] FakeDiscovery: {0} new items discovered", newlitems.Count);

                // Add them to _exitingfiles so we can watch for additional changes

                foreach (var newlitem in newlitems)
                {
                    _existing_files[newlitem.ItemId] = newlitem;
                }

                foreach (var partition in newlitems.Partition(50))
                {
                    NotifyAdds(partition.ToList());
                }
            }
        }

        /// <summary>
        /// Diffs a scan's batch against the known files. Example: an item known with modification
        /// bucket A that arrives with bucket B is replaced and reported modified. An unknown id is
        /// recorded and reported added. Equal creation and modification ticks report nothing.
        /// </summary>
        void ev_items_discovered(Scan scan, IList<LibraryItem> items)
        {
            lock (_lock)
            {
                if (_isdisposed)
                    return;

                if (_existing_files == null)
                    return;

                
                var adds = new List<LibraryItem>();
                var mods = new List<LibraryItem>();
                foreach (var item in items)
                {
                    LibraryItem previous;
                    if (_existing_files.TryGetValue(item.ItemId, out previous))
                    {
                        if (previous.CreationTime != item.CreationTime ||
                            previous.ModificationTime != item.ModificationTime)
                        {
                            _existing_files[item.ItemId] = item;
                            mods.Add(item);
                        }
                    }
                    else
                    {
                        _existing_files[item.ItemId] = item;
                        adds.Add(item);
                    }
                }

                // Both kinds go out in batches of 50.
                if (mods.Count > 0)
                {
                    Debug.WriteTrace($"[tidal/storage] Scan {scan.Id} reported {mods.Count} items modified");

                    foreach (var partition in mods.Partition(50))
                        NotifyMediaFilesModified(partition.ToList());
                }

                if (adds.Count > 0)
                {
                    Debug.WriteTrace($"[tidal/storage] Scan {scan.Id} reported {adds.Count} new items discovered");

                    foreach (var partition in adds.Partition(50))
                        NotifyAdds(partition.ToList());
                }
            }
        }

        /// <summary>
        /// True at most once per instance, when the stored sync version is missing or differs from
        /// the current one. Firing also pins the modification time to now, so every rescanned item
        /// differs from its stored time and is reported modified.
        /// </summary>
        bool NeedsFullSync()
        {
            if (_didfullsync)
                return false;

            if (!_reg_sync_version.Exists || _reg_sync_version.Int != CurrentSyncVersion)
            {
                Debug.WriteTrace("[tidal/storage] forcing full sync because of version# {0} => {1}", _reg_sync_version.Int, CurrentSyncVersion);
                _fullsync_modtime = DateTime.UtcNow;
                return (_didfullsync = true);
            }

            return false;
        }

        /// <summary>
        /// timepastdue is how far beyond the interval the last scan lies. Example: last scanned 80
        /// hours ago with a 72-hour interval gives 8 hours; a library never scanned uses
        /// DateTime.MinValue and gives a very large value. Without background scheduling any
        /// positive value is ready; with it, the scheduler decides from that value.
        /// </summary>
        bool _ReadyForFullRefresh()
        {
            var lasttime = CachedLibrary.LastScanned ?? DateTime.MinValue;
            var now = DateTime.UtcNow;
            var timepastdue = now - lasttime - FullRefreshInterval;

            if (!_state.BackgroundWork.BackgroundWorkSchedulingEnabled)
                return timepastdue > TimeSpan.Zero;

            var ready = _state.BackgroundWork.ShouldScheduleBackgroundWork(timepastdue);

            if (ready)
            {
                Log.WriteInfo($"[bg scheduler] type {Type} ready for full refresh...");
                Log.WriteInfo($"[bg scheduler]    now={now} last_time={lasttime} FullRefreshInterval={FullRefreshInterval} is within time window={_state.BackgroundWork.IsWithinUserBackgroundUpdateTimeWindow} time past due={timepastdue}");
            }

            return ready;
        }

        /// <summary>
        /// Called on the skip paths, before anything overwrites the cached header. It warns when
        /// the track count, duration or image differ even though LastUpdated matched and the track
        /// fetch is being skipped.
        /// </summary>
        private void LogIfRotatedWithoutTimestampBump(Sooid playlistid, Zalsabex.Tidal.Playlist incoming)
        {
            if (!Cache.TryGetTidalPlaylist(playlistid, out var existing_playlist))
                return;

            if (existing_playlist.NumberOfTracks != incoming.NumberOfTracks
                || existing_playlist.Duration != incoming.Duration
                || existing_playlist.SquareImage != incoming.SquareImage)
            {
                Debug.WriteWarning(
                    "[tidal/storage] playlist {0} \"{1}\" content changed but lastUpdated did not ({2}): tracks {3}=>{4} duration {5}=>{6} image changed={7}",
                    playlistid,
                    incoming.Title,
                    incoming.LastUpdated,
                    existing_playlist.NumberOfTracks,
                    incoming.NumberOfTracks,
                    existing_playlist.Duration,
                    incoming.Duration,
                    existing_playlist.SquareImage != incoming.SquareImage);
            }
        }

        /// <summary>
        /// Items that cannot be built are dropped, so the list may be shorter than the input.
        /// </summary>
        IList<MediaFile> GetMediaFiles(IList<LibraryItem> items)
        {
            lock (_lock)
            {
                return items.Select(x => _Locked_GetMediaFile(x)).Where(x => x != null).ToList();
            }
        }

        private void Enqueue(WorkItem work) // enqueues to a queue, then runs what it can
        {
            // _Spin runs at once, so the item may start before Enqueue returns.
            if (work.IsLowPriority)
                _loworkq.Enqueue(work);
            else
                _workq.Enqueue(work);

            _Spin();
        }

        private readonly Queue<WorkItem> _workq = new Queue<WorkItem>();
        private readonly Queue<WorkItem> _loworkq = new Queue<WorkItem>();

        /// <summary>
        /// Drains the queues, high priority first and low priority only when the high queue is
        /// empty. It stops when a pending counter is above its limit or both queues are empty. Each
        /// started item's completion calls _Spin again, which resumes the drain.
        /// </summary>
        private void _Spin()
        {
            if (_isdisposed)
                return;

            while (true)
            {
                if (_pendingopcount > MaxPendingOpCount)
                    return;

                if (_workq.Count > 0)
                {

                    var work = _workq.Dequeue();

                    var scanwork = work as ScanWorkItem;
                    if (scanwork != null)
                    {
                        // Scan work from a scan that has since been replaced is dropped; a canceled
                        // one runs only to report Canceled. A canceled scan ignores DecRef, so
                        // dropping its items does not disturb any reference count.
                        if (scanwork.Scan != _scan)
                        {
                            // Canceled items run only to report Canceled; others are dropped.
                            if (scanwork.Scan.IsCanceled)
                                work.Run(result => { });
                            continue;
                        }
                    }

                    work.Run(
                        result => _Spin() 
                    );
                }
                else if (_loworkq.Count > 0)
                {
                    // The low-priority limit is checked only here; the high-priority limit above
                    // also applies, so low work starts only when both allow it.
                    if (_lopendingopcount > MaxLowPendingOpCount)
                        return;

                    var work = _loworkq.Dequeue();

                    var scanwork = work as ScanWorkItem;
                    if (scanwork != null)
                    {
                        // Stale scan work in the low queue is dropped without reporting.
                        if (scanwork.Scan != _scan)
                            continue;
                    }

                    work.Run(
                        result => _Spin()
                    );
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Tracks come from cached media and playlists from cached headers; other types, such as
        /// albums, yield null.
        /// </summary>
        MediaFile _Locked_GetMediaFile(LibraryItem item)
        {
            if (item.ItemId.Type == (int)Sooid.Types.Track)
            {
                if (Cache.TryGetMedia(item.ItemId, out var media))
                {
                    return _TrackToMediaFile(item, media);
                }
                Debug.WriteWarning("[tidal/storage] metadata not found in cache for track {0}--should be impossible", item.ItemId);
                return null;
            }

            if (item.ItemId.Type == (int)Sooid.Types.Playlist)
            {
                if (Cache.TryGetTidalPlaylist(item.ItemId, out var playlist))
                {
                    return _PlaylistToMediaFile(item, playlist);
                }
                Debug.WriteWarning("[tidal/storage] playlistid {0} not found in cache--should be impossible", item.ItemId);
                return null;
            }

            return null;
        }

        /// <summary>
        /// Modification events carry only the id and tick times, unlike adds, which carry full
        /// media files.
        /// </summary>
        void NotifyMediaFilesModified(IList<LibraryItem> files)
        {
            if (_cb_cx != null)
            {
                _cb_cx.Post(
                    () =>
                    {
                        if (_cb_modified != null)
                            _cb_modified(this, new MediaFileModificationGroup(files.Select(x => new MediaFileModification(x.ItemId, x.CreationTime, x.ModificationTime))));
                    });
            }
        }

        /// <summary>
        /// The added callback is read when the posted action runs, so a session ended by then, with
        /// its callback cleared, receives nothing.
        /// </summary>
        void NotifyMediaFilesAdded(IList<MediaFile> files)
        {
            if (_cb_cx != null)
            {
                _cb_cx.Post(
                    () =>
                    {
                        if (_cb_added != null)
                            _cb_added(this, new LazyMediaFileGroup(new MediaFileGroup(files)));
                    });
            }
        }

        /// <summary>
        /// Builds a track media file from cached metadata. The import date is the item's creation
        /// ticks read as UTC. Streaming rights, when present, are stored as an encoded compact text
        /// message, with missing dates left null.
        /// </summary>
        MediaFile _TrackToMediaFile(LibraryItem item, Zalsabex.ServiceProxies.MetadataService2.Media media)
        {

            var mtags = new MusicTags(null)
            {
                Length = media.lengthSeconds,
                Title = media.title,
                Album = media.albumTitle,
                AlbumArtist = media.albumArtist,
                TrackNumber = media.trackNumber,
                MediaNumber = media.mediaNumber,
                SampleRate = media.sampleRate,
                BitsPerSample = media.bitsPerSample,
                Channels = media.channels,
                MQASampleRate = media.mqaOriginalSampleRate,
                Format = media.format?.ToLowerInvariant(),
                TidalTrackId = new Sooid(media.trackId),
                TidalAlbumId = new Sooid(media.albumId),
                TidalImportDate = new DateTime(item.CreationTime, DateTimeKind.Utc),
            };

            if (media.streamingRights != null)
            {
                mtags.TrackRights = new TidalTrackCopyright()
                {
                    AllowStreaming = media.streamingRights.allowStreaming,
                    StreamingStartDate = Eldelin.Msg.Common.DateTime.FromUtcDateTime(media.streamingRights.streamingStartDate == null ? null : DateTime.Parse(media.streamingRights.streamingStartDate)),
                    StreamingEndDate = Eldelin.Msg.Common.DateTime.FromUtcDateTime(media.streamingRights.streamingEndDate == null ? null : DateTime.Parse(media.streamingRights.streamingEndDate))                    
                }.EncodeCompactTextMessage();
            }
            return new MediaFile(
                item.ItemId, null, null, null,
                item.CreationTime, item.ModificationTime,
                null, -1, MediaFileType.TidalTrack, mtags.ToCleanTags());
        }

        /// <summary>
        /// Creates the playlist remotely, then makes it visible at once. It caches the header, adds
        /// an entry with the ETag from the reply to the current library, reports it through
        /// FakeDiscovery and returns its media file. On failure the error is passed through.
        /// </summary>
        internal void CreateNewPlaylistMediaFile(PlaylistParameters parameters, ResultCallback<MediaFile> cb_result)
        {
            _proxy.AddPlaylist(_module.UserId, parameters.Name, parameters.Description, (Result<Zalsabex.Tidal.Playlist> result) => {

                if (result.IsSuccess) {
                    var tidalplaylist = result.Value;
                    var etag = result.Value.OriginalJson.GetOptString("ETag");
                    var sooidplaylistid = TidalUtils.ToTidalPlaylistSooid(tidalplaylist.PlaylistId);
                    Log.WriteTrace($"[tidal/storage] Successfully posted new playlist {parameters.Name} / {sooidplaylistid}");
                    var item = new LibraryItem(sooidplaylistid, tidalplaylist.Created, tidalplaylist.LastUpdated);
                    var cachedplaylist = new TidalCachedPlaylist { PlaylistId = item.ItemId, ETag = etag };
                    Cache.PutTidalPlaylist(sooidplaylistid, tidalplaylist);
                    CachedLibrary.Playlists[sooidplaylistid] = cachedplaylist;
                    FakeDiscovery(new LibraryItem[] { item });
                    var mediafile = _PlaylistToMediaFile(item, tidalplaylist);
                    cb_result(mediafile);
                } else {
                    Log.WriteWarning("[tidal/storage] Failed to post new playlist " + parameters.Name + " to TIDAL");
                    cb_result(new Result<MediaFile>(result));
                }
            });
        }

        /// <summary>
        /// Reads the playlist's entry from both the running scan's library and the cached library,
        /// and uses the one with the later Modified, counting null as earliest. Example: a scan
        /// entry at T2 and a cached entry at an earlier T1 give the scan entry. Returns null when
        /// neither has it.
        /// </summary>
        MediaFile _PlaylistToMediaFile(LibraryItem item, Zalsabex.Tidal.Playlist playlist)
        {
            TidalCachedPlaylist cachedplaylist = null;
            TidalCachedPlaylist cachedplaylist2 = null;
            TidalCachedPlaylist cachedplaylist3 = null;
            _scan?.CachedLibrary?.Playlists?.TryGetValue(item.ItemId, out cachedplaylist);
            _cachedlibrary?.Playlists?.TryGetValue(item.ItemId, out cachedplaylist2);
            if (cachedplaylist == null && cachedplaylist2 == null)
            {
                Debug.WriteWarning("[tidal/storage] playlistid {0} not found in cache--should be impossible", item.ItemId);
                return null;
            }

            cachedplaylist3 = (new List<TidalCachedPlaylist> { cachedplaylist, cachedplaylist2 })
                .Where(x => x != null)
                .MaxBy(x => x.Modified ?? DateTime.MinValue);

            Log.WriteTrace($"[tidal/storage] playlist {playlist.Title} (id={playlist.PlaylistId}) has c0=({cachedplaylist?.Modified}), c1=({cachedplaylist2?.Modified})");

            // Metadata holds the raw playlist JSON, the encoded track ids one per line in playlist
            // order, and LastUpdated as a UTC round-trip timestamp when known.
            var metadatums = new MultiDictionary<string, string>();
            metadatums.Replace("playlist", JSON.JsonEncode(playlist.OriginalJson));
            metadatums.Replace("playlisttracks", string.Join("\n", cachedplaylist3.TrackIds.Select(x => x.Encode())));
            if (playlist.LastUpdated != null)
                metadatums.Replace("playlistmtime", playlist.LastUpdated.Value.ToUniversalTime().ToString("o"));

            return new MediaFile(
                item.ItemId, null, null, null,
                item.CreationTime, item.ModificationTime,
                null, -1, MediaFileType.TidalPlaylist, metadatums);
        }

        /// <summary>
        /// Looks the id up among the known files, so only items already reported can be returned.
        /// </summary>
        MediaFile _Locked_GetMediaFile(Sooid itemid)
        {
            LibraryItem litem;
            if (!_existing_files.TryGetValue(itemid, out litem))
                return null;

            return _Locked_GetMediaFile(litem);
        }

        /// <summary>
        /// Unknown or unbuildable ids are skipped; the callback runs synchronously after the lock
        /// is released.
        /// </summary>
        public void GetMediaFiles(IEnumerable<Sooid> filekeys, Callback<IList<MediaFile>> cb_files)
        {
            var result = new List<MediaFile>();

            lock (_lock)
            {
                foreach (var filekey in filekeys)
                {
                    var file = _Locked_GetMediaFile(filekey);
                    if (file != null)
                        result.Add(file);
                }
            }

            cb_files(result);
        }

        /// <summary>
        /// Passes null to the callback when the id is not known.
        /// </summary>
        private void GetMediaFile(Sooid filekey, Callback<MediaFile> cb_file)
        {
            MediaFile mf;

            lock (_lock)
            {
                mf = _Locked_GetMediaFile(filekey);
            }

            cb_file(mf);
        }


        /// <summary>
        /// Fetches media for a batch of newly added tracks, caches it and reports the tracks
        /// through FakeDiscovery with creation time now and no modification time. Tracks missing
        /// from the reply are not reported.
        /// </summary>
        class FakeDiscoverTracksWorkItem : WorkItem
        {
            private readonly IList<Sooid> _trackids;

            public FakeDiscoverTracksWorkItem(TidalStorageBackend backend, IList<Sooid> trackids)
                : base(backend)
            {
                _trackids = trackids;
            }

            protected async override void Imp(ResultCallback cb_result)
            {
                Backend.IncrementPendingOpCount(this);
                var mediares = await Backend._md2.GetTracksMedia(_trackids.Select(x=>x.ToString()).ToList(), new[] { Backend.Module.TidalContext.Collection});
                Backend.DecrementPendingOpCount(this);
                if (mediares.IsSuccess)
                {
                    var litems = new List<LibraryItem>();
                    foreach (var media in mediares.Value.media)
                    {
                        Sooid sooid = new Sooid(media.trackId);
                        Backend.Cache.PutMedia(sooid, media);
                        litems.Add(new LibraryItem(sooid, DateTime.UtcNow, null));
                    }

                    Backend.FakeDiscovery(litems);
                    cb_result(Status.Success);
                }
                else
                {
                    Debug.WriteInfo("GetTrackLites failed in FakeDiscoverTracksWorkItem");
                    cb_result(mediares);
                }
            }
        }

        /// <summary>
        /// Reports a newly added album's tracks, from the cached track list when the album is
        /// already in the library and otherwise from a metadata fetch. A missing album completes as
        /// success.
        /// </summary>
        class FakeDiscoverAlbumWorkItem : WorkItem
        {
            private readonly Sooid _albumid;

            public FakeDiscoverAlbumWorkItem(TidalStorageBackend backend, Sooid albumid)
                : base(backend)
            {
                _albumid = albumid;
            }

            protected async override void Imp(ResultCallback cb_result)
            {
                if (Backend.CachedLibrary.FavoriteAlbums.TryGetValue(_albumid, out var album))
                {
                    var od = album.TrackIds.Select(x => new LibraryItem(x, DateTime.UtcNow, null)).ToList();
                    Backend.FakeDiscovery(od);
                    cb_result(Status.Success);
                    return;
                }

                Backend.IncrementPendingOpCount(this);
                var result = await Backend._md2.GetAlbumMedia(_albumid.ToString(), new[] { Backend.Module.TidalContext.Collection });
                Backend.DecrementPendingOpCount(this);

                if (result.IsSuccess)
                {
                    var litems = new List<LibraryItem>();
                    foreach (var media in result.Value.media)
                    {
                        Sooid sooid = new Sooid(media.trackId);
                        Backend.Cache.PutMedia(sooid, media);
                        litems.Add(new LibraryItem(sooid, DateTime.UtcNow, null));
                    }

                    Backend.FakeDiscovery(litems);
                    cb_result(Status.Success);
                }
                else if (result.Status == Status.NotFound)
                {
                    cb_result(Status.Success);
                }
                else
                {
                    cb_result(result);
                }
            }
        }

        /// <summary>
        /// Adds a favorite album remotely. The delay-sync count is taken in the constructor and
        /// released once when the call ends, after at most one retry with the same arguments. It is
        /// released without the playlist flag, so the sync that follows is a full one.
        /// </summary>
        class AddAlbumWorkItem : WorkItem
        {
            private readonly Sooid _albumid;

            public AddAlbumWorkItem(TidalStorageBackend backend, Sooid albumid)
                : base(backend)
            {
                _albumid = albumid;

                Backend.IncrementDelaySync();
            }

            protected override void Imp(ResultCallback cb_result)
            {
                Backend.IncrementPendingOpCount(this);
                Backend.Proxy.AddFavoriteAlbum(Backend.Proxy.UserId, _albumid.StringData, (result) =>
                {
                    if (result.IsSuccess)
                    {
                        Backend.DecrementPendingOpCount(this);
                        Backend.DecrementDelaySync();
                        cb_result(result);
                        return;
                    }
                    Backend.Proxy.AddFavoriteAlbum(Backend.Proxy.UserId, _albumid.StringData, (result2) =>
                    {
                        Backend.DecrementPendingOpCount(this);
                        Backend.DecrementDelaySync();
                        cb_result(result2);
                        Debug.WriteWarning("[tidal/storage] failed to add album {0}", _albumid);
                    });
                });
            }
        }
 
        /// <summary>
        /// Same pattern for adding a favorite track: one retry, released without the playlist flag.
        /// </summary>
        class AddTrackWorkItem : WorkItem
        {
            private readonly Sooid _trackid;

            public AddTrackWorkItem(TidalStorageBackend backend, Sooid trackid)
                : base(backend)
            {
                _trackid = trackid;

                Backend.IncrementDelaySync();
            }

            protected override void Imp(ResultCallback cb_result)
            {
                Backend.IncrementPendingOpCount(this);
                Backend.Proxy.AddFavoriteTrack(Backend.Proxy.UserId, _trackid.StringData, (result) =>
                {
                    if (result.IsSuccess)
                    {
                        Backend.DecrementPendingOpCount(this);
                        Backend.DecrementDelaySync();
                        cb_result(result);
                        return;
                    }
                    Backend.Proxy.AddFavoriteTrack(Backend.Proxy.UserId, _trackid.StringData, (result2) =>
                    {
                        Backend.DecrementPendingOpCount(this);
                        Backend.DecrementDelaySync();
                        cb_result(result2);
                        Debug.WriteWarning("[tidal/storage] failed to add track {0}", _trackid);
                    });
                });
            }
        }

        /// <summary>
        /// Deletes a user-owned playlist, retrying once. It releases the delay-sync count with the
        /// playlist flag, so on its own it allows a playlist-only sync.
        /// </summary>
        class DeletePlaylistWorkItem : WorkItem
        {
            private readonly Sooid _playlistid;

            public DeletePlaylistWorkItem(TidalStorageBackend backend, Sooid playlistid)
                : base(backend)
            {
                _playlistid = playlistid;

                Backend.IncrementDelaySync();                
            }

            protected override void Imp(ResultCallback cb_result)
            {
                Backend.IncrementPendingOpCount(this);
                Backend.Proxy.DeletePlaylist(_playlistid.StringData, (result) =>
                {
                    if (result.IsSuccess)
                    {
                        Backend.DecrementPendingOpCount(this);
                        Backend.DecrementDelaySync(true);
                        cb_result(result);
                        return;
                    }
                    Backend.Proxy.DeletePlaylist(_playlistid.StringData, (result2) =>
                    {
                        Backend.DecrementPendingOpCount(this);
                        Backend.DecrementDelaySync(true);
                        cb_result(result2);
                    });
                });
            }
        }

        /// <summary>
        /// Updates a playlist's title and description, retrying once; it counts as a playlist edit
        /// for the delay-sync flag.
        /// </summary>
        class UpdatePlaylistWorkItem : WorkItem
        {
            private readonly Sooid _filekey;
            private readonly string _title;
            private readonly string _description;

            public UpdatePlaylistWorkItem(TidalStorageBackend backend, Sooid filekey, string title, string description)
                : base(backend)
            {
                _filekey = filekey;
                _title = title;
                _description = description;
                Backend.IncrementDelaySync();
            }

            protected override void Imp(ResultCallback cb_result)
            {
                Backend.IncrementPendingOpCount(this);
                Backend.Proxy.UpdatePlaylist(_filekey.StringData, _title, _description, (result) =>
                {
                    if (result.IsSuccess)
                    {
                        Backend.DecrementPendingOpCount(this);
                        Backend.DecrementDelaySync(true);
                        cb_result(result);
                        return;
                    }
                    Backend.Proxy.UpdatePlaylist(_filekey.StringData, _title, _description, (result2) =>
                    {
                        Backend.DecrementPendingOpCount(this);
                        Backend.DecrementDelaySync(true);
                        cb_result(result2);                        
                    });
                });
            }
        }

        /// <summary>
        /// Inserts tracks at a position in a playlist, sending the cached ETag. The delay-sync
        /// count is held only when should_sync is set. The result string goes first to the caller's
        /// callback, which the public method uses to store the new ETag, and then to the queue's
        /// callback.
        /// </summary>
        class InsertItemsToPlaylistWorkItem : WorkItem
        {
            private readonly Sooid _filekey;
            private readonly int _insertionpoint;
            private readonly IList<string> _trackidstoinsert;
            private readonly string _etag;
            private readonly bool _should_sync;
            private readonly ResultCallback<string> _cb_result_sync;

            public InsertItemsToPlaylistWorkItem(TidalStorageBackend backend, Sooid filekey, int insertionpoint, IList<Sooid> trackidstoinsert, string etag, bool should_sync, ResultCallback<string> cb_result_sync)
                : base(backend)
            {
                _filekey = filekey;
                _insertionpoint = insertionpoint;
                // Tracks are sent as their string data, converted once at construction.
                _trackidstoinsert = trackidstoinsert.Select(x=>x.StringData).ToList();
                _etag = etag;
                _should_sync = should_sync;
                _cb_result_sync = cb_result_sync;

                if (_should_sync)
                {
                    Backend.IncrementDelaySync();
                }
            }

            protected override void Imp(ResultCallback cb_result)
            {
                Backend.IncrementPendingOpCount(this);
                Backend.Proxy.AddTracksToPlaylist(_filekey.StringData, _insertionpoint, _trackidstoinsert, _etag, (Result<string> result) =>
                {
                    if (result.IsSuccess)
                    {
                        Backend.DecrementPendingOpCount(this);
                        if (_should_sync)
                            Backend.DecrementDelaySync(true);
                        _cb_result_sync(result);
                        cb_result(result);
                        return;
                    }
                    Backend.Proxy.AddTracksToPlaylist(_filekey.StringData, _insertionpoint, _trackidstoinsert, _etag, (Result<string> result2) =>
                    {
                        Backend.DecrementPendingOpCount(this);
                        if (_should_sync)
                            Backend.DecrementDelaySync(true);
                        _cb_result_sync(result2);
                        cb_result(result2);
                    });
                });
            }
        }

        /// <summary>
        /// Same pattern for removing tracks by index: ETag sent, one retry, sync count held only
        /// when requested.
        /// </summary>
        class RemoveItemsFromPlaylistWorkItem : WorkItem
        {
            private readonly Sooid _filekey;
            private readonly IList<int> _indicestoremove;
            private readonly string _etag;
            private readonly bool _should_sync;
            private readonly ResultCallback<string> _cb_result_sync;

            public RemoveItemsFromPlaylistWorkItem(TidalStorageBackend backend, Sooid filekey, IList<int> indicestoremove, string etag, bool should_sync, ResultCallback<string> cb_result)
                : base(backend)
            {
                _filekey = filekey;
                _indicestoremove = indicestoremove;
                _etag = etag;
                _should_sync = should_sync;
                _cb_result_sync = cb_result;
                if (_should_sync)
                {
                    Backend.IncrementDelaySync();
                }
            }

            protected override void Imp(ResultCallback cb_result)
            {
                Backend.IncrementPendingOpCount(this);
                Backend.Proxy.DeleteTracksFromPlaylist(_filekey.StringData, _indicestoremove, _etag, (Result<string> result) =>
                {
                    if (result.IsSuccess)
                    {
                        Backend.DecrementPendingOpCount(this);
                        if (_should_sync)
                            Backend.DecrementDelaySync(true);
                        _cb_result_sync(result);
                        cb_result(result);
                        return;
                    }
                    Backend.Proxy.DeleteTracksFromPlaylist(_filekey.StringData, _indicestoremove, _etag, (Result<string> result2) =>
                    {
                        Backend.DecrementPendingOpCount(this);
                        if (_should_sync)
                            Backend.DecrementDelaySync(true);
                        _cb_result_sync(result2);
                        cb_result(result2);                        
                    });
                });
            }
        }

        /// <summary>
        /// Moves one item; the single index is wrapped in a list for the proxy call.
        /// </summary>
        class MoveItemsInPlaylistWorkItem : WorkItem
        {
            private readonly Sooid _filekey;
            private readonly int _insertidx;
            private readonly int _indicestoremove;
            private readonly string _etag;
            private readonly bool _should_sync;
            private readonly ResultCallback<string> _cb_result_sync;

            public MoveItemsInPlaylistWorkItem(TidalStorageBackend backend, Sooid filekey, int insertidx, int removeidx, string etag, bool should_sync, ResultCallback<string> cb_result)
                : base(backend)
            {
                _filekey = filekey;
                _insertidx = insertidx;
                _indicestoremove = removeidx;
                _etag = etag;
                _should_sync = should_sync;
                _cb_result_sync = cb_result;
                if (_should_sync)
                {
                    Backend.IncrementDelaySync();
                }
            }

            protected override void Imp(ResultCallback cb_result)
            {
                Backend.IncrementPendingOpCount(this);
                Backend.Proxy.MoveItemsInPlaylist(_filekey.StringData, _insertidx, new List<int> { _indicestoremove }, _etag, (Result<string> result) =>
                {
                    if (result.IsSuccess)
                    {
                        Backend.DecrementPendingOpCount(this);
                        if (_should_sync)
                            Backend.DecrementDelaySync(true);
                        _cb_result_sync(result);
                        cb_result(result);
                        return;
                    }
                    Backend.Proxy.MoveItemsInPlaylist(_filekey.StringData, _insertidx, new List<int> { _indicestoremove }, _etag, (Result<string> result2) =>
                    {
                        Backend.DecrementPendingOpCount(this);
                        if (_should_sync)
                            Backend.DecrementDelaySync(true);
                        _cb_result_sync(result2);
                        cb_result(result2);                        
                    });
                });
            }
        }

        /// <summary>
        /// Unfavorites a playlist the user does not own. It is released without the playlist flag,
        /// so the follow-up sync is a full one.
        /// </summary>
        class RemoveFavoritePlaylistWorkItem : WorkItem
        {
            private readonly Sooid _playlistid;

            public RemoveFavoritePlaylistWorkItem(TidalStorageBackend backend, Sooid playlistid)
                : base(backend)
            {
                _playlistid = playlistid;
                Backend.IncrementDelaySync();
            }

            protected override void Imp(ResultCallback cb_result)
            {
                Backend.IncrementPendingOpCount(this);
                Backend.Proxy.DeleteFavoritePlaylist(Backend.Proxy.UserId, _playlistid.StringData, (result) =>
                {
                    if (result.IsSuccess)
                    {
                        Backend.DecrementPendingOpCount(this);
                        Backend.DecrementDelaySync();
                        cb_result(result);
                        return;
                    }
                    Backend.Proxy.DeleteFavoritePlaylist(Backend.Proxy.UserId, _playlistid.StringData, (result2) =>
                    {
                        Backend.DecrementPendingOpCount(this);
                        Backend.DecrementDelaySync();
                        cb_result(result2);
                    });
                });
            }
        }

        /// <summary>
        /// Unfavorites an album, with one retry and a full follow-up sync.
        /// </summary>
        class RemoveAlbumWorkItem : WorkItem
        {
            private readonly Sooid _albumid;

            public RemoveAlbumWorkItem(TidalStorageBackend backend, Sooid albumid)
                : base(backend)
            {
                _albumid = albumid;
                Backend.IncrementDelaySync();
            }

            protected override void Imp(ResultCallback cb_result)
            {
                Backend.IncrementPendingOpCount(this);
                Backend.Proxy.DeleteFavoriteAlbum(Backend.Proxy.UserId, _albumid.StringData, (result) =>
                {
                    if (result.IsSuccess)
                    {
                        Backend.DecrementPendingOpCount(this);
                        Backend.DecrementDelaySync();
                        cb_result(result);
                        return;
                    }
                    Backend.Proxy.DeleteFavoriteAlbum(Backend.Proxy.UserId, _albumid.StringData, (result2) =>
                    {
                        Backend.DecrementPendingOpCount(this);
                        Backend.DecrementDelaySync();
                        cb_result(result2);
                    });
                });
            }
        }

        /// <summary>
        /// Unfavorites a track, with one retry and a full follow-up sync.
        /// </summary>
        class RemoveTrackWorkItem : WorkItem
        {
            private readonly Sooid _trackid;

            public RemoveTrackWorkItem(TidalStorageBackend backend, Sooid trackid)
                : base(backend)
            {
                _trackid = trackid;
                Backend.IncrementDelaySync();
            }

            protected override void Imp(ResultCallback cb_result)
            {
                Backend.IncrementPendingOpCount(this);
                Backend.Proxy.DeleteFavoriteTrack(Backend.Proxy.UserId, _trackid.StringData, (result) =>
                {
                    if (result.IsSuccess)
                    {
                        Backend.DecrementPendingOpCount(this);
                        Backend.DecrementDelaySync();
                        cb_result(result);
                        return;
                    }
                    Backend.Proxy.DeleteFavoriteTrack(Backend.Proxy.UserId, _trackid.StringData, (result2) =>
                    {
                        Backend.DecrementPendingOpCount(this);
                        Backend.DecrementDelaySync();
                        cb_result(result2);
                    });
                });
            }
        }



        /// <summary>
        /// Remote items have no display path, URL or local path, so all four lookups return null.
        /// </summary>
        public void GetDisplayPathOrUrl(Sooid filekey, Callback<string> cb_path)
        {
            cb_path(null);
        }

        public string GetDisplayPathOrUrlSync(Sooid filekey)
        {
            return null;
        }

        public void GetLocalPath(Sooid filekey, Callback<string> cb_path)
        {
            cb_path(null);
        }

        public string GetLocalPathSync(Sooid filekey)
        {
            return null;
        }

        /// <summary>
        /// Describes what deleting an item would remove, one newline-ended record each: "track" if
        /// it is a favorite track, and for every favorite album containing it a NUL-separated
        /// record of "album", title, artist and album id. Title and artist come from the item's own
        /// cached media, with fallbacks. No record means NotSupported and null data.
        /// </summary>
        public DeletePreviewStatus PreviewDelete(Sooid filekey, out IDictionary<string, string> out_data)
        {
            lock (_lock)
            {
                var r = new StringBuilder();

                if (_cachedlibrary.FavoriteTracks.ContainsKey(filekey))
                {
                    r.Append("track\n");
                }

                foreach (var a in _cachedlibrary.FavoriteAlbums.Values)
                {
                    if (a.TrackIds.Contains(filekey))
                    {
                        var title = "Unknown Album";
                        var artist = "Unknown Artist";
                        if (Cache.TryGetMedia(filekey, out var media))
                        {
                            title = media.albumTitle;
                            artist = media.albumArtist;
                        }
                        r.Append("album" + "\0" + title + "\0" + artist + "\0" + a.AlbumId + "\n");
                    }
                }

                if (r.Length > 0)
                {
                    out_data = new Dictionary<string, string>();
                    out_data["tidalremovefavorites"] = r.ToString();
                    return DeletePreviewStatus.Ok;
                }
                else
                {
                    out_data = null;
                    return DeletePreviewStatus.NotSupported;
                }
            }
        }

        /// <summary>
        /// Known playlists only: a user-owned one is deleted and any other is unfavorited. Ids not
        /// in the library, or without a cached header, are ignored.
        /// </summary>
        public void DeletePlaylist(Sooid playlistid)
        {
            lock (_lock)
            {
                if (_cachedlibrary.Playlists.ContainsKey(playlistid) && _cache.TryGetTidalPlaylist(playlistid, out var pllite))
                {
                    if(pllite.IsUserPlaylist)
                        Enqueue(new DeletePlaylistWorkItem(this, playlistid));   
                    else
                        Enqueue(new RemoveFavoritePlaylistWorkItem(this, playlistid));
                }   
            }
        }

        /// <summary>
        /// Ignored unless the playlist is in the current library.
        /// </summary>
        public void UpdatePlaylist(Sooid playlistid, string title, string description)
        {
            lock (_lock)
            {
                if (_cachedlibrary.Playlists.ContainsKey(playlistid))
                {
                    Enqueue(new UpdatePlaylistWorkItem(this, playlistid, title, description));
                }
            }
        }

        /// <summary>
        /// Sends the ETag cached now. On success, the new ETag is stored on the entry found again
        /// in the current library, which a finished scan may have replaced meanwhile. Unknown
        /// playlists are ignored, and cb_result is then never called.
        /// </summary>
        public void InsertItemsToPlaylist(Sooid filekey, int insertionpoint, IList<Sooid> filekeystoinsert, bool should_sync, ResultCallback cb_result)
        {
            lock (_lock)
            {
                if (_cachedlibrary.Playlists.TryGetValue(filekey, out var cachedplaylist))
                {
                    Enqueue(new InsertItemsToPlaylistWorkItem(
                        this, filekey, insertionpoint, filekeystoinsert, cachedplaylist.ETag, should_sync,
                        result => {
                            if(result.IsSuccess && _cachedlibrary.Playlists.TryGetValue(filekey, out cachedplaylist))
                                cachedplaylist.ETag = result.Value;
                            cb_result(result);
                        }));
                }
            }
        }

        /// <summary>
        /// Same ETag handling as InsertItemsToPlaylist.
        /// </summary>
        public void RemoveItemsFromPlaylist(Sooid filekey, IList<int> indicestoremove, bool should_sync, ResultCallback cb_result)
        {
            lock (_lock)
            {
                if (_cachedlibrary.Playlists.TryGetValue(filekey, out var cachedplaylist))
                {
                    Enqueue(new RemoveItemsFromPlaylistWorkItem(
                        this, filekey, indicestoremove, cachedplaylist.ETag, should_sync,
                        result => {
                            if (result.IsSuccess && _cachedlibrary.Playlists.TryGetValue(filekey, out cachedplaylist))
                                cachedplaylist.ETag = result.Value;
                            cb_result(result);
                        }));
                }
            }
        }

        /// <summary>
        /// Same ETag handling as InsertItemsToPlaylist, for a single move.
        /// </summary>
        public void MoveItemsInPlaylist(Sooid filekey, int insertidx, int removeidx, bool should_sync, ResultCallback cb_result)
        {
            lock (_lock)
            {
                if (_cachedlibrary.Playlists.TryGetValue(filekey, out var cachedplaylist))
                {
                    Enqueue(new MoveItemsInPlaylistWorkItem(
                        this, filekey, insertidx, removeidx, cachedplaylist.ETag, should_sync,
                        result => {
                            if (result.IsSuccess && _cachedlibrary.Playlists.TryGetValue(filekey, out cachedplaylist))
                                cachedplaylist.ETag = result.Value;
                            cb_result(result);
                        }));
                }
            }
        }

        /// <summary>
        /// Reads the current library without taking the lock; returns null when absent.
        /// </summary>
        public TidalCachedPlaylist GetCachedLibraryPlaylist(Sooid filekey)
        {
            if (CachedLibrary.Playlists.TryGetValue(filekey, out var cachedplaylist))
                return cachedplaylist;

            return null;
        }

        /// <summary>
        /// An iterator: nothing runs until the caller enumerates, and each key's removals are
        /// queued as its status is yielded. visited keeps one removal per track or album; for
        /// example, two tracks of one favorite album give one album removal. Each key also leaves
        /// the known files at once, so the next library diff does not report it removed again.
        /// </summary>
        public IEnumerable<DeleteStatus> Delete(IEnumerable<Sooid> filekeys)
        {
            lock (_lock)
            {
                var visited = new HashSet<Sooid>();

                foreach (var filekey in filekeys)
                {
                    bool hit = false;

                    if (_cachedlibrary.FavoriteTracks.ContainsKey(filekey))
                    {
                        hit = true;

                        if (visited.Add(filekey))
                        {
                            Enqueue(new RemoveTrackWorkItem(this, filekey) { IsLowPriority = true });
                        }
                    }

                    foreach (var c in _cachedlibrary.FavoriteAlbums.Values)
                    {
                        if (c.TrackIds.Contains(filekey))
                        {
                            hit = true;

                            if (visited.Add(c.AlbumId))
                            {
                                Enqueue(new RemoveAlbumWorkItem(this, c.AlbumId) { IsLowPriority = true });
                            }
                        }
                    }

                    if (_existing_files.ContainsKey(filekey))
                        _existing_files.Remove(filekey);

                    // Ok when the key matched a favorite track or a favorite album's track,
                    // otherwise Dne.
                    if (hit)
                    {
                        yield return DeleteStatus.Ok;
                    }
                    else
                    {
                        yield return DeleteStatus.Dne;
                    }
                }
            }
        }
        /// <summary>
        /// Queues low-priority favorite additions for albums and tracks, then high-priority
        /// discovery items, so the items appear from metadata without waiting for a sync. Tracks
        /// are discovered in batches of 50, and ids of other types are ignored.
        /// </summary>
        public void AddToLibrary(IList<Sooid> sooids)
        {
            Debug.WriteInfo("[tidal] adding {0} items to library", sooids.Count);

            foreach (var sooid in sooids)
            {
                if (sooid.Type == (int)Sooid.Types.Album)
                {
                    Enqueue(new AddAlbumWorkItem(this, sooid) { IsLowPriority = true });
                }
                if (sooid.Type == (int)Sooid.Types.Track)
                {
                    Enqueue(new AddTrackWorkItem(this, sooid) { IsLowPriority = true });
                }
            }

            foreach (var sooid in sooids.Where(x => x.Type == (int)Sooid.Types.Album))
            {
                Enqueue(new FakeDiscoverAlbumWorkItem(this, sooid));
            }

            foreach (var trackids in sooids.Where(x => x.Type == (int)Sooid.Types.Track).ToList().Partition(50))
            {
                Enqueue(new FakeDiscoverTracksWorkItem(this, trackids));
            }
        }
    }
}
