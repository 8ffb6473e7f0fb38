/*
 * Records and queries per-profile listening data: recents, plays, favorite and ban state,
 * listen-later marks and ratings. Writes go to _profiledb first and then fan out to cached
 * histories, event listeners, mobile sync and the taste summary. Reads come from in-memory tables
 * keyed by media id, which the loading code fills, and merge the arrays stored under a media id
 * and under any alternate source ids. TryGetPlay resolves a stored play to a track by library id,
 * then by service id, then through the metadata cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Base;
using Eldelin.Broker.Api;

namespace Eldelin.Broker.Music
{
    public partial class Library
    {
        /// <summary>
        /// Saves a new recently played entity to the library.
        /// </summary>
        /// <param name="recent">
        /// The <see cref="Recent"/> to be saved.
        /// </param>
        public void RecordRecent(Recent recent)
        {
            Log.WriteInfo($"[library] saved recent {recent}");

            // The recent is persisted before RecentRecorded is raised and before mobile sync and
            // the taste summary are told of the change.
            _profiledb.RecordRecent(recent);

            if (RecentRecorded != null)
                RecentRecorded(this, recent);

            _mobilesyncmanager?.NotifyMutatedLibrary();
            _tastesummary.NotifyMutatedLibrary();
        }

        /// <summary>
        /// Deletes the recent with the specified identifier from the library and all cached data.
        /// </summary>
        /// <param name="profileid">
        /// The identifier of the profile associated with the <see cref="Recent"/>
        /// identified by the <paramref name="recentIds"/> parameter.
        /// </param>
        /// <param name="recentIds">
        /// The identifier of the <see cref="Recent"/> to be deleted from the library.
        /// </param>
        public void DeleteRecents(Guid profileid, long[] recentIds)
        {
            Log.WriteInfo($"[library] deleted recents {profileid} [{string.Join(", ", recentIds)}]");

            _profiledb.DeleteRecents(profileid, recentIds);

            _mobilesyncmanager?.NotifyMutatedLibrary();
            _tastesummary.NotifyMutatedLibrary();

            // RecentDeleted is raised once per id, after storage and notifications, so a batch of
            // three ids raises three events.
            if (RecentDeleted != null)
                foreach (var recentId in recentIds)
                    RecentDeleted(this, profileid, recentId);
        }

        public void RecordPlay(Sooid zoneid, Play play)
        {
            // Plays for the placeholder profile are dropped before any storage or notification.
            if (play.ProfileId == Profile.DummyProfileId.GuidData)
            {
                Debug.WriteWarning("[library] not recording play for dummy profile");
                return;
            }

            // If we don't have anything to tie this play to, don't record it.  This
            // is crazy.

            if (!play.MediaId.HasValue || !Eldelin.Broker.Api.Utils.IsTrackId(TinySooid.GetType(play.MediaId.Value)))
                return;

            // Only plays whose MediaId is set and has a track type get this far.
            Debug.WriteInfo($"[library] recorded play for profile {play.ProfileId}: mediaid={TinySooid.Get(play.MediaId)} metadataid={TinySooid.Get(play.MetadataId)} contentid={TinySooid.Get(play.ContentId)} libraryid={TinySooid.Get(play.LibraryId)} isfromradio={play.IsFromSwim} isfrommix={play.IsFromMix} isfrommobile={play.IsFromMobile}");

            // A play whose track the library cannot resolve is logged and not persisted, so
            // histories and listen-later never see it.
            var track = GetTrackLite(play.BrokerId, play.MediaId.Value);
            if (track == null)
            {
                Debug.WriteWarning("attempted to record play for unknown track: "+play.BrokerId+" :: "+play.MediaId.Value);
                return;
            }

            _profiledb.RecordPlay(play);

            // Every cached history is told, not only the one for play.ProfileId.
            foreach (var v in _historycache.Values)
                v.NotifyPlayRecorded(play);

            // The false here contrasts with _LoadProfilePlays, which passes true when it replays
            // stored plays at startup.
            NotifyPlayRecorded(play, false);

            Debug.WriteTrace($"[library] ListenLater: new play, playId={play.PlayId}, seconds={play.Seconds} (full seconds, first record)");
            // Listen-later receives the full seconds of a new play, and later growth arrives
            // through UpdatePlaySeconds as deltas.
            _state.Music.Library.LibraryApi.ListenLaterProcessPlayedItem(play);

            // PlayRecorded is raised last, after storage and the internal caches are updated.
            if (PlayRecorded != null)
                PlayRecorded(this, play);
        }

        public void UpdatePlaySeconds(Sooid zoneid, long playId, int seconds)
        {
            Play play;

            // Plays are looked up under this broker's own id, so a playId recorded under another
            // broker id is not found here.
            if (!_profiledb.TryGetValue(_state.BrokerId, playId, out play))
            {
                Debug.WriteWarning("[library] UpdatePlaySeconds: play not found for playId=" + playId);
                return;
            }

            // The delta is computed from the stored value before the update: for example, stored
            // 30 and new 95 gives 65.
            var oldSeconds = play.Seconds;
            var deltaSeconds = seconds - oldSeconds;

            _profiledb.UpdatePlaySeconds(_state.BrokerId, playId, seconds);

            // Re-fetch to pick up the updated values
            if (!_profiledb.TryGetValue(_state.BrokerId, playId, out play))
                return;

            // Notify history cache so it can update its LibraryPlays without the play
            // disappearing from the profile history page
            LibraryProfileHistory history;
            // The play is read again after the update so the history gets the stored values. Only
            // an already cached history is updated, and none is created here.
            if (_historycache.TryGetValue(play.ProfileId, out history))
                history.NotifyPlayUpdated(play);

            // Only growth is forwarded to listen-later. For example, 95 followed by 40 still
            // updates storage and history but sends no delta.
            if (deltaSeconds > 0)
            {
                Debug.WriteTrace($"[library] ListenLater: updating play, playId={playId}, oldSeconds={oldSeconds}, newSeconds={seconds}, delta={deltaSeconds}");
                _state.Music.Library.LibraryApi.ListenLaterUpdateDelta(play, deltaSeconds);
            }
        }

        public bool TryGetPlay(Play play, out LibraryPlay libraryplay, Dictionary<long, TrackLite> cache=null)
        {
            TrackLite track = null;

            // A LibraryId points the play straight at a library track. Otherwise the media and
            // content ids are tried as service ids.
            if (play.LibraryId.HasValue)
            {
                track = GetTrackById(play.LibraryId.Value, true, false);
            }
            else
            {
                // The set drops a ContentId that equals MediaId, and it leaves out ids whose type
                // is SIMULATIONS_PER_GROUP.
                var srcids = new HashSet<long>();
                if (play.MediaId.HasValue)
                {
                    if (TinySooid.GetType(play.MediaId.Value) != SIMULATIONS_PER_GROUP)
                        srcids.Add(play.MediaId.Value);
                }

                if (play.ContentId.HasValue)
                {
                    if (TinySooid.GetType(play.ContentId.Value) != SIMULATIONS_PER_GROUP)
                        srcids.Add(play.ContentId.Value);
                }

                // The library's service tracks are tried for every candidate id before the code
                // falls back to the metadata cache.
                foreach (var srcid in srcids)
                {
                    track = GetTrackByServiceId(srcid, false);

                    if (track != null)
                        break;
                }

                if (track == null)
                {
                    foreach (var srcid in srcids)
                    {
                        // An id cached with a null entry is skipped without querying the metadata
                        // cache, and a cached track ends the search.
                        if (cache != null && cache.TryGetValue(srcid, out track))
                        {
                            if (track != null)
                                break;

                            continue;
                        }

                        if (TinySooid.GetType(srcid) == SIMULATIONS_PER_GROUP)
                            continue;

                        // When the caller supplies a cache, a found track is written into it, so
                        // later plays with the same id skip the metadata lookup.
                        track = _state.Metadata.GetCachedTrackLite(srcid);

                        if (track != null)
                        {
                            if (cache == null)
                                break;

                            cache[srcid] = track;
                            break;
                        }
                    }
                }
            }

            if (track != null)
            {
                // Broker, profile, play id, time, seconds and the origin flags are carried over,
                // and the ids are replaced by the resolved track.
                libraryplay = new LibraryPlay(
                    play.BrokerId,
                    play.ProfileId,
                    play.PlayId,
                    track,
                    play.Time,
                    play.Seconds,
                    play.IsFromSwim,
                    play.IsFromMix);

                return true;
            }

            libraryplay = null;
            return false;
        }

        public bool IsMediaIdBanned(Guid profileid, long mediaid)
        {
            // Passes default for the source ids and reports true if any entry for this profile is
            // banned.
            return LoadProfileFavoriteBanData(mediaid, default).Any(x => x.ProfileId == profileid && x.IsBanned);
        }

        public LibraryProfileFavoriteBanData[] LoadProfileFavoriteBanData(long mediaid, ShortList<long> sourceids)
        {
            // Starts from a shared empty array, so a media id with no data returns an empty result
            // rather than null.
            var result = EmptyArray<LibraryProfileFavoriteBanData>.Instance;

            LibraryProfileFavoriteBanData[] data;
            if (_profile_favoriteban_data.TryGetValue(mediaid, out data))
                result = LibraryUtils.Aggregate(result, data);

            // Entries stored under each alternate source id are merged into the same result.
            foreach (var sourceid in sourceids)
            {
                if (_profile_favoriteban_data.TryGetValue(sourceid, out data))
                    result = LibraryUtils.Aggregate(result, data);
            }

            return result;
        }

        public LibraryProfileListenLaterData[] LoadProfileListenLaterData(long mediaid, ShortList<long> sourceids)
        {
            var result = EmptyArray<LibraryProfileListenLaterData>.Instance;

            LibraryProfileListenLaterData[] data;
            if (_profile_listenlater_data.TryGetValue(mediaid, out data))
                result = LibraryUtils.Aggregate(result, data);

            foreach (var sourceid in sourceids)
            {
                if (_profile_listenlater_data.TryGetValue(sourceid, out data))
                    result = LibraryUtils.Aggregate(result, data);
            }

            return result;
        }

        public IEnumerable<Tuple<long, LibraryProfileRatingData>> LoadAllProfileRatingData()
        {
            // Flattens the rating table lazily into (media id, rating) pairs, so the table is
            // walked only as the caller enumerates.
            foreach (var kv in _profile_rating_data)
            {
                foreach (var x in kv.Value)
                    yield return Tuple.Create(kv.Key, x);
            }
        }

        public LibraryProfileRatingData[] LoadProfileRatingData(long mediaid, ShortList<long> sourceids)
        {
            var result = EmptyArray<LibraryProfileRatingData>.Instance;

            LibraryProfileRatingData[] data;
            if (_profile_rating_data.TryGetValue(mediaid, out data))
                result = LibraryUtils.Aggregate(result, data);

            foreach (var sourceid in sourceids)
            {
                if (_profile_rating_data.TryGetValue(sourceid, out data))
                    result = LibraryUtils.Aggregate(result, data);
            }

            return result;
        }

        public LibraryProfileLastPlay[] LoadPlays(long mediaid, ShortList<long> sourceids = default)
        {
            var result = EmptyArray<LibraryProfileLastPlay>.Instance;

            LibraryProfileLastPlay[] data;
            // Plays are combined with AggregateSum rather than Aggregate, because they are merged
            // from several ids.
            if (_profile_plays.TryGetValue(mediaid, out data))
                result = LibraryUtils.AggregateSum(result, data);

            LibraryTrack track;
            // When mediaid is a known service track id, plays stored under its library track id
            // are added too.
            if (_servicetracks.TryGetValue(mediaid, out track) && _profile_plays.TryGetValue(track.TrackId, out data))
                result = LibraryUtils.AggregateSum(result, data);

            if (sourceids.Count > 0)
            {
                foreach (var sourceid in sourceids)
                {
                    if (_profile_plays.TryGetValue(sourceid, out data))
                        result = LibraryUtils.AggregateSum(result, data);
                }
            }

            return result;
        }
    }
}
