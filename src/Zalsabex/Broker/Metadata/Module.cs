/*
 * Holds the broker's metadata store, its remote service proxies and a fixed set of lookup
 * contexts, and turns raw metadata records into lite objects. Init builds the proxies and contexts
 * once. Each later Init swaps the backing database only when a different instance arrives, and
 * clears every context and the translate cache when it does. Cached lookups read a record, its
 * owning context and its timestamp from the store, reject it if it is older than max_age, then
 * convert it through that owning context. Remote lookups queue work with Post, call the metadata
 * proxy, build lites in the given context (GenericContext when null) and hand the result back
 * through clientcx.Post; the Async variants wrap these in tasks. Init must run before any lookup,
 * because the proxies, the contexts and _metadb are all set there.
 */
using Zalsabex.Concurrency;
using Zalsabex.Http;
using Base;

using MSP=Zalsabex.ServiceProxies.MetadataService2;

using Zalsabex.Broker.Api;
using Zalsabex.Broker.Music;

using Zalsabex.Broker.Remoting;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zalsabex.ServiceProxies.SearchService;
using Zalsabex.ServiceProxies.DiscoverService;
using Zalsabex.ServiceProxies.MetadataTextService;

using Eldelin;

namespace Zalsabex.Broker.Metadata
{
    public partial class Module : SharedObject<Module,MediaThread>, Zalsabex.Broker.Api.Metadata
    {
        /// <summary>
        /// Shared broker state; this class reads its load status, HTTP cache and music library.
        /// </summary>
        internal readonly State _state;
        /// <summary>
        /// Built from _currentdb in Init and disposed when the database changes; null until Init
        /// receives a non-null database.
        /// </summary>
        private MetadataObjectDatabase _metadb;
        /// <summary>
        /// Compared by reference in Init, so passing the same instance again skips the swap
        /// entirely.
        /// </summary>
        Database _currentdb;
        /// <summary>
        /// True from construction until the first Init clears it; it gates the one-time setup.
        /// </summary>
        bool _firstinit;

        /// <summary>
        /// Null until the first Init. Every remote lookup in this class goes through it.
        /// </summary>
        private MSP.Proxy _proxy;
        private SearchServiceProxy _searchproxy;
        private Zalsabex.ServiceProxies.DiscoverService.Proxy _discoverproxy;
        /// <summary>
        /// Built on the first Init from the shared HTTP cache held in _state.
        /// </summary>
        private Zalsabex.Metadata.Proxy _legacymdproxy;
        private Zalsabex.ServiceProxies.MetadataTextService.Proxy _mdtextproxy;

        /// <summary>
        /// Created once in the constructor and only emptied, never replaced, when Init swaps
        /// databases.
        /// </summary>
        private readonly TranslateCache _translatecache;

        /// <summary>
        /// Each context property stays null until the first Init builds it.
        /// </summary>
        public Context GenericContext { get; private set; }
        public Context StreamingContext { get; private set; }
        public Context RecommendationContext { get; private set; }
        public Context TidalContext { get; private set; }
        public Context QobuzContext { get; private set; }
        public Context KKBoxContext { get; private set; }
        public Context ZenvenexContext { get; private set; }
        /// <summary>
        /// Null before the first Init, so the per-context loops and GetContextByKeyName cannot run
        /// earlier.
        /// </summary>
        public Context[] AllContexts { get; private set; }

        /// <summary>
        /// Exposes the current store, which can be null before Init or after Init(null).
        /// </summary>
        internal MetadataObjectDatabase Database { get { return _metadb; } }

        internal State State { get { return _state; } }

        /// <summary>
        /// Only records state and registers the module as loading; proxies and contexts wait for
        /// Init.
        /// </summary>
        internal Module(State state)
        {
            _state = state;
            _firstinit = true;
            // Capacity, entry lifetime and probe window are this rebuild's choice: no file names them.
            _translatecache = new TranslateCache(100000, TimeSpan.FromHours(24), TimeSpan.FromMinutes(5));

            // Registered under "metadata", the same name Init later passes to
            // NotifyIsMediaModuleLoading with false.
            _state.LoadStatus.RegisterMediaModule("metadata");
        }

