/*
 * Runs a zone's low-level playback. A playable item becomes either a channel player or a
 * playback-info lookup, and the result goes to the zone player as the current or queued item. The
 * player's feedback then flows back into zone state. Play and queue requests are stamped with
 * separate rising counters, so a lookup answer that arrives after a newer request of the same mode
 * is dropped. Feedback is matched by track id to the current or next item. Stop feedback ends the
 * item, usually clears the queued one, reports analytics and arms a delayed suspend, which a later
 * arm or a channel start cancels by bumping a sequence. Audio input sessions are kept in a
 * collection with at most one active session, and unregistering that session stops playback.
 */
using Base;
using Zalsabex.Analytics;
using Zalsabex.Audio;
using PribeNia;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Broker.Metadata;
using Zalsabex.Broker.Music;
using Zalsabex.Concurrency;
using Zalsabex.Logging;
using Zalsabex;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Cryptography;
using Eldelin.Broker;
using PlayFeedback = Zalsabex.Audio.PlayFeedback;
using Event = Zalsabex.Analytics.Event;

namespace Zalsabex.Broker.Transport
{
    public sealed partial class Zone : SharedObject<Zone, TransportThread>, Api.Zone, IDisposable
    {
        /// <summary>
        /// Registers the request with _getplaybackinfo_results, arms a 60-second abandon timer,
        /// then asks the playback manager. cb_info is reached either through the queue's Answer or
        /// through the lost-request delegate, which turns the loss reason into a failed result.
        /// </summary>
        private void GetPlaybackInfo(Sooid zoneid, IPlayable p, long realmediaid, Func<bool> stillwanted,
                                     ResultCallback<AudioPlaybackInfo> cb_info)
        {
            // The returned seq identifies this request for the later Abandon and Answer calls. The
            // delegate receives the lost seq, the reason and, for a failed predicate, the
            // exception.
            int seq = _getplaybackinfo_results.Add(stillwanted, delegate(int lostseq, PlaybackInfoQueue.LostReason reason, Exception error)
            {
                if(reason == PlaybackInfoQueue.LostReason.Superseded)
                {
                    Log.WriteInfo("[zone] playback info request {0} was superseded before it answered; no longer holding later requests behind it", lostseq);
                }
                else if(reason == PlaybackInfoQueue.LostReason.TimedOut)
                {
                    Log.WriteWarning("[zone] playback info request {0} did not answer in {1}s; no longer holding later requests behind it", lostseq, 60);
                }
                else
                {
                    Log.WriteWarning("[zone] playback info request {0}: the stillwanted predicate threw, so the queue dropped that request: {1}", lostseq, error);
                }
                ResultCallback<AudioPlaybackInfo> cb = cb_info;
                Status status;
                // TimedOut maps to NetworkTimeout and PredicateFailed maps to UnexpectedError.
                // Every other reason, Superseded included, maps to Canceled.
                switch(reason)
                {
                case PlaybackInfoQueue.LostReason.TimedOut:
                    status = Status.NetworkTimeout;
                    break;
                case PlaybackInfoQueue.LostReason.PredicateFailed:
                    status = Status.UnexpectedError;
                    break;
                default:
                    status = Status.Canceled;
                    break;
                }
                cb(new Result<AudioPlaybackInfo>(status, "no playback info answer: " + reason));
            });
            // The timer fires on the calling thread after 60000 ms, the same 60 s named in the
            // timeout log. It calls Abandon for seq whether or not an answer has already come.
            CallingThread.Current.AddOneShotTimer(60000, delegate
            {
                _getplaybackinfo_results.Abandon(seq);
            });
            _state.PlaybackManager.GetPlaybackInfo(_zoneid, p, realmediaid, delegate(Result<AudioPlaybackInfo> result)
            {
                // When Answer returns false, the result is only logged and cb_info is not called
                // from this path.
                if(!_getplaybackinfo_results.Answer(seq, delegate { cb_info(result); }))
                {
                    Log.WriteInfo("[zone] playback info request {0} answered after the queue gave up on it; dropping that answer", seq);
                }
            });
        }

