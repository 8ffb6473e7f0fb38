/*
 * Streams audio from one source to a zone of one or more Squeezebox devices, either as raw frames
 * or re-encoded as FLAC, with each device pulling data through its own HTTP response. StartStream
 * builds the reader chain, optionally primes a preroll burst and a FLAC encoder, and then
 * registers one pump callback per device. All pumps feed from one per-device ReadState queue set,
 * so whichever pump reads the source first shares that data with the others. Device status events
 * (ev_stat) release a synchronized start once every device in a multi-device zone reports ready.
 * They also report track time and natural end from the first device only. A periodic timer then
 * nudges drifting devices back into step. The _seq generation counter, bumped by EndStream, makes
 * callbacks from an earlier stream stand down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Base;
using Zalsabex.Audio;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Transport;
using static Zalsabex.CallingThread;
using Zalsabex.Http;

namespace Zalsabex.Broker.Transport
{
    /// <summary>
    /// Zone player that drives every Squeezebox device of a zone from one shared audio stream,
    /// keeping multi-device zones in step by coordinated unpause times and periodic pause nudges.
    /// </summary>
    public sealed class SqueezeboxZonePlayer : ZonePlayerBase, IDisposable
    {
        /// <summary>
        /// Devices in zone order; the first one is the reference for status events, the FLAC choice
        /// and pause-point offsets.
        /// </summary>
        private readonly List<SqueezeboxDevice>       _devices;
        private readonly string                       _desc;
        /// <summary>
        /// True between StartStream and either EndStream or a reported natural end; it gates STMu
        /// and STMt handling.
        /// </summary>
        private          bool                         _is_playing;
        /// <summary>
        /// Sample rate of the source before endpoint conversion, used to turn device milliseconds
        /// back into source frames.
        /// </summary>
        private          int                          _original_samplerate;
        /// <summary>
        /// Stream generation: each StartStream takes a new value and EndStream increments it, so
        /// callbacks holding an older value stop serving data.
        /// </summary>
        private          int                          _seq;
        /// <summary>
        /// Rate last sent to the devices; preroll is only generated when the new destination rate
        /// differs from it.
        /// </summary>
        private          int                          _last_device_samplerate;
        /// <summary>
        /// Milliseconds of preroll audio sent ahead of the real stream, subtracted from the
        /// device's elapsed time in STMt.
        /// </summary>
        private          int                          _preroll_jiffies;

        private readonly TimerOwner _syncTimer = new TimerOwner();
        /// <summary>
        /// Tracks started/stopped state for drift correction, separate from _is_playing, which
        /// tracks the stream itself.
        /// </summary>
        private          bool _isplaying;
        /// <summary>
        /// Start generation captured by each sync timer callback so callbacks from an earlier start
        /// do nothing.
        /// </summary>
        private          int _startseq;

        /// <summary>
        /// Clients of a multi-device zone that have not yet sent STMl for the current stream;
        /// playback is released when this empties.
        /// </summary>
        private List<SqueezeboxClient> _clients_awaiting_stml = new List<SqueezeboxClient>();
        /// <summary>
        /// Consecutive sync checks that found the devices more than 50 ms apart.
        /// </summary>
        private int _offense_count                            = 0;

        /// <summary>
        /// Guards creation, use and deletion of the native encoder handle across StartStream, the
        /// HTTP pumps and EndStream.
        /// </summary>
        private object                     _flac_encoder_lock = new object();
        private nint                       _flac_encoder = nint.Zero;
        /// <summary>
        /// Held in a field so the delegate passed to native code stays reachable while the encoder
        /// may still call it.
        /// </summary>
        private FLAC__StreamEncoderWriteCallback? _flac_encoder_write_cb;

        private AudioStream? _stream;
        /// <summary>
        /// Head of the reader chain the pumps call; either _ReadFrames_Base or an encapsulation
        /// wrapper around it.
        /// </summary>
        private ZonePlayerReadFramesDelegate _ReadFrames;

        public SqueezeboxZonePlayer(State state, IEnumerable<Endpoint> realeps, IEnumerable<SqueezeboxEndpointIntegration> eps) : base(state, realeps)
        {
            // Each integration contributes its device; the resulting list fixes the order used
            // everywhere else.
            _devices = eps.Select(x => x.Device).ToList();
            foreach (var device in _devices)
            {
                // Off players, make sure we're really off to avoid a weird static that comes up sometimes
                device.Client.Stream('q', '0', 'p', '1', '3', '2', '1', 0, '0', 0, '0', 0, 0, 0, "", false);
                // Every device's status events go to the same handler, which filters them by event
                // code and device.
                device.Client.Stat += ev_stat;
            }
            // Description used as the log prefix, e.g. two devices "A" and "B" give "A+B".
            _desc = string.Join("+", _devices.Select(x => x.ToString()));
        }

        #region utils
        /// <summary>
        /// Trace logging helpers that prefix each message with the component tag and this zone's
        /// device description.
        /// </summary>
        private void WriteTrace(string s)
        {
            Log.WriteTrace("[zoneplayer/squeezebox] " + _desc + " " + s);
        }

        private void WriteTrace(string s, params object[] args)
        {
            Log.WriteTrace("[zoneplayer/squeezebox] " + _desc + " " + string.Format(s, args));
        }

        private void WriteInfo(string s)
        {
            Log.WriteInfo("[zoneplayer/squeezebox] " + _desc + " " + s);
        }

        private void WriteInfo(string s, params object[] args)
        {
            Log.WriteInfo("[zoneplayer/squeezebox] " + _desc + " " + string.Format(s, args));
        }
        #endregion

        void _StartedPlaying()
        {
            // Repeated start notifications are ignored, so only one sync timer runs per start.
            if (_isplaying)
                return;
            _isplaying = true;
            // Captured by the timer callback below; _StoppedPlaying or a later start changes
            // _startseq and retires this callback.
            var startseq = ++_startseq;

            // Drift correction only matters when more than one device plays; a single device just
            // records the started state.
            if (_devices.Count > 1)
            {
                _syncTimer.TrySetTimer(() => CallingThread.Current.AddPeriodicTimer(5000, () =>
                {
                    // A callback from an earlier start returns true immediately without touching
                    // the devices.
                    if (startseq != _startseq)
                        return true;

                    // Each device is paired with its last reported play point so the slowest
                    // device can serve as the reference.
                    var lpps  = _devices.Select(x => Tuple.Create(x, x.Client.LastPlayPoint)).ToList();
                    var min   = lpps.Min(x => x.Item2);
                    var max   = lpps.Max(x => x.Item2);
                    // A spread above 50 counts as one offense; any check within 50 resets the
                    // count, so only persistent drift triggers a correction.
                    if ((max - min) > 50)
                    {
                        _offense_count++;
                    }
                    else
                    {
                        _offense_count = 0;
                    }
                    // Acting only after three consecutive offenses (the count must exceed 2), e.g.
                    // play points 1000 and 1080 seen on three checks, 15 seconds apart in all.
                    if (_offense_count > 2)
                    {
                        foreach (var (device, pp) in lpps)
                        {
                            if (pp != min)
                            {
                                // A device ahead of the slowest one by at least 50 gets the
                                // difference as a pause length, per the trace message; in the
                                // example above, 80.
                                var diff = pp - min;
                                if (diff >= 50)
                                {
                                    WriteTrace("Resynchronizing device {0} by asking it to pause for {1}ms", device, diff);
                                    device.Client.Stream('p', '0', 'p', '1', '3', '2', '1', 0, '0', 0, '0', 0, 0, diff, "", false);
                                }
                            }
                        }
                        // Resetting the count means a further correction needs three more bad
                        // checks in a row.
                        _offense_count = 0;
                    }
                    return false;
                }));
            }
        }

        void _StoppedPlaying()
        {
            // Only a real transition counts; bumping _startseq retires any running sync timer
            // callback.
            if (!_isplaying)
                return;
            _isplaying = false;
            _startseq++;
        }

        void ev_stat(SqueezeboxClient client, SqueezeboxStat stat)
        {
            // STMl is tracked from every device, not only the first one, because a multi-device
            // start waits for all of them.
            if (stat.EventCode == "STMl")
            {
                if (_clients_awaiting_stml.Count > 0)
                {
                    // The list is only filled for multi-device zones, so a single device never
                    // takes this path.
                    _clients_awaiting_stml.Remove(client);
                    if (_clients_awaiting_stml.Count == 0)
                    {
                        // Once the last device is ready, all devices are told to unpause at the
                        // same clock time 100 ms ahead, giving each one time to receive the
                        // command.
                        var unpause_time = SqueezeboxClock.Future(100);

                        foreach (var device in _devices)
                            device.Client.Unpause(unpause_time);

                        _StartedPlaying();
                    }
                }
            }

            // Past this point only the first device's events count, so end-of-stream and time
            // updates are reported once per zone rather than once per device.
            if (client.DeviceData == null)
                return;
            if (client.DeviceData.MacAddress != _devices.First().Client.DeviceData!.MacAddress)
                return;

            switch (stat.EventCode)
            {
                case "STMu":
                    if (_is_playing) // is False if the user told us to stop the stream!
                    {
                        WriteInfo("reporitng natural end due to STMu");
                        // The base is told of a natural end once; clearing _is_playing stops later
                        // STMu or STMt events from reporting again.
                        OnStreamEnded(PlayFeedbackType.StoppedNaturally, null);
                        _is_playing = false;
                    }
                    break;
                case "STMt":
                    if (_is_playing)
                    {
                        // Elapsed device time includes the preroll burst, so it is removed first;
                        // e.g. 1500 ms elapsed with 500 ms preroll gives 1000 ms.
                        var play_ms = stat.ElapsedMilliseconds - _preroll_jiffies;
                        if (play_ms < 0)
                            play_ms = 0;
                        // Milliseconds become source frames at the original rate, e.g. 1000 ms at
                        // 44100 Hz gives 44100 frames.
                        OnStreamTime(play_ms * _original_samplerate / 1000);
                    }
                    break;
                case "STMo":
                    // An STMo from the first device is answered by unpausing that client
                    // immediately.
                    client.Unpause(null);
                    break;
                case "STMq":
                    break;
            }
        }

        /// <summary>
        /// Per-device delivery state: chunks ready to send, and whether the source has ended for
        /// that device.
        /// </summary>
        public class ReadState
        {
            public bool IsDone;
            /// <summary>
            /// Each entry pairs a byte array with the number of valid bytes in it; the same array
            /// may sit in several devices' queues.
            /// </summary>
            public Queue<Tuple<byte[], int>> BufferQueue = new Queue<Tuple<byte[], int>>();
        }

        // calling multiple times must return consecutive outputs; doesn't need to be real always
        int _ReadFrames_Base(byte[] buf, int off, int frames, long stream_frame)
        {
            try
            {
                // Read once into a local so a concurrent change of _stream does not split this
                // call across two streams; no stream yields 0 frames, which the pumps treat as end
                // of data.
                var s = _stream;
                if (s == null)
                    return 0;
                var ab = new AudioBuffer(s.Env);
                // The request is converted from frames to samples; a fresh AudioBuffer per call
                // keeps returned data independent of later reads.
                var nf = s.Read(ab, (int)s.Format.LegacyFramesToSamples(frames));
                if (nf == 0)
                    return 0;
                // Only the bytes that the format and sample count nf account for are copied, and
                // the return value is converted back to frames, so a short read shows up as fewer
                // frames than asked.
                Buffer.BlockCopy(ab.ByteBuffer, 0, buf, off, AudioStreamUtil.ComputeByteBufferSize(s.Format, nf));
                return s.Format.SamplesToLegacyFrames(nf);
            }
            catch (ObjectDisposedException)
            {
                // A stream disposed while a pump is reading is treated like its end, so the pump
                // finishes cleanly.
                return 0;
            }
        }

        /// <summary>
        /// Native write callback signature used by the FLAC stream encoder to hand out encoded
        /// bytes.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int FLAC__StreamEncoderWriteCallback(nint encoder, nint buffer, nint bytes, int samples, int current_frame, nint client_data);

        /// <summary>
        /// Native FLAC encoder entry points from the bundled media library, all using the C calling
        /// convention.
        /// </summary>
        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
        static extern int FLAC__stream_encoder_init_stream(nint encoder, FLAC__StreamEncoderWriteCallback write_cb, nint seek_callback, nint tell_callback, nint metadata_callback, nint client_data);

        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
        static extern nint FLAC__stream_encoder_new();

        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
        static extern int FLAC__stream_encoder_process_interleaved(nint encoder, int[] buffer, int samples);

        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
        static extern int FLAC__stream_encoder_finish(nint encoder);

        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
        static extern int FLAC__stream_encoder_get_state(nint encoder);

        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
        static extern int FLAC__stream_encoder_delete(nint encoder);

        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
        static extern int FLAC__stream_encoder_set_channels(nint encoder, int channels);

        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
        static extern int FLAC__stream_encoder_set_bits_per_sample(nint encoder, int channels);

        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
        static extern int FLAC__stream_encoder_set_sample_rate(nint encoder, int channels);

        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
        static extern int FLAC__stream_encoder_set_compression_level(nint encoder, int channels);

        protected override void StartStream(StartStreamParameters ps)
        {
            // Kept before conversion; only STMt uses it, to express device time in source frames.
            _original_samplerate = ps.Stream.Format.SampleRate;

            var signalPath = _devices.Select(device => new OutputSignalPathElement(OutputSignalPathElementType.Squeezebox, SignalPathQuality.None, device.Client.DeviceData!.Model, null)).ToList();
            // Everything below follows the endpoint stream's format, not the source format.
            _stream = GetDefaultEndpointStream(ps, _devices.Select(x => (IAudioDevice)x).ToList(), signalPath);
            var destination_format = _stream.Format;

            // Set only when DSD is encapsulated, to pick the matching silence pattern for the
            // preroll.
            DsdStrategy? target_dsd_strategy = default(DsdStrategy?);

            _ReadFrames = _ReadFrames_Base;

            var postdsp_elements = new List<SignalPathElement>();

            // One bit per sample means DSD; only the 2822400 Hz rate with a DoP or DCS device is
            // accepted, and any other DSD input throws.
            if (destination_format.BitsPerSample == 1)
            {
                if (destination_format.SampleRate == 2822400 && _devices.Any(x => x.DsdStrategyInternal == DsdStrategy.EncapsulateDop))
                {
                    // The wrapper turns DSD frames into 24-bit frames at one sixteenth of the
                    // rate, e.g. 2822400 / 16 = 176400 Hz, so the rest of the path treats them as
                    // PCM.
                    _ReadFrames = new ZonePlayerDopEncapsulation(destination_format, _ReadFrames).ReadFrames;
                    destination_format = new StreamFormat(destination_format.Channels, 24, destination_format.SampleRate / 16, StreamChannelLayout.Unknown, false);
                    postdsp_elements.Add(new DsdEncapsulateSignalPathElement(DsdEncapsulateMethod.EncapsulateDop));
                    target_dsd_strategy = DsdStrategy.EncapsulateDop;
                }
                else if (destination_format.SampleRate == 2822400 && _devices.Any(x => x.DsdStrategyInternal == DsdStrategy.EncapsulateDcs))
                {
                    // Same conversion as the DoP branch but with DCS encapsulation; DoP wins when
                    // both strategies are present in the zone.
                    _ReadFrames = new ZonePlayerDcsEncapsulation(destination_format, _ReadFrames).ReadFrames;
                    destination_format = new StreamFormat(destination_format.Channels, 24, destination_format.SampleRate / 16, StreamChannelLayout.Unknown, false);
                    postdsp_elements.Add(new DsdEncapsulateSignalPathElement(DsdEncapsulateMethod.EncapsulateDcs));
                    target_dsd_strategy = DsdStrategy.EncapsulateDcs;
                }
                else
                    throw new InvalidOperationException();
            }

            // Each device's signal path gets the encapsulation step, or nothing for plain PCM.
            foreach (var device in _devices)
                UpdatePreOutputSignalPath(device, postdsp_elements);

            int n_preroll_bufs = 0;
            byte[]? preroll_buf = null;
            // Reset every time, so a stream at the same rate as the last one starts with no
            // preroll and no time offset.
            _preroll_jiffies = 0;

            // Squeezeboxes will make a loud warning static when changing sample rate.
            // Send a burst of buffer-filling audio in advance of sending STMb to force the sample rate change
            // to happen when there is enough buffered audio to mask it.
            if (_last_device_samplerate != destination_format.SampleRate)
            {
                // Recorded before preroll is built, so only the first stream after a rate change
                // pays for it.
                _last_device_samplerate = destination_format.SampleRate;
                // Preroll length comes from the device with the largest resync delay, in 50 ms
                // buffers; e.g. 0.5 seconds gives 10 buffers and 500 ms of jiffies.
                n_preroll_bufs = (int)(_devices.Max(x => x.ResyncDelayInternal) / 0.05);
                _preroll_jiffies = n_preroll_bufs * 50;
                if (n_preroll_bufs > 0)
                {
                    // One buffer holds 50 ms of frames, e.g. 8820 frames of 6 bytes at 176400 Hz;
                    // for plain PCM it stays zero-filled.
                    preroll_buf = new byte[destination_format.BytesPerFrame * destination_format.SampleRate / 20];
                    // Some DAC chips frame out DoP data live the instant it is no longer valid (no nybble 0x05 or 0xFA).
                    // Sadly there is nothing we can cheaply encode in a 24/176.4 PCM data stream that will pass as valid DoP to such a DAC.
                    // So instead we'll just send valid DSD silence.
                    if (target_dsd_strategy == DsdStrategy.EncapsulateDop)
                    {
                        // Each frame gets six bytes, with the third and sixth alternating between
                        // two values on odd and even frames, so consecutive frames differ as the
                        // DoP comment above requires.
                        for (int i = 0; i < destination_format.SampleRate / 20; i++)
                        {
                            preroll_buf[i * 6 + 0] = 0x69;
                            preroll_buf[i * 6 + 1] = 0x69;
                            preroll_buf[i * 6 + 2] = i % 2 == 1 ? (byte)0x05 : (byte) 0xFA;
                            preroll_buf[i * 6 + 3] = 0x69;
                            preroll_buf[i * 6 + 4] = 0x69;
                            preroll_buf[i * 6 + 5] = i % 2 == 1 ? (byte)0x05 : (byte) 0xFA;
                        }
                    }
                    else if (target_dsd_strategy == DsdStrategy.EncapsulateDcs)
                    {
                        // Same six-byte layout for DCS, with one fixed value in the third and
                        // sixth bytes of every frame.
                        for (int i = 0; i < destination_format.SampleRate / 20; i++)
                        {
                            preroll_buf[i * 6 + 0] = 0x69;
                            preroll_buf[i * 6 + 1] = 0x69;
                            preroll_buf[i * 6 + 2] = 0xAA;
                            preroll_buf[i * 6 + 3] = 0x69;
                            preroll_buf[i * 6 + 4] = 0x69;
                            preroll_buf[i * 6 + 5] = 0xAA;
                        }
                    }
                }
            }

            // Captured by all callbacks of this stream; EndStream changes _seq so they stop.
            int my_seq = ++_seq;
            _is_playing = true;

            // One ReadState per device, in _devices order, matched by index in the registration
            // loop below.
            var readstates = _devices.Select(x => new ReadState()).ToList();
            // Left over waiting clients from an earlier start are dropped, since the new start
            // fills the list again.
            _clients_awaiting_stml.Clear();

            long stream_time = 0;
            // The first device decides for the whole zone, so all devices get either FLAC or raw
            // frames.
            bool use_flac = _devices[0].UseFlacCompressionInternal;
            var dsphelper = new DspHelper(destination_format.BitsPerSample, destination_format.Channels);
            int[]? dspbuf = null;

            if (use_flac)
            {
                lock (_flac_encoder_lock)
                {
                    _flac_encoder = FLAC__stream_encoder_new();
                    if (_flac_encoder == nint.Zero)
                        throw new InvalidOperationException("failed to create flac encoder");
                    // The encoder hands out native memory that is only valid during the call, so
                    // each chunk is copied into a managed array first.
                    _flac_encoder_write_cb = new FLAC__StreamEncoderWriteCallback(
                    (encoder, buffer, bytes, samples, current_frame, client_data) =>
                    {
                        // passing IntPtr around is bad: if we hit GC in the wrong place it'll move on us.
                        // you'd think this case is rare (we just allocated 80 bytes!) but in fact it turns out
                        // that we could hit GC on dotnet.arm within 5-10 minutes of running!
                        var ba = new byte[bytes];
                        Marshal.Copy(buffer, ba, 0, ba.Length);
                        foreach (var rs in readstates)
                        {
                            // The same encoded chunk goes into every device's queue, so all
                            // devices receive identical FLAC data.
                            rs.BufferQueue.Enqueue(Tuple.Create(ba, ba.Length));
                        }
                        return 0;
                    });

                    FLAC__stream_encoder_set_channels(_flac_encoder, destination_format.Channels);
                    FLAC__stream_encoder_set_bits_per_sample(_flac_encoder, destination_format.BitsPerSample);
                    FLAC__stream_encoder_set_sample_rate(_flac_encoder, destination_format.SampleRate);

                    // Compression level 6 is fixed for every stream.
                    FLAC__stream_encoder_set_compression_level(_flac_encoder, 6);

                    // Only the write callback is supplied; a nonzero result is reported with the
                    // encoder's state number.
                    if (FLAC__stream_encoder_init_stream(_flac_encoder, _flac_encoder_write_cb, nint.Zero, nint.Zero, nint.Zero, nint.Zero) != 0)
                        throw new InvalidOperationException("init failed:" + FLAC__stream_encoder_get_state(_flac_encoder));

                    // Preroll is encoded before any device connects, so its FLAC output is queued
                    // for every device ahead of the real audio.
                    if (n_preroll_bufs > 0)
                    {
                        var nf = destination_format.SampleRate / 20;
                        dsphelper.EnsureDspBuf(ref dspbuf, nf);
                        dsphelper.UnpackTo32(preroll_buf!, 0, nf, dspbuf, true);
                        for (int i = 0; i < nf * destination_format.Channels; ++i)
                            dspbuf![i] >>= (32 - destination_format.BitsPerSample);

                        while (n_preroll_bufs > 0)
                        {
                            // The same 50 ms chunk is encoded once per preroll buffer.
                            FLAC__stream_encoder_process_interleaved(_flac_encoder, dspbuf, nf);
                            n_preroll_bufs--;
                        }
                    }
                }
            }

            int my_read_state_idx = 0;
            foreach (var device in _devices)
            {
                var my_readstate = readstates[my_read_state_idx++];
                // Only multi-device zones wait for every STMl before unpausing together.
                if (_devices.Count > 1)
                    _clients_awaiting_stml.Add(device.Client);
                if (use_flac)
                {
                    // FLAC mode passes no format, unlike the raw path, which passes
                    // destination_format.
                    device.Client.StartStream(null, _devices.Count == 1, result =>
                    {
                        if (!result.IsSuccess)
                        {
                            // Connection failures only end playback if they belong to the current
                            // stream.
                            if (my_seq == _seq)
                                OnStreamEnded(PlayFeedbackType.StoppedError, null);
                            return;
                        }

                        var transaction = result.Value;
                        if (my_seq != _seq)
                        {
                            // A device connecting for an old stream is refused.
                            transaction.Response.Respond(Status.NotFound);
                            return;
                        }

                        transaction.Response.BeginResponse(HttpStatusCode.OK, buffer =>
                        {
                            try
                            {
                                // A stale pump ends its response with an empty last buffer.
                                if (my_seq != _seq)
                                {
                                    buffer.Buffer = Array.Empty<byte>();
                                    buffer.Offset = 0;
                                    buffer.Count = 0;
                                    buffer.IsLastBuffer = true;
                                    buffer.Complete();
                                    return;
                                }
                                // All devices' pumps take this lock, so reading the source,
                                // encoding and queueing happen for one pump at a time.
                                lock (readstates)
                                {
                                    // The encoder may emit nothing for some input, so the pump
                                    // keeps reading and encoding until its own queue has a chunk
                                    // or the stream is done.
                                    while (true)
                                    {
                                        if (my_readstate.BufferQueue.Count > 0)
                                        {
                                            var tua = my_readstate.BufferQueue.Dequeue();
                                            buffer.Buffer = tua.Item1;
                                            buffer.Offset = 0;
                                            buffer.Count = tua.Item2;
                                            // Marked last only when the source is done and this
                                            // was the final queued chunk for this device.
                                            buffer.IsLastBuffer = my_readstate.IsDone && my_readstate.BufferQueue.Count == 0;
                                            buffer.Complete();
                                            break;
                                        }
                                        if (my_readstate.IsDone)
                                        {
                                            buffer.Buffer = Array.Empty<byte>();
                                            buffer.Offset = 0;
                                            buffer.Count = 0;
                                            buffer.IsLastBuffer = true;
                                            buffer.Complete();
                                            break;
                                        }

                                        // Raw chunks are 50 ms of frames, e.g. 44100 / 20 = 2205
                                        // frames.
                                        var nframes = destination_format.BitsPerSample == 1 ? destination_format.BitsPerSample / 20 / 8 : destination_format.SampleRate / 20;
                                        var dbuf = new byte[nframes * destination_format.BytesPerFrame];
                                        var nr = _ReadFrames(dbuf, 0, nframes, stream_time);
                                        // A short read is taken as the end of the source.
                                        var is_done = nr < nframes;

                                        dsphelper.EnsureDspBuf(ref dspbuf, nr);
                                        dsphelper.UnpackTo32(dbuf, 0, nr, dspbuf, true);
                                        for (int i = 0; i < nr * destination_format.Channels; ++i)
                                            dspbuf![i] >>= (32 - destination_format.BitsPerSample);

                                        lock (_flac_encoder_lock)
                                        {
                                            // A zero handle means EndStream already deleted the
                                            // encoder, so every device is simply marked done.
                                            if (_flac_encoder != nint.Zero)
                                            {
                                                if (nr > 0)
                                                {
                                                    FLAC__stream_encoder_process_interleaved(_flac_encoder, dspbuf, nr);
                                                }
                                                if (is_done)
                                                {
                                                    // Finishing flushes the encoder's remaining output
                                                    // through the write callback into all queues before
                                                    // the handle is deleted.
                                                    FLAC__stream_encoder_finish(_flac_encoder);
                                                    _DeleteFlacEncoder();
                                                    foreach (var rs in readstates)
                                                        rs.IsDone = true;
                                                }
                                            }
                                            else
                                            {
                                                foreach (var rs in readstates)
                                                    rs.IsDone = true;
                                            }
                                        }

                                        // POSSIBLE RACE CONDITION HERE.
                                        // The thread writing into _flac_encoder can write buffers with a slightly
                                        // lagging idea of stream_time during a transition between two songs.
                                        // This could be worked around by serializing this thread into the other one,
                                        // but I doubt it will ever really hit (and the invariant breaks anyway if you
                                        // play two random 16/44 songs back to back.)
                                        // Or could write this to a local and write to the real stream_time after the pipe has been authoritatively filled.
                                        stream_time += destination_format.BitsPerSample == 1 ? nr * 8 : nr;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.WriteException("[squeezebox] HTTP error", ex);
                            }
                        }, null);
                    });
                }
                else
                {
                    // Each device has its own preroll counter, so every device receives the full
                    // burst.
                    int my_n_preroll_bufs = n_preroll_bufs;
                    // stream state
                    device.Client.StartStream(destination_format, _devices.Count == 1, result =>
                    {
                        if (!result.IsSuccess)
                        {
                            if (my_seq == _seq)
                                OnStreamEnded(PlayFeedbackType.StoppedError, null);
                            return;
                        }

                        var transaction = result.Value;
                        // A connection that belongs to an older stream gets a not-found reply.
                        if (my_seq != _seq)
                        {
                            transaction.Response.Respond(Status.NotFound);
                            return;
                        }

                        transaction.Response.BeginResponse(HttpStatusCode.OK, buffer =>
                        {
                            try
                            {
                                if (my_seq != _seq)
                                {
                                    buffer.Buffer = Array.Empty<byte>();
                                    buffer.Offset = 0;
                                    buffer.Count = 0;
                                    buffer.IsLastBuffer = true;
                                    buffer.Complete();
                                    return;
                                }

                                // Preroll chunks go out first, one per request, before any source
                                // audio.
                                if (my_n_preroll_bufs > 0)
                                {
                                    buffer.Buffer = preroll_buf!;
                                    buffer.Offset = 0;
                                    buffer.Count = preroll_buf.Length;
                                    buffer.IsLastBuffer = false;
                                    buffer.Complete();
                                    my_n_preroll_bufs--;
                                }
                                else
                                {
                                    lock (readstates)
                                    {
                                        // A chunk already read by another device's pump is sent
                                        // from the queue, keeping devices on the same byte
                                        // sequence.
                                        if (my_readstate.BufferQueue.Count > 0)
                                        {
                                            var tua = my_readstate.BufferQueue.Dequeue();
                                            buffer.Buffer = tua.Item1;
                                            buffer.Offset = 0;
                                            buffer.Count = tua.Item2;
                                            buffer.IsLastBuffer = my_readstate.IsDone && my_readstate.BufferQueue.Count == 0;
                                            buffer.Complete();
                                        }
                                        else
                                        {
                                            // Nothing queued for this device, so it reads the next
                                            // 50 ms chunk from the source itself.
                                            var nframes = destination_format.BitsPerSample == 1 ? destination_format.BitsPerSample / 20 / 8 : destination_format.SampleRate / 20;
                                            var dbuf = new byte[nframes * destination_format.BytesPerFrame];
                                            var nr = _ReadFrames(dbuf, 0, nframes, stream_time);
                                            var nb = nr * destination_format.BytesPerFrame;
                                            var is_done = nr < nframes;

                                            buffer.Buffer = dbuf;
                                            buffer.Offset = 0;
                                            buffer.Count = nb;
                                            buffer.IsLastBuffer = is_done;
                                            // The chunk just read is queued for every other
                                            // device, and the end mark, if reached, is set for all
                                            // of them.
                                            foreach (var rs in readstates)
                                            {
                                                if (is_done) {
                                                    rs.IsDone = is_done;
                                                }
                                                if (rs != my_readstate)
                                                {
                                                    rs.BufferQueue.Enqueue(Tuple.Create(dbuf, nb));
                                                }
                                            }
                                            // POSSIBLE RACE CONDITION HERE.
                                            // The thread writing into other's readstates can write buffers with a slightly
                                            // lagging idea of stream_time during a transition between two songs.
                                            // This could be worked around by serializing this thread into the other one,
                                            // but I doubt it will ever really hit (and the invariant breaks anyway if you
                                            // play two random 16/44 songs back to back.)
                                            // Or could write this to a local and write to the real stream_time after the pipe has been authoritatively filled.
                                            stream_time += destination_format.BitsPerSample == 1 ? nr * 8 : nr;
                                            // The buffer is completed only after the other queues
                                            // and stream_time are updated, all still under the
                                            // lock.
                                            buffer.Complete();
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.WriteException("[squeezebox] HTTP error", ex);
                            }
                        }, null);
                    });
                }
            }
            // Single-device zones have no one to wait for, so started state is set right away;
            // multi-device zones wait for STMl in ev_stat.
            if (_clients_awaiting_stml.Count == 0)
                _StartedPlaying();
        }

        private void _DeleteFlacEncoder()
        {
            // Checked and cleared under the lock, so a second call or a pump seeing the zero
            // handle does nothing more.
            lock (_flac_encoder_lock)
            {
                if (_flac_encoder != nint.Zero)
                {
                    FLAC__stream_encoder_delete(_flac_encoder);
                    _flac_encoder = nint.Zero;
                }
            }
        }

        protected override void EndStream()
        {
            // The encoder goes first, so a running FLAC pump sees a zero handle and marks every
            // device done.
            _DeleteFlacEncoder();
            // Bumping the generation makes current HTTP callbacks end their responses and refuse
            // new connections.
            _seq++;
            _is_playing = false;
            foreach (var device in _devices)
            {
                device.Client.Stream('q', '0', 'p', '1', '3', '2', '1', 0, '0', 0, '0', 0, 0, 0, "", false);
            }
            _StoppedPlaying();
        }

        /// <summary>
        /// Pauses every device and stops drift correction until the next unpause.
        /// </summary>
        protected override void PauseStream()
        {
            foreach (var device in _devices)
            {
                device.Client.Stream('p', '0', 'p', '1', '3', '2', '1', 0, '0', 0, '0', 0, 0, 0, "", false);
            }
            _StoppedPlaying();
        }

        protected override void UnpauseStream()
        {
            // A lone device is simply unpaused at once.
            if (_devices.Count == 1)
            {
                _devices.First().Client.Unpause(null);
                _StartedPlaying();
            }
            // If I pause multiple devices and unpause them back to back without delay
            //  the SBTouch doesn't start playing the muted track... you see 2 seconds
            //  or so of the previous album or playlist track instead.  Wait a tenth of a
            //  second for player friendliness.
            else
            {
                // Base unpause time is 100 ms ahead on the device clock.
                var unpause_time = SqueezeboxClock.Future(100);
                // compute a diff to maintain sync after a pause/unpause
                // at the time of writing, these drift more than 200ms
                // after two minutes of playback and a single pause-unpause,
                // a lot more than we would like.. but it's better than
                // 2 seconds I suppose
                var base_pause = _devices.First().Client.PausePlayPoint;
                foreach (var device in _devices)
                {
                    var cur = device.Client.PausePlayPoint;
                    WriteTrace("unpause {0} ms played {2} devicediff {1}", device, cur - base_pause, cur);
                    // Each device unpauses offset by how far its pause point is from the first
                    // device's, e.g. pause points 60000 and 60040 give an extra 40 ms for the
                    // second device.
                    device.Client.Unpause((uint)(unpause_time + (cur - base_pause)));
                }
                _StartedPlaying();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Cancels drift correction and detaches the status handler, so no further events reach
            // this player.
            _syncTimer.DisposeAndCancel();
            foreach (var device in _devices)
                device.Client.Stat -= ev_stat;
        }
    }
}
