/*
 * Keeps the music store's records and their derived indexes in step when work, performance, aux
 * file, lyrics, track and tag records are written or deleted, and assembles combined views from
 * the stored parts on read. Each Put method writes the local, metadata or overlay parts through
 * the per-entity caches, adjusts the link and index keys by comparing the record it replaces with
 * the new one, and collects the ids whose combined view has changed. Each collected id is then
 * rebuilt through the matching Sooid or long TryGetValue overload and written back as a serialized
 * lite record. The lite readers parse those records, and when the stored version is rejected they
 * rebuild the record from its parts and commit it again.
 */
using Base;
using Messaging;
using MusicDb;
using Eldelin.Msg.Metadata;
using Sqlite.Kv;
using TimestampUtil = Eldelin.Broker.TimestampUtil;

namespace Zalsabex.Broker.Music
{
    public partial class MusicDatabase : IDisposable
    {
        /// <summary>
        /// Accepts any mix of the three parts of one work. The returned result lists every id whose
        /// lite record was rebuilt, plus the mappings added and removed by an overlay. Passing no
        /// part returns an empty result and writes nothing.
        /// </summary>
        public PutWorkResult PutWork(
            LocalWork local = null,
            Work metadata = null,
            WorkOverlay overlay = null)
        {
            var result = new PutWorkResult();
            // With no part given there is nothing to diff or regenerate, so the empty result
            // returns before the trace and before any store access.
            if (local == null && metadata == null && overlay == null)
            {
                return result;
            }

            if (_trace)
            {
                Eldelin.Debug.WriteTrace(
                    "[music/db] PutWork [local: {0}] [metadata: {1}] [overlay: {2}]",
                    local == null ? "(none)" : local.WorkId.ToString(),
                    metadata == null ? "(none)" : metadata.WorkId.ToString(),
                    overlay == null ? "(none)" : overlay.WorkId.ToString());
            }

            // The local part has no indexed links. It only marks its own id for regeneration and
            // is stamped with the current time.
            if (local != null)
            {
                _workcache.Put(local.WorkId, local);
                result.InvalidatedWorkIds.Add(local.WorkId);
                local.Timestamp = TimestampUtil.Get();
            }

            // Both default to empty, so the set differences below also work when there is no
            // metadata or no earlier version of it.
            IList<Sooid> oldsources = Array.Empty<Sooid>();
            IList<Sooid> newsources = Array.Empty<Sooid>();
            if (metadata != null)
            {
                Work olddirectory = null;
                // The earlier metadata must be read before the cache is overwritten below, or the
                // diff would compare the new source list with itself.
                TryGetValue(metadata.WorkId, out olddirectory);
                if (olddirectory != null)
                {
                    oldsources = olddirectory.SourceWorkIds;
                }

                _workcache.Put(metadata.WorkId, metadata);
                newsources = metadata.SourceWorkIds;
                // Only the links that change are touched. For example, old sources {A, B} and new
                // sources {B, C} delete the 103 link from A and add one from C, and B's link
                // stays.
                foreach (Sooid oldsource in oldsources.Except(newsources))
                {
                    // A work listed among its own sources gets no link to itself.
                    if (oldsource == metadata.WorkId)
                    {
                        continue;
                    }

                    _Delete(KEY((byte)103, oldsource, metadata.WorkId));
                }

                foreach (Sooid newsource in newsources.Except(oldsources))
                {
                    if (newsource == metadata.WorkId)
                    {
                        continue;
                    }

                    _Put(
                        KEY((byte)103, newsource, metadata.WorkId),
                        ByteBuffer.Empty);
                }

                result.InvalidatedWorkIds.Add(metadata.WorkId);
            }

            // The overlay can move the work's mapping to another id. Both ends of a changed
            // mapping are invalidated, because each side's combined view depends on it.
            if (overlay != null)
            {
                WorkOverlay existing = null;
                // As with the metadata, the existing overlay is read before the cache put, so the
                // old mapping can still be seen.
                TryGetValue(overlay.WorkId, out existing);
                Sooid? oldmapping = null;
                Sooid? newmapping = null;
                if (existing != null)
                {
                    oldmapping = existing.WorkMapping;
                }

                newmapping = overlay.WorkMapping;
                _workcache.Put(overlay.WorkId, overlay);
                foreach (var id in GetInvalidationList(overlay.WorkId))
                {
                    result.InvalidatedWorkIds.Add(id);
                }

                result.InvalidatedWorkIds.Add(overlay.WorkId);
                // A mapping change from A to B deletes the 113 key for A, adds one for B, reports
                // both, and adds A and B to the ids to rebuild. Going from null to B only adds,
                // and going from A to null only removes.
                if (oldmapping != newmapping)
                {
                    if (oldmapping != null)
                    {
                        // The mapping keys and WorkMapping entries use the compact id form, so
                        // both ends are converted before the key is built.
                        var workid = TinySooid.Get(overlay.WorkId);
                        var mappedid = TinySooid.Get(oldmapping.Value);
                        _Delete(KEY((byte)113, workid, mappedid, true));
                        result.MappingsRemoved.Add(new WorkMapping(workid, mappedid, true));
                        result.InvalidatedWorkIds.Add(oldmapping.Value);
                    }

                    if (newmapping != null)
                    {
                        var workid = TinySooid.Get(overlay.WorkId);
                        var mappedid = TinySooid.Get(newmapping.Value);
                        _Put(KEY((byte)113, workid, mappedid, true), ByteBuffer.Empty);
                        result.MappingsAdded.Add(new WorkMapping(workid, mappedid, true));
                        result.InvalidatedWorkIds.Add(newmapping.Value);
                    }
                }
            }

            // Regeneration happens only after every part and link has been written, so each
            // rebuilt view sees the final state of all of them.
            foreach (var generateid in result.InvalidatedWorkIds)
            {
                const bool CACHE = true;
                // Rebuilds the combined work view from its current local, metadata and overlay
                // parts.
                var data = _GenerateWork(TinySooid.Get(generateid), CACHE);
                string newkey = null;
                // Only the first merge key is indexed under the 108 prefix.
                var mergekey = data.MergeKeys[0];
                WorkLiteData old;
                // This reads the lite record that is still stored, before it is overwritten at the
                // end of this pass. So newkey holds the merge key indexed last time, despite its
                // name.
                if (TryGetValue(data.WorkId, out old))
                {
                    newkey = old.MergeKeys[0];
                }

                // If the merge key has not changed, the index entry stays as it is. If it changed
                // from "a" to "b", the entry under "a" for this id is deleted and one under "b" is
                // put. A null on either side skips that half.
                if (newkey != mergekey)
                {
                    if (newkey != null)
                    {
                        _Delete(KEY((byte)108, newkey, generateid));
                    }

                    if (mergekey != null)
                    {
                        _Put(KEY((byte)108, mergekey, generateid), ByteBuffer.Empty);
                    }
                }

                // The serialized lite record replaces the one under the 204 prefix, which the
                // WorkLiteData reader below reads. The buffer is released once it has been handed
                // to the store.
                var value = data.ToByteBuffer();
                _Put(KEY((byte)204, data.WorkId), value);
                value.Release();
            }

            return result;
        }

