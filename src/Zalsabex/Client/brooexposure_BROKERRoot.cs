/*
 * Thin script bindings over several broker API types. Each getter returns one member as it is,
 * each setter writes straight through, and each asynchronous method turns the API's result into a
 * status string for the script callback.
 */
using System;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client
{
    /// <summary>
    /// Script properties the broker's API objects show through helpers: the protocol of the
    /// broker (from its distributed broker), a recent item's time, the transport's zone displays
    /// (and its refresh, audio device add and direct subnet calls), the library maintenance
    /// settings and the listening details of a profile.
    /// </summary>
    [Zendazo.Extension(typeof(global::Zalsabex.Broker.Api.Root))]
    public static class brooexposure_BROKERRoot
    {
        /// <summary>
        /// Both protocol getters return null when the root has no distributed broker, instead of
        /// throwing.
        /// </summary>
        public static string property_get_protocol_hash(Root root)
        {
            return root.DistributedBroker?.ProtocolHash;
        }

        public static string property_get_protocol_version(Root root)
        {
            return root.DistributedBroker?.ProtocolVersion;
        }
    }

    [Zendazo.Extension(typeof(global::Zalsabex.Broker.Api.RecentItem))]
    public static class brooexposure_BROKERRecentItem
    {
        public static DateTime property_get_time(RecentItem item)
        {
            return item.Time;
        }
    }

    [Zendazo.Extension(typeof(global::Zalsabex.Broker.Api.Transport))]
    public static class brooexposure_BROKERTransport
    {
        public static DataList<ZoneDisplay> property_get_zone_displays(Transport transport)
        {
            return transport.ZoneDisplays;
        }

        public static void method_refresh(Transport transport)
        {
            transport.Refresh();
        }

        /// <summary>
        /// cb gets the result's status.
        /// </summary>
        public static void method_add_hqplayer_audio_device(Transport transport, string hostname, Action<string> cb)
        {
            transport.AddHQPlayerAudioDevice(hostname, result => cb(result.Status));
        }

        /// <summary>
        /// Passes the value through unchanged; as with the audio device call above, cb gets only
        /// the result's status.
        /// </summary>
        public static void method_set_songcast_direct_subnet(Transport transport, string value, Action<string> cb)
        {
            transport.SetSongcastDirectSubnet(value, result => cb(result.Status));
        }
    }

    [Zendazo.Extension(typeof(global::Zalsabex.Broker.Api.LibraryMaintenance))]
    public static class brooexposure_BROKERLibraryMaintenance
    {
        /// <summary>
        /// Each setter writes the flag directly on the object; no request or callback is involved
        /// here.
        /// </summary>
        public static bool property_get_clean_up_deleted_tracks(LibraryMaintenance o) { return o.CleanUpDeletedTracks; }
        public static void property_set_clean_up_deleted_tracks(LibraryMaintenance o, bool value) { o.CleanUpDeletedTracks = value; }
        public static bool property_get_clean_up_unconfigured_storage_tracks(LibraryMaintenance o) { return o.CleanUpUnconfiguredStorageTracks; }
        public static void property_set_clean_up_unconfigured_storage_tracks(LibraryMaintenance o, bool value) { o.CleanUpUnconfiguredStorageTracks = value; }
        public static bool property_get_clean_up_disabled_storage_tracks(LibraryMaintenance o) { return o.CleanUpDisabledStorageTracks; }
        public static void property_set_clean_up_disabled_storage_tracks(LibraryMaintenance o, bool value) { o.CleanUpDisabledStorageTracks = value; }
    }

    [Zendazo.Extension(typeof(global::Zalsabex.Broker.Api.ProfileListening))]
    public static class brooexposure_BROKERProfileListening
    {
        /// <summary>
        /// Passes the day indices on unchanged. cb always gets the status as a string, and gets the
        /// details only when the result succeeded; on failure it gets null.
        /// </summary>
        public static void method_get_details(ProfileListening self, int firstdayidx, int lastdayidx, Action<string, ProfileListeningDetails> cb)
        {
            self.GetDetails(firstdayidx, lastdayidx, result => cb((string)result.Status, result.IsSuccess ? result.Value : null));
        }
    }
}
