using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;
using Eldelin;

namespace Zalsabex.Broker.Music
{
    // represents the music library: the tracks, albums, performances, works and aux files known to the broker.
    public partial class Library
    {
        // remove an entry in the performer maps
        public void RemovePerformerDependency(long performerid, long otherid)
        {
            _performer_dependencies.Remove(performerid, otherid);
        }

        // add an entry to the work by mergekey map
        public void AddWorkByMergeKey(WorkMergeKey mk, LibraryWork work)
        {
            // The merge key is marked dirty before the map changes, on both add and remove.
            _env.DirtyWorkMerge(mk);
            _works_by_mergekey.Add(mk, work);
        }

        // remove an entry from the work by mergekey map
        public void RemoveWorkByMergeKey(WorkMergeKey mk, LibraryWork work)
        {
            _env.DirtyWorkMerge(mk);
            _works_by_mergekey.Remove(mk, work);
        }

        // add a performance to the performances by work multimap
        public void AddPerformanceByWork(LibraryPerformance perf, LibraryWork work)
        {
            // A null performance or work is ignored rather than stored in the multimap.
            if (perf == null || work == null)
                return;

            _performances_by_work.Add(work, perf);
        }

        // remove a performance from the performances by work multimap
        public void RemovePerformanceByWork(LibraryPerformance perf, LibraryWork work)
        {
            if (perf == null || work == null)
                return;

            _performances_by_work.Remove(work, perf);
        }

        // the set of all explicit performer mappings, as pairs <source, target> where both endpoints are
        // known library performers. mappings whose endpoints can't be resolved are skipped.
        public IEnumerable<Tuple<LibraryPerformer, LibraryPerformer>> GetExplicitPerformerMappings()
        {
            foreach (var group in _performer_mappings)
            {
                foreach (var m in group)
                {
                    if (!m.IsExplicit)
                        continue;

                    // Both ends are resolved without following mappings, so each pair shows the
                    // mapping as stored. Pairs with an end that can't be found are left out.
                    var source = _GetPerformerByIdUnmapped(m.SourcePerformerId, true);
                    var target = _GetPerformerByIdUnmapped(m.TargetPerformerId, true);
                    if (source != null && target != null)
                        yield return Tuple.Create(source, target);
                }
            }
        }

        // the set of all explicit work mappings, as pairs <source, target> where both endpoints are
        // known library works. mappings whose endpoints can't be resolved are skipped.
        public IEnumerable<Tuple<LibraryWork, LibraryWork>> GetExplicitWorkMappings()
        {
            foreach (var group in _work_mappings)
            {
                foreach (var m in group)
                {
                    if (!m.IsExplicit)
                        continue;

                    var source = _GetWorkByIdUnmapped(m.SourceWorkId, true);
                    var target = _GetWorkByIdUnmapped(m.TargetWorkId, true);
                    if (source != null && target != null)
                        yield return Tuple.Create(source, target);
                }
            }
        }

        // the set of all folders currently in your library.
        public IEnumerable<LibraryFolder> Folders     { get { return _folders.Values.Where(x => x.HasReferences).Distinct(); } }
        public IEnumerable<LibraryFolder> AllFolders  { get { return _folders.Values.Distinct(); } }

        // the set of all albums currently in your library.
        public IEnumerable<LibraryAlbum> Albums    { get { return _albums.Values.Where(x => x.HasReferences).Distinct(); } }
        public IEnumerable<LibraryAlbum> AllAlbums { get { return _albums.Values.Distinct(); } }

        // low-level: insert an album into the object map by id
        internal void InsertAlbumById(long id, LibraryAlbum album)
        {
            // Id 0 is never stored as a key; inserts and removes with it are ignored.
            if (id == 0)
                return;
            _albums[id] = album;
        }

        // low-level: remove an album from the object map by id
        internal void RemoveAlbumById(long id)
        {
            if (id == 0)
                return;
            _albums.Remove(id);
        }

        // debug logging for the recently added live cache (dailypicks feed)
        private static bool RecentlyAddedDebug => Zalsabex.BitsManagement.Bits.Get("zalsabex.broker.dailypicks_debug").GetBool(false);

        // an album belongs in the live recently-added cache when it has a zalsabex album id and was imported within
        // the recently-added window. this predicate is shared by seeding and the incremental hooks, so
        // they can never disagree about membership.
        private bool RecentlyAddedInWindow(LibraryAlbum album)
        {
            // The comparison is strict, so an album imported exactly RecentlyAddedWindowDays ago
            // is already outside the window. Eviction uses the matching "<=" test.
            return album != null
                && album.ZalsabexAlbumId != null
                && album.ImportDate > DateTime.UtcNow - TimeSpan.FromDays(RecentlyAddedWindowDays);
        }

