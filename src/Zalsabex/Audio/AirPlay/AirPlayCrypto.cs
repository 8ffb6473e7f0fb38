/*
 * Low-level byte helpers for AirPlay sessions: big-endian integer and NTP timestamp writers that
 * fill caller-supplied buffers, SHA-512 and HKDF-SHA-512 key derivation, a ChaCha20-Poly1305 nonce
 * layout and an AES-CTR transform. The methods keep no state and can be called in any order. The
 * writers need the buffer to have room at the given offset. PairingKey is HkdfSha512 with ASCII
 * salt and info and a fixed 32-byte output.
 */
using System;
using System.Security.Cryptography;

namespace Zalsabex.Audio.AirPlay
{
    internal static class AirPlayCrypto
    {
        // Big-endian helpers.
        public static void WriteUInt32BE(byte[] buf, int off, uint v)
        {
            buf[off + 0] = (byte)((v >> 24) & 0xFF);
            buf[off + 1] = (byte)((v >> 16) & 0xFF);
            buf[off + 2] = (byte)((v >> 8) & 0xFF);
            buf[off + 3] = (byte)((v >> 0) & 0xFF);
        }

        public static void WriteUInt16BE(byte[] buf, int off, ushort v)
        {
            buf[off + 0] = (byte)((v >> 8) & 0xFF);
            buf[off + 1] = (byte)((v >> 0) & 0xFF);
        }

        public static void WriteNTPTime(byte[] buf, int off, DateTime now)
        {
            // NTP timestamp: seconds since 1900-01-01, fraction in the low 32 bits.
            var ntpEpoch = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            // The cast truncates toward zero, so any partial second is left to the fraction field.
            uint seconds = (uint)(now - ntpEpoch).TotalSeconds;
            // Remainder of this second, as a 1/2^32 fraction.
            uint fraction = (uint)((((now - ntpEpoch).Ticks % 10000000L) / 10000000.0) * 4294967295.0);
            WriteUInt32BE(buf, off + 0, seconds);
            WriteUInt32BE(buf, off + 4, fraction);
        }

        // SHA-512(label || secret)[0..15].
        public static byte[] DeriveSha512Half(string label, byte[] secret)
        {
            byte[] labelB = System.Text.Encoding.ASCII.GetBytes(label);
            byte[] data = new byte[labelB.Length + secret.Length];
            Buffer.BlockCopy(labelB, 0, data, 0, labelB.Length);
            Buffer.BlockCopy(secret, 0, data, labelB.Length, secret.Length);
            byte[] full = SHA512.HashData(data);
            byte[] half = new byte[16];
            Buffer.BlockCopy(full, 0, half, 0, 16);
            return half;
        }

        /// <summary>
        /// Forwards to the .NET HKDF class, so its limits on outputLength and its null handling
        /// apply unchanged.
        /// </summary>
        public static byte[] HkdfSha512(byte[] ikm, int outputLength, byte[] salt, byte[] info)
        {
            return HKDF.DeriveKey(HashAlgorithmName.SHA512, ikm, outputLength, salt, info);
        }

        // ChaCha20-Poly1305 session key for a pairing round, derived per the pairing
        // protocol (HKDF-SHA-512, 32-byte output).
        public static byte[] PairingKey(byte[] secret, string salt, string info)
        {
            return HkdfSha512(secret, 32, System.Text.Encoding.ASCII.GetBytes(salt), System.Text.Encoding.ASCII.GetBytes(info));
        }

        // 12-byte ChaCha20-Poly1305 nonce: four zero bytes followed by the label.
        public static byte[] PairingNonce(string label)
        {
            // The first four bytes stay zero. The label must be at most 8 ASCII bytes, or CopyTo
            // throws; an 8-character label fills bytes 4 to 11 exactly.
            byte[] n = new byte[12];
            System.Text.Encoding.ASCII.GetBytes(label).CopyTo(n, 4);
            return n;
        }

        // AES-CTR with a big-endian incrementing counter.
        public static byte[] AesCtrXor(byte[] key, byte[] counter, byte[] plaintext)
        {
            using var aes = System.Security.Cryptography.Aes.Create();
            aes.Key = key;
            // Works on a copy, so the caller's counter array is left unchanged.
            byte[] ctr = (byte[])counter.Clone();
            byte[] keystream = new byte[plaintext.Length];
            byte[] block = new byte[plaintext.Length];
            // Each pass fills a full 16-byte span at offset i, so the input length is expected to
            // be a multiple of 16.
            for (int i = 0; i < plaintext.Length; i += 16)
            {
                aes.EncryptEcb(ctr, keystream.AsSpan(i, 16), PaddingMode.None);
                // Adds one to the counter, starting at the last byte and carrying leftward.
                // Example: ...00 FF becomes ...01 00, and all 0xFF bytes wrap to all zeros.
                uint carry = 1;
                for (int j = 15; j >= 0; j--)
                {
                    carry += ctr[j];
                    ctr[j] = (byte)carry;
                    carry >>= 8;
                }
            }
            // XOR with the keystream, so the same call with the same key and counter also
            // decrypts.
            for (int i = 0; i < plaintext.Length; i++)
            {
                block[i] = (byte)(plaintext[i] ^ keystream[i]);
            }
            return block;
        }
    }
}
