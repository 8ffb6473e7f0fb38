using System.Collections.Generic;
using Eldelin;

namespace Zalsabex.Client.Models
{
    // Pure maths for the disc ruler. Runs() walks the rows in layout order and
    // collapses consecutive rows that share the same disc number into a single
    // span. A row without a disc number joins the span it sits in.
    public static class DiscRuler
    {
        // Below this many distinct discs the ruler hides.
        public const int MinDiscs = 4;

        // Each tuple is (discnumber, firstrow, rowcount). Returns empty when no
        // row carries a disc number.
        public static List<(int disc, int firstrow, int count)> Runs(IReadOnlyList<int?> rowdiscs)
        {
            // Find the first tagged disc so leading untagged rows join its span instead of
            // starting one of their own.
            List<(int, int, int)> runs = [];
            int? filled = null;
            foreach (var d in rowdiscs)
                if (d != null)
                {
                    filled = d;
                    break;
                }
            if (filled == null)
                return runs;

            int start = 0, count = 0, runDisc = filled.Value;
            for (int i = 0; i < rowdiscs.Count; i++)
            {
                var raw = rowdiscs[i];
                // An untagged row takes the current span's disc, so it never breaks a run; rows
                // [null, 1, null, 2] give (1,0,3), (2,3,1).
                int d = raw ?? runDisc;
                if (d != runDisc)
                {
                    // Guards the first row only: count is zero there when the first row already
                    // differs from nothing.
                    if (count > 0)
                        runs.Add((runDisc, start, count));
                    runDisc = d;
                    start = i;
                    count = 0;
                }
                count++;
            }
            if (count > 0)
                runs.Add((runDisc, start, count));
            return runs;
        }

        // Mode decision:
        //
        //   None   — a show set, or fewer than MinDiscs distinct discs on screen.
        //   Years  — every disc has a year, the years never decrease in disc
        //            order, and they are not all the same.
        //   Discs  — otherwise.
        //
        // years: disc → year (null when untagged).
        public static DiscRulerMode Mode(
            bool isshowset,
            IEnumerable<int> discsonscreen,
            IReadOnlyDictionary<int, int?> years)
        {
            if (isshowset)
                return DiscRulerMode.None;

            // Decided over the distinct discs on screen, in ascending order.
            SortedSet<int> discs = new(discsonscreen);
            if (discs.Count < MinDiscs)
                return DiscRulerMode.None;

            // Tracks the last year seen; a smaller year later in disc order means years decrease,
            // which falls back to Discs.
            int mindisc = int.MinValue;
            int? prev = null;
            foreach (int id in discs)
            {
                if (!years.TryGetValue(id, out int? y) || y == null || y.Value < mindisc)
                    return DiscRulerMode.Discs;
                // Keeps the first disc's year so the end can tell whether all years were equal.
                prev ??= y;
                mindisc = y.Value;
            }

            // Years only when the first and last differ; with non-decreasing years that means not
            // all the same, e.g. 1990,1990,1995,1995.
            if (prev != mindisc) return DiscRulerMode.Years;

            return DiscRulerMode.Discs;
        }
    }
}
