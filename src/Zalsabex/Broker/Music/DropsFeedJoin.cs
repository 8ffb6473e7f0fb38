using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Zalsabex.Broker.Api;
using Zalsabex.ServiceProxies.DropsDiscovery;

namespace Zalsabex.Broker.Music
{
    // The popular-drops descriptor and the feed describe the same drops, keyed
    // by drop id. Joins are by id, never position: the two lists are ordered
    // independently.
    public static class DropsFeedJoin
    {
        /// <summary>
        /// Start is the leading drop's id and Count the number of drops in the popular-drops
        /// response, so the feed request can cover the same drops.
        /// </summary>
        public readonly record struct Request(string FeedToken, string Start, int Count);

        // The leading drop of a popular-drops response names the feed to join.
        // Null when the feed token or drop id is absent.
        public static Request? RequestFor(PopularDropsResponse popularDrops)
        {
            var lead = popularDrops?.Drops?.FirstOrDefault();
            var token = FeedTokenOf(lead?.PlayerToken);
            // The lead is non-null here: a null lead yields a null token and returns before
            // lead.Id is read.
            if (token == null || string.IsNullOrEmpty(lead.Id)) return null;
            return new Request(token, lead.Id, popularDrops.Drops.Count);
        }

        // "qobuz-drops-weekly" of "qobuz-drops-weekly:f_o3_da:complete".
        public static string FeedTokenOf(string playerToken)
        {
            if (string.IsNullOrEmpty(playerToken)) return null;
            int i = playerToken.IndexOf(':');
            // A token with no ':' or one that begins with ':' has no feed part and gives null, so
            // such a drop is never joined.
            return i > 0 ? playerToken.Substring(0, i) : null;
        }

        public static IReadOnlyDictionary<string, FeedDrop> ById(FeedResponse feed)
        {
            var byId = new Dictionary<string, FeedDrop>(StringComparer.Ordinal);
            var drops = feed?.Drops;
            if (drops == null) return byId;
            foreach (var d in drops)
            {
                // TryAdd keeps the first drop for a repeated id; later duplicates and drops
                // without an id are dropped, never thrown on.
                if (!string.IsNullOrEmpty(d?.Id)) byId.TryAdd(d.Id, d);
            }
            return byId;
        }

        public static void Fill(DropEssential e, FeedDrop d)
        {
            e.ClipM4aUrl = Text(d.AacAudioUrl);
            e.ClipLengthMs = ClipLengthMs(d.Segments, d.CrossfadeMs);
            e.TrackTitle = Title(d.TrackTitle);
            e.AlbumTitle = Title(d.AlbumTitle);
            e.ReleaseYear = ReleaseYear(d.AlbumReleaseDate);
            // A sharer exists only with a non-blank username; an avatar alone does not make one.
            e.Sharer = Text(d.Username) is { } name
                ? new DropSharer { Username = name, AvatarUrl = Text(d.AvatarUrl) }
                : null;
            // Collection and track id are copied only as a pair, so an existing value is never
            // overwritten by half a variant.
            if (DropsLicensingRoute.PlaybackStatesVariant(d.Playback?.Collection, d.Playback?.MediaTrackId))
            {
                e.Collection = d.Playback.Collection;
                // The feed stated which collection and track played; both are
                // carried along and the collection is marked as stated.
                e.DropTrackId = d.Playback.MediaTrackId;
                e.CollectionStated = true;
            }
        }

        // The year of a 'YYYY-MM-DD' (or year-only 'YYYY') release date.
        // Null when absent or malformed.
        public static int? ReleaseYear(string releaseDate)
        {
            if (releaseDate == null || releaseDate.Length < 4) return null;
            // NumberStyles.None rejects signs and spaces, so "-999" or " 202" give null; "0000" is
            // also rejected by the year > 0 check.
            return int.TryParse(releaseDate.AsSpan(0, 4), NumberStyles.None, CultureInfo.InvariantCulture, out var year) && year > 0
                ? year
                : null;
        }

        public const double DefaultCrossfadeMs = 500.0;

        // The summed length of the clip's segments, crossfade overlaps
        // excluded. Null when any segment is invalid — negative start, no
        // positive span — or the total is outside 1 ms .. int.MaxValue.
        public static int? ClipLengthMs(IList<FeedDropSegment> segments, double? crossfadeMs)
        {
            if (segments == null || segments.Count == 0) return null;
            double ms = 0;
            foreach (var seg in segments)
            {
                if (seg == null || seg.TrackStartMs < 0 || seg.TrackEndMs <= seg.TrackStartMs) return null;
                ms += seg.TrackEndMs - seg.TrackStartMs;
            }
            // A missing, zero or negative crossfade falls back to 500 ms. Example: segments of
            // 10000 and 8000 ms with the default give 18000 - 500 = 17500.
            var xfade = crossfadeMs is > 0 ? crossfadeMs.Value : DefaultCrossfadeMs;
            // One overlap sits between each adjacent pair, so n segments lose n-1 crossfades; a
            // single segment loses none.
            ms -= xfade * (segments.Count - 1);
            // The sum is a double, so overflow shows up as an out-of-range total and returns null
            // instead of wrapping on the cast.
            return ms is >= 1 and <= int.MaxValue ? (int)Math.Round(ms) : null;
        }

        private static string Title(string s)
        {
            var t = Text(s);
            // The literal "Unknown" is treated like a blank title and becomes null.
            return t != null && t != "Unknown" ? t : null;
        }

        private static string Text(string s)
            => !string.IsNullOrWhiteSpace(s) ? s : null;
    }
}
