/*
 * Tracks how much of each playing item was actually heard, as accounting seconds plus the furthest
 * position reached, through start, suspend, seek and end. That count feeds play records, analytics
 * events and radio channel scrobbles. LL_PlaybackStarted restores or resets the counters, and
 * LL_OnSeek adds one second for each one-second position step and spots channel track changes.
 * LL_PlaybackSuspended parks the counters in the _ll_suspended_* fields, and LL_PlaybackEnded
 * hands the final values to the playback manager, _MaybeRecordPlay and _MaybeRecordChannelPlay
 * before zeroing them. Channel scrobbles run asynchronously, and a captured play generation keeps
 * late completions from touching a channel that has moved on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Analytics;
using Zalsabex.Audio;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Music;
using Zalsabex.Concurrency;
using Zalsabex.Kv;
using Zalsabex.Logging;
using Eldelin;
using Sqlite.Kv;
using Eldelin.Broker;

namespace Zalsabex.Broker.Transport
{
	public sealed partial class Zone : SharedObject<Zone, TransportThread>, Zalsabex.Broker.Api.Zone, IDisposable
	{
		/// <summary>
		/// Chooses the starting accounting values in one of three ways: restore the parked suspend
		/// counters for the same media, restore seconds persisted on the track from an earlier
		/// session, or start from zero. It then notifies the channel player, the playback manager
		/// and listeners, and settles the channel track identity.
		/// </summary>
		private void LL_PlaybackStarted()
		{
			// If returning to the same track we were playing when playback was suspended,
			// restore the accumulated accounting state and don't reset it.
			if (_ll_suspended_current != null && _ll_current != null)
			{
				// A different media id means the parked counters belong to another item, so they
				// are flushed. The live counters are left as the previous suspend or end zeroed
				// them.
				if (_ll_suspended_current.Media.MediaId != _ll_current.Media.MediaId)
				{
					LL_FlushSuspendedPlay();
				}
				else
				{
					// Clearing _ll_suspended_current matters because _MaybeRecordPlay and
					// LL_PlaybackEnded read the suspended values whenever it is non-null. Clearing
					// it switches them back to the live counters.
					_ll_accountingseconds = _ll_suspended_accountingseconds;
					_ll_accountingmaxpos = _ll_suspended_accountingmaxpos;
					_ll_suspended_accountingseconds = 0;
					_ll_suspended_accountingmaxpos = 0;
					_ll_suspended_current = null;
					_ll_suspended_props = null;
				}
			}
			else
			{
				// No suspended state. Check if the persisted track has accumulated accounting
				// from a previous session — in that case we're returning to the same track.
				var transportTrack = _ll_current?.Media as TransportTrack;
				// For example, a persisted track with AccountingSeconds 42 resumes counting at 42.
				// The max position restarts at 0 because the track does not carry it.
				if (transportTrack != null && transportTrack.AccountingSeconds > 0)
				{
					Log.WriteInfo("[zone] LL_PlaybackStarted: restoring accountingSeconds={0} from persisted track, playLogged={1}",
						transportTrack.AccountingSeconds, transportTrack.PlayLogged);
					_ll_accountingseconds = transportTrack.AccountingSeconds;
					_ll_accountingmaxpos = 0;
				}
				else
				{
					Log.WriteInfo("[zone] LL_PlaybackStarted: fresh start, no suspended or persisted state. trackId={0}",
						(_ll_current?.Media as TransportTrack)?.Track.TrackId.ToString() ?? "unknown");
					_ll_accountingseconds = 0;
					_ll_accountingmaxpos = 0;
				}
			}
			if (null != _ll_channelplayer)
			{
				_ll_channelplayer.NotifyStartedPlayingMedia();
			}
			if (_ll_current != null)
			{
				_state.PlaybackManager.NotifyPlaybackStarted(this, _ll_current.Media, _ll_current.ProfileId, _ll_current.PlaybackInfo);
			}
			if (_ll_current != null)
			{
				OnMediaStartedPlaying(_ll_current.Media, _ll_current.ProfileId);
			}
			// Identity is the subtitle, or the track title when there is no subtitle, and
			// LL_OnSeek and _MaybeRecordChannelPlay derive it the same way. Recording the
			// accounting baseline here makes a channel track's own seconds equal to accounting
			// minus this baseline.
			if (_ll_channelplayer != null && _channel != null)
			{
				var channelNowPlaying = _channel.Channel.NowPlaying;
				var nowPlayingSubtitle = channelNowPlaying?.Subtitle ?? channelNowPlaying?.TrackTitle;
				_ll_channel_nowplaying = channelNowPlaying;
				_ll_channel_track_start_seconds = _ll_accountingseconds;

				if (null != nowPlayingSubtitle &&
					nowPlayingSubtitle == _channel.NowPlayingSubtitle)
				{
					// Same track identity as persisted: a real resume. Keep the
					// accounting and the scrobbled flags, and do not re-notify Started.
					Log.WriteInfo("[zone] Channel playback resumed: '{0}', persistedSeconds={1}, lastFmScrobbled={2}",
						nowPlayingSubtitle, _channel.AccountingSeconds, _channel.LastFmScrobbled);
				}
				else if (null == nowPlayingSubtitle &&
					!string.IsNullOrEmpty(_channel.NowPlayingSubtitle))
				{
					// No track identity yet: keep the persisted state until it arrives.
					Log.WriteInfo("[zone] Channel playback started: awaiting track identity, persisted='{0}'",
						_channel.NowPlayingSubtitle);
				}
				else
				{
					// A different track, or nothing to compare against: a fresh start.
					_channel.ResetPlayState();
					Log.WriteInfo("[zone] Channel playback started: '{0}'", nowPlayingSubtitle ?? "(no metadata)");
					// Started is reported to listeners only on this fresh-start branch. A resume
					// or a pending identity does not report it again.
					if (null != channelNowPlaying && _ll_current != null)
					{
						OnChannelMediaStartedPlaying(channelNowPlaying, _ll_current.ProfileId);
					}
				}
			}
		}

		/// <summary>
		/// Parks the live counters and the current item, and writes the seconds onto the track so
		/// the persisted path in LL_PlaybackStarted can restore them later.
		/// </summary>
		private void LL_PlaybackSuspended()
		{
			// Save accounting state so resuming the same media can restore it
			// rather than starting from zero.
			_ll_suspended_accountingseconds = _ll_accountingseconds;
			_ll_suspended_accountingmaxpos = _ll_accountingmaxpos;
			_ll_suspended_current = _ll_current;
			var track = _ll_current?.Media as TransportTrack;
			if (track != null)
			{
				track.UpdateAccountingSeconds(_ll_accountingseconds);
				// Analytics properties are captured per available endpoint while _ll_current and
				// the signal path still describe this playback. played_seconds is taken before the
				// zeroing below, and _MaybeRecordPlay prefers this snapshot over recomputing.
				_ll_suspended_props = Endpoints
					.Where(x => x.IsAvailable)
					.ToDictionary(
						ep => ep,
						ep => GetAnalyticsPropsForCurrentMedia(track.Track, ep)
					);
			}
			// Zeroing stops position ticks that arrive while suspended from adding to the parked
			// total.
			_ll_accountingseconds = 0;
			_ll_accountingmaxpos = 0;
		}

		/// <summary>
		/// Builds one endpoint's event properties. It starts from zone properties, lets the
		/// per-play AnalyticsProps overwrite them, and then the track and signal-path fields
		/// overwrite both, because later assignments to the same key win. It reads _ll_current and
		/// _ll_zoneplayer without null checks, so callers must have an active item.
		/// </summary>
		Dictionary<string, PropertyValue> GetAnalyticsPropsForCurrentMedia(TrackLite track, Endpoint ep)
		{
			var props = GetAnalyticsZoneProperties(ep);
			if (_ll_current.AnalyticsProps != null)
			{
				foreach (var kv in _ll_current.AnalyticsProps)
				{
					props[kv.Key] = kv.Value;
				}
			}

			// An id of zero is treated as absent, so no track_id is written for it.
			if (track.ZalsabexTrackId != null && (long)track.ZalsabexTrackId != 0L)
			{
				props["track_id"] = TinySooid.TryGetNonEmpty(track.ZalsabexTrackId.Value)?.ToString();
			}
			if (track.Album?.ZalsabexAlbumId != null && (long)track.Album.ZalsabexAlbumId != 0L)
			{
				props["album_id"] = TinySooid.TryGetNonEmpty(track.Album.ZalsabexAlbumId.Value)?.ToString();
			}
			// This is the live counter at call time, which is why LL_PlaybackSuspended calls this
			// before it zeroes the counter.
			props["played_seconds"] = _ll_accountingseconds;
			props["length_seconds"] = track.LengthSeconds;
			props["track_title"] = track.Title;
			props["album_title"] = track.Album.Title;
			props["album_artist"] = track.Album.PerformedBy;
			props["genres"] = track.Album.Genres.ToList();
			props["content_source"] = track.ContentSource.ToString().ToLowerInvariant();
			props["profile_id"] = _ll_current.ProfileId.ToProfileGuid().ToString();
			var signalPath = _ll_zoneplayer.SignalPath;
			if (signalPath != null)
			{
				Base.Log.WriteInfo(signalPath.ToString());
				if (signalPath.Quality == SignalPathQuality.Inactive)
				{
					Base.Log.WriteWarning("inactive signal path :(");
				}
				props["signal_path_quality"] = signalPath.Quality.ToString().ToLowerInvariant();
				// Only the first element with a Source supplies the format fields, and each
				// numeric field is written only when it has a value.
				var source = signalPath.Elements.Where(x => x.Source != null).FirstOrDefault()?.Source;
				if (source != null)
				{
					props["file_format"] = source.Format;
					if (source.SampleRate.HasValue)
					{
						props["sample_rate"] = source.SampleRate.Value;
					}
					if (source.BitsPerSample.HasValue)
					{
						props["bits_per_sample"] = source.BitsPerSample.Value;
					}
					if (source.Channels.HasValue)
					{
						props["channels"] = source.Channels.Value;
					}
					if (source.BitRate.HasValue)
					{
						props["bitrate"] = source.BitRate.Value;
					}
					if (source.MQASampleRate.HasValue)
					{
						props["mqa_original_sample_rate"] = source.MQASampleRate.Value;
					}
				}
				if (signalPath.Elements.Any(x => x.MQBRestore != null || x.MQBPreserve != null))
				{
					props["is_mqa_combined_with_dsp"] = true;
				}
				// Each element sets flags by its subtype, so one path can set several flags. When
				// several elements carry a light state, the last one seen wins for each key.
				foreach (var element in signalPath.Elements.Where(x => x.MQA != null).Select(x => x.MQA))
				{
					if (element.Subtype == "authentication")
					{
						props["is_mqa_auth_in_zalsabex"] = true;
					}
					if (element.Subtype == "zalsabex_core_decoder")
					{
						props["is_mqa_core_decode_in_zalsabex"] = true;
					}
					if (element.Subtype == "core_decoder" || element.Subtype == "core_decoder_and_renderer")
					{
						props["is_mqa_core_decode_in_device"] = true;
					}
					if (element.Subtype == "renderer" || element.Subtype == "core_decoder_and_renderer")
					{
						props["is_mqa_rendered_in_device"] = true;
					}
					if (element.Subtype == "zalsabex_core_decoder" || element.Subtype == "authentication")
					{
						if (element.LightState != null)
						{
							props["mqa_zalsabex_light_state"] = element.LightState;
						}
					}
					Base.Log.WriteInfo("MQA " + element.Subtype);
					if (element.Subtype == "core_decoder" || element.Subtype == "renderer" || element.Subtype == "core_decoder_and_renderer")
					{
						if (element.LightState != null)
						{
							props["mqa_device_light_state"] = element.LightState;
						}
					}
				}
			}

			return props;
		}


		/// <summary>
		/// Writes or updates the play record for a non-channel TransportTrack. It uses the parked
		/// seconds while suspended and the live ones otherwise. A play is created once the
		/// threshold or the caller's mark says so, and later calls only raise its seconds.
		/// </summary>
		private void _MaybeRecordPlay(bool mark = false)
		{
			if (_ll_current != null && _ll_current.Media is IPlayableTrack)
			{
				var track = _ll_current.Media as TransportTrack;

				if (track != null)
				{
					if (_ll_channelplayer == null)
					{
						int secondsPlayed = _ll_suspended_current != null ? _ll_suspended_accountingseconds : _ll_accountingseconds;
						if (_ll_current.ListenAlreadyRecorded)
						{
							// The listen has already been recorded as played.
							Log.WriteInfo("[zone] Skipping play record: the listen is over and recorded, trackid={0}, seconds={1}", _ll_current.TrackId, secondsPlayed);
							return;
						}
						// This can only force mark to true. A caller passing true, as a natural
						// end does, records even below the threshold.
						if (PlayRecording.ShouldRecordPlay(_ll_current.LengthSeconds ?? 0, secondsPlayed))
						{
							mark = true;
						}
						var info = _ll_current.PlaybackInfo;
						if (info != null)
						{
							track.UpdateAccountingSeconds(secondsPlayed);
							// An already logged play is updated in place rather than duplicated.
							// Lower counts are skipped so the stored seconds never shrink: if 120
							// are recorded and 90 are counted now, nothing is written.
							if (track.PlayLogged)
							{
								int prevRecordedSeconds = ((Zalsabex.Broker.Api.TransportTrack)track).SecondsPlayed;
								if (secondsPlayed < prevRecordedSeconds)
								{
									Log.WriteInfo("[zone] Skipping play record update: playId={0}, seconds={1} < recorded {2}",
										track.PlayId, secondsPlayed, prevRecordedSeconds);
									return;
								}
								DateTime t = RealTime.UtcNow;
								Log.WriteInfo("[zone] Updating existing play record: playId={0}, seconds={1}", track.PlayId, secondsPlayed);
								_state.Music.UpdatePlaySeconds(_zoneid, track.PlayId, secondsPlayed);
								track.RecordPlay(t, secondsPlayed);
							}
							else if (mark)
							{
								var t = RealTime.UtcNow;
								// The play id comes from the current UTC ticks, and SetPlayLogged
								// stores it so later calls take the update branch.
								var play = new Zalsabex.Broker.Music.Play
								{
									PlayId = RealTime.UtcNow.Ticks,
									ProfileId = _ll_current.ProfileId.ToProfileGuid(),
									Seconds = secondsPlayed,
									Time = t,
									BrokerId = _state.BrokerId,
									MediaId = _ll_current.Media.MediaId,
									MetadataId = TinySooid.Get(info.MetadataSooid),
									ContentId = TinySooid.Get(info.ContentSooid),
									LibraryId = TinySooid.Get(info.LibrarySooid),
									FileSignature = info.FileSignature,
									IsFromSwim = _ll_current.IsFromSwim,
									IsFromMix = _ll_current.IsFromMix
								};
								Log.WriteInfo("[zone] Creating new play record: playId={0}, seconds={1}", play.PlayId, secondsPlayed);
								_state.Music.RecordPlay(_zoneid, play);
								track.SetPlayLogged(play.PlayId);
								track.RecordPlay(t, secondsPlayed);

								// One track_played event goes to each available endpoint. The
								// suspend snapshot is used when it has an entry for that endpoint,
								// otherwise the properties are built now.
								foreach (var ep in Endpoints)
								{
									if (ep.IsAvailable)
									{
										var trackMetadata = track.Track;
										Dictionary<string, PropertyValue> props = null;
										if (_ll_suspended_props != null && _ll_suspended_props.TryGetValue(ep, out var cachedProps))
										{
											props = cachedProps;
										}
										if (props == null)
										{
											props = GetAnalyticsPropsForCurrentMedia(trackMetadata, ep);
										}
										Zalsabex.Analytics.EventManager.Instance.Report(
											new Zalsabex.Analytics.Event
											{
												Type = "core.transport.track_played:1",
												Properties = props
											}
										);
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Clears the channel track being followed and its baseline, and resets the channel's
		/// persisted play state.
		/// </summary>
		void _ResetChannelTrackState()
		{
			_ll_channel_nowplaying = null;
			_ll_channel_track_start_seconds = 0;
			if (_channel != null)
			{
				_channel.ResetPlayState();
			}
		}

		/// <summary>
		/// Scrobbles the channel track that just finished, to each service the profile enables. It
		/// does nothing without a followed track, current item or channel, or when the title or
		/// artist is empty.
		/// </summary>
		void _MaybeRecordChannelPlay()
		{
			var prev = _ll_channel_nowplaying;
			if (null == prev || null == _ll_current || null == _channel)
			{
				return;
			}

			// Persisted seconds plus seconds counted since this track began. For example, 30
			// persisted with accounting at 200 and a baseline of 150 gives 80.
			var seconds = _channel.AccountingSeconds + (_ll_accountingseconds - _ll_channel_track_start_seconds);

			string title;
			string artist;
			string album;
			int? length = prev.LengthSeconds;
			if (null != prev.Track)
			{
				title = prev.Track.Title;
				// Various-artists albums use the track-level performers, and other albums use the
				// album performer, preferring native text when there is any.
				var albumperf = LastFmScrobbler.GetNativeTextForScrobble(prev.Track.Album.LocalizedPerformedBy) ?? prev.Track.Album.PerformedBy;
				artist = prev.Track.Album.IsVariousArtists
					? LastFmScrobbler.GetTrackLevelPerformersString(prev.Track)
					: albumperf;
				album = prev.Track.Album.Title;
				length = length ?? prev.Track.LengthSeconds;
			}
			else
			{
				title = prev.TrackTitle;
				artist = prev.MainPerformerName;
				album = prev.AlbumTitle;
			}

			if (string.IsNullOrEmpty(title) || string.IsNullOrEmpty(artist))
			{
				// Not enough metadata to scrobble.
				return;
			}

			// Seconds and identity are stored on the channel so a resume after restart can match
			// the track and continue its count.
			_channel.UpdateAccountingSeconds(seconds);

			var identity = prev.Subtitle ?? prev.TrackTitle;
			if (_channel.NowPlayingSubtitle != identity)
			{
				_channel.SetNowPlayingSubtitle(identity);
			}
			var scrobbleprofile = _state.Accounts.GetProfile(_ll_current.ProfileId);
			if (scrobbleprofile != null)
			{
				var ch = _channel;
				// The generation is captured before submitting so the completion callbacks can
				// tell whether the channel started another play meanwhile.
				var gen = ch.PlayGeneration;
				if (scrobbleprofile.ScrobbleRadioTracksLastFm && !ch.LastFmSubmitting)
				{
					// Tentatively claim the slot (closes the multi-fire gap
					// even when a previous scrobbler call is still in flight).
					// This blocks re-submission only — lastFmScrobbled is set
					// solely on success, so the track can be re-scrobbled if
					// this send fails.
					ch.SetLastFmSubmitting(true);
					var submission = ApplyDonePlayingScrobble(
						ScrobbleLastFmChannel,
						ch.LastFmScrobbled,
						() => LastFmScrobbler.NotifyChannelMediaDonePlaying(
							_state, title, artist, album, length, scrobbleprofile, seconds),
						() => _MarkChannelScrobbled(ScrobbleLastFmChannel, ch, gen,
							c => c.SetLastFmScrobbled()));
					// The task is not awaited here. EndChannelScrobble logs any fault and releases
					// the submitting flag once the send finishes.
					_ = Zone.EndChannelScrobble(ScrobbleLastFmChannel, ch, gen, submission,
						c => c.SetLastFmSubmitting(false));
				}
				if (scrobbleprofile.ScrobbleRadioTracksListenBrainz && !ch.ListenBrainzSubmitting)
				{
					ch.SetListenBrainzSubmitting(true);
					var submission = ApplyDonePlayingScrobble(
						ScrobbleListenBrainzChannel,
						ch.ListenBrainzScrobbled,
						() => ListenBrainzScrobbler.NotifyChannelMediaDonePlaying(
							_state, title, artist, album, length, scrobbleprofile, seconds),
						() => _MarkChannelScrobbled(ScrobbleListenBrainzChannel, ch, gen,
							c => c.SetListenBrainzScrobbled()));
					_ = Zone.EndChannelScrobble(ScrobbleListenBrainzChannel, ch, gen, submission,
						c => c.SetListenBrainzSubmitting(false));
				}
			}
		}

		// Awaits a done-playing submission, logging any fault, and releases the
		// submitting slot if the channel is still on the same play generation.
		internal static async System.Threading.Tasks.Task EndChannelScrobble(
			string service, TransportChannel ch, int generation,
			System.Threading.Tasks.Task submission, Action<TransportChannel> clearSubmitting)
		{
			
			try
			{
				await submission;
			}
			catch (System.Exception e)
			{
				Base.Log.WriteException($"[scrobble] {service} done-playing submission faulted past the seam", e);
			}
			finally
			{
				// When the generation has changed, the flag is not cleared here, so it stays as
				// the newer play has it.
				if (ch.PlayGeneration == generation)
				{
					clearSubmitting(ch);
				}
			}
			
		}

		void _MarkChannelScrobbled(string service, TransportChannel ch, int generation, Action<TransportChannel> mark)
		{
			// Passing the zone's current _channel means a channel replaced during the round trip
			// is not marked.
			var marked = MarkChannelScrobbled(_channel, ch, generation, mark);
			NoteScrobbleMarkOnTornDownZone(service, marked, IsDisposed);
			if (marked)
			{
				// Reached after an async provider round trip; without this the next save
				// persists the pre-submission flag and the completion is re-played after a restart.
				Dirty();
			}
		}

		// Marks only if the channel is still the current one (by reference)
		// and on the same play generation.
		internal static bool MarkChannelScrobbled(TransportChannel current, TransportChannel ch, int generation, Action<TransportChannel> mark)
		{
			// A null channel, a different channel object or a newer generation all refuse the
			// mark, and the caller gets false.
			if (ch == null || !ReferenceEquals(current, ch) || ch.PlayGeneration != generation)
			{
				return false;
			}
			mark(ch);
			return true;
		}

		/// <summary>
		/// Reports the end with final counters, records the play and any channel scrobble, and
		/// zeroes the live counters. Both a stop and the start of a replacement item come through
		/// here.
		/// </summary>
		void LL_PlaybackEnded(bool error, bool natural = false)
		{
			if (_ll_channelplayer != null && _ll_current != null)
			{
				_ll_channelplayer.NotifyFinishedPlayingMedia(this, error, _ll_accountingseconds, _ll_current.Media);
			}
			if (_ll_current != null)
			{
				if (natural && _ll_current.LengthSeconds != null)
				{
					// A natural end within five seconds of the length counts as complete. For
					// example, 236 counted for a length of 240 becomes 240.
					if (Math.Abs(_ll_accountingseconds - _ll_current.LengthSeconds.Value) <= 5)
					{
						_ll_accountingseconds = _ll_current.LengthSeconds.Value;
					}
				}
				// Use the suspended values if playback was suspended.
				int finalSeconds = _ll_suspended_current != null ? _ll_suspended_accountingseconds : _ll_accountingseconds;
				int finalMaxPos = _ll_suspended_current != null ? _ll_suspended_accountingmaxpos : _ll_accountingmaxpos;
				_state.PlaybackManager.NotifyPlaybackEnded(this, _ll_current.Media, _ll_current.ProfileId, finalSeconds, finalMaxPos, _ll_current.PlaybackInfo);
				OnMediaDonePlaying(_ll_current.Media, _ll_current.ProfileId, finalSeconds);
				// Passing natural as mark records a naturally finished item even below the play
				// threshold.
				_MaybeRecordPlay(natural);
				if (null != _ll_channelplayer && _channel != null)
				{
					_MaybeRecordChannelPlay();
					// Clearing the followed channel track after scrobbling keeps a later end or
					// seek from scrobbling it twice.
					_ll_channel_nowplaying = null;
					_ll_channel_track_start_seconds = 0;
				}

				if (!natural)
				{
					LL_MaybeStopStreamingWaveform(_ll_current);
				}
			}
			_ll_accountingseconds = 0;
			_ll_accountingmaxpos = 0;
		}

		/// <summary>
		/// Runs for each reported position. Only exact one-second forward steps add to the
		/// accounting, while larger jumps count as seeks and may restart the play. On channels, a
		/// change in the now-playing object marks a track boundary.
		/// </summary>
		void LL_OnSeek(int pos, bool publish = true)
		{
			// Negative positions are clamped to 0, and a repeated position returns early so it
			// neither counts nor republishes.
			pos = Math.Max(0, pos);
			if (pos == _ll_lastseekpos)
			{
				return;
			}

			// A genuine seek (pos jump > 1).
			if (Math.Abs(pos - _ll_lastseekpos) > 1 && _ll_current != null)
			{
				_state.PlaybackManager.NotifyPlaybackSeek(this, _ll_current.Media, _ll_current.ProfileId, _ll_lastseekpos, pos, _ll_current.PlaybackInfo);
				// The check on a previous position above 0 keeps the first jump from the start
				// from being taken as a replay.
				if (_ll_lastseekpos > 0)
				{
					// If seeked back to within 5% of the beginning, treat as a re-play: record
					// the in-progress play (if any) and reset accounting.
					if (_ll_current.LengthSeconds != null && _ll_current.LengthSeconds.Value > 0)
					{
						// For example, with a length of 300, seeking to 10 gives 0.033 and
						// restarts the play, while seeking to 20 gives 0.067 and does not.
						if ((double)pos / (double)_ll_current.LengthSeconds.Value <= 0.05)
						{
							var transportTrack = _ll_current.Media as TransportTrack;
							if (transportTrack != null)
							{
								_MaybeRecordPlay();
								transportTrack.ResetPlayState();
								_ll_accountingseconds = 0;
								_ll_accountingmaxpos = 0;
							}
						}
					}
				}
			}

			// Seeks and backward moves add nothing, so accounting reflects audio actually heard
			// rather than the position.
			if (pos - _ll_lastseekpos == 1)
			{
				_ll_accountingseconds += 1;
			}
			_ll_lastseekpos = pos;
			_ll_accountingmaxpos = Math.Max(_ll_accountingmaxpos, _ll_lastseekpos);
			OnSeek(pos, publish);

			if (_ll_channelplayer != null && _ll_current != null)
			{
				_ll_channelplayer.NotifySeek(pos, _ll_accountingseconds, _ll_accountingmaxpos, _ll_current.Media);

				if (null != _channel)
				{
					var nowplaying = _channel.Channel.NowPlaying;
					// A different now-playing object is the signal that the channel may have moved
					// on. The identity check then tells a persisted track resolving apart from a
					// genuinely new one.
					if (!object.ReferenceEquals(nowplaying, _ll_channel_nowplaying))
					{
						var currentSubtitle = nowplaying?.Subtitle ?? nowplaying?.TrackTitle;

						if (null != currentSubtitle && currentSubtitle == _channel.NowPlayingSubtitle)
						{
							// The persisted track's identity has resolved.
							Log.WriteInfo("[zone] Channel track resolved to persisted '{0}'", currentSubtitle);
							_ll_channel_nowplaying = nowplaying;
						}
						else
						{
							// A new track: record the previous one, then reset for the next.
							_MaybeRecordChannelPlay();
							_ll_channel_nowplaying = nowplaying;
							// The new track's seconds count from here, so its total is accounting
							// minus this baseline.
							_ll_channel_track_start_seconds = _ll_accountingseconds;
							_channel.ResetPlayState();
							if (null != nowplaying)
							{
								OnChannelMediaStartedPlaying(nowplaying, _ll_current.ProfileId);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Seeks by converting seconds to milliseconds, reporting an interruption before and a
		/// resume after. cb_done runs whether or not there is a current item.
		/// </summary>
		internal void LL_Seek(int seconds, Action cb_done)
		{
			if (_ll_current != null)
			{
				_state.PlaybackManager.NotifyPlaybackInterrupted(this, _ll_current.Media, _ll_current.ProfileId, _ll_current.PlaybackInfo);

				_ll_zoneplayer.Seek(_ll_current.TrackId, seconds * 1000, (Action<bool>)(b =>
				{
					if (_ll_current != null)
					{
						_state.PlaybackManager.NotifyPlaybackResumed(this, _ll_current.Media, _ll_current.ProfileId, _ll_current.PlaybackInfo);
					}
					cb_done();
				}));
			}
			else
			{
				cb_done();
			}
		}

		internal void LL_Pause(bool paused)
		{
			// On pause, hold the audio pipe open a few seconds before suspending.
			// On resume, drop the pending suspend.
			if (paused)
			{
				// The delay falls back to 5000 ms when the player is not a ZonePlayerBase or gives
				// no value.
				LL_DelaySuspend(((_ll_zoneplayer as ZonePlayerBase)?.PausedReleaseDelayMs) ?? 5000);
			}
			else
			{
				// Bumping the sequence makes the pending delayed suspend stale, so the suspend is
				// dropped.
				_ll_delay_suspend_seq++;
			}
			_ll_zoneplayer.Pause(paused ? PauseMode.Pause : PauseMode.Unpause, ps =>
			{
				switch (ps)
				{
					case PauseStatus.Pause:
						if (_ll_current != null)
						{
							_state.PlaybackManager.NotifyPlaybackInterrupted(this, _ll_current.Media, _ll_current.ProfileId, _ll_current.PlaybackInfo);
						}
						OnPlayFeedback(LL_PlayFeedback.Paused);
						break;
					case PauseStatus.Unpause:
						if (_ll_current != null)
						{
							_state.PlaybackManager.NotifyPlaybackResumed(this, _ll_current.Media, _ll_current.ProfileId, _ll_current.PlaybackInfo);
						}
						OnPlayFeedback(LL_PlayFeedback.Playing);
						break;
				}
			});
		}

		/// <summary>
		/// Ends playback first so the accounting is reported while the current item still exists.
		/// It then bumps the sequences, detaches the channel player and clears the items before
		/// stopping the player.
		/// </summary>
		internal void LL_Stop(bool hard = false)
		{
			LL_PlaybackEnded(false);
			_ll_lastplayidx++;
			_ll_lastaddidx++;
			_ll_delay_suspend_seq++;

			if (_ll_channelplayer != null)
			{
				_ll_channelplayer.Stop();
				_ll_channelplayer.Ended -= LL_ev_channelplayer_channelended;
				_ll_channelplayer = null;
			}

			LL_ClearCurrent(hard);
			LL_ClearNext();

			if (_ll_zoneplayer != null)
			{
				_ll_zoneplayer.Stop(hard);
			}
		}

		public void LL_Play(Sooid profileid, AudioPlaybackInfo info, IPlayable media, Dictionary<string, string> analyticsprops, OverridePlaybackParameters overrideparams = null)
		{
			_ll_delay_suspend_seq++;
			LL_PlayHelper(PlayMode.Play, profileid, info, media, true, analyticsprops, overrideparams);
		}

		public void LL_Play(Sooid profileid, IPlayable p, Dictionary<string, string> analyticsprops, OverridePlaybackParameters overrideparams = null, IChannelPlayer channelplayer = null)
		{
			_ll_delay_suspend_seq++;
			// A call from a channel player that is no longer the active one is dropped, so a
			// replaced player cannot restart playback.
			if (channelplayer != null && !ReferenceEquals(channelplayer, _ll_channelplayer))
			{
				Log.WriteWarning("zone] ignoring LL_Play for inactive channel player");
				return;
			}

			// Any current playback is ended before replacing it, so its play and scrobble are
			// recorded with the old counters.
			if (_ll_current != null || _ll_channelplayer != null)
			{
				LL_PlaybackEnded(false);
			}

			LL_PlayOrAdd(profileid, PlayMode.Play, p, overrideparams, (channelplayer != null), analyticsprops);
		}

		internal void LL_Add(Sooid profileid, IPlayable p, Dictionary<string, string> analyticsprops, OverridePlaybackParameters overrideparams = null, IChannelPlayer channelplayer = null)
		{
			if (channelplayer != null && !ReferenceEquals(channelplayer, _ll_channelplayer))
			{
				Log.WriteWarning("zone] ignoring LL_Add for inactive channel player");
				return;
			}

			// Ignore duplicate add calls for the media already queued as next.
			if (p == _ll_next)
			{
				return;
			}

			LL_PlayOrAdd(profileid, PlayMode.Queue, p, overrideparams, (channelplayer != null), analyticsprops);
		}
	}
}
