/*
 * Produces a fixed length of 16-bit stereo silence at 44100 Hz, with the length in seconds taken
 * from the part of a URL after "://".
 */
using System;

namespace Zalsabex.Audio;

public class SilenceAudioSignal : IAudioSignal
{
    public SilenceAudioSignal(string url) : this(_GetLength(url))
    {
    }

    private static int _GetLength(string url)
    {
        var p = url.Trim().Split(_urlseparator, StringSplitOptions.None);
        if (p.Length != 2)
        {
            return 5;
        }

        return int.TryParse(p[1], out var len) ? len : 5;
    }

    private static readonly string[] _urlseparator = { "://" };
    private readonly StreamFormat _format = new(2, 16, 44100);
    private long _len;
    private long _framepos = 0;

    private SilenceAudioSignal(int len)
    {
        // Seconds become frames, so 10 s is 441000 frames.
        _len = len * _format.SampleRate;
    }

    public bool CanSeek => true;
    public long FramePosition => _framepos;
    public long? FrameCount => _len;

    public void Seek(long whichframe)
    {
        // Seeks outside the signal are clamped to its start or end.
        _framepos = Math.Max(0, Math.Min(_len, whichframe));
    }

    public int Read(byte[] buffer, int offset, int frames)
    {
        if (_framepos + frames > _len)
        {
            frames = (int)(_len - _framepos);
        }
        
        unsafe
        {
            fixed (byte* buf_ptr = buffer)
            {
                // A 16-bit stereo frame is four bytes, so one int is zeroed per frame.
                var i32 = (int*)(buf_ptr + offset);
                for (var i = 0; i < frames; i++)
                {
                    i32[i] = 0;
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
