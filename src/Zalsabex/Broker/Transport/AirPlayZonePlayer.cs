using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Base;
using Zalsabex.Audio;
using Zalsabex.Audio.AirPlay;
using Eldelin;

namespace Zalsabex.Broker.Transport
{
    public sealed class AirPlayZonePlayer : ZonePlayerBase, IDisposable
    {
        internal enum MemberStop
        {
            DropMember,
            SuspendZone
        }

        // One member being ended ends the zone only while it is the zone's last member. With others
        // the zone keeps playing.
        internal static MemberStop WhenMemberStops(int othersPlaying)
        {
            // Zero others means the leaving member is the last one, so the whole zone is suspended
            // instead of playing to nobody.
            return othersPlaying > 0 ? MemberStop.DropMember : MemberStop.SuspendZone;
        }

        // Players of a situation, ignoring the member being ended. While nothing is streaming,
        // everyone but the member and those kept out is the rest of the zone.
        internal static int OtherMembers<T>(IReadOnlyCollection<T> streaming, IEnumerable<T> members, IReadOnlyCollection<T> keptOut, T leaving)
        {
            return streaming.Count > 0
                ? streaming.Count(m => !Equals(m, leaving))
                : members.Count(m => !Equals(m, leaving) && !keptOut.Contains(m));
        }

        const int PrepareGraceMs = 2000;
        const int ReleaseDelayMs = 5000;
        const int RejoinRetryMs = 30000;
        const int FramesPerPacket = 352;
        const int SampleRate = 44100;
        const int OutputBytesPerFrame = 4;

        readonly List<AirPlayDevice> _devices;
        readonly List<AirPlayDevice> _current_devices = new List<AirPlayDevice>();
        List<AirPlayEndpointIntegration> _eps = new List<AirPlayEndpointIntegration>();

        // Whether a start is still waiting for the confirmations in flight.
        readonly AirPlayStartGate _gate = new AirPlayStartGate();

        // Prepared members not in the stream, held while paused so they can be released later.
        readonly List<(AirPlayDevice Device, AirPlayEndpointIntegration Ep)> _held = new List<(AirPlayDevice, AirPlayEndpointIntegration)>();
        readonly Dictionary<AirPlayDevice, int> _beats = new Dictionary<AirPlayDevice, int>();

        // Members the round asked last.
        List<(AirPlayDevice, AirPlayEndpointIntegration)> _asked = new List<(AirPlayDevice, AirPlayEndpointIntegration)>();

        bool _ispaused;
        int _stream_seq;
        int _original_samplerate;
        long _streamframe;
        AudioStream _stream;
        AutoResetEvent _ev = new AutoResetEvent(false);

        // One group id for this playback's sessions.
        readonly string _session_group_id = Guid.NewGuid().ToString().ToUpperInvariant();

        internal const int PausedHoldMs = 10 * 60 * 1000;

        // Members that are kept out of the zone until they are free again.
        readonly AirPlayKeptOut<AirPlayEndpointIntegration> _kept_out = new AirPlayKeptOut<AirPlayEndpointIntegration>();

        // Members asked to rejoin a running stream and not answered yet, so the same seen event
        // does not ask them again.
        readonly System.Collections.Generic.HashSet<AirPlayDevice> _rejoining = new System.Collections.Generic.HashSet<AirPlayDevice>();

        // Every member whose receiver is heard, whether or not it plays.
        readonly List<AirPlayDevice> _seen_by;

        public AirPlayZonePlayer(State state, IEnumerable<Endpoint> realeps, IEnumerable<AirPlayEndpointIntegration> eps) : base(state, realeps)
        {
            _eps = eps.ToList();

            _devices = eps.Select(x => x.Device).ToList();

            foreach (var ep in eps)
            {
                ep.PlaybackPrevented += ev_playbackprevented;
                ep.PlaybackAllowed += ev_playbackallowed;
                ep.Lost += ev_lost;
            }

            _seen_by = _eps.SelectMany(ep => ep.Device.Devices).ToList();
            foreach (var d in _seen_by)
            {
                d.Seen += ev_member_seen;
                d.Goodbye += ev_member_goodbye;
            }
        }

        void ev_playbackprevented(AirPlayEndpointIntegration ep)
        {
            // A prevented member is kept out until it has been seen gone and back, not only until
            // playback is allowed again.
            MemberStopped(ep, "playback prevented", keepOut: true, untilGone: true);
        }