        // one-time seed of the live cache from a full scan of the library's albums. it runs on the first
        // cache read. thread-safety: this is an unlocked method-level check.
        private void EnsureRecentlyAddedSeeded()
        {
            if (_recentlyAddedSeeded)
                return;

            // The flag is set before the scan. Hooks that fire during seeding therefore add
            // straight to the set, and the set keeps any duplicate out.
            _recentlyAddedSeeded = true;

            // Seeding reads Albums, so only referenced albums are taken in at first. Later hooks
            // decide membership without that test.
            foreach (LibraryAlbum album in Albums)
            {
                if (RecentlyAddedInWindow(album))
                    _recentlyAddedAlbums.Add(album);
            }

            if (RecentlyAddedDebug)
            {
                Base.Log.WriteDebug($"[dailypicks] [recent-cache] seeded: {_recentlyAddedAlbums.Count} albums " +
                    $"in last {RecentlyAddedWindowDays} days");
                // Seeded albums always have a zalsabex id because RecentlyAddedInWindow requires
                // one, so the non-null cast holds.
                foreach (LibraryAlbum album in _recentlyAddedAlbums.OrderByDescending(a => a.ImportDate))
                    Base.Log.WriteDebug($"[dailypicks] [recent-cache]   seed {TinySooid.Get((long)album.ZalsabexAlbumId!)} ({album.ImportDate:yyyy-MM-dd})");
            }
        }

        // an album has become alive with a resolved import date. add it to the live cache if it
        // belongs: inside the window and not already present.
        internal void NotifyAlbumAlive(LibraryAlbum album)
        {
            // Before seeding, hooks do nothing; the first read's full scan picks up these albums
            // instead.
            if (!_recentlyAddedSeeded)
                return;

            if (!RecentlyAddedInWindow(album))
                return;

            if (_recentlyAddedAlbums.Add(album) && RecentlyAddedDebug)
                Base.Log.WriteDebug($"[dailypicks] [recent-cache] + {TinySooid.Get((long)album.ZalsabexAlbumId!)} ({album.ImportDate:yyyy-MM-dd}) -> {_recentlyAddedAlbums.Count} albums");
        }

        // an album has been removed or renamed away from its zalsabex id. drop it from the
        // live cache if present.
        internal void NotifyAlbumDead(LibraryAlbum album)
        {
            if (!_recentlyAddedSeeded)
                return;

            if (_recentlyAddedAlbums.Remove(album) && RecentlyAddedDebug)
                Base.Log.WriteDebug($"[dailypicks] [recent-cache] - {(album.ZalsabexAlbumId is long roonid ? TinySooid.Get(roonid).ToString() : "?")} -> {_recentlyAddedAlbums.Count} albums");
        }

        // the fast path for the recently-added feed: the live cache members imported within the given
        // number of days, newest first, as compact album-id strings.
        public string[] GetRecentlyAddedAlbumIdsFromCache(int days = 30)
        {
            EnsureRecentlyAddedSeeded();

            // keep the cache free from albums too old to be in the recently-added window.
            DateTime held = DateTime.UtcNow - TimeSpan.FromDays(RecentlyAddedWindowDays);
            // Albums age out of the window with no event, so stale members are evicted on each
            // read. A member whose zalsabex id has gone is also dropped, which keeps the cast below
            // safe.
            _recentlyAddedAlbums.RemoveWhere(a => a.ZalsabexAlbumId == null || a.ImportDate <= held);

            // The days argument narrows the result within the cache; a value above the window
            // still returns at most the window. For example, days = 7 with a 30-day window returns
            // only the last 7 days, newest first.
            DateTime threshold = DateTime.UtcNow - TimeSpan.FromDays(days);
            return _recentlyAddedAlbums.Where(a => a.ImportDate > threshold)
                                       .OrderByDescending(a => a.ImportDate)
                                       .Select(a => TinySooid.Get((long)a.ZalsabexAlbumId!).ToString())
                                       .ToArray();
        }

        // low-level: get the album that matches the given id, creating one if necessary
        internal LibraryAlbum GetOrCreateAlbum(long albumid)
        {
            LibraryAlbum album;
            // A newly created album is not added to _albums here; the caller is responsible for
            // registering it.
            if (_albums.TryGetValue(albumid, out album))
                return album;
            return new LibraryAlbum(_env, albumid);
        }

        // to permit interoperability with external services, many library objects can be looked
        // up using their persistent ids.

