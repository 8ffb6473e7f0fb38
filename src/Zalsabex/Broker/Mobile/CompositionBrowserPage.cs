/*
 * Builds the mobile composition browser page from library work queries, in one of three response
 * layouts that Build picks by version. Each layout returns a Page whose Builder runs
 * asynchronously and yields a Group of JSON fragments, or an Abort when no query result is usable.
 * Version 1 sends every work with its raw sort keys and filter keys. Versions 2 and 3 sort on the
 * server, splitting each ordering into a primary list and a fallback list for works with an empty
 * leading field, and build an index for each direction. Version 3 also applies focus criteria from
 * the request body and runs three ordered queries and a query-info call in parallel. The sort key
 * builders put a newline after the leading field, and the fragment helpers split on that newline
 * to choose primary or fallback.
 */
using Base;
using Zalsabex;
using Zalsabex.Broker.Api;
using Zalsabex.JSONExtensions;
using Zalsabex.Logging;
using Zalsabex.ServiceProxies.MelveTro;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Eldelin.Broker.Mobile;

namespace Zalsabex.Broker.Mobile
{
    public static class CompositionBrowserPage
    {
        /// <summary>
        /// Static logger shared by every build variant; the Bits.Gate argument ties it to the named
        /// debug bit.
        /// </summary>
        static Logger Log = new Logger("mobile/page/compositionbrowser", "roonmobiledebug", Zalsabex.BitsManagement.Bits.Gate(new string[] { "zalsabex.broker.core.roonmobile_debug" }), null, null, false);

        /// <summary>
        /// Versions 1 and 2 ignore body; version 3 passes it on for focus criteria. Any other
        /// version throws InvalidOperationException before a Page is created.
        /// </summary>
        public static Page Build(Context cx, BrowseSettings settings, int version, Base.JDictionary? body = null)
        {
            switch (version)
            {
                case 1:
                    return BuildV1(cx, settings);
                case 2:
                    return BuildV2(cx, settings);
                case 3:
                    return BuildV3(cx, settings, body);
                default:
                    throw new System.InvalidOperationException();
            }
        }

        /// <summary>
        /// Runs one query in default ordering and returns every work with all three sort keys, its
        /// text filter keys and a classical flag, with no sorting done here.
        /// </summary>
        public static Page BuildV1(Context cx, BrowseSettings settings)
        {
            return new Page("page.compositionbrowser",
                new Builder(async () =>
                {
                    Log.WriteInfo("WorkQuery");
                    var work_query_criteria = new WorkQueryCriteria
                    {
                        Ordering = new WorkQueryOrdering { },
                        IncludeHidden = settings.IncludeHiddenItems,
                    };
                    var result = await cx.Api.Library.WorkQuery(cx.Profile.ProfileId, work_query_criteria);
                    Log.WriteInfo("    result " + result.Status);
                    // A failed query aborts the whole page rather than returning a partial one.
                    if (!result.IsSuccess) return new Abort();
                    // The using declaration disposes the query when the builder returns, after the
                    // items list has been filled from it.
                    using var works = result.Value;

                    var items = new JList();
                    foreach (var work in works)
                    {
                        // Each item carries the raw newline-joined sort keys; for example,
                        // composerName holds the composer key, a newline, then the date, title key
                        // and work id joined by tabs.
                        items.Add(new JDictionary
                        {
                            { "compositionId", work.WorkId.TinySooidToApi() },
                            {
                                "sortKeys",
                                new JDictionary
                                {
                                    { "composerName", ComposerSortKey(cx, settings, work) },
                                    { "date", DateSortKey(cx, settings, work) },
                                    { "compositionTitle",WorkTitleSortKey(cx,settings,work) }
                                }
                            },
                            { "textFilterKeys", new JList(TextFilterKeys(cx,settings,work)) },
                            {
                                    "isClassicalComposition", work.Composers.Any( x=>x.IsClassicalComposer)
                            }
                        });
                    }

                    return new Group(new Json[]
                    {
                        new Json("page.compositionbrowser.items", new JDictionary { {"items", items } })
                    });
                })
            );
        }

