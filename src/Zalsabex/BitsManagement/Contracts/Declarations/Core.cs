/*
 * Declares the broker's typed setting groups ("bits"). Each interface extends ITypedBitGroup,
 * carries a dotted BitGroup key, and exposes one property per setting. Most properties are C#
 * default interface members whose expression body returns the built-in default. Attributes on them
 * attach the description, unit, clamp range, explicit key path or generation label. The few
 * object-typed properties have no body and give their default only as JSON text. Default interface
 * members are not inherited by implementing classes, so these values must be read through the
 * interface type; the file holds no state and no logic beyond these constants.
 */
using System;

namespace Zalsabex.BitsManagement.Contracts.Declarations
{
     /// <summary>
     /// Core group, the largest set of broker settings in this file. The two Tombstone attributes
     /// hold snake_case key strings that are attached to the interface rather than to any member.
     /// Renaming or removing a member therefore leaves them unchanged, and adding a member does not
     /// remove them.
     /// </summary>
     [BitGroup("zalsabex.broker.core")]
        [Tombstone("background_work_scheduling_past_due_days")]
        [Tombstone("playlist_track_query_update_ms")]
        public interface ICoreBits : ITypedBitGroup
        {
            /// <summary>
            /// This member has no default body, so every type that implements the interface must
            /// supply it. Its declared default exists only as the JSON text below, a six-element
            /// string array. Because it is typed as object, a caller must cast or convert it before
            /// using it as a list.
            /// </summary>
            [Bit("Zalsabex reports an incompatible version if both core and remote have update tracks in this list, and they have different track names.")]
            [DefaultJson("[\"alpha\",\"beta\",\"stable\",\"production\",\"production1x\",\"earlyaccess\"]")]
            object StrictBranchnameCheckingList { get; }

            /// <summary>
            /// Also abstract and object-typed. Its JSON default is an empty array, so under the
            /// default no branch name is listed.
            /// </summary>
            [Bit("this blocks cores from connecting to remotes that are on branches in the list.")]
            [DefaultJson("[]")]
            object BlockedBranchnameList { get; }

            /// <summary>
            /// A plain string; nothing here parses or validates it, so a value in the wrong form is
            /// not rejected at this point. Read as hour and minute, the defaults "1:00" here and
            /// "5:00" below span four hours.
            /// </summary>
            [Bit("ZALSABEX-10142: specify the default time window start for background updates. You can input in the format of \"HH:MM:SS\". For example, \"23:10:15\" will mean 11 PM 10 Minute and 15 seconds")]
            public string BackgroundWorkSchedulingStartDefault => "1:00";

            /// <summary>
            /// Paired with the start default above. Nothing in this interface checks that the end
            /// comes after the start.
            /// </summary>
            [Bit("ZALSABEX-10142: specify the default time window end for background updates. You can input in the format of \"HH:MM:SS\". For example, \"23:10:15\" will mean 11 PM 10 Minute and 15 seconds")]
            public string BackgroundWorkSchedulingEndDefault => "5:00";

            /// <summary>
            /// Clamp(0) gives only a lower bound, with no upper one. If the default window above is
            /// read as four hours (240 minutes), the default of 30 minutes is one eighth of it.
            /// </summary>
            [Bit("Determine the number of minutes that the Zalsabex server must be running during the background work time window to record a successful run.")]
            [Clamp(0)]
            [Unit("minutes")]
            public int BgworkSuccessDurationMinutes => 30;

            /// <summary>
            /// A flag with no unit or clamp. The default keeps the debounce on.
            /// </summary>
            [Bit("[INFERRED] Keep a finished background operation on the list for a short time before removing it. If an operation with the same key begins again in that time, it replaces the old entry with no gap. All pending removals happen about one second after the most recent operation ends. Read once when the core starts.")]
            public bool DebounceBackgroundworkRemoval => true;

            [Bit("See ZALSABEX-5946, set to false if this causes problems")]
            public bool AudioAnalysisBandwidthOptimizations => true;

            /// <summary>
            /// The three streaming-waveform flags all carry the "prod" generation label. Under the
            /// defaults, analysis and creation for any track are on, and cloud storage (the third
            /// flag) is off.
            /// </summary>
            [Bit("Enables support of waveform for streaming tracks.")]
            [Generation("prod", Reason = "[INFERRED] The code reads the .prod path, so the rules on the original path must not carry over.")]
            public bool StreamingWaveformAnalysis => true;

            [Bit("Create waveform for tracks from streaming service")]
            [Generation("prod", Reason = "[INFERRED] The code reads the .prod path, so the rules on the original path must not carry over.")]
            public bool StreamingWaveformAnyTrack => true;

            /// <summary>
            /// This is the only one of the three streaming-waveform flags that defaults to off.
            /// </summary>
            [Bit("Enables storing waveforms for streaming service tracks to the cloud postgress")]
            [Generation("prod", Reason = "[INFERRED] The code reads the .prod path, so the rules on the original path must not carry over.")]
            public bool StreamingWaveformCloud => false;

