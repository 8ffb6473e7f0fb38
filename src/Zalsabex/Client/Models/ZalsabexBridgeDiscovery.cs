/*
 * Finds bridges in two ways and reports each find as ZalsabexBridgeDiscovered on the thread that
 * constructed the object. Start listens for broadcast messages and calls Refresh. Refresh sends a
 * broadcast query whose replies go through ev_data for validation, and it also starts or refreshes
 * an internet discovery query. Each device from that query has its local endpoint IPs added to the
 * broadcast connection, which schedules a debounced local-only refresh. Bridge devices from the
 * query are also turned straight into discovery data, one event per usable endpoint. Posted events
 * check _isrunning, so nothing is reported after Stop. Dispose also cancels a pending refresh and
 * tears down the internet query.
 */
using System;
using System.Net;
using Base;
using Utils = Base.Utils;
using System.Collections.Generic;
using Eldelin;
using Eldelin.SOOD;
using System.Linq;
using Zalsabex;
using Zalsabex.JSONExtensions;
using System.Text;

namespace Zalsabex.Client.Models
{
    /// <summary>
    /// Discovers bridges both from local broadcast replies and from the internet discovery service,
    /// and raises ZalsabexBridgeDiscovered on the thread that constructed it.
    /// </summary>
    public class ZalsabexBridgeDiscovery : IDisposable
    {
        /// <summary>
        /// Sent as service_id in each broadcast query, and a reply must carry the same value to be
        /// reported.
        /// </summary>
        public static readonly Guid ZalsabexBridgeServiceId = new Guid("{5A955BB8-9673-4f8d-9437-4C6B7B18FBA8}");

        /// <summary>
        /// Thread captured in the constructor; every discovery event is posted to it.
        /// </summary>
        private CallingThread _cx;
        private bool _isrunning;
        private static string[] _internetserviceids = new string[] { "com.roonlabs.roonbridge.tcp" };
        private ServiceInternetDiscoveryQuery _internetquery;
        /// <summary>
        /// Incremented by each debounced refresh request and by Dispose; a pending refresh timer
        /// acts only if the value has not changed since it was armed.
        /// </summary>
        private int _debounce_seq;
        private static readonly TimeSpan DebounceInterval = TimeSpan.FromSeconds(1);
        public ZalsabexBridgeDiscovery()
        {
            _cx = CallingThread.Current;
        }
        public void Start()
        {
            if (_isrunning)
                return;
            _isrunning = true;
            Connection.Instance.MessageReceived += ev_message;

            // Starting triggers an immediate broadcast query and internet query rather than
            // waiting for unsolicited announcements.
            Refresh();
        }
        public void Stop()
        {
            if (!_isrunning)
                return;
            _isrunning = false;
            Connection.Instance.MessageReceived -= ev_message;
        }

