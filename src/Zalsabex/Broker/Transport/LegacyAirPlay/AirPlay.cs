/*
 * Tracks legacy AirPlay and RAOP speakers found through mDNS, keeping one AirPlayDevice per device
 * id and publishing the visible ones as a shared list. Discovery callbacks are posted to the
 * thread that built the object, where they create, update or remove devices and link group
 * followers to their leaders. Changes only set a dirty flag and tell the module. The published
 * list is rebuilt later in ev_threadexit. A 10 second timer drops devices that are not connected
 * and have been silent for 180 seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eldelin;
using Zalsabex.Audio;
using Zalsabex.Audio.Mdns;
using Zalsabex.Broker.Api;
using Zalsabex.Audio.AirPlay.Legacy;

namespace Zalsabex.Broker.Transport.LegacyAirPlay
{
    public class AirPlay : IDisposable
    {
        /// <summary>
        /// Captured at construction, so every device-map change from discovery runs on this thread
        /// through Post.
        /// </summary>
        private readonly CallingThread
            _cx = CallingThread.Current;

        internal readonly State
            _state;

        internal readonly Module
            _module;

        private bool
            _isdisposed;

        private MdnsDiscovery
            _discovery;

        private DACPManager
            _dacp_manager;

        /// <summary>
        /// Keyed by the parsed device id; it holds hidden devices too, and only the published list
        /// filters them out.
        /// </summary>
        internal readonly Dictionary<string, AirPlayDevice>
            _devices = new Dictionary<string, AirPlayDevice>();

        /// <summary>
        /// Consumers read this snapshot; it changes only when ev_threadexit replaces it while the
        /// dirty flag is set.
        /// </summary>
        private SharedList<AirPlayAudioDevice, TransportThread>
            _devices_list = new SharedList<AirPlayAudioDevice, TransportThread>();

        /// <summary>
        /// Set by Dirty and cleared by ev_threadexit; while set, each sighting also rebuilds the
        /// group links.
        /// </summary>
        private bool
            _dirty;

        private const string
            _raop_device_suffix = "_raop._tcp.local";

        private const string
            _airplay_device_suffix = "_airplay._tcp.local";

        public AirPlay(State state, Module module, MdnsDiscovery discovery)
        {
            _discovery = discovery;
            _state = state;
            _module = module;
        }

        public void Init()
        {
            // Both service types are whitelisted here, and ev_device_seen checks the same suffixes
            // again before doing any work.
            _discovery.AddToWhitelist(_raop_device_suffix);
            _discovery.AddToWhitelist(_airplay_device_suffix);
            _discovery.DeviceSeen += ev_device_seen;

            _dacp_manager = new DACPManager(_discovery);

            // Runs ev_expire_devices every 10000 ms, which is every 10 seconds.
            CallingThread.Current.AddPeriodicTimer(
                10000, ev_expire_devices);

            _state.NetworkReachability.ReachabilityChanged += ev_networkchanged;
        }

        void ev_networkchanged(NetworkReachability reachability)
        {
            _discovery.Refresh();
        }

        public void Refresh()
        {
            _discovery.Refresh();
        }

        internal void ev_threadexit()
        {
            // Rebuilds the published list once per batch of changes, keeping only devices whose
            // ShouldBeVisible is true.
            if (_dirty) {
                _dirty = false;
                _devices_list.Replace(
                    _devices.Values.Where(x => x.ShouldBeVisible)
                        .Select(x => (AirPlayAudioDevice)x));
            }
        }

        void Dirty()
        {
            // Notifies the module only on the first change after a publish, so a burst of changes
            // costs one notification.
            if (_dirty) {
                return;
            }

            _dirty = true;
            _module.Dirty();
        }

        private bool ev_expire_devices()
        {
            if (_isdisposed) {
                return true;
            }

            DateTime now = RealTime.UtcNow;

            // Iterates over a copy because _RemoveDevice deletes entries from the dictionary
            // during the loop.
            foreach (AirPlayDevice device in _devices.Values.ToList()) {
                if (!device.IsConnected) {
                    // A device last seen 200 seconds ago is removed, while one seen 120 seconds
                    // ago stays; connected devices are never expired here.
                    if ((now - device.LastSeen).TotalSeconds >= 180) {
                        Debug.WriteTrace("[airplay] expired device {0} because it isn't connected and hasn't been seen in 180s", device);
                        _RemoveDevice(device);
                    }
                }
            }

            return false;
        }

        void _RemoveDevice(AirPlayDevice device)
        {
            // Makes repeat removals do nothing, for example a TTL=0 removal followed by a timer
            // removal of the same device.
            if (!_devices.ContainsKey(device.DeviceData.DeviceId)) {
                return;
            }

            Dirty();

            // The module endpoint is removed before the device leaves the map and is disposed.
            _module._RemoveAirPlayEndpoint(device);
            _devices.Remove(device.DeviceData.DeviceId);
            AnalyticsHelper.NotifyLost(device);
            device.Dispose();
        }

        private AirPlayDevice _GetGroupLeader(IEnumerable<AirPlayDevice> device_group)
        {
            AirPlayDevice group_leader = null;

            foreach (AirPlayDevice device in device_group) {
                if (device.DeviceData.IsGroupLeader) {
                    group_leader = device;
                }
            }

            return group_leader;
        }

        public DataList<AirPlayAudioDevice> AllDevices
        {
            get{ return _devices_list;}
        }

        private void ev_device_seen(MdnsDiscovery discovery, MdnsDiscoveryData data)
        {
            if (!data.DeviceId.EndsWith(_raop_device_suffix, StringComparison.Ordinal) &&
                !data.DeviceId.EndsWith(_airplay_device_suffix, StringComparison.Ordinal)) {
                return;
            }

            // The post can run after Dispose, so the disposed check sits inside it.
            _cx.Post(() => {
                if (_isdisposed) {
                    return;
                }

                AirPlayDevice device;

                var device_data = new AirPlayDeviceData
                (
                    data
                );

                string device_id = device_data.DeviceId;

                // A TTL of zero is an mDNS goodbye record, so the device is removed rather than
                // updated.
                if (data.TTL == 0) {
                    if (_devices.TryGetValue(device_id, out device)) {
                        Debug.WriteTrace("[airplay] expired device {0} because we got a TTL=0 mDNS packet", device);
                        _RemoveDevice(device);
                    }

                    return;
                }

                // An announcement whose properties fail to parse is ignored, and any existing
                // device keeps its previous data.
                if (!device_data.ParseProperties(data.Properties)) {
                    return;
                }

                // A new device is built here but is only stored by the TryAdd below, once its data
                // has been applied.
                if (!_devices.TryGetValue(device_id, out device)) {
                    Dirty();

                    device = new AirPlayDevice
                    (
                        this,
                        _discovery,
                        _dacp_manager,
                        device_data
                    );

                    device.Enabled += ev_device_enabled;
                    device.Disabled += ev_device_disabled;
                    AnalyticsHelper.NotifyDiscovered(device);
                }

                // Visibility is captured before the update so a change in it can be detected.
                bool was_visible = device.ShouldBeVisible;

                if (device.UpdateData(device_data)) {
                    Dirty();
                }

                // TryAdd succeeds only for a new device; the endpoint is added or removed for new
                // devices and visibility changes, but only if the device is enabled.
                if (_devices.TryAdd(device_id, device) ||
                    device.ShouldBeVisible != was_visible) {
                    if (device.IsEnabled) {
                        if (device.ShouldBeVisible) {
                            ev_device_enabled(device);
                        }
                        else {
                            ev_device_disabled(device);
                        }
                    }
                }

                // Figure out groups if we need to

                if (_dirty) {
                    // Group links are rebuilt from scratch, and if two leaders share a GroupId the
                    // one enumerated last wins.
                    var groups = new Dictionary<string, AirPlayDevice>();

                    // index the group leaders by GroupId

                    foreach (AirPlayDevice device_entry in _devices.Values) {
                        if (device_entry.DeviceData.IsGroupLeader) {
                            groups[device_entry.DeviceData.GroupId] = device_entry;
                        }

                        // Followers are cleared on every device so that links from older data do
                        // not survive.
                        device_entry.ClearFollowers();
                    }

                    // add followers to our group list 

                    foreach (AirPlayDevice device_entry in _devices.Values) {
                        AirPlayDevice group_leader;

                        // Devices with no GroupId, or whose leader is not currently known, stay
                        // ungrouped until a later rebuild.
                        if (device_entry.DeviceData.GroupId != null &&
                            !device_entry.DeviceData.IsGroupLeader && 
                            groups.TryGetValue(device_entry.DeviceData.GroupId, out group_leader)) {
                            group_leader.AddFollower(device_entry);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Called by the device's Enabled event and directly when a new or re-shown device is
        /// enabled.
        /// </summary>
        void ev_device_enabled(AirPlayDevice device)
        {
            if (_isdisposed) {
                return;
            }

            _module._AddAirPlayEndpoint(device);
        }

        void ev_device_disabled(AirPlayDevice device)
        {
            if (_isdisposed) {
                return;
            }

            _module._RemoveAirPlayEndpoint(device);
        }

        public void Dispose()
        {
            if (_isdisposed) {
                return;
            }
            _isdisposed = true;

            _state.NetworkReachability.ReachabilityChanged -= ev_networkchanged;

            Debug.WriteTrace("[airplay] disposing");

            // Disposes every device and empties the map; timer ticks and posted callbacks that run
            // later see _isdisposed and do nothing.
            foreach (var device_entry in _devices.Values) {
                device_entry.Dispose();
            }
            _devices.Clear();
        }
    }
}
