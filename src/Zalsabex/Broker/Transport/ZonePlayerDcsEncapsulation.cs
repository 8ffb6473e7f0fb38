/*
 * Repacks source data with one byte per channel per frame into three-byte samples. Each output
 * frame takes two source frames, and a constant byte goes in the third position of each sample.
 */
using Zalsabex.Audio;

namespace Zalsabex.Broker.Transport
{
    public class ZonePlayerDcsEncapsulation
    {
        private readonly StreamFormat                                           _format;
        private readonly ZonePlayerReadFramesDelegate                           _Read;

        private byte[]?                                                         _dsdbuf;
        
        public ZonePlayerDcsEncapsulation(Zalsabex.Audio.StreamFormat format, ZonePlayerReadFramesDelegate cb) {
            _format     = format;
            _Read       = cb;
        }

        public int ReadFrames(byte[] buf, int off, int pcm_framecount, long stream_frame) {
            int totalnw = pcm_framecount * 2 * _format.Channels;
            // The scratch buffer only grows and is reused across calls. It holds two source frames
            // per output frame, e.g. 100 stereo frames need 100*2*2 = 400 bytes.
            if(_dsdbuf==null || _dsdbuf.Length<totalnw) { _dsdbuf = new byte[totalnw]; }
            // The count is doubled and the position is scaled by 16, so output frame 10 reads from
            // source position 160. The returned count is halved back, and an odd trailing source
            // frame is dropped.
            pcm_framecount = _Read(_dsdbuf, 0, pcm_framecount * 2, stream_frame * 16) / 2;
            if(_format.Channels==1) {
                for(int i = 0; i<pcm_framecount; i++) {
                    buf[off + i * 3 + 0] = _dsdbuf[i * 2 + 1];
                    buf[off + i * 3 + 1] = _dsdbuf[i * 2 + 0];
                    buf[off + i * 3 + 2] = 0xaa;
                }
            }
            else if(_format.Channels==2) {
                for(int i = 0; i<pcm_framecount; i++) {
                    // The stereo source is interleaved L,R,L,R. For source bytes a,b,c,d the
                    // output is c,a,0xaa,d,b,0xaa, with the later byte of each channel first.
                    buf[off + i * 6 + 0] = _dsdbuf[i * 4 + 2];
                    buf[off + i * 6 + 1] = _dsdbuf[i * 4 + 0];
                    buf[off + i * 6 + 2] = 0xaa;
                    buf[off + i * 6 + 3] = _dsdbuf[i * 4 + 3];
                    buf[off + i * 6 + 4] = _dsdbuf[i * 4 + 1];
                    buf[off + i * 6 + 5] = 0xaa;
                }
            }
            return pcm_framecount;
        }
    }
}
