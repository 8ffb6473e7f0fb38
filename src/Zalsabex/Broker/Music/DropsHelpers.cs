using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Base;
using Zalsabex.BitsManagement;
using Zalsabex.Broker.Api;
using Zalsabex.ServiceProxies.DropsDiscovery;

namespace Zalsabex.Broker.Music
{
    /// Pure helpers for the drops rail's "for you" gap and clumping signals.
    ///
    /// No RPCs, no instances, no state: these functions only SELECT and COUNT
    /// over data they already hold.
    public static class DropsHelpers
    {
        /// What the drops service knows about a track: the id of the
        /// drops-capable track it matched, plus the count of drops already
        /// made of it. DropTrackId == null <=> the service matched the track
        /// to no drops-capable drop.
        public struct DropCountInfo
        {
            public string DropTrackId;
            public int    DropCount;

            /// True when the service matched this track to a drops-capable drop.
            public bool IsDropsCapable => DropTrackId != null;
        }

        /// An artist's library track with its affinity data. DropTrackId is
        /// filled in after the counts roundtrip.
        public struct AffinityTrack
        {
            public string ZalsabexTrackId;
            public string Title;
            public string AlbumTitle;
            public int?   Year;
            public bool   IsFavorite;
            public string DropTrackId;   // null until the counts roundtrip fills it
            public string ImageUrl;
        }

        /// The gap list: the artist's drops-capable tracks that no drop has
        /// been made of yet (DropCount 0), matched by Zalsabex track id and
        /// ordered favorites first.
        public static List<AffinityTrack> DeriveGaps(
            IEnumerable<AffinityTrack> affinity,
            IReadOnlyDictionary<string, DropCountInfo> dropCounts)
        {
            var gaps = new List<AffinityTrack>();
            if (affinity == null) return gaps;

            foreach (var track in affinity)
            {
                if (string.IsNullOrEmpty(track.ZalsabexTrackId)) continue;
                // A null map here throws; callers pass one built by ToCountMap, which is never
                // null. Ids the service did not answer for are skipped, not treated as gaps.
                if (!dropCounts.TryGetValue(track.ZalsabexTrackId, out var c)) continue;
                // DropCount 0 on a drops-capable track = the gap.
                if (!c.IsDropsCapable || c.DropCount != 0) continue;

                // AffinityTrack is a struct, so this is a copy; setting DropTrackId leaves the
                // caller's sequence untouched.
                var gap = track;
                gap.DropTrackId = c.DropTrackId;   // carry it into the card's state
                gaps.Add(gap);
            }

            // Favorites surface first; OrderBy is stable, so the affinity
            // order holds within either group.
            return gaps.OrderByDescending(t => t.IsFavorite).ToList();
        }

        /// The winning grouping of a gap list: its kind ("album", "decade",
        /// "favorites" or "plain"), its label and its track count.
        public readonly struct Clump
        {
            public Clump(string kind, string label, int count)
            { Kind = kind; Label = label; Count = count; }
            public string Kind { get; }
            public string Label { get; }
            public int    Count { get; }
        }

        /// The clump rule: an album or decade group qualifies when it holds at
        /// least half of the gaps (and at least 2); album beats decade. With no
        /// qualifying group, "favorites" when every gap is a favorite, else
        /// "plain".
        public static Clump DetectClump(IReadOnlyList<AffinityTrack> gaps)
        {
            if (gaps == null || gaps.Count == 0) return new Clump("plain", null, 0);

            // Half rounded up, never below 2: 3 gaps need 2, 4 need 2, 5 need 3, 1 needs 2, so a
            // single gap never forms a group.
            var threshold = Math.Max(2, (gaps.Count + 1) / 2);   // ceil(n/2), floor 2

            // Ties on count go to the group met first, since OrderByDescending is stable. Titles
            // group by exact, case-sensitive match.
            var album = gaps.Where(t => !string.IsNullOrEmpty(t.AlbumTitle))
                            .GroupBy(t => t.AlbumTitle)
                            .OrderByDescending(g => g.Count())
                            .FirstOrDefault();
            // Album is tried before decade, so a qualifying album wins even when a decade group is
            // larger.
            if (album != null && album.Count() >= threshold)
                return new Clump("album", album.Key, album.Count());

            // Years of 0 or below and missing years are left out. Integer division floors to the
            // decade: 1987 becomes 1980.
            var decade = gaps.Where(t => t.Year.HasValue && t.Year.Value > 0)
                             .GroupBy(t => t.Year.Value / 10 * 10)
                             .OrderByDescending(g => g.Count())
                             .FirstOrDefault();
            if (decade != null && decade.Count() >= threshold)
                return new Clump("decade", decade.Key.ToString(CultureInfo.InvariantCulture), decade.Count());

            // Reached only when no group qualifies, so a favorites headline never hides an album
            // or decade.
            if (gaps.All(t => t.IsFavorite))
                return new Clump("favorites", null, gaps.Count);

            return new Clump("plain", null, gaps.Count);
        }

