/*
 * Exposes the music library to the rest of the broker as a shared object whose public methods hand
 * work to the base class's Post and deliver results by posting back through the caller context
 * (clientcx). Init must run first because it creates the Library that almost every method uses.
 * Init also hooks the media thread's Exit event and registers a push command that dumps the
 * collection and uploads it as a zip. CreateSwimSession picks between a shuffle session, an online
 * radio session and an offline radio session. FuzzyFindTrack matches a free-text subtitle against
 * library search results using the static string helpers at the end.
 */
using Meltelio;
using Eldelin;
using Eldelin.Broker;
using Eldelin.Broker.Api;
using Eldelin.Broker.Remoting;
using Eldelin.Broker.Transport;
using Eldelin.Msg;
using Eldelin.Msg.Music;
using System;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Base;
using Messaging;
using Zalsabex;
using PribeNia;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Metadata;
using Zalsabex.Broker.Music;
using Zalsabex.Broker.Music.Radio;
using Zalsabex.Concurrency;
using Zalsabex;
using Zalsabex.JSONExtensions;
using Zalsabex.Logging;
using Zalsabex.Media;
using Eldelin;
using MusicDb;
using Zalsabex.Storage;
using CalriRio;
using Debug = Eldelin.Debug;
using Eldelin.Broker.Music;
using Status = Base.Status;

namespace Zalsabex.Broker.Music 
{
    /// <summary>
    /// Shared object bound to the MediaThread; Copy returns a shallow clone, so any copy the base
    /// class makes still shares the same library, api and state objects.
    /// </summary>
    public class Module : SharedObject<Module, MediaThread>
    {
        /// <summary>
        /// Broker state used for playback registration, alerts, config, metadata, background work
        /// and process exit.
        /// </summary>
        readonly State _state;
        /// <summary>
        /// Created once in the constructor and reused; it produces collection dumps, runs internet
        /// radio searches and is also handed to the Library.
        /// </summary>
        readonly LibraryApi _libraryapi;
        readonly IPlaylistManager _playlistapi;
        /// <summary>
        /// Null until the first Init, which creates it and registers it with the state's playback
        /// manager before passing it into the Library.
        /// </summary>
        Zalsabex.Broker.Transport.Music.PlaybackManager _playbackmanager;
        /// <summary>
        /// Null until the first Init; every method that touches _library depends on Init having
        /// run.
        /// </summary>
        Library _library;
        internal Library Library {  get { return _library; } }
        /// <summary>
        /// Last database passed to Init; it lets repeated Init calls with the same database skip
        /// re-initialising the library.
        /// </summary>
        Database _currentdb;

        /// <summary>
        /// Filled by LoadGenreRules only after the rules finish initialising, then reused for every
        /// later offline radio session.
        /// </summary>
        RadioGenreRules _rules_cache = null;//cache the genre rules

        /// <summary>
        /// Cleared the first time ev_exit sees EndMutation return true, so the first-pass log line
        /// and the exitafterload check happen once.
        /// </summary>
        bool _first = true;
        /// <summary>
        /// Guards the one-time setup in Init so repeated Init calls do not create a second library
        /// or a second Exit subscription.
        /// </summary>
        bool _firstinit = true;

        /// <summary>
        /// Only builds the api objects; the library and playback manager are created later, in
        /// Init.
        /// </summary>
        public Module(State state)
        {
            _state = state;
            _libraryapi = new LibraryApi(_state);
            _playlistapi = new PlaylistManagerV2(_state);
        }

        /// <summary>
        /// Forwards the zone's current and next track ids to the library's analysis so those tracks
        /// can be handled first; nothing is reported back.
        /// </summary>
        public void PrioritizeAnalysis(Sooid zoneid, long? currenttrackid, long? nexttrackid)
        {
            Post(() =>
            {
                _library.Analysis.Prioritize(zoneid, currenttrackid, nexttrackid);
            });
        }

        /// <summary>
        /// Passes streaming track details to the library's analysis; the call returns before the
        /// work runs, and no result is delivered.
        /// </summary>
        public void NotifyStreamingTrackPlaying(Sooid zoneid, long trackid, string mediaurl, Sooid? roontrackid, string isrc, long lengthms)
        {
            Post(() =>
            {
                _library.Analysis.NotifyStreamingTrackPlaying(zoneid, trackid, mediaurl, roontrackid, isrc, lengthms);
            });
        }

        public void NotifyStreamingTrackStopped(Sooid zoneid, long trackid)
        {
            Post(() =>
            {
                _library.Analysis.NotifyStreamingTrackStopped(zoneid, trackid);
            });
        }

