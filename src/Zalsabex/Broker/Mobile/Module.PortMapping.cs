using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Schema;
using Zalsabex.Logging;
using Eldelin;
using Zalsabex.Concurrency;
using Zalsabex.Audio;
using Zalsabex.Audio.UPnP;
using Base;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using Eldelin;

namespace Zalsabex.Broker.Mobile {
	public partial class Module : SharedObject<Module, MobileThread>, Zalsabex.Broker.Api.Mobile {
		/// <summary>
		/// Returns the status, the address text and a log. Every failure path returns a null
		/// address with the log it built, so callers can still attach the log to the connectivity
		/// report.
		/// </summary>
		async Task<ValueTuple<Status,string,JList>> GetServerAddress() {
			var log_json = new JList();
			log_json.Add($"{DateTime.UtcNow} getting external ip address from Zalsabex webserver");

			try {
				// get the external address as seen by the Zalsabex web server
				var result = await EasyHttp.GetAsync(new EasyHttp.Params {
					Url = "https://porttest.example/1/myip",
					UserAgent = Zalsabex.ClientUserAgent.Instance.External,
					Headers = new Dictionary<string, string>(),
					RewriteUrl = false
				});

				string external_ip_text = null;
				if (result.StatusCode == 200) {
					external_ip_text = await result.GetStringAsync();
					log_json.Add($"{DateTime.UtcNow} Got external ip address from Zalsabex controlled web service: {external_ip_text.ToObfuscatedIPString(_obfuscationmap)}");
					return ValueTuple.Create(Status.Success, external_ip_text, log_json);
				} else if (result.StatusCode == 998) {
					// local timeout before we got a result
					log_json.Add($"{DateTime.UtcNow} Local timeout while attempting to get external ip address from Zalsabex web server");
					return ValueTuple.Create(Status.NetworkTimeout, external_ip_text, log_json);
				} else {
					log_json.Add($"{DateTime.UtcNow} Failed to get external ip address from Zalsabex controlled web service, status code: {result.StatusCode}");
					return ValueTuple.Create(Status.NetworkError, external_ip_text, log_json);
				}
			} catch (Exception exc) {
				log_json.Add($"{DateTime.UtcNow} exception while getting external ip address from Zalsabex webserver: {exc}");
				return ValueTuple.Create(Status.UnexpectedError, (string)null, log_json);
			}
		}

		async Task<ValueTuple<Status,JDictionary,string,JList>> NATPMPTryAutoConfig(NAT_PMP.Device dev) {
			var log_json = new JList();
			log_json.Add($"{DateTime.UtcNow} trying natpmp, gatewayip: {dev.GatewayIP.ToString()}, externalip: {dev.ExternalIP.ToObfuscatedIPString(_obfuscationmap)}");

			var natpmp_diag = new JDictionary {
				{"server_ip", dev.GatewayIP.ToObfuscatedString(_obfuscationmap)},
				{"found_natpmp", true }
			};

			var result = await dev.GetExternalIP();
			// Without an external IP from the device, the port is never mapped and the attempt
			// counts as not supported.
			if(result.IsFailure) {
				log_json.Add($"{DateTime.UtcNow} failed to get external IP from natpmp device, status: {result.Status}, text: {result.ErrorText}");
				return ValueTuple.Create(Status.NotSupported, natpmp_diag, dev.ExternalIP, log_json);
			} else {
				log_json.Add($"{DateTime.UtcNow} got external IP from natpmp device: {dev.ExternalIP.ToObfuscatedIPString(_obfuscationmap)}");
			}

			// try mapping the port
			var mapping_result = await NATPMPMaintainMapping(dev, (ushort)_state.Server.HttpsPort.Value, ++_natpmp_mapping_seq);
			if(mapping_result.IsFailure) {
				log_json.Add($"{DateTime.UtcNow} failed to set port mapping with natpmp device, status: {mapping_result.Status}, text: {mapping_result.ErrorText}");
			} else {
				log_json.Add($"{DateTime.UtcNow} successfully set port mapping with natpmp device");
			}

			// The mapping result, not the external IP lookup, decides the overall status.
			return ValueTuple.Create(mapping_result.Status, natpmp_diag, dev.ExternalIP, log_json);
		}

