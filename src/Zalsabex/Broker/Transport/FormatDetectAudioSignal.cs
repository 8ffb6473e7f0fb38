/*
 * Wraps an IAudioSignal and, when the source's bit depth and sample rate are in
 * AudioFileStreamWrapper's allowed sets, reads the first sniff_seconds of audio ahead of time. It
 * runs that audio through a native flag check, and a nonzero result sets Format's Subtype to
 * StreamSubtype.MQA and its MQASampleRate to the reported rate. The frames read ahead are kept in
 * a pooled ByteBuffer and handed out first by Read, before any further reads go to the backing
 * signal. Seek and Dispose drop that buffer. _lock guards the buffer fields shared by
 * FramePosition, Read, Seek and Dispose.
 */
using System;
using System.Linq;
using Base;
using Zalsabex.Audio;
using System.Runtime.InteropServices;

namespace Zalsabex.Broker.Transport
{
    public class FormatDetectAudioSignal : IAudioSignal
    {
        private readonly IAudioSignal _backing;
        private readonly object _lock;
        private StreamFormat _format;

        /// <summary>
        /// Pooled copy of the frames read ahead in the constructor; it stays null when the format
        /// was not sniffed, so every call then goes straight to the backing signal.
        /// </summary>
        private ByteBuffer _initialbuf;
        /// <summary>
        /// Next unread frame within _initialbuf; it counts up to _initialbuf_framecount, and the
        /// buffer is released when the two become equal.
        /// </summary>
        private int _initialbuf_frameoff;
        private int _initialbuf_framecount;

        /// <summary>
        /// The accessors discard handlers, so subscribing here never delivers Info callbacks.
        /// </summary>
        public event IAudioSignal_InfoDelegate Info { add { } remove { } }

        /// <summary>
        /// Takes 32-bit interleaved samples, channel count and frame count; the constructor treats
        /// a nonzero return as a detection and keeps out_orfs as the rate.
        /// </summary>
        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
        public extern static int zalsabex_dsp_flags(int[] samples, int channels, int nsamples, out int out_orfs);

        public FormatDetectAudioSignal(IAudioSignal backing, double sniff_seconds = 2)
        {
            _lock = new object();
            _backing = backing;
            _format = _backing.Format.Clone();
            if (AudioFileStreamWrapper.AllowedBitsPerSample.Contains(_format.BitsPerSample) &&
                AudioFileStreamWrapper.AllowedSampleRate.Contains(_format.SampleRate))
            {
                // Frames to read ahead, for example 44100 Hz times the default 2 seconds gives
                // 88200 frames.
                var inbufsamp = (int)((double)_format.SampleRate * sniff_seconds);
                _initialbuf = Base.ByteBuffer.Get(_format.ComputeByteBufferSize(inbufsamp));
                _initialbuf_framecount = _backing.Read(_initialbuf.Data, 0, inbufsamp);

                // Sniffing needs more than 48 frames; with fewer, the format stays an unchanged
                // clone, but the frames read are still replayed by Read.
                if (_initialbuf_framecount > 48)
                {
                    var helper = new DspHelper(_format.BitsPerSample, _format.Channels);
                    int[] tmpbuf = null;
                    helper.EnsureDspBuf(ref tmpbuf, _initialbuf_framecount);
                    // Unpacks the packed PCM bytes into tmpbuf as 32-bit ints, the layout the
                    // native flag check takes.
                    helper.UnpackTo32(_initialbuf.Data, 0, _initialbuf_framecount, tmpbuf, 0, true);

                    int orfs;
                    bool is_mqa = zalsabex_dsp_flags(tmpbuf, _format.Channels, _initialbuf_framecount, out orfs) != 0;
                    if (is_mqa)
                    {
                        _format.Subtype = StreamSubtype.MQA;
                        _format.MQASampleRate = orfs;
                    }
                }
            }
        }

        public bool CanSeek
        {
            get { return _backing.CanSeek; }
        }

        public long FramePosition
        {
            get
            {
                lock (_lock)
                {
                    // While read-ahead frames remain, position is the offset inside them, because
                    // the backing signal has already advanced past them.
                    if (_initialbuf != null) return _initialbuf_frameoff;
                    return _backing.FramePosition;
                }
            }
        }

        public long? FrameCount
        {
            get
            {
                return _backing.FrameCount;
            }
        }

        public StreamFormat Format
        {
            get { return _format; }
        }

        public void Seek(long whichframe)
        {
            lock (_lock)
            {
                // Seeking invalidates the read-ahead frames, so they are released before the
                // backing signal seeks; the backing call runs outside the lock.
                if (_initialbuf != null)
                {
                    _initialbuf.Release();
                    _initialbuf = null;
                    _initialbuf_frameoff = _initialbuf_framecount = 0;
                }
            }
            _backing.Seek(whichframe);
        }

        public int Read(byte[] buffer, int offset, int frames)
        {
            int retval = 0;
            lock (_lock)
            {
                if (_initialbuf != null)
                {
                    // For example, with 88200 buffered frames, 88000 consumed and 500 requested,
                    // 200 frames come from the buffer and the buffer is then released.
                    int readframes = Math.Min(frames, _initialbuf_framecount - _initialbuf_frameoff);
                    int readlen = _format.ComputeByteBufferSize(readframes);

                    int offset2 = _format.ComputeByteBufferSize(_initialbuf_frameoff);
                    Buffer.BlockCopy(_initialbuf.Data, offset2, buffer, offset, readlen);
                    offset += readlen;
                    frames -= readframes;
                    _initialbuf_frameoff += readframes;
                    if (_initialbuf_frameoff == _initialbuf_framecount)
                    {
                        _initialbuf.Release();
                        _initialbuf = null;
                        _initialbuf_framecount = _initialbuf_frameoff = 0;
                    }
                    // If the buffer covered the whole request, the backing signal is not touched;
                    // otherwise the rest (300 frames in the example) is read from it after the
                    // lock is released and added to the count.
                    if (frames == 0)
                    {
                        return readframes;
                    }
                    retval = readframes;
                }
            }
            return retval + _backing.Read(buffer, offset, frames);
        }

        public void Dispose()
        {
            lock (_lock)
            {
                if (_initialbuf != null)
                {
                    _initialbuf.Release();
                    _initialbuf = null;
                }
            }
            _backing.Dispose();
        }
    }
}