        /// <summary>
        /// Delivers the waveform bytes, or Status.NotFound if neither the local nor the streaming
        /// lookup has one.
        /// </summary>
        public void GetWaveformForTrack(TrackBase track, ResultCallback<byte[]> cb_result)
        {
            Post(clientcx =>
            {
                byte[] wf;
                // The || short-circuits, so the streaming lookup runs only when the local lookup
                // by TrackId fails; wf ends up holding whichever lookup succeeded.
                bool found = _library.TryGetWaveformForTrack(track.TrackId, out wf) || _library.TryGetStreamingWaveformForTrack(track, out wf);
                clientcx.Post(() =>
                {
                    if (found)
                        cb_result(wf);
                    else
                        cb_result(Status.NotFound);
                });
            });
        }

        /// <summary>
        /// Handler for MediaThread.Exit, subscribed in the first Init, so it runs on every exit of
        /// that thread and not only the first.
        /// </summary>
        void ev_exit()
        {
            Stopwatch sw = Stopwatch.StartNew();
            // The result of EndMutation decides both the one-time first-pass handling and what is
            // passed on to Metadata.OnThreadExit.
            var ret = _library.EndMutation();
            // Only slow calls are traced: a call of 12ms is logged, one of 10ms is not.
            if (sw.ElapsedMilliseconds > 10)
            {
                Debug.WriteTrace("[library] endmutation in {0}ms", sw.ElapsedMilliseconds);
            }

            // Runs at most once, on the first exit where EndMutation returns true; earlier exits
            // that return false leave _first set.
            if (ret && _first)
            {
                _first = false;
                Debug.WriteInfo("[music] first pass through media thread is done");

                // With the exitafterload command-line option present, the process exits with code
                // 0 right after the first full pass.
                if (CommandLine.Get("exitafterload") != null)
                {
                    _state.ExitProcess(0);
                }
            }

            // Called on every exit, whether or not EndMutation returned true.
            _state.Metadata.OnThreadExit(ret);
        }

        protected override Module Copy()
        {
            return (Module)MemberwiseClone();
        }

        /// <summary>
        /// The first call builds the playback manager and library, subscribes ev_exit and registers
        /// the upload push command; later calls only re-init the library when a different database
        /// is passed.
        /// </summary>
        public void Init(Database db)
        {
            if (_firstinit)
            {
                _firstinit = false;

                // The assignment inside the call stores the new manager in _playbackmanager before
                // it is handed to the Library on the next line.
                _state.PlaybackManager.Register(_playbackmanager = new Zalsabex.Broker.Transport.Music.PlaybackManager(_state));
                _library = new Library(_state, _state.Images, _playbackmanager, _libraryapi, _playlistapi);
                // Subscribed only inside the first-call block, so ev_exit is attached once however
                // often Init runs.
                _state.MediaThread.Exit += ev_exit;

                // Register self to the message router
                PushCommands.Instance.Register(
                    "zalsabex", "upload_collection_dump",
@"Upload Collection Dump to Zalsabex account.
                In: {
                    'url'         : string,  // url to send file to
                    'description' : string?
                }",
                    j => {
                        // Dump is started through the media thread; when it succeeds, the zip and
                        // upload run on a thread-pool thread so the media thread is not blocked.
                        _state.MediaThread.Post(() =>
                        {
                            _libraryapi.Dump(result =>
                            {
                                if (result.IsSuccess)
                                {
                                    // The async lambda is fire-and-forget; DumpCollection catches
                                    // and logs its own exceptions.
                                    ThreadPool.QueueUserWorkItem(async _ => {
                                        await DumpCollection(j, result.Value);
                                    });
                                }
                                else
                                {
                                    Log.WriteError($"[clientsupport] failed to dump collection: {result}");
                                }
                            });
                        });
                    });
            }

            // Reference comparison against the last database; passing the same database again does
            // not re-init the library.
            if (db != _currentdb)
            {
                _currentdb = db;
                _library.Init(db);
            }

            // Runs on every Init call, including ones that did not change the database.
            _state.BackgroundWork.Import.Initialized();
        }

        /// <summary>
        /// Writes the collection into a one-entry zip in the Temp folder under local application
        /// data, then uploads it to the url read from j.
        /// </summary>
        async Task DumpCollection(
            Base.JDictionary j,
            Eldelin.Msg.Music.Dump.Collection collection)
        {
            // write collection to zip

            string appdatadir = AppEnvironment.GetLocalApplicationDataDirectory();
            // The GUID makes each temporary file name unique, so concurrent dumps do not write to
            // the same file.
            string zipfile = Path.Combine(Path.Combine(appdatadir, "Temp"), "collectiondump-"+Guid.NewGuid().ToString()+".zip");
            // One timestamp is taken so the upload name and the zip entry name carry the same
            // time.
            DateTime time = DateTime.UtcNow;
            try
            {
                // upload zip to url
                var up = new RemoteSupportUploader(
                    string.Format("CollectionDump-{0}-{1}.zip",
                    DeviceMap.Instance.UploadId,
                    time.ToString("o").Replace("-","").Replace(":","")),
                    j.GetString("url"));
                // The uploader is started before the zip is written; the file contents are only
                // supplied later to Finish.
                await up.Start();

                // The zip streams are disposed at the end of this block, so the archive is
                // complete before it is reopened for reading.
                using (var fs = File.OpenWrite(zipfile))
                using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(fs))
                {
                    // The entry name uses the round-trip ("o") time format with dashes and colons
                    // removed, plus the user id, or "unknown_user" when that is null.
                    var entry = new ICSharpCode.SharpZipLib.Zip.ZipEntry(
                        string.Format("collection_dump-{0}-{1}.pelravia",
                        time.ToString("o").Replace("-", "").Replace(":", ""),
                        Debug.UserId ?? "unknown_user"));
                    zip.PutNextEntry(entry);
                    global::Messaging.PELRAVIAMessageHelper.EncodeBinaryMessageToStream(collection, zip);
                }

                // The finished zip is reopened read-only and streamed to the uploader.
                using (var fs = File.OpenRead(zipfile))
                {
                    await up.Finish(fs);
                }
            }
            catch (Exception e)
            {
                Log.WriteError("[clientsupport] "+e.ToString());
            }
            finally
            {
                // The temporary zip is deleted whether the upload succeeded or threw.
                File.Delete(zipfile);
            }
        }