        /// <summary>
        /// Null until the first Init.
        /// </summary>
        internal MSP.Proxy Proxy
        {
            get { return _proxy; }
        }

        internal Zalsabex.ServiceProxies.MetadataTextService.Proxy MetadataTextProxy
        {
            get { return _mdtextproxy; }
        }

        /// <summary>
        /// A null db is accepted: it clears everything, leaves _metadb null and skips the library
        /// notification.
        /// </summary>
        public void Init(Database db)
        {
            Eldelin.Debug.WriteInfo("[metadata] initializing");

            // Proxies, contexts and the periodic compaction are created only on the first Init;
            // later calls only swap the database.
            if (_firstinit)
            {
                // Cleared before any setup, so a second Init never rebuilds proxies or contexts or
                // adds another timer.
                _firstinit = false;

                // Every 3 minutes (1000 * 60 * 3 = 180000 ms) each context is compacted. Returning
                // false appears to keep the timer running rather than cancel it.
                CallingThread.Current.AddPeriodicTimer(1000 * 60 * 3, () =>
                {
                    // The lambda reads AllContexts when it runs, not when it is created, and the
                    // property is assigned later in this same block.
                    foreach (var cx in AllContexts)
                    {
                        cx.Compact();
                    }

                    return false;
                });

                _proxy = new MSP.Proxy();
                // This proxy is the only one given a constructor argument other than null: the
                // broker's shared HTTP cache.
                _legacymdproxy = new Zalsabex.Metadata.Proxy(_state.HttpCache);
                _searchproxy = new SearchServiceProxy(null, 1);
                _discoverproxy = new Zalsabex.ServiceProxies.DiscoverService.Proxy(null);
                _mdtextproxy = new Zalsabex.ServiceProxies.MetadataTextService.Proxy(null);

                // GenericContext is the default for null contexts, unknown key names and
                // unrecognised collections, so it must exist before any lookup runs.
                GenericContext = new Context(this, "generic", _state.Music.Library, null, MediaSource.None, MediaSource.Local, Locations.MetadataService);
                // Unlike GenericContext, which passes None and Local, this context passes
                // Streaming for both media-source arguments.
                StreamingContext = new Context(
                    this,
                    "streaming",
                    _state.Music.Library,
                    null,
                    MediaSource.Streaming,
                    MediaSource.Streaming,
                    Locations.MetadataService);

                // RecommendationContext falls back to StreamingContext, so StreamingContext has to
                // be built first.
                RecommendationContext = new Context(
                    this, 
                    "recommendation", 
                    _state.Music.Library, 
                    null, 
                    MediaSource.Streaming, 
                    MediaSource.Streaming, 
                    Locations.MetadataService, 
                    parent: StreamingContext);

                // The service contexts below are built after their fallback and carry their own
                // album and track sooid types. Tidal, Qobuz and KKBox fall back to
                // RecommendationContext; Zenvenex falls back to StreamingContext.
                TidalContext = new Context(this,
                    "tidal",
                    _state.Music.Library,
                    null,
                    MediaSource.Tidal,
                    MediaSource.Tidal,
                    Locations.Tidal, 
                    albumsooidtype: 166, 
                    tracksooidtype: 168,
                    parent: RecommendationContext);

                // Same shape as TidalContext, with Qobuz sources and location and its own pair of
                // sooid types.
                QobuzContext = new Context(this,
                    "qobuz",
                    _state.Music.Library,
                    null,
                    MediaSource.Qobuz,
                    MediaSource.Qobuz,
                    Locations.Qobuz, 
                    albumsooidtype: 200, 
                    tracksooidtype: 202,
                    parent: RecommendationContext);
                
                // Same shape again for KKBox, also falling back to RecommendationContext.
                KKBoxContext = new Context(this,
                    "kkbox",
                    _state.Music.Library,
                    null,
                    MediaSource.KKBox,
                    MediaSource.KKBox,
                    Locations.KKBox,
                    albumsooidtype: 205,
                    tracksooidtype: 207,
                    parent: RecommendationContext);

                // The only service context whose parent is StreamingContext rather than
                // RecommendationContext.
                ZenvenexContext = new Context(
                    this,
                    "zenvenex",
                    _state.Music.Library,
                    null,
                    MediaSource.Zenvenex,
                    MediaSource.Zenvenex,
                    Locations.Zenvenex,
                    albumsooidtype: 219,
                    tracksooidtype: 221,
                    parent: StreamingContext);

                // Every per-context loop in this class (compaction, clearing, thread exit, profile
                // reload, key lookup) walks this array, so a new context must also be added here.
                AllContexts = [
                    GenericContext,
                    StreamingContext,
                    RecommendationContext,
                    TidalContext,
                    QobuzContext,
                    KKBoxContext,
                    ZenvenexContext];

                // Deleted plays can change track profiles, so every context reloads them.
                _state.Music.Library.PlaysDeleted += library => ReloadTrackProfileChanges();
            }

            //need to check for reinit, broker dosen't shutdown ever so we get a second.
            if (!ReferenceEquals(db, _currentdb))
            {
                // Disposed and nulled before the new store is built, so when db is null _metadb
                // stays null and later cache lookups through it fail.
                if (_metadb != null)
                {
                    // Disposed before the reference is dropped, so the old store is released even
                    // when no replacement follows.
                    _metadb.Dispose();
                    _metadb = null;
                }

                // Runs whether or not the new db is null, so switching to null still empties every
                // context.
                foreach (var cx in AllContexts)
                {
                    cx.Clear();
                }

                _translatecache.Clear();
                // Recorded even when null, so Init(A), Init(null), Init(null) disposes A's store
                // once and then skips the swap on the third call.
                _currentdb = db;

                if (_currentdb != null)
                {
                    _metadb = new MetadataObjectDatabase(this, _currentdb);
                }

                // The library is told metadata is ready only when a real database was supplied.
                if (db != null)
                {
                    // Fires on every swap to a non-null database, so Init(A) followed by Init(B)
                    // notifies twice.
                    _state.Music.Library.NotifyMetadataInitialized();
                }
            }

            // Reported on every Init, including ones that keep the same database.
            _state.LoadStatus.NotifyIsMediaModuleLoading("metadata",false);
        }

