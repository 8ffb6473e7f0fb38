/*
 * Gathers twenty-one broker-level settings of mixed types, fetched from BitsRuntime with their own
 * defaults whenever a property is read. The types are booleans, integers, doubles, a string and a
 * JSON-backed object. Subscribe registers every one of those keys against a single callback and
 * returns them bundled in one handle. Any change among them therefore triggers the same
 * notification, with no hint of which key changed.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

/// <summary>
/// Several groups share the "zalsabex.broker" path, so the path alone does not identify one group.
/// </summary>
internal sealed class BrokerRootBits : IBrokerRootBits, ITypedBitGroup
{
    public string Path => "zalsabex.broker";

    public bool AllowUncertifiedZalsabexReadyDevices => BitsRuntime.GetBool("zalsabex.broker.allow_uncertified_zalsabex_ready_devices", true);
    public bool ZalsabexReadyDeveloperAccess => BitsRuntime.GetBool("zalsabex.broker.zalsabex_ready_developer_access", false);
    /// <summary>
    /// Plain GetInt passes no bounds, so only the default of 60000 is supplied for this value.
    /// </summary>
    public int RaatBlockSize => BitsRuntime.GetInt("zalsabex.broker.raat_block_size", 60000);
    public double RaatBufferSize => BitsRuntime.GetDouble("zalsabex.broker.raat_buffer_size", 5.0);
    /// <summary>
    /// Both of these doubles are read without bounds; with the defaults, the ready threshold of
    /// 2.25 is below the buffer size of 5.0.
    /// </summary>
    public double RaatReadyThreshold => BitsRuntime.GetDouble("zalsabex.broker.raat_ready_threshold", 2.25);
    public bool RaatFlac => BitsRuntime.GetBool("zalsabex.broker.raat_flac", true);
    public bool RaatSyncDebug => BitsRuntime.GetBool("zalsabex.broker.raat_sync_debug", false);
    public bool RaatClientDebug => BitsRuntime.GetBool("zalsabex.broker.raat_client_debug", false);
    public string UpdateUrl => BitsRuntime.GetString("zalsabex.broker.update_url", "https://updates.vendor.example/update/");
    /// <summary>
    /// The HTTPS port is read unclamped, so no range check happens here; UseRandomHttpsPort below
    /// is a separate switch that is read on its own.
    /// </summary>
    public int DefaultHttpsPort => BitsRuntime.GetInt("zalsabex.broker.default_https_port", 55000);
    public bool UseRandomHttpsPort => BitsRuntime.GetBool("zalsabex.broker.use_random_https_port", false);
    /// <summary>
    /// The default of 0 sits at the lower bound of the 0 to 3650 range passed here.
    /// </summary>
    public int VacuumDbIntervalDays => BitsRuntime.GetIntClamped("zalsabex.broker.vacuum_db_interval_days", 0, 0, 3650);
    /// <summary>
    /// The default of 168 hours is seven days, within the bounds of 1 to 87600 passed to the
    /// clamped getter.
    /// </summary>
    public int MetadataUpdateIntervalHours => BitsRuntime.GetIntClamped("zalsabex.broker.metadata_update_interval_hours", 168, 1, 87600);
    public bool EnableLinkSharing => BitsRuntime.GetBool("zalsabex.broker.enable_link_sharing", false);
    public bool RemotelocaltimezoneSupported => BitsRuntime.GetBool("zalsabex.broker.remotelocaltimezone_supported", true);
    public bool UseDevDevicedb => BitsRuntime.GetBool("zalsabex.broker.use_dev_devicedb", false);
    public bool DailypicksDebug => BitsRuntime.GetBool("zalsabex.broker.dailypicks_debug", false);
    /// <summary>
    /// Like the background work key, this one carries a trailing ".prod" segment that Subscribe
    /// repeats exactly.
    /// </summary>
    public bool SupportPlaylistDuplicationExclusion => BitsRuntime.GetBool("zalsabex.broker.support_playlist_duplication_exclusion.prod", true);
    /// <summary>
    /// The default is built by passing the JSON text "null" to JsonDefault, and the declared type
    /// is nullable, so callers must handle a null result.
    /// </summary>
    public object? Nagtest => BitsRuntime.GetObject("zalsabex.broker.nagtest", BitsRuntime.JsonDefault("null"));
    public bool SqliteMigrationEnabled => BitsRuntime.GetBool("zalsabex.broker.sqlite_migration_enabled", false);
    public bool WorkMergeDebug => BitsRuntime.GetBool("zalsabex.broker.work_merge_debug", false);

    /// <summary>
    /// Returns a single handle bundling all registrations; the context argument is passed unchanged
    /// to each SubscribeRaw call.
    /// </summary>
    public IDisposable Subscribe(SynchronizationContext? context, Action onAnyChanged)
    {
        if (onAnyChanged is null) throw new ArgumentNullException(nameof(onAnyChanged));

        // The keys appear in the same order as the properties above, which makes it easy to check
        // that each getter has a matching registration.
        return new CompositeSubscription(new List<IDisposable>
        {
            BitsRuntime.SubscribeRaw("zalsabex.broker.allow_uncertified_zalsabex_ready_devices", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.zalsabex_ready_developer_access", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.raat_block_size", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.raat_buffer_size", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.raat_ready_threshold", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.raat_flac", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.raat_sync_debug", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.raat_client_debug", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.update_url", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.default_https_port", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.use_random_https_port", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.vacuum_db_interval_days", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.metadata_update_interval_hours", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.enable_link_sharing", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.remotelocaltimezone_supported", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.use_dev_devicedb", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.dailypicks_debug", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.support_playlist_duplication_exclusion.prod", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.nagtest", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.sqlite_migration_enabled", context, onAnyChanged),
            BitsRuntime.SubscribeRaw("zalsabex.broker.work_merge_debug", context, onAnyChanged),
        });
    }
}
