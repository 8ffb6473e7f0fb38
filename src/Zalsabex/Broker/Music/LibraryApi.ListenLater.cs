/*
 * Records what a profile has recently opened and keeps each profile's listen-later marks for
 * tracks, albums and performers. ReportRecent posts its work, turns whichever entity or id it was
 * given into one Recent record with library, metadata and content ids, and stores it. The public
 * SetListenLaterState overloads check their input, post to the object's context, wait for
 * EnsureLoaded, and resolve each item through the library and then the metadata cache. They hand
 * the item to the internal overloads, which work out the media, metadata and library ids and call
 * _SetListenLaterState. That method writes ProfileDb and notifies the library and every cached
 * per-profile ListenLaterList, which GetListenLater creates on first use and reuses.
 */
using System;
using System.Net.WebSockets;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Zalsabex;
using Zalsabex.Concurrency;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Radio;
using Zalsabex.Storage;
using Zalsabex.Media;
using Zalsabex;
using Base;
using Eldelin;
using Zalsabex.BitsManagement;
using LevelDb;
using Zalsabex.Kv;
using Zalsabex.FileSystem;
using System.Buffers;
using Base;

using System.Collections.Concurrent;
using System.Collections;

namespace Zalsabex.Broker.Music {
    using Profile = Zalsabex.Broker.Api.Profile;
    using Status = Base.Status;
    public partial class LibraryApi : SharedObject<LibraryApi, MediaThread>, LocalLibrary, Zalsabex.Broker.Api.Library {
        /// <summary>
        /// The work is queued with Post, so this returns before anything is written. Entity objects
        /// override their matching id parameters. The first non-null id decides the record, in the
        /// order album, track, performer, work, performance, channel, playlist, tag, text, genre.
        /// Example: passing a track together with albumid 5 records an album entry, because albumid
        /// is checked first.
        /// </summary>
        internal void ReportRecent(Sooid profileid, string type,
                                   Zalsabex.Broker.Api.Channel channel = null, AlbumBase album = null, TrackBase track = null, PerformerBase performer = null, PerformanceBase performance = null, WorkBase work = null, TagBase tag = null, PlaylistBase playlist = null, MixBase mix = null,
                                   long? albumid = null, long? trackid = null, long? performerid = null, long? performanceid = null, long? workid = null, Sooid? tagid = null, Sooid? playlistid = null, Sooid? mixid = null, Sooid? channelid = null, string text = null, string genre = null, DateTime? timestamp = null)
        {
            Post(() =>
            {
                // A mix, given as an object or as an id, ends the call before anything else, even
                // when other arguments are set.
                if (mix != null || mixid != null) {
                    return; // We don't acutally store anything on recent mixes
                }

                // Time falls back to the current UTC time only when no timestamp is passed, so
                // replayed events keep their own time.
                var recent = new Recent {
                    ProfileId = profileid.ToProfileGuid(),
                    Type = type,
                    Time = timestamp ?? RealTime.UtcNow,
                };

                // Copying object ids into the nullable id parameters lets the branch chain below
                // test ids alone. Example: an album with AlbumId 7 plus albumid 3 gives 7.
                if(album != null) {
                    albumid = album.AlbumId;
                }
                if(performer != null) {
                    performerid = performer.PerformerId;
                }
                if(work != null) {
                    workid = work.WorkId;
                }
                if(performance != null) {
                    performanceid = performance.PerformanceId;
                }
                if(work != null) {
                    workid = work.WorkId;
                }
                if(track != null) {
                    trackid = track.TrackId;
                }
                if(tag != null) {
                    tagid = tag.TagId;
                }
                if(playlist != null) {
                    playlistid = playlist.PlaylistId;
                }
                if(channel != null) {
                    channelid = channel.ChannelId;
                }

                // LibraryId is set only when the album is in the local library, and MetadataId
                // takes the first source id, if there is one. An album that is not found uses the
                // given id as both MetadataId and ContentId, and LibraryId stays unset.
                if(albumid != null) {
                    recent.DataType = "album";
                    var library_album = _library.GetAlbumById((long)albumid, quiet: true);
                    if(library_album != null) {
                        recent.LibraryId = library_album.AlbumId;
                        var sourceIds = library_album.GetSourceIds();
                        if(sourceIds.Any()) {
                            recent.MetadataId = sourceIds.First();
                        }

                        // NOTE: If album comes from cloud metadata it might not at the moment be found in the library for client as it's not synced yet.
                        // Therefore we need to do the following test to determine whether we should use the libraryAlbum.AlbumId
                        if(library_album.ContentSource == MediaSource.Library) {
                            // ContentId is the library AlbumId only for albums whose content
                            // source is the library. Otherwise it mirrors MetadataId, as the note
                            // above explains.
                            recent.ContentId = library_album.AlbumId;
                        } else {
                            recent.ContentId = recent.MetadataId;
                        }
                    } else {
                        recent.MetadataId = recent.ContentId = albumid.Value;
                    }
                } else if(trackid != null) {
                    // Tracks follow the same rules as albums: LibraryId when found, first source
                    // id as MetadataId, and ContentId chosen by ContentSource.
                    recent.DataType = "track";
                    var library_track = _library.GetTrackById((long)trackid, quiet: true);
                    if(library_track != null) {
                        recent.LibraryId = library_track.TrackId;
                        var sourceIds = library_track.GetSourceIds();
                        if(sourceIds.Any()) {
                            recent.MetadataId = sourceIds.First();
                        }
                        if(library_track.ContentSource == MediaSource.Library) {
                            recent.ContentId = library_track.TrackId;
                        } else {
                            recent.ContentId = recent.MetadataId;
                        }
                    } else {
                        recent.MetadataId = recent.ContentId = trackid.Value;
                    }
                } else if(performerid != null) {
                    // A performer found in the library gets LibraryId and MetadataId but no
                    // ContentId. Only an unknown performer id fills MetadataId and ContentId.
                    recent.DataType = "performer";
                    var library_performer = _library.GetPerformerById((long)performerid, quiet: true);
                    if(library_performer != null) {
                        recent.LibraryId = library_performer.PerformerId;
                        var sourceIds = library_performer.GetSourceIds();
                        if(sourceIds.Any()) {
                            recent.MetadataId = sourceIds.First();
                        }
                    } else {
                        recent.MetadataId = recent.ContentId = performerid.Value;
                    }
                } else if(workid != null) {
                    // Works are handled like performers: a found work sets LibraryId and the first
                    // source id, and an unknown id fills MetadataId and ContentId.
                    recent.DataType = "work";
                    var library_work = _library.GetWorkById((long)workid, quiet: true);
                    if(library_work != null) {
                        recent.LibraryId = library_work.WorkId;
                        var sourceIds = library_work.GetSourceIds();
                        if(sourceIds.Any()) {
                            recent.MetadataId = sourceIds.First();
                        }
                    } else {
                        recent.MetadataId = recent.ContentId = workid.Value;
                    }
                } else if(performanceid != null) {
                    // A performance is never stored as itself. Its work is reported instead
                    // through a nested ReportRecent call, which posts again, and the return stops
                    // this record from also being written.
                    recent.DataType = "performance";
                    var library_performance = _library.GetPerformanceById((long)performanceid, quiet: true);
                    if (library_performance != null) {
                        ReportRecent(profileid, type,
                                        work: library_performance.Work);
                        return;
                    } else {
                        // The metadata cache is consulted only when the library has no such
                        // performance.
                        var performanceLite = _state.Metadata.GetCachedPerformanceLite(performanceid.Value);
                        if(performanceLite != null) {
                            ReportRecent(profileid, type,
                                            work: performanceLite.Work);
                            return;
                        }
                    }
                } else if (channelid != null) {
                    recent.DataType = "channel";
                    // LibraryId is set only when the radio library knows the channel and marks it
                    // IsInLibrary.
                    if (_state.Radio.Library.TryGetChannel((Sooid)channelid, out var library_channel) && library_channel.IsInLibrary) {
                        recent.LibraryId = TinySooid.Get((Sooid)channelid);
                    }
                    // MetadataId is set only for these Sooid type values. Any other type leaves it
                    // null.
                    switch (channelid.Value.Type) {
                        case 34:
                        case 35:
                        case 37:
                        case 51:
                            recent.MetadataId = TinySooid.Get((Sooid)channelid);
                            break;
                    }

                    // A channel is recorded only when both ids were set, that is, a listed type
                    // that is also in the library.
                    if (recent.MetadataId == null || recent.LibraryId == null) {
                        return;
                    }
                } else if(playlistid != null) {
                    recent.DataType = "playlist";
                    // Playlists and tags store only a LibraryId made with TinySooid.Get. They get
                    // no metadata or content id.
                    recent.LibraryId = TinySooid.Get(playlistid);
                } else if(tagid != null) {
                    recent.DataType = "tag";
                    recent.LibraryId = TinySooid.Get(tagid);
                } else if(text != null) {
                    recent.DataType = "string";
                    recent.Text = text;
                } else if(genre != null) {
                    recent.DataType = "genre";
                    recent.Genre = genre;
                } else {
                    // With no entity, id, text or genre given, nothing is recorded.
                    return;
                }
                _library.RecordRecent(recent);
            });
        }