        /// <summary>
        /// Delivers the dump to cb_dump on the calling context, or null when the dump fails.
        /// </summary>
        void SupportGetCollectionDump(Action<Eldelin.Msg.Music.Dump.Collection> cb_dump)
        {
            // The caller's context is captured before switching to the media thread so the
            // callback can be posted back to it.
            var cx = CallingThread.Current;
            _state.MediaThread.Post(() =>
            {
                _libraryapi.Dump(result =>
                {
                    if (result.IsSuccess)
                    {
                        cx.Post(() =>
                        {
                            cb_dump(result.Value);
                        });
                    }
                    else
                    {
                        cx.Post(() =>
                        {
                        cb_dump(null);
                        });
                    }
                });
            });
        }

        /// <summary>
        /// Builds the genre rules on first use and caches them. If Init throws, the cache stays
        /// null and the next call tries again.
        /// </summary>
        async internal Task<RadioGenreRules> LoadGenreRules()
        {
            if (_rules_cache == null)
            {
                // Built in a local and stored only after Init completes, so _rules_cache never
                // holds half-initialised rules.
                var rules_cache = new RadioGenreRules();
                await rules_cache.Init(_library);
                _rules_cache = rules_cache;
            }
            return _rules_cache;
        }

        /// <summary>
        /// Records a recent item for the profile based on the computed swim type, using the first
        /// id in the matching list.
        /// </summary>
        void ReportSwimRecent(Sooid profileid, SwimMediaSpec spec)
        {
            var swimtype = spec.ComputeSwimType();
            Debug.WriteInfo($"swim_type={swimtype} limittoseed={spec.LimitToSeed} tagcount={spec.Tags.Count}");
            // Composer types pass the composer id as performerid. The artistonly and composeronly
            // types are recorded as "play", the others as "radio". A genre swim records nothing,
            // and so does any type not listed.
            if (swimtype == "album")
                _library.LibraryApi.ReportRecent(profileid, "radio", albumid: spec.AlbumIds[0]);
            else if (swimtype == "track")
                _library.LibraryApi.ReportRecent(profileid, "radio", trackid: spec.TrackIds[0]);
            else if (swimtype == "artist")
                _library.LibraryApi.ReportRecent(profileid, "radio", performerid: spec.PerformerIds[0]);
            else if (swimtype == "artistonly")
                _library.LibraryApi.ReportRecent(profileid, "play", performerid: spec.PerformerIds[0]);
            else if (swimtype == "composer")
                _library.LibraryApi.ReportRecent(profileid, "radio", performerid: spec.ComposerIds[0]);
            else if (swimtype == "composeronly")
                _library.LibraryApi.ReportRecent(profileid, "play", performerid: spec.ComposerIds[0]);
            else if (swimtype == "work")
                _library.LibraryApi.ReportRecent(profileid, "radio", workid: spec.WorkIds[0]);
            else if (swimtype == "performance")
                _library.LibraryApi.ReportRecent(profileid, "radio", performanceid: spec.PerformanceIds[0]);
            else if (swimtype == "genre")
                {}
            else if (swimtype == null && spec.Tags.Count == 1 && spec.LimitToSeed == true) //swim filtered by tag
                _library.LibraryApi.ReportRecent(profileid, "play", tagid: spec.Tags[0]);
        }

