using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

using Zalsabex.Search.Utils;

using Base;

using Zalsabex.Broker.Api;

using Zalsabex.Core.OrderedCache;
using Eldelin.Broker.Music;

namespace Zalsabex.Broker.Music
{
    public class LibraryIndex : IDisposable
    {
        /// <summary>
        /// The owning library. Tracks, Performances and Genres are read straight from it, while
        /// albums, performers and works are read from this index's own sets.
        /// </summary>
        private readonly Library                        _library;

        public LibraryIndex(Library library)
        {
            _library  = library;
            SearchIndex = new LibrarySearch(_library.State);
        }

        public void Dispose()
        {
            // Only the search index is disposed; the ordered caches, most-played lists and view
            // lists are left as they are.
            SearchIndex?.Dispose();
        }

        /// <summary>
        /// Builds a sorted cache for one comparer. Every existing item is queued with AddNewItems,
        /// and Flush(null) then runs with no dirty items, so the returned cache already holds all
        /// items in comparer order. Later batches are merged by SortedCacheMerge.Reconcile, which
        /// is told whether the comparer promises stable positions when items mutate.
        /// </summary>
        private static BatchedCache<T, C> BuildCache<T, C>(
            IEnumerable<T>                  items,
            IMutationAwareComparerProvider<C> provider,
            bool                            isPositionStable)
            where T : class, C, IRefCounted
        {
            var cache = new BatchedCache<T, C>(
                provider.CompiledComparer,
                (l, batch) => SortedCacheMerge.Reconcile(l, batch, isPositionStable));
            cache.AddNewItems(items);
            cache.Flush(null);
            return cache;
        }

        private BatchedCache<T, C> GetOrdered<T, C>(
            Dictionary<IMutationAwareComparerProvider<C>, BatchedCache<T, C>> cache,
            IEnumerable<T> items,
            IMutationAwareComparerProvider<C> comparer)
            where T : class, C, IRefCounted
        {
            // Comparers are the dictionary keys, so two provider instances share a cache only if
            // their Equals and GetHashCode treat them as equal. A miss pays for a full sort of all
            // items. The cache then stays in the dictionary, kept current by AddNew* and
            // FlushPending, until RemoveFromOrderedCache drops it.
            BatchedCache<T, C> result;
            if (!cache.TryGetValue(comparer, out result))
            {
                // The position-stable choice is made once, from the comparer's runtime type, when
                // the cache is built.
                result = cache[comparer] = BuildCache(items, comparer, comparer is IPositionStableOnMutation);
            }

            return result;
        }

        public IEnumerable<LibraryAlbum> GetOrderedAlbums(IMutationAwareComparerProvider<ISortableAlbum> comparer)
        {
            // Albums is this index's own set, so a new cache starts with only the albums that
            // AddAlbum accepted under the Load flag.
            return GetOrdered(_ordered_albums, Albums, comparer);
        }

        public IEnumerable<LibraryTrack> GetOrderedTracks(IMutationAwareComparerProvider<ISortableTrack> comparer)
        {
            // Tracks come from the library itself, not from a set kept in this class.
            return GetOrdered(_ordered_tracks, Tracks, comparer);
        }

        public IEnumerable<LibraryPerformer> GetOrderedPerformers(IMutationAwareComparerProvider<ISortablePerformer> comparer)
        {
            return GetOrdered(_ordered_performers, Performers, comparer);
        }

        public IEnumerable<LibraryWork> GetOrderedWorks(IMutationAwareComparerProvider<ISortableWork> comparer)
        {
            return GetOrdered(_ordered_works, Works, comparer);
        }

        internal IEnumerable<IMutationAwareComparerProvider<ISortableTrack>> GetTrackComparerKeys()
        {
            // Returns the live key collection, not a copy. Enumerating it while a track cache is
            // added or removed throws, as with any Dictionary.
            return _ordered_tracks.Keys;
        }

        /// <summary>
        /// Views handed out by the TryGet* methods. Remove* hooks call OnDirty on them, and
        /// EndMutation lets them recompute.
        /// </summary>
        readonly WeakList<LibraryPerformerDetails> _performer_details_cache = new WeakList<LibraryPerformerDetails>();
        readonly WeakList<LibraryAlbumDetails>     _album_details_cache     = new WeakList<LibraryAlbumDetails>();
        /// <summary>
        /// Records the moves reported through NoteTrackMoved, so that TryGetAlbumDetails can
        /// redirect an album id that no longer has references.
        /// </summary>
        readonly AlbumSuccessors                   _album_successors        = new AlbumSuccessors(256);
        readonly WeakList<LibraryGenreDetails>     _genre_details_cache     = new WeakList<LibraryGenreDetails>();
        readonly WeakList<LibraryToplevelGenres>   _toplevel_genres_cache   = new WeakList<LibraryToplevelGenres>();
        readonly WeakList<LibraryWorkDetails>      _work_details_cache      = new WeakList<LibraryWorkDetails>();

        /// <summary>
        /// Filled only by Add* under the Load flag, for items that have references. These sets back
        /// the Albums, Performers and Works properties and the alternate-version partitions.
        /// </summary>
        readonly HashSet<LibraryPerformer>         _performers              = new HashSet<LibraryPerformer>();
        readonly HashSet<LibraryAlbum>             _albums                  = new HashSet<LibraryAlbum>();
        readonly HashSet<LibraryWork>              _works                   = new HashSet<LibraryWork>();

        /// <summary>
        /// Results registered by InitializeUnifiedSearch and refreshed by UpdateSearchResults.
        /// </summary>
        readonly WeakList<IUnifiedSearchResults>   _unified_search_cache    = new WeakList<IUnifiedSearchResults>();

        /// <summary>
        /// Maps storage backend id, then file key, to a track. AddTrack and RemoveTrack maintain it
        /// under the Load flag, and an inner dictionary stays in place after it is emptied.
        /// </summary>
        readonly Dictionary<Guid, Dictionary<long, LibraryTrack>>      _tracks_by_storagebackendid_filekey = new Dictionary<Guid, Dictionary<long, LibraryTrack>>();
        /// <summary>
        /// One sorted cache per comparer for each entity kind, created on demand by GetOrdered.
        /// </summary>
        readonly Dictionary<IMutationAwareComparerProvider<ISortableAlbum>, BatchedCache<LibraryAlbum, ISortableAlbum>>        _ordered_albums   = new Dictionary<IMutationAwareComparerProvider<ISortableAlbum>, BatchedCache<LibraryAlbum, ISortableAlbum>>();
        readonly Dictionary<IMutationAwareComparerProvider<ISortableTrack>, BatchedCache<LibraryTrack, ISortableTrack>>        _ordered_tracks   = new Dictionary<IMutationAwareComparerProvider<ISortableTrack>, BatchedCache<LibraryTrack, ISortableTrack>>();
        readonly Dictionary<IMutationAwareComparerProvider<ISortablePerformer>, BatchedCache<LibraryPerformer, ISortablePerformer>> _ordered_performers = new Dictionary<IMutationAwareComparerProvider<ISortablePerformer>, BatchedCache<LibraryPerformer, ISortablePerformer>>();
        readonly Dictionary<IMutationAwareComparerProvider<ISortableWork>, BatchedCache<LibraryWork, ISortableWork>>            _ordered_works = new Dictionary<IMutationAwareComparerProvider<ISortableWork>, BatchedCache<LibraryWork, ISortableWork>>();

