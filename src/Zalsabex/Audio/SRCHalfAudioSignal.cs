/*
 * Halves the sample rate of a stereo signal and produces 24-bit output. Read fetches twice the
 * requested frames, splits them into left and right arrays, and runs each through its own
 * Decimate2SRC filter. It then requantizes with ReQuant24, re-interleaves the channels and packs
 * them to 24-bit bytes. Each channel keeps its own filter across calls, so consecutive reads
 * continue one stream.
 */
using System;

namespace Zalsabex.Audio;

public class SRCHalfAudioSignal : IAudioSignal
{
    private readonly IAudioSignal _inputsignal;
    private readonly StreamFormat _format;
    private readonly DspHelper _inputhelper;
    private readonly Decimate2SRC _leftfir;
    private readonly Decimate2SRC _rightfir;
    private readonly DspHelper _outputhelper;

    public SRCHalfAudioSignal(IAudioSignal signal)
    {
        _inputsignal = signal;
        _format = new StreamFormat(_inputsignal.Format.Channels, 24, _inputsignal.Format.SampleRate / 2);
        _leftfir = new Decimate2SRC(Decimate2SRC.Resample4xTo2x);
        _rightfir = new Decimate2SRC(Decimate2SRC.Resample4xTo2x);

        // Only two channels are accepted; both filters have already been created when this throws.
        if(_inputsignal.Format.Channels != 2)
            throw new ArgumentException();
        
        _inputhelper = new DspHelper(_inputsignal.Format.BitsPerSample, _inputsignal.Format.Channels);
        _outputhelper = new DspHelper(24, _inputsignal.Format.Channels);
    }

    public event IAudioSignal_InfoDelegate Info;

    private void ev_info(IAudioSignal sig, string name, string value)
    {
        if(Info != null)
            Info(this, name, value);
    }

    public StreamFormat Format => _format;
    public bool CanSeek => _inputsignal.CanSeek;
    /// <summary>
    /// Positions and counts halve going out and double going in, so an odd input count loses its
    /// last frame.
    /// </summary>
    public long FramePosition => _inputsignal.FramePosition / 2;

    public long? FrameCount => _inputsignal.FrameCount is {} framecount 
        ? (long)(framecount) / 2
        : null;

    public void Seek(long whichframe)
    {
        _inputsignal.Seek(whichframe * 2);
    }

    /// <summary>
    /// These working buffers grow on demand and are reused between reads.
    /// </summary>
    private int[] _srcframes = Array.Empty<int>();
    private int[] _srcleftframes = Array.Empty<int>();
    private int[] _srcrightframes = Array.Empty<int>();
    private int[] _srcleftoutframes = Array.Empty<int>();
    private int[] _srcrightoutframes = Array.Empty<int>();
    private byte[] _srcbuf = Array.Empty<byte>();
    private byte[] _dstbuf = Array.Empty<byte>();

    public int Read(byte[] buf, int off, int output_framecount)
    {
        // A request for 512 output frames asks for 1024 input frames.
        var input_framecount = output_framecount * 2;
        var input_bufsize = _inputsignal.Format.BytesPerFrame * input_framecount;
        var output_bufsize = _format.BytesPerFrame * output_framecount;

        if(_srcbuf.Length < input_bufsize)
        {
            _srcbuf = new byte[input_bufsize];
        }
        if(_dstbuf.Length < output_bufsize)
        {
            _dstbuf = new byte[output_bufsize];
        }
        
        input_framecount = _inputsignal.Read(_srcbuf, 0, input_framecount);
        // Zero or a negative count from the input is returned as is.
        if(input_framecount <= 0)
            return input_framecount;
        // Output is half the frames actually read, rounded down, so 1023 frames give 511.
        output_framecount = input_framecount / 2;


        // All five arrays are reallocated together, keyed on the size of the interleaved buffer.
        if(_srcframes.Length < input_framecount * 2)
        {
            _srcframes = new int[input_framecount * 2];
            _srcleftframes = new int[input_framecount];
            _srcrightframes = new int[input_framecount];
            _srcleftoutframes = new int[output_framecount];
            _srcrightoutframes = new int[output_framecount];            
        }

        _inputhelper.UnpackTo32(_srcbuf, 0, input_framecount, _srcframes, true);

        for(var x = 0; x < input_framecount; ++x)
        {
            _srcleftframes[x] = _srcframes[x * 2];
            _srcrightframes[x] = _srcframes[x * 2 + 1];
        }
        
        _leftfir.FirDecim2(_srcleftframes, _srcleftoutframes, input_framecount);
        _rightfir.FirDecim2(_srcrightframes, _srcrightoutframes, input_framecount);
        Decimate2SRC.ReQuant24(_srcleftoutframes, output_framecount);
        Decimate2SRC.ReQuant24(_srcrightoutframes, output_framecount);

        for(var x = 0; x < output_framecount; ++x)
        {
            // Output reuses the front half of the interleaved buffer, which has room for twice as
            // many ints as needed.
            _srcframes[x * 2] = _srcleftoutframes[x];
            _srcframes[x * 2 + 1] = _srcrightoutframes[x];
        }

        _outputhelper.RepackFrom32(_srcframes, _dstbuf, 0, output_framecount);
        
        for(var x = 0; x < output_bufsize; ++x)
            buf[x + off] = _dstbuf[x];
        
        return output_framecount;
    }

    public void Dispose()
    {
        _inputsignal.Info -= ev_info;
        _inputsignal.Dispose();
        _leftfir.Dispose();
        _rightfir.Dispose();
    }
}