        public bool SupportsListenLater {
            get { return _supports_listen_later; }
        }

        /// <summary>
        /// One ListenLaterList per ProfileId is built on the first call and then reused. On later
        /// calls for that profile, langPreferences has no effect on the cached list. The result is
        /// delivered by posting to clientcx, never called inline.
        /// </summary>
        public void GetListenLater(Profile profile, IList<string> langPreferences, ResultCallback<DataList<ListenLaterItem>> cb_result) {
            Post(clientcx => {
                if(!EnsureLoaded(clientcx, cb_result))
                    return;

                ListenLaterList ret;
                if(!_listen_later_lists.TryGetValue(profile.ProfileId, out ret)) {
                    ret = new ListenLaterList(_library, profile, langPreferences);
                    _listen_later_lists[profile.ProfileId] = ret;
                }

                clientcx.Post(() => cb_result(ret));
            });
        }

        /// <summary>
        /// Every listen-later change goes through here. A Cleared state resets DurationPlayed to 0,
        /// so a cleared entry carries no played time. The record is stored in ProfileDb before the
        /// library and the lists are notified, so listeners see the data already saved.
        /// </summary>
        void _SetListenLaterState(Sooid profileid, long mediaid, ProfileListenState state, long? metadataid, long? libraryid, DateTime? timestamp = null) {
            var data = new ProfileListenLaterData(profileid.ToProfileGuid(), mediaid, state, timestamp ?? RealTime.UtcNow) { MetadataId = metadataid, LibraryId = libraryid };
            if(state == ProfileListenState.Cleared) {
                data.DurationPlayed = 0L;
            }

            _library.ProfileDb.Put(data);

            _library.NotifyListenLaterDataChanged(data);

            // Every cached profile list is notified, not only the list for profileid, and for
            // every state, not just additions. Null entries in the dictionary are skipped.
            foreach(var item in _listen_later_lists.Values) {
                item?.NotifyListenLaterItemAdded(data);
            }
        }

