/*
 * Implements the Broker.Api.Zone interface on top of a shared zone object. Property getters read
 * fields through Read, and commands wrap the matching underscore method in a lambda handed to
 * Post. Commands with callbacks send their results back through the posted client context. Dispose
 * detaches endpoints and tears down the low-level player, swim, database, queue and audio-input
 * sessions before a final Changed event. The rest reports playback.completed analytics and drives
 * the low-level player: it refreshes analysis data, rebuilds the ZonePlayer when endpoints come
 * and go, and clears or flushes current, next and suspended media.
 */
using System;
using Eldelin;
using Zalsabex;
using Zalsabex.Concurrency;
using Eldelin;
using ResultCallback = System.Action<Base.Result>;
using Zalsabex.Analytics;
using System.Linq;
using System.Collections.Generic;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.BitsManagement;
using Sooid = System.Sooid;
using Zalsabex.Audio;
using Zalsabex;
using Zalsabex.Logging;
using System.Runtime.CompilerServices;
using Eldelin.Broker;
using VolumeLeveling = Zalsabex.Broker.Api.VolumeLeveling;
using ChannelMedia = Eldelin.Broker.ChannelMedia;

namespace Zalsabex.Broker.Transport {
	public sealed partial class Zone : SharedObject<Zalsabex.Broker.Transport.Zone,TransportThread>, Broker.Api.Zone, IDisposable {
		int? Broker.Api.Zone.SeekPosition
		    => Read((self) => self._seekposition);

		DataList<int> Broker.Api.Zone.WaveformData
		    => Read((self) => self._waveform);

		bool Broker.Api.Zone.IsPreviousAllowed
		    => Read((self) => self._apiispreviousallowed);

		bool Broker.Api.Zone.IsNextAllowed
		    => Read((self) => self._apiisnextallowed);

		bool Broker.Api.Zone.IsSeekAllowed
		    => Read((self) => self._apiisseekallowed);

		bool Broker.Api.Zone.IsSkipAllowed
		    => Read((self) => self._apiisskipallowed);

		bool Broker.Api.Zone.IsPauseAllowed
		    => Read((self) => self._apiispauseallowed);

		bool Broker.Api.Zone.IsPlayAllowed
		    => Read((self) => self._apiisplayallowed);

		System.Guid? Broker.Api.Zone.PrivateToMachineId
		    => Read(self => _private_to_machine_id);

		Broker.Api.Queue Broker.Api.Zone.Queue
			=> _queue;

		Broker.Api.Swim Broker.Api.Zone.Swim
			=> _swim;

		Broker.Api.TransportItem Broker.Api.Zone.NowPlaying
			=> Read((self) => self._apinowplaying);

		Broker.Api.ChannelMedia Broker.Api.Zone.Channel
			=> Read((self) => self._channel?.Channel);

		Zalsabex.Broker.Api.AudioInputMedia Broker.Api.Zone.AudioInput
		    => Read((self) => self._audioinput_active_session?.PlaySlot);

		bool Broker.Api.Zone.AutoSwim
			=> Read((self) => self._autoswim);

		LoopMode Broker.Api.Zone.Loop
			=> Read((self) => self._loop);

		bool Broker.Api.Zone.Shuffle
		    => Read((self) => self._shuffle);

		void Broker.Api.Zone.SetAutoSwim(bool autoswim) {
			Post((clientcx) => _SetAutoSwim(autoswim));
		}

		void Broker.Api.Zone.SetLoop(Broker.Api.LoopMode loop) {
			Post((clientcx) => _SetLoop(loop));
		}

		void Broker.Api.Zone.SetShuffle(bool shuffle) {
			Post((clientcx) => _SetShuffle(shuffle));
		}

		void Broker.Api.Zone.Clear(string mode) {
			Post(() => _Clear(mode));
		}

		void Broker.Api.Zone.RemoveAll() {
			Post(() => _RemoveAll());
		}

		void Broker.Api.Zone.Undo() {
			Post(() => _Undo());
		}

		void Broker.Api.Zone.Play() {
			Post(() => _Play());
		}

		void Broker.Api.Zone.PlayPause() {
			Post(() => _PlayPause());
		}

		void Broker.Api.Zone.Pause() {
			Post(() => _Pause());
		}

