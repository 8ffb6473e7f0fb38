/*
 * Maps or unmaps one TCP port through a chain of routers, nearest first, until a router reports a
 * public external address. MapPort traces the route, stops early on a trace failure, no NAT or
 * CGNAT, then finds each router's UPnP control endpoint and creates or deletes the mapping there.
 * Each router's mapping points at the address the previous hop reported, so the hops line up.
 * Control endpoints are kept in a static cache keyed by router IP and shared by every call.
 * SetLogger must run before MapPort, since every step logs through the static logger.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Net;

namespace Zalsabex.MultiNAT
{
	public class MultiNATManager
	{
		static string _cached_routers_hash = "";
		/// <summary>
		/// Router IP to (control URL, service type), filled only after a mapping on that router
		/// succeeds.
		/// </summary>
		static Dictionary<string, (string, string)> _cached_routers = new Dictionary<string, (string, string)>();
		/// <summary>
		/// Null until SetLogger is called; MapPort dereferences it without a check.
		/// </summary>
		static MultiNatLogger _logger;

		public static void SetLogger(MultiNatLogger logger)
		{
			ArgumentNullException.ThrowIfNull(logger);
			_logger = logger;
		}

		/// <summary>
		/// Returns at the first router whose external IP is public, or on the first failure;
		/// RoutersMapped then counts the routers already handled.
		/// </summary>
		public static async Task<MapResult> MapPort(int port, bool bEnablePort)
		{
			MultiNatLogger log = _logger;
			log.WriteInfo($">> {(bEnablePort ? "Mapping" : "Unmapping")} port: {port}...");

			var networkTrace = new TraceNetwork();
			networkTrace.SetLogger(_logger);
			var (_trace_isDone, ipList) = await networkTrace.TraceRouters();
			var routers = ipList;
			// The local-IP check comes first, so a trace that also failed reports
			// FailedToDetermineLocalIP.
			if (networkTrace.LocalIP == null)
			{
				_logger.WriteError("Couldn't determine Local IPv4 Address...Exiting!");
				return new MapResult { Success = false, Error = MapError.FailedToDetermineLocalIP };
			}
			if (!_trace_isDone)
			{
				return new MapResult{Success = false, Error = MapError.NetworkTraceFailed};
			}
			// A route with no routers counts as success: there is nothing to map.
			if (routers == null || routers.Count == 0)
			{
				_logger.WriteInfo("No NAT Detected...Exiting!");
				return new MapResult { Success = true, Error = MapError.NoNATDetected };
			}

			// The ISP-side address is checked before any router is contacted, so nothing is mapped
			// behind CGNAT.
			if (TraceNetwork.IsCGNAT(networkTrace.IspIP))
			{
				_logger.WriteWarning("Carrier Grade NAT (CGNAT) Detected...Exiting!");
				return new MapResult { Success = false, Error = MapError.CGNATDetected };
			}

			string routers_hash = "";
			for (int i = 0; i < routers.Count; i++)
			{
				routers_hash += routers[i].ToString() + ":";
			}
			// The cache is trusted only while the route is unchanged.
			if (routers_hash != _cached_routers_hash)
			{
				_cached_routers.Clear();
			}
			_cached_routers_hash = routers_hash;

			// 2. Configure the request
			int externalPort = port;
			// The same port number is used on both sides, and the protocol is fixed to TCP, so the
			// NAT-PMP fallback below always sends Tcp.
			int internalPort = port;
			string protocol = "TCP";
			string portAction = bEnablePort ? "Mapped" : "Unmapped";
			string description = "Zalsabex Auto Port Mapping";
			
			string localIP = networkTrace.LocalIP?.ToString() ?? "";
			// Starts as the local IP, so the first router forwards to this machine; after each
			// router it becomes that router's external IP, the target for the next hop.
			string externalIP = localIP;
			string controlUrl = "";
			string serviceType = "";

			uPnP.SetLogger(_logger);
			PortScanner.SetLogger(_logger);

			_logger.WriteInfo("Discovering Primary Router...");
			// 3. Discover & Parse Router description
			string locationUrl = await uPnP.SendMSearchAsync(localIP, "239.255.255.250", routers[0]);
			if (string.IsNullOrEmpty(locationUrl))
			{
				_logger.WriteError("No UPnP Router found! Exiting");
				return new MapResult { Success = false, Error = MapError.NoUPnPRoutersFound, RoutersDetected = routers.Count };
			}
			_logger.WriteInfo("Primary Router Found!");
			for (int i = 0; i < routers.Count; i++)
			{
				var routerIP = routers[i].ToString();
				_logger.WriteInfo($"Router {i + 1}: {routerIP}");

				try
				{
					// A cached endpoint is used only if it still answers an external-IP query;
					// otherwise discovery runs again.
					if (_cached_routers.TryGetValue(routerIP, out (string, string) value))
					{
						if (!string.IsNullOrEmpty(await uPnP.GetExternalIPAsync(value.Item1, value.Item2)))
						{
							_logger.WriteInfo("Using cached Control URL for Router: " + routerIP);
							controlUrl = value.Item1;
							serviceType = value.Item2;
							goto done_retrieving_router_data;
						}
					}
					if (i != 0)
					{
						locationUrl = await uPnP.SendMSearchAsync(localIP, routerIP);
						if (string.IsNullOrEmpty(locationUrl))
						{
							_logger.WriteWarning("No SSDP response received from Unicast M-Search sent to Router: " + routerIP + ".");
							List<int> openPorts;

							// NoSSDP: Method 1 - Try scanning common ports for uPnP
							openPorts = await PortScanner.FindOpenPorts(routerIP, uPnP.CommonPorts);
							_logger.WriteInfo($"Common Port Scan complete. Open ports: {openPorts.Count}");
							var (uPnP_ControlUrl, uPnP_ServiceType, _) = await uPnP.CheckPortsForUPnP(routerIP, openPorts);
							if (uPnP_ControlUrl != null)
							{
								controlUrl = uPnP_ControlUrl;
								serviceType = uPnP_ServiceType;
								goto done_retrieving_router_data;
							}

							// NoSSDP: Method 2 - Try a deep scan
							openPorts = await PortScanner.DeepPortScan(routerIP, 40000, 50000);
							(uPnP_ControlUrl, uPnP_ServiceType, _) = await uPnP.CheckPortsForUPnP(routerIP, openPorts);
							if (uPnP_ControlUrl == null)
							{
								openPorts = await PortScanner.DeepPortScan(routerIP, 50001, 60000);
								(uPnP_ControlUrl, uPnP_ServiceType, _) = await uPnP.CheckPortsForUPnP(routerIP, openPorts);
								if (uPnP_ControlUrl == null)
								{
									openPorts = await PortScanner.DeepPortScan(routerIP, 36000, 40000);
									(uPnP_ControlUrl, uPnP_ServiceType, _) = await uPnP.CheckPortsForUPnP(routerIP, openPorts);
								}
							}
							if (uPnP_ControlUrl != null)
							{
								controlUrl = uPnP_ControlUrl;
								serviceType = uPnP_ServiceType;
								goto done_retrieving_router_data;
							}

							// NoSSDP: Method 3 - Try NAT-PMP on the router
							if (i == routers.Count - 1)
							{
								using var mapper = new NatPMP(routers[i], _logger);
								bool isMapped = false;
								if(bEnablePort)
								{
									isMapped = await mapper.OpenPortNatPmp(protocol == "TCP"? System.Net.Sockets.ProtocolType.Tcp : System.Net.Sockets.ProtocolType.Udp, 
										(ushort)port, (ushort)port, 2592000);
								}
								else
								{
									isMapped = await mapper.ClosePortNatPmp(protocol == "TCP" ? System.Net.Sockets.ProtocolType.Tcp : System.Net.Sockets.ProtocolType.Udp,
										(ushort)port);
								}

								if(isMapped)
								{
									_logger.WriteInfo($"Reached WAN - Done!");
									return new MapResult { Success = true,
										Error = MapError.None,
										LocalIP = networkTrace.LocalIP,
										RoutersDetected = routers.Count,
										RoutersMapped = (i + 1) };
								}
							}

							_logger.WriteError("Failed to determine Device Control Url for Router: " + routers[i].ToString());
							_logger.WriteError("Please make sure uPnP is enabled on the Router");
							return new MapResult { Success = false, Error = MapError.RouterControlUrlNotFound, RoutersDetected = routers.Count, RoutersMapped = i };
						}
					}
					_logger.WriteInfo("Device description URL: " + locationUrl);
					// Reached for router 0 and for routers that answered the unicast search; both
					// give a description URL to parse.
					var (controlUrl2, serviceType2) = await uPnP.GetPortMappingControlUrlAsync(locationUrl);
					controlUrl = controlUrl2;
					serviceType = serviceType2;

					if (string.IsNullOrEmpty(controlUrl))
					{
						_logger.WriteError("Could not find port mapping service in device description.");
						return new MapResult { Success = false, Error = MapError.ControlURLNotInDeviceDescription, RoutersDetected = routers.Count, RoutersMapped = i };
					}
					// All discovery paths meet here with controlUrl and serviceType set.
					done_retrieving_router_data:
					_logger.WriteInfo("Port mapping control URL: " + controlUrl);

					// 4. Create port mapping
					var createMappingResult = await uPnP.CreatePortMappingAsync(controlUrl,
						serviceType,
						externalPort,
						internalPort,
						protocol,
						description,
						bEnablePort,
						externalIP);
					// Any mapping error code from the router is returned as is, with RoutersMapped
					// equal to the routers finished before this one.
					if (createMappingResult != MapError.None)
					{
						_logger.WriteError("Failed to create port mapping.");
						return new MapResult { Success = false, Error = createMappingResult, RoutersDetected = routers.Count, RoutersMapped = i };
					}

					_logger.WriteInfo($"{portAction} Port: {externalIP}:{internalPort} -> {routerIP}:{externalPort} ({protocol})");
					// 5. Optionally check external IP in private network
					_cached_routers[routerIP] = (controlUrl, serviceType);
					externalIP = await uPnP.GetExternalIPAsync(controlUrl, serviceType);
					_logger.WriteInfo("Router External IP: " + externalIP);
					// A public address means the WAN is reached and the loop ends; a private or
					// empty one moves on to the next router. IPAddress.Parse throws on a
					// non-address reply, which the catch below reports.
					if (!string.IsNullOrEmpty(externalIP) && !TraceNetwork.IsPrivateIP(System.Net.IPAddress.Parse(externalIP)))
					{
						_logger.WriteInfo($"Reached WAN - Done!");
						return new MapResult { Success = true,
							Error = MapError.None,
							ExternalIP = externalIP,
							LocalIP = networkTrace.LocalIP,
							RoutersDetected = routers.Count,
							RoutersMapped = (i + 1) };
					}
					else if (externalIP == null && i < routers.Count - 1)
					{
						// A null external IP stops the walk unless this is the last router,
						// because the next hop would have no address to forward to.
						_logger.WriteError($"Unable to get External IP of Router {i}");
						return new MapResult { Success = false, Error = MapError.FailedToGetExternalIP, RoutersDetected = routers.Count, RoutersMapped = i};
					}
				}
				catch (Exception ex)
				{
					// WriteFailure logs expected network failures as a short warning and other
					// exceptions in full; either way the walk stops.
					_logger.WriteFailure($"Error while processing Router {i+1}: {routerIP}: ", ex);
					return new MapResult { Success = false, Error = MapError.UnexpectedError, RoutersDetected = routers.Count, RoutersMapped = i };
				}
			}

			// Reached when every router was mapped without any of them reporting a public address.
			return new MapResult { Success = true, Error = MapError.None, RoutersDetected = routers.Count, RoutersMapped = routers.Count };
		}

		/// <summary>
		/// Gives each error code its own message.
		/// </summary>
		public static string DescribeError(MapError error)
		{
			switch (error)
			{
				case MapError.None:
					return "No Error";
				case MapError.FailedToDetermineLocalIP:
					return "Failed to determine Local IP Address";
				case MapError.NetworkTraceFailed:
					return "Network Trace Failed";
				case MapError.NoUPnPRoutersFound:
					return "No uPnP Routers found on LAN";
				case MapError.ControlURLNotInDeviceDescription:
					return "Control URL not found in Device Description Document";
				case MapError.RouterControlUrlNotFound:
					return "Router Control URL not found";
				case MapError.ConflictInMappingEntry:
					return "Port Already mapped to another Device";
				case MapError.UnexpectedUPnPControlResponse:
					return "Unexpected uPnP Control Response - See Log";
				case MapError.UnexpectedError:
					return "Unexpected Error - See Log";
				case MapError.CGNATDetected:
					return "Carrier Grade NAT (CGNAT) Detected";
				case MapError.NoNATDetected:
					return "No NAT Detected";
				case MapError.PartialNetworkTrace:
					return "Partial Network Trace. Ports on all Routers may not have been opened/closed";
				case MapError.FailedToGetExternalIP:
					return "Failed to get External IP Address from Router likely due to NAT-PMP implementation";
				case MapError.PublicIPReachedUnexpectedly:
					return "Public IP Reached Unexpectedly early during Network Traversal";
				default:
					return "Unknown Error code";
			}
		}

		/// <summary>
		/// Groups codes that need the same user action into one message, for example the three UPnP
		/// discovery failures into one hint to enable UPnP.
		/// </summary>
		public static string DescribeErrorForUI(MapError error)
		{
			switch (error)
			{
				case MapError.None:
					return "No Error";
				case MapError.FailedToDetermineLocalIP:
				case MapError.NetworkTraceFailed:
					return "Unable to analyze Network for Port Forwarding";
				case MapError.NoUPnPRoutersFound:
				case MapError.ControlURLNotInDeviceDescription:
				case MapError.RouterControlUrlNotFound:
					return "Please enable UPnP on all routers on your Network";
				case MapError.ConflictInMappingEntry:
					return "Port Already mapped to another Device. Please try different Port number";
				case MapError.UnexpectedUPnPControlResponse:
				case MapError.UnexpectedError:
					return "Unexpected Error during Port Forwarding";
				case MapError.CGNATDetected:
					return "Carrier Grade NAT (CGNAT) Detected. Port Forwarding is not possible on this Network";
				case MapError.NoNATDetected:
					return "No NAT Detected";
				case MapError.PartialNetworkTrace:
					return "Partial Network Trace. Ports on all Routers may not have been opened/closed";
				case MapError.FailedToGetExternalIP:
					return "Failed to get External IP Address from Router likely due to NAT-PMP implementation";
				case MapError.PublicIPReachedUnexpectedly:
					return "Public IP Reached Unexpectedly early during Network Traversal";
				default:
					return "Unknown Error code";
			}
		}
	}
}
