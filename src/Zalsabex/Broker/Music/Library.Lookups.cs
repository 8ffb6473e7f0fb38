using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;
using Zalsabex.Storage;
using Eldelin;
using MetadataObjectType = Eldelin.Msg.Metadata.MetadataObjectType;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// Lookups the library's callers make by id: lites (a library object when the library has
    /// one, else the metadata cache's copy), the library ids of service/metadata ids, folders,
    /// locations, credits, skipped files and the metadata content hashes.
    /// </summary>
    public partial class Library
    {
        // a track lite for an id: the library track (by its own id, then by service id), else
        // the cached metadata lite (e.g. browse radio tracks); null when neither knows it.
        public TrackLite GetTrackLite(long trackid)
        {
            return (TrackLite)GetTrackById(trackid, true, true)
                ?? (TrackLite)GetTrackByServiceId(trackid, true)
                ?? _state.Metadata.GetCachedTrackLite(trackid);
        }

        // this library is the only broker's, so the broker id names no other source.
        public TrackLite GetTrackLite(Guid? brokerid, long trackid)
        {
            return GetTrackLite(trackid);
        }

        public AlbumLite GetAlbumLite(long albumid)
        {
            return (AlbumLite)GetAlbumById(albumid, true, true) ?? _state.Metadata.GetCachedAlbumLite(albumid);
        }

        public PerformerLite GetPerformerLite(long performerid)
        {
            return (PerformerLite)GetPerformerById(performerid, true, true) ?? _state.Metadata.GetCachedPerformerLite(performerid);
        }

        public WorkLite GetWorkLite(long workid)
        {
            return (WorkLite)GetWorkById(workid, true, true) ?? _state.Metadata.GetCachedWorkLite(workid);
        }

        // the library album that holds a service album id, if one with references does.
        public long? GetLibraryAlbumId(long albumid)
        {
            return GetAlbumByServiceId(albumid, true)?.AlbumId;
        }

        // as GetLibraryAlbumId, but an album that only shares the zalsabex album id counts too.
        public long? GetLibraryAlbumIdLoose(long albumid)
        {
            return GetLibraryAlbumId(albumid) ?? GetAlbumsByZalsabexAlbumId(albumid, true).FirstOrDefault()?.AlbumId;
        }

        // the library track that holds a service track id, if one with references does.
        public long? GetLibraryTrackId(long trackid)
        {
            return GetTrackByServiceId(trackid, true)?.TrackId;
        }

        // the album id of the track an id names, as GetTrackLite finds it.
        public long? GetAlbumIdForTrackId(Sooid trackid)
        {
            return GetTrackLite(TinySooid.Get(trackid))?.Album?.AlbumId;
        }

        // the library tracks for ids, null where the library has no track of that id.
        public IEnumerable<LibraryTrack> GetTracks(IEnumerable<long> trackids)
        {
            return trackids.Select(x => GetTrackById(x, true));
        }

        // the ids among these that name a track of the library.
        public IEnumerable<long> GetTrackIds(IEnumerable<long> ids)
        {
            return ids.Where(x => GetTrackById(x, true) != null).ToList();
        }

        // the performers whose name folds to the same filter key as this one.
        public IList<PerformerLite> GetPerformerByKeyNameRequest(string keyname)
        {
            var key = KeyNameHelper.DefaultFilterKey(keyname, literal: true);
            return Performers.Where(x => x.FilterKey == key).ToList<PerformerLite>();
        }

        // the path the track's file is shown under, as stored when it was imported.
        public string GetDisplayPath(LibraryTrack track)
        {
            return _db.TryGetValue(TinySooid.Get(track.TrackId), out MusicDb.LocalTrack local, true) ? local.UserVisiblePath : null;
        }

        public Api.Location GetLocation(Guid locationid)
        {
            return _state.Locations.Locations.FirstOrDefault(x => x.LocationId == locationid);
        }

        // the folder for a key, made (with its parents) when the library has none yet.
        public LibraryFolder GetFolder(FolderKey key)
        {
            if (!_folders.TryGetValue(key, out var folder))
            {
                folder = new LibraryFolder(_env, key);
                _folders[key] = folder;
            }
            return folder;
        }

        public bool TryGetFolder(FolderKey key, out LibraryFolder folder)
        {
            return _folders.TryGetValue(key, out folder);
        }

        public LibraryCreditRole GetCreditRole(string name, CreditType type)
        {
            return _GetOrCreate(_creditroles, name, x => new LibraryCreditRole(_env, x, type));
        }

        // a credit with its role and its performer as the library resolves them now; null when
        // the performer is unknown.
        public LibraryCredit? TryGetCredit(CreditData credit, bool quiet = false)
        {
            var performer = GetPerformerById(credit.PerformerId, quiet);
            var role = GetCreditRole(credit.Role, credit.Type);
            if (performer == null || role == null)
                return null;
            return new LibraryCredit(_env, role, credit.PerformerId, performer, credit.Type);
        }

        public LibraryCredit? TryGetCredit(LibraryCredit credit, bool quiet = false)
        {
            return TryGetCredit(new CreditData { PerformerId = credit.OriginalPerformerId, Role = credit.Role.Name, Type = credit.Type }, quiet);
        }

        // the files the storage backends skipped, each in its folder.
        public IEnumerable<SkippedFile> SkippedFiles { get { return _skippedfiles.Values; } }

        internal void NotifySkippedFile(MusicStorageBackend backend, MediaFile file)
        {
            var key = new SkippedFileKey(backend, file.Key);
            if (_skippedfiles.TryGetValue(key, out var old))
                old.Detach(_env);
            _skippedfiles[key] = new SkippedFile(_env, backend, file);
        }

        // a file once skipped and now extracted is no longer skipped.
        internal void NotifyExtractedFile(MusicStorageBackend backend, MediaFile file)
        {
            NotifySkippedFileDeleted(backend, file.Key);
        }

        // true when the file was a skipped one (and is now gone from the list).
        internal bool NotifySkippedFileDeleted(MusicStorageBackend backend, Sooid filekey)
        {
            var key = new SkippedFileKey(backend, filekey);
            if (!_skippedfiles.TryGetValue(key, out var old))
                return false;
            old.Detach(_env);
            _skippedfiles.Remove(key);
            return true;
        }

        // true when the stored metadata object is missing or its content hash differs.
        public bool NeedsUpdate(Sooid id, long? contenthash, MetadataObjectType? type)
        {
            long? stored;
            switch (type)
            {
                case MetadataObjectType.Track:
                    if (!_db.TryGetValue(id, out Eldelin.Msg.Metadata.Track track)) return true;
                    stored = track.ContentHash;
                    break;
                case MetadataObjectType.Album:
                    if (!_db.TryGetValue(id, out Eldelin.Msg.Metadata.Album album)) return true;
                    stored = album.ContentHash;
                    break;
                case MetadataObjectType.Performer:
                    if (!_db.TryGetValue(id, out Eldelin.Msg.Metadata.Performer performer)) return true;
                    stored = performer.ContentHash;
                    break;
                case MetadataObjectType.Work:
                    if (!_db.TryGetValue(id, out Eldelin.Msg.Metadata.Work work)) return true;
                    stored = work.ContentHash;
                    break;
                case MetadataObjectType.Performance:
                    if (!_db.TryGetValue(id, out Eldelin.Msg.Metadata.Performance performance)) return true;
                    stored = performance.ContentHash;
                    break;
                case MetadataObjectType.Lyrics:
                    if (!_db.TryGetValue(id, out Eldelin.Msg.Metadata.Lyrics lyrics)) return true;
                    stored = lyrics.ContentHash;
                    break;
                default:
                    return true;
            }
            return stored != contenthash;
        }
    }
}