        // The receiver is gone. Only a session the member closed itself keeps it out.
        void ev_lost(AirPlayEndpointIntegration ep, AirPlayDisconnect cause)
        {
            MemberStopped(ep, cause == AirPlayDisconnect.Closed ? "receiver closed the session" : "receiver lost",
                keepOut: KeepsOut(cause));
        }

        // Who keeps the member waiting until it returns: the member itself ending the session.
        internal static bool KeepsOut(AirPlayDisconnect cause)
        {
            return cause == AirPlayDisconnect.Closed;
        }

        void MemberStopped(AirPlayEndpointIntegration ep, string why, bool keepOut, bool untilGone = false)
        {
            List<AirPlayDevice> devices;
            List<AirPlayDevice> rest;
            MemberStop decided;

            lock (_lock)
            {
                devices = ep.Device.Devices.ToList();

                // Streaming is judged per endpoint: an endpoint counts if any of its devices is in
                // the current stream.
                var streaming_before = _eps.Where(member => member.Device.Devices.Any(_current_devices.Contains)).ToList();
                decided = WhenMemberStops(OtherMembers(streaming_before, _eps, _kept_out.Members, ep));
                Log.WriteDebug("[airplay] {0}: {1} leaves; streaming [{2}]; members [{3}]; kept out [{4}]; {5}",
                    why, ep.DescriptiveName, string.Join(", ", streaming_before.Select(m => m.DescriptiveName)), string.Join(", ", _eps.Select(m => m.DescriptiveName)), string.Join(", ", _kept_out.Members.Select(m => m.DescriptiveName)), decided);

                if (decided == MemberStop.DropMember)
                {
                    // This member leaves the stream; the others keep playing.
                    if (keepOut) _kept_out.KeepOut(ep, DateTime.UtcNow, untilGone);

                    // All of this endpoint's devices are removed together, so the stream thread
                    // writes no further packets to them.
                    _current_devices.RemoveAll(devices.Contains);
                }

                // The remaining devices are copied under the lock because the teardown runs after
                // it is released.
                rest = _current_devices.ToList();
            }

            if (decided == MemberStop.DropMember)
            {
                Log.WriteWarning("[airplay] {0} on one member; the others keep playing", why);

                // Only this member's sessions are left, so the others are not taken down too.
                foreach (var d in devices) d.LeaveSession();

                ep.NotifyTeardown();
            }
            else
            {
                Log.WriteWarning("[airplay] {0}, tearing down", why);

                // The endpoint is suspended before the others are torn down.
                ep.Suspend();

                // This players sessions are gone, so the others go too.
                TeardownAll(rest);
            }
        }

        void ev_playbackallowed(AirPlayEndpointIntegration ep)
        {
            lock (_lock)
            {
                // Playback is allowed again.
                _kept_out.Allow(ep);
            }
        }

        void TeardownAll(IEnumerable<AirPlayDevice> devices)
        {
            foreach (var d in devices)
                d.EndSession();

            foreach (var ep in _eps)
                ep.NotifyTeardown();
        }

        int _ReadFrames(byte[] buf, int off, int frames, long stream_frame)
        {
            try
            {
                var stream = _stream;
                if (stream == null)
                {
                    return 0;
                }

                var audio_buffer = new AudioBuffer(stream.Env);

                // The read size is converted between legacy frames and samples in the stream's
                // format, and the count read is converted back, so the caller always gets frames.
                var count = stream.Read(audio_buffer, (int)stream.Format.LegacyFramesToSamples(frames));
                if (count == 0)
                {
                    return 0;
                }

                Buffer.BlockCopy(audio_buffer.ByteBuffer, 0, buf, off, AudioStreamUtil.ComputeByteBufferSize(stream.Format, count));

                return stream.Format.SamplesToLegacyFrames(count);
            }
            catch (ObjectDisposedException)
            {
                return 0;
            }
        }

        protected override void StartStream(StartStreamParameters ps)
        {
            lock (_lock)
            {
                // The source rate is kept so stream time can be scaled from the fixed 44100 Hz
                // output back to the source's timeline.
                _original_samplerate = ps.Stream.Format.SampleRate;
                var signal_path = _devices.Select(device => new OutputSignalPathElement(
                    Zalsabex.Broker.Api.OutputSignalPathElementType.AirPlay,
                    Zalsabex.Broker.Api.SignalPathQuality.Lossless,
                    device.InternalModel,
                    device.DeviceData.AirPlayVersion > 0 ? device.DeviceData.AirPlayVersion.ToString() : null)
                ).ToList();
                _stream = GetDefaultEndpointStream(ps, _devices.Select(x => (IAudioDevice)x).ToList(), signal_path);
                _Prepare(devices =>
                {
                    lock (_lock)
                    {
                        // Frame counting restarts only for a fresh start; an unpause carries on
                        // from the frame already reached.
                        _streamframe = 0;
                        return _Locked_StartStream(devices);
                    }
                });
            }
        }

