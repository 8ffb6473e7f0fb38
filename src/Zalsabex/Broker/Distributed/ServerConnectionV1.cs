/*
 * Serves one accepted socket from a client broker under the V1 remoting protocol, tying the shared
 * broker State to the remoting lifecycle. OnSyncInit registers a State accessor whose stale
 * callback disposes the connection. Each remoted call is bracketed by OnBeforeEntry and
 * OnAfterExit, which begin and end State access and forward mutated objects to NotifyStateChange.
 * Messages are handled inside Post, and only a ConnectRequest that passes the branch and protocol
 * checks sets IsAuthenticated and adds the client to the DeviceMap. Update status reaches the
 * client through the saved connect context, and Dispose undoes the subscription and the DeviceMap
 * entry.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Threading;
using Base;
using Zalsabex.Logging;
using Zalsabex.BitsManagement;
using CalriRio;
using Zalsabex.Broker.Remoting;
using Messaging;


namespace Zalsabex.Broker.Distributed {

// Users and sessions are immediately equivalent to connections here, but as a placeholder we stub out the following interfaces

    public class ServerConnectionV1: RemotingServer, IServerConnection, IRemotingContext {

        readonly State _state;
        readonly Server _server;
        /// <summary>
        /// Context of the latest ConnectRequest, whether it was accepted or rejected.
        /// SendUpdateInfo pushes through it and sends nothing while it is null, so update events
        /// that arrive before any connect attempt are dropped.
        /// </summary>
        IRequestContext _connectcx = null;
        /// <summary>
        /// Read once from the socket in the constructor. Logging, RemoteEndPoint and the DeviceMap
        /// "ips" entry all use this cached value.
        /// </summary>
        System.Net.EndPoint _remoteep;

        /// <summary>
        /// Set only by an accepted ConnectRequest. It otherwise stays Guid.Empty, and Dispose
        /// relies on that to skip pruning the DeviceMap.
        /// </summary>
        internal Guid ClientBrokerId {get;set;}
        /// <summary>
        /// Decides the reply to unrecognised messages: NotSupported once true, NotAuthorized
        /// before.
        /// </summary>
        internal bool IsAuthenticated {get;set;} = false;
        /// <summary>
        /// V1 has no session concept, so the IRemotingContext session id is always null.
        /// </summary>
        public Guid? SessionId => null;

        /// <summary>
        /// Info, warning and exception lines are written through this logger; the
        /// zalsabex.broker.remoting_debug bit is its gate.
        /// </summary>
        readonly Logger Log =
            new Logger("remoting/serverconnectionv1",
                       "remotingdebug",
                       Bits.Gate("zalsabex.broker.remoting_debug"));

    // Constructors

        public ServerConnectionV1(State state, Socket socket, Server server) : base(socket)
        {
            _state  = state;
            _server = server;
            _remoteep = socket.RemoteEndPoint;
            Log.WriteInfo($"Client connected: {_remoteep?.ToString()}");

            Initialize();
            // The subscription is made only when updates are supported, and Dispose checks the
            // same flag before unsubscribing.
            if (Zalsabex.Updates.Instance.IsSupported) {
               Zalsabex.Updates.Instance.Changed += ev_updates_changed;
            }
        }

        void ev_updates_changed( Zalsabex.Updates updates ) {
            SendUpdateInfo();
        }

        /// <summary>
        /// Sends the current Updates snapshot as an UpdatesChangedResponse. WasJustUpdated and
        /// HasChangeLog are always false here.
        /// </summary>
        void SendUpdateInfo() {
            if( _connectcx != null ) {
            _connectcx.SendResponse(new Eldelin.Msg.DistributedBroker.UpdatesChangedResponse {
                IsSupported = Zalsabex.Updates.Instance.IsSupported,
                WasJustUpdated = false,
                Status = Zalsabex.Updates.Instance.Status.ToString(),
                HasChangeLog = false,
                Progress = Zalsabex.Updates.Instance.Progress,
                AvailableVersion = Zalsabex.Updates.Instance.AvailableVersion.ToMSG(),
                CurrentVersion = Eldelin.Debug.Version.ToMSG()
            }, false);
            }
        }

        
    // RemotingServer interface

        protected override void OnSyncInit() {
            // The flag prevents a second teardown call once the first has already fired.
            int stale_teardown_started = 0;

            _state.InitAccess($"remoting-v1:{_remoteep?.ToString()}", () => {
                // Tear the connection down from a fresh thread so EndAccessUnconditional
                // releases the accessor's pinned versions.
                if (Interlocked.Exchange(ref stale_teardown_started, 1) != 0) {
                    return;
                }
                // Only the first stale callback gets here. Later ones return at the guard above,
                // so one connection never queues two teardowns.
                Log.WriteWarning($"connection accessor for {_remoteep?.ToString()} went stale; disposing connection to release pinned versions");
                ThreadPool.QueueUserWorkItem(_ => {
                    try {
                        Dispose();
                    } catch (Exception e) {
                        // The work item has no caller to receive the exception, so it is logged
                        // here. Letting it escape a thread pool thread would end the process.
                        Log.WriteException("stale-accessor dispose", e);
                    }
                });
            });
        }

        /// <summary>
        /// The V1 connection sets up nothing extra at init; all its setup happens in the
        /// constructor and in OnSyncInit.
        /// </summary>
        protected override void OnInit()
        {
        }

        protected override void OnBeforeEntry()
        {
            // BeginAccess collects the objects that changed since this accessor last looked. They
            // are sent to the client before the call runs, so the client sees current state first.
            var mutations = new List<object>();
            _state.BeginAccess(mutations);
            _NotifyStateChanges(mutations);
        }

        protected override void OnAfterExit()
        {
            var mutations = new List<object>();
            // MaybeEndAccess returns false while more changes remain to deliver. Each round
            // notifies that batch and clears the list so nothing is sent twice. For example, with
            // two pending rounds the loop notifies twice, and the batch from the final true call
            // is notified after the loop.
            while(!_state.MaybeEndAccess(mutations)) {
                _NotifyStateChanges(mutations);
                mutations.Clear();
            }
            _NotifyStateChanges(mutations);
            // The base hook runs only after every pending change has been sent.
            base.OnAfterExit();
        }

        /// <summary>
        /// A failure partway through the list stops the remaining notifications. The connection is
        /// then disposed, so the State access it holds is released instead of being left open.
        /// </summary>
        void _NotifyStateChanges(List<object> mutated_objects) {
            try {
                foreach (var o in mutated_objects) {
                    NotifyStateChange(o);
                }
            } catch (System.Exception e) {
                Log.WriteException("NotifyStateChange failed; breaking this connection instead of wedging its accessor", e);
                Dispose();
            }
        }

        protected override void OnShutdown()
        {
            // The null-conditional call skips the analytics notice when no AnalyticsContextManager
            // instance exists.
            AnalyticsContextManager.Instance?.NotifyConnectionClosed(ConnectionIdentity.Current);
            // Access is ended before ShutdownAccess, whether or not a call was in progress, so no
            // versions stay pinned by this connection.
            _state.EndAccessUnconditional();
            _state.ShutdownAccess();
        }

        protected override void OnConnectionFailed() {
            // V1 only logs a failed connection here; teardown is left to the base class and to
            // Dispose.
            Log.WriteInfo($"Client disconnected: {_remoteep?.ToString()}");
        }

        protected override void OnDispatchMessage(IRequestContext cx, IMessage m)
        {
            // Every message, including the handshake, is handled inside Post rather than on the
            // dispatching call. Any other message type gets NotSupported once authenticated and
            // NotAuthorized before that.
            Post(() => {
                if (m is Eldelin.Msg.DistributedBroker.ConnectRequest cm) {
                    // The branch list comes from a bit, with six built-in names used when the bit
                    // holds no list.
                    if (!Bits.Get("zalsabex.broker.core.strict_branchname_checking_list").TryGetJList(out var branches))
                        branches = new JList { "alpha","beta","stable","production","production1x","earlyaccess" };
                    // A branch mismatch is rejected only when both branches are in the list. For
                    // example, client "beta" against server "stable" is refused, while client
                    // "dev" against "stable" falls through to the protocol check. A null
                    // ClientBranch skips this check.
                    if (cm.ClientBranch != null
                     && cm.ClientBranch != Eldelin.Debug.Version.Branch
                     && branches.Contains(cm.ClientBranch)
                     && branches.Contains(Eldelin.Debug.Version.Branch)) {
                            
                        // The context is kept even on rejection, and the connection stays open.
                        // The client can therefore still receive update status and send update
                        // requests.
                        _connectcx = cx;
                        cx.SendResponse(new Eldelin.Msg.DistributedBroker.InvalidVersionResponse {
                            ProtocolVersion = Constants.ProtocolVersion,
                            ProtocolHash = Constants.ProtocolHash,
                            Reason = Eldelin.Msg.DistributedBroker.InvalidVersionReason.InvalidBranch,
                            ServerBranch = Eldelin.Debug.Version.Branch
                        }, false);
                        SendUpdateInfo();
                        return;
                    }

                    // The protocol version must always match, but the hash is compared only when
                    // StrictVersionChecking is on. This path reports InvalidToken as the reason.
                    if (cm.ProtocolVersion != Constants.ProtocolVersion
                    || (Constants.StrictVersionChecking && cm.ProtocolHash != Constants.ProtocolHash)) {
                        _connectcx = cx;

                        // Send InvalidVersion but do not close the connection so that the client can request update or discard
                        cx.SendResponse(new Eldelin.Msg.DistributedBroker.InvalidVersionResponse {
                            ProtocolVersion = Constants.ProtocolVersion,
                            ProtocolHash = Constants.ProtocolHash,
                            Reason = Eldelin.Msg.DistributedBroker.InvalidVersionReason.InvalidToken,
                            ServerBranch = Eldelin.Debug.Version.Branch
                        }, false);
                        SendUpdateInfo();
                        return;
                    }

                    // Reaching this point means both checks passed. The client's id and the
                    // authenticated flag are recorded before the reply is sent.
                    ClientBrokerId = cm.ClientBrokerId;
                    IsAuthenticated = true;
                    _connectcx = cx;

                    // Answers with this broker's unique id and machine name, so the client can
                    // identify the server.
                    cx.SendResponse(new Eldelin.Msg.DistributedBroker.ConnectResponse {
                        BrokerId = _state.Config.UniqueId,
                        BrokerName = _state.Settings.ThreadSafeMachineName
                    }, false);

                    SendUpdateInfo();

                    // Records the client as a neighbour of type "broker". Its id is the
                    // ClientBrokerId string, which Dispose later prunes as "broker/{id}". The cast
                    // assumes an IP endpoint and throws InvalidCastException for any other
                    // endpoint type.
                    var dm = Zalsabex.DeviceMap.Instance;
                    var d = new DeviceMap.Device {
                        Type = "broker",
                        Id = $"{this.ClientBrokerId}",
                        Information = new JDictionary(
                            "name", cm.ClientBrokerName,
                            "role", "client",
                            "protocol_hash", cm.ProtocolHash,
                            "protocol_version", cm.ProtocolVersion,
                            "ips", new JList { ((IPEndPoint)_remoteep).Address.ToString() })
                    };
                    dm.ChangeNeighborhood(add: null, tracked: null, root: null, d, prune_node: null);

                } else if (m is Eldelin.Msg.DistributedBroker.CheckForUpdatesRequest crfur) {
                    // The update-control requests do not check IsAuthenticated; each one depends
                    // only on Updates.IsSupported, and each replies Success once the Updates call
                    // returns.
                    if (Zalsabex.Updates.Instance.IsSupported)
                    {
                        Zalsabex.Updates.Instance.CheckForUpdates();
                        cx.SendResponse(new Eldelin.Msg.Common.SuccessResponse());
                    }
                    else
                        cx.SendResponse(new Eldelin.Msg.Common.NotSupportedErrorResponse());
                }
                else if (m is Eldelin.Msg.DistributedBroker.DownloadAndInstallRequest diri) {
                    if (Zalsabex.Updates.Instance.IsSupported)
                    {
                        Zalsabex.Updates.Instance.DownloadAndInstall();
                        cx.SendResponse(new Eldelin.Msg.Common.SuccessResponse());
                    }
                    else
                        cx.SendResponse(new Eldelin.Msg.Common.NotSupportedErrorResponse());
                }
                else if (m is Eldelin.Msg.DistributedBroker.DownloadAndInstallAndRelaunchRequest diari) {
                    if (Zalsabex.Updates.Instance.IsSupported)
                    {
                        Zalsabex.Updates.Instance.DownloadAndInstallAndRelaunch();
                        cx.SendResponse(new Eldelin.Msg.Common.SuccessResponse());
                    }
                    else
                        cx.SendResponse(new Eldelin.Msg.Common.NotSupportedErrorResponse());
                }
                else if (m is Eldelin.Msg.DistributedBroker.RelaunchRequest rr) {
                    if (Zalsabex.Updates.Instance.IsSupported)
                    {
                        Zalsabex.Updates.Instance.Relaunch();
                        cx.SendResponse(new Eldelin.Msg.Common.SuccessResponse());
                    }
                    else
                        cx.SendResponse(new Eldelin.Msg.Common.NotSupportedErrorResponse());
                }
                else if (m is Eldelin.Msg.DistributedBroker.GetChangeLogRequest gclr) {
                    // When updates are supported, the change log reply always carries an empty
                    // string.
                    if (Zalsabex.Updates.Instance.IsSupported)
                        cx.SendResponse(new Eldelin.Msg.DistributedBroker.ChangeLogResponse{ ChangeLog = "" });
                    else {
                        cx.SendResponse( new Eldelin.Msg.Common.NotSupportedErrorResponse() );
                        
                    }
                } else

                    if( IsAuthenticated )
                        cx.SendResponse( new Eldelin.Msg.Common.NotSupportedErrorResponse() );
                    else
                        cx.SendResponse( new Eldelin.Msg.Common.NotAuthorizedErrorResponse() );

            });
        }
        
    // Distributed interface

        public System.Net.IPEndPoint RemoteEndPoint => (System.Net.IPEndPoint)_remoteep;

    // IDisposable interface

        protected override void Dispose(bool disposing)
        {
            // Unsubscribes under the same IsSupported check used in the constructor.
            if (Zalsabex.Updates.Instance.IsSupported) {
                Zalsabex.Updates.Instance.Changed -= ev_updates_changed;
            }
            // The server is told about the close before the DeviceMap entry is removed and before
            // the base class disposes the socket.
            _server.NotifyClosed(this);
            // A connection that was never accepted still has Guid.Empty here, so it has no
            // DeviceMap entry to prune.
            if( ClientBrokerId != default(Guid))
                Zalsabex.DeviceMap.Instance.ChangeNeighborhood(add: null, tracked: null, root: null, null, prune_node:$"broker/{ClientBrokerId}");
            base.Dispose(disposing);
        }

    // Implements DistRemoting.Server

        protected override void OnGetService(Guid guid, ResultCallback<object> cb_result)
        {
            // There is currently only the one service
            if (guid==Constants.BrokerObject)
                cb_result(new Result<object>(_state.ApiRoot));
            else
                cb_result(Status.NotFound);
        }

        // IServerConnection Explicit Implementations

        void IServerConnection.Start()
        {
            // The explicit interface member forwards to the base class Start.
            Start();
        }
    }
}
