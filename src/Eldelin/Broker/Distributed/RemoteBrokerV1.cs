using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

using Base;
using Eldelin.Broker.Api;
using Eldelin.Concurrency;
using Eldelin.Diagnostics;
using Messaging;

using Eldelin.Broker.Remoting;

namespace Eldelin.Broker.Distributed {
	/// <summary>
	/// Contains all information known about one broker on auto-discovered network. A remote broker
	/// is not connected by default. If it is connected, it can be treated just like any other broker,
	/// but of course it will only work as long as the network is up.
	/// </summary>
	public class RemoteBrokerV1: SharedObject<RemoteBrokerV1,MiscThread>, RemoteBroker,IRemoteBroker {

		//---------------------- events -------------------------------------
		private static Event<Action<RemoteBroker>> ForceBrokerLostEvent = new Event<Action<RemoteBroker>>();
		public event Action<RemoteBroker> ForceBrokerLost { add { AddHandler(ForceBrokerLostEvent,value); } remove { RemoveHandler(ForceBrokerLostEvent,value); } }
		private static Event<Action<RemoteBroker>> StaleDiscoveryDataEvent = new Event<Action<RemoteBroker>>();
		public event Action<RemoteBroker> StaleDiscoveryData { add { AddHandler(StaleDiscoveryDataEvent, value); } remove { RemoveHandler(StaleDiscoveryDataEvent, value); } }



		private static Event<Action<RemoteBroker>> ChangedEvent = new Event<Action<RemoteBroker>>();
		/// <summary>Changed is fired if a property's value of a property changes</summary>
		public event Action<RemoteBroker> Changed { add { AddHandler(ChangedEvent,value); } remove { RemoveHandler(ChangedEvent,value); } }
		private static Event<Action<RemoteBroker,ConnectionStatus,ConnectionStatus>> ConnectionStatusChangedEvent = new Event<Action<RemoteBroker, ConnectionStatus, ConnectionStatus>>();
		/// <summary>ConnectionStatusChanged is fired when Status changes.</summary>
		public event Action<RemoteBroker,ConnectionStatus,ConnectionStatus> ConnectionStatusChanged { add { AddHandler(ConnectionStatusChangedEvent,value); } remove { RemoveHandler(ConnectionStatusChangedEvent,value); } }
		//---------------------- fields -------------------------------------
		private readonly State _state;
		private bool _isdisposed;
		public Guid BrokerId { get; set; }
		public string UserId { get; set; }
		public string Name { get; set; }
		public string ProtocolVersion { get; set; }
		public string ProtocolHash { get; set; }
		public DeviceType DeviceType { get; set; }
		public DeviceClass DeviceClass { get; set; }
		public IPAddress Address { get; set; }
		public int TcpPort { get; set; }
		public int HttpPort { get; set; }
		public bool IsDev { get; set; }
		public ConnectionStatus ConnectionStatus { get; private set; }
		/// <summary>
		/// If known, the reason why our current version of the app cannot connect to this server.
		/// Only set if ConnectionStatus == InvalidVersion.
		/// </summary>
		public InvalidVersionReason InvalidVersionReason { get; private set; }
		public DateTime LastSeen { get; set; }
		/// <summary>
		/// The link counts as connected only once both the remoting client and the fetched broker
		/// object exist.
		/// </summary>
		public bool IsConnected { get { return Read(self => self._client != null && self._broker != null); } }
		// The following fields have to do with maintaining a connections.
		int _connectiter;
		private int _connectdelay;
		RemotingClient _client;
		Broker _broker;
		RemoteUpdates _remoteupdates;
		DateTime _connecttime;
		int _shortconnectioncount;
		private TcpClient _tcpclient;
		private RemotingClientContext _remotingclientcx;
		private IClientSessionStore _sessionstore;
		private readonly Logger Log = new Logger("remoting/remotebrokerv1", "remotingdebug", "zalsabex.broker.remoting_debug");
		const int FirstConnectDelay = 500;
		const int MaxConnectIter = 6;
		const int ShortConnectionThreshold = 8000;
		const int MaxConsecutiveShortConnections = 5;
		const int ShortConnectionBanDelay = 120000;