        /// <summary>
        /// Exact, case-sensitive match on KeyName. If no context matches, GenericContext is
        /// returned and never null.
        /// </summary>
        internal Context GetContextByKeyName(string kn)
        {
            // Linear scan in AllContexts order; at most seven comparisons.
            foreach (var c in AllContexts)
            {
                // Example: "tidal" returns TidalContext, while "Tidal" or null falls through to
                // GenericContext.
                if (c.KeyName == kn)
                    return c;
            }

            return GenericContext;
        }

        /// <summary>
        /// Ordinal prefix match, so "Tidal-x" goes to GenericContext. A null or unmatched
        /// collection also gives GenericContext.
        /// </summary>
        internal Context GetContextByCollectionName(string collection)
        {
            if (collection != null)
            {
                // Example: "tidal-123" returns TidalContext, but "tidal" without the dash gets
                // GenericContext. The four prefixes cannot overlap, so the order of the checks
                // does not change the result.
                if (collection.StartsWith("tidal-", System.StringComparison.Ordinal)) return TidalContext;
                if (collection.StartsWith("qobuz-", System.StringComparison.Ordinal)) return QobuzContext;
                if (collection.StartsWith("kkbox-", System.StringComparison.Ordinal)) return KKBoxContext;
                if (collection.StartsWith("zenvenex-", System.StringComparison.Ordinal)) return ZenvenexContext;
            }
            return GenericContext;
        }