        /// <summary>
        /// Sorts on the server from a single query. The same works are enumerated once for each of
        /// the three sorted fragments and again for the filter and classical lists, five passes in
        /// all.
        /// </summary>
        public static Page BuildV2(Context cx, BrowseSettings settings)
        {
            return new Page("page.compositionbrowser",
                new Builder(async () =>
                {
                    Log.WriteInfo("WorkQuery");
                    var work_query_criteria = new WorkQueryCriteria
                    {
                        Ordering = new WorkQueryOrdering { },
                        IncludeHidden = settings.IncludeHiddenItems,
                    };
                    var result = await cx.Api.Library.WorkQuery(cx.Profile.ProfileId, work_query_criteria);
                    Log.WriteInfo("    result " + result.Status);
                    if (!result.IsSuccess) return new Abort();

                    using var query = result.Value;
                    // The alias lets the query be passed to the helpers by ref; the query itself
                    // is still disposed through the using declaration above.
                    var works = query;
                    var fragments = new List<PageItem>();

                    // Fragments appear in the Group in call order: composer, date and title, then
                    // filter and classical.
                    AddSortedFragment(work => ComposerSortKey(cx, settings, work), "page.compositionbrowser.items.sorted.composer_name", IndexMode.Alpha, ref works, ref fragments);
                    AddSortedFragment(work => DateSortKey(cx, settings, work), "page.compositionbrowser.items.sorted.date", IndexMode.Date, ref works, ref fragments);
                    AddSortedFragment(work => WorkTitleSortKey(cx, settings, work), "page.compositionbrowser.items.sorted.composition_title", IndexMode.Alpha, ref works, ref fragments);

                    // Keyed by the API work id, the same id that appears in every sorted
                    // fragment's primarySort and fallbackSort lists.
                    var filter = new JDictionary();
                    foreach (var work in works)
                    {
                        filter[work.WorkId.TinySooidToApi()] = new JList(TextFilterKeys(cx, settings, work));
                    }
                    fragments.Add(new Json("page.compositionbrowser.items.filter", filter));

                    // Lists only the ids of works that have a classical composer, instead of the
                    // per-item boolean used in version 1.
                    var is_classical = new JList();
                    foreach (var work in works)
                    {
                        if (work.Composers.Any(x => x.IsClassicalComposer))
                        {
                            is_classical.Add(work.WorkId.TinySooidToApi());
                        }
                    }
                    fragments.Add(new Json("page.compositionbrowser.items.is_classical",
                        new JDictionary
                        {
                            { "compositionIds", is_classical }
                        }));

                    return new Group(fragments);
                })
            );
        }

