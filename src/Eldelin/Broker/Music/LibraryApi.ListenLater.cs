/*
 * Records per-profile Listen Later state for tracks, albums and performers, advances that state
 * from playback time against per-profile thresholds, and reports analytics events. Each public
 * entry point posts its work to the object's own thread and checks EnsureLoaded. It then resolves
 * the incoming base object against the library and then the metadata cache, and calls an internal
 * SetListenLaterState overload. That overload derives the media, metadata and library ids, hands
 * them to _SetListenLaterState to persist and notify, then calls ReportListenLaterStatus.
 * ListenLaterUpdateDelta is the playback path: it adds played seconds to pending entries for a
 * track, its album and its album's main performers, marks entries that cross a threshold as
 * Played, and then adds the seconds to profile totals. Thresholds are read from settings keyed by
 * profile id, and callbacks are delivered by posting back to the client context.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Base;
using ohNet;
using Zalsabex;
using Zalsabex.Messages;
using Zalsabex.Tidal;
using Eldelin.Audio;
using Eldelin.Audio.FileSystem;
using Eldelin.Broker.Api;
using Eldelin.Broker.Base;
using Zalsabex;
using Eldelin.Broker.Io;
using Eldelin.Broker.Metadata;
using Eldelin.Broker.Remoting;
using Eldelin.Broker.Storage;
using Eldelin.Media;
using Eldelin.Concurrency;

using Messaging = Zalsabex.Messaging;
using TagLib = Eldelin.File.TagLib;

namespace Eldelin.Broker.Music
{
    public partial class LibraryApi : SharedObject<LibraryApi, MediaThread>, LocalLibrary, Api.Library
    {
        /// <summary>
        /// Shared write path for every item kind: it builds one ProfileListenLaterData record,
        /// stores it, tells the library and then tells each open list. A null timestamp is replaced
        /// by RealTime.UtcNow, so callers only pass one to back-date a change.
        /// </summary>
        private void _SetListenLaterState(Sooid profileid, long mediaid,
            ProfileListenState state, long? metadataid, long? libraryid,
            DateTime? timestamp = null)
        {
            var data = new ProfileListenLaterData(
                profileid.ToProfileGuid(),
                mediaid,
                state,
                timestamp ?? RealTime.UtcNow)
            {
                MetadataId = metadataid,
                LibraryId = libraryid,
            };

            // If the state is Cleared, then reset the time to zero so
            // if it is re-added at some point in the future it will
            // be subject to the threshold again.
            if (state == ProfileListenState.Cleared)
                data.DurationPlayed = 0;

            // The record is stored before any notification goes out, so the notifications that
            // follow describe state that is already in ProfileDb.
            _library.ProfileDb.Put(data);

            _library.NotifyListenLaterDataChanged(data, false);

            // Notify all open ListenLaterLists.
            foreach (var listen_later_list in _listen_later_lists.Values)
                listen_later_list?.NotifyListenLaterItemAdded(data);
        }

        /// <summary>
        /// Adds to the running total on the record object it is given and writes that same object
        /// back; the state is not touched. For example, a stored 40 seconds plus 15 played is saved
        /// as 55.
        /// </summary>
        private void _UpdateListenLaterDuration(ProfileListenLaterData data, int secondsPlayed)
        {
            data.DurationPlayed += secondsPlayed;
            _library.ProfileDb.Put(data);
        }

        /// <summary>
        /// Maps the API enum to the stored enum: Added is stored as Pending, while Played and
        /// Cleared keep their names. Any other value throws ArgumentException before anything is
        /// stored or reported.
        /// </summary>
        public ProfileListenState ConvertListenLaterState(ListenLaterState state)
        {
            switch (state)
            {
                case ListenLaterState.Added:
                    return ProfileListenState.Pending;
                case ListenLaterState.Played:
                    return ProfileListenState.Played;
                case ListenLaterState.Cleared:
                    return ProfileListenState.Cleared;
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Inverse of ConvertListenLaterState, so Pending reads back as Added; unknown values throw
        /// ArgumentException.
        /// </summary>
        public ListenLaterState ConvertProfileListenState(ProfileListenState state )
        {
            switch (state)
            {
                case (ProfileListenState.Pending):
                    return ListenLaterState.Added;
                case (ProfileListenState.Played):
                    return ListenLaterState.Played;
                case (ProfileListenState.Cleared):
                    return ListenLaterState.Cleared;
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Keys a track by its service id when it is a LibraryTrack that has one, and otherwise by
        /// TrackId. ListenLaterUpdateDelta computes the same key to find this record again, so the
        /// two must stay in step.
        /// </summary>
        internal void SetListenLaterState(Sooid profileid, TrackLite track, ListenLaterState state, DateTime? timestamp = null, bool is_from_mobile = false)
        {
            var library_track = track as LibraryTrack;
            long media_id = library_track != null
                ? library_track.ServiceTrackId ?? library_track.TrackId
                : track.TrackId;
            // A metadata id is recorded only when the chosen media id is a service id; a purely
            // local id leaves it null.
            var metadata_id = media_id.IsServiceMedia() ? media_id : (long?)null;
            var library_id = track.LibraryTrackId;

            _SetListenLaterState(profileid, media_id, ConvertListenLaterState(state), metadata_id, library_id, timestamp);
            // The event is reported only after the state has been stored and every notification
            // has gone out. An invalid state never gets this far, because ConvertListenLaterState
            // has already thrown.
            ReportListenLaterStatus(profileid, "track", state, media_id, metadata_id, library_id, is_from_mobile);
        }

        /// <summary>
        /// Fetch a LibraryTrack or TrackLite object that matches the ID of the TrackBase object
        /// with a track that is either in the current Library cache or the Metadata cache.
        /// </summary>
        private TrackLite GetListenLaterTrack(TrackBase trackbase)
        {
            // Tries three sources in order: the library by id, including hidden and suppressed
            // tracks; the library by service id; then the metadata cache. A library hit is
            // accepted only when its TrackId or ServiceTrackId equals the requested id, so a
            // lookup that returns some other track falls through to the next source.
            var libtrack = _library.GetTrackById(trackbase.TrackId, include_hidden: true, include_suppressed: true);
            if (libtrack != null && (libtrack.TrackId == trackbase.TrackId || libtrack.ServiceTrackId == trackbase.TrackId))
                return libtrack;

            libtrack = _library.GetTrackByServiceId(trackbase.TrackId, include_hidden: true);
            if (libtrack != null && (libtrack.TrackId == trackbase.TrackId || libtrack.ServiceTrackId == trackbase.TrackId))
                return libtrack;

            // A metadata cache entry must match on TrackId alone; when no source matches, null is
            // returned and callers treat that as not found.
            var metatrack = _state.Metadata.GetCachedTrackLite(trackbase.TrackId);
            if (metatrack != null && metatrack.TrackId == trackbase.TrackId)
                return metatrack;

            return null;
        }

        /// <summary>
        /// Public single-track entry point. The work runs on this object's thread, and the result
        /// is posted back to the client context: Success once state is stored, or NotFound when no
        /// source knows the track.
        /// </summary>
        public void SetListenLaterState(
            Sooid profileid, TrackBase trackbase, ListenLaterState state, ResultCallback cb_result)
        {
            Post(delegate(ClientContext clientcx) {
                if (!EnsureLoaded(clientcx, cb_result))
                    return;

                var tracklite = GetListenLaterTrack(trackbase);

                if (tracklite != null)
                {
                    SetListenLaterState(profileid, tracklite, state);
                    clientcx.Post(delegate { cb_result(Status.Success); });
                }
                else
                {
                    // Nothing is stored or reported for an unresolved track.
                    clientcx.Post(delegate { cb_result(Status.NotFound); });
                }
            });
        }

        /// <summary>
        /// Keys an album by SafeServiceAlbumId when it is a LibraryAlbum that has one, and
        /// otherwise by AlbumId. ListenLaterUpdateDelta derives the album key the same way.
        /// </summary>
        internal void SetListenLaterState(Sooid profileid, AlbumLite album, ListenLaterState state, DateTime? timestamp = null, bool is_from_mobile = false)
        {
            var library_album = album as LibraryAlbum;
            long media_id = library_album != null
                ? library_album.SafeServiceAlbumId ?? library_album.AlbumId
                : album.AlbumId;
            var metadata_id = media_id.IsServiceMedia() ? media_id : (long?)null;
            var library_id = album.LibraryAlbumId;

            _SetListenLaterState(profileid, media_id, ConvertListenLaterState(state), metadata_id, library_id, timestamp);
            ReportListenLaterStatus(profileid, "album", state, media_id, metadata_id, library_id, is_from_mobile);
        }

        /// <summary>
        /// Fetch a LibraryAlbum or AlbumLite object that matches the ID of the AlbumBase object
        /// with an album that is either in the current Library cache or the Metadata cache.
        /// </summary>
        private AlbumLite GetListenLaterAlbum(AlbumBase albumbase)
        {
            // The same three-source lookup as for tracks, with each library hit checked against
            // AlbumId or ServiceAlbumId.
            var libalbum = _library.GetAlbumById(albumbase.AlbumId, include_hidden: true, include_suppressed: true);
            if (libalbum != null && (libalbum.AlbumId == albumbase.AlbumId || libalbum.ServiceAlbumId == albumbase.AlbumId))
                return libalbum;

            libalbum = _library.GetAlbumByServiceId(albumbase.AlbumId, include_hidden: true);
            if (libalbum != null && (libalbum.AlbumId == albumbase.AlbumId || libalbum.ServiceAlbumId == albumbase.AlbumId))
                return libalbum;

            var metaalbum = _state.Metadata.GetCachedAlbumLite(albumbase.AlbumId);
            if (metaalbum != null && metaalbum.AlbumId == albumbase.AlbumId)
                return metaalbum;

            return null;
        }

        /// <summary>
        /// Public single-album entry point, reporting Success or NotFound through the client
        /// context in the same way as the track version.
        /// </summary>
        public void SetListenLaterState(
            Sooid profileid, AlbumBase albumbase, ListenLaterState state, ResultCallback cb_result)
        {
            Post(delegate(ClientContext clientcx)
            {
                if (!EnsureLoaded(clientcx, cb_result))
                    return;

                var albumlite = GetListenLaterAlbum(albumbase);

                if (albumlite != null)
                {
                    SetListenLaterState(profileid, albumlite, state);
                    clientcx.Post(delegate { cb_result(Status.Success); });
                }
                else
                {
                    clientcx.Post(delegate { cb_result(Status.NotFound); });
                }
            });
        }

        /// <summary>
        /// A performer uses PerformerId as both its media id and its library id. Its metadata id
        /// comes from TinySooid.Get of the performer's source id rather than the IsServiceMedia
        /// test that tracks and albums use.
        /// </summary>
        internal void SetListenLaterState(Sooid profileid, PerformerLite performer, ListenLaterState state, DateTime? timestamp = null, bool is_from_mobile = false)
        {
            long media_id = performer.PerformerId;
            var metadata_id = TinySooid.Get(performer.GetSourceId());
            var library_id = media_id;

            _SetListenLaterState(profileid, media_id, ConvertListenLaterState(state), metadata_id, library_id, timestamp);
            ReportListenLaterStatus(profileid, "performer", state, media_id, metadata_id, library_id, is_from_mobile);
        }

        public void SetListenLaterState(
            Sooid profileid, PerformerBase performerbase, ListenLaterState state, ResultCallback cb_result)
        {
            Post(delegate(ClientContext clientcx) {
                if (!EnsureLoaded(clientcx, cb_result))
                    return;

                // Tries the library (including hidden and suppressed performers) and then the
                // metadata cache. Unlike tracks and albums, the result is not compared back
                // against the requested id.
                var performerlite = _library.GetPerformerById(performerbase.PerformerId, include_hidden: true, include_suppressed: true) ??
                    _state.Metadata.GetCachedPerformerLite(performerbase.PerformerId);

                if (performerlite != null)
                {
                    SetListenLaterState(profileid, performerlite, state);
                    clientcx.Post(delegate { cb_result(Status.Success); });
                }
                else
                {
                    clientcx.Post(delegate { cb_result(Status.NotFound); });
                }
            });
        }

        /// <summary>
        /// Batch form for tracks. Tracks that resolve to nothing are skipped silently, and once
        /// loading succeeds the callback gets Success even when no track matched.
        /// </summary>
        public void SetListenLaterState(
            Sooid profileid,
            IEnumerable<TrackBase> tracks,
            ListenLaterState state,
            ResultCallback cb_result)
        {
            Post(delegate(ClientContext clientcx)
            {
                if (!EnsureLoaded(clientcx, cb_result))
                    return;

                // The sequence is enumerated inside the posted delegate, so it must stay valid
                // until that delegate runs.
                foreach (var trackbase in tracks)
                {
                    var tracklite = GetListenLaterTrack(trackbase);

                    if (tracklite != null)
                        SetListenLaterState(profileid, tracklite, state);
                }

                clientcx.Post(delegate { cb_result(Status.Success); });
            });
        }

        /// <summary>
        /// Batch form for albums, with the same skip-unresolved and always-Success behaviour as the
        /// track batch.
        /// </summary>
        public void SetListenLaterState(
            Sooid profileid,
            IEnumerable<AlbumBase> albums,
            ListenLaterState state,
            ResultCallback cb_result)
        {
            Post(delegate(ClientContext clientcx)
            {
                if (!EnsureLoaded(clientcx, cb_result))
                    return;

                foreach (var albumbase in albums)
                {
                    var albumlite = GetListenLaterAlbum(albumbase);

                    if (albumlite != null)
                        SetListenLaterState(profileid, albumlite, state);
                }

                clientcx.Post(delegate { cb_result(Status.Success); });
            });
        }

        /// <summary>
        /// Batch form for performers, resolving each one with the same library-then-metadata lookup
        /// as the single-performer entry point.
        /// </summary>
        public void SetListenLaterState(
            Sooid profileid,
            IEnumerable<PerformerBase> performers,
            ListenLaterState state,
            ResultCallback cb_result)
        {
            Post(delegate(ClientContext clientcx)
            {
                if (!EnsureLoaded(clientcx, cb_result))
                    return;

                foreach (var performerbase in performers)
                {
                    var performerlite = _library.GetPerformerById(performerbase.PerformerId, include_hidden: true, include_suppressed: true) ??
                        _state.Metadata.GetCachedPerformerLite(performerbase.PerformerId);

                    if (performerlite != null)
                        SetListenLaterState(profileid, performerlite, state);
                }

                clientcx.Post(delegate { cb_result(Status.Success); });
            });
        }

        /// <summary>
        /// Mixed batch. Each item is routed by its first non-null member, Track then Album then
        /// Performer, and an item with all three null is skipped.
        /// </summary>
        public void SetListenLaterState(
            Sooid profileid,
            IEnumerable<ListenLaterItem> items,
            ListenLaterState state,
            ResultCallback cb_result)
        {
            Post(delegate(ClientContext clientcx)
            {
                if (!EnsureLoaded(clientcx, cb_result))
                    return;

                foreach (var item in items)
                {
                    // Each item goes through the public single-item overload, which posts its own
                    // work and checks loading again. Its result, including NotFound, is thrown
                    // away by the empty callback, and Success is reported for the batch
                    // regardless.
                    if (item.Track != null)
                        SetListenLaterState(profileid, item.Track, state, res => { });
                    else if (item.Album != null)
                        SetListenLaterState(profileid, item.Album, state, res => { });
                    else if (item.Performer != null)
                        SetListenLaterState(profileid, item.Performer, state, res => { });
                }

                clientcx.Post(delegate { cb_result(Status.Success); });
            });
        }

        /// <summary>
        /// Given a play, update the Listen Later state for both the track if it is in the
        /// library and its album and performer(s). Updates are based on thresholds set by
        /// the profile (via the listen_later_threshold_seconds */percent_* settings).
        /// </summary>
        public void ListenLaterProcessPlayedItem(Play play)
        {
            // Treats the whole play length as one delta. Calling this and also
            // ListenLaterUpdateDelta for the same play would count those seconds twice.
            ListenLaterUpdateDelta(play, play.Seconds);
        }

        /// <summary>
        /// Given a play and time difference in seconds, update the Listen Later state
        /// for both the track if it is within the library and its album and performer(s).
        /// Updates are based on the thresholds set by the profile (via the
        /// listen_later_threshold_seconds */percent_* settings).
        /// </summary>
        public void ListenLaterUpdateDelta(Play play, int deltaSeconds)
        {
            // Invalid delta, do nothing.
            if (deltaSeconds <= 0)
                return;

            // Used only as a guard: when both LibraryId and ContentId are null there is nothing to
            // look up. The lookups below read the two fields directly.
            var libraryId = play.LibraryId ?? play.ContentId;
            if (libraryId == null)
                return;

            // Built-in defaults apply unless the profile has its own setting under the same key
            // format that the preference getters and setters use.
            int seconds_threshold = DEFAULT_LISTEN_LATER_SECONDS_THRESHOLD;
            double percent_threshold = DEFAULT_LISTEN_LATER_PERCENT_THRESHOLD;
            bool seconds_is_never;
            bool percent_is_never;

            EldelinSettings settings_seconds_threshold = EldelinSettings.Get($"listen_later_threshold_seconds_{play.ProfileId}");
            EldelinSettings settings_percent_threshold = EldelinSettings.Get($"listen_later_threshold_percent_{play.ProfileId}");

            if (settings_seconds_threshold.Exists)
                seconds_threshold = settings_seconds_threshold.Int;

            if (settings_percent_threshold.Exists)
                percent_threshold = settings_percent_threshold.Double;

            // A threshold of zero switches that test off. When both thresholds are zero, pending
            // entries keep adding time here and never become Played through this path.
            seconds_is_never = (seconds_threshold == 0);
            percent_is_never = (percent_threshold == 0);
            bool is_profile_settings_tracked = false;

            // First: try to see if the play IS in the library, we can get the track right away.
            TrackLite track = null;
            // When LibraryId is null, ContentId is known to be non-null because the guard above
            // already returned for that case, and it is treated as a service id.
            if (play.LibraryId != null)
                track = _library.GetTrackById((long)play.LibraryId, include_hidden: true, include_suppressed: true);
            else
                track = _library.GetTrackByServiceId((long)play.ContentId, include_hidden: true);

            // If it isn't there yet, check if the play ContentId corresponds to a
            // track in our metadata, it might get into the library shortly but for
            // now we just need to update the time on it.
            if (track == null && play.ContentId != null)
            {
                // The metadata cache is the fallback, and only ContentId can reach it. A play that
                // has only a LibraryId that is missing from the library ends here with no track.
                track = _state.Metadata.GetCachedTrackLite((long)play.ContentId);
            }

            // If the track isn't registered in Library or Metadata, we're done.
            if (track == null)
                return;

            // Derives the same key that the SetListenLaterState track overload writes, so the
            // lookup below finds the record that overload stored.
            var track_id = track as LibraryTrack != null
                ? (long)(((LibraryTrack)track).ServiceTrackId ?? ((LibraryTrack)track).TrackId)
                : track.TrackId;

            ProfileListenLaterData listenItem;
            // Cleared entries are ignored entirely and do not count as tracked. Played entries
            // count as tracked but gain no further time.
            if (_library.ProfileDb.TryGetValue(play.ProfileId, track_id, out listenItem))
            {
                if (listenItem.State != ProfileListenState.Cleared)
                {
                    is_profile_settings_tracked = true;

                    if (listenItem.State == ProfileListenState.Pending)
                    {
                        long updated_duration = listenItem.DurationPlayed + deltaSeconds;

                        // The track passes if either enabled test passes; the percent threshold is
                        // multiplied by LengthSeconds. For example, with a 30 second threshold, 20
                        // stored seconds plus a 15 second delta gives 35, which passes; with only
                        // the percent test on, a value of 0.5 and a 200 second track need 100
                        // seconds.
                        if ((!seconds_is_never && updated_duration >= seconds_threshold) ||
                            (!percent_is_never && updated_duration >= (track.LengthSeconds * percent_threshold)))
                        {
                            // Crossing the threshold rewrites the entry as Played through
                            // SetListenLaterState, which needs a Sooid rebuilt from the play's
                            // profile Guid. _UpdateListenLaterDuration is not called on this
                            // branch.
                            SetListenLaterState(new Sooid((byte)0x3F, play.ProfileId), track,
                                Api.ListenLaterState.Played, is_from_mobile: play.IsFromMobile.GetValueOrDefault());
                        }
                        else
                        {
                            _UpdateListenLaterDuration(listenItem, deltaSeconds);
                        }
                    }
                }
            }

            // The album key is derived like the one in the album overload. track.Album is
            // dereferenced without a check, so every track resolved above must carry an album.
            var album = track.Album as LibraryAlbum;
            var album_id = album != null
                ? (long)(album.SafeServiceAlbumId ?? album.AlbumId)
                : track.Album.AlbumId;

            // Check update for the album.
            if (_library.ProfileDb.TryGetValue(play.ProfileId, album_id, out ProfileListenLaterData albumData))
            {
                if (albumData.State != ProfileListenState.Cleared)
                {
                    is_profile_settings_tracked = true;

                    if (albumData.State == ProfileListenState.Pending)
                    {
                        var updated_duration = albumData.DurationPlayed + deltaSeconds;

                        // A pending album is checked against the seconds threshold, the same way
                        // as a performer.
                        if (!seconds_is_never && updated_duration >= seconds_threshold)
                        {
                            // The album is passed as AlbumLite so the album overload of
                            // SetListenLaterState derives its ids and reports it as an album.
                            SetListenLaterState(new Sooid((byte)0x3F, play.ProfileId), (AlbumLite)track.Album,
                                Api.ListenLaterState.Played, is_from_mobile: play.IsFromMobile.GetValueOrDefault());
                        }
                        else
                        {
                            _UpdateListenLaterDuration(albumData, deltaSeconds);
                        }

                        // Its playback also goes through CreateAlbum with a callback that ignores
                        // the result.
                        _state.PlaybackManager.CreateAlbum(
                            new Sooid((byte)0x3f, albumData.ProfileId),
                            (long)(track.Album.LibraryAlbumId ?? album_id),
                            false, false,
                            delegate (Result<IList<TrackMedia>> result) { });
                    }
                }
            }

            // Check for each of the performers.
            foreach (var performer in track.Album.MainPerformers)
            {
                // Only the album's main performers are checked, keyed by PerformerId with no
                // service-id mapping. As with albums, only the seconds threshold applies.
                if (_library.ProfileDb.TryGetValue(play.ProfileId, performer.PerformerId, out ProfileListenLaterData performerData))
                {
                    if (performerData.State != ProfileListenState.Cleared)
                    {
                        is_profile_settings_tracked = true;

                        if (performerData.State == ProfileListenState.Pending)
                        {
                            var updated_duration = performerData.DurationPlayed + deltaSeconds;

                            if (!seconds_is_never && updated_duration >= seconds_threshold)
                            {
                                SetListenLaterState(new Sooid((byte)0x3F, play.ProfileId), (PerformerLite)performer,
                                    Api.ListenLaterState.Played, is_from_mobile: play.IsFromMobile.GetValueOrDefault());
                            }
                            else
                            {
                                _UpdateListenLaterDuration(performerData, deltaSeconds);
                            }
                        }
                    }
                }
            }

            // Runs for every play that resolved to a track, whether or not any Listen Later entry
            // exists. The flag is true when the track, album or any main performer had an entry
            // that was not Cleared. The early returns above skip this total.
            _UpdateProfileTotalPlaytime(play.ProfileId, deltaSeconds, is_profile_settings_tracked);
        }

        /// <summary>
        /// Reads the same setting key that ListenLaterUpdateDelta uses and falls back to the
        /// built-in default when the setting is absent.
        /// </summary>
        public void GetListenLaterDurationPreference(Sooid profileid, ResultCallback<int> cb_result)
        {
            Post(delegate (ClientContext clientcx) {
                EldelinSettings settings_threshold = EldelinSettings.Get($"listen_later_threshold_seconds_{profileid.GuidData}");
                int preferred = settings_threshold.Exists ? settings_threshold.Int : DEFAULT_LISTEN_LATER_SECONDS_THRESHOLD;
                clientcx.Post(delegate { cb_result(preferred); });
            });
        }

        /// <summary>
        /// Percent counterpart of the duration getter, with the same key format and default
        /// fallback.
        /// </summary>
        public void GetListenLaterPercentPreference(Sooid profileid, ResultCallback<double> cb_result)
        {
            Post(delegate (ClientContext clientcx) {
                EldelinSettings settings_threshold = EldelinSettings.Get($"listen_later_threshold_percent_{profileid.GuidData}");
                double preferred = settings_threshold.Exists ? settings_threshold.Double : DEFAULT_LISTEN_LATER_PERCENT_THRESHOLD;
                clientcx.Post(delegate { cb_result(preferred); });
            });
        }

        /// <summary>
        /// Stores the value without validation and always reports Success. Storing 0 turns the
        /// seconds test off in ListenLaterUpdateDelta.
        /// </summary>
        public void SetListenLaterDurationPreference(Sooid profileid, int seconds, ResultCallback cb_result)
        {
            Post(delegate (ClientContext clientcx) {
                EldelinSettings settings_threshold = EldelinSettings.Get($"listen_later_threshold_seconds_{profileid.GuidData}");
                settings_threshold.Int = seconds;
                clientcx.Post(delegate { cb_result(Base.Status.Success); });
            });
        }

        /// <summary>
        /// Percent counterpart of the duration setter. The stored value is later multiplied by
        /// track length, and 0 turns the percent test off.
        /// </summary>
        public void SetListenLaterPercentPreference(Sooid profileid, double percent, ResultCallback cb_result)
        {
            Post(delegate (ClientContext clientcx) {
                EldelinSettings settings_threshold = EldelinSettings.Get($"listen_later_threshold_percent_{profileid.GuidData}");
                settings_threshold.Double = percent;
                clientcx.Post(delegate { cb_result(Base.Status.Success); });
            });
        }

        /// <summary>
        /// Update the total playtime in the DB.
        /// </summary>
        private void _UpdateProfileTotalPlaytime(Guid profileid, long play_seconds, bool is_listen_later)
        {
            // Reads, changes and writes back the profile's totals, or starts a new record when
            // none exists. For example, totals of 1000 and 300 with a 20 second tracked play
            // become 1020 and 320; if the play is not tracked they become 1020 and 300.
            ProfileTotalPlaytimeData profileData = null;
            if (_library.ProfileDb.TryGetValue(profileid, out profileData))
            {
                profileData.TotalPlaybackSeconds += play_seconds;
                profileData.ListenLaterPlaybackSeconds += is_listen_later ? play_seconds : 0;
            }
            else
            {
                profileData = new ProfileTotalPlaytimeData()
                {
                    ProfileId = profileid,
                    TotalPlaybackSeconds = play_seconds,
                    ListenLaterPlaybackSeconds = is_listen_later ? play_seconds : 0
                };
            }

            _library.ProfileDb.Put(profileData);
        }

        /// <summary>
        /// Get a summary of Listen Later analytics for this profile:
        /// - profile_id
        /// - listen_later_tracks : number of tracks
        /// - listen_later_albums : number of albums
        /// - listen_later_performers : number of performers
        /// - listen_later_seconds_threshold
        /// - listen_later_percent_threshold
        /// - listen_later_playtime_sec : total listening time played within listen later
        /// - total_playtime_sec : total playback time for this profile
        /// </summary>
        public Dictionary<string, Zalsabex.Analytics.PropertyValue> GetListenLaterProfileAnalytics(Sooid profileid)
        {
            var dict = new Dictionary<string, Zalsabex.Analytics.PropertyValue>();

            // Cleared entries are left out, so pending and played items both count toward the
            // per-kind totals below.
            var listItems = _library.ProfileDb.LoadProfileListenLaterData(profileid.GuidData)
                .Where(x => x.State != ProfileListenState.Cleared)
                .ToList();

            EldelinSettings settings_threshold_seconds = EldelinSettings.Get($"listen_later_threshold_seconds_{profileid.GuidData}");
            EldelinSettings settings_threshold_percent = EldelinSettings.Get($"listen_later_threshold_percent_{profileid.GuidData}");

            // Convert thresholds to numbers if they exist, else use the default values.
            int seconds_threshold = settings_threshold_seconds.Exists ? settings_threshold_seconds.Int : DEFAULT_LISTEN_LATER_SECONDS_THRESHOLD;
            double percent_threshold = settings_threshold_percent.Exists ? settings_threshold_percent.Double : DEFAULT_LISTEN_LATER_PERCENT_THRESHOLD;

            dict["profile_id"] = profileid.GuidData.ToString();
            dict["listen_later_tracks"] = listItems.Where(x => x.MediaId.IsTrackId()).Count();
            dict["listen_later_albums"] = listItems.Where(x => x.MediaId.IsAlbumId()).Count();
            dict["listen_later_performers"] = listItems.Where(x => x.MediaId.IsPerformerId()).Count();
            dict["listen_later_seconds_threshold"] = seconds_threshold;
            dict["listen_later_percent_threshold"] = percent_threshold;

            // The two playtime keys are added only when a totals record exists; a profile with no
            // recorded plays gets a dictionary without them.
            if (_library.ProfileDb.TryGetValue(profileid.GuidData, out ProfileTotalPlaytimeData profile_totaltime))
            {
                dict["listen_later_playtime_sec"] = profile_totaltime.ListenLaterPlaybackSeconds;
                dict["total_playtime_sec"] = profile_totaltime.TotalPlaybackSeconds;
            }

            return dict;
        }

        /// <summary>
        /// Maps the API state to an analytics event name, with Cleared reported as removed. Each id
        /// is passed through TinySooid.Get and sent as a string, including ids that are null.
        /// </summary>
        private void ReportListenLaterStatus(Sooid profileid, string dtype, ListenLaterState state, long mediaid, long? contentid = null, long? libraryid = null, bool is_from_mobile = false)
        {
            string event_type;

            switch (state)
            {
                case ListenLaterState.Added:
                    event_type = "core.library.listen_later.added";
                    break;
                case ListenLaterState.Played:
                    event_type = "core.library.listen_later.played";
                    break;
                case ListenLaterState.Cleared:
                    event_type = "core.library.listen_later.removed";
                    break;
                default:
                    throw new ArgumentException();
            }

            Zalsabex.Analytics.EventManager.Instance.Report(new Zalsabex.Analytics.Event
            {
                Type = event_type,
                Properties =
                {
                    { "item_type", dtype },
                    { "media_id", TinySooid.Get(mediaid).ToString() },
                    { "library_id", TinySooid.Get(libraryid).ToString() },
                    { "content_id", TinySooid.Get(contentid).ToString() },
                    { "profile_id", profileid.GuidData.ToString() },
                    { "is_from_mobile", is_from_mobile }
                }
            });
        }

        /// <summary>
        /// Only call update on the lists if they are flagged as dirty or the underlying
        /// data has changed. The effort is made here because we have more context.
        /// </summary>
        private void ListenLaterEndMutation(bool did_mutate)
        {
            // Every open list is updated when did_mutate is true; otherwise only lists already
            // flagged dirty are updated.
            foreach(var listen_later_list in _listen_later_lists.Values)
            {
                if (listen_later_list.IsDirty || did_mutate)
                    listen_later_list.Update();
            }
        }

        /// <summary>
        /// Given a profile and a performer, returns a browser of the performer's
        /// albums.  May include albums that the performer is featured on, even if
        /// there is some disagreement as to the album's primary/main performer.
        /// Only includes albums and tracks available to the profile.
        /// </summary>
        public void BrowsePerformerAlbums(Profile profile, PerformerLite performer,
            AlbumBrowserSpec spec,
            ResultCallback<PerformerAlbumsBrowser> cb_result)
        {
            // Builds a profile filter for the Albums tab and fetches the cached views keyed by
            // performer and filter. It then opens a broker view from the client's session handler
            // and posts the wrapping browser back to the client context.
            Post(clientcx => {
                var tab_filter = FilterFactory.CreateProfileStatusFilter(profile, PerformerTab.Albums);
                var views = _library.PerformerAlbumsCache.GetViews(new PerformerAlbumsCacheKey(performer.PerformerId, tab_filter));
                var broker_view = clientcx.Client<BrokerViewSessionHandler>().NewBrokerView(Id);
                var music_view = broker_view.Session.NewPerformerAlbumsView(views, spec);
                var facade = new PerformerAlbumsBrowser(broker_view, new BrowseResults(music_view));
                clientcx.Post(delegate { cb_result(facade); });
            });
        }

        /// <summary>
        /// Given a profile and a performer, returns a browser of the performer's
        /// works.
        /// </summary>
        public void BrowsePerformerWorks(Profile profile, PerformerLite performer,
            WorkBrowserSpec spec,
            ResultCallback<PerformerWorksBrowser> cb_result)
        {
            Post(clientcx => {
                // Works use the profile filter without a tab argument, unlike albums; the rest of
                // the flow matches BrowsePerformerAlbums.
                var tab_filter = FilterFactory.CreateProfileStatusFilter(profile);
                var views = _library.PerformerWorksCache.GetViews(new PerformerWorksCacheKey(performer.PerformerId, tab_filter));
                var broker_view = clientcx.Client<BrokerViewSessionHandler>().NewBrokerView(Id);
                var music_view = broker_view.Session.NewPerformerWorksView(views, spec);
                var facade = new PerformerWorksBrowser(broker_view, new BrowseResults(music_view));
                clientcx.Post(delegate { cb_result(facade); });
            });
        }
    }
}