		//--------------------------------------------------------
		#region Properties
		public IMessageClient Message { get { return Read(self => self._client); } }
		public Broker Broker { get { return Read(self => self._broker); } }
		public Updates Updates { get { return Read(self => self._remoteupdates); } }
		public string BaseUrl { get { return "http://" + AddressString + ":" + HttpPort; } }
		string RemoteBroker.IPAddressForUrl => Read(self => self.AddressString);
		private string AddressString => Address.AddressFamily == AddressFamily.InterNetworkV6 ?
			"[" + Address + "]" : Address.ToString();
		string RemoteBroker.IPAddress => Read(self=>self.Address.ToString());
		DateTime RemoteBroker.LastSeen => Read(self=>self.LastSeen);
		bool RemoteBroker.IsDev => Read(self => self.IsDev);
		string RemoteBroker.ProtocolVersion => Read(self => self.ProtocolVersion);
		string RemoteBroker.ProtocolHash => Read(self => self.ProtocolHash);
		string RemoteBroker.BaseUrl => Read(self => self.BaseUrl);

		public string DisplayVersion { get; set; }
		public string OSVersion { get; set; }
		/// <summary>
		/// Blank or null unless InvalidVersion == VersionMismatch
		/// </summary>
		public string BranchName { get; private set; }

		public bool IsZalsabexEssentials { get; set; }
		public bool IsInternetDiscovery { get; set; }
		/// <summary>
		/// Not part of the RemoteBroker iface because it's an Embedded broker only concept.
		/// </summary>
		public bool IsResumingConnection { get; }

		Guid RemoteBroker.BrokerId => BrokerId;
		string RemoteBroker.Name => Name;
		DeviceType RemoteBroker.DeviceType => Read(self => self.DeviceType);
		DeviceClass RemoteBroker.DeviceClass => Read(self => self.DeviceClass);
		ConnectionStatus RemoteBroker.ConnectionStatus => Read(self => self.ConnectionStatus);
		IMessageClient RemoteBroker.Message => Read(self => self._client);
		string RemoteBroker.GetImageUrl(string key, string ext) { return "http://" + AddressString + ":" + HttpPort + "/image/" + key + ext; }
		string RemoteBroker.GetTempImageUrl(string tempkey, string ext) { return "http://" + AddressString + ":" + HttpPort + "/tempimage/" + tempkey + ext; }
		string RemoteBroker.GetAuxFileUrl(AuxFile auxfile, int? imagescale) { 
			string url = "http://" + AddressString + ":" + HttpPort + "/auxfile/" + auxfile.AuxFileId; 
			// An imagescale of 200 adds "?scale=200sq".
			if (imagescale != null) url += "?scale=" + imagescale + "sq"; 
			return url;
		}

		#endregion