        /// <summary>
        /// Async decision chain: it may return a RadioShuffleSession, an online MLRadioSession, an
        /// offline RadioSession, or InvalidArgument when there is no swim type and LimitToSeed is
        /// false.
        /// </summary>
        public void CreateSwimSession(Sooid zoneid, Sooid profileid, SwimMediaSpec spec, IMessage state,
            ResultCallback<ISwimSession> cb_result, bool is_user_initiated = false)
        {
            Post(async clientcx =>
            {
                // The recent item is recorded before any branch is taken, so it happens even when
                // the request ends in InvalidArgument.
                if (is_user_initiated)
                    ReportSwimRecent(profileid, spec);

                // With streaming disabled, a seed-limited request goes straight to shuffling the
                // seed, before the swim type is even computed.
                if (spec.LimitToSeed && LibraryUtils.IsStreamingDisabled(_library))
                {
                    var session = new Zalsabex.Broker.Music.Radio.RadioShuffleSession(zoneid, _library, profileid, state, spec);
                    clientcx.Post(() =>
                    {
                        cb_result(session);
                    });
                    return;
                }

                var swimtype = spec.ComputeSwimType();
                // No swim type can be computed from the seeds: shuffle if limited to the seed,
                // otherwise reject the request.
                if (swimtype is null)
                {
                    if (spec.LimitToSeed)
                    {
                        var session = new Zalsabex.Broker.Music.Radio.RadioShuffleSession(zoneid, _library, profileid, state, spec);
                        clientcx.Post(() =>
                        {
                            cb_result(session);
                        });
                    }
                    else
                    {
                        clientcx.Post(() => cb_result(Status.InvalidArgument));
                    }
                    return;
                }

                // A genre seed limited to the seed is also shuffled, without trying the online
                // radio.
                if (swimtype is "genre" && spec.LimitToSeed)
                {
                    var session = new Zalsabex.Broker.Music.Radio.RadioShuffleSession(zoneid, _library, profileid, state, spec);
                    clientcx.Post(() =>
                    {
                        cb_result(session);
                    });
                    return;
                }
                
                string offlinereason;
                // The first three branches only set offlinereason and fall through to the offline
                // path below. Example: streaming is on, LimitToLibrary is true and LimitToSeed is
                // false, so offlinereason is "offline_library_swim" and an offline RadioSession is
                // created.
                if (LibraryUtils.IsStreamingDisabled(_library))
                {
                    offlinereason = "offline_no_streaming";
                    // Goto offline
                }
                else if (spec.LimitToLibrary)
                {
                    offlinereason = "offline_library_swim";
                    // Goto offline
                }
                else if (!_state.Config.ZalsabexRadioSupported)
                {
                    offlinereason = "offline_no_streaming";
                    // Goto offline
                }
                else
                {
                    // Try online
                    var session = new Zalsabex.Broker.Music.Radio.MLRadioSession(zoneid, _library, profileid, state, spec, swimtype, is_user_initiated);
                    // Only a Success status returns the online session. Each failure status sets
                    // offlinereason, raises an info alert if the user started the swim, and falls
                    // through to the offline path.
                    var initres = await session.Init();
                    switch (initres)
                    {
                        case MLRadioSession.InitStatus.Success:
                            clientcx.Post(() =>
                            {
                                cb_result(session);
                            });
                            return;
                        case MLRadioSession.InitStatus.FailedNetworkError:
                            offlinereason = "offline_network_error";
                            if (is_user_initiated)
                            _state.Alert(new Alert(AlertType.Info, AppEnvironment.AppTitle, "swim_offline_network_error", null, zoneid));
                            break;
                        case MLRadioSession.InitStatus.FailedSeedNotFound:
                            offlinereason = "offline_seed_not_found";
                            if (is_user_initiated)
                            _state.Alert(new Alert(AlertType.Info, AppEnvironment.AppTitle, "swim_offline_seed_not_found", null, zoneid));
                            break;
                        case MLRadioSession.InitStatus.FailedUnexpectedError:
                            offlinereason = "offline_unexpected_error";
                            if (is_user_initiated)
                            _state.Alert(new Alert(AlertType.Info, AppEnvironment.AppTitle, "swim_offline_unexpected_error", null, zoneid));
                            break;
                        // Any InitStatus value not listed above throws instead of falling back to
                        // offline.
                        default:
                            throw new System.InvalidOperationException();
                    }
                }
                
                // Goto offline
                if (spec.LimitToSeed)
                {
                    var offlinesession = new Zalsabex.Broker.Music.Radio.RadioShuffleSession(
                        zoneid, _library, profileid, state,
                        spec);
                    clientcx.Post(() =>
                    {
                        cb_result(offlinesession);
                    });
                }
                else
                {
                    // Offline radio needs the cached genre rules and gets the offline reason; its
                    // Init is awaited before the session is handed back.
                    var rules = await LoadGenreRules();
                    var offlinesession = new Zalsabex.Broker.Music.Radio.RadioSession(
                        zoneid, _library, profileid, state,
                        spec, swimtype, offlinereason, rules);
                    await offlinesession.Init();
                    clientcx.Post(() =>
                    {
                        cb_result(offlinesession);
                    });
                }
            });
        }

