/*
 * Keeps one TCP client connection to a discovered bridge alive and tells listeners when it
 * connects, drops or gives up. Init starts the first attempt, and every state change from the
 * client comes back through ev_statechanged. That handler either publishes the bridge into
 * DeviceMap, retries with a growing delay, or, after a drop, removes the bridge and reconnects
 * with a fresh retry budget. Retry timers and events check _isdisposed and that their client is
 * still the current one, so Dispose and each new _Connect quietly cancel older work. Update swaps
 * in newer discovery data and raises Changed.
 */
using Eldelin;
using System;
using Base;
using Zalsabex;
using System.Net;
using Zalsabex.Client.Models;

namespace Zalsabex.Client.Models
{
    public class ZalsabexBridge : IDisposable
    {
        /// <summary>
        /// With these values a failing bridge gets five attempts, with waits of 500, 750, 1125 and
        /// 1687 ms between them, before ConnectionFailed is raised; see the ConnectionFailed case
        /// in ev_statechanged.
        /// </summary>
        const int FirstConnectDelay = 500;
        const int MaxConnectIter = 6;
        const int ReconnectDelay = 500;

        private ZalsabexBridgeDiscoveryData _data;
        private bool _isdisposed;
        private RnetJsonClient _client;
        private int _connectdelay;
        private int _connectiter;

        public ZalsabexBridge(ZalsabexBridgeDiscoveryData data)
        {
            _data = data;

            Log.WriteInfo("[client/roonbridges] GOT SERVER {0}::{1} @ {2}:{3} {4} {5}", data.MachineId, data.UniqueId, data.Address, data.Port, data.MachineName, data.IsDev ? "(DEV)" : "");
        }

        /// <summary>
        /// Registers this bridge in DeviceMap as a device keyed by UniqueId, with its machine,
        /// address, OS and version details; it is called after each successful connection.
        /// </summary>
        internal void UpdatePushNeighborhood()
        {
            var dm = DeviceMap.Instance;

            var device = new DeviceMap.Device
            {
                Type = "roonbridge",
                Id = UniqueId.ToString(),
            };
            device.Information = new JDictionary(
                "machine_id", MachineId.ToString(),
                "machine_name", MachineName,
                "ips", IPAddress != null ? new JList { IPAddress.ToString() } : new JList(),
                "os_version", OSVersion,
                "version", Updates.CurrentVersion?.DisplayValue
                );
            dm.ChangeNeighborhood(null, null, null, device, null);
        }

        #region Events

        public event Action<ZalsabexBridge> Connected;
        public event Action<ZalsabexBridge> Disconnected;
        public event Action<ZalsabexBridge> ConnectionFailed;

        internal ZalsabexBridgeDiscoveryData DiscoveryData { get { return _data; } }

        public string MachineName { get { return _data.MachineName; } }
        public bool IsDev { get { return _data.IsDev;  } }
        public bool Is64Bit { get { return false; } }
        public string UniqueId { get { return _data.UniqueId; } }
        public string IPAddress { get { return _data.Address.ToString(); } }
        public string OSVersion { get { return _data.OSVersion; } }
        public Guid MachineId { get { return _data.MachineId; } }

        public ZalsabexBridgeUpdates Updates { get { return _updates; } }
        private ZalsabexBridgeUpdates _updates;

        public void Dispose()
        {
            // _isdisposed is set before anything is released, so any pending retry or reconnect
            // timer and any late state event return without acting.
            if (_isdisposed)
                return;
            _isdisposed = true;
            _updates = null;
            if (_client != null)
            {
                _client.Dispose();
                _client = null;
            }
        }

