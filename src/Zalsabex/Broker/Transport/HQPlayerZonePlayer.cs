/*
 * Plays a zone's audio on the network player by serving the stream from a local HTTP server and
 * telling the player's client to clear its playlist, add that URL and play. StartStream prepares
 * the stream and a fresh random path, then chains PlaylistClear, PlaylistAdd, Play and
 * GetStateFull callbacks, each of which is dropped if _start_seq has since moved on. When the
 * player fetches the path, ev_http_request sends raw-format headers and then 0.1-second chunks
 * read from the stream, optionally preceded by silence. Status reports drive a private state
 * machine and the stream-time, natural-end and lost-endpoint reports, while periodic state reports
 * advance a dead-reckoned position between them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Audio;
using Zalsabex.Audio.HQPlayer;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Zalsabex.Http;
using HttpMethod = Zalsabex.Http.HttpMethod;
using System;
using Eldelin;

namespace Zalsabex.Broker.Transport;
using Client = Zalsabex.Audio.HQPlayer.Client;
using Utils = Base.Utils;

public sealed class HQPlayerZonePlayer : ZonePlayerBase
{
    // ------------------------------------------------------------------------------------
    // construction / destruction
    // ------------------------------------------------------------------------------------

    public HQPlayerZonePlayer(State state, IEnumerable<Endpoint> realeps, IEnumerable<HQPlayerEndpointIntegration> endpoints)
        : base(state, realeps)
    {
        // Only the first integration is used, and First throws if the sequence is empty.
        _ep = endpoints.First();
        _device = _ep.Device;

        // StartStream builds the stream URL from this server's BoundPort; Dispose removes the
        // handlers and disposes the server.
        _http.Start();
        _http.HandleRequest += ev_http_request;
        _http.DebugMessage += m => { };
        _http.ErrorMessage += (m, e) => { if (e != null) { Log.WriteException(m, e); } else { Log.WriteError("[http] " + m); } };

        _device.Connected += ev_connected;
        _device.Disconnected += ev_disconnected;
        _device.Client.State += ev_state;
        _device.Client.Status += ev_status;
    }

    // ------------------------------------------------------------------------------------
    // debug code
    // ------------------------------------------------------------------------------------

    private static bool _debug = CommandLine.Get("hqtrace") != null;
    /// <summary>
    /// _debug comes from the "hqtrace" command-line option and gates only the debug helpers; the
    /// info, trace and warning helpers always log with the same prefix.
    /// </summary>
    private void WriteDebug(string s) { if (_debug) { Log.WriteDebug("[zoneplayer/hqplayer] " + s); } }
    private void WriteDebug(string s, params object[] args) { if (_debug) { Log.WriteDebug("[zoneplayer/hqplayer] " + string.Format(s, args)); } }
    private void WriteInfo(string s) { Log.WriteInfo("[zoneplayer/hqplayer] " + s); }
    private void WriteInfo(string s, params object[] args) { Log.WriteInfo("[zoneplayer/hqplayer] " + string.Format(s, args)); }
    private void WriteTrace(string s) { Log.WriteTrace("[zoneplayer/hqplayer] " + s); }
    private void WriteTrace(string s, params object[] args) { Log.WriteTrace("[zoneplayer/hqplayer] " + string.Format(s, args)); }
    private void WriteWarning(string s) { Log.WriteWarning("[zoneplayer/hqplayer] " + s); }
    private void WriteWarning(string s, params object[] args) { Log.WriteWarning("[zoneplayer/hqplayer] " + string.Format(s, args)); }

    // ------------------------------------------------------------------------------------
    // dead reckoning
    // ------------------------------------------------------------------------------------
    private void _UpdateDeadReckoningData(HQPlayerStatus status)
    {
        // Output delay and position are sampled only from Playing reports, so Paused or Stopped
        // reports leave the dead-reckoning base unchanged.
        if (status.State == HQPlayerTransportState.Playing)
        {
            _outputDelay = status.OutputDelay;
            _lastKnownTime = status.Position;
            _deadReckoningTime = status.Position;
        }

        // This is when the position we got is the seek point we want
        if (_lastStatusStopped && status.State == HQPlayerTransportState.Playing)
        {
            _lastSeekUpdate = DateTime.UtcNow;
        }

        // Kept so the next report can detect the Stopped-to-Playing edge tested above.
        _lastStatusStopped = (status.State == HQPlayerTransportState.Stopped);
    }

    /// <summary>
    /// Extrapolates the position between status reports by adding the wall-clock time since the
    /// previous call. After a Stopped-to-Playing edge, it stays silent for a window equal to the
    /// output delay. For example, with _outputDelay 500000 µs the window is 1e-06 × 500000 = 0.5 s.
    /// </summary>
    private void _DeadReckoningOnStreamTime()
    {
        DateTime now = DateTime.UtcNow;
        if (!_lastStatusStopped && _IsPlaying)
        {
            if (!_lastSeekUpdate.HasValue ||
                (now - _lastSeekUpdate.Value).TotalSeconds > 1e-06 * _outputDelay)
            {
                // On the first call there is no earlier timestamp, so it starts from the last
                // reported position.
                if (_lastStateUpdate != null)
                {
                    TimeSpan timeDifference = now - _lastStateUpdate.Value;
                    _deadReckoningTime += timeDifference.TotalSeconds;
                }
                else
                {
                    _deadReckoningTime = _lastKnownTime;
                }

                // Uses the source format's rate, not the rate sent to the player. For example,
                // 12.4 s dead-reckoned with a timebase of 2.0 and 44100 Hz gives (long)10.4 = 10,
                // then 441000.
                long newStreamTime = (long)(_deadReckoningTime - _timebase) * _origformat.SampleRate;
                WriteTrace("Dead Reckoning StreamTime: {0}", newStreamTime);
                OnStreamTime(newStreamTime);
            }
        }

        // Stamped on every call, even when nothing is reported, so time spent not playing is not
        // added when playback resumes.
        _lastStateUpdate = now;
    }

    void ev_state(Client client, HQPlayerStateFull state)
    {
        // There is no proper "state" in this code, so let's just use this opportunity to
        // dead reckon a bit, since this comes periodically for us anyway
        _DeadReckoningOnStreamTime();
    }

    /// <summary>
    /// Updates the dead-reckoning inputs and promotes WaitForFirstTimeChange to Playing once the
    /// position moves. On Stopped it separates natural end from lost endpoint. An unexpected Paused
    /// triggers a disconnect, and while Playing it reports stream time.
    /// </summary>
    private void ev_status(Client client, HQPlayerStatus status)
    {
        double pos = status.Position;

        _UpdateDeadReckoningData(status);

        // StartStream nulls the reference, so the first report after a start is only stored; later
        // reports while waiting are compared against it.
        if (_pre_time_change_status == null)
        {
            _pre_time_change_status = status;
        }
        else if (_zpstate == _State.WaitForFirstTimeChange && status.State == HQPlayerTransportState.Playing)
        {
            double prep = _pre_time_change_status.Position;

            // A changed position means audio has started, and that position becomes the timebase
            // so stream time counts from zero. For example, a reference of 0.0 and a report of 0.3
            // give _timebase 0.3.
            if (pos != prep)
            {
                _timebase = pos;
                _Transition(_State.Playing);

                // The signal path is refreshed once real playback is confirmed.
                client.GetStateFull(
                    result =>
                    {
                        _UpdateSignalPath(result.Value);
                    }, abbreviate: false);
            }
        }

        // A Stopped report while in a playing state is a natural end only if the HTTP feed already
        // delivered its last chunk. Otherwise it is a lost endpoint, unless the state is still
        // waiting for the HTTP request.
        if (_IsPlaying && status.State == HQPlayerTransportState.Stopped)
        {
            if (_did_http_end)
            {
                _StopStream((int)Math.Ceiling(0.001 * _outputDelay));
                WriteTrace("Detected natural end");
            }
            else
            {
                if (_zpstate == _State.WaitForHttp)
                {
                    // ok this is definitely the race condition: we got stop before the HTTP request 
                    // that tells to play; trigger play again
                    WriteTrace("Got stopped status during WaitForHttp, so retrying play");
                    _device.Client.Play();
                }
                else
                {
                    WriteTrace("Lost endpoint (1)");
                    OnStreamEnded(PlayFeedbackType.StoppedLostEndpoint);
                    _device.Client.Disconnect();
                }
            }
        }

        // A Paused report that this class did not ask for (state not Paused, WaitForHttp or
        // EndStreamLimbo) ends any playing stream as a lost endpoint. The client is disconnected
        // in either case.
        if (status.State == HQPlayerTransportState.Paused &&
            _zpstate != _State.WaitForHttp &&
            _zpstate != _State.EndStreamLimbo &&
            _zpstate != _State.Paused)
        {
            if (_IsPlaying)
            {
                WriteTrace("Lost endpoint (2)");
                OnStreamEnded(PlayFeedbackType.StoppedLostEndpoint);
            }
            _device.Client.Disconnect();
        }

        if (_zpstate == _State.Playing && status.State != HQPlayerTransportState.Stopped)
        {
            // Same formula as dead reckoning, from the reported position; for example, 5.9 s with
            // a timebase of 0.3 at 48000 Hz gives (long)5.6 = 5, then 240000.
            long new_stream_time = (long)(pos - _timebase) * _origformat.SampleRate;
            OnStreamTime(new_stream_time);
        }
    }

    /// <summary>
    /// A request for the current state is a no-op, so traces show only real changes.
    /// </summary>
    private void _Transition(_State state)
    {
        if (state == _zpstate)
        {
            return;
        }

        WriteTrace("State transition {0} => {1}", _zpstate, state);
        _zpstate = state;
    }

    /// <summary>
    /// A fresh connection counts as Stopped, matching the Stop the endpoint integration sends on
    /// the same event.
    /// </summary>
    private void ev_connected(HQPlayerDevice device)
    {
        _Transition(_State.Stopped);
    }

    /// <summary>
    /// Disconnected is not among the states that _IsPlaying counts as playing.
    /// </summary>
    private void ev_disconnected(HQPlayerDevice device)
    {
        _Transition(_State.Disconnected);
    }

    /// <summary>
    /// All handling is posted to _transportcx. Only the current stream path is served, and any
    /// other path gets 404. HEAD returns the headers with 200 and no body. GET enters
    /// WaitForFirstTimeChange and starts a response whose callback fills one buffer per call.
    /// </summary>
    private void ev_http_request(HttpTransaction tx)
    {
        _transportcx.Post(() =>
        {
            WriteInfo($"GOT REQUEST {tx.Request.Method} {tx.Request.Path}");

            if (tx.Request.Path == _current_stream_path)
            {
                WriteTrace("request matches current stream");
                // The headers describe _format, the converted stream actually sent, so the player
                // can decode raw samples without a container.
                tx.Response.Headers.SetNormalizedHeader("Content-Type", "application/x-hqplayer-raw");
                tx.Response.Headers.SetNormalizedHeader("X-HQPlayer-Raw-Title", "Zalsabex");
                tx.Response.Headers.SetNormalizedHeader("X-HQPlayer-Raw-SampleRate", _format.SampleRate.ToString());
                tx.Response.Headers.SetNormalizedHeader("X-HQPlayer-Raw-Channels", _format.Channels.ToString());
                // Format name examples: 1-bit gives "dsd1msb", float gives "float64le", and 24-bit
                // integer gives "int24le".
                if (_format.BitsPerSample == 1)
                {
                    tx.Response.Headers.SetNormalizedHeader("X-HQPlayer-Raw-Format", "dsd1msb");
                }
                else if (_format.IsFloat)
                {
                    tx.Response.Headers.SetNormalizedHeader("X-HQPlayer-Raw-Format", "float64le");
                }
                else
                {
                    tx.Response.Headers.SetNormalizedHeader("X-HQPlayer-Raw-Format", "int" + _format.BitsPerSample + "le");
                }
                if (_format.Channels > 0)
                {
                    // CH_4_0 and CH_QUAD both map to "4.0"; any layout not listed, such as plain
                    // stereo, sends no mapping header.
                    switch (_format.ChannelLayout)
                    {
                        case StreamChannelLayout.CH_2_1: tx.Response.Headers.SetNormalizedHeader("X-HQPlayer-Raw-ChannelMapping", "2.1"); break;
                        case StreamChannelLayout.CH_3_0: tx.Response.Headers.SetNormalizedHeader("X-HQPlayer-Raw-ChannelMapping", "3.0"); break;
                        case StreamChannelLayout.CH_3_1: tx.Response.Headers.SetNormalizedHeader("X-HQPlayer-Raw-ChannelMapping", "3.1"); break;
                        case StreamChannelLayout.CH_4_0:
                        case StreamChannelLayout.CH_QUAD: tx.Response.Headers.SetNormalizedHeader("X-HQPlayer-Raw-ChannelMapping", "4.0"); break;
                        case StreamChannelLayout.CH_4_1: tx.Response.Headers.SetNormalizedHeader("X-HQPlayer-Raw-ChannelMapping", "4.1"); break;
                        case StreamChannelLayout.CH_5_0: tx.Response.Headers.SetNormalizedHeader("X-HQPlayer-Raw-ChannelMapping", "5.0"); break;
                        case StreamChannelLayout.CH_5_1: tx.Response.Headers.SetNormalizedHeader("X-HQPlayer-Raw-ChannelMapping", "5.1"); break;
                        case StreamChannelLayout.CH_7_1: tx.Response.Headers.SetNormalizedHeader("X-HQPlayer-Raw-ChannelMapping", "7.1"); break;
                    }
                }

                if (tx.Request.Method == HttpMethod.Head)
                {
                    tx.Response.Respond(HttpStatusCode.OK);
                    return;
                }

                _Transition(_State.WaitForFirstTimeChange);
                tx.Response.Headers.IsConnectionClose = true;
                // The callback runs once per chunk. Each call either fills the buffer and
                // completes it, or returns early.
                tx.Response.BeginResponse(
                    HttpStatusCode.OK,
                    buffer =>
                    {
                        AudioBuffer audiobuffer = null;
                        StreamFormat format = null;
                        AudioStream stream = null;
                        var ok = false;
                        var did_http_end = false;
                        var nsamples = 0;

                        try
                        {
                            // Send blocks until the body has run on _transportcx, so the path
                            // check and the reference copies see one consistent set of fields.
                            _transportcx.Send(() =>
                                {
                                    try
                                    {
                                        // A path that is no longer current, because a newer
                                        // StartStream replaced it or EndStream cleared it, gets an
                                        // empty aborted last buffer. Before that, it waits in 50
                                        // ms steps while a new start chain is pending.
                                        if (tx.Request.Path != _current_stream_path)
                                        {
                                            while (_current_stream_pending)
                                            {
                                                System.Threading.Thread.Sleep(50);
                                            }
                                            buffer.Buffer = Array.Empty<byte>();
                                            buffer.Offset = 0;
                                            buffer.Count = 0;
                                            buffer.IsLastBuffer = true;
                                            buffer.IsAbort = true;
                                            buffer.Complete();
                                        }
                                        else
                                        {
                                            // get a local copy of these references because _transportcx is about to blast the fields
                                            audiobuffer = _buffer;
                                            format = _format;
                                            stream = _stream;
                                            ok = true;
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        Log.WriteException("while responding to hqplayer http", e);
                                    }
                                });

                            // ok stays false both for a stale path, whose buffer was already
                            // completed, and when the Send body threw.
                            if (!ok)
                            {
                                return;
                            }

                            buffer.Offset = 0;
                            var size = 0;

                            // Each pending preroll step sends one chunk of silence before real
                            // audio. For example, ResyncDelayInternal 1.5 gives 15 chunks, which
                            // is 1.5 s.
                            if (_n_preroll > 0)
                            {
                                // Do .1 second chunks of data
                                nsamples = format.SampleRate / 10;
                                // For example, 44100 Hz gives 4410 samples per chunk.
                                audiobuffer.Init(format, nsamples);

                                if (format.IsFloat)
                                {
                                    for (var j = 0; j < audiobuffer.FloatBuffer.Length; j++)
                                    {
                                        audiobuffer.FloatBuffer[j] = 0;
                                    }
                                }
                                else if (format.BitsPerSample == 1)
                                {
                                    for (var j = 0; j < audiobuffer.ByteBuffer.Length; j++)
                                    {
                                        // silence for DSD is a bit weird
                                        audiobuffer.ByteBuffer[j] = 0x69;
                                    }
                                }
                                else
                                {
                                    for (var j = 0; j < audiobuffer.ByteBuffer.Length; j++)
                                    {
                                        audiobuffer.ByteBuffer[j] = 0;
                                    }
                                }

                                _n_preroll--;
                            }
                            else
                            {
                                // Read can return fewer samples than asked near the end of the
                                // stream.
                                nsamples = stream.Read(audiobuffer, format.SampleRate / 10);
                            }

                            size = AudioStreamUtil.ComputeByteBufferSize(stream.Format, nsamples);
                            buffer.Buffer = new byte[size];

                            if (format.IsFloat)
                            {
                                Buffer.BlockCopy(audiobuffer.FloatBuffer, 0, buffer.Buffer, 0, size);
                            }
                            else
                            {
                                Buffer.BlockCopy(audiobuffer.ByteBuffer, 0, buffer.Buffer, 0, size);
                            }

                            // A short read, for example 3000 of 4410, marks the last buffer.
                            // Preroll chunks are always full, so they never end the feed.
                            // ev_status uses _did_http_end to tell a natural end from a lost
                            // endpoint.
                            did_http_end = nsamples < (format.SampleRate / 10);
                            buffer.Count = size;
                            buffer.IsLastBuffer = did_http_end;
                            buffer.IsAbort = true;
                            buffer.Complete();

                            // Posted back so the shared fields are written on _transportcx. For
                            // 1-bit formats, eight times the sample count is added.
                            _transportcx.Post(() =>
                            {
                                _did_http_end = did_http_end;
                                _stream_time += format.BitsPerSample == 1 ? nsamples * 8 : nsamples;
                            });
                        }
                        catch (Exception e)
                        {
                            // On any error, the response ends with an empty aborted buffer and the
                            // feed is marked ended, so a following Stopped report counts as a
                            // natural end.
                            Log.WriteException("[hqplayer] HTTP error", e);
                            buffer.Buffer = Array.Empty<byte>();
                            buffer.Offset = 0;
                            buffer.Count = 0;
                            buffer.IsLastBuffer = true;
                            buffer.IsAbort = true;
                            buffer.Complete();

                            _transportcx.Post(() =>
                            {
                                _did_http_end = true;
                            });
                        }
                    });
                return;
            }

            tx.Response.Respond(HttpStatusCode.NotFound);
        });
    }

    /// <summary>
    /// Incrementing _start_seq makes callbacks from any earlier chain return early. Incrementing
    /// _stop_seq makes a pending delayed stop do nothing. Nulling _pre_time_change_status restarts
    /// first-time-change detection.
    /// </summary>
    protected override void StartStream(StartStreamParameters ps)
    {
        var start_seq = ++_start_seq;
        _stream_time = 0;
        _stream = GetDefaultEndpointStream(ps, [_device],  [new OutputSignalPathElement(OutputSignalPathElementType.HQPlayer, SignalPathQuality.Lossless, null)]);
        _origformat = ps.Stream.Format;
        _format = _stream.Format;
        _buffer = new AudioBuffer(ps.Env);
        _pre_time_change_status = null;
        _stop_seq++;
        WriteTrace("In StartStream Format={0} State={1}", _format, _zpstate);
        // The URL is built from the client connection's local address and must be IPv4; otherwise
        // the start throws.
        var localaddr = _device.Client.LocalEndPoint.Address;
        if (!Utils.EnsureIPv4Address(ref localaddr))
        {
            throw new InvalidOperationException("hqplayer needs ipv4 address");
        }

        // Preroll applies only when the rate differs from the last prerolled rate and a resync
        // delay is set. The rate is remembered only here, so a second track at the same rate
        // starts without silence.
        if (_format.SampleRate != _last_device_sample_rate && _device.ResyncDelayInternal > 0)
        {
            _n_preroll = (int)(_device.ResyncDelayInternal * 10);
            _last_device_sample_rate = _format.SampleRate;
        }
        else
        {
            _n_preroll = 0;
        }

        _device.Client.PlaylistClear(
            result =>
            {
                if (start_seq != _start_seq)
                {
                    return;
                }
                // Stays true until the full state arrives after Play or a stop cancels the chain;
                // the HTTP handler waits on it before ending outdated requests.
                _current_stream_pending = true;
                // Each start gets a new random path, so requests for an older stream no longer
                // match and are ended.
                _current_stream_path = "/" + Guid.NewGuid().ToString("n") + "/stream.raw";
                _device.Client.PlaylistAdd("http://" + localaddr + ":" + _http.BoundPort + _current_stream_path, queued: false,
                result =>
                {
                    if (start_seq != _start_seq)
                    {
                        return;
                    }

                    // WaitForHttp is set before Play, so a Stopped report that arrives before the
                    // player's request retries Play instead of being treated as a lost endpoint.
                    _Transition(_State.WaitForHttp);
                    _did_http_end = false;
                    _device.Client.Play(
                        result =>
                        {
                            if (start_seq != _start_seq)
                            {
                                return;
                            }

                            _device.Client.GetStateFull(
                                result =>
                                {
                                    if (start_seq != _start_seq)
                                    {
                                        return;
                                    }

                                    _UpdateSignalPath(result.Value);
                                    _current_stream_pending = false;
                                }, abbreviate: false);
                        },
                        quiet: false);
                });
            });
    }

    /// <summary>
    /// Clearing the path ends an in-flight feed at its next chunk, and incrementing _start_seq
    /// cancels the start chain. If the state is already Stopped, nothing is sent to the player.
    /// </summary>
    protected override void EndStream()
    {
        _current_stream_path = null;
        _start_seq++;
        _current_stream_pending = false;
        if (_zpstate == _State.Stopped)
        {
            return;
        }

        _device.Client.Stop();
        _Transition(_State.Stopped);
        _stream = null;
    }

    /// <summary>
    /// Reports a natural end only after delay ms on the current thread's timer, letting audio still
    /// in the player's output buffer play out. A StartStream or another delayed stop in between
    /// changes _stop_seq, so the timer does nothing.
    /// </summary>
    private void _DelayedStop(int delay)
    {
        var stop_seq = ++_stop_seq;
        _start_seq++;
        _current_stream_pending = false;
        if (_zpstate == _State.Stopped)
        {
            return;
        }

        WriteTrace("Stopping After {0}ms To Account for HQPlayer Output Delay", delay);
        CallingThread.Current.AddOneShotTimer(delay, () =>
            {
                if (stop_seq != _stop_seq)
                {
                    return;
                }
                _Transition(_State.Stopped);
                OnStreamEnded(PlayFeedbackType.StoppedNaturally);
            });
    }

    private void _StopStream(int delay)
    {
        // The output delay is in microseconds and is rounded up to milliseconds; for example,
        // 250000 µs becomes 250 ms.
        _DelayedStop((int)Math.Ceiling(0.001 * _outputDelay));
    }

    /// <summary>
    /// Turns the indices in the full state into names by scanning each list. No match leaves the
    /// value null, and when indices repeat, the last match wins. The result is one element
    /// describing what the player does after output.
    /// </summary>
    private void _UpdateSignalPath(HQPlayerStateFull state)
    {
        string active_filter = null;
        string active_shaper = null;
        string active_mode = null;
        int? active_rate = null;

        foreach (var fil in state.Filters.Items)
        {
            if (fil.Index == state.State.Filter)
            {
                active_filter = fil.Name;
            }
        }
        foreach (var shp in state.Shapers.Items)
        {
            if (shp.Index == state.State.Shaper)
            {
                active_shaper = shp.Name;
            }
        }
        foreach (var mod in state.Modes.Items)
        {
            if (mod.Index == state.State.Mode)
            {
                active_mode = mod.Name;
            }
        }
        foreach (var rate in state.Rates.Items)
        {
            if (rate.Index == state.State.Rate)
            {
                active_rate = rate.Rate;
            }
        }

        // kernel trans overrides rates/modes
        if (state.State.ActiveRate != null)
        {
            active_rate = state.State.ActiveRate;
        }
        if (state.State.ActiveMode != null)
        {
            active_mode = state.State.ActiveMode;
        }

        var l = new List<SignalPathElement>();
        l.Add(new HQPlayerSignalPathElement(active_filter, active_shaper, active_mode, active_rate));
        UpdatePostOutputSignalPath(_device, l);
    }

    /// <summary>
    /// Paused is set before the command, so the player's Paused report is not taken as lost control
    /// in ev_status.
    /// </summary>
    protected override void PauseStream()
    {
        _Transition(_State.Paused);
        _device.Client.Pause();
    }

    /// <summary>
    /// Playing and both wait states count as playing. Paused, Stopped, Disconnected and
    /// EndStreamLimbo do not.
    /// </summary>
    private bool _IsPlaying => _zpstate switch
    {
        _State.Playing => true,
        _State.WaitForHttp => true,
        _State.WaitForFirstTimeChange => true,
        _ => false
    };

    /// <summary>
    /// Sends the same Pause command as PauseStream, after setting the state to Playing.
    /// </summary>
    protected override void UnpauseStream()
    {
        _Transition(_State.Playing);
        _device.Client.Pause();
    }

    /// <summary>
    /// Disposes the HTTP server and removes the four handlers added in the constructor.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        _http.Dispose();

        _device.Connected -= ev_connected;
        _device.Disconnected -= ev_disconnected;
        _device.Client.State -= ev_state;
        _device.Client.Status -= ev_status;
    }

    /// <summary>
    /// Created with port 0 and an ephemeral port range; BoundPort gives the port actually used.
    /// </summary>
    private readonly HttpServer _http = new(0, maxConcurrentTransactions: 100, specificInterfaceAddress: null, synchronizationContext: null, Eldelin.ZalsabexPorts.EphemeralPortRange);
    private _State _zpstate = _State.Stopped;
    private readonly HQPlayerDevice _device;
    private readonly HQPlayerEndpointIntegration _ep;

    private AudioBuffer _buffer;
    private AudioStream _stream;
    private StreamFormat _origformat;
    private StreamFormat _format;
    /// <summary>
    /// Samples delivered over HTTP, reset by each StartStream.
    /// </summary>
    private long _stream_time;
    /// <summary>
    /// First status report after a start, used as the reference for detecting the first position
    /// change.
    /// </summary>
    private HQPlayerStatus _pre_time_change_status;
    /// <summary>
    /// Player position at which audio started; stream time is measured from it.
    /// </summary>
    private double _timebase;
    private int _stop_seq;
    private bool _did_http_end;
    /// <summary>
    /// Silence chunks still to send before real audio.
    /// </summary>
    private int _n_preroll;
    /// <summary>
    /// Null at first, so the first start with a resync delay always prerolls.
    /// </summary>
    private int? _last_device_sample_rate;

    private enum _State
    {
        EndStreamLimbo,
        Stopped,
        WaitForHttp,
        WaitForFirstTimeChange,
        Playing,
        Paused,
        Disconnected
    }

    /// <summary>
    /// Start-chain generation; stale callbacks compare it with their captured value.
    /// </summary>
    private int _start_seq;

    private int _outputDelay; // in microseconds
    private double _lastKnownTime;
    private double _deadReckoningTime;
    private DateTime? _lastStateUpdate;
    private DateTime? _lastSeekUpdate;

    /// <summary>
    /// Starts true, so the first Playing report counts as an edge and opens the seek window.
    /// </summary>
    private bool _lastStatusStopped = true;

    private string _current_stream_path;
    /// <summary>
    /// True from the start of PlaylistAdd until the start chain's full state arrives or a stop
    /// resets it.
    /// </summary>
    private bool _current_stream_pending;
}