		/// <summary>
		/// A renewal chain stops when a newer config attempt has bumped _natpmp_mapping_seq or the
		/// server port has changed. This keeps older timer chains from renewing a stale mapping
		/// alongside the current one.
		/// </summary>
		async Task<Result> NATPMPMaintainMapping(NAT_PMP.Device dev, ushort port, int seq) {
			// check if we should update, mapping sequence no longer matches or port has changed
			if( _natpmp_mapping_seq != seq || port != _state.Server.HttpsPort ) {
				return new Result(Status.InvalidArgument, $"supplied port {port} must match server port {_state.Server.HttpsPort}");
			}

			var mapping_result = await dev.MapPort((ushort)_state.Server.HttpsPort.Value);
			if(mapping_result.IsSuccess) {
				int lifetime = mapping_result.Value;

				// maintain the mapping after it has been created for a while
				CallingThread.Current.AddOneShotTimer((long)Math.Ceiling(lifetime*1000/2.5), () => {
					NATPMPMaintainMapping(dev, port, seq);
				});
			}
			return mapping_result.Status;
		}

		Result<Service> GetUPnPService(RootDevice root, string servicename) {
			// Both named UPnP services, WANIPConnection and WANIPv6FirewallControl, are looked up
			// under the WANConnectionDevice subdevice.
			var service = root.FindDevice("device:WANConnectionDevice").FindService(servicename);
			if (service == null) {
				return new Result<Service>(Status.NotSupported, "Did not find UPnP service with WANIPConnection on network");
			}

			return service;
		}

		async Task<Result> PrintAllPortMappings(Zalsabex.Audio.UPnP.Service service) {
			ConnectivityLog.WriteWarning("print all mappings start");

			// first request returns the number of entries
			var get_num_result = await service.DoActionAsync("GetPortMappingNumberOfEntries");
			if (get_num_result.Failed) {
				return (Status.UnexpectedError);
			} else {
				string count_str;
				if (!get_num_result.TryGetValue("PortMappingNumberOfEntries", out count_str)) {
					ConnectivityLog.WriteWarning("failed to get count");
					return (Status.InvalidRemoteData);
				}

				int count;
				if (!int.TryParse(count_str, out count)) {
					ConnectivityLog.WriteWarning("failed to parse count");
				}

				// Indexes run from 0 to count-1, one request per entry. Any failed request ends
				// the listing with UnexpectedError.
				for(int i = 0; i < count; i++) {
					var mapping_result = await service.DoActionAsync("NewPortMappingIndex", i.ToString());
					if (mapping_result.Failed) {
						return (Status.UnexpectedError);
					}

					ConnectivityLog.WriteDebug("[upnp] generic port mapping result for index {0}", i);
					foreach(var kvp in mapping_result) {
						ConnectivityLog.WriteDebug("    {0}, val: {1}", kvp.Key, kvp.Value);
					}
				}
			}

			return Status.Success;
		}

		async Task<ValueTuple<Status,JDictionary,string,JList>> MultiNATTryAutoConfig() {
			var log_json = new JList();
			log_json.Add($"{DateTime.UtcNow} trying multinat port mapping for ipv4");

			var multinat_diag = new JDictionary {
				{"found_multinat", true }
			};

			// The one-second delay keeps this path asynchronous, like the other auto-config
			// attempts.
			await Task.Delay(1000);
			log_json.Add($"{DateTime.UtcNow} Multi-NAT port mapping configuration is not implemented yet");
			return ValueTuple.Create(Status.NotImplemented, multinat_diag, (string)null, log_json);
		}