        // Connects to every member not kept out, prepares each and starts one stream over the
        // prepared members that are still connected when the round ends. When none is left, or no
        // member was prepared, the stream is ended.
        void _Prepare(Func<List<AirPlayDevice>, int> cb_devices)
        {
            var start_seq           = _gate.BeginStart();
            var round_stream        = -1;
            var early               = new List<(AirPlayDevice Device, AirPlayEndpointIntegration Ep)>();
            var cx                  = CallingThread.Current;

            // A new round always begins unpaused, whether it comes from a start or an unpause.
            _ispaused               = false;

            // Members kept out are never asked, so a refusing receiver is not contacted again
            // until it is free.
            _asked = _eps.Where(ep => !_kept_out.Contains(ep))
                .SelectMany(ep => ep.Device.Devices.Select(device => (Device: device, Ep: ep)))
                .ToList();

            // Held members not asked again have nothing left to do.
            foreach (var member in _held.Where(member => !_asked.Contains(member)))
                member.Device.EndSession();
            // Every held member has either been asked again or ended, so the list starts empty for
            // the new round.
            _held.Clear();

            AirPlayPrepareRound<(AirPlayDevice Device, AirPlayEndpointIntegration Ep)>.Ask(
                _asked,
                (round, member) => AskMember(round, member),

                members =>
                {
                    lock (_lock)
                    {
                        // Members prepared early, while the start was still open, join this stream too.
                        var contributors = members.Concat(early.Where(m => !members.Contains(m))).ToList();
                        early.Clear();

                        // Only the start that is still current may begin the stream; a start taken
                        // over by a newer one or by a pause settles each member on its own
                        // instead.
                        if (_gate.FinishIfCurrent(start_seq))
                        {
                            // A member prepared during the round but disconnected by its end is
                            // left out. An empty result ends playback with a start problem instead
                            // of streaming to nobody.
                            var startables = MembersToStart(contributors.Select(member => member.Device), device => device.IsConnected);

                            if (startables.Count == 0)
                            {
                                Log.WriteWarning("[airplay] every prepared member dropped before the stream started");
                                OnStreamEnded(Zalsabex.Audio.PlayFeedbackType.StoppedOpenFailed);
                                return;
                            }

                            Log.WriteInfo("[airplay] the stream starts with [{0}]", string.Join(", ", startables));

                            // The stream number is recorded so later confirmations of this round
                            // can tell whether the stream they belong to is still the one running.
                            round_stream = cb_devices(startables);
                            return;
                        }

                        // A start taken over by another: each member is settled on its own.
                        foreach (var member in contributors)
                            Locked_Act(Locked_WhenPrepared(false, true, round_stream, member.Device), member);
                    }
                },

                alerted =>
                {
                    lock (_lock)
                    {
                        // A failed round reports only while its start is current, so a superseded
                        // round's failure does not end a newer stream.
                        if (!_gate.FinishIfCurrent(start_seq))
                            return;
                    }

                    // A round that already alerted the user is not reported a second time.
                    if (!alerted)
                        OnStreamEnded(Zalsabex.Audio.PlayFeedbackType.StoppedLostEndpoint);
                },

                graceOver => cx.Post(() => cx.AddOneShotTimer(PrepareGraceMs, graceOver)),

                member =>
                {
                    lock (_lock)
                    {
                        // A member's confirmation is judged against the start it came from; the
                        // round's stream number stays -1 until the start has begun.
                        var decided = Locked_WhenPrepared(_gate.IsCurrent(start_seq), false, round_stream, member.Device);

                        if (decided == PreparedMember.Wait)
                            early.Add(member);
                        else
                            Locked_Act(decided, member);
                    }
                });
        }

        // Who is connected when the window ends is who starts.
        internal static List<T> MembersToStart<T>(IEnumerable<T> prepared, Func<T, bool> connected)
        {
            return prepared.Where(connected).ToList();
        }

