// Stand-in for the NaCl.Core library (not served here): the ChaCha20-Poly1305 AEAD members that
// the AirPlay code calls, handing the work on to BouncyCastle's ChaCha20-Poly1305 (RFC 8439).
using System;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;
using BcChaCha20Poly1305 = Org.BouncyCastle.Crypto.Modes.ChaCha20Poly1305;

namespace NaCl.Core
{
    public class ChaCha20Poly1305
    {
        public const int KEY_SIZE_IN_BYTES = 32;
        public const int NONCE_SIZE_IN_BYTES = 12;
        public const int TAG_SIZE_IN_BYTES = 16;

        private readonly byte[] _key;

        public ChaCha20Poly1305(ReadOnlyMemory<byte> key)
        {
            if (key.Length != KEY_SIZE_IN_BYTES)
                throw new CryptographicException($"The key length in bytes must be {KEY_SIZE_IN_BYTES}.");
            _key = key.ToArray();
        }

        /// <summary>Seals plaintext into ciphertext (same length) and writes the 16-byte tag.</summary>
        public void Encrypt(ReadOnlySpan<byte> nonce, ReadOnlySpan<byte> plaintext, Span<byte> ciphertext, Span<byte> tag, ReadOnlySpan<byte> associatedData = default)
        {
            if (ciphertext.Length < plaintext.Length)
                throw new ArgumentException("The ciphertext buffer is smaller than the plaintext.", nameof(ciphertext));
            if (tag.Length < TAG_SIZE_IN_BYTES)
                throw new ArgumentException($"The tag buffer must hold {TAG_SIZE_IN_BYTES} bytes.", nameof(tag));

            var cipher = Init(true, nonce, associatedData);
            var output = new byte[plaintext.Length + TAG_SIZE_IN_BYTES];
            var len = cipher.ProcessBytes(plaintext.ToArray(), 0, plaintext.Length, output, 0);
            cipher.DoFinal(output, len);
            output.AsSpan(0, plaintext.Length).CopyTo(ciphertext);
            output.AsSpan(plaintext.Length, TAG_SIZE_IN_BYTES).CopyTo(tag);
        }

        /// <summary>Opens ciphertext into plaintext; throws when the tag does not match.</summary>
        public void Decrypt(ReadOnlySpan<byte> nonce, ReadOnlySpan<byte> ciphertext, ReadOnlySpan<byte> tag, Span<byte> plaintext, ReadOnlySpan<byte> associatedData = default)
        {
            if (plaintext.Length < ciphertext.Length)
                throw new ArgumentException("The plaintext buffer is smaller than the ciphertext.", nameof(plaintext));

            var cipher = Init(false, nonce, associatedData);
            var input = new byte[ciphertext.Length + tag.Length];
            ciphertext.CopyTo(input);
            tag.CopyTo(input.AsSpan(ciphertext.Length));
            var output = new byte[ciphertext.Length];
            try
            {
                var len = cipher.ProcessBytes(input, 0, input.Length, output, 0);
                cipher.DoFinal(output, len);
            }
            catch (InvalidCipherTextException e)
            {
                throw new CryptographicException("The ciphertext could not be authenticated.", e);
            }
            output.CopyTo(plaintext);
        }

        private BcChaCha20Poly1305 Init(bool forEncryption, ReadOnlySpan<byte> nonce, ReadOnlySpan<byte> associatedData)
        {
            if (nonce.Length != NONCE_SIZE_IN_BYTES)
                throw new ArgumentException($"The nonce length in bytes must be {NONCE_SIZE_IN_BYTES}.", nameof(nonce));
            var cipher = new BcChaCha20Poly1305();
            cipher.Init(forEncryption, new AeadParameters(new KeyParameter(_key), TAG_SIZE_IN_BYTES * 8, nonce.ToArray(), associatedData.ToArray()));
            return cipher;
        }
    }

}
