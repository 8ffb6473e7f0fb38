/*
 * Drives a zone's transport. It turns low-level playback feedback into zone state, and it
 * implements play, pause, unpause, stop, next, previous, seek, and the start of swim and channel
 * playback. Commands branch on the zone mode (Channel or Queue) and on whether an audio input
 * session is active. The fields _zonestate, _seekposition, _savedseekposition and _is_delay_play
 * are shared across the methods, and state changes are usually preceded by Dirty(). A typical
 * start runs _SelectSource, then _PlayCurrent, which walks the queue through _Advance and passes a
 * channel, an audio input slot or a track to LL_Play. Feedback comes back through OnPlayFeedback,
 * which may advance and play again.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Base;
using Eldelin.Analytics;
using Eldelin.Concurrency;

using Eldelin.Broker.Music;
using Eldelin.Broker.Api;
using Eldelin.Broker.Media;
using Eldelin.Broker.Radianterview;

using Zalsabex.FileSystem;

using Zalsabex.Analytics;

namespace Eldelin.Broker.Transport
{
    public sealed partial class Zone : SharedObject<Zone, TransportThread>,
                                       Api.Zone,
                                       IDisposable
    {
        #region "Play feedback"
        /// <summary>
        /// Works in two passes. The first switch maps the feedback onto _zonestate, or calls _Stop
        /// or _Suspend. The second switch reacts by mode: channel mode stops on an explicit or
        /// unnatural stop, an audio input session gets the feedback forwarded, and queue mode
        /// advances and plays the next track. The hard flag only reaches _Stop in the channel
        /// Stopped case and the audio input slot.
        /// </summary>
        private void OnPlayFeedback(LL_PlayFeedback feedbacktype, bool hard = false)
        {
            Log.WriteInfo("OnPlayFeedback " + feedbacktype);
            SentryHelper.AddBreadcrumb(
                message: $"Playback: {feedbacktype}",
                category: "playback",
                level: Crumb.Info,
                memberName: nameof(OnPlayFeedback));

            // The log line and the breadcrumb are written before this check, so feedback that
            // arrives after disposal is still recorded but changes no state.
            if (_isdisposed) {
                return;
            }

            Dirty();

            switch (feedbacktype)  {
                case LL_PlayFeedback.OnToNext:
                    _zonestate = ZoneState.Playing;
                    break;

                case LL_PlayFeedback.Paused:
                    _zonestate = ZoneState.Paused;
                    break;

                case LL_PlayFeedback.Playing:
                    _zonestate = ZoneState.Playing;
                    break;

                case LL_PlayFeedback.Stopped:
                    _zonestate = ZoneState.Stopped;
                    break;

                // Going through _Stop(false) also clears both seek positions and cancels a pending
                // sleep; setting the state alone would not do that.
                case LL_PlayFeedback.StoppedLoggedOut:
                    _Stop(false);
                    break;

                case LL_PlayFeedback.StoppedEndOfMediaNatural:
                    _seekposition = null;

                    // Rewriting the type to Stopped matters for the second switch. In queue mode
                    // Stopped is ignored, so the end-of-media callback that follows an explicit
                    // _Stop does not advance and start playing again.
                    if (_zonestate == ZoneState.Stopped) {
                        // a call to _Stop() will have put it in to a stopped state, so this is the callback for that.
                        feedbacktype = LL_PlayFeedback.Stopped;
                    }

                    _zonestate = ZoneState.Stopped;
                    break;

                case LL_PlayFeedback.StoppedEndOfMediaUnnatural:
                    _seekposition = null;

                    if (_zonestate == ZoneState.Stopped) {
                        // a call to _Stop() will have put it in to a stopped state, so this is the callback for that.
                        feedbacktype = LL_PlayFeedback.Stopped;
                    }

                    _zonestate = ZoneState.Stopped;
                    break;

                case LL_PlayFeedback.StoppedLostEndpoint:
                    _Suspend(false);
                    break;

                // The restart is deferred to a one-shot timer on the current calling thread, so
                // _Play runs after _Suspend has finished rather than inside this callback.
                case LL_PlayFeedback.ResumeRequired:
                    Log.WriteTrace("got resumerequired. suspending and re-starting");
                    _Suspend(false);
                    CallingThread.Current.AddOneShotTimer(10, () => {
                        _Play();
                    });
                    break;

                case LL_PlayFeedback.Unpaused:
                    _zonestate = ZoneState.Playing;
                    break;
            }

            // Second pass. It uses feedbacktype, which may have been rewritten to Stopped above.
            if (_zonemode == ZoneMode.Channel) {
                switch (feedbacktype) {
                    case LL_PlayFeedback.OnToNext:
                    case LL_PlayFeedback.StoppedEndOfMediaNatural:
                    case LL_PlayFeedback.StoppedLoggedOut:
                        // do nothing
                        break;

                    case LL_PlayFeedback.Stopped:
                        _Stop(hard);
                        break;

                    case LL_PlayFeedback.StoppedEndOfMediaUnnatural:
                        _Stop(false);
                        break;
                }
            } 
            else if (_audioinput_active_session != null) {
                // The audio input play slot decides the follow-up itself; no queue advance happens
                // here.
                _audioinput_active_session?.PlaySlot?.OnZoneFeedback(feedbacktype, hard);
            } 
            else {
                switch (feedbacktype) {
                    case LL_PlayFeedback.OnToNext:
                        _Advance(true);
                        break;

                    case LL_PlayFeedback.StoppedEndOfMediaNatural:
                        _Advance(true);
                        // A sleep pending at track end is cancelled instead of starting the next
                        // track, so playback stays stopped with the cursor already on the next
                        // item.
                        if (_SleepIsPendingAtTrackEnd) {
                            _CancelPendingSleep();
                        }
                        else {
                            _PlayCurrent();
                        }
                        break;

                    case LL_PlayFeedback.StoppedEndOfMediaUnnatural:
                        // This one-shot flag makes a single unnatural end stop playback instead of
                        // retrying. It also resets the flag and the failure counter.
                        if(_stopRetryAfterEndOfMediaUnnatural) {
                            _stopRetryAfterEndOfMediaUnnatural = false;
                            _failcount = 0;
                            _Stop();
                        } else if (++_failcount >= 5) {
                            _state.Alert(new Alert(AlertType.Error, "Transport", "stopping_too_many_failures", null, _zoneid));
                            _failcount = 0;
                            _Stop();
                        } else {
                            _Advance(false, true);
                            _PlayCurrent();
                        }
                        break;

                    case LL_PlayFeedback.StoppedLoggedOut:
                    case LL_PlayFeedback.Stopped:
                        // do nothing
                        break;
                }
            }
        }
        #endregion

        #region Transport Control

        /// <summary>
        /// Does nothing while _module.RadianceMeasurement is set. It unpauses a paused zone and
        /// starts a stopped zone after a successful source selection. A Playing or Loading zone is
        /// left alone.
        /// </summary>
        internal void _Play()
        {
            Log.WriteTrace("Play");
            if (_module.RadianceMeasurement != null) return;

            if (_zonestate == ZoneState.Paused) {
                _Unpause();
            }
            else {
                if (_zonestate == ZoneState.Stopped) {
                    _SelectSource(result => {
                        if (!result.IsSuccess) {
                            return;
                        }

                        _PlayCurrent();
                    });
                }
            }
        }

        /// <summary>
        /// Toggles playback. A playing or loading channel is stopped rather than paused, matching
        /// _Pause. The RadianceMeasurement guard sits only on the branches that start playback, so
        /// pausing still works while it is set. A zone in the Loading state is not started a second
        /// time.
        /// </summary>
        internal void _PlayPause()
        {
            Log.WriteTrace("PlayPause");

            if (IsPlaying || IsLoading) {
                if (_zonemode == ZoneMode.Channel) {
                    _Stop();
                } else {
                    _Pause();
                }

                return;
            }

            if (_zonestate == ZoneState.Paused) {
                if (_module.RadianceMeasurement != null) return;

                _Unpause();
            }
            else if (_zonestate != ZoneState.Loading) {
                if (_module.RadianceMeasurement != null) return;

                _SelectSource(result => {
                    if (!result.IsSuccess) {
                        return;
                    }

                    _PlayCurrent();
                });
            }
        }

        internal void _Pause()
        {
            Dirty();
            Log.WriteTrace("Pause");

            // _zonestate is not set to Paused here; the Paused case in OnPlayFeedback is where it
            // changes.
            if (IsPlaying || IsLoading) {
                if (_zonemode == ZoneMode.Channel) {
                    _Stop();
                } else {
                    _CancelPendingSleep();
                    LL_Pause(true);
                }
            }
        }

        /// <summary>
        /// Three cases. A delayed start in queue mode means a seek made while stopped has put the
        /// zone into Paused with a saved position, and the track is actually started at that
        /// position. A delayed start with an audio input session is handled the same way. Otherwise
        /// a truly paused zone resumes through LL_Pause(false).
        /// </summary>
        private void _Unpause()
        {
            if (_module.RadianceMeasurement != null) return;
            if (_zonemode == ZoneMode.Channel) return;

            Log.WriteTrace("Unpause");

            Dirty();

            // If we are starting and already have gotten a seek event...
            if (_zonemode == ZoneMode.Queue && _is_delay_play && _savedseekposition != null) {
                // The position is copied before the asynchronous source selection. By the time the
                // callback runs, a later _Seek may have changed _savedseekposition or _Stop may
                // have cleared it. For example, saved 30 followed by a seek to 45 plays from 45,
                // while saved 30 followed by a stop plays from 30.
                int seek=(int)_savedseekposition;

                _SelectSource(result => {
                    if (!result.IsSuccess) {
                        return;
                    }

                    Dirty();

                    if (_queue?.CurrentItem?.Tracks != null && _IsAvailable(_queue.CurrentItem)) {
                        Log.WriteTrace("Unsuspend");

                        if (_savedseekposition != null) {
                            // suppress_loading is true, so _PlayCurrent leaves _zonestate as it is
                            // rather than setting Loading.
                            _PlayCurrent((int)_savedseekposition, false, true);
                            _seekposition = (int)_savedseekposition;
                        } else {
                            _PlayCurrent(seek, false, true);
                            _seekposition = seek;
                        }
                    } else {
                        // oops, no tracks here. Advance to playing on the next available track.
                        _Advance(true);
                        _PlayCurrent();
                    }
                    _savedseekposition = null;
                    _is_delay_play = false;
                });

            } else if (_audioinput_active_session != null && _is_delay_play && _savedseekposition != null) {
                Dirty();
                // The seek position is set after the play call, and the play slot is then told
                // about the seek so that it agrees with _seekposition.
                AudioInputSessionPlay(_audioinput_active_session, _savedseekposition);
                _seekposition = (int)_savedseekposition;
                _savedseekposition = null;
                _is_delay_play = false;
                _audioinput_active_session.PlaySlot.OnSeek((int)_seekposition);
            } else if (_zonestate == ZoneState.Paused) {
                LL_Pause(false);
            }
        }

        /// <summary>
        /// Sources are tried in priority order: the channel, then the audio input play slot, then
        /// the queue's current item. Unavailable queue items are counted in _tracks_skipped and
        /// skipped through _Advance, and the loop tries again until a playable item is found or the
        /// queue has no current item. In that last case the method returns without playing or
        /// changing _zonestate.
        /// </summary>
        internal void _PlayCurrent(int? restore_seek_pos = null, bool start_paused = false, bool suppress_loading = false)
        {
            if (_module.RadianceMeasurement != null) return;

            while (true) {
                Dirty();
                // Any explicit play replaces a pending delayed start, so the flag is cleared on
                // every pass.
                _is_delay_play = false;

                if (_channel != null) {
                    if (!suppress_loading) {
                        _zonestate = ZoneState.Loading;
                    }

                    // Channel playback has no seek position.
                    _seekposition = null;
                    LL_Play(_channel.ProfileId, _channel.Channel,
                            new Dictionary<string, string> { { "item_type", "channel" } },
                            null, null);
                    return;
                }

                if (_audioinput_active_session?.PlaySlot != null) {
                    if (!suppress_loading) {
                        _zonestate = ZoneState.Loading;
                    }

                    _seekposition = restore_seek_pos;

                    var opts = new OverridePlaybackParameters();
                    // restore_seek_pos is in seconds and InitialSeekMs in milliseconds, so 12
                    // becomes 12000. A null position stays null through the lifted multiplication.
                    opts.InitialSeekMs = restore_seek_pos * 1000;
                    opts.StartPaused = start_paused;

                    LL_Play(Sooid.Empty, _audioinput_active_session.PlaySlot,
                            new Dictionary<string, string> { { "item_type", "audio_input" } },
                            opts, null);
                    return;
                }

                // With nothing left in the queue, the method leaves without playing.
                if (_queue.CurrentItem == null) {
                    break;
                }

                if (_IsAvailable(_queue.CurrentItem)) {
                    if (!suppress_loading) {
                        _zonestate = ZoneState.Loading;
                    }

                    TransportTrack track = _queue.CurrentItem.CurrentTrack;
                    _seekposition = restore_seek_pos;
                    LL_Play(track.ProfileId, track, _queue.CurrentItem.AnalyticsProps,
                            _OverridePlayParameters(track, restore_seek_pos, start_paused), null);
                    return;
                }

                // The item is unavailable. The method advances and retries in the next loop pass.
                _tracks_skipped++;
                _Advance();
            }
        }

        /// <summary>
        /// Pops history entries until one can be set as the queue cursor, discarding entries whose
        /// item or track no longer exists. It gives up when the history is drained. Playback
        /// restarts only if the zone was playing or loading; a paused zone stays paused.
        /// </summary>
        private void _Reverse()
        {
            if (_zonemode == ZoneMode.Queue) {
                if (_history.IsEmpty) {
                    return;
                }

                Dirty();

                // Captured before the cursor moves.
                bool    wasplaying = (_zonestate == ZoneState.Playing || _zonestate == ZoneState.Loading);

                long    itemid;
                int     trackindex;
                do {
                    if (!_history.TryPop(out itemid, out trackindex)) {
                        return;
                    }
                } while (!_queue.TrySetCursor(itemid, trackindex));

                if (wasplaying) {
                    _SelectSource(result => {
                        if (!result.IsSuccess) {
                            return;
                        }

                        _PlayCurrent();
                    });
                }
            } else if (_audioinput_active_session != null) {
                _audioinput_active_session.TransportControl(AudioInputTransportControl.Previous);
            }
        }

        internal bool _IsAvailable(TransportTrack track)
        {
            return track.Track.IsAvailable && track.Track.IsPlayable;
        }

        /// <summary>
        /// An item is judged by its first track only; an item with no tracks is unavailable.
        /// </summary>
        internal bool _IsAvailable(TransportItem item)
        {
            return item.Tracks.Count > 0 && _IsAvailable(item.Tracks[0]);
        }

        /// <summary>
        /// In queue mode it records the current position in history and first tries the next track
        /// of the same item. Otherwise it finishes the item (swim feedback, playlist requeue) and
        /// moves the cursor forward to an available item. When it runs out of items, it either
        /// starts an asynchronous auto-swim or pulls items from the existing swim session. natural
        /// marks the end of a track; next marks a skip from _Next.
        /// </summary>
        internal void _Advance(bool natural = false, bool killtrack = false, bool next = false)
        {
            if (_zonemode == ZoneMode.Queue) {
                Log.WriteDebug("_Advance (Track)");

                Dirty();
                // The position is reset to 0, not null, unlike _Stop.
                _seekposition = 0;
                _last_autoswim_track = null;

                if (_queue.CurrentItem != null) {
                    // The position is pushed before moving, so _Reverse can return to it.
                    _history.Push(_queue.CurrentItem.ItemId, _queue.CurrentItem.TrackIndex);
                }

                TransportTrack nexttrack = _NextTrack;
                if (nexttrack != null) {
                    TransportItem item = _queue.CurrentItem;

                    // moving on to another track within the same item
                    if (ReferenceEquals(nexttrack.Item, item) && _IsAvailable(nexttrack.Item)) {
                        _queue.Dirty();
                        item.TrackIndex = item.Tracks.IndexOf(nexttrack);
                        _queue.TrySetCursor(item, item.TrackIndex);

                        // Diagnostic logging gated by _rrd1305_bit; it has no effect on the
                        // advance.
                        if (_rrd1305_bit.GetBool(false)) {
                            string itemtype = "(none)";
                            if (item.AnalyticsProps != null && item.AnalyticsProps.TryGetValue("item_type", out string value)) {
                                itemtype = value;
                            }

                            string storage = _state?.Storage?.GetStorageBackendById(nexttrack.Track.ContentLocation.LocationId)?.DisplayName ?? "(unknown)";

                            Log.WriteInfo("[RRD-1305] within-item advance to TrackIndex={0} of {1}: trackid={2} '{3}' storage='{4}' contentlocation={5} item.IsFromSwim={6} item.IsFromMix={7} item_type={8}",
                                          item.TrackIndex, item.Tracks.Count, nexttrack.Track.TrackId, nexttrack.Track.Title,
                                          storage, nexttrack.Track.ContentLocation, item.IsFromSwim, item.IsFromMix, itemtype);
                        }

                        return;
                    }
                }

                if (_queue.CurrentItem != null) {
                    // played_to_end feedback is sent only for a natural end, never for a skip from
                    // _Next.
                    if (natural && !next && _queue.CurrentItem.IsFromSwim) {
                        _swim.Feedback(_queue.CurrentItem, "played_to_end");
                    }

                    // For a playlist loop, a copy of the finished item with a fresh item id is
                    // reset and appended. For example, with queue A, B, finishing A appends A'
                    // after B, so the queue cycles in order.
                    if (_loop == LoopMode.Playlist && _IsAvailable(_queue.CurrentItem)) {
                        TransportItem again = _queue.CurrentItem.WithItemId(GetNextItemId());
                        again.Reset();
                        _queue.InsertEnd(again, true);
                    }
                }

                while (true) {
                    if (_queue.Cursor != null) {
                        // The index of the item being left is reset to 0, so it starts from its
                        // first track if it is played again.
                        _queue.CurrentItem.TrackIndex = 0;
                        _queue.AdvanceCursor();
                    }

                    if (_queue.CurrentItem != null && _IsAvailable(_queue.CurrentItem)) {
                        return;
                    }

                    // When no swim session exists and auto-swim is on, a session is requested from
                    // the current item and the method returns at once, leaving the cursor where it
                    // is. In the callback, a zone that was playing, loading or paused plays the
                    // swim as Override. Otherwise the zone is stopped, the swim is inserted, and
                    // the cursor is advanced onto it without playing.
                    if (_swim.Session == null && _autoswim && _queue.CurrentItem != null) {
                        Sooid                 profileid = _queue.CurrentItem.CurrentTrack.ProfileId;
                        SwimMediaSpec           spec    = GetAutoSwimSpec(_queue.CurrentItem);

                        bool    wasplaying = (_zonestate == ZoneState.Playing || _zonestate == ZoneState.Loading || _zonestate == ZoneState.Paused);

                        // _autoswim_in_progress stays true until the callback runs. The loading
                        // token is cleared in finally, so it is released even if the handling
                        // throws.
                        _autoswim_in_progress = true;
                        var loadid = _swim.SetLoading();
                        _state.Music.CreateSwimSession(_zoneid, profileid,
                                                       _swim.PrepareSpec(spec), null,
                                                       result => {
                                                           try {
                                                               _autoswim_in_progress = false;
                                                               if (result.IsSuccess) {
                                                                   if (wasplaying) {
                                                                       PlaySwim(profileid, SwimPriority.Override, spec, result.Value, true);
                                                                   }
                                                                   else {
                                                                       _Stop();
                                                                       PlaySwim(profileid, SwimPriority.Insert, spec, result.Value, true);

                                                                       _Advance(true);
                                                                   }
                                                               }
                                                               else {
                                                                   Log.WriteWarning("Failed to create autoswim session: {0}", result);
                                                               }
                                                           } finally {
                                                               _swim.ClearLoading(loadid);
                                                           }
                                                       }, false);
                        return;
                    }

                    // Swim items are pulled only when looping is off.
                    TransportItem   swimitem = _swim.Session != null && _swim.NextItem != null && _loop == LoopMode.Off ? _swim.Advance() : null;

                    if (swimitem == null) {
                        return;
                    }

                    // An unavailable swim item, or one the cursor cannot be set to, is skipped,
                    // and the loop pulls another.
                    if (_IsAvailable(swimitem)) {
                        _queue.InsertEnd(swimitem, false);

                        if (_queue.TrySetCursor(swimitem, 0)) {
                            return;
                        }
                    }
                }
            }
            else if (_audioinput_active_session != null) {
                Log.WriteDebug("_Advance (AudioInput)");
                _audioinput_active_session.TransportControl(AudioInputTransportControl.Next);
            }
        }

        /// <summary>
        /// Changing mode always stops playback first, and _channel is dropped when the new mode is
        /// not Channel. Setting the same mode is a no-op that does not stop.
        /// </summary>
        private void _SetMode(ZoneMode new_mode)
        {
            if (_zonemode == new_mode) {
                return;
            }

            Dirty();
            _Stop();

            if (new_mode != ZoneMode.Channel) {
                _channel = null;
            }

            _zonemode = new_mode;
        }

        /// <summary>
        /// The state and both seek positions are reset before LL_Stop. A later end-of-media
        /// feedback therefore finds Stopped and is treated as a plain stop in OnPlayFeedback. A
        /// user stop also clears the undo state.
        /// </summary>
        public void _Stop(bool user = false)
        {
            if(user) Log.WriteTrace("Stop");
            Dirty();

            if (user) {
                _ClearUndoState();
            }

            _last_autoswim_track = null;
            _zonestate = ZoneState.Stopped;
            _seekposition = null;
            _savedseekposition = null;
            LL_Stop(user);
            _CancelPendingSleep();
        }

        /// <summary>
        /// Stops only the low-level player and any pending sleep, without touching zone fields.
        /// Exceptions are logged and swallowed.
        /// </summary>
        public void _StopWithoutTouchingDatabases() 
        {
            try {
                LL_Stop(true);
                _CancelPendingSleep();
            }
            catch (Exception x) {
                Log.WriteWarning("in _StopWithoutTouchingDatabases: " + x);
            }
        }

        internal void _Next()
        {
            Log.WriteTrace("Next");

            Dirty();

            // The audio input session handles the skip itself, before the undo state is cleared.
            if (_audioinput_active_session != null) {
                _audioinput_active_session.TransportControl(AudioInputTransportControl.Next);
                return;
            }

            _ClearUndoState();

            if (_zonemode == ZoneMode.Channel) {
                // The zone shows Loading only if the channel player reports that the skip was
                // accepted.
                _ll_channelplayer?.Skip( (b) => { if (b) { _zonestate = ZoneState.Loading; } } );
                return;
            }

            // A Track loop is switched off during the skip and restored on each path below.
            bool    stop_loop   = _loop == LoopMode.Track;

            if (stop_loop) {
                _loop = LoopMode.Off;
            }

            bool    wasplaying = (_zonestate == ZoneState.Playing || _zonestate == ZoneState.Loading || _zonestate == ZoneState.Paused);

            if (wasplaying && _queue.CurrentItem != null && _queue.CurrentItem.IsFromSwim) {
                _swim.Feedback(_queue.CurrentItem, "skipped");
            }

            // With a next track, the zone stops, advances as a skip, and restarts only if it was
            // playing, loading or paused. A paused zone therefore starts playing after Next.
            if (_NextTrack != null) {
                _Stop();
                _Advance(true /* natural */, false /* killtrack */, true /* next */);

                if (wasplaying) {
                    _SelectSource(selectresult => {
                        if (!selectresult.IsSuccess) {
                            return;
                        }

                        _PlayCurrent();
                    });
                }

                if (stop_loop) {
                    _loop = LoopMode.Track;
                }
            }
            else if (_autoswim && _queue.CurrentItem != null && _loop != LoopMode.Playlist) {
                if (stop_loop) {
                    _loop = LoopMode.Track;
                }

                TrackLite               track   = _queue.CurrentItem.CurrentTrack.Track;
                Sooid                 profileid = _queue.CurrentItem.CurrentTrack.ProfileId;
                SwimMediaSpec           spec    = GetAutoSwimSpec(_queue.CurrentItem);

                Log.WriteTrace("auto-swim based on {0} - {1}",
                               String.Join(", ", track.Album.MainPerformers.Select(x => x.Name)),
                               track.Title);

                _autoswim_in_progress = true;
                var loadid = _swim.SetLoading();
                _state.Music.CreateSwimSession(_zoneid, profileid,
                                               _swim.PrepareSpec(spec), null,
                                               result => {
                                                   try {
                                                       _autoswim_in_progress = false;
                                                       if (result.IsSuccess) {
                                                           if (wasplaying) {
                                                               PlaySwim(profileid, SwimPriority.Override, spec, result.Value, true);
                                                           }
                                                           else {
                                                               _Stop();
                                                               PlaySwim(profileid, SwimPriority.Insert, spec, result.Value, true);

                                                               _Advance(true, false, true);
                                                           }
                                                       }
                                                       else {
                                                           Log.WriteWarning("Failed to create autoswim session: {0}", result);
                                                       }
                                                   } finally {
                                                       _swim.ClearLoading(loadid);
                                                   }
                                               }, false);
            }
            else {
                // With a playlist loop and no next track, _Advance requeues the current item and
                // moves onto the queue.
                if (_loop == LoopMode.Playlist && _queue.CurrentItem != null) {
                    _Advance(true, false, true);
                    if (wasplaying) {
                        _SelectSource(result => {
                            if (!result.IsSuccess) {
                                return;
                            }

                            _PlayCurrent();
                        });
                    }
                } else if(stop_loop) {
                    _loop = LoopMode.Track;
                }
            }
        }

        /// <summary>
        /// Clears the current track's play state and the suspended accounting fields, so a restart
        /// counts as a fresh play.
        /// </summary>
        private void _ResetTransportTrackPlayState() {
            TransportTrack current_track = _queue.CurrentItem?.CurrentTrack;

            current_track?.ResetPlayState();

            _ll_suspended_accountingseconds  = 0;
            _ll_suspended_accountingmaxpos   = 0;
            _ll_suspended_current            = null;

            _ll_suspended_props              = null;
        }

        /// <summary>
        /// Paused with a position above 0, or with no previous item, only stops and resets. Playing
        /// above 4 seconds, or with no previous item, restarts the current track. Otherwise the
        /// zone goes back. For example, playing at 3 s with history goes back, and at 10 s
        /// restarts. A null position compares false, so it falls through to going back.
        /// </summary>
        private void _Previous()
        {
            if (_zonemode == ZoneMode.Queue) {
                Log.WriteTrace("Previous (Track)");

                Dirty();
                _ClearUndoState();

                if (_zonestate == ZoneState.Paused && (_seekposition > 0 || !_HasPreviousItem)) {
                    _Stop();
                    _ResetTransportTrackPlayState();
                    return;
                }

                if (_zonestate == ZoneState.Playing && (_seekposition > 4 || !_HasPreviousItem)) {
                    _PlayCurrent();

                    _ResetTransportTrackPlayState();
                    return;
                }

                bool    wasplaying = (_zonestate == ZoneState.Playing || _zonestate == ZoneState.Loading);

                if(_HasPreviousItem) {
                    _Stop();
                    // _Stop runs first, so _Reverse sees Stopped and does not restart by itself.
                    // The restart happens here through _PlayCurrent, using the wasplaying captured
                    // before the stop.
                    _Reverse();
                    _ResetTransportTrackPlayState();

                    if (wasplaying) {
                        _PlayCurrent();
                    }
                }
            } else if (_audioinput_active_session != null) {
                Log.WriteTrace("Previous (AudioInput)");

                Dirty();
                _ClearUndoState();

                _audioinput_active_session.TransportControl(AudioInputTransportControl.Previous);
            }
        }

        /// <summary>
        /// Takes an undo snapshot and stops, then shows Loading while the swim session is being
        /// prepared.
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
        /// Replacament snapshots for undo and stops at once. When the session starts, Insert only
        /// keeps the session, Override switches to queue mode and plays the first swim item now,
        /// and Replacament also turns shuffle off and loop off after source selection. Any other
        /// priority throws inside the callback. On failure an alert is raised and the session
        /// cleared, and only a non-auto swim stops playback.
        /// </summary>
        public void PlaySwim(Sooid profileid, SwimPriority priority, SwimMediaSpec spec, ISwimSession session, bool is_autoswim = false)
        {
            Dirty();
            Log.WriteTrace("Playing Swim");
            
            if(priority == SwimPriority.Replacament) {
                _SnapshotForUndo();
                _Stop();
                _zonestate = ZoneState.Loading;
            }

            _swim.StartSession(profileid, spec, session, result => {
                // The session callback may arrive after the zone is disposed.
                if (IsDisposed) {
                    return;
                }
                Dirty();

                if (result.IsSuccess) {
                    switch(priority) {
                        case SwimPriority.Insert:
                            break;
                        case SwimPriority.Override:
                            _SetMode(ZoneMode.Queue);
                            if(_swim.Session != null) {
                                var item = _swim.Advance();
                                _queue.InsertEnd(item, true);
                                _PlayNow(item, 0);
                            }
                            break;
                        case SwimPriority.Replacament:
                            _SelectSource(selectresult => {
                                if (!selectresult.IsSuccess) {
                                    return;
                                }

                                _Stop();
                                _SetShuffle(false);
                                _SetMode(ZoneMode.Queue);
                                _SetLoop(LoopMode.Off);

                                if (_swim.Session != null) {
                                    var item = _swim.Advance();
                                    _queue.InsertEnd(item, true);
                                    _PlayNow(item, 0);
                                }
                            });
                            break;
                        default:
                            throw new InvalidOperationException();
                    }
                }
                else {
                    Log.WriteWarning("Swim failed to start ({0}). bailing", result);

                    _state.Alert(new Alert(AlertType.Warn, "Radio", "played_empty_swim", null, ZoneId));

                    _swim.ClearSession();
                    if (!is_autoswim) {
                        _Stop();
                    }
                }
            });
        }
        #endregion

        /// <summary>
        /// With no known position, it reports success without seeking. Otherwise it seeks relative
        /// to the position: 50 with -10 seeks to 40.
        /// </summary>
        private void _SeekRelative(int seconds, ResultCallback cb_done)
        {
            if (_seekposition != null) {
                _Seek((int)_seekposition + seconds, cb_done);
            } else {
                cb_done.Invoke(new Result(Status.Success));
            }
        }
        /// <summary>
        /// Seeking is refused for channels, when there is no queue item and no seekable audio
        /// input, and when the zone is neither playing nor paused. The target is clamped: -5
        /// becomes 0, and 400 on a 300 s track becomes 300.
        /// </summary>
        private void _Seek(int seconds, ResultCallback cb_done)
        {
            Log.WriteTrace("Seek {0}", seconds);

            if ((_channel != null) ||
                (_queue.CurrentItem == null && (_audioinput_active_session?.PlaySlot?.Info.IsSeekAllowed != true)) ||
                (!IsPlaying && !IsPaused)) {
                cb_done.Invoke(new Result(new Status("SeekNotAllowed")));
                return;
            } 

            if (seconds < 0) seconds = 0;
            if (_CurrentTrack != null && seconds > _CurrentTrack.Track.LengthSeconds) seconds = _CurrentTrack.Track.LengthSeconds;

            // A delayed start is already pending, so only the saved position is updated; _Unpause
            // starts there later.
            if (_is_delay_play && _zonestate == ZoneState.Paused) {
                Dirty();
                _savedseekposition = seconds;
                _seekposition = seconds;
                cb_done.Invoke(new Result(Status.Success));

            } else if ( _zonestate == ZoneState.Stopped) {
                // A seek while stopped turns into a delayed start: the zone becomes Paused with
                // _is_delay_play set, and nothing plays until _Unpause.
                Dirty();
                _is_delay_play = true;
                _zonestate = ZoneState.Paused;
                _savedseekposition = seconds;
                _seekposition = seconds;
                cb_done.Invoke(new Result(Status.Success));

            } else {
                Dirty();
                _seekposition = seconds;
                // The caller is notified only after the low-level seek completes.
                LL_Seek(seconds, () => { cb_done.Invoke(new Result(Status.Success)); });
            }
        }

        #region OverridePlayParameters

        /// <summary>
        /// The initial seek is converted from seconds to milliseconds. Album gain is preferred when
        /// the current and next tracks share an album; these are the zone's tracks, not the track
        /// parameter.
        /// </summary>
        private OverridePlaybackParameters _OverridePlayParameters(TransportTrack track, int? restore_seek_pos = null, bool start_paused = false)
        {
            var opts = new OverridePlaybackParameters();
            if (restore_seek_pos != null) {
                opts.InitialSeekMs = Convert.ToInt32(restore_seek_pos) * 1000;
            }
            if (start_paused) {
                opts.StartPaused= true;
            }

            if (_CurrentTrack != null && _NextTrack != null &&
                _CurrentTrack.Track.Album.AlbumId == _NextTrack.Track.Album.AlbumId) {
                opts.PreferAlbumGain = true;
            }

            return opts;
        }

        #endregion

        #region Channel

        /// <summary>
        /// After a successful source selection it snapshots for undo and switches to Channel mode.
        /// _SetMode stops playback but keeps _channel in Channel mode. _channel is set after the
        /// switch, and _PlayCurrent then picks it before any queue item.
        /// </summary>
        private void _PlayChannel(Sooid profileid, PlayParameters parameters, ChannelMedia media)
        {
            Log.WriteTrace("Playing Channel");

            _SelectSource(result => {
                if (!result.IsSuccess) {
                    return;
                }

                _SnapshotForUndo();
                _SetMode(ZoneMode.Channel);

                _channel = _MakeTransportChannel(profileid, media);

                _PlayCurrent();
            });
        }
        #endregion
    }
}
