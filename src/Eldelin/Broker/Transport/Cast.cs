/*
 * Keeps a table of Cast receivers reported by mDNS discovery and publishes the ones whose
 * CalriRioAvailable is true as a shared list. Discovery callbacks drop ids without the Cast
 * service suffix, then post the rest to the thread that built this object, and the device
 * dictionary is only changed there. Each change sets a dirty flag, and ev_threadexit later
 * rebuilds the published list from it. A device leaves on a TTL=0 announcement or after a delayed
 * timer following its disconnect, but only if it is still the current entry for its id. Init
 * subscribes to events and Dispose undoes that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Audio.Cast;
using Zalsabex.Audio.Mdns;
using Eldelin.Broker.Api;

namespace Eldelin.Broker.Transport
{
    public class Cast : IDisposable
    {
        internal readonly State _state;
        internal readonly Module _module;
        /// <summary>
        /// Captured at construction, so the object should be built on the thread meant to own the
        /// device table, because all table work is posted here.
        /// </summary>
        readonly CallingThread _cx = CallingThread.Current;

        readonly Dictionary<string, CastDevice> _devices = 
                 new Dictionary<string, CastDevice>();
        /// <summary>
        /// Never cleared, not even by Dispose, so a rediscovered id is logged at debug level
        /// instead of info.
        /// </summary>
        readonly HashSet<string> _discovered_devices =
                 new HashSet<string>();

        private bool _isdisposed;
        private bool _dirty;
        SharedList<CastAudioDevice, TransportThread> _devices_list = new SharedList<CastAudioDevice, TransportThread>();
        private MdnsDiscovery _discovery;
        private const string _cast_device_suffix = "_googlecast._tcp.local";
        internal Logger Log = new Logger("cast", "castdebug", "zalsabex.broker.transport.cast_debug", null, null, null, false);

        public Cast(State state, Module module, MdnsDiscovery discovery)
        {
            _discovery = discovery;
            _state = state;
            _module = module;
        }

        /// <summary>
        /// Marks the published list as stale and passes the change up to the module.
        /// </summary>
        void Dirty()
        {
            _dirty = true;
            _module.Dirty();
        }

        void _RemoveDevice(CastDevice device)
        {
            CastDevice existing;
            if (_devices.TryGetValue(device.DeviceData.DeviceId, out existing))
            {
                // An older instance replaced under the same id must not remove the newer one.
                if (!object.ReferenceEquals(existing, device))
                {
                    Log.WriteWarning($"attempted to remove non-current device {device}");
                    return;
                }

                Dirty();
                _devices.Remove(device.DeviceData.DeviceId);

                AnalyticsHelper.NotifyLost(device);
                device.Dispose();
            }
            else
            {
                Log.WriteWarning($"attempted to remove nonexistant device {device}");
            }
        }
  
        /// <summary>
        /// Rebuilds the published list at most once per batch of changes. Devices whose
        /// CalriRioAvailable is false stay in the table but are left out.
        /// </summary>
        internal void ev_threadexit()
        {
            if (_dirty)
            {
                _dirty = false;
                _devices_list.Replace(_devices.Values.Where(device => device.CalriRioAvailable));
            }
        }

        void ev_device_seen(MdnsDiscovery discovery, MdnsDiscoveryData data)
        {
            var deviceId = data.DeviceId;
            // The ordinal suffix check runs on the discovery thread before posting, so other
            // services cost no posted work.
            if (!deviceId.EndsWith(_cast_device_suffix,
                                   StringComparison.Ordinal))
            {
                return;
            }

            _cx.Post(() =>
            {
                CastDevice existing;
                if (_devices.TryGetValue(deviceId, out existing))
                {
                    // An mDNS record with TTL 0 is a goodbye, so a known device is dropped at
                    // once.
                    if (data.TTL == 0)
                    {
                        Log.WriteInfo($"lost device {existing} because we got a TTL=0 mDNS packet");
                        _RemoveDevice(existing);
                        return;
                    }

                    var newdata = new CastDeviceData(data);
                    // Data that fails to parse is ignored. Dirty is only set when UpdateData
                    // reports a change.
                    if (newdata.ParseProperties(data.Properties))
                    {
                        if (existing.UpdateData(newdata))
                        {
                            Dirty();
                        }
                    }
                }
                else if (data.TTL > 0)
                {
                    // Reached only for unknown ids with TTL above 0. A goodbye for a device that
                    // was never added is ignored.
                    var newdata = new CastDeviceData(data);
                    if (newdata.ParseProperties(data.Properties))
                    {
                        Dirty();
                        existing = new CastDevice(this, _state, _discovery, newdata);
                        // This handler may be raised off the owning thread, so Dirty is posted
                        // back to it.
                        existing.CalriRioAvailabilityChanged += 
                            available => _cx.Post(Dirty);

                        existing.DisconnectedEvent += DeviceOnDisconnectedEvent;
                        _devices[deviceId] = existing;

                        if (_discovered_devices.Add(deviceId))
                        {
                            Log.WriteInfo($"discovered {existing}");
                        }
                        else
                        {
                            Log.WriteDebug($"discovered {existing}");
                        }
                    }
                }
            });
        }

        private void DeviceOnDisconnectedEvent(CastDevice device)
        {
            // The delay lets a fresh announcement replace the entry first. The identity check then
            // skips removal if the instance was replaced or already removed.
            _cx.AddOneShotTimer(2000, () =>
            {
                CastDevice existing;
                if (_devices.TryGetValue(device.DeviceData.DeviceId, out existing) &&
                    ReferenceEquals(existing, device))
                {
                    _RemoveDevice(device);

                    if (device.ConnectSuccessful)
                    {
                        Log.WriteInfo($"lost device {device} because it disconnected");
                    }
                    else
                    {
                        Log.WriteDebug($"lost device {device} because it disconnected");
                    }
                }
            });
        }

        public void Init()
        {
            // The whitelist is set before subscribing so that Cast records are let through from
            // the first callback.
            _discovery.AddToWhitelist(_cast_device_suffix);
            _discovery.DeviceSeen += ev_device_seen;

            _state.NetworkReachability.ReachabilityChanged += ev_networkchanged;
        }

        private void ev_networkchanged(NetworkReachability reachability)
        {
            Refresh();
        }

        public void Refresh()
        {
            _discovery.Refresh();
        }

        /// <summary>
        /// Readers see the snapshot from the last ev_threadexit, which can trail the table.
        /// </summary>
        public DataList<CastAudioDevice> AllDevices => _devices_list;

        /// <summary>
        /// Calling this again does nothing. The disconnect handler is removed before each device is
        /// disposed, so disposal schedules no removal timers.
        /// </summary>
        public void Dispose()
        {
            if (_isdisposed)
            {
                return;
            }

            _isdisposed = true;
            _discovery.DeviceSeen -= ev_device_seen;
            _state.NetworkReachability.ReachabilityChanged -= ev_networkchanged;
            foreach (var device in _devices.Values)
            {
                device.DisconnectedEvent -= DeviceOnDisconnectedEvent;
                device.Dispose();
            }
            _devices.Clear();
        }
    }
}