		void Broker.Api.Zone.Suspend() {
			Post(() => _Suspend(true));
		}

		void Broker.Api.Zone.Unpause() {
			Post(() => _Unpause());
		}

		void Broker.Api.Zone.Stop() {
			Post(() => _Stop(true));
		}

		void Broker.Api.Zone.Next() {
			Post(() => _Next());
		}

		void Broker.Api.Zone.Skip() {
			// Skip and Next run the same _Next, so they behave the same way.
			Post(() => _Next());
		}

		void Broker.Api.Zone.Previous() {
			Post(() => _Previous());
		}

		void Broker.Api.Zone.SetName(string name) {
			Post(() => _SetName(name));
		}

		void Broker.Api.Zone.SetCrossFade(int crossfade) {
			Post(() => _SetCrossFade(crossfade));
		}

		void Broker.Api.Zone.SetVolumeLeveling(VolumeLeveling l) {
			Post(() => _SetVolumeLeveling(l));
		}

		void Broker.Api.Zone.SetVolumeLevelingDefaultAdjustment(double d) {
			Post(() => _SetVolumeLevelingDefaultAdjustment(d));
		}

		void Broker.Api.Zone.SetVolumeLevelingTargetLevel(double d) {
			Post(() => _SetVolumeLevelingTargetLevel(d));
		}

		bool Broker.Api.Zone.IsSleepTimerEnabled
		    => Read(self => self._is_sleep_timer_enabled && (!self._sleep_timer_expiration.HasValue || self._sleep_timer_expiration.Value > DateTime.UtcNow));

		int Broker.Api.Zone.SleepTimerDurationMinutes
		    => Read(self => (int)self._sleep_timer_duration_minutes);

		DateTime? Broker.Api.Zone.SleepTimerExpiration
		    => Read(self => self._sleep_timer_expiration);

		bool Broker.Api.Zone.SleepTimerPendingAtTrackEnd
		     => Read(self => self._SleepIsPendingAtTrackEnd);

		void Broker.Api.Zone.SetSleepTimer(bool? is_enabled, int? duration_minutes, Base.ResultCallback cb_result)
		{
			// Success is reported as soon as _SetSleepTimer returns, and it is posted to the
			// caller's client context rather than invoked directly.
			Post(clientcx =>
			{
				_SetSleepTimer(is_enabled, duration_minutes);
				clientcx.Post(()=>cb_result(Status.Success));
			});
		}

		void Broker.Api.Zone.SetIconKey(string key, Base.ResultCallback cb_result)
		{
			Post(clientcx =>
			{
				_SetIconKey(key);
				clientcx.Post(()=>cb_result(Status.Success));
			});
		}

		public void PlayChannel(Sooid profileid, Broker.Api.PlayParameters parameters, ChannelMedia items) {
			Post(() => _PlayChannel(profileid, parameters, items));
		}

		void Broker.Api.Zone.SeekRelative(int seconds, Base.ResultCallback cb_done)
		{
			// The result from _SeekRelative is forwarded through the client context; a null
			// cb_done simply drops the result.
			Post(clientcx =>
			{
				_SeekRelative(seconds, (result)=>
				{
					clientcx.Post(() =>
					{
						if (cb_done != null)
							cb_done(result);
					});
				});
			});
		}

		void Broker.Api.Zone.Seek(int seconds, Base.ResultCallback cb_done)
		{
			Post(clientcx =>
			{
				_Seek(seconds, (result)=>
				{
					clientcx.Post(() =>
					{
						if (cb_done != null)
							cb_done(result);
					});
				});
			});
		}

		/// <summary>
		/// Handlers are stored under the ChangedEvent key by the base class rather than in a field,
		/// and OnChanged raises them.
		/// </summary>
		event Action<Broker.Api.Zone> Broker.Api.Zone.Changed
		{
			add { AddHandler(ChangedEvent, value); }
			remove { RemoveHandler(ChangedEvent, value); }
		}

		void OnChanged()
		{
			// WriteBarrier runs before any handler sees this zone.
			WriteBarrier();
			FireEvent(ChangedEvent, h => h(this));
		}

		internal bool IsDisposed {
			get { return _isdisposed; }
		}

