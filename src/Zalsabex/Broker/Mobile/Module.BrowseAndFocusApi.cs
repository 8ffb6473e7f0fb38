/*
 * Handles mobile API requests that browse a performer's or work's recordings and albums, and that
 * focus the album and track browsers. Every handler resolves a context from the request body and
 * builds its query settings from `BrowseSettings`. It then calls the library API and leaves early
 * when `TryGetResult` rejects a result. Browse handlers look up the performer or work first, then
 * fetch a browser object and call `Discard` on it in a `finally` once the response is written.
 * Focus handlers build album or track query criteria, optionally refine them from
 * `"focusCriteria"`, and dispose the query info with `using`. The artist and label handlers fetch
 * callback-based histograms through `Taskify` and sort them by descending count.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.Http;
using Zalsabex.JSONExtensions;
using ServiceProxies = Zalsabex.ServiceProxies.MelveTro;

namespace Zalsabex.Broker.Mobile
{
	public partial class Module : SharedObject<Module, MobileThread>, Zalsabex.Broker.Api.Mobile
	{
		#region Handle

		/// <summary>
		/// Resolves the performer from `"artistId"` before browsing, so an unknown id fails at the
		/// lookup and never reaches `BrowsePerformerTracks`.
		/// </summary>
		private async Task API_browse_artist_recordings(
			HttpTransaction tx,
			Zalsabex.ServiceProxies.MelveTro.KeypairResponse kp,
			JDictionary body)
		{
			var cx = GetContext(body);
			var performerId = MobileApiHelperExtensions.TinySooidFromApi(body.GetString("artistId"));

			// Get the performer by ID
			var performerResult =
				await cx.Api.Library.GetPerformerLite(performerId);
			// When `TryGetResult` returns false it has already answered the transaction, so the
			// handler only returns. No browser exists yet, so nothing needs discarding.
			if (!TryGetResult(tx, performerResult, out var performer,
					$"API_browse_artist_tracks->GetPerformerLite({performerId})"))
				return;

			// The same request body supplies both the browse settings and the spec, so settings
			// such as ordering and hidden-item inclusion come from this one request.
			var trackBrowserSpec = ParseTrackBrowserSpec(body, new BrowseSettings(body));

			// Browse tracks by artist
			var browserResult = await cx.Api.Library.BrowsePerformerTracks(
				cx.Profile,
				performer,
				trackBrowserSpec);
			if (!TryGetResult(tx, browserResult, out var browser,
					$"API_browse_artist_tracks->BrowsePerformerTracks({performerId})"))
				return;

			// `Discard` sits in `finally` so the browser is released even if building the JSON or
			// `RespondJson` throws. It runs only after the response is written, so the group and
			// item projections read a live browser. Each group is emitted with a `null` `"type"`.
			try
			{
				// Format response
				var result = new JDictionary
				{
					{"filterInfo", new JDictionary
					{
						{"isCompleteCount", browser.FilterInfo.IsCompletePerformanceCount},
						{"isNotCompleteCount", browser.FilterInfo.IsNotCompletePerformanceCount}
					}},
					{"groups", browser.Groups.Select(group => new JDictionary
					{
						{"type", null},
						{"items" ,group.Items.Select(x => MakeBrowserItem(x)).AsJList()}
					}).AsJList()}
				};

				tx.Response.RespondJson(HttpStatusCode.OK, kp, result);
			}
			finally
			{
				browser.Discard();
			}
		}

		/// <summary>
		/// Same flow as the performer handler, but the work id comes from `"compositionId"` and
		/// tracks are browsed with `BrowseWorkTracks`.
		/// </summary>
		private async Task API_browse_composition_recordings(
			HttpTransaction tx,
			Zalsabex.ServiceProxies.MelveTro.KeypairResponse kp,
			JDictionary body)
		{
			var cx = GetContext(body);
			var workId = MobileApiHelperExtensions.TinySooidFromApi(body.GetString("compositionId"));

			// Get the work by ID
			var workResult =
				await cx.Api.Library.GetWorkLite(workId);
			if (!TryGetResult(tx, workResult, out var work,
					$"API_browse_composition_tracks->GetWorkLite({workId})"))
				return;

			var trackBrowserSpec = ParseTrackBrowserSpec(body, new BrowseSettings(body));

			// Browse tracks by work
			var browserResult = await cx.Api.Library.BrowseWorkTracks(
				cx.Profile,
				work,
				trackBrowserSpec);
			if (!TryGetResult(tx, browserResult, out var browser,
					$"API_browse_composition_tracks->BrowseWorkTracks({workId})"))
				return;

			try
			{
				// Format response
				var result = new JDictionary
				{
					{"filterInfo", new JDictionary
					{
						{"isCompleteCount", browser.FilterInfo.IsCompletePerformanceCount},
						{"isNotCompleteCount", browser.FilterInfo.IsNotCompletePerformanceCount}
					}},
					{"groups", browser.Groups.Select(group => new JDictionary
					{
						{"type", null},
						{"items" ,group.Items.Select(x => MakeBrowserItem(x)).AsJList()}
					}).AsJList()}
				};

				tx.Response.RespondJson(HttpStatusCode.OK, kp, result);
			}
			finally
			{
				browser.Discard();
			}
		}

		/// <summary>
		/// The album browser exposes a flat `Items` list with no filter counts. Its items are
		/// wrapped in one group with a `null` `"type"`, so clients get the same `"groups"` shape as
		/// the track endpoints but no `"filterInfo"`.
		/// </summary>
		private async Task API_browse_composition_albums(
			HttpTransaction tx,
			Zalsabex.ServiceProxies.MelveTro.KeypairResponse kp,
			JDictionary body)
		{
			var cx = GetContext(body);
			var workId = MobileApiHelperExtensions.TinySooidFromApi(body.GetString("compositionId"));

			// Get the work by ID
			var workResult =
				await cx.Api.Library.GetWorkLite(workId);
			if (!TryGetResult(tx, workResult, out var work,
					$"API_browse_composition_albums->GetWorkLite({workId})"))
				return;

			var albumBrowserSpec = ParseAlbumBrowserSpec(body, new BrowseSettings(body));

			// Browse albums by work
			var browserResult = await cx.Api.Library.BrowseWorkAlbums(
				cx.Profile,
				work,
				albumBrowserSpec);
			if (!TryGetResult(tx, browserResult, out var browser,
					$"API_browse_composition_albums->BrowseWorkAlbums({workId})"))
				return;

			try
			{
				// Format response
				var result = new JDictionary
				{
					{"groups", new JList {
						new JDictionary {
							{"type", null},
							{"items" ,browser.Items.Select(x => MakeBrowserItem(x)).AsJList()}
						}
					}}
				};

				tx.Response.RespondJson(HttpStatusCode.OK, kp, result);
			}
			finally
			{
				browser.Discard();
			}
		}

		/// <summary>
		/// Maps `BrowseSettings` onto album ordering and criteria, optionally narrows them with
		/// `"focusCriteria"`, then responds with the query info serialized by its own `ToJson`.
		/// </summary>
		private async Task API_focus_albumbrowser(
			HttpTransaction tx,
			Zalsabex.ServiceProxies.MelveTro.KeypairResponse kp,
			JDictionary body)
		{
			var cx = GetContext(body);

			var settings = new BrowseSettings(body);
			var ordering = new AlbumQueryOrdering
			{
				OrderByLastFirstName = settings.OrderArtistsByLastFirstName,
				OrderComposersByLastFirstName = settings.OrderComposersByLastFirstName,
				OrderVariousArtistsByAlbumTitle = settings.OrderVariousArtistsAlbumsByAlbumTitle,
				AlbumDatePreference = settings.OrderAlbumsByDate,
			};

			var criteria = new AlbumQueryCriteria
			{
				Ordering = ordering,
				IncludeHidden = settings.IncludeHiddenItems,
				UiLanguage = settings.UiLanguage,
				LanguagePreferences = settings.LocalizationLanguages,
			};

			// `"focusCriteria"` is applied only when it is a `JDictionary`. A missing key, or a
			// value of any other JSON type, leaves the criteria built from the settings unchanged.
			if(body.ContainsKey("focusCriteria") && body["focusCriteria"] is JDictionary focus)
				await AlbumQueryCriteriaHelpers.PopulateFromDictionary(focus, criteria, cx);

			var queryResult = await cx.Api.Library.GetAlbumQueryInfo(cx.Profile.ProfileId, criteria);

			// If the query fails, TryGetResult writes the error response and the handler returns
			// without building a result.
			if(TryGetResult(tx, queryResult, out _, "API_focus_albumbrowser->GetAlbumQueryInfo"))
			{
				// The success value was discarded by `out _` and is read from `queryResult` here
				// so that `using` disposes it after the response is sent.
				using(var albumQueryInfo = queryResult.Value)
				{
					var result = albumQueryInfo.ToJson(cx, settings);

					tx.Response.RespondJson(HttpStatusCode.OK, kp, result);
				}
			}
		}

		/// <summary>
		/// Returns a histogram of people for one category of the focused album query. The criteria
		/// are built exactly as in `API_focus_albumbrowser`.
		/// </summary>
		private async Task API_focus_albumbrowser_artists(
			HttpTransaction tx,
			Zalsabex.ServiceProxies.MelveTro.KeypairResponse kp,
			JDictionary body)
		{
			var cx = GetContext(body);

			var settings = new BrowseSettings(body);
			var ordering = new AlbumQueryOrdering
			{
				OrderByLastFirstName = settings.OrderArtistsByLastFirstName,
				OrderComposersByLastFirstName = settings.OrderComposersByLastFirstName,
				OrderVariousArtistsByAlbumTitle = settings.OrderVariousArtistsAlbumsByAlbumTitle,
				AlbumDatePreference = settings.OrderAlbumsByDate,
			};

			var criteria = new AlbumQueryCriteria
			{
				Ordering = ordering,
				IncludeHidden = settings.IncludeHiddenItems,
				UiLanguage = settings.UiLanguage,
				LanguagePreferences = settings.LocalizationLanguages,
			};

			if(body.ContainsKey("focusCriteria") && body["focusCriteria"] is JDictionary focus)
				await AlbumQueryCriteriaHelpers.PopulateFromDictionary(focus, criteria, cx);

			var queryResult = await cx.Api.Library.GetAlbumQueryInfo(cx.Profile.ProfileId, criteria);

			// If the query fails, TryGetResult writes the error response.
			if(TryGetResult(tx, queryResult, out _, "API_focus_albumbrowser_artists->GetAlbumQueryInfo"))
			{
				using (var albumQueryInfo = queryResult.Value)
				{
					var textfilter = body.GetString("textFilter");
					// Without a `"category"` entry the handler falls back to `"performers"`.
					var category = body.GetOptString("category") ?? "performers";
					Log.WriteInfo($"API_focus_albumbrowser_artists: category={category}, textFilter={textfilter ?? "(none)"}");

					// All three getters share the signature (text filter, callback), so the switch
					// only picks a method group and one call site below serves every category.
					Action<string, ResultCallback<IList<HistogramItem<PerformerLite>>>> action;
					switch(category)
					{
						case "performers":
							action = albumQueryInfo.GetPerformers;
							break;
						case "production":
							action = albumQueryInfo.GetProduction;
							break;
						case "composers":
							action = albumQueryInfo.GetComposers;
							break;
						default:
							action = null;
							break;
					}

					// An unrecognised category gets a bare 400 with no body. Returning inside
					// `using` still disposes `albumQueryInfo`.
					if(action == null)
					{
						Log.WriteWarning($"API_focus_albumbrowser_artists: unknown category '{category}'");
						tx.Response.Respond(HttpStatusCode.BadRequest);
						return;
					}

					// `Taskify` turns the callback-style getter into an awaitable result, so the
					// histogram is fetched while the query info is still undisposed.
					var performersResult = await BrokerApiExtensions.Taskify<IList<HistogramItem<PerformerLite>>>(
						callback => action(textfilter, callback));

					// Resolve category data from the Taskify result
					IList<HistogramItem<PerformerLite>> items;
					// A failed histogram call is not reported to the client; it yields an empty
					// list and a 200 response with no items.
					if (!performersResult.IsSuccess)
					{
						items = new List<HistogramItem<PerformerLite>>();
					}
					else
					{
						items = performersResult.Value;
					}

					Log.WriteInfo($"API_focus_albumbrowser_artists: {category} returned {items.Count} items");

					// Highest counts come first. `OrderByDescending` is a stable sort, so equal
					// counts keep the getter's order; for example, counts 3, 7a, 7b, 1 become 7a,
					// 7b, 3, 1.
					var sorted = items
						.OrderByDescending(p => p.Count)
						.ToList();

					// The performer items are serialized with the context and settings, unlike the
					// label strings, which need neither.
					var response = sorted.ToJsonList(cx, settings);
					Log.WriteInfo($"API_focus_albumbrowser_artists: responding with {response.Count} JSON items");
					// The JSON list is passed through `ToOneLine` before it is sent.
					tx.Response.RespondJson(HttpStatusCode.OK, kp, response.ToOneLine());
				}
			}
		}

		/// <summary>
		/// Same criteria building and query as the artists handler, but it has a single fixed
		/// source, `GetLabels`, whose histogram keys are plain strings.
		/// </summary>
		private async Task API_focus_albumbrowser_labels(
			HttpTransaction tx,
			Zalsabex.ServiceProxies.MelveTro.KeypairResponse kp,
			JDictionary body)
		{
			var cx = GetContext(body);

			var settings = new BrowseSettings(body);
			var ordering = new AlbumQueryOrdering
			{
				OrderByLastFirstName = settings.OrderArtistsByLastFirstName,
				OrderComposersByLastFirstName = settings.OrderComposersByLastFirstName,
				OrderVariousArtistsByAlbumTitle = settings.OrderVariousArtistsAlbumsByAlbumTitle,
				AlbumDatePreference = settings.OrderAlbumsByDate,
			};

			var criteria = new AlbumQueryCriteria
			{
				Ordering = ordering,
				IncludeHidden = settings.IncludeHiddenItems,
				UiLanguage = settings.UiLanguage,
				LanguagePreferences = settings.LocalizationLanguages,
			};

			if(body.ContainsKey("focusCriteria") && body["focusCriteria"] is JDictionary focus)
				await AlbumQueryCriteriaHelpers.PopulateFromDictionary(focus, criteria, cx);

			var queryResult = await cx.Api.Library.GetAlbumQueryInfo(cx.Profile.ProfileId, criteria);

			// If the query fails, TryGetResult writes the error response.
			if(TryGetResult(tx, queryResult, out _, "API_focus_albumbrowser_labels->GetAlbumQueryInfo"))
			{
				using (var albumQueryInfo = queryResult.Value)
				{
					var textfilter = body.GetString("textFilter");
					Log.WriteInfo($"API_focus_albumbrowser_labels: textFilter={textfilter ?? "(none)"}");

					var labelsResult = await BrokerApiExtensions.Taskify<IList<HistogramItem<string>>>(
						callback => albumQueryInfo.GetLabels(textfilter, callback));

					IList<HistogramItem<string>> items;
					// As with artists, a failed label fetch becomes an empty 200 response rather
					// than an error.
					if (!labelsResult.IsSuccess)
					{
						items = new List<HistogramItem<string>>();
					}
					else
					{
						items = labelsResult.Value;
					}

					Log.WriteInfo($"API_focus_albumbrowser_labels: returned {items.Count} items");

					var sorted = items
						.OrderByDescending(p => p.Count)
						.ToList();

					var response = sorted.ToJsonList();
					Log.WriteInfo($"API_focus_albumbrowser_labels: responding with {response.Count} JSON items");
					tx.Response.RespondJson(HttpStatusCode.OK, kp, response.ToOneLine());
				}
			}
		}

		/// <summary>
		/// Track counterpart of `API_focus_albumbrowser`. `TrackQueryOrdering` takes no
		/// various-artists album-title option, so that setting is not used here.
		/// </summary>
		private async Task API_focus_trackbrowser(
			HttpTransaction tx,
			Zalsabex.ServiceProxies.MelveTro.KeypairResponse kp,
			JDictionary body)
		{
			var cx = GetContext(body);

			var settings = new BrowseSettings(body);
			var ordering = new TrackQueryOrdering
			{
				OrderByLastFirstName = settings.OrderArtistsByLastFirstName,
				OrderComposersByLastFirstName = settings.OrderComposersByLastFirstName,
				AlbumDatePreference = settings.OrderAlbumsByDate,
			};

			var criteria = new TrackQueryCriteria
			{
				Ordering = ordering,
				IncludeHidden = settings.IncludeHiddenItems,
				UiLanguage = settings.UiLanguage,
				LanguagePreferences = settings.LocalizationLanguages,
			};

			// As in the album handlers, `"focusCriteria"` refines the criteria only when it is a
			// `JDictionary`. Here `TrackQueryCriteriaHelpers` does the merge.
			if(body.ContainsKey("focusCriteria") && body["focusCriteria"] is JDictionary focus)
				await TrackQueryCriteriaHelpers.PopulateFromDictionary(focus, criteria, cx);

			var queryResult = await cx.Api.Library.GetTrackQueryInfo(cx.Profile.ProfileId, criteria);

			// If the query fails, TryGetResult writes the error response.
			if(TryGetResult(tx, queryResult, out _, "API_focus_trackbrowser->GetTrackQueryInfo"))
			{
				// The track query info is disposed once its JSON has been built and sent.
				using(var trackQueryInfo = queryResult.Value)
				{
					var result = trackQueryInfo.ToJson(cx, settings);

					tx.Response.RespondJson(HttpStatusCode.OK, kp, result);
				}
			}
		}

		#endregion
	}
}
