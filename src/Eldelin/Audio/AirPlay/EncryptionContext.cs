/*
 * Frames a byte stream with ChaCha20-Poly1305 for one bidirectional channel, keeping a separate
 * key and counter for each direction. The constructor derives both 32-byte keys from the shared
 * secret with HKDF-SHA512, picking salt and label by channel type, and rejects every encryption
 * type except ChaChaPoly. Encrypt splits a buffer into blocks of at most 1024 bytes, each written
 * as a 2-byte length, then the ciphertext, then a 16-byte tag. Decrypt walks the same layout. Each
 * block's nonce comes from the next value of that direction's counter, so both sides must handle
 * blocks in the same order and skip none.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Base;
using NaCl.Core;

namespace Eldelin.Audio.AirPlay
{
	internal class EncryptionContext : IDisposable
	{
		private readonly AudioPacketEncryptionType _type;
		private readonly byte[] _encryption_key;
		private readonly byte[] _decryption_key;

		private ulong _encryption_counter;
		private ulong _decryption_counter;

		private readonly RandomNumberGenerator _rng = RandomNumberGenerator.Create();

		private ChaCha20Poly1305 _encryptor;
		private ChaCha20Poly1305 _decryptor;

		private readonly int _block_max;
		private readonly int _tag_len;


		public EncryptionContext(AudioPacketEncryptionType enc_type, AirPlayChannelType channel_type, byte[] shared_secret)
		{
			if (enc_type != AudioPacketEncryptionType.ChaChaPoly)
				throw new InvalidOperationException("this constructor only supports chacha20poly1305 encryption");
			_type = enc_type;

			// derive our encryption keys.  these salts and labels are the same ones that are used
			// by the official client.  the naming of the control/events channel is a bit confusing,
			// since the control and events channels are bidirectional, so the data buffer sent from
			// client -> server is nominally the "control write" or "events write" channel buffer, while
			// the buffer sent from the server to the client is the "control read" or "events read" buffer.
			byte[] encryption_salt, encryption_labelbytes, decryption_salt, decryption_labelbytes;
			if (channel_type == AirPlayChannelType.Control)
			{
				encryption_salt = System.Text.Encoding.ASCII.GetBytes("Control-Salt");
				encryption_labelbytes = System.Text.Encoding.ASCII.GetBytes("Control-Write-Encryption-Key");
				decryption_salt = System.Text.Encoding.ASCII.GetBytes("Control-Salt");
				decryption_labelbytes = System.Text.Encoding.ASCII.GetBytes("Control-Read-Encryption-Key");
			}
			else if (channel_type == AirPlayChannelType.Events)
			{
				encryption_salt = System.Text.Encoding.ASCII.GetBytes("Events-Salt");
				// For events, the encryption key uses the Read label and the decryption key uses
				// the Write label, the reverse of the control pairing above.
				encryption_labelbytes = System.Text.Encoding.ASCII.GetBytes("Events-Read-Encryption-Key");
				decryption_salt = System.Text.Encoding.ASCII.GetBytes("Events-Salt");
				decryption_labelbytes = System.Text.Encoding.ASCII.GetBytes("Events-Write-Encryption-Key");
			}
			else
			{
				throw new NotImplementedException($"channel type {channel_type} is not yet implemented");
			}

			// HKDF.DeriveKey takes the input key, output length, salt and info in that order, so
			// the label strings serve as the HKDF info.
			_encryption_key = HKDF.DeriveKey(HashAlgorithmName.SHA512,
											 shared_secret,
											 32,
											 encryption_salt,
											 encryption_labelbytes);
			_decryption_key = HKDF.DeriveKey(HashAlgorithmName.SHA512,
											 shared_secret,
											 32,
											 decryption_salt,
											 decryption_labelbytes);

			_encryptor = new ChaCha20Poly1305(_encryption_key);
			_decryptor = new ChaCha20Poly1305(_decryption_key);

			_encryption_counter = 0;
			_decryption_counter = 0;

			// Largest plaintext per block; the same value also sizes Decrypt's block buffer.
			_block_max = 1024;
			// Poly1305 tags are 16 bytes, so each block adds this plus the 2-byte length prefix.
			_tag_len = 16;
		}

		public byte[] Encrypt(byte[] plaintext)
		{
			if (_type == AudioPacketEncryptionType.ChaChaPoly)
			{
				byte[] nonce = new byte[12];
				// Ceiling division: 2500 bytes gives 1 + 2499/1024 = 3 blocks (1024, 1024 and 452
				// bytes) and an output of 2500 + 3 * 18 = 2554 bytes. An empty input gives 1 +
				// (-1)/1024 = 1, because integer division truncates toward zero, so it still emits
				// one zero-length block with its tag.
				int block_count = 1 + (plaintext.Length - 1) / _block_max;
				byte[] ciphertext = new byte[plaintext.Length + (block_count * (_tag_len + 2))];

				int cur_offset = 0, enc_offset = 0;
				for (int i = 0; i < block_count; i++)
				{
					ushort cur_block_len = (ushort)((plaintext.Length - cur_offset) > _block_max ? _block_max : (plaintext.Length - cur_offset));

					// add 2-byte length
					BitConverter.TryWriteBytes(ciphertext.AsSpan(enc_offset, 2), cur_block_len);
					enc_offset += 2;

					// be aware that only the first four bytes of nonce are unused, and the next eight bytes
					// are our counter.  do not use the first four bytes of the nonce!
					BitConverter.TryWriteBytes(nonce.AsSpan(4, 8), _encryption_counter);
					// The counter advances per block, not per call, so no nonce repeats across the
					// blocks of one buffer or across calls; BitConverter writes it in the
					// machine's byte order.
					++_encryption_counter;
					// The 2-byte length just written is passed as associated data, so the tag also
					// authenticates the block length; the ciphertext goes right after the prefix
					// and the tag right after the ciphertext.
					_encryptor.Encrypt(nonce, plaintext.AsSpan(cur_offset, cur_block_len),
									   ciphertext.AsSpan(enc_offset, cur_block_len),
									   ciphertext.AsSpan(enc_offset + cur_block_len, _tag_len),
									   ciphertext.AsSpan(enc_offset - 2, 2));

					cur_offset += cur_block_len;
					enc_offset += cur_block_len + _tag_len;
				}

				return ciphertext;
			}

			if (_type == AudioPacketEncryptionType.AES)
				throw new NotImplementedException("aes encryption is not implemented for this method");

			// AudioPacketEncryptionType.None
			return plaintext;
		}

		/// <summary>
		/// Reads blocks from the first count bytes until the offset reaches count, appends each
		/// block's plaintext and reports count as the number of bytes used. The decryption counter
		/// must stay in step with the peer's encryption counter, since each block's nonce is built
		/// from it.
		/// </summary>
		public int Decrypt(byte[] ciphertext, int count, out byte[] plaintext)
		{
            if (_type == AudioPacketEncryptionType.ChaChaPoly)
            {
				var nonce = new byte[12];

				byte[] this_block = new byte[_block_max];
                using (MemoryStream response_plaintext = new MemoryStream())
                {
                    int cur_offset = 0, dec_offset = 0;
                    while (cur_offset < count)
                    {
                        // The length prefix is read with BitConverter, matching the way Encrypt
                        // writes it.
                        ushort this_block_len = BitConverter.ToUInt16(ciphertext, cur_offset);
                        cur_offset += 2;
                        BitConverter.TryWriteBytes(nonce.AsSpan(4, 8), _decryption_counter);
                        ++_decryption_counter;

                        // Uses the same associated data as Encrypt: the two length bytes just
                        // before the ciphertext.
                        _decryptor.Decrypt(nonce, ciphertext.AsSpan(cur_offset, this_block_len),
                                           ciphertext.AsSpan(cur_offset + this_block_len, _tag_len),
                                           this_block.AsSpan(0, this_block_len),
                                           ciphertext.AsSpan(cur_offset - 2, 2));

                        response_plaintext.Write(this_block, 0, this_block_len);
                        cur_offset += this_block_len + _tag_len;
                        dec_offset += this_block_len;
                    }
                    plaintext = response_plaintext.ToArray();
                }
            }
			else if (_type == AudioPacketEncryptionType.AES)
			{
				throw new NotImplementedException("aes encryption is not implemented for this method");
			}
			else
			{
				// With no encryption the input array is handed back as it is, and count is
				// returned.
				plaintext = ciphertext;
			}
			return count;
		}

		public void Dispose()
		{

		}
	}
}
