/*
 * Serves local-library requests for a performer's shows, library folders and query results. Most
 * methods queue their work with clientcx.Post, check that the library is loaded, build a result
 * object from _library, and then post it back through cb_result with a second Post. Browsers and
 * queries that are created are registered with _library.QueryManager or added to _folderbrowsers.
 * Performer shows are not read from the local library; they are requested from _state.Zenvenex and
 * awaited, and up to 200 are asked for.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Base;
using Zenvenex = Zalsabex.Broker.Zenvenex;
using Zalsabex.Broker.Mobile;
using Zalsabex.Concurrency;
using Zalsabex.Logging;
using Zalsabex.ServiceProxies.BrowseService;
using Zalsabex.ServiceProxies.MetadataService2;
using System.Runtime.ExceptionServices;
using System.Runtime.CompilerServices;

namespace Zalsabex.Broker.Music
{
    public partial class LibraryApi :
        SharedObject<LibraryApi, MediaThread>, Zalsabex.Broker.Api.LocalLibrary, Zalsabex.Broker.Api.Library
    {
        /// <summary>
        /// Declared async void, so the caller gets the outcome only through cb_result and cannot
        /// await this method.
        /// </summary>
        async void Zalsabex.Broker.Api.LocalLibrary.GetPerformerShowsBrowser (Sooid profileid, ClientContext clientcx, ResultCallback<Zalsabex.Broker.Api.PerformerShowsBrowser> cb_result, Zalsabex.Broker.Api.BrowseHint hint)
        {
            // If EnsureLoaded returns false, this method stops here and posts nothing to cb_result
            // itself.
            if (!EnsureLoaded(clientcx, cb_result))
                return;
            var performer = _library.GetPerformerById(TinySooid.Get(profileid), false, true);

            // FirstOrDefault yields 0 both for an empty source id list and for a first id of 0. In
            // either case, or when no Zenvenex service is set, the caller gets an empty browser
            // rather than an error.
            if (performer.GetSourceIds().FirstOrDefault() == 0 || _state?.Zenvenex == null)
            {
                var emptyBrowser = new PerformerShowsBrowser(_library, performer, new List<Zalsabex.Broker.Api.AlbumLite>());
                // The empty browser is registered with the QueryManager in the same way as a
                // filled one.
                _library.QueryManager.Manage(emptyBrowser);
                clientcx.Post(() => cb_result(emptyBrowser));
                return;
            }

            // The TaskCompletionSource turns the callback-based GetArtistReleases into something
            // awaitable, so the code below runs once the callback has set the result.
            var tcs = new System.Threading.Tasks.TaskCompletionSource<Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>>();
            // Requests releases from offset 0 with a count of 200; nothing here asks for a further
            // page.
            _state.Zenvenex.GetArtistReleases(performer, 0, 200, result => tcs.SetResult(result));
            var showsResult = await tcs.Task;

            if (!showsResult.IsSuccess)
            {
                // A failed lookup is forwarded by wrapping its status in a Result of the browser
                // type, so the caller sees the original failure.
                clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PerformerShowsBrowser>(showsResult)));
                return;
            }

            // Copies the items into a list before handing them to the browser.
            var shows = showsResult.Value.Items.ToList();
            var browser = new PerformerShowsBrowser(_library, performer, shows);
            _library.QueryManager.Manage(browser);

            clientcx.Post(() => cb_result(browser));
        }
        void GetFolder (FolderKey key, ClientContext clientcx, ResultCallback<Zalsabex.Broker.Api.Folder> cb_result)
        {
            // The lookup runs inside the posted action, and the answer is posted again. A miss
            // gives Status.NotFound.
            clientcx.Post(() => 
            {
                if (_library.TryGetFolder (key, out var folder))
                {
                    clientcx.Post(() => cb_result(folder));
                }
                else
                {
                    clientcx.Post(() => cb_result(Status.NotFound));
                }
            });
        }

        void Zalsabex.Broker.Api.LocalLibrary.GetFolderBrowserToplevel (Sooid profileid, ClientContext clientcx, ResultCallback<Zalsabex.Broker.Api.FolderBrowserToplevel> cb_result)
        {
            clientcx.Post(() => 
            {
                var browser = new Zalsabex.Broker.Music.FolderBrowserToplevel(_library, this, profileid);

                // Each call adds a new browser to _folderbrowsers; nothing in this method removes
                // it.
                _folderbrowsers.Add(browser);

                clientcx.Post(() => cb_result(browser));
            });
        }

        public void GetLibraryFolderForTrack (Zalsabex.Broker.Api.TrackBase track, ClientContext clientcx, ResultCallback<Zalsabex.Broker.Api.Folder> cb_result)
        {
            clientcx.Post(() => 
            {
				var libTrack = _library.GetTrackById (track, false, false);
				// A folder is returned only for a track that exists, has references and has a
				// folder. Every other case falls through to NotFound.
				if (libTrack != null && libTrack.HasReferences && libTrack.Folder != null)
				{
					var folder = libTrack.Folder;
					clientcx.Post (() => cb_result (folder));
					return;
				}

				clientcx.Post (() => cb_result (Status.NotFound));
			});
		}

		public void GetLibraryFolderForAlbumCommonParent (Zalsabex.Broker.Api.AlbumBase album, ClientContext clientcx, ResultCallback<Zalsabex.Broker.Api.Folder> cb_result)
		{
			clientcx.Post (() => {
				var libAlbum = _library.GetAlbumById (album, false, false);
				if (libAlbum != null && libAlbum.HasReferences && libAlbum.Tracks.Count > 0)
				{
                    // An album with a single track skips the intersection and returns that track's
                    // folder directly.
                    if (libAlbum.Tracks.Count == 1)
                    {
                        var folder = libAlbum.Tracks.First.Folder;
                        clientcx.Post(() => cb_result(folder));
                        return;
                    }
                    // Gets the ancestor list of each track's folder; GetAncestors is called with
                    // true.
                    var folders = libAlbum.Tracks
                        .Select (x => x.Folder.GetAncestors (true)).ToList();

                    // Intersects the ancestor sets of all tracks, then keeps the shared folder
                    // with the largest Path.Count, which is the deepest one. For example, if the
                    // shared folders have path counts 1 and 2, the one with count 2 is chosen.
                    var commonparent = folders
                        .Skip (1)
                        .Aggregate (folders.First ().ToSet(), (r, x) => r.Intersect(x.ToSet()).ToSet())
                        .OrderByDescending (x => x.Path.Count)
                        .FirstOrDefault();

                    // An empty intersection gives null here, and the first track's folder is used
                    // in its place.
                    if(commonparent == null)
                    {
                        commonparent = libAlbum.Tracks.First.Folder;
                    }

					// This can still be null if the first track has no folder, and then the caller
					// gets NotFound.
					if (commonparent != null)
					{
					    clientcx.Post (() => cb_result (new Result<Zalsabex.Broker.Api.Folder> (commonparent)));
					    return;
					}
				}

				clientcx.Post (() => cb_result (Status.NotFound));
			});
		}

		void Zalsabex.Broker.Api.LocalLibrary.GetAlbumQueryInfo (Zalsabex.Broker.Api.AlbumQueryCriteria criteria, Sooid profileid, ClientContext clientcx, ResultCallback<Zalsabex.Broker.Api.AlbumQueryInfo> cb_result)
		{
			clientcx.Post (() => {
				if (!EnsureLoaded (clientcx, cb_result))
					return;

                // The query info is built synchronously inside the posted action, with trace lines
                // before and after its construction.
                Log.WriteTrace("[music/query] computing album query info");
                var info = new AlbumQueryInfo (_library, profileid, criteria);
                Log.WriteTrace("[music/query] done computing album query info");

				clientcx.Post (() => cb_result (info));
			});
		}

		void Zalsabex.Broker.Api.LocalLibrary.GetPerformerQueryInfo (Zalsabex.Broker.Api.PerformerQueryCriteria criteria, Sooid profileid, ClientContext clientcx, ResultCallback<Zalsabex.Broker.Api.PerformerQueryInfo> cb_result)
		{
			clientcx.Post (() => {
				if (!EnsureLoaded (clientcx, cb_result))
					return;

                Log.WriteTrace("[music/query] computing performer query info");
				// Built from the same library, profile and criteria pattern as the album query
				// info.
				var info = new PerformerQueryInfo (_library, profileid, criteria);

				clientcx.Post (() => cb_result (info));
			});
		}
		void Zalsabex.Broker.Api.LocalLibrary.GetTrackQueryInfo (Zalsabex.Broker.Api.TrackQueryCriteria criteria, Sooid profileid, ClientContext clientcx, ResultCallback<Zalsabex.Broker.Api.TrackQueryInfo> cb_result)
		{
			clientcx.Post (() => {
				if (!EnsureLoaded (clientcx, cb_result))
					return;

                Log.WriteTrace("[music/query] computing track query info");
                var info = new TrackQueryInfo (_library, profileid, criteria);

				clientcx.Post (() => cb_result (info));
			});
		}

		void Zalsabex.Broker.Api.LocalLibrary.GetWorkQueryInfo (Zalsabex.Broker.Api.WorkQueryCriteria criteria, Sooid profileid, ClientContext clientcx, ResultCallback<Zalsabex.Broker.Api.WorkQueryInfo> cb_result)
		{
			clientcx.Post (() => {
				if (!EnsureLoaded (clientcx, cb_result))
					return;

                // Logs the same trace text as the history query info does.
                Log.WriteTrace("[music/query] computing history query info");
                var info = new WorkQueryInfo (_library, profileid, criteria);

				clientcx.Post (() => cb_result (info));
			});
		}
		void GetFolderItemQuery (Zalsabex.Broker.Api.FolderItemQueryCriteria criteria, Zalsabex.Broker.Api.Folder folder, Sooid profileid, ClientContext clientcx, ResultCallback<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.FolderItem>> cb_result)
		{
			clientcx.Post (() => {
				if (!EnsureLoaded (clientcx, cb_result))
					return;

                Log.WriteTrace("[music/query] performing folderitem query");

				// Casting with as passes null as the folder when it is not a LibraryFolder.
				var innerCriteria = new LibraryFolderItemFocusQuery (_library, folder as LibraryFolder, profileid, criteria);
                // Ties the query to clientcx.OwnerToken and runs it on MediaThread.
                var query = new Query<Zalsabex.Broker.Api.FolderItem, Zalsabex.Broker.Api.FolderItem, MediaThread>(innerCriteria, clientcx.OwnerToken);
				
				// Registers the query before its Count is logged and before it is handed to the
				// caller.
				_library.QueryManager.Manage (query);
                Log.WriteTrace("[music/query] query returned {0} {1}(s)", query.Count, typeof (Zalsabex.Broker.Api.FolderItem));

				clientcx.Post (() => cb_result (query));
			});
		}
		void GetHistoryQueryInfo (Zalsabex.Broker.Api.HistoryQueryCriteria criteria, Sooid profileid, ClientContext clientcx, ResultCallback<Zalsabex.Broker.Api.HistoryQueryInfo> cb_result)
		{
			clientcx.Post (() => {
				if (!EnsureLoaded (clientcx, cb_result))
					return;

                Log.WriteTrace("[music/query] computing history query info");
				// Builds the history query info from the library, profile and criteria inside the
				// posted action.
				var info = new HistoryQueryInfo (_library, profileid, criteria);

				clientcx.Post (() => cb_result (info));
			});
		}
		/// <summary>
		/// The counts for the works, as GetWorkCounts(mode, only_complete_performances, works)
		/// computes them.
		/// </summary>
		public async Task<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.WorkCounts>> GetWorkCounts (System.Collections.Generic.IList<Zalsabex.Broker.Api.WorkLite> works, Zalsabex.Broker.Api.GetWorkCountsMode mode)
		{
			// Forwards the call to the three-argument overload with only_complete_performances set
			// to false.
			return await GetWorkCounts (mode, false, works);
		}
	}
}