        void ev_message(IPAddress addr, Dictionary<string, string> data, Action<Dictionary<string, string>> cb_response)
        {
            ev_data(addr, data);
        }
        /// <summary>
        /// Any missing or unparsable field silently drops the reply, and so does a service id other
        /// than ZalsabexBridgeServiceId. Only a complete, well-formed bridge announcement is
        /// reported.
        /// </summary>
        private void ev_data(IPAddress addr, Dictionary<string, string> data)
        {
            try
            {
                var is_dev = false;

                string unique_id;
                if (!data.TryGetValue("unique_id", out unique_id) || string.IsNullOrWhiteSpace(unique_id))
                {
                    return;
                }

                string service_id;
                if (!data.TryGetValue("service_id", out service_id))
                    return;

                string machine_name;
                if (!data.TryGetValue("machine_name", out machine_name))
                    return;

                string machine_id_s;
                if (!data.TryGetValue("machine_id", out machine_id_s))
                    return;

                string os_version;
                if (!data.TryGetValue("os_version", out os_version))
                    return;

                string tcp_port_s;
                if (!data.TryGetValue("tcp_port", out tcp_port_s))
                    return;

                string protocol_version_s;
                if (!data.TryGetValue("protocol_version", out protocol_version_s))
                    return;

                int tcp_port;
                if (!Utils.TryParseInt(tcp_port_s, out tcp_port))
                    return;

                int protocol_version;
                if (!Utils.TryParseInt(protocol_version_s, out protocol_version))
                    return;

                Guid service_guid;
                if (!(Guid.TryParse(service_id, out service_guid)))
                    return;

                Guid machine_id;
                if (!(Guid.TryParse(machine_id_s, out machine_id)))
                    return;

                if (service_guid != ZalsabexBridgeServiceId)
                    return;

                string is_dev_s;
                // Only the exact string "1" marks a development bridge; a missing or other value
                // leaves it false.
                if (data.TryGetValue("is_dev", out is_dev_s) && is_dev_s == "1")
                    is_dev = true;

                // EnsureIPv4Address takes addr by ref; a false result drops the reply, and
                // otherwise the address it leaves there is the one reported.
                if (!Utils.EnsureIPv4Address(ref addr))
                    return;

                // A bridge on this same machine is reported at loopback rather than at its network
                // address.
                if (machine_id == MachineId.GetMachineId())
                    addr = IPAddress.Parse("127.0.0.1");

                // _isrunning is checked again on the constructing thread because Stop may run
                // between receipt of the reply and delivery of the event.
                _cx.Post(
                    () =>
                    {
                        if (!_isrunning)
                            return;
                        OnZalsabexBridgeDiscovered(new ZalsabexBridgeDiscoveryData
                        {
                            Address = addr,
                            Port = tcp_port,
                            UniqueId = unique_id,
                            ProtocolVersion = protocol_version,
                            IsDev = is_dev,
                            MachineName = machine_name,
                            MachineId = machine_id,
                            OSVersion = os_version,
                            IsInternetDiscovery = false,
                        });
                    });
            }
            catch (Exception ex)
            {
                Log.WriteException("[raat] [sood] error processing data", ex);
            }
        }

        void OnZalsabexBridgeDiscovered(ZalsabexBridgeDiscoveryData data)
        {
            if (ZalsabexBridgeDiscovered != null)
                ZalsabexBridgeDiscovered(this, data);
        }
        public event Action<ZalsabexBridgeDiscovery, ZalsabexBridgeDiscoveryData> ZalsabexBridgeDiscovered;

        public void Dispose()
        {
            Stop();
            _debounce_seq++;
            if (_internetquery != null)
            {
                _internetquery.DeviceFound -= ev_internetdevicefound;
                _internetquery.Stop();
                _internetquery = null;
            }
        }

        public void Refresh(bool dointernetdiscovery = true)
        {
            Log.WriteTrace("[roonbridge] [sood] Refreshing device list");
            var cmd = new Dictionary<string, string>();
            cmd["service_id"] = ZalsabexBridgeServiceId.ToString();
            // Replies to this broadcast are fed into ev_data; the completion callback does
            // nothing.
            Connection.Instance.SendMessage(cmd, (a, b) => ev_data(a, b), () => { });

            if (dointernetdiscovery)
            {
                // The internet query is created once and kept until Dispose; later calls only ask
                // the service manager to refresh.
                if (_internetquery == null)
                {
                    _internetquery = ServiceManager.Client.Query(_internetserviceids, new string[] { "addr:__ADDR__" });
                    _internetquery.DeviceFound += ev_internetdevicefound;
                }
                else
                {
                    ServiceManager.Client.Refresh();
                }
            }
        }

        private void RefreshAfterInternetDiscovery()
        {
            // Each call arms a one-second timer, and only the newest one still matches
            // _debounce_seq; for example, three new endpoints found within a second produce a
            // single Refresh, one second after the last.
            var debounce_seq = ++_debounce_seq;
            CallingThread.Current.AddOneShotTimer(
                DebounceInterval,
                () =>
                {
                    if (debounce_seq != _debounce_seq)
                        return;
                    // Local only, so this refresh does not itself re-run internet discovery and
                    // loop back here.
                    Refresh(dointernetdiscovery: false);
                });
        }

