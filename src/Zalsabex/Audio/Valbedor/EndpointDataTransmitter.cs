/*
 * Sends an audio stream as numbered UDP datagrams to one receiver, to several unicast receivers,
 * or to a multicast group, and keeps recent datagrams so it can resend the ones receivers ask for
 * by NAK. Write splits audio into datagrams, records each in a history keyed by sequence number
 * and queues it. A single write loop sends one queued item at a time and waits until every
 * destination socket has finished the previous send. Read loops on the NAK sockets parse NAK
 * datagrams into a pending set, which a 100 ms timer drains into the same write queue. Callers run
 * an Init method, then its Finish counterpart where one exists, then Start; `_lock` guards all
 * shared state.
 */
using Base;
using Eldelin;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Zalsabex.Audio.Valbedor
{
    public class EndpointDataTransmitter : IDisposable, IStreamTransmitter
    {
        /// <summary>
        /// `_isrunning` gates both the read and the write loops: Start sets it and Dispose clears
        /// it. `_isdisposed` makes Start, the timer and `_QueueWrite` return without effect.
        /// </summary>
        private bool _isrunning, _isdisposed;
        private readonly object _lock = new();
        /// <summary>
        /// Maximum number of datagrams kept in `_history`; once this is exceeded, Write evicts the
        /// lowest sequence number.
        /// </summary>
        private int _historylen;
        private Socket _destsock;
        /// <summary>
        /// Helper whose Sockets are read for NAKs in MulticastUDP mode; InitMulticastUDP creates
        /// and binds it.
        /// </summary>
        private MulticastSocketHelper _multicastnak;
        /// <summary>
        /// One bound NAK socket per receiver in Multicast mode, created by InitMulticast; Start
        /// gives each socket its own read loop.
        /// </summary>
        private List<Socket> _naksocks;
        /// <summary>
        /// Connected data sockets for Multicast mode, one per FinishInitMulticast call; every
        /// datagram is sent to all of them.
        /// </summary>
        private List<Socket> _destsocks;
        private Socket _naksock;
        private EndpointTransmitMode _mode;
        /// <summary>
        /// Sequence numbers requested by NAKs and not yet resent. Being a sorted set, duplicates
        /// collapse and Min gives the oldest.
        /// </summary>
        private SortedSet<int> _pendingnaks = new SortedSet<int>();
        /// <summary>
        /// Sent datagrams keyed by sequence number, kept for resending; sorting makes the first
        /// entry the oldest.
        /// </summary>
        private SortedDictionary<int, byte[]> _history = new SortedDictionary<int, byte[]>();
        private int _streamid;
        /// <summary>
        /// Next sequence number to assign. Write increments it under `_lock`, so numbers are unique
        /// and increasing within one transmitter.
        /// </summary>
        private int _seq;
        /// <summary>
        /// Items waiting to be sent: either a datagram as byte[] or a Thunk that runs when it is
        /// reached. Write uses a Thunk for its completion callback.
        /// </summary>
        private Queue<object> _towrite = new Queue<object>();
        private int _bytesperframe;
        private int _max_frames_per_dgram;
        /// <summary>
        /// Per destination socket, true while a BeginSend is outstanding; `_WriteLoop` starts
        /// nothing new while any flag is true.
        /// </summary>
        private Dictionary<Socket, bool> _writepending = new Dictionary<Socket, bool>();
        /// <summary>
        /// Fires every 100 ms to move NAKed datagrams back into the write queue; Dispose disposes
        /// it.
        /// </summary>
        private Timer _naktimer;

        public EndpointDataTransmitter(EndpointTransmitMode mode, int streamid, int bytesperframe, int srate)
        {
            _mode = mode;
            _bytesperframe = bytesperframe;
            _streamid = streamid;
            // Payload is capped at 4096 bytes per datagram, so 4 bytes per frame gives 1024
            // frames. A frame size of zero throws DivideByZeroException here. A frame size above
            // 4096 makes this value zero, and then the division below throws.
            _max_frames_per_dgram = 4096 / _bytesperframe;
            // history should be 5 seconds of audio
            int hist = srate * 5 * bytesperframe;
            // History length counts datagrams. For srate 48000 and 4 bytes per frame, hist is
            // 48000*5*4 = 960000, and dividing by 1024 frames per datagram gives 937 entries.
            _historylen = hist / _max_frames_per_dgram;

            // The timer runs from construction, first after 100 ms and then every 100 ms.
            _naktimer = new Timer(_NakTimer, null, 100, 100);
        }

        /// <summary>
        /// Initializes the unicast NAK socket
        /// </summary>
        public void InitUnicast()
        {
            // Binding to port 0 lets the OS pick a free port; NakLocalEndPoint reads the chosen
            // port back.
            _naksock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            _naksock.Bind(new IPEndPoint(IPAddress.Any, 0));
        }

        /// <summary>
        /// Initializes unicast sockets
        /// </summary>
        /// <param name="destaddr">address of receiver</param>
        public void FinishInitUnicast(IPEndPoint destaddr)
        {
            _destsock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // Connect fixes the receiver address, so BeginSend in `_WriteLoopSendBufferToSocket`
            // needs no destination. It also satisfies Start's check for `_destsock`.
            _destsock.Connect(destaddr);
        }

        public void InitMulticast(int endpointcount)
        {
            // Each call replaces the list with endpointcount new sockets, and NakLocalEndPoints
            // returns their endpoints in the same order.
            _naksocks = new();
            for (int i = 0; i < endpointcount; i++)
            {
                Socket sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                sock.Bind(new IPEndPoint(IPAddress.Any, 0));
                _naksocks.Add(sock);
            }
        }

        public void FinishInitMulticast(IPEndPoint destaddr)
        {
            // The list is created lazily, so FinishInitMulticast can be called once per receiver,
            // each call adding one connected socket.
            if (_destsocks == null)
            {
                _destsocks = new List<Socket>();
            }
            Socket sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            sock.Connect(destaddr);
            _destsocks.Add(sock);
        }
        /// <summary>
        /// Initializes multicastUDP sockets
        /// </summary>
        /// <param name="addr">address of multicast group</param>
        public void InitMulticastUDP(IPEndPoint addr)
        {
            _destsock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            _destsock.Connect(addr);
            // A multicast TTL of 2 lets datagrams cross at most one router.
            _destsock.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, 2);
            // In this mode NAKs arrive through the helper's sockets, which Start reads instead of
            // `_naksock`.
            _multicastnak = new MulticastSocketHelper(addr);
            _multicastnak.Bind();
        }

        public IPEndPoint NakLocalEndPoint
        {
            get
            {
                // Valid only after InitUnicast; before that `_naksock` is null and this throws
                // NullReferenceException.
                return (IPEndPoint)_naksock.LocalEndPoint;
            }
        }

        public List<IPEndPoint> NakLocalEndPoints
        {
            get
            {
                List<IPEndPoint> list = new();
                // Valid only after InitMulticast; before that `_naksocks` is null.
                foreach (Socket sock in _naksocks)
                {
                    list.Add((IPEndPoint)sock.LocalEndPoint);
                }
                return list;
            }
        }

        public void Start()
        {
            if (_isdisposed)
            {
                return;
            }
            // Unicast and MulticastUDP need `_destsock` from FinishInitUnicast or
            // InitMulticastUDP. Multicast mode is not checked here; it depends on `_destsocks`,
            // which `_WriteLoop` checks for each datagram.
            if (_mode != EndpointTransmitMode.Multicast && _destsock == null)
            {
                throw new InvalidOperationException();
            }
            // This is set before the read loops start, because `_ReadLoop` returns at once while
            // `_isrunning` is false. Start sends nothing itself: datagrams queued earlier go out
            // once a later `_QueueWrite` runs the write loop.
            _isrunning = true;
            if (_mode == EndpointTransmitMode.Unicast)
            {
                // Unicast mode reads NAKs from the socket made by InitUnicast, so InitUnicast must
                // have run first.
                _ReadLoop(_naksock, new byte[8192]);
            }
            else if (_mode == EndpointTransmitMode.MulticastUDP)
            {
                lock (_lock)
                {
                    foreach (Socket s in _multicastnak.Sockets)
                    {
                        // Each socket needs its own buffer because its receive chain runs
                        // concurrently with the others.
                        byte[] buf = new byte[8192];
                        _ReadLoop(s, buf);
                    }
                }
            }
            else if (_mode == EndpointTransmitMode.Multicast)
            {
                lock (_lock)
                {
                    foreach (Socket s in _naksocks)
                    {
                        byte[] buf = new byte[8192];
                        _ReadLoop(s, buf);
                    }
                }

            }
        }

        public int NextSequenceNumber
        {
            get
            {
                // Read without `_lock`; this is the sequence number the next datagram from Write
                // will carry.
                return _seq;
            }
        }

        /// <summary>
        /// Splits the frames into datagrams of at most `_max_frames_per_dgram` frames, each with
        /// the next sequence number. For example, 2500 frames at 1024 per datagram give datagrams
        /// of 1024, 1024 and 452 frames. With islast set and frames zero, one datagram with no
        /// audio is still sent to mark the end. cb_done receives the last sequence number used, or
        /// -1 if nothing was sent, and is posted through a CallingThread captured here.
        /// </summary>
        public void Write(long streamframe, float gain, float peak, bool islast, byte[] bytes, int off, int frames, Callback<int> cb_done)
        {
            int seq = -1;
            // The loop also runs when islast is set, so a final datagram goes out even with no
            // frames left; the break below ends it.
            while ((frames > 0) | islast)
            {
                lock (_lock)
                {
                    seq = _seq++;
                }
                int theseframes = Math.Min(frames, _max_frames_per_dgram);
                // Datagram layout: 16-byte ASCII tag, stream id at 16, sequence number at 20,
                // stream frame position at 24, gain at 32, peak at 36, and audio from 40.
                byte[] buf = SharedBufferPool.Instance.GetBuffer(theseframes * _bytesperframe + 40);
                // Only the final chunk of a last write gets the alternate tag ending in L; earlier
                // chunks of the same write keep the ordinary data tag.
                if (islast && (frames - theseframes <= 0))
                {
                    Buffer.BlockCopy(Encoding.ASCII.GetBytes("ELDELIN AESPDATL"), 0, buf, 0, 16);
                }
                else
                {
                    Buffer.BlockCopy(Encoding.ASCII.GetBytes("ELDELIN AESPDATA"), 0, buf, 0, 16);
                }
                ProtocolUtils.Pack(_streamid, buf, 16);
                ProtocolUtils.Pack(seq, buf, 20);
                ProtocolUtils.Pack(streamframe, buf, 24);
                ProtocolUtils.Pack(gain, buf, 32);
                ProtocolUtils.Pack(peak, buf, 36);
                Buffer.BlockCopy(bytes, off, buf, 40, theseframes * _bytesperframe);
                frames -= theseframes;
                // streamframe and off advance past the chunk just copied, so the next datagram
                // carries its own start position; 1024 frames at 4 bytes move off by 4096.
                streamframe += theseframes;
                off += theseframes * _bytesperframe;
                lock (_lock)
                {
                    _history[seq] = buf;
                    // Evicts the single oldest entry, so once the history is full each new
                    // datagram pushes one old one out. A later NAK for an evicted datagram is
                    // logged as a failed resend.
                    if (_history.Count > _historylen)
                    {
                        var en = _history.GetEnumerator();
                        en.MoveNext();
                        _history.Remove(en.Current.Key);
                        SharedBufferPool.Instance.ReleaseBuffer(en.Current.Value);
                    }
                }
                // The datagram is recorded in history before it is queued, so a NAK can find it
                // even before it is sent.
                _QueueWrite(buf);
                if (islast && (frames <= 0))
                    break;
            }
            var thr = new CallingThread();
            // The Thunk sits in the write queue behind this write's datagrams. It runs only once
            // their sends have completed and nothing is pending.
            _QueueWrite(new Thunk(delegate ()
            {
                thr.Post(delegate
                {
                    cb_done(seq);
                }, null, null);
            }));

        }

        /// <summary>
        /// Resends at most 10 NAKed datagrams per 100 ms tick, oldest sequence first; NAKs left
        /// over wait for the next tick. Sequences no longer in history are dropped with a warning
        /// and do not count toward the 10.
        /// </summary>
        private void _NakTimer(object state)
        {
            List<byte[]> _resend = new();
            lock (_lock)
            {
                if (_isdisposed)
                {
                    return;
                }
                int cnt = 0;
                while (_pendingnaks.Count > 0)
                {
                    int seq = _pendingnaks.Min;
                    _pendingnaks.Remove(seq);
                    if (_history.TryGetValue(seq, out byte[] buf))
                    {
                        _resend.Add(buf);
                        if (++cnt == 10)
                            break;
                    }
                    else
                    {
                        Debug.WriteWarning("AudioPlayer Failed to resend seq=" + seq + ": Dropout likely");
                    }
                }
            }
            // `_QueueWrite` takes `_lock` itself and places these resends behind any datagrams
            // already waiting.
            foreach (byte[] buf in _resend)
            {
                _QueueWrite(buf);
            }
        }

        private void _HandleNak(List<int> seqs)
        {
            // the packets are resent from the NAK timer, which spreads out rexmits
            Debug.WriteInfo("GOT NAK(" + seqs.Count + ") PACKET");
            lock (_lock)
            {
                foreach (int seq in seqs)
                {
                    // A sequence already pending is not added again, so repeated NAKs arriving
                    // before the next tick cause one resend.
                    _pendingnaks.Add(seq);
                }
            }
        }

        private void _QueueWrite(object o)
        {
            lock (_lock)
            {
                if (_isdisposed)
                {
                    return;
                }
                // Enqueues, then tries to send. If a send is still outstanding, `_WriteLoop`
                // returns, and the completion callback picks up the queue later.
                _towrite.Enqueue(o);
                _WriteLoop();
            }
        }

        /// <summary>
        /// Takes one item off the queue per call. A datagram is sent, and the loop resumes from the
        /// send callback once all sockets finish. A Thunk runs at once and the loop recurses to the
        /// next item. Monitor locks are reentrant, so the nested lock blocks and calls made while
        /// holding `_lock` do not deadlock.
        /// </summary>
        private void _WriteLoop()
        {
            try
            {
                lock (_lock)
                {
                    if (!_isrunning || _isdisposed)
                    {
                        return;
                    }
                    {
                        // An outstanding send on any socket blocks the whole queue, which keeps
                        // datagrams in order across every destination.
                        bool anypending = false;
                        foreach (bool pending in _writepending.Values)
                        {
                            anypending |= pending;
                        }
                        if (anypending)
                        {
                            // busy sending something
                            return;
                        }
                    }
                    if (_towrite.Count == 0)
                        return;
                    object ne = _towrite.Dequeue();
                    if (ne is byte[])
                    {
                        byte[] buf = (byte[])ne;
                        if (buf == null)
                        {
                            return;
                        }
                        if (_mode == EndpointTransmitMode.Multicast)
                        {
                            lock (_lock)
                            {
                                if (!_isrunning)
                                {
                                    return;
                                }
                                // With no destination sockets, the datagram has already been
                                // dequeued and is dropped; the loop stops until the next
                                // `_QueueWrite`.
                                if (_destsocks == null || _destsocks.Count < 1)
                                {
                                    return;
                                }
                            }
                            // send the bytes
                            foreach (Socket sock in _destsocks)
                            {
                                // Every socket is marked before any BeginSend, because a callback
                                // may run straight away and must find all flags set.
                                _writepending[sock] = true;
                            }
                            foreach (Socket sock in _destsocks)
                            {
                                _WriteLoopSendBufferToSocket(buf, sock);
                            }
                        }
                        else
                        {
                            Socket sock;
                            lock (_lock)
                            {
                                if (!_isrunning)
                                {
                                    return;
                                }
                                if (_destsock == null)
                                {
                                    return;
                                }
                                sock = _destsock;
                            }

                            // send the bytes
                            _writepending[sock] = true;
                            _WriteLoopSendBufferToSocket(buf, sock);
                        }
                    }
                    else if (ne is Thunk)
                    {
                        ((Thunk)ne)();
                        // A Thunk sends nothing, so no send callback would restart the loop; this
                        // call moves on to the next item.
                        _WriteLoop();
                    }
                }
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketException)
            {
            }
            catch (IOException)
            {
            }
            catch (Exception e)
            {
                // Socket, IO and disposal exceptions above end the loop without logging; only
                // other exceptions reach this log.
                Debug.WriteError("EndpointDataTransmitter: Write loop failed: " + e);
            }
        }

        private void _WriteLoopSendBufferToSocket(byte[] buf, Socket s)
        {
            // Sends the whole buffer array. The callback clears this socket's flag and restarts
            // `_WriteLoop` only when the last outstanding socket finishes, so multicast
            // destinations advance together.
            s.BeginSend(buf, 0, buf.Length, SocketFlags.None, delegate (IAsyncResult ar)
            {
                try
                {
                    try
                    {
                        s.EndSend(ar);
                    }
                    catch (SocketException)
                    {
                        // A failed datagram is dropped; NAKs can request it again.
                    }
                    // continue the write loop
                    lock (_lock)
                    {
                        // Cleared under `_lock` so the check below and `_WriteLoop` see a
                        // consistent set of flags.
                        _writepending[s] = false;
                        bool areanypending = false;
                        foreach (bool pends in _writepending.Values)
                        {
                            areanypending |= pends;
                        }
                        if (!areanypending)
                        {
                            _WriteLoop();
                        }
                    }
                }
                catch (ObjectDisposedException)
                {
                }
                catch (SocketException)
                {
                }
                catch (IOException)
                {
                }
                catch (Exception e)
                {
                    Debug.WriteError("EndpointDataTransmitter: Write loop failed: " + e);
                }
            }, null);
        }

        /// <summary>
        /// Posts one receive at a time per socket and posts the next from its callback. Each NAK
        /// socket thus has a single chain of receives, which ends when `_isrunning` goes false, the
        /// socket is closed, or an exception is thrown.
        /// </summary>
        private void _ReadLoop(Socket sock, byte[] readbuf)
        {
            try
            {
                lock (_lock)
                {
                    if (!_isrunning || _isdisposed)
                    {
                        return;
                    }
                    sock.BeginReceive(readbuf, 0, readbuf.Length, SocketFlags.None, delegate (IAsyncResult ar)
                    {
                        try
                        {
                            lock (_lock)
                            {
                                if (!_isrunning || _isdisposed)
                                {
                                    return;
                                }
                            }

                            int read = sock.EndReceive(ar);
                            // Datagrams shorter than 16 bytes, or carrying any tag other than the
                            // NAK tag, are ignored; the chain posts the next receive either way.
                            if (read >= 16)
                            {
                                string str = null;
                                try
                                {
                                    str = Encoding.ASCII.GetString(readbuf, 0, 16);

                                }
                                catch
                                {
                                }
                                if (str == "ELDELIN AESPNAK ")
                                {
                                    _ParseNak(readbuf, read);
                                }
                            }
                            // The same buffer is reused, so `_ParseNak` must finish with it before
                            // this call, which the order here ensures.
                            _ReadLoop(sock, readbuf);
                        }
                        catch (IOException)
                        {
                        }
                        catch (SocketException)
                        {
                        }
                        catch (ObjectDisposedException)
                        {
                        }
                        catch (Exception e)
                        {
                            Debug.WriteError("EndpointDataTransmitter: Read loop failed: " + e);
                        }
                    }, null);
                }
            }
            catch (IOException)
            {
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            catch (Exception e)
            {
                Debug.WriteError("EndpointDataTransmitter: Read loop failed: " + e);
            }
        }

        /// <summary>
        /// Layout is the tag, the stream id at 16, then 4-byte sequence numbers from 20; NAKs for
        /// another stream id are ignored. Trailing bytes that do not fill a whole number are
        /// dropped: read = 31 gives (31-20)/4 = 2 sequence numbers.
        /// </summary>
        private void _ParseNak(byte[] buf, int read)
        {
            if (read < 20)
                return;
            int streamid;
            ProtocolUtils.Unpack(out streamid, buf, 16);
            if (streamid != _streamid)
                return;
            int count = (read - 20) / 4;
            List<int> seqs = new();
            for (int x = 0; x < count; ++x)
            {
                int seq;
                ProtocolUtils.Unpack(out seq, buf, 20 + (x * 4));
                seqs.Add(seq);
            }
            _HandleNak(seqs);
        }

        /// <summary>
        /// A second call returns at once. Under `_lock` it stops both loops, closes every socket,
        /// disposes the helper and timer, and nulls each reference. After this, `_QueueWrite` drops
        /// new items and queued ones are no longer sent.
        /// </summary>
        public void Dispose()
        {
            lock (_lock)
            {
                if (_isdisposed)
                {
                    return;
                }
                _isdisposed = true;
                _isrunning = false;
                if (_destsock != null)
                {
                    _destsock.Close();
                    _destsock = null;
                }
                if (_destsocks != null)
                {
                    for (int i = 0; i < _destsocks.Count; i++)
                    {
                        if (_destsocks[i] != null)
                        {
                            _destsocks[i].Close();
                            _destsocks[i] = null;
                        }
                    }
                    _destsocks = null;
                }
                if (_naksock != null)
                {
                    _naksock.Close();
                    _naksock = null;
                }
                if (_naksocks != null)
                {
                    for (int i = 0; i < _naksocks.Count; i++)
                    {
                        if (_naksocks[i] != null)
                        {
                            _naksocks[i].Close();
                            _naksocks[i] = null;
                        }
                    }
                    _naksocks = null;
                }
                if (_multicastnak != null)
                {
                    _multicastnak.Dispose();
                    _multicastnak = null;
                }
                if (_naktimer != null)
                {
                    _naktimer.Dispose();
                    _naktimer = null;
                }
            }
        }
    }
}
