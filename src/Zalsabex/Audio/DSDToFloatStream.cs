/*
 * Turns a 1-bit DSD stream into 64-bit float samples at the same sample rate. It pulls 200 ms
 * blocks from the backing stream and runs each one through a native low-pass filter handle. It
 * then hands the filtered block out in whatever slice sizes callers ask for. ReadImp refills the
 * block only after the previous one has been fully handed out. It also shifts any volume-leveling
 * regions from the source buffer so their offsets match the caller's buffer. DisposeImp releases
 * the native handle that the constructor created.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Zalsabex.Audio
{
    public class DSDToFloatStream : AudioStream
    {
        /// <summary>
        /// Source of raw DSD blocks; _buffer below receives each block it reads.
        /// </summary>
        readonly AudioStream  _backing;
        readonly StreamFormat _format;
        readonly AudioBuffer  _buffer;
        /// <summary>
        /// Native filter state created in the constructor and released in DisposeImp; every convert
        /// call goes through it.
        /// </summary>
        readonly IntPtr       _imp;

        /// <summary>
        /// Frames per refill, fixed at construction; _output_block holds this many frames of
        /// interleaved doubles.
        /// </summary>
        readonly int          _block_size;
        double[]              _output_block;
        /// <summary>
        /// Frames of valid filtered data in _output_block. When _output_block_off reaches this
        /// count the block is used up; both start at 0, so the first read triggers a refill.
        /// </summary>
        int                   _output_block_count;
        int                   _output_block_off;
        /// <summary>
        /// Set once the backing stream returns 0 frames; after that no further refills are tried.
        /// </summary>
        bool                  _eof = false;

        public DSDToFloatStream(AudioEnv env, AudioStream backing)
            : base(env)
        {
            // Only unfiltered 1-bit input is accepted: float input and multi-bit PCM are both
            // rejected.
            if (backing.Format.IsFloat)
                throw new ArgumentException("Can't do DSDToFloatStream on a stream that is already floating point");

            if (backing.Format.BitsPerSample != 1)
                throw new ArgumentException("Can't do DSDToFloatStream on PCM content, use PCMToFloatStream instead");

            _backing = backing;
            _format = _backing.Format.GetFloatFormat();
            _buffer = new AudioBuffer(env);
            // One fifth of the sample rate, so each block spans 200 ms; at 2822400 Hz that is
            // 564480 frames.
            _block_size = backing.Format.SampleRate / 5; // 200ms
            // 564480 = 8 × 70560 passes this check; a rate whose fifth is not a multiple of 8 is
            // refused here.
            if (_block_size % 8 != 0)
                throw new InvalidOperationException("SDM block size must be a multiple of 8");

            _output_block = new double[_block_size * _format.Channels];

            _imp = AudioStreamNative.zalsabex_dsd_lpf_create(backing.Format.SampleRate, backing.Format.Channels);

            AddSourceAudioStream(backing, true);
            // Starts this stream's position where the backing stream already is.
            SetPositionNs(backing.PositionNs);
        }

        /// <summary>
        /// Fills buf with up to nsamples frames, taken from the current filtered block and
        /// refilling it as needed. It returns fewer frames only when the source runs out, and 0
        /// once everything has been delivered.
        /// </summary>
        protected override unsafe int ReadImp(AudioBuffer buf, int nsamples)
        {
            // para_out is the write cursor in buf, counted in frames; para_ops is the value
            // returned, and both grow together.
            int para_ops = 0;
            int para_out = 0;

            buf.Init(_format, nsamples);
            buf.SampleCount = 0;
            while (nsamples > 0)
            {
                if (_output_block_off == _output_block_count && !_eof)
                {
                    // n can be smaller than _block_size near the end of the source; only n frames
                    // are filtered and counted as valid.
                    int n = _backing.Read(_buffer, _block_size);
                    if (n == 0)
                    {
                        _eof = true;
                        break;
                    }

                    Stopwatch.StartNew();
                    // Filters n frames from the raw byte buffer into _output_block, applying a +6
                    // dB gain converted to a linear factor.
                    AudioStreamNative.zalsabex_dsd_lpf_convert(_imp, _buffer.ByteBuffer, _output_block, AudioStreamUtil.DbGainToLinearGain(6), n);

                    _output_block_off = 0;
                    _output_block_count = n;
                }
                else
                {
                    // Reached only after end of stream with the block drained, so the read ends
                    // with whatever was already copied.
                    if (_output_block_off == _output_block_count)
                    {
                        break;
                    }
                    else
                    {
                        // Copies no more than the caller still wants and no more than the block
                        // still holds.
                        int n = Math.Min(nsamples, _output_block_count - _output_block_off);

                        if (_buffer.VolumeLeveling != null)
                        {
                            if (buf.VolumeLeveling == null)
                                buf.VolumeLeveling = new VolumeLeveling();
                            // Region clipping example: with the slice at block offset 100, n = 50,
                            // and a region at 90 of length 30, reg_off becomes -10. That gives
                            // count 20 at offset 0, which is then shifted by para_out into buf's
                            // coordinates.
                            long frames = n;
                            long offset = _output_block_off;
                            foreach (var region in _buffer.VolumeLeveling.Regions)
                            {
                                long reg_off = region.OffsetSamples;
                                long reg_count = region.CountSamples;

                                // Keeps regions that touch the slice being copied, including one ending
                                // exactly at its start.
                                if ((reg_off + reg_count) >= offset && reg_off < (offset + frames))
                                {
                                    reg_off -= offset;
                                    if (reg_off < 0)
                                    {
                                        reg_count += reg_off;
                                        reg_off = 0;
                                    }
                                    // Trims a region that runs past the slice so it stops at the
                                    // slice end.
                                    if (reg_count > n - reg_off)
                                        reg_count = n - reg_off;
                                    var newregion = region;
                                    newregion.OffsetSamples = (int)reg_off + para_out;
                                    newregion.CountSamples = (int)reg_count;
                                    buf.VolumeLeveling.Regions.Add(newregion);
                                }
                            }
                        }

                        // Offsets and lengths are in bytes over interleaved doubles: frames ×
                        // channels × 8.
                        Buffer.BlockCopy(_output_block, _output_block_off * _format.Channels * sizeof(double),
                                         buf.FloatBuffer, para_out * _format.Channels * sizeof(double),
                                         n * _format.Channels * sizeof(double));

                        nsamples -= n;

                        para_ops += n;
                        para_out += n;

                        _output_block_off += n;

                        buf.SampleCount += n;
                    }
                }
            }

            // Frames written into buf during this call.
            return para_ops;
        }


        public override bool CanRead               { get { return _backing.CanRead; } }
        public override StreamFormat Format        { get { return _format; } }
        /// <summary>
        /// Unchanged from the source, because this stream keeps the source sample rate.
        /// </summary>
        public override long? DurationSamples      { get { return _backing.DurationSamples; } }
        public override string Description         { get { return _backing.Description + " -> DSDToFloat64 "; } }

        public override void DisposeImp()
        {
            AudioStreamNative.zalsabex_dsd_lpf_destroy(_imp);
        }
    }
}