        /// <summary>
        /// Forwards the flag to every context, in AllContexts order.
        /// </summary>
        internal void OnThreadExit(bool did_mutate_library)
        {
            foreach (var c in AllContexts)
            {
                c.OnThreadExit(did_mutate_library);
            }
        }

        /// <summary>
        /// Also run by the PlaysDeleted handler attached in the first Init.
        /// </summary>
        internal void ReloadTrackProfileChanges()
        {
            foreach (var c in AllContexts)
            {
                c.ReloadTrackProfileChanges();
            }
        }

        /// <summary>
        /// MemberwiseClone is shallow, so the copy shares this instance's contexts, proxies, store
        /// and translate cache.
        /// </summary>
        protected override Module Copy()
        {
            return (Module)MemberwiseClone();
        }

        /// <summary>
        /// Returns null and sets track to null when the entry is missing, older than max_age, or
        /// cannot be converted, so callers get both values or neither.
        /// </summary>
        internal TrackLite GetCachedTrackLite(long mediaid, out MSP.Track track, DateTime? max_age = null)
        {
            // Turns the numeric media id into the Sooid key the store is indexed by.
            var id = TinySooid.Get(mediaid);
            // The overload is picked by the out type, so only a stored track entry matches; cx is
            // the context that entry was stored under.
            if (_metadb.TryGetValue(id, out Context cx, out track, out DateTime ts))
            {
                // An entry stamped before max_age counts as stale. Without max_age any cached age
                // is accepted.
                if (max_age != null && ts < max_age)
                {
                    // Comparison is strict. With ts 10:00 and max_age 10:05 the entry is stale;
                    // with ts 10:05 and max_age 10:05 it is kept.
                    track = null;
                    return null;
                }

                // Conversion uses the entry's own context, not a caller-chosen one, and passes the
                // stored timestamp through to GetOrCreateTrackLite.
                var tl = _metadb.TryConvert(
                    id, 
                    cx, 
                    track, 
                    ts, 
                    (cx, t, ts) => cx.GetOrCreateTrackLite(t, ts));
                // A failed conversion also clears the raw track, keeping the both-or-neither rule
                // from the summary.
                if (tl == null)
                {
                    track = null;
                }
                return tl;
            }

            return null;
        }

        /// <summary>
        /// Routes to the long overload without the out parameter.
        /// </summary>
        internal TrackLite GetCachedTrackLite(long? mediaid, DateTime? max_age = null)
        {
            // A null id gives null without touching the store.
            return mediaid != null ? GetCachedTrackLite(((long)mediaid), max_age) : null;
        }

        /// <summary>
        /// Converts the id and forwards to the Sooid overload, which does the store lookup.
        /// </summary>
        internal TrackLite GetCachedTrackLite(long mediaid, DateTime? max_age = null)
        {
            return GetCachedTrackLite(TinySooid.Get(mediaid),max_age);
        }

        /// <summary>
        /// Store lookups here assume Init has already set _metadb.
        /// </summary>
        internal TrackLite GetCachedTrackLite(Sooid mediasooid, DateTime? max_age = null)
        {
            // Unlike the out variant, nothing besides the lite is returned, so a failed conversion
            // just yields TryConvert's null.
            if (_metadb.TryGetValue(mediasooid, out Context cx, out MSP.Track track, out DateTime ts))
            {
                if (max_age != null && ts < max_age)
                {
                    return null;
                }

                // The stored timestamp is passed through to the context's GetOrCreateTrackLite.
                return _metadb.TryConvert(
                    mediasooid,
                    cx,
                    track,
                    ts,
                    (c, t, ts) => c.GetOrCreateTrackLite(t, ts));
            }

            return null;
        }