        /// <summary>
        /// Adds to the stored total and rewrites the record, with no notification. Example:
        /// DurationPlayed 30 and secondsPlayed 45 leave 75.
        /// </summary>
        void _UpdateListenLaterDuration(ProfileListenLaterData data, int secondsPlayed) {
            data.DurationPlayed += secondsPlayed;

            _library.ProfileDb.Put(data);
        }

        /// <summary>
        /// Maps the API states to the stored states, with None becoming Cleared. Any other value
        /// throws ArgumentException.
        /// </summary>
        public ProfileListenState ConvertListenLaterState(ListenLaterState state) {
            switch(state) {
                case ListenLaterState.Pending:
                    return ProfileListenState.Pending;

                case ListenLaterState.Played:
                    return ProfileListenState.Played;

                case ListenLaterState.None:
                    return ProfileListenState.Cleared;
            }

            throw new ArgumentException();
        }

        /// <summary>
        /// The exact inverse of ConvertListenLaterState, with Cleared mapping back to None. An
        /// unmapped value throws.
        /// </summary>
        public ListenLaterState ConvertProfileListenState(ProfileListenState state) {
            switch(state) {
                case ProfileListenState.Pending:
                    return ListenLaterState.Pending;

                case ProfileListenState.Played:
                    return ListenLaterState.Played;

                case ProfileListenState.Cleared:
                    return ListenLaterState.None;
            }

            throw new ArgumentException();
        }