        /// <summary>
        /// Keyed by profile id and the include-duplicates flag. Tuple compares by value, so equal
        /// pairs find the same entry.
        /// </summary>
        readonly Dictionary<Tuple<Guid, bool>, LibraryMostPlayed<LibraryAlbum>> _albums_by_most_played = new Dictionary<Tuple<Guid, bool>, LibraryMostPlayed<LibraryAlbum>>();
        readonly Dictionary<Tuple<Guid, bool>, LibraryMostPlayed<LibraryTrack>> _tracks_by_most_played = new Dictionary<Tuple<Guid, bool>, LibraryMostPlayed<LibraryTrack>>();

        internal void FlushPending(
            IEnumerable<LibraryTrack> dirtyTracks,
            IEnumerable<LibraryAlbum> dirtyAlbums,
            IEnumerable<LibraryPerformer> dirtyPerformers,
            IEnumerable<LibraryWork> dirtyWorks)
        {
            // The four totals accumulate across all four entity kinds.
            int totalKept = 0, totalDisplaced = 0, totalInserted = 0, totalRemoved = 0;

            // Each kind's caches receive only the dirty items of that kind.
            FlushCacheSet(_ordered_tracks,   dirtyTracks,    ref totalKept, ref totalDisplaced, ref totalInserted, ref totalRemoved);
            FlushCacheSet(_ordered_albums,   dirtyAlbums,    ref totalKept, ref totalDisplaced, ref totalInserted, ref totalRemoved);
            FlushCacheSet(_ordered_performers, dirtyPerformers, ref totalKept, ref totalDisplaced, ref totalInserted, ref totalRemoved);
            FlushCacheSet(_ordered_works,    dirtyWorks,     ref totalKept, ref totalDisplaced, ref totalInserted, ref totalRemoved);
        }

        private static void FlushCacheSet<T, C>(
            Dictionary<IMutationAwareComparerProvider<C>, BatchedCache<T, C>> sets,
            IEnumerable<T> dirty,
            ref int totalKept, ref int totalDisplaced, ref int totalInserted, ref int totalRemoved)
            where T : class, C, IRefCounted
        {
            foreach (var cache in sets.Values)
            {
                // The four counts returned by each cache's Flush are added into the caller's
                // running totals.
                var (kept, displaced, inserted, removed) = cache.Flush(dirty);
                totalKept += kept;
                totalDisplaced += displaced;
                totalInserted += inserted;
                totalRemoved += removed;
            }
        }

        public void RemoveFromOrderedCache<C>(IMutationAwareComparerProvider<C> comparer)
        {
            // The comparer is tested against the four sortable kinds in this order. A comparer
            // that fits none leaves every dictionary unchanged. Removal only drops the dictionary
            // entry, so asking for the same comparer again rebuilds its cache from scratch.
            if (comparer is IMutationAwareComparerProvider<ISortableTrack> track)
                _ordered_tracks.Remove(track);
            else if (comparer is IMutationAwareComparerProvider<ISortableAlbum> album)
                _ordered_albums.Remove(album);
            else if (comparer is IMutationAwareComparerProvider<ISortablePerformer> performer)
                _ordered_performers.Remove(performer);
            else if (comparer is IMutationAwareComparerProvider<ISortableWork> work)
                _ordered_works.Remove(work);
        }

        public LibraryMostPlayed<LibraryAlbum> GetAlbumsByMostPlayed(Guid profileid, bool include_dups)
        {
            LibraryMostPlayed<LibraryAlbum> result;
            // The first request for a (profile, include-duplicates) pair builds the list from
            // every album in the set. After that, AddAlbum and RemoveAlbum keep it current under
            // the Query flag.
            if (!_albums_by_most_played.TryGetValue(Tuple.Create(profileid, include_dups), out result))
            {
                result = _albums_by_most_played[Tuple.Create(profileid, include_dups)] = new LibraryMostPlayed<LibraryAlbum>(
                    profileid,
                    include_dups,
                    new LibraryAlbumComparerAdapter(new AlbumMostPlayedOrdering(new SortEnv { ProfileId = new Sooid(63, profileid) }, false)));
                result.AddAll(Albums);
            }
            return result;
        }

        public LibraryMostPlayed<LibraryTrack> GetTracksByMostPlayed(Guid profileid, bool include_dups)
        {
            LibraryMostPlayed<LibraryTrack> result;
            // Works like the album version, but is seeded from the library's tracks and kept
            // current by AddTrack and RemoveTrack.
            if (!_tracks_by_most_played.TryGetValue(Tuple.Create(profileid, include_dups), out result))
            {
                result = _tracks_by_most_played[Tuple.Create(profileid, include_dups)] = new LibraryMostPlayed<LibraryTrack>(
                    profileid,
                    include_dups,
                    new LibraryTrackComparerAdapter(new TrackMostPlayedOrdering(new SortEnv { ProfileId = new Sooid(63, profileid) }, false)));
                result.AddAll(Tracks);
            }
            return result;
        }

        internal string CacheStatsSummary()
        {
            // The four ordered-cache counts are printed in track/album/performer/work order,
            // followed by the live count of each view list.
            return $"ordered_caches: {_ordered_tracks.Count}/{_ordered_albums.Count}/{_ordered_performers.Count}/{_ordered_works.Count} (t/al/p/w)" +
                   $", album_details: {_album_details_cache.LiveCount}, performer_details: {_performer_details_cache.LiveCount}, genre_details: {_genre_details_cache.LiveCount}, toplevel_genres: {_toplevel_genres_cache.LiveCount}, work_details: {_work_details_cache.LiveCount}, unified_search: {_unified_search_cache.LiveCount}";
        }

