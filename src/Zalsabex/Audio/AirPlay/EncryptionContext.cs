/*
 * Derives a pair of ChaCha20-Poly1305 keys from a shared secret, one for each direction of an
 * AirPlay Control or Events channel, and uses them to seal outgoing bytes into length-prefixed
 * frames and open incoming ones. Encrypt cuts plaintext into frames of at most 1024 bytes, each
 * laid out as a two-byte length, the ciphertext and a 16-byte tag. Decrypt opens as many whole
 * frames as the buffer holds and reports how many bytes it used, so a caller can keep a partial
 * frame until more arrives. Each direction keeps its own counter, which becomes the nonce, so
 * frames must be sealed and opened in the order the peer uses.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Chaos.NaCl;
using NaCl.Core;
using ChaCha20Poly1305 = NaCl.Core.ChaCha20Poly1305;
using Zalsabex.Audio.AirPlay.Legacy;

namespace Zalsabex.Audio.AirPlay
{
    internal class EncryptionContext : IDisposable
    {
        private readonly AudioPacketEncryptionType _type;
        private readonly byte[] _encryption_key;
        private readonly byte[] _decryption_key;
        /// <summary>
        /// Each frame consumes the next counter value as its nonce, separately for each direction,
        /// so a frame skipped or handled out of order leaves every later nonce mismatched with the
        /// peer's.
        /// </summary>
        private ulong _encryption_counter;
        private ulong _decryption_counter;
        private ChaCha20Poly1305 _encryptor;
        private ChaCha20Poly1305 _decryptor;
        private readonly RandomNumberGenerator _rng = RandomNumberGenerator.Create();

        private readonly int _block_max;
        private readonly int _tag_len;

        private const string ControlSalt = "Control-Salt";
        private const string EventsSalt = "Events-Salt";
        private const string ControlWriteEncryptionKey = "Control-Write-Encryption-Key";
        private const string ControlReadEncryptionKey = "Control-Read-Encryption-Key";
        private const string EventsReadEncryptionKey = "Events-Read-Encryption-Key";
        private const string EventsWriteEncryptionKey = "Events-Write-Encryption-Key";

        public EncryptionContext(AudioPacketEncryptionType enc_type, AirPlayChannelType channel_type, byte[] shared_secret)
        {
            if (enc_type != AudioPacketEncryptionType.ChaChaPoly)
            {
                throw new InvalidOperationException("this constructor only supports chacha20poly1305 encryption");
            }

            _type = enc_type;
            byte[] enc_salt;
            byte[] enc_info;
            byte[] dec_salt;
            byte[] dec_info;

            // On the Control channel this side encrypts with the Write key and decrypts with the
            // Read key; on the Events channel the info strings are the other way round, with both
            // directions sharing the channel's salt.
            if (channel_type == AirPlayChannelType.Control)
            {
                enc_salt = Encoding.ASCII.GetBytes(ControlSalt);
                enc_info = Encoding.ASCII.GetBytes(ControlWriteEncryptionKey);
                dec_salt = Encoding.ASCII.GetBytes(ControlSalt);
                dec_info = Encoding.ASCII.GetBytes(ControlReadEncryptionKey);
            }
            else if (channel_type == AirPlayChannelType.Events)
            {
                enc_salt = Encoding.ASCII.GetBytes(EventsSalt);
                enc_info = Encoding.ASCII.GetBytes(EventsReadEncryptionKey);
                dec_salt = Encoding.ASCII.GetBytes(EventsSalt);
                dec_info = Encoding.ASCII.GetBytes(EventsWriteEncryptionKey);
            }
            else
            {
                throw new NotImplementedException($"channel type {channel_type} is not yet implemented");
            }

            // Each key is 32 bytes of HKDF-SHA512 over the shared secret, so the two directions
            // differ only by their info string.
            _encryption_key = AirPlayCrypto.HkdfSha512(shared_secret, 32, enc_salt, enc_info);
            _decryption_key = AirPlayCrypto.HkdfSha512(shared_secret, 32, dec_salt, dec_info);

            _encryptor = new ChaCha20Poly1305(_encryption_key);
            _decryptor = new ChaCha20Poly1305(_decryption_key);

            _encryption_counter = 0;
            _decryption_counter = 0;

            _block_max = 1024;
            _tag_len = 16;
        }

        public byte[] Encrypt(byte[] plaintext)
        {
            if (_type == AudioPacketEncryptionType.ChaChaPoly)
            {
                var nonce_array = new byte[12];
                // Ceiling division: 2500 bytes gives 1 + 2499/1024 = 3 frames, and an empty input
                // gives 1 + 0 = 1 frame, which still carries a header and a tag.
                var num_blocks = 1 + ((plaintext.Length - 1) / _block_max);
                // Every frame adds 18 bytes, a 2-byte header and a 16-byte tag, so 2500 bytes of
                // plaintext become 2500 + 3 * 18 = 2554 bytes.
                var ciphertext = new byte[plaintext.Length + (num_blocks * (_tag_len + 2))];

                var plaintext_position = 0;
                var ciphertext_position = 0;

                for (var i = 0; i < num_blocks; ++i)
                {
                    // The frame length is at most 1024, so the checked cast to ushort cannot
                    // overflow here.
                    var payload_length_u16 = checked((ushort)(plaintext.Length - plaintext_position > _block_max ? _block_max : plaintext.Length - plaintext_position));

                    // The length header is written in the machine's byte order by BitConverter,
                    // and the same order is read back in Decrypt.
                    BitConverter.TryWriteBytes(ciphertext.AsSpan(ciphertext_position, sizeof(ushort)), payload_length_u16);
                    ciphertext_position += 2;

                    // The nonce's first four bytes stay zero; the 64-bit counter fills bytes 4 to
                    // 11.
                    BitConverter.TryWriteBytes(nonce_array.AsSpan(4, 8), _encryption_counter);
                    _encryption_counter++;

                    // The two header bytes are passed as associated data, so the tag also covers
                    // the frame length.
                    _encryptor.Encrypt(
                        nonce_array,
                        plaintext.AsSpan(plaintext_position, payload_length_u16),
                        ciphertext.AsSpan(ciphertext_position, payload_length_u16),
                        ciphertext.AsSpan(ciphertext_position + payload_length_u16, _tag_len),
                        ciphertext.AsSpan(ciphertext_position - 2, 2));

                    plaintext_position += payload_length_u16;
                    ciphertext_position += payload_length_u16 + _tag_len;
                }

                return ciphertext;
            }

            if (_type == AudioPacketEncryptionType.AES)
            {
                throw new NotImplementedException("aes encryption is not implemented for this method");
            }

            return plaintext;
        }

        /// <summary>
        /// Returns the number of bytes consumed, which is always a whole number of frames; the
        /// plaintext holds only the frames that were opened.
        /// </summary>
        public int Decrypt(byte[] ciphertext, int count, out byte[] plaintext)
        {
            if (_type == AudioPacketEncryptionType.ChaChaPoly)
            {
                var nonce_array = new byte[12];
                var plaintext_block = new byte[_block_max];

                using (var plaintext_stream = new MemoryStream())
                {
                    var ciphertext_position = 0;

                    while (ciphertext_position < count)
                    {
                        // Need enough data for length + plaintext_length + tag
                        if (count - ciphertext_position < 2)
                        {
                            break;
                        }

                        // The frame length is read from the first two bytes of each frame, before
                        // the ciphertext and tag.
                        var payload_length_u16 = BitConverter.ToUInt16(ciphertext, ciphertext_position);
                        int marginal_bytes = payload_length_u16 + _tag_len + 2;
                        // A frame not yet fully received stops the loop without using a counter
                        // value, so it can be opened on a later call.
                        if (count - ciphertext_position < marginal_bytes)
                        {
                            break;
                        }

                        BitConverter.TryWriteBytes(nonce_array.AsSpan(4, 8), _decryption_counter);
                        _decryption_counter++;

                        var tag = ciphertext.AsSpan(ciphertext_position + 2 + payload_length_u16, _tag_len);

                        _decryptor.Decrypt(
                            nonce_array,
                            ciphertext.AsSpan(ciphertext_position + 2, payload_length_u16),
                            tag,
                            plaintext_block.AsSpan(0, payload_length_u16),
                            ciphertext.AsSpan(ciphertext_position, 2));

                        // Only the first payload_length_u16 bytes of the shared block buffer
                        // belong to this frame.
                        plaintext_stream.Write(plaintext_block, 0, payload_length_u16);

                        ciphertext_position += marginal_bytes;
                    }

                    plaintext = plaintext_stream.ToArray();
                    // The caller should drop this many leading bytes and keep any remainder for
                    // the next call.
                    return ciphertext_position;
                }
            }

            if (_type == AudioPacketEncryptionType.AES)
            {
                throw new NotImplementedException("aes encryption is not implemented for this method");
            }

            plaintext = ciphertext;
            return count;
        }

        public void Dispose()
        {
        }
    }
}