            [Bit("if set to true, Zalsabex will cache all tinysooid values that are actually loaded from the database in a dictionary in memory.")]
            public bool CacheTinysooidLookups => true;

            /// <summary>
            /// Path sets the key text explicitly on the attribute, so renaming the property leaves
            /// that string as it is.
            /// </summary>
            [Bit("If this bit is true, then the broker will clear out a metadata-provided album image when it gets a 404 from imagecache.", Path = "clear_album_image_on_404")]
            public bool ClearAlbumImageOn404 => true;

            /// <summary>
            /// No Clamp is declared, so nothing here bounds a negative value. The default is 0.
            /// </summary>
            [Bit("Number of dirty tracks required to log the traces (to avoid spam in the log files if there are a lot of endmutations)")]
            public int DirtyTrackTracesMinimumRequired => 0;

            /// <summary>
            /// Path spells the key with a capital N in topN. Like the minimum above, this member
            /// has no Clamp, and both default to 0.
            /// </summary>
            [Bit("To help further diagnose users with frequent dirty tracks in the high numbers. 0 means disabled", Path = "dirty_track_traces_topN")]
            public int DirtyTrackTracesTopN => 0;

            /// <summary>
            /// Related to SkipUndeleteCheck further down, whose description refers to this marking.
            /// Both flags default to true.
            /// </summary>
            [Bit("[INFERRED] Mark the library as containing deleted tracks every time a library mutation applies delayed releases. While the library is marked, import looks for a matching deleted track, by file key and by file signature, and restores it instead of adding a new track. This has an effect only when the undelete check is set to skip unmarked libraries.")]
            public bool SetDeletedTracksIfDelayrelease => true;

            /// <summary>
            /// Defaults to on, so plays use the narrower compute-flag dirty unless this is turned
            /// off.
            /// </summary>
            [Bit("[INFERRED] When a play is recorded, dirty the track, its album, the album's duplicates and the album's main performers with the compute flag instead of all flags. They are recomputed and re-queried, but not removed from and added back to the library indexes. When it is off, every play does a full reload dirty.")]
            public bool UseComputeFlagForPlays => true;

            [Bit("[INFERRED] When a track's metadata has no Zalsabex recording id, use its Zalsabex track id as the recording id. This applies to metadata tracks, library track loads and stored track records. Lookups by recording id, such as radio and the playlist improver, can then match these tracks. When it is off, these tracks have no recording id.")]
            public bool UseTrackidForRecordingid => true;

            [Bit("Do not index main albums for the Various Artists performer: adding or removing a main album does nothing for that performer, so its main-album list stays empty. Various Artists is not browsable, so no artist page shows this gap. Read once when the core starts.")]
            public bool NoMainAlbumsForVariousArtists => true;

            /// <summary>
            /// Defaults to on. It depends on the library marking that
            /// SetDeletedTracksIfDelayrelease above turns on.
            /// </summary>
            [Bit("if true, the broker will skip the undeleted file check if it believes that there are no deleted files in the library.")]
            public bool SkipUndeleteCheck => true;

            /// <summary>
            /// The test-mode flag and the cache flag below both default to off.
            /// </summary>
            [Bit("enables test mode for album cache in library track focus queries.")]
            public bool LibraryTrackQueryCacheTest => false;

            [Bit("enables cache for library track focus query for track properties that are actually album properties.")]
            public bool LibraryTrackQueryUseCache => false;

            [Bit("If try, VelneNia will send aggregated query performance information to the analytics system every 5.5 to 6.5 hours.")]
            public bool EnableQueryPerfReports => false;

            /// <summary>
            /// Both members with the TraceForDuplicates prefix default to tracing off.
            /// </summary>
            [Bit("RNDOP-539 - profile for changes library endmutation and log anything that might cause duplications of objects, mainly albums")]
            public bool TraceForDuplicatesObjects => false;

            /// <summary>
            /// Unlike most numeric bits here, this one has neither a Unit nor a Clamp attribute.
            /// The default is 10.
            /// </summary>
            [Bit("RNDOP-539 - interval in which we check the endnotify in each browser query for duplicates (to avoid lag and to help save performance with the bit on)")]
            public int TraceForDuplicatesObjectsInterval => 10;

            /// <summary>
            /// One of three flags sharing the Rrd1354 prefix. Adaptive defaults to on, and
            /// CostProbe and Legacy below default to off.
            /// </summary>
            [Bit("Let sorted-filter library queries pick, on each cycle, the cheapest of incremental reconcile, base scan or full rebuild. The choice uses costs measured at run time, not a fixed threshold. When it is off, every cycle uses incremental reconcile.")]
            public bool Rrd1354Adaptive => true;

            /// <summary>
            /// Defaults to off, so the extra timing and logging, and the full membership-check
            /// queries, do not run unless this is enabled.
            /// </summary>
            [Bit("Time the Accepts checks and the reconcile that each sorted-filter query cycle already runs. Every 32 cycles, log the measured per-unit costs, the predicted against the actual cost, and how many cycles were skips, walks or scans. It also checks the query membership against a fresh query, on the second log window and then every eighth. Each check costs one full query. This feeds the offline benchmark and the adaptive cost model.")]
            public bool Rrd1354CostProbe => false;