        /// The gap headline, by the same grouping rule as DetectClump: never
        /// "1 tracks", and an album or decade named only when its group
        /// qualifies. Pure.
        public static string DetectClumpHeadline(IReadOnlyList<AffinityTrack> gaps)
        {
            if (gaps == null || gaps.Count == 0) return null;

            // This repeats DetectClump's rule step for step; a change to one must be made in the
            // other, or the headline and the clump kind disagree.
            var threshold = Math.Max(2, (gaps.Count + 1) / 2);   // ceil(n/2), floor 2

            var album = gaps.Where(t => !string.IsNullOrEmpty(t.AlbumTitle))
                            .GroupBy(t => t.AlbumTitle)
                            .OrderByDescending(g => g.Count())
                            .FirstOrDefault();
            if (album != null && album.Count() >= threshold)
                return $"{Tracks(album.Count())} from “{album.Key}” {Unshared(album.Count())}";

            var decade = gaps.Where(t => t.Year.HasValue && t.Year.Value > 0)
                             .GroupBy(t => t.Year.Value / 10 * 10)
                             .OrderByDescending(g => g.Count())
                             .FirstOrDefault();
            if (decade != null && decade.Count() >= threshold)
                return $"{Tracks(decade.Count())} from the {decade.Key}s {Unshared(decade.Count())}";

            // The count is written as a bare number here, so a single favorite reads "1 of your
            // favorites hasn't been shared yet".
            if (gaps.All(t => t.IsFavorite))
                return $"{gaps.Count} of your favorites {Unshared(gaps.Count)}";

            return $"{Tracks(gaps.Count)} {Unshared(gaps.Count)}";
        }

        /// "N track[s]", singular for 1.
        static string Tracks(int n)                  => n == 1 ? "1 track" : $"{n} tracks";
        /// Singular for a gap of 1.
        static string Unshared(int n)                => n == 1 ? "hasn’t been shared yet" : "haven’t been shared yet";
    }

    /// Diagnostic timing instrument for artist-page drops resolution. Inert
    /// unless the gate is on: the gate is EITHER `PT.Enabled` OR the
    /// `zalsabex.broker.essentials.timing` Bits flag. Every line it writes starts
    /// with "[drops timing]" so a log grep finds the whole trace.
    public sealed class DropsTiming
    {
        /// <summary>
        /// Shared by every instance and thread; the info line is written only when the decision
        /// differs from the last one stored, so repeated opens with the same gate stay quiet.
        /// </summary>
        static int _logged;   // 0 unknown, 1 armed, 2 inert — the decision, logged when it changes

        readonly Stopwatch _sw = Stopwatch.StartNew();
        readonly ConcurrentBag<(string Name, long Offset, long Span)> _spans =
            new ConcurrentBag<(string Name, long Offset, long Span)>();

        DropsTiming() { }

