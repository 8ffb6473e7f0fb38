using System.Net;
using System.Net.Sockets;

namespace Base;

/// <summary>
/// The endpoint the program's listening sockets bind to. A socket makes its LocalEndPoint and
/// the endpoints of the peers it accepts through the endpoint it was bound with; a plain IPv6
/// IPEndPoint refuses an IPv4 socket address there and throws. This one reads an address of
/// either family.
/// </summary>
public class LenientIPEndPoint : IPEndPoint
{
    public LenientIPEndPoint(IPAddress address, int port) : base(address, port)
    {
    }

    public override EndPoint Create(SocketAddress socketAddress)
    {
        IPEndPoint family = socketAddress.Family == AddressFamily.InterNetwork ? new IPEndPoint(IPAddress.Any, 0) : new IPEndPoint(IPAddress.IPv6Any, 0);
        IPEndPoint ep = (IPEndPoint)family.Create(socketAddress);
        return new LenientIPEndPoint(ep.Address, ep.Port);
    }
}
