/*
 * Hashes the UTF-8 bytes of a string: SHA-1 as lowercase hex, or an MD5 digest as a Guid.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Zalsabex;

public static class StringHash
{
    public static string Sha1(string str) =>
        Convert.ToHexStringLower(SHA1.HashData(Encoding.UTF8.GetBytes(str)));

    public static Guid StringToGuid(string str) =>
        new(MD5.HashData(Encoding.UTF8.GetBytes(str)));
}
