/*
 * Keeps the Library's in-memory lookup indexes and the lookup, insert, remove and update methods
 * built on them. Albums, tracks, aux files, performances and works are kept in id-keyed
 * dictionaries. Zalsabex ids, recording ids, image ids and clumping hashes are kept in multi-value
 * maps that pair each key with specific objects. Album, performance and work lookups fall back to
 * `_db` and build a fresh, unindexed object on a miss. The Update methods write through `_db.Put*`
 * first and then reload, or queue a reload of, the already-loaded objects those writes touched.
 * The recently-added album set is built lazily on first read and is then kept current through
 * `NotifyAlbumAlive` and `NotifyAlbumDead`.
 */
namespace Eldelin.Broker.Music
{
    using Core.OrderedCache;
    using Eldelin.Broker.Api;
    using Eldelin.Msg.Control;
    using Eldelin.Msg.Metadata;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using Base;
    using Collections;
    using Core;
    using FileSystem;
    using Zalsabex.Media;

    public partial class Library
    {
        /// <summary>
        /// Builds the recently-added set from every album in `Albums` on the first call only. Later
        /// calls return at once, and the Notify methods keep the set current after that.
        /// </summary>
        private void EnsureRecentlyAddedSeeded()
        {
            if (_recentlyAddedSeeded) return;
            // The flag is raised before the scan. From here on, `NotifyAlbumAlive` and
            // `NotifyAlbumDead` stop ignoring their calls and start editing the set.
            _recentlyAddedSeeded = true;
            foreach(LibraryAlbum album in Albums)
            {
                if (RecentlyAddedInWindow(album))
                    _recentlyAddedAlbums.Add(album);
            }
            // The debug dump lists every seeded album newest first, so the seed can be compared
            // against the later +/- log lines.
            if (RecentlyAddedDebug)
            {
                Base.Log.WriteDebug($"[dailypicks] [recent-cache] seeded: {_recentlyAddedAlbums.Count} albums in last {RecentlyAddedWindowDays} days");
                foreach (LibraryAlbum a in _recentlyAddedAlbums.OrderByDescending(a => a.ImportDate))
                    Base.Log.WriteDebug($"[dailypicks] [recent-cache]   seed {TinySooid.Get(a.ZalsabexAlbumId.Value)} ({a.ImportDate:yyyy-MM-dd})");
            }
        }

        /// <summary>
        /// Before seeding, calls are ignored because the seed scan over `Albums` will pick the
        /// album up anyway. After seeding, only albums inside the window are added, and the log
        /// line is gated on `Add`'s result, so only a new entry is logged.
        /// </summary>
        internal void NotifyAlbumAlive(LibraryAlbum album)
        {
            if (!_recentlyAddedSeeded) return;
            bool inWindow = RecentlyAddedInWindow(album);
            if (!inWindow) return;
            if (_recentlyAddedAlbums.Add(album) && RecentlyAddedDebug)
                Base.Log.WriteDebug($"[dailypicks] [recent-cache] + {TinySooid.Get(album.ZalsabexAlbumId.Value)} ({album.ImportDate:yyyy-MM-dd}) -> {_recentlyAddedAlbums.Count} albums");
        }

        /// <summary>
        /// Removal also waits for seeding. The log line falls back to "?" because a dying album may
        /// no longer have a `ZalsabexAlbumId`.
        /// </summary>
        internal void NotifyAlbumDead(LibraryAlbum album)
        {
            if (!_recentlyAddedSeeded) return;
            if (_recentlyAddedAlbums.Remove(album) && RecentlyAddedDebug)
                Base.Log.WriteDebug($"[dailypicks] [recent-cache] - {(album.ZalsabexAlbumId.HasValue ? TinySooid.Get(album.ZalsabexAlbumId.Value).ToString() : "?")} -> {_recentlyAddedAlbums.Count} albums");
        }

        /// <summary>
        /// Seeds if needed, then prunes lazily. Entries that aged past `RecentlyAddedWindowDays`
        /// since they were added are only dropped here, not by a timer. Then the result is narrowed
        /// to the last `days` days. Example: with `days` = 7, an album imported 10 days ago but
        /// still inside the cached window stays in the set but is not returned. A `days` value
        /// larger than the cached window cannot return more than the window holds, because older
        /// entries are already pruned.
        /// </summary>
        public string[] GetRecentlyAddedAlbumIdsFromCache(int days = 30)
        {
            EnsureRecentlyAddedSeeded();
            // The cached window is RecentlyAddedWindowDays; expire cached entries outside it.
            var expired = DateTime.UtcNow - TimeSpan.FromDays(RecentlyAddedWindowDays);
            // Albums without a ZalsabexAlbumId are dropped here, which keeps the .Value call in the
            // later Select from throwing.
            _recentlyAddedAlbums.RemoveWhere(a => !a.ZalsabexAlbumId.HasValue || a.ImportDate <= expired);

            // Then filter to the requested 'days' sub-window.
            var threshold = DateTime.UtcNow - TimeSpan.FromDays(days);
            // Results come newest first by `ImportDate`. `ToArray` takes a snapshot, so later
            // Notify calls don't change an array already handed out.
            return _recentlyAddedAlbums
                .Where(a => a.ImportDate > threshold)
                .OrderByDescending(a => a.ImportDate)
                .Select(a => TinySooid.Get(a.ZalsabexAlbumId.Value).ToString())
                .ToArray();
        }

