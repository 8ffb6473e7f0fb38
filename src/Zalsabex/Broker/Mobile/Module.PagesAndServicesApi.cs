/*
 * Handles the mobile API's page, catalogue-fetch, download, sync, update, voice-search and link
 * calls for the partial Module class. Most handlers read their inputs from the JSON body, resolve
 * a context with GetContext, and pass both to a builder. There are three shapes. Page handlers
 * build a page object and return its Render task, streaming into MultipartRelatedSink(kp, tx).
 * Fetch handlers await a landing-page fetcher and answer with JSON, or 503 when it yields null.
 * Callback handlers start a library call, write the response inside its callback, and hand back an
 * already-completed Task<bool>.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.Http;
using Zalsabex.JSONExtensions;
using Zalsabex.ServiceProxies.MelveTro;
using Eldelin.Broker.Mobile;

namespace Zalsabex.Broker.Mobile
{
	public partial class Module : SharedObject<Module, MobileThread>, Zalsabex.Broker.Api.Mobile
	{
		#region pages_mix

		/// <summary>
		/// Builds a MixPage from the "mixId" value converted by SooidFromApi, plus whatever browse
		/// settings TryGetBrowseSettings finds in the same body. The caller gets Render's
		/// PageStatus task directly, so nothing here waits for or inspects the result.
		/// </summary>
		private Task<PageStatus> API_pages_mix(HttpTransaction tx, KeypairResponse kp, JDictionary body)
		{
			var context = GetContext(body);
			// Read with GetString rather than GetOptString, unlike the optional fields elsewhere
			// in this file, so the id is treated as a required field.
			var mixId = MobileApiHelperExtensions.SooidFromApi(body.GetString("mixId"));
			return MixPage.Build(context, mixId, BrowseSettings.TryGetBrowseSettings(body)).Render(MultipartRelatedSink(kp, tx));
		}

		#endregion
		#region pages_playlist

		private Task<PageStatus> API_pages_playlist(HttpTransaction tx, KeypairResponse kp, JDictionary body)
		{
			var context = GetContext(body);
			// Same shape as API_pages_mix, with the id taken from "playlistId" and the page built
			// by PlaylistPage.
			var playlistId = MobileApiHelperExtensions.SooidFromApi(body.GetString("playlistId"));
			return PlaylistPage.Build(context, playlistId, BrowseSettings.TryGetBrowseSettings(body)).Render(MultipartRelatedSink(kp, tx));
		}

		#endregion
		#region pages_folderbrowser

		private Task<PageStatus> API_pages_folderbrowser(HttpTransaction tx, KeypairResponse kp, JDictionary body)
		{
			var context = GetContext(body);
			// FolderBrowser takes no id at all, only the context and browse settings.
			return FolderBrowser.Build(context, BrowseSettings.TryGetBrowseSettings(body)).Render(MultipartRelatedSink(kp, tx));
		}

		#endregion
		#region pages_folderdetails

		private Task<PageStatus> API_pages_folderdetails(HttpTransaction tx, KeypairResponse kp, JDictionary body)
		{
			var context = GetContext(body);
			// "contentLocation" is read as a JSON object rather than a string and converted by
			// ContentLocationFromApi. "textFilter" is optional and is passed to
			// FolderDetails.Build as read, so it may be null.
			var contentLocation = MobileApiHelperExtensions.ContentLocationFromApi(body.GetObject("contentLocation"));
			return FolderDetails.Build(context, contentLocation, body.GetOptString("textFilter"), BrowseSettings.TryGetBrowseSettings(body)).Render(MultipartRelatedSink(kp, tx));
		}

		#endregion
		#region pages_station

		private Task<PageStatus> API_pages_station(HttpTransaction tx, KeypairResponse kp, JDictionary body)
		{
			var context = GetContext(body);
			// Unlike most page handlers here, StationPage.Build is given no browse settings, only
			// the converted "stationId".
			return StationPage.Build(context, MobileApiHelperExtensions.SooidFromApi(body.GetString("stationId"))).Render(MultipartRelatedSink(kp, tx));
		}

		#endregion
		#region pages_search

		private Task<PageStatus> API_pages_search(HttpTransaction tx, KeypairResponse kp, JDictionary body)
		{
			var context = GetContext(body);
			// The query "q" is passed to SearchPage.Build as it comes, without trimming or an
			// emptiness check.
			return SearchPage.Build(context, body.GetString("q"), BrowseSettings.TryGetBrowseSettings(body)).Render(MultipartRelatedSink(kp, tx));
		}

		#endregion

		#region pages_searchlanding

		private Task<PageStatus> API_pages_searchlanding(HttpTransaction tx, KeypairResponse kp, JDictionary body)
		{
			// The only page handler that inlines GetContext(body) into the Build call; the order
			// of evaluation is still context first, then browse settings.
			return SearchLandingPage.Build(GetContext(body), BrowseSettings.TryGetBrowseSettings(body)).Render(MultipartRelatedSink(kp, tx));
		}

		#endregion

		/// <summary>
		/// Create a page to display instant search results.
		/// </summary>
		private Task<PageStatus> API_pages_instantsearch(HttpTransaction tx, KeypairResponse kp, JDictionary body)
		{
			var context = GetContext(body);
			var query = body.GetString("q");
			// "cancelKey" is optional and goes to InstantSearchPage.Build unchanged; when it is
			// absent, null is passed.
			var cancelKey = body.GetOptString("cancelKey");
			var browseSettings = BrowseSettings.TryGetBrowseSettings(body);
			return InstantSearchPage.Build(context, query, cancelKey, browseSettings).Render(MultipartRelatedSink(kp, tx));
		}

		#region pages_composition

		private Task<PageStatus> API_pages_composition(HttpTransaction tx, KeypairResponse kp, JDictionary body)
		{
			var context = GetContext(body);
			// Composition ids go through TinySooidFromApi, not SooidFromApi as the other id fields
			// do.
			var compositionId = MobileApiHelperExtensions.TinySooidFromApi(body.GetString("compositionId"));
			return CompositionPage.Build(context, compositionId, BrowseSettings.TryGetBrowseSettings(body)).Render(MultipartRelatedSink(kp, tx));
		}

		#endregion
		#region pages_genre

		private Task<PageStatus> API_pages_genre(HttpTransaction tx, KeypairResponse kp, JDictionary body)
		{
			var context = GetContext(body);
			// The "genre" string is passed on unconverted, unlike the id-based pages.
			return GenrePage.Build(context, body.GetString("genre"), BrowseSettings.TryGetBrowseSettings(body)).Render(MultipartRelatedSink(kp, tx));
		}

		#endregion
		#region pages_qobuzlanding

		private Task<PageStatus> API_pages_qobuzlanding(HttpTransaction tx, KeypairResponse kp, JDictionary body)
		{
			var context = GetContext(body);
			var settings = BrowseSettings.TryGetBrowseSettings(body);
			// Collects optional genre filter ids. A missing "filterGenreIds" key leaves the list
			// empty. Null or whitespace-only entries are skipped and the rest are trimmed, so ["
			// 12 ", null, "   "] yields ["12"].
			var filterGenreIds = new List<string>();
			try
			{
				// The null-conditional keeps a null body from throwing here; GetOptList returning
				// null for an absent key skips the loop.
				var arr = body?.GetOptList("filterGenreIds");
				if (arr != null)
					foreach (var x in arr)
					{
						if (x != null)
						{
							// Entries are turned into strings with ToString, so non-string JSON
							// values are accepted as whatever text they render to.
							var s = x.ToString();
							if (!string.IsNullOrWhiteSpace(s))
								filterGenreIds.Add(s.Trim());
						}
					}
			}
			catch (Exception)
			{
			}
			// Any exception while reading the list is swallowed above. The page is then built with
			// whatever ids were added before the failure, possibly none, so a malformed filter
			// never fails the request.
			return QobuzLandingPage.Build(context, settings, filterGenreIds).Render(MultipartRelatedSink(kp, tx));
		}

		#endregion
		#region pages_tidallanding

		private Task<PageStatus> API_pages_tidallanding(HttpTransaction tx, KeypairResponse kp, JDictionary body)
		{
			var context = GetContext(body);
			var browseSettings = BrowseSettings.TryGetBrowseSettings(body);
			// Base landing page with no path; the genre and mood variants below build from the
			// same TidalLandingPage type.
			return TidalLandingPage.Build(context, browseSettings).Render(MultipartRelatedSink(kp, tx));
		}

		private Task<PageStatus> API_pages_tidallanding_genre(HttpTransaction tx, KeypairResponse kp, JDictionary body)
		{
			var context = GetContext(body);
			var browseSettings = BrowseSettings.TryGetBrowseSettings(body);
			// "genrePath" is required while "genreName" is optional and may reach BuildGenre as
			// null.
			var genrePath = body.GetString("genrePath");
			var genreName = body.GetOptString("genreName");
			return TidalLandingPage.BuildGenre(context, genrePath, genreName, browseSettings).Render(MultipartRelatedSink(kp, tx));
		}

		private Task<PageStatus> API_pages_tidallanding_mood(HttpTransaction tx, KeypairResponse kp, JDictionary body)
		{
			var context = GetContext(body);
			var browseSettings = BrowseSettings.TryGetBrowseSettings(body);
			// Mirrors the genre variant: the path is required and the display name is optional.
			var moodPath = body.GetString("moodPath");
			var moodName = body.GetOptString("moodName");
			return TidalLandingPage.BuildMood(context, moodPath, moodName, browseSettings).Render(MultipartRelatedSink(kp, tx));
		}

		/// <summary>
		/// The category arrives as a method argument, not from the body. FetchMixesAsync is
		/// awaited, and a null result is answered with 503 and no body; otherwise the dictionary is
		/// sent as JSON with status 200 through RespondJson, using kp.
		/// </summary>
		private async Task API_tidal_mixes(HttpTransaction tx, KeypairResponse kp, JDictionary body, string category)
		{
			var context = GetContext(body);
			var browseSettings = BrowseSettings.TryGetBrowseSettings(body);
			var dict = await TidalLandingPage.FetchMixesAsync(context, category, browseSettings);
			// A null dictionary is the only failure signal checked; an exception from the fetch is
			// not caught here and propagates out of the returned task.
			if (dict == null)
			{
				tx.Response.Respond(Zalsabex.Http.HttpStatusCode.ServiceUnavailable);
				return;
			}
			global::Extensions.RespondJson(tx.Response, Zalsabex.Http.HttpStatusCode.OK, kp, dict);
		}

		/// <summary>
		/// Same flow as API_tidal_mixes, using FetchPlaylistsAsync.
		/// </summary>
		private async Task API_tidal_playlists(HttpTransaction tx, KeypairResponse kp, JDictionary body, string category)
		{
			var context = GetContext(body);
			var browseSettings = BrowseSettings.TryGetBrowseSettings(body);
			var dict = await TidalLandingPage.FetchPlaylistsAsync(context, category, browseSettings);
			if (dict == null)
			{
				tx.Response.Respond(Zalsabex.Http.HttpStatusCode.ServiceUnavailable);
				return;
			}
			global::Extensions.RespondJson(tx.Response, Zalsabex.Http.HttpStatusCode.OK, kp, dict);
		}

		/// <summary>
		/// Same flow as API_tidal_mixes, using FetchAlbumsAsync.
		/// </summary>
		private async Task API_tidal_albums(HttpTransaction tx, KeypairResponse kp, JDictionary body, string category)
		{
			var context = GetContext(body);
			var browseSettings = BrowseSettings.TryGetBrowseSettings(body);
			var dict = await TidalLandingPage.FetchAlbumsAsync(context, category, browseSettings);
			if (dict == null)
			{
				tx.Response.Respond(Zalsabex.Http.HttpStatusCode.ServiceUnavailable);
				return;
			}
			global::Extensions.RespondJson(tx.Response, Zalsabex.Http.HttpStatusCode.OK, kp, dict);
		}

		/// <summary>
		/// Same flow as API_tidal_mixes, using FetchTracksAsync.
		/// </summary>
		private async Task API_tidal_tracks(HttpTransaction tx, KeypairResponse kp, JDictionary body, string category)
		{
			var context = GetContext(body);
			var browseSettings = BrowseSettings.TryGetBrowseSettings(body);
			var dict = await TidalLandingPage.FetchTracksAsync(context, category, browseSettings);
			if (dict == null)
			{
				tx.Response.Respond(Zalsabex.Http.HttpStatusCode.ServiceUnavailable);
				return;
			}
			global::Extensions.RespondJson(tx.Response, Zalsabex.Http.HttpStatusCode.OK, kp, dict);
		}

		/// <summary>
		/// The genre fetchers take a genre path argument in place of a category; otherwise they
		/// respond like API_tidal_mixes.
		/// </summary>
		private async Task API_tidal_genre_playlists(HttpTransaction tx, KeypairResponse kp, JDictionary body, string genrePath)
		{
			var context = GetContext(body);
			var browseSettings = BrowseSettings.TryGetBrowseSettings(body);
			var dict = await TidalLandingPage.FetchGenrePlaylistsAsync(context, genrePath, browseSettings);
			if (dict == null)
			{
				tx.Response.Respond(Zalsabex.Http.HttpStatusCode.ServiceUnavailable);
				return;
			}
			global::Extensions.RespondJson(tx.Response, Zalsabex.Http.HttpStatusCode.OK, kp, dict);
		}

		/// <summary>
		/// Genre album list; null from the fetcher becomes 503.
		/// </summary>
		private async Task API_tidal_genre_albums(HttpTransaction tx, KeypairResponse kp, JDictionary body, string genrePath)
		{
			var context = GetContext(body);
			var browseSettings = BrowseSettings.TryGetBrowseSettings(body);
			var dict = await TidalLandingPage.FetchGenreAlbumsAsync(context, genrePath, browseSettings);
			if (dict == null)
			{
				tx.Response.Respond(Zalsabex.Http.HttpStatusCode.ServiceUnavailable);
				return;
			}
			global::Extensions.RespondJson(tx.Response, Zalsabex.Http.HttpStatusCode.OK, kp, dict);
		}

		/// <summary>
		/// Genre track list; null from the fetcher becomes 503.
		/// </summary>
		private async Task API_tidal_genre_tracks(HttpTransaction tx, KeypairResponse kp, JDictionary body, string genrePath)
		{
			var context = GetContext(body);
			var browseSettings = BrowseSettings.TryGetBrowseSettings(body);
			var dict = await TidalLandingPage.FetchGenreTracksAsync(context, genrePath, browseSettings);
			if (dict == null)
			{
				tx.Response.Respond(Zalsabex.Http.HttpStatusCode.ServiceUnavailable);
				return;
			}
			global::Extensions.RespondJson(tx.Response, Zalsabex.Http.HttpStatusCode.OK, kp, dict);
		}

		/// <summary>
		/// The KKBoxLandingPage fetchers follow the same null-to-503, otherwise-JSON-200 pattern as
		/// the tidal ones.
		/// </summary>
		private async Task API_kkbox_playlists(HttpTransaction tx, KeypairResponse kp, JDictionary body, string category)
		{
			var context = GetContext(body);
			var browseSettings = BrowseSettings.TryGetBrowseSettings(body);
			var dict = await KKBoxLandingPage.FetchPlaylistsAsync(context, category, browseSettings);
			if (dict == null)
			{
				tx.Response.Respond(Zalsabex.Http.HttpStatusCode.ServiceUnavailable);
				return;
			}
			global::Extensions.RespondJson(tx.Response, Zalsabex.Http.HttpStatusCode.OK, kp, dict);
		}

		/// <summary>
		/// Album list for the given category from KKBoxLandingPage.
		/// </summary>
		private async Task API_kkbox_albums(HttpTransaction tx, KeypairResponse kp, JDictionary body, string category)
		{
			var context = GetContext(body);
			var browseSettings = BrowseSettings.TryGetBrowseSettings(body);
			var dict = await KKBoxLandingPage.FetchAlbumsAsync(context, category, browseSettings);
			if (dict == null)
			{
				tx.Response.Respond(Zalsabex.Http.HttpStatusCode.ServiceUnavailable);
				return;
			}
			global::Extensions.RespondJson(tx.Response, Zalsabex.Http.HttpStatusCode.OK, kp, dict);
		}

		/// <summary>
		/// Track list for the given category from KKBoxLandingPage.
		/// </summary>
		private async Task API_kkbox_tracks(HttpTransaction tx, KeypairResponse kp, JDictionary body, string category)
		{
			var context = GetContext(body);
			var browseSettings = BrowseSettings.TryGetBrowseSettings(body);
			var dict = await KKBoxLandingPage.FetchTracksAsync(context, category, browseSettings);
			if (dict == null)
			{
				tx.Response.Respond(Zalsabex.Http.HttpStatusCode.ServiceUnavailable);
				return;
			}
			global::Extensions.RespondJson(tx.Response, Zalsabex.Http.HttpStatusCode.OK, kp, dict);
		}

		/// <summary>
		/// Parses "filterGenreIds" exactly as API_pages_qobuzlanding does, with trimming, skipping
		/// blanks and swallowing errors, and hands the list to FetchAlbumsAsync together with the
		/// category.
		/// </summary>
		private async Task API_qobuz_albums(HttpTransaction tx, KeypairResponse kp, JDictionary body, string category)
		{
			var context = GetContext(body);
			var browseSettings = BrowseSettings.TryGetBrowseSettings(body);
			var filterGenreIds = new System.Collections.Generic.List<string>();
			try
			{
				var arr = body?.GetOptList("filterGenreIds");
				if (arr != null)
					foreach (var x in arr)
					{
						if (x != null)
						{
							var s = x.ToString();
							if (!string.IsNullOrWhiteSpace(s))
								filterGenreIds.Add(s.Trim());
						}
					}
			}
			catch (Exception)
			{
			}
			// Fetching happens only after filter parsing, so a broken filter list still reaches
			// this call with a partial or empty list.
			var dict = await QobuzLandingPage.FetchAlbumsAsync(context, category, filterGenreIds, browseSettings);
			if (dict == null)
			{
				tx.Response.Respond(Zalsabex.Http.HttpStatusCode.ServiceUnavailable);
				return;
			}
			global::Extensions.RespondJson(tx.Response, Zalsabex.Http.HttpStatusCode.OK, kp, dict);
		}

		/// <summary>
		/// Same filter parsing as the album handler, passed to FetchPlaylistsAsync.
		/// </summary>
		private async Task API_qobuz_playlists(HttpTransaction tx, KeypairResponse kp, JDictionary body, string category)
		{
			var context = GetContext(body);
			var browseSettings = BrowseSettings.TryGetBrowseSettings(body);
			var filterGenreIds = new System.Collections.Generic.List<string>();
			try
			{
				var arr = body?.GetOptList("filterGenreIds");
				if (arr != null)
					foreach (var x in arr)
					{
						if (x != null)
						{
							var s = x.ToString();
							if (!string.IsNullOrWhiteSpace(s))
								filterGenreIds.Add(s.Trim());
						}
					}
			}
			catch (Exception)
			{
			}
			// As with albums, a null playlist dictionary yields 503.
			var dict = await QobuzLandingPage.FetchPlaylistsAsync(context, category, filterGenreIds, browseSettings);
			if (dict == null)
			{
				tx.Response.Respond(Zalsabex.Http.HttpStatusCode.ServiceUnavailable);
				return;
			}
			global::Extensions.RespondJson(tx.Response, Zalsabex.Http.HttpStatusCode.OK, kp, dict);
		}

		/// <summary>
		/// The artist and track fetchers take no genre filter, so "filterGenreIds" is ignored for
		/// these two calls.
		/// </summary>
		private async Task API_qobuz_artists(HttpTransaction tx, KeypairResponse kp, JDictionary body, string category)
		{
			var context = GetContext(body);
			var browseSettings = BrowseSettings.TryGetBrowseSettings(body);
			var dict = await QobuzLandingPage.FetchArtistsAsync(context, category, browseSettings);
			if (dict == null)
			{
				tx.Response.Respond(Zalsabex.Http.HttpStatusCode.ServiceUnavailable);
				return;
			}
			global::Extensions.RespondJson(tx.Response, Zalsabex.Http.HttpStatusCode.OK, kp, dict);
		}

		private async Task API_qobuz_tracks(HttpTransaction tx, KeypairResponse kp, JDictionary body, string category)
		{
			var context = GetContext(body);
			var browseSettings = BrowseSettings.TryGetBrowseSettings(body);
			var dict = await QobuzLandingPage.FetchTracksAsync(context, category, browseSettings);
			if (dict == null)
			{
				tx.Response.Respond(Zalsabex.Http.HttpStatusCode.ServiceUnavailable);
				return;
			}
			global::Extensions.RespondJson(tx.Response, Zalsabex.Http.HttpStatusCode.OK, kp, dict);
		}

		/// <summary>
		/// KKBox landing page, built from context and browse settings only.
		/// </summary>
		private Task<PageStatus> API_pages_kkboxlanding(HttpTransaction tx, KeypairResponse kp, JDictionary body)
		{
			var context = GetContext(body);
			var browseSettings = BrowseSettings.TryGetBrowseSettings(body);
			return KKBoxLandingPage.Build(context, browseSettings).Render(MultipartRelatedSink(kp, tx));
		}

		private Task<PageStatus> API_pages_nugslanding(HttpTransaction tx, KeypairResponse kp, JDictionary body)
		{
			var context = GetContext(body);
			var browseSettings = BrowseSettings.TryGetBrowseSettings(body);
			// Renders ZenvenexLandingPage for this route; it takes only context and browse
			// settings.
			return ZenvenexLandingPage.Build(context, browseSettings).Render(MultipartRelatedSink(kp, tx));
		}

		#endregion

		#region pages_home

		private Task<PageStatus> API_pages_home(HttpTransaction tx, KeypairResponse kp, JDictionary body)
		{
			var context = GetContext(body);
			// Falls back to "week" when the body has no "whatYouveBeenListeningToPeriod"; any
			// other string is passed through unchecked.
			var whatYouveBeenListeningToPeriod = body.GetOptString("whatYouveBeenListeningToPeriod") ?? "week";
			// "localTime" is required and is parsed by CallerLocalTime.From, which also receives
			// the current UTC time.
			var localTime = CallerLocalTime.From(body.GetString("localTime"), DateTimeOffset.UtcNow);
			return HomePage.Build(context, BrowseSettings.TryGetBrowseSettings(body), localTime, whatYouveBeenListeningToPeriod).Render(MultipartRelatedSink(kp, tx));
		}

		#endregion

		#region pages_liveradio

		private Task<PageStatus> API_pages_liveradio(HttpTransaction tx, KeypairResponse kp, JDictionary body)
		{
			var context = GetContext(body);
			// An absent "categoryId" gives a null Sooid? and no conversion. When it is present,
			// the key is read again with GetString and converted by SooidFromApi.
			var categoryId = body.GetOptString("categoryId") is not {} categoryIdString ? (Sooid?) null : MobileApiHelperExtensions.SooidFromApi(body.GetString("categoryId"));
			// Each entry is cast to string. When the key is absent, null rather than an empty list
			// is passed to LiveRadioPage.Build.
			var requireLanguages = body.GetOptList("requireLanguages")?.Select(x => (string) x).ToList();
			// maxDistance defaults to 100 when the body omits it.
			var maxDistance = body.GetOptInt("maxDistance") ?? 100;
			return LiveRadioPage.Build(context, categoryId, requireLanguages, maxDistance).Render(MultipartRelatedSink(kp, tx));
		}
		#endregion

		#region pages_albumbrowser

		private Task<PageStatus> API_pages_albumbrowser(HttpTransaction tx, KeypairResponse kp, JDictionary body)
		{
			var context = GetContext(body);
			// Version defaults to 1. The whole body is also passed to the builder, so it can read
			// further request fields itself.
			var version = body.GetOptInt("version") ?? 1;
			return AlbumBrowserPage.Build(context, BrowseSettings.TryGetBrowseSettings(body), version, body).Render(MultipartRelatedSink(kp, tx));
		}

		#endregion

		#region pages_stationbrowser

		private Task<PageStatus> API_pages_stationbrowser(HttpTransaction tx, KeypairResponse kp, JDictionary body)
		{
			var context = GetContext(body);
			// Station browser takes only context and browse settings.
			return StationBrowserPage.Build(context, BrowseSettings.TryGetBrowseSettings(body)).Render(MultipartRelatedSink(kp, tx));
		}

		#endregion

		#region pages_genrebrowser

		private Task<PageStatus> API_pages_genrebrowser(HttpTransaction tx, KeypairResponse kp, JDictionary body)
		{
			var context = GetContext(body);
			// Genre browser takes only context and browse settings.
			return GenreBrowserPage.Build(context, BrowseSettings.TryGetBrowseSettings(body)).Render(MultipartRelatedSink(kp, tx));
		}

		#endregion

		#region pages_trackbrowser

		private Task<PageStatus> API_pages_trackbrowser(HttpTransaction tx, KeypairResponse kp, JDictionary body)
		{
			var context = GetContext(body);
			// Same version default and body pass-through as the album browser.
			var version = body.GetOptInt("version") ?? 1;
			return TrackBrowserPage.Build(context, BrowseSettings.TryGetBrowseSettings(body), version, body).Render(MultipartRelatedSink(kp, tx));
		}

		#endregion

		#region pages_artistbrowser

		private Task<PageStatus> API_pages_artistbrowser(HttpTransaction tx, KeypairResponse kp, JDictionary body)
		{
			var context = GetContext(body);
			var version = body.GetOptInt("version") ?? 1;
			// The artist and composer browsers share ArtistBrowserPage; this flag is the only
			// difference between the two handlers.
			var isComposer = false;
			return ArtistBrowserPage.Build(context, BrowseSettings.TryGetBrowseSettings(body), isComposer, version, body).Render(MultipartRelatedSink(kp, tx));
		}

		#endregion

		#region pages_compositionbrowser

		private Task<PageStatus> API_pages_compositionbrowser(HttpTransaction tx, KeypairResponse kp, JDictionary body)
		{
			var context = GetContext(body);
			// Version defaults to 1, and the body goes through for extra options.
			var version = body.GetOptInt("version") ?? 1;
			return CompositionBrowserPage.Build(context, BrowseSettings.TryGetBrowseSettings(body), version, body).Render(MultipartRelatedSink(kp, tx));
		}

		#endregion

		#region pages_composerbrowser

		private Task<PageStatus> API_pages_composerbrowser(HttpTransaction tx, KeypairResponse kp, JDictionary body)
		{
			var context = GetContext(body);
			var version = body.GetOptInt("version") ?? 1;
			// Set to true here, so the same builder produces the composer listing.
			var isComposer = true;
			return ArtistBrowserPage.Build(context, BrowseSettings.TryGetBrowseSettings(body), isComposer, version, body).Render(MultipartRelatedSink(kp, tx));
		}

		#endregion

		#region metadata

		private Task API_metadata(HttpTransaction tx, KeypairResponse kp, JDictionary body)
		{
			// "objectIds" is required, and each entry is cast to string lazily through Select
			// while Render enumerates it. This handler calls GetContext() without the body and
			// also passes _state to StreamingMetadata.Render.
			return StreamingMetadata.Render(MultipartRelatedSink(kp, tx), _state, GetContext(), body.GetList("objectIds").Select(x => (string) x), BrowseSettings.TryGetBrowseSettings(body));
		}

		#endregion

		#region download

		private Task<bool> API_download_smart(HttpTransaction tx, KeypairResponse kp, JDictionary body)
		{
			// The body is serialised to a one-line string before DownloadSmart receives it. The
			// response is written only inside the callback: 200 with result.Value as JSON on
			// success, otherwise 500 with no body.
			GetContext().State.Music.Library.LibraryApi.DownloadSmart(body.ToOneLine(), result =>
			{
				if (result.IsSuccess)
				{
					global::Extensions.RespondJson(tx.Response, Zalsabex.Http.HttpStatusCode.OK, kp, result.Value);
				}
				else
				{
					tx.Response.Respond(Zalsabex.Http.HttpStatusCode.InternalServerError);
				}
			});

			// Returns a completed true straight away, so the returned task does not signal that
			// the response has been written; that happens whenever the callback runs.
			return Task.FromResult(true);
		}

		#endregion

		#region mobilesync

		private Task<bool> API_sync(HttpTransaction tx, KeypairResponse kp, JDictionary body)
		{
			// Same pattern as download: the one-line body goes to MobileSync, and the callback
			// answers 200 with JSON or 500.
			GetContext().State.Music.Library.LibraryApi.MobileSync(body.ToOneLine(), result =>
			{
				if (result.IsSuccess)
				{
					global::Extensions.RespondJson(tx.Response, Zalsabex.Http.HttpStatusCode.OK, kp, result.Value);
				}
				else
				{
					tx.Response.Respond(Zalsabex.Http.HttpStatusCode.InternalServerError);
				}
			});

			// Completes immediately, independent of when the sync callback responds.
			return Task.FromResult(true);
		}
		#endregion

		#region coreupdate

		private Task<bool> API_coreupdate(HttpTransaction tx, KeypairResponse kp)
		{
			// The 200 reply is sent right after RequestVelneNiaUpdate returns and carries no body,
			// so it reports only that the request was issued.
			RequestVelneNiaUpdate();
			tx.Response.Respond(Zalsabex.Http.HttpStatusCode.OK);

			return Task.FromResult(true);
		}

		#endregion
		#region voicesearch

		private Task<bool> API_voicesearch(HttpTransaction tx, KeypairResponse keypairResponse, JDictionary body)
		{
			// Builds VoiceSearchParameters from the body and runs a library voice search. The
			// response is sent from the callback, and a completed true is returned at once.
			var context = GetContext(body);
			var browseSettings = BrowseSettings.TryGetBrowseSettings(body);
			// With no browse settings in the body, hidden items are excluded.
			var includeHiddenItems = browseSettings?.IncludeHiddenItems ?? false;
			// "mediaName" is the only required text field. Genre and mood lists come through
			// GetStringList, and ResultCount defaults to 8 when "count" is absent.
			var voiceSearchParameters = new VoiceSearchParameters
			{
				ProfileId = context.ProfileId,
				IncludeHiddenItems = includeHiddenItems,
				Assistant = body.GetOptString("assistant"),
				MediaName = body.GetString("mediaName"),
				MediaType = body.GetOptString("mediaType"),
				ArtistName = body.GetOptString("artistName"),
				AlbumName = body.GetOptString("albumName"),
				GenreNames = body.GetStringList("genreNames").ToDataList(),
				MoodNames = body.GetStringList("moodNames").ToDataList(),
				ResultCount = body.GetOptInt("count") ?? 8,
				SortOrder = body.GetOptString("sortOrder"),
				UiLanguage = body.GetOptString("uiLanguage")
			};

			// Both the request parameters and the final response JSON are logged at info level
			// under the same tag.
			Log.WriteInfo("[voice-search] Request {0}", voiceSearchParameters.ToString());

			context.Api.Library.VoiceSearch(voiceSearchParameters, result =>
			{
				if (result.IsSuccess)
				{
					// Each result item is converted with AutocompleteResultToApi in the caller's
					// UiLanguage, which may be null when "uiLanguage" was omitted.
					var json = new JDictionary
					{
						{ "items", result.Value.Items.Select(x => x.AutocompleteResultToApi(voiceSearchParameters.UiLanguage)).AsJList() },
					};
					Log.WriteInfo("[voice-search] Response {0}", json.ToOneLine());
					global::Extensions.RespondJson(tx.Response, Zalsabex.Http.HttpStatusCode.OK, keypairResponse, json);
				}
				else
				{
					// A failed search gets a bare 500; nothing about the failure is logged on this
					// path.
					tx.Response.Respond(Zalsabex.Http.HttpStatusCode.InternalServerError);
				}
			});

			return Task.FromResult(true);
		}

		#endregion

		#region link_resolve

		private Task<bool> API_link_resolve(HttpTransaction tx, KeypairResponse keypairResponse, JDictionary body)
		{
			return Task.FromResult(true);
		}

		#endregion
		#region link_generate

		/// <summary>
		/// Answers with a plain-text share link whose path segment depends on the kind of id.
		/// Albums are checked first, then tracks, then performers, which map to "artist". Any other
		/// id gets 400.
		/// </summary>
		private Task<bool> API_link_generate(HttpTransaction tx, KeypairResponse keypairResponse, JDictionary body, string objectId)
		{
			try {
				// A conversion failure here throws into the catch below, which logs a warning and
				// answers 500.
				var soid = MobileApiHelperExtensions.SooidFromApi(objectId);
				// A new GUID is created on every call, so generating a link twice for the same
				// object gives two different linkId values.
				string linkId = Guid.NewGuid().ToString();

				var pageType = default(string);
				if (soid.IsAlbumId()) {
					pageType = "album";
				} else if (soid.IsTrackId()) {
					pageType = "track";
				} else if (soid.IsPerformerId()) {
					pageType = "artist";
				} else {
					tx.Response.Respond(Zalsabex.Http.HttpStatusCode.BadRequest);
					return Task.FromResult(true);
				}

				// The content type is set before Respond, so it goes out with the link text.
				tx.Response.SetHeader("Content-Type", "text/plain");
				tx.Response.Respond(Zalsabex.Http.HttpStatusCode.OK, $"https://share.example/{pageType}/{soid}?linkId={linkId}");
			} catch (Exception e) {
				Log.WriteWarning($"[link-sharing] Exception generating link for id {objectId}: {e}");
				tx.Response.Respond(Zalsabex.Http.HttpStatusCode.InternalServerError);
			}

			return Task.FromResult(true);
		}

		#endregion
	}

}