        // get a track from your library based on its persistent id
        public LibraryTrack GetTrackByPersistentId(PersistentTrackId trackid)
        {
            LibraryTrack track = null;

            // firstly: use the data in the tags to identify the track in the database
            if (trackid.LibraryTrackId != null)
            {
                // Lookup order: the library id, then the service id, then each external id. The
                // first hit wins.
                track = GetTrackById(TinySooid.Get((Sooid)trackid.LibraryTrackId), false);
                if (track != null)
                    return track;
            }
            if (trackid.ServiceTrackId != null)
            {
                track = GetTrackByServiceId(TinySooid.Get((Sooid)trackid.ServiceTrackId), false);
                if (track != null)
                    return track;
            }
            foreach (var id in trackid.ExternalTrackIds)
            {
                track = GetTrackById(TinySooid.Get(id), false);
                if (track != null)
                    return track;
            }
            return null;
        }

        // get a performer from your library based on its persistent id
        public LibraryPerformer GetPerformerByPersistentId(PersistentPerformerId performerid)
        {
            LibraryPerformer performer = null;

            // firstly: use the data in the tags to identify the performer in the database
            if (performerid.LibraryPerformerId != null)
            {
                performer = GetPerformerById(TinySooid.Get((Sooid)performerid.LibraryPerformerId), false);
                if (performer != null)
                    return performer;
            }
            foreach (var id in performerid.ExternalPerformerIds)
            {
                performer = GetPerformerById(TinySooid.Get(id), false);
                if (performer != null)
                    return performer;
            }
            return null;
        }

        // get a performance from your library based on its persistent id
        public LibraryPerformance GetPerformanceByPersistentId(PersistentPerformanceId performanceid)
        {
            LibraryPerformance performance = null;

            // firstly: use the data in the tags to identify the performance in the database
            if (performanceid.LibraryPerformanceId != null)
            {
                performance = GetPerformanceById(TinySooid.Get((Sooid)performanceid.LibraryPerformanceId), false);
                if (performance != null)
                    return performance;
            }
            foreach (var id in performanceid.ExternalPerformanceIds)
            {
                performance = GetPerformanceById(TinySooid.Get(id), false);
                if (performance != null)
                    return performance;
            }
            return null;
        }

        // get a work from your library based on its persistent id
        public LibraryWork GetWorkByPersistentId(PersistentWorkId workid)
        {
            LibraryWork work = null;

            // firstly: use the data in the tags to identify the work in the database
            if (workid.LibraryWorkId != null)
            {
                work = GetWorkById(TinySooid.Get((Sooid)workid.LibraryWorkId), false);
                if (work != null)
                    return work;
            }
            foreach (var id in workid.ExternalWorkIds)
            {
                work = GetWorkById(TinySooid.Get(id), false);
                if (work != null)
                    return work;
            }
            return null;
        }

        // get an album from your library based on its persistent id
        public LibraryAlbum GetAlbumByPersistentId(PersistentAlbumId albumid)
        {
            LibraryAlbum album = null;

            // firstly: use the data in the tags to identify the album in the database
            if (albumid.LibraryAlbumId != null)
            {
                // Unlike the other persistent-id lookups, album lookups pass quiet as true, so
                // misses are not logged.
                album = GetAlbumById(TinySooid.Get((Sooid)albumid.LibraryAlbumId), true);
                if (album != null)
                    return album;
            }
            foreach (var id in albumid.ExternalAlbumIds)
            {
                album = GetAlbumById(TinySooid.Get(id), true);
                if (album != null)
                    return album;
            }
            return null;
        }

        // get a set of other album versions that match the given album
        public IEnumerable<LibraryAlbum> GetAlternateVersions(LibraryAlbum album, bool requireingroup = false)
        {
            return _index.GetAlternateVersions(album, requireingroup);
        }

        // get an album from your library based on its id
        public LibraryAlbum GetAlbumById(AlbumBase album, bool quiet = false, bool require_has_references = false)
        {
            // A null album or one from another broker yields null before its id is read.
            if (!IsThisBroker(album?.Broker))
                return null;

            return GetAlbumById(album.AlbumId, quiet, require_has_references);
        }