		//------------------------- constructor -------------------------------
		internal RemoteBrokerV1(State state, RemotingClientContext remotingclientcx, IClientSessionStore sessionstore, BrokerDiscoveryData data) {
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
			IsZalsabexEssentials = data.IsEssentials;
			UserId = data.UserId;
			IsInternetDiscovery = data.IsInternetDiscovery;

			// Construction starts connecting at once.
			_Connect();
		}
		//-------------------------------------------------------------------
		//------------------------- methods ---------------------------------
		/** update the remote broker. This is called from the thread which received
		 * the discovery information, so we must defer updates to the proper thread.
		 */
		public void Update(BrokerDiscoveryData data) {
			// Update everything
			string newname = data.Name;
			IPAddress newaddress = data.Address;
			Guid newbrokerid = data.UniqueId;
			string newProtocolVersion = data.ProtocolVersion;
			string newProtocolHash = data.ProtocolHash;
			int newtcpport = data.TcpPort;
			int newhttpport = data.HttpPort;
			DeviceType newdevicetype = data.DeviceType;
			DeviceClass newdeviceclass = data.DeviceClass;
			var newIsDev = data.IsDev;
			var newDisplayVersion = data.DisplayVersion;
			var newOSVersion = data.OSVersion;
			var newIsEssentials = data.IsEssentials;
			var newUserId = data.UserId;
			var newIsInternetDiscovery = data.IsInternetDiscovery;
			Post(delegate {

			// can't yet force dupe except from disc or Essentials which are already authed
			if (newIsInternetDiscovery && !IsInternetDiscovery)
				return;
			
			LastSeen = RealTime.UtcNow;
			// If the announced address belongs to this machine, loopback is used instead.
			if (IPAddresses.GetAll().Contains(newaddress)) newaddress = IPAddress.Loopback;

			bool TryReconnect;
			if (Equals(newaddress, Address) &&
				newname == Name &&
				newbrokerid == this.BrokerId &&
				newProtocolVersion == this.ProtocolVersion &&
				newProtocolHash == ProtocolHash &&
				newtcpport == TcpPort &&
				newhttpport == HttpPort &&
				newdevicetype == DeviceType &&
				newdeviceclass == DeviceClass &&
				newIsDev == IsDev &&
				newDisplayVersion == DisplayVersion &&
				newOSVersion == OSVersion &&
				newIsEssentials == IsZalsabexEssentials &&
				newUserId == UserId &&
				newIsInternetDiscovery == IsInternetDiscovery
			)
				TryReconnect = this.ConnectionStatus == ConnectionStatus.StaleDiscoveryData;
			else {
				// don't reconnect if previous error was version
				// mismatch as protocol may have not changed.
				TryReconnect = !Equals(newaddress, Address) || newtcpport != TcpPort || newhttpport != HttpPort;
				
				WriteBarrier();
				Name = newname;
				Address = newaddress;
				BrokerId = newbrokerid;
				ProtocolVersion = newProtocolVersion;
				ProtocolHash = newProtocolHash;
				TcpPort = newtcpport;
				HttpPort = newhttpport;
				DeviceType = newdevicetype;
				DeviceClass = newdeviceclass;
				IsDev = newIsDev;
				DisplayVersion = newDisplayVersion;
				OSVersion = newOSVersion;
				IsZalsabexEssentials = newIsEssentials;
				UserId = newUserId;
				IsInternetDiscovery = newIsInternetDiscovery;
				// Changed fires once for the whole batch of updated fields.
				FireEvent(ChangedEvent, h => h(this));
			}
			// (re)connect if requested or necessary
			if (TryReconnect) _Connect();
			});
		}
		//--------------------------------------------------------
		private void _Disconnect() {
			// are we ready to change address/port?
			if (_client != null) {
				try {
					_client.Dispose();
				} catch (Exception) {} // already being disposed? ok
			}
		}
		private void _Connect() {
			// Nothing reconnects after Dispose, including timers that were queued earlier.
			if (_isdisposed) return;
			// new client for us
			WriteBarrier();
			// Any existing client is disposed before a new attempt starts.
			_Disconnect();
			// Reset our status
			if (_shortconnectioncount == 0) {
				_connectiter = 1;
				_connectdelay = FirstConnectDelay;
			}

			if (_shortconnectioncount < MaxConsecutiveShortConnections) {
				// The socket family follows Address, so IPv4 and IPv6 servers both work.
				_tcpclient = new TcpClient(Address.AddressFamily);
				_client = null;
				_remoteupdates = null;
				_ConnectOnce(_tcpclient);
			} else {
				// we're ignoring this server for a while
				Log.WriteWarning("ignoring " + Name + " (" + BrokerId + ") @ " + Address + ":" + TcpPort + " after " + _shortconnectioncount + " consecutive short connections");
				// This is the ban period. After it, the short-connection count is cleared and a
				// fresh connect cycle starts.
				CallingThread.Current.AddOneShotTimer(ShortConnectionBanDelay, delegate {
					if (_isdisposed) return;
					_shortconnectioncount = 0;
					_Connect();
				});
			}
		}
		private void _ConnectOnce(TcpClient tcpclient) {
			_ChangeStatus(ConnectionStatus.Connecting); // we are now connecting

			Log.WriteTrace("connecting to " + Name + " (" + BrokerId + ") @ " + Address + ":" + TcpPort + " (attempt " + _connectiter + "/" + MaxConnectIter + ")");

			// sometimes, we don't get a reply. In that case we can abort the connection
			bool connect_finished = false;
			// Starts a 5000 ms watchdog for this attempt. The timer and the connect callback share
			// connect_finished, so only the first of the two to run goes on.
			CallingThread.Current.AddOneShotTimer(5000, delegate {
				if (connect_finished) return;
				// If _tcpclient no longer matches tcpclient, a newer attempt has replaced this
				// one, and this late callback must not touch its state.
				if (_isdisposed || _tcpclient != tcpclient) return;
				connect_finished = true;
				Log.WriteTrace("connect timeout");
				_RetryConnectionIfNeeded(tcpclient);
			});
			// The connect callback runs on a socket thread. Every state change is therefore Posted
			// back to the owning thread.
			tcpclient.BeginConnect(Address, TcpPort, ar => {
				try {
					// finish the connection
					tcpclient.EndConnect(ar);
					// construct the client
					RemotingClient client = new RemotingClient(_remotingclientcx, _sessionstore, tcpclient.Client);
					RemotingTypeHelper.Register(client);

					// send an initialization message and wait for it to come back
					Post(delegate {
						// If the watchdog has already fired and scheduled a retry, a success that
						// arrives late is dropped here.
						if (connect_finished) return;
						connect_finished = true;
						// Here the socket connected but is no longer wanted. Dispose the new
						// client so it does not leak.
						if (_isdisposed || _tcpclient != tcpclient) {
							try {
								client.Dispose();
							} catch {} // already being disposed? ok
							return; // bail out
						}
						// set the client
						WriteBarrier();
						// _connecttime is the start point for measuring connection length in
						// _OnFailedConnection.
						_connecttime = RealTime.UtcNow;
						_client = client;
						_remoteupdates = new RemoteUpdates(_client);
						_client.ConnectionFailed += ev_connectionfailed;
						_Authenticate(tcpclient);
					});
				} catch (Exception e) {
					Post(delegate {
						if (connect_finished) return;
						connect_finished = true;
						if (_isdisposed || _tcpclient != tcpclient) return;
						// Connect error
						Log.WriteTrace("connect error: " + e.Message);
						_RetryConnectionIfNeeded(tcpclient);
					});
				}
			}, null);
		}
		void _Authenticate(TcpClient tcpclient) {
			_ChangeStatus(ConnectionStatus.Authenticating);
			Log.WriteDebug("auth with " + Name + " (" + BrokerId + "): Attempting to authenticate with no PIN");
			_client.SendRequest(
				new Eldelin.Msg.DistributedBroker.ConnectRequest {
					ClientBrokerId = _state.Config.UniqueId,
					ClientBrokerName = _state.Settings.MachineName,
					ProtocolVersion = Constants.ProtocolVersion,
					ProtocolHash = Constants.ProtocolHash,
					ClientBranch = Eldelin.Diagnostics.Debug.Version.Branch
				},
				(m, isf) => {
					if (_isdisposed || _tcpclient != tcpclient) return;
					if (m is Eldelin.Msg.DistributedBroker.InvalidVersionResponse) { Log.WriteDebug("Invalid Version");
						var invalid = (Eldelin.Msg.DistributedBroker.InvalidVersionResponse)m;
						// The reason and branch are set before the status change, so listeners see
						// them when InvalidVersion is reported.
						InvalidVersionReason =
							invalid.Reason == Eldelin.Msg.DistributedBroker.InvalidVersionReason.VersionMismatch ?
								InvalidVersionReason.VersionMismatch :
								InvalidVersionReason.Unspecified;
						BranchName = invalid.ServerBranch;
						_ChangeStatus(ConnectionStatus.InvalidVersion);
					} else {
						ev_connectresponse(tcpclient, m, isf);
					}
				});
		}

