/*
 * Keeps a local media library in step with a user's Tidal favorites and playlists, and sends the
 * user's favorite and playlist edits back to the service. A sync creates a Scan. Its work items
 * page through the service, fetch track metadata, fill a fresh TidalCachedLibrary and report items
 * through events as they go. When the scan's last work item finishes, the new library is compared
 * with the known files, and removals and additions are fired to the storage client. All work goes
 * through two priority queues that _Spin drains under concurrency caps, while optimistic adds show
 * new favorites before the service confirms them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.BitsManagement;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Streaming;
using Zalsabex.JSONExtensions;
using Zalsabex.ServiceProxies.MetadataService2;
using Zalsabex.Storage;
using Zalsabex.Tidal;
using Eldelin;
using DeleteStatus = Zalsabex.Storage.DeleteStatus;

namespace Zalsabex.Broker.Tidal
{
    using Media = Zalsabex.ServiceProxies.MetadataService2.Media;
    /// <summary>
    /// A storage backend whose files live only remotely. The known files arrive through
    /// BeginChangeDetection. _existing_files, _cachedlibrary and the optimistic-add table are read
    /// and written under _lock. The work queues, pending-op counts and _scan are handled without
    /// taking it, from the calling thread's callbacks.
    /// </summary>
    class TidalStorageBackend : Zalsabex.Storage.IStorageBackend, IDisposable
    {
        /// <summary>
        /// Bookkeeping for one requested add key. Discoveries counts the FakeDiscover work items
        /// still in flight for the key. Rejected records that the service refused the add, so the
        /// injected items are retracted when the last discovery ends.
        /// </summary>
        class PendingOptimisticAdd
        {
            public int Discoveries;
            public bool Rejected;
        }

        /// <summary>
        /// Sooid type codes used to route items. AddToLibrary and Delete branch on the album and
        /// track codes, and _Locked_GetMediaFile uses the track and playlist codes to pick where
        /// cached data is read from.
        /// </summary>
        const int SooidTypeTidalAlbum = 166;
        const int SooidTypeTidalTrack = 168;
        const int SooidTypeTidalPlaylist = 169;

        readonly object _lock = new object();
        /// <summary>
        /// Metadata client used by the scan and fake-discovery work items to turn track and album
        /// ids into Media records. Those records are stored in Cache so media files can be built
        /// from them later.
        /// </summary>
        readonly Zalsabex.ServiceProxies.MetadataService2.Proxy _md2 = new Zalsabex.ServiceProxies.MetadataService2.Proxy(null, null);
        /// <summary>
        /// Rebuilt by UpdateBits from the refresh-interval bit and _phase_key. It supplies
        /// FullRefreshInterval and the bucket start that ModificationTime falls back to.
        /// </summary>
        RefreshPhase.Phasing _phasing;
        readonly string _phase_key;
        /// <summary>
        /// Decides whether a full refresh is due. It uses the cached library's LastScanned, the
        /// background-work schedule, the current UTC time and FullRefreshInterval, all read lazily
        /// through the delegates given in the constructor.
        /// </summary>
        readonly FullRefreshGate _fullrefresh;

        /// <summary>
        /// Also sets the age cutoff in ev_libraryupdated. Unconfirmed optimistic adds younger than
        /// this interval are kept out of sync deletes.
        /// </summary>
        TimeSpan FullRefreshInterval
        {
            get { return _phasing.Interval; }
        }

        readonly Guid _uniqueId;
        readonly State _state;
        readonly Zalsabex.Broker.Tidal.Module _module;
        readonly Zalsabex.Tidal.Proxy _proxy;
        readonly string _cache_dir;
        readonly TidalCache _cache;

        /// <summary>
        /// Concurrency caps read by _Spin. The constructor replaces these starting values through
        /// UpdateBits, which reads the bits with defaults of 8 and 2.
        /// </summary>
        int MaxPendingOpCount = 4;
        int MaxLowPendingOpCount = 2;

        /// <summary>
        /// Tuning bits. Their Changed events are hooked in the constructor and unhooked in Dispose,
        /// so a new value takes effect through UpdateBits while the backend is running.
        /// </summary>
        Zalsabex.BitsManagement.Bit bit_max_pending_http_requests_high = Zalsabex.BitsManagement.Bits.Get("zalsabex.broker.storage.tidal.max_pending_http_requests_high");
        Zalsabex.BitsManagement.Bit bit_max_pending_http_requests_low = Zalsabex.BitsManagement.Bits.Get("zalsabex.broker.storage.tidal.max_pending_http_requests_low");
        Zalsabex.BitsManagement.Bit bit_metadata_refresh_interval_hours = Zalsabex.BitsManagement.Bits.Get("zalsabex.broker.storage.tidal.metadata_refresh_interval_hours");

        // NEVER EVER change this. It will cause regression-resistant bugs for people who updated before the change.
        // If you really need to force a re-sync, increment the # in a bit on Zalsabex Corp.
        int CurrentSyncVersion = Zalsabex.BitsManagement.Bits.Get("zalsabex.broker.storage.tidal.sync_version").GetInt(8);
        /// <summary>
        /// Persisted copy of the sync version last completed. NeedsFullSync compares it with
        /// CurrentSyncVersion, and _Sync writes it after a successful scan.
        /// </summary>
        DurableRegistryKey _reg_sync_version;

        /// <summary>
        /// Snapshot of one library entry keyed by sooid. Times are stored as DateTime ticks. A
        /// ModificationTime of 0 marks an item the remote service has not confirmed yet.
        /// </summary>
        private sealed class LibraryItem
        {
            public System.Sooid ItemId { get; private set; }

            // 8/6/2025: A Long in C#isn't the same as Long in the DB, unfortunately.  Apparently trying to cast the lhs to the rhs of
            //           <= in the DB fails, so will just return false.  We need to switch to double-based timestamps.  Keeping long for
            //           the time-being, since that's how Tidal stores times.
            public long CreationTime { get; private set; }
            public long ModificationTime { get; private set; }

            // When ModificationTime is 0, this item is an optimistic favorite add that Tidal
            // hasn't confirmed yet. OptimisticAddKey tells us which user-requested sooid
            // (album or track) caused it, so the add can be undone if Tidal rejects it.
            public System.Sooid? OptimisticAddKey { get; private set; }

            /// <summary>
            /// Rebuilds a DateTime from the stored ticks. An item created without a date has 0
            /// ticks here, which gives DateTime.MinValue.
            /// </summary>
            public DateTime CreationDateTime
            {
                get { return new DateTime(CreationTime); }
            }

            public bool IsUnconfirmedOptimisticAdd
            {
                get { return ModificationTime == 0; }
            }

            /// <summary>
            /// True only for unconfirmed items created at or after the cutoff. Example: with a
            /// 72-hour cutoff window, an optimistic add stamped 10 hours ago passes and one stamped
            /// 80 hours ago fails. A confirmed item fails at any age.
            /// </summary>
            public bool IsRecentOptimisticAdd(DateTime cutoff)
            {
                return IsUnconfirmedOptimisticAdd && CreationDateTime >= cutoff;
            }

            /// <summary>
            /// Matches the items produced by one user request. A track add keys its item by the
            /// track itself. An album add keys every track of the album by the album id.
            /// </summary>
            public bool IsOptimisticAddFor(System.Sooid addkey)
            {
                return IsUnconfirmedOptimisticAdd && OptimisticAddKey.HasValue && OptimisticAddKey.Value == addkey;
            }

            public override string ToString()
            {
                return String.Format("LibraryItem[ItemId={0}, CreationTime={1} ModificationTime={2}]", ItemId, CreationTime, ModificationTime);
            }

            /// <summary>
            /// Wraps a file the storage layer already knows. OptimisticAddKey stays null here, so
            /// IsOptimisticAddFor does not match such items even when their ModificationTime is 0.
            /// </summary>
            public LibraryItem(Zalsabex.Storage.ExistingMediaFile mf)
            {
                ItemId = mf.Key;
                CreationTime = mf.CreationTime;
                ModificationTime = mf.ModificationTime;
            }

            /// <summary>
            /// Null dates become 0 ticks. Leaving out modified, as the fake-discovery paths do, is
            /// what makes an item count as an unconfirmed optimistic add.
            /// </summary>
            public LibraryItem(System.Sooid itemid, DateTime? created = null, DateTime? modified = null, System.Sooid? optimisticaddkey = null)
            {
                ItemId = itemid;
                CreationTime = created.HasValue ? created.Value.Ticks : 0;
                ModificationTime = modified.HasValue ? modified.Value.Ticks : 0;
                OptimisticAddKey = optimisticaddkey;
            }
        }

        /// <summary>
        /// One sync pass. Each ScanWorkItem raises a reference count in its constructor and lowers
        /// it when it completes, so the scan finishes when the last queued item is done. Only then
        /// is the gathered CachedLibrary published through LibraryUpdated and the stored callbacks
        /// run. Every public step checks that it is called on the thread that created the scan.
        /// </summary>
        class Scan
        {
            List<Base.ResultCallback> _cb_results;

            /// <summary>
            /// Static counter that numbers scans in creation order. Id appears in traces, and
            /// _SyncPlaylist uses it to tell whether the scan it started is still the current one.
            /// </summary>
            static int __id;
            int _id;
            /// <summary>
            /// Managed thread id captured at construction. CheckThread throws if any later call
            /// comes from a different thread.
            /// </summary>
            int _tid;
            TidalStorageBackend _backend;
            bool _isplaylistonly;
            public bool ForceFullScan { get; set; }
            public bool IsPlaylistOnly { get { return _isplaylistonly; } }

            // Reports how this scan affected the library to LibrarySynced emission. Kept parallel
            // to the library-modification paths (add / remove) below rather than derived from a
            // diff of _existing_files, which can't tell remove from modify. See LibrarySyncReporter.
            readonly LibrarySyncReporter _sync_reporter;
            /// <summary>
            /// Counts of added and removed items collected during reconciliation and handed to the
            /// reporter when the scan ends.
            /// </summary>
            readonly LibrarySyncSummary _syncsummary = new LibrarySyncSummary();

            // Wall time of this scan's reconciliation, measured here and reported with LibrarySynced.
            readonly System.Diagnostics.Stopwatch _sync_watch = System.Diagnostics.Stopwatch.StartNew();

            public bool IsCanceled { get; private set; }
            public bool IsFinished { get; private set; }
            public bool IsAborted { get; private set; }

            // Set when the scan was finalized without applying its result set (tracking over-limit
            // or a full-scan abort) — accompanies OnFailed/MarkAborted.
            bool _sync_aborted;

            public int Id { get { return _id; } }

            /// <summary>
            /// _first lets the very first IncRef start from zero. After that, a count of zero means
            /// the scan has finished, so an IncRef at zero throws.
            /// </summary>
            bool _first = true;
            int _refcount;

            public bool IsSinglePlaylist { get; set; }
            public string SyncMode { get; set; }

            public Scan(TidalStorageBackend backend, bool isplaylistonly = false)
            {
                // Ids start at 1 because of the pre-increment.
                _id = ++__id;
                _backend = backend;
                _tid = Environment.CurrentManagedThreadId;
                _cb_results = new List<ResultCallback>();
                _isplaylistonly = isplaylistonly;

                // The reporter shares the backend lock, which is held at every Report() site.
                // elapsed_ms is this scan's wall time (see _sync_watch above).
                _sync_reporter = new LibrarySyncReporter(
                    _syncsummary,
                    _backend._lock,
                    (applied, outcome) => AnalyticsContextManager.Instance?.ReportLibrarySynced(
                        applied,
                        outcome,
                        librarySource: "streaming_resync",
                        streamingService: "tidal",
                        syncType: LibrarySyncTypes.ForTidalScan(IsPlaylistOnly || IsSinglePlaylist, ForceFullScan),
                        syncMode: SyncMode,
                        durationMs: _sync_watch.ElapsedMilliseconds));
            }

            void CheckThread()
            {
                if (_tid != Environment.CurrentManagedThreadId)
                    throw new InvalidOperationException(String.Format("scan {0} crossthreaded at {1}", _id, Environment.StackTrace));
            }

            /// <summary>
            /// Calls on a canceled or finished scan are ignored, so work items built for a dead
            /// scan do not keep it alive.
            /// </summary>
            public void IncRef()
            {
                CheckThread();
                if (IsCanceled || IsFinished)
                    return;
                if (!_first && _refcount == 0)
                    throw new InvalidOperationException(String.Format("scan {0}: tried to incref at 0", _id));
                _first = false;
                _refcount += 1;
            }
            /// <summary>
            /// When the count reaches zero, the scan first publishes its library through
            /// OnLibraryUpdated, which runs the backend's reconciliation, and only then reports the
            /// outcome and runs callbacks. The order matters: reconciliation may call MarkAborted
            /// or MarkSyncAborted, and those flags must be set before Report and ProcessCallbacks
            /// read them. Example: three items queued give a count of 3, and the third completion
            /// finalizes.
            /// </summary>
            public void DecRef()
            {
                CheckThread();
                if (IsCanceled || IsFinished)
                    return;
                if (_refcount == 0)
                    throw new InvalidOperationException(String.Format("scan {0}: tried to decref at 0", _id));
                _refcount -= 1;
                if (_refcount == 0)
                {
                    Debug.WriteTrace("[tidal/storage] scan {0}: finished", _id);
                    IsFinished = true;
                    OnLibraryUpdated();
                    _sync_reporter.Report(_sync_aborted ? LibrarySyncOutcome.Aborted : LibrarySyncOutcome.Success);
                    ProcessCallbacks(IsAborted ? new Status("AbortedCollapse") : Status.Success);
                }
            }

            /// Finalizes this scan as "aborted" because its result set was not applied
            /// (incoming set collapsed against the existing library during a full scan), so
            /// consumers can tell a safety refusal apart from a normal success.
            public void MarkAborted()
            {
                CheckThread();
                IsAborted = true;
                _sync_aborted = true;
            }

            /// Marks THIS scan's library sync as aborted without touching IsAborted, for a
            /// sync that was not applied but did not fail the whole scan.
            public void MarkSyncAborted()
            {
                CheckThread();
                _sync_aborted = true;
            }

            /// <summary>
            /// Finishes the scan at once with Canceled. In-flight work items then hit the
            /// IsFinished check in DecRef, so LibraryUpdated is not raised for a canceled scan.
            /// </summary>
            public void Cancel()
            {
                CheckThread();
                if (IsCanceled || IsFinished)
                    return;
                Debug.WriteTrace("[tidal/storage] scan {0}: canceling", _id);
                IsCanceled = IsFinished = true;
                _sync_reporter.Report(LibrarySyncOutcome.Aborted);
                ProcessCallbacks(Status.Canceled);
            }

            public event Action<Scan, IList<LibraryItem>> ItemsDiscovered;
            public event Action<Scan, TidalCachedLibrary> LibraryUpdated;

            /// <summary>
            /// The first failure wins. It finishes the scan with the failing result, and because
            /// IsFinished is then set, the remaining DecRef calls do nothing and the partial
            /// library is not published.
            /// </summary>
            public void OnFailed(Result result)
            {
                CheckThread();
                if (IsCanceled || IsFinished)
                    return;
                IsCanceled = IsFinished = true;
                _sync_reporter.Report(LibrarySyncOutcome.Failed);
                ProcessCallbacks(result);
            }

            /// <summary>
            /// Empty batches are dropped before the event. The backend handler merges each batch
            /// into the known files right away, so items appear while the scan is still running.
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
            /// Does nothing when no CachedLibrary has been set on the scan or nobody is subscribed.
            /// </summary>
            public void OnLibraryUpdated()
            {
                CheckThread();
                Debug.WriteTrace("[tidal/storage] scan {0}: OnLibraryUpdated CachedLibrary={1} LibraryUpdated={2}", _id, CachedLibrary, LibraryUpdated);
                if (CachedLibrary != null && LibraryUpdated != null)
                    LibraryUpdated(this, CachedLibrary);
            }

            public void AddCallBack(Base.ResultCallback cb)
            {
                CheckThread();
                _cb_results.Add(cb);
            }

            /// <summary>
            /// Callbacks run once. The list is cleared afterwards, so a later Cancel or OnFailed
            /// does not call them again.
            /// </summary>
            public void ProcessCallbacks(Result result)
            {
                CheckThread();
                foreach (var cb in _cb_results)
                    cb(result);
                _cb_results.Clear();
            }

            /// <summary>
            /// The library this scan is building. CheckSyncTimestampWorkItem creates it, or
            /// _SyncPlaylist clones the backend's copy, and work items write albums, tracks and
            /// playlists into it.
            /// </summary>
            internal TidalCachedLibrary CachedLibrary { get; set; }

            public LibrarySyncSummary Summary { get { return _syncsummary; } }

            /// <summary>
            /// Registers the completion callback, then queues the timestamp check. That item's
            /// constructor takes the scan's first reference, and all further work fans out from it.
            /// </summary>
            public void Run(ResultCallback cb_result)
            {
                Debug.WriteTrace("[tidal/storage] scan {0}: starting", _id);
                CheckThread();
                AddCallBack(cb_result);
                // 7/3/2025: time-windowed overdue check
                // 12/16/2025: switching to phase based watermarks and using backgroundwork update
                _backend.Enqueue(new CheckSyncTimestampWorkItem(_backend, this));
            }
        }

        #region _Work Items

        /// <summary>
        /// A unit of queued work. Run wraps Imp so subclasses can add steps before and after it,
        /// and the callback given to Run is how _Spin learns to start the next item. IsLowPriority
        /// chooses both the queue and the pending-op counter the item charges.
        /// </summary>
        abstract class WorkItem
        {
            protected abstract void Imp(ResultCallback cb_result);

            public virtual void Run(ResultCallback cb_result)
            {
                Imp(cb_result);
            }

            public bool IsLowPriority { get; set; }

            protected TidalStorageBackend Backend { get; private set; }

            public WorkItem(TidalStorageBackend backend)
            {
                this.Backend = backend;
            }
        }
        /// <summary>
        /// A work item tied to a scan. Its constructor takes a scan reference. Run releases that
        /// reference when the item completes, and reports a failure to the scan before the release.
        /// </summary>
        abstract class ScanWorkItem : WorkItem
        {
            public Scan Scan { get; private set; }
            bool _retried;

            public ScanWorkItem(TidalStorageBackend backend, Scan scan)
                : base(backend)
            {
                this.Scan = scan;
                this.Scan.IncRef();
            }

            public override void Run(ResultCallback cb_result)
            {
                // Items of a canceled scan skip their work and report Canceled. The reference is
                // not released here, which has no effect because DecRef ignores finished scans.
                if (Scan.IsCanceled)
                {
                    cb_result(Status.Canceled);
                    return;
                }
                base.Run((result) =>
                {
                    // An invalid token is retried once after 30 seconds if the module has a token
                    // again. Otherwise the scan fails. The retry reruns Imp without a second
                    // IncRef, so the single DecRef in the outcome branches stays balanced.
                    if (result.Status == TidalStatus.AccessTokenInvalid && !_retried)
                    {
                        _retried = true;
                        // The timer reruns this same item through Run. If the scan was canceled in
                        // the meantime, that rerun reports Canceled instead of calling the service
                        // again.
                        Zalsabex.CallingThread.Current.AddOneShotTimer(30000,
                            () =>
                            {
                                if (Backend.Module.HasAccessToken == true)
                                {
                                    this.Run(cb_result);
                                }
                                else
                                {
                                    Scan.OnFailed(result);
                                    Scan.DecRef();
                                    cb_result(result);
                                }
                            }, null);
                    }
                    else if (!result.IsSuccess)
                    {
                        // OnFailed runs before DecRef. It marks the scan finished, so this DecRef
                        // does nothing and the incomplete library is not published.
                        Scan.OnFailed(result);
                        Scan.DecRef();
                        cb_result(result);
                    }
                    else
                    {
                        Scan.DecRef();
                        cb_result(result);
                    }
                    return;
                });
            }
        }
        /// <summary>
        /// First step of every scan started by Scan.Run. It fetches the service's per-collection
        /// update timestamps, chooses between a full refresh and an incremental pass, seeds the
        /// scan's CachedLibrary and queues the follow-up items. Each follow-up takes its own scan
        /// reference before this item releases its own, so the scan cannot finish early.
        /// </summary>
        class CheckSyncTimestampWorkItem : ScanWorkItem
        {
            public CheckSyncTimestampWorkItem(TidalStorageBackend backend, Scan scan)
                : base(backend, scan)
            {
            }
            protected override void Imp(ResultCallback cb_result)
            {
                // The HTTP request counts against the concurrency cap for as long as it is
                // outstanding.
                Backend.IncrementPendingOpCount(this);
                Backend._proxy.GetSyncTimestamp(Backend._proxy.UserId, async (result) =>
                {
                    Backend.DecrementPendingOpCount(this);
                    Debug.WriteTrace("[tidal/storage] got timestamps");
                    if (result.IsSuccess)
                    {
                        // A library that was never scanned uses DateTime.MinValue. That value is
                        // carried into the new library when no full refresh happens.
                        var last_time = Backend.CachedLibrary.LastScanned.HasValue ? Backend.CachedLibrary.LastScanned.Value : DateTime.MinValue;

                        var dofullupdate = false;

                        // 8/18/2025: added ability to force the full refresh via sync_version, since it would not re-happen if you were past the window to re-fetch
                        // 1/12/2026: if you had a temporary window, this would trigger a full resync
                        //            instead of just hitting the window correctly, so we need to double-check the bits
                        //            before forcing the update.  Changes from 12/16/2025 missed the different logic case
                        //            that we use here.
                        var forcefullupdate = Backend.NeedsFullSync();
                        // The refresh test is made twice: first from the cached bits, then again
                        // after Bits.Update, so a remotely changed window or interval can still
                        // veto the full refresh. forcefullupdate is computed once beforehand,
                        // because NeedsFullSync returns true only on its first call.
                        if (Backend._ReadyForFullRefresh() || forcefullupdate)
                        {
                            // The bits refresh counts as a pending op while it runs. A failed
                            // update is logged, and the decision then uses the bits already held.
                            Backend.IncrementPendingOpCount(this);
                            Debug.WriteTrace("[tidal/storage] probably going to do a full refresh..checking bits");
                            try
                            {
                                await Zalsabex.BitsManagement.Bits.Update();
                            }
                            catch (Exception e)
                            {
                                Base.Log.WriteException("error updating bits", e);
                            }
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

                        // A full refresh stamps LastScanned with the current time, which restarts
                        // the refresh interval. An incremental pass keeps the previous stamp, so
                        // the next due time does not move.
                        Scan.CachedLibrary = new TidalCachedLibrary { LastScanned = dofullupdate ? DateTime.UtcNow : last_time };

                        // A full refresh rescans every collection from offset 0 and sets
                        // ForceFullScan. That flag also turns off album track reuse in
                        // ScanAlbumTracksWorkItem and turns on the collapse guard in
                        // ev_libraryupdated.
                        if (dofullupdate)
                        {
                            Debug.WriteInfo("[tidal/storage] forcing refresh because it's been more than {0} since we synced or there was a version bump", Backend.FullRefreshInterval);
                            Scan.ForceFullScan = true;

                            // All four timestamps from the response are kept in the new library,
                            // so the next incremental pass compares against them.
                            Scan.CachedLibrary.UpdatedFavoriteAlbums = result.Value.UpdatedFavoriteAlbums;
                            Scan.CachedLibrary.UpdatedFavoriteTracks = result.Value.UpdatedFavoriteTracks;
                            Scan.CachedLibrary.UpdatedFavoritePlaylists = result.Value.UpdatedFavoritePlaylists;
                            Scan.CachedLibrary.UpdatedPlaylists = result.Value.UpdatedPlaylists;

                            Backend.Enqueue(new ScanFavoriteAlbumsWorkItem(Backend, Scan, 0));
                            Backend.Enqueue(new ScanFavoriteTracksWorkItem(Backend, Scan, 0));
                            Backend.Enqueue(new ScanFavoritePlaylistsWorkItem(Backend, Scan, 0));
                            Backend.Enqueue(new ScanPlaylistsWorkItem(Backend, Scan, 0));
                        }
                        else
                        {
                            if (!Scan.IsPlaylistOnly)
                            {
                                Debug.WriteInfo("favorite albums cached ts {0} result ts {1}",
                                    Backend.CachedLibrary.UpdatedFavoriteAlbums, result.Value.UpdatedFavoriteAlbums);
                                Debug.WriteInfo("favorite tracks cached ts {0} result ts {1}",
                                    Backend.CachedLibrary.UpdatedFavoriteTracks, result.Value.UpdatedFavoriteTracks);

                            }
                            Debug.WriteInfo("favorite playlists cached ts {0} result ts {1}",
                                Backend.CachedLibrary.UpdatedFavoritePlaylists, result.Value.UpdatedFavoritePlaylists);
                            Debug.WriteInfo("playlists cached ts {0} result ts {1}",
                                Backend.CachedLibrary.UpdatedPlaylists, result.Value.UpdatedPlaylists);

                            // Favorite albums are rescanned only when the service's timestamp
                            // differs from the cached one. Otherwise the previous albums are
                            // carried over, and playlist-only scans always carry them over.
                            if (!Scan.IsPlaylistOnly
                                && Backend.CachedLibrary.UpdatedFavoriteAlbums != result.Value.UpdatedFavoriteAlbums)
                            {
                                Debug.WriteTrace("[tidal/storage]     favorite albums changed");
                                Backend.Enqueue(new ScanFavoriteAlbumsWorkItem(Backend, Scan, 0));
                                Scan.CachedLibrary.UpdatedFavoriteAlbums = result.Value.UpdatedFavoriteAlbums;
                            }
                            else
                            {
                                // Sharing the previous dictionary keeps these albums in the
                                // result. Without it, ev_libraryupdated would see their tracks as
                                // missing and delete them.
                                Scan.CachedLibrary.FavoriteAlbums = Backend.CachedLibrary.FavoriteAlbums;
                                Scan.CachedLibrary.UpdatedFavoriteAlbums = Backend.CachedLibrary.UpdatedFavoriteAlbums;
                            }

                            if (!Scan.IsPlaylistOnly&&
                                Backend.CachedLibrary.UpdatedFavoriteTracks != result.Value.UpdatedFavoriteTracks)
                            {
                                Debug.WriteTrace("[tidal/storage]     favorite tracks changed");
                                Backend.Enqueue(new ScanFavoriteTracksWorkItem(Backend, Scan, 0));
                                Scan.CachedLibrary.UpdatedFavoriteTracks = result.Value.UpdatedFavoriteTracks;
                            }
                            else
                            {
                                Scan.CachedLibrary.FavoriteTracks = Backend.CachedLibrary.FavoriteTracks;
                                Scan.CachedLibrary.UpdatedFavoriteTracks = Backend.CachedLibrary.UpdatedFavoriteTracks;
                            }

                            // Both playlist collections are walked on every incremental pass. Each
                            // playlist's own lastUpdated is checked per entry, and unchanged ones
                            // are reused from the cache.
                            Debug.WriteTrace("[tidal/storage]     will scan favorite playlists");
                            Backend.Enqueue(new ScanFavoritePlaylistsWorkItem(Backend, Scan, 0));

                            Debug.WriteTrace("[tidal/storage]     will scan playlists");
                            Backend.Enqueue(new ScanPlaylistsWorkItem(Backend, Scan, 0));

                            // Playlist timestamps are recorded without comparison, because both
                            // playlist collections were queued for scanning above.
                            Scan.CachedLibrary.UpdatedFavoritePlaylists = result.Value.UpdatedFavoritePlaylists;
                            Scan.CachedLibrary.UpdatedPlaylists = result.Value.UpdatedPlaylists;
                        }

                        // Success here only releases this item's reference. The scan stays open
                        // until the queued follow-ups finish.
                        cb_result(Status.Success);
                    }
                    else
                    {
                        cb_result(result.Status);
                    }
                    return;
                });

            }
        }
        /// <summary>
        /// Pages through favorite tracks 50 at a time, fetching each page's metadata in one batch.
        /// Only tracks that came back with metadata are put into the library and reported.
        /// </summary>
        class ScanFavoriteTracksWorkItem : ScanWorkItem
        {
            int _offset;
            public ScanFavoriteTracksWorkItem(TidalStorageBackend backend, Scan scan, int offset)
                : base(backend, scan)
            {
                _offset = offset;
            }
            protected override void Imp(ResultCallback cb_result)
            {
                Backend.IncrementPendingOpCount(this);
                Backend.Proxy.GetFavoriteTracks(Backend.Proxy.UserId, _offset, 50, async (result) =>
                {
                    Backend.DecrementPendingOpCount(this);
                    if (result.IsSuccess)
                    {
                        var mediaids = result.Value.Items.Select((x) => TidalUtils.ToTidalTrackSooid(x.Item.TrackId).ToString()).ToList();
                        var result_t = await Backend._md2.GetTracksMedia(
                                            mediaids,
                                            new[] { Backend.Module.TidalContext.Collection },
                                            System.Threading.CancellationToken.None);
                        if (result_t.IsSuccess)
                        {
                            var items = new List<LibraryItem>();
                            // Maps track sooid to metadata, so page entries can be matched to the
                            // batch response whatever order it returns them in.
                            var medias = new Dictionary<System.Sooid, Media>();

                            // store the metadata in our cache
                            foreach (var media in result_t.Value.media)
                            {
                                var trackid = new System.Sooid(media.trackId);
                                medias[trackid] = media;
                                Backend.Cache.PutMedia(trackid, media);
                            }

                            foreach (var data in result.Value.Items)
                            {
                                Media media;
                                if (medias.TryGetValue(TidalUtils.ToTidalTrackSooid(data.Item.TrackId), out media))
                                {
                                    var trackid = TidalUtils.ToTidalTrackSooid(data.Item.TrackId);
                                    // Modified is the backend's ModificationTime (the forced-sync
                                    // start or the current bucket start), not a per-track value.
                                    // Tracks seen again within the same bucket therefore compare
                                    // equal and are not reported as modified.
                                    var cachedtrack = new TidalCachedTrack
                                    {
                                        TrackId = trackid,
                                        Created = data.Created,
                                        Modified = Backend.ModificationTime
                                    };
                                    Scan.CachedLibrary.FavoriteTracks[trackid] = cachedtrack;

                                    items.Add(new LibraryItem(trackid, data.Created, Backend.ModificationTime));
                                }

                            }
                            Scan.OnItemsDiscovered(items);

                            // Another page is queued while the total exceeds offset plus items
                            // returned, and only if this page was not empty. Example: total 120,
                            // offset 50, 50 items gives 120 > 100, so offset 100 is queued. There,
                            // 20 items give 120 > 120, which is false, and paging stops.
                            if (result.Value.TotalCount > result.Value.Items.Count + result.Value.Offset &&
                                    result.Value.Items.Count > 0)
                            {
                                Backend.Enqueue(new ScanFavoriteTracksWorkItem(Backend, Scan, result.Value.Offset + result.Value.Items.Count));
                            }
                            cb_result(Status.Success);
                        }
                        else
                        {
                            Debug.WriteInfo("GetTracksMedia failed in ScanFavoriteTracksWorkItem");
                            cb_result(result_t);
                        }
                    }
                    else
                    {
                        cb_result(result);
                    }
                    return;
                });
            }
        }
        /// <summary>
        /// Pages favorite albums 50 at a time and queues one ScanAlbumTracksWorkItem per album.
        /// Each album passes the favorite's creation date, which all of its tracks inherit.
        /// </summary>
        class ScanFavoriteAlbumsWorkItem : ScanWorkItem
        {
            int _offset;
            public ScanFavoriteAlbumsWorkItem(TidalStorageBackend backend, Scan scan, int offset)
                : base(backend, scan)
            {
                _offset = offset;
            }
            protected override void Imp(ResultCallback cb_result)
            {
                Backend.IncrementPendingOpCount(this);
                Backend.Proxy.GetFavoriteAlbums(Backend.Proxy.UserId, _offset, 50, (result) =>
                {
                    Backend.DecrementPendingOpCount(this);
                    if (result.IsSuccess)
                    {

                        foreach (var data in result.Value.Items)
                        {
                            var albumid = TidalUtils.ToTidalAlbumSooid(data.Item.AlbumId);
                            // Each album becomes its own work item holding its own scan reference.
                            // Album fetches are therefore spread across the pending-op cap, and
                            // the scan waits for all of them.
                            Backend.Enqueue(new ScanAlbumTracksWorkItem(Backend, Scan, albumid, data.Created));
                        }
                        if (result.Value.TotalCount > result.Value.Items.Count + result.Value.Offset &&
                                result.Value.Items.Count > 0)
                        {
                            Backend.Enqueue(new ScanFavoriteAlbumsWorkItem(Backend, Scan, result.Value.Offset + result.Value.Items.Count));
                        }
                        cb_result(Status.Success);
                    }
                    else
                    {
                        cb_result(result);
                    }
                    return;
                });
            }
        }
        class ScanAlbumTracksWorkItem : ScanWorkItem
        {
            System.Sooid _albumid;
            DateTime? _created;
            public ScanAlbumTracksWorkItem(
                TidalStorageBackend backend,
                Scan scan,
                System.Sooid albumid,
                DateTime? created)
                : base(backend, scan)
            {
                _albumid = albumid;
                _created = created;
            }
            protected override async void Imp(ResultCallback cb_result)
            {
                // The full user library is only re-synced on a full sync. If this album is
                // already cached from a previous sync, reuse its (stable) cached tracks
                // instead of a per-album track-metadata call on every favorite album. Albums we
                // don't have yet (e.g. just added) still take the API path below.
                TidalCachedAlbum cachedalbum;
                // The TrackIds.Count check sends an album cached with no tracks back through the
                // API, instead of reusing an empty entry.
                if (!Scan.ForceFullScan && Backend.CachedLibrary.FavoriteAlbums.TryGetValue(_albumid, out cachedalbum) && cachedalbum.TrackIds.Count > 0)
                {
                    Scan.CachedLibrary.FavoriteAlbums[_albumid] = cachedalbum;
                    Scan.OnItemsDiscovered(cachedalbum.TrackIds
                        .Select((x) => new LibraryItem(x, _created, Backend.ModificationTime))
                        .ToList());
                    cb_result(Status.Success);
                    return;
                }

                Backend.IncrementPendingOpCount(this);
                var result = await Backend._md2.GetAlbumMedia(_albumid.ToString(), new[] { Backend.Module.TidalContext.Collection },
                                                            System.Threading.CancellationToken.None);
                Backend.DecrementPendingOpCount(this);
                // A successful response with no media adds nothing and passes the status through
                // unchanged. NotFound is turned into success, so a vanished album does not fail
                // the whole scan.
                if (result.IsSuccess && result.Value.media.Count > 0)
                {
                    var tracks = new List<LibraryItem>();
                    foreach (var media in result.Value.media)
                    {
                        var trackid = new System.Sooid(media.trackId);
                        Backend.Cache.PutMedia(trackid, media);
                        tracks.Add(new LibraryItem(trackid, _created, Backend.ModificationTime));
                    }
                    // Modified is set to the fetch time. _ComputeLibraryItems later gives this
                    // value to every track of the album.
                    Scan.CachedLibrary.FavoriteAlbums[_albumid] = new TidalCachedAlbum
                    {
                        AlbumId = _albumid,
                        TrackIds = tracks.Select((x) => x.ItemId).ToList(),
                        Created = _created,
                        Modified = DateTime.UtcNow
                    };
                    Scan.OnItemsDiscovered(tracks);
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
                return;
            }
        }
        /// <summary>
        /// Fetches all tracks of one playlist plus its ETag, caches their metadata and records the
        /// playlist in the scan's library. The extra _cb_result lets a caller such as
        /// ScanSinglePlaylistWorkItem learn the outcome; the playlist-list scans pass an empty one.
        /// </summary>
        class ScanPlaylistWorkItem : ScanWorkItem
        {
            System.Sooid _playlistid;
            DateTime? _modified;
            ResultCallback _cb_result;
            public ScanPlaylistWorkItem(
                TidalStorageBackend backend,
                Scan scan,
                System.Sooid playlistid,
                DateTime? modified,
                ResultCallback cb_result)
                : base(backend, scan)
            {
                _playlistid = playlistid;
                _modified = modified;
                _cb_result = cb_result;
            }
            /// <summary>
            /// On a canceled scan, the extra callback is told Canceled before base.Run reports
            /// Canceled through cb_result.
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
                Backend.Proxy.GetAllPlaylistTracks(_playlistid.StringData, async (tracksresult) =>
                {
                    Backend.DecrementPendingOpCount(this);
                    if (tracksresult.IsSuccess)
                    {
                        var trackids = new List<Int64>();
                        var track_sooids = new List<System.Sooid>();
                        var playlistid = TidalUtils.ToTidalPlaylistSooid(_playlistid.StringData);

                        foreach (var track in tracksresult.Value.Item1)
                        {
                            var trackid = TidalUtils.ToTidalTrackSooid(track.TrackId);
                            trackids.Add(TinySooid.Get(trackid));
                            track_sooids.Add(trackid);
                        }
                        var result = await Backend._md2.GetTracksMedia(track_sooids.Select((x) => x.ToString()).ToList(),
                                                                        new[] { Backend.Module.TidalContext.Collection },
                                                                        System.Threading.CancellationToken.None);
                        // Only a failed metadata request stops the playlist. Tracks missing from
                        // the metadata response are still listed in TrackIds.
                        if (result.Status == Status.Success)
                        {
                            // store the metadata in our cache
                            foreach (var media in result.Value.media)
                            {
                                var trackid = new System.Sooid(media.trackId);
                                Backend.Cache.PutMedia(trackid, media);
                            }

                            // Created is left null, so the playlist's library item gets
                            // CreationTime 0. The stored ETag is what later insert, remove and
                            // move requests send.
                            Scan.CachedLibrary.Playlists[playlistid] = new TidalCachedPlaylist
                            {
                                PlaylistId = playlistid,
                                TrackIds = track_sooids,
                                Created = null,
                                Modified = _modified,
                                ETag = tracksresult.Value.Item2
                            };

                            var libraryitems = new LibraryItem[] {
                                new LibraryItem(playlistid, modified: _modified)
                            };
                            Scan.OnItemsDiscovered(libraryitems);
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
                        // A playlist the service no longer finds counts as success, with nothing
                        // written to the scan's library.
                        cb_result(Status.Success);
                        _cb_result(Status.Success);
                    }
                    else
                    {
                        cb_result(tracksresult);
                        _cb_result(tracksresult);
                    }
                    return;
                });
            }
        }
        /// <summary>
        /// Refreshes one playlist. It reads the playlist header and skips the playlist when
        /// lastUpdated matches the scan's copy. Otherwise it passes its own callback on to a
        /// ScanPlaylistWorkItem, so this item completes only after the tracks are fetched.
        /// </summary>
        class ScanSinglePlaylistWorkItem : ScanWorkItem
        {
            System.Sooid _playlistid;
            public ScanSinglePlaylistWorkItem(TidalStorageBackend backend, Scan scan, System.Sooid playlistid) : base(backend, scan)
            {
                _playlistid = playlistid;
            }
            protected override void Imp(ResultCallback cb_result)
            {
                Backend.IncrementPendingOpCount(this);
                Backend.Proxy.GetPlaylist(_playlistid.StringData, (result) =>
                {
                    Backend.DecrementPendingOpCount(this);
                    if (result.IsSuccess)
                    {
                        var playlist = result.Value;
                        var playlist_id = TidalUtils.ToTidalPlaylistSooid(playlist.PlaylistId);

                        TidalCachedPlaylist cachedplaylist = null;
                        Scan.CachedLibrary.Playlists.TryGetValue(playlist_id, out cachedplaylist);
                        // This compares against the scan's library, which _SyncPlaylist cloned
                        // from the backend's cached library before the item ran.
                        if (cachedplaylist != null && cachedplaylist.Modified == playlist.LastUpdated)
                        {
                            Base.Log.WriteDebug("[tidal/storage] playlist {0} has not been updated, skipping sync", playlist_id);
                            Backend.LogIfRotatedWithoutTimestampBump(playlist_id, playlist);
                            cb_result(Status.Success);
                            return;
                        }

                        Backend.Cache.PutTidalPlaylist(playlist_id, playlist);
                        // This item does not call cb_result here. The queued item calls it as its
                        // extra callback once the tracks are in, and that item took its own scan
                        // reference in its constructor, so the scan holds both references until
                        // then.
                        Backend.Enqueue(new ScanPlaylistWorkItem(Backend, Scan,
                            playlist_id,
                            playlist.LastUpdated,
                            cb_result));
                    }
                    else
                    {
                        if (result.Status == Status.NotFound)
                        {
                            cb_result(Status.Success);
                        }
                        else
                        {
                            cb_result(result);
                        }
                    }
                });
            }
        }
        /// <summary>
        /// Pages the user's own playlists 50 at a time. Each changed playlist gets its own
        /// ScanPlaylistWorkItem, and unchanged ones are copied from the cached library and reported
        /// at once.
        /// </summary>
        class ScanPlaylistsWorkItem : ScanWorkItem
        {
            int _offset;
            public ScanPlaylistsWorkItem(TidalStorageBackend backend, Scan scan, int offset)
                : base(backend, scan)
            {
                _offset = offset;
            }
            protected override void Imp(ResultCallback cb_result)
            {
                Backend.IncrementPendingOpCount(this);
                Backend.Proxy.GetPlaylists(Backend.Proxy.UserId, _offset, 50, (result) =>
                {
                    Backend.DecrementPendingOpCount(this);
                    if (result.IsSuccess)
                    {
                        foreach (var playlist in result.Value.Items)
                        {
                            var playlist_id = TidalUtils.ToTidalPlaylistSooid(playlist.PlaylistId);

                            TidalCachedPlaylist cachedplaylist;
                            // The shortcut needs the optimized-playlist-syncing bit (on by
                            // default) and an exact lastUpdated match. With the bit off, every
                            // playlist's tracks are fetched again on each pass.
                            if (Bits.Get("zalsabex.broker.core.tidal.optimized_playlist_syncing").GetBool(true) &&
                                Backend.CachedLibrary.Playlists.TryGetValue(playlist_id, out cachedplaylist) &&
                                playlist.LastUpdated == cachedplaylist.Modified)
                            {
                                Base.Log.WriteDebug("[tidal/storage] playlist {0} has not been updated, skipping sync", playlist_id);
                                Backend.LogIfRotatedWithoutTimestampBump(playlist_id, playlist);
                                // Copying the cached entry keeps the playlist in the new library,
                                // so reconciliation does not remove it.
                                Scan.CachedLibrary.Playlists[playlist_id] = cachedplaylist;
                                var libraryitems = new LibraryItem[] {
                                    new LibraryItem(playlist_id, modified: cachedplaylist.Modified)
                                };
                                Scan.OnItemsDiscovered(libraryitems);
                                continue;
                            }

                            // The header is cached before the tracks are fetched, so
                            // _Locked_GetMediaFile can build a media file for the playlist as soon
                            // as it is discovered.
                            Backend.Cache.PutTidalPlaylist(playlist_id, playlist);
                            // The extra callback is empty because this page does not depend on the
                            // single playlist's outcome. Failures still reach the scan through
                            // ScanWorkItem.Run.
                            Backend.Enqueue(new ScanPlaylistWorkItem(Backend, Scan,
                                playlist_id,
                                playlist.LastUpdated,
                                (result2) =>
                                {
                                }));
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
                        {
                            cb_result(result);
                        }
                    }
                });
            }
        }
        /// <summary>
        /// Same paging and unchanged-playlist shortcut as ScanPlaylistsWorkItem, for playlists the
        /// user has favorited. Entries are wrapped, so the playlist is read from Item. Both kinds
        /// land in the same Playlists dictionary.
        /// </summary>
        class ScanFavoritePlaylistsWorkItem : ScanWorkItem
        {
            int _offset;
            public ScanFavoritePlaylistsWorkItem(TidalStorageBackend backend, Scan scan, int offset)
                : base(backend, scan)
            {
                _offset = offset;
            }
            protected override void Imp(ResultCallback cb_result)
            {
                Backend.IncrementPendingOpCount(this);
                Backend.Proxy.GetFavoritePlaylists(Backend.Proxy.UserId, _offset, 50, (result) =>
                {
                    Backend.DecrementPendingOpCount(this);
                    if (result.IsSuccess)
                    {
                        foreach (var playlist in result.Value.Items)
                        {
                            var playlist_id = TidalUtils.ToTidalPlaylistSooid(playlist.Item.PlaylistId);

                            TidalCachedPlaylist cachedplaylist;
                            if (Bits.Get("zalsabex.broker.core.tidal.optimized_playlist_syncing").GetBool(true) &&
                                Backend.CachedLibrary.Playlists.TryGetValue(playlist_id, out cachedplaylist) &&
                                playlist.Item.LastUpdated == cachedplaylist.Modified)
                            {
                                Base.Log.WriteDebug("[tidal/storage] playlist {0} has not been updated, skipping sync", playlist_id);
                                Backend.LogIfRotatedWithoutTimestampBump(playlist_id, playlist.Item);
                                Scan.CachedLibrary.Playlists[playlist_id] = cachedplaylist;
                                var libraryitems = new LibraryItem[] {
                                    new LibraryItem(playlist_id, modified: cachedplaylist.Modified)
                                };
                                Scan.OnItemsDiscovered(libraryitems);
                                continue;
                            }

                            Backend.Cache.PutTidalPlaylist(playlist_id, playlist.Item);
                            Backend.Enqueue(new ScanPlaylistWorkItem(Backend, Scan,
                                playlist_id,
                                playlist.Item.LastUpdated,
                                (result2) =>
                                {
                                }));
                        }
                        if (result.Value.TotalCount > result.Value.Items.Count + result.Value.Offset &&
                                result.Value.Items.Count > 0)
                        {
                            Backend.Enqueue(new ScanFavoritePlaylistsWorkItem(Backend, Scan, result.Value.Offset + result.Value.Items.Count));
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
                        {
                            cb_result(result);
                        }
                    }
                });
            }
        }

        // FakeDiscover* work items fetch track metadata for items the user adds to the library,
        // to make the new library entry appear immediately without waiting on a full sync. They
        // register/clear an optimistic marker (BeginOptimisticAdd/EndOptimisticAdd) keyed by the
        // requested sooid so a rejected remote add can be retracted.
        abstract class FakeDiscoverWorkItem : WorkItem
        {
            /// <summary>
            /// The sooids the user asked to add. These key the entries in the backend's pending
            /// optimistic-add table.
            /// </summary>
            protected abstract System.Collections.Generic.IEnumerable<System.Sooid> AddKeys { get; }

            public FakeDiscoverWorkItem(TidalStorageBackend backend) : base(backend) { }

            /// <summary>
            /// Subclass constructors call this, so the pending marker exists from the moment the
            /// item is created. A rejection that arrives while the marker exists is deferred until
            /// the discovery ends.
            /// </summary>
            protected void BeginOptimisticAdd()
            {
                Backend.BeginOptimisticAdd(AddKeys);
            }

            /// <summary>
            /// EndOptimisticAdd runs on success and on failure, which balances the count taken by
            /// the constructor. If the add was rejected meanwhile, that call retracts the injected
            /// items.
            /// </summary>
            public override void Run(ResultCallback cb_result)
            {
                base.Run((result) =>
                {
                    Backend.EndOptimisticAdd(AddKeys);
                    cb_result(result);
                });
            }
        }

        /// <summary>
        /// Fetches metadata for a batch of newly added tracks; AddToLibrary builds batches of at
        /// most 50. It injects them as unconfirmed items keyed by each track's own sooid.
        /// </summary>
        class FakeDiscoverTracksWorkItem : FakeDiscoverWorkItem
        {
            readonly System.Collections.Generic.IList<System.Sooid> _trackids;
            protected override System.Collections.Generic.IEnumerable<System.Sooid> AddKeys { get { return _trackids; } }

            public FakeDiscoverTracksWorkItem(
                TidalStorageBackend backend,
                System.Collections.Generic.IList<System.Sooid> trackids) : base(backend)
            {
                _trackids = trackids;
                BeginOptimisticAdd();
            }

            protected override async void Imp(ResultCallback cb_result)
            {
                // Tracks already rejected are dropped before the request. If all of them were
                // rejected, nothing is fetched and the item succeeds.
                var live = _trackids.Where(x => !Backend.IsRejectedOptimisticAdd(x)).ToList();
                if (live.Count == 0)
                {
                    cb_result(Status.Success);
                    return;
                }

                var mediaids = live.Select((x) => x.ToString()).ToList();
                Backend.IncrementPendingOpCount(this);
                var result = await Backend._md2.GetTracksMedia(
                                                    mediaids,
                                                    new[] { Backend.Module.TidalContext.Collection },
                                                    System.Threading.CancellationToken.None);
                Backend.DecrementPendingOpCount(this);
                if (result.IsSuccess)
                {
                    var items = new List<LibraryItem>();

                    // store the metadata in our cache
                    foreach (var media in result.Value.media)
                    {
                        var trackid = new System.Sooid(media.trackId);
                        // A rejection can land while the metadata request is in flight, so each
                        // track is checked again before it is cached and shown.
                        if (Backend.IsRejectedOptimisticAdd(trackid))
                        {
                            continue;
                        }
                        Backend.Cache.PutMedia(trackid, media);
                        // No modified time is given, so the item has ModificationTime 0. It counts
                        // as an unconfirmed optimistic add and is kept out of sync deletes for one
                        // refresh interval after its creation time.
                        items.Add(new LibraryItem(trackid, created: DateTime.UtcNow, optimisticaddkey: trackid));
                    }
                    Backend.FakeDiscovery(items);
                    cb_result(Status.Success);
                }
                else
                {
                    Debug.WriteInfo("GetTrackLites failed in FakeDiscoverTracksWorkItem");
                    cb_result(result);
                }
            }
        }
        /// <summary>
        /// Injects an album's tracks as unconfirmed items keyed by the album sooid. It reuses the
        /// cached album's track list when there is one and otherwise fetches the album's metadata.
        /// </summary>
        class FakeDiscoverAlbumWorkItem : FakeDiscoverWorkItem
        {
            readonly System.Sooid _albumid;
            protected override System.Collections.Generic.IEnumerable<System.Sooid> AddKeys { get { return new[] { _albumid }; } }

            public FakeDiscoverAlbumWorkItem(
                TidalStorageBackend backend,
                System.Sooid albumid) : base(backend)
            {
                _albumid = albumid;
                BeginOptimisticAdd();
            }

            protected override async void Imp(ResultCallback cb_result)
            {
                if (Backend.IsRejectedOptimisticAdd(_albumid))
                {
                    cb_result(Status.Success);
                    return;
                }

                TidalCachedAlbum cachedalbum;
                // The cached path makes no request, so it takes no pending-op slot.
                if (Backend.CachedLibrary.FavoriteAlbums.TryGetValue(_albumid, out cachedalbum))
                {
                    var items = cachedalbum.TrackIds.Select((x) => new LibraryItem(x, created: DateTime.UtcNow, optimisticaddkey: _albumid));
                    Backend.FakeDiscovery(items.ToList());
                    cb_result(Status.Success);
                }
                else
                {
                    Backend.IncrementPendingOpCount(this);
                    var result = await Backend._md2.GetAlbumMedia(
                                   _albumid.ToString(),
                                   new[] { Backend.Module.TidalContext.Collection },
                                   System.Threading.CancellationToken.None);
                    Backend.DecrementPendingOpCount(this);
                    if (result.IsSuccess)
                    {
                        // Tidal may have rejected the album add while this lookup was in flight.
                        // Don't re-inject it into the libraryview afterward.
                        if (Backend.IsRejectedOptimisticAdd(_albumid))
                        {
                            cb_result(Status.Success);
                        }
                        else
                        {
                            var tracks = new List<LibraryItem>();
                            foreach (var media in result.Value.media)
                            {
                                var trackid = new System.Sooid(media.trackId);
                                Backend.Cache.PutMedia(trackid, media);
                                tracks.Add(new LibraryItem(trackid, created: DateTime.UtcNow, optimisticaddkey: _albumid));
                            }
                            Backend.FakeDiscovery(tracks);
                            cb_result(Status.Success);
                        }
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
        }

        /// <summary>
        /// Adds an album to the service's favorites. The constructor raises the delay-sync count,
        /// so a burst of queued edits collapses into one forced sync when the last of them
        /// completes. Passing false at completion makes that sync cover more than playlists.
        /// </summary>
        class AddAlbumWorkItem : WorkItem
        {
            readonly System.Sooid _albumid;
            public AddAlbumWorkItem(
                TidalStorageBackend backend,
                System.Sooid albumid) : base(backend)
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
                        Backend.DecrementDelaySync(false);
                        cb_result(result);
                    }
                    else if (result.Status == TidalStatus.FavoritesLimitReached)
                    {
                        // A full favorites list is not retried. The rejection retracts the
                        // optimistic items and tells the module.
                        Backend.DecrementPendingOpCount(this);
                        Backend.DecrementDelaySync(false);
                        Backend.OnFavoriteAddRejected(Zalsabex.Broker.Api.TidalFavoriteItemType.Album, _albumid, result.Status);
                        cb_result(result);
                    }
                    else
                    {
                        // Any other failure is retried once. The pending-op and delay-sync counts
                        // taken once are released in the retry's callback, and a second failure is
                        // handed to OnFavoriteAddRejected.
                        Backend.Proxy.AddFavoriteAlbum(Backend.Proxy.UserId, _albumid.StringData, (result2) =>
                        {
                            Backend.DecrementPendingOpCount(this);
                            Backend.DecrementDelaySync(false);
                            if (!result2.IsSuccess)
                            {
                                Backend.OnFavoriteAddRejected(Zalsabex.Broker.Api.TidalFavoriteItemType.Album, _albumid, result2.Status);
                            }
                            cb_result(result2);
                        });
                    }
                    return;
                });
            }
        }

        /// <summary>
        /// Same flow as AddAlbumWorkItem, for a single track favorite.
        /// </summary>
        class AddTrackWorkItem : WorkItem
        {
            readonly System.Sooid _trackid;
            public AddTrackWorkItem(
                TidalStorageBackend backend,
                System.Sooid trackid) : base(backend)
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
                        Backend.DecrementDelaySync(false);
                        cb_result(result);
                    }
                    else if (result.Status == TidalStatus.FavoritesLimitReached)
                    {
                        Backend.DecrementPendingOpCount(this);
                        Backend.DecrementDelaySync(false);
                        Backend.OnFavoriteAddRejected(Zalsabex.Broker.Api.TidalFavoriteItemType.Track, _trackid, result.Status);
                        cb_result(result);
                    }
                    else
                    {
                        Backend.Proxy.AddFavoriteTrack(Backend.Proxy.UserId, _trackid.StringData, (result2) =>
                        {
                            Backend.DecrementPendingOpCount(this);
                            Backend.DecrementDelaySync(false);
                            if (!result2.IsSuccess)
                            {
                                Backend.OnFavoriteAddRejected(Zalsabex.Broker.Api.TidalFavoriteItemType.Track, _trackid, result2.Status);
                            }
                            cb_result(result2);
                        });
                    }
                    return;
                });
            }
        }
        /// <summary>
        /// Deletes a user-created playlist and retries once on failure. It passes true to
        /// DecrementDelaySync, so if only playlist edits were pending, the sync that follows is
        /// playlist-only.
        /// </summary>
        class DeletePlaylistWorkItem : WorkItem
        {
            System.Sooid _playlistid;
            public DeletePlaylistWorkItem(TidalStorageBackend backend, System.Sooid playlistid) : base(backend)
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
                    }
                    else
                    {
                        Backend.Proxy.DeletePlaylist(_playlistid.StringData, (result2) =>
                        {
                            Backend.DecrementPendingOpCount(this);
                            Backend.DecrementDelaySync(true);
                            cb_result(result2);
                        });
                    }
                    return;
                });
            }
        }
        /// <summary>
        /// Changes a playlist's title and description with one retry. Like DeletePlaylistWorkItem,
        /// it asks for a playlist-only sync.
        /// </summary>
        class UpdatePlaylistWorkItem : WorkItem
        {
            System.Sooid _filekey;
            string _title;
            string _description;
            public UpdatePlaylistWorkItem(TidalStorageBackend backend, System.Sooid filekey, string title, string description)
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
                    }
                    else
                    {
                        Backend.Proxy.UpdatePlaylist(_filekey.StringData, _title, _description, (result2) =>
                        {
                            Backend.DecrementPendingOpCount(this);
                            Backend.DecrementDelaySync(true);
                            cb_result(result2);
                        });
                    }
                    return;
                });
            }
        }

        /// <summary>
        /// Inserts tracks at a position using the ETag captured when the edit was queued.
        /// should_sync decides whether the edit joins the delay-sync count. _cb_result_sync
        /// receives the typed result, whose string value the caller stores as the playlist's new
        /// ETag.
        /// </summary>
        class InsertItemsToPlaylistWorkItem : WorkItem
        {
            System.Sooid _filekey;
            int _insertionpoint;
            IList<string> _trackidstoinsert;
            string _etag;
            bool _should_sync;
            Base.ResultCallback<string> _cb_result_sync;
            public InsertItemsToPlaylistWorkItem(
                TidalStorageBackend backend,
                System.Sooid filekey,
                int insertionpoint,
                IList<System.Sooid> trackidstoinsert,
                string etag,
                bool should_sync,
                Base.ResultCallback<string> cb_result_sync)
                : base(backend)
            {
                _filekey = filekey;
                _insertionpoint = insertionpoint;
                // Track sooids are turned into their string data once, so the retry sends the same
                // list.
                _trackidstoinsert = trackidstoinsert.Select((x) => x.StringData).ToList();
                _etag = etag;
                _should_sync = should_sync;
                _cb_result_sync = cb_result_sync;

                if (_should_sync )
                {
                    Backend.IncrementDelaySync();
                }
            }
            protected override void Imp(ResultCallback cb_result)
            {
                Backend.IncrementPendingOpCount(this);
                Backend.Proxy.AddTracksToPlaylist(_filekey.StringData, _insertionpoint, _trackidstoinsert, _etag, (result) =>
                {
                    if (result.IsSuccess)
                    {
                        Backend.DecrementPendingOpCount(this);
                        if (_should_sync)
                        {
                            Backend.DecrementDelaySync(true);
                        }
                        // The typed callback runs first, so the cached ETag is updated before
                        // cb_result lets _Spin start the next queued item.
                        _cb_result_sync(result);
                        cb_result(result);
                    }
                    else
                    {
                        // The retry sends the same ETag as the first attempt.
                        Backend.Proxy.AddTracksToPlaylist(_filekey.StringData, _insertionpoint, _trackidstoinsert, _etag, (result2) =>
                        {
                            Backend.DecrementPendingOpCount(this);
                            if (_should_sync)
                            {
                                Backend.DecrementDelaySync(true);
                            }
                            _cb_result_sync(result2);
                            cb_result(result2);
                        });
                    }
                    return;
                });
            }
        }
        /// <summary>
        /// Removes tracks by index using the stored ETag. Retry, delay-sync and ETag callback work
        /// as in the insert item.
        /// </summary>
        class RemoveItemsFromPlaylistWorkItem : WorkItem
        {
            System.Sooid _filekey;
            IList<int> _indicestoremove;
            string _etag;
            bool _should_sync;
            Base.ResultCallback<string> _cb_result_sync;
            public RemoveItemsFromPlaylistWorkItem(
                TidalStorageBackend backend,
                System.Sooid filekey,
                IList<int> indicestoremove,
                string etag,
                bool should_sync,
                Base.ResultCallback<string> cb_result) : base(backend)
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
                Backend.Proxy.DeleteTracksFromPlaylist(_filekey.StringData, _indicestoremove, _etag, (result) =>
                {
                    if (result.IsSuccess)
                    {
                        Backend.DecrementPendingOpCount(this);
                        if (_should_sync)
                        {
                            Backend.DecrementDelaySync(true);
                        }
                        _cb_result_sync(result);
                        cb_result(result);
                    }
                    else
                    {
                        Backend.Proxy.DeleteTracksFromPlaylist(_filekey.StringData, _indicestoremove, _etag, (result2) =>
                        {
                            Backend.DecrementPendingOpCount(this);
                            if (_should_sync)
                            {
                                Backend.DecrementDelaySync(true);
                            }
                            _cb_result_sync(result2);
                            cb_result(result2);
                        });
                    }
                    return;
                });
            }
        }

        /// <summary>
        /// Moves one track from removeidx to insertidx, wrapping the single index in a list for the
        /// proxy call. Retry and callbacks match the other playlist edits.
        /// </summary>
        class MoveItemsInPlaylistWorkItem : WorkItem
        {
            System.Sooid _filekey;
            int _insertidx;
            int _indicestoremove;
            string _etag;
            bool _should_sync;
            Base.ResultCallback<string> _cb_result_sync;
            public MoveItemsInPlaylistWorkItem(
                TidalStorageBackend backend,
                System.Sooid filekey,
                int insertidx,
                int removeidx,
                string etag,
                bool should_sync,
                Base.ResultCallback<string> cb_result) : base(backend)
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
                Backend.Proxy.MoveItemsInPlaylist(_filekey.StringData, _insertidx, new List<int> { _indicestoremove }, _etag, (result) =>
                {
                    if (result.IsSuccess)
                    {
                        Backend.DecrementPendingOpCount(this);
                        if (_should_sync)
                        {
                            Backend.DecrementDelaySync(true);
                        }
                        _cb_result_sync(result);
                        cb_result(result);
                    }
                    else
                    {
                        Backend.Proxy.MoveItemsInPlaylist(_filekey.StringData, _insertidx, new List<int> { _indicestoremove }, _etag, (result2) =>
                        {
                            Backend.DecrementPendingOpCount(this);
                            if (_should_sync)
                            {
                                Backend.DecrementDelaySync(true);
                            }
                            _cb_result_sync(result2);
                            cb_result(result2);
                        });
                    }
                    return;
                });
            }
        }

        /// <summary>
        /// Unfavorites a playlist the user does not own, with one retry. It passes false, so a sync
        /// it completes is not playlist-only.
        /// </summary>
        class RemoveFavoritePlaylistWorkItem : WorkItem
        {
            System.Sooid _playlistid;
            public RemoveFavoritePlaylistWorkItem(TidalStorageBackend backend, System.Sooid playlistid) : base(backend)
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
                        Backend.DecrementDelaySync(false);
                        cb_result(result);
                    }
                    else
                    {
                        Backend.Proxy.DeleteFavoritePlaylist(Backend.Proxy.UserId, _playlistid.StringData, (result2) =>
                        {
                            Backend.DecrementPendingOpCount(this);
                            Backend.DecrementDelaySync(false);
                            cb_result(result2);
                        });
                    }
                    return;
                });
            }
        }
        /// <summary>
        /// Unfavorites an album with one retry. A failure is only passed to the callback, and the
        /// delay-sync count is released either way.
        /// </summary>
        class RemoveAlbumWorkItem : WorkItem
        {
            System.Sooid _albumid;
            public RemoveAlbumWorkItem(TidalStorageBackend backend, System.Sooid albumid) : base(backend)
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
                        Backend.DecrementDelaySync(false);
                        cb_result(result);
                    }
                    else
                    {
                        Backend.Proxy.DeleteFavoriteAlbum(Backend.Proxy.UserId, _albumid.StringData, (result2) =>
                        {
                            Backend.DecrementPendingOpCount(this);
                            Backend.DecrementDelaySync(false);
                            cb_result(result2);
                        });
                    }
                    return;
                });
            }
        }
        /// <summary>
        /// Unfavorites a single track. Retry and delay-sync handling match RemoveAlbumWorkItem.
        /// </summary>
        class RemoveTrackWorkItem : WorkItem
        {
            System.Sooid _trackid;
            public RemoveTrackWorkItem(TidalStorageBackend backend, System.Sooid trackid) : base(backend)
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
                        Backend.DecrementDelaySync(false);
                        cb_result(result);
                    }
                    else
                    {
                        Backend.Proxy.DeleteFavoriteTrack(Backend.Proxy.UserId, _trackid.StringData, (result2) =>
                        {
                            Backend.DecrementPendingOpCount(this);
                            Backend.DecrementDelaySync(false);
                            cb_result(result2);
                        });
                    }
                    return;
                });
            }
        }

        #endregion

        Module Module
        {
            get { return _module; }
        }
        State State
        {
            get { return _state; }
        }
        Zalsabex.Tidal.Proxy Proxy
        {
            get { return _proxy; }
        }
        TidalCache Cache
        {
            get { return _cache; }
        }
        /// <summary>
        /// The last library accepted by ev_libraryupdated, or the one loaded from cache at startup.
        /// Scans read it to reuse unchanged albums and playlists, and playlist edits read their
        /// ETags from it.
        /// </summary>
        TidalCachedLibrary CachedLibrary
        {
            get { return _cachedlibrary; }
        }

        TidalCachedLibrary _cachedlibrary;
        public Zalsabex.Storage.StorageBackendType Type
        {
            get { return Zalsabex.Storage.StorageBackendType.Tidal; }
        }
        public bool SupportsForceScan
        {
            get { return false; }
        }
        public bool SupportsRealTimeWatching
        {
            get { return false; }
        }
        public string ReasonForNotAvailable
        {
            get { return null; }
        }
        public Guid UniqueId
        {
            get { return _uniqueId; }
        }
        /// <summary>
        /// Empty accessors: handlers are dropped, and IsAvailable below reports true at all times.
        /// </summary>
        public event Zalsabex.Storage.StorageBackendAvailabilityChangedDelegate AvailabilityChanged
        {
            add { }
            remove { }
        }
        public event Zalsabex.Storage.StorageBackendIsScanningDiskChangedDelegate IsScanningDiskChanged
        {
            add { }
            remove { }
        }
        public string DisplayName
        {
            get { return "My Tidal Library"; }
        }
        public bool IsAvailable
        {
            get { return true; }
        }
        public bool IsScanningDisk
        {
            get { return false; }
        }
        public int? ScannedFileCount
        {
            get { return null; }
        }
        /// <summary>
        /// Matches SupportsForceScan being false. Syncs start through Sync, SyncPlaylists or
        /// SyncPlaylist instead.
        /// </summary>
        public void ForceScan()
        {
            throw new NotSupportedException();
        }

        Zalsabex.Storage.StorageClient _client;
        bool _isdisposed;
        /// <summary>
        /// Items the storage client has been told about, keyed by sooid. It is null outside change
        /// detection. Add, delete and modify notifications are computed against it.
        /// </summary>
        Dictionary<System.Sooid, LibraryItem> _existing_files;
        /// <summary>
        /// Number of queued edit work items still to complete. When it reaches zero,
        /// DecrementDelaySync starts one forced sync.
        /// </summary>
        int _delay_sync_refcount;
        /// <summary>
        /// The current scan, or null. _Spin drops or short-circuits work items whose scan is not
        /// this one.
        /// </summary>
        Scan _scan;
        /// <summary>
        /// Callbacks waiting for a scan. VerifyAndBeginSyncCallbacks moves them onto _scan once one
        /// exists.
        /// </summary>
        List<Base.ResultCallback> _future_scan_callbacks;
        /// <summary>
        /// _didfullsync limits the version-forced full sync to once per backend instance.
        /// _fullsync_modtime pins ModificationTime to that sync's start until a sync succeeds.
        /// </summary>
        bool _didfullsync;
        DateTime? _fullsync_modtime;

        /// <summary>
        /// The library cached for this user is loaded first, so the first scan can compare
        /// timestamps against it. An empty library is used when none is cached.
        /// </summary>
        public TidalStorageBackend(State state, Guid uniqueid, Module module, Zalsabex.Tidal.Proxy proxy, TidalCache cache)
        {
            _module = module;
            _state = state;
            _proxy = proxy;
            _cache = cache;
            _uniqueId = uniqueid;

            // The cache directory and the registry key are derived from an MD5 of the user id,
            // which keeps each user's data apart.
            _cache_dir = System.IO.Path.Combine(state.Config.CacheLocation, "tidal", Base.Utils.StringMD5(_proxy.UserId));
            _cachedlibrary = _cache.GetLibrary(_proxy.UserId);
            if (_cachedlibrary == null)
            {
                _cachedlibrary = new TidalCachedLibrary();
            }

            _reg_sync_version = new DurableRegistryKey("Core", "tidal_storage_sync_version_" + Base.Utils.StringMD5(_proxy.UserId),
                                                        "[tidal/storage] could not record sync_version; a full sync will be forced again on the next launch",
                                                        Base.Log.WriteWarning);

            _phase_key = "tidal:" + _proxy.UserId;
            // The gate gets delegates rather than values, so it sees the current LastScanned and
            // interval after a library swap or a bit change.
            _fullrefresh = new FullRefreshGate(
                () => CachedLibrary.LastScanned,
                new Zalsabex.Broker.Music.BackgroundWorkRefreshSchedule(_state.BackgroundWork),
                () => DateTime.UtcNow,
                () => FullRefreshInterval);

            _future_scan_callbacks = new List<ResultCallback>();

            // This runs before anything reads _phasing, which is unset until UpdateBits assigns
            // it.
            UpdateBits();
            bit_max_pending_http_requests_high.Changed += ev_bit_changed;
            bit_max_pending_http_requests_low.Changed += ev_bit_changed;
            bit_metadata_refresh_interval_hours.Changed += ev_bit_changed;

            if (!System.IO.Directory.Exists(_cache_dir))
            {
                System.IO.Directory.CreateDirectory(_cache_dir);
            }
        }

        void ev_bit_changed(Zalsabex.BitsManagement.Bit a)
        {
            UpdateBits();
        }

        /// <summary>
        /// Reads the two caps (defaults 8 and 2) and the refresh interval in hours (default 72).
        /// Rebuilding _phasing moves FullRefreshInterval and the bucket value that ModificationTime
        /// uses.
        /// </summary>
        void UpdateBits()
        {
            MaxPendingOpCount = bit_max_pending_http_requests_high.GetInt(8);
            MaxLowPendingOpCount = bit_max_pending_http_requests_low.GetInt(2);
            _phasing = RefreshPhase.Phasing.FromHours(bit_metadata_refresh_interval_hours.GetInt(72), _phase_key);
        }

        // 2/26/2026: new property that is effectively the cutoff for the currently pending fullrefresh phase
        //            this is used to determine whether to exclude new items when a new full-refresh fetch
        //            removes old items since we need to resolve a race condition of:
        //                1. old library missing item that appeared recently
        //                2. app adds optimistic add from app
        //                3. new full fetch removes item
        //                4. response back from attempted add says success showing it is actually in the library
        //                5. iteration list considers it to be old enough to remove
        //                6. we nuke the item even though sync server likely added it
        //            Estimating creation time for likely pending adds solves this.
        public System.DateTime ModificationTime
        {
            get
            {
                // During a version-forced full sync, items are stamped with that sync's start
                // time. Otherwise they get _phasing.BucketStart for the current time. Scans that
                // get the same value stamp items identically, so ev_items_discovered reports no
                // modification for items whose creation time is unchanged.
                if (_fullsync_modtime.HasValue)
                {
                    return _fullsync_modtime.Value;
                }

                return _phasing.BucketStart(DateTime.UtcNow);
            }
        }

        string Zalsabex.Storage.IStorageBackend.PathPrefixKey
        {
            get { return ""; }
        }

        /// <summary>
        /// Opens the single allowed change-detection session. It snapshots the existing files,
        /// starts a forced sync at once and schedules a non-forced sync every two hours.
        /// </summary>
        public Zalsabex.Storage.IEndChangeDetection BeginChangeDetection(
            IEnumerable<Zalsabex.Storage.ExistingMediaFile> existingFiles,
            Zalsabex.Storage.StorageBackendMediaFilesAddedDelegate cb_added,
            Zalsabex.Storage.StorageBackendMediaFilesRemovedDelegate cb_removed,
            Zalsabex.Storage.StorageBackendMediaFilesModifiedDelegate cb_modified)
        {
            lock (_lock)
            {
                Debug.WriteTrace("[tidal] beginning change detection");
                if (_client != null)
                    throw new InvalidOperationException("only one change detection allowed at a time");
                _client = new Zalsabex.Storage.StorageClient(this, existingFiles, cb_added, cb_removed, cb_modified);
                // When the client is removed, the session ends through _EndChangeDetection.
                _client.Removed += _EndChangeDetection;
                _existing_files = new Dictionary<System.Sooid, LibraryItem>();
                foreach (var mf in existingFiles)
                {
                    _existing_files[mf.Key] = new LibraryItem(mf);
                }
                _Sync(true, false);
                // Each tick asks for a non-forced sync, which is ignored while a scan runs. After
                // Dispose the tick does nothing and returns true instead of false.
                Zalsabex.CallingThread.Current.AddPeriodicTimer(TimeSpan.FromHours(2).TotalMilliseconds,
                    () =>
                    {
                        if (_isdisposed)
                            return true;
                        _Sync(false, false);
                        return false;
                    }, null);
                return _client;
            }
        }

        /// <summary>
        /// Ignores a client other than the current one. Otherwise it drops the file snapshot and
        /// the optimistic-add table, so late work-item results and rejections find nothing to act
        /// on.
        /// </summary>
        void _EndChangeDetection(Zalsabex.Storage.StorageClient client)
        {
            lock (_lock)
            {
                if (_client != client)
                    return;
                Debug.WriteTrace("[tidal] ending change detection");
                _existing_files = null;
                _pending_optimistic_adds.Clear();
                _client = null;
            }
        }

        /// <summary>
        /// Counts are kept per priority. _Spin caps normal work by the normal count alone and lets
        /// low-priority work start only while both counts are under their caps.
        /// </summary>
        void IncrementPendingOpCount(WorkItem item)
        {
            if (item.IsLowPriority)
                _lopendingopcount += 1;
            else
                _pendingopcount += 1;
        }

        void DecrementPendingOpCount(WorkItem item)
        {
            if (item.IsLowPriority)
                _lopendingopcount -= 1;
            else
                _pendingopcount -= 1;
        }

        /// <summary>
        /// AddToLibrary and Delete put their favorite adds and removes on _loworkq. Everything
        /// else, including scans, fake discoveries and playlist edits, goes on _workq.
        /// </summary>
        readonly Queue<WorkItem> _workq = new Queue<WorkItem>();
        readonly Queue<WorkItem> _loworkq = new Queue<WorkItem>();
        /// <summary>
        /// Requested sooids whose fake discovery is still running. Cleared when change detection
        /// ends.
        /// </summary>
        readonly Dictionary<System.Sooid, PendingOptimisticAdd> _pending_optimistic_adds = new Dictionary<System.Sooid, PendingOptimisticAdd>();
        int _pendingopcount;
        int _lopendingopcount;

        void IncrementDelaySync()
        {
            _delay_sync_refcount += 1;
        }

        /// <summary>
        /// Stays true only while every edit completing in the current batch asked for a
        /// playlist-only sync. It is reset after the batch's sync starts.
        /// </summary>
        bool _delay_sync_isplaylistonly = true;

        /// <summary>
        /// Example: a playlist rename (true) and a track unfavorite (false) are queued together.
        /// Whichever finishes first, the flag ends false when the count reaches zero, so one forced
        /// full sync runs.
        /// </summary>
        void DecrementDelaySync(bool isplaylistonly = false)
        {
            _delay_sync_isplaylistonly = isplaylistonly && _delay_sync_isplaylistonly;
            if (--_delay_sync_refcount == 0)
            {
                _Sync(force: true, isplaylistonly: _delay_sync_isplaylistonly);
                _delay_sync_isplaylistonly = true;
            }
        }

        /// <summary>
        /// Gives the callback to the running scan if there is one; otherwise it waits for the next
        /// scan.
        /// </summary>
        void AddSyncCallBack(Base.ResultCallback cb_result)
        {
            _future_scan_callbacks.Add(cb_result);
            VerifyAndBeginSyncCallbacks();
        }

        // verify that the scan exists and then run the callbacks after successfully starting a sync
        void VerifyAndBeginSyncCallbacks()
        {
            if (_scan != null)
            {
                foreach (var cb in _future_scan_callbacks)
                {
                    _scan.AddCallBack(cb);
                }
                _future_scan_callbacks.Clear();
            }
        }

        /// <summary>
        /// Forced: cancels any running scan and starts a pass over every collection.
        /// </summary>
        public void Sync()
        {
            _Sync(true, false);
        }

        /// <summary>
        /// Not forced, so it is ignored while another scan runs.
        /// </summary>
        public void SyncPlaylists()
        {
            _Sync(false, true);
        }

        /// <summary>
        /// Instead of canceling a running scan, this checks again once a second until no scan is
        /// active, then runs the single-playlist sync.
        /// </summary>
        public void SyncPlaylist(System.Sooid playlistSooid, Base.ResultCallback<Zalsabex.Storage.MediaFile> cb_result)
        {
            Debug.WriteTrace("[tidal/storage] sync playlist={0}", playlistSooid);

            if (_scan != null)
            {
                Base.Log.WriteTrace("Sync playlist requested, but a sync is in progress. Waiting...");
                Zalsabex.CallingThread.Current.AddOneShotTimer(1000,
                    () =>
                    {
                        SyncPlaylist(playlistSooid, cb_result);
                    }, null);
                return;
            }

            _SyncPlaylist(playlistSooid, cb_result);
        }


        /// <summary>
        /// Runs a one-item scan over a clone of the cached library. Playlists not involved are kept
        /// when the result replaces the cache. The caller gets a media file built from the
        /// refreshed cached header.
        /// </summary>
        public void _SyncPlaylist(System.Sooid playlistSooid, Base.ResultCallback<Zalsabex.Storage.MediaFile> cb_result)
        {
            _state.BackgroundWork.TidalLibrarySync.Update(true);
            _scan = new Scan(this, false) { IsSinglePlaylist = true, SyncMode = _SyncMode() };
            _scan.ItemsDiscovered += ev_items_discovered;
            _scan.LibraryUpdated += ev_libraryupdated;
            VerifyAndBeginSyncCallbacks();

            var sw = System.Diagnostics.Stopwatch.StartNew();

            var scan_id = _scan.Id;
            _scan.CachedLibrary = CachedLibrary.Clone();
            // The work item runs directly rather than through the queue. Its reference, and those
            // of any item it queues, must all be released before the scan publishes its library
            // and this callback runs.
            new ScanSinglePlaylistWorkItem(this, _scan, playlistSooid).Run(result =>
                {
                    // _scan is cleared only if it is still the scan started here, since a forced
                    // sync may have replaced it meanwhile.
                    if (_scan?.Id == scan_id)
                    {
                        _scan = null;
                        _state.BackgroundWork.TidalLibrarySync.Update(false);
                    }
                    if (result.IsSuccess)
                    {
                        Base.Log.WriteTrace("[tidal/storage] sync playlist {0} successful for scan {1}: {2}ms", playlistSooid, scan_id, sw.ElapsedMilliseconds);

                        Zalsabex.Tidal.Playlist tidalplaylist;

                        if (_cache.TryGetTidalPlaylist(playlistSooid, out tidalplaylist))
                        {
                            var libraryitem = new LibraryItem(playlistSooid, modified: tidalplaylist.LastUpdated);
                            cb_result(_PlaylistToMediaFile(libraryitem, tidalplaylist));
                        }
                        else
                        {
                            cb_result(Status.NotFound);
                        }
                    }
                    else
                    {
                        Base.Log.WriteTrace("[tidal/storage] sync playlist {0} unsuccessful for scan {1}: {2}ms, {3}", playlistSooid, scan_id, sw.ElapsedMilliseconds, result);
                        cb_result(result.Status);
                    }
                });
        }

        // Label for this scan's sync mode. "immediate" when background work scheduling is off or
        // we are outside the user's background update time window; "scheduled" otherwise.
        string _SyncMode()
        {
            return !_state.BackgroundWork.BackgroundWorkSchedulingEnabled
                || !_state.BackgroundWork.IsWithinUserBackgroundUpdateTimeWindow
                ? "immediate" : "scheduled";
        }

        /// <summary>
        /// Non-forced requests give way to a running scan; forced ones cancel it and start over. A
        /// fresh CachedLibrary is built by the scan's first work item.
        /// </summary>
        void _Sync(bool force = false, bool isplaylistonly = false)
        {
            Debug.WriteTrace("[tidal/storage] sync force={0}, isplaylistonly={1}", force, isplaylistonly);             

            if (force == false && _scan != null)
            {
                Base.Log.WriteTrace("[tidal/storage] sync requested, but another is in progress. Ignoring request");
                return;
            }

            if (_scan != null)
            {
                Base.Log.WriteTrace("[tidal/storage] canceling in-progress sync");
                // The replacement scan is playlist-only only if both the running scan and this
                // request are, so a pending full pass is not narrowed to playlists.
                isplaylistonly = _scan.IsPlaylistOnly && isplaylistonly;
                _scan.Cancel();
                _scan = null;
            }

            _state.BackgroundWork.TidalLibrarySync.Update(true);
            _scan = new Scan(this, isplaylistonly) { SyncMode = _SyncMode() };
            _scan.ItemsDiscovered += ev_items_discovered;
            _scan.LibraryUpdated += ev_libraryupdated;
            VerifyAndBeginSyncCallbacks();

            var sw = System.Diagnostics.Stopwatch.StartNew();

            // On success, the sync version is recorded so NeedsFullSync stops forcing on later
            // launches, and ModificationTime goes back to bucket-based times.
            _scan.Run(result =>
                {
                    // _scan is cleared first, so a later request can start a new scan whatever the
                    // outcome.
                    _scan = null;
                    _state.BackgroundWork.TidalLibrarySync.Update(false);
                    if (result.IsSuccess)
                    {
                        Base.Log.WriteTrace("[tidal/storage] sync completed successfully in {0}ms", sw.ElapsedMilliseconds);
                        _state.BackgroundWork.TidalLibrarySync.UpdateLastSyncTime(DateTime.UtcNow);

                        _reg_sync_version.Write(CurrentSyncVersion);
                        _fullsync_modtime = null;
                    }
                    else
                    {
                        Base.Log.WriteTrace("[tidal/storage] sync completed unsuccessfully in {0}ms: {1}", sw.ElapsedMilliseconds, result);
                    }
                });
        }

        /// <summary>
        /// Flattens a library into items keyed by sooid: album tracks first, then favorite tracks,
        /// then playlists. A track that is both a favorite and on a favorite album ends up with the
        /// favorite's dates, because later writes win.
        /// </summary>
        Dictionary<System.Sooid, LibraryItem> _ComputeLibraryItems(TidalCachedLibrary library)
        {
            var items = new Dictionary<System.Sooid, LibraryItem>();
            foreach (var album in library.FavoriteAlbums.Values)
            {
                foreach (var track in album.TrackIds)
                {
                    items[track] = new LibraryItem(track, album.Created, album.Modified);
                }
            }
            foreach (var track in library.FavoriteTracks.Values)
            {
                items[track.TrackId] = new LibraryItem(track.TrackId, track.Created, track.Modified);
            }
            foreach (var playlist in library.Playlists.Values)
            {
                items[playlist.PlaylistId] = new LibraryItem(playlist.PlaylistId, modified: playlist.Modified);
            }
            return items;
        }

        /// <summary>
        /// Reconciles a finished scan's library with the known files under the lock. It may refuse
        /// the result as a collapse. Otherwise it stores the library as the cache and fires
        /// removals for missing items and additions for new ones, recording both on the scan
        /// summary. Modified items were handled during the scan by ev_items_discovered.
        /// </summary>
        void ev_libraryupdated(Scan scan, TidalCachedLibrary library)
        {
            Eldelin.Debug.WriteInfo("[tidal/storage] Scan reported Library updated LastScanned=" + library.LastScanned.ToString());
            lock (_lock)
            {
                if (_isdisposed)
                {
                    Eldelin.Debug.WriteInfo("     not reporting changes because dispose");
                    scan.MarkSyncAborted();
                    return;
                }

                if (!scan.IsPlaylistOnly)
                {
                    Eldelin.Debug.WriteInfo("[tidal/storage] Library for userid {0} has:", Proxy.UserId);
                    Eldelin.Debug.WriteInfo("[tidal/storage]     {0} tracks", library.FavoriteTracks.Count);
                    Eldelin.Debug.WriteInfo("[tidal/storage]     {0} albums", library.FavoriteAlbums.Count);
                }
                Eldelin.Debug.WriteInfo("[tidal/storage]     {0} favorite + created playlists", library.Playlists.Count);

                var incoming_items = _ComputeLibraryItems(library);

                // A full scan that collapses hard against the locally-known library is treated
                // as a server/parsing failure rather than authoritative — never nuke the cache
                // over it. Playlist-only scans are excluded so legitimate playlist deletions
                // still apply.
                if (scan.ForceFullScan && !scan.IsPlaylistOnly && _existing_files != null &&
                    Streaming.StreamingCollapseGuard.IsSuspectedCollapse("tidal", _existing_files.Count, incoming_items.Count, has_authoritative_gate: false))
                {
                    Debug.WriteWarning("[tidal/storage] ABORTING full resync: incoming={0} collapsed from existing files={1}; suspected truncated remote data, keeping current library",
                        incoming_items.Count, _existing_files.Count);
                    // MarkAborted finalizes this scan as "aborted", so its callers see an abort
                    // rather than a success and don't treat the library as synced.
                    scan.MarkAborted();
                    // Returning before PutLibrary leaves both the disk cache and _cachedlibrary
                    // holding the previous library.
                    return;
                }

                // The library is saved even when no change detection is active, so the next
                // session starts from the newest data.
                Cache.PutLibrary(Proxy.UserId, library);
                _cachedlibrary = library;

                if (_existing_files == null)
                {
                    Eldelin.Debug.WriteInfo("     not syncing changes because change detection inactive");
                    scan.MarkSyncAborted();
                    return;
                }

                // Every reconciliation arm below mirrors what it does to the library on Summary.
                var libsummary = scan.Summary;

                // 6/5/2025 / 4/12/2026: if we do not sync recently favorited items, they will be deleted because we perform a full sync
                // Be careful with this, there are a couple gotchas which have always been true but not acted upon.
                var optimistic_cutoff = DateTime.UtcNow - FullRefreshInterval;
                // Deletion candidates are known files missing from the new library, minus
                // unconfirmed optimistic adds younger than one refresh interval. Example: if
                // FullRefreshInterval is 72 hours, a track added 2 hours ago that the service has
                // not listed yet survives; four days later it is deleted.
                var delete_keys = _existing_files.Keys.Except(incoming_items.Keys).ToList();
                var items_to_delete = delete_keys.Where(sooid => !_existing_files[sooid].IsRecentOptimisticAdd(optimistic_cutoff)).ToList();
                if (delete_keys.Count != items_to_delete.Count)
                {
                    Debug.WriteInfo("[tidal/storage] Protecting {0} recent unconfirmed optimistic add(s) from sync delete",
                        delete_keys.Count - items_to_delete.Count);
                }

                if (items_to_delete.Count > 0)
                {
                    // The warning needs at least 20 known files and more than half of them
                    // deleted. Example: 40 files with 21 deletes warns, 40 with 20 does not, and
                    // 19 files never warn.
                    if (_existing_files.Count >= 20 && items_to_delete.Count > _existing_files.Count / 2)
                    {
                        // a sync that wants to drop most of the library is either a real wipe
                        // (e.g. an unfavorite-everything) or bad remote data. Flag it loudly.
                        Debug.WriteWarning("[tidal/storage] LARGE sync delete: {0} of {1} (incoming={2})",
                            items_to_delete.Count, _existing_files.Count, incoming_items.Count);
                    }
                    Debug.WriteInfo("[tidal/storage] Syncing {0} deletes", items_to_delete.Count);
                    // Removals are fired in batches of 50 before the items leave _existing_files.
                    foreach (var items_to_delete_range in items_to_delete.Partition(50))
                    {
                        _client.FireMediaFilesRemoved(items_to_delete_range);
                    }

                    foreach (var item in items_to_delete)
                    {
                        _existing_files.Remove(item);
                        libsummary.RecordRemovedItem();
                    }
                }
                // Additions enter _existing_files before the client is notified. NotifyAdds builds
                // each media file from the cache and skips items whose cached data is missing.
                var items_to_add = incoming_items.Values.Where(x => !_existing_files.ContainsKey(x.ItemId)).ToList();
                if (items_to_add.Count > 0)
                {
                    Debug.WriteInfo("[tidal/storage] Syncing {0} adds", items_to_add.Count);
                    for (int i = 0; i < items_to_add.Count; i++)
                    {
                        _existing_files[items_to_add[i].ItemId] = items_to_add[i];
                        libsummary.RecordAddedItem();
                    }
                    foreach (var items_to_add_range in items_to_add.Partition(50))
                    {
                        NotifyAdds(items_to_add_range.ToList());
                    }
                }
            }
        }

        /// <summary>
        /// Builds media files for a batch and passes them to the client. An empty batch sends
        /// nothing.
        /// </summary>
        void NotifyAdds(IList<LibraryItem> litems)
        {
            if (litems.Count > 0)
            {
                var files = GetMediaFiles(litems);
                NotifyMediaFilesAdded(files);
            }
        }

        void NotifyMediaFilesAdded(IList<LibraryItem> litems, string tag = null)
        {
            if (litems.Count > 0)
            {
                var files = GetMediaFiles(litems);
                NotifyMediaFilesAdded(files);
            }
        }

        /// <summary>
        /// Adds optimistic or newly created items to the known files and notifies the client.
        /// Anything already known is skipped, so a confirmed entry is not replaced by an
        /// unconfirmed one.
        /// </summary>
        void FakeDiscovery(IList<LibraryItem> litems)
        {
            lock (_lock)
            {
                if (_isdisposed)
                {
                    return;
                }

                if (_existing_files == null)
                {
                    return;
                }

                var items = litems.Where(x => !_existing_files.ContainsKey(x.ItemId)).ToList();
                if (items.Count == 0)
                {
                    return;
                }

                Debug.WriteInfo("[tidal/storage] FakeDiscovery: {0} new items discovered", items.Count);
                foreach (var item in items)
                {
                    _existing_files[item.ItemId] = item;
                }

                foreach (var item_range in items.Partition(50))
                {
                    NotifyAdds(item_range.ToList());
                }
            }
        }

        // Remove optimistic items for an addkey whose remote add was rejected without waiting for
        // a full sync. Returns how many items were actually removed (0 if the marker was already gone).
        int FakeUndiscovery(System.Sooid addkey)
        {
            lock (_lock)
            {
                if (_isdisposed)
                {
                    return 0;
                }

                if (_existing_files == null)
                {
                    return 0;
                }

                // Matching by add key selects only items that are still unconfirmed. An item a
                // scan has since confirmed has a real ModificationTime and is left alone.
                var keys = _existing_files.Values
                    .Where(x => x.IsOptimisticAddFor(addkey))
                    .Select(x => x.ItemId)
                    .ToList();
                if (keys.Count == 0)
                {
                    return 0;
                }

                Debug.WriteInfo("[tidal/storage] FakeUndiscovery: retracting {0} rejected item(s) for {1}", keys.Count, addkey);
                // Removals are fired only while a client is attached, but the entries leave the
                // snapshot either way.
                if (_client != null)
                {
                    foreach (var key_range in keys.Partition(50))
                    {
                        _client.FireMediaFilesRemoved(key_range);
                    }
                }
                foreach (var key in keys)
                {
                    _existing_files.Remove(key);
                }
                return keys.Count;
            }
        }

        // Registers an in-flight optimistic add for each key; counted so that overlapping
        // discoveries of the same key are tracked until the last one ends.
        void BeginOptimisticAdd(IEnumerable<System.Sooid> addkeys)
        {
            lock (_lock)
            {
                foreach (var key in addkeys)
                {
                    PendingOptimisticAdd pending;
                    if (!_pending_optimistic_adds.TryGetValue(key, out pending))
                    {
                        _pending_optimistic_adds[key] = pending = new PendingOptimisticAdd();
                    }
                    // Example: adding the same track twice before the first fetch ends gives a
                    // count of 2. The entry goes away only when the second EndOptimisticAdd brings
                    // it to 0.
                    pending.Discoveries += 1;
                }
            }
        }

        /// <summary>
        /// Keys to retract are collected under the lock, and FakeUndiscovery runs after the lock is
        /// released; it takes the lock itself.
        /// </summary>
        void EndOptimisticAdd(IEnumerable<System.Sooid> addkeys)
        {
            List<System.Sooid> to_retract = null;
            lock (_lock)
            {
                foreach (var key in addkeys)
                {
                    PendingOptimisticAdd pending;
                    if (_pending_optimistic_adds.TryGetValue(key, out pending))
                    {
                        if (--pending.Discoveries <= 0)
                        {
                            _pending_optimistic_adds.Remove(key);
                            if (pending.Rejected)
                            {
                                (to_retract = to_retract ?? new List<System.Sooid>()).Add(key);
                            }
                        }
                    }
                }
            }
            if (to_retract != null)
            {
                foreach (var key in to_retract)
                {
                    FakeUndiscovery(key);
                }
            }
        }

        /// <summary>
        /// True only while a discovery for the key is still running and the service has refused the
        /// add.
        /// </summary>
        bool IsRejectedOptimisticAdd(System.Sooid addkey)
        {
            lock (_lock)
            {
                PendingOptimisticAdd pending;
                return _pending_optimistic_adds.TryGetValue(addkey, out pending) && pending.Rejected;
            }
        }

        // Mark an in-flight (or about-to-be-started) optimistic add as rejected. If FakeDiscovery
        // already ran and left marker items in the library, retract them too.
        void RetractOptimisticAdd(System.Sooid addkey)
        {
            lock (_lock)
            {
                PendingOptimisticAdd pending;
                if (_pending_optimistic_adds.TryGetValue(addkey, out pending))
                {
                    // While a discovery is running, retraction waits for EndOptimisticAdd, so
                    // items that discovery is about to inject are removed too.
                    pending.Rejected = true;
                    return;
                }
            }
            // With no discovery running, any items already injected for the key are removed at
            // once.
            FakeUndiscovery(addkey);
        }

        /// <summary>
        /// Merges a batch reported during a scan. Unknown items are added and announced. Known
        /// items whose creation or modification ticks differ replace the stored entry and are
        /// announced as modified. Identical items produce nothing.
        /// </summary>
        void ev_items_discovered(Scan scan, IList<LibraryItem> items)
        {
            lock (_lock)
            {
                if (_isdisposed)
                {
                    return;
                }

                if (_existing_files == null)
                {
                    return;
                }

                var newitems = new List<LibraryItem>();
                var updateditems = new List<LibraryItem>();

                /* if the last modification time on the tidal_record is after the last modification cached on our mediafile then we need to notify of
                 * modification with the updated metadata.  Yields a MediaFileModified so we
                 * can attempt to locate the media files in the database and update the metadata.
                 * Could use improvement later if MODIFIED does not update the entire metadata
                 * record, in which this becomes pointless.
                 */
                foreach (var item in items)
                {
                    LibraryItem existing;
                    if (_existing_files.TryGetValue(item.ItemId, out existing))
                    {
                        // An unconfirmed item (ModificationTime 0) seen by a scan differs here. It
                        // is replaced by the confirmed item and reported as modified, which ends
                        // its optimistic status.
                        if (existing.CreationTime != item.CreationTime ||
                            existing.ModificationTime != item.ModificationTime)
                        {
                            _existing_files[item.ItemId] = item;
                            updateditems.Add(item);
                        }
                    }
                    else
                    {
                        _existing_files[item.ItemId] = item;
                        newitems.Add(item);
                        // Remote sync-discovered add (not optimistic) — recorded only, inside
                        // the scan lock.
                        scan.Summary.RecordAddedItem();
                    }
                }

                if (updateditems.Count != 0)
                {
                    Debug.WriteTrace("[tidal/storage] Scan {0} reported {1} items modified", scan.Id, updateditems.Count);
                    foreach (var updated_range in updateditems.Partition(50))
                    {
                        NotifyMediaFilesModified(updated_range.ToList());
                    }
                }

                if (newitems.Count != 0)
                {
                    Debug.WriteTrace("[tidal/storage] Scan {0} reported {1} new items discovered", scan.Id, newitems.Count);
                    foreach (var new_range in newitems.Partition(50))
                    {
                        NotifyAdds(new_range.ToList());
                    }
                }
            }
        }

        // wire up a forced resync if the sync_version changed. This will be used to force a resync
        // if the parser changes, or if any other significant change happens that would require a
        // redownload of the library.
        // NEVER EVER change the sync version. It will cause regression-resistant bugs for people
        // who updated before the change. If you really need to force a re-sync for an impactful
        // bug fix, increment the # in a bit on Zalsabex.
        bool NeedsFullSync()
        {
            // Returns true at most once per backend instance. When the stored version is missing
            // or differs from CurrentSyncVersion, it pins ModificationTime to the current time and
            // records that the forced sync was taken.
            if (_didfullsync)
                return false;
            if (!_reg_sync_version.Exists || _reg_sync_version.Int != CurrentSyncVersion)
            {
                Debug.WriteTrace("[tidal/storage] forcing full sync because of version# {0} => {1}", _reg_sync_version.Int, CurrentSyncVersion);
                _fullsync_modtime = DateTime.UtcNow;
                return _didfullsync = true;
            }
            return false;
        }

        /// <summary>
        /// The answer comes from the gate alone. The scheduling flag only controls the extra
        /// logging.
        /// </summary>
        bool _ReadyForFullRefresh()
        {
            var ready = _fullrefresh.IsDue();
            if(ready && _state.BackgroundWork.BackgroundWorkSchedulingEnabled)
            {
                Base.Log.WriteInfo("[bg scheduler] type {0} ready for full refresh...", Type);
                Base.Log.WriteInfo("[bg scheduler]    now={0} last_time={1} FullRefreshInterval={2} is within time window={3} time past due={4}", DateTime.UtcNow, _fullrefresh.LastScanned, FullRefreshInterval, _state.BackgroundWork.IsWithinUserBackgroundUpdateTimeWindow, _fullrefresh.TimePastDue);
            }
            return ready;
        }

        // Detects a playlist whose content changed (track count, duration or cover art differ
        // from the cached copy) although its lastUpdated did not bump. The incremental skip is
        // keyed on lastUpdated alone, so when Tidal misses that bump the local content is frozen
        // with no periodic correction. This logs the offending playlist so the shape can be
        // observed in logs.
        void LogIfRotatedWithoutTimestampBump(System.Sooid playlistid, Zalsabex.Tidal.Playlist incoming)
        {
            Zalsabex.Tidal.Playlist cached;
            if (!Cache.TryGetTidalPlaylist(playlistid, out cached))
                return;
            // A difference in track count, duration or image counts as a change. The cached header
            // compared here is the one stored before this pass, because the skip paths do not
            // overwrite it.
            if (cached.NumberOfTracks == incoming.NumberOfTracks
                && cached.Duration == incoming.Duration
                && cached.SquareImage == incoming.SquareImage)
                return;
            Eldelin.Debug.WriteWarning(
                "[tidal/storage] playlist {0} \"{1}\" content changed but lastUpdated did not ({2}): tracks {3}=>{4} duration {5}=>{6} image changed={7}",
                playlistid, incoming.Title, incoming.LastUpdated,
                cached.NumberOfTracks, incoming.NumberOfTracks,
                cached.Duration, incoming.Duration,
                cached.SquareImage != incoming.SquareImage);
        }

        /// <summary>
        /// Items whose metadata or playlist header is missing from the cache are dropped, so the
        /// list can be shorter than the input.
        /// </summary>
        List<Zalsabex.Storage.MediaFile> GetMediaFiles(IList<LibraryItem> items)
        {
            lock (_lock)
            {
                return items.Select(x => _Locked_GetMediaFile(x)).Where(x => x != null).ToList();
            }
        }

        /// <summary>
        /// Each enqueue tries to start work at once, so callers need no separate start call.
        /// </summary>
        void Enqueue(WorkItem work)
        {
            if (work.IsLowPriority)
                _loworkq.Enqueue(work);
            else
                _workq.Enqueue(work);
            _Spin();
        }

        /// <summary>
        /// Starts queued items until a cap is hit or both queues are empty. Each started item calls
        /// _Spin again when it completes, which fills the freed slot. Normal items are taken first.
        /// Example: with a cap of 8, the loop stops once 9 normal requests are pending, because the
        /// test is strictly greater-than.
        /// </summary>
        void _Spin()
        {
            if (_isdisposed)
                return;
            for (; ; )
            {
                if (_pendingopcount > MaxPendingOpCount)
                    break;
                if (_workq.Count > 0)
                {
                    // remove cruft from work queue
                    var item = _workq.Dequeue();
                    var scanitem = item as ScanWorkItem;
                    if (scanitem != null)
                    {
                        // Scan work items left behind by a canceled or replaced scan are dropped; a
                        // canceled one runs only to report Canceled. Their constructor IncRef is
                        // moot because the scan is already finished.
                        if (scanitem.Scan != _scan)
                        {
                            if (scanitem.Scan.IsCanceled)
                                item.Run(result => { });
                            continue;
                        }
                    }
                    item.Run(result =>
                    {
                        _Spin();
                    });
                }
                else if (_loworkq.Count > 0)
                {
                    if (_lopendingopcount > MaxLowPendingOpCount)
                        break;

                    // remove cruft from work queue
                    var item = _loworkq.Dequeue();
                    var scanitem = item as ScanWorkItem;
                    if (scanitem != null)
                    {
                        // Low-priority scan items from an old scan are dropped without running.
                        // The favorite adds and removes placed here are not scan items, so this
                        // check skips them.
                        if (scanitem.Scan != _scan)
                            continue;
                    }
                    item.Run(result =>
                    {
                        _Spin();
                    });
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Builds a media file from cached data by sooid type: tracks from cached Media, playlists
        /// from the cached header. Any other type yields null.
        /// </summary>
        Zalsabex.Storage.MediaFile _Locked_GetMediaFile(LibraryItem item)
        {
            if (item.ItemId.Type == SooidTypeTidalTrack)
            {
                Media media;
                if (Cache.TryGetMedia(item.ItemId, out media))
                {
                    return _TrackToMediaFile(item, media);
                }
                else
                {
                    Debug.WriteWarning("[tidal/storage] metadata not found in cache for track {0}--should be impossible", item.ItemId);
                    return null;
                }
            }
            else if (item.ItemId.Type == SooidTypeTidalPlaylist)
            {
                Zalsabex.Tidal.Playlist playlist;
                if (_cache.TryGetTidalPlaylist(item.ItemId, out playlist))
                {
                    return _PlaylistToMediaFile(item, playlist);
                }
                else
                {
                    Debug.WriteWarning("[tidal/storage] playlistid {0} not found in cache--should be impossible", item.ItemId);
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Sends only the id and the new creation and modification ticks for each item. Nothing is
        /// sent when no client is attached.
        /// </summary>
        void NotifyMediaFilesModified(IList<LibraryItem> files)
        {
            if (_client != null)
                _client.FireMediaFilesModified(new MediaFileModificationGroup(
                    files.Select(x => new MediaFileModification(x.ItemId, x.CreationTime, x.ModificationTime))));
        }

        void NotifyMediaFilesAdded(IList<Zalsabex.Storage.MediaFile> files)
        {
            if (_client != null)
                _client.FireMediaFilesAdded(new LazyMediaFileGroup(new Zalsabex.Storage.MediaFileGroup(files)));
        }

        /// <summary>
        /// Copies the track metadata into music tags. The creation ticks become the import date as
        /// UTC, so an item created without a date shows DateTime.MinValue.
        /// </summary>
        Zalsabex.Storage.MediaFile _TrackToMediaFile(LibraryItem item, Media media)
        {
            var musictags = new Zalsabex.MusicTags();

            musictags.Length = media.lengthSeconds;
            musictags.Title = media.title;
            musictags.Album = media.albumTitle;
            musictags.AlbumArtist = media.albumArtist;
            musictags.TrackNumber = media.trackNumber;
            musictags.MediaNumber = media.mediaNumber;
            musictags.SampleRate = media.sampleRate;
            musictags.BitsPerSample = media.bitsPerSample;
            musictags.Channels = media.channels;
            musictags.MQASampleRate = media.mqaOriginalSampleRate;
            musictags.Format = media.format?.ToLowerInvariant();
            musictags.TidalTrackId = new Sooid(media.trackId);
            musictags.TidalAlbumId = new Sooid(media.albumId);
            musictags.TidalImportDate = new DateTime(item.CreationTime, DateTimeKind.Utc); //CreationTime timestamp is the import date

            if (media.streamingRights != null)
            {
                // Streaming rights are encoded as a compact message in TrackRights. Missing start
                // or end dates stay null, and present ones go through DateTime.Parse.
                musictags.TrackRights = global::Messaging.PELRAVIAMessageHelper.EncodeCompactTextMessage(
                    new Eldelin.Msg.Metadata.TidalTrackCopyright
                    {
                        AllowStreaming = media.streamingRights.allowStreaming,
                        StreamingStartDate = Eldelin.Msg.Common.DateTime.FromUtcDateTime(media.streamingRights.streamingStartDate == null ? null
                            : (DateTime?)DateTime.Parse(media.streamingRights.streamingStartDate)),
                        StreamingEndDate = Eldelin.Msg.Common.DateTime.FromUtcDateTime(media.streamingRights.streamingEndDate == null ? null
                            : (DateTime?)DateTime.Parse(media.streamingRights.streamingEndDate)),
                    });
            }

            return new Zalsabex.Storage.MediaFile(item.ItemId, null, null, null, item.CreationTime, item.ModificationTime,
                                       null, -1, Zalsabex.Storage.MediaFileType.Audio_Tidal, musictags.ToCleanTags());
        }

        /// <summary>
        /// Creates the playlist remotely, then registers it locally without waiting for a sync. It
        /// stores the header in the cache, adds an entry with its ETag to the cached library, adds
        /// the item to the known files and returns a media file to the caller.
        /// </summary>
        internal void CreateNewPlaylistMediaFile(Zalsabex.Broker.Api.PlaylistParameters parameters, Base.ResultCallback<Zalsabex.Storage.MediaFile> cb_result)
        {
            _proxy.AddPlaylist(_module.UserId, parameters.Name, parameters.Description, (result) =>
            {
                if (result.IsSuccess)
                {
                    var playlist = result.Value;
                    // The ETag is read from the response JSON and seeds later edit requests for
                    // this playlist.
                    var etag = result.Value.OriginalJson.GetOptString("ETag");
                    var playlistid = TidalUtils.ToTidalPlaylistSooid(playlist.PlaylistId);
                    Base.Log.WriteTrace("[tidal/storage] Successfully posted new playlist {0} / {1}", parameters.Name, playlistid);
                    var libraryitem = new LibraryItem(playlistid, modified: playlist.LastUpdated);
                    var cachedplaylist = new TidalCachedPlaylist
                    {
                        PlaylistId = libraryitem.ItemId,
                        ETag = etag
                    };
                    Cache.PutTidalPlaylist(playlistid, playlist);
                    CachedLibrary.Playlists[playlistid] = cachedplaylist;
                    FakeDiscovery(new LibraryItem[] { libraryitem });
                    var file = _PlaylistToMediaFile(libraryitem, playlist);
                    cb_result(file);
                }
                else
                {
                    Base.Log.WriteWarning("[tidal/storage] Failed to post new playlist " + parameters.Name + " to TIDAL");
                    cb_result(new Result<Zalsabex.Storage.MediaFile>(result));
                }
            });
        }

        /// <summary>
        /// Takes the track list from whichever of the running scan's library and the cached library
        /// has the newer Modified, counting a missing time as DateTime.MinValue. Example: a scan
        /// copy modified at 10:05 and a cached copy at 09:00 means the scan's tracks are used.
        /// </summary>
        Zalsabex.Storage.MediaFile _PlaylistToMediaFile(LibraryItem item, Zalsabex.Tidal.Playlist playlist)
        {
            TidalCachedPlaylist libraryplaylist = null;
            TidalCachedPlaylist cachedplaylist = null;
            _scan?.CachedLibrary?.Playlists?.TryGetValue(item.ItemId, out libraryplaylist);
            _cachedlibrary?.Playlists?.TryGetValue(item.ItemId, out cachedplaylist);
            if (libraryplaylist == null && cachedplaylist == null)
            {
                Debug.WriteWarning("[tidal/storage] playlistid {0} not found in cache--should be impossible", item.ItemId);
                return null;
            }
            var cachedplaylists = new System.Collections.Generic.List<TidalCachedPlaylist> { libraryplaylist, cachedplaylist }
                .Where(x => x != null);
            var cachedplaylist_max = cachedplaylists.MaxBy(x => x.Modified ?? DateTime.MinValue);
            Base.Log.WriteTrace("[tidal/storage] playlist {0} (id={1}) has c0=({2}), c1=({3})",
                playlist.Title, playlist.PlaylistId, libraryplaylist?.Modified, cachedplaylist?.Modified);

            var tags = new Base.MultiDictionary<string, string>();
            // Tags carry the raw playlist JSON, the track sooids one per line, and lastUpdated in
            // round-trip UTC form when present.
            tags.Replace("playlist", Base.JSON.JsonEncode(playlist.OriginalJson, false));
            tags.Replace("playlisttracks", string.Join("\n", cachedplaylist_max.TrackIds.Select(x => x.Encode())));
            if (playlist.LastUpdated.HasValue)
            {
                tags.Replace("playlistmtime", playlist.LastUpdated.Value.ToUniversalTime().ToString("o"));
            }
            return new Zalsabex.Storage.MediaFile(item.ItemId, null, null, null, item.CreationTime, item.ModificationTime,
                null, -1, Zalsabex.Storage.MediaFileType.Playlist_Tidal, tags);
        }

        /// <summary>
        /// Returns null for sooids not in the known files. Callers hold the lock and rely on
        /// _existing_files being set.
        /// </summary>
        Zalsabex.Storage.MediaFile _Locked_GetMediaFile(System.Sooid itemid)
        {
            LibraryItem item;
            if (_existing_files.TryGetValue(itemid, out item))
            {
                return _Locked_GetMediaFile(item);
            }
            return null;
        }

        /// <summary>
        /// Unknown keys are skipped. The callback runs after the lock is released.
        /// </summary>
        public void GetMediaFiles(IEnumerable<System.Sooid> filekeys, Callback<IList<Zalsabex.Storage.MediaFile>> cb_files)
        {
            var files = new List<Zalsabex.Storage.MediaFile>();
            lock (_lock)
            {
                foreach (var filekey in filekeys)
                {
                    var file = _Locked_GetMediaFile(filekey);
                    if (file != null)
                    {
                        files.Add(file);
                    }
                }
            }
            cb_files(files);
        }

        void GetMediaFile(System.Sooid filekey, Callback<Zalsabex.Storage.MediaFile> cb_file)
        {
            Zalsabex.Storage.MediaFile file;
            lock (_lock)
            {
                file = _Locked_GetMediaFile(filekey);
            }
            cb_file(file);
        }

        /// <summary>
        /// Each album or track sooid gets a low-priority remote add plus a normal-priority fake
        /// discovery, so it appears before the add completes. Other sooid types are ignored. Tracks
        /// are discovered in batches of 50, and each album gets its own item.
        /// </summary>
        public void AddToLibrary(IList<System.Sooid> sooids)
        {
            Debug.WriteInfo("[tidal] adding {0} items to library", sooids.Count);
            foreach (var item in sooids)
            {
                switch (item.Type)
                {
                    case SooidTypeTidalAlbum:
                        Enqueue(new AddAlbumWorkItem(this, item) { IsLowPriority = true });
                        break;
                    case SooidTypeTidalTrack:
                        Enqueue(new AddTrackWorkItem(this, item) { IsLowPriority = true });
                        break;
                }
            }
            foreach (var albumid in sooids.Where(x => x.Type == SooidTypeTidalAlbum))
            {
                Enqueue(new FakeDiscoverAlbumWorkItem(this, albumid));
            }
            foreach (var trackids in sooids.Where(x => x.Type == SooidTypeTidalTrack).ToList().Partition(50))
            {
                Enqueue(new FakeDiscoverTracksWorkItem(this, trackids));
            }
        }

        // Called when a remote add of an optimistic favorite (album or single track) fails.
        // If the failure is quota-related, retract any optimistic items and notify the module;
        // otherwise just log. This fires after the optimistic items may already have been shown,
        // so we can only revoke optimistic data.
        void OnFavoriteAddRejected(Zalsabex.Broker.Api.TidalFavoriteItemType itemtype, System.Sooid id, Base.Status status)
        {
            // Only the favorites-limit status retracts and notifies. Other failures leave the
            // optimistic items in place until a sync drops them after the protection window.
            if (status == TidalStatus.FavoritesLimitReached)
            {
                Debug.WriteWarning("[tidal/storage] favorites limit reached, can't add {0} {1}", itemtype, id);
                RetractOptimisticAdd(id);
                _module.NotifyFavoritesLimitReached(itemtype);
            }
            else
            {
                Debug.WriteWarning("[tidal/storage] failed to add {0} {1}", itemtype, id);
            }
        }

        /// <summary>
        /// The library has no files on disk, so these path lookups answer null.
        /// </summary>
        public void GetDisplayPathOrUrl(System.Sooid filekey, Callback<string> cb_path)
        {
            cb_path(null);
        }

        public string GetDisplayPathOrUrlSync(System.Sooid filekey)
        {
            return null;
        }

        public void GetLocalPath(System.Sooid filekey, Callback<string> cb_path)
        {
            cb_path(null);
        }

        public string GetLocalPathSync(System.Sooid filekey)
        {
            return null;
        }

        // Build the preview payload the storage-delete flow shows the user before removing Tidal
        // items: one record for the track favorite and one per album favorite that Delete would
        // remove for this track.
        public Zalsabex.Storage.DeletePreviewStatus PreviewDelete(System.Sooid filekey, out IDictionary<string, string> out_data)
        {
            lock (_lock)
            {
                var sb = new System.Text.StringBuilder();
                if (_Locked_IsFavoriteTrack(filekey))
                {
                    sb.Append("track\n");
                }
                var albums = _Locked_GetAlbumsToUnfavoriteForTrack(filekey);
                if (albums.Count > 0)
                {
                    // one record per album with title, artist and sooid
                    Cache.TryGetMedia(filekey, out var media);
                    var albumtitle = media?.albumTitle ?? "Unknown Album";
                    var albumartist = media?.albumArtist ?? "Unknown Artist";
                    foreach (var albumid in albums)
                    {
                        // Each album record is the word album, title, artist and sooid, separated
                        // by NUL characters and ended by a newline. Title and artist come from the
                        // given track's cached metadata, with placeholders when none is cached.
                        sb.Append("album" + "\0" + albumtitle + "\0" + albumartist + "\0" + albumid + "\n");
                    }
                }
                // An empty payload means nothing would be unfavorited. That is reported as
                // NotSupported with null data.
                if (sb.Length > 0)
                {
                    out_data = new Dictionary<string, string>();
                    out_data["tidalremovefavorites"] = sb.ToString();
                    return DeletePreviewStatus.Ok;
                }
                out_data = null;
                return DeletePreviewStatus.NotSupported;
            }
        }

        /// <summary>
        /// Only playlists in the cached library with a cached header are handled. User-owned ones
        /// are deleted and others are only unfavorited. Unknown ids do nothing.
        /// </summary>
        public void DeletePlaylist(System.Sooid playlistid)
        {
            lock (_lock)
            {
                Zalsabex.Tidal.Playlist tidalplaylist;
                if (_cachedlibrary.Playlists.ContainsKey(playlistid) && _cache.TryGetTidalPlaylist(playlistid, out tidalplaylist))
                {
                    if (tidalplaylist.IsUserPlaylist)
                    {
                        Enqueue(new DeletePlaylistWorkItem(this, playlistid));
                    }
                    else
                    {
                        Enqueue(new RemoveFavoritePlaylistWorkItem(this, playlistid));
                    }
                }
            }
        }

        /// <summary>
        /// Ignored for playlists not in the cached library.
        /// </summary>
        public void UpdatePlaylist(System.Sooid playlistid, string title, string description)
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
        /// The ETag is read when the edit is queued, and on success the returned ETag replaces it.
        /// For a playlist not in the cached library nothing is queued and cb_result is not called.
        /// </summary>
        public void InsertItemsToPlaylist(System.Sooid filekey, int insertionpoint, IList<System.Sooid> filekeystoinsert, bool should_sync, ResultCallback cb_result)
        {
            lock (_lock)
            {
                TidalCachedPlaylist cachedplaylist;
                if (_cachedlibrary.Playlists.TryGetValue(filekey, out cachedplaylist))
                {
                    Enqueue(new InsertItemsToPlaylistWorkItem(this, filekey, insertionpoint, filekeystoinsert, cachedplaylist.ETag, should_sync, (result) =>
                    {
                        if (result.IsSuccess && _cachedlibrary.Playlists.TryGetValue(filekey, out cachedplaylist))
                        {
                            cachedplaylist.ETag = result.Value;
                        }
                        cb_result(result);
                    }
                    ));
                }
            }
        }

        /// <summary>
        /// Same ETag handling and unknown-playlist behavior as InsertItemsToPlaylist.
        /// </summary>
        public void RemoveItemsFromPlaylist(System.Sooid filekey, IList<int> indicestoremove, bool should_sync, ResultCallback cb_result)
        {
            lock (_lock)
            {
                TidalCachedPlaylist cachedplaylist;
                if (_cachedlibrary.Playlists.TryGetValue(filekey, out cachedplaylist))
                {
                    Enqueue(new RemoveItemsFromPlaylistWorkItem(this, filekey, indicestoremove, cachedplaylist.ETag, should_sync, (result) =>
                        {
                            if (result.IsSuccess && _cachedlibrary.Playlists.TryGetValue(filekey, out cachedplaylist))
                            {
                                cachedplaylist.ETag = result.Value;
                            }
                            cb_result(result);
                        }
                        ));
                }
            }
        }

        /// <summary>
        /// Same ETag handling and unknown-playlist behavior as InsertItemsToPlaylist.
        /// </summary>
        public void MoveItemsInPlaylist(System.Sooid filekey, int insertidx, int removeidx, bool should_sync, ResultCallback cb_result)
        {
            lock (_lock)
            {
                TidalCachedPlaylist cachedplaylist;
                if (_cachedlibrary.Playlists.TryGetValue(filekey, out cachedplaylist))
                {
                    Enqueue(new MoveItemsInPlaylistWorkItem(this, filekey, insertidx, removeidx, cachedplaylist.ETag, should_sync, (result) =>
                        {
                            if (result.IsSuccess && _cachedlibrary.Playlists.TryGetValue(filekey, out cachedplaylist))
                            {
                                cachedplaylist.ETag = result.Value;
                            }
                            cb_result(result);
                        }
                        ));
                }
            }
        }

        /// <summary>
        /// Reads without the lock and returns the object the cached library holds, so changes to it
        /// show up in the cache.
        /// </summary>
        public TidalCachedPlaylist GetCachedLibraryPlaylist(System.Sooid filekey)
        {
            TidalCachedPlaylist cachedplaylist;
            if (CachedLibrary.Playlists.TryGetValue(filekey, out cachedplaylist))
            {
                return cachedplaylist;
            }
            return null;
        }

        // 8/1/25: supporting deleting multiple items on the library
        // Previous storage backends are using IEnumerable more intelligently so
        // let's try and do the same here.  This also allows us to unfavorite a track
        // and check what the album is in the same call to decide whether or not to remove
        // both items from this list, or just one.
        public IEnumerable<Zalsabex.Storage.DeleteStatus> Delete(IEnumerable<System.Sooid> filekeys)
        {
            // For each key, unfavorites the track if it is a favorite or came from a track add. It
            // also unfavorites each cached favorite album holding the track, or the album whose
            // add produced it. Requests are deduplicated across the batch. As an iterator, it does
            // nothing until enumerated. Example: deleting two tracks of one favorite album queues
            // a single album removal.
            lock (_lock)
            {
                var visited = new HashSet<System.Sooid>();
                var unresolved = 0;
                foreach (var filekey in filekeys)
                {
                    var result = false;
                    if (_Locked_IsFavoriteTrack(filekey))
                    {
                        result = true;
                        if (visited.Add(filekey))
                        {
                            Enqueue(new RemoveTrackWorkItem(this, filekey) { IsLowPriority = true });
                        }
                    }
                    foreach (var albumkey in _Locked_GetAlbumsToUnfavoriteForTrack(filekey))
                    {
                        result = true;
                        if (visited.Add(albumkey))
                        {
                            Enqueue(new RemoveAlbumWorkItem(this, albumkey) { IsLowPriority = true });
                        }
                    }
                    if (result)
                    {
                        // The item leaves the known files at once without a removal notification.
                        // The sync after the unfavorites finish therefore does not report it
                        // again.
                        _existing_files.Remove(filekey);
                        yield return DeleteStatus.Deleted;
                    }
                    else
                    {
                        unresolved += 1;
                        Debug.WriteDebug("[tidal/storage] no favorite to remove for track {0}", filekey);
                        yield return DeleteStatus.FailedOther;
                    }
                }
                if (unresolved > 0)
                {
                    Debug.WriteWarning("[tidal/storage] {0} track(s) had no favorite to remove", unresolved);
                }
            }
        }

        // Returns the sooid whose optimistic add produced this item, if the item is still an
        // unconfirmed optimistic add.
        System.Sooid? _Locked_GetOptimisticAddKey(System.Sooid trackid)
        {
            if (_existing_files == null)
            {
                return null;
            }

            LibraryItem item;
            if (!_existing_files.TryGetValue(trackid, out item))
            {
                return null;
            }

            if (!item.IsUnconfirmedOptimisticAdd)
            {
                return null;
            }

            return item.OptimisticAddKey;
        }

        /// <summary>
        /// A track counts as a favorite if the cached library lists it, or if it is an unconfirmed
        /// item from a track add. Tracks shown only through an album add do not count.
        /// </summary>
        bool _Locked_IsFavoriteTrack(System.Sooid trackid)
        {
            if (_cachedlibrary.FavoriteTracks.ContainsKey(trackid))
            {
                return true;
            }

            var optimistic_addkey = _Locked_GetOptimisticAddKey(trackid);
            return optimistic_addkey.HasValue && optimistic_addkey.Value.Type == SooidTypeTidalTrack;
        }

        /// <summary>
        /// An unconfirmed item is answered from its add key alone: an album add yields that album,
        /// and a track add yields nothing. Confirmed tracks are matched against every cached
        /// favorite album, so a track on two favorite albums yields both.
        /// </summary>
        IList<System.Sooid> _Locked_GetAlbumsToUnfavoriteForTrack(System.Sooid trackid)
        {
            var optimistic_addkey = _Locked_GetOptimisticAddKey(trackid);
            if (optimistic_addkey.HasValue)
            {
                var addkey = optimistic_addkey.Value;
                if (addkey.Type != SooidTypeTidalAlbum)
                {
                    return new List<System.Sooid>();
                }

                return new List<System.Sooid> { addkey }; 
            }

            var result = new List<System.Sooid>();
            foreach (var album in _cachedlibrary.FavoriteAlbums.Values)
            {
                if (album.TrackIds.Contains(trackid))
                {
                    result.Add(album.AlbumId);
                }
            }
            return result;
        }

        /// <summary>
        /// Idempotent. Cancels the running scan, which reports Canceled to its callbacks, clears
        /// the background sync status and unhooks the bit handlers. After _isdisposed is set,
        /// _Spin, the periodic timer and the library handlers stop acting.
        /// </summary>
        public void Dispose()
        {
            Debug.WriteDebug("[tidal/storage] dispose");
            if (_isdisposed)
            {
                return;
            }
            _isdisposed = true;
            if (_scan != null)
            {
                _scan.Cancel();
            }

            _state.BackgroundWork.TidalLibrarySync.UpdateLastSyncTime(null);
            _state.BackgroundWork.TidalLibrarySync.Update(false);

            bit_max_pending_http_requests_high.Changed -= ev_bit_changed;
            bit_max_pending_http_requests_low.Changed -= ev_bit_changed;
            bit_metadata_refresh_interval_hours.Changed -= ev_bit_changed;
        }
    }
}
