using System;
using System.Net;

namespace Zendazo.Api
{
    /// <summary>
    /// Pure /stream vs bearer credential dispatch (REST_API.md § Credential model).
    /// /stream accepts only a minted ?t= handle, never the master bearer; every other
    /// route accepts only the master bearer, never a stream handle. Numeric-host guard
    /// blocks DNS rebinding: a browser tab loaded from a named host re-resolves to 127.0.0.1
    /// under the same name so Origin gets stripped — refusing named hosts closes that.
    /// </summary>
    public static class AuthRouting
    {
        /// <summary>
        /// /stream is checked only against the minted handle and every other path only against the
        /// bearer, so neither credential can stand in for the other. The path match is exact and
        /// case-sensitive, so "/stream/" or "/Stream" take the bearer branch.
        /// </summary>
        public static bool Authorize(string path, string streamQueryToken, string authHeader, ApiAuth auth)
        {
            if (path == "/stream") return auth.ValidateStreamToken(streamQueryToken);
            return ValidateBearerHeader(authHeader, auth);
        }

        public static bool ValidateBearerHeader(string header, ApiAuth auth)
        {
            if (string.IsNullOrEmpty(header)) return false;
            // The scheme match is ordinal and needs exactly one space, so "bearer x" or "Bearer
            // x" are refused rather than normalised.
            if (!header.StartsWith("Bearer ", StringComparison.Ordinal)) return false;
            return auth.ValidateMasterToken(header.Substring("Bearer ".Length));
        }

        public static bool IsNumericHost(string hostHeader)
        {
            if (string.IsNullOrEmpty(hostHeader)) return false;
            string h = hostHeader.Trim();
            // A bracketed IPv6 host such as "[::1]:8080" keeps only the text between the brackets.
            // "[]" and a missing ']' give rb below 2 and are refused.
            if (h.StartsWith("[", StringComparison.Ordinal))
            {
                int rb = h.IndexOf(']');
                if (rb < 2) return false;
                h = h.Substring(1, rb - 1);
            }
            else
            {
                // An unbracketed host is cut at its first colon to drop the port. A bare IPv6 host
                // without brackets is cut short and usually fails to parse, so it counts as named.
                int colon = h.IndexOf(':');
                if (colon >= 0) h = h.Substring(0, colon);
            }
            // Only a literal address passes; any DNS name, including "localhost", counts as a
            // named host.
            return IPAddress.TryParse(h, out _);
        }
    }
}