        /// <summary>
        /// Converts API swim parameters into the message form: each seed object list becomes a list
        /// of ids, and each non-null query criteria is serialized against the library.
        /// </summary>
        public void MakeSwimParameters(Zalsabex.Broker.Api.SwimParameters parameters, ResultCallback<SwimParameters> cb_result)
        {
            Post(clientcx =>
            {
                // Composers are mapped through PerformerId, as performers are. A null
                // IncludeHidden becomes false. Priority is cast directly to SwimPriority.
                var ret = new SwimParameters
                {
                    Priority = (SwimPriority)parameters.Priority,
                    Media = new SwimMediaSpec
                    {
                        TrackIds = parameters.Tracks.Select(x => x.TrackId).ToList(),
                        AlbumIds = parameters.Albums.Select(x => x.AlbumId).ToList(),
                        PerformerIds = parameters.Performers.Select(x => x.PerformerId).ToList(),
                        ComposerIds = parameters.Composers.Select(x => x.PerformerId).ToList(),
                        Genres = parameters.Genres,
                        Labels = parameters.Labels,
                        Tags = parameters.Tags.Select(x => x.TagId).ToList(),
                        Playlists = parameters.Playlists.Select(x => x.PlaylistId).ToList(),
                        WorkIds = parameters.Works.Select(x => x.WorkId).ToList(),
                        PerformanceIds = parameters.Performances.Select(x => x.PerformanceId).ToList(),

                        LimitToSeed = parameters.LimitToSeed,
                        LimitToLibrary = parameters.LimitToLibrary,
                        PreplayTrackFromSeed = parameters.PreplayTrackFromSeed,
                        AlbumCriteria = parameters.AlbumCriteria == null ? null : AlbumQueryCriteriaSerializer.Serialize(_library, parameters.AlbumCriteria),
                        TrackCriteria = parameters.TrackCriteria == null ? null : TrackQueryCriteriaSerializer.Serialize(_library, parameters.TrackCriteria),
                        WorkCriteria = parameters.WorkCriteria == null ? null : WorkQueryCriteriaSerializer.Serialize(_library, parameters.WorkCriteria),
                        PerformerCriteria = parameters.PerformerCriteria == null ? null : PerformerQueryCriteriaSerializer.Serialize(_library, parameters.PerformerCriteria),
                        ComposerCriteria = parameters.ComposerCriteria == null ? null : PerformerQueryCriteriaSerializer.Serialize(_library, parameters.ComposerCriteria),
                        IncludeHidden = parameters.IncludeHidden ?? false
                    }
                };

                clientcx.Post(() =>
                {
                    cb_result(ret);
                });
            });
        }

        /// <summary>
        /// The focus-for-playback methods share one pattern: run a focus query, filter its result
        /// through a LibraryUtils playback helper, convert to TrackLite, and post the list back.
        /// </summary>
        public void GetTrackFocusTracksForPlayback(Sooid profileid, TrackQueryCriteria criteria, ResultCallback<IList<TrackLite>> cb_result)
        {
            Post(clientcx =>
            {
                LibraryTrackFocusQuery query = new LibraryTrackFocusQuery(_library, profileid, criteria);
                // The query result is cast to IEnumerable<LibraryTrack> to select the
                // GetPlaybackTracks overload that takes library tracks.
                var tracks = LibraryUtils.GetPlaybackTracks(profileid, (IEnumerable<LibraryTrack>)query.Perform()).Select(x => (TrackLite)x).ToList();
                clientcx.Post(() =>
                {
                    cb_result(tracks);
                });
            });
        }

        public void GetWorkFocusTracksForPlayback(Sooid profileid, WorkQueryCriteria criteria, ResultCallback<IList<TrackLite>> cb_result)
        {
            Post(clientcx =>
            {
                LibraryWorkFocusQuery query = new LibraryWorkFocusQuery(_library, profileid, criteria);
                // Passes false and the criteria's RequireHasClassicalComposer flag on to the
                // playback filter.
                var tracks = LibraryUtils.GetPlaybackTracks(profileid, query.Perform(), false, criteria.RequireHasClassicalComposer).Select(x => (TrackLite)x).ToList();
                clientcx.Post(() =>
                {
                    cb_result(tracks);
                });
            });
        }

        /// <summary>
        /// Uses the variant of the playback filter that requires main albums.
        /// </summary>
        public void GetPerformerFocusTracksForPlayback(Sooid profileid, PerformerQueryCriteria criteria, ResultCallback<IList<TrackLite>> cb_result)
        {
            Post(clientcx =>
            {
                LibraryPerformerFocusQuery query = new LibraryPerformerFocusQuery(_library, profileid, criteria);
                var tracks = LibraryUtils.GetPlaybackTracksRequireMainAlbums(profileid, query.Perform()).Select(x => (TrackLite)x).ToList();
                clientcx.Post(() =>
                {
                    cb_result(tracks);
                });
            });
        }

