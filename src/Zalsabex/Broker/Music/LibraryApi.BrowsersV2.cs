/*
 * Builds the V2 work and performer browsers by merging local library data with results from the
 * streaming browse service. Each public method hands an async delegate to Post and delivers its
 * outcome through clientcx.Post to cb_result. The three track and album methods follow the same
 * path: build a SortEnv from the spec, turn matching local items into BROWSE.LibraryItem arrays,
 * and call the service when the conditions allow it. A service failure is posted back as an error
 * Result, and no browser is created. Otherwise the browser is registered with the QueryManager
 * before it is delivered.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Base;
using Zalsabex.Broker.Metadata;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;

using BROWSE = Zalsabex.ServiceProxies.BrowseService;

namespace Zalsabex.Broker.Music {
	using Profile = Zalsabex.Broker.Api.Profile;
	public partial class LibraryApi : SharedObject<LibraryApi,MediaThread>, Zalsabex.Broker.Api.LocalLibrary, Zalsabex.Broker.Api.Library
	{
		/// <summary>
		/// Builds a WorkAlbumsBrowser for one work from local albums and, when the conditions allow
		/// it, the service's grouped result for the same work.
		/// </summary>
		public void WorkAlbumsV2(WorkLite work, AlbumBrowserSpec spec, Profile profile, ResultCallback<Zalsabex.Broker.Api.WorkAlbumsBrowser> cb_result)
		{
			Post(async delegate (ClientContext clientcx)
				{
					Context context = _library.State.Metadata.StreamingContext;

					SortEnv envTmp = new SortEnv
					{
						Language = spec.UiLanguage,
						LanguagePreferences = spec.LanguagePreferences,
						Library = _library,
					};
					var env = envTmp;

					// FirstOrDefault yields 0 when the work has no source ids, and a 0 id turns
					// streaming off below.
					long workId = work.GetSourceIds().FirstOrDefault();
					LibraryWork? localWork = _library.GetWorkById(work, true);

					// If the filter requires in-library, played or favorite items, the service is
					// never called. The browser is then built from local data only, with gbrowser
					// and filterInfo left at their defaults.
					bool useStreaming = !spec.Filter.RequireInLibrary
							&& !spec.Filter.RequireIsPlayed
							&& !spec.Filter.RequireIsFavorite
							&& (workId != 0)
							&& (context.Collections.Count > 0);

					BROWSE.GroupedBrowser gbrowser = default;
					BROWSE.AlbumFilterInfo filterInfo = default;
					BROWSE.LibraryItem[] browserLibraryItems = Array.Empty<BROWSE.LibraryItem>();
					// Local items are gathered only when the work resolves in the library;
					// otherwise an empty array is sent to the service.
					if (localWork != null)
					{
						// This filter is built from a fresh default spec rather than from spec, so
						// the user's filter settings do not narrow which albums are sent.
						AlbumBrowserLibraryFilter filter = new AlbumBrowserLibraryFilter(
							_library,
							profile,
							new Broker.Api.AlbumBrowserSpec(),
							performer: null,
							localWork,
							groupkey: null,
							env);

						// A clone of spec has its source and quality constraints cleared, and
						// countfilter applies what remains of the user's filter.
						var countSpec = spec.Clone();
						countSpec.Filter.RequireSources.Clear();
						countSpec.Filter.ExcludeSources.Clear();
						countSpec.Filter.RequireQualities.Clear();
						countSpec.Filter.ExcludeQualities.Clear();
						AlbumBrowserLibraryFilter countfilter = new AlbumBrowserLibraryFilter(_library, profile, countSpec, performer: null, localWork, groupkey: null, env);
						// Albums accepted by filter become library items, and countfilter's
						// verdict on each album is passed as the second argument.
						browserLibraryItems = _library.Albums.Where(x => filter.Accepts(x)).ToBROWSELibraryItems(grouping: null, album => countfilter.Accepts(album));
					}

					if (useStreaming)
					{
						var streamingArtistSpec = spec.ToBROWSE();
						var timer = Stopwatch.StartNew();
						// The numeric id is turned into a string through TinySooid for the
						// request. The local items, language preferences, collections and content
						// preferences go with it.
						var streaming_browser_result = await _browse.WorkAlbumsV2(Zalsabex.Broker.TinySooid.Get(workId).ToString(), streamingArtistSpec, new BROWSE.LibraryInfo()
						{
							libraryItems = browserLibraryItems,
						}, env.LanguagePreferences, context.Collections, ContentPreferencesString);

						Log.WriteTrace($"[work/albums] Browser load from service took {timer.ElapsedMilliseconds}ms");
						// On failure the service's error is wrapped in a typed Result, and the
						// return skips creating and registering a browser.
						if (!streaming_browser_result.IsSuccess)
						{
							clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.WorkAlbumsBrowser>(streaming_browser_result)));
							return;
						}

						gbrowser = streaming_browser_result.Value;
						filterInfo = streaming_browser_result.Value.filterInfo;
					}

					var browser = new WorkAlbumsBrowser(profile, _library, spec, localWork, gbrowser, filterInfo, env);
					// The browser is registered with the QueryManager before the client receives
					// it.
					_library.QueryManager.Manage(browser);
					clientcx.Post(() => cb_result(browser));
				});
		}
		/// <summary>
		/// Same flow as WorkAlbumsV2, but for tracks: the filters take no group key, each track is
		/// mapped to its primary album, and the browser also learns whether complete performances
		/// exist.
		/// </summary>
		public void WorkTracksV2(WorkLite work, TrackBrowserSpec spec, Profile profile, ResultCallback<Zalsabex.Broker.Api.WorkTracksBrowser> cb_result)
		{
			Post(async delegate (ClientContext clientcx)
				{
					Context context = _library.State.Metadata.StreamingContext;

					SortEnv envTmp = new SortEnv
					{
						Language = spec.UiLanguage,
						LanguagePreferences = spec.LanguagePreferences,
						Library = _library,
					};
					var env = envTmp;

					long workId = work.GetSourceIds().FirstOrDefault();
					LibraryWork? localWork = _library.GetWorkById(work, true);

					bool useStreaming = !spec.Filter.RequireInLibrary
							&& !spec.Filter.RequireIsPlayed
							&& !spec.Filter.RequireIsFavorite
							&& (workId != 0)
							&& (context.Collections.Count > 0);

					BROWSE.GroupedBrowser gbrowser = default;
					BROWSE.TrackFilterInfo filterInfo = default;
					BROWSE.LibraryItem[] browserLibraryItems = Array.Empty<BROWSE.LibraryItem>();
					bool hasCompletePerformanceItems = false;
					if (localWork != null)
					{
						TrackBrowserLibraryFilter filter = new TrackBrowserLibraryFilter(
							_library,
							profile,
							new Broker.Api.TrackBrowserSpec(),
							performer: null,
							localWork);

						var countSpec = spec.Clone();
						countSpec.Filter.RequireSources.Clear();
						countSpec.Filter.ExcludeSources.Clear();
						countSpec.Filter.RequireQualities.Clear();
						countSpec.Filter.ExcludeQualities.Clear();
						TrackBrowserLibraryFilter countfilter = new TrackBrowserLibraryFilter(
							_library,
							profile,
							countSpec,
							performer: null,
							localWork);
						// Tracks accepted by the default-spec filter are replaced by
						// MapTrackToPrimaryAlbum's result before they are converted.
						var tracks = _library.Tracks
							.Where(x => filter.Accepts(x))
							.Select(t => MapTrackToPrimaryAlbum(t));
						// Unlike the album case, a title selector fills the second argument, and
						// countfilter decides the per-track flag.
						browserLibraryItems = tracks.ToBROWSELibraryItems(
							track => track.Title,
							track => countfilter.Accepts(track));

						// True if any converted item is marked isCompletePerformance. It stays
						// false when the work is not in the local library.
						hasCompletePerformanceItems = browserLibraryItems.Any(x => x.isCompletePerformance == true);
					}

					if (useStreaming)
					{
						var streamingSpec = spec.ToBROWSE();
						// The request always asks for ungrouped tracks, whatever grouping the
						// caller's spec carries.
						streamingSpec.Grouping = BROWSE.TrackGrouping.None;
						var timer = Stopwatch.StartNew();
						var streaming_browser_result = await _browse.WorkTracksV2(Zalsabex.Broker.TinySooid.Get(workId).ToString(), streamingSpec, new BROWSE.LibraryInfo()
						{
							libraryItems = browserLibraryItems,
						}, env.LanguagePreferences, context.Collections, ContentPreferencesString);

						Log.WriteTrace($"[work/tracks] Browser load from service took {timer.ElapsedMilliseconds}ms");
						if (!streaming_browser_result.IsSuccess)
						{
							clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.WorkTracksBrowser>(streaming_browser_result)));
							return;
						}	

						gbrowser = streaming_browser_result.Value;
						filterInfo = streaming_browser_result.Value.filterInfo;
					}

					var browser = new WorkTracksBrowser(
						profile,
						_library,
						spec,
						localWork,
						gbrowser,
						filterInfo,
						has_complete_performances: hasCompletePerformanceItems,
						env);
					_library.QueryManager.Manage(browser);
					
					clientcx.Post(() => cb_result(browser));
				});
		}
		/// <summary>
		/// Performer variant of the track browser. Candidates come from the local performer rather
		/// than the whole track list, and library items are built only when the service will be
		/// called.
		/// </summary>
		public void PerformerTracksV2(PerformerLite performer, TrackBrowserSpec spec, Profile profile, ResultCallback<Zalsabex.Broker.Api.PerformerTracksBrowser> cb_result)
		{
			Post(async delegate (ClientContext clientcx)
				{
					Context context = _library.State.Metadata.StreamingContext;

					SortEnv envTmp = new SortEnv
					{
						Language = spec.UiLanguage,
						LanguagePreferences = spec.LanguagePreferences,
						Library = _library,
					};
					SortEnv env = envTmp;

					// As with works, a performer without source ids gets id 0, which disables
					// streaming.
					long performerId = performer.GetSourceIds().FirstOrDefault();
					LibraryPerformer? localPerformer = _library.GetPerformerById(performer, true);

					bool useStreaming = !spec.Filter.RequireInLibrary
							&& !spec.Filter.RequireIsPlayed
							&& !spec.Filter.RequireIsFavorite
							&& (performerId != 0)
							&& (context.Collections.Count > 0);

					BROWSE.GroupedBrowser gbrowser = default;
					BROWSE.TrackFilterInfo filterInfo = default;
					BROWSE.LibraryItem[] browserLibraryItems = Array.Empty<BROWSE.LibraryItem>();
					bool hasCompletePerformanceItems = false;
					if (localPerformer != null)
					{
						TrackBrowserLibraryFilter filter = new TrackBrowserLibraryFilter(
							_library,
							profile,
							new Broker.Api.TrackBrowserSpec(),
							performer: localPerformer,
							null);
						// This query is lazy, and only one of the two branches below enumerates
						// it.
						var tracks = localPerformer.GetTrackBrowseCandidates()
							.Where(x => filter.Accepts(x))
							.Select(t => MapTrackToPrimaryAlbum(t));

						// Library items and the count filter are needed only for the service
						// request, so they are built only on the streaming path.
						if (useStreaming)
						{
							var countSpec = spec.Clone();
							countSpec.Filter.RequireSources.Clear();
							countSpec.Filter.ExcludeSources.Clear();
							countSpec.Filter.RequireQualities.Clear();
							countSpec.Filter.ExcludeQualities.Clear();

							TrackBrowserLibraryFilter countfilter = new TrackBrowserLibraryFilter(
								_library,
								profile,
								countSpec,
								localPerformer,
								null);

							browserLibraryItems = tracks.ToBROWSELibraryItems(
								track => track.Title,
								track => countfilter.Accepts(track));

							hasCompletePerformanceItems = browserLibraryItems.Any(x => x.isCompletePerformance == true);
						}
						else
						{
							// Without streaming, the flag is computed straight from the tracks.
							// Only tracks with at least one source id count, so a complete
							// performance with an empty SourceIds list leaves it false.
							hasCompletePerformanceItems = tracks.Any(t => t.SourceIds.Count > 0 && t.Performance?.IsComplete == true);
						}
					}

					if (useStreaming)
					{
						var streamingSpec = spec.ToBROWSE();
						var timer = Stopwatch.StartNew();
						var streaming_browser_result = await _browse.PerformerTracksV2(Zalsabex.Broker.TinySooid.Get(performerId).ToString(), streamingSpec, new BROWSE.LibraryInfo()
						{
							libraryItems = browserLibraryItems,
						}, env.LanguagePreferences, context.Collections, ContentPreferencesString);

						Log.WriteTrace($"[performer/tracks] Browser load from service took {timer.ElapsedMilliseconds}ms");
						if (!streaming_browser_result.IsSuccess)
						{
							clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PerformerTracksBrowser>(streaming_browser_result)));
							return;
						}

						gbrowser = streaming_browser_result.Value;
						filterInfo = streaming_browser_result.Value.filterInfo;
					}

					var browser = new PerformerTracksBrowser(
						profile,
						_library,
						spec,
						localPerformer,
						gbrowser,
						filterInfo,
						has_complete_performances: hasCompletePerformanceItems,
						env);
					_library.QueryManager.Manage(browser);
					clientcx.Post(() => cb_result(browser));
				});
		}
		/// <summary>
		/// Builds a PerformerShowsBrowser from the performer's releases as returned by Zenvenex,
		/// with no local merging.
		/// </summary>
		public void PerformerShowsBrowser(PerformerLite performer, ResultCallback<Zalsabex.Broker.Api.PerformerShowsBrowser> cb_result)
		{
			Post(async delegate (ClientContext clientcx)
				{
					// With no source id, or when _state or its Zenvenex is null, an empty browser
					// is still registered and delivered, so the caller gets a browser rather than
					// an error.
					if (performer.GetSourceIds().FirstOrDefault() == 0 || _state?.Zenvenex == null)
					{
						var emptyBrowser = new PerformerShowsBrowser(_library, performer, new List<AlbumLite>());
						_library.QueryManager.Manage(emptyBrowser);
						clientcx.Post(() => cb_result(emptyBrowser));
						return;
					}

					// The TaskCompletionSource lets the callback-based GetArtistReleases be
					// awaited; the callback completes tcs with the call's Result.
					var tcs = new TaskCompletionSource<Result<PartialList<AlbumLite>>>();
					_state.Zenvenex.GetArtistReleases(performer, 0, 200, r => tcs.SetResult(r));
					var showsResult = await tcs.Task;
					// A failed release query is forwarded as an error Result of the browser type,
					// and no browser is registered.
					if (!showsResult.IsSuccess)
					{
						clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PerformerShowsBrowser>(showsResult)));
						return;
					}

					// The returned items are copied into a list before they are passed to the
					// browser.
					List<AlbumLite> shows = showsResult.Value.Items.ToList();

					var browser = new PerformerShowsBrowser(_library, performer, shows);
					_library.QueryManager.Manage(browser);

					clientcx.Post(() => cb_result(browser));
				});
		}
	}
}