        /// <summary>
        /// Album counterpart of the track lookup; albumlite is nulled on every miss path too.
        /// </summary>
        internal AlbumLite GetCachedAlbumLite(long mediaid, out MSP.Album albumlite, DateTime? max_age = null)
        {
            // Same flow as the track lookup with out parameter, but matching a stored album entry.
            var id = TinySooid.Get(mediaid);
            if (_metadb.TryGetValue(id,out Context cx,out albumlite,out DateTime ts))
            {
                if (max_age != null && ts < max_age)
                {
                    albumlite = null;
                    return null;
                }

                // Converted through the entry's own context, with its timestamp passed to
                // GetOrCreateAlbumLite.
                var al = _metadb.TryConvert(
                    id,
                    cx,
                    albumlite,
                    ts,
                    (cx, a, ts) => cx.GetOrCreateAlbumLite(a, ts));

                if (al == null)
                {
                    albumlite = null;
                }
                return al;
            }

            return null;
        }

        internal AlbumLite GetCachedAlbumLite(long? mediaid, DateTime? max_age = null)
        {
            // A null id returns null without touching the store.
            return mediaid != null ? GetCachedAlbumLite(((long)mediaid), max_age) : null;
        }

        internal AlbumLite GetCachedAlbumLite(long mediaid, DateTime? max_age = null)
        {
            return GetCachedAlbumLite(TinySooid.Get(mediaid), max_age);
        }

        /// <summary>
        /// Album version of the Sooid track lookup: same max_age rule, no out value.
        /// </summary>
        internal AlbumLite GetCachedAlbumLite(Sooid mediasooid, DateTime? max_age = null)
        {
            if (_metadb.TryGetValue(mediasooid, out Context cx, out MSP.Album album, out DateTime ts))
            {
                if (max_age != null && ts < max_age)
                {
                    return null;
                }

                return _metadb.TryConvert(
                    mediasooid,
                    cx,
                    album,
                    ts,
                    (c, a, ts) => c.GetOrCreateAlbumLite(a, ts));
            }

            return null;
        }

        internal WorkLite GetCachedWorkLite(long? mediaid, DateTime? max_age = null)
        {
            return mediaid != null ? GetCachedWorkLite(((long)mediaid), max_age) : null;
        }

        internal WorkLite GetCachedWorkLite(long mediaid, DateTime? max_age = null)
        {
            return GetCachedWorkLite(TinySooid.Get(mediaid), max_age);
        }

        /// <summary>
        /// Work entries follow the same rule: strict max_age check, then conversion through the
        /// stored context.
        /// </summary>
        internal WorkLite GetCachedWorkLite(Sooid mediasooid, DateTime? max_age = null)
        {
            if (_metadb.TryGetValue(mediasooid, out Context cx, out MSP.Work work, out DateTime ts))
            {
                if (max_age != null && ts < max_age)
                {
                    return null;
                }

                return _metadb.TryConvert(mediasooid, cx, work, ts, (c, w, ts) => c.GetOrCreateWorkLite(w, ts));
            }

            return null;
        }

        internal PerformerLite GetCachedPerformerLite(long? mediaid, DateTime? max_age = null)
        {
            return mediaid != null ? GetCachedPerformerLite(((long)mediaid), max_age) : null;
        }

        internal PerformerLite GetCachedPerformerLite(long mediaid, DateTime? max_age = null)
        {
            return GetCachedPerformerLite(TinySooid.Get(mediaid), max_age);
        }

        /// <summary>
        /// Performer entries: same flow, converted by GetOrCreatePerformerLite.
        /// </summary>
        internal PerformerLite GetCachedPerformerLite(Sooid mediasooid, DateTime? max_age = null)
        {
            if (_metadb.TryGetValue(mediasooid, out Context cx, out MSP.Performer performer, out DateTime ts))
            {
                if (max_age != null && ts < max_age)
                {
                    return null;
                }

                return _metadb.TryConvert(mediasooid, cx, performer, ts, (c, p, ts) => c.GetOrCreatePerformerLite(p, ts));
            }

            return null;
        }

