namespace Zalsabex.Broker.Music {
    // WHAT: Keys, checks and serialization for the cached Daily Picks row, one row
    //       per profile, local day and collection set.
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using Zalsabex.ServiceProxies.DiscoverService;

    /// <summary>
    /// One row is cached per profile, client-local day and collection set; rows built with the
    /// recently-added or new-releases filters are never cached.
    /// </summary>
    internal static class DailyPicksRowCache
    {
        private const string _keyPrefix = "home_daily_picks_row_v1_";
        private const string _dateFormat = "yyyy-MM-dd";

        // WHAT: Empty rows get this many attempts before latching.
        public const int MaxEmptyRowRetries = 3;

        // WHAT: Size of a serialized row, in characters, above which it counts as large.
        //       2097152 chars of base64 = 1,572,864 bytes of MessagePack.
        public const int LargeRowWarningChars = 2097152;

        /// <summary>
        /// Key shape is prefix, 32-hex profile id, yyyy-MM-dd date, then a 16-hex collections hash,
        /// all joined by underscores; StaleKeys and KeysForProfile split on exactly this shape.
        /// </summary>
        public static string RegistryKey(Guid profileGuid, DateTime localDate, string collectionsKey)
        {
            // The "n" format has no dashes, so the profile segment holds no underscore and the key
            // splits cleanly into three segments.
            return string.Concat(_keyPrefix, profileGuid.ToString("n"), "_",
                                 localDate.ToString(_dateFormat, CultureInfo.InvariantCulture), "_",
                                 CollectionsHash(collectionsKey));
        }

        /// <summary>
        /// Ordering makes the key independent of input order, so {b,a} and {a,b} share one cached
        /// row; null and empty input both give "".
        /// </summary>
        public static string CollectionsKey(IEnumerable<string> collections)
        {
            if (collections == null)
            {
                return "";
            }
            // OrderBy uses the current culture's string comparer, so the same collection set may
            // sort differently under another culture.
            return string.Join(",", collections.OrderBy(x => x));
        }

        public static bool IsForLocalDay(string generatedForDate, DateTime localDate)
        {
            DateTime parsed;
            // A null or malformed date string fails the parse and counts as not for today, so such
            // a row is never reused.
            return DateTime.TryParseExact(generatedForDate, _dateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed)
                   && parsed.Date == localDate.Date;
        }

        public static bool IsCacheable(bool recentlyAddedOnly, bool newReleasesOnly)
        {
            return recentlyAddedOnly == false && newReleasesOnly == false;
        }

        public static string EmptyAttemptsKey(string rowKey)
        {
            return rowKey + "_empty_attempts";
        }

        // WHAT: Whether a row has anything the renderer can show: albums either in
        //       the albums container or in the more-from-genre response.
        public static bool HasRenderableContent(DailyPicksBox box)
        {
            DailyPicksDiscoverResponse response = box?.DiscoverResponse;
            if (response == null)
            {
                return false;
            }
            if (response.AlbumsContainer?.albums?.Count > 0)
            {
                return true;
            }
            // A null chain yields a null int?, and null > 0 is false, so missing pieces read as no
            // content.
            return response.AlbumMoreFromGenreResponse?.albums?.Count > 0;
        }

        public static int RenderableBoxCount(DailyPicksBoxesContainer row)
        {
            if (row?.Boxes == null)
            {
                return 0;
            }
            int count = 0;
            foreach (DailyPicksBox box in row.Boxes)
            {
                if (HasRenderableContent(box))
                {
                    count++;
                }
            }
            return count;
        }

        // WHAT: Keys belonging to one profile.
        public static IEnumerable<string> KeysForProfile(IEnumerable<string> existingKeys, Guid profileGuid)
        {
            string prefix = _keyPrefix + profileGuid.ToString("n") + "_";
            // Enumeration is deferred; the caller must not remove keys from existingKeys while
            // iterating the result.
            foreach (string key in existingKeys)
            {
                if (key != null && key.StartsWith(prefix, StringComparison.Ordinal))
                {
                    yield return key;
                }
            }
        }

        // WHAT: The next attempt number for an empty row; missing, garbled or
        //       negative counters restart at 1.
        public static int NextEmptyAttempt(string storedValue)
        {
            int previous = 0;
            // TryParse leaves previous at 0 on failure, and the reset also sends negatives to 0,
            // so "", "abc" and "-5" all yield attempt 1.
            if (int.TryParse(storedValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out previous) == false
                || previous < 0)
            {
                previous = 0;
            }
            return previous + 1;
        }

        /// <summary>
        /// With MaxEmptyRowRetries 3, attempts 1 to 3 retry and attempt 4 is the first to latch.
        /// </summary>
        public static bool ShouldLatchEmptyRow(int attempts)
        {
            return attempts > MaxEmptyRowRetries;
        }

        // WHAT: Whether an empty container is durable enough to latch as today's row.
        //       An empty container the producer marked as transiently retryable
        //       never latches.
        public static bool MayLatchEmptyRow(DailyPicksBoxesContainer row)
        {
            // Null Boxes is not an empty row: only a present, zero-length array can latch.
            if (row?.Boxes == null || row.Boxes.Length != 0)
            {
                return false;
            }
            return row.TransientErrorRetryable == false;
        }

        // WHAT: Selects day-keyed rows more than one day away from today.
        public static IEnumerable<string> StaleKeys(IEnumerable<string> existingKeys, DateTime today)
        {
            foreach (string key in existingKeys)
            {
                if (key == null || key.StartsWith(_keyPrefix, StringComparison.Ordinal) == false)
                {
                    continue;
                }
                // A key without a parseable profile and date is skipped, not removed, so unrelated
                // registry values under the prefix survive.
                string[] segments = key.Substring(_keyPrefix.Length).Split('_');
                DateTime parsed;
                Guid profile;
                if (segments.Length >= 3
                    && Guid.TryParseExact(segments[0], "N", out profile)
                    && DateTime.TryParseExact(segments[1], _dateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed))
                {
                    // Yesterday, today and tomorrow are kept to cover clients whose local date
                    // differs from the server's by up to a day; for example, with today
                    // 2024-03-10, a key dated 2024-03-08 is stale.
                    if (Math.Abs((parsed.Date - today.Date).TotalDays) <= 1)
                    {
                        continue;
                    }
                    yield return key;
                }
            }
        }

        public static string Serialize(DailyPicksBoxesContainer row)
        {
            return Convert.ToBase64String(MessagePack.MessagePackSerializer.Serialize(row));
        }

        public static DailyPicksBoxesContainer Deserialize(string value)
        {
            // Any decode failure, whether bad base64 or an incompatible MessagePack shape, yields
            // null and so reads as a cache miss.
            try
            {
                if (string.IsNullOrEmpty(value))
                {
                    return null;
                }
                return MessagePack.MessagePackSerializer.Deserialize<DailyPicksBoxesContainer>(Convert.FromBase64String(value));
            }
            catch
            {
                return null;
            }
        }

        private static string CollectionsHash(string collectionsKey)
        {
            // The first 8 bytes of SHA-256 give 16 lower-case hex characters, which keeps keys
            // short; an empty or null collections key hashes the same as "".
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(collectionsKey ?? ""));
            return Convert.ToHexStringLower(hash, 0, 8);
        }
    }
}
