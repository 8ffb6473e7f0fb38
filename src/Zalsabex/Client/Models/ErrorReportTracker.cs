using System;
using System.Collections.Generic;

namespace Zalsabex.Client.Models;

/// <summary>
/// Aggregates error-surface analytics reports within a page view: rows are deduplicated by
/// (error id, detail, content source, endpoint type) and counted rather than
/// reported per occurrence, and the accumulated rows are taken for transmission when the user
/// moves to a new page view.
/// </summary>
public sealed class ErrorReportTracker
{
    /// <summary>Maximum length of a <c>detail</c> property; longer strings are truncated.</summary>
    public const int MaxDetailLength = 200;

    /// <summary>One aggregated error report row.</summary>
    public sealed class Row
    {
        public Row(string errorId, string presentation, string messageKey, string detail,
            string contentSource, string endpointType, string pageType)
        {
            ErrorId = errorId;
            Presentation = presentation;
            MessageKey = messageKey;
            Detail = detail;
            ContentSource = contentSource;
            EndpointType = endpointType;
            PageType = pageType;
            RepeatCount = 1;
        }

        public string ErrorId { get; }
        public string Presentation { get; }
        public string MessageKey { get; }
        public string Detail { get; }
        public string ContentSource { get; }
        public string EndpointType { get; }
        public string PageType { get; }
        public int RepeatCount { get; internal set; }
    }

    private static readonly Dictionary<string, string> _presentations = _BuildPresentations();

    private static Dictionary<string, string> _BuildPresentations()
    {
        var dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var name in Enum.GetNames(typeof(ErrorPresentation)))
        {
            dict[name] = name.ToLowerInvariant();
        }
        return dict;
    }

    private readonly Dictionary<(string ErrorId, string Detail, string ContentSource, string EndpointType), Row> _rows = new();
    private readonly List<Row> _order = new();
    private string _pageType;

    /// <summary>
    /// Records an error occurrence. Returns <c>false</c> when the error id is not in the error
    /// catalog, in which case nothing is recorded. Repeated occurrences of the same row are
    /// counted on the existing row.
    /// </summary>
    public bool TryReport(string errorId, string presentation, string messageKey, string detail,
        string contentSource, string endpointType)
    {
        if (errorId == null || !ErrorCatalog.ById.TryGetValue(errorId, out var entry))
        {
            return false;
        }

        // Truncation happens before the key is built, so two details that share their first 200
        // characters count as one row. An empty detail becomes null.
        var truncatedDetail = _Truncate(detail);
        var contentSourceValue = _NullIfEmpty(contentSource);
        var endpointTypeValue = _NullIfEmpty(endpointType);
        // Empty content source or endpoint type is stored as null, so "" and null fall into the
        // same row and neither is sent as a property.
        var rowKey = (errorId, truncatedDetail, contentSourceValue, endpointTypeValue);

        if (_rows.TryGetValue(rowKey, out var existing))
        {
            existing.RepeatCount++;
            return true;
        }

        // Presentation, message key and page type do not form part of the key, so a repeat keeps
        // the values from the first occurrence even when its own values differ.
        var row = new Row(errorId,
            _ResolvePresentation(presentation, entry),
            string.IsNullOrEmpty(messageKey) ? entry.MessageKey : messageKey,
            truncatedDetail,
            contentSourceValue,
            endpointTypeValue,
            _pageType);
        _rows[rowKey] = row;
        // This list keeps rows in their first-seen order, because dictionary enumeration order is
        // not guaranteed.
        _order.Add(row);
        return true;
    }

    /// <summary>
    /// Starts a new page view, returning the rows accumulated during the previous one. When
    /// <paramref name="restoring"/> is set and the page type is unchanged, nothing is taken.
    /// </summary>
    public IReadOnlyList<Row> BeginPageView(string rawPageType, bool restoring)
    {
        // A restore that lands on the same page type keeps counting into the current rows instead
        // of flushing them.
        if (restoring && string.Equals(rawPageType, _pageType, StringComparison.Ordinal))
        {
            return Array.Empty<Row>();
        }
        // Rows are taken before the page type changes. Rows already recorded keep the previous
        // page type, which is copied into each row when it is created.
        var previous = TakePending();
        _pageType = rawPageType;
        return previous;
    }

    /// <summary>Takes the rows accumulated for the current page view, for transmission.</summary>
    public IReadOnlyList<Row> TakePending()
    {
        if (_order.Count == 0)
        {
            return Array.Empty<Row>();
        }
        // A copy is returned, so the caller's list is not affected by later reports.
        var rows = _order.ToArray();
        // Both collections are cleared together, because a row left in the dictionary would keep
        // counting repeats that are never sent.
        _order.Clear();
        _rows.Clear();
        return rows;
    }

    /// <summary>Builds the analytics properties payload for a row.</summary>
    public static Dictionary<string, object> BuildProperties(Row row)
    {
        var properties = new Dictionary<string, object>
        {
            ["analytics_version"] = 1L,
            ["error_id"] = row.ErrorId,
            ["presentation"] = row.Presentation,
            ["message_key"] = row.MessageKey,
            ["repeat_count"] = (long)row.RepeatCount,
        };
        if (row.PageType != null) properties["page_type"] = row.PageType;
        if (row.Detail != null) properties["detail"] = row.Detail;
        if (row.ContentSource != null) properties["content_source"] = row.ContentSource;
        if (row.EndpointType != null) properties["endpoint_type"] = row.EndpointType;
        return properties;
    }

    private static string _ResolvePresentation(string presentation, ErrorCatalogEntry entry)
    {
        // The case-insensitive lookup maps any casing of an ErrorPresentation name to its
        // lowercase form. A null or unknown value falls back to the catalog entry's presentation.
        if (presentation != null && _presentations.TryGetValue(presentation, out var resolved))
        {
            return resolved;
        }
        return entry.Presentation.ToString().ToLowerInvariant();
    }

    private static string _NullIfEmpty(string value) => string.IsNullOrEmpty(value) ? null : value;

    private static string _Truncate(string detail)
    {
        if (string.IsNullOrEmpty(detail)) return null;
        return detail.Length > MaxDetailLength ? detail.Substring(0, MaxDetailLength) : detail;
    }
}
