/*
 * Computes the lowercase hex SHA-256 of a stream's remaining bytes after XORing each byte with
 * mask, reading through a pooled buffer of at least 81920 bytes that is returned even if a read
 * throws. A mask of 0 hashes the bytes unchanged.
 */
using System;
using System.Buffers;
using System.IO;
using System.Security.Cryptography;

namespace Eldelin;

public static class StreamHash
{
    public static string Sha256Xored(Stream stream, byte mask)
    {
        using var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
        var buffer = ArrayPool<byte>.Shared.Rent(81920);
        try
        {
            int n;
            while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                for (int i = 0; i < n; i++) buffer[i] ^= mask;
                hash.AppendData(buffer, 0, n);
            }
        }
        finally
        {
            ArrayPool<byte>.Shared.Return(buffer);
        }
        return Convert.ToHexStringLower(hash.GetHashAndReset());
    }
}
