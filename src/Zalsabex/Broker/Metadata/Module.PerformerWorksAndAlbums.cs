/*
 * Gives callers a performer's works and albums, a single album's full detail, and track search
 * results. Each public request is posted to the module's own thread, which hands in the caller's
 * client context. Results, or failure statuses, are posted back through that context. Work and
 * album lists are wrapped in query handles that are owned by the caller's token and registered
 * with the metadata context's query manager before the caller receives them. Search reuses the
 * unified search and keeps only its track results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Music;
using Zalsabex.Concurrency;
using Zalsabex.ServiceProxies.MetadataService2;
using Album = Zalsabex.Broker.Api.Album;

namespace Zalsabex.Broker.Metadata
{
    public partial class Module : SharedObject<Module, MediaThread>, Zalsabex.Broker.Api.Metadata
    {
        /*
         * Artists
         */

        public void GetPerformerWorkLites(Context metacx, long performerid, IList<long> sourceids, Sooid profileid, GetWorksMode mode, PerformerWorkQueryCriteria criteria, ResultCallback<Query<WorkLite>> cb_result)
        {
            // The context is read here, at call time, so the posted work uses it even if it changes
            // before it runs.
            metacx = metacx ?? this.GenericContext;

            Post((clientcx) =>
            {
                // With no streaming collections there is nothing to look works up in, so the
                // caller gets NotLoggedIn before any ids are built.
                if (this.StreamingContext.Collections.Count == 0)
                {
                    clientcx.Post(() => cb_result((Result<Query<WorkLite>>)Status.NotLoggedIn));
                    return;
                }

                // The performer id is appended to the source ids, zeros are dropped and duplicates
                // removed. For example, sourceids [5, 0, 7] with performerid 5 gives [5, 0, 7, 5],
                // then [5, 7, 5], then [5, 7].
                List<Sooid> ids = sourceids.Concat(new long[] { performerid }).Where(x => x != 0).Distinct().Select(x => TinySooid.Get(x)).ToList();
                // This is empty only when every source id and the performer id are zero.
                if (ids.Count == 0)
                {
                    clientcx.Post(() => cb_result((Result<Query<WorkLite>>)Status.NotFound));
                    return;
                }

                this.GetPerformerWorkLites(ids, metacx, (result) =>
                {
                    // A failed lookup is rewrapped as the query's result type, so the caller sees
                    // the lookup's status.
                    if (!result.IsSuccess)
                    {
                        clientcx.Post(() => cb_result(new Result<Query<WorkLite>>(result)));
                        return;
                    }

                    // The query combines the works with the profile, mode, criteria and music
                    // library. Registering the handle with the query manager comes before it is
                    // posted, so the caller never holds an unmanaged handle.
                    var query = new MetadataWorkLiteQuery(profileid, result.Value, mode, criteria, this._state.Music.Library);
                    var handle = new Query<MetadataWorkLite, WorkLite, MediaThread>(query, clientcx.OwnerToken, null, null, null);
                    metacx.QueryManager.Manage(handle);

                    clientcx.Post(() => cb_result(handle));
                });
            });
        }

        /// <summary>
        /// Fetches work lites for the given ids and returns exactly one entry per requested id, in
        /// the order of workids rather than the order the lookup returns them.
        /// </summary>
        private void GetPerformerWorkLites(IList<long> workids, Context metacx, ResultCallback<IList<WorkLite>> cb_result)
        {
            // The caller's context is taken from the post, so the callback runs back on it rather
            // than on the lookup's thread.
            Post(clientcx => GetWorkLites(workids, metacx, (result) =>
            {
                clientcx.Post(() =>
                {
                    if (result.IsSuccess)
                    {
                        List<WorkLite> tmp = new List<WorkLite>();
                        // Each id takes the first returned work whose source ids contain it, and
                        // null when none does. For example, workids [3, 9] with one returned work
                        // A whose sources are {9} gives [null, A]. A work that matches two ids
                        // appears twice.
                        foreach (var workid in workids)
                        {
                            tmp.Add(result.Value.FirstOrDefault(x => x.GetSourceIds().Contains(workid)));
                        }

                        cb_result(tmp);
                        return;
                    }

                    // On failure the lookup's result goes to the caller as it is.
                    cb_result(result);
                });
            }));
        }

        /// <summary>
        /// Builds a managed album query for a performer. The albums come from a different lookup
        /// for each album mode.
        /// </summary>
        public void GetPerformerAlbumLites(Context metacx, long performerid, IList<long> sourceids, Sooid profileid, GetAlbumsMode mode, PerformerAlbumQueryCriteria criteria, ResultCallback<Query<AlbumLite>> cb_result)
        {
            metacx = metacx ?? this.GenericContext;

            Post((clientcx) =>
            {
                // Broker work ids never have albums, so they are turned away before the login
                // check and the lookup.
                if (TinySooid.GetType(performerid) == SooidType.BrokerWork)
                {
                    clientcx.Post(() => cb_result((Result<Query<AlbumLite>>)Status.NotFound));
                    return;
                }

                // The login check is the same as for works, but it runs only after the broker work
                // check.
                if (this.StreamingContext.Collections.Count == 0)
                {
                    clientcx.Post(() => cb_result((Result<Query<AlbumLite>>)Status.NotLoggedIn));
                    return;
                }

                // The ids are merged as for works: zeros are dropped, duplicates are removed, and
                // the performer id is included.
                List<Sooid> ids = sourceids.Concat(new long[] { performerid }).Where(x => x != 0).Distinct().Select(x => TinySooid.Get(x)).ToList();
                if (ids.Count == 0)
                {
                    clientcx.Post(() => cb_result((Result<Query<AlbumLite>>)Status.NotFound));
                    return;
                }

                // Each of the four supported modes calls its own lookup and builds the same kind
                // of query. Any other mode returns NotSupported without a lookup.
                switch (mode)
                {
                    case GetAlbumsMode.MainAlbums:
                        this._state.Metadata.GetPerformerMainAlbumLites(ids, metacx, (result) =>
                        {
                            if (!result.IsSuccess)
                            {
                                clientcx.Post(() => cb_result(new Result<Query<AlbumLite>>(result)));
                                return;
                            }

                            // The query is given the caller's original sourceids, not the merged
                            // id list, along with the mode that chose this lookup.
                            var query = new MetadataAlbumLiteQuery(profileid, result.Value, mode, criteria, this._state.Music.Library, sourceids, false);
                            var handle = new Query<MetadataAlbumLite, AlbumLite, MediaThread>(query, clientcx.OwnerToken, null, null, null);
                            metacx.QueryManager.Manage(handle);

                            clientcx.Post(() => cb_result(handle));
                        });
                        return;
                    case GetAlbumsMode.OtherAlbums:
                        this._state.Metadata.GetPerformerOtherAlbumLites(ids, metacx, (result) =>
                        {
                            if (!result.IsSuccess)
                            {
                                clientcx.Post(() => cb_result(new Result<Query<AlbumLite>>(result)));
                                return;
                            }

                            var query = new MetadataAlbumLiteQuery(profileid, result.Value, mode, criteria, this._state.Music.Library, sourceids, false);
                            var handle = new Query<MetadataAlbumLite, AlbumLite, MediaThread>(query, clientcx.OwnerToken, null, null, null);
                            metacx.QueryManager.Manage(handle);

                            clientcx.Post(() => cb_result(handle));
                        });
                        return;
                    case GetAlbumsMode.AppearsOn:
                        this._state.Metadata.GetPerformerAppearsOnAlbumLites(ids, metacx, (result) =>
                        {
                            if (!result.IsSuccess)
                            {
                                clientcx.Post(() => cb_result(new Result<Query<AlbumLite>>(result)));
                                return;
                            }

                            var query = new MetadataAlbumLiteQuery(profileid, result.Value, mode, criteria, this._state.Music.Library, sourceids, false);
                            var handle = new Query<MetadataAlbumLite, AlbumLite, MediaThread>(query, clientcx.OwnerToken, null, null, null);
                            metacx.QueryManager.Manage(handle);

                            clientcx.Post(() => cb_result(handle));
                        });
                        return;
                    case GetAlbumsMode.Production:
                        this._state.Metadata.GetPerformerProductionAlbumLites(ids, metacx, (result) =>
                        {
                            if (!result.IsSuccess)
                            {
                                clientcx.Post(() => cb_result(new Result<Query<AlbumLite>>(result)));
                                return;
                            }

                            var query = new MetadataAlbumLiteQuery(profileid, result.Value, mode, criteria, this._state.Music.Library, sourceids, false);
                            var handle = new Query<MetadataAlbumLite, AlbumLite, MediaThread>(query, clientcx.OwnerToken, null, null, null);
                            metacx.QueryManager.Manage(handle);

                            clientcx.Post(() => cb_result(handle));
                        });
                        return;
                    default:
                        clientcx.Post(() => cb_result((Result<Query<AlbumLite>>)Status.NotSupported));
                        return;
                }
            });
        }

        /// <summary>
        /// Fetches an album, its tracks, credits and relationships and builds one album object from
        /// them. Unlike the list methods, the null context is replaced only when the posted work
        /// runs.
        /// </summary>
        public void GetAlbum(Sooid albumid, GetAlbumMode mode, Context metacx, ResultCallback<Album> cb_result)
        {
            Post(async (clientcx) =>
            {
                metacx = metacx ?? this.GenericContext;

                // All four requests start before any is awaited, so they run at the same time.
                // Relationships are always asked of the generic context's collections, whatever
                // context the caller passed.
                var task_album = this._proxy.GetAlbum(albumid.ToString(), metacx.Collections, DependencyMode.None, null, default(CancellationToken));
                var task_tracks = this._proxy.GetAlbumTracks(albumid.ToString(), metacx.Collections, DependencyMode.None, null, default(CancellationToken));
                var task_credits = this._proxy.GetAlbumCredits(albumid.ToString(), metacx.Collections, DependencyMode.None, null, default(CancellationToken));
                var task_relationships = this._proxy.GetAlbumRelationships(albumid.ToString(), this.GenericContext.Collections, DependencyMode.None, null, default(CancellationToken));

                // Awaiting them in turn still waits for all four before any result is checked.
                var result_album = await task_album;
                var result_tracks = await task_tracks;
                var result_credits = await task_credits;
                var result_relationships = await task_relationships;

                // A relationships failure is only logged. The album is still built, with null
                // relationships.
                if (!result_relationships.IsSuccess)
                {
                    DiscEnrichment.Log.WriteDebug($"[browse] {albumid}: relationships failed ({result_relationships.Status}); discs get no member albums");
                }

                // Album, tracks and credits are all required. When several fail, the first of them
                // in this order decides the status. For example, if tracks and credits both fail,
                // the tracks' status is the one reported.
                if (result_album.IsSuccess && result_tracks.IsSuccess && result_credits.IsSuccess)
                {
                    var album = metacx.CreateAlbum(result_album.Value, result_tracks.Value, result_credits.Value, result_relationships.IsSuccess ? result_relationships.Value : null);
                    // Full activation is done only in Full mode. Other modes return the album as
                    // built.
                    if (mode == GetAlbumMode.Full)
                    {
                        album.ActivateFull();
                    }

                    clientcx.Post(() => cb_result(album));
                }
                else if (!result_album.IsSuccess)
                {
                    clientcx.Post(() => cb_result(new Result<Album>(result_album)));
                }
                else if (!result_tracks.IsSuccess)
                {
                    clientcx.Post(() => cb_result(new Result<Album>(result_tracks)));
                }
                else if (!result_credits.IsSuccess)
                {
                    clientcx.Post(() => cb_result(new Result<Album>(result_credits)));
                }
                else
                {
                    clientcx.Post(() => cb_result((Result<Album>)Status.UnexpectedError));
                }
            });
        }

        /*
         * Search
         */

        private void _searchTracks(string input, ClientContext clientcx, ResultCallback<IList<MetadataSearchResult<TrackLite>>> cb_response)
        {
            // Track search always runs against the generic context, not a caller's context.
            var metacx = this.GenericContext;

            // The unified search scores each kind of result; only its scored tracks are handed on,
            // with their scores, in the service's order.
            UnifiedSearch(metacx, input, null, null, (Result<MetadataSearchResults> response) =>
            {
                // A failed search passes its status on, rewrapped as the track list result type.
                if (!response.IsSuccess)
                {
                    clientcx.Post(() => cb_response(new Result<IList<MetadataSearchResult<TrackLite>>>(response)));
                }
                else
                {
                    // Only the track list is passed on, inside a successful result. Any other
                    // kinds of result from the search are dropped.
                    clientcx.Post(() => cb_response(new Result<IList<MetadataSearchResult<TrackLite>>>(response.Value.Tracks)));
                }
            });
        }
    }
}