        /// <summary>
        /// Keeps the version 2 fragments but adds focus filtering and localization settings, runs
        /// one query per ordering, and adds a focus_query_info fragment.
        /// </summary>
        public static Page BuildV3(Context cx, BrowseSettings settings, JDictionary? body)
        {
            return new Page("page.compositionbrowser",
                new Builder(async () =>
                {
                    Log.WriteInfo("WorkQuery V3 with focus support");

                    // Parse focus criteria from request body if present
                    var base_criteria = new WorkQueryCriteria
                    {
                        Ordering = new WorkQueryOrdering { },
                        IncludeHidden = settings.IncludeHiddenItems,
                        UiLanguage = settings.UiLanguage,
                        LanguagePreferences = settings.LocalizationLanguages
                    };

                    // Focus criteria apply only when the body has a focusCriteria entry that is a
                    // JDictionary; any other value is ignored without error. They are written into
                    // base_criteria before the clones are made, so all four calls share them.
                    if (body != null && body.ContainsKey("focusCriteria"))
                    {
                        var focus_dict = body["focusCriteria"] as JDictionary;
                        if (focus_dict != null)
                        {
                            await CompositionQueryCriteriaHelpers.PopulateFromDictionary(focus_dict, base_criteria, cx);
                        }
                    }

                    // Start all work queries asynchronously
                    var composerNameCriteria = base_criteria.Clone();
                    composerNameCriteria.Ordering.Ordering = WorkOrdering.Composer;
                    var composerNameTask = cx.Api.Library.WorkQuery(cx.Profile.ProfileId, composerNameCriteria);

                    var dateCriteria = base_criteria.Clone();
                    dateCriteria.Ordering.Ordering = WorkOrdering.CompositionDate;
                    var dateTask = cx.Api.Library.WorkQuery(cx.Profile.ProfileId, dateCriteria);

                    var titleCriteria = base_criteria.Clone();
                    // The title fragment relies on the default (title) ordering. Its client order comes
                    // from the sort in AddSortedFragmentTrackingFilter, not from the query.
                    titleCriteria.Ordering.Ordering = WorkOrdering.Title;
                    var titleTask = cx.Api.Library.WorkQuery(cx.Profile.ProfileId, titleCriteria);

                    var workInfoCriteria = base_criteria.Clone();
                    // The info call takes the focused criteria with no ordering set here.
                    var workInfoTask = cx.Api.Library.GetWorkQueryInfo(cx.Profile.ProfileId, workInfoCriteria);

                    // All four calls have started before this await, so they run concurrently;
                    // once it completes, reading Result does not block.
                    await Task.WhenAll(composerNameTask, dateTask, titleTask, workInfoTask);

                    var composerNameResult = composerNameTask.Result;
                    var dateResult = dateTask.Result;
                    var titleResult = titleTask.Result;
                    var workQueryInfoResult = workInfoTask.Result;

                    // The finally block disposes every successful result on every return path,
                    // after the fragments have been built.
                    try
                    {
                        var fragments = new List<PageItem>();
                        // Holds the works of the first successful ordered query, checked in the
                        // order composer, date, title; the filter and classical lists are built
                        // from that result alone.
                        IEnumerable<WorkLite>? toFilterWorks = null;

                        // Process composer name query result
                        if (composerNameResult.IsSuccess)
                        {
                            var works = composerNameResult.Value;
                            // A failed ordered query drops only its own sorted fragment. For
                            // example, if only the date query fails, the page still has composer
                            // and title fragments, and the filter data comes from the composer
                            // result.
                            AddSortedFragmentTrackingFilter(works, work => ComposerSortKey(cx, settings, work), "page.compositionbrowser.items.sorted.composer_name", IndexMode.Alpha, ref toFilterWorks, ref fragments);
                        }

                        // Process date query result
                        if (dateResult.IsSuccess)
                        {
                            var works = dateResult.Value;
                            AddSortedFragmentTrackingFilter(works, work => DateSortKey(cx, settings, work), "page.compositionbrowser.items.sorted.date", IndexMode.Date, ref toFilterWorks, ref fragments);
                        }

                        // Process title query result
                        if (titleResult.IsSuccess)
                        {
                            var works = titleResult.Value;
                            AddSortedFragmentTrackingFilter(works, work => WorkTitleSortKey(cx, settings, work), "page.compositionbrowser.items.sorted.composition_title", IndexMode.Alpha, ref toFilterWorks, ref fragments);
                        }

                        // Add work query info
                        if (workQueryInfoResult.IsSuccess)
                        {
                            // If the info call fails, only this fragment is left out; the page
                            // still builds from the ordered queries.
                            var info_json = workQueryInfoResult.Value.ToJson(cx, settings);
                            fragments.Add(new Json("page.compositionbrowser.focus_query_info", info_json));
                        }

                        // Add filter and is_classical fragments (using first available query result)
                        if (toFilterWorks != null)
                        {
                            // Both loops run inside the try, so they enumerate toFilterWorks
                            // before the finally block disposes the result it came from.
                            var filter = new JDictionary();
                            foreach (var work in toFilterWorks)
                            {
                                filter[work.WorkId.TinySooidToApi()] = new JList(TextFilterKeys(cx, settings, work));
                            }
                            fragments.Add(new Json("page.compositionbrowser.items.filter", filter));

                            var is_classical = new JList();
                            foreach (var work in toFilterWorks)
                            {
                                if (work.Composers.Any(x => x.IsClassicalComposer))
                                {
                                    is_classical.Add(work.WorkId.TinySooidToApi());
                                }
                            }
                            fragments.Add(new Json("page.compositionbrowser.items.is_classical",
                                new JDictionary
                                {
                                    { "compositionIds", is_classical }
                                }));

                            return new Group(fragments);
                        }

                        // Reached only when all three ordered queries failed; a successful info
                        // result on its own does not produce a page.
                        return new Abort();
                    }
                    finally
                    {
                        // Dispose all results
                        if (composerNameResult != null && composerNameResult.IsSuccess)
                        {
                            // Only successful results hold a Value to dispose, so failed ones are
                            // skipped.
                            composerNameResult.Value.Dispose();
                        }
                        if (dateResult != null && dateResult.IsSuccess)
                        {
                            dateResult.Value.Dispose();
                        }
                        if (titleResult != null && titleResult.IsSuccess)
                        {
                            titleResult.Value.Dispose();
                        }
                        if (workQueryInfoResult != null && workQueryInfoResult.IsSuccess)
                        {
                            workQueryInfoResult.Value.Dispose();
                        }
                    }
                })
            );
        }

