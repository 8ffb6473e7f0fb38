/*
 * Streams a zone to UPnP renderers by serving its audio as an endless WAV over a private HTTP
 * server and telling the first integration's device to fetch and play that URL. StartStream opens
 * a fresh stream path and sends SetURI and Play in the background; the renderer's GET then moves
 * the player to waiting for time, and position polls move it to Playing and drive the stream time.
 * A STOPPED transport state, or a frozen position as a subclass decides, ends the stream. All
 * shared state is read and written on _transportcx, and the HTTP body callback copies a snapshot
 * from it before each chunk.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Xml;
using Base;
using Zalsabex.Audio;
using Zalsabex.Audio.UPnP;
using Zalsabex.Broker.Api;
using Zalsabex.Http;
using Zalsabex.Logging;
using HttpMethod = Zalsabex.Http.HttpMethod;

namespace Zalsabex.Broker.Transport
{
    /// <summary>
    /// What a zone player does when the renderer's position stops moving while it plays.
    /// </summary>
    public enum FrozenPositionOutcome
    {
        KeepWaiting,
        EndOfStream,
        EndpointLost,
    }

    /// <summary>
    /// Plays a zone on UPnP renderers: the first endpoint's device is the coordinator, told to play
    /// a WAV stream that this player serves over HTTP; the renderer's position polls drive the
    /// stream time, and its STOPPED state after the last buffer went out is the natural end.
    /// </summary>
    public abstract class UPNPZonePlayerBase : ZonePlayerBase
    {
        enum _State { Stopped, WaitForHttp, WaitForFirstTimeChange, Playing, Paused }

        // Polls with an unchanged position while playing before the position counts as frozen.
        const int FrozenPolls = 3;

        readonly UPNPQuirks _quirks;
        readonly List<UPNPEndpointIntegrationBase> _integrations;
        readonly UPNPDevice _device;
        readonly HttpServer _http = new(0, maxConcurrentTransactions: 100, specificInterfaceAddress: null, synchronizationContext: null, Eldelin.ZalsabexPorts.EphemeralPortRange);

        protected readonly BitsManagement.Bit _bit_galvelin_position_timer = BitsManagement.Bits.Get("zalsabex.broker.transport.galvelin_position_timer.prod");
        /// <summary>
        /// Set on the transport context once the HTTP callback hands out a short final chunk or
        /// fails; it tells a natural end from a lost endpoint.
        /// </summary>
        protected bool _did_stream_end;

        _State _zpstate = _State.Stopped;
        /// <summary>
        /// Bumped by both StartStream and EndStream so a late SetURI or Play failure from an older
        /// start sees a different value and is dropped.
        /// </summary>
        int _start_seq;
        string _current_stream_path;
        AudioBuffer _buffer;
        AudioStream _stream;
        /// <summary>
        /// Stream time is counted in the caller's original sample rate, while the WAV header and
        /// chunk sizes use the endpoint stream's possibly converted format.
        /// </summary>
        StreamFormat _origformat;
        StreamFormat _format;
        string _last_reltime;
        int _frozen_polls;
        /// <summary>
        /// Seconds of renderer position subtracted before converting to samples; reset to zero when
        /// playback is first seen to move.
        /// </summary>
        double _timebase;

        protected UPNPZonePlayerBase(UPNPQuirks quirks, State state, IEnumerable<Endpoint> endpoints, IEnumerable<UPNPEndpointIntegrationBase> endpoint_integrations)
            : base(state, endpoints)
        {
            _quirks = quirks;
            _integrations = endpoint_integrations.ToList();
            // First throws on an empty list, so at least one integration is required; only this
            // device is driven and watched.
            _device = _integrations.First().Device;

            _http.Start();
            _http.HandleRequest += ev_http_request;
            _http.DebugMessage += m => { };
            _http.ErrorMessage += (m, e) => { if (e != null) { Base.Log.WriteException(m, e); } else { Base.Log.WriteError("[http] " + m); } };

            _device.Client.PositionUpdate += ev_position;
            _device.Client.AvStatus += ev_avstatus;
        }

        protected abstract OutputSignalPathElementType OutputSignalPathElementType { get; }

        protected abstract string UPnPFlavorTag { get; }

        /// <summary>
        /// Renderers report STOPPED when a stream ends, so by default a frozen position is waited
        /// out.
        /// </summary>
        protected virtual FrozenPositionOutcome DecideFrozenPosition()
        {
            return FrozenPositionOutcome.KeepWaiting;
        }

        /// <summary>
        /// Galvelin renderers can stop moving without reporting STOPPED. With the position timer on,
        /// a frozen position after the last buffer is the end of the stream and before it a lost
        /// device; with it off the position is waited out.
        /// </summary>
        protected static FrozenPositionOutcome GalvelinFrozenPositionRule(bool position_timer, bool did_stream_end)
        {
            // For example, timer on and the final chunk already served gives EndOfStream; timer on
            // with data still pending gives EndpointLost.
            if (!position_timer)
                return FrozenPositionOutcome.KeepWaiting;
            return did_stream_end ? FrozenPositionOutcome.EndOfStream : FrozenPositionOutcome.EndpointLost;
        }

        internal static bool TryReadAttribute(XmlNode node, string name, out string value)
        {
            value = node?.Attributes?[name]?.Value;
            return value != null;
        }

        internal static bool TryParseVolume(string s, out double volume)
        {
            return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out volume);
        }

        internal static void LogDeviceHandlerException(Logger logger, Exception e, string handler)
        {
            logger.WriteWarning("{0}: device reply not handled: {1}", handler, e);
        }

        void _Transition(_State state)
        {
            // Repeated requests for the current state are ignored, so nothing is logged for them.
            if (state == _zpstate)
                return;
            Eldelin.Debug.WriteInfo("[zoneplayer/" + UPnPFlavorTag + "] State transition " + _zpstate + " => " + state);
            _zpstate = state;
        }

        bool _IsPlaying => _zpstate == _State.Playing || _zpstate == _State.WaitForHttp || _zpstate == _State.WaitForFirstTimeChange;

        static bool _TryParseRelTime(string s, out double seconds)
        {
            seconds = 0;
            TimeSpan ts;
            // "0:01:05" parses to 65 seconds; empty or unparsable text makes the caller drop the
            // whole poll without recording it.
            if (string.IsNullOrEmpty(s) || !TimeSpan.TryParse(s, CultureInfo.InvariantCulture, out ts))
                return false;
            seconds = ts.TotalSeconds;
            return true;
        }

        bool ev_position(UPNPClient client, ActionResult res)
        {
            _transportcx.Post(() =>
            {
                if (res.Failed || _isdisposed)
                    return;
                string reltime;
                double pos;
                // A poll without a usable RelTime leaves _last_reltime as it was, so it neither
                // starts playback nor counts toward a freeze.
                if (!res.TryGetValue("RelTime", out reltime) || !_TryParseRelTime(reltime, out pos))
                    return;

                if (_zpstate == _State.WaitForFirstTimeChange)
                {
                    // The first poll only records the time; playback counts as started when a
                    // later poll differs, e.g. "0:00:00" then "0:00:01".
                    if (_last_reltime != null && reltime != _last_reltime)
                    {
                        _timebase = 0;
                        _Transition(_State.Playing);
                    }
                }
                else if (_zpstate == _State.Playing)
                {
                    // With a position of 12.5 s, timebase 0 and a 44100 Hz original format, the
                    // stream time is 551250 samples.
                    OnStreamTime((long)((pos - _timebase) * _origformat.SampleRate));

                    // Each poll that repeats the previous time adds one, so three identical polls
                    // in a row reach FrozenPolls; any change resets it to zero.
                    _frozen_polls = reltime == _last_reltime ? _frozen_polls + 1 : 0;
                    if (_frozen_polls >= FrozenPolls)
                    {
                        // The counter restarts after each decision, so KeepWaiting asks again only
                        // after three more frozen polls.
                        _frozen_polls = 0;
                        switch (DecideFrozenPosition())
                        {
                            case FrozenPositionOutcome.EndOfStream:
                                _Transition(_State.Stopped);
                                OnStreamEnded(PlayFeedbackType.StoppedNaturally);
                                break;
                            case FrozenPositionOutcome.EndpointLost:
                                _Transition(_State.Stopped);
                                OnStreamEnded(PlayFeedbackType.StoppedLostEndpoint);
                                break;
                        }
                    }
                }
                // Recorded in every state, including Paused and Stopped, so the first comparison
                // after a change of state uses the most recent time.
                _last_reltime = reltime;
            });
            return false;
        }

        void ev_avstatus(List<KeyValuePair<string, string>> keyvals, string deviceid)
        {
            _transportcx.Post(() =>
            {
                if (_isdisposed || deviceid != _device.DeviceId)
                    return;
                foreach (var kv in keyvals)
                {
                    // Only a STOPPED transport state matters; other keys and values in the event
                    // are skipped.
                    if (kv.Key != "TransportState" || kv.Value != "STOPPED")
                        continue;
                    // STOPPED is ignored while waiting for the HTTP fetch, paused or already
                    // stopped, and only ends a stream that reached the renderer.
                    if (_zpstate == _State.Playing || _zpstate == _State.WaitForFirstTimeChange)
                    {
                        _Transition(_State.Stopped);
                        OnStreamEnded(_did_stream_end ? PlayFeedbackType.StoppedNaturally : PlayFeedbackType.StoppedLostEndpoint);
                    }
                }
            });
        }

        static byte[] _WavHeader(StreamFormat format)
        {
            // For 44100 Hz stereo 16-bit, blockalign is 4 bytes and the byte rate written at
            // offset 28 is 176400.
            int bytespersample = format.BitsPerSample / 8;
            int blockalign = format.Channels * bytespersample;
            var h = new byte[44];
            void str(int off, string s) { for (int i = 0; i < 4; i++) h[off + i] = (byte)s[i]; }
            void u32(int off, uint v) { BitConverter.GetBytes(v).CopyTo(h, off); }
            void u16(int off, ushort v) { BitConverter.GetBytes(v).CopyTo(h, off); }
            // A live stream has no length: both sizes say "as long as it goes".
            str(0, "RIFF"); u32(4, 0xFFFFFFFF); str(8, "WAVE");
            // A 16-byte fmt chunk with format tag 1 marks plain PCM, per the standard WAV layout.
            str(12, "fmt "); u32(16, 16); u16(20, 1); u16(22, (ushort)format.Channels);
            u32(24, (uint)format.SampleRate); u32(28, (uint)(format.SampleRate * blockalign));
            u16(32, (ushort)blockalign); u16(34, (ushort)format.BitsPerSample);
            str(36, "data"); u32(40, 0xFFFFFFFF);
            return h;
        }

        void ev_http_request(HttpTransaction tx)
        {
            _transportcx.Post(() =>
            {
                // Requests for an old path, or any path after EndStream cleared it, get 404, so a
                // renderer still fetching a previous stream cannot read the new one.
                if (tx.Request.Path != _current_stream_path)
                {
                    tx.Response.Respond(HttpStatusCode.NotFound);
                    return;
                }
                tx.Response.Headers.SetNormalizedHeader("Content-Type", "audio/wav");
                // HEAD answers with the content type only and leaves the state unchanged.
                if (tx.Request.Method == HttpMethod.Head)
                {
                    tx.Response.Respond(HttpStatusCode.OK);
                    return;
                }

                // A GET means the renderer took the URL; the player now waits for its position to
                // start moving.
                _Transition(_State.WaitForFirstTimeChange);
                var path = _current_stream_path;
                // Captured per transaction, so only the first chunk of each response carries the
                // WAV header.
                var header_sent = false;
                tx.Response.Headers.IsConnectionClose = true;
                tx.Response.BeginResponse(HttpStatusCode.OK, buffer =>
                {
                    AudioBuffer audiobuffer = null;
                    StreamFormat format = null;
                    AudioStream stream = null;
                    // Send runs on the transport context and waits for it, so the callback copies
                    // buffer, format and stream together; a changed path leaves them null.
                    _transportcx.Send(() =>
                    {
                        if (path == _current_stream_path)
                        {
                            audiobuffer = _buffer;
                            format = _format;
                            stream = _stream;
                        }
                    });
                    // Once the stream was ended or replaced, the response finishes with an empty
                    // last buffer.
                    if (stream == null)
                    {
                        buffer.Buffer = Array.Empty<byte>();
                        buffer.Offset = 0;
                        buffer.Count = 0;
                        buffer.IsLastBuffer = true;
                        buffer.IsAbort = true;
                        buffer.Complete();
                        return;
                    }
                    try
                    {
                        var head = header_sent ? Array.Empty<byte>() : _WavHeader(format);
                        header_sent = true;
                        // Each read asks for a tenth of a second, e.g. 4800 samples at 48000 Hz.
                        int nsamples = stream.Read(audiobuffer, format.SampleRate / 10);
                        int size = AudioStreamUtil.ComputeByteBufferSize(stream.Format, nsamples);
                        buffer.Buffer = new byte[head.Length + size];
                        Buffer.BlockCopy(head, 0, buffer.Buffer, 0, head.Length);
                        Buffer.BlockCopy(audiobuffer.ByteBuffer, 0, buffer.Buffer, head.Length, size);
                        // A read that returns fewer samples than asked is taken as the stream's
                        // end, and that chunk is marked last.
                        bool did_end = nsamples < format.SampleRate / 10;
                        buffer.Offset = 0;
                        buffer.Count = buffer.Buffer.Length;
                        buffer.IsLastBuffer = did_end;
                        buffer.IsAbort = true;
                        buffer.Complete();
                        if (did_end)
                            _transportcx.Post(() => _did_stream_end = true);
                    }
                    catch (Exception e)
                    {
                        Base.Log.WriteException("[" + UPnPFlavorTag + "] HTTP error", e);
                        buffer.Buffer = Array.Empty<byte>();
                        buffer.Offset = 0;
                        buffer.Count = 0;
                        buffer.IsLastBuffer = true;
                        buffer.IsAbort = true;
                        buffer.Complete();
                        // An error also counts as the stream's end, so a following STOPPED is
                        // reported as a natural stop.
                        _transportcx.Post(() => _did_stream_end = true);
                    }
                });
            });
        }

        protected override void StartStream(StartStreamParameters ps)
        {
            var start_seq = ++_start_seq;
            // Every integration's device is passed to pick the endpoint stream, and the signal
            // path records a lossless element of the subclass's type.
            _stream = GetDefaultEndpointStream(ps, _integrations.Select(x => (IAudioDevice)x.Device).ToList(), new[] { new OutputSignalPathElement(OutputSignalPathElementType, SignalPathQuality.Lossless, _device.InternalModel) });
            _origformat = ps.Stream.Format;
            _format = _stream.Format;
            _buffer = new AudioBuffer(ps.Env);
            _did_stream_end = false;
            _last_reltime = null;
            _frozen_polls = 0;
            // A fresh random path per start makes requests for earlier streams miss the match in
            // ev_http_request.
            _current_stream_path = "/" + Guid.NewGuid().ToString("n") + "/stream.wav";
            foreach (var i in _integrations)
                i.SetStreamPending();

            // The URL joins the device's LocalIP with the server's bound port; the metadata
            // escapes it with SecurityElement.Escape before putting it inside XML.
            var url = "http://" + _device.LocalIP + ":" + _http.BoundPort + _current_stream_path;
            var meta = "<DIDL-Lite xmlns=\"urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/\" xmlns:dc=\"http://purl.org/dc/elements/1.1/\" xmlns:upnp=\"urn:schemas-upnp-org:metadata-1-0/upnp/\">" +
                       "<item id=\"0\" parentID=\"-1\" restricted=\"1\"><dc:title>Zalsabex</dc:title><upnp:class>object.item.audioItem.musicTrack</upnp:class>" +
                       "<res protocolInfo=\"http-get:*:audio/wav:*\">" + SecurityElement.Escape(url) + "</res></item></DIDL-Lite>";
            _Transition(_State.WaitForHttp);
            var client = _device.Client;
            _ = System.Threading.Tasks.Task.Run(async () =>
            {
                // Play is sent only after SetURI succeeds; a failure of either is posted back and
                // ignored if another start or an end came in meanwhile.
                var res = await client.SetURIAsync(url, meta);
                if (!res.Failed)
                    res = await client.PlayAsync();
                if (res.Failed)
                {
                    _transportcx.Post(() =>
                    {
                        if (start_seq != _start_seq)
                            return;
                        _Transition(_State.Stopped);
                        OnStreamEnded(PlayFeedbackType.StoppedLostEndpoint, res.FailureMessage);
                    });
                }
            });
        }

        protected override void EndStream()
        {
            // Path and sequence change even when already stopped, so stale HTTP requests and late
            // start failures are cut off either way.
            _current_stream_path = null;
            _start_seq++;
            if (_zpstate == _State.Stopped)
                return;
            _Transition(_State.Stopped);
            // Clearing the stream makes a body callback still running for this path finish with an
            // empty last chunk.
            _stream = null;
            var client = _device.Client;
            _ = client.StopAsync();
        }

        protected override void PauseStream()
        {
            // In Paused, ev_position ignores polls, so stream time stops advancing and no frozen
            // position is counted.
            _Transition(_State.Paused);
            _ = _device.Client.PauseAsync();
        }

        protected override void UnpauseStream()
        {
            _Transition(_State.Playing);
            _ = _device.Client.PlayAsync();
        }

        protected override void Dispose(bool disposing)
        {
            // Handlers are removed so device events stop reaching this player; anything already
            // posted is dropped by the _isdisposed checks.
            _http.Dispose();
            _device.Client.PositionUpdate -= ev_position;
            _device.Client.AvStatus -= ev_avstatus;
        }
    }
}
