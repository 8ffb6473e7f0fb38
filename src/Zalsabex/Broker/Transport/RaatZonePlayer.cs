/*
 * Plays one audio stream in sync on a group of network endpoints for one zone. StartStream builds
 * a processed stream for each endpoint, with endpoints that need the same conversion plan sharing
 * one sample-rate conversion step. It then chains asynchronous stages: prepare each device for its
 * format, sync clocks, create the remote stream, and finally start a sender thread that paces
 * packets against the clock master's time. The nested Endpoint class wraps one device's transport
 * client and holds its state machine, stream sequence counters and dropout history, and raises
 * events that the zone player turns into stream-end feedback. Zone-player state is guarded by
 * _lock, and the start-up stages and sender loop compare a captured stream id against
 * _active_stream_id so that a newer start or an end makes earlier work give up.
 */
#define TRACE
#define DEBUG

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Net;

using Zalsabex;
using Zalsabex.Broker.Api;
using Zalsabex.Audio;
using Zalsabex.JSONExtensions;

namespace Zalsabex.Broker.Transport
{
    public sealed class RaatZonePlayer : ZonePlayerBase
    {
        /// <summary>
        /// Set when the "raattrace" command-line option is present; it gates only WriteDebug
        /// output, while WriteTrace and WriteWarning always log.
        /// </summary>
        private static bool _debug = CommandLine.Get("raattrace") != null;
        /// <summary>
        /// Read with GetBool(true) in EnsurePrepared, so the FLAC wire codec stays allowed unless
        /// this bit is explicitly turned off.
        /// </summary>
        private static Zalsabex.BitsManagement.Bit __raat_flac_bit = Zalsabex.BitsManagement.Bits.Get("zalsabex.broker.raat_flac");
        /// <summary>
        /// Per-endpoint lifecycle: Idle until a setup succeeds (Prepared), Buffering on the first
        /// stream response, Ready on a Ready response or after the 10 s wait, Playing after Start,
        /// Paused after Stop. EndStream returns an active endpoint to Prepared, and a teardown or a
        /// Lost response returns it to Idle.
        /// </summary>
        public enum DeviceState
        {
            Idle,
            Prepared,
            Buffering,
            Ready,
            Playing,
            Paused
        }

        /// <summary>
        /// Exclusive upper limit for sample rates carried in the FLAC streamable subset.
        /// </summary>
        public const int FlacStreamableSubsetSampleRateLimit = 655360;

        /// <summary>
        /// True if the sample rate can be carried with the FLAC wire codec:
        /// any rate below 65536 Hz, and from 65536 Hz up to the limit only multiples of 10.
        /// </summary>
        public static bool ShouldUseFlacWireCodec(int sampleRate)
        {
            // Worked cases: 44100 passes because it is below 65536; 88200 and 352800 pass because
            // they are at least 65536, below the limit and divisible by 10; 65537 fails the
            // divisibility test; 705600 fails the limit; zero and negative rates fail the first
            // test.
            return sampleRate > 0
                && sampleRate < FlacStreamableSubsetSampleRateLimit
                && (sampleRate < 65536 || sampleRate % 10 == 0);
        }

        /// <summary>
        /// Wraps one device's transport client and tracks its setup, stream and playback state. The
        /// zone player drives it in order: EnsurePrepared, CreateStream, WaitForReady, Start, with
        /// Stop and EndStream for pause and end. Device failures are reported back through the
        /// events below.
        /// </summary>
        public class Endpoint
        {
            public readonly Zalsabex.Broker.Transport.Endpoint TransportEndpoint;
            /// <summary>
            /// Owning zone player, used for logging, for its _lock and for its _active_stream_id
            /// when a prepare times out.
            /// </summary>
            public readonly RaatZonePlayer _zp;
            public readonly RaatAudioDeviceBase Device;
            public readonly RaatTransportClient Client;
            public readonly EndpointIntegration EndpointIntegration;
            /// <summary>
            /// Replaced on every successful setup with a FLAC or raw-TCP source matching the
            /// negotiated wire codec; the previous source is disposed first.
            /// </summary>
            public RaatAudioSource AudioSource;
            /// <summary>
            /// ClockPort and AudioPort come from the setup reply and are reset to 0 on a Lost
            /// response; ClockEndpoint and AudioEndpoint read them on each access.
            /// </summary>
            public int ClockPort;
            public int AudioPort;
            private DeviceState _state;
            /// <summary>
            /// Copied from _current_stream_seq by CreateStream; WaitForReady compares the two to
            /// tell whether its stream has since been replaced or torn down.
            /// </summary>
            private int _stream_seq = 0; // sequence of current stream requests (only written by the caller that increments..)
            /// <summary>
            /// Incremented by CreateStream and by the teardown in EnsurePrepared; a stream callback
            /// whose captured sequence differs from this value is dropped.
            /// </summary>
            private int _current_stream_seq = 0; // sequence of stream requests that we think the device knows about

            //
            // transport state
            //

            internal string WireCodec;
            /// <summary>
            /// Env and Stream are assigned by StartStream, and cleared and disposed by
            /// _Locked_ClearStream.
            /// </summary>
            internal AudioEnv Env;
            /// <summary>
            /// Clock-master time up to which packets have been written; the sender loop keeps
            /// writing packets while this is behind the current time.
            /// </summary>
            internal long LastWriteNs;
            /// <summary>
            /// SamplesPerPacket, NsPerPacket and Buffer are set by the sender thread before its
            /// loop starts, from the audio source block size and the stream format.
            /// </summary>
            internal int SamplesPerPacket;
            internal long NsPerPacket;
            internal AudioStream Stream;
            internal AudioBuffer Buffer;
            /// <summary>
            /// Count of frames already sent on this stream, passed to SendFrames as the packet's
            /// position.
            /// </summary>
            internal long StreamSample;
            /// <summary>
            /// Stream position handed to Start; a pause advances it by the samples played so far,
            /// so a resume continues where playback stopped.
            /// </summary>
            internal long StartStreamSample;

            //
            // setup state
            //

            private const int PrepareTimeoutMs = 15000; // How long to wait for a prepare to succeed

            /// <summary>
            /// Time source synced to the device's clock port; _StartStream2 resets it and syncs
            /// once, then the sender's resync step syncs it every 2 s.
            /// </summary>
            public RaatClockSource ClockSource = new RaatClockSource();
            /// <summary>
            /// Signalled when the device reports Ready, and also set to release blocked
            /// WaitForReady callers whenever the stream is replaced, ended or torn down.
            /// </summary>
            private ManualResetEvent _ready_mre = new ManualResetEvent(false); // tracks whether the ep is ready to accept start commands
            /// <summary>
            /// Counts setups sent, decides whether a setup reply is still current, and remembers
            /// the format the device is prepared for.
            /// </summary>
            private readonly RaatSetupTracker<StreamFormat> _setup = new RaatSetupTracker<StreamFormat>();

            //
            // Error Handling
            //

            private class _Dropout
            {
                public readonly int Frames;
                public readonly DateTime Time = DateTime.Now;
                public _Dropout(int frames) { Frames = frames; }
            }
            /// <summary>
            /// Kept in arrival order, oldest first, so OnDropout can prune expired entries from the
            /// front; cleared on a new stream's first response.
            /// </summary>
            private LinkedList<_Dropout> _dropouts = new LinkedList<_Dropout>();

            /// <summary>
            /// Raised after a Lost setup response, outside the zone player lock, with the device's
            /// resume flag and its optional reason text.
            /// </summary>
            public event Action<Endpoint /* endpoint */, bool /* resume */, string /* reason */> Lost;
            public event Action<Endpoint> TooManyDropouts;
            public event Action<Endpoint> DeviceOpenFailed;
            public event Action<Endpoint> DeviceInitFailed;
            public event Action<Endpoint> DeviceInUse;
            /// <summary>
            /// Carries a device message from the setup channel; the zone player reads its
            /// signal_path list.
            /// </summary>
            public event Action<Endpoint, Base.JDictionary> OutputMessage;

            /// <summary>
            /// Starts in Idle with a raw-TCP audio source; the source is swapped for a
            /// codec-specific one once a setup succeeds.
            /// </summary>
            public Endpoint(RaatZonePlayer zoneplayer, Zalsabex.Broker.Transport.Endpoint ep, EndpointIntegration epi, RaatAudioDeviceBase device)
            {
                _zp = zoneplayer;
                TransportEndpoint = ep;
                Device = device;
                Client = device.Client;
                State = DeviceState.Idle;
                EndpointIntegration = epi;
                AudioSource = new RaatTcpAudioSource(Client.HasChannelMappingSupport);
                _zp.WriteTrace("Endpoint {1} Initial State: {0}", _state, Device);
            }

            /// <summary>
            /// A new IPEndPoint is built on each read, so it reflects the current ports, which are
            /// 0 before setup and after a Lost response.
            /// </summary>
            public IPEndPoint ClockEndpoint { get { return new IPEndPoint(Device.Address, ClockPort); } }
            public IPEndPoint AudioEndpoint { get { return new IPEndPoint(Device.Address, AudioPort); } }

            public DeviceState State {
                get { return _state; }
                // Logs only real transitions; setting the same state again is silent.
                set { if (_state != value) { _zp.WriteTrace("Endpoint {2} State Changed: {0} => {1}", _state, value, Device); } _state = value; } 
            }
            public StreamFormat PreparedFormat { get { return _setup.PreparedFormat; } }

