/*
 * Keeps a remoting connection to a single broker found by discovery, and exposes its discovery
 * details, connection state, broker object and URLs. The constructor and Update store the
 * discovery fields and call _Connect. _Connect disposes any old client and starts an attempt
 * chain: _ConnectOnce opens TCP, _Authenticate sends a ConnectRequest, and ev_connectresponse
 * fetches the broker object. ConnectionStatus moves through these stages, and each change fires
 * events and updates DeviceMap. Failed attempts are retried with doubling waits, up to six
 * attempts; dropped connections reconnect after a pause, and repeated short-lived connections
 * suspend connecting for two minutes. Async results come back through Post and are dropped when
 * the object is disposed or the captured TcpClient or RemotingClient is no longer current.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Eldelin.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;
using Eldelin.Msg.DistributedBroker;
using Messaging;

namespace Eldelin.Broker.Distributed
{
    public class RemoteBroker : SharedObject<RemoteBroker,MiscThread>,Zalsabex.Broker.Api.RemoteBroker, IDisposable
    {
        /// <summary>
        /// Wait in ms before the first retry, doubled after each later failed attempt; also the
        /// pause before reconnecting after a dropped connection.
        /// </summary>
        private const int FirstConnectDelay = 500;
        /// <summary>
        /// Attempts per connect sequence: starting from 1, _RetryConnectionIfNeeded gives up once
        /// _connectiter equals this, after waits of 500, 1000, 2000, 4000 and 8000 ms.
        /// </summary>
        private const int MaxConnectIter = 6;
        /// <summary>
        /// A connection that drops within this many ms of its TCP connect counts as short in
        /// _OnFailedConnection.
        /// </summary>
        private const int ShortConnectionThreshold = 8000;
        /// <summary>
        /// Once _shortconnectioncount reaches this, _Connect stops opening sockets and schedules
        /// one retry after ShortConnectionBanDelay.
        /// </summary>
        private const int MaxConsecutiveShortConnections = 5;
        /// <summary>
        /// 120000 ms; when it elapses the short-connection count is reset to 0 and _Connect runs
        /// again.
        /// </summary>
        private const int ShortConnectionBanDelay = 2 * 60 * 1000;

        private readonly State _state;
        private bool _isdisposed;
        /// <summary>
        /// _connectiter and _connectdelay are reset only when _shortconnectioncount is 0, so a
        /// reconnect after a short connection continues the earlier backoff instead of restarting
        /// it.
        /// </summary>
        private int _connectiter;
        private int _connectdelay;
        /// <summary>
        /// Set when TCP connect succeeds, before authentication, and used by _OnFailedConnection to
        /// measure how long the connection lasted.
        /// </summary>
        private DateTime _connecttime;
        private int _shortconnectioncount;
        /// <summary>
        /// Stops repeated _Connect calls during a ban from scheduling more than one ban timer.
        /// </summary>
        private bool _banpending;

        /// <summary>
        /// These are static, so every instance passes the same three event objects to AddHandler,
        /// RemoveHandler and FireEvent.
        /// </summary>
        private static Event<Action<Zalsabex.Broker.Api.RemoteBroker>> StaleDiscoveryDataEvent = new Event<Action<Zalsabex.Broker.Api.RemoteBroker>>();
        private static Event<Action<Zalsabex.Broker.Api.RemoteBroker>> ChangedEvent = new Event<Action<Zalsabex.Broker.Api.RemoteBroker>>();
        private static Event<Action<Zalsabex.Broker.Api.RemoteBroker,ConnectionStatus,ConnectionStatus>> ConnectionStatusChangedEvent = new Event<Action<Zalsabex.Broker.Api.RemoteBroker,ConnectionStatus,ConnectionStatus>>();
 

        public event Action<Zalsabex.Broker.Api.RemoteBroker> StaleDiscoveryData
        {
            add { AddHandler(StaleDiscoveryDataEvent, value); }
            remove { RemoveHandler(StaleDiscoveryDataEvent, value); }
        }

        public event Action<Zalsabex.Broker.Api.RemoteBroker> Changed
        { 
            add { AddHandler(ChangedEvent, value); } 
            remove { RemoveHandler(ChangedEvent, value); }
        }

        public event Action<Zalsabex.Broker.Api.RemoteBroker, ConnectionStatus, ConnectionStatus>
            ConnectionStatusChanged
        { 
            add { AddHandler(ConnectionStatusChangedEvent, value); } 
            remove { RemoveHandler(ConnectionStatusChangedEvent, value); }
        }

        public Guid BrokerId { get; set; }

        Guid Zalsabex.Broker.Api.RemoteBroker.BrokerId
        {
            get { return BrokerId; }
        }

        public string Name { get; set; }

        string Zalsabex.Broker.Api.RemoteBroker.Name
        {
            get { return Name; }
        }

        public string ProtocolVersion { get; set; }

        public string ProtocolHash { get; set; }

        public DeviceType DeviceType { get; set; }

        DeviceType Zalsabex.Broker.Api.RemoteBroker.DeviceType
        {
            get { return Read(self => self.DeviceType); }
        }

        public DeviceClass DeviceClass { get; set; }

        DeviceClass Zalsabex.Broker.Api.RemoteBroker.DeviceClass
        {
            get { return Read(self => self.DeviceClass); }
        }

        public IPAddress Address { get; set; }

        public int TcpPort { get; set; }

        public int HttpPort { get; set; }

        /// <summary>
        /// _client, _broker and _remoteupdates are cleared together in _Connect but set at
        /// different stages, which is why IsConnected checks both _client and _broker.
        /// </summary>
        private RemotingClient _client;

        private Zalsabex.Broker.Api.Broker _broker;

        private RemoteUpdates _remoteupdates;

        /// <summary>
        /// Socket of the current attempt; callbacks compare the TcpClient they captured with this
        /// field to ignore attempts that have been superseded.
        /// </summary>
        private TcpClient _tcpclient;

        private RemotingClientContext _remotingclientcx;

        private IClientSessionStore _sessionstore;

        public bool IsDev { get; set; }

        public ConnectionStatus ConnectionStatus { get; private set; }

        ConnectionStatus Zalsabex.Broker.Api.RemoteBroker.ConnectionStatus
        {
            get { return Read(self => self.ConnectionStatus); }
        }

        public DateTime LastSeen { get; set; }

        /// <summary>
        /// Becomes true only after GetService has returned the broker object, not just after TCP
        /// connect or authentication.
        /// </summary>
        public bool IsConnected { get { return Read(self => self._client != null && self._broker != null); } }

        public Messaging.IMessageClient Message { get { return Read(self => self._client); } }

        public Zalsabex.Broker.Api.Broker Broker { get { return Read(self => self._broker); } }

        public Zalsabex.Broker.Api.Updates Updates { get { return Read(self => self._remoteupdates); } }

        public string BaseUrl
        {
            get
            {
                return "http://" + AddressString + ":" + HttpPort;
            }
        }

        public string DisplayVersion { get; set; }

        public string OSVersion { get; set; }

        public bool IsZalsabexEssentials { get; set; }

        /// <summary>
        /// Stores the discovery data, stamps LastSeen and starts the first connect sequence at
        /// once.
        /// </summary>
        internal RemoteBroker(
            State state,
            RemotingClientContext remotingclientcx,
            IClientSessionStore sessionstore,
            string name, 
            IPAddress addr, 
            Guid unique_id,
            string protocol_version,
            string protocol_hash,
            int tcp_port, 
            int http_port,
            DeviceType device_type, 
            DeviceClass device_class,
            bool is_dev, 
            string display_version, 
            string os_version, 
            bool is_essentials)
        {
            Name = name;
            _state = state;
            _remotingclientcx = remotingclientcx;
            _sessionstore = sessionstore;
            Address = addr;
            BrokerId = unique_id;
            ProtocolVersion = protocol_version;
            ProtocolHash = protocol_hash;
            TcpPort = tcp_port;
            HttpPort = http_port;
            DeviceType = device_type;
            DeviceClass = device_class;
            IsDev = is_dev;
            LastSeen = RealTime.UtcNow;
            DisplayVersion = display_version;
            OSVersion = os_version;
            IsZalsabexEssentials = is_essentials;

            _Connect();
        }

        internal void Update(string name, 
                             IPAddress addr, 
                             Guid unique_id,
                             string protocol_version,
                             string protocol_hash,
                             int tcp_port, 
                             int http_port, 
                             DeviceType device_type, 
                             DeviceClass device_class,
                             bool is_dev, 
                             string display_version, 
                             string os_version,
                             bool is_essentials)
        {
            LastSeen = RealTime.UtcNow;

            // An address belonging to this machine is replaced by loopback before it is compared
            // and stored.
            if (IPAddresses.GetAll().Contains(addr))
            {
                addr = IPAddress.Loopback;
            }

            // Decides whether _Connect runs at the end of the update.
            var was_connected = false;

            if (Equals(addr, Address)
                && name == Name
                && unique_id == BrokerId
                && protocol_version == ProtocolVersion
                && protocol_hash == ProtocolHash
                && tcp_port == TcpPort
                && http_port == HttpPort
                && device_type == DeviceType
                && device_class == DeviceClass
                && is_dev == IsDev
                && display_version == DisplayVersion
                && os_version == OSVersion
                && is_essentials == IsZalsabexEssentials)
            {
                // With unchanged data, a reconnect happens only when the status is exactly
                // Disconnected; Connecting, Authenticating, Connected and VersionMismatchFailure
                // leave the connection as it is.
                was_connected = ConnectionStatus == ConnectionStatus.Disconnected;
            }
            else
            {
                // check if there is a change in address before overwriting address and calling WriteBarrier
                was_connected = !Equals(addr, Address) || tcp_port != TcpPort || http_port != HttpPort;

                WriteBarrier();
                Name = name;
                Address = addr;
                BrokerId = unique_id;
                ProtocolVersion = protocol_version;
                ProtocolHash = protocol_hash;
                TcpPort = tcp_port;
                HttpPort = http_port;
                DeviceType = device_type;
                DeviceClass = device_class;
                IsDev = is_dev;
                DisplayVersion = display_version;
                OSVersion = os_version;
                IsZalsabexEssentials = is_essentials;
                // Changed fires for any field change, but the connection restarts only when the
                // address, TCP port or HTTP port changed; a new name alone fires Changed without
                // reconnecting.
                FireEvent(ChangedEvent, h => h(this));
            }

            if (was_connected) 
            {
                _Connect();
            }
        }

        /// <summary>
        /// Disposes the current client and swallows any exception; it leaves _client set, which
        /// _Connect clears afterwards.
        /// </summary>
        private void _Disconnect()
        {
            if (_client != null) 
            { 
                try 
                { 
                    _client.Dispose(); 
                } 
                catch 
                { 
                }
            }
        }

        private void _Connect()
        {
            // After Dispose no new sequence starts; the pending timers check the same flag.
            if (_isdisposed)
                return;

            WriteBarrier();
            _Disconnect();

            // A fresh sequence restarts at attempt 1 with a 500 ms delay; while short connections
            // are being counted the previous counters carry on.
            if (_shortconnectioncount == 0)
            {
                _connectiter = 1;
                _connectdelay = FirstConnectDelay;
            }

            if (_shortconnectioncount < MaxConsecutiveShortConnections)
            {
                // Each sequence gets a new TcpClient; storing it in _tcpclient makes callbacks
                // from older attempts stale.
                _tcpclient = new TcpClient(Address.AddressFamily);
                _client = null;
                _remoteupdates = null;
                _broker = null;
                _ConnectOnce(_tcpclient);
            }
            else
            {
                _client = null;
                _remoteupdates = null;
                _broker = null;
                _ChangeStatus(ConnectionStatus.Disconnected);
                // Already waiting out a ban, so a RetryConnection, Update or DisconnectedResponse
                // that lands here neither adds a timer nor lifts the ban.
                if (_banpending)
                    return;
                _banpending = true;
                Debug.WriteWarning("[brokerclient] ignoring " + Name + " (" + BrokerId + ") @ " + Address + ":" + TcpPort + " after " + _shortconnectioncount + " consecutive short connections");
                // We've blown out our _connectiter loop, so try again in a little bit and set
                // _shortconnectioncount back to 0 if things work out
                CallingThread.Current.AddOneShotTimer(ShortConnectionBanDelay, () =>
                    {
                        _banpending = false;
                        if (_isdisposed)
                            return;
                        _shortconnectioncount = 0;
                        _Connect();
                    });
            }
        }

        /// <summary>
        /// Makes one TCP attempt. A 5000 ms timeout and the BeginConnect completion race each
        /// other, and whichever runs first either hands off to _Authenticate or to
        /// _RetryConnectionIfNeeded.
        /// </summary>
        private void _ConnectOnce(TcpClient tcpclient)
        {
            _ChangeStatus(ConnectionStatus.Connecting);

            Debug.WriteInfo("[brokerclient] connecting to " + Name + " (" + BrokerId + ") @ " + Address + ":" + TcpPort + " (attempt " + _connectiter + "/" + MaxConnectIter + ")");

            // Shared by the timeout and both completion paths so that only the first to run acts
            // on this attempt.
            bool connect_finished = false;

            // set up a timer to abort connect after a timeout
            CallingThread.Current.AddOneShotTimer(5000, () =>
                {
                    // Runs 5000 ms after the attempt starts; an unfinished connect is treated as
                    // failed and sent to the retry path.
                    if (connect_finished)
                        return;
                    if (_isdisposed || _tcpclient != tcpclient)
                        return;

                    connect_finished = true; // cancel any callback to ev_connectcomplete

                    Debug.WriteTrace("[brokerclient] connect timeout");
                    _RetryConnectionIfNeeded(tcpclient);
                });

            // The completion callback may run on another thread, so all work that touches this
            // object's state is handed to Post.
            tcpclient.BeginConnect(Address, TcpPort, ar =>
                {
                    try
                    {
                        tcpclient.EndConnect(ar);
                        RemotingClient client = new RemotingClient(
                            _remotingclientcx,
                            _sessionstore,
                            tcpclient.Client);

                        RemotingTypeHelper.Register(client);

                        Post(() =>
                        {
                            if (connect_finished)
                                return;
                            connect_finished = true;

                            // Disposed or superseded: the new client is disposed here, since
                            // nothing else holds it.
                            if (_isdisposed || _tcpclient != tcpclient)
                            {
                                try { client.Dispose(); } catch { }
                                return;
                            }

                            WriteBarrier();
                            // Start of this connection's lifetime for the short-connection check
                            // in _OnFailedConnection.
                            _connecttime = RealTime.UtcNow;
                            _client = client;
                            _remoteupdates = new RemoteUpdates(_client);
                            // Drops of this client are reported through ev_connectionfailed.
                            _client.ConnectionFailed += ev_connectionfailed;
                            _Authenticate(tcpclient);
                        });
                    }
                    catch (Exception e)
                    {
                        Post(() =>
                        {
                            if (connect_finished)
                                return;
                            connect_finished = true;

                            if (_isdisposed || _tcpclient != tcpclient)
                                return;

                            Debug.WriteTrace("[brokerclient] connect error: " + e.Message);
                            _RetryConnectionIfNeeded(tcpclient);
                        });
                    }
                }, null);
        }

        /// <summary>
        /// Schedules the next attempt after _connectdelay and then doubles it. After attempt 1 it
        /// waits 500 ms and after attempt 5 it waits 8000 ms; after attempt 6 it stops.
        /// </summary>
        private void _RetryConnectionIfNeeded(TcpClient tcpclient)
        {
            _ChangeStatus(ConnectionStatus.Disconnected);

            if(_connectiter != MaxConnectIter)
            { 
                CallingThread.Current.AddOneShotTimer(_connectdelay, () =>
                    {
                        if (_isdisposed) 
                            return;
                        if (_tcpclient != tcpclient) 
                            return;

                        // Closes the failed socket (equal to tcpclient at this point) before
                        // replacing it.
                        if (_tcpclient != null)
                        {
                            _tcpclient.Close();
                        }

                        _tcpclient = tcpclient = new TcpClient(Address.AddressFamily);

                        _ConnectOnce(tcpclient);
                    });
                // Incremented as soon as the timer is scheduled, so the attempt started by the
                // timer logs the new number.
                _connectiter++;
                _connectdelay *= 2;
            }
            else
            {
                // All attempts are used up: the broker stays Disconnected until Update,
                // RetryConnection or a DisconnectedResponse calls _Connect again.
                _ChangeStatus(ConnectionStatus.Disconnected);
                _Disconnect();
            }
        }

        /// <summary>
        /// Sends this broker's own id, machine name and protocol constants; the reply callback
        /// ignores results once the attempt is stale.
        /// </summary>
        private void _Authenticate(TcpClient tcpclient)
        {
            _ChangeStatus(ConnectionStatus.Authenticating);

            Debug.WriteDebug("[brokerclient] auth with " + Name + " (" + BrokerId + "): Attempting to authenticate with no PIN");

            _client.SendRequest(new ConnectRequest
                                    {
                                        ClientBrokerId = _state.Config.UniqueId,
                                        ClientBrokerName = _state.Settings.MachineName,
                                        ProtocolVersion = Constants.ProtocolVersion,
                                        ProtocolHash = Constants.ProtocolHash,
                                    },
                                (m, isf) =>
                                {
                                    if (_isdisposed || _tcpclient != tcpclient)
                                        return;
                                    // A version rejection ends the sequence with
                                    // VersionMismatchFailure and schedules no retry.
                                    if (m is InvalidVersionResponse)
                                    {
                                        Debug.WriteDebug("[brokerclient] Invalid Version");
                                        _ChangeStatus(ConnectionStatus.VersionMismatchFailure);
                                        return;
                                    }

                                    // ev_connectresponse is reached only from this callback, and
                                    // it also handles update and disconnect messages, so those
                                    // arrive through this same request.
                                    ev_connectresponse(tcpclient, m, isf);
                                });
        }

        /// <summary>
        /// MemberwiseClone gives a shallow copy that shares the TcpClient, RemotingClient and other
        /// reference fields with this instance.
        /// </summary>
        protected override RemoteBroker Copy()
        {
            return (RemoteBroker)MemberwiseClone();
        }

        private void ev_connectresponse(TcpClient tcpclient, IMessage im, bool isfinal)
        {
            if (_isdisposed || _tcpclient != tcpclient)
                return;

            if (im is ConnectResponse)
            {
                var m = (ConnectResponse)im;

                // A different broker answered at this address: StaleDiscoveryData is raised, and
                // no retry is scheduled here.
                if (BrokerId != m.BrokerId)
                {
                    Debug.WriteWarning("[brokerclient] got unexpected brokerid {0} (expected {1}). Aborting", m.BrokerId, BrokerId);
                    _ChangeStatus(ConnectionStatus.Disconnected);
                    FireEvent(StaleDiscoveryDataEvent, h => h(this));
                    return;
                }

                Debug.WriteTrace("[brokerclient] connected to " + Name + " (" + BrokerId + ")");

                // Captured so that a GetService result arriving after a reconnect has replaced
                // _client is ignored.
                var client = _client;

                _client.GetService(Constants.BrokerObject, result =>
                    {
                        if (client != _client)
                            return;

                        if (result.IsSuccess)
                        {
                            WriteBarrier();
                            _broker = (Zalsabex.Broker.Api.Broker)result.Value;
                            _ChangeStatus(ConnectionStatus.Connected);
                        }
                        else
                        {
                            // Network errors end in Disconnected without a warning; other failures
                            // are logged first.
                            if (result.Status != Base.Status.NetworkError)
                            Debug.WriteWarning("Failed getting broker object: " + result);
                            _ChangeStatus(ConnectionStatus.Disconnected);
                        }
                    });
            }
            else if (im is UpdatesChangedResponse)
            {
                // Update notifications are forwarded to RemoteUpdates only while a client exists.
                if (_client == null)
                    return;
                UpdatesChangedResponse m = (UpdatesChangedResponse)im;

                if (_remoteupdates != null)
                    _remoteupdates.NotifyChanged(m);
            }
            else if (im is DisconnectedResponse)
            {
                // The remote side reported a disconnect: the whole sequence restarts, and _Connect
                // disposes this client first.
                _Connect();
            }
        }

        Messaging.IMessageClient Zalsabex.Broker.Api.RemoteBroker.Message
        {
            get { return Read(self => self._client); }
        }

        /// <summary>
        /// Does nothing when the status is unchanged, so events fire only on real transitions.
        /// </summary>
        private void _ChangeStatus(ConnectionStatus newstatus)
        {
            var oldstatus = ConnectionStatus;
            if (oldstatus == newstatus)
                return;

            // Entering Connected publishes a "broker" device with this broker's details to
            // DeviceMap; any other status calls it with only the key "broker/" plus BrokerId.
            if (newstatus == ConnectionStatus.Connected)
                DeviceMap.Instance.ChangeNeighborhood(
                    null, null, null,
                    new DeviceMap.Device
                    {
                        Type = "broker",
                        Id = BrokerId.ToString(),
                        Information = new Base.JDictionary
                            {
                                { "name", Name },
                                { "protocol_version", ProtocolVersion },
                                { "protocol_hash", ProtocolHash },
                                { "role", "server" },
                                { "ips", new Base.JList { Address.ToString() }},
                                { "version", DisplayVersion },
                                { "os_version", OSVersion }
                            },
                    }, null);
            else
                DeviceMap.Instance.ChangeNeighborhood(null, null, null, null, "broker/"+BrokerId);

            // The status is assigned before the events fire, so handlers see newstatus;
            // ConnectionStatusChanged fires before Changed.
            ConnectionStatus = newstatus;
            FireEvent(ConnectionStatusChangedEvent, h => h(this, oldstatus, newstatus));
            FireEvent(ChangedEvent, h => h(this));
        }

        /// <summary>
        /// Logs the failure and restarts the full connect sequence, which disposes the current
        /// client first.
        /// </summary>
        private void ev_writefailure(TcpClient client, Exception e)
        {
            Debug.WriteWarning("[brokerclient] write failure: " + e.Message);
            _Connect();
        }

        private string AddressString
        {
            get 
            {
                // Wraps an IPv6 address in square brackets so the colon before the port stays
                // unambiguous in URLs; IPv4 addresses are used as they are.
                return (Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 ? "[" : "") + Address + (Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 ? "]" : "");
            }
        }

        string Zalsabex.Broker.Api.RemoteBroker.BaseUrl
        {
            get { return Read(self => self.BaseUrl); }
        }

        string Zalsabex.Broker.Api.RemoteBroker.IPAddress
        {
            get { return Read(self => self.Address.ToString()); }
        }

        string Zalsabex.Broker.Api.RemoteBroker.IPAddressForUrl
        {
            get { return Read(self => self.AddressString); }
        }

        DateTime Zalsabex.Broker.Api.RemoteBroker.LastSeen
        {
            get { return Read(self => self.LastSeen); }
        }

        bool Zalsabex.Broker.Api.RemoteBroker.IsDev
        {
            get { return Read(self => self.IsDev); }
        }

        string Zalsabex.Broker.Api.RemoteBroker.ProtocolVersion
        {
            get { return Read(self => self.ProtocolVersion); }
        }
        
        string Zalsabex.Broker.Api.RemoteBroker.ProtocolHash
        {
            get { return Read(self => self.ProtocolHash); }
        }

        string Zalsabex.Broker.Api.RemoteBroker.GetImageUrl(string key, string ext)
        {
            return "http://" + AddressString + ":" + HttpPort + "/image/" + key + ext;
        }

        string Zalsabex.Broker.Api.RemoteBroker.GetTempImageUrl(string tempkey, string ext)
        {
            return "http://" + AddressString + ":" + HttpPort + "/tempimage/" + tempkey + ext;
        }

        string Zalsabex.Broker.Api.RemoteBroker.GetAuxFileUrl(Api.AuxFile auxfile, int? imagescale)
        {
            var url = "http://" + AddressString + ":" + HttpPort + "/auxfile/" + auxfile.AuxFileId;

            // A scale of 200 appends ?scale=200sq; null adds no query.
            if (imagescale != null)
                url += "?scale=" + imagescale.Value + "sq";

            return url;
        }

        void Zalsabex.Broker.Api.RemoteBroker.RetryConnection()
        {
            // Runs _Connect on the owning thread through Post. It leaves _shortconnectioncount
            // alone, so during a ban it only reaches the ban branch.
            Post(() => _Connect());
        }

        private void _OnFailedConnection()
        {
            Debug.WriteInfo("[brokerclient] Connection dropped: " + Name + " (" + BrokerId + ") @ " + Address + ":" + TcpPort);

            // A drop 3000 ms after connecting increments the count, and five such drops in a row
            // make the next _Connect enter the ban branch; a connection lasting 8000 ms or more
            // resets the count to 0.
            double duration = (RealTime.UtcNow - _connecttime).TotalMilliseconds;
            if (duration < ShortConnectionThreshold)
            {
                _shortconnectioncount++;
                Debug.WriteWarning("[brokerclient] connection lasted only {0}ms--not good.", duration);
            }
            else
            {
                _shortconnectioncount = 0;
            }

            // Before calling _Connect(), queue one event to allow any notifications of the dropped
            // connection to propagate through the system. Assumption -- each notification is handled
            // synchronously within their own event.
            CallingThread.Current.AddOneShotTimer(FirstConnectDelay, () => _Connect());
        }

        /// <summary>
        /// Raised by the RemotingClient, possibly off the owning thread, hence the Post; the
        /// comparison drops events from clients that have already been replaced.
        /// </summary>
        private void ev_connectionfailed(RemotingBaseProtocol client)
        {
            Post(() =>
                {
                    // stale event?
                    if (client != _client)
                        return;

                    _OnFailedConnection();
                });
        }

        /// <summary>
        /// Sets the flag checked by every timer and callback before disposing the client, so
        /// pending work stops instead of reconnecting.
        /// </summary>
        public void Dispose()
        {
            _isdisposed = true;
            _Disconnect();
        }
    }
}
