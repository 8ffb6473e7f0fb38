/*
 * Finds endpoints for one fixed service id over a shared messaging connection. Start subscribes to
 * incoming messages and sends a query. Unsolicited announcements and replies to the query both go
 * through one parser. The parser drops any record that lacks a required key, has an unparseable
 * number or carries a different service id. It also normalizes the sender address and fills in
 * optional fields. Accepted records are posted through the context captured in the constructor and
 * raised as an event only if the instance is still running; Stop unsubscribes, and Dispose calls
 * Stop.
 */
using Base;
using Zalsabex.JSONExtensions;
using Eldelin;
using Eldelin.SOOD;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Utils = Base.Utils;

namespace Zalsabex.Audio.Raat
{
    public class Discovery : IDisposable
    {
        /// <summary>
        /// Separator for the comma-separated key and capability lists, shared so that parsing does
        /// not allocate a new array for each record.
        /// </summary>
        static readonly char[] _comma = new char[] { ',' };

        /// <summary>
        /// Context captured at construction; results are posted to it, so the event is raised there
        /// rather than on the thread that delivered the message.
        /// </summary>
        CallingThread _cx;

        public Discovery()
        {
            _cx = CallingThread.Current;
        }

        /// <summary>
        /// Keeps Start and Stop from attaching or removing the handler twice, and is checked again
        /// inside posted callbacks so that records arriving after Stop are dropped.
        /// </summary>
        bool _isrunning;

        public void Start()
        {
            if (_isrunning) return;

            _isrunning = true;

            Connection.Instance.MessageReceived += ev_message;
            // Queries at once so that devices already present answer without waiting for their own
            // announcements.
            Refresh();
        }

        public void Stop()
        {
            if (!_isrunning) return;

            _isrunning = false;

            Connection.Instance.MessageReceived -= ev_message;
        }

        /// <summary>
        /// Sends unsolicited messages into the same parser used for query replies.
        /// </summary>
        private void ev_message(IPAddress addr, Dictionary<string, string> data, Action<Dictionary<string, string>> cb_response)
        {
            ev_data(addr, data);
        }

        /// <summary>
        /// Optional filter set by the "raatonlyip" command-line option; while it is null, no
        /// address filtering happens.
        /// </summary>
        static IPAddress _raatonlyip;

        static Discovery()
        {
            var s = CommandLine.Get("raatonlyip");

            if (s != null)
            {
                // IPAddress.Parse throws on malformed input, and inside a static constructor that
                // surfaces as a TypeInitializationException the first time the class is used.
                _raatonlyip = IPAddress.Parse(s);
            }
        }

        /// <summary>
        /// Records are accepted only if their service_id parses to this Guid, and Refresh queries
        /// with the same value.
        /// </summary>
        static readonly Guid RaatServiceId = new Guid("5e2042ad-9bc5-4508-be92-ff68f19bdc93");