        internal void AddNewTrack(LibraryTrack track)
        {
            // A new item is added to every existing sorted cache of its kind. A cache built later
            // picks the item up from the full item set in BuildCache instead.
            foreach (var cache in _ordered_tracks.Values)
                cache.AddNewItem(track);
        }

        internal void AddNewAlbum(LibraryAlbum album)
        {
            foreach (var cache in _ordered_albums.Values)
                cache.AddNewItem(album);
        }

        internal void AddNewPerformer(LibraryPerformer perf)
        {
            foreach (var cache in _ordered_performers.Values)
                cache.AddNewItem(perf);
        }

        internal void AddNewWork(LibraryWork work)
        {
            foreach (var cache in _ordered_works.Values)
                cache.AddNewItem(work);
        }

        /// <summary>
        /// The counters are indexed by casting a LibraryStat to int, so every LibraryStat used here
        /// must be below 48. Add* hooks add amounts and Remove* hooks subtract the same amounts.
        /// </summary>
        readonly int[] _stats = new int[48];

        /// <summary>
        /// Track count per storage backend, kept by AddTrack and RemoveTrack. A backend whose
        /// tracks are all removed keeps an entry of zero.
        /// </summary>
        readonly Dictionary<Guid, int> _storagebackendtrackcounts = new Dictionary<Guid, int>();

        /// <summary>
        /// Milliseconds spent in EndMutation's view phase and search phase since the last
        /// LogCacheStats, plus the recompute count read at that time, so each log line covers only
        /// its own interval.
        /// </summary>
        long _details_ms_since_stats;
        long _search_ms_since_stats;
        long _recomputes_at_last_stats;

        public void LogCacheStats()
        {
            // The recompute counter is read once, so the logged difference and the value saved for
            // next time come from the same reading. For example, if the counter reads 1200 now and
            // 1150 was saved last time, 50 is logged.
            long r = LibraryAlbumDetails.Recomputes;
            Log.WriteInfo(
                "[library] [albumcache] live album={0} performer={1} work={2} genre={3} | recomputed_albums={4} details_loop={5}ms search_flush={6}ms",
                _album_details_cache.LiveCount,
                _performer_details_cache.LiveCount,
                _work_details_cache.LiveCount,
                _genre_details_cache.LiveCount,
                r - _recomputes_at_last_stats,
                _details_ms_since_stats,
                _search_ms_since_stats);
            // Resetting here makes the next log line cover only what happens after this one.
            _recomputes_at_last_stats = r;
            _details_ms_since_stats = 0;
            _search_ms_since_stats  = 0;
        }

        public int[] Stats
        {
            // Returns the live array, not a copy. Callers see later updates, and any write by a
            // caller changes the counters.
            get { return _stats; }
        }

        public Dictionary<Guid, int> StorageBackendTrackCounts
        {
            // Also the live dictionary. EndMutation passes a copy of it onward instead.
            get { return _storagebackendtrackcounts; }
        }

        internal LibrarySearch SearchIndex
        {
            get; private set;
        }

        public IEnumerable<LibraryAlbum> Albums
        {
            get { return _albums; }
        }

        public IEnumerable<LibraryTrack> Tracks
        {
            // Tracks and Performances come straight from the library and are not filtered by
            // HasReferences here.
            get { return _library.Tracks; }
        }

        public IEnumerable<LibraryPerformer> Performers
        {
            get { return _performers; }
        }

        public IEnumerable<LibraryWork> Works
        {
            get { return _works; }
        }

        public IEnumerable<LibraryPerformance> Performances
        {
            get { return _library.Performances; }
        }

        public IEnumerable<LibraryGenre> Genres
        {
            // The filter runs again on each enumeration, so only genres that have references at
            // that moment appear.
            get { return _library.AllGenres.Where(x => x.HasReferences); }
        }

        private void _Increment(LibraryStat stat, int howmuch=1)
        {
            // A howmuch of 0 is allowed. This lets the hooks write one line per counter with a 0/1
            // condition instead of an if.
            _stats[(int)stat] += howmuch;
        }

        private void _Decrement(LibraryStat stat, int howmuch=1)
        {
            _stats[(int)stat] -= howmuch;
        }

        public void EndMutation()
        {
            // One stopwatch times two phases separately: the views and file counts first, then the
            // search flush.
            var sw = Stopwatch.StartNew();
            foreach (var c in _genre_details_cache) c.EndMutation();
            foreach (var c in _toplevel_genres_cache) c.EndMutation();
            foreach (var c in _album_details_cache) c.EndMutation();
            foreach (var c in _performer_details_cache) c.EndMutation();
            foreach (var c in _work_details_cache) c.EndMutation();
            // A copy is passed, so the locations get a snapshot that later AddTrack and
            // RemoveTrack calls cannot change.
            _library.State.Locations.UpdateMusicFileCounts(new Dictionary<Guid, int>(StorageBackendTrackCounts));
            _details_ms_since_stats += sw.ElapsedMilliseconds;
            sw.Restart();
            // Registered unified search results are not refreshed here; that happens only in
            // UpdateSearchResults.
            SearchIndex.Flush();
            _search_ms_since_stats += sw.ElapsedMilliseconds;
        }

        public void UpdateTracksInDatabase(int n)
        {
            // This counter is set outright instead of being incremented like the others.
            _stats[(int)LibraryStat.TracksInDatabase] = n;
        }

        public void UpdateSearchResults()
        {
            foreach (var results in _unified_search_cache)
                results.EndMutation();
        }

        public bool TryGetToplevelGenres(GetGenreParameters p, out LibraryToplevelGenres toplevels)
        {
            // Creates a new view on every call and always returns true. Views are never shared,
            // and each one is registered so genre changes reach it.
            toplevels = new LibraryToplevelGenres(_library, p);
            _toplevel_genres_cache.Add(toplevels);
            return true;
        }

        public bool TryGetGenreDetails(GetGenreParameters p, string genre, out LibraryGenreDetails details)
        {
            var libgenre = _library.GetGenre(genre);
            // The default genre is served even when it has no references. Any other genre without
            // references yields false with null details.
            if (!libgenre.HasReferences && !libgenre.IsDefaultGenre)
            {
                details = null;
                return false;
            }

            details = new LibraryGenreDetails(_library, p, libgenre);
            _genre_details_cache.Add(details);
            return true;
        }