        /// <summary>
        /// Returns the indexed album when one exists. Otherwise it builds a new `LibraryAlbum` for
        /// the id, which this method does not insert into `_albums`.
        /// </summary>
        internal LibraryAlbum GetOrCreateAlbum(long albumid)
        {
            if (_albums.TryGetValue(albumid, out var album))
                return album;
            return new LibraryAlbum(_env, albumid);
        }

        /// <summary>
        /// Tries the ids in a fixed priority order: library track id, then service track id, then
        /// each external id in sequence. The first hit wins, and null is returned when none match.
        /// Each id goes through `TinySooid.Get` before lookup, and referenced and unreferenced
        /// tracks both count as hits.
        /// </summary>
        public LibraryTrack GetTrackByPersistentId(PersistentTrackId trackid)
        {
            if (trackid.LibraryTrackId.HasValue)
            {
                var track = GetTrackById(TinySooid.Get(trackid.LibraryTrackId.Value));
                if (track != null)
                    return track;
            }

            if (trackid.ServiceTrackId.HasValue)
            {
                var track = GetTrackByServiceId(TinySooid.Get(trackid.ServiceTrackId.Value));
                if (track != null)
                    return track;
            }

            // External ids are tried in the order the persistent id lists them, so an earlier
            // external id shadows a later one that also resolves.
            foreach (var sooid in trackid.ExternalTrackIds)
            {
                var track = GetTrackById(TinySooid.Get(sooid));
                if (track != null)
                    return track;
            }

            return null;
        }

        /// <summary>
        /// Same pattern as the track resolver, without a service-id step: the library performer id
        /// first, then each external id in order, with null when none resolve.
        /// </summary>
        public LibraryPerformer GetPerformerByPersistentId(PersistentPerformerId performerid)
        {
            if (performerid.LibraryPerformerId.HasValue)
            {
                var performer = GetPerformerById(TinySooid.Get(performerid.LibraryPerformerId.Value));
                if (performer != null)
                    return performer;
            }

            foreach (var sooid in performerid.ExternalPerformerIds)
            {
                var performer = GetPerformerById(TinySooid.Get(sooid));
                if (performer != null)
                    return performer;
            }

            return null;
        }


        /// <summary>
        /// Library performance id first, then external ids. `GetPerformanceById` may build an
        /// unindexed object from `_db`, so a hit need not be in `_performances`.
        /// </summary>
        public LibraryPerformance GetPerformanceByPersistentId(PersistentPerformanceId performanceid)
        {
            if (performanceid.LibraryPerformanceId.HasValue)
            {
                var performance = GetPerformanceById(TinySooid.Get(performanceid.LibraryPerformanceId.Value));
                if (performance != null)
                    return performance;
            }

            foreach (var sooid in performanceid.ExternalPerformanceIds)
            {
                var performance = GetPerformanceById(TinySooid.Get(sooid));
                if (performance != null)
                    return performance;
            }

            return null;
        }

        /// <summary>
        /// Library work id first, then external ids. Because `GetWorkById` follows work mappings,
        /// the returned work can be the mapping target rather than the work whose id was asked for.
        /// </summary>
        public LibraryWork GetWorkByPersistentId(PersistentWorkId workid)
        {
            if (workid.LibraryWorkId.HasValue)
            {
                var work = GetWorkById(TinySooid.Get(workid.LibraryWorkId.Value));
                if (work != null)
                    return work;
            }

            foreach (var sooid in workid.ExternalWorkIds)
            {
                var work = GetWorkById(TinySooid.Get(sooid));
                if (work != null)
                    return work;
            }

            return null;
        }

        /// <summary>
        /// Lookups pass `quiet` = true, so trying several candidate ids does not log a warning for
        /// each miss.
        /// </summary>
        public LibraryAlbum GetAlbumByPersistentId(PersistentAlbumId albumid)
        {
            if (albumid.LibraryAlbumId.HasValue)
            {
                var album = GetAlbumById(TinySooid.Get(albumid.LibraryAlbumId.Value), true);
                if (album != null)
                    return album;
            }

            foreach (var sooid in albumid.ExternalAlbumIds)
            {
                var album = GetAlbumById(TinySooid.Get(sooid), true);
                if (album != null)
                    return album;
            }

            return null;
        }