        /// One open of the artist page: reads the gate once and returns an
        /// armed instance, or null when timing is off.
        ///
        /// The bit read is best-effort: a failure is logged at debug level and
        /// leaves timing off, so the diagnostic never breaks resolution.
        public static DropsTiming StartIfEnabled()
        {
            var on = false;
            try
            {
                // PT.Enabled is checked first, so the bit is not read at all while perf timers are
                // on.
                on = PT.Enabled || Bits.Get("zalsabex.broker.essentials.timing").GetBool(false);
            }
            catch (Exception e)
            {
                Base.Log.WriteDebug("[drops timing] could not read the arming bit: {0}", e.Message);
            }
            // Exchange stores the new state and returns the old one in one step, so two concurrent
            // opens cannot both see a change that only one of them made.
            if (Interlocked.Exchange(ref _logged, on ? 1 : 2) != (on ? 1 : 2))
                Base.Log.WriteInfo("[drops timing] {0} (perftimers={1}, zalsabex.broker.essentials.timing bit={2})",
                    on ? "ARMED — one block per artist-page open" : "off",
                    PT.Enabled, on && !PT.Enabled);
            return on ? new DropsTiming() : null;
        }

        /// One timed span: its name and its start, in ms since the open.
        public readonly struct Span
        {
            public readonly string Name;
            public readonly long   Offset;
            public Span(string name, long offset) { Name = name; Offset = offset; }
        }

        /// Open a span; pair with End. Wall time since StartIfEnabled, in ms.
        public Span Begin(string name) => new Span(name, _sw.ElapsedMilliseconds);
        public void End(Span s)
        {
            var now = _sw.ElapsedMilliseconds;
            // Spans can be ended from continuations on other threads, hence the concurrent bag.
            _spans.Add((s.Name, s.Offset, now - s.Offset));
        }
        /// Record a span that ends NOW given the offset captured when it began.
        public void Record(string name, long offsetMs)
            => _spans.Add((name, offsetMs, _sw.ElapsedMilliseconds - offsetMs));

        /// Wall time since the open, in ms.
        public long NowMs => _sw.ElapsedMilliseconds;

        /// Span names recorded so far in this open.
        internal string[] SpanNames => _spans.Select(s => s.Name).ToArray();

        /// Wrap a started task so its COMPLETION is the span's end. Returns a
        /// task with the same outcome, so call sites stay one-liners.
        public Task<T> Track<T>(string name, Task<T> task)
        {
            // A null task yields null, so a caller awaiting the result must not pass null.
            if (task == null) return null;
            var span = Begin(name);
            // The continuation returns the original task, and Unwrap hands back its result, fault
            // or cancellation unchanged; CancellationToken.None keeps the span's end from being
            // skipped.
            return task.ContinueWith(t => { End(span); return t; },
                                     CancellationToken.None,
                                     TaskContinuationOptions.ExecuteSynchronously,
                                     TaskScheduler.Default).Unwrap();
        }

        /// The one info line, built from the spans recorded before the call,
        /// ordered by start. The stopwatch keeps running; only this
        /// serialization reads a snapshot.
        public void Log(string what, long performerId,
                        int libraryTracks, int affinityTracks, int countIds)
        {
            var wall = _sw.ElapsedMilliseconds;
            var snap = _spans.ToArray();
            // The bag keeps no order; ties on start are broken by name so the same spans always
            // print in the same order.
            Array.Sort(snap, (a, b) => a.Offset != b.Offset
                ? a.Offset.CompareTo(b.Offset)
                : string.CompareOrdinal(a.Name, b.Name));
            long sum = 0;
            foreach (var s in snap) sum += s.Span;

            var sb = new System.Text.StringBuilder();
            // Overlapped is sum minus wall: spans of 40ms and 30ms inside a 50ms open give 20ms,
            // the time spent in parallel. It goes negative when gaps between spans outweigh
            // overlap.
            sb.Append("[drops timing] ").Append(what).Append(" performer=").Append(performerId)
              .Append("  WALL=").Append(wall).Append("ms")
              .Append("  sum-of-parts=").Append(sum).Append("ms")
              .Append("  overlapped=").Append(sum - wall).Append("ms")
              .Append("  | librarytracks=").Append(libraryTracks)
              .Append(" affinity=").Append(affinityTracks)
              .Append(" countids=").Append(countIds);
            foreach (var s in snap)
                sb.Append('\n').Append("    +").Append(s.Offset).Append("ms")
                  .Append(new string(' ', Math.Max(1, 9 - s.Offset.ToString().Length)))
                  .Append(s.Name)
                  .Append(new string(' ', Math.Max(1, 22 - s.Name.Length)))
                  .Append(s.Span).Append("ms");
            Base.Log.WriteInfo(sb.ToString());
        }
    }
}
