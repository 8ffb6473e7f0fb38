/*
 * Answers read requests against the music library: performers, albums, works, track-to-album
 * pairs, performers by name, spreadsheet dumps, import duplicate checks, export paths, extended
 * track info and album tracks. Most requests go through a small state object that carries the api,
 * the request arguments and the caller's cb_result. Most Run methods call EnsureLoaded first and
 * stop when it returns false. Otherwise they read the in-memory library or its Database, put the
 * outcome in a reply object, and hand that object's Reply to clientcx.Post, so cb_result runs
 * through the client context. Performer lookups can fall back to streaming metadata for ids the
 * local library cannot resolve. The batched extended-info request counts outstanding path
 * callbacks and replies once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eldelin.Broker.Api;
using Eldelin.Concurrency;
using Base;

namespace Eldelin.Broker.Music
{
    public partial class LibraryApi : Eldelin.Concurrency.SharedObject<LibraryApi, MediaThread>, Eldelin.Broker.Api.LocalLibrary, Eldelin.Broker.Api.Library
    {
        private sealed partial class bup
        {
            /// <summary>
            /// Builds ret parallel to performerids. Slot i holds the local performer for
            /// performerids[i] when it exists and HasReferences is true; otherwise the slot stays
            /// null and the id goes into missing. Example: ids [7, 9] where only 7 is local and
            /// referenced gives ret [p7, null] and missing [9]. The streaming lookup is tried only
            /// when the streaming context has at least one collection and something is missing.
            /// Otherwise ReplyLocal is posted at once.
            /// </summary>
            internal void GetPerformers(ClientContext clientcx)
            {
                GetPerformersState state = new GetPerformersState();
                state.owner = this;
                state.clientcx = clientcx;
                // When EnsureLoaded returns false the request ends here and no result is built.
                // cb_result and the client context are handed to EnsureLoaded.
                if (!urq.EnsureLoaded<IList<PerformerLite>>(state.clientcx, cb_result))
                {
                    return;
                }
                state.ret = new PerformerLite[performerids.Count];
                List<long> missing = new List<long>();
                for (int i = 0; i < performerids.Count; i++)
                {
                    long performerid = performerids[i];
                    LibraryPerformer performer = urq._library.GetPerformerById(performerid, true, false);
                    if (performer is not null && performer.HasReferences)
                    {
                        state.ret[i] = performer;
                    }
                    else
                    {
                        missing.Add(performerid);
                    }
                }
                if (urq._state.Metadata.StreamingContext.Collections.Count > 0 && missing.Count > 0)
                {
                    // OnStreamingPerformers fills the null slots of this same ret array, so ret
                    // must already be sized before this call. Nothing is posted here; the reply
                    // depends on the callback.
                    urq._state.Metadata.GetPerformerLites(missing, urq._state.Metadata.StreamingContext, new Base.ResultCallback<IList<PerformerLite>>(state.OnStreamingPerformers));
                    return;
                }
                state.clientcx.Post(new System.Action(state.ReplyLocal));
            }
        }

        /// <summary>
        /// Carries one GetPerformers request across the asynchronous streaming lookup. ret is the
        /// positional result, owner supplies performerids and cb_result, and clientcx is where the
        /// reply is posted.
        /// </summary>
        private sealed class GetPerformersState
        {
            public PerformerLite[] ret;
            public ClientContext clientcx;
            public bup owner;

            /// <summary>
            /// Maps every source id of every streaming performer to that performer, then fills only
            /// the null slots of ret whose requested id is in the map, so locally resolved entries
            /// are never replaced. When two streaming performers share a source id, the later one
            /// in result.Value wins. Example: ret [p7, null] for ids [7, 9] and a streaming
            /// performer with source ids {9, 12} gives ret [p7, s9]. A failed lookup still replies
            /// with a list built from ret, through ReplyFailure, not with an error status.
            /// </summary>
            internal void OnStreamingPerformers(Base.Result<IList<PerformerLite>> result)
            {
                if (result.IsSuccess)
                {
                    Dictionary<long, PerformerLite> bysourceid = new Dictionary<long, PerformerLite>();
                    foreach (PerformerLite streamingperformer in result.Value)
                    {
                        foreach (long sourceid in Eldelin.Broker.Extensions.GetSourceIds(streamingperformer))
                        {
                            bysourceid[sourceid] = streamingperformer;
                        }
                    }
                    for (int i = 0; i < owner.performerids.Count; i++)
                    {
                        PerformerLite found;
                        if (ret[i] is null && bysourceid.TryGetValue(owner.performerids[i], out found))
                        {
                            ret[i] = found;
                        }
                    }
                    clientcx.Post(new System.Action(ReplySuccess));
                    return;
                }
                clientcx.Post(new System.Action(ReplyFailure));
            }

            /// <summary>
            /// The three reply methods differ only in the predicate that filters ret before it
            /// becomes the list passed to cb_result. udf is used after a successful streaming
            /// lookup, udg after a failed one, and udh when no streaming lookup was made.
            /// </summary>
            internal void ReplySuccess()
            {
                owner.cb_result(ret.Where(LibraryApi.brr.tsf.udf).ToList());
            }

            internal void ReplyFailure()
            {
                owner.cb_result(ret.Where(LibraryApi.brr.tsf.udg).ToList());
            }

            internal void ReplyLocal()
            {
                owner.cb_result(ret.Where(LibraryApi.brr.tsf.udh).ToList());
            }
        }

        /// <summary>
        /// Resolves album ids against the local library. Each lookup result passes through the udi
        /// filter before the array is built, and GetAlbumsReply delivers the array.
        /// </summary>
        private sealed class GetAlbumsState
        {
            public LibraryApi api;
            public Base.ResultCallback<IList<AlbumLite>> cb_result;
            public IEnumerable<long> albumids;

            internal void Run(ClientContext clientcx)
            {
                GetAlbumsReply reply = new GetAlbumsReply();
                reply.owner = this;
                if (!api.EnsureLoaded<IList<AlbumLite>>(clientcx, cb_result))
                {
                    return;
                }
                // Select and Where keep input order, so the surviving albums follow the order of
                // albumids. albumids is enumerated exactly once, here.
                reply.albums = albumids.Select<long, AlbumLite>(LookupAlbum).Where(LibraryApi.brr.tsf.udi).ToArray();
                clientcx.Post(new System.Action(reply.Reply));
            }

            internal AlbumLite LookupAlbum(long albumid)
            {
                return api._library.GetAlbumById(albumid, false, false);
            }
        }

        /// <summary>
        /// Holds the computed array so that cb_result runs from clientcx.Post instead of inside
        /// Run. The other Reply classes below follow the same pattern.
        /// </summary>
        private sealed class GetAlbumsReply
        {
            public AlbumLite[] albums;
            public GetAlbumsState owner;

            internal void Reply()
            {
                owner.cb_result(albums);
            }
        }

        /// <summary>
        /// Same shape as the album request, with two differences. Each LibraryWork is filtered by
        /// udj and then projected to WorkLite by udk before the array is built. The lookup also
        /// passes true as its second argument, where the album lookup passes false.
        /// </summary>
        private sealed class GetWorksState
        {
            public LibraryApi api;
            public Base.ResultCallback<IList<WorkLite>> cb_result;
            public IEnumerable<long> workids;

            internal void Run(ClientContext clientcx)
            {
                GetWorksReply reply = new GetWorksReply();
                reply.owner = this;
                if (!api.EnsureLoaded<IList<WorkLite>>(clientcx, cb_result))
                {
                    return;
                }
                reply.works = workids.Select<long, LibraryWork>(LookupWork).Where(LibraryApi.brr.tsf.udj).Select<LibraryWork, WorkLite>(LibraryApi.brr.tsf.udk).ToArray();
                clientcx.Post(new System.Action(reply.Reply));
            }

            internal LibraryWork LookupWork(long workid)
            {
                return api._library.GetWorkById(workid, true, false);
            }
        }

        private sealed class GetWorksReply
        {
            public WorkLite[] works;
            public GetWorksState owner;

            internal void Reply()
            {
                owner.cb_result(works);
            }
        }

        /// <summary>
        /// Pairs each requested track Sooid with the AlbumId of its album. Tracks the library does
        /// not return are skipped, so the list can be shorter than trackids and is not
        /// index-aligned with it. Each pair keeps the caller's original Sooid, not the converted
        /// id.
        /// </summary>
        private sealed class GetTrackAlbumIdsState
        {
            public LibraryApi api;
            public Base.ResultCallback<IList<Tuple<Sooid, long>>> cb_result;
            public IEnumerable<Sooid> trackids;

            internal void Run(ClientContext clientcx)
            {
                GetTrackAlbumIdsReply reply = new GetTrackAlbumIdsReply();
                reply.owner = this;
                if (!api.EnsureLoaded<IList<Tuple<Sooid, long>>>(clientcx, cb_result))
                {
                    return;
                }
                reply.ret = new List<Tuple<Sooid, long>>();
                foreach (Sooid trackid in trackids)
                {
                    // The library lookup takes a long id, so the Sooid is converted with
                    // TinySooid.Get first.
                    long id = TinySooid.Get(trackid);
                    LibraryTrack track = api._library.GetTrackById(id, false, false);
                    if (track is not null)
                    {
                        reply.ret.Add(Tuple.Create<Sooid, long>(trackid, track.Album.AlbumId));
                    }
                }
                clientcx.Post(new System.Action(reply.Reply));
            }
        }

        private sealed class GetTrackAlbumIdsReply
        {
            public List<Tuple<Sooid, long>> ret;
            public GetTrackAlbumIdsState owner;

            internal void Reply()
            {
                owner.cb_result(ret);
            }
        }

        /// <summary>
        /// Finds performers whose merge key equals the merge key of keyname. Both sides go through
        /// KeyNameHelper.DefaultMergeKey with a null second argument, so a match means equal keys,
        /// not necessarily equal names.
        /// </summary>
        private sealed class FindPerformersByNameState
        {
            public LibraryApi api;
            public Base.ResultCallback<IList<PerformerLite>> cb_result;
            public string keyname;

            internal void Run(ClientContext clientcx)
            {
                FindPerformersByNameReply reply = new FindPerformersByNameReply();
                reply.owner = this;
                if (!api.EnsureLoaded<IList<PerformerLite>>(clientcx, cb_result))
                {
                    return;
                }
                reply.mergekey = KeyNameHelper.DefaultMergeKey(keyname, (string)null);
                // Scans every performer in the index and recomputes each performer's merge key on
                // every request. The query key is computed once above and read through
                // reply.MatchesMergeKey.
                reply.ret = api._library.Index.Performers.Where(reply.MatchesMergeKey).Select<LibraryPerformer, PerformerLite>(LibraryApi.brr.tsf.udo).ToList();
                clientcx.Post(new System.Action(reply.Reply));
            }
        }

        private sealed class FindPerformersByNameReply
        {
            public string mergekey;
            public List<PerformerLite> ret;
            public FindPerformersByNameState owner;

            internal bool MatchesMergeKey(LibraryPerformer performer)
            {
                return mergekey == KeyNameHelper.DefaultMergeKey(performer.Name, (string)null);
            }

            internal void Reply()
            {
                owner.cb_result(ret);
            }
        }

        /// <summary>
        /// Builds a spreadsheet from the library and metadata through ExcelDump.DumpToExcel, and
        /// the outcome arrives in the callback. A null byte array becomes a NotFound status; any
        /// other array is returned with the .xlsx extension. Both outcomes are posted to clientcx
        /// before cb_result runs.
        /// </summary>
        private sealed class DumpToExcelState
        {
            public LibraryApi api;
            public Base.ResultCallback<DumpToExcelResult> cb_result;
            public DumpToExcelSpec spec;

            internal void Run(ClientContext clientcx)
            {
                if (!api.EnsureLoaded<DumpToExcelResult>(clientcx, cb_result))
                {
                    return;
                }
                ExcelDump.DumpToExcel(api._library, api._state.Metadata, spec, new Callback<byte[]>((byte[] xls) =>
                {
                    if (xls == null)
                    {
                        clientcx.Post(new System.Action(() => cb_result((Base.Result<DumpToExcelResult>)Base.Status.NotFound)));
                        return;
                    }
                    DumpToExcelResult result = new DumpToExcelResult() { Data = xls, FileExtension = ".xlsx" };
                    clientcx.Post(new System.Action(() => cb_result(result)));
                }));
            }
        }

        /// <summary>
        /// Produces one status per candidate, in candidate order, naming a library track that
        /// already has the same file signature. A candidate with no FileSignature, or one
        /// SHA1Hash.Get returns no value for, gets DuplicateOf null.
        /// </summary>
        private sealed class CheckImportCandidatesState
        {
            public LibraryApi api;
            public Base.ResultCallback<IList<ImportCandidateStatus>> cb_result;
            public IEnumerable<ImportCandidate> candidates;

            internal void Run(ClientContext clientcx)
            {
                CheckImportCandidatesReply reply = new CheckImportCandidatesReply();
                reply.owner = this;
                if (!api.EnsureLoaded<IList<ImportCandidateStatus>>(clientcx, cb_result))
                {
                    return;
                }
                reply.ret = new List<ImportCandidateStatus>();
                foreach (ImportCandidate candidate in candidates)
                {
                    LibraryTrack duplicate = null;
                    if (candidate.FileSignature != null)
                    {
                        Base.SHA1Hash? signature = Base.SHA1Hash.Get(candidate.FileSignature);
                        if (signature.HasValue)
                        {
                            // Among the file keys for this hash, the first one that is a track,
                            // resolves in the library and HasReferences is taken. Resetting
                            // duplicate to null after a rejected entry keeps a missing or
                            // unreferenced track from being reported when the loop runs out.
                            foreach (FileKeyData filekey in api._library.Database.GetFileKeyData(signature.Value))
                            {
                                if (filekey.IsTrack)
                                {
                                    duplicate = api._library.GetTrackById(filekey.ObjectId, false, false);
                                    if (duplicate is not null && duplicate.HasReferences)
                                    {
                                        break;
                                    }
                                    duplicate = null;
                                }
                            }
                        }
                    }
                    reply.ret.Add(new ImportCandidateStatus() { LocalFilePath = candidate.LocalFilePath, DuplicateOf = duplicate });
                }
                clientcx.Post(new System.Action(reply.Reply));
            }
        }

        private sealed class CheckImportCandidatesReply
        {
            public List<ImportCandidateStatus> ret;
            public CheckImportCandidatesState owner;

            internal void Reply()
            {
                owner.cb_result(ret);
            }
        }

        /// <summary>
        /// Completes an export list. ret must already hold entries whose Track, and every
        /// duplicate's Track, is a LibraryTrack, because FillPaths casts them directly. FillPaths
        /// runs on the CallingThread it receives, and the reply then makes two hops: first to cx
        /// through ReturnToClient, then to clientcx through Reply.
        /// </summary>
        private sealed class ExportTracksState
        {
            public List<TrackExportInfo> ret;
            public LibraryApi api;
            public ClientContext clientcx;
            public Base.ResultCallback<IList<TrackExportInfo>> cb_result;

            internal void FillPaths(CallingThread cx)
            {
                foreach (TrackExportInfo info in ret)
                {
                    LibraryTrack track = (LibraryTrack)info.Track;
                    Eldelin.Storage.IStorageBackend backend = api._state.Storage.GetStorageBackendById(track.StorageBackendId);
                    Sooid filekey = TinySooid.Get(track.FileKey);
                    // FilePath is null when no storage backend has the track's StorageBackendId.
                    // HttpPath below is built either way.
                    info.FilePath = backend is null ? null : backend.GetLocalPathSync(filekey);
                    // HttpPath has the form /file/{backend id}/{encoded file key}{suffix from
                    // _FakeFileExtension for the track's FileFormat}.
                    info.HttpPath = string.Concat("/file/", track.StorageBackendId.ToString(), "/", Sooid.Encode(filekey), LibraryApi._FakeFileExtension(track.FileFormat));
                    // Duplicates get the same path treatment as the main track before they are
                    // filtered.
                    foreach (TrackExportInfo duplicateinfo in info.DuplicateTracks)
                    {
                        LibraryTrack duplicatetrack = (LibraryTrack)duplicateinfo.Track;
                        Eldelin.Storage.IStorageBackend duplicatebackend = api._state.Storage.GetStorageBackendById(duplicatetrack.StorageBackendId);
                        Sooid duplicatefilekey = TinySooid.Get(duplicatetrack.FileKey);
                        duplicateinfo.FilePath = duplicatebackend is null ? null : duplicatebackend.GetLocalPathSync(duplicatefilekey);
                        duplicateinfo.HttpPath = string.Concat("/file/", duplicatetrack.StorageBackendId.ToString(), "/", Sooid.Encode(duplicatefilekey), LibraryApi._FakeFileExtension(duplicatetrack.FileFormat));
                    }
                    // Duplicates are filtered by ufg only after their paths are set, and ret
                    // itself is pruned by ufh after the loop, so both predicates see filled paths.
                    info.DuplicateTracks = info.DuplicateTracks.Where(LibraryApi.brr.tsf.ufg).ToList();
                }
                ret.RemoveAll(LibraryApi.brr.tsf.ufh);
                // Posting ReturnToClient onto cx, which then posts Reply to clientcx, means
                // cb_result is never called from inside FillPaths.
                cx.Post(new System.Action(ReturnToClient), (string)null, (string)null);
            }

            internal void ReturnToClient()
            {
                clientcx.Post(new System.Action(Reply));
            }

            internal void Reply()
            {
                cb_result(ret);
            }
        }

        /// <summary>
        /// Gets extended info for one track. Run resolves the track and asks _GetPath for its
        /// display and local paths, and GetExtendedTrackInfoPath finishes the work when those paths
        /// arrive. A track missing from the library and a track with no stored TrackLiteData both
        /// end as NotFound, through separate reply methods.
        /// </summary>
        private sealed class GetExtendedTrackInfoState
        {
            public LibraryApi api;
            public Base.ResultCallback<ExtendedTrackInfo> cb_result;
            public long trackid;
            public ExtendedTrackInfoIntent intent;

            internal void Run(ClientContext clientcx)
            {
                GetExtendedTrackInfoPath pending = new GetExtendedTrackInfoPath();
                pending.owner = this;
                pending.clientcx = clientcx;
                if (!api.EnsureLoaded<ExtendedTrackInfo>(pending.clientcx, cb_result))
                {
                    return;
                }
                pending.librarytrack = api._library.GetTrackById(trackid, false, false);
                if (pending.librarytrack is not null)
                {
                    // The request continues in pending.OnPath. Nothing is posted here, so the
                    // reply depends on _GetPath invoking that callback.
                    api._GetPath(pending.librarytrack, new Callback<string, string>(pending.OnPath));
                    return;
                }
                pending.clientcx.Post(new System.Action(ReplyTrackMissing));
            }

            internal void ReplyTrackDataMissing()
            {
                cb_result((Base.Result<ExtendedTrackInfo>)Base.Status.NotFound);
            }

            internal void ReplyTrackMissing()
            {
                cb_result((Base.Result<ExtendedTrackInfo>)Base.Status.NotFound);
            }
        }

        /// <summary>
        /// Holds the resolved track and the client context between Run and the path callback.
        /// </summary>
        private sealed class GetExtendedTrackInfoPath
        {
            public LibraryTrack librarytrack;
            public ClientContext clientcx;
            public GetExtendedTrackInfoState owner;

            /// <summary>
            /// With the Display intent, tags are read only for tracks whose ContentSource is File
            /// and are passed through CleanFileTagsForDisplay; other tracks get null tags. Any
            /// other intent reads the raw tags, or null when none are stored. The extended info is
            /// built only when the Database has TrackLiteData for the track.
            /// </summary>
            internal void OnPath(string display_path, string local_path)
            {
                Base.MultiDictionary<string, string> tags = null;
                if (owner.intent == ExtendedTrackInfoIntent.Display)
                {
                    if (librarytrack.ContentSource == MediaSource.File && owner.api._library.Database.TryGetTags(TinySooid.Get(librarytrack.TrackId), out tags))
                    {
                        tags = Eldelin.Extensions.CleanFileTagsForDisplay(tags);
                    }
                    else
                    {
                        tags = null;
                    }
                }
                else if (!owner.api._library.Database.TryGetTags(TinySooid.Get(librarytrack.TrackId), out tags))
                {
                    tags = null;
                }
                TrackLiteData data;
                if (owner.api._library.Database.TryGetValue(librarytrack.TrackId, out data))
                {
                    GetExtendedTrackInfoReply reply = new GetExtendedTrackInfoReply();
                    reply.owner = this;
                    reply.extinfo = new LibraryTrackExtendedInfo(librarytrack, display_path, local_path, data, tags);
                    clientcx.Post(new System.Action(reply.Reply));
                    return;
                }
                clientcx.Post(new System.Action(owner.ReplyTrackDataMissing));
            }
        }

        private sealed class GetExtendedTrackInfoReply
        {
            public LibraryTrackExtendedInfo extinfo;
            /// <summary>
            /// Reply reaches cb_result through owner.owner, the GetExtendedTrackInfoState that
            /// started the request.
            /// </summary>
            public GetExtendedTrackInfoPath owner;

            internal void Reply()
            {
                owner.owner.cb_result(extinfo);
            }
        }

        private sealed class GetExtendedTrackInfosState
        {
            public LibraryApi api;
            public Base.ResultCallback<IList<ExtendedTrackInfo>> cb_result;
            public long[] trackids;
            public ExtendedTrackInfoIntent intent;

            internal void Run(ClientContext clientcx)
            {
                GetExtendedTrackInfosBatch batch = new GetExtendedTrackInfosBatch();
                batch.owner = this;
                batch.clientcx = clientcx;
                if (!api.EnsureLoaded<IList<ExtendedTrackInfo>>(batch.clientcx, cb_result))
                {
                    return;
                }
                // remaining starts at one more than the number of ids. Each id releases one count:
                // at once when the track is missing, or later from OnPath. Run releases the extra
                // count after the loop, so the reply cannot be posted while ids are still being
                // issued, even if _GetPath calls back immediately. Example: 3 ids give remaining
                // 4, three item finishes bring it to 1, and the final call brings it to 0 and
                // posts Reply. An empty trackids array starts at 1 and replies with an empty list.
                batch.remaining = trackids.Length + 1;
                batch.ret = new List<ExtendedTrackInfo>();
                batch.finish = new Thunk(batch.FinishOne);
                foreach (long trackid in trackids)
                {
                    GetExtendedTrackInfosItem item = new GetExtendedTrackInfosItem();
                    item.batch = batch;
                    item.librarytrack = api._library.GetTrackById(trackid, false, false);
                    if (item.librarytrack is not null)
                    {
                        api._GetPath(item.librarytrack, new Callback<string, string>(item.OnPath));
                    }
                    else
                    {
                        item.batch.finish();
                    }
                }
                batch.finish();
            }
        }

        /// <summary>
        /// Shared by all items of one batch. ret collects results in the order the path callbacks
        /// finish, not in trackids order.
        /// </summary>
        private sealed class GetExtendedTrackInfosBatch
        {
            public int remaining;
            public ClientContext clientcx;
            public List<ExtendedTrackInfo> ret;
            public Thunk finish;
            public GetExtendedTrackInfosState owner;

            /// <summary>
            /// Only the call that brings remaining to exactly zero posts Reply, so the reply is
            /// sent once.
            /// </summary>
            internal void FinishOne()
            {
                if (--remaining == 0)
                {
                    clientcx.Post(new System.Action(Reply));
                }
            }

            internal void Reply()
            {
                owner.cb_result(ret);
            }
        }

        /// <summary>
        /// Per-track counterpart of GetExtendedTrackInfoPath, with two differences. Missing tags
        /// become an empty MultiDictionary rather than null. A track without TrackLiteData is left
        /// out of ret instead of failing the whole request.
        /// </summary>
        private sealed class GetExtendedTrackInfosItem
        {
            public LibraryTrack librarytrack;
            public GetExtendedTrackInfosBatch batch;

            internal void OnPath(string display_path, string local_path)
            {
                Base.MultiDictionary<string, string> tags = null;
                if (batch.owner.intent == ExtendedTrackInfoIntent.Display)
                {
                    if (librarytrack.ContentSource == MediaSource.File && batch.owner.api._library.Database.TryGetTags(TinySooid.Get(librarytrack.TrackId), out tags))
                    {
                        tags = Eldelin.Extensions.CleanFileTagsForDisplay(tags);
                    }
                    else
                    {
                        tags = new Base.MultiDictionary<string, string>();
                    }
                }
                else if (!batch.owner.api._library.Database.TryGetTags(TinySooid.Get(librarytrack.TrackId), out tags))
                {
                    tags = new Base.MultiDictionary<string, string>();
                }
                TrackLiteData data;
                if (batch.owner.api._library.Database.TryGetValue(librarytrack.TrackId, out data))
                {
                    LibraryTrackExtendedInfo extinfo = new LibraryTrackExtendedInfo(librarytrack, display_path, local_path, data, tags);
                    batch.ret.Add(extinfo);
                }
                // finish runs whether or not an entry was added, so each resolved track releases
                // its count exactly once.
                batch.finish();
            }
        }

        /// <summary>
        /// Looks up the album by albumid.AlbumId, and an unknown album answers NotFound. Otherwise
        /// TracksInOrder is filtered by ufj and projected to TrackLite by ufk, keeping album order.
        /// </summary>
        private sealed class GetAlbumTracksState
        {
            public LibraryApi api;
            public Base.ResultCallback<IList<TrackLite>> cb_result;
            public AlbumBase albumid;

            internal void Run(ClientContext clientcx)
            {
                if (!api.EnsureLoaded<IList<TrackLite>>(clientcx, cb_result))
                {
                    return;
                }
                LibraryAlbum album = api._library.GetAlbumById(albumid.AlbumId, false, false);
                if (album is null)
                {
                    clientcx.Post(new System.Action(ReplyNotFound));
                    return;
                }
                GetAlbumTracksReply reply = new GetAlbumTracksReply();
                reply.owner = this;
                reply.tracks = album.TracksInOrder.Where(LibraryApi.brr.tsf.ufj).Select<LibraryTrack, TrackLite>(LibraryApi.brr.tsf.ufk).ToList();
                clientcx.Post(new System.Action(reply.Reply));
            }

            internal void ReplyNotFound()
            {
                cb_result((Base.Result<IList<TrackLite>>)Base.Status.NotFound);
            }
        }

        private sealed class GetAlbumTracksReply
        {
            public List<TrackLite> tracks;
            public GetAlbumTracksState owner;

            internal void Reply()
            {
                owner.cb_result(tracks);
            }
        }

        private sealed partial class byx
        {
            public LibraryApi vdo;
            public Base.ResultCallback<IList<TrackLite>> cb_result;
            public AlbumBase albumid;
            public System.Action vdp;
        }
    }
}
