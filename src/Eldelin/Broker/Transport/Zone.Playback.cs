/*
 * Runs the low-level playback side of a zone: it starts, queues, seeks, pauses and stops media on
 * the zone player, and it counts how long the current media has really played. Play and add
 * requests go through LL_PlayOrAdd. That method resolves playback info, possibly asynchronously,
 * and passes it to LL_PlayHelper, which builds the current or next LL_Media and starts it on the
 * player. Position ticks from the player arrive in LL_OnSeek, which counts played seconds, spots
 * restarts and spots channel track changes. LL_PlaybackEnded and the record methods then turn
 * those seconds into play records, analytics events and scrobbles. The _ll_ fields hold this
 * shared state, including counters that let late callbacks see they have been superseded.
 */
using Base;
using Meltelio;
using Messaging;
using Zalsabex.Analytics;
using Zalsabex.Audio;
using Eldelin.Broker.Api;
using Zalsabex.Broker.Api;
using MusicDb;
using Eldelin.Broker.Music;
using Eldelin.Concurrency;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Debug = Base.Debug;


namespace Eldelin.Broker.Transport
{
    public sealed partial class Zone : SharedObject<Zone, TransportThread>, Eldelin.Broker.Api.Zone, IDisposable
    {
        #region methods

        /// <summary>
        /// Builds the properties of a track_played analytics event. It starts from the zone-level
        /// properties for the endpoint, overlays the current media's own analytics properties, then
        /// adds track identity, played time, track metadata and signal-path details. It reads
        /// _ll_current and _ll_zoneplayer, so a current media must exist when it is called.
        /// </summary>
        private Dictionary<string, PropertyValue> GetAnalyticsPropsForCurrentMedia(TrackLite track, Endpoint ep)
        {
            var props = GetAnalyticsZoneProperties(ep);

            // Per-media properties overwrite zone properties that have the same key.
            if (_ll_current.AnalyticsProps is not null)
            {
                var _ll_current_analytics_props = _ll_current.AnalyticsProps;
                foreach (var (k, v) in _ll_current_analytics_props)
                {
                    props[k] = v;
                }
            }

            // The content id is preferred for track_id unless its type is 50, in which case the
            // metadata id is used. If neither id is present, track_id keeps whatever value the
            // earlier properties gave it, or stays absent.
            if (_ll_current.PlaybackInfo.ContentSooid is not null && _ll_current.PlaybackInfo.ContentSooid.Value.Type != 50)
            {
                props["track_id"] = _ll_current.PlaybackInfo.ContentSooid.ToString();
            }
            else if (_ll_current.PlaybackInfo.MetadataSooid is not null)
            {
                props["track_id"] = _ll_current.PlaybackInfo.MetadataSooid.ToString();
            }

            // This is the accounting counter, not the playback position, so seeking forward does
            // not raise it.
            props["played_seconds"] = _ll_accountingseconds;
            props["length_seconds"] = track.LengthSeconds;
            props["track_title"] = track.Title;
            props["album_title"] = track.Album.Title;
            props["album_artist"] = track.Album.PerformedBy;
            props["genres"] = track.Album.Genres.ToList();
            props["content_source"] = track.ContentSource.ToString().ToLowerInvariant();

            props["profile_id"] = _ll_current.ProfileId.ToProfileGuid().ToString();

            // Signal-path properties are added only when the player reports a signal path.
            var signalpath = _ll_zoneplayer.SignalPath;
            if (signalpath is not null)
            {
                Base.Log.WriteInfo(signalpath.ToString());
                if (signalpath.Quality == SignalPathQuality.Inactive)
                {
                    Base.Log.WriteWarning("inactive signal path :(");
                }
                props["signal_path_quality"] = signalpath.Quality.ToString().ToLowerInvariant();

                // Only the first element that has a Source describes the file. Optional fields are
                // added only when known, so a missing key means the value is unknown.
                var s = signalpath.Elements.Where(e => e.Source is not null).Select(e => e.Source).FirstOrDefault();
                if (s is not null)
                {
                    props["file_format"] = s.Format;
                    if (s.SampleRate is not null) props["sample_rate"] = s.SampleRate;
                    if (s.BitsPerSample is not null) props["bits_per_sample"] = s.BitsPerSample;
                    if (s.Channels is not null) props["channels"] = s.Channels;
                    if (s.BitRate is not null) props["bitrate"] = s.BitRate;
                    if (s.MQASampleRate is not null) props["mqa_original_sample_rate"] = s.MQASampleRate;
                }

                // An MQB restore or preserve stage on any element marks MQA as combined with DSP.
                // The flag is only ever set to true, never to false.
                if (signalpath.Elements.Any(e => e.MQBRestore is not null || e.MQBPreserve is not null))
                {
                    props["is_mqa_combined_with_dsp"] = true;
                }

                // One MQA element can set several flags; for example, core_decoder_and_renderer
                // sets both the device-decode flag and the device-render flag. If several elements
                // of one kind carry a light state, the last one wins.
                foreach (var e in signalpath.Elements.Where(x => x.MQA is not null).Select(x => x.MQA))
                {
                    if (e.Subtype == "authentication")
                    {
                        props["is_mqa_auth_in_zalsabex"] = true;
                    }
                    if (e.Subtype == "zalsabex_core_decoder")
                    {
                        props["is_mqa_core_decode_in_zalsabex"] = true;
                    }
                    if (e.Subtype is "core_decoder" or "core_decoder_and_renderer")
                    {
                        props["is_mqa_core_decode_in_device"] = true;
                    }
                    if (e.Subtype is "renderer" or "core_decoder_and_renderer")
                    {
                        props["is_mqa_rendered_in_device"] = true;
                    }

                    // Light states from the software stages go to the zalsabex key, and light
                    // states from device stages go to the device key.
                    if (e.Subtype == "zalsabex_core_decoder" || e.Subtype == "authentication")
                    {
                        if (e.LightState is not null)
                        {
                            props["mqa_zalsabex_light_state"] = e.LightState;
                        }
                    }

                    Base.Log.WriteInfo("MQA " + e.Subtype);
                    if (e.Subtype is "core_decoder" or "renderer" or "core_decoder_and_renderer")
                    {
                        if (e.LightState is not null)
                        {
                            props["mqa_device_light_state"] = e.LightState;
                        }
                    }
                }
            }

            return props;
        }