            /// <summary>
            /// Defaults to off, so sorted-filter queries take the non-legacy path unless this is
            /// set.
            /// </summary>
            [Bit("A/B and rollback escape hatch for the sorted-filter query work. It puts sorted-filter queries on the legacy maintenance path and turns off the unfiltered fast path in the album, track, work and performer matchers. Read once when each query is constructed, so a change affects only new queries. A full rollback in practice needs a core restart.")]
            public bool Rrd1354Legacy => false;

            /// <summary>
            /// Defaults to on.
            /// </summary>
            [Bit("Give identical query requests (same criteria, profile and client sort settings) the same query instance, so each consumer does not maintain a duplicate result. The cache holds only weak references, and a shared query is cancelled only when its last consumer releases it. Checked on each lookup, so a change affects new requests at once.")]
            public bool Rrd1719ShareQueries => true;

            /// <summary>
            /// Clamp(1) makes one minute the lowest value declared. The default of 60 minutes is
            /// one hour.
            /// </summary>
            [Bit("Interval is in minutes")]
            [Clamp(1)]
            [Unit("minutes")]
            public int TasteSummaryInterval => 60;

            /// <summary>
            /// The default of 2 minutes is one thirtieth of the 60-minute TasteSummaryInterval
            /// default. Both members have the same Clamp(1) floor.
            /// </summary>
            [Bit("[INFERRED] Minimum time between pushes of a profile's taste summary to the cloud during the first four hours after the core creates that profile's summary record. After that, the normal taste summary interval applies. Values below one minute are treated as one minute.")]
            [Clamp(1)]
            [Unit("minutes")]
            public int TasteSummaryIntervalFast => 2;

            [Bit("Determines whether a customer's Zalsabex Core logs the known availability of tracks from streaming partner services (TIDAL, Qobuz, KKBox, etc)")]
            public bool LogStreamingAvailability => false;

            /// <summary>
            /// Master flag for the MaintenanceWindowGc settings that follow, which share its
            /// prefix. It defaults to off.
            /// </summary>
            [Bit("indicates whether or not to run an intentional stop-the-world GC with compaction")]
            public bool MaintenanceWindowGc => false;

            /// <summary>
            /// A free string rather than an enum, so a misspelled mode compiles without error. The
            /// default is "threshold".
            /// </summary>
            [Bit("[INFERRED] Selects when a compaction fires at window close. \"threshold\" compacts when the GC heap has grown by at least _threshold_mb above the post-load baseline. If the baseline or the current heap size cannot be read, threshold mode uses the everyn schedule for that window. \"everyn\" compacts on every Nth window close, whatever the growth (see _every_n). Both modes skip the compaction while background work is active. Any value other than \"everyn\" is treated as \"threshold\".")]
            public string MaintenanceWindowGcMode => "threshold";

            /// <summary>
            /// Clamp(1) keeps N at least 1. With the default of 1, window_counter % 1 is 0 for
            /// every counter value, so every window close qualifies.
            /// </summary>
            [Bit("[INFERRED] Compact on every Nth window-close edge (window_counter % N == 0). 1 = every window close; 3 = every third, etc. Values < 1 are clamped to 1. Used in everyn mode, and in threshold mode for a window where the baseline or the current heap size cannot be read.")]
            [Clamp(1)]
            public int MaintenanceWindowGcEveryN => 1;

            /// <summary>
            /// Unlike the members around it, this one has no Clamp attribute, so no lower bound is
            /// declared. The default of 512 MB is half a gigabyte.
            /// </summary>
            [Bit("[INFERRED] Used only in threshold mode. The amount of GC heap growth, in MB, above the post-load baseline that must accrue before a compaction is triggered. The baseline is captured once after the initial library load settles (so it measures steady-state creep, not the load spike). If the baseline or the current heap size cannot be read, the window uses the everyn schedule instead, so with _every_n at 1 it compacts at that window close.")]
            [Unit("MB")]
            public int MaintenanceWindowGcThresholdMb => 512;

            /// <summary>
            /// Clamp(0) admits zero, the special value the description assigns, while setting a
            /// floor against negatives. The default is 5 minutes.
            /// </summary>
            [Bit("Quiescence: minutes with no background-work advance before we consider the system quiet enough to compact. 0 restores the pre-RRD-3001 behaviour of gating on IsWorking (i.e. \"every queue is empty\"), which is the rollback path if the activity signal misbehaves in the field.")]
            [Clamp(0)]
            [Unit("minutes")]
            public int MaintenanceWindowGcIdleMinutes => 5;

            [Bit("Logs Memory usage of Core via [memory] category. Includes Stats such as GC Completion events, Gen sizes and mem usage of various Zalsabex components")]
            public bool MemoryStats => false;

