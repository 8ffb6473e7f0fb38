namespace Zalsabex.Broker.Music {
    // WHAT: Codec for the per-album seen list: album id -> last-offered date, one
    //       "id,date" line per album.
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text;

    /// <summary>
    /// Stored lines are either "id,yyyy-MM-dd" or an older full timestamp; Encode always writes the
    /// short form, so a read-then-write round trip rewrites older lines.
    /// </summary>
    internal static class DailyPicksBlacklist
    {
        // WHAT: 45 days -- an entry is kept only while its age is below 45 days.
        public const int DurationDays = 45;

        private const string DateFormat = "yyyy-MM-dd";

        // WHAT: Shortest length a stored timestamp can have.
        // WHY:  A date is exactly DateFormat's ten characters; a zoneless timestamp
        //       is at least YYYY-MM-DDTHH:mm:ss, nineteen. Between them is junk.
        private const int LegacyMinLength = 19;

        // WHAT: Lenient read: malformed lines, album id 0 and expired stamps are
        //       skipped; for a repeated album the latest stamp wins.
        public static Dictionary<long, DateOnly> Decode(string multiline, DateOnly today)
        {
            var result = new Dictionary<long, DateOnly>();
            if (string.IsNullOrEmpty(multiline))
            {
                return result;
            }
            // Splitting on both '\r' and '\n' with RemoveEmptyEntries handles "\n" and "\r\n" line
            // endings alike.
            foreach (string raw in multiline.Split(LineSeparators, StringSplitOptions.RemoveEmptyEntries))
            {
                try
                {
                    // A comma inside the stamp would give more than two parts, so such a line is
                    // dropped rather than misread.
                    string[] parts = raw.Split(',');
                    if (parts.Length != 2)
                    {
                        continue;
                    }
                    long albumId;
                    if (long.TryParse(parts[0].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out albumId) == false)
                    {
                        continue;
                    }
                    if (albumId == 0)
                    {
                        continue;
                    }
                    DateOnly stamp;
                    if (TryParseStamp(parts[1].Trim(), out stamp) == false)
                    {
                        continue;
                    }
                    // Math.Abs also drops stamps 45 or more days in the future; with today
                    // 2024-03-10, a stamp from 2024-01-25, 45 days old, is dropped, while
                    // 2024-01-26 is kept.
                    if (Math.Abs(today.DayNumber - stamp.DayNumber) >= DurationDays)
                    {
                        continue;
                    }
                    DateOnly existing;
                    if (result.TryGetValue(albumId, out existing) == false || stamp > existing)
                    {
                        result[albumId] = stamp;
                    }
                }
                catch
                {
                    // A line that cannot be read is dropped.
                }
            }
            return result;
        }

        private static bool TryParseStamp(string stamp, out DateOnly date)
        {
            date = default(DateOnly);
            if (string.IsNullOrEmpty(stamp))
            {
                return false;
            }
            // An exact ten-character string must be a plain date; any other form of that length is
            // rejected.
            if (stamp.Length == DateFormat.Length)
            {
                return DateOnly.TryParseExact(stamp, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
            }
            if (stamp.Length < LegacyMinLength)
            {
                return false;
            }
            DateTimeOffset offsetted;
            if (DateTimeOffset.TryParse(stamp, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out offsetted) == false)
            {
                return false;
            }
            // As in DailyPicksLocalTime, the stored clock date is kept regardless of offset; no
            // conversion to UTC takes place.
            date = DateOnly.FromDateTime(offsetted.DateTime);
            return true;
        }

        /// <summary>
        /// Entries are written without any expiry filter; expiry happens only on the next Decode.
        /// </summary>
        public static string Encode(Dictionary<long, DateOnly> blacklist)
        {
            if (blacklist == null || blacklist.Count == 0)
            {
                return "";
            }
            var result = new StringBuilder();
            foreach (KeyValuePair<long, DateOnly> pair in blacklist)
            {
                result.Append(pair.Key.ToString(CultureInfo.InvariantCulture))
                      .Append(',')
                      .Append(pair.Value.ToString(DateFormat, CultureInfo.InvariantCulture))
                      .Append('\n');
            }
            return result.ToString();
        }

        // WHAT: Union of both maps; per album the later stamp wins.
        public static Dictionary<long, DateOnly> Merge(Dictionary<long, DateOnly> primary,
                                                       Dictionary<long, DateOnly> pending)
        {
            var result = primary == null ? new Dictionary<long, DateOnly>() : new Dictionary<long, DateOnly>(primary);
            if (pending == null)
            {
                return result;
            }
            foreach (KeyValuePair<long, DateOnly> pair in pending)
            {
                DateOnly existing;
                if (result.TryGetValue(pair.Key, out existing) == false || pair.Value > existing)
                {
                    result[pair.Key] = pair.Value;
                }
            }
            return result;
        }

        // WHAT: Latest stamp over the map, default when the map is missing or empty.
        public static DateOnly MaxStamp(Dictionary<long, DateOnly> blacklist)
        {
            if (blacklist == null || blacklist.Count == 0)
            {
                return default(DateOnly);
            }
            // DateOnly's default, 0001-01-01, doubles as "no stamp", so it never raises the floor
            // in EffectiveDate or StampFor.
            DateOnly result = default(DateOnly);
            foreach (KeyValuePair<long, DateOnly> pair in blacklist)
            {
                if (pair.Value > result)
                {
                    result = pair.Value;
                }
            }
            return result;
        }

        private static readonly char[] LineSeparators = new[] { '\n', '\r' };
    }
}
