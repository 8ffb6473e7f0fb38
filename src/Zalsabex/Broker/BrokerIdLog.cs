using System;
using System.Globalization;

namespace Zalsabex.Broker {
    // Shortens a broker/output identifier to its first 8 hex characters for more readable logs.
    internal static class BrokerIdLog {
        /// <summary>
        /// 8 of the 32 hex digits, enough to tell brokers apart in a log.
        /// </summary>
        const int RetainedChars = 8;

        public static String Short(Guid id) {
            var full = id.ToString("N", CultureInfo.InvariantCulture);
            // For example a Guid whose "N" form starts "3fa85f64" is logged as "3fa85f64...".
            return String.Concat(full.AsSpan(0, RetainedChars), "...");
        }
    }
}
