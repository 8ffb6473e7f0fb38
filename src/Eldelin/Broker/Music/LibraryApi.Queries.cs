/*
 * Runs music-library lookups and queries on the library's own thread and hands results back to the
 * caller. Each callback method queues a delegate with _threadDomain.BeginInvoke and delivers its
 * outcome through clientcx.Post, so cb_result runs on the caller's context rather than the library
 * thread. The query methods call EnsureLoaded first, wrap a focus query over _library in a Query
 * object, register it with a QueryManager, log the item count and pass it on. The info methods
 * build a summary object from the same profile and criteria. GetAlbumContainingFolder finds the
 * deepest folder shared by an album's tracks, and the last method estimates download size directly
 * as a Task.
 */
using Base;
using Zalsabex.Broker.Api;
using Zalsabex;
using PribeNia;
using Zalsabex.Core.OrderedCache;
using Zalsabex.FileSystem;
using Zalsabex.Metadata;
using Zalsabex.ServiceProxies.BrowseService;
using CalriRio.PlatformTools;
using Eldelin.Broker;
using Eldelin.Broker.Api;
using Eldelin.Broker.Extensions;
using Eldelin.Broker.Exceptions;
using Eldelin.Msg.Metadata;
using Eldelin.Broker.Mobile;
using Eldelin.Concurrency;
using Eldelin.Messaging;
using Eldelin.Messaging.Codec;
using Eldelin.Messaging.Reactive;
using Eldelin.Messaging.Metadata; 
using Eldelin.Messaging.Logic; 
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Eldelin.Broker.Music {
/// Provides access to the music library
public partial class LibraryApi : SharedObject<LibraryApi, MediaThread>, LocalLibrary, Eldelin.Broker.Api.Library {

    /// Look up the containing folder of an album
    public void GetAlbumContainingFolder(AlbumBase album,
                                         ResultCallback<Folder> cb_result) {
        // All outcomes, found or not, are posted back through clientcx, so the callback never runs
        // on the library thread.
        _threadDomain.BeginInvoke(delegate (ClientContext clientcx) {
            // A missing album, or one without references, goes straight to the NotFound branch at
            // the bottom.
            var a = _library.GetAlbumById(album, false, false);
            if (a != null && a.HasReferences) {
                var tracks = a.Tracks;
                if (tracks.Count > 0) {
                    // With one track, its own folder is the answer and no path building is needed.
                    if (tracks.Count == 1) {
                        var folder = tracks.First.Folder;
                        clientcx.Post(delegate() {
                                cb_result.Invoke(folder);
                            });
                    } else {
                        // Builds each track's folder chain from root to leaf by walking Parent and
                        // inserting at the front. A track in Music/A/Disc1 gives [Music, A,
                        // Disc1].
                        var trackByFolderTemp = a.Tracks.Select(t => {
                            var folderpath = new List<Folder>();
                            for (Folder f = t.Folder; f != null; f = f.Parent) {
                                folderpath.Insert(0, f);
                            }
                            return folderpath;
                        });
                        // Materialized because the intersection below enumerates it twice, with
                        // First() and Skip(1), and each pass over the Select would rebuild every
                        // path.
                        var trackByFolder = trackByFolderTemp.ToList();
                        // Seeds a set with the first track's chain and intersects it with every
                        // other chain. The result holds only folders that are ancestors of, or
                        // equal to, every track's folder. [Music, A, Disc1] and [Music, A, Disc2]
                        // leave {Music, A}.
                        var common = trackByFolder.Skip(1).Aggregate(
                                        trackByFolder.First().ToSet(),
                                        (hs, folderpath) => {
                                            hs.IntersectWith(folderpath);
                                            return hs;
                                        });
                        // The shared folder with the greatest Depth is the nearest common
                        // ancestor, which is A in the example. An empty intersection yields null.
                        var commonparent = common.OrderByDescending(f => f.Depth).
                                            FirstOrDefault();
                        // Tracks with no shared folder, for example under different roots, fall
                        // back to the first track's folder.
                        if (commonparent == null) {
                            commonparent = tracks.First.Folder;
                        }
                        // Still null only when the first track itself has no folder.
                        if (commonparent != null) {
                            clientcx.Post(delegate() {
                                    cb_result.Invoke(commonparent);
                                });
                        } else {
                            clientcx.Post(delegate() {
                                    cb_result.Invoke(Status.NotFound);
                                });
                        }
                    }
                } else {
                    // An album that has references but no tracks is also reported as NotFound.
                    clientcx.Post(delegate() {
                            cb_result.Invoke(Status.NotFound);
                        });
                }
            } else {
                clientcx.Post(delegate() {
                        cb_result.Invoke(Status.NotFound);
                    });
            }
        });
    }

    /// Query the library
    public void QueryAlbums(Guid profileid, AlbumQueryCriteria criteria,
                            ResultCallback<Query<AlbumLite>> cb_result) {
        _threadDomain.BeginInvoke(delegate (ClientContext clientcx) {
                // EnsureLoaded gets the context and the callback. When it returns false, this
                // delegate stops without posting a result itself.
                if (!EnsureLoaded(clientcx, cb_result)) {
                    return;
                }

                Log.WriteTrace("[music/query] performing album query");

                // The focus query combines library, profile and criteria. The wrapping Query takes
                // LibraryAlbum items as its source and exposes AlbumLite results.
                var q = new LibraryAlbumFocusQuery(_library, profileid, criteria);
                var query = new Query<LibraryAlbum, AlbumLite, MediaThread>(q);
                // Registration happens before the count is logged and before the query reaches the
                // caller.
                _library.QueryManager.Manage(query);

                Log.WriteTrace("[music/query] query returned {0} {1}(s)", query.Count,
                               typeof(AlbumLite));

                // The caller receives the same Query instance that was registered with the
                // QueryManager.
                clientcx.Post(delegate() { cb_result.Invoke(query); });
            });
    }

    /// Query album info
    public void GetAlbumQueryInfo(Guid profileid, AlbumQueryCriteria criteria,
                                  ResultCallback<AlbumQueryInfo> cb_result) {
        _threadDomain.BeginInvoke(delegate (ClientContext clientcx) {
                if (!EnsureLoaded(clientcx, cb_result)) {
                    return;
                }

                Log.WriteTrace("[music/query] computing album query info");

                // Computed on the library thread from the same profile and criteria as
                // QueryAlbums, but not registered with any QueryManager.
                var info = new AlbumQueryInfo(_library, profileid, criteria);

                Log.WriteTrace("[music/query] done computing album query info");

                clientcx.Post(delegate() { cb_result.Invoke(info); });
            });
    }

    /// Query the library
    public void QueryPerformers(Guid profileid, PerformerQueryCriteria criteria,
                                ResultCallback<Query<PerformerLite>> cb_result) {
        _threadDomain.BeginInvoke(delegate (ClientContext clientcx) {
                if (!EnsureLoaded(clientcx, cb_result)) {
                    return;
                }

                Log.WriteTrace("[music/query] performing performer query");

                // Follows the same build, register and post sequence as the album query, with
                // LibraryPerformer source items and PerformerLite results.
                var q = new LibraryPerformerFocusQuery(_library, profileid, criteria);
                var query = new Query<LibraryPerformer, PerformerLite, MediaThread>(q);
                _library.QueryManager.Manage(query);

                Log.WriteTrace("[music/query] query returned {0} {1}(s)", query.Count,
                               typeof(PerformerLite));

                clientcx.Post(delegate() { cb_result.Invoke(query); });
            });
    }

    /// Query performer info
    public void GetPerformerQueryInfo(Guid profileid, PerformerQueryCriteria criteria,
                                      ResultCallback<PerformerQueryInfo> cb_result) {
        _threadDomain.BeginInvoke(delegate (ClientContext clientcx) {
                if (!EnsureLoaded(clientcx, cb_result)) {
                    return;
                }

                Log.WriteTrace("[music/query] computing performer query info");

                // Built directly and posted. No query object is created or registered.
                var info = new PerformerQueryInfo(_library, profileid, criteria);

                clientcx.Post(delegate() { cb_result.Invoke(info); });
            });
    }

    /// Query the library
    public void QueryTracks(Guid profileid, TrackQueryCriteria criteria,
                            ResultCallback<Query<TrackLite>> cb_result) {
        _threadDomain.BeginInvoke(delegate (ClientContext clientcx) {
                if (!EnsureLoaded(clientcx, cb_result)) {
                    return;
                }

                Log.WriteTrace("[music/query] performing track query");

                // Filters tracks by TrackQueryCriteria. Overload resolution on the criteria type
                // picks this method or the one below.
                var q = new LibraryTrackFocusQuery(_library, profileid, criteria);
                var query = new Query<LibraryTrack, TrackLite, MediaThread>(q);
                _library.QueryManager.Manage(query);

                Log.WriteTrace("[music/query] query returned {0} {1}(s)", query.Count,
                               typeof(TrackLite));

                clientcx.Post(delegate() { cb_result.Invoke(query); });
            });
    }

    /// Query the library
    public void QueryTracks(Guid profileid, AlbumQueryCriteria criteria,
                            ResultCallback<Query<TrackLite>> cb_result) {
        _threadDomain.BeginInvoke(delegate (ClientContext clientcx) {
                if (!EnsureLoaded(clientcx, cb_result)) {
                    return;
                }

                Log.WriteTrace("[music/query] performing track query");

                // Takes album criteria but builds the same LibraryTrackFocusQuery type, so results
                // come back as TrackLite rather than albums.
                var q = new LibraryTrackFocusQuery(_library, profileid, criteria);
                var query = new Query<LibraryTrack, TrackLite, MediaThread>(q);
                _library.QueryManager.Manage(query);

                Log.WriteTrace("[music/query] query returned {0} {1}(s)", query.Count,
                               typeof(TrackLite));

                clientcx.Post(delegate() { cb_result.Invoke(query); });
            });
    }

    /// Query track info
    public void GetTrackQueryInfo(Guid profileid, TrackQueryCriteria criteria,
                                  ResultCallback<TrackQueryInfo> cb_result) {
        _threadDomain.BeginInvoke(delegate (ClientContext clientcx) {
                if (!EnsureLoaded(clientcx, cb_result)) {
                    return;
                }

                Log.WriteTrace("[music/query] computing track query info");

                // Like the other info methods, the object is computed in full before being posted.
                var info = new TrackQueryInfo(_library, profileid, criteria);

                clientcx.Post(delegate() { cb_result.Invoke(info); });
            });
    }

    /// Query the library
    public void QueryWorks(Guid profileid, WorkQueryCriteria criteria,
                                ResultCallback<Query<WorkLite>> cb_result) {
        _threadDomain.BeginInvoke(delegate (ClientContext clientcx) {
                if (!EnsureLoaded(clientcx, cb_result)) {
                    return;
                }

                Log.WriteTrace("[music/query] performing work query");

                // Follows the same sequence with LibraryWork source items and WorkLite results.
                var q = new LibraryWorkFocusQuery(_library, profileid, criteria);
                var query = new Query<LibraryWork, WorkLite, MediaThread>(q);
                _library.QueryManager.Manage(query);

                Log.WriteTrace("[music/query] query returned {0} {1}(s)", query.Count,
                               typeof(WorkLite));

                clientcx.Post(delegate() { cb_result.Invoke(query); });
            });
    }

    /// Query work info
    public void GetWorkQueryInfo(Guid profileid, WorkQueryCriteria criteria,
                                ResultCallback<WorkQueryInfo> cb_result) {
        _threadDomain.BeginInvoke(delegate (ClientContext clientcx) {
                if (!EnsureLoaded(clientcx, cb_result)) {
                    return;
                }

                Log.WriteTrace("[music/query] computing history query info");

                var info = new WorkQueryInfo(_library, profileid, criteria);

                clientcx.Post(delegate() { cb_result.Invoke(info); });
            });
    }

    /// Query the library
    public void QueryHistoryPlays(Guid profileid, HistoryQueryCriteria criteria,
                            ResultCallback<Query<HistoryPlay>> cb_result) {

        // The delegate is async so that the profile's plays can be awaited. The focus query is
        // only built once EnsurePlaysLoaded has completed.
        _threadDomain.BeginInvoke(async delegate (ClientContext clientcx) {
                if (!EnsureLoaded(clientcx, cb_result)) {
                    return;
                }

                Log.WriteTrace("[music/query] performing history query");

                // The history is picked per profile, after the id has gone through ToProfileGuid.
                var hist = _library.GetHistory(profileid.ToProfileGuid());
                await hist.EnsurePlaysLoaded(null);

                var q = new LibraryHistoryFocusQuery(_library, hist, profileid, criteria);
                var query = new Query<LibraryPlay, HistoryPlay, MediaThread>(q);
                // Registered with the history's own QueryManager rather than the library's, unlike
                // every other query here.
                hist.QueryManager.Manage(query);

                Log.WriteTrace("[music/query] query returned {0} {1}(s)", query.Count,
                               typeof(HistoryPlay));

                clientcx.Post(delegate() { cb_result.Invoke(query); });
            });
    }

    /// Query history info
    public void GetPlaysQueryInfo(Guid profileid, HistoryQueryCriteria criteria,
                                ResultCallback<HistoryQueryInfo> cb_result) {
        _threadDomain.BeginInvoke(delegate (ClientContext clientcx) {
                if (!EnsureLoaded(clientcx, cb_result)) {
                    return;
                }

                Log.WriteTrace("[music/query] computing history query info");

                // Computed from _library without first awaiting EnsurePlaysLoaded, unlike
                // QueryHistoryPlays.
                var info = new HistoryQueryInfo(_library, profileid, criteria);

                clientcx.Post(delegate() { cb_result.Invoke(info); });
            });
    }

    /// Query the library
    public void QueryFolderItems(Folder folder, Guid profileid, FolderItemQueryCriteria criteria, ResultCallback<Query<FolderItem>> cb_result) {
        _threadDomain.BeginInvoke(delegate (ClientContext clientcx) {
                if (!EnsureLoaded(clientcx, cb_result)) {
                    return;
                }

                Log.WriteTrace("[music/query] performing folderitem query");

                // The folder is cast with as, so a Folder that is not a LibraryFolder reaches the
                // focus query as null.
                var q = new LibraryFolderItemFocusQuery(_library, folder as LibraryFolder, profileid, criteria);
                // Source and result types are both FolderItem, so items are exposed without
                // conversion to a lighter type.
                var query = new Query<FolderItem, FolderItem, MediaThread>(q);
                _library.QueryManager.Manage(query);

                Log.WriteTrace("[music/query] query returned {0} {1}(s)", query.Count,
                               typeof(FolderItem));

                clientcx.Post(delegate() { cb_result.Invoke(query); });
            });
    }

    /// <summary>
    /// Returns a Task directly and does not go through _threadDomain or EnsureLoaded. Only tracks
    /// with IsDownloadSupported are counted; with none, an empty list is passed on.
    /// </summary>
    public async Task<long> GetAlbumDownloadSizeEstimateBytes(LibraryAlbum a, Quality quality) {
        return await GetEstimatedDownloadSizeBytes(a.Tracks.Where(x => x.IsDownloadSupported).ToList(), quality);
    }
}

}
