/*
 * Answers music-library discovery and edit-info requests, and delivers each outcome through a
 * callback posted to the caller's ClientContext rather than through a return value. The discovery
 * methods return NotFound when discovery features are off. Otherwise they pick a source id, await
 * a discover call on the metadata layer with the shared RecommendationContext, map results into
 * library objects and drop entries IsRecommendable rejects. The edit-info methods run the
 * EnsureLoaded guard, look up each requested item and compute its edit info. Each branch shown
 * posts exactly one callback.
 */
using Base;
using Messaging;

using PribeNia;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.Metadata;
using Zalsabex.ServiceProxies.DiscoveryService;
using System.Collections;
using System.Collections.Concurrent;
using System.Net.NetworkInformation;

namespace Zalsabex.Broker.Music;

public partial class LibraryApi : SharedObject<LibraryApi, MediaThread>, LocalLibrary, Zalsabex.Broker.Api.Library
{
	/// <summary>
	/// Unlike the other discovery methods, a missing source id here yields an empty list instead of
	/// NotFound, and the recommendation context's collections only change how results are filtered.
	/// </summary>
	async void Discover_PerformerSimilarPerformers(ClientContext clientcx, PerformerLite performer, Sooid profileid, IList<string> languagePreferences, ResultCallback<DataList<PerformerWithExtras>> cb_result)
	{
		if (!_library.State.Config.DiscoveryFeaturesSupported)
		{
			clientcx.Post(() => cb_result(Status.NotFound));
			return;
		}

		var sourceId = 0L;
		// A LibraryPerformer contributes its first source id, or 0 when it has none; any other
		// performer's PerformerId is used as is.
		if(performer is LibraryPerformer lp)
		{
			sourceId = lp.SourceIds.FirstOrDefault();
		}
		else
		{
			sourceId = performer.PerformerId;
		}

		if (sourceId != 0)
		{
			var result = await _library.State.Metadata.Discover_PerformerSimilarPerformers(_library.State.Metadata.RecommendationContext, sourceId, profileid, languagePreferences);
			if(result.IsSuccess)
			{
				// When the recommendation context has collections, every recommendable mapped
				// performer is kept; with none, only entries whose Performer mapped to a
				// LibraryPerformer survive.
				var ret = _library.State.Metadata.RecommendationContext.Collections.Count > 0 ? _library.MapToLibrary(result.Value.Where(x => IsRecommendable(profileid, x)))
				: _library.MapToLibrary(result.Value.Where(x => IsRecommendable(profileid, x)))
				.Where(x => x.Performer is LibraryPerformer)
				.ToDataList();

				clientcx.Post(() => cb_result(new Result<DataList<PerformerWithExtras>>(ret)));
			}
			else
			{
				// The cast to Result carries the failed call's status into the typed result.
				clientcx.Post(() => cb_result(new Result<DataList<PerformerWithExtras>>((Result)result)));
			}
		}
		else
		{
			var ret = Array.Empty<PerformerWithExtras>().ToDataList();
			clientcx.Post(() => cb_result(new Result<DataList<PerformerWithExtras>>(ret)));
		}
	}

	void Get_PerformanceEditInfos(ClientContext clientcx, IEnumerable<PerformanceBase> performanceids, ResultCallback<IList<PerformanceEditInfo>> cb_result)
	{
		if (!EnsureLoaded(clientcx, cb_result)) return;
		var ret = new List<PerformanceEditInfo>();
		foreach (var performanceid in performanceids)
		{
			var performance = _library.GetPerformanceById(performanceid);
			// One unknown id fails the whole batch with NotFound, and the entries already computed
			// are discarded.
			if (performance == null)
			{
				clientcx.Post(() => cb_result(Status.NotFound));
				return;
			}

			ret.Add(LibraryEditInfo.Compute(_library, performance));
		}

		clientcx.Post(() => cb_result(ret));
	}

	void Get_PerformerEditInfos(ClientContext clientcx, PerformerEditInfoParameters p, ResultCallback<IList<PerformerEditInfo>> cb_result)
	{
		if (!EnsureLoaded(clientcx, cb_result)) return;
		var ret = new List<PerformerEditInfo>();
		foreach (var performerid in p.Performers)
		{
			var performer = _library.GetPerformerById(performerid);
			if (performer == null)
			{
				clientcx.Post(() => cb_result(Status.NotFound));
				return;
			}

			// Performer edit info also takes the caller's language preferences from the parameter
			// object.
			ret.Add(LibraryEditInfo.Compute(_library, performer, p.LanguagePreferences));
		}

		clientcx.Post(() => cb_result(ret));
	}

	async void OneBox_PerformerAlsoFrom(ClientContext clientcx, PerformerLite performer, Sooid profileid, string textsources, ResultCallback<OneBox_PerformerAlsoFrom> cb_result)
	{
		if (!_library.State.Config.DiscoveryFeaturesSupported)
		{
			clientcx.Post(() => cb_result(Status.NotFound));
			return;
		}

		// FirstOrDefault gives 0 when the performer has no source ids, which sends the request to
		// the NotFound branch below.
		var sourceId = performer.GetSourceIds().FirstOrDefault();

		// Both a non-empty collection set and a nonzero source id are required, otherwise the
		// caller gets NotFound.
		if (_library.State.Metadata.RecommendationContext.Collections.Count > 0 && sourceId != 0)

		{
			var result = await _library.State.Metadata.Discover_PerformerAlsoFrom(_library.State.Metadata.RecommendationContext, sourceId, profileid, textsources);
			if (result.IsSuccess)
			{
				// The returned object's performer list is replaced in place with its recommendable
				// subset before it is posted.
				result.Value.Performers = result.Value.Performers.Where(a => IsRecommendable(profileid, a)).ToDataList();
				clientcx.Post(() => cb_result(result.Value));
			}
			else
			{
				clientcx.Post(() => cb_result(new Result<OneBox_PerformerAlsoFrom>((Result)result)));
			}
		}
		else
		{
			clientcx.Post(() => cb_result(Status.NotFound));
		}
	}