        public bool TryGetAlbumDetails(long albumid, object owner, out LibraryAlbumDetails details)
        {
            // Follow the successor chain, skipping ids whose album no longer has references.
            albumid = _album_successors.Follow(albumid,
                id => _library.GetAlbumById(id)?.HasReferences == true);

            var libalbum = _library.GetAlbumById(albumid);
            if (libalbum == null || !libalbum.HasReferences)
            {
                details = null;
                return false;
            }

            // An existing view is reused only if it wraps this same album object and is not
            // deleted. Reuse calls Retain(owner) to record the new owner. Otherwise a fresh view
            // is created with the owner and registered.
            details = _album_details_cache.FirstOrDefault(x => x.LibraryAlbum == libalbum && !x.IsDeleted);
            if (details != null)
            {
                details.Retain(owner);
            }
            else
            {
                details = new LibraryAlbumDetails(_library, libalbum, owner);
                _album_details_cache.Add(details);
            }
            return true;
        }

        internal void NoteTrackMoved(long fromalbumid, long toalbumid)
        {
            // Records that tracks moved from one album id to another, for TryGetAlbumDetails to
            // follow later.
            _album_successors.NoteTrackMoved(fromalbumid, toalbumid);
        }

        internal void NotifyAlbumDetails(long albumid)
        {
            foreach (var details in _album_details_cache)
            {
                // Every registered view with a matching album id is notified, so more than one
                // view can be notified.
                if (details.AlbumId == albumid)
                    details.NotifyDiscMembersChanged();
            }
        }

        public bool TryGetPerformerDetails(long performerid, object owner, out LibraryPerformerDetails details)
        {
            var libperf = _library.GetPerformerById(performerid);
            if (libperf == null || !libperf.HasReferences)
            {
                details = null;
                return false;
            }

            // An existing view is matched by performer id alone. If one is found, Retain(owner)
            // records the new owner; otherwise a new view is created with the owner and
            // registered.
            details = _performer_details_cache.FirstOrDefault(x => x.PerformerId == performerid);
            if (details != null)
            {
                details.Retain(owner);
            }
            else
            {
                details = new LibraryPerformerDetails(_library, libperf, owner);
                _performer_details_cache.Add(details);
            }
            return true;
        }

        public bool TryGetWorkDetails(long workid, out LibraryWorkDetails details)
        {
            var libwork = _library.GetWorkById(workid);
            if (libwork == null || !libwork.HasReferences)
            {
                details = null;
                return false;
            }

            // Work views are matched by id and take no owner; Retain is called without arguments.
            details = _work_details_cache.FirstOrDefault(x => x.WorkId == workid);
            if (details != null)
            {
                details.Retain();
            }
            else
            {
                details = new LibraryWorkDetails(_library, libwork);
                _work_details_cache.Add(details);
            }
            return true;
        }

        /// <summary>
        /// Set before the build is awaited. A build that returns null is therefore never retried,
        /// and a search that starts while the build is pending skips it and continues with
        /// Classicalness still null.
        /// </summary>
        bool HasTriedLoadingClassicalness;
        internal Classicalness Classicalness { get; private set; }

        /// <summary>
        /// Uses the local file if it exists and was written within the last 4 days. Otherwise it
        /// fetches from the service and writes that file. Failing both, it uses the resource
        /// bundled with the build. Whichever content is chosen becomes a regex Classicalness, and
        /// any exception escaping these steps is logged and returns null.
        /// </summary>
        private async Task<Classicalness> BuildClassicalness()
        {
            try
            {
                var dataDir = _library.State.Database.DataDirectory;
                var glossaryPath = System.IO.Path.Combine(dataDir, "classicalness_v1.json");
                var glossaryExists = System.IO.File.Exists(glossaryPath);
                var glossaryWriteTime = System.IO.File.GetLastWriteTimeUtc(glossaryPath);
                // A file written 5 days ago counts as stale, so the service is tried first and the
                // file is overwritten if that succeeds. A missing file is never stale; it simply
                // goes to the service.
                var glossaryStale = glossaryExists && (DateTime.UtcNow - glossaryWriteTime).TotalDays > 4;

                Log.WriteInfo(glossaryExists ? $"[search] Found local glossary from {glossaryWriteTime:f}." : $"[search] No local glossary found. Attempting to fetch from service.");

                if (glossaryExists && !glossaryStale)
                {
                    // A fresh local file that fails to read or parse gives null, and control falls
                    // through to the service instead of failing.
                    var content = await LoadGlossary(glossaryPath);
                    if (content != null)
                    {
                        return new Classicalness(content, "regex");
                    }
                }
                var fetchedContent = await FetchGlossaryFromService();
                if (fetchedContent != null)
                {
                    // The file is written before returning. An exception while writing is caught
                    // below, so the method then returns null even though content was fetched.
                    await SaveGlossaryContentToFile(glossaryPath, fetchedContent);
                    return new Classicalness(fetchedContent, "regex");
                }
                Log.WriteWarning("[search] Failed to load a fresh glossary from service. Using old glossary.");
                // Reached when the service gives nothing. LoadGlossaryFromResource can itself
                // return null, and that null is passed on as the content.
                var bundledContent = LoadGlossaryFromResource("search_classicalness_glossary.json");
                return new Classicalness(bundledContent, "regex");
            }
            catch (Exception e)
            {
                Log.WriteException("[search] Failed to obtain any glossary.", e);
                return null;
            }
        }

        private static async Task SaveGlossaryContentToFile(string glossaryPath, JDictionary glossaryContent)
        {
            // With append set to false, the whole file is overwritten.
            using (var writer = new System.IO.StreamWriter(glossaryPath, false))
            {
                await writer.WriteAsync(glossaryContent.ToString());
            }
        }

        private static async Task<JDictionary> FetchGlossaryFromService()
        {
            try
            {
                Log.WriteInfo($"[search] Fetching classical glossary from search service");
                var proxy = new Zalsabex.ServiceProxies.SearchService.ClassicalnessProxy();
                var response = await proxy.ClassicalGlossary();
                // A failed response and a thrown exception both end as null, which sends
                // BuildClassicalness on to the bundled resource.
                if (!response.IsSuccess)
                {
                    Log.WriteWarning($"[search] Failed to fetch glossary content from service: {response}");
                    return null;
                }
                return response.Value;
            }
            catch (Exception e)
            {
                Log.WriteException("[search] Failed to fetch glossary content from service", e);
                return null;
            }
        }

        // Read the glossary bundled with this build. Returns null if the
        // resource is absent or fails to parse.
        private static JDictionary LoadGlossaryFromResource(string resourceName)
        {
            try
            {
                var content = AppEnvironment.ReadResourceText(resourceName);
                if (content == null)
                {
                    Log.WriteWarning($"[search] Bundled glossary {resourceName} is not present in this build's resources");
                    return null;
                }
                // If the decoded value is not a JDictionary, the cast throws. The catch below logs
                // that and returns null.
                return (JDictionary)JSON.JsonDecode(content);
            }
            catch (Exception e)
            {
                Log.WriteException($"[search] Failed to load bundled glossary {resourceName}", e);
                return null;
            }
        }