        internal PerformanceLite GetCachedPerformanceLite(long? mediaid, DateTime? max_age = null)
        {
            return mediaid != null ? GetCachedPerformanceLite(((long)mediaid), max_age) : null;
        }

        internal PerformanceLite GetCachedPerformanceLite(long mediaid, DateTime? max_age = null)
        {
            return GetCachedPerformanceLite(TinySooid.Get(mediaid), max_age);
        }

        /// <summary>
        /// Performance entries: same flow, converted by GetOrCreatePerformanceLite.
        /// </summary>
        internal PerformanceLite GetCachedPerformanceLite(Sooid mediasooid, DateTime? max_age = null)
        {
            if (_metadb.TryGetValue(mediasooid, out Context cx, out MSP.Performance performance, out DateTime ts))
            {
                if (max_age != null && ts < max_age)
                {
                    return null;
                }

                return _metadb.TryConvert(mediasooid, cx, performance, ts, (c, p, ts) => c.GetOrCreatePerformanceLite(p, ts));
            }

            return null;
        }

        /// <summary>
        /// Runs synchronously on the caller's thread and, unlike the posted lookups, does not
        /// replace a null context with GenericContext.
        /// </summary>
        public IList<AlbumLite> GetAlbumLites(Context metacx, MSP.AlbumsContainer data)
        {
            return metacx.GetOrCreateAlbumLites(data);
        }

        public IList<TrackLite> GetTrackLites(Context metacx, MSP.TracksContainer data)
        {
            return metacx.GetOrCreateTrackLites(data);
        }

        public IList<PerformerLite> GetPerformerLites(Context metacx, MSP.PerformersContainer data)
        {
            return metacx.GetOrCreatePerformerLites(data);
        }

        public IList<WorkLite> GetWorkLites(Context metacx, MSP.WorksContainer data)
        {
            return metacx.GetOrCreateWorkLites(data);
        }

        /// <summary>
        /// Single-id wrapper over GetAlbumLites; only the first lite of the list is used.
        /// </summary>
        public void GetAlbumLite(Sooid albumid, Context metacx, string contentPreferences, ResultCallback<AlbumLite> cb_result)
        {
            // An empty result, such as a broker album id that gets filtered out, is reported as
            // NotFound rather than as an empty success.
            GetAlbumLites([albumid], metacx, contentPreferences, result =>
            {
                if (!result.IsSuccess)
                {
                    // The failure status is carried into a Result of the single-item type.
                    cb_result(new Base.Result<AlbumLite>(result));
                }
                else
                {
                    // Example: an albumid of type BrokerAlbum is filtered out before the request,
                    // so the list comes back empty and the callback gets NotFound.
                    if (result.Value.Count == 0)
                    {
                        cb_result(Base.Status.NotFound);
                    }
                    else
                    {
                        cb_result(new Base.Result<AlbumLite>(result.Value[0]));
                    } 
                }
            });
        }

        /// <summary>
        /// Work is queued with Post; cb_result always runs through clientcx.Post, never inline on
        /// the calling thread.
        /// </summary>
        public void GetAlbumLites(IEnumerable<Sooid> albumids, Context metacx, string contentPreferences, ResultCallback<IList<AlbumLite>> cb_result)
        {
            Post(async clientcx =>
            {
                // Reassigns the captured parameter, so a null context becomes GenericContext for
                // the request and for building the lites.
                metacx = metacx ?? GenericContext;

                // Explicit content is excluded and no dependencies are requested, whatever the
                // caller's context.
                const MSP.ExplicitContent excon = MSP.ExplicitContent.Exclude;
                const MSP.DependencyMode deps = MSP.DependencyMode.None;
 
                // Broker album ids are dropped before the request, so the returned list can be
                // shorter than albumids and is not matched to it by position.
                var result = await _proxy.TranslateAlbums(
                    albumids.Where(x => x.Type != SooidType.BrokerAlbum).Select(x => x.ToString()).ToList(),
                    MSP.TranslateMode.TranslateNothing, 
                    excon,
                    deps, 
                    false,
                    false,
                    true,
                    contentPreferences: contentPreferences,
                    collections: metacx.Collections);

                // On success the lites are built in metacx before the callback is posted back.
                if (result.IsSuccess)
                {
                    IList<AlbumLite> albumlites = metacx.GetOrCreateAlbumLites(result.Value);

                    clientcx.Post(() => cb_result(new Result<IList<AlbumLite>>(albumlites)));
                }
                else
                {
                    clientcx.Post(() => cb_result(new Result<IList<AlbumLite>>(result)));
                }
            });
        }