        /// <summary>
        /// Handles the performance parts the same way as PutWork, but returns only the set of ids
        /// whose lite performance records were regenerated. The set is empty when no part is given.
        /// </summary>
        public ICollection<Sooid> PutPerformance(
            LocalPerformance local = null,
            Performance metadata = null,
            PerformanceOverlay overlay = null)
        {
            if (local == null && metadata == null && overlay == null)
            {
                return Array.Empty<Sooid>();
            }

            if (_trace)
            {
                Eldelin.Debug.WriteTrace(
                    "[music/db] PutPerformance [local: {0}] [metadata: {1}] [overlay: {2}]",
                    local == null ? "(none)" : local.PerformanceId.ToString(),
                    metadata == null ? "(none)" : metadata.PerformanceId.ToString(),
                    overlay == null ? "(none)" : overlay.PerformanceId.ToString());
            }

            // A HashSet, so an id reached through more than one part is regenerated only once.
            var invalidatedids = new HashSet<Sooid>();
            if (local != null)
            {
                // The timestamp is set before the record goes into the cache.
                local.Timestamp = TimestampUtil.Get();
                LocalPerformance olddirectory = null;
                // The previous local record is read before the cache put, so the link it pointed
                // to can still be removed.
                TryGetValue(local.PerformanceId, out olddirectory);
                Sooid? oldsource = null;
                Sooid? newsource = null;
                if (olddirectory != null)
                {
                    oldsource = olddirectory.MetadataPerformanceId;
                }

                _performancecache.Put(local.PerformanceId, local);
                invalidatedids.Add(local.PerformanceId);
                newsource = local.MetadataPerformanceId;
                // A local performance has at most one metadata link. For example, a change from M1
                // to M2 deletes the 103 link from M1 and adds one from M2. Nothing changes when
                // both are equal, including when both are null.
                if (newsource != oldsource)
                {
                    if (oldsource != null)
                    {
                        _Delete(
                            KEY(
                                (byte)103,
                                oldsource.Value,
                                local.PerformanceId));
                    }

                    if (newsource != null)
                    {
                        _Put(
                            KEY(
                                (byte)103,
                                newsource.Value,
                                local.PerformanceId),
                            ByteBuffer.Empty);
                    }
                }
            }

            // Metadata carries a list of source performances, diffed the same way as a work's
            // sources, and a performance listed among its own sources gets no self-link.
            if (metadata != null)
            {
                Performance olddirectory = null;
                // Read before the cache put below, or the old source list would already be
                // replaced.
                TryGetValue(metadata.PerformanceId, out olddirectory);
                IList<Sooid> oldsources = Array.Empty<Sooid>();
                IList<Sooid> newsources = Array.Empty<Sooid>();
                if (olddirectory != null)
                {
                    oldsources = olddirectory.SourcePerformanceIds;
                }

                _performancecache.Put(metadata.PerformanceId, metadata);
                // The local performances that point at this metadata performance are rebuilt.
                foreach (var id in GetInvalidationList(metadata.PerformanceId))
                {
                    invalidatedids.Add(id);
                }
                newsources = metadata.SourcePerformanceIds;

                foreach (Sooid oldsource in oldsources.Except(newsources))
                {
                    if (oldsource == metadata.PerformanceId)
                    {
                        continue;
                    }

                    _Delete(
                        KEY(
                            (byte)103,
                            oldsource,
                            metadata.PerformanceId));
                }

                foreach (Sooid newsource in newsources.Except(oldsources))
                {
                    if (newsource == metadata.PerformanceId)
                    {
                        continue;
                    }

                    _Put(
                        KEY(
                            (byte)103,
                            newsource,
                            metadata.PerformanceId),
                        ByteBuffer.Empty);
                }
            }

            // An overlay only triggers regeneration of itself and of the ids from its invalidation
            // list. It maintains no link keys.
            if (overlay != null)
            {
                _performancecache.Put(overlay.PerformanceId, overlay);
                foreach (var id in GetInvalidationList(overlay.PerformanceId))
                {
                    invalidatedids.Add(id);
                }

                invalidatedids.Add(overlay.PerformanceId);
            }

            foreach (var generateid in invalidatedids)
            {
                if (_trace)
                {
                    Eldelin.Debug.WriteTrace("[music/db] regenerating performance {0}", generateid);
                }

                // An id with no local performance record yields null and gets no lite record.
                var data = _GeneratePerformance(TinySooid.Get(generateid));
                if (data != null)
                {
                    var value = data.ToByteBuffer();
                    _Put(KEY((byte)205, data.PerformanceId), value);
                    value.Release();
                }
            }

            return invalidatedids;
        }