        private static async Task<JDictionary> LoadGlossary(string path)
        {
            try
            {
                using (var reader = new System.IO.StreamReader(path))
                {
                    var fileContent = await reader.ReadToEndAsync();
                    // A null decode is turned into an exception, so the same catch logs it
                    // together with the file content.
                    var content = (JDictionary)JSON.JsonDecode(fileContent);
                    if (content == null)
                    {
                        throw new Exception($"[search] Failed to deserialize glossary json. FileContent: {fileContent}");
                    }
                    return content;
                }
            }
            catch (Exception ex)
            {
                Log.WriteException($"[search] Failed to load glossary at {path}", ex);
                return null;
            }
        }

        public async Task<IUnifiedSearchResults> InitializeUnifiedSearch(SearchParameters p, SearchTrace trace)
        {
            trace.Start("Classicalness");
            // Only the first call with no glossary loaded tries to build one; later calls reuse
            // the stored result, even if that result is null.
            if (Classicalness is null && !HasTriedLoadingClassicalness)
            {
                HasTriedLoadingClassicalness = true;
                Classicalness = await BuildClassicalness();
            }
            trace.Finish("Classicalness");

            // A new results object is created for each search and registered, so that
            // UpdateSearchResults reaches it.
            var results = new UnifiedSearchResults(_library, p, trace);
            _unified_search_cache.Add(results);
            return results;
        }

        internal LibraryTrack GetTrackByFileKey(Guid storagebackendid, long filekey)
        {
            // Stays null when either the backend or the file key is unknown.
            LibraryTrack result = null;
            Dictionary<long, LibraryTrack> filekeys;
            if (_tracks_by_storagebackendid_filekey.TryGetValue(storagebackendid, out filekeys))
            {
                filekeys.TryGetValue(filekey, out result);
            }
            return result;
        }

        internal LibraryStat GetMediaCountHistogramEnum(LibraryAlbum album)
        {
            // A null media count counts as one. For example, null or 1 maps to
            // MediaCountHistogram_1, 7 to _5_9, 20 to _20_49, and 150 to _100_.
            int mediacount = album.MediaCount ?? 1;

            if (mediacount <= 1)
                return LibraryStat.MediaCountHistogram_1;
            else if (mediacount == 2)
                return LibraryStat.MediaCountHistogram_2;
            else if (mediacount == 3)
                return LibraryStat.MediaCountHistogram_3;
            else if (mediacount == 4)
                return LibraryStat.MediaCountHistogram_4;
            else if (mediacount <= 9)
                return LibraryStat.MediaCountHistogram_5_9;
            else if (mediacount <= 19)
                return LibraryStat.MediaCountHistogram_10_19;
            else if (mediacount <= 49)
                return LibraryStat.MediaCountHistogram_20_49;
            else if (mediacount <= 99)
                return LibraryStat.MediaCountHistogram_50_99;
            else
                return LibraryStat.MediaCountHistogram_100_;
        }

        internal void AddAlbum(LibraryAlbum album, DirtyFlag dirtyflags)
        {
            // Albums without references are not indexed at all. RemoveAlbum makes the same check,
            // so an album is un-counted only if it still has references when it is removed.
            if (!album.HasReferences)
                return;

            // The Load flag covers the counters, the search entry, the album set and the
            // alternate-version reset. The Query flag covers the most-played lists and the
            // duplicate and hidden counts. A caller passing both flags gets both.
            if ((dirtyflags & DirtyFlag.Load_Discrete) != 0)
            {
                _Increment(LibraryStat.AlbumCount);

                // At most one of the four source counters moves. For example, a Qobuz album adds 1
                // to QobuzAlbumCount and 0 to the other three, and an album from any other source
                // moves none of them.
                _Increment(LibraryStat.LocalAlbumCount,  album.ContentSource == MediaSource.Local ? 1 : 0);
                _Increment(LibraryStat.TidalAlbumCount,  (album.ContentSource == MediaSource.Tidal ? 1 : 0));
                _Increment(LibraryStat.QobuzAlbumCount,  (album.ContentSource == MediaSource.Qobuz ? 1 : 0));
                _Increment(LibraryStat.KKBoxAlbumCount,  (album.ContentSource == MediaSource.KKBox ? 1 : 0));

                _Increment(LibraryStat.CreditCount, album.Credits.Count);

                _Increment(LibraryStat.AlbumsWithExtendedMetadata, album.IsIdentified ? 1 : 0);
                _Increment(LibraryStat.AlbumsWithCovers, album.MainImage != null ? 1 : 0);
                // A null MediaCount counts as one disc, so only albums known to have two or more
                // media count as multi-disc.
                _Increment(LibraryStat.MultiDiscAlbumsCount, album.MediaCount.GetValueOrDefault(1) > 1 ? 1 : 0);
                _Increment(LibraryStat.MultiDiscAlbumsIdentifiedCount, (album.MediaCount.GetValueOrDefault(1) > 1 && album.IsIdentified) ? 1 : 0);

                _Increment(GetMediaCountHistogramEnum(album));

                SearchIndex.Add(album);
                _albums.Add(album);
                // The album set changed, so the cached alternate-version groups are dropped and
                // rebuilt on the next GetAlternateVersions call.
                InvalidateAlternateVersions();
            }
            if ((dirtyflags & DirtyFlag.Query_Discrete) != 0)
            {
                // Only the lists already created by GetAlbumsByMostPlayed are updated.
                foreach (var index in _albums_by_most_played.Values)
                    index.Add(album);

                _Increment(LibraryStat.DuplicateAlbums, album.IsDuplicate ? 1 : 0);
                _Increment(LibraryStat.HiddenAlbums,    album.IsHidden    ? 1 : 0);
            }
        }

