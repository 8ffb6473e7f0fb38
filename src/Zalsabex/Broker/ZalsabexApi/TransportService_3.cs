/*
 * Serves a versioned transport request API over the broker: OnRequestReceived routes each named
 * request to a handler that finds zones or endpoints, acts on them and completes the request
 * context. Change events from zones and endpoints only mark them dirty. OnThreadExit, at most once
 * per 500 ms, runs _UpdateSubscriptions. That pass diffs the broker's current lists against a
 * subscribed snapshot, compares fresh JSON encodings with the last ones sent and pushes Changed,
 * WaveformChanged and LyricsChanged messages. It then runs the completions queued through Delay,
 * so queued replies go out after that pass's notifications. Product changes fetch line-art SVGs
 * into a shared cache that ZoneToJson reads. Queue subscriptions follow one zone's upcoming items
 * and resend them on change.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Zalsabex;
using Zalsabex.Analytics;
using System;
using Zalsabex.BitsManagement;
using Zalsabex.Broker.Api;
using Base;
using Zalsabex.JSONExtensions;
using Zalsabex.Broker.Mobile;
using Eldelin;
using static Zalsabex.Broker.Transport.Extensions;

namespace Zalsabex.Broker.ZalsabexApi
{
    using PlayParameters = Zalsabex.Broker.Api.PlayParameters;

    public class TransportService_3 : ApiService
    {
        /// <summary>
        /// Source of every zone, endpoint, device database, library, radio and account lookup made
        /// by the handlers below.
        /// </summary>
        private Zalsabex.Broker.Api.Broker _broker;
        /// <summary>
        /// Set by the Changed event of the zone or endpoint collection. It forces a diff pass even
        /// when no single zone or endpoint was marked dirty, so additions and removals are still
        /// found.
        /// </summary>
        private bool _lists_dirty = false;
        /// <summary>
        /// True while a one-shot timer is armed. OnThreadExit returns at once during that time. The
        /// timer callback only clears the flag; the next diff pass waits for the following
        /// OnThreadExit call.
        /// </summary>
        private bool _timer_pending;

        /// <summary>
        /// Activation and deactivation of the zone and output helpers feed one shared counter in
        /// the constructor. Their Subscribers lists receive the zone and output change messages.
        /// </summary>
        private ApiSubscriptionHelper _zone_subscriptions = new ApiSubscriptionHelper();
        private ApiSubscriptionHelper _output_subscriptions = new ApiSubscriptionHelper();
        private ApiSubscriptionHelper _queue_subscriptions = new ApiSubscriptionHelper();
        /// <summary>
        /// Live queue subscriptions. Each is refreshed at the end of every diff pass. It is dropped
        /// when its client disconnects or sends a matching unsubscribe_queue.
        /// </summary>
        private List<QueueSubscription> _queue_subs = new List<QueueSubscription>();

        /// <summary>
        /// Zones and endpoints whose Changed handlers are attached. They are compared with the
        /// broker's current lists to find additions and removals, and they are the objects detached
        /// on deactivation.
        /// </summary>
        private List<Zone> _subscribed_zones = new List<Zone>();
        private List<Endpoint> _subscribed_endpoints = new List<Endpoint>();
        /// <summary>
        /// Filled by the change handlers without any duplicate check. The diff pass removes
        /// duplicates through Except, which yields distinct elements, and then clears both lists.
        /// </summary>
        private List<Zone> _dirty_zones = new List<Zone>();
        private List<Endpoint> _dirty_endpoints = new List<Endpoint>();

        /// <summary>
        /// Last JSON encoding sent per object, kept separately for zone state, seek data, waveform
        /// data and endpoint state. A new encoding that matches the stored one suppresses a
        /// message.
        /// </summary>
        private Dictionary<Zone, string> _last_zone_data = new Dictionary<Zone, string>();
        private Dictionary<Zone, string> _last_zone_seek_data = new Dictionary<Zone, string>();
        private Dictionary<Zone, string> _last_zone_waveform_data = new Dictionary<Zone, string>();
        private Dictionary<Endpoint, string> _last_endpoint_data = new Dictionary<Endpoint, string>();
        /// <summary>
        /// Track for which lyrics were last sent, per zone. A stored null means a cleared-lyrics
        /// message was sent, so a zone that stays idle does not resend it.
        /// </summary>
        private Dictionary<Zone, TrackBase> _lyrics_cache = new Dictionary<Zone, TrackBase>();

        /// <summary>
        /// Static, so the limit of 4 concurrent device-db image downloads holds across all
        /// instances of this service.
        /// </summary>
        private static readonly SemaphoreSlim _devicedb_image_sem = new SemaphoreSlim(4);

        /// <summary>
        /// Immutable cache record of one image fetch, either a success holding SVG text or a
        /// failure holding the earliest time a retry is allowed.
        /// </summary>
        private sealed class ImageEntry
        {
            public readonly string Svg;          // null when this entry records a failure
            public readonly DateTime RetryAtUtc; // when Failure, earliest next-fetch time (UTC)

            private ImageEntry(string svg, DateTime retryAtUtc)
            {
                Svg = svg;
                RetryAtUtc = retryAtUtc;
            }

            /// <summary>
            /// Success is derived from a non-null Svg. An entry built by Success(null) therefore
            /// reads as a failure whose retry time is default(DateTime), which allows an immediate
            /// retry.
            /// </summary>
            public bool IsSuccess { get { return Svg != null; } }

            public static ImageEntry Success(string svg)
            {
                // The retry time is not used for a success, because ShouldFetchDeviceDbImage
                // returns false before reading it.
                return new ImageEntry(svg, default(DateTime));
            }

            public static ImageEntry Failure(DateTime retryUtc)
            {
                return new ImageEntry(null, retryUtc);
            }
        }

        /// <summary>
        /// Keyed by line-art image id. It is written from async continuations of ev_product_changed
        /// and read by ZoneToJson, hence the concurrent dictionary. No code here removes entries.
        /// </summary>
        private readonly ConcurrentDictionary<string, ImageEntry> _devicedb_image_cache =
            new ConcurrentDictionary<string, ImageEntry>();

        /// <summary>
        /// Read from the settings store on every access, so a changed setting applies to the next
        /// failure recorded. GetInt is passed 300, 1 and int.MaxValue, and the result is taken as
        /// seconds.
        /// </summary>
        private TimeSpan DeviceDbImageRetryCooldown
        {
            get
            {
                return TimeSpan.FromSeconds(
                    Zalsabex.BitsManagement.Bits.Get("zalsabex.broker.devicedb.image_retry_cooldown_sec")
                        .GetInt(300, 1, int.MaxValue));
            }
        }

        /// <summary>
        /// Returns true when a new fetch should be issued.
        /// Extracted as a testable pure function — no network or side effects.
        /// </summary>
        internal static bool ShouldFetchDeviceDbImage(
            bool haveEntry, bool entryIsSuccess, DateTime entryRetryAtUtc, DateTime nowUtc)
        {
            if (!haveEntry) return true;       // no entry → fetch
            if (entryIsSuccess) return false;  // success is immortal → never re-fetch
            // Example: a failure stored with a retry time 300 s after T gives false at T+299 s and
            // true at T+300 s, because the comparison uses >=.
            return nowUtc >= entryRetryAtUtc;  // failure: fetch once cooldown expired
        }

        private bool ShouldFetchDeviceDbImage(string image_id)
        {
            // A single lock-free read of the current entry. Another fetch may replace it right
            // after, which is why ev_product_changed checks again once it holds the semaphore.
            var have = _devicedb_image_cache.TryGetValue(image_id, out var entry);
            // When no entry exists, the success flag and retry time passed along are placeholders;
            // the pure overload returns true before reading them.
            return ShouldFetchDeviceDbImage(have, have && entry.IsSuccess,
                                            have ? entry.RetryAtUtc : default(DateTime),
                                            DateTime.UtcNow);
        }

        /// <summary>
        /// Extracts the LineArt image id from a device-db file name.
        /// Example: "b0c7f42a-f7a0-4765-bf6a-8f6057370b45.svg" → "b0c7f42a-f7a0-4765-bf6a-8f6057370b45".
        /// Returns false when the name is null or has no '.'.
        /// </summary>
        internal static bool TryGetLineArtImageId(string fileName, out string id)
        {
            // Uses the first dot, so "a.b.svg" gives "a". A null name gives -1 through the
            // null-conditional and the ?? fallback, and the method returns false.
            var dot = fileName?.IndexOf('.') ?? -1;
            if (dot < 0) { id = null; return false; }
            id = fileName.Substring(0, dot);
            return true;
        }

        /// <summary>
        /// Returns true and sets <paramref name="svg"/> only when the entry is a success.
        /// A failure entry (IsSuccess=false) is not returned as usable.
        /// </summary>
        internal static bool TryGetCachedZoneSvgIcon(
            bool haveEntry, bool entryIsSuccess, string entrySvg, out string svg)
        {
            // A failure entry and a missing entry both give false with svg set to null, so
            // ZoneToJson adds no svg_icon for them.
            if (haveEntry && entryIsSuccess) { svg = entrySvg; return true; }
            svg = null; return false;
        }

        /// <summary>
        /// A response is a cacheable success only if status == 200 AND body is non-empty.
        /// Any other outcome (4xx, 5xx, timeout, exception, empty body) is a failure.
        /// </summary>
        internal static bool IsDeviceDbImageSuccess(int status, string body)
        {
            // A 200 response whose body is empty or only whitespace counts as a failure and gets
            // the retry cooldown.
            return status == 200 && !string.IsNullOrWhiteSpace(body);
        }

        /// <summary>
        /// Completions queued by Delay. They run, in queue order, only at the end of a
        /// _UpdateSubscriptions call, and OnThreadExit is the caller shown here.
        /// </summary>
        private List<Action> _delay_actions = new List<Action>();

        /// <summary>
        /// Times the interval since the last diff pass began. It is stopped when a pass sends
        /// nothing, so the next OnThreadExit runs a pass at once whatever the elapsed time.
        /// </summary>
        private Stopwatch _sub_sw = new Stopwatch();

        public TransportService_3(Zalsabex.Broker.Api.Broker broker)
        {
            _broker = broker;
            // Every product change in the device database may start an image fetch; see
            // ev_product_changed.
            _broker.Transport.DeviceDb.ProductChanged += ev_product_changed;
            // Captured by all four lambdas, so it counts how many of the two helpers are active.
            // Example: zones activate (1, handlers attached), outputs activate (2), zones
            // deactivate (1), outputs deactivate (0, handlers detached).
            var refcnt = 0;
            _output_subscriptions.Activated += () => { var nx = refcnt + 1; refcnt = nx; if (nx == 1) _ActivateZoneSubscriptions(); };
            _output_subscriptions.Deactivated += () => { var nx = refcnt - 1; refcnt = nx; if (nx == 0) _DeactivateZoneSubscriptions(); };
            _zone_subscriptions.Activated += () => { var nx = refcnt + 1; refcnt = nx; if (nx == 1) _ActivateZoneSubscriptions(); };
            _zone_subscriptions.Deactivated += () => { var nx = refcnt - 1; refcnt = nx; if (nx == 0) _DeactivateZoneSubscriptions(); };
        }

        /// <summary>
        /// The one service id this instance answers for.
        /// </summary>
        public IList<string> ServiceIds => new[] { "com.torvolix.transport:3" };

        public void OnRequestReceived(ApiRequestContext rcx, string svcname, string reqname, JDictionary request)
        {
            // Dispatch uses only reqname; svcname is not read. An unknown name completes with
            // InvalidRequest.
            switch (reqname)
            {
                case "get_zones":
                    req_get_zones(rcx, request);
                    break;
                case "subscribe_zones":
                    req_subscribe_zones(rcx, request);
                    break;
                case "unsubscribe_zones":
                    req_unsubscribe_zones(rcx, request);
                    break;
                case "get_outputs":
                    req_get_outputs(rcx, request);
                    break;
                case "subscribe_outputs":
                    req_subscribe_outputs(rcx, request);
                    break;
                case "unsubscribe_outputs":
                    req_unsubscribe_outputs(rcx, request);
                    break;
                case "transfer_zone":
                    req_transfer_zone(rcx, request);
                    break;
                case "group_outputs":
                    req_group_outputs(rcx, request);
                    break;
                case "ungroup_outputs":
                    req_ungroup_outputs(rcx, request);
                    break;
                case "control":
                    req_control(rcx, request);
                    break;
                case "seek":
                    req_seek(rcx, request);
                    break;
                case "change_settings":
                    req_change_settings(rcx, request);
                    break;
                case "change_volume":
                    req_change_volume(rcx, request);
                    break;
                case "change_volume_limits":
                    req_change_volume_limits(rcx, request);
                    break;
                case "change_name":
                    req_change_name(rcx, request);
                    break;
                case "mute":
                    req_mute(rcx, request);
                    break;
                case "pause_all":
                    req_pause_all(rcx, request);
                    break;
                case "mute_all":
                    req_mute_all(rcx, request);
                    break;
                case "standby":
                    req_standby(rcx, request);
                    break;
                case "convenience_switch":
                    req_convenience_switch(rcx, request);
                    break;
                case "toggle_standby":
                    req_toggle_standby(rcx, request);
                    break;
                case "subscribe_queue":
                    req_subscribe_queue(rcx, request);
                    break;
                case "unsubscribe_queue":
                    req_unsubscribe_queue(rcx, request);
                    break;
                case "play_from_here":
                    req_play_from_here(rcx, request);
                    break;
                case "report_lrc_viewed":
                    req_report_lrc_viewed(rcx, request);
                    break;
                default:
                    rcx.Complete("InvalidRequest");
                    break;
            }
        }

        /// <summary>
        /// Attaches to both collections and to each current zone and endpoint, then snapshots the
        /// lists. Later diff passes and _DeactivateZoneSubscriptions rely on that snapshot to know
        /// which objects hold handlers.
        /// </summary>
        void _ActivateZoneSubscriptions()
        {
            Log.WriteInfo("[roonapi/transport] activating zone subscriptions");

            _broker.Transport.Zones.Changed += ev_zones_endpoints_changed;
            _broker.Transport.Endpoints.Changed += ev_zones_endpoints_changed;

            foreach (var zone in _broker.Transport.Zones)
            {
                zone.Changed += ev_zone_changed;
            }

            foreach (var ep in _broker.Transport.Endpoints)
            {
                ep.Changed += ev_endpoint_changed;
            }

            _subscribed_zones.Replace(_broker.Transport.Zones);
            _subscribed_endpoints.Replace(_broker.Transport.Endpoints);
        }

        /// <summary>
        /// Detaches from the snapshot rather than the broker's current lists, because the snapshot
        /// holds the objects that received handlers. The stored last-sent encodings are left in
        /// place.
        /// </summary>
        void _DeactivateZoneSubscriptions()
        {
            Log.WriteInfo("[roonapi/transport] deactivating zone subscriptions");

            _broker.Transport.Zones.Changed -= ev_zones_endpoints_changed;
            _broker.Transport.Endpoints.Changed -= ev_zones_endpoints_changed;

            foreach (var zone in _subscribed_zones)
            {
                zone.Changed -= ev_zone_changed;
            }
            foreach (var ep in _subscribed_endpoints)
            {
                ep.Changed -= ev_endpoint_changed;
            }

            _subscribed_zones.Clear();
            _subscribed_endpoints.Clear();
        }

        /// <summary>
        /// Compares the encoded JSON with the last one sent for this endpoint. An endpoint with no
        /// stored encoding yet counts as changed, and its encoding is recorded for later calls.
        /// </summary>
        bool _ActuallyChanged(Endpoint ep)
        {
            // The encoding is written back even when it is unchanged. Each call therefore both
            // answers and records, and calling it twice for one change gives true and then false.
            var epdata = JSON.JsonEncode(EndpointToJson(ep));
            string t;
            if (!_last_endpoint_data.TryGetValue(ep, out t) || t != epdata)
            {
                _last_endpoint_data[ep] = epdata;
                return true;
            }

            _last_endpoint_data[ep] = epdata;
            return false;
        }

        bool _ActuallyChanged(Zone zone)
        {
            // Uses the for_diff form, which omits seek_position and queue_time_remaining. Playback
            // progress alone does not count as a zone change; _ActuallyChanged_Seek reports it.
            var zone_data = JSON.JsonEncode(ZoneToJson(zone, true));
            string t;
            if (!_last_zone_data.TryGetValue(zone, out t) || t != zone_data)
            {
                _last_zone_data[zone] = zone_data;
                return true;
            }

            _last_zone_data[zone] = zone_data;
            return false;
        }

        bool _ActuallyChanged_Seek(Zone zone)
        {
            // Tracks only zone_id, queue_time_remaining and seek_position, so it reports a change
            // on every move of the playhead.
            var zone_data = JSON.JsonEncode(ZoneSeekToJson(zone));
            string t;
            if (!_last_zone_seek_data.TryGetValue(zone, out t) || t != zone_data)
            {
                _last_zone_seek_data[zone] = zone_data;
                return true;
            }

            _last_zone_seek_data[zone] = zone_data;
            return false;
        }

        bool _ActuallyChanged_Waveform(Zone zone)
        {
            // Tracks the waveform JSON on its own, because waveform messages go only to
            // subscribers with the display_zone entitlement.
            var zone_data = JSON.JsonEncode(ZoneWaveformToJson(zone));
            string t;
            if (!_last_zone_waveform_data.TryGetValue(zone, out t) || t != zone_data)
            {
                _last_zone_waveform_data[zone] = zone_data;
                return true;
            }

            _last_zone_waveform_data[zone] = zone_data;
            return false;
        }

        /// <summary>
        /// Throttle. Example: a pass at t=0 that sends updates and takes 20 ms arms a 480 ms timer,
        /// and calls during it return. After the timer fires, a call at t=600 ms runs the next pass
        /// because 600 &gt;= 500. A pass that sends nothing stops the stopwatch, so the next call
        /// runs a pass straight away.
        /// </summary>
        internal void OnThreadExit()
        {
            if (_timer_pending)
                return;
            if (!_sub_sw.IsRunning || _sub_sw.ElapsedMilliseconds >= 500)
            {
                _sub_sw.Restart();
                if (_UpdateSubscriptions())
                {
                    // Counts the time the pass itself took against the 500 ms window. A pass that
                    // takes 500 ms or more arms no timer, and the next call runs at once because
                    // the elapsed time is already at least 500.
                    var next_remaining = 500 - _sub_sw.ElapsedMilliseconds;
                    if (next_remaining > 0)
                    {
                        _timer_pending = true;
                        CallingThread.Current.AddOneShotTimer(
                            next_remaining,
                            () => { _timer_pending = false; },
                            null);
                    }
                }
                else
                {
                    _sub_sw.Stop();
                }
            }
        }

        bool _UpdateSubscriptions()
        {
            // Set only when a message is sent to some subscriber. OnThreadExit uses it to choose
            // between arming the throttle timer and stopping the stopwatch.
            bool updated = false;

            // With no zone or output subscribers the whole diff is skipped. The queued Delay
            // actions below still run, so replies are never held back by a missing subscription.
            if (_zone_subscriptions.IsSubscribed || _output_subscriptions.IsSubscribed)
            {
                if (_lists_dirty || _dirty_endpoints.Count > 0 || _dirty_zones.Count > 0)
                {
                    // Additions and removals use the default equality, so a zone object replaced
                    // by a new object with the same id shows up in both lists. The loop at 398
                    // turns such a pair into a change.
                    var removed_zones = _subscribed_zones.Except(_broker.Transport.Zones).ToList();
                    var added_zones = _broker.Transport.Zones.Except(_subscribed_zones).ToList();
                    // Subscribed endpoints that now have no zone also count as removed, merged by
                    // endpoint id. New endpoints without a zone are not reported as added, which
                    // matches GetOutputsList.
                    var removed_endpoints = _subscribed_endpoints.Except(_broker.Transport.Endpoints).
                                                Union(_subscribed_endpoints.Where(x=> x.Zone == null), EndpointIdComparer.Instance).ToList();
                    var added_endpoints = _broker.Transport.Endpoints.Except(_subscribed_endpoints).Where(x => x.Zone != null).ToList();

                    // Dirty zones that were just added or removed are reported only as such.
                    // ToList evaluates _ActuallyChanged at once, recording the new encoding as a
                    // side effect, and the seek and waveform lists do the same with their own
                    // stores.
                    var changed_zones = _dirty_zones.Except(added_zones, ZoneIdComparer.Instance)
                                                    .Except(removed_zones, ZoneIdComparer.Instance)
                                                    .Where(x => _ActuallyChanged(x)).ToList();
                    // Dirty endpoints without a zone are dropped here as well, since
                    // EndpointToJson reads ep.Zone.
                    var changed_endpoints = _dirty_endpoints.Except(added_endpoints)
                                                 .Except(removed_endpoints)
                                                 .Where(x => x.Zone != null)
                                                 .Where(x => _ActuallyChanged(x)).ToList();

                    var changed_zones_seek = _dirty_zones.Except(added_zones, ZoneIdComparer.Instance)
                                                    .Except(removed_zones, ZoneIdComparer.Instance)
                                                    .Where(x => _ActuallyChanged_Seek(x)).ToList();
                    var changed_zones_waveform = _dirty_zones.Except(added_zones, ZoneIdComparer.Instance)
                                                    .Except(removed_zones, ZoneIdComparer.Instance)
                                                    .Where(x => _ActuallyChanged_Waveform(x)).ToList();

                    // Iterates a copy because matching entries are removed from added_zones inside
                    // the loop. Example: zone object Z gone and Z2 present with the same ZoneId
                    // gives no add or remove, but Z2 in zones_changed with its handler moved from
                    // Z.
                    foreach (var added_zone in added_zones.ToList())
                    {
                        var r = removed_zones.FirstOrDefault(x => x.ZoneId == added_zone.ZoneId);
                        if (r != null)
                        {
                            removed_zones.Remove(r);
                            added_zones.Remove(added_zone);
                            r.Changed -= ev_zone_changed;
                            added_zone.Changed += ev_zone_changed;

                            // Records Z2's encoding as the new baseline. The result is ignored
                            // because the zone is sent as changed regardless.
                            _ActuallyChanged(added_zone);

                            changed_zones.Add(added_zone);
                        }
                    }

                    // Same pairing by EndpointId for endpoint objects that were replaced. The copy
                    // again allows removal from added_endpoints during the loop.
                    foreach (var added_endpoint in added_endpoints.ToList())
                    {
                        var r = removed_endpoints.FirstOrDefault(x => x.EndpointId == added_endpoint.EndpointId);
                        if (r != null)
                        {
                            removed_endpoints.Remove(r);
                            added_endpoints.Remove(added_endpoint);
                            r.Changed -= ev_endpoint_changed;
                            added_endpoint.Changed += ev_endpoint_changed;

                            _ActuallyChanged(added_endpoint);

                            changed_endpoints.Add(added_endpoint);
                        }
                    }

                    // A seek-only change alone is enough to send. The third argument of Continue
                    // is false exactly when seek data is all that changed.
                    if (added_zones.Count + removed_zones.Count + changed_zones.Count + changed_zones_seek.Count > 0)
                    {
                        var jd = new JDictionary();
                        if (added_zones.Count > 0)
                        {
                            // Added and changed zones are sent in full form, including seek and
                            // queue time, even though the comparison ignored those fields.
                            jd["zones_added"] = new JList(added_zones.Select(x => ZoneToJson(x)));
                        }
                        if (changed_zones.Count > 0)
                        {
                            jd["zones_changed"] = new JList(changed_zones.Select(x => ZoneToJson(x)));
                        }
                        if (changed_zones_seek.Count > 0)
                        {
                            jd["zones_seek_changed"] = new JList(changed_zones_seek.Select(x => ZoneSeekToJson(x)));
                        }
                        if (removed_zones.Count > 0)
                        {
                            // Removals carry only the encoded ids, since the objects may no longer
                            // be valid.
                            jd["zones_removed"] = new JList(removed_zones.Select(x => x.ZoneId.Encode()));
                        }

                        updated = true;
                        foreach (var sub in _zone_subscriptions.Subscribers)
                            sub.Continue("Changed", jd, added_zones.Count + removed_zones.Count + changed_zones.Count > 0);
                    }

                    // One WaveformChanged message per zone whose waveform encoding changed, sent
                    // only to subscribers with the display_zone entitlement. updated is set only
                    // when at least one such subscriber exists.
                    foreach (var zone in changed_zones_waveform)
                    {
                        var jd = ZoneWaveformToJson(zone);
                        foreach (var sub in _zone_subscriptions.Subscribers)
                        {
                            if (sub.Client.Entitlements.Contains("display_zone"))
                            {
                                updated = true;
                                sub.Continue("WaveformChanged", jd, true);
                            }
                        }
                    }

                    // Every dirty zone is checked; UpdateLyrics sends only when the current
                    // track's id differs from the cached one.
                    foreach (var zone in _dirty_zones)
                    {
                        UpdateLyrics(zone, _zone_subscriptions.Subscribers);
                    }

                    // Output changes go to output subscribers only. Zone subscribers see outputs
                    // through the outputs list inside each zone.
                    if (added_endpoints.Count + removed_endpoints.Count + changed_endpoints.Count > 0)
                    {
                        var jd = new JDictionary();
                        if (added_endpoints.Count > 0)
                        {
                            jd["outputs_added"] = new JList(added_endpoints.Select(x => EndpointToJson(x)));
                        }
                        if (changed_endpoints.Count > 0)
                        {
                            jd["outputs_changed"] = new JList(changed_endpoints.Select(x => EndpointToJson(x)));
                        }
                        if (removed_endpoints.Count > 0)
                        {
                            jd["outputs_removed"] = new JList(removed_endpoints.Select(x => x.EndpointId.Encode()));
                        }

                        updated = true;
                        foreach (var sub in _output_subscriptions.Subscribers)
                            sub.Continue("Changed", jd, true);
                    }

                    // Handlers are moved after the messages are built, completing the handler swap
                    // for objects that were not paired by id.
                    foreach (var zone in removed_zones)
                    {
                        zone.Changed -= ev_zone_changed;
                    }

                    foreach (var zone in added_zones)
                    {
                        zone.Changed += ev_zone_changed;
                    }

                    foreach (var endpoint in removed_endpoints)
                    {
                        endpoint.Changed -= ev_endpoint_changed;
                    }

                    foreach (var endpoint in added_endpoints)
                    {
                        endpoint.Changed += ev_endpoint_changed;
                    }

                    // Snapshots the current lists and clears the dirty marks. The next pass starts
                    // from the objects that now hold handlers.
                    _subscribed_zones.Replace(_broker.Transport.Zones);
                    _dirty_zones.Clear();

                    _subscribed_endpoints.Replace(_broker.Transport.Endpoints);
                    _dirty_endpoints.Clear();

                    _lists_dirty = false;

                    // Queue subscriptions are refreshed only within a diff pass, so a replaced
                    // zone object is picked up here by id.
                    foreach (var sub in _queue_subs)
                    {
                        sub.Update(_broker);
                    }
                }
            }

            // The list is copied and cleared before running. An action that calls Delay lands in
            // the new list for the next pass instead of altering the one being iterated.
            var actions = _delay_actions.ToList();
            _delay_actions.Clear();
            foreach (var ac in actions)
            {
                ac();
            }

            return updated;
        }

        void UpdateLyrics(Zalsabex.Broker.Api.Zone zone, IEnumerable<ApiRequestContext> subs, bool force=false)
        {
            // Use the TransportTrack with IsCurrent, not zone.NowPlaying.Track.
            var np_track = (zone.Mode != default(ZoneMode)) ? null :
                           zone.NowPlaying?.Tracks.FirstOrDefault(x => x.IsCurrent)?.Track;
            TrackBase track;
            // Both ids compared through null-conditionals, so null against null counts as equal.
            // Example: track A to B sends B's lyrics, A to A sends nothing, A to nothing sends lrc
            // null once, and later idle checks send nothing. force resends in every case.
            if (!_lyrics_cache.TryGetValue(zone, out track) || track?.TrackId != np_track?.TrackId || force)
            {
                // The cache is updated before the lyrics lookup finishes, so a second check for
                // the same track does not start another lookup.
                _lyrics_cache[zone] = np_track;
                if (np_track == null)
                {
                    // A cleared-lyrics message carries no key field, only the zone id and a null
                    // lrc.
                    foreach (var rcx in subs)
                    {
                        if (rcx.Client.Entitlements.Contains("display_zone"))
                        {
                            rcx.Continue("LyricsChanged", new JDictionary
                            {
                                { "zone_id", zone.ZoneId.Encode() },
                                { "lrc", null }
                            }, true);
                        }
                    }
                }
                else
                {
                    // Asynchronous lookup. A failed result is sent as null key and lrc rather than
                    // withheld, so the client drops stale lyrics. The key sent here is what
                    // report_lrc_viewed later receives.
                    _broker.Library.GetLyrics(np_track, result =>
                    {
                        var lrc = result.IsSuccess ? result.Value.LRC : null;
                        var key = result.IsSuccess ? result.Value.LyricsSooid?.Encode() : null;
                        foreach (var rcx in subs)
                        {
                            if (rcx.Client.Entitlements.Contains("display_zone"))
                            {
                                rcx.Continue("LyricsChanged", new JDictionary
                                {
                                    { "zone_id", zone.ZoneId.Encode() },
                                    { "key", key },
                                    { "lrc", lrc }
                                }, true);
                            }
                        }
                    });
                }
            }
        }

        async void ev_product_changed(DeviceDb db, Product product)
        {
            // Called for any product change. Products whose file name is null or has no dot return
            // below without a fetch.
            var image_id = product.LineArtImageFileName;

            if (!TryGetLineArtImageId(image_id, out var id)) 
                return;

            // Fast pre-check (lock-free). Handles the common steady-state path without
            // acquiring the semaphore. Re-checked after acquisition (double-checked locking).
            if (!ShouldFetchDeviceDbImage(id))
                return;

            // The wait happens before the try, so the finally block releases only a slot that was
            // actually taken. The early return inside the try still passes through finally.
            await _devicedb_image_sem.WaitAsync();
            try
            {
                // Re-check under the semaphore: a prior waiter may have just succeeded.
                if (!ShouldFetchDeviceDbImage(id))
                    return;

                // The request address is the id with ".svg" appended to a fixed path.
                var uri = "https://devicedb.example/1/images/" + id + ".svg";
                // One 15-second token covers both the request and the body read, so a slow body
                // also ends in the catch below with a failure entry.
                using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(15)))
                using (var res = await EasyHttp.QueryAsync(HttpMethod.Get, new EasyHttp.Params { Url = uri }, cts.Token))
                {
                    // The body is read only for status 200; any other status leaves str null and
                    // is recorded as a failure.
                    var str = res.StatusCode == 200
                        ? await res.GetStringAsync().WaitAsync(cts.Token)
                        : null;

                    if (IsDeviceDbImageSuccess(res.StatusCode, str))
                    {
                        _devicedb_image_cache[id] = ImageEntry.Success(str);
                    }
                    else
                    {
                        // Example: with a 300-second cooldown, a failure at time T blocks further
                        // fetches of this id until T+300 s. The next product change after that
                        // tries again.
                        var cooldown = DeviceDbImageRetryCooldown;
                        _devicedb_image_cache[id] = ImageEntry.Failure(DateTime.UtcNow + cooldown);
                        Log.WriteWarning($"ev_product_changed failed for image {id}: " +
                                         $"status {res.StatusCode}, {str?.Length ?? 0} bytes; " +
                                         $"backing off {cooldown.TotalSeconds:F0}s");
                    }
                }
            }
            catch (Exception ex)
            {
                // Timeouts, network errors and body-read errors all get the same backoff as a bad
                // status, so a down service is not called on every product change.
                var cooldown = DeviceDbImageRetryCooldown;
                _devicedb_image_cache[id] = ImageEntry.Failure(DateTime.UtcNow + cooldown);
                Log.WriteWarning($"ev_product_changed exception for image {id}: {ex.Message}; " +
                                 $"backing off {cooldown.TotalSeconds:F0}s");
            }
            finally
            {
                _devicedb_image_sem.Release();
            }
        }

        void ev_zones_endpoints_changed(IDataSource _)
        {
            // Only marks the lists; the next diff pass finds the actual additions and removals.
            _lists_dirty = true;
        }

        void ev_zone_changed(Zone zone)
        {
            // Only records the zone; the diff pass decides whether its encoding really changed.
            _dirty_zones.Add(zone);
        }

        void ev_endpoint_changed(Endpoint endpoint)
        {
            // The endpoint's zone is marked too, because zone JSON embeds its outputs and its
            // display name depends on them.
            _dirty_endpoints.Add(endpoint);
            if (endpoint.Zone != null)
                _dirty_zones.Add(endpoint.Zone);
        }

        void Delay(Action ac)
        {
            // The action runs on the thread that later calls OnThreadExit, after that pass's
            // change messages.
            _delay_actions.Add(ac);
        }

        void req_report_lrc_viewed(ApiRequestContext rcx, JDictionary request)
        {
            // Without the display_zone entitlement the request is refused before the key is read.
            // With it, a missing key still completes with Success but reports no event.
            if (rcx.Client.Entitlements.Contains("display_zone"))
            {
                var key = request.GetOptString("key");
                if (key != null)
                    EventManager.Instance.Report(new Zalsabex.Analytics.Event { Type = "metering.lyrics.lyrics_opened", Properties = { { "lyrics_id", (Sooid.Decode(key)).ToString() } } });
                rcx.Complete("Success");
            }
            else
            {
                rcx.Complete("Unauthorized");
            }
        }

        int? GetQueueLengthSecondsRemaining(Zone zone)
        {
            // Nullable arithmetic: a null queue length gives null. A null seek position counts as
            // 0. Example: 600 seconds remaining and seek 45 gives 555.
            return zone.Queue.LengthSecondsRemaining - (zone.SeekPosition ?? 0);
        }

        JDictionary ZoneWaveformToJson(Zone zone)
        {
            var jd = new JDictionary()
            {
                { "zone_id", zone.ZoneId.Encode() },
            };

            // The zone_id key is set first so every waveform message names its zone, whatever
            // AppendWaveform adds.
            ZoneWaveformJson.AppendWaveform(jd, zone.WaveformData);

            return jd;
        }

        JDictionary ZoneSeekToJson(Zone zone)
        {
            var jd = new JDictionary()
            {
                { "zone_id", zone.ZoneId.Encode() },
                { "queue_time_remaining", GetQueueLengthSecondsRemaining(zone) }
            };

            // seek_position is added only for channel or audio-input modes or when a now-playing
            // exists. Otherwise the key is absent, not null.
            if ((zone.Mode == ZoneMode.Channel) ||
                zone.NowPlaying != null ||
                zone.Mode == ZoneMode.AudioInputTrack ||
                zone.Mode == ZoneMode.AudioInputChannel)
            {
                jd["seek_position"] = zone.SeekPosition;
            }

            return jd;
        }

        /// <summary>
        /// for_diff leaves out queue_time_remaining and every seek_position, so _ActuallyChanged
        /// ignores playback progress.
        /// </summary>
        JDictionary ZoneToJson(Zone zone, bool for_diff=false)
        {
            var jd = new JDictionary();
            // Only available endpoints are listed and counted for the display name; the icon
            // choice below counts all endpoints.
            var eps = zone.Endpoints.Where(x => x.IsAvailable).ToList();
            jd["zone_id"] = zone.ZoneId.Encode();
            // Example: zone name null with available endpoints "Kitchen", "Den" and "Patio" gives
            // "Kitchen + 2". With a zone name "Home" and one available endpoint it gives "Home".
            jd["display_name"] = (zone.Name ?? eps.Where(x => x.Name != null).Select(x=> x.Name).FirstOrDefault() ?? "Unnamed") +
                                 (eps.Count > 1 ? " + " + (eps.Count - 1) : "");

            if (zone.IconKey != null)
            {
                Log.WriteWarning($"iconkey={zone.IconKey} for zone {zone.ZoneId} ({zone.Name})");
                // The icon key is lowercased into a resource file name, and the file is read on
                // every call, including each diff comparison.
                var svg = File.ReadAllText(AppEnvironment.PathForResource("zone_" + zone.IconKey.ToLower() + "_icon.svg"));
                jd["svg_icon"] = svg;
            }
            else if (zone.Endpoints.Count > 1)
            {
                // Zones with more than one endpoint get the default zone icon, whether or not
                // those endpoints are available.
                var svg = File.ReadAllText(AppEnvironment.PathForResource("zone_default_icon.svg"));
                jd["svg_icon"] = svg;
            }
            else
            {
                // Single-endpoint zone: only substitute a cached SUCCESS svg.
                if (zone.Endpoints.Count == 1 &&
                    zone.Endpoints[0]?.Product?.LineArtImageFileName != null &&
                    TryGetLineArtImageId(zone.Endpoints[0].Product.LineArtImageFileName, out var id))
                {
                    var have = _devicedb_image_cache.TryGetValue(id, out var entry);
                    if (TryGetCachedZoneSvgIcon(have, have && entry.IsSuccess,
                                                have ? entry.Svg : null, out var svg))
                    {
                        jd["svg_icon"] = svg;
                    }
                }
                else
                {
                    // Reached for zones with no endpoints or whose single endpoint has no usable
                    // line-art name.
                    var path = AppEnvironment.PathForResource("zone_defaultdevice_icon.svg");
                    jd["svg_icon"] = File.ReadAllText(path);
                }
            }
            jd["outputs"] = new JList(eps.Select(x => EndpointToJson(x)));
            jd["state"] = zone.State.ToString().ToLowerInvariant();
            jd["is_next_allowed"] = zone.IsNextAllowed;
            jd["is_previous_allowed"] = zone.IsPreviousAllowed;
            // Channel mode also allows pause while playing or loading, even when the zone itself
            // reports pause as not allowed.
            jd["is_pause_allowed"] = zone.IsPauseAllowed ||
                                     (zone.Mode == ZoneMode.Channel && 
                                      (zone.State == ZoneState.Playing || zone.State == ZoneState.Loading));
            jd["is_play_allowed"] = zone.IsPlayAllowed;
            jd["is_seek_allowed"] = zone.IsSeekAllowed;
            // Counts the current item. Example: 10 items with current index 3 gives 7. A null
            // index gives 0.
            jd["queue_items_remaining"] = zone.Queue.CurrentItemIndex == null ? 0 : (zone.Queue.Count - zone.Queue.CurrentItemIndex.Value);
            if (!for_diff)
            {
                jd["queue_time_remaining"] = GetQueueLengthSecondsRemaining(zone);
            }
            var settings = new JDictionary();
            jd["settings"] = settings;
            // Any loop value other than Loop and LoopOne is reported as "disabled".
            switch (zone.Loop)
            {
                case LoopMode.Loop: settings["loop"] = "loop"; break;
                case LoopMode.LoopOne: settings["loop"] = "loop_one"; break;
                default: settings["loop"] = "disabled"; break;
            }
            settings["shuffle"] = zone.Shuffle;
            settings["auto_radio"] = zone.AutoSwim;

            // The cast through object compiles whatever the types, and at runtime it requires the
            // zone to be the concrete transport zone that carries LastStatus.
            var last_status = ((Zalsabex.Broker.Transport.Zone)(object)zone).LastStatus;
            // now_playing is added only when the last status has now-playing text. Channel mode
            // wins over audio input, and audio input wins over the queue. If none applies, the key
            // is absent.
            if (last_status != null && last_status.NowPlaying != null)
            {
                JDictionary now_playing = null;
                if (zone.Mode == ZoneMode.Channel)
                {
                    now_playing = new JDictionary();
                    jd["now_playing"] = now_playing;

                    if (!for_diff)
                        now_playing["seek_position"] = zone.SeekPosition;
                    // length comes from the channel's current item only when that item reports a
                    // length.
                    if (zone.Channel.NowPlaying != null && zone.Channel.NowPlaying.LengthSeconds != null)
                        now_playing["length"] = zone.Channel.NowPlaying.LengthSeconds.Value;
                }
                else if (zone.AudioInput != null)
                {
                    now_playing = new JDictionary();
                    jd["now_playing"] = now_playing;

                    if (!for_diff)
                        now_playing["seek_position"] = zone.SeekPosition;
                    if (zone.AudioInput.LengthSeconds != null)
                        now_playing["length"] = zone.AudioInput.LengthSeconds;
                }
                else if (zone.NowPlaying != null)
                {
                    now_playing = new JDictionary();
                    jd["now_playing"] = now_playing;

                    if (!for_diff)
                        now_playing["seek_position"] = zone.SeekPosition;

                    // length comes from the queue entry marked current, not from
                    // zone.NowPlaying.Track, so it matches the item being played.
                    var np_track = zone.NowPlaying.Tracks.Where(x => x.IsCurrent).FirstOrDefault();
                    if (np_track != null)
                        now_playing["length"] = np_track.Track.LengthSeconds;
                }

                if (now_playing != null)
                {
                    // Every text line is cut to 256 through EllipsizeIfNeeded, here and in queue
                    // items.
                    now_playing["one_line"] = new JDictionary { { "line1", ApiUtils.EllipsizeIfNeeded(last_status.NowPlaying.OneLine, 256) } };
                    now_playing["two_line"] = new JDictionary
                                    {
                                        { "line1", ApiUtils.EllipsizeIfNeeded(last_status.NowPlaying.TwoLineTitle, 256) },
                                        { "line2", ApiUtils.EllipsizeIfNeeded(last_status.NowPlaying.TwoLineSubtitle, 256) }
                                    };
                    now_playing["three_line"] = new JDictionary
                                    {
                                        { "line1", ApiUtils.EllipsizeIfNeeded(last_status.NowPlaying.ThreeLineTitle, 256) },
                                        { "line2", ApiUtils.EllipsizeIfNeeded(last_status.NowPlaying.ThreeLineSubtitle, 256) },
                                        { "line3", ApiUtils.EllipsizeIfNeeded(last_status.NowPlaying.ThreeLineSubsubtitle, 256) }
                                    };

                    if (last_status.NowPlaying.Image != null)
                        now_playing["image_key"] = last_status.NowPlaying.Image.ToApiImageKey();
                    if (last_status.NowPlaying.ArtistImages.Count > 0)
                    {
                        // Distinct removes repeated artist images before they are turned into
                        // keys.
                        now_playing["artist_image_keys"] = new JList(last_status.NowPlaying.ArtistImages.Distinct().Select(x => x.ToApiImageKey()));
                    }
                }
            }
            return jd;
        }

        JDictionary EndpointToJson(Endpoint ep)
        {
            var jd = new JDictionary();
            jd["output_id"] = ep.EndpointId.Encode();
            // ep.Zone is dereferenced with no null check; every caller shown here passes only
            // endpoints that have a zone.
            jd["zone_id"] = ep.Zone.ZoneId.Encode();

            jd["can_group_with_output_ids"] = new JList(ep.LinkCandidates.Select(x => x.EndpointId.Encode()));
            jd["display_name"] = ep.Name ?? "Unnamed";

            // Endpoints with no volume control, or with fixed or temporarily unavailable volume, get no "volume"
            // key at all.
            if (ep.VolumeControlType != VolumeControlType.None &&
                ep.VolumeControlType != VolumeControlType.Fixed &&
                ep.VolumeControlType != VolumeControlType.TemporarilyUnavailable)
            {
                var vol = new JDictionary();
                // DigitalAttenuationDb maps to "db" and Incremental to "incremental". Every other
                // controllable type becomes "number".
                switch (ep.VolumeControlType)
                {
                    case VolumeControlType.DigitalAttenuationDb:
                        vol["type"] = "db";
                        break;
                    case VolumeControlType.Incremental:
                        vol["type"] = "incremental";
                        break;
                    default:
                        vol["type"] = "number";
                        break;
                }

                // Incremental volume sends only its type and any limits, without min, max, value,
                // step or mute state.
                if (ep.VolumeControlType != VolumeControlType.Incremental)
                {
                    vol["min"] = ep.MinVolumeDouble;
                    vol["max"] = ep.MaxVolumeDouble;
                    vol["value"] = ep.VolumeDouble;
                    vol["step"] = ep.VolumeStepDouble;
                    vol["is_muted"] = ep.IsMuted;
                }

                if (ep.SupportsVolumeLimits)
                {
                    vol["hard_limit_min"] = ep.VolumeHardLimitMin;
                    vol["hard_limit_max"] = ep.VolumeHardLimitMax;
                    vol["soft_limit"] = ep.VolumeSoftLimit;
                }

                jd["volume"] = vol;
            }

            // source_controls is assigned inside the loop, so an endpoint with no source controls
            // has no such key instead of an empty list.
            var scs = new JList();
            foreach (var sc in ep.SourceControls)
            {
                var scjd = new JDictionary
                {
                    {"control_key", sc.ControlKey},
                    {"display_name", sc.DisplayName},
                    {"supports_standby", sc.SupportsStandby},
                    {"status", sc.Status.ToString().ToLowerInvariant()}
                };

                scs.Add(scjd);
                jd["source_controls"] = scs;
            }

            return jd;
        }

        JList GetZonesList()
        {
            var zonelist = new JList();
            foreach (var zone in _broker.Transport.Zones)
            {
                zonelist.Add(ZoneToJson(zone));
            }
            return zonelist;
        }

        JList GetOutputsList()
        {
            var outputslist = new JList();
            // Endpoints without a zone are left out, since EndpointToJson needs one.
            foreach (var ep in _broker.Transport.Endpoints.Where(x => x.Zone != null))
            {
                outputslist.Add(EndpointToJson(ep));
            }
            return outputslist;
        }

        /// <summary>
        /// Accepts either a zone id or an endpoint id. An endpoint id resolves to that endpoint's
        /// zone, which may be null. An undecodable id or another type gives null, and callers
        /// report ZoneNotFound.
        /// </summary>
        Zone FindZone(string zone_or_endpoint_id)
        {
            Sooid sooid;
            if (!Sooid.TryDecode(zone_or_endpoint_id, out sooid)) return null;

            if (sooid.Type == 23) // endpoint
            {
                var ep = _broker.Transport.Endpoints.FirstOrDefault(x => x.EndpointId == sooid);
                if (ep != null)
                    return ep.Zone;
                return null;
            }

            if (sooid.Type == 22) // zone
            {
                return _broker.Transport.Zones.FirstOrDefault(x => x.ZoneId == sooid);
            }

            return null;
        }

        Endpoint FindEndpoint(string endpoint_id)
        {
            Sooid endpoint_sooid;
            // An undecodable id gives null, which callers report as OutputNotFound.
            if (!Sooid.TryDecode(endpoint_id, out endpoint_sooid)) return null;

            return _broker.Transport.Endpoints.FirstOrDefault(x => x.EndpointId == endpoint_sooid);
        }

        void req_get_zones(ApiRequestContext rcx, JDictionary request)
        {
            // One-off snapshot with no subscription; uses the full zone form with seek data.
            rcx.Complete("Success", new JDictionary
            {
                { "zones", GetZonesList() }
            });
        }

        void req_subscribe_zones(ApiRequestContext rcx, JDictionary request)
        {
            ApiUtils.RequireJsonObject(request);

            // Registration comes first so the helper can activate handlers before the initial list
            // is built. Later changes then reach this client through the diff pass.
            _zone_subscriptions.Subscribe(rcx, request);

            rcx.Continue("Subscribed", new JDictionary
            {
                { "zones", GetZonesList() }
            }, true);

            // Entitled clients also get every zone's current waveform and forced lyrics at once,
            // sent only to this client.
            if (rcx.Client.Entitlements.Contains("display_zone"))
            {
                foreach (var zone in _broker.Transport.Zones)
                {
                    var jd = ZoneWaveformToJson(zone);
                    rcx.Continue("WaveformChanged", jd, true);
                    UpdateLyrics(zone, new[] { rcx }, true);
                }
            }
        }

        void req_unsubscribe_zones(ApiRequestContext rcx, JDictionary request)
        {
            ApiUtils.RequireJsonObject(request);

            _zone_subscriptions.Unsubscribe(rcx, request);
        }

        void req_get_outputs(ApiRequestContext rcx, JDictionary request)
        {
            rcx.Complete("Success", new JDictionary
            {
                { "outputs", GetOutputsList() }
            });
        }

        void req_subscribe_outputs(ApiRequestContext rcx, JDictionary request)
        {
            ApiUtils.RequireJsonObject(request);

            _output_subscriptions.Subscribe(rcx, request);

            rcx.Continue("Subscribed", new JDictionary
            {
                { "outputs", GetOutputsList() }
            }, true);
        }

        void req_unsubscribe_outputs(ApiRequestContext rcx, JDictionary request)
        {
            ApiUtils.RequireJsonObject(request);

            _output_subscriptions.Unsubscribe(rcx, request);
        }

        void req_transfer_zone(ApiRequestContext rcx, JDictionary request)
        {
            ApiUtils.RequireJsonObject(request);

            // Either side may be a zone or an endpoint; an endpoint stands for its zone.
            var from = FindZone(request.GetString("from_zone_or_output_id"));
            var to = FindZone(request.GetString("to_zone_or_output_id"));

            if (from == null || to == null)
            {
                rcx.Complete("ZoneNotFound");
                return;
            }

            _broker.Transport.Transfer(from, to, result => {
                // Success is delayed so the transfer's zone change messages go out first. NotFound
                // maps to ZoneNotFound, and any other failure sends its text as info.
                if (result.IsSuccess) Delay(() => { rcx.Complete("Success"); });
                else if (result.Status == Status.NotFound)
                {
                    rcx.Complete("ZoneNotFound");
                }
                else
                {
                    rcx.Complete("UnexpectedError", new JDictionary { { "info", result.ToString() } });
                }
            });
        }

        void req_group_outputs(ApiRequestContext rcx, JDictionary request)
        {
            ApiUtils.RequireJsonObject(request);

            var eps = new List<Endpoint>();
            // The first id that does not resolve ends the request with OutputNotFound before
            // anything is grouped.
            foreach (var id in request.GetStringList("output_ids"))
            {
                var ep = FindEndpoint(id);
                if (ep == null)
                {
                    rcx.Complete("OutputNotFound");
                    return;
                }
                eps.Add(ep);
            }

            // An empty id list succeeds without calling the transport.
            if (eps.Count == 0)
            {
                rcx.Complete("Success");
                return;
            }

            // The first listed output's zone is the one passed to LinkEndpoints with the full
            // list.
            _broker.Transport.LinkEndpoints(eps[0].Zone, eps, result => {
                if (result.Status == Status.Success) Delay(() => { rcx.Complete("Success"); });
                else if (result.Status == Status.NotSupported)
                {
                    rcx.Complete("NotSupported");
                }
                else
                {
                    rcx.Complete("UnexpectedError", new JDictionary { { "message", result.ToString() } });
                }
            });
        }

        void req_ungroup_outputs(ApiRequestContext rcx, JDictionary request)
        {
            ApiUtils.RequireJsonObject(request);

            var eps = new List<Endpoint>();
            // Same all-or-nothing resolution as grouping; an empty list is passed on to
            // UnlinkEndpoints.
            foreach (var id in request.GetStringList("output_ids"))
            {
                var ep = FindEndpoint(id);
                if (ep == null)
                {
                    rcx.Complete("OutputNotFound");
                    return;
                }
                eps.Add(ep);
            }

            _broker.Transport.UnlinkEndpoints(eps, result => {
                if (result.Status == Status.Success) Delay(() => { rcx.Complete("Success"); });
                else
                {
                    rcx.Complete("UnexpectedError", new JDictionary { { "message", result.ToString() } });
                }
            });
        }

        void req_pause_all(ApiRequestContext rcx, JDictionary request)
        {
            // Pauses every zone without checking its state, then replies after the next diff pass.
            foreach (var zone in _broker.Transport.Zones)
            {
                zone.Pause();
            }

            Delay(() => { rcx.Complete("Success"); });
        }

        void req_standby(ApiRequestContext rcx, JDictionary request)
        {
            ApiUtils.RequireJsonObject(request);

            var ep = FindEndpoint(request.GetString("output_id"));

            if (ep == null)
            {
                rcx.Complete("OutputNotFound");
                return;
            }

            var control_key = request.GetOptString("control_key");

            // With no control_key, the whole endpoint goes to standby if any of its source
            // controls supports standby.
            if (control_key == null)
            {
                if (ep.SourceControls.Any(x => x.SupportsStandby == true))
                {
                    ep.Standby();
                    Delay(() => { rcx.Complete("Success"); });
                }
                else
                {
                    rcx.Complete("NotSupported");
                }
                return;
            }

            // With a control_key, only the first control with that key is used. An unknown key
            // gives SourceControlNotFound.
            foreach (var sc in ep.SourceControls)
            {
                if (sc.ControlKey == control_key)
                {
                    if (sc.SupportsStandby == true)
                    {
                        sc.Standby();
                        Delay(() => { rcx.Complete("Success"); });
                    }
                    else
                    {
                        rcx.Complete("NotSupported");
                    }
                    return;
                }
            }

            rcx.Complete("SourceControlNotFound");
        }

        void req_toggle_standby(ApiRequestContext rcx, JDictionary request)
        {
            ApiUtils.RequireJsonObject(request);

            var ep = FindEndpoint(request.GetString("output_id"));
            if (ep == null)
            {
                rcx.Complete("OutputNotFound");
                return;
            }

            // Unlike standby, the key is read with GetString here, so toggling always names one
            // source control.
            var control_key = request.GetString("control_key");

            foreach (var sc in ep.SourceControls)
            {
                if (sc.ControlKey == control_key)
                {
                    if (sc.SupportsStandby == true)
                    {
                        sc.ToggleStandby();
                        Delay(() => { rcx.Complete("Success"); });
                    }
                    else
                    {
                        rcx.Complete("NotSupported");
                    }
                    return;
                }
            }

            rcx.Complete("SourceControlNotFound");
        }

        void req_convenience_switch(ApiRequestContext rcx, JDictionary request)
        {
            ApiUtils.RequireJsonObject(request);

            var ep = FindEndpoint(request.GetString("output_id"));
            if (ep == null)
            {
                rcx.Complete("OutputNotFound");
                return;
            }

            var control_key = request.GetOptString("control_key");
            if (control_key == null)
            {
                // With no control_key the endpoint itself switches. Failure is reported at once,
                // success after the next diff pass.
                ep.ConvenienceSwitch(result => {
                    if (result.IsSuccess) 
                        Delay(() => { rcx.Complete("Success"); });
                    else
                        rcx.Complete("Failed");
                });
            }
            else
            {
                // The first matching source control switches. The request completes from its
                // callback, and an unknown key completes with SourceControlNotFound.
                foreach (var sc in ep.SourceControls)
                {
                    if (sc.ControlKey == control_key)
                    {
                        sc.ConvenienceSwitch(result => {
                            if (result.IsSuccess) 
                                Delay(() => { rcx.Complete("Success"); });
                            else
                                rcx.Complete("Failed");
                        });
                        return;
                    }
                }
                rcx.Complete("SourceControlNotFound");
            }
        }

        void req_mute_all(ApiRequestContext rcx, JDictionary request)
        {
            ApiUtils.RequireJsonObject(request);

            var how = request.GetString("how");
            switch (how)
            {
                case "mute":
                    // Only available endpoints are muted. This path completes through Delay and
                    // returns.
                    foreach (var ep in _broker.Transport.Endpoints)
                    {
                        if (ep.IsAvailable) ep.SetMute(true);
                    }
                    Delay(() => { rcx.Complete("Success"); });
                    return;
                case "unmute":
                    // This path breaks out of the switch and completes with Success right after
                    // the calls.
                    foreach (var ep in _broker.Transport.Endpoints)
                    {
                        if (ep.IsAvailable) ep.SetMute(false);
                    }
                    break;
                default:
                    rcx.Complete("InvalidHow");
                    return;
            }
            rcx.Complete("Success");
        }

        void req_mute(ApiRequestContext rcx, JDictionary request)
        {
            ApiUtils.RequireJsonObject(request);

            var ep = FindEndpoint(request.GetString("output_id"));
            if (ep == null)
            {
                rcx.Complete("OutputNotFound");
                return;
            }

            var how = request.GetString("how");
            switch (how)
            {
                // Each valid how completes through Delay. An unknown how completes at once with
                // InvalidHow and changes nothing.
                case "mute":
                    ep.SetMute(true);
                    Delay(() => { rcx.Complete("Success"); });
                    break;
                case "unmute":
                    ep.SetMute(false);
                    Delay(() => { rcx.Complete("Success"); });
                    break;
                case "toggle":
                    ep.ToggleMute();
                    Delay(() => { rcx.Complete("Success"); });
                    break;
                default:
                    rcx.Complete("InvalidHow");
                    return;
            }
        }

        void req_change_name(ApiRequestContext rcx, JDictionary request)
        {
            // Example: "  Den " becomes "Den". An all-space or empty name becomes null before
            // being passed to SetName.
            var name = request.GetOptString("name");
            if (name != null) name = name.Trim();
            if (name == "") name = null;
            var object_id = request.GetString("zone_or_output_id");

            Sooid sooid;
            // The decoded type picks zone or endpoint. An undecodable id or any other type gives
            // InvalidRequest.
            if (Sooid.TryDecode(object_id, out sooid))
            {
                if (sooid.Type == 22) // zone
                {
                    var zone = FindZone(object_id);
                    if (zone != null)
                    {
                        zone.SetName(name);
                        rcx.Complete("Success");
                    }
                    else
                    {
                        rcx.Complete("ZoneNotFound");
                    }
                    return;
                }
                if (sooid.Type == 23) // endpoint
                {
                    var ep = FindEndpoint(object_id);
                    if (ep != null)
                    {
                        ep.SetName(name);
                        rcx.Complete("Success");
                    }
                    else
                    {
                        rcx.Complete("OutputNotFound");
                    }
                    return;
                }
                rcx.Complete("InvalidRequest");
                return;
            }
            rcx.Complete("InvalidRequest");
        }

        void req_change_volume_limits(ApiRequestContext rcx, JDictionary request)
        {
            ApiUtils.RequireJsonObject(request);

            var ep = FindEndpoint(request.GetString("output_id"));
            if (ep == null)
            {
                rcx.Complete("OutputNotFound");
                return;
            }

            // Each limit is optional; a missing one is passed on as null.
            var hard_limit_min = request.GetOptDouble("hard_limit_min");
            var hard_limit_max = request.GetOptDouble("hard_limit_max");
            var soft_limit = request.GetOptDouble("soft_limit");

            ep.SetVolumeLimits(hard_limit_min, hard_limit_max, soft_limit, result => {

                // The request completes straight from the transport status without waiting for a
                // diff pass.
                rcx.Complete(result.Status, null);
            });
        }

        void req_change_volume(ApiRequestContext rcx, JDictionary request)
        {
            ApiUtils.RequireJsonObject(request);

            var ep = FindEndpoint(request.GetString("output_id"));
            if (ep == null)
            {
                rcx.Complete("OutputNotFound");
                return;
            }

            var how = request.GetString("how");
            switch (how)
            {
                case "absolute":
                    // Each volume callback queues its completion, so the reply waits for the first
                    // diff pass after the callback runs.
                    ep.SetVolumeDouble(request.GetDouble("value"), result => { Delay(() => rcx.Complete(result.Status.ToString())); });
                    break;
                case "relative":
                    ep.IncrementVolumeDouble(request.GetDouble("value"), result => { Delay(() => rcx.Complete(result.Status.ToString())); });
                    break;
                case "relative_step":
                    // The value counts steps. Example: value -2 with a step of 0.5 gives a change
                    // of -1.0.
                    ep.IncrementVolumeDouble(request.GetDouble("value") * ep.VolumeStepDouble, result => { Delay(() => rcx.Complete(result.Status.ToString())); });
                    break;
                default:
                    rcx.Complete("InvalidHow");
                    return;
            }
        }

        void req_control(ApiRequestContext rcx, JDictionary request)
        {
            ApiUtils.RequireJsonObject(request);

            // The zone is checked before the control name, so an unknown zone wins over an unknown
            // control.
            var zone = FindZone(request.GetString("zone_or_output_id"));
            var control = request.GetString("control");

            if (zone == null)
            {
                rcx.Complete("ZoneNotFound");
                return;
            }

            switch (control)
            {
                case "play": zone.Play(); break;
                case "pause": zone.Pause(); break;
                case "playpause": zone.PlayPause(); break;
                // "stop" maps to Suspend.
                case "stop": zone.Suspend(); break;
                case "previous": zone.Previous(); break;
                case "next": zone.Next(); break;
                default: rcx.Complete("InvalidControl"); return;
            }

            Delay(() => { rcx.Complete("Success"); });
        }

        void req_seek(ApiRequestContext rcx, JDictionary request)
        {
            ApiUtils.RequireJsonObject(request);

            var zone = FindZone(request.GetString("zone_or_output_id"));
            var how = request.GetString("how");
            // seconds is read before the zone lookup, so it is read even when the zone turns out
            // missing.
            var seconds = request.GetInt("seconds");

            if (zone == null)
            {
                rcx.Complete("ZoneNotFound");
                return;
            }

            switch (how)
            {
                case "relative":
                    // Both seek forms complete from the result status without Delay.
                    zone.SeekRelative(seconds, result => { rcx.Complete(result.Status.ToString()); });
                    break;
                case "absolute":
                    zone.Seek(seconds, result => { rcx.Complete(result.Status.ToString()); });
                    break;
                default:
                    rcx.Complete("InvalidHow");
                    break;
            }
        }

        void req_change_settings(ApiRequestContext rcx, JDictionary request)
        {
            ApiUtils.RequireJsonObject(request);

            var zone = FindZone(request.GetString("zone_or_output_id"));

            if (zone == null)
            {
                rcx.Complete("ZoneNotFound");
                return;
            }

            var shuffle = request.GetOptBool("shuffle");
            var auto_radio = request.GetOptBool("auto_radio");
            var loop = request.GetOptString("loop");

            // The loop value is checked first, and an invalid one returns before shuffle or
            // auto_radio are applied, so nothing changes.
            if (loop != null)
            {
                switch (loop)
                {
                    case "loop":
                        zone.SetLoop(LoopMode.Loop);
                        break;
                    case "loop_one":
                        zone.SetLoop(LoopMode.LoopOne);
                        break;
                    case "disabled":
                        zone.SetLoop(LoopMode.Disabled);
                        break;
                    case "next":
                        // "next" cycles Disabled to Loop, Loop to LoopOne, and LoopOne to
                        // Disabled.
                        zone.SetLoop(_NextLoop(zone.Loop));
                        break;
                    default:
                        rcx.Complete("InvalidLoop");
                        return;
                }
            }

            // Absent flags leave the current setting as is.
            if (shuffle != null) zone.SetShuffle(shuffle.Value);
            if (auto_radio != null) zone.SetAutoSwim(auto_radio.Value);

            Delay(() => { rcx.Complete("Success"); });
        }

        LoopMode _NextLoop(LoopMode loop)
        {
            switch (loop)
            {
                case LoopMode.Disabled: return LoopMode.Loop;
                case LoopMode.Loop: return LoopMode.LoopOne;
                case LoopMode.LoopOne: return LoopMode.Disabled;
                // Any loop value outside the three cycled ones throws, and the request does not
                // complete.
                default: throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// One client's live view of a zone's queue from the current item on, capped at
        /// MaxItemCount. After the first "Subscribed" list, each change is sent as a full
        /// replacement.
        /// </summary>
        class QueueSubscription
        {
            public string SubscriptionKey;
            public Sooid ZoneId;
            public ApiRequestContext Cx;
            public int MaxItemCount;

            /// <summary>
            /// The zone object this subscription resolved by id. A different object with the same
            /// id makes Update rebuild the query.
            /// </summary>
            private Zone _zone;
            private Query<TransportItem> _query;

            private bool _did_initial_response;
            /// <summary>
            /// Items last sent to the client. Diff compares against it, and it stays null until the
            /// first query result has been answered.
            /// </summary>
            private List<TransportItem> _last_items;

            public void Unsubscribe()
            {
                if (_query != null)
                    _query.Dispose();
            }

            void ev_changed(Query<TransportItem> query)
            {
                // Events from a query that was already replaced are ignored.
                if (_query != query) return;

                // Example: current index 4 with MaxItemCount 3 gives items 4, 5 and 6. A null
                // index skips every item, so the list is empty.
                var q = _query.Skip(_zone.Queue.CurrentItemIndex ?? _query.Count).Take(MaxItemCount).ToList();
                Diff(q);
            }

            void Diff(List<TransportItem> items)
            {
                // Diff assumes the initial response has already set _last_items.
                if (_last_items == null) throw new InvalidOperationException();

                // Lists of equal length whose items are pairwise equal under != send nothing.
                if (items.Count == _last_items.Count)
                {
                    bool equal = true;
                    for (int a = 0; a < items.Count; a++)
                    {
                        if (items[a] != _last_items[a])
                        {
                            equal = false;
                            break;
                        }
                    }
                    if (equal) return;
                }

                var jd = new JDictionary();
                var changes = new JList();
                jd["changes"] = changes;

                // No fine-grained diff. Example: 3 old items and 2 new give one remove at index 0
                // with count 3, then one insert at index 0 with 2 items.
                if (_last_items.Count > 0)
                {
                    changes.Add(new JDictionary { { "operation", "remove" }, { "index", 0 }, { "count", _last_items.Count } });
                }

                if (items.Count > 0)
                {
                    changes.Add(new JDictionary { { "operation", "insert" }, { "index", 0 }, { "items", new JList(items.Select(x => MakeQueueItem(x))) } });
                }

                Cx.Continue("Changed", jd, true);

                // Stores a copy so later changes to the passed list do not alter the baseline.
                _last_items = items.ToList();
            }

            JDictionary MakeQueueItem(TransportItem ti)
            {
                var jd = new JDictionary
                {
                    { "queue_item_id", ti.TransportItemId },
                    { "length", ti.Tracks.Sum(x=>x.Track.LengthSeconds) },
                    { "image_key", ti.Tracks[0].Track.Album.Image.ToApiImageKey() }
                };

                var performers = new List<string>(); // Credits and MainPerformers
                var credits = new List<string>(); // Credits and MainPerformers (only those for jazz, classical and vocal works)
                var genres = ti.Tracks[0].Track.Album.Genres;
                // Decided once from the first track's album genres. It controls whether composer
                // credits join the second line.
                var simplified_jca = genres.Contains("Jazz") || genres.Contains("Classical") || genres.Contains("vocal");
                foreach (var track in ti.Tracks)
                {
                    foreach (var performer in track.Track.Album.MainPerformers)
                    {
                        if (!performers.Contains(performer.Name)) performers.Add(performer.Name);
                    }
                    // Performer credits from every track, without repeats, always go into the
                    // credits line.
                    foreach (var credit in track.Track.Credits.Where(x => x.Type == CreditType.Performer || x.Type == CreditType.Performer || x.Type == CreditType.Performer))
                    {
                        if (!performers.Contains(credit.Performer.Name)) performers.Add(credit.Performer.Name);
                        if (!credits.Contains(credit.Performer.Name)) credits.Add(credit.Performer.Name);
                    }
                    foreach (var credit in track.Track.Credits.Where(x => x.Type == CreditType.Composer))
                    {
                        if (simplified_jca && !credits.Contains(credit.Performer.Name)) credits.Add(credit.Performer.Name);
                    }
                }
                if (performers.Count > 1)
                {
                    performers.Remove("Various Artists");
                }
                // Example: credits "A" and "B" give "A / B".
                var line23 = string.Join(" / ", credits);
                // A single-track item shows its track title; a multi-track item shows the first
                // track's work title.
                var line1 = ti.Tracks.Count == 1 ? ti.Tracks[0].Track.Title : ti.Tracks[0].Track.Performance.Work.Title;
                var one_lin = new JDictionary();
                jd["one_line"] = one_lin;
                var two_lin = new JDictionary();
                jd["two_line"] = two_lin;
                var three_lin = new JDictionary();
                jd["three_line"] = three_lin;
                // Example: work "Quartet" with credits "A / B" gives "Quartet - A / B" on one
                // line.
                one_lin["line1"] = ApiUtils.EllipsizeIfNeeded(line1 + " - " + line23, 256);
                two_lin["line1"] = ApiUtils.EllipsizeIfNeeded(line1, 256);
                two_lin["line2"] = ApiUtils.EllipsizeIfNeeded(line23, 256);
                three_lin["line1"] = ApiUtils.EllipsizeIfNeeded(line1, 256);
                three_lin["line2"] = ApiUtils.EllipsizeIfNeeded(line23, 256);
                three_lin["line3"] = ApiUtils.EllipsizeIfNeeded(ti.Tracks[0].Track.Album.Title, 256);
                return jd;
            }

            public void Update(Zalsabex.Broker.Api.Broker broker)
            {
                // Resolved by ZoneId on each call, so a replaced zone object or a removed zone is
                // noticed here.
                var zone = broker.Transport.Zones.FirstOrDefault(x => x.ZoneId == ZoneId);
                if (zone != _zone)
                {
                    // The old query is detached and disposed before a new one is requested, so
                    // stale events cannot reach the client.
                    if (_query != null)
                    {
                        _query.Changed -= ev_changed;
                        _query.Dispose();
                        _query = null;
                    }

                    _zone = zone;

                    if (_zone != null)
                    {
                        _zone.Queue.ItemsQuery(result => {
                            // Checks that the result still belongs to the current zone; a result
                            // for an older zone is disposed and ignored.
                            if (_zone != zone)
                            {
                                result.Value.Dispose();
                                return;
                            }

                            _query = result.Value;
                            _query.Changed += ev_changed;

                            var q = _query.Skip(_zone.Queue.CurrentItemIndex ?? _query.Count).Take(MaxItemCount).ToList();

                            // The first result answers the subscription with "Subscribed". Results
                            // after a zone swap are diffed against the previous items.
                            if (!_did_initial_response)
                            {
                                _did_initial_response = true;
                                _last_items = q;
                                Cx.Continue("Subscribed", new JDictionary
                                {
                                    { "items", q.Select(x=>MakeQueueItem(x)) }
                                }, true);
                            }
                            else
                            {
                                Diff(q);
                            }
                        });
                    }
                }
            }
        }

        void req_subscribe_queue(ApiRequestContext rcx, JDictionary request)
        {
            ApiUtils.RequireJsonObject(request);

            var zone = FindZone(request.GetString("zone_or_output_id"));
            if (zone == null)
            {
                rcx.Complete("ZoneNotFound");
                return;
            }

            var sub = new QueueSubscription
            {
                SubscriptionKey = request.GetString("subscription_key"),
                ZoneId = zone.ZoneId,
                Cx = rcx,
                MaxItemCount = request.GetOptInt("max_item_count") ?? int.MaxValue
            };

            // Client disconnect removes and disposes the subscription without sending any message.
            rcx.Client.Disconnected += () =>
            {
                _queue_subs.Remove(sub);
                sub.Unsubscribe();
            };

            _queue_subs.Add(sub);

            // Starts the queue query. The "Subscribed" reply is sent later, when the query result
            // arrives.
            sub.Update(_broker);
        }

        void req_unsubscribe_queue(ApiRequestContext cx, JDictionary request)
        {
            // Matches both the client and the subscription key, so one client cannot end another
            // client's subscription.
            var subs = _queue_subs.Where(x => x.Cx.Client == cx.Client && x.SubscriptionKey == request.GetString("subscription_key")).ToList();

            bool found = false;
            foreach (var sub in subs)
            {
                _queue_subs.Remove(sub);
                sub.Unsubscribe();
                // Each matched subscription's own context is ended with "Unsubscribed"; then the
                // unsubscribe request itself completes.
                sub.Cx.Complete("Unsubscribed");
                found = true;
            }
            if (found) cx.Complete("Success");
            else cx.Complete("SubscriptionNotFound");
        }

        void req_play_from_here(ApiRequestContext rcx, JDictionary request)
        {
            ApiUtils.RequireJsonObject(request);

            var zone = FindZone(request.GetString("zone_or_output_id"));

            if (zone == null)
            {
                rcx.Complete("ZoneNotFound");
                return;
            }

            // The queue item id arrives as a string and is parsed as a long.
            zone.Queue.PlayFromHere(long.Parse(request.GetString("queue_item_id")));
            Delay(() => { rcx.Complete("Success"); });
        }

        enum PlaybackMethod { PlayNow, AddNext, AddToQueue, ShufflePlay, ZalsabexRadio }

        /// <summary>
        /// Only shuffle play limits the swim to the library.
        /// </summary>
        private bool _GetSwimLimitToLibrary(PlaybackMethod method)
        {
            return method == PlaybackMethod.ShufflePlay;
        }

        private bool _GetSwimLimitToSeed(PlaybackMethod method)
        {
            // Every method except radio keeps the swim limited to its seed.
            return method != PlaybackMethod.ZalsabexRadio;
        }

        /// <summary>
        /// Shared option set for every queue-based play.
        /// </summary>
        private PlaySooidOptionalParameters _CreateDefaultsPlaySooidOptionalParameters()
        {
            var opt = new PlaySooidOptionalParameters();
            opt.IncludeHidden = true;
            opt.AlbumFavoritesOnly = false;
            opt.PerformancesIncludeAll = true;
            opt.FromPlaylistItem = null;
            opt.MixFromIndex = 0;
            return opt;
        }

        private SwimParameters _CreateDefaultsSwimParameters(PlaybackMethod method, Sooid? sooidtoplay = null)
        {
            // Sooids stays null when no seed is given, as in the genre path, which sets Genres
            // instead.
            var parameters = new SwimParameters
            {
                BrokerId = _broker.BrokerId,
                IncludeHidden = true,
                Priority = SwimPriority.Now,
                LimitToLibrary = _GetSwimLimitToLibrary(method),
                LimitToSeed = _GetSwimLimitToSeed(method),
                PreplayTrackFromSeed = true,
                Sooids = sooidtoplay == null ? null : new List<Sooid> { sooidtoplay.Value }
            };

            return parameters;
        }

        private PlayParameters _CreateDefaultPlayParameters(PlaybackMethod method)
        {
            var parameters = new PlayParameters
            {
                ClickSource = "ZalsabexAPI",
                ClickElement = method == PlaybackMethod.PlayNow ? "play_now" :
                                  method == PlaybackMethod.AddNext ? "add_next" :
                                  method == PlaybackMethod.AddToQueue ? "add_to_queue" :
                                  method == PlaybackMethod.ShufflePlay ? "shuffle_play" :
                                  method == PlaybackMethod.ZalsabexRadio ? "zalsabex_radio" :
                                  null
            };

            // Shuffle play sets Shuffle and plays now. Radio falls into the switch default and
            // also plays now.
            if (method == PlaybackMethod.ShufflePlay)
            {
                parameters.Shuffle = true;
                parameters.Priority = PlayPriority.Now;
            }
            else
            {
                switch (method)
                {
                case PlaybackMethod.PlayNow: parameters.Priority = PlayPriority.Now; break;
                case PlaybackMethod.AddNext: parameters.Priority = PlayPriority.Next; break;
                case PlaybackMethod.AddToQueue: parameters.Priority = PlayPriority.Queue; break;
                default: parameters.Priority = PlayPriority.Now; break;
                }
            }

            return parameters;
        }

        /// <summary>
        /// The accepted how strings map one to one onto the enum; anything else returns false with
        /// the default value.
        /// </summary>
        bool TryParsePlaybackMethod(string how, out PlaybackMethod method)
        {
            switch (how)
            {
                case "play_now": method = PlaybackMethod.PlayNow; return true;
                case "add_next": method = PlaybackMethod.AddNext; return true;
                case "add_to_queue": method = PlaybackMethod.AddToQueue; return true;
                case "shuffle_play": method = PlaybackMethod.ShufflePlay; return true;
                case "zalsabex_radio": method = PlaybackMethod.ZalsabexRadio; return true;
                default: method = default(PlaybackMethod); return false;
            }
        }

        enum PlaybackType { Swim, Queue }

        void _HandlePlayFeedbackResult(ApiRequestContext rcx, PlaybackType playback_type, Result<PlayFeedback> res)
        {
            if (res.IsSuccess)
            {
                var pfb = res.Value;
                // An action of None, or PlayedTracks with zero items, completes at once with
                // NoItemsToPlay.
                if (pfb.Action == PlayAction.None)
                {
                    rcx.Complete("NoItemsToPlay");
                    return;
                }

                if (pfb.Action == PlayAction.PlayedTracks && pfb.ItemCount == 0)
                {
                    rcx.Complete("NoItemsToPlay");
                    return;
                }

                // Success is delayed so the zone change is sent before the reply and its play
                // feedback.
                Delay(() => { rcx.Complete("Success", new JDictionary { { "playfeedback", ApiUtils.ToZalsabexApi(res.Value) } }); });
            }
            else
            {
                // Any failed result completes at once with the same error code.
                rcx.Complete("UnexpectedError2");
            }
        }

        /// <summary>
        /// Turns the callback into an awaitable task by completing a TaskCompletionSource from the
        /// transport's result callback.
        /// </summary>
        async Task<Result<PlayFeedback>> PlaySooidAsync(Zone zone, Sooid profileid, PlayParameters parameters, PlaySooidOptionalParameters opt, Sooid sooidtoplay)
        {
            var tcs = new TaskCompletionSource<Result<PlayFeedback>>();
            _broker.Transport.PlaySooid(zone, profileid, parameters, opt, sooidtoplay, result => { tcs.SetResult(result); });
            return await tcs.Task;
        }

        async Task<Result<PlayFeedback>> PlaySwimSooidAsync(Zone zone, Sooid profileid, SwimParameters parameters)
        {
            var tcs = new TaskCompletionSource<Result<PlayFeedback>>();
            // The click source is set for the zone before the swim starts.
            AnalyticsContextManager.Instance?.SetClickPlaySource(zone.ZoneId, "api");
            _broker.Transport.PlaySwim(zone, profileid, parameters, result => { tcs.SetResult(result); });
            return await tcs.Task;
        }

        async Task req_play(ApiRequestContext rcx, JDictionary request)
        {
            ApiUtils.RequireJsonObject(request);

            var zone = FindZone(request.GetString("zone_or_output_id"));
            if (zone == null)
            {
                rcx.Complete("ZoneNotFound");
                return;
            }

            Sooid profile_id;
            // The profile id must decode and must belong to the current account before anything
            // plays.
            if (!Sooid.TryDecode(request.GetOptString("profile_id"), out profile_id))
            {
                rcx.Complete("InvalidProfileId");
                return;
            }
            if (_broker.Accounts.Account.Profiles.All(x => x.ProfileId != profile_id))
            {
                rcx.Complete("ProfileNotFound");
                return;
            }

            var object_id = request.GetOptString("object_id");
            var genre_name = request.GetOptString("genre_name");
            var how_str = request.GetOptString("how") ?? "play_now";

            // Exactly one of object_id and genre_name must be present. Example: both given sum to
            // 2 and neither to 0, and either way the request gets InvalidRequest.
            if (Convert.ToInt32(!string.IsNullOrEmpty(object_id)) + Convert.ToInt32(!string.IsNullOrEmpty(genre_name)) != 1)
            {
                rcx.Complete("InvalidRequest");
                return;
            }

            PlaybackMethod how;
            if (!TryParsePlaybackMethod(how_str, out how))
            {
                rcx.Complete("InvalidPlaybackMethod");
                return;
            }

            if (!string.IsNullOrEmpty(genre_name))
            {
                // A genre can be played only as radio, shuffle play or play now.
                if (how != PlaybackMethod.ZalsabexRadio && how != PlaybackMethod.ShufflePlay && how != PlaybackMethod.PlayNow)
                {
                    rcx.Complete("InvalidPlaybackMethod");
                    return;
                }
                var genre_result = await _broker.Library.GetGenre(new GetGenreParameters { IncludeHidden = true }, genre_name);
                if (!genre_result.IsSuccess)
                {
                    rcx.Complete("GenreNotFound");
                    return;
                }
                var genre_params = _CreateDefaultsSwimParameters(how);
                // The genre swim has no seed object, only the genre name.
                genre_params.Genres = new List<string> { genre_name };
                AnalyticsContextManager.Instance?.SetClickPlaySource(zone.ZoneId, "api");
                _broker.Transport.PlaySwim(zone, profile_id, genre_params, result =>
                {
                    _HandlePlayFeedbackResult(rcx, PlaybackType.Swim, result);
                });
                return;
            }

            Sooid sooidtoplay;
            if (!Sooid.TryDecode(object_id, out sooidtoplay))
            {
                rcx.Complete("InvalidObjectId");
                return;
            }

            Log.WriteDebug($"transport 3 /play: for object id={sooidtoplay} type={sooidtoplay.Type} how={how} profile_id={profile_id}");

            // The object's type picks the branch. Each branch looks the object up first and
            // replies ObjectIdNotFound if it is missing.
            var type = sooidtoplay.Type;
            if (Zalsabex.Broker.Api.Utils.IsTrackId(type))
            {
                var lookup = await _broker.Library.GetTrackLite(TinySooid.Get(sooidtoplay));
                if (!lookup.IsSuccess)
                {
                    rcx.Complete("ObjectIdNotFound");
                    return;
                }

                // For tracks and albums, radio starts a swim seeded with the object; every other
                // method queues the object through PlaySooid.
                if (how == PlaybackMethod.ZalsabexRadio)
                {
                    var result = await PlaySwimSooidAsync(zone,
                                                 profile_id,
                                                 _CreateDefaultsSwimParameters(how, sooidtoplay));

                    _HandlePlayFeedbackResult(rcx, PlaybackType.Swim, result);
                }
                else
                {
                    var result = await PlaySooidAsync(zone,
                                             profile_id,
                                             _CreateDefaultPlayParameters(how),
                                             _CreateDefaultsPlaySooidOptionalParameters(),
                                             sooidtoplay);

                    _HandlePlayFeedbackResult(rcx, PlaybackType.Queue, result);
                }
            }
            else if (Zalsabex.Broker.Api.Utils.IsAlbumId(type))
            {
                var lookup = await _broker.Library.GetAlbumLite(TinySooid.Get(sooidtoplay));
                if (!lookup.IsSuccess)
                {
                    rcx.Complete("ObjectIdNotFound");
                    return;
                }

                if (how == PlaybackMethod.ZalsabexRadio)
                {
                    var result = await PlaySwimSooidAsync(zone,
                                                 profile_id,
                                                 _CreateDefaultsSwimParameters(how, sooidtoplay));

                    _HandlePlayFeedbackResult(rcx, PlaybackType.Swim, result);
                }
                else
                {
                    var result = await PlaySooidAsync(zone,
                                             profile_id,
                                             _CreateDefaultPlayParameters(how),
                                             _CreateDefaultsPlaySooidOptionalParameters(),
                                             sooidtoplay);

                    _HandlePlayFeedbackResult(rcx, PlaybackType.Queue, result);
                }
            }
            else if (Zalsabex.Broker.Api.Utils.IsPlaylistId(type))
            {
                // Playlists, mixes and works reject radio before the lookup and otherwise play
                // through the queue.
                if (how == PlaybackMethod.ZalsabexRadio)
                {
                    rcx.Complete("InvalidPlaybackMethod");
                    return;
                }

                var lookup = await _broker.Library.Playlists.GetPlaylist(sooidtoplay);
                if (!lookup.IsSuccess)
                {
                    rcx.Complete("ObjectIdNotFound");
                    return;
                }

                var result = await PlaySooidAsync(zone,
                                         profile_id,
                                         _CreateDefaultPlayParameters(how),
                                         _CreateDefaultsPlaySooidOptionalParameters(),
                                         sooidtoplay);

                _HandlePlayFeedbackResult(rcx, PlaybackType.Queue, result);
            }
            else if (Zalsabex.Broker.Api.Utils.IsMixId(type))
            {
                if (how == PlaybackMethod.ZalsabexRadio)
                {
                    rcx.Complete("InvalidPlaybackMethod");
                    return;
                }

                var lookup = await _broker.Library.GetMix(sooidtoplay);
                if (!lookup.IsSuccess)
                {
                    rcx.Complete("ObjectIdNotFound");
                    return;
                }

                var result = await PlaySooidAsync(zone,
                                         profile_id,
                                         _CreateDefaultPlayParameters(how),
                                         _CreateDefaultsPlaySooidOptionalParameters(),
                                         sooidtoplay);

                _HandlePlayFeedbackResult(rcx, PlaybackType.Queue, result);
            }
            else if (Zalsabex.Broker.Api.Utils.IsWorkId(type))
            {
                if (how == PlaybackMethod.ZalsabexRadio)
                {
                    rcx.Complete("InvalidPlaybackMethod");
                    return;
                }

                var lookup = await _broker.Library.GetWorkLite(TinySooid.Get(sooidtoplay));
                if (!lookup.IsSuccess)
                {
                    rcx.Complete("ObjectIdNotFound");
                    return;
                }

                var result = await PlaySooidAsync(zone,
                                         profile_id,
                                         _CreateDefaultPlayParameters(how),
                                         _CreateDefaultsPlaySooidOptionalParameters(),
                                         sooidtoplay);

                _HandlePlayFeedbackResult(rcx, PlaybackType.Queue, result);
            }
            else if (Zalsabex.Broker.Api.Utils.IsPerformerId(type))
            {
                // Performers accept only radio or shuffle play, and both become a swim seeded with
                // the performer.
                if (how != PlaybackMethod.ZalsabexRadio && how != PlaybackMethod.ShufflePlay)
                {
                    rcx.Complete("InvalidPlaybackMethod");
                    return;
                }

                var lookup = await _broker.Library.GetPerformerLite(TinySooid.Get(sooidtoplay));
                if (!lookup.IsSuccess)
                {
                    rcx.Complete("ObjectIdNotFound");
                    return;
                }

                var result = await PlaySwimSooidAsync(zone, 
                                             profile_id, 
                                             _CreateDefaultsSwimParameters(how, sooidtoplay));

                _HandlePlayFeedbackResult(rcx, PlaybackType.Swim, result);
            }
            else if (Zalsabex.Broker.Api.Utils.IsPerformanceId(type))
            {
                var lookup = await _broker.Library.GetPerformanceLite(sooidtoplay);
                if (!lookup.IsSuccess)
                {
                    rcx.Complete("ObjectIdNotFound");
                    return;
                }

                // Performances are looked up before radio is rejected, so an unknown performance
                // id gives ObjectIdNotFound even for radio.
                if (how == PlaybackMethod.ZalsabexRadio)
                {
                    rcx.Complete("InvalidPlaybackMethod");
                    return;
                }

                var result = await PlaySooidAsync(zone,
                                         profile_id,
                                         _CreateDefaultPlayParameters(how),
                                         _CreateDefaultsPlaySooidOptionalParameters(),
                                         sooidtoplay);

                _HandlePlayFeedbackResult(rcx, PlaybackType.Queue, result);
            }
            else if (Zalsabex.Broker.Api.Utils.IsChannelId(type))
            {
                var lookup = await _broker.Radio.GetChannel(sooidtoplay);
                if (!lookup.IsSuccess)
                {
                    rcx.Complete("ObjectIdNotFound");
                    return;
                }

                // Channels play through the queue with any method, including radio.
                var result = await PlaySooidAsync(zone,
                                         profile_id,
                                         _CreateDefaultPlayParameters(how),
                                         _CreateDefaultsPlaySooidOptionalParameters(),
                                         sooidtoplay);

                _HandlePlayFeedbackResult(rcx, PlaybackType.Queue, result);
            }
            else
            {
                // An id of any other type completes with UnexpectedError after the next diff pass.
                Delay(() => { rcx.Complete("UnexpectedError"); });
            }
        }
    }
}
