/*
 * Wraps a decoder from Zalsabex.Media.ServiceManager.AudioExtractionService as an AudioStream and
 * reads frames into an AudioBuffer in one of three layouts: 1-bit DSD bytes, floating-point
 * samples, or 32-bit integer PCM repacked by DspHelper. Seek only records a target. ReadImp
 * applies it by disposing the decoder, and _EnsureDecoder reopens one at the target time in
 * milliseconds. _readlock serializes whole reads, while _lock guards position, seek and disposal
 * state, so the decoder is used outside _lock and DisposeImp leaves a decoder in use for the
 * reader to dispose.
 */
using System;
using System.IO;
using Base;

namespace Zalsabex.Audio;

public class MediaDecoderStream : AudioStream
{
    /// <summary>
    /// Opens a decoder at time 0, through the supplied MediaFile rewound to its start if one is
    /// given, otherwise from location alone. Any open failure throws, so no half-open stream
    /// exists.
    /// </summary>
    public MediaDecoderStream( AudioEnv env, string location, Zalsabex.Media.MediaFile? mf = null ) : base( env )
    {
        _location = location;
        _mf = mf;

        Zalsabex.Media.Status status;

        if( _mf != null ) {
            _mf.Seek( 0, SeekOrigin.Begin );
            status = Zalsabex.Media.ServiceManager.AudioExtractionService.CreateFileDecoder( location, _mf, 0, out _decoder );
        } else {
            status = Zalsabex.Media.ServiceManager.AudioExtractionService.CreateFileDecoder( location, 0, out _decoder );
        }

        // Statuses that Support classes as corrupt raise CorruptMediaException; any other
        // non-success status raises a plain Exception.
        if( Zalsabex.Media.Support.IsCorruptOpenStatus( status ) )
            throw new CorruptMediaException( $"Got {status} while creating decoder (1)" );
        if( status != Zalsabex.Media.Status.Success )
            throw new Exception( $"failed to open location '{location}': {status}" );

        _framecount = _decoder.AudioFileInfo.FrameCount;
        _format = _decoder.AudioFileInfo.Clone();
        // Floating-point sources are advertised as 64 bits per sample, while DspHelper still
        // receives the decoder's own bit depth.
        if( _format.IsFloat )
            _format.BitsPerSample = 64;
        _helper = new DspHelper( _decoder.AudioFileInfo.BitsPerSample, _decoder.AudioFileInfo.Channels );
    }

    /// <summary>
    /// Streaming variant for a stream of known FileFormat. Here only CorruptFile and
    /// UnsupportedFormat count as corrupt.
    /// </summary>
    public MediaDecoderStream( AudioEnv env, string location, Stream stream, Zalsabex.Media.FileFormat format ) : base( env )
    {
        _location = location;

        var status = Zalsabex.Media.ServiceManager.AudioExtractionService.CreateStreamingDecoder( format, stream, 0, out _decoder );
        if( status == Zalsabex.Media.Status.CorruptFile || status == Zalsabex.Media.Status.UnsupportedFormat )
            throw new CorruptMediaException( $"Got {status} while creating decoder (2)" );
        if( status != Zalsabex.Media.Status.Success )
            throw new Exception( $"failed to open location '{location}': {status}" );

        _framecount = _decoder.AudioFileInfo.FrameCount;
        _format = _decoder.AudioFileInfo.Clone();
        if( _format.IsFloat )
            _format.BitsPerSample = 64;
        _helper = new DspHelper( _decoder.AudioFileInfo.BitsPerSample, _decoder.AudioFileInfo.Channels );
    }

    public override bool CanRead => true;
    public override StreamFormat Format => _format;

    public override string Description => $"MediaFile({_location})";

    public override long? DurationSamples => _framecount;

    public bool CanSeek => true;

    private readonly StreamFormat _format;
    private readonly DspHelper _helper;
    private readonly Zalsabex.Media.MediaFile? _mf;

    private Zalsabex.Media.IDecoder? _decoder;
    private bool _isdisposed = false;
    private readonly object _lock = new();
    private readonly object _readlock = new();

