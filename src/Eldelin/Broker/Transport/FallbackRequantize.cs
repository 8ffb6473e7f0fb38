/*
 * Converts PCM between bit depths for any channel count. It reads the requested frames from the
 * callback into a scratch buffer, unpacks them to 32-bit samples and runs the gain routine for the
 * target depth at unity gain. It then repacks the samples to 16 or 24 bits straight into the
 * caller's buffer.
 */
using System;
using System.Security.Policy;
using Eldelin.Audio;
using Zalsabex.Audio;
using Zalsabex.Broker.Transport;

namespace Eldelin.Broker.Transport
{
    public class FallbackRequantize
    {
        readonly ZonePlayerReadFramesDelegate _ReadFrames;
        readonly int _from_bitspersample;
        readonly int _to_bitspersample;
        readonly int _channels;
        int[] _dspbuf;
        byte[] _extrabuf = new byte[0];

        public FallbackRequantize (ZonePlayerReadFramesDelegate cb, int from_bitspersample, int to_bitspersample, int channels = 2)
        {
            _ReadFrames = cb;
            _from_bitspersample = from_bitspersample;
            _to_bitspersample = to_bitspersample;
            _channels = channels;
        }

        public int ReadFrames (byte[] buf, int off, int frames, long stream_frame)
        {
            // Despite its name, this is the byte size of the whole request; for example, 1024
            // frames × 2 channels × 16 bits / 8 gives 4096.
            int from_bytesperframe = frames * _channels * _from_bitspersample / 8;
            if (_extrabuf.Length < from_bytesperframe)
            {
                _extrabuf = new byte[from_bytesperframe];
            }
            // The callback may return fewer frames than requested, and only that many are
            // converted and reported.
            int output_framecount = _ReadFrames (_extrabuf, 0, frames, stream_frame);

            var readHelper = new DspHelper (_from_bitspersample, _channels);
            var writeHelper = new DspHelper (_to_bitspersample, _channels);
            writeHelper.EnsureDspBuf (ref _dspbuf, output_framecount);
            readHelper.UnpackTo32 (_extrabuf, 0, output_framecount, _dspbuf, true);
            if (_to_bitspersample == 16)
            {
                readHelper.ApplyDigitalGain16 (_dspbuf, _dspbuf, output_framecount, 1f);
                writeHelper.Repack32To16 (_dspbuf, buf, off, output_framecount);
            }
            else if (_to_bitspersample == 24)
            {
                readHelper.ApplyDigitalGain24 (_dspbuf, _dspbuf, output_framecount, 1f);
                writeHelper.Repack32To24 (_dspbuf, buf, off, output_framecount);
            }
            else
            {
                // Any target depth other than 16 or 24 throws, and it does so after the source has
                // already been read.
                throw new InvalidOperationException ();
            }

            return output_framecount;
        }
    }
}
