/*
 * Answers client lookups against the loaded music library, mostly by persistent ID so that albums,
 * tracks, works and other items can be found again after the library is reindexed. Each public
 * method hands its work to CallHelper, which supplies a client context, and each returns early
 * when EnsureLoaded fails. Results are always sent back through clientcx.Post rather than by
 * calling the callback directly. The single-item lookups check the local library first and, for
 * albums and tracks, fall back to the metadata service for an external streaming-service ID. The
 * batch "...LitesById" methods fan out to those single-item lookups and join the results with a
 * shared countdown.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Base;
using Eldelin.Broker.Api;
using Eldelin.Concurrency;

namespace Eldelin.Broker.Music
{
    public partial class LibraryApi : SharedObject<LibraryApi,MediaThread>, LocalLibrary, Library
    {
        #region client context

        #region internal

        public void GetAlbumPlusTracksById(AlbumBase albumid, ResultCallback<IList<TrackLite>> cb_result)
        {
            CallHelper(cb_result,
                       clientcx =>
                       {
                           if (!EnsureLoaded(clientcx, cb_result))
                               return;
                           // The lookup uses the plain library album ID from albumid, not a
                           // persistent ID, so it matches only the current in-memory library.
                           LibraryAlbum a = _library.GetAlbumById(albumid.AlbumId);
                           if (a == null)
                           {
                               clientcx.Post(() => cb_result(Status.NotFound));
                               return;
                           }
                           // The track list is built before posting, so the callback gets a
                           // finished list in album track order, with each track cast to
                           // TrackLite.
                           List<TrackLite> tracks = a.TracksInOrder.Select(x => (TrackLite)x).ToList();
                           clientcx.Post(() => cb_result(tracks));
                       });
        }

        #endregion

        #region Genre

        public void GetGenres(IEnumerable<string> genres, ResultCallback<IList<GenreLite>> cb_result)
        {
            CallHelper(cb_result,
                       clientcx =>
                       {
                           if (!EnsureLoaded(clientcx, cb_result))
                               return;

                           // Stays null only if the query throws, which is how the failure path
                           // below tells a thrown exception apart from a query that matched
                           // nothing.
                           GenreLite[] results = null;
                           try
                           {
                               // Names the library does not know are dropped, so an input with no
                               // known genres gives an empty array, not NotFound.
                               results = genres.Select(x => _library.GetGenre(x))
                                   .Where(y => y != null).ToArray();
                           }
                           catch (Exception ex)
                           {
                               // The genre names are enumerated a second time here to build the
                               // log message.
                               Log.WriteException("Exception when trying to get genres: " + String.Join(", ", genres), ex);
                           }

                           if (results != null)
                           {
                               clientcx.Post(() => cb_result(results));
                               return;
                           }

                           // Reached only after an exception; the caller then sees NotFound rather
                           // than the exception.
                           clientcx.Post(() => cb_result(Status.NotFound));
                       });
        }

        #endregion

		#region Lookup by persistent ID (enables lookup after reboot/upgrade)
		
		public void GetPersistentAlbumIds(IEnumerable<AlbumBase> albums, ResultCallback<IList<PersistentAlbumId>> cb_result)
		{
		    CallHelper(cb_result,
		               clientcx =>
		               {
		                   if (!EnsureLoaded(clientcx, cb_result))
		                       return;

		                   // Items whose persistent album ID has type None are left out, so the
		                   // returned list can be shorter than the input and does not line up with
		                   // it by index.
		                   List<PersistentAlbumId> ret = albums.Select(x => _GetPersistentAlbumId(x))
                               .Where(x => x.AlbumId.Type != IdentifierType.None)
                               .Select(x => x).ToList();
		                   clientcx.Post(() => cb_result(ret));
		               });
		}

		public void GetPersistentTrackIds(IEnumerable<TrackBase> tracks, ResultCallback<IList<PersistentTrackId>> cb_result)
		{
            CallHelper(cb_result,
                       clientcx =>
                       {
                           if (!EnsureLoaded(clientcx, cb_result))
                               return;

                           // As with albums, tracks whose persistent ID has type None are dropped
                           // from the result.
                           List<PersistentTrackId> ret = tracks.Select(x => _GetPersistentTrackId(x))
                              .Where(x => x.TrackId.Type != IdentifierType.None)
                              .Select(x => x).ToList();
                           clientcx.Post(() => cb_result(ret));
                       });
		}

		public void GetPersistentPerformerIds(IEnumerable<PerformerBase> performers, ResultCallback<IList<PersistentPerformerId>> cb_result)
		{
			// This logging runs on the calling thread before CallHelper, so performers is
			// enumerated here and again inside the callback.
			foreach (var performer in performers) {
				Log.Info("performers {0} {1}", performer.ArtistId.Type, performer.ArtistId);
			}
            CallHelper(cb_result,
                       clientcx =>
                       {
                           if (!EnsureLoaded(clientcx, cb_result))
                               return;

                           // Performers whose persistent artist ID has type None are dropped from
                           // the result.
                           List<PersistentPerformerId> ret = performers.Select(x => _GetPersistentPerformerId(x))
                            .Where(y => y.ArtistId.Type != IdentifierType.None)
                            .Select(x => x).ToList();
                           clientcx.Post(() => cb_result(ret));
                       });
		}

		public void GetPersistentWorkIds(IEnumerable<WorkBase> works, ResultCallback<IList<PersistentWorkId>> cb_result)
		{
			CallHelper(cb_result,
					clientcx => {
						if (!EnsureLoaded(clientcx, cb_result))
							return;

						// Works whose persistent ID has type None are dropped from the result.
						List<PersistentWorkId> ret = works.Select(x => _GetPersistentWorkId(x))
								.Where(y => y.WorkId.Type != IdentifierType.None)
								.Select(x => x).ToList();
						clientcx.Post(() => cb_result(ret));
					});
		}

        public void GetPersistentPerformanceIds(IEnumerable<PerformanceBase> performances, ResultCallback<IList<PersistentPerformanceId>> cb_result)
        {
            CallHelper(cb_result,
                       clientcx =>
                           {
                               if (!EnsureLoaded(clientcx, cb_result))
                                   return;

                               // Performances the library cannot find by ID are skipped; each one
                               // found becomes a PersistentPerformanceId from its own performance
                               // ID cast to Sooid, with null as the second argument.
                               var ret =
                                   performances.Select(x => _library.GetPerformanceById(x.PerformanceId))
                                       .Where(y => y != null)
                                       .Select(x => new PersistentPerformanceId((Sooid) x.PerformanceId, null))
                                       .ToList();
                               clientcx.Post(() => cb_result(ret));
                           });
        }
		#endregion

		#region Per-item lookups
		
		public void GetAlbumLite(PersistentAlbumId albumid, ResultCallback<AlbumLite> cb_result)
		{
		    CallHelper(cb_result, clientcx =>
                {
                    if (!EnsureLoaded(clientcx, cb_result))
                        return;
                    // The local library wins; the external IDs below are checked only when no
                    // local album matches the persistent ID.
                    LibraryAlbum libraryalbum = _library.GetAlbumByPersistentId(albumid);

                    if (libraryalbum != null)
                    {
                        clientcx.Post(() => cb_result(libraryalbum));
                        return;
                    }

                    // Only the first external ID whose media source is a streaming service is
                    // tried; its result, success or failure, is passed on as is, and later
                    // external IDs are never tried.
                    foreach (Sooid foreignid in albumid.ExternalAlbumIds)
                    {
                        if (Utils.IsServiceMedia(Utils.GetMediaSource(foreignid.Type)))
                        {
                            // The metadata service answers on its own callback, so the result is
                            // posted back to the client context.
                            _state.Metadata.GetAlbumLite(TinySooid.Get(foreignid), _state.Metadata.StreamingContext, ContentPreferencesString, result => clientcx.Post(() => cb_result(result)));
                            return;
                        }
                    }

                    clientcx.Post(() => cb_result(Status.NotFound));
                });
		}

		public void GetAlbumLitesById(IEnumerable<PersistentAlbumId> albumids, ResultCallback<IList<AlbumLite>> cb_result)
		{
		    CallHelper(cb_result,
		               clientcx =>
		               {
		                   if (!EnsureLoaded(clientcx, cb_result))
		                       return;

		                   // Starts at 1, not 0, as a guard so the list cannot be posted while the
		                   // loop is still queuing lookups, even if a lookup calls back at once.
		                   // With two IDs the count goes 1, 2, 3; the two callbacks and the final
		                   // finish() each take one off, and the list is posted only when the
		                   // count reaches 0.
		                   int left = 1;
		                   List<AlbumLite> ret = new List<AlbumLite>();
		                   Thunk finish = () => { if (--left == 0) clientcx.Post(() => cb_result(ret)); };

		                   foreach (PersistentAlbumId albumid in albumids)
		                   {
		                       left++;
		                       // Failed lookups are dropped without notice, and items are added in
		                       // the order the callbacks finish, which need not match the input
		                       // order.
		                       GetAlbumLite(albumid, result => { if (result.IsSuccess) ret.Add(result.Value); finish(); });
                           }

		                   // Removes the starting guard; with no IDs this takes the count from 1
		                   // to 0 and posts an empty list.
		                   finish();
		               });
		}

		public void GetAlbum(PersistentAlbumId albumid, ResultCallback<Album> cb_result)
		{
		    CallHelper(cb_result, clientcx =>
		    {
                if (!EnsureLoaded(clientcx, cb_result))
                    return;
                LibraryAlbum libraryalbum = _library.GetAlbumByPersistentId(albumid);
		        LibraryAlbumDetails details;
		        // Both checks must pass: an album that exists locally but has no details in the
		        // index falls through to the external lookup, and then to NotFound.
		        if (libraryalbum != null && _library.Index.TryGetAlbumDetails(libraryalbum.AlbumId, out details))
		        {
                    clientcx.Post(() => cb_result(details));
		            return;
		        }

                foreach (Sooid foreignid in albumid.ExternalAlbumIds)
                {
                    if (Utils.IsServiceMedia(Utils.GetMediaSource(foreignid.Type)))
                    {
                        // Only the first external ID from a streaming service is used, asking the
                        // metadata service for a normal album fetch.
                        _state.Metadata.GetAlbum(TinySooid.Get(foreignid), GetAlbumMode.Normal, _state.Metadata.StreamingContext,
                            result => clientcx.Post(() => cb_result(result)));
                        return;
                    }
                }

                clientcx.Post(() => cb_result(Status.NotFound));
		    });
		}

        public void GetTrackLite(PersistentTrackId trackid, ResultCallback<TrackLite> cb_result)
        {
            CallHelper(cb_result, clientcx =>
                {
                    if (!EnsureLoaded(clientcx, cb_result))
                        return;

                    // Same order as for albums: local persistent ID first, then the first
                    // streaming-service external ID, then NotFound.
                    LibraryTrack librarytrack = _library.GetTrackByPersistentId(trackid);

                    if (librarytrack != null)
                    {
                        clientcx.Post(() => cb_result(librarytrack));
                        return;
                    }

                    foreach (Sooid foreignid in trackid.ExternalTrackIds)
                    {
                        if (Utils.IsServiceMedia(Utils.GetMediaSource(foreignid.Type)))
                        {
                            _state.Metadata.GetTrackLite(TinySooid.Get(foreignid), _state.Metadata.StreamingContext, ContentPreferencesString, result => clientcx.Post(() => cb_result(result)));
                            return;
                        }
                    }

                    clientcx.Post(() => cb_result(Status.NotFound));
                });
        }

		public void GetTrackLitesById(IEnumerable<PersistentTrackId> trackids, ResultCallback<IList<TrackLite>> cb_result)
		{
		    CallHelper(cb_result,
		               clientcx =>
		               {
		                   if (!EnsureLoaded(clientcx, cb_result))
		                       return;
		    
		                   // Same countdown as for albums: the starting 1 holds the result back
		                   // until the loop ends, and failed tracks are left out of the list.
		                   int left = 1;
		                   List<TrackLite> ret = new List<TrackLite>();
		                   Thunk finish = () => { if (--left == 0) clientcx.Post(() => cb_result(ret)); };
		    
		                   foreach (PersistentTrackId trackid in trackids)
		                   {
		                       left++;
		                       GetTrackLite(trackid, result => { if (result.IsSuccess) ret.Add(result.Value); finish(); });
		                   }
		    
		                   finish();
		               });
		}

		public void GetWorkLite(PersistentWorkId workid, ResultCallback<WorkLite> cb_result)
		{
		    CallHelper(cb_result, clientcx =>
		    {
                if (!EnsureLoaded(clientcx, cb_result))
                    return;
                // Works are looked up only in the local library; unlike albums and tracks, there
                // is no external-service fallback.
                LibraryWork librarywork = _library.GetWorkByPersistentId(workid);

                if (librarywork != null)
                {
                    clientcx.Post(() => cb_result((WorkLite)librarywork));
                    return;
                }

                clientcx.Post(() => cb_result(Status.NotFound));
            });
		}

		public void GetWorkLitesById(IEnumerable<PersistentWorkId> workids, ResultCallback<IList<WorkLite>> cb_result)
		{
		    CallHelper(cb_result,
		               clientcx =>
		               {
		                   if (!EnsureLoaded(clientcx, cb_result))
		                       return;
		    
		                   // Same countdown as for albums and tracks; because GetWorkLite has no
		                   // external fallback, any work missing locally is simply left out.
		                   int left = 1;
		                   List<WorkLite> ret = new List<WorkLite>();
		                   Thunk finish = () => { if (--left == 0) clientcx.Post(() => cb_result(ret)); };
		    
		                   foreach (PersistentWorkId workid in workids)
		                   {
		                       left++;
		                       GetWorkLite(workid, result => { if (result.IsSuccess) ret.Add(result.Value); finish(); });
		                   }
		    
		                   finish();
		               });
		}
		#endregion
		#endregion
    }
}