		async Task<ValueTuple<Status,JDictionary,string,JList>> UPnPTryAutoConfig(RootDevice rd) {
			var log_json = new JList();
			log_json.Add($"{DateTime.UtcNow} trying upnp port mapping for ipv4, gatewayip: {rd.RemoteIP.ToObfuscatedString(_obfuscationmap)}");

			// collect diagnostic data
			var upnp_diag = new JDictionary {
				{"server_ip", rd.RemoteIP.ToObfuscatedString(_obfuscationmap)},
				{"found_upnp", true }
			};

			// find the actual service with the right name
			var log_router_ip_result = GetUPnPService(rd, "service:WANIPConnection");
			Status upnp_status = log_router_ip_result.Status;
			string router_externalip_str = "null";
			if (log_router_ip_result.IsFailure) {
				log_json.Add($"{DateTime.UtcNow} Couldn't find UPnP service, error text: {log_router_ip_result.ErrorText}");
				upnp_diag["error"] = log_router_ip_result.ErrorText;
				upnp_status = Status.NotSupported;
			} else {
				// try to get the external IP address from the router
				log_json.Add($"{DateTime.UtcNow} Attempting to get external IP from router");
				var service = log_router_ip_result.Value;
				log_json.Add($"{DateTime.UtcNow} Found UPnP service with ControlUri: {service.ControlUri}");

				var result = await service.DoActionAsync("GetExternalIPAddress");
				if (result.Failed) {
					log_json.Add($"{DateTime.UtcNow} UPnP request to get external IP from router failed, message: {result.FailureMessage}");
				} else {
					if (!result.TryGetValue("NewExternalIPAddress", out router_externalip_str)) {
						log_json.Add($"{DateTime.UtcNow} UPnP request to get external IP from router succeeded, but could not find address in response");
					}
				}
				log_json.Add($"{DateTime.UtcNow} Got external IP from router: {router_externalip_str.ToObfuscatedIPString(_obfuscationmap)}");

				log_json.Add($"{DateTime.UtcNow} Overall status of attempt get external address from router: {upnp_status}\n");


				// delete old port mappings and then add the latest one
				var log_delete_status = await UPnPTryDeletePortMappings(service);
				log_delete_status.Item2.Add($"{DateTime.UtcNow} Overall status of attempt to delete existing port mappings: {log_delete_status.Item1}\n");
				log_json.Add(log_delete_status.Item2);

				log_json.Add($"{DateTime.UtcNow} UPnP port opening start");
				log_json.Add($"{DateTime.UtcNow} Found UPnP service with ControlUri: {service.ControlUri}");

				// Maybe we can get away with this? Ignore previous settings after reboot, just open our port
				// in the event of conflict, we could try the next available port and iterate upwards?
				string ip = rd.LocalIP.ToString();
				string port = _state.Server.HttpsPort.ToString();
				// An empty NewRemoteHost accepts any remote host. External and internal ports are
				// the same HTTPS port. A lease of 0 requests a mapping without expiry, so no
				// renewal timer is set for IPv4 UPnP.
				var log_retval =  await service.DoActionAsync("AddPortMapping", 
				"NewRemoteHost", "",
				"NewExternalPort", port,
				"NewProtocol", "TCP",
				"NewInternalPort", port,
				"NewInternalClient", ip,
				"NewEnabled", "1",
				"NewPortMappingDescription", _upnp_mapping_desc_string,
				"NewLeaseDuration", "0");
				if (log_retval.Failed) {
					// fail it and hope we worked out our router ip address
					log_json.Add($"{DateTime.UtcNow} UPnP reqest to set port mapping failed, message: {log_retval.FailureMessage}");
					upnp_diag["error"] = log_retval.FailureMessage;

					// if upnp specifically failed, log the current device tracker state
					if (_upnp_devicetracker != null && _upnp_devicetracker.InvalidMessages.Count > 0) {
						var ignored_data = new JList();
						ignored_data.Add("because UPnP port forwarding failed, logging invalid device messages to assist in debugging UPnP device detection:");
						foreach (var msg in _upnp_devicetracker.InvalidMessages) {
							ignored_data.Add(msg.ToString());
							ignored_data.Add("---------------");
						}
						log_json.Add(ignored_data);
					}

					// if upnp specifically failed, log the list of unsuccessful devices
					if (_unsupported_upnp_by_ip.Count > 0) {
						var unsupported_devices = new JList();
						unsupported_devices.Add("list of UPnP devices detected but not recognized as supporting port forwarding control:");
						foreach(var kvp in _unsupported_upnp_by_ip) {
							unsupported_devices.Add($"  ip address: {kvp.Key}, description xml: {kvp.Value}");
							unsupported_devices.Add("---------------");
						}
						log_json.Add(unsupported_devices);
					}

					// A message mentioning a conflict usually means another client already holds
					// this external port. It is reported as InvalidOperation so callers can tell
					// it apart from other failures.
					if (log_retval.FailureMessage.ToLowerInvariant().Contains("conflict")) {
						upnp_status = Status.InvalidOperation;
					} else {
						upnp_status = Status.UnexpectedError;
					}
				}
				log_json.Add($"{DateTime.UtcNow} Overall status of attempt to set ipv4 port forwarding with UPnP: {log_retval}");
			}

			return ValueTuple.Create(upnp_status, upnp_diag, router_externalip_str, log_json);
		}

