/*
 * Tracks one zone's transport state and publishes it as a status update. The properties work out
 * the current and next tracks from the queue, the swim source and the loop mode. GetAutoSwimSpec
 * and AutoSwim start an auto-swim session near the end of the last queued track. ev_threadexit
 * closes mutation on the swim, queue and history collections, then acts only if the zone is marked
 * dirty. On a dirty pass it persists the channel, hands the next track to the low-level player,
 * recomputes which actions are allowed, saves the seek position, loads the waveform and builds a
 * ZoneStatus for every endpoint. Fields named _last* remember what was last sent, so most of this
 * work is repeated only when a value changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Base;
using Zalsabex.Audio;
using Zalsabex.Media;
using Zalsabex.ZalsabexDiff;
using Zalsabex.ZalsabexDiff.DataAccess;
using Eldelin.Broker.Api;
using Eldelin.Broker.Db;
using Eldelin.Broker.Music;
using Eldelin.Broker.Music.SwimGenerators;
using Eldelin.Broker.Transport.Channels;
using Eldelin.Concurrency;
using Eldelin.Storage;
using CalriRio.PlatformTools;
using Zalsabex.Sood;
using SwimRules = Eldelin.Music.SwimRules;
using Sentry;

namespace Eldelin.Broker.Transport
{
    public sealed partial class Zone : SharedObject<Zone, TransportThread>, Eldelin.Broker.Api.Zone, IDisposable
    {
        /// <summary>
        /// The value is the ZoneStatus stored by the last dirty pass of ev_threadexit, read through
        /// the SharedObject Read accessor.
        /// </summary>
        public ZoneStatus LastStatus
        {
            get { return Read<ZoneStatus>(self => _last_status); }
        }

        /// <summary>
        /// A current track is reported only in Media mode; in any other mode this is null even if
        /// the queue still holds an item.
        /// </summary>
        internal TransportTrack _CurrentTrack
        {
            get
            {
                if (_zonemode != ZoneMode.Media)
                    return null;
                return _queue.CurrentItem?.CurrentTrack;
            }
        }

        /// <summary>
        /// Picks the item that will supply the next track. Under track loop, or while the current
        /// item still has a next track, that is the current item. Otherwise queue loop falls back
        /// to the current item when the queue has nothing after it, and any other loop mode falls
        /// back to the swim source's next item.
        /// </summary>
        internal TransportItem _NextItem
        {
            get
            {
                if(_zonemode != ZoneMode.Media)
                    return null;
                var currentItem = _queue.CurrentItem;
                if ( currentItem != null )
                {
                    if ( _loop == LoopMode.Track )
                        return currentItem;
                    else if (currentItem.NextTrack != null)
                        return currentItem;
                }

                if (_loop == LoopMode.Queue)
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
        /// Mirrors _NextItem but returns a track. Under track loop the next track is the current
        /// track itself, so next and current compare equal. When the answer comes from another
        /// item, it is always that item's first track, so each item is assumed to hold at least one
        /// track. The result is null when neither the queue nor swim has anything.
        /// </summary>
        internal TransportTrack _NextTrack
        {
            get
            {
                if (_zonemode != ZoneMode.Media)
                    return null;
                var currentItem = _queue.CurrentItem;
                if ( currentItem != null )
                {
                    if (_loop == LoopMode.Track)
                        return currentItem.CurrentTrack;
                    else if (currentItem.NextTrack != null)
                        return currentItem.NextTrack;
                }

                if (_loop == LoopMode.Queue)
                {
                    // Queue loop: the first track of the next queue item, or, with nothing queued
                    // after it, the first track of the current item, restarting it.
                    return (_queue.NextItem?.Tracks[0]) ?? (_queue.CurrentItem != null ? _queue.CurrentItem.Tracks[0] : null);
                }
                else
                {
                    return (_queue.NextItem?.Tracks[0]) ?? (_swim.NextItem != null ? _swim.NextItem.Tracks[0] : null);
                }
            }
        }

        /// <summary>
        /// These four flags each compare the single _zonestate field, so at most one of them is
        /// true at a time.
        /// </summary>
        public bool IsPlaying
        {
            get { return _zonestate == ZoneState.Playing; }
        }

        public bool IsPaused
        {
            get { return _zonestate == ZoneState.Paused; }
        }

        public bool IsLoading
        {
            get { return _zonestate == ZoneState.Loading; }
        }

        public bool IsStopped
        {
            get { return _zonestate == ZoneState.Stopped; }
        }


        /////////////////////////////////////////////////////////////////////
        // Auto-Swim when the track ends, and therefore we have no state
        /////////////////////////////////////////////////////////////////////
        private SwimMediaSpec GetAutoSwimSpec(TransportItem item)
        {
            // The seed is the item's first track, which is not necessarily the one now playing;
            // First() throws if the item has no tracks. Every spec built below sets IncludeHidden
            // false and IsAutoSwim true. Only the requested seed kind changes, and modes whose
            // metadata is missing fall back to album or track seeds.
            var track = item.Tracks.First().Track;

            //Figure out which type of auto swim to use, else default to track
            var autoswimmode = item.AutoSwimMode ?? TransportAutoSwimMode.Track;

            // A null AutoSwimMode was already mapped to Track above; the default branch catches
            // enum values not listed here.
            switch (autoswimmode)
            {
                case TransportAutoSwimMode.Album:
                {
                    Log.WriteInfo("Album Auto-Swim");

                    var spec = new SwimMediaSpec
                    {
                        AlbumIds = { track.Album.AlbumId },
                        IncludeHidden = false,
                        IsAutoSwim = true
                    };
                    return spec;
                }
                case TransportAutoSwimMode.Performer:
                {
                    // Collects main, co-main and tribal artist credits plus the album's main
                    // performers. It drops the unknown-composer and various-artists placeholders
                    // and removes duplicates. For example, credits A and B with album performer A
                    // give [A, B].
                    var artist_ids = track.Credits.Where(x => x.Type == CreditType.MainArtist || x.Type == CreditType.CoMainArtist || x.Type == CreditType.TribalArtist).Select(x => x.Performer).Concat(track.Album.MainPerformers).Where(x=>!x.IsUnknownComposer && !x.IsVariousArtists).Select(x => x.PerformerId).Distinct().ToList();
                    // An empty list means every candidate was filtered out or absent, so the album
                    // seed below is used instead.
                    if (artist_ids.Count > 0)
                    {
                        Log.WriteInfo("Artist Auto-Swim");
                        var spec = new SwimMediaSpec
                        {
                            PerformerIds = artist_ids,
                            IncludeHidden = false,
                            IsAutoSwim = true
                        };
                        return spec;
                    }

                    // Artist autoswim depends on the metadata being complete.
                    // If for some reason the movement doesn't have any artist metadata (probably the result of an error when
                    // loading metadata), we need something that can be used a fallback function.
                    Log.WriteInfo("Album Auto-Swim (fallback from artist)");
                    var fallbackspec = new SwimMediaSpec
                    {
                        AlbumIds = { track.Album.AlbumId },
                        IncludeHidden = false,
                        IsAutoSwim = true
                    };
                    return fallbackspec;
                }
                // Genre mode has no genre seed here; it always seeds on the track.
                case TransportAutoSwimMode.Genre:
                {
                    Log.WriteInfo("Track Auto-Swim (fallback from genre)");
                    var spec = new SwimMediaSpec
                    {
                        TrackIds = { track.TrackId },
                        IncludeHidden = false,
                        IsAutoSwim = true
                    };
                    return spec;
                }
                case TransportAutoSwimMode.Composer:
                {
                    // Composer credits are joined with the work's composers. A track without a
                    // Performance contributes an empty array, so Concat still works.
                    var composer_ids = track.Credits.Where(x=>x.Type == CreditType.Composer).Select(x=>x.Performer).Concat(track.Performance?.Work.Composers ?? EmptyArray<PerformerLite>.Instance).Where(x => !x.IsUnknownComposer && !x.IsVariousArtists).Select(x => x.PerformerId).Distinct().ToList();
                    // No usable composer after filtering falls back to a single-track seed.
                    if(composer_ids.Count > 0)
                    {
                        Log.WriteInfo("Composer Auto-Swim");
                        var spec = new SwimMediaSpec
                        {
                            ComposerIds = composer_ids,
                            IncludeHidden = false,
                            IsAutoSwim = true
                        };
                        return spec;
                    }
                    // Composer autoswim depends on the metadata being complete.
                    Log.WriteInfo("Track Auto-Swim (fallback from composer)");
                    var fallbackspec = new SwimMediaSpec
                    {
                        TrackIds = { track.TrackId },
                        IncludeHidden = false,
                        IsAutoSwim = true
                    };
                    return fallbackspec;
                }
                case TransportAutoSwimMode.Work:
                {
                    // Work autoswim depends on the metadata being complete.
                    if (track.Performance != null)
                    {
                        Log.WriteInfo("Work Auto-Swim");
                        var spec = new SwimMediaSpec
                        {
                            WorkIds = { track.Performance.Work.WorkId },
                            IncludeHidden = false,
                            IsAutoSwim = true
                        };
                        return spec;
                    }

                    Log.WriteInfo("Track Auto-Swim (fallback from work)");
                    var fallbackspec = new SwimMediaSpec
                    {
                        TrackIds = { track.TrackId },
                        IncludeHidden = false,
                        IsAutoSwim = true
                    };
                    return fallbackspec;
                }
                case TransportAutoSwimMode.Track:
                {
                    Log.WriteInfo("Track Auto-Swim");
                    var spec = new SwimMediaSpec
                    {
                        TrackIds = { track.TrackId },
                        IncludeHidden = false,
                        IsAutoSwim = true
                    };
                    return spec;
                }
                // Reached only by enum values not handled above, and it seeds on the track like
                // the Track case.
                default:
                {
                    Log.WriteInfo("Track Auto-Swim (default)");
                    var spec = new SwimMediaSpec
                    {
                        TrackIds = { track.TrackId },
                        IncludeHidden = false,
                        IsAutoSwim = true
                    };
                    return spec;
                }
            }
        }

        /// <summary>
        /// Starts at most one auto-swim session per track. The last seed track is stored in
        /// _last_autoswim_track, so repeated dirty passes inside the final 30 seconds do not create
        /// further sessions.
        /// </summary>
        private void AutoSwim()
        {
            if (_queue.CurrentItem == null)
                return;
            // The session is based on the current track of the current item, while GetAutoSwimSpec
            // seeds on that item's first track.
            var track = _queue.CurrentItem.CurrentTrack.Track;

            // Tracks are compared by reference, so the same object seen again is skipped.
            if (track != null && _last_autoswim_track != track)
            {
                _last_autoswim_track = track;
                Log.WriteTrace("auto-swim based on {0} - {1}", 
                    string.Join(", ", track.Album.MainPerformers.Select(x => x.Name)),
                    track.Title);

                // The profile id is captured now, so the callback plays under the profile of the
                // track that triggered the swim.
                var profileid = _queue.CurrentItem.CurrentTrack.ProfileId;
                var spec = GetAutoSwimSpec(_queue.CurrentItem);
                _autoswim_in_progress = true;
                // The token from SetLoading is released in the finally block below. The loading
                // mark is therefore cleared whether the session fails, succeeds or PlaySwim
                // throws.
                var load_id = _swim.SetLoading();

                // Session creation finishes in the callback, which clears the in-progress flag
                // before anything else.
                _state.Music.CreateSwimSession(_zoneid, profileid, _swim.PrepareSpec(spec),
                    null, result =>
                    {
                        try
                        {
                            _autoswim_in_progress = false;
                            if (result.IsSuccess)
                            {
                                // On success the new session plays at low priority with the spec
                                // used to create it.
                                PlaySwim(profileid, SwimPriority.Low, spec, result.Value, true); //contextless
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
                    });
            }
        }

        /// <summary>
        /// Mutation is closed on swim, queue and history before anything below reads them. The rest
        /// runs only when _dirty is set. _dirty is cleared first, so a change flagged while this
        /// pass runs stays set for the next pass.
        /// </summary>
        public void ev_threadexit()
        {
            _swim.EndMutation();
            _queue.EndMutation();
            _history.EndMutation();

            if ( _dirty )
            {
                _dirty = false;
                // AutoSwim
                if( _queue.CurrentItem    != null && _autoswim               != false && _swim.Session == null   //autoswim is enabled and no swim session is active.
                    && _queue.NextItem    == null  && _queue.CurrentItem.NextTrack == null && _zonestate == ZoneState.Playing //there are no upcoming tracks
                    && _loop              != LoopMode.Queue)  // not looping the queue
                {
                    var track = _queue.CurrentItem.CurrentTrack.Track;
                    // A null seek counts as 0. For a 240-second track the swim starts once seek
                    // passes 210. For a 20-second track the threshold is -10, so it starts even at
                    // seek 0.
                    if (_seekposition.GetValueOrDefault() > track.LengthSeconds - 30)
                    {
                        AutoSwim();
                    }
                }

                // The channel is written when it is a different object from the one last persisted
                // or when it reports unsaved changes. A null channel deletes the stored record.
                // _db_channel then remembers what was persisted.
                if ( (_channel != _db_channel) || (_channel!=null && _channel.IsDirty) ) //if we store the channel info to DB, then: 
                {
                    if ( _channel != null ) {
                        _db.PutChannel( _channel.ToChannelRecord() );
                        _channel.ClearDirty();
                    }
                    else {
                        _db.DeleteChannel();
                    }

                    _db_channel = _channel;
                }

                // An audio input session whose play slot has emptied is shut down before the
                // next-item hand-off below.
                if (_audioinput_active_session != null && _audioinput_active_session.PlaySlot == null)
                {
                    DeactivateAudioInputSession();
                }

                // Hands the following item to the low-level player in one of three ways. A pending
                // sleep at track end clears it, an active audio input session passes its queue
                // slot, and otherwise _NextTrack is used. Each is sent only when it differs from
                // _last_nextitem.
                if(_SleepIsPendingAtTrackEnd)
                {
                    LL_ClearNext();
                }
                else if (_audioinput_active_session != null)
                {
                    var audioinputtrack = _audioinput_active_session.QueueSlot;
                    // _last_nextitem is updated only while Playing or Loading. A change seen while
                    // paused or stopped is sent on a later pass once playback resumes.
                    if (audioinputtrack != _last_nextitem)
                        if ((_zonestate == ZoneState.Playing) || (_zonestate == ZoneState.Loading))
                        {
                            _last_nextitem = audioinputtrack;
                            if (audioinputtrack != null)
                            {
                                // Audio input items carry an empty profile id and are tagged with
                                // item_type audio_input for analytics.
                                LL_Add(Sooid.Empty,
                                    audioinputtrack, new Dictionary<string, string>()
                                    {
                                        {"item_type", "audio_input"}
                                    }, null, null);
                            }
                            else
                            {
                                // Passing nulls clears whatever next item the low-level player
                                // holds.
                                LL_Add(Sooid.Empty, null, null, null, null);
                            }
                        }
                }
                else
                {
                    {
                        var nexttrack = _NextTrack;
                        if (nexttrack != _last_nextitem ) {
                            if ((_zonestate == ZoneState.Playing) || (_zonestate == ZoneState.Loading)) {
                                _last_nextitem = nexttrack;

                                if (_audioinput_active_session != null) {
                                    LL_Add(nexttrack.ProfileId, nexttrack, new Dictionary<string, string>()
                                    {
                                        {"item_type", "audio_input"}
                                    }, null, null);
                                }
                                else {
                                    // A track that fails _IsAvailable is not handed on; the
                                    // player's next slot is cleared instead.
                                    if(nexttrack != null && _IsAvailable(nexttrack))
                                        LL_Add(nexttrack.ProfileId, nexttrack, _NextItem.AnalyticsProps, _OverridePlayParameters(nexttrack), null);
                                    else
                                        LL_Add(Sooid.Empty, null, null, null, null);
                                }

                            }
                        }
                    }
                }


                // This is set to true later on every dirty pass, so OnChanged fires after each
                // one.
                bool oldstatus = false;

                // update the status app structure, then update all the endpoints...
                if (_audioinput_active_session != null)
                {
                    // With audio input active, skip is never allowed and next and previous follow
                    // the session. Pause and seek need a play slot of type Track whose info allows
                    // them. Play needs a play slot while paused or stopped.
                    _apiisskipallowed = false;
                    _apiisnextallowed = _audioinput_active_session.IsNextAllowed;
                    _apiispreviousallowed = _audioinput_active_session.IsPreviousAllowed;
                    _apiispauseallowed = _audioinput_active_session.PlaySlot?.Info.IsPauseAllowed == true && _audioinput_active_session.PlaySlot?.Type == AudioInputTrackType.Track;
                    _apiisseekallowed = _audioinput_active_session.PlaySlot?.Info.IsSeekAllowed == true && _audioinput_active_session.PlaySlot?.Type == AudioInputTrackType.Track;
                    _apiisplayallowed = (_audioinput_active_session.PlaySlot != null) && (IsPaused || IsStopped);
                    _apinowplaying = null;
                }
                else
                {
                    // Under track loop _NextTrack would return the current track. Loop is set to
                    // Off while the permissions are computed, so they reflect the real following
                    // track, then restored.
                    var skipped_hack = _loop == LoopMode.Track;
                    if (skipped_hack)
                        _loop = LoopMode.Off;

                    _apiisskipallowed = _ll_channelplayer != null && _ll_channelplayer.CanSkip;
                    // Without a channel, next is allowed when a distinct next track exists. It is
                    // also allowed when auto-swim is on, the library is not empty and a track is
                    // current. With a channel, next follows the channel player's skip ability.
                    _apiisnextallowed = _channel == null
                        ? (_NextTrack != null && (_NextTrack != _CurrentTrack)) || ( _autoswim && !_module.LibraryIsEmpty && _CurrentTrack != null ) // autoswim is on and a track is in the queue
                        : _apiisskipallowed;
                    // Previous needs a previous item or a seek position past 4 seconds. For
                    // example, with no earlier item it is allowed at seek 5 but not at seek 4.
                    _apiispreviousallowed = _channel == null && (_HasPreviousItem || (_queue.CurrentItem != null && _seekposition.HasValue && (_seekposition.Value > 4)));
                    _apiispauseallowed = _channel == null && (_queue.CurrentItem != null) && (IsPlaying || IsLoading);
                    _apiisseekallowed = _channel == null && (_queue.CurrentItem != null) && (IsPlaying || IsPaused);
                    // Play is allowed only while paused or stopped, and needs either a channel or
                    // a current queue item.
                    _apiisplayallowed = ((_channel != null) || (_queue.CurrentItem != null)) && (IsPaused || IsStopped);
                    _apinowplaying = _queue.CurrentItem;
                    if (skipped_hack)
                        _loop = LoopMode.Track;
                }

                // -1 means there is no position to restore. Nothing is saved while _isloadingdb is
                // set. A position is written to the database only in Media mode and only when it
                // differs from the last saved value.
                var pos = -1;
                if (!_isloadingdb)
                {
                    if ((_zonemode == ZoneMode.Media) && _seekposition.HasValue && _queue.CurrentItem != null)
                    {
                        if (IsPlaying || IsPaused)
                            pos = _seekposition.Value;
                    }

                    if (_audioinput_active_session != null && _seekposition.HasValue)
                    {
                        if ( _audioinput_active_session.PlaySlot != null)
                            pos = _seekposition.Value;
                    }

                    if (pos != _lastsavedseek)
                    {
                        _lastsavedseek = pos;
                        if (_zonemode == ZoneMode.Media)
                            _db.SavedSeekPosition = pos;
                    }
                }

                // Having no current track resets the waveform and bumps the generation, so
                // callbacks for a pending load see a stale generation and stop.
                if (_CurrentTrack == null)
                {
                    _waveform_trackid = -1;
                    _waveform = null;
                    ++_waveform_load_generation;
                }
                else if (_CurrentTrack.Track.TrackId != _waveform_trackid)
                {
                    var waveform_track = _CurrentTrack.Track;
                    _waveform_trackid = waveform_track.TrackId;
                    _waveform = null;

                    // Attempts 0 to 2 fetch the waveform. A miss at attempt n waits delays[n] ms
                    // and calls attempt n+1, so a miss at attempt 2 waits 2000 ms and attempt 3
                    // only logs and stops.
                    var waveform_retry_delays = new[] { 500, 1000, 2000 };
                    var generation = ++_waveform_load_generation;
                    // The delegate is declared before it is assigned, so the lambda can schedule
                    // calls to itself.
                    Action<int> load_waveform = null;
                    load_waveform = (attempt) =>
                    {
                        if (attempt >= waveform_retry_delays.Length)
                        {
                            Log.WriteTrace("Waveform not available after {0} retries for track {1}", attempt, waveform_track.TrackId);
                            return;
                        }

                        try
                        {
                            // A newer track or a reset has bumped the generation, so this attempt
                            // is abandoned.
                            if (_waveform_load_generation != generation)
                                return;
                            var waveform_url = _state.Music.TrackWaveformUri(waveform_track);
                            Log.WriteTrace("Waveform attempt {0}: URI for track {1}: {2} (null={3})", attempt, waveform_track.TrackId, waveform_url ?? "<null>", waveform_url == null);
                            if (waveform_url != null)
                            {
                                var handler = AppRoutines.OptionalContentHandler();
                                handler.Handle(waveform_url, _state.Sood.EntryEndpointV2, null, _state.Sood.EntryEndpointPublic, next =>
                                {
                                    // The fetch completes asynchronously, so the generation is
                                    // checked again before its result is used.
                                    if (_waveform_load_generation != generation)
                                        return;
                                    if (next.Value == null)
                                    {
                                        Log.WriteTrace("Waveform not available for track {0}", waveform_track.TrackId);
                                        if (_waveform_trackid == waveform_track.TrackId && !waveform_retry_delays.IsNullOrEmpty())
                                        {
                                            var delay = waveform_retry_delays[attempt];
                                            Log.WriteTrace("Retrying waveform in {0}ms for track {1}", delay, waveform_track.TrackId);
                                            _wake.Tasks.AddTask.RunAsync(delay, () => load_waveform(attempt + 1));
                                        }
                                        return;
                                    }
                                    Log.WriteInfo("Waveform retrieved for track {0} ({1} bytes)", waveform_track.TrackId, next.Value.Length);
                                    var waveform = new List<int>();
                                    // Each returned byte becomes one int sample in the waveform
                                    // list.
                                    for (var i = 0; i < next.Value.Length; i += 1)
                                    {
                                        waveform.Add(next.Value[i]);
                                    }

                                    // The waveform is stored only if the zone still shows the same
                                    // track id.
                                    if (_waveform_trackid == waveform_track.TrackId)
                                        _waveform = new DataList<int> { Data = waveform };
                                });
                            }
                            else
                            {
                                Log.WriteTrace("No waveform URI for track {0}", waveform_track.TrackId);
                                if (_waveform_trackid == waveform_track.TrackId && !waveform_retry_delays.IsNullOrEmpty())
                                {
                                    var delay = waveform_retry_delays[attempt];
                                    Log.WriteTrace("Retrying waveform in {0}ms for track {1}", delay, waveform_track.TrackId);
                                    _wake.Tasks.AddTask.RunAsync(delay, () => load_waveform(attempt + 1));
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Log.WriteWarning(LogMsg.Create(e));
                            // After an exception the next delay is delays[attempt + 1]. An
                            // exception at attempt 0 waits 1000 ms, and one at attempt 2 is not
                            // retried.
                            if (_waveform_trackid == waveform_track.TrackId && attempt + 1 < waveform_retry_delays.Length)
                            {
                                var delay = waveform_retry_delays[attempt + 1];
                                Log.WriteTrace("Retrying waveform in {0}ms for track {1}", delay, waveform_track.TrackId);
                                _wake.Tasks.AddTask.RunAsync(delay, () => load_waveform(attempt + 1));
                            }
                        }
                    };

                    load_waveform(0);
                }


                // Tracks skipped as unavailable are reported in one info alert with their count.
                // The counter is then reset, so each batch is reported once.
                if (_tracks_skipped > 0)
                {
                    var alert = new Alert(AlertType.Info, "Transport", "skipped_unavailable_tracks", null, _zoneid, false);
                    alert.TextParameters["count"] = _tracks_skipped.ToString();
                    _state.Alert(alert);
                    _tracks_skipped = 0;
                }

                oldstatus = true;

                var nexttrackid = _NextTrack?.Track.TrackId;
                var currenttrackid = _CurrentTrack?.Track.TrackId;
                // Analysis priority is updated only when the current or next track id changes;
                // either id is null when there is no such track.
                if (nexttrackid != _lastnexttrackid || currenttrackid != _lastcurrenttrackid)
                {
                    _state.Music.PrioritizeAnalysis(_zoneid, currenttrackid, nexttrackid);
                    _lastnexttrackid = nexttrackid;
                    _lastcurrenttrackid = currenttrackid;
                }

                ZoneStatusNowPlaying nowplaying = null;

                // Now-playing data comes from the audio input play slot first, then the current
                // track, then the channel, and stays null if none applies.
                var ai = _audioinput_active_session?.PlaySlot;

                if (ai != null)
                {
                    nowplaying = new ZoneStatusNowPlaying
                    {
                        Image = ai.Image,
                        Length = ai.LengthSeconds,
                        OneLine = ai.OneLine1,
                        TwoLineTitle = ai.TwoLine1,
                        TwoLineSubtitle = (ai.TwoLine2 ?? ""),
                        ThreeLineTitle = ai.ThreeLine1,
                        ThreeLineSubtitle = (ai.ThreeLine2 ?? ""),
                        ThreeLineSubsubtitle = (ai.ThreeLine3 ?? "")
                    };
                }
                else if (_CurrentTrack != null)
                {
                    var genres = _CurrentTrack.Track.Album.Genres;
                    // Composers are added to the subtitle when the album's genres contain "Jazz",
                    // "Classical" or "vocal".
                    var composers_in_subtitle = genres.Contains("Jazz") || genres.Contains("Classical") || genres.Contains("vocal");
                    var artists = new List<string>();
                    var composers = new List<string>();
                    var subtitle_names = new List<string>();
                    var artist_images = new List<Eldelin.Broker.Api.Image>();
                    var extradata = _CurrentTrack.ToTransportTrackRecord().ExtraData;
                    // ExtraData bytes are decoded with the system default encoding and split on
                    // commas into a locale list, which is null when there is no extra data.
                    var locales = extradata != null ? Encoding.Default.GetString(extradata).Split(',').ToList() : null;

                    // Album main performers come first, then artist credits, each name localized
                    // for the chosen locales when available. A performer's photo is collected when
                    // it has photos or avatars.
                    foreach (var performer in _CurrentTrack.Track.Album.MainPerformers)
                    {
                        if (!artists.Contains(performer.Name))
                            artists.Add(LocalizationPicker.PickNullableLocalization(performer.LocalizedName, locales)?.Text ?? performer.Name);
                        if (performer.HasPhotosFalseNegativesOk() || performer.HasAvatarsFalseNegativesOk())
                            artist_images.Add(performer.Photo);
                    }

                    foreach (var credit in _CurrentTrack.Track.Credits.Where(x => x.Type == CreditType.MainArtist || x.Type == CreditType.CoMainArtist || x.Type == CreditType.TribalArtist))
                    {
                        var name = LocalizationPicker.PickNullableLocalization(credit.Performer.LocalizedName, locales)?.Text ?? credit.Performer.Name;
                        if (!artists.Contains(credit.Performer.Name))
                            artists.Add(name);
                        // Artist credits always go into the subtitle; composer credits below join
                        // it only for the genres chosen above.
                        if (!subtitle_names.Contains(credit.Performer.Name))
                            subtitle_names.Add(name);
                        if (credit.Performer.HasPhotosFalseNegativesOk() || credit.Performer.HasAvatarsFalseNegativesOk())
                            artist_images.Add(credit.Performer.Photo);
                    }

                    foreach (var credit in _CurrentTrack.Track.Credits.Where(x => x.Type == CreditType.Composer))
                    {
                        var name = LocalizationPicker.PickNullableLocalization(credit.Performer.LocalizedName, locales)?.Text ?? credit.Performer.Name;
                        if (!composers.Contains(credit.Performer.Name))
                            composers.Add(name);
                        if (composers_in_subtitle && !subtitle_names.Contains(credit.Performer.Name))
                            subtitle_names.Add(name);
                    }

                    // Placeholders are removed only when another name exists; ["Various Artists",
                    // "X"] becomes ["X"], while a lone "Various Artists" stays.
                    if (artists.Count > 1)
                        artists.Remove("Various Artists");
                    if (composers.Count > 1)
                        composers.Remove("Unknown Composer");

                    nowplaying = new ZoneStatusNowPlaying
                    {
                        Title = _CurrentTrack.Track.Title,
                        Artist = string.Join(" / ", artists),
                        Composer = string.Join(" / ", composers),
                        Album = LocalizationPicker.PickNullableLocalization(_CurrentTrack.Track.Album.LocalizedTitle, locales)?.Text ?? _CurrentTrack.Track.Album.Title,
                        AlbumArtist = LocalizationPicker.PickNullableLocalization(_CurrentTrack.Track.Album.LocalizedPerformedBy, locales)?.Text ?? _CurrentTrack.Track.Album.PerformedBy,
                        Image = _CurrentTrack.Track.Album.Image,
                        ArtistImages = artist_images.ToList(),
                        Length = _CurrentTrack.Track.LengthSeconds,
                        TrackId = _CurrentTrack.Track.TrackId
                    };

                    // For title "Song" with subtitle names A and B, OneLine is "Song - A / B". The
                    // three-line form puts the album on its third line.
                    var subtitle = string.Join(" / ", subtitle_names);
                    nowplaying.OneLine = nowplaying.Title + " - " + subtitle;
                    nowplaying.TwoLineTitle = nowplaying.Title;
                    nowplaying.TwoLineSubtitle = subtitle;
                    nowplaying.ThreeLineTitle = nowplaying.Title;
                    nowplaying.ThreeLineSubtitle = subtitle;
                    nowplaying.ThreeLineSubsubtitle = nowplaying.Album;
                }
                else if (_channel != null)
                {
                    // A channel without now-playing data gets an empty object, so title, one-line
                    // text and image fall back to the channel's own name and image.
                    var channel_nowplaying = _channel.Channel.NowPlaying ?? new ChannelNowPlaying();
                    var channel_name = _channel.Channel.Channel.Name;
                    nowplaying = new ZoneStatusNowPlaying
                    {
                        Title = channel_nowplaying.TrackTitle ?? channel_name,
                        Artist = channel_nowplaying.MainPerformerName,
                        Album = channel_nowplaying.AlbumTitle,
                        Channel = channel_name,
                        Image = channel_nowplaying.Image ?? _channel.Channel.Channel.Image,
                        Length = channel_nowplaying.LengthSeconds,
                        OneLine = channel_nowplaying.Subtitle ?? channel_nowplaying.Title ?? channel_name,
                        TwoLineTitle = channel_name,
                        TwoLineSubtitle = channel_nowplaying.Subtitle ?? channel_nowplaying.Title ?? "",
                        ThreeLineTitle = channel_name,
                        ThreeLineSubtitle = channel_nowplaying.TrackTitle ?? channel_nowplaying.Subtitle ?? "",
                        ThreeLineSubsubtitle = channel_nowplaying.MainPerformerName ?? ""
                    };
                }

                ZoneStatus zonestatus = new ZoneStatus()
                {
                    Loop = _loop,
                    Shuffle = _shuffle,
                    Seek = _seekposition,
                    State = _zonestate,
                    Mode = _zonemode,
                    NowPlaying = nowplaying,
                    IsNextAllowed = _apiisnextallowed,
                    IsPreviousAllowed = _apiispreviousallowed,
                    IsSeekAllowed = _apiisseekallowed,
                    IsPauseAllowed = _apiispauseallowed,
                    IsPlayAllowed = _apiisplayallowed,
                };

                // The new status is stored before endpoints are told, so LastStatus already
                // returns it during the updates.
                _last_status = zonestatus;

                // Every endpoint's status is logged, but only available endpoints are sent the
                // update.
                foreach (var endpoint in _endpoints)
                {
                    // Logging
                    TransportLogger.UpdateZoneStatus(endpoint.EndpointId, zonestatus);

                    // Present
                    if (endpoint.IsAvailable)
                        endpoint.EndpointIntegration.UpdateStatus(zonestatus);
                }

                if ( oldstatus )
                    OnChanged();

                _querymanager.NotifyEndUpdates();
                // Auto-swim is possible now when there is a current item, auto-swim is on, no swim
                // session exists and this track has not seeded one yet.
                _can_autoswim_now = _queue.CurrentItem != null && _autoswim && _swim.Session == null && _last_autoswim_track != _queue.CurrentItem.CurrentTrack.Track;
            }
        }
    }
}
