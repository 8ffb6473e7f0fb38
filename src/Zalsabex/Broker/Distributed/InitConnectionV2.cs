/*
 * Runs the accepting side of a two-step connection handshake on an accepted socket and then hands
 * the connection to the server as a new or a resumed session. The constructor starts Go without
 * waiting for it. Go reads a first request (1 or 4) that must carry this broker's UniqueId, then a
 * second request that either starts a fresh session (2) or asks to resume one (3). All receives
 * and sends share one token that is cancelled five seconds after Go starts. The outcome reaches
 * the server only through its InitConnectionV2_* callbacks, and the server later takes the socket
 * through ConsumeSocket.
 */
using Zalsabex.Broker.Remoting;
using Zalsabex.Logging;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;


namespace Zalsabex.Broker.Distributed;


public class InitConnectionV2 : IDisposable
{
    private readonly Logger Log;
    private readonly State _state;
    private readonly Server _server;

    /// <summary>
    /// Held from construction until handed off. It is set to null by ConsumeSocket or after a
    /// successful resume, so Dispose then leaves that socket open.
    /// </summary>
    private Socket? _socket;
    /// <summary>
    /// Assigned only on the fresh-session paths, where it is sent to the peer and later returned by
    /// ConsumeSocket; the resume path never sets it.
    /// </summary>
    private Guid _sessionid;

    /// <summary>
    /// Captured once at construction so it stays readable after the socket has been handed off.
    /// </summary>
    public IPEndPoint RemoteEndPoint { get; private set; }


    public InitConnectionV2(State state, Socket socket, Server server)
    {
        // Construction must happen on the misc thread; Dispose checks the same thread.
        state.MiscThread.Check();
        Log = server.Log.WithPrefix($"initconn {socket.RemoteEndPoint}=>{socket.LocalEndPoint}");
        RemoteEndPoint = (IPEndPoint)socket.RemoteEndPoint!;
        _state = state;
        _socket = socket;
        _server = server;

        Log.WriteTrace("Connected");
        // Go is async void, so the constructor returns at Go's first await; callers learn the
        // result only through the server callbacks, never through an exception here.
        Go();
    }