        /// <summary>
        /// Computes the connected group of albums linked by `DuplicateOf` and, unless
        /// `requireingroup` is set, by any shared `SourceIds` entry. It returns that group
        /// including `album` itself. It rebuilds the whole graph from `Index.Albums` on every call.
        /// Example: A.DuplicateOf = B, and B and C share source id 7. The edges are (A,B) and
        /// (B,C), giving one bucket {A,B,C}, which is returned for any of the three.
        /// </summary>
        public IEnumerable<LibraryAlbum> GetAlternateVersions(LibraryAlbum album, bool requireingroup = false)
        {
            // A set, so the same ordered pair added twice is processed once. The pairs (a,b) and
            // (b,a) are still distinct entries.
            var edges = new HashSet<(LibraryAlbum, LibraryAlbum)>();
            var groups = new MultiDictionary<long, LibraryAlbum>();

            foreach (var a in Index.Albums)
            {
                if (a.DuplicateOf != null)
                {
                    var other = a.DuplicateOf;
                    edges.Add((a, other));
                }

                // With `requireingroup`, source ids are not grouped at all, and only `DuplicateOf`
                // links connect albums.
                if (!requireingroup)
                    foreach (var source in a.SourceIds)
                        groups.Add(source, a);
            }

            // Each source-id group becomes a star: the first album is linked to every other, which
            // is enough to put the whole group in one bucket. A group of one adds no edge.
            foreach (var grouping in groups)
            {
                var first = grouping.First();
                foreach (var other in grouping.Skip(1))
                    edges.Add((first, other));
            }

            // Maps every album that appears in an edge to the set of its connected group. All
            // members of a group point at the same `HashSet` instance.
            var buckets = new Dictionary<LibraryAlbum, HashSet<LibraryAlbum>>();
            foreach (var edge in edges)
            {
                var (a, b) = edge;

                // A miss leaves the bucket variable null, which the branches below use as "not
                // grouped yet".
                buckets.TryGetValue(a, out var bucketa);
                buckets.TryGetValue(b, out var bucketb);

                // If both are in different buckets, merge them so they all point to the merged one

                if (bucketa != null && bucketb != null)
                {
                    // Copies b's members into a's set, then repoints every former member of b at
                    // it, so the old set is no longer referenced. Example: {A,B} and {C,D} with
                    // edge (B,C) become one set {A,B,C,D} for all four.
                    bucketa.AddAll(bucketb);

                    foreach (var e in bucketb)
                        buckets[e] = bucketa;
                }
                else
                {
                    // One/both of them are not in buckets yet, so add to an existing bucket or create a new one

                    if (bucketa != null)
                    {
                        // Only a is grouped, so b joins a's set and is mapped to it.
                        bucketa.Add(b);
                        buckets[b] = bucketa;
                    }
                    else if (bucketb != null)
                    {
                        // Only b is grouped, so a joins b's set.
                        bucketb.Add(a);
                        buckets[a] = bucketb;
                    }
                    else
                    {
                        // Neither is grouped yet, so both share a new two-member set.
                        var endbucket = new HashSet<LibraryAlbum> { a, b };
                        buckets[b] = buckets[a] = endbucket;
                    }
                }
            }

            if (!buckets.TryGetValue(album, out var bucket))
                return new[] { album };   // we found no edges... no alternates are known!

            // The returned array always contains `album`, because every bucket holds each album
            // that maps to it. The order follows `HashSet` enumeration and is not meaningful.
            return bucket.ToArray();
        }

        /// <summary>
        /// An album handle from another broker (`BrokerId` differs from `_state.BrokerId`) yields
        /// null without any warning, whatever `quiet` says.
        /// </summary>
        public LibraryAlbum GetAlbumById(AlbumBase album, bool quiet = false, bool require_has_references = false)
        {
            if (album.Broker.BrokerId != _state.BrokerId)
                return null;

            return GetAlbumById(album.AlbumId, quiet, require_has_references);
        }

        /// <summary>
        /// Looks in the service-album index, then `_albums`, then `_db`. A service-album hit
        /// without references falls through to `_albums` instead of failing outright. A miss
        /// everywhere logs a warning with a stack trace unless `quiet`.
        /// </summary>
        public LibraryAlbum GetAlbumById(long albumid, bool quiet = false, bool require_has_references = false)
        {
            if (_servicealbums.TryGetValue(albumid, out var album))
            {
                if (!require_has_references || album.HasReferences)
                    return album;
            }

            if (_albums.TryGetValue(albumid, out album))
            {
                if (!require_has_references || album.HasReferences)
                    return album;
            }

            // The `_db` fallback builds a new, unindexed `LibraryAlbum` on every call, so two
            // calls can return different instances. It is skipped whenever references are
            // required.
            if (!require_has_references && _db.TryGetValue(albumid, out var dbalbum))
                return new LibraryAlbum(_env, dbalbum);

            if (!quiet)
                Debug.WriteWarning("[library] album id {0} ({1}) not found at {2}", albumid, TinySooid.Get(albumid), Environment.StackTrace);
            return null;
        }

