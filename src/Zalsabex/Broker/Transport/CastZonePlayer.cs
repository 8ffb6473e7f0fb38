using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Zalsabex.Audio;
using Zalsabex.Audio.Cast;
using Zalsabex.Audio.UPnP;
using Base;
using Zalsabex.BitsManagement;
using Zalsabex.Broker.Api;
using Zalsabex.Http;
using Zalsabex.Logging;
using Eldelin;
using Utils = Base.Utils;
using Action = System.Action;

namespace Zalsabex.Broker.Transport
{
    [System.Security.SuppressUnmanagedCodeSecurity]
    public sealed class CastZonePlayer : ZonePlayerBase
    {
        readonly Zalsabex.Logging.Logger Log;

        // Cast-specific dsp/volume names that nonetheless still use Zalsabex volume/dsp modules client-side as if they were slimdevices (see zoneplayerbase::UpdateSignalPath)
        static string[] dspVolumeExceptions = new string[] { "Chromecast Audio" };

        /// <summary>
        /// Pairs a broker endpoint with its cast device integration. It holds no resources of its
        /// own.
        /// </summary>
        sealed class CastEndpoint : IDisposable
        {
            readonly CastZonePlayer _zp;
            internal readonly Endpoint Endpoint;
            internal readonly CastDevice Device;
            internal readonly CastEndpointIntegration EndpointIntegration;
            internal Logger Log => Device.Log;

            public CastEndpoint(CastZonePlayer zp, Endpoint endpoint, CastEndpointIntegration endpointintegration, bool multizone)
            {
                _zp = zp;
                Endpoint = endpoint;
                EndpointIntegration = endpointintegration;
                Device = endpointintegration.Device;
            }

            public void Dispose()
            {
            }
        }

        readonly List<CastEndpoint> _endpoints;
        AudioStream _stream;
        int _original_samplerate;
        readonly Zalsabex.Http.HttpServer _http = new Zalsabex.Http.HttpServer(0, 100, null, null, ZalsabexPorts.EphemeralPortRange);

        public CastZonePlayer(State state, IEnumerable<Endpoint> realeps, IEnumerable<CastEndpointIntegration> endpoints)
            : base(state, realeps)
        {
            Log = new Logger(
                debugflag: "castdebug",
                gate: Bits.Gate(new[] { "zalsabex.broker.transport.cast_debug" }),
                prefixes: new[] { "cast", string.Join(" + ", endpoints.Select(x => x.ToString())) }
            );

            // Endpoints and integrations are paired by position, and the longer sequence is
            // truncated. Both inputs are enumerated more than once, so they must give the same
            // order each time.
            _endpoints = realeps.Zip(endpoints, (x,y)=>new CastEndpoint(this,x,y,realeps.Count()>1)).ToList();

            UpdateSignalPath();

            // Device events are subscribed on the first device only. Dispose unsubscribes from
            // that same device.
            var device = endpoints.First().Device;

            device.TransportControl += OnDeviceTransportControl;
            device.ReceiverStatusChanged += OnReceiverStatusChanged; // DSP changes etc
            device.MediaStatusChanged += OnMediaStatusChanged;
            device.TimeUpdate += OnTimeUpdate;
            device.PlaybackEnded += OnPlaybackEnded;

            _http.Start();
            _http.HandleRequest += ev_http_request;
            _http.DebugMessage += m => Log.WriteDebug("[HTTP] "+m);
            _http.ErrorMessage += (m, e) => {
                if (e!=null)
                    Log.WriteException(m, e);
                else
                    Log.WriteError("[http] "+m);
            };
        }

