/*
 * Maintains the client side of a link to one remote broker that is found through discovery
 * broadcasts. Update merges each broadcast into a sorted, capped list, picks the best entry
 * (non-internet first) and keeps one InitConnection per distinct endpoint. A two-second heartbeat
 * starts those attempts while no client is live and aborts them once one is. Each attempt opens
 * TCP, does the handshake, and then either resumes the frozen client's session or starts a new
 * one. The parent then takes the socket, sends a ConnectRequest and fetches the broker object
 * before reporting Connected. On a soft drop the client is frozen for up to sixteen hours so a
 * later attempt can resume it, and most methods assert they run on the misc thread.
 */
using Base;
using Messaging;
using Zalsabex.Broker.Remoting;
using Zalsabex.BitsManagement;
using Zalsabex.Logging;
using System;
using Zalsabex;
using Zalsabex.Analytics;
using Zalsabex.Broker.Api;
using DeviceClass = Zalsabex.Broker.Api.DeviceClass;
using Eldelin;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Zalsabex.Broker.Distributed
{
	/// <summary>
	/// Most identity properties read through _payloads, so they change whenever Update or a new
	/// connection swaps the payloads.
	/// </summary>
	public class RemoteBrokerV2 : Zalsabex.Concurrency.SharedObject<RemoteBrokerV2, MiscThread>, RemoteBroker, IDisposable, IRemoteBroker
	{
		public Guid BrokerId => Read(self => self._payloads.ConnectedFirst.UniqueId);
		public string UserId => Read(self => self._payloads.ConnectedFirst.UserId);
		public string Name => Read(self => self._payloads.ConnectedFirst.Name);
		public string ProtocolVersion => Read(self => self._payloads.ConnectedFirst.ProtocolVersion);
		public string ProtocolHash => Read(self => self._payloads.ConnectedFirst.ProtocolHash);
		public DeviceType DeviceType => Read(self => self._payloads.ConnectedFirst.DeviceType);
		public DeviceClass DeviceClass => Read(self => self._payloads.ConnectedFirst.DeviceClass);
		public IPAddress Address => Read(self => self._payloads.ConnectedFirst.Address);
		public int TcpPort => Read(self => self._payloads.ConnectedFirst.TcpPort);
		public int HttpPort => Read(self => self._payloads.ConnectedFirst.HttpPort);
		public bool IsDev => Read(self => self._payloads.ConnectedFirst.IsDev);
		public string DisplayVersion => Read(self => self._payloads.DisplayVersion);
		public string OSVersion => Read(self => self._payloads.OSVersion);
		public bool IsInternetDiscovery => Read(self => self._payloads.ConnectedFirst.IsInternetDiscovery);
		/// <summary>
		/// Set only from an InvalidVersionResponse during authentication.
		/// </summary>
		public string BranchName { get; private set; }
		/// <summary>
		/// Changed only through ChangeStatus, which also updates DeviceMap and fires
		/// ConnectionStatusChanged.
		/// </summary>
		public ConnectionStatus ConnectionStatus { get; private set; }
		public DateTime LastSeen => Read(self => self._last_seen);
		/// <summary>
		/// True only once the broker object has been fetched after authentication; a client that is
		/// still authenticating does not count.
		/// </summary>
		public bool IsConnected => Read(self => self._client != null && self._broker != null);
		public IMessageClient Message => Read(self => self._client);
		public Zalsabex.Broker.Api.Broker Broker => Read(self => self._broker);
		public Api.Updates Updates => Read(self => self._remoteupdates);
		public InvalidVersionReason InvalidVersionReason { get; private set; }
		public string BaseUrl => "http://" + AddressString + ":" + HttpPort;
		/// <summary>
		/// True after a soft disconnect, while the old client is kept for a resume attempt and no
		/// live client exists yet.
		/// </summary>
		public bool IsResumingConnection => Read(self => self._frozenClient != null && self._client == null);

		readonly Logger Log = new Logger("remoting/remotebrokerv2", "remotingdebug", Bits.Gate(new[] { "zalsabex.broker.remoting_debug" }), null, null, false);
		readonly State _state;
		bool _isdisposed = false;
		readonly CallingThread.TimerOwner _heartbeatTimer = new CallingThread.TimerOwner();
		Zalsabex.Broker.Api.Broker _broker;
		RemoteUpdates _remoteupdates;
		RemotingClientContext _remotingclientcx;
		IClientSessionStore _sessionstore;
		/// <summary>
		/// The live client; null while disconnected, frozen or not yet initialized.
		/// </summary>
		RemotingClientV2 _client;
		/// <summary>
		/// Session id from the init reply; it is sent back in a later resume request.
		/// </summary>
		Guid _sessionId;
		/// <summary>
		/// Also serves as an identity token: authentication callbacks compare against it and drop
		/// replies that belong to a replaced connection.
		/// </summary>
		TcpClient _tcpclient;

		// broker client that is no longer connected has a chance to resume if core reconnects from same session.
		RemotingClientV2 _frozenClient;
		/// <summary>
		/// Heartbeat disposes the frozen client once this timestamp is older than
		/// FrozenClientTimeout.
		/// </summary>
		DateTime _freezeTimestamp;
		static readonly TimeSpan FrozenClientTimeout = TimeSpan.FromHours(16);

		// new broadcasts are added to the front of the data list.
		// entries are never updated in place because they are immutable and someone might already have a reference.
		const int MaxStoredDiscoveryData = 50;
		/// <summary>
		/// Kept sorted, capped at MaxStoredDiscoveryData, and reduced by Update so that every entry
		/// shares one UniqueId.
		/// </summary>
		List<BrokerDiscoveryData> _data = new List<BrokerDiscoveryData>();

		/// <summary>
		/// Refreshed by non-internet discovery, by a handshake acknowledgement and by any read on
		/// the live client.
		/// </summary>
		DateTime _last_seen = DateTime.UtcNow;
		DiscoveryPayloads<BrokerDiscoveryData, IBrokerConnectionData> _payloads;

		/// <summary>
		/// One-shot flag: the next Disconnect consumes it and is forced to be hard, which discards
		/// the frozen client.
		/// </summary>
		bool _disable_resume_on_next_disconnect;

		/// <summary>
		/// Lets only one InitConnection at a time decide between resume and init and run that
		/// exchange; other attempts wait here until it finishes.
		/// </summary>
		readonly SemaphoreSlim _resume_conn_mutex = new SemaphoreSlim(1);
		/// <summary>
		/// One attempt object per distinct endpoint in _data, kept in step by Update and disposed
		/// on removal or Dispose.
		/// </summary>
		readonly Dictionary<ConnectionKey, InitConnection> _initconns = new Dictionary<ConnectionKey, InitConnection>();

		/// <summary>
		/// Normalized endpoint identity, so duplicate reports of the same endpoint collapse to one
		/// InitConnection.
		/// </summary>
		class ConnectionKey
		{
			public IPAddress Address;
			public int TcpPort;
			public int? TcpPortV2;
			public int HttpPort;
			public Guid UniqueId;

			public ConnectionKey(IBrokerConnectionData data)
			{
				Address = data.Address;
				if (Address.IsIPv4MappedToIPv6)
					Address = Address.MapToIPv4();
				// An address listed by IPAddresses.GetAll is replaced with loopback, so a broker
				// on this machine reported under any of its own addresses maps to one key.
				if (IPAddresses.GetAll().Contains(Address))
					Address = IPAddress.Loopback;
				TcpPort = data.TcpPort;
				TcpPortV2 = data.TcpPortV2;
				HttpPort = data.HttpPort;
				UniqueId = data.UniqueId;
			}

			/// <summary>
			/// Equal only when all five fields match; two null TcpPortV2 values compare equal.
			/// </summary>
			public override bool Equals(object oother)
			{
				ConnectionKey other = oother as ConnectionKey;
				if (other == null) return false;
				return
					other.Address.Equals(Address) &&
					other.TcpPort == TcpPort &&
					other.TcpPortV2 == TcpPortV2 &&
					other.HttpPort == HttpPort &&
					other.UniqueId == UniqueId;
			}

			/// <summary>
			/// A null TcpPortV2 hashes as 0; keys that are equal under Equals always produce the
			/// same hash.
			/// </summary>
			public override int GetHashCode()
			{
				return Address.GetHashCode() ^ TcpPort.GetHashCode() ^ (TcpPortV2 ?? 0).GetHashCode() ^ HttpPort.GetHashCode() ^ UniqueId.GetHashCode();
			}
		}

		/// <summary>
		/// State machine for one connection attempt: Idle, ConnectingTcp, Handshake, then Init or
		/// Resume, then Ready or Failed. Consume returns it to Idle, and Connect only starts from
		/// Idle or Failed.
		/// </summary>
		class InitConnection : IDisposable
		{
			enum InitConnectionState
			{
				Idle = 0,
				ConnectingTcp,
				Handshake,
				Init,
				Resume,
				Ready,
				Failed,
			}

			readonly Logger Log;
			readonly RemoteBrokerV2 _parent;
			BrokerDiscoveryData _data;
			readonly Guid _id;

			// note that this throttle isn't enough to prevent the remote from opening too many
			// simultaneous connections where they are all still in flight, which they may be
			// because the remote is still establishing the connection. we do handle this
			// (which is why we have seq) but it's slightly horrible and involves hanging up.
			const int ThrottleBurst = 10;
			static readonly TimeSpan ThrottleMinInterval = TimeSpan.FromSeconds(0.5);
			static readonly TimeSpan ThrottleRateInterval = TimeSpan.FromSeconds(5.0);
			DateTime? _throttle_base;
			DateTime? _throttle_last;
			double _throttle_reservoir = ThrottleBurst;
			/// <summary>
			/// Token bucket holding up to ThrottleBurst tokens, refilled at one token per
			/// ThrottleRateInterval, with attempts spaced at least ThrottleMinInterval apart. Each
			/// pass takes one token. Sleeping always loops back, so the refill and the spacing are
			/// checked again after every wait.
			/// </summary>
			async Task ThrottleOutgoingConnections()
			{
				while (true)
				{
					DateTime now = DateTime.UtcNow;
					if (this._throttle_last is { } last)
					{
						TimeSpan wait = now - last;
						// If the last attempt was 0.2 s ago, this waits 0.3 s and then
						// re-evaluates from the top.
						if (wait < ThrottleMinInterval)
						{
							Log.WriteDebug($"throttling outgoing connection for {(ThrottleMinInterval - wait).TotalSeconds}s based on ThrottleMinInterval");
							await Task.Delay(ThrottleMinInterval - wait);
							continue;
						}
					}

					// On the first call no base time exists, so the delta is zero and the bucket
					// stays at its starting full value of ThrottleBurst.
					TimeSpan delta = now - (this._throttle_base ?? now);
					this._throttle_reservoir += delta.TotalSeconds / ThrottleRateInterval.TotalSeconds;
					if (this._throttle_reservoir > ThrottleBurst)
					{
						this._throttle_reservoir = ThrottleBurst;
					}
					this._throttle_base = now;

					if (this._throttle_reservoir >= 1.0)
					{
						this._throttle_reservoir -= 1.0;
						this._throttle_last = now;
						return;
					}

					// Sleeps until one token has refilled; for example a reservoir of 0.2 gives (1
					// - 0.2) × 5 = 4 s.
					TimeSpan tosleep = TimeSpan.FromSeconds((1.0 - this._throttle_reservoir) * ThrottleRateInterval.TotalSeconds);
					Log.WriteDebug($"throttling outgoing connection for {tosleep.TotalSeconds}s based on ThrottleRateInterval");
					await Task.Delay(tosleep);
				}
			}

			// sequence number gets incremented every time we cancel a connection to make
			// sure that we don't accidentally do something from an earlier connection attempt
			// when returning from an await or semaphore entry, which could cause us to open
			// more than one connection to the same initconn.
			int _seq;

			/// <summary>
			/// Only Connect, Consume and Abort change this, all on the misc thread.
			/// </summary>
			InitConnectionState _state;

			/// <summary>
			/// Owned here until Consume hands it to the parent or Cleanup closes it.
			/// </summary>
			TcpClient _client;
			CancellationTokenSource _connectCts;

			/// <summary>
			/// Must be created on the parent's misc thread; the log prefix uses the first four
			/// characters of a fresh id.
			/// </summary>
			public InitConnection(RemoteBrokerV2 parent, BrokerDiscoveryData data)
			{
				parent._state.MiscThread.Check();
				this._id = Guid.NewGuid();
				this.Log = parent.Log.WithPrefix($"InitConnection id={this._id.ToString().Substring(0, 4)} {data.Name}@{data.Address}:{data.TcpPortV2}");
				this.Log.WriteTrace("Connected");
				this._parent = parent;
				this._data = data;
			}

			/// <summary>
			/// Runs one attempt in the background; every failure is caught below and leaves the
			/// object Failed, so the next heartbeat can retry. Because the heartbeat calls this
			/// every two seconds, the state check below keeps attempts from running in parallel.
			/// </summary>
			public async void Connect()
			{
				var bytes = new byte[6];
				CancellationToken ct;

				this._parent._state.MiscThread.Check();
				if (this._state != InitConnectionState.Idle &&
					this._state != InitConnectionState.Failed)
				{
					return;
				}
				// Idle and Failed states normally have no client, because both Cleanup and Consume
				// clear it.
				if (this._client != null)
				{
					throw new InvalidOperationException("attempted to connect with _client != null");
				}

				this._connectCts = new CancellationTokenSource();
				// The five-second deadline starts before throttling. If the throttle sleeps 4 s,
				// only about 1 s remains for the TCP connect and all message exchanges.
				this._connectCts.CancelAfter(TimeSpan.FromSeconds(5));
				ct = this._connectCts.Token;

				// Cleanup and Consume increment _seq. Each check against this captured value makes
				// a stale continuation return without touching the newer state.
				var seq = ++this._seq;

				try
				{
					// Unwraps an IPv4-mapped address so the socket is created with the family that
					// matches the target.
					var address = this._data.Address.IsIPv4MappedToIPv6 ? this._data.Address.MapToIPv4() : this._data.Address;
					Log.WriteDebug($"connecting to server {address}:{this._data.TcpPortV2} [{this._data.Name}]");
					this._state = InitConnectionState.ConnectingTcp;
					this._client = new TcpClient(address.AddressFamily);

					await this.ThrottleOutgoingConnections();

					// TcpPortV2 is non-null here because Update discards discovery data that lacks
					// it.
					await this._client.ConnectAsync(address, this._data.TcpPortV2.Value).Cancelify(ct);
					// When aborted meanwhile, the client now belongs to Cleanup or to a newer
					// attempt, so this returns silently.
					if (this._seq != seq) return;

					this._client.Client.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, 1);

					this.Log.WriteDebug($"sending handshake request with id={this._data.UniqueId} clientid={this._parent._state.Config.UniqueId}");
					this._state = InitConnectionState.Handshake;
					// The request carries the remote broker's id and this node's own id.
					byte[] request = InitProtocolV2.Pack(4, _data.UniqueId, this._parent._state.Config.UniqueId);
					int sent = await this._client.Client.SendAsync(request, 0, request.Length, SocketFlags.None).Cancelify(ct);
					// A failed thread check is only logged, so the attempt continues even if the
					// continuation resumed elsewhere.
					try
					{
						this._parent._state.MiscThread.Check();
					}
					catch (Exception checkex)
					{
						this.Log.WriteException("check thread after cancelify 1:", checkex);
					}
					if (this._seq != seq) return;
					// A short send is treated as a failure and ends in the catch block as Failed.
					if (sent != request.Length) throw new Exception("incomplete send");

					this.Log.WriteDebug("awaiting handshake response");

					// Expects the whole six-byte header from one receive; fewer bytes counts as
					// failure and is not retried.
					int received = await this._client.Client.ReceiveAsync(bytes, 0, bytes.Length, SocketFlags.None).Cancelify(ct);
					try
					{
						this._parent._state.MiscThread.Check();
					}
					catch (Exception checkex)
					{
						this.Log.WriteException("check thread after cancelify 2:", checkex);
					}
					if (this._seq != seq) return;
					if (received != bytes.Length) throw new Exception("incomplete receive");

					this.Log.WriteDebug("validating header");
					int type = InitProtocolV2.ValidateHeader(bytes);
					// Only the reply the message names as RES_HANDSHAKE_ACK lets the attempt
					// continue.
					if (type != 128) throw new InvalidOperationException($"got {type} instead of RES_HANDSHAKE_ACK");

					// this is largely academic at this point because it is quite likely that
					// whichever core we just talked to, the discovery data useragent wasn't us.
					this._parent.GotSignsOfLife();

					// Waiting is bounded by the same deadline. On timeout the wait throws before
					// the lock is taken, so the finally that releases it is never reached.
					await this._parent.LockResume(ct);
					try
					{
						// If another attempt won while this one waited, the parent's heartbeat has
						// aborted this one, so it stops here.
						if (this._seq != seq) return;

						// A frozen client means a resumable session exists, so resume is tried
						// before falling back to a fresh init.
						if (this._parent._frozenClient != null)
						{
							this.Log.WriteDebug("sending resume request");
							this._state = InitConnectionState.Resume;
							// Sends the saved session id, the frozen client's last received
							// sequence plus one (41 gives 42), and its earliest buffered sequence.
							byte[] resume = InitProtocolV2.Pack(3, this._parent._sessionId,
																this._parent._frozenClient.LastReceivedSeq + 1,
																this._parent._frozenClient.EarliestBufferedSeq);
							int numsent = await this._client.Client.SendAsync(resume, 0, resume.Length, SocketFlags.None).Cancelify(ct);
							try
							{
								this._parent._state.MiscThread.Check();
							}
							catch (Exception checkex)
							{
								this.Log.WriteException("check thread after cancelify 3:", checkex);
							}
							if (this._seq != seq) return;

							if (numsent != resume.Length) throw new Exception("incomplete send");

							this.Log.WriteDebug("awaiting resume response");

							int received2 = await this._client.Client.ReceiveAsync(bytes, 0, bytes.Length, SocketFlags.None).Cancelify(ct);
							try
							{
								this._parent._state.MiscThread.Check();
							}
							catch (Exception checkex)
							{
								this.Log.WriteException("check thread after cancelify 4:", checkex);
							}
							if (this._seq != seq) return;
							if (received2 != bytes.Length) throw new Exception("incomplete receive");

							this.Log.WriteDebug("validating header");
							int type2 = InitProtocolV2.ValidateHeader(bytes);
							// Per the log, the remote answered the resume with a new session;
							// NotifyInited then disposes the frozen client.
							if (type2 == 133)
							{
								this.Log.WriteDebug("resume -> inited");

								byte[] sessionid2 = new byte[16];
								received2 = await this._client.Client.ReceiveAsync(sessionid2, 0, sessionid2.Length, SocketFlags.None).Cancelify(ct);
								try
								{
									this._parent._state.MiscThread.Check();
								}
								catch (Exception checkex)
								{
									this.Log.WriteException("check thread after cancelify 5:", checkex);
								}
								if (this._seq != seq) return;
								if (received2 != sessionid2.Length) throw new Exception("incomplete receive");

								var sessionid = new Guid(sessionid2);
								this._state = InitConnectionState.Ready;
								this._parent.NotifyInited(this, sessionid);
								return;
							}
							else if (type2 == 132)
							{
								this.Log.WriteDebug("resume -> resumed");

								// The resumed reply carries an eight-byte sequence number, which
								// is passed on to the frozen client's SetSocket.
								byte[] then = new byte[8];
								int offset = 0;
								received2 = await this._client.Client.ReceiveAsync(then, 0, then.Length, SocketFlags.None).Cancelify(ct);
								try
								{
									this._parent._state.MiscThread.Check();
								}
								catch (Exception checkex)
								{
									this.Log.WriteException("check thread after cancelify 6:", checkex);
								}
								if (this._seq != seq) return;
								if (received2 != then.Length) throw new Exception("incomplete receive");
								// Reads the long at offset 0 and advances offset.
								long fromseq = RemotingUtils.ReadFixedLong(then, ref offset);

								this._state = InitConnectionState.Ready;
								this._parent.NotifyResumed(this, fromseq);
								return;
							}
							else
							{
								throw new InvalidOperationException($"got {type2} instead of RES_RESUME_ACK_*");
							}
						}
						else
						{
							// With no session to resume, sends a bare init request and expects a
							// new session id back.
							this.Log.WriteDebug("sending init request");
							this._state = InitConnectionState.Init;
							byte[] init = InitProtocolV2.Pack(2);
							int sent2 = await this._client.Client.SendAsync(init, 0, init.Length, SocketFlags.None).Cancelify(ct);
							try
							{
								this._parent._state.MiscThread.Check();
							}
							catch (Exception checkex)
							{
								this.Log.WriteException("check thread after cancelify 7:", checkex);
							}
							if (this._seq != seq) return;
							if (sent2 != init.Length) throw new Exception("incomplete send");

							this.Log.WriteDebug("awaiting init response");

							int received2 = await this._client.Client.ReceiveAsync(bytes, 0, bytes.Length, SocketFlags.None).Cancelify(ct);
							try
							{
								this._parent._state.MiscThread.Check();
							}
							catch (Exception checkex)
							{
								this.Log.WriteException("check thread after cancelify 8:", checkex);
							}
							if (this._seq != seq) return;
							if (received2 != bytes.Length) throw new Exception("incomplete receive");

							this.Log.WriteDebug("validating header");
							int type2 = InitProtocolV2.ValidateHeader(bytes);
							if (type2 != 130) throw new InvalidOperationException($"got {type2} instead of RES_INIT_ACK");

							// The session id follows the header as sixteen raw bytes and becomes a
							// Guid.
							byte[] sessionid2 = new byte[16];
							received2 = await this._client.Client.ReceiveAsync(sessionid2, 0, sessionid2.Length, SocketFlags.None).Cancelify(ct);
							try
							{
								this._parent._state.MiscThread.Check();
							}
							catch (Exception checkex)
							{
								this.Log.WriteException("check thread after cancelify 9:", checkex);
							}
							if (this._seq != seq) return;
							if (received2 != sessionid2.Length) throw new Exception("incomplete receive");

							var sessionid = new Guid(sessionid2);
							this._state = InitConnectionState.Ready;
							this._parent.NotifyInited(this, sessionid);
							return;
						}
					}
					finally
					{
						// Runs on every path, including returns and exceptions. NotifyInited and
						// NotifyResumed are called inside the lock, so their synchronous part
						// completes before another attempt can enter.
						this._parent.UnlockResume();
					}
				}
				catch (Exception e)
				{
					// Errors from a superseded attempt are dropped; its socket was already closed
					// by Cleanup, which often causes the error itself.
					if (this._seq != seq) return;

					// Socket and IO errors are expected network noise and are logged without a
					// stack trace.
					if (e is SocketException || e is System.IO.IOException)
					{
						this.Log.WriteDebug($"{this._state} failed: {e.Message}");
					}
					else
					{
						this.Log.WriteDebug($"{this._state} failed: {e}");
					}
					// Closes the socket and marks the attempt Failed; the next heartbeat retries,
					// subject to the throttle.
					this.Cleanup();
					this._state = InitConnectionState.Failed;
					return;
				}
			}

			/// <summary>
			/// Transfers ownership of the socket to the caller and bumps _seq. It returns to Idle
			/// so a later heartbeat can reconnect if the parent loses its client.
			/// </summary>
			public (BrokerDiscoveryData, TcpClient) Consume()
			{
				this._parent._state.MiscThread.Check();
				if (this._state != InitConnectionState.Ready)
				{
					throw new InvalidOperationException("can't consume non-ready initconnection");
				}
				var ret = this._client;
				this._client = null;
				this._seq++;
				this._state = InitConnectionState.Idle;
				return (this._data, ret);
			}

			/// <summary>
			/// Compares by reference, so a fresh but identical entry still replaces the stored one.
			/// </summary>
			public void RefreshData(BrokerDiscoveryData data)
			{
				this._parent._state.MiscThread.Check();
				if (this._data == data)
				{
					return;
				}
				this._data = data;
			}

			/// <summary>
			/// Acts only while a client exists. It cancels any pending operation, closes the socket
			/// and bumps _seq, which invalidates the running Connect.
			/// </summary>
			void Cleanup()
			{
				this._parent._state.MiscThread.Check();

				if (this._client != null)
				{
					this.Log.WriteDebug("aborting connection");
					this._connectCts?.Cancel();
					this._client?.Close();
					this._client = null;
					this._connectCts = null;
					this._seq++;
				}
			}

			/// <summary>
			/// Failed and in-flight attempts both go back to Idle; an Idle attempt is left
			/// untouched.
			/// </summary>
			public void Abort()
			{
				this._parent._state.MiscThread.Check();

				if (this._state == InitConnectionState.Idle)
				{
					return;
				}

				this.Cleanup();
				this._state = InitConnectionState.Idle;
			}

			public override string ToString()
			{
				return $"InitConnection[{this._data.Name}@{this._data.Address}:{this._data.TcpPortV2}, state={this._state}]";
			}

			/// <summary>
			/// Disposing the attempt only aborts it; the object holds no other resources.
			/// </summary>
			public void Dispose()
			{
				Log.WriteTrace("disposed");
				this.Abort();
			}
		}

		/// <summary>
		/// Must run on the misc thread, because the heartbeat timer is registered on the current
		/// CallingThread. Update is posted, so the discovery data may not be applied yet when the
		/// constructor returns.
		/// </summary>
		internal RemoteBrokerV2(State state, RemotingClientContext remotingclientcx, IClientSessionStore sessionstore, BrokerDiscoveryData data)
		{
			state.MiscThread.Check();
			this.Log = this.Log.WithPrefix(data.Name);
			this._state = state;
			this._remotingclientcx = remotingclientcx;
			this._sessionstore = sessionstore;
			this.Update(data);

			this._heartbeatTimer.TrySetTimer(
				() => CallingThread.Current.AddPeriodicTimer(
					TimeSpan.FromSeconds(2),
					() =>
					{
						// Once disposed, the callback returns true without beating; otherwise it
						// runs a heartbeat and returns false.
						if (this._isdisposed)
						{
							return true;
						}
						this.Heartbeat("timer");
						return false;
					}
				)
			);
		}

		/// <summary>
		/// Merges one discovery broadcast into _data, reselects the best entry, reconciles
		/// InitConnections with the endpoints now known, and runs a heartbeat.
		/// </summary>
		public void Update(BrokerDiscoveryData data)
		{
			this.Post(() =>
			{
				if (data.TcpPortV2 == null)
				{
					// all new broker versions will report tcp v2 support. if we are getting anything legacy
					// for something we've seen it with v2
					Log.WriteWarning("ignoring discovery data that is missing tcpv2 port, because we previously got a tcpv2 port for this core");
					return;
				}

				// Drops any stored entry IsFungible considers interchangeable with the new one, so
				// the new entry replaces it instead of duplicating it.
				this._data.RemoveAll(x => x.IsFungible(data));
				this._data.Add(data);
				this._data.Sort();

				// Internet discovery alone does not refresh LastSeen.
				if (!data.IsInternetDiscovery)
				{
					this._last_seen = DateTime.UtcNow;
				}

				// Removing index 50 repeatedly trims the sorted list from its tail; for example 52
				// entries lose two.
				while (this._data.Count > MaxStoredDiscoveryData)
				{
					this._data.RemoveAt(MaxStoredDiscoveryData);
				}

				// If entries disagree on UniqueId, keeps the id of the first non-internet entry
				// (or of the first entry) and drops the rest. For example, a LAN entry for A next
				// to an internet entry for B leaves only A.
				while (this._data.Select(x => x.UniqueId).Distinct().Count() > 1)
				{
					var uniqueid = (this._data.FirstOrDefault(x => !x.IsInternetDiscovery) ?? this._data.First()).UniqueId;
					this._data.RemoveAll(x => uniqueid != x.UniqueId);
				}

				// A local broadcast always wins over internet discovery when both exist.
				BrokerDiscoveryData best = this._data.FirstOrDefault(x => !x.IsInternetDiscovery) ?? this._data.First();

				bool changed = false;
				if (!this._payloads.IsBest(best))
				{
					this.WriteBarrier(false);
					this._payloads = this._payloads.WithBest(best);
					changed = true;
				}

				// When the connected entry has the same endpoint key as best but is another
				// object, it is replaced so Connected refers to a current entry in _data.
				if (this._payloads.Connected != null && this._payloads.Connected != best && new ConnectionKey(this._payloads.Connected).Equals(new ConnectionKey(best)))
				{
					this.WriteBarrier(false);
					// connected really should already be a reference to one of the things in _data
					this._payloads = this._payloads.WithConnected(best);
					changed = true;
				}

				if (changed)
				{
					this.OnChanged();
				}

				// Several entries may map to one key, such as an IPv4 report and its mapped IPv6
				// twin; they yield a single InitConnection.
				var currentConnectionKeys = this._data.ToDictionaryDupsOk(
					x => new ConnectionKey(x),
					x => x
				);

				// ToList snapshots the keys, because the dictionary is modified inside the loop.
				foreach (var removedkey in this._initconns.Keys.Where(x => !currentConnectionKeys.ContainsKey(x)).ToList())
				{
					this._initconns[removedkey].Dispose();
					this._initconns.Remove(removedkey);
				}
				foreach (var key in currentConnectionKeys.Where(x => !this._initconns.ContainsKey(x.Key)).ToList())
				{
					this._initconns[key.Key] = new InitConnection(this, key.Value);
				}

				// Keeps the attempt for the best endpoint pointed at the newest data object.
				if (this._initconns.TryGetValue(new ConnectionKey(best), out var initconn))
				{
					initconn.RefreshData(best);
				}

				// Lets new endpoints start connecting at once instead of waiting up to two seconds
				// for the timer.
				this.Heartbeat("update");
			});
		}

		async Task LockResume(CancellationToken ct)
		{
			await this._resume_conn_mutex.WaitAsync(ct);
		}

		void UnlockResume()
		{
			this._resume_conn_mutex.Release();
		}

		/// <summary>
		/// Called by an InitConnection while it holds the resume lock. It reattaches the frozen
		/// client to the new socket starting at from_seq, and the following heartbeat aborts the
		/// other attempts because _client is now set.
		/// </summary>
		void NotifyResumed(InitConnection conn, long from_seq)
		{
			this.WriteBarrier(false);
			this.Log.WriteTrace($"resuming with {conn}");

			var (data, tcpclient) = conn.Consume();
			this._tcpclient = tcpclient;
			this._client = this._frozenClient;
			this._frozenClient = null;
			this._client.SetSocket(tcpclient.Client, from_seq);
			this._payloads = this._payloads.WithConnected(data);

			this.Heartbeat("NotifyResumed");
			this.OnChanged();
			this.ChangeStatus(ConnectionStatus.Connected);
		}

		/// <summary>
		/// Builds a fresh client on the socket taken from conn, replacing any frozen one. After
		/// type registration it starts the client and authenticates, but only if no other
		/// connection replaced it meanwhile.
		/// </summary>
		async void NotifyInited(InitConnection conn, Guid sessionId)
		{
			var (data, tcpclient) = conn.Consume();

			this.Log.WriteTrace($"initializing with {conn}");
			this.WriteBarrier(false);

			// The remote issued a new session, so the frozen client can never resume and is
			// discarded.
			if (this._frozenClient != null)
			{
				this._frozenClient.Dispose();
				this._frozenClient = null;
				this.ChangeStatus(ConnectionStatus.NotConnected);
			}

			Action<long, string> ev = null;
			// Latency analytics are attached only when this flag is on when the client is built.
			if (Bits.Get("zalsabex.broker.remoting.latency_analytics_enabled").GetBool(false))
			{
				ev = ev_latency;
			}

			var client = this._client = new RemotingClientV2(this._remotingclientcx, this._sessionstore, tcpclient.Client, ev);
			this._client.ConnectionFailed += this.OnConnectionFailed;
			this._client.ProtocolViolation += this.OnProtocolViolation;
			this._client.ReadSomething += OnReadSomething;
			this._sessionId = sessionId;
			this._payloads = this._payloads.WithConnected(data);
			this._tcpclient = tcpclient;
			this._remoteupdates = new RemoteUpdates(this._client);

			this.Heartbeat("NotifyInited");
			this.OnChanged();

			// Registration runs off the misc thread; during the await, a disconnect or another
			// init can replace _client.
			await Task.Run(() => RemotingTypeHelper.Register(client));

			if (this._client == client)
			{
				client.Start();
				this.Authenticate(tcpclient);
			}
		}

		/// <summary>
		/// With a live client, aborts every attempt; without one, calls Connect on each, which does
		/// nothing unless the attempt is Idle or Failed. It also expires a frozen client after
		/// FrozenClientTimeout and fires Changed on every call, including each timer tick.
		/// </summary>
		void Heartbeat(string reason)
		{
			if (this._client != null)
			{
				foreach (var value in this._initconns.Values)
				{
					value.Abort();
				}
			}
			else
			{
				foreach (var value in this._initconns.Values)
				{
					value.Connect();
				}
			}
			this.WriteBarrier(false);

			if (this._frozenClient != null)
			{
				var now = DateTime.UtcNow;
				if (now - this._freezeTimestamp > FrozenClientTimeout)
				{
					this.Log.WriteTrace($"disposing frozen client since we havent seen them in {FrozenClientTimeout}");
					this._frozenClient.Dispose();
					this._frozenClient = null;
					this.ChangeStatus(ConnectionStatus.NotConnected);
				}
			}

			this.OnChanged();
		}

		public void DisableResumeOnNextDisconnect()
		{
			this.Post(() =>
			{
				this.Log.WriteTrace("Disabling resume on next disconnect...");
				this._disable_resume_on_next_disconnect = true;
			});
		}

		/// <summary>
		/// A soft disconnect freezes the live client for a later resume and reports Reconnecting. A
		/// hard one also disposes the frozen client and reports NotConnected. By default a
		/// heartbeat follows so reconnection starts at once.
		/// </summary>
		void Disconnect(bool hard = false, bool should_beat = true)
		{
			this.WriteBarrier(false);
			this._state.MiscThread.Check();

			if (this._disable_resume_on_next_disconnect)
			{
				this.Log.WriteTrace("forcing hard disconnect because of disable_resume_on_next_disconnect");
				this._disable_resume_on_next_disconnect = false;
				hard = true;
			}

			this.Log.WriteTrace($"disconnect(hard={hard})");
			if (this._client != null)
			{
				// Detaches the socket while keeping the client and its sequence state for a
				// resume.
				this._client.SetSocket(null, null);
				this._frozenClient = this._client;
				this._freezeTimestamp = DateTime.UtcNow;
				this._client = null;
				this.ChangeStatus(ConnectionStatus.Reconnecting);
				this._client?.Dispose();
				this._client = null;
				this._tcpclient = null;
				this._remoteupdates = null;
			}

			// A hard disconnect discards the session, so any later connection has to init.
			if (hard && this._frozenClient != null)
			{
				this._frozenClient.Dispose();
				this._freezeTimestamp = default(DateTime);
				this._frozenClient = null;
			}

			if (hard)
			{
				this.ChangeStatus(ConnectionStatus.NotConnected);
			}

			if (should_beat)
			{
				this.Heartbeat("disconnect");
			}

			this.OnChanged();
		}

		/// <summary>
		/// Marks the status Connecting and sends ConnectRequest on the live client. The reply
		/// callback also receives later UpdatesChanged and Disconnected messages, which
		/// OnConnectResponse handles.
		/// </summary>
		void Authenticate(TcpClient tcpclient)
		{
			this.ChangeStatus(ConnectionStatus.Connecting);
			this.Log.WriteDebug($"auth with {this.Name} ({this.BrokerId}): Attempting to authenticate");
			var client = this._client;
			if (client == null)
			{
				this.Log.WriteDebug($"auth with {this.Name} ({this.BrokerId}): the connection went away before the request could be sent; nothing to authenticate");
				return;
			}
			client.SendRequest(new Eldelin.Msg.DistributedBroker.ConnectRequest()
			{
				ClientBrokerId = _state.Config.UniqueId,
				ClientBrokerName = _state.Settings.MachineName,
				ProtocolVersion = Constants.ProtocolVersion,
				ProtocolHash = Constants.ProtocolHash,
				ClientBranch = Eldelin.Debug.Version.Branch
			}, (m, isf) =>
			{
				// Ignores replies after disposal or once this tcpclient is no longer current.
				if (this._isdisposed || this._tcpclient != tcpclient)
				{
					return;
				}

				if (m is Eldelin.Msg.DistributedBroker.InvalidVersionResponse invalidversion)
				{
					// warn about this reason once; the broker can send further
					// InvalidVersionResponse frames or flap reconnects with the same
					// reason.
					if (_invalidversion_warned.ShouldWarn((this.BrokerId, invalidversion.Reason)))
					{
						this.Log.WriteWarning($"Invalid Version: {invalidversion.Reason} -- server branch '{invalidversion.ServerBranch}' " +
											  $"protocol {invalidversion.ProtocolVersion}/{invalidversion.ProtocolHash}, ours {Constants.ProtocolVersion}/{Constants.ProtocolHash}. " +
											  $"StrictVersionChecking={Constants.StrictVersionChecking} (-nonstrict relaxes the hash check; " +
											  $"-nodev also clears the dev/prod discovery split).");
					}
					// Maps the wire reason to the local enum; any reason other than VersionLocked
					// becomes InvalidVersion.
					if (invalidversion.Reason == Eldelin.Msg.DistributedBroker.InvalidVersionReason.VersionLocked)
						this.InvalidVersionReason = InvalidVersionReason.VersionLocked;
					else
						this.InvalidVersionReason = InvalidVersionReason.InvalidVersion;
					this.BranchName = invalidversion.ServerBranch;
					this.ChangeStatus(ConnectionStatus.InvalidVersion);
				}
				else
				{
					this.OnConnectResponse(tcpclient, m, isf);
				}
			});
		}

		/// <summary>
		/// Handles every reply to the ConnectRequest. A ConnectResponse triggers fetching the
		/// broker object, UpdatesChanged is forwarded to RemoteUpdates, and Disconnected causes a
		/// soft disconnect.
		/// </summary>
		void OnConnectResponse(TcpClient tcpclient, IMessage im, bool isfinal)
		{
			if (this._isdisposed || this._tcpclient != tcpclient)
			{
				return;
			}

			if (im is Eldelin.Msg.DistributedBroker.ConnectResponse message)
			{
				// A different broker id at this endpoint means the discovery data is stale, so it
				// disconnects hard and raises StaleDiscoveryData.
				if (this.BrokerId != message.BrokerId)
				{
					// that is, we know there can be ipv6/ipv4 dupe reports, but two broker ids
					// with the same ip/port?  no no
					Log.WriteWarning("got unexpected brokerid {0} (expected {1}). Aborting", message.BrokerId, this.BrokerId);
					this.Disconnect(hard: true);
					FireEvent(StaleDiscoveryDataEvent, h => h(this));
					return;
				}
				else
				{
					this.Log.WriteTrace("connected to " + this.Name + " (" + this.BrokerId + ")");
					var client = this._client; // note that _client may be reset to null later!
					if (client == null)
					{
						this.Log.WriteDebug("connected to " + this.Name + " (" + this.BrokerId + ") but the connection went away before the broker object was asked for");
						return;
					}
					client.GetService(Constants.BrokerObject, result =>
					{
						// Drops the result if the client was replaced while the request was
						// pending.
						if (client != this._client)
						{
							return;
						}

						if (result.IsSuccess)
						{
							this.WriteBarrier(false);
							this._broker = (Zalsabex.Broker.Api.Broker)result.Value;
							this.ChangeStatus(ConnectionStatus.Connected);
						}
						else
						{
							// Network errors are not logged as warnings, but every failure still
							// disconnects hard.
							if (result.Status != Status.NetworkError)
							{
								this.Log.WriteWarning("Failed getting broker object: " + result);
							}
							this.Disconnect(hard: true);
						}
					});
					return;
				}
			}
			else if (im is Eldelin.Msg.DistributedBroker.UpdatesChangedResponse)
			{
				if (this._client == null)
				{
					// if we happen to time out exactly now, there won't be any remoteupdates
					return;
				}
				if (this._remoteupdates != null)
				{
					this._remoteupdates.NotifyChanged((Eldelin.Msg.DistributedBroker.UpdatesChangedResponse)im);
				}
			}
			else if (im is Eldelin.Msg.DistributedBroker.DisconnectedResponse)
			{
				// Soft, so the frozen client can resume if the broker comes back with the same
				// session.
				this.Disconnect(hard: false);
			}
		}

		/// <summary>
		/// Does nothing when the status is unchanged. Connected adds a broker device to DeviceMap
		/// and any other status removes "broker/" plus the id. The status is stored before
		/// ConnectionStatusChanged fires, so handlers see the new value.
		/// </summary>
		void ChangeStatus(ConnectionStatus newstatus)
		{
			var oldstatus = this.ConnectionStatus;
			if (oldstatus == newstatus)
			{
				return;
			}

			if (newstatus == ConnectionStatus.Connected)
			{
				var added = new DeviceMap.Device
				{
					Type = "broker",
					Id = this.BrokerId.ToString(),
					Information = new JDictionary(new object[]
					{
						"name", this.Name,
						"protocol_version", this.ProtocolVersion,
						"protocol_hash", this.ProtocolHash,
						"role", "server",
						"ips", new JList { this.Address.ToString() },
						"version", this.DisplayVersion,
						"os_version", this.OSVersion,
					})
				};
				DeviceMap.Instance.ChangeNeighborhood(null, null, null, added, null);
			}
			else
			{
				DeviceMap.Instance.ChangeNeighborhood(null, null, null, null, "broker/" + this.BrokerId);
			}

			// The reason is cleared on every status except InvalidVersion, so it only describes
			// the current failure.
			if (newstatus != ConnectionStatus.InvalidVersion)
			{
				this.InvalidVersionReason = InvalidVersionReason.None;
			}

			this.Log.WriteTrace($"remote broker {this.Name}: {oldstatus} => {newstatus}");
			this.ConnectionStatus = newstatus;
			this.FireEvent(ConnectionStatusChangedEvent, (h) => h(this, oldstatus, newstatus));
			this.OnChanged();
		}

		void GotSignsOfLife()
		{
			this._last_seen = RealTime.UtcNow;
		}

		void OnReadSomething(RemotingBaseProtocolV2 client)
		{
			this.GotSignsOfLife();
		}

		/// <summary>
		/// Posted so the check and disconnect run in order with other state changes; events from a
		/// replaced client are ignored.
		/// </summary>
		void OnProtocolViolation(RemotingBaseProtocolV2 client)
		{
			this.Post(() =>
			{
				if (client != this._client)
				{
					return;
				}

				this.Log.WriteWarning($"protocol violation: {this.Name}: {this._payloads.Connected}");
				this.Disconnect(hard: true);
			});
		}

		/// <summary>
		/// The hard flag from the client decides whether the session is kept for a resume.
		/// </summary>
		void OnConnectionFailed(RemotingBaseProtocolV2 client, bool hard)
		{
			this.Post(() =>
			{
				if (client != this._client)
				{
					return;
				}

				this.Log.WriteWarning($"connection dropped: {this.Name} (hard={hard}): {this._payloads.Connected}");
				this.Disconnect(hard: hard);
			});
		}

		/// <summary>
		/// True if any stored entry matches, not only the best one.
		/// </summary>
		public bool Matches(BrokerDiscoveryData data)
		{
			return this._data.Any(data.Matches);
		}

		/// <summary>
		/// Ring buffer shared by every instance; each full turn of thirty entries is reported as
		/// one event.
		/// </summary>
		static readonly (long, string)[] _eventbuffer = new (long, string)[30];
		static long _eventbuffer_pos = 0;
		static void ev_latency(long elapsed_ms, string method_name)
		{
			/*
			 * this buffers response events and sends them out in bulk.
			 */
			if (Bits.Get("zalsabex.client.remoting.latency_analytics_enabled").GetBool(false))
			{
				// The counter starts at 1. Positions 1 to 30 fill slots 0 to 29, position 30
				// reports the batch, and position 31 overwrites slot 0.
				var pos = Interlocked.Increment(ref _eventbuffer_pos);
				_eventbuffer[(pos - 1) % _eventbuffer.Length] = (elapsed_ms, method_name);
				if (pos % _eventbuffer.Length == 0)
				{
					var list = new JList(_eventbuffer.Select(x =>
					{
						return new JList { x.Item1, x.Item2 };
					}));

					EventManager.Instance.Report(new Event()
					{
						Type = "client.remoting.got_response:1",
						Properties = { { "events_json", list.ToOneLine() }, },
					});
				}
			}
		}


		#region RemoteBroker Members

		Guid RemoteBroker.BrokerId => BrokerId;
		string RemoteBroker.Name => Name;
		DeviceType RemoteBroker.DeviceType => Read(self => self.DeviceType);
		DeviceClass RemoteBroker.DeviceClass => Read(self => self.DeviceClass);
		ConnectionStatus RemoteBroker.ConnectionStatus => Read(self => self.ConnectionStatus);
		IMessageClient RemoteBroker.Message => Read(self => self._client);
		/// <summary>
		/// Uses Address.ToString directly, without the brackets that AddressString adds for IPv6.
		/// </summary>
		string RemoteBroker.IPAddress => Read(self => self.Address.ToString());

		DateTime RemoteBroker.LastSeen => Read(self => self.LastSeen);
		bool RemoteBroker.IsDev => Read(self => self.IsDev);

		string RemoteBroker.ProtocolVersion => Read(self => self.ProtocolVersion);

		string RemoteBroker.ProtocolHash => Read(self => self.ProtocolHash);

		string RemoteBroker.BaseUrl => Read(self => self.BaseUrl);

		string RemoteBroker.IPAddressForUrl => Read(self => self.AddressString);

		/// <summary>
		/// Unwraps IPv4-mapped addresses and brackets IPv6 ones so the host can sit in a URL before
		/// a port.
		/// </summary>
		string AddressString
		{
			get
			{
				var parsedaddress = Address.IsIPv4MappedToIPv6 ? Address.MapToIPv4() : Address;
				return
					parsedaddress.AddressFamily == AddressFamily.InterNetworkV6 ?
														   "[" + parsedaddress + "]" :
														   parsedaddress.ToString();
			}
		}

		string RemoteBroker.GetImageUrl(string key, string ext)
		{
			return "http://" + AddressString + ":" + HttpPort + "/image/" + key + ext;
		}

		string RemoteBroker.GetTempImageUrl(string tempkey, string ext)
		{
			return "http://" + AddressString + ":" + HttpPort + "/tempimage/" + tempkey + ext;
		}

		string RemoteBroker.GetAuxFileUrl(AuxFile auxfile, int? imagescale)
		{
			string url = "http://" + AddressString + ":" + HttpPort + "/auxfile/" + auxfile.AuxFileId;
			if (imagescale != null)
			{
				// For example imagescale 200 appends ?scale=200sq.
				url += "?scale=" + imagescale + "sq";
			}
			return url;
		}

		private static Zalsabex.Concurrency.Event<Action<Zalsabex.Broker.Api.RemoteBroker>> ForceBrokerLostEvent = new Zalsabex.Concurrency.Event<Action<Zalsabex.Broker.Api.RemoteBroker>>();
		public event Action<Zalsabex.Broker.Api.RemoteBroker> ForceBrokerLost
		{
			add { AddHandler(ForceBrokerLostEvent, value); }
			remove { RemoveHandler(ForceBrokerLostEvent, value); }
		}
		void OnForceBrokerLost()
		{
			FireEvent(ForceBrokerLostEvent, h => h(this));
		}

		private static Zalsabex.Concurrency.Event<Action<Zalsabex.Broker.Api.RemoteBroker>> StaleDiscoveryDataEvent = new Zalsabex.Concurrency.Event<Action<Zalsabex.Broker.Api.RemoteBroker>>();
		public event Action<Zalsabex.Broker.Api.RemoteBroker> StaleDiscoveryData
		{
			add { AddHandler(StaleDiscoveryDataEvent, value); }
			remove { RemoveHandler(StaleDiscoveryDataEvent, value); }
		}

		private static Zalsabex.Concurrency.Event<Action<Zalsabex.Broker.Api.RemoteBroker>> ChangedEvent = new Zalsabex.Concurrency.Event<Action<Zalsabex.Broker.Api.RemoteBroker>>();
		public event Action<Zalsabex.Broker.Api.RemoteBroker> Changed
		{
			add { this.AddHandler(ChangedEvent, value); }
			remove { this.RemoveHandler(ChangedEvent, value); }
		}

		private void OnChanged()
		{
			this.FireEvent(ChangedEvent, h => h(this));
		}

		private static Zalsabex.Concurrency.Event<Action<Zalsabex.Broker.Api.RemoteBroker, ConnectionStatus, ConnectionStatus>> ConnectionStatusChangedEvent = new Zalsabex.Concurrency.Event<Action<Zalsabex.Broker.Api.RemoteBroker, ConnectionStatus, ConnectionStatus>>();
		public event Action<Zalsabex.Broker.Api.RemoteBroker, ConnectionStatus, ConnectionStatus> ConnectionStatusChanged
		{
			add { this.AddHandler(ConnectionStatusChangedEvent, value); }
			remove { this.RemoveHandler(ConnectionStatusChangedEvent, value); }
		}
		#endregion
		#region IDisposable Members

		/// <summary>
		/// Cancels the timer and sets _isdisposed first, so pending callbacks bail out. It then
		/// aborts attempts, disposes the live and frozen clients and closes the socket.
		/// </summary>
		public void Dispose()
		{
			this.Log.WriteTrace("disposed");
			this._heartbeatTimer.DisposeAndCancel();
			this._isdisposed = true;
			foreach (var value in this._initconns.Values.ToList())
			{
				value.Dispose();
			}
			var client = this._client;
			this._client = null;
			client?.Dispose();
			var frozen = this._frozenClient;
			this._frozenClient = null;
			frozen?.Dispose();
			this._tcpclient?.Close();
			this._tcpclient = null;
		}
		#endregion

		// keyed on (BrokerId, reason) so each incompatibility still warns once.
		private static readonly WarnOncePerKey<(Guid BrokerId, Eldelin.Msg.DistributedBroker.InvalidVersionReason? Reason)> _invalidversion_warned
			= new WarnOncePerKey<(Guid, Eldelin.Msg.DistributedBroker.InvalidVersionReason?)>(cap: 256);
	}
}
