/*
 * Generates a sine tone or silence described by a URL: the host picks the type, and query
 * parameters set rate, channels, bit depth, frequency and duration. Without a duration the length
 * is null and the signal never ends. Seeking does nothing.
 */
using System;
using Base;

namespace Zalsabex.Audio;

public class TestAudioSignal : IAudioSignal
{
    enum TestSignalType
    {
        Sine,
        Silence
    }
    private readonly StreamFormat _format;
    private readonly long? _len;
    private readonly long _hz;
    private readonly TestSignalType _type;
    private long _framepos;

    public TestAudioSignal(string url)
    {
        var split_url = new Uri(url);

        // sample rate
        var sr = 44100;

        // channel count
        var channel_count = 2;

        // bits per sample
        var bps = 16;

        // test hz
        var hz = 220;

        int? duration_s = null;

        long? length = null;

        // Parameters without "=" are skipped and unknown keys are ignored; for "a=b=c" the value
        // is "b".
        foreach (var param in split_url.Query.TrimStart('?').Split('&'))
        {
            var k_and_v = param.Split('=');
            if (k_and_v.Length < 2)
            {
                continue;
            }
            var key = k_and_v[0];
            var val = k_and_v[1];

            switch (key)
            {
                case "hz":
                    hz = Utils.ParseInt(val);
                    break;
                case "bitspersample":
                    bps = Utils.ParseInt(val);
                    break;
                case "samplerate":
                    sr = Utils.ParseInt(val);
                    break;
                case "channels":
                    channel_count = Utils.ParseInt(val);
                    break;
                case "duration":
                    // A value such as "3s" means seconds, converted to frames after the loop so
                    // the sample rate applies whatever order the parameters come in; any other
                    // value is a frame count.
                    if (val.EndsWith('s'))
                    {
                        duration_s = Utils.ParseInt(val.TrimEnd('s'));
                    }
                    else
                    {
                        length = Utils.ParseLong(val);
                    }
                    break;
            }
        }

        if (duration_s.HasValue)
        {
            // A seconds value overrides a frame count given in the same URL.
            length = (long)duration_s.Value * sr;
        }

        _hz = hz;
        _len = length;
        _format = new StreamFormat(channel_count, bps, sr);

        switch (split_url.Host)
        {
            case "sine":
                _type = TestSignalType.Sine;
                break;
            case "silence":
                _type = TestSignalType.Silence;
                break;
            default:
                // An unknown host throws only after the query has been parsed.
                throw new InvalidOperationException();
        }
    }
    
    public bool CanSeek => false;
    public long FramePosition => _framepos;
    public long? FrameCount => _len;
   
    public void Seek(long whichframe)
    {
    }

    public int Read(byte[] buffer, int offset, int frames)
    {
        switch (_type)
        {
            case TestSignalType.Sine:
                return ReadSine(buffer, offset, frames);
            case TestSignalType.Silence:
                return ReadSilence(buffer, offset, frames);
            default:
                throw new InvalidOperationException();
        }
    }

    public int ReadSine(byte[] buffer, int offset, int frames)
    {
        var helper = new DspHelper(_format.BitsPerSample, _format.Channels);

        var dspbufsize = frames * _format.Channels;
        var dspbuf = new int[dspbufsize];
        
        // With a null length the lifted comparison is false, so no clamp applies.
        if(_framepos + frames > _len)
        {
            frames = (int)(_len - _framepos);
        }

        for(var x = 0; x < frames; ++x)
        {
            // Phase comes from the absolute frame position, so the wave continues across reads; at
            // 220 Hz and 44100 Hz one period spans about 200.5 frames. Every channel gets the same
            // full-scale 32-bit value, which RepackFrom32 then narrows to the output format.
            var w = (int) (Math.Sin((double)_framepos / _format.SampleRate * _hz * 2 * Math.PI) * Int32.MaxValue);
            for(var chan = 0; chan < _format.Channels; ++chan)
            {
                dspbuf[x * _format.Channels + chan] = w;
            }
            _framepos++;
        }
        
        helper.RepackFrom32(dspbuf, buffer, offset, frames);
        return frames; 
    }

    public unsafe int ReadSilence(byte[] buffer, int offset, int frames)
    {
        if(_framepos + frames > _len)
        {
            frames = (int)(_len - _framepos);
        }

        unsafe
        {
            fixed (byte* buf_ptr = buffer)
            {
                var dst = buf_ptr + offset;
                // The byte count uses whole bytes per sample, so 16-bit stereo gives four bytes
                // per frame.
                var byte_count = frames * _format.Channels * (_format.BitsPerSample / 8);
                for (var i = 0; i < byte_count; i++)
                {
                    dst[i] = 0;
                }
            }
        }

        _framepos += frames;
        return frames;
    }

    public StreamFormat Format => _format;
    public event IAudioSignal_InfoDelegate Info { add { } remove { } }
    public void Dispose() { }
}
