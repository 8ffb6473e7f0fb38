/*
 * Builds the mobile artist or composer browser page from the performer library, with the response
 * shape chosen by Build's version argument. Each version runs performer queries through the broker
 * API inside an async Builder. It turns each PerformerLite into string sort keys, where the first
 * newline splits a primary part from a tiebreak, and emits JSON fragments grouped into the page.
 * Versions 2 and 3 run several differently ordered queries at once and share MakeIndexAndJson,
 * whose first successful call also picks the performer sequence used for text filtering and the
 * classical list. Query results are disposed once the fragments are built, and a page with no
 * successful performer query aborts.
 */
using Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Music;
using Zalsabex.JSONExtensions;
using Eldelin.Broker.Mobile;
using PerformerQueryInfo = Zalsabex.Broker.Api.PerformerQueryInfo;

namespace Zalsabex.Broker.Mobile
{
  /// <summary>
  /// Holds no state apart from the logger; every entry point returns a Page whose Builder lambda
  /// holds all the querying.
  /// </summary>
  public static class ArtistBrowserPage
  {
    /// <summary>
    /// Shared logger for all three versions; each run writes an info line here, and V1 also logs
    /// the query status.
    /// </summary>
    private static Zalsabex.Logging.Logger Log = new Zalsabex.Logging.Logger("mobile/page/artistbrowser", "roonmobiledebug");

    /// <summary>
    /// Dispatches on version. Only 1, 2 and 3 are accepted, and anything else throws
    /// InvalidOperationException. Only version 3 receives body, so focus criteria sent with an
    /// earlier version are ignored.
    /// </summary>
    public static Page Build(Context cx, BrowseSettings settings, bool iscomposerbrowser = false, int version = 1, JDictionary body = null)
    {
      if (version == 1)
        return BuildV1(cx, settings, iscomposerbrowser);
      else if (version == 2)
        return BuildV2(cx, settings, iscomposerbrowser);
      else if (version == 3)
        return BuildV3(cx, settings, iscomposerbrowser, body);
      else
        throw new InvalidOperationException();
    }

    /// <summary>
    /// Oldest shape: one query, with all of each performer's sort keys sent inline so the client
    /// does the sorting.
    /// </summary>
    public static Page BuildV1(Context cx, BrowseSettings settings, bool iscomposerbrowser)
    {
      return
        new Page("page.artistbrowser",
          new Builder(async () =>
          {
            Log.WriteInfo("PerformerQuery");

            // The composer and main-performer requirements are set as opposites, so the one flag
            // picks which population is listed. This default ordering carries none of the
            // name-order or album-date settings that later versions pass.
            var criteria =
              new PerformerQueryCriteria
              {
                Ordering = new PerformerQueryOrdering(),
                RequireIsComposer = iscomposerbrowser,
                RequireIsMainPerformer = !iscomposerbrowser,
                IncludeHidden = settings.IncludeHiddenItems,
              };

            // The cast assumes cx.Api is the broker API class; any other type throws
            // InvalidCastException here.
            var performerresult = await ((Zalsabex.Broker.Api.Broker)cx.Api).Library.PerformerQuery(cx.Profile.ProfileId, criteria);
            Log.WriteInfo("    result " + performerresult.Status);

            // On failure no items are built and the lambda falls through to Abort.
            if (performerresult.IsSuccess)
            {
              // The using declaration disposes the query result when the lambda returns, after
              // every item has been read from it.
              using var performers = performerresult.Value;

              var items = new JList();
              foreach (var performer in performers)
              {
                // Composer pages rank by composer name, play time and work count. Artist pages
                // rank by performer name, play time and main-performer album count. These key
                // names are what the client reads.
                var sortkeys = iscomposerbrowser
                  ? new JDictionary
                    {
                      { "name", ComposerNameSortKey(cx, settings, performer) },
                      { "mostPlayed", MostPlayedSortKey(cx, settings, performer) },
                      { "compositionCount", WorkCountSortKey(cx, settings, performer) },
                    }
                  : new JDictionary
                    {
                      { "name", PerformerNameSortKey(cx, settings, performer) },
                      { "mostPlayed", MostPlayedSortKey(cx, settings, performer) },
                      { "albumCount", AlbumCountSortKey(cx, settings, performer) },
                    };
                // artistId carries the API form of the id, while the sort keys embed the raw
                // PerformerId as their tiebreak.
                items.Add(
                  new JDictionary
                  {
                    { "artistId", performer.PerformerId.TinySooidToApi() },
                    { "sortKeys", sortkeys },
                    { "textFilterKeys", new JList(TextFilterKeys(cx, settings, performer)) },
                    { "isClassicalComposer", performer.IsClassicalComposer },
                  });
              }

              // The fragment type follows the browser kind, even though the page name stays
              // page.artistbrowser for both.
              return new Group(
                new Json(iscomposerbrowser ? "page.composerbrowser.items" : "page.artistbrowser.items",
                  new JDictionary
                  {
                    { "items", items },
                  })
              );
            }

            return new Abort();
          })
        );
    }

