using System.Net;

namespace Base;

/// <summary>
/// The endpoint the program's listening sockets bind to.
/// </summary>
public class LenientIPEndPoint : IPEndPoint
{
    public LenientIPEndPoint(IPAddress address, int port) : base(address, port)
    {
    }
}
