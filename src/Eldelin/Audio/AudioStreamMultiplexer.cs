/*
 * Shares one source AudioStream among consumers, each created here and recorded in _consumers. A
 * pool of buffers tracks, per buffer, which consumers still hold it. GetBuffer hands out a buffer
 * no one holds and marks every current consumer as a holder, while ReleaseBuffer drops one
 * consumer from that list. When the last consumer reports disposal, or Dispose is called, the
 * remaining consumers and the source stream are disposed. Every change to these lists happens
 * under _lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Eldelin.Audio
{
    /*
     * This takes a single AudioStream and turns it into something that can be read from
     * multiple threads at once.
     */
    public class AudioStreamMultiplexer : IDisposable
    {
        readonly AudioEnv _env;
        internal readonly AudioStream _stream;
        internal bool _isdisposed;
        internal readonly object _lock = new object();

        internal readonly List<AudioStreamConsumer> _consumers = new List<AudioStreamConsumer>();

        internal readonly object _readlock = new object();

        /// <summary>
        /// Pairs a pooled buffer with the consumers that have not yet released it. An empty list
        /// means the buffer can be handed out again.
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

        internal void NotifyDisposed(AudioStreamConsumer consumer)
        {
            lock (_lock)
            {
                _consumers.Remove(consumer);
                // Removing the last consumer disposes the multiplexer and, with it, the source
                // stream.
                if (_consumers.Count == 0)
                {
                    Dispose();
                }
            }
        }

        /*
         * Creates an AudioStream that reads from the underlying stream. Multiple consumers will all
         * read the same data at the same time.
         */
        public AudioStreamConsumer CreateConsumer()
        {
            lock (_lock)
            {
                if (_isdisposed)
                {
                    throw new ObjectDisposedException("AudioStreamMultiplexer");
                }
                var consumer = new AudioStreamConsumer(_env, _stream, this);
                _consumers.Add(consumer);
                return consumer;
            }
        }

        internal AudioBuffer GetBuffer()
        {
            lock (_lock)
            {
                foreach (var buffer in _buffers)
                {
                    // Reuses the first buffer nobody holds. A consumer created after a buffer was
                    // issued is not in that buffer's list.
                    if (buffer.Consumers.Count == 0)
                    {
                        buffer.Consumers.AddRange(_consumers);
                        return buffer.Buffer;
                    }
                }
                var ret = new AudioBuffer(_env);
                // A new buffer holds a fifth of a second in the source's format, e.g. 9600 samples
                // at 48000 Hz.
                ret.Init(_stream.Format, _stream.Format.SampleRate / 5, null);
                var n = new BufferInfo()
                {
                    Buffer = ret
                };
                n.Consumers.AddRange(_consumers);
                _buffers.Add(n);
                return n.Buffer;
            }
        }

        internal void ReleaseBuffer(AudioStreamConsumer consumer, AudioBuffer buffer)
        {
            lock (_lock)
            {
                foreach (var info in _buffers)
                {
                    // Matches by reference, so two buffers with equal contents are never confused.
                    if ((object)info.Buffer == (object)buffer)
                    {
                        info.Consumers.Remove(consumer);
                    }
                }
            }
        }


        public void Dispose()
        {
            lock (_lock)
            {
                if (_isdisposed)
                    return;
                _isdisposed = true;

                // Iterates a copy so the consumer list may change while consumers are being
                // disposed.
                foreach (var consumer in _consumers.ToList())
                {
                    consumer.Dispose();
                }

                _stream.Dispose();
            }
        }
    }
}
