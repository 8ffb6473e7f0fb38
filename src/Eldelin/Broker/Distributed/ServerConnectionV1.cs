/*
 * Serves one accepted socket for a distributed broker peer over the first remoting protocol.
 * Incoming messages are queued through Post and handled by type. A connect request is checked for
 * release branch and protocol version, and only an accepted one marks the connection authenticated
 * and records the client broker in the device map. Update requests go to the Updates singleton.
 * Each entry into and exit from the remoting layer brackets access to the shared State, and
 * changes it reports are forwarded through NotifyStateChange. Disposal undoes the update
 * subscription and the device-map entry, then tells the Server the connection closed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Base;
using Eldelin.Broker.Remoting;
using Msg = Eldelin.Msg.Common;
using Msg2 = Eldelin.Msg.DistributedBroker;
using Messaging;

namespace Eldelin.Broker.Distributed
{
	public class ServerConnectionV1 : RemotingServer, IServerConnection
	{
		private readonly State _state;
		private readonly Server _server;

		/// <summary>
		/// Holds the context of the latest connect request, accepted or rejected. SendUpdateInfo
		/// pushes update status through it, so nothing is pushed until a connect request has
		/// arrived.
		/// </summary>
		private IRequestContext _connectcx;

		/// <summary>
		/// Captured once from the socket at construction, then cast to IPEndPoint for the device
		/// map entry and for RemoteEndPoint.
		/// </summary>
		private EndPoint _remoteep;

		internal Guid ClientBrokerId { get; set; }
		internal bool IsAuthenticated { get; set; }

		/// <summary>
		/// Always null for this protocol version.
		/// </summary>
		public Guid? SessionId => null;

		private readonly Logger Log = new( "remoting/serverconnectionv1", "remotingdebug", "zalsabex.broker.remoting_debug" );

		public ServerConnectionV1( State state, Socket socket, Server server) : base(socket)
		{
			_state = state;
			_server = server;
			_remoteep = socket.RemoteEndPoint;

			Log.WriteInfo( "Client connected: " + _remoteep );

			Initialize();
			// Subscribes only when updates are supported; Dispose unsubscribes under the same
			// check.
			if( Updates.Instance.IsSupported )
			{
				Updates.Instance.Changed += ev_updates_changed;
			}
		}

		private void ev_updates_changed( Updates updates )
		{
			SendUpdateInfo();
		}

		private void SendUpdateInfo()
		{
			if( _connectcx != null )
			{
				_connectcx.SendResponse( new Msg2.UpdatesChangedResponse()
				{
					IsSupported = Updates.Instance.IsSupported,
					WasJustUpdated = false,
					Status = Updates.Instance.Status.ToString(),
					HasChangeLog = false,
					Progress = Updates.Instance.Progress,
					AvailableVersion = Updates.Instance.AvailableVersion.ToMSG(),
					CurrentVersion = Debug.Version.ToMSG(),
				}, false );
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
			var notifications = new List<object>();
			// BeginAccess fills the list with changes, and each one is forwarded to the remote
			// side before the call proceeds.
			_state.BeginAccess( notifications );
			foreach( var notification in notifications )
			{
				NotifyStateChange( notification );
			}
		}

		protected override void OnAfterExit()
		{
			var notifications = new List<object>();

			// MaybeEndAccess returns false when it must be retried. Each failed attempt's changes
			// are forwarded and then cleared, so none is sent twice. The batch from the successful
			// attempt is forwarded after the loop.
			while( !_state.MaybeEndAccess( notifications ) )
			{
				foreach( var notification in notifications )
				{
					NotifyStateChange( notification );
				}
				notifications.Clear();
			}

			foreach( var notification in notifications )
			{
				NotifyStateChange( notification );
			}

			base.OnAfterExit();
		}

		protected override void OnShutdown()
		{
			// Ends any access still open before shutting down, since the connection can close
			// between entry and exit.
			_state.EndAccessUnconditional();
			_state.ShutdownAccess();
		}

		protected override void OnConnectionFailed()
		{
			Log.WriteInfo( "Client disconnected: " + _remoteep );
		}

		protected override void OnDispatchMessage( IRequestContext cx, IMessage m )
		{
			Post( () =>
				  {
					  if( m is Msg2.ConnectRequest )
					  {
						  var request = (Msg2.ConnectRequest) m;

						  // The branches under strict checking come from the bit setting when it
						  // holds a list, and otherwise from this default list.
						  var branches = Bits.Get("zalsabex.broker.core.strict_branchname_checking_list").TryGetJList(out var then) ? then : new JList { "alpha", "beta", "stable", "production", "production1x", "earlyaccess"  };
						  // Rejects only when both branches are in the list and they differ. For
						  // example, a client on beta against a server on stable gets
						  // BranchMismatch. A client with no branch, or on a branch not in the
						  // list, goes on to the protocol check.
						  if( request.ClientBranch != null && request.ClientBranch != Debug.Version.Branch && branches.Contains( request.ClientBranch ) && branches.Contains( Debug.Version.Branch ) ) 
						  {
							  // Kept even on rejection, so later update changes still reach this
							  // client.
							  _connectcx = cx;
							  cx.SendResponse( new Msg2.InvalidVersionResponse()
							  {
								  ProtocolVersion = Constants.ProtocolVersion,
								  ProtocolHash = Constants.ProtocolHash,
								  Reason = Msg2.InvalidVersionReason.BranchMismatch,
								  ServerBranch = Debug.Version.Branch,
							  }, false );
							  SendUpdateInfo();
							  return;
						  }

						  // A differing protocol version always rejects; a differing hash rejects
						  // only when strict version checking is on.
						  if( request.ProtocolVersion != Constants.ProtocolVersion || ( Constants.StrictVersionChecking && request.ProtocolHash != Constants.ProtocolHash ) )
						  {
							  _connectcx = cx;
							  cx.SendResponse( new Msg2.InvalidVersionResponse()
							  {
								  ProtocolVersion = Constants.ProtocolVersion,
								  ProtocolHash = Constants.ProtocolHash,
								  Reason = Msg2.InvalidVersionReason.VersionMismatch,
								  ServerBranch = Debug.Version.Branch,
							  }, false );
							  SendUpdateInfo();
							  return;
						  }

						  // Only this path sets the id and the authenticated flag, which the
						  // fallback reply and Dispose depend on.
						  ClientBrokerId = request.ClientBrokerId;
						  IsAuthenticated = true;

						  _connectcx = cx;
						  cx.SendResponse( new Msg2.ConnectResponse()
						  {
							  BrokerId = _state.Config.UniqueId,
							  BrokerName = _state.Settings.ThreadSafeMachineName,
						  }, false );
						  SendUpdateInfo();

						  var devicemap = DeviceMap.Instance;
						  var device = new DeviceMap.Device
						  {
							  Type = "broker",
							  Id = ClientBrokerId.ToString(),
							  Information = new JDictionary(
								  "name", request.ClientBrokerName,
								  "role", "client",
								  "protocol_hash", request.ProtocolHash,
								  "protocol_version", request.ProtocolVersion,
								  "ips", new JList {
										  ( (IPEndPoint) _remoteep ).Address.ToString(),
								  }
							  ),
						  };
						  // Adds the client as a broker neighbour with the address it connected
						  // from; Dispose removes it by type and id.
						  devicemap.ChangeNeighborhood( null, null, null, device, null );
					  }
					  else if( m is Msg2.CheckForUpdatesRequest )
					  {
						  // Every update request follows one pattern: forward it to Updates and
						  // reply success when updates are supported, otherwise reply
						  // NotSupported.
						  if( Updates.Instance.IsSupported )
						  {
							  Updates.Instance.CheckForUpdates();
							  cx.SendResponse( new Msg.SuccessResponse() );
						  }
						  else
						  {
							  cx.SendResponse( new Msg.NotSupportedErrorResponse() );
						  }
					  }
					  else if( m is Msg2.DownloadAndInstallRequest )
					  {
						  if( Updates.Instance.IsSupported )
						  {
							  Updates.Instance.DownloadAndInstall();
							  cx.SendResponse( new Msg.SuccessResponse() );
						  }
						  else
						  {
							  cx.SendResponse( new Msg.NotSupportedErrorResponse() );
						  }
					  }
					  else if( m is Msg2.DownloadAndInstallAndRelaunchRequest )
					  {
						  if( Updates.Instance.IsSupported )
						  {
							  Updates.Instance.DownloadAndInstallAndRelaunch();
							  cx.SendResponse( new Msg.SuccessResponse() );
						  }
						  else
						  {
							  cx.SendResponse( new Msg.NotSupportedErrorResponse() );
						  }
					  }
					  else if( m is Msg2.RelaunchRequest )
					  {
						  if( Updates.Instance.IsSupported )
						  {
							  Updates.Instance.Relaunch();
							  cx.SendResponse( new Msg.SuccessResponse() );
						  }
						  else
						  {
							  cx.SendResponse( new Msg.NotSupportedErrorResponse() );
						  }
					  }
					  else if( m is Msg2.GetChangeLogRequest )
					  {
						  if( Updates.Instance.IsSupported )
						  {
							  cx.SendResponse( new Msg2.ChangeLogResponse()
							  {
								  ChangeLog = "",
							  } );
						  }
						  else
						  {
							  cx.SendResponse( new Msg.NotSupportedErrorResponse() );
						  }
					  }
					  else
					  {
						  // Unrecognised messages get NotSupported after a successful connect and
						  // NotAuthorized before one.
						  if( IsAuthenticated )
						  {
							  cx.SendResponse( new Msg.NotSupportedErrorResponse() );
						  }
						  else
						  {
							  cx.SendResponse( new Msg.NotAuthorizedErrorResponse() );
						  }
					  }
				  } );
		}

		public IPEndPoint RemoteEndPoint { get { return (IPEndPoint)_remoteep; } }

		protected override void Dispose( bool disposing )
		{
			if( Updates.Instance.IsSupported )
			{
				Updates.Instance.Changed -= ev_updates_changed;
			}
			// Tells the owning server this connection is gone before the device map is cleaned up.
			_server.NotifyClosed( this );

			if( ClientBrokerId != default(Guid) )
			{
				var devicemap = DeviceMap.Instance;
				// The key joins the Type and Id registered on connect: broker/ followed by the
				// client broker id.
				devicemap.ChangeNeighborhood( null, null, null, null, "broker/" + ClientBrokerId );
			}

			base.Dispose( disposing );
		}

		protected override void OnGetService( Guid guid, ResultCallback<object> cb_result )
		{
			// Only the broker object id resolves, to the state's API root; any other id gets
			// NotFound.
			if( guid == Constants.BrokerObject )
			{
				cb_result( new Result<object>( _state.ApiRoot ) );
			}
			else
			{
				cb_result( Status.NotFound );
			}
		}

		void IServerConnection.Start()
		{
			Start();
		}
	}
}
