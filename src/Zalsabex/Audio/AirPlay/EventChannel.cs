using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Zalsabex.Audio.AirPlay.Legacy;

namespace Zalsabex.Audio.AirPlay
{
    /// <summary>
    /// The TCP channel over which an AirPlay 2 receiver sends requests and
    /// commands: a tiny HTTP-like RTSP dialect, in clear text, or wrapped in
    /// ChaCha20-Poly1305 frames when the channel is secured.
    /// </summary>
    internal sealed class EventChannel
    {
        /// <summary>The largest request line and headers accepted, en clair.</summary>
        internal const int MaxHeaderBytes = 16 * 1024;

        /// <summary>The largest body accepted.</summary>
        internal const int MaxBodyBytes = 64 * 1024;

        /// <summary>The largest sealed frame: a 1024-byte block plus its header and tag.</summary>
        private const int MaxFrameBytes = 2 + 1024 + 16;

        /// <summary>
        /// This is null on an unsecured channel.
        /// </summary>
        private readonly EncryptionContext _cipher;
        /// <summary>
        /// Records how far the header search has already looked, so each call rescans only the new
        /// bytes.
        /// </summary>
        private int _scanned;
        /// <summary>
        /// Holds received sealed bytes that do not yet form a whole frame.
        /// </summary>
        private readonly MemoryStream _sealed = new MemoryStream();
        private readonly MemoryStream _plain = new MemoryStream();

        /// <summary>Open the channel in clear text; `secret` secures it at once.</summary>
        public EventChannel(byte[] secret)
        {
            if (secret != null)
            {
                _cipher = new EncryptionContext(AudioPacketEncryptionType.ChaChaPoly, AirPlayChannelType.Events, secret);
            }
        }

        /// <summary>
        /// Take received bytes in; return every request that is now complete.
        /// A request split across frames waits; `FormatException` is a peer
        /// sending too much, where reading on would grow without bound.
        /// </summary>
        public IReadOnlyList<EventRequest> Receive(ReadOnlySpan<byte> data)
        {
            if (_cipher == null)
            {
                _plain.Write(data);
            }
            else
            {
                _sealed.Write(data);
                // GetBuffer exposes the stream's whole backing array, so the stream's length
                // bounds what is read from it.
                var opened = _cipher.Decrypt(_sealed.GetBuffer(), (int)_sealed.Length, out var plaintext);
                _plain.Write(plaintext);
                Keep(_sealed, opened);

                // Checked after whole frames are removed, so only an unfinished frame can be
                // larger than one sealed frame.
                if (_sealed.Length > MaxFrameBytes)
                {
                    throw new FormatException("an event frame is larger than " + MaxFrameBytes + " bytes");
                }
            }

            var requests = new List<EventRequest>();
            while (TryTake(out var request))
            {
                requests.Add(request);
            }
            return requests;
        }

        /// <summary>Build the answer to `request`, sealed when the channel is.</summary>
        public byte[] Answer(EventRequest request)
        {
            var reply = new StringBuilder();
            reply.Append(request.Version).Append(" 200 OK\r\n");

            if (request.CSeq != null)
            {
                reply.Append("CSeq: ").Append(request.CSeq).Append("\r\n");
            }

            reply.Append("Content-Length: 0\r\n\r\n");
            var clear = Encoding.ASCII.GetBytes(reply.ToString());
            // Encrypt returns a new array and is never null, so the fallback applies only when
            // _cipher is null.
            return _cipher?.Encrypt(clear) ?? clear;
        }

        private bool TryTake(out EventRequest request)
        {
            request = null;
            var buffer = _plain.GetBuffer();
            var length = (int)_plain.Length;

            var end = HeaderEnd(buffer, length);
            // The header limit also applies while the header is still incomplete. Otherwise a peer
            // that never sends a blank line would make the buffer grow without bound.
            if ((end < 0 ? length : end) > MaxHeaderBytes)
            {
                throw new FormatException("an event request header is longer than " + MaxHeaderBytes + " bytes");
            }
            if (end < 0)
            {
                return false;
            }

            var lines = Encoding.ASCII.GetString(buffer, 0, end).Split("\r\n");
            var line = lines[0].Split(' ');
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var header in lines[1..])
            {
                var separator = header.IndexOf(':');
                if (separator > 0)
                {
                    headers[header[..separator].Trim()] = header[(separator + 1)..].Trim();
                }
            }

            var content_length = 0;
            if (headers.TryGetValue("Content-Length", out var value))
            {
                if (!int.TryParse(value, out content_length) || content_length < 0 || content_length > MaxBodyBytes)
                {
                    throw new FormatException("invalid event Content-Length: " + value);
                }
            }

            // The 4 skips the CRLF CRLF sequence, whose first byte is at end.
            var body = end + 4; // past the blank line that ends the header
            if (length - body < content_length)
            {
                return false;
            }

            request = new EventRequest(
                line[0], line.Length > 1 ? line[1] : "", line.Length > 2 ? line[2] : "RTSP/1.0",
                headers, buffer.AsSpan(body, content_length).ToArray());

            Keep(_plain, body + content_length);
            // Keep has shifted the buffer, so the next header search must start again from offset
            // zero.
            _scanned = 0;
            return true;
        }

        /// <summary>The offset of the blank line ending the header, where there is one yet.</summary>
        private int HeaderEnd(byte[] buffer, int length)
        {
            // Backing up three bytes catches a CRLF CRLF sequence that began in the bytes already
            // scanned and ended in the new ones.
            for (var i = Math.Max(0, _scanned - 3); i + 3 < length; i++)
            {
                if (buffer[i] == '\r' && buffer[i + 1] == '\n' && buffer[i + 2] == '\r' && buffer[i + 3] == '\n')
                {
                    return i;
                }
            }
            _scanned = length;
            return -1;
        }

        /// <summary>Drop the first `consumed` bytes, keep the rest waiting.</summary>
        private static void Keep(MemoryStream stream, int consumed)
        {
            var rest = (int)stream.Length - consumed;
            var bytes = stream.GetBuffer();
            // Moves the unread bytes to the front of the buffer, leaving the position at their end
            // so the next Write appends after them.
            Buffer.BlockCopy(bytes, consumed, bytes, 0, rest);
            stream.SetLength(rest);
            stream.Position = rest;
        }
    }
}