    // ---------------------------------------------------------------------------------

    public static Page BuildV2(Context cx, BrowseSettings settings, bool iscomposerbrowser = false)
    {
      // Runs five queries, one per ordering. Each ordering is sent as an id list plus indexes
      // instead of per-item sort keys, so the ordering is done by the query.
      return
        new Page("page.artistbrowser",
          new Builder(async () =>
          {
            Log.WriteInfo("PerformerQuery");

            var fragments = new List<PageItem>();
            // Set by the first successful MakeIndexAndJson call below; it stays null only when
            // every query failed.
            IEnumerable<PerformerLite> toFilterPerformers = null;

            // User preferences for name order and album dates go into this ordering. Each clone
            // below then sets its own ordering kind and direction.
            var performerOrdering = new PerformerQueryOrdering
            {
                OrderByLastFirstName = settings.OrderArtistsByLastFirstName,
                OrderComposersByLastFirstName = settings.OrderComposersByLastFirstName,
                AlbumDatePreference = settings.OrderAlbumsByDate
            };

            // Unlike V1, the UI language and localization preferences are passed to the query.
            var criteria =
              new PerformerQueryCriteria
              {
                Ordering = performerOrdering,
                RequireIsComposer = iscomposerbrowser,
                RequireIsMainPerformer = !iscomposerbrowser,
                IncludeHidden = settings.IncludeHiddenItems,
                UiLanguage = settings.UiLanguage,
                LanguagePreferences = settings.LocalizationLanguages,
              };



            // Declared outside the try so the finally block can dispose whatever was assigned. The
            // null checks there cover an exception thrown before assignment.
            Result<Query<PerformerLite>> nameResult = null;
            Result<Query<PerformerLite>> mostPlayedResult = null;
            Result<Query<PerformerLite>> mostPlayedAscendingResult = null;
            Result<Query<PerformerLite>> countResult = null;
            Result<Query<PerformerLite>> countAscendingResult = null;

            try {
                // Create 5 tasks for parallel execution
                var nameCriteria = criteria.Clone();
                nameCriteria.Ordering.Ordering = PerformerOrdering.Name;
                var nameTask = ((Zalsabex.Broker.Api.Broker)cx.Api).Library.PerformerQuery(cx.Profile.ProfileId, nameCriteria);

                var mostPlayedCriteria = criteria.Clone();
                mostPlayedCriteria.Ordering.Ordering = PerformerOrdering.MostPlayed;
                mostPlayedCriteria.Ordering.Direction = OrderingDirection.Descending;
                var mostPlayedTask = ((Zalsabex.Broker.Api.Broker)cx.Api).Library.PerformerQuery(cx.Profile.ProfileId, mostPlayedCriteria);

                var mostPlayedAscendingCriteria = criteria.Clone();
                mostPlayedAscendingCriteria.Ordering.Ordering = PerformerOrdering.MostPlayed;
                mostPlayedAscendingCriteria.Ordering.Direction = OrderingDirection.Ascending;
                var mostPlayedAscendingTask = ((Zalsabex.Broker.Api.Broker)cx.Api).Library.PerformerQuery(cx.Profile.ProfileId, mostPlayedAscendingCriteria);

                var countCriteria = criteria.Clone();
                // The count ordering is work count for composers and main-performer album count
                // for artists, matching the key functions used for those fragments below.
                countCriteria.Ordering.Ordering = iscomposerbrowser ? PerformerOrdering.InterestingWorkCount : PerformerOrdering.MainAlbumCount;
                countCriteria.Ordering.Direction = OrderingDirection.Descending;
                var countTask = ((Zalsabex.Broker.Api.Broker)cx.Api).Library.PerformerQuery(cx.Profile.ProfileId, countCriteria);

                var countAscendingCriteria = criteria.Clone();
                countAscendingCriteria.Ordering.Ordering = iscomposerbrowser ? PerformerOrdering.InterestingWorkCount : PerformerOrdering.MainAlbumCount;
                countAscendingCriteria.Ordering.Direction = OrderingDirection.Ascending;
                var countAscendingTask = ((Zalsabex.Broker.Api.Broker)cx.Api).Library.PerformerQuery(cx.Profile.ProfileId, countAscendingCriteria);

                // Wait for all tasks to complete
                await Task.WhenAll(nameTask, mostPlayedTask, mostPlayedAscendingTask, countTask, countAscendingTask);

                // Reading Result does not block here, because WhenAll has already completed every
                // task; a faulted task would have thrown from the await instead.
                nameResult = nameTask.Result;
                mostPlayedResult = mostPlayedTask.Result;
                mostPlayedAscendingResult = mostPlayedAscendingTask.Result;
                countResult = countTask.Result;
                countAscendingResult = countAscendingTask.Result;

                // Used in every fragment type name, e.g. page.composerbrowser.items.sorted.name.
                var itemtype = iscomposerbrowser ? "composerbrowser" : "artistbrowser";

                // Process results
                if (iscomposerbrowser)
                {
                   // Only successful queries produce a fragment, so a failed ordering is simply
                   // missing from the page. Only the name ordering uses IndexMode.Alpha; the
                   // others use IndexMode.None.
                   if (nameResult.IsSuccess)
                       MakeIndexAndJson(nameResult.Value, performer => ComposerNameSortKey(cx, settings, performer), $"page.{itemtype}.items.sorted.name", IndexMode.Alpha, ref fragments, ref toFilterPerformers);
                   if (mostPlayedResult.IsSuccess)
                       MakeIndexAndJson(mostPlayedResult.Value, performer => MostPlayedSortKey(cx, settings, performer), $"page.{itemtype}.items.sorted.most_played", IndexMode.None, ref fragments, ref toFilterPerformers);
                   if (mostPlayedAscendingResult.IsSuccess)
                       MakeIndexAndJson(mostPlayedAscendingResult.Value, performer => MostPlayedSortKey(cx, settings, performer), $"page.{itemtype}.items.sorted.most_played_ascending", IndexMode.None, ref fragments, ref toFilterPerformers);
                   if (countResult.IsSuccess)
                       MakeIndexAndJson(countResult.Value, performer => WorkCountSortKey(cx, settings, performer), $"page.{itemtype}.items.sorted.composition_count", IndexMode.None, ref fragments, ref toFilterPerformers);
                   if (countAscendingResult.IsSuccess)
                       MakeIndexAndJson(countAscendingResult.Value, performer => WorkCountSortKey(cx, settings, performer), $"page.{itemtype}.items.sorted.composition_count_ascending", IndexMode.None, ref fragments, ref toFilterPerformers);
                }
                else
                {
                   // Same five orderings as the composer branch, but names use the performer sort
                   // key and the count fragments are named album_count instead of
                   // composition_count.
                   if (nameResult.IsSuccess)
                       MakeIndexAndJson(nameResult.Value, performer => PerformerNameSortKey(cx, settings, performer), $"page.{itemtype}.items.sorted.name", IndexMode.Alpha, ref fragments, ref toFilterPerformers);
                   if (mostPlayedResult.IsSuccess)
                       MakeIndexAndJson(mostPlayedResult.Value, performer => MostPlayedSortKey(cx, settings, performer), $"page.{itemtype}.items.sorted.most_played", IndexMode.None, ref fragments, ref toFilterPerformers);
                   if (mostPlayedAscendingResult.IsSuccess)
                       MakeIndexAndJson(mostPlayedAscendingResult.Value, performer => MostPlayedSortKey(cx, settings, performer), $"page.{itemtype}.items.sorted.most_played_ascending", IndexMode.None, ref fragments, ref toFilterPerformers);
                   if (countResult.IsSuccess)
                       MakeIndexAndJson(countResult.Value, performer => AlbumCountSortKey(cx, settings, performer), $"page.{itemtype}.items.sorted.album_count", IndexMode.None, ref fragments, ref toFilterPerformers);
                   if (countAscendingResult.IsSuccess)
                       MakeIndexAndJson(countAscendingResult.Value, performer => AlbumCountSortKey(cx, settings, performer), $"page.{itemtype}.items.sorted.album_count_ascending", IndexMode.None, ref fragments, ref toFilterPerformers);
                }

              // toFilterPerformers comes from the first successful result in the order name, most
              // played, most played ascending, count, count ascending. If the name query fails,
              // the filter data comes from the next successful one.
              if (toFilterPerformers != null)
              {

                // Maps each performer's API id to its text filter keys, which V2 builds with
                // TextFilterKeys.
                var dict = new JDictionary();
                foreach (var perf in toFilterPerformers)
                  dict[perf.PerformerId.TinySooidToApi()] = new JList(TextFilterKeys(cx, settings, perf));
                fragments.Add(new Json($"page.{itemtype}.items.filter", dict));

                // Lists only the ids of classical composers, so the client learns the classical
                // flag from membership instead of from a per-item field.
                var list = new JList();
                foreach (var perf in toFilterPerformers)
                  if (perf.IsClassicalComposer)
                    list.Add(perf.PerformerId.TinySooidToApi());
                fragments.Add(new Json($"page.{itemtype}.items.is_classical", new JDictionary { { "artistIds", list } }));
                  
                return new Group(fragments);
              }
              // Reached only when all five queries failed.
              return new Abort();
            } finally {
                // Disposal runs here, after the filter and classical fragments have enumerated
                // toFilterPerformers, which is one of these same query results.
                if (nameResult != null && nameResult.IsSuccess) nameResult.Value.Dispose();
                if (mostPlayedResult != null && mostPlayedResult.IsSuccess) mostPlayedResult.Value.Dispose();
                if (mostPlayedAscendingResult != null && mostPlayedAscendingResult.IsSuccess) mostPlayedAscendingResult.Value.Dispose();
                if (countResult != null && countResult.IsSuccess) countResult.Value.Dispose();
                if (countAscendingResult != null && countAscendingResult.IsSuccess) countAscendingResult.Value.Dispose();
            }
          })
        );
    }