        internal void RemoveAlbum(LibraryAlbum album, DirtyFlag dirtyflags)
        {
            // Views are dirtied before the references check, so they hear about the album even
            // when its counters are skipped.
            foreach (var x in _album_details_cache)
                x.OnDirty(album);
            foreach (var x in _performer_details_cache)
                x.OnDirty(album);

            if (!album.HasReferences)
                return;

            if ((dirtyflags & DirtyFlag.Load_Discrete) != 0)
            {
                // Mirrors AddAlbum but reads the album's current properties. Those properties, and
                // the flags passed, must match what AddAlbum saw, or the counters drift.
                _Decrement(LibraryStat.AlbumCount);

                _Decrement(LibraryStat.LocalAlbumCount,  album.ContentSource == MediaSource.Local ? 1 : 0);
                _Decrement(LibraryStat.TidalAlbumCount,  (album.ContentSource == MediaSource.Tidal ? 1 : 0));
                _Decrement(LibraryStat.QobuzAlbumCount,  (album.ContentSource == MediaSource.Qobuz ? 1 : 0));
                _Decrement(LibraryStat.KKBoxAlbumCount,  (album.ContentSource == MediaSource.KKBox ? 1 : 0));

                _Decrement(LibraryStat.CreditCount, album.Credits.Count);

                _Decrement(LibraryStat.AlbumsWithExtendedMetadata, album.IsIdentified ? 1 : 0);
                _Decrement(LibraryStat.AlbumsWithCovers, album.MainImage != null ? 1 : 0);
                _Decrement(LibraryStat.MultiDiscAlbumsCount, album.MediaCount.GetValueOrDefault(1) > 1 ? 1 : 0);
                _Decrement(LibraryStat.MultiDiscAlbumsIdentifiedCount, (album.MediaCount.GetValueOrDefault(1) > 1 && album.IsIdentified) ? 1 : 0);
                _Decrement(GetMediaCountHistogramEnum(album));

                SearchIndex.Remove(album);
                _albums.Remove(album);
                InvalidateAlternateVersions();
            }
            if ((dirtyflags & DirtyFlag.Query_Discrete) != 0)
            {
                foreach (var index in _albums_by_most_played.Values)
                    index.Remove(album);

                _Decrement(LibraryStat.DuplicateAlbums, album.IsDuplicate ? 1 : 0);
                _Decrement(LibraryStat.HiddenAlbums,    album.IsHidden    ? 1 : 0);
            }
        }

        internal void AddTrack(LibraryTrack track, DirtyFlag dirtyflags)
        {
            if (!track.HasReferences)
                return;

            // A track without an album is logged and left out of every index and counter.
            if (track.Album == null)
            {
                Eldelin.Debug.WriteDebug("[library] can't index broken track {0}", track);
                return;
            }

            if ((dirtyflags & DirtyFlag.Load_Discrete) != 0)
            {
                _Increment(LibraryStat.TrackCount);

                _Increment(LibraryStat.LocalTrackCount,  track.IsLocal   ? 1 : 0);
                _Increment(LibraryStat.TidalTrackCount,  track.IsTidal   ? 1 : 0);
                _Increment(LibraryStat.QobuzTrackCount,  track.IsQobuz   ? 1 : 0);
                _Increment(LibraryStat.KKBoxTrackCount,  track.IsKKBox 	 ? 1 : 0);

                _Increment(LibraryStat.TracksWithExtendedMetadata, track.IsIdentified ? 1 : 0);
                _Increment(LibraryStat.TracksWithLyrics, track.HasLyrics ? 1 : 0);
                _Increment(LibraryStat.TracksIdentified, track.MetadataStatus == LibraryTrackMetadataStatus.Success ? 1 : 0);
                _Increment(LibraryStat.TracksFailedToIdentify, track.MetadataStatus == LibraryTrackMetadataStatus.Failure ? 1 : 0);
                _Increment(LibraryStat.TracksAwaitingIdentification, track.MetadataStatus == LibraryTrackMetadataStatus.Pending ? 1 : 0);

                int oldstoragecount;
                // For the first track from a backend, TryGetValue leaves the count at 0, so the
                // entry becomes 1.
                _storagebackendtrackcounts.TryGetValue(track.StorageBackendId, out oldstoragecount);
                _storagebackendtrackcounts[track.StorageBackendId] = oldstoragecount + 1;

                Dictionary<long, LibraryTrack> oldfilekeys;
                if (!_tracks_by_storagebackendid_filekey.TryGetValue(track.StorageBackendId, out oldfilekeys))
                {
                    oldfilekeys = _tracks_by_storagebackendid_filekey[track.StorageBackendId] = new Dictionary<long, LibraryTrack>();
                }
                // A later track with the same backend and file key replaces the earlier one in
                // this lookup.
                oldfilekeys[track.FileKey] = track;

                SearchIndex.Add(track);
            }
            // The Compute flag covers only the analysis counters, and one track can count as both
            // awaiting analysis and analyzed.
            if ((dirtyflags & DirtyFlag.Compute_Discrete) != 0)
            {
                if (track.NeedsAnalysis)
                    _Increment(LibraryStat.TracksAwaitingAnalysis);
                if (track.AnalysisVersion != 0)
                    _Increment(LibraryStat.TracksAnalyzed);
            }
            if ((dirtyflags & DirtyFlag.Query_Discrete) != 0)
            {
                foreach (var index in _tracks_by_most_played.Values)
                    index.Add(track);

                _Increment(LibraryStat.HiddenTracks, track.IsHidden ? 1 : 0);
            }
        }

        internal void RemoveTrack(LibraryTrack track, DirtyFlag dirtyflags)
        {
            foreach (var x in _album_details_cache)
                x.OnDirty(track);
            foreach (var x in _performer_details_cache)
                x.OnDirty(track);

            if (!track.HasReferences)
                return;

            if ((dirtyflags & DirtyFlag.Load_Discrete) != 0)
            {
                _Decrement(LibraryStat.TrackCount);

                _Decrement(LibraryStat.LocalTrackCount,  track.IsLocal   ? 1 : 0);
                _Decrement(LibraryStat.TidalTrackCount,  track.IsTidal   ? 1 : 0);
                _Decrement(LibraryStat.QobuzTrackCount,  track.IsQobuz   ? 1 : 0);
                _Decrement(LibraryStat.KKBoxTrackCount,  track.IsKKBox   ? 1 : 0);

                _Decrement(LibraryStat.TracksWithExtendedMetadata, track.IsIdentified ? 1 : 0);
                _Decrement(LibraryStat.TracksWithLyrics, track.HasLyrics ? 1 : 0);
                _Decrement(LibraryStat.TracksIdentified, track.MetadataStatus == LibraryTrackMetadataStatus.Success ? 1 : 0);
                _Decrement(LibraryStat.TracksFailedToIdentify, track.MetadataStatus == LibraryTrackMetadataStatus.Failure ? 1 : 0);
                _Decrement(LibraryStat.TracksAwaitingIdentification, track.MetadataStatus == LibraryTrackMetadataStatus.Pending ? 1 : 0);

                int oldstoragecount;
                _storagebackendtrackcounts.TryGetValue(track.StorageBackendId, out oldstoragecount);
                // The backend's entry is decremented but never removed, so it can sit at zero.
                _storagebackendtrackcounts[track.StorageBackendId] = oldstoragecount - 1;

                Dictionary<long, LibraryTrack> oldfilekeys;
                if (_tracks_by_storagebackendid_filekey.TryGetValue(track.StorageBackendId, out oldfilekeys))
                    oldfilekeys.Remove(track.FileKey);

                SearchIndex.Remove(track);
            }
            if ((dirtyflags & DirtyFlag.Compute_Discrete) != 0)
            {
                if (track.NeedsAnalysis)
                    _Decrement(LibraryStat.TracksAwaitingAnalysis);
                if (track.AnalysisVersion != 0)
                    _Decrement(LibraryStat.TracksAnalyzed);
            }
            if ((dirtyflags & DirtyFlag.Query_Discrete) != 0)
            {
                foreach (var index in _tracks_by_most_played.Values)
                    index.Remove(track);

                _Decrement(LibraryStat.HiddenTracks, track.IsHidden ? 1 : 0);
            }
        }