        /// <summary>
        /// Runs inline with no Post, so callers must already be on the object's context, as the
        /// public overloads are. A library track is keyed by its service id when it has one, else
        /// by its own TrackId. metadataid is filled only when that media id is service media.
        /// </summary>
        internal void SetListenLaterState(Sooid profileid, TrackLite track, ListenLaterState state, DateTime? timestamp = null, bool is_from_mobile = false) {
            var libraryTrack = track as LibraryTrack;

            var mediaid = libraryTrack != null ? (long)(libraryTrack.ServiceTrackId ?? libraryTrack.TrackId) : (long)track.TrackId;
            long? metadataid = mediaid.IsServiceMedia() ? mediaid : (long?)null;
            var libraryid = track.LibraryTrackId;

            _SetListenLaterState(profileid, mediaid, ConvertListenLaterState(state), metadataid, libraryid, timestamp);

            ReportListenLaterStatus(profileid, "track", state, mediaid, metadataid, libraryid, is_from_mobile);
        }

        /// <summary>
        /// Three lookups run in turn: the library by id, the library by service id, then the
        /// metadata cache. Each hit is accepted only when its own id or service id equals the
        /// requested TrackId, so a lookup returning a different track falls through to the next
        /// step. It returns null when all three miss.
        /// </summary>
        TrackLite GetListenLaterTrack(TrackBase trackbase) {
            if(trackbase == null) {
                return null;
            }

            var library_track = _library.GetTrackById(trackbase.TrackId, quiet: true);
            if(library_track != null && (library_track.TrackId == trackbase.TrackId || library_track.ServiceTrackId == trackbase.TrackId)) {
                return library_track;
            }

            library_track = _library.GetTrackByServiceId(trackbase.TrackId);
            if(library_track != null && (library_track.TrackId == trackbase.TrackId || library_track.ServiceTrackId == trackbase.TrackId)) {
                return library_track;
            }

            var lite = _state.Metadata.GetCachedTrackLite((long)trackbase.TrackId);
            if(lite != null && lite.TrackId == trackbase.TrackId) {
                return lite;
            }

            return null;
        }

        /// <summary>
        /// A null track fails synchronously on the caller's thread. Every other outcome is posted
        /// to clientcx after EnsureLoaded succeeds.
        /// </summary>
        public void SetListenLaterState(Sooid profileid, TrackBase trackbase, ListenLaterState state, ResultCallback cb_result) {
            if(trackbase == null) {
                cb_result(new Result(Status.InvalidArgument, "got null trackbase parameter in SetListenLaterState"));
                return;
            }

            Post(clientcx => {
                if(!EnsureLoaded(clientcx, cb_result)) {
                    return;
                }

                var library_track = GetListenLaterTrack(trackbase);
                // A track that cannot be resolved gets NotFound and changes nothing.
                if(library_track != null) {
                    SetListenLaterState(profileid, library_track, state, is_from_mobile: false);
                    clientcx.Post(() => cb_result(Status.Success));
                    return;
                }

                // We didn't have the track, so bail
                clientcx.Post(() => cb_result(Status.NotFound));
            });
        }

        /// <summary>
        /// Albums mirror the track rule. The media id is SafeServiceAlbumId when present, else the
        /// library AlbumId, and a plain AlbumLite uses its own AlbumId.
        /// </summary>
        internal void SetListenLaterState(Sooid profileid, AlbumLite album, ListenLaterState state, DateTime? timestamp = null, bool is_from_mobile = false) {
            var libraryAlbum = album as LibraryAlbum;

            var mediaid = (long)(libraryAlbum != null ? libraryAlbum.SafeServiceAlbumId ?? libraryAlbum.AlbumId : album.AlbumId);
            long? metadataid = mediaid.IsServiceMedia() ? mediaid : (long?)null;
            var libraryid = album.LibraryAlbumId;

            _SetListenLaterState(profileid, mediaid, ConvertListenLaterState(state), metadataid, libraryid, timestamp);

            ReportListenLaterStatus(profileid, "album", state, mediaid, metadataid, libraryid, is_from_mobile);
        }