            /// <summary>
            /// Defaults to off, so only the peak trace is drawn unless this is enabled.
            /// </summary>
            [Bit("[INFERRED] Blend the treble trace into the waveform that clients show. When it is on, a waveform that has treble data is drawn as a mix of the peak trace and the treble trace. The less the peak level varies across the track, the more weight the treble trace gets. When it is off, only the peak trace is drawn.")]
            public bool WaveformTrebleBlend => false;

            /// <summary>
            /// The default 30000 ms is thirty seconds.
            /// </summary>
            [Bit("A bit (in ms) to control the update interval of smart playlists when they are backgrounded and users are not looking at it")]
            [Unit("ms")]
            public int PlaylistTrackQueryUpdateIntervalMs => 30000;

            /// <summary>
            /// The default 300000 ms is five minutes, ten times the backgrounded interval above.
            /// Neither member has a Clamp, so nothing here keeps this value the longer of the two.
            /// </summary>
            [Bit("A bit (in ms) to control the update interval of smart playlists unconditionally even if other queries are taking a long time, it must update")]
            [Unit("ms")]
            public int PlaylistTrackQueryUpdateIntervalUnconditionalMs => 300000;

            [Bit("if true, completely disables logging from the remote connectivity testing and auto-configuration subsystem of the ARC module in the Zalsabex broker.")]
            public bool RoonmobileDisableConnecivityTrace => false;

            /// <summary>
            /// Defaults to on.
            /// </summary>
            [Bit("Enables more efficient use of announce on melvetro from the core side. Disable if it causes trouble. See also ZALSABEX-5909")]
            public bool RoonmobileMoreEfficientAnnounce => true;

            /// <summary>
            /// Defaults to off, so no CSV files are written unless this is enabled.
            /// </summary>
            [Bit("[INFERRED] If true, the broker writes one CSV of the \"smart download\" list for each profile, about one second after it initializes downloads. The files are named smart_downloads_<profile id>_<profile name>.csv, in the Temp folder of the local application data directory. Used for debugging data quality.")]
            public bool EnableMobileSmartDownloadsCsv => false;

            /// <summary>
            /// Defaults to off, the setting under which handlers compare by method and target.
            /// </summary>
            [Bit("Escape hatch: match calling-thread event handlers by delegate reference instead of by method and target. Then a handler can be removed only with the same delegate instance that was added. The -= operator makes a new delegate, so with this on, handlers are never removed and leak. Checked on each comparison.")]
            public bool CallingthreadUseReferenceequalsOnly => false;

            [Bit("Additional logging for the start of easyhttp requests, instead of just logging after they return, for investigating ZALSABEX-4062")]
            public bool ExtraEasyhttpLogging => false;

            /// <summary>
            /// Defaults to on, so the periodic search includes the unicast searches.
            /// </summary>
            [Bit("[INFERRED] In each periodic UPnP search, also send a unicast search to each address where a device was found before, or that a caller supplied as a seed address. When it is off, the periodic search is multicast only. The unicast searches at startup and for newly supplied seed addresses still occur.")]
            public bool UpnpSearchCachedIps => true;

            /// <summary>
            /// Defaults to true, which removes the zone-subscription check as the description
            /// explains.
            /// </summary>
            [Bit("[INFERRED] Process Zalsabex API transport changes whether or not a client holds a zone subscription. When zones or outputs are dirty, the core then publishes zone and output changes to subscribers and clears the dirty lists. Despite the name, true removes the zone-subscription check. When it is off, an extension that subscribes to outputs but not to zones gets no output updates.")]
            public bool RoonapiDisableUpdateTransportSubscriptionsIfSubscribed => true;

            [Bit("Fix bug on linn devices where pressing pause on IR remote advances to next track.")]
            public bool LinnIrPauseFix => false;

            /// <summary>
            /// The default 5000 ms is five seconds, ten times the 500 ms restart delay below.
            /// Neither member declares a Clamp.
            /// </summary>
            [Bit("Polling frequency for radio metadata.")]
            [Unit("ms")]
            public int LiveradioMetadataPollMilliseconds => 5000;

            /// <summary>
            /// The default 500 ms is half a second.
            /// </summary>
            [Bit("[INFERRED] Delay after an internet radio playback error before the core restarts the current stream URL or, if that URL was already retried, moves to the station's next URL. Read on each error.")]
            [Unit("ms")]
            public int LiveradioStreamRestartDelay => 500;

            [Bit("If true, free qobuz accounts will no longer have access to browse qobuz content in zalsabex")]
            public bool BlockQobuzFreeAccounts => true;

            /// <summary>
            /// Has no Unit or Clamp. The default of 1 allows one write request at a time.
            /// </summary>
            [Bit("limits the maximum number of concurrent requests to change per-user state on KKBox.")]
            public int KkboxWriteConcurrencyMax => 1;

            /// <summary>
            /// This member and every member after it in this group carry the "prod" generation
            /// label.
            /// </summary>
            [Bit("if enabled, use the newer EasyHttp backend based on .net HttpClient instead of HttpWebRequest.")]
            [Generation("prod", Reason = "[INFERRED] The code reads the .prod path, so the rules on the original path must not carry over.")]
            public bool EasyhttpUseNetHttpclientApi => false;