		public void Dispose() {
			// A second Dispose returns at once, so teardown runs only once.
			if (_isdisposed)
				return;

			// Remove immediately to avoid Changed events
			WriteBarrier();
			_isdisposed = true;

			// Exceptions from _Stop are swallowed so the endpoint, player and session teardown
			// below still runs.
			try	{ _Stop (false); } catch { }

			// Eliminate our endpoints
			if (_endpoints != null)
			{
				// Each endpoint loses all four handlers and its zone link, so later endpoint
				// events cannot reach this disposed zone.
				foreach (var ep in _endpoints) {
					ep.Changed -= ev_endpoint_changed;
					ep.TransportControl -= ev_endpoint_transportcontrol;
					ep.TransportSeek -= ev_endpoint_transportseek;
					ep.LostCurrentSource -= ev_endpoint_lostcurrentsource;
					ep.SetZone(null);
				}
				_endpoints?.Clear ();
				// The API view gets the shared empty list, so readers after disposal see no
				// endpoints instead of stale ones.
				_apiendpoints = EmptyDataList<Broker.Api.Endpoint>.Instance;
			}

			_state.IsMediaAvailableChanged -= ev_mediaisavailablechanged;

			// The low-level player is torn down before swim, database and queue.
			LL_Dispose();

			if (_swim != null)
				_swim.Dispose();

			if (_db != null)
				_db.Dispose();

			if (_queue != null)
				_queue.Dispose();

			// Open audio-input sessions end with ZoneLost before the set is emptied.
			foreach (var session in _audioinput_sessions)
			{
				session.End(AudioInputSessionEndReason.ZoneLost);
			}
			_audioinput_sessions.Clear();
			// The final Changed event lets listeners observe the disposed state.
			OnChanged();
		}

		/// <summary>
		/// Emit playback.completed for the current track.
		///
		/// seekSeconds: if non-null, used as the played position (clamped to the
		///   track length) for duration_played_ms and completion_pct.
		/// </summary>
		private void _EmitPlaybackCompleted(TransportItem item, TransportTrack track,
				bool natural, bool next, bool killtrack, int? seekSeconds = null,
				int? lastObservedSeekSeconds = null,
				bool completionSignal = true)
		{
			// Without an analytics manager nothing is reported.
			var mgr = AnalyticsContextManager.Instance; if (mgr == null) return;
			var props = new Dictionary<string, PropertyValue>();

			// completion requires a natural end that was neither a skip nor an
			// error, and the caller's completion signal.
			bool completed = natural && !next && !killtrack && completionSignal;
			if (track?.Track != null)
			{
				var t = track.Track;
				// Ids are added only when non-zero, so a missing or zero id leaves its key out
				// instead of sending an empty value.
				if ((t.ZalsabexTrackId ?? 0) != 0)
					props["track_id"] = TinySooid.TryGetNonEmpty(t.ZalsabexTrackId ?? 0)?.ToString();
				if (t.Album != null)
				{
					if ((t.Album.ZalsabexAlbumId ?? 0) != 0)
						props["album_id"] = TinySooid.TryGetNonEmpty(t.Album.ZalsabexAlbumId ?? 0)?.ToString();
					// The artist id comes from the album's first main performer only.
					if (t.Album.MainPerformers?.Count > 0 && (t.Album.MainPerformers[0].ZalsabexPerformerId ?? 0) != 0)
						props["artist_id"] = TinySooid.TryGetNonEmpty(t.Album.MainPerformers[0].ZalsabexPerformerId ?? 0)?.ToString();
				}
				var contentSource = _ToContentSource(t.ContentSource);
				if (contentSource != null) props["content_source"] = contentSource;
				// Priority: explicit seekSeconds > lastObservedSeekSeconds > natural
				// end clamp > 0.
				int playedSecs;
				// Example: seekSeconds 300 on a 240-second track gives 240; seekSeconds 60 on that
				// track, not completed, gives 60, so duration_played_ms is 60000 and
				// completion_pct is 0.25. With an unknown length (0) the seek value is used
				// unclamped and completion_pct is left out.
				if      (seekSeconds.HasValue)            playedSecs = t.LengthSeconds > 0 ? Math.Min(seekSeconds.Value, t.LengthSeconds) : seekSeconds.Value;
				else if (lastObservedSeekSeconds.HasValue) playedSecs = t.LengthSeconds > 0 ? Math.Min(lastObservedSeekSeconds.Value, t.LengthSeconds) : lastObservedSeekSeconds.Value;
				else if (completed) playedSecs = t.LengthSeconds > 0 ? t.LengthSeconds : 0;
				else playedSecs = 0;
				props["duration_played_ms"] = (long)(playedSecs * 1000);
				if (t.LengthSeconds > 0)
					props["completion_pct"] = completed ? 1.0 : (double)playedSecs / t.LengthSeconds;
			}
			if (item != null)
			{
				// A swim item counts as radio_auto ahead of a mix item as queue_auto; anything
				// else is user.
				props["initiated_by"]  = item.IsFromSwim ? "radio_auto" : item.IsFromMix ? "queue_auto" : "user";
				props["queue_position"] = (long)item.Index;
			}
			var playSource = mgr.ResolvePlaySource(_zoneid, item?.AnalyticsProps);
			if (playSource != null) props["play_source"] = playSource;
			// Both are called on every emit, whatever end_reason is chosen below.
			var userStopped  = mgr.ConsumeUserStop(_zoneid);
			var zoneChanged  = mgr.ConsumeZoneChange(_zoneid);
			// The first match wins: a zone change beats a user stop, which beats a natural
			// completion, then a skip, then an error, then an internal advance. A non-natural end
			// that matches none of these is reported as user_stop.
			props["end_reason"] = zoneChanged ? "zone_change"
				: userStopped                ? "user_stop"
				: completed                  ? "track_end"
				: next                       ? "user_skip"
				: killtrack                  ? "error"
				: natural                    ? "internal_advance"
				                             : "user_stop";
			var (refPage, refElement) = mgr.GetPlaybackReferrer(_zoneid);
			if (refPage    != null) props["referrer_page"]    = refPage;
			if (refElement != null) props["referrer_element"] = refElement;
			mgr.Report("playback.completed", props, AnalyticsSurface.Core, null, _zoneid);
		}