        /// <summary>
        /// Writes a local aux file record straight to the store under the 27 prefix, without an
        /// entity cache. It then updates the file key and signature indexes, and rebuilds the aux
        /// file's lite record under the 207 prefix. A null argument throws ArgumentNullException.
        /// The returned set holds only the aux file's own id.
        /// </summary>
        public ICollection<Sooid> PutAuxFile(LocalAuxFile local)
        {
            if (local == null)
            {
                throw new ArgumentNullException("local");
            }

            var invalidatedids = new HashSet<Sooid>();
            if (_trace)
            {
                Eldelin.Debug.WriteTrace(
                    "[music/db] PutAuxFile [local: {0}]",
                    local.AuxFileId.ToString());
            }

            if (local != null)
            {
                // The stored record is read before it is overwritten, because the old file key and
                // signature are needed to remove their index entries.
                LocalAuxFile existing = null;
                TryGetValue(local.AuxFileId, out existing);
                FileKeyData oldkey = null;
                FileKeyData newkey = null;
                SHA1Hash? oldsig = null;
                SHA1Hash? newsig = null;
                if (existing != null)
                {
                    oldkey = new FileKeyData(existing);
                    oldsig = SHA1Hash.Get(existing.Signature);
                }

                _Put(KEY((byte)27, local.AuxFileId), local);
                newkey = new FileKeyData(local);
                newsig = SHA1Hash.Get(local.Signature);

                // The indexes are rewritten only when the file key data or the signature changed.
                // An unchanged record leaves them alone.
                if (!FileKeyData.Equals(oldkey, newkey) || oldsig != newsig)
                {
                    if (existing != null)
                    {
                        if (oldsig != null)
                        {
                            _Delete(
                                KEY(
                                    (byte)102,
                                    oldsig.Value,
                                    existing.StorageBackendId,
                                    existing.FileKey));
                        }

                        // The old file key is removed before the new one is put, so when the key
                        // is unchanged but the signature differs, the same file key ends up stored
                        // again, not deleted.
                        _DeleteFileKey(existing.StorageBackendId, existing.FileKey);
                    }

                    _PutFileKey(newkey);

                    if (newsig != null)
                    {
                        _Put(
                            KEY(
                                (byte)102,
                                newsig.Value,
                                local.StorageBackendId,
                                local.FileKey),
                            ByteBuffer.Empty);
                    }
                }

                invalidatedids.Add(local.AuxFileId);

                if (_trace)
                {
                    Eldelin.Debug.WriteTrace("[music/db] regenerating auxfile {0}", local.AuxFileId);
                }

                // The lite record is rebuilt from the record just written. A null result writes
                // nothing.
                var data = _GenerateAuxFile(TinySooid.Get(local.AuxFileId));
                if (data != null)
                {
                    var value = data.ToByteBuffer();
                    _Put(KEY((byte)207, data.AuxFileId), value);
                    value.Release();
                }
            }

            return invalidatedids;
        }

        /// <summary>
        /// Lyrics keep no link or merge-key indexes. Each given part is cached, and its id, plus
        /// the overlay's invalidation list, is regenerated into a lite record under the 206 prefix.
        /// Passing no part returns an empty array.
        /// </summary>
        public ICollection<Sooid> PutLyrics(
            LocalLyrics local = null,
            Lyrics metadata = null,
            LyricsOverlay overlay = null)
        {
            if (local == null && metadata == null && overlay == null)
            {
                return Array.Empty<Sooid>();
            }

            if (_trace)
            {
                Eldelin.Debug.WriteTrace(
                    "[music/db] PutLyrics [local: {0}] [metadata: {1}] [overlay: {2}]",
                    local == null ? "(none)" : local.LyricsId.ToString(),
                    metadata == null ? "(none)" : metadata.LyricsId.ToString(),
                    overlay == null ? "(none)" : overlay.LyricsId.ToString());
            }

            var invalidatedids = new HashSet<Sooid>();
            if (local != null)
            {
                _lyricscache.Put(local.LyricsId, local);
                invalidatedids.Add(local.LyricsId);
            }

            // Metadata invalidates only its own id here, not the local lyrics that refer to it.
            if (metadata != null)
            {
                _lyricscache.Put(metadata.LyricsId, metadata);
                invalidatedids.Add(metadata.LyricsId);
            }

            if (overlay != null)
            {
                _lyricscache.Put(overlay.LyricsId, overlay);
                foreach (var id in GetInvalidationList(overlay.LyricsId))
                {
                    invalidatedids.Add(id);
                }

                invalidatedids.Add(overlay.LyricsId);
            }

            // Regeneration reads with cache set to false.
            bool cache = false;
            foreach (var invalidateid in invalidatedids)
            {
                if (_trace)
                {
                    Eldelin.Debug.WriteTrace(
                        "[music/db] regenerating lyrics {0}",
                        invalidateid);
                }

                // Unlike the performance path, the result is used without a null check, so every
                // invalidated id is expected to yield lyrics data.
                var data = _GenerateLyrics(TinySooid.Get(invalidateid), cache);
                var value = data.ToByteBuffer();
                _Put(KEY((byte)206, data.LyricsId), value);
                value.Release();
            }

            return invalidatedids;
        }

