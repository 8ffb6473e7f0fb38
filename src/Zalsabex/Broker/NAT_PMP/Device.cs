/*
 * Talks NAT-PMP over UDP to one gateway. Callers ask for the external address or a TCP port
 * mapping, and each request becomes a context in one FIFO queue, of which only the front context
 * is sent. SpinQueue drops completed contexts from the front and sends the next queued one, and
 * SendRequest resends it with a doubling delay until a reply completes it or the delay passes the
 * limit. ReadLoop keeps one receive outstanding, and OnData matches each reply to queued contexts,
 * completes their tasks, checks the gateway's counter for a restart and spins the queue again.
 * _lock guards the queue and context states, which callers, the receive callback and the retry
 * timer all touch.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Threading.Tasks;
using System.Threading;
using System.Collections.Generic;
using Eldelin;
using Zalsabex.Audio.Mdns;

namespace Zalsabex.Broker.NAT_PMP
{
    public class Device
    {
        #region API

        public System.Net.IPAddress GatewayIP => _gatewayip;

        public string ExternalIP;

        /// <summary>
        /// A gateway is a NAT-PMP device once it has told its external address.
        /// </summary>
        public bool IsValid => ExternalIP != null;

        /// <summary>
        /// The request is two bytes: version 0 and the external-address opcode 0. The task
        /// completes with the address text, or with NetworkTimeout if retries run out.
        /// </summary>
        public Task<Base.Result<string>> GetExternalIP()
        {
            var ctx = new AddressCtx
            {
                Tcs = new TaskCompletionSource<Base.Result<string>>(),
                Op = OpCode.ExternalAddress,
            };

            using (var ms = new MemoryStream())
            {
                ms.WriteByte(0);
                ms.WriteByte(0);

                ctx.ReqBytes = ms.ToArray();
            }

            lock (_lock)
            {
                _request_queue.Enqueue(ctx);
            }

            SpinQueue();

            return ctx.Tcs.Task;
        }

        /// <summary>
        /// Asks for the given port to be mapped to the same external port for 86400 seconds. The
        /// task gets the granted lifetime, UnexpectedError on a nonzero result code, or
        /// QuotaExceeded when the gateway chose a different external port.
        /// </summary>
        public Task<Base.Result<int>> MapPort(UInt16 port)
        {
            var ctx = new MappingCtx
            {
                Tcs          = new TaskCompletionSource<Base.Result<int>>(),
                Op           = OpCode.ExternalAddress,
                RequestedPort= port,
            };

            using (var ms = new MemoryStream())
            {
                // The bytes are version, opcode, two reserved zero bytes, internal port, suggested
                // external port, then lifetime.
                ms.WriteByte(0);
                ms.WriteByte((byte)OpCode.MapTcp);
                ms.WriteByte(0);
                ms.WriteByte(0);

                ms.WriteDNSShort((short)port);
                ms.WriteDNSShort((short)port);
                ms.WriteDNSLong(86400); //seconds in a day

                ctx.ReqBytes = ms.ToArray();
            }

            lock (_lock)
            {
                _request_queue.Enqueue(ctx);
            }

            SpinQueue();

            return ctx.Tcs.Task;
        }

        public event Action<string>               ExternalIPChanged;
        public event Action<Device>               GatewayRestarted;

        #endregion

        #region Private Methods

        /// <summary>
        /// Starts one asynchronous receive. Its callback handles the datagram, then calls ReadLoop
        /// again in finally, so the next receive is started even after a failed one.
        /// </summary>
        private void ReadLoop()
        {
            try
            {
                EndPoint remoteep = new IPEndPoint(_gatewayip, 5321);
                byte[] buf        = new byte[512];

                _socket.BeginReceiveFrom(buf, 0, buf.Length, SocketFlags.None, ref remoteep,
                    (ar) =>
                    {
                        try
                        {
                            int bytes = _socket.EndReceiveFrom(ar, ref remoteep);

                            // Datagrams from any address other than the gateway are dropped.
                            if(bytes > 0 && ((IPEndPoint)remoteep).Address.Equals(_gatewayip))
                                OnData(_socket, buf, bytes);
                        }
                        catch (Exception ex)
                        {                            
                            // Errors are warnings only once the gateway has reported an external
                            // address; before that they go to the debug log.
                            if(ExternalIP != null)
                                Log.WriteWarning("exception in read loop: {0}", ex);
                            else
                                Log.WriteDebug("exception in read loop: {0}", ex);
                        }
                        finally
                        {
                            ReadLoop();
                        }
                    }, null);               
            }
            catch(Exception ex)
            {
                // A failure to start the receive ends the loop, because nothing here starts
                // another one.
                if (ExternalIP != null)
                    Log.WriteWarning("exception in read loop: {0}", ex);
                else
                    Log.WriteDebug("exception in read loop: {0}", ex);
            }
        }

        public void OnData(Socket sock, byte[] b, int bytes)
        {
            // Eight bytes is the common header: version, opcode, result code and the gateway's
            // seconds counter.
            if (b == null || bytes < 8 || bytes > b.Length)
                return;

            if(Log.IsDebugEnabled)
                Log.WriteTrace("GOT NATPMP ----------------------------------\n" + Utils.ToXxd(b, 0, bytes) + "\nfrom: " + _gatewayip + "\n-----------------------");

            int pos      = 0;
            byte version = b[pos++];
            // A reply carries the request opcode plus 128, so subtracting 128 recovers it: an
            // opcode byte of 130 gives MapTcp.
            var opCode   = (OpCode)(byte)(b[pos++] - 128);
            int reasonCode = b.ReadDNSShort(ref pos);

            if (version != 0)
                return;

            // An address reply adds four address bytes, 12 in total. A mapping reply adds two
            // ports and a lifetime, 16 in total.
            if (opCode == OpCode.ExternalAddress && bytes < 12)
                return;

            if (opCode == OpCode.MapTcp && bytes < 16)
                return;
            
            // Runs before the body is parsed because it consumes the four-byte counter that
            // follows the header.
            CheckUptime(b, ref pos);
                        
            if ((byte)opCode == (int)OpCode.ExternalAddress)
            {
                var ip = b.ReadDNSBytes(4, ref pos);
                OnExternalIp(ip);

                lock (_lock)
                {
                    // One address reply completes every unfinished address context, including ones
                    // still Queued and never sent.
                    foreach (var ctx in _request_queue)
                    {
                        var actx = ctx as AddressCtx;

                        if (actx != null)
                        {
                            if(actx.State != RequestState.Completed)
                            {
                                actx.Tcs.SetResult(ExternalIP);
                                actx.State = RequestState.Completed;
                            }
                        }
                    }
                }
            }
            else if(opCode == OpCode.MapTcp)
            {
                int privatePort = (UInt16)b.ReadDNSShort(ref pos);
                int publicPort  = (UInt16)b.ReadDNSShort(ref pos);
                int lifetime    = b.ReadDNSLong(ref pos);

                lock (_lock)
                {
                    foreach (var ctx in _request_queue)
                    {
                        var mctx = ctx as MappingCtx;

                        if (mctx != null && mctx.State != RequestState.Completed)
                        {
                            // Mapping replies are matched by internal port, so one reply completes
                            // every unfinished request for that port.
                            if (mctx.RequestedPort == privatePort)
                            {
                                if(reasonCode != 0)
                                    mctx.Tcs.SetResult(Base.Status.UnexpectedError);
                                else if(privatePort != publicPort)
                                    mctx.Tcs.SetResult(Base.Status.QuotaExceeded);
                                else
                                    mctx.Tcs.SetResult(lifetime);

                                mctx.State = RequestState.Completed;
                            }
                        }
                    }
                }
            }
            else
            {
                Log.WriteDebug("natpmp device OnData, pending request did not match, ignoring");
            }

            // Spinning afterwards removes the completed front and sends the next queued request.
            SpinQueue();
        }

        /// <summary>
        /// Flags a restart when the gateway counter advanced more than 2 seconds less than 7/8 of
        /// the local elapsed time. After 100 local seconds allowf is 87.5. A counter that moved 10
        /// gives 77.5 &gt; 2 and a restart, while one that moved 100 gives -12.5 and none. The
        /// check is skipped on the first reply, while _local_time is still default.
        /// </summary>
        private void CheckUptime(byte[] b, ref int pos)
        {
            int time      = b.ReadDNSLong(ref pos);
            DateTime now  = DateTime.UtcNow;
            double delta  = (now - _local_time).TotalSeconds;
            double allowf = delta * (1.0 - 0.125);
            long alloww   = time - _server_time;

            if(_local_time != default(DateTime) && allowf - alloww > 2)
                OnGatewayRestart();

            _local_time  = now;
            _server_time = time;
        }

        private void SpinQueue()
        {
            RespCtx ctx = null;

            lock (_lock)
            {
                // Only IPv4 gateways are contacted. For any other gateway, requests stay queued
                // and their tasks do not complete.
                if (_gatewayip.AddressFamily != AddressFamily.InterNetwork)
                    return;

                while (_request_queue.Count > 0)
                {
                    ctx = _request_queue.Peek();

                    if (ctx.State == RequestState.Completed)
                    {
                        _request_queue.Dequeue();
                    }
                    else
                        break;
                }

                // After the loop ctx is the front context. If the queue emptied, it is the last
                // one removed, which is Completed and so is not sent.
                if (ctx != null && ctx.State == RequestState.Queued)
                {
                    ctx.State = RequestState.Pending;
                    SendRequest(ctx, _delayms);
                }
            }
        }

        private void SendRequest(RespCtx ctx, int delayms)
        {
            lock (_lock)
            {
                // A context no longer at the front has been answered and removed, so its pending
                // retry ends here.
                if (_request_queue.Count == 0 || _request_queue.Peek() != ctx)
                    return;

                // Starting at 250 ms with a 64000 ms limit, sends go out at delays 250, 500 and so
                // on up to 64000, nine in all. The call with 128000 then times out, about 127.75
                // seconds after the first send.
                if (delayms > _max_delayms)
                {
                    if (ctx is AddressCtx)
                        ((AddressCtx)ctx).Tcs.SetResult(Base.Status.NetworkTimeout);

                    if (ctx is MappingCtx)
                        ((MappingCtx)ctx).Tcs.SetResult(Base.Status.NetworkTimeout);

                    ctx.State = RequestState.Completed;

                    // The lock is reentrant, so SpinQueue can take it again here to start the next
                    // request.
                    SpinQueue();
                    return;
                }
            }

            IPEndPoint remoteep = new IPEndPoint(_gatewayip, 5351);

            Log.WriteDebug("sending request to remote endpoint: {0}", remoteep);

            // Sent outside the lock. The timer calls back with double the delay, either to resend
            // or to time out.
            _socket.SendTo(ctx.ReqBytes, SocketFlags.None, remoteep);

            CallingThread.Current.AddOneShotTimer(delayms, () => SendRequest(ctx, delayms * 2));
        }

        void OnExternalIp(byte[] b)
        {
            // The four address bytes become dotted text. The change event fires only when the text
            // differs, which includes the first time it is learned.
            var ip = new IPAddress(b).ToString();

            if (ip != ExternalIP)
            {
                ExternalIP = ip;
                ExternalIPChanged?.Invoke(ExternalIP);
            }
        }

        void OnGatewayRestart()
        {
            GatewayRestarted?.Invoke(this);
        }

        #endregion

        #region Private Variables

        Socket _socket;
        IPAddress _gatewayip;
        /// <summary>
        /// The gateway counter and the local UTC time from the last reply, which CheckUptime
        /// compares against the next one.
        /// </summary>
        long _server_time;
        DateTime _local_time;

        enum OpCode : byte
        {
            ExternalAddress = 0, MapUdp = 1, MapTcp = 2,
        }

        /// <summary>
        /// Queued until first sent, Pending while retries run, and Completed once its task has a
        /// result. Only the front context leaves Queued.
        /// </summary>
        enum RequestState
        {
            Queued, Pending, Completed
        }

        abstract class RespCtx
        {
            public RequestState State;
            public byte[] ReqBytes;
            public OpCode Op;
        }

        class AddressCtx : RespCtx
        {
            public TaskCompletionSource<Base.Result<string>> Tcs;
        }

        class MappingCtx : RespCtx
        {
            public TaskCompletionSource<Base.Result<int>> Tcs;
            public UInt16 RequestedPort;
        }

        CancellationTokenSource _cts;

        #endregion

        #region Private Variables

        /// <summary>
        /// The first retry delay and the limit past which a request times out, both in
        /// milliseconds.
        /// </summary>
        int _delayms;
        int _max_delayms;

        Queue<RespCtx> _request_queue;
        object _lock;

        #endregion

        #region Constructor

        public Device(DeviceTracker parent, IPAddress gatewayip)
        {
            _parent    = parent;
            _gatewayip = gatewayip;

            Log = new Logging.Logger(debugflags: _log_debugflags);

            _delayms   = 250;
            _max_delayms = 64000;

            _request_queue = new Queue<RespCtx>();
            _lock = new object();

            // The IPv4 UDP socket is bound to an ephemeral port on every interface, and the read
            // loop starts at once.
            _socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            _socket.Bind(new IPEndPoint(IPAddress.Any, 0));
            
            ReadLoop();
        }

        #endregion

        readonly Logging.Logger Log;
        static readonly string[] _log_debugflags = new[] { "natpmpdebug", "roonmobiledebug" };

        private readonly DeviceTracker _parent;
    }
}
