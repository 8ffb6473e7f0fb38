/*
 * Keeps a registry of Cast receivers found through mDNS, keyed by device id. Discovery callbacks
 * are filtered by service suffix, then handed to the thread captured as _cx, which creates,
 * updates or removes CastDevice entries. Every such change sets _dirty and notifies the module,
 * and ev_threadexit later republishes the devices whose CalriRioAvailable is true into the shared
 * list exposed as AllDevices. A disconnect records a failure in the reconnect backoff and
 * schedules removal 2000 ms later, and while the backoff disallows a retry, a newly seen id is
 * skipped. Init subscribes to discovery and reachability events, and Dispose unsubscribes and
 * disposes each held device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using Zalsabex.Logging;
using Zalsabex.BitsManagement;
using Zalsabex.Broker.Api;
using Zalsabex.Audio;
using Zalsabex.Audio.Cast;
using Zalsabex.Audio.Mdns;

namespace Zalsabex.Broker.Transport
{
    public class Cast : IDisposable
    {
        internal readonly State _state;
        internal readonly Module _module;
        private bool _isdisposed;
        private bool _dirty;

        private readonly CallingThread _cx = CallingThread.Current;
        /// <summary>
        /// At most one live CastDevice per id; _RemoveDevice only evicts the exact instance stored
        /// here.
        /// </summary>
        private readonly Dictionary<string, CastDevice> _devices = new Dictionary<string, CastDevice>();
        /// <summary>
        /// Only ever grows, so an id seen before logs as "re-discovered" rather than "discovered".
        /// </summary>
        private readonly HashSet<string> _discovered_devices = new HashSet<string>();
        /// <summary>
        /// Published snapshot for consumers, rebuilt only in ev_threadexit, so readers see a change
        /// only after the next thread exit following Dirty.
        /// </summary>
        private SharedList<CastAudioDevice, TransportThread> _devices_list = new SharedList<CastAudioDevice, TransportThread>();
        private readonly CastReconnectBackoff _reconnectBackoff =
            new CastReconnectBackoff(2000L,
                                     60_000L,
                                     120_000L,
                                     () => Monotonic.NowMs);

        internal Logger Log = new Logger("cast", "castdebug", Zalsabex.BitsManagement.Bits.Gate("zalsabex.broker.transport.cast_debug"));

        private Zalsabex.Audio.Mdns.MdnsDiscovery _discovery;
        private const string _cast_device_suffix = "_googlecast._tcp.local";

        public Cast(State state, Module module, Zalsabex.Audio.Mdns.MdnsDiscovery discovery)
        {
            _discovery = discovery;
            _state = state;
            _module = module;
        }

        private void Dirty()
        {
            _dirty = true;
            _module.Dirty();
        }

        /// <summary>
        /// The ReferenceEquals check stops a stale instance, such as one reached from a late timer,
        /// from evicting a newer instance that now holds the same id.
        /// </summary>
        void _RemoveDevice(CastDevice device)
        {
            CastDevice dev;
            if (_devices.TryGetValue(device.DeviceData.DeviceId, out dev)) {
                if (!ReferenceEquals(dev, device)) {
                    Log.WriteWarning($"attempted to remove non-current device {device}");
                    return;
                }
                Dirty();
                _devices.Remove(device.DeviceData.DeviceId);
                AnalyticsHelper.NotifyLost(device);
                // Unsubscribing before Dispose keeps this handler from receiving further events
                // from the disposed instance.
                device.DisconnectedEvent -= DeviceOnDisconnectedEvent;
                device.Dispose();
            } else {
                Log.WriteWarning($"attempted to remove nonexistant device {device}");
            }
        }
        
        /// <summary>
        /// Several Dirty calls between exits collapse into one rebuild; devices without
        /// CalriRioAvailable stay tracked in _devices but are left out of the list.
        /// </summary>
        internal void ev_threadexit()
        {
            if (_dirty) {
                _dirty = false;
                _devices_list.Replace(_devices.Values.Where(device => device.CalriRioAvailable));
            }
        }

        void ev_device_seen(MdnsDiscovery discovery, MdnsDiscoveryData data)
        {
            // Non-Cast services are dropped on the caller's thread, before anything is posted.
            if (!data.DeviceId.EndsWith(_cast_device_suffix, StringComparison.Ordinal)) {
                return;
            }
            _cx.Post(() => {
                if (_devices.TryGetValue(data.DeviceId, out var dev)) {
                    // A TTL of 0 is the mDNS goodbye record, so the device is removed at once, and
                    // the backoff may drop its history for this id.
                    if (data.TTL == 0) {
                        Log.WriteInfo($"lost device {dev} because we got a TTL=0 mDNS packet");
                        _RemoveDevice(dev);
                        _reconnectBackoff.ForgetIfQuiescent(data.DeviceId);
                    } else {
                        var deviceData = new Zalsabex.Audio.Cast.CastDeviceData(data);
                        // Data that fails ParseProperties is ignored, and Dirty fires only when
                        // UpdateData reports a real change.
                        if (deviceData.ParseProperties(data.Properties)) {
                            if (dev.UpdateData(deviceData)) {
                                Dirty();
                            }
                        }
                    }
                } else {
                    // A goodbye for an id that isn't tracked needs no action.
                    if (data.TTL > 0) {
                        // Backoff is checked per id and per "address:port" endpoint; a deferred id
                        // is looked at again on a later announcement.
                        if (!_reconnectBackoff.IsRetryAllowed(data.DeviceId, _EndpointOf(data.Address, data.Port))) {
                            Log.WriteDebug("deferring reconnect of " + data.DeviceId + ": within reconnect backoff window");
                            return;
                        }
                        var deviceData = new CastDeviceData(data);
                        if (deviceData.ParseProperties(data.Properties)) {
                            Dirty();
                            dev = new CastDevice(this, _state, _discovery, deviceData);
                            // Dirty is posted rather than called, so _dirty and the module
                            // notification are only touched on _cx.
                            dev.CalriRioAvailabilityChanged += _ => {
                                _cx.Post(Dirty);
                            };
                            dev.DisconnectedEvent += DeviceOnDisconnectedEvent;
                            _devices[data.DeviceId] = dev;
                            if (_discovered_devices.Add(data.DeviceId)) {
                                Log.WriteInfo($"discovered {dev}");
                            } else {
                                Log.WriteInfo($"re-discovered {dev}");
                            }
                        }
                    }
                }

            });
        }

        private static string _EndpointOf(IPAddress address, int port) => $"{address}:{port}";

        private void DeviceOnDisconnectedEvent(CastDevice device)
        {
            Log.WriteInfo(
                $"disconnect handler entered for {device.DeviceData.DeviceId} " +
                $"(connectSuccessful={device.ConnectSuccessful})");

            // The failure is counted immediately, even though removal waits for the timer.
            _reconnectBackoff.RecordFailure(device.DeviceData.DeviceId, _EndpointOf(device.DeviceData.Address, device.DeviceData.Port));

            // When the timer fires, removal goes ahead only if this same instance still holds the
            // id. ConnectSuccessful only chooses the log level: info for devices that had
            // connected, debug for the rest.
            _cx.AddOneShotTimer(2000L, () => {
                var removed = _devices.TryGetValue(device.DeviceData.DeviceId, out var dev) && dev is { } && ReferenceEquals(dev, device);
                if (removed) {
                    _RemoveDevice(device);
                    if (device.ConnectSuccessful) {
                        Log.WriteInfo($"lost device {device} because it disconnected");
                    } else {
                        Log.WriteDebug($"lost device {device} because it disconnected");
                    }
                }
                else {
                    // A non-null dev means another instance took the id; null means the id was
                    // already removed.
                    var why = dev is { } ? "a different CastDevice instance now holds this id" : "no longer registered; something removed it first";
                    Log.WriteInfo($"deferred removal declined for {device.DeviceData.DeviceId}: {why}");
                }
            });
        }

        public void Init()
        {
            // The suffix is whitelisted so that discovery reports Cast services to ev_device_seen.
            _discovery.AddToWhitelist(_cast_device_suffix);
            _discovery.DeviceSeen += ev_device_seen;

            _state.NetworkReachability.ReachabilityChanged += ev_networkchanged;
        }

        /// <summary>
        /// A change in network reachability triggers a fresh mDNS query, not a reset of the
        /// registry.
        /// </summary>
        private void ev_networkchanged(Eldelin.NetworkReachability reachability)
        {
            Refresh();
        }
        public void Refresh()
        {
            _discovery.Refresh();
        }

        public DataList<CastAudioDevice> AllDevices => _devices_list;

        public void Dispose()
        {
            if (_isdisposed) {
                return;
            }

            _isdisposed = true;
            _discovery.DeviceSeen -= ev_device_seen;
            _state.NetworkReachability.ReachabilityChanged -= ev_networkchanged;
            foreach (var device in _devices.Values) {
                device.DisconnectedEvent -= DeviceOnDisconnectedEvent;
                device.Dispose();
            }
            _devices.Clear();
        }
    }
}
