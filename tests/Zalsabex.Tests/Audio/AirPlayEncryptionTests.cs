using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Xunit;
using Zalsabex.Audio.AirPlay;
using Zalsabex.Audio.AirPlay.Legacy;
using EncryptionContext = Zalsabex.Audio.AirPlay.EncryptionContext;

namespace Zalsabex.Tests.Audio
{
    // The encrypted RTSP channel after pairing: EncryptionContext is the sender's end; the
    // receiver's end derives its keys from the same shared secret with the project's HKDF and
    // seals and opens the same frames (2-byte little-endian length, sealed with it as associated
    // data, 16-byte tag, nonce = 4 zero bytes + the frame counter).
    public class AirPlayEncryptionTests
    {
        sealed class ReceiverEnd
        {
            readonly NaCl.Core.ChaCha20Poly1305 _open;
            readonly NaCl.Core.ChaCha20Poly1305 _seal;
            ulong _open_counter;
            ulong _seal_counter;

            // The receiver opens with the key the sender writes with, and seals with the other.
            public ReceiverEnd(byte[] secret, string salt, string senderWrites, string senderReads)
            {
                _open = new NaCl.Core.ChaCha20Poly1305(Key(secret, salt, senderWrites));
                _seal = new NaCl.Core.ChaCha20Poly1305(Key(secret, salt, senderReads));
            }

            static byte[] Key(byte[] secret, string salt, string info) =>
                AirPlayCrypto.HkdfSha512(secret, 32, Encoding.ASCII.GetBytes(salt), Encoding.ASCII.GetBytes(info));

            static byte[] Nonce(ulong counter)
            {
                var n = new byte[12];
                BitConverter.TryWriteBytes(n.AsSpan(4), counter);
                return n;
            }

            public byte[] Seal(byte[] payload)
            {
                var frame = new byte[2 + payload.Length + 16];
                BitConverter.TryWriteBytes(frame.AsSpan(0, 2), (ushort)payload.Length);
                _seal.Encrypt(Nonce(_seal_counter++), payload, frame.AsSpan(2, payload.Length), frame.AsSpan(2 + payload.Length, 16), frame.AsSpan(0, 2));
                return frame;
            }

            public byte[] OpenAll(byte[] frames)
            {
                var output = new MemoryStream();
                var pos = 0;
                while (pos < frames.Length)
                {
                    int len = BitConverter.ToUInt16(frames, pos);
                    var plain = new byte[len];
                    _open.Decrypt(Nonce(_open_counter++), frames.AsSpan(pos + 2, len), frames.AsSpan(pos + 2 + len, 16), plain, frames.AsSpan(pos, 2));
                    output.Write(plain);
                    pos += 2 + len + 16;
                }
                return output.ToArray();
            }
        }

        static readonly byte[] Secret = Enumerable.Range(1, 64).Select(i => (byte)i).ToArray();

        public static TheoryData<AirPlayChannelType, string, string, string> Channels => new()
        {
            { AirPlayChannelType.Control, "Control-Salt", "Control-Write-Encryption-Key", "Control-Read-Encryption-Key" },
            // The peer opens the events channel, so this end writes with the read key.
            { AirPlayChannelType.Events, "Events-Salt", "Events-Read-Encryption-Key", "Events-Write-Encryption-Key" },
        };

        [Theory]
        [MemberData(nameof(Channels))]
        public void SealedFrames_OpenAtTheReceiver_AndItsFramesOpenHere(AirPlayChannelType channel, string salt, string senderWrites, string senderReads)
        {
            using var sender = new EncryptionContext(AudioPacketEncryptionType.ChaChaPoly, channel, Secret);
            var receiver = new ReceiverEnd(Secret, salt, senderWrites, senderReads);

            // 2500 bytes go out as frames of 1024, 1024 and 452 payload bytes.
            var request = RandomNumberGenerator.GetBytes(2500);
            var sealedRequest = sender.Encrypt(request);
            Assert.Equal(2500 + 3 * 18, sealedRequest.Length);
            Assert.Equal(request, receiver.OpenAll(sealedRequest));

            var reply = Encoding.ASCII.GetBytes("RTSP/1.0 200 OK\r\nCSeq: 1\r\n\r\n");
            var frame = receiver.Seal(reply);
            Assert.Equal(frame.Length, sender.Decrypt(frame, frame.Length, out var opened));
            Assert.Equal(reply, opened);
        }

        [Fact]
        public void Decrypt_LeavesAPartialFrameForLater_WithoutLosingStep()
        {
            using var sender = new EncryptionContext(AudioPacketEncryptionType.ChaChaPoly, AirPlayChannelType.Control, Secret);
            var receiver = new ReceiverEnd(Secret, "Control-Salt", "Control-Write-Encryption-Key", "Control-Read-Encryption-Key");
            var first = receiver.Seal(Encoding.ASCII.GetBytes("first"));
            var second = receiver.Seal(Encoding.ASCII.GetBytes("second"));
            var stream = first.Concat(second).ToArray();

            // Only part of the second frame has arrived.
            var consumed = sender.Decrypt(stream, first.Length + 5, out var plain);
            Assert.Equal(first.Length, consumed);
            Assert.Equal("first", Encoding.ASCII.GetString(plain));

            var rest = stream.Skip(consumed).ToArray();
            Assert.Equal(rest.Length, sender.Decrypt(rest, rest.Length, out plain));
            Assert.Equal("second", Encoding.ASCII.GetString(plain));
        }

        [Fact]
        public void Decrypt_RefusesAFrameWhoseLengthWasAltered()
        {
            using var sender = new EncryptionContext(AudioPacketEncryptionType.ChaChaPoly, AirPlayChannelType.Control, Secret);
            var receiver = new ReceiverEnd(Secret, "Control-Salt", "Control-Write-Encryption-Key", "Control-Read-Encryption-Key");
            var frame = receiver.Seal(Encoding.ASCII.GetBytes("GET_PARAMETER volume"));
            // The length prefix is associated data, so the tag covers it: a shorter length over
            // the same bytes must not open.
            frame[0]--;

            Assert.ThrowsAny<CryptographicException>(() => sender.Decrypt(frame, frame.Length, out _));
        }
    }
}
