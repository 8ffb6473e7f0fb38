/*
 * Serves one accepted socket from a client broker under the V2 remoting protocol, carrying a
 * session id and client unique id set by the caller. Like V1, it brackets each remoted call with
 * State access, forwards mutated objects to NotifyStateChange and tears down when its accessor
 * goes stale. It also runs a dead-peer watchdog: every read restarts a stopwatch, and a periodic
 * timer hard-fails the connection once silence exceeds a bit-controlled timeout. The
 * ConnectRequest check adds a blocked-branch list. Failures, protocol violations and stale
 * accessors all detach the socket with SetSocket(null) before Dispose, which stops the timer,
 * unsubscribes and prunes the DeviceMap entry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using Base;
using MessagePack;
using Zalsabex.BitsManagement;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Broker.Remoting;
using static Zalsabex.CallingThread;
using Zalsabex.Concurrency;
using Zalsabex.Logging;
using Zalsabex.Storage;
using Eldelin;
using IServerConnection = Eldelin.Broker.Distributed.IServerConnection;
using Eldelin.Msg.Common;
using Debug = Eldelin.Debug;
using Messaging;
using Eldelin.Msg.DistributedBroker;

namespace Zalsabex.Broker.Distributed
{
    /// <summary>
    /// Paired with <see cref="ClientConnection"/>.
    /// </summary>
    public class ServerConnectionV2 : RemotingServerV2, IServerConnection, IRemotingContext
    {
        private readonly Broker.State _state;
        private readonly Server  _server;
        /// <summary>
        /// Context of the latest ConnectRequest, whether accepted or rejected. SendUpdateInfo is
        /// silent while it is null.
        /// </summary>
        private IRequestContext  _connectcx;
        /// <summary>
        /// Cached from the socket at construction; logs, RemoteEndPoint and the DeviceMap entry use
        /// this value.
        /// </summary>
        private EndPoint         _remoteep;

        /// <summary>
        /// Stays Guid.Empty unless a ConnectRequest is accepted; Dispose prunes the DeviceMap only
        /// when it is set.
        /// </summary>
        internal Guid   ClientBrokerId { get; set; }
        internal bool   IsAuthenticated { get; set; }

        /// <summary>
        /// Unlike V1, both ids are fixed at construction from the values the creator passes in.
        /// </summary>
        public Guid?    SessionId { get; }
        public Guid     ClientUniqueId { get; }

        private readonly Logger Log = new Logger("remoting/serverconnectionv2",
                                                 "remotingdebug",
                                                 Bits.Gate("zalsabex.broker.remoting_debug"));

        /// <summary>
        /// Per-socket keepalive watchdog. Every inbound message calls _recv_sw.Restart (see OnReadSomething);
        /// a peer that vanishes without a TCP close leaves the socket looking alive, and nothing would
        /// otherwise tear this connection down - stranding its session. After
        /// zalsabex.broker.remoting.server_dead_peer_timeout_ms of silence (default 30s), the connection is
        /// hard-reaped.
        /// </summary>
        private const int c_dead_peer_check_ms = 5000;

        /// <summary>
        /// Started at construction, so a peer that never sends anything is also measured from the
        /// moment the connection was made.
        /// </summary>
        private readonly Stopwatch _recv_sw = Stopwatch.StartNew();
        /// <summary>
        /// Owns the periodic reaper timer. Its disposed state tells the timer callback to stop.
        /// </summary>
        private readonly TimerOwner _reaper = new TimerOwner();

        /// <summary>
        /// latency_cb goes straight to the base class; this class never calls it.
        /// </summary>
        public ServerConnectionV2( Broker.State state, Socket socket, Server server, Guid sessionid, Guid clientuniqueid, Action<long,string> latency_cb )
        : base( socket, latency_cb )
        {
            _state = state;
            _server = server;
            _remoteep = socket.RemoteEndPoint;
            SessionId = sessionid;
            ClientUniqueId = clientuniqueid;

            Log.WriteInfo( "Client connected: " + _remoteep );

            Initialize();

            // Dispose unsubscribes under the same IsSupported check.
            if( Zalsabex.Updates.Instance.IsSupported )
                Zalsabex.Updates.Instance.Changed += ev_updates_changed;
        }

        private void ev_updates_changed( Zalsabex.Updates updates )
        {
            SendUpdateInfo();
        }

        /// <summary>
        /// Pushes the current Updates snapshot to the client. WasJustUpdated and HasChangeLog are
        /// always false.
        /// </summary>
        private void SendUpdateInfo()
        {
            if( _connectcx != null )
            {
                _connectcx.SendResponse
                ( new UpdatesChangedResponse
                    {
                        IsSupported         = Zalsabex.Updates.Instance.IsSupported,
                        WasJustUpdated      = false,
                        Status              = Zalsabex.Updates.Instance.Status.ToString(),
                        HasChangeLog        = false,
                        Progress            = Zalsabex.Updates.Instance.Progress,
                        AvailableVersion    = Zalsabex.Updates.Instance.AvailableVersion.ToMSG(),
                        CurrentVersion      = Debug.Version.ToMSG(),
                    }
                ,   false
                );
            }
        }

#region Lifecycle hooks for access control

        protected override void OnSyncInit()
        {
            // The watchdog: once the connection's state accessor goes stale, tear the TCP connection down.
            // Otherwise the connection keeps the stale accessor in its access set, keeping the broker
            // version open forever.
            int stale_teardown_started = 0;
            _state.InitAccess( "remoting:" + _remoteep?.ToString(),
                delegate
                {
                    // Only the first stale callback proceeds, so the teardown is queued at most
                    // once.
                    if( Interlocked.Exchange( ref stale_teardown_started, 1 ) != 0 )
                        return;
                    Log.WriteWarning( "connection accessor for " + _remoteep
                                      + " went stale; disposing connection to release pinned versions" );
                    // The socket is detached on the callback's thread right away. Dispose follows
                    // on a thread pool thread.
                    SetSocket( null );
                    ThreadPool.QueueUserWorkItem( delegate
                    {
                        // Exceptions are logged because nothing observes the work item; an
                        // exception escaping it would end the process.
                        try { Dispose(); }
                        catch( Exception e ) { Log.WriteException( "stale-accessor dispose", e ); }
                    } );
                } );
        }

        protected override void OnInit()
        {
            // Registers the reaper on the thread that runs OnInit, firing every 5000 ms.
            // _ReapIfDeadPeer then runs on that thread.
            _reaper.TrySetTimer( () =>
                CallingThread.Current.AddPeriodicTimer( c_dead_peer_check_ms,
                                                        _ReapIfDeadPeer,
                                                        (string)null ) );
        }

        /// <summary>
        /// Fires periodically. Returns true once the reaper has been disposed.
        /// </summary>
        private bool _ReapIfDeadPeer()
        {
            // A true return reports that the reaper is disposed; the timer stays set as long as
            // this returns false.
            if( _reaper.IsDisposed )
                return true;
            // The timeout is read on every tick, so changing the bit affects open connections
            // without a reconnect. The default is 30000 ms.
            int timeout = Bits.Get( "zalsabex.broker.remoting.server_dead_peer_timeout_ms" )
                              .GetInt( 30000 );
            // With 5000 ms ticks and a 30000 ms timeout, a peer last heard at 0 ms is reaped on
            // the first tick after 30000 ms. That is roughly between 30 and 35 s of silence.
            if( ShouldReapDeadPeer( _recv_sw.ElapsedMilliseconds, timeout, _reaper.IsDisposed ) )
            {
                Log.WriteWarning( $"no keepalive from {_remoteep} in {_recv_sw.ElapsedMilliseconds}ms; reaping dead peer to release its held session" );

                // Takes the hard failure path, which detaches the socket and disposes. On the next
                // tick the reaper is disposed and the timer reports true.
                OnConnectionFailed( true );
            }
            return false;
        }

        /// <summary>
        /// Disposal or a timeout of 0 or less always means no reaping, so a non-positive bit value
        /// turns the watchdog off. The comparison is strict: silent_ms 30000 with timeout_ms 30000
        /// gives false, and 30001 gives true.
        /// </summary>
        internal static bool ShouldReapDeadPeer( long silent_ms, int timeout_ms, bool disposed )
        {
            if( disposed )
                return false;
            if( timeout_ms <= 0 )
                return false;
            return silent_ms > timeout_ms;
        }

        /// <summary>
        /// The owner token is taken from SharedState&lt;MediaThread&gt;.CurrentOwnerToken when the
        /// property is read.
        /// </summary>
        protected override object OwnerToken => SharedState<MediaThread>.CurrentOwnerToken;

        /// <summary>
        /// Changes gathered by BeginAccess reach the client before the call runs.
        /// </summary>
        protected override void OnBeforeEntry()
        {
            List<object> mutated_objects = new List<object>();
            _state.BeginAccess( mutated_objects );
            _NotifyStateChanges( mutated_objects );
        }

        protected override void OnAfterExit()
        {
            List<object> mutated_objects = new List<object>();
            // MaybeEndAccess returns false while more changes are pending. Each batch is notified
            // and cleared so no object is resent, and the batch from the final true call is
            // notified after the loop.
            while( !_state.MaybeEndAccess( mutated_objects ) )
            {
                _NotifyStateChanges( mutated_objects );
                mutated_objects.Clear();
            }

            _NotifyStateChanges( mutated_objects );

            // don't lock out writers
            base.OnAfterExit();
        }

        /// <summary>
        /// A failing notification skips the rest of the batch. The socket is detached and the
        /// connection disposed, so the accessor is not held open by a broken client.
        /// </summary>
        private void _NotifyStateChanges( List<object> mutated_objects )
        {
            try
            {
                foreach( object changed_object in mutated_objects )
                    NotifyStateChange( changed_object );
            }
            catch( Exception ex )
            {
                Log.WriteException( "NotifyStateChange failed; breaking this connection instead of wedging its accessor", ex );
                SetSocket( null );
                Dispose();
            }
        }

        protected override void OnShutdown()
        {
            // Notify analytics that the client has disconnected.
            AnalyticsContextManager.Instance?.NotifyConnectionClosed( ConnectionIdentity.Current );

            // Access ends unconditionally even if a call was still inside, so this connection pins
            // no State versions.
            _state.EndAccessUnconditional();

            // don't want this connection to update the state and force
            // someone to wait for it
            _state.ShutdownAccess();
        }

        /// <summary>
        /// Any inbound read counts as liveness, not only dedicated keepalive messages.
        /// </summary>
        protected override void OnReadSomething()
        {
            base.OnReadSomething();
            _recv_sw.Restart();
        }

        /// <summary>
        /// Both failure kinds log and detach the socket, but only a hard failure disposes the
        /// connection. After a soft one the object stays alive until something else disposes it.
        /// </summary>
        protected override void OnConnectionFailed( bool hard )
        {
            Log.WriteInfo( "Client disconnected: " + _remoteep );

            SetSocket( null );

            base.OnConnectionFailed( hard );

            if( hard == true )
                Dispose();
        }

        /// <summary>
        /// A protocol violation always detaches and disposes, whatever was in flight.
        /// </summary>
        protected override void OnProtocolViolation()
        {
            Log.WriteInfo( "Protocol Violation: " + _remoteep );

            SetSocket( null );
            Dispose();
        }

#endregion

#region messages

        protected override void OnDispatchMessage( IRequestContext cx, IMessage m ) 
        { 
            // Each message is handled inside Post. Anything not matched below gets NotSupported
            // once authenticated and NotAuthorized before that.
            Post( ()=>
            {
                if( m is ConnectRequest )
                {
                    var request = (ConnectRequest)m;
                    JList s_supported_branches;
                    if( !Bits.Get("zalsabex.broker.core.strict_branchname_checking_list").TryGetJList( out s_supported_branches ) )
                    {
                        s_supported_branches = new JList
                        {
                            "alpha",
                            "beta",
                            "stable",
                            "production",
                            "production1x",
                            "earlyaccess"
                        };
                    }
                    // With no blocked list configured, the empty list means no branch is blocked
                    // outright.
                    JList s_blocked_branches;
                    if( !Bits.Get("zalsabex.broker.core.blocked_branchname_list").TryGetJList( out s_blocked_branches ) )
                        s_blocked_branches = new JList();

                    // Both lists are consulted only when the client names a branch that differs
                    // from this broker's, so a matching branch is never refused here.
                    if( request.ClientBranch != null && request.ClientBranch != Debug.Version.Branch )
                    {
                        // A blocked client branch is refused outright. Otherwise both branches
                        // must be in the supported list. For example, with "earlyaccess" blocked,
                        // an earlyaccess client is refused by a stable server, while a "dev"
                        // client against "stable" goes on to the protocol check.
                        if(    ((List<object>)s_blocked_branches).Contains(request.ClientBranch) == true 
                            || (    ((List<object>)s_supported_branches).Contains(request.ClientBranch) == true
                                 && ((List<object>)s_supported_branches).Contains(Debug.Version.Branch) == true  ) )
                        {
                            // The context is saved even on rejection, and the connection stays
                            // open so the client can still receive update status and request
                            // updates.
                            _connectcx = cx;
                            cx.SendResponse( new InvalidVersionResponse
                            {
                                ProtocolVersion = Constants.ProtocolVersion,
                                ProtocolHash    = Constants.ProtocolHash,
                                Reason = Eldelin.Msg.DistributedBroker.InvalidVersionReason.InvalidBranch,
                                ServerBranch = Debug.Version.Branch
                            }, false );
                            SendUpdateInfo();
                            return;
                        }
                    }

                    // The version must always match, but the hash only when StrictVersionChecking
                    // is on. This path reports InvalidProtocol.
                    if( request.ProtocolVersion != Constants.ProtocolVersion ||
                        ( Constants.StrictVersionChecking && request.ProtocolHash != Constants.ProtocolHash ) )
                    {
                        _connectcx = cx;
                        cx.SendResponse( new InvalidVersionResponse 
                        {
                            ProtocolVersion = Constants.ProtocolVersion,
                            ProtocolHash    = Constants.ProtocolHash,
                            Reason = Eldelin.Msg.DistributedBroker.InvalidVersionReason.InvalidProtocol,
                            ServerBranch = Debug.Version.Branch
                        }, false );
                        SendUpdateInfo();
                        return;
                    }

                    // Past both checks: the id and the authenticated flag are recorded before the
                    // ConnectResponse is sent.
                    ClientBrokerId = request.ClientBrokerId;
                    IsAuthenticated = true;
                    _connectcx = cx;
                    cx.SendResponse( new ConnectResponse
                    {
                        BrokerId   = _state.Config.UniqueId,
                        BrokerName = _state.Settings.ThreadSafeMachineName
                    }, false );
                    SendUpdateInfo();

                    // The "ips" entry uses the cached endpoint cast to IPEndPoint. Any other
                    // endpoint type throws InvalidCastException here.
                    JDictionary local_information = new JDictionary
                    (   "name", request.ClientBrokerName,
                        "role", "client",
                        "protocol_hash", request.ProtocolHash,
                        "protocol_version", request.ProtocolVersion,
                        "ips", new JList { ((IPEndPoint)_remoteep).Address.ToString() }
                    );
                    // IP is normally captured and this will update it
                    DeviceMap.Instance.ChangeNeighborhood( null, null, null,
                        new DeviceMap.Device
                        {
                            Type = "broker",
                            Id = ClientBrokerId.ToString(),
                            Information = local_information,
                        }, null );
                    return;
                }
                else if( m is CheckForUpdatesRequest )
                {
                    // The update-control requests need only Updates.IsSupported, not
                    // IsAuthenticated. Each replies Success after the Updates call returns.
                    if( Zalsabex.Updates.Instance.IsSupported )
                    {
                        Zalsabex.Updates.Instance.CheckForUpdates();
                        cx.SendResponse( new SuccessResponse() );
                    }
                    else
                        cx.SendResponse( new NotSupportedErrorResponse() );
                    return;
                }
                else if( m is DownloadAndInstallRequest )
                {
                    if( Zalsabex.Updates.Instance.IsSupported )
                    {
                        Zalsabex.Updates.Instance.DownloadAndInstall();
                        cx.SendResponse( new SuccessResponse() );
                    }
                    else
                        cx.SendResponse( new NotSupportedErrorResponse() );
                    return;
                }
                else if( m is DownloadAndInstallAndRelaunchRequest )
                {
                    if( Zalsabex.Updates.Instance.IsSupported )
                    {
                        Zalsabex.Updates.Instance.DownloadAndInstallAndRelaunch();
                        cx.SendResponse( new SuccessResponse() );
                    }
                    else
                        cx.SendResponse( new NotSupportedErrorResponse() );
                    return;
                }
                else if( m is RelaunchRequest )
                {
                    if( Zalsabex.Updates.Instance.IsSupported )
                    {
                        Zalsabex.Updates.Instance.Relaunch();
                        cx.SendResponse( new SuccessResponse() );
                    }
                    else
                        cx.SendResponse( new NotSupportedErrorResponse() );
                    return;
                }
                else if( m is GetChangeLogRequest )
                {
                    if( Zalsabex.Updates.Instance.IsSupported )
                    {
                        // The change log sent back is always an empty string.
                        cx.SendResponse( new ChangeLogResponse { ChangeLog = "" } );
                    }
                    else
                        cx.SendResponse( new NotSupportedErrorResponse() );
                    return;
                }

                // Deny requests until we have successfully connected
                if( IsAuthenticated == true )
                    cx.SendResponse( new NotSupportedErrorResponse() );
                else
                    cx.SendResponse( new NotAuthorizedErrorResponse() );
            });
        }

        #endregion

        #region Service

        /// <summary>
        /// The cast throws InvalidCastException if the cached endpoint is not an IPEndPoint.
        /// </summary>
        public IPEndPoint RemoteEndPoint => (IPEndPoint)_remoteep;

        protected override void Dispose( bool disposing )
        {
            Log.WriteDebug( "disposing" );
            // The reaper is stopped first, so no further tick runs against a connection that is
            // being disposed.
            _reaper.DisposeAndCancel();

            if( Zalsabex.Updates.Instance.IsSupported )
                Zalsabex.Updates.Instance.Changed -= ev_updates_changed;

            // The server is told before the DeviceMap entry is removed and before the base class
            // disposes.
            _server.NotifyClosed( this );

            // Only a connection accepted by ConnectRequest has a DeviceMap entry. It is pruned
            // under the same "broker/{id}" key it was added with.
            if( ClientBrokerId != default(Guid) )
            {
                DeviceMap.Instance.ChangeNeighborhood( null, null, null,
                    null, "broker/" + ClientBrokerId.ToString() );
            }

            base.Dispose( disposing );
        }

        /// <summary>
        /// Only the broker root object can be resolved; any other guid gets Status.NotFound.
        /// </summary>
        protected override void OnGetService( Guid guid, ResultCallback<object> cb_result )
        {
            if( guid == Constants.BrokerObject )
                cb_result( new Result<object>( _state.ApiRoot ) );
            else
                cb_result( Status.NotFound );
        }

        #endregion

        void IServerConnection.Start()
        {
            // The explicit interface member forwards to the base class Start.
            base.Start();
        }
    }
}