        private void UpdateSignalPath()
        {
            var output = new List<SignalPathElement>();

            var device = _endpoints.First().Device;

            var receiverStatus = device.ReceiverStatus;
            var volumeStatus = receiverStatus?.CastVolumeStatus;
            var eqStatus = receiverStatus?.UserEQ;

            // A shelf with zero gain adds no element to the signal path; only non-zero gain is
            // reported.
            if (eqStatus?.LowShelf?.GainDb != null && eqStatus.LowShelf.GainDb != 0d)
                output.Add(new EQSignalPathElement(SignalPathQuality.HighQuality, "bass", eqStatus.LowShelf.GainDb ));

            if (eqStatus?.HighShelf?.GainDb != null && eqStatus.HighShelf.GainDb != 0d)
                output.Add(new EQSignalPathElement(SignalPathQuality.HighQuality, "treble", eqStatus.HighShelf.GainDb ));

            if (eqStatus?.PeakingEQs?.Count>0)
                output.Add(new ParametricEQSignalPathElement(eqStatus.PeakingEQs.Count, null));

            // When the level is unknown it counts as 1, so the volume is reported as passthrough
            // rather than attenuating.
            if (volumeStatus?.VolumeControlType == CastReceiverChannel.CastVolumeStatus.ControlType.Attenuation || dspVolumeExceptions.Contains(device.Model)) {
                // Could probably just unconditionally always add this - being 100% for attenuation and maybe not being right for .fixed though.
                if ((volumeStatus?.Level ?? 1) < 1)
                    output.Add(new DigitalVolumeSignalPathElement(SignalPathQuality.HighQuality, 0d, "attenuating", "db", null));
                else
                    output.Add(new DigitalVolumeSignalPathElement(SignalPathQuality.Lossless, 0d, "passthrough", "db", null));
            }

            output.Add(new OutputSignalPathElement(OutputSignalPathElementType.Local_Other, SignalPathQuality.Lossless, null, null));

            UpdatePostOutputSignalPath(_endpoints.First().Device, output);
        }

        CastHttpResponder _httpResponder;
        CastHttpResponder _previousHttpResponder;

        protected override void StartStream(StartStreamParameters ps)
        {
            lock (_lock)
            {
                _original_samplerate = ps.Stream.Format.SampleRate;

                var elements = _endpoints.Select(ep => new OutputSignalPathElement(OutputSignalPathElementType.Cast, SignalPathQuality.Lossless, ep.Device.DescriptiveName, null)).ToList();

                _stream_env = ps.Env;
                _stream = GetDefaultEndpointStream(ps, _endpoints.Select<CastEndpoint, IAudioDevice>(x => x.Device).ToList(), elements);

                var path = "/" + Guid.NewGuid().ToString("n");

                // Order matters here. The generation two back is disposed first, then the current
                // one is stopped and kept as previous, so GETs still in flight for it keep
                // resolving until the next StartStream.
                _previousHttpResponder?.Dispose();
                _httpResponder?.Stop();
                _previousHttpResponder = _httpResponder;
                // Each stream gets a fresh random path. Device media status and HTTP requests are
                // matched to the right generation by this path.
                _httpResponder = new CastHttpResponder(_stream, path);

                foreach (var endpoint in _endpoints) {
                    // Address possibly IPv6
                    var ipaddr = endpoint.Device.Client.LocalEndPoint.Address;
                    // The cast device is given a URL built from the local address of its own
                    // connection. A literal IPv6 address would need brackets in the URL.
                    Utils.EnsureIPv4Address(ref ipaddr);

                    // Avoid address being IPv6
                    var url = $"http://{ipaddr}:{_http.BoundPort}{path}";
                    Log.WriteTrace("URL: {0}", LogRedaction.UrlForLog(url));

                    endpoint.Device.StartStream(
                        url: url,
                        mimeType: "audio/flac",
                        streamType: CastMediaChannel.StreamType.Live /* wait for eof so play can finish and report the proper last position upon ended */
                        );
                }
            }
        }

        protected override void EndStream()
        {
            lock (_lock)
            {
                foreach (var endpoint in _endpoints)
                    endpoint.Device.Stop();

                CastResponderLifecycle.DisposePair(ref _httpResponder, ref _previousHttpResponder);
            }
        }