        static string GetComposerFilterKey(Context cx, BrowseSettings settings, PerformerLite performer)
        {
            // Delegates to the performer's mobile filter key, which depends on the browse
            // settings.
            return performer.PerformerFilterKeyForMobile(cx, settings);
        }

        static string ComposerSortKey(Context cx, BrowseSettings settings, PerformerLite performer)
        {
            return performer.ComposerSortKeyForMobile(cx, settings);
        }

        /// <summary>
        /// Prefers the end date and falls back to the start date. With neither, it returns an empty
        /// string, which places the work in the date fragment's fallback list.
        /// </summary>
        static string CompositionDate(WorkLite work)
        {
            var date = work.CompositionEndDate ?? work.CompositionStartDate;
            if (date == null) return "";
            return date.ToYYYYMMDDString();
        }

        static string ComposerSortKey(Context cx, BrowseSettings settings, WorkLite work)
        {
            // The part before the newline alone decides primary order; the tab-joined rest decides
            // fallback order and feeds the index. This expects at least one composer, since First
            // throws on an empty list.
            return $"{ComposerSortKey(cx, settings, work.Composers.First())}\n{CompositionDate(work)}\t{work.SortKey}\t{work.WorkId}";
        }

        static string DateSortKey(Context cx, BrowseSettings settings, WorkLite work)
        {
            // A work with no composition date gets a key that starts with a newline, so it lands
            // in the fallback list, ordered by composer key and then the remaining fields.
            return $"{CompositionDate(work)}\n{ComposerSortKey(cx, settings, work.Composers.First())}\t{work.SortKey}\t{work.WorkId}";
        }

        static string WorkTitleSortKey(Context cx, BrowseSettings settings, WorkLite work)
        {
            // An empty title sort key sends the work to the fallback list, where it is ordered by
            // its work id string.
            return $"{work.SortKey}\n{work.WorkId}";
        }

        /// <summary>
        /// Slot 0 holds the work's own filter key, followed by one key per composer in list order;
        /// for example, two composers give three keys.
        /// </summary>
        static string[] TextFilterKeys(Context cx, BrowseSettings settings, WorkLite work)
        {
            var result = new string[1 + work.Composers.Count];
            var idx = 0;
            result[idx++] = work.FilterKey;
            foreach (var composor in work.Composers)
            {
                result[idx++] = GetComposerFilterKey(cx, settings, composor);
            }
            return result;
        }

