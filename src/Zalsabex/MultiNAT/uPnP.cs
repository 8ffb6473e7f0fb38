/*
 * Discovers a UPnP internet gateway and then uses it to map ports and read the external IP
 * address. SendMSearchAsync sends SSDP M-SEARCH messages over UDP and returns the LOCATION URL
 * from a reply. GetPortMappingControlUrlAsync downloads that device description and resolves a
 * control URL and service type through FindServiceControlUrl. CreatePortMappingAsync,
 * CheckPortMappingExists and GetExternalIPAsync then post SOAP actions to that pair.
 * CheckPortsForUPnP is a second route that guesses ports and control paths instead. All members
 * are static and share one HttpClient and an optional logger.
 */
using System;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

using System.Threading.Tasks;
using System.Net;
using System.Linq;
using System.Collections.Generic;

using System.Diagnostics;

using Zalsabex.MultiNAT;


namespace Zalsabex.MultiNAT
{
    /// <summary>
    /// Holds no instance state, so the logger and the HTTP client below are shared by every caller
    /// in the process.
    /// </summary>
    internal class uPnP
    {
        /// <summary>
        /// Public list of device description file names; nothing in this class substitutes the
        /// "&lt;PORT&gt;" token, so a caller using this list has to handle it.
        /// </summary>
        public static readonly string[] DeviceDescriptionUrls = new string[]
        {
            "Public_UPNP_gatedesc.xml",
            "rootdesc.xml",
            "gatedesc.xml",
            "<PORT>gatedesc.xml"
        };

        /// <summary>
        /// Public list of ports to probe; CheckPortsForUPnP takes its own port list as a parameter
        /// and sorts it, so callers may pass this list or another.
        /// </summary>
        public static readonly int[] CommonPorts = new int[] {
            1900,
            1931,
            5000,
            5431,
            5555,
            37215,
            49000,
            49152,
            49153,
            49154
        };

        /// <summary>
        /// Control paths guessed for WANIPConnection services when no device description is used;
        /// GetExternalIPAsyncSearchControlUrls appends each one to the base URL in this order and
        /// stops at the first that returns an external address.
        /// </summary>
        private static readonly string[] IP_ControlUrls = new string[] {
            "/upnp/control/WANIPConn1",
            "/upnp/control/WANIPConn2",
            "/upnp/control/WANIPConnection",
            "/upnp/control/WANIPConnection1",
            "/upnp/control/WANIPConnection2",
            "/igdupnp/control/WANIPConn1",
            "/igdupnp/control/WANIPConn2",
            "/ctl/IPConn",
            "/ctl/WANIPConn",
            "/control/WANIPConnection",
            "/control?WANIPConnection",
            "/WANIPConnection",
            "/WANIPConnection:1/control",
            "/WANIPConnection:2/control",
            "/Public_UPNP_C3",
            "/wanIpConn"
        };

        /// <summary>
        /// Paths used the same way for WANPPPConnection services; CheckPortsForUPnP picks this list
        /// when the service type starts with "WANPPP".
        /// </summary>
        private static readonly string[] PPP_ControlUrls = new string[] {
            "/upnp/control/WANPPPConn1",
            "/upnp/control/WANPPPConn2",
            "/upnp/control/WANPPPConnection1",
            "/upnp/control/WANPPPConnection2",
            "/igdupnp/control/WANPPPConn1",
            "/igdupnp/control/WANPPPConn2",
            "/ctl/PPPConn",
            "/WANPPPConnection",
            "/WANPPPConnection:1/control",
            "/WANPPPConnection:2/control"
        };

        /// <summary>
        /// Suffixes tried in this order, so IP version 1 wins over version 2 and IP wins over PPP;
        /// both GetPortMappingControlUrlAsync and CheckPortsForUPnP prefix them with
        /// "urn:schemas-upnp-org:service:" and return on the first match.
        /// </summary>
        private static readonly string[] UPnP_ServiceTypes = new string[] { "WANIPConnection:1", "WANIPConnection:2", "WANPPPConnection:1", "WANPPPConnection:2" };

        /// <summary>
        /// Used by every HTTP and SOAP call here; with the 7 second timeout, an unresponsive
        /// gateway makes each request fail with an exception, which some callers catch and others
        /// pass on.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient()
        {
            Timeout = TimeSpan.FromSeconds(7),
        };

