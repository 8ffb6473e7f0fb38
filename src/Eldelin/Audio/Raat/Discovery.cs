/*
 * Finds RAAT endpoints over SOOD and reports each valid advertisement as a DiscoveryData on the
 * thread that created the Discovery. Start subscribes to SOOD.Connection.Instance.MessageReceived
 * and calls Refresh, which broadcasts a query for the RAAT service id. Both unsolicited messages
 * and query replies go through ev_data. ev_data checks the key/value fields, filters and rewrites
 * the sender address, then posts the result to the captured CallingThread. The posted callback
 * checks _isrunning again, so once Stop has run, no EndpointDiscovered event is raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Base;
using Eldelin.SOOD;

namespace Eldelin.Audio.Raat
{
    /// <summary>
    /// One endpoint's advertised fields. The two lists start empty rather than null.
    /// </summary>
    public sealed class DiscoveryData
    {
        public IList<string> CodeSigningKeys { get; set; } = new List<string>();
        public IList<string> Capabilities { get; set; } = new List<string>();
        public IPAddress Address { get; set; }
        public int Port { get; set; }
        public bool IsDev { get; set; }
        public string UniqueId { get; set; }
        public int ProtocolVersion { get; set; }
        public string Version { get; set; }
        public string RaatVersion { get; set; }
        public string Model { get; set; }
        public string Vendor { get; set; }
        public string Serial { get; set; }
        public string VendorModel { get; set; }
        public string OutputName { get; set; }
        public string ConfigUrl { get; set; }
        public string AutoName { get; set; }
        public string AppPlatform { get; set; }

        public string Summary
        {
            get
            {
                return string.Format("{0} {1}{2} @ {3}:{4}",
                    Vendor, Model, OutputName == null ? "" : " (" + OutputName + ")", Address, Port);
            }
        }
    }

    public class Discovery : IDisposable
    {
        /// <summary>
        /// Captured in the constructor; every EndpointDiscovered event is raised through Post on
        /// it.
        /// </summary>
        CallingThread _cx;
        /// <summary>
        /// Makes Start and Stop idempotent and lets queued callbacks drop their results after Stop.
        /// </summary>
        bool _isrunning;

        /// <summary>
        /// Set once in the static constructor; null means addresses are not filtered.
        /// </summary>
        static IPAddress _raatonlyip;   // temporary

        /// <summary>
        /// Sent as the query in Refresh, and every accepted message must carry this same id in
        /// service_id.
        /// </summary>
        static readonly Guid RaatServiceId = Guid.Parse("5e2042ad-9bc5-4508-be92-ff68f19bdc93");

        public Discovery()
        {
            _cx = CallingThread.Current;
        }

        /// <summary>
        /// The flag is set before Refresh so replies posted back from that query are not discarded.
        /// </summary>
        public void Start()
        {
            if (_isrunning)
                return;
            _isrunning = true;
            SOOD.Connection.Instance.MessageReceived += ev_message;
            Refresh();
        }

        public void Stop()
        {
            if (!_isrunning)
                return;
            _isrunning = false;
            SOOD.Connection.Instance.MessageReceived -= ev_message;
        }

        /// <summary>
        /// cb_response is ignored, so no reply is sent to the sender.
        /// </summary>
        void ev_message(IPAddress addr, Dictionary<string, string> data, Action<Dictionary<string, string>> cb_response)
        {
            ev_data(addr, data);
        }

        static Discovery()
        {
            // temporary, helps devs test a local raat instance using a particular ip
            var opt_raatonlyip = EldelinCommandLine.Get("raatonlyip");
            // A malformed value makes IPAddress.Parse throw here, which surfaces as a
            // TypeInitializationException the first time Discovery is used.
            if (opt_raatonlyip != null)
                _raatonlyip = IPAddress.Parse(opt_raatonlyip);
        }

        void ev_data(IPAddress addr, Dictionary<string, string> data)
        {
            try
            {
                string unique_id;
                // Any missing required key (unique_id, model, vendor, service_id, tcp_port,
                // protocol_version, version, raat_version) drops the message silently.
                if (!data.TryGetValue("unique_id", out unique_id) || string.IsNullOrWhiteSpace(unique_id))     // all endpoints must have unique IDs
                    return;
                string model;
                if (!data.TryGetValue("model", out model))
                    return;
                string vendor;
                if (!data.TryGetValue("vendor", out vendor))
                    return;

                string service_id;
                string port;
                string protocol_version;
                string version;
                string raat_version;
                string is_dev;
                string serial;
                string config_url;
                string vendor_model;
                string auto_name;
                string output_name = null;
                string code_signing_keys;
                string app_platform;
                string capabilities;

                if (!data.TryGetValue("service_id", out service_id))
                    return;
                if (!data.TryGetValue("tcp_port", out port))
                    return;
                if (!data.TryGetValue("protocol_version", out protocol_version))
                    return;
                if (!data.TryGetValue("version", out version))
                    return;
                if (!data.TryGetValue("raat_version", out raat_version))
                    return;

                // A non-numeric tcp_port or protocol_version also drops the message.
                var tcp_port = 0;
                if (!Utils.TryParseInt(port, out tcp_port))
                    return;
                var pver = 0;
                if (!Utils.TryParseInt(protocol_version, out pver))
                    return;

                // not a raat device?
                Guid ifid;
                // Comparing parsed Guids means case or brace differences in service_id still
                // match.
                if (!Guid.TryParse(service_id, out ifid))
                    return;
                if (ifid != RaatServiceId)
                    return;

                // Optional keys that are absent leave their variables null.
                data.TryGetValue("serial", out serial);
                data.TryGetValue("config_url", out config_url);
                data.TryGetValue("vendor_model", out vendor_model);
                data.TryGetValue("auto_name", out auto_name);
                data.TryGetValue("output_name", out output_name);
                data.TryGetValue("code_signing_keys", out code_signing_keys);
                data.TryGetValue("app_platform", out app_platform);
                data.TryGetValue("capabilities", out capabilities);

                // If EnsureIPv4Address returns false, the message is dropped. Otherwise addr may
                // be replaced through the ref before the filters below.
                if (!Base.Utils.EnsureIPv4Address(ref addr))
                    return;

                // if _raatonlyip is set, only accept the specific IP we're looking for
                if (_raatonlyip != null && !_raatonlyip.Equals(addr))
                    return;

                // if addr matches one of our addresses, use 127.0.0.1.  zalsabex's mono implementation
                // has a bug with SendTo to itself, stuck at m(^_^;)m
                if (new List<IPAddress>(IPAddresses.GetAll()).Any(x => addr.Equals(x)))
                    addr = IPAddress.Parse("127.0.0.1");
                // replace __SELF__ with actual address, helpful when on 127.0.0.1 and need zalsabex servers to be able to access things
                if (config_url != null && !IPAddress.IsLoopback(addr))
                    config_url = config_url.Replace("__SELF__", addr.ToString());

                var is_dev_bool = false;
                // Only the exact string "1" counts; "true" or "01" leave IsDev false.
                if (data.TryGetValue("is_dev", out is_dev) && is_dev == "1")
                    is_dev_bool = true;

                // The object is built on the captured thread. _isrunning is tested there because
                // Stop may have run after this message arrived.
                _cx.Post(() =>
                {
                    if (_isrunning)
                    {
                        // VendorModel falls back to vendor and model, e.g. "Acme X1". Key lists
                        // split on commas and trim: "k1, k2,,k3" gives ["k1","k2","k3"].
                        OnEndpointDiscovered(new DiscoveryData
                        {
                            Address = addr,
                            Port = tcp_port,
                            UniqueId = unique_id,
                            ProtocolVersion = pver,
                            IsDev = is_dev_bool,
                            Vendor = vendor,
                            Model = model,
                            Serial = serial,
                            ConfigUrl = config_url,
                            VendorModel = vendor_model ?? (vendor + " " + model),
                            AutoName = auto_name,
                            Version = version,
                            OutputName = output_name,
                            RaatVersion = raat_version,
                            CodeSigningKeys = (code_signing_keys ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToList(),
                            AppPlatform = app_platform,
                            Capabilities = (capabilities ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToList(),
                        });
                    }
                });
            }
            catch (Exception ex)
            {
                // Any exception during parsing is logged and swallowed, so one bad message does
                // not affect later ones.
                Log.WriteException("[raat] [sood] error processing data", ex);
            }
        }

        public event Action<Discovery, DiscoveryData> EndpointDiscovered;

        /// <summary>
        /// Invoked only from the posted callback, so handlers run on the creator's thread.
        /// </summary>
        void OnEndpointDiscovered(DiscoveryData data)
        {
            if (this.EndpointDiscovered != null)
                this.EndpointDiscovered(this, data);
        }

        /// <summary>
        /// Disposing only unsubscribes. A Discovery can be started again afterwards.
        /// </summary>
        public void Dispose()
        {
            this.Stop();
        }

        /// <summary>
        /// Replies reach ev_data through this callback even before Start, but they are discarded
        /// while _isrunning is false. The completion callback does nothing.
        /// </summary>
        public void Refresh()
        {
            Debug.WriteTrace("[raat] [sood] Refreshing device list");

            var req = new Dictionary<string, string>();
            req["service_id"] = RaatServiceId.ToString();
            SOOD.Connection.Instance.SendMessage(req, (addr, data) => ev_data(addr, data), () => { });
        }
    }
}