        /// <summary>
        /// The tags dictionary is not consulted. All tags of the track are removed.
        /// </summary>
        public void DeleteTags(Sooid trackid, IDictionary<string, string> tags)
        {
            _DeleteTagsOf(trackid);
        }

        /// <summary>
        /// Removes the track's index entries first, while the records that name them can still be
        /// read, and only then the local and overlay parts, the lite record and the tags. Calling
        /// it for an unknown track still runs those final deletions.
        /// </summary>
        public void DeleteTrack(Sooid tracksooid)
        {
            if (_trace)
            {
                Eldelin.Debug.WriteTrace(
                    "[music/db] DeleteTrack [trackid: {0}]",
                    tracksooid);
            }

            LocalTrack track = null;
            // Only with a local record are the file key, storage backend and metadata link known,
            // so without one their index entries are left untouched.
            if (TryGetValue(tracksooid, out track))
            {
                _DeleteFileKey(track.StorageBackendId, track.FileKey);
                // The signature and album index entries are removed here only when IsIndexed is
                // false.
                if (!IsIndexed)
                {
                    var sig = SHA1Hash.Get(track.Signature);
                    if (sig != null)
                    {
                        _Delete(
                            KEY(
                                (byte)102,
                                sig.Value,
                                track.StorageBackendId,
                                track.FileKey));
                    }
                }

                // Removes the 103 link from the metadata track to this track, mirroring the links
                // kept for works and performances.
                if (track.MetadataTrackId != null)
                {
                    _Delete(
                        KEY(
                            (byte)103,
                            track.MetadataTrackId.Value,
                            track.TrackId));
                }
            }

            var tinytrackid = TinySooid.Get(tracksooid);
            TrackData trackData;
            // Combining the track view needs the local record, so this lookup must run before that
            // record is deleted below. An album id of 0 means the track has no album entry to
            // remove.
            if (!IsIndexed && TryGetValue(tinytrackid, out trackData))
            {
                if (trackData.AlbumId != 0)
                {
                    _Delete(
                        KEY(
                            (byte)111,
                            trackData.AlbumId,
                            trackData.TrackId));
                }
            }

            _trackcache.DeleteLocal(tracksooid);
            _trackcache.DeleteOverlay(tracksooid);
            _Delete(KEY((byte)201, tinytrackid));
            _DeleteTagsOf(tracksooid);
        }

        /// <summary>
        /// The signature index and file key entries are removed while the local record can still be
        /// read. Then the lite record under 207 and the record under 27 are deleted.
        /// </summary>
        public void DeleteAuxFile(Sooid auxfilesooid)
        {
            if (_trace)
            {
                Eldelin.Debug.WriteTrace(
                    "[music/db] DeleteAuxFile [auxfileid: {0}]",
                    auxfilesooid);
            }

            LocalAuxFile auxfile = null;
            if (TryGetValue(auxfilesooid, out auxfile))
            {
                _DeleteFileKey(auxfile.StorageBackendId, auxfile.FileKey);
                var sig = SHA1Hash.Get(auxfile.Signature);
                if (sig != null)
                {
                    _Delete(
                        KEY(
                            (byte)102,
                            sig.Value,
                            auxfile.StorageBackendId,
                            auxfile.FileKey));
                }
            }

            var tinyid = TinySooid.Get(auxfilesooid);
            _Delete(KEY((byte)207, tinyid));
            _Delete(KEY((byte)27, auxfilesooid));
        }

        /// <summary>
        /// The Sooid overloads below each read one stored part through its entity cache, passing
        /// the cache flag through. Which overload runs depends on the type of the out argument.
        /// </summary>
        public bool TryGetValue(Sooid trackid, out Track msg, bool cache = true)
        {
            return _trackcache.TryGetValue(trackid, out msg, cache);
        }

        public bool TryGetValue(Sooid trackid, out TrackOverlay msg, bool cache = true)
        {
            return _trackcache.TryGetValue(trackid, out msg, cache);
        }

        public bool TryGetValue(Sooid trackid, out LocalTrack msg, bool cache = true)
        {
            return _trackcache.TryGetValue(trackid, out msg, cache);
        }

        public bool TryGetValue(Sooid albumid, out Album msg, bool cache = true)
        {
            return _albumcache.TryGetValue(albumid, out msg, cache);
        }