        /// <summary>
        /// Task wrapper over the callback form; the task's result is whatever cb_result receives.
        /// </summary>
        public async Task<Result<IList<AlbumLite>>> GetAlbumLitesAsync(
            IEnumerable<Sooid> albumids, Context metacx, string contentPreferences)
        {
            var tcs = new TaskCompletionSource<Result<IList<AlbumLite>>>();

            // Completes only when the callback runs; an exception inside GetAlbumLites' posted
            // work never sets the task.
            GetAlbumLites(albumids, metacx, contentPreferences, res => tcs.SetResult(res));

            return await tcs.Task;
        }

        /// <summary>
        /// Unlike the callback methods, the result is set directly from the posted work instead of
        /// going back through clientcx.Post.
        /// </summary>
        public async Task<Result<MSP.AlbumRelationshipsContainer>> GetAlbumRelationshipsAsync(
            Sooid albumid, Context metacx = null)
        {
            var tcs = new TaskCompletionSource<Result<MSP.AlbumRelationshipsContainer>>();

            // Failures, including exceptions, are turned into a result so the awaiting caller
            // always finishes.
            Post(async clientcx =>
            {
                try
                {
                    metacx = metacx ?? GenericContext;

                    // The raw relationships container is returned as is; no lites are built.
                    Result<MSP.AlbumRelationshipsContainer> res = await _proxy.GetAlbumRelationships
                    (
                        albumid.ToString(),
                        metacx.Collections
                    );

                    tcs.SetResult(res);
                }
                catch (Exception e)
                {
                    Base.Log.WriteException("GetAlbumRelationshipsAsync", e);
                    // Any exception is logged and reported as UnexpectedError rather than
                    // rethrown.
                    tcs.SetResult(Base.Status.UnexpectedError);
                }
            });

            return await tcs.Task;
        }

        /// <summary>
        /// Returns the raw album from the service, not an AlbumLite, and does not touch the local
        /// store.
        /// </summary>
        public async Task<Result<MSP.Album>> GetRawAlbumAsync(
            Sooid albumid,
            Context metacx = null)
        {
            var tcs = new TaskCompletionSource<Result<MSP.Album>>();

            Post(async clientcx =>
                {
                    try
                    {
                        metacx = metacx ?? GenericContext;

                        // Only the album id and the context's collections are sent.
                        Result<MSP.AlbumContainer> res = await _proxy.GetAlbum
                        (
                            albumid.ToString(),
                            collections: metacx.Collections
                        );

                        // On success only the album is unwrapped; on failure the status is carried
                        // over.
                        tcs.SetResult(res.IsSuccess ? new Result<MSP.Album>(res.Value.album) : new Result<MSP.Album>(res));
                    }
                    catch (Exception e)
                    {
                        Base.Log.WriteException("GetRawAlbumAsync", e);
                        tcs.SetResult(Base.Status.UnexpectedError);
                    }
                }
            );

            return await tcs.Task;
        }

