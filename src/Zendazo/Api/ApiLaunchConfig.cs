/*
 * Picks the API port and auth token from a command-line value, a saved value and a fallback, in
 * that order. The first usable value wins.
 */
using System;

namespace Zendazo.Api
{
    /// <summary>
    /// Resolves startup-option precedence without touching global state:
    /// CLI wins, then saved settings, then the supplied default.
    /// </summary>
    public static class ApiLaunchConfig
    {
        /// <summary>
        /// A value counts only if it parses as an integer from 1 to 65535. For example, CLI "0"
        /// with saved "8080" gives 8080, and CLI "abc" with saved null gives the fallback.
        /// </summary>
        public static int ResolvePort(string cliValue, string savedValue, int fallback = 9330)
        {
            if (TryValidPort(cliValue, out var cliPort)) return cliPort;
            if (TryValidPort(savedValue, out var savedPort)) return savedPort;
            return fallback;
        }

        public static string ResolveToken(
            string cliValue, string savedValue, Func<string> generate)
        {
            // Null and empty both count as absent. The generator is checked only when both values
            // are absent, so a null generator is accepted while either value is set.
            if (!string.IsNullOrEmpty(cliValue)) return cliValue;
            if (!string.IsNullOrEmpty(savedValue)) return savedValue;
            if (generate == null) throw new ArgumentNullException(nameof(generate));
            return generate();
        }

        private static bool TryValidPort(string value, out int port)
            => int.TryParse(value, out port)
               && port > 0
               && port < 65536;
    }
}
