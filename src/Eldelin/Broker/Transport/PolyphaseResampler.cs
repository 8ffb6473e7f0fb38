/*
 * Converts audio from one sample rate to another through a native polyphase filter while
 * presenting a pull-style frame reader. Each ReadFrames call refills an internal output block when
 * it is used up. To refill, it asks the callback for up to one block of input, turns the samples
 * into doubles, resamples them natively and packs the result as dithered 24-bit samples. Output
 * left over is served from that block on later calls. One lock serialises reads and disposal of
 * the native handle.
 */
using System;
using System.Runtime.InteropServices;
using Eldelin.Audio;
using Zalsabex.Audio;
using Zalsabex.Broker.Transport;

namespace Eldelin.Broker.Transport
{
    public class PolyphaseResampler : IDisposable
    {
        private readonly IntPtr _imp;
        private readonly int _input_rate;
        private readonly int _output_rate;
        private readonly int _channels;
        private readonly ZonePlayerReadFramesDelegate _cb;
        private bool _isdisposed;

        /// <summary>
        /// Block length in input frames, so each refill pulls about 200 ms of audio; at 44100 Hz
        /// that is 8820 frames.
        /// </summary>
        private readonly int BLOCK_SIZE /* input_rate / 5 */;

        /// <summary>
        /// Output buffers grow as the native needed-output count requires and are never shrunk; the
        /// byte form holds 3 bytes per sample.
        /// </summary>
        private double[] _output_block;
        private int[] _output_block_int;
        private byte[] _output_block_byte;

        private double[] _input_block;
        private int[] _input_block_int;
        private byte[] _input_block_byte;

        /// <summary>
        /// Count of converted frames in the current output block and how many of them have already
        /// been copied out; when the two are equal, the next loop pass refills.
        /// </summary>
        private int _output_block_count;
        private int _output_block_off;
        /// <summary>
        /// Once set, later reads return 0 without calling the callback again.
        /// </summary>
        private bool _eof;

        private const string DLL = "roonmedia";

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr zalsabex_polyphase_create(int input_rate, int output_rate, int channels,
            [In, Out] double[] coefs, int coef_count);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        static extern int zalsabex_polyphase_convert(IntPtr self,
            [In, Out] double[] input, [In, Out] double[] output,
            int input_samples, int output_samples);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        static extern int zalsabex_polyphase_needed_out_count(IntPtr self, int inCount);

        [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)]
        static extern void zalsabex_polyphase_destroy(IntPtr self);

        DspHelper _input_dsphelper, _output_dsphelper;

        public PolyphaseResampler(int input_rate, int output_rate, int bitspersample,
                                  int channels, double[] coefs, ZonePlayerReadFramesDelegate cb)
        {
            _input_rate = input_rate;
            _cb         = cb;
            _input_dsphelper = new DspHelper(bitspersample, channels);
            // Output is always 24-bit, whatever the input depth.
            _output_dsphelper = new DspHelper(24, channels);
            _output_rate = output_rate;
            _channels = channels;
            BLOCK_SIZE  = input_rate / 5;

            _input_block      = new double[channels * BLOCK_SIZE];
            _input_block_int  = new int[channels * BLOCK_SIZE];
            _input_block_byte = new byte[channels * BLOCK_SIZE * bitspersample / 8];

            // The coefficients and counts go to the native side, which owns the handle until
            // Dispose destroys it.
            _imp                    = zalsabex_polyphase_create(input_rate, output_rate, channels, coefs, coefs.Length);
        }

        public StreamFormat Format
        {
            get
            {
                return new StreamFormat(_channels, 24, _output_rate, StreamChannelLayout.Unknown, false);
            }
        }

        readonly object _lock = new object();

        public int ReadFrames(byte[] buf, int off, int frames, long stream_frame)
        {
            lock (_lock)
            {
                if (_isdisposed)
                {
                    throw new ObjectDisposedException("PolyphaseResampler");
                }

                int rv = 0;
                int out_pos = 0;

                while (frames > 0 && !_eof)
                {
                    if (_output_block_off == _output_block_count)
                    {
                        // Asks the native filter how many output frames one full input block can
                        // produce, so the output buffers are large enough before converting.
                        int needed_out = zalsabex_polyphase_needed_out_count(_imp, BLOCK_SIZE);
                        if (_output_block == null || _output_block.Length < needed_out * _channels)
                        {
                            _output_block = new double[needed_out * _channels];
                            _output_block_int = new int[needed_out * _channels];
                            _output_block_byte = new byte[needed_out * _channels * 3];
                        }

                        // Maps the requested output frame position to the input timeline by the
                        // rate ratio; for example, stream_frame 88200 with output 88200 Hz and
                        // input 44100 Hz gives input frame 44100.
                        long input_frame = (long)(((double)stream_frame / (double)_output_rate) * _input_rate);
                        int runs = _cb(_input_block_byte, 0, BLOCK_SIZE, input_frame);
                        // A zero result from the callback ends the stream, and any frames already
                        // copied in this call are still returned.
                        if (runs == 0)
                        {
                            _eof = true;
                            break;

                        }
                        _input_dsphelper.UnpackTo32(_input_block_byte, 0, runs, _input_block_int, 0, true);
                        for (int i = 0; i < runs * _channels; i++)
                        {
                            // Scales each 32-bit sample by the largest positive int, so full-scale
                            // input lands near the range -1.0 to 1.0 that the filter receives.
                            _input_block[i] = ((double)_input_block_int[i]) / ((double)0x7FFFFFFF);
                        }

                        // Only the frames the callback actually delivered are converted, and the
                        // returned count sets how many output frames are valid.
                        int rv2 = zalsabex_polyphase_convert(_imp, _input_block, _output_block, runs, needed_out);
                        for (int i = 0; i < rv2 * _channels; i++)
                        {
                            _output_block_int[i] = _output_dsphelper.TruncateAndDither24(_output_block[i]);
                        }
                        _output_dsphelper.Repack32To24(_output_block_int, _output_block_byte, 0, rv2);

                        _output_block_off = 0;
                        _output_block_count = rv2;
                    }
                    else
                    {
                        // copy
                        int n = Math.Min(frames, _output_block_count - _output_block_off);

                        // Offsets count frames times 3 bytes times channels; for stereo one frame
                        // is 6 bytes.
                        Buffer.BlockCopy(_output_block_byte, _output_block_off * 3 * _channels, buf, off + out_pos * 3 * _channels, 3 * _channels * n);
                        frames -= n;
                        rv += n;
                        out_pos += n;
                        _output_block_off += n;

                    }
                }

                // May be fewer than requested when the input ends.
                return rv;
            }
        }


        public void Dispose()
        {
            lock (_lock)
            {
                if (_isdisposed)
                {
                    return;
                }
                // Setting the flag under the lock makes repeated Dispose calls, including the one
                // from the finaliser, destroy the native handle only once.
                _isdisposed = true;
                zalsabex_polyphase_destroy(_imp);
            }
        }

        ~PolyphaseResampler()
        {
            Dispose();
        }
    }
}