        /// <summary>
        /// Work counterpart of GetAlbumLite: a failure is passed on, an empty list becomes
        /// NotFound, otherwise the first lite is returned.
        /// </summary>
        public void GetWorkLite(Sooid workid, Context metacx, ResultCallback<WorkLite> cb_result)
        {
            GetWorkLites([workid], metacx, result =>
            {
                if (!result.IsSuccess)
                {
                    cb_result(new Base.Result<WorkLite>(result));
                }
                else
                {
                    if (result.Value.Count == 0)
                    {
                        cb_result(Base.Status.NotFound);
                    }
                    else
                    {
                        cb_result(new Base.Result<WorkLite>(result.Value[0]));
                    }
                }
            });
        }

        /// <summary>
        /// Same posted flow as GetAlbumLites, asking the service only for dependency mode None.
        /// </summary>
        public void GetWorkLites(IEnumerable<Sooid> workids, Context metacx, ResultCallback<IList<WorkLite>> cb_result)
        {
            Post(async clientcx =>
            {
                metacx = metacx ?? GenericContext;

                // Broker work ids are left out of the request, so fewer lites than ids can come
                // back.
                Result<MSP.WorksContainer> result = await _proxy.TranslateWorks
                    (
                        workids.Where(x => x.Type != SooidType.BrokerWork).Select(x => x.ToString()).ToList(),
                        MSP.DependencyMode.None, // should really be deep, but mlc-42255
                        collections: metacx.Collections
                    );
                // On success the lites are built in metacx, which is GenericContext when the
                // caller passed null.
                if (result.IsSuccess)
                {
                    IList<WorkLite> worklites = metacx.GetOrCreateWorkLites(result.Value);

                    clientcx.Post(() => cb_result(new Result<IList<WorkLite>>(worklites)));
                }
                else
                {
                    clientcx.Post(() => cb_result(new Result<IList<WorkLite>>(result)));
                }
            });
        }

        /// <summary>
        /// Task wrapper; like GetAlbumLitesAsync, it completes only when the callback runs.
        /// </summary>
        public async Task<Result<IList<WorkLite>>> GetWorkLitesAsync(IEnumerable<Sooid> workids, Context metacx)
        {

            var tcs = new TaskCompletionSource<Result<IList<WorkLite>>>();

            GetWorkLites(workids, metacx, res => tcs.SetResult(res));

            return await tcs.Task;
        }

        /// <summary>
        /// Posts a relationships request and answers with one PerformerRelationship per entry the
        /// service returned.
        /// </summary>
        internal void GetPerformerRelationships(Sooid performerid, Context metacx, ResultCallback<IList<PerformerRelationship>> cb_result)
        {
            Post(async clientcx =>
            {
                const MSP.DependencyMode deps = MSP.DependencyMode.None;
                metacx = metacx ?? GenericContext;

                Result<MSP.PerformerRelationshipsContainer> result = await _proxy.GetPerformerRelationships
                (
                    performerid.ToString(),
                    metacx.Collections,
                    deps
                );

                // No try block here, unlike the Async methods, so an exception in this work means
                // cb_result is never called.
                if (result.IsSuccess)
                {
                    List<PerformerRelationship> rels = new List<PerformerRelationship>();
                    // Dependencies are inflated first so the per-relationship performer lookups
                    // below can resolve from this context.
                    metacx.InflateDependencies(result.Value.deps, null);
                    // Each entry's performerId is wrapped in a new Sooid and resolved in the same
                    // context the dependencies were inflated into.
                    foreach (var r in result.Value.relationships)
                        rels.Add(new PerformerRelationship() { RelationshipType = r.type, Performer = metacx.GetPerformerLite(new Sooid(r.performerId)) });
                    
                    // The list keeps the service's order and may be empty if the service returned
                    // no relationships.
                    clientcx.Post(() => cb_result(new Result<IList<PerformerRelationship>>(rels)));
                }
                else
                {
                    clientcx.Post(() => cb_result(new Result<IList<PerformerRelationship>>(result)));
                }
            });

        }
    }
}
