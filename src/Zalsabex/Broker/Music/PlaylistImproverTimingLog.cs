/*
 * Collects per-pass timing and allocation figures and renders them as one space-separated
 * key=value log line. The summary holds pass-level fields plus four metric sets, each named by a
 * short prefix. Format writes the pass fields first, then appends each set's fields in a fixed
 * order. Free-text fields are quoted and escaped so they cannot break the line, and all
 * millisecond values use a fixed three-decimal invariant format.
 */
using System.Globalization;
using System.Text;

namespace Zalsabex.Broker.Music
{
    internal sealed class PlaylistImproverTimingSummary
    {
        public string PlaylistId { get; set; } = string.Empty;
        public string Reason { get; set; } = string.Empty;
        public string Outcome { get; set; } = string.Empty;
        public int Sequence { get; set; }
        public int Items { get; set; }
        public int DistinctTrackIds { get; set; }
        public double WallMs { get; set; }
        public long AllocatedBytes { get; set; }
        public double LongestSyncMs { get; set; }
        /// <summary>
        /// Printed as is when no phase was recorded for the pass.
        /// </summary>
        public string LongestSyncPhase { get; set; } = "unmeasured";

        public PlaylistImproverTimingMetrics MatchUnavailable { get; } = new("mu");
        public PlaylistImproverTimingMetrics MatchToLibrary { get; } = new("ml");
        public PlaylistImproverTimingMetrics RemoveDuplicates { get; } = new("rd");
        public PlaylistImproverTimingMetrics UpgradeQuality { get; } = new("uq");

        public string Format()
        {
            // Only Reason and LongestSyncPhase are quoted and escaped; PlaylistId and Outcome are
            // written raw, so a space inside them would split the field.
            var fields = new System.Collections.Generic.List<string>
            {
                "playlist_id=" + this.PlaylistId,
                "seq=" + this.Sequence,
                "phase=pass_end",
                "items=" + this.Items,
                "distinct_track_ids=" + this.DistinctTrackIds,
                "reason=\"" + Escape(this.Reason) + "\"",
                "outcome=" + this.Outcome,
                "wall_ms=" + FormatMs(this.WallMs),
                "allocated_bytes=" + this.AllocatedBytes,
                "longest_sync_ms=" + FormatMs(this.LongestSyncMs),
                "longest_sync_phase=\"" + Escape(this.LongestSyncPhase) + "\""
            };

            // Only the mu and uq sets get the four translate fields; only uq also gets the
            // library, tracklite and result-build timings.
            Append(fields, this.MatchUnavailable, true);
            Append(fields, this.MatchToLibrary);
            Append(fields, this.RemoveDuplicates);
            Append(fields, this.UpgradeQuality, true, true);
            return string.Join(" ", fields);
        }

        private static void Append(System.Collections.Generic.List<string> fields, PlaylistImproverTimingMetrics metrics, bool includeTranslate = false, bool includeUpgradeQuality = false)
        {
            // Each set always emits these four fields, named by its prefix.
            fields.Add(metrics.Prefix + "_wall_ms=" + FormatMs(metrics.WallMs));
            fields.Add(metrics.Prefix + "_allocated_bytes=" + metrics.AllocatedBytes);
            fields.Add(metrics.Prefix + "_improved_items=" + metrics.ImprovedItems);
            fields.Add(metrics.Prefix + "_exposed_rows=" + metrics.ExposedRows);
            if (includeUpgradeQuality)
            {
                // Written with a literal uq_ name rather than the prefix, so this field is named
                // the same whatever set is passed with includeUpgradeQuality.
                fields.Add("uq_library_ms=" + FormatMs(metrics.LibraryMs));
            }
            if (includeTranslate)
            {
                // For uq the output order is the four common fields, uq_library_ms, the translate
                // fields, then uq_tracklite_ms and uq_result_build_ms.
                fields.Add(metrics.Prefix + "_translate_batches=" + metrics.TranslateBatches);
                fields.Add(metrics.Prefix + "_translate_network_sum_ms=" + FormatMs(metrics.TranslateNetworkSumMs));
                fields.Add(metrics.Prefix + "_translate_wall_ms=" + FormatMs(metrics.TranslateWallMs));
                fields.Add(metrics.Prefix + "_translate_max_inflight=" + metrics.TranslateMaxInFlight);
            }
            if (includeUpgradeQuality)
            {
                fields.Add("uq_tracklite_ms=" + FormatMs(metrics.TrackLiteMs));
                fields.Add("uq_result_build_ms=" + FormatMs(metrics.ResultBuildMs));
            }
        }

        /// <summary>
        /// Three decimals with a '.' separator in every culture, e.g. 12.5 becomes "12.500".
        /// </summary>
        private static string FormatMs(double value) => value.ToString("F3", System.Globalization.CultureInfo.InvariantCulture);

        private static string Escape(string value)
        {
            // Length is only the starting capacity; escapes make the output longer.
            var sb = new StringBuilder(value.Length);
            foreach (var c in value)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\\': sb.Append("\\\\"); break;
                    default:
                        if (char.IsControl(c))
                        {
                            sb.Append("\\u").Append(((int)c).ToString("x4", System.Globalization.CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// Holds figures for one improver set. A set stores every field, but Format prints only those
    /// its flags select.
    /// </summary>
    internal sealed class PlaylistImproverTimingMetrics
    {
        public PlaylistImproverTimingMetrics(string prefix)
        {
            Prefix = prefix;
        }

        public string Prefix { get; }
        public double WallMs { get; set; }
        public long AllocatedBytes { get; set; }
        public int ImprovedItems { get; set; }
        public int ExposedRows { get; set; }
        public double LibraryMs { get; set; }
        public int TranslateBatches { get; set; }
        public double TranslateNetworkSumMs { get; set; }
        public double TranslateWallMs { get; set; }
        public int TranslateMaxInFlight { get; set; }
        public double TrackLiteMs { get; set; }
        public double ResultBuildMs { get; set; }
    }
}
