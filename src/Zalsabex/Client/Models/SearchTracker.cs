using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Zalsabex.Client.Models;

/// <summary>
/// Tracks user-initiated searches so analytics can report each one exactly once,
/// linking each to the search it refined. Abandoned searches are reported too
/// (outcome "abandoned") so the rate of refinements becomes measurable.
/// </summary>
internal sealed class SearchTracker
{
    // A search refined away sooner than this after its results showed is dropped.
    public const long SettleMs = 1000;

    // How long a promotion or a replaced search carries over to the next search.
    public const long PromotedWindowMs = 5000;

    // Longest query text kept.
    public const int MaxQueryLength = 200;

    public const string PageSurface = "page";

    public const string AllScope = "all";

    // Loose email shape; an email typed into search is never collected.
    private static readonly Regex EmailPattern = new(
        @"[^\s@]+@[^\s@]+\.[^\s@]+",
        RegexOptions.CultureInvariant | RegexOptions.NonBacktracking);

    private Search? _lastBegun;
    private string? _promotedId;
    private long _promotedAtMs;
    private Search? _pendingReplaced;
    private long _pendingReplacedAtMs;

    public static bool LooksLikeEmail(string text) => EmailPattern.IsMatch(text);

    // A forward navigation that brings the shell to the search surface is a fresh search.
    // Anything else leaves search.
    public static string PageNavigationEndReason(string direction, string? destinationPage)
        => direction == "FORWARD"
           && destinationPage == "unifiedsearch"
            ? "NEW_SEARCH"
            : "NAVIGATED_AWAY";

    // Landing on a search refines it; otherwise the popup was dismissed.
    public static string PopupLandedEndReason(string? landedSearchId)
        => landedSearchId is not null ? "SEARCH_REFINEMENT" : "X_PRESSED";

    public string Begin(string surface, string? terms, long nowMs)
    {
        var query = (terms ?? "").Trim();
        var search = new Search
        {
            Id = Guid.NewGuid().ToString(),
            Surface = surface,
            QueryLength = query.Length,
            // An email still counts as a search, but its text is never collected.
            QueryText = LooksLikeEmail(query) ? null : Cut(query),
        };

        // A promotion carries over only to a page-surface search begun within 5000 ms; an exact
        // 5000 ms gap still counts.
        if (_promotedId is not null && surface == PageSurface && nowMs - _promotedAtMs <= PromotedWindowMs)
        {
            search.PromotedFrom = _promotedId;
        }
        // Cleared on every Begin, so a promotion reaches the next search at most, whether or not
        // it was applied.
        _promotedId = null;
        if (_pendingReplaced is not null && _pendingReplaced.Surface == surface
                                         && nowMs - _pendingReplacedAtMs <= PromotedWindowMs)
        {
            search.Replaced = _pendingReplaced;
        }
        // A replaced search links only to the very next search, and only one on the same surface.
        _pendingReplaced = null;

        _open[search.Id] = search;
        _lastBegun = search;
        return search.Id;
    }

    public void Shown(string id, IReadOnlyDictionary<string, int> countsByType, long latencyMs, long nowMs,
                      IReadOnlyDictionary<string, int>? libraryCountsByType = null)
    {
        // Results for an id that has already ended or was never begun are ignored.
        if (!_open.TryGetValue(id, out var search)) return;
        // Both count maps are copied, so later changes to the caller's dictionaries do not alter
        // the report.
        search.CountsByType = new Dictionary<string, int>(countsByType);
        search.LibraryCountsByType = libraryCountsByType is null
            ? null
            : new Dictionary<string, int>(libraryCountsByType);
        search.LatencyMs = latencyMs;
        search.ShownAtMs = nowMs;
    }

    public void Failed(string id)
    {
        if (_open.TryGetValue(id, out var search)) search.Failed = true;
    }

    // The Library/All Scope toggle inside the open popup produces no nav event, so the
    // search reports live which scope it ended under. null / unknown id is a no-op.
    public void SetScope(string? id, bool onlyLibrary)
    {
        if (!string.IsNullOrEmpty(id) && _open.TryGetValue(id, out var search))
        {
            search.Scope = onlyLibrary ? "library" : AllScope;
        }
    }

    public SearchCompleted? End(string id, string reason, string scope, Opened? opened, long nowMs)
    {
        // Ending an id twice returns null the second time, so each search is reported at most
        // once.
        if (!_open.TryGetValue(id, out var search)) return null;

        search.Scope = scope;
        return Finish(search, reason, opened, nowMs);
    }

    public IReadOnlyList<SearchCompleted> Flush(string reason, long nowMs) =>
        _open.Values.ToList().Select(s => Finish(s, reason, null, nowMs)).OfType<SearchCompleted>().ToList();