    // These are only updated once a read is complete
    private long _position = 0;
    private long? _framecount;

    // Set by Seek where read is in progress - applied prior to next read
    public long FramePosition => _seekposition ?? _position;
    private bool _read_in_progress = false;
    private long? _seekposition = null;

    /// <summary>
    /// Only records the target. The decoder is torn down and reopened lazily at the start of the
    /// next ReadImp. Seeking to the current position returns early only when no seek is already
    /// pending.
    /// </summary>
    public void Seek( long whichframe )
    {
        if( _isdisposed )
            throw new ObjectDisposedException( "InProcessDecoderAudioSignal" );

        if( _position == whichframe && !_seekposition.HasValue )
            return;

        // Needed if _seekposition already set
        _seekposition = whichframe;
    }

    protected override int ReadImp( AudioBuffer buffer, int nsamples )
    {
        // _lock is held only for the short state checks before and after decoding, so a slow
        // decode does not block DisposeImp.
        lock( _readlock ) {
            long position;
            Zalsabex.Media.IDecoder? decoder;

            lock( _lock ) {
                if( _isdisposed )
                    throw new ObjectDisposedException( "InProcessDecoderAudioSignal" );

                if( _read_in_progress )
                    throw new InvalidOperationException();

                // Scratch buffers grow to fit the request and are then reused. DSD needs one byte
                // per 8 frames per channel, so 4096 stereo frames take 1024 bytes.
                if( _format.BitsPerSample == 1 ) {
                    if( _dsdbuf == null || _dsdbuf.Length < nsamples / 8 * _format.Channels ) {
                        _dsdbuf = new byte[nsamples / 8 * _format.Channels];
                    }
                } else if( _format.IsFloat ) {
                    if( _doublebuf == null || _doublebuf.Length < nsamples * _format.Channels ) {
                        _doublebuf = new double[nsamples * _format.Channels];
                    }
                } else {
                    _helper.EnsureDspBuf( ref _pcmbuf, nsamples );
                }

                _read_in_progress = true;

                // A pending seek to the current position is dropped. Any other pending seek
                // disposes the decoder and moves the position, so _EnsureDecoder reopens at the
                // target.
                if( _seekposition.HasValue && (_seekposition.Value == _position) )
                    _seekposition = null;

                if( _seekposition.HasValue ) {
                    _Locked_KillDecoder();
                    _position = _seekposition.Value;
                    _seekposition = null;
                }

                position = _position;
                // The decoder is used through this local copy outside _lock. If DisposeImp runs in
                // the meantime, it leaves the decoder alone and the finally block disposes it.
                decoder = _decoder; // Take local reference
            }

            var navail = 0;

            try {
                _EnsureDecoder( position, ref decoder );

                if( _format.BitsPerSample == 1 ) {
                    // ReadDSD reports bytes per channel, so multiplying by 8 gives frames: 512
                    // bytes become 4096 frames, and for stereo the copy moves 4096 * 2 / 8 = 1024
                    // bytes.
                    var status = decoder.ReadDSD( _dsdbuf!, nsamples / 8, out navail );
                    navail *= 8;
                    buffer.Init( _format, navail );
                    if( status == Zalsabex.Media.Status.Success ) {
                        System.Buffer.BlockCopy( _dsdbuf!, 0, buffer.ByteBuffer, 0, navail * _format.Channels / 8 );
                    } else {
                        // Each failure path resets navail to 0 before throwing, so the finally
                        // block leaves the position unchanged. A missing external process raises
                        // MissingCodecException.
                        navail = 0;

                        if( status == Zalsabex.Media.Status.CorruptFile || status == Zalsabex.Media.Status.UnsupportedFormat )
                            throw new CorruptMediaException( $"Got {status} while reading from stream" );

                        if( status == Zalsabex.Media.Status.ExternalProcMissing )
                            throw new MissingCodecException();

                        throw new Exception( $"Read failure: {status}" );
                    }
                } else if( _format.IsFloat ) {
                    buffer.Init( _format, nsamples );
                    var status = decoder.ReadFloat( buffer.FloatBuffer, nsamples, out navail );
                    if( status != Zalsabex.Media.Status.Success ) {
                        navail = 0;

                        if( status == Zalsabex.Media.Status.CorruptFile || status == Zalsabex.Media.Status.UnsupportedFormat )
                            throw new CorruptMediaException( $"Got {status} while reading from stream" );

                        if( status == Zalsabex.Media.Status.ExternalProcMissing )
                            throw new MissingCodecException();

                        throw new Exception( $"Read failure: {status}" );
                    }
                } else {
                    // Integer PCM arrives as 32-bit values and is repacked into the buffer's bytes
                    // by DspHelper, which is built from the decoder's bit depth and channel count.
                    var status = decoder.Read( _pcmbuf!, nsamples, out navail );

                    buffer.Init( _format, navail );
                    if( status == Zalsabex.Media.Status.Success ) {
                        _helper.RepackFrom32( _pcmbuf!, buffer.ByteBuffer, 0, navail );
                    } else {
                        navail = 0;

                        if( status == Zalsabex.Media.Status.CorruptFile || status == Zalsabex.Media.Status.UnsupportedFormat )
                            throw new CorruptMediaException( $"Got {status} while reading from stream" );

                        if( status == Zalsabex.Media.Status.ExternalProcMissing )
                            throw new MissingCodecException();

                        throw new Exception( $"Read failure: {status}" );
                    }
                }
            } finally {
                // Always runs. It clears the in-progress flag, keeps the decoder for the next read
                // or disposes it if the stream was disposed mid-read, and advances the position by
                // the frames delivered.
                lock( _lock ) {
                    _read_in_progress = false;
                    if( decoder != null ) {
                        if( _isdisposed )
                            decoder.Dispose();
                        else
                            _decoder = decoder; // (if possible, keep it)
                    }
                    _position = position + navail;
                }
            }

            return navail;
        }
    }

