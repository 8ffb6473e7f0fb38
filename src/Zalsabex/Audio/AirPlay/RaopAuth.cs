/*
 * Answers an RTSP Digest challenge. It pulls realm and nonce from a WWW-Authenticate value,
 * computes the MD5 digest response without qop, and formats an Authorization header.
 * BuildAuthorization chains the three steps.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Zalsabex.Audio.AirPlay
{
    /// <summary>HTTP Digest (MD5) authentication for RAOP.</summary>
    internal static class RaopAuth
    {
        /// <summary>
        /// Each regex captures the first quoted value after its key. A quoted value cannot contain
        /// a double quote.
        /// </summary>
        static readonly Regex RealmRegex = new Regex("realm=\"([^\"]+)\"");
        static readonly Regex NonceRegex = new Regex("nonce=\"([^\"]+)\"");

        /// <summary>Lower-case hex MD5 of the ASCII bytes of the string.</summary>
        static string MD5(string s)
        {
            // Convert.ToHexString produces upper case, so the result is lowered to the lower-case
            // hex that Digest uses.
            return Convert.ToHexString(System.Security.Cryptography.MD5.HashData(Encoding.ASCII.GetBytes(s))).ToLowerInvariant();
        }

        public static string MD5Hex(string s) => MD5(s);

        public static void ParseChallenge(string wwwAuthenticate, out string realm, out string nonce)
        {
            // A parameter missing from the challenge is left null. In the digest, string
            // interpolation turns null into an empty string.
            realm = null;
            nonce = null;
            var m = RealmRegex.Match(wwwAuthenticate);
            if (m.Success) realm = m.Groups[1].Value;
            var n = NonceRegex.Match(wwwAuthenticate);
            if (n.Success) nonce = n.Groups[1].Value;
        }

        /// <summary>
        /// Digest response without qop: MD5(HA1:nonce:HA2).
        /// </summary>
        public static string ComputeHttpDigest(
            string realm, string username, string password,
            string method, string uri,
            string nonce)
        {
            // HA1 hashes "username:realm:password" and HA2 hashes "method:uri". The response
            // hashes "HA1:nonce:HA2", with no cnonce or nc.
            var ha1 = MD5($"{username}:{realm}:{password}");
            var ha2 = MD5($"{method}:{uri}");
            return MD5($"{ha1}:{nonce}:{ha2}");
        }

        /// <summary>Builds the Authorization header value.</summary>
        public static string BuildDigestAuthHeader(
            string username, string realm, string nonce, string uri, string response)
        {
            // Emits only the five fields, with no algorithm or qop parameter. Values are inserted
            // as they are, without escaping quotes.
            return string.Format(
                "Digest username=\"{0}\", realm=\"{1}\", nonce=\"{2}\", uri=\"{3}\", response=\"{4}\"",
                username, realm, nonce, uri, response);
        }

        /// <summary>Parses the challenge and builds the Authorization header in one step.</summary>
        public static string BuildAuthorization(
            string wwwAuthenticate, string username, string password, string method, string uri)
        {
            // The same method and uri must also appear on the request line, because the receiver
            // recomputes the digest from them.
            ParseChallenge(wwwAuthenticate, out var realm, out var nonce);
            var response = ComputeHttpDigest(realm, username, password, method, uri, nonce);
            return BuildDigestAuthHeader(username, realm, nonce, uri, response);
        }
    }
}