		async Task<ValueTuple<Status,JList>> UPnPTryDeletePortMappings(Service service) {
			var log_json = new JList();

			log_json.Add($"{DateTime.UtcNow} delete UPnP port opening start");

			// get a list of existing mappings first
			var result1 = await service.DoActionAsync("GetListOfPortMappings",
				"NewManage", "0",
				"NewStartPort", "0",
				"NewEndPort", "65535",
				"NewNumberOfPorts", "0",
				"NewProtocol", "TCP");
			if (result1.Failed) {
				log_json.Add($"{DateTime.UtcNow} UPnP request to get list of port mappings failed, message: {result1.FailureMessage}");
				return (Status.UnexpectedError, log_json);
			}

			// If the actiondata didn't contain a mapping listing, we can stop here.  Possible reasons for this
			// are the action didn't succeed (returning false), or the device wasn't supplied one.
			string mapping_list_as_text;
			if (!result1.TryGetValue("NewPortListing", out mapping_list_as_text) || String.IsNullOrWhiteSpace(mapping_list_as_text)) {
				log_json.Add($"{DateTime.UtcNow} return value from list request was missing NewPortListing field, {result1.ToString()}");
				return (Status.InvalidRemoteData, log_json);
			}

			var mapping_list_as_xml = new XmlDocument();
			try {
				mapping_list_as_xml.Load(new System.IO.StringReader(mapping_list_as_text));
			} catch (XmlException exc) {
				log_json.Add($"{DateTime.UtcNow} failed to parse port listing, message: {exc.Message}");
				return (Status.InvalidRemoteData, log_json);
			}
			var ns_manager = new XmlNamespaceManager(mapping_list_as_xml.NameTable);
			// Entries in the listing are namespaced, so XPath needs a prefix bound to the
			// WANIPConnection namespace, or no node would match.
			ns_manager.AddNamespace("p", "urn:schemas-upnp-org:gw:WANIPConnection");

			// where all the interesting bits are, look through them and decide which port mappings to delete
			var port_mapping_entries = mapping_list_as_xml.SelectNodes("//p:PortMappingEntry", ns_manager);
			if (port_mapping_entries == null) {
				// error if we couldn't find any in document
				log_json.Add($"{DateTime.UtcNow} Error attempting to find mapping entries in list, {result1.ToString()}");
				return (Status.InvalidRemoteData, log_json);
			}

			var ports_to_delete = new List<ValueTuple<string,string,string>>();
			foreach (XmlNode entry in port_mapping_entries) {
				// Each entry is read on its own. A malformed entry, such as one missing
				// NewProtocol, throws inside the try and skips only that entry.
				try {
					var remotehost = entry.SelectSingleNode("p:NewRemoteHost", ns_manager)?.InnerText;
					var port = entry.SelectSingleNode("p:NewExternalPort", ns_manager)?.InnerText;
					var proto = entry.SelectSingleNode("p:NewProtocol", ns_manager)?.InnerText;
					var desc = entry.SelectSingleNode("p:NewDescription", ns_manager)?.InnerText;

					if (Log.IsDebugEnabled) {
						log_json.Add($"{DateTime.UtcNow} got xml for mapping entry: host={entry.SelectSingleNode("p:NewRemoteHost", ns_manager)?.OuterXml}, port={entry.SelectSingleNode("p:NewExternalPort", ns_manager)?.OuterXml}, protocol={entry.SelectSingleNode("p:NewProtocol", ns_manager)?.OuterXml}, description={entry.SelectSingleNode("p:NewDescription", ns_manager)?.OuterXml}");
					}
					log_json.Add($"{DateTime.UtcNow} got values for mapping entry: host={remotehost}, port={port}, protocol={proto}, description={desc}");

					// only delete if they're explicitly for us
					if (proto.ToLowerInvariant() == "tcp" && (desc == "RonMobile" || desc == this._upnp_mapping_desc_string)) {
						log_json.Add($"{DateTime.UtcNow} adding to delete list");
						ports_to_delete.Add(ValueTuple.Create(remotehost, port, proto));
					} else {
						log_json.Add($"{DateTime.UtcNow} skipping");
					}
				} catch (Exception exc) {
					log_json.Add($"{DateTime.UtcNow} Exception trying to get data from port entry.  Message: {exc.Message}, entry.OuterXml: {entry.OuterXml}");
					// otherwise ignore and move to next
				}
			}

			// Skip the UPnP calls if there's nothing to delete
			if (ports_to_delete.Count == 0) {
				log_json.Add($"{DateTime.UtcNow} No port mappings matching our settings found, not deleting any ports");
				if (Log.IsDebugEnabled) {
					log_json.Add($"{DateTime.UtcNow} port mappings must have protocol.ToLowerInvariant() == tcp and a description that is either:");
					log_json.Add($"{DateTime.UtcNow}    \"ZalsabexMobile\" or");
					log_json.Add($"{DateTime.UtcNow}    \"{_upnp_mapping_desc_string}\"");
				}
				return (Status.Success, log_json);
			}

			// loop through the table of port mappings we can delete
			foreach (var mapping in ports_to_delete) {
				// A failed delete is logged and the loop moves on. One bad entry does not keep the
				// others from being removed.
				var result = await service.DoActionAsync("DeletePortMapping",
					"NewRemoteHost", mapping.Item1,
					"NewExternalPort", mapping.Item2,
					"NewProtocol", mapping.Item3);
				if (result.Failed) {
					log_json.Add($"{DateTime.UtcNow} UPnP request to delete mapping [port=" + mapping.Item2 + ", remote host=" + mapping.Item1 + ", protocol=" + mapping.Item3 + "] failed with failure message " + result.FailureMessage + "");
				} else {
					log_json.Add($"{DateTime.UtcNow} deleted port mapping [port=" + mapping.Item2 + ", remote host=" + mapping.Item1 + ", protocol=" + mapping.Item3 + "]");
				}
			}

			// get the final list again as a sanity check
			var result2 = await service.DoActionAsync("GetListOfPortMappings",
				"NewManage", "0",
				"NewStartPort", "0",
				"NewEndPort", "65535",
				"NewNumberOfPorts", "0",
				"NewProtocol", "TCP");
			if (result2.Failed) {
				log_json.Add($"{DateTime.UtcNow} UPnP request to get list of port mappings after deletion failed, message: {result2.FailureMessage}");
				return (Status.UnexpectedError, log_json);
			}
			if (!result2.TryGetValue("NewPortListing", out mapping_list_as_text) || String.IsNullOrWhiteSpace(mapping_list_as_text)) {
				log_json.Add($"{DateTime.UtcNow} return value from list request after deletion was missing NewPortListing field, {result2.ToString()}");
				return (Status.InvalidRemoteData, log_json);
			}
			log_json.Add($"{DateTime.UtcNow} mapping list after deletion as a string: {mapping_list_as_text}");

			return (Status.Success, log_json);
		}

