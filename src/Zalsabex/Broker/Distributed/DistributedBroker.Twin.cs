/*
 * Tracks remote brokers found by two discovery paths: replies to local SOOD queries, and devices
 * reported by an internet discovery query. Both handlers check the data, skip this broker itself
 * and any peer whose dev flag differs from ours, then post AddOrUpdateBroker onto the object's
 * queue. AddOrUpdateBroker merges each result into one list of tracked brokers and raises found,
 * lost, connected and disconnected events. Enable must run before Refresh does anything: it
 * listens for SOOD messages, refreshes, and starts a 5-second timer that drops unconnected brokers
 * gone silent. Disable stops both discovery paths, ends that timer through a sequence number and
 * loses every broker.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

using Messaging;

using Zalsabex.Analytics;
using CalriRio;
using Zalsabex.BitsManagement;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.JSONExtensions;
using Zalsabex.JSONExtensions.Extensions;
using Zalsabex.Logging;
using Zalsabex.Broker.Remoting;
using Zalsabex.Network;
using Zalsabex.Platform;
using Eldelin;

namespace Zalsabex.Broker.Distributed
{
	public class DistributedBroker : SharedObject<DistributedBroker, MiscThread>, Zalsabex.Broker.Api.DistributedBroker, Zalsabex.Broker.Remoting.IClientSessionStore
	{
		/// <summary>
		/// Global state supplying config, reachability, system notifications and the remoting
		/// thread handed to each broker.
		/// </summary>
		private readonly State _state;
		/// <summary>
		/// Folder under the cache location holding one subfolder per client session.
		/// </summary>
		private readonly string _sessiondir;

		/// <summary>ID of enable session to ensure that we don't have two sessions running</summary>
		private Int32 _enableseq = 0;
		/// <summary>
		/// While false, Refresh only invokes its callback and sends no query.
		/// </summary>
		private Boolean _isenabled = false;

		/// <summary>
		/// Number of SOOD queries sent by Refresh whose completion callback has not yet run.
		/// </summary>
		private Int32 _isactivelyscanning = 0;

		/// <summary>
		/// Seconds an unconnected broker may go unseen before the periodic check loses it; also
		/// sets the sleep-detection gap of Max(30 * 2 + 30, 60) = 90 seconds.
		/// </summary>
		const int InactiveBrokerTTL = 30;
		/// <summary>
		/// Seconds the periodic check skips cleanup after a long gap between ticks.
		/// </summary>
		const int CleanUpGracePeriod = 30;


		readonly Logger Log = new Logger("remoting/distributedbroker", "remotingdebug", Bits.Gate(new string[] { "zalsabex.broker.remoting_debug" }), null, null, false);

		/// <summary>
		/// Static event registries shared by all instances; handlers are attached through
		/// AddHandler and raised with FireEvent.
		/// </summary>
		static Event<Action<Zalsabex.Broker.Api.DistributedBroker>> ChangedEvent = new Event<Action<Zalsabex.Broker.Api.DistributedBroker>>();
		static Event<Action<Zalsabex.Broker.Api.DistributedBroker, Zalsabex.Broker.Api.RemoteBroker>> BrokerFoundEvent = new Event<Action<Zalsabex.Broker.Api.DistributedBroker, Zalsabex.Broker.Api.RemoteBroker>>();
		static Event<Action<Zalsabex.Broker.Api.DistributedBroker, Zalsabex.Broker.Api.RemoteBroker>> BrokerLostEvent = new Event<Action<Zalsabex.Broker.Api.DistributedBroker, Zalsabex.Broker.Api.RemoteBroker>>();
		static Event<Action<Zalsabex.Broker.Api.DistributedBroker, Zalsabex.Broker.Api.RemoteBroker>> BrokerConnectedEvent = new Event<Action<Zalsabex.Broker.Api.DistributedBroker, Zalsabex.Broker.Api.RemoteBroker>>();
		static Event<Action<Zalsabex.Broker.Api.DistributedBroker, Zalsabex.Broker.Api.RemoteBroker>> BrokerDisconnectedEvent = new Event<Action<Zalsabex.Broker.Api.DistributedBroker, Zalsabex.Broker.Api.RemoteBroker>>();

		public event Action<Zalsabex.Broker.Api.DistributedBroker> Changed
		{
			add { AddHandler(ChangedEvent, value); }
			remove { RemoveHandler(ChangedEvent, value); }
		}

		/// <summary>
		/// BROKER_ID -> Broker object.  Published and updated via discovery but
		/// only accessible to the broker.
		/// </summary>
		private readonly SharedList<Broker.Api.RemoteBroker, MiscThread> _connectedbrokers = new SharedList<Broker.Api.RemoteBroker, MiscThread>();
		/// <summary>
		/// Every tracked broker as exposed through AllRemoteBrokers; every add or remove on
		/// _brokers is matched here.
		/// </summary>
		private readonly SharedList<Broker.Api.RemoteBroker, MiscThread> _apibrokers = new SharedList<Broker.Api.RemoteBroker, MiscThread>();
		/// <summary>
		/// Internal list used for matching discovery data, the periodic check and Disable.
		/// </summary>
		private readonly List<IRemoteBroker> _brokers = new List<IRemoteBroker>();

		/// <summary>
		/// With testinetdiscovery on the command line, ev_data drops every SOOD reply, so only
		/// internet discovery adds brokers.
		/// </summary>
		Boolean TestInternetDiscovery = CommandLine.Get("testinetdiscovery") != null;

		/// <summary>
		/// Ctor
		/// </summary>
		/// <param name="state">Global broker State object</param>
		public DistributedBroker(State state)
		{
			_state = state;

			_sessiondir = System.IO.Path.Combine(state.Config.CacheLocation, "sessions");
			// Any existing session folder and its contents are deleted so sessions start empty;
			// delete errors are swallowed and CreateDirectory then keeps whatever folder remains.
			if (System.IO.Directory.Exists(_sessiondir))
			{
				try
				{
					System.IO.Directory.Delete(_sessiondir, true);
				}
				catch
				{ }
			}
			System.IO.Directory.CreateDirectory(_sessiondir);

			((Eldelin._NetworkReachability)_state.NetworkReachability).ReachabilityChanged += ev_reachability_changed;
			_state.SystemNotification.DidWake += ev_didwake;

			Log.WriteInfo("V2 Protocol Support is enabled");
		}

		private void ev_reachability_changed(Eldelin.NetworkReachability reachability)
		{
			// Posted rather than called directly, so Refresh runs through the object's own queue.
			base.Post(delegate
			{
				Refresh(null);
			});
		}

		private void ev_didwake()
		{
			base.Post(delegate
			{
				Refresh(null);
			});
		}

		/// <summary>
		/// Each session id maps to a folder named by its 32-digit hex form without hyphens ("n"
		/// format); a new session object is built on every call.
		/// </summary>
		public Zalsabex.Broker.Remoting.IClientSession GetSession(Guid sessionid)
		{
			return new LevelDbClientSession(Path.Combine(_sessiondir, sessionid.ToString("n")));
		}

		protected override DistributedBroker Copy()
		{
			// MemberwiseClone is shallow: the copy shares the lists, state and config references
			// of the original.
			return (DistributedBroker)MemberwiseClone();
		}

		/// <summary>
		/// SOOD message handler; the response callback is never used and the payload goes straight
		/// to ev_data.
		/// </summary>
		void ev_message(IPAddress addr, Dictionary<string, string> data, Action<Dictionary<string, string>> cb_response)
		{
			ev_data(addr, data);
		}

		// Service IDs to search for in internet discovery mode.
		private static readonly string[] _internetquery_serviceids = { "com.roonlabs.zalsabex.broker.http", "com.roonlabs.zalsabex.broker.tcp", "com.roonlabs.zalsabex.broker.tcpv2" };

		/// <summary>
		/// Limits the dev-flag mismatch trace per peer id, with room for 256 keys.
		/// </summary>
		private static readonly WarnOncePerKey<Guid> _devmismatch_warned = new WarnOncePerKey<Guid>(256);

		/// <summary>
		/// First pass registers the host of every local endpoint of every service as a SOOD user
		/// IP, scheduling a debounced refresh whenever one is newly added; the second pass builds
		/// discovery data only for broker devices.
		/// </summary>
		void ev_internetdevicefound(ServiceInternetDiscoveryQuery query, ServiceInternetDiscoveryDevice device)
		{
			string protocol_version, protocol_hash;

			foreach (var service in device.Services)
			{
				var endpoints = service.LocalEndpoints;
				foreach (var endpoint in endpoints)
				{
					try
					{
						// A bad endpoint is logged and skipped; the loop goes on with the next
						// one.
						var ip_str = new Uri(endpoint).Host;
						IPAddress ip = IPAddress.Parse(ip_str);
						if (Eldelin.SOOD.Connection.Instance.AddUserIP(ip))
						{
							// Internet discovery candidate discovered, trigger a refresh.
							RefreshAfterInternetDiscovery();
						}
					}
					catch (Exception e)
					{
						Base.Log.WriteWarning($"[internetdiscovery] error parsing endpoint '{endpoint}' to IP address => {e.Message}");
					}
				}
			}

			try
			{
				// Only device ids of the form "broker/<guid>" are turned into brokers; other
				// devices contribute just the IPs registered above.
				if (!device.DeviceId.StartsWith("broker/", StringComparison.Ordinal))
					return;

				var http_svc = device.Services.Where(x => x.ServiceId == "com.roonlabs.zalsabex.broker.http").FirstOrDefault();
				var tcp_svc  = device.Services.Where(x => x.ServiceId == "com.roonlabs.zalsabex.broker.tcp").FirstOrDefault();

				// The http and tcp services are required; tcpv2 is optional and later decides
				// whether a V2 broker is created.
				if (http_svc == null || tcp_svc == null)
					return;
				var tcpv2_svc = device.Services.Where(x => x.ServiceId == "com.roonlabs.zalsabex.broker.tcpv2").FirstOrDefault();

				// A suffix that is not a valid guid throws, and the catch below logs the device
				// and drops it.
				var unique_id = Guid.Parse(device.DeviceId.Substring("broker/".Length));
				// Protocol details.
				var tcp_port = new Uri(tcp_svc.LocalEndpoints.First()).Port;
				int? tcp_port_v2 = tcpv2_svc == null ? null : new Uri(tcpv2_svc.LocalEndpoints.First()).Port;
				var http_port = new Uri(http_svc.LocalEndpoints.First()).Port;
				protocol_version = tcp_svc.Properties.GetString("protocolVersion");
				protocol_hash = tcp_svc.Properties.GetString("protocolHash");

				DeviceType device_type;
				// An unparsable device type falls back to Unknown, and an unparsable class to Pc.
				if (!Enum.TryParse(device.Properties.GetString("deviceType"), out device_type))
					device_type = DeviceType.Unknown;

				DeviceClass device_class;
				if (!Enum.TryParse(device.Properties.GetString("deviceClass"), out device_class))
					device_class = DeviceClass.Pc;

				Boolean is_dev = device.Properties.GetOptBool("isDev") ?? false;
				String name = device.Properties.GetString("name");

				String userid = device.Properties.GetOptString("userId");
				String display_version = device.Properties.GetString("displayVersion");
				String os_version = device.Properties.GetString("osVersion");

				Boolean supports_remoting = http_svc.Properties.GetOptBool("supportsRemoting") ?? false;

				var machine_id_string = device.Properties.GetOptString("machineId");

				// Our own broker is never tracked as remote.
				if (unique_id == _state.Config.UniqueId)
				{
					return;
				}
				// Dev and production brokers never see each other; the trace is throttled, the
				// return is not.
				if (is_dev != AppEnvironment.IsDevEnvironment)
				{
					// Throttled, per-peer warning: a handful per process
					// lifetime, then suppressed. Pass -nodev/-nonstrict
					// correctly (-nonstrict alone does not cross the flavor
					// boundary) to see these peers.
					if (_devmismatch_warned.ShouldWarn(unique_id))
					{
						Log.WriteTrace($"discovery: ignoring broker {BrokerIdLog.Short(unique_id)} -- its is_dev={is_dev} does not match ours ({AppEnvironment.IsDevEnvironment}). Pass -nodev to see production servers from a dev build (-nonstrict alone only relaxes the protocol hash).");
					}
					return;
				}

				// One AddOrUpdateBroker is posted per tcp endpoint whose host parses as an IP
				// address; hostname endpoints are skipped.
				base.Post(delegate
				{
					var endpoints = tcp_svc.LocalEndpoints;
					foreach (var endpoint in endpoints)
					{
						var host = new Uri(endpoint).Host;
						IPAddress addr;
						if (IPAddress.TryParse(host, out addr))
						{
							Guid machine_id;
							// A device reporting this machine's current or last machine id is
							// reached over loopback instead of its advertised address.
							if (Guid.TryParse(machine_id_string, out machine_id))
							{
								if (machine_id == Eldelin.MachineId.GetMachineId() || machine_id == Eldelin.MachineId.GetLastMachineId())
								{
									addr = IPAddress.Loopback;
								}
							}

							AddOrUpdateBroker(new BrokerDiscoveryData
							{
								Name = name,
								Address = addr,
								UniqueId = unique_id,
								ProtocolVersion = protocol_version,
								ProtocolHash = protocol_hash,
								TcpPort = tcp_port,
								TcpPortV2 = tcp_port_v2,
								HttpPort = http_port,
								DeviceType = device_type,
								DeviceClass = device_class,
								IsDev = is_dev,
								DisplayVersion = display_version,
								OSVersion = os_version,
								UserId = userid,
								IsInternetDiscovery = true,
							});
						}
					}
				});
			}
			catch (Exception e)
			{
				Base.Log.WriteWarning("error processing internet discovery device " + device + ": " + e);
			}
		}

		/// <summary>
		/// All required keys must be present and the ports and guids must parse, or the reply is
		/// dropped silently; user_id, os_version and display_version stay null when absent.
		/// </summary>
		void ev_data(IPAddress addr, Dictionary<string, string> data)
		{
			if (TestInternetDiscovery)
				return;
			try
			{
				Int32 tcp_port, http_port;
				string name, protocol_version, protocol_hash;
				Guid unique_id, serviceid;
				string tmp;
				string user_id, os_version, display_version;
				// tmp only tests that a key exists; the values are read again from data by key in
				// the parse checks.
				if (!data.TryGetValue("unique_id", out tmp) ||
					!data.TryGetValue("name", out name) ||
					!data.TryGetValue("service_id", out tmp) ||
					!data.TryGetValue("tcp_port", out tmp) ||
					!data.TryGetValue("http_port", out tmp) ||
					!data.TryGetValue("protocol_version", out protocol_version) ||
					!data.TryGetValue("protocol_hash", out protocol_hash) ||
					!data.TryGetValue("device_type", out tmp) ||
					!data.TryGetValue("device_class", out tmp) ||
					!Base.Utils.TryParseInt(data["tcp_port"], out tcp_port) ||
					!Base.Utils.TryParseInt(data["http_port"], out http_port) ||
					!Guid.TryParse(data["unique_id"], out unique_id) ||
					!Guid.TryParse(data["service_id"], out serviceid))
				{
					return;
				}

				data.TryGetValue("user_id", out user_id);
				data.TryGetValue("os_version", out os_version);
				data.TryGetValue("display_version", out display_version);

				int? tcp_port_v2 = null;
				// A missing or unparsable tcp_port_v2 stays null, so a V1 broker is created.
				if (data.TryGetValue("tcp_port_v2", out tmp))
				{
					Int32 v;
					if (Base.Utils.TryParseInt(tmp, out v)) tcp_port_v2 = v;
				}

				// Replies for any other discovery service id are ignored.
				if (serviceid != Zalsabex.Broker.Api.BrokerConfig.ZalsabexDiscoveryServiceId)
				{
					return;
				}

				var is_dev = false;
				// Only the exact string "1" marks a dev broker; any other value means production.
				if (data.TryGetValue("is_dev", out tmp) && tmp == "1")
				{
					is_dev = true;
				}

				DeviceType device_type;
				if (!Enum.TryParse(data["device_type"], out device_type))
					device_type = DeviceType.Unknown;

				DeviceClass device_class;
				if (!Enum.TryParse(data["device_class"], out device_class))
					device_class = DeviceClass.Pc;

				if (unique_id == _state.Config.UniqueId)
				{
					return;
				}
				if (is_dev != AppEnvironment.IsDevEnvironment)
				{
					// Throttled, per-peer warning: a handful per process
					// lifetime, then suppressed. Pass -nodev/-nonstrict
					// correctly (-nonstrict alone does not cross the flavor
					// boundary) to see these peers.
					if (_devmismatch_warned.ShouldWarn(unique_id))
					{
						Log.WriteTrace($"discovery: ignoring broker {BrokerIdLog.Short(unique_id)} -- its is_dev={is_dev} does not match ours ({AppEnvironment.IsDevEnvironment}). Pass -nodev to see production servers from a dev build (-nonstrict alone only relaxes the protocol hash).");
					}
					return;
				}

				// A reply sent from one of this machine's own addresses is treated as local and
				// reached over loopback.
				if (Eldelin.IPAddresses.GetAll().Contains(addr))
				{
					addr = IPAddress.Loopback;
				}

				base.Post(delegate
				{
					AddOrUpdateBroker(new BrokerDiscoveryData
					{
						Name = name,
						Address = addr,
						UniqueId = unique_id,
						ProtocolVersion = protocol_version,
						ProtocolHash = protocol_hash,
						TcpPort = tcp_port,
						TcpPortV2 = tcp_port_v2,
						HttpPort = http_port,
						DeviceType = device_type,
						DeviceClass = device_class,
						IsDev = is_dev,
						DisplayVersion = display_version,
						OSVersion = os_version,
						UserId = user_id,
						IsInternetDiscovery = false,
					});
				});
			}
			catch (Exception e)
			{
				// Any exception is logged and the reply is dropped, so one bad reply does not
				// affect the caller.
				Base.Log.WriteException("error processing SOOD data", e);
			}
		}

		// Properties of the lost broker analytics event: user id, broker id
		// and reason only.
		internal static IDictionary<string, PropertyValue> BuildLostBrokerAnalyticsProperties(
			string userId, string brokerId, string reason) => new Dictionary<string, PropertyValue>
		{
			{ "user_id", (PropertyValue)(userId ?? "") },
			{ "broker_id", (PropertyValue)(brokerId ?? "") },
			{ "reason", (PropertyValue)(reason ?? "") },
		};

		/// <summary>
		/// Order matters: the disconnect event fires first while the broker is still in the
		/// connected list, then the broker is disposed, removed from both lists, reported lost, and
		/// last sent to analytics.
		/// </summary>
		void LostBroker(IRemoteBroker broker, string reason = "disconnected")
		{
			ev_disconnect(broker);
			Log.WriteInfo($"LOST BROKER {broker.Name} ({broker.BrokerId}): {reason}");

			// Called before the shared lists change, as in AddOrUpdateBroker and Disable.
			WriteBarrier();
			broker.Dispose();
			_apibrokers.Remove(broker);
			_brokers.Remove(broker);

			FireEvent(BrokerLostEvent, h => h(this, broker));

			var brokerIdStr = broker.BrokerId.ToString();
			try
			{
				// No report is made when there is no EventManager instance; a failing report is
				// logged and not rethrown.
				EventManager.Instance?.Report(new Zalsabex.Analytics.Event[]
				{
					new Zalsabex.Analytics.Event()
					{
						Type = "client.remoting.lost_broker",
						Properties = BuildLostBrokerAnalyticsProperties(broker.UserId, brokerIdStr, reason),
					}
				});
			}
			catch (Exception e)
			{
				Log.WriteException("LostBroker: analytics dispatch failed", e);
			}
		}

		/// <summary>
		/// The first matching broker is kept and updated in place; any other broker that also
		/// matches is lost as a conflict, so one discovery record maps to one broker.
		/// </summary>
		void AddOrUpdateBroker(BrokerDiscoveryData data)
		{
			var existingbroker = _brokers.FirstOrDefault(x => x.Matches(data));
			if (existingbroker != null)
			{
				foreach (var nb in _brokers.Where(x => x.Matches(data) && x != existingbroker).ToList())
				{
					LostBroker(nb, reason: "discovery data conflict");
				}
				existingbroker.Update(data);
				return;
			}

			WriteBarrier();

			IRemoteBroker broker;

			// The protocol is fixed at creation: a known tcp_port_v2 gives RemoteBrokerV2,
			// otherwise RemoteBrokerV1; a later update to an existing broker keeps its class.
			if (data.TcpPortV2 != null)
			{
				broker = new RemoteBrokerV2(_state, _state.RemotingThread, this, data);
			}
			else
			{
				broker = new RemoteBrokerV1(_state, _state.RemotingThread, this, data);
			}

			// Status changes feed the connected list; stale data and forced loss both end in
			// LostBroker.
			broker.ConnectionStatusChanged += ev_connectionstatus;
			broker.StaleDiscoveryData += ev_stalediscoverydata;
			broker.ForceBrokerLost += ev_force_broker_lost;

			Log.WriteInfo("FOUND BROKER " + broker.Name + " (" + broker.BrokerId + ")");

			_brokers.Add(broker);
			_apibrokers.Add(broker);

			FireEvent(BrokerFoundEvent, h => h(this, broker));
		}

		/// <summary>
		/// Leaving Connected raises disconnect and entering Connected raises connect; for example
		/// Connecting to Connected fires only connect, and an unchanged status fires nothing.
		/// </summary>
		void ev_connectionstatus(Zalsabex.Broker.Api.RemoteBroker broker, ConnectionStatus oldstatus, ConnectionStatus newstatus)
		{
			if (oldstatus == newstatus)
				return;
			if (oldstatus == ConnectionStatus.Connected)
			{
				ev_disconnect(broker);
			}
			if (newstatus == ConnectionStatus.Connected)
			{
				ev_connect(broker);
			}
		}

		void ev_connect(Zalsabex.Broker.Api.RemoteBroker broker)
		{
			Log.WriteInfo("broker connected: " + broker.Name);
			_connectedbrokers.Add(broker);
			FireEvent(BrokerConnectedEvent, h => h(this, broker));
		}

		void ev_disconnect(Zalsabex.Broker.Api.RemoteBroker broker)
		{
			// The membership check keeps disconnect from firing twice, since both status changes
			// and LostBroker call this.
			if (_connectedbrokers.Contains(broker))
			{
				Log.WriteInfo("broker disconnected: " + broker.Name);
				_connectedbrokers.Remove(broker);
				FireEvent(BrokerDisconnectedEvent, h => h(this, broker));
			}
		}

		/// <summary>
		/// Starts tracking remote brokers
		/// </summary>
		public void Enable()
		{
			Log.WriteTrace("Enabling remote broker tracking");
			_isenabled = true;

			// Adds ev_message so unsolicited SOOD messages reach ev_data while tracking is on.
			Eldelin.SOOD.Connection.Instance.MessageReceived += ev_message;

			// The timer keeps its own copy of this sequence and returns true once a later Enable
			// or Disable has moved _enableseq on.
			var enableseq = ++_enableseq;

			Refresh(null);

			var last_check = DateTime.UtcNow;
			var grace_period_end = DateTime.MinValue;
			int prev_connected_brokers = -1;

			// Ticks every 5000 ms; the delegate returns false on every tick except the
			// stale-sequence one.
			CallingThread.Current.AddPeriodicTimer(
				5 * 1000,
				delegate
				{
					if (enableseq != _enableseq)
						return true;
					var now = RealTime.UtcNow;

					// During the grace period nothing is cleaned up and last_check is left
					// unchanged.
					if (now < grace_period_end)
					{
						Log.WriteDebug($"In grace period for cleanup, last_check = {last_check}, now = {now}, grace_period_end = {grace_period_end}");
						return false;
					}

					// Ticks are 5 s apart, so a gap over 90 s means the process was suspended; for
					// example after a 10-minute sleep cleanup pauses 30 s so brokers with old
					// LastSeen can announce again before being judged.
					if ((now - last_check) > TimeSpan.FromSeconds(Math.Max(InactiveBrokerTTL * 2 + 30, 60)))
					{
						// We must be waking from sleep
						last_check = now;
						// For cleanup purposes, reset grace period to allow other devices to possibly process their own wakeup timer
						grace_period_end = now + TimeSpan.FromSeconds(CleanUpGracePeriod);
						Log.WriteDebug($"Entering grace period for cleanup, last_check = {last_check}, now = {now}, grace_period_end = {grace_period_end}");
						return false;
					}

					int connected_brokers = 0;
					// Iterates a copy because LostBroker removes entries from _brokers during the
					// loop.
					foreach (var broker in _brokers.ToArray())
					{
						Log.WriteDebug("Checking lastseen for {0}, lastseen = {1} seconds",
										broker.BrokerId, (now - broker.LastSeen).TotalSeconds);

						// Only query LastSeen if we weren't able to connect to tcp port
						if (!broker.IsConnected)
						{
							// For example an unconnected broker last seen 31 s ago exceeds the 30
							// s TTL and is lost; a connected broker is never timed out here.
							if ((now - broker.LastSeen).TotalSeconds > InactiveBrokerTTL)
							{
								var localbroker = broker;
								LostBroker(localbroker, reason: $"not seen in {(now - broker.LastSeen).TotalSeconds}");
							}
						}

						// Changed fires once for every broker on every tick, whether or not
						// anything changed.
						OnChanged();

						connected_brokers += broker.IsConnected ? 1 : 0;
					}

					// All previously connected brokers were lost, refresh with the hope of 
					// picking up some
					if (prev_connected_brokers > 0 && connected_brokers == 0)
					{
						Log.WriteTrace($"{prev_connected_brokers} connected brokers -> 0 connected brokers, refreshing");
						Refresh(null);
					}

					prev_connected_brokers = connected_brokers;
					last_check = now;

					return false;
				});
		}

		/// <summary>
		/// Stops tracking remote brokers
		/// </summary>
		public void Disable()
		{
			_isenabled = false;
			Log.WriteTrace("Disabling remote broker tracking");
			Eldelin.SOOD.Connection.Instance.MessageReceived -= ev_message;
			// The internet query is unsubscribed, stopped and dropped, so the next Refresh creates
			// a new one.
			if (_internetquery != null)
			{
				_internetquery.DeviceFound -= ev_internetdevicefound;
				_internetquery.Stop();
				_internetquery = null;
			}
			_enableseq++; // break enable loop
			WriteBarrier();
			// Each LostBroker fires disconnect and lost events before the lists are cleared.
			foreach (var broker in _brokers.ToArray())
			{
				LostBroker(broker, reason: "disabling");
			}
			_apibrokers.Clear();
			_connectedbrokers.Clear();
			_brokers.Clear();
		}

		private void ev_stalediscoverydata(Broker.Api.RemoteBroker broker)
		{
			LostBroker((IRemoteBroker)broker, reason: "stale discovery data");
		}

		private void ev_force_broker_lost(Broker.Api.RemoteBroker broker)
		{
			LostBroker((IRemoteBroker)broker, reason: "force broker lost");
		}

		/// <summary>
		/// Sequence id used to debounce refreshes triggered by internet discovery.
		/// Only the latest scheduled refresh runs.
		/// </summary>
		Int32 _debounce_seq = 0;
		/// <summary>
		/// One second between the last scheduling call and the refresh it triggers.
		/// </summary>
		static readonly TimeSpan DebounceInterval = TimeSpan.FromSeconds(1.0);

		private ServiceInternetDiscoveryQuery _internetquery;

		/// <summary>
		/// Each call bumps the sequence, and only the timer holding the latest value refreshes;
		/// three endpoints added within one second give a single refresh.
		/// </summary>
		void RefreshAfterInternetDiscovery()
		{
			var debounce_seq = ++_debounce_seq;

			CallingThread.Current.AddOneShotTimer(DebounceInterval, () =>
			{
				if (debounce_seq != _debounce_seq)
					return;

				// Internet discovery is skipped here so a refresh caused by query results does not
				// refresh that same query again.
				Refresh(() => { }, dointernetdiscovery: false);
			});
		}

		/// <summary>
		/// Refresh remote broker collection
		/// </summary>
		public void Refresh(Action donecb, Boolean dointernetdiscovery = true)
		{
			if (!_isenabled)
			{
				donecb?.Invoke();
				return;
			}

			Guid rid = Zalsabex.Broker.Api.BrokerConfig.ZalsabexDiscoveryServiceId;
			// Incremented per query sent; the completion callback decrements it and fires Changed
			// when it returns to zero.
			_isactivelyscanning++;

			Dictionary<string, string> query = new Dictionary<string, string>();
			query["service_id"] = rid.ToString();

			Eldelin.SOOD.Connection.Instance.SendMessage(query,
				(addr, data) => ev_data(addr, data),
				() =>
				{
					if (--_isactivelyscanning == 0)
						OnChanged();

					donecb?.Invoke();
				});

			// Fired right away so listeners see IsActivelyScanning turn true.
			OnChanged();

			if (dointernetdiscovery)
			{
				// Enable the internet discovery query if not already enabled.
				if (_internetquery == null)
				{
					// The first Refresh creates the query over all three broker service ids; later
					// ones ask the service client to refresh instead.
					_internetquery = ServiceManager.Client.Query(_internetquery_serviceids, new string[] { "addr:__ADDR__" });
					_internetquery.DeviceFound += ev_internetdevicefound;
				}
				else
				{
					ServiceManager.Client.Refresh();
				}
			}
		}

		protected void OnChanged()
		{
			FireEvent(ChangedEvent, h => h(this));
		}

		/// <summary>
		/// The interface entry point posts the call so Refresh runs through the object's queue.
		/// </summary>
		void Zalsabex.Broker.Api.DistributedBroker.Refresh(Action donecb)
		{
			base.Post(delegate
			{
				Refresh(donecb);
			});
		}

		string Zalsabex.Broker.Api.DistributedBroker.ProtocolVersion { get { return Constants.ProtocolVersion; } }

		string Zalsabex.Broker.Api.DistributedBroker.ProtocolHash { get { return Constants.ProtocolHash; } }

		bool Zalsabex.Broker.Api.DistributedBroker.StrictVersionChecking { get { return Constants.StrictVersionChecking; } }

		/// <summary>
		/// True while any Refresh query is still awaiting completion.
		/// </summary>
		bool Zalsabex.Broker.Api.DistributedBroker.IsActivelyScanning { get { return _isactivelyscanning != 0; } }

		/// <summary>
		/// Get a list of EXISTING protocol-compliant remote brokers WE are actively connected to
		/// </summary>
		public DataList<Zalsabex.Broker.Api.RemoteBroker> ConnectedRemoteBrokers
		{
			get
			{
				// Returns the live shared list, not a snapshot.
				return _connectedbrokers;
			}
		}

		/// <summary>
		/// Get a list of ALL EXISTING protocol-compliant remote brokers
		/// </summary>
		public DataList<Broker.Api.RemoteBroker> AllRemoteBrokers
		{
			get
			{
				return _apibrokers;
			}
		}

		event Action<Zalsabex.Broker.Api.DistributedBroker, Zalsabex.Broker.Api.RemoteBroker> Zalsabex.Broker.Api.DistributedBroker.BrokerFound
		{
			// Explicit interface events route to the static registries declared above.
			add { AddHandler(BrokerFoundEvent, value); }
			remove { RemoveHandler(BrokerFoundEvent, value); }
		}

		event Action<Zalsabex.Broker.Api.DistributedBroker, Zalsabex.Broker.Api.RemoteBroker> Zalsabex.Broker.Api.DistributedBroker.BrokerLost
		{
			add { AddHandler(BrokerLostEvent, value); }
			remove { RemoveHandler(BrokerLostEvent, value); }
		}

		event Action<Zalsabex.Broker.Api.DistributedBroker, Zalsabex.Broker.Api.RemoteBroker> Zalsabex.Broker.Api.DistributedBroker.BrokerConnected
		{
			add { AddHandler(BrokerConnectedEvent, value); }
			remove { RemoveHandler(BrokerConnectedEvent, value); }
		}

		event Action<Zalsabex.Broker.Api.DistributedBroker, Zalsabex.Broker.Api.RemoteBroker> Zalsabex.Broker.Api.DistributedBroker.BrokerDisconnected
		{
			add { AddHandler(BrokerDisconnectedEvent, value); }
			remove { RemoveHandler(BrokerDisconnectedEvent, value); }
		}
	}
}
