/*
 * Measures the offset between this host's monotonic clock and a remote clock over UDP, and tracks
 * how that offset drifts across repeated syncs. The constructor binds an ephemeral UDP port and
 * starts a self-rearming asynchronous receive loop. Replies tagged "RAATCLKR" are parsed and
 * routed, under one shared lock, to the callback registered for their request id in a pending
 * table. Sync runs on a thread-pool worker, sending numbered "RAATCLKQ" requests with a 5 ms sleep
 * between them, and keeps the offset from the reply with the smallest half round trip. After three
 * replies it stores that offset and posts a result; after 200 sends without success it posts a
 * failure.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using Base;
using Eldelin;


namespace Zalsabex.Broker.Transport {
    public sealed class RaatNak {
        /// <summary>
        /// Starts SequenceNumbers as an empty list, so it is not null unless a caller assigns null.
        /// </summary>
        public RaatNak () {
            SequenceNumbers = new List<int> ();
        }
        public IPEndPoint SourceAddress { get; set; }
        public IList<int> SequenceNumbers { get; set; }
    }

    public class RaatClockSource : IDisposable {
        readonly object _lock = new object ();
        readonly Socket _socket;
        private readonly int _local_port;
        private bool _isdisposed;
        /// <summary>
        /// Maps request id to the callback for that request, called with (local receive time,
        /// remote time). Entries leave when answered or when their Sync finishes.
        /// </summary>
        readonly Dictionary<int, Action<long, long>> _pending = new Dictionary<int, Action<long, long>> ();
        /// <summary>
        /// Incremented under _lock and shared by every Sync on this instance, so ids stay distinct
        /// across syncs.
        /// </summary>
        int _ridgen;
        /// <summary>
        /// Remote minus local time in nanoseconds. GetTime adds it; it is zero until the first
        /// successful sync or after Reset.
        /// </summary>
        long _clock_offset;
        const int CLOCK_SYNC_ITERATIONS = 3;
        /// <summary>
        /// Origin for GetLocalTime, so local times count from construction.
        /// </summary>
        private DateTime _timebase = Monotonic.Now;
        /// <summary>
        /// Holds the last positive output delay a reply carried.
        /// </summary>
        private long _output_delay;

        /// <summary>
        /// Drift history across successful syncs: all three stay null until the first success and
        /// are cleared by Reset.
        /// </summary>
        private long? _first_local_time;
        private long? _last_local_time;
        private long? _cumulative_delta;

        /// <summary>
        /// Drops the offset and drift history, so the next successful Sync becomes a new baseline
        /// with CumulativeDelta 0.
        /// </summary>
        public void Reset ()
        {
            _clock_offset = 0;
            _first_local_time = null;
            _last_local_time = null;
            _cumulative_delta = null;
        }

        public RaatClockSource () {
            _socket = new Socket (AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            _socket.Bind (new IPEndPoint (IPAddress.Any, 0));
            // Binding to port 0 lets the OS choose the port; it is read back here.
            _local_port = ((IPEndPoint) _socket.LocalEndPoint).Port;

            // One buffer serves every receive, because the loop keeps only one receive outstanding
            // at a time.
            byte[] readbuf = new byte[1024];
            _ReadLoop (_socket, readbuf);
        }

        public long OutputDelay
        {
            get { return _output_delay; }
        }

        public int LocalPort
        {
            get { return _local_port; }
        }

        /// <summary>
        /// Posts one asynchronous receive whose callback handles the datagram and then calls
        /// _ReadLoop again, so receives are chained. IO and socket errors rearm the chain.
        /// ObjectDisposedException ends it. Any other exception is logged and also ends it.
        /// </summary>
        private void _ReadLoop (Socket sock, byte[] readbuf) {
            if (_isdisposed) return;

            EndPoint remoteep = new IPEndPoint (IPAddress.Any, 0);

            try {

                sock.BeginReceiveFrom (readbuf, 0, readbuf.Length, SocketFlags.None, ref remoteep, ar => {
                    if (_isdisposed) return;

                    try {
                        int len = sock.EndReceiveFrom (ar, ref remoteep);

                        // Datagrams shorter than the 8-byte tag are ignored, but the chain still
                        // rearms.
                        if (len >= 8) {
                            string s = Encoding.ASCII.GetString (readbuf, 0, 8);
                            if (s == "RAATCLKR") {
                                ev_response (readbuf, len);
                            } else if (s == "RAATCLKE " ) {
                                ev_error (readbuf, len);
                            }

                        }

                        _ReadLoop (sock, readbuf);
                    } catch (System.IO.IOException) {
                        _ReadLoop (sock, readbuf);
                    } catch (System.Net.Sockets.SocketException) {
                        _ReadLoop (sock, readbuf);
                    } catch (System.ObjectDisposedException) {
                    } catch (Exception e) {
                        Base.Log.WriteException ("RaatClockSource::_ReadLoop", e);
                    }
                        
                    return;

                }, null);

            } catch (System.IO.IOException) {
            } catch (System.Net.Sockets.SocketException) {
            } catch (System.ObjectDisposedException) {
            } catch (Exception e)
            {
                Base.Log.WriteException ("RaatClockSource::_ReadLoop", e);
            }
        }

        public long GetLocalTime () {
            // Ticks are 100 ns units, so local time is in nanoseconds. For example, 1.5 ms elapsed
            // is 15,000 ticks, which gives 1,500,000.
            return (Monotonic.Now - _timebase).Ticks * 100;
        }

        public long GetTime () {
            return GetLocalTime () + _clock_offset;
        }

        /// <summary>
        /// Reads the receive time before parsing, so it stays close to arrival. Layout: a 4-byte
        /// big-endian request id at offset 8, an 8-byte big-endian remote time at 12, and an 8-byte
        /// big-endian output delay at 20. The matched callback runs while _lock is held.
        /// </summary>
        void ev_response (byte[] readbuf, int len) {
            long rtime = GetLocalTime ();
            int sid = (readbuf[8] << 24) | (readbuf[9] << 16) | (readbuf[10] << 8) | (readbuf[11]);
            long stime = (((long) readbuf[12]) << 56) | (((long) readbuf[13]) << 48) | (((long) readbuf[14]) << 40) |
                  (((long) readbuf[15]) << 32) | (((long) readbuf[16]) << 24) | (((long) readbuf[17]) << 16) |
                  (((long) readbuf[18]) << 8) | readbuf[19];

            // number of ticks it takes to send a packet from source to sink
            long outdelay = (((long) readbuf[20]) << 56) | (((long) readbuf[21]) << 48) | (((long) readbuf[22]) << 40) |
                  (((long) readbuf[23]) << 32) | (((long) readbuf[24]) << 24) | (((long) readbuf[25]) << 16) |
                  (((long) readbuf[26]) << 8) | readbuf[27];

            lock (_lock) {
                if (outdelay > 0) {
                    _output_delay = outdelay;
                }

                Action<long, long> cb;
                // Ids already cleared, such as late replies after a Sync finished, are dropped.
                // Removing the entry before invoking it means a duplicate reply does nothing.
                if (_pending.TryGetValue (sid, out cb)) {
                    _pending.Remove (sid);
                    cb (rtime, stime);
                }
            }
        }

        void ev_error (byte[] readbuf, int len) {
        }

        /// <summary>
        /// Returns at once. Each round registers a callback, sends a request and sleeps 5 ms, and
        /// the outcome reaches cb_result through cx.Post.
        /// </summary>
        public void Sync (IPEndPoint ep, Action<ClockSyncResult> cb_result) {
            CallingThread ct = CallingThread.Current;
            // Caps the number of requests. With a 5 ms sleep per round, failure is reported after
            // at least about one second.
            int iter_remaining = 200;
            bool done = false;
            int result_count = 0;

            // idea: record the lowest RTT and the corresponding offset

            long offset_best = 0;
            // Starting at MaxValue ensures the first reply becomes the best sample.
            long rtt_best = long.MaxValue;

            // Records every id this Sync registered, answered or not, so all of them can be
            // removed from _pending when it ends.
            var rids = new List<int>();

            ct.DoThreadPoolWork (cx => {
                while (true) {
                    lock (_lock) {

                        if(done)
                            break;

                        int rid;
                        // The closure captures this variable. It is set before the send while
                        // _lock is held, and the reply callback also runs under _lock, so the
                        // callback sees the value that was set.
                        long xmit_time = -1;

                        rid = ++_ridgen;
                        rids.Add(rid);

                        _pending[rid] = (recv_time, remote_time) => {
                            if(done)
                                return;

                            result_count++;

                            // Assumes a symmetric path. For example, sent at 1000 and received at
                            // 1400 gives a midpoint of 1200; a remote time of 5200 gives an offset
                            // of 4000, and rtt is 200 (half the round trip).
                            long local_time = xmit_time + (recv_time - xmit_time) / 2;

                            long offset = remote_time - local_time;
                            long oldoffset = _clock_offset;
                            long rtt = (recv_time - xmit_time) / 2;

                            // The comparison is strict, so ties keep the earlier sample.
                            if (rtt < rtt_best) {
                                offset_best = offset;
                                rtt_best = rtt;
                            }

                            if (result_count == CLOCK_SYNC_ITERATIONS) {
                                done = true;
                                _clock_offset = offset_best;

                                // The first success sets the baseline: delta 0 and first time set.
                                // Later successes add the change in offset.
                                if (!_cumulative_delta.HasValue) {
                                    _cumulative_delta = 0;
                                    _first_local_time = local_time;
                                } else {
                                    _cumulative_delta += _clock_offset - oldoffset;
                                }

                                _last_local_time = local_time;

                                // AverageDrift divides the cumulative offset change by local time
                                // since the first sync. For example, +50 ns over 10 s (1e10 ns)
                                // gives 5e-9. On the first sync both operands are zero, so the
                                // double division yields NaN.
                                var result = new ClockSyncResult()
                                {
                                    IsSuccess = true,
                                    Offset = _clock_offset,
                                    OffsetDelta = _clock_offset - oldoffset,
                                    RoundTripTime = rtt_best,
                                    CumulativeDelta = _cumulative_delta.Value,
                                    AverageDrift = (double)_cumulative_delta.Value / (local_time - _first_local_time.Value), 
                                    TotalTime = _last_local_time.Value - _first_local_time.Value
                                };


                                cx.Post (() => cb_result (result), null, null);

                                // Re-enters _lock, which is already held by ev_response; Monitor
                                // locks are reentrant.
                                lock (_lock) {
                                    foreach (var rid0 in rids) {
                                        _pending.Remove (rid0);
                                    }
                                }
                            }
                        };

                        // sync command looks like this:
                        // "RAATCLKQ" [str8]  command

                        // "SEQNO" [int4]  sequence number

                        byte[] writebuf = new byte[12];
                        // The request is 12 bytes: an 8-byte ASCII tag, then a 4-byte big-endian
                        // id.
                        Buffer.BlockCopy (Encoding.ASCII.GetBytes ("RAATCLKQ"), 0, writebuf, 0, 8);
                        writebuf[8] = (byte) (rid >> 24);
                        writebuf[9] = (byte) (rid >> 16);
                        writebuf[10] = (byte) (rid >> 8);
                        writebuf[11] = (byte) rid;

                        xmit_time = GetLocalTime ();

                        try {
                            // Send errors are ignored; that round produces no reply but still
                            // counts toward the cap.
                            _socket.SendTo (writebuf, ep);
                        } catch {}
                    }

                    if (--iter_remaining == 0) {
                        // If the last round's reply already succeeded, no failure is posted.
                        if (done)
                            break;
                        done = true;
                        lock (_lock) {
                            foreach (var rid0 in rids) {
                                _pending.Remove (rid0);
                            }
                        }

                        cx.Post (() => cb_result (new ClockSyncResult () { IsSuccess = false }), null, null);
                        return;
                    }

                    Thread.Sleep (5);
                }
            });
        }

        /// <summary>
        /// Sets the flag before disposing, so receive callbacks that fire after disposal return
        /// early.
        /// </summary>
        public void Dispose () 
        {
            _isdisposed = true;
            _socket.Dispose ();
        }
    }

    /// <summary>
    /// Times are in GetLocalTime nanoseconds. RoundTripTime is half the round trip of the best
    /// sample.
    /// </summary>
    public class ClockSyncResult
    {
        public bool IsSuccess { get; set; }
        public long Offset { get; set; }
        public long OffsetDelta { get; set; }
        public long RoundTripTime { get; set; }
        public long CumulativeDelta { get; set; }
        public double AverageDrift { get; set; }
        public long TotalTime { get; set; }
    }
}