    // ---------------------------------------------------------------------------------
    // BuildV3 - Supports focusCriteria from client

    public static Page BuildV3(Context cx, BrowseSettings settings, bool iscomposerbrowser, JDictionary body)
    {
      // Same five sorted fragments as V2, plus a sixth request for PerformerQueryInfo. All six
      // requests are narrowed by the client's optional focusCriteria.
      return
        new Page("page.artistbrowser",
          new Builder(async () =>
          {
            Log.WriteInfo("PerformerQuery V3 with focus support");

            var fragments = new List<PageItem>();
            IEnumerable<PerformerLite> toFilterPerformers = null;

            var performerOrdering = new PerformerQueryOrdering
            {
                OrderByLastFirstName = settings.OrderArtistsByLastFirstName,
                OrderComposersByLastFirstName = settings.OrderComposersByLastFirstName,
                AlbumDatePreference = settings.OrderAlbumsByDate
            };

            // Base criteria for sorting queries
            var baseCriteria =
              new PerformerQueryCriteria
              {
                Ordering = performerOrdering,
                RequireIsComposer = iscomposerbrowser,
                RequireIsMainPerformer = !iscomposerbrowser,
                IncludeHidden = settings.IncludeHiddenItems,
                UiLanguage = settings.UiLanguage,
                LanguagePreferences = settings.LocalizationLanguages,
              };

            // Apply focus criteria from client
            if (body is not null && body.ContainsKey("focusCriteria"))
            {
              // focusCriteria is applied only when it is a JDictionary; any other value is ignored
              // and the page is built unfocused. The composer or performer helper fills
              // baseCriteria in place.
              if (body["focusCriteria"] is JDictionary focusDict)
              {
                if (iscomposerbrowser)
                  await ComposerQueryCriteriaHelpers.PopulateFromDictionary(focusDict, baseCriteria, cx);
                else
                  await PerformerQueryCriteriaHelpers.PopulateFromDictionary(focusDict, baseCriteria, cx);
              }
            }

            Result<Query<PerformerLite>> nameResult = null;
            Result<Query<PerformerLite>> mostPlayedResult = null;
            Result<Query<PerformerLite>> mostPlayedAscendingResult = null;
            Result<Query<PerformerLite>> countResult = null;
            Result<Query<PerformerLite>> countAscendingResult = null;
            // Holds focus metadata instead of performers, and is disposed with the query results
            // in the finally block.
            Result<PerformerQueryInfo> performerQueryInfoResult = null;

            try {
                // Create 6 tasks for parallel execution
                var nameCriteria = baseCriteria.Clone();
                // Focus settings were applied to baseCriteria before this cloning, so every one of
                // the six requests carries them.
                nameCriteria.Ordering.Ordering = PerformerOrdering.Name;
                var nameTask = ((Zalsabex.Broker.Api.Broker)cx.Api).Library.PerformerQuery(cx.Profile.ProfileId, nameCriteria);

                var mostPlayedCriteria = baseCriteria.Clone();
                mostPlayedCriteria.Ordering.Ordering = PerformerOrdering.MostPlayed;
                mostPlayedCriteria.Ordering.Direction = OrderingDirection.Descending;
                var mostPlayedTask = ((Zalsabex.Broker.Api.Broker)cx.Api).Library.PerformerQuery(cx.Profile.ProfileId, mostPlayedCriteria);

                var mostPlayedAscendingCriteria = baseCriteria.Clone();
                mostPlayedAscendingCriteria.Ordering.Ordering = PerformerOrdering.MostPlayed;
                mostPlayedAscendingCriteria.Ordering.Direction = OrderingDirection.Ascending;
                var mostPlayedAscendingTask = ((Zalsabex.Broker.Api.Broker)cx.Api).Library.PerformerQuery(cx.Profile.ProfileId, mostPlayedAscendingCriteria);

                var countCriteria = baseCriteria.Clone();
                countCriteria.Ordering.Ordering = iscomposerbrowser ? PerformerOrdering.InterestingWorkCount : PerformerOrdering.MainAlbumCount;
                countCriteria.Ordering.Direction = OrderingDirection.Descending;
                var countTask = ((Zalsabex.Broker.Api.Broker)cx.Api).Library.PerformerQuery(cx.Profile.ProfileId, countCriteria);

                var countAscendingCriteria = baseCriteria.Clone();
                countAscendingCriteria.Ordering.Ordering = iscomposerbrowser ? PerformerOrdering.InterestingWorkCount : PerformerOrdering.MainAlbumCount;
                countAscendingCriteria.Ordering.Direction = OrderingDirection.Ascending;
                var countAscendingTask = ((Zalsabex.Broker.Api.Broker)cx.Api).Library.PerformerQuery(cx.Profile.ProfileId, countAscendingCriteria);

                // Request PerformerQueryInfo for focus metadata
                var performerQueryInfoCriteria = baseCriteria.Clone();
                // The info request uses a clone of baseCriteria with its ordering left as built
                // above, and runs alongside the five sorted queries.
                var performerQueryInfoTask = ((Zalsabex.Broker.Api.Broker)cx.Api).Library.GetPerformerQueryInfo(cx.Profile.ProfileId, performerQueryInfoCriteria);

                // Wait for all tasks to complete
                await Task.WhenAll(nameTask, mostPlayedTask, mostPlayedAscendingTask, countTask, countAscendingTask, performerQueryInfoTask);

                nameResult = nameTask.Result;
                mostPlayedResult = mostPlayedTask.Result;
                mostPlayedAscendingResult = mostPlayedAscendingTask.Result;
                countResult = countTask.Result;
                countAscendingResult = countAscendingTask.Result;
                performerQueryInfoResult = performerQueryInfoTask.Result;

                var itemtype = iscomposerbrowser ? "composerbrowser" : "artistbrowser";

                // Process results - same as V2
                if (iscomposerbrowser)
                {
                   if (nameResult.IsSuccess)
                       MakeIndexAndJson(nameResult.Value, performer => ComposerNameSortKey(cx, settings, performer), $"page.{itemtype}.items.sorted.name", IndexMode.Alpha, ref fragments, ref toFilterPerformers);
                   if (mostPlayedResult.IsSuccess)
                       MakeIndexAndJson(mostPlayedResult.Value, performer => MostPlayedSortKey(cx, settings, performer), $"page.{itemtype}.items.sorted.most_played", IndexMode.None, ref fragments, ref toFilterPerformers);
                   if (mostPlayedAscendingResult.IsSuccess)
                       MakeIndexAndJson(mostPlayedAscendingResult.Value, performer => MostPlayedSortKey(cx, settings, performer), $"page.{itemtype}.items.sorted.most_played_ascending", IndexMode.None, ref fragments, ref toFilterPerformers);
                   if (countResult.IsSuccess)
                       MakeIndexAndJson(countResult.Value, performer => WorkCountSortKey(cx, settings, performer), $"page.{itemtype}.items.sorted.composition_count", IndexMode.None, ref fragments, ref toFilterPerformers);
                   if (countAscendingResult.IsSuccess)
                       MakeIndexAndJson(countAscendingResult.Value, performer => WorkCountSortKey(cx, settings, performer), $"page.{itemtype}.items.sorted.composition_count_ascending", IndexMode.None, ref fragments, ref toFilterPerformers);
                }
                else
                {
                   if (nameResult.IsSuccess)
                       MakeIndexAndJson(nameResult.Value, performer => PerformerNameSortKey(cx, settings, performer), $"page.{itemtype}.items.sorted.name", IndexMode.Alpha, ref fragments, ref toFilterPerformers);
                   if (mostPlayedResult.IsSuccess)
                       MakeIndexAndJson(mostPlayedResult.Value, performer => MostPlayedSortKey(cx, settings, performer), $"page.{itemtype}.items.sorted.most_played", IndexMode.None, ref fragments, ref toFilterPerformers);
                   if (mostPlayedAscendingResult.IsSuccess)
                       MakeIndexAndJson(mostPlayedAscendingResult.Value, performer => MostPlayedSortKey(cx, settings, performer), $"page.{itemtype}.items.sorted.most_played_ascending", IndexMode.None, ref fragments, ref toFilterPerformers);
                   if (countResult.IsSuccess)
                       MakeIndexAndJson(countResult.Value, performer => AlbumCountSortKey(cx, settings, performer), $"page.{itemtype}.items.sorted.album_count", IndexMode.None, ref fragments, ref toFilterPerformers);
                   if (countAscendingResult.IsSuccess)
                       MakeIndexAndJson(countAscendingResult.Value, performer => AlbumCountSortKey(cx, settings, performer), $"page.{itemtype}.items.sorted.album_count_ascending", IndexMode.None, ref fragments, ref toFilterPerformers);
                }

                // Add focus query info if available
                if (performerQueryInfoResult.IsSuccess)
                {
                  // ToJson takes the browser kind, so the focus metadata is shaped for composers
                  // or for artists. If this request fails, the fragment is left out and the rest
                  // of the page is still sent.
                  var focusInfo = performerQueryInfoResult.Value.ToJson(cx, settings, iscomposerbrowser);
                  fragments.Add(new Json($"page.{itemtype}.focus_query_info", focusInfo));
                }

            // When all five performer queries fail, the page aborts and discards any
            // focus_query_info fragment already added.
            if (toFilterPerformers != null)
            {

                var dict = new JDictionary();
                // Builds the one-entry filter list inline with GetPerformerFilterKey; the result
                // matches what TextFilterKeys returns in V2.
                foreach (var perf in toFilterPerformers)
                  dict[perf.PerformerId.TinySooidToApi()] = new JList(
                        new string[] { GetPerformerFilterKey(cx, settings, perf) });
                fragments.Add(new Json($"page.{itemtype}.items.filter", dict));

                var list = new JList();
                foreach (var perf in toFilterPerformers)
                  if (perf.IsClassicalComposer)
                    list.Add(perf.PerformerId.TinySooidToApi());
                fragments.Add(new Json($"page.{itemtype}.items.is_classical", new JDictionary { { "artistIds", list } }));

                return new Group(fragments);
              }
              return new Abort();
            } finally {
                if (nameResult != null && nameResult.IsSuccess) nameResult.Value.Dispose();
                if (mostPlayedResult != null && mostPlayedResult.IsSuccess) mostPlayedResult.Value.Dispose();
                if (mostPlayedAscendingResult != null && mostPlayedAscendingResult.IsSuccess) mostPlayedAscendingResult.Value.Dispose();
                if (countResult != null && countResult.IsSuccess) countResult.Value.Dispose();
                if (countAscendingResult != null && countAscendingResult.IsSuccess) countAscendingResult.Value.Dispose();
                // The info result is disposed like the query results, only when it was assigned
                // and succeeded.
                if (performerQueryInfoResult != null && performerQueryInfoResult.IsSuccess) performerQueryInfoResult.Value.Dispose();
            }
          })
        );
    }

