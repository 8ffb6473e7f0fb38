using System.Net;
using System.Net.Sockets;
using Zalsabex.Logging;

namespace Zalsabex.Audio.AirPlay;

/// <summary>
/// One shared control and timing port pair for every AirPlay session, open as long as any
/// session holds a lease on it. When a preferred port is busy, any free port is bound instead.
/// Timing requests are answered with the time the request arrived and the time of the answer.
/// </summary>
internal sealed class AirPlayUdpPorts
{
    private readonly int _controlPort;
    private readonly int _timingPort;
    private readonly Logger _log = new("airplay/udp", "airplaydebug", AirPlayDebug.Gate);
    private readonly System.Threading.Lock _lock = new();
    /// <summary>
    /// Replaced as a whole array under the lock, never changed in place. The receive loop can
    /// therefore read it lock-free with Volatile.Read.
    /// </summary>
    private Lease[] _leases = [];
    private Socket? _control;
    private Socket? _timing;

    /// <summary>
    /// One retainer of the shared ports. Disposing it releases its claim, and closes the
    /// sockets once the last claim goes; a disposed lease answers no packet and reports no
    /// socket, so a late packet from a previous session cannot reach a later one.
    /// </summary>
    public sealed class Lease : IDisposable
    {
        private readonly AirPlayUdpPorts _owner;
        private readonly Socket _control;
        private readonly Socket _timing;
        private readonly Action<byte[], int> _onControlPacket;
        /// <summary>
        /// Volatile, because the receive loop reads it on another thread without taking the lock.
        /// </summary>
        private volatile bool _released;

        internal Lease(AirPlayUdpPorts owner, Socket control, Socket timing, Func<IPAddress, bool> isReceiver, Action<byte[], int> onControlPacket)
        {
            _owner = owner;
            _control = control;
            _timing = timing;
            IsReceiver = isReceiver;
            _onControlPacket = onControlPacket;
        }

        public Socket? Control => _released ? null : _control;
        public Socket? Timing => _released ? null : _timing;

        internal Func<IPAddress, bool> IsReceiver { get; }

        internal void OnControlPacket(byte[] buffer, int length)
        {
            if (!_released) _onControlPacket(buffer, length);
        }

        public void Dispose()
        {
            // Set before Release, so no packet reaches this lease's callback once disposal has
            // begun.
            _released = true;
            _owner.Release(this);
        }
    }
    public static AirPlayUdpPorts Shared { get; } = new(6001, 6002);

    internal AirPlayUdpPorts(int controlPort, int timingPort)
    {
        _controlPort = controlPort;
        _timingPort = timingPort;
    }

    /// <summary>
    /// Claims the shared ports, opening them when this is the first claim. A control packet
    /// reaches every lease whose receiver its remote address belongs to; a control packet
    /// nobody claims is dropped, while timing packets are answered straight off the socket.
    /// </summary>
    public Lease Retain(Func<IPAddress, bool> isReceiver, Action<byte[], int> onControlPacket)
    {
        // The first lease opens both sockets and starts their receive loops. Later leases share
        // those same sockets.
        using var guard = _lock.EnterScope();
        if (_leases.Length == 0)
        {
            _control = Bind(_controlPort);
            _timing = Bind(_timingPort);
            _log.WriteDebug("opened control port {0} and timing port {1}", _control.LocalEndPoint!, _timing.LocalEndPoint!);
            Receive(_control, OnControlPacket);
            Receive(_timing, OnTimingPacket);
        }
        var lease = new Lease(this, _control!, _timing!, isReceiver, onControlPacket);
        _leases = [.. _leases, lease];
        return lease;
    }

    /// <summary>
    /// Drops an abandoned lease and claims a replacement, so a retry keeps the control port
    /// an earlier attempt already reported to the receiver.
    /// </summary>
    public Lease Renew(Lease? old, Func<IPAddress, bool> isReceiver, Action<byte[], int> onControlPacket)
    {
        // Retain comes before disposing the old lease. The lease count therefore never drops to
        // zero, and the sockets and ports survive the swap.
        var fresh = Retain(isReceiver, onControlPacket);
        old?.Dispose();
        return fresh;
    }

    private void Release(Lease lease)
    {
        using var guard = _lock.EnterScope();
        // A second Dispose of the same lease is a no-op.
        if (!_leases.Contains(lease)) return;
        _leases = [.. _leases.Where(l => l != lease)];
        if (_leases.Length != 0) return;
        // Closing the sockets ends both receive loops through ObjectDisposedException or an
        // aborted receive.
        _control!.Close();
        _timing!.Close();
        _control = _timing = null;
        _log.WriteDebug("closed the control and timing ports");
    }

