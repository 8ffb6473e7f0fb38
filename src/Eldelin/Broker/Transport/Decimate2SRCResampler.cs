/*
 * Halves the sample rate of a stereo stream. For each request it reads twice the number of output
 * frames from the callback, splits the interleaved samples into left and right arrays, and runs
 * each channel through its own Decimate2SRC FIR built from the same coefficients. The filtered
 * samples are requantised to 24 bits, interleaved again and packed as 24-bit stereo into the
 * caller's buffer. Scratch buffers only ever grow, so they are reused across calls.
 */
using Eldelin.Audio;
using Zalsabex.Audio;
using Zalsabex.Broker.Transport;

namespace Eldelin.Broker.Transport
{
    public class Decimate2SRCResampler
    {
        readonly Decimate2SRC _leftfir;
        readonly Decimate2SRC _rightfir;
        readonly ZonePlayerReadFramesDelegate _ReadFrames;
        readonly int _bitspersample;
        byte[] _srcbuf = new byte[0];
        byte[] _dstbuf = new byte[0];
        int[] _srcframes = new int[0];
        int[] _srcleftframes = new int[0];
        int[] _srcrightframes = new int[0];
        int[] _srcleftoutframes = new int[0];
        int[] _srcrightoutframes = new int[0];

        public Decimate2SRCResampler (ZonePlayerReadFramesDelegate cb, int[] coefs, int bitspersample)
        {
            _ReadFrames = cb;
            _bitspersample = bitspersample;
            _leftfir = new Decimate2SRC (coefs);
            _rightfir = new Decimate2SRC (coefs);
        }

        public int ReadFrames (byte[] buf, int off, int output_framecount, long stream_frame)
        {
            int bytesperframe = 2 * _bitspersample / 8;
            // Number of source frames to read, twice the output count; for example, 512 output
            // frames need 1024 source frames.
            int cc = output_framecount * 2;
            int bytesneeded = bytesperframe * cc;
            // A byte count for 24-bit stereo output, at 3 bytes × 2 channels = 6 per frame; for
            // example, 512 frames need 3072 bytes.
            int samplesneeded = 6 * output_framecount;

            if (_srcbuf.Length < bytesneeded)
                _srcbuf = new byte[bytesneeded];

            if (_dstbuf.Length < samplesneeded)
                _dstbuf = new byte[samplesneeded];

            // The interleaved array holds two ints per source frame, the per-channel arrays hold
            // one per source frame, and the filter outputs hold half as many.
            if (_srcframes.Length < cc * 2)
            {
                _srcframes = new int[cc * 2];
                _srcleftframes = new int[cc];
                _srcrightframes = new int[cc];
                _srcleftoutframes = new int[cc / 2];
                _srcrightoutframes = new int[cc / 2];
            }

            var reader = new DspHelper (_bitspersample, 2);
            var writer = new DspHelper (24, 2);

            // The stream position is doubled because the source is addressed in source frames.
            int actual_framecount = _ReadFrames (_srcbuf, 0, cc, stream_frame * 2);

            // An odd short read drops its last source frame from the output.
            int actual_outframecount = actual_framecount / 2;

            reader.UnpackTo32 (_srcbuf, 0, actual_framecount, _srcframes, true);

            for (int i = 0; i < actual_framecount; i++)
            {
                _srcleftframes[i] = _srcframes[i * 2];
                _srcrightframes[i] = _srcframes[i * 2 + 1];
            }

            _leftfir.FirDecim2 (_srcleftframes, _srcleftoutframes, actual_framecount);
            _rightfir.FirDecim2 (_srcrightframes, _srcrightoutframes, actual_framecount);

            Decimate2SRC.ReQuant24 (_srcleftoutframes, actual_outframecount);
            Decimate2SRC.ReQuant24 (_srcrightoutframes, actual_outframecount);

            for (int i = 0; i < actual_outframecount; i++)
            {
                _srcframes[i * 2] = _srcleftoutframes[i];
                _srcframes[i * 2 + 1] = _srcrightoutframes[i];
            }

            writer.RepackFrom32 (_srcframes, _dstbuf, 0, actual_outframecount);

            for (int i = 0; i < samplesneeded; i++)
            {
                buf[i + off] = _dstbuf[i];
            }

            // Returns output frames, which is half the number of source frames actually read.
            return actual_outframecount;
        }
    }
}
