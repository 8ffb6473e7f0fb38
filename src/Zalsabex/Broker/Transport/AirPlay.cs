/*
 * Tracks AirPlay speakers found over mDNS, turns them into endpoints on the module, and forgets
 * them once they are gone long enough. Discovery events are filtered to the RAOP and AirPlay
 * service suffixes, then posted to the constructing thread, so `_devices`, the hold timers and the
 * dirty flag are only touched there. Each change marks the instance dirty, which regroups leaders
 * and followers and later republishes the visible devices in `ev_threadexit`. A 10-second timer
 * combines each device's connection state, the most demanding zone use of it and how long it has
 * gone unseen to decide expiry. `Init` must run before any of this happens.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Base;
using MusicDb;
using Messaging;
using Zalsabex;
using Zalsabex.Audio;
using Zalsabex.Audio.AirPlay;
using Zalsabex.Audio.Mdns;
using Zalsabex;
using Zalsabex.Broker.Transport;
using Debug = Eldelin.Debug;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Transport
{
    /// <summary>
    /// Top-level module for AirPlay functionality.  Manages discovery of devices and
    /// creates all the zones for enabled devices.
    /// </summary>
    public class AirPlay : IDisposable
    {
        /// <summary>
        /// How demanding the zones using a device are of it: <see cref="Playing"/> outweighs
        /// <see cref="Paused"/>, which outweighs <see cref="None"/>.
        /// </summary>
        internal enum ZoneUse
        {
            None,
            Paused,
            Playing
        }

        // A device backing a playing zone is never forgotten, however little it is seen; without
        // this an accidental disconnection would tear the zone out from under its listeners.
        internal static bool ShouldForget(bool isConnected, ZoneUse use, bool goodbye, double secondsSinceSeen)
        {
            // A disconnected device with no zone use goes at once on a goodbye, or after 180 s
            // unseen. A paused one ignores goodbye and waits 600 s. A connected device is never
            // forgotten here.
            return !isConnected &&
                   use switch
                   {
                       ZoneUse.Paused  => secondsSinceSeen >= 600,
                       ZoneUse.Playing => false,
                       _               => goodbye || secondsSinceSeen >= 180
                   };
        }

        // How long a paused device's visible-gone timer has been running: set (once) the first
        // time it is seen while disconnected and paused, kept while it stays so, and cleared as
        // soon as it reconnects or leaves the pause.
        internal static DateTime? PausedHoldSince(DateTime? since, bool isConnected, ZoneUse use, DateTime now)
        {
            // Example: first paused and disconnected at 10:05 gives 10:05; at 10:06 it still gives
            // 10:05; once connected it gives null, so the next pause starts a fresh timer.
            return isConnected || use != ZoneUse.Paused
                ? default
                : since ?? now;
        }

        /// <summary>
        /// Seconds since <paramref name="lastSeen"/> or, if it is later, since <paramref name="pausedHoldSince"/>.
        /// </summary>
        internal static double SecondsUnseen(DateTime lastSeen, DateTime? pausedHoldSince, DateTime now)
        {
            // A null hold compares false, so only `lastSeen` counts. Example: last seen 10:00,
            // held since 10:05, now 10:12 gives 420 s, not 720, so a paused device still has 180 s
            // left.
            return (now - (pausedHoldSince > lastSeen ? pausedHoldSince!.Value : lastSeen)).TotalSeconds;
        }

        /// <summary>
        /// The most demanding use made of <paramref name="device"/> by any of its <paramref name="known"/> devices, whether
        /// played to directly or as a follower in one of their groups.
        /// </summary>
        internal static ZoneUse UseOf<T>(T device, IEnumerable<T> known, Func<T, IEnumerable<T>> followersOf, Func<T, ZoneUse> use)
        {
            // Example: A leads a group whose followers are [B]; A is Playing and B's own zone is
            // None, so `UseOf(B)` is Playing.
            var highest = ZoneUse.None;
            foreach (var other in known)
            {
                if (Equals(other, device) || followersOf(other).Contains(device))
                {
                    var use2 = use(other);
                    if (use2 > highest) highest = use2;
                }
            }
            return highest;
        }

        /// <summary>
        /// Reads the `_known` snapshot rebuilt by `_Regroup`, not `_devices`, so it sees the
        /// grouping as of the last regroup.
        /// </summary>
        internal ZoneUse UseOf(AirPlayDevice device) => UseOf(device, _known, d => d.Devices, d => d.ZoneUse);
        internal readonly State _state;
        internal readonly Module _module;

        private bool _isdisposed;
        /// <summary>
        /// Shared with the caller; `Init` adds the service suffixes to its whitelist and subscribes
        /// to its sightings.
        /// </summary>
        private Zalsabex.Audio.Mdns.MdnsDiscovery _discovery;
        private DACPManager _dacp_manager;
        /// <summary>
        /// Set at most once between publishes by `Dirty` and cleared by `ev_threadexit`; while set,
        /// `ev_device_seen` regroups.
        /// </summary>
        private bool _dirty;

        private const string _raop_device_suffix = "_raop._tcp.local";
        private const string _airplay_device_suffix = "_airplay._tcp.local";

        private readonly CallingThread _cx = CallingThread.Current;
        internal readonly Dictionary<string, AirPlayDevice> _devices = [];
        /// <summary>
        /// A whole-array snapshot replaced in `_Regroup` and `Dispose`, rather than a collection
        /// changed in place.
        /// </summary>
        private volatile AirPlayDevice[] _known = [];
        /// <summary>
        /// The published list of visible devices, replaced wholesale in `ev_threadexit`.
        /// </summary>
        private SharedList<AirPlayAudioDevice, TransportThread> _devices_list = [];
        /// <summary>
        /// Per-device start of the paused hold. An entry exists only while `PausedHoldSince`
        /// returns a value, and it is dropped when the device is removed.
        /// </summary>
        private readonly Dictionary<AirPlayDevice, DateTime> _paused_hold_since = new();

        public AirPlay(State state, Module module, MdnsDiscovery discovery)
        {
            _discovery = discovery;
            _state = state;
            _module = module;
        }

        /// <summary>
        /// The periodic expiry check runs every 10 000 ms on the calling thread. Network
        /// reachability changes trigger a fresh discovery pass.
        /// </summary>
        public void Init()
        {
            _discovery.AddToWhitelist(_raop_device_suffix);
            _discovery.AddToWhitelist(_airplay_device_suffix);
            _discovery.DeviceSeen += ev_device_seen;
            _dacp_manager = new DACPManager(_discovery);
            CallingThread.Current.AddPeriodicTimer(10000, ev_expire_devices);
            _state.NetworkReachability.ReachabilityChanged += ev_networkchanged;
        }

        private void ev_networkchanged(Eldelin.NetworkReachability reachability)
        {
            _discovery.Refresh();
        }

        public void Refresh()
        {
            _discovery.Refresh();
        }

        /// <summary>
        /// Publishes pending changes in a single `Replace`: only devices whose `ShouldBeVisible` is
        /// true reach `AllDevices`.
        /// </summary>
        internal void ev_threadexit()
        {
            if (_dirty)
            {
                _dirty = false;
                _devices_list.Replace(_devices.Values.Where(x => x.ShouldBeVisible).Select(x => (AirPlayAudioDevice)x));
            }
        }

        /// <summary>
        /// Notifies the module only on the clean-to-dirty transition, so several changes before the
        /// next publish cost one notification.
        /// </summary>
        private void Dirty()
        {
            if (!_dirty)
            {
                _dirty = true;
                _module.Dirty();
            }
        }

        /// <summary>
        /// Its return value goes back to the periodic timer: true once disposed, false otherwise.
        /// </summary>
        private bool ev_expire_devices()
        {
            if (_isdisposed)
                return true;
            var now = Zalsabex.RealTime.UtcNow;
            // Iterates over a copy because `_RemoveDevice` deletes from `_devices` inside the
            // loop.
            foreach (var device in _devices.Values.ToList())
            {
                var use = UseOf(device);
                // The hold is stored back or removed each tick, so the map matches what
                // `PausedHoldSince` last decided.
                var hold = PausedHoldSince(_paused_hold_since.TryGetValue(device, out var since) ? since : null, device.IsConnected, use, now);
                if (hold is { } holdValue)
                    _paused_hold_since[device] = holdValue;
                else
                    _paused_hold_since.Remove(device);
                if (ShouldForget(device.IsConnected, use, goodbye: false, SecondsUnseen(device.LastSeen, hold, now)))
                {
                    Debug.WriteTrace("[airplay] expired device {0}: not connected, and unseen for longer than its zone keeps it", device);
                    _RemoveDevice(device);
                }
            }
            return false;
        }

        // A playing or loading zone is using its device; a paused zone that isn't waiting to play
        // keeps it for a while; any other zone doesn't keep it.
        internal static ZoneUse UseOfZone(ZoneState? state, bool waitsToPlay) =>
            state switch
            {
                ZoneState.Playing or ZoneState.Loading => ZoneUse.Playing,
                ZoneState.Paused when !waitsToPlay => ZoneUse.Paused,
                _ => ZoneUse.None
            };

        /// <summary>
        /// A device not in `_devices` (already removed) is ignored, which makes repeat calls
        /// harmless.
        /// </summary>
        private void _RemoveDevice(AirPlayDevice device)
        {
            if (!_devices.ContainsKey(device.DeviceData.DeviceId))
                return;
            Dirty();
            _module._RemoveAirPlayEndpoint(device);
            _devices.Remove(device.DeviceData.DeviceId);
            _paused_hold_since.Remove(device);
            AnalyticsHelper.NotifyLost(device);
            device.Dispose();
            // Regroups last, so surviving leaders drop the removed device from their followers and
            // `_known` no longer holds it.
            _Regroup();
        }

        private void _Regroup()
        {
            // Recomputes every leader's followers from the device data. A device with no entry
            // gets an empty group rather than keeping a stale one.
            var followers = AirPlayGroups.FollowersByLeader(_devices.Values, d => d.DeviceData);
            foreach (var device in _devices.Values)
                device.SetFollowers(followers.TryGetValue(device, out var group) ? group : []);
            _known = [.. _devices.Values];
        }

        public DataList<AirPlayAudioDevice> AllDevices
        {
            get { return _devices_list; }
        }

        private void ev_device_seen(MdnsDiscovery discovery, MdnsDiscoveryData data)
        {
            // Checked before posting, so sightings of other services never reach the owning
            // thread.
            if (!data.DeviceId.EndsWith(_raop_device_suffix, StringComparison.Ordinal) &&
                !data.DeviceId.EndsWith(_airplay_device_suffix, StringComparison.Ordinal))
                return;
            // The work runs on the thread that built this instance, keeping all device state on
            // it. The disposed check is repeated because a post can land after `Dispose`.
            _cx.Post(delegate
            {
                if (_isdisposed)
                    return;
                AirPlayDevice? apdev;
                var newdata = new AirPlayDeviceData(data);
                var devid = newdata.DeviceId;
                // TTL 0 is the mDNS goodbye. An unknown device's goodbye is dropped without
                // creating anything.
                if (data.TTL == 0)
                {
                    // goodbye -- remove this device, unless a zone still keeps it.
                    if (_devices.TryGetValue(devid, out apdev))
                    {
                        var use = UseOf(apdev!);
                        // Zero seconds unseen leaves the goodbye flag as the only reason to
                        // forget, so only an idle, disconnected device goes here.
                        if (ShouldForget(apdev!.IsConnected, use, goodbye: true, 0))
                        {
                            Debug.WriteTrace("[airplay] expired device {0} because we got a TTL=0 mDNS packet", apdev);
                            _RemoveDevice(apdev!);
                        }
                        else
                        {
                            Debug.WriteTrace("[airplay] kept device {0} despite a TTL=0 mDNS packet (connected={1}, zone use={2})", apdev!, apdev!.IsConnected, use);
                            // A kept device is told of the goodbye and stays until the timer
                            // expires it.
                            apdev.NotifyGoodbye();
                        }
                    }
                    return;
                }
                // Sightings whose properties fail to parse are dropped before any device is
                // created or updated.
                if (!newdata.ParseProperties(data.Properties))
                    return;
                // A new device is created and hooked up here, but it is stored only by the
                // `TryAdd` below, after it has taken the new data.
                if (!_devices.TryGetValue(devid, out apdev))
                {
                    Dirty();
                    apdev = new AirPlayDevice(this, _discovery, _dacp_manager, newdata);
                    apdev.Enabled += ev_device_enabled;
                    apdev.Disabled += ev_device_disabled;
                    AnalyticsHelper.NotifyDiscovered(apdev);
                }
                // Visibility is sampled before `UpdateData`, so a change in it can be detected and
                // answered with an endpoint add or remove.
                var wasvisible = apdev.ShouldBeVisible;
                if (apdev.UpdateData(newdata))
                    Dirty();
                apdev.NotifySeen();
                // Adding or removing the endpoint happens for a newly stored device or a
                // visibility flip, and only when the device is enabled.
                if (_devices.TryAdd(devid, apdev) || apdev.ShouldBeVisible != wasvisible)
                {
                    if (apdev.IsEnabled)
                    {
                        if (apdev.ShouldBeVisible)
                            ev_device_enabled(apdev);
                        else
                            ev_device_disabled(apdev);
                    }
                }
                if (_dirty)
                    _Regroup();
            }, null, null);
        }

        /// <summary>
        /// Module endpoints track enable and disable events, except after disposal.
        /// </summary>
        private void ev_device_enabled(AirPlayDevice device)
        {
            if (_isdisposed)
                return;
            _module._AddAirPlayEndpoint(device);
        }

        private void ev_device_disabled(AirPlayDevice device)
        {
            if (_isdisposed)
                return;
            _module._RemoveAirPlayEndpoint(device);
        }
        
        /// <summary>
        /// Disposes every device and empties both `_devices` and `_known`. Later timer ticks and
        /// posted sightings see `_isdisposed` and stop.
        /// </summary>
        public void Dispose()
        {
            if (_isdisposed)
                return;
            _isdisposed = true;
            _state.NetworkReachability.ReachabilityChanged -= ev_networkchanged;
            Debug.WriteTrace("[airplay] disposing");
            foreach (var dev in _devices.Values)
                dev.Dispose();
            _devices.Clear();
            _known = [];
        }
    }
}