        public bool TryGetValue(Sooid albumid, out AlbumOverlay msg, bool cache = true)
        {
            return _albumcache.TryGetValue(albumid, out msg, cache);
        }

        public bool TryGetValue(Sooid albumid, out LocalAlbum msg, bool cache = true)
        {
            return _albumcache.TryGetValue(albumid, out msg, cache);
        }

        public bool TryGetValue(Sooid performerid, out Performer msg, bool cache = true)
        {
            return _performercache.TryGetValue(performerid, out msg, cache);
        }

        public bool TryGetValue(Sooid performerid, out PerformerOverlay msg, bool cache = true)
        {
            return _performercache.TryGetValue(performerid, out msg, cache);
        }

        public bool TryGetValue(Sooid performerid, out LocalPerformer msg, bool cache = true)
        {
            return _performercache.TryGetValue(performerid, out msg, cache);
        }

        public bool TryGetValue(Sooid workid, out Work msg, bool cache = true)
        {
            return _workcache.TryGetValue(workid, out msg, cache);
        }

        public bool TryGetValue(Sooid workid, out WorkOverlay msg, bool cache = true)
        {
            return _workcache.TryGetValue(workid, out msg, cache);
        }

        public bool TryGetValue(Sooid workid, out LocalWork msg, bool cache = true)
        {
            return _workcache.TryGetValue(workid, out msg, cache);
        }

        public bool TryGetValue(Sooid performanceid, out Performance msg, bool cache = true)
        {
            return _performancecache.TryGetValue(performanceid, out msg, cache);
        }

        public bool TryGetValue(
            Sooid performanceid,
            out PerformanceOverlay msg,
            bool cache = true)
        {
            return _performancecache.TryGetValue(performanceid, out msg, cache);
        }

        public bool TryGetValue(Sooid performanceid, out LocalPerformance msg, bool cache = true)
        {
            return _performancecache.TryGetValue(performanceid, out msg, cache);
        }

        public bool TryGetValue(Sooid lyricsid, out Lyrics msg, bool cache = true)
        {
            return _lyricscache.TryGetValue(lyricsid, out msg, cache);
        }

        public bool TryGetValue(Sooid lyricsid, out LyricsOverlay msg, bool cache = true)
        {
            return _lyricscache.TryGetValue(lyricsid, out msg, cache);
        }

        public bool TryGetValue(Sooid lyricsid, out LocalLyrics msg, bool cache = true)
        {
            return _lyricscache.TryGetValue(lyricsid, out msg, cache);
        }

        /// <summary>
        /// Aux files have no entity cache. This reads the record under the 27 prefix directly, and
        /// the cache argument is not used.
        /// </summary>
        public bool TryGetValue(Sooid auxfileid, out LocalAuxFile msg, bool cache = true)
        {
            return _TryGetValue(auxfileid, KEY((byte)27, auxfileid), out msg);
        }

        /// <summary>
        /// Builds the combined track view, and fails only when there is no local track. The
        /// overlay's metadata id is preferred over the local one. For example, with local pointing
        /// at M1 and the overlay at M2, M2 is loaded. With an overlay that sets none, M1 is loaded.
        /// </summary>
        public bool TryGetValue(long trackid, out TrackData data)
        {
            var tsooid = TinySooid.Get(trackid);
            LocalTrack local = null;
            Track metadata = null;
            TrackOverlay overlay = null;
            if (!TryGetValue(tsooid, out local))
            {
                data = null;
                return false;
            }

            TryGetValue(tsooid, out overlay);
            if (overlay != null)
            {
                if (overlay.MetadataTrackId != null)
                {
                    TryGetValue(overlay.MetadataTrackId.Value, out metadata);
                }
                else if (local.MetadataTrackId != null)
                {
                    TryGetValue(local.MetadataTrackId.Value, out metadata);
                }
            }
            else
            {
                if (local.MetadataTrackId != null)
                {
                    TryGetValue(local.MetadataTrackId.Value, out metadata);
                }
            }

            data = new TrackData(_settings, local, metadata, overlay);
            return true;
        }

        /// <summary>
        /// Builds the combined album view, and fails only when the local album is missing. The
        /// missing metadata record does not cause a failure, and the view is built with null
        /// metadata.
        /// </summary>
        public bool TryGetValue(long albumid, out AlbumData data, bool cache = true)
        {
            var tsooid = TinySooid.Get(albumid);
            LocalAlbum local = null;
            Album metadata = null;
            AlbumOverlay overlay = null;
            if (!TryGetValue(tsooid, out local, cache))
            {
                data = null;
                return false;
            }

            TryGetValue(tsooid, out overlay, cache);
            // The local metadata link is the default. The overlay can clear it, replace it, or
            // both, and a replacement applies after the clear. For example, local M1 with an
            // overlay that clears it gives no metadata. If that overlay also sets M2, the result
            // is M2.
            var metadataid = local.MetadataAlbumId;
            if (overlay != null)
            {
                if (overlay.ClearBaseMetadataAlbumId == true)
                {
                    metadataid = null;
                }

                if (overlay.MetadataAlbumId.HasValue)
                {
                    metadataid = overlay.MetadataAlbumId;
                }
            }

            if (metadataid != null)
            {
                TryGetValue(metadataid.Value, out metadata, cache);
            }

            data = new AlbumData(_settings, local, metadata, overlay);
            return true;
        }