	async void OneBox_MoreFromCollaborators(ClientContext clientcx, AlbumLite album, Sooid profileid, ResultCallback<OneBox_MoreFromCollaborators> cb_result)
	{
		if (!_library.State.Config.DiscoveryFeaturesSupported)
		{
			clientcx.Post(() => cb_result(Status.NotFound));
			return;
		}

		var sourceId = album.GetSourceIds().FirstOrDefault();

		if (_library.State.Metadata.RecommendationContext.Collections.Count > 0 && sourceId != 0)
		{
			var result = await _library.State.Metadata.Discover_AlbumMoreFromCollaborators(_library.State.Metadata.RecommendationContext, sourceId, profileid, ContentPreferencesString);
			if (result.IsSuccess)
			{
				// Albums are mapped into library objects first so IsRecommendable sees library
				// versions.
				result.Value.Albums = _library.MapToLibrary(result.Value.Albums).Where(a => IsRecommendable(profileid, a)).ToDataList();
				clientcx.Post(() => cb_result(result.Value));
			}
			else
			{
				clientcx.Post(() => cb_result(result));
			}
		}
		else
		{
			clientcx.Post(() => cb_result(Status.NotFound));
		}
	}

	void Get_GenreEditInfos(ClientContext clientcx, IEnumerable<string> genreids, ResultCallback<IList<GenreEditInfo>> cb_result)
	{
		if (!EnsureLoaded(clientcx, cb_result)) return;
		var ret = new List<GenreEditInfo>();
		foreach (var genreid in genreids)
		{
			// Genres are looked up by string id, unlike performances and performers.
			var genre = _library.GetGenre(genreid);
			if (genre == null)
			{
				clientcx.Post(() => cb_result(Status.NotFound));
				return;
			}

			ret.Add(LibraryEditInfo.Compute(_library, genre));
		}

		clientcx.Post(() => cb_result(ret));
	}

	async void AlbumTimeline_AlbumAlsoFrom(ClientContext clientcx, AlbumLite album, Sooid profileid, ResultCallback<TimelineAlbums> cb_result)
	{
		if (!_library.State.Config.DiscoveryFeaturesSupported)
		{
			clientcx.Post(() => cb_result(Status.NotFound));
			return;
		}

		var sourceId = album.GetSourceIds().FirstOrDefault();

		if (_library.State.Metadata.RecommendationContext.Collections.Count > 0 && sourceId != 0)
		{
			var result = await _library.State.Metadata.Discover_AlbumTimelineAlbums(_library.State.Metadata.RecommendationContext, sourceId, profileid, ContentPreferencesString);
			// On success, any recommended album whose AlbumId equals one of the input album's
			// source ids is swapped for the input album; for input source ids {5, 9} and
			// recommendations 9 and 12, the list becomes the input album followed by the mapped
			// album 12.
			if (result.IsSuccess)
				{
				//return album itself instead of the copy we recommended
				result.Value.Albums = _library.MapToLibrary(result.Value.Albums).Where(a => IsRecommendable(profileid, a)).Select(a => album.GetSourceIds().Any(x => x == a.AlbumId) ? album : a).ToDataList();
				clientcx.Post(() => cb_result(result.Value));
			}
			else
			{
				clientcx.Post(() => cb_result(result));
			}
		}
		else
		{
			clientcx.Post(() => cb_result(Status.NotFound));
		}
	}

	async void AlbumTimeline_MoreFromCollaborators(ClientContext clientcx, AlbumLite album, Sooid profileid, ResultCallback<TimelineAlbums> cb_result)
	{
		if (!_library.State.Config.DiscoveryFeaturesSupported)
		{
			clientcx.Post(() => cb_result(Status.NotFound));
			return;
		}

		if (_library.State.Metadata.RecommendationContext.Collections.Count > 0 && album.MainPerformers.Any())
		{
			// An album with no main performers gets NotFound, so First() always has an element
			// here.
			// The performer's latest releases, as the discover service lists them.
			var result =
				await _library.State.Metadata.Discover_PerformerNewReleases(_library.State.Metadata.RecommendationContext, profileid,
					album.MainPerformers.First().PerformerId, ContentPreferencesString);

			if(result.IsSuccess)
			{
				// Only releases with exactly one main performer equal to the input album's first
				// main performer are kept. For input performers [A, B], a release by [A] stays,
				// while [A, C] and [B] are dropped. Matching releases become the input album
				// itself, and others are mapped into the library.
				var t = new TimelineAlbums { Albums = result.Value.Select(x => x.Album).Where(
					x => x.MainPerformers.Count == 1 && x.MainPerformers.First() == album.MainPerformers.First())
					.Select(x => album.GetSourceIds().Contains(x.AlbumId) ? album : _library.MapToLibrary(x)).ToDataList() };

				clientcx.Post(() => cb_result(t));
			}
			else
			{
				// A failed new-releases call is rewrapped as a TimelineAlbums result with the same
				// status.
				clientcx.Post(() => cb_result(new Result<TimelineAlbums>((Result)result)));
			}
		}
		else
		{
			clientcx.Post(() => cb_result(Status.NotFound));
		}
	}
}