        /// <summary>
        /// After `CheckForLoadFailure`, writes through `_db.PutAlbum` and reloads, in place, every
        /// returned id that is already in `_albums`. Albums that are not loaded are left alone. A
        /// record missing from `_db` right after the put throws `InvalidOperationException`.
        /// </summary>
        public void UpdateAlbum(MusicDb.LocalAlbum local = null, Album metadata = null, MusicDb.AlbumOverlay overlay = null)
        {
            CheckForLoadFailure();

            foreach (var id in _db.PutAlbum(local, metadata, overlay))
            {
                var tinyid = TinySooid.Get(id);

                if (_albums.TryGetValue(tinyid, out var album))
                {
                    if (!_db.TryGetValue(tinyid, out var data))
                        throw new InvalidOperationException();

                    album.Load(_env, data);
                }
            }
        }

        /// <summary>
        /// `Tracks` hides entries without references. `AllTracks` and `AllTracksCount` include
        /// them. Both enumerables are lazy over the live dictionary.
        /// </summary>
        public IEnumerable<LibraryTrack> Tracks => _tracks.Values.Where(x => x.HasReferences);
        public IEnumerable<LibraryTrack> AllTracks => _tracks.Values;
        public int AllTracksCount => _tracks.Count;

        /// <summary>
        /// Id 0 is never indexed, and inserting an existing id overwrites its track.
        /// </summary>
        internal void InsertTrackByServiceId(long id, LibraryTrack track)
        {
            if (id != 0)
                _servicetracks[id] = track;
        }

        /// <summary>
        /// Removing id 0 is a no-op, matching the insert rule.
        /// </summary>
        internal void RemoveTrackByServiceId(long id)
        {
            if (id != 0)
                _servicetracks.Remove(id);
        }

        /// <summary>
        /// Returns null on a miss. When references are required, it also returns null for a track
        /// that is indexed but unreferenced.
        /// </summary>
        internal LibraryTrack GetTrackByServiceId(long id, bool require_has_references = false)
        {
            _servicetracks.TryGetValue(id, out var track);
            if (track is not null && require_has_references && !track.HasReferences)
                return null;
            return track;
        }

        /// <summary>
        /// A multi-value map: several tracks can share one Zalsabex id. Removal names the track, so
        /// only that id/track pair goes. This index has no id-0 guard.
        /// </summary>
        public void InsertTrackByZalsabexTrackId(LibraryTrack track, long zalsabex_id)
        {
            _tracks_by_roonid.Add(zalsabex_id, track);
        }

        public void RemoveTrackByZalsabexTrackId(LibraryTrack track, long zalsabex_id)
        {
            _tracks_by_roonid.Remove(zalsabex_id, track);
        }

        /// <summary>
        /// A null id yields a shared empty array. Without the reference filter, the map's own
        /// `GetValues` result is returned as is.
        /// </summary>
        public IEnumerable<LibraryTrack> GetTracksByZalsabexTrackId(long? zalsabex_id, bool require_has_references = false)
        {
            if (!zalsabex_id.HasValue)
                return EmptyArray<LibraryTrack>.Instance;

            if (!require_has_references)
                return _tracks_by_roonid.GetValues(zalsabex_id.Value);

            return _tracks_by_roonid.GetValues(zalsabex_id.Value).Where(x => x.HasReferences);
        }

        /// <summary>
        /// Album counterpart of the Zalsabex track map: an id can hold several albums, and removal
        /// drops only the named pair.
        /// </summary>
        public void InsertAlbumByZalsabexAlbumId(LibraryAlbum album, long zalsabex_id)
        {
            _albums_by_roonid.Add(zalsabex_id, album);
        }

        public void RemoveAlbumByZalsabexAlbumId(LibraryAlbum album, long zalsabex_id)
        {
            _albums_by_roonid.Remove(zalsabex_id, album);
        }

        /// <summary>
        /// Same shape as `GetTracksByZalsabexTrackId`: a null id gives an empty array, and the
        /// optional filter keeps referenced albums only.
        /// </summary>
        public IEnumerable<LibraryAlbum> GetAlbumsByZalsabexAlbumId(long? zalsabex_id, bool require_has_references = false)
        {
            if (!zalsabex_id.HasValue)
                return EmptyArray<LibraryAlbum>.Instance;

            if (!require_has_references)
                return _albums_by_roonid.GetValues(zalsabex_id.Value);

            return _albums_by_roonid.GetValues(zalsabex_id.Value).Where(x => x.HasReferences);
        }

        /// <summary>
        /// Several tracks may share a recording id. Removal is per id/track pair.
        /// </summary>
        public void InsertTrackByRecordingId(LibraryTrack track, long recording_id)
        {
            _tracks_by_recording.Add(recording_id, track);
        }

