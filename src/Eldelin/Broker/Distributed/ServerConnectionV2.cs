/*
 * Serves one accepted socket for a distributed broker peer over the second remoting protocol. It
 * carries a session id, a client unique id and a latency callback handed to the base. Incoming
 * messages are queued through Post and dispatched by type. A connect request passes a branch check
 * (with a block list and a strict list) and a protocol check before the client is authenticated
 * and added to the device map; update requests go to the Updates singleton. Entry and exit of the
 * remoting layer bracket access to the shared State, forwarding its reported changes through
 * NotifyStateChange. Hard failures and protocol violations clear the socket and dispose, and
 * disposal reverses the update subscription and device-map entry and notifies the Server.
 */
using Eldelin.Concurrency;
using Eldelin.Broker.Remoting;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Messaging;

namespace Eldelin.Broker.Distributed
{
    public class ServerConnectionV2 : RemotingServerV2, IServerConnection
    {
        private readonly Logger Log = new("remoting/serverconnectionv2", "remotingdebug", "zalsabex.broker.remoting_debug", null, null, null, false);

        private readonly State _state;
        private readonly Server _server;

        /// <summary>
        /// Context of the latest connect request, accepted or rejected. Update status is pushed
        /// through it, so nothing is sent before a connect request arrives.
        /// </summary>
        private IRequestContext _connectcx = null;
        /// <summary>
        /// Captured at construction so the address is still available for logging and the device
        /// map after SetSocket(null) drops the socket.
        /// </summary>
        private EndPoint _remoteep;

        internal Guid ClientBrokerId { get; set; }
        internal bool IsAuthenticated { get; set; }

        /// <summary>
        /// Supplied by the creator; unlike the first protocol version, it is never null here.
        /// </summary>
        public Guid? SessionId { get; }
        public Guid ClientUniqueId { get; }

        public ServerConnectionV2(State state, System.Net.Sockets.Socket socket, Server server, Guid sessionid, Guid clientuniqueid, Action<long, string> latency_cb)
            : base(socket, latency_cb)
        {
            _state = state;
            _server = server;
            _remoteep = socket.RemoteEndPoint;
            SessionId = sessionid;
            ClientUniqueId = clientuniqueid;

            Log.WriteInfo($"Client connected: {_remoteep}");

            Initialize();

            // The subscription happens after Initialize and only when updates are supported;
            // Dispose removes it under the same check.
            if(Updates.Instance.IsSupported)
                Updates.Instance.Changed += ev_updates_changed;
        }

        private void ev_updates_changed(Updates updates)
        {
            SendUpdateInfo();
        }

        private void SendUpdateInfo()
        {
            if (_connectcx != null)
            {
                _connectcx.SendResponse(new Msg.DistributedBroker.UpdatesChangedResponse
                {
                    IsSupported = Updates.Instance.IsSupported,
                    WasJustUpdated = false,
                    Status = Updates.Instance.Status.ToString(),
                    HasChangeLog = false,
                    Progress = Updates.Instance.Progress,
                    AvailableVersion = Updates.Instance.AvailableVersion.ToMSG(),
                    CurrentVersion = Debug.Version.ToMSG()
                });
            }
        }

        protected override void OnSyncInit()
        {
            _state.InitAccess();
        }

        protected override void OnInit()
        {
        }

        protected override void OnBeforeEntry()
        {
            // To avoid deadlock, we must not lock_write on the process thread.
            // Since stateaccess is just State.BeginAccess/EndAccess aka in LockWrite JList implementation,
            // this race has no issues with correctness.
            var changes = new List<object>();
            // BeginAccess collects changes into the list, and each is forwarded to the remote side
            // before the call body runs.
            _state.BeginAccess(changes);
            foreach (var c in changes)
                NotifyStateChange(c);
        }

        protected override void OnAfterExit()
        {
            // we may need to retry updating state until we succeed
            var changes = new List<object>();
            // A false result means the end of access must be attempted again. The changes from
            // each failed attempt are forwarded and then cleared so they are not resent, and the
            // final successful batch is forwarded after the loop.
            while(!_state.MaybeEndAccess(changes))
            {
                foreach (var c in changes)
                    NotifyStateChange(c);
                changes.Clear();
            }

            foreach (var c in changes)
                NotifyStateChange(c);

            base.OnAfterExit();
        }