        internal void AddPerformer(LibraryPerformer performer, DirtyFlag dirtyflags)
        {
            if (!performer.HasReferences)
                return;

            // A Various Artists performer never enters the performer set, the search index or any
            // performer counter.
            if ((dirtyflags & DirtyFlag.Load_Discrete) != 0 && !performer.IsVariousArtists)
            {
                _Increment(LibraryStat.PerformerCount);

                _Increment(LibraryStat.PerformersWithExtendedMetadata, performer.IsIdentified ? 1 : 0);
                _Increment(LibraryStat.PerformersWithImages, performer.HasImagesFalseNegativesOk() ? 1 : 0);

                SearchIndex.Add(performer);
                _performers.Add(performer);
            }
            // The Query counters also skip name-only performers. MainPerformerCount requires at
            // least one main-performer album, while MainPerformerCountIncludingHidden does not.
            if ((dirtyflags & DirtyFlag.Query_Discrete) != 0 && !performer.IsVariousArtists && !performer.IsNameOnly)
            {
                _Increment(LibraryStat.ComposerCount, performer.IsComposer ? 1 : 0);
                _Increment(LibraryStat.ClassicalComposerCount, performer.IsComposer && performer.IsClassicalComposer ? 1 : 0);

                _Increment(LibraryStat.MainPerformerCount, performer.IsMainPerformer && performer.MainPerformerAlbumCount > 0 ? 1 : 0);
                _Increment(LibraryStat.MainPerformerCountIncludingHidden, performer.IsMainPerformer ? 1 : 0);
                _Increment(LibraryStat.MainPerformersWithExtendedMetadata, (performer.IsMainPerformer && performer.IsIdentified) ? 1 : 0);
                _Increment(LibraryStat.MainPerformersWithImages, (performer.IsMainPerformer && performer.HasImagesFalseNegativesOk()) ? 1 : 0);
            }
        }

        internal void RemovePerformer(LibraryPerformer performer, DirtyFlag dirtyflags)
        {
            foreach (var x in _album_details_cache)
                x.OnDirty(performer);
            foreach (var x in _performer_details_cache)
                x.OnDirty(performer);
            // Unlike album and track removal, performer removal also dirties the work views.
            foreach (var x in _work_details_cache)
                x.OnDirty(performer);

            if (!performer.HasReferences)
                return;

            if ((dirtyflags & DirtyFlag.Load_Discrete) != 0 && !performer.IsVariousArtists)
            {
                _Decrement(LibraryStat.PerformerCount);

                _Decrement(LibraryStat.PerformersWithExtendedMetadata, performer.IsIdentified ? 1 : 0);
                _Decrement(LibraryStat.PerformersWithImages, performer.HasImagesFalseNegativesOk() ? 1 : 0);

                SearchIndex.Remove(performer);
                _performers.Remove(performer);
            }
            if ((dirtyflags & DirtyFlag.Query_Discrete) != 0 && !performer.IsVariousArtists && !performer.IsNameOnly)
            {
                _Decrement(LibraryStat.ComposerCount, performer.IsComposer ? 1 : 0);
                _Decrement(LibraryStat.ClassicalComposerCount, performer.IsComposer && performer.IsClassicalComposer ? 1 : 0);

                _Decrement(LibraryStat.MainPerformerCount, performer.IsMainPerformer && performer.MainPerformerAlbumCount > 0 ? 1 : 0);
                _Decrement(LibraryStat.MainPerformerCountIncludingHidden, performer.IsMainPerformer ? 1 : 0);
                _Decrement(LibraryStat.MainPerformersWithExtendedMetadata, (performer.IsMainPerformer && performer.IsIdentified) ? 1 : 0);
                _Decrement(LibraryStat.MainPerformersWithImages, (performer.IsMainPerformer && performer.HasImagesFalseNegativesOk()) ? 1 : 0);
            }
        }

        internal void AddWork(LibraryWork work, DirtyFlag dirtyflags)
        {
            if (!work.HasReferences)
                return;

            // Unlike the album counters, the work counters move under the Query flag, not the Load
            // flag.
            if ((dirtyflags & DirtyFlag.Load_Discrete) != 0)
            {
                SearchIndex.Add(work);
                _works.Add(work);
            }
            if ((dirtyflags & DirtyFlag.Query_Discrete) != 0)
            {
                _Increment(LibraryStat.WorkCount);
                if (work.IsHidden) _Increment(LibraryStat.HiddenWorks);
                _Increment(LibraryStat.ClassicalWorkCount, work.IsClassicalWork ? 1 : 0);
            }
        }

        internal void RemoveWork(LibraryWork work, DirtyFlag dirtyflags)
        {
            foreach (var x in _work_details_cache)
                x.OnDirty(work);

            if (!work.HasReferences)
                return;

            if ((dirtyflags & DirtyFlag.Load_Discrete) != 0)
            {
                SearchIndex.Remove(work);
                _works.Remove(work);
            }
            if ((dirtyflags & DirtyFlag.Query_Discrete) != 0)
            {
                _Decrement(LibraryStat.WorkCount);
                if (work.IsHidden) _Decrement(LibraryStat.HiddenWorks);
                _Decrement(LibraryStat.ClassicalWorkCount, work.IsClassicalWork ? 1 : 0);
            }
        }

        internal void AddPerformance(LibraryPerformance performance, DirtyFlag dirtyflags)
        {
            if (!performance.HasReferences)
                return;

            // Performances only feed a counter; they are not put in the search index or any set.
            if ((dirtyflags & DirtyFlag.Load_Discrete) != 0)
            {
                _Increment(LibraryStat.PerformanceCount);
            }
        }

