/*
 * Runs a zone's transport: user commands (play, pause, next, previous, stop, swim) and feedback
 * from the low-level player move the zone between Stopped, Loading, Playing and Paused and move
 * the queue cursor. Player feedback enters OnPlayFeedback, which first sets _zonestate. Then, by
 * mode, it stops the channel, hands the feedback to the active audio-input session's play slot, or
 * advances the queue and starts the next track. _Advance moves the cursor, pushes history for
 * _Reverse, emits per-track playback-completed accounting, and can start an auto-swim session when
 * the queue runs out. Seek positions are held in seconds and multiplied by 1000 when handed to the
 * player.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Analytics;
using Zalsabex.Audio;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Broker.Music;
using Zalsabex.Concurrency;

namespace Zalsabex.Broker.Transport
{
	public sealed partial class Zone : SharedObject<Zone, TransportThread>, Api.Zone, IDisposable
	{
		/// <summary>
		/// Works in two passes over the feedback. The first sets _zonestate and may rewrite
		/// feedbacktype to Stopped, and the second pass acts on that rewritten value. For example,
		/// if a natural end arrives while the zone is already Stopped, the feedback becomes Stopped
		/// and track mode neither advances nor replays.
		/// </summary>
		void OnPlayFeedback(LL_PlayFeedback feedbacktype, bool hard = false, int? overrideLastObservedSeek = null, bool overrideLastObservedSeekCaptured = false)
		{
			Log.WriteInfo("OnPlayFeedback " + feedbacktype);
			if (_isdisposed)
				return;
			Dirty();
			_start_guard.OnPlayFeedback(feedbacktype);

			// Computed before the state switch. When true (channel mode with a recovering channel
			// player), an unnatural end or a lost endpoint leaves the zone Stopped without
			// suspending or stopping, so the channel player can carry on.
			bool allowResumeOnClose = KeepsRecoveringChannelPlayer(
				feedbacktype,
				_zonemode == ZoneMode.Channel,
				_ll_channelplayer?.IsRecovering == true);

			switch (feedbacktype)
			{
			case LL_PlayFeedback.OnToNext: _zonestate = ZoneState.Playing; break;
			case LL_PlayFeedback.Paused: _zonestate = ZoneState.Paused; break;
			case LL_PlayFeedback.Playing: _zonestate = ZoneState.Playing; break;
			case LL_PlayFeedback.Stopped: _zonestate = ZoneState.Stopped; break;
			case LL_PlayFeedback.StoppedLoggedOut:
				_Stop();
				break;
			case LL_PlayFeedback.StoppedEndOfMediaNatural:
				_seekposition = null;
				// An end of media after the zone was already stopped is downgraded to a plain
				// stop, so the second pass does not advance and restart playback.
				if (_zonestate == ZoneState.Stopped)
					feedbacktype = LL_PlayFeedback.Stopped;
				_zonestate = ZoneState.Stopped;
				break;

			case LL_PlayFeedback.StoppedEndOfMediaUnnatural:
				_seekposition = null;
				// The same downgrade as for a natural end, skipped while a recovering channel
				// player may resume.
				if (_zonestate == ZoneState.Stopped && !allowResumeOnClose)
					feedbacktype = LL_PlayFeedback.Stopped;
				_zonestate = ZoneState.Stopped;
				break;

			case LL_PlayFeedback.StoppedLostEndpoint:
				if (allowResumeOnClose)
					_zonestate = ZoneState.Stopped;
				else
					_Suspend(false);
				break;

			case LL_PlayFeedback.ResumeRequired:
				Log.WriteTrace("got resumerequired. suspending and re-starting");
				_Suspend(false);
				// The restart is deferred to a one-shot timer on the calling thread rather than
				// run inline after _Suspend; the start guard is told before _Play runs.
				CallingThread.Current.AddOneShotTimer(10, () =>
				{
					_start_guard.OnResumeFired();
					_Play();
				});
				break;
			case LL_PlayFeedback.Unpaused: _zonestate = ZoneState.Playing; break;
			}

			// This pass reads the possibly rewritten feedbacktype. Channel mode passes hard
			// through to _Stop on Stopped; a natural end or OnToNext is left to the channel
			// player.
			if (_zonemode == ZoneMode.Channel)
			{
				switch (feedbacktype)
				{
                case LL_PlayFeedback.StoppedEndOfMediaNatural: break;
                case LL_PlayFeedback.OnToNext: break;
				case LL_PlayFeedback.Stopped: _Stop(hard); break;
				case LL_PlayFeedback.StoppedEndOfMediaUnnatural:
					if (!allowResumeOnClose)
						_Stop();
					break;
				}
			}
			else if (_audioinput_active_session != null)
				_audioinput_active_session?.PlaySlot?.OnZoneFeedback(feedbacktype, hard);
			else
			{
				switch (feedbacktype)
				{

				case LL_PlayFeedback.StoppedLoggedOut: break;
				case LL_PlayFeedback.Stopped: break;
				case LL_PlayFeedback.OnToNext: _Advance(true); break;

				case LL_PlayFeedback.StoppedEndOfMediaNatural:
					// Caller-captured seek overrides flow into the accounting for the finished
					// track. A sleep pending at track end is cancelled, leaving the cursor
					// advanced but nothing playing.
					_Advance(true, overrideLastObservedSeek: overrideLastObservedSeek, overrideLastObservedSeekCaptured: overrideLastObservedSeekCaptured);
					if (_SleepIsPendingAtTrackEnd)
					{
						_CancelPendingSleep();
						break;
					}
					_PlayCurrent();
					break;

				case LL_PlayFeedback.StoppedEndOfMediaUnnatural:
					// _stopRetryAfterEndOfMediaUnnatural is consumed once to stop without
					// retrying. Otherwise _failcount counts unnatural ends: failures one to four
					// kill the track and play the next, and the fifth raises an alert, resets the
					// count and stops.
					if (_stopRetryAfterEndOfMediaUnnatural)
					{
						_stopRetryAfterEndOfMediaUnnatural = false;
						_failcount = 0;
						_Stop();
					}
					else if (++_failcount >= 5)
					{
						_state.Alert(new Api.Alert(AlertType.Error, "Transport", "stopping_too_many_failures", zoneid: _zoneid));
						_failcount = 0;
						_Stop();
					}
					else
					{
						_Advance(killtrack: true);
						_PlayCurrent();
					}
					break;

				}
			}

		// Analytics is told the final _zonestate after both passes; Loading sends neither
		// notification.
		AnalyticsContextManager zoneHistory = AnalyticsContextManager.Instance;
		if (zoneHistory != null)
		{
			switch (_zonestate)
			{
			case ZoneState.Playing:
				zoneHistory.NotifyZonePlaying(_zoneid);
				break;
			case ZoneState.Stopped:
			case ZoneState.Paused:
				zoneHistory.NotifyZoneStopped(_zoneid);
				break;
			}
		}
	}

		/// <summary>
		/// Does nothing while RadianceMeasurement is set. Paused resumes in place, and Stopped
		/// selects a source and plays the current item when that succeeds. Playing and Loading are
		/// left alone.
		/// </summary>
		internal void _Play()
		{
			Log.WriteTrace("Play");
			if (_module.RadianceMeasurement != null) return;
			if (_zonestate == ZoneState.Paused)
			{
				_Unpause();
				return;
			}

			if (_zonestate == ZoneState.Stopped)
			{
				_SelectSource((Base.Result result) =>
				{
					if (!result.IsSuccess) return;
					_PlayCurrent();
				});
			}
		}
		/// <summary>
		/// Toggles playback. Channel mode stops instead of pausing, because _Unpause returns at
		/// once for channels. From Stopped it selects a source and then plays the current item.
		/// </summary>
		internal void _PlayPause()
		{
			Log.WriteTrace("PlayPause");
			if (IsPlaying || IsLoading)
			{
				if (_zonemode == ZoneMode.Channel)
					_Stop();
				else
					_Pause();
			}
			else if (_zonestate == ZoneState.Paused)
			{
				if (_module.RadianceMeasurement != null) return;
				_Unpause();
			}
			else if (_zonestate == ZoneState.Loading)
			{

			}
			else
			{
				if (_module.RadianceMeasurement != null) return;
				_SelectSource((Base.Result result) =>
				{
					if (!result.IsSuccess) return;
					_PlayCurrent();
				});
			}
		}
		/// <summary>
		/// Acts only when playing or loading. A pending sleep is cancelled before the low-level
		/// pause.
		/// </summary>
		internal void _Pause()
		{
			Dirty();
			Log.WriteTrace("Pause");
			if (IsPlaying || IsLoading)
			{
				if (_zonemode == ZoneMode.Channel)
					_Stop();
				else
				{
					_CancelPendingSleep();
					LL_Pause(true);
				}
			}
		}

		/// <summary>
		/// Handles three cases. A delayed play in track mode reselects the source and resumes from
		/// the saved position. A delayed play of an audio-input session replays the session at the
		/// saved position and seeks its play slot. Otherwise a paused zone is unpaused at the low
		/// level.
		/// </summary>
		void _Unpause()
		{
			if (_module.RadianceMeasurement != null) return;
			if (_zonemode == ZoneMode.Channel)
				return;
			Log.WriteTrace("Unpause");
			Dirty();

			//Delayed Play From Saved Ad
			if (_zonemode == ZoneMode.Track && _is_delay_play && _savedseekposition != null)
			{
				// Copied before the asynchronous source selection, because _Stop can null
				// _savedseekposition before the callback runs; the copy then still gives a resume
				// position.
				int seek_if_not_resumed = (int)_savedseekposition;

				_SelectSource((Base.Result result) =>
				{
					if (!result.IsSuccess) return;

					Dirty();

					if (_queue?.CurrentItem?.Tracks != null && _IsAvailable(_queue.CurrentItem))
					{
						Log.WriteTrace("Unsuspend");

				if (_savedseekposition != null)
				{
					// suppress_loading keeps the state from flipping to Loading while resuming
					// from the saved position.
					_PlayCurrent((int)_savedseekposition, suppress_loading: true);
					_seekposition = (int)_savedseekposition;
				}
				else
				{
					_PlayCurrent(seek_if_not_resumed, suppress_loading: true);
					_seekposition = seek_if_not_resumed;
				}
					}
					else
					{
						// If the current item has become unavailable, the zone moves on without a
						// completion signal and plays the next item from the top.
						_Advance(true, completionSignal: false);
						_PlayCurrent();
					}

					// Cleared after either branch so the next unpause is an ordinary one.
					_savedseekposition = null;
					_is_delay_play = false;
				});
				return;
			}
			else if (_audioinput_active_session != null && _is_delay_play && _savedseekposition != null)
			{
				Dirty();

				AudioInputSessionPlay(_audioinput_active_session, _savedseekposition);
				_seekposition = (int)_savedseekposition;
				_savedseekposition = null;
				_is_delay_play = false;
				_audioinput_active_session.PlaySlot.OnSeek((int)_seekposition);
			}

			else if (_zonestate == ZoneState.Paused)
			{
				LL_Pause(false);
			}
		}

#pragma warning disable 0108
		/// <summary>
		/// Picks what to play in priority order: the channel, then the audio-input play slot, then
		/// the queue's current item. Unavailable queue items are skipped by advancing without a
		/// completion signal and counted in _tracks_skipped, until an available item or the end of
		/// the queue. A restore_seek_pos of 42 seconds becomes an InitialSeekMs of 42000.
		/// </summary>
		internal void _PlayCurrent(int? restore_seek_pos = null, bool start_paused = false, bool suppress_loading = false)
		{
			if (_module.RadianceMeasurement != null) return;
			while (true)
			{
				Dirty();
				_is_delay_play = false;

				if (_channel != null)
				{
					if (!suppress_loading)
						_zonestate = ZoneState.Loading;
					// Channels ignore restore_seek_pos and start with no recorded position.
					_seekposition = null;
					var channel = _channel.Channel;
					LL_Play(_channel.ProfileId, channel,
						new Dictionary<string, string>() { { "item_type", "channel" } });
					break;
				}

				if (_audioinput_active_session != null && _audioinput_active_session.PlaySlot != null)
				{
					if (!suppress_loading)
						_zonestate = ZoneState.Loading;
					_seekposition = restore_seek_pos;
					LL_Play(Sooid.Empty, _audioinput_active_session.PlaySlot,
						new Dictionary<string, string>() { { "item_type", "audio_input" } },
						new OverridePlaybackParameters
						{
							InitialSeekMs = restore_seek_pos == null ? (int?)null : restore_seek_pos * 1000,
							StartPaused = start_paused,
						});
					break;
				}

				// At the end of the queue the loop exits without changing _zonestate.
				if (_queue.CurrentItem == null)
					break;
				else if (_IsAvailable(_queue.CurrentItem))
				{
					if (!suppress_loading)
						_zonestate = ZoneState.Loading;
					var track = _queue.CurrentItem.CurrentTrack;
					_seekposition = restore_seek_pos;
					LL_Play(track.ProfileId, track, _queue.CurrentItem.AnalyticsProps,
						_OverridePlayParameters(track, restore_seek_pos, start_paused));
					break;
				}
				else
				{
					++_tracks_skipped;
					_Advance(completionSignal: false);
				}
			}
		}
#pragma warning restore 0108

		/// <summary>
		/// Pops history entries until one whose item and track index are still in the queue. If the
		/// history runs out, the cursor stays where it is. Playback restarts only if the zone was
		/// playing or loading beforehand.
		/// </summary>
		void _Reverse()
		{
			if (_zonemode == ZoneMode.Track)
			{
				if (_history.IsEmpty)
					return;
				Dirty();

				bool was_play = _zonestate == ZoneState.Playing || _zonestate == ZoneState.Loading;

				long itemId; int trackIndex;
				while (_history.TryPop(out itemId, out trackIndex))
				{
					// skip over any tracks no longer in the queue
					if (_queue.TrySetCursor(itemId, trackIndex))
						break;
				}
				if (was_play)
				{
					_SelectSource((Base.Result result) =>
					{
						if (!result.IsSuccess) return;
						_PlayCurrent();
					});
				}
			}
			else if (_audioinput_active_session != null)
				_audioinput_active_session.TransportControl(AudioInputTransportControl.Previous);
		}

		/// <summary>
		/// A track must be both available and playable.
		/// </summary>
		internal bool _IsAvailable(TransportTrack track)
		{
			return track.Track.IsAvailable && track.Track.IsPlayable;
		}

		/// <summary>
		/// An item is judged by its first track alone, and an item with no tracks counts as
		/// unavailable.
		/// </summary>
		internal bool _IsAvailable(TransportItem item)
		{
			return item.Tracks.Count > 0 && _IsAvailable(item.Tracks[0]);
		}

		/// <summary>
		/// A non-null seek override wins over the live seek. For the last observed seek, the
		/// captured flag makes the override authoritative even when it is null. For example, with
		/// override null and live 30, the result is null when captured and 30 when not.
		/// </summary>
		internal static (int? seek, int? lastObservedSeek) ResolveAdvanceCapture(
			int? overrideSeek, int? liveSeek,
			int? overrideLastObservedSeek, int? liveLastObservedSeek,
			bool overrideLastObservedSeekCaptured = false)
		{
			var s = overrideSeek ?? liveSeek;
			var l = overrideLastObservedSeekCaptured
				? overrideLastObservedSeek
				: (overrideLastObservedSeek ?? liveLastObservedSeek);
			return (s, l);
		}

		/// <summary>
		/// Either position above zero counts; zero and null do not. For example, (0, 12) gives true
		/// and (null, 0) gives false.
		/// </summary>
		internal static bool HasRealPosition(int? capturedSeek, int? capturedLastObservedSeek) =>
			(capturedSeek is int s && s > 0) || (capturedLastObservedSeek is int l && l > 0);

		/// <summary>
		/// Accounts the track being left with its captured positions: playback.completed goes out
		/// when it ended naturally or really progressed.
		/// </summary>
		void _CommitSecondTrackScorrUpgrade(TransportItem item, TransportTrack track, int? capturedSeek, int? capturedLastObservedSeek, bool completionSignal, bool natural, bool next, bool killtrack)
		{
			// A non-natural exit with no real progress emits nothing, while a natural end emits
			// even at position 0.
			if (item == null || (!natural && !HasRealPosition(capturedSeek, capturedLastObservedSeek)))
				return;
			_EmitPlaybackCompleted(item, track, natural, next, killtrack, capturedSeek, capturedLastObservedSeek, completionSignal);
		}

		/// <summary>
		/// The value of key in "key=value" words of an error text, or null.
		/// </summary>
		static string GetProp(string text, string key)
		{
			if (text == null)
				return null;
			// A null separator splits on whitespace, and the first word whose prefix matches
			// ordinally wins. For example, "failed reason=quota code=3" with key "reason" yields
			// "quota", and "reason=" yields an empty string.
			foreach (var word in text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
				if (word.StartsWith(key + "=", StringComparison.Ordinal))
					return word.Substring(key.Length + 1);
			return null;
		}

		/// <summary>
		/// Track mode captures the positions of the track being left before clearing them, and
		/// pushes it to history. Accounting for that track is emitted before the cursor moves. The
		/// cursor then moves to the next track in the same item, or on to the next available item,
		/// drawing swim items or starting auto-swim if needed. Audio-input mode just forwards Next.
		/// </summary>
		internal void _Advance(bool natural = false, bool killtrack = false, bool next = false, int? overrideSeek = null, int? overrideLastObservedSeek = null, bool completionSignal = true, bool overrideLastObservedSeekCaptured = false)
		{
			if (_zonemode == ZoneMode.Track)
			{
				Log.WriteDebug("_Advance (Track)");
				var completedItem = _queue.CurrentItem;
				var completedTrack = _CurrentTrack;

				Dirty();
				(int? capturedSeek, int? capturedLastObservedSeek) = ResolveAdvanceCapture(overrideSeek, _seekposition, overrideLastObservedSeek, _lastObservedSeekPosition, overrideLastObservedSeekCaptured);
				// Clear _seekposition now so it's not carried to the next track.
				_seekposition = 0;
				// Both positions are reset so the next track starts with no position carried over.
				_lastObservedSeekPosition = null;
				_last_autoswim_track = null;

				if (_queue.CurrentItem != null)
					_history.Push(_queue.CurrentItem.ItemId, _queue.CurrentItem.TrackIndex);

				var next_track = _NextTrack;
				// If the next track belongs to the current item, only the item's track index
				// moves.
				if (next_track != null && next_track.Item == _queue.CurrentItem && _IsAvailable(next_track.Item))
				{
					_CommitSecondTrackScorrUpgrade(completedItem, completedTrack, capturedSeek, capturedLastObservedSeek, completionSignal, natural, next, killtrack);
					var item = _queue.CurrentItem;
					_queue.Dirty();
					item.TrackIndex = item.Tracks.IndexOf(next_track);
					_queue.TrySetCursor(item, item.TrackIndex);
				}
				else
				{
					_CommitSecondTrackScorrUpgrade(completedItem, completedTrack, capturedSeek, capturedLastObservedSeek, completionSignal, natural, next, killtrack);

					if (_queue.CurrentItem != null)
					{
						// Record the swim track before any Reset clears IsFromSwim.
						if (natural && !next && _queue.CurrentItem.IsFromSwim)
							_swim.Feedback(_queue.CurrentItem, "played_to_end");

						// In Loop mode, a reset copy of the finished item with a fresh id is
						// appended, so the queue cycles.
						if (_loop == LoopMode.Loop && _IsAvailable(_queue.CurrentItem))
						{
							var new_item = _queue.CurrentItem.WithItemId(GetNextItemId());
							new_item.Reset();
							_queue.InsertEnd(new_item, true);
						}
					}

					// Each pass resets the leaving item's track index to 0 and advances the
					// cursor. Landing on a missing or unavailable item triggers either a single
					// auto-swim attempt or a draw from the swim session. Unavailable swim items
					// make the loop draw again, and running out of swim items ends it.
					while (true)
					{
						if (_queue.Cursor.HasValue)
						{
							_queue.CurrentItem.TrackIndex = 0;
							_queue.AdvanceCursor();
						}

						if (_queue.CurrentItem == null || !_IsAvailable(_queue.CurrentItem))
						{
							// Auto-swim needs no running swim session, auto-swim enabled and a
							// current item to seed the spec. Past the end of the queue,
							// CurrentItem is null and nothing starts.
							if (_swim.Session == null && _autoswim && (_queue.CurrentItem != null))
							{
								var track = _queue.CurrentItem.CurrentTrack.Track;
								var profileid = _queue.CurrentItem.CurrentTrack.ProfileId;

								var spec = GetAutoSwimSpec(_queue.CurrentItem);

								// Paused counts as playing here, unlike in _Reverse.
								bool wasplaying = _zonestate == ZoneState.Playing || _zonestate == ZoneState.Loading || _zonestate == ZoneState.Paused;
								_autoswim_in_progress = true;
								// load_id pairs this SetLoading with the ClearLoading on each
								// outcome path.
								var load_id = _swim.SetLoading();
								_state.Music.CreateSwimSession(_zoneid, profileid, _swim.PrepareSpec(spec), null, (Base.Result<ISwimSession> result_swim) =>
								{
									_autoswim_in_progress = false;
									if (!result_swim.IsSuccess)
									{
										_swim.ClearLoading(load_id);
										var event_props = new Dictionary<string, string>();
										// The alert carries a reason only when the error text has
										// a "reason=" word.
										var reason = GetProp(result_swim.ErrorText, "reason");
										if (reason != null) event_props["reason"] = reason;
										_state.Alert(new Api.Alert(AlertType.Error, "Radio", "autoswim_error", event_props, ZoneId));
										return;
									}
									Dirty();
									try
									{
										_swim.StartSession(profileid, spec, result_swim.Value,
											(Base.Result result) =>
											{
												_swim.ClearLoading(load_id);

												if (!result.IsSuccess)
												{
													Log.WriteWarning("auto-swim(2) failed to start ({0}). falling back to current album", wasplaying);
													if (_queue.CurrentItem != null)
													{
														if (wasplaying)
														{
															// When the zone was playing, a failed start moves
															// the cursor on past the current item.
															_queue.AdvanceCursor();
														}
													}
													return;
												}
											});
									}
									catch { }

								});

								// The advance ends here, and the rest happens in the asynchronous
								// callbacks.
								break;
							}


							// Swim items are drawn only when looping is disabled.
							TransportItem newTrack = _swim.Session != null && _swim.NextItem != null && this._loop == LoopMode.Disabled ? _swim.Advance() : null;
							if (newTrack != null)
							{
								if (_IsAvailable(newTrack))
								{
									_queue.InsertEnd(newTrack, false);
									if (_queue.TrySetCursor(newTrack, 0))
										break;
								}
								// else continue
							}
							else
								break;
						}
						else
						{
							break;
						}
					}
				}
			}
			else if (_audioinput_active_session != null)
			{
				Log.WriteDebug("_Advance (AudioInput)");
					_audioinput_active_session.TransportControl(AudioInputTransportControl.Next);
			}

		}

		/// <summary>
		/// Setting the current mode again does nothing. The zone is stopped before the switch, and
		/// the channel is dropped when leaving channel mode.
		/// </summary>
		void _SetMode(ZoneMode new_mode)
		{
			if (_zonemode == new_mode) return;
			Dirty();
			_Stop();
			if (new_mode != ZoneMode.Channel)
				_channel = null;
			_zonemode = new_mode;
		}

		/// <summary>
		/// Converts the seek from seconds to milliseconds. PreferAlbumGain is based on
		/// _CurrentTrack and _NextTrack sharing an album id, not on the track argument.
		/// </summary>
		OverridePlaybackParameters _OverridePlayParameters(TransportTrack track, int? restore_seek_pos = null, bool start_paused = false)
		{
			var pc = new OverridePlaybackParameters();
			if (restore_seek_pos != null)
				pc.InitialSeekMs = restore_seek_pos * 1000;
			if (start_paused)
				pc.StartPaused = true;

			if (_CurrentTrack != null && _NextTrack != null && _CurrentTrack.Track.Album.AlbumId == _NextTrack.Track.Album.AlbumId)
				pc.PreferAlbumGain = true;
			return pc;
		}

		/// <summary>
		/// A user stop marks analytics, clears undo state and, in track mode while playing or
		/// paused, emits accounting with the current positions. That emission must come before the
		/// positions are cleared below.
		/// </summary>
		public void _Stop(bool user = false)
		{
			if (user)
				AnalyticsContextManager.Instance?.MarkUserStop(_zoneid);
			if (user) Log.WriteTrace("Stop");
			Dirty();
			if (user) _ClearUndoState();
			_last_autoswim_track = null;

			if (user && _zonemode == ZoneMode.Track)
			{
				if (IsPlaying || IsPaused)
				{
					if (_queue.CurrentItem != null)
						_EmitPlaybackCompleted(_queue.CurrentItem, _CurrentTrack, natural: false, next: false, killtrack: false, _seekposition, _lastObservedSeekPosition, completionSignal: true);
				}
			}

			_zonestate = ZoneState.Stopped;
			_seekposition = null;
			_lastObservedSeekPosition = null;
			_savedseekposition = null;
			_is_delay_play = false;
			LL_Stop(user);
			_CancelPendingSleep();
		}

		public void _StopWithoutTouchingDatabases()
		{
			// Stops the low-level player and cancels sleep, logging any exception; none of the
			// zone's state fields change.
			try { LL_Stop(true); _CancelPendingSleep(); } catch (Exception exc) { Log.WriteWarning("in _StopWithoutTouchingDatabases: " + exc); }
		}

		/// <summary>
		/// Audio-input sessions get Next before undo state is cleared. Channels skip through the
		/// channel player. In track mode, LoopOne is lifted for the advance so the cursor actually
		/// moves, then restored.
		/// </summary>
		internal void _Next()
		{
			Log.WriteTrace("Next");
			Dirty();

			if (_audioinput_active_session != null)
			{
				_audioinput_active_session.TransportControl(AudioInputTransportControl.Next);
				return;
			}

			_ClearUndoState();

			if (_zonemode == ZoneMode.Channel)
			{

				if (_ll_channelplayer != null)
					_ll_channelplayer.Skip((success) =>
				{

				});
				return;

			}


			bool wasplaying = _zonestate == ZoneState.Playing || _zonestate == ZoneState.Loading || _zonestate == ZoneState.Paused;

			bool wasrepeating = _loop == LoopMode.LoopOne;
			if (wasrepeating)
				_loop = LoopMode.Disabled;


			// Captured because _Stop below clears both positions; they are passed as captured
			// overrides so accounting sees the real progress.
			int? preStopSeek = _seekposition;
			int? preStopLastObservedSeek = _lastObservedSeekPosition;
			if (wasplaying && _queue.CurrentItem != null && _queue.CurrentItem.IsFromSwim)
				_swim.Feedback(_queue.CurrentItem, "skipped");

			if (_NextTrack != null)
			{
				_Stop();


				// Emit per-track accounting for the skipped-from track.
				{
					_Advance(true, next: true, overrideSeek: preStopSeek, overrideLastObservedSeek: preStopLastObservedSeek, overrideLastObservedSeekCaptured: true);
				}

				if (wasplaying)
					_SelectSource((Base.Result result) =>
					{
						if (!result.IsSuccess) return;
						_PlayCurrent();
					});

				if (wasrepeating)
					_loop = LoopMode.LoopOne;
			}
			else
			{
				// With no next track, auto-swim runs unless the zone is in Loop mode; LoopOne is
				// restored first because the advance path is not taken.
				if (_autoswim && _queue.CurrentItem != null && _loop != LoopMode.Loop)
				{
					if (wasrepeating)
						_loop = LoopMode.LoopOne;

					var track = _queue.CurrentItem.CurrentTrack.Track;
					var profileid = _queue.CurrentItem.CurrentTrack.ProfileId;

					Log.WriteTrace("auto-swim based on {0} - {1}", String.Join(", ", track.Album.MainPerformers.Select(x=>x.Name)), track.Title);

					var spec = GetAutoSwimSpec(_queue.CurrentItem);

					_autoswim_in_progress = true;
					var load_id = _swim.SetLoading();
					_state.Music.CreateSwimSession(_zoneid, profileid, _swim.PrepareSpec(spec), null, (Base.Result<ISwimSession> result_swim) =>
					{
						_autoswim_in_progress = false;
						if (!result_swim.IsSuccess)
						{
							_swim.ClearLoading(load_id);
							var event_props = new Dictionary<string, string>();
							var reason = GetProp(result_swim.ErrorText, "reason");
							if (reason != null) event_props["reason"] = reason;
							_state.Alert(new Api.Alert(AlertType.Error, "Radio", "autoswim_error", event_props, ZoneId));
							return;
						}
						Dirty();
						try
						{
							_swim.StartSession(profileid, spec, result_swim.Value,
								(Base.Result result) =>
								{
									_swim.ClearLoading(load_id);

									if (!result.IsSuccess)
									{
										Log.WriteWarning("auto-swim(1) failed to start ({0}). falling back to current album", wasplaying);
										if (_queue.CurrentItem != null)
										{
											if (wasplaying)
											{
												_queue.AdvanceCursor();
											}
										}
										return;
									}
								});
						}
						catch { }
					});
				}
				else if (_loop == LoopMode.Loop && _queue.CurrentItem != null)
				{
					// In Loop mode, _Advance appends a copy of the current item, so there is
					// something to move to.
					_Advance(true, next: true, overrideLastObservedSeek: _lastObservedSeekPosition, overrideLastObservedSeekCaptured: true);
					if (wasplaying)
					{
						_SelectSource((Base.Result result) =>
						{
							if (!result.IsSuccess) return;
							_PlayCurrent();
						});
					}
				}
				else if (wasrepeating)
				{
					_loop = LoopMode.LoopOne;
				}
			}
		}

		/// <summary>
		/// Records the current track's listen while resetting its play state, and clears the
		/// suspended accounting values.
		/// </summary>
		void _ResetTransportTrackPlayState()
		{
			var track = _queue.CurrentItem?.CurrentTrack;
			if (track != null)
				LL_MarkCurrentListenRecorded(track, track.ResetPlayState());
			_ll_suspended_accountingseconds = 0;
			_ll_suspended_accountingmaxpos = 0;
			_ll_suspended_current = null;
			_ll_suspended_props = null;
		}

		/// <summary>
		/// When paused with a position above 0, or with no previous item, the zone stops at the top
		/// of the track. When playing past 4 seconds, or with no previous item, it restarts the
		/// current track. Otherwise it steps back. For example, playing at 3 seconds with history
		/// goes to the previous item, while at 10 seconds it restarts.
		/// </summary>
		void _Previous()
		{
			if (_zonemode == ZoneMode.Track)
			{
				Log.WriteTrace("Previous (Track)");
				Dirty();
				_ClearUndoState();

				if (_zonestate == ZoneState.Paused
					&& ((_seekposition != null && (int)_seekposition > 0) || !_HasPreviousItem)) // if we're paused, and we're positioned, replay from the top
				{
					// Must run before _Stop, because _EmitPreviousPlaybackCompleted emits only
					// while Playing or Paused.
					_EmitPreviousPlaybackCompleted(_queue.CurrentItem, _seekposition, _lastObservedSeekPosition);
					_Stop();
					_ResetTransportTrackPlayState();
				}
				else if (_zonestate == ZoneState.Playing
					&& ((_seekposition != null && (int)_seekposition > 4) || !_HasPreviousItem))
				{
					_EmitPreviousPlaybackCompleted(_queue.CurrentItem, _seekposition, _lastObservedSeekPosition);
					_PlayCurrent();
					_ResetTransportTrackPlayState();
				}
				else
				{
					bool wasplaying = _zonestate == ZoneState.Playing || _zonestate == ZoneState.Loading;
					if (_HasPreviousItem)
					{
						_EmitPreviousPlaybackCompleted(_queue.CurrentItem, _seekposition, _lastObservedSeekPosition);
						_Stop();
						// _Stop runs first, so _Reverse sees a stopped zone and does not restart
						// by itself; the restart happens below if the zone was playing.
						_Reverse();
						_ResetTransportTrackPlayState();
						if (wasplaying)
							_PlayCurrent();
					}
				}
			}
			else if (_audioinput_active_session != null)
			{
				Log.WriteTrace("Previous (AudioInput)");
				Dirty();
				_ClearUndoState();
				_audioinput_active_session.TransportControl(AudioInputTransportControl.Previous);
			}
		}

		void _EmitPreviousPlaybackCompleted(TransportItem item, int? seekSeconds, int? lastObservedSeekSeconds)
		{
			// Reported as not natural but as a skip, using the caller's positions; the last
			// observed position is cleared afterward.
			if (item == null || (_zonestate != ZoneState.Playing && _zonestate != ZoneState.Paused))
				return;
			_EmitPlaybackCompleted(item, item.CurrentTrack, false, true, false, seekSeconds, lastObservedSeekSeconds, true);
			_lastObservedSeekPosition = null;
		}

		/// <summary>
		/// Snapshots for undo, stops, and shows Loading while a swim session is prepared.
		/// </summary>
		public void PreSwim()
		{
			Dirty();
			Log.WriteTrace("Preparing For Swim");

			_SnapshotForUndo();
			_Stop();
			_zonestate = ZoneState.Loading;
		}

		/// <summary>
		/// Now stops at once. On success, Change does nothing. AutoSwim switches to track mode and
		/// appends and plays the first swim item. Now reselects the source, stops, turns off
		/// shuffle and loop, switches to track mode, then appends and plays. On failure the zone
		/// alerts and clears the session, and stops unless this was auto-swim.
		/// </summary>
		public void PlaySwim(Sooid profileid, SwimPriority priority, SwimMediaSpec spec, ISwimSession session, bool is_autoswim = false)
		{
			Dirty();
			Log.WriteTrace("Playing Swim");
			// Only Now stops playback right away, after a snapshot for undo.
			if (priority == SwimPriority.Now)
			{
				_SnapshotForUndo();
				_Stop();
				_zonestate = ZoneState.Loading;
			}

			_swim.StartSession(profileid, spec, session, (Base.Result result) =>
			{
				// The callback can arrive after the zone is disposed.
				if (IsDisposed) return;
				Dirty();

				if (result.IsSuccess)
				{
					switch (priority)
					{
					case SwimPriority.Change:
						break;
					case SwimPriority.AutoSwim:
						_SetMode(ZoneMode.Track);
						if (_swim.Session != null)
						{
							var track = _swim.Advance();
							_queue.InsertEnd(track, true);
							_PlayNow(track, 0);
						}
						break;
					case SwimPriority.Now:
						_SelectSource((Base.Result selectresult) =>
						{
							if (!selectresult.IsSuccess) return;

							_Stop();
							_SetShuffle(false);
							_SetMode(ZoneMode.Track);
							_SetLoop(LoopMode.Disabled);

							if (_swim.Session != null)
							{
								var track = _swim.Advance();
								_queue.InsertEnd(track, true);
								_PlayNow(track, 0);
							}
						});
						break;
					default:
						throw new InvalidOperationException();
					}
				}
				else
				{
					Log.WriteWarning("Swim failed to start ({0}). bailing", result);
					_state.Alert(new Api.Alert(AlertType.Info, "Radio", "played_empty_swim", zoneid: ZoneId));
					_swim.ClearSession();
					if (!is_autoswim)
						_Stop();
				}
			});
		}

		/// <summary>
		/// Seeks relative to the current position in seconds; for example, 30 with -10 seeks to 20.
		/// With no position it reports success without seeking.
		/// </summary>
		void _SeekRelative(int seconds, Base.ResultCallback cb_done)
		{
			if (_seekposition != null)
			{
				_Seek((int)_seekposition + seconds, cb_done);
			}
			else
				cb_done(Base.Status.Success);
		}
	}
}
