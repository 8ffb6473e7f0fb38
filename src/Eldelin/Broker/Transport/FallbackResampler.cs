/*
 * Resamples stereo PCM from a given source rate to 44.1 kHz output. Each call maps the output
 * position and count into source frames, reads them, and unpacks them to 32-bit samples. It
 * prepends the last four frames kept from the previous call, then interpolates with a four-point
 * Catmull-Rom cubic. State carried between calls is the fractional read position _srcrspos and the
 * history in _lastsamples, so calls are expected to follow one another in stream order.
 */
using System;
using Eldelin.Audio;
using Zalsabex.Audio;
using Zalsabex.Broker.Transport;

namespace Eldelin.Broker.Transport
{
    public class FallbackResampler
    {
        readonly ZonePlayerReadFramesDelegate _ReadFrames;
        readonly int _bytesperframe;
        readonly int _samplerate;
        int[] _underlying_dspbuf;
        int[] _output_dspbuf;
        double _srcrspos = 0;
        double _srcrsstride;
        DspHelper _helper;
        int[] _lastsamples = new int[8];

        public FallbackResampler (ZonePlayerReadFramesDelegate cb, int samplerate, int bitspersample)
        {
            _ReadFrames = cb;
            _samplerate = samplerate;
            _helper = new DspHelper (bitspersample, 2);
            _bytesperframe = 2 * bitspersample / 8;
            // Source frames consumed per output frame; for example, 48000 Hz gives about 1.088.
            _srcrsstride = samplerate / 44100.0;
        }

        public int ReadFrames (byte[] buf, int off, int frames, long streamframe)
        {
            // Maps the output position into the source; for example, output frame 44100 at 48000
            // Hz becomes source frame 48000.
            int underlyingframe = (int)Math.Floor ((double)streamframe * (double)_samplerate / 44100.0);
            // For example, 1024 output frames at 48000 Hz need floor(1114.55) = 1114 source
            // frames.
            int underlyingframecount = (int)Math.Floor ((double)frames * (double)_samplerate / 44100.0);
            var underlyingbuf = new byte[underlyingframecount * _bytesperframe];

            int output_framecount;

            int readframes = _ReadFrames (underlyingbuf, 0, underlyingframecount, underlyingframe);
            // On a short read the output count is scaled back; for example, 557 frames read at
            // 48000 Hz give floor(511.76) = 511.
            if (readframes == underlyingframecount)
                output_framecount = frames;
            else
                output_framecount = (int)Math.Floor (readframes * 44100.0 / _samplerate);

            // Returns before any resampler state changes when nothing can be produced.
            if (output_framecount == 0)
            {
                return 0;
            }

            // Four extra frames leave room for the history that is placed at the start of the
            // buffer.
            _helper.EnsureDspBuf (ref _underlying_dspbuf, underlyingframecount + 4);
            _helper.EnsureDspBuf (ref _output_dspbuf, output_framecount);

            _helper.UnpackTo32 (underlyingbuf, 0, underlyingframecount, _underlying_dspbuf, 4, true);

            // Writes the saved 8 ints, which are 4 stereo frames, into the head of the buffer,
            // then saves the final 8 ints of the buffer as history for the next call.
            for (int i = 0; i < 8; i++)
            {
                _underlying_dspbuf[i] = _lastsamples[i];
                if (_underlying_dspbuf.Length > 8)
                {
                    _lastsamples[i] = _underlying_dspbuf[_underlying_dspbuf.Length - 8 + i];
                }
            }

            Resample (_underlying_dspbuf, _output_dspbuf, output_framecount);

            _helper.RepackFrom32 (_output_dspbuf, buf, off, output_framecount);
            return output_framecount;
        }

        /// <summary>
        /// For each output frame, interpolates between source frames s and s+1 using frames s-1
        /// through s+2 and the fractional part of the position, for left and then right, and writes
        /// interleaved 24-bit dithered values.
        /// </summary>
        void Resample (int[] input_dspbuf, int[] output_dspbuf, int output_frames)
        {
            double a, b, c, d, x, e, f, g, h,  y, w32;
            int s;
            int o = 0;
            const double wide32 = 1d / Int32.MinValue;

            // Keeps only the fractional position and adds 1, so the first s is 1 and index s-1
            // reaches the first history frame.
            _srcrspos = _srcrspos - Math.Floor (_srcrspos);
            _srcrspos += 1.0;

            s = (int)_srcrspos;

            while (true)
            {
                // Samples are scaled by 1/Int32.MinValue so their magnitudes fall within about 1.
                a = input_dspbuf[(s - 1) * 2] * wide32;
                b = input_dspbuf[(s) * 2] * wide32;
                c = input_dspbuf[(s + 1) * 2] * wide32;
                d = input_dspbuf[(s + 2) * 2] * wide32;

                var x1 = (double)(_srcrspos - Math.Floor (_srcrspos));

                x = (3 * (b - c) - a + d) / 2;
                y = 2 * c + a - (5 * b + d) / 2;
                w32 = (c - a) / 2;

                // Horner evaluation of the cubic; with x1 = 0 it returns b exactly, and with x1
                // near 1 it approaches c.
                var pcm = ((x * x1 + y) * x1 + w32) * x1 + b;

                output_dspbuf[o++] = _helper.TruncateAndDither24 (pcm);

                /*** Right Channel ***/
                e = input_dspbuf[((s - 1) * 2) + 1] * wide32;
                f = input_dspbuf[(s * 2) + 1] * wide32;
                g = input_dspbuf[((s + 1) * 2) + 1] * wide32;
                h = input_dspbuf[((s + 2) * 2) + 1] * wide32;

                x = (3 * (f - g) - e + h) / 2;
                y = 2 * g + e - (5 * f + h) / 2;
                w32 = (g - e) / 2;

                pcm = ((x * x1 + y) * x1 + w32) * x1 + f;

                output_dspbuf[o++] = _helper.TruncateAndDither24 (pcm);

                _srcrspos = _srcrspos + _srcrsstride;

                // Always produces at least one frame, which the early return in ReadFrames
                // guarantees is wanted.
                if (--output_frames == 0) break;

                s = (int)_srcrspos;
            }
        }
    }
}