        /// <summary>
        /// The counter for the given mode is bumped first, even for null input, so a pending lookup
        /// from an earlier request of that mode fails its check. For example, Play takes
        /// _ll_lastplayidx from 4 to 5; if another Play bumps it to 6 before the answer arrives,
        /// the first answer sees 5 != 6 and is dropped. A Queue request does not invalidate a
        /// pending Play, because the two counters are separate.
        /// </summary>
        private void LL_PlayOrAdd(Sooid profileid, Zalsabex.Audio.PlayMode mode, IPlayable p, OverridePlaybackParameters overrideparams, bool ischannelmedia, Dictionary<String, String> analyticsprops)
        {
            int lastidx = mode == Zalsabex.Audio.PlayMode.Play ? ++_ll_lastplayidx : ++_ll_lastaddidx;
            // A null item clears the queued next item in both modes and starts nothing.
            if(p == null)
            {
                LL_ClearNext();
                return;
            }

            if(p is AudioInputTrack)
            {
                var s = p as AudioInputTrack;
                switch(s.Type)
                {
                case AudioInputTrackType.Channel:
                    LL_PlayChannel(new AudioInputChannelPlayer(s));
                    break;

                default:
                    // Playback info is built locally from the input's own URL and offsets. BaseMs
                    // is -1 when there is no start. LengthMs is end minus start, counting a
                    // missing start as 0, or -1 when there is no end. For example, start 2000 and
                    // end 7000 give Base 2000 and Length 5000, while a null start with end 7000
                    // gives Base -1 and Length 7000.
                    var info = new AudioPlaybackInfo(p.MediaId, p.LocationId, s.MediaUrl)
                    {
                        BaseMs   = s.MediaStartMs ?? -1,
                        LengthMs = s.MediaEndMs == null ? -1 : s.MediaEndMs.Value - (s.MediaStartMs ?? 0),
                    };
                    LL_PlayHelper(mode, profileid, info, p, false, analyticsprops, overrideparams);
                    break;
                }
            }
            else if(p is IPlayableChannel)
            {
                LL_PlayChannel(((IPlayableChannel)p).GetChannelPlayer(profileid));
            }
            else if(p is IPlayableTrack)
            {
                // The same counter test serves twice: as the queue's stillwanted predicate and as
                // a recheck inside the answer, because the counter may have moved in between.
                GetPlaybackInfo(_zoneid, p, p.MediaId,
                                delegate { return lastidx == (mode == Zalsabex.Audio.PlayMode.Play ? _ll_lastplayidx : _ll_lastaddidx); },
                                delegate(Base.Result<AudioPlaybackInfo> r)
                {
                    if(lastidx == (mode == Zalsabex.Audio.PlayMode.Play ? _ll_lastplayidx : _ll_lastaddidx))
                    {
                        // A failed lookup in Play mode is posted as an unnatural end. A failed
                        // Queue lookup is dropped without feedback.
                        if(r.IsSuccess)
                        {
                            LL_PlayHelper(mode, profileid, r.Value, p, ischannelmedia, analyticsprops, overrideparams);
                        }
                        else if(mode == Zalsabex.Audio.PlayMode.Play)
                        {
                            CallingThread.Current.Post(() => OnPlayFeedback(LL_PlayFeedback.StoppedEndOfMediaUnnatural));
                        }
                    }
                });
            }
            else
            {
                // Any item that is not an audio input, channel or track is rejected.
                throw new System.NotSupportedException("Unknown Media type: " + p);
            }
        }

