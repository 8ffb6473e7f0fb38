/*
 * Encodes chunks of interleaved PCM into FLAC with a native FLAC stream encoder and passes each
 * encoded chunk, tagged with its stream position, to an inner TCP source. SendFrames creates the
 * encoder on the first call or when the format changes, then unpacks the bytes to 32-bit integers
 * and feeds them to the encoder. The encoder's write callback appends output to a MemoryStream and
 * counts encoded samples, and SendFrames forwards whatever that call produced. Flush and Dispose
 * destroy the encoder, so the next SendFrames starts a fresh encoder and a fresh position base.
 * SendFrames, Flush and Dispose all serialize on _lock.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using Eldelin.Broker.Api;

namespace Eldelin.Broker.Transport {

  /// <summary>
  /// RAAT audio source that encodes PCM to FLAC and delivers it over TCP,
  /// using the existing <see cref="RaatTcpAudioSource"/> pipeline.
  /// </summary>
  public class RaatFlacAudioSource : RaatAudioSource, IDisposable {

    readonly RaatTcpAudioSource _inner;

    // FLAC encoder state
    IntPtr _encoder;
    /// <summary>
    /// Held in a field so the delegate stays reachable while the native encoder keeps a function
    /// pointer to it; a collected delegate would crash the callback.
    /// </summary>
    FLAC__StreamEncoderWriteCallback _writeCallback;
    Zalsabex.Audio.StreamFormat _format;
    Zalsabex.Audio.DspHelper _dsphelper;
    int[] _dspbuf;

    /// <summary>
    /// The encoder works in fixed blocks of this many samples, so a single call can produce no
    /// frame output until a block fills.
    /// </summary>
    const int FLAC_BLOCKSIZE = 4096;

    // Accumulate encoded output from the callback
    MemoryStream _encodedStream = new MemoryStream();
    /// <summary>
    /// Reset before each process call and summed by the write callback, so it holds only the
    /// samples encoded during the current SendFrames.
    /// </summary>
    int _encodedSamples;

    // Stream position of the encoded output
    long _totalEmitted;
    /// <summary>
    /// Captured from the first SendFrames after each encoder init; emitted positions are this plus
    /// _totalEmitted.
    /// </summary>
    long _startStreamsample;
    bool _needStartSample;

    readonly object _lock = new object();

    /// <summary>
    /// Creates a FLAC RAAT audio source backed by a TCP connection to the RAAT endpoint.
    /// </summary>
    /// <param name="supports_chmap">Whether the endpoint supports channel mapping</param>
    public RaatFlacAudioSource(bool supports_chmap) {
      _inner = new RaatTcpAudioSource(supports_chmap);
    }

    /// <summary>
    /// Any previous encoder is destroyed first, and position tracking is reset so the new encoded
    /// stream is numbered from the next incoming streamsample.
    /// </summary>
    void _InitEncoder(Zalsabex.Audio.StreamFormat format) {
      _DestroyEncoder();

      _format = format;
      _dsphelper = new Zalsabex.Audio.DspHelper(format.BitsPerSample, format.Channels);
      _totalEmitted = 0;
      _needStartSample = true;

      _encoder = FLAC__stream_encoder_new();
      if (_encoder == IntPtr.Zero)
        throw new InvalidOperationException("failed to create flac encoder");

      // Copies the native output into managed memory, since the native buffer is only guaranteed
      // valid during the callback.
      _writeCallback = (encoder, buffer, bytes, samples, current_frame, client_data) => {
        var buf = new byte[(int)bytes];
        Marshal.Copy(buffer, buf, 0, (int)bytes);
        _encodedStream.Write(buf, 0, buf.Length);
        _encodedSamples += samples;
        return 0; // FLAC__STREAM_ENCODER_WRITE_STATUS_OK
      };

      FLAC__stream_encoder_set_channels(_encoder, (uint)format.Channels);
      FLAC__stream_encoder_set_bits_per_sample(_encoder, (uint)format.BitsPerSample);
      FLAC__stream_encoder_set_sample_rate(_encoder, (uint)format.SampleRate);
      // Compression level 6
      FLAC__stream_encoder_set_compression_level(_encoder, 6);
      // Fixed block size
      FLAC__stream_encoder_set_blocksize(_encoder, (uint)FLAC_BLOCKSIZE);

      int status = FLAC__stream_encoder_init_stream(
          _encoder, _writeCallback,
        IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
      // On failure the encoder is deleted, leaving _encoder at zero, so the next SendFrames tries
      // to initialize again.
      if (status != 0) {
        _DestroyEncoder();
        throw new InvalidOperationException("flac encoder init failed: state=" + status);
      }
    }

    void _DestroyEncoder() {
      if (_encoder != IntPtr.Zero) {
        // Finish is guarded so that delete still runs and the handle is cleared even if finishing
        // throws.
        try { FLAC__stream_encoder_finish(_encoder); } catch { }
        FLAC__stream_encoder_delete(_encoder);
        _encoder = IntPtr.Zero;
      }
    }

    public void SendFrames(IPEndPoint ep, int stream_id, long streamsample, double buffersize, Zalsabex.Audio.StreamFormat format, double gain, double peak, byte[] buf, int nsamples) {
      lock (_lock) {
        // Initialize or reinit encoder on format change
        if (_encoder == IntPtr.Zero || !format.Equals(_format))
          _InitEncoder(format);

        // Remember where the encoded stream starts
        if (_needStartSample) {
          _startStreamsample = streamsample;
          _needStartSample = false;
        }

        // Convert byte buf to int32 for the encoder
        _dsphelper.EnsureDspBuf(ref _dspbuf, nsamples);
        _dsphelper.UnpackTo32(buf, 0, nsamples, _dspbuf, false);

        // Encode PCM to FLAC
        _encodedSamples = 0;
        // Truncated before encoding so flac_buf holds only this call's output and not leftovers
        // from earlier calls.
        _encodedStream.SetLength(0);
        FLAC__stream_encoder_process_interleaved(_encoder, _dspbuf, (uint)nsamples);

        var flac_buf = _encodedStream.ToArray();

        // When the encoder only buffered input and wrote nothing, nothing is sent and the position
        // stays unchanged.
        if (_encodedSamples > 0) {
          // Example: the first call after init arrives at streamsample 1000 and emits 4096
          // samples, which are sent at 1000; the next emitted block is sent at 5096.
          long emit_sample = _startStreamsample + _totalEmitted;
          _totalEmitted += _encodedSamples;
          _inner.SendFramesRaw(ep, stream_id, emit_sample, buffersize, format,
                               gain, peak, flac_buf, flac_buf.Length, _encodedSamples,
                               5);
        }
      }
    }

    public void SetStreamBitrate(int br) {
      _inner.SetStreamBitrate(br);
    }

    /// <summary>
    /// Destroying the encoder means the next SendFrames re-creates it, starts a new FLAC stream and
    /// takes a new start sample.
    /// </summary>
    public void Flush() {
      lock (_lock) {
        _DestroyEncoder();
        _inner.Flush();
      }
    }

    // Forward properties of the inner source
    public int LocalPort => _inner.LocalPort;
    public int BlockSize => _inner.BlockSize;
    public int NextSequenceNumber => _inner.NextSequenceNumber;

    public void Dispose() {
      lock (_lock) {
        _DestroyEncoder();
        _inner.Dispose();
      }
    }

    // FLAC P/Invoke
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    delegate int FLAC__StreamEncoderWriteCallback(
        IntPtr encoder, IntPtr buffer, IntPtr bytes, int samples,
        int current_frame, IntPtr client_data);

    [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
    static extern IntPtr FLAC__stream_encoder_new();

    [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
    static extern int FLAC__stream_encoder_set_channels(IntPtr encoder, uint value);

    [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
    static extern int FLAC__stream_encoder_set_bits_per_sample(IntPtr encoder, uint value);

    [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
    static extern int FLAC__stream_encoder_set_sample_rate(IntPtr encoder, uint value);

  [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
  static extern int FLAC__stream_encoder_set_compression_level(IntPtr encoder, uint value);

  [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
  static extern int FLAC__stream_encoder_init_stream(IntPtr encoder, FLAC__StreamEncoderWriteCallback write_cb, IntPtr seek_callback, IntPtr tell_callback, IntPtr metadata_callback, IntPtr client_data);

  [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
  static extern int FLAC__stream_encoder_process_interleaved(IntPtr encoder, int[] buffer, uint samples);

  [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
  static extern int FLAC__stream_encoder_finish(IntPtr encoder);

  [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
  static extern int FLAC__stream_encoder_delete(IntPtr encoder);

  [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
  static extern int FLAC__stream_encoder_get_state(IntPtr encoder);

  [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
  static extern int FLAC__stream_encoder_set_blocksize(IntPtr encoder, uint value);
  }
}