    /// <summary>
    /// Unlike FramePosition, this ignores a pending seek until the next read applies it.
    /// </summary>
    public override long PositionSamples => _position;

    private void _EnsureDecoder( long position, ref Zalsabex.Media.IDecoder? decoder )
    {
        if( decoder != null )
            return;

        // Reopening targets whole milliseconds, truncated: at 44100 Hz, frame 22050 gives 500 ms
        // and frame 100 gives 2 ms.
        var position_ms = (int)(position / ( double )_format.SampleRate * 1000);
        Zalsabex.Media.Status status;

        if( _mf != null ) {
            _mf.Seek( 0, SeekOrigin.Begin );
            status = Zalsabex.Media.ServiceManager.AudioExtractionService.CreateFileDecoder( _location!, _mf, position_ms, out decoder );
        } else {
            status = Zalsabex.Media.ServiceManager.AudioExtractionService.CreateFileDecoder( _location!, position_ms, out decoder );
        }

        if( status == Zalsabex.Media.Status.CorruptFile || status == Zalsabex.Media.Status.UnsupportedFormat )
            throw new CorruptMediaException( $"Got {status} while creating decoder (2)" );
        if( status != Zalsabex.Media.Status.Success )
            throw new Exception( $"failed to open location '{_location}': {status}" );
    }

    /// <summary>
    /// Callers hold _lock. Clearing the field makes the next read reopen a decoder.
    /// </summary>
    private void _Locked_KillDecoder()
    {
        if( _decoder != null ) {
            _decoder.Dispose();
            _decoder = null;
        }
    }

    private string? _location;

    public override void DisposeImp()
    {
        lock( _lock ) {
            _isdisposed = true;
            // A decoder in use by a running read is left for that read's finally block to dispose.
            if( _decoder != null && !_read_in_progress )
                _Locked_KillDecoder();
        }
    }

    private int[]? _pcmbuf;
    private byte[]? _dsdbuf;
    private double[]? _doublebuf;
}
