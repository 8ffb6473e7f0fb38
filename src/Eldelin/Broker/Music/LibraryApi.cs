/*
 * Serves music-library lookups, add-to-library requests, play-history edits and data exports. Each
 * public call queues its work with Post and hands results back through the caller's context,
 * clientcx. Most queries first call EnsureLoaded and stop if it returns false. They then look in
 * the local _library and, for items not found there, ask _state.Metadata using its streaming
 * context. Adding media sorts ids by type into per-service batches and reports each id. When a
 * profile is given, it also records a recent entry and unbans any of the ids banned for that
 * profile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Eldelin.Broker.Api;
using Eldelin.Broker;
using Eldelin.Concurrency;
using Base;
using Zalsabex.Storage.Sqlite;
using Meltelio;
using Eldelin.Msg.Protocol;
using Eldelin.Msg.Music;
using DalriVik.Lastfm;
using Zalsabex.FileSystem;
using Eldelin.Externals;
using Eldelin.Storage.Test;
using Eldelin.Msg.Reader;
using ohBroker.Musicc;
using Eldelin.Broker.Extensions;
using Eldelin.Metadata;
using Poco;
using Zalsabex.Tidal;
using Zalsabex.Broker.Core.Messaging;
using System.Linq.Expressions;
using Eldelin.Broker.History;
using Eldelin.Broker.History.Messages;
using Eldelin.Peb;
using Eldelin.Broker.Msg;
using MsgTimeSpan = Eldelin.Msg.Utility.TimeSpan;
using ServiceName = Zalsabex.ServiceProxies.ServiceName;

namespace Eldelin.Broker.Music
{
    public partial class LibraryApi : SharedObject<LibraryApi,MediaThread>, Api.LocalLibrary, Api.Library
    {
        /// <summary>
        /// Returns the top-level genres of one resultset. The resultset is either a sorted one
        /// named by p.SortedById, or an unsorted one matched by text, match mode, filter type and
        /// content preferences.
        /// </summary>
        public void GetToplevelGenres(GetGenreParameters p, ResultCallback<Api.ToplevelGenres> cb_result)
        {
            // The body runs on the object's own thread. clientcx is the caller's context, and
            // every result below is posted back through it so the callback does not run inside the
            // body.
            Post(clientcx =>
                {
                    // The callback is passed to EnsureLoaded. When it returns false, the body
                    // returns here without posting any result itself.
                    if (!EnsureLoaded(clientcx, cb_result))
                        return;

                    Base.Container source;

                    // A sorted-resultset id takes priority. The match fields in p are consulted
                    // only when SortedById is null.
                    if (p.SortedById != null)
                    {
                        source = _library.FindSortedResultset(p.SortedById.DataId);
                    }
                    else 
                    {
                        source = _library.FindNotSortedResultset(p.MatchText, p.MatchMode, p.FilterType, p.ContentPreferences);
                    }

                    // Neither lookup produced a resultset. The caller gets NotFound converted to
                    // the typed result, not an empty genre list.
                    if (source == null) 
                    {
                        clientcx.Post(() => cb_result.Invoke((Base.Result<Api.ToplevelGenres>)Base.Status.NotFound));
                        return;
                    }

                    var result = GetToplevelGenresInternal(source, p);
                    clientcx.Post(() => cb_result(new Result<Api.ToplevelGenres>(result)));
                });
        }

        /// <summary>
        /// Uses the same resultset selection as GetToplevelGenres, then narrows the result to the
        /// single genre named by the genre argument.
        /// </summary>
        public void GetGenre(GetGenreParameters p, string genre, ResultCallback<Api.Genre> cb_result)
        {
            Post(clientcx =>
                {
                    if (!EnsureLoaded(clientcx, cb_result))
                        return;

                    Base.Container source;

                    if (p.SortedById != null)
                    {
                        source = _library.FindSortedResultset(p.SortedById.DataId);
                    }
                    else
                    {
                        source = _library.FindNotSortedResultset(p.MatchText, p.MatchMode, p.FilterType, p.ContentPreferences);
                    }

                    // A missing resultset gives NotFound, even if the genre name itself would
                    // exist elsewhere.
                    if (source == null)
                    {
                        clientcx.Post(() => cb_result.Invoke((Base.Result<Api.Genre>)Base.Status.NotFound));
                        return;
                    }

                    var result = GetGenreInternal(source, genre, p);
                    clientcx.Post(() => cb_result(new Result<Api.Genre>(result)));
                });
        }

        /// <summary>
        /// Forwards to the mode overload with the mode type's default value.
        /// </summary>
        public void GetWork(long workid, ResultCallback<Api.Work> cb_result)
        {
            GetWork(workid, default(Api.GetWorkMode), cb_result);
        }

        /// <summary>
        /// Looks in the local library first. When the work is not found there, it asks metadata and
        /// forwards that result unchanged, success or failure.
        /// </summary>
        public void GetWork(long workid, Api.GetWorkMode mode, ResultCallback<Api.Work> cb_result)
        {
            Post(clientcx =>
            {
                if (!EnsureLoaded(clientcx, cb_result))
                    return;

                Api.Work work = _library.GetWork(workid);
                if (work != null)
                    clientcx.Post(() => cb_result(new Result<Api.Work>(work)));
                else
                {
                    // The metadata answer also goes through clientcx, so local hits and remote
                    // answers reach the callback on the same context.
                    _state.Metadata.GetWork(workid, new ResultCallback<Api.Work>(result => 
                    {
                        clientcx.Post(() => cb_result(result));
                    }));
                }
            });
        }

        public void GetPerformer(long performerid, ResultCallback<Api.Performer> cb_result)
        {
            GetPerformer(performerid, default(Api.GetPerformerMode), cb_result);
        }

        /// <summary>
        /// Follows the same pattern as GetWork: local performer first, otherwise metadata's result
        /// passed through as it arrives.
        /// </summary>
        public void GetPerformer(long performerid, Api.GetPerformerMode mode, ResultCallback<Api.Performer> cb_result)
        {
            Post(clientcx =>
            {
                if (!EnsureLoaded(clientcx, cb_result))
                    return;

                var performer = _library.GetPerformer(performerid);
                if (performer != null)
                    clientcx.Post(() => cb_result(new Result<Api.Performer>(performer)));
                else
                {
                    _state.Metadata.GetPerformer(performerid, new ResultCallback<Api.Performer>(result => 
                    {
                        clientcx.Post(() => cb_result(result));
                    }));
                }
            });            
        }

        /// <summary>
        /// Unlike GetPerformer, the metadata fallback is tried only when the streaming context
        /// holds at least one collection. With none, a local miss is reported as NotFound straight
        /// away.
        /// </summary>
        public void GetPerformerLite(long performerid, ResultCallback<PerformerLite> cb_result)
        {
            Post(clientcx =>
            {
                if (!EnsureLoaded(clientcx, cb_result))
                    return;

                var performer = _library.GetPerformerLite(performerid);
                if (performer != null)
                    clientcx.Post(() => cb_result(new Result<PerformerLite>(performer)));
                else 
                {
                    if (_state.Metadata.StreamingContext.Collections.Count > 0)
                    {
                        _state.Metadata.GetPerformerLite(performerid, _state.Metadata.StreamingContext, result =>
                        {
                            clientcx.Post(() => cb_result(result));
                        });
                    }
                    else 
                    {
                        clientcx.Post(() => cb_result(Status.NotFound));
                    }
                }
            });
        }

        /// <summary>
        /// ToList runs before Post, so the caller's sequence is read once, at call time, rather
        /// than later on the object's thread.
        /// </summary>
        public void GetPerformerLites(IEnumerable<long> eperformerids, ResultCallback<IList<PerformerLite>> cb_result)
        {
            var performerids = eperformerids.ToList();

            Post(clientcx => 
            {
                if (!EnsureLoaded(clientcx, cb_result))
                    return;

                // Return performers that are already in our database.
                var result = new List<PerformerLite>();
                var libraryFilter = new List<long>();
                // Splits the ids into local hits and misses. For example, ids [1, 2, 3] with only
                // 2 stored locally give result [P2] and libraryFilter [1, 3].
                foreach(long id in performerids)
                {
                    var performer = _library.GetPerformerLite(id);
                    if (performer != null)
                      result.Add(performer);
                    else
                        libraryFilter.Add(id);
                }

                // Every id was found locally, so the metadata service is not contacted at all.
                if (libraryFilter.Count() == 0)
                {
                    clientcx.Post(() => cb_result(new Result<IList<PerformerLite>>(result)));
                    return;
                }

                // Unlike the single lookup, this asks metadata even when there are no streaming
                // collections. On a failed call only the local performers are returned.
                _state.Metadata.GetPerformerLites(libraryFilter, _state.Metadata.StreamingContext, performerResult =>
                {
                    if (performerResult.IsSuccess)
                        result.AddRange(performerResult.Value);
                    clientcx.Post(() => cb_result(new Result<IList<PerformerLite>>(result)));
                }); 
            });
        }

        /// <summary>
        /// Looks up one album, translating a streaming album id to its library id first.
        /// </summary>
        public void GetAlbumLite(long albumid, ResultCallback<AlbumLite> cb_result)
        {
            Post(clientcx =>
            {
                if (!EnsureLoaded(clientcx, cb_result))
                    return;

                // When the streaming library has a library id for albumid, that id is used. For
                // example, if 500 maps to 42, the local lookup uses 42. If there is no mapping, ??
                // keeps 500.
                long realalbumid = _state.Metadata.StreamingContext.Library.GetLibraryAlbumId(albumid) ?? albumid;

                var album = _library.GetAlbumLite(realalbumid);
                if (album != null)
                    clientcx.Post(() => cb_result(new Result<AlbumLite>(album)));
                else
                {
                    // Metadata is asked only when streaming collections exist, and it is asked
                    // with albumid as given, not the translated id.
                    if (_state.Metadata.StreamingContext.Collections.Count > 0)
                    {
                        _state.Metadata.GetAlbumLite(albumid, _state.Metadata.StreamingContext, ContentPreferencesString, result =>
                        {
                            clientcx.Post(() => cb_result(result));
                        });
                    }
                    else
                    {
                        clientcx.Post(() => cb_result(Status.NotFound));
                    }
                }
            });
        }

        /// <summary>
        /// Reassigning albumids to an array fixes its contents before Post, so the later loop reads
        /// a stable copy.
        /// </summary>
        public void GetAlbumLites(IEnumerable<long> albumids, ResultCallback<IList<AlbumLite>> cb_result)
        {
            albumids = albumids.ToArray();
            Post(clientcx =>
            {
                if (!EnsureLoaded(clientcx, cb_result))
                    return;

                var albums = new List<AlbumLite>();
                var ids = new List<long>();
                // Local albums are collected in input order, and ids missing locally are queued
                // for one batched metadata call.
                foreach(long id in albumids)
                {
                    var album = _library.GetAlbumLite(id);
                    if (album != null)
                        albums.Add(album);
                    else
                        ids.Add(id);
                }

                // All albums were local, so the reply needs no metadata round trip.
                if (ids.Count() == 0)
                {
                    clientcx.Post(() => cb_result(new Result<IList<AlbumLite>>(albums)));
                    return;
                }

                // Result order is local hits first, then metadata hits, not input order. The
                // local albums alone are returned when the metadata call fails.
                _state.Metadata.GetAlbumLites(ids, _state.Metadata.StreamingContext, ContentPreferencesString, albumResult =>
                {
                    if (albumResult.IsSuccess)
                        albums.AddRange(albumResult.Value);
                    clientcx.Post(() => cb_result(new Result<IList<AlbumLite>>(albums)));
                });
            });
        }

        /// <summary>
        /// Same local-then-streaming fallback as GetAlbumLite, without id translation. Content
        /// preferences are passed along to metadata.
        /// </summary>
        public void GetTrackLite(long trackid, ResultCallback<TrackLite> cb_result)
        {
            Post(clientcx => 
            {
                if (!EnsureLoaded(clientcx, cb_result))
                    return;

                var track = _library.GetTrackLite(trackid);
                if (track != null)
                    clientcx.Post(() => cb_result(new Result<TrackLite>(track)));
                else
                {
                    if (_state.Metadata.StreamingContext.Collections.Count > 0)
                    {
                        _state.Metadata.GetTrackLite(trackid, _state.Metadata.StreamingContext, ContentPreferencesString, result =>
                        {
                            clientcx.Post(() => cb_result(result));
                        });
                    }
                    else 
                    {
                        clientcx.Post(() => cb_result(Status.NotFound));
                    }
                }
            });
        }

        /// <summary>
        /// Same local-then-streaming fallback. No content preferences are passed for works.
        /// </summary>
        public void GetWorkLite(long workid, ResultCallback<WorkLite> cb_result)
        {
            Post(clientcx => 
            {
                if (!EnsureLoaded(clientcx, cb_result))
                    return;

                var work = _library.GetWorkLite(workid);
                if (work != null)
                    clientcx.Post(() => cb_result(new Result<WorkLite>(work)));
                else 
                {
                    if (_state.Metadata.StreamingContext.Collections.Count > 0)
                    {
                        _state.Metadata.GetWorkLite(workid, _state.Metadata.StreamingContext, result =>
                        {
                            clientcx.Post(() => cb_result(result));
                        });
                    }
                    else 
                    {
                        clientcx.Post(() => cb_result(Status.NotFound));
                    }
                }
            });
        }

        /// <summary>
        /// The ids are copied to an array at call time, for the same reason as in GetAlbumLites.
        /// </summary>
        public void GetWorkLites(IEnumerable<long> workids, ResultCallback<IList<WorkLite>> cb_result)
        {
            workids = workids.ToArray();
            Post(clientcx => 
            {
                if (!EnsureLoaded(clientcx, cb_result))
                    return;

                // Return works that are already in our database.
                var works = new List<WorkLite>();
                var ids = new List<long>();
                foreach(long id in workids)
                {
                    var work = _library.GetWorkLite(id);
                    if (work != null)
                        works.Add(work);
                    else
                        ids.Add(id);
                }

                // No misses remain, so the local works are returned without asking metadata.
                if (ids.Count() == 0)
                {
                    clientcx.Post(() => cb_result(new Result<IList<WorkLite>>(works)));
                    return;
                }
                
                // Otherwise, check with metadata, streaming context, etc.
                _state.Metadata.GetWorkLites(ids, _state.Metadata.StreamingContext, workResult =>
                {
                    if (workResult.IsSuccess)
                        works.AddRange(workResult.Value);
                    clientcx.Post(() => cb_result(new Result<IList<WorkLite>>(works)));
                }); 
            });
        }

        /// <summary>
        /// Converts each Sooid to its long form with TinySooid.Get before posting, then shares
        /// GetTrackLitesInternal with the long-id overload.
        /// </summary>
        public void GetTrackLites(IEnumerable<System.Sooid> tracksooids, ResultCallback<IList<TrackLite>> cb_result)
        {
            long[] trackids = tracksooids.ToArray().Select(x => TinySooid.Get(x)).ToArray();
            // The lambda is async because GetTrackLitesInternal may await metadata. The reply is
            // posted only after that await completes.
            Post(async clientcx =>
            {
                if (!EnsureLoaded(clientcx, cb_result))
                    return;

                var tracks = await GetTrackLitesInternal(trackids);
                clientcx.Post(() => cb_result(new Result<IList<TrackLite>>(tracks)));
            });
        }

        /// <summary>
        /// Copies the ids into an array before Post, so the caller's sequence is read once.
        /// </summary>
        public void GetTrackLites(IEnumerable<long> etrackids, ResultCallback<IList<TrackLite>> cb_result)
        {
            long[] trackids = etrackids.ToArray();
            Post(async clientcx =>
            {
                if (!EnsureLoaded(clientcx, cb_result))
                    return;

                var tracks = await GetTrackLitesInternal(trackids);
                clientcx.Post(() => cb_result(new Result<IList<TrackLite>>(tracks)));
            });
        }

        /// <summary>
        /// Resolves track ids to tracks and returns them in input order, silently dropping ids that
        /// neither the local library nor metadata resolve. trackIds is enumerated twice, so callers
        /// pass arrays.
        /// </summary>
        async Task<IList<TrackLite>> GetTrackLitesInternal(IEnumerable<long> trackIds)
        {
            var tracksbyid = new Dictionary<long, TrackLite>();

            var tracksToConfirm = new List<long>();

            // Get any track lites that we already have local
            foreach(long id in trackIds)
            {
                var track = _library.GetTrackLite(id);
                if (track != null)
                {
                    // A local track is indexed by its TrackId and by every source id. An input id
                    // that is one of its source ids therefore resolves to the same track.
                    tracksbyid[track.TrackId] = track;
                    foreach (var mid in track.GetSourceIds())
                    {
                        tracksbyid[mid] = track;
                    }
                }
                else
                {
                    // Only local misses are sent to metadata, converted to Sooids for the async
                    // call.
                    tracksToConfirm.Add(id);
                }
            }

            if (tracksToConfirm.Count > 0)
            {
                // If any other track ids could not be found, ask metadata to confirm
                var result = await _state.Metadata.GetTrackLitesAsync(tracksToConfirm.Select(x => TinySooid.Get(x)), _state.Metadata.StreamingContext, ContentPreferencesString);
                // If the call fails, the unconfirmed ids are left out of the dictionary and simply
                // drop out of the output.
                if (result.IsSuccess)
                {
                    // Add confirmed tracks to byid too.
                    foreach (var track in result.Value)
                    {
                        foreach (var mid in track.GetSourceIds())
                        {
                            // Confirmed tracks are keyed only by their source ids. An id resolves
                            // if metadata lists it as a source id of a returned track.
                            tracksbyid[mid] = track;
                        }
                    }
                }
            }

            var tracks = new List<TrackLite>();
            // The output follows input order, and a repeated id repeats its track. For example,
            // input [7, 9, 7] with 9 unresolved returns [T7, T7].
            foreach (var id in trackIds)
            {
                TrackLite track;
                if (tracksbyid.TryGetValue(id, out track))
                {
                    tracks.Add(track);
                }
            }

            return tracks;
        }

        /// <summary>
        /// Scans every Track artifact in the library and keeps those whose Sooid appears in
        /// trackids. It returns (Sooid, AlbumId) pairs in library order. Ids not in the library
        /// produce no pair.
        /// </summary>
        public void GetAlbumIdsForTrackIds(IEnumerable<System.Sooid> trackids, ResultCallback<IList<Tuple<System.Sooid, long>>> cb_result)
        {
            Post(clientcx =>
            {
                if (!EnsureLoaded(clientcx, cb_result))
                    return;

                var tracks = _library.MediaArtifacts<Track>().Where(x => trackids.Any(y => y == x.Sooid));
                clientcx.Post(() => cb_result(new Result<IList<Tuple<System.Sooid, long>>>(tracks.Select(x => Tuple.Create(x.Sooid, x.AlbumId)).ToList())));
            });
        }

        /// <summary>
        /// Passes the key-name match straight to the library and returns whatever list it gives.
        /// </summary>
        public void GetPerformersByKeyNameMatchRequest(string keyname, ResultCallback<IList<PerformerLite>> cb_result)
        {
            Post(clientcx =>
            {
                if (!EnsureLoaded(clientcx, cb_result))
                    return;

                var performers = _library.GetPerformersByKeyNameMatchRequest(keyname);
                clientcx.Post(() => cb_result(new Base.Result<IList<PerformerLite>>(performers)));
            });
        }

        /// <summary>
        /// With a profile, records a recent "add_to_library" entry whose content and metadata ids
        /// are both the same id. The analytics event is reported with or without a profile.
        /// </summary>
        void ReportAddToLibrary(Api.Profile profile, string service, string dtype, System.Sooid id)
        {
            if (profile != null)
            {
                _library.RecordRecent(
                    new Recent
                    {
                        ProfileId = profile.ProfileId.GuidData,
                        Time = RealTime.UtcNow,
                        DataType = dtype,
                        Type = "add_to_library",
                        ContentId = TinySooid.Get(id),
                        MetadataId = TinySooid.Get(id),
                    }
                );
            }

            Zalsabex.Analytics.EventManager.Instance
                .Report(new Zalsabex.Analytics.Event
                {
                    Type = "core.library.add_to_library",

                    Properties = 
                    {
                        { "item_type", dtype },
                        { "service", service },
                        { dtype + "_id", id.ToString() },
                    }
                }
            );
        }

        /// <summary>
        /// Sorts media ids into per-service batches by their Sooid type, reports each recognised
        /// id, then sends each non-empty batch to its service.
        /// </summary>
        internal void _AddToLibrary(Api.Profile profile, IEnumerable<long> mediaids)
        {
            List<long> tidal_media_ids = new List<long>(),
                qobuz_media_ids = new List<long>(),
                kkbox_media_ids = new List<long>();

            foreach (var id in mediaids)
            {
                // Each case adds the id to one service's list and reports it with that service
                // name and item type.
                switch (id.GetSooidType())
                {
                case 166:
                    tidal_media_ids.Add(id);
                    ReportAddToLibrary(profile, "tidal", "album", TinySooid.Get(id));
                    break;

                case 168:
                    tidal_media_ids.Add(id);
                    ReportAddToLibrary(profile, "tidal", "track", TinySooid.Get(id));
                    break;

                case 200:
                    qobuz_media_ids.Add(id);
                    ReportAddToLibrary(profile, "qobuz", "album", TinySooid.Get(id));
                    break;

                case 202:
                    qobuz_media_ids.Add(id);
                    ReportAddToLibrary(profile, "qobuz", "track", TinySooid.Get(id));
                    break;

                case 205:
                    kkbox_media_ids.Add(id);
                    ReportAddToLibrary(profile, "kkbox", "album", TinySooid.Get(id));
                    break;

                case 207:
                    kkbox_media_ids.Add(id);
                    ReportAddToLibrary(profile, "kkbox", "track", TinySooid.Get(id));
                    break;
                    
                // An id of any other type is only logged. It goes to no service and is not
                // reported, but it still reaches the unban step below.
                default:
                    Debug.WriteWarning("[libraryapi] Attempted to add unknown media type to library [" + id.ToString() + "]");
                    break;
                }
            }

            // Each service is called at most once, with its whole batch. The callbacks discard the
            // results, so a failed add never reaches the caller.
            if (tidal_media_ids.Count > 0)
            {
                _state.Tidal.AddToLibrary(tidal_media_ids, result => { });
            }
            
            if (qobuz_media_ids.Count > 0)
            {
                _state.Qobuz.AddToLibrary(qobuz_media_ids, result => { });
            }

            if (kkbox_media_ids.Count > 0)
            {
                _state.KKBox.AddToLibrary(kkbox_media_ids, result => { });
            }

            // mediaids is enumerated again here. Ids currently banned for the profile are
            // unbanned. Calls without a profile skip both this step and the recent entries.
            if (profile != null)
                UnbanMediaIds(profile.ProfileId, mediaids.Where(x => _library.IsMediaIdBanned(profile.ProfileId.GuidData, x)));
        }

        /// <summary>
        /// The overloads without a profile pass null, so only the service calls and analytics
        /// events happen. The work is queued with Post and nothing is returned.
        /// </summary>
        public void AddToLibrary(Api.TrackBase track)
        {
            Post(() => _AddToLibrary(null, new long[] {track.TrackId}));
        }

        public void AddToLibrary(Api.AlbumBase album)
        {
            Post(() => _AddToLibrary(null, new long[] {album.AlbumId}));
        }

        public void AddToLibrary(long mediaid)
        {
            Post(() => _AddToLibrary(null, new long[] {mediaid}));
        }

        public void AddToLibrary(IEnumerable<Api.TrackBase> tracks)
        {
            // Select is lazy, so tracks is read when _AddToLibrary runs on the object's thread,
            // and read again by its unban step.
            Post(() => _AddToLibrary(null, tracks.Select(x => x.TrackId)));
        }

        public void AddToLibrary(IEnumerable<Api.AlbumBase> albums)
        {
            Post(() => _AddToLibrary(null, albums.Select(x => x.AlbumId)));
        }

        public void AddToLibrary(IEnumerable<long> mediaids)
        {
            Post(() => _AddToLibrary(null, mediaids));
        }

        /// <summary>
        /// The profile overloads mirror the ones above but pass the profile through, enabling
        /// recent entries and unbanning.
        /// </summary>
        public void AddToLibrary(Api.Profile profile, Api.TrackBase track)
        {
            Post(() => _AddToLibrary(profile, new long[] {track.TrackId}));
        }

        public void AddToLibrary(Api.Profile profile, Api.AlbumBase album)
        {
            Post(() => _AddToLibrary(profile, new long[] {album.AlbumId}));
        }

        public void AddToLibrary(Api.Profile profile, long mediaid)
        {
            Post(() => _AddToLibrary(profile, new long[] {mediaid}));
        }

        public void AddToLibrary(Api.Profile profile, IEnumerable<Api.TrackBase> tracks)
        {
            Post(() => _AddToLibrary(profile, tracks.Select(x => x.TrackId)));
        }

        public void AddToLibrary(Api.Profile profile, IEnumerable<Api.AlbumBase> albums)
        {
            Post(() => _AddToLibrary(profile, albums.Select(x => x.AlbumId)));
        }

        public void AddToLibrary(Api.Profile profile, IEnumerable<long> mediaids)
        {
            Post(() => _AddToLibrary(profile, mediaids));
        }

        /// <summary>
        /// Gives the playlist manager only once EnsureLoaded reports the library is ready, and null
        /// before that.
        /// </summary>
        Api.Playlists Api.Library.Playlists
        {
            get { return EnsureLoaded() ? _library.PlaylistManager : null; }
        }

        public void DeleteHistory(IEnumerable<HistoryPlayBase> plays)
        {
            // The (BrokerId, HistoryPlayId) pairs are captured into an array before Post, so the
            // plays sequence is read at call time.
            var playids = plays.Select(x => Tuple.Create(x.BrokerId, x.HistoryPlayId)).ToArray();
            Post(() => _library.DeletePlays(playids));
        }

        public void DeleteHistory(IEnumerable<HistoryPlay> plays)
        {
            var playids = plays.Select(x => Tuple.Create(x.BrokerId, x.HistoryPlayId)).ToArray();
            Post(() => _library.DeletePlays(playids));
        }

        /// <summary>
        /// Deletes every play belonging to the profile after converting its Sooid to a profile
        /// Guid.
        /// </summary>
        public void DeleteHistory(System.Sooid profileid)
        {
            Post(() => _library.DeletePlays(profileid.ToProfileGuid()));
        }

        /// <summary>
        /// Moves the listed plays to the given profile. Success is posted once MovePlays returns,
        /// and no EnsureLoaded check runs first.
        /// </summary>
        public void MoveHistory(IEnumerable<HistoryPlayBase> plays, Api.Profile profile, ResultCallback cb_result)
        {
            var playids = plays.Select(x => Tuple.Create(x.BrokerId, x.HistoryPlayId)).ToArray();
            Post(clientcx =>
            {
                _library.MovePlays(playids, profile.ProfileId.ToProfileGuid());
                clientcx.Post(() => cb_result(Status.Success));
            });      
        }

        /// <summary>
        /// The parameterless DeletePlays call is used here, unlike the overloads above that name
        /// plays or a profile.
        /// </summary>
        public void DeleteHistory()
        {
            Post(() => _library.DeletePlays());
        }

        /// <summary>
        /// Maps a database file format to the dump media type. M4V and MP4 both map to HLS. Any
        /// format not listed throws InvalidOperationException.
        /// </summary>
        Eldelin.Msg.Music.Dump.MediaFileType _Convert(MusicDb.FileFormat format)
        {
            switch(format)
            {
                case MusicDb.FileFormat.M4A : return Eldelin.Msg.Music.Dump.MediaFileType.Raw__AAC;
                case MusicDb.FileFormat.M4V : return Eldelin.Msg.Music.Dump.MediaFileType.Raw__HLS;
                case MusicDb.FileFormat.MP4 : return Eldelin.Msg.Music.Dump.MediaFileType.Raw__HLS;
                case MusicDb.FileFormat.AIFF: return Eldelin.Msg.Music.Dump.MediaFileType.Raw__AIFF;
                case MusicDb.FileFormat.WAV : return Eldelin.Msg.Music.Dump.MediaFileType.Raw__WAV;
                case MusicDb.FileFormat.FLAC: return Eldelin.Msg.Music.Dump.MediaFileType.Raw__FLAC;
                case MusicDb.FileFormat.MP3 : return Eldelin.Msg.Music.Dump.MediaFileType.Raw__MP3;
                case MusicDb.FileFormat.MP2 : return Eldelin.Msg.Music.Dump.MediaFileType.Raw__MP2;
                case MusicDb.FileFormat.TS  : return Eldelin.Msg.Music.Dump.MediaFileType.Raw__TS;
                case MusicDb.FileFormat.Stream: return Eldelin.Msg.Music.Dump.MediaFileType.Raw__RadioStream;

                case MusicDb.FileFormat.DSD1: return Eldelin.Msg.Music.Dump.MediaFileType.Raw__DSD1;
                case MusicDb.FileFormat.DSD2: return Eldelin.Msg.Music.Dump.MediaFileType.Raw__DSD2;
                case MusicDb.FileFormat.DSD3: return Eldelin.Msg.Music.Dump.MediaFileType.Raw__DSD3;
            }

            throw new InvalidOperationException();
        }

        /// <summary>
        /// Builds the whole tracks CSV on the object's thread and returns it as one string.
        /// </summary>
        public void DumpTracksCSV(ResultCallback<string> cb_result)
        {
            Post(clientcx => 
            { 
                if (!EnsureLoaded(clientcx, cb_result))
                    return;

                var result = CSVDump.GenerateTracks(_library);
                
                clientcx.Post(() => cb_result(new Result<string>(result)));
            });
        }

        /// <summary>
        /// Builds the albums CSV in the same way as the tracks dump.
        /// </summary>
        public void DumpAlbumsCSV(ResultCallback<string> cb_result)
        {
            Post(clientcx => 
            { 
                if (!EnsureLoaded(clientcx, cb_result))
                    return;

                var result = CSVDump.GenerateAlbums(_library);
                
                clientcx.Post(() => cb_result(new Result<string>(result)));
            });
        }

        /// <summary>
        /// Reports that DumpToExcel2 is available. It is a constant, with no check of load state.
        /// </summary>
        public bool SupportsDumpToExcel2 { get { return true; } }

        /// <summary>
        /// Runs DumpToExcelUtility over the loaded library with the caller's spec and returns its
        /// result object.
        /// </summary>
        public void DumpToExcel2(DumpToExcelSpec spec, ResultCallback<DumpToExcelResult> cb_result)
        {
            Post(clientcx =>
            {
                if (!EnsureLoaded(clientcx, cb_result))
                    return;

                var result = DumpToExcelUtility.Dump(spec, _library);
                clientcx.Post(() => cb_result(new Result<DumpToExcelResult>(result)));
            });
        }

        public void DumpToExcel(DumpToExcelSpec spec, ResultCallback<byte[]> cb_result)
        {
            Post(clientcx =>
            {
                if (!EnsureLoaded(clientcx, cb_result))
                    return;

                clientcx.Post(() => cb_result(Base.Status.NotFound));
            });
        }
    }
}