    // ---------------------------------------------------------------------------------

    private static string GetPerformerFilterKey(Context cx, BrowseSettings settings, PerformerLite performer)
    {
      // Filter and sort keys come from PerformerLite extension methods that take the context and
      // browse settings.
      return performer.PerformerFilterKeyForMobile(cx, settings);
    }

    private static string GetPerformerSortKey(Context cx, BrowseSettings settings, PerformerLite performer)
    {
      return performer.PerformerSortKeyForMobile(cx, settings);
    }

    private static string GetComposerSortKey(Context cx, BrowseSettings settings, PerformerLite performer)
    {
      return performer.ComposerSortKeyForMobile(cx, settings);
    }

    /// <summary>
    /// The key is "seconds\nperformer sort key\tid". Zero seconds gives an empty primary part, e.g.
    /// "\nname\tid", which MakeIndexAndJson puts in fallbackSort. 125 seconds gives
    /// "125\nname\tid", with primary part "125". The tiebreak uses the performer sort key even on
    /// the composer page.
    /// </summary>
    private static string MostPlayedSortKey(Context cx, BrowseSettings settings, PerformerLite performer)
    {
      var sortkey = GetPerformerSortKey(cx, settings, performer);
      // Play time is read through the ISortablePerformer interface, using the sort environment
      // built from these settings.
      var seconds = ((ISortablePerformer)performer).GetSecondsPlayed(cx.GetSortEnv(settings));
      string secondstext =
        (seconds == 0)
        ? ""
        : seconds.ToString();
      // MakeIndexAndJson keeps the query's order for its id lists, so this numeric text is never
      // compared to order them.
      return $"{secondstext}\n{sortkey}\t{performer.PerformerId}";
    }

