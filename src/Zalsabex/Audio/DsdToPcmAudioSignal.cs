/*
 * Wraps a DSD source as a 24-bit PCM signal with the same channel count, leaving the conversion
 * and the output rate to DsdToPcmConverter. Read sizes a byte buffer at one byte per channel per
 * source frame, reads into it, and converts whatever arrived.
 */
using System;

namespace Zalsabex.Audio;

public class DsdToPcmAudioSignal : IAudioSignal
{
    private readonly IAudioSignal _backing;
    private readonly StreamFormat _format;
    private readonly DsdToPcmConverter _conv;
    private byte[] _dsdbuf;
    private int[] _pcmbuf;
    
    public DsdToPcmAudioSignal(IAudioSignal signal)
    {
        _backing = signal;
        _backing.Info += ev_info;
        _format = new StreamFormat(_backing.Format.Channels, 24, DsdToPcmConverter.GetPcmSampleRate(_backing.Format.SampleRate));
        _conv = new DsdToPcmConverter(_backing.Format.Channels, _backing.Format.SampleRate, _format.SampleRate);
    }

    public event IAudioSignal_InfoDelegate Info;
    private void ev_info(IAudioSignal sig, string name, string value)
    {
        if(Info !=null) Info(this, name, value);
    }

    public StreamFormat Format => _format;
    public bool CanSeek => _backing.CanSeek;
    /// <summary>
    /// Each source frame counts as 8 units, which are then divided by Decimation; Seek reverses the
    /// mapping, so any remainder is lost to integer division.
    /// </summary>
    public long FramePosition => _backing.FramePosition * 8 / _conv.Decimation;
    public long? FrameCount => _backing.FrameCount is {} f 
        ? f * 8 / _conv.Decimation 
        : null;

    public void Seek(long whichframe)
    {
        _backing.Seek(whichframe * _conv.Decimation / 8);
    }

    public int Read(byte[] buf, int off, int pcm_framecount)
    {
        var dsd_framecount = _conv.GetDsdFrameCount(pcm_framecount);
        // The DSD buffer only grows and is reused across calls.
        if(_dsdbuf == null || dsd_framecount * _format.Channels > _dsdbuf.Length)
        {
            _dsdbuf = new byte[dsd_framecount * _format.Channels];
        }
        dsd_framecount = _backing.Read(_dsdbuf, 0, dsd_framecount);
        
        // Zero or a negative count from the source is passed through unchanged, with nothing
        // written.
        if(dsd_framecount <= 0)
            return dsd_framecount;

        // The PCM count is recomputed from the frames actually read, so a short read yields a
        // shorter output.
        pcm_framecount = _conv.GetPcmFrameCount(dsd_framecount);

        var helper = new DspHelper(24, _format.Channels);
        helper.EnsureDspBuf(ref _pcmbuf, pcm_framecount);
        _conv.Convert(_dsdbuf, dsd_framecount, _pcmbuf, pcm_framecount);
        helper.RepackFrom32(_pcmbuf, buf, off, pcm_framecount);
        return pcm_framecount;
    }

    public void Dispose()
    {
        _conv.Dispose();
        _backing.Info -= ev_info;
        _backing.Dispose();
    }
}