            [Bit("Production bit for the Zenvenex integration")]
            [Generation("prod", Reason = "[INFERRED] The code reads the .prod path, so the rules on the original path must not carry over.")]
            public bool ZenvenexEnabled => true;

            [Bit("Bit to control whether to expose the Zalsabex Open Headphones (Headphone EQ): https://issues.vendor.example/browse/ZALSABEX-9405")]
            [Generation("prod", Reason = "[INFERRED] The code reads the .prod path, so the rules on the original path must not carry over.")]
            public bool OpenHeadphonesEnabled => true;

            /// <summary>
            /// An int with no Clamp and no Unit. The default is 1000.
            /// </summary>
            [Bit("Limits folder depth for playlist folders ZALSABEX-7686")]
            [Generation("prod", Reason = "[INFERRED] The code reads the .prod path, so the rules on the original path must not carry over.")]
            public int PlaylistFolderDepthLimit => 1000;

            [Bit("Control Multi-NAT Port Forwarding code for ARC Connectivity")]
            [Generation("prod", Reason = "[INFERRED] The code reads the .prod path, so the rules on the original path must not carry over.")]
            public bool RoonmobileMultinat => true;

            /// <summary>
            /// Its Reason text mentions early-access rules, as does the one below; the other
            /// prod-labelled members here do not.
            /// </summary>
            [Bit("Production bit for daily picks prod core")]
            [Generation("prod", Reason = "[INFERRED] The code reads the .prod path, so the early-access rules on the original path must not carry over.")]
            public bool SupportsDailyPicks => true;

            [Bit("Enables Listen Later for Zalsabex broker for production")]
            [Generation("prod", Reason = "[INFERRED] The code reads the .prod path, so the early-access rules on the original path must not carry over.")]
            public bool SupportsListenLater => true;
    }

    /// <summary>
    /// A group with a single setting for backup folder migration.
    /// </summary>
    [BitGroup("zalsabex.broker.core.backup")]
        public interface ICoreBackupBits : ITypedBitGroup
        {
            /// <summary>
            /// The default of 0 turns the delay off. No Clamp is declared, so a negative value is
            /// not bounded here.
            /// </summary>
            [Bit("[INFERRED] Debug aid for backup folder migration. A blocking sleep of this many milliseconds runs before each folder entry is processed and before each directory merge in the migration. Zero turns it off. Read once at the start of each migration.")]
            [Unit("ms")]
            public int DebugDelay => 0;
        }

        [BitGroup("zalsabex.broker.core.metadata.proxy")]
        public interface IMetadataProxyBits : ITypedBitGroup
        {
            /// <summary>
            /// The unit is percent, but no Clamp limits it to the range 0 to 100. The default of 0
            /// injects no errors.
            /// </summary>
            [Bit("Causes the metadata service proxy to randomly return errors for a percentage of requests, to simulate bad network conditions")]
            [Unit("%")]
            public int NetworkDropPercent => 0;
        }

        [BitGroup("zalsabex.broker.core.mobilesync")]
        public interface IMobileSyncBits : ITypedBitGroup
        {
            /// <summary>
            /// Defaults to off.
            /// </summary>
            [Bit("Compute full cross-type tag expansion for ARC tag sync. Each explicit tag needs a walk of the whole library on the media thread, and it runs again for each tag after any library mutation. This blocked ARC requests for minutes. When it is off, the core sends no expansion and the ARC client expands tags item by item. Turn it on only after the off-thread or incremental fix is available.")]
            public bool EnableTagExpansion => false;
        }

        [BitGroup("zalsabex.broker.core.kkbox")]
        public interface ICoreKkboxBits : ITypedBitGroup
        {
            /// <summary>
            /// Defaults to on.
            /// </summary>
            [Bit("[INFERRED] When a KKBOX token refresh fails with an error other than unauthorized, move the session to the unknown-error state even if the caller did not ask for a status update, as timer refreshes do not. That state clears the access token and stops the refresh timer, so the account can reconnect cleanly when the network recovers. When it is off, these failures from timer refreshes are returned to the caller only.")]
            public bool AlwaysLogoutOnTokenRefreshFailure => true;
        }

        /// <summary>
        /// All three platform ids in this group are plain ints with the "prod" generation label.
        /// Their defaults are 10 for the high setting and -1 for the other two.
        /// </summary>
        [BitGroup("zalsabex.broker.core.zenvenex")]
        public interface ICoreZenvenexBits : ITypedBitGroup
        {
            [Bit("The platformID to be used for Zenvenex playback when the user has a high-res account tier with settings set to \"Best\" in Zalsabex.")]
            [Generation("prod", Reason = "[INFERRED] The code reads the .prod path, so the rules on the original path must not carry over.")]
            public int LosslessMenuhighPlatformid => 10;

