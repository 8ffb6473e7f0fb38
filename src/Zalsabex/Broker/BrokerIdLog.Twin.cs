namespace Zalsabex.Broker
{
    using System;
    using System.Globalization;

    /// <summary>
    /// Short tag form of a <see cref="Guid"/> for diagnostic logs.
    /// </summary>
    internal static class BrokerIdLog
    {
        /// <summary>
        /// "N" format yields 32 hex digits with no hyphens, so 8 chars always fit; e.g. 3f2a9c1b...
        /// for any Guid.
        /// </summary>
        private const int RetainedChars = 8;

        /// <summary>
        /// Returns a string of the form <c>&lt;first-8-hex&gt;...</c>.
        /// </summary>
        public static string Short(System.Guid id) =>
            string.Concat(id.ToString("N", CultureInfo.InvariantCulture).AsSpan(start: 0, length: RetainedChars), "...".AsSpan());
    }
}