		async Task<ValueTuple<Status,JDictionary,string,JList>> UPnPTryAutoConfigIPv6(RootDevice rd, string local_ip) {
			var log_json = new JList();
			log_json.Add($"{DateTime.UtcNow} trying upnp firewall config for ipv6, gatewayip: {rd.RemoteIP.ToObfuscatedString(_obfuscationmap)}");

			// collect diagnostic data
			var upnp_diag = new JDictionary {
				{"server_ip", rd.RemoteIP.ToObfuscatedString(_obfuscationmap)},
				{"found_upnp", true }
			};

			// find the actual service with the right name
			var service_result = GetUPnPService(rd, "service:WANIPv6FirewallControl");
			Status upnp_status = service_result.Status;
			string router_externalip_str = "null";
			if (service_result.IsFailure) {
				log_json.Add($"{DateTime.UtcNow} Couldn't find UPnP service, error text: {service_result.ErrorText}");
				upnp_diag["error"] = service_result.ErrorText;
				upnp_status = Status.NotSupported;
			} else {
				// now try to open a pinhole
				var service = service_result.Value;
				log_json.Add($"{DateTime.UtcNow} UPnP firewall pinhole opening start");
				log_json.Add($"{DateTime.UtcNow} Found UPnP service with ControlUri: {service.ControlUri}");

				// we need to add rules for each ip address attached to the zalsabex-server box
				string port = _state.Server.HttpsPort.ToString();
				var pinhole_result =  await service.DoActionAsync("AddPinhole",
				"RemoteHost", "",
				"RemotePort", "",
				"InternalClient", local_ip,
				"InternalPort", port,
				"Protocol", "TCP",
				"LeaseTime", _upnp_pinhole_leasetime.ToString());
				if (pinhole_result.Failed) {
					// fail it and hope we worked out our router ip address
					log_json.Add($"{DateTime.UtcNow} UPnP reqest to set port mapping failed, message: {pinhole_result.FailureMessage}");
					upnp_diag["error"] = pinhole_result.FailureMessage;

					if (pinhole_result.FailureMessage.ToLowerInvariant().Contains("conflict")) {
						upnp_status = Status.InvalidOperation;
					} else {
						upnp_status = Status.UnexpectedError;
					}
					
				} else {
					// start maintaining the pinhole for as long as this IP address is still valid
					string uniqueid;
					if(pinhole_result.TryGetValue("UniqueID", out uniqueid)) {
						// Maintenance starts only when the router returned a UniqueID.
						UPnPMaintainPinhole(rd, ++_upnp_pinhole_seq);
					}
				}
				log_json.Add($"{DateTime.UtcNow} Overall status of attempt to set ipv4 port forwarding with UPnP: {pinhole_result}");
			}

			return ValueTuple.Create(upnp_status, upnp_diag, router_externalip_str, log_json);
		}

