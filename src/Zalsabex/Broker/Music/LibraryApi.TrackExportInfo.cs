/*
 * Builds library dumps and per-track export data, running each request on the library's own
 * context through Post and handing results back on the caller's clientcx. Dump copies the track,
 * album, performer and storage-backend lists on that context, then finishes the per-track database
 * and tag work on a thread-pool worker. The result is posted back through mediacx and then
 * clientcx. The GetTrackExportInfoFor* methods turn references into library objects, expand them
 * to playback tracks and pass them to _FinishGetTrackExportInfo. That method removes duplicate
 * tracks, works out album track counts and builds file tags with _MakeTags. A null argument is
 * reported straight away on the calling thread, while every other result arrives asynchronously.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;

using Base;
using PribeNia;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Music;
using Zalsabex.Concurrency;
using Zalsabex.FileSystem;
using Zalsabex.Http;
using Zalsabex.Media;
using Zalsabex.Metadata;
using Zalsabex.ServiceProxies.DiscoveryService;
using Zalsabex.ServiceProxies.MetadataService2;
using Zalsabex.Storage;
using Eldelin;
using Eldelin.Msg;
using CreditType = Zalsabex.Broker.Api.CreditType;
using MetadataLookupStatus = Eldelin.Msg.Music.Dump.MetadataLookupStatus;
using FileFormat = Zalsabex.Broker.Api.FileFormat;
using Status = Base.Status;
using Utils = Base.Utils;

namespace Zalsabex.Broker.Music
{
    public partial class LibraryApi : SharedObject<LibraryApi, MediaThread>, Zalsabex.Broker.Api.LocalLibrary, Zalsabex.Broker.Api.Library
    {
        public void Dump(ResultCallback<Eldelin.Msg.Music.Dump.Collection> cb_result)
        {
            // clientcx is the caller's context; every result below is delivered by posting to it,
            // so callbacks never run on the library or pool threads.
            Post(delegate (ClientContext clientcx)
            {
                // When EnsureLoaded returns false, this delegate stops and posts nothing more
                // itself.
                if (!EnsureLoaded(clientcx, cb_result))
                    return;
                Debug.WriteInfo("Dumping Collection");

                // This is the first stage of the dump. Ids are wrapped with FakeSooid here so the
                // pool worker can unwrap them back to longs and re-encode them as TinySooid.
                List<Eldelin.Msg.Music.Dump.Track> tmptracks = new List<Eldelin.Msg.Music.Dump.Track>();

                foreach (LibraryTrack track in _library.Index.Tracks)
                {
                    // A track with no file format is logged and left out of the dump completely,
                    // so it is also missing from the progress count.
                    if (track.FileFormat == null)
                    {
                        Debug.WriteWarning("warning: null file format for {0}", track);
                        continue;
                    }
                    tmptracks.Add(new Eldelin.Msg.Music.Dump.Track
                    {
                        TrackId = FakeSooid.Get(track.TrackId),
                        StorageBackendId = track.StorageBackendId,
                        MediaFile = new Eldelin.Msg.Music.Dump.MediaFile
                        {
                            FileKey = FakeSooid.Get(track.FileKey),
                            Type = _Convert(track.FileFormat.Value),
                            Signature = track.Signature == null ? null : track.Signature.Value.ToByteArray()
                        }
                    });
                }

                // Album and performer ids and the backend list are copied into arrays or lists
                // with ToArray and ToList here, so the pool worker below reads these copies and
                // not the live index or storage manager.
                long[] album_ids = (from x in _library.Index.Albums select x.AlbumId).ToArray();
                long[] performer_ids = (from x in _library.Index.Performers select x.PerformerId).ToArray();
                var storagebackends = (from x in _storagemanager.Backends
                                       select new Eldelin.Msg.Music.Dump.StorageBackend
                                       {
                                           StorageBackendId = x.StorageBackend.UniqueId,
                                           DisplayName = x.StorageBackend.DisplayName,
                                           Type = Utils.Parse<Eldelin.Msg.Music.Dump.StorageBackendType>(x.StorageBackend.Type)
                                       }).ToList();

                Debug.WriteInfo("Posting to bg thread to finish");
                // The per-track work moves to a thread-pool worker; mediacx is the context this
                // worker uses to hop back before the client callback.
                CallingThread.Current.DoThreadPoolWork(delegate (CallingThread mediacx)
                {
                    // The dump format version is fixed at 4 for every dump produced here.
                    var ret = new Eldelin.Msg.Music.Dump.Collection
                    {
                        Version = 4,
                        Albums = (from x in album_ids select TinySooid.Get(x)).ToArray(),
                        Performers = (from x in performer_ids select TinySooid.Get(x)).ToArray(),
                        StorageBackends = storagebackends
                    };
                    int i = 0;
                    foreach (var track in tmptracks)
                    {
                        var mf = track.MediaFile;

                        // The FakeSooid wrapper is turned back into the raw long id, used for the
                        // database lookup, and then stored again on the track as a TinySooid.
                        long track_id = FakeSooid.Get(track.TrackId);
                        track.TrackId = TinySooid.Get(track_id);

                        mf.FileKey = TinySooid.Get(FakeSooid.Get(mf.FileKey));

                        TrackLiteData data;
                        // A track with no entry in _library.Database is never added to ret.Tracks,
                        // so the dump can hold fewer tracks than tmptracks.
                        if (_library.Database.TryGetValue(track_id, out data))
                        {
                            mf.ClumpingPath = data.ClumpingData.ClumpingPath;
                            // Size is always written as 0 in the dump.
                            mf.Size = 0;

                            MultiDictionary<string, string> tags;
                            if (_library.Database.TryGetTags(track.TrackId, out tags))
                                foreach (var t in tags)
                                    foreach (var v in t)
                                        mf.Tags.Add(new Eldelin.Msg.Music.Dump.Tag { Key = t.Key, Value = v });
                            track.MetadataTrackId = TinySooid.Get(data.MetadataTrackId);
                            // The lookup status is parsed only when one is stored; otherwise the
                            // dump field keeps its default value.
                            if (data.MetadataLookupStatus != null)
                                track.MetadataLookupStatus = Utils.Parse<MetadataLookupStatus>(data.MetadataLookupStatus.Value);
                            track.MetadataLookupStatusTimestamp = data.MetadataLookupStatusTimestamp;

                            ret.Tracks.Add(track);
                            // i counts only tracks that were added, so a log line appears after
                            // every 10,000 dumped tracks, not every 10,000 scanned.
                            if (++i % 10000 == 0)
                                Debug.WriteInfo("Dumped {0} tracks", i);
                        }
                    }
                    Debug.WriteInfo("Done");
                    // The result goes back through mediacx first and then clientcx, so cb_result
                    // runs on the client's context and not on the pool thread.
                    mediacx.Post(delegate { clientcx.Post(delegate { cb_result(ret); }); });
                });
            });
        }

        /// <summary>
        /// For each file determine if an equivalent version is already in the library.
        /// </summary>
        public void FindImportDuplicates(IEnumerable<ImportCandidate> candidates, ResultCallback<IList<ImportCandidateStatus>> cb_result)
        {
            // No EnsureLoaded check is made here; all the work, including reporting through
            // cb_result, is left to GetImportCandidateStatus.
            Post(delegate (ClientContext clientcx)
            {
                GetImportCandidateStatus(clientcx, cb_result, candidates);
            });
        }

        public void GetTrackIds(IEnumerable<long> ids, ResultCallback<IEnumerable<long>> cb_result)
        {
            Post(delegate (ClientContext clientcx)
            {
                if (!EnsureLoaded(clientcx, cb_result))
                    return;
                // The lookup runs on the library context, and only the wrapped result is posted
                // back to the client.
                var trackids = _library.GetTrackIds(ids);
                clientcx.Post(delegate { cb_result(new Result<IEnumerable<long>>(trackids)); });
            });
        }

        public void GetTrackExportInfoForAlbums(IEnumerable<AlbumBase> ealbums, ResultCallback<IList<TrackExportInfo>> cb_result)
        {
            // A null collection is rejected synchronously on the calling thread, before anything
            // is posted; the sibling export methods follow the same pattern.
            if (ealbums == null)
            {
                cb_result(new Result<IList<TrackExportInfo>>(Status.InvalidArgument, "got null ealbums parameter in GetTrackExportInfoForAlbums"));
                return;
            }
            Post(delegate (ClientContext clientcx)
            {
                if (!EnsureLoaded(clientcx, cb_result))
                    return;
                // References whose id resolves to null are dropped silently, so unknown albums
                // shrink the result instead of failing the call.
                var albums = (from x in SelectRefIds(ealbums, (y => y.AlbumId)) select _library.GetAlbumById(x, false, false)).Where(x => x != null).ToList();
                // Every export variant passes Sooid.Empty as the first argument to its
                // LibraryUtils expansion call.
                _FinishGetTrackExportInfo(clientcx, LibraryUtils.GetPlaybackTracks(Sooid.Empty, albums), cb_result);
            });
        }

        public void GetTrackExportInfoForTracks(IEnumerable<TrackBase> etracks, ResultCallback<IList<TrackExportInfo>> cb_result)
        {
            if (etracks == null)
            {
                cb_result(new Result<IList<TrackExportInfo>>(Status.InvalidArgument, "got null etracks parameter in GetTrackExportInfoForTracks"));
                return;
            }
            Post(delegate (ClientContext clientcx)
            {
                if (!EnsureLoaded(clientcx, cb_result))
                    return;
                // Tracks are also expanded through GetPlaybackTracks instead of being passed on
                // directly, so they go through the same selection as the other inputs.
                var tracks = (from x in SelectRefIds(etracks, (y => y.TrackId)) select _library.GetTrackById(x, false, false)).Where(x => x != null).ToList();
                _FinishGetTrackExportInfo(clientcx, LibraryUtils.GetPlaybackTracks(Sooid.Empty, tracks), cb_result);
            });
        }

        public void GetTrackExportInfoForWorks(IEnumerable<WorkBase> eworks, ResultCallback<IList<TrackExportInfo>> cb_result)
        {
            if (eworks == null)
            {
                cb_result(new Result<IList<TrackExportInfo>>(Status.InvalidArgument, "got null eworks parameter in GetTrackExportInfoForWorks"));
                return;
            }
            Post(delegate (ClientContext clientcx)
            {
                if (!EnsureLoaded(clientcx, cb_result))
                    return;
                var works = (from x in SelectRefIds(eworks, ((y) => y.WorkId)) select _library.GetWorkById(x, false, false)).Where(x => x != null).ToList();
                // Works are the only input that uses the four-argument GetPlaybackTracks overload,
                // called with true and false.
                _FinishGetTrackExportInfo(clientcx, LibraryUtils.GetPlaybackTracks(Sooid.Empty, works, true, false), cb_result);
            });
        }

        public void GetTrackExportInfoForPerformances(IEnumerable<PerformanceBase> eperformances, ResultCallback<IList<TrackExportInfo>> cb_result)
        {
            if (eperformances == null)
            {
                cb_result(new Result<IList<TrackExportInfo>>(Status.InvalidArgument, "got null eperformances parameter in GetTrackExportInfoForPerformances"));
                return;
            }
            Post(delegate (ClientContext clientcx)
            {
                if (!EnsureLoaded(clientcx, cb_result))
                    return;
                // GetPerformanceById takes one flag less than the other lookups; null results are
                // filtered out in the same way.
                var performances = (from x in SelectRefIds(eperformances, (y => y.PerformanceId)) select _library.GetPerformanceById(x, false)).Where(x => x != null).ToList();
                _FinishGetTrackExportInfo(clientcx, LibraryUtils.GetPlaybackTracks(Sooid.Empty, performances), cb_result);
            });
        }

        public void GetTrackExportInfoForComposers(IEnumerable<PerformerBase> eperformers, ResultCallback<IList<TrackExportInfo>> cb_result)
        {
            if (eperformers == null)
            {
                cb_result(new Result<IList<TrackExportInfo>>(Status.InvalidArgument, "got null eperformers parameter in GetTrackExportInfoForComposers"));
                return;
            }
            Post(delegate (ClientContext clientcx)
            {
                if (!EnsureLoaded(clientcx, cb_result))
                    return;
                var performers = (from x in SelectRefIds(eperformers, (y => y.PerformerId)) select _library.GetPerformerById(x, false, false)).Where(x => x != null).ToList();
                // This is the same performer resolution as GetTrackExportInfoForPerformers; only
                // the LibraryUtils call that expands performers to tracks is different.
                _FinishGetTrackExportInfo(clientcx, LibraryUtils.GetPlaybackTracksForComposers(Sooid.Empty, performers, false, false), cb_result);
            });
        }

        public void GetTrackExportInfoForPerformers(IEnumerable<PerformerBase> eperformers, ResultCallback<IList<TrackExportInfo>> cb_result)
        {
            if (eperformers == null)
            {
                cb_result(new Result<IList<TrackExportInfo>>(Status.InvalidArgument, "got null eperformers parameter in GetTrackExportInfoForPerformers"));
                return;
            }
            Post(delegate (ClientContext clientcx)
            {
                if (!EnsureLoaded(clientcx, cb_result))
                    return;

                var performers = (from x in SelectRefIds(eperformers, (y => y.PerformerId)) select _library.GetPerformerById(x, false, false)).Where(x => x != null).ToList();
                // Performers are expanded with GetPlaybackTracksRequireMainAlbums, while composers
                // above use GetPlaybackTracksForComposers.
                _FinishGetTrackExportInfo(clientcx, LibraryUtils.GetPlaybackTracksRequireMainAlbums(Sooid.Empty, performers), cb_result);
            });
        }

        #region LibraryApi.BrokerSharing

        /// <summary>
        /// This is a constant, so link sharing is reported as supported for every instance.
        /// </summary>
        public bool SupportsLinkSharing { get { return true; } }

        #endregion

        private MusicTags _MakeTags(LibraryTrack track)
        {
            var albumartist = LibraryUtils.StripLinks(track.Album.PerformedBy);
            // Artist is built from performer, conductor and ensemble credits, with duplicates
            // removed and joined by commas, for example "A, B". If no such credit exists, or every
            // name is blank, the album artist is used instead.
            var performers = string.Join(", ", (from x in track.Credits where x.Type == Zalsabex.Broker.Api.CreditType.Performer || x.Type == Zalsabex.Broker.Api.CreditType.Conductor || x.Type == Zalsabex.Broker.Api.CreditType.Ensemble select x.Performer.Name).Distinct().ToArray());
            if (string.IsNullOrWhiteSpace(performers))
                performers = albumartist;
            // The album flags are set to true or null, never false, so a flag that does not apply
            // is left unset rather than written as negative.
            return new MusicTags
            {
                Artist = performers,
                AlbumArtist = albumartist,
                Album = (track.Album != null) ? track.Album.Title : null,
                Title = track.Title,
                IsMusic = true,
                MediaNumber = track.MediaNumber,
                TrackNumber = track.TrackNumber,
                AlbumPerformers = (from x in track.Credits where x.Type == Zalsabex.Broker.Api.CreditType.Performer select x.Performer.Name).Distinct().ToList(),
                Performers = (from x in track.Credits where x.Type == Zalsabex.Broker.Api.CreditType.Performer select x.Performer.Name).Distinct().ToList(),
                Composers = (from x in track.Credits where x.Type == Zalsabex.Broker.Api.CreditType.Composer select x.Performer.Name).Concat(track.Performance != null ? from y in track.Performance.Work.Composers select y.Name : new string[] { }).Distinct().ToList(),
                Conductors = (from x in track.Credits where x.Type == Zalsabex.Broker.Api.CreditType.Conductor select x.Performer.Name).Distinct().ToList(),
                Ensembles = (from x in track.Credits where x.Type == Zalsabex.Broker.Api.CreditType.Ensemble select x.Performer.Name).Distinct().ToList(),
                IsCompilation = track.Album.IsCompilation ? true : (bool?)null,
                IsSingle = track.Album.Type == AlbumType.Single ? true : (bool?)null,
                IsExtendedPlay = track.Album.Type == AlbumType.ExtendedPlay ? true : (bool?)null,
                IsSoundtrack = track.Album.Type == AlbumType.Soundtrack ? true : (bool?)null,
                Genres = (from x in track.Album.Genres select x.Name).Distinct().ToList(),
                ZalsabexAlbumTags = (from x in track.Album.Tags select x.Name).Distinct().ToList(),
                ZalsabexTrackTags = (from x in track.Tags select x.Name).Distinct().ToList(),
                ReleaseDate = track.Album != null ? track.Album.Date : NullDateValue.Empty,
                OriginalReleaseDate = track.Album != null ? track.Album.OriginalReleaseDate : NullDateValue.Empty
            };
        }

        /// <summary>
        /// This method runs on the library context, and it builds the whole result there before
        /// handing off.
        /// </summary>
        private void _FinishGetTrackExportInfo(ClientContext clientcx, IEnumerable<LibraryTrack> tracks, ResultCallback<IList<TrackExportInfo>> cb_result)
        {
            // trackids records which track ids have already been emitted, so a track reached
            // through overlapping inputs is exported only once.
            var trackids = new HashSet<long>();

            // An album gets a track count only when its highest track number is no greater than
            // its track count. For example, tracks numbered 1 to 10 with 10 tracks store 10, but
            // numbering up to 12 with 10 tracks stores nothing.
            var album_track_count = new Dictionary<long, int>();
            foreach (var track in tracks)
                if (!album_track_count.ContainsKey(track.Album.AlbumId))
                {
                    int maxTrackNumber = track.Album.Tracks.Select(x => x.TrackNumber).Max();
                    int tracksCount = track.Album.Tracks.Count;

                    if (maxTrackNumber <= tracksCount)
                        album_track_count[track.Album.AlbumId] = tracksCount;
                }

            var ret = new List<TrackExportInfo>();
            foreach (var track in tracks)
            {
                // Only local tracks are exported, and Add returns false for an id already seen,
                // which skips the repeat.
                if (track.IsLocal && trackids.Add(track.TrackId))
                {
                    var mtags = _MakeTags(track);
                    // Track and media numbers are set again after _MakeTags; TrackCount is set
                    // only when the album earned an entry in album_track_count.
                    mtags.TrackNumber = track.TrackNumber;
                    int trackcount;
                    if (album_track_count.TryGetValue(track.Album.AlbumId, out trackcount))
                        mtags.TrackCount = trackcount;
                    mtags.MediaNumber = track.MediaNumber;
                    // MediaCount always comes from the album, even when TrackCount is left unset.
                    mtags.MediaCount = track.Album.MediaCount;

                    var ret_track = new TrackExportInfo
                    {
                        TrackId = TinySooid.Get(track.TrackId),
                        Format = Utils.Parse<FileFormat>(track.FileFormat),
                        Track = track,
                        FileTags = mtags.ToCleanTags().SelectMany(x => x.Select(v => Tuple.Create(x.Key, v))).ToList(),
                        MQAOriginalSampleRate = track.MQASampleRate
                    };
                    ret.Add(ret_track);
                }
            }

            // Only the delivery happens on the pool worker: ret is already complete, and the
            // worker just posts the callback to clientcx.
            CallingThread.Current.DoThreadPoolWork(delegate (CallingThread mediacx)
            {
                clientcx.Post(delegate { cb_result(ret); });
            });
        }
    }
}