        // get an album from your library based on its id; shallow looks only at the albums held
        // in memory and builds none from the database
        public LibraryAlbum GetAlbumById(long albumid, bool quiet = false, bool require_has_references = false, bool shallow = false)
        {
            LibraryAlbum album;

            // The service-id map is checked before the local map, so an id registered under both
            // resolves through service-id preference.
            if ((album = GetAlbumByServiceId(albumid, require_has_references)) != null)
                return album;

            if (_albums.TryGetValue(albumid, out album))
            {
                if (!require_has_references || album.HasReferences)
                    return album;
            }

            AlbumLiteData data;
            // A database hit builds a fresh album that is not inserted into _albums. Repeated
            // calls can therefore return different instances, and a caller that requires
            // references never gets one.
            if (!shallow && !require_has_references && _db.TryGetValue(albumid, out data))
                return new LibraryAlbum(_env, data);

            if (!quiet)
                Debug.WriteWarning("[library] album id {0} ({1}) not found at {2}", albumid, TinySooid.TryGet(albumid)?.ToString() ?? "<no tinysooid mapping>", Environment.StackTrace);

            return null;
        }

        // update an album in your library.
        // this is typically called by management interfaces.
        public void UpdateAlbum(MusicDb.LocalAlbum? local = null, Eldelin.Msg.Metadata.Album? metadata = null, MusicDb.AlbumOverlay? overlay = null)
        {
            CheckForLoadFailure();

            IEnumerable<Sooid> updated_albumids = _db.PutAlbum(local, metadata, overlay);

            // reload any updated albums that are already in memory
            foreach (var albumid in updated_albumids)
            {
                long albumidl = TinySooid.Get(albumid);
                LibraryAlbum album;
                if (_albums.TryGetValue(albumidl, out album))
                {
                    AlbumLiteData data;
                    // An album already in memory must also be in the database once PutAlbum has
                    // reported it as updated, so a miss is treated as a broken state.
                    if (!_db.TryGetValue(albumidl, out data))
                        throw new InvalidOperationException();

                    // Reloading into the existing instance keeps references held elsewhere
                    // pointing at current data.
                    album.Load(_env, data);
                }
            }
        }

        // track handling

        // the set of all tracks currently in your library
        public IEnumerable<LibraryTrack> Tracks    { get { return _tracks.Values.Where(x => x.HasReferences); } }
        public IEnumerable<LibraryTrack> AllTracks { get { return _tracks.Values; } }

        // expose count for calls that only need progress metrics
        public int AllTracksCount => _tracks.Count;

        // low-level: insert a track into the object map by service id
        internal void InsertTrackByServiceId(long id, LibraryTrack track)
        {
            if (id == 0)
                return;
            _servicetracks[id] = track;
        }

        // low-level: remove a track from the object map by service id
        internal void RemoveTrackByServiceId(long id)
        {
            if (id == 0)
                return;
            _servicetracks.Remove(id);
        }

        // low-level: get a track from the map by service id
        internal LibraryTrack? GetTrackByServiceId(long id, bool require_has_references = false)
        {
            _servicetracks.TryGetValue(id, out var track);
            if (track != null && require_has_references && !track.HasReferences)
                return null;
            return track;
        }

        // low-level: adds a track to the by-zalsabex-track-id multimap
        public void InsertTrackByZalsabexTrackId(LibraryTrack track, long zalsabex_id)
        {
            _tracks_by_roonid.Add(zalsabex_id, track);
        }

        // low-level: removes a track from the by-zalsabex-track-id multimap
        public void RemoveTrackByZalsabexTrackId(LibraryTrack track, long zalsabex_id)
        {
            _tracks_by_roonid.Remove(zalsabex_id, track);
        }

        // low-level: gets tracks from the by-zalsabex-track-id multimap
        public IEnumerable<LibraryTrack> GetTracksByZalsabexTrackId(long? zalsabex_id, bool require_has_references = false)
        {
            // A null id yields an empty sequence rather than a lookup.
            if (zalsabex_id == null)
                return Array.Empty<LibraryTrack>();
            if (!require_has_references)
                return _tracks_by_roonid.GetValues((long)zalsabex_id);
            return _tracks_by_roonid.GetValues((long)zalsabex_id).Where(x => x.HasReferences);
        }

        // low-level: adds an album to the by-zalsabex-album-id multimap
        public void InsertAlbumByZalsabexAlbumId(LibraryAlbum album, long zalsabex_id)
        {
            _albums_by_roonid.Add(zalsabex_id, album);
        }

        // low-level: removes an album from the by-zalsabex-album-id multimap
        public void RemoveAlbumByZalsabexAlbumId(LibraryAlbum album, long zalsabex_id)
        {
            _albums_by_roonid.Remove(zalsabex_id, album);
        }

        // low-level: gets albums from the by-zalsabex-album-id multimap
        public IEnumerable<LibraryAlbum> GetAlbumsByZalsabexAlbumId(long? zalsabex_id, bool require_has_references = false)
        {
            if (zalsabex_id == null)
                return Array.Empty<LibraryAlbum>();
            if (!require_has_references)
                return _albums_by_roonid.GetValues((long)zalsabex_id);
            return _albums_by_roonid.GetValues((long)zalsabex_id).Where(x => x.HasReferences);
        }

