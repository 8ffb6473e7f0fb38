/*
 * Turns the zone's queue, swim session, channel and audio input state into a published ZoneStatus,
 * and starts an auto-swim session when playback is about to run out. The derived properties pick
 * the current track and the next item and track from the play mode, the loop mode, the queue and
 * the swim session. ev_threadexit first ends the mutation phase of the swim, queue and history
 * lists and saves the channel. Only when the zone is marked dirty does it go on to hand the next
 * track to the low-level player, recompute the allowed-action flags and save the seek position. It
 * then loads the waveform, reports skipped tracks, builds the status and pushes it to endpoints
 * and subscribers. GetAutoSwimSpec and AutoSwim are reached from that pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Music;
using Zalsabex.Concurrency;
using Zalsabex.Logging;

namespace Zalsabex.Broker.Transport
{
    public sealed partial class Zone : SharedObject<Zone, TransportThread>, Zalsabex.Broker.Api.Zone, IDisposable
    {
        //
        // INDICIES
        //
        internal TransportTrack _CurrentTrack
        {
            // Null outside Track mode. Otherwise it returns the current track of the queue's
            // current item, or null when the queue has no current item.
            get
            {
                if (_zonemode != ZoneMode.Track)
                {
                    return null;
                }
                
                return _queue.CurrentItem?.CurrentTrack;
            }
        }

        /// <summary>
        /// Returns the item that holds the track after the current one, checked in this order.
        /// LoopOne repeats the current item. A current item with a further track stays current.
        /// Loop falls back to the current item when the queue has no next item. Otherwise the swim
        /// session's next item follows the queue. Example: an album item on its last track, with no
        /// later queue item and loop disabled, yields _swim.NextItem.
        /// </summary>
        internal TransportItem _NextItem
        {
            get
            {
                if (_zonemode != ZoneMode.Track)
                {
                    return null;
                }
                
                if (_queue.CurrentItem != null)
                {
                    if (_loop == LoopMode.LoopOne)
                    {
                        return _queue.CurrentItem;
                    }
                    else if (_queue.CurrentItem.NextTrack != null)
                    {
                        return _queue.CurrentItem;
                    }
                }
                
                if (_loop == LoopMode.Loop)
                {
                    return _queue.NextItem ?? _queue.CurrentItem;
                }
                else
                {
                    return _queue.NextItem ?? _swim.NextItem;
                }
            }
        }
        
        /// <summary>
        /// Mirrors _NextItem but returns a track, so each branch here must match the one in
        /// _NextItem. ev_threadexit pairs this track with _NextItem.AnalyticsProps when it queues
        /// the next track. A new item always starts at its first track.
        /// </summary>
        internal TransportTrack _NextTrack
        {
            get
            {
                if (_zonemode != ZoneMode.Track)
                {
                    return null;
                }
                
                if (_queue.CurrentItem != null)
                {
                    if (_loop == LoopMode.LoopOne)
                    {
                        return _queue.CurrentItem.CurrentTrack;
                    }
                    else if (_queue.CurrentItem.NextTrack != null)
                    {
                        return _queue.CurrentItem.NextTrack;
                    }
                }
                
                if (_loop == LoopMode.Loop)
                {
                    // Under Loop, when the queue has no next item, this returns the first track of
                    // the current item, so a last item that has run out starts again from its own
                    // first track.
                    return _queue.NextItem?.Tracks[0] ?? _queue.CurrentItem?.Tracks[0];
                }
                else
                {
                    return _queue.NextItem?.Tracks[0] ?? _swim.NextItem?.Tracks[0];
                }
            }
        }

        public ZoneStatus LastStatus 
        {
            // Returns the status that ev_threadexit last stored, read through the SharedObject
            // Read accessor.
            get { return Read(self => self._last_status); }
        }


        /// <summary>
        /// Builds the swim spec that seeds an auto-swim from the item's first track; First() throws
        /// if the item has no tracks. A missing mode counts as Track. Every branch sets
        /// IncludeHidden to false and IsAutoSwim to true. Modes whose data is missing fall back:
        /// Performer falls back to Album, and Composer and Work fall back to Track. Genre always
        /// yields a Track spec.
        /// </summary>
        private Broker.Music.SwimMediaSpec GetAutoSwimSpec(TransportItem item)
        {
            TrackLite track = item.Tracks.First().Track;
            TransportAutoSwimMode autoswimMode = item.AutoSwimMode ?? TransportAutoSwimMode.Track;
            switch (autoswimMode)
            {
                case TransportAutoSwimMode.Album:
                {
                    Log.WriteInfo("Album Auto-Swim");
                    Broker.Music.SwimMediaSpec spec = new Broker.Music.SwimMediaSpec();
                    spec.AlbumIds.Add(track.Album.AlbumId);
                    spec.IncludeHidden = false;
                    spec.IsAutoSwim = true;
                    return spec;
                }
                case TransportAutoSwimMode.Performer:
                {
                    // Collects performer and conductor credits plus the album's main performers,
                    // drops unknown-composer and various-artists entries, and removes duplicate
                    // IDs. Example: performer credit 7, conductor 9 and album main performer 7
                    // give [7, 9].
                    System.Collections.Generic.List<long> performerIds =
                        track.Credits
                            .Where(x => x.Type == CreditType.Performer || x.Type == CreditType.Performer ||
                                        x.Type == CreditType.Conductor)
                            .Select(x => x.Performer).Concat(track.Album.MainPerformers)
                            .Where(x => !x.IsUnknownComposer && !x.IsVariousArtists).Select(x => x.PerformerId)
                            .Distinct().ToList();
                    // An empty list means every candidate was a placeholder or there were no
                    // credits, so the spec falls back to the album.
                    if (performerIds.Count > 0)
                    {
                        Log.WriteInfo("Artist Auto-Swim");
                        Broker.Music.SwimMediaSpec spec = new Broker.Music.SwimMediaSpec();
                        foreach (long performerId in performerIds)
                        {
                            spec.PerformerIds.Add(performerId);
                        }
                        
                        spec.IncludeHidden = false;
                        spec.IsAutoSwim = true;
                        return spec;
                    }
                    Log.WriteInfo("Album Auto-Swim (fallback from artist)");
                    {
                        Broker.Music.SwimMediaSpec spec = new Broker.Music.SwimMediaSpec();
                        spec.AlbumIds.Add(track.Album.AlbumId);
                        spec.IncludeHidden = false;
                        spec.IsAutoSwim = true;
                        return spec;
                    }        
                }
                case TransportAutoSwimMode.Genre:
                {
                    Log.WriteInfo("Track Auto-Swim (fallback from genre)");
                    Broker.Music.SwimMediaSpec spec = new Broker.Music.SwimMediaSpec();
                    spec.TrackIds.Add(track.TrackId);
                    spec.IncludeHidden = false;
                    spec.IsAutoSwim = true;
                    return spec;
                }
                case TransportAutoSwimMode.Composer:
                {
                    // Joins composer credits with the composers of the performed work. Without a
                    // performance the null check supplies an empty array, and the cast gives both
                    // sides of ?? the same type. Placeholders and duplicate IDs are removed as in
                    // the performer branch.
                    System.Collections.Generic.List<long> composerIds =
                        track.Credits.Where(x => x.Type == CreditType.Composer).Select(x => x.Performer)
                            .Concat((IEnumerable<PerformerLite>)track.Performance?.Work.Composers ?? Array.Empty<PerformerLite>())
                            .Where(x => !x.IsUnknownComposer && !x.IsVariousArtists).Select(x => x.PerformerId)
                            .Distinct().ToList();
                    if (composerIds.Count > 0)
                    {
                        Log.WriteInfo("Composer Auto-Swim");
                        Broker.Music.SwimMediaSpec spec = new Broker.Music.SwimMediaSpec();
                        foreach (long composerId in composerIds)
                        {
                            spec.ComposerIds.Add(composerId);
                        }
                        
                        spec.IncludeHidden = false;
                        spec.IsAutoSwim = true;
                        return spec;
                    }
                    Log.WriteInfo("Track Auto-Swim (fallback from composer)");
                    {
                        Broker.Music.SwimMediaSpec spec = new Broker.Music.SwimMediaSpec();
                        spec.TrackIds.Add(track.TrackId);
                        spec.IncludeHidden = false;
                        spec.IsAutoSwim = true;
                        return spec;
                    }
                }
                case TransportAutoSwimMode.Work:
                {
                    // A work spec needs the track's performance; tracks without one fall back to a
                    // single-track spec.
                    if (track.Performance != null)
                    {
                        Log.WriteInfo("Work Auto-Swim");
                        Broker.Music.SwimMediaSpec spec = new Broker.Music.SwimMediaSpec();
                        spec.WorkIds.Add(track.Performance.Work.WorkId);
                        spec.IncludeHidden = false;
                        spec.IsAutoSwim = true;
                        return spec;
                    }
                    Log.WriteInfo("Track Auto-Swim (fallback from work)");
                    {
                        Broker.Music.SwimMediaSpec spec = new Broker.Music.SwimMediaSpec();
                        spec.TrackIds.Add(track.TrackId);
                        spec.IncludeHidden = false;
                        spec.IsAutoSwim = true;
                        return spec;
                    }
                }
                case TransportAutoSwimMode.Track:
                {
                    Log.WriteInfo("Track Auto-Swim");
                    Broker.Music.SwimMediaSpec spec = new Broker.Music.SwimMediaSpec();
                    spec.TrackIds.Add(track.TrackId);
                    spec.IncludeHidden = false;
                    spec.IsAutoSwim = true;
                    return spec;
                }
                // Any mode value without its own case gets the same single-track spec as Track.
                default:
                {
                    Log.WriteInfo("Track Auto-Swim (default)");
                    Broker.Music.SwimMediaSpec spec = new Broker.Music.SwimMediaSpec();
                    spec.TrackIds.Add(track.TrackId);
                    spec.IncludeHidden = false;
                    spec.IsAutoSwim = true;
                    return spec;
                }
            }
        }

        /// <summary>
        /// Starts a swim session asynchronously, seeded from the queue's current track, and does
        /// nothing without a current item. _last_autoswim_track limits each track to one request,
        /// even though ev_threadexit calls this on every dirty pass in the last 30 seconds.
        /// _can_autoswim_now uses the same check.
        /// </summary>
        private void AutoSwim()
        {
            if (_queue.CurrentItem == null)
            {
                return;
            }

            TrackLite track = _queue.CurrentItem.CurrentTrack.Track;
            // The comparison is by reference, so the same TrackLite instance never triggers a
            // second request.
            if (track != null && _last_autoswim_track != track)
            {
                _last_autoswim_track = track;
                Log.WriteTrace("auto-swim based on {0} - {1}", String.Join(", ", track.Album.MainPerformers.Select(x => x.Name)), track.Title);
                // The profile is taken before the request, so the session is played under the
                // profile of the track that triggered it, even if the current item changes before
                // the callback.
                Sooid profileid = _queue.CurrentItem.CurrentTrack.ProfileId;
                Broker.Music.SwimMediaSpec spec = GetAutoSwimSpec(_queue.CurrentItem);
                _autoswim_in_progress = true;
                // SetLoading returns an id that ClearLoading takes back in the callback's finally
                // block. Loading is therefore cleared on success, on failure and when PlaySwim
                // throws.
                int load_id = _swim.SetLoading();
                _state.Music.CreateSwimSession(_zoneid, profileid, _swim.PrepareSpec(spec), null, (Result<ISwimSession> result) => {
                    try
                    {
                        // Cleared before the result is checked, so a failed request does not leave
                        // the in-progress flag set.
                        _autoswim_in_progress = false;
                        if (result.IsSuccess)
                        {
                            PlaySwim(profileid, SwimPriority.AutoSwim, spec, result.Value, true);
                        }
                        else
                        {
                            Log.WriteWarning("Failed to create autoswim session: {0}", result);
                        }
                    }
                    finally
                    {
                        _swim.ClearLoading(load_id);
                    }
                }, false);
            }
        }

        /// <summary>
        /// Delegates to the start guard; this is separate from _zonestate, which the four checks
        /// below read.
        /// </summary>
        internal bool IsStartingPlayback
        {
            get { return _start_guard.IsStarting; }
        }

        /// <summary>
        /// Each of these four properties compares _zonestate with a single value, so at most one of
        /// them is true at a time.
        /// </summary>
        public bool IsPlaying
        {
            get
            {
                return _zonestate == ZoneState.Playing;
            }
        }
        
        public bool IsPaused
        {
            get
            {
                return _zonestate == ZoneState.Paused;
            }
        }
        
        public bool IsLoading
        {
            get
            {
                return _zonestate == ZoneState.Loading;
            }
        }
        
        public bool IsStopped
        {
            get
            {
                return _zonestate == ZoneState.Stopped;
            }
        }
        
        //
        // THREAD
        //
        public void ev_threadexit()
        {
            // Ends the mutation phase on the swim, queue and history lists before the code below
            // reads _queue and _swim through the derived properties.
            _swim.EndMutation();
            _queue.EndMutation();
            _history.EndMutation();

            //
            // Save channel
            //
            if (!ReferenceEquals(_channel, _db_channel) || _channel != null && _channel.IsDirty) {
                // Saves when the channel object was replaced since the last save, or was changed
                // in place. A null channel deletes the stored one.
                bool saved = _channel != null
                           ? _db.PutChannel(_channel.ToChannelRecord())
                           : _db.DeleteChannel();

                // The saved reference and the dirty flag are updated only on success, so a failed
                // write is tried again on the next exit. Example: setting the channel to null
                // deletes it, and once the delete returns true, _db_channel becomes null and no
                // further writes follow.
                if (saved) {
                    _channel?.ClearDirty();
                    _db_channel = _channel;
                }
            }

            // Everything below runs only when something marked the zone dirty. The flag is reset
            // first, so the next pass needs a new change.
            if (_dirty)
            {   
                // 
                // Disable dirty
                //
                _dirty = false;

                //
                // Auto-swim near the end of the last track
                //
                if (_queue.CurrentItem != null && _autoswim && _swim.Session == null && _queue.NextItem == null
                    && _queue.CurrentItem.NextTrack == null && _zonestate == ZoneState.Playing && _loop != LoopMode.Loop)
                {
                    // This point is reached only on the last track of the last queue item, with no
                    // swim session, while playing and not in Loop mode.
                    TrackLite autoswim_track = _queue.CurrentItem.CurrentTrack.Track;
                    // A missing seek position counts as 0. Example: on a 240-second track, seek
                    // 211 is past 210 and starts the auto-swim, while seek 210 does not.
                    if (_seekposition.GetValueOrDefault() > autoswim_track.LengthSeconds - 30)
                    {
                        AutoSwim();
                    }
                }

                // An audio input session whose play slot is empty is deactivated before the
                // next-item handling below checks for a session.
                if (_audioinput_active_session != null && _audioinput_active_session.PlaySlot == null)
                {
                    DeactivateAudioInputSession();
                }
                
                // With a sleep pending at the end of the track, the low-level next slot is cleared
                // so nothing follows the current track.
                if (_SleepIsPendingAtTrackEnd)
                {
                    LL_ClearNext();
                }
                else if (_audioinput_active_session != null)
                {
                    // Handle audio input
                    AudioInputTrack local_nextitem = _audioinput_active_session.QueueSlot;
                    
                    // The audio input queue slot is handed on only when it differs by reference
                    // from the last one sent, and only while loading or playing. A null slot
                    // clears the low-level next. _last_nextitem is shared with the track branch
                    // below.
                    if (local_nextitem != _last_nextitem && (_zonestate == ZoneState.Loading || _zonestate == ZoneState.Playing))
                    {
                        _last_nextitem = local_nextitem;
                        
                        if (local_nextitem != null)
                        {
                            System.Collections.Generic.Dictionary<string, string> analytics_extra_props = new System.Collections.Generic.Dictionary<string, string>() { { "item_type", "audio_input" } };
                            LL_Add(Sooid.Empty, local_nextitem, analytics_extra_props, null, null);
                        }
                        else
                        {
                            LL_Add(Sooid.Empty, null, null, null, null);
                        }
                    }
                }
                else
                {
                    // The next track is sent once per change. While the zone is neither loading
                    // nor playing, _last_nextitem is left unchanged, so the pending change is sent
                    // on a later pass once playback starts.
                    TransportTrack local_nexttrack = _NextTrack;
                    if (local_nexttrack != _last_nextitem)
                    {
                        if (_zonestate == ZoneState.Loading || _zonestate == ZoneState.Playing)
                        {
                            _last_nextitem = local_nexttrack;

                            if (_audioinput_active_session != null)
                            {
                                System.Collections.Generic.Dictionary<string, string> analytics_extra_props = new System.Collections.Generic.Dictionary<string, string>() { { "item_type", "audio_input" } };
                                LL_Add(local_nexttrack.ProfileId, local_nexttrack, analytics_extra_props, null, null);
                            }
                            else if (local_nexttrack != null && _IsAvailable(local_nexttrack))
                            {
                                // An available track is sent with its profile, the next item's
                                // analytics properties and its overridden play parameters.
                                LL_Add(local_nexttrack.ProfileId, local_nexttrack, _NextItem.AnalyticsProps,
                                    _OverridePlayParameters(local_nexttrack, null, false), null);
                            }
                            else
                            {
                                // A missing or unavailable next track clears the low-level next
                                // slot.
                                LL_Add(Sooid.Empty, null, null, null, null);
                            }
                        }
                    }
                }

                //
                // Update playing status
                //
                if (_audioinput_active_session != null)
                {
                    // While audio input is active, skip is never allowed and next and previous
                    // come from the session. Pause and seek also need the play slot to be a Track
                    // whose info allows them. Play needs a filled slot while paused or stopped,
                    // and there is no now-playing queue item.
                    _apiisskipallowed = false;
                    _apiisnextallowed = _audioinput_active_session.IsNextAllowed;
                    _apiispreviousallowed = _audioinput_active_session.IsPreviousAllowed;
                    _apiispauseallowed = _audioinput_active_session.PlaySlot?.Info.IsPauseAllowed == true
                                      && _audioinput_active_session.PlaySlot?.Type == AudioInputTrackType.Track;
                    _apiisseekallowed = _audioinput_active_session.PlaySlot?.Info.IsSeekAllowed == true
                                      && _audioinput_active_session.PlaySlot?.Type == AudioInputTrackType.Track;
                    _apiisplayallowed = _audioinput_active_session.PlaySlot != null && (IsPaused || IsStopped);
                    _apinowplaying = null;
                }
                else
                {
                    //
                    // HACK: disable loop for a mo
                    //
                    bool reenable_loop = _loop == LoopMode.LoopOne;
                    // LoopOne would make _NextTrack return the current track, so the Next check
                    // below would fail on every track unless auto-swim applies. Switching the loop
                    // off lets Next reflect the track that really follows, and the mode is
                    // restored right after.
                    if (reenable_loop)
                    {
                        _loop = LoopMode.Disabled;
                    }

                    _apiisskipallowed   = _ll_channelplayer != null ? _ll_channelplayer.CanSkip : false;
                    
                    // Without a channel, Next is allowed when a different next track exists, or
                    // when auto-swim is on, the library is not empty and a track is playing. With
                    // a channel it follows the channel player's skip flag, which is false when
                    // there is no channel player.
                    _apiisnextallowed   = _channel == null
                                        ? (_NextTrack != null && _NextTrack != _CurrentTrack || _autoswim && !_module.LibraryIsEmpty && _CurrentTrack != null)
                                        : _apiisskipallowed;
                    // Previous needs an earlier item or more than 4 seconds of the current one.
                    // Example: seek 5 allows it on the first item, while seek 4 does not.
                    _apiispreviousallowed   = _channel == null && (_HasPreviousItem || (_queue.CurrentItem != null && _seekposition.HasValue && _seekposition.Value > 4));
                    _apiispauseallowed      = _channel == null && _queue.CurrentItem != null && (IsPlaying || IsLoading);
                    _apiisseekallowed       = _channel == null && _queue.CurrentItem != null && (IsPlaying || IsPaused);
                    // Play needs a channel or a queue item, and the zone paused or stopped; pause,
                    // seek and previous are never allowed while a channel is set.
                    _apiisplayallowed       = (_channel != null || _queue.CurrentItem != null) && (IsPaused || IsStopped);
                    _apinowplaying          = _queue.CurrentItem;

                    if (reenable_loop)
                    {
                        _loop = LoopMode.LoopOne;
                    }
                }

                //
                // Save
                //
                if (!_isloadingdb)
                {
                    // -1 stands for no position. A real position is kept in Track mode while
                    // playing or paused with an item, and for an audio input session whose play
                    // slot is filled.
                    int saveseek = -1;
                    if (_zonemode == ZoneMode.Track && _seekposition.HasValue && _queue.CurrentItem != null)
                    {
                        if (IsPlaying || IsPaused)
                        {
                            saveseek = _seekposition.Value;
                        }
                    }

                    if (_audioinput_active_session != null && _seekposition.HasValue && _audioinput_active_session.PlaySlot != null)
                    {
                        saveseek = _seekposition.Value;
                    }

                    // The database is written only when the value changed, and only in Track mode.
                    // In any other mode, _lastsavedseek still moves without a write.
                    if (saveseek != _lastsavedseek)
                    {
                        _lastsavedseek = saveseek;
                        if (_zonemode == ZoneMode.Track)
                        {
                            _db.SavedSeekPosition = saveseek;
                        }
                    }
                }

                //
                // Waveform
                //
                if (_CurrentTrack == null)
                {
                    // Without a current track the waveform is dropped and the generation is
                    // bumped, so any load still running discards its result.
                    _waveform_trackid = -1;
                    _waveform = null;
                    _waveform_load_generation++;
                }
                else if (_CurrentTrack.Track.TrackId != _waveform_trackid)
                {
                    // A new track id clears the old waveform and starts a load for this track. The
                    // captured generation and track id let each callback drop results that arrive
                    // after another change.
                    TrackLite waveform_track = _CurrentTrack.Track;
                    _waveform_trackid = waveform_track.TrackId;
                    _waveform = null;
                    // The attempt number indexes this array, so there is one first try and up to
                    // three retries. A failure after the last retry leaves the waveform null.
                    int[] waveform_retry_delays = { 500, 1000, 2000 };
                    long generation = ++_waveform_load_generation;
                    Action<int> load_waveform = null;
                    load_waveform = attempt => {
                        _state.Music.GetWaveformForTrack(waveform_track, wf_result => {
                            if (_waveform_load_generation != generation || _waveform_trackid != waveform_track.TrackId)
                            {
                                return;
                            }
                            if (wf_result.IsSuccess)
                            {
                                // Display may return null. Otherwise its bytes are widened to ints
                                // for the status data list.
                                byte[] display = WaveformFormat.Display(wf_result.Value);
                                _waveform = display == null ? null : display.Select(x => (int)x).ToDataList();
                            }
                            else if (attempt < waveform_retry_delays.Length)
                            {
                                // Retries up to three times after 500, 1000 and 2000 ms. A track
                                // change in the meantime drops the result above.
                                CallingThread.Current.AddOneShotTimer(waveform_retry_delays[attempt], () => load_waveform(attempt + 1));
                            }
                            else
                            {
                                _waveform = null;
                            }
                        });
                    };
                    load_waveform(0);
                }

                //
                // Skipped unavailable tracks
                //
                if (_tracks_skipped > 0)
                {
                    // Reports how many unavailable tracks were skipped since the last pass, then
                    // resets the count so each skip is reported once.
                    Alert alert = new Alert(AlertType.Info, "Transport", "skipped_unavailable_tracks", null, _zoneid, false);
                    alert.TextParameters["count"] = _tracks_skipped.ToString();
                    _state.Alert(alert);
                    _tracks_skipped = 0;
                }
                
                bool do_doupdate = true;
                TransportTrack nexttrack = _NextTrack;
                TransportTrack currenttrack = _CurrentTrack;
                // Analysis is reprioritised only when the current or next track id changes.
                // Example: moving from A to B, with B formerly next and C now next, changes both
                // ids and makes one call.
                long? newnextid = nexttrack != null ? (long?)nexttrack.Track.TrackId : null;
                long? newcurid  = currenttrack != null ? (long?)currenttrack.Track.TrackId : null;
                if (newnextid != _lastnexttrackid || newcurid != _lastcurrenttrackid)
                {
                    _state.Music.PrioritizeAnalysis(_zoneid, newcurid, newnextid);
                    _lastnexttrackid = newnextid;
                    _lastcurrenttrackid = newcurid;
                }

                //
                // Update status
                //
                ZoneStatusNowPlaying np = null;
                AudioInputMedia input_playslot = _audioinput_active_session != null ? _audioinput_active_session.PlaySlot : null;
                if (input_playslot != null)
                {
                    // Now-playing data for audio input comes from the play slot, with missing
                    // subtitle lines set to empty strings.
                    np = new ZoneStatusNowPlaying();
                    np.Image = input_playslot.Image;
                    np.Length = input_playslot.LengthSeconds;
                    np.OneLine = input_playslot.OneLine1;
                    np.TwoLineTitle = input_playslot.TwoLine1;
                    np.TwoLineSubtitle = input_playslot.TwoLine2 ?? "";
                    np.ThreeLineTitle = input_playslot.ThreeLine1;
                    np.ThreeLineSubtitle = input_playslot.ThreeLine2 ?? "";
                    np.ThreeLineSubsubtitle = input_playslot.ThreeLine3 ?? "";
                }
                else if (_CurrentTrack != null)
                {
                    DataList<string> currentTrackGenres = _CurrentTrack.Track.Album.Genres;
                    // An album genre of Jazz, Classical or vocal switches to the classical layout,
                    // which also adds composer credits to the performer line.
                    bool showClassicalLayout =
                        currentTrackGenres.Contains("Jazz") || currentTrackGenres.Contains("Classical") || currentTrackGenres.Contains("vocal");
                    List<string> names = new List<string>();
                    List<string> composers = new List<string>();
                    List<string> performers = new List<string>();
                    List<Api.Image> artist_images = new List<Api.Image>();
                    // The track record's extra data is read as a comma-separated list of
                    // languages, used to pick localized names, titles and album artists. Without
                    // extra data the list is null.
                    byte[] extradata = _CurrentTrack.ToTransportTrackRecord().ExtraData;
                    List<string> extradata_langs = extradata != null ? System.Text.Encoding.Default.GetString(extradata).Split(',').ToList() : null;
                    // Album main performers come first in the artist line. A performer with photos
                    // or avatars adds its photo to the images even when the name is already
                    // listed.
                    foreach (PerformerLite performer in _CurrentTrack.Track.Album.MainPerformers)
                    {
                        if (!names.Contains(performer.Name))
                        {
                            names.Add(LocalizationPicker.PickNullableLocalization(performer.LocalizedName, extradata_langs)?.Text ?? performer.Name);
                        }
                        if (Broker.Extensions.HasPhotosFalseNegativesOk(performer) || Broker.Extensions.HasAvatarsFalseNegativesOk(performer))
                        {
                            artist_images.Add(performer.Photo);
                        }
                    }
                    
                    // Composer, arranger, conductor, performer and writer credits go into both the
                    // artist line and the performer line. The duplicate checks compare the
                    // unlocalized name.
                    foreach (Credit credit in _CurrentTrack.Track.Credits.Where(x => x.Type == CreditType.Composer || x.Type == CreditType.Arranger || x.Type == CreditType.Conductor || x.Type == CreditType.Performer || x.Type == CreditType.Performer || x.Type == CreditType.Writer))
                    {
                        string name = LocalizationPicker.PickNullableLocalization(credit.Performer.LocalizedName, extradata_langs)?.Text ?? credit.Performer.Name;
                        if (!names.Contains(credit.Performer.Name))
                        {
                            names.Add(name);
                        }
                        if (!performers.Contains(credit.Performer.Name))
                        {
                            performers.Add(name);
                        }
                        if (Broker.Extensions.HasPhotosFalseNegativesOk(credit.Performer) || Broker.Extensions.HasAvatarsFalseNegativesOk(credit.Performer))
                        {
                            artist_images.Add(credit.Performer.Photo);
                        }
                    }
                    
                    // Composer credits fill the composer line. They join the performer line only
                    // in the classical layout.
                    foreach (Credit credit in _CurrentTrack.Track.Credits.Where(x => x.Type == CreditType.Composer))
                    {
                        string name = LocalizationPicker.PickNullableLocalization(credit.Performer.LocalizedName, extradata_langs)?.Text ?? credit.Performer.Name;
                        if (!composers.Contains(credit.Performer.Name))
                        {
                            composers.Add(name);
                        }
                        if (showClassicalLayout && !performers.Contains(credit.Performer.Name))
                        {
                            performers.Add(name);
                        }
                    }

                    //
                    // Convert special names
                    //
                    if (names.Count > 1)
                    {
                        names.Remove("Various Artists");
                    }
                    if (composers.Count > 1)
                    {
                        composers.Remove("Unknown Composer");
                    }

                    np = new ZoneStatusNowPlaying();
                    np.Title = _CurrentTrack.Track.Title;
                    np.Artist = string.Join(" / ", names);
                    np.Composer = string.Join(" / ", composers);
                    np.Album = LocalizationPicker.PickNullableLocalization(_CurrentTrack.Track.Album.LocalizedTitle, extradata_langs)?.Text ?? _CurrentTrack.Track.Album.Title;
                    np.AlbumArtist = LocalizationPicker.PickNullableLocalization(_CurrentTrack.Track.Album.LocalizedPerformedBy, extradata_langs)?.Text ?? _CurrentTrack.Track.Album.PerformedBy;
                    np.Image = _CurrentTrack.Track.Album.Image;
                    // Artist images are sorted by pixel area, largest first. Example: a 1000x1000
                    // image comes before a 600x600 one.
                    np.ArtistImages = artist_images.OrderByDescending(x => ((Image)x).OriginalHeight * ((Image)x).OriginalWidth).ToList();
                    np.Length = _CurrentTrack.Track.LengthSeconds;
                    np.TrackId = _CurrentTrack.Track.TrackId;
                    string performersOrComposers = string.Join(" / ", performers);
                    // The one-, two- and three-line forms all use the performer line. The
                    // three-line form adds the possibly localized album title.
                    np.OneLine = np.Title + " - " + performersOrComposers;
                    np.TwoLineTitle = np.Title;
                    np.TwoLineSubtitle = performersOrComposers;
                    np.ThreeLineTitle = np.Title;
                    np.ThreeLineSubtitle = performersOrComposers;
                    np.ThreeLineSubsubtitle = np.Album;
                }
                else if (_channel != null)
                {
                    // A channel without now-playing data gets an empty one, so the title and image
                    // fall back to the channel's name and image.
                    ChannelNowPlaying now_playing = _channel.Channel.NowPlaying ?? new ChannelNowPlaying();
                    np = new ZoneStatusNowPlaying();
                    np.Title = now_playing.TrackTitle ?? _channel.Channel.Channel.Name;
                    np.Artist = now_playing.MainPerformerName;
                    np.Album = now_playing.AlbumTitle;
                    np.Channel = _channel.Channel.Channel.Name;
                    np.Image = now_playing.Image ?? _channel.Channel.Channel.Image;
                    np.Length = now_playing.LengthSeconds;
                    np.OneLine = now_playing.Subtitle ?? now_playing.Title ?? np.Channel;
                    np.TwoLineTitle = np.Channel;
                    np.TwoLineSubtitle = now_playing.Subtitle ?? now_playing.Title ?? "";
                    np.ThreeLineTitle = np.Channel;
                    np.ThreeLineSubtitle = now_playing.TrackTitle ?? now_playing.Subtitle ?? "";
                    np.ThreeLineSubsubtitle = now_playing.MainPerformerName ?? "";
                }
                
                // Takes a snapshot of the loop, shuffle, seek, state, mode and the flags computed
                // above, along with the now-playing data built for this pass.
                ZoneStatus status = new ZoneStatus() {
                     Loop = _loop
                    ,Shuffle = _shuffle
                    ,Seek = _seekposition
                    ,State = _zonestate
                    ,NowPlaying = np
                    ,Mode = _zonemode
                    ,IsNextAllowed = _apiisnextallowed
                    ,IsPreviousAllowed = _apiispreviousallowed
                    ,IsSeekAllowed = _apiisseekallowed
                    ,IsPauseAllowed = _apiispauseallowed
                    ,IsPlayAllowed = _apiisplayallowed
                    
                };

                // Stored for LastStatus before it is pushed out.
                _last_status = status;

                // Every endpoint's status is logged, but the integration is told only when the
                // endpoint is available.
                foreach (Endpoint endpoint in _endpoints)
                {
                    TransportLogger.UpdateZoneStatus(endpoint.EndpointId, status);

                    if (endpoint.IsAvailable)
                    {
                        endpoint.EndpointIntegration.UpdateStatus(status);
                    }
                }
                    
                if (do_doupdate)
                {
                    OnChanged();
                }

                //
                // Update subscriptions
                //

                _querymanager.NotifyEndUpdates();

                // True when a queue item is current, auto-swim is on, no swim session exists and
                // the current track has not already triggered an auto-swim. This is the same
                // once-per-track rule that AutoSwim uses.
                _can_autoswim_now = _queue.CurrentItem != null && _autoswim && _swim.Session == null && _last_autoswim_track != _queue.CurrentItem.CurrentTrack.Track;
            }
        }
    }
}
