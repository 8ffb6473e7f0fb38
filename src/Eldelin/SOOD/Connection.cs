using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Zalsabex;
using Base;
using static Zalsabex.AppEnvironment;
using static Zalsabex.NetworkAccess;
using Zalsabex.Logging;
using Eldelin;
using Zalsabex.BitsManagement;

namespace Eldelin.SOOD
{
	/// <summary>
	/// A singleton we use to both send and receive SOOD messages.  It automatically handles setting up
	/// both multicast and unicast connections to other devices, and re-forming those connections when the
	/// primary network configuration changes.
	/// </summary>
	public class Connection : IDisposable
	{
		public event MessageReceivedDelegate MessageReceived;

		public void Init()
		{
			Bits.AddRequestPrefix("zalsabex.sood.");
			lock (_lock)
			{
				try
				{
					InitSocket();
				}
				catch { }
			}
		}
		
		public bool AddUserIP(IPAddress ip)
		{
			lock (_lock)
			{
				// if this address is new, remember it so we scan it
				if (_userips.Add(ip))
				{
					Log.WriteTrace("Adding User IP " + ip);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Sends a localhost rebroadcast of a multicast request, with replyaddr and replyport headers set on behalf of the original sender.
		/// Only sends on loopback interfaces.
		/// </summary>
		/// <param name="ep">The endpoint of the original sender</param>
		/// <param name="map">key-value pairs of headers in the message</param>
		private void SendLocalhostRebroadcast(IPEndPoint ep, Dictionary<string, string> map)
		{
			try
			{
				Log.WriteDebug("UDP SENDING LOCALHOST REBROADCAST ON BEHALF OF " + ep);

				// The headers are copied so that the caller's map, which listeners also receive,
				// keeps its original reply fields.
				map = new Dictionary<string, string>(map);
				// Only updating the "reply" fields to make it appear that the original sender's packet was received on
				// localhost address at the address of the request broadcaster
				map["_replyaddr"] = ep.Address.ToString();
				// An existing _replyport is kept, so a sender that asked for replies on a specific
				// port still gets them there.
				if (!map.ContainsKey("_replyport"))
					map["_replyport"] = ep.Port.ToString();
				byte[] buf = Utils.Build(0x51, map); //0x51 == SOOD Request

				lock (_lock)
				{
					// Send a localhost multicast for each localhost interface we have listening for multicast, so the request should be reheard
					foreach (Interface iface in _interfaces.Values)
					{
						Log.WriteDebug("[Rebroadcast] Multicast UDP BeginSendTo({0} -> {1})", _unicast.send_socket.LocalEndPoint, _multicast_out_ipep);
						// Only loopback interfaces are used. Other processes on this host that
						// listen for multicast then hear the query again, carrying the original
						// sender's reply address.
						if (iface.send_socket != null && IPAddress.IsLoopback(iface.ipaddress))
						{
							try
							{
								iface.send_socket.BeginSendTo(buf, 0, buf.Length, SocketFlags.None, (EndPoint)_multicast_out_ipep, (AsyncCallback)(ar =>
								{
									try
									{
										iface.send_socket.EndSendTo(ar);
									}
									catch (Exception ex)
									{
										Log.WriteDebug("[Rebroadcast] Multicast EndSendTo(1)({0}) failed: {1}", _multicast_out_ipep.Address, ex);
									}
								}), (object)null);
							}
							catch (Exception ex)
							{
								Log.WriteDebug("[Rebroadcast] Multicast BeginSendTo(1)({0}) failed: {1}", _multicast_out_ipep.Address, ex);
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				Log.WriteTrace("failed to do localhost rebroadcast: {0}", e);
			}
		}

		/// <summary>
		/// Sends a message out on the network, by multicast and by unicast to known addresses.
		/// </summary>
		/// <param name="map">map of key-value pairs to send in the request</param>
		/// <param name="response_callback">Callback invoked with IP address (of sender) and a headers map. Will potentially be invoked on a background thread</param>
		/// <param name="done_scanning_callback">Callback invoked when all scans are finished</param>
		public void SendMessage(Dictionary<string, string> map, Action<IPAddress, Dictionary<string, string>> response_callback = null, Action done_scanning_callback = null)
		{
			// Don't bother sending a scan if the commandline flag disables it
			if ( CommandLine.Get("disablesood") != null ) {
				if (done_scanning_callback != null)
					done_scanning_callback();
				return;
			}
			PT.Start("SOOD.SendMessage");
			PT.Start("InitSocket();");
			Log.WriteDebug("Sending message: " + string.Join(", ", from x in map select x.Key + "=" + x.Value));
			// Set up an actual socket no matter what.
			try {
				InitSocket();
			} catch(Exception e) {
				Log.WriteTrace("failed to init socket: {0}, thread: {1}", e, Environment.CurrentManagedThreadId);               
				// A failed socket setup still reports completion, so the caller's scan state can
				// move on.
				if (done_scanning_callback != null){                      
					done_scanning_callback();
				 }
				return;
			}
			
			PT.End();
			
			PT.Start("setup transaction map");
			if ( response_callback == null ) response_callback = (_, __) => {};

			// make a new map with a transactionid included
			map = new Dictionary<string, string>(map);
			Guid transactionid = Guid.NewGuid();
			// The transaction is registered before any packet goes out, so that an immediate
			// response finds its callback.
			lock ( _lock )
				_responses[transactionid] = new Transaction() { Time = DateTime.Now, TransactionId = transactionid, ResponseCallback = response_callback };

			map["_tid"] = transactionid.ToString();

			// Encode the packets
			byte[] buf = Utils.Build(0x51, map);
			PT.End();
			
			// three callbacks
			int responses = 0;
			// SendMessage completes after three signals: the multicast send, the end of the per-IP
			// unicast walk, and the direct call at the end of SendMessage. Only the third signal
			// schedules cleanup. When the per-IP scan is disabled, only two signals arrive, so
			// neither the removal nor done_scanning_callback runs.
			Action one_callback_done = delegate()
			{
				int r = ++responses;

				if (r == 3)
				// all three done, schedule removal in 5 seconds
				AddTimer((5 * 1000), () => {
					lock ( _lock ) 
						try 
						{ 
							_responses.Remove(transactionid); 
						} catch { }       
				
					if (done_scanning_callback != null){                      
						done_scanning_callback();
					}
				});
				
			};
			
			PT.Start("actually send");

			// Kick off the UDP message, fire and forget.
			SendMulticast(buf, one_callback_done);
			_SeedExtraScanTargets();

			// Send targets are the ARP neighbours, the user IPs, and each subnet's broadcast
			// address. The HashSet stops any address from being sent to twice.
			HashSet<IPAddress> ips = new HashSet<IPAddress>(IPAddresses.GetArpIPs());
			lock (_lock) {
				Log.WriteDebug("User IPs: " + String.Join(", ", _userips));
				ips.AddAll(_userips);
			}

			PT.End();
			PT.Start("find all addresses");
			
			foreach (var m in IPAddresses.GetSubNets()) {
				var ipnum = m.Item1.GetAddressBytes();
				var maskNum = m.Item2.GetAddressBytes();
				var netnum = new byte[ipnum.Length];
				var bcast = new byte[ipnum.Length];
				for (int i = 0; i < ipnum.Length; i++) {
					netnum[i] = (byte)(ipnum[i] & maskNum[i]);
					bcast[i] = (byte)(netnum[i] | (maskNum[i] ^ 255));
				}

				Log.WriteDebug("Found subnet: IP:{0}/{1} Net:{2} BCast:{3}", new IPAddress(ipnum), new IPAddress(maskNum), new IPAddress(netnum), new IPAddress(bcast));
                if (CommandLine.Get("disablesoodbroadcast") == null)
				    ips.Add(new IPAddress(bcast));
			}

			// Remove our own IPs
			foreach (var addr in IPAddresses.GetAll())
				ips.Remove(addr);
			PT.End();
			PT.Start("send to specific IPs");
			if (CommandLine.Get("disablesoodscan") == null) {
				SendToIps(false, buf, ips, one_callback_done);
			}
			
			one_callback_done();
			PT.End();
			PT.End();
		}

		/// <summary>
		/// Reads the configured extra scan targets, adds their addresses to the user IPs and starts
		/// resolving their hostnames.
		/// </summary>
		private void _SeedExtraScanTargets()
		{
			SoodScanSeed seed;
			bool readSucceeded = true;
			try
			{
				Bits.AddRequestPrefix("zalsabex.sood.");
				seed = SoodScanSeed.Parse(Bits.Get("zalsabex.sood.extra_scan_addresses").GetObject(null), CommandLine.Get("soodextraaddresses"));
			}
			catch (Exception e)
			{
				// A read failure is logged as a warning only when NoteReadFailed reports it, which
				// keeps a repeated failure from being logged on every send.
				if (_seed.NoteReadFailed(e.Message ?? e.GetType().Name))
					Log.WriteWarning("could not read extra scan targets, scanning without them: {0}", e);

				seed = SoodScanSeed.Empty;
				readSucceeded = false;
			}
			if (readSucceeded)
				_seed.NoteReadSucceeded();

			// Configuration details and problems are logged only when the signature changes. A
			// send that repeats the same settings stays quiet.
			SoodSeedResolve.Configuration applied = _seed.NoteConfiguration(seed.Signature, Environment.TickCount64);
			if (applied.Changed)
			{
				if (seed.IsConfigured)
					Log.WriteInfo(seed.Describe());
				else
					Log.WriteDebug(seed.Describe());

				foreach (string problem in seed.Problems)
					Log.WriteWarning("extra scan targets: " + problem);
			}

			foreach (IPAddress address in seed.Addresses)
				AddUserIP(address);
			// AddUserIP deduplicates, so a resolution that returns what the registry already gave is a no-op.
			_ResolveSeedHostnames(seed, applied.Generation);
		}

		/// <summary>
		/// Resolves the configured hostnames off the send path, bounded by a per-pass deadline, and adds
		/// the usable addresses as user IPs. The completion of a resolution that has been superseded by a
		/// newer configuration is discarded.
		/// </summary>
		private void _ResolveSeedHostnames(SoodScanSeed seed, int generation)
		{
			if (seed.Hostnames.Count == 0)
				return;

			// Only one resolution pass runs at a time. When the gate refuses, this send goes ahead
			// with only the addresses already known.
			if (!_seed.TryBeginResolve(Environment.TickCount64))
				return;

			Task.Run(async () =>
			{
				List<string> outcome = new List<string>();
				// Every host shares a single deadline for the pass. Hosts reached after it expires
				// are recorded as not attempted instead of resolved.
				long deadline = SoodSeedResolve.PassDeadline(Environment.TickCount64);

				try
				{
					foreach (string host in seed.Hostnames)
					{
						try
						{
							int left = SoodSeedResolve.MsLeftInPass(deadline, Environment.TickCount64);
							if (left == 0)
							{
								outcome.Add(SoodSeedResolve.NotAttempted(host));
								continue;
							}

							using (CancellationTokenSource timeout = new CancellationTokenSource(SoodSeedResolve.HostTimeoutMs(left)))
							{
								IPAddress[] answers = await Dns.GetHostAddressesAsync(host, timeout.Token).ConfigureAwait(false);
								SoodSeedResolve.HostResult classified = SoodSeedResolve.ClassifyAnswer(host, answers);
								foreach (IPAddress address in classified.Usable)
									AddUserIP(address);

								outcome.Add(classified.Outcome);
							}
						}
						catch (Exception e)
						{
							// IDNA rejection, no such name, no route and the timeout all land here.
							outcome.Add(SoodSeedResolve.Failed(host, e.Message));
						}
					}

					string summary = string.Join(", ", outcome);
					// The generation ties this result to the configuration it was started from. If
					// a newer configuration was noted in the meantime, the result is discarded
					// rather than reported.
					switch (_seed.CompleteResolve(generation, summary, Environment.TickCount64))
					{
						case SoodSeedResolve.Disposition.Superseded:
							Log.WriteDebug("extra scan targets: discarding a superseded resolve");
							break;
						case SoodSeedResolve.Disposition.Report:
							Log.WriteInfo("extra scan targets: resolved " + summary);
							break;
					}
				}
				catch (Exception e)
				{
					// A resolution that cannot be reported must not take the message send down with it.
					Log.WriteWarning("extra scan targets: resolution failed: {0}", e);
				}
				finally
				{
					// EndResolve always runs, so a failed or faulted pass cannot keep the gate
					// shut for later sends.
					_seed.EndResolve();
				}
			});
		}

		///<summary>INSTANCE</summary>
		public static Connection Instance
		{
			get
			{
				// This is double-checked initialisation. The fast path reads without the lock, and
				// the locked re-check makes sure only one Connection is ever created.
				var instance = _instance;
				if (instance != null)
					return instance;

				lock(_singletonlock)
				{
					// Try to initialize only if it hasn't been initialized yet
					if ( _instance != null ) return _instance;
					_instance = instance = new Connection();
				}
				return instance;
			}
		}

		/// <summary>
		/// Responds to a discovery packet and sends the response to endpoint
		/// </summary>
		/// <param name="sock">The socket to respond on (already set up)</param>
		/// <param name="endpoint">The endpoint to respond to</param>
		/// <param name="tid">Transaction ID from the request</param>
		/// <param name="map">Key-value pairs of headers to include in the response</param>
		private void _Respond(Socket sock, IPEndPoint endpoint, Guid tid, Dictionary<string, string> map)
		{
			Log.WriteDebug("Sending response: " + string.Join(", ", from x in map select x.Key + "=" + x.Value));
			map = new Dictionary<string, string>(map);
			map["_tid"] = tid.ToString();

			byte[] buf = Utils.Build(0x52, map); //0x52 == SOOD Response

			_SendUnicast(sock, buf, endpoint);
		}

		/// <summary>
		/// Begins sending to each IP subsequently
		/// </summary>
		/// <param name="trickle">Whether to use the longer delay between IPs</param>
		/// <param name="buf">The message to send</param>
		/// <param name="ips">The IPs to send to</param>
		/// <param name="done_scanning_callback">Callback to invoke once all IPs have been sent to</param>
		private void SendToIps(bool trickle, byte[] buf, IEnumerable<IPAddress> ips, Action done_scanning_callback)
		{
			// fire and forget per-IP sends, 30ms or 5ms apart depending on trickle.
			_IterateIP(trickle? 30: 5, ips.GetEnumerator(), buf, done_scanning_callback);
		}

		/// <summary>
		/// Called from a timer after a delay. Sends the message to every IP in iter (unicast), with the specified delay before the next address.
		/// </summary>
		/// <param name="timebetweenms">Delay in milliseconds</param>
		/// <param name="iter">Enumerator to enumerate all IPs to send the message to</param>
		/// <param name="buf">The message to send</param>
		/// <param name="done_scanning_callback">Callback to invoke when all done (all IPs enumerated)</param>
		private void _IterateIP(int timebetweenms, IEnumerator<IPAddress> iter, byte[] buf, Action done_scanning_callback)
		{
			AddTimer(timebetweenms, () =>
			{
				try
				{
					if (iter.MoveNext())
					{
						IPAddress ip = iter.Current;
						if (_unicast.send_socket.AddressFamily == AddressFamily.InterNetworkV6 && ip.AddressFamily == AddressFamily.InterNetwork)
							ip = ip.MapToIPv6();

						_SendUnicast(_unicast.send_socket, buf, new IPEndPoint(ip, SOOD_PORT));
						// Each address schedules the next one after timebetweenms, so the sends go
						// out one at a time. With 100 targets and a 5 ms gap, the walk takes about
						// half a second. An exception stops the walk, and the done callback is
						// then never called.
						_IterateIP(timebetweenms, iter, buf, done_scanning_callback);
					}
					else if ( done_scanning_callback != null ) 
						done_scanning_callback();
				}
				catch (Exception e)
				{
        		    Log.WriteDebug("Multicast _IterateIP({0}) failed: {1}", _multicast_out_ipep.Address, e);
				}
			});
		}
		
		/// <summary>
		/// Send a unicast message on either ip family
		/// </summary>
		/// <param name="sock">The (already set up) socket</param>
		/// <param name="buf">The message to send</param>
		/// <param name="endpoint">The endpoint to send it to</param>
		private static void _SendUnicast(Socket sock, byte[] buf, IPEndPoint endpoint)
		{
			try
			{
        		Log.WriteDebug("UDP BeginSendTo({0} -> {1})", sock.LocalEndPoint, endpoint);
				sock.BeginSendTo(buf, 0, buf.Length,
				                 SocketFlags.None,
				                 endpoint,
				                 delegate(IAsyncResult ar)
				                 {
				                 	try
				                 	{
				                 		// Back from an async (fire-and-forget) send, just need to finish it off
				                 		sock.EndSendTo(ar);
				                 	}
				                 	catch (Exception e)
				                 	{
				                 		Log.WriteDebug("UDP EndSendTo({0}) failed: {1}", endpoint, e);
				                 	}
				                 },
				                 null);
			}
			catch (Exception e)
			{
				Log.WriteDebug("UDP BeginSendTo({0}) failed: {1}", endpoint, e);
			}
		}

		/// <summary>
		/// Sends a multicast request.  This is the main thing we want to do at startup
		/// </summary>
		/// <param name="buf">The message to send</param>
		/// <param name="done_scanning_callback">Callback invoked once the packet has been queued for delivery on all interfaces</param>
		private void SendMulticast(byte[] buf, Action done_scanning_callback)
		{
			if ( CommandLine.Get( "disablesoodmulticast" ) != null ) return;

			lock (_lock)
			{
				try
				{
					InitSocket();
					Log.WriteDebug("Multicast UDP BeginSendTo({0} -> {1})", _unicast.send_socket.LocalEndPoint, _multicast_out_ipep);
					foreach (Interface iface in _interfaces.Values)
					{
						if (iface.send_socket != null)
						{
							try
							{
								iface.send_socket.BeginSendTo(buf, 0, buf.Length, SocketFlags.None, (EndPoint)_multicast_out_ipep, (AsyncCallback)(ar =>
								{
									try
									{
										iface.send_socket.EndSendTo(ar);
									}
									catch (Exception ex)
									{
										Log.WriteDebug("Multicast EndSendTo(1)({0}) failed: {1}", _multicast_out_ipep.Address, ex);
									}
								}), (object)null);
							}
							catch (Exception ex)
							{
								Log.WriteDebug("Multicast BeginSendTo(1)({0}) failed: {1}", _multicast_out_ipep.Address, ex);
							}
						}
					}

					// Also try to send to the "unicast" interface, which is probably the first interface from IPAddress.Any
					// That interface is probably the one we want to use anyway.
					try
					{
						_unicast.send_socket.BeginSendTo(buf, 0, buf.Length, SocketFlags.None, (EndPoint)_multicast_out_ipep, (AsyncCallback)(ar =>
						{
							try
							{
								_unicast.send_socket.EndSendTo(ar);
							}
							catch (Exception ex)
							{
								Log.WriteDebug("Multicast EndSendTo(2)({0}) failed: {1}", _multicast_out_ipep.Address, ex);
							}
						}), (object)null);
					}
					catch (Exception ex)
					{
						Log.WriteDebug("Multicast BeginSendTo(2)({0}) failed: {1}", _multicast_out_ipep.Address, ex);
					}
				}
				catch (Exception e)
				{
					Log.WriteDebug("Multicast SendMulticast({0}) failed: {1}", _multicast_out_ipep.Address, e);
				}
			}

			if ( done_scanning_callback != null ) 
				done_scanning_callback();
		}

		/// <summary>
		/// Reachability change event handler - networking topology has changed, fix up all our connections
		/// </summary>
		/// <param name="r">What the address has changed to</param>
		private void ev_reachability_changed(NetworkReachability r)
		{
			Log.WriteDebug("Address changed, fixing up connections");
			// Interfaces are brought up to date and all sockets shut under one lock. The following
			// InitSocket then rebuilds sockets for the current set of interfaces.
			lock (_lock)
			{
				// fix up our list of interfaces
				FixInterfaces();
				
				// Shut down all our connections
				Shutdown();
			}

			try
			{
				// re-init all connections for each interface
				InitSocket();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Sets up a set of sockets - one for each interface.  Sets up a multicast listening and sending socket
		/// on each interface that allows multicast, and a single copy of each for unicast that listens on IPAddress.Any
		/// </summary>
		private void InitSocket()
		{
			// Don't set anything up if SOOD is disabled
			if ( CommandLine.Get( "disablesood" ) != null ) return;

			PT.Start("SOOD.InitSocket()");
			PT.Start("wait for lock");
			lock (_lock)
			{
				PT.End();

				PT.Start("inited_once check");
				// The first call only creates the unicast placeholder and queues the interface
				// discovery and network-change subscription. The per-interface sockets appear when
				// that queued InitSocket runs, so a send straight after Init may go out on the
				// unicast socket alone.
				if (!_inited_once)
				{
					// set up the unicast "unnamed" interface that grabs all packets on port 9003
					_inited_once = true;
					_unicast = new Interface() { ipaddress = IPAddress.Any };

					ThreadUtil.QueueUserWorkItem(a =>
					{
						NetworkReachability.Instance.ReachabilityChanged += ev_reachability_changed;

						lock (_lock)
						{
							// setup _interfaces so we have an item for every interface that can do multicast
							FixInterfaces();

							try
							{
								// re-init our connections
								InitSocket();
							}
							catch { }
						}
					});
				}
				PT.End();
				// Interface indexes are looked up at most once per InitSocket, and only if a send
				// socket needs them.
				Dictionary<IPAddress, int> interface_indexes = null;
				void lookup_interface_indexes() {
					PT.Start("Windows interface_indexes setup");
					interface_indexes = MulticastInterface.LookupInterfaceIndexes();
					PT.End();
				}

				// For every interface.
				foreach (Interface iface in _interfaces.Values)
				{
					// if no receipt socket for multicast, make one for IPv4 and bind
					if (iface.recv_socket == null && iface.ipaddress.AddressFamily == AddressFamily.InterNetwork)
					{
						Log.WriteDebug("Setting up multicast connection {0}", iface.ipaddress);
						try
						{
							iface.recv_socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

							IPEndPoint ipep = new IPEndPoint(IPAddress.Any, SOOD_PORT);

							try
							{
								// allow the address to be reused
								iface.recv_socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);

							}
							catch (SocketException e)
							{
								Log.WriteWarning("failed to set multicast socket with address {1} to reuseaddress, message: {0}", e, iface.ipaddress);
							}
							// Every multicast receive socket binds the same wildcard port 9003.
							// ReuseAddress lets them coexist. The membership then ties each socket
							// to its own interface address.
							iface.recv_socket.Bind(ipep);
							iface.recv_socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(IPAddress.Parse(SOOD_MULTICAST_IP_ADDRESS), iface.ipaddress));

							EndPoint _endpoint = iface.recv_socket.LocalEndPoint;
							iface.recv_reader = new Reader(iface.recv_socket, (sock, endpoint, bytes, bsz) => ev_read(sock, _endpoint, endpoint, bytes, bsz, iface, doRebroadcast: false));
						}
						catch (Exception e)
						{
							Log.WriteDebug("Exception setting up multicast connection {0}, message: {1}", iface.ipaddress, e);
							_ShutdownInterface(iface);
						}
					}

					// if no send socket, make one for IPv4 and bind
					if (iface.send_socket == null && iface.ipaddress.AddressFamily == AddressFamily.InterNetwork)
					{
						Log.WriteDebug("Setting up multicast SEND connection {0}", iface.ipaddress);
						try
						{
							// allow rebroadcast to/from singlecast address, from/to multicast address - these sockets are not used for sending to singlecast addresses
							iface.send_socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
							iface.send_socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
							// A TTL of 2 lets the multicast query cross at most one router.
							iface.send_socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, 2); 
							
							IPEndPoint ipep = new IPEndPoint(IPAddress.Any, 0);
							if (MulticastInterface.NamesInterfaceByIndex)
							{
								if (interface_indexes == null) lookup_interface_indexes();
								int intf=0;
								// TryGetValue sets intf to 0 if it can't get an index for the interface.
								if (interface_indexes.TryGetValue(iface.ipaddress, out intf)) {
									// kernel wants a network byte ordered 32 bit integer
                                    int intf_n = IPAddress.HostToNetworkOrder(intf);
                                    iface.send_socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, intf_n);
								}
								else 
								{
									Log.WriteWarning("interface index for {0} not found", iface.ipaddress);
								}
							}
							else
							{
								// On platforms that name the interface by address, its four IPv4
								// bytes are passed instead of an index.
								iface.send_socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, iface.ipaddress.GetAddressBytes());
							}

							iface.send_socket.Bind(ipep);

							EndPoint _endpoint = iface.send_socket.LocalEndPoint;
							iface.send_reader = new Reader(iface.send_socket, (sock, endpoint, bytes, bsz) => ev_read(sock, _endpoint, endpoint, bytes, bsz, iface, doRebroadcast: false));
						}
						catch (Exception e)
						{
							Log.WriteDebug("Exception setting up multicast connection {0}, message: {1}", iface.ipaddress, e);
							_ShutdownInterface(iface);
						}
					}
				}

				// set up the unicast receive socket, dual mode if the policy allows it
				if (_unicast.recv_socket == null)
				{
					PT.Start("setup unicast receive");
					try
					{
						if (NetworkPolicy.DualModeUnicastDiscovery)
						{
							_unicast.recv_socket = new Socket(SocketType.Dgram, ProtocolType.Udp);
						}
						else
						{
							_unicast.recv_socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
						}

						try
						{
							// allow more than one copy of sood to run
							_unicast.recv_socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);

						}
						catch (SocketException e)
						{
							Log.WriteWarning("failed to set unicast socket with address {1} to reuseaddress, message: {0}", e, _unicast.ipaddress);
						}

						IPEndPoint ipep =_unicast.recv_socket.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 ? new IPEndPoint(IPAddress.IPv6Any, SOOD_PORT) : new IPEndPoint(IPAddress.Any, SOOD_PORT);
						try 
						{
							_unicast.recv_socket.Bind(ipep);
						}
    					catch (Exception e) 
						{
							Debug.WriteWarning("[sooid] failed to bind to {0}: {1}", ipep, e.Message);
							// If port 9003 is taken, an ephemeral port is used instead. Queries
							// sent to 9003 are then missed, but replies to this host's own queries
							// still arrive.
							ipep =_unicast.recv_socket.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 ? new IPEndPoint(IPAddress.IPv6Any, 0) : new IPEndPoint(IPAddress.Any, 0);
							_unicast.recv_socket.Bind(ipep);
						}
						EndPoint _endpoint = _unicast.recv_socket.LocalEndPoint;
						_unicast.recv_reader = new Reader(_unicast.recv_socket, (sock, endpoint, bytes, bsz) => ev_read(sock, _endpoint, endpoint, bytes, bsz, _unicast, doRebroadcast: true ));
					}
					catch
					{
						_ShutdownInterface(_unicast);
					}
					PT.End();
				}

				// set up the unicast send socket
				if (_unicast.send_socket == null) 
				{
					PT.Start("setup unicast send");
					try
					{
						if (NetworkPolicy.DualModeUnicastDiscovery)
						{
							_unicast.send_socket = new Socket(SocketType.Dgram, ProtocolType.Udp);
						}
						else
						{
							_unicast.send_socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
						}
						_unicast.send_socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
						try
						{
							// "TTL,  is set to zero, then a multicast packet will only be able to reach the sending host.
							// If its value is set to one, the transmitting multicast packet may traverse the local subnet (but not cross a router).
							// For values greater than one, improved transmission may occur if more than one hub is used and some downstream devices receive the broadcast.
							// If the value is set to -1, default behavior is obtained (the system will select a default TTL value)."
							// https://msdn.microsoft.com/en-us/library/zhe93ed7(v=vs.110).aspx
							_unicast.send_socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, 2);
						}
						catch (Exception e)
						{
							Debug.WriteWarning("setsockopt failed (ttl) failed: {0}", e.Message);
						}
						
						IPEndPoint ipep = _unicast.send_socket.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 ? new IPEndPoint(IPAddress.IPv6Any, 0) : new IPEndPoint(IPAddress.Any, 0);;
						_unicast.send_socket.Bind(ipep);

						EndPoint _endpoint = _unicast.send_socket.LocalEndPoint;
						_unicast.send_reader = new Reader(_unicast.send_socket, (sock, endpoint, bytes, bsz) => ev_read(sock, _endpoint, endpoint, bytes, bsz, _unicast, doRebroadcast: false));
					}
					catch
					{
						_ShutdownInterface(_unicast);
					}
					PT.End();
				}
			}
			PT.End();
		}
		
		/// <summary>
		/// Makes sure that we have one Interface object for each IPv4 address we have on the system that supports multicast - and removes any that
		/// no longer support multicast
		/// </summary>
		void FixInterfaces()
		{
			List<IPAddress> ips = new List<IPAddress>(IPAddresses.GetAll());

			// Go through and initialize one interface for each IP that supports multicast.
			foreach ( IPAddress ip in ips )
			{
				if ( ! _interfaces.ContainsKey(ip) )
				{
					_interfaces[ip] = new Interface() { ipaddress = ip };
				}
			}

			// remove IPs we have that we don't see in the .GetAllIps list
			List<IPAddress> remove = new List<IPAddress>(_interfaces.Keys);
			// A copy of the keys is walked, because entries are removed from _interfaces inside
			// the loop.
			foreach ( IPAddress ip in remove )
			{
				if ( ! ips.Contains(ip) )
				{
					try
					{
						_ShutdownInterface(_interfaces[ip]);
					}
					catch
					{
					}

					_interfaces.Remove(ip);
				}
			}
		}

		/// <summary>
		/// Starts a one-shot timer. If the caller had a SynchronizationContext, the delegate is posted to it; otherwise it is
		/// called on the timer thread. The timer is kept referenced until it fires.
		/// </summary>
		/// <param name="ms">The interval, in milliseconds, to wait before calling the delegate</param>
		/// <param name="cb">The delegate to call</param>
		/// <returns>A timer that can be stopped</returns>
		internal static System.Threading.Timer AddTimer(int ms,Action cb)
		{
			// The context is captured on the calling thread, so the callback runs where the caller
			// ran. Exceptions from a posted callback are not caught by the try block here.
			var mycx = SynchronizationContext.Current;
			
			System.Threading.Timer t = null;
			t = new System.Threading.Timer( (a) =>
			{	
				lock (timers)
				{
					timers.Remove(t);
				}
				
				if (mycx == null)
				{
					try
					{
						cb();
					}
					catch ( Exception e )
					{
						Log.WriteException("sood timer failed", e);
					}
				}
				else
				{
					mycx.Post(b=> { cb(); }, null);
				}
				
			},null,ms,-1);
			
			lock (timers)
			{
				// The static set keeps each timer reachable until it fires. Otherwise a collected
				// timer would never fire.
				timers.Add(t);
			}

			return t;
		}
		
		/// <summary>
		/// An interface consisting of a send and receive socket for either multicast or for a particular IP address
		/// </summary>
		private class Interface
		{
			public IPAddress ipaddress;
			public Socket recv_socket;
			public Reader recv_reader;
			public Socket send_socket;
			public Reader send_reader;
		}

		/// <summary>
		/// A transaction in progress, with the callback for its responses
		/// </summary>
		private class Transaction
		{
			/// <summary>
			/// When the transaction was registered
			/// </summary>
			public DateTime Time;

			/// <summary>
			/// The transaction ID
			/// </summary>
			public Guid TransactionId;
			/// <summary>
			/// The callback to call when a response comes about
			/// </summary>
			public Action<IPAddress, Dictionary<string, string>> ResponseCallback;
		}

		/// <summary>
		/// When an event occurs, let us know
		/// </summary>
		/// <param name="ip">The address the event came from</param>
		/// <param name="p">The extra parameters sent</param>
		/// <param name="RespondCallback">A callback that, when invoked with a dictionary of return data, will send a response to the message, if it's a query</param>
		public delegate void MessageReceivedDelegate(IPAddress ip, Dictionary<string, string> p, Action<Dictionary<string, string>> RespondCallback);

		/// <summary>
		/// A structure to handle socket reading - can read small messages from either unicast or broadcast sockets, using async IO
		/// </summary>
		private class Reader
		{
			private byte[] _buffer = new byte[0x8000];
			private Socket _sock;
			private Read2CB _cb2;

			/// <summary>
			/// Callback to invoke when data has been read
			/// </summary>
			/// <param name="s">The socket we received from</param>
			/// <param name="endpoint">The endpoint the data came from</param>
			/// <param name="bytes">The data read from the socket</param>
			/// <param name="cnt">The number of bytes read from the socket</param>
			public delegate void Read2CB(Socket s, IPEndPoint endpoint, byte[] bytes, int cnt);
			
			/// <summary>
			/// Create and begin a socket reader
			/// </summary>
			/// <param name="sock">The socket to read from</param>
			/// <param name="cb">A callback invoked for each datagram, and once with no data when reading stops</param>
			internal Reader(Socket sock, Read2CB cb)
			{
				_sock = sock;
				_cb2 = cb;
				_start();
			}
			
			/// <summary>
			/// Start reading from the socket asynchronously
			/// </summary>
			private void _start()
			{
				try
				{
					EndPoint remoteEndPoint = _sock.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 ? new IPEndPoint(IPAddress.IPv6Any, 0) : new IPEndPoint(IPAddress.Any, 0);
					_sock.BeginReceiveFrom(
						_buffer, 0, _buffer.Length,
						SocketFlags.None,
						ref remoteEndPoint,
						_cb, this
					);
				}
				catch (Exception e)
				{
					// ConnectionReset on a UDP socket comes from an earlier send being refused,
					// not from this read. Reading simply restarts.
					if (e is SocketException && ((SocketException) e).SocketErrorCode == SocketError.ConnectionReset)
					{
						_start();
						return;
					}
					Connection.Log.WriteDebug("UDP Exception in BeginReceiveFrom: {0}", e.ToString());
					if (_cb2 != null)
					{
						// The null callback tells the owner, once only, that this reader has
						// stopped. Clearing _cb2 prevents a second notification.
						_cb2(_sock, null, null, 0);
						_cb2 = null;
					}
				}
			}
			
			/// <summary>
			/// Callback to handle the asynchronous read
			/// </summary>
			/// <param name="ar">The state for the asynchronous read operation</param>
			private void _cb(IAsyncResult ar)
			{
				try
				{
					int bytes = 0;
					EndPoint endpoint = _sock.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 ? new IPEndPoint(IPAddress.IPv6Any, 0) : new IPEndPoint(IPAddress.Any, 0);
					bytes = _sock.EndReceiveFrom(ar, ref endpoint);
					// The buffer is reused for the next read as soon as _start runs, so the
					// callback must finish with the bytes before that happens.
					byte[] _local_buffer = _buffer;
					if (_cb2 != null)
					{
						if (bytes != 0)
							_cb2(_sock, (IPEndPoint)endpoint, _local_buffer, bytes);
						// Keep reading from the socket
						_start();
						return;
					}
				}
				catch (Exception e)
				{
					if (e is SocketException && ((SocketException) e).SocketErrorCode == SocketError.ConnectionReset)
					{
						_start();
						return;
					}
					Connection.Log.WriteDebug("UDP Exception in EndReceiveFrom: {0}", e.ToString());
				}

				// Error path
				if (_cb2 != null)
				{
					_cb2(_sock, null, null, 0);
					_cb2 = null;
				}
			}
			
			/// <summary>
			/// Stop reading from the callback (set the callback to null)
			/// </summary>
			public void Dispose()
			{
				_cb2 = null;
			}
		}
		
		/// <summary>
		/// Actually shut down one of the interfaces down, disposing all the stuff involved and the sockets
		/// </summary>
		/// <param name="iface">The interface to shutdown</param>
		private void _ShutdownInterface(Interface iface)
		{
			// clean up recv first: stop recv callbacks on this interface 
			if (iface.recv_reader != null)
			{
				try
				{
					iface.recv_reader.Dispose();
				}
				catch
				{
				}
				iface.recv_reader = null;
			}
			if (iface.send_reader != null)
			{
				try
				{
					iface.send_reader.Dispose();
				}
				catch
				{
				}
				iface.send_reader = null;
			}
			if (iface.send_socket != null)
			{
				try
				{
					try
					{
						iface.send_socket.Shutdown(SocketShutdown.Both);
					}
					catch { }
					try
					{
						iface.send_socket.Close();
					}
					catch { }
				}
				catch { }
				iface.send_socket = null;
			}
			if (iface.recv_socket != null)
			{
				try
				{
					try
					{
						iface.recv_socket.Shutdown(SocketShutdown.Both);
					}
					catch { }
					try
					{
						iface.recv_socket.Close();
					}
					catch { }
				}
				catch { }
				iface.recv_socket = null;
			}
		}

		// Process SOOD messages as they are read from the network
		private void ev_read(Socket sock, EndPoint localendpoint, IPEndPoint endpoint, byte[] bytes, int bsz, Interface iface, bool doRebroadcast)
		{
			Log.WriteDebug("UDP GOT: ({0} -> {1}), {2} bytes", endpoint, localendpoint, bsz);
			// The reader reports a stopped read with zero bytes. The interface is torn down and
			// rebuilt rather than left dead.
			if (bsz == 0)
			{
				// sock has been closed, restart it
				lock (_lock)
				{
					_ShutdownInterface(iface);

					// restart scanning process
					try
					{
						InitSocket();
					}
					catch
					{
					}
				}
				return;
			}

			if (SoodUtils.IsUnspecifiedSource(endpoint?.Address)) {
				Log.WriteDebug("UDP DROP: unspecified source {0}", endpoint?.Address);
				return;
			}

			try
			{
				// A datagram is accepted only if it starts with "SOOD" and format byte 0x02, and
				// its type byte is 0x51 (query) or 0x52 (response). Any other datagram is ignored
				// silently. A datagram shorter than six bytes throws here, and the outer catch
				// logs it.
				if (bytes[0] == (byte) 'S' &&
				    bytes[1] == (byte) 'O' &&
				    bytes[2] == (byte) 'O' &&
				    bytes[3] == (byte) 'D' &&
				    bytes[4] == 0x02)
				{
					if (bytes[5] == (byte) 0x51 || bytes[5] == (byte) 0x52)
					{
						Dictionary<string, string> p = new Dictionary<string, string>();
						int n = 6;
						// Each field is a one-byte key length, the key, a two-byte big-endian
						// value length, then the value. For example, 03 'a' 'b' 'c' 00 02 'h' 'i'
						// gives abc=hi. A zero key length or a length that runs past bsz ends
						// parsing and drops the whole packet. A value length split across the end
						// of the datagram is read from stale buffer bytes rather than rejected.
						while (n < bsz)
						{
							int sz = bytes[n++];
							if (sz == 0) return;

							if (n + sz > bsz) return;

							string key = UTF8Encoding.UTF8.GetString(bytes, n, sz);

							n += sz;
							sz = (bytes[n++] << 8);
							sz |= bytes[n++];
							string val = null;
							// A value length of 0xffff means a null value, and a length of 0 means
							// an empty string. In both cases no value bytes follow.
							if (sz == 0xffff)
							{
								val = null;
							}
							else
							if (sz != 0)
							{
								if (n + sz > bsz) return;
								val = UTF8Encoding.UTF8.GetString(bytes, n, sz);
								n += sz;
							}
							else val = "";
							
							p[key] = val;
						}

                        try
                        {
							// A missing or malformed _tid leaves tid as Guid.Empty. Every such
							// packet then shares one transaction key.
							Guid tid = Guid.Empty;
							try
							{
								tid = new Guid(p["_tid"]);
							}
							catch {}

							// _tid is taken out so that listeners and a rebroadcast see only the
							// application headers. A rebroadcast or response adds its own _tid.
							p.Remove("_tid");

							// A localhost rebroadcast carries the original sender's reply address
							if (p.ContainsKey("_replyaddr"))
							{
								Log.WriteDebug("UDP GOT LOCALHOST REBROADCAST");
							}

							// A null result means the reply destination is unusable, and the
							// packet is dropped before any listener sees it. From here on,
							// endpoint is where replies go, which may be the original sender named
							// by _replyaddr rather than the datagram's source.
							IPEndPoint endpointToReply = SoodUtils.ReplyEndpoint(endpoint, p);
							if (endpointToReply == null)
							{
								Log.WriteDebug("UDP DROP: bad reply destination for packet from {0}", endpoint?.Address);
							}
							else
							{
								endpoint = endpointToReply;

								// Received message is sent to the registered listeners to the MessageReceived delegate, which will eventually
								// cause a call to SendMessage from some listener
								if (bytes[5] == (byte) 0x52)
								{
									// was a response packet (0x52)
									Log.WriteDebug("UDP GOT RESPONSE PKT");
									// The response is handed to the transaction's callback only
									// while SendMessage still holds the transaction. That is up to
									// five seconds after all three send paths finish. The callback
									// runs outside _lock so it can send again without deadlocking.
									AddTimer(10, () =>
									{
										Transaction t;
										bool bHaveCallback = false;
										lock (_lock)
										{
											if (_responses.TryGetValue(tid, out t))
											{
												bHaveCallback = t.ResponseCallback != null;
											}
										}

										if (bHaveCallback)
										{
											t.ResponseCallback(endpoint.Address, p);
										}
									});
								}
								else
								{
									// was a query (0x51) packet - receiving a message from another SOOD source
									Log.WriteDebug("UDP GOT QUERY PKT");

									// A query is registered under its tid. A repeat of the same
									// tid within ten seconds is dropped, so a query heard by
									// multicast, unicast and rebroadcast reaches listeners once.
									// The check and the registration happen under one lock, so two
									// copies cannot both pass.
									AddTimer(10, () =>
									{
										// If we already have this transaction, it's a duplicate: discard it
										lock (_lock)
										{
											Transaction t;
											if (_responses.TryGetValue(tid, out t))
											{
												return;
											}

											// Register a transaction and remove it after 10s - timeout so we don't leak transactions
											_responses[tid] = new Transaction() {TransactionId = tid, Time = DateTime.Now}
											;
										}

										AddTimer(10000, () =>
										{
											lock (_lock)
											{
												_responses.Remove(tid);
											}
										});
										if (MessageReceived != null)
										// listeners may respond with a 0x52 packet
											MessageReceived(endpoint.Address, p, map => _Respond(sock, endpoint, tid, map));
									});

									// Only the unicast receive socket rebroadcasts, and never a
									// packet that already carries _replyaddr. This stops a
									// rebroadcast from being rebroadcast again in a loop.
									if (doRebroadcast && !p.ContainsKey("_replyaddr"))
									{
										SendLocalhostRebroadcast(endpoint, p);
									}
								}
							}
						}
						catch (Exception e)
						{
							Log.WriteError(string.Format("error app-handling pkt: {0}",e.ToString()));
						}
					}
				}
			}
			catch(Exception e)
			{
				Log.WriteError(string.Format("error handling pkt: {0}",e.ToString()));
			}
		}

		/// <summary>
		/// Dispose pattern with finaliser
		/// </summary>
		/// <param name="disposing">Are we disposing?</param>
		protected virtual void Dispose(bool disposing)
		{
			lock (_lock)
			{
				// _disposed makes Dispose run only once. The singleton reference is cleared so
				// that Instance creates a fresh Connection afterwards.
				if (!_disposed)
				{
					// The lock order is _lock and then _singletonlock. Instance takes only
					// _singletonlock, so the two cannot deadlock.
					lock (_singletonlock)
					{
						try
						{
							// Check if we're the singleton instance, and remove the singleton static reference if we are
							if (Object.ReferenceEquals(_instance, this))
								_instance = null;
						}
						catch
						{
						}
					}

					// Sockets are shut down only on an explicit Dispose. A finaliser run leaves
					// them to their own finalisers.
					if ( disposing )
					{
						// Shut down the connection
						Shutdown();
					}
					
					_disposed = true;
				}
			}
		}

		/// <summary>
		/// IDispose
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		
		/// <summary>
		/// Finaliser
		/// </summary>
		~Connection()
		{
			Dispose(false);
		}

		/// <summary>
		/// Shuts down the actual sockets (ipv4 and multicast)
		/// </summary>
		private void Shutdown()
		{
			// shut down IPv4 (or IPv4 + ip6 if dual mode) stuff  as synchronous
			foreach (Interface iface in _interfaces.Values)
				_ShutdownInterface(iface);

			// shut down the singlecast fallback
			if (_unicast != null)
				_ShutdownInterface(_unicast);
		}

		/// <summary>
		/// List of extra IP addresses to scan, added by other parts of the system
		/// </summary>
		HashSet<IPAddress> _userips = new HashSet<IPAddress>();

		// Tracks the zalsabex.sood.extra_scan_addresses configuration and the resolutions made from it.
		private readonly SoodSeedResolve _seed = new SoodSeedResolve(Environment.TickCount64);

		/// <summary>
		/// Active transactions
		/// </summary>
		Dictionary<Guid, Transaction> _responses = new Dictionary<Guid, Transaction>();
		
		/// <summary>
		/// Debug output is gated by the zalsabex.debug.sood_debug bit or the soodtrace and sooddebug
		/// command-line flags.
		/// </summary>
		private static Logger Log = new Logger("SOOD", null, Bits.Gate(new string[] { "zalsabex.debug.sood_debug" }), null, new string[] { "soodtrace", "sooddebug" }, false);
		
		/// <summary>
		/// All the interfaces we're listening and sending on
		/// </summary>
		private Dictionary<IPAddress, Interface> _interfaces = new Dictionary<IPAddress, Interface>();

		/// <summary>
		/// Static lock
		/// </summary>
		static object _singletonlock = new object();	
		
		/// <summary>
		/// Multicast address for SOOD: 239.255.90.90
		/// </summary>
		private const string SOOD_MULTICAST_IP_ADDRESS = "239.255.90.90";
		/// <summary>
		/// SOOD port: 9003
		/// </summary>
		private const int SOOD_PORT = 9003;

		/// <summary>
		/// IP Endpoint for sending multicast messages
		/// </summary>
		private IPEndPoint _multicast_out_ipep = new IPEndPoint(IPAddress.Parse(SOOD_MULTICAST_IP_ADDRESS), SOOD_PORT);
	
		/// <summary>
		/// The singleton connection instance
		/// </summary>
		private static Connection _instance;
		/// <summary>
		/// The global lock
		/// </summary>
		private object _lock = new object();
			
		/// <summary>
		/// The mainly-unicast disposable interface
		/// </summary>
		private Interface _unicast;
		/// <summary>
		/// Are we disposed yet?
		/// </summary>
		private bool _disposed;
		/// <summary>
		/// Have we got past InitSocket once?
		/// </summary>
		private bool _inited_once;
		
		/// <summary>
		/// The pending timers, kept referenced until they fire
		/// </summary>
		static HashSet<System.Threading.Timer> timers = new HashSet<System.Threading.Timer>();
	}
}