        /// <summary>
        /// Wraps the item in a new LL_Media with a fresh track id and installs it as current (Play)
        /// or next (Queue). It then resolves leveling and play parameters, starts the item on the
        /// zone player and subscribes to its feedback.
        /// </summary>
        private void LL_PlayHelper(Zalsabex.Audio.PlayMode mode, Sooid profileid, AudioPlaybackInfo info, IPlayable media, bool ischannelmedia, Dictionary<string, string> analyticsprops, OverridePlaybackParameters overrideparams)
        {
            // Null info is posted as an unnatural end, just like a failed lookup.
            if(info == null)
            {
                CallingThread.Current.Post(() => OnPlayFeedback(LL_PlayFeedback.StoppedEndOfMediaUnnatural));
                return;
            }

            bool preferalbumgain = overrideparams != null && overrideparams.PreferAlbumGain;
            bool crossfade_disabled = overrideparams != null && overrideparams.DisableCrossfade;
            bool volumeleveling_disabled = overrideparams != null && overrideparams.DisableVolumeLeveling;

            // Ids come from an incrementing counter, so _ll_trackidgen 7 yields "T8". A replaced
            // item's feedback therefore no longer matches the current or next id.
            string trackid = "T" + (++_ll_trackidgen).ToString();

            LL_Media state;
            if(mode == Zalsabex.Audio.PlayMode.Play)
            {
                // The outgoing current item is unsubscribed before replacement, so its later
                // feedback does not reach LL_ev_playfeedback. MakeCurrent stamps the stream with
                // _ll_lastplayidx, which the Time feedback later tests with IsStampedWith.
                if(_ll_current != null)
                {
                    _ll_current.PlayFeedback -= LL_ev_playfeedback;
                }
                state = new LL_Media(media, info, trackid, ischannelmedia, profileid, preferalbumgain, !volumeleveling_disabled, analyticsprops);
                _ll_stream.MakeCurrent(state, _ll_lastplayidx);

                if(!ischannelmedia)
                {
                    // Starting a non-channel track forgets the channel player and its Ended
                    // subscription, so LL_ev_channelplayer_channelended ignores any later Ended
                    // from it.
                    if(_ll_channelplayer != null)
                    {
                        _ll_channelplayer.Ended -= LL_ev_channelplayer_channelended;
                        _ll_channelplayer        = null;
                    }
                    LL_MaybeAnalyzeStreamingWaveform(state);
                }
            }
            else if(mode == Zalsabex.Audio.PlayMode.Queue)
            {
                // Queuing the very same media object that is already next does nothing. The ==
                // comparison on the interface compares references.
                if(_ll_next != null && _ll_next.Media == media) return;
                if(_ll_next != null)
                {
                    _ll_next.PlayFeedback -= LL_ev_playfeedback;
                }
                state = _ll_next = new LL_Media(media, info, trackid, ischannelmedia, profileid, preferalbumgain, !volumeleveling_disabled, analyticsprops);
            }
            else
            {
                throw new InvalidOperationException();
            }

            // This example traces the leveling rules. Auto with PreferAlbumGain resolves to Album,
            // and Auto without it resolves to Track. If the item does not allow leveling, the
            // result is Off whatever the zone setting is.
            var leveling_mode = _volumeleveling;

            // Auto resolves per item, to Album when album gain is preferred and to Track
            // otherwise.
            if(leveling_mode == Broker.Api.VolumeLeveling.Auto)
            {
                leveling_mode = state.PreferAlbumGain ? Broker.Api.VolumeLeveling.Album : Broker.Api.VolumeLeveling.Track;
            }

            if(!state.AllowVolumeLeveling)
            {
                leveling_mode = Broker.Api.VolumeLeveling.Off;
            }

            // Crossfade is requested only when the overrides do not disable it and _crossfade is
            // nonzero.
            var playparams = info.GetPlayParameters(!crossfade_disabled && _crossfade != 0, leveling_mode, _volumeleveling_default_adjustment, _volumeleveling_target_level);
            
            if(overrideparams != null)
            {
                // Override values are applied on top of the computed parameters.
                playparams = playparams.Override(overrideparams.BaseMs, overrideparams.NoiseStartMs, overrideparams.NoiseEndMs, overrideparams.LengthMs, overrideparams.DisableCrossfade, overrideparams.StartPaused, overrideparams.InitialSeekMs);
            }

            // The feedback closure captures this item's state and trackid. It forwards feedback
            // through state.OnPlayFeedback to the PlayFeedback event subscribed just below.
            _ll_zoneplayer.Play(mode, playparams, media, trackid, info.MediaUrl, delegate(PlayFeedback fb) { state.OnPlayFeedback(trackid, fb); });
            state.PlayFeedback += LL_ev_playfeedback;
        }

        /// <summary>
        /// Notifies the music service only for non-channel items that have a media URL and a
        /// service-media playback id. The length is the playback-info length when positive,
        /// otherwise LengthSeconds times 1000, or 0 when that is unknown. For example, LengthMs -1
        /// with LengthSeconds 215 gives 215000.
        /// </summary>
        private void LL_MaybeAnalyzeStreamingWaveform(LL_Media current)
        {
            if(current.IsChannelMedia) return;
            var pi = current.PlaybackInfo;
            if(pi?.MediaUrl == null) return;
            if(!Api.Utils.IsServiceMedia(pi.PlaybackMediaId)) return;

            // For media that is not a TransportTrack, track is null and both the track id and the
            // ISRC are passed as null.
            var track = (current.Media as TransportTrack)?.Track;
            _state.Music.NotifyStreamingTrackPlaying(
                _zoneid,
                current.Media.MediaId,
                pi.MediaUrl,
                roontrackid: TinySooid.TryGetNonEmpty(track?.ZalsabexTrackId),  // ZalsabexTrackId is Int64
                isrc:        (track as MetadataTrackLite)?.Isrc,
                lengthms:    (pi.LengthMs > 0) ? pi.LengthMs : ((current.LengthSeconds ?? 0) * 1000L));
        }