         public void RemoveTrackByRecordingId(LibraryTrack track, long recording_id)
        {
            _tracks_by_recording.Remove(recording_id, track);
        }

        /// <summary>
        /// A null recording id gives an empty result. The filter variant keeps only referenced
        /// tracks.
        /// </summary>
        public IEnumerable<LibraryTrack> GetTracksByRecordingId(long? recording_id, bool require_has_references = false)
        {
            if (!recording_id.HasValue)
                return EmptyArray<LibraryTrack>.Instance;

            if (!require_has_references)
                return _tracks_by_recording.GetValues(recording_id.Value);

            return _tracks_by_recording.GetValues(recording_id.Value).Where(x => x.HasReferences);
        }

        /// <summary>
        /// Image-to-album map. One image id can list several albums, and lookups are unfiltered by
        /// references.
        /// </summary>
        public void InsertAlbumByImageId(LibraryAlbum album, long image_id)
        {
            _imagetoalbum.Add(image_id, album);
        }

        public void RemoveAlbumByImageId(LibraryAlbum album, long image_id)
        {
            _imagetoalbum.Remove(image_id, album);
        }

        public IEnumerable<LibraryAlbum> GetAlbumsByImageId(long image_id)
        {
            return _imagetoalbum.GetValues(image_id);
        }

        /// <summary>
        /// Like the track service index: id 0 is skipped and an existing id is overwritten.
        /// </summary>
        internal void InsertAlbumByServiceId(long id, LibraryAlbum album)
        {
            if (id != 0)
                _servicealbums[id] = album;
        }

        internal void RemoveAlbumByServiceId(long id)
        {
            if (id != 0)
                _servicealbums.Remove(id);
        }

        /// <summary>
        /// Null on a miss, or for an unreferenced album when references are required.
        /// </summary>
        internal LibraryAlbum GetAlbumByServiceId(long id, bool require_has_references = false)
        {
            _servicealbums.TryGetValue(id, out var album);
            if (album is not null && require_has_references && !album.HasReferences)
                return null;
            return album;
        }

        /// <summary>
        /// The three clumping-invalidation maps pair a `SHA1Hash` with aux files, primary tracks or
        /// secondary tracks. Each Add/Remove touches one hash/object pair in its own map only.
        /// </summary>
        public void RemoveClumpingInvalidation(SHA1Hash hash, LibraryAuxFile track)
        {
            _clumping_invalidation_auxfiles.Remove(hash, track);
        }

        public void AddClumpingInvalidation(SHA1Hash hash, LibraryAuxFile track)
        {
            _clumping_invalidation_auxfiles.Add(hash, track);
        }

        public void RemovePrimaryClumpingInvalidation(SHA1Hash hash, LibraryTrack track)
        {
            _clumping_invalidation_primary.Remove(hash, track);
        }
        public void AddPrimaryClumpingInvalidation(SHA1Hash hash, LibraryTrack track)
        {
            _clumping_invalidation_primary.Add(hash, track);
        }
        public void RemoveSecondaryClumpingInvalidation(SHA1Hash hash, LibraryTrack track)
        {
            _clumping_invalidation_secondary.Remove(hash, track);
        }
        public void AddSecondaryClumpingInvalidation(SHA1Hash hash, LibraryTrack track)
        {
            _clumping_invalidation_secondary.Add(hash, track);
        }

        /// <summary>
        /// Id 0 is ignored, and a repeated id replaces the earlier track.
        /// </summary>
        internal void InsertTrackById(long id,LibraryTrack track)
        {
            if (id == 0)
                return;
            _tracks[id] = track;
        }

        internal void RemoveTrackById(long id)
        {
            if (id == 0)
                return;
            _tracks.Remove(id);
        }

        /// <summary>
        /// Writes through `_db.PutTrack`, then queues a reload through `_env.QueueLoadTracks` for
        /// each affected id that is loaded and has references, rather than reloading inline as
        /// `UpdateAlbum` does. Loaded tracks without references are not queued.
        /// </summary>
        public void UpdateTrack(MusicDb.LocalTrack local = null, Track metadata = null, MusicDb.TrackOverlay overlay = null)
        {
            CheckForLoadFailure();

            foreach (var id in _db.PutTrack(local, metadata, overlay))
            {
                var tinyid = TinySooid.Get(id);

                if (_tracks.TryGetValue(tinyid, out var track))
                {
                    if (track.HasReferences)
                        _env.QueueLoadTracks(new[] { tinyid });
                }
            }
        }

        /// <summary>
        /// A track from another broker returns null before any index is consulted.
        /// </summary>
        public LibraryTrack GetTrackById(TrackBase track, bool quiet = false, bool require_has_references = false)
        {
            if (track.Broker.BrokerId != _state.BrokerId)
                return null;

            return GetTrackById(track.TrackId, quiet, require_has_references);
        }

