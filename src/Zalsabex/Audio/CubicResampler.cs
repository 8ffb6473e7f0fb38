/*
 * Converts 16-bit mono or stereo PCM to 24-bit PCM at a new sample rate using Catmull-Rom cubic
 * interpolation. Read pulls just enough source frames for the requested output, puts four frames
 * kept from the previous call in front of them, and hands the buffer to the mono or stereo
 * routine. Each routine advances the shared position _srcrspos by the source-to-output rate ratio
 * once per output frame. Read drops the integer part of that position before each call, so the
 * position stays relative to the new buffer.
 */
using System;

namespace Zalsabex.Audio;

public class CubicResampler : IAudioSignal
{
    private IAudioSignal _signal;
    private StreamFormat _format;
    /// <summary>
    /// Read position in source frames, relative to the current buffer; only its fractional part
    /// carries over between Read calls.
    /// </summary>
    private double _srcrspos;
    /// <summary>
    /// Source frames per output frame; for 44100 Hz in and 48000 Hz out it is 0.91875.
    /// </summary>
    private double _srcrsstride;
    /// <summary>
    /// Holds the last four source frames between calls; Read copies only four frame-sizes of bytes,
    /// so mono uses the first eight bytes. It starts as zeros, so the first output is interpolated
    /// against silence.
    /// </summary>
    private readonly byte[] _lastsamples = new byte[16];
    private bool _mono;
    private DspHelper _helper;

    public CubicResampler(IAudioSignal signal, int outputsr)
    {
        _signal = signal;
        _format = signal.Format.Clone();
        // Only mono or stereo with 16-bit samples is accepted; anything else throws before the
        // Info subscription is made.
        if(signal.Format.Channels > 2)
            throw new ArgumentException();
        _mono = signal.Format.Channels == 1;
        if(signal.Format.BytesPerSample != 2)
            throw new ArgumentException();
        _helper = new DspHelper(24, signal.Format.Channels);
        _format.BitsPerSample = 24;
        _format.SampleRate = outputsr;
        _srcrsstride = (double) signal.Format.SampleRate / _format.SampleRate;
        _signal.Info += ev_info;
    }

    public event IAudioSignal_InfoDelegate Info;
    private void ev_info(IAudioSignal sig, string name, string value)
    {
        if(Info != null)
            Info(this, name, value);
    }

    /// <summary>
    /// For each output frame, splits the position into integer i and fraction t and interpolates
    /// between samples i and i+1, with i-1 and i+2 as outer neighbours; inbuf must point at least
    /// one frame into valid data so index i-1 stays in range.
    /// </summary>
    public unsafe void _ResampleMono(byte* inbuf, byte* outbuf, int outlength)
    {
        var i16 = (Int16*)inbuf;
        const float K = (1.0f / 32768.0f);
        var start = (int)(_srcrspos);
        var y0 = i16[start - 1] * K;
        var y1 = i16[start] * K;
        var y2 = i16[start + 1] * K;

        for(; outlength != 0; outlength--)
        {
            var t = (float)(_srcrspos - Math.Floor(_srcrspos));
            var i = (int)(_srcrspos);
            var y3 = i16[i - 1] * K;
            y0 = i16[i] * K;
            y1 = i16[i + 1] * K;
            y2 = i16[i + 2] * K;
            // Catmull-Rom coefficients with y3 as the previous sample, y0 and y1 as the pair being
            // interpolated and y2 as the next; y3=0, y0=0, y1=1, y2=1 at t=0.5 give a0=-1, a1=1.5,
            // a2=0.5 and a result of 0.5.
            var _a0 = (3.0f * (y0 - y1) - y3 + y2) / 2.0f;
            var _a1 = 2.0f*y1 + y3 - (5.0f*y0 + y2) / 2.0f;
            var _a2 = (y1 - y3) / 2.0f;
            var _mu1 = ((_a0 * t + _a1) * t + _a2) * t;
            var _mu2 = ((_mu1 + y0) );
            // The helper's result is shifted right by 8 and its low three bytes are written least
            // significant first, three bytes per sample.
            var o = _helper.TruncateAndDither24(_mu2) >> 8;
            *outbuf++ = (byte) (o & 0xFF);
            *outbuf++ = (byte) ((o >> 8) & 0xFF);
            *outbuf++ = (byte) ((o >> 16) & 0xFF);
            _srcrspos += _srcrsstride;
        }
    }