        /// <summary>
        /// Uses the same three-step lookup and id-match check as GetListenLaterTrack, applied to
        /// albums.
        /// </summary>
        AlbumLite GetListenLaterAlbum(AlbumBase albumbase) {
            if(albumbase == null) {
                return null;
            }

            var library_album = _library.GetAlbumById(albumbase.AlbumId, quiet: true);
            if(library_album != null && (library_album.AlbumId == albumbase.AlbumId || library_album.ServiceAlbumId == albumbase.AlbumId)) {
                return library_album;
            }

            library_album = _library.GetAlbumByServiceId(albumbase.AlbumId);
            if(library_album != null && (library_album.AlbumId == albumbase.AlbumId || library_album.ServiceAlbumId == albumbase.AlbumId)) {
                return library_album;
            }

            var lite = _state.Metadata.GetCachedAlbumLite((long)albumbase.AlbumId);
            if(lite != null && lite.AlbumId == albumbase.AlbumId) {
                return lite;
            }

            return null;
        }

        /// <summary>
        /// A null album fails at once. Otherwise the album is resolved after loading, and it is
        /// marked or reported NotFound.
        /// </summary>
        public void SetListenLaterState(Sooid profileid, AlbumBase albumbase, ListenLaterState state, ResultCallback cb_result) {
            if(albumbase == null) {
                cb_result(new Result(Status.InvalidArgument, "got null albumbase parameter in SetListenLaterState"));
                return;
            }

            Post(clientcx => {
                if(!EnsureLoaded(clientcx, cb_result)) {
                    return;
                }

                var library_album = GetListenLaterAlbum(albumbase);
                if(library_album != null) {
                    SetListenLaterState(profileid, library_album, state, is_from_mobile: false);
                    clientcx.Post(() => cb_result(Status.Success));
                    return;
                }

                // We didn't have the album, so bail
                clientcx.Post(() => cb_result(Status.NotFound));
            });
        }

        /// <summary>
        /// A performer uses PerformerId as both media id and library id. metadataid always comes
        /// from its source id, with no service-media check.
        /// </summary>
        internal void SetListenLaterState(Sooid profileid, PerformerLite performer, ListenLaterState state, DateTime? timestamp = null, bool is_from_mobile = false) {
            var mediaid = (long)performer.PerformerId;
            var metadataid = TinySooid.Get(performer.GetSourceId());
            var libraryid = (long)performer.PerformerId;

            _SetListenLaterState(profileid, mediaid, ConvertListenLaterState(state), metadataid, libraryid, timestamp);

            ReportListenLaterStatus(profileid, "performer", state, mediaid, metadataid, libraryid, is_from_mobile);
        }

        /// <summary>
        /// Unlike tracks and albums, there is no service-id lookup and no id-match check. A library
        /// hit is returned as is, otherwise the metadata cache result, which may be null.
        /// </summary>
        PerformerLite GetListenLaterPerformer(PerformerBase performerbase) {
            if(performerbase == null) {
                return null;
            }

            var library_performer = _library.GetPerformerById(performerbase.PerformerId, quiet: true);

            return library_performer ?? _state.Metadata.GetCachedPerformerLite((long)performerbase.PerformerId);
        }

        /// <summary>
        /// Follows the same pattern as the album overload: a synchronous failure on null, then
        /// NotFound when the performer cannot be resolved.
        /// </summary>
        public void SetListenLaterState(Sooid profileid, PerformerBase performerbase, ListenLaterState state, ResultCallback cb_result) {
            if(performerbase == null) {
                cb_result(new Result(Status.InvalidArgument, "got null performerbase parameter in SetListenLaterState"));
                return;
            }

            Post(clientcx => {
                if(!EnsureLoaded(clientcx, cb_result)) {
                    return;
                }

                var library_performer = GetListenLaterPerformer(performerbase);
                if(library_performer != null) {
                    SetListenLaterState(profileid, library_performer, state, is_from_mobile: false);
                    clientcx.Post(() => cb_result(Status.Success));
                    return;
                }

                // We didn't have the performer, so bail
                clientcx.Post(() => cb_result(Status.NotFound));
            });
        }