    async void Go()
    {
        try
        {
            var header = new byte[6];
            byte[] buffer;
            // One deadline covers the whole handshake rather than each step: if the first receive
            // takes 3 s, every later step shares the remaining 2 s.
            var cts = new CancellationTokenSource();
            cts.CancelAfter(TimeSpan.FromSeconds(5));
            var cancellationToken = cts.Token;
            // Request 4 overwrites this with the id the peer sends; with request 1 the server
            // receives a freshly generated id each time.
            Guid brokerid = Guid.NewGuid();

            Log.WriteDebug("waiting for REQ_HANDSHAKE");
            // A single receive may return fewer bytes than asked for; any short read aborts the
            // handshake instead of being retried.
            if (await _socket!.ReceiveAsync(header, 0, header.Length, SocketFlags.None).Cancelify(cancellationToken) != header.Length)
            {
                throw new Exception("incomplete receive");
            }

            // ValidateHeader turns the 6 header bytes into the request code.
            int req = InitProtocolV2.ValidateHeader(header);
            if (req == 1)
            {
                buffer = new byte[16]; // 16 for broker id
                var c = _socket!.ReceiveAsync(buffer, 0, buffer.Length, SocketFlags.None).Cancelify(cancellationToken);
                if (await c != buffer.Length)
                {
                    throw new Exception("incomplete receive");
                }

                var receivedbrokerid = new Guid(buffer);

                // The test hook runs under the same token, so a simulated stall longer than the
                // remaining time fails the handshake.
                await RemotingTestHelper.SimulateUnresponsivenessIfNeededAsync().Cancelify(cancellationToken);

                // The peer must name this broker's configured UniqueId; any other id is refused.
                if (receivedbrokerid == _state.Config!.UniqueId)
                {
                    Log.WriteDebug("got good handshake");

                    buffer = InitProtocolV2.Pack(128);

                    var d = _socket!.SendAsync(buffer, 0, buffer.Length, SocketFlags.None).Cancelify(cancellationToken);
                    if (await d != buffer.Length)
                    {
                        throw new Exception("incomplete send");
                    }

                    buffer = null!;
                }
                else
                {
                    Log.WriteDebug("got bad handshake");
                    // The refusal code 129 is sent before throwing so the peer gets an answer. The
                    // throw then ends in the catch block and NotifyFailed.
                    buffer = InitProtocolV2.Pack(129);

                    var d = _socket!.SendAsync(buffer, 0, buffer.Length, SocketFlags.None).Cancelify(cancellationToken);
                    if (await d != buffer.Length)
                    {
                        throw new Exception("incomplete send");
                    }

                    throw new Exception($"got unexpected broker id in REQ_HANDSHAKE: {receivedbrokerid}");
                }

                buffer = null!;
            }
            else if (req == 4)
            {
                buffer = new byte[32]; // 16 for broker id, 16 for socket id
                var c = _socket!.ReceiveAsync(buffer, 0, buffer.Length, SocketFlags.None).Cancelify(cancellationToken);
                if (await c != buffer.Length)
                {
                    throw new Exception("incomplete receive");
                }


                Guid receivedbrokerid;
                    byte[] temp = new byte[16];
                // The same 16-byte temp array is filled twice: bytes 0–15 give the id checked
                // against UniqueId, and bytes 16–31 become brokerid, which is passed to the server
                // later.
                Buffer.BlockCopy(buffer, 0, temp, 0, 16); receivedbrokerid = new Guid(temp);
                Buffer.BlockCopy(buffer, 16, temp, 0, 16); brokerid = new Guid(temp);

                await RemotingTestHelper.SimulateUnresponsivenessIfNeededAsync().Cancelify(cancellationToken);

                if (receivedbrokerid == _state.Config!.UniqueId)
                {
                    Log.WriteDebug("got good handshake2");

                    buffer = InitProtocolV2.Pack(128);

                    var d = _socket!.SendAsync(buffer, 0, buffer.Length, SocketFlags.None).Cancelify(cancellationToken);
                    if (await d != buffer.Length)
                    {
                        throw new Exception("incomplete send");
                    }

                    buffer = null!;
                }
                else
                {
                    Log.WriteDebug("got bad handshake2");
                    buffer = InitProtocolV2.Pack(129);

                    var d = _socket!.SendAsync(buffer, 0, buffer.Length, SocketFlags.None).Cancelify(cancellationToken);
                    if (await d != buffer.Length)
                    {
                        throw new Exception("incomplete send");
                    }

                    throw new Exception($"got unexpected broker id in REQ_HANDSHAKE: {receivedbrokerid}");
                }

                buffer = null!;
            }
            else
            {
                throw new InvalidOperationException($"got {req}, but expectd REQ_HANDSHAKE");
            }

            Log.WriteDebug("waiting for REQ_INIT / REQ_RESUME");
            if (await _socket!.ReceiveAsync(header, 0, header.Length, SocketFlags.None).Cancelify(cancellationToken) != header.Length)
            {
                throw new Exception("incomplete receive");
            }

            await RemotingTestHelper.SimulateUnresponsivenessIfNeededAsync().Cancelify(cancellationToken);

            // The second header selects the session path: 2 starts a fresh session, 3 asks to
            // resume, and anything else aborts.
            int reqinitorresume = InitProtocolV2.ValidateHeader(header);
            if (reqinitorresume == 2)
            {
                Log.WriteDebug("got REQ_INIT");
                Log.WriteTrace("Initialized Fresh Session");

                int ctl = 130;

                _sessionid = Guid.NewGuid();
                // Reply 130 carries the newly generated session id.
                buffer = InitProtocolV2.Pack(ctl, _sessionid);

                if (await _socket!.SendAsync(buffer, 0, buffer.Length, SocketFlags.None).Cancelify(cancellationToken) != buffer.Length)
                {
                    throw new Exception("incomplete send");
                }

                // The server is told only after the reply is fully sent. The socket stays in this
                // object until the server calls ConsumeSocket.
                _server.InitConnectionV2_NewConnection(this, brokerid);

                buffer = null!;
            }
            else if (reqinitorresume == 3)
            {
                // 4*8 = 32 bytes: the 16-byte session guid followed by two 8-byte positions. Each
                // read below advances bufferOffset past what it consumed.
                buffer = new byte[4*8]; // 16 bytes sessionid (guid), 8 bytes server may resume from, 8 bytes client can resume from
                int bufferOffset = 0;

                if (await _socket!.ReceiveAsync(buffer, 0, buffer.Length, SocketFlags.None).Cancelify(cancellationToken) != buffer.Length)
                {
                    throw new Exception("incomplete receive");
                }


                Guid sessionId = RemotingUtils.ReadGuid(buffer, ref bufferOffset);
                long serverMayResumeFrom = RemotingUtils.ReadFixedLong(buffer, ref bufferOffset);
                long clientCanResumeFrom = RemotingUtils.ReadFixedLong(buffer, ref bufferOffset);

                // The server decides from the session id and both positions whether resuming is
                // possible, and on success returns the existing session's protocol object.
                if (_server.InitConnectionV2_TryResume(sessionId, serverMayResumeFrom, clientCanResumeFrom, out var remotingBaseProtocolV2))
                {
                    Log.WriteDebug($"got REQ_RESUME sessionid={sessionId}, server_to_resume_from={serverMayResumeFrom}, client_can_resume_from={clientCanResumeFrom} => resumed");
                    Log.WriteTrace("Resumed Session");

                    // Reply 132 tells the peer the next sequence number this side expects: if
                    // LastReceivedSeq is 41, it sends 42.
                    buffer = InitProtocolV2.Pack(132, remotingBaseProtocolV2.LastReceivedSeq + 1);

                    if (await _socket!.SendAsync(buffer, 0, buffer.Length, SocketFlags.None).Cancelify(cancellationToken) != buffer.Length)
                    {
                        throw new Exception("incomplete send");
                    }

                    // serverMayResumeFrom is passed along so the resumed session knows where its
                    // own sending may pick up.
                    _server.InitConnectionV2_ResumeConnection(this, remotingBaseProtocolV2, serverMayResumeFrom, brokerid);

                    // After the handoff this object no longer holds the socket, so a later Dispose
                    // does not close it.
                    _socket = null!;
                    buffer = null!;
                }
                else
                {
                    Log.WriteDebug($"got REQ_RESUME sessionid={sessionId}, server_to_resume_from={serverMayResumeFrom}, client_can_resume_from={clientCanResumeFrom} => inited");
                    Log.WriteTrace("Initialized Session because we couldn't resume");

                    // A refused resume is answered like a fresh session, with a new session id,
                    // but with code 133 instead of 130.
                    int ctl = 133;
                    _sessionid = Guid.NewGuid();
                    buffer = InitProtocolV2.Pack(ctl, _sessionid);
                    if (await _socket!.SendAsync(buffer, 0, buffer.Length, SocketFlags.None).Cancelify(cancellationToken) != buffer.Length)
                    {
                        throw new Exception("incomplete send");
                    }
                    _server.InitConnectionV2_NewConnection(this, brokerid);
                    buffer = null!;
                }

                buffer = null!;
            }
            else
            {
                throw new Exception($"got unexpected request: {reqinitorresume}. Aborting");
            }
        }
        catch (Exception ex)
        {
            // This catches a timeout, a short read or write, a bad header or a wrong broker id.
            // The socket is not closed here; it stays held until Dispose.
            Log.WriteWarning($"failed: {ex}");
            _server.InitConnectionV2_NotifyFailed(this);
        }
        
    }


    /// <summary>
    /// Ownership of the socket moves to the caller together with the session id. After this call,
    /// Dispose no longer touches that socket.
    /// </summary>
    public (Guid, Socket) ConsumeSocket()
    {
        Log.WriteDebug("consumed socket");
        var result = _socket!;
        _socket = null;
        return (_sessionid, result);
    }


    /// <summary>
    /// Closes only a socket that has not been consumed or handed to a resumed session.
    /// </summary>
    public void Dispose()
    {
        Log.WriteDebug("disposing");
        _state.MiscThread.Check();
        _socket?.Dispose();
    }
}