    /// <summary>
    /// Unlike MostPlayedSortKey, a zero count still yields "0" as the primary part, so composers
    /// with no works stay in primarySort. The tiebreak is the performer sort key, not the composer
    /// one.
    /// </summary>
    private static string WorkCountSortKey(Context cx, BrowseSettings settings, PerformerLite performer)
    {
      var sortkey = GetPerformerSortKey(cx, settings, performer);
      var count = performer.WorkCount;
      return $"{count}\n{sortkey}\t{performer.PerformerId}";
    }

    /// <summary>
    /// Same layout as WorkCountSortKey, but uses the main-performer album count; zero albums also
    /// lands in primarySort.
    /// </summary>
    private static string AlbumCountSortKey(Context cx, BrowseSettings settings, PerformerLite performer)
    {
      var sortkey = GetPerformerSortKey(cx, settings, performer);
      var count = performer.MainPerformerAlbumCount;
      return $"{count}\n{sortkey}\t{performer.PerformerId}";
    }

    /// <summary>
    /// Name keys put the sort name before the newline and the raw id after it. An empty sort name
    /// would start the key with a newline and send the performer to fallbackSort.
    /// </summary>
    private static string PerformerNameSortKey(Context cx, BrowseSettings settings, PerformerLite performer)
    {
      return $"{GetPerformerSortKey(cx, settings, performer)}\n{performer.PerformerId}";
    }