            [Bit("The platformID to be used for Zenvenex playback when the user has a high-res account tier with settings set to \"AAC\" in Zalsabex.")]
            [Generation("prod", Reason = "[INFERRED] The code reads the .prod path, so the rules on the original path must not carry over.")]
            public int LosslessMenulowPlatformid => -1;

            [Bit("The platformId to be used for zenvenex playback when the user has a lossy-tier account.")]
            [Generation("prod", Reason = "[INFERRED] The code reads the .prod path, so the rules on the original path must not carry over.")]
            public int LossyPlatformid => -1;
        }

        [BitGroup("zalsabex.broker.core.tidal")]
        public interface ICoreTidalBits : ITypedBitGroup
        {
            /// <summary>
            /// A string passed through as it stands; nothing here checks its format.
            /// </summary>
            [Bit("Required by Tidal v2 User Feed APIs. Read from tidal.com API request header: x-tidal-client-version for latest value")]
            public string ClientVersion => "2026.1.13";

            /// <summary>
            /// This group has seven flags. Four default to on (this one, RefreshTokenAfterError,
            /// ShowRecentlyUpdatedPlaylists and UseMax) and three to off.
            /// </summary>
            [Bit("This causes us to avoid fetching playlist items if playlists did not change during TIDAL sync.")]
            public bool OptimizedPlaylistSyncing => true;

            [Bit("if true, refresh the Tidal auth token after network errors.")]
            public bool RefreshTokenAfterError => true;

            [Bit("Fetch & display HiRes playlists from Tidal v2 API")]
            public bool ShowHiresPlaylists => false;

            [Bit("ShowHide Just Updated carousel on Tidal page")]
            public bool ShowRecentlyUpdatedPlaylists => true;

            [Bit("Fetch & display additional playlists from Tidal v2 API user feed")]
            public bool ShowUserfeedPlaylists => false;

            [Bit("If true, enables Tidal Max support in the broker.")]
            public bool UseMax => true;

            /// <summary>
            /// Defaults to off, so the global featured lists stay the source unless this is
            /// enabled.
            /// </summary>
            [Bit("Fill the \"Suggested new albums for you\" and \"Recommended new tracks\" carousels from TIDAL's personalized home modules, which use the signed-in user's token. If there is no token, or the personalized call fails or comes back empty, the global featured lists are used. The bit lets this new traffic be stopped remotely, with no redeploy, if TIDAL objects to it.")]
            public bool UsePersonalizedSuggestions => false;
        }

        [BitGroup("zalsabex.broker")]
        public interface IBrokerRootBits : ITypedBitGroup
        {
            /// <summary>
            /// Abstract and object-typed like the branch lists in the core group. Its JSON default
            /// is null, so readers must handle a null value.
            /// </summary>
            [Bit("for testing trial/subscription/etc nag")]
            [DefaultJson("null")]
            public object Nagtest { get; }

            /// <summary>
            /// Defaults to on. The developer-access flag below defaults to off.
            /// </summary>
            [Bit("This bit allows uncertified zalsabex ready devices. We will start with this enabled, then flip it off after everyone has been notified.")]
            public bool AllowUncertifiedZalsabexReadyDevices => true;

            [Bit("This bit administers Zalsabex Ready developer access, which allows RR developers to see uncertified devices")]
            public bool ZalsabexReadyDeveloperAccess => false;

            /// <summary>
            /// The default is 60000 bytes per block. No Clamp is declared.
            /// </summary>
            [Bit("block size for RAAT audio transfers (in bytes)")]
            public int RaatBlockSize => 60000;

            /// <summary>
            /// A double, so fractional seconds are allowed. The default is 5 seconds.
            /// </summary>
            [Bit("RAAT buffer size in seconds")]
            public double RaatBufferSize => 5;

            /// <summary>
            /// The default of 2.25 seconds is 45% of the 5-second buffer above.
            /// </summary>
            [Bit("The number of seconds of audio data that need to be buffered before RAAT playback starts")]
            public double RaatReadyThreshold => 2.25;

            /// <summary>
            /// Defaults to on. The conditions in the description decide, endpoint by endpoint,
            /// whether FLAC is actually used.
            /// </summary>
            [Bit("Use FLAC as the wire codec for RAAT streams. It applies only to an endpoint that is not on this machine, that supports FLAC, and that is not playing DSD. The sample rate must also be in the FLAC streamable subset (below 655360 Hz, and divisible by 10 if 65536 Hz or above). In all other cases the stream uses raw PCM. Read at each endpoint setup.")]
            public bool RaatFlac => true;

            /// <summary>
            /// This debug flag and the client-debug flag below both default to off.
            /// </summary>
            [Bit("Extra debugging trace related to clock management. This is pretty nasty/abusive to the RR device--causes it to do clock sync constantly, so might break weaker devices. Be careful when using.")]
            public bool RaatSyncDebug => false;

            [Bit("[INFERRED] Turn on debug logging in the RAAT client, both the low-level protocol client and the transport client, for every RAAT connection. This is the same output as the raattrace switch, but it takes effect on a running core with no restart.")]
            public bool RaatClientDebug => false;