        /// <summary>
        /// Consults only `_tracks`, with no database fallback. With `require_has_references`, an
        /// unreferenced track reads as null.
        /// </summary>
        public LibraryTrack GetTrackById(long trackid, bool quiet = false, bool require_has_references = false)
        {
            if (_tracks.TryGetValue(trackid, out var track))
            {
                if (track.HasReferences || !require_has_references)
                    return track;
            }

            return null;
        }

        /// <summary>
        /// Null both when `_db` has no record and when the record's `Waveform` is null.
        /// </summary>
        public byte[] GetWaveformForTrack(long trackid)
        {
            TryGetWaveformForTrack(trackid, out var waveform);
            return waveform;
        }

        public bool TryGetWaveformForTrack(long trackid, out byte[] waveform)
        {
            // Reads straight from `_db` after passing the id through `TinySooid.Get`, so it does
            // not depend on the track being loaded in `_tracks`.
            if (_db.TryGetValue(TinySooid.Get(trackid), out var localtrack, true))
            {
                waveform = localtrack.Waveform;
                return true;
            }
            else
            {
                waveform = null;
                return false;
            }
        }

        /// <summary>
        /// Aux-file index keeps the same id-0 and overwrite rules as the other single-value
        /// indexes.
        /// </summary>
        internal void InsertAuxFileById(long id, LibraryAuxFile auxfile)
        {
            if (id != 0)
                _auxfiles[id] = auxfile;
        }

        internal void RemoveAuxFileById(long id)
        {
            if (id != 0)
                _auxfiles.Remove(id);
        }

        /// <summary>
        /// Same write-then-queue pattern as `UpdateTrack`, through `_env.QueueLoadAuxFiles`, and
        /// only for loaded aux files with references.
        /// </summary>
        public void UpdateAuxFile(MusicDb.LocalAuxFile local)
        {
            CheckForLoadFailure();

            foreach (var id in _db.PutAuxFile(local))
            {
                var tinyid = TinySooid.Get(id);

                if (_auxfiles.TryGetValue(tinyid, out var auxfile))
                {
                    if (auxfile.HasReferences)
                        _env.QueueLoadAuxFiles(new[] { tinyid });
                }
            }
        }

        /// <summary>
        /// Scans the key data stored for the signature, keeps only aux-file ids, and prefers a
        /// referenced aux file. A null or unreferenced earlier result is replaced by a later
        /// referenced one. Example: keys X (unreferenced), Y (referenced), Z (referenced) return Y.
        /// Lookups pass `quiet` = true.
        /// </summary>
        public LibraryAuxFile GetAuxFileBySignature(SHA1Hash signature)
        {
            LibraryAuxFile result = null;
            foreach (var keydata in _db.GetFileKeyData(signature))
            {
                if (TinySooid.GetType(keydata.ObjectId) == SooidTypes.AuxFile)
                {
                    var auxfile = GetAuxFileById(keydata.ObjectId, true);

                    if (result is null || (!result.HasReferences && auxfile is not null && auxfile.HasReferences))
                        result = auxfile;
                }
            }

            return result;
        }

        /// <summary>
        /// Aux files from another broker give null.
        /// </summary>
        public LibraryAuxFile GetAuxFileById(AuxFileBase auxfile, bool quiet = false)
        {
            if (auxfile.Broker.BrokerId != _state.BrokerId)
                return null;

            return GetAuxFileById(auxfile.AuxFileId, quiet);
        }

        /// <summary>
        /// In-memory only. A miss warns unless `quiet`.
        /// </summary>
        public LibraryAuxFile GetAuxFileById(long auxfileid, bool quiet = false)
        {
            if (_auxfiles.TryGetValue(auxfileid, out var auxfile))
                return auxfile;
            if (!quiet)
                Debug.WriteWarning("auxfile not found {0} ({1})", auxfileid, TinySooid.Get(auxfileid));
            return null;
        }

        internal void InsertPerformanceById(long id, LibraryPerformance performance)
        {
            if (id != 0)
                _performances[id] = performance;
        }

        internal void RemovePerformanceById(long id)
        {
            if (id != 0)
                _performances.Remove(id);
        }

        public LibraryPerformance GetPerformanceById(PerformanceBase performance, bool quiet = false)
        {
            if (performance.Broker.BrokerId != _state.BrokerId)
                return null;

            return GetPerformanceById(performance.PerformanceId, quiet);
        }

        /// <summary>
        /// Index first, then `_db`. A performance built from `_db` is not added to `_performances`.
        /// A constructor exception is logged, regardless of `quiet`, and returned as null instead
        /// of propagating.
        /// </summary>
        public LibraryPerformance GetPerformanceById(long performanceid, bool quiet = false)
        {
            if (_performances.TryGetValue(performanceid, out var performance))
                return performance;

            LibraryPerformance value;
            if (_db.TryGetValue(performanceid, out var dbperformance))
            {
                try
                {
                    value = new LibraryPerformance(_env, dbperformance);
                }
                catch (Exception ex)
                {
                    Debug.WriteWarning("[library] failed to create performance {0} ({1}): {2}", performanceid, TinySooid.Get(performanceid), ex.Message);
                    return null;
                }
            }
            else
            {
                if (!quiet)
                    Debug.WriteWarning("[library] performance id {0} ({1}) not found", performanceid, TinySooid.Get(performanceid));
                return null;
            }

            return value;
        }