        // low-level: adds a track to the by-recording-id multimap
        public void InsertTrackByRecordingId(LibraryTrack track, long recording_id)
        {
            _tracks_by_recording.Add(recording_id, track);
        }

        // low-level: removes a track from the by-recording-id multimap
        public void RemoveTrackByRecordingId(LibraryTrack track, long recording_id)
        {
            _tracks_by_recording.Remove(recording_id, track);
        }

        // low-level: gets tracks from the by-recording-id multimap
        public IEnumerable<LibraryTrack> GetTracksByRecordingId(long? recording_id, bool require_has_references = false)
        {
            if (recording_id == null)
                return Array.Empty<LibraryTrack>();
            if (!require_has_references)
                return _tracks_by_recording.GetValues((long)recording_id);
            return _tracks_by_recording.GetValues((long)recording_id).Where(x => x.HasReferences);
        }

        // low-level: add an album to the by-image-id multimap
        public void InsertAlbumByImageId(LibraryAlbum album, long image_id)
        {
            _imagetoalbum.Add(image_id, album);
        }

        // low-level: remove an album from the by-image-id multimap
        public void RemoveAlbumByImageId(LibraryAlbum album, long image_id)
        {
            _imagetoalbum.Remove(image_id, album);
        }

        // low-level: get albums from the by-image-id multimap
        public IEnumerable<LibraryAlbum> GetAlbumsByImageId(long image_id)
        {
            return _imagetoalbum.GetValues(image_id);
        }

        // low-level: insert an album into the object map by service id
        internal void InsertAlbumByServiceId(long id, LibraryAlbum album)
        {
            if (id == 0)
                return;
            _servicealbums.Add(id, album);
            _UpdateServiceIdOwner(id);
        }

        // low-level: remove an album from the object map by service id
        internal void RemoveAlbumByServiceId(long id, LibraryAlbum album)
        {
            if (id == 0)
                return;
            _servicealbums.Remove(id, album);
            // The departing album is cleared explicitly because the re-selection after it only
            // visits albums still registered under the id.
            album.SetOwnsServiceId(_env, false);
            _UpdateServiceIdOwner(id);
        }

        // notification from an album that its HasReferences state changed; re-selects the
        // owner among albums that share its service id
        internal void OnServiceAlbumLivenessChanged(LibraryAlbum album)
        {
            _UpdateServiceIdOwner(album.ServiceAlbumId ?? 0);
        }

        // re-select, among the albums registered under a service id, the one allowed to claim
        // it: the single album with references, or none at all when there is not exactly one.
        private void _UpdateServiceIdOwner(long id)
        {
            // Id 0 means no service id, and it never has an owner.
            if (id == 0)
                return;
            LibraryAlbum winner = null;
            int referenced = 0;
            // At most one album may own a service id. Ownership goes to the one referenced album
            // only when exactly one album under the id has references. With zero or two or more,
            // every album is told it does not own it.
            foreach (var a in _servicealbums.GetValueSet(id))
            {
                if (a.HasReferences)
                {
                    referenced++;
                    winner = a;
                }
            }

            // The second pass runs over every album under the id, not just the winner, so a former
            // owner is always cleared when ownership moves or becomes ambiguous.
            foreach (var a in _servicealbums.GetValueSet(id))
                a.SetOwnsServiceId(_env, referenced == 1 && a == winner);
        }

        // low-level: get an album from the map by service id, preferring albums with references
        // and then the lowest album id
        internal LibraryAlbum? GetAlbumByServiceId(long id, bool require_has_references = false)
        {
            LibraryAlbum best = null;
            LibraryAlbum bestfallback = null;
            // Referenced albums always win. Ties go to the lowest AlbumId so the pick is stable;
            // for example, referenced ids 7 and 3 give 3 even if an unreferenced 1 exists. The
            // unreferenced fallback is used only when require_has_references is false.
            foreach (var a in _servicealbums.GetValueSet(id))
            {
                if (a.HasReferences)
                {
                    if (best == null || a.AlbumId < best.AlbumId)
                        best = a;
                }
                else if (bestfallback == null || a.AlbumId < bestfallback.AlbumId)
                {
                    bestfallback = a;
                }
            }
            // Returns null when only unreferenced albums exist and references are required.
            return best ?? (require_has_references ? null : bestfallback);
        }

        // resolve an album id as it appears in an imported ZalsabexMobile key: through the service-id map
        // when one of those albums has references, otherwise the key itself.
        internal long GetAlbumIdForZalsabexMobileKey(long key)
        {
            // require_has_references, so an album without references takes the raw-key fallback.
            return GetAlbumByServiceId(key, true)?.AlbumId ?? key;
        }