        void AskMember(AirPlayPrepareRound<(AirPlayDevice Device, AirPlayEndpointIntegration Ep)> round, (AirPlayDevice Device, AirPlayEndpointIntegration Ep) member)
        {
            var device = member.Device;
            var already_prepared = device.Client;
            // A member still prepared from a pause confirms at once instead of connecting again.
            if (already_prepared != null && already_prepared.IsPrepared)
            {
                round.Prepared(member);
                return;
            }

            device.JoinConnect(connect_result =>
            {
                var connected = device.Client;

                switch (AnswerForConnect(connect_result.Status, connected != null))
                {
                    case ConnectAnswer.Refused:
                        round.Refused();
                        break;

                    case ConnectAnswer.Failed:
                        round.Failed();
                        break;

                    case ConnectAnswer.Prepare:
                        PrepareMember(round, member, connected, member.Ep.VolumeDbFor(), _session_group_id,
                            status => device.Refuse(connected, status));
                        break;
                }
            });
        }

        // The client's connect reported back.
        internal enum ConnectAnswer
        {
            Refused,
            Failed,
            Prepare
        }

        internal static ConnectAnswer AnswerForConnect(Status status, bool hasClient)
        {
            // An unauthorized connect is a refusal, not a failure, so the round can tell a lasting
            // no from a passing one.
            if (status == Status.Unauthorized)
                return ConnectAnswer.Refused;

            // Success without a client is still a failure, since there is nothing to prepare.
            return (status == Status.Success && hasClient) ? ConnectAnswer.Prepare : ConnectAnswer.Failed;
        }

        // Prepares a member at its volume, when it has one, and answers the round with the outcome.
        // The decline status is handed over so a refusing member remembers why.
        internal static void PrepareMember<T>(AirPlayPrepareRound<T> round, T member, IAirPlayClient client, double? volumeDb, string sessionGroupId, Action<Status> onRefused)
        {
            if (volumeDb.HasValue)
                client.SetVolume(volumeDb.Value, _ => { });

            // Every member gets the same group id so the receivers take their sessions as one
            // playback.
            client.SessionGroupId = sessionGroupId;
            client.Prepare_44100_16_2(result =>
            {
                if (result.IsSuccess)
                {
                    round.Prepared(member);
                }
                else if (result.Status == Status.Unauthorized || result.Status == AirPlayStatus.AccessDenied)
                {
                    // Persistent: the password was refused, or the receiver refuses access.
                    onRefused(result.Status);
                    round.Refused();
                }
                else if (result.Status == AirPlayStatus.RefusesBothProtocols || result.Status == AirPlayStatus.NotAccepted)
                {
                    // The receiver says no to both stream protocols: kept out rather than retried.
                    onRefused(result.Status);
                    round.Refused();
                }
                else if (result.Status == AirPlayStatus.RefusesAirPlay1)
                {
                    onRefused(result.Status);
                    // A refusal of the older protocol is recorded on the member but counts as a
                    // failure for the round.
                    round.Failed();
                }
                else
                {
                    round.Failed();
                }
            });
        }

        internal enum PreparedMember
        {
            Start,
            Wait,
            Join,
            Keep,
            Hold,
            Release
        }

        // What a confirmation means for its member.
        internal static PreparedMember WhenPrepared(bool first, bool current, bool started, bool running, bool inStream, bool newer, bool paused)
        {
            if (first && current) return PreparedMember.Start;

            // Current but not started: the member is gathered into the early list so the start
            // picks it up with the rest.
            if (current && !started) return PreparedMember.Wait;

            if (current && running) return PreparedMember.Join;

            // Keep wins over Hold and Release, so a member a newer round still counts on is never
            // released by an older round's answer.
            return (inStream || newer) ? PreparedMember.Keep : paused ? PreparedMember.Hold : PreparedMember.Release;
        }

        // Whether a release planned for a member that was not in the stream still applies once
        // the delay has run out: it is released unless a stream or a round has since found a use
        // for it.
        internal static bool ReleaseStillDue(bool disposed, bool noRoundSince, bool inStream, bool held, AirPlay.ZoneUse use)
        {
            return disposed ? UsedByNoZone(use) : noRoundSince && !inStream && !held;
        }

        // Whether a teardown planned for a stream that has been ended still applies once the
        // delay has run out.
        internal static bool TeardownStillDue(bool startIsCurrent, bool disposed, AirPlay.ZoneUse use)
        {
            return startIsCurrent && (!disposed || UsedByNoZone(use));
        }

        static bool UsedByNoZone(AirPlay.ZoneUse use)
        {
            return use == AirPlay.ZoneUse.None;
        }

