/*
 * Reads and writes the music records of a byte-keyed kv store, where each key starts with a
 * record-type byte followed by ids. Reads pick a path from the store's flags: promoted record
 * types go to their own tables, indexed stores use indexed lookups, and other reads decode kv
 * blobs or scan by prefix. PutTrack, PutAlbum and PutPerformer write the source records into the
 * track, album and performer caches and keep the invalidation links and secondary entries in step
 * with the old values. They then regenerate the derived load record of every affected id. The Put
 * methods must read the previous value first, because stale index entries are removed by comparing
 * old and new.
 */
using Base;
using Messaging;
using MessagePack;
using Zalsabex.Broker.Music;
using Eldelin.Msg.Metadata;
using Eldelin;
using Sqlite.Kv;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Zalsabex.Broker.Music
{
    public partial class MusicDatabase : IDisposable
    {
        /// <summary>
        /// A by-prefix path (handed in as a prefix, or derived from the first byte of a key) names a promoted
        /// record type: those rows are in their columnar table, never in the byte-KV, so a prefix scan
        /// would see nothing. This refuses a path reaching into the promoted space, rather than scanning
        /// an empty kv and returning a silently wrong result.
        /// </summary>
        private void _RejectPromotedEnumeration(byte[] prefix, string via)
        {
            // Nothing is checked when the store is not promoted or the prefix is null or empty, so
            // an unscoped scan always passes.
            if (!IsPromoted || prefix == null || prefix.Length == 0) return;
            // Only the first byte, the record type, decides; the remaining prefix bytes are not
            // examined.
            if (!PromotedAccessors.IsPromoted(prefix[0])) return;
            throw new NotSupportedException(
                $"[music/db] {via} over promoted record type {prefix[0]} is not supported: those rows live " +
                $"in '{PromotedAccessors.TableName(prefix[0])}', not in kv, so a byte-KV scan would " +
                "silently return nothing. Use a typed enumeration (post-gate): raw blobs are not a promise this layer makes.");
        }

        /// <summary>
        /// Preload enumerates the kv by prefix, so it is the same structural scan and carries the same
        /// precondition.
        /// </summary>
        private void _Preload(params byte[] subprefixes)
        {
            // A per-prefix scan: each requested prefix is its own path, and a promoted one is refused exactly as
            // a direct scan is. An unscoped request (null/empty) reaches no such path, so it is not rejected.
            if (subprefixes != null)
                foreach (var p in subprefixes) _RejectPromotedEnumeration(new[] { p }, "Preload");
            // The original array, including null, is passed on unchanged, so rejection happens
            // before any prefix is preloaded.
            _store.Preload(subprefixes);
        }

        /// <summary>
        /// Generic point read: a promoted record type is served from its typed rows, and anything
        /// else is read as a kv blob and decoded. When IsPromoted is true the key must have at
        /// least one byte, because key[0] is read; when it is false, key[0] is never evaluated.
        /// </summary>
        private bool _TryGetValue<T>(object traceid, byte[] key, out T msg) where T : class, IMessage
        {
            if (IsPromoted && PromotedAccessors.IsPromoted(key[0]))
            {
                // Types whose reads are not yet served from their rows take the separate
                // promoted-read path and skip the typed transaction below.
                if (!_ReadsFromItsRows(key[0]))
                    return _TryGetPromoted(traceid, key, out msg);

                var tx = _TypedTx;

                // With no typed transaction open, the promoted read reports not-found rather than
                // falling back to the kv, where those rows do not exist.
                if (tx == null)
                {
                    msg = null;
                    return false;
                }

                _RequireRowsRead(key[0]);
                // The merged read gets the type byte and the key tail separately, so the type byte
                // is not part of the id it looks up.
                return _TryGetMerged(traceid, tx, key[0], _KeyTail(key), out msg);
            }

            if (_TryGetValue(key, out Base.ByteBuffer? binary))
            {
                // The cast with as yields null when the stored message decodes to a type other
                // than T, so a record of the wrong type is reported as not found.
                msg = DecodeBinaryMessage(binary) as T;
                // The buffer returned by the kv read is released once decoded; the decoded message
                // does not depend on it afterward.
                binary.Release();
                if (_trace)
                    Debug.WriteTrace("[music/db] TryGetValue<{0}>({1}) => {2}", typeof(T), traceid, msg.GetType());
                return msg != null;
            }

            msg = null;
            if (_trace)
                Debug.WriteTrace("[music/db] TryGetValue<{0}>({1}) => NotFound (key={2})", typeof(T), traceid, Convert.ToHexStringLower(key));
            return false;
        }

        /// <summary>
        /// Stores the tag set of one track: as tag rows when tags are kept in tables, otherwise as a kv blob.
        /// </summary>
        public void PutTags(Sooid trackid, MultiDictionary<string, string> tags)
        {
            // The row is built the same way for both storage modes, so the mode only changes where
            // it is written.
            var row = TrackTags.FromMultiDictionary(tags, trackid);
            // TagsAreInTables must agree between writer and reader: TryGetTags uses the same flag
            // to choose rows or blob.
            if (TagsAreInTables) _PutTagRows(row);
            else _Put(KEY(LOCAL_TRACK_TAGS, trackid), row.ToStoredValue());
        }

        /// <summary>
        /// The one reader of a track's tag set, from the tag rows or from the kv blob.
        /// </summary>
        public bool TryGetTags(Sooid trackid, out MultiDictionary<string, string> tags)
        {
            if (TagsAreInTables)
            {
                bool found = _TryGetTagRows(trackid, out var row);
                // When no row is found, row is null and tags becomes null through the
                // null-conditional call; found is passed through unchanged.
                tags = row?.ToMultiDictionary();
                return found;
            }
            // The kv key is the tag-type constant plus the track id, the same key PutTags writes
            // in blob mode.
            if (!_TryGetValue(KEY(LOCAL_TRACK_TAGS, trackid), out Base.ByteBuffer? buffer)) { tags = null; return false; }
            // The finally block releases the buffer on success and on decode failure alike.
            try { tags = TrackTags.ReadMultiDictionary(buffer); return true; }
            catch (Exception ex)
            {
                // A blob that does not decode is reported and treated as missing.
                Debug.WriteWarning("[music/database] the tag blob of track {0} does not decode ({1})", trackid, ex.Message);
                // Callers see a corrupt blob exactly like an absent one: false with null tags.
                tags = null;
                return false;
            }
            finally { buffer.Release(); }
        }

        /// <summary>
        /// Unordered scan should be a little faster than Prefix scan.
        /// KEY is storage root id followed by file key - meaning this is grouped by storage root id, specifically.. no sooid decode needed
        /// We don't decode the keys but instead decode the message portion which we need anyway
        /// Together, this represents the fastest load to filekey keyspaces we know of.
        /// </summary>
        public IEnumerable<FileKeyData> LoadAllFileKeyRecords() => _LoadFileKeys(null);

        /// <summary>
        /// Keys under FILEKEY_DATA are laid out as type byte, backend guid and file-key Sooid; this
        /// walks them all, in no particular order.
        /// </summary>
        private IEnumerable<FileKeyData> _LoadAllFileKeyRecordsFromKv()
        {
            // This is an unordered scan over the whole file key prefix, and only values are
            // decoded, never keys.
            // The key holds the backend guid and then the file key, after the type byte.
            foreach (var pair in _LoadPrefixedByUnordered(KEY(FILEKEY_DATA)))
            {
                // Index 1 starts right after the type byte.
                var index = 1;
                // ReadGuid advances index past the guid, so the following ReadSooid starts at the
                // file key.
                var storagebackendid = BinaryHelper.ReadGuid(pair.Key, ref index);
                yield return new FileKeyData(pair.Value, storagebackendid, BinaryHelper.ReadSooid(pair.Key, ref index));
            }
        }

        /// <summary>
        /// The filekeys pinned to one storage backend.
        /// </summary>
        public IEnumerable<FileKeyData> Load(Guid storagebackendid)
            => _LoadFileKeys(storagebackendid);

        /// <summary>
        /// The prefix already includes the backend guid, so every key matched has that same guid.
        /// </summary>
        private IEnumerable<FileKeyData> _LoadFromKv(Guid storagebackendid)
        {
            var pair = _LoadPrefixed(KEY(FILEKEY_DATA, storagebackendid));

            while (pair.MoveNext(out var kvp))
            {
                var index = 1;
                // The guid is read only to move index past it; the argument is used as the backend
                // id because the prefix guarantees they are equal.
                BinaryHelper.ReadGuid(kvp.Key, ref index);
                yield return new FileKeyData(kvp.Value, storagebackendid, BinaryHelper.ReadSooid(kvp.Key, ref index));
            }
        }

        /// <summary>
        /// The filekeys behind one content signature: the kv prefix scan when the store is not indexed,
        /// otherwise the indexed lookup.
        /// </summary>
        public IEnumerable<FileKeyData> GetFileKeyData(SHA1Hash sig)
            => !IsIndexed ? _GetFileKeyDataFromKv(sig) : _GetFileKeyDataAtIndexed(sig);

        /// <summary>
        /// Signature entries have empty values, and all their information is in the key: type byte,
        /// SHA-1, backend guid, file key. Each entry is resolved through the filekey lookup, and an
        /// entry whose filekey record is gone is skipped silently.
        /// </summary>
        private IEnumerable<FileKeyData> _GetFileKeyDataFromKv(SHA1Hash sig)
        {
            var pair = _LoadPrefixed(KEY(SIGNATURE_FILEKEY, sig));

            while (pair.MoveNext(out var kvp))
            {
                var index = 1;
                // The hash is read only to advance index; the prefix already fixes it to sig.
                MusicBinaryHelper.ReadSHA1Hash(kvp.Key, ref index);
                var storagebackendid = BinaryHelper.ReadGuid(kvp.Key, ref index);
                var filekey = BinaryHelper.ReadSooid(kvp.Key, ref index);
                if (TryGetValue(storagebackendid, filekey, out FileKeyData data))
                    yield return data;
            }
        }

        /// <summary>
        /// The tracks behind one content signature.
        /// </summary>
        public IEnumerable<TrackLiteData> LoadTracks(SHA1Hash sig)
            => !IsIndexed ? _LoadTracksFromKv(sig) : _LoadTracksAtIndexed(sig);

        /// <summary>
        /// Uses the same signature entries as the filekey lookup, but resolves each one to a track
        /// through the filekey's ObjectId; entries whose track cannot be loaded are skipped.
        /// </summary>
        private IEnumerable<TrackLiteData> _LoadTracksFromKv(SHA1Hash sig)
        {
            var pair = _LoadPrefixed(KEY(SIGNATURE_FILEKEY, sig));
            while (pair.MoveNext(out var kvp))
            {
                var index = 1; // skip the 'f' prefix
                MusicBinaryHelper.ReadSHA1Hash(kvp.Key, ref index);
                var storagebackendid = BinaryHelper.ReadGuid(kvp.Key, ref index);
                if (TryGetValue(storagebackendid, BinaryHelper.ReadSooid(kvp.Key, ref index), out TrackLiteData track))
                    yield return track;
            }
        }

        /// <summary>
        /// The aux files behind one content signature.
        /// </summary>
        public IEnumerable<AuxFileLiteData> LoadAuxFiles(SHA1Hash sig)
        {
            // Only the kv signature entries are consulted here, with no indexed branch; an indexed
            // store does not write SIGNATURE_FILEKEY entries in PutTrack, so there this finds none
            // from that source.
            var pair = _LoadPrefixed(KEY(SIGNATURE_FILEKEY, sig));
            while (pair.MoveNext(out var kvp))
            {
                var index = 1;
                MusicBinaryHelper.ReadSHA1Hash(kvp.Key, ref index);
                var storagebackendid = BinaryHelper.ReadGuid(kvp.Key, ref index);
                var filekey = BinaryHelper.ReadSooid(kvp.Key, ref index);
                if (TryGetValue(storagebackendid, filekey, out AuxFileLiteData aux))
                    yield return aux;
            }
        }

        /// <summary>
        /// Returns true when the incoming album should replace the stored one. That is the case
        /// when none is stored, or when the new timestamp is set and either the stored one is null
        /// or the new one is strictly later. For example, stored 100 and new 100 gives false, and a
        /// null new timestamp always loses to a stored record. existing is set to the stored album
        /// whenever one is found.
        /// </summary>
        public bool BeginUpdate(Album newmetadata, out Album existing)
        {
            existing = null;
            // cache: true lets this comparison read go through the album cache.
            if (TryGetValue(newmetadata.AlbumId, out existing, cache: true))
            {
                if (newmetadata.Timestamp != null && (existing.Timestamp == null || newmetadata.Timestamp > existing.Timestamp))
                    return true;
            }
            else
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same rule as the album overload: a missing stored performer, or a strictly newer
        /// non-null timestamp, means the update should proceed.
        /// </summary>
        public bool BeginUpdate(Performer newmetadata, out Performer existing)
        {
            existing = null;
            if (TryGetValue(newmetadata.PerformerId, out existing, cache: true))
            {
                if (newmetadata.Timestamp != null && (existing.Timestamp == null || newmetadata.Timestamp > existing.Timestamp))
                    return true;
            }
            else
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Two-step lookup: the filekey record supplies ObjectId, which is then used as the id of
        /// the aux file.
        /// </summary>
        public bool TryGetValue(Guid storagebackendid, Sooid filekey, out AuxFileLiteData data)
        {
            if (_TryGetFileKey(storagebackendid, filekey, out var fkdata))
                return TryGetValue(fkdata.ObjectId, out data);
            data = null;
            return false;
        }

        /// <summary>
        /// Same two-step resolution as the aux-file overload, but the ObjectId is loaded as a
        /// track.
        /// </summary>
        public bool TryGetValue(Guid storagebackendid, Sooid filekey, out TrackLiteData data)
        {
            if (_TryGetFileKey(storagebackendid, filekey, out var fkdata))
                return TryGetValue(fkdata.ObjectId, out data);
            data = null;
            return false;
        }

        public bool TryGetValue(Guid storagebackendid, Sooid filekey, out FileKeyData fkdata)
        {
            return _TryGetFileKey(storagebackendid, filekey, out fkdata);
        }

        /// <summary>
        /// Invalidation links are empty-valued keys of the form type byte, primary Sooid, dependent
        /// Sooid. This returns every dependent recorded under the given primary id, which the Put
        /// methods then regenerate when the primary changes.
        /// </summary>
        private List<Sooid> GetInvalidationList(Sooid sooid)
        {
            var list = new List<Sooid>();

            foreach (var kvp in _LoadPrefixedByUnordered(KEY(INVALIDATION_LINK, sooid)))
            {
                var index = 1;
                // The primary id is read only to advance index; the prefix already fixes it.
                BinaryHelper.ReadSooid(kvp.Key, ref index);
                var secondary = BinaryHelper.ReadSooid(kvp.Key, ref index);
                list.Add(secondary);
            }
            return list;
        }

        /// <summary>
        /// The same lowercasing is done in the genre TryGetValue, so writes and reads land on one
        /// key whatever the casing.
        /// </summary>
        public void PutGenre(MusicDb.GenreOverlay overlay)
        {
            // Name-keyed by the normalized form, so a differently-cased spelling still finds it.
            _Put(KEY(OVERLAY_GENRE, overlay.Genre.ToLowerInvariant()), overlay.ToByteBuffer());
        }

        /// <summary>
        /// Looks up a genre overlay by its case-insensitive name.
        /// </summary>
        public bool TryGetValue(string genre, out MusicDb.GenreOverlay overlay)
            => _TryGetValue(genre, KEY(OVERLAY_GENRE, genre.ToLowerInvariant()), out overlay);

        /// <summary>
        /// Every genre overlay that was written.
        /// </summary>
        public IEnumerable<MusicDb.GenreOverlay> LoadGenreOverlays()
        {
            // Each stored value is decoded into an overlay; keys are not decoded, because the
            // overlay carries its own genre.
            foreach (var kvp in _LoadPrefixedByUnordered(KEY(OVERLAY_GENRE)))
                yield return DecodeBinaryMessage<MusicDb.GenreOverlay>(kvp.Value);
        }

        /// <summary>
        /// Writes up to three layers of one track, which are the local record, the metadata and the
        /// overlay, and maintains the links and index entries derived from them. It then
        /// regenerates the load record of every track id affected and returns those ids. With
        /// nothing to write it returns an empty collection and touches nothing.
        /// </summary>
        public ICollection<Sooid> PutTrack(MusicDb.LocalTrack local = null, Eldelin.Msg.Metadata.Track metadata = null, MusicDb.TrackOverlay overlay = null, bool for_repair = false)
        {
            if (local == null && metadata == null && overlay == null)
                return Array.Empty<Sooid>();

            // See PutAlbum
            if (_trace) Debug.WriteTrace("PutTrack [local: {0}] [metadata: {1}] [overlay: {2}] local.AlbumId {3}", local == null ? "(none)" : local.TrackId.ToString(), metadata == null ? "(none)" : metadata.TrackId.ToString(), overlay == null ? "(none)" : overlay.TrackId.ToString(), local == null ? "(none)" : local.AlbumId.ToString());

            // A set, so a track reached by several paths, such as directly and through a metadata
            // link, is regenerated once.
            var changed = new HashSet<Sooid>();
            if (local != null)
            {
                // The timestamp is assigned on the caller's object before it is cached, so the
                // caller sees the stored value.
                local.Timestamp = Eldelin.Broker.TimestampUtil.Get();

                // Drop any stale index entries from the previous value of this key.
                MusicDb.LocalTrack oldlocal = null;
                // The previous local record is read before the cache put below overwrites it; the
                // diff against it drives every index update that follows.
                TryGetValue(local.TrackId, out oldlocal, cache: true);

                Sooid? oldmetadata = null, newmetadata = null;
                FileKeyData oldfilekey = null, newfilekey = null;
                SHA1Hash? newsig = null, oldsig = null;
                if (oldlocal != null)
                {
                    oldfilekey = new FileKeyData(oldlocal);
                    oldsig = SHA1Hash.Get(oldlocal.Signature);
                    oldmetadata = oldlocal.MetadataTrackId;
                }

                // Normalizing comes before the new filekey and signature are derived, so index
                // entries are built from the stored form.
                _NormalizeForStore(local);
                _trackcache.Put(local.TrackId, local);

                newfilekey = new FileKeyData(local);
                newsig = SHA1Hash.Get(local.Signature);
                newmetadata = local.MetadataTrackId;

                // Moves the track's invalidation link when its metadata id changes. For example, A
                // to B deletes (A, track) and puts (B, track), so a later metadata write for B
                // regenerates this track. Null to null, or an unchanged id, writes nothing.
                if (oldmetadata != newmetadata)
                {
                    if (oldmetadata.HasValue)
                        _Delete(KEY(INVALIDATION_LINK, oldmetadata.Value, local.TrackId));
                    if (newmetadata.HasValue)
                        _Put(KEY(INVALIDATION_LINK, newmetadata.Value, local.TrackId), ByteBuffer.Empty);
                }

                // Filekey and signature entries are rewritten only if either changed; a track with
                // no previous record always gets them, because oldfilekey is null.
                if (!FileKeyData.Equals(oldfilekey, newfilekey) || oldsig != newsig)
                {
                    if (oldlocal != null)
                    {
                        // The signature entry exists only in stores without the index, so it is
                        // deleted only there.
                        if (!IsIndexed && oldsig != null)
                            _Delete(KEY(SIGNATURE_FILEKEY, oldsig.Value, oldlocal.StorageBackendId, oldlocal.FileKey));
                        // The old entries are removed before the new ones are put. If old and new
                        // share a backend and file key, the put comes last and the new entry
                        // survives.
                        _DeleteFileKey(oldlocal.StorageBackendId, oldlocal.FileKey);
                    }

                    _PutFileKey(newfilekey);
                    // Without the index, the signature entry is the path back to a file by its fingerprint.
                    if (!IsIndexed && newsig != null)
                        _Put(KEY(SIGNATURE_FILEKEY, newsig.Value, local.StorageBackendId, local.FileKey), ByteBuffer.Empty);
                }

                changed.Add(local.TrackId);
            }
            // New metadata changes no link itself; it marks every track that links to this
            // metadata id for regeneration.
            if (metadata != null)
            {
                _NormalizeForStore(metadata);
                _trackcache.Put(metadata.TrackId, metadata);

                foreach (var id in GetInvalidationList(metadata.TrackId)) changed.Add(id);
            }
            // An overlay is applied only when a local track with that id exists; for any other id
            // it is not cached and nothing is regenerated.
            if (overlay != null)
            {
                MusicDb.LocalTrack oldtrack = null;
                if (TryGetValue(overlay.TrackId, out oldtrack, cache: true))
                {
                    _trackcache.Put(overlay.TrackId, overlay);

                    changed.Add(overlay.TrackId);

                    if (oldtrack.MetadataTrackId != null)
                    {
                        // The base metadata link is dropped when the overlay supplies its own
                        // metadata id or clears the base one. When the overlay leaves the base id
                        // in force, the link stays.
                        if (overlay.MetadataTrackId != null || overlay.ClearBaseMetadataTrackId == true)
                        {
                            _Delete(KEY(INVALIDATION_LINK, oldtrack.MetadataTrackId.Value, overlay.TrackId));
                        }
                    }
                    // The overlay's own metadata id gets a link to this track, so metadata written
                    // under that id regenerates it.
                    if (overlay.MetadataTrackId != null)
                    {
                        _Put(KEY(INVALIDATION_LINK, overlay.MetadataTrackId.Value, overlay.TrackId), ByteBuffer.Empty);
                    }
                }
            }

            foreach (var id in changed)
            {
                if (_trace) Debug.WriteTrace("[music/db] regenerating track {0}", id);

                TrackData track;
                // In repair mode, only ids that still have a local track are regenerated;
                // otherwise every changed id is.
                if (for_repair == false || TryGetValue(id, out MusicDb.LocalTrack _, cache: true))
                {
                    track = _GenerateTrack(TinySooid.Get(id), true);
    
                    // A null result from the generator writes no load record and leaves the
                    // album-track entries untouched.
                    if (track != null)
                    {
                        long? olda = null;
                        long? nova = null;

                        // Without the index, the previous album membership is read from the stored track.
                        if (!IsIndexed && TryGetValue(track.TrackId, out TrackLiteData old) && old.AlbumId != 0)
                        {
                            olda = old.AlbumId;
                        }

                        var buffer = track.ToByteBuffer();
                        // Overwrites the derived load record under the track id; the buffer is
                        // released after the put.
                        _Put(KEY(LOAD_TRACK, track.TrackId), buffer);
                        buffer.Release();

                        // A deleted track gets no album membership, so deleting it removes its
                        // album-track entry on the next step.
                        if (track.AlbumId != 0 && track.IsDeleted == false)
                        {
                            nova = track.AlbumId;
                        }

                        // Moves the album-track entry when the membership changed. For example,
                        // old 5 and new null deletes (5, track); null to 7 puts (7, track).
                        if (!IsIndexed && olda != nova)
                        {
                            if (olda != null)
                            {
                                _Delete(KEY(ALBUM_TRACK, olda.Value, track.TrackId));
                            }
                            if (nova != null)
                            {
                                _Put(KEY(ALBUM_TRACK, nova.Value, track.TrackId), ByteBuffer.Empty);
                            }
                        }
                    }
                }
            }
            // The returned ids are the tracks whose load records were considered for regeneration,
            // including those skipped in repair mode.
            return changed;
        }

        /// <summary>
        /// Album counterpart of PutTrack, with the same layering and link handling. An album
        /// overlay is applied even when no local album exists, and no album-track entries are
        /// maintained here.
        /// </summary>
        public ICollection<Sooid> PutAlbum(MusicDb.LocalAlbum local = null, Album metadata = null, MusicDb.AlbumOverlay overlay = null)
        {
            if (local == null && metadata == null && overlay == null)
                return Array.Empty<Sooid>();  

            if (local != null)
            {
                // As in PutTrack, the timestamp is written into the caller's object before
                // caching.
                local.Timestamp = Eldelin.Broker.TimestampUtil.Get();
            }

            if (_trace) Debug.WriteTrace("[music/db] PutAlbum [local: {0}] [metadata: {1}] [overlay: {2}]", local == null ? "(none)" : local.AlbumId.ToString(), metadata == null ? "(none)" : metadata.AlbumId.ToString(), overlay == null ? "(none)" : overlay.AlbumId.ToString());

            var changed = new HashSet<Sooid>();

            Sooid? newrefer = null;
            Sooid? oldrefer = null;

            if (local != null)
            {
                MusicDb.LocalAlbum oldlocal = null;
                // The old local is read before the cache put so its metadata id can be compared
                // with the new one.
                TryGetValue(local.AlbumId, out oldlocal, cache: true);
                if (oldlocal != null)
                {
                    oldrefer = oldlocal.MetadataAlbumId;
                }

                _albumcache.Put(local.AlbumId, local);
                changed.Add(local.AlbumId);

                newrefer = local.MetadataAlbumId;

                // Same link move as for tracks. For example, changing the metadata album from A to
                // null deletes (A, album) and adds nothing.
                if (oldrefer != newrefer)
                {
                    if (oldrefer != null)
                        _Delete(KEY(INVALIDATION_LINK, oldrefer.Value, local.AlbumId));
                    if (newrefer != null)
                        _Put(KEY(INVALIDATION_LINK, newrefer.Value, local.AlbumId), ByteBuffer.Empty);
                }
            }
            if (metadata != null)
            {
                _albumcache.Put(metadata.AlbumId, metadata);

                // New album metadata marks each album linked to its id; the metadata id itself is
                // not added.
                foreach (var id in GetInvalidationList(metadata.AlbumId)) changed.Add(id);
            }
            if (overlay != null)
            {
                MusicDb.LocalAlbum oldalbum = null;
                TryGetValue(overlay.AlbumId, out oldalbum, cache: true);

                _albumcache.Put(overlay.AlbumId, overlay);
                changed.Add(overlay.AlbumId);

                // oldalbum may be null here, because no local album is required for an overlay;
                // the null-conditional then skips the delete.
                if (oldalbum?.MetadataAlbumId != null)
                {
                    if (overlay.MetadataAlbumId != null || overlay.ClearBaseMetadataAlbumId == true)
                    {
                        _Delete(KEY(INVALIDATION_LINK, oldalbum.MetadataAlbumId.Value, overlay.AlbumId));
                    }
                }
                if (overlay.MetadataAlbumId != null)
                {
                    _Put(KEY(INVALIDATION_LINK, overlay.MetadataAlbumId.Value, overlay.AlbumId), ByteBuffer.Empty);
                }
            }

            foreach (var id in changed)
            {
                if (_trace) Debug.WriteTrace("[music/db] regenerating album {0}", id);

                // Every changed id is regenerated and written without a null check on the result;
                // the second argument differs from the track case.
                var album = _GenerateAlbum(TinySooid.Get(id), false);

                var buffer = album.ToByteBuffer();
                _Put(KEY(LOAD_ALBUM, album.AlbumId), buffer);
                buffer.Release();
            }
            return changed;
        }

        /// <summary>
        /// The exact-text ids always include the name, plus the last-first name when set, each
        /// mapped through the default merge key and then to a TinySooid. If both give the same key,
        /// the list holds the id twice; the Except calls in PutPerformer return distinct values, so
        /// duplicates do not cause double writes.
        /// </summary>
        private List<long> _GetExactTextPerformerIds(Performer perf)
        {
            var pids = new List<long>();

            // need to pass through default mergekey stage since performer names can't be changed at the persistent level
            // We always include our name & lastfirstname reversed, because exact text mappings are essentially
            //  extra "also known as"s which have been usermade but inheritable
            pids.Add(TinySooid.Get(new Sooid(SooidType.BrokerPerformer, KeyNameHelper.DefaultMergeKey(perf.Name))));
            if (perf.LastFirstName != null)
                pids.Add(TinySooid.Get(new Sooid(SooidType.BrokerPerformer, KeyNameHelper.DefaultMergeKey(perf.LastFirstName))));
            return pids;
        }

        /// <summary>
        /// The HashSet removes also-known-as names that collapse to the same merge key before they
        /// are turned into ids.
        /// </summary>
        private List<long> _GetInexactTextPerformerIds(Performer perf)
        {
            var pids = new HashSet<string>();

            // need to pass through default mergekey stage since performer names can't be changed at the persistent level
            pids.AddAll(perf.AlsoKnownAs.Select((x) => KeyNameHelper.DefaultMergeKey(x)));
            return pids.Select((x) => TinySooid.Get(new Sooid(SooidType.BrokerPerformer, x))).ToList();
        }

        /// <summary>
        /// Writes the performer's layers and updates the invalidation links and the implicit and
        /// explicit name mappings. It collects in the result the mappings added and removed and
        /// every performer id whose load record it regenerates. With nothing to write it returns an
        /// empty result.
        /// </summary>
        public PutPerformerResult PutPerformer(MusicDb.LocalPerformer local = null, Performer metadata = null, MusicDb.PerformerOverlay overlay = null, bool force_mappings = false)
        {
            var result = new PutPerformerResult();
            if (local == null && metadata == null && overlay == null)
                return result;

            // See PutAlbum
            if (_trace) Debug.WriteTrace("[music/db] PutPerformer [local: {0}] [metadata: {1}] [overlay: {2}]", local == null ? "(none)" : local.PerformerId.ToString(), metadata == null ? "(none)" : metadata.PerformerId.ToString(), overlay == null ? "(none)" : overlay.PerformerId.ToString());

            if (local != null)
            {
                local.Timestamp = Eldelin.Broker.TimestampUtil.Get();

                // The local record is cached and marked for regeneration; it changes no link or
                // mapping.
                _performercache.Put(local.PerformerId, local);

                result.InvalidatedPerformerIds.Add(local.PerformerId);
            }

            // Empty defaults let the Except diffs below run unchanged when there is no previous
            // metadata.
            IList<Sooid> oldsourceperformerids = Array.Empty<Sooid>();
            IList<Sooid> newsourceperformerids = Array.Empty<Sooid>();

            IList<long> oldexacttextids = Array.Empty<long>();
            IList<long> newexacttextids = Array.Empty<long>();
            IList<long> oldinexacttextids = Array.Empty<long>();
            IList<long> newinexacttextids = Array.Empty<long>();

            if (metadata != null)
            {
                Performer oldmetadata = null;
                TryGetValue(metadata.PerformerId, out oldmetadata, cache: true);

                if (oldmetadata != null)
                {
                    // The previous source performer ids and text mappings are captured before the
                    // cache put below replaces the metadata.
                    oldsourceperformerids = oldmetadata.SourcePerformerIds;   

                    oldinexacttextids = _GetInexactTextPerformerIds(oldmetadata);

                    oldexacttextids = _GetExactTextPerformerIds(oldmetadata);

                    // With force_mappings the old sets are emptied, so every current mapping is
                    // re-put and recorded as added, and none are removed. These are Lists returned
                    // by the helpers, so Clear works on them.
                    if (force_mappings)
                        oldinexacttextids.Clear();

                    if (force_mappings)
                        oldexacttextids.Clear();
                }

                _performercache.Put(metadata.PerformerId, metadata);

                newsourceperformerids = metadata.SourcePerformerIds;

                newinexacttextids = _GetInexactTextPerformerIds(metadata);

                newexacttextids = _GetExactTextPerformerIds(metadata);

                // Source performers removed from the metadata lose their invalidation link to it;
                // newly listed sources gain one. A performer listed as its own source is skipped
                // both ways.
                foreach (var sourceperformerid in oldsourceperformerids.Except(newsourceperformerids))
                {
                    if (sourceperformerid == metadata.PerformerId) continue;
                    _Delete(KEY(INVALIDATION_LINK, sourceperformerid, metadata.PerformerId));
                }
                foreach (var sourceperformerid in newsourceperformerids.Except(oldsourceperformerids))
                {
                    if (sourceperformerid == metadata.PerformerId) continue;
                    _Put(KEY(INVALIDATION_LINK, sourceperformerid, metadata.PerformerId), ByteBuffer.Empty);
                }

                // The target's TinySooid is computed on first use only, and only when some mapping
                // actually changes.
                long? merge_sooid = null;

                // A mapping key holds the text id, the target performer and the mapping type. For
                // example, also-known-as names going from {x, y} to {y, z} delete and report the
                // mapping for x and put and report the one for z, while y is untouched.
                foreach (var aka in oldinexacttextids.Except(newinexacttextids))
                {
                    if (merge_sooid == null) merge_sooid = TinySooid.Get(metadata.PerformerId);
                    _Delete(KEY(PERFORMER_MAPPING, aka, merge_sooid.Value, PerformerMappingType.ImplicitInexact));
                    result.MappingsRemoved.Add(new PerformerMapping(aka, merge_sooid.Value, PerformerMappingType.ImplicitInexact));
                    
                }
                foreach (var aka in newinexacttextids.Except(oldinexacttextids))
                {
                    if (merge_sooid == null) merge_sooid = TinySooid.Get(metadata.PerformerId);
                    _Put(KEY(PERFORMER_MAPPING, aka, merge_sooid.Value, PerformerMappingType.ImplicitInexact), ByteBuffer.Empty);
                    result.MappingsAdded.Add(new PerformerMapping(aka, merge_sooid.Value, PerformerMappingType.ImplicitInexact));
                }

                // Exact-text mappings are diffed the same way, but under the ImplicitExact type,
                // so they never collide with inexact ones for the same text id.
                foreach (var aka in oldexacttextids.Except(newexacttextids))
                {
                    if (merge_sooid == null) merge_sooid = TinySooid.Get(metadata.PerformerId);
                    _Delete(KEY(PERFORMER_MAPPING, aka, merge_sooid.Value, PerformerMappingType.ImplicitExact));
                    result.MappingsRemoved.Add(new PerformerMapping(aka, merge_sooid.Value, PerformerMappingType.ImplicitExact));
                }
                foreach (var aka in newexacttextids.Except(oldexacttextids))
                {
                    if (merge_sooid == null) merge_sooid = TinySooid.Get(metadata.PerformerId);
                    _Put(KEY(PERFORMER_MAPPING, aka, merge_sooid.Value, PerformerMappingType.ImplicitExact), ByteBuffer.Empty);
                    result.MappingsAdded.Add(new PerformerMapping(aka, merge_sooid.Value, PerformerMappingType.ImplicitExact));
                }

                result.InvalidatedPerformerIds.Add(metadata.PerformerId);
            }

            if (overlay != null)
            {
                MusicDb.PerformerOverlay oldoverlay = null;
                // The stored overlay is read before the cache put so its explicit mapping can be
                // compared with the new one.
                TryGetValue(overlay.PerformerId, out oldoverlay, cache: true);

                Sooid? old_pmapping = null;
                Sooid? new_pmapping = null;

                if (oldoverlay != null)
                {
                    old_pmapping = oldoverlay.PerformerMapping;
                }
                new_pmapping = overlay.PerformerMapping;

                _performercache.Put(overlay.PerformerId, overlay);

                // Performers linked to this one as a source are regenerated as well.
                foreach (var id in GetInvalidationList(overlay.PerformerId))
                    result.InvalidatedPerformerIds.Add(id);

                result.InvalidatedPerformerIds.Add(overlay.PerformerId);

                // The explicit mapping is rewritten when its target changes, or always under
                // force_mappings. With force and an unchanged target, the delete runs before the
                // put, so the entry ends up present.
                if (old_pmapping != new_pmapping || force_mappings)
                {
                    if (old_pmapping.HasValue)
                    {
                        var from = TinySooid.Get(overlay.PerformerId);
                        var targetter = TinySooid.Get(old_pmapping.Value);
                        _Delete(KEY(PERFORMER_MAPPING, from, targetter, PerformerMappingType.Explicit));

                        result.MappingsRemoved.Add(new PerformerMapping(from, targetter, PerformerMappingType.Explicit));
                        // Both the old and new targets are regenerated, so each reflects the
                        // mapping it lost or gained.
                        result.InvalidatedPerformerIds.Add(old_pmapping.Value);
                    }
                    if (new_pmapping.HasValue)
                    { 
                        var from = TinySooid.Get(overlay.PerformerId);
                        var targetter = TinySooid.Get(new_pmapping.Value);

                        _Put(KEY(PERFORMER_MAPPING, from, targetter, PerformerMappingType.Explicit), ByteBuffer.Empty);
                        result.MappingsAdded.Add(new PerformerMapping(from, targetter, PerformerMappingType.Explicit));
                        result.InvalidatedPerformerIds.Add(new_pmapping.Value);
                    }
                }
            }

            // Every collected id is regenerated and written without a null check, including ids
            // that only appear as sources or mapping targets.
            foreach (var id in result.InvalidatedPerformerIds)
            {
                if (_trace) Debug.WriteTrace("[music/db] regenerating performer {0}", id);

                PerformerData performer = _GeneratePerformer(TinySooid.Get(id), true);

                var buffer = performer.ToByteBuffer();
                _Put(KEY(LOAD_PERFORMER, performer.PerformerId), buffer);
                buffer.Release();
            }

            return result;
        }

        /// <summary>
        /// Every track that belongs to this album: the kv scan when the store is not indexed, otherwise the
        /// indexed rows.
        /// </summary>
        public IEnumerable<long> GetTrackIdsByAlbumId(long albumid)
            => !IsIndexed ? _GetTrackIdsByAlbumIdFromKv(albumid) : _LiveTrackIdsForAlbum(albumid);

        /// <summary>
        /// Album-track keys are type byte, album id as a long, and track id as a long; the track id
        /// is the second long.
        /// </summary>
        private IEnumerable<long> _GetTrackIdsByAlbumIdFromKv(long albumid)
        {
            var pair = _LoadPrefixed(KEY(ALBUM_TRACK, albumid));
            while (pair.MoveNext(out var kvp))
            {
                var index = 1; //Skip the 'o'
                BinaryHelper.ReadLong(kvp.Key, ref index); //Skip over the albumid
                yield return BinaryHelper.ReadLong(kvp.Key, ref index);
            }
        }

        /// <summary>
        /// Work-mapping keys are type byte, work id and referenced id; the final byte holds the
        /// flag. For example, a key ending in 1 yields true and one ending in 0 yields false.
        /// </summary>
        public IEnumerable<WorkMapping> GetWorkMappings(long workid)
        {
            var pair = _LoadPrefixed(KEY(WORK_MAPPING, workid));
            while (pair.MoveNext(out var kvp))
            {
                var index = 1;
                BinaryHelper.ReadLong(kvp.Key, ref index); //Skip over the workid
                var refid = BinaryHelper.ReadLong(kvp.Key, ref index);
                // The explicit flag is stored in the last byte of the key, after both ids.
                var type = kvp.Key[^1] != 0;
                yield return new WorkMapping(workid, refid, type);
            }
        }

        public IEnumerable<WorkMapping> LoadAllWorkMappings()
        {
            // Same key layout as GetWorkMappings, but over the whole prefix, so the work id is
            // read from each key instead of given.
            var pair = _LoadPrefixed(KEY(WORK_MAPPING));
            while (pair.MoveNext(out var kvp))
            {
                var index = 1;
                var workid = BinaryHelper.ReadLong(kvp.Key, ref index);
                var refid = BinaryHelper.ReadLong(kvp.Key, ref index);
                var type = kvp.Key[^1] != 0;
                yield return new WorkMapping(workid, refid, type);
            }
        }

        /// <summary>
        /// Scans every performer mapping and keeps those whose first id, the source, equals
        /// performerid, so the cost grows with the total mapping count. Mappings that target this
        /// performer are not returned.
        /// </summary>
        public IEnumerable<PerformerMapping> GetPerformerMappings(long performerid)
        {
            var pair = _LoadPrefixed(KEY(PERFORMER_MAPPING));
            while (pair.MoveNext(out var kvp))
            {
                var index = 1; //read entry prefix
                var refid = BinaryHelper.ReadLong(kvp.Key, ref index);
                if (refid != performerid) continue;

                var targetter = BinaryHelper.ReadLong(kvp.Key, ref index);

                // The last key byte is cast straight to the mapping type, matching how the Put
                // methods append the type after both ids.
                var type = (PerformerMappingType)kvp.Key[^1];
                yield return new PerformerMapping(refid, targetter, type);
            }
        }

        public IEnumerable<PerformerMapping> LoadAllPerformerMappings()
        {
            var pair = _LoadPrefixed(KEY(PERFORMER_MAPPING));
            while (pair.MoveNext(out var kvp))
            {
                var index = 1;
                var refid = BinaryHelper.ReadLong(kvp.Key, ref index);
                var targetter = BinaryHelper.ReadLong(kvp.Key, ref index);
                var type = (PerformerMappingType)kvp.Key[^1];
                yield return new PerformerMapping(refid, targetter, type);
            }
        }

        /// <summary>
        /// Yields one work id per key under this merge key, read as a Sooid starting at offset 2 of
        /// the key.
        /// </summary>
        public IEnumerable<Sooid> GetWorkIdsByMergeKey(string mergekey)
        {
            var pair = _LoadPrefixed(KEY(WORK_BY_MERGEKEY, mergekey));
            while (pair.MoveNext(out var kvp))
            {
                var index = 2;
                var workid = BinaryHelper.ReadSooid(kvp.Key, ref index);
                yield return workid;
            }
        }
    }
}