        // low-level: clumping invalidation maps
        public void RemoveClumpingInvalidation(Base.SHA1Hash hash, LibraryAuxFile track)
        {
            _clumping_invalidation_auxfiles.Remove(hash, track);
        }

        public void AddClumpingInvalidation(Base.SHA1Hash hash, LibraryAuxFile track)
        {
            _clumping_invalidation_auxfiles.Add(hash, track);
        }

        public void RemovePrimaryClumpingInvalidation(Base.SHA1Hash hash, LibraryTrack track)
        {
            _clumping_invalidation_primary.Remove(hash, track);
        }

        public void AddPrimaryClumpingInvalidation(Base.SHA1Hash hash, LibraryTrack track)
        {
            _clumping_invalidation_primary.Add(hash, track);
        }

        public void RemoveSecondaryClumpingInvalidation(Base.SHA1Hash hash, LibraryTrack track)
        {
            _clumping_invalidation_secondary.Remove(hash, track);
        }

        public void AddSecondaryClumpingInvalidation(Base.SHA1Hash hash, LibraryTrack track)
        {
            _clumping_invalidation_secondary.Add(hash, track);
        }

        // low-level: insert a track into the object map by id
        internal void InsertTrackById(long id, LibraryTrack track)
        {
            if (id == 0)
                return;
            _tracks[id] = track;
        }

        // low-level: remove a track from the object map by id
        internal void RemoveTrackById(long id)
        {
            if (id == 0)
                return;
            _tracks.Remove(id);
        }

        // update a track in your library
        public void UpdateTrack(MusicDb.LocalTrack? local = null, Eldelin.Msg.Metadata.Track? metadata = null, MusicDb.TrackOverlay? overlay = null)
        {
            CheckForLoadFailure();

            IEnumerable<Sooid> updated_trackids = _db.PutTrack(local, metadata, overlay, false);

            // reload any updated tracks using our process thread to avoid blocking on the newly
            // updated database
            foreach (Sooid trackid in updated_trackids)
            {
                long trackidl = TinySooid.Get(trackid);
                LibraryTrack track;
                // Only tracks that are in memory and referenced are reloaded. The reload is queued
                // rather than run inline.
                if (_tracks.TryGetValue(trackidl, out track) && track.HasReferences)
                    _env.QueueLoadTracks(new long[]{trackidl});
            }
        }

        // get a track from your library based on its id
        public LibraryTrack? GetTrackById(TrackBase track, bool quiet = false, bool require_has_references = false)
        {
            if (!IsThisBroker(track?.Broker))
                return null;
            return GetTrackById(track.TrackId, quiet, require_has_references);
        }

        // get a track from your library based on its id
        public LibraryTrack? GetTrackById(long trackid, bool quiet = false, bool require_has_references = false)
        {
            if (_tracks.TryGetValue(trackid, out var track))
            {
                if (track.HasReferences || !require_has_references)
                    return track;
            }
            return null;
        }

        // get the track waveform from your library based on its id
        public byte[]? GetWaveformForTrack(long trackid)
        {
            byte[]? waveform;
            TryGetWaveformForTrack(trackid, out waveform);
            return waveform;
        }

        public bool TryGetWaveformForTrack(long trackid, out byte[]? waveform)
        {
            // true is reported whenever the track is in the database, even if its stored waveform
            // is null.
            if (_db.TryGetValue(TinySooid.Get(trackid), out MusicDb.LocalTrack track, true))
            {
                waveform = track.Waveform;
                return true;
            }
            else
            {
                waveform = null;
                return false;
            }
        }

        // retrieve cached streaming waveform for the track
        public bool TryGetStreamingWaveformForTrack(TrackBase track, out byte[]? waveform)
        {
            waveform = null;
            // Only service media can have a cached streaming waveform; local tracks return false
            // at once.
            if (!Zalsabex.Broker.Api.Utils.IsServiceMedia(track.TrackId))
                return false;

            var tracklite = track as TrackLite;
            var trackid = TinySooid.Get(track.TrackId);
            if (!LibraryAnalysis._TryGetUsableStreamingWaveform(_db,
                                                                trackid,
                                                                TinySooid.TryGetNonEmpty(tracklite?.ZalsabexTrackId),
                                                                (track as Zalsabex.Broker.Metadata.MetadataTrackLite)?.Isrc,
                                                                (tracklite?.LengthSeconds ?? 0) * 1000L,
                                                                out var streamingWaveform))
                return false;

            waveform = streamingWaveform.Waveform;
            return true;
        }