        /// <summary>
        /// Counterpart of LL_MaybeAnalyzeStreamingWaveform with the same channel and service-media
        /// filters, but it requires only playback info, not a URL.
        /// </summary>
        private void LL_MaybeStopStreamingWaveform(LL_Media current)
        {
            if(current.IsChannelMedia) return;
            var pi = current.PlaybackInfo;
            if(pi == null) return;
            if(!Api.Utils.IsServiceMedia(pi.PlaybackMediaId)) return;
            _state.Music.NotifyStreamingTrackStopped(_zoneid, current.Media.MediaId);
        }

        /// <summary>
        /// Feedback whose id matches neither the current nor the next item, such as a replaced one,
        /// is ignored.
        /// </summary>
        private void LL_ev_playfeedback(string trackid, PlayFeedback fb)
        {
            if(_ll_current != null && trackid == _ll_current.TrackId)
            {
                _CurrentTrackFeedback(fb);
            }
            else if(_ll_next != null && trackid == _ll_next.TrackId)
            {
                _NextTrackFeedback(fb);
            }
        }

        private void LL_DelaySuspend(int delay_ms = 5000)
        {
            // Only the most recently armed timer can suspend, and only when no channel player is
            // recovering. A call at t=0 takes seq 3 and another at t=2s takes seq 4, so at 5s the
            // first timer sees 4 != 3 and does nothing, and at 7s the second one suspends.
            // LL_PlayChannel also bumps the sequence.
            int delay_suspend_seq = ++_ll_delay_suspend_seq;
            CallingThread.Current.AddOneShotTimer(delay_ms, delegate {
                if(_ll_delay_suspend_seq == delay_suspend_seq && _ll_channelplayer?.IsRecovering != true)
                {
                    Log.WriteTrace("[zone] no playback for {0}s, suspending to release audio device", delay_ms / 1000);
                    LL_PlaybackSuspended();
                    _Suspend(true);
                }
            });
        }

        private void _NextTrackFeedback(Zalsabex.Audio.PlayFeedback fb)
        {
            // For the queued item only Length is acted on, passed with the true flag. Integer
            // division truncates, so 215999 ms becomes 215 s, and a null length stays null.
            switch(fb.FeedbackType)
            {
            case PlayFeedbackType.Length:
                int? length_seconds = fb.LengthMilliseconds / 1000;
                OnLength(length_seconds, true);
                break;
            }
        }