        /// <summary>
        /// Builds the performer view if any of the three parts exists, so unlike the track and
        /// album views it works with no local record.
        /// </summary>
        public bool TryGetValue(long performerid, out PerformerData data, bool cache = true)
        {
            var tsooid = TinySooid.Get(performerid);
            LocalPerformer local = null;
            Performer metadata = null;
            PerformerOverlay overlay = null;
            TryGetValue(tsooid, out local, cache);
            TryGetValue(tsooid, out metadata, cache);
            TryGetValue(tsooid, out overlay);
            if (local == null && metadata == null && overlay == null)
            {
                data = null;
                return false;
            }

            // Overlays stored under each metadata source id compete with the performer's own
            // overlay. A candidate replaces the current one only when none is held yet or its
            // timestamp is strictly later, and a missing timestamp counts as the default value.
            // For example, own 5, then sources at 7 and 6, keeps the one at 7, and an equal
            // timestamp keeps the earlier pick.
            if (metadata != null)
            {
                PerformerOverlay source;
                foreach (var sourceid in metadata.SourcePerformerIds)
                {
                    if (TryGetValue(sourceid, out source, cache))
                    {
                        if (overlay != null
                            && source.Timestamp.GetValueOrDefault() <= overlay.Timestamp.GetValueOrDefault())
                        {
                            continue;
                        }

                        overlay = source;
                    }
                }
            }

            data = new PerformerData(_images, _settings, local, metadata, overlay);
            return true;
        }

        /// <summary>
        /// Builds the work view from local and metadata parts, and needs at least one of them. The
        /// overlay is chosen by the same latest-timestamp rule as for performers, over the work's
        /// own overlay and those of its metadata source works.
        /// </summary>
        public bool TryGetValue(long workid, out WorkData data, bool cache = true)
        {
            var tsooid = TinySooid.Get(workid);
            LocalWork local = null;
            Work metadata = null;
            TryGetValue(tsooid, out local, cache);
            TryGetValue(tsooid, out metadata, cache);
            if (local == null && metadata == null)
            {
                data = null;
                return false;
            }

            WorkOverlay overlay = null;
            TryGetValue(tsooid, out overlay);
            if (metadata != null)
            {
                WorkOverlay source;
                foreach (var sourceid in metadata.SourceWorkIds)
                {
                    if (TryGetValue(sourceid, out source, cache))
                    {
                        if (overlay != null
                            && source.Timestamp.GetValueOrDefault() <= overlay.Timestamp.GetValueOrDefault())
                        {
                            continue;
                        }

                        overlay = source;
                    }
                }
            }

            data = new WorkData(local, metadata, overlay);
            return true;
        }

        /// <summary>
        /// Builds the performance view, and requires the local performance. Metadata comes only
        /// from the local metadata link.
        /// </summary>
        public bool TryGetValue(long performanceid, out PerformanceData data, bool cache = true)
        {
            var tsooid = TinySooid.Get(performanceid);
            LocalPerformance local = null;
            Performance metadata = null;
            PerformanceOverlay overlay = null;
            if (!TryGetValue(tsooid, out local))
            {
                data = null;
                return false;
            }

            if (local.MetadataPerformanceId != null)
            {
                TryGetValue(local.MetadataPerformanceId.Value, out metadata);
            }

            // The overlay starts out null here. So the first overlay found under a source id is
            // taken, and later ones replace it only with a strictly later timestamp.
            if (metadata != null)
            {
                PerformanceOverlay source;
                foreach (var sourceid in metadata.SourcePerformanceIds)
                {
                    if (TryGetValue(sourceid, out source, cache))
                    {
                        if (overlay != null
                            && source.Timestamp.GetValueOrDefault() <= overlay.Timestamp.GetValueOrDefault())
                        {
                            continue;
                        }

                        overlay = source;
                    }
                }
            }

            data = new PerformanceData(local, metadata, overlay);
            return true;
        }

        /// <summary>
        /// Always returns true, even when no local aux file record exists. The data is then built
        /// with a null local part.
        /// </summary>
        public bool TryGetValue(long auxfileid, out AuxFileData data, bool cache = true)
        {
            var tsooid = TinySooid.Get(auxfileid);
            LocalAuxFile local = null;
            TryGetValue(tsooid, out local, cache);

            data = new AuxFileData(local);
            return true;
        }

        /// <summary>
        /// Builds the lyrics view, and needs a local or metadata part. There is a single competing
        /// overlay, the one stored under the metadata's lyrics id. It replaces the own overlay only
        /// if there is none or its timestamp is strictly later.
        /// </summary>
        public bool TryGetValue(long lyricsid, out LyricsData data, bool cache = true)
        {
            var tsooid = TinySooid.Get(lyricsid);
            LocalLyrics local = null;
            Lyrics metadata = null;
            LyricsOverlay overlay = null;
            TryGetValue(tsooid, out local, cache);
            TryGetValue(tsooid, out metadata, cache);
            if (local == null && metadata == null)
            {
                data = null;
                return false;
            }

            TryGetValue(tsooid, out overlay);
            LyricsOverlay source;
            if (metadata != null)
            {
                if (TryGetValue(metadata.LyricsId, out source, cache))
                {
                    if (overlay == null
                        || source.Timestamp.GetValueOrDefault() > overlay.Timestamp.GetValueOrDefault())
                    {
                        overlay = source;
                    }
                }
            }

            data = new LyricsData(local, metadata, overlay);
            return true;
        }