		private static string _ToContentSource(Zalsabex.Broker.Api.MediaSource source) {
			// Sources with no case here return null, which leaves content_source out of the event.
			switch (source) {
			case Zalsabex.Broker.Api.MediaSource.Local:		return "local_library";
			case Zalsabex.Broker.Api.MediaSource.Tidal:		return "tidal";
			case Zalsabex.Broker.Api.MediaSource.Qobuz:		return "qobuz";
			case Zalsabex.Broker.Api.MediaSource.KKBox:		return "kkbox";
			case Zalsabex.Broker.Api.MediaSource.IHeartRadio:
			case Zalsabex.Broker.Api.MediaSource.InternetRadioZalsabex:
								return "radio_stream";
			default:		return null;
			}
		}

		/* --------------------------------------------------------------
			NEW PLAYER CODE
			-------------------------------------------------------------- */

		LL_Media _ll_current {
			// The current media is whatever the stream holds, so clearing the stream also clears
			// current.
			get { return _ll_stream.Media; }
		}

		internal void LL_NotifyAnalysisCompleted(long trackid) {
			// Next and current are checked separately, so a track that is both gets refreshed
			// twice.
			if (_ll_next != null && _ll_next.Media.MediaId == trackid) {
				// The slot's media is captured so that a late result still updates that object but
				// resends analysis only if the slot still holds it.
				var current = _ll_next;
				_state.PlaybackManager.GetPlaybackInfo(_zoneid, _ll_next.Media, _ll_next.Media.MediaId, (result) => {
					if (result.IsSuccess) {
						Log.WriteInfo("[audiodevice] updating analysis info for next track because analysis finished");
						current.PlaybackInfo = result.Value;
						if (_ll_next == current)
							LL_UpdateAnalysisData();
					}
				});
			}

			if (_ll_current != null && _ll_current.Media.MediaId == trackid) {
				// The same capture-and-recheck guard protects the current slot from a result
				// arriving after the track changed.
				var current = _ll_current;
				_state.PlaybackManager.GetPlaybackInfo(_zoneid, _ll_current.Media, _ll_current.Media.MediaId, (result) => {
					if (result.IsSuccess) {
						Log.WriteInfo("[audiodevice] updating analysis info for current track because analysis finished");
						current.PlaybackInfo = result.Value;
						if (_ll_current == current)
							LL_UpdateAnalysisData();
					}
				});
			}
		}

