/*
 * Groups the core settings as typed properties, each an expression-bodied getter that asks
 * BitsRuntime for one full key with a default, so nothing is cached here and every read returns
 * what the runtime gives at that moment. Subscribe registers the same callback once per key and
 * bundles the handles in a CompositeSubscription, so a change to any one key runs the callback
 * without saying which key changed. Keys under deeper paths, such as the backup or messaging
 * groups, are not in this list, so their changes do not reach CoreBits subscribers even though
 * this Path is their prefix.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations
{
    /// <summary>
    /// Any property added here needs its exact key string added to Subscribe as well; otherwise
    /// reads see the new value but subscribers never hear of changes to it.
    /// </summary>
    internal sealed class CoreBits : ICoreBits, ITypedBitGroup
    {
        /// <summary>
        /// Path is the shared prefix of every key below, but the getters use full literal keys
        /// rather than building them from Path, so changing Path alone changes no key.
        /// </summary>
        public string Path => "zalsabex.broker.core";

        /// <summary>
        /// Both scheduling defaults come back as raw strings, "1:00" here and "5:00" on the next
        /// line; no parsing or validation happens in this class, so turning them into times is left
        /// to callers.
        /// </summary>
        public String BackgroundWorkSchedulingStartDefault => BitsRuntime.GetString("zalsabex.broker.core.background_work_scheduling_start_default", "1:00");
        public String BackgroundWorkSchedulingEndDefault => BitsRuntime.GetString("zalsabex.broker.core.background_work_scheduling_end_default", "5:00");
        /// <summary>
        /// Passes the range 0 to Int32.MaxValue to the clamped read, so zero lies inside the range
        /// and negatives do not; default 30.
        /// </summary>
        public Int32 BgworkSuccessDurationMinutes => BitsRuntime.GetIntClamped("zalsabex.broker.core.bgwork_success_duration_minutes", 30, 0, Int32.MaxValue);
        public Boolean DebounceBackgroundworkRemoval => BitsRuntime.GetBool("zalsabex.broker.core.debounce_backgroundwork_removal", true);
        public Boolean AudioAnalysisBandwidthOptimizations => BitsRuntime.GetBool("zalsabex.broker.core.audio_analysis_bandwidth_optimizations", true);
        /// <summary>
        /// Keys on this and the next two lines end in .prod while the property names do not; look a
        /// property up by its key, and keep the key here equal, character for character, to the one
        /// in Subscribe.
        /// </summary>
        public Boolean StreamingWaveformAnalysis => BitsRuntime.GetBool("zalsabex.broker.core.streaming_waveform_analysis.prod", true);
        public Boolean StreamingWaveformAnyTrack => BitsRuntime.GetBool("zalsabex.broker.core.streaming_waveform_any_track.prod", true);
        /// <summary>
        /// The cloud variant is the only one of the three streaming-waveform switches that defaults
        /// to false.
        /// </summary>
        public Boolean StreamingWaveformCloud => BitsRuntime.GetBool("zalsabex.broker.core.streaming_waveform_cloud.prod", false);
        public Boolean CacheTinysooidLookups => BitsRuntime.GetBool("zalsabex.broker.core.cache_tinysooid_lookups", true);
        public Boolean ClearAlbumImageOn404 => BitsRuntime.GetBool("zalsabex.broker.core.clear_album_image_on_404", true);
        /// <summary>
        /// Both dirty-track-trace integers default to 0 and use plain GetInt, so no range is passed
        /// and negative values are not excluded here.
        /// </summary>
        public Int32 DirtyTrackTracesMinimumRequired => BitsRuntime.GetInt("zalsabex.broker.core.dirty_track_traces_minimum_required", 0);
        /// <summary>
        /// The mixed-case topN spelling of this key is repeated exactly in Subscribe; keep the two
        /// in step when editing either.
        /// </summary>
        public Int32 DirtyTrackTracesTopN => BitsRuntime.GetInt("zalsabex.broker.core.dirty_track_traces_topN", 0);
        public Boolean SetDeletedTracksIfDelayrelease => BitsRuntime.GetBool("zalsabex.broker.core.set_deleted_tracks_if_delayrelease", true);
        public Boolean UseComputeFlagForPlays => BitsRuntime.GetBool("zalsabex.broker.core.use_compute_flag_for_plays", true);
        public Boolean UseTrackidForRecordingid => BitsRuntime.GetBool("zalsabex.broker.core.use_trackid_for_recordingid", true);
        public Boolean NoMainAlbumsForVariousArtists => BitsRuntime.GetBool("zalsabex.broker.core.no_main_albums_for_various_artists", true);
        public Boolean SkipUndeleteCheck => BitsRuntime.GetBool("zalsabex.broker.core.skip_undelete_check", true);
        /// <summary>
        /// The cache-test and use-cache switches are separate keys, both defaulting to false, so
        /// either can be turned on without the other.
        /// </summary>
        public Boolean LibraryTrackQueryCacheTest => BitsRuntime.GetBool("zalsabex.broker.core.library_track_query_cache_test", false);
        public Boolean LibraryTrackQueryUseCache => BitsRuntime.GetBool("zalsabex.broker.core.library_track_query_use_cache", false);
        public Boolean EnableQueryPerfReports => BitsRuntime.GetBool("zalsabex.broker.core.enable_query_perf_reports", false);
        public Boolean TraceForDuplicatesObjects => BitsRuntime.GetBool("zalsabex.broker.core.trace_for_duplicates_objects", false);
        /// <summary>
        /// Interval for duplicate-object tracing, default 10, read with plain GetInt and no bounds.
        /// </summary>
        public Int32 TraceForDuplicatesObjectsInterval => BitsRuntime.GetInt("zalsabex.broker.core.trace_for_duplicates_objects_interval", 10);
        /// <summary>
        /// Of the three related switches here, only the adaptive one defaults to true; nothing in
        /// this class stops more than one being on at once.
        /// </summary>
        public Boolean Rrd1354Adaptive => BitsRuntime.GetBool("zalsabex.broker.core.rrd1354_adaptive", true);
        public Boolean Rrd1354CostProbe => BitsRuntime.GetBool("zalsabex.broker.core.rrd1354_cost_probe", false);
        public Boolean Rrd1354Legacy => BitsRuntime.GetBool("zalsabex.broker.core.rrd1354_legacy", false);
        public Boolean Rrd1719ShareQueries => BitsRuntime.GetBool("zalsabex.broker.core.rrd1719_share_queries", true);
        /// <summary>
        /// Both taste-summary intervals pass a lower bound of 1, so unlike the bgwork duration
        /// above, zero falls outside their range; defaults are 60 and 2.
        /// </summary>
        public Int32 TasteSummaryInterval => BitsRuntime.GetIntClamped("zalsabex.broker.core.taste_summary_interval", 60, 1, Int32.MaxValue);
        public Int32 TasteSummaryIntervalFast => BitsRuntime.GetIntClamped("zalsabex.broker.core.taste_summary_interval_fast", 2, 1, Int32.MaxValue);
        public Boolean LogStreamingAvailability => BitsRuntime.GetBool("zalsabex.broker.core.log_streaming_availability", false);
        public Boolean MaintenanceWindowGc => BitsRuntime.GetBool("zalsabex.broker.core.maintenance_window_gc", false);
        /// <summary>
        /// The garbage-collection mode is free text with default "threshold"; no list of allowed
        /// modes is checked in this class.
        /// </summary>
        public String MaintenanceWindowGcMode => BitsRuntime.GetString("zalsabex.broker.core.maintenance_window_gc_mode", "threshold");
        /// <summary>
        /// Every-N is given a minimum of 1 and idle minutes a minimum of 0, while the 512 threshold
        /// between them uses plain GetInt with no range at all.
        /// </summary>
        public Int32 MaintenanceWindowGcEveryN => BitsRuntime.GetIntClamped("zalsabex.broker.core.maintenance_window_gc_every_n", 1, 1, Int32.MaxValue);
        public Int32 MaintenanceWindowGcThresholdMb => BitsRuntime.GetInt("zalsabex.broker.core.maintenance_window_gc_threshold_mb", 512);
        public Int32 MaintenanceWindowGcIdleMinutes => BitsRuntime.GetIntClamped("zalsabex.broker.core.maintenance_window_gc_idle_minutes", 5, 0, Int32.MaxValue);
        public Boolean MemoryStats => BitsRuntime.GetBool("zalsabex.broker.core.memory_stats", false);
        public Boolean WaveformTrebleBlend => BitsRuntime.GetBool("zalsabex.broker.core.waveform_treble_blend", false);
        /// <summary>
        /// The unconditional playlist query interval defaults to 300000, ten times this 30000
        /// default; both use plain GetInt with no range.
        /// </summary>
        public Int32 PlaylistTrackQueryUpdateIntervalMs => BitsRuntime.GetInt("zalsabex.broker.core.playlist_track_query_update_interval_ms", 30000);
        public Int32 PlaylistTrackQueryUpdateIntervalUnconditionalMs => BitsRuntime.GetInt("zalsabex.broker.core.playlist_track_query_update_interval_unconditional_ms", 300000);
        public Boolean RoonmobileDisableConnecivityTrace => BitsRuntime.GetBool("zalsabex.broker.core.roonmobile_disable_connecivity_trace", false);
        public Boolean RoonmobileMoreEfficientAnnounce => BitsRuntime.GetBool("zalsabex.broker.core.roonmobile_more_efficient_announce", true);
        public Boolean EnableMobileSmartDownloadsCsv => BitsRuntime.GetBool("zalsabex.broker.core.enable_mobile_smart_downloads_csv", false);
        public Boolean CallingthreadUseReferenceequalsOnly => BitsRuntime.GetBool("zalsabex.broker.core.callingthread_use_referenceequals_only", false);
        public Boolean ExtraEasyhttpLogging => BitsRuntime.GetBool("zalsabex.broker.core.extra_easyhttp_logging", false);
        public Boolean UpnpSearchCachedIps => BitsRuntime.GetBool("zalsabex.broker.core.upnp_search_cached_ips", true);
        public Boolean RoonapiDisableUpdateTransportSubscriptionsIfSubscribed => BitsRuntime.GetBool("zalsabex.broker.core.roonapi_disable_update_transport_subscriptions_if_subscribed", true);
        public Boolean LinnIrPauseFix => BitsRuntime.GetBool("zalsabex.broker.core.linn_ir_pause_fix", false);
        /// <summary>
        /// Both live-radio timing values use plain GetInt; defaults are 5000 for the metadata poll
        /// and 500 for the restart delay.
        /// </summary>
        public Int32 LiveradioMetadataPollMilliseconds => BitsRuntime.GetInt("zalsabex.broker.core.liveradio_metadata_poll_milliseconds", 5000);
        public Int32 LiveradioStreamRestartDelay => BitsRuntime.GetInt("zalsabex.broker.core.liveradio_stream_restart_delay", 500);
        public Boolean BlockQobuzFreeAccounts => BitsRuntime.GetBool("zalsabex.broker.core.block_qobuz_free_accounts", true);
        /// <summary>
        /// The write-concurrency maximum defaults to 1; no range is passed here, so any lower limit
        /// has to be applied where the value is used.
        /// </summary>
        public Int32 KkboxWriteConcurrencyMax => BitsRuntime.GetInt("zalsabex.broker.core.kkbox_write_concurrency_max", 1);
        /// <summary>
        /// List settings come back as Object: the default is made by JsonDefault from the text of a
        /// six-entry JSON array of branch names, and callers must cast or inspect the result
        /// themselves.
        /// </summary>
        public Object StrictBranchnameCheckingList => BitsRuntime.GetObject("zalsabex.broker.core.strict_branchname_checking_list", BitsRuntime.JsonDefault("[\"alpha\",\"beta\",\"stable\",\"production\",\"production1x\",\"earlyaccess\"]"));
        /// <summary>
        /// Defaults to the text of an empty JSON array; both branch-name lists use the same
        /// GetObject and JsonDefault pair.
        /// </summary>
        public Object BlockedBranchnameList => BitsRuntime.GetObject("zalsabex.broker.core.blocked_branchname_list", BitsRuntime.JsonDefault("[]"));
        /// <summary>
        /// From here to the last property every key ends in .prod, and each is repeated with that
        /// suffix in Subscribe.
        /// </summary>
        public Boolean EasyhttpUseNetHttpclientApi => BitsRuntime.GetBool("zalsabex.broker.core.easyhttp_use_net_httpclient_api.prod", false);
        public Boolean ZenvenexEnabled => BitsRuntime.GetBool("zalsabex.broker.core.zenvenex_enabled.prod", true);
        public Boolean OpenHeadphonesEnabled => BitsRuntime.GetBool("zalsabex.broker.core.open_headphones_enabled.prod", true);
        /// <summary>
        /// Folder depth limit defaults to 1000 and, unlike the clamped reads, has no range passed.
        /// </summary>
        public Int32 PlaylistFolderDepthLimit => BitsRuntime.GetInt("zalsabex.broker.core.playlist_folder_depth_limit.prod", 1000);
        public Boolean RoonmobileMultinat => BitsRuntime.GetBool("zalsabex.broker.core.roonmobile_multinat.prod", true);
        public Boolean SupportsDailyPicks => BitsRuntime.GetBool("zalsabex.broker.core.supports_daily_picks.prod", true);
        public Boolean SupportsListenLater => BitsRuntime.GetBool("zalsabex.broker.core.supports_listen_later.prod", true);

        /// <summary>
        /// Builds one raw subscription per property key, in the same order as the properties, each
        /// with the same context and callback, and returns them as a single CompositeSubscription
        /// for the caller to dispose. Each call creates a new set of handles, separate from any
        /// earlier call's.
        /// </summary>
        public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
        {
            // The null check runs before any SubscribeRaw call, so a null callback throws
            // ArgumentNullException with nothing registered.
            if (onAnyChanged == null) throw new ArgumentNullException(nameof(onAnyChanged));
            // The context argument is handed unchanged to each raw subscription; this class
            // neither uses it nor checks it for null.
            return new CompositeSubscription(new List<IDisposable>
            {
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.background_work_scheduling_start_default", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.background_work_scheduling_end_default", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.bgwork_success_duration_minutes", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.debounce_backgroundwork_removal", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.audio_analysis_bandwidth_optimizations", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.streaming_waveform_analysis.prod", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.streaming_waveform_any_track.prod", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.streaming_waveform_cloud.prod", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.cache_tinysooid_lookups", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.clear_album_image_on_404", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.dirty_track_traces_minimum_required", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.dirty_track_traces_topN", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.set_deleted_tracks_if_delayrelease", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.use_compute_flag_for_plays", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.use_trackid_for_recordingid", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.no_main_albums_for_various_artists", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.skip_undelete_check", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.library_track_query_cache_test", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.library_track_query_use_cache", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.enable_query_perf_reports", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.trace_for_duplicates_objects", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.trace_for_duplicates_objects_interval", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.rrd1354_adaptive", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.rrd1354_cost_probe", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.rrd1354_legacy", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.rrd1719_share_queries", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.taste_summary_interval", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.taste_summary_interval_fast", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.log_streaming_availability", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.maintenance_window_gc", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.maintenance_window_gc_mode", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.maintenance_window_gc_every_n", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.maintenance_window_gc_threshold_mb", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.maintenance_window_gc_idle_minutes", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.memory_stats", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.waveform_treble_blend", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.playlist_track_query_update_interval_ms", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.playlist_track_query_update_interval_unconditional_ms", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.roonmobile_disable_connecivity_trace", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.roonmobile_more_efficient_announce", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.enable_mobile_smart_downloads_csv", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.callingthread_use_referenceequals_only", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.extra_easyhttp_logging", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.upnp_search_cached_ips", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.roonapi_disable_update_transport_subscriptions_if_subscribed", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.linn_ir_pause_fix", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.liveradio_metadata_poll_milliseconds", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.liveradio_stream_restart_delay", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.block_qobuz_free_accounts", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.kkbox_write_concurrency_max", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.strict_branchname_checking_list", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.blocked_branchname_list", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.easyhttp_use_net_httpclient_api.prod", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.zenvenex_enabled.prod", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.open_headphones_enabled.prod", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.playlist_folder_depth_limit.prod", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.roonmobile_multinat.prod", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.supports_daily_picks.prod", context, onAnyChanged),
                BitsRuntime.SubscribeRaw("zalsabex.broker.core.supports_listen_later.prod", context, onAnyChanged)
            });
        }
    }
}