        /// <summary>
        /// Handles feedback for the current item. Failure analytics are offered every event and
        /// filter to stop types themselves.
        /// </summary>
        private void _CurrentTrackFeedback(PlayFeedback fb)
        {
            if(_ll_current != null)
            {
                ReportPlaybackFailureAnalytics(fb, _ll_current.Media, _ll_current.PlaybackInfo);
            }

            // Any other type, StartPaused and every stop included, clears the stopwatch. Start
            // time is therefore reported only for a Loading that reaches Playing with no such
            // event in between.
            if( fb.FeedbackType != PlayFeedbackType.Loading &&
                fb.FeedbackType != PlayFeedbackType.Playing &&
                fb.FeedbackType != PlayFeedbackType.Length &&
                fb.FeedbackType != PlayFeedbackType.Time &&
                fb.FeedbackType != PlayFeedbackType.Info
              )
            {
                _current_track_loading_stopwatch = null;
            }

            switch(fb.FeedbackType)
            {

                case PlayFeedbackType.Loading:
                    _current_track_loading_stopwatch = Stopwatch.StartNew();
                    break;
                case PlayFeedbackType.StartPaused:
                    OnPlayFeedback(LL_PlayFeedback.StartingToNotifyClient);
                    break;
                case PlayFeedbackType.Playing:
                    Eldelin.Stats.ReportEvent("AudioDevice", "Tracks Played");
                    if(_current_track_loading_stopwatch != null)
                    {
                        double elapsedms = _current_track_loading_stopwatch.ElapsedMilliseconds;
                        ReportPlaybackStartedAnalytics(_ll_current.Media, _ll_current.PlaybackInfo, elapsedms);
                    }
                    LL_PlaybackStarted();
                    OnPlayFeedback(LL_PlayFeedback.Playing);
                    break;

                case PlayFeedbackType.Length:
                    int? length_seconds = fb.LengthMilliseconds / 1000;
                    OnLength(length_seconds, false);
                    break;

                case PlayFeedbackType.Time:
                    // Seconds are truncated. The second argument is true when the stream was
                    // stamped by the latest Play request.
                    LL_OnSeek(fb.SeekMilliseconds / 1000, _ll_stream.IsStampedWith(_ll_lastplayidx));
                    break;

                case PlayFeedbackType.Info:
                    if(_ll_channelplayer != null) _ll_channelplayer.ProcessInfo(fb.Name, BrokerUtils.StripTags(fb.Value));
                    break;

                // An underrun ends playback but keeps the queued next item, unlike a natural stop.
                case PlayFeedbackType.StoppedUnderrun:
                    LL_PlaybackEnded(false, false);
                    LL_DelaySuspend();
                    OnPlayFeedback(LL_PlayFeedback.StoppedEndOfMediaNatural);
                    break;

                case PlayFeedbackType.StoppedNaturally:
                    LL_PlaybackEnded(false, true);
                    // The last seek position is captured before LL_OnSeek(0) resets it, so the
                    // final position is reported.
                    var seek = _lastObservedSeekPosition;
                    LL_OnSeek(0, true);
                    LL_ClearNext();
                    LL_DelaySuspend();
                    OnPlayFeedback(LL_PlayFeedback.StoppedEndOfMediaNatural, false, seek, true);
                    break;

                case PlayFeedbackType.OnToNext:
                    LL_PlaybackEnded(false, true);
                    // The queued item is promoted under the latest play index and the next slot is
                    // emptied. The waveform notification then goes to whichever item is now
                    // current.
                    _ll_stream.MakeCurrent(_ll_next, _ll_lastplayidx);
                    _ll_next = null;
                    if(_ll_current != null)
                    {
                        LL_MaybeAnalyzeStreamingWaveform(_ll_current);
                    }
                    OnPlayFeedback(LL_PlayFeedback.OnToNext);
                    break;
                case PlayFeedbackType.RequestSuspend:
                    // A player-requested suspend happens at once with false, unlike the delayed
                    // suspend, which passes true.
                    _Suspend(false);
                    break;
                case PlayFeedbackType.StoppedMediaTooSlow:
                    Log.WriteWarning("Track Stopped Due to Slow Media");
                    Eldelin.Stats.ReportEvent("AudioDevice", "Tracks Stopped Due To Slow Media");
                    if(_ll_current.Media != null) _state.PlaybackManager.NotifyMediaTooSlow(this, _ll_current.Media, _ll_current.PlaybackInfo);
                    LL_PlaybackEnded(true, false);
                    LL_ClearNext();
                    LL_DelaySuspend();
                    OnPlayFeedback(LL_PlayFeedback.StoppedEndOfMediaUnnatural);
                    break;

                case PlayFeedbackType.StoppedCorruptMedia:
                    Log.WriteWarning("Track Stopped Due to Bad Media");
                    Eldelin.Stats.ReportEvent("AudioDevice", "Tracks Stopped Due To Bad Media");
                    // _stopRetryAfterEndOfMediaUnnatural is set only when NotifyCorruptMedia
                    // returns true, and this happens before the unnatural end is reported.
                    if(_ll_current != null && _state.PlaybackManager.NotifyCorruptMedia(this, _ll_current.Media, _ll_current.PlaybackInfo)) _stopRetryAfterEndOfMediaUnnatural = true;
                    LL_PlaybackEnded(true, false);
                    LL_ClearNext();
                    LL_DelaySuspend();
                    OnPlayFeedback(LL_PlayFeedback.StoppedEndOfMediaUnnatural);
                    break;

                case PlayFeedbackType.StoppedMissingCodec:
                    Log.WriteWarning("Track Stopped Due to Missing Codec");
                    Eldelin.Stats.ReportEvent("AudioDevice", "Tracks Stopped Due To Missing Codec");
                    LL_PlaybackEnded(true, false);
                    LL_ClearNext();
                    LL_DelaySuspend();
                    _state.Alert(new Alert(AlertType.Error, "Transport", "playback_error_missing_codec", null, _zoneid, false));
                    OnPlayFeedback(LL_PlayFeedback.StoppedEndOfMediaUnnatural);
                    break;

                case PlayFeedbackType.SuspendedDueMemoryPressure:
                    OnPlayFeedback(LL_PlayFeedback.SuspendedFromMemoryPressure);
                    break;

                case PlayFeedbackType.StoppedLostEndpoint:
                    Log.WriteWarning("Track Stopped Due to LostEndpoint");
                    Eldelin.Stats.ReportEvent("AudioDevice", "Tracks Stopped Due To LostEndpoint");
                    LL_PlaybackEnded(true, false);
                    LL_ClearNext();
                    LL_DelaySuspend();
                    OnPlayFeedback(LL_PlayFeedback.Stopped);
                    _state.Alert(new Alert(AlertType.Error, "Transport", EndpointLostReason.AlertTextKey(fb.Reason), null, _zoneid, false));
                    break;

                case PlayFeedbackType.StoppedUser:
                    // A stop the zone did not ask for (a Cast receiver stopped from its own app):
                    // the zone stops as it does for a released endpoint.
                    LL_PlaybackEnded(false, false);
                    LL_ClearNext();
                    LL_DelaySuspend();
                    OnPlayFeedback(LL_PlayFeedback.Stopped);
                    break;

                // With a channel playing, a released endpoint keeps the next slot and reports a
                // natural end. Otherwise it is handled like a user stop.
                case PlayFeedbackType.StoppedEndpointReleased:
                    Eldelin.Stats.ReportEvent("AudioDevice", "Tracks Stopped Due To Endpoint Released");
                    _state.Alert(new Alert(AlertType.Info, "Transport", EndpointLostReason.AlertTextKey(fb.Reason), null, _zoneid, false));
                    if(_ll_channelplayer != null)
                    {
                        Log.WriteInfo("Endpoint released ({0}); stopping channel cleanly", fb.Reason);
                        LL_PlaybackEnded(false, false);
                        LL_DelaySuspend();
                        OnPlayFeedback(LL_PlayFeedback.StoppedEndOfMediaNatural);
                    }
                    else
                    {
                        Log.WriteInfo("Endpoint released ({0}); suspending", fb.Reason);
                        LL_PlaybackEnded(false, false);
                        LL_ClearNext();
                        LL_DelaySuspend();
                        OnPlayFeedback(LL_PlayFeedback.Stopped);
                    }
                    break;

                // Device init, open and in-use failures report Stopped plus an error alert, rather
                // than an unnatural end.
                case PlayFeedbackType.StoppedDeviceInitFailed:
                    Log.WriteWarning("Track Stopped Due to DeviceInitFailed");
                    Eldelin.Stats.ReportEvent("AudioDevice", "Tracks Stopped Due To DeviceInitFailed");
                    LL_PlaybackEnded(true, false);
                    LL_ClearNext();
                    LL_DelaySuspend();
                    OnPlayFeedback(LL_PlayFeedback.Stopped);
                    _state.Alert(new Alert(AlertType.Error, "Transport", "playback_error_endpoint_device_init_failed", null, _zoneid, false));
                    break;

                case PlayFeedbackType.StoppedDeviceOpenFailed:
                    Log.WriteWarning("Track Stopped Due to DeviceOpenFailed");
                    Eldelin.Stats.ReportEvent("AudioDevice", "Tracks Stopped Due To DeviceOpenFailed");
                    LL_PlaybackEnded(true, false);
                    LL_ClearNext();
                    LL_DelaySuspend();
                    OnPlayFeedback(LL_PlayFeedback.Stopped);
                    _state.Alert(new Alert(AlertType.Error, "Transport", "playback_error_endpoint_device_open_failed", null, _zoneid, false));
                    break;

                case PlayFeedbackType.StoppedDeviceInUse:
                    Log.WriteWarning("Track Stopped Due to DeviceInUse");
                    Eldelin.Stats.ReportEvent("AudioDevice", "Tracks Stopped Due To DeviceInUse");
                    LL_PlaybackEnded(true, false);
                    LL_ClearNext();
                    LL_DelaySuspend();
                    OnPlayFeedback(LL_PlayFeedback.Stopped);
                    _state.Alert(new Alert(AlertType.Error, "Transport", "playback_error_endpoint_device_in_use", null, _zoneid, false));
                    break;

                // A failed open reports an unnatural end and alerts that the track could not
                // start.
                case PlayFeedbackType.StoppedOpenFailed:
                    Log.WriteWarning("Track Stopped Due to Error");
                    Eldelin.Stats.ReportEvent("AudioDevice", "Tracks Stopped Due To Error");
                    LL_PlaybackEnded(true, false);
                    LL_ClearNext();
                    LL_DelaySuspend();
                    OnPlayFeedback(LL_PlayFeedback.StoppedEndOfMediaUnnatural);
                    _state.Alert(new Alert(AlertType.Error, "Transport", "playback_error_track_start_failed", null, _zoneid, false));
                    break;

                case PlayFeedbackType.StoppedError:
                    Log.WriteWarning("Track Stopped Due to Error");
                    Eldelin.Stats.ReportEvent("AudioDevice", "Tracks Stopped Due To Error");
                    LL_PlaybackEnded(true, false);
                    LL_ClearNext();
                    LL_DelaySuspend();
                    OnPlayFeedback(LL_PlayFeedback.StoppedEndOfMediaUnnatural);
                    break;

                case PlayFeedbackType.StoppedLoggedOut:
                    Log.WriteWarning("Track Stopped Due to logout");
                    Eldelin.Stats.ReportEvent("AudioDevice", "Tracks Stopped Due To Logout");
                    if(_ll_current != null) _state.PlaybackManager.NotifyLoggedOut(this, _ll_current.Media, _ll_current.PlaybackInfo);
                    LL_PlaybackEnded(true, false);
                    LL_ClearNext();
                    LL_DelaySuspend();
                    OnPlayFeedback(LL_PlayFeedback.StoppedLoggedOut);
                    break;

                // Feedback types with no case here throw.
                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Reports only for TransportTrack media. The track id is left out when the content source
        /// is local, and the time runs from Loading to Playing.
        /// </summary>
        private void ReportPlaybackStartedAnalytics(IPlayable media, AudioPlaybackInfo info, double playback_start_ms)
        {
            if(media is TransportTrack tt)
            {
                var track = tt.Track;
                var props = GetAnalyticsZoneProperties();

                string props_content_source = tt.Track.ContentSource.ToString().ToLowerInvariant();
                props["content_source"] = props_content_source;

                if(props_content_source != "local")
                {
                    props["track_id"] = TinySooid.Get(track.TrackId).ToString();
                }

                props["playback_start_time_ms"] = playback_start_ms;
                EventManager.Instance.Report(new Event { Type = "core.transport.zone.playback_started", Properties = props });
            }
        }

        private void ReportPlaybackFailureAnalytics(PlayFeedback fb, IPlayable media, AudioPlaybackInfo info)
        {
            // The dictionary is built on each call and works as a filter: feedback types missing
            // from it produce no event.
            var feedbackType2string = new Dictionary<PlayFeedbackType, string>
            {
                {PlayFeedbackType.StoppedMediaTooSlow,                              "media_loading_slowly"},
                {PlayFeedbackType.StoppedMissingCodec,                         "missing_codec"},
                {PlayFeedbackType.StoppedCorruptMedia,                         "media_corrupt"},
                {PlayFeedbackType.StoppedOpenFailed,                        "open_failed"},
                {PlayFeedbackType.StoppedError,                        "other_error"},
                {PlayFeedbackType.StoppedLoggedOut,                               "logged_out"},
                {PlayFeedbackType.StoppedDeviceOpenFailed,                     "device_open_failed"},
                {PlayFeedbackType.StoppedDeviceInUse,                          "device_in_use"},
                {PlayFeedbackType.StoppedDeviceInitFailed,                     "device_init_failed"},
            };

            string playback_failure_type;
            if(media is TransportTrack tt
                && feedbackType2string.TryGetValue(fb.FeedbackType, out playback_failure_type))
            {
                var track = tt.Track;
                var props = GetAnalyticsZoneProperties();
                string props_content_source = tt.Track.ContentSource.ToString().ToLowerInvariant();
                props["playback_failure_type"] = playback_failure_type;
                props["content_source"] = props_content_source;
                if(props_content_source != "local")
                {
                    props["track_id"] = TinySooid.Get(track.TrackId).ToString();
                }
                props["reason"] = fb.Reason;
                // Each event carries the failure type, content source, reason and, for non-local
                // content, the track id.
                EventManager.Instance.Report(new Event { Type = "core.transport.zone.playback_failure:1", Properties = props });
            }
        }

        private void LL_FadeOut(double durationseconds, bool waitforend, Action cb)
        {
            Log.WriteTrace("Fading out over " + durationseconds.ToString() + " seconds starting " + (waitforend ? "at end of track" : "now"));
            // The thread is captured here so cb runs on the thread that called LL_FadeOut, not on
            // whichever thread the player uses to signal completion.
            var ct = CallingThread.Current;
            _ll_zoneplayer.FadeOut(durationseconds, waitforend, () => ct.Post(() => cb()));
        }

        internal bool LL_IsChannelPlayer(IChannelPlayer player)
        {
            // True only for the exact instance currently installed.
            return _ll_channelplayer == player;
        }

        private void LL_PlayChannel(IChannelPlayer player)
        {
            Eldelin.Stats.ReportEvent("AudioDevice", "Channels Played");
            // Bumping the sequence cancels any pending delayed suspend. The old channel player is
            // disposed and unsubscribed, and the stream and next slot are emptied before the new
            // player is installed. The subscription happens before Play, so an Ended raised during
            // Play is handled.
            _ll_delay_suspend_seq++;
            _ll_zoneplayer.Stop();
            if(_ll_channelplayer != null)
            {
                (_ll_channelplayer as IDisposable)?.Dispose();
                _ll_channelplayer.Ended -= LL_ev_channelplayer_channelended;
            }
            _ll_stream.Clear();
            _ll_next = null;
            _ll_channelplayer = player;
            _ll_channelplayer.Ended += LL_ev_channelplayer_channelended;
            _ll_channelplayer.Play(this);
        }

        private void LL_ev_channelplayer_channelended(IChannelPlayer player)
        {
            // An Ended from a player that has already been replaced is ignored. Channel state is
            // recorded and reset before the player is detached and disposed, then a natural end is
            // reported and a delayed suspend armed.
            if(player != _ll_channelplayer) return;
            Log.WriteInfo("[zone] Channel player ended");
            _MaybeRecordChannelPlay();
            _ResetChannelTrackState();
            _ll_channelplayer.Ended -= LL_ev_channelplayer_channelended;
            _ll_channelplayer       = null;
            (player as IDisposable)?.Dispose();

            OnPlayFeedback(LL_PlayFeedback.StoppedEndOfMediaNatural);
            LL_DelaySuspend();
        }

        // AUDIO INPUT NEXT GEN

        public void RegisterAudioInputSession(AudioInputSession session)
        {
            Log.WriteTrace($"register audioinput session {session}");
            // The zone is marked dirty before the session is added.
            Dirty();
            _audioinput_sessions.Add(session);
        }
        
        public void UnregisterAudioInputSession(AudioInputSession session)
        {
            Dirty();
            Log.WriteTrace($"unregister audioinput session {session}");
            _audioinput_sessions.Remove(session);
            // Removing the active session also deactivates it and stops playback.
            if(session == _audioinput_active_session)
            {
                Log.WriteTrace("stopping playback because active session was unregistered");
                DeactivateAudioInputSession();
                _Stop();
            }
        }

        public void DeactivateAudioInputSession()
        {
            if(_audioinput_active_session == null)
            {
                // ignore APPIN-11601, if there is no active session and the user spams a well known button, it is possible the transport 
                // is still in the audioinput mode. 
                return;
            }
            Dirty();
            // Playback is stopped only when the session holds a play slot.
            if(_audioinput_active_session.PlaySlot != null)
            {
                _Stop();
            }
            Log.WriteInfo($"Make AudioInput Session Inactive: {_audioinput_active_session}");
            _audioinput_active_session = null;

            // The zone mode falls back to Channel when a channel is set, and to Track otherwise.
            _zonemode = (_channel != null) ? Api.ZoneMode.Channel : Api.ZoneMode.Track;
        }
    }

}
