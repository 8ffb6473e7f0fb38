/*
 * Tracks one remote broker found by discovery and keeps a single remoting session to it. Discovery
 * records arrive through Update, which picks a best record and keeps one InitConnection per
 * distinct endpoint. A heartbeat, run every two seconds and after each state change, starts those
 * connections while no client exists and aborts them once one does. The first InitConnection to
 * finish its handshake under the shared resume lock hands its socket to NotifyInited, which builds
 * a new client, or to NotifyResumed, which reattaches a frozen one. Authenticate and
 * OnConnectResponse then fetch the broker object and move ConnectionStatus toward Connected. A
 * soft Disconnect freezes the client so a later handshake can resume it, and a hard one disposes
 * it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Base;

using Eldelin.Broker.Api;
using Eldelin.Broker.Remoting;
using Eldelin.Concurrency;

using Eldelin.Msg.DistributedBroker;

using Messaging;
using System.Net;
using System.Threading;
using System.Net.Sockets;

using Zalsabex.Analytics;

namespace Eldelin.Broker.Distributed
{
    /// <summary>
    /// Public members read fields through this.Read, and most mutations run inside Post or check
    /// MiscThread, so the private fields are only changed on that thread.
    /// </summary>
    public class RemoteBrokerV2 : SharedObject<RemoteBrokerV2, MiscThread>, RemoteBroker, IDisposable, IRemoteBroker
    {
        #nullable enable
        /// <summary>
        /// Each descriptive property prefers the record of the live connection and falls back to
        /// the best discovery record, so values switch to the connected endpoint's data while a
        /// session is up.
        /// </summary>
        public System.Guid BrokerId {get => this.Read(self => (self._connectedData ?? self._bestData).UniqueId); }
        #nullable enable
        public string UserId {get => this.Read(self => (self._connectedData ?? self._bestData).UserId); }
        #nullable enable
        public string Name { get => this.Read(self => (self._connectedData ?? self._bestData).Name); }
        #nullable enable
        public string ProtocolVersion { get => this.Read(self => (self._connectedData ?? self._bestData).ProtocolVersion); }
        #nullable enable
        public string ProtocolHash { get => this.Read(self => (self._connectedData ?? self._bestData).ProtocolHash); }
        #nullable enable
        public DeviceType DeviceType { get => this.Read(self => (self._connectedData ?? self._bestData).DeviceType); }
        #nullable enable
        public DeviceClass DeviceClass { get => this.Read(self => (self._connectedData ?? self._bestData).DeviceClass); }
        #nullable enable
        public IPAddress Address { get => this.Read(self => (self._connectedData ?? self._bestData).Address); }
        #nullable enable
        public int TcpPort { get => this.Read(self => (self._connectedData ?? self._bestData).TcpPort); }
        #nullable enable
        public int HttpPort { get => this.Read(self => (self._connectedData ?? self._bestData).HttpPort); }
        #nullable enable
        public bool IsDev { get => this.Read(self => (self._connectedData ?? self._bestData).IsDev); }
        #nullable enable
        public string DisplayVersion { get => this.Read(self => (self._connectedData ?? self._bestData).DisplayVersion); }
        #nullable enable
        public string? OSVersion { get => this.Read(self => (self._connectedData ?? self._bestData).OSVersion); }
        #nullable enable
        public bool IsZalsabexEssentials { get => this.Read(self => (self._connectedData ?? self._bestData).IsEssentials); }
        #nullable enable
        public bool IsInternetDiscovery { get => this.Read(self => (self._connectedData ?? self._bestData).IsInternetDiscovery); }
        #nullable enable
        /// <summary>
        /// Set to now when a non-internet discovery record arrives, after a handshake
        /// acknowledgement and on every read from the client, so it reflects the last direct sign
        /// of the broker.
        /// </summary>
        public System.DateTime LastSeen { get => this.Read(self => self._last_seen); }
        /// <summary> did we manage to connect? it does not mean we accept this
        /// broker when we are connected
        /// </summary>
        #nullable enable
        public bool IsConnected {get => this.Read(self => self._client != null && self._broker != null); }
        #nullable enable
        /// <summary>
        /// Null while no live client exists, including while a frozen client waits to be resumed.
        /// </summary>
        public IMessageClient? Message { get => this.Read(self => self._client); }
        #nullable enable
        public Eldelin.Broker.Api.Broker? Broker { get => this.Read(self => self._broker); }
        #nullable enable
        public Updates? Updates { get => this.Read(self => self._remoteupdates); }
        #nullable enable
        public String BaseUrl {get => $"http://{AddressString}:{HttpPort.ToString()}"; }
        #nullable enable
        /// <summary>
        /// True between a soft Disconnect, which moves the client into _frozenClient, and either a
        /// successful resume, a fresh init or the frozen client timing out.
        /// </summary>
        public bool IsResumingConnection {get => this.Read(self => self._frozenClient != null
                                                               && self._client == null); }

        #nullable enable
        /// <summary>
        /// Only assigned from an InvalidVersionResponse, so it holds the server branch of the last
        /// rejected version check.
        /// </summary>
        public string BranchName { get; private set; }
        #nullable enable
        public ConnectionStatus ConnectionStatus { get; private set; }
        #nullable enable
        /// <summary>
        /// ChangeStatus resets this to None on every status change other than InvalidVersion, so it
        /// is only meaningful while the status is InvalidVersion.
        /// </summary>
        public Eldelin.Broker.Api.InvalidVersionReason InvalidVersionReason { get; private set; }

        private readonly State _state;
        private bool _isdisposed;
        private Eldelin.Broker.Api.Broker? _broker;
        private RemoteUpdates? _remoteupdates;
        private RemotingClientContext _remotingclientcx;
        private IClientSessionStore _sessionstore;
        /// <summary>
        /// The live client; Heartbeat uses its presence to decide between starting and aborting the
        /// pending InitConnections.
        /// </summary>
        private RemotingClientV2? _client;
        private Guid _sessionId;
        /// <summary>
        /// Record of the endpoint that the current or last session used, taken from the
        /// InitConnection that was consumed.
        /// </summary>
        private BrokerDiscoveryData? _connectedData;
        private TcpClient? _tcpclient;
        /// <summary>
        /// Client kept after a soft disconnect so that the next handshake can send REQ_RESUME with
        /// its sequence numbers instead of starting a new session.
        /// </summary>
        private RemotingClientV2? _frozenClient;
        private DateTime _freezeTimestamp;
        /// <summary>
        /// Update trims the sorted list to this many entries, dropping those that sort last.
        /// </summary>
        private const int MaxStoredDiscoveryData = 50;
        private BrokerDiscoveryData _bestData;
        /// <summary>
        /// Set by DisableResumeOnNextDisconnect and cleared by the next Disconnect, which then acts
        /// as a hard disconnect.
        /// </summary>
        private bool _disable_resume_on_next_disconnect;

        /// <summary>
        /// Heartbeat disposes a frozen client once it has been frozen longer than this, ending any
        /// chance to resume that session.
        /// </summary>
        private static readonly TimeSpan FrozenClientTimeout = TimeSpan.FromHours(16);

        /// <summary>
        /// These Event objects are static fields shared by every instance; handlers receive the
        /// firing RemoteBroker as their first argument.
        /// </summary>
        private static Event<Action<RemoteBroker>> ForceBrokerLostEvent = new Event<Action<RemoteBroker>>();
        private static Event<Action<RemoteBroker>> StaleDiscoveryDataEvent = new Event<Action<RemoteBroker>>();
        private static Event<Action<RemoteBroker>> ChangedEvent = new Event<Action<RemoteBroker>>();
        private static Event<Action<RemoteBroker, ConnectionStatus, ConnectionStatus>> ConnectionStatusChangedEvent = new Event<Action<RemoteBroker, ConnectionStatus, ConnectionStatus>>();

        private readonly Logger Log = new Logger(key: "remoting/remotebrokerv2", controlskey: "remotingdebug", sentryprefix: "zalsabex.broker.remoting_debug");

        /// <summary>
        /// Discovery records for this broker, kept sorted and limited to one UniqueId and
        /// MaxStoredDiscoveryData entries.
        /// </summary>
        private List<BrokerDiscoveryData> _data = new List<BrokerDiscoveryData>();
        private DateTime _last_seen = DateTime.UtcNow;
        /// <summary>
        /// Held by an InitConnection from the end of its handshake until it has sent its init or
        /// resume request and read the reply, so only one of several endpoint attempts at a time
        /// can claim the session.
        /// </summary>
        private readonly SemaphoreSlim _resume_conn_mutex = new SemaphoreSlim(1);
        /// <summary>
        /// One pending connection attempt per distinct endpoint of the stored records; Update adds
        /// and disposes entries as records come and go.
        /// </summary>
        private readonly Dictionary<ConnectionKey, InitConnection> _initconns = new Dictionary<ConnectionKey, InitConnection>();

        #nullable enable
        internal RemoteBrokerV2(State state, RemotingClientContext remotingclientcx, IClientSessionStore sessionstore, BrokerDiscoveryData data)
        {
            // The constructor must run on the MiscThread of the given state; InitConnection
            // constructors make the same check.
            state.MiscThread.Check();
            Log = Log.WithPrefix(data.Name);
            _state = state;
            _remotingclientcx = remotingclientcx;
            _sessionstore = sessionstore;

            // Update only queues the work through Post, so _bestData and the InitConnections are
            // filled in after the constructor returns.
            Update(data);

            // After Dispose the callback skips the heartbeat and returns true; until then it runs
            // Heartbeat every two seconds and returns false.
            CallingThread.Current.AddPeriodicTimer(TimeSpan.FromSeconds(2), () => {
                if(_isdisposed) return true;
                Heartbeat("timer");
                return false;
            });
        }

        #nullable enable
        public void Update(BrokerDiscoveryData data)
        {
            Post(() =>
            {
                // Any record without a V2 TCP port is dropped here, because InitConnection
                // connects only to TcpPortV2.
                if (!data.TcpPortV2.HasValue)
                {
                    Log.WriteWarning("ignoring discovery data that is missing tcpv2 port, because we previously got a tcpv2 port for this core");
                    return;
                }
                // A new record replaces every stored record it is fungible with, so repeated
                // announcements of the same endpoint do not accumulate.
                _data.RemoveAll(x => x.IsFungible(data));
                _data.Add(data);
                _data.Sort();

                // Internet discovery records do not refresh LastSeen. After sorting, when a 51st
                // record arrives, RemoveAt(50) drops whichever record sorts last.
                if (!data.IsInternetDiscovery) _last_seen = DateTime.UtcNow;

                while (_data.Count > MaxStoredDiscoveryData) _data.RemoveAt(MaxStoredDiscoveryData);

                // If records with more than one UniqueId are stored, only those sharing the
                // UniqueId of the first non-internet record, or of the first record, are kept.
                if (_data.Select(x => x.UniqueId).Distinct().Count() > 1)
                {
                    var uniqueid = (_data.FirstOrDefault(x => !x.IsInternetDiscovery) ?? _data.First()).UniqueId;
                    _data.RemoveAll(x => uniqueid != x.UniqueId);
                }

                // A non-internet record is preferred for the best data; _data is never empty here
                // because a record was just added.
                var bestdata = _data.FirstOrDefault(x => !x.IsInternetDiscovery) ?? _data.First();

                // Changed fires only when the best record is a different object, not on every
                // update.
                if (!ReferenceEquals(_bestData, bestdata))
                {
                    WriteBarrier();
                    _bestData = bestdata;
                    OnChanged();
                }

                // Records that map to the same ConnectionKey collapse into one entry, so equal
                // endpoints share a single InitConnection.
                var currentConnectionKeys = _data.ToDictionaryDupsOk( x => new ConnectionKey(x), x => x);
                // The keys are copied with ToList because entries are removed from _initconns
                // inside the loop.
                foreach (var key in _initconns.Keys.Where(x => !currentConnectionKeys.ContainsKey(x)).ToList())
                {
                    _initconns[key].Dispose();
                    _initconns.Remove(key);
                }

                // New endpoints get an idle InitConnection; the Heartbeat below starts it if no
                // client is live.
                foreach (var key in currentConnectionKeys.Where(x => !_initconns.ContainsKey(x.Key)))
                {
                    _initconns[key.Key] = new InitConnection(this, key.Value);
                }

                // Heartbeat runs after the connection set changes so new endpoints are tried at
                // once instead of on the next timer tick.
                Heartbeat("update");
            });
        }

        #nullable enable
        /// <summary>
        /// Takes the resume mutex; the wait is cancelled by the InitConnection's five second token.
        /// </summary>
        private async Task LockResume(CancellationToken ct)
        {
            await _resume_conn_mutex.WaitAsync(ct);
        }

        #nullable enable
        private void UnlockResume()
        {
            _resume_conn_mutex.Release();
        }

        #nullable enable
        /// <summary>
        /// Called by an InitConnection after RES_RESUME_ACK_RESUMED while it holds the resume lock;
        /// the frozen client becomes live again on the new socket.
        /// </summary>
        private void NotifyResumed(InitConnection conn, long from_seq)
        {
            WriteBarrier();
            Log.WriteTrace($"resuming with {conn}");
            // Consume hands over the socket and resets the InitConnection to Idle, so it will not
            // close this socket when later aborted.
            var (data, tcpclient) = conn.Consume();

            _tcpclient = tcpclient;
            _client = _frozenClient;
            _frozenClient = null;

            // from_seq comes from the server's resume reply and tells the client where to continue
            // the message stream.
            _client.SetSocket(tcpclient.Client, from_seq);

            _connectedData = data;

            // With _client set again, this Heartbeat aborts the other pending InitConnections.
            Heartbeat("NotifyResumed");
            OnChanged();
            ChangeStatus(ConnectionStatus.Connected);
        }

        #nullable enable
        /// <summary>
        /// Called after RES_INIT_ACK or RES_RESUME_ACK_INIT with the 16-byte session id from the
        /// reply; it runs synchronously up to the Task.Run await, so the new client and state are
        /// in place before the caller releases the resume lock.
        /// </summary>
        private async void NotifyInited(InitConnection conn, Guid sessionId)
        {
            var (data, tcpclient) = conn.Consume();

            Log.WriteTrace($"initializing with {conn}");
            WriteBarrier();

            // A fresh session replaces any frozen one, so the frozen client is disposed and the
            // status drops back to VersionOk.
            if (_frozenClient is not null) {
                _frozenClient.Dispose();
                _frozenClient = null;
                ChangeStatus(ConnectionStatus.VersionOk);
            }

            var latencyreceiver = (Action<long, string>?)null;

            // Latency callbacks are attached only when this bit is on at the time the client is
            // created.
            if(Bits.Get("zalsabex.broker.remoting.latency_analytics_enabled").GetBool(false))
            {
                latencyreceiver = ev_latency;
            }

            var client = new RemotingClientV2(_remotingclientcx, _sessionstore, tcpclient.Client, latencyreceiver);

            // Each handler receives the client that raised it and ignores events from a client
            // that is no longer current.
            _client = client;
            _client.ConnectionFailed += OnConnectionFailed;
            _client.ProtocolViolation += OnProtocolViolation;
            _client.ReadSomething += OnReadSomething;

            _sessionId = sessionId;
            _connectedData = data;
            _tcpclient = tcpclient;
            _remoteupdates = new RemoteUpdates(_client);

            Heartbeat("NotifyInited");
            OnChanged();
            // Registration runs off this thread; while it runs, a disconnect or a newer session
            // can replace _client.
            await Task.Run(() => RemotingTypeHelper.Register(client));

            // Starting and authenticating happen only if this client is still the current one
            // after the await.
            if (_client == client)
            {
                client.Start();
                Authenticate(tcpclient);
            }
        }

        #nullable enable
        /// <summary>
        /// call this on any event that resets the sense of time
        /// </summary>
        private void Heartbeat(string reason)
        {
            // A live client makes all pending attempts abort; otherwise each InitConnection is
            // asked to connect, which it ignores unless it is Idle or Failed.
            if (_client is not null)
            {
                foreach (var conn in _initconns.Values) conn.Abort();
            }
            else
            {
                foreach (var conn in _initconns.Values) conn.Connect();
            }
            WriteBarrier();

            var now = DateTime.UtcNow;

            // Example: a client frozen at 08:00 is disposed by the first heartbeat after 00:00 the
            // next day, more than 16 hours later.
            if (_frozenClient is not null && now - _freezeTimestamp > FrozenClientTimeout)
            {
                Log.WriteTrace($"disposing frozen client since we havent seen them in {FrozenClientTimeout}");
                _frozenClient.Dispose();
                _frozenClient = null;
                ChangeStatus(ConnectionStatus.VersionOk);
            }

            OnChanged();
        }

        #nullable enable
        /// <summary>
        /// Queued through Post, so it affects only a Disconnect that runs after it has executed.
        /// </summary>
        public void DisableResumeOnNextDisconnect() => Post(() =>
        {
            Log.WriteTrace($"Disabling resume on next disconnect...");
            _disable_resume_on_next_disconnect = true;
        });

        #nullable enable
        /// <summary>
        /// disconnects from current client
        /// </summary>
        /// <param name="hard">abort unconditionally without saving resume channel</param>
        /// <param name="should_beat">if set to true, call Heartbeat on completion</param>
        private void Disconnect(bool hard = false, bool should_beat = true)
        {
            WriteBarrier();
            _state.MiscThread.Check();

            // The flag is consumed here, so only one disconnect is forced hard.
            if(_disable_resume_on_next_disconnect)
            {
                Log.WriteTrace($"forcing hard disconnect because of disable_resume_on_next_disconnect");
                _disable_resume_on_next_disconnect = false;
                hard = true;
            }

            Log.WriteTrace($"disconnect({nameof(hard)}={hard})");
            // A soft disconnect detaches the socket and keeps the client as _frozenClient,
            // stamping the time that Heartbeat later compares against FrozenClientTimeout.
            if (_client is not null)
            {
                _client.SetSocket(null);
                _frozenClient = _client;
                _freezeTimestamp = DateTime.UtcNow;
                _client = null;
                ChangeStatus(ConnectionStatus.Disconnecting);
                _tcpclient = null;
                _remoteupdates = null;
            }
            // A hard disconnect also throws away the frozen client, so the next InitConnection
            // sends REQ_INIT rather than REQ_RESUME.
            if (hard && _frozenClient is not null) {
                _frozenClient.Dispose();
                _freezeTimestamp = default;
                _frozenClient = null;
            }
            // After a hard disconnect the status becomes VersionOk; a soft one stays Disconnecting
            // until a resume or init changes it.
            if (hard) ChangeStatus(ConnectionStatus.VersionOk);
            if (should_beat) Heartbeat("disconnect");
            OnChanged();
        }

        #nullable enable
        /// <summary>
        /// Sends ConnectRequest with this side's id, name, protocol version, hash and branch; the
        /// reply is handled in the callback against the socket captured here.
        /// </summary>
        void Authenticate(TcpClient tcpclient)
        {
            ChangeStatus(ConnectionStatus.Authenticating);

            Log.WriteDebug("auth with " + Name + " (" + BrokerId.ToString() + "): Attempting to authenticate");

            _client.SendRequest(new ConnectRequest
            {
                ClientBrokerId = _state.Config.UniqueId,
                ClientBrokerName = _state.Settings.MachineName,
                ProtocolVersion = Constants.ProtocolVersion,
                ProtocolHash = Constants.ProtocolHash,
                ClientBranch = Debug.Version.Branch,
            }, (m, isf) =>
            {
                // Replies for a socket that is no longer current, or after Dispose, are dropped.
                if (_isdisposed || _tcpclient != tcpclient) return;

                if (m is InvalidVersionResponse ivr)
                {
                    Log.WriteDebug($"Invalid Version");
                    // ZalsabexUpgradeNeeded maps across; every other reason is reported as
                    // CoreUpgradeNeeded.
                    InvalidVersionReason = ivr.Reason == Eldelin.Msg.DistributedBroker.InvalidVersionReason.ZalsabexUpgradeNeeded
                        ? Eldelin.Broker.Api.InvalidVersionReason.ZalsabexUpgradeNeeded
                        : Eldelin.Broker.Api.InvalidVersionReason.CoreUpgradeNeeded;
                    
                    BranchName = ivr.ServerBranch;
                    ChangeStatus(ConnectionStatus.InvalidVersion);
                }
                else OnConnectResponse(tcpclient, m, isf);
            });
        }

        #nullable enable
        /// <summary>
        /// Handles every reply to the ConnectRequest, including later updates and disconnect
        /// notices, while the socket is still the current one.
        /// </summary>
        private void OnConnectResponse(TcpClient tcpclient, IMessage im, bool isfinal)
        {
            if (_isdisposed || _tcpclient != tcpclient) return;

            if (im is ConnectResponse cr)
            {
                // A different broker answered at this address, so the session is dropped hard and
                // StaleDiscoveryData is raised for the discovery records.
                if (BrokerId != cr.BrokerId)
                {
                    Log.WriteWarning("got unexpected brokerid {0} (expected {1}). Aborting", cr.BrokerId, BrokerId);
                    Disconnect(true);
                    FireEvent<Action<RemoteBroker>>(StaleDiscoveryDataEvent, d => d(this));
                    return;
                }

                Log.WriteTrace("connected to " + Name + " (" + BrokerId.ToString() + ")");

                // The client is captured so the GetService callback can tell whether a newer
                // session has replaced it.
                var currentclient = _client;
                _client.GetService(Constants.BrokerObject, (Result<object> result) =>
                {
                    if (currentclient != _client) return;

                    if (result.IsSuccess)
                    {
                        WriteBarrier();
                        _broker = (Eldelin.Broker.Api.Broker)result.Value;
                        ChangeStatus(ConnectionStatus.Connected);
                    }
                    else
                    {
                        // Network errors are not logged as warnings, since the connection
                        // callbacks already report those.
                        if (result.Status != Status.NetworkError)
                            Log.WriteWarning($"Failed getting broker object: {result}");

                        // in case the connection is still active, disconnect, which will automatically
                        // put us in reconnect mode
                        Disconnect(true); // force true so that this does not go into resuming mode
                    }
                });
            }
            else if (im is UpdatesChangedResponse upd)
            {
                // Updates are forwarded only while a client is live and RemoteUpdates exists.
                if (_client == null) return;
                if (_remoteupdates != null) _remoteupdates.NotifyChanged(upd);
            }
            else if (im is DisconnectedResponse)
            {
                // The server's disconnect notice causes a soft disconnect, which keeps the client
                // frozen for resuming.
                Disconnect();
            }
        }

        #nullable enable
        /// <summary>
        /// Does nothing if the status is unchanged; otherwise updates the device map, the reason,
        /// logs, a breadcrumb, ConnectionStatusChanged and Changed in that order.
        /// </summary>
        private void ChangeStatus(ConnectionStatus newstatus)
        {
            var oldstatus = ConnectionStatus;
            if (oldstatus == newstatus) return;

            // Entering Connected adds a broker device entry built from the current properties;
            // every other status change removes "broker/" plus the BrokerId.
            if(newstatus == ConnectionStatus.Connected) {
                DeviceMap.Instance.ChangeNeighborhood(srec: null,
                    rid: null,
                    ip: null,
                    addelem: new DeviceMap.Device {
                        Type = "broker",
                        Id = this.BrokerId.ToString(),
                        Information = new JDictionary(
                            "name", this.Name,
                            "protocol_version", this.ProtocolVersion,
                            "protocol_hash", this.ProtocolHash,
                            "role", "server",
                            "ips", new JList { this.Address.ToString() },
                            "version", this.DisplayVersion,
                            "os_version", this.OSVersion
                        )
                    },
                    removeid: null
                );
            } else {
                DeviceMap.Instance.ChangeNeighborhood(srec: null,
                    rid: null,
                    ip: null,
                    addelem: null,
                    removeid: $"broker/{BrokerId.ToString()}");
            }

            
            // The reason survives only while the status is InvalidVersion.
            if(newstatus != ConnectionStatus.InvalidVersion)
                InvalidVersionReason = Eldelin.Broker.Api.InvalidVersionReason.None;

            Log.WriteTrace($"{oldstatus} => {newstatus}");
            ConnectionStatus = newstatus;
            SentryHelper.AddBreadcrumb($"Remote broker {Name}: {oldstatus} => {newstatus}", "connection");
            // oldstatus is captured before the assignment so handlers receive the previous and the
            // new status.
            FireEvent<Action<RemoteBroker, ConnectionStatus, ConnectionStatus>>(ConnectionStatusChangedEvent, d => d(this, oldstatus, newstatus));
            OnChanged();
        }

        #nullable enable
        /// <summary>
        /// Updates LastSeen from RealTime; called on handshake acknowledgement and on every read by
        /// the client.
        /// </summary>
        private void GotSignsOfLife()
        {
            _last_seen = RealTime.UtcNow;
        }

        #nullable enable
        private void OnReadSomething(RemotingBaseProtocolV2 client)
        {
            GotSignsOfLife();
        }

        #nullable enable
        /// <summary>
        /// The event can arrive from another thread and after the client was replaced, so the check
        /// runs inside Post against the current _client.
        /// </summary>
        private void OnProtocolViolation(RemotingBaseProtocolV2 client)
        {
            // post it to the right thread
            // async means that we might actually not even be current anymore
            Post(() =>
            {
                // Protocol violations always disconnect hard, ending any chance to resume that
                // session.
                if (client != _client) return;
                SentryHelper.AddBreadcrumb($"Protocol violation: {Name}", "connection", Crumb.Warning);
                Log.WriteTrace($"Protocol Violation: {_connectedData}");
                Disconnect(true);
            });
        }

        #nullable enable
        /// <summary>
        /// The client's hard flag is passed through, so a soft failure freezes the client for
        /// resuming.
        /// </summary>
        private void OnConnectionFailed(RemotingBaseProtocolV2 client, bool hard)
        {
            // post it to the right thread
            // async means that we might actually not even be current anymore
            Post(() =>
            {
                if (client != _client) return;
                SentryHelper.AddBreadcrumb($"Connection failed: {Name} (hard={hard})", "connection", Crumb.Warning);
                Log.WriteTrace($"Connection dropped: {_connectedData}");
                Disconnect(hard);
            });
        }

        #nullable enable
        /// <summary>
        /// True if any stored discovery record matches the given one by
        /// BrokerDiscoveryData.Matches.
        /// </summary>
        public bool Matches(BrokerDiscoveryData data)
        {
            return _data.Any( x => data.Matches(x));
        }

        /// <summary>
        /// The RemoteBroker interface members forward to the public properties or fields through
        /// this.Read.
        /// </summary>
        System.Guid RemoteBroker.BrokerId => BrokerId;

        string RemoteBroker.Name => Name;

        DeviceType RemoteBroker.DeviceType => this.Read(self => self.DeviceType);

        DeviceClass RemoteBroker.DeviceClass => this.Read(self => self.DeviceClass);

        ConnectionStatus RemoteBroker.ConnectionStatus => this.Read(self => self.ConnectionStatus);

        IMessageClient RemoteBroker.Message => this.Read(self => self._client);

        string RemoteBroker.IPAddress => this.Read(self => self.Address.ToString());

        System.DateTime RemoteBroker.LastSeen => this.Read(self => self.LastSeen);

        bool RemoteBroker.IsDev => this.Read(self => self.IsDev);

        string RemoteBroker.ProtocolVersion => this.Read(self => self.ProtocolVersion);

        string RemoteBroker.ProtocolHash => this.Read(self => self.ProtocolHash);

        string RemoteBroker.BaseUrl => this.Read(self => self.BaseUrl);

        string RemoteBroker.IPAddressForUrl => this.Read(self => self.AddressString);

        #nullable enable
        /// <summary>
        /// IPv6 addresses are wrapped in brackets for use in URLs, for example "[fe80::1]"; IPv4
        /// addresses are returned as is.
        /// </summary>
        private string AddressString
        {
            get
            {
                if (Address.AddressFamily != AddressFamily.InterNetworkV6) return Address.ToString();
                return "[" + Address?.ToString() + "]";
            }
        }

        #nullable enable
        string RemoteBroker.GetImageUrl(string key, string ext)
        {
            return $"http://{AddressString}:{HttpPort.ToString()}/image/{key}{ext}";
        }

        #nullable enable
        string RemoteBroker.GetTempImageUrl(string tempkey, string ext)
        {
            return $"http://{AddressString}:{HttpPort.ToString()}/tempimage/{tempkey}{ext}";
        }

        #nullable enable
        /// <summary>
        /// With imagescale 2 the URL ends in "/auxfile/" plus the id, then "?scale=2sq"; with null
        /// no query is added.
        /// </summary>
        string RemoteBroker.GetAuxFileUrl(AuxFile auxfile, int? imagescale)
        {
            var url = $"http://{AddressString}:{HttpPort.ToString()}/auxfile/{auxfile.AuxFileId.ToString()}";
            if (imagescale.HasValue) url += $"?scale={imagescale.Value.ToString()}sq";
            return url;
        }

        #nullable enable
        /// <summary>
        /// Fires ForceBrokerLost with this instance.
        /// </summary>
        private void OnForceBrokerLost()
        {
            FireEvent<Action<RemoteBroker>>(ForceBrokerLostEvent, d => d(this));
        }

        public event Action<RemoteBroker> ForceBrokerLost
        {
            add => AddHandler(ForceBrokerLostEvent, value);
            remove => RemoveHandler(ForceBrokerLostEvent, value);
        }

        public event Action<RemoteBroker> StaleDiscoveryData
        {
            add => AddHandler(StaleDiscoveryDataEvent, value);
            remove => RemoveHandler(StaleDiscoveryDataEvent, value);
        }

        #nullable enable
        private void OnChanged()
        {
            FireEvent<Action<RemoteBroker>>(ChangedEvent, d => d(this));
        }

        public event Action<RemoteBroker> Changed
        {
            add => AddHandler(ChangedEvent, value);
            remove => RemoveHandler(ChangedEvent, value);
        }

        public event Action<RemoteBroker, ConnectionStatus, ConnectionStatus> ConnectionStatusChanged
        {
            add => AddHandler(ConnectionStatusChangedEvent, value);
            remove => RemoveHandler(ConnectionStatusChangedEvent, value);
        }

        #nullable enable
        /// <summary>
        /// Sets _isdisposed first so the timer and pending reply callbacks stop, then aborts every
        /// InitConnection over a copied list and releases the live and frozen clients and the
        /// socket.
        /// </summary>
        public void Dispose()
        {
            Log.WriteTrace("disposed");
            _isdisposed = true;
            foreach (var conn in _initconns.Values.ToList()) conn.Dispose();
            _client?.Dispose();
            _client = null;
            _tcpclient?.Close();
            _tcpclient = null;
            _frozenClient?.Dispose();
            _frozenClient = null;
        }

        /// <summary>
        /// Identifies one endpoint to connect to; records that produce equal keys share one
        /// InitConnection in _initconns.
        /// </summary>
        class ConnectionKey
        {
            #nullable disable
            public IPAddress Address;
            #nullable enable
            public int TcpPort;
            public int? TcpPortV2;
            public int HttpPort;
            #nullable disable
            public Guid UniqueId;

            #nullable enable
            public ConnectionKey(BrokerDiscoveryData data)
            {
                Address = data.Address;
                // An address belonging to this machine is replaced by loopback, so records
                // announcing a local address compare equal regardless of which local address they
                // used.
                if (IPAddresses.GetAll().Contains(Address))
                    Address = IPAddress.Loopback;
                TcpPort = data.TcpPort;
                TcpPortV2 = data.TcpPortV2;
                HttpPort = data.HttpPort;
                UniqueId = data.UniqueId;
            }

            #nullable enable
            public override bool Equals(object oother)
            {
                var other = oother as ConnectionKey;
                if (other == null) return false;
                return other.Address.Equals(Address) &&
                            other.TcpPort == TcpPort &&
                            other.TcpPortV2 == TcpPortV2 &&
                            other.HttpPort == HttpPort &&
                            other.UniqueId == UniqueId;
            }

            #nullable enable
            /// <summary>
            /// XOR of the same fields that Equals compares, with a null TcpPortV2 hashed as 0, so
            /// equal keys always hash equally.
            /// </summary>
            public override int GetHashCode()
            {
                return Address.GetHashCode() ^ TcpPort.GetHashCode() ^ TcpPortV2.GetValueOrDefault().GetHashCode() ^ HttpPort.GetHashCode() ^ UniqueId.GetHashCode();
            }
        }

        /// <summary>
        /// Static ring buffer of 30 latency samples shared by all instances, with a running
        /// position counter.
        /// </summary>
        private static readonly (long elapsed_ms, string method_name)[] _eventbuffer = new(long, string)[30];
        private static long _eventbuffer_pos = 0;
        #nullable enable
        private static void ev_latency(long elapsed_ms, string method_name)
        {
            if(Bits.Get("zalsabex.client.remoting.latency_analytics_enabled").GetBool(false))
            {
                // Interlocked.Increment gives each call its own slot even if callbacks come from
                // several threads.
                var pos = Interlocked.Increment(ref _eventbuffer_pos);

                _eventbuffer[(pos - 1) % _eventbuffer.Length] = (elapsed_ms, method_name);

                // Example: calls 30, 60 and 90 each report the full buffer of the last 30 samples
                // as one analytics event.
                if(pos % _eventbuffer.Length == 0)
                {
                    var rep = new JList(_eventbuffer.Select(x => new JList { x.elapsed_ms, x.method_name }));
                    EventManager.Instance.Report(new Zalsabex.Analytics.Event[] {
                        new Zalsabex.Analytics.Event {
                            Type = "client.remoting.got_response:1",
                            Properties = { { "events_json", rep.ToOneLine() } }
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Runs one attempt to open a TCP connection to a single endpoint and perform the init or
        /// resume handshake, then holds the socket until the parent consumes it.
        /// </summary>
        class InitConnection : IDisposable
        {
            #nullable enable
            private readonly Logger Log;
            private readonly RemoteBrokerV2 _parent;
            private readonly BrokerDiscoveryData _data;
            private readonly Guid _id;

            // how much do we want to spread out the load?
            private static readonly TimeSpan ThrottleMinInterval = TimeSpan.FromSeconds(0.5);                   // make sure at least x time passes between op starts (hard throttling)
            private static readonly TimeSpan ThrottleRateInterval = TimeSpan.FromSeconds(5);                    // make sure x time passes between key (token bucket rate limiter)
            private const int ThrottleBurst = 10;                                                               // max number of tokens in bucket, used for handling bursts
            private DateTime? _throttle_base = null;                                                            // base time for last op
            private DateTime? _throttle_last = null;                                                            // time for last op (for hard throttle)
            private double _throttle_reservoir = ThrottleBurst;                                                 // number of tokens in reservoir

            /// <summary>
            /// Combines a hard minimum gap of 0.5 s between starts with a token bucket that refills
            /// one token every 5 s and holds up to 10, so up to 10 attempts can start in quick
            /// succession.
            /// </summary>
            private async Task ThrottleOutgoingConnections()
            {
                while (true)
                {
                    var now = DateTime.UtcNow;
                    if (_throttle_last != null)
                    {
                        // If the previous start was 0.2 s ago, this waits 0.3 s and re-checks.
                        var dt = now - _throttle_last.Value;
                        if (dt < ThrottleMinInterval)
                        {
                            Log.WriteDebug($"throttling outgoing connection for {(ThrottleMinInterval - dt).TotalSeconds}s based on ThrottleMinInterval");
                            await Task.Delay(ThrottleMinInterval - dt);
                            continue;
                        }
                    }
                    // Tokens are refilled for the time since the previous check; 2.5 s elapsed
                    // adds 0.5 tokens, capped at ThrottleBurst.
                    var ntp_time = now - (_throttle_base ?? now);
                    _throttle_reservoir += ntp_time.TotalSeconds / ThrottleRateInterval.TotalSeconds;
                    if(_throttle_reservoir > ThrottleBurst) _throttle_reservoir = ThrottleBurst;
                    _throttle_base = now;

                    if(_throttle_reservoir >= 1)
                    {
                        _throttle_reservoir -= 1;
                        _throttle_last = now;
                        return;
                    }
                    else
                    {
                        // Example: with 0.4 tokens left the wait is (1 - 0.4) * 5 = 3 s, after
                        // which the loop refills and takes a token.
                        var wait = TimeSpan.FromSeconds((1 - _throttle_reservoir) * ThrottleRateInterval.TotalSeconds);
                        Log.WriteDebug($"throttling outgoing connection for {wait.TotalSeconds}s based on ThrottleRateInterval");
                        await Task.Delay(wait);
                        continue;
                    }
                }
            }

            public InitConnection(RemoteBrokerV2 parent, BrokerDiscoveryData data)
            {
                parent._state.MiscThread.Check();
                this._id = Guid.NewGuid();
                Log = parent.Log.WithPrefix($"InitConnection id={_id.ToString().Substring(0,4)} {data.Name}@{data.Address}:{data.TcpPortV2}");
                Log.WriteTrace("Connected");
                this._parent = parent;
                this._data = data;
            }

            /// <summary>
            /// Connect runs only from Idle or Failed; Consume and Abort return the state to Idle.
            /// </summary>
            private InitConnectionState _state = InitConnectionState.Idle;
            /// <summary>
            /// Each attempt captures the value after incrementing it; Consume and Cleanup increment
            /// it, so code resuming after an await returns without effect once its attempt is
            /// stale.
            /// </summary>
            private int _seq = 0;
            private TcpClient? _client = null;
            private CancellationTokenSource? _connectCts = null;

            private enum InitConnectionState
            {
                Idle,
                ConnectingTcp,
                Handshake,
                Init,
                Resume,
                Ready,
                Failed,
            }

            /// <summary>
            /// async void started from Heartbeat on MiscThread; every step after an await re-checks
            /// the sequence number and the whole exchange shares one five second cancellation
            /// token.
            /// </summary>
            public async void Connect()
            {
                _parent._state.MiscThread.Check();
                // Repeated heartbeats while an attempt is running are ignored here.
                if (_state != InitConnectionState.Idle && _state != InitConnectionState.Failed) return;
                if (_client != null) throw new InvalidOperationException($"attempted to connect with {nameof(_client)} != null");
                var seq = ++_seq;

                try
                {
                    var header = new byte[InitProtocolV2.HEADER_SIZE];

                    _connectCts = new CancellationTokenSource();

                    // The five second timer starts before the throttle wait, so time spent
                    // throttled counts against the handshake budget.
                    _connectCts.CancelAfter(TimeSpan.FromSeconds(5));
                    var cancellationToken = _connectCts.Token;
                    Log.WriteDebug($"connecting to server {_data.Address}:{_data.TcpPortV2} [{_data.Name}]");
                    SentryHelper.RecordNetworkOperation("Distributed broker connect",
                        $"{_data.Address}:{_data.TcpPortV2}",
                        _data.Name, "Connect");
                    _state = InitConnectionState.ConnectingTcp;
                    _client = new TcpClient(_data.Address.AddressFamily);
                    // The throttle is awaited after the TcpClient is created, so an Abort during
                    // the wait still finds a socket to close.
                    await ThrottleOutgoingConnections();
                    await _client.ConnectAsync(_data.Address, _data.TcpPortV2.Value).Cancelify(cancellationToken);
                    // A stale attempt stops here without closing the socket, because whatever
                    // bumped the sequence already took or closed it.
                    if (_seq != seq) return;

                    // disable nagle algorithm for the protocol handshake
                    // we want the server to see our request and respond immediately
                    // this makes a huge difference for localhost (0.5s to immediate)
                    _client.Client.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Tcp, System.Net.Sockets.SocketOptionName.NoDelay, 1);

                    Log.WriteDebug($"sending handshake request with id={_data.UniqueId} clientid={_parent._state.Config.UniqueId}");

                    _state = InitConnectionState.Handshake;
                    // The handshake names the expected broker UniqueId and this side's id; the
                    // server must answer with RES_HANDSHAKE_ACK.
                    var hsreq = InitProtocolV2.Pack(InitProtocolV2.REQ_HANDSHAKE, _data.UniqueId, _parent._state.Config.UniqueId);
                    var l1 = await _client.Client.SendAsync(hsreq, 0, hsreq.Length, SocketFlags.None).Cancelify(cancellationToken);
                    // The thread check after each await is only logged, not thrown, so the attempt
                    // continues.
                    try { _parent._state.MiscThread.Check(); }
                    catch (Exception ex) { Log.WriteException($"check thread after cancelify 1:", ex); }
                    if (_seq != seq) return;
                    if (l1 != hsreq.Length) throw new Exception($"incomplete send");
                    Log.WriteDebug($"awaiting handshake response");

                    var l2 = await _client.Client.ReceiveAsync(header, 0, header.Length, SocketFlags.None).Cancelify(cancellationToken);
                    try { _parent._state.MiscThread.Check(); }
                    catch (Exception ex) { Log.WriteException($"check thread after cancelify 2:", ex); }
                    if (_seq != seq) return;
                    if (l2 != header.Length) throw new Exception($"incomplete receive");
                    Log.WriteDebug($"validating header");
                    var hsres = InitProtocolV2.ValidateHeader(header);
                    if (hsres != InitProtocolV2.RES_HANDSHAKE_ACK)
                        throw new InvalidOperationException($"got {hsres} instead of RES_HANDSHAKE_ACK");
                    // A valid acknowledgement counts as sign of life even if no session results.
                    _parent.GotSignsOfLife();

                    // The lock covers reading _frozenClient and the whole init or resume exchange,
                    // so two endpoints cannot both claim or resume the session.
                    await _parent.LockResume(cancellationToken);
                    try
                    {
                        // While this attempt waited for the lock, another may have completed and
                        // Heartbeat aborted this one, which bumps the sequence.
                        if (_seq != seq) return;

                        // A frozen client decides between resuming the old session and starting a
                        // new one.
                        if (_parent._frozenClient != null)
                        {
                            Log.WriteDebug($"sending resume request");
                            _state = InitConnectionState.Resume;
                            // The resume request carries the session id, the next sequence this
                            // side expects (last received plus one) and the earliest sequence
                            // still buffered here.
                            var resreq = InitProtocolV2.Pack(InitProtocolV2.REQ_RESUME, _parent._sessionId, _parent._frozenClient.LastReceivedSeq + 1, _parent._frozenClient.EarliestBufferedSeq);
                            var l3 = await _client.Client.SendAsync(resreq, 0, resreq.Length, SocketFlags.None).Cancelify(cancellationToken);
                            try { _parent._state.MiscThread.Check(); }
                            catch (Exception ex) { Log.WriteException($"check thread after cancelify 3:", ex); }
                            if (_seq != seq) return;
                            if (l3 != resreq.Length) throw new Exception($"incomplete send");

                            Log.WriteDebug($"awaiting resume response");

                            var l4 = await _client.Client.ReceiveAsync(header, 0, header.Length, SocketFlags.None).Cancelify(cancellationToken);
                            try { _parent._state.MiscThread.Check(); }
                            catch (Exception ex) { Log.WriteException($"check thread after cancelify 4:", ex); }
                            if (_seq != seq) return;
                            if (l4 != header.Length) throw new Exception($"incomplete receive");

                            Log.WriteDebug($"validating header");
                            var res = InitProtocolV2.ValidateHeader(header);
                            // received if remote endpoint doesnt know resume anymore,
                            // falls back to normal session
                            if (res == InitProtocolV2.RES_RESUME_ACK_INIT)
                            {
                                Log.WriteDebug($"resume -> inited");

                                // RES_RESUME_ACK_INIT means the server no longer knows the
                                // session; it is followed by a 16-byte new session id and handled
                                // as a fresh init.
                                var resbuf = new byte[16];
                                var l6 = await _client.Client.ReceiveAsync(resbuf, 0, resbuf.Length, SocketFlags.None).Cancelify(cancellationToken);
                                try { _parent._state.MiscThread.Check(); }
                                catch (Exception ex) { Log.WriteException($"check thread after cancelify 5:", ex); }
                                if (_seq != seq) return;
                                if (l6 != resbuf.Length) throw new Exception($"incomplete receive");

                                // special case of NotifyInited
                                var backerId = new Guid(resbuf);
                                // The state must be Ready before the parent calls Consume, which
                                // throws otherwise.
                                _state = InitConnectionState.Ready;
                                _parent.NotifyInited(this, backerId);
                            }
                            // received if stuff worked out as it should
                            else if (res == InitProtocolV2.RES_RESUME_ACK_RESUMED)
                            {
                                Log.WriteDebug($"resume -> resumed");

                                // RES_RESUME_ACK_RESUMED is followed by 8 bytes holding the
                                // sequence from which the server continues.
                                var resbuf = new byte[8];
                                var l6 = await _client.Client.ReceiveAsync(resbuf, 0, resbuf.Length, SocketFlags.None).Cancelify(cancellationToken);
                                try { _parent._state.MiscThread.Check(); }
                                catch (Exception ex) { Log.WriteException($"check thread after cancelify 6:", ex); }

                                if (_seq != seq) return;
                                if (l6 != resbuf.Length) throw new Exception($"incomplete receive");

                                int rpos = 0;
                                // ReadFixedLong reads the 8 bytes from position 0, advancing rpos.
                                var from_seq = RemotingUtils.ReadFixedLong(resbuf, ref rpos);

                                _state = InitConnectionState.Ready;
                                _parent.NotifyResumed(this, from_seq);
                            }
                            else throw new InvalidOperationException($"got {res} instead of RES_RESUME_ACK_*");
                        }
                        else
                        {
                            // With no frozen client a plain REQ_INIT is sent and the reply must be
                            // RES_INIT_ACK.
                            Log.WriteDebug($"sending init request");
                            _state = InitConnectionState.Init;
                            var initreq = InitProtocolV2.Pack(InitProtocolV2.REQ_INIT);
                            var l3 = await _client.Client.SendAsync(initreq, 0, initreq.Length, SocketFlags.None).Cancelify(cancellationToken);
                            try { _parent._state.MiscThread.Check(); }
                            catch (Exception ex) { Log.WriteException($"check thread after cancelify 7:", ex); }
                            if (_seq != seq) return;
                            if (l3 != initreq.Length) throw new Exception($"incomplete send");

                            // get rid of this sucker, we dont need it anymore
                            initreq = null;

                            Log.WriteDebug($"awaiting init response");

                            var l4 = await _client.Client.ReceiveAsync(header, 0, header.Length, SocketFlags.None).Cancelify(cancellationToken);
                            try { _parent._state.MiscThread.Check(); }
                            catch (Exception ex) { Log.WriteException($"check thread after cancelify 8:", ex); }
                            if (_seq != seq) return;
                            if (l4 != header.Length) throw new Exception($"incomplete receive");

                            Log.WriteDebug($"validating header");
                            var initres = InitProtocolV2.ValidateHeader(header);
                            if (initres != InitProtocolV2.RES_INIT_ACK)
                                throw new InvalidOperationException($"got {initres} instead of RES_INIT_ACK");

                            // re-init :>
                            var body = new byte[16];

                            // The acknowledgement is followed by a 16-byte session id that the
                            // parent stores for later resume requests.
                            var l5 = await _client.Client.ReceiveAsync(body, 0, body.Length, SocketFlags.None).Cancelify(cancellationToken);
                            try { _parent._state.MiscThread.Check(); }
                            catch (Exception ex) { Log.WriteException($"check thread after cancelify 9:", ex); }
                            if (_seq != seq) return;
                            if (l5 != body.Length) throw new Exception($"incomplete receive");

                            var uuid = new Guid(body);

                            _state = InitConnectionState.Ready;
                            _parent.NotifyInited(this, uuid);
                        }
                    }
                    finally
                    {
                        // The lock is released on every path out of the exchange, including early
                        // returns and exceptions.
                        _parent.UnlockResume();
                    }
                }
                catch (Exception ex)
                {
                    // Failures of an attempt that was already aborted or consumed are ignored,
                    // leaving the state set by whoever replaced it.
                    if (_seq != seq) return;

                    if (ex is SocketException || ex is IOException) Log.WriteDebug($"{_state} failed: {ex.Message}");
                    else Log.WriteDebug($"{_state} failed: {ex}");

                    // Cleanup closes the socket and bumps the sequence; the Failed state lets the
                    // next heartbeat start another attempt.
                    Cleanup();
                    _state = InitConnectionState.Failed;
                }
            }

            /// <summary>
            /// Transfers the socket to the parent and returns the record it was made for; bumping
            /// the sequence and going Idle means a later Abort does not close the handed-over
            /// socket.
            /// </summary>
            public (BrokerDiscoveryData parent, TcpClient client) Consume()
            {
                _parent._state.MiscThread.Check();
                if (_state != InitConnectionState.Ready) throw new InvalidOperationException("can't consume non-ready initconnection");
                var cln = _client!;
                _client = null;
                ++_seq;
                _state = InitConnectionState.Idle;
                return (_data, cln);
            }

            /// <summary>
            /// Cancels the pending operations, closes the socket and bumps the sequence, but only
            /// when a socket exists.
            /// </summary>
            private void Cleanup()
            {
                _parent._state.MiscThread.Check();
                if (_client != null)
                {
                    Log.WriteDebug("aborting connection");
                    _connectCts?.Cancel();
                    _client?.Close();
                    _client = null;
                    _connectCts = null;
                    ++_seq;
                }
            }

            /// <summary>
            /// An Idle connection has nothing to abort; any other state is cleaned up and reset to
            /// Idle so a later Connect can run.
            /// </summary>
            public void Abort()
            {
                _parent._state.MiscThread.Check();
                if (_state == InitConnectionState.Idle) return;
                Cleanup();
                _state = InitConnectionState.Idle;
            }

            public override string ToString() => $"{nameof(InitConnection)}[{_data.Name}@{_data.Address}:{_data.TcpPortV2}, state={_state}]";

            /// <summary>
            /// Disposing only aborts, so a connection already consumed keeps its socket with the
            /// parent.
            /// </summary>
            public void Dispose() {
                Log.WriteTrace("disposed");
                Abort();
            }
        }
    }
}