        // aux file handling

        // the set of all aux files currently in your library
        public IEnumerable<LibraryAuxFile> AuxFiles { get { return _auxfiles.Values.Where(x => x.HasReferences); } }

        // low-level: insert an aux file into the object map by id
        internal void InsertAuxFileById(long id, LibraryAuxFile auxfile)
        {
            if (id == 0)
                return;
            _auxfiles[id] = auxfile;
        }

        // low-level: remove an aux file from the object map by id
        internal void RemoveAuxFileById(long id)
        {
            if (id == 0)
                return;
            _auxfiles.Remove(id);
        }

        // update an aux file in your library
        public void UpdateAuxFile(MusicDb.LocalAuxFile local)
        {
            CheckForLoadFailure();

            IEnumerable<Sooid> updated_auxfileids = _db.PutAuxFile(local);

            // reload any updated aux files using our process thread to avoid blocking on the newly
            // updated database
            foreach (var auxfileid in updated_auxfileids)
            {
                long auxfileidl = TinySooid.Get(auxfileid);
                LibraryAuxFile auxfile;
                // As with tracks, only referenced aux files in memory are queued for reload.
                if (_auxfiles.TryGetValue(auxfileidl, out auxfile) && auxfile.HasReferences)
                    _env.QueueLoadAuxFiles(new long[]{auxfileidl});
            }
        }

        // get an aux file from your library based on its SHA1 signature
        public LibraryAuxFile? GetAuxFileBySignature(Base.SHA1Hash signature)
        {
            // potentially it's possible that there are two file key entries with the same
            // signature from different databases; in that case we pick the one that has
            // references if possible.
            LibraryAuxFile? auxfilematch = null;
            var keys = _db.GetFileKeyData(signature);
            foreach (var key in keys)
            {
                // FLEXBOX-5889: ignore FKD entries that are for a track rather than an AuxFile
                if (TinySooid.GetType(key.ObjectId) == 24)
                {
                    var auxfile = GetAuxFileById((long)key.ObjectId, true);
                    // The first match is kept and replaced only by a referenced aux file when the
                    // current one has none, so among several referenced matches the first wins. A
                    // null result from GetAuxFileById can be stored if it comes first.
                    if (auxfilematch == null ||
                        (!auxfilematch.HasReferences && auxfile != null && auxfile.HasReferences))
                    {
                        auxfilematch = auxfile;
                    }
                }
            }
            return auxfilematch;
        }

        // get an aux file from your library based on its id
        public LibraryAuxFile? GetAuxFileById(AuxFileBase auxfile, bool quiet = false)
        {
            if (!IsThisBroker(auxfile?.Broker))
                return null;

            return GetAuxFileById(auxfile.AuxFileId, quiet);
        }

        // get an aux file from your library based on its id
        public LibraryAuxFile? GetAuxFileById(long auxfileid, bool quiet = false)
        {
            LibraryAuxFile auxfile;
            if (_auxfiles.TryGetValue(auxfileid, out auxfile))
                return auxfile;

            if(!quiet)
                Debug.WriteWarning("auxfile not found {0} ({1})", auxfileid, TinySooid.Get(auxfileid));

            return null;
        }

        // performance handling

        // low-level: insert a performance into the object map by id
        internal void InsertPerformanceById(long id, LibraryPerformance performance)
        {
            if (id == 0)
                return;
            _performances[id] = performance;
        }

        // low-level: remove a performance from the object map by id
        internal void RemovePerformanceById(long id)
        {
            if (id == 0)
                return;
            _performances.Remove(id);
        }

        // get a performance from your library based on its id
        public LibraryPerformance? GetPerformanceById(PerformanceBase performance, bool quiet = false)
        {
            if (!IsThisBroker(performance?.Broker))
                return null;
            return GetPerformanceById(performance.PerformanceId, quiet);
        }

        // get a performance from your library based on its id
        public LibraryPerformance? GetPerformanceById(long performanceid, bool quiet = false)
        {
            LibraryPerformance performance;
            if (_performances.TryGetValue(performanceid, out performance))
                return performance;

            PerformanceLiteData data;
            if (_db.TryGetValue(performanceid, out data))
            {
                try
                {
                    // Construction from stored data may throw. The failure is logged and treated
                    // as not found, so one bad record cannot break a lookup.
                    return new LibraryPerformance(_env, data);
                }
                catch (Exception ex)
                {
                    Debug.WriteWarning("[library] failed to create performance {0} ({1}): {2}", performanceid, TinySooid.Get(performanceid), ex.Message);
                    return null;
                }
            }

            if(!quiet)
                Debug.WriteWarning("[library] performance id {0} ({1}) not found", performanceid, TinySooid.TryGet(performanceid)?.ToString() ?? "<no tinysooid mapping>");

            return null;
        }