		void ev_connectresponse(TcpClient tcpclient,IMessage im,bool isfinal) {
			if (_isdisposed || _tcpclient != tcpclient) return;
			if (im is Eldelin.Msg.DistributedBroker.ConnectResponse) {
				// received a reply to our connectrequest. our status is Connected.
				var contreply = (Eldelin.Msg.DistributedBroker.ConnectResponse)im;
				// A different broker id means another server now answers at this address and port.
				// The discovery data is reported as stale so the collector can act on it.
				if (BrokerId != contreply.BrokerId) {
					Log.WriteWarning("got unexpected brokerid {0} (expected {1}). Aborting", contreply.BrokerId, BrokerId);
					_ChangeStatus(ConnectionStatus.StaleDiscoveryData);
					// inform the BrokerCollector that our discovery data is stale
					FireEvent(StaleDiscoveryDataEvent, h => h(this));
				} else {
					Log.WriteTrace("connected to " + Name + " (" + BrokerId + ")");
					// The client is captured here so that a reply arriving after a reconnect is
					// ignored.
					var client = _client;
					_client.GetService(Constants.BrokerObject, delegate(Result<object> result) {
						if (client != _client) return;
						if (result.IsSuccess) {
							WriteBarrier();
							_broker = (Broker)result.Value;
							_ChangeStatus(ConnectionStatus.Connected);
						} else {
							if (result.Status != Status.NetworkError)
								Log.WriteWarning("Failed getting broker object: " + result);
							_ChangeStatus(ConnectionStatus.StaleDiscoveryData);
						}
					});
				}
			} else if (im is Eldelin.Msg.DistributedBroker.UpdatesChangedResponse) {
				// Update notices can arrive on the same response path. They are ignored until a
				// client exists.
				if (_client == null) return;
				if (_remoteupdates != null)
					_remoteupdates.NotifyChanged((Eldelin.Msg.DistributedBroker.UpdatesChangedResponse)im);
			} else if (im is Eldelin.Msg.DistributedBroker.DisconnectedResponse) {
				// A server-side disconnect restarts the whole connect cycle.
				_Connect();
			}
		}

