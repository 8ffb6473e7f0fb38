/*
 * Resamples an input signal to a given rate through a native polyphase filter built from
 * caller-supplied coefficients, producing 24-bit PCM. Read refills an internal output block one
 * input block at a time. Each block is unpacked to 32-bit ints, scaled to doubles, converted
 * natively, dithered back to 24-bit ints and packed at three bytes per sample. Buffered output is
 * copied to the caller until the request is met or the input ends. A lock serializes Read and
 * Dispose, and Dispose frees the native handle only once.
 */
using System;
using System.Runtime.InteropServices;

namespace Zalsabex.Audio;

public class PolyphaseResamplerAudioSignal : IAudioSignal
{
    private readonly IAudioSignal _inputsignal;
    private readonly StreamFormat _format;
    private readonly IntPtr _imp;
    private readonly int _input_rate;
    private readonly int _output_rate;
    private readonly int _channels;
    private bool _isdisposed;
    /// <summary>
    /// Input frames per refill, a fifth of a second: 8820 frames at 44100 Hz.
    /// </summary>
    private int BLOCK_SIZE;
    private double[] _output_block;
    private int[] _output_block_int;
    private byte[] _output_block_byte;
    private double[] _input_block;
    private int[] _input_block_int;
    private byte[] _input_block_byte;
    private readonly object _lock = new object();
    /// <summary>
    /// Frames available in the packed output block; _output_block_off counts those already handed
    /// out, and when the two are equal a refill is due.
    /// </summary>
    int _output_block_count;
    int _output_block_off;
    bool _eof;
    private DspHelper _input_dsphelper;
    private DspHelper _output_dsphelper;
    /// <summary>
    /// Output frames delivered since construction or the last Seek; FramePosition reports this
    /// value.
    /// </summary>
    private long _position;
    
    public PolyphaseResamplerAudioSignal(IAudioSignal signal, int output_rate, double[] coefs)
    {
        _input_rate = signal.Format.SampleRate;
        _input_dsphelper = new DspHelper(signal.Format.BitsPerSample, signal.Format.Channels);
        _output_dsphelper = new DspHelper(24, signal.Format.Channels);
        _output_rate = output_rate;
        _channels = signal.Format.Channels;
        
        BLOCK_SIZE = _input_rate / 5;
        _input_block = new double[signal.Format.Channels * BLOCK_SIZE];
        _input_block_int = new int[signal.Format.Channels * BLOCK_SIZE];
        // Bytes for one block at the input's bit depth; BitsPerSample is divided by 8 after the
        // multiplication.
        _input_block_byte = new byte[signal.Format.Channels * BLOCK_SIZE * signal.Format.BitsPerSample / 8];
        
        _imp = zalsabex_polyphase_create(_input_rate, output_rate, signal.Format.Channels, coefs, coefs.Length);
        _format = signal.Format.Clone();
        _format.BitsPerSample = 24;
        _format.SampleRate = output_rate;
        _inputsignal = signal;
    }

    public event IAudioSignal_InfoDelegate Info;
    private void ev_info(IAudioSignal sig, string name, string value)
    { 
        if(Info != null)
            Info(this, name, value);
    }

    public StreamFormat Format => _format;
    public bool CanSeek => _inputsignal.CanSeek;
    public long FramePosition => _position;
    /// <summary>
    /// Scales the input count by the output-to-input rate ratio; 441000 frames going from 44100 Hz
    /// to 48000 Hz give 480000.
    /// </summary>
    public long? FrameCount => _inputsignal.FrameCount is {} f 
        ? (long)(f * (double) _output_rate / _input_rate)
        : null;

    public void Seek(long whichframe)
    {
        // Maps the output frame to an input frame by the same ratio, then discards any buffered
        // output and clears the end-of-input flag.
        _inputsignal.Seek((long)(whichframe * (double)_input_rate / _output_rate));
        _position = whichframe;
        _eof = false;
        _output_block_off = 0;
        _output_block_count = 0;
    }
    
    public int Read(byte[] buf, int off, int frames)
    {
        lock (_lock)
        {
            if(_isdisposed)
                throw new ObjectDisposedException("PolyphaseResamplerAudioSignal");
            var ret = 0;

            var o = 0;
            while(frames > 0 && !_eof)
            {
                if(_output_block_off == _output_block_count)
                {
                    // Asks the native side how many output frames a full input block can produce;
                    // the output buffers grow to that size and are reused.
                    var output_maxframecount = zalsabex_polyphase_needed_out_count(_imp, BLOCK_SIZE);
                    if(_output_block == null || _output_block.Length < output_maxframecount * _channels)
                    {
                        _output_block = new double[output_maxframecount * _channels];
                        _output_block_int = new int[output_maxframecount * _channels];
                        _output_block_byte = new byte[output_maxframecount * _channels * 3];
                    }

                    {
                        var cnt = _inputsignal.Read(_input_block_byte, 0, BLOCK_SIZE);
                        if(cnt == 0)
                        {
                            // _eof stays set until Seek, so later Reads return 0.
                            _eof = true;
                            break;
                        }

                        _input_dsphelper.UnpackTo32(_input_block_byte, 0, cnt, _input_block_int, 0, true);
                        for(var i = 0; i < cnt * _channels; ++i)
                        {
                            // Scales to roughly -1 to 1 for the native filter.
                            _input_block[i] = _input_block_int[i] / (double) Int32.MaxValue;
                        }
                    
                        // The native call may return fewer frames than the maximum, even none; in
                        // that case offset and count stay equal and the loop refills again.
                        var out_cnt = zalsabex_polyphase_convert(_imp, _input_block, _output_block, cnt, output_maxframecount);

                        for(var s = 0; s < out_cnt * _channels; ++s)
                        {
                            _output_block_int[s] = _output_dsphelper.TruncateAndDither24(_output_block[s]);
                        }

                        _output_dsphelper.Repack32To24(_output_block_int, _output_block_byte, 0, out_cnt);
                    
                        _output_block_off = 0;
                        _output_block_count = out_cnt;
                    }
                }
                else
                {
                    var count = Math.Min(frames, _output_block_count - _output_block_off);
                    // Three bytes per sample; the destination offset advances by the frames
                    // already copied in this call.
                    Buffer.BlockCopy(_output_block_byte, _output_block_off * 3 * _channels, buf, off + o * 3 * _channels, 3 * _channels * count);
                    frames -= count;
                    ret += count;
                    o += count;
                    _output_block_off += count;
                }
            }
         
            _position += ret;
            return ret;
        }
    }

    /// <summary>
    /// The finalizer calls Dispose, and the disposed flag makes any second call return at once.
    /// </summary>
    ~PolyphaseResamplerAudioSignal()
    {
        Dispose();
    }
    
    public void Dispose()
    {
        lock (_lock)
        {
            if(_isdisposed)
                return;
            _isdisposed = true;
            zalsabex_polyphase_destroy(_imp);
            _inputsignal.Info -= ev_info;
            _inputsignal.Dispose();
        }
    }

    const string DLL = "roonmedia";    
    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] static extern IntPtr zalsabex_polyphase_create(int input_rate, int output_rate, int channels, double[] coefs, int coef_count);
    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] static extern int zalsabex_polyphase_convert(IntPtr self, double[] input, double[] output, int input_samples, int output_samples);
    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] static extern int zalsabex_polyphase_needed_out_count(IntPtr self, int inCount);
    [DllImport(DLL, CallingConvention = CallingConvention.Cdecl)] static extern void zalsabex_polyphase_destroy(IntPtr self);
}