        internal void RemovePerformance(LibraryPerformance performance, DirtyFlag dirtyflags)
        {
            // Work views are dirtied before the references check, as in the other Remove* hooks.
            foreach (var x in _work_details_cache)
                x.OnDirty(performance);

            if (!performance.HasReferences)
                return;

            if ((dirtyflags & DirtyFlag.Load_Discrete) != 0)
            {
                _Decrement(LibraryStat.PerformanceCount);
            }
        }

        internal void AddGenre(LibraryGenre genre, DirtyFlag dirtyflags)
        {
            if (!genre.HasReferences)
                return;

            if ((dirtyflags & DirtyFlag.Load_Discrete) != 0)
            {
                SearchIndex.Add(genre);
            }
            // On add, genre views are dirtied only under the Compute flag. RemoveGenre dirties
            // them unconditionally.
            if ((dirtyflags & DirtyFlag.Compute_Discrete) != 0)
            {
                foreach (var x in _genre_details_cache)
                    x.OnDirty(genre);
                foreach (var x in _toplevel_genres_cache)
                    x.OnDirty(genre);
            }
        }

        internal void RemoveGenre(LibraryGenre genre, DirtyFlag dirtyflags)
        {
            foreach (var x in _genre_details_cache)
                x.OnDirty(genre);
            foreach (var x in _toplevel_genres_cache)
                x.OnDirty(genre);

            if (!genre.HasReferences)
                return;

            if ((dirtyflags & DirtyFlag.Load_Discrete) != 0)
            {
                SearchIndex.Remove(genre);
            }
        }

        internal void DirtyAllGenres()
        {
            // Marks every registered genre view and top-level genre view dirty without naming a
            // specific genre.
            foreach (var x in _genre_details_cache)
                x.OnDirty();
            foreach (var x in _toplevel_genres_cache)
                x.OnDirty();
        }

        /// <summary>
        /// Tags, aux files, folders, countries, forms, periods, places and credit roles have hooks
        /// but keep no index here, so these calls change nothing.
        /// </summary>
        internal void AddTag(LibraryTag tag, DirtyFlag dirtyflags)
        {
        }

        internal void RemoveTag(LibraryTag tag, DirtyFlag dirtyflags)
        {
        }

        internal void AddAuxFile(LibraryAuxFile auxfile, DirtyFlag dirtyflags)
        {
        }

        internal void RemoveAuxFile(LibraryAuxFile auxfile, DirtyFlag dirtyflags)
        {
        }

        internal void AddFolder(LibraryFolder auxfile, DirtyFlag dirtyflags)
        {
        }

        internal void RemoveFolder(LibraryFolder auxfile, DirtyFlag dirtyflags)
        {
        }

        internal void AddLabel(LibraryLabel label, DirtyFlag dirtyflags)
        {
            // Labels only enter the search index; they have no counters and no views to dirty.
            if (!label.HasReferences)
                return;

            if ((dirtyflags & DirtyFlag.Load_Discrete) != 0)
            {
                SearchIndex.Add(label);
            }
        }

        internal void RemoveLabel(LibraryLabel label, DirtyFlag dirtyflags)
        {
            if (!label.HasReferences)
                return;

            if ((dirtyflags & DirtyFlag.Load_Discrete) != 0)
            {
                SearchIndex.Remove(label);
            }
        }

        internal void AddCountry(LibraryCountry country, DirtyFlag dirtyflags)
        {
        }

        internal void RemoveCountry(LibraryCountry country, DirtyFlag dirtyflags)
        {
        }

        internal void AddForm(LibraryForm form, DirtyFlag dirtyflags)
        {
        }

        internal void RemoveForm(LibraryForm form, DirtyFlag dirtyflags)
        {
        }

        internal void AddPeriod(LibraryPeriod period, DirtyFlag dirtyflags)
        {
        }

        internal void RemovePeriod(LibraryPeriod period, DirtyFlag dirtyflags)
        {
        }

        internal void AddPlace(LibraryPlace place, DirtyFlag dirtyflags)
        {
        }

        internal void RemovePlace(LibraryPlace place, DirtyFlag dirtyflags)
        {
        }

        internal void AddCreditRole(LibraryCreditRole creditrole, DirtyFlag dirtyflags)
        {
        }

        internal void RemoveCreditRole(LibraryCreditRole creditrole, DirtyFlag dirtyflags)
        {
        }

        // The alternate-version grouping is derived on demand from the
        // _albums index and cleared on any add/remove to the albums set.
        Dictionary<LibraryAlbum, System.Collections.Generic.HashSet<LibraryAlbum>> _alternates_ingroup;
        Dictionary<LibraryAlbum, System.Collections.Generic.HashSet<LibraryAlbum>> _alternates_all;
        /// <summary>
        /// Starts true, so the first GetAlternateVersions call builds both partitions.
        /// </summary>
        bool _alternates_dirty = true;

        static void _ForEachSourceId(LibraryAlbum a, System.Action<long> emit)
        {
            // Passes each of the album's source ids to the callback that BuildPartition supplies.
            foreach (var id in a.SourceIds) emit(id);
        }

        internal void InvalidateAlternateVersions()
        {
            // The partitions are read and reset here without locking, and both this method and
            // GetAlternateVersions call MediaThread.Check first.
            _library.State.MediaThread.Check();

            _alternates_dirty = true;
            _alternates_ingroup = null;
            _alternates_all = null;
        }

        public LibraryAlbum[] GetAlternateVersions(LibraryAlbum album, bool requireingroup)
        {
            _library.State.MediaThread.Check();

            if (_alternates_dirty)
            {
                // Two partitions of the same album set are built together from each album's
                // DuplicateOf and source ids, differing only in the final flag. Both stay cached
                // until the next invalidation.
                _alternates_ingroup = LibraryAlternateVersions.BuildPartition(
                    _albums, a => a.DuplicateOf, _ForEachSourceId, true);
                _alternates_all = LibraryAlternateVersions.BuildPartition(
                    _albums, a => a.DuplicateOf, _ForEachSourceId, false);
                _alternates_dirty = false;
            }

            // requireingroup selects the partition that was built with the flag set to true.
            var partition = requireingroup ? _alternates_ingroup : _alternates_all;

            System.Collections.Generic.HashSet<LibraryAlbum> group;
            // An album with no entry in the chosen partition gets a one-element array containing
            // itself.
            if (!partition.TryGetValue(album, out group))
                return new[] { album };

            // A new array is returned each time, so callers can change it without touching the
            // cached group.
            return group.ToArray();
        }
    }
}
