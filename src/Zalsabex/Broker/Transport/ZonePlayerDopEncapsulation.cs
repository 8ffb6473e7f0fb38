/*
 * Performs the same two-to-one byte repacking as ZonePlayerDcsEncapsulation. The marker byte in
 * the third position of each sample alternates between two values from one output frame to the
 * next.
 */
using Zalsabex.Audio;

namespace Zalsabex.Broker.Transport
{
    public         class ZonePlayerDopEncapsulation
    {
        private readonly StreamFormat                               _format;
        private readonly ZonePlayerReadFramesDelegate               _Read;
        
        private byte[]?                                             _dsdbuf;
        /// <summary>
        /// The flag is kept across calls, so the alternation continues from one buffer into the
        /// next instead of restarting at each read.
        /// </summary>
        private bool                                                _flipper;

        public ZonePlayerDopEncapsulation(Zalsabex.Audio.StreamFormat format, ZonePlayerReadFramesDelegate cb) {
            _format     = format;
            _Read       = cb;
        }

        public int ReadFrames(byte[] buf, int off, int pcm_framecount, long stream_frame) {
            int totalnw = pcm_framecount * 2 * _format.Channels;
            if(_dsdbuf==null || _dsdbuf.Length<totalnw) { _dsdbuf = new byte[totalnw]; }
            // Two source frames are read per output frame, at a position scaled by 16, and the
            // returned source count is halved back to output frames.
            pcm_framecount = _Read(_dsdbuf, 0, pcm_framecount * 2, stream_frame * 16) / 2;
            if(_format.Channels==1) {
                for(int i = 0; i<pcm_framecount; i++) {
                    buf[off + i * 3 + 0] = _dsdbuf[i * 2 + 1];
                    buf[off + i * 3 + 1] = _dsdbuf[i * 2 + 0];
                    buf[off + i * 3 + 2] = _flipper ? (byte)0x05 : (byte)0xfa;
                    _flipper = !_flipper;
                }
            }
            else if(_format.Channels==2) {
                for(int i = 0; i<pcm_framecount; i++) {
                    buf[off + i * 6 + 0] = _dsdbuf[i * 4 + 2];
                    buf[off + i * 6 + 1] = _dsdbuf[i * 4 + 0];
                    // Both channels of one frame carry the same marker, and the flag toggles once
                    // per frame: starting false, frames 0, 1 and 2 get 0xfa, 0x05 and 0xfa.
                    buf[off + i * 6 + 2] = _flipper ? (byte)0x05 : (byte)0xfa;
                    buf[off + i * 6 + 3] = _dsdbuf[i * 4 + 3];
                    buf[off + i * 6 + 4] = _dsdbuf[i * 4 + 1];
                    buf[off + i * 6 + 5] = _flipper ? (byte)0x05 : (byte)0xfa;
                    _flipper = !_flipper;
                }
            }
            return pcm_framecount;
        }
    }
}