        // A member of an older round that a newer round, still preparing, has asked again.
        internal static bool NewerRoundAsks(bool current, bool preparing, bool asked)
        {
            return !current && preparing && asked;
        }

        PreparedMember Locked_WhenPrepared(bool current, bool first, int round_stream, AirPlayDevice device)
        {
            var started = round_stream >= 0;
            // Running needs this round's stream to be the one playing and still have a member; a
            // round whose stream has ended cannot join into it.
            var running = started && round_stream == _stream_seq && _current_devices.Count > 0;
            var inStream = _current_devices.Contains(device);
            // Newer is true only for a stale confirmation while a newer round still prepares and
            // has asked this device.
            var newer = NewerRoundAsks(current, _gate.Preparing, _asked.Any(member => member.Item1 == device));
            var paused = _gate.PausedWhilePreparing;

            return WhenPrepared(first, current, started, running, inStream, newer, paused);
        }

        void Locked_Act(PreparedMember decision, (AirPlayDevice Device, AirPlayEndpointIntegration Ep) member)
        {
            switch (decision)
            {
                case PreparedMember.Start:
                    // Start needs nothing here; the round's start callback begins the stream.
                    break;

                case PreparedMember.Join:
                    {
                        Log.WriteInfo("[airplay] {0} joins the stream already running", member.Device);

                        JoinStream(member.Device);
                        break;
                    }

                case PreparedMember.Hold:
                    {
                        // A member is held once, so a repeated confirmation does not start a
                        // second heartbeat.
                        if (_held.Contains(member))
                            break;

                        _held.Add(member);

                        // Kept alive while held.
                        _Heartbeat(member.Device, -1);
                        break;
                    }

                // Prepared but left out: released later unless a stream or a round finds a use for it.
                case PreparedMember.Release:
                    Locked_ReleaseLater(new[] { member });
                    break;

                case PreparedMember.Keep:
                    break;
            }
        }

        // Prepared members not in the stream get their sessions ended once a delay has run out,
        // so a stream or a round that finds a use for them meanwhile keeps them.
        void Locked_ReleaseLater(IEnumerable<(AirPlayDevice Device, AirPlayEndpointIntegration Ep)> members)
        {
            var releasing = members.ToList();
            if (releasing.Count == 0) return;

            // The start current at planning time is recorded; any round begun since keeps these
            // members.
            var start_seq = _gate.Current;

            Post(() => CallingThread.Current.AddOneShotTimer(ReleaseDelayMs, () =>
            {
                lock (_lock)
                {
                    foreach (var member in releasing)
                    {
                        // Checked again once the delay has run out, since a stream, a hold or a
                        // new round may meanwhile have found a use for the member.
                        if (ReleaseStillDue(_isdisposed, _gate.IsCurrent(start_seq), _current_devices.Contains(member.Device), _held.Contains(member), member.Device.UseInZones))
                        {
                            Log.WriteInfo("[airplay] {0} is prepared but no stream or round uses it, so its session is ended", member.Device);

                            member.Device.EndSession();
                        }
                    }
                }
            }));
        }

        // Only while one is playing and not paused, and not while the member is in the stream,
        // kept out, or already being asked back.
        internal static bool RejoinsStream(bool streaming, bool paused, bool inStream, bool keptOut, bool asking)
        {
            return streaming && !paused && !inStream && !keptOut && !asking;
        }

        // The member says it leaves a session.
        void ev_member_goodbye(AirPlayDevice device)
        {
            lock (_lock)
            {
                var member = _eps.FirstOrDefault(e => e.Device.Devices.Contains(device));
                if (member != null) _kept_out.Gone(member, DateTime.UtcNow);
            }
        }

