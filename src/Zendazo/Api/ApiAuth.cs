using System;
using System.Security.Cryptography;
using System.Text;

namespace Zendazo.Api
{
    /// <summary>
    /// Process-local master bearer token plus throwaway /stream HMAC handles (REST_API.md
    /// § Credential model). The bearer authenticates the configuration channel
    /// (config.json / config.js); /stream never accepts it and no /stream response mints
    /// the long-lived master, so a leaked EventSource URL can't brute its way upward.
    /// </summary>
    public sealed class ApiAuth
    {
        private readonly string _masterToken;
        private readonly int _streamTtlSeconds;
        /// <summary>
        /// The HMAC key is the UTF-8 bytes of the master token, so changing the master token
        /// invalidates every outstanding stream handle.
        /// </summary>
        private readonly byte[] _hmacKey;

        public string MasterToken { get { return _masterToken; } }

        public ApiAuth(string masterToken = null, int streamTtlSeconds = 30)
        {
            // An omitted or empty token becomes a fresh 32-hex-digit GUID, so each process gets a
            // different bearer unless one is supplied.
            _masterToken = string.IsNullOrEmpty(masterToken) ? Guid.NewGuid().ToString("N") : masterToken;
            // The TTL is not range-checked; zero or a negative value gives handles that expire
            // immediately or are already past expiry.
            _streamTtlSeconds = streamTtlSeconds;
            _hmacKey = Encoding.UTF8.GetBytes(_masterToken);
        }

        public bool ValidateMasterToken(string provided)
        {
            if (string.IsNullOrEmpty(provided)) return false;
            return FixedTimeDigestEquals(provided, _masterToken);
        }

        // Hash both sides first so the compared lengths are always equal: a plain
        // comparison would leak the configured token length via early-return timing.
        private static bool FixedTimeDigestEquals(string provided, string expected)
        {
            // A SHA-256 digest is always 32 bytes, so FixedTimeEquals always compares equal
            // lengths whatever the inputs.
            byte[] a = SHA256.HashData(Encoding.UTF8.GetBytes(provided));
            byte[] b = SHA256.HashData(Encoding.UTF8.GetBytes(expected));
            return CryptographicOperations.FixedTimeEquals(a, b);
        }

        public (string token, long expiresUnixSeconds) IssueStreamToken()
        {
            long exp = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + _streamTtlSeconds;
            // Six random bytes encode to exactly 8 Base64Url characters with no padding, which
            // keeps two handles minted in the same second distinct.
            byte[] nonceBytes = new byte[6];
            RandomNumberGenerator.Fill(nonceBytes);
            string nonce = Base64Url(nonceBytes);
            // The handle has the form "exp.nonce.sig", e.g. "1700000030.AbCdEfGh.<11 chars>". The
            // signature covers exp and nonce, so editing the expiry breaks the signature.
            string payload = exp.ToString() + "." + nonce;
            string sig = Base64Url(Hmac8(payload));
            return (payload + "." + sig, exp);
        }

        public bool ValidateStreamToken(string token)
        {
            if (string.IsNullOrEmpty(token)) return false;
            string[] parts = token.Split('.');
            // Base64Url output never contains '.', so a genuine handle always splits into exactly
            // three parts.
            if (parts.Length != 3) return false;
            if (!long.TryParse(parts[0], out long exp)) return false;
            // The expiry is checked before the signature, so any expired handle is refused
            // cheaply. A handle stays valid through its expiry second, because the comparison is
            // strictly greater-than.
            if (DateTimeOffset.UtcNow.ToUnixTimeSeconds() > exp) return false;
            string payload = parts[0] + "." + parts[1];
            string expected = Base64Url(Hmac8(payload));
            return FixedTimeDigestEquals(parts[2], expected);
        }

        private byte[] Hmac8(string payload)
        {
            byte[] full = HMACSHA256.HashData(_hmacKey, Encoding.UTF8.GetBytes(payload));
            byte[] trunc = new byte[8];
            // Only the first 8 bytes of the HMAC are kept; they encode to 11 Base64Url characters.
            Array.Copy(full, trunc, 8);
            return trunc;
        }

        private static string Base64Url(byte[] bytes)
        {
            // The output is URL-safe so the handle can travel in ?t= without escaping.
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
