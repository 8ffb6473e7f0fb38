namespace Zalsabex.Broker.Music {
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Builds a run's rows: the core row, one row per profile, then one row per play from the first counted
    /// instant onwards.
    /// </summary>
    /// <remarks>
    /// <para>Each playback becomes one play row, so repeated plays may share a track.</para>
    /// </remarks>
    internal sealed class YearInSoundPlaySource {
        /// <summary>The first instant counted: 2025-12-30 00:00:00 UTC.</summary>
        static readonly DateTime FirstPlayTime = new DateTime(2025, 12, 30, 0, 0, 0, DateTimeKind.Utc);
        readonly YearInSoundCoreRow _core;
        readonly IEnumerable<Play> _plays;
        readonly Func<Int64, String> _decode;
        readonly Func<Play, YearInSoundPlayFormat?>? _format;

        public YearInSoundPlaySource(YearInSoundCoreRow core, IEnumerable<Play> plays, Func<Int64, String>? decode = null, Func<Play, YearInSoundPlayFormat?>? format = null) {
            _core = core ?? throw new ArgumentNullException(nameof(core));
            _plays = plays ?? throw new ArgumentNullException(nameof(plays));
            _decode = decode ?? YearInSoundIds.Decode;
            _format = format;
        }

        public IReadOnlyList<IYearInSoundRow> Rows() {
            // Order matters to the chunk writer: the core row must come first, then profiles, then
            // plays.
            var rows = new List<IYearInSoundRow> { _core };
            rows.AddRange(_core.Profiles);
            foreach (var play in _plays) {
                // Deleted plays and plays before the first counted instant are dropped;
                // unspecified-kind times are read as UTC.
                if (play.Deleted || _AsUtc(play.Time) < FirstPlayTime) {
                    continue;
                }

                rows.Add(new YearInSoundPlayRow(play, _decode, _FormatOf(play)));
            }

            return rows;
        }

        YearInSoundPlayFormat? _FormatOf(Play play) {
            // Any exception from the format lookup just leaves the format off.
            if (_format == null) {
                return null;
            }

            try {
                return _format(play);
            }
            catch (Exception) {
                return null;
            }
        }

        static DateTime _AsUtc(DateTime value) {
            return value.Kind == DateTimeKind.Unspecified
                ? DateTime.SpecifyKind(value, DateTimeKind.Utc)
                : value.ToUniversalTime();
        }
    }
}