		void LL_UpdateAnalysisData() {
			// Both slots are resent, because the crossfade and leveling settings apply to current
			// and next alike.
			LL_ResendAnalysisInfo(_ll_current);
			LL_ResendAnalysisInfo(_ll_next);
		}

		void LL_ResendAnalysisInfo(LL_Media media) {
			// Only IPlayableTrack media gets analysis data; null or other media is skipped.
			if (media != null && media.Media is IPlayableTrack) {
				var voltype = _volumeleveling;

				// logic: auto uses album gain where the media prefers it, track gain otherwise
				if (voltype == VolumeLeveling.Auto) {
					// Auto resolves per media: album gain when the media prefers it, track gain
					// otherwise.
					voltype = media.PreferAlbumGain ? VolumeLeveling.Album : VolumeLeveling.Track;
				}

				// Media that disallows leveling is forced to Off, overriding even an explicit
				// Album or Track setting.
				if (!media.AllowVolumeLeveling) {
					voltype = VolumeLeveling.Off;
				}

				// The first argument is true only when a crossfade is set (_crossfade > 0).
				var paras = media.PlaybackInfo.GetPlayParameters(_crossfade > 0, voltype, _volumeleveling_default_adjustment, _volumeleveling_target_level);
				_ll_zoneplayer.UpdateAnalysisData(media.TrackId, paras.GainDb, paras.PeakDb, paras.BaseMs, paras.NoiseStartMs, paras.NoiseEndMs, paras.LengthMs);
			}
		}

		void LL_SetVolumeLeveling(bool enabled) {
			_ll_zoneplayer.SetVolumeLeveling(enabled);
		}

		void LL_Init(IEnumerable<Endpoint> endpoints) {
			_ll_all_endpoints.Replace (endpoints);
			LL_UpdateEndpoints (true);
		}

		void LL_SetCrossFade(int crossfade_ms) {
			_ll_zoneplayer.SetCrossFade(crossfade_ms);
		}

		void LL_UpdateZonePlayer() {
			Base.Log.WriteTrace ("[zone] Zone {0} updating zone player", this);
			// The playing state is captured before _Suspend, which can change it, so playback
			// resumes only if it was active beforehand.
			bool isplayingorloading = IsPlaying || IsLoading;

			_Suspend (user: false);

			if (_ll_zoneplayer != null) {
				// The old player is unhooked, stopped and disposed before the replacement is
				// created.
				_ll_zoneplayer.TransportControl -= OnTransportControl;
				_ll_zoneplayer.Stop (false);
				_ll_zoneplayer.Dispose ();
			}

			// The active set is rebuilt from only the endpoints available now.
			_ll_active_endpoints.Replace (_ll_all_endpoints.Where (x => x.IsAvailable).ToSet ());
			_ll_zoneplayer = ZonePlayerFactory.Create (_state, _ll_active_endpoints.Where (x => x.IsAvailable));
			_ll_zoneplayer.PlaybackStartError += ev_playbackstarterror;
			// _crossfade is in seconds here while the player takes milliseconds, so 5 becomes
			// 5000.
			_ll_zoneplayer.SetCrossFade (_crossfade * 1000);
			_ll_zoneplayer.SetVolumeLeveling (_volumeleveling != VolumeLeveling.Off);
			_ll_zoneplayer.TransportControl += OnTransportControl;

			// Playback resumes on the new player only when it was playing or loading before the
			// rebuild.
			if (isplayingorloading) {
				_Play ();
			}
		}

		void LL_UpdateEndpoints(bool first = false) {
			// Removed means active but no longer available; added means available but not yet
			// active.
			var removed = _ll_active_endpoints.Where (x => !x.IsAvailable).ToList ();
			var added = _ll_all_endpoints.Where (x => x.IsAvailable).Except (_ll_active_endpoints).ToList ();

			bool changed = false;

			if (removed.Count > 0) {
				changed = true;
				// On the first call, made from LL_Init, the changes are not logged.
				if (!first) {
					foreach (var ep in removed) {
                        Log.WriteInfo("[zone] Zone {0} removing endpoint {1}", this, ep);
					}
				}
			}

			if (added.Count > 0) {
				changed = true;
				if (!first) {
					foreach (var ep in added) {
                        Log.WriteInfo("[zone] Zone {0} adding endpoint {1}", this, ep);
					}
				}
			}

			// Any change at all rebuilds the whole zone player rather than patching its endpoints.
			if (changed) {
				LL_UpdateZonePlayer ();
			}
		}

