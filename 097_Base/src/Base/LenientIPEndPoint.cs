using System.Net;
using System.Net.Sockets;

namespace Base;

/// <summary>
/// An IPEndPoint that a socket of either address family may hand back: a dual-mode socket bound
/// with an IPv4 end point reports its addresses in IPv6 form, which IPEndPoint.Create refuses.
/// </summary>
public class LenientIPEndPoint : IPEndPoint
{
    public LenientIPEndPoint(IPAddress address, int port) : base(address, port) { }

    public override EndPoint Create(SocketAddress socketAddress)
    {
        if (socketAddress.Family == AddressFamily)
            return base.Create(socketAddress);
        var other = new IPEndPoint(socketAddress.Family == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any, 0);
        var ep = (IPEndPoint)other.Create(socketAddress);
        if (ep.Address.IsIPv4MappedToIPv6)
            ep.Address = ep.Address.MapToIPv4();
        return new LenientIPEndPoint(ep.Address, ep.Port);
    }
}