        void ev_member_seen(AirPlayDevice device)
        {
            int stream_seq;
            (AirPlayDevice, AirPlayEndpointIntegration) member;

            lock (_lock)
            {
                var ep = _eps.FirstOrDefault(e => e.Device.Devices.Contains(device));
                if (ep == null) return;

                // A kept-out member seen free again, without an active session, is allowed back.
                if (_kept_out.Seen(ep, device.DeviceData.HasActiveSession, DateTime.UtcNow))
                    Log.WriteInfo("[airplay] {0} is free again, so it may rejoin", device);

                // A device listed in the stream but no longer connected counts as out of it, so it
                // can be asked back.
                var inStream = _current_devices.Contains(device) && device.IsConnected;

                if (!RejoinsStream(_current_devices.Count > 0, _ispaused, inStream, _kept_out.Contains(ep), _rejoining.Contains(device)))
                    return;

                // Out of the stream until it is prepared again.
                _current_devices.Remove(device);
                // Marked as asked so repeated seen events do not start further rounds for the same
                // device.
                _rejoining.Add(device);

                member = (device, ep);
                stream_seq = _stream_seq;
            }

            Log.WriteInfo("[airplay] {0} is back, asking it to join the stream already running", device);

            // A round that does not reach it is given a while before it is tried again.
            CallingThread.Current.AddOneShotTimer(RejoinRetryMs, () =>
            {
                lock (_lock) _rejoining.Remove(device);
            });

            AirPlayPrepareRound<(AirPlayDevice Device, AirPlayEndpointIntegration Ep)>.Ask(
                new[] { member },
                (round, asked) => AskMember(round, asked),

                _ => { lock (_lock) Locked_Act(Locked_WhenPrepared(stream_seq == _stream_seq, false, stream_seq, device), member); },

                _ => { },

                _ => { },

                null);
        }

        void JoinStream(AirPlayDevice device)
        {
            lock (_lock)
            {
                // A device already in the stream, or disconnected meanwhile, is not added twice or
                // added dead.
                if (_current_devices.Contains(device) || !device.IsConnected)
                    return;

                _current_devices.Add(device);

                // The heartbeat is tied to the current stream, so it stops when that stream ends.
                _Heartbeat(device, _stream_seq);
            }
        }

        // Starts one stream to the given devices on a background thread, paced per packet, and a
        // heartbeat for each device.
        //
        // Returns the number of this stream.
        int _Locked_StartStream(IList<AirPlayDevice> devices)
        {
            // Endpoints are moved to their last position before a new stream begins.
            foreach (var ep in _eps)
                ep.UpdateToLastPosition();

            _ispaused = false;
            // The stream's member list is replaced as a whole, so members of an earlier stream are
            // not carried over.
            _current_devices.Replace(devices);
            // Raising the number stops any earlier stream thread, whose loop runs only while its
            // number is current.
            var stream_seq = ++_stream_seq;

            var cx = CallingThread.Current;

            new Thread(() =>
            {
                try
                {
                    // One packet lasts 352 / 44100 s, about 7.98 ms; the pacer says how many are
                    // due since the last send.
                    var packet_pacer = new AirPlayPacketPacer(TimeProvider.System, (double)FramesPerPacket / SampleRate);

                    byte[] buf = new byte[2112];

                    while (stream_seq == _stream_seq)
                    {
                        if (_ispaused)
                        {
                            break;
                        }

                        var packets_due = packet_pacer.PacketsDue();

                        for (var packets_continue = packets_due; packets_continue > 0; packets_continue--)
                        {
                            // A packet holds 352 frames of 4 bytes, 1408 bytes; a short read
                            // leaves the rest of the packet as zeros.
                            byte[] buf_trans = new byte[FramesPerPacket * OutputBytesPerFrame];

                            var frames = _ReadFrames(buf, 0, FramesPerPacket, _streamframe);

                            Buffer.BlockCopy(buf, 0, buf_trans, 0, frames * OutputBytesPerFrame);

                            if (frames > 0)
                            {
                                IAirPlayClient[] clients;
                                // The client list is copied under the lock so members can join or
                                // leave while the packets are written.
                                lock (_lock) clients = _current_devices.Select(dev => dev.Client).ToArray();

                                // When no member took the packet, the stream is ended, unless the
                                // loss is of a kind not reported.
                                if (!WriteToMembers(clients, buf_trans))
                                {
                                    _EndFromStreamThread(cx, stream_seq, PlayFeedbackType.StoppedOpenFailed);
                                    return;
                                }

                                if (_stream_seq == stream_seq)
                                {
                                    // Stream time is scaled to the source rate; for example, at a
                                    // 48000 Hz source 44100 output frames report as 48000.
                                    OnStreamTime((long)(_streamframe * (_original_samplerate / (double)SampleRate)));
                                }

                                packet_pacer.Sent();
                                _streamframe += frames;
                            }

                            // A short read means the source is used up: the last packet is sent
                            // and the thread ends.
                            if (frames < FramesPerPacket)
                            {
                                // The end is reported after a delay, so trailing packets are not cut short.
                                cx.AddOneShotTimer(PrepareGraceMs,
                                    () =>
                                    {
                                        // An end from a stream that has since been replaced is
                                        // ignored.
                                        if (stream_seq != _stream_seq) return;

                                        lock (_lock)
                                        {
                                            OnStreamEnded();

                                            var start_seq = _gate.Current;

                                            // Sessions are ended after a delay unless a newer start
                                            // has taken them over.
                                            cx.AddOneShotTimer(ReleaseDelayMs, () =>
                                            {
                                                lock (_lock) { try { Locked_TeardownDue(_current_devices.ToList(), start_seq); } catch { } }
                                            });
                                        }
                                    });
                                return;
                            }
                        } // for loop

                        // The wait is cut short when a pause or end signals the event, so the
                        // thread notices at once.
                        _ev.WaitOne(20);
                    }
                }
                catch (Exception e)
                {
                    Log.WriteError("[zoneplayer/airplay] Error during streaming: " + e);

                    _EndFromStreamThread(cx, stream_seq, PlayFeedbackType.StoppedError);
                }
            })
            { IsBackground = true }.Start();

            foreach (var device in devices)
                _Heartbeat(device, stream_seq);

            return stream_seq;
        }

