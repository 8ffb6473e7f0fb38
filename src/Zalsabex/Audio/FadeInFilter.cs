/*
 * Applies a quarter-sine fade-in over the first _time seconds of the wrapped signal, measured by
 * frame position. Everything after that point passes through unchanged. Each frame in the fade
 * region is unpacked, scaled and packed back in place.
 */
using System;

namespace Zalsabex.Audio;

public class FadeInFilter : IAudioSignal
{
    private double _time;
    private IAudioSignal _signal;
    
    public FadeInFilter(IAudioSignal signal, double time)
    {
        ArgumentNullException.ThrowIfNull(signal, nameof(signal));

        _signal = signal;
        _time = time;
        _signal.Info += ev_info;
    }

    public event IAudioSignal_InfoDelegate Info;

    private void ev_info(IAudioSignal sig, string name, string value)
    {
        if(Info != null)
            Info(this, name, value);
    }

    public bool CanSeek => _signal.CanSeek;
    public long FramePosition => _signal.FramePosition;
    public long? FrameCount => _signal.FrameCount;

    public void Seek(long whichframe)
    {
        _signal.Seek(whichframe);
    }

    public int Read(byte[] buffer, int offset, int frames)
    {
        var fadesamples = (int)(_time * Format.SampleRate);
        var fpos = FramePosition;
        // The check uses the position before the read, so seeking back into the first _time
        // seconds fades again.
        if(fpos < fadesamples)
        {
            var read = _signal.Read(buffer, offset, frames);
            var chan = new int[Format.Channels];
            for(var x = 0; x < read; ++x)
            {
                Format.GetFrame(buffer, offset, x, chan);
                // Progress is clamped at 1 for frames past the fade end within the same read; at
                // 44100 Hz and 0.5 s, frame 11025 of 22050 is scaled by sin(π/4) ≈ 0.707.
                var howmuch = Math.Min(1.0, (double) (fpos + x) / fadesamples);
                var mul = _FadeFunction(howmuch);
                for(var y = 0; y < Format.Channels; ++y)
                {
                    chan[y] = (int) (mul * chan[y]);
                }

                Format.SetFrame(buffer, offset, x, chan);
            }
            return read;
        }
        return _signal.Read(buffer, offset, frames);
    }

    private double _FadeFunction(double howmuch)
    {
        return Math.Sin(howmuch * Math.PI/2);
    }

    public StreamFormat Format => _signal.Format;

    public void Dispose()
    { 
        _signal.Info -= ev_info;
        _signal.Dispose();
    }
}