        protected override void OnShutdown()
        {
            _state.EndAccessUnconditional(); // We may fail to commit if we shutdown uncleanly, so handle it here.
            _state.ShutdownAccess();
        }

        protected override void OnConnectionFailed(bool hard)
        {
            Log.WriteInfo($"Client disconnected: {_remoteep}");
            // Drops the socket before the base handles the failure. Only a hard failure disposes
            // the connection; a soft one leaves it alive.
            SetSocket(null);
            base.OnConnectionFailed(hard);
            if (hard)
                Dispose();
        }

        /// <summary>
        /// A protocol violation always ends the connection, whatever its state.
        /// </summary>
        protected override void OnProtocolViolation()
        {
            Log.WriteInfo($"Protocol Violation: {_remoteep}");
            SetSocket(null);
            Dispose();
        }

        protected override void OnDispatchMessage(IRequestContext cx, IMessage m)
        {
            Post(() =>
            {
                if (m is Msg.DistributedBroker.ConnectRequest cm)
                {
                    Base.JList whitelist;
                    // The strict list falls back to these branches when the bit setting holds no
                    // list.
                    if (!Bits.Get("zalsabex.broker.core.strict_branchname_checking_list").TryGetJList(out whitelist))
                    {
                        whitelist = new Base.JList()
                        {
                            "alpha",
                            "beta",
                            "stable",
                            "production",
                            "production1x",
                            "earlyaccess",
                        };
                    }
                    Base.JList blacklist;
                    // With no block list configured, an empty list blocks nothing.
                    if (!Bits.Get("zalsabex.broker.core.blocked_branchname_list").TryGetJList(out blacklist))
                    {
                        blacklist = new Base.JList();
                    }
                    // A client with no branch, or on the server's own branch, skips this check
                    // entirely.
                    if (cm.ClientBranch is not null && cm.ClientBranch != Debug.Version.Branch)
                    {
                        // A blocked client branch is rejected outright. Otherwise rejection needs
                        // both branches on the strict list. For example, client beta and server
                        // stable are rejected, but client custom and server stable pass on to the
                        // protocol check.
                        if (blacklist.Contains(cm.ClientBranch) || (whitelist.Contains(cm.ClientBranch) && whitelist.Contains(Debug.Version.Branch)))
                        {
                            // Kept even on rejection, so later update changes still reach this
                            // client.
                            _connectcx = cx;
                            cx.SendResponse(new Msg.DistributedBroker.InvalidVersionResponse
                            {
                                ProtocolVersion = Constants.ProtocolVersion,
                                ProtocolHash = Constants.ProtocolHash,
                                Reason = Msg.DistributedBroker.InvalidVersionReason.WrongReleaseBranch,
                                ServerBranch = Debug.Version.Branch,
                            });
                            SendUpdateInfo();
                            return;
                        }
                    }

                    // A differing protocol version always rejects; a differing hash rejects only
                    // when strict version checking is on.
                    if (cm.ProtocolVersion != Constants.ProtocolVersion ||
                        (Constants.StrictVersionChecking && cm.ProtocolHash != Constants.ProtocolHash))
                    {
                        _connectcx = cx;
                        cx.SendResponse(new Msg.DistributedBroker.InvalidVersionResponse
                        {
                            ProtocolVersion = Constants.ProtocolVersion,
                            ProtocolHash = Constants.ProtocolHash,
                            Reason = Msg.DistributedBroker.InvalidVersionReason.WrongProtocol,
                            ServerBranch = Debug.Version.Branch,
                        });
                        SendUpdateInfo();
                        return;
                    }

                    // Only this path sets the id and the authenticated flag, which the fallback
                    // reply and Dispose depend on.
                    ClientBrokerId = cm.ClientBrokerId;
                    IsAuthenticated = true;

                    _connectcx = cx;
                    cx.SendResponse(new Msg.DistributedBroker.ConnectResponse
                    {
                        BrokerId = _state.Config.UniqueId,
                        BrokerName = _state.Settings.ThreadSafeMachineName
                    });
                    SendUpdateInfo();

                    // kick off a recomputation of the device map bits related to this client's identity
                    var info = new Base.JDictionary(
                        "name", cm.ClientBrokerName,
                        "role", "client",
                        "protocol_hash", cm.ProtocolHash,
                        "protocol_version", cm.ProtocolVersion,
                        "ips", new Base.JList{ ((IPEndPoint)_remoteep).Address.ToString() }
                    );
                    var mew = new DeviceMap.Device
                    {
                        Type = "broker",
                        Id = ClientBrokerId.ToString(),
                        Information = info,
                    };
                    // Registers the client as a broker neighbour with the address it connected
                    // from; Dispose removes it with the key broker/ followed by this id.
                    DeviceMap.Instance.ChangeNeighborhood(null, null, null, mew, null);
                }
                else if (m is Msg.DistributedBroker.CheckForUpdatesRequest)
                {
                    // Each update request is forwarded to Updates with a success reply when
                    // updates are supported, and answered NotSupported otherwise.
                    if (Updates.Instance.IsSupported) {
                        Updates.Instance.CheckForUpdates();
                        cx.SendResponse(new Msg.Common.SuccessResponse());
                    } else {
                        cx.SendResponse(new Msg.Common.NotSupportedErrorResponse());
                    }
                }
                else if (m is Msg.DistributedBroker.DownloadAndInstallRequest)
                {
                    if (Updates.Instance.IsSupported) {
                        Updates.Instance.DownloadAndInstall();
                        cx.SendResponse(new Msg.Common.SuccessResponse());
                    } else {
                        cx.SendResponse(new Msg.Common.NotSupportedErrorResponse());
                    }
                }
                else if (m is Msg.DistributedBroker.DownloadAndInstallAndRelaunchRequest)
                {
                    if (Updates.Instance.IsSupported) {
                        Updates.Instance.DownloadAndInstallAndRelaunch();
                        cx.SendResponse(new Msg.Common.SuccessResponse());
                    } else {
                        cx.SendResponse(new Msg.Common.NotSupportedErrorResponse());
                    }
                }
                else if (m is Msg.DistributedBroker.RelaunchRequest)
                {
                    if (Updates.Instance.IsSupported) {
                        Updates.Instance.Relaunch();
                        cx.SendResponse(new Msg.Common.SuccessResponse());
                    } else {
                        cx.SendResponse(new Msg.Common.NotSupportedErrorResponse());
                    }
                }
                else if (m is Msg.DistributedBroker.GetChangeLogRequest)
                {
                    if (Updates.Instance.IsSupported) {
                        cx.SendResponse(new Msg.DistributedBroker.ChangeLogResponse { ChangeLog = "" });
                    } else {
                        cx.SendResponse(new Msg.Common.NotSupportedErrorResponse());
                    }
                }
                else 
                {
                    // Unrecognised messages get NotSupported after a successful connect and
                    // NotAuthorized before one.
                    if (IsAuthenticated)
                        cx.SendResponse(new Msg.Common.NotSupportedErrorResponse());
                    else
                        cx.SendResponse(new Msg.Common.NotAuthorizedErrorResponse());
                }
            });
        }

        public IPEndPoint RemoteEndPoint => (IPEndPoint)_remoteep;

        protected override void Dispose(bool disposing)
        {
            Log.WriteDebug("disposing");

            if(Updates.Instance.IsSupported)
                Updates.Instance.Changed -= ev_updates_changed;

            // Tells the owning server the connection has closed before the device-map entry is
            // removed.
            _server.NotifyClosed(this);

            if (ClientBrokerId != default(Guid))
                DeviceMap.Instance.ChangeNeighborhood(null, null, null, null, "broker/" + ClientBrokerId);

            base.Dispose(disposing);
        }

        protected override void OnGetService(Guid guid, Base.ResultCallback<object> cb_result)
        {
            // Only the broker object id resolves, to the state's API root; every other id is
            // answered NotFound.
            if (guid == Constants.BrokerObject)
            {
                cb_result(new Base.Result<object>(_state.ApiRoot));
                return;
            }
            cb_result(Base.Status.NotFound);
        }

        void IServerConnection.Start() => Start();
    }
}