            /// <summary>
            /// Makes the device ready for format and reports through cb_prepared(success,
            /// did_work), where did_work is true only when a new setup actually succeeded.
            /// Completion comes from whichever happens first: the setup reply or the 15 s timeout.
            /// The shared done flag, checked under _zp._lock on both paths, keeps cb_prepared from
            /// running twice between them.
            /// </summary>
            public void EnsurePrepared(StreamFormat format, int stream_id, Action<bool /* success */, bool /* did work */> cb_prepared)
            {
                bool done = false;

                // Fast path with no network traffic; did_work is false, so StartStream skips the
                // device's resync delay.
                if (State == DeviceState.Prepared && _setup.IsPreparedFor(format))
                {
                    cb_prepared(true, false); // this is already the stream for this device
                    return;
                }

                // Tears down a prepared or streaming setup before a new one. Incrementing
                // _current_stream_seq makes late responses from the old stream's callback be
                // ignored, and setting _ready_mre releases any thread waiting for the old stream
                // to become ready.
                if (State == DeviceState.Prepared || State == DeviceState.Ready || State == DeviceState.Buffering)
                {
                    // For now, we only support one stream per client at a time. Tear down the old stream
                    Client.Teardown(_ => { });
                    _setup.TornDown();
                    _current_stream_seq++;
                    _ready_mre.Set();
                    State = DeviceState.Idle;
                }

                // make sure we don't get deadlocked if the setup fails for some unknown reason (the device isn't responding on its port, etc.)
                CallingThread.Current.AddOneShotTimer(PrepareTimeoutMs, () =>
                {
                    bool reconnect = false;
                    lock (_zp._lock)
                    {
                        // A newer stream id means this prepare no longer matters, so the timer
                        // does nothing even if the setup never replied.
                        if (_zp._active_stream_id != stream_id)
                        {
                            return; // left over request. it's good to just give up, because this means the command is invalid anyway
                        }

                        if (!done)
                        {
                            _zp.WriteWarning("Failed to prepare {0} in {1}ms. Giving up", Device, PrepareTimeoutMs);
                            done = true;
                            // The reconnect is deferred to after the lock is released, so
                            // Device.Reconnect does not run while _zp._lock is held.
                            reconnect = true;
                            cb_prepared(false, false);
                            State = DeviceState.Idle;
                        }
                    }
                    if (reconnect)
                    {
                        Device.Reconnect(Client);
                    }
                });

                // Null selects raw PCM; "flac" is the only other value chosen here.
                string wire_codec = null;
                // Only use the FLAC wire codec when the device advertises it and the sample rate
                // fits the FLAC streamable subset. Loopback RAAT server endpoints stay on raw PCM.
                bool isLoopbackRaatServer = Device is RaatServerAudioDevice srv
                    && (srv.MachineId == Eldelin.MachineId.GetMachineId()
                        || srv.MachineId == Eldelin.MachineId.GetLastMachineId());
                // Every condition must hold: the feature bit allows it, the device is not a
                // loopback server, the client lists "flac" among its codecs, and the format is not
                // 1-bit. For example, 24-bit 96000 Hz to a device listing "flac" gets "flac",
                // while a 1-bit format gets raw PCM even if the device lists "flac".
                bool allowRaatFlacWire = __raat_flac_bit.GetBool(true)
                    && !isLoopbackRaatServer
                    && Client.SupportedCodecs != null && Client.SupportedCodecs.Contains("flac")
                    && format.BitsPerSample != 1;
                if (allowRaatFlacWire && ShouldUseFlacWireCodec(format.SampleRate))
                {
                    wire_codec = "flac";
                }
                else if (allowRaatFlacWire)
                {
                    // Logged only when FLAC was otherwise allowed, so this trace marks the sample
                    // rate as the sole reason for falling back to PCM.
                    _zp.WriteTrace("FLAC available for {0} but {1} Hz is outside the FLAC streamable subset; using raw PCM",
                      Device, format.SampleRate);
                }

                // Token for this setup; OnReply uses it to reject replies that belong to an older
                // setup.
                int setup = _setup.SetupSent();

                // Handles each setup response on its own. Output messages, device failures and
                // Lost are acted on whether or not this prepare has already completed, while
                // success, teardown and other responses complete a pending prepare.
                Client.Setup(format, wire_codec, (response, clock_port, audio_port, msg) =>
                {
                    // response to the setup (response may be 'failed')
                    Action next = () => { };

                    lock (_zp._lock) // this lock is necessary so we are ordered with respect to Teardown response
                    {
                        // Passes the token, whether this reply counts as a prepare for format (a
                        // success that has not already timed out), and whether it is a teardown.
                        // When the tracker returns false the reply is ignored entirely.
                        if (!_setup.OnReply(setup, response == RaatSetupResponse.Success && !done, response == RaatSetupResponse.Teardown, format))
                        {
                            return;
                        }
                        if (response == RaatSetupResponse.Success)
                        {
                            if (!done)
                            {
                                // The ports, codec and audio source are recorded before
                                // cb_prepared runs, because the next stage reads AudioSource and
                                // the ports straight away.
                                done = true;
                                ClockPort = clock_port;
                                AudioPort = audio_port;
                                WireCodec = wire_codec;
                                AudioSource?.Dispose();
                                if (wire_codec != null)
                                {
                                    AudioSource = new RaatFlacAudioSource(Client.HasChannelMappingSupport);
                                }
                                else
                                {
                                    AudioSource = new RaatTcpAudioSource(Client.HasChannelMappingSupport);
                                }
                                State = DeviceState.Prepared;
                                cb_prepared(true, true); // success
                            }
                        }
                        else if (response == RaatSetupResponse.OutputMessage)
                        {
                            // The device-event callbacks here and below run while _zp._lock is
                            // held.
                            OutputMessage?.Invoke(this, msg);
                        }
                        else if (response == RaatSetupResponse.DeviceOpenFailed)
                        {
                            DeviceOpenFailed?.Invoke(this);
                        }
                        else if (response == RaatSetupResponse.DeviceInitFailed)
                        {
                            DeviceInitFailed?.Invoke(this);
                        }
                        else if (response == RaatSetupResponse.DeviceInUse)
                        {
                            DeviceInUse?.Invoke(this);
                        }
                        else if (response == RaatSetupResponse.Lost)
                        {
                            // Lost: the endpoint returns to Idle with its ports cleared and the
                            // tracker marked unprepared. resume is true only when a message is
                            // present and its "resume" value is true; a null message gives resume
                            // false and a null reason.
                            _zp.WriteTrace("Got 'lost' response");
                            State = DeviceState.Idle;
                            ClockPort = 0;
                            AudioPort = 0;
                            _setup.Unprepared();
                            bool resume = false;
                            if (msg != null)
                            {
                                if (msg.GetOptBool("resume") == true)
                                {
                                    resume = true;
                                }
                            }
                            next = () =>
                            {
                                if (Lost != null)
                                {
                                    Lost(this, resume, msg == null ? null : msg.GetOptString("reason"));
                                }
                            };
                        }
                        else if (response == RaatSetupResponse.Teardown)
                        {
                            // A teardown drops a prepared device back to Idle; if this prepare is
                            // still pending, it also completes as a failure.
                            if (State == DeviceState.Prepared)
                            {
                                State = DeviceState.Idle;
                            }
                            if (!done)
                            {
                                done = true;
                                State = DeviceState.Idle;
                                cb_prepared(false, false);
                            }
                        }
                        else
                        {
                            // Any other response also fails a pending prepare and leaves the
                            // endpoint Idle.
                            if (!done)
                            {
                                done = true;
                                State = DeviceState.Idle;
                                cb_prepared(false, false);
                            }
                        }
                    }

                    next();
                });
            }

            /// <summary>
            /// Keeps a 30 s sliding window of dropout frame counts and raises TooManyDropouts when
            /// the window totals more than 3 s of audio at the prepared sample rate. Example at
            /// 44100 Hz: the limit is 132300 frames, so three dropouts of 50000 frames within 30 s
            /// total 150000 and trigger it. Nothing is counted while no format is prepared.
            /// </summary>
            private void OnDropout(int frames)
            {
                var fmt = _setup.PreparedFormat;
                if (fmt == null)
                {
                    return;
                }

                DateTime cutoff = DateTime.Now - new TimeSpan(0, 0, 30);
                while (true)
                {
                    // Because entries are in arrival order, pruning stops at the first entry still
                    // inside the window.
                    if (_dropouts.Count == 0 || _dropouts.First.Value.Time >= cutoff)
                    {
                        break;
                    }
                    _dropouts.RemoveFirst();
                }

                _dropouts.AddLast(new _Dropout(frames));

                // A failure to report the dropout to the signal path is logged, and the dropout
                // still counts toward the limit.
                try
                {
                    TransportEndpoint.SignalPath.NotifyDropout(frames, fmt.SampleRate);
                }
                catch (Exception e)
                {
                    _zp.WriteWarning("Failed to count a dropout: {0}", e);
                }

                int count = 0;
                foreach (var dropout in _dropouts)
                {
                    count += dropout.Frames;
                }

                // Compares frames against three seconds' worth of frames. Nothing is cleared after
                // the event fires, so each later dropout in the window fires it again while the
                // total stays above the limit.
                if (count > fmt.SampleRate * 3) // 3s of dropouts in the last 30s
                {
                    _zp.WriteWarning("Too many dropouts (>3s dropped out in the last 30s). Killing stream");
                    if (TooManyDropouts != null)
                    {
                        TooManyDropouts(this);
                    }
                }
            }

            //
            // Stream State Control
            //

            public void CreateStream(int stream_id, int next_seqnumber, int nak_port, double buffer_size, double ready_threshold, Action<bool /* success */> cb_success)
            {
                // Asks the device to open stream stream_id and reports through cb_success once, on
                // the first response: true only when that first response is Buffering. Later Ready
                // and Dropout responses update the state and the dropout window.
                bool first_response = true;
                // The new sequence number is captured by the callback and also stored in both
                // counters, so callbacks from earlier streams fail the check below.
                int seq = _stream_seq = ++_current_stream_seq;
                // Set followed by Reset wakes every thread blocked in WaitForReady for the
                // previous stream, then leaves the event closed until this stream becomes ready.
                _ready_mre.Set(); // Trigger all nonblocking waiters to wake up and fail out because their stream id is bogus
                _ready_mre.Reset(); // Reset for the next stream
                Client.Stream(stream_id, next_seqnumber, nak_port, buffer_size, ready_threshold, (response, nsamples) =>
                {
                    if (seq != _current_stream_seq)
                    {
                        return;
                    }
                    // The first response of any kind moves the endpoint to Buffering; if it is
                    // already Ready, the checks below move it on to Ready within the same call.
                    if (first_response) 
                    {
                        _dropouts.Clear();
                        first_response = false;
                        State = DeviceState.Buffering;
                        cb_success(response == RaatStreamResponse.Buffering);
                    }
                    if (response == RaatStreamResponse.Ready)
                    {
                        State = DeviceState.Ready;
                        _ready_mre.Set();
                    }
                    if (response == RaatStreamResponse.Dropout)
                    {
                        OnDropout(nsamples);
                    }
                });
            }
            /// <summary>
            /// Blocks for up to 10 s while the endpoint is Buffering, and returns immediately in
            /// any other state. On timeout for the current stream the endpoint is treated as Ready,
            /// and the waiting callers are released so playback can proceed.
            /// </summary>
            public void WaitForReady()
            {
                if (State != DeviceState.Buffering)
                {
                    return;
                }

                if (!_ready_mre.WaitOne(10000))
                {
                    // Equal counters mean no CreateStream or teardown has happened since this
                    // stream was created, so the timeout belongs to the current stream.
                    if (_stream_seq == _current_stream_seq)
                    {
                        _zp.WriteWarning("Endpoint failed to become ready in 10s. Proceeding in state {0}", State);
                        State = DeviceState.Ready;
                        _ready_mre.Set(); // unblock any nonblocking waiters as well
                    }
                    else
                    {
                        _zp.WriteTrace("Endpoint failed to become ready due to stream change");
                    }
                }
            }
            /// <summary>
            /// Valid only from Ready or Paused, and throws otherwise. A null time asks the device
            /// to start as soon as it can, using min_offset_ns. The state becomes Playing as soon
            /// as the request is sent; cb_started_time runs only if the reply carries a start time.
            /// </summary>
            public void Start(long? time, long streamsample, long? min_offset_ns, Action<long> cb_started_time)
            {
                if (State == DeviceState.Ready || State == DeviceState.Paused)
                {
                    Client.Start(time, streamsample, min_offset_ns, (status, time_opt) =>
                    {
                        if (time_opt.HasValue)
                        {
                            cb_started_time(time_opt.Value);
                        }
                    });
                    State = DeviceState.Playing;
                }
                else
                {
                    throw new InvalidOperationException("invalid state: " + State);
                }
            }
            /// <summary>
            /// Pauses an active endpoint and throws in any other state; the sender loop calls it
            /// only for Playing, Buffering or Ready endpoints.
            /// </summary>
            public void Stop()
            {
                if (State == DeviceState.Playing || State == DeviceState.Buffering || State == DeviceState.Ready)
                {
                    Client.Stop(_ => { });
                    State = DeviceState.Paused;

                    _ready_mre.Reset(); // device is going to flush, so we can no longer count on being "ready"
                }
                else
                {
                    throw new InvalidOperationException();
                }
            }
            /// <summary>
            /// A soft end keeps the device prepared for its format, so the next prepare for the
            /// same format can take the fast path. A Paused endpoint is always ended hard. In a
            /// multi-endpoint zone each end is followed by a 100 ms pause on the calling thread. A
            /// hard end also tears down the setup, even when the endpoint was already Prepared or
            /// Idle.
            /// </summary>
            public void EndStream(bool hard=false, bool is_multizone=false)
            {
                hard |= State == DeviceState.Paused;
                if (State == DeviceState.Buffering || State == DeviceState.Playing || State == DeviceState.Paused || State == DeviceState.Ready)
                {
                    State = DeviceState.Prepared;
                    _ready_mre.Set();
                    Client.EndStream();
                    if (is_multizone)
                    {
                        Thread.Sleep(100);
                    }
                }
                if (hard)
                {
                    Client.Teardown(_ => { });
                    _setup.TornDown();
                    State = DeviceState.Idle;
                }
            }

            /// <summary>
            /// Tears down only a Prepared endpoint, under the zone player lock; the ready event and
            /// the audio and clock sources are handled after the lock is released.
            /// </summary>
            public void Dispose()
            {
                lock (_zp._lock)
                {
                    if (State == DeviceState.Prepared)
                    {
                        Client.Teardown(_ => { });
                        _setup.TornDown();
                        State = DeviceState.Idle;
                    }
                }
                _ready_mre.Set();
                AudioSource.Dispose();
                ClockSource.Dispose();
            }
        }

        /// <summary>
        /// Zone-wide state: Preparing from StartStream until _StartStream4, then Playing and Paused
        /// toggled by PauseStream and UnpauseStream, and Idle again when the stream is cleared.
        /// </summary>
        public enum ZonePlayerState
        {
            Idle,
            Preparing,
            Playing,
            Paused
        }

