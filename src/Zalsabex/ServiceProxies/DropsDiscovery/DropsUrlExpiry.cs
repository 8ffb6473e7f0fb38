using System;
using System.Globalization;

namespace Zalsabex.ServiceProxies.DropsDiscovery
{
    /// <summary>
    /// Parse the Drops value objects' URL expiry
    /// envelope (<c>urlsExpire</c>, a UTC ISO-8601 instant).
    /// </summary>
    public static class DropsUrlExpiry
    {
        /// <summary>
        /// Parse an <c>urlsExpire</c> ISO instant to a UTC DateTime, or null
        /// when the envelope is absent / unparseable.
        /// </summary>
        public static DateTime? ParseExpiry( string iso )
        {
            if( string.IsNullOrWhiteSpace( iso ) )
                return null;

            // Input without an offset is taken as UTC; input with one is converted to UTC.
            return DateTime.TryParse( iso,
                       CultureInfo.InvariantCulture,
                       DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal,
                       out var dt )
                ? ( DateTime? )dt
                : null;
        }
    }
}