        // Writes the frames to every member still there.
        //
        // Returns whether any member was still connected to receive the frames.
        internal static bool WriteToMembers(IEnumerable<IAirPlayClient> clients, byte[] buf)
        {
            bool wrote_void = false;

            foreach (var client in clients)
            {
                // A member without a client is skipped.
                if (client == null)
                    continue;

                try
                {
                    client.WriteFrames(buf);
                    wrote_void = true;
                }
                catch (ObjectDisposedException)
                {
                    // A client disposed while in use is skipped; the others still get the packet.
                    continue;
                }
            }

            return wrote_void;
        }

        // No report while a member of the zone other than a group leader is disconnected.
        internal static bool NeedsLostEndpointReport(IEnumerable<(bool IsLeader, bool IsConnected, bool IsInZone)> zoneDevices)
        {
            // While a non-leader member of the zone is disconnected, a failed write is left to
            // that member's own loss handling, not reported as a stream problem.
            return !zoneDevices.Any(d => d.IsInZone && !d.IsLeader && !d.IsConnected);
        }

        // Reports the end of the stream on the calling thread, unless a newer stream has started
        // or the loss of members is one that is not reported.
        void _EndFromStreamThread(CallingThread cx, int stream_seq, PlayFeedbackType type)
        {
            cx.Post(() =>
            {
                lock (_lock)
                {
                    // A report from a stream that has since been replaced is dropped.
                    if (stream_seq != _stream_seq) return;

                    if (type == PlayFeedbackType.StoppedOpenFailed && !NeedsLostEndpointReport(_devices.Select(d => (d.DeviceData.IsPublicGroupLeader, d.IsConnected, _current_devices.Contains(d)))))
                        return;

                    OnStreamEnded(type);
                }
            });
        }

        void _FlushThenTeardown()
        {
            List<AirPlayDevice> devices_to_teardown;
            int start_seq;

            lock (_lock)
            {
                // Drop any queued audio on each member's session before ending it.
                foreach (var device in _current_devices)
                    device.Client?.Flush(_ => { });

                devices_to_teardown = _current_devices.ToList();
                start_seq = _gate.Current;

                CallingThread.Current.AddOneShotTimer(ReleaseDelayMs, () =>
                {
                    lock (_lock) Locked_TeardownDue(devices_to_teardown, start_seq);
                });
            }
        }

        // Only the members not taken over by a start that has begun since.
        void Locked_TeardownDue(IEnumerable<AirPlayDevice> devices, int start_seq)
        {
            var due = devices.Where(device => TeardownStillDue(_gate.IsCurrent(start_seq), _isdisposed, device.UseInZones)).ToList();
            if (due.Count > 0) TeardownAll(due);
        }

        // The receiver says it does not know this session, so the heartbeat is stopped rather
        // than left to run.
        internal static bool KeepsHeartbeat(Status status)
        {
            return status != Status.InvalidProtocolVersion
                && status != Status.NotFound
                && status != AirPlayStatus.SessionNotFound;
        }

        // Beats of an era end once that era's stream is no longer playing.
        internal static bool HeartbeatTicks(int beat, int latestBeat, int stream, int playingStream, bool recording, bool disposed)
        {
            return beat == latestBeat && (stream < 0 || stream == playingStream) && recording && !disposed;
        }

