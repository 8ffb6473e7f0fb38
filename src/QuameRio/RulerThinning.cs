/*
 * Chooses which ruler label positions to display so that neighbouring labels stay at least a given
 * gap apart. Candidates are indices into centres and are assumed to be in ascending position
 * order. The first and last candidates are always kept. Thin spaces labels greedily. Anchor tries
 * each step in Steps through AnchorsAt, which keeps only labels that are integer multiples of that
 * step. It picks the most even result, scored by Unevenness.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using QuameRio;
using Zendazo;
using System.Text.Json;
using Zalsabex.Logging;
using System.Collections.Concurrent;

namespace QuameRio
{
    internal static class RulerThinning
    {
        /// Candidate label steps, in ruler units.
        public static readonly int[] Steps = { 1, 2, 5, 10, 20, 25, 50, 100, 200, 250, 500 };
        public const int MaxAnchors = 15;
        /// <summary>
        /// Example with centres 0,10,20,30,40, gap 15 and all five as candidates: keeps 0, skips
        /// 10, keeps 20, skips 30 because it is too close to 20, and ends with 40, giving {0,2,4}.
        /// </summary>
        public static List<int> Thin(List<int> cands, float[] centres, float gap)
        {
            List<int> kept = new List<int>();
            if (cands.Count == 0) return kept;
            int firstIdx = cands[0], lastIdx = cands[cands.Count - 1];
            kept.Add(firstIdx);
            int i = 1;
            while (i < cands.Count - 1)
            {
                if (!(centres[cands[i]] - centres[kept[kept.Count - 1]] < gap))
                {
                    // Once a candidate lies within gap of the last label, every later one does
                    // too, so the scan stops.
                    if (centres[lastIdx] - centres[cands[i]] < gap) break;
                    kept.Add(cands[i]);
                    int j = i;
                    while (j + 1 < cands.Count - 1 && centres[cands[j + 1]] - centres[cands[i]] < gap) j++;
                    i = j + 1;
                }
                else i++;
            }
            if (lastIdx != firstIdx) kept.Add(lastIdx);
            return kept;
        }
        public static List<int> Anchor(List<int> cands, float[] centres, float gap,
                                       Func<int, string> labelOf)
        {
            if (cands.Count == 0) return new List<int>();
            int first = cands[0], last = cands[cands.Count - 1];
            // With a single distinct candidate, only that one is returned.
            if (last == first) return new List<int> { first };
            List<int> best = null;
            float bestUneven = 0;
            foreach (int step in Steps)
            {
                List<int> kept = AnchorsAt(step, cands, centres, gap, labelOf);
                if (kept == null) continue;
                float uneven = Unevenness(kept, centres);
                if (best == null) { best = kept; bestUneven = uneven; }
                else if (kept.Count < best.Count) break;
                else if (uneven < bestUneven) { best = kept; bestUneven = uneven; }
            }
            // If no step gives a valid set, only the two ends are shown.
            return best ?? new List<int> { first, last };
        }
        private static List<int> AnchorsAt(int step, List<int> cands, float[] centres, float gap,
                                           Func<int, string> labelOf)
        {
            int first = cands[0], last = cands[cands.Count - 1];
            int firstVal, lastVal;
            // The non-short-circuit & runs both parses, so lastVal is assigned even when the first
            // label is not numeric.
            bool numeric = int.TryParse(labelOf(first), out firstVal) & int.TryParse(labelOf(last), out lastVal);
            List<int> kept = new List<int> { first };
            for (int i = 1; i < cands.Count - 1; i++)
            {
                int k = cands[i], kv;
                if (!int.TryParse(labelOf(k), out kv) || kv % step != 0) continue;
                // Example: step 5 with end labels 0 and 97 skips 95, since 97-95=2 is at most 2.5.
                if (numeric && (kv - firstVal <= step / 2f || lastVal - kv <= step / 2f)) continue;
                if (centres[k] - centres[first] < gap || centres[last] - centres[k] < gap) continue;
                // Two qualifying labels closer than gap reject this step entirely instead of
                // dropping one.
                if (centres[k] - centres[kept[kept.Count - 1]] < gap) return null;
                // The +2 counts the candidate plus the last label that is still to be added.
                if (kept.Count + 2 > MaxAnchors) return null;
                kept.Add(k);
            }
            // A step that leaves nothing between the ends is treated as a failure.
            if (kept.Count == 1) return null;
            kept.Add(last);
            return kept;
        }
        private static float Unevenness(List<int> kept, float[] centres)
        {
            float minDelta = float.MaxValue, maxDelta = 0;
            for (int i = 1; i < kept.Count; i++)
            {
                float delta = centres[kept[i]] - centres[kept[i - 1]];
                minDelta = Math.Min(minDelta, delta);
                maxDelta = Math.Max(maxDelta, delta);
            }
            // The result is the largest spacing divided by the smallest; for example, spacings 20
            // and 30 give 1.5. A zero or negative smallest spacing scores MaxValue.
            return !(minDelta > 0) ? float.MaxValue : maxDelta / minDelta;
        }
    }
}