        /// <summary>
        /// Id of the stream currently being started or played, or -1 after a clear; every
        /// stale-work check compares against it.
        /// </summary>
        int _active_stream_id;
        /// <summary>
        /// Source of new stream ids; StartStream advances it and wraps from int.MaxValue to 0
        /// instead of overflowing to a negative value.
        /// </summary>
        int _next_streamid = Eldelin.Utils.Random.Next(int.MaxValue);
        readonly List<Endpoint> _endpoints = new List<Endpoint>();
        ZonePlayerState _zpstate = ZonePlayerState.Idle;
        /// <summary>
        /// Wakes the sender loop out of its 50 ms wait on pause, unpause and stream end.
        /// </summary>
        AutoResetEvent _ev = new AutoResetEvent(false);
        /// <summary>
        /// Used to convert clock-master times into sample positions for stream-time and clipping
        /// reports.
        /// </summary>
        StreamFormat _original_format; // format requested by the remote end
        /// <summary>
        /// The top multiplexer and any shared post-conversion multiplexers of the current stream;
        /// all are disposed and removed when the stream is cleared.
        /// </summary>
        List<AudioStreamMultiplexer> _multiplexers = new List<AudioStreamMultiplexer>();
        object _lock = new object();
        /// <summary>
        /// The sender thread; it is non-null from _StartStream4 until _Locked_ClearStream hands it
        /// to the caller to join.
        /// </summary>
        Thread _thread;

        /// <summary>
        /// Pairs the i-th endpoint integration with the i-th transport endpoint by position and
        /// subscribes the zone player's handlers to each endpoint's events.
        /// </summary>
        public RaatZonePlayer(Broker.State state, IEnumerable<Broker.Transport.Endpoint> realeps, IEnumerable<RaatEndpointIntegration> endpoints)
            : base(state, realeps)
        {
            int i = 0;
            var realep_list = realeps.ToList();
            foreach (var device in endpoints)
            {
                var ep = new Endpoint(this, realep_list[i], device, device.Device);
                ep.Lost += ev_lost_endpoint;
                ep.TooManyDropouts += ev_too_many_dropouts;
                ep.DeviceOpenFailed += ev_device_open_failed;
                ep.DeviceInitFailed += ev_device_init_failed;
                ep.DeviceInUse += ev_device_in_use;
                ep.OutputMessage += ev_output_message;
                _endpoints.Add(ep);
                i++;
            }
        }

        /// <summary>
        /// The logging helpers prefix every line with LogTag and a fixed zone-player tag; debug
        /// lines are written only when _debug is set.
        /// </summary>
        private void WriteDebug(string s)
        {
            if (_debug)
            {
                Base.Log.WriteDebug("[" + LogTag + "] [zoneplayer/raat] " + s);
            }
        }
        private void WriteDebug(string s, params object[] args)
        {
            WriteDebug(string.Format(s, args));
        }
        private void WriteTrace(string s)
        {
            Base.Log.WriteTrace("[" + LogTag + "] [zoneplayer/raat] " + s);
        }
        private void WriteTrace(string s, params object[] args)
        {
            WriteTrace(string.Format(s, args));
        }
        private void WriteWarning(string s)
        {
            Base.Log.WriteWarning("[" + LogTag + "] [zoneplayer/raat] " + s);
        }
        private void WriteWarning(string s, params object[] args)
        {
            WriteWarning(string.Format(s, args));
        }

