/*
 * Provides three IAudioSignal sources that write interleaved frames into caller byte buffers: one
 * decodes a live ICY HTTP stream, one decodes a file location with deferred seeking, and one
 * widens a one-channel signal to two channels. The network and file sources get decoders from
 * ServiceManager.AudioExtractionService. They read 32-bit integer samples and repack them through
 * DspHelper to the reported Format; 1-bit file formats instead pass raw DSD bytes through. The
 * file source keeps a static registry of open instances so a removed location can dispose them. It
 * guards its state with a read lock taken before a state lock, with the registry lock innermost.
 * The stereo wrapper owns its backing signal and re-raises its Info events.
 */
using Base;
using Zalsabex.Media;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Status = Zalsabex.Media.Status;

namespace Zalsabex.Audio
{
    /// <summary>
    /// Decodes an ICY/HTTP audio stream as a forward-only signal: Seek throws, FrameCount is
    /// unknown, and FramePosition counts frames returned since the stream opened.
    /// </summary>
    public class IcyAudioSignal : IAudioSignal
    {
        /// <summary>
        /// Frames returned by Read so far, including the one frame consumed while opening.
        /// </summary>
        private int _pos;

        /// <summary>
        /// Raised with each stream title reported by the metadata-stripping stream, just before
        /// Info gets the same title as "subtitle".
        /// </summary>
        public event IcyMetadataRecievedDelegate IcyMetadataReceived;

        public IcyAudioSignal(UserAgent useragent, string url) : this(useragent, url, true)
        {
        }

        /// <summary>
        /// With openimm false nothing is opened here; the first Read runs _Init instead, so
        /// connection errors surface from Read rather than the constructor.
        /// </summary>
        public IcyAudioSignal(UserAgent useragent, string url, bool openimm)
        {
            _useragent = useragent;

            _url = url;

            if (openimm)
            {
                _Init();
            }
        }

        private ShoutcastHttpRequest _req;
        private StreamFormat _format;
        private DspHelper _helper;
        private Stream _stream;
        /// <summary>
        /// Sits between the possibly metadata-stripped stream and the decoder, so Read can tell a
        /// transport failure from a decoding failure.
        /// </summary>
        private FailureRecordingStream _decoderstream;
        private Zalsabex.Media.IDecoder _decoder;
        private FileFormat _streamformat;
        private string _url;
        private Zalsabex.UserAgent _useragent;

        public FileFormat StreamFormat => _streamformat;

        public string IcyName { get; private set; }
        public string IcyUrl { get; private set; }
        public int? IcyBitrate { get; private set; }
        public string IcyDescription { get; private set; }