        /// <summary>
        /// Creates or updates the play record for the current track. It acts only when the current
        /// media is a TransportTrack and no channel player is active. mark asks for a new record;
        /// without it, a new record is made only once the play threshold is crossed. Once a play is
        /// logged for the track, later calls update its seconds instead of creating another record.
        /// </summary>
        private void _MaybeRecordPlay(bool mark = false)
        {
            if (_ll_current is not null && _ll_current.Media is IPlayableTrack track)
            {
                if (track is TransportTrack transporttrack && _ll_channelplayer is null)
                {
                    // While the zone is suspended, the seconds saved at suspension are used
                    // instead of the live counter.
                    var seconds = _ll_suspended_current is not null ? _ll_suspended_accountingseconds : _ll_accountingseconds;
                    // Crossing the play threshold forces a record even when the caller did not ask
                    // for one. An unknown length counts as 0, leaving only the seconds rule.
                    if (PlayRecording.ShouldRecordPlay(_ll_current.LengthSeconds ?? 0, seconds))
                    {
                        mark = true;
                    }

                    // Without playback info, nothing is recorded or updated, and the track's
                    // accounting seconds are left alone.
                    if (_ll_current.PlaybackInfo is not null)
                    {
                        transporttrack.UpdateAccountingSeconds(seconds);
                        if (transporttrack.PlayLogged)
                        {
                            // The update is skipped when the seconds have dropped below the stored
                            // value, so a stored record never shrinks. For example, if 120 seconds
                            // are stored and the counter now reads 30 after a restart, nothing is
                            // written.
                            var storedseconds = ((Eldelin.Broker.Api.TransportTrack)transporttrack).SecondsPlayed;
                            if (seconds < storedseconds)
                            {
                                Log.WriteInfo("[zone] Skipping play record update: playId={0}, seconds={1} < recorded {2}", transporttrack.PlayId, seconds, storedseconds);
                            }
                            else
                            {
                                var time = RealTime.UtcNow;
                                Log.WriteInfo("[zone] Updating existing play record: playId={0}, seconds={1}", transporttrack.PlayId, seconds);
                                _state.Music.UpdatePlaySeconds(_zoneid, transporttrack.PlayId, seconds);
                                transporttrack.RecordPlay(time, seconds);
                            }
                        }
                        else if (mark)
                        {
                            // PlayId is the tick count of a second clock read, while Time holds
                            // the first read.
                            var playidnow = RealTime.UtcNow;
                            var play = new Play
                            {
                                PlayId = RealTime.UtcNow.Ticks,
                                ProfileId = _ll_current.ProfileId.ToProfileGuid(),
                                Seconds = seconds,
                                Time = playidnow,
                                BrokerId = _state.BrokerId,
                                MediaId = _ll_current.Media.MediaId,
                                MetadataId = _ll_current.PlaybackInfo.MetadataSooid.Get(),
                                ContentId = _ll_current.PlaybackInfo.ContentSooid.Get(),
                                LibraryId = _ll_current.PlaybackInfo.LibrarySooid.Get(),
                                FileSignature = _ll_current.PlaybackInfo.FileSignature,
                                IsFromSwim = _ll_current.IsFromSwim,
                                IsFromMix = _ll_current.IsFromMix,
                            };
                            Log.WriteInfo("[zone] Creating new play record: playId={0}, seconds={1}", play.PlayId, seconds);
                            _state.Music.RecordPlay(_zoneid, play);
                            transporttrack.SetPlayLogged(play.PlayId);
                            transporttrack.RecordPlay(playidnow, seconds);

                            // One track_played event is reported for each available endpoint. If
                            // properties were saved for that endpoint at suspension they are used;
                            // otherwise they are built fresh.
                            foreach (var ep in Endpoints)
                            {
                                if (ep.IsAvailable)
                                {
                                    var trackLite = transporttrack.Track;
                                    var analyticsprops = (_ll_suspended_props is not null && _ll_suspended_props.TryGetValue(ep, out var sp) ? sp : null) ?? GetAnalyticsPropsForCurrentMedia(trackLite, ep);
                                    EventManager.Instance.Report([new Event { Type = "core.transport.track_played:1", Properties = analyticsprops }]);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the channel track tracking so the next position tick treats the channel's
        /// now-playing item as a new track.
        /// </summary>
        private void _ResetChannelTrackState()
        {
            _ll_channel_nowplaying = null;
            _ll_channel_track_start_seconds = 0;
            if (_channel is not null)
            {
                _channel.ResetPlayState();
            }
        }

        /// <summary>
        /// Records, updates and scrobbles the play of the current track inside a channel stream. It
        /// needs a now-playing item, current media and a channel. The track's seconds are the
        /// channel's stored seconds plus the zone seconds counted since the track started. For
        /// example, 10 stored, a zone counter of 95 and a start of 80 give 25.
        /// </summary>
        private void _MaybeRecordChannelPlay(bool mark = false)
        {
            if (_ll_channel_nowplaying is null || _ll_current is null || _channel is null)
            {
                return;
            }

            var np = _ll_channel_nowplaying;
            var seconds = _channel.AccountingSeconds + (_ll_accountingseconds - _ll_channel_track_start_seconds);

            string? title = null;
            string? performer = null;
            string? album = null;
            int? trackLength = np.LengthSeconds;

            // For a library track, the performer comes from localized native text when available,
            // otherwise from the album performer; various-artists albums use the track-level
            // performers. Items without a library track fall back to the stream's text metadata.
            if (np.Track is not null)
            {
                title = np.Track.Title;
                var albumPerformer = LastFmScrobbler.GetNativeTextForScrobble(np.Track.Album.LocalizedPerformedBy)
                                    ?? np.Track.Album.PerformedBy;
                performer = np.Track.Album.IsVariousArtists
                    ? LastFmScrobbler.GetTrackLevelPerformersString(np.Track)
                    : albumPerformer;
                album = np.Track.Album.Title;
                // The now-playing length is preferred, and the track length is only the fallback.
                trackLength = trackLength ?? np.Track.LengthSeconds;
            }
            else
            {
                title = np.TrackTitle;
                performer = np.MainPerformerName;
                album = np.AlbumTitle;
            }

            // Without both a title and a performer, nothing is recorded or scrobbled, and the
            // channel's accounting seconds are not updated.
            if (string.IsNullOrEmpty(title) || string.IsNullOrEmpty(performer))
            {
                return;
            }

            // Update accounting seconds
            _channel.UpdateAccountingSeconds(seconds);

            // The subtitle is stored along with the logged play. LL_OnSeek compares it to
            // recognise the same track when the now-playing object changes.
            var subtitle = np.Subtitle ?? np.TrackTitle;
            var profileId = _ll_current.ProfileId;

            if (_channel.PlayLogged)
            {
                // No more subtitle/threshold checks — just update the DB
                Log.WriteInfo("[zone] Channel play updated: playId={0}, seconds={1}", _channel.PlayId, seconds);
                _state.Music.UpdatePlaySeconds(_zoneid, _channel.PlayId, seconds);
            }
            else
            {
                // A positive testing bit replaces the default 30-second threshold.
                var testThreshold = Bits.Get("zalsabex.broker.plays.testing_threshold_seconds").GetInt(0);
                var thresholdSeconds = testThreshold > 0 ? testThreshold : 30;
                if (seconds > thresholdSeconds)
                {
                    mark = true;
                }

                // A play is also marked once more than a third of the known length has played,
                // using integer division. For example, a length of 240 needs more than 80 seconds.
                if (trackLength is > 0 && seconds > trackLength.Value / 3)
                {
                    mark = true;
                }

                // Only items with a library track get a Play record. Text-only items can still be
                // scrobbled below.
                if (mark && np.Track is not null)
                {
                    var playIdNow = RealTime.UtcNow;
                    var play = new Play
                    {
                        PlayId = RealTime.UtcNow.Ticks,
                        ProfileId = profileId.ToProfileGuid(),
                        Seconds = seconds,
                        Time = playIdNow,
                        BrokerId = _state.BrokerId,
                        MediaId = np.Track.TrackId,
                        ContentId = np.Track.TrackId,
                        IsFromSwim = false,
                        IsFromMix = false,
                    };
                    Log.WriteInfo("[zone] Channel play recorded: playId={0}, seconds={1}, track={2} - {3}", play.PlayId, seconds, performer, title);
                    _state.Music.RecordPlay(_zoneid, play);
                    _channel.SetPlayLogged(play.PlayId, subtitle);
                }
            }

            // LastFM scrobble: independent gate
            if (!_channel.LastFmScrobbled)
            {
                var profile = _state.Accounts.GetProfile(profileId);
                if (profile is not null
                    && profile.ScrobbleRadioTracksLastFm
                    && LastFmScrobbler.NotifyChannelMediaDonePlaying(
                        _state, title, performer, album, trackLength, profile, seconds))
                {
                    _channel.SetLastFmScrobbled();
                }
            }

            // ListenBrainz scrobble: independent gate
            if (!_channel.ListenBrainzScrobbled)
            {
                var profile = _state.Accounts.GetProfile(profileId);
                if (profile is not null
                    && profile.ScrobbleRadioTracksListenBrainz
                    && ListenBrainzScrobbler.NotifyChannelMediaDonePlaying(
                        _state, title, performer, album, trackLength, profile, seconds))
                {
                    _channel.SetListenBrainzScrobbled();
                }
            }
        }

        /// <summary>
        /// Closes out the current media. It notifies the channel player, the playback manager and
        /// listeners, records plays, and then zeroes the zone's counters. natural means the media
        /// reached its end by itself.
        /// </summary>
        private void LL_PlaybackEnded(bool error, bool natural = false)
        {
            if (_ll_channelplayer is not null && _ll_current is not null)
            {
                _ll_channelplayer.NotifyFinishedPlayingMedia(this, error, _ll_accountingseconds, _ll_current.Media);
            }

            if (_ll_current is not null)
            {
                // A natural end within 5 seconds of the known length is snapped to that length, so
                // lost ticks do not lower the count. For example, a length of 200 with 197 counted
                // seconds becomes 200.
                if (_ll_current.LengthSeconds is not null && natural)
                {
                    if (Math.Abs(_ll_accountingseconds - _ll_current.LengthSeconds.Value) <= 5)
                    {
                        _ll_accountingseconds = _ll_current.LengthSeconds.Value;
                    }
                }

                var seconds = _ll_suspended_current is not null ? _ll_suspended_accountingseconds : _ll_accountingseconds;
                var maxpos = _ll_suspended_current is not null ? _ll_suspended_accountingmaxpos : _ll_accountingmaxpos;
                _state.PlaybackManager.NotifyPlaybackEnded(this, _ll_current.Media, _ll_current.ProfileId, seconds, maxpos, _ll_current.PlaybackInfo);
                OnMediaDonePlaying(_ll_current.Media, _ll_current.ProfileId, seconds);

                // A natural end asks for a record even below the threshold.
                _MaybeRecordPlay(natural);

                // Channel track play logging
                if (_ll_channelplayer is not null && _channel is not null)
                {
                    _MaybeRecordChannelPlay(natural);
                    _ll_channel_nowplaying = null;
                    _ll_channel_track_start_seconds = 0;
                }
            }

            // The counters are reset even when there is no current media.
            _ll_accountingseconds = 0;
            _ll_accountingmaxpos = 0;
        }

        /// <summary>
        /// Handles a position report in seconds from the zone player. A step of exactly one second
        /// from the last position counts as one played second, while larger jumps are treated as
        /// seeks. It also tracks the furthest position reached and detects channel track changes.
        /// </summary>
        private void LL_OnSeek(int pos)
        {
            // Negative positions are clamped to 0, and a repeated position is ignored so it is
            // never counted twice.
            pos = Math.Max(0, pos);

            if (pos == _ll_lastseekpos)
            {
                return;
            }

            // A jump of more than one second in either direction is reported to the playback
            // manager as a seek.
            if (Math.Abs(pos - _ll_lastseekpos) > 1 && _ll_current is not null)
            {
                _state.PlaybackManager.NotifyPlaybackSeek(this, _ll_current.Media, _ll_current.ProfileId, _ll_lastseekpos, pos, _ll_current.PlaybackInfo);

                // Jumping to within the first 5% of the length from a nonzero position counts as a
                // restart. The current play is recorded without forcing, and the track's play
                // state and the counters are reset. For example, with a length of 300, the restart
                // zone is positions up to 15.
                if (_ll_lastseekpos > 0)
                {
                    if (_ll_current.LengthSeconds is not null and > 0)
                    {
                        var pct = (double)pos / _ll_current.LengthSeconds.Value;
                        if (pct <= 0.05)
                        {
                            if (_ll_current.Media is TransportTrack transporttrack)
                            {
                                _MaybeRecordPlay();
                                transporttrack.ResetPlayState();
                                _ll_accountingseconds = 0;
                                _ll_accountingmaxpos = 0;
                            }
                        }
                    }
                }
            }

            // Only a +1 step adds a played second. Seeks add nothing, and a step of -1 is neither
            // counted nor reported as a seek.
            if (pos - _ll_lastseekpos == 1)
            {
                _ll_accountingseconds++;
            }

            _ll_lastseekpos = pos;
            _ll_accountingmaxpos = Math.Max(_ll_accountingmaxpos, _ll_lastseekpos);

            OnSeek(pos);

            if (_ll_channelplayer is not null && _ll_current is not null)
            {
                _ll_channelplayer.NotifySeek(pos, _ll_accountingseconds, _ll_accountingmaxpos, _ll_current.Media);

                if (_channel is not null)
                {
                    // A channel track change is detected when the NowPlaying object reference
                    // changes.
                    var nowPlaying = _channel.Channel.NowPlaying;

                    if (!ReferenceEquals(nowPlaying, _ll_channel_nowplaying))
                    {
                        var liveSubtitle = nowPlaying?.Subtitle ?? nowPlaying?.TrackTitle;

                        // If the new item's subtitle matches the one persisted with the logged
                        // play, it is the same track. The item is adopted without logging, and the
                        // reset and start notification below are skipped.
                        if (liveSubtitle is not null && liveSubtitle == _channel.NowPlayingSubtitle)
                        {
                            Log.WriteInfo("[zone] Channel track resolved to persisted '{0}'", liveSubtitle);
                            _ll_channel_nowplaying = nowPlaying;
                            return;
                        }

                        // The previous channel track is closed out before the reset. The new track
                        // then counts from the current accounting seconds.
                        _MaybeRecordChannelPlay();

                        _ll_channel_nowplaying = nowPlaying;
                        _ll_channel_track_start_seconds = _ll_accountingseconds;
                        _channel.ResetPlayState();

                        if (nowPlaying is not null)
                        {
                            OnChannelMediaStartedPlaying(nowPlaying, _ll_current.ProfileId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Seeks the current media; the player takes milliseconds, so the seconds are multiplied by
        /// 1000. The playback manager sees an interruption before the seek and a resumption after
        /// it. cb_done is always invoked, and immediately when nothing is current.
        /// </summary>
        internal void LL_Seek(int seconds, Action cb_done)
        {
            if (_ll_current is not null)
            {
                _state.PlaybackManager.NotifyPlaybackInterrupted(this, _ll_current.Media, _ll_current.ProfileId, _ll_current.PlaybackInfo);

                _ll_zoneplayer.Seek(_ll_current.TrackId, seconds * 1000, b =>
                {
                    // _ll_current is checked again because it may have been cleared before the
                    // seek completes.
                    if (_ll_current is not null)
                    {
                        _state.PlaybackManager.NotifyPlaybackResumed(this, _ll_current.Media, _ll_current.ProfileId, _ll_current.PlaybackInfo);
                    }
                    cb_done.Invoke();
                });
            }
            else
            {
                cb_done.Invoke();
            }
        }

        internal void LL_Pause(bool paused)
        {
            // If we're pausing and then un-pausing while we wait, we want to
            // cancel the suspend
            if (paused)
            {
                LL_DelaySuspend();
            }
            else
            {
                _ll_delay_suspend_seq++;
            }

            // The playback manager and listeners are notified only when the player reports Paused
            // or Resumed; any other status triggers nothing.
            _ll_zoneplayer.Pause(paused ? PauseMode.Pause : PauseMode.Resume, ps =>
            {
                switch (ps)
                {
                case PauseStatus.Paused:
                    if (_ll_current is not null)
                    {
                        _state.PlaybackManager.NotifyPlaybackInterrupted(this, _ll_current.Media, _ll_current.ProfileId, _ll_current.PlaybackInfo);
                    }

                    OnPlayFeedback(LL_PlayFeedback.Paused, false);
                    break;

                case PauseStatus.Resumed:
                    if (_ll_current is not null)
                    {
                        _state.PlaybackManager.NotifyPlaybackResumed(this, _ll_current.Media, _ll_current.ProfileId, _ll_current.PlaybackInfo);
                    }

                    OnPlayFeedback(LL_PlayFeedback.Playing, false);
                    break;
                }
            });

        }

        /// <summary>
        /// Stops playback. It first ends accounting for the current media, then bumps the play, add
        /// and suspend counters so pending callbacks see they are stale. After that it detaches any
        /// channel player, clears current and next, and stops the zone player, passing hard
        /// through.
        /// </summary>
        internal void LL_Stop(bool hard = false)
        {
            // Runs before the clearing below so the current media is still there to be recorded.
            LL_PlaybackEnded(false);

            _ll_lastplayidx++;
            _ll_lastaddidx++;
            _ll_delay_suspend_seq++;

            // If we're playing channel media, keep the ZonePlayer playing as much as possible to allow seamless streamswitching
            if (_ll_channelplayer is not null)
            {
                _ll_channelplayer.Stop();
                // The handler is removed before the reference is dropped, so Ended events from the
                // old player no longer reach the zone.
                _ll_channelplayer.Ended -= LL_ev_channelplayer_channelended;
                _ll_channelplayer = null;
            }

            LL_ClearCurrent(hard);
            LL_ClearNext();

            if (_ll_zoneplayer is not null)
            {
                _ll_zoneplayer.Stop(hard);
            }
        }

        /// <summary>
        /// Plays media with already-resolved playback info, skipping the lookup. It is passed as
        /// non-channel media, so LL_PlayHelper detaches any channel player.
        /// </summary>
        public void LL_Play(Sooid profileid, AudioPlaybackInfo info, IPlayable media, Dictionary<string, string> analyticsprops, OverridePlaybackParameters overrideparams = null)
        {
            _ll_delay_suspend_seq++;

            LL_PlayHelper(PlayMode.OverridePreloaded, profileid, info, media, true, analyticsprops, overrideparams);
        }

        /// <summary>
        /// Replaces the current media. Requests from a channel player that is not the active one
        /// are dropped; otherwise the previous media is ended and accounted before the new one is
        /// resolved.
        /// </summary>
        public void LL_Play(Sooid profileid, IPlayable p, Dictionary<string, string> analyticsprops, OverridePlaybackParameters overrideparams = null, IChannelPlayer channelplayer = null)
        {
            _ll_delay_suspend_seq++;

            if (channelplayer is not null && !ReferenceEquals(channelplayer, _ll_channelplayer))
            {
                Log.WriteWarning("zone] ignoring LL_Play for inactive channel player");
                return;
            }

            if (_ll_current is not null || _ll_channelplayer is not null)
            {
                LL_PlaybackEnded(false);
            }

            LL_PlayOrAdd(profileid, PlayMode.OverridePreloaded, p, overrideparams, channelplayer is not null, analyticsprops);
        }

        /// <summary>
        /// Queues media as the next item to preload, dropping requests from a channel player that
        /// is not the active one.
        /// </summary>
        internal void LL_Add(Sooid profileid, IPlayable p, Dictionary<string, string> analyticsprops, OverridePlaybackParameters overrideparams = null, IChannelPlayer channelplayer = null)
        {
            if (channelplayer is not null && !ReferenceEquals(channelplayer, _ll_channelplayer))
            {
                Log.WriteWarning("zone] ignoring LL_Add for inactive channel player");
                return;
            }

            if (ReferenceEquals(p, _ll_next))
            {
                return;
            }

            LL_PlayOrAdd(profileid, PlayMode.PreparePreload, p, overrideparams, channelplayer is not null, analyticsprops);
        }

        /// <summary>
        /// Delivers playback-info results in the order they were requested. Each call takes a
        /// sequence number with a null placeholder; when a result arrives, its callback is stored,
        /// then ready callbacks run from the lowest number and stop at the first one still pending.
        /// For example, if request 2 answers before request 1, it waits, and both run in order 1, 2
        /// once request 1 arrives.
        /// </summary>
        private void GetPlaybackInfo(Sooid zoneid, IPlayable p, long realmediaid, ResultCallback<AudioPlaybackInfo> cb_info)
        {
            int seq = ++_getplaybackinfo_seq;

            _getplaybackinfo_results[seq] = null;
            _state.PlaybackManager.GetPlaybackInfo(_zoneid, p, realmediaid, (result) =>
            {
                _getplaybackinfo_results[seq] = () => { cb_info(result); };
                while (_getplaybackinfo_results.Count > 0)
                {
                    int k = _getplaybackinfo_results.Keys.Min();
                    var cb = _getplaybackinfo_results.TryGetValue(k, out var v) ? v : default;
                    if (cb == null)
                    {
                        break;
                    }
                    _getplaybackinfo_results.Remove(k);
                    cb();
                }
            });
        }

        /// <summary>
        /// Routes a play or add request by media type. It takes a new index from the play or add
        /// counter first, so any earlier pending request of the same kind is superseded, even when
        /// this one is null.
        /// </summary>
        private void LL_PlayOrAdd(Sooid profileid, PlayMode mode, IPlayable p, OverridePlaybackParameters overrideparams, bool ischannelmedia, Dictionary<string, string> analyticsprops)
        {
            int lastidx =
                ((mode != PlayMode.OverridePreloaded) ?
                    ++_ll_lastaddidx :
                    ++_ll_lastplayidx);

            // A null media clears the next item, whether the request was a play or an add.
            if (p is null)
            {
                LL_ClearNext();
                return;
            }

            // Channel-type audio inputs go through a channel player; other inputs play directly
            // from their URL. For example, a start of 1000 and an end of 61000 give BaseMs 1000
            // and LengthMs 60000, and a missing value becomes -1.
            if (p is AudioInputTrack audioinputtrack)
            {
                if (audioinputtrack.Type == AudioInputTrackType.Channel)
                {
                    LL_PlayChannel(new AudioInputChannelPlayer(audioinputtrack));
                }
                else
                {
                    var info = new AudioPlaybackInfo(p.MediaId, p.LocationId, audioinputtrack.MediaUrl, null, null, null)
                    {
                        BaseMs = audioinputtrack.MediaStartMs ?? -1,
                        LengthMs = audioinputtrack.MediaEndMs is not null ? (audioinputtrack.MediaEndMs.Value - (audioinputtrack.MediaStartMs ?? 0)) : -1,
                    };
                    LL_PlayHelper(mode, profileid, info, p, false, analyticsprops, overrideparams);
                }
            }
            else if (p is IPlayableChannel channel)
            {
                LL_PlayChannel(channel.GetChannelPlayer(profileid));
            }
            else if (p is IPlayableTrack track)
            {
                if (_rrd1305_bit.GetBool(false))
                {
                    var storagename = _state?.Storage?.GetStorageBackendById(p.LocationId)?.DisplayName ?? "(unknown)";
                    Debug.WriteInfo("[RRD-1305] LL_PlayOrAdd asking GetPlaybackInfo mode={0} mediaid={1} locationid={2} storage='{3}'", mode, p.MediaId, p.LocationId, storagename);
                }

                // Playback info for tracks is resolved asynchronously. The callback compares its
                // index with the counter for its mode and does nothing if a newer request has come
                // in.
                GetPlaybackInfo(_zoneid, p, p.MediaId, (result) =>
                {
                    // if this playback request has been superseded, just bail
                    if (lastidx == ((mode == PlayMode.OverridePreloaded) ? _ll_lastplayidx : _ll_lastaddidx))
                    {
                        if (result.IsSuccess)
                        {
                            if (_rrd1305_bit.GetBool(false))
                            {
                                Debug.WriteInfo("[RRD-1305] LL_PlayOrAdd resolved mode={0} asked_mediaid={1} got_playbackmediaid={2} url={3}",
                                    mode, p.MediaId, result.Value.PlaybackMediaId, result.Value.MediaUrl);
                            }

                            LL_PlayHelper(mode, profileid, result.Value, p, ischannelmedia, analyticsprops, overrideparams);
                        }
                        else if (mode == PlayMode.OverridePreloaded)
                        {
                            CallingThread.Current.Post(() => OnPlayFeedback(LL_PlayFeedback.StoppedEndOfMediaUnnatural, false), null);
                        }
                    }
                });
            }
            else
            {
                throw new NotSupportedException("Unknown Media type: " + p);
            }
        }

        /// <summary>
        /// Creates the current or next LL_Media and starts it on the zone player. Null info reports
        /// an unnatural stop instead. Each call gets a new track id (T1, T2, and so on), which
        /// routes the player's feedback to the right state object.
        /// </summary>
        private void LL_PlayHelper(PlayMode mode, Sooid profileid, AudioPlaybackInfo info, IPlayable media, bool ischannelmedia, Dictionary<string, string> analyticsprops, OverridePlaybackParameters overrideparams)
        {
            if (info is null)
            {
                CallingThread.Current.Post(() => OnPlayFeedback(LL_PlayFeedback.StoppedEndOfMediaUnnatural, false), null);
                return;
            }

            var trackid = "T" + ++_ll_trackidgen;
            bool prefer_album_gain = overrideparams is not null && overrideparams.PreferAlbumGain;
            bool disable_crossfade = overrideparams is not null && overrideparams.DisableCrossfade;
            bool disable_volume_leveling = overrideparams is not null && overrideparams.DisableVolumeLeveling;

            LL_Media state;
            switch (mode)
            {
            case PlayMode.OverridePreloaded:
                // The old current media's handler is removed so its later feedback is ignored.
                if (_ll_current is not null)
                {
                    _ll_current.PlayFeedback -= LL_ev_playfeedback;
                }
                state = _ll_current = new LL_Media(media, info, trackid, ischannelmedia, profileid, prefer_album_gain, !disable_volume_leveling, analyticsprops);
                // Playing non-channel media detaches the channel player.
                if (!ischannelmedia && _ll_channelplayer is not null)
                {
                    _ll_channelplayer.Ended -= LL_ev_channelplayer_channelended;
                    _ll_channelplayer = null;
                }
                break;

            case PlayMode.PreparePreload:
                // If the same media is already queued as next, nothing is done, although the track
                // id counter has already advanced.
                if (_ll_next is not null && ReferenceEquals(_ll_next.Media, media))
                {
                    return;
                }

                if (_ll_next is not null)
                {
                    _ll_next.PlayFeedback -= LL_ev_playfeedback;
                }
                state = _ll_next = new LL_Media(media, info, trackid, ischannelmedia, profileid, prefer_album_gain, !disable_volume_leveling, analyticsprops);
                break;

            default:
                throw new InvalidOperationException();
            }

            // Automatic leveling chooses album-based or track-based dynamic volume from the
            // media's preference. Leveling is forced off when the override disallows it.
            var volumeLeveling = _volumeleveling;
            if (volumeLeveling == VolumeLeveling.Automatic_UnlessOverridden)
            {
                volumeLeveling = state.PreferAlbumGain ? VolumeLeveling.DynamicVolume_BasedOnAlbum : VolumeLeveling.DynamicVolume_BasedOnTrack;
            }

            if (!state.AllowVolumeLeveling)
            {
                volumeLeveling = VolumeLeveling.Off;
            }

            // Crossfade is on only when the zone's crossfade setting is nonzero and the override
            // does not disable it.
            var parms = info.GetPlayParameters(
                !disable_crossfade && _crossfade != 0,
                volumeLeveling,
                _volumeleveling_default_adjustment,
                _volumeleveling_target_level
            );

            if (overrideparams is not null)
            {
                parms = parms.Override(
                    overrideparams.BaseMs,
                    overrideparams.NoiseStartMs,
                    overrideparams.NoiseEndMs,
                    overrideparams.LengthMs,
                    overrideparams.DisableCrossfade,
                    overrideparams.StartPaused,
                    overrideparams.InitialSeekMs
                );
            }

            // The player's callback forwards feedback to the state object tagged with its track
            // id. The zone subscribes to that state's feedback right after starting it.
            _ll_zoneplayer.Play(mode, parms, media, trackid, info.MediaUrl, fb => { state.OnPlayFeedback(trackid, fb); });
            state.PlayFeedback += LL_ev_playfeedback;
        }
        #endregion
    }
}