		void ev_playbackstarterror(ZonePlayer zp, PlaybackFailure failure) {
			// A source-allocation failure gets its own alert key; every other failure shares the
			// unexpected-error key.
			if (failure.Exception is JalvonoSourceAllocationFailedException) {
				_state.Alert (new Alert (AlertType.Error, "Transport", "jalvono_source_allocation_failed", null, _zoneid, false));
			} else {
				_state.Alert (new Alert (AlertType.Error, "Transport", "playback_start_error_unexpected", null, _zoneid, false));
			}
		}

		void LL_Dispose() {
			// These counters are bumped before the flush, so no value recorded from them earlier
			// matches after disposal.
			++_ll_delay_suspend_seq;
			++_ll_lastplayidx;
			++_ll_lastaddidx;
			LL_FlushSuspendedPlay ();
			if (_ll_zoneplayer != null)
				_ll_zoneplayer.Dispose();
		}

		internal ZonePlayer ZonePlayer
		    => _ll_zoneplayer;

		void LL_ClearNext() {
			if (_ll_next != null) {
				_ll_next.PlayFeedback -= LL_ev_playfeedback;
				_ll_next = null;
				// The player's queued media is cleared together with the slot so the two stay in
				// step.
				_ll_zoneplayer.ClearQueuedMedia ();
			}
			// The last next item is forgotten even when no next media was set.
			_last_nextitem = null;
		}

		/// True only when a play was logged and both items are the same
		/// media object.
		internal static bool ShouldMarkListenRecorded(IPlayable currentmedia, IPlayable trackbeingreset, bool playLogged) {
			// Reference equality is required: two distinct objects for the same track do not
			// qualify.
			return playLogged && currentmedia != null && trackbeingreset != null
				&& ReferenceEquals(currentmedia, trackbeingreset);
		}

		void LL_MarkCurrentListenRecorded(TransportTrack tt, bool playLogged) {
			_ll_current?.MarkListenRecorded(tt, playLogged);
		}

		void LL_ClearCurrent(bool hard=false) {
			if (_ll_current != null) {
				// Waveform streaming stops and the feedback handler is detached before the stream
				// is cleared.
				LL_MaybeStopStreamingWaveform (_ll_current);
				_ll_current.PlayFeedback -= LL_ev_playfeedback;
				_ll_stream.Clear ();
				// Stopped never reports the cleared track as completed.
				OnPlayFeedback (LL_PlayFeedback.Stopped, hard, null);
				LL_Stop (hard);
			}
		}

		void LL_ev_ismediaavailablechanged() {
			if (_ll_next != null && !_state.GetIsMediaAvailable(_ll_next.PlaybackInfo.LocationId)) {
				LL_ClearNext ();
			}
			if (_ll_current != null && !_state.GetIsMediaAvailable(_ll_current.PlaybackInfo.LocationId)) {
				// Next is dropped before current, so the queued media is gone before the current
				// track stops.
				LL_ClearCurrent ();
			}
		}

		void LL_FlushSuspendedPlay() {
			if (_ll_suspended_current != null) {
				// The suspended accounting is copied into the live fields so that
				// _MaybeRecordPlay, run inside the Lend callback, counts the suspended play
				// without marking it.
				_ll_accountingseconds = _ll_suspended_accountingseconds;
				_ll_accountingmaxpos = _ll_suspended_accountingmaxpos;
				_ll_stream.Lend (_ll_suspended_current, () => {
					_MaybeRecordPlay (mark: false);
				});
				// Afterwards the live and suspended accounting fields are all zeroed and the
				// suspended media and props are dropped, so a second flush does nothing.
				_ll_accountingseconds = 0;
				_ll_accountingmaxpos = 0;
				_ll_suspended_accountingseconds = 0;
				_ll_suspended_accountingmaxpos = 0;
				_ll_suspended_current = null;
				_ll_suspended_props = null;
			}
		}
	}
}