        /// <summary>
        /// Null elements are skipped and unresolved tracks are silently ignored. Once loading
        /// succeeds, the callback always reports Success, even if no track matched.
        /// </summary>
        public void SetListenLaterState(Sooid profileid, IEnumerable<TrackBase> tracks, ListenLaterState state, ResultCallback cb_result) {
            if(tracks == null) {
                cb_result(new Result(Status.InvalidArgument, "got null tracks parameter in SetListenLaterState"));
                return;
            }

            Post(clientcx => {
                if(!EnsureLoaded(clientcx, cb_result)) {
                    return;
                }

                foreach(var trackbase in SkipNullBatchElements(tracks)) {
                    var library_track = GetListenLaterTrack(trackbase);
                    if(library_track != null) {
                        SetListenLaterState(profileid, library_track, state, is_from_mobile: false);
                    }
                }

                clientcx.Post(() => cb_result(Status.Success));
            });
        }

        /// <summary>
        /// Albums in a batch follow the same rules: null or unresolved albums are skipped, and
        /// Success is still reported.
        /// </summary>
        public void SetListenLaterState(Sooid profileid, IEnumerable<AlbumBase> albums, ListenLaterState state, ResultCallback cb_result) {
            if(albums == null) {
                cb_result(new Result(Status.InvalidArgument, "got null albums parameter in SetListenLaterState"));
                return;
            }

            Post(clientcx => {
                if(!EnsureLoaded(clientcx, cb_result)) {
                    return;
                }

                foreach(var albumbase in SkipNullBatchElements(albums)) {
                    var library_album = GetListenLaterAlbum(albumbase);
                    if(library_album != null) {
                        SetListenLaterState(profileid, library_album, state, is_from_mobile: false);
                    }
                }

                clientcx.Post(() => cb_result(Status.Success));
            });
        }

        /// <summary>
        /// Performers in a batch follow the same rules: null or unresolved performers are skipped,
        /// and Success is still reported.
        /// </summary>
        public void SetListenLaterState(Sooid profileid, IEnumerable<PerformerBase> performers, ListenLaterState state, ResultCallback cb_result) {
            if(performers == null) {
                cb_result(new Result(Status.InvalidArgument, "got null performers parameter in SetListenLaterState"));
                return;
            }

            Post(clientcx => {
                if(!EnsureLoaded(clientcx, cb_result)) {
                    return;
                }

                foreach(var performerbase in SkipNullBatchElements(performers)) {
                    var library_performer = GetListenLaterPerformer(performerbase);
                    if(library_performer != null) {
                        SetListenLaterState(profileid, library_performer, state, is_from_mobile: false);
                    }
                }

                clientcx.Post(() => cb_result(Status.Success));
            });
        }

        /// <summary>
        /// Each item is dispatched by its first non-null member, in the order Track, Album,
        /// Performer. An item with none of these is ignored.
        /// </summary>
        public void SetListenLaterState(Sooid profileid, IEnumerable<ListenLaterItem> items, ListenLaterState state, ResultCallback cb_result) {
            if(items == null) {
                cb_result(new Result(Status.InvalidArgument, "got null items parameter in SetListenLaterState"));
                return;
            }

            Post(clientcx => {
                if(!EnsureLoaded(clientcx, cb_result)) {
                    return;
                }

                foreach(var item in SkipNullBatchElements(items)) {
                    if(item.Track != null) {
                        // The nested public overloads each post their own work with a no-op
                        // callback. Their NotFound results are discarded, and the Success below
                        // does not wait for them.
                        SetListenLaterState(profileid, item.Track, state, res => { });
                    } else if(item.Album != null) {
                        SetListenLaterState(profileid, item.Album, state, res => { });
                    } else if(item.Performer != null) {
                        SetListenLaterState(profileid, item.Performer, state, res => { });
                    }
                }

                clientcx.Post(() => cb_result(Status.Success));
            });
        }

        /// <summary>
        /// The full Seconds value of the play is passed on as the delta, with no filtering here.
        /// </summary>
        public void ListenLaterProcessPlayedItem(Play play) {
            ListenLaterUpdateDelta(play, play.Seconds);
        }
    }
}