        /// <summary>
        /// Each entry goes into its own M-SEARCH, covering gateway devices and WAN connection
        /// services in both versions, so a device that answers for only one of them still replies.
        /// </summary>
        private static readonly string[] SSDP_Targets = new string[] { "device:InternetGatewayDevice:1", "device:InternetGatewayDevice:2", "service:WANIPConnection:1", "service:WANPPPConnection:1", "service:WANIPConnection:2", "service:WANPPPConnection:2"};

        /// <summary>
        /// SendMSearchAsync treats any target starting with "239" as multicast, which includes this
        /// group address.
        /// </summary>
        public const string UPNP_MULTICAST_ADDRESS = "239.255.255.250";
        /// <summary>
        /// Every M-SEARCH goes to this port on the target, whether the target is multicast or
        /// unicast.
        /// </summary>
        public const int UPNP_PORT = 1900;

        /// <summary>
        /// Null until SetLogger is called; every log call uses ?. so logging is skipped before
        /// then.
        /// </summary>
        private static MultiNatLogger _logger = null;

        public static void SetLogger(MultiNatLogger logger)
        {
            // Rejecting null means a logger, once set, cannot be reset to null through this
            // method.
            ArgumentNullException.ThrowIfNull(logger);
            _logger = logger;
        }

        /// <summary>
        /// Returns the trimmed LOCATION URL from the first accepted reply, or null on timeout, on
        /// an accepted reply with no LOCATION header, or on any exception. When filterIP is given,
        /// replies from other addresses are skipped and the wait goes on with the time that is
        /// left.
        /// </summary>
        public static async Task<string> SendMSearchAsync(string localIpAddress, string targetIp, IPAddress filterIP = null)
        {
            _logger?.WriteInfo("Sending M-SEARCH to " + targetIp + "...");
            // Only the prefix is checked, so a unicast router address counts as not multicast;
            // this flag controls both the MX header and the longer timeout.
            bool bIsMulticast = targetIp.StartsWith("239", StringComparison.Ordinal);
            try
            {
                // Configure the UDP client to send messages on the any available port and listen
                // for messages on that same port.
                var localEndPoint = new IPEndPoint(IPAddress.Parse(localIpAddress), 0);  // Port 0 = ephemeral port chosen by OS

                // Replies come back to the same ephemeral port, so sending and receiving must
                // share this one client; binding to localIpAddress picks the interface the
                // messages leave from.
                using (UdpClient udpClient = new UdpClient(localEndPoint))
                {
                    // To always get the response we need to send multiple M-SEARCH messages
                    foreach(var ssdp_target in SSDP_Targets)
                    {
                        // MX lets multicast responders spread their replies over up to 2 seconds,
                        // and unicast requests leave it out; the message ends with an empty line
                        // to close the header block.
                        var message =
                            $"M-SEARCH * HTTP/1.1\r\n" +
                            $"HOST: {targetIp}:{UPNP_PORT}\r\n" +
                            $"MAN: \"ssdp:discover\"\r\n" +
                            $"{ (bIsMulticast ? "MX: 2\r\n" : "") }" +
                            $"ST: urn:schemas-upnp-org:{ssdp_target}\r\n" +
                            "\r\n";

                        var messageBytes = Encoding.ASCII.GetBytes(message);
                        await udpClient.SendAsync(messageBytes, messageBytes.Length, new IPEndPoint(IPAddress.Parse(targetIp), UPNP_PORT));
                        // With six targets and a 200 ms pause after each, sending takes about 1.2
                        // seconds before listening starts; replies that arrive in the meantime
                        // wait in the socket.
                        await Task.Delay(200);
                    }

                    _logger?.WriteInfo("M-SEARCH sent. Waiting for response...");

                    try
                    {
                        // Check very qyuick fro Unicast Router replys..
                        // !! if Client is in same LAN segment and target ist direct via IP its a direct Route !!
                        // - check quick for Multicast a little bit longer dues it could be delayed by ARP als at lot more nodes in the network..
                        int msTimeout = (bIsMulticast || filterIP != null ? 5000 : 1500);
                        // The budget is 5000 ms for multicast or filtered searches and 1500 ms
                        // otherwise; the stopwatch is restarted on each pass so it times a single
                        // wait.
                        var sw = Stopwatch.StartNew();
                        do
                        {
                            sw.Restart();
                            var receiveTask = udpClient.ReceiveAsync();
                            var timeoutTask = Task.Delay(msTimeout);
                            // ReceiveAsync has no timeout of its own, so it races a delay; if the
                            // delay finishes first, TimeoutException is thrown and caught below,
                            // and the receive is left pending when the client is disposed.
                            var firstTask = await Task.WhenAny(receiveTask, timeoutTask);
                            if (firstTask != receiveTask)
                            {
                                throw new TimeoutException();
                            }

                            UdpReceiveResult result = await receiveTask;
                            string rawResponse = Encoding.ASCII.GetString(result.Buffer);
                            _logger?.WriteInfo("Response received! IP: " + result.RemoteEndPoint.Address.ToString());

                            // With no filter the first reply is always taken, even one without
                            // LOCATION, and the search then ends with null.
                            if (filterIP == null || (filterIP != null && filterIP.ToString() == result.RemoteEndPoint.Address.ToString()))
                            {
                                Match match = Regex.Match(rawResponse, @"LOCATION:\s*(.*?)(\r\n|\r|\n)", RegexOptions.IgnoreCase);
                                if (match.Success)
                                {
                                    return match.Groups[1].Value.Trim();
                                }

                                _logger?.WriteWarning("Could not find Device Description URL in response: \r\n" + rawResponse);
                                return null;
                            } else
                            {
                                // Example: with a 5000 ms budget, a skipped reply after 1200 ms
                                // leaves 3800 ms for the next wait. The clamp keeps the value at
                                // 0, so the next wait times out at once instead of passing a
                                // negative delay to Task.Delay.
                                msTimeout -= (int)sw.ElapsedMilliseconds;
                                if(msTimeout < 0) msTimeout = 0;
                            }
                        } while(true);
                    }
                    catch (TimeoutException)
                    {
                        _logger?.WriteError("Timeout waiting for UPnP response.");
                    }
                    catch (Exception ex)
                    {
                        _logger?.WriteError("Unexpected Exception waiting for UPnP response: " + ex.Message);
                    }
                    // Reached after a timeout or any other receive error; both are logged and
                    // returned as null rather than rethrown.
                    return null;
                }
            }
            catch (Exception ex)
            {
                // This outer catch covers setup failures such as an IP string that cannot be
                // parsed or a failure to bind the local address.
                _logger?.WriteFailure("Error during SSDP Search: ", ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the first service type found in the description with its absolute control URL,
        /// or (null, null) if none is found. Network errors and XML parse errors are not caught
        /// here, so they reach the caller.
        /// </summary>
        public static async Task<(string controlUrl, string serviceType)> GetPortMappingControlUrlAsync(string locationUrl)
        {
            _logger?.WriteInfo("Retrieving device description...");
            // GetStringAsync throws on a non-success status, so an error page is never parsed as a
            // description.
            var deviceDescResponse = await _httpClient.GetStringAsync(locationUrl);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(deviceDescResponse);

            XmlNamespaceManager nsManager = new XmlNamespaceManager(doc.NameTable);
            // Description elements are in the UPnP device namespace, so the XPath queries need
            // this prefix to match anything.
            nsManager.AddNamespace("upnp", "urn:schemas-upnp-org:device-1-0");

            string serviceType = null;
            string controlUrl = null;

            foreach (var upnpServiceType in UPnP_ServiceTypes)
            {
                serviceType = "urn:schemas-upnp-org:service:" + upnpServiceType;
                // The LOCATION URL also serves as the base for resolving a relative control URL.
                controlUrl = FindServiceControlUrl(doc, nsManager, serviceType, locationUrl);
                if (!string.IsNullOrWhiteSpace(controlUrl))
                    return (controlUrl, serviceType);
            }


            return (null, null);
        }

        public static string FindServiceControlUrl(XmlDocument doc, XmlNamespaceManager nsManager, string serviceType, string baseUrl)
        {
            // The // axis finds the service at any depth, including services of nested embedded
            // devices, and returns the first match in document order.
            var serviceNode = doc.SelectSingleNode($"//upnp:service[upnp:serviceType='{serviceType}']", nsManager);

            if (serviceNode != null)
            {
                var controlUrlNode = serviceNode.SelectSingleNode("upnp:controlURL", nsManager);
                if (controlUrlNode != null)
                {
                    string controlUrl = controlUrlNode.InnerText;

                    if (string.IsNullOrEmpty(controlUrl))
                        return null;
                    else if (controlUrl.StartsWith('/'))
                    {
                        var uri = new Uri(baseUrl);
                        controlUrl = uri.Scheme + "://" + uri.Authority + controlUrl;
                    }
                    else if (!controlUrl.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                    {
                        var uri = new Uri(baseUrl);
                        controlUrl = baseUrl.Substring(0, baseUrl.LastIndexOf('/') + 1) + controlUrl;
                    }

                    return controlUrl;
                }
            }

            return null;
        }

        /// <summary>
        /// Sends AddPortMapping with an empty NewRemoteHost and returns a MapError code: None on
        /// success or when an identical mapping already exists, ConflictInMappingEntry or
        /// UnexpectedUPnPControlResponse on a refusal, and UnexpectedError on an exception.
        /// NewLeaseDuration is 0 for service types ending in ":1" and 604800 seconds, seven days,
        /// otherwise. Only the protocol check can throw.
        /// </summary>
        public static async Task<MapError> CreatePortMappingAsync(string controlUrl, string serviceType, int externalPort, int internalPort, string protocol, string description, bool bEnabled, string localIp)
        {
            _logger?.WriteInfo("Creating port mapping on service: " + serviceType + "...");

            // Validate the input
            protocol = protocol.ToUpper();
            // Because the value is upper-cased first, "udp" passes; any other protocol throws
            // before any network traffic.
            if (protocol != "TCP" && protocol != "UDP")
            {
                throw new ArgumentException("Protocol must be either TCP or UDP");
            }

            // Prepare the SOAP request
            string soapRequest = "<?xml version=\"1.0\"?>\r\n" +
                "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"\r\n" +
                "    s:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">\r\n" +
                "    <s:Body>\r\n" +
                "        <u:AddPortMapping xmlns:u=\"" + serviceType + "\">\r\n" +
                "            <NewRemoteHost></NewRemoteHost>\r\n" +
                $"            <NewExternalPort>{externalPort}</NewExternalPort>\r\n" +
                "            <NewProtocol>" + protocol + "</NewProtocol>\r\n" +
                $"            <NewInternalPort>{internalPort}</NewInternalPort>\r\n" +
                "            <NewInternalClient>" + localIp + "</NewInternalClient>\r\n" +
                $"            <NewEnabled>{(bEnabled ? 1 : 0)}</NewEnabled>\r\n" +
                "            <NewPortMappingDescription>" + description + "</NewPortMappingDescription>\r\n" +
                $"            <NewLeaseDuration>{(serviceType.EndsWith(":1", StringComparison.Ordinal) ? 0 : 604800)}</NewLeaseDuration>\r\n" +
                "        </u:AddPortMapping>\r\n" +
                "    </s:Body>\r\n" +
                "</s:Envelope>\r\n";

            try
            {
                // Create the HTTP client and request
                var content = new StringContent(soapRequest, Encoding.UTF8, "text/xml");
                var request = new HttpRequestMessage(HttpMethod.Post, controlUrl);
                request.Content = content;

                // The header is the quoted service type, "#" and the action name, and it names the
                // same action as the body element.
                var actionHeader = $"\"{serviceType}#AddPortMapping\"";
                request.Headers.Add("SOAPACTION", actionHeader);

                // Send the request
                var response = await _httpClient.SendAsync(request);

                // Check the response
                if (response.IsSuccessStatusCode)
                {
                    var responseContent = await response.Content.ReadAsStringAsync();
                    _logger?.WriteInfo("Port mapped successfully!");
                    return MapError.None;
                }
                else
                {
                    var errorContent = await response.Content.ReadAsStringAsync();
                    // This branch depends on the fault text containing "ConflictInMappingEntry";
                    // any other error body is reported as UnexpectedUPnPControlResponse.
                    if (errorContent.Contains("ConflictInMappingEntry"))
                    {
                        // test if same setting is already set then return success else false..
                        var checkResult = await CheckPortMappingExists(controlUrl, serviceType, externalPort, protocol, localIp);
                        // Only 0 counts as already mapped; 1 (entry for another client) and -1
                        // (query failed) both end as ConflictInMappingEntry.
                        if (checkResult == 0)
                        {
                            _logger?.WriteInfo("Port already mapped!");
                            return MapError.None;
                        }
                        else
                        {
                            _logger?.WriteError($"Port {externalPort} already in use by another device on network!");
                            return MapError.ConflictInMappingEntry;
                        }
                    }
                    else
                    {
                        _logger?.WriteError($"Error mapping port! Status code: {response.StatusCode}");
                        _logger?.WriteError("Error details: " + errorContent);
                        return MapError.UnexpectedUPnPControlResponse;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger?.WriteFailure("Exception mapping port: ", ex);
                return MapError.UnexpectedError;
            }
        }

        /// <summary>
        /// Queries GetSpecificPortMappingEntry for the external port and protocol. Returns 0 when
        /// the entry names localIp as internal client or when the gateway answers 500, 1 when the
        /// entry names another client, and -1 on any other status or on an exception.
        /// </summary>
        public static async Task<int> CheckPortMappingExists(string controlUrl, string serviceType, int externalPort, string protocol, string localIp)
        {
            try
            {
                string soapRequest = "<?xml version=\"1.0\"?>\r\n" +
                    "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"\r\n" +
                    "    s:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">\r\n" +
                    "    <s:Body>\r\n" +
                    "        <u:GetSpecificPortMappingEntry xmlns:u=\"" + serviceType + "\">\r\n" +
                    "            <NewRemoteHost></NewRemoteHost>\r\n" +
                    $"            <NewExternalPort>{externalPort}</NewExternalPort>\r\n" +
                    "            <NewProtocol>" + protocol + "</NewProtocol>\r\n" +
                    "        </u:GetSpecificPortMappingEntry>\r\n" +
                    "    </s:Body>\r\n" +
                    "</s:Envelope>\r\n";

                var content = new StringContent(soapRequest, Encoding.UTF8, "text/xml");
                var request = new HttpRequestMessage(HttpMethod.Post, controlUrl);
                request.Content = content;

                var actionHeader = $"\"{serviceType}#GetSpecificPortMappingEntry\"";
                request.Headers.Add("SOAPACTION", actionHeader);

                var response = await _httpClient.SendAsync(request);

                // The client is compared by plain substring search on the exact element text, so
                // any other formatting of the address in the response yields 1.
                if (response.IsSuccessStatusCode)
                {
                    var responseContent = await response.Content.ReadAsStringAsync();

                    // Check if the PortMapping has same settings (Int-Port and Local-IP) as we try to set..
                    if (responseContent.Contains("<NewInternalClient>" + localIp + "</NewInternalClient>"))
                    {
                        return 0;
                    }
                    else return 1;
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.InternalServerError)
                {
                    return 0; // Error 500 means mapping does not exist!
                }
                else
                {
                    _logger?.WriteError($"Unexpected status code: {response.StatusCode}");
                    return -1;
                }
            }
            catch (Exception ex)
            {
                _logger?.WriteFailure("Error checking port mapping: ", ex);
                return -1;
            }
        }

        /// <summary>
        /// Returns the text of NewExternalIPAddress, or null on a non-success status or when the
        /// element is missing; unlike the port mapping calls, HTTP and XML exceptions are not
        /// caught here.
        /// </summary>
        public static async Task<string> GetExternalIPAsync(string controlUrl, string serviceType)
        {
            // Prepare the SOAP request for GetExternalIPAddress
            string soapRequest = "<?xml version=\"1.0\"?>\r\n" +
                "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\" \r\n" +
                "           s:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">\r\n" +
                "    <s:Body>\r\n" +
                "        <u:GetExternalIPAddress xmlns:u=\"" + serviceType + "\"></u:GetExternalIPAddress>\r\n" +
                "    </s:Body>\r\n" +
                "</s:Envelope>\r\n";

            // Create the HTTP client and request
            var content = new StringContent(soapRequest, Encoding.UTF8, "text/xml");
            var request = new HttpRequestMessage(HttpMethod.Post, controlUrl);
            request.Content = content;

            var actionHeader = $"\"{serviceType}#GetExternalIPAddress\"";
            request.Headers.Add("SOAPACTION", actionHeader);

            // Send the request
            var response = await _httpClient.SendAsync(request);

            if (response.IsSuccessStatusCode)
            {
                var responseContent = await response.Content.ReadAsStringAsync();

                XmlDocument responseDoc = new XmlDocument();
                responseDoc.LoadXml(responseContent);

                XmlNamespaceManager nsManager = new XmlNamespaceManager(responseDoc.NameTable);
                nsManager.AddNamespace("s", "http://schemas.xmlsoap.org/soap/envelope/");
                // The response element uses the service type as its namespace, so registering it
                // as "u" lets the XPath reach it, while the unprefixed child NewExternalIPAddress
                // matches only with no namespace.
                nsManager.AddNamespace("u", serviceType);  // Add namespace for the service type

                var externalIpNode = responseDoc.SelectSingleNode("//u:GetExternalIPAddressResponse/NewExternalIPAddress", nsManager);
                return externalIpNode?.InnerText;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Tries each guessed path under baseUrl with the same body and returns the first full URL
        /// that yields an address, together with the service type and that address; the item named
        /// baseUrl holds the full control URL. Returns three nulls if no path answers.
        /// </summary>
        public static async Task<(string baseUrl, string serviceType, string ipAddress)> GetExternalIPAsyncSearchControlUrls(
            string baseUrl,
            string[] controlUrls,
            string serviceType)
        {
            // Prepare the SOAP request for GetExternalIPAddress
            string soapRequest = "<?xml version=\"1.0\"?>\r\n" +
                "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\" \r\n" +
                "           s:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">\r\n" +
                "    <s:Body>\r\n" +
                "        <u:GetExternalIPAddress xmlns:u=\"" + serviceType + "\"></u:GetExternalIPAddress>\r\n" +
                "    </s:Body>\r\n" +
                "</s:Envelope>\r\n";

            foreach (var controlUrl in controlUrls)
            {
                // Any failure on one path, such as a timeout, a refused connection or XML that
                // cannot be parsed, is swallowed so the loop goes on; at 7 seconds per timeout, 16
                // silent IP paths can cost up to 112 seconds.
                try
                {
                    string url = baseUrl + controlUrl;

                    // Create the HTTP client and request
                    var content = new StringContent(soapRequest, Encoding.UTF8, "text/xml");
                    var request = new HttpRequestMessage(HttpMethod.Post, url);
                    request.Content = content;

                    var actionHeader = $"\"{serviceType}#GetExternalIPAddress\"";
                    request.Headers.Add("SOAPACTION", actionHeader);

                    // Send the request
                    var response = await _httpClient.SendAsync(request);
                    // A non-success status skips this path without reading the body.
                    if (!response.IsSuccessStatusCode)
                        continue;

                    var responseContent = await response.Content.ReadAsStringAsync();

                    XmlDocument responseDoc = new XmlDocument();
                    responseDoc.LoadXml(responseContent);

                    XmlNamespaceManager nsManager = new XmlNamespaceManager(responseDoc.NameTable);
                    nsManager.AddNamespace("s", "http://schemas.xmlsoap.org/soap/envelope/");
                    nsManager.AddNamespace("u", serviceType);  // Add namespace for the service type

                    var externalIpNode = responseDoc.SelectSingleNode("//u:GetExternalIPAddressResponse/NewExternalIPAddress", nsManager);
                    if (externalIpNode != null)
                    {
                        return (url, serviceType, externalIpNode.InnerText);
                    }
                } catch
                {
                }
            }

            return (null, null, null);
        }

        /// <summary>
        /// Discovery without SSDP: each port is tried in ascending order, and for each port every
        /// service type with its path list, returning the first hit. Ports [5000, 1900] are probed
        /// as 1900 and then 5000, and each port can take 16 + 16 + 10 + 10 = 52 requests before the
        /// next one.
        /// </summary>
        public static async Task<(string baseUrl, string serviceType, string ipAddress)> CheckPortsForUPnP(string routerIP, List<int> ports)
        {
            foreach (int port in ports.OrderBy(p => p))
            {
                _logger?.WriteInfo($"Checking Port: {port}");

                string baseUrl = $"http://{routerIP}:{port}";

                foreach(var u in UPnP_ServiceTypes)
                {
                    var controlUrls = u.StartsWith("WANPPP", StringComparison.Ordinal) ? PPP_ControlUrls : IP_ControlUrls;
                    var result = await GetExternalIPAsyncSearchControlUrls(baseUrl, controlUrls, "urn:schemas-upnp-org:service:" + u);
                    // A null first item means no path answered for this service type, so the next
                    // type is tried.
                    if (result.baseUrl != null)
                    {
                        return result;
                    }
                }
            } // End of port loop..

            return (null, null, null);
        }
    }
}