        protected override void PauseStream()
        {
            lock (_lock) {
                foreach (var endpoint in _endpoints)
                    endpoint.Device.Pause();
            }
        }

        protected override void UnpauseStream()
        {
            lock (_lock) {
                foreach (var endpoint in _endpoints)
                    endpoint.Device.Unpause();
            }
        }

        void ev_http_request(HttpTransaction tx)
        {
            CastHttpResponder responder, previous;
            lock (_lock)
            {
                // While a retry has the new responder in flight (hello preamble not yet done),
                // hand a racing data GET to it rather than answering from the old corpse. Once
                // the new request has won, a stale old-generation GET matches neither path.
                responder = _httpResponder;
                previous = _previousHttpResponder;
            }
            // The current responder is checked before the previous one. When both paths are known,
            // a request goes to the newer generation; any other path gets 404.
            if (responder != null && tx.Request.Path == responder.Path) {
                responder.HandleHttpRequest(tx);
            } else if (previous != null && tx.Request.Path == previous.Path) {
                previous.HandleHttpRequest(tx);
            } else {
                tx.Response.Respond(HttpStatusCode.NotFound);
            }
        }

        private void OnDeviceTransportControl(string control)
        {
            // A deselected device ends the stream as a lost endpoint instead of being passed on as
            // a transport command.
            if (control == "deselected"){
                Log.WriteWarning("[cast] deselected, lost endpoint");
                OnStreamEnded(PlayFeedbackType.StoppedLostEndpoint);
            } else {
                OnTransportControl(control);
            }
        }

        private void OnReceiverStatusChanged(CastReceiverChannel.CastReceiverStatus receiverStatus)
        {
            // triggered by DSP changes like mute/volume, EQ, speakers added/removed from group, etc.

            UpdateSignalPath();
        }

        void OnMediaStatusChanged(CastMediaChannel.MediaStatus mediaStatus)
        {
            var id = mediaStatus?.Media?.ContentId;
            // Only status for the media at the current responder's path updates playback time.
            // Reports about an earlier stream URL are ignored.
            if (id != null && _httpResponder!=null && id.Contains(_httpResponder.Path))
                if (mediaStatus.CurrentTime.HasValue)
                    OnTimeUpdate(mediaStatus.CurrentTime.Value);
        }

        void OnTimeUpdate(double time)
        {
            // time in source samplerate
            if (_stream == null)
                return;
            // Converts seconds reported by the device into a sample count at the source rate,
            // truncating toward zero. For example, 12.5 s at 44100 Hz gives 551250 samples.
            var src_samples = (long)(time * _original_samplerate);
            // time in allowable (to devices) samplerate
            var dst_samples = (long)(time * _stream.Format.SampleRate);

            lock (_lock) {
                if (_httpResponder!=null)
                    _httpResponder.StreamPlaybackSamplePosition = dst_samples;
            }
            OnStreamTime(src_samples); // confusingly, SamplePosition is src samples a lot of places / therefore this is ok
        }

        void OnPlaybackEnded(CastCalriRiolicationChannel.PlaybackEndedReason playbackEndedReason)
        {
            var feedbackType = CastPlaybackEnd.StreamEndFor(playbackEndedReason);
            // Some end reasons map to no stream end. Those are logged and nothing is reported.
            if (feedbackType is null) {
                Log.WriteDebug($"Playback ended with {playbackEndedReason} reason — no stream end reported");
                return;
            }
            if (feedbackType == PlayFeedbackType.StoppedError)
                Log.WriteWarning("[cast] playback ended: error");
            else
                Log.WriteInfo("[cast] playback ended: end of stream");
            OnStreamEnded(feedbackType.Value);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) {
                // Done under the player lock so it cannot run alongside StartStream swapping
                // responders.
                lock (_lock) {
                    CastResponderLifecycle.DisposePair(ref _httpResponder, ref _previousHttpResponder);
                    _http.Dispose();
                    var device = _endpoints.First().Device;
                    device.TransportControl -= OnDeviceTransportControl;
                    device.ReceiverStatusChanged -= OnReceiverStatusChanged;
                    device.MediaStatusChanged -= OnMediaStatusChanged;
                    device.TimeUpdate -= OnTimeUpdate;
                    device.PlaybackEnded -= OnPlaybackEnded;
                }
            }
        }