    private SearchCompleted? Finish(Search search, string reason, Opened? opened, long nowMs)
    {
        // Removed before any early return, so even a dropped search is closed and cannot end
        // again.
        _open.Remove(search.Id);

        // A cancelled search is dropped, never reported.
        if (reason == "REQUEST_CANCELLED")
        {
            search.Dropped = true;
            return null;
        }
        if (reason == "NEW_SEARCH")
        {
            // Held even when this search is dropped below, so the next search still links back
            // through it.
            _pendingReplaced = search;
            _pendingReplacedAtMs = nowMs;
        }

        // Refinement splices this search into the chain of the most recently begun search, keeping
        // the older link beneath it.
        if (reason == "SEARCH_REFINEMENT" && _lastBegun is not null
            && !ReferenceEquals(_lastBegun, search))
        {
            if (search.Replaced is null)
            {
                search.Replaced = _lastBegun.Replaced;
            }
            _lastBegun.Replaced = search;
        }

        var wasRefinedAway = reason == "SEARCH_REFINEMENT" || reason == "NEW_SEARCH";
        // A failed search is always reported. Otherwise a refined-away search with no shown
        // results, or shown under 1000 ms before ending, is dropped; ending at 1500 ms after
        // showing at 800 ms drops it.
        if (wasRefinedAway && !search.Failed
            && (search.CountsByType is null || nowMs - search.ShownAtMs < SettleMs))
        {
            search.Dropped = true;
            return null;
        }

        var outcome = search.Failed ? "error" : OutcomeOf(reason);
        // Enter or See all promotes this search so the next page-surface search records it as
        // PromotedFrom.
        if (reason == "ENTER_PRESSED" || reason == "SEE_ALL")
        {
            _promotedId = search.Id;
            _promotedAtMs = nowMs;
        }

        // Under the Library scope the library counts are reported when present.
        var counts = search.Scope == "library" && search.LibraryCountsByType is not null
            ? search.LibraryCountsByType
            : search.CountsByType;

        var completed = new SearchCompleted(
            SearchId: search.Id,
            QueryText: search.QueryText,
            QueryLength: search.QueryLength,
            SearchSurface: search.Surface,
            Scope: search.Scope,
            ResultCount: counts?.Sum(kv => kv.Value),
            ResultsByTypeJson: counts is null ? null : ToJson(counts),
            LatencyMs: search.LatencyMs,
            Outcome: outcome,
            OpenedType: outcome == "opened" ? opened?.Type : null,
            OpenedRank: outcome == "opened" ? opened?.Rank : null,
            OpenedId: outcome == "opened" ? opened?.Id : null,
            RefinedFrom: search.PromotedFrom ?? LastKeptBefore(search));
        // Cleared after reporting so a finished search no longer holds the chain of older searches
        // in memory.
        search.Replaced = null;
        return completed;
    }

    // Walks back through the searches this one replaced to the nearest one that was reported.
    private static string? LastKeptBefore(Search search)
    {
        for (var older = search.Replaced; older is not null; older = older.Replaced)
        {
            // Dropped searches are skipped, so RefinedFrom names only a search that was actually
            // reported.
            if (!older.Dropped) return older.Id;
        }
        return null;
    }

    // Maps an end reason to the reported outcome.
    private static string OutcomeOf(string reason) => reason switch
    {
        "ITEM_CLICKED"
            or "KEYBOARD_SELECTION"
            or "RESULT_OPENED" => "opened",

        "ENTER_PRESSED"
            or "SEE_ALL"
            or "SEARCH_REFINEMENT"
            or "NEW_SEARCH" => "refined",

        _ => "abandoned",
    };

    // Clip to MaxQueryLength without splitting a surrogate pair.
    private static string Cut(string query)
    {
        if (query.Length <= MaxQueryLength) return query;

        // 199, not 200: never end the cut on a high surrogate.
        var end = char.IsHighSurrogate(query[MaxQueryLength - 1]) ? MaxQueryLength - 1 : MaxQueryLength;
        return query[..end];
    }

    // Sorted by key so the same counts always give the same JSON.
    private static string ToJson(Dictionary<string, int> counts)
    {
        var parts = counts
            .OrderBy(kv => kv.Key, StringComparer.Ordinal)
            .Select(kv => "\"" + kv.Key.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\":" + kv.Value);
        return "{" + string.Join(",", parts) + "}";
    }

    private readonly Dictionary<string, Search> _open = new();

    private sealed class Search
    {
        public string Id = "";
        public string Surface = "";
        public string Scope = "all";
        public string? QueryText;
        public int QueryLength;
        public Dictionary<string, int>? CountsByType;
        public Dictionary<string, int>? LibraryCountsByType;
        public long? LatencyMs;
        public long ShownAtMs;
        public bool Failed;
        public bool Dropped;
        public string? PromotedFrom;
        public Search? Replaced;
    }
}