        /// <summary>
        /// Runs the same performer focus query as the method above, but filters with the
        /// composer-specific helper and the criteria's RequireIsClassicalComposer flag.
        /// </summary>
        public void GetComposerFocusTracksForPlayback(Sooid profileid, PerformerQueryCriteria criteria, ResultCallback<IList<TrackLite>> cb_result)
        {
            Post(clientcx =>
            {
                LibraryPerformerFocusQuery query = new LibraryPerformerFocusQuery(_library, profileid, criteria);
                var tracks = LibraryUtils.GetPlaybackTracksForComposers(profileid, query.Perform(), false, criteria.RequireIsClassicalComposer).Select(x => (TrackLite)x).ToList();
                clientcx.Post(() =>
                {
                    cb_result(tracks);
                });
            });
        }

        public void GetAlbumFocusTracksForPlayback(Sooid profileid, AlbumQueryCriteria criteria, ResultCallback<IList<TrackLite>> cb_result)
        {
            Post(clientcx =>
            {
                LibraryAlbumFocusQuery query = new LibraryAlbumFocusQuery(_library, profileid, criteria);
                var tracks = LibraryUtils.GetPlaybackTracks(profileid, query.Perform()).Select(x => (TrackLite)x).ToList();
                clientcx.Post(() =>
                {
                    cb_result(tracks);
                });
            });
        }

        /// <summary>
        /// Flattens the folder query result into a playable track list, descending into subfolders
        /// in the query's ordering.
        /// </summary>
        public void GetFolderItemFocusTracksForPlayback(Sooid profileid, Zalsabex.Broker.Api.Folder folder, FolderItemQueryCriteria criteria, ResultCallback<IList<TrackLite>> cb_result)
        {
            Post(clientcx =>
            {
                LibraryFolderItemFocusQuery query = new LibraryFolderItemFocusQuery(_library, folder as LibraryFolder, profileid, criteria);
                var ret = new List<TrackLite>();
                
                var items = query.Perform();
                // recfi appends into ret in place, so ret holds the final ordered list once it
                // returns.
                recfi(items, query.Ordering, ret, profileid);
                
                clientcx.Post(() =>
                {
                    cb_result(ret);
                });
            });
        }

        /// <summary>
        /// Depth-first walk. Each level is sorted with the same comparer, unbanned tracks are
        /// appended, unbanned folders are expanded where they sit, and banned items and their
        /// subtrees are skipped. Example: a level sorted as [t1, F, t4] with F sorted as [t2, t3]
        /// yields t1, t2, t3, t4.
        /// </summary>
        void recfi(IEnumerable<FolderItem> items, IComparer<FolderItem> comparer, List<TrackLite> ret, Sooid profileid)
        {
            // Sorting a copied list leaves the source enumeration untouched.
            var sorted = items.ToList();
            sorted.Sort(comparer);
            foreach (var it in sorted)
            {
                var track = it as LibraryTrack;
                if (track != null && !LibraryUtils.GetIsBannedForPlayback(track, profileid))
                {
                    ret.Add(track);
		    continue;
                }

                // An item reaches this point only if it is not an unbanned track; items that are
                // neither tracks nor folders are ignored.
                var folder = it as LibraryFolder;
                if (folder != null && !folder.GetIsBanned(profileid.ToProfileGuid()))
                {
                    recfi(folder.Items, comparer, ret, profileid);
                }
            }
        }

        /// <summary>
        /// Returns the playlist items in query order, dropping any item whose Track is null.
        /// </summary>
        public void GetPlaylistItemFocusTracksForPlayback(Sooid profileid, Zalsabex.Broker.Api.Playlist playlist, PlaylistItemQueryCriteria criteria, ResultCallback<IList<PlaylistItem>> cb_result)
        {
            Post(clientcx =>
            {
                var query = new PlaylistItemFocusQuery(_library, playlist as IFocusablePlaylist, profileid, criteria);
                var plitems = query.Perform().Where(x => x.Track != null).ToList();
                clientcx.Post(() =>
                {
                    cb_result(plitems);
                });
            });
        }

        /// <summary>
        /// RecordPlay and UpdatePlaySeconds pass the zone's play data on to the library and deliver
        /// no result.
        /// </summary>
        public void RecordPlay(Sooid zoneid, Play play)
        {
            Post(() =>
            {
                _library.RecordPlay(zoneid, play);
            });
        }

        public void UpdatePlaySeconds(Sooid zoneid, long playId, int seconds)
        {
            Post(() =>
            {
                _library.UpdatePlaySeconds(zoneid, playId, seconds);
            });
        }

        /// <summary>
        /// Returns without effect if the library has no track with this id or the database holds no
        /// record for it; there is no callback either way.
        /// </summary>
        public void MarkTrackCorrupt(long trackid)
        { 
            Post(clientcx =>
            {
                var track = _library.GetTrackById(trackid, false, false);
                if (track is null) return;
                MusicDb.LocalTrack trackindb;
                if (_library.Database.TryGetValue(TinySooid.Get(trackid), out trackindb, true))
                {
                    // The stored record is cloned, flagged and passed to UpdateTrack, so the
                    // object read from the database is not changed directly.
                    trackindb = (MusicDb.LocalTrack)trackindb.Clone();
                    trackindb.IsCorrupt = true;
                    _library.UpdateTrack(trackindb, null, null);
                }
            });
        }