        /// <summary>
        /// Reads the lite track record under the 201 prefix. A record whose stored version is
        /// rejected is rebuilt from the full track parts and committed in its upgraded form. If
        /// that rebuild finds nothing, the record is deleted and the lookup reports a miss.
        /// </summary>
        public bool TryGetValue(long trackid, out TrackLiteData data)
        {
            ByteBuffer value;
            var key = KEY((byte)201, trackid);
            if (_TryGetValue(key, out value))
            {
                try
                {
                    data = new TrackLiteData(value);
                    return true;
                }
                catch (InvalidVersionException)
                {
                    // Runs before the rebuild, on each rejected record.
                    OnUpgrading();

                    // upgrade lite data
                    TrackData td = _GenerateTrack(trackid, false);
                    // _GenerateTrack returns null when the id cannot be mapped or the local track
                    // record is gone; this path and the performance path check for it, since
                    // album, performer, work and lyrics regeneration throw or dereference
                    // directly.
                    if (td == null)
                    {
                        // the source of this track is gone, so it cannot be regenerated;
                        // drop the cached record rather than failing forever.
                        Eldelin.Debug.WriteWarning(
                            "[music/db] dropping cached track {0}: its source track is gone",
                            trackid);
                        _Delete(key);
                        data = null;
                        return false;
                    }

                    // The rebuilt buffer replaces value, so the finally block releases that one,
                    // the buffer handed to _PutCommitted.
                    value = td.ToByteBuffer();
                    data = new TrackLiteData(value);
                    _PutCommitted(key, value);
                    return true;
                }
                finally
                {
                    value.Release();
                }
            }

            data = null;
            return false;
        }

        /// <summary>
        /// Combines the same three parts as the TrackData reader above. The overlay can also clear
        /// the local metadata link and set its own id, which then applies even after a clear. It
        /// returns null instead of failing when the id has no Sooid or no local track exists.
        /// </summary>
        private TrackData _GenerateTrack(long trackid, bool cache = true)
        {
            Track metadata = null;
            LocalTrack local = null;
            TrackOverlay overlay = null;

            // TryGet instead of Get, so an id that cannot be converted gives null and not an
            // exception.
            var tsooid = TinySooid.TryGet(trackid);
            if (!tsooid.HasValue)
            {
                return null;
            }

            TryGetValue(tsooid.Value, out local, cache);
            if (local == null)
            {
                return null;
            }

            TryGetValue(tsooid.Value, out overlay, cache);
            var metadataid = local.MetadataTrackId;
            if (overlay != null)
            {
                if (overlay.ClearBaseMetadataTrackId == true)
                {
                    metadataid = null;
                }

                if (overlay.MetadataTrackId.HasValue)
                {
                    metadataid = overlay.MetadataTrackId;
                }
            }

            if (metadataid != null)
            {
                TryGetValue(metadataid.Value, out metadata, cache);
            }

            return new TrackData(_settings, local, metadata, overlay);
        }

        /// <summary>
        /// Same read-and-upgrade pattern under the 202 prefix. The rebuild relies on
        /// _GenerateAlbum, which throws when the album's local part is gone.
        /// </summary>
        public bool TryGetValue(long albumid, out AlbumLiteData data)
        {
            ByteBuffer value;
            var key = KEY((byte)202, albumid);
            if (_TryGetValue(key, out value))
            {
                try
                {
                    data = new AlbumLiteData(value);
                    return true;
                }
                catch (InvalidVersionException)
                {
                    OnUpgrading();

                    // upgrade lite data
                    value = _GenerateAlbum(albumid, false).ToByteBuffer();
                    data = new AlbumLiteData(value);
                    _PutCommitted(key, value);

                    return true;
                }
                finally
                {
                    value.Release();
                }
            }

            data = null;
            return false;
        }

        /// <summary>
        /// Turns a failed album lookup into an InvalidOperationException that names both the long
        /// id and its Sooid.
        /// </summary>
        private AlbumData _GenerateAlbum(long albumid, bool cache = true)
        {
            AlbumData data;
            if (TryGetValue(albumid, out data, cache))
            {
                return data;
            }

            throw new InvalidOperationException(
                string.Format("missing album {0} ({1})", albumid, TinySooid.Get(albumid)));
        }

        /// <summary>
        /// Lite performer records under the 203 prefix, upgraded the same way, through
        /// _GeneratePerformer.
        /// </summary>
        public bool TryGetValue(long performerid, out PerformerLiteData data, bool cache = true)
        {
            ByteBuffer value;
            var key = KEY((byte)203, performerid);
            if (_TryGetValue(key, out value))
            {
                try
                {
                    data = new PerformerLiteData(value);
                    return true;
                }
                catch (InvalidVersionException)
                {
                    OnUpgrading();

                    // upgrade lite data
                    value = _GeneratePerformer(performerid, false).ToByteBuffer();
                    data = new PerformerLiteData(value);
                    _PutCommitted(key, value);

                    return true;
                }
                finally
                {
                    value.Release();
                }
            }

            data = null;
            return false;
        }

