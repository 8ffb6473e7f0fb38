using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Zalsabex.Audio
{
    /// <summary>
    /// Reads its backing signal ahead on a background thread into a bounded buffer: the reader fills
    /// up to the high mark, then rests until reads have drained the buffer below the low mark. Read
    /// takes frames from the buffer in order and blocks until there are some or the backing has
    /// ended. When the reader starts at construction, and after a seek while it runs, the next read
    /// waits until the low mark is reached (prebuffer).
    /// A failure of the backing is raised by the read that reaches it: LoggedOutException and
    /// CorruptMediaException as they are, anything else wrapped in BufferedReadException.
    /// </summary>
    public class BufferedAudioSignal : IAudioSignal
    {
        const int ChunkFrames = 4096;

        sealed class Chunk
        {
            public byte[] Data;
            public int Frames;
            public int FrameOffset;
        }

        readonly IAudioSignal _backing;
        readonly StreamFormat _format;
        readonly string _tag;
        readonly int _lowframes;
        readonly int _highframes;
        readonly object _lock = new object();
        readonly Queue<Chunk> _chunks = new Queue<Chunk>();

        Thread _thread;
        int _count;            // frames in _chunks
        bool _resting;         // filled to the high mark; waits for the low mark
        bool _prebuffering;    // the next read waits for the low mark
        bool _eof;
        Exception _error;
        bool _disposed;
        long _position;
        long? _seekto;         // handed to the reader, which seeks the backing
        int _generation;       // changes on each seek, so a chunk read before it is dropped
        int _lastpercent = -1;

        public BufferedAudioSignal(IAudioSignal backing, int lowms, int highms) : this(null, backing, lowms, highms, true)
        {
        }

        protected BufferedAudioSignal(string tag, IAudioSignal backing, int lowms, int highms, bool startbuffering)
        {
            _tag = tag;
            _backing = backing;
            _format = backing.Format;
            _highframes = (int)Math.Max(1, _format.MsToSamples(highms));
            _lowframes = (int)Math.Min(_highframes, Math.Max(1, _format.MsToSamples(lowms)));
            _position = backing.FramePosition;
            if (startbuffering)
            {
                lock (_lock)
                    _StartLocked(true);
            }
        }

        public StreamFormat Format => _format;

        public virtual bool CanSeek => false;

        public long FramePosition
        {
            get { lock (_lock) return _position; }
        }

        public long? FrameCount => _backing.FrameCount;

        public event IAudioSignal_InfoDelegate Info
        {
            add { _backing.Info += value; }
            remove { _backing.Info -= value; }
        }

        public virtual void Seek(long whichframe)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Drops what is buffered and has the reader continue from whichframe. While the reader
        /// runs, the next read waits for the prebuffer again.
        /// </summary>
        protected void SeekBuffered(long whichframe)
        {
            lock (_lock)
            {
                if (_disposed)
                    throw new ObjectDisposedException("BufferedAudioSignal");
                _chunks.Clear();
                _count = 0;
                _resting = false;
                _eof = false;
                _error = null;
                _seekto = whichframe;
                _position = whichframe;
                _generation++;
                if (_thread != null)
                {
                    _prebuffering = true;
                    _lastpercent = -1;
                }
                Monitor.PulseAll(_lock);
            }
        }

        /// <summary>
        /// Called on the reader thread while a read waits for the prebuffer, with how full it is
        /// (0 to 100), each time that changes.
        /// </summary>
        protected virtual void OnPrebufferPercent(int percent)
        {
        }

        public int Read(byte[] buffer, int offset, int frames)
        {
            if (frames == 0)
                return 0;
            int bpf = _format.BytesPerFrame;
            lock (_lock)
            {
                _StartLocked(false);
                while (!(_count > 0 && (!_prebuffering || _count >= _lowframes || _eof || _error != null)))
                {
                    if (_disposed)
                        throw new ObjectDisposedException("BufferedAudioSignal");
                    if (_count == 0 && _error != null)
                    {
                        if (_error is LoggedOutException || _error is CorruptMediaException)
                            ExceptionDispatchInfo.Capture(_error).Throw();
                        throw new BufferedReadException(_error);
                    }
                    if (_count == 0 && _eof)
                        return 0;
                    Monitor.Wait(_lock);
                }
                _prebuffering = false;

                int copied = 0;
                while (copied < frames && _chunks.Count > 0)
                {
                    Chunk c = _chunks.Peek();
                    int n = Math.Min(frames - copied, c.Frames - c.FrameOffset);
                    Buffer.BlockCopy(c.Data, c.FrameOffset * bpf, buffer, offset + copied * bpf, n * bpf);
                    c.FrameOffset += n;
                    copied += n;
                    if (c.FrameOffset == c.Frames)
                        _chunks.Dequeue();
                }
                _count -= copied;
                _position += copied;
                if (_resting && _count < _lowframes)
                {
                    _resting = false;
                    Monitor.PulseAll(_lock);
                }
                return copied;
            }
        }

        void _StartLocked(bool prebuffer)
        {
            if (_thread != null || _disposed)
                return;
            _prebuffering = prebuffer;
            _thread = new Thread(_ReaderLoop) { IsBackground = true, Name = "buffered audio signal " + _tag };
            _thread.Start();
        }

        void _ReaderLoop()
        {
            int bpf = _format.BytesPerFrame;
            while (true)
            {
                long? seekto;
                int generation;
                int want;
                lock (_lock)
                {
                    while (!_disposed && _seekto == null && (_eof || _error != null || _resting))
                        Monitor.Wait(_lock);
                    if (_disposed)
                        break;
                    seekto = _seekto;
                    _seekto = null;
                    generation = _generation;
                    want = Math.Max(1, Math.Min(ChunkFrames, _highframes - _count));
                }

                int percent = -1;
                try
                {
                    if (seekto.HasValue)
                        _backing.Seek(seekto.Value);
                    var data = new byte[want * bpf];
                    int n = _backing.Read(data, 0, want);
                    lock (_lock)
                    {
                        if (generation != _generation || _disposed)
                            continue;
                        if (n <= 0)
                            _eof = true;
                        else
                        {
                            _chunks.Enqueue(new Chunk { Data = data, Frames = n });
                            _count += n;
                            if (_count >= _highframes)
                                _resting = true;
                        }
                        if (_prebuffering)
                        {
                            int p = _eof ? 100 : (int)Math.Min(100L, _count * 100L / _lowframes);
                            if (p != _lastpercent)
                                percent = _lastpercent = p;
                        }
                        Monitor.PulseAll(_lock);
                    }
                }
                catch (Exception e)
                {
                    lock (_lock)
                    {
                        if (generation == _generation)
                            _error = e;
                        Monitor.PulseAll(_lock);
                    }
                }
                if (percent >= 0)
                    OnPrebufferPercent(percent);
            }
            _backing.Dispose();
        }

        /// <summary>
        /// Stops the reader; the backing is disposed here when no reader runs, else by the reader
        /// once its current read of the backing returns.
        /// </summary>
        public void Dispose()
        {
            lock (_lock)
            {
                if (_disposed)
                    return;
                _disposed = true;
                _chunks.Clear();
                _count = 0;
                Monitor.PulseAll(_lock);
                if (_thread != null)
                    return;
            }
            _backing.Dispose();
        }
    }
}
