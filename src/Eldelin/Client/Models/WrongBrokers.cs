/*
 * Keeps a list of brokers on the local network that advertise the discovery service id opposite to
 * the one the local broker's IsZalsabexEssentials setting would select, so callers can tell
 * whether any are present. Replies to Refresh queries and unsolicited SOOD messages both pass
 * through ev_data, which filters on unique id, service id and the dev flag before posting
 * OnBrokerSeen to the thread captured at construction. Entries are timestamped on each sighting
 * and pruned by ExpireOld once unseen for over a minute. The constructor only subscribes; Init
 * sends the first query.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Base;
using Eldelin.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Client;

namespace Eldelin.Client.Models
{
    public class WrongBrokers
    {
        /// <summary>
        /// OnBrokerSeen is posted to this thread, so list updates from discovery messages run there
        /// rather than on the delivering thread.
        /// </summary>
        readonly CallingThread       _cx;
        readonly List<WrongBroker>   _wrongbrokers = new List<WrongBroker>();

        public class WrongBroker
        {
            public string   UniqueId { get; set; }
            public DateTime LastSeen { get; set; }
            /// <summary>
            /// True when strictly more than one minute has passed since the last sighting, measured
            /// in UTC. An entry seen at time t is removed by the first ExpireOld that runs after t
            /// + 60 s.
            /// </summary>
            public bool     IsExpired => (DateTime.UtcNow - LastSeen > TimeSpan.FromMinutes(1));
        }

        public WrongBrokers(RootBase root)
        {
            // The constructor must run on the thread meant to own the list, because Post targets
            // the thread that is current here.
            _cx = CallingThread.Current;
            SOOD.Connection.Instance.MessageReceived += ev_message;
        }

        public void Init()
        {
            Refresh();
        }

        /// <summary>
        /// Returns the Essentials discovery id when the local broker is not Essentials and the
        /// other id when it is, so only brokers with the opposite id match. With no local broker it
        /// returns Guid.Empty, and Refresh then sends that value as the service_id.
        /// </summary>
        Guid WrongBrokerServiceId
        {
            get
            {
                if (RootBase.Instance.LocalBroker == null)
                    return Guid.Empty;
                
                return RootBase.Instance.LocalBroker.Config.IsZalsabexEssentials ?
                           BrokerConfig.ZalsabexDiscoveryServiceId :
                           BrokerConfig.ZalsabexEssentialsDiscoveryServiceId;
            }
        }

        void ev_reachability_changed(NetworkReachability r)
        {
            // Failures are logged and swallowed, so a throwing Refresh does not propagate into the
            // caller of this handler.
            try
            {
                Log.WriteTrace("[client/wrongbrokers] network reachability changed, sending discovery query");

                Refresh();
            }
            catch (Exception e)
            {
                Log.WriteException("wrongbrokers::ev_reachability_changed", e);
            }
        }

        void ev_didwake()
        {
            try
            {
                Log.WriteTrace("[client/wrongbrokers] woke from sleep, sending discovery query");

                Refresh();
            }
            catch (Exception e)
            {
                Log.WriteException("wrongbrokers::ev_didwake", e);
            }
        }

        /// <summary>
        /// The response callback is ignored, so unsolicited messages are handled exactly like query
        /// replies.
        /// </summary>
        void ev_message(IPAddress addr, Dictionary<string, string> data, Action<Dictionary<string, string>> cb_response)
        {
            ev_data(addr, data);
        }

        void ev_data(IPAddress addr, Dictionary<string, string> data)
        {
            try
            {
                string unique_id;

                // A message without a non-blank unique_id, a parsable service_id, or a matching
                // service id is dropped silently.
                if (!data.TryGetValue("unique_id", out unique_id) || String.IsNullOrWhiteSpace(unique_id)) {
                    return;
                }

                string  data_service_id;

                if (!data.TryGetValue("service_id", out data_service_id)) {
                    return;
                }

                Guid    service_id;

                if (!Guid.TryParse(data_service_id, out service_id)) {
                    return;
                }

                if(service_id != WrongBrokerServiceId)
                    return;
                
                bool is_dev = false;
                string data_is_dev;

                // Only the exact string "1" marks a dev broker; a missing key or any other value
                // counts as non-dev, and the flag must match this process's environment.
                if (data.TryGetValue("is_dev", out data_is_dev) && data_is_dev == "1")
                    is_dev = true;

                if (is_dev != AppEnvironment.IsDevEnvironment)
                    return;
                
                _cx.Post(() => OnBrokerSeen(unique_id));
            }
            catch (Exception e)
            {
                Log.WriteException("[raat] [sood] error processing data", e);
            }
        }

        /// <summary>
        /// Updates LastSeen on every entry with this id, since the loop does not stop at the first
        /// match, and appends a new entry only when none matched. Changed fires even when only a
        /// timestamp moved.
        /// </summary>
        void OnBrokerSeen(string unique_id)
        {
            bool        found = false;
            DateTime    now   = DateTime.UtcNow;

            foreach (var wrongbroker in _wrongbrokers)
            {
                if (wrongbroker.UniqueId == unique_id) {
                    wrongbroker.LastSeen = now;
                    found = true;
                }
            }

            if (!found) {
                Debug.WriteTrace("[wrongbrokers] found wrong broker {0}", unique_id);
                _wrongbrokers.Add(new WrongBroker { UniqueId = unique_id, LastSeen = now });
            }

            OnChanged();
        }

        public bool Found
        {
            get
            {
                return _wrongbrokers.Count > 0;
            }
        }

        void OnChanged()
        {
            if (Changed != null) {
                Changed(this);
            }
        }

        public event Action<WrongBrokers> Changed;

        public int Count
        {
            get {
                return _wrongbrokers.Count;
            }
        }

        /// <summary>
        /// Prunes expired entries first, so brokers unseen for over a minute drop out of Count,
        /// then queries SOOD for the selected service id. Replies go through ev_data, and ExpireOld
        /// is passed as SendMessage's final callback.
        /// </summary>
        public void Refresh()
        {
            PT.Start("WrongBrokers.Refresh start");

            ExpireOld();

            var query = new Dictionary<string, string>();
            query["service_id"] = WrongBrokerServiceId.ToString();

            PT.End();

            PT.Start("Send sood query");
            SOOD.Connection.Instance.SendMessage(query, (a,b) => ev_data(a,b), () => ExpireOld());
            PT.End();
        }

        void ExpireOld()
        {
            // Changed is raised after pruning even when nothing was removed.
            _wrongbrokers.RemoveAll(x => x.IsExpired);

            OnChanged();
        }
    }
}
