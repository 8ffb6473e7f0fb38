using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;
using Zalsabex.ServiceProxies.DropsDiscovery;
using Base;

namespace Zalsabex.Broker.Music
{
    /// Pure assembly of an artist's drops: no RPCs, no instances, no state.
    /// The caller makes the calls; this type only SELECTS and ASSEMBLES over
    /// data it already holds.
    ///
    /// Shape rules:
    ///   - `ForYou` is null when no affinity track is a gap (nothing to
    ///     recommend); favorites-first ordering.
    ///   - `Essentials` is an empty list when no popular drops exist, never null.
    public static class DropsResultBuilder
    {
        public const int DefaultMaxEssentials = 30;
        public const int MaxPopularCount      = 100;
        /// Default "for you" track cap.
        public const int DefaultMaxForYouTracks = 5;

        /// The popular-drops request size for the bit's value: clamped 1..100.
        public static int PopularCount(int bit)
            => Math.Clamp(bit, 1, MaxPopularCount);


        /// The track ids the drops service is asked to count: the affinity
        /// tracks' distinct, non-empty Zalsabex track ids. null -> an empty list.
        public static IReadOnlyList<string> TrackIdsForCounts(IEnumerable<DropsHelpers.AffinityTrack> affinity)
        {
            if (affinity == null) return new List<string>();
            return affinity.Select(a => a.ZalsabexTrackId).Where(id => !string.IsNullOrEmpty(id))
                           .Distinct().ToList();
        }

        /// Assemble both sections of an artist's drops. `popularDrops` may be
        /// null (essentials is then empty).
        public static ArtistDrops Build(
            IList<DropsHelpers.AffinityTrack> affinity,
            DropCountsResponse                dropCounts,
            PopularDropsResponse              popularDrops,
            IReadOnlyList<string>             requestedCollections = null,
            int                               maxForYouTracks      = DefaultMaxForYouTracks,
            DropsTiming                       timing               = null,
            FeedResponse                      feed                 = null)
        {
            var beEss  = timing?.NowMs ?? 0;
            var essentials = BuildEssentials(popularDrops, requestedCollections, feed);
            timing?.Record("build_essentials", beEss);

            var beFy   = timing?.NowMs ?? 0;
            var forYou = BuildForYou(affinity, dropCounts, maxForYouTracks);
            timing?.Record("build_foryou_nudge", beFy);

            return new ArtistDrops { Essentials = essentials, ForYou = forYou,
                // null when there are no cards to stamp.
                UrlsExpire = popularDrops?.UrlsExpire };
        }

        /// A successful cards result builds the full answer; a failed one
        /// builds the answer without essentials, marked EssentialsFailed, with
        /// "for you" still built from the counts.
        public static ArtistDrops BuildFromCards(
            IList<DropsHelpers.AffinityTrack> affinity,
            DropCountsResponse                dropCounts,
            Result<PopularDropsResponse>      cards,
            IReadOnlyList<string>             requestedCollections = null,
            int                               maxForYouTracks      = DefaultMaxForYouTracks,
            DropsTiming                       timing               = null,
            FeedResponse                      feed                 = null)
        {
            if (cards.IsSuccess)
                return Build(affinity, dropCounts, cards.Value, requestedCollections, maxForYouTracks, timing, feed);
            // The feed is left out here, and null popular drops yield an empty essentials list,
            // not null.
            var failed = Build(affinity, dropCounts, null, requestedCollections, maxForYouTracks, timing);
            failed.EssentialsFailed = true;
            return failed;
        }

        /// The first non-blank requested collection, or null.
        static string _PreferredCollection(IReadOnlyList<string> requested)
        {
            if (requested == null) return null;
            foreach (var c in requested)
                if (!string.IsNullOrWhiteSpace(c)) return c;
            return null;
        }

        /// The essentials from the popular drops. When `feed` holds a drop,
        /// its essential is filled from the feed entry.
        public static IList<DropEssential> BuildEssentials(
            PopularDropsResponse  popularDrops,
            IReadOnlyList<string> requestedCollections = null,
            FeedResponse          feed                 = null)
        {
            var preferred = _PreferredCollection(requestedCollections);
            // Built before the empty check, so the feed is read even when no popular drops
            // arrived.
            var feedById  = DropsFeedJoin.ById(feed);
            var essentials = new List<DropEssential>();
            if (popularDrops?.Drops == null) return essentials;   // empty list, never null
            foreach (var drop in popularDrops.Drops)
            {
                // zalsabexTrackId is the essential's only actionable identity —
                // without it the card is dead; logged so it stays visible.
                if (string.IsNullOrWhiteSpace(drop.ZalsabexTrackId))
                {
                    Log.WriteWarning("[Drops] essential '{0}' has no zalsabexTrackId and was skipped — nothing on its card could have worked",
                        drop.Id);
                    continue;
                }
                var essential = new DropEssential
                {
                    ImageUrl         = drop.ImageUrl,
                    ZalsabexTrackId      = drop.ZalsabexTrackId,
                    DropId           = drop.Id,
                    DropTrackId      = drop.Playback?.MediaTrackId ?? drop.MediaTrackId,
                    Collection       = drop.Playback?.Collection ?? preferred,
                    CollectionStated = DropsLicensingRoute.PlaybackStatesVariant(
                        drop.Playback?.Collection, drop.Playback?.MediaTrackId),
                };
                // A drop with no Id is never joined to the feed.
                if (drop.Id != null && feedById.TryGetValue(drop.Id, out var ft))
                    DropsFeedJoin.Fill(essential, ft);
                essentials.Add(essential);
            }
            return essentials;
        }

        public static DropsForYou BuildForYou(
            IList<DropsHelpers.AffinityTrack> affinity,
            DropCountsResponse                dropCounts,
            int                               maxTracks = DefaultMaxForYouTracks)
        {
            // The pure selection lives in DropsHelpers.
            var gaps = DropsHelpers.DeriveGaps(affinity, ToCountMap(dropCounts));
            if (gaps.Count == 0) return null;   // no gaps — nothing to recommend

            var clump = DropsHelpers.DetectClump(gaps);
            return new DropsForYou {
                Count        = gaps.Count,
                // the winning grouping's kind rides along so the card can
                // pick its symbol/qualifier
                ClumpKind    = clump.Kind,
                ClumpLabel   = clump.Label,
                ClumpCount   = clump.Count,
                Headline     = DropsHelpers.DetectClumpHeadline(gaps),
                Tracks       = gaps.Take(maxTracks).Select(g => new DropGapTrack {
                                   ZalsabexTrackId = g.ZalsabexTrackId,
                                   Title       = g.Title,
                                   AlbumTitle  = g.AlbumTitle,
                                   ImageUrl    = g.ImageUrl,
                                   Year        = g.Year,
                                   MediaTrackId = g.DropTrackId,
                               }).ToList(),
            };
        }

        /// The counts response as a map by track id.
        static IReadOnlyDictionary<string, DropsHelpers.DropCountInfo> ToCountMap(DropCountsResponse dropCounts)
        {
            var map = new Dictionary<string, DropsHelpers.DropCountInfo>();
            if (dropCounts?.Tracks == null) return map;
            foreach (var t in dropCounts.Tracks)
                if (t.TrackId != null)
                    map[t.TrackId] = new DropsHelpers.DropCountInfo { DropTrackId = t.DropTrackId, DropCount = t.Count };
            return map;
        }
    }

}