		private void _ChangeStatus(ConnectionStatus newstatus) {
			ConnectionStatus oldstatus = ConnectionStatus;
			// Setting the same status again fires no events and leaves the device map untouched.
			if (oldstatus == newstatus) return;

			// The device map lists this broker only while it is Connected. Every other status
			// removes the "broker/<id>" entry.
			if (newstatus == ConnectionStatus.Connected) {
				var dev = DeviceMap.Instance;
				var device = new DeviceMap.Device { Type = "broker", Id=BrokerId.ToString() };
				device.Information = new JDictionary(
					"name", Name,
					"protocol_version", ProtocolVersion,
					"protocol_hash", ProtocolHash,
					"role", "server",
					"ips", new JList {Address.ToString()},
					"version", DisplayVersion,
					"os_version", OSVersion
				);
				dev.ChangeNeighborhood(null, null, null, device, null);
			} else {
				DeviceMap.Instance.ChangeNeighborhood(null, null, null, null, "broker/" + BrokerId);
			}

			// InvalidVersionReason is kept only while the status is InvalidVersion.
			if (newstatus != ConnectionStatus.InvalidVersion) InvalidVersionReason = InvalidVersionReason.None;
			ConnectionStatus = newstatus;
			FireEvent(ConnectionStatusChangedEvent, h => h(this,oldstatus,newstatus));
			FireEvent(ChangedEvent, h => h(this));
		}
		void ev_writefailure(TcpClient client, Exception e) { Log.WriteWarning("write failure: " + e.Message);  _Connect(); }
		void _RetryConnectionIfNeeded(TcpClient tcpclient) {
			_ChangeStatus(ConnectionStatus.StaleDiscoveryData);
			// retry the connection
			if (_connectiter != MaxConnectIter) {
				// This is an exponential back-off. _connectiter starts at 1 and _connectdelay at
				// 500, so the retries wait 500, 1000, 2000, 4000 and 8000 ms. That gives six
				// attempts in all, then the code gives up.
				CallingThread.Current.AddOneShotTimer(_connectdelay, delegate {
					if (_isdisposed || _tcpclient != tcpclient) return;
					if (_tcpclient != null) _tcpclient.Close();
					// Each retry gets a new socket of the same address family. Assigning it to
					// _tcpclient makes any callbacks from the previous socket ignore themselves.
					_tcpclient = tcpclient = new TcpClient(Address.AddressFamily);
					_ConnectOnce(tcpclient);
				});
				_connectiter++;
				_connectdelay *= 2;
			} else {
				// not working and we gave up.
				_ChangeStatus(ConnectionStatus.StaleDiscoveryData);
				_Disconnect();
			}
		}

		private void _OnFailedConnection() {
			Log.WriteTrace("Connection dropped: " + Name + " (" + BrokerId + ") @ " + Address + ":" + TcpPort);
			double howlongwasit = (RealTime.UtcNow - _connecttime).TotalMilliseconds;
			// A connection that drops within 8000 ms counts as short. After 5 short ones in a row,
			// _Connect stops trying for 120000 ms.
			if (howlongwasit < ShortConnectionThreshold) {
				// connection was short... this is bad
				_shortconnectioncount++;
				Log.WriteWarning("connection lasted only {0}ms--not good.", howlongwasit);
			} else {
				// this connection was long... don't hold previous failures against it
				_shortconnectioncount = 0;
			}
			// initiate a reconnection with a little delay. this is safe to call
			// from the RemotingClient's receiver thread.
			CallingThread.Current.AddOneShotTimer(FirstConnectDelay, delegate { _Connect(); });
		}
		private void ev_connectionfailed(RemotingBaseProtocol client) {
			Post(delegate {
				// A failure report from a client that has already been replaced is ignored.
				if (client != _client) return;
				_OnFailedConnection();
			});
		}
		//--------------------------------------------------------
		/// <summary>
		/// Compares the identifier, network port, and IP address of this and another remote broker to see if
		/// they are the same.
		/// </summary>
		/// <param name="data">The discovery infor for another broker</param>
		/// <returns>True if ether or both the broker ID or IP address and network port are equal. Use case: reinstalled software gives a new ID address, the 
		/// a loss of network connectivity gives a new IP address. Either is caught.</returns>
		public bool Matches(BrokerDiscoveryData data) { return (BrokerId == data.UniqueId || (Address.Equals(data.Address) && TcpPort.Equals(data.TcpPort))); }
		private void OnForceBrokerLost(int step) {
			FireEvent(ForceBrokerLostEvent, h => h(this));
		}
		//--------------------------------------------------------
		public void Dispose() {
			// The flag is set first, so pending timers and callbacks see it and stop.
			_isdisposed = true;
			_Disconnect();
		}
		public void DisableResumeOnNextDisconnect() { }
	}
}