        /// <summary>
        /// Returns source ids for library tracks or metadata tracks. Any other kind of track, or no
        /// track at all, gives Status.NotFound.
        /// </summary>
        public void GetSourceTrackIds(TrackBase tb, ResultCallback<IList<long>> cb_result)
        {
            Post(clientcx =>
            {
                var track = _library.GetTrackLite(tb.TrackId);
                // A null track matches neither "is" test, so it falls through to NotFound.
                if (track is LibraryTrack)
                {
                    var ret = (track as LibraryTrack).SourceIds;
                    clientcx.Post(() =>
                    {
                        cb_result(new Result<IList<long>>(ret));
                    });
                }
                else if (track is Zalsabex.Broker.Metadata.MetadataTrackLite)
                {
                    var ret = (track as Zalsabex.Broker.Metadata.MetadataTrackLite).SourceTrackIds;
                    clientcx.Post(() =>
                    {
                        cb_result(new Result<IList<long>>(ret));
                    });
                }
                else
                {
                    clientcx.Post(() =>
                    {
                        cb_result(Status.NotFound);
                    });
                }
            });
        }

        /// <summary>
        /// Read runs the lambda against the shared object and returns the library api field.
        /// </summary>
        public LocalLibrary LocalLibrary
        {
            get { return Read(self => self._libraryapi); }
        }
        
        /// <summary>
        /// Searches internet radio results (up to 50) for the first track matching every " - "
        /// segment of the subtitle. It delivers that track, NotFound, or the search's own failure.
        /// </summary>
        internal void FuzzyFindTrack(string subtitle, ResultCallback<TrackLite> cb_result)
        {
            Post(clientcx =>
            {
                _libraryapi.InternetRadioSearch(new SearchParameters{ProfileId =Profile.DummyProfileId, Terms =subtitle, MaxCount=50},
                    (Result<InternetRadioSearchResults> result) =>
                    {
                        if (result.IsSuccess)
                        {
                            try
                            {
                                foreach (var lv in result.Value.Tracks)
                                {
                                    foreach (var track in lv.Tracks)
                                    {
                                        // Every segment must match something: the track's sort
                                        // key, album sort keys, album performed-by keys, main
                                        // performers or their aliases, or composer, conductor or
                                        // ensemble credits. A segment that reads "live" once
                                        // punctuation is removed always passes.
                                        bool hasTrackNameInSubtitle(TrackLite t)
                                        {
                                            // The title sent to sub services is often different from
                                            // the track tag.  so we just check a few presumed ways the
                                            // title may be presented, and check any one of those matches
                                            // a short name of track
                                            var segs = subtitle.Split(_dash_separators, StringSplitOptions.RemoveEmptyEntries).Select(x => KeyNameHelper.DefaultSortKey(x, false).Trim()).ToList();
                                            // A subtitle that is empty or made only of separators
                                            // has no segments, so no track can match.
                                            if (segs.Count == 0)
                                            {
                                                return false;
                                            }
                                            // All() needs every segment to match. Example: "Artist
                                            // - Title" matches only a track where the artist
                                            // segment and the title segment each match one of the
                                            // checks below.
                                            return segs.All(seg =>
                                            {
                                                if (RemovePunctuation(seg).Trim() == "live")
                                                {
                                                    return true;
                                                }
                                                if (IsFuzzyMatch(t.SortKey, seg))
                                                {
                                                    return true;
                                                }
                                                if (((ISortableAlbum)t.Album).GetAllSortKeys().Any(sk => IsFuzzyMatch(sk, seg)))
                                                {
                                                    return true;
                                                }
                                                if (((ISortableAlbum)t.Album).GetAllPerformedBySortKeys().Any(sk => IsFuzzyMatch(sk, seg)))
                                                {
                                                    return true;
                                                }
                                                if (t.Album.MainPerformers.Any(mp => ((ISortablePerformer)mp).GetAllSortKeys().Any(sk => IsFuzzyMatch(sk, seg)) || mp.GetAlsoKnownAsSortKeys().Any(aka => IsFuzzyMatch(aka, seg))))
                                                {
                                                    return true;
                                                }
                                                if (t.Credits.Where(x => x.Type == CreditType.Composer || x.Type == CreditType.Conductor || x.Type == CreditType.Ensemble).Select(x => x.Performer).Any(mp => ((ISortablePerformer)mp).GetAllSortKeys().Any(sk => IsFuzzyMatch(sk, seg)) || mp.GetAlsoKnownAsSortKeys().Any(aka => IsFuzzyMatch(aka, seg))))
                                                {
                                                    return true;
                                                }
                                                return false;
                                            });
                                        }

                                        // Tracks are tried in search-result order, and the first
                                        // match ends the search.
                                        if (hasTrackNameInSubtitle(track))
                                        {
                                            clientcx.Post(() =>
                                            {
                                                cb_result(new Result<TrackLite>(track));
                                            });
                                            return;
                                        }
                                    }
                                }

                                // Reached only when no track in any result group matched.
                                clientcx.Post(() =>
                                {
                                    cb_result(Status.NotFound);
                                });
                            }
                            finally
                            {
                                // The search results are disposed after the callback has been
                                // posted, in the found case and in the not-found case.
                                result.Value.Dispose();
                            }
                        }
                        else
                        {
                            // A failed search is wrapped as a Result<TrackLite> that carries the
                            // failure, not NotFound.
                            clientcx.Post(() =>
                            {
                                cb_result(new Result<TrackLite>(result));
                            });
                        }
                    });
            });
        }

