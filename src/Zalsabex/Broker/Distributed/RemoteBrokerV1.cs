/*
 * Tracks one broker found by network discovery and keeps a remoting connection to it alive. The
 * constructor copies the discovery data and calls _Connect, and Update merges later discovery
 * data, reconnecting when the address or ports change or when the last cycle ended in
 * ConnectionFailed. _Connect opens a TcpClient, and _ConnectOnce races a 5000 ms timer against
 * BeginConnect; on success _Authenticate sends a ConnectRequest, ev_connectresponse checks the
 * broker id and fetches the broker service, and _ChangeStatus publishes each status through events
 * and the device map. Failed attempts retry with a doubling delay, and dropped connections feed a
 * short-connection counter that can pause reconnecting. The current _tcpclient acts as a token
 * that delayed callbacks compare against to drop stale results.
 */
using Base;
using Eldelin;
using Eldelin.Broker;
using Zalsabex.Broker.Api;
using DeviceClass = Zalsabex.Broker.Api.DeviceClass;
using Zalsabex.Broker.Remoting;
using Messaging;
using Eldelin.Msg.DistributedBroker;
using System;
using System.Net;
using System.Net.Sockets;

using Zalsabex.Concurrency;
using Zalsabex.Logging;
using Zalsabex;
using Zalsabex.BitsManagement;
using System;

namespace Zalsabex.Broker.Distributed;

