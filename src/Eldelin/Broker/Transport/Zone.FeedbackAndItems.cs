/*
 * Handles playback for one zone: it reacts to feedback from the audio layer, drives channel
 * players and audio input sessions, and builds or restores queue items. Feedback arrives in
 * LL_ev_playfeedback, goes to the handler for the current or the next track, and ends in
 * OnPlayFeedback, analytics events, alerts and a delayed suspend. The low-level state _ll_current,
 * _ll_next, _ll_channelplayer and _ll_delay_suspend_seq is shared by all of these paths, and
 * starting a channel or ending playback changes it in a set order. _MakeTransportItems splits
 * incoming tracks into items by performance, and LoadItems rebuilds stored items on the media
 * thread before handing them back on the transport thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Diagnostics;
using Eldelin.Concurrency;

using Eldelin.Broker.Api;
using Eldelin.Broker.Extensions;
using Zalsabex.Audio;

using Eldelin.Broker.Radio.TransportChannel;
using Base;
using ohMedia;

using Zalsabex.Broker.MediaProviders;
using Zalsabex.Broker.Music;
using System.Diagnostics.Metrics;
using System.Web;

using Zalsabex.Analytics;
using Collections;

using System.Net.Http;

namespace Eldelin.Broker.Transport
{
    public sealed partial class Zone : SharedObject<Zone, TransportThread>, Eldelin.Broker.Api.Zone
    {
        /// <summary>
        /// Read through GetBool(false) on every use rather than cached, so changing the bit
        /// switches the diagnostic logging in the item builders on or off without a restart.
        /// </summary>
        static readonly Bit _rrd1305_bit = Bits.Get("zalsabex.broker.debug.rrd1305");

        /// <summary>
        /// Static, so one event instance is shared by every Zone.
        /// </summary>
        private static Event<Action<Eldelin.Broker.Api.Zone>> ChangedEvent = new Event<Action<Eldelin.Broker.Api.Zone>>();

        private partial class LL_Media
        {
            /// <summary>
            /// Holds one track handed to the zone player, with its track id, playback info, the
            /// profile it plays for and the leveling flags; feedback is matched to it through
            /// TrackId.
            /// </summary>
            public LL_Media(IPlayable media, AudioPlaybackInfo playbackinfo, string trackid, bool ischannelmedia, Sooid profileid, bool prefer_album_gain, bool allow_volume_leveling, Dictionary<string, string> analyticsprops)
            {
                Media = media;
                PlaybackInfo = playbackinfo;
                TrackId = trackid;
                IsChannelMedia = ischannelmedia;
                ProfileId = profileid;
                PreferAlbumGain = prefer_album_gain;
                AllowVolumeLeveling = allow_volume_leveling;
                AnalyticsProps = analyticsprops;
            }

            public readonly IPlayable Media;
            /// <summary>
            /// The only field not readonly, so the playback info can be replaced after construction
            /// while the rest stays fixed.
            /// </summary>
            public AudioPlaybackInfo PlaybackInfo;
            public readonly string TrackId;
            public readonly bool IsChannelMedia;
            /// <summary>
            /// The initializer is always overwritten by the constructor; it only matters if another
            /// constructor of this partial class skips the assignment.
            /// </summary>
            public readonly Sooid ProfileId = Sooid.Empty;
            public readonly Dictionary<string, string> AnalyticsProps;
            public readonly bool PreferAlbumGain;
            public readonly bool AllowVolumeLeveling;


            /// <summary>
            /// Both flags are worked out from AnalyticsProps on each read, so they follow the same
            /// props that _MakeTransportItem stores in the item record.
            /// </summary>
            public bool IsFromSwim
            {
                get
                {
                    return TransportUtil.IsFromSwim(AnalyticsProps);
                }
            }

            public bool IsFromMix
            {
                get
                {
                    return TransportUtil.IsFromMix(AnalyticsProps);
                }
            }
        }

        /// <summary>
        /// Routes feedback by track id: the current track wins if both slots carry the same id, and
        /// feedback whose id matches neither slot, such as a late report for a track already
        /// replaced, is dropped.
        /// </summary>
        private void LL_ev_playfeedback(string trackid, PlayFeedback fb)
        {
            if (_ll_current != null && trackid == _ll_current.TrackId)
            {
                _CurrentTrackFeedback(fb);
            }
            else if (_ll_next != null && trackid == _ll_next.TrackId)
            {
                _NextTrackFeedback(fb);
            }
        }

        void LL_DelaySuspend()
        {
            // Each call takes a new sequence number, and only the timer holding the latest number
            // acts. If this call gets 7 and LL_PlayChannel or another LL_DelaySuspend raises the
            // counter to 8 within 5000 ms, the timer for 7 finds a mismatch and does nothing.
            var delay_suspend_seq = ++_ll_delay_suspend_seq;
            CallingThread.Current.AddOneShotTimer(5000, () =>
            {
                if (_ll_delay_suspend_seq == delay_suspend_seq)
                {
                    Log.WriteTrace("[zone] no playback for 5s, suspending to release audio device");
                    LL_PlaybackSuspended();
                    _Suspend(true);
                }
            });
        }

        /// <summary>
        /// Only the length of the next track is used; every other feedback type for the next slot
        /// is ignored until OnToNext moves it into the current slot.
        /// </summary>
        void _NextTrackFeedback(PlayFeedback fb)
        {
            switch (fb.FeedbackType)
            {
                case PlayFeedbackType.Length:
                    {
                        var length = fb.LengthMilliseconds / 1000;
                        OnLength(length, true);
                        break;
                    }
            }
        }

        /// <summary>
        /// Handles every feedback type for the current track. Stop cases share an order: log and
        /// count, tell the playback manager where needed, LL_PlaybackEnded, LL_ClearNext,
        /// LL_DelaySuspend, OnPlayFeedback, then any user alert. Any type not listed throws
        /// InvalidOperationException.
        /// </summary>
        void _CurrentTrackFeedback(PlayFeedback fb)
        {
            if (_ll_current != null)
            {
                // Runs for every feedback; the method itself filters out types that are not
                // failures.
                ReportPlaybackFailureAnalytics(fb, _ll_current.Media, _ll_current.PlaybackInfo);
            }

            // reset our stopwatch at the end of a track
            if (fb.FeedbackType != PlayFeedbackType.Loading &&
                fb.FeedbackType != PlayFeedbackType.Playing &&
                fb.FeedbackType != PlayFeedbackType.Length &&
                fb.FeedbackType != PlayFeedbackType.Seek &&
                fb.FeedbackType != PlayFeedbackType.Info)
            {
                // Loading, Playing, Length, Seek and Info keep the stopwatch. Anything else,
                // including Paused, clears it, so a Playing that follows a resume after pause
                // reports no start time.
                _current_track_loading_stopwatch = null;
            }

            switch (fb.FeedbackType)
            {
                case PlayFeedbackType.Loading:
                    // its a bit imprecise to measure here, since the send is async
                    _current_track_loading_stopwatch = Stopwatch.StartNew();
                    break;

                case PlayFeedbackType.Paused:
                    OnPlayFeedback(LL_PlayFeedback.Paused);
                    break;

                case PlayFeedbackType.Playing:
                    // The start time is reported only when a Loading was seen since the last
                    // clear, so it measures from load request to first audible playback.
                    Eldelin.Broker.Stats.ReportEvent("AudioDevice", "Tracks Played");

                    if (_current_track_loading_stopwatch != null)
                    {
                        var playback_start_ms = _current_track_loading_stopwatch.ElapsedMilliseconds;
                        ReportPlaybackStartedAnalytics(_ll_current.Media, _ll_current.PlaybackInfo, playback_start_ms);
                    }

                    LL_PlaybackStarted();
                    OnPlayFeedback(LL_PlayFeedback.Playing);
                    break;

                case PlayFeedbackType.Length:
                    {
                        var length = fb.LengthMilliseconds / 1000;
                        OnLength(length, false);
                        break;
                    }

                case PlayFeedbackType.Seek:
                    // The feedback gives milliseconds while LL_OnSeek takes seconds, so 12000 ms
                    // becomes 12.
                    LL_OnSeek(fb.SeekMilliseconds / 1000);
                    break;

                case PlayFeedbackType.Info:
                    {
                        if (_ll_channelplayer != null)
                        {
                            // Metadata from the stream goes only to an active channel player, with
                            // tags stripped from the value first; without one the info is ignored.
                            _ll_channelplayer.ProcessInfo(fb.Name, BrokerUtils.StripTags(fb.Value));
                        }
                        break;
                    }

                case PlayFeedbackType.Stopped:
                    LL_PlaybackEnded(false, false);
                    // Unlike a natural end, a requested stop keeps the next track and seek
                    // position.
                    LL_DelaySuspend();
                    OnPlayFeedback(LL_PlayFeedback.Stopped); // stop was requested
                    break;

                case PlayFeedbackType.StoppedEndOfMedia:
                    LL_PlaybackEnded(false, true);
                    // After a natural end the position returns to the start and the preloaded next
                    // track is dropped, since nothing will follow on.
                    LL_OnSeek(0);
                    LL_ClearNext();
                    LL_DelaySuspend();
                    OnPlayFeedback(LL_PlayFeedback.StoppedEndOfMediaNatural); // stop was not requested, and end was reached
                    break;

                case PlayFeedbackType.OnToNext:
                    LL_PlaybackEnded(false, true);
                    // The preloaded next track becomes current and the next slot is emptied.
                    // LL_PlaybackEnded runs first so the old current track is the one recorded as
                    // ended.
                    _ll_current = _ll_next;
                    _ll_next = null;
                    OnPlayFeedback(LL_PlayFeedback.OnToNext);  // move from next to current
                    break;

                case PlayFeedbackType.Suspended:
                    // The audio layer suspended by itself; the false argument is the opposite of
                    // the true passed from the delayed suspend timer.
                    _Suspend(false);
                    break;

                case PlayFeedbackType.StoppedDueToSlowMedia:
                    Log.WriteWarning("Track Stopped Due to Slow Media");
                    Eldelin.Broker.Stats.ReportEvent("AudioDevice", "Tracks Stopped Due To Slow Media");
                    if (_ll_current.Media != null)
                    {
                        _state.PlaybackManager.NotifyMediaTooSlow(this, _ll_current.Media, _ll_current.PlaybackInfo);
                    }

                    LL_PlaybackEnded(true, false);
                    LL_ClearNext();
                    LL_DelaySuspend();
                    OnPlayFeedback(LL_PlayFeedback.StoppedEndOfMediaUnnatural);
                    break;

                case PlayFeedbackType.StoppedDueToBadMedia:
                    Log.WriteWarning("Track Stopped Due to Bad Media");
                    Eldelin.Broker.Stats.ReportEvent("AudioDevice", "Tracks Stopped Due To Bad Media");
                    if (_ll_current != null)
                    {
                        // When the playback manager returns true, the flag is set before
                        // LL_PlaybackEnded and OnPlayFeedback run, so code reached from them can
                        // see it.
                        if (_state.PlaybackManager.NotifyCorruptMedia(this, _ll_current.Media, _ll_current.PlaybackInfo))
                        {
                            _stopRetryAfterEndOfMediaUnnatural = true;
                        }
                    }

                    LL_PlaybackEnded(true, false);
                    LL_ClearNext();
                    LL_DelaySuspend();
                    OnPlayFeedback(LL_PlayFeedback.StoppedEndOfMediaUnnatural);
                    break;

                case PlayFeedbackType.StoppedDueToMissingCodec:
                    Log.WriteWarning("Track Stopped Due to Missing Codec");

                    Eldelin.Broker.Stats.ReportEvent("AudioDevice", "Tracks Stopped Due To Missing Codec");

                    LL_PlaybackEnded(true, false);
                    LL_ClearNext();
                    LL_DelaySuspend();
                    // Besides the stop, a minor alert tied to this zone tells the user that a
                    // codec was missing.
                    _state.Alert(new Eldelin.Broker.Api.Alert(AlertType.ChangeMinor, "Transport", "playback_error_missing_codec", null, _zoneid, false));
                    OnPlayFeedback(LL_PlayFeedback.StoppedEndOfMediaUnnatural);
                    break;

                case PlayFeedbackType.PlayRequired:
                    OnPlayFeedback(LL_PlayFeedback.ResumeRequired);
                    break;

                case PlayFeedbackType.StoppedDueToLostEndpoint:
                    {
                        Log.WriteWarning("Track Stopped Due to LostEndpoint");
                        Eldelin.Broker.Stats.ReportEvent("AudioDevice", "Tracks Stopped Due To LostEndpoint");
                        LL_PlaybackEnded(true, false);
                        LL_ClearNext();
                        LL_DelaySuspend();
                        // The stop is reported before the alert message is chosen, so the alert is
                        // the last step of this case.
                        OnPlayFeedback(LL_PlayFeedback.StoppedLostEndpoint);

                        string message = "playback_error_endpoint_lost"; // the generic message
                        // Picks an alert key from the endpoint's reason. An unknown or null reason
                        // keeps the generic lost-endpoint key, the same one that "setup" selects.
                        switch (fb.Reason)
                        {
                            case "setup":
                                message = "playback_error_endpoint_lost";
                                break;

                            case "endpoint_error":
                                message = "playback_error_endpoint_error";
                                break;

                            case "firmware_update":
                                message = "playback_error_endpoint_firmware_update";
                                break;

                            case "standby":
                                message = "playback_error_endpoint_standby";
                                break;

                            case "interrupted":
                                message = "playback_error_endpoint_interrupted";
                                break;

                            case "unplugged":
                                message = "playback_error_endpoint_unplugged";
                                break;

                            case "source_deselected":
                                message = "playback_error_endpoint_source_deselected";
                                break;
                        }

                        _state.Alert(new Eldelin.Broker.Api.Alert(AlertType.ChangeMinor, "Transport", message, null, _zoneid, false));
                        break;
                    }

                case PlayFeedbackType.StoppedDueToDeviceInitFailed:
                    Log.WriteWarning("Track Stopped Due to DeviceInitFailed");
                    Eldelin.Broker.Stats.ReportEvent("AudioDevice", "Tracks Stopped Due To DeviceInitFailed");
                    LL_PlaybackEnded(true, false);
                    LL_ClearNext();
                    LL_DelaySuspend();
                    // Device init, open and in-use failures are all reported to the zone as a lost
                    // endpoint; only the alert key differs between them.
                    OnPlayFeedback(LL_PlayFeedback.StoppedLostEndpoint);

                    {
                        var message = "playback_error_endpoint_device_init_failed";
                        _state.Alert(new Eldelin.Broker.Api.Alert(AlertType.ChangeMinor, "Transport", message, null, _zoneid, false));
                    }
                    break;

                case PlayFeedbackType.StoppedDueToDeviceOpenFailed:
                    Log.WriteWarning("Track Stopped Due to DeviceOpenFailed");
                    Eldelin.Broker.Stats.ReportEvent("AudioDevice", "Tracks Stopped Due To DeviceOpenFailed");
                    LL_PlaybackEnded(true, false);
                    LL_ClearNext();
                    LL_DelaySuspend();
                    OnPlayFeedback(LL_PlayFeedback.StoppedLostEndpoint);

                    {
                        var message = "playback_error_endpoint_device_open_failed";
                        _state.Alert(new Eldelin.Broker.Api.Alert(AlertType.ChangeMinor, "Transport", message, null, _zoneid, false));
                    }
                    break;

                case PlayFeedbackType.StoppedDueToDeviceInUse:
                    Log.WriteWarning("Track Stopped Due to DeviceInUse");
                    Eldelin.Broker.Stats.ReportEvent("AudioDevice", "Tracks Stopped Due To DeviceInUse");
                    LL_PlaybackEnded(true, false);
                    LL_ClearNext();
                    LL_DelaySuspend();
                    OnPlayFeedback(LL_PlayFeedback.StoppedLostEndpoint);

                    {
                        var message = "playback_error_endpoint_device_in_use";
                        _state.Alert(new Eldelin.Broker.Api.Alert(AlertType.ChangeMinor, "Transport", message, null, _zoneid, false));
                    }
                    break;

                case PlayFeedbackType.StoppedDueToError:
                    Log.WriteWarning("Track Stopped Due to Error");

                    Eldelin.Broker.Stats.ReportEvent("AudioDevice", "Tracks Stopped Due To Error");

                    LL_PlaybackEnded(true, false);
                    LL_ClearNext();
                    LL_DelaySuspend();
                    OnPlayFeedback(LL_PlayFeedback.StoppedEndOfMediaUnnatural);
                    break;

                case PlayFeedbackType.StoppedDueToOpenFailed:
                    // Logs and counts the same way as StoppedDueToError, but also raises the
                    // track-start-failed alert.
                    Log.WriteWarning("Track Stopped Due to Error");

                    Eldelin.Broker.Stats.ReportEvent("AudioDevice", "Tracks Stopped Due To Error");

                    LL_PlaybackEnded(true, false);
                    LL_ClearNext();
                    LL_DelaySuspend();
                    OnPlayFeedback(LL_PlayFeedback.StoppedEndOfMediaUnnatural);
                    _state.Alert(new Eldelin.Broker.Api.Alert(AlertType.ChangeMinor, "Transport", "playback_error_track_start_failed", null, _zoneid, false));
                    break;

                case PlayFeedbackType.StoppedDueToLoggedOut:
                    Log.WriteWarning("Track Stopped Due to logout");
                    Eldelin.Broker.Stats.ReportEvent("AudioDevice", "Tracks Stopped Due To Logout");
                    // The playback manager is told of the logout only when a current track exists;
                    // the stop itself always goes ahead.
                    if (_ll_current != null)
                    {
                        _state.PlaybackManager.NotifyLoggedOut(this, _ll_current.Media, _ll_current.PlaybackInfo);
                    }

                    LL_PlaybackEnded(true, false);
                    LL_ClearNext();
                    LL_DelaySuspend();
                    OnPlayFeedback(LL_PlayFeedback.StoppedLoggedOut);
                    break;

                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Sends a playback_started event only for TransportTrack media. The zone properties get
        /// the lowercased content source, the start time in ms and, for anything but local content,
        /// a short form of the track id. Other media types report nothing.
        /// </summary>
        void ReportPlaybackStartedAnalytics(IPlayable media, AudioPlaybackInfo info, double playback_start_ms)
        {
            if (media is TransportTrack track_media)
            {
                var track = track_media.Track;
                var props = GetAnalyticsZoneProperties(null);

                var content_source = track_media.Track.ContentSource.ToString().ToLowerInvariant();
                props["content_source"] = content_source;
                // Local tracks are sent without a track id; only the content source is recorded
                // for them.
                if (content_source != "local")
                {
                    props["track_id"] = TinySooid.Get(track.TrackId).ToString();
                }

                props["playback_start_time_ms"] = playback_start_ms;

                EventManager.Instance.Report(new Event[] {
                    new Event()
                    {
                        Type = "core.transport.zone.playback_started",
                        Properties = props
                    }
                });

            }
        }

        /// <summary>
        /// Maps a stop reason to an analytics failure type and sends it for TransportTrack media.
        /// Feedback types not in the map, such as Playing or Length, send nothing.
        /// </summary>
        void ReportPlaybackFailureAnalytics(PlayFeedback fb, IPlayable media, AudioPlaybackInfo info)
        {
            var failuretypes = new Dictionary<PlayFeedbackType, string>()
            {
                { PlayFeedbackType.StoppedDueToUnderrun,        "underrun" },
                { PlayFeedbackType.StoppedDueToBadMedia,        "media_corrupt" },
                { PlayFeedbackType.StoppedDueToMissingCodec,    "missing_codec" },
                { PlayFeedbackType.StoppedDueToSlowMedia,       "media_loading_slowly" },
                { PlayFeedbackType.StoppedDueToError,           "other_error" },
                { PlayFeedbackType.StoppedDueToOpenFailed,      "open_failed" },
                { PlayFeedbackType.StoppedDueToLoggedOut,       "logged_out" },
                { PlayFeedbackType.StoppedDueToDeviceOpenFailed, "device_open_failed" },
                { PlayFeedbackType.StoppedDueToDeviceInUse,     "device_in_use" },
                { PlayFeedbackType.StoppedDueToDeviceInitFailed, "device_init_failed" },
            };

            if (media is TransportTrack track_media &&
                failuretypes.TryGetValue(fb.FeedbackType, out var failuretype))
            {
                var track = track_media.Track;
                var props = GetAnalyticsZoneProperties(null);

                var content_source = track_media.Track.ContentSource.ToString().ToLowerInvariant();
                props["playback_failure_type"] = failuretype;
                props["content_source"] = content_source;
                if (content_source != "local")
                {
                    props["track_id"] = TinySooid.Get(track.TrackId).ToString();
                }
                // The reason text from the feedback is passed through as is and may be null.
                props["reason"] = fb.Reason;

                EventManager.Instance.Report(new Event[] {
                    new Event()
                    {
                        Type = "core.transport.zone.playback_failure:1",
                        Properties = props
                    }
                });
            }
        }

        /// <summary>
        /// Logs when the fade starts, at the end of the track or now, and then asks the zone player
        /// to fade.
        /// </summary>
        void LL_FadeOut(double durationseconds, bool waitforend, Action cb)
        {
            Log.WriteTrace("Fading out over " + durationseconds + " seconds starting " + (waitforend ? "at end of track" : "now"));

            var thread = CallingThread.Current;
            // The completion is posted back to the thread that called LL_FadeOut, so cb runs on
            // that thread whichever thread the zone player calls back on.
            _ll_zoneplayer.FadeOut(durationseconds, waitforend, () => thread.Post(() => cb(), null));
        }

        /// <summary>
        /// Swaps in a new channel player. It cancels any pending delayed suspend, stops track
        /// playback, disposes and unhooks the previous player, clears both track slots, and then
        /// hooks and starts the new one.
        /// </summary>
        void LL_PlayChannel(IChannelPlayer player)
        {
            Stats.ReportEvent("AudioDevice", "Channels Played");

            // Raising the sequence makes any timer already started by LL_DelaySuspend find a
            // mismatch, so the device is not suspended under the channel about to play.
            _ll_delay_suspend_seq++;
            _ll_zoneplayer.Stop(false);
            if (_ll_channelplayer != null)
            {
                if (_ll_channelplayer is IDisposable)
                {
                    (_ll_channelplayer as IDisposable).Dispose();
                }

                // Unhooking the old player means a late Ended from it does not reach this zone;
                // the handler also ignores players that are no longer current.
                _ll_channelplayer.Ended -= LL_ev_channelplayer_channelended;
            }

            _ll_current = null;
            _ll_next = null;

            _ll_channelplayer = player;

            // Subscribing before Play means an Ended raised while Play is running is still
            // handled.
            _ll_channelplayer.Ended += LL_ev_channelplayer_channelended;
            _ll_channelplayer.Play(this);
        }

        /// <summary>
        /// Handles the end of a channel. Events from a player that has since been replaced are
        /// ignored; otherwise the channel play is recorded, channel track state is reset, the
        /// player is unhooked and disposed, the zone is told of a natural end, and a delayed
        /// suspend starts.
        /// </summary>
        void LL_ev_channelplayer_channelended(IChannelPlayer player)
        {
            if (player != _ll_channelplayer)
            {
                return;
            }

            Log.WriteInfo("[zone] Channel player ended");
            _MaybeRecordChannelPlay(true);
            _ResetChannelTrackState();

            _ll_channelplayer.Ended -= LL_ev_channelplayer_channelended;

            if (_ll_channelplayer is IDisposable)
            {
                (_ll_channelplayer as IDisposable).Dispose();
            }

            _ll_channelplayer = null;

            OnPlayFeedback(LL_PlayFeedback.StoppedEndOfMediaNatural);
            LL_DelaySuspend();
        }

        /// <summary>
        /// Marks the zone dirty and adds the session to the registered set; registering does not
        /// make it active.
        /// </summary>
        public void RegisterAudioInputSession(AudioInputSession session)
        {
            Log.WriteTrace($"register audioinput session {session}");
            Dirty();

            _audioinput_sessions.Add(session);
        }

        /// <summary>
        /// The session is removed before any stop, so it cannot be chosen again while it is being
        /// torn down.
        /// </summary>
        public void UnregisterAudioInputSession(AudioInputSession session)
        {
            Dirty();
            Log.WriteTrace($"unregister audioinput session {session}");

            _audioinput_sessions.Remove(session);

            // Only unregistering the active session stops playback; the other sessions just leave
            // the set.
            if (session == _audioinput_active_session)
            {
                Log.WriteTrace($"stopping playback because active session was unregistered");
                DeactivateAudioInputSession();
                _Stop(false);
            }
        }

        /// <summary>
        /// Does nothing when no session is active. Otherwise it stops playback if the session had a
        /// play slot and drops back to TransportQueue mode when a channel exists, or to Stopped
        /// when none does.
        /// </summary>
        public void DeactivateAudioInputSession()
        {
            if (_audioinput_active_session == null)
            {
                return;
            }

            Dirty();

            if (_audioinput_active_session.PlaySlot != null)
            {
                _Stop(false);
            }
            Log.WriteInfo($"Make AudioInput Session Inactive: {_audioinput_active_session}");

            _audioinput_active_session = null;
            _zonemode = _channel != null ? ZoneMode.TransportQueue : ZoneMode.Stopped;
        }

        /// <summary>
        /// Makes a registered session with a play slot the active one. It throws if either is
        /// missing, deactivates any other active session, and sets seek position, mode and state at
        /// once. The source is then selected, and playback starts in its callback only if the
        /// session is still active.
        /// </summary>
        public void AudioInputSessionPlay(AudioInputSession session, int? restore_seek_pos = null)
        {
            if (!_audioinput_sessions.Contains(session))
            {
                throw new InvalidOperationException("cant make unreigstered session active");
            }

            if (session.PlaySlot == null)
            {
                throw new InvalidOperationException("cant make an audioinput session active without a play slot");
            }

            Log.WriteInfo($"Make AudioInput Session Active: {session}");

            Dirty();

            // Re-activating the session that is already active skips deactivation, so its playback
            // is not stopped first.
            if (_audioinput_active_session != null && _audioinput_active_session != session)
            {
                Log.WriteTrace($"stopping playback because active session is changing from {_audioinput_active_session} to {session}");
                DeactivateAudioInputSession();
            }

            _audioinput_active_session = session;
            // restore_seek_pos is in seconds and is preferred over the slot's own position. With
            // restore_seek_pos 42, _seekposition is 42 and InitialSeekMs below is 42000; with no
            // restore value, a slot position of 90000 ms gives 90.
            _seekposition = restore_seek_pos ?? session.PlaySlot.SeekPositionMs / 1000;

            // A Channel play slot puts the zone in Channel mode; every other slot type uses
            // AudioInput mode.
            if (session.PlaySlot.Type == AudioInputTrackType.Channel)
            {
                _zonemode = ZoneMode.Channel;
            }
            else
            {
                _zonemode = ZoneMode.AudioInput;
            }

            // The state is set to Playing before the source is selected, so the zone reports
            // playing while the switch is still in progress.
            _zonestate = ZoneState.Playing;

            _SelectSource(result =>
                {
                    // If selecting the source fails, the session stays active and the zone stays
                    // Playing, but nothing is started.
                    if (!result.IsSuccess)
                    {
                        return;
                    }

                    // Another session may have become active before this callback ran; in that
                    // case the late callback must not start the old slot.
                    if (session != _audioinput_active_session)
                    {
                        Log.WriteWarning("session lost control while convenience switching");
                        return;
                    }

                    LL_Play(Sooid.Empty, session.PlaySlot, new Dictionary<string, string>
                    {
                        { "item_type", "audio_input" },
                    }, new OverridePlaybackParameters
                    {
                        InitialSeekMs = restore_seek_pos.HasValue ? (restore_seek_pos * 1000) : session.PlaySlot.SeekPositionMs,
                    });
                });
        }

        /// <summary>
        /// Ends every registered session with ZoneLost. The set itself is not cleared here.
        /// </summary>
        void AudioInputOnDispose()
        {
            foreach (var i in _audioinput_sessions)
            {
                i.End(AudioInputSessionEndReason.ZoneLost);
            }
        }

        /// <summary>
        /// Wraps the channel media in a TransportChannel whose record holds the profile, a short
        /// form of the channel id and the media's extra data.
        /// </summary>
        internal TransportChannel _MakeTransportChannel(Sooid profileid, ChannelMedia channelmedia)
        {
            return new TransportChannel(new ChannelRecord(profileid, TinySooid.Get(channelmedia.Channel.ChannelId), channelmedia.ExtraData), channelmedia);
        }

        /// <summary>
        /// Splits the playable, available tracks into items, one per run of tracks from the same
        /// performance. A new item starts when a track has no performance, has a performance
        /// different from the previous kept track's, repeats the previous track id, or is already
        /// in the current group. For A(p1), B(p1), C(p2), D(no performance) the result is [A,B],
        /// [C], [D].
        /// </summary>
        List<TransportItem> _MakeTransportItems(Sooid profileid, IEnumerable<TrackMedia> eitems,
            TransportAutoSwimMode? autoswimmode, Dictionary<string, string> analyticsprops,
            PlayParameters parameters)
        {
            var trackmedias = new List<TransportItem>();
            PerformanceLite cur_p = null;
            TrackLite last_track = null;
            var current_group_items = new List<TrackMedia>();

            var rrd1305_active = _rrd1305_bit.GetBool(false);
            foreach (var trackmedia in eitems)
            {
                var track = trackmedia.Track;

                // Tracks that are not playable or not available are skipped completely. They
                // neither close the current group nor change the performance being compared, so
                // A(p1), X(skipped), B(p1) still gives one item [A,B].
                if (track.IsPlayable && track.IsAvailable)
                {
                    // RRD-1305 investigation: log when a transport item contains a banned / track-hidden /
                    // album-hidden track so we can correlate ProcessBlocked with actual playback decisions.
                    // This block is read-only and does not affect playback behavior.
                    if (rrd1305_active && track is Music.LibraryTrack rrd1305_lt)
                    {
                        var banned = rrd1305_lt.GetIsBanned(profileid.ToProfileGuid());
                        var track_hidden = rrd1305_lt.IsTrackHidden;
                        var album_hidden = rrd1305_lt.Album?.IsHidden == true;
                        // Only library tracks are checked. A line is written only when the gate
                        // reports a signal for the banned and hidden flags, and the backend name
                        // falls back to "(unknown)" when storage does not know the location.
                        if (Rrd1305Gate.TrackHasSignal(banned, track_hidden, album_hidden))
                        {
                            var backend = _state?.Storage?.GetStorageBackendById(track.ContentLocation.LocationId);
                            var backendName = backend?.DisplayName ?? "(unknown)";
                            Debug.WriteInfo(Rrd1305Gate.FormatMakeTransportItemsLine(rrd1305_lt.TrackId, rrd1305_lt.Title, banned, track_hidden, album_hidden, backendName, track.ContentLocation));
                        }
                    }

                    // A track with no performance always starts a new item, and because cur_p
                    // becomes null after it, the next track with a performance starts one too, so
                    // such tracks always end up alone.
                    var diff_performance = track.Performance == null ||
                                           track.Performance != null && track.Performance != cur_p ||
                                           last_track != null && track.TrackId == last_track.TrackId ||
                                           current_group_items.Any(x => x.Track.TrackId == track.TrackId);
                    cur_p = null;
                    if (track.Performance != null)
                    {
                        cur_p = track.Performance;
                    }

                    // The check on Count keeps the first track from flushing an empty group.
                    if (diff_performance && current_group_items.Count > 0)
                    {
                        trackmedias.Add(_MakeTransportItem(profileid, current_group_items, autoswimmode, analyticsprops, parameters));
                        current_group_items.Clear();
                    }
                    current_group_items.Add(trackmedia);
                    last_track = track;
                }
            }

            // The last group is never followed by a differing track, so it is flushed here; an
            // input with no kept tracks returns an empty list.
            if (current_group_items.Count > 0)
            {
                trackmedias.Add(_MakeTransportItem(profileid, current_group_items, autoswimmode, analyticsprops, parameters));
            }

            return trackmedias;
        }

        /// <summary>
        /// Builds one TransportItem from a group of tracks. Each track gets a TransportTrackRecord
        /// for the profile with the language preferences attached, and the item record gets the
        /// current UTC time, swim and mix flags read from analyticsprops, and the auto swim mode.
        /// </summary>
        TransportItem _MakeTransportItem(Sooid profileid, IList<TrackMedia> items,
            TransportAutoSwimMode? autoswimmode, Dictionary<string, string> analyticsprops,
            PlayParameters parameters)
        {
            var records = new List<TransportTrackRecord>();
            var tracks = new List<TransportTrack>();

            // RRD-1305 investigation: emit a single log line when an item segment contains any track
            // with ignore / hidden signal. This covers user-initiated play, queue adds, and swim.
            var rrd1305_active = _rrd1305_bit.GetBool(false);
            // When the bit is set, the flags are gathered per track in parallel arrays indexed
            // like items, so the segment built for each track lines up with its position in the
            // item.
            if (rrd1305_active)
            {
                var profile_guid = profileid.ToProfileGuid();
                var banned = new bool[items.Count];
                var track_hidden = new bool[items.Count];
                var album_hidden = new bool[items.Count];
                var is_library = new bool[items.Count];
                var has_signal = new bool[items.Count];

                for (var i = 0; i < items.Count; i++)
                {
                    if (items[i].Track is Music.LibraryTrack lt)
                    {
                        is_library[i] = true;
                        banned[i] = lt.GetIsBanned(profile_guid);
                        track_hidden[i] = lt.IsTrackHidden;
                        album_hidden[i] = lt.Album?.IsHidden == true;
                        has_signal[i] = Rrd1305Gate.TrackHasSignal(banned[i], track_hidden[i], album_hidden[i]);
                    }
                }

                if (Rrd1305Gate.ItemIsInteresting(has_signal))
                {
                    var reason_str = "(none)";
                    // The item_type entry of analyticsprops names where the item came from in the
                    // log line; without props or without that key it reads "(none)".
                    if (analyticsprops != null && analyticsprops.TryGetValue("item_type", out var it))
                    {
                        reason_str = it;
                    }

                    var segments = new Rrd1305Gate.TrackSegment[items.Count];
                    for (var i = 0; i < items.Count; i++)
                    {
                        var trackmedia = items[i];
                        if (is_library[i] && trackmedia.Track is Music.LibraryTrack lt)
                        {
                            var backend = _state?.Storage?.GetStorageBackendById(trackmedia.Track.ContentLocation.LocationId);
                            var backendName = backend?.DisplayName ?? "(unknown)";
                            segments[i] = Rrd1305Gate.TrackSegment.Library(i, lt.TrackId, lt.Title, banned[i], track_hidden[i], album_hidden[i], backendName, trackmedia.Track.ContentLocation);
                        }
                        else
                        {
                            segments[i] = Rrd1305Gate.TrackSegment.NonLibrary(i, trackmedia.Track.TrackId);
                        }
                    }

                    Debug.WriteInfo(Rrd1305Gate.FormatMakeTransportItemLine(reason_str, autoswimmode, segments));
                }
            }

            foreach (var trackmedia in items)
            {
                // Languages are stored as a comma-joined UTF-8 string, so ["en","de"] becomes the
                // bytes of "en,de"; with no preferences the field is null.
                var serialized_languages = parameters.LanguagePreferences != null ?
                    Encoding.UTF8.GetBytes(string.Join(",", parameters.LanguagePreferences)).ToArray() :
                    null;

                var record = new TransportTrackRecord(profileid, trackmedia.Track.TrackId, null, serialized_languages, null, 0, false, false, false, 0, 0);
                var track = new TransportTrack(record, trackmedia);
                records.Add(record);
                tracks.Add(track);
            }

            // Each built item takes a fresh id from the zone counter.
            var itemid = GetNextItemId();
            return new TransportItem(itemid, new TransportItemRecord(records.ToArray(), DateTime.UtcNow, TransportUtil.IsFromSwim(analyticsprops), TransportUtil.IsFromMix(analyticsprops), -1, -1, 0, false, autoswimmode, null), tracks.ToArray(), analyticsprops);
        }

        /// <summary>
        /// Returns the current value and then increments it, so ids go up by one on each call.
        /// </summary>
        internal long GetNextItemId()
        {
            return _next_item_id++;
        }

        /// <summary>
        /// Rebuilds stored items. Tracks are deserialized on the media thread, and the result goes
        /// back on the transport thread, where the id counter is raised and cb_result is called
        /// unless the zone has been disposed.
        /// </summary>
        internal void LoadItems(IEnumerable<Tuple<long, TransportItemRecord>> recs, Action<IEnumerable<TransportItem>> cb_result)
        {
            var items = new List<TransportItem>();
            // The input is materialized once because it is enumerated on the media thread and
            // again on the transport thread, and both passes must see the same records.
            recs = recs.ToArray();

            _state.MediaThread.Post(() =>
            {
                foreach (var rec in recs)
                {
                    var item_record = rec.Item2;
                    var tracks = new List<TransportTrack>();

                    foreach (var track in item_record.Tracks)
                    {
                        try
                        {
                            // Each track is deserialized on its own, so a failure drops only that
                            // track and the item is still built from the others.
                            var media = _state.PlaybackManager.DeserializeTrack(track);
                            var transportTrack = new TransportTrack(track, media);
                            tracks.Add(transportTrack);
                        }
                        catch (MediaNotFoundException)
                        {
                            // trackid appears to be no longer in database
                        }
                        catch (Exception e)
                        {
                            Debug.WriteWarning("[queue] failed to load trackid {0}: {1}", track.TrackId, e);
                        }
                    }

                    // An item none of whose tracks could be loaded is left out of the result,
                    // although its id still counts when the counter is raised below.
                    if (tracks.Count > 0)
                    {
                        items.Add(new TransportItem(rec.Item1, item_record, tracks.ToArray(), null));
                    }
                }

                _state.TransportThread.Post(() =>
                {
                    foreach (var rec in recs)
                    {
                        // Moves the counter past every loaded id so new items do not reuse them.
                        // With the counter at 3 and ids 5 then 2, it becomes max(3,5)+1 = 6 and
                        // then max(6,2)+1 = 7.
                        _next_item_id = Math.Max(_next_item_id, rec.Item1) + 1;
                    }

                    // The counter is updated before the disposal check, but a disposed zone never
                    // hands the loaded items to cb_result.
                    if (IsDisposed)
                    {
                        return;
                    }
                    cb_result(items);
                });
            });
        }
    }
}