            [Bit("sets the url used to check for new updates")]
            public string UpdateUrl => "https://updates.vendor.example/update/";

            /// <summary>
            /// Defaults to 55000. UseRandomHttpsPort below defaults to off, so under the defaults
            /// this fixed port applies.
            /// </summary>
            [Bit("sets the default port for the https server in the broker. See also https://bits.vendor.example/bit/zalsabex.broker.use_random_https_port which overrides this if set")]
            public int DefaultHttpsPort => 55000;

            [Bit("if set, causes the broker to use a random port as the default port for the https server. Overrides https://bits.vendor.example/bit/zalsabex.broker.default_https_port if set")]
            public bool UseRandomHttpsPort => false;

            /// <summary>
            /// Clamp(0, 10 * 365) bounds the value to 0 through 3650 days, about ten years. The
            /// default of 0 is the no-vacuum value.
            /// </summary>
            [Bit("Vacuum interval for broker database. 0 means don't vacuum. Do not turn this on for anyone but QA/internal without talking to kim.")]
            [Clamp(0, 10 * 365)]
            [Unit("days")]
            public int VacuumDbIntervalDays => 0;

            /// <summary>
            /// Clamp(1, 10 * 365 * 24) bounds the value to 1 through 87600 hours. The default of
            /// 168 hours is 7 × 24.
            /// </summary>
            [Bit("Metadata update interval. Do not make it shorter for stable users without talking to alex/kim.")]
            [Clamp(1, 10 * 365 * 24)]
            [Unit("hours")]
            public int MetadataUpdateIntervalHours => 168; // one week

            /// <summary>
            /// Defaults to off, so clients keep the older share dialogs unless this is enabled.
            /// </summary>
            [Bit("[INFERRED] Tell clients that this core supports share links. The client Share action then gets a shareable URL from the sharing service for one identified track, album or artist. The client's own link-sharing bit must also be on. When it is off, clients show the older share dialogs.")]
            public bool EnableLinkSharing => false;

            [Bit("Show local remote time in broker logs")]
            public bool RemotelocaltimezoneSupported => true;

            /// <summary>
            /// Defaults to off.
            /// </summary>
            [Bit("This bit causes Zalsabex to use the development version of the devicedb. Primarily for testing purposes when updating the device database. After publishing a new database, don't forget to restart the core so it updates.")]
            public bool UseDevDevicedb => false;

            /// <summary>
            /// Defaults to off.
            /// </summary>
            [Bit("Turn on verbose logging for the Daily Picks recently-added cache: each album added or removed, and the full list when the cache is seeded. Use it to watch the cache build and compare it with the library scan it replaced. It is a bit so that this logging cannot flood a normal session.")]
            public bool DailypicksDebug => false;

            /// <summary>
            /// Carries the "prod" generation label and defaults to on.
            /// </summary>
            [Bit("https://issues.vendor.example/browse/RRD-683")]
            [Generation("prod", Reason = "[INFERRED] The code reads the .prod path, so the rules on the original path must not carry over.")]
            public bool SupportPlaylistDuplicationExclusion => true;

            /// <summary>
            /// Defaults to off, so no migration is offered unless it is enabled.
            /// </summary>
            [Bit("Offer the migration of the broker database from LevelDB to SQLite. The bit alone only offers the migration. When the bit goes off again, it stops new offers only: a consent that a user gave still migrates on this build, and a migrated install stays on SQLite.")]
            public bool SqliteMigrationEnabled => false;

            /// <summary>
            /// Defaults to off.
            /// </summary>
            [Bit("Log each work equivalence class that can merge, and the resolution of each merge claim. The faults that this log finds need a real library, not a test library.")]
            public bool WorkMergeDebug => false;
        }

        [BitGroup("zalsabex.broker.raat")]
        public interface IRaatBits : ITypedBitGroup
        {
            /// <summary>
            /// Defaults to off, so front panels show real strings.
            /// </summary>
            [Bit("Bit for testing frontpanels. This replaces front panel display strings with placeholders like ARTIST, COMPOSER, TWO_LINE_SUBTITLE, etc to make it easier to see what partners are putting where. If you are testing a RAAT device and want to see, set this true for your userid + restart your core (or force it to refresh bits using admin ui)")]
            public bool FrontpanelTest => false;
        }

        [BitGroup("zalsabex.broker.account")]
        public interface IAccountBits : ITypedBitGroup
        {
            /// <summary>
            /// Clamp(1) sets a one-second floor. The default of 300 seconds is five minutes.
            /// </summary>
            [Bit("Controls how often the account stuff is checked on the broker, like auth refresh for example")]
            [Clamp(1)]
            [Unit("s")]
            public int HeartbeatInterval => 300;

            /// <summary>
            /// The default of 3600 seconds is one hour, or twelve heartbeats at the default
            /// 300-second interval.
            /// </summary>
            [Bit("Controls how often the account auth token is checked against the cloud service on the broker")]
            [Clamp(1)]
            [Unit("s")]
            public int AuthInterval => 3600;