        /// <summary>
        /// Encodes one stream generation to FLAC and serves it over HTTP. At most one response owns
        /// it at a time, and the encoder is freed through the lifecycle once the last response
        /// completes.
        /// </summary>
        private class CastHttpResponder : IDisposable
        {
            private readonly object _lock;
            private readonly Zalsabex.Logging.Logger _logger;
            public string Path { get; }
            private readonly AudioStream _audioStream;
            private readonly StreamFormat _streamFormat;

            private readonly CastResponderLifecycle _lifecycle;
            private IntPtr _flacEncoder;
            /// <summary>
            /// Held in a field so the delegate stays reachable for as long as native code may call
            /// it; a collected delegate would leave libFLAC with a dangling pointer.
            /// </summary>
            private FLAC__StreamEncoderWriteCallback _flacEncoderWriteCallback;
            private uint _flacBlockSize;
            private bool _encoderFresh; // true when a new encoder has accepted no PCM yet (its first blocks hold the STREAMINFO-bearing FLAC header HttpAudioEndpoint sniffs to parse the stream format) — a request must respond without discarding it
            private CancellationTokenSource _cts = new CancellationTokenSource();
            private readonly Queue<byte[]> _httpOutputQueue;

            public long StreamPlaybackSamplePosition { set => _lifecycle.StreamPlaybackSamplePosition = value; }

            private volatile bool _isDone;
            public bool IsDone => _isDone;

            private volatile bool _isStopped;
            public bool IsStopped => _isStopped;

            private volatile bool _isDisposed;

            const long KMaxBufferDurationSeconds = 10;
            /// <summary>
            /// Seconds of audio pulled from the stream but not yet played, using integer division.
            /// For example, 1000000 pulled minus 600000 played at 48000 Hz is 400000 / 48000, which
            /// gives 8 s.
            /// </summary>
            long BufferedSeconds => (_audioStream.PositionSamples - _lifecycle.ReadStreamPlaybackSamplePosition()) / _streamFormat.SampleRate;

            public CastHttpResponder(AudioStream audioStream, string path)
            {
                _logger = new Zalsabex.Logging.Logger(null, "castdebug", Bits.Gate(new[] { "zalsabex.broker.transport.cast_debug" }), new[] { "cast/httpresponder", path });
                _lock = new object();
                _audioStream = audioStream;
                _streamFormat = audioStream.Format;
                // Encoder disposal deferred to ResponseCompleted: the encoder is fed by the
                // AudioStream callback thread, so it must not be destroyed while an HTTP
                // completion (or a newer preamble write on this same stream) is using it.
                _lifecycle = new CastResponderLifecycle(DeleteFlacEncoder);
                Path = path;

                _httpOutputQueue = new Queue<byte[]>();
                _isDone = false;
                _isStopped = false;
                _isDisposed = false;
                // The native buffer is only valid during the callback, so it is copied out before
                // being queued. Returning 0 reports a successful write to libFLAC.
                _flacEncoderWriteCallback = (IntPtr encoder, IntPtr buffer, IntPtr bytes, int samples, int current_frame, IntPtr client_data) => {
                    var encodedAudioBuffer = new byte[bytes.ToInt32()];
                    Marshal.Copy(buffer, encodedAudioBuffer, 0, encodedAudioBuffer.Length);
                    lock (_lock)
                        _httpOutputQueue.Enqueue(encodedAudioBuffer);
                    return 0;
                };
                lock (_lock)
                    InitFlacEncoderLocked();
            }