        void ev_internetdevicefound(ServiceInternetDiscoveryQuery query, ServiceInternetDiscoveryDevice device)
        {
            // Every device's local endpoints, bridge or not, become extra broadcast targets. A
            // refresh is scheduled only when AddUserIP returns true, and a bad endpoint is logged
            // and skipped without affecting the others.
            foreach (var svc in device.Services)
            {
                foreach (var _url in svc.LocalEndpoints)
                {
                    try
                    {
                        var url = new Uri(_url);
                        var addr = IPAddress.Parse(url.Host);
                        if (Connection.Instance.AddUserIP(addr))
                            RefreshAfterInternetDiscovery();
                    }
                    catch (Exception e)
                    {
                        Log.WriteWarning("[internetdiscovery] error parsing endpoint '" + _url + "' to IP address => " + e.Message);
                    }
                }
            }

            try
            {
                if (!device.DeviceId.StartsWith("roonbridge/", StringComparison.Ordinal))
                    return;

                var tcp_svc = device.Services.Where(x => x.ServiceId == "com.roonlabs.roonbridge.tcp").FirstOrDefault();
                if (tcp_svc == null)
                    return;

                // For example, an id made of the prefix followed by abc gives the unique id abc.
                var unique_id = device.DeviceId.Substring("roonbridge/".Length);
                // The port comes from the first local endpoint only and is used for every address
                // reported below.
                var tcp_port = new Uri(tcp_svc.LocalEndpoints.First()).Port;
                var protocol_version = tcp_svc.Properties.GetInt("protocolVersion");

                var is_dev = device.Properties.GetOptBool("isDev") == true;
                var os_version = device.Properties.GetString("osVersion");
                var machine_name = device.Properties.GetString("machineName");
                // A malformed machine id makes Guid.Parse throw; that and any other failure in
                // this block is caught below, dropping the whole device with a warning.
                var machine_id = Guid.Parse(device.Properties.GetString("machineId"));

                Guid.Parse(device.Properties.GetString("machineId"));

                _cx.Post(
                    () =>
                    {
                        if (!_isrunning)
                            return;
                        // One event is raised for each endpoint whose host parses as an IP address
                        // and passes EnsureIPv4Address; endpoints with host names are skipped.
                        foreach (var _endpoint in tcp_svc.LocalEndpoints)
                        {
                            var endpoint = new Uri(_endpoint);
                            var _ = endpoint.Host;
                            IPAddress addr;
                            if (IPAddress.TryParse(new Uri(_endpoint).Host, out addr) && Utils.EnsureIPv4Address(ref addr))
                            {
                                // For a bridge on this machine the address becomes loopback, so
                                // the break below stops after the first such event.
                                if (machine_id == MachineId.GetMachineId())
                                    addr = IPAddress.Parse("127.0.0.1");

                                OnZalsabexBridgeDiscovered(new ZalsabexBridgeDiscoveryData
                                {
                                    Address = addr,
                                    Port = tcp_port,
                                    UniqueId = unique_id,
                                    ProtocolVersion = protocol_version,
                                    IsDev = is_dev,
                                    MachineName = machine_name,
                                    MachineId = machine_id,
                                    OSVersion = os_version,
                                    IsInternetDiscovery = true,
                                });

                                // The Internet Discovery service might actually return a
                                // loopback address which can't otherwise be detected.
                                if (IPAddress.IsLoopback(addr))
                                    break;
                            }
                        }
                    });
            }
            catch (Exception ex)
            {
                Log.WriteWarning($"[roonbridges] error processing internet discovery device {device}: {ex}");
            }
        }
    }
}
