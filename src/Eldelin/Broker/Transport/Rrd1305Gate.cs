using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Eldelin.Broker.Transport
{
    // RRD-1305 diagnostic helpers. Pure functions, no broker/engine state, so
    // they stay unit-testable across the broker's type zoo.
    internal static class Rrd1305Gate
    {
        // True when the per-track ban/hide condition that gates the throw
        // would fire for this track.
        internal static bool TrackHasSignal(bool banned, bool trackHidden, bool albumHidden) => banned || trackHidden || albumHidden;

        // True when any track in a zone spec has banned/hidden state.
        internal static bool SpecHasSignal(int bannedCount, int trackHiddenCount, int albumHiddenCount) => bannedCount + trackHiddenCount + albumHiddenCount > 0;

        // True for a delivered item that is worth logging to the broker log:
        // any multi-track check, or a single banned/hidden track. Clean
        // single-track reads stay out of the log.
        internal static bool ItemIsInteresting(IReadOnlyCollection<bool> trackSignals) =>
            trackSignals.Count > 1 || trackSignals.Any(s => s);

        /// <summary>
        /// Shared layout for per-track lines so the two track formatters stay field-for-field
        /// identical and grep-able by the [RRD-1305] tag. InvariantCulture keeps the bools as
        /// True/False regardless of host locale.
        /// </summary>
        private static string FormatTrackLine(string label, object trackId, string title,
            bool banned, bool trackHidden, bool albumHidden, string storage, object contentLocation) =>
            string.Format(CultureInfo.InvariantCulture,
                "[RRD-1305] {0} trackid={1} '{2}' banned={3} track_hidden={4} album_hidden={5} storage='{6}' contentlocation={7}",
                label, trackId, title, banned, trackHidden, albumHidden, storage, contentLocation);

        internal static string FormatMakeTransportItemsLine(object trackId, string title,
            bool banned, bool trackHidden, bool albumHidden, string storage, object contentLocation) =>
            FormatTrackLine("_MakeTransportItems track", trackId, title, banned, trackHidden, albumHidden, storage, contentLocation);

        internal static string FormatPlayTracksCandidateLine(object trackId, string title,
            bool banned, bool trackHidden, bool albumHidden, string storage, object contentLocation) =>
            FormatTrackLine("  candidate", trackId, title, banned, trackHidden, albumHidden, storage, contentLocation);

        /// <summary>
        /// The hide_filter_applied=false suffix is a fixed literal: only the ban filter state is
        /// reported from the caller, hidden counts are logged but never marked as filtered.
        /// </summary>
        internal static string FormatPlayTracksSpecSummary(int index, object autoSwimMode,
            int tracksCount, int bannedCount, int trackHiddenCount, int albumHiddenCount, bool banFilterApplied) =>
            string.Format(CultureInfo.InvariantCulture,
                "[RRD-1305] _PlayTracks spec[{0}] autoswimmode={1} tracks={2} banned={3} track_hidden={4} album_hidden={5} ban_filter_applied={6} (hide_filter_applied=false)",
                index, autoSwimMode, tracksCount, bannedCount, trackHiddenCount, albumHiddenCount, banFilterApplied);

        // One track within a MakeTransportItem span: its queue index, and
        // either its library state or a marker that it is not a library track.
        internal readonly record struct TrackSegment(
            int Index,
            bool IsLibraryTrack,
            object TrackId,
            string Title,
            bool Banned,
            bool TrackHidden,
            bool AlbumHidden,
            string Storage,
            object ContentLocation)
        {
            /// <summary>
            /// Library tracks carry full ban/hide and storage state; the formatter prints all of
            /// it.
            /// </summary>
            internal static TrackSegment Library(int index, object trackId, string title,
                bool banned, bool trackHidden, bool albumHidden, string storage, object contentLocation) =>
                new TrackSegment(index, true, trackId, title, banned, trackHidden, albumHidden, storage, contentLocation);

            /// <summary>
            /// Non-library tracks keep only index and id; title, storage and location are null and
            /// all flags false, so TrackHasSignal is false for them.
            /// </summary>
            internal static TrackSegment NonLibrary(int index, object trackId) =>
                new TrackSegment(index, false, trackId, null, false, false, false, null, null);
        }

        // _MakeTransportItem log line: every track span, flagged or not, in
        // the order given.
        internal static string FormatMakeTransportItemLine(string itemType, object autoSwimMode,
            IReadOnlyCollection<TrackSegment> tracks)
        {
            // The header count is tracks.Count, so an empty collection still yields a header
            // ending in "tracks=0:" with no spans.
            var sb = new StringBuilder();
            sb.AppendFormat(CultureInfo.InvariantCulture,
                "[RRD-1305] _MakeTransportItem item_type={0} autoswimmode={1} tracks={2}:",
                itemType, autoSwimMode, tracks.Count);
            foreach (var t in tracks)
            {
                // Branch on IsLibraryTrack rather than on nulls so a library track with a null
                // title still prints its full span.
                if (t.IsLibraryTrack)
                    sb.AppendFormat(CultureInfo.InvariantCulture,
                        " [#{0} trackid={1} '{2}' banned={3} track_hidden={4} album_hidden={5} storage='{6}' contentlocation={7}]",
                        t.Index, t.TrackId, t.Title, t.Banned, t.TrackHidden, t.AlbumHidden, t.Storage, t.ContentLocation);
                else
                    sb.AppendFormat(CultureInfo.InvariantCulture,
                        " [#{0} trackid={1} (not LibraryTrack)]", t.Index, t.TrackId);
            }
            return sb.ToString();
        }
    }
}