        /// <summary>
        /// Reads the "signal_path" list from a device message and converts each entry by its "type"
        /// string into a signal path element, then publishes the list for that device. Types
        /// matching no branch add nothing. An entry that throws during parsing becomes an
        /// UnknownSignalPathElement, so the elements after it stay in order. A message without a
        /// signal_path list is ignored.
        /// </summary>
        private void ev_output_message(Endpoint ep, Base.JDictionary msg)
        {
            if (msg.GetOptObject("signal_path") is Base.JList signal_path)
            {
                var elements = new List<SignalPathElement>();
                foreach (var elt in signal_path)
                {
                    // Defaults to LowQuality, so an entry that fails before its quality is parsed
                    // is reported as unknown with LowQuality.
                    SignalPathQuality quality = SignalPathQuality.LowQuality;
                    // Gives None for a downward rate conversion when both rates are present, and
                    // the parsed quality otherwise. Example: 192000 to 96000 gives None, while
                    // 44100 to 88200, or a missing rate, gives the parsed quality.
                    SignalPathQuality GetSampleRateConversionQuality()
                    {
                        var from_sample_rate = elt.GetOptInt("from_sample_rate");
                        var to_sample_rate = elt.GetOptInt("to_sample_rate");
                        return from_sample_rate != null && to_sample_rate != null && to_sample_rate < from_sample_rate ? SignalPathQuality.None : quality;
                    }
                    try
                    {
                        string type = elt.GetString("type");
                        string quality_str = elt.GetOptString("quality");

                        if (type == null)
                        {
                            throw new Exception("expected type ");
                        }
                        // The parsed quality applies to most branches below; a few ignore it or
                        // use the rate-conversion quality instead.
                        quality = ConvertQuality(quality_str);

                        if (type == "volume_normalization")
                        {
                            // This element takes no quality; its gain is read with GetDouble and
                            // cast to double.
                            elements.Add(new VolumeNormalizationSignalPathElement(
                                (double)elt.GetDouble("gain")
                            ));
                        }
                        else if (type == "digital_volume")
                        {
                            // A missing gain becomes NaN, and the unit passed is fixed as "db".
                            elements.Add(new DigitalVolumeSignalPathElement(
                                quality,
                                elt.GetOptDouble("gain") ?? double.NaN,
                                elt.GetOptString("value"),
                                "db",
                                elt.GetOptString("sub_type")
                            ));
                        }
                        else if (type == "analog_volume")
                        {
                            elements.Add(new AnalogVolumeSignalPathElement(
                                quality,
                                elt.GetDouble("gain")
                            ));
                        }
                        else if (type == "dsd_to_pcm")
                        {
                            elements.Add(new DsdToPcmSignalPathElement(
                                elt.GetInt("from_sample_rate"),
                                elt.GetInt("to_sample_rate"),
                                GetSampleRateConversionQuality()
                            ));
                        }
                        else if (type == "dsd_encapsulate")
                        {
                            DsdEncapsulateMethod method;
                            // Unrecognised method strings map to EncapsulateUnknown instead of
                            // failing the entry.
                            switch (elt.GetString("method"))
                            {
                                case "dop":
                                    method = DsdEncapsulateMethod.EncapsulateDop;
                                    break;
                                case "dcs":
                                    method = DsdEncapsulateMethod.EncapsulateDcs;
                                    break;
                                default:
                                    method = DsdEncapsulateMethod.EncapsulateUnknown;
                                    break;
                            }

                            elements.Add(new DsdEncapsulateSignalPathElement(
                                method
                            ));
                        }
                        else if (type == "pcm_to_dsd")
                        {
                            // This conversion is passed a null quality, unlike the other rate
                            // conversions.
                            elements.Add(new PcmToDsdSignalPathElement(
                                elt.GetInt("from_sample_rate"),
                                elt.GetInt("to_sample_rate"),
                                null
                            ));
                        }
                        else if (type == "pcm_sample_rate_conversion")
                        {
                            elements.Add(new SampleRateConversionSignalPathElement(
                                elt.GetInt("from_sample_rate"),
                                elt.GetInt("to_sample_rate"),
                                null,
                                GetSampleRateConversionQuality(),
                                null
                            ));
                        }
                        else if (type == "dsd_sample_rate_conversion")
                        {
                            elements.Add(new DsdSampleRateConversionSignalPathElement(
                                GetSampleRateConversionQuality(),
                                elt.GetInt("from_sample_rate"),
                                elt.GetInt("to_sample_rate")
                            ));
                        }
                        else if (type == "amplifier")
                        {
                            elements.Add(new AmplifierSignalPathElement(
                                quality,
                                elt.GetOptString("method"),
                                elt.GetOptString("value")
                            ));
                        }
                        else if (type == "invert_phase")
                        {
                            elements.Add(new InvertPhaseSignalPathElement());
                        }
                        else if (type == "mono")
                        {
                            elements.Add(new DownmixToMonoSignalPathElement());
                        }
                        else if (type == "dsp")
                        {
                            // From here on, many type strings build the same generic DSP element,
                            // with a sub-type of the form type_name plus "_" plus the reported
                            // sub_type. Each fills different positional slots with its preset,
                            // mode, numeric value, string value or sample rates and leaves the
                            // other slots null.
                            elements.Add(new DspSignalPathElement(
                                quality,
                                elt.GetOptString("sub_type"),
                                null, null, null, null, null, null, null, null, null
                            ));
                        }
                        else if (type == "astell_kern")
                        {
                            elements.Add(new DspSignalPathElement(
                                quality,
                                "astell_kern_" + elt.GetOptString("sub_type"),
                                elt.GetOptString("preset"),
                                null, null, null, null, null, null, null,
                                elt.GetOptString("mode")
                            ));
                        }
                        else if (type == "mark_levinson")
                        {
                            elements.Add(new DspSignalPathElement(
                                quality,
                                "mark_levinson_" + elt.GetOptString("sub_type"),
                                null, null, null, null, null, null, null, null,
                                elt.GetOptString("mode")
                            ));
                        }
                        else if (type == "trinnov")
                        {
                            elements.Add(new DspSignalPathElement(
                                quality,
                                "trinnov_" + elt.GetOptString("sub_type"),
                                null, null, null, null, null, null, null, null, null
                            ));
                        }
                        else if (type == "lyngdorf")
                        {
                            elements.Add(new DspSignalPathElement(
                                quality,
                                "lyngdorf_" + elt.GetOptString("sub_type"),
                                null,
                                elt.GetOptDouble("true_peak"),
                                null, null, null, null, null, null,
                                elt.GetOptString("mode")
                            ));
                        }
                        else if (type == "monoprice")
                        {
                            elements.Add(new DspSignalPathElement(
                                quality,
                                "monoprice_" + elt.GetOptString("sub_type"),
                                null, null, null, null, null, null, null,
                                elt.GetOptString("preset"),
                                elt.GetOptString("mode")
                            ));
                        }
                        else if (type == "electrocompaniet")
                        {
                            var value = elt.GetOptString("value");
                            elements.Add(new DspSignalPathElement(
                                quality,
                                "electrocompaniet_" + elt.GetOptString("sub_type"),
                                null, null, null,
                                value,
                                null, null, null, null, null
                            ));
                        }
                        else if (type == "q_acoustics")
                        {
                            elements.Add(new DspSignalPathElement(
                                quality,
                                "q_acoustics_" + elt.GetOptString("sub_type"),
                                null, null, null, null, null, null, null, null, null
                            ));
                        }
                        else if (type == "cocktail")
                        {
                            elements.Add(new DspSignalPathElement(
                                quality,
                                "cocktail_" + elt.GetOptString("sub_type"),
                                elt.GetOptString("preset"),
                                null, null, null, null, null, null, null, null
                            ));
                        }
                        else if (type == "novatron")
                        {
                            elements.Add(new DspSignalPathElement(
                                quality,
                                "novatron_" + elt.GetOptString("sub_type"),
                                elt.GetOptString("preset"),
                                null, null, null, null, null, null, null, null
                            ));
                        }
                        else if (type == "dutch_dutch")
                        {
                            elements.Add(new DspSignalPathElement(
                                quality,
                                "dutch_dutch_" + elt.GetOptString("sub_type"),
                                null, null,
                                elt.GetOptDouble("value"),
                                null, null, null, null,
                                elt.GetOptString("preset"),
                                null
                            ));
                        }
                        else if (type == "lumin")
                        {
                            var value = elt.GetOptString("value");
                            elements.Add(new DspSignalPathElement(
                                quality,
                                "lumin_" + elt.GetOptString("sub_type"),
                                null, null, null,
                                value,
                                null, null, null, null, null
                            ));
                        }
                        else if (type == "auralic")
                        {
                            // Branches that carry from_sample_rate and to_sample_rate use the
                            // rate-conversion quality rule above instead of the parsed quality.
                            elements.Add(new DspSignalPathElement(
                                GetSampleRateConversionQuality(),
                                "auralic_" + elt.GetOptString("sub_type"),
                                null, null, null, null, null,
                                elt.GetOptInt("from_sample_rate"),
                                elt.GetOptInt("to_sample_rate"),
                                null, null
                            ));
                        }
                        else if (type == "t+a")
                        {
                            elements.Add(new DspSignalPathElement(
                                quality,
                                "t_a_" + elt.GetOptString("sub_type"),
                                null, null,
                                elt.GetOptDouble("gain"),
                                null, null, null, null, null,
                                elt.GetOptString("mode")
                            ));
                        }
                        else if (type == "dcs")
                        {
                            elements.Add(new DspSignalPathElement(
                                quality,
                                "dcs_" + elt.GetOptString("sub_type"),
                                null, null, null, null, null, null, null, null,
                                elt.GetOptString("mode")
                            ));
                        }
                        else if (type == "bohmer")
                        {
                            elements.Add(new DspSignalPathElement(
                                quality,
                                "bohmer_" + elt.GetOptString("sub_type"),
                                null, null,
                                elt.GetOptDouble("value"),
                                null, null, null, null, null, null
                            ));
                        }
                        else if (type == "minidsp")
                        {
                            elements.Add(new DspSignalPathElement(
                                quality,
                                "minidsp_" + elt.GetOptString("sub_type"),
                                null, null, null, null, null, null, null, null,
                                elt.GetOptString("mode")
                            ));
                        }
                        else if (type == "dirac")
                        {
                            elements.Add(new DspSignalPathElement(
                                quality,
                                "dirac_" + elt.GetOptString("sub_type"),
                                null, null, null, null, null, null, null,
                                elt.GetOptString("preset"),
                                elt.GetOptString("mode")
                            ));
                        }
                        else if (type == "dynaudio")
                        {
                            elements.Add(new DspSignalPathElement(
                                quality,
                                "dynaudio_" + elt.GetOptString("sub_type"),
                                null, null, null, null, null, null, null,
                                elt.GetOptString("preset"),
                                elt.GetOptString("mode")
                            ));
                        }
                        else if (type == "buchardt")
                        {
                            elements.Add(new DspSignalPathElement(
                                quality,
                                "buchardt_" + elt.GetOptString("sub_type"),
                                null, null, null, null, null, null, null,
                                elt.GetOptString("preset"),
                                null
                            ));
                        }
                        else if (type == "platin")
                        {
                            elements.Add(new DspSignalPathElement(
                                quality,
                                "platin_" + elt.GetOptString("sub_type"),
                                null, null, null, null, null, null, null,
                                elt.GetOptString("preset"),
                                null
                            ));
                        }
                        else if (type == "escape")
                        {
                            elements.Add(new DspSignalPathElement(
                                quality,
                                "escape_" + elt.GetOptString("sub_type"),
                                null, null, null, null, null, null, null, null,
                                elt.GetOptString("mode")
                            ));
                        }
                        else if (type == "wisa")
                        {
                            elements.Add(new WisaSignalPathElement(
                                quality,
                                "wisa_" + elt.GetOptString("sub_type"),
                                elt.GetOptString("wisa_device_name")
                            ));
                        }
                        else if (type == "bel_canto")
                        {
                            var value = elt.GetOptString("value");
                            elements.Add(new DspSignalPathElement(
                                quality,
                                "bel_canto_" + elt.GetOptString("sub_type"),
                                null, null, null,
                                value,
                                null, null, null, null, null
                            ));
                        }
                        else if (type == "metronome")
                        {
                            var value = elt.GetOptString("value");
                            elements.Add(new DspSignalPathElement(
                                quality,
                                "metronome_" + elt.GetOptString("sub_type"),
                                null, null, null,
                                value,
                                null, null, null, null, null
                            ));
                        }
                        else if (type == "naim")
                        {
                            elements.Add(new DspSignalPathElement(
                                quality,
                                "naim_" + elt.GetOptString("sub_type"),
                                null, null,
                                elt.GetOptDouble("value"),
                                null, null, null, null, null, null
                            ));
                        }
                        else if (type == "primare")
                        {
                            elements.Add(new DspSignalPathElement(
                                quality,
                                "primare_" + elt.GetOptString("sub_type"),
                                null, null, null, null, null, null, null, null, null
                            ));
                        }
                        else if (type == "wattson")
                        {
                            elements.Add(new DspSignalPathElement(
                                quality,
                                "wattson_" + elt.GetOptString("sub_type"),
                                null, null, null, null, null, null, null, null,
                                elt.GetOptString("mode")
                            ));
                        }
                        else if (type == "piega")
                        {
                            elements.Add(new DspSignalPathElement(
                                quality,
                                "piega_" + elt.GetOptString("sub_type"),
                                null, null, null, null, null, null, null, null, null
                            ));
                        }
                        else if (type == "sonoro")
                        {
                            // The "speaker" field is placed in its own positional slot rather than
                            // in the string value slot.
                            var value = elt.GetOptString("speaker");
                            elements.Add(new DspSignalPathElement(
                                quality,
                                "sonoro_" + elt.GetOptString("sub_type"),
                                null, null, null, null,
                                value,
                                null, null, null, null
                            ));
                        }
                        else if (type == "wireless_transmission")
                        {
                            // A missing is_mqa flag is treated as false for both the wireless and
                            // wired transmission elements.
                            elements.Add(new WirelessTransmissionSignalPathElement(
                                quality,
                                elt.GetInt("bits_per_sample"),
                                elt.GetInt("sample_rate"),
                                elt.GetOptBool("is_mqa") ?? false
                            ));
                        }
                        else if (type == "wired_transmission")
                        {
                            elements.Add(new WiredTransmissionSignalPathElement(
                                quality,
                                elt.GetInt("bits_per_sample"),
                                elt.GetInt("sample_rate"),
                                elt.GetOptBool("is_mqa") ?? false
                            ));
                        }
                        else if (type == "weiss")
                        {
                            elements.Add(new DspSignalPathElement(
                                GetSampleRateConversionQuality(),
                                "weiss_" + elt.GetOptString("sub_type"),
                                null, null,
                                elt.GetOptDouble("value"),
                                null, null,
                                elt.GetOptInt("from_sample_rate"),
                                elt.GetOptInt("to_sample_rate"),
                                null, null
                            ));
                        }
                        else if (type == "elac_alchemy")
                        {
                            var value = elt.GetOptDouble("value");
                            elements.Add(new DspSignalPathElement(
                                    quality,
                                    "elac_alchemy_" + elt.GetOptString("sub_type"),
                                    null, null,
                                    value,
                                    null, null, null, null, null, null
                                ));
                        }
                        else if (type == "elac")
                        {
                            elements.Add(new DspSignalPathElement(
                                quality,
                                "elac_" + elt.GetOptString("sub_type"),
                                null, null, null, null, null, null, null, null, null
                            ));
                        }
                        else if (type == "valbedor")
                        {
                            var value = elt.GetOptString("value");
                            elements.Add(new DspSignalPathElement(
                                    quality,
                                    "valbedor_" + elt.GetOptString("sub_type"),
                                    null, null, null,
                                    value,
                                    null, null, null, null,
                                    elt.GetOptString("mode")
                                ));
                        }
                        else if (type == "storm_audio")
                        {
                            elements.Add(new DspSignalPathElement(
                                    quality,
                                    "storm_audio_" + elt.GetOptString("sub_type"),
                                    null, null,
                                    elt.GetOptDouble("value"),
                                    null, null, null, null,
                                    elt.GetOptString("preset"),
                                    elt.GetOptString("mode")
                                ));
                        }
                        else if (type == "emotiva")
                        {
                            elements.Add(new DspSignalPathElement(
                                    quality,
                                    "emotiva_" + elt.GetOptString("sub_type"),
                                    null, null, null, null, null, null, null, null, null
                                ));
                        }
                        else if (type == "waversa")
                        {
                            elements.Add(new DspSignalPathElement(
                                    quality,
                                    "waversa_" + elt.GetOptString("sub_type"),
                                    null, null,
                                    elt.GetOptDouble("value"),
                                    null, null, null, null, null,
                                    elt.GetOptString("mode")
                                ));
                        }
                        else if (type == "telnorex")
                        {
                            var value = elt.GetOptDouble("value");
                            var speaker = elt.GetOptString("speaker");
                            // The connection id is the device's InternalModel when the device is a
                            // RaatAudioDevice, and null for any other device type.
                            var device = ep.Device;
                            var connectionId = (device as RaatAudioDevice)?.InternalModel;
                            elements.Add(new DspSignalPathElement(
                                    quality,
                                    "telnorex_" + elt.GetOptString("sub_type"),
                                    speaker,
                                    null,
                                    value,
                                    null,
                                    connectionId,
                                    null, null, null,
                                    elt.GetOptString("mode")
                                ));
                        }
                        else if (type == "galvelin")
                        {
                            var value = elt.GetOptString("value");
                            elements.Add(new DspSignalPathElement(
                                    quality,
                                    "galvelin_" + elt.GetOptString("sub_type"),
                                    null, null, null,
                                    value,
                                    null, null, null, null, null
                                ));
                        }
                        else if (type == "avm")
                        {
                            var value = elt.GetOptString("value");
                            elements.Add(new DspSignalPathElement(
                                    quality,
                                    "avm_" + elt.GetOptString("sub_type"),
                                    null, null, null,
                                    value,
                                    null, null, null, null, null
                                ));
                        }
                        else if (type == "sonus_faber")
                        {
                            elements.Add(new DspSignalPathElement(
                                    quality,
                                    "sonus_faber_" + elt.GetOptString("sub_type"),
                                    null, null, null, null, null, null, null, null,
                                    elt.GetOptString("mode")
                                ));
                        }
                        else if (type == "jbl")
                        {
                            elements.Add(new DspSignalPathElement(
                                    quality,
                                    "jbl_" + elt.GetOptString("sub_type"),
                                    null, null, null, null, null, null, null, null,
                                    elt.GetOptString("mode")
                                ));
                        }
                        else if (type == "harman_kardon")
                        {
                            elements.Add(new DspSignalPathElement(
                                    quality,
                                    "harman_kardon_" + elt.GetOptString("sub_type"),
                                    null, null, null, null, null, null, null, null,
                                    elt.GetOptString("mode")
                                ));
                        }
                        else if (type == "garmin")
                        {
                            var value = elt.GetOptString("value");
                            elements.Add(new DspSignalPathElement(
                                    quality,
                                    "garmin_" + elt.GetOptString("sub_type"),
                                    null, null, null,
                                    value,
                                    null, null, null, null, null
                                ));
                        }
                        else if (type == "dolby")
                        {
                            elements.Add(new DspSignalPathElement(
                                    quality,
                                    "dolby_" + elt.GetOptString("sub_type"),
                                    null, null,
                                    elt.GetOptDouble("value"),
                                    null, null, null, null, null,
                                    elt.GetOptString("mode")
                                ));
                        }
                        else if (type == "dts")
                        {
                            elements.Add(new DspSignalPathElement(
                                    quality,
                                    "dts_" + elt.GetOptString("sub_type"),
                                    null, null,
                                    elt.GetOptDouble("value"),
                                    null, null, null, null, null,
                                    elt.GetOptString("mode")
                                ));
                        }
                        else if (type == "yamaha")
                        {
                            var value = elt.GetOptString("value");
                            elements.Add(new DspSignalPathElement(
                                    quality,
                                    "yamaha_" + elt.GetOptString("sub_type"),
                                    null, null, null,
                                    value,
                                    null, null, null, null,
                                    elt.GetOptString("mode")
                                ));
                        }
                        else if (type == "auro")
                        {
                            elements.Add(new DspSignalPathElement(
                                    quality,
                                    "auro_" + elt.GetOptString("sub_type"),
                                    null, null, null, null, null, null, null, null, null
                                ));
                        }
                        else if (type == "technics")
                        {
                            elements.Add(new DspSignalPathElement(
                                    quality,
                                    "technics_" + elt.GetOptString("sub_type"),
                                    null, null,
                                    elt.GetOptDouble("value"),
                                    null, null, null, null, null,
                                    elt.GetOptString("mode")
                                ));
                        }
                        else if (type == "heos")
                        {
                            elements.Add(new DspSignalPathElement(
                                    quality,
                                    "heos_" + elt.GetOptString("sub_type"),
                                    null, null,
                                    elt.GetOptDouble("value"),
                                    null, null, null, null, null,
                                    elt.GetOptString("mode")
                                ));
                        }
                        else if (type == "room_correction")
                        {
                            elements.Add(new DspSignalPathElement(
                                    quality,
                                    "room_correction",
                                    null, null, null, null, null, null, null, null, null
                                ));
                        }
                        else if (type == "samsung")
                        {
                            elements.Add(new DspSignalPathElement(
                                    quality,
                                    "samsung_" + elt.GetOptString("sub_type"),
                                    null, null,
                                    elt.GetOptDouble("value"),
                                    null, null, null, null, null,
                                    elt.GetOptString("mode")
                                ));
                        }
                        else if (type == "sound_united")
                        {
                            var value = elt.GetOptString("value");
                            elements.Add(new DspSignalPathElement(
                                    quality,
                                    "sound_united_" + elt.GetOptString("sub_type"),
                                    null, null, null,
                                    value,
                                    null, null, null, null,
                                    elt.GetOptString("mode")
                                ));
                        }
                        else if (type == "cambridge")
                        {
                            elements.Add(new DspSignalPathElement(
                                    quality,
                                    "cambridge_" + elt.GetOptString("sub_type"),
                                    null, null,
                                    elt.GetOptDouble("value"),
                                    null, null, null, null, null,
                                    elt.GetOptString("mode")
                                ));
                        }
                        else if (type == "zuma")
                        {
                            elements.Add(new DspSignalPathElement(
                                    quality,
                                    "zuma_" + elt.GetOptString("sub_type"),
                                    null, null, null, null, null, null, null, null, null
                                ));
                        }
                        else if (type == "hegel")
                        {
                            elements.Add(new DspSignalPathElement(
                                    quality,
                                    "hegel_" + elt.GetOptString("sub_type"),
                                    null, null, null, null, null,
                                    elt.GetOptInt("from_sample_rate"),
                                    null, null, null
                                ));
                        }
                        else if (type == "eq")
                        {
                            elements.Add(new EQSignalPathElement(
                                quality,
                                elt.GetOptString("sub_type"),
                                elt.GetOptDouble("gain")
                            ));
                        }
                        else if (type == "multiband_eq")
                        {
                            elements.Add(new MultiBandEQSignalPathElement(
                                quality,
                                elt.GetOptObject("value"),
                                elt.GetOptString("preset")
                            ));
                        }
                        else if (type == "speaker_placement")
                        {
                            elements.Add(new SpeakerPlacementSignalPathElement(
                                quality,
                                elt.GetOptString("mode")
                            ));
                        }
                        else if (type == "balance")
                        {
                            elements.Add(new BalanceSignalPathElement(
                                quality,
                                elt.GetOptObject("value")
                            ));
                        }
                        else if (type == "delay")
                        {
                            // The integer millisecond delay is widened to a nullable double, so a
                            // missing value stays null.
                            elements.Add(new DelaySignalPathElement(
                                quality,
                                (double?)(elt.GetOptInt("delay_ms"))
                                ));
                        }
                        else if (type == "mqa")
                        {
                            // A renderer entry that follows a core_decoder entry with the same
                            // original sample rate is merged into that element as
                            // core_decoder_and_renderer with Enhanced quality, and no new element
                            // is added. Renderer light states "valid" and "authored" are both
                            // rewritten to "orfs" before the comparison.
                            var previous = elements.LastOrDefault() as MQASignalPathElement;
                            var subtype = elt.GetString("sub_type");
                            var lightstate = elt.GetString("light_state");
                            var original_sample_rate = elt.GetString("original_sample_rate");
                            if (subtype == "renderer" && lightstate == "valid")
                            {
                                lightstate = "orfs";
                            }
                            if (subtype == "renderer" && lightstate == "authored")
                            {
                                lightstate = "orfs";
                            }
                            if (previous != null
                                && previous.Subtype == "core_decoder"
                                && subtype == "renderer"
                                && previous.OriginalSampleRate == original_sample_rate)
                            {
                                previous._subtype = "core_decoder_and_renderer";
                                previous._quality = SignalPathQuality.Enhanced;
                            }
                            else
                            {
                                elements.Add(new MQASignalPathElement(
                                            quality,
                                            subtype,
                                            lightstate,
                                            original_sample_rate,
                                            null,
                                            null,
                                            null
                                            ));
                            }
                        }
                        else if (type == "qrono")
                        {
                            elements.Add(new DspSignalPathElement(
                                    quality,
                                    "qrono_" + elt.GetOptString("sub_type"),
                                    null, null, null, null, null, null, null, null, null
                                ));
                        }
                        else if (type == "audio_distribution")
                        {
                            elements.Add(new AudioDistributionSignalPathElement(quality, elt.GetOptString("method") ));
                        }
                        else if (type == "parametric_eq")
                        {
                            // This element ignores the parsed quality and is given 0 as its first
                            // argument.
                            elements.Add(new ParametricEQSignalPathElement(0, elt.GetOptString("preset")));
                        }
                        else if (type == "loudness")
                        {
                            elements.Add(new LoudnessSignalPathElement(elt.GetOptString("value")));
                        }
                        else if (type == "upmixing")
                        {
                            elements.Add(new UpmixingSignalPathElement(quality, elt.GetOptString("mode")));
                        }
                        else if (type == "headroom_gain")
                        {
                            // A missing gain is reported as 0.
                            elements.Add(new HeadroomGainSignalPathElement(quality, elt.GetOptDouble("gain") ?? 0));
                        }
                        else if (type == "output")
                        {
                            OutputSignalPathElementType method;
                            // Maps the output method string onto the output element type; any
                            // unrecognised method is reported like "other".
                            switch (elt.GetString("method"))
                            {
                                case "usb":
                                    method = OutputSignalPathElementType.Local_Usb;
                                    break;
                                case "digital":
                                    method = OutputSignalPathElementType.Local_Digital;
                                    break;
                                case "analog_digital":
                                    method = OutputSignalPathElementType.Local_Analog_Digital;
                                    break;
                                case "msb_proisl":
                                    method = OutputSignalPathElementType.Local_MSB_ProISL;
                                    break;
                                case "i2s":
                                    method = OutputSignalPathElementType.Local_I2S;
                                    break;
                                case "ravenna":
                                    method = OutputSignalPathElementType.Local_Ravenna;
                                    break;
                                case "aes":
                                    method = OutputSignalPathElementType.Local_AES;
                                    break;
                                case "analog":
                                    method = OutputSignalPathElementType.Local_Analog;
                                    break;
                                case "bluetooth":
                                    method = OutputSignalPathElementType.Bluetooth;
                                    break;
                                case "speakers":
                                    method = OutputSignalPathElementType.Local_Speakers;
                                    break;
                                case "headphones":
                                    method = OutputSignalPathElementType.Local_Headphones;
                                    break;
                                case "alsa":
                                    method = OutputSignalPathElementType.Local_Alsa;
                                    break;
                                case "coreaudio_exclusive":
                                    method = OutputSignalPathElementType.Local_ExclusiveMode_CoreAudio;
                                    break;
                                case "coreaudio_ios":
                                    method = OutputSignalPathElementType.Local_CoreAudio_iOS;
                                    break;
                                case "wasapi_exclusive":
                                    method = OutputSignalPathElementType.Local_ExclusiveMode_Wasapi;
                                    break;
                                case "android_exclusive":
                                    method = OutputSignalPathElementType.Local_ExclusiveMode_Android;
                                    break;
                                case "coreaudio_shared":
                                    method = OutputSignalPathElementType.Local_SharedMode_CoreAudio;
                                    break;
                                case "wasapi_shared":
                                    method = OutputSignalPathElementType.Local_SharedMode_Wasapi;
                                    break;
                                case "android_shared":
                                    method = OutputSignalPathElementType.Local_SharedMode_Android;
                                    break;
                                case "asio":
                                    method = OutputSignalPathElementType.Local_Asio;
                                    break;
                                case "other":
                                    method = OutputSignalPathElementType.Local_Other;
                                    break;
                                case "bluos":
                                    method = OutputSignalPathElementType.Local_BluOS;
                                    break;
                                case "android_exclusive_aa":
                                    method = OutputSignalPathElementType.Local_ExclusiveMode_Android_AA;
                                    break;
                                case "android_shared_aa":
                                    method = OutputSignalPathElementType.Local_SharedMode_Android_AA;
                                    break;
                                default:
                                    method = OutputSignalPathElementType.Local_Other;
                                    break;
                            }

                            // Accept either sub_type or codec
                            string codec = elt.GetOptString("sub_type") ?? elt.GetOptString("codec");

                            // The device model shown for the output comes from the device's
                            // SignalPathModel.
                            elements.Add(new OutputSignalPathElement(
                                    method,
                                    quality,
                                    ep.Device.SignalPathModel,
                                    codec
                                ));
                        }
                    }
                    catch (Exception e)
                    {
                        // The offending element is logged as JSON along with the exception text.
                        WriteWarning("invalid signal path element: {0}", Base.JSON.JsonEncode(elt, false, false));
                        WriteWarning((e == null ? null : e.ToString()) ?? "");
                        elements.Add(new UnknownSignalPathElement(
                            quality
                        ));
                    }
                }
                // The list is published even when some entries were unknown or failed to parse.
                UpdatePostOutputSignalPath(ep.Device, elements);
            }
        }

