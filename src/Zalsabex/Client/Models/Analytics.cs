/*
 * Turns UI interaction, page, search and error signals into analytics events and sends them
 * through EventManager.Instance. Script-facing method_* wrappers build property dictionaries of
 * PropertyValue items. They funnel into method_report, which converts the dictionary to an Event.
 * For events tagged analytics_version 1 it applies the v2 flag, normalizes page_type and adds
 * envelope, broker, referrer and context-id fields. The constructor stores static references to
 * the root and the instance, and the static search reporting and tiny-sooid helpers depend on
 * them. Page and click calls share a PageReferrerState, so the order of method_set_current_page
 * and auto-report calls decides which page and element each later event cites as its referrer.
 */
using Base;
using Zendazo;
using QuameRio;
using Zendazo.Runtime;
using Scope = Zendazo.Runtime.Scope;
using Zalsabex.Analytics;
using Zalsabex.BitsManagement;
using Zalsabex.Broker.Api;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Zalsabex.Client.Models
{
    /// <summary>
    /// One instance is built per root. Each construction overwrites the static root and instance
    /// references, so static helpers act through the most recently constructed instance.
    /// </summary>
    public class Analytics
    {
        /// <summary>
        /// Read through V2Enabled with GetBool(true). When it reads false, version-1 events, error
        /// reports, auto reports and the final page-view flush are all skipped.
        /// </summary>
        private static readonly Bit _v2Enabled = Bits.Get("zalsabex.analytics.v2_enabled.prod");

        /// <summary>
        /// Both statics stay null until the first constructor runs. Until then _TinySooidOrNull
        /// yields null and ReportSearchCompleted sends nothing.
        /// </summary>
        private static Zalsabex.Client.RootBase _rootForStaticHelpers;
        private static Analytics _analyticsForSearchReports;
        private readonly Zalsabex.Client.RootBase _root;
        private bool _is_debug_mode;
        /// <summary>
        /// Written only by method_get_page_dwell_ms, which resets it on every call, so the first
        /// call after construction has no start time.
        /// </summary>
        private DateTime? _pageArrivalTime;
        /// <summary>
        /// A request counter and an applied counter let late context-id callbacks be discarded. For
        /// example, if requests 3 and 4 are issued and 4 answers first, it is applied; when 3
        /// answers later it is dropped because 3 &lt;= 4.
        /// </summary>
        private long _contextIdsRequestSeq;
        private long _contextIdsAppliedSeq;
        /// <summary>
        /// Raw, un-normalized page type and id from the last method_set_current_page call;
        /// method_flush_final_page_view reports them and method_report normalizes the type.
        /// </summary>
        private string _currentRawPageType;
        private object _currentPageId;
        /// <summary>
        /// Set by SetShareLinkAnalyticsProps and merged, then cleared, by
        /// method_report_sharelink_ready.
        /// </summary>
        private Dictionary<string, object> _sharelink_analytics_props;
        /// <summary>
        /// The list is replaced as a whole under _contextIdsLock rather than edited in place; a
        /// failed fetch leaves the previous list in place.
        /// </summary>
        private IList<string> _cachedContextIds = new List<string>();
        private readonly object _contextIdsLock = new object();

        private static bool V2Enabled => _v2Enabled.GetBool(true);

        // Raw page type → opaque analytics page type. Keys fold case; a page
        // type missing from the map is dropped from the event.
        private static readonly Dictionary<string, string> _pageTypeMap =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                {"home", "library_home"},
                {"albumbrowser", "library_albums"},
                {"artistbrowser", "library_artists"},
                {"trackbrowser", "library_tracks"},
                {"tagbrowser", "library_genres"},
                {"composerbrowser", "library_composers"},
                {"workbrowser", "library_works"},
                {"genrebrowser", "library_genres"},
                {"playlistbrowser", "library_playlists"},
                {"folderbrowser", "folder_browser"},
                {"folderbrowsertoplevel", "folder_browser"},
                {"albumdetails", "album_detail"},
                {"artistdetails", "artist_detail"},
                {"workdetails", "work_detail"},
                {"composerbrowserdetails", "composer_detail"},
                {"mixdetails", "mix_detail"},
                {"playlistdetails", "playlist_detail"},
                {"editorialplaylistdetails", "playlist_detail"},
                {"internetradiodetails", "radio_station_detail"},
                {"explore", "discover_home"},
                {"internetradiobrowser", "radio_browser"},
                {"newreleases", "new_releases"},
                {"searchresults", "search_results"},
                {"unifiedsearch", "search_results"},
                {"historybrowser", "history"},
                {"nowplaying", "now_playing"},
                {"queue", "queue"},
                {"settings", "settings"},
                {"onboarding", "onboarding"},
            };

        // Maps Broo GMS page types to analytics action_source values.
        // Returns null for unrecognised types.
        private static string _NormalizeActionSource(string raw)
        {
            // Null is checked first because Dictionary.TryGetValue throws ArgumentNullException on
            // a null key.
            if (raw == null) return null;
            string mapped;
            // The lookup ignores case, so "AlbumDetails" and "albumdetails" both give
            // "album_page".
            if (_actionSourceMap.TryGetValue(raw, out mapped))
                return mapped;
            // The unmapped token still yields null, and the caller passes that null on to the
            // broker.
            Log.WriteWarning("[analytics] set_library_action_source: unmapped GMS type \"" + raw + "\" — add to _actionSourceMap or confirm intentionally absent");
            return null;
        }

        // GMS-type → analytics action_source allowlist; unrecognised tokens map to null.
        private static readonly Dictionary<string, string> _actionSourceMap =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                {"albumdetails", "album_page"},
                {"workdetails", "album_page"},
                {"artistdetails", "artist_page"},
                {"composerbrowserdetails", "artist_page"},
                {"home", "library_home"},
                {"albumbrowser", "library_albums"},
                {"artistbrowser", "library_artists"},
                {"trackbrowser", "library_tracks"},
                {"tagbrowser", "library_genres"},
                {"composerbrowser", "library_composers"},
                {"workbrowser", "library_works"},
                {"genrebrowser", "library_genres"},
                {"folderbrowser", "folder_browser"},
                {"folderbrowsertoplevel", "folder_browser"},
                {"playlistbrowser", "library_playlists"},
                {"searchresults", "search_results"},
                {"unifiedsearch", "search_results"},
                {"explore", "discover_home"},
                {"newreleases", "new_releases"},
                {"historybrowser", "history"},
                {"internetradiobrowser", "radio_browser"},
            };

        // Content-type vocabulary — the allowlist the content_type enum emits
        // against.
        private static readonly HashSet<string> _contentTypeValid = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "track", "album", "artist", "radio_station", "playlist", "genre",
            "composer", "tag", "work", "mix", "label",
        };

        /// <summary>
        /// Allowed gesture values for the action field. _ValidateEnum only logs values outside this
        /// set and still sends them.
        /// </summary>
        private static readonly HashSet<string> _gestureActionValid = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { "tap", "double_tap", "long_press" };

        // search.* enum vocabularies.
        private static readonly HashSet<string> _searchSurfaceValid = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { "popup", "page" };
        /// <summary>
        /// Surface, scope and outcome sets are checked the same way in ReportSearchCompleted:
        /// warning only, value kept.
        /// </summary>
        private static readonly HashSet<string> _searchScopeValid = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { "all", "library" };
        private static readonly HashSet<string> _searchOutcomeValid = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { "opened", "abandoned", "refined", "error" };

        // Model type → (content_type token, thunk extracting that model's id
        // as a PropertyValue, or null).
        private static readonly Dictionary<Type, (string Token, Func<object, PropertyValue> Id)> _contentTypeMap =
            new Dictionary<Type, (string, Func<object, PropertyValue>)>
            {
                {typeof(AlbumBase), ("album", o => _TinySooidOrNull((o as AlbumLite)?.ZalsabexAlbumId))},
                {typeof(TrackBase), ("track", o => _TinySooidOrNull((o as TrackLite)?.ZalsabexTrackId))},
                {typeof(PlaylistBase), ("playlist", o => (PropertyValue)((PlaylistBase)o).PlaylistId)},
                {typeof(PerformerBase), ("artist", o => _TinySooidOrNull((o as PerformerLite)?.ZalsabexPerformerId))},
                {typeof(WorkBase), ("work", o => _TinySooidOrNull((o as WorkLite)?.ZalsabexWorkId))},
                {typeof(TagBase), ("tag", o => (PropertyValue)((TagBase)o).TagId)},
                {typeof(Channel), ("radio_station", o => (PropertyValue)((Channel)o).ChannelId)},
                {typeof(MixBase), ("mix", o => (PropertyValue)((MixBase)o).MixId)},
                {typeof(GenreLite), ("genre", o => (PropertyValue)((GenreLite)o).Name)},
                {typeof(Genre), ("genre", o => (PropertyValue)((GenreLite)(Genre)o).Name)},
                {typeof(BrowserGenre), ("genre", o => (PropertyValue)((GenreLite)(BrowserGenre)o).Name)},
                {typeof(LabelLite), ("label", o => (PropertyValue)((LabelLite)o).Name)},
            };

        /// <summary>
        /// Resolves to null before any instance is constructed or while the root has no broker.
        /// </summary>
        private static Zalsabex.Broker.Api.Broker _LiveBrokerForTinySooidCapture => _rootForStaticHelpers?.Broker;

        /// <summary>
        /// Exposes the single static tracker shared by every instance.
        /// </summary>
        internal static SearchTracker SearchTracker => _searchTracker;

        /// <summary>
        /// A null or zero id counts as absent. With id 0 the thunk returns null, so the scope walk
        /// moves on to the next map entry.
        /// </summary>
        private static PropertyValue _TinySooidOrNull(long? zalsabexId)
        {
            if (zalsabexId == null || zalsabexId.Value == 0) return null;
            Zalsabex.Broker.Api.Broker broker = _LiveBrokerForTinySooidCapture;
            // The id is paired with the current broker's id. With no broker the property comes
            // back null and is therefore omitted from the event.
            if (broker != null)
                return PropertyValue.TinySooid(zalsabexId.Value, broker.BrokerId);
            return null;
        }

        // Walks the caller's scope chain for the first value that is a known
        // content model with an id.
        private static (string Token, PropertyValue Id)? _WalkScopeForContent(Scope callerScope)
        {
            // The visited set ends the walk if a parent chain loops back. The walk also stops at
            // the global scope or at a null parent, so global values are never inspected.
            var visited = new HashSet<Scope>();
            for (Scope s = callerScope; s != null && !s.IsGlobal && visited.Add(s); s = s.Parent)
            {
                foreach (BrooxScopeEntry entry in s.ScopeDescriptor.Entries)
                {
                    Zendazo.Runtime.Value value;
                    // An entry whose Get throws is skipped rather than aborting the whole walk.
                    try { value = s.Get(entry.Name); }
                    catch { continue; }
                    if (value == null || value.IsUndefined) continue;

                    // Equation values are read through GetObjectValue; other values are read
                    // through GetDynamicValue.
                    object obj = value is IEquation eq ? eq.GetObjectValue() : value.GetDynamicValue();
                    if (obj == null) continue;

                    Type t = obj.GetType();
                    foreach (KeyValuePair<Type, (string Token, Func<object, PropertyValue> Id)> m in _contentTypeMap)
                    {
                        // IsAssignableFrom lets subclasses match their base-type key, so an
                        // AlbumLite matches the AlbumBase entry.
                        if (!m.Key.IsAssignableFrom(t)) continue;
                        PropertyValue id = m.Value.Id(obj);
                        // The first entry yielding a non-null id wins. Entries of the innermost
                        // scope are checked before any parent scope, so the nearest content model
                        // is reported. A type match with a null id keeps searching.
                        if (id != null) return (m.Value.Token, id);
                    }
                }
            }
            // Null makes _AutoReport log a warning and send the event without content_type or
            // element_id.
            return null;
        }

        /// <summary>
        /// Reads the "args" value visible from the caller scope and returns the widget in its
        /// property_self when it is a uieventargs; any other value, a missing value or a failing
        /// lookup yields null.
        /// </summary>
        private static Widget _WalkScopeForClickedWidget(Scope callerScope)
        {
            Zendazo.Runtime.Value args;
            try { args = callerScope.Get("args"); }
            catch { return null; }
            if (args == null || args.IsUndefined) return null;

            object obj = args is IEquation eq ? eq.GetObjectValue() : args.GetDynamicValue();
            if (obj is uieventargs e && e.property_self is Widget w)
                return w;

            Log.WriteWarning("[analytics] \"args\" resolved to " + (obj?.GetType().ToString() ?? "null") + ", not a uieventargs -- likely shadowed by a lambda arg / for-loop binding / macro param also named \"args\" between the click handler and the real click-args scope");
            return null;
        }

        // Relative scroll position (0..1) of the nearest vertical scroller
        // containing the clicked widget.
        private static double? _ComputePagePosition(Widget clicked)
        {
            // Climbs the ancestors until it reaches a vertically scrolling ScrollPanel or any
            // DynamicList. Horizontal scroll panels are passed over, and if none is found w ends
            // as null.
            Widget w = clicked;
            for (; w != null; w = w.Parent)
            {
                if ((w is ScrollPanel sp && sp.ScrollDirection == "vertical") || w is DynamicList)
                    break;
            }

            // The ratio is scroll position over maximum scroll position, clamped to 0..1. For
            // example, position 300 with maximum 1200 gives 0.25. A maximum of zero or less means
            // nothing can scroll and gives 0.
            if (w is ScrollPanel panel)
            {
                float max = panel.property_maximum_scroll_position;
                if (max <= 0f) return 0d;
                return Math.Max(0d, Math.Min(1d, (double)(panel.property_scroll_position / max)));
            }

            if (w is DynamicList list)
            {
                // The scrollable range is estimated content height minus the list's visible
                // height. For example, content 2000 with height 500 gives range 1500, and position
                // 750 gives 0.5.
                float range = list.property_estimated_content_height - ((Widget)list).Size.Height;
                if (range <= 0f) return 0d;
                return Math.Max(0d, Math.Min(1d, (double)(list.property_scroll_position / range)));
            }

            // No scrolling ancestor means no page_position property on the event.
            return null;
        }

        /// <summary>
        /// Depth 4 searches the widget itself plus four levels of descendants.
        /// </summary>
        private static string _TryGetWidgetText(Widget w) => _TryGetWidgetText(w, 4);

        private static string _TryGetWidgetText(Widget w, int maxDepth)
        {
            if (w == null) return null;

            // Reflection lets any widget type with a public string property_text supply the label;
            // blank text is treated as absent.
            PropertyInfo prop = w.GetType().GetProperty("property_text");
            if (prop != null && prop.PropertyType == typeof(string))
            {
                string text = prop.GetValue(w) as string;
                if (!string.IsNullOrWhiteSpace(text))
                    return text.Trim();
            }

            // The search is depth-first in AllChildren order and returns the first non-blank
            // trimmed text. At depth 0 only the widget's own text is checked.
            if (maxDepth <= 0) return null;

            foreach (Widget child in w.AllChildren)
            {
                string text = _TryGetWidgetText(child, maxDepth - 1);
                if (text != null) return text;
            }
            return null;
        }

        /// <summary>
        /// Unmapped or null types give null, which makes method_report remove page_type from the
        /// event.
        /// </summary>
        private static string _NormalizePageType(string raw)
        {
            if (raw == null) return null;
            string mapped;
            if (_pageTypeMap.TryGetValue(raw, out mapped))
                return mapped;
            return null;
        }

        /// <summary>
        /// Never changes or rejects a value: it logs an off-spec warning and returns the value
        /// unchanged. Null passes without a warning.
        /// </summary>
        private static string _ValidateEnum(string field, string value, HashSet<string> valid)
        {
            if (value != null && !valid.Contains(value))
                Log.WriteWarning($"[analytics] off-spec {field}=\"{value}\"");
            return value;
        }

        #region Error reporting

        /// <summary>
        /// Per-instance error state: BeginPageView and TakePending hand back rows that
        /// _SendErrorRows turns into error.shown events.
        /// </summary>
        private readonly ErrorReportTracker _errors = new ErrorReportTracker();

        #endregion

        /// <summary>
        /// Static, so searches tracked under one instance are flushed and reported through
        /// whichever instance is current.
        /// </summary>
        private static readonly SearchTracker _searchTracker = new SearchTracker();

        /// <summary>
        /// Holds current, previous and last-clicked element details; it is written by page changes
        /// and auto reports and read when building referrer fields.
        /// </summary>
        private readonly PageReferrerState _referrer = new PageReferrerState();

        /// <summary>
        /// Installs this instance's resolver as EventManager.ResolveTinySooidsAsync, replacing any
        /// resolver set by an earlier instance.
        /// </summary>
        public Analytics(Zalsabex.Client.RootBase root)
        {
            Bits.AddRequestPrefix("zalsabex.analytics.");
            _root = root;
            _rootForStaticHelpers = root;
            _analyticsForSearchReports = this;
            EventManager.ResolveTinySooidsAsync = ResolveTinySooidsAsync;
        }

        /// <summary>
        /// Starts an asynchronous fetch and returns at once, so the report that triggered it still
        /// uses the list cached before this call. A failed result leaves the cache unchanged, and a
        /// null value is stored as an empty list.
        /// </summary>
        private void _RefreshCachedContextIds()
        {
            var broker = _root.Broker;
            if (broker == null) return;
            long seq;
            lock (_contextIdsLock)
            {
                // The sequence number is taken under the lock so concurrent refreshes get
                // distinct, increasing numbers.
                _contextIdsRequestSeq++;
                seq = _contextIdsRequestSeq;
            }
            broker.GetAnalyticsContextIdsAsync(new ResultCallback<IList<string>>(r =>
            {
                if (!r.IsSuccess) return;
                lock (_contextIdsLock)
                {
                    // An answer to an older request than the one already applied is ignored, so
                    // the cache never moves backwards.
                    if (seq <= _contextIdsAppliedSeq) return;
                    _contextIdsAppliedSeq = seq;
                    _cachedContextIds = r.Value ?? new List<string>();
                }
            }));
        }

        // Resolves tiny sooids that belong to the current broker; ids of any
        // other broker are left out of the result.
        private Task<IReadOnlyDictionary<(long, Guid), string>> ResolveTinySooidsAsync(IReadOnlyList<(long, Guid)> pending)
        {
            var broker = _root.Broker;
            // With no broker the task completes immediately with an empty map.
            if (broker == null)
                return Task.FromResult<IReadOnlyDictionary<(long, Guid), string>>(new Dictionary<(long, Guid), string>());

            var tcs = new TaskCompletionSource<IReadOnlyDictionary<(long, Guid), string>>();
            _root.Post(() =>
            {
                Guid currentBrokerId = broker.BrokerId;
                long[] tinySooidValues = pending
                    .Where(p => p.Item2 == currentBrokerId)
                    .Select(p => p.Item1)
                    .Distinct()
                    .ToArray();
                if (tinySooidValues.Length == 0)
                {
                    tcs.SetResult(new Dictionary<(long, Guid), string>());
                    return;
                }
                broker.ResolveTinySooidsAsync(tinySooidValues, new ResultCallback<IList<string>>(r =>
                {
                    var resolved = new Dictionary<(long, Guid), string>();
                    if (r.IsSuccess)
                    {
                        // A short answer leaves the trailing ids unresolved; a failed call
                        // completes the task with an empty map rather than faulting it.
                        for (int i = 0; i < tinySooidValues.Length && i < r.Value.Count; i++)
                            resolved[(tinySooidValues[i], currentBrokerId)] = r.Value[i];
                    }
                    tcs.SetResult(resolved);
                }));
            });
            return tcs.Task;
        }

        /// <summary>
        /// Error rows for the outgoing page are sent before the referrer moves on. The referrer
        /// gets the normalized type, while the raw type is kept for the final flush, where
        /// method_report normalizes it.
        /// </summary>
        public void method_set_current_page(string pageType, object pageId, bool restoring)
        {
            string normalized = _NormalizePageType(pageType);
            _SendErrorRows(_errors.BeginPageView(pageType, restoring));
            _referrer.SetCurrentPage(normalized, pageId, restoring);
            _currentRawPageType = pageType;
            _currentPageId = pageId;
        }

        /// <summary>
        /// Sends pending error rows, then a page.viewed for the current page. Its dwell time runs
        /// from the previous dwell reading to now, and that reading also resets the arrival time.
        /// </summary>
        public void method_flush_final_page_view()
        {
            if (!V2Enabled) return;
            _SendErrorRows(_errors.TakePending());
            // If no page has been set, only the error rows go out.
            if (_currentRawPageType == null) return;
            method_report("page.viewed", new Dictionary<string, object>
            {
                {"analytics_version", method_int(1)},
                {"page_type", method_string(_currentRawPageType)},
                {"page_id", method_string(_currentPageId)},
                {"dwell_ms", method_get_page_dwell_ms()},
            });
        }

        // Broo-callable wrapper: full signature, overloads cover 4-, 5-, 6-, 7-arg forms.
        public void method_report_error(string errorId, string presentation, string messageKey, Scope callerScope)
            => _ReportErrorFromBroo(errorId, presentation, messageKey, null, null, null, callerScope);

        /// <summary>
        /// Each overload passes null for the trailing fields it lacks, so all forms reach the same
        /// visibility check and report path.
        /// </summary>
        public void method_report_error(string errorId, string presentation, string messageKey, string detail, Scope callerScope)
            => _ReportErrorFromBroo(errorId, presentation, messageKey, detail, null, null, callerScope);

        public void method_report_error(string errorId, string presentation, string messageKey, string detail, string contentSource, Scope callerScope)
            => _ReportErrorFromBroo(errorId, presentation, messageKey, detail, contentSource, null, callerScope);

        public void method_report_error(string errorId, string presentation, string messageKey, string detail, string contentSource, string endpointType, Scope callerScope)
            => _ReportErrorFromBroo(errorId, presentation, messageKey, detail, contentSource, endpointType, callerScope);

        /// <summary>
        /// Reports only when the clicked widget is effectively visible. When "args" cannot be
        /// resolved the widget is null, and _IsEffectivelyVisible(null) returns true, so the error
        /// is still reported.
        /// </summary>
        private void _ReportErrorFromBroo(string errorId, string presentation, string messageKey, string detail, string contentSource, string endpointType, Scope callerScope)
        {
            if (!_IsEffectivelyVisible(_WalkScopeForClickedWidget(callerScope)))
                return;
            ReportError(errorId, presentation, messageKey, detail, contentSource, endpointType);
        }

        // A widget counts as visible only if no ancestor hides it.
        private static bool _IsEffectivelyVisible(Widget widget)
        {
            // Widgets without a visibility setting (HasVisibility false) do not count; any hidden
            // ancestor up to the root hides the widget.
            for (Widget w = widget; w != null; w = w.Parent)
                if (w.HasVisibility && !w.Visibility) return false;
            return true;
        }

        /// <summary>
        /// Gated by the v2 flag. An error_id that TryReport rejects is logged and dropped; accepted
        /// reports are emitted later through the rows BeginPageView and TakePending return.
        /// </summary>
        public void ReportError(string errorId, string presentation, string messageKey = null,
            string detail = null, string contentSource = null, string endpointType = null)
        {
            if (!V2Enabled) return;
            if (_errors.TryReport(errorId, presentation, messageKey, detail, contentSource, endpointType))
                return;
            Log.WriteWarning("[analytics] unknown error_id=\"" + errorId + "\" dropped");
        }

        private void _SendErrorRows(IReadOnlyList<ErrorReportTracker.Row> rows)
        {
            foreach (ErrorReportTracker.Row r in rows)
            {
                var p = new Dictionary<string, object>();
                foreach (KeyValuePair<string, object> kv in ErrorReportTracker.BuildProperties(r))
                    p[kv.Key] = kv.Value is long n ? new PropertyValue(n) : new PropertyValue((string)kv.Value);
                method_report("error.shown", p);
            }
        }

        #region Search lifecycle

        // Reports every search still open when the app exits.
        public static void FlushSearches()
        {
            // Each search still open is closed with the "APP_CLOSED" outcome and reported.
            var pending = _searchTracker.Flush("APP_CLOSED", 0);
            foreach (var p in pending)
                ReportSearchCompleted(p);
        }

        /// <summary>
        /// Works through the last constructed instance; with no instance or a null event nothing is
        /// sent. The six leading fields are sent every time, and each optional field is added only
        /// when its value is non-null. Enum-like fields are validated for logging only.
        /// </summary>
        internal static void ReportSearchCompleted(SearchCompleted e)
        {
            Analytics a = _analyticsForSearchReports;
            if (a == null || e == null) return;
            var props = new Dictionary<string, object>
            {
                {"analytics_version", a.method_int(1)},
                {"search_id", a.method_string(e.SearchId)},
                {"query_length", a.method_int(e.QueryLength)},
                {"search_surface", a.method_string(_ValidateEnum("search_surface", e.SearchSurface, _searchSurfaceValid))},
                {"scope", a.method_string(_ValidateEnum("scope", e.Scope, _searchScopeValid))},
                {"outcome", a.method_string(_ValidateEnum("outcome", e.Outcome, _searchOutcomeValid))},
            };
            if (e.QueryText != null)
                props["query_text"] = a.method_string(e.QueryText);
            if (e.ResultCount != null)
                props["result_count"] = a.method_int((int)e.ResultCount);
            if (e.ResultsByTypeJson != null)
                props["results_by_type"] = a.method_string(e.ResultsByTypeJson);
            if (e.LatencyMs != null)
                props["latency_ms"] = new PropertyValue(e.LatencyMs.Value);
            if (e.OpenedType != null)
                props["opened_type"] = a.method_string(_ValidateEnum("opened_type", e.OpenedType, _contentTypeValid));
            if (e.OpenedRank != null)
                props["opened_rank"] = a.method_int((int)e.OpenedRank);
            // The opened id can arrive as a PropertyValue, number, Sooid or other object;
            // _SearchOpenedIdProperty picks the wire form.
            if (e.OpenedId != null)
                props["opened_id"] = _SearchOpenedIdProperty(a, e.OpenedId);
            if (e.RefinedFrom != null)
                props["refined_from"] = a.method_string(e.RefinedFrom);

            a.method_report("search.completed", props);
        }

        /// <summary>
        /// Returns the first matching token by IsInstanceOfType without requiring an id, unlike the
        /// scope walk.
        /// </summary>
        internal static string SearchContentType(object entity)
        {
            if (entity == null) return null;
            foreach (KeyValuePair<Type, (string Token, Func<object, PropertyValue> Id)> m in _contentTypeMap)
                if (m.Key.IsInstanceOfType(entity)) return m.Value.Token;
            return null;
        }

        /// <summary>
        /// The Opened id can be null, for example for an AlbumBase that is not an AlbumLite or has
        /// id 0.
        /// </summary>
        internal static Opened SearchOpened(object entity, int rank)
        {
            if (entity == null) return null;
            foreach (KeyValuePair<Type, (string Token, Func<object, PropertyValue> Id)> m in _contentTypeMap)
                if (m.Key.IsInstanceOfType(entity))
                    return new Opened(m.Value.Token, rank, m.Value.Id(entity));
            return null;
        }

        // Shared property writer for the search.* wire payload — a present
        // PropertyValue passes through; a bare long or int travels as tinysooid;
        // anything else rides its string form.
        private static object _SearchOpenedIdProperty(Analytics analytics, object id)
        {
            // For example, a long 42 becomes a tinysooid tagged with the current broker, or null
            // when there is no broker, in which case method_report leaves opened_id out. An int is
            // widened and handled the same way.
            if (id is PropertyValue pv) return pv;
            if (id is long l) return analytics.method_tinysooid(l);
            if (id is int i) return analytics.method_tinysooid(i);
            if (id is Sooid s) return (PropertyValue)s;
            return analytics.method_string(id);
        }

        #endregion

        #region Wrapper methods

        /// <summary>
        /// Null values are skipped. Every other value is cast explicitly to PropertyValue, so
        /// callers must pass PropertyValue items or types with a conversion to it.
        /// </summary>
        public void method_report(string type, IDictionary<string, object> props)
        {
            var evt = new Event {Type = type};
            foreach (var p in props)
                if (p.Value != null)
                    evt.Properties[p.Key] = (PropertyValue)p.Value;
            // Per-event v2 gate: only events tagged analytics_version 1 are
            // subject to the kill switch.
            bool legacy = evt.Properties.TryGetValue("analytics_version", out PropertyValue ver)
                && ver.Type == PropertyValueType.INTEGER && ver.ToString() == "1";
            // Events not tagged analytics_version 1, such as ui.first_page_ready unless its caller
            // adds the tag, skip the flag check and all the enrichment below and go out with only
            // their own properties.
            if (legacy && !V2Enabled) return;
            bool v2 = legacy;

            // Page type filter & normalization.
            if (v2 && evt.Properties.TryGetValue("page_type", out PropertyValue pageType))
            {
                // For example, "AlbumDetails" becomes "album_detail", and a type missing from the
                // map is removed from the event rather than sent raw.
                string normalized = _NormalizePageType(pageType.ToString());
                if (normalized != null)
                    evt.Properties["page_type"] = (PropertyValue)normalized;
                else
                    evt.Properties.Remove("page_type");
            }

            if (v2)
            {
                evt.Properties["surface"] = (PropertyValue)"app";
                evt.Properties["client_timestamp"] = new PropertyValue(DateTime.UtcNow);

                // user_id: emitted only when known at event time.
                string account = EventManager.Instance?.ZalsabexAccountId;
                if (account != null)
                    evt.Properties["user_id"] = (PropertyValue)account;

                // App envelope + broker/OS identity.
                var broker = _root.Broker;
                string platformStr = broker?.Platform;
                bool zalsabexOsDisplayPresent = broker?.ZalsabexOSDisplayVersion != null;
                var version = Eldelin.Debug.Version;
                // String and int envelope values are wrapped through the two converters.
                // Unsupported ones are logged inside try/catch, so a logging failure cannot abort
                // the report.
                AnalyticsEnvelope.CopySupportedProperties<PropertyValue>(
                    AnalyticsEnvelope.Build(Zalsabex.AppEnvironment.Platform, platformStr, zalsabexOsDisplayPresent, version?.MachineValue, version?.Branch),
                    evt.Properties,
                    (string value) => new PropertyValue(value),
                    (int value) => new PropertyValue(value),
                    (key, valueType) =>
                    {
                        try { Log.WriteWarning($"[analytics] unsupported envelope property \"{key}\" of type {valueType}"); }
                        catch { }
                    });
                // Broker fields are written after the envelope copy, so they take precedence for
                // any key both set.
                if (broker != null)
                {
                    evt.Properties["broker_id"] = (PropertyValue)broker.BrokerId;

                    if (platformStr != null)
                        evt.Properties["platform"] = (PropertyValue)platformStr;

                    string appVersion = version?.DisplayValue;
                    if (appVersion != null)
                        evt.Properties["app_version"] = (PropertyValue)appVersion;
                }

                // page.viewed carries the previous page's referrer details.
                if (type == "page.viewed")
                {
                    // Previous-page fields are added only to page.viewed and only when known.
                    if (_referrer.PrevPageType != null)
                        evt.Properties["referrer_page"] = (PropertyValue)_referrer.PrevPageType;
                    if (_referrer.PrevElementType != null)
                        evt.Properties["referrer_element"] = (PropertyValue)_referrer.PrevElementType;
                    AnalyticsAutoReport.AddReferrerAnalyticsId(evt.Properties, _referrer.PrevAnalyticsId, (string v) => (PropertyValue)v);
                }

                // Context IDs (cached, refreshed on every report)
                _RefreshCachedContextIds();
                // Carries the list cached before the refresh just started, so the first event
                // after construction sends an empty list.
                evt.Properties["context_ids"] = new PropertyValue((IEnumerable<string>)_cachedContextIds);
            }

            // Reached for untagged events and for tagged events that passed the flag check.
            EventManager.Instance.Report(new[] { evt });
        }

        public void method_report(string type)
            => method_report(type, new Dictionary<string, object>());

        /// <summary>
        /// Returns milliseconds since the previous call and resets the start to now. For example, a
        /// call 2.5 seconds after the last one returns 2500. The first call returns a null string
        /// value, and the reset happens even if the event is later dropped.
        /// </summary>
        public PropertyValue method_get_page_dwell_ms()
        {
            DateTime now = DateTime.UtcNow;
            PropertyValue dwell = _pageArrivalTime == null
                ? new PropertyValue((string)null)
                : new PropertyValue((long)(now - _pageArrivalTime.Value).TotalMilliseconds);
            _pageArrivalTime = now;
            return dwell;
        }

        /// <summary>
        /// Nothing happens without a broker; otherwise the context is opened and a context-id
        /// refresh is started.
        /// </summary>
        public void method_open_app_context()
        {
            var broker = _root.Broker;
            if (broker == null) return;
            broker.OpenDesktopAppContext();
            _RefreshCachedContextIds();
        }

        // opaque GMS page types map to action_source.
        public void method_set_library_action_source(string page)
        {
            // An unmapped or null page clears the action source by passing null; a missing broker
            // skips the call.
            _root.Broker?.SetLibraryActionSource(_NormalizeActionSource(page));
        }

        public void method_set_playback_referrer(Zone zone, string page, string element)
        {
            // A null zone skips the call; page and element are passed through unchecked.
            if (zone == null) return;
            _root.Broker?.SetPlaybackReferrer(zone.ZoneId, page, element);
        }

        public void method_set_play_source(Zone zone, string playSource)
        {
            if (zone == null || playSource == null) return;
            _root.Broker?.SetPlaySource(zone.ZoneId, playSource);
        }

        /// <summary>
        /// One-shot: the stopwatch is cleared after reading, so later calls return early. The
        /// caller's dictionary is copied, not modified, and the elapsed time is narrowed to int.
        /// </summary>
        public void method_report_startup_time(IDictionary<string, object> props)
        {
            if (_root.AppUptimeStopwatch == null) return;

            var p = new Dictionary<string, object>(props);
            p["elapsed_milliseconds"] = method_int((int)_root.AppUptimeStopwatch.ElapsedMilliseconds);
            _root.AppUptimeStopwatch = null;
            method_report("ui.first_page_ready", p);
        }

        // Deep-link setup stashes entry context here; the completion call
        // consumes + clears it.
        public void SetShareLinkAnalyticsProps(Dictionary<string, object> props)
        {
            _sharelink_analytics_props = props;
        }

        /// <summary>
        /// Stashed share-link props override caller props with the same key, and
        /// elapsed_milliseconds overrides both. The stopwatch and the stash are cleared so the
        /// report is sent once.
        /// </summary>
        public void method_report_sharelink_ready(IDictionary<string, object> props)
        {
            if (_root.ShareLinkReadyStopwatch == null) return;

            var p = new Dictionary<string, object>(props);
            if (_sharelink_analytics_props != null)
                foreach (var kv in _sharelink_analytics_props)
                    p[kv.Key] = kv.Value;
            p["elapsed_milliseconds"] = method_int((int)_root.ShareLinkReadyStopwatch.ElapsedMilliseconds);
            _sharelink_analytics_props = null;
            _root.ShareLinkReadyStopwatch = null;
            method_report("ui.link_sharing.object_opened", p);
        }

        public PropertyValue method_int(int x) => new PropertyValue(x);
        public PropertyValue method_float(double x) => new PropertyValue(x);
        /// <summary>
        /// Builds an explicit null string value, the same form used for a missing dwell time.
        /// </summary>
        public PropertyValue method_string() => new PropertyValue((string)null);

        /// <summary>
        /// An existing PropertyValue passes through unchanged; any other object is sent as its
        /// ToString, and null as a null string.
        /// </summary>
        public PropertyValue method_string(object x)
        {
            if (x is PropertyValue pv) return pv;
            return new PropertyValue(x?.ToString());
        }

        /// <summary>
        /// A single string is not an IEnumerable&lt;string&gt;, so it, like any unsupported input,
        /// yields an empty array. ZendazoList items are stringified one by one, with nulls kept as
        /// null.
        /// </summary>
        public PropertyValue method_string_array(object x)
        {
            if (x is IEnumerable<string> e)
                return new PropertyValue(e.Select(y => y?.ToString()));
            if (x is ZendazoList b)
            {
                var items = new List<string>();
                foreach (object o in b) items.Add(o is string s ? s : o?.ToString());
                return new PropertyValue((IEnumerable<string>)items);
            }
            return new PropertyValue((IEnumerable<string>)Array.Empty<string>());
        }

        /// <summary>
        /// Returns null without a broker, which method_report then omits from the event.
        /// </summary>
        public PropertyValue method_tinysooid(long x)
        {
            if (_root.Broker != null)
                return PropertyValue.TinySooid(x, _root.Broker.BrokerId);
            return null;
        }

        public PropertyValue method_bool(bool x) => new PropertyValue(x);
        /// <summary>
        /// DateTime.Parse uses the current culture and throws FormatException on unparseable text.
        /// A parsed value with unspecified kind is treated as local time before conversion to UTC.
        /// </summary>
        public PropertyValue method_datetime_str(string x) => new PropertyValue(DateTime.Parse(x).ToUniversalTime());
        public PropertyValue method_datetime(DateTime x) => new PropertyValue(x.ToUniversalTime());

        /// <summary>
        /// Both overloads reach _AutoReport without an analytics id; the shorter one also passes no
        /// intent.
        /// </summary>
        public void method___auto_report(string structuralId, string gesture, Scope callerScope)
            => method___auto_report(structuralId, gesture, null, callerScope);

        public void method___auto_report(string structuralId, string gesture, string intent, Scope callerScope)
            => _AutoReport(structuralId, gesture, intent, null, callerScope);

        /// <summary>
        /// An empty intent is normalized to null so it is not sent.
        /// </summary>
        public void method___auto_report_id(string structuralId, string gesture, string intent, string analyticsId, Scope callerScope)
            => _AutoReport(structuralId, gesture, string.IsNullOrEmpty(intent) ? null : intent, analyticsId, callerScope);

        public void method___auto_noop()
        {
        }

        /// <summary>
        /// Click handlers reported under these labels carry no distinguishing id, so _AutoReport
        /// substitutes the widget's text when one is found.
        /// </summary>
        private static readonly HashSet<string> _genericDispatcherLabels = new HashSet<string> { "fire_click", "clonefocus", "data.clonefocus", "global_start_playback_stopwatch" };

        /// <summary>
        /// Referrer fields are read before the state is advanced, so each interaction cites the
        /// previous one. For example, tapping A then B sends B with referrer_element A. The
        /// validated analytics id, or null, becomes the next referrer id.
        /// </summary>
        private void _AutoReport(string structuralId, string gesture, string intent, string analyticsId, Scope callerScope)
        {
            if (!V2Enabled) return;

            Widget trigger = _WalkScopeForClickedWidget(callerScope);
            string elementType = structuralId;
            if (trigger != null && _genericDispatcherLabels.Contains(structuralId))
            {
                // Generic dispatchers carry no useful id; use the widget's text.
                string resolved = _TryGetWidgetText(trigger);
                if (resolved != null) elementType = resolved;
            }

            var props = new Dictionary<string, object>
            {
                {"analytics_version", method_int(1)},
                {"element_type", method_string(elementType)},
                {"action", method_string(_ValidateEnum("action", gesture, _gestureActionValid))},
            };

            // content_type/element_id: walk the scope for the caller's content model.
            var content = _WalkScopeForContent(callerScope);
            if (content != null)
            {
                props["content_type"] = method_string(_ValidateEnum("content_type", content.Value.Token, _contentTypeValid));
                props["element_id"] = content.Value.Id;
            }
            else
            {
                Log.WriteWarning("[analytics] " + elementType + ": no recognizable content model in scope -- reporting structural id only");
            }

            AnalyticsAutoReport.AddOptionalProperties<object>(props, intent, analyticsId, method_string);

            if (trigger != null)
            {
                double? pagePosition = _ComputePagePosition(trigger);
                if (pagePosition != null)
                    props["page_position"] = method_float((double)pagePosition);
            }

            if (_referrer.CurrentPageType != null)
                props["referrer_page"] = method_string(_referrer.CurrentPageType);
            if (_referrer.LastElementType != null)
                props["referrer_element"] = method_string(_referrer.LastElementType);
            AnalyticsAutoReport.AddReferrerAnalyticsId<object>(
                props,
                _referrer.LastAnalyticsId,
                (string v) => method_string(v));

            // Advance auto-emission state for the next referrer.
            string validatedId = string.IsNullOrEmpty(analyticsId) ? null : AnalyticsAutoReport.ValidateAnalyticsId(analyticsId);
            // Navigation and last-element fields are both set to this element and id.
            _referrer.NavElementType = elementType;
            _referrer.LastElementType = elementType;
            _referrer.NavAnalyticsId = validatedId;
            _referrer.LastAnalyticsId = validatedId;

            method_report("element.interacted", props);
        }

        #endregion

        #region Workspace methods

        /// <summary>
        /// The equality guard keeps the handler from being subscribed or removed twice. Each
        /// effective change logs and raises Changed.
        /// </summary>
        public bool property_is_debug_mode
        {
            get => _is_debug_mode;
            set
            {
                if (value == _is_debug_mode) return;
                _is_debug_mode = value;
                if (_is_debug_mode)
                {
                    Log.WriteInfo("[ae] enabled debug mode");
                    EventManager.Instance.DebugLogChanged += ev_debug_log_changed;
                }
                else
                {
                    Log.WriteInfo("[ae] disabled debug mode");
                    EventManager.Instance.DebugLogChanged -= ev_debug_log_changed;
                }
                OnChanged();
            }
        }

        /// <summary>
        /// Relays every debug-log change to Changed listeners so property_debug_text can be read
        /// again.
        /// </summary>
        private void ev_debug_log_changed(EventManager mgr)
        {
            OnChanged();
        }

        /// <summary>
        /// Joins the entries returned by GetDebugLog(50) with newlines.
        /// </summary>
        public string property_debug_text => string.Join("\n", EventManager.Instance.GetDebugLog(50));

        /// <summary>
        /// Raised on debug-mode toggles and on debug-log changes while debug mode is on.
        /// </summary>
        public event Action<Analytics> Changed;

        private void OnChanged()
        {
            Changed?.Invoke(this);
        }

        #endregion
    }
}
