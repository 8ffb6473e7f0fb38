/*
 * Answers library queries and records per-profile ratings for a media library, each request
 * reporting through a result callback rather than a return value. Public entry points check their
 * reference arguments on the caller's thread and answer InvalidArgument at once, then queue the
 * real work with Post, whose lambda receives a client context. The posted work usually checks
 * EnsureLoaded, reads the in-memory library, and hands the answer back through clientcx.Post. Ids
 * whose source is a streaming service, and some lookups that come back NotFound, are passed to the
 * metadata service with its streaming context instead. Many overloads only fill in a default mode
 * or intent, or turn a base object into its id, before calling a fuller overload.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Broker.Music;
using Zalsabex.Broker.Remoting;
using Zalsabex.Concurrency;
using Zalsabex.Kv;
using System;
using Zalsabex.Storage;
using Zalsabex;
using Zalsabex.Broker;

using Utils = Zalsabex.Broker.Api.Utils;

namespace Zalsabex.Broker.Music
{
    public partial class LibraryApi : SharedObject<LibraryApi, MediaThread>, Zalsabex.Broker.Api.LocalLibrary, Zalsabex.Broker.Api.Library
    {
        /// <summary>
        /// Gathers the tracks to export for a mixed set of ids, where each id's type is read from
        /// the id itself. Track ids count only when the track is in the library and is local.
        /// Album, performer, performance and work ids are expanded into their playback tracks. Ids
        /// of any other type, and ids that resolve to nothing, are skipped without error.
        /// </summary>
        public void GetTrackExportInfo(IEnumerable<long> eids, ResultCallback<IList<TrackExportInfo>> cb_result) {
            // Copying the ids into a list at call time means the posted work no longer depends on
            // the caller's sequence, which may have changed by the time the work runs.
            var ids = eids.ToList();
            Post(clientcx => {
                // When EnsureLoaded returns false the posted work stops here and builds no answer
                // of its own.
                if (!EnsureLoaded(clientcx, cb_result))
                    return;
                var local_locs = new List<LibraryTrack>();
                var metadata_locs = new List<LibraryTrack>();
                foreach (var id in ids) {
                    var type = TinySooid.GetType(id);
                    if (Utils.IsTrackId(type)) {
                        var t = _library.GetTrackById(id, false, false);
                        if ((t != null) && t.IsLocal)
                            local_locs.Add(t);
                    } else if (Utils.IsAlbumId(type)) {
                        var a = _library.GetAlbumById(id, false, false);
                        if (a != null) {
                            metadata_locs.AddRange(LibraryUtils.GetPlaybackTracks(Sooid.Empty, new LibraryAlbum[] {a}));
                        }
                    } else if (Utils.IsPerformerId(type)) {
                        var p = _library.GetPerformerById(id, false, false);
                        if (p != null) {
                            // Performers use the variant of the expansion that requires main
                            // albums, unlike the album, performance and work branches.
                            metadata_locs.AddRange(LibraryUtils.GetPlaybackTracksRequireMainAlbums(Sooid.Empty, new LibraryPerformer[] {p}));
                        }
                    } else if (Utils.IsPerformanceId(type)) {
                        var p = _library.GetPerformanceById(id, false);
                        if (p != null) {
                            metadata_locs.AddRange(LibraryUtils.GetPlaybackTracks(Sooid.Empty, new LibraryPerformance[] {p}));
                        }
                    } else if (Utils.IsWorkId(type)) {
                        var w = _library.GetWorkById(id, false, false);
                        if (w != null) {
                            metadata_locs.AddRange(LibraryUtils.GetPlaybackTracks(Sooid.Empty, new LibraryWork[] {w}, true, false));
                        }
                    }
                }
                // Local tracks come first, followed by expanded tracks in id order. Concat does
                // not remove duplicates, so an album id and the id of one of its tracks can put
                // the same track in both lists.
                _FinishGetTrackExportInfo(clientcx, local_locs.Concat(metadata_locs), cb_result);
            });
        }

        /// <summary>
        /// Maps a stored file format to a file-name extension. Mp4 and Aac both give ".m4a", while
        /// a null format and any value not listed give ".unknown".
        /// </summary>
        private static string _FakeFileExtension(MusicDb.FileFormat? format) {
            if (format == null)
                return ".unknown";
            switch (format.Value) {
                case MusicDb.FileFormat.Flac:
                    return ".flac";
                case MusicDb.FileFormat.Mp4:
                case MusicDb.FileFormat.Aac:
                    return ".m4a";
                case MusicDb.FileFormat.Mp3:
                    return ".mp3";
                case MusicDb.FileFormat.Wav:
                    return ".wav";
                case MusicDb.FileFormat.Ogg:
                    return ".ogg";
                case MusicDb.FileFormat.Aiff:
                    return ".aiff";
                case MusicDb.FileFormat.Wma:
                    return ".wma";
                case MusicDb.FileFormat.Dsf:
                    return ".dsf";
                case MusicDb.FileFormat.Dff:
                    return ".dff";
                default:
                    return ".unknown";
            }
        }

        /// <summary>
        /// Builds the lyrics for one track. Local tracks combine the stored metadata lyrics with
        /// local lyrics text and a local LRC. Other tracks are fetched from the metadata service.
        /// An answer comes only after the library is loaded and lyrics are enabled in the config.
        /// </summary>
        public void GetLyrics(TrackBase trackbase, ResultCallback<Zalsabex.Broker.Api.Lyrics> cb_result) {
            if (trackbase == null) {
                cb_result.Invoke(new Result<Zalsabex.Broker.Api.Lyrics>(Status.InvalidArgument, "got null trackbase parameter in GetLyrics"));
                return;
            }
            Post(async clientcx => {
                if (!EnsureLoaded(clientcx, cb_result))
                    return;
                if (!_state.Config.LyricsSupported) {
                    clientcx.Post(() => cb_result.Invoke(Status.NotSupported));
                    return;
                }

                // For local tracks both the library track and its database entry must exist; if
                // either is missing the answer is NotFound.
                if (trackbase.Source == MediaSource.Local) {
                    var track = _library.GetTrackById(trackbase, false, false);
                    TrackData tdata;
                    if ((track == null) || !_library.Database.TryGetValue(trackbase.TrackId, out tdata)) {
                        clientcx.Post(() => cb_result.Invoke(Status.NotFound));
                        return;
                    }

                    Zalsabex.Broker.Api.Lyrics lyrics = null;
                    if (track.HasMetadataLyrics || track.HasMetadataLRC) {
                        // The stored lyrics id is read only when the track's flags say that its
                        // metadata carries lyrics or an LRC.
                        lyrics = _library.GetLyricsById(tdata.LyricsId.Value);
                    }
                    // Local text overwrites any text taken from the metadata lyrics. For example,
                    // a track with metadata lyrics and local lyrics keeps the metadata object but
                    // answers with the local text.
                    if (track.HasLocalLyrics) {
                        if (lyrics == null) {
                            lyrics = new Zalsabex.Broker.Api.Lyrics();
                        }
                        lyrics.Text = tdata.LocalLyrics;
                    }
                    // A local LRC is added only when the config supports LRC, and it replaces any
                    // LRC on the object built so far.
                    if (_state.Config.LRCLyricsSupported && track.HasLocalLRC) {
                        if (lyrics == null) {
                            lyrics = new Zalsabex.Broker.Api.Lyrics();
                        }
                        lyrics.LRC = tdata.LocalLRC;
                    }
                    // A null result here means none of the three sources applied, so the answer is
                    // NotFound rather than an empty Lyrics object.
                    if (lyrics != null) {
                        clientcx.Post(() => cb_result.Invoke(lyrics));
                    } else {
                        clientcx.Post(() => cb_result.Invoke(Status.NotFound));
                    }
                } else {
                    // Non-local tracks are looked up by the string form of the track id; this
                    // await is why the posted lambda is async.
                    var result = await _state.Metadata.Proxy.GetTrackLyrics(TinySooid.Get(trackbase.TrackId).ToString());
                    // A failed call and a successful call without lyrics both give NotFound.
                    if (result.IsSuccess && (result.Value.lyrics != null)) {
                        var lyrics = new LyricsData(result.Value.lyrics);
                        string author, publisher;
                        // Without an account the country code is null, and GetCopyright is still
                        // asked for the author and publisher.
                        var iso = _state.Accounts.Account == null ? null : _state.Accounts.Account.Country2ISO;
                        lyrics.GetCopyright(iso, out author, out publisher);

                        var ret = new Zalsabex.Broker.Api.Lyrics()
                        {
                            LyricsSooid = TinySooid.Get(lyrics.LyricsId),
                            Text = lyrics.Text,
                            LRC = _state.Config.LRCLyricsSupported ? lyrics.LRC : null,
                            Author = author,
                            Publisher = publisher,
                        };

                        clientcx.Post(() => cb_result.Invoke(ret));
                    } else {
                        clientcx.Post(() => cb_result.Invoke(Status.NotFound));
                    }
                }
            });
        }

        /// <summary>
        /// Lookup by artist, album and track names always answers NotSupported, synchronously and
        /// on the caller's thread.
        /// </summary>
        public void GetLyrics(string artist, string album, string track, ResultCallback<Zalsabex.Broker.Api.Lyrics> cb_result) {
            cb_result.Invoke(Status.NotSupported);
        }

        #region LibraryApi

        /// <summary>
        /// Uses the Full mode.
        /// </summary>
        public void GetAlbum(AlbumBase album, ResultCallback<Zalsabex.Broker.Api.Album> cb_result) {
            GetAlbum(album, GetAlbumMode.Full, cb_result);
        }

        public void GetAlbum(AlbumBase album, GetAlbumMode mode, ResultCallback<Zalsabex.Broker.Api.Album> cb_result) {
            if (album == null) {
                cb_result.Invoke(new Result<Zalsabex.Broker.Api.Album>(Status.InvalidArgument, "got null album parameter in GetAlbum"));
                return;
            }
            // The media source of the album id decides the route: service media go to the metadata
            // service on the posted work, and everything else goes to the id-based overload.
            if (album.AlbumId.GetSooidType().GetMediaSource().IsServiceMedia()) {
                Post(clientcx => {
                    _state.Metadata.GetAlbum(album.AlbumId, mode, _state.Metadata.StreamingContext,
                        result => clientcx.Post(() => cb_result.Invoke(result))
                    );
                });
            } else {
                GetAlbum(album.AlbumId, mode, cb_result);                
            }
        }

        /// <summary>
        /// Unlike GetAlbum, the key mapping happens on the posted work, and the mapped id, not the
        /// given one, chooses between the metadata service and the local path.
        /// </summary>
        public void GetAlbumForZalsabexMobile(AlbumBase album, GetAlbumMode mode, ResultCallback<Zalsabex.Broker.Api.Album> cb_result) {
            if (album == null) {
                cb_result.Invoke(new Result<Zalsabex.Broker.Api.Album>(Status.InvalidArgument, "got null album parameter in GetAlbumForZalsabexMobile"));
                return;
            }
            Post(clientcx => {
                var album_id = this._library.GetAlbumIdForZalsabexMobileKey(album.AlbumId);
                if (album_id.GetSooidType().GetMediaSource().IsServiceMedia()) {
                    _state.Metadata.GetAlbum(album_id, mode, _state.Metadata.StreamingContext,
                        result => clientcx.Post(() => cb_result.Invoke(result))
                    );
                } else {
                    // The local path calls the completion helper directly because this code is
                    // already running inside posted work.
                    this._CompleteGetAlbumOnMutator(clientcx, album_id, mode, cb_result);
                }
            });
        }

        public void GetPerformer(PerformerBase performer, ResultCallback<Zalsabex.Broker.Api.Performer> cb_result) {
            GetPerformer(performer, GetPerformerMode.Full, cb_result);
        }

        /// <summary>
        /// The library lookup runs first. Only a NotFound answer, and only when the streaming
        /// context has at least one collection, sends the request on to the metadata service with
        /// the caller's callback. Every other status, including failures, is passed through
        /// unchanged.
        /// </summary>
        public void GetPerformer(PerformerBase performer, GetPerformerMode mode, ResultCallback<Zalsabex.Broker.Api.Performer> cb_result) {
            if (performer == null) {
                cb_result.Invoke(new Result<Zalsabex.Broker.Api.Performer>(Status.InvalidArgument, "got null performer parameter in GetPerformer"));
                return;
            }
            GetPerformer(performer.PerformerId, mode, result => {
                    if ((result.Status == Status.NotFound) && (_state.Metadata.StreamingContext.Collections.Count > 0)) {
                        _state.Metadata.GetPerformer(performer.PerformerId, mode, _state.Metadata.StreamingContext, cb_result);
                    } else {
                        cb_result.Invoke(result);
                    }
                }
            );
        }

        public void GetWork(WorkBase work, ResultCallback<Zalsabex.Broker.Api.Work> cb_result) {
            GetWork(work, GetWorkMode.Full, cb_result);
        }

        public void GetWork(WorkBase work, GetWorkMode mode, ResultCallback<Zalsabex.Broker.Api.Work> cb_result) {
            if (work == null) {
                cb_result.Invoke(new Result<Zalsabex.Broker.Api.Work>(Status.InvalidArgument, "got null work parameter in GetWork"));
                return;
            }
            // Uses the same fallback rule as GetPerformer: NotFound plus at least one streaming
            // collection sends the work id to the metadata service.
            GetWork(work.WorkId, mode, result => {
                    if ((result.Status == Status.NotFound) && (_state.Metadata.StreamingContext.Collections.Count > 0)) {
                        _state.Metadata.GetWork(work.WorkId, mode, _state.Metadata.StreamingContext, cb_result);
                    } else {
                        cb_result.Invoke(result);
                    }
                }
            );
        }     

        /// <summary>
        /// Get the display path and the local path for the track.
        /// </summary>
        private void _GetPath(LibraryTrack track, Callback<string, string> cb_path) {
            // A track whose storage backend is unknown gets two null paths. Otherwise the display
            // path is requested first, the local path is requested from inside its callback, and
            // cb_path runs once, after both have arrived.
            var backend = _state.Storage.GetStorageBackendById(track.StorageBackendId);
		    if (backend == null) {
			    cb_path(null, null);
		    } else {
                backend.GetDisplayPathOrUrl(TinySooid.Get(track.FileKey), display_path => {
                    backend.GetLocalPath(TinySooid.Get(track.FileKey), local_path => {
                        cb_path(display_path, local_path);
                    });
                });
            }
        }

        /// <summary>
        /// These shorter overloads all use the Display intent.
        /// </summary>
        public void GetExtendedTrackInfo(IEnumerable<TrackBase> tracks, ResultCallback<IList<ExtendedTrackInfo>> cb_result) {
            GetExtendedTrackInfo(tracks, ExtendedTrackInfoIntent.Display, cb_result);
        }

        public void GetExtendedTrackInfo(IEnumerable<long> etrackids, ResultCallback<IList<ExtendedTrackInfo>> cb_result) {
            GetExtendedTrackInfo(etrackids, ExtendedTrackInfoIntent.Display, cb_result);
        }

        public void GetExtendedTrackInfo(long trackid, ResultCallback<ExtendedTrackInfo> cb_result) {
            GetExtendedTrackInfo(trackid, ExtendedTrackInfoIntent.Display, cb_result);
        }

        public void GetExtendedTrackInfo(TrackBase track, ResultCallback<ExtendedTrackInfo> cb_result) {
            GetExtendedTrackInfo(track, ExtendedTrackInfoIntent.Display, cb_result);
        }

        public void GetExtendedTrackInfo(TrackBase track, ExtendedTrackInfoIntent intent, ResultCallback<ExtendedTrackInfo> cb_result) {
            if (track == null) {
                cb_result.Invoke(new Result<ExtendedTrackInfo>(Status.InvalidArgument, "got null track parameter in GetExtendedTrackInfo"));
                return;
            }
            GetExtendedTrackInfo(track.TrackId, intent, cb_result);
        }

        public void GetExtendedTrackInfo(long trackid, ExtendedTrackInfoIntent intent, ResultCallback<ExtendedTrackInfo> cb_result) {
            GetExtendedTrack(trackid, intent, cb_result);
        }

        public void GetExtendedTrackInfo(IEnumerable<TrackBase> tracks, ExtendedTrackInfoIntent intent, ResultCallback<IList<ExtendedTrackInfo>> cb_result) {
            if (tracks == null) {
                cb_result.Invoke(new Result<IList<ExtendedTrackInfo>>(Status.InvalidArgument, "got null tracks parameter in GetExtendedTrackInfo"));
                return;
            }
            // Null entries in the list are dropped before their ids are taken, so the answer can
            // hold fewer entries than the list passed in.
            GetExtendedTrackInfo(SelectRefIds(tracks, x => x.TrackId).ToArray(), intent, cb_result);
        }

        /// <summary>
        /// The ids are copied to an array and the request is passed on through the LocalLibrary
        /// interface's GetExtendedTracks.
        /// </summary>
        public void GetExtendedTrackInfo(IEnumerable<long> etrackids, ExtendedTrackInfoIntent intent, ResultCallback<IList<ExtendedTrackInfo>> cb_result) {
            ((LocalLibrary)this).GetExtendedTracks(etrackids.ToArray(), intent, cb_result);
        }
        #endregion

        #region LocalLibrary

        public void GetAlbumTrackLites(AlbumBase albumid, ResultCallback<IList<Zalsabex.Broker.Api.TrackLite>> cb_result) {
            if (albumid == null) {
                cb_result.Invoke(new Result<IList<TrackLite>>(Status.InvalidArgument, "got null albumid parameter in GetAlbumTrackLites"));
                return;
            }
                Post(clientcx => {
                    if (!EnsureLoaded(clientcx, cb_result))
                        return;

                    // The album's tracks in order, hidden ones left out; an album the library lacks
                    // gives an empty list.
                    var album = _library.GetAlbumById(albumid.AlbumId);
                    // Each library track is converted by a cast to TrackLite.
                    IList<TrackLite> tracks = album == null ? new List<TrackLite>() : album.TracksInOrder.Where(x => !x.IsHidden).Select(x => (TrackLite)x).ToList();

                    // The list is built on the posted work and only handed to the callback through
                    // the client context.
                    clientcx.Post(() => cb_result(new Result<IList<TrackLite>>(tracks)));
                });
        }

        /// <summary>
        /// Same as GetAlbumTrackLites except that hidden tracks stay in the list; an album the
        /// library lacks still gives an empty list.
        /// </summary>
        public void GetAlbumTrackLitesIncludingHidden(AlbumBase albumid, ResultCallback<IList<Zalsabex.Broker.Api.TrackLite>> cb_result) {
            if (albumid == null) {
                cb_result.Invoke(new Result<IList<TrackLite>>(Status.InvalidArgument, "got null albumid parameter in GetAlbumTrackLitesIncludingHidden"));
                return;
            }
            Post(clientcx => {
                if (!EnsureLoaded(clientcx, cb_result))
                    return;

                // The album's tracks in order, hidden ones included.
                var album = _library.GetAlbumById(albumid.AlbumId);
                IList<TrackLite> tracks = album == null ? new List<TrackLite>() : album.TracksInOrder.Select(x => (TrackLite)x).ToList();

                clientcx.Post(() => cb_result(new Result<IList<TrackLite>>(tracks)));
            });
        }        

        /// <summary>
        /// This wrapper and the three that follow reject a null argument at once on the caller's
        /// thread and otherwise pass the contained id to the id-based overload.
        /// </summary>
        public void GetAlbumLite(AlbumBase albumid, ResultCallback<AlbumLite> cb_result) {
            if (albumid == null) {
                cb_result.Invoke(new Result<AlbumLite>(Status.InvalidArgument, "got null albumid parameter in GetAlbumLite"));
                return;
            }
            GetAlbumLite(albumid.AlbumId, cb_result);
        }

        public void GetTrackLite(TrackBase trackid, ResultCallback<TrackLite> cb_result) {
            if (trackid == null) {
                cb_result.Invoke(new Result<TrackLite>(Status.InvalidArgument, "got null trackid parameter in GetTrackLite"));
                return;
            }
            GetTrackLite(trackid.TrackId, cb_result);
        }

        public void GetPerformerLite(PerformerBase performerid, ResultCallback<PerformerLite> cb_result) {
            if (performerid == null) {
                cb_result.Invoke(new Result<PerformerLite>(Status.InvalidArgument, "got null performerid parameter in GetPerformerLite"));
                return;
            }
            GetPerformerLite(performerid.PerformerId, cb_result);
        }

        public void GetWorkLite(WorkBase workid, ResultCallback<WorkLite> cb_result) {
            if (workid == null) {
                cb_result.Invoke(new Result<WorkLite>(Status.InvalidArgument, "got null workid parameter in GetWorkLite"));
                return;
            }
            GetWorkLite(workid.WorkId, cb_result);
        }
        #endregion

        #region Batch accessors

        /// <summary>
        /// A lazy iterator: nothing is filtered until the result is enumerated, and each
        /// enumeration walks the source again. For example, [a, null, b] yields a and then b.
        /// </summary>
        internal static IEnumerable<T> SkipNullBatchElements<T>(IEnumerable<T> items) where T : class
        {
            foreach(var x in items)
            {
                if (x != null)
                    yield return x;
            }
        }

        /// <summary>
        /// Because nulls are removed first, getId is never called with a null element; the
        /// selection stays lazy like the filter.
        /// </summary>
        internal static IEnumerable<TId> SelectRefIds<TRef, TId>(IEnumerable<TRef> refs, Func<TRef, TId> getId) where TRef : class
        {
            return SkipNullBatchElements(refs).Select(getId);
        }

        public void GetAlbumLites(IEnumerable<AlbumBase> albumids, ResultCallback<IList<AlbumLite>> cb_result)
        {
            if (albumids == null) {
                cb_result.Invoke(new Result<IList<AlbumLite>>(Status.InvalidArgument, "got null albumids parameter in GetAlbumLites"));
                return;
            }
            // The filtered id sequence is lazy, so dropping nulls and reading ids happens only
            // when the id-based overload enumerates it.
            GetAlbumLites(SelectRefIds(albumids, x => x.AlbumId), cb_result);
        }

        /// <summary>
        /// Reports that GetGenreLites is available on this library.
        /// </summary>
        public bool SupportsGetGenreLites { get { return true; } }

        public void GetGenreLites(IEnumerable<string> genres, ResultCallback<IList<GenreLite>> cb_result)
        {
            // The genre sequence is neither null-checked nor copied here; it is enumerated only
            // when the posted work runs.
            Post(clientcx => this._GetGenreLites(genres, cb_result));
        }

        /// <summary>
        /// Runs inside posted work and calls the callback directly rather than through
        /// clientcx.Post, and it does not check EnsureLoaded.
        /// </summary>
        private void _GetGenreLites(IEnumerable<string> genres, ResultCallback<IList<GenreLite>> cb_result)
        {
            // Unknown genre names are left out of the answer.
            cb_result(new Result<IList<GenreLite>>(_library.GetGenreLites(genres).ToList()));
        }

        public void GetTrackLites(IEnumerable<TrackBase> trackids, ResultCallback<IList<TrackLite>> cb_result)
        {
            if (trackids == null) {
                cb_result.Invoke(new Result<IList<TrackLite>>(Status.InvalidArgument, "got null trackids parameter in GetTrackLites"));
                return;
            }
            GetTrackLites(SelectRefIds(trackids, x => x.TrackId), cb_result);
        }

        public void GetPerformerLites(IEnumerable<PerformerBase> performerids, ResultCallback<IList<PerformerLite>> cb_result)
        {
            if (performerids == null) {
                cb_result.Invoke(new Result<IList<PerformerLite>>(Status.InvalidArgument, "got null performerids parameter in GetPerformerLites"));
                return;
            }
            GetPerformerLites(SelectRefIds(performerids, x => x.PerformerId), cb_result);
        }

        public void GetWorkLites(IEnumerable<WorkBase> workids, ResultCallback<IList<WorkLite>> cb_result)
        {
            if (workids == null) {
                cb_result.Invoke(new Result<IList<WorkLite>>(Status.InvalidArgument, "got null workids parameter in GetWorkLites"));
                return;
            }
            GetWorkLites(SelectRefIds(workids, x => x.WorkId), cb_result);
        }
        #endregion

        #region GlobalMedia

        /// <summary>
        /// Maps the favorite and ban states one to one onto profile states, with None becoming
        /// Cleared. Any value outside the three listed throws ArgumentException.
        /// </summary>
        public static ProfileMediaState ConvertMediaState(FavoriteBanState state)
        {
            switch(state) {
                case FavoriteBanState.Favorite:
                    return ProfileMediaState.Favorite;
                case FavoriteBanState.Ban:
                    return ProfileMediaState.Banned;
                case FavoriteBanState.None:
                    return ProfileMediaState.Cleared;
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Records a favorite, ban or clear for a profile and marks the profile's taste summary as
        /// dirty before the write. A file signature is attached only when the media id is a track
        /// id, the track is in the library and the track has a signature; in every other case the
        /// signature is null. The record is timestamped with the current UTC time, stored in the
        /// profile database, and then announced with NotifyFavoriteBanDataChanged.
        /// </summary>
        private void _SetMediaState(Sooid profileid, long mediaid, ProfileMediaState state, long? libraryid, long? metadataid, long? contentid)
        {
            // Make sure the taste summary is dirty
            byte[] track_signature = null;
            _library.TasteSummary.DirtyProfile(profileid);
            if (mediaid.IsTrackId()) {
                var track = _library.GetTrackById(mediaid, false, false);
                if (track != null)
                    track_signature = track.Signature.HasValue ? track.Signature.Value.ToByteArray() : null;
            }
            var data = new ProfileFavoriteBanData(profileid.ToProfileGuid(), mediaid, state, RealTime.UtcNow)
            {
                    LibraryId = libraryid,
                    MetadataId = metadataid,
                    ContentId = contentid,
                    FileSignature = track_signature
            };
            _library.ProfileDb.Put(data);
            _library.NotifyFavoriteBanDataChanged(data, false);
        }

        /// <summary>
        /// Writes the rating without checking that the album exists or that the library is loaded,
        /// so callers must do those checks. A null rating is stored as a rating record like any
        /// other value, with the current UTC time, and is then announced.
        /// </summary>
        internal void SetProfileRating(Sooid profileid, AlbumBase album, int? rating)
        {
            var data = new ProfileRatingData(profileid.ToProfileGuid(), album.AlbumId, rating, RealTime.UtcNow);
            _library.ProfileDb.Put(data);
            _library.NotifyRatingDataChanged(data, false);
        }

        /// <summary>
        /// Rejects a null album on the caller's thread. After that it requires a loaded library and
        /// an album that the library knows; otherwise nothing is written and the answer is
        /// NotFound.
        /// </summary>
        public void SetProfileRating(Sooid profileid, AlbumBase album, int? rating, ResultCallback cb_result)
        {
            if (album == null) {
                cb_result.Invoke(new Result(Status.InvalidArgument, "got null album parameter in SetProfileRating"));
                return;
            }

            Post(clientcx => {
                if (!EnsureLoaded(clientcx, cb_result))
                    return;
                if (!(_library.GetAlbumById(album.AlbumId, false, false) != null)) {
                    clientcx.Post(() => cb_result.Invoke(Status.NotFound));
                    return;
                }
                // Success is posted back only after the write and its change notification have
                // been made.
                SetProfileRating(profileid, album, rating);
                clientcx.Post(() => cb_result.Invoke(Status.Success));
            });
        }

        #endregion

        /// <summary>
        /// Reports that global bans are supported by this library.
        /// </summary>
        public bool SupportsGlobalBans { get { return true ; } }
    }
}