/// <summary>
/// Provides information about an broker on the network and maintains a connection to it.
/// </summary>
public class RemoteBrokerV1 :
    SharedObject<RemoteBrokerV1, MiscThread>,
    Zalsabex.Broker.Api.RemoteBroker,
    IDisposable,
    IRemoteBroker
{
    /// <summary>
    /// Milliseconds before the second attempt of a cycle, and the pause before reconnecting after a
    /// dropped connection; _RetryConnectionIfNeeded doubles the delay after each failure, giving
    /// waits of 500, 1000, 2000, 4000 and 8000 ms.
    /// </summary>
    private const int FirstConnectDelay = 500;
    /// <summary>
    /// _connectiter starts at 1, so a cycle makes at most six attempts before it stops retrying.
    /// </summary>
    private const int MaxConnectIter = 6;
    /// <summary>
    /// In _OnFailedConnection, a connection that drops less than this many milliseconds after the
    /// socket connected counts as short.
    /// </summary>
    private const int ShortConnectionThreshold = 8000;
    /// <summary>
    /// Once this many short connections happen in a row, _Connect stops connecting and waits before
    /// trying again.
    /// </summary>
    private const int MaxConsecutiveShortConnections = 5;
    private const int ShortConnectionBanDelay = 120000;

    private readonly Logger Log = new(
        "remoting/remotebrokerv1",
        "remotingdebug",
        Bits.Gate("zalsabex.broker.remoting_debug"));

    /// <summary>
    /// Supplies this client's own broker id and machine name for the ConnectRequest.
    /// </summary>
    private readonly State _state;
    /// <summary>
    /// Set by Dispose; timers and posted callbacks check it so pending work stops after disposal.
    /// </summary>
    private bool _isdisposed;
    /// <summary>
    /// 1-based attempt number within the current connect cycle, compared with MaxConnectIter.
    /// </summary>
    private int _connectiter;
    /// <summary>
    /// Delay in ms that the next retry timer waits.
    /// </summary>
    private int _connectdelay;
    /// <summary>
    /// Set when the socket connects; _OnFailedConnection measures the connection's lifetime from
    /// it.
    /// </summary>
    private DateTime _connecttime;
    /// <summary>
    /// Consecutive short connections; reset to 0 by a long-lived connection or after the pause in
    /// _Connect.
    /// </summary>
    private int _shortconnectioncount;
    /// <summary>
    /// Remoting client for the current socket; assigned when the socket connects and cleared by the
    /// next _Connect.
    /// </summary>
    private RemotingClient? _client;
    /// <summary>
    /// Set only after the ConnectResponse id check and GetService both succeed.
    /// </summary>
    private Broker.Api.Broker? _broker;
    private RemoteUpdates? _remoteupdates;
    /// <summary>
    /// Identity of the current attempt: callbacks capture the client they started with and do
    /// nothing when it no longer equals this field.
    /// </summary>
    private TcpClient? _tcpclient;
    private RemotingClientContext _remotingclientcx;
    private IClientSessionStore _sessionstore;

    public Guid BrokerId { get; set; }
    public string? UserId { get; set; }
    public string? Name { get; set; }
    public string? ProtocolVersion { get; set; }
    public string? ProtocolHash { get; set; }
    public DeviceType DeviceType { get; set; }
    public DeviceClass DeviceClass { get; set; }
    public IPAddress? Address { get; set; }
    public int TcpPort { get; set; }
    public int HttpPort { get; set; }
    public bool IsDev { get; set; }
    public ConnectionStatus ConnectionStatus { get; private set; }
    public Zalsabex.Broker.Api.InvalidVersionReason InvalidVersionReason { get; private set; }
    public DateTime LastSeen { get; set; }

    /// <summary>
    /// Indicates if we are connected to the broker. This just indicates the socket
    /// level connection. It is possible to be connected but have an invalid version.
    /// </summary>
    public bool IsConnected => Read(self => (self._client != null) && (self._broker != null));

    /// <summary>
    /// Returns a messaging client that can be use to query the server about help messages.
    /// </summary>
    public IMessageClient? Message => Read(self => self._client);

    /// <summary>
    /// Gets the broker we are connected to.
    /// </summary>
    public Broker.Api.Broker? Broker => Read(self => self._broker);

    /// <summary>
    /// Connect this broker to updates processing.
    /// </summary>
    public Api.Updates? Updates => Read(self => self._remoteupdates);

    /// <summary>
    /// Base URL for this broker for using with the restful APIs.
    /// </summary>
    public string BaseUrl => "http://" + AddressString + ":" + HttpPort;

    public string? DisplayVersion { get; set; }
    public string? OSVersion { get; set; }
    public string? BranchName { get; private set; }
    public bool IsInternetDiscovery { get; set; }

    public bool IsResumingConnection { get; } = false;

    public void DisableResumeOnNextDisconnect()
    {
    }

    /// <summary>
    /// Keyed by broker id and reason and consulted before logging an InvalidVersionResponse; being
    /// static, it is shared by all instances.
    /// </summary>
    private static readonly WarnOncePerKey<(Guid, Eldelin.Msg.DistributedBroker.InvalidVersionReason?)> _invalidversion_warned = new(256);

    /// <summary>
    /// Copies every field from the discovery data as given and starts connecting at once; unlike
    /// Update it does not map this machine's own addresses to loopback, so for a local broker the
    /// first Update sees a changed address and reconnects.
    /// </summary>
    internal RemoteBrokerV1(State state, RemotingClientContext remotingclientcx, IClientSessionStore sessionstore, BrokerDiscoveryData data)
    {
        Name = data.Name;
        _state = state;
        _remotingclientcx = remotingclientcx;
        _sessionstore = sessionstore;

        Address = data.Address;
        BrokerId = data.UniqueId;
        ProtocolVersion = data.ProtocolVersion;
        ProtocolHash = data.ProtocolHash;
        TcpPort = data.TcpPort;
        HttpPort = data.HttpPort;
        DeviceType = data.DeviceType;
        DeviceClass = data.DeviceClass;
        IsDev = data.IsDev;
        LastSeen = RealTime.UtcNow;
        DisplayVersion = data.DisplayVersion;
        OSVersion = data.OSVersion;
        UserId = data.UserId;
        IsInternetDiscovery = data.IsInternetDiscovery;

        _Connect();
    }

    /// <summary>
    /// Merges fresh discovery data for the same broker: it refreshes LastSeen, overwrites all
    /// fields and raises Changed when anything differs, and reconnects only when needed.
    /// </summary>
    public void Update(BrokerDiscoveryData data)
    {
        string name = data.Name;
        IPAddress address = data.Address;
        Guid uniqueid = data.UniqueId;
        var protocolversion = data.ProtocolVersion;
        var protocolhash = data.ProtocolHash;
        var tcpport = data.TcpPort;
        var httpport = data.HttpPort;
        var devictype = data.DeviceType;
        var deviceclass = data.DeviceClass;
        var isdev = data.IsDev;
        var displayversion = data.DisplayVersion;
        var osversion = data.OSVersion;
        var userid = data.UserId;
        var isInternetDiscovery = data.IsInternetDiscovery;

        if (isInternetDiscovery && !this.IsInternetDiscovery)
        {
            // Ignore Internet discovery data for a local broker; they would be the same anyway.
            return;
        }

        // Updating attributes that don't require the connection to reset
        LastSeen = RealTime.UtcNow;

        // Discovery data naming one of this machine's own addresses is rewritten to loopback
        // before comparing, so a broker on this host is reached through the loopback address and
        // repeated announcements compare equal.
        if (System.Linq.Enumerable.Contains(Eldelin.IPAddresses.GetAll(), address))
        {
            address = IPAddress.Loopback;
        }

        // Every stored field except LastSeen takes part; any difference makes the data count as
        // changed.
        bool unchanged =
            object.Equals(address, Address)
                && name == Name
                && uniqueid == BrokerId
                && protocolversion == ProtocolVersion
                && protocolhash == ProtocolHash
                && tcpport == TcpPort
                && httpport == HttpPort
                && devictype == DeviceType
                && deviceclass == DeviceClass
                && isdev == IsDev
                && displayversion == DisplayVersion
                && osversion == OSVersion
                && userid == UserId
                && isInternetDiscovery == IsInternetDiscovery;

        // Unchanged data reconnects only after a cycle has ended in ConnectionFailed, which is how
        // a broker that exhausted MaxConnectIter gets retried. Changed data reconnects only if the
        // address, TCP port or HTTP port differs; for example, a new Name alone updates the fields
        // and raises Changed but keeps the connection.
        bool needsconnect =
            unchanged
                ? ConnectionStatus == ConnectionStatus.ConnectionFailed
                : (!object.Equals(address, Address)
                || tcpport != TcpPort
                || httpport != HttpPort);
        
        if (!unchanged)
        {
            WriteBarrier();
            
            // Update values that require us to reset connection
            Name = name;
            Address = address;
            BrokerId = uniqueid;
            ProtocolVersion = protocolversion;
            ProtocolHash = protocolhash;
            TcpPort = tcpport;
            HttpPort = httpport;
            DeviceType = devictype;
            DeviceClass = deviceclass;
            IsDev = isdev;
            DisplayVersion = displayversion;
            OSVersion = osversion;
            UserId = userid;
            IsInternetDiscovery = isInternetDiscovery;

            // Let the UI update mDNS stuff before firing off a bunch of connections
            FireEvent(ChangedEvent, h => h(this));
        }

        if (needsconnect)
        {
            _Connect();
        }
    }

    private static Concurrency.Event<System.Action<Zalsabex.Broker.Api.RemoteBroker>> ForceBrokerLostEvent = new();
    private static Concurrency.Event<System.Action<Zalsabex.Broker.Api.RemoteBroker>> StaleDiscoveryDataEvent = new();
    private static Concurrency.Event<System.Action<Zalsabex.Broker.Api.RemoteBroker>> ChangedEvent = new();
    private static Concurrency.Event<System.Action<Zalsabex.Broker.Api.RemoteBroker, ConnectionStatus, ConnectionStatus>> ConnectionStatusChangedEvent = new();

    public event System.Action<Zalsabex.Broker.Api.RemoteBroker> ForceBrokerLost
    {
        add => AddHandler(ForceBrokerLostEvent, value);
        remove => RemoveHandler(ForceBrokerLostEvent, value);
    }

    public event System.Action<Zalsabex.Broker.Api.RemoteBroker> StaleDiscoveryData
    {
        add => AddHandler(StaleDiscoveryDataEvent, value);
        remove => RemoveHandler(StaleDiscoveryDataEvent, value);
    }

    public event System.Action<Zalsabex.Broker.Api.RemoteBroker> Changed
    {
        add => AddHandler(ChangedEvent, value);
        remove => RemoveHandler(ChangedEvent, value);
    }

    public event System.Action<Zalsabex.Broker.Api.RemoteBroker, ConnectionStatus, ConnectionStatus> ConnectionStatusChanged
    {
        add => AddHandler(ConnectionStatusChangedEvent, value);
        remove => RemoveHandler(ConnectionStatusChangedEvent, value);
    }

    /// <summary>
    /// Raises ForceBrokerLost for its subscribers.
    /// </summary>
    private void OnForceBrokerLost(int step)
    {
        FireEvent(ForceBrokerLostEvent, h => h(this));
    }

    /// <summary>
    /// Disposes the current remoting client and swallows any exception; it leaves _client set, so
    /// callers that need it cleared do that themselves.
    /// </summary>
    private void _Disconnect()
    {
        if (_client != null)
        {
            try
            {
                _client.Dispose();
            }
            catch { }
        }
    }

    /// <summary>
    /// Starts a fresh connect cycle: it drops the old client, creates a new TcpClient so stale
    /// callbacks from the previous one are ignored, and clears the client, broker and updates
    /// objects before _ConnectOnce. After Dispose it does nothing.
    /// </summary>
    private void _Connect()
    {
        if (_isdisposed)
        {
            return;
        }

        WriteBarrier();     // Stop other connection attempts
        _Disconnect();

        // Counters reset only when the last connection was not short; after a short one, the
        // attempt number and doubled delay carry over from the earlier cycle, so fewer retries
        // remain.
        if (_shortconnectioncount == 0)
        {
            _connectiter = 1;
            _connectdelay = FirstConnectDelay;
        }

        // Example: a broker that drops every connection after about 2 s raises the count to 5 on
        // the fifth drop, and the following _Connect takes the else branch.
        if (_shortconnectioncount < MaxConsecutiveShortConnections)
        {
            _tcpclient = new TcpClient(Address.AddressFamily);
            _client = null;
            _broker = null;
            _remoteupdates = null;
            _ConnectOnce(_tcpclient);
        }
        else
        {
            Log.WriteWarning("ignoring " + Name + " (" + BrokerId + ")" +
                " @ " + Address + ":" + TcpPort +
                " after " + _shortconnectioncount + " consecutive short connections");

            _client = null;
            _broker = null;
            _remoteupdates = null;
            // NotConnected rather than ConnectionFailed keeps Update from reconnecting on
            // unchanged data during the pause.
            _ChangeStatus(ConnectionStatus.NotConnected);

            // After 120000 ms the counter is cleared, so the next _Connect starts a full cycle
            // with fresh counters.
            CallingThread.Current.AddOneShotTimer(120000, ()=> {
                if (_isdisposed)
                {
                    return;
                }

                _shortconnectioncount = 0;
                _Connect();
            });
        }
    }

    /**
     * Implementation detail for connection. Allows us to retry after connect timeouts and errors.
     **/
    private void _ConnectOnce(TcpClient tcpclient)
    {
        _ChangeStatus(ConnectionStatus.Connecting);
        Log.WriteTrace("connecting to " + Name + " (" + BrokerId + ")" +
            " @ " + Address + ":" + TcpPort + " (attempt " + _connectiter + "/" + MaxConnectIter + ")");

        // Shared by the timeout timer and both connect callbacks; whichever sets it first decides
        // the attempt's outcome, and the others return.
        bool connect_finished = false;

        // Connect timeout of 5000 ms; it runs _RetryConnectionIfNeeded without closing the socket,
        // which the retry timer closes before it opens a new one.
        CallingThread.Current.AddOneShotTimer(5000, () =>
        {
            if (connect_finished)
            {
                return;
            }

            // A newer attempt or Dispose makes this timer irrelevant.
            if (_isdisposed || _tcpclient != tcpclient)
            {
                return;
            }

            connect_finished = true;

            Log.WriteTrace("connect timeout");
            _RetryConnectionIfNeeded(tcpclient);
        });

        // The completion callback may run on a thread-pool thread, so only EndConnect and creating
        // the RemotingClient happen here; state changes are handed to Post.
        tcpclient.BeginConnect(Address, TcpPort, (ar) =>
        {
            try
            {
                tcpclient.EndConnect(ar);

                // The client wraps the connected socket; if the attempt turns out to be stale
                // below, it is disposed instead of kept.
                RemotingClient client = new RemotingClient(_remotingclientcx, _sessionstore, tcpclient.Client);
                RemotingTypeHelper.Register(client);

                Post(() => {

                    if (connect_finished)
                    {
                        return;
                    }

                    connect_finished = true;

                    // The socket connected but belongs to an abandoned attempt, so the new client
                    // is disposed rather than kept.
                    if (_isdisposed || _tcpclient != tcpclient)
                    {
                        try
                        {
                            client.Dispose();
                        }
                        catch {}
                        return;
                    }

                    WriteBarrier();

                    // The lifetime clock starts at socket connect, so time spent authenticating
                    // counts toward the short-connection threshold.
                    _connecttime = RealTime.UtcNow;
                    _client = client;
                    _remoteupdates = new RemoteUpdates(_client);
                    // Subscribed before authentication, so a drop during the handshake also
                    // reaches _OnFailedConnection.
                    _client.ConnectionFailed += ev_connectionfailed;

                    _Authenticate(tcpclient);
                });
            }
            catch (Exception e)
            {
                // EndConnect failures, such as a refused connection, land here and go through the
                // same retry path as a timeout.
                Post(() =>
                {
                    if (connect_finished)
                    {
                        return;
                    }

                    connect_finished = true;

                    if (_isdisposed || _tcpclient != tcpclient)
                    {
                        return;
                    }

                    Log.WriteTrace("connect error: " + e.Message);
                    _RetryConnectionIfNeeded(tcpclient);
                });
            }
        }, null);
    }

    /// <summary>
    /// Once the connection is on its way, this will handle the steps needed
    /// to connect and validate the version.
    /// </summary>
    private void _Authenticate(TcpClient tcpclient)
    {
        _ChangeStatus(ConnectionStatus.Authenticating);

        Log.WriteDebug("auth with " + Name + " (" + BrokerId + "): " +
            "Attempting to authenticate with no PIN");

        // Use a request message to verify version and try to get authentication without PIN,
        // implicitly done if everything works OK.
        _client!.SendRequest(new ConnectRequest
        {
            ClientBrokerId = _state.Config.UniqueId,
            ClientBrokerName = _state.Settings.MachineName,
            ProtocolVersion = Constants.ProtocolVersion,
            ProtocolHash = Constants.ProtocolHash,
            ClientBranch = Eldelin.Debug.Version.Branch
        }, (m, isf) =>
        {
            // The same callback keeps receiving later messages for this request, which
            // ev_connectresponse handles, so each one is checked against the current attempt.
            if (_isdisposed || _tcpclient != tcpclient)
            {
                return;
            }

            // A version mismatch stops the handshake: the socket is left open, no broker service
            // is fetched and no retry is scheduled.
            if (m is InvalidVersionResponse ivr)
            {
                if (_invalidversion_warned.ShouldWarn((BrokerId, ivr.Reason)))
                {
                    Log.WriteWarning(
                        $"Invalid Version: {ivr.Reason} -- server branch '{ivr.ServerBranch}' " +
                        $"protocol {ivr.ProtocolVersion}/{ivr.ProtocolHash}, ours {Constants.ProtocolVersion}/{Constants.ProtocolHash}. " +
                        $"StrictVersionChecking={Constants.StrictVersionChecking} (-nonstrict relaxes the hash check; " +
                        $"-nodev also clears the dev/prod discovery split).");
                }

                // Only InvalidProtocol maps to IncompatibleProtocol; every other reason, including
                // a null one, is reported as IncompatibleBranch.
                if (ivr.Reason is Eldelin.Msg.DistributedBroker.InvalidVersionReason.InvalidProtocol)
                {
                    InvalidVersionReason = Zalsabex.Broker.Api.InvalidVersionReason.IncompatibleProtocol;
                }
                else
                {
                    InvalidVersionReason = Zalsabex.Broker.Api.InvalidVersionReason.IncompatibleBranch;
                }

                BranchName = ivr.ServerBranch;

                // Reason and branch are stored before the status change so ConnectionStatusChanged
                // handlers see them; _ChangeStatus keeps the reason only for InvalidVersion.
                _ChangeStatus(ConnectionStatus.InvalidVersion);
            }
            else
            {
                ev_connectresponse(tcpclient, m, isf);
            }
        });
    }

    /// <summary>
    /// Handles every message on the connect request other than a version error: the initial
    /// ConnectResponse, later update notifications and a disconnect notice.
    /// </summary>
    private void ev_connectresponse(TcpClient tcpclient, IMessage im, bool isfinal)
    {
        if (_isdisposed || _tcpclient != tcpclient)
        {
            return;
        }

        if (im is ConnectResponse connect)
        {   
            // If the broker at this address reports a different id than the discovery data, the
            // status becomes ConnectionFailed and StaleDiscoveryData is raised; no retry is
            // scheduled here.
            if (BrokerId != connect.BrokerId)
            {
                Log.WriteWarning("got unexpected brokerid {0} (expected {1}). Aborting", connect.BrokerId, BrokerId);
                _ChangeStatus(ConnectionStatus.ConnectionFailed);
                FireEvent(StaleDiscoveryDataEvent, h => h(this));
                return;
            }

            Log.WriteTrace("connected to " + Name + " (" + BrokerId + ")");

            // Captured so that a result arriving after a reconnect has replaced _client is
            // ignored.
            var client = _client;
            _client!.GetService(Constants.BrokerObject, result =>
            {
                if (client != _client)
                {
                    return;
                }

                if (result.IsSuccess)
                {
                    WriteBarrier();
                    _broker = (Zalsabex.Broker.Api.Broker)result.Value;
                    _ChangeStatus(ConnectionStatus.Connected);
                }
                else
                {
                    // Either way the status becomes ConnectionFailed, which lets a later unchanged
                    // Update start a new cycle.
                    if (result.Status != Status.NetworkError)
                    {
                        Log.WriteWarning("Failed getting broker object: " + result);
                    }

                    _ChangeStatus(ConnectionStatus.ConnectionFailed);
                }
            });
        }
        else if (im is UpdatesChangedResponse)
        {
            // Update notices that arrive after _Connect has cleared the client are dropped.
            if (_client == null)
            {
                return;
            }

            if (_remoteupdates != null)
            {
                _remoteupdates.NotifyChanged((UpdatesChangedResponse)im);
            }
        }
        else if (im is DisconnectedResponse)
        {
            // Lost connection or other error. Try again.
            _Connect();
        }
    }

    /// <summary>
    /// Publishes a status change: it mirrors the status into the device map, clears
    /// InvalidVersionReason unless the new status is InvalidVersion, stores the status, then raises
    /// ConnectionStatusChanged and Changed. Setting the current status again does nothing, so no
    /// event fires.
    /// </summary>
    private void _ChangeStatus(ConnectionStatus newstatus)
    {
        var oldstatus = ConnectionStatus;

        if (oldstatus == newstatus)
        {
            return;
        }

        // Connected adds a broker entry keyed by BrokerId with name, versions and address; every
        // other status removes the "broker/" entry for this id.
        if (newstatus == ConnectionStatus.Connected)
        {
            DeviceMap.Instance.ChangeNeighborhood(null, null, null, new DeviceMap.Device { Type = "broker", Id = BrokerId.ToString(), Information = new JDictionary {
                { "name", Name },
                { "protocol_version", ProtocolVersion },
                { "protocol_hash", ProtocolHash },
                { "role", "server" },
                { "ips", new JList { Address.ToString() } },
                { "version", DisplayVersion },
                { "os_version", OSVersion },
            }});
        }
        else
        {
            // Make sure we remove this guy from the device map
            DeviceMap.Instance.ChangeNeighborhood ( null, null, null, null, "broker/" + BrokerId);
        }

        // Reset automatically if the broker changes state.
        if (newstatus != ConnectionStatus.InvalidVersion)
        {
            InvalidVersionReason = Zalsabex.Broker.Api.InvalidVersionReason.None;
        }
        
        ConnectionStatus = newstatus;
        FireEvent(ConnectionStatusChangedEvent, h => h(this, oldstatus, newstatus));
        FireEvent(ChangedEvent, h => h(this));
    }

    /// <summary>
    /// Treats a write failure like a dropped connection but restarts at once through _Connect,
    /// without touching the short-connection count.
    /// </summary>
    private void ev_writefailure(TcpClient client, Exception e)
    {
        Log.WriteWarning("write failure: " + e.Message);
        _Connect();
    }

    /// <summary>
    /// Marks the attempt failed and schedules the cycle's next attempt after _connectdelay. Worked
    /// example: attempts 1 to 6 are separated by waits of 500, 1000, 2000, 4000 and 8000 ms, and
    /// the sixth failure hits the MaxConnectIter check.
    /// </summary>
    private void _RetryConnectionIfNeeded(TcpClient tcpclient)
    {
        _ChangeStatus(ConnectionStatus.ConnectionFailed);

        // Reaching MaxConnectIter stops retrying for good; only a later Update with unchanged data
        // while ConnectionFailed, or a dropped connection, starts a new cycle through _Connect.
        if (_connectiter == MaxConnectIter)
        {
            _ChangeStatus(ConnectionStatus.ConnectionFailed);
            _Disconnect(); // Isn't strictly needed, but let's be clean anyway.
            return;
        }

        CallingThread.Current.AddOneShotTimer(_connectdelay, () =>
        {
            // Here, mean that the tcpclient might have already been replaced by a new connection
            // attempt, or disconnected, and we don't want to retry any more.
            if (_isdisposed || _tcpclient != tcpclient)
            {
                return;
            }

            // The old socket is closed here, so a timed-out connect is only torn down when its
            // retry fires.
            if (_tcpclient != null)
            {
                _tcpclient.Close();
            }
            // The new TcpClient also becomes the identity token that later callbacks compare
            // against.
            _tcpclient = tcpclient = new TcpClient(Address.AddressFamily);

            _ConnectOnce(tcpclient);
        });

        // These run after the timer is scheduled, so the timer above uses the delay from before
        // the doubling.
        ++_connectiter;
        _connectdelay *= 2;
    }

    // A ConnectionFailed event handler. This can be real, or may indicate that the app has lost connection, even if this
    // broker is still alive on the network.
    private void _OnFailedConnection()
    {
        Log.WriteTrace("Connection dropped: " + Name + " (" + BrokerId + ")" +
            " @ " + Address + ":" + TcpPort);

        // Example: a drop 3000 ms after connect counts as short, while one after 10000 ms resets
        // the count, so only consecutive short connections add up.
        var connectduration = (RealTime.UtcNow - _connecttime).TotalMilliseconds;
        if (connectduration < ShortConnectionThreshold)
        {
            ++_shortconnectioncount;
            Log.WriteWarning("connection lasted only {0}ms--not good.", connectduration);
        }
        else
        {
            _shortconnectioncount = 0;
        }

        // Reconnects after FirstConnectDelay; _Connect then either starts a cycle or, at
        // MaxConsecutiveShortConnections, pauses.
        CallingThread.Current.AddOneShotTimer(FirstConnectDelay, () =>
        {
            _Connect();
        });
    }

    /// <summary>
    /// Runs for the client's ConnectionFailed event and hands the work to Post; failures from a
    /// client that _Connect has already replaced are ignored.
    /// </summary>
    private void ev_connectionfailed(RemotingBaseProtocol client)
    {
        Post(() =>
        {
            if (client != _client)
            {
                return;
            }

            _OnFailedConnection();
        });
    }

    /// <summary>
    /// Checks to see if the remote broker information is
    /// about the same machine. This examines the UniqueId
    /// as well as the IP address and port.
    /// </summary>
    public bool Matches(BrokerDiscoveryData data)
    {
        // && binds tighter than ||: a matching id is enough, or else both address and TCP port
        // must match, so a broker with a new id at the same address and port still matches.
        return BrokerId == data.UniqueId || Address.Equals(data.Address) && TcpPort.Equals(data.TcpPort);
    }

    public void Dispose()
    {
        // Setting the flag first makes pending timers and callbacks return instead of
        // reconnecting.
        _isdisposed = true;
        _Disconnect();
    }

    /// <summary>
    /// Explicit interface members; most read through Read, while BrokerId and Name return the
    /// properties directly.
    /// </summary>
    Guid Zalsabex.Broker.Api.RemoteBroker.BrokerId => BrokerId;

    string? Zalsabex.Broker.Api.RemoteBroker.Name => Name;

    DeviceType Zalsabex.Broker.Api.RemoteBroker.DeviceType => Read(self => self.DeviceType);

    DeviceClass Zalsabex.Broker.Api.RemoteBroker.DeviceClass => Read(self => self.DeviceClass);

    ConnectionStatus Zalsabex.Broker.Api.RemoteBroker.ConnectionStatus => Read(self => self.ConnectionStatus);

    IMessageClient? Zalsabex.Broker.Api.RemoteBroker.Message => Read(self => self._client);

    string Zalsabex.Broker.Api.RemoteBroker.IPAddress => Read(self => self.Address!.ToString());

    DateTime Zalsabex.Broker.Api.RemoteBroker.LastSeen => Read(self => self.LastSeen);

    bool Zalsabex.Broker.Api.RemoteBroker.IsDev => Read(self => self.IsDev);

    string Zalsabex.Broker.Api.RemoteBroker.ProtocolVersion => Read(self => self.ProtocolVersion!);

    string Zalsabex.Broker.Api.RemoteBroker.ProtocolHash => Read(self => self.ProtocolHash!);

    string Zalsabex.Broker.Api.RemoteBroker.BaseUrl => Read(self => self.BaseUrl);

    string Zalsabex.Broker.Api.RemoteBroker.IPAddressForUrl => Read(self => self.AddressString);

    private string AddressString => Address!.AddressFamily == AddressFamily.InterNetworkV6 ? "[" + Address + "]" : Address!.ToString();

    string Zalsabex.Broker.Api.RemoteBroker.GetImageUrl(string key, string ext) => "http://" + AddressString + ":" + HttpPort + "/image/" + key + ext;

    string Zalsabex.Broker.Api.RemoteBroker.GetTempImageUrl(string tempkey, string ext) => "http://" + AddressString + ":" + HttpPort + "/tempimage/" + tempkey + ext;

    string Zalsabex.Broker.Api.RemoteBroker.GetAuxFileUrl(AuxFile auxfile, int? imagescale)
    {
        string url = "http://" + AddressString + ":" + HttpPort + "/auxfile/" + auxfile.AuxFileId;

        if (imagescale.HasValue)
        {
            url += "?scale=" + imagescale + "sq";
        }

        return url;
    }
}
