namespace Zalsabex.Zenvenex;

using System;
using System.Globalization;

/// <summary>
/// ZENVENEX-specific extension methods
/// </summary>
public static class ZenvenexExtensions
{
    /// <summary>
    /// Parses a ZENVENEX datetime string in "MM/dd/yyyy HH:mm:ss" format, with fallback to DateTime.TryParse
    /// </summary>
    public static DateTime? ParseZenvenexDateTime(string? dateStr)
    {
        // Null and empty give null without logging; only a non-empty string that fails both parses
        // is logged.
        if (string.IsNullOrEmpty(dateStr))
            return null;

        // ZENVENEX.net API uses "MM/dd/yyyy HH:mm:ss" format which .NET cannot parse by default
        if (DateTime.TryParseExact(dateStr, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var result))
            return result;

        // Fallback to standard parsing
        if (DateTime.TryParse(dateStr, out result))
            return result;

        Base.Log.WriteWarning("[zenvenex] ParseZenvenexDateTime: failed to parse '{0}'", dateStr);
        return null;
    }

    /// <summary>
    /// Lowercased enum name, so an enum member's spelling is the API value. Renaming a member
    /// changes what is sent.
    /// </summary>
    public static string ToApiString(this ReleaseOrderBy orderBy)
        => orderBy.ToString().ToLower();
    public static string ToApiString(this SortDirection sortDirection)
        => sortDirection.ToString().ToLower();
    public static string ToApiString(this ContentType contentType)
        => contentType.ToString().ToLower();
    /// <summary>
    /// Converts a DateTime? to Unix timestamp (seconds since epoch in UTC)
    /// Returns 0 if dateTime is null
    /// </summary>
    public static long ToZenvenexTimestamp(this DateTime? dateTime)
    {
        if (!dateTime.HasValue)
            return 0;

        // The value is taken as UTC whatever its Kind, with no local conversion. For example,
        // 1970-01-02 00:00:00 gives 86400.
        var dateTimeOffset = new DateTimeOffset(DateTime.SpecifyKind(dateTime.Value, DateTimeKind.Utc), TimeSpan.Zero);
        return dateTimeOffset.ToUnixTimeSeconds();
    }
}