    /// <summary>
    /// Composer pages use the composer sort key here, while their other orderings break ties with
    /// the performer sort key.
    /// </summary>
    private static string ComposerNameSortKey(Context cx, BrowseSettings settings, PerformerLite performer)
    {
      return $"{GetComposerSortKey(cx, settings, performer)}\n{performer.PerformerId}";
    }

    /// <summary>
    /// Wraps the one filter key in an array so V1 and V2 can send it as a JList.
    /// </summary>
    private static string[] TextFilterKeys(Context cx, BrowseSettings settings, PerformerLite performer)
    {
      return new string[]{ GetPerformerFilterKey(cx, settings, performer)  };
    }

    /// <summary>
    /// Turns one ordered query result into a fragment. Ids whose sort key has a non-empty part
    /// before the first newline go to primarySort, and the rest go to fallbackSort, each in the
    /// order received. Every key passed in must contain a newline, since IndexOf returning -1 would
    /// make Substring(0, -1) throw ArgumentOutOfRangeException.
    /// </summary>
    private static void MakeIndexAndJson(IEnumerable<PerformerLite> performers, Func<PerformerLite, string> cb_sortkey, string fragmentType, IndexMode indexmode, ref List<PageItem> fragments, ref IEnumerable<PerformerLite> toFilterPerformers)
    {
      // Only the first call sets this, so later orderings never replace the filter source. It
      // keeps a reference to the sequence, not a copy.
      if (toFilterPerformers is null)
        toFilterPerformers = performers;
      // Each tuple holds the API id, the split text and the full key.
      var sorted_performers = new List<(string, string, string)>();
      var unsorted_performers = new List<(string, string, string)>();

      foreach (var performer in performers)
      {
        string id = performer.PerformerId.TinySooidToApi();
        string key = cb_sortkey(performer);
        int newlinepos = key.IndexOf('\n');
        // A key starting with a newline has no primary value. For fallback entries the middle item
        // drops that newline; for primary entries it holds the text before it.
        if (newlinepos == 0)
          unsorted_performers.Add((id, key.Substring(1), key));
        else
          sorted_performers.Add((id, key.Substring(0, newlinepos), key));
      }
      {
        // Both indexes are built from the full keys. The ascending input is primary then fallback.
        // The descending input reverses only the primary part and keeps fallback last. For
        // example, primary A, B, C and fallback D give A, B, C, D and C, B, A, D.
        var sort =
          new JDictionary
          {
            { "primarySort", sorted_performers.Select(x => x.Item1).AsJList<string>() },
            { "fallbackSort", unsorted_performers.Select(x => x.Item1).AsJList<string>() },
            { "ascendingIndex", IndexHelper.MakeIndex(sorted_performers.Select(x => x.Item3).Concat(unsorted_performers.Select(x => x.Item3)), indexmode) },
            { "descendingIndex", IndexHelper.MakeIndex(sorted_performers.Select(x => x.Item3).Reverse().Concat(unsorted_performers.Select(x => x.Item3)), indexmode) },
          };
        // Appends to the caller's fragment list, so fragments appear in the order the callers
        // invoke this method.
        fragments.Add(new Json(fragmentType, sort));
      }
    }
  }
}