        void _Heartbeat(AirPlayDevice device, int stream_seq)
        {
            int beat;
            // Each beat started for a device gets a higher number, so only its newest heartbeat
            // keeps ticking.
            lock (_lock) beat = _beats[device] = (_beats.TryGetValue(device, out var latest) ? latest : 0) + 1;

            _Beat(device, stream_seq, beat, failing: false);
        }

        void _Beat(AirPlayDevice device, int stream_seq, int beat, bool failing)
        {
            IAirPlayClient client;
            lock (_lock)
            {
                client = device.Client;
                // The heartbeat stops with no client, when a newer beat exists, when its stream no
                // longer plays (stream -1 beats on), when the client is not recording, or after
                // dispose.
                if (client == null || !HeartbeatTicks(beat, _beats.TryGetValue(device, out var latest) ? latest : 0, stream_seq, _stream_seq, client.IsRecording, _isdisposed)) return;
            }

            client.Feedback(result =>
            {
                if (!KeepsHeartbeat(result.Status))
                {
                    Log.WriteInfo("[airplay] {0} answered /feedback with {1}, so its heartbeat stops", device, result.Status);
                    return;
                }

                // Only a change between failing and answering is logged, so a member that stays
                // silent does not flood the log.
                if (result.IsFailure != failing)
                {
                    if (result.IsFailure)
                        Log.WriteWarning("[airplay] {0} did not answer /feedback ({1}); the heartbeat goes on", device, result.Status);
                    else
                        Log.WriteInfo("[airplay] {0} answers /feedback again", device);
                }

                // The next beat follows the client's keep-alive interval and remembers whether
                // this one failed.
                CallingThread.Current.AddOneShotTimer((int)client.KeepAliveInterval.TotalMilliseconds, () => _Beat(device, stream_seq, beat, result.IsFailure));
            });
        }

        protected override void EndStream()
        {
            lock (_lock)
            {
                // A start still waiting for confirmations is closed first.
                _gate.Stop();

                // Held members are released with this play.
                var leftover = _held.ToList();
                _held.Clear();
                // Held members are released after the delay, not at once, so a new play that asks
                // them soon keeps their sessions.
                Locked_ReleaseLater(leftover);

                // With no stream running there is nothing else to stop.
                if (_current_devices.Count == 0)
                {
                    return;
                }

                // Ends the running stream thread.
                _stream_seq++;
                _ispaused = false;
                foreach (var device in _current_devices)
                    device.Client?.SetFirstSync();

                // The event wakes the stream thread from its wait so it can stop at once.
                _ev.Set();

                _FlushThenTeardown();
                // The list is cleared after it has been copied for the delayed teardown.
                _current_devices.Clear();
            }

            // This gives the stream thread time to leave its loop before the caller goes on.
            System.Threading.Thread.Sleep(200);
        }

        public override int PausedReleaseDelayMs { get { return PausedHoldMs; } }

        protected override void PauseStream()
        {
            lock (_lock)
            {
                // A start still waiting for confirmations is closed first.
                _gate.Pause();

                if (_current_devices.Count == 0)
                    return;

                foreach (var device in _current_devices)
                    device.Client?.Flush(_ => { });

                // The flag makes the stream thread leave its loop; the devices stay in the stream
                // so an unpause can prepare them again.
                _ispaused = true;

                foreach (var device in _current_devices)
                    device.Client?.SetFirstSync();

                _ev.Set();
            }
        }

        protected override void UnpauseStream()
        {
            lock (_lock)
            {
                // The gate decides whether an unpause starts a new round; if not, nothing is
                // resumed here.
                if (!_gate.UnpauseStarts(_current_devices.Count > 0)) return;

                _ispaused = false;

                // A fresh start over the connections left from the pause.
                _Prepare(devices =>
                {
                    lock (_lock) return _Locked_StartStream(devices);
                });
            }
        }

        protected override void Dispose(bool disposing)
        {
            foreach (var ep in _eps)
            {
                ep.PlaybackPrevented -= ev_playbackprevented;
                ep.PlaybackAllowed -= ev_playbackallowed;
                ep.Lost -= ev_lost;
            }

            foreach (var d in _seen_by)
            {
                d.Seen -= ev_member_seen;
                d.Goodbye -= ev_member_goodbye;
            }

            lock (_lock)
            {
                var leftover = _held.ToList();
                _held.Clear();
                // Held members are released with the player, and only where no zone uses them any
                // more.
                Locked_ReleaseLater(leftover);
            }
        }
    }
}
