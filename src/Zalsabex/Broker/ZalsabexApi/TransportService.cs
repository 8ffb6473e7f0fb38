/*
 * Serves the transport API. It answers requests that list, watch and drive the zones and outputs
 * held by the broker, and it pushes change messages to subscribers. Requests enter through
 * OnRequestReceived, which looks up zones or outputs by encoded id and calls into the broker's
 * transport. Most success replies are queued with Delay, so they go out after the next update
 * pass. Change events from zones, outputs and their lists only mark state dirty. A rate-limited
 * OnThreadExit then runs _UpdateSubscriptions, which diffs the broker's lists against the
 * subscribed lists, sends Changed messages, moves handlers and runs the queued replies.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Base;
using Zalsabex;
using Zalsabex.BitsManagement;
using Zalsabex.JSONExtensions;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Transport;
using Eldelin;
using static Zalsabex.Broker.Transport.Extensions;

namespace Zalsabex.Broker.ZalsabexApi
{
    /// <summary>
    /// Event handlers, request handlers and the update pass all read and write the dirty lists,
    /// subscribed lists, snapshots and delayed actions, which are plain fields with no locking.
    /// </summary>
    public class TransportService : ApiService
    {
        /// <summary>
        /// The constructor only wires the shared activation hooks. No zone or output handler is
        /// attached until a subscription is activated through either helper.
        /// </summary>
        public TransportService(Api.Broker broker)
        {
            _broker = broker;

            // Handlers get attached on the first activation of zone or output subscriptions and
            // removed on the last deactivation, so nothing listens while nobody is subscribed.
            int refcnt = 0;
            // Both lambdas capture refcnt and share it across the zone and output helpers. Each
            // Activated raise adds one and each Deactivated raise subtracts one. Example: zones
            // activate (1, handlers attach), outputs activate (2, nothing), zones deactivate (1,
            // nothing), outputs deactivate (0, handlers detach).
            Action activated = delegate {
                if (++refcnt != 1)
                    return;
                Log.WriteInfo("[roonapi/transport] activating zone subscriptions");
                // Both list events share one handler, and that handler only sets _lists_dirty. The
                // actual diff waits for the next update pass.
                _broker.Transport.Zones.Changed += ev_zones_endpoints_changed;
                _broker.Transport.Endpoints.Changed += ev_zones_endpoints_changed;
                foreach (Api.Zone z in _broker.Transport.Zones)
                    z.Changed += ev_zone_changed;
                foreach (Api.Endpoint ep in _broker.Transport.Endpoints)
                    ep.Changed += ev_endpoint_changed;
                // The subscribed lists are seeded with the current objects, so the first update
                // pass finds no additions. A new subscriber gets the full state from its
                // Subscribed reply, not from a Changed message.
                _subscribed_zones.Replace(_broker.Transport.Zones);
                _subscribed_endpoints.Replace(_broker.Transport.Endpoints);
            };

            Action deactivated = delegate {
                if (--refcnt != 0)
                    return;
                Log.WriteInfo("[roonapi/transport] deactivating zone subscriptions");
                _broker.Transport.Zones.Changed -= ev_zones_endpoints_changed;
                _broker.Transport.Endpoints.Changed -= ev_zones_endpoints_changed;
                // Detaching goes through the _subscribed lists, not the broker's live lists,
                // because only objects in those lists were ever given a handler by
                // _UpdateSubscriptions.
                foreach (Api.Zone z in _subscribed_zones)
                    z.Changed -= ev_zone_changed;
                foreach (Api.Endpoint ep in _subscribed_endpoints)
                    ep.Changed -= ev_endpoint_changed;
                // The lists are emptied so that a later activation starts again from whatever the
                // broker holds at that time.
                _subscribed_zones.Clear();
                _subscribed_endpoints.Clear();
            };

            // The same two delegates go on both helpers, so zone and output subscriptions share
            // one set of handlers and one count.
            _zone_subscriptions.Activated += activated;
            _zone_subscriptions.Deactivated += deactivated;
            _output_subscriptions.Activated += activated;
            _output_subscriptions.Deactivated += deactivated;
        }

        /// <summary>
        /// Compares the object's current JSON against the last JSON sent for it, so property events
        /// that leave the published shape untouched do not reach subscribers.
        /// </summary>
        bool _ActuallyChanged(Api.Endpoint ep)
        {
            // The snapshot is the encoded string of the same EndpointToJson output that
            // subscribers receive, so any difference in that JSON counts as a change.
            string json = JSON.JsonEncode(EndpointToJson(ep), true, false);
            string previous_json;
            // An object with no stored snapshot yet counts as changed, and the snapshot is
            // recorded so later calls compare against it.
            if (!_last_endpoint_data.TryGetValue(ep, out previous_json) || previous_json != json)
            {
                // Example: the first call for an output finds no entry, so it stores the JSON and
                // returns true. A later call that produces identical JSON returns false.
                _last_endpoint_data[ep] = json;
                return true;
            }
            _last_endpoint_data[ep] = json;
            return false;
        }

        /// <summary>
        /// Mirrors the output overload, using ZoneToJson and _last_zone_data. Because zone JSON
        /// embeds the zone's outputs, an output change alone can make this return true.
        /// </summary>
        bool _ActuallyChanged(Api.Zone ep)
        {
            string json = JSON.JsonEncode(ZoneToJson(ep), true, false);
            string previous_json;
            if (!_last_zone_data.TryGetValue(ep, out previous_json) || previous_json != json)
            {
                _last_zone_data[ep] = json;
                return true;
            }
            _last_zone_data[ep] = json;
            return false;
        }

        /// <summary>
        /// Limits subscription updates to about one every 500 ms. A pending one-shot timer blocks
        /// new runs until it fires; once a run produces nothing, the stopwatch stops and the next
        /// call runs straight away.
        /// </summary>
        internal void OnThreadExit()
        {
            // While the one-shot timer is pending, calls return at once. Dirty state stays queued,
            // and the first call after the timer fires does the work.
            if (_timer_pending)
                return;
            // A stopped stopwatch means the last run sent nothing, so this run goes ahead
            // immediately. A running stopwatch means the last run sent messages, and this run
            // waits until 500 ms have passed since that run started.
            if (!_sub_sw.IsRunning || _sub_sw.ElapsedMilliseconds >= 500)
            {
                _sub_sw.Restart();
                // After a productive run the stopwatch keeps running. If the run itself took 500
                // ms or more, next_run is zero or negative, no timer is set, and the next call
                // passes the elapsed check at once.
                if (_UpdateSubscriptions())
                {
                    // Example: if the update took 120 ms, the timer is set for 380 ms, which
                    // closes the 500 ms window.
                    var next_run = 500 - _sub_sw.ElapsedMilliseconds;
                    if (next_run > 0)
                    {
                        _timer_pending = true;
                        // The timer only clears the flag and does not call the update itself.
                        // Pending changes and delayed replies wait for the next OnThreadExit call
                        // after it fires.
                        CallingThread.Current.AddOneShotTimer(next_run, () => { _timer_pending = false; });
                        return;
                    }
                }
                else
                {
                    // Stopping the stopwatch marks the idle state checked above, so the next
                    // change is handled without any wait.
                    _sub_sw.Stop();
                }
            }
        }

        /// <summary>
        /// Returns true only when a Changed message was built for zones or outputs; running delayed
        /// actions alone does not count. The delayed actions run on every call, whether or not the
        /// diff ran.
        /// </summary>
        bool _UpdateSubscriptions()
        {
            bool did_something = false;
            // The update runs when the setting is on (it defaults to true) or when somebody is
            // subscribed to zones; otherwise dirty state builds up until one of those holds.
            if (Bits.Get("zalsabex.broker.core.roonapi_disable_update_transport_subscriptions_if_subscribed").GetBool(true) || _zone_subscriptions.IsSubscribed)
            {
                // There is nothing to diff unless a list event fired or some zone or output
                // reported a change.
                if (_lists_dirty || _dirty_endpoints.Count > 0 || _dirty_zones.Count > 0)
                {
                    // Except here uses the default equality comparer of the zone objects, so
                    // additions and removals are judged by object equality rather than by id.
                    // Replacements that keep the same id are paired up further down.
                    var removed_zones = _subscribed_zones.Except(_broker.Transport.Zones).ToList();
                    var added_zones = _broker.Transport.Zones.Except(_subscribed_zones).ToList();
                    // Outputs whose zone has gone null are also reported as removed, because
                    // EndpointToJson reads the zone id and would fail on them.
                    var removed_endpoints = _subscribed_endpoints.Except(_broker.Transport.Endpoints).Union(_subscribed_endpoints.Where(x => x.Zone == null), EndpointIdComparer.Instance).ToList();
                    var added_endpoints = _broker.Transport.Endpoints.Except(_subscribed_endpoints).Where(x => x.Zone != null).ToList();
                    // Zones that are being added or removed in this pass are taken out of the
                    // changed list, so one zone never shows up in two categories of the same
                    // message.
                    var changed_zones = _dirty_zones.Except(added_zones, ZoneIdComparer.Instance).Except(removed_zones, ZoneIdComparer.Instance).Where(x => _ActuallyChanged(x)).ToList();
                    // _ActuallyChanged runs last, and only for outputs that will really be
                    // reported, so the stored snapshot moves forward only for what gets sent.
                    var changed_endpoints = _dirty_endpoints.Except(added_endpoints).Except(removed_endpoints).Where(x => x.Zone != null).Where(x => _ActuallyChanged(x)).ToList();
                    // A zone can be removed and added again under the same id but as a new object.
                    // That pair is sent as a change and its handler moves to the new object;
                    // iterating a copy lets added_zones be edited inside the loop.
                    foreach (var added_zone in added_zones.ToList())
                    {
                        // Only the first removed zone with a matching id is paired. If none
                        // matches, the added zone stays a plain addition.
                        var removed_zone = removed_zones.FirstOrDefault(x => x.ZoneId == added_zone.ZoneId);
                        if (removed_zone != null)
                        {
                            removed_zones.Remove(removed_zone);
                            added_zones.Remove(added_zone);
                            // The handler swap happens here, so the pair is no longer in the lists
                            // that the later attach and detach loops walk.
                            removed_zone.Changed -= ev_zone_changed;
                            added_zone.Changed += ev_zone_changed;
                            // The re-created zone goes into the changed list without a call to
                            // _ActuallyChanged, so it is sent even if its JSON matches the old
                            // object's.
                            changed_zones.Add(added_zone);
                        }
                    }
                    // Same re-pairing for outputs: a new object carrying an old EndpointId counts
                    // as changed, not as one removal plus one addition.
                    foreach (var added_endpoint in added_endpoints.ToList())
                    {
                        var removed_endpoint = removed_endpoints.FirstOrDefault(x => x.EndpointId == added_endpoint.EndpointId);
                        if (removed_endpoint != null)
                        {
                            removed_endpoints.Remove(removed_endpoint);
                            added_endpoints.Remove(added_endpoint);
                            removed_endpoint.Changed -= ev_endpoint_changed;
                            added_endpoint.Changed += ev_endpoint_changed;
                            // Likewise, a re-created output is reported as changed without
                            // comparing snapshots.
                            changed_endpoints.Add(added_endpoint);
                        }
                    }
                    // A message carries only the keys that have content. Example: one added zone
                    // and no other changes yields a dictionary with zones_added alone.
                    if (added_zones.Count + removed_zones.Count + changed_zones.Count > 0)
                    {
                        var c = new JDictionary();
                        if (added_zones.Count > 0)
                            c["zones_added"] = new JList(added_zones.Select(x => ZoneToJson(x)));
                        if (changed_zones.Count > 0)
                            c["zones_changed"] = new JList(changed_zones.Select(x => ZoneToJson(x)));
                        if (removed_zones.Count > 0)
                            c["zones_removed"] = new JList(removed_zones.Select(x => Sooid.Encode(x.ZoneId)));
                        // did_something is set once a message is built, even when there are no
                        // subscribers to send it to. That keeps the stopwatch running and the rate
                        // limit in force.
                        did_something = true;
                        // Zone changes go only to zone subscribers, and output changes below go
                        // only to output subscribers.
                        foreach (var sub in _zone_subscriptions.Subscribers)
                            sub.Continue("Changed", c);
                    }

                    // The output message is built from its own lists, so one pass can send a zone
                    // message, an output message, both, or neither.
                    if (added_endpoints.Count + removed_endpoints.Count + changed_endpoints.Count > 0)
                    {
                        var c = new JDictionary();
                        if (added_endpoints.Count > 0)
                            c["outputs_added"] = new JList(added_endpoints.Select(x => EndpointToJson(x)));
                        if (changed_endpoints.Count > 0)
                            c["outputs_changed"] = new JList(changed_endpoints.Select(x => EndpointToJson(x)));
                        if (removed_endpoints.Count > 0)
                            c["outputs_removed"] = new JList(removed_endpoints.Select(x => Sooid.Encode(x.EndpointId)));
                        did_something = true;
                        // Every output subscriber receives the same dictionary instance.
                        foreach (var sub in _output_subscriptions.Subscribers)
                            sub.Continue("Changed", c);
                    }

                    // All good now, let's throw away the old stuff
                    foreach (var z in removed_zones)
                        z.Changed -= ev_zone_changed;
                    // Handlers move only after both messages have gone out. Objects that were
                    // paired by id are no longer in these lists, so they are not detached or
                    // attached twice.
                    foreach (var z in added_zones)
                        z.Changed += ev_zone_changed;
                    foreach (var ep in removed_endpoints)
                        ep.Changed -= ev_endpoint_changed;
                    foreach (var ep in added_endpoints)
                        ep.Changed += ev_endpoint_changed;

                    // The subscribed lists take the broker's current lists wholesale, so the next
                    // diff starts from what exists now.
                    _subscribed_zones.Replace(_broker.Transport.Zones);
                    // Dirty objects whose JSON had not changed are dropped here as well;
                    // _ActuallyChanged already filtered them out of the message.
                    _dirty_zones.Clear();
                    _subscribed_endpoints.Replace(_broker.Transport.Endpoints);
                    _dirty_endpoints.Clear();
                    // A list event raised before this reset is folded into the pass that just ran;
                    // one raised after it starts the next pass.
                    _lists_dirty = false;
                }
            }

            // A previous change may have scheduled delegate actions
            var delay_actions = _delay_actions.ToList();
            // The queue is copied and cleared before running. An action that calls Delay therefore
            // queues for the next pass and does not change the list being iterated.
            _delay_actions.Clear();
            foreach (var ac in delay_actions)
            {
                // These are mostly deferred rcx.Complete calls. A request that used Delay is
                // answered after the Changed messages of the same pass.
                ac();
            }

            return did_something;
        }

        /// <summary>
        /// The source argument is ignored; either list changing triggers a full diff of both zones
        /// and outputs.
        /// </summary>
        void ev_zones_endpoints_changed(IDataSource a)
        {
            _lists_dirty = true;
        }

        void ev_zone_changed(Api.Zone zone)
        {
            // The list may take the same zone many times; the Except in the diff collapses the
            // duplicates.
            _dirty_zones.Add(zone);
        }

        /// <summary>
        /// An output change marks its zone dirty as well, since the zone JSON contains that zone's
        /// outputs.
        /// </summary>
        void ev_endpoint_changed(Api.Endpoint endpoint)
        {
            _dirty_endpoints.Add(endpoint);
            // An output with no zone marks only itself, and the diff then reports it as removed
            // instead of changed.
            if (endpoint.Zone != null)
                _dirty_zones.Add(endpoint.Zone);
        }

        /// <summary>
        /// Queued actions run at the end of the next _UpdateSubscriptions.
        /// </summary>
        void Delay(Action ac)
        {
            // A queued reply waits as long as OnThreadExit is held back by the pending timer or
            // the 500 ms window.
            _delay_actions.Add(ac);
        }

        Zalsabex.Broker.Api.Broker _broker;
        /// <summary>
        /// Separate helpers mean zone subscribers receive only zone messages and output subscribers
        /// receive only output messages.
        /// </summary>
        ApiSubscriptionHelper _zone_subscriptions = new ApiSubscriptionHelper();
        ApiSubscriptionHelper _output_subscriptions = new ApiSubscriptionHelper();
        /// <summary>
        /// Set by list events and cleared at the end of each diff.
        /// </summary>
        bool _lists_dirty;
        /// <summary>
        /// These lists hold what subscribers were last told about. The diff compares against them,
        /// and they also decide which objects carry a Changed handler.
        /// </summary>
        List<Api.Zone> _subscribed_zones = new List<Api.Zone>();
        List<Api.Endpoint> _subscribed_endpoints = new List<Api.Endpoint>();
        /// <summary>
        /// Filled by change handlers and may hold duplicates; emptied after each diff.
        /// </summary>
        List<Api.Zone> _dirty_zones = new List<Api.Zone>();
        List<Api.Endpoint> _dirty_endpoints = new List<Api.Endpoint>();
        /// <summary>
        /// Actions are run and cleared on every _UpdateSubscriptions call.
        /// </summary>
        List<Action> _delay_actions = new List<Action>();
        /// <summary>
        /// Keyed by the zone or output object, these hold the last JSON string compared for it.
        /// </summary>
        Dictionary<Api.Zone, string> _last_zone_data = new Dictionary<Api.Zone, string>();
        Dictionary<Api.Endpoint, string> _last_endpoint_data = new Dictionary<Api.Endpoint, string>();
        /// <summary>
        /// Runs from the start of a productive update until a call finds nothing to send.
        /// </summary>
        Stopwatch _sub_sw = new Stopwatch();
        /// <summary>
        /// True only between scheduling the one-shot timer and its firing.
        /// </summary>
        bool _timer_pending;


        ///////////////////////////////////////////////////////////////////////////////////////////////////////
        // ApiService interface
        ///////////////////////////////////////////////////////////////////////////////////////////////////
        public IList<string> ServiceIds { get { return new string[] { "com.roonlabs.transport:1" }; } }

        /// <summary>
        /// Dispatch is on reqname alone; svcname is not checked. Any name not in the switch gets
        /// InvalidRequest.
        /// </summary>
        public void OnRequestReceived(ApiRequestContext rcx, string svcname, string reqname, JDictionary request)
        {
            switch (reqname)
            {
                case "get_zones": req_get_zones(rcx, request); break;
                case "subscribe_zones": req_subscribe_zones(rcx, request); break;
                case "unsubscribe_zones": req_unsubscribe_zones(rcx, request); break;
                case "get_outputs": req_get_outputs(rcx, request); break;
                case "subscribe_outputs": req_subscribe_outputs(rcx, request); break;
                case "unsubscribe_outputs": req_unsubscribe_outputs(rcx, request); break;
                case "transfer_zone": req_transfer_zone(rcx, request); break;
                case "group_outputs": req_group_outputs(rcx, request); break;
                case "ungroup_outputs": req_ungroup_outputs(rcx, request); break;
                case "control": req_control(rcx, request); break;
                case "seek": req_seek(rcx, request); break;
                case "change_settings": req_change_settings(rcx, request); break;
                case "change_volume": req_change_volume(rcx, request); break;
                case "change_volume_limits": req_change_volume_limits(rcx, request); break;
                case "change_name": req_change_name(rcx, request); break;
                case "mute": req_mute(rcx, request); break;
                case "pause_all": req_pause_all(rcx, request); break;
                case "mute_all": req_mute_all(rcx, request); break;
                case "standby": req_standby(rcx, request); break;
                case "convenience_switch": req_convenience_switch(rcx, request); break;
                case "toggle_standby": req_toggle_standby(rcx, request); break;

                default:
                    rcx.Complete("InvalidRequest");
                    break;
            }
        }


        ///////////////////////////////////////////////////////////////////////////////////////////////////////
        // Helpers
        ///////////////////////////////////////////////////////////////////////////////////////////////////////
        JDictionary ZoneToJson(Api.Zone zone)
        {
            var ret = new JDictionary();
            // Only available outputs are listed and counted. Unavailable ones are left out of both
            // the outputs array and the " + N" count.
            var all_endpoints = zone.Endpoints.Where(x => x.IsAvailable).ToList();
            ret["zone_id"] = Sooid.Encode(zone.ZoneId);
            // The display name is the zone name, or else the first named available output, or else
            // "Unnamed", with " + N" added for the other outputs. Example: three available outputs
            // with no zone name gives "Kitchen + 2".
            ret["display_name"] = (zone.Name ?? all_endpoints.Where(x => x.Name != null).Select(x => x.Name).FirstOrDefault() ?? "Unnamed") + (all_endpoints.Count > 1 ? " + " + (all_endpoints.Count - 1) : "");
            ret["outputs"] = new JList(all_endpoints.Select(x => EndpointToJson(x)));
            // The state enum name is lowercased, so ZoneState.Playing becomes "playing".
            ret["state"] = zone.State.ToString().ToLowerInvariant();
            ret["is_next_allowed"] = zone.IsNextAllowed;
            ret["is_previous_allowed"] = zone.IsPreviousAllowed;
            // Channel zones report pause as allowed while loading or playing, even when the zone's
            // own flag says no.
            ret["is_pause_allowed"] = zone.IsPauseAllowed || (zone.Mode == ZoneMode.Channel && (zone.State == ZoneState.Loading || zone.State == ZoneState.Playing));
            ret["is_play_allowed"] = zone.IsPlayAllowed;
            ret["is_seek_allowed"] = zone.IsSeekAllowed;
            var settings = new JDictionary();
            ret["settings"] = settings;
            // Every value other than Loop and LoopOne, including Disabled, is reported as
            // "disabled".
            switch (zone.Loop)
            {
                case LoopMode.Loop:
                    settings["loop"] = "loop";
                    break;
                case LoopMode.LoopOne:
                    settings["loop"] = "loop_one";
                    break;
                default:
                    settings["loop"] = "disabled";
                    break;
            }
            settings["shuffle"] = zone.Shuffle;
            settings["auto_radio"] = zone.AutoSwim;

            // The cast assumes each zone is a Transport.Zone; any other Api.Zone implementation
            // would throw here.
            var zoneStatus = ((Zalsabex.Broker.Transport.Zone)zone).LastStatus;
            // now_playing appears only when the last status has now-playing data and one of the
            // three branches below applies; otherwise the key is absent.
            if (zoneStatus?.NowPlaying != null)
            {
                JDictionary now_playing = null;
                // Where the track length comes from depends on what is playing: the channel for channel
                // zones, the audio input when there is one, or else the current track in the
                // queue.
                if (zone.Mode == ZoneMode.Channel)
                {
                    now_playing = new JDictionary();
                    ret["now_playing"] = now_playing;
                    now_playing["seek_position"] = zone.SeekPosition;
                    // In each branch seek_position is always set, while length is added only when
                    // a value is known.
                    if (zone.Channel.NowPlaying?.LengthSeconds != null)
                        now_playing["length"] = zone.Channel.NowPlaying.LengthSeconds.Value;
                }
                else if (zone.AudioInput != null)
                {
                    now_playing = new JDictionary();
                    ret["now_playing"] = now_playing;
                    now_playing["seek_position"] = zone.SeekPosition;
                    if (zone.AudioInput.LengthSeconds != null)
                        now_playing["length"] = zone.AudioInput.LengthSeconds;
                }
                else if (zone.NowPlaying != null)
                {
                    now_playing = new JDictionary();
                    ret["now_playing"] = now_playing;
                    now_playing["seek_position"] = zone.SeekPosition;
                    var track = zone.NowPlaying.Tracks.Where(x => x.IsCurrent).FirstOrDefault();
                    // If no queue track is marked current, length is left out.
                    if (track != null)
                        now_playing["length"] = track.Track.LengthSeconds;
                }
                if (now_playing != null)
                {
                    // Every text line is cut to 256 characters.
                    now_playing["one_line"] = new JDictionary() { { "line1", ApiUtils.EllipsizeIfNeeded(zoneStatus.NowPlaying.OneLine, 256) } };
                    now_playing["two_line"] = new JDictionary() { { "line1", ApiUtils.EllipsizeIfNeeded(zoneStatus.NowPlaying.TwoLineTitle, 256) }, { "line2", ApiUtils.EllipsizeIfNeeded(zoneStatus.NowPlaying.TwoLineSubtitle, 256) } };
                    now_playing["three_line"] = new JDictionary() { { "line1", ApiUtils.EllipsizeIfNeeded(zoneStatus.NowPlaying.ThreeLineTitle, 256) }, { "line2", ApiUtils.EllipsizeIfNeeded(zoneStatus.NowPlaying.ThreeLineSubtitle, 256) }, { "line3", ApiUtils.EllipsizeIfNeeded(zoneStatus.NowPlaying.ThreeLineSubsubtitle, 256) } };

                    // image_key is present only when the status carries an image.
                    if (zoneStatus.NowPlaying.Image != null)
                        now_playing["image_key"] = ApiUtils.ToApiImageKey(zoneStatus.NowPlaying.Image);
                }
            }
            return ret;
        }
        /// <summary>
        /// Builds the object used both in replies and in change snapshots. Any field added here
        /// also widens what _ActuallyChanged treats as a change.
        /// </summary>
        JDictionary EndpointToJson(Api.Endpoint ep)
        {
            var ret = new JDictionary();
            ret["output_id"] = Sooid.Encode(ep.EndpointId);
            // Needs ep.Zone to be non-null; callers drop outputs that have no zone before they get
            // here.
            ret["zone_id"] = Sooid.Encode(ep.Zone.ZoneId);
            // Group candidates are sent as encoded output ids, taken from LinkCandidates in its
            // order.
            ret["can_group_with_output_ids"] = new JList(ep.LinkCandidates.Select(x => Sooid.Encode(x.EndpointId)));
            ret["display_name"] = ep.Name ?? "Unnamed";
            // A volume object appears only for types the client can drive directly; None, Fixed
            // and TemporarilyUnavailable leave it out.
            if (ep.VolumeControlType != VolumeControlType.None
                && ep.VolumeControlType != VolumeControlType.Fixed
                && ep.VolumeControlType != VolumeControlType.TemporarilyUnavailable)
            {
                var vol = new JDictionary();
                // DigitalAttenuationDb is reported as "db", and every other type that reaches this
                // point is reported as "number".
                vol["type"] = ep.VolumeControlType == VolumeControlType.DigitalAttenuationDb ? "db" : "number";
                vol["min"] = ep.MinVolumeDouble;
                vol["max"] = ep.MaxVolumeDouble;
                vol["value"] = ep.VolumeDouble;
                vol["step"] = ep.VolumeStepDouble;
                vol["is_muted"] = ep.IsMuted;
                // The three limit fields are present only when the output supports volume limits.
                if (ep.SupportsVolumeLimits)
                {
                    vol["hard_limit_min"] = ep.VolumeHardLimitMin;
                    vol["hard_limit_max"] = ep.VolumeHardLimitMax;
                    vol["soft_limit"] = ep.VolumeSoftLimit;
                }
                ret["volume"] = vol;
            }
            var source_controls = new JList();
            // Each source control becomes one object, and its status enum name is lowercased.
            foreach (var sc in ep.SourceControls)
            {
                var o = new JDictionary() {
                    { "control_key", sc.ControlKey },
                    { "display_name", sc.DisplayName },
                    { "supports_standby", sc.SupportsStandby },
                    { "status", sc.Status.ToString().ToLowerInvariant() }
                };
                source_controls.Add(o);
                // The key is set only inside the loop, so an output without source controls has no
                // "source_controls" field at all.
                ret["source_controls"] = source_controls;
            }
            return ret;
        }
        /// <summary>
        /// Unlike GetOutputsList, this includes every zone with no filter.
        /// </summary>
        JList GetZonesList()
        {
            var ret = new JList();
            foreach (var zone in _broker.Transport.Zones)
                ret.Add(ZoneToJson(zone));
            return ret;
        }
        JList GetOutputsList()
        {
            var ret = new JList();
            // Outputs with no zone are skipped, matching the diff, which never reports them as
            // added or changed.
            foreach (var ep in _broker.Transport.Endpoints.Where(x => x.Zone != null))
                ret.Add(EndpointToJson(ep));
            return ret;
        }
        Api.Zone FindZone(string zone_or_endpoint_id)
        {
            Sooid sooid;
            // An undecodable id yields null, and the callers turn that into ZoneNotFound.
            if (!Sooid.TryDecode(zone_or_endpoint_id, out sooid))
                return null;
            // Sooid type 23 marks an output id and type 22 a zone id. Giving an output id resolves
            // to the zone that output belongs to.
            if (sooid.Type == 23)
            {
                // An output id whose output is not found, or whose output has no zone, also yields
                // null.
                var endpoint = _broker.Transport.Endpoints.FirstOrDefault(x => x.EndpointId == sooid);
                if (endpoint != null)
                    return endpoint.Zone;
                return null;
            }
            else if (sooid.Type == 22)
            {
                return _broker.Transport.Zones.FirstOrDefault(x => x.ZoneId == sooid);
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Unlike FindZone, this does not check the decoded type; the id is compared against every
        /// output's EndpointId.
        /// </summary>
        Api.Endpoint FindEndpoint(string endpoint_id)
        {
            Sooid endpoint_sooid;
            if (!Sooid.TryDecode(endpoint_id, out endpoint_sooid))
                return null;
            return _broker.Transport.Endpoints.FirstOrDefault(x => x.EndpointId == endpoint_sooid);
        }


        ///////////////////////////////////////////////////////////////////////////////////////////////////////
        // Request Handlers
        ///////////////////////////////////////////////////////////////////////////////////////////////////////

        void req_get_zones(ApiRequestContext rcx, JDictionary request)
        {
            // get_zones neither validates nor reads the request body.
            rcx.Complete("Success", new JDictionary() { { "zones", GetZonesList() } });
        }

        void req_subscribe_zones(ApiRequestContext rcx, JDictionary request)
        {
            ApiUtils.RequireJsonObject(request);
            _zone_subscriptions.Subscribe(rcx, request);
            // The initial full list is sent as the Subscribed continuation. The request is
            // continued, not completed.
            rcx.Continue("Subscribed", new JDictionary() { { "zones", GetZonesList() } });
        }

        void req_unsubscribe_zones(ApiRequestContext rcx, JDictionary request)
        {
            ApiUtils.RequireJsonObject(request);
            _zone_subscriptions.Unsubscribe(rcx, request);
        }

        void req_get_outputs(ApiRequestContext rcx, JDictionary request)
        {
            rcx.Complete("Success", new JDictionary() { { "outputs", GetOutputsList() } });
        }

        void req_subscribe_outputs(ApiRequestContext rcx, JDictionary request)
        {
            ApiUtils.RequireJsonObject(request);
            _output_subscriptions.Subscribe(rcx, request);
            rcx.Continue("Subscribed", new JDictionary() { { "outputs", GetOutputsList() } });
        }

        void req_unsubscribe_outputs(ApiRequestContext rcx, JDictionary request)
        {
            ApiUtils.RequireJsonObject(request);
            _output_subscriptions.Unsubscribe(rcx, request);
        }

        void req_transfer_zone(ApiRequestContext rcx, JDictionary request)
        {
            ApiUtils.RequireJsonObject(request);
            // Either side may be a zone id or an output id; FindZone resolves both to a zone.
            var from_zone = FindZone(request.GetString("from_zone_or_output_id"));
            var to_zone = FindZone(request.GetString("to_zone_or_output_id"));
            if (from_zone == null || to_zone == null)
            {
                rcx.Complete("ZoneNotFound");
                return;
            }
            // Status.NotFound from the broker is reported as ZoneNotFound, and any other failure
            // carries the result text under "info".
            _broker.Transport.Transfer(from_zone, to_zone, result => {
                if (result.IsSuccess)
                {
                    // On success, completion waits for the next update pass so the reply comes
                    // after the change notifications. Failure replies go out straight away.
                    Delay(delegate {
                        rcx.Complete("Success");
                    });
                }
                else if (result.Status == Status.NotFound)
                {
                    rcx.Complete("ZoneNotFound");
                }
                else
                {
                    rcx.Complete("UnexpectedError", new JDictionary() { { "info", result.ToString() } });
                }
            });
        }

        void req_group_outputs(ApiRequestContext rcx, JDictionary request)
        {
            ApiUtils.RequireJsonObject(request);
            var endpoints = new List<Api.Endpoint>();
            // The first unknown id ends the request with OutputNotFound, and nothing is grouped.
            foreach (var endpoint_id in request.GetStringList("output_ids"))
            {
                var endpoint = FindEndpoint(endpoint_id);
                if (endpoint == null)
                {
                    rcx.Complete("OutputNotFound");
                    return;
                }
                endpoints.Add(endpoint);
            }
            // An empty id list succeeds with no action. For a non-empty list, the first output's
            // zone is the grouping target.
            if (endpoints.Count == 0)
            {
                rcx.Complete("Success");
                return;
            }
            // Example: for ids [A, B, C], A's zone is passed as the target together with all three
            // outputs.
            _broker.Transport.LinkEndpoints(endpoints[0].Zone, endpoints, result => {
                if (result.Status == Status.Success)
                {
                    Delay(delegate {
                        rcx.Complete("Success");
                    });
                }
                else if (result.Status == Status.NotSupported)
                {
                    rcx.Complete("NotSupported");
                }
                else
                {
                    rcx.Complete("UnexpectedError", new JDictionary() { { "message", result.ToString() } });
                }
            });
        }

        void req_ungroup_outputs(ApiRequestContext rcx, JDictionary request)
        {
            ApiUtils.RequireJsonObject(request);
            var endpoints = new List<Api.Endpoint>();
            foreach (var endpoint_id in request.GetStringList("output_ids"))
            {
                var endpoint = FindEndpoint(endpoint_id);
                if (endpoint == null)
                {
                    rcx.Complete("OutputNotFound");
                    return;
                }
                endpoints.Add(endpoint);
            }
            // An empty list is passed to UnlinkEndpoints as it is; unlike group_outputs, there is
            // no early Success.
            _broker.Transport.UnlinkEndpoints(endpoints, result => {
                if (result.Status == Status.Success)
                {
                    Delay(delegate {
                        rcx.Complete("Success");
                    });
                }
                else
                {
                    rcx.Complete("UnexpectedError", new JDictionary() { { "message", result.ToString() } });
                }
            });
        }

        void req_pause_all(ApiRequestContext rcx, JDictionary request)
        {
            // Pauses every zone in the broker's list whatever its state, without calling
            // RequireJsonObject, and replies through Delay.
            foreach (var zone in _broker.Transport.Zones)
                zone.Pause();
            Delay(delegate {
                rcx.Complete("Success");
            });
        }

        void req_standby(ApiRequestContext rcx, JDictionary request)
        {
            ApiUtils.RequireJsonObject(request);
            var endpoint = FindEndpoint(request.GetString("output_id"));
            if (endpoint == null)
            {
                rcx.Complete("OutputNotFound");
                return;
            }
            // control_key is optional here; its absence selects the whole-output standby path.
            var control_key = request.GetOptString("control_key");
            if (control_key == null)
            {
                // Without a control_key, the output as a whole is put into standby, provided at
                // least one of its source controls supports it.
                if (endpoint.SourceControls.Any(x => x.SupportsStandby))
                {
                    endpoint.Standby();
                    Delay(delegate {
                        rcx.Complete("Success");
                    });
                }
                else
                {
                    rcx.Complete("NotSupported");
                }
            }
            else
            {
                // Only the first source control with a matching key is used; the return after it
                // stops the search.
                foreach (var sc in endpoint.SourceControls)
                {
                    if (sc.ControlKey == control_key)
                    {
                        if (sc.SupportsStandby)
                        {
                            sc.Standby();
                            Delay(delegate {
                                rcx.Complete("Success");
                            });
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
        }

        void req_toggle_standby(ApiRequestContext rcx, JDictionary request)
        {
            ApiUtils.RequireJsonObject(request);
            var endpoint = FindEndpoint(request.GetString("output_id"));
            if (endpoint == null)
            {
                rcx.Complete("OutputNotFound");
                return;
            }
            // Unlike standby, control_key is required here.
            var control_key = request.GetString("control_key");
            // An unmatched key, or an output with no source controls, ends in
            // SourceControlNotFound.
            foreach (var sc in endpoint.SourceControls)
            {
                if (sc.ControlKey == control_key)
                {
                    if (sc.SupportsStandby)
                    {
                        sc.ToggleStandby();
                        Delay(delegate {
                            rcx.Complete("Success");
                        });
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
            var endpoint = FindEndpoint(request.GetString("output_id"));
            if (endpoint == null)
            {
                rcx.Complete("OutputNotFound");
                return;
            }
            var control_key = request.GetOptString("control_key");
            if (control_key == null)
            {
                // Without control_key the output-level ConvenienceSwitch runs. Only success waits
                // for Delay, and failure replies "Failed" at once.
                endpoint.ConvenienceSwitch(result => {
                    if (result.IsSuccess)
                    {
                        Delay(delegate {
                            rcx.Complete("Success");
                        });
                    }
                    else
                    {
                        rcx.Complete("Failed");
                    }
                });
            }
            else
            {
                foreach (var sc in endpoint.SourceControls)
                {
                    if (sc.ControlKey == control_key)
                    {
                        // With control_key, only the first matching source control is switched,
                        // and the return leaves the loop before the not-found reply.
                        sc.ConvenienceSwitch(result => {
                            if (result.IsSuccess)
                            {
                                Delay(delegate {
                                    rcx.Complete("Success");
                                });
                            }
                            else
                            {
                                rcx.Complete("Failed");
                            }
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
                    // Only available outputs are muted; unavailable ones are left as they are.
                    foreach (var ep in _broker.Transport.Endpoints)
                    {
                        if (ep.IsAvailable)
                            ep.SetMute(true);
                    }
                    Delay(delegate {
                        rcx.Complete("Success");
                    });
                    return;

                // Unmute replies Success at once instead of through Delay, which mute does use.
                case "unmute":
                    foreach (var ep in _broker.Transport.Endpoints)
                    {
                        if (ep.IsAvailable)
                            ep.SetMute(false);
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
            var endpoint = FindEndpoint(request.GetString("output_id"));
            if (endpoint == null)
            {
                rcx.Complete("OutputNotFound");
                return;
            }

            // Each of the three accepted values replies through Delay, and any other value gets
            // InvalidHow without changing the output.
            var how = request.GetString("how");
            switch (how)
            {
                case "mute":
                    endpoint.SetMute(true);
                    Delay(delegate {
                        rcx.Complete("Success");
                    });
                    break;
                case "unmute":
                    endpoint.SetMute(false);
                    Delay(delegate {
                        rcx.Complete("Success");
                    });
                    break;
                case "toggle":
                    endpoint.ToggleMute();
                    Delay(delegate {
                        rcx.Complete("Success");
                    });
                    break;
                default:
                    rcx.Complete("InvalidHow");
                    return;
            }
        }

        void req_change_name(ApiRequestContext rcx, JDictionary request)
        {
            // A name that is blank or only whitespace becomes null and goes to SetName that way.
            string name = request.GetOptString("name");
            if (name != null)
                name = name.Trim();
            // Example: "  Den " becomes "Den", and "   " trims to "" and then becomes null.
            if (name == "")
                name = null;

            var id = request.GetString("zone_or_output_id");
            Sooid sooid;
            // This handler reads the id type itself, so a zone id and an output id report
            // ZoneNotFound and OutputNotFound separately. An unknown type or an undecodable id
            // gets InvalidRequest.
            if (Sooid.TryDecode(id, out sooid) == true)
            {
                if (sooid.Type == 22)
                {
                    // FindZone decodes the same id again; with type 22 it goes straight to the
                    // zone lookup.
                    var zone = FindZone(id);
                    if (zone != null)
                    {
                        zone.SetName(name);
                        rcx.Complete("Success");
                    }
                    else
                    {
                        rcx.Complete("ZoneNotFound");
                    }
                }
                else if (sooid.Type == 23)
                {
                    var endpoint = FindEndpoint(id);
                    if (endpoint != null)
                    {
                        endpoint.SetName(name);
                        rcx.Complete("Success");
                    }
                    else
                    {
                        rcx.Complete("OutputNotFound");
                    }
                }
                else
                {
                    rcx.Complete("InvalidRequest");
                }
            }
            else
            {
                rcx.Complete("InvalidRequest");
            }
        }

        void req_change_volume_limits(ApiRequestContext rcx, JDictionary request)
        {
            ApiUtils.RequireJsonObject(request);
            var endpoint = FindEndpoint(request.GetString("output_id"));
            if (endpoint == null)
            {
                rcx.Complete("OutputNotFound");
                return;
            }
            // All three limits are optional reads and are passed to SetVolumeLimits as they came.
            var min = request.GetOptDouble("hard_limit_min");
            var max = request.GetOptDouble("hard_limit_max");
            var soft = request.GetOptDouble("soft_limit");

            endpoint.SetVolumeLimits(min, max, soft, result => {
                // The broker's result status is passed through to the client as the reply name.
                rcx.Complete((string)result.Status);
            });
        }

        void req_change_volume(ApiRequestContext rcx, JDictionary request)
        {
            ApiUtils.RequireJsonObject(request);
            var endpoint = FindEndpoint(request.GetString("output_id"));
            if (endpoint == null)
            {
                rcx.Complete("OutputNotFound");
                return;
            }

            var how = request.GetString("how");
            switch (how)
            {
                case "absolute":
                    // The reply is the status's string form and goes through Delay whether or not
                    // the change succeeded.
                    endpoint.SetVolumeDouble(request.GetDouble("value"), result => {
                        Delay(delegate {
                            rcx.Complete(result.Status.ToString());
                        });
                    });
                    break;
                case "relative":
                    endpoint.IncrementVolumeDouble(request.GetDouble("value"), result => {
                        Delay(delegate {
                            rcx.Complete(result.Status.ToString());
                        });
                    });
                    break;
                case "relative_step":
                    // relative_step counts in the output's own steps. Example: value -2 with step
                    // 0.5 lowers the volume by 1.0.
                    endpoint.IncrementVolumeDouble(request.GetDouble("value") * endpoint.VolumeStepDouble, result => {
                        Delay(delegate {
                            rcx.Complete(result.Status.ToString());
                        });
                    });
                    break;
                default:
                    rcx.Complete("InvalidHow");
                    return;
            }
        }

        void req_control(ApiRequestContext rcx, JDictionary request)
        {
            ApiUtils.RequireJsonObject(request);
            // An output id is accepted as well, and the command then goes to that output's zone.
            var zone = FindZone(request.GetString("zone_or_output_id"));
            // The zone is checked before control, so a request with both a bad zone and a bad
            // control gets ZoneNotFound.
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
                default:
                    rcx.Complete("InvalidControl");
                    return;
            }
            // Reached only for a known control. The reply does not wait for any result from the
            // zone, only for the next update pass.
            Delay(delegate {
                rcx.Complete("Success");
            });
        }

        void req_seek(ApiRequestContext rcx, JDictionary request)
        {
            ApiUtils.RequireJsonObject(request);
            var zone = FindZone(request.GetString("zone_or_output_id"));
            var how = request.GetString("how");
            // seconds is read as an integer and serves as the offset for "relative" and as the
            // position for "absolute".
            var seconds = request.GetInt("seconds");
            if (zone == null)
            {
                rcx.Complete("ZoneNotFound");
                return;
            }
            switch (how)
            {
                case "relative":
                    // Seek replies come straight from the callback and do not go through Delay.
                    zone.SeekRelative(seconds, result => { rcx.Complete(result.Status.ToString()); });
                    break;
                case "absolute":
                    zone.Seek(seconds, result => { rcx.Complete(result.Status.ToString()); });
                    break;
                default:
                    rcx.Complete("InvalidHow");
                    return;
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
            // Each setting is optional; a missing one leaves that setting as it is.
            var shuffle = request.GetOptBool("shuffle");
            var auto_radio = request.GetOptBool("auto_radio");
            var loop = request.GetOptString("loop");
            // An unknown loop value is rejected before any setting changes, so the request then
            // leaves shuffle and auto_radio untouched. A null loop leaves looping as it is.
            switch (loop)
            {
                case null:
                    break;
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
                    // "next" is worked out from the zone's current loop mode through _NextLoop.
                    zone.SetLoop(_NextLoop(zone.Loop));
                    break;
                default:
                    rcx.Complete("InvalidLoop");
                    return;
            }
            // After the null check, the casts take the values of the nullable bools.
            if (shuffle != null)
                zone.SetShuffle((bool)shuffle);
            if (auto_radio != null)
                zone.SetAutoSwim((bool)auto_radio);
            Delay(delegate {
                rcx.Complete("Success");
            });
        }

        /// <summary>
        /// Cycles Disabled to Loop to LoopOne and back to Disabled; any other value throws.
        /// </summary>
        LoopMode _NextLoop(LoopMode loop)
        {
            switch (loop)
            {
                case LoopMode.Disabled: return LoopMode.Loop;
                case LoopMode.Loop: return LoopMode.LoopOne;
                case LoopMode.LoopOne: return LoopMode.Disabled;
            }
            // When req_change_settings is handling "next", this throw leaves it before shuffle or
            // auto_radio are applied and before any reply.
            throw new InvalidOperationException();
        }
    }
}