    /// <summary>
    /// The bound port of a socket. A closed socket has no port to report.
    /// </summary>
    internal static bool TryGetLocalPort(Socket? socket, out int port)
    {
        port = 0;
        try
        {
            // LocalEndPoint can throw on a disposed socket, so that exception counts as no port.
            if (socket?.LocalEndPoint is not IPEndPoint endPoint) return false;
            port = endPoint.Port;
            return true;
        }
        catch (Exception e) when (e is ObjectDisposedException or SocketException) { return false; }
    }

    private Socket Bind(int preferredPort)
    {
        var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        try
        {
            socket.Bind(new IPEndPoint(IPAddress.Any, preferredPort));
        }
        catch (SocketException e)
        {
            // Falls back to an OS-chosen port (0), so a session still opens when 6001 or 6002 is
            // busy.
            socket.Bind(new IPEndPoint(IPAddress.Any, 0));
            _log.WriteWarning("port {0} is in use ({1}), so receivers that ignore the port SETUP names get no answer", preferredPort, e.SocketErrorCode);
        }
        return socket;
    }

    // Fire and forget: the loop ends once the socket is closed.
    private async void Receive(Socket socket, Action<Socket, IPEndPoint, byte[], int, DateTime> onPacket)
    {
        // A single buffer is reused for every packet. Handlers must copy any data they keep,
        // because the next receive overwrites it.
        var buffer = new byte[4096];
        while (true)
        {
            SocketReceiveFromResult result;
            try
            {
                result = await socket.ReceiveFromAsync(buffer, SocketFlags.None, new IPEndPoint(IPAddress.Any, 0));
            }
            catch (ObjectDisposedException)
            {
                return;
            }
            catch (SocketException e) when (e.SocketErrorCode is SocketError.OperationAborted or SocketError.Interrupted)
            {
                return;
            }
            catch (SocketException e)
            {
                _log.WriteDebug("receive on {0} failed: {1}", socket.LocalEndPoint!, e.SocketErrorCode);
                // Other socket errors end only this receive, not the loop.
                continue;
            }
            // Taken before dispatch, so the timing reply's receive stamp leaves out handling time.
            var received = DateTime.UtcNow;
            try { onPacket(socket, (IPEndPoint)result.RemoteEndPoint, buffer, result.ReceivedBytes, received); }
            catch (Exception e) { _log.WriteWarning("handling a packet from {0} failed: {1}", result.RemoteEndPoint, e.Message); }
        }
    }

    private void OnControlPacket(Socket socket, IPEndPoint from, byte[] buffer, int length, DateTime _)
    {
        bool any = false;
        foreach (var lease in System.Threading.Volatile.Read(ref _leases))
        {
            // A packet goes to every matching lease, not just the first one.
            if (!lease.IsReceiver(from.Address)) continue;
            lease.OnControlPacket(buffer, length);
            any = true;
        }
        if (!any) _log.WriteDebug("no session for a control packet from {0}", from);
    }

    /// <summary>
    /// Answers a timing request: the header returns with type 0xd3, the request's bytes 24-31
    /// move to bytes 8-15, bytes 16-23 carry when the request arrived and bytes 24-31 the
    /// clock as we send this answer.
    /// </summary>
    private void OnTimingPacket(Socket socket, IPEndPoint from, byte[] buffer, int length, DateTime received)
    {
        // Only a 32-byte packet whose byte 0 is 0x80 and type is 0xd2 counts as a timing request.
        if (length != 32 || buffer[0] != 0x80 || buffer[1] != 0xd2)
        {
            _log.WriteDebug("ignoring a timing packet of {0} bytes from {1}", length, from);
            return;
        }
        var reply = new byte[32];
        Buffer.BlockCopy(buffer, 0, reply, 0, 8);
        reply[1] = 0xd3;
        // Echoes the sender's transmit time, so the sender can pair this answer with its request.
        Buffer.BlockCopy(buffer, 24, reply, 8, 8);
        AirPlayCrypto.WriteNTPTime(reply, 16, received);
        // Stamped last so the send time is as close as possible to the actual send.
        AirPlayCrypto.WriteNTPTime(reply, 24, DateTime.UtcNow);
        try
        {
            socket.SendTo(reply, from);
            _log.WriteDebug("answered a timing request from {0}", from);
        }
        catch (Exception e) when (e is SocketException or ObjectDisposedException)
        {
            _log.WriteWarning("failed to answer a timing request from {0}: {1}", from, e.Message);
        }
    }
}
