using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalsabex.Client.Models;

/// <summary>
/// Pure transforms over the automatic screen/nav-item report properties.
/// </summary>
internal static class AnalyticsAutoReport
{
    /// <summary>
    /// Applies to the whole dotted id, including the ".invalid" suffix on a rejected one.
    /// </summary>
    private const int MaxAnalyticsIdLength = 64;
    private const string InvalidSuffix = "invalid";

    /// <summary>
    /// Adds the present automatic-event fields: a null intent or an empty analytics ID
    /// is dropped (an absent key beats a junk value). An analytics ID that isn't a
    /// valid token is sent in its invalid form.
    /// </summary>
    internal static void AddOptionalProperties<TProperty>(
        IDictionary<string, TProperty> properties, string? intent,
        string? analyticsId, Func<string, TProperty> wrap)
    {
        if (intent is not null)
            properties["intent"] = wrap(intent);
        // An empty id is dropped here, never sent as "invalid"; ValidateAnalyticsId itself would
        // turn "" into "invalid".
        if (!string.IsNullOrEmpty(analyticsId))
            properties["analytics_id"] = wrap(ValidateAnalyticsId(analyticsId));
    }

    /// <summary>Adds the referrer's own analytics ID; dropped when null.</summary>
    internal static void AddReferrerAnalyticsId<TProperty>(
        IDictionary<string, TProperty> properties, string? referrerAnalyticsId,
        Func<string, TProperty> wrap)
    {
        if (referrerAnalyticsId is not null)
            properties["referrer_analytics_id"] = wrap(referrerAnalyticsId);
    }

    /// <summary>
    /// Returns the id itself when it is a valid token — nonempty dot-separated
    /// [a-z0-9_] segments, at most 64 characters — otherwise its valid leading
    /// segments followed by ".invalid", clamped to 64 characters, or "invalid" alone.
    /// </summary>
    internal static string ValidateAnalyticsId(string id)
    {
        // Everything after the first dot is lowercased; the leading segment is kept as given.
        var nsEnd = id.IndexOf('.');
        // With no dot the id is left as given, so an uppercase single segment fails validation.
        if (nsEnd >= 0)
            id = id[..(nsEnd + 1)] + id[(nsEnd + 1)..].ToLowerInvariant();

        // A valid input is ≤ 64 chars and passes as itself.
        var valid = id.Split('.');
        var count = 0;
        // Counts the leading run of valid segments; the first bad segment stops it, and later good
        // ones are discarded.
        while (count < valid.Length && IsIdSegment(valid[count]))
            count++;
        // An id of exactly 64 characters still passes unchanged.
        if (count == valid.Length && id.Length <= MaxAnalyticsIdLength)
            return id;

        // The result stays ≤ 64: the truncation is re-clamped until the error code fits.
        while (count > 0 && string.Join(".", valid, 0, count).Length + 1 + InvalidSuffix.Length > MaxAnalyticsIdLength)
            count--;
        // Example: "nav.Bad" yields "nav.invalid"; a first segment of 60 characters with a bad
        // second one trims to "invalid", since 60 + 8 exceeds 64.
        return count == 0 ? InvalidSuffix : string.Join(".", valid, 0, count) + "." + InvalidSuffix;
    }

    private static bool IsIdSegment(string segment)
    {
        if (segment.Length == 0) return false;
        foreach (var c in segment)
        {
            // Plain ASCII only; uppercase letters, hyphens and non-ASCII characters make the
            // segment invalid.
            if ((c < 'a' || c > 'z') && (c < '0' || c > '9') && c != '_') return false;
        }
        return true;
    }
}