		async Task<Result> UPnPMaintainPinhole(RootDevice rd, int seq) {
			// check if we should update
			if (_upnp_pinhole_seq != seq) {
				return new Result(Status.InvalidArgument, "sequence number mismatch, another pinhole appears to have been opened");
			}

			// find the actual service with the right name
			var service_result = GetUPnPService(rd, "service:WANIPv6FirewallControl");
			if (service_result.IsFailure) {
				return service_result;
			}

			// ensure we've got a valid internal ip address targeted at the upnp device
			var v6result = await GetLocalAddressForExternalConnection(AddressFamily.InterNetworkV6);
			var status_v6 = v6result.Item1;
			var local_ip6 = v6result.Item2;
			if (status_v6 != Status.Success) {
				return status_v6;
			}

			// now try to open a pinhole
			var service = service_result.Value;

			// we need to add rules for each ip address attached to the zalsabex-server box
			string port = _state.Server.HttpsPort.ToString();
			var pinhole_result =  await service.DoActionAsync("AddPinhole",
			"RemoteHost", "",
			"RemotePort", "",
			"InternalClient", local_ip6.ToString(),
			"InternalPort", port,
			"Protocol", "TCP",
			"LeaseTime", _upnp_pinhole_leasetime.ToString());
			if (pinhole_result.Failed) {
				// abort if we failed
				return (Status.UnexpectedError);
			}

			// otherwise add a timer to repeat the call
			CallingThread.Current.AddOneShotTimer((long)Math.Ceiling(_upnp_pinhole_leasetime*1000/2.5), () => {
				UPnPMaintainPinhole(rd, seq);
			});
		
			return Status.Success;
		}