        // lyrics handling

        // update a lyric set in your library.
        // this is typically called by management interfaces.
        public void UpdateLyrics(MusicDb.LocalLyrics? local = null, Eldelin.Msg.Metadata.Lyrics? metadata = null, MusicDb.LyricsOverlay? overlay = null)
        {
            CheckForLoadFailure();
            _db.PutLyrics(local, metadata, overlay);
        }

        // update a performance in your library.
        // this is typically called by management interfaces.
        public void UpdatePerformance(MusicDb.LocalPerformance? local = null, Eldelin.Msg.Metadata.Performance? metadata = null, MusicDb.PerformanceOverlay? overlay = null)
        {
            CheckForLoadFailure();

            IEnumerable<Sooid> updated_performanceids = _db.PutPerformance(local, metadata, overlay);

            // reload any updated performances that are already in memory
            foreach (var performanceid in updated_performanceids)
            {
                long performanceidl = TinySooid.Get(performanceid);
                LibraryPerformance performance;
                PerformanceLiteData data;
                // A performance in memory that is no longer in the database is left as it was
                // rather than reloaded.
                if (_performances.TryGetValue(performanceidl, out performance) && _db.TryGetValue(performanceidl, out data))
                    performance.Load(_env, data);
            }
        }

        // the set of all performances currently in your library
        public IEnumerable<LibraryPerformance> Performances    { get { return _performances.Values.Where(x => x.HasReferences).Distinct(); } }
        public IEnumerable<LibraryPerformance> AllPerformances { get { return _performances.Values.Distinct(); } }

        // work handling

        // the set of all works currently in your library
        public IEnumerable<LibraryWork> Works    { get { return _works.Values.Where(x => x.HasReferences).Distinct(); } }
        public IEnumerable<LibraryWork> AllWorks { get { return _works.Values.Distinct(); } }

        // low-level: insert a work into the object map by id
        internal void InsertWorkById(long id, LibraryWork work)
        {
            if (id == 0)
                return;
            _works[id] = work;
        }

        // low-level: remove a work from the object map by id
        internal void RemoveWorkById(long id)
        {
            if (id == 0)
                return;
            _works.Remove(id);
        }

        // get a work from your library based on its id
        public LibraryWork? GetWorkById(WorkBase work, bool quiet = false, bool require_has_references = false)
        {
            if (!IsThisBroker(work?.Broker))
                return null;

            return GetWorkById(work.WorkId, quiet, require_has_references);
        }

        // get a work from your library based on its id
        public LibraryWork? GetWorkById(long workid, bool quiet = false, bool require_has_references = false)
        {
            // traverse user work mappings
            _visited_mapping_works.Clear();
            long mappedworkid = workid;
            long prevworkid;
            do
            {
                // Each id reached is recorded; revisiting one means the mappings form a cycle, so
                // the walk stops and falls back to the unmapped id instead of looping forever.
                if (!_visited_mapping_works.Add(mappedworkid))
                {
                    Debug.WriteWarning("[library] circular work mapping for {0} ({1})", workid, TinySooid.Get(workid));
                    // A cycle discards any hops already taken, so the result is the original id
                    // rather than some point partway round the loop.
                    mappedworkid = workid; // clear possible partial mappings
                    break;
                }

                prevworkid = mappedworkid;
                long? implicit_mapping = null;
                long? explicit_mapping = null;
                // Mappings are gathered across every id that _GetAllWorkIds yields for the current
                // work, and an explicit mapping always wins over an implicit one. Within each
                // kind, the first one found is taken.
                foreach (var otherid in _GetAllWorkIds(mappedworkid))
                {
                    foreach (var m in _work_mappings.GetValues(otherid))
                    {
                        if (m.IsExplicit && explicit_mapping == null)
                            explicit_mapping = m.TargetWorkId;
                        else if (!m.IsExplicit && implicit_mapping == null)
                            implicit_mapping = m.TargetWorkId;
                    }
                }
                if (explicit_mapping != null)
                    mappedworkid = (long)explicit_mapping;
                else if (implicit_mapping != null)
                    mappedworkid = (long)implicit_mapping;
            } while (mappedworkid != prevworkid);

            // get object
            LibraryWork work = _GetWorkByIdUnmapped(mappedworkid, quiet);
            // The explicit "!= false" comparison is the same as testing require_has_references
            // itself.
            if (work == null || (!work.HasReferences && require_has_references != false))
                return null;
            return work;
        }
    }
}