            /// <summary>
            /// Callers hold _lock. This replaces _flacEncoder without deleting any old one, so an
            /// existing encoder must be deleted first.
            /// </summary>
            void InitFlacEncoderLocked()
            {
                _flacEncoder = FLAC__stream_encoder_new();
                if (_flacEncoder == IntPtr.Zero)
                    throw new InvalidOperationException("failed to create flac encoder");
                FLAC__stream_encoder_set_channels(_flacEncoder, (uint)_streamFormat.Channels);
                FLAC__stream_encoder_set_bits_per_sample(_flacEncoder, (uint)_streamFormat.BitsPerSample);
                FLAC__stream_encoder_set_sample_rate(_flacEncoder, (uint)_streamFormat.SampleRate);
                // Level 6 is used, on libFLAC's 0 to 8 scale; output stays lossless at any level.
                FLAC__stream_encoder_set_compression_level(_flacEncoder, 6);
                // A non-zero result means initialisation failed. The encoder state is included in
                // the message.
                if (FLAC__stream_encoder_init_stream(_flacEncoder, _flacEncoderWriteCallback, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero) != 0)
                    throw new InvalidOperationException("init failed:" + FLAC__stream_encoder_get_state(_flacEncoder).ToString());
                // Read after init, because the block size is fixed only once the encoder is
                // initialised.
                _flacBlockSize = FLAC__stream_encoder_get_blocksize(_flacEncoder);
                _encoderFresh = true;
            }

            // Recycles the one active encoder for a new response. Used when a retry's GET lands
            // on a responder that has already fed PCM — resetting guarantees the genuinely new
            // connection a preamble whose first blocks carry the FLAC STREAMINFO header,
            // instead of the discarded corpse's leftover blocks. Called only while this
            // generation is still active, so the callback thread isn't concurrently feeding
            // until the next Process call.
            void ResetEncoderForNewResponseLocked()
            {
                // Finish before delete so libFLAC can close its stream. Anything it writes is
                // dropped by the Clear below.
                if (_flacEncoder != IntPtr.Zero) {
                    FLAC__stream_encoder_finish(_flacEncoder);
                    DeleteFlacEncoder(); // drop this generation's already-encoded bytes
                }
                _httpOutputQueue.Clear();
                _isDone = false; // the finish above re-fired the write callback before clearing
                InitFlacEncoderLocked();
            }