            /// <summary>
            /// Defaults to 30 seconds, and Clamp(1) keeps it at least one second.
            /// </summary>
            [Bit("[INFERRED] The wait before the first retry after a Core auth refresh fails. Each further failure doubles the wait, up to auth_retry_max. Each wait is moved by a random amount of up to 15% either way. The floor is the first rung of the retry ladder, not a hard minimum.")]
            [Clamp(1)]
            [Unit("s")]
            public int AuthRetryFloor => 30;

            /// <summary>
            /// Also defaults to 30 seconds, the same as the floor above, but Clamp(0) here admits
            /// zero.
            /// </summary>
            [Bit("[INFERRED] The longest wait between retries after a Core auth refresh fails. The wait starts at auth_retry_floor and doubles on each failure until it reaches this value. A value of 0 keeps every wait at the floor. A retry never moves the next refresh later, so auth_interval caps the wait whatever this value is.")]
            [Clamp(0)]
            [Unit("s")]
            public int AuthRetryMax => 30;
        }

        [BitGroup("zalsabex.broker.stats")]
        public interface IStatsBits : ITypedBitGroup
        {
            /// <summary>
            /// Defaults to off.
            /// </summary>
            [Bit("[INFERRED] ZALSABEX-10205: Sends `client.stats.memory_usage` and `core.stats.memory_usage` events up to raw events")]
            public bool MemoryUsageAnalyticsEnabled => false;
        }

        [BitGroup("zalsabex.broker.push")]
        public interface IPushBits : ITypedBitGroup
        {
            /// <summary>
            /// Defaults to off.
            /// </summary>
            [Bit("Enable faster reconnects to the push service (WebSocket connection)")]
            public bool ImmediateReconnect => false;
        }

        [BitGroup("zalsabex.broker.display2")]
        public interface IDisplay2Bits : ITypedBitGroup
        {
            /// <summary>
            /// Defaults to off.
            /// </summary>
            [Bit("To allow the VelneNia to serve up `display/2/` which is where the Samsung TV app is hosted")]
            public bool Enabled => false;
        }

        [BitGroup("zalsabex.broker.devicedb")]
        public interface IDeviceDbBits : ITypedBitGroup
        {
            /// <summary>
            /// Clamp(1) is the declared floor that keeps the back-off on. The default of 300
            /// seconds is five minutes.
            /// </summary>
            [Bit("After the core fails to fetch a device database line-art image, wait this long before it tries that image again. This back-off stops an outage of the device database host from causing a re-fetch of every product image on each device database load. That storm once reached about 15 requests a second, used up all sockets, and crashed TeldeVel. Values below one second are treated as one second, so the back-off always stays on.")]
            [Clamp(1)]
            [Unit("s")]
            public int ImageRetryCooldownSec => 300;
        }

        [BitGroup("zalsabex.broker.dottrace")]
        public interface IDotTraceBits : ITypedBitGroup
        {
            /// <summary>
            /// This is acted on only when running on ZalsabexOS. Unsetting it tears down the
            /// installed folder, so it is not just a hide switch.
            /// </summary>
            [Bit("Account/OS-scoped via the bits token; only acted on when ZalsabexOS. Set: provision (pre-fetch the dotTrace CLI). Unset: teardown (remove /zalsabex/app/dottrace)")]
            public bool Install => false;

            /// <summary>
            /// Independent of Install above; both flags default to off.
            /// </summary>
            [Bit("Whether the web-UI shows the dotTrace control plane at all.")]
            public bool EnableControl => false;
        }

        [BitGroup("zalsabex.broker.dotmemoryprofiler")]
        public interface IDotMemoryProfilerBits : ITypedBitGroup
        {
            /// <summary>
            /// Neither this member nor the interval below declares a Clamp. The first snapshot
            /// comes after the default 30 seconds.
            /// </summary>
            [Bit("Bit to control how long we wait before take the first snapshot")]
            [Unit("s")]
            public int InitialSnapshotSeconds => 30; // 30 seconds

            /// <summary>
            /// The default of 7200 seconds is 240 times the initial 30-second delay.
            /// </summary>
            [Bit("Bit to control how often we should take snapshots when users have the dotmemory profiler attached in seconds")]
            [Unit("s")]
            public int Interval => 7200; // 2 hour
        }

        [BitGroup("zalsabex.broker.appliance.sentry")]
        public interface IApplianceSentryBits : ITypedBitGroup
        {
            [Bit("[INFERRED] The Sentry DSN for VelneNia and the appliance. Not read: Sentry crash reporting was removed, so this value has no effect.")]
            public string Dsn => "https://<sentry-key>@monitoring.vendor.example/3";
        }

        [BitGroup("zalsabex.broker.ftmsi-b")]
        public interface IFtmsibBits : ITypedBitGroup
        {
            /// <summary>
            /// Path sets the key text enable_extra_logging explicitly on the attribute. The flag
            /// defaults to off.
            /// </summary>
            [Bit("Enable extra logging in the FTMSI-B classes", Path = "enable_extra_logging")]
            public bool EnableExtraLogging => false;
        }
}
