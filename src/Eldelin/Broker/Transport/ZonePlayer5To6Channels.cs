/*
 * Widens interleaved five-channel frames to six channels. Each ReadFrames call pulls frames from
 * the read callback into a scratch buffer, then re-lays them into the caller's buffer using the
 * two formats fixed by the constructor.
 */
using Eldelin.Audio;
using Zalsabex.Audio;
using Zalsabex.Broker.Transport;

namespace Eldelin.Broker.Transport
{
    public class ZonePlayer5To6Channels
    {
        public ZonePlayer5To6Channels(StreamFormat format, ZonePlayerReadFramesDelegate cb)
        {
            _informat = format;
            // Only the channel count changes, so input and output samples have the same byte
            // width, and the copy loop can step through both with one sample size.
            _outformat = new StreamFormat(6, format.BitsPerSample, format.SampleRate);
            _Read = cb;
        }

        /// <summary>
        /// Input is read at the same offset so both buffers share their index arithmetic; buf must
        /// hold off plus count output frames.
        /// </summary>
        public int ReadFrames(byte[] buf, int off, int framecount, long stream_frame)
        {
            // allocate room for our input signal
            var inbuf = new byte[off + _informat.BytesPerFrame * framecount];
            // call it
            var count = _Read(inbuf, off, framecount, stream_frame);

            // loop over output
            if(_informat.BitsPerSample == 1)
            {
                // testing for raat -- overcome the 2->6 stereo swap problem by inserting a 0 byte between channels
                for (var i = 0; i < count; i++)
                {
                    // copy the l/r channel, bit 1..16
                    buf[off + i * _outformat.BytesPerFrame + 0] = inbuf[off + i * _informat.BytesPerFrame + 0];
                    buf[off + i * _outformat.BytesPerFrame + 1] = inbuf[off + i * _informat.BytesPerFrame + 1];
                    buf[off + i * _outformat.BytesPerFrame + 2] = inbuf[off + i * _informat.BytesPerFrame + 2];
                    // With one bit per sample, five input bytes become six, and a fixed filler
                    // byte goes after the first three.
                    buf[off + i * _outformat.BytesPerFrame + 3] = 0x69; // write crap after the l/r channel in the extra bytes
                    buf[off + i * _outformat.BytesPerFrame + 4] = inbuf[off + i * _informat.BytesPerFrame + 3];
                    buf[off + i * _outformat.BytesPerFrame + 5] = inbuf[off + i * _informat.BytesPerFrame + 4];
                }
            }
            else
            {
                for(var i = 0; i < count; i++)
                {
                    // For 16-bit samples, input frames are 10 bytes and output frames are 12. At
                    // i=1, output bytes 18-19 get zero and bytes 20-21 take input bytes 16-17.
                    for (var j = 0; j < _outformat.BytesPerSample; j++)
                    {
                        buf[off + i * _outformat.BytesPerFrame + 0 + j] = inbuf[off + i * _informat.BytesPerFrame + 0 + j]; // first left
                        buf[off + i * _outformat.BytesPerFrame + _outformat.BytesPerSample + j] = inbuf[off + i * _informat.BytesPerFrame + _informat.BytesPerSample + j]; // first right
                        buf[off + i * _outformat.BytesPerFrame + 2 * _outformat.BytesPerSample + j] = inbuf[off + i * _informat.BytesPerFrame + 2 * _informat.BytesPerSample + j]; // center
                        // Input channels 0-2 keep their slots, slot 3 is written as silence, and
                        // input channels 3-4 move up to slots 4-5.
                        buf[off + i * _outformat.BytesPerFrame + 3 * _outformat.BytesPerSample + j] = 0; // lfe
                        buf[off + i * _outformat.BytesPerFrame + 4 * _outformat.BytesPerSample + j] = inbuf[off + i * _informat.BytesPerFrame + 3 * _informat.BytesPerSample + j]; // rear left
                        buf[off + i * _outformat.BytesPerFrame + 5 * _outformat.BytesPerSample + j] = inbuf[off + i * _informat.BytesPerFrame + 4 * _informat.BytesPerSample + j]; // rear right
                    }
                }
            }

            // Returns the callback's count rather than framecount, because only that many frames
            // were converted.
            return count;
        }

        private readonly ZonePlayerReadFramesDelegate _Read;

        readonly StreamFormat _informat;
        readonly StreamFormat _outformat;
    }

}