        /// <summary>
        /// Throws InvalidOperationException when none of the performer's three parts exists.
        /// </summary>
        private PerformerData _GeneratePerformer(long performerid, bool cache = true)
        {
            PerformerData data;
            if (TryGetValue(performerid, out data, cache))
            {
                return data;
            }

            throw new InvalidOperationException(
                string.Format("missing performer {0} ({1})", performerid, TinySooid.Get(performerid)));
        }

        /// <summary>
        /// Tags are plain records under the 51 prefix, with no lite form and no cache.
        /// </summary>
        public bool TryGetValue(Sooid tagid, out Tag tag)
        {
            return _TryGetValue(tagid, KEY((byte)51, tagid), out tag);
        }

        public void PutTag(Tag tag)
        {
            _Put(KEY((byte)51, tag.TagId), tag);
        }

        /// <summary>
        /// Enumerates lazily, in no defined order. Each stored buffer is decoded, yielded, and
        /// released when the caller asks for the next item.
        /// </summary>
        public IEnumerable<Tag> LoadAllTags()
        {
            var count = 0;
            foreach (var kv in _LoadPrefixedByUnordered(KEY((byte)51)))
            {
                count++;
                yield return this.DecodeBinaryMessage<Tag>(kv.Value);
                kv.Value.Release();
            }

            // This trace runs only after the caller has enumerated every record. Stopping early
            // skips it.
            if (_trace)
            {
                Eldelin.Debug.WriteTrace("[music/db] loaded {0} Tag records", count);
            }
        }

        /// <summary>
        /// Lite work records under the 204 prefix, the same records PutWork writes and reads for
        /// its merge-key diff, upgraded through _GenerateWork.
        /// </summary>
        public bool TryGetValue(long workid, out WorkLiteData data)
        {
            ByteBuffer value;
            var key = KEY((byte)204, workid);
            if (_TryGetValue(key, out value))
            {
                try
                {
                    data = new WorkLiteData(value);
                    return true;
                }
                catch (InvalidVersionException)
                {
                    OnUpgrading();

                    // upgrade lite data
                    value = _GenerateWork(workid, false).ToByteBuffer();
                    data = new WorkLiteData(value);
                    _PutCommitted(key, value);

                    return true;
                }
                finally
                {
                    value.Release();
                }
            }

            data = null;
            return false;
        }

        /// <summary>
        /// Throws InvalidOperationException when the work has neither a local nor a metadata part.
        /// </summary>
        private WorkData _GenerateWork(long workid, bool cache = true)
        {
            WorkData data;
            if (TryGetValue(workid, out data, cache))
            {
                return data;
            }

            throw new InvalidOperationException(
                string.Format("missing work {0} ({1})", workid, TinySooid.Get(workid)));
        }

        /// <summary>
        /// Lite performance records under the 205 prefix. Like the track reader, it deletes a
        /// record it cannot rebuild and reports a miss, instead of throwing.
        /// </summary>
        public bool TryGetValue(long performanceid, out PerformanceLiteData data)
        {
            ByteBuffer value;
            var key = KEY((byte)205, performanceid);
            if (_TryGetValue(key, out value))
            {
                try
                {
                    data = new PerformanceLiteData(value);
                    return true;
                }
                catch (InvalidVersionException)
                {
                    OnUpgrading();

                    // upgrade lite data
                    var pd = _GeneratePerformance(performanceid, false);
                    if (pd == null)
                    {
                        Eldelin.Debug.WriteWarning(
                            "[music/db] dropping cached performance {0}: its source performance is gone",
                            performanceid);
                        _Delete(key);
                        data = null;
                        return false;
                    }

                    value = pd.ToByteBuffer();
                    data = new PerformanceLiteData(value);
                    _PutCommitted(key, value);
                    return true;
                }
                finally
                {
                    value.Release();
                }
            }

            data = null;
            return false;
        }

        /// <summary>
        /// Returns null rather than throwing, so the upgrade path above checks for null in case
        /// the performance is gone.
        /// </summary>
        private PerformanceData _GeneratePerformance(long performanceid, bool cache = true)
        {
            PerformanceData data;
            if (TryGetValue(performanceid, out data, cache))
            {
                return data;
            }

            return null;
        }

        /// <summary>
        /// Lite lyrics records under the 206 prefix. Unlike the other readers, a missing record is
        /// not a plain miss: it is built from the full lyrics parts when they exist.
        /// </summary>
        public bool TryGetValue(long lyricsid, out LyricsLiteData data)
        {
            ByteBuffer value;
            var key = KEY((byte)206, lyricsid);
            if (_TryGetValue(key, out value))
            {
                try
                {
                    data = new LyricsLiteData(value);
                    return true;
                }
                catch (InvalidVersionException)
                {
                    OnUpgrading();

                    // upgrade lite data
                    value = _GenerateLyrics(lyricsid, false).ToByteBuffer();
                    data = new LyricsLiteData(value);
                    _PutCommitted(key, value);
                    return true;
                }
                finally
                {
                    value.Release();
                }
            }

            // With no stored lite record, the full lyrics view is assembled, serialized, committed
            // under the lite key and returned. This fills in records that PutLyrics never wrote.
            LyricsData lyricsdata;
            if (TryGetValue(lyricsid, out lyricsdata))
            {
                value = lyricsdata.ToByteBuffer();
                data = new LyricsLiteData(value);
                _PutCommitted(key, value);
                data = new LyricsLiteData(value);
                return true;
            }

            data = null;
            return false;
        }
    }
}