        /// <summary>
        /// Splits each work's key at its first newline. A newline at index 0 means an empty leading
        /// field, so the work goes to fallback, ordered by the text after the newline; otherwise it
        /// goes to primary, ordered by the leading field alone. For example, the keys B\n.., \nX..
        /// and A\n.. give primarySort [A, B] and fallbackSort [X]. The full key (Item3) feeds
        /// IndexHelper.MakeIndex.
        /// </summary>
        static void AddSortedFragment(System.Func<WorkLite, string> cb_sortkey, string fragmentType, IndexMode indexmode, ref Query<WorkLite> works, ref List<PageItem> fragments)
        {
            var primary_unsorted = new List<System.ValueTuple<string, string, string>>();
            var fallback_unsorted = new List<System.ValueTuple<string, string, string>>();
            foreach (var work in works)
            {
                var key = work.WorkId.TinySooidToApi();
                var sortKey = cb_sortkey(work);
                var i = sortKey.IndexOf('\n');
                if (i == 0)
                {
                    fallback_unsorted.Add(new(key, sortKey[1..], sortKey));
                }
                else
                {
                    primary_unsorted.Add(new(key, sortKey[..i], sortKey));
                }
            }
            // Compares only Item2, and List.Sort is not stable, so works with equal leading fields
            // keep no guaranteed relative order.
            primary_unsorted.Sort((x, y) =>
            {
                return Eldelin.Broker.Music.TitleStringComparer.Instance.Compare(x.Item2, y.Item2);
            });
            fallback_unsorted.Sort((x, y) =>
            {
                return Eldelin.Broker.Music.TitleStringComparer.Instance.Compare(x.Item2, y.Item2);
            });
            // The descending index reverses only the primary part, so fallback works come last in
            // ascending order in both indexes.
            fragments.Add(new Json(fragmentType,
                new JDictionary
                {
                    {"primarySort",primary_unsorted.Select(x=>x.Item1).AsJList() },
                    {"fallbackSort",fallback_unsorted.Select(x=>x.Item1).AsJList() },
                    {"ascendingIndex",IndexHelper.MakeIndex(primary_unsorted.Select(x=>x.Item3).Concat(fallback_unsorted.Select(x=>x.Item3)),indexmode) },
                    {"descendingIndex",IndexHelper.MakeIndex(primary_unsorted.Select(x=>x.Item3).Reverse().Concat(fallback_unsorted.Select(x=>x.Item3)),indexmode) }

                }
                )
            );
        }

        /// <summary>
        /// Performs the same split, sort and output as AddSortedFragment but accepts any
        /// IEnumerable, and records the works it is given as the filter source.
        /// </summary>
        static void AddSortedFragmentTrackingFilter(IEnumerable<WorkLite> works, System.Func<WorkLite, string> cb_sortkey, string fragmentType, IndexMode indexmode, ref IEnumerable<WorkLite>? toFilterWorks, ref List<PageItem> fragments)
        {
            // Only the first call in sequence sets this; later calls leave the earlier value
            // unchanged.
            if (toFilterWorks == null) toFilterWorks = works;

            var primary_unsorted = new List<System.ValueTuple<string, string, string>>();
            var fallback_unsorted = new List<System.ValueTuple<string, string, string>>();
            foreach (var work in works)
            {
                var key = work.WorkId.TinySooidToApi();
                var sortKey = cb_sortkey(work);
                var i = sortKey.IndexOf('\n');
                if (i == 0)
                {
                    fallback_unsorted.Add(new(key, sortKey[1..], sortKey));
                }
                else
                {
                    primary_unsorted.Add(new(key, sortKey[..i], sortKey));
                }
            }
            primary_unsorted.Sort((x, y) =>
            {
                return Eldelin.Broker.Music.TitleStringComparer.Instance.Compare(x.Item2, y.Item2);
            });
            fallback_unsorted.Sort((x, y) =>
            {
                return Eldelin.Broker.Music.TitleStringComparer.Instance.Compare(x.Item2, y.Item2);
            });
            fragments.Add(new Json(fragmentType,
                new JDictionary
                {
                    {"primarySort",primary_unsorted.Select(x=>x.Item1).AsJList() },
                    {"fallbackSort",fallback_unsorted.Select(x=>x.Item1).AsJList() },
                    {"ascendingIndex",IndexHelper.MakeIndex(primary_unsorted.Select(x=>x.Item3).Concat(fallback_unsorted.Select(x=>x.Item3)),indexmode) },
                    {"descendingIndex",IndexHelper.MakeIndex(primary_unsorted.Select(x=>x.Item3).Reverse().Concat(fallback_unsorted.Select(x=>x.Item3)),indexmode) }
                }
                )
            );
        }
    }
}
