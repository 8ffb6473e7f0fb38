/*
 * Keeps one TelnorexDevice per device id reported by a discovery object and republishes them as a
 * shared list. Found and lost events are posted onto the thread captured at construction, so those
 * dictionary changes run there. A change only marks the state dirty and notifies the module once;
 * the shared list is rebuilt later in ev_threadexit. Init must run before discovery events can
 * arrive and before Dispose, which disposes the discovery object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Transport
{ 
    /// <summary>
    /// Owns device discovery and every TelnorexDevice, keyed by device id, and publishes them as a
    /// shared list.
    /// </summary>
    public class Telnorex : IDisposable
    {
        internal readonly State _state;
        internal readonly global::Zalsabex.Broker.Transport.Module _module;
        private bool _isdisposed;
        
        /// <summary>
        /// Captured when the object is constructed; discovery callbacks are posted back to this
        /// thread before they touch _devices.
        /// </summary>
        private readonly CallingThread _cx = CallingThread.Current;

        private global::Zalsabex.Audio.Telnorex.Discovery _discovery;
        /// <summary>
        /// Set by Dirty and cleared in ev_threadexit, so many changes in one pass cause a single
        /// list rebuild.
        /// </summary>
        private bool _dirty;

        private readonly Dictionary<string, TelnorexDevice> _devices = new Dictionary<string, TelnorexDevice>();
        private SharedList<TelnorexAudioDevice, TransportThread> _devices_list = new SharedList<TelnorexAudioDevice, TransportThread>();

        public Telnorex(State state, global::Zalsabex.Broker.Transport.Module module)
        {
            _state = state;
            _module = module;
        }

        public void Init()
        {
            _discovery = new global::Zalsabex.Audio.Telnorex.Discovery();
            _discovery.DeviceFound += ev_device_found;
            _discovery.DeviceLost += ev_device_lost;
        }

        internal void ev_threadexit()
        {
            // Rebuilds the shared list from the dictionary values only if something changed since
            // the last rebuild.
            if (_dirty)
            {
                _dirty = false;
                _devices_list.Replace(_devices.Values.Select(x => x as TelnorexAudioDevice));
            }
        }

        private void Dirty()
        {
            // Only the first change after a rebuild notifies the module; later calls return here
            // until ev_threadexit clears the flag.
            if (_dirty) return;

            _dirty = true;
            _module.Dirty();
        }

        private void _RemoveDevice(TelnorexDevice device)
        {
            // Unknown ids are ignored, so removing the same device twice does nothing.
            if (!_devices.ContainsKey(device.DeviceData.DeviceId))
                return;

            Dirty();
            // The endpoint is removed before the device leaves the dictionary and is disposed.
            _module._RemoveTelnorexEndpoint(device);
            (_devices as IDictionary<string, TelnorexDevice>).Remove(device.DeviceData.DeviceId);
            AnalyticsHelper.NotifyLost(device);
            device.Dispose();
        }

        public DataList<TelnorexAudioDevice> AllDevices => _devices_list;

        private void ev_device_lost(global::Zalsabex.Audio.Telnorex.Discovery discovery, global::Zalsabex.Audio.Telnorex.Device devdev)
        {
            _cx.Post(() =>
            {
                Dirty();
                // Dirty is raised even when the id is unknown; a lost event for an untracked
                // device then does nothing more.
                if (!_devices.TryGetValue(devdev.Data.DeviceId, out var device))
                    return;

                _RemoveDevice(device);
            });
        }

        private void ev_device_found(global::Zalsabex.Audio.Telnorex.Discovery discovery, global::Zalsabex.Audio.Telnorex.Device devdev)
        {
            _cx.Post(() =>
            {
                Dirty();
                // A second found event for an id already held throws inside the posted action.
                if (_devices.ContainsKey(devdev.Data.DeviceId))
                    throw new InvalidOperationException();

                var ddevice = new TelnorexDevice(this, _discovery, devdev);
                ddevice.Enabled += ev_device_enabled;
                ddevice.Disabled += ev_device_disabled;

                _devices[devdev.Data.DeviceId] = ddevice;
                AnalyticsHelper.NotifyDiscovered(ddevice);
                // The handlers were attached only after construction, so an already enabled device
                // registers its endpoint directly here.
                if (ddevice.IsEnabled)
                    ev_device_enabled(ddevice);
            });
        }

        private void ev_device_enabled(TelnorexDevice device)
        {
            _module._AddTelnorexEndpoint(device);
        }

        private void ev_device_disabled(TelnorexDevice device)
        {
            _module._RemoveTelnorexEndpoint(device);
        }

        public void Refresh()
        {
        }

        public void Dispose()
        {
            if (_isdisposed) return;
            _isdisposed = true;
            Eldelin.Debug.WriteTrace("[telnorex] disposing");
            // Devices are disposed directly here, without going through _RemoveDevice or removing
            // their endpoints.
            foreach (var d in _devices.Values)
                d.Dispose();
            _devices.Clear();
            _discovery.Dispose();
        }
    }
}