		string GetVerificationGuid() {
			string from_guid = Guid.NewGuid().ToString("D");
			string to_guid = Guid.NewGuid().ToString("D");
			ConnectivityLog.WriteDebug("from_guid: " + from_guid + ", to_guid: " + to_guid);
			_verification_lookup[from_guid] = to_guid;
			// The from/to pair is dropped after 300000 ms (5 minutes). A verification that arrives
			// later finds no entry.
			CallingThread.Current.AddOneShotTimer(300000, () => {
				ConnectivityLog.WriteDebug("remove from_guid: " + from_guid);
				_verification_lookup.Remove(from_guid);
			});
			return from_guid;
		}

		void RequestVelneNiaUpdate() {
			Post(() => {
				_state.Updates.DownloadAndInstallAndRelaunch();
			});
		}

		void ev_networkchanged(NetworkReachability reachability) {
			Post(iui);
		}

		/// <summary>
		/// The network, or the router's mapping, changed: the port forward is tested again, which
		/// announces and raises Changed when the outcome differs.
		/// </summary>
		void iui() {
			_ = VerifyPortForwardInternal("network interface changed");
		}

		// called regularly and also whenever the interface ip change event fires
		void ev_external_ip_changed(string ip = "") {
			Post(async () => {
               	// Nothing is done when the address is unchanged, or when both the new and stored
               	// addresses are blank.
               	if (ip == _routerexternalipaddress || (String.IsNullOrWhiteSpace(ip) && String.IsNullOrWhiteSpace(_routerexternalipaddress))) {
					return;
				}

				// if the previous external IP was set and the new one is different, reverify
				await VerifyPortForwardInternal("router's idea of it's external IP address changed, from: " + _routerexternalipaddress.ToObfuscatedIPString(_obfuscationmap) + " to " + ip.ToObfuscatedIPString(_obfuscationmap));

				// save the result so we can avoid updating forwarding while connectivity changes slowly
				if (!String.IsNullOrWhiteSpace(ip) && ip != _routerexternalipaddress) {
					// The barrier comes before the field write so the new value is published in
					// order before OnChanged notifies listeners.
					WriteBarrier();
					_routerexternalipaddress = ip;
					OnChanged();
				}
			});
		}

		void ev_natpmp_devicefound(NAT_PMP.Device dev) {
			Post(() => {
				if (dev.IsValid) {
					ConnectivityLog.WriteTrace("found natpmp device: {0}", dev);
					// Verification maps the port through the devices kept here; a restarted
					// gateway gets its mapping back, and a new external address is re-verified.
					if (!_natpmp_device_by_ip.ContainsKey(dev.GatewayIP)) {
						_natpmp_device_by_ip[dev.GatewayIP] = dev;
						dev.GatewayRestarted += ev_natpmp_gatewayrestarted;
						dev.ExternalIPChanged += ip => ev_external_ip_changed(ip);
					}
				}

				// don't try to acquire ports without a deviceor if we've already tried
				if(!dev.IsValid || _natpmp_lock) {
					return;
				}

				_natpmp_lock = true;
				NATPMPTryAutoConfig(dev);
			});
		}

		// called after NET_PMP device lost and recovered.  external ip address may have changed
		void ev_natpmp_gatewayrestarted(NAT_PMP.Device dev) {
			Post(() => {
				ConnectivityLog.WriteTrace("natpmp device rebooted, reconnecting and maintaining port mapping: {0}", dev);

				// don't try to acquire ports without a deviceor if we've already tried
				if(!dev.IsValid || _natpmp_restart_lock) {
					return;
				}

				_natpmp_restart_lock = true;

				// setup not already in lock, try again
				CallingThread.Current.AddOneShotTimer(10000, () => {
					ConnectivityLog.WriteTrace("rediscovering: {0}", dev);

					NATPMPTryAutoConfig(dev).
						ContinueWith(t => {
							// The restart lock is cleared through Post so the flag changes on the
							// module's own thread, just as it was set.
							Post(() => {
								_natpmp_restart_lock = false;
							});
						});
				});
			});
		}

