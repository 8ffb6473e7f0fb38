/*
 * Holds the library's in-memory collections, services and events, and writes a one-line memory
 * report to the log. LogMemoryReport runs the report on the media thread, posting it there when
 * called from elsewhere. LogGcMemoryReport runs it directly on the calling thread with a GC
 * snapshot. Both paths go through a guarded wrapper that logs exceptions instead of throwing them.
 * The report combines the process working set, the managed heap size, CPU use since the previous
 * report, GC figures and estimated byte costs: fixed per-entry sizes multiplied by the collection
 * counts. The constructor links the library into its API and playlist manager and clears cached
 * album image data when an image is reported missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Runtime;
using System.Runtime.Versioning;
using System.Text;
using Base;
using Zalsabex.FileSystem;
using Zalsabex.Metadata;
using Zalsabex.BitsManagement;
using Eldelin;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Broker.Music;
using Zalsabex.Broker.Transport.Music;
using g=Zalsabex.Broker.Music;
using MessagePack;
using Zalsabex.Kv;
using Eldelin.Broker.Music;

namespace Zalsabex.Broker.Music
{
    public partial class Library
    {
        /// <summary>
        /// Read with a default of false on every call, so toggling the bit changes both report
        /// entry points and IsMemoryLoggingEnabled from the next call on.
        /// </summary>
        private Bit _enableLogging = Bits.Get("zalsabex.broker.core.memory_stats");
        /// <summary>
        /// Serializes reads and writes of the GC-path CPU baseline (_gcPrevCpuTime,
        /// _gcPrevTimestamp) when snapshot reports compute CPU percentage.
        /// </summary>
        private readonly object _gcCpuLock = new object();
        /// <summary>
        /// CPU baseline for reports without a snapshot; _prevTimestamp stays 0 until the first such
        /// report, which therefore prints no cpu_pct.
        /// </summary>
        private TimeSpan _prevCpuTime;
        private long _prevTimestamp;
        /// <summary>
        /// A separate baseline for snapshot reports, so the two report paths never reset each
        /// other's measuring interval.
        /// </summary>
        private TimeSpan _gcPrevCpuTime;
        private long _gcPrevTimestamp;
        /// <summary>
        /// One builder per thread, so a media-thread report and a snapshot report running at the
        /// same time never write into the same buffer; each thread creates its builder lazily on
        /// its first report.
        /// </summary>
        [ThreadStatic]
        private static StringBuilder _sb;
        /// <summary>
        /// Bytes per mebibyte (1024 × 1024), used both as a unit threshold and as a divisor in _MB.
        /// </summary>
        private const long MB = 1048576L;

        internal bool IsMemoryLoggingEnabled
        {
            get { return _enableLogging.GetBool(false); }
        }

        /// <summary>
        /// When the caller is already on the media thread the report runs synchronously; otherwise
        /// it is posted and this method returns before anything is logged.
        /// </summary>
        internal void LogMemoryReport(string label = null)
        {
            if (!_enableLogging.GetBool(false))
                return;

            if (Environment.CurrentManagedThreadId == _state.MediaThread.ManagedThreadId)
            {
                _LogMemoryReport(label);
                return;
            }
            _state.MediaThread.Post(() => { _LogMemoryReport(label); });
        }

        /// <summary>
        /// Unlike LogMemoryReport, this never posts: the report, including the snapshot's values,
        /// is built entirely on the calling thread.
        /// </summary>
        internal void LogGcMemoryReport(GcSnapshot snap)
        {
            if (!_enableLogging.GetBool(false))
                return;
            // We are on the GC thread, so do the entire report there and
            // avoid a cross-thread handoff. The media thread may be busy
            // and we canot block the GC thread on it (memory pressure).
            _LogMemoryReport(snap);
        }

        /// <summary>
        /// Reports without a snapshot are labelled by the caller, and the label may be null, in
        /// which case no snapshot key is written.
        /// </summary>
        void _LogMemoryReport(string label)
        {
            _LogMemoryReportGuarded(label, null);
        }

        /// <summary>
        /// Snapshot reports always carry the label "gc.completed".
        /// </summary>
        void _LogMemoryReport(GcSnapshot snap)
        {
            _LogMemoryReportGuarded("gc.completed", snap);
        }

        /// <summary>
        /// Any exception escaping the report body is reduced to one info line, so a failing report
        /// never propagates into the media thread or the GC path.
        /// </summary>
        void _LogMemoryReportGuarded(string label, GcSnapshot? snap)
        {
            try
            {
                _LogMemoryReportImpl(label, snap);
            }
            catch (Exception e)
            {
                Base.Log.WriteInfo("[memory] report error: " + e.Message);
            }
        }

        /// <summary>
        /// Builds the report in sections, each with its own try/catch, so one failing section loses
        /// only its own keys and the line is still logged.
        /// </summary>
        void _LogMemoryReportImpl(string label, GcSnapshot? snap)
        {
            // The builder is reused across reports on this thread, so Clear is required; without
            // it the previous report's text would be prefixed to this one.
            var sb = _sb ?? (_sb = new StringBuilder(2048));
            sb.Clear();
            // Running total of estimated bytes from the broker objects, data structures and images
            // sections; it feeds TRACKED, UNACCOUNTED and ACCOUNTED.
            long tracked = 0;

            // The Process object is disposed at the end of the block, which releases its handle
            // after each report.
            using (var proc = Process.GetCurrentProcess())
            {
                long wsBytes = proc.WorkingSet64;
                // Passing false reads the current heap size without forcing a collection first.
                long managedBytes = GC.GetTotalMemory(false);

                double cpuPct;
                // Snapshot reports use the lock-guarded GC baseline, and all other reports use the
                // media-thread baseline; each result covers only the interval since the previous
                // report on the same path.
                if (snap != null)
                {
                    // GC thread reports — serialize so the running
                    // CPU counters cannot race with media-thread tags.
                    lock (_gcCpuLock)
                    {
                        cpuPct = _GetCpuUsagePercent(proc, ref _gcPrevCpuTime, ref _gcPrevTimestamp);
                    }
                }
                else
                {
                    // Consecutive snapshot on the media thread only.
                    cpuPct = _GetCpuUsagePercent(proc, ref _prevCpuTime, ref _prevTimestamp);
                }

                // The prefix is 8 characters, and _KV/_CountBytes add ", " only once the builder
                // exceeds 9 characters, so the first key follows directly, for example
                // "[memory]snapshot=x, cpu_pct=3.2".
                sb.Append("[memory]");
                if (label != null)
                    _KV(sb, "snapshot", label);

                // A negative value means there was no usable previous sample (first report, or
                // zero elapsed wall time), so the key is left out.
                if (cpuPct >= 0)
                    _KV(sb, "cpu_pct", $"{cpuPct:F1}");

                _KV(sb, "working_set", _MB(wsBytes));
                _KV(sb, "managed_heap", _MB(managedBytes));
                // Working set minus managed heap, clamped at 0; for example, 500MB resident with a
                // 300MB heap prints 200MB.
                _KV(sb, "unmanaged_est", _MB(Math.Max(0, wsBytes - managedBytes)));

                // Assigned in the summary; declared here so it is in scope there.
                long accounted;

                // GC figure failures are written as a separate log line rather than as a key in
                // the report, unlike the later sections.
                try
                {
                    // A snapshot carries values captured by its caller, so they describe that
                    // collection rather than the moment the report runs.
                    if (snap != null)
                    {
                        // Fresh values from the GC callback.
                        var s = snap.Value;
                        _KV(sb, "gc_index", s.Index.ToString());
                        // Written only when positive, so the usual case adds no key.
                        if (s.Skipped > 0)
                            _KV(sb, "gc_skipped", s.Skipped.ToString());
                        _KV(sb, "gc_heap", _MB(s.HeapSizeBytes));
                        _KV(sb, "gc_committed", _MB(s.TotalCommittedBytes));
                        _KV(sb, "gc_fragmented", _MB(s.FragmentedBytes));
                        _KV(sb, "gc_pause_pct", $"{s.PauseTimePercentage:F1}");
                        _KV(sb, "gc_pause_time", $"{s.TotalPauseMs}");

                        // Three keys per generation, numbered by array index; a snapshot with
                        // three generations adds gc_gen0_* through gc_gen2_*.
                        for (int i = 0; i < s.Generations.Length; i++)
                        {
                            var g = s.Generations[i];
                            _KV(sb, $"gc_gen{i}_before", _MB(g.SizeBeforeBytes));
                            _KV(sb, $"gc_gen{i}_after", _MB(g.SizeAfterBytes));
                            _KV(sb, $"gc_gen{i}_frag", _MB(g.FragmentationAfterBytes));
                        }
                    }
                    else
                    {
                        // Without a snapshot, the runtime's information about the most recent
                        // collection is used instead, with fewer fields.
                        var gcInfo = GC.GetGCMemoryInfo();
                        _KV(sb, "gc_heap", _MB(gcInfo.HeapSizeBytes));
                        _KV(sb, "gc_committed", _MB(gcInfo.TotalCommittedBytes));
                        _KV(sb, "gc_fragmented", _MB(gcInfo.FragmentedBytes));
                    }
                }
                catch (Exception e)
                {
                    Base.Log.WriteInfo("[memory] error: " + e.Message);
                }

                // Estimates come from collection counts times fixed per-entry sizes, not from
                // measuring objects, so they drift as object layouts change.
                try
                {
                    // ===== BROKER OBJECTS =====
                    int nTracks = _tracks.Count + _servicetracks.Count;
                    // Tracks and albums include their service-side collections, so the service
                    // entries are counted and costed at the same rates.
                    int nAlbums = _albums.Count + _servicealbums.Count;
                    int nPerformers = _performers.Count;
                    int nWorks = _works.Count;
                    int nPerformances = _performances.Count;
                    int nAuxFiles = _auxfiles.Count;
                    int nGenres = _genres.Count;
                    int nLabels = _labels.Count;
                    int nFolders = _folders.Count;

                    // Fixed per-object estimates; for example, 10,000 tracks × 1980 = 19,800,000
                    // bytes, which _MB prints as "18.9MB".
                    long bTracks = nTracks * 1980L;
                    long bAlbums = nAlbums * 2000L;
                    long bPerformers = nPerformers * 1300L;
                    long bWorks = nWorks * 600L;
                    long bPerformances = nPerformances * 400L;
                    long bAuxFiles = nAuxFiles * 400L;
                    long bFolders = nFolders * 400L;

                    long brokerObjectsEst = bTracks + bAlbums + bPerformers + bWorks + bPerformances +
                                            bAuxFiles + bFolders;

                    _CountBytes(sb, "tracks", nTracks, bTracks);
                    _CountBytes(sb, "albums", nAlbums, bAlbums);
                    _CountBytes(sb, "performers", nPerformers, bPerformers);
                    _CountBytes(sb, "works", nWorks, bWorks);
                    _CountBytes(sb, "performances", nPerformances, bPerformances);
                    _CountBytes(sb, "auxfiles", nAuxFiles, bAuxFiles);
                    _CountBytes(sb, "folders", nFolders, bFolders);
                    // Genres and labels get zero bytes, so only their counts appear and they add
                    // nothing to the total.
                    _CountBytes(sb, "genres", nGenres, 0);
                    _CountBytes(sb, "labels", nLabels, 0);

                    _KV(sb, "objects_total", _MB(brokerObjectsEst));
                    // Added before the data-structure estimates, so a failure further down this
                    // block still leaves the object estimate in TRACKED.
                    tracked += brokerObjectsEst;

                    // ===== BROKER DATA STUCTUTRES =====
                    long totalObjects =
                        nTracks + nAlbums + nPerformers + nWorks + nPerformances + nAuxFiles + nGenres + nLabels + nFolders +
                        _places.Count + _periods.Count + _forms.Count + _creditroles.Count + _countries.Count;

                    // 24 bytes per entry across every primary collection, including places,
                    // periods, forms, credit roles and countries, plus a fixed 1224; for example,
                    // 1,000 entries give 25,224 bytes, printed as "24KB".
                    long primaryDictsEst = totalObjects * 24L + 1224L;

                    long multiCount = _tracks_by_recording.Count +
                                     _tracks_by_roonid.Count +
                                     _albums_by_roonid.Count +
                                     _imagetoalbum.Count +
                                     _inverse_userisduplicateof.Count +
                                     _clumping_invalidation_primary.Count +
                                     _clumping_invalidation_secondary.Count +
                                     _clumping_invalidation_auxfiles.Count;

                    // 48 bytes per counted entry across the multi-value indexes.
                    long multiDictsEst = multiCount * 48L;

                    long mappingsCount = _performer_mappings.Count +
                                        _performer_mappings_inv.Count +
                                        _performer_dependencies.Count +
                                        _work_mappings.Count +
                                        _work_mappings_inv.Count +
                                        _work_dependencies.Count;

                    // Forward and inverse mapping tables plus both dependency tables, at 64 bytes
                    // per counted entry.
                    long mappingsEst = mappingsCount * 64L;
                    int dedupeCount = _deduper.Count;

                    // 64 bytes per deduplicated string entry.
                    long dedupeEst = dedupeCount * 64L;

                    int profileCount = _profile_rating_data.Count +
                                        _profile_favoriteban_data.Count +
                                        _profile_listenlater_data.Count +
                                        _profile_plays.Count;

                    // Profile tables are costed at 48 bytes per keyed entry; the array values
                    // themselves are not sized.
                    long profileEst = profileCount * 48L;
                    long brokerDataStructuresEst = primaryDictsEst + multiDictsEst + mappingsEst + dedupeEst + profileEst;

                    // The long counts are narrowed to int only for display here.
                    _CountBytes(sb, "dicts.primary", (int)totalObjects, primaryDictsEst);
                    _CountBytes(sb, "dicts.multi", (int)multiCount, multiDictsEst);
                    _CountBytes(sb, "dicts.mappings", (int)mappingsCount, mappingsEst);
                    _CountBytes(sb, "dicts.deduper", dedupeCount, dedupeEst);
                    _CountBytes(sb, "dicts.profile", (int)profileCount, profileEst);
                    _KV(sb, "dicts_total", _MB(brokerDataStructuresEst));
                    tracked += brokerDataStructuresEst;
                }
                catch (Exception e)
                {
                    // On failure the error text becomes a key in the report, and whatever was
                    // already added to tracked stays.
                    _KV(sb, "objects.error", e.Message);
                }

                // ===== LEVELDB =====
                try
                {
                    // On-disk size only; a null size prints "-1MiB", and nothing is added to
                    // tracked because this is not memory.
                    if (_brokerdb != null)
                        _KV(sb, "leveldb.disk", $"{_brokerdb.BrokerDatabaseSizeMb ?? -1}MiB");
                }
                catch (Exception e)
                {
                    _KV(sb, "leveldb.error", e.Message);
                }

                // ===== IMAGES =====
                try
                {
                    // A missing image collection counts as zero images; each image in memory is
                    // costed at 136 bytes.
                    int nImagesInMemory = _images?.InMemoryImageCount ?? 0;
                    long bImagesEst = nImagesInMemory * 136L;
                    _CountBytes(sb, "images", nImagesInMemory, bImagesEst);
                    tracked += bImagesEst;
                }
                catch (Exception e)
                {
                    _KV(sb, "images.error", e.Message);
                }

                // ===== SUMMARY =====
                accounted = (managedBytes > 0) ? (tracked * 100 / managedBytes) : 0;
                _KV(sb, "TRACKED", _MB(tracked));

                // When estimates exceed the managed heap the difference is negative, and _MB
                // prints "n/a".
                _KV(sb, "UNACCOUNTED", _MB(managedBytes - tracked));
                _KV(sb, "ACCOUNTED", $"{accounted}%");

                // The whole report goes out as a single info line.
                Base.Log.WriteInfo(sb.ToString());
            }
        }

        /// <summary>
        /// Percentage of total machine capacity: CPU time used divided by wall time × processor
        /// count. For example, 400ms of CPU over 1000ms on 4 cores gives 400 / 4000 × 100 = 10. The
        /// baseline is updated by ref on every call, including the first, which returns -1.
        /// </summary>
        double _GetCpuUsagePercent(Process proc, ref TimeSpan prevCpuTime, ref long prevTimestamp)
        {
            TimeSpan cpuTime = proc.TotalProcessorTime;
            long now = Stopwatch.GetTimestamp();
            double cpuPct = -1;
            if (prevTimestamp != 0)
            {
                double cpuMs = (cpuTime - prevCpuTime).TotalMilliseconds;
                // Converts Stopwatch ticks to milliseconds through Stopwatch.Frequency, so the
                // result does not depend on the timer's resolution.
                double wallMs = (now - prevTimestamp) * 1000.0 / Stopwatch.Frequency;
                if (wallMs > 0)
                    cpuPct = cpuMs / (wallMs * Environment.ProcessorCount) * 100.0;
            }
            prevCpuTime = cpuTime;
            prevTimestamp = now;
            return cpuPct;
        }

        /// <summary>
        /// Appends "key=value", preceded by ", " once the builder holds more than the "[memory]"
        /// prefix and one character.
        /// </summary>
        static void _KV(StringBuilder sb, string key, string value)
        {
            if (sb.Length > 9)
                sb.Append(", ");
            sb.Append(key);
            sb.Append('=');
            sb.Append(value);
        }

        /// <summary>
        /// Appends "key=count" and adds " (size)" only when bytes is positive, so a zero-byte entry
        /// shows the count alone.
        /// </summary>
        static void _CountBytes(StringBuilder sb, string key, int count, long bytes)
        {
            if (sb.Length > 9)
                sb.Append(", ");
            sb.Append(key);
            sb.Append('=');
            sb.Append(count);
            if (bytes > 0)
            {
                sb.Append(" (");
                sb.Append(_MB(bytes));
                sb.Append(')');
            }
        }

        /// <summary>
        /// Negative gives "n/a"; at least 100MiB gives whole MB (157,286,400 → "150MB"); at least
        /// 1MiB gives one decimal (1,572,864 → "1.5MB"); at least 1024 gives whole KB, truncated;
        /// anything below prints as raw bytes.
        /// </summary>
        static string _MB(long bytes)
        {
            if (bytes < 0)
                return "n/a";
            if (bytes >= 100 * MB)
                return $"{bytes / MB}MB";
            if (bytes >= MB)
                return $"{bytes / (double)MB:F1}MB";
            if (bytes >= 1024)
                return $"{bytes / 1024}KB";
            return $"{bytes}B";
        }

        /// <summary>
        /// Per-profile data is stored as arrays under long keys; the report counts the keys of four
        /// of these tables.
        /// </summary>
        private readonly Dictionary<long, LibraryProfileRatingData[]> _profile_rating_data = new Dictionary<long,LibraryProfileRatingData[]>();
        private readonly Dictionary<long, LibraryProfileFavoriteBanData[]> _profile_favoriteban_data = new Dictionary<long,LibraryProfileFavoriteBanData[]>();
        private readonly Dictionary<FolderKey, LibraryProfileFavoriteBanData[]> _folder_favoriteban_data = new Dictionary<FolderKey, LibraryProfileFavoriteBanData[]>();
        private readonly Dictionary<long, LibraryProfileListenLaterData[]> _profile_listenlater_data = new Dictionary<long, LibraryProfileListenLaterData[]>();
        private readonly Dictionary<long, LibraryProfileDiscoveryStripData[]> _profile_discoverystrip_data = new Dictionary<long,LibraryProfileDiscoveryStripData[]>();
        private readonly Dictionary<long, LibraryProfileLastPlay[]> _profile_plays = new Dictionary<long, LibraryProfileLastPlay[]>();
        private readonly Dictionary<Guid, int> _profile_playcount = new Dictionary<Guid,int>();
        private readonly Dictionary<long, LibraryPerformer> _performers = new Dictionary<long,LibraryPerformer>();
        private readonly Dictionary<long, LibraryAlbum> _albums = new Dictionary<long, LibraryAlbum>();
        private readonly HashSet<LibraryAlbum> _recentlyAddedAlbums = new HashSet<LibraryAlbum>();
        internal readonly Dictionary<long, LibraryTrack> _tracks = new Dictionary<long, LibraryTrack>();
        /// <summary>
        /// Service tracks and albums are kept apart from the local ones but are costed together
        /// with them in the memory report.
        /// </summary>
        private readonly Dictionary<long, LibraryTrack> _servicetracks = new Dictionary<long, LibraryTrack>();
        private readonly MultiDictionary<long, LibraryAlbum> _servicealbums = new MultiDictionary<long, LibraryAlbum>();
        private readonly Dictionary<long, LibraryPerformance> _performances = new Dictionary<long, LibraryPerformance>();
        private readonly Dictionary<long, LibraryWork> _works = new Dictionary<long, LibraryWork>();
        /// <summary>
        /// Uses LibraryGenre.NameComparer, so two names that comparer treats as equal share one
        /// entry.
        /// </summary>
        private readonly Dictionary<string, LibraryGenre> _genres = new Dictionary<string,LibraryGenre>(LibraryGenre.NameComparer);
        private readonly Dictionary<string, LibraryLabel> _labels = new Dictionary<string,LibraryLabel>();
        private readonly Dictionary<string, LibraryCountry> _countries = new Dictionary<string, LibraryCountry>();
        private readonly Dictionary<FolderKey, LibraryFolder> _folders = new Dictionary<FolderKey,LibraryFolder>();
        private readonly Dictionary<SkippedFileKey, SkippedFile> _skippedfiles = new Dictionary<SkippedFileKey, SkippedFile>();
        private readonly Dictionary<string, LibraryPlace> _places = new Dictionary<string,LibraryPlace>();
        private readonly Dictionary<string, LibraryPeriod> _periods = new Dictionary<string,LibraryPeriod>();
        private readonly Dictionary<string, LibraryForm> _forms = new Dictionary<string,LibraryForm>();
        private readonly Dictionary<string, LibraryCreditRole> _creditroles = new Dictionary<string,LibraryCreditRole>();
        private readonly QueryManager _querymanager = new QueryManager(true, true);
        private readonly SharedQueryCache _sharedqueries = new SharedQueryCache();
        private readonly Dictionary<Guid, LibraryProfileHistory> _historycache = new Dictionary<Guid, LibraryProfileHistory>();
        internal readonly Dictionary<long, LibraryAuxFile> _auxfiles = new Dictionary<long, LibraryAuxFile>();
        private readonly MultiDictionary<long, LibraryAlbum> _inverse_userisduplicateof = new MultiDictionary<long, LibraryAlbum>();
        private readonly MultiDictionary< long, LibraryAlbum> _imagetoalbum = new MultiDictionary<long, LibraryAlbum>();
        private readonly MultiDictionary<long, LibraryTrack> _tracks_by_recording = new MultiDictionary<long, LibraryTrack>();
        private readonly MultiDictionary<long, LibraryTrack> _tracks_by_roonid = new MultiDictionary<long, LibraryTrack>();
        private readonly MultiDictionary<long, LibraryAlbum> _albums_by_roonid = new MultiDictionary<long, LibraryAlbum>();
        /// <summary>
        /// Maps each string to the instance first registered through Dedupe; the value is the
        /// canonical instance handed back on later lookups.
        /// </summary>
        internal readonly Dictionary<string, string> _deduper = new Dictionary<string,string>();
        /// <summary>
        /// Indexes keyed by SHA1Hash; these are counted among the multi-value indexes in the memory
        /// report.
        /// </summary>
        internal readonly MultiDictionary<SHA1Hash, LibraryTrack> _clumping_invalidation_primary = new MultiDictionary<SHA1Hash,LibraryTrack>();
        internal readonly MultiDictionary<SHA1Hash, LibraryTrack> _clumping_invalidation_secondary = new MultiDictionary<SHA1Hash, LibraryTrack>();
        internal readonly MultiDictionary<SHA1Hash, LibraryAuxFile> _clumping_invalidation_auxfiles = new MultiDictionary<SHA1Hash, LibraryAuxFile>();
        /// <summary>
        /// Each mapping table has an inverse; the report counts forward, inverse and dependency
        /// tables together.
        /// </summary>
        internal readonly MultiValueDictionary<long, PerformerMapping> _performer_mappings = new MultiValueDictionary<long, PerformerMapping>();
        internal readonly MultiValueDictionary<long, PerformerMapping> _performer_mappings_inv = new MultiValueDictionary<long, PerformerMapping>();
        internal readonly MultiValueDictionary<long, long> _performer_dependencies = new MultiValueDictionary<long, long>();
        internal readonly MultiValueDictionary<long, WorkMapping> _work_mappings = new MultiValueDictionary<long, WorkMapping>();
        internal readonly MultiValueDictionary<long, WorkMapping> _work_mappings_inv = new MultiValueDictionary<long, WorkMapping>();
        internal readonly MultiValueDictionary<long, long> _work_dependencies = new MultiValueDictionary<long, long>();
        internal readonly MultiDictionary<WorkMergeKey, LibraryWork> _works_by_mergekey = new MultiDictionary<WorkMergeKey, LibraryWork>();
        internal readonly MultiDictionary<LibraryWork, LibraryPerformance> _performances_by_work = new MultiDictionary<LibraryWork, LibraryPerformance>();

        private bool _is_initial_load = true;
        public bool IsInitialLoad { get { return _is_initial_load; } }

        /// <summary>
        /// Starts true, so CheckForLoadFailure throws until something sets this to false.
        /// </summary>
        private bool _load_failed = true;

        private int _qeury_endmutation_loops = 2000;
        private List<QueryPerformanceSimulator> _query_simulations = new List<QueryPerformanceSimulator>();
        private List<QueryPerformanceParams> _query_simulation_params_queue = new List<QueryPerformanceParams>();
        private Bit _bit_profile_duplicate_objects = Bits.Get("zalsabex.broker.core.trace_for_duplicates_objects");
        private bool _query_simulation_init_done = false;
        private bool _query_simulation_needs_cleaning = false;

        public bool BitProfileDuplicateObjectsEnabled { get { return _bit_profile_duplicate_objects.GetBool(false); } }

        private bool _upgrading = false;

        /// <summary>
        /// Read with a default of true when an image is reported missing, so clearing stays on
        /// unless the bit turns it off.
        /// </summary>
        private Bit _bit_clear_album_image_on_404 = Bits.Get("zalsabex.broker.core.clear_album_image_on_404");

        private DateTime _last_library_stats_log = DateTime.MinValue;
        #region Globals
        private HashSet<long> _visited_mapping_performers = new HashSet<long>();
        private HashSet<long> _visited_mapping_works = new HashSet<long>();
        #endregion

        private readonly Dictionary<ClumpingPerformerKey, Sooid> _clumping_performer_cache = new Dictionary<ClumpingPerformerKey, Sooid>();

        public LibraryApi LibraryApi
        {
            get { return _api; }
        }
        private readonly LibraryApi _api;

        internal IPlaylistManager PlaylistManager
        {
            get { return _playlistapi; }
        }
        private readonly IPlaylistManager _playlistapi;

        private bool _all_credit_roles_loaded = false;

        /// <summary>
        /// Sets back-references on the API and playlist manager before subscribing to
        /// ImageNotFound; images, api and playlistapi are dereferenced here, so none may be null.
        /// </summary>
        public Library(State state, ImageCollection images, Zalsabex.Broker.Transport.Music.PlaybackManager playbackmanager, LibraryApi api, IPlaylistManager playlistapi)
        {
            _state = state;
            _images = images;
            _playbackmanager = playbackmanager;
            _api = api;
            _playlistapi = playlistapi;

            _api.Library = this;
            _playlistapi.Library = this;

            _images.ImageNotFound += ev_imagenotfound;
        }

        /// <summary>
        /// For each album using the image, looks up its local album record, then that record's
        /// metadata album, nulls the UserData on that message and passes it to UpdateAlbum. Albums
        /// where either lookup fails are only logged.
        /// </summary>
        void ev_imagenotfound(long imageid)
        {
            // The image has not been found.
            // We can clear the cached image value on all the Album objects using it.

            Log.WriteTrace("[library] Image {0} not found", imageid);

            if (_bit_clear_album_image_on_404.GetBool(true))
            {
                foreach (var a in GetAlbumsByImageId(imageid))
                {
                    bool clearedImageData = false;
                    Sooid ssid = TinySooid.Get(a.AlbumId);
                    MusicDb.LocalAlbum localalbum;
                    if (_db.TryGetValue(ssid, out localalbum, true))
                    {
                        // Without a metadata album id there is nothing to clear, and the album is
                        // logged as not cleared.
                        if (localalbum.MetadataAlbumId != null)
                        {
                            Eldelin.Msg.Metadata.Album msg;
                            if (_db.TryGetValue(localalbum.MetadataAlbumId.Value, out msg, true))
                            {
                                // clear
                                msg.UserData = null;
                                UpdateAlbum(null, msg);
                                clearedImageData = true;
                            }
                        }
                    }

                    Log.WriteTrace("[library]     {0} {1}", clearedImageData ? "clearing metadata image cache for" : "could not clear metadata image cache for", a);
                }
            }
        }

        /// <summary>
        /// Throws InvalidOperationException while the load-failed flag is set.
        /// </summary>
        private void CheckForLoadFailure()
        {
            if (_load_failed)
                throw new InvalidOperationException("broker db load previously failed. refusing to continue");
        }

        internal Slurp Slurp
        {
            get { return _slurp; }

        }
        internal State State { get { return _state; } }
        private readonly State _state;

        internal MusicStorageManager StorageManager { get { return _storagemanager; } }
        private MusicStorageManager _storagemanager;

        internal Zalsabex.Broker.Transport.Music.PlaybackManager PlaybackManager
        {
            get { return _playbackmanager; }
        }
        private readonly Zalsabex.Broker.Transport.Music.PlaybackManager _playbackmanager;

        private readonly ImageCollection _images;

        bool _recentlyAddedSeeded;
        const int RecentlyAddedWindowDays = 45;

        private long _library_endmutations_since_stats = 0;
        private const int SIMULATIONS_PER_GROUP = 50;

        private LibraryMutationEnv _env;

        internal LibraryMutationEnv Env { get { return _env ; } }
        private LibraryIndex _index;

        internal LibraryIndex Index { get { return _index; } }

        internal GenreHierarchy GenreHierarchy { get { return _genrehierarchy; } }
        private GenreHierarchy _genrehierarchy;

        internal GenreMappings GenreMappings { get { return _genremappings; } }
        private GenreMappings _genremappings;

        private Slurp _slurp;

        private LibraryTagManager _tagmanager;
        public LibraryTagManager TagManager
        {
            get { return _tagmanager; }
        }

        internal ProfileDb ProfileDb { get { return _profiledb; } }
        private ProfileDb _profiledb;

        /// <summary>
        /// Returns the dictionary's live value view, so enumerating it while _historycache changes
        /// throws.
        /// </summary>
        internal IEnumerable<LibraryProfileHistory> HistoryCache
        {
            get { return _historycache.Values; }
        }

        internal MusicDatabase Database { get { return _db; } }
        private MusicDatabase _db;
        private Database _brokerdb;

        internal ImageCollection Images
        {
            get { return _images; }
        }

        internal PlaylistDb PlaylistDb { get { return _playlistdb; } }
        private PlaylistDb _playlistdb;

        internal LibrarySettings Settings { get { return _settings; } }
        private LibrarySettings _settings;

        internal QueryManager QueryManager { get { return _querymanager; } }
        internal SharedQueryCache SharedQueries { get { return _sharedqueries; } }
        internal Identification Identification { get { return _identification; } }
        private Identification _identification;

        internal UpdateMetadata UpdateMetadata { get { return _updatemetadata; } }
        private UpdateMetadata _updatemetadata;
        private LibraryAdditionalImages _additionalimages;
        internal LibraryAdditionalImages AdditionalImages { get { return _additionalimages; } }
        private LibraryAnalysis _analysis;
        internal LibraryAnalysis Analysis { get { return _analysis; } }
        private LibraryReTagExtract _retagextract;
        internal LibraryReTagExtract ReTagExtract { get { return _retagextract; } }
        private LibraryFolderImages _folderimages;
        internal LibraryFolderImages FolderImages { get { return _folderimages; } }

        private LibraryPhase0Census _phase0census;
        private LibraryPhase2Census _phase2census;
        internal Zalsabex.Metadata.Proxy LegacyMetadataProxy { get { return _legacymdproxy; } }
        private Zalsabex.Metadata.Proxy _legacymdproxy;

        // The content languages a client last asked mixes in (LibraryApi.GetMixes); null until one
        // does, and the discover service then applies no language preference.
        internal IList<string> _ContentLanguagePreferences;

        internal LibraryTasteSummary TasteSummary { get { return _tastesummary; } }
        private LibraryTasteSummary _tastesummary;

        private MobileSyncManager _mobilesyncmanager;

        public MobileSyncManager MobileSyncManager
        {
            get { return _mobilesyncmanager; }
        }

        private LibraryYearInSound _yearinsound;

        #region Events

        public event Action<Library> PlaysDeleted;
        public event Action<Library, Play> PlayRecorded;
        public event Action<Library, Recent> RecentRecorded;
        public event Action<Library, Guid, long> RecentDeleted;

        #endregion Events

        #region Identity and Mapping
        /// <summary>
        /// Looks up the canonical instance without registering the input, so an unseen string comes
        /// back as itself and is not remembered.
        /// </summary>
        public string DedupeNoPersist(string s)
        {
            if (s == null) return null;
            if (_deduper.TryGetValue(s, out var deduped))
                return deduped;
            return s;
        }

        /// <summary>
        /// Registers the first instance seen, so a later equal string returns that first instance;
        /// for example, two separate "Rock" strings both resolve to the first one. Null returns
        /// null before the dictionary is touched, which would reject a null key.
        /// </summary>
        public string Dedupe(string s)
        {
            if (s == null) return null;
            if (_deduper.TryGetValue(s, out var deduped))
                return deduped;

            _deduper[s] = s;

            return s;
        }

        /// <summary>
        /// Returns false when no lyrics record exists under the id, which matches a record without
        /// LRC.
        /// </summary>
        public bool HasLRC(long lyricsid)
        {
            LyricsLiteData ll;
            if (_db.TryGetValue(lyricsid, out ll))
            {
                return ll.HasLRC;
            }
            return false;
        }

        /// <summary>
        /// The stored lyrics for an id as the API gives them, with the copyright of the account's
        /// country; null when the database has no lyrics under that id.
        /// </summary>
        public Api.Lyrics GetLyricsById(long lyricsid)
        {
            LyricsData lyrics;
            if (!_db.TryGetValue(lyricsid, out lyrics))
            {
                return null;
            }
            string author, publisher;
            // With no signed-in account the ISO code is null, and GetCopyright receives null.
            var iso = _state.Accounts.Account == null ? null : _state.Accounts.Account.Country2ISO;
            lyrics.GetCopyright(iso, out author, out publisher);
            return new Api.Lyrics
            {
                LyricsSooid = TinySooid.Get(lyrics.LyricsId),
                Text = lyrics.Text,
                LRC = lyrics.LRC,
                Author = author,
                Publisher = publisher,
            };
        }
        #endregion
    }
}
