/*
 * Gives a zone its public API surface and runs its legacy playback engine. The explicit Api.Zone
 * members read state through Read. Each command becomes a lambda passed to Post that calls the
 * matching underscored implementation, and calls that take a callback report back through the
 * client context's own Post. Dispose tears the zone down in a fixed order and fires Changed last.
 * The LL_ methods keep one ZonePlayer built from the available endpoints and push gain and
 * crossfade settings to it. They also carry per-track accounting seconds across suspend and
 * resume, so a suspended track's play can still be recorded through _MaybeRecordPlay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Eldelin.Broker.Api;
using Eldelin.Broker.Media;
using Eldelin.Broker.Transport;
using Eldelin.Concurrency;

namespace Eldelin.Broker.Transport
{
    public sealed partial class Zone : SharedObject<Zone, TransportThread>, Api.Zone, IDisposable
    {
        #region Public plumbing

        /// <summary>
        /// Public rather than an explicit interface member. It only forwards the profile,
        /// parameters and channel items to _PlayChannel through Post.
        /// </summary>
        public void PlayChannel(
            Sooid profileid, 
            Api.PlayParameters parameters, 
            ChannelMedia items)
        {
            Post(() => _PlayChannel(profileid, parameters, items));
        }

        [UIAction(ResId = "label.change_name")]
        [Api.MinimumRole(Api.UserSettings.RoleLevels.Normal)]
        [Api.DisplayName("SetName")]
        [Api.Description("Set the name of the zone.")]
        void Api.Zone.SetName(string name)
        {
            Post(() => _SetName(name));
        }

        /// <summary>
        /// Like the other state getters here, this reads its backing field through Read instead of
        /// touching the field directly.
        /// </summary>
        bool Api.Zone.IsPauseAllowed
        {
            get { return Read(self => self._apiispauseallowed); }
        }

        bool Api.Zone.IsPlayAllowed
        {
            get { return Read(self => self._apiisplayallowed); }
        }

        Guid? Api.Zone.PrivateToMachineId
        {
            get { return Read(self => _private_to_machine_id); }
        }

        /// <summary>
        /// Queue and Swim are returned straight from their fields without going through Read.
        /// </summary>
        Api.Queue Api.Zone.Queue
        {
            get { return _queue; }
        }

        Api.Swim Api.Zone.Swim
        {
            get { return _swim; }
        }

        Api.TransportItem Api.Zone.NowPlaying
        {
            get { return Read(self => self._apinowplaying); }
        }

        Api.ChannelMedia Api.Zone.Channel
        {
            // Yields null when no channel is attached; otherwise it yields the channel media held
            // by the attached channel wrapper.
            get { return Read(self => self._channel == null ? (Api.ChannelMedia)null : self._channel.Channel); }
        }

        Api.AudioInputMedia Api.Zone.AudioInput
        {
            // Null when there is no active audio input session, because of the null-conditional
            // access.
            get { return Read(self => self._audioinput_active_session?.PlaySlot); }
        }

        bool Api.Zone.AutoSwim
        {
            get { return Read(self => self._autoswim); }
        }

        Api.LoopMode Api.Zone.Loop
        {
            get { return Read(self => self._loop); }
        }

        bool Api.Zone.Shuffle
        {
            get { return Read(self => self._shuffle); }
        }

        [UIAction(ResId = "label.enable_swim")]
        [Api.MinimumRole(Api.UserSettings.RoleLevels.Normal)]
        [Api.DisplayName("SetAutoSwim")]
        [Api.Description("Set the Zalsabex Radio property of the zone.")]
        void Api.Zone.SetAutoSwim(bool autoswim)
        {
            // Uses the Post overload whose lambda takes a parameter; the parameter is ignored
            // here.
            Post(_ => _SetAutoSwim(autoswim));
        }

        [UIAction(ResId = "loopmode.name")]
        [Api.MinimumRole(Api.UserSettings.RoleLevels.Normal)]
        [Api.DisplayName("SetLoop")]
        [Api.Description("Set the Loop property of the zone.")]
        void Api.Zone.SetLoop(Api.LoopMode loop)
        {
            Post(_ => _SetLoop(loop));
        }

        [UIAction(VisibilityExpression = "true", ResId = "shufflemode.name")]
        [Api.MinimumRole(Api.UserSettings.RoleLevels.Normal)]
        [Api.DisplayName("SetShuffle")]
        [Api.Description("Set the Shuffle property of the zone.")]
        void Api.Zone.SetShuffle(bool shuffle)
        {
            Post(_ => _SetShuffle(shuffle));
        }

        [UIAction(ResId = "label.clear", Image = "common/clear.png")]
        [Api.MinimumRole(Api.UserSettings.RoleLevels.Normal)]
        [Api.DisplayName("Clear")]
        [Api.Description("Clear all of the media from the specified section of the queue.")]
        void Api.Zone.Clear(string mode)
        {
            Post(() => _Clear(mode));
        }

        [UIAction(ResId = "label.clear_all", Image="common/clear_all.png")]
        [Api.MinimumRole(Api.UserSettings.RoleLevels.Normal)]
        [Api.DisplayName("RemoveAll")]
        [Api.Description("Clear all of the media from the entire queue.")]
        void Api.Zone.RemoveAll()
        {
            Post(() => _RemoveAll());
        }

        [UIAction(ResId = "label.undo", Image = "common/undo.png")]
        [Api.MinimumRole(Api.UserSettings.RoleLevels.Normal)]
        [Api.DisplayName("Undo")]
        [Api.Description("Undo the last set of changes to the playlist.")]
        void Api.Zone.Undo()
        {
            Post(() => _Undo());
        }

        [UIAction(Action = "play", ResId = "label.play", Image = "common/play.png", VisibilityExpression = "NowPlaying == null")]
        [Api.MinimumRole(Api.UserSettings.RoleLevels.Normal)]
        [Api.DisplayName("Play")]
        [Api.Description("Start playback of media in the current queue.")]
        void Api.Zone.Play()
        {
            Post(() => _Play());
        }

		[UIAction(Action = "play_pause", ResId = "label.playpause", Image = "common/playpause.png", VisibilityExpression = "NowPlaying != null && IsPauseAllowed")]
        [Api.MinimumRole(Api.UserSettings.RoleLevels.Normal)]
		[Api.DisplayName("PlayPause")]
		[Api.Description("Toggle play and pause.")]
		void Api.Zone.PlayPause()
		{
            Post(() => _PlayPause());
		}

        [UIAction(Action = "pause", ResId = "label.pause", Image = "common/pause.png", VisibilityExpression = "IsPauseAllowed")]
        [Api.MinimumRole(Api.UserSettings.RoleLevels.Normal)]
        [Api.DisplayName("Pause")]
        [Api.Description("Pause playback.")]
        void Api.Zone.Pause()
        {
            Post(() => _Pause());
        }

        [UIAction]
        [Api.MinimumRole(Api.UserSettings.RoleLevels.Normal)]
        [Api.DisplayName("Suspend")]
        [Api.Description("Suspend playback.")]
        void Api.Zone.Suspend()
        {
            // Suspend and Stop both ask to save the playback position, while Dispose calls _Stop
            // with false instead.
            Post(() => _Suspend(true /* save_position */));
        }

		[UIAction(Action = "unpause", ResId = "label.unpause", Image = "common/play.png", VisibilityExpression = "IsPlayAllowed && NowPlaying != null")]
        [Api.MinimumRole(Api.UserSettings.RoleLevels.Normal)]
        [Api.DisplayName("Unpause")]
        [Api.Description("Unpause (resume) playback.")]
        void Api.Zone.Unpause()
        {
            Post(() => _Unpause());
        }

        [UIAction(ResId = "label.stop", Image = "common/stop.png")]
        [Api.MinimumRole(Api.UserSettings.RoleLevels.Normal)]
        [Api.DisplayName("Stop")]
        [Api.Description("Stop playback.")]
        void Api.Zone.Stop()
        {
            Post(() => _Stop(true /* save_position */));
        }

        [UIAction(ResId = "label.next", Image = "common/skip.png")]
        [Api.MinimumRole(Api.UserSettings.RoleLevels.Normal)]
        [Api.DisplayName("Next")]
        [Api.Description("Skip to the next song.")]
        void Api.Zone.Next()
        {
            Post(() => _Next());
        }

        /// <summary>
        /// Does the same work as Next by posting _Next, but has no UIAction attribute, so it gets
        /// no UI button of its own.
        /// </summary>
        [Api.MinimumRole(Api.UserSettings.RoleLevels.Normal)]
        [Api.DisplayName("Skip")]
        [Api.Description("Skip to the next song.")]
        void Api.Zone.Skip()
        {
            Post(() => _Next());
        }

        [UIAction(ResId = "label.previous", Image = "common/replay.png")]
        [Api.MinimumRole(Api.UserSettings.RoleLevels.Normal)]
        [Api.DisplayName("Previous")]
        [Api.Description("Go back to the previous song.")]
        void Api.Zone.Previous()
        {
            Post(() => _Previous());
        }

        /// <summary>
        /// Set crossfade duration in seconds.
        /// </summary>
        [UIAction(ResId = "label.crossfade", Image = "zone/crossfade.png", ControlType="optionsbutton" )]
        [UIField(Label="labelc.crossfade", Description="help.set_crossfaddddde", ControlType=UIFieldControlType.NumericWithSeconds)]
        [Api.Alias("OBSOLETE_SetCrossFade")]
        [Api.MinimumRole(Api.UserSettings.RoleLevels.Normal)]
        [Api.DisplayName("SetCrossFade")]
        [Api.Description("Set the duration in seconds that the crossfade should be.")]
        void Api.Zone.SetCrossFade(int crossfade)
        {
            // LL_UpdateZonePlayer treats the stored _crossfade as seconds and multiplies it by
            // 1000 for the player, so 5 becomes 5000 ms.
            Post(() => _SetCrossFade(crossfade));
        }

        [UIAction(ResId = "label.volumeleveling", Image = "zone/volumeleveling.png", ControlType = "optionsbutton")]
        [UIField(Label = "labelc.volumeleveling", Description = "help.set_volumelevelinnnng", ControlType = UIFieldControlType.Radio)]
        [Api.MinimumRole(Api.UserSettings.RoleLevels.Normal)]
        [Api.DisplayName("SetVolumeLeveling")]
        [Api.Description("Set the type of volume leveling that is to be performed.")]
        void Api.Zone.SetVolumeLeveling(Api.VolumeLeveling l)
        {
            Post(() => _SetVolumeLeveling(l));
        }

        [UIAction(ResId = "label.volumeleveling_defaultadjustment")]
        [UIField(Label = "labelc.volumeleveling_defaultadjustment")]
        [Api.MinimumRole(Api.UserSettings.RoleLevels.Normal)]
        [Api.DisplayName("SetVolumeLevelingDefaultAdjustment")]
        [Api.Description("Set the value in dB to compensate for lack of replaygain values.")]
        void Api.Zone.SetVolumeLevelingDefaultAdjustment(Double d)
        {
            Post(() => _SetVolumeLevelingDefaultAdjustment(d));
        }

        [UIAction(ResId = "label.volumeleveling_targetlevel")]
        [UIField(Label = "labelc.volumeleveling_targetlevel")]
        [Api.MinimumRole(Api.UserSettings.RoleLevels.Normal)]
        [Api.DisplayName("SetVolumeLevelingTargetLevel")]
        [Api.Description("Set the target level in dB to which all tracks are to be mastered.")]
        void Api.Zone.SetVolumeLevelingTargetLevel(Double d)
        {
            Post(() => _SetVolumeLevelingTargetLevel(d));
        }


        #region Sleep Timer API

        bool Api.Zone.IsSleepTimerEnabled
        {
            // Reports enabled only while the flag is set and the expiration, if any, is still in
            // the future in UTC. A timer that expired five minutes ago reads false even with the
            // flag set, and a set flag with no expiration reads true.
            get { return Read(self => self._is_sleep_timer_enabled && (!self._sleep_timer_expiration.HasValue || self._sleep_timer_expiration.Value > DateTime.UtcNow)); }
        }

        int Api.Zone.SleepTimerDurationMinutes
        {
            // The stored duration is cast to int on the way out.
            get { return Read(self => (int)self._sleep_timer_duration_minutes); }
        }

        DateTime? Api.Zone.SleepTimerExpiration
        {
            get { return Read(self => self._sleep_timer_expiration); }
        }

        bool Api.Zone.SleepTimerPendingAtTrackEnd
        {
            get { return Read(self => self._SleepIsPendingAtTrackEnd); }
        }

        void Api.Zone.SetSleepTimer(bool? is_enabled, int? duration_minutes, ResultCallback cb_result)
        {
            // The callback is posted back through the client context after _SetSleepTimer returns
            // and always reports Success. If _SetSleepTimer throws, the callback is never posted.
            Post(clientcx =>
            {
                _SetSleepTimer(is_enabled, duration_minutes);
                clientcx.Post(() => cb_result(Status.Success));
            });
        }

        /// <summary>
        /// Sits in the sleep timer region but follows the same pattern: apply the key, then post
        /// Success back to the caller's context.
        /// </summary>
        void Api.Zone.SetIconKey(string? key, ResultCallback cb_result)
        {
            Post(clientcx =>
            {
                _SetIconKey(key);
                clientcx.Post(() => cb_result(Status.Success));
            });
        }
        #endregion Sleep Timer

        #region Seeking

        /// <summary>
        /// Seek +/- the specified number of seconds.
        /// </summary>
        void Api.Zone.SeekRelative(int seconds, ResultCallback cb_done)
        {
            // The result from _SeekRelative is sent back through the client context. A null
            // cb_done is allowed and is skipped by the null-conditional invoke.
            Post(clientcx => _SeekRelative(seconds, result => clientcx.Post(() => cb_done?.Invoke(result))));
        }

        /// <summary>
        /// Seek to the specified position in seconds.
        /// </summary>
        void Api.Zone.Seek(int seconds, ResultCallback cb_done)
        {
            // Absolute counterpart of SeekRelative, with the same way of delivering the result.
            Post(clientcx => _Seek(seconds, result => clientcx.Post(() => cb_done?.Invoke(result))));
        }
        #endregion

        #endregion

        #region Events
        /// <summary>
        /// Handlers are stored under the ChangedEvent key through AddHandler and RemoveHandler
        /// rather than in a field-backed event.
        /// </summary>
        event Action<Api.Zone>? Api.Zone.Changed
		{
			add { AddHandler(ChangedEvent, value); }
			remove { RemoveHandler(ChangedEvent, value); }
		}

		private void OnChanged()
		{
			// The barrier is issued before any handler is invoked.
			WriteBarrier(false);
			FireEvent(ChangedEvent, h => h(this));
		}
		#endregion

		internal bool IsDisposed => _isdisposed;

        public void Dispose()
        {
            // Guarded by _isdisposed, so a second call does nothing. The flag is set before the
            // teardown steps, so a call made during teardown also returns early.
            if(_isdisposed)
                return;

            WriteBarrier(false);
			_isdisposed = true;

            try
            {
                // Stops without saving the position. Any exception is swallowed so the remaining
                // teardown still runs.
                _Stop(false /* save_position */ );
            }
            catch
            {
                // who cares
            }

            if (_endpoints != null)
            {
                // Each endpoint loses all four handlers and its zone link before the list is
                // emptied, so endpoints stop calling back into this zone.
                foreach (var endpoint in _endpoints)
                {
                    endpoint.Changed -= ev_endpoint_changed;
                    endpoint.TransportControl -= ev_endpoint_transportcontrol;
                    endpoint.TransportSeek -= ev_endpoint_transportseek;
                    endpoint.LostCurrentSource -= ev_endpoint_lostcurrentsource;
                    endpoint.SetZone(null);
                }

                _endpoints?.Clear();
                // The API view of the endpoints is replaced by the shared empty list rather than
                // cleared in place.
                _apiendpoints = Base.EmptyDataList<Eldelin.Broker.Api.Endpoint>.Instance;
            }
            _state.IsMediaAvailableChanged -= ev_mediaisavailablechanged;

            // LL_Dispose flushes any suspended play and disposes the zone player before swim,
            // database and queue are disposed.
            LL_Dispose();

            _swim?.Dispose();
            _db?.Dispose();
            _queue?.Dispose();

            // Every audio input session is ended with ZoneLost before the list is cleared.
            foreach (var session in _audioinput_sessions)
                session.End(AudioInputSessionEndReason.ZoneLost);
            
            _audioinput_sessions.Clear();
            // Changed fires last, after IsDisposed already reads true, so listeners see the
            // finished teardown.
            OnChanged();
        }

        #region Legacy Play Engine

        /// <summary>
        /// Called when analysis for a track finishes. The next and current slots are checked
        /// separately, so a track that sits in both triggers two GetPlaybackInfo requests.
        /// </summary>
        internal void LL_NotifyAnalysisCompleted(Int64 trackid)
        {
            if (_ll_next != null && _ll_next.Media.MediaId == trackid)
            {
                // The slot is captured in a local. The callback stores the new info on that
                // captured object, but pushes it to the player only if the slot still holds the
                // same object, so a late result does not overwrite data for a newer item.
                var next = _ll_next;
                GetPlaybackInfo(
                    _zoneid,
                    _ll_next.Media,
                    _ll_next.Media.MediaId,
                    result =>
                    {
                        if (result.IsSuccess)
                        {
                            Log.WriteInfo("[audiodevice] updating analysis info for next track because analysis finished");
                            next.PlaybackInfo = result.Value;
                            if (_ll_next == next)
                            {
                                LL_UpdateAnalysisData();
                            }
                        }
                    });
            }
            if (_ll_current != null && _ll_current.Media.MediaId == trackid)
            {
                // Uses the same capture-and-compare guard as the next track.
                var current = _ll_current;
                GetPlaybackInfo(
                    _zoneid,
                    _ll_current.Media,
                    _ll_current.Media.MediaId,
                    result =>
                    {
                        if (result.IsSuccess)
                        {
                            Log.WriteInfo("[audiodevice] updating analysis info for current track because analysis finished");
                            current.PlaybackInfo = result.Value;
                            if (_ll_current == current)
                            {
                                LL_UpdateAnalysisData();
                            }
                        }
                    });
            }
        }

        private void LL_UpdateAnalysisData()
        {
            // Resends for both slots, even when only one of them changed.
            LL_ResendAnalysisInfo(_ll_current);
            LL_ResendAnalysisInfo(_ll_next);
        }

        private void LL_ResendAnalysisInfo(LL_Media? media)
        {
            // Only playable tracks carry analysis data; null and other media are skipped.
            if (media != null && media.Media is IPlayableTrack)
            {
                Api.VolumeLeveling useVolumeLeveling = _volumeleveling;
                // Optimum is resolved per item: Album when the item prefers album gain, Track
                // otherwise. AllowVolumeLeveling set to false then overrides any mode. For
                // example, Optimum with PreferAlbumGain true gives Album, but becomes None when
                // leveling is not allowed.
                if (useVolumeLeveling == Api.VolumeLeveling.Optimum)
                {
                    useVolumeLeveling = media.PreferAlbumGain ? Api.VolumeLeveling.Album : Api.VolumeLeveling.Track;
                }
                if (!media.AllowVolumeLeveling)
                {
                    useVolumeLeveling = Api.VolumeLeveling.None;
                }
                // Crossfade is passed only as on or off (_crossfade above zero), along with the
                // zone's default adjustment and target level. The player receives gain, peak and
                // timing values keyed by the track id.
                PlayParameters playParameters = media.PlaybackInfo.GetPlayParameters(_crossfade > 0, useVolumeLeveling, _volumeleveling_default_adjustment, _volumeleveling_target_level);
                _ll_zoneplayer.UpdateAnalysisData(media.TrackId, playParameters.GainDb, playParameters.PeakDb, playParameters.BaseMs, playParameters.NoiseStartMs, playParameters.NoiseEndMs, playParameters.LengthMs);
            }
        }

        private void LL_SetVolumeLeveling(bool enabled)
        {
            _ll_zoneplayer.SetVolumeLeveling(enabled);
        }

        /// <summary>
        /// Replaces the full endpoint set, then runs the update with first set. That flag only
        /// suppresses the add and remove log lines; a player is still built if any endpoint is
        /// available.
        /// </summary>
        private void LL_Init(IEnumerable<Endpoint> endpoints)
        {
            _ll_all_endpoints.Replace(endpoints);
            LL_UpdateEndpoints(first: true);
        }

        private void LL_SetCrossFade(int crossfade_ms)
        {
            _ll_zoneplayer.SetCrossFade(crossfade_ms);
        }

        private void LL_UpdateZonePlayer()
        {
            Log.WriteTrace("[zone] Zone {0} updating zone player", this);

            // Playing or loading state is captured before _Suspend, so playback can be restarted
            // on the new player at the end.
            bool was_playing = IsPlaying || IsLoading;
            _Suspend();

            // Null on the first build. The old player is detached from OnTransportControl, stopped
            // and disposed before its replacement is created.
            if (_ll_zoneplayer != null)
            {
                _ll_zoneplayer.TransportControl -= OnTransportControl;
                _ll_zoneplayer.Stop();
                _ll_zoneplayer.Dispose();
            }

            // The active set is rebuilt from scratch as every available endpoint in the full set.
            // LL_UpdateEndpoints compares against it on the next change.
            _ll_active_endpoints.Replace(
                _ll_all_endpoints
                .Where(x => x.IsAvailable)
                .ToSet()
            );

            _ll_zoneplayer = ZonePlayerFactory.Create(
                _state,
                _ll_active_endpoints
                .Where(x => x.IsAvailable));

            _ll_zoneplayer.PlaybackStartError += ev_playbackstarterror;
            // _crossfade is in seconds and the player takes milliseconds, so 3 becomes 3000. Any
            // leveling mode other than None turns leveling on.
            _ll_zoneplayer.SetCrossFade(_crossfade * 1000);
            _ll_zoneplayer.SetVolumeLeveling(_volumeleveling != Api.VolumeLeveling.None);

            _ll_zoneplayer.TransportControl += OnTransportControl;

            // _Play runs only if the zone was playing or loading before the rebuild.
            if (was_playing)
            {
                _Play();
            }
        }

        private void LL_UpdateEndpoints(bool first = false)
        {
            // to_remove holds active endpoints that became unavailable, and to_add holds available
            // endpoints not yet active. For example, with active {A,B} and all {A,B,C}, if B goes
            // away and C appears, to_remove is [B], to_add is [C], and the player is rebuilt once.
            List<Endpoint> to_remove =
                _ll_active_endpoints
                    .Where(x => !x.IsAvailable)
                    .ToList();

            List<Endpoint> to_add =
                _ll_all_endpoints
                    .Where(x => x.IsAvailable)
                    .Except(_ll_active_endpoints)
                    .ToList();

            bool any_updates = false;
            if (to_remove.Count > 0)
            {
                any_updates = true;
                if (!first)
                {
                    foreach (var endpoint  in to_remove)
                    {
                        Log.WriteInfo("[zone] Zone {0} removing endpoint {1}", this, endpoint);
                    }
                }
            }
            if (to_add.Count > 0)
            {
                any_updates = true;
                if (!first)
                {
                    foreach (var endpoint in to_add)
                    {
		                Log.WriteInfo("[zone] Zone {0} adding endpoint {1}", this, endpoint);
                    }
                }
            }

            // A change in either direction rebuilds the whole zone player rather than patching the
            // existing one.
            if (any_updates)
            {
                LL_UpdateZonePlayer();
            }
        }

        private void ev_playbackstarterror(ZonePlayer zp, PlaybackFailure failure)
        {
            // Source allocation failures get their own alert key and every other failure gets a
            // generic one. Both are warnings tied to this zone.
            if (failure.Exception is JalvonoSourceAllocationFailedException)
            {
                _state.Alert(new Api.Alert(Api.AlertType.Warning, "Transport", "jalvono_source_allocation_failed", zoneid: _zoneid));
                return;
            }
            _state.Alert(new Api.Alert(Api.AlertType.Warning, "Transport", "playback_start_error_unexpected", zoneid: _zoneid));
        }

        private void LL_Dispose()
        {
            // The three counters are bumped, so any value saved from them before disposal no
            // longer matches. A suspended play is then flushed so it can still be recorded, and
            // the player is disposed.
            _ll_delay_suspend_seq++;
            _ll_lastplayidx++;
            _ll_lastaddidx++;
            LL_FlushSuspendedPlay();
            _ll_zoneplayer?.Dispose();
        }

        internal ZonePlayer ZonePlayer => _ll_zoneplayer;

        private void LL_ClearNext()
        {
            // Clears the queued media on the player only when there was a next item, but
            // _last_nextitem is reset either way.
            if (_ll_next != null)
            {
                _ll_next.PlayFeedback -= LL_ev_playfeedback;
                _ll_next = null;
                _ll_zoneplayer.ClearQueuedMedia();
            }
            _last_nextitem = null;
        }

        private void LL_ClearCurrent(bool hard = false)
        {
            if (_ll_current != null)
            {
                _ll_current.PlayFeedback -= LL_ev_playfeedback;

                // The slot is nulled before the Stopped feedback and LL_Stop run, so both see no
                // current media. The hard flag is passed through to both.
                _ll_current = null;
                OnPlayFeedback(LL_PlayFeedback.Stopped, hard);
                LL_Stop(hard);
            }
        }

        private void LL_ev_ismediaavailablechanged()
        {
            // Each slot is dropped when the location in its playback info becomes unavailable;
            // next is cleared before current.
            if (_ll_next != null && !_state.GetIsMediaAvailable(_ll_next.PlaybackInfo.LocationId))
                LL_ClearNext();
            if (_ll_current != null && !_state.GetIsMediaAvailable(_ll_current.PlaybackInfo.LocationId)) 
                LL_ClearCurrent();
        }

        private void LL_FlushSuspendedPlay()
        {
            if (_ll_suspended_current != null)
            {
                // _MaybeRecordPlay reads the live accounting fields and _ll_current, so the
                // suspended values are swapped in, the play is recorded and _ll_current is
                // restored. The live counters are then zeroed rather than restored, and all
                // suspended state is cleared so the same play cannot be flushed twice.
                _ll_accountingseconds = _ll_suspended_accountingseconds;
                _ll_accountingmaxpos = _ll_suspended_accountingmaxpos;

                var tmp = _ll_current;
                _ll_current = _ll_suspended_current;
                _MaybeRecordPlay(track_skipped: false);
                _ll_current = tmp;

                _ll_accountingseconds = 0;
                _ll_accountingmaxpos = 0;

                _ll_suspended_accountingseconds = 0;
                _ll_suspended_accountingmaxpos = 0;
                _ll_suspended_current = null;
                _ll_suspended_props = null;
            }
        }

        private void LL_PlaybackStarted()
        {
            // With both a suspended and a current item, a different media id means the suspended
            // track is not resuming, so its play is flushed and recorded. The same id means a
            // resume and its counters carry over: a track suspended at 40 accounting seconds
            // continues counting from 40.
            if (_ll_suspended_current != null && _ll_current != null)
            {
                if (_ll_suspended_current.Media.MediaId != _ll_current.Media.MediaId)
                {
                    LL_FlushSuspendedPlay();
                }
                else
                {
                    _ll_accountingseconds = _ll_suspended_accountingseconds;
                    _ll_accountingmaxpos = _ll_suspended_accountingmaxpos;
                    _ll_suspended_accountingseconds = 0;
                    _ll_suspended_accountingmaxpos = 0;
                    _ll_suspended_current = null;
                    _ll_suspended_props = null;
                }
            }
            else if (_ll_current?.Media is TransportTrack resumedTrack && resumedTrack.AccountingSeconds > 0)
            {
                Log.WriteInfo("[zone] LL_PlaybackStarted: restoring accountingSeconds={0} from persisted track, playLogged={1}",
                    resumedTrack.AccountingSeconds, resumedTrack.PlayLogged);
                _ll_accountingseconds = resumedTrack.AccountingSeconds;
                _ll_accountingmaxpos = 0;
            }
            else
            {
                Log.WriteInfo("[zone] LL_PlaybackStarted: fresh start, no suspended or persisted state. trackId={0}",
                    _ll_current?.Media is TransportTrack t2 ? t2.Track.TrackId.ToString() : "unknown");
                _ll_accountingseconds = 0;
                _ll_accountingmaxpos = 0;
            }
            _ll_channelplayer?.NotifyStartedPlayingMedia();

            // The playback manager is notified before OnMediaStartedPlaying. Both are skipped when
            // there is no current item.
            if (_ll_current != null)
            {
                _state.PlaybackManager.NotifyPlaybackStarted(this, _ll_current.Media, _ll_current.ProfileId, _ll_current.PlaybackInfo);
            }

            if (_ll_current != null)
            {
                OnMediaStartedPlaying(_ll_current.Media, _ll_current.ProfileId);
            }

            if (_ll_channelplayer != null && _channel != null)
            {
                Api.ChannelNowPlaying? np = _channel.Channel.NowPlaying;

                // A channel track is identified by its subtitle, falling back to its track title.
                // With a persisted subtitle 'A', a signal 'A' keeps the accounted play state and
                // 'B' resets it and announces the new track. A null signal with a persisted
                // subtitle waits without resetting.
                string? currentNpSignal = np?.Subtitle ?? np?.TrackTitle;
                _ll_channel_nowplaying = np;
                // The start offset is the accounting seconds set just above, so a resumed count
                // becomes the base for the channel track.
                _ll_channel_track_start_seconds = _ll_accountingseconds;

                if (currentNpSignal != null && currentNpSignal == _channel.NowPlayingSubtitle)
                {
                    // Same track as the one already accounted: keep its play state.
                    Log.WriteInfo(
                        "[zone] Channel playback resumed: '{0}', persistedSeconds={1}, playLogged={2}, lastFmScrobbled={3}",
                        currentNpSignal,
                        _channel.AccountingSeconds,
                        _channel.PlayLogged,
                        _channel.LastFmScrobbled);
                }
                else if (currentNpSignal == null && !string.IsNullOrEmpty(_channel.NowPlayingSubtitle))
                {
                    Log.WriteInfo(
                        "[zone] Channel playback started: awaiting track identity, persisted='{0}'",
                        _channel.NowPlayingSubtitle);
                }
                else
                {
                    _channel.ResetPlayState();
                    Log.WriteInfo(
                        "[zone] Channel playback started: '{0}'",
                        currentNpSignal ?? "(no metadata)");
                    // The channel track start is announced only when there is both now-playing
                    // metadata and a current item.
                    if (np != null && _ll_current != null)
                    {
                        OnChannelMediaStartedPlaying(np, _ll_current.ProfileId);
                    }
                }
            }
        }

        private void LL_PlaybackSuspended()
        {
            // Snapshots the live counters and the current item for LL_PlaybackStarted or
            // LL_FlushSuspendedPlay to use later.
            _ll_suspended_accountingseconds = _ll_accountingseconds;
            _ll_suspended_accountingmaxpos = _ll_accountingmaxpos;
            _ll_suspended_current = _ll_current;

            var currentMedia = _ll_current?.Media;
            if (currentMedia is TransportTrack currentTrack)
            {
                // For TransportTrack media the seconds are also written onto the track, where
                // LL_PlaybackStarted reads them as AccountingSeconds when no suspended state
                // exists. Analytics props are captured for each available endpoint.
                currentTrack.UpdateAccountingSeconds(_ll_accountingseconds);

                _ll_suspended_props =
                    Endpoints
                        .Where(x => x.IsAvailable)
                        .ToDictionary(
                            ep => ep,
                            ep => GetAnalyticsPropsForCurrentMedia(currentTrack.Track, ep));
            }
            // Live counters restart at zero, because the snapshot now holds the count.
            _ll_accountingseconds = 0;
            _ll_accountingmaxpos = 0;
        }
        #endregion
    }
}