        /// <summary>
        /// The spaces around the dash mean a hyphenated word such as "Jay-Z" is not split.
        /// </summary>
        private static readonly string[] _dash_separators = new string[] { " - " };
        private static readonly char[] _space_separators = new char[] { ' ' };

        /// <summary>
        /// Drops every char for which Char.IsWhiteSpace is true, including tabs and newlines.
        /// </summary>
        internal static string RemoveWhitespace(string s)
        {
            var ret = new System.Text.StringBuilder();
            foreach (var ch in s)
            {
                if (System.Char.IsWhiteSpace(ch))
                {
                    continue;
                }
                ret.Append(ch);
            }
            return ret.ToString();
        }

        /// <summary>
        /// Drops every char for which Char.IsPunctuation is true. Example: "don't stop!" becomes
        /// "dont stop".
        /// </summary>
        internal static string RemovePunctuation(string s)
        {
            var ret = new System.Text.StringBuilder();
            foreach (var ch in s)
            {
                if (System.Char.IsPunctuation(ch))
                {
                    continue;
                }
                ret.Append(ch);
            }
            return ret.ToString();
        }

        /// <summary>
        /// Tries progressively looser comparisons and returns true at the first one that succeeds:
        /// normalised containment, containment after cutting a bracketed suffix, containment
        /// without punctuation, word overlap, then containment without whitespace. Null on either
        /// side returns false.
        /// </summary>
        internal static bool IsFuzzyMatch(string a, string b)
        {
            if (a == null || b == null)
            {
                return false;
            }

            // "&" and "and" are made equal, so "Rock & Roll" and "Rock and Roll" match at the
            // first containment test.
            a = a.Replace(" & ", " and ");
            b = b.Replace(" & ", " and ");

            // Square brackets become round ones, so "(Live)" and "[Live]" compare the same.
            a = a.Replace('[', '(');
            a = a.Replace(']', ')');
            b = b.Replace('[', '(');
            b = b.Replace(']', ')');

            // Containment in either direction counts; "Hey Jude" matches "Hey Jude (Remastered)"
            // here.
            if (b.Contains(a) || a.Contains(b))
            {
                return true;
            }

            // Cuts from the first bracket when it is past index 1. Example: "Hey Jude (Live)" and
            // "Hey Jude (Remastered)" both have "(" at 9, both become "Hey Jude", and they match.
            var suffixa = Math.Max(a.IndexOf('('), a.IndexOf('['));
            var suffixb = Math.Max(b.IndexOf('('), b.IndexOf('['));
            if (suffixa > 1)
            {
                a = a.Substring(0, suffixa).Trim();
            }
            if (suffixb > 1)
            {
                b = b.Substring(0, suffixb).Trim();
            }

            if (b.Contains(a) || a.Contains(b))
            {
                return true;
            }

            // After punctuation is removed, an empty string would be contained in anything, so the
            // next check runs only when both strings are non-empty.
            b = RemovePunctuation(b);
            a = RemovePunctuation(a);

            if (a != "" && b != "")
            {
                if (a.Contains(b) || b.Contains(a))
                {
                    return true;
                }
            }

            // Word overlap applies only when both sides have more than three words, and more than
            // 60% of a's words must match a word of b through this same method. With 5 words in a,
            // at least 4 must match.
            string[] a_words = a.Split(_space_separators, StringSplitOptions.RemoveEmptyEntries);
            string[] b_words = b.Split(_space_separators, StringSplitOptions.RemoveEmptyEntries);

            /* Require more than three words to prevent false positives on common titles */
            if (a_words.Length > 3 && b_words.Length > 3 &&
                a_words.Count(x => b_words.Any(y => IsFuzzyMatch(x, y))) > a_words.Length*0.6)
            {
                return true;
            }

            // Last attempt: compare with all whitespace removed, again skipping empty strings so
            // they cannot match everything.
            b = RemoveWhitespace(b);
            a = RemoveWhitespace(a);

            if (a != "" && b != "")
            {
                if (a.Contains(b) || b.Contains(a))
                {
                    return true;
                }
            }

            // Every comparison failed.
            return false;
        }
	}
}
