namespace Zalsabex.Broker.Music {
    // WHAT: Client wall clock as a local calendar date, checked against the UTC clock.
    using System;
    using System.Globalization;

    // WHAT: Kill switch for the tomorrow ceiling, set through an environment variable.
    internal static class DailyPicksLocalTimePolicy
    {
        public static readonly bool CeilingDisabled =
            Environment.GetEnvironmentVariable("ZALSABEX_dp_allow_stale_dates") == "1";
    }

    /// <summary>
    /// Dates are compared as DateOnly, so time of day plays no part in any check here.
    /// </summary>
    internal static class DailyPicksLocalTime
    {
        // WHAT: Parses the client's reported wall clock. A string with an offset
        //       keeps its own clock time; a string without one is read as-is.
        public static bool TryParse(string localtime, out DateTime wallClock)
        {
            wallClock = default(DateTime);
            DateTimeOffset offsetted;
            // AssumeUniversal applies only when the string has no offset; in either case .DateTime
            // drops the offset and keeps the clock reading, so "2024-03-10T23:30-05:00" gives
            // 23:30 on the 10th.
            if (DateTimeOffset.TryParse(localtime, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out offsetted) == false)
            {
                return false;
            }
            wallClock = offsetted.DateTime;
            return true;
        }

        // WHAT: Caps maxStamp at tomorrow (UTC) unless the ceiling is disabled.
        public static DateOnly ClampMaxStamp(DateOnly maxStamp, DateTime utcNow, bool ceilingDisabled = false)
        {
            if (ceilingDisabled)
            {
                return maxStamp;
            }
            // Tomorrow is measured from the UTC date, the furthest any time zone can be ahead;
            // with utcNow 2024-03-10T20:00Z, any stamp after 2024-03-11 is cut to 2024-03-11.
            DateOnly tomorrow = TomorrowUtc(utcNow);
            return maxStamp > tomorrow ? tomorrow : maxStamp;
        }

        // WHAT: The date used for cached-row matching: a claimed date beyond tomorrow
        //       (UTC) is capped unless the ceiling is disabled; otherwise the date is
        //       never earlier than maxStamp.
        public static DateOnly EffectiveDate(DateOnly claimedLocalDate, DateOnly maxStamp, DateTime utcNow,
                                             bool ceilingDisabled = false)
        {
            if (ceilingDisabled == false)
            {
                DateOnly tomorrow = TomorrowUtc(utcNow);
                if (claimedLocalDate > tomorrow)
                {
                    return tomorrow;
                }
            }
            // This keeps the effective date monotonic: a client clock set back before the latest
            // stored stamp still matches that stamp's day.
            return claimedLocalDate < maxStamp ? maxStamp : claimedLocalDate;
        }

        // WHAT: Whether the claimed date lies beyond tomorrow (UTC).
        public static bool IsFutureBeyondCeiling(DateOnly claimedLocalDate, DateTime utcNow)
        {
            return claimedLocalDate > TomorrowUtc(utcNow);
        }

        // WHAT: The stamp committed for an attempt; never lower than the existing one.
        public static DateOnly StampFor(DateOnly effectiveDate, DateOnly existingStamp)
        {
            return effectiveDate < existingStamp ? existingStamp : effectiveDate;
        }

        private static DateOnly TomorrowUtc(DateTime utcNow)
        {
            return DateOnly.FromDateTime(utcNow).AddDays(1);
        }
    }
}
