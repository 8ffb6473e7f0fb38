using System.Globalization;

namespace Zendazo.Api
{
    /// <summary>
    /// Strict parsing for the wire's numeric parameters.
    ///
    /// Grammar is pinned to Integer / Float and culture to Invariant, so no
    /// grouping or locale token reads as a value. Every action that needs a
    /// number goes through here rather than carrying its own copy of the idiom.
    /// </summary>
    public static class ActionParams
    {
        /// <summary>
        /// Strict int. Anything that is not an exact integer is rejected
        /// rather than truncated.
        /// </summary>
        public static bool TryParseInt(string raw, out int value)
            => int.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);

        /// <summary>
        /// Strict int within an inclusive range.
        ///
        /// The range is applied inside the parse, so a failure here means the
        /// value was malformed, or it parsed but fell outside <c>[min, max]</c>.
        /// </summary>
        public static bool TryParseInt(string raw, int min, int max, out int value)
            => TryParseInt(raw, out value) && value >= min && value <= max;

        /// <summary>
        /// Strict unsigned decimal for an accessibility InstanceId, covering the
        /// whole ulong range.
        /// </summary>
        public static bool TryParseInstanceId(string raw, out ulong value)
            => ulong.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);

        /// <summary>
        /// NumberStyles.Float accepts exponents and, with the invariant culture, also NaN and
        /// Infinity, so callers that need a bounded value must use the range checks below.
        /// </summary>
        public static bool TryParseFloat(string raw, out float value)
            => float.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

        /// <summary>
        /// Strict float in the inclusive unit interval [0, 1].
        /// </summary>
        public static bool TryParseFraction(string raw, out float value)
            => TryParseFloat(raw, out value) && value >= 0f && value <= 1f;

        /// <summary>
        /// Strict double in the interval (0, <paramref name="max"/>].
        ///
        /// For a positive scalar parameter such as a duration in seconds: 0 or
        /// negative is rejected, and anything past <paramref name="max"/> -
        /// including +Infinity, which parses as a valid double - is rejected
        /// rather than trusted.
        /// </summary>
        public static bool TryParsePositive(string raw, double max, out double value)
            => double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out value)
               && value > 0 && value <= max;
    }
}
