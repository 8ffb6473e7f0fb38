/*
 * Hashes content with SHA-1 (strings as UTF-8) and converts the digest with
 * Base.Utils.ConvertToBase16; EmptyContentHash caches the zero-byte result.
 */
using Base;
using System;
using System.Security.Cryptography;
using System.Text;
namespace Zalsabex.ServiceProxies
{
    public static class AuthProviderUtils
    {
        public static string EmptyContentHash = ContentHash(Array.Empty<byte>());

        public static string ContentHash(string s) => ContentHash(Encoding.UTF8.GetBytes(s));
        public static string ContentHash(byte[] s) => Base.Utils.ConvertToBase16(SHA1.HashData(s));
        /// <summary>
        /// Hashes only the first Length bytes of Data.
        /// </summary>
        public static string ContentHash(ByteBuffer s) => Base.Utils.ConvertToBase16(SHA1.HashData(s.Data.AsSpan(0, s.Length)));
    }
}