            public void HandleHttpRequest(HttpTransaction tx)
            {
                _logger.WriteInfo($"GOT REQUEST {tx.Request.Method} {tx.Request.Path}");
                _logger.WriteInfo("  current path: " + Path);

                var claimCts = new CancellationTokenSource();
                Action onReleased = () => {
                    try { claimCts.Cancel(); } catch (ObjectDisposedException) { }
                };
                int claimGeneration;
                // Only one response may own the responder at a time. The generation number lets a
                // later Release tell whether it still owns the claim.
                if (!_lifecycle.TryClaim(out claimGeneration, onReleased)) {
                    // A prior response is still owned by this responder (the client opened a new
                    // connection after the first request left idle). The new request must win
                    // and the stale response be freed, not indefinitely turned away with 503.
                    _logger.WriteDebug("concurrent request for an already-active responder; preempting the stale response");
                    // The preempt path fires the earlier owner's onReleased. That cancels its
                    // claim token, so its Task.Delay wait ends and its body completes.
                    claimGeneration = _lifecycle.PreemptAndClaim(onReleased);
                }
                // Publishes this request's token so that Stop and Dispose cancel the wait of the
                // newest response, not an older one.
                Interlocked.Exchange(ref _cts, claimCts);
                var waitToken = claimCts.Token;

                // Recycle the already-active encoder if it has fed PCM without winning a
                // response: a retry's GET can win Claim() before the hello preamble is
                // written, and burning a fresh encoder then hands the old FLAC STREAMINFO
                // caveat to a connection that never saw it. A brand-new encoder's
                // backlog is kept — under the latest-wins preamble replacement it may begin
                // with the STREAMINFO header required to parse the stream format.
                lock (_lock) {
                    // An encoder that has already accepted PCM is rebuilt, so this response starts
                    // with a FLAC header. An encoder that is still fresh keeps its queued header
                    // blocks. Nothing is reset after Stop or Dispose.
                    if (!_encoderFresh && !_isStopped && !_isDisposed) {
                        ResetEncoderForNewResponseLocked();
                    }
                    // From here on, any later request on this responder counts as a reuse and
                    // triggers a reset.
                    _encoderFresh = false;
                }

                _logger.WriteTrace("request matches current stream");

                tx.Response.Headers.SetNormalizedHeader("Content-Type", "audio/flac");
                tx.Response.Headers.SetNormalizedHeader("Access-Control-Allow-Origin", "*");
                tx.Response.BeginResponse(HttpStatusCode.OK, async httpBuffer => {
                    void CompleteLastBuffer()
                    {
                        httpBuffer.Buffer = Array.Empty<byte>();
                        httpBuffer.Offset = 0;
                        httpBuffer.Count = 0;
                        httpBuffer.IsLastBuffer = true;
                        httpBuffer.Complete();
                    }

                    while (true)
                    {
                        byte[] encodedAudioBuffer;
                        lock (_lock)
                        {
                            // Bail out once the responder is dead (stopped or disposed): the encoder is
                            // nulled under the same lock in Dispose, so re-check on every iteration
                            // rather than assuming FLAC__stream_encoder_finish still has an encoder to finish.
                            if (_isStopped || _isDisposed || (_httpOutputQueue.Count == 0 && IsDone))
                            {
                                CompleteLastBuffer();
                                break;
                            }
                            else if (_httpOutputQueue.Count > 0)
                            {
                                // Output already present
                                encodedAudioBuffer = _httpOutputQueue.Dequeue();
                            }
                            else
                            {
                                // Need to wait for more output
                                encodedAudioBuffer = null;
                            }
                        }

                        if (encodedAudioBuffer != null)
                        {
                            httpBuffer.Buffer = encodedAudioBuffer;
                            httpBuffer.Offset = 0;
                            httpBuffer.Count = encodedAudioBuffer.Length;
                            httpBuffer.Complete();
                            break;
                        }
                        else
                        {
                            // if buffer is below desired level, fill it, if not wait
                            if (BufferedSeconds < KMaxBufferDurationSeconds)
                            {
                                lock (_lock)
                                {
                                    if (_flacEncoder != IntPtr.Zero) {
                                        // One encoder block of PCM is read and encoded; its FLAC
                                        // frames reach the queue through the write callback.
                                        var pcm = new AudioBuffer(_audioStream.Env);
                                        var nsamples = _audioStream.Read(pcm, (int)_flacBlockSize);
                                        if (nsamples > 0) {
                                            var dsphelper = new DspHelper(_streamFormat.BitsPerSample, _streamFormat.Channels);
                                            int[] samples32 = null;
                                            dsphelper.EnsureDspBuf(ref samples32, nsamples);
                                            dsphelper.UnpackTo32(pcm.ByteBuffer, 0, nsamples, samples32, false);
                                            FLAC__stream_encoder_process_interleaved(_flacEncoder, samples32, (uint)nsamples);
                                            // loop round to send the output or feed more buffers
                                            continue;
                                        }
                                        // At the end of the stream, finishing flushes the remaining
                                        // encoded frames through the write callback into the
                                        // queue. _lock is re-entrant for this thread, so the
                                        // callback's enqueue does not block.
                                        FLAC__stream_encoder_finish(_flacEncoder); // Causes a call to the write callback before returning.
                                        DeleteFlacEncoder(); // Callback can't run concurrently (both run under _lock), so safe to return once output is dispatched.
                                    }
                                }
                                // done, loop round to send what is left
                                _isDone = true;
                            }
                            else
                            {
                                // wait until there is more queued output
                                try {
                                    // The wait ends early when this claim is preempted, or on Stop
                                    // or Dispose. The cancellation is turned into a normal end of
                                    // the response.
                                    await Task.Delay(HttpAudioEndpoint.KWaitIntervalMilliseconds, waitToken);
                                } catch (OperationCanceledException) {
                                    CompleteLastBuffer();
                                    break;
                                }
                            }
                        }
                    }
                }, () => {
                    // Release this responder's claim, but only if it still owns it — a
                    // completion racing a preempt must not free the newer request's response.
                    _lifecycle.Release(claimGeneration);
                });
            }