        /// <summary>
        /// Only writes to `_db`. No in-memory object is reloaded here.
        /// </summary>
        public void UpdateLyrics(MusicDb.LocalLyrics local = null, Lyrics metadata = null, MusicDb.LyricsOverlay overlay = null)
        {
            CheckForLoadFailure();

            _db.PutLyrics(local, metadata, overlay);
        }

        /// <summary>
        /// Reloads every affected performance that is loaded, referenced or not. Unlike
        /// `UpdateAlbum`, a missing `_db` record is skipped silently rather than throwing.
        /// </summary>
        public void UpdatePerformance(MusicDb.LocalPerformance local = null, Performance metadata = null, MusicDb.PerformanceOverlay overlay = null)
        {
            CheckForLoadFailure();

            foreach (var id in _db.PutPerformance(local, metadata, overlay))
            {
                var tinyid = TinySooid.Get(id);

                if (_performances.TryGetValue(tinyid, out var performance) && _db.TryGetValue(tinyid, out var localPerformance))
                {
                    performance.Load(_env, localPerformance);
                }
            }
        }

        /// <summary>
        /// `Distinct` collapses an object indexed under more than one id into one entry. The
        /// non-All variant keeps only referenced objects.
        /// </summary>
        public IEnumerable<LibraryPerformance> Performances => _performances.Values.Where(x => x.HasReferences).Distinct();
        public IEnumerable<LibraryPerformance> AllPerformances => _performances.Values.Distinct();

        public IEnumerable<LibraryWork> Works => _works.Values.Where(x => x.HasReferences).Distinct();
        public IEnumerable<LibraryWork> AllWorks => _works.Values.Distinct();

        internal void InsertWorkById(long id, LibraryWork work)
        {
            if (id != 0)
                _works[id] = work;
        }

        internal void RemoveWorkById(long id)
        {
            if (id != 0)
                _works.Remove(id);
        }

        public LibraryWork GetWorkById(WorkBase work, bool quiet = false, bool require_has_references = false)
        {
            if (work.Broker.BrokerId != _state.BrokerId)
                return null;

            return GetWorkById(work.WorkId, quiet, require_has_references);
        }

        /// <summary>
        /// Yields the id itself first. For non-performance ids, it then yields the work's other
        /// `SourceIds`, so mappings keyed on any alias are found. A work that cannot be resolved
        /// yields only the original id.
        /// </summary>
        private IEnumerable<long> _GetAllWorkIds(long perfid)
        {
            yield return perfid;

            var sooidtype = TinySooid.GetType(perfid);

            // if this is a perf, we're all done  (perfs and scores cannot be logically aliased)
            if (sooidtype == SooidTypes.Performance)
                yield break;

            // for others and works, we will also need to check for aliases

            var workobj = _GetWorkByIdUnmapped(perfid, true);
            if (workobj == null)
                yield break;    // no work

            foreach (var otherid in workobj.SourceIds)
            {
                if (otherid != perfid)
                    yield return otherid;
            }
        }

        /// <summary>
        /// Follows work mappings until none apply. At each step, mappings keyed on the current id
        /// or any alias are gathered, and the first explicit target beats any non-explicit one. A
        /// mapping that points back to the current id ends the loop. Example: W1→W2 (non-explicit)
        /// and W2→W3 (explicit), with nothing from W3, resolves to W3. A cycle W1→W2→W1 is caught
        /// on the repeat visit, logged, and resolved to W1 itself.
        /// </summary>
        public LibraryWork GetWorkById(long workid, bool quiet = false, bool require_has_references = false)
        {
            // `_visited_mapping_works` is a field cleared at the start of each call, so all calls
            // on this instance share one visited set.
            _visited_mapping_works.Clear();

            var targetid = workid;

            var cur = default(long);
            do
            {
                if (!_visited_mapping_works.Add(targetid))
                {
                    Debug.WriteWarning("[library] circular work mapping for {0} ({1})", workid, TinySooid.Get(workid));
                    targetid = workid;
                    break;
                }
                cur = targetid;

                var is_explicit = default(long?);
                var not_explicit = default(long?);

                foreach (var srcid in _GetAllWorkIds(targetid))
                {
                    foreach (var mapping in _work_mappings.GetValues(srcid))
                    {
                        if (mapping.IsExplicit)
                        {
                            if (!is_explicit.HasValue)
                                is_explicit = mapping.TargetWorkId;
                        }
                        else
                        {
                            if (!not_explicit.HasValue)
                                not_explicit = mapping.TargetWorkId;
                        }
                    }
                }

                if (is_explicit.HasValue)
                    targetid = is_explicit.Value;
                else if (not_explicit.HasValue)
                    targetid = not_explicit.Value;
                else
                    break;
            }
            while (targetid != cur);

            // The final id is resolved without further mapping. A missing work, or an unreferenced
            // one when references are required, gives null.
            var work = _GetWorkByIdUnmapped(targetid, quiet);
            if (work == null || (!work.HasReferences && require_has_references))
                return null;

            return work;
        }

