/*
 * Client-side facade over the broker's playlist library. It exposes playlist and folder lists,
 * falling back to empty lists when no library is present, and forwards create, rename, clone and
 * owner calls, turning their Result callbacks into a status string plus an optional Playlist. It
 * also owns one PlaylistServiceSyncStatus per streaming service: callers get a sync id from
 * InitSyncItem and report progress through UpdateSyncItem. Every recompute, like a broker change,
 * ends in _root.NotifyChanged(this).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;
using Base;

namespace Zalsabex.Client.Models
{
    public class Playlists
    {
        public Playlists(RootBase root)
        {
            // Each construction overwrites the static Instance, so the most recently built object
            // is the one exposed.
            Instance = this;
            _root = root;

            // A broker swap changes every list below, so it is reported as a change of this
            // object.
            _root.BrokerChanged += (a, b) => _root.NotifyChanged(this);

            _kkbox_sync = new PlaylistServiceSyncStatus("KKBOX");
            _tidal_sync = new PlaylistServiceSyncStatus("TIDAL");
            _qobuz_sync = new PlaylistServiceSyncStatus("Qobuz");

            // Any recompute of a service's sync status, including Reset, is forwarded as a change
            // of this object.
            _kkbox_sync.SyncComputed += (o) => { _root.NotifyChanged(this); };
            _tidal_sync.SyncComputed += (o) => { _root.NotifyChanged(this); };
            _qobuz_sync.SyncComputed += (o) => { _root.NotifyChanged(this); };
        }

        readonly RootBase _root;

        public DataList<Playlist> AllPlaylists
        {
            get {
                // A missing broker, library or playlists link yields the shared empty list rather
                // than null.
                return _root.Broker?.Library?.Playlists != null ? _root.Broker.Library.Playlists.AllPlaylists : EmptyDataList<Playlist>.Instance;
            }
        }

        public DataList<Playlist> LocalPlaylists
        {
            get {
                return _root.Broker?.Library?.Playlists != null ? _root.Broker.Library.Playlists.LocalPlaylists : EmptyDataList<Playlist>.Instance;
            }
        }

        public static Playlists Instance;

        PlaylistServiceSyncStatus _kkbox_sync;
        PlaylistServiceSyncStatus _tidal_sync;
        PlaylistServiceSyncStatus _qobuz_sync;

        public PlaylistServiceSyncStatus KKBoxSync { get { return _kkbox_sync; } }
        public PlaylistServiceSyncStatus TidalSync { get { return _tidal_sync; } }
        public PlaylistServiceSyncStatus QobuzSync { get { return _qobuz_sync; } }

        public DataList<PlaylistFolder> AllPlaylistFolders
        {
            get
            {
                // A null support flag, as when no broker is attached, counts as unsupported.
                if(_root.Broker?.Library?.Playlists?.SupportsPlaylistParameters != true)
                    return EmptyDataList<PlaylistFolder>.Instance;
                return _root.Broker?.Library?.Playlists != null ? _root.Broker.Library.Playlists.AllPlaylistFolders : EmptyDataList<PlaylistFolder>.Instance;
            }
        }

        public PlaylistFolder RootFolder
        {
            get
            {
                if (_root.Broker?.Library?.Playlists?.SupportsPlaylistParameters != true)
                    return null;
                return _root.Broker?.Library?.Playlists?.RootFolder;
            }
        }


        public void RenamePlaylist(Playlist pl, string name, bool? overwrite, Action<string> cb)
        {
            // The overload that takes overwrite is used only when playlist parameters are
            // unsupported and overwrite was given; otherwise overwrite is ignored. Unlike the
            // getters, these methods dereference Broker without null checks.
            if (!_root.Broker.Library.Playlists.SupportsPlaylistParameters && overwrite != null)
            {
                _root.Broker.Library.Playlists.Rename(pl, name, overwrite.Value, (Result result) =>
                {
                    if (cb != null)
                        cb.Invoke(result.Status);
                });
            }
            else
            {
                _root.Broker.Library.Playlists.Rename(pl, name, (Result result) =>
                {
                    if (cb != null)
                        cb.Invoke(result.Status);
                });
            }
        }

        public void SetPlaylistOwner(Playlist pl, Profile p, Action<string> cb)
        {
            // cb, when given, receives result.Status cast to string.
            _root.Broker.Library.Playlists.SetProfile(pl, p, (Result result) =>
            {
                if (cb != null)
                    cb.Invoke((string)result.Status);
            });
        }

        public Playlist GetById(Sooid id)
        {
            // Linear scan of AllPlaylists; returns null when nothing matches or no library is
            // present.
            return AllPlaylists.FirstOrDefault(x => x.PlaylistId == id);
        }

        public void ev_deleted(Playlist pl)
        {
            // The handler unsubscribes itself first, so each subscription fires at most once
            // before the change notification.
            pl.Deleted -= ev_deleted;
            _root.NotifyChanged(this);
        }



        public void CreatePlaylist(Profile profile, string name, bool overwrite, Sooid? playlistfolderid, Action<string,Playlist> cb)
        {
            // The parameter-based API is tried first, then the media-id API; if neither is
            // supported, nothing is created and cb is never called.
            if(_root.Broker.Library.Playlists.SupportsPlaylistParameters)
            {
                // playlistfolderid must have a value on this path; .Value on null throws, as does
                // a folder type that GetPlaylistTypeByFolderId does not list.
                var playlist_type = GetPlaylistTypeByFolderId(playlistfolderid.Value);
                
                var p=new PlaylistParameters
                {
                    Profile = profile,
                    Name = name,
                    Description = null,
                    PlaylistFolderId= playlistfolderid
                };
                _root.Broker.Library.Playlists.CreatePlaylistFromParameters(p, (Result<Playlist> result) =>
                {
                    if(cb==null)
                        return;
                    if (result.IsSuccess)
                        cb.Invoke(result.Status, result.Value);
                    else
                        cb.Invoke(result.Status, null);
                });
            }
            else if (_root.Broker.Library.Playlists.SupportsSmartPlaylistsV2)
            {
                // The id list is empty, so this path creates a playlist with no tracks.
                var media_ids = new List<long>();
                _root.Broker.Library.Playlists.CreatePlaylistFromMediaIds(profile, name, null, overwrite, media_ids, (Result<Playlist> result) =>
                {
                    if (cb == null)
                        return;
                    if (result.IsSuccess)
                        cb.Invoke(result.Status, result.Value);
                    else
                    {
                        // On Duplicate, the callback gets the first local playlist with the same
                        // name, which is null if none matches.
                        if (result.Status == Status.Duplicate)
                        {
                            cb.Invoke(result.Status, _root.Broker.Library.Playlists.LocalPlaylists.FirstOrDefault(x => x.Name == name));
                        }
                        else
                            cb.Invoke(result.Status, null);
                    }
                });
            }
        }

        public void CreateSmartPlaylist(Profile profile, string name, Sooid? playlistfolderid, AlbumQueryCriteria albumcriteria, TrackQueryCriteria trackcriteria, Action<string, Playlist> cb)
        {
            if (_root.Broker.Library.Playlists.SupportsSmartPlaylistsV2)
            {
                var p = new PlaylistParameters
                {
                    Profile = profile,
                    Name = name,
                    Description = null,
                    PlaylistFolderId = playlistfolderid,
                    AlbumCriteria = albumcriteria,
                    TrackCriteria = trackcriteria
                };

                _root.Broker.Library.Playlists.CreatePlaylistFromParameters(p, (Result<Playlist> result) =>
                {
                    if (cb == null)
                        return;
                    if (result.IsSuccess)
                        cb.Invoke(result.Status, result.Value);
                    else
                        cb.Invoke(result.Status, null);
                });
            }
            else
            {
                // Without smart playlist v2 support, cb gets NotSupported immediately and the
                // broker is never called.
                if (cb != null)
                    cb.Invoke(Base.Status.NotSupported, null);
            }
        }

        public void ClonePlaylistToLocal(Profile profile, bool overwrite, Playlist pl, Action<string,Playlist> cb)
        {
            // The copy takes pl.Name, and a Duplicate result is resolved by name to the existing
            // local playlist, as in CreatePlaylist.
            _root.Broker.Library.Playlists.CreatePlaylistFromPlaylist(profile, pl.Name, null, overwrite, pl, (Result<Playlist> result) =>
            {
                if (cb == null)
                    return;
                if (result.IsSuccess)
                    cb.Invoke(result.Status, result.Value);
                else
                {
                    if (result.Status == Status.Duplicate)
                    {
                        cb.Invoke(result.Status, _root.Broker.Library.Playlists.LocalPlaylists.FirstOrDefault(x => x.Name == pl.Name));
                    }
                    else
                        cb.Invoke(result.Status, null);
                }
            });
        }

        public void InitSyncItem(PlaylistType type, out Guid sync_id)
        {
            // A fresh id is always produced, even for types with no sync tracker, in which case
            // nothing is recorded.
            sync_id = Guid.NewGuid();
            var svc = GetSyncByPlaylistType(type);
            if (svc == null)
                return;
            // Registers the run as InProgress with zero counts until a result arrives.
            UpdateSyncItem(type, sync_id, SyncStatus.InProgress, null, null);
        }

        public void UpdateSyncItem(PlaylistType type, Guid sync_id, Result<PlaylistInsertionResult> result)
        {
            // A failed result is recorded as UnknownError with zero counts, which a tracker with
            // no retains drops in that same recompute.
            if (result.IsSuccess)
            {
                // The status is Success only when no tracks remain untranslated. A null Value
                // compares false here and its counts become 0, so it also reports Success. For
                // example, 12 total tracks with 3 untranslated stays InProgress.
                UpdateSyncItem(type, sync_id,
                               result.Value?.UntranslatedTrackCount > 0 ? SyncStatus.InProgress : SyncStatus.Success,
                               result.Value?.TotalTrackCount, 
                               result.Value?.UntranslatedTrackCount);
            }
            else
                UpdateSyncItem(type, sync_id, SyncStatus.UnknownError, null, null);
        }

        public void UpdateSyncItem(PlaylistType type, Guid sync_id, SyncStatus status, int? total_track_count, int? untranslated_track_count)
        {
            // Types without a tracker, such as Eldelin, are silently ignored.
            var svc = GetSyncByPlaylistType(type);
            if (svc == null)
                return;
            svc.Sync(sync_id, status, total_track_count, untranslated_track_count);
        }

        public IPlaylistServiceSyncStatus GetSyncByPlaylistType(PlaylistType type)
        {
            // Only the three streaming types map to a tracker; every other type returns null.
            switch (type)
            {
                case PlaylistType.Tidal:
                    return _tidal_sync;
                case PlaylistType.Qobuz:
                    return _qobuz_sync;
                case PlaylistType.KKBox:
                    return _kkbox_sync;
            }

            return null;
        }

        /// <summary>
        /// Returns null for an unknown folder id. Profile, custom and imported folders all
        /// count as local (Eldelin) playlists. A folder type not listed here throws.
        /// </summary>
        public PlaylistType? GetPlaylistTypeByFolderId(Sooid folder_id)
        {
            // Folders are searched on the broker directly rather than through AllPlaylistFolders,
            // so the SupportsPlaylistParameters gate does not apply here.
            var folder = _root.Broker.Library.Playlists.AllPlaylistFolders.FirstOrDefault(x => x.PlaylistFolderId == folder_id);
            if (folder == null)
                return null;
            switch (folder.FolderType)
            {
                case PlaylistFolderType.Tidal:
                    return PlaylistType.Tidal;
                case PlaylistFolderType.Qobuz:
                    return PlaylistType.Qobuz;
                case PlaylistFolderType.KKBox:
                    return PlaylistType.KKBox;
                case PlaylistFolderType.Profile:
                case PlaylistFolderType.Custom:
                case PlaylistFolderType.Imported:
                    return PlaylistType.Eldelin;
                default:
                    throw new Exception("Unknown playlist folder type");
            }
        }
    }
}
