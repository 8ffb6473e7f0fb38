/*
 * Builds relative request paths with query strings for a discovery service, and keeps its base
 * URL, path segment, header name and size limits as constants. BuildPopularDropsPath and
 * BuildFeedPath build their strings with a StringBuilder and percent-escape each caller value with
 * Uri.EscapeDataString. HasAnyCollection uses the same blank-skipping test that the popular-drops
 * builder applies to collection filters. All members are static and share no state.
 */
using System;
using System.Text;

namespace Zalsabex.ServiceProxies.DropsDiscovery;

public static class DropsDiscoveryUrls
{
    public const string ProdBaseUrl = "https://drops-gateway.example/discovery";
    public const string DropCountsPath = "drop-counts";
    public const int MaxTrackIdsPerRequest = 500;
    public const string FeedTokenHeader = "X-Drops-Feed-Token";
    /// <summary>
    /// Upper bound that BuildFeedPath clamps its count to.
    /// </summary>
    public const int MaxFeedCount = 100;

    /// <summary>
    /// Returns true at the first entry that is not blank; a null list, an empty list or a list of
    /// only null or whitespace entries gives false.
    /// </summary>
    public static bool HasAnyCollection(System.Collections.Generic.IReadOnlyList<string> collections)
    {
        if (collections == null)
        {
            return false;
        }

        for (int collectionIndex = 0; collectionIndex < collections.Count; collectionIndex++)
        {
            string collection = collections[collectionIndex];

            if (!string.IsNullOrWhiteSpace(collection))
            {
                return true;
            }
        }

        return false;
    }

    public static string BuildPopularDropsPath(
        string performerId,
        System.Collections.Generic.IReadOnlyList<string> collections,
        int count,
        string? after = null,
        string? start = null,
        string? before = null)
    {
        StringBuilder path = new();
        path.Append("performers/").Append(Uri.EscapeDataString(performerId)).Append("/popular-drops?");

        if (collections != null)
        {
            for (int collectionIndex = 0; collectionIndex < collections.Count; collectionIndex++)
            {
                string collection = collections[collectionIndex];

                if (!string.IsNullOrWhiteSpace(collection))
                {
                    // Each collection parameter ends with '&', and count is always appended next,
                    // so the query never ends with a stray separator; repeated collections become
                    // repeated keys.
                    path.Append("collection=").Append(Uri.EscapeDataString(collection)).Append('&');
                }
            }
        }

        // Count goes in unclamped here, unlike in the feed path.
        path.Append("count=").Append(count);

        if (!string.IsNullOrEmpty(start))
        {
            path.Append("&start=").Append(Uri.EscapeDataString(start));
        }

        if (!string.IsNullOrEmpty(after))
        {
            path.Append("&after=").Append(Uri.EscapeDataString(after));
        }

        if (!string.IsNullOrEmpty(before))
        {
            path.Append("&before=").Append(Uri.EscapeDataString(before));
        }

        return path.ToString();
    }

    public static string BuildFeedPath(string? start, int count)
    {
        StringBuilder path = new("feed?count=");
        // A count of 0 becomes 1 and 250 becomes 100, so the path is "feed?count=100".
        path.Append(System.Math.Clamp(count, 1, MaxFeedCount));

        if (!string.IsNullOrEmpty(start))
        {
            path.Append("&start=").Append(Uri.EscapeDataString(start));
        }

        return path.ToString();
    }
}