        /// <summary>
        /// Resolves an id exactly as given: the index, then a fresh unindexed `LibraryWork` from
        /// `_db`, with a warning unless `quiet`.
        /// </summary>
        internal LibraryWork _GetWorkByIdUnmapped(long workid, bool quiet = false)
        {
            if (_works.TryGetValue(workid, out var work))
                return work;

            if (_db.TryGetValue(workid, out var dbwork))
            {
                var newwork = new LibraryWork(_env, dbwork);
                return newwork;
            }

            if (!quiet)
                Debug.WriteWarning("[library] work id {0} ({1}) not found", workid, TinySooid.Get(workid));
            return null;
        }

        /// <summary>
        /// Order matters within one call. Added mappings go into both the forward map (by source)
        /// and the inverse map (by target) first. Then invalidated works are checked and reloaded.
        /// Only then are removed mappings taken out. `InvalidateWorkMappings` runs only when an
        /// overlay was written, and a missing `_db` record throws.
        /// </summary>
        public void UpdateWork(MusicDb.LocalWork local = null, Msg.Metadata.Work metadata = null, MusicDb.WorkOverlay overlay = null)
        {
            CheckForLoadFailure();

            var results = _db.PutWork(local, metadata, overlay);

            foreach (var mapping in results.MappingsAdded)
            {
                _work_mappings.Add(mapping.SourceWorkId, mapping);
                _work_mappings_inv.Add(mapping.TargetWorkId, mapping);
            }

            foreach (var id in results.InvalidatedWorkIds)
            {
                var tinyid = TinySooid.Get(id);
                if (!_db.TryGetValue(tinyid, out var work))
                    throw new InvalidOperationException();

                if (overlay != null)
                    InvalidateWorkMappings(tinyid);

                if (_works.TryGetValue(tinyid, out var libwork))
                {
                    // Only loaded works with references are reloaded. Unreferenced ones keep their
                    // old data.
                    if (libwork.HasReferences)
                        libwork.Load(_env, work);
                }
            }

            foreach (var mapping in results.MappingsRemoved)
            {
                _work_mappings.Remove(mapping.SourceWorkId, mapping);
                _work_mappings_inv.Remove(mapping.TargetWorkId, mapping);
            }
        }

        /// <summary>
        /// Unknown tag names are dropped rather than returned as null, and the result is
        /// materialized once.
        /// </summary>
        public IEnumerable<LibraryTag> GetTags(IEnumerable<string> tags)
        {
            return tags.Select(x => GetTag(x)).Where(x => x != null).ToArray();
        }

        public IEnumerable<LibraryTag> GetTags(IEnumerable<Eldelin.Broker.Api.TagLite> tags)
        {
            return tags.Select(x => GetTag(x.TagId)).Where(x => x != null).ToArray();
        }

        /// <summary>
        /// The input is lower-cased (invariant culture) and trimmed before an exact match on
        /// `Name`, but stored names are not normalized. Example: " Jazz " matches a tag named
        /// "jazz". This is a linear scan of every tag.
        /// </summary>
        public LibraryTag GetTag(string tag)
        {
            if (tag == null)
                return null;

            foreach (var tagobj in _tagmanager.Tags)
            {
                if (tagobj.Name == (tag.ToLowerInvariant().Trim()))
                    return tagobj;
            }

            return null;
        }

        /// <summary>
        /// Returns whatever `_tagmanager.TryGetValue` leaves in its out value, ignoring the success
        /// flag.
        /// </summary>
        public LibraryTag GetTag(Sooid tagid)
        {
            _tagmanager.TryGetValue(tagid, out var tagobj);
            return tagobj;
        }
        public LibraryTag GetTag(TagBase tag)
        {
            return GetTag(tag.TagId);
        }

        /// <summary>
        /// Unknown genre names are dropped. `GetGenres` returns an array, while `GetGenreLites` is
        /// lazy and reruns `GetGenre` for every enumeration.
        /// </summary>
        public LibraryGenre[] GetGenres(IEnumerable<string> genres)
        {
            return genres.Select(x => GetGenre(x)).Where(x => x != null).ToArray();
        }

        public IEnumerable<GenreLite> GetGenreLites(IEnumerable<string> genres)
        {
            return genres.Select(x => GetGenre(x)).Where(x => x != null);
        }
    }
}