        /// <summary>
        /// Opens the request and picks the decoder format from the Content-Type. It then builds the
        /// chain response, optional ShoutcastStream, FailureRecordingStream, decoder, and proves
        /// data flows by reading one frame. Any failure disposes whatever was opened and rethrows,
        /// normally leaving _req null, so a later Read attempts _Init again.
        /// </summary>
        private void _Init()
        {
            try
            {
                _req = new ShoutcastHttpRequest(_useragent, _url);
                // Asks for inline metadata; the wrapping below still checks IsIcyServer and the
                // interval before assuming metadata is interleaved.
                _req.SupportIcyMetadata = true;
                _req.GetResponse();
                if (_req.StatusCode == HttpStatusCode.OK)
                {
                    IcyBitrate = _req.IcyBitrate;
                    IcyName = _req.IcyName;
                    IcyDescription = _req.IcyDescription;
                    IcyUrl = _req.IcyUrl;

                    // Only four media types are accepted; Ogg-FLAC is decoded through the generic
                    // Ogg format, and an unrecognised type fails before any audio is read.
                    switch (ShoutcastUtil.GetMediaType(_req.ContentType))
                    {
                        case ShoutcastMediaType.Unknown:
                            throw new Exception("Unsupported ICY Content Type '" + _req.ContentType + "'");
                        case ShoutcastMediaType.Flac:
                            _streamformat = FileFormat.Flac;
                            break;
                        case ShoutcastMediaType.Mp3:
                            _streamformat = FileFormat.Mp3;
                            break;
                        case ShoutcastMediaType.Aac:
                            _streamformat = FileFormat.Aac;
                            break;
                        case ShoutcastMediaType.OggFlac:
                            _streamformat = FileFormat.Ogg;
                            break;
                        default:
                            throw new InvalidOperationException();
                    }

                    // The body is only wrapped when the server is ICY and announced a positive
                    // interval; otherwise it is handed to the decoder directly.
                    if (_req.IsIcyServer && _req.IcyMetadataInterval > 0)
                    {
                        ShoutcastStream icystream;
                        _stream = icystream = new ShoutcastStream(_req.GetResponseStream(), _req.IcyMetadataInterval);
                        icystream.IcyMetadataReceived += icystream_IcyMetadataReceived;
                    }
                    else
                    {
                        _stream = _req.GetResponseStream();
                    }

                    // Passes 0 as the start offset, since a live stream cannot be positioned.
                    Status r = Zalsabex.Media.ServiceManager.AudioExtractionService.CreateStreamingDecoder(_streamformat, _decoderstream = new FailureRecordingStream(_stream), 0, out _decoder);
                    switch (r)
                    {
                        case Status.Success:
                            // The format comes from the decoder's own stream info, not from the
                            // HTTP headers; DspHelper then repacks the decoder's 32-bit output to
                            // that bit depth and channel count.
                            _format = new StreamFormat(((StreamFormat)_decoder.AudioFileInfo).Channels, ((StreamFormat)_decoder.AudioFileInfo).BitsPerSample, ((StreamFormat)_decoder.AudioFileInfo).SampleRate);
                            _helper = new DspHelper(_format.BitsPerSample, _format.Channels);
                            _ReadFirstSample();
                            break;
                        // NeedMoreInput during open is treated the same as CorruptFile.
                        case Status.NeedMoreInput:
                        case Status.CorruptFile:
                            throw new CorruptMediaException();
                        default:
                            throw new Exception("Decoder init failure: " + r.ToString());
                    }
                }
                else
                    throw new RemoteLoadTimeoutException("IcyAudioSignal: HTTP Request to URL[" + Base.LogRedaction.UrlForLog(_url) + "] failed: " + _req.StatusCode);
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        public event IAudioSignal_InfoDelegate Info;

        int[] _buf;

        /// <summary>
        /// Reads one frame on a worker thread and waits at most 15 seconds (15 * 1000 ms), so a
        /// server that accepts the connection but sends no audio fails the open instead of blocking
        /// the caller. Any exception from the worker is captured and rethrown on the calling thread
        /// after the wait. On timeout the worker is not stopped.
        /// </summary>
        private void _ReadFirstSample()
        {
            ManualResetEvent mre = new ManualResetEvent(false);
            Exception exc = null;
            ThreadUtil.QueueUserWorkItem(obj =>
            {
                try
                {
                    // Goes through the public Read, so the frame is decoded and discarded and _pos
                    // becomes 1.
                    byte[] temp = new byte[8];
                    if (Read(temp, 0, 1) != 1)
                        throw new RemoteLoadTimeoutException("Icy: Failed to read first sample");
                }
                catch (Exception e)
                {
                    exc = e;
                }
                finally
                {
                    try { mre.Set(); }
                    catch { }
                }

            });
            if (!mre.WaitOne(15 * 1000))
                throw new RemoteLoadTimeoutException("Icy: timed out while starting stream");
            try { mre.Close(); }
            catch { }
            if (exc != null)
                throw exc;
        }

        /// <summary>
        /// Sets StreamTitle and LastIcyMetadata to the same string and notifies both events,
        /// IcyMetadataReceived first.
        /// </summary>
        private void icystream_IcyMetadataReceived(string streamtitle)
        {
            StreamTitle = streamtitle;
            if (IcyMetadataReceived != null)
                IcyMetadataReceived(streamtitle);
            _last_icy_metadata = streamtitle;
            if (Info != null)
                Info(this, "subtitle", streamtitle);
        }

        private string _last_icy_metadata;

        public string LastIcyMetadata => _last_icy_metadata;
        public string StreamTitle { get; private set; }
        public bool CanSeek => false;
        public long FramePosition => _pos;
        public long? FrameCount => null;
        public StreamFormat Format => _format;

        public void Seek(long whichframe)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the number of decoded frames written to buffer at offset in Format's layout, or
        /// 0 at end of stream or when frames is 0. Before decoding, it reports the decoder's
        /// average bitrate through Info as "abr" whenever the bitrate is known and non-zero,
        /// ignoring handler exceptions.
        /// </summary>
        public int Read(byte[] buffer, int offset, int frames)
        {
            if (_req == null)
                _Init();

            if (frames == 0)
                return 0;

            // Grows the reused 32-bit sample buffer to hold frames frames before the decoder fills
            // it.
            _helper.EnsureDspBuf(ref _buf, frames);

            try
            {
                var info = Info;
                var ab = _decoder?.AverageBitRate;
                if (ab.HasValue && ab.Value != 0 && info != null)
                    info(this, "abr", ab.Value.ToString());
            }
            catch { }

            // The decoder writes 32-bit integer samples; got may be less than frames.
            Status r = _decoder.Read(_buf, frames, out int got);

            // A failed or empty read is first checked against the transport. If the underlying
            // stream recorded an exception, it is rethrown wrapped in IOException, so a dropped
            // connection is not reported as corrupt media. A Success with got 0 and no recorded
            // failure falls through and returns 0.
            if (r != Status.Success || got == 0)
            {
                var f = _decoderstream?.Failure;
                if (f != null)
                    throw new IOException("ICY stream failed: " + f.Message, f);
            }

            if (r == Status.Success)
            {
                _helper.RepackFrom32(_buf, buffer, offset, got);
            }
            else
            {
                got = 0;
                switch (r)
                {
                    case Status.NeedMoreInput:
                    case Status.CorruptFile:
                        throw new CorruptMediaException();
                    default:
                        throw new IOException("Read failure: " + r.ToString());
                }
            }
            _pos += got;
            return got;
        }

        /// <summary>
        /// Releases decoder, request and stream in that order. Each field is cleared only if its
        /// Dispose did not throw, and errors are swallowed so one failure does not stop the rest.
        /// </summary>
        public void Dispose()
        {
            if (_decoder != null)
            {
                try
                {
                    _decoder.Dispose();
                    _decoder = null;
                }
                catch { }
            }

            if (_req != null)
            {
                try
                {
                    _req.Dispose();
                    _req = null;
                }
                catch { }
            }

            if (_stream != null)
            {
                try
                {
                    _stream.Dispose();
                    _stream = null;
                }
                catch { }
            }
        }
    }

    /// <summary>
    /// Decodes a file location with cheap seeking: Seek only records a target, and the next Read
    /// reopens the decoder at that time offset.
    /// </summary>
    public class MediaDecoderAudioSignal : IAudioSignal
    {
        /// <summary>
        /// Guards _currentFiles, which lists every successfully constructed, not yet disposed
        /// instance.
        /// </summary>
        private static readonly object _filesLock = new object();
        private static readonly List<MediaDecoderAudioSignal> _currentFiles
            = new List<MediaDecoderAudioSignal>();

        /// <summary>
        /// Disposes every signal whose location lives under
        /// <paramref name="removedPath"/>.
        /// </summary>
        public static void HandleLocationRemoved(string removedPath)
        {
            // Matches are gathered under _filesLock and disposed after it is released. Dispose
            // takes _readlock and _lock before _filesLock, so disposing inside the loop would
            // invert that order and also remove from the list being enumerated.
            List<MediaDecoderAudioSignal> doomed = new List<MediaDecoderAudioSignal>();
            lock (_filesLock)
            {
                foreach (MediaDecoderAudioSignal inst in _currentFiles)
                {
                    // Ordinal, case-sensitive prefix test on the raw strings; instances with a
                    // null location are skipped.
                    if (inst._location != null && inst._location.StartsWith(removedPath, StringComparison.Ordinal))
                        doomed.Add(inst);
                }
            }
            foreach (MediaDecoderAudioSignal inst in doomed)
                inst.Dispose();
        }

        /// <summary>
        /// Open a decoder signal for the given path. The optional cachehints are passed
        /// through to the decoder service.
        /// </summary>
        public MediaDecoderAudioSignal(string location, CacheHints cachehints = null)
        {
            _location = location;

            Zalsabex.Media.IDecoder decoder = null;

            try
            {
                // Opens at offset 0 ms; this decoder is kept and used by the first Read if no seek
                // intervenes.
                Status r = Zalsabex.Media.ServiceManager.AudioExtractionService.CreateFileDecoder(location, 0, out decoder, cachehints);
                // Corrupt-looking statuses become CorruptMediaException; any other non-success
                // status becomes a plain Exception naming the location.
                if (Zalsabex.Media.Support.IsCorruptOpenStatus(r))
                    throw new CorruptMediaException("Got " + r.ToString() + " while creating decoder (1)");
                if (r != Status.Success)
                    throw new Exception("failed to open location '" + location + "': " + r.ToString());

                if (!Zalsabex.Media.Support.IsStreamValid(decoder.AudioFileInfo)) throw new CorruptMediaException("Got " + r.ToString() + " while checking for valid stream");
                _framecount = decoder.AudioFileInfo.FrameCount;
                _format = decoder.AudioFileInfo;
                _helper = new DspHelper(_format.BitsPerSample, _format.Channels);
                _decoder = decoder;

                // Registered only after everything succeeded, so a failed construction never
                // appears in _currentFiles.
                lock (_filesLock) _currentFiles.Add(this);
            }
            catch
            {
                // Else we can leak resources, e.g. thousands of audio extractors.
                if (decoder != null)
                    ((IDisposable)decoder).Dispose();
                throw;
            }

            // Float sources are presented as 32-bit integer PCM, since PCM reads repack from the
            // decoder's 32-bit integer samples.
            if (_format.IsFloat)
            {
                _format.IsFloat = false;
                _format.BitsPerSample = 32;
            }
        }

        private readonly StreamFormat _format;
        private readonly DspHelper _helper;
        private IDecoder _decoder;
        /// <summary>
        /// Set once by Dispose; Seek and Read then throw ObjectDisposedException.
        /// </summary>
        private bool _isdisposed;
        /// <summary>
        /// Held for the whole of a Read and by Dispose, serialising reads; always taken before
        /// _lock.
        /// </summary>
        private readonly object _readlock = new object();
        /// <summary>
        /// Protects _position, _seekposition, _decoder, _isdisposed and _read_in_progress. It is
        /// held only briefly, so Seek and FramePosition don't wait for decoding.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Position of the open decoder, where the next read continues if no seek is pending; for
        /// DSD it counts 1-bit samples per channel.
        /// </summary>
        private long _position;
        private long? _framecount;
        private bool _read_in_progress;
        /// <summary>
        /// Target of a pending Seek, applied at the start of the next Read; null when none.
        /// </summary>
        private long? _seekposition;
        private string _location;
        private int[] _pcmbuf;
        /// <summary>
        /// Raw DSD bytes for 1-bit formats, one byte per channel per read unit.
        /// </summary>
        private byte[] _dsdbuf;

        public Zalsabex.Media.FileFormat FileFormat => _decoder.FileFormat;

        /// <summary>
        /// Subscriptions are accepted and discarded; this signal never raises Info.
        /// </summary>
        public event IAudioSignal_InfoDelegate Info
        {
            add { }
            remove { }
        }

        public bool CanSeek => true;

        /// <summary>
        /// Reports a pending seek target if one exists, so callers see the requested position right
        /// after Seek, before any Read applies it.
        /// </summary>
        public long FramePosition
        {
            get
            {
                lock (_lock)
                {
                    return (_seekposition != null) ? _seekposition.Value : _position;
                }
            }
        }

        public long? FrameCount
        {
            get
            {
                return _framecount != null ? _framecount.Value : default(long?);
            }
        }

        public StreamFormat Format => _format;

        /// <summary>
        /// Does not touch the decoder: it only stores the target, or clears a pending target when
        /// asked for the current position. E.g. at position 1000, Seek(5000) then Seek(1000) leaves
        /// no pending seek, so the next Read continues the open decoder.
        /// </summary>
        public void Seek(long whichframe)
        {
            lock (_lock)
            {
                if (_isdisposed)
                {
                    throw new ObjectDisposedException("InProcessDecoderAudioSignal");
                }
                if (_position == whichframe)
                {
                    _seekposition = null;
                    return;
                }
                _seekposition = whichframe;
            }
        }

        /// <summary>
        /// Runs in three stages. Under _lock it validates state, sizes buffers, applies any pending
        /// seek and copies out the decoder and position. It then decodes outside _lock. Finally,
        /// under _lock again, it stores the decoder back and advances the position.
        /// </summary>
        public int Read(byte[] buffer, int offset, int frames)
        {
            Zalsabex.Media.IDecoder dec;
            int a;
            lock (_readlock) // Don't allow concurrent reads
            {
                long pos;
                lock (_lock)
                {
                    if (_isdisposed)
                    {
                        throw new ObjectDisposedException("InProcessDecoderAudioSignal");
                    }

                    // _readlock lets its owning thread re-enter, so this flag is what rejects a
                    // nested Read on the same thread.
                    if (_read_in_progress)
                    {
                        throw new InvalidOperationException();
                    }

                    // DSD needs frames * Channels bytes, e.g. 4096 frames of stereo need 8192
                    // bytes; PCM uses the 32-bit buffer sized by DspHelper.
                    if (_format.BitsPerSample == 1)
                    {
                        if (_dsdbuf == null || _dsdbuf.Length < frames * _format.Channels)
                        {
                            _dsdbuf = new byte[frames * _format.Channels];
                        }
                    }
                    else
                        _helper.EnsureDspBuf(ref _pcmbuf, frames);
                    _read_in_progress = true;

                    if (_seekposition != null)
                    {
                        if (_position == _seekposition.Value)
                            _seekposition = null; // Try and not seek
                    }

                    // A real move disposes the current decoder, so _EnsureDecoder below reopens at
                    // the new position.
                    if (_seekposition != null)
                    {
                        _Locked_KillDecoder();
                        _position = _seekposition.Value;
                        _seekposition = null;
                    }
                    pos = _position;
                    // Working on a local copy lets Seek and FramePosition run while this read
                    // decodes.
                    dec = _decoder;
                }

                a = 0;
                try
                {
                    // Creates a decoder only when dec is null, i.e. on the first read after a seek
                    // or after a failed reopen.
                    _EnsureDecoder(pos, ref dec);

                    Zalsabex.Media.Status r;
                    if (_format.BitsPerSample == 1)
                    {
                        // a counts DSD bytes per channel; a * Channels bytes are copied out.
                        r = dec.ReadDSD(_dsdbuf, frames, out a);

                        if (r == Zalsabex.Media.Status.Success)
                        {
                            Array.Copy(_dsdbuf, 0, buffer, offset, a * _format.Channels);
                        }
                        else
                        {
                            // a is reset so the finally block leaves _position unchanged when the
                            // read fails.
                            a = 0;
                            switch (r)
                            {
                                case Zalsabex.Media.Status.NeedMoreInput:
                                case Zalsabex.Media.Status.CorruptFile:
                                    throw new CorruptMediaException("Got " + r.ToString() + " while reading from stream");
                                case Zalsabex.Media.Status.ExternalProcMissing:
                                    throw new MissingCodecException();
                                default:
                                    throw new Exception("Read failure: " + r.ToString());
                            }
                        }
                    }
                    else
                    {
                        r = dec.Read(_pcmbuf, frames, out a);

                        if (r == Zalsabex.Media.Status.Success)
                        {
                            // Repacks a frames of 32-bit samples to the output depth, which is 32
                            // for sources that were float.
                            _helper.RepackFrom32(_pcmbuf, buffer, offset, a);
                        }
                        else
                        {
                            a = 0;
                            switch (r)
                            {
                                case Zalsabex.Media.Status.NeedMoreInput:
                                case Zalsabex.Media.Status.CorruptFile:
                                    throw new CorruptMediaException("Got " + r.ToString() + " while reading from stream");
                                case Zalsabex.Media.Status.ExternalProcMissing:
                                    throw new MissingCodecException();
                                default:
                                    throw new Exception("Read failure: " + r.ToString());
                            }
                        }
                    }
                }
                finally
                {
                    // Runs on success and on failure, so a decoder reopened during this read is
                    // kept even if decoding then threw.
                    lock (_lock)
                    {
                        _read_in_progress = false;

                        if (dec != null)
                        {
                            if (_isdisposed)
                                dec.Dispose();
                            else
                                _decoder = dec;
                        }
                        
                        // Each DSD byte per channel holds eight 1-bit samples, so a read of 512
                        // bytes moves the position from 0 to 4096.
                        if(_format.BitsPerSample == 1)
                            _position = pos + a*8;
                        else
                            _position = pos + a;
                    }
                }
            }

            return a;
        }

        /// <summary>
        /// The start offset is position / SampleRate * 1000 in whole milliseconds, truncated: frame
        /// 66150 at 44100 Hz gives 1500 ms, and frame 44 gives 0 ms.
        /// </summary>
        private void _EnsureDecoder(long position, ref Zalsabex.Media.IDecoder decoder)
        {
            // An existing decoder is reused and position is ignored, since that decoder already
            // sits at _position.
            if (decoder != null)
                return;

            Zalsabex.Media.Status r = Zalsabex.Media.ServiceManager.AudioExtractionService.CreateFileDecoder(_location,
                                  (int)(((double)position / (double)_format.SampleRate) * 1000),
                                  out decoder);

            switch (r)
            {
                case Zalsabex.Media.Status.NeedMoreInput:
                case Zalsabex.Media.Status.CorruptFile:
                    throw new CorruptMediaException("Got " + r.ToString() + " while creating decoder (2)");
                case Zalsabex.Media.Status.Success:
                    break;
                default:
                    throw new Exception("failed to open location '" + _location + "': " + r.ToString());
            }
        }

        /// <summary>
        /// Caller must hold _lock; after this, the next Read creates a new decoder.
        /// </summary>
        private void _Locked_KillDecoder()
        {
            if (_decoder != null)
            {
                _decoder.Dispose();
                _decoder = null;
            }
        }

        /// <summary>
        /// Takes _readlock first, so it waits for a running Read to finish. It then marks the
        /// instance disposed, unregisters it and disposes the decoder; repeated calls return early.
        /// </summary>
        public void Dispose()
        {
            lock (_readlock) // May as well protect this though I don't know if it's strictly needed.
            {
                lock (_lock)
                {
                    if (_isdisposed)
                        return;
                    _isdisposed = true;

                    lock (_filesLock) _currentFiles.Remove(this);
                    // otherwise it'll be killed once reads are done
                    if (_decoder != null && !_read_in_progress)
                    {
                        _Locked_KillDecoder();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Presents a one-channel signal as two identical channels. Positions, counts and seeking pass
    /// straight through because the frame count is unchanged; only each frame doubles in size.
    /// </summary>
    public class MonoToStereoAudioSignal : IAudioSignal
    {
        private readonly IAudioSignal _backing;
        private readonly StreamFormat _format;

        public MonoToStereoAudioSignal(IAudioSignal backing)
        {
            _backing = backing;
            // Info events from the backing signal are re-raised with this wrapper as the sender;
            // Dispose removes the handler.
            _backing.Info += ev_info;
            _format = new StreamFormat(2, _backing.Format.BitsPerSample, _backing.Format.SampleRate);
        }

        public event IAudioSignal_InfoDelegate Info;
        private void ev_info(IAudioSignal sig, string name, string value)
        {
            if (Info != null)
                Info(this, name, value);
        }

        public bool CanSeek => _backing.CanSeek;

        public long FramePosition => _backing.FramePosition;

        public long? FrameCount => _backing.FrameCount;

        public void Seek(long whichframe)
        {
            _backing.Seek(whichframe);
        }

        public StreamFormat Format => _format;

        /// <summary>
        /// Also disposes the backing signal, so the wrapper owns it.
        /// </summary>
        public void Dispose()
        {
            _backing.Info -= ev_info;
            _backing.Dispose();
        }

        /// <summary>
        /// Scratch buffer for mono data read from the backing signal, grown on demand and reused.
        /// </summary>
        private byte[] _buf;

        /// <summary>
        /// Reads frames mono frames into _buf, then writes each sample twice, left then right, into
        /// buffer at offset, so buffer needs twice the backing bytes per frame. Returns the backing
        /// signal's frame count.
        /// </summary>
        public int Read(byte[] buffer, int offset, int frames)
        {
            if (_backing.Format.BitsPerSample == 1)
            {
                // For 1-bit DSD one byte per frame is requested, and each byte is written to two
                // consecutive output bytes: input bytes A B become A A B B.
                int need = frames;
                if (_buf == null || _buf.Length < need)
                {
                    _buf = new byte[need];
                }
                int got = _backing.Read(_buf, 0, frames);

                unsafe
                {
                    fixed (byte* pin = _buf)
                    fixed (byte* pout = buffer)
                    {
                        for (int i = 0; i < got; i++)
                        {
                            pout[offset + i * 2] = pin[i];
                            pout[offset + i * 2 + 1] = pin[i];
                        }
                    }
                }

                return got;
            }
            else
            {
                // E.g. 1024 frames of 16-bit mono need 2048 bytes here and produce 4096 bytes of
                // output.
                int need = frames * _backing.Format.BytesPerFrame;

                if (_buf == null || _buf.Length < need)
                {
                    _buf = new byte[need];
                }

                int n = _backing.Read(_buf, 0, frames);

                unsafe
                {
                    // The output depth equals the backing depth, so the switch selects which
                    // sample width to duplicate.
                    switch (_format.BitsPerSample)
                    {
                        case 16:
                            fixed (byte* bpin = _buf)
                            fixed (byte* bpout = buffer)
                            {
                                short* pin = (short*)bpin;
                                short* pout = (short*)(bpout + offset);
                                for (int i = 0; i < n; i++)
                                {
                                    pout[i * 2] = pin[i];
                                    pout[i * 2 + 1] = pin[i];
                                }
                            }
                            break;
                        case 24:
                            fixed (byte* bpin = _buf)
                            fixed (byte* bpout = buffer)
                            {
                                byte* pout = (bpout + offset);
                                for (int i = 0; i < n; i++)
                                {
                                    // 24-bit samples have no native type, so the 3-byte sample at
                                    // bpin[3i] is copied to output bytes 6i..6i+2 and again to
                                    // 6i+3..6i+5.
                                    pout[i * 6] = pout[i * 6 + 3] = bpin[i * 3];
                                    pout[i * 6 + 1] = pout[i * 6 + 4] = bpin[i * 3 + 1];
                                    pout[i * 6 + 2] = pout[i * 6 + 5] = bpin[i * 3 + 2];
                                }
                            }
                            break;
                        case 32:
                            fixed (byte* bpin = _buf)
                            fixed (byte* bpout = buffer)
                            {
                                int* pin = (int*)bpin;
                                int* pout = (int*)(bpout + offset);
                                for (int i = 0; i < n; i++)
                                {
                                    pout[i * 2] = pin[i];
                                    pout[i * 2 + 1] = pin[i];
                                }
                            }
                            break;
                        // Depths other than 16, 24 and 32 are not supported and throw.
                        default:
                            throw new InvalidOperationException();
                    }

                    return n;
                }
            }
        }
    }
}