		// after discovery, UPnP devices are kept alive until the cache timeout has passed
		// during that time they are invalided, re-validated, and periodically baseline re-requested with an event message
		void ev_upnp_devicefound(RootDevice rd) {
			Post(async () => {
				ConnectivityLog.WriteTrace("found upnp device: {0}", rd);

				// A device already known by IP only has its cached entry replaced.
				// Re-announcements do not trigger port mapping again.
				if (_upnp_rootdevice_by_ip.ContainsKey(rd.RemoteIP)) {
					ConnectivityLog.WriteTrace("updating previously seen upnp device: {0}", rd);
					_upnp_rootdevice_by_ip[rd.RemoteIP] = rd;
					return;
				} else {
					_upnp_rootdevice_by_ip[rd.RemoteIP] = rd;
				}

				// attempt to do port forwarding, if successful we'll try getting the external ip address
				UPnPTryAutoConfig(rd)
				.ContinueWith(task => { var t = task.Result;
					var status = (Status) t.Item1;
					// The interface is refreshed only when mapping did not fail and an external
					// address is already known.
					if (status == Status.Success && _routerexternalipaddress != null) {
						Post(iui);
					}
				});

				// also attempt to get ipv6 pinhole access
				string local_ip;
				// A failed or throwing local address lookup skips the pinhole attempt but leaves
				// the IPv4 mapping attempt running.
				try {
					var local_ip_result = await GetLocalAddressForExternalConnection(AddressFamily.InterNetwork);
					if (local_ip_result.Item1 != Status.Success) {
						ConnectivityLog.WriteWarning("failed to get local ipv4 address for firewall configuration");
						return;
					}
					local_ip = local_ip_result.Item2.ToString();
				} catch (Exception exc) {
					ConnectivityLog.WriteWarning("exception while trying to get local address to configure upnp firewall device, Message: " + exc.Message);
					return;
				}
				UPnPTryAutoConfigIPv6(rd, local_ip);
			});
		}

		// fired instead of 'lost' during discovery (UDP broadcasts, processing responses)
		void ev_upnp_devicelost(RootDevice rd) {
			Post(() => {
				// The subscription is cleaned up only when the device was actually in the cache,
				// so a repeated lost event does nothing.
				if(_upnp_rootdevice_by_ip.Remove(rd.RemoteIP)) {
					ConnectivityLog.WriteTrace("lost upnp device: {0}", rd);

					ValueTuple<EventSubscription, EventPropertyValueDelegate> sub_key_val;
					if(_upnp_eventsubscription_by_ip.TryGetValue(rd.RemoteIP, out sub_key_val)) {
						// The subscription may already have been disposed elsewhere, so detaching
						// the handler and disposing it is guarded.
						try {
							sub_key_val.Item1.PropertyValuesUpdated -= sub_key_val.Item2;
							sub_key_val.Item1.Dispose();
						} catch {
							// if it gets disposed before we ever called Dispose
						}
						// The subscription entry is removed even if disposal threw, so a stale
						// subscription is never reused.
						_upnp_eventsubscription_by_ip.Remove(rd.RemoteIP);
					}
				}
			});
		}

        // this will can be fired for legit devices if they conform to standard and bootid/configid/nextbootid aren't set
        void ev_upnp_invaliddevice(Zalsabex.Audio.UPnP.InvalidDeviceInfoException e) {
            DateTime succ_time;
            // A message seen for the first time gets a time 24 hours ahead. It is logged only once
            // the current time reaches its stored time.
            if (!_deduped_upnp_messages.TryGetValue(e.Message, out succ_time))
                succ_time = DateTime.UtcNow + TimeSpan.FromHours(24);

            // only log each exc message once per day
            if(DateTime.UtcNow >= succ_time) {
                ConnectivityLog.WriteDebug("blocked upnp device: {0}", e.ToString());
            }

            _deduped_upnp_messages[e.Message] = succ_time;
        }
	}
}
