/*
 * A read-only description of a broker peer: identity, address, protocol version and hash, TCP and
 * HTTP ports with an optional second TCP port, device type and class, dev flag, user, and whether
 * it came from internet discovery.
 */
using System;
using System.Net;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Distributed {
    internal interface IBrokerConnectionData {
        string Name { get; }
        IPAddress Address { get; }
        Guid UniqueId { get; }
        string ProtocolVersion { get; }
        string ProtocolHash { get; }
        int TcpPort { get; }
        int? TcpPortV2 { get; }
        int HttpPort { get; }
        DeviceType DeviceType { get; }
        DeviceClass DeviceClass { get; }
        bool IsDev { get; }
        string UserId { get; }
        bool IsInternetDiscovery { get; }
    }
}
