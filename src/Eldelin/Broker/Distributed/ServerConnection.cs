/*
 * Serves one accepted client socket of the distributed broker: it logs the peer, subscribes to
 * update notifications and answers each incoming message through Post. A ConnectRequest is checked
 * against the protocol version, and also against the hash when strict checking is on. If it
 * passes, the connection records the client broker id, marks itself authenticated, replies with
 * this broker's id and name and publishes the client as a neighborhood device. Update requests go
 * to the Updates singleton or get NotSupported. OnBeforeEntry and OnAfterExit enter and leave the
 * shared State and forward the objects it reports; Dispose unhooks events, tells the Server and
 * withdraws the neighborhood entry.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using Base;
using System.Net;
using CalriRio;
using Eldelin.Broker.Remoting;
using Eldelin.Remoting;
using Msgc = Eldelin.Msg.Common;
using Common = Eldelin.Msg.Common;
using Msgdbs = Eldelin.Msg.DistributedBroker;
using Messaging;

namespace Eldelin.Broker.Distributed {
    public class ServerConnection : RemotingServer {
        readonly State _state;
        readonly Server _server;
        /// <summary>
        /// Context of the latest ConnectRequest, whether it was accepted or rejected; it stays null
        /// until one arrives, so SendUpdateInfo sends nothing before then.
        /// </summary>
        IRequestContext _connectcx;
        EndPoint _remoteep;
        /// <summary>
        /// Stays default(Guid) until a ConnectRequest is accepted; Dispose treats a non-default
        /// value as the sign that a neighborhood entry was published.
        /// </summary>
        internal Guid ClientBrokerId { get; set; }
        internal bool IsAuthenticated { get; set; }

        public ServerConnection(State state, Socket socket, Server server)
            : base(socket) {
            _state = state;
            _server = server;

            // Kept in a field so the disconnect log and RemoteEndPoint don't have to read it from
            // the socket again.
            _remoteep = socket.RemoteEndPoint;
            Debug.WriteInfo("[brokerserver] Client connected: " + _remoteep);

            Initialize();

            // Dispose checks the same flag before unsubscribing.
            if (Updates.Instance.IsSupported)
            {
                Updates.Instance.Changed += ev_updates_changed;
            }
        }

        void ev_updates_changed(Updates updates) {
            SendUpdateInfo();
        }

        /// <summary>
        /// Pushes a snapshot of Updates.Instance to the client; WasJustUpdated and HasChangeLog are
        /// always false here, to match the empty change log that GetChangeLogRequest returns.
        /// </summary>
        void SendUpdateInfo() {
            if (_connectcx != null) {
                // use connect context if this is the client before authentication
                _connectcx.SendResponse(new Msg.DistributedBroker.UpdatesChangedResponse {
                    IsSupported = Updates.Instance.IsSupported,
                    WasJustUpdated = false,
                    Status = Updates.Instance.Status.ToString(),
                    HasChangeLog = false,
                    Progress = Updates.Instance.Progress,
                    AvailableVersion = ExtensionsBase.ToMSG(Updates.Instance.AvailableVersion),
                    CurrentVersion = ExtensionsBase.ToMSG(Debug.Version)
                }, false);
            }
        }

        /// <summary>
        /// Pairs with ShutdownAccess in OnShutdown.
        /// </summary>
        protected override void OnSyncInit() {
            _state.InitAccess();
        }

        protected override void OnInit() {}

        protected override void OnBeforeEntry() {
            // Before dispatching we need to acquire a read lock
            List<object> chobjs = new List<object>();
            // BeginAccess may fill chobjs, and each object it reports is passed to
            // NotifyStateChange before the handler runs.
            _state.BeginAccess(chobjs);
            foreach (object obj in chobjs)
                NotifyStateChange(obj);
        }

        protected override void OnAfterExit() {
            // After dispatching we'll release our read lock
            List<object> chobjs = new List<object>();
            
            // Release lock, but keep trying if stuff needs to be flushed.
            while (!_state.MaybeEndAccess(chobjs)) {
                foreach (object obj in chobjs)
                    NotifyStateChange(obj);
                chobjs.Clear();
            }

            foreach (object obj in chobjs)
                NotifyStateChange(obj);

            base.OnAfterExit();
        }

        protected override void OnShutdown() {
            // Access is ended unconditionally first, so a dispatch still in progress doesn't leave
            // State entered when access is shut down.
            _state.EndAccessUnconditional();
            _state.ShutdownAccess();
        }

        protected override void OnConnectionFailed() {
            Debug.WriteInfo("[brokerserver] Client disconnected: " + _remoteep);
        }

        protected override void OnDispatchMessage(IRequestContext cx, IMessage m) {
            // Each branch answers and returns; a message no branch matches gets NotSupported once
            // authenticated and NotAuthorized before that.
            Post(() => {
                if (m is Msgdbs.ConnectRequest) {
                    var request = (Msgdbs.ConnectRequest) m;
                    // && binds tighter than ||, so a version mismatch always rejects, while a hash
                    // mismatch rejects only under StrictVersionChecking; for example an equal
                    // version with a different hash is accepted when strict checking is off.
                    if (request.ProtocolVersion != Constants.ProtocolVersion
                        || Constants.StrictVersionChecking && request.ProtocolHash != Constants.ProtocolHash) {

                        // save context for ev_updates_changed
                        _connectcx = cx;

                        // The client stays unauthenticated, but because _connectcx is now set it
                        // still receives update info, both right away and on every later Updates
                        // change.
                        cx.SendResponse(new Msg.DistributedBroker.InvalidVersionResponse {
                            ProtocolVersion = Constants.ProtocolVersion,
                            ProtocolHash = Constants.ProtocolHash
                        }, false);

                        // send updates changed in case the update info is received async
                        SendUpdateInfo();
                        return;
                    }

                    // Only this branch sets IsAuthenticated, so every request that no earlier
                    // branch handles is refused until a matching ConnectRequest arrives.
                    ClientBrokerId = request.ClientBrokerId;
                    IsAuthenticated = true;
                    // save context for ev_updates_changed
                    _connectcx = cx;
                    cx.SendResponse(new Msgdbs.ConnectResponse {
                        BrokerId = _state.Config.UniqueId,
                        BrokerName = _state.Settings.ThreadSafeMachineName
                    }, false);
                    
                    // send updates changed in case the update info is received async
                    SendUpdateInfo();


                    // since ConnectRequest is the first request a client sends, we'll also send the
                    // broker's NeighborhoodDiscovery record here.
                    DeviceMap push = DeviceMap.Instance;
                    // Type "broker" and the client id make the device key that Dispose later
                    // removes as "broker/" + ClientBrokerId.
                    DeviceMap.Device desc = new DeviceMap.Device { Type = "broker", Id = ClientBrokerId.ToString() };
                    // The cast assumes the socket's remote endpoint is an IPEndPoint.
                    desc.Information = new JDictionary("name", request.ClientBrokerName, "role", "client", "protocol_hash", request.ProtocolHash, "protocol_version", request.ProtocolVersion, "ips", new JList { ((IPEndPoint)_remoteep).Address.ToString() });
                    push.ChangeNeighborhood(null, null, null, desc, null);

                    return;
                }

                // This branch and the update branches after it don't check IsAuthenticated, so
                // they are answered before a successful connect as well.
                if (m is Msgdbs.CheckForUpdatesRequest) {
                    if (Updates.Instance.IsSupported) {
                        Updates.Instance.CheckForUpdates();
                        cx.SendResponse(new Common.SuccessResponse());
                    }
                    else {
                        cx.SendResponse(new Common.NotSupportedErrorResponse());
                    }

                    return;
                }

                if (m is Msgdbs.DownloadAndInstallRequest) {
                    if (Updates.Instance.IsSupported) {
                        Updates.Instance.DownloadAndInstall();
                        cx.SendResponse(new Common.SuccessResponse());
                    }
                    else {
                        cx.SendResponse(new Common.NotSupportedErrorResponse());
                    }


                    return;
                }

                if (m is Msgdbs.DownloadAndInstallAndRelaunchRequest) {
                    if (Updates.Instance.IsSupported) {
                        Updates.Instance.DownloadAndInstallAndRelaunch();
                        cx.SendResponse(new Common.SuccessResponse());
                    }
                    else {
                        cx.SendResponse(new Common.NotSupportedErrorResponse());
                    }

                    return;
                }

                if (m is Msgdbs.RelaunchRequest) {
                    if (Updates.Instance.IsSupported) {
                        Updates.Instance.Relaunch();
                        cx.SendResponse(new Common.SuccessResponse());
                    }
                    else {
                        cx.SendResponse(new Common.NotSupportedErrorResponse());
                    }

                    return;
                }

                if (m is Msgdbs.GetChangeLogRequest) {
                    if (Updates.Instance.IsSupported) {
                        cx.SendResponse(new Msgdbs.ChangeLogResponse {
                            ChangeLog = ""
                        });
                    }
                    else {
                        cx.SendResponse(new Common.NotSupportedErrorResponse());
                    }

                    return;
                }

                if (IsAuthenticated) {
                    // shouldn't ever get here
                    cx.SendResponse(new Msgc.NotSupportedErrorResponse());
                } else {
                    cx.SendResponse(new Msgc.NotAuthorizedErrorResponse());
                }
            });
        }

        internal IPEndPoint RemoteEndPoint {
            get { return (IPEndPoint)_remoteep; }
        }

        /// <summary>
        /// Unsubscribes first so no update push reaches a closing connection, then informs the
        /// Server, then removes the neighborhood device only if a connect succeeded.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (Updates.Instance.IsSupported)
            {
                Updates.Instance.Changed -= ev_updates_changed;
            }

            _server.NotifyClosed(this);

            if (ClientBrokerId != default(Guid)) {
                DeviceMap push = DeviceMap.Instance;
                push.ChangeNeighborhood(null, null, null, null, "broker/" + ClientBrokerId);
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Only Constants.BrokerObject resolves, to the State's ApiRoot; any other guid gets
        /// Status.NotFound.
        /// </summary>
        protected override void OnGetService(System.Guid guid, ResultCallback<object> cb_result) {
            if (guid == Constants.BrokerObject) {
                cb_result(new Result<object>(_state.ApiRoot));
                return;
            }
           
            cb_result(Status.NotFound);
        }
    }
}