        /// <summary>
        /// A null or unrecognised quality string gives None, not LowQuality.
        /// </summary>
        SignalPathQuality ConvertQuality(string quality_str)
        {
            switch (quality_str)
            {
                case "enhanced":
                    return SignalPathQuality.Enhanced;
                case "high":
                    return SignalPathQuality.HighQuality;
                case "lossless":
                    return SignalPathQuality.Lossless;
                case "low":
                    return SignalPathQuality.LowQuality;
                case "none":
                    return SignalPathQuality.None;
                default:
                    return SignalPathQuality.None;
            }
        }

        /// <summary>
        /// Calls cb_done after every endpoint's format refresh has called back, using a countdown
        /// shared by the callbacks. With no endpoints the countdown starts at zero and cb_done is
        /// not called.
        /// </summary>
        protected override void Prepare(Action cb_done)
        {
            int left = _endpoints.Count;
            Action finish = () =>
            {
                if (--left == 0)
                {
                    cb_done();
                }
            };

            // refresh our copies of the supported formats, so we don't channel map to a mono format or something silly
            foreach (var ep in _endpoints)
            {
                ep.Client.RefreshSupportedFormatsIfNeeded(finish);
            }
        }

        /// <summary>
        /// Starts a new stream: allocates a stream id, builds each endpoint's processed stream,
        /// then prepares every device. The chain continues through _StartStream2 (clock sync),
        /// _StartStream3 (remote stream creation) and _StartStream4 (sender thread). Each stage
        /// passes on only the endpoints that succeeded, and ends the stream with StoppedError when
        /// none did.
        /// </summary>
        protected override void StartStream(StartStreamParameters ps)
        {
            lock (_lock)
            {
                // Example: with _next_streamid at int.MaxValue this stream gets int.MaxValue and
                // the next one gets 0.
                int stream_id = _active_stream_id = _next_streamid;
                _next_streamid = _next_streamid == int.MaxValue ? 0 : _next_streamid + 1;

                _original_format = ps.Stream.Format;

                // Each consumer created from this multiplexer gets its own read of the source
                // stream, so endpoints and conversion groups read independently.
                AudioStreamMultiplexer top_multiplexer = new AudioStreamMultiplexer(ps.Env, ps.Stream);
                _multiplexers.Add(top_multiplexer);

                // gather up endpoints by the format they require
                // note that we don't deal with endpoints that don't require SRC by themselves but could share an SRC with one that does. this is a good
                // enough optimization for our current use cases
                foreach (var group in _endpoints.ToLookup(ep => ZonePlayerSingleEndpointStream.GetSRCPlan(
                    ep.Device, ps.IsVolumeLevelingEnabled, _crossfade_ms != 0, ps.Stream.Format)))
                {
                    var common_elements = new List<SignalPathElement>();
                    // By default each endpoint reads straight from the top multiplexer.
                    Func<AudioStream> factory = () => top_multiplexer.CreateConsumer();
                    bool multi_zone = false;

                    // For a group of two or more, the initial conversion runs once on a single
                    // consumer and its output is fanned out through a second multiplexer. The
                    // signal path elements of that shared step go into common_elements.
                    if (group.Count() > 1)
                    {
                        // do SRC once at this point and do the rest of the work on each endpoint
                        multi_zone = true;
                        var src_stream = ZonePlayerSingleEndpointStream.BuildInitialSRCStream(group.Select(x => (IAudioDevice)x.Device).ToList(), ps.Env, top_multiplexer.CreateConsumer(), group.Key, common_elements);
                        var post_src_multiplexer = new AudioStreamMultiplexer(ps.Env, src_stream);
                        _multiplexers.Add(post_src_multiplexer);
                        factory = () => post_src_multiplexer.CreateConsumer();
                        WriteTrace("Combining SRC work ({0} -> {1}) for {2} devices", ps.Stream.Format, group.Key.InitialSRCFormat, group.Count());
                        multi_zone = true;
                    }

                    foreach (var ep in group)
                    {
                        // Each endpoint gets its own sub-environment. Clipping positions are
                        // converted to samples of the original format, and failures while
                        // reporting processing speed are swallowed.
                        ep.Env = ps.Env.CreateSubEnv("endpoint");
                        ep.Env.SamplesClipped += (position_ns, nsamples) => OnSamplesClipped(_original_format.NsToSamples(position_ns), nsamples, ep.Device);
                        ep.Env.ProcessingSpeedChanged += (speed) =>
                        {
                            try
                            {
                                ep.Device.Endpoint.SignalPath.NotifyProcessingSpeed(speed);
                            }
                            catch { }
                        };
                        // The per-endpoint stream performs whatever processing remains after the
                        // shared conversion step.
                        var epstream = new ZonePlayerSingleEndpointStream(ep.Env, factory(), ps.IsVolumeLevelingEnabled, _crossfade_ms != 0, ep.Device, group.Key, multi_zone);
                        ep.Stream = epstream;

                        // the clock master is not converted
                        var master = _endpoints.OrderBy(e => _ClockPriority(e.Device)).First();
                        var format = ep.Stream.Format;
                        if (ep != master)
                        {
                            // other endpoints are passed through float at their original bit depth
                            if (format.Subtype == StreamSubtype.MQA || format.Subtype == StreamSubtype.MQA_Core)
                            {
                                ep.Stream = new PCMToFloatStream(ep.Env, ep.Stream);
                                ep.Stream = new ConvertBitDepthStream(ep.Env, ep.Stream, format.BitsPerSample, Dither.None);
                                ep.Stream.Format.Subtype = null;
                                ep.Stream.Format.MQASampleRate = null;
                            }
                        }

                        // Builds the endpoint's displayed path as the shared conversion elements,
                        // then its own stream's elements, then a transport element; it runs now
                        // and again whenever the stream reports a change.
                        Action update_signal_path = () =>
                        {
                            var list = new List<SignalPathElement>(common_elements);
                            list.AddRange(epstream.SignalPathElements);
                            list.Add(new RaatSignalPathElement(ep.Device));

                            UpdateOutputSignalPath(ep.Device, list);
                        };
                        update_signal_path();
                        epstream.SignalPathChanged += () => update_signal_path();
                        ((RaatEndpointIntegration)ep.EndpointIntegration).UpdateStreamFormat(ep.Stream.Format);

                        WriteTrace("StartStream {3}: {0} => {1} streamid={2}", ps.Stream.Format, ep.Stream.Format, stream_id, ep);
                    }
                }

                _zpstate = ZonePlayerState.Preparing;

                var prepared_endpoints = new List<Endpoint>();
                // Counts down over all endpoints, whether a prepare succeeds or fails, and
                // collects the successes.
                int left = _endpoints.Count;
                Action finish = () =>
                {
                    if (--left == 0)
                    {
                        // When no device could be prepared, the stream ends with StoppedError
                        // instead of being passed on.
                        if (prepared_endpoints.Count == 0)
                        {
                            // this might not be a device failure and instead may be someone just stopping/resuming the stream quickly, in which case
                            // killing the zoneplayer is overkill here
                            WriteWarning("failed to setup any endpoints..giving up");
                            EndStream();
                            OnStreamEnded(PlayFeedbackType.StoppedError, null); // StoppedError so we don't switch to the next track
                        }
                        else
                        {
                            _StartStream2(stream_id, prepared_endpoints);
                        }
                    }
                };

                foreach (var ep in _endpoints)
                {
                    TransportLogger.UpdatePlaybackFormat(ep.TransportEndpoint.EndpointId, ep.Stream.Format);
                    // The device is prepared for the final per-endpoint format, after any
                    // conversion added above.
                    ep.EnsurePrepared(ep.Stream.Format, stream_id, (success, did_work) =>
                    {
                        lock (_lock)
                        {
                            // A callback for a stream that is no longer active neither counts down
                            // nor adds the endpoint.
                            if (stream_id != _active_stream_id)
                            {
                                return;
                            }

                            if (success)
                            {
                                // The device's resync delay, in seconds, is waited out only when a
                                // new setup was actually performed. Example: a delay of 1.5
                                // schedules a 1500 ms timer before the endpoint counts as
                                // prepared.
                                if (ep.Device.ResyncDelay == 0 || !did_work)
                                {
                                    prepared_endpoints.Add(ep);
                                    finish();
                                }
                                else
                                {
                                    WriteTrace("pausing for {0}s for server-side resync delay", ep.Device.ResyncDelay);
                                    Action cb_done = () =>
                                    {
                                        // Check for race with EndStream()
                                        if (stream_id != _active_stream_id)
                                        {
                                            return;
                                        }
                                        prepared_endpoints.Add(ep);
                                        finish();
                                    };
                                    CallingThread.Current.AddOneShotTimer((int)(ep.Device.ResyncDelay * 1000), cb_done);

                                }
                            }
                            else
                            {
                                // A failed prepare still counts down, so the stage can finish with
                                // the endpoints that succeeded.
                                finish();
                            }
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Resets and syncs each prepared endpoint's clock source once; the endpoints that sync
        /// successfully go on to _StartStream3. It throws if the stream changed before it ran.
        /// </summary>
        private void _StartStream2(int stream_id, List<Endpoint> endpoints)
        {
            lock (_lock)
            {
                if (stream_id != _active_stream_id)
                {
                    throw new InvalidOperationException();
                }

                var streaming_endpoints = new List<Endpoint>();
                int left = endpoints.Count;
                Action finish = () =>
                {
                    if (--left == 0)
                    {
                        if (streaming_endpoints.Count == 0)
                        {
                            // this might not be a device failure and instead may be someone just stopping/resuming the stream quickly, in which case we kill the zoneplayer
                            // too eagerly
                            WriteWarning("failed to sync clocks with any endpoints..giving up");
                            EndStream();
                            OnStreamEnded(PlayFeedbackType.StoppedError, null); // StoppedError so we don't switch to the next track
                        }
                        else
                        {
                            // When this debug bit is on, a background thread syncs every streaming
                            // endpoint about every 100 ms and logs the results until the active
                            // stream changes.
                            if (BitsManagement.Bits.Get("zalsabex.broker.raat_sync_debug").GetBool(false))
                            {
                                new Thread(() =>
                                {
                                    object l = new object();
                                    while (_active_stream_id == stream_id)
                                    {
                                        Thread.Sleep(100);
                                        foreach (var ep in streaming_endpoints)
                                        {
                                            ep.ClockSource.Sync(ep.ClockEndpoint, result =>
                                            {
                                                if (result.IsSuccess)
                                                {
                                                    lock (l)
                                                    {
                                                        var now = ep.ClockSource.GetTime();
                                                        Eldelin.Debug.WriteDebug("sync {4,25}: localtime:{0,20:0,0.0}ms   remotetime:{7,20:0,0.0}ms rtt:{2,8:0.0}ms   offset:{1,12:0,00.0}ms   delta:{3,8:0.0}ms   drift:{5,5}ms in {6:0.000}s", now / 1e6, result.Offset / 1000000, result.RoundTripTime / 1e6, result.OffsetDelta / 1e6, ep.Device, result.CumulativeDelta / 1000000, result.TotalTime / 1e9, (now + result.Offset) / 1e6);
                                                        // Times here are in nanoseconds, so 30000000 is a 30
                                                        // ms round trip.
                                                        if (result.RoundTripTime > 30000000)
                                                        {
                                                            Eldelin.Debug.WriteWarning("    ^^^ slow RTT {0:0,0.000,7}ms ^^^", result.RoundTripTime / 1e6);
                                                        }
                                                    }
                                                }
                                            });
                                        }
                                    }
                                })
                                { IsBackground = true }
                                .Start();
                            }
                            _StartStream3(stream_id, streaming_endpoints);
                        }
                    }
                };

                foreach (var ep in endpoints)
                {
                    ep.ClockSource.Reset();
                    ep.ClockSource.Sync(ep.ClockEndpoint, result =>
                    {
                        lock (_lock)
                        {
                            if (stream_id != _active_stream_id)
                            {
                                return;
                            }

                            if (result.IsSuccess)
                            {
                                streaming_endpoints.Add(ep);
                                // Offsets and round-trip times are in nanoseconds and divided by
                                // 1000 for microsecond logging.
                                WriteTrace("synced to endpoint {4} clock: realtime={0} rtt={2}us offset={1}us delta={3}us", ep.ClockSource.GetTime(), result.Offset / 1000, result.RoundTripTime / 1000, result.OffsetDelta / 1000, ep.Device);
                            }
                            else
                            {
                                WriteWarning("failed to sync sender clock to endpoint" + ep.Device + ": " + result);
                            }
                            finish();
                        }
                    });
                }
            }
        }
        /// <summary>
        /// Opens the remote stream on each clock-synced endpoint; the ones the device accepts go on
        /// to _StartStream4.
        /// </summary>
        private void _StartStream3(int stream_id, List<Endpoint> endpoints)
        {
            lock (_lock)
            {
                if (stream_id != _active_stream_id)
                {
                    throw new InvalidOperationException();
                }

                var streaming_endpoints = new List<Endpoint>();
                var left = endpoints.Count;
                Action finish = () =>
                {
                    if (--left == 0 )
                    {
                        if (streaming_endpoints.Count == 0)
                        {
                            WriteWarning("failed to start a stream on any endpoints..giving up");
                            EndStream();
                            OnStreamEnded(PlayFeedbackType.StoppedError, null); // StoppedError so we don't switch to the next track
                        }
                        else
                        {
                            _StartStream4(stream_id, streaming_endpoints);
                        }
                    }
                };

                // Every endpoint is given the largest requested buffer. Example: endpoints asking
                // for 0.5 and 1.0 at their sample rates all get 1.0.
                double buffer_size = endpoints.Max(x => x.Device.GetRequestedBufferSize(x.Stream.Format.SampleRate));
                foreach (var ep in endpoints)
                {
                    // The audio source supplies the next packet sequence number and its local
                    // port, which the device uses for NAK requests.
                    ep.CreateStream(stream_id, ep.AudioSource.NextSequenceNumber, ep.AudioSource.LocalPort, buffer_size, ep.Device.GetReadyThreshold(ep.Stream.Format.SampleRate), success =>
                    {
                        lock (_lock)
                        {
                            if (stream_id != _active_stream_id)
                            {
                                return;
                            }

                            if (success)
                            {
                                streaming_endpoints.Add(ep);
                            }
                            finish();
                        }
                    });
                }
            }
        }

        private void ev_device_init_failed(Endpoint endpoint)
        {
            // Device setup failures report their specific feedback and then end the stream softly.
            WriteWarning($"device init failed ({endpoint.Device}). stopping stream");
            OnStreamEnded(PlayFeedbackType.StoppedDeviceInitFailed);
            EndStream();
        }

        private void ev_device_open_failed(Endpoint endpoint)
        {
            WriteWarning($"device open failed ({endpoint.Device}). stopping stream");
            OnStreamEnded(PlayFeedbackType.StoppedDeviceOpenFailed);
            EndStream();
        }

        private void ev_device_in_use(Endpoint endpoint)
        {
            WriteWarning($"device in use ({endpoint.Device}). stopping stream");
            OnStreamEnded(PlayFeedbackType.StoppedDeviceInUse);
            EndStream();
        }

        private void ev_too_many_dropouts(Endpoint endpoint)
        {
            WriteWarning($"too many dropouts ({endpoint.Device}). stopping stream");
            // Too many dropouts are reported as an underrun, and playback is stopped through the
            // base class's Stop rather than by ending the stream here.
            OnStreamEnded(PlayFeedbackType.StoppedUnderrun);
            Stop(false);
        }

        private void ev_lost_endpoint(Endpoint endpoint, bool resume, string reason)
        {
            // The device's resume flag picks between ResumeRequired and a lost-endpoint stop that
            // carries the reason.
            if (resume)
            {
                WriteWarning($"lost endpoint ({endpoint.Device}), resumable, reason={reason}. resuming stream");
                OnStreamEnded(PlayFeedbackType.ResumeRequired);
                EndStream();
            }
            else
            {
                WriteWarning($"lost endpoint ({endpoint.Device}), reason={reason}. stopping stream");
                OnStreamEnded(PlayFeedbackType.StoppedLostEndpoint, reason);
                EndStream();
            }
        }

        /// <summary>
        /// A lower value means a better clock master. An explicit ClockMasterPriority wins;
        /// otherwise the value is 1000 for a RaatAudioDevice, 2000 for a RaatServerAudioDevice and
        /// 3000 for any other device. Example: an explicit 1500 beats a server device but loses to
        /// a plain device at 1000.
        /// </summary>
        private int _ClockPriority(RaatAudioDeviceBase raatdevice)
        {
            if (raatdevice.ClockMasterPriority.HasValue)
            {
                return raatdevice.ClockMasterPriority.Value;
            }
            else if (raatdevice is RaatAudioDevice)
            {
                return 1000;
            }
            else if (raatdevice is RaatServerAudioDevice)
            {
                return 2000;
            }
            else
            {
                return 3000;
            }
        }
        /// <summary>
        /// Marks the zone Playing, prepares each streaming endpoint's audio source and starts the
        /// sender thread. The thread paces packets against the clock master's time, starts playback
        /// once the buffers are primed, and handles pause, resume and end of stream.
        /// </summary>
        private void _StartStream4(int stream_id, List<Endpoint> endpoints)
        {
            lock (_lock)
            {
                if (stream_id != _active_stream_id)
                {
                    throw new InvalidOperationException();
                }
                _zpstate = ZonePlayerState.Playing;
                if (_thread != null)
                {
                    throw new InvalidOperationException("two threads active");
                }
            }

            // For rate limiting our debug logging of ClockSynced events, which are all printed with the same args
            // to reduce duplication.
            var last_sync_trace = new Dictionary<Endpoint, DateTime>();
            foreach (var ep in endpoints)
            {
                last_sync_trace[ep] = Monotonic.Now; // Might as well do one right when we start, too.
            }            

            var bitsdelay = 0;
            foreach (var ep in endpoints)
            {
                // Bits per second of the endpoint's format. Example: 44100 Hz, 16-bit stereo gives
                // 1411200.
                var bitsdelayep = ep.Stream.Format.SampleRate * ep.Stream.Format.BitsPerSample * ep.Stream.Format.Channels;

                // Ensure the socket buffers are empty before we start sending frames.
                ep.AudioSource.Flush();
                ep.AudioSource.SetStreamBitrate(bitsdelayep);
                bitsdelay = Math.Max(bitsdelayep, bitsdelay);
            }            

            // The buffer is in seconds; for example, 1.0 becomes 1000000000 ns.
            double buffersize = endpoints.Max(x => x.Device.GetRequestedBufferSize(x.Stream.Format.SampleRate));
            long buffer_size_ns = (long)(buffersize * 1e9);
            _thread = new Thread(() =>
            {
                bool thread_dead = false;
                try
                {
                    // select the clock master by priority
                    Endpoint clockep = endpoints.OrderBy(ep => _ClockPriority(ep.Device)).First();
                    RaatClockSource clocksource = clockep.ClockSource;
                    WriteTrace("[zoneplayer/raat] selected {0} as clock master", clockep.Device.DescriptiveName);

                    var init_clock_time = clocksource.GetTime();
                    long last_resync_time = init_clock_time;
                    // start_ns is the master-clock time at which stream time base_ns began
                    // playing; base_ns adds up the time played before each pause; start_seq_gen
                    // discards late replies to a superseded start; ended marks that the clock
                    // master's stream has run out.
                    long start_ns = 0;
                    bool did_start = false;
                    bool is_paused = false;
                    long base_ns = 0;
                    long last_playbacktime_write_ns = 0;
                    int start_seq_gen = 0;
                    bool ended = false;

                    // Only the first resync tells the endpoints that the clock source is new.
                    bool new_clocksource = true;
                    // Tells each non-master endpoint which address and port to sync with, namely
                    // the master's clock endpoint, and syncs this sender's clock source with every
                    // endpoint.
                    Action resync = () =>
                    {
                        bool is_new_clocksource = new_clocksource;
                        new_clocksource = false;
                        foreach (var ep in endpoints)
                        {
                            if (ep != clockep)
                            {
                                var address = clockep.ClockEndpoint.Address;
                                // When the master is reached through loopback but the endpoint is
                                // remote, the endpoint is sent the local interface address that
                                // reaches it instead of a loopback address.
                                if (IPAddress.IsLoopback(address) && !IPAddress.IsLoopback(ep.Device.Address))
                                {
                                    Eldelin.IPAddresses.TryGetLocalInterfaceAddress(ep.Device.Address, out address);
                                }

                                // tell each endpoint which IP:port they should communicate with us on to ask for syncs
                                ep.Client.Sync(
                                    address.ToString(), clockep.ClockEndpoint.Port, is_new_clocksource,
                                    result =>
                                    {
                                        // Our sync doesn't depend on their response to get back to us, but logging it
                                        // might be helpful.
                                        WriteTrace("sync {0} -> {1} result: {2}", ep.Device, clockep.Device, result);
                                    });
                            }
                            // sync our clocks to the endpoint
                            ep.ClockSource.Sync(ep.ClockEndpoint, result =>
                            {
                                if (result.IsSuccess)
                                {
                                    // Syncs with a round trip above 30 ms are always warned about;
                                    // other syncs are traced at most once every 30 s per endpoint.
                                    // Drift is shown in ppm (AverageDrift times 1e6) and in ms per
                                    // hour (AverageDrift times 3600000).
                                    if (result.RoundTripTime > 30000000)
                                    {
                                        WriteWarning(
                                            "long rtt sync {4}: realtime={0} rtt={2}us offset={1}us delta={3}us drift={5}us in {6}s ({7:0.000}ppm, {8:0.000}ms/hr)",
                                            ep.ClockSource.GetTime(),
                                            result.Offset / 1000,
                                            result.RoundTripTime / 1000,
                                            result.OffsetDelta / 1000,
                                            ep.Device,
                                            result.CumulativeDelta / 1000,
                                            result.TotalTime / 1e9,
                                            result.AverageDrift * 1e6,
                                            result.AverageDrift * TimeSpan.FromHours(1).TotalMilliseconds);
                                    }
                                    else if (Monotonic.Now - last_sync_trace[ep] > TimeSpan.FromSeconds(30))
                                    {
                                        WriteTrace(
                                            "sync {4}: realtime={0} rtt={2}us offset={1}us delta={3}us drift={5}us in {6}s ({7:0.000}ppm, {8:0.000}ms/hr)",
                                            ep.ClockSource.GetTime(),
                                            result.Offset / 1000,
                                            result.RoundTripTime / 1000,
                                            result.OffsetDelta / 1000,
                                            ep.Device,
                                            result.CumulativeDelta / 1000,
                                            result.TotalTime / 1e9,
                                            result.AverageDrift * 1e6,
                                            result.AverageDrift * TimeSpan.FromHours(1).TotalMilliseconds);
                                        last_sync_trace[ep] = Monotonic.Now;
                                    }
                                }
                            });
                        }
                    };

                    foreach (var ep in _endpoints)
                    {
                        // Starting half a buffer in the past makes the first loop pass write about
                        // half the buffer ahead at once. Example: a 1 s buffer primes roughly 0.5
                        // s of audio.
                        ep.LastWriteNs = init_clock_time - buffer_size_ns / 2;
                        // For 1-bit audio each byte holds 8 samples per channel; for PCM a packet
                        // holds whole frames. Example: a 4096-byte block of 24-bit stereo (6 bytes
                        // per frame) gives 682 frames by integer division.
                        ep.SamplesPerPacket = ep.Stream.Format.BitsPerSample == 1
                            ? ep.AudioSource.BlockSize / ep.Stream.Format.Channels * 8 // DSD
                            : ep.AudioSource.BlockSize / ep.Stream.Format.BytesPerFrame; // PCM
                        // Example: 682 frames at 44100 Hz gives 682 × 1e9 / 44100 = 15464852 ns,
                        // about 15.5 ms per packet.
                        ep.NsPerPacket = ep.SamplesPerPacket * (long)1e9 / ep.Stream.Format.SampleRate;

                        ep.Buffer = new AudioBuffer(_env);
                        ep.StreamSample = 0;
                        ep.StartStreamSample = 0;
                    }

                    // Reports stream position every 200 ms while playing and not paused, and exits
                    // when the stream changes or the sender thread has finished.
                    CallingThread.Current.DoThreadPoolWork(t =>
                    {
                        while (true)
                        {
                            if (did_start && !is_paused)
                            {
                                // Example: start_ns 10e9, clock 12e9 and base_ns 5e9 give 7e9 ns
                                // of stream time, which is 308700 samples at 44100 Hz.
                                var streamtime_ns = clocksource.GetTime() - start_ns + base_ns;
                                OnStreamTime(_original_format.NsToSamples(streamtime_ns));
                            }

                            if (stream_id != _active_stream_id || thread_dead)
                            {
                                break;
                            }
                            Thread.Sleep(200);
                        }
                    });

                    // Each pass reads the zone state under the lock, then handles pause, or writes
                    // packets and possibly starts playback, and then waits up to 50 ms.
                    while (true)
                    {
                        ZonePlayerState zpstate;
                        lock (_lock)
                        {
                            if (stream_id != _active_stream_id)
                            {
                                break;
                            }
                            zpstate = _zpstate;
                        }

                        long now = clocksource.GetTime();
                        if (zpstate == ZonePlayerState.Paused)
                        {
                            // it's possible the endpoint(s) will never become 'ready' if we stop playback preconfig, so assume a pause if we don't have data to write
                            if (!is_paused)
                            {
                                is_paused = true;
                                var playback_time = now - start_ns;
                                base_ns += playback_time;
                                WriteTrace("Pausing at streamtime_ns {0} now_ns {1}", playback_time, now);
                                foreach (var ep in _endpoints)
                                {
                                    ep.StartStreamSample += ep.Stream.Format.NsToSamples(playback_time);
                                    if (ep.State == DeviceState.Playing || ep.State == DeviceState.Buffering || ep.State == DeviceState.Ready)
                                    {
                                        ep.Stop();
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Resuming clears did_start so the start path runs again, and resets
                            // LastWriteNs to now so the paused time is not caught up with a burst
                            // of packets.
                            if (is_paused)
                            {
                                // we were in a paused state, but no longer. start preconfig
                                did_start = false;
                                is_paused = false;

                                // receivers will need their time re-zeroed
                                foreach (var ep in _endpoints)
                                {
                                    ep.LastWriteNs = now;
                                }
                            }
                            // Clocks are resynced when more than 2 s (2000000000 ns) of master
                            // time have passed since the last resync.
                            if (now - last_resync_time > 2000000000)
                            {
                                resync();
                                last_resync_time = now;
                            }
                            bool stream_ended = false;
                            foreach (var ep in _endpoints)
                            {
                                // Writes packets until the endpoint's write time reaches the
                                // master clock's current time, keeping each endpoint at the lead
                                // it was given at start.
                                while (ep.LastWriteNs < now)
                                {
                                    lock (_lock) // ensures we exit quickly after EndStream
                                    {
                                        // if the stream id changed, we could have been notified that playback ended
                                        // this is how we detect it
                                        if (_active_stream_id != stream_id)
                                            return;
                                    }

                                    int frames;
                                    // After the master's stream runs out, no more reads happen.
                                    // Silence is written until the clock passes start_ns plus the
                                    // play time of everything written; then the stream is ended on
                                    // each endpoint.
                                    if (ended) // prevent over-reads due to buffer lag
                                    {
                                        if (did_start && now > start_ns + last_playbacktime_write_ns)
                                        {
                                            lock (_lock)
                                            {
                                                if (stream_id != _active_stream_id)
                                                {
                                                    return;
                                                }
                                                // Only the clock master reports the end of the
                                                // stream, and stream_ended makes the thread return
                                                // after the start check below.
                                                if (clockep == ep)
                                                {
                                                    OnStreamEnded();
                                                    stream_ended = true;
                                                }
                                            }
                                            ep.EndStream(false, _endpoints.Count > 1); // soft because some receivers (i.e. f(x)) will sometimes abort if fed zeros
                                            break;
                                        }
                                        else
                                        {
                                            frames = ep.SamplesPerPacket;
                                            // The silence buffer holds a fixed fill byte for 1-bit
                                            // formats and zeros for PCM.
                                            for (int i = 0; i < ep.Buffer.ByteBuffer.Length; i++)
                                            {
                                                if (ep.Stream.Format.BitsPerSample == 1)
                                                {
                                                    ep.Buffer.ByteBuffer[i] = 0x69;
                                                }
                                                else
                                                {
                                                    ep.Buffer.ByteBuffer[i] = 0;
                                                }
                                            }
                                            // Write zeros until the last stream ends.
                                        }
                                    }
                                    else
                                    {
                                        try
                                        {
                                            // Reads up to one packet; fewer frames than requested
                                            // marks the end of the stream. A read error is logged
                                            // and rethrown, which ends playback with StoppedError.
                                            frames = ep.Stream.Read(ep.Buffer, ep.SamplesPerPacket);
                                        }
                                        catch(Exception ex)
                                        {
                                            Eldelin.Debug.WriteError($"while reading for {ep.Device}: {ex.Message}");
                                            throw;
                                        }
                                    }
                                    // The frame count is what gets passed to SendFrames as its
                                    // count and added to StreamSample.
                                    var byteCount = frames;
                                    if (frames > 0)
                                    {
                                        lock (_lock)
                                        {
                                            if (_active_stream_id == stream_id)
                                            {
                                                try
                                                {
                                                    ep.AudioSource.SendFrames(ep.AudioEndpoint, stream_id, ep.StreamSample, buffersize, ep.Stream.Format, 0.0, 0.0, ep.Buffer.ByteBuffer, byteCount);
                                                }
                                                catch (Exception ex)
                                                {
                                                    Eldelin.Debug.WriteError($"while sending frames for {ep.Device}: {ex.Message}");
                                                    throw;
                                                }
                                            }
                                        }
                                        ep.StreamSample += byteCount;
                                    }
                                    // The write time advances by a whole packet even when the read
                                    // came back short.
                                    ep.LastWriteNs += ep.NsPerPacket;
                                    // Only a short read by the clock master ends the stream.
                                    // Example: 441000 samples written at 44100 Hz give 10e9 ns, so
                                    // ending happens once the clock passes start_ns + 10e9.
                                    if (frames < ep.SamplesPerPacket && ep == clockep)
                                    {
                                        // end of the stream..
                                        ended = true;
                                        last_playbacktime_write_ns = ep.Stream.Format.SamplesToNs(ep.StreamSample);
                                    }
                                }
                            }

                            bool do_starttime = false;
                            lock (_lock)
                            {
                                // Playback starts once the master's write time has caught up with
                                // the clock (its initial lead is written) or its stream has ended.
                                if (_active_stream_id == stream_id && !did_start)
                                {
                                    if (ended || clockep.LastWriteNs >= now)
                                    {
                                        do_starttime = true;
                                    }
                                }
                            }
                            if (do_starttime)
                            {
                                var sw = Stopwatch.StartNew();
                                // Waiting for readiness happens outside the lock, because each
                                // WaitForReady can block for up to 10 s.
                                foreach (var ep in endpoints)
                                {
                                    // wait for all of the endpoints to become ready
                                    ep.WaitForReady();
                                }
                                WriteTrace("wait for ready in {0}ms", sw.ElapsedMilliseconds);
                            }

                            lock (_lock)
                            {
                                // the clock master reached the end of playback
                                if (stream_ended)
                                    return;
                                // The conditions are checked again under the lock, because the
                                // stream may have changed or ended during the wait.
                                if (_active_stream_id == stream_id && !did_start)
                                {
                                    if (ended || clockep.LastWriteNs >= now)
                                    {
                                        did_start = true;

                                        foreach (var ep in _endpoints)
                                        {
                                            // Write times are reset to the current time, so pacing
                                            // after the start counts from this moment.
                                            ep.LastWriteNs = clocksource.GetTime();
                                        }

                                        // Per-device sync adjustments are made relative to the
                                        // smallest one. Example: adjustments of 2 ms and 5 ms give
                                        // min_device_offset -2, so those endpoints are shifted by
                                        // 0 and 3000000 ns, each less its stream's DelayNs.
                                        double min_device_offset = -endpoints.Min(x => x.Device.SyncAdjustment);

                                        // The start offset defaults to 50 ms and is raised to the
                                        // largest of each endpoint's output delay plus 20 ms and
                                        // its device minimum output delay. Example: an output
                                        // delay of 40 ms raises it to 60 ms.
                                        long min_offset_ns = 50000000;
                                        long maxofs = 0;
                                        foreach (var ep in endpoints)
                                        {
                                            maxofs = Math.Max(maxofs, ep.ClockSource.OutputDelay + 20000000);
                                            maxofs = Math.Max(maxofs, ep.Device.GetMinOutputDelay(ep.Stream.Format.SampleRate));
                                        }
                                        if (min_offset_ns < maxofs)
                                        {
                                            WriteTrace("Adjusting playback start offset from {1}ms to {0}ms", maxofs / 1000000, min_offset_ns / 1000000);
                                            min_offset_ns = maxofs;
                                        }

                                        // With several endpoints, each gets an absolute start time
                                        // in its own clock's time base, shifted by its sync
                                        // adjustment, so they play together. start_ns tracks the
                                        // same start in the master's clock, less the master's
                                        // output delay.
                                        if (endpoints.Count > 1)
                                        {
                                            start_ns = clocksource.GetTime() + min_offset_ns - clockep.ClockSource.OutputDelay;
                                            WriteTrace("Starting at streamsample {0} and time {1} min_offset={2}ms offset={3}ms", clockep.StartStreamSample, start_ns, maxofs / 1000000, min_offset_ns / 1000000);
                                            foreach (var ep in endpoints)
                                            {
                                                var raat_sync_offset_adjust = (long)((min_device_offset + ep.Device.SyncAdjustment) * 1e6) - ep.Stream.DelayNs;
                                                var playback_time_ns = ep.ClockSource.GetTime() + min_offset_ns + raat_sync_offset_adjust;
                                                ep.Start(playback_time_ns, ep.StartStreamSample, null, _ => { });
                                            }
                                        }
                                        else
                                        {
                                            // With one endpoint the device starts as soon as it
                                            // can. start_ns is estimated now and later corrected
                                            // from the device's reported start time, converted
                                            // into the master clock's time base; a reply from a
                                            // superseded start is ignored.
                                            var start_seq = ++start_seq_gen;
                                            WriteTrace("Doing 'ASAP' Start since we are just playing to one device");
                                            foreach (var ep in endpoints)
                                            {
                                                start_ns = clocksource.GetTime() + min_offset_ns - clockep.ClockSource.OutputDelay;
                                                ep.Start(null, ep.StartStreamSample, min_offset_ns, t =>
                                                {
                                                    if (start_seq != start_seq_gen)
                                                    {
                                                        // retriggered start (user probably clicked seek+, for instance)
                                                        return;
                                                    }
                                                    start_ns = t - ep.ClockSource.GetTime() + clocksource.GetTime();
                                                });
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Waits up to 50 ms, or less when pause, unpause or an end signals the
                        // event.
                        _ev.WaitOne(50);
                    }
                }
                catch (Exception e)
                {
                    // Any exception on the sender thread ends playback with StoppedError.
                    Eldelin.Debug.WriteWarning("[zoneplayer/raat] Error during streaming: " + e);
                    OnStreamEnded(PlayFeedbackType.StoppedError);
                }
                finally
                {
                    thread_dead = true;
                }
            });
            _thread.Name = "RaatSender";
            // A background thread does not keep the process alive.
            _thread.IsBackground = true;
            _thread.Start();
        }

        /// <summary>
        /// Must be called while holding _lock. Setting the stream id to -1 makes every in-flight
        /// callback and loop for the old stream give up. The multiplexers and per-endpoint streams
        /// and environments are disposed. The sender thread is handed back so the caller can join
        /// it after releasing the lock, since the sender itself takes _lock.
        /// </summary>
        void _Locked_ClearStream(out Thread to_join)
        {
            _zpstate = ZonePlayerState.Idle;
            _active_stream_id = -1;

            foreach (var multi in _multiplexers)
            {
                multi.Dispose();
            }
            _multiplexers.Clear();

            foreach (Endpoint ep in _endpoints)
            {
                if (ep.Stream != null)
                {
                    ep.Stream.Dispose();
                    ep.Stream = null;
                    ep.Env.Dispose();
                    ep.Env = null;
                }
            }

            to_join = _thread;
            _thread = null;
        }

        /// <summary>
        /// Ends the stream and tears down every device setup, then sleeps for the longest endpoint
        /// output delay while holding the lock, wakes the sender, clears the reported formats and
        /// joins the sender outside the lock. It does nothing when already Idle.
        /// </summary>
        protected override void EndStreamHard()
        {
            Thread to_join;
            lock (_lock)
            {
                if (_zpstate == ZonePlayerState.Idle)
                {
                    return;
                }

                _Locked_ClearStream(out to_join);

                long longest_drain_ms = 0;
                foreach (var ep in _endpoints)
                {
                    ep.EndStream(true, _endpoints.Count > 1); // hard
                    ep.AudioSource.Flush();
                    // The output delay is in nanoseconds; for example, 250000000 gives a 250 ms
                    // sleep.
                    longest_drain_ms = Math.Max(longest_drain_ms, ep.ClockSource.OutputDelay / 1000000);
                }
                Thread.Sleep((int)longest_drain_ms);
                Eldelin.Debug.WriteInfo("sleep {0}ms after flush", longest_drain_ms);
                _ev.Set();

                foreach (var ep in _endpoints)
                {
                    ((RaatEndpointIntegration)ep.EndpointIntegration).UpdateStreamFormat(null);
                }
            }

            to_join?.Join();
        }

        /// <summary>
        /// Same sequence as EndStreamHard, but each endpoint ends softly. A device that was not
        /// Paused therefore stays prepared, and a following start with the same format can reuse
        /// its setup.
        /// </summary>
        protected override void EndStream()
        {
            Thread to_join;
            lock (_lock)
            {
                if (_zpstate == ZonePlayerState.Idle)
                {
                    return;
                }

                _Locked_ClearStream(out to_join);

                long longest_drain_ms = 0;
                foreach (var ep in _endpoints)
                {
                    ep.EndStream(false /* soft */, _endpoints.Count > 1);
                    ep.AudioSource.Flush();
                    longest_drain_ms = Math.Max(longest_drain_ms, ep.ClockSource.OutputDelay / 1000000);
                }

                Thread.Sleep((int)longest_drain_ms);
                Eldelin.Debug.WriteInfo("sleep {0}ms after flush", longest_drain_ms);
                _ev.Set();

                foreach (var ep in _endpoints)
                {
                    ((RaatEndpointIntegration)ep.EndpointIntegration).UpdateStreamFormat(null);
                }
            }

            to_join?.Join();
        }

        /// <summary>
        /// Disposes each endpoint, which tears down only endpoints still in the Prepared state.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            foreach (var ep in _endpoints)
            {
                ep.Dispose();
            }
        }

        /// <summary>
        /// Only a Playing zone can pause; pausing while still preparing is ignored. The sender loop
        /// applies the pause on its next pass, and the event wakes it straight away.
        /// </summary>
        protected override void PauseStream()
        {
            lock (_lock)
            {
                if (_zpstate != ZonePlayerState.Playing)
                {
                    return;
                }
                _zpstate = ZonePlayerState.Paused;
                _ev.Set();
            }
        }

        /// <summary>
        /// Only a Paused zone resumes; the sender loop restarts playback from the position recorded
        /// at the pause.
        /// </summary>
        protected override void UnpauseStream()
        {
            lock (_lock)
            {
                if (_zpstate != ZonePlayerState.Paused)
                {
                    return;
                }
                _zpstate = ZonePlayerState.Playing;
                _ev.Set();
            }
        }
    }
}
