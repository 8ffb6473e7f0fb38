/*
 * Lets several readers share one source stream: each AudioStreamConsumer from CreateConsumer
 * receives the same samples, while the source is read only once per chunk. A consumer with nothing
 * queued reads a chunk of a fifth of the sample rate into a pooled buffer from GetBuffer, then
 * enqueues that buffer for every other consumer. Each consumer hands the buffer back through
 * ReleaseBuffer after copying all of it, and a buffer with no remaining holders is reused. _lock
 * guards the consumer and buffer lists and the disposed flag, and _readlock serializes the
 * fetching of new chunks. Disposing the last consumer disposes the multiplexer and with it the
 * source stream.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalsabex.Audio
{
    /// <summary>
    /// A multiplexer which returns streams which wrap a single input stream.
    /// </summary>
    public class AudioStreamMultiplexer : IDisposable
    {
        readonly AudioEnv _env;
        readonly internal AudioStream _stream;
        internal bool _isdisposed = false;
        /// <summary>
        /// Guards _consumers, _buffers, _isdisposed and the consumers' EOF flags. Reads take
        /// _readlock first and then this lock, so taking the two in the opposite order elsewhere
        /// could deadlock.
        /// </summary>
        internal readonly object _lock = new object();
        internal readonly List<AudioStreamConsumer> _consumers = new List<AudioStreamConsumer>();
        /// <summary>
        /// Held by a consumer while it takes a chunk from its queue or reads a new one from the
        /// source. As a result, only one consumer reads the source at a time, and chunks reach
        /// every queue in read order.
        /// </summary>
        internal readonly object _readlock = new object();

        /// <summary>
        /// Pairs a pooled buffer with the consumers that have not yet released it; an empty
        /// Consumers list marks the buffer as free for reuse.
        /// </summary>
        class BufferInfo
        {
            public AudioBuffer Buffer;
            public List<AudioStreamConsumer> Consumers = new List<AudioStreamConsumer>();
        }

        List<BufferInfo> _buffers = new List<BufferInfo>();

        public AudioStreamMultiplexer(AudioEnv env, AudioStream stream)
        {
            _env = env;
            _stream = stream;
        }

        /// <summary>
        /// Called when a consumer is disposed. Removing the last consumer disposes the multiplexer,
        /// which closes the source; Monitor locks are reentrant, so Dispose can take _lock again
        /// here.
        /// </summary>
        internal void NotifyDisposed(AudioStreamConsumer consumer)
        {
            lock (_lock) {
                _consumers.Remove(consumer);
                if (_consumers.Count == 0) {
                    Dispose();
                }
            }
        }

        /// <summary>
        /// Throws ObjectDisposedException after disposal. The new consumer starts at the source's
        /// current position and only sees chunks read after it was added, because chunks are handed
        /// only to consumers registered at read time.
        /// </summary>
        public AudioStreamConsumer CreateConsumer() {
            lock (_lock) {
                if (_isdisposed) {
                    throw new ObjectDisposedException("AudioStreamMultiplexer");
                }
                var rv = new AudioStreamConsumer(_env, _stream, this);
                _consumers.Add(rv);
                return rv;
            }
        }

        /// <summary>
        /// Returns the first pooled buffer that no consumer still holds, or allocates one sized for
        /// a fifth of the source sample rate (9600 samples at 48000 Hz). Either way every
        /// registered consumer is recorded as a holder, so the buffer stays out of the pool until
        /// each has released it.
        /// </summary>
        internal AudioBuffer GetBuffer()
        {
            lock (_lock) {
                foreach (var x in _buffers) {
                    if (x.Consumers.Count == 0) {
                        x.Consumers.AddRange(_consumers);
                        return x.Buffer;
                    }
                }
                var rv = new BufferInfo() {Buffer = new AudioBuffer(_env)};
                rv.Buffer.Init(_stream.Format, _stream.Format.SampleRate / 5);
                rv.Consumers.AddRange(_consumers);
                _buffers.Add(rv);
                return rv.Buffer;
            }
        }

        /// <summary>
        /// Removes consumer from the holders of the pooled buffer that is the same object as
        /// buffer; if buffer is not in the pool, nothing changes.
        /// </summary>
        internal void ReleaseBuffer(AudioStreamConsumer consumer, AudioBuffer buffer)
        {
            lock (_lock) {
                foreach (var x in _buffers) {
                    if (x.Buffer == buffer) {
                        x.Consumers.Remove(consumer);
                    }
                }
            }
        }

        /// <summary>
        /// Only the first call has an effect: it marks the multiplexer disposed, disposes every
        /// consumer and then the source stream.
        /// </summary>
        public void Dispose()
        {
            lock (_lock) {
                if (_isdisposed) {
                    return;
                }
                _isdisposed = true;
                // Iterates over a copy because disposing a consumer can reach NotifyDisposed,
                // which removes it from _consumers.
                foreach (var x in _consumers.ToList()) {
                    x.Dispose();
                }
                _stream.Dispose();
            }
        }
    }

    /// <summary>
    /// A readable view of the multiplexer's source; each instance keeps its own queue of shared
    /// chunks and its position inside the chunk it is copying.
    /// </summary>
    public class AudioStreamConsumer : AudioStream
    {
        readonly AudioStreamMultiplexer _multiplexer;
        /// <summary>
        /// Set on every consumer by whichever consumer reads zero samples from the source; a
        /// consumer still drains its queued chunks before its reads stop.
        /// </summary>
        bool _iseof;
        /// <summary>
        /// Chunks read by other consumers that this one has not started yet; other consumers fill
        /// it while holding both locks.
        /// </summary>
        readonly Queue<AudioBuffer> _bufs = new Queue<AudioBuffer>();
        AudioBuffer? _current = null;
        /// <summary>
        /// Sample offset in _current of the next sample to copy; it returns to 0 once the chunk is
        /// fully copied.
        /// </summary>
        int _current_offset = 0;
        internal AudioStreamConsumer(AudioEnv env, AudioStream stream, AudioStreamMultiplexer multiplexer) : base(env)
        {
            _multiplexer = multiplexer;
            AddSourceAudioStream(multiplexer._stream, false);
            SetPositionNs(stream.PositionNs);
        }

        /// <summary>
        /// Fills buf with up to nsamples samples copied from shared chunks. Queued chunks are taken
        /// first, and a new chunk is read from the source only when the queue is empty. A partly
        /// copied chunk carries over to the next call through _current and _current_offset. Returns
        /// fewer samples than requested only at end of stream, and 0 after disposal.
        /// </summary>
        protected override int ReadImp(AudioBuffer buf, int nsamples)
        {
            AudioStream stream;
            StreamFormat format;
            lock (_multiplexer._lock) {
                if (_multiplexer._isdisposed) {
                    return 0;
                }
                stream = _multiplexer._stream;
                format = stream.Format;
            }
            buf.Init(format, nsamples);
            int total = 0;
            int done = 0;

            while (nsamples > 0) {
                lock (_multiplexer._readlock) {
                    // A new chunk is picked only after the previous one has been fully copied.
                    if (_current==null) {
                        if (_bufs.Count > 0) {
                            _current = _bufs.Dequeue();
                        } else {
                            if (_iseof)
                            {
                                break;
                            }
                            // GetBuffer registers this consumer as a holder along with all the
                            // others, so the chunk returns to the pool only after every consumer
                            // has released it.
                            _current = _multiplexer.GetBuffer();
                            var readnsamples = stream.Read(_current, format.SampleRate / 5);
                            if (readnsamples == 0) {
                                // signal every other consumer that they have reached EOF
                                lock (_multiplexer._lock) {
                                    foreach (var x in _multiplexer._consumers) {
                                        x._iseof = true;
                                    }
                                }
                                _current = null;
                                break;
                            }
                            _current.SampleCount = readnsamples;
                            lock (_multiplexer._lock) {
                                foreach (var x in _multiplexer._consumers) {
                                    // This consumer copies from _current directly, so it does not
                                    // put the chunk in its own queue.
                                    if (x!=this) {
                                        x._bufs.Enqueue(_current);
                                    }
                                }
                            }
                        }
                    }
                }
                // The copy runs outside _readlock. The chunk cannot be reused in the meantime
                // because this consumer is still one of its holders.
                if (_current != null) {
                    // Example: with a 9600-sample chunk, _current_offset 9000 and 1000 samples
                    // still wanted, cnt is 600 and the remaining 400 come from the next chunk.
                    var cnt = Math.Min(_current.SampleCount - _current_offset, nsamples); // n to copy

                    if (format.IsFloat) {
                        // Sample counts are converted to array element offsets with the format
                        // helpers, for both the source chunk and the destination buffer.
                        int cur_srcoffset = AudioStreamUtil.ComputeFloatBufferSize(format, _current_offset);
                        int copyn = AudioStreamUtil.ComputeFloatBufferSize(format, cnt);
                        int dstoffset = AudioStreamUtil.ComputeFloatBufferSize(format, done);

                        Array.Copy(_current.FloatBuffer, cur_srcoffset, buf.FloatBuffer, dstoffset, copyn);
                    } else {     
                        int cur_srcoffset = AudioStreamUtil.ComputeByteBufferSize(format, _current_offset);
                        int copyn = AudioStreamUtil.ComputeByteBufferSize(format, cnt);
                        int dstoffset = AudioStreamUtil.ComputeByteBufferSize(format, done);

                        System.Buffer.BlockCopy(_current.ByteBuffer, cur_srcoffset, buf.ByteBuffer, dstoffset, copyn);
                    }

                    // copy VolumeLeveling
                    if (_current.VolumeLeveling != null) {
                        if (buf.VolumeLeveling == null) {
                            buf.VolumeLeveling = new VolumeLeveling();
                        }

                        foreach (var region in _current.VolumeLeveling.Regions) {
                            // Copies each volume-leveling region that touches the copied span,
                            // moving it from chunk offsets to offsets in buf. For a region at 100
                            // with 50 samples, _current_offset 120, cnt 200 and done 0: left is
                            // -20, the count becomes min(30, 200) = 30, and the new offset is 0.
                            if (region.OffsetSamples+region.CountSamples >= _current_offset && region.OffsetSamples < _current_offset + cnt) {
                                var nr = region;
                                var left = region.OffsetSamples-_current_offset;
                                var right = Math.Min(region.CountSamples+(left<0 ? left : 0), cnt);
                                nr.OffsetSamples = done + Math.Max(0, left);
                                nr.CountSamples = right;
                                buf.VolumeLeveling.Regions.Add(nr);
                            }
                        }
                    }

                    // copy MQBData
                    if (_current.MQBData != null) {
                        if (buf.MQBData == null) {
                            // done + nsamples stays equal to the original request on every
                            // iteration, since both change by cnt, so the allocation covers the
                            // whole output.
                            buf.MQBData = MQBUtils.Alloc(done + nsamples);
                        }

                        MQBUtils.Copy(
                            _current.MQBData, _current_offset,
                            buf.MQBData, done,
                            cnt);
                    }
                    _current_offset += cnt;
                    done += cnt;
                    total += cnt;
                    nsamples -= cnt;
                    // Once the chunk is used up, it is released for this consumer and the next
                    // iteration takes a new one.
                    if (_current_offset == _current.SampleCount) {
                        _multiplexer.ReleaseBuffer(this, _current);
                        _current = null;
                        _current_offset = 0;
                    }
                }
            }

            buf.SampleCount = total;
            return total;
        }

        public override bool CanRead {
            get { return true; }
        }

        public override StreamFormat Format {
            get { return _multiplexer._stream.Format; }
        }

        public override long? DurationSamples {
            get { return _multiplexer._stream.DurationSamples; }
        }

        public override string Description {
            get { return _multiplexer._stream.Description + " -> Multiplexer "; }
        }

        /// <summary>
        /// Unregisters from the multiplexer; if this was the last consumer, that also disposes the
        /// source stream.
        /// </summary>
        public override void DisposeImp()
        {
            _multiplexer.NotifyDisposed(this);
        }
    }
}