    public unsafe void _ResampleStereo(byte* inbuf, byte* outbuf, int outlength)
    {
        var i16 = (Int16*)inbuf;
        const float K = (1.0f / 32768.0f);
        var start = (int)(_srcrspos);
        var l0 = i16[(start - 1) * 2] * K;
        var l1 = i16[start * 2] * K;
        var l2 = i16[(start + 1) * 2] * K;
        var r0 = i16[(start - 1) * 2 + 1] * K;
        var r1 = i16[start * 2 + 1] * K;
        var r2 = i16[(start + 1) * 2 + 1] * K;

        for(; outlength != 0; outlength--)
        {
            var t = (float)(_srcrspos - Math.Floor(_srcrspos));
            var i = (int)(_srcrspos);
            var l3 = i16[(i - 1) * 2] * K;
            l0 = i16[i * 2] * K;
            l1 = i16[(i + 1) * 2] * K;
            l2 = i16[(i + 2) * 2] * K;
            var _a0 = (3.0f * (l0 - l1) - l3 + l2) / 2.0f;
            var _a1 = 2.0f*l1 + l3 - (5.0f*l0 + l2) / 2.0f;
            var _a2 = (l1 - l3) / 2.0f;
            var _mu1 = ((_a0 * t + _a1) * t + _a2) * t;
            var _mu2 = _mu1 + l0;
            // Stereo output is scaled by 0.9 before dithering, for both channels; the mono path
            // applies no such factor.
            var o = _helper.TruncateAndDither24((_mu2)*0.9) >> 8;
            *outbuf++ = (byte) (o & 0xFF);
            *outbuf++ = (byte) ((o >> 8) & 0xFF);
            *outbuf++ = (byte) ((o >> 16) & 0xFF);
            var r3 = i16[(i - 1) * 2 + 1] * K;
            r0 = i16[i * 2 + 1] * K;
            r1 = i16[(i + 1) * 2 + 1] * K;
            r2 = i16[(i + 2) * 2 + 1] * K;
            _a0 = (3.0f * (r0 - r1) - r3 + r2) / 2.0f;
            _a1 = 2.0f*r1 + r3 - (5.0f*r0 + r2) / 2.0f;
            _a2 = (r1 - r3) / 2.0f;
            _mu1 = ((_a0 * t + _a1) * t + _a2) * t;
            _mu2 = _mu1 + r0;
            o = _helper.TruncateAndDither24(_mu2 * 0.9) >> 8;
            *outbuf++ = (byte) (o & 0xFF);
            *outbuf++ = (byte) ((o >> 8) & 0xFF);
            *outbuf++ = (byte) ((o >> 16) & 0xFF);
            _srcrspos += _srcrsstride;
        }
    }

    public StreamFormat Format => _format;
    public bool CanSeek => _signal.CanSeek;
    /// <summary>
    /// Position and count are the source's values divided by the stride, and Seek multiplies back;
    /// at stride 0.91875, output frame 48000 maps to source frame 44100.
    /// </summary>
    public long FramePosition => (long) (_signal.FramePosition / _srcrsstride);
    public long? FrameCount => _signal.FrameCount is {} f
        ? (long)(f / _srcrsstride)
        : null;

    public void Seek(long whichframe)
    {
        _signal.Seek((long)(whichframe * _srcrsstride));
    }

    public unsafe int Read(byte[] buffer, int offset, int frames)
    {
        // Source frames the position moves past for the requested output.
        var srcnoframes = (int)Math.Floor(_srcrspos - Math.Floor(_srcrspos) + frames * _srcrsstride);

        // Bytes per 16-bit source frame; toskip covers the four history frames and toprocess the
        // history plus the new frames. For stereo, 1000 output frames at stride 0.91875 with
        // fraction 0 need 918 source frames, so toprocess is 3688 bytes.
        var scale = _mono ? 2 : 4;
        var toskip = scale * 4;
        var toprocess = (srcnoframes + 4) * scale;
        var srcbuf = new byte[toprocess];

        Buffer.BlockCopy(_lastsamples, 0, srcbuf, 0, toskip);
        // Rebases the position to the start of this buffer; this must come after srcnoframes is
        // computed, since that uses the same fractional part.
        _srcrspos -= Math.Floor(_srcrspos);
        
        unsafe
        {
            fixed (byte* srcbuf_fixed_ptr = srcbuf)
            fixed (byte* buffer_fixed_ptr = buffer)
            {
                var outbuf = buffer_fixed_ptr + offset;
                // New frames land right after the history, so sample indices continue from the
                // previous call.
                var howmuch = _signal.Read(srcbuf, toskip, srcnoframes);
                // On a short read the output count shrinks to what the frames read can cover: 459
                // source frames at stride 0.91875 give floor(499.6) = 499 output frames.
                if(howmuch < srcnoframes)
                {
                    srcnoframes = howmuch;
                    frames = (int)Math.Floor(srcnoframes / _srcrsstride);
                }
                
                // Saves the last four frames read as history for the next call.
                Buffer.BlockCopy(srcbuf, srcnoframes * scale, _lastsamples, 0, toskip);
                
                // Starts one frame in, so the i-1 neighbour at position 0 reads the first history
                // frame.
                var src = srcbuf_fixed_ptr + scale;
                if(_mono)
                {
                    _ResampleMono(src, (byte*) outbuf, frames);
                }
                else
                {
                    _ResampleStereo(src, (byte*) outbuf, frames);
                }
            }
        }
 
        // Returns the output frame count, which is 0 once the source returns no frames.
        return frames;
    }

    public void Dispose()
    { 
        _signal.Info -= ev_info;
        _signal.Dispose();
    }
}