            public void Stop()
            {
                lock (_lock)
                    _isStopped = true;
                // Cancels whichever claim token is current, so a response waiting for output ends
                // promptly.
                try { Volatile.Read(ref _cts).Cancel(); } catch (ObjectDisposedException) { }
                // Owner release only — the encoder outlives a torn-down response until
                // ResponseCompleted. If a new request is already sending, its completion
                // frees it; else the final in-flight completion does.
                _lifecycle.ReleaseForTeardown();
            }

            void DeleteFlacEncoder()
            {
                lock (_lock) {
                    if (_flacEncoder != IntPtr.Zero) {
                        _logger.WriteInfo("delete flac encoder");
                        FLAC__stream_encoder_delete(_flacEncoder);
                        _flacEncoder = IntPtr.Zero;
                    }
                }
            }

            public void Dispose()
            {
                // keep this idempotent...
                lock (_lock)
                {
                    // A second call returns here, before the token is cancelled and disposed
                    // again.
                    if (_isDisposed)
                    {
                        return;
                    }

                    _isStopped = true;
                    // Called inside _lock; the lock is re-entrant, and the response loop checks
                    // _isDisposed under the same lock before touching the encoder.
                    DeleteFlacEncoder();
                    _isDisposed = true;
                }

                var cts = Volatile.Read(ref _cts);
                try { cts.Cancel(); } catch (ObjectDisposedException) { }
                // Only the token that is current at this moment is disposed. Tokens replaced
                // earlier were never stored here again.
                cts.Dispose();
                _lifecycle.ReleaseForTeardown();
            }

            #region FLAC

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            delegate int FLAC__StreamEncoderWriteCallback(IntPtr encoder, IntPtr buffer, IntPtr bytes, int samples, int current_frame, IntPtr client_data);

            [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
            static extern int FLAC__stream_encoder_init_stream(IntPtr encoder, FLAC__StreamEncoderWriteCallback write_cb, IntPtr seek_callback, IntPtr tell_callback, IntPtr metadata_callback, IntPtr client_data);

            [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
            static extern IntPtr FLAC__stream_encoder_new();

            [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
            static extern int FLAC__stream_encoder_process_interleaved(IntPtr encoder, [In] int[] buffer, uint samples);

            [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
            static extern int FLAC__stream_encoder_finish(IntPtr encoder);

            [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
            static extern int FLAC__stream_encoder_get_state(IntPtr encoder);

            [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
            static extern int FLAC__stream_encoder_delete(IntPtr encoder);

            [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
            static extern int FLAC__stream_encoder_set_channels(IntPtr encoder, uint value);

            [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
            static extern int FLAC__stream_encoder_set_bits_per_sample(IntPtr encoder, uint value);

            [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
            static extern int FLAC__stream_encoder_set_sample_rate(IntPtr encoder, uint value);

            [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
            static extern int FLAC__stream_encoder_set_compression_level(IntPtr encoder, uint value);

            [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
            static extern int FLAC__stream_encoder_set_do_mid_side_stereo(IntPtr encoder, int value);

            [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
            static extern uint FLAC__stream_encoder_get_blocksize(IntPtr encoder);
            #endregion
        }
    }
}
