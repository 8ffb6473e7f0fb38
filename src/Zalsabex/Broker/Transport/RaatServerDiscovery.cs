namespace Zalsabex.Broker.Transport
{
	using System;
	using System.Net;
	using System.Linq;
	using System.Data;
	using System.Text;
	using System.Net.Sockets;
	using System.Security.Cryptography.X509Certificates;
	using System.Collections;
	using System.Collections.Generic;
	using Base;
	using Eldelin;
	using Eldelin.SOOD;
	using Zalsabex;
	using Zalsabex.FileSystem;
	using Zalsabex.JSONExtensions;
	using global::Messaging;
	using Utils = Base.Utils;

	public class RaatServerDiscovery : IDisposable
    {
        /// <summary>
        /// Captures the current CallingThread, so the instance should be built on the thread that
        /// is meant to receive RaatServerDiscovered callbacks.
        /// </summary>
        public RaatServerDiscovery()
        {
            _cx = Zalsabex.CallingThread.Current;
        }

        private Zalsabex.CallingThread _cx;
        private bool _isrunning = false;
        /// <summary>
        /// Bumped by each RefreshAfterInternetDiscovery call; a pending timer fires only if no
        /// later call has bumped it since.
        /// </summary>
        private int _debounce_seq;
        /// <summary>
        /// Code signing keys arrive as one comma-separated string.
        /// </summary>
        private static readonly char[] _codesigningkeyseparators = new char[] { ',' };
        private static readonly string[] _internetdiscoveryserviceids = new string[] { "com.roonlabs.raatserver.tcp" };

        public void Start()
        {
            // A second Start is a no-op, so the message handler is never subscribed twice.
            if (_isrunning)
                return;

            _isrunning = true;

            Connection.Instance.MessageReceived += ev_message;

            // Queries once now and once more after 5000 ms. The timer is one-shot, so it does not
            // repeat.
            Refresh();
            Zalsabex.CallingThread.Current.AddOneShotTimer(
                5000L,
                () => { Refresh(); }
            );
        }

        public void Stop()
        {
            if (!_isrunning)
                return;

            _isrunning = false;

            // Replies to a query that is already in flight can still reach ev_data, but the posted
            // callbacks check _isrunning and drop them.
            Connection.Instance.MessageReceived -= ev_message;
        }

        /// <summary>
        /// The response callback is ignored, so discovery never answers incoming messages.
        /// </summary>
        void ev_message(IPAddress addr, Dictionary<string, string> data, Action<Dictionary<string, string>> cb_response)
        {
            ev_data(addr, data);
        }

        private void RefreshAfterInternetDiscovery()
        {
            // Debounce example: three new IPs within a second give the sequence 1, 2, 3. The
            // timers for 1 and 2 see 3 and return, and only the last runs Refresh, one second
            // after the last IP. Refresh(false) skips internet discovery, so this cannot start
            // another round of it.
            var debounced = ++_debounce_seq;
            Zalsabex.CallingThread.Current.AddOneShotTimer(DebounceInterval, () =>
            {
                if (debounced != _debounce_seq)
                    return;

                Refresh(false);
            });
        }

        private void ev_internetdevicefound(Zalsabex.ServiceInternetDiscoveryQuery query, Zalsabex.ServiceInternetDiscoveryDevice device)
        {
            // Every device's local endpoints are offered to Connection as user IPs, not just RAAT
            // servers, so later local queries can also reach hosts found this way.
            foreach (var service in device.Services)
            {
                foreach (var endpoint in service.LocalEndpoints)
                {
                    try
                    {
                        var ip = IPAddress.Parse(new Uri(endpoint).Host);

                        if (Connection.Instance.AddUserIP(ip))
                            RefreshAfterInternetDiscovery();
                    }
                    catch (Exception x)
                    {
                        // A bad endpoint is only logged, and the loop goes on to the next one.
                        Log.WriteWarning("[internetdiscovery] error parsing endpoint '" + endpoint + "' to IP address => " + x.Message);
                    }
                }
            }

            try
            {
                if (!device.DeviceId.StartsWith("raatserver/", StringComparison.Ordinal))
                    return;

                var tcp_svc = device.Services.Where(x => x.ServiceId == "com.roonlabs.raatserver.tcp").FirstOrDefault();
                if (tcp_svc == null)
                    return;

                // For example, a DeviceId of "raatserver/abc" gives the unique id "abc".
                var unique_id = device.DeviceId.Substring("raatserver/".Length);
                // The port comes from the first endpoint only. An empty list makes First throw,
                // and the outer catch logs it.
                var tcp_port = new Uri(tcp_svc.LocalEndpoints.First()).Port;
                var protocol_version = tcp_svc.Properties.GetInt("protocolVersion");
                var config_version = tcp_svc.Properties.GetInt("configVersion");
                var raat_version = tcp_svc.Properties.GetString("raatVersion");
                var code_signing_keys = tcp_svc.Properties.GetOptString("codeSigningKeys");
                var is_dev = device.Properties.GetOptBool("isDev") ?? false;
                var vendor = device.Properties.GetOptString("vendor");
                var model = device.Properties.GetOptString("model");
                var os_version = device.Properties.GetString("osVersion");
                var machine_name = device.Properties.GetString("machineName");
                // Guid.Parse throws on a malformed id. The device is then logged and skipped, and
                // no event is raised.
                var machine_id = Guid.Parse(device.Properties.GetString("machineId"));

                // The values are read on the callback's thread, but the event is raised on _cx,
                // after checking that Stop has not been called in between.
                _cx.Post(() =>
                {
                    if (!_isrunning)
                        return;

                    foreach (var endpointstr in tcp_svc.LocalEndpoints)
                    {
                        if (!Uri.TryCreate(endpointstr, UriKind.Absolute, out var uri))
                            continue;
                        var host = uri.Host;

                        IPAddress ipaddr;
                        if (!IPAddress.TryParse(host, out ipaddr))
                            continue;

                        // A server on this machine, under the current or the previous machine id,
                        // is reported at loopback instead of its LAN address.
                        if (machine_id == MachineId.GetMachineId() || machine_id == MachineId.GetLastMachineId())
                            ipaddr = IPAddress.Parse("127.0.0.1");

                        OnRaatServerDiscovered(new RaatServerDiscoveryData()
                        {
                            Address = ipaddr,
                            Port = tcp_port,
                            UniqueId = unique_id,
                            ProtocolVersion = protocol_version,
                            ConfigVersion = config_version,
                            IsDev = is_dev,
                            RaatVersion = raat_version,
                            MachineName = machine_name,
                            MachineId = machine_id,
                            OSVersion = os_version,
                            Vendor = vendor,
                            Model = model,
                            IsInternetDiscovery = true,
                            CodeSigningKeys = (code_signing_keys??"").Split(_codesigningkeyseparators, StringSplitOptions.RemoveEmptyEntries).Select(x=>x.Trim()).ToList(),
                        });

                        // Once a loopback entry is raised, the loop stops, so a local server is
                        // reported only once. A remote server gives one event for each endpoint
                        // that parses.
                        if (IPAddress.IsLoopback(ipaddr))
                            return;
                    }
                });

            }
            catch (Exception x)
            {
                Log.WriteWarning($"[distributedbroker] error processing internet discovery device {device}: {x.ToString()}");
            }
        }

        public event Action<RaatServerDiscovery, RaatServerDiscoveryData> RaatServerDiscovered;

        private void ev_data(IPAddress addr, Dictionary<string, string> data)
        {
            // With the testinetdiscovery command-line switch, all local-path data is dropped, so
            // only internet discovery produces events.
            if (TestInternetDiscovery)
            {
                return;
            }

            try
            {
                var is_dev = false;

                string unique_id;
                // Each required key must be present, and the numbers and GUIDs must parse. Any
                // failure drops the message silently.
                if (!data.TryGetValue("unique_id", out unique_id) || string.IsNullOrWhiteSpace(unique_id))
                    return;

                string service_id_str;
                if (!data.TryGetValue("service_id", out service_id_str))
                    return;

                string machine_name;
                if (!data.TryGetValue("machine_name", out machine_name))
                    return;

                string machine_id_str;
                if (!data.TryGetValue("machine_id", out machine_id_str))
                    return;

                string os_version;
                if (!data.TryGetValue("os_version", out os_version))
                    return;

                string tcp_port_str;
                if (!data.TryGetValue("tcp_port", out tcp_port_str))
                    return;

                string protocol_version_str;
                if (!data.TryGetValue("protocol_version", out protocol_version_str))
                    return;

                string config_version_str;
                if (!data.TryGetValue("config_version", out config_version_str))
                    return;

                string raat_version;
                if (!data.TryGetValue("raat_version", out raat_version))
                    return;

                int tcp_port;
                if (!Utils.TryParseInt(tcp_port_str, out tcp_port))
                    return;

                int protocol_version;
                if (!Utils.TryParseInt(protocol_version_str, out protocol_version))
                    return;

                int config_version;
                if (!Utils.TryParseInt(config_version_str, out config_version))
                    return;

                Guid service_id;
                if (!Guid.TryParse(service_id_str, out service_id))
                    return;

                Guid machine_id;
                if (!Guid.TryParse(machine_id_str, out machine_id))
                    return;


                // Messages for other services sharing the transport are ignored here.
                if (service_id != RAATServer.ServiceId)
                    return;

                string is_dev_str;
                // Only the exact string "1" marks a dev server. A missing key or any other value
                // leaves it false.
                if (data.TryGetValue("is_dev", out is_dev_str) &&
                    is_dev_str == "1")
                {
                    is_dev = true;
                }

                string vendor;
                // Vendor, model and code signing keys are optional and stay null when absent.
                if (!data.TryGetValue("vendor", out vendor))
                    vendor = null;

                string model;
                if (!data.TryGetValue("model", out model))
                    model = null;

                string code_signing_keys;
                if (!data.TryGetValue("code_signing_keys", out code_signing_keys))
                    code_signing_keys = null;

                // Addresses that EnsureIPv4Address rejects drop the message, and it may rewrite
                // addr in place through the ref.
                if (!Utils.EnsureIPv4Address(ref addr))
                    return;

                if (machine_id == MachineId.GetMachineId() || machine_id == MachineId.GetLastMachineId())
                    addr = IPAddress.Parse("127.0.0.1");

                // Posting keeps event delivery on the owner's thread, whichever thread the
                // transport used to deliver the message.
                _cx.Post(() =>
                {
                    if (_isrunning)
                    {
                        OnRaatServerDiscovered(new RaatServerDiscoveryData()
                        {
                            Address = addr,
                            Port = tcp_port,
                            UniqueId = unique_id,
                            ProtocolVersion = protocol_version,
                            ConfigVersion = config_version,
                            IsDev = is_dev,
                            RaatVersion = raat_version,
                            MachineName = machine_name,
                            MachineId = machine_id,
                            OSVersion = os_version,
                            Vendor = vendor,
                            Model = model,
                            IsInternetDiscovery = false,
                            CodeSigningKeys = (code_signing_keys ?? "").Split(_codesigningkeyseparators, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToList(),
                        });
                    }
                });
            }
            catch (Exception x)
            {
                // Parsing errors are logged, not thrown, so one bad message cannot break the
                // transport's receive callback.
                Log.WriteException("[raat] [sood] error processing data", x);
            }
        }

        void OnRaatServerDiscovered(RaatServerDiscoveryData data)
        {
            // With no subscribers, discoveries are simply discarded.
            if (RaatServerDiscovered != null)
            {
                RaatServerDiscovered(this, data);
            }
        }

        public void Dispose()
        {
            // Disposing only stops. An internet query that was already created stays as it is.
            Stop();
        }

        public void Refresh(bool dointernetdiscovery = true)
        {
            Log.WriteTrace("[raatserver] [sood] Refreshing device list");

            // Replies to this query go through ev_data, the same checks as unsolicited messages.
            // The completion callback does nothing.
            Connection.Instance.SendMessage(
                new Dictionary<string, string> { { "service_id", RAATServer.ServiceId.ToString() } },
                (addr, data) =>
                {
                    ev_data(addr, data);
                },
                () => { }
            );

            if (dointernetdiscovery)
            {
                // The internet query is created only once. Later refreshes ask the shared client
                // to refresh instead of starting a second query and a second DeviceFound
                // subscription.
                if (_internetquery == null)
                {
                    _internetquery = Zalsabex.ServiceManager.Client.Query(_internetdiscoveryserviceids, new[] { "addr:__ADDR__" });
                    _internetquery.DeviceFound += ev_internetdevicefound;
                }
                else
                {
                    Zalsabex.ServiceManager.Client.Refresh();
                }
            }
        }

        /// <summary>
        /// Length of the quiet period RefreshAfterInternetDiscovery waits for after the last new
        /// IP.
        /// </summary>
        private static readonly TimeSpan DebounceInterval = TimeSpan.FromSeconds(1);

        private Zalsabex.ServiceInternetDiscoveryQuery _internetquery;

        /// <summary>
        /// Read once for each instance, when the field initializer runs at construction.
        /// </summary>
        private bool TestInternetDiscovery = Zalsabex.CommandLine.Get("testinetdiscovery") != null;
    }

    /// <summary>
    /// One discovered server endpoint, as raised by RaatServerDiscovery. IsInternetDiscovery tells
    /// which path produced it.
    /// </summary>
    public sealed class RaatServerDiscoveryData
    {
        public IPAddress Address { get; set; }
        public int Port { get; set; }
        public string MachineName { get; set; }
        public Guid MachineId { get; set; }
        public bool IsDev { get; set; }
        public string UniqueId { get; set; }
        public int ProtocolVersion { get; set; }
        public int ConfigVersion { get; set; }
        public string RaatVersion { get; set; }
        public string OSVersion { get; set; }
        public string Vendor { get; set; }
        public string Model { get; set; }
		/// <summary>
		/// Defaults to empty. Discovery fills it by splitting on commas, dropping empty pieces and
		/// trimming, so "a, b,,c" becomes a, b, c, while a piece made only of spaces survives as an
		/// empty string.
		/// </summary>
		public IList<string> CodeSigningKeys { get; set; } = new List<string>();
        public bool IsInternetDiscovery { get; set; }

        public bool HasValidPort
        {
            get
            {
                var p = Port;
                // Port comes from unchecked discovery data, so callers can use this to reject 0,
                // negative values or values above 65535.
                return p >= 1 && p <= 65535;
            }
        }


        public string Summary
        {
            get
            {
                return string.Format("RaatServer {0} @ {1}:{2}{3}", MachineName, Address, Port, IsDev ? " (dev)" : "");
            }
        }

        public override string ToString()
        {
            return Summary;
        }
    }
}
