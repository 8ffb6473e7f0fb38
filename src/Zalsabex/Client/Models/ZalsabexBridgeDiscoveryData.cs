/*
 * Carries what one discovery reply says about a bridge: where to connect, which machine and bridge
 * it is, and how it was found. Summary formats these for log lines.
 */
using System;
using System.Net;
using Base;

namespace Zalsabex.Client.Models
{
    public sealed class ZalsabexBridgeDiscoveryData
    {
        public IPAddress Address { get; set; }
        public int Port { get; set; }
        public string MachineName { get; set; }
        public Guid MachineId { get; set; }
        public bool IsDev { get; set; }
        public string UniqueId { get; set; }
        public int ProtocolVersion { get; set; }
        public string OSVersion { get; set; }
        public bool IsInternetDiscovery { get; set; }
        public string Summary { get { return string.Format("ZalsabexBridge {0} @ {1}:{2}{3}", MachineName, Address, Port, IsDev ? " (dev)" : ""); } }
        public override string ToString()
        {
            return Summary;
        }
    }
}
