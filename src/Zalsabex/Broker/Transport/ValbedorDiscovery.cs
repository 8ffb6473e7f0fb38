/*
 * Listens for IPNP broadcasts while the Valbedor streaming setting is on and keeps only audio
 * endpoints with protocol version 1 or 2 and three parseable ports. Accepted broadcasts are posted
 * to the thread captured at construction, where a ValbedorAudioDevice is created per new device,
 * wired to its Connected, Failed and PairingChanged events, and told to connect. Connected devices
 * go into a sorted shared list, and failures drop them and their module endpoint. Pairing changes
 * compare the device's paired broker id with this broker's id to start or stop streaming. Init
 * must run after construction to hook setting changes and apply the current setting.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Linq;
using Zalsabex;
using Eldelin;
using Zalsabex.Audio.Valbedor;

namespace Zalsabex.Broker.Transport
{
    using Network = Eldelin.IPNP;

    public class ValbedorDiscovery : IDisposable
    {
        internal readonly State _state;
        internal readonly Module _module;

        /// <summary>
        /// Captured when the object is constructed; broadcast handling posts its list work here
        /// rather than running it on the broadcast thread.
        /// </summary>
        private readonly CallingThread _cx = CallingThread.Current;
        /// <summary>
        /// Owns every device object this class created; they are disposed when streaming is
        /// disabled or on Dispose.
        /// </summary>
        private readonly List<ValbedorAudioDevice> _valbedorconnections = new List<ValbedorAudioDevice>();
        /// <summary>
        /// Records whether the broadcast handler is attached, so enable and disable each run once
        /// per transition.
        /// </summary>
        private bool _valbedor_streaming_configured;

        public ValbedorDiscovery(State state, Module module)
        {
            _state = state;
            _module = module;
        }

        /// <summary>
        /// Kept sorted by the device's own ordering after each addition in ev_valbedor_connected.
        /// </summary>
        private SharedList<Api.ValbedorAudioDevice, TransportThread> _connectedvalbedordevices = new SharedList<Api.ValbedorAudioDevice, TransportThread>();
        /// <summary>
        /// Snapshot of connected devices with no endpoint, rebuilt only in ev_threadexit and
        /// emptied on disable.
        /// </summary>
        private SharedList<Api.ValbedorAudioDevice, TransportThread> _zonelessvalbedordevices = new SharedList<Api.ValbedorAudioDevice, TransportThread>();
        public Api.DataList<Api.ValbedorAudioDevice> ConnectedDevices { get { return _connectedvalbedordevices; } }
        public Api.DataList<Api.ValbedorAudioDevice> ZonelessDevices { get { return _zonelessvalbedordevices; } }

        /// <summary>
        /// Applies the current setting at once, so if streaming is already enabled, broadcast
        /// listening starts here.
        /// </summary>
        internal void Init()
        {
            _state.Settings.Changed += ev_settings_changed;
            _UpdateValbedorSetting();
        }

        internal void ev_threadexit()
        {
            // A null Endpoint means the device is not currently paired as this broker's endpoint.
            _zonelessvalbedordevices.Replace(_connectedvalbedordevices.Where(x => x.Endpoint == null));
        }

        private void _UpdateValbedorSetting()
        {
            var enable = _state.Settings.EnableValbedorStreaming;
            // Repeated Changed events with an unchanged setting fall out here, so the handler is
            // never attached twice.
            if (enable == _valbedor_streaming_configured)
            {
                return;
            }

            if (enable && !_valbedor_streaming_configured)
            {
                Debug.WriteInfo("[transport] enabling valbedor streaming");
                // The handler is attached before the IO layer is initialised.
                Network.IO.IncomingBroadcast += ev_ipnpbroadcast;
                Network.IO.Init();
                _valbedor_streaming_configured = true;
            }

            if (_valbedor_streaming_configured && !enable)
            {
                Debug.WriteInfo("[transport] disabling valbedor streaming");
                // Each endpoint is removed from the module before its device is disposed; the
                // lists are then emptied so re-enabling rediscovers every device from scratch.
                foreach (var dev in _valbedorconnections)
                {
                    _module._RemoveValbedorEndpoint(dev);
                    dev.Dispose();
                }
                _valbedorconnections.Clear();
                _connectedvalbedordevices.Clear();
                _zonelessvalbedordevices.Clear();
                Network.IO.IncomingBroadcast -= ev_ipnpbroadcast;
                _valbedor_streaming_configured = false;
            }
        }

        private void ev_valbedor_failed(ValbedorAudioDevice conn)
        {
            // Removing the device from _valbedorconnections lets a later broadcast with the same
            // id pass the duplicate checks in _FoundAudioEndpoint and build a fresh connection.
            _connectedvalbedordevices.Remove(conn);
            AnalyticsHelper.NotifyLost(conn);

            _valbedorconnections.Remove(conn);
            _module._RemoveValbedorEndpoint(conn);
        }

        private void ev_ipnpbroadcast(IPAddress addr, Network.Serial serial, Network.Device devid, Network.Items items)
        {
            // Broadcasts lacking either a discovery item or a query response item are ignored.
            var discovery = items.GetDiscoveryItem();
            if (discovery == null)
            {
                return;
            }

            var qresp = items.GetQueryResponseItem();
            if (qresp == null)
            {
                return;
            }

            // This allows us to get updated version information for AVR's
            // discovered after they have already paired.
            //
            if (discovery.DeviceType != Network.DeviceTypes.AudioEndpoint)
            {
                // The versions are read here, then applied on the captured thread to the first
                // tracked device with this id; no connection is created for these broadcasts.
                var display_version = qresp.GetResponse("display_version");
                var update_version = qresp.GetResponse("update_version");
                _cx.Post(() => {
                    foreach (var dev in _valbedorconnections)
                    {
                        if (dev.DeviceId == devid)
                        {
                            dev.UpdateVersions(display_version, update_version);
                            return;
                        }
                    }
                });
                return;
            }

            var protver = qresp.GetResponse("protocol_version");
            if (protver == null)
            {
                return;
            }

            int protocol_version;
            // Only versions 1 and 2 pass; for example "3" or a non-numeric string drops the
            // broadcast.
            if (!int.TryParse(protver, out protocol_version))
            {
                return;
            }
            if ((protocol_version < 1) || (protocol_version > 2))
            {
                return;
            }

            var qdata = items.GetQueryResponseItem();
            int management_port, control_port, clock_port;
            // All three ports must parse as integers before any work is posted.
            if ((qdata == null) ||
                (qdata.GetResponse("protocol_version") == null) ||
                !int.TryParse(qdata.GetResponse("management_port"), out management_port) ||
                !int.TryParse(qdata.GetResponse("control_port"), out control_port) ||
                !int.TryParse(qdata.GetResponse("clock_port"), out clock_port)
                )
            {
                return;
            }

            // Only the raw broadcast values are captured; the query response is parsed again on
            // the captured thread.
            _cx.Post(() => _FoundAudioEndpoint(addr, serial, devid, items));
        }

        private void _FoundAudioEndpoint(IPAddress addr, Network.Serial serial, Network.Device devid, Network.Items items)
        {
            // First duplicate check, by device id.
            if (_valbedorconnections.Any(x => x.DeviceId == devid))
            {
                return; // We already know this device
            }

            var qresp = items.GetQueryResponseItem();
            int protocol_version, managementport, controlport, clockport;
            if (qresp == null ||
                !int.TryParse(qresp.GetResponse("protocol_version"), out protocol_version) ||
                !int.TryParse(qresp.GetResponse("management_port"), out managementport) ||
                !int.TryParse(qresp.GetResponse("control_port"), out controlport) ||
                !int.TryParse(qresp.GetResponse("clock_port"), out clockport))
            {
                return;
            }
            // A missing model becomes "Unknown"; it is trimmed when the device is built.
            var model = qresp.GetResponse("model") ?? "Unknown";


            // Second duplicate check: a device at the same address and management port is skipped
            // even if its id differs.
            if (_valbedorconnections.Any(x => Equals(x.Address, addr) && (x.ManagementPort == managementport)))
            {
                return; // We already know this device
            }

            Debug.WriteTrace("[valbedor] Valbedor zone discovered: '" + devid + "' @ " + addr?.ToString() + ":" + managementport + "," + controlport + "," + clockport);
            _module.Dirty();

            var conn = new ValbedorAudioDevice(_module, devid, serial, addr, managementport, controlport, clockport, protocol_version, model.Trim());
            // Handlers are attached before Connect so the device's connection outcome reaches this
            // class.
            _valbedorconnections.Add(conn);
            conn.Connected += ev_valbedor_connected;
            conn.Failed += ev_valbedor_failed;
            conn.PairingChanged += ev_valbedor_pairing_changed;
            conn.Connect();
        }

        private void ev_valbedor_pairing_changed(ValbedorAudioDevice conn)
        {
            var ispaired = conn.Endpoint != null;
            // Paired only when a paired broker id exists and equals this broker's id; a null id
            // always means unpaired.
            var shouldbepaired = conn.PairedBrokerId.HasValue && (conn.PairedBrokerId == _state.BrokerId);
            if (ispaired == shouldbepaired)
            {
                return;
            }

            _module.Dirty();
            Debug.WriteDebug("ev_valbedor_pairing_changed: ispaired={0} shouldbepaired={1}", ispaired, shouldbepaired);

            if (!ispaired && shouldbepaired)
            {
                // Going from unpaired to paired
                conn.ConnectStreaming(result =>
                {
                    if (result.IsSuccess)
                    {
                        _module._AddValbedorEndpoint(conn);
                    }
                    else
                    {
                        // Connection failed, so back to unpaired
                        conn.SetEndpoint(null);
                        conn.NotifyPairingFailed(result.Status);
                    }
                });
            }
            if (!shouldbepaired && ispaired)
            {
                // Going from paired to unpaired
                _module.UnlinkEndpoints(new[] { new Sooid(23, conn.ValbedorEndpointId) });
                _module._RemoveValbedorEndpoint(conn);
                conn.DisconnectStreaming();
            }
        }

        private void ev_valbedor_connected(ValbedorAudioDevice conn)
        {
            _module.Dirty();

            _connectedvalbedordevices.Add(conn);
            AnalyticsHelper.NotifyDiscovered(conn);
            // The list holds the Api type, so entries are cast back to ValbedorAudioDevice to use
            // its CompareTo.
            _connectedvalbedordevices.Sort((x, y) => ((ValbedorAudioDevice)x).CompareTo((ValbedorAudioDevice)y));
        }

        private void ev_settings_changed(Api.Settings settings)
        {
            _UpdateValbedorSetting();
        }

        public void Dispose()
        {
            Debug.WriteTrace("[valbedor] disposing");
            // Unsubscribes from settings, disposes each tracked device, then detaches the
            // broadcast handler.
            _state.Settings.Changed -= ev_settings_changed;

            // Dispose the connected devices. This way, we avoid ObjectDisposedExceptions if we
            // end up getting a call into the device after we're done teardown.
            foreach (var dev in _valbedorconnections)
            {
                dev.Dispose();
            }

            Network.IO.IncomingBroadcast -= ev_ipnpbroadcast;
        }
    }
}