        private void ev_statechanged(RnetJsonClient client, RnetJsonClient.State state)
        {
            if (_isdisposed)
                return;
            // Events from a client that a later _Connect has replaced are ignored, so only the
            // current client drives state changes and retries.
            if (_client != client)
                return;

            switch (state)
            {
                case RnetJsonClient.State.Connected:
                    Log.WriteTrace("[client/roonbridges] [{0}] connected", _data.Summary);
                    OnConnected();
                    // Runs after OnConnected, so Updates already exists when the device's version
                    // is read.
                    UpdatePushNeighborhood();
                    break;

                case RnetJsonClient.State.ConnectionFailed:
                    // _connectiter starts at 1 for the first attempt, so reaching MaxConnectIter
                    // means five attempts have failed; no further retry is scheduled after that,
                    // and only Init starts over.
                    if (++_connectiter == MaxConnectIter)
                    {
                        Log.WriteTrace("[client/roonbridges] [{0}] client connection failed. Giving up", _data.Summary);
                        OnConnectionFailed();
                    }
                    else
                    {
                        Log.WriteTrace("[client/roonbridges] [{0}] client connection failed. Retrying in {1}ms", _data.Summary, _connectdelay);
                        // The wait uses the current delay, which then grows by half before the
                        // next attempt, truncated to whole milliseconds; for example 1125 becomes
                        // 1687 because 1687.5 is cut down.
                        CallingThread.Current.AddOneShotTimer(_connectdelay, () =>
                        {
                            if (_isdisposed)
                                return;
                            if (_client != client)
                                return;
                            _connectdelay = (int)(_connectdelay * 1.5);
                            _Connect();
                        });
                    }
                    break;

                case RnetJsonClient.State.Disconnected:
                    try
                    {
                        Log.WriteTrace("[client/roonbridges] [{0}] lost client connection. Retrying", _data.Summary);
                        var dm = DeviceMap.Instance;
                        // Removes the device that UpdatePushNeighborhood added, using the same id
                        // with its type prefix.
                        dm.ChangeNeighborhood(null, null, null, null, "roonbridge/" + UniqueId);
                        OnDisconnected();
                    }
                    finally
                    {
                        // Scheduled in finally so that a throwing Disconnected handler cannot stop
                        // the reconnect; init: true resets the attempt count and the delay.
                        CallingThread.Current.AddOneShotTimer(ReconnectDelay, () =>
                        {
                            if (_isdisposed)
                                return;
                            if (_client != client)
                                return;
                            _Connect(init: true);
                        });
                    }
                    break;

                default:
                    break;
            }
        }

        internal RnetJsonClient Client
        {
            get
            {
                return _client;
            }
        }

        void OnConnected()
        {
            // Updates is created before Connected is raised so handlers can use it; the disconnect
            // and failure paths clear it only after their handlers run.
            _updates = new ZalsabexBridgeUpdates(this);
            if (Connected != null)
                Connected(this);
        }
        void OnDisconnected()
        {
            if (Disconnected != null)
                Disconnected(this);
            _updates = null;
        }
        void OnConnectionFailed()
        {
            if (ConnectionFailed != null)
                ConnectionFailed(this);
            _updates = null;
        }

        public void Update(ZalsabexBridgeDiscoveryData data)
        {
            // Data from internet discovery never replaces data from a local broadcast reply, while
            // local data replaces either kind; Changed fires on every accepted update, even an
            // identical one.
            if (!_data.IsInternetDiscovery && data.IsInternetDiscovery)
                return;
            _data = data;
            OnChanged();
        }

        #endregion

        public void Init()
        {
            _Connect(init: true);
        }
        private void _Connect(bool init = false)
        {
            if (init)
            {
                _connectiter = 1;
                _connectdelay = FirstConnectDelay;
            }
            // The previous client is disposed before its replacement is made, and its later events
            // are filtered out by the check in ev_statechanged.
            if (_client != null)
                _client.Dispose();

            Log.WriteTrace("[client/roonbridges] [{0}] connecting (attempt {1})", _data.Summary, _connectiter);
            // Uses whatever address and port _data holds at this moment, so an Update between
            // attempts redirects the next retry.
            _client = new RnetJsonClient(new IPEndPoint(_data.Address, _data.Port));
            _client.StateChanged += ev_statechanged;
            _client.Connect(timeout_ms: 10 * 1000);
        }

        #region Changed

        private void OnChanged()
        {
            if (Changed != null)
                Changed(this);
        }

        public event Action<ZalsabexBridge> Changed;

        #endregion
    }
}