        private void ev_data(IPAddress addr, Dictionary<string, string> data)
        {
            try
            {
                int tcp_port;
                string unique_id;
                int protocol_version;
                bool is_dev = false;
                string vendor;
                string model;
                string serial = null;
                string config_url = null;
                string vendor_model = null;
                string auto_name = null;
                string version;
				string output_name = null;
				string raat_version;
				string code_signing_keys = null;
				string app_platform = null;
				string capabilities = null;

                // Required fields; unique_id must also be non-blank, and a record missing any of
                // these is dropped silently.
                if (
                    !data.TryGetValue("unique_id", out unique_id) || string.IsNullOrWhiteSpace(unique_id) ||
                    !data.TryGetValue("model", out model) ||
                    !data.TryGetValue("vendor", out vendor))
                {
                    return;
                }

                string tcp_port_s, sid_s;

                if (!data.TryGetValue("service_id", out sid_s))
                {
                    return;
                }

                if (!data.TryGetValue("tcp_port", out tcp_port_s))
                {
                    return;
                }

                string protocol_s;

                if (!data.TryGetValue("protocol_version", out protocol_s))
                {
                    return;
                }

                if (!data.TryGetValue("version", out version))
                {
                    return;
                }

                if (!data.TryGetValue("raat_version", out raat_version))
                {
                    return;
                }

                // tcp_port and protocol_version must parse as integers, or the whole record is
                // dropped.
                if (!Utils.TryParseInt(tcp_port_s, out tcp_port))
                {
                    return;
                }

                if (!Utils.TryParseInt(protocol_s, out protocol_version))
                {
                    return;
                }

                Guid sid;
                // The comparison is by Guid value rather than by string, so differences in case or
                // format in the announced id do not matter.
                if (!Guid.TryParse(sid_s, out sid) || (sid != RaatServiceId))
                {
                    return;
                }

                // Optional fields stay null when they are absent.
                data.TryGetValue("serial", out serial);
                data.TryGetValue("config_url", out config_url);
                data.TryGetValue("vendor_model", out vendor_model);
                data.TryGetValue("auto_name", out auto_name);
                data.TryGetValue("output_name", out output_name);
                data.TryGetValue("code_signing_keys", out code_signing_keys);
                data.TryGetValue("app_platform", out app_platform);
                data.TryGetValue("capabilities", out capabilities);

                // Passed by ref so that the address may be replaced; records whose address this
                // call rejects are dropped.
                if (!Utils.EnsureIPv4Address(ref addr))
                {
                    return;
                }

                // Runs after IPv4 normalization, so the configured address is compared against the
                // normalized form.
                if ((_raatonlyip != null) && (!_raatonlyip.Equals(addr)))
                {
                    return;
                }
                
                // When the sender is one of this machine's own addresses, it is replaced with
                // loopback.
                if (new List<IPAddress>(IPAddresses.GetAll()).Any(x => addr.Equals(x)))
                {
                    addr = IPAddress.Parse("127.0.0.1");
                }

                if (config_url != null && !IPAddress.IsLoopback(addr))
                {
                    config_url = config_url.Replace("__SELF__", addr.ToString());
                }

                string is_dev_s;
                // Only the exact string "1" marks a development device; any other value leaves the
                // flag false.
                if (data.TryGetValue("is_dev", out is_dev_s) && is_dev_s == "1")
                {
                    is_dev = true;
                }

                // _isrunning is checked again on the context because Stop may run between parsing
                // and delivery.
                _cx.Post(() =>
                {
                    if (_isrunning)
                    {
                        // VendorModel falls back to vendor and model joined by a space. Empty
                        // entries are removed before trimming, so "a, b,,c" gives a, b and c,
                        // while an absent string gives an empty list.
                        OnEndpointDiscovered(new DiscoveryData
                        {
                            Address = addr,
                            Port = tcp_port,
                            UniqueId = unique_id,
                            ProtocolVersion = protocol_version,
                            IsDev = is_dev,
                            Vendor = vendor,
                            Model = model,
                            Serial = serial,
                            ConfigUrl = config_url,
                            VendorModel = vendor_model ?? (vendor + " " + model),
                            AutoName = auto_name,
                            Version = version,
                            OutputName = output_name,
                            RaatVersion = raat_version,
                            CodeSigningKeys = (code_signing_keys ?? "").Split(_comma, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToList(),
                            AppPlatform = app_platform,
                            Capabilities = (capabilities ?? "").Split(_comma, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToList(),
                        });
                    }
                });

            }
            catch (Exception e)
            {
                // Any exception is logged and the record is dropped, so one malformed message
                // cannot break the receive handler.
                Log.WriteException("[raat] [sood] error processing data", e);
            }
        }

        /// <summary>
        /// Raised once for each accepted record, so the same device can be reported several times.
        /// </summary>
        public event Action<Discovery, DiscoveryData> EndpointDiscovered;

        void OnEndpointDiscovered(DiscoveryData data)
        {
            if (EndpointDiscovered != null)
            {
                EndpointDiscovered(this, data);
            }
        }

        public void Dispose()
        {
            // Disposal only unsubscribes from the connection.
            Stop();
        }

        public void Refresh()
        {
            Eldelin.Debug.WriteTrace("[raat] [sood] Refreshing device list");

            var q = new Dictionary<string, string> { { "service_id", RaatServiceId.ToString() } };

            // Replies are validated exactly like announcements, and the completion callback does
            // nothing. Refresh does not check _isrunning, but its results are posted and dropped
            // unless the instance is running at that moment.
            Connection.Instance.SendMessage(q,
                            (a, b) =>
                            {
                                ev_data(a, b);
                            },
                            () =>
                            {
                            });
        }
    }
}
