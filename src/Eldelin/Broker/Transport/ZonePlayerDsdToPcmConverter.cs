/*
 * Presents a DSD source as a PCM frame reader. It turns the requested PCM frame count into a DSD
 * frame count, reads that many DSD bytes from the callback, and converts them with
 * DsdToPcmConverter into 32-bit samples. Those samples are packed as 24-bit PCM into the caller's
 * buffer. Dispose releases the converter.
 */
using System;
using Eldelin.Audio;
using Zalsabex.Audio;
using Zalsabex.Broker.Transport;

namespace Eldelin.Broker.Transport
{
    public class ZonePlayerDsdToPcmConverter : IDisposable
    {
        readonly DsdToPcmConverter _conv;
        readonly ZonePlayerReadFramesDelegate _Read;
        readonly int _channels;
        readonly int _dsd_samplerate;

        byte[] _dsdbuf;
        int[] _pcmbuf;

        public ZonePlayerDsdToPcmConverter (ZonePlayerReadFramesDelegate cb, int channels, int dsd_samplerate)
        {
            _Read = cb;
            _channels = channels;
            _dsd_samplerate = dsd_samplerate;
            _conv = new DsdToPcmConverter (channels, dsd_samplerate, DsdToPcmConverter.GetPcmSampleRate (dsd_samplerate));
        }

        public int PcmSampleRate
        {
            get
            {
                // Derived from the DSD rate in the same way as the rate given to the converter in
                // the constructor.
                return DsdToPcmConverter.GetPcmSampleRate (_dsd_samplerate);
            }
        }

        public int ReadFrames (byte[] buf, int off, int pcm_framecount, long stream_frame)
        {
            int dsd_framecount = _conv.GetDsdFrameCount (pcm_framecount);
            if (_dsdbuf == null || (dsd_framecount * _channels > _dsdbuf.Length))
            {
                // One byte per channel per DSD frame; the buffer is reallocated only when a larger
                // request arrives.
                _dsdbuf = new byte[dsd_framecount * _channels];
            }

            // The PCM stream position is scaled by the decimation factor to address the DSD
            // source.
            dsd_framecount = _Read (_dsdbuf, 0, dsd_framecount, stream_frame * _conv.Decimation);
            // A zero or negative count from the callback is returned unchanged, without any
            // conversion.
            if (dsd_framecount <= 0)
                return dsd_framecount;
            // Recomputes the PCM count from the DSD frames actually read, so a short read yields
            // fewer PCM frames.
            pcm_framecount = _conv.GetPcmFrameCount (dsd_framecount);

            var writer = new DspHelper (24, _channels);

            writer.EnsureDspBuf (ref _pcmbuf, pcm_framecount);
            _conv.Convert (_dsdbuf, dsd_framecount, _pcmbuf, pcm_framecount);
            writer.RepackFrom32 (_pcmbuf, buf, off, pcm_framecount);

            return pcm_framecount;
        }

        public void Dispose ()
        {
            _conv.Dispose ();
        }
    }
}
