/*
 * Builds performer track and show browsers, per-profile listening and stats objects, and folder
 * lookups for the library. Each public method holds a local function that takes a ClientContext,
 * does its work against _library and other shared state, and hands the outcome to cb_result
 * through clientcx.Post. Track and show browsers are registered with _library.QueryManager before
 * they are handed out. Listening and stats objects are cached per profile and gain a reference
 * when an existing one is reused. Folder lookups answer Status.NotFound when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Base;
using Eldelin.Broker.Api;
using Eldelin.Broker.Metadata;
using Eldelin.Concurrency;
using GroupedBrowser = Zalsabex.ServiceProxies.BrowseService.GroupedBrowser;
using LibraryInfo = Zalsabex.ServiceProxies.BrowseService.LibraryInfo;
using LibraryItem = Zalsabex.ServiceProxies.BrowseService.LibraryItem;
using TrackBrowserSpec = Eldelin.Broker.Api.TrackBrowserSpec;
using TrackFilterInfo = Zalsabex.ServiceProxies.BrowseService.TrackFilterInfo;
using TracksBrowser = Zalsabex.ServiceProxies.BrowseService.TracksBrowser;

namespace Eldelin.Broker.Music;

public partial class LibraryApi : SharedObject<LibraryApi, MediaThread>, LocalLibrary, Eldelin.Broker.Api.Library
{
	/// <summary>
	/// Joins the performer's local library tracks with an optional streaming browse from the
	/// service into one PerformerTracksBrowser.
	/// </summary>
	public void PerformerTracksFromLibrary(Profile profile, PerformerBase performer, TrackBrowserSpec spec, Action<Result<Eldelin.Broker.Api.PerformerTracksBrowser>> cb_result)
	{
		async void txn_callback(ClientContext clientcx)
		{
			Context context = _library.State.Metadata.StreamingContext;
			SortEnv sortenv = new SortEnv
			{
				Language = spec.UiLanguage,
				LanguagePreferences = spec.LanguagePreferences,
				Library = _library
			};
			// Takes the performer's first source id, or 0 when it has none; a 0 key rules out the
			// streaming path below.
			long sourcekey = performer.GetSourceIds().FirstOrDefault();
			LibraryPerformer libraryperformer = _library.GetPerformerById(performer, authorize: true);
			// Streaming is used only when no filter demands library, played or favorite tracks, a
			// source key exists and the streaming context has at least one collection. For
			// example, with RequireInLibrary set, the browser is built from library data alone and
			// streaming_browser stays null.
			bool streamingOnly = !spec.Filter.RequireInLibrary && !spec.Filter.RequireIsPlayed && !spec.Filter.RequireIsFavorite && sourcekey != 0L && context.Collections.Count > 0;
			PerformerTracksBrowser browser = null;
			GroupedBrowser streaming_browser = null;
			TrackFilterInfo filter_info = null;
			bool span_of_shows = false;
			LibraryItem[] omitted_tracks = Array.Empty<LibraryItem>();
			if (libraryperformer != null)
			{
				// Two filters are built: this one on a default spec, and countfilter on the
				// caller's spec with source and quality rules removed. Each track accepted by the
				// first is converted to a LibraryItem, and countfilter's verdict on that track is
				// passed along with it.
				TrackBrowserLibraryFilter filter = new TrackBrowserLibraryFilter(_library, profile, new TrackBrowserSpec(), libraryperformer);
				TrackBrowserSpec privileged_spec = spec.Clone();
				privileged_spec.Filter.RequireSources.Clear();
				privileged_spec.Filter.ExcludeSources.Clear();
				privileged_spec.Filter.RequireQualities.Clear();
				privileged_spec.Filter.ExcludeQualities.Clear();
				TrackBrowserLibraryFilter countfilter = new TrackBrowserLibraryFilter(_library, profile, privileged_spec, libraryperformer);
				omitted_tracks = (from x in _library.Tracks
					where filter.Accepts(x)
					select x).Select((LibraryTrack x) => x.WithPerformer(performer)).ToBROWSELibraryItems((LibraryTrack x) => x.Location.ToVirtualPath(), (LibraryTrack track) => countfilter.Accepts(track));
				// A null isCompletePerformance counts as false, so this is true only if some item
				// is explicitly marked complete.
				span_of_shows = omitted_tracks.Any((LibraryItem x) => x.isCompletePerformance.GetValueOrDefault());
			}
			if (streamingOnly)
			{
				// The converted local items are sent with the service request as its LibraryInfo.
				LibraryItem[] library_items = omitted_tracks;
				IList<ContextCollection> collections = context.Collections;
				Stopwatch stopwatch = Stopwatch.StartNew();
				// The service is addressed by the TinySooid string form of the source key.
				Result<TracksBrowser> streaming_browser_result = await _browse.PerformerTracksV2(TinySooid.Get(sourcekey).ToString(), spec.ToBROWSE(), new LibraryInfo
				{
					libraryItems = library_items
				}, sortenv.LanguagePreferences, collections, ContentPreferencesString);
				Log.WriteTrace($"[performer/tracks] Browser load from service took {stopwatch.ElapsedMilliseconds}ms");
				if (streaming_browser_result.IsSuccess)
				{
					streaming_browser = streaming_browser_result.Value;
					filter_info = streaming_browser_result.Value.filterInfo;
				}
				else
				{
					// On failure, the service error is wrapped for the caller. Returning here
					// means no browser is built or registered.
					clientcx.Post(delegate
					{
						cb_result(new Result<Eldelin.Broker.Api.PerformerTracksBrowser>(streaming_browser_result));
					});
					return;
				}
			}
			// Reached with or without streaming; streaming_browser and filter_info stay null when
			// the service was not used.
			browser = new PerformerTracksBrowser(profile, _library, spec, libraryperformer, streaming_browser, filter_info, span_of_shows, sortenv);
			_library.QueryManager.Manage(browser);
			clientcx.Post(delegate
			{
				cb_result(browser);
			});
		}
	}

	public void LibraryToplevelPerformerShows(PerformerLite performer, ResultCallback<Eldelin.Broker.Api.PerformerShowsBrowser> cb_result)
	{
		async void txn_callback(ClientContext clientcx)
		{
			// With no source id or no Zenvenex, an empty browser is still created and managed, so
			// the caller gets a valid browser rather than an error.
			if (performer.GetSourceIds().FirstOrDefault() == 0L || _state?.Zenvenex == null)
			{
				List<AlbumLite> empty_shows = new List<AlbumLite>();
				PerformerShowsBrowser emptyBrowser = new PerformerShowsBrowser(_library, performer, empty_shows);
				_library.QueryManager.Manage(emptyBrowser);
				clientcx.Post(delegate
				{
					cb_result(emptyBrowser);
				});
				return;
			}
			// Turns the callback-based release request into something that can be awaited.
			TaskCompletionSource<Result<PartialList<AlbumLite>>> tcs = new TaskCompletionSource<Result<PartialList<AlbumLite>>>();
			// Asks for releases starting at offset 0, at most 200; later entries are not requested
			// here.
			_state.Zenvenex.GetArtistReleases(performer, 0, 200, delegate(Result<PartialList<AlbumLite>> result)
			{
				tcs.SetResult(result);
			});
			Result<PartialList<AlbumLite>> showsResult = await tcs.Task;
			if (!showsResult.IsSuccess)
			{
				clientcx.Post(() => cb_result(new Result<Eldelin.Broker.Api.PerformerShowsBrowser>(showsResult)));
				return;
			}
			List<AlbumLite> shows = showsResult.Value.Items.ToList();
			PerformerShowsBrowser browser = new PerformerShowsBrowser(_library, performer, shows);
			_library.QueryManager.Manage(browser);
			clientcx.Post(delegate
			{
				cb_result(browser);
			});
		}
	}

	public void GetLibraryProfileListening(Profile profile, ResultCallback<Eldelin.Broker.Api.ProfileListening> cb_result)
	{
		// Captured when the request is made, not when the transaction runs, so both creation and
		// the freshness check use the request time.
		DateTime now = DateTime.UtcNow;
		async void txn_callback(ClientContext clientcx)
		{
			LibraryProfileHistory history = _library.GetHistory(profile.ProfileId.GuidData);
			// Plays must be loaded before a ProfileListening is built from or reused over this
			// history.
			await history.EnsurePlaysLoaded();
			// One cached entry per profile guid. A missing or stale entry is replaced by a new
			// instance, and a current one gets an extra reference.
			if (!_profilelistening.TryGetValue(profile.ProfileId.GuidData, out var ret))
			{
				ret = new ProfileListening(_library, history, profile, now);
				_profilelistening[profile.ProfileId.GuidData] = ret;
			}
			else if (!ret.IsCurrent(now))
			{
				ret = new ProfileListening(_library, history, profile, now);
				_profilelistening[profile.ProfileId.GuidData] = ret;
			}
			else
			{
				ret.AddReference();
			}
			clientcx.Post(delegate
			{
				cb_result(ret);
			});
		}
	}

	public void GetLibraryProfileStats(Profile profile, string period, ResultCallback<Eldelin.Broker.Api.ProfileStats> cb_result)
	{
		async void txn_callback(ClientContext clientcx)
		{
			LibraryProfileHistory history = _library.GetHistory(profile.ProfileId.GuidData);
			await history.EnsurePlaysLoaded();
			// Stats are cached per (profile guid, period) pair. Unlike listening, no freshness
			// check is made, so an existing entry is reused as is.
			if (!_profilestats.TryGetValue((profile.ProfileId.GuidData, period), out var ret))
			{
				ret = new ProfileStats(_library, history, profile, period);
				_profilestats[(profile.ProfileId.GuidData, period)] = ret;
			}
			else
			{
				ret.AddReference();
			}
			clientcx.Post(delegate
			{
				cb_result(ret);
			});
		}
	}

	public void GetLibraryFolderByKey(FolderKey key, ResultCallback<Folder> cb_result)
	{
		void txn(ClientContext clientcx)
		{
			// A key with no matching folder yields Status.NotFound instead of a null folder.
			if (_library.TryGetFolder(key, out var folder))
			{
				clientcx.Post(delegate
				{
					cb_result(folder);
				});
			}
			else
			{
				clientcx.Post(delegate
				{
					cb_result(Status.NotFound);
				});
			}
		}
	}

	public void GetLibraryFolderBrowserToplevelByProfileID(Sooid profileid, ResultCallback<Eldelin.Broker.Api.FolderBrowserToplevel> cb_result)
	{
		void txn(ClientContext clientcx)
		{
			// A new top-level browser is made on every call and kept in _folderbrowsers; no cached
			// instance is reused.
			FolderBrowserToplevel browser = new FolderBrowserToplevel(_library, this, profileid);
			_folderbrowsers.Add(browser);
			clientcx.Post(delegate
			{
				cb_result(browser);
			});
		}
	}

	public void GetLibraryFolderByTrackID(TrackBase track, ResultCallback<Folder> cb_result)
	{
		void txn(ClientContext clientcx)
		{
			LibraryTrack libraryTrack = _library.GetTrackById(track);
			// The track must exist, still have references and belong to a folder; any other case
			// reports NotFound.
			if (libraryTrack != null && libraryTrack.HasReferences && libraryTrack.Folder != null)
			{
				LibraryFolder folder = libraryTrack.Folder;
				clientcx.Post(delegate
				{
					cb_result(folder);
				});
			}
			else
			{
				clientcx.Post(delegate
				{
					cb_result(Status.NotFound);
				});
			}
		}
	}

	public void GetLibraryFolderByAlbumID(AlbumBase album, ResultCallback<Folder> cb_result)
	{
		void txn(ClientContext clientcx)
		{
			LibraryAlbum libraryAlbum = _library.GetAlbumById(album);
			// Lookup order: the album's primary folder first, then NotFound if the album is
			// unknown, otherwise the folder of the first album track that has one.
			LibraryFolder libraryFolder = libraryAlbum?.PrimaryFolder;
			if (libraryFolder != null)
			{
				clientcx.Post(delegate
				{
					cb_result(Result<Folder>.Wrap(libraryFolder));
				});
			}
			else if (libraryAlbum == null)
			{
				clientcx.Post(delegate
				{
					cb_result(Status.NotFound);
				});
			}
			else
			{
				LibraryFolder trackfolder = libraryAlbum.Tracks.FirstOrDefault((LibraryTrack x) => x.Folder != null)?.Folder;
				if (trackfolder != null)
				{
					clientcx.Post(delegate
					{
						cb_result(Result<Folder>.Wrap(trackfolder));
					});
				}
				else
				{
					clientcx.Post(delegate
					{
						cb_result(Status.NotFound);
					});
				}
			}
		}
	}
}
