/*
 * Builds and checks the framing of a small binary init protocol. Each Pack overload writes a
 * 4-byte header, a version byte and a command byte, then its fields in argument order, and returns
 * a fresh array. ValidateHeader reads the same six leading bytes back and returns the command,
 * which a reader pairs with the matching REQ_ or RES_ code and its payload size constant.
 */
using System;
using System.IO;
using System.Text;
using Zalsabex.Broker.Remoting;

namespace Eldelin.Broker.Distributed
{
    static class InitProtocolV2
    {
        public const int Version = 1;

        // these REQ_ and RES_ methods describe a state machine
        public const int REQ_HANDSHAKE = 1;
        /// <summary>
        /// Payload sizes count the bytes after the 6-byte header; 16 is one Guid, the shape that
        /// Pack(int, Guid) writes.
        /// </summary>
        public const int REQ_HANDSHAKE_PAYLOAD_SIZE = 16;
        public const int REQ_HANDSHAKE2 = 4;
        /// <summary>
        /// 32 bytes is two Guids, the shape that Pack(int, Guid, Guid) writes.
        /// </summary>
        public const int REQ_HANDSHAKE2_PAYLOAD_SIZE = 32;
        public const int REQ_INIT = 2;
        public const int REQ_INIT_PAYLOAD_SIZE = 0;
        public const int REQ_RESUME = 3;
        public const int REQ_RESUME_PAYLOAD_SIZE = 32;

        /// <summary>
        /// Response codes start at 0x80, which keeps them apart from request codes 1 to 4; every
        /// code fits the single command byte.
        /// </summary>
        public const int RES_HANDSHAKE_ACK = 0x80;
        public const int RES_HANDSHAKE_ACK_PAYLOAD_SIZE = 0;
        public const int RES_HANDSHAKE_NAK = 0x81;
        public const int RES_HANDSHAKE_NAK_PAYLOAD_SIZE = 0;
        public const int RES_INIT_ACK = 0x82;
        public const int RES_INIT_ACK_PAYLOAD_SIZE = 16;
        public const int RES_INIT_NAK = 0x83;
        public const int RES_INIT_NAK_PAYLOAD_SIZE = 0;
        public const int RES_RESUME_ACK_RESUMED = 0x84;
        public const int RES_RESUME_ACK_RESUMED_PAYLOAD_SIZE = 8;
        public const int RES_RESUME_ACK_INITED = 0x85;
        public const int RES_RESUME_ACK_INITED_PAYLOAD_SIZE = 16;
        public const int RES_RESUME_NAK = 0x86;
        public const int RES_RESUME_NAK_PAYLOAD_SIZE = 0;

        /// <summary>
        /// The command is cast to byte, so only the low 8 bits of req are sent; 0x86 stays 0x86,
        /// while 256 would become 0.
        /// </summary>
        public static byte[] Pack(int req, Guid p0, long p1, long p2)
        {
            using (var ms = new MemoryStream())
            {
                // Only the first 4 encoded bytes are written, giving the 4-byte header that
                // ValidateHeader checks at indexes 0 to 3.
                ms.Write(Encoding.UTF8.GetBytes("ZALSABEX"), 0, 4);
                RemotingUtils.WriteByte((byte)Version, ms);
                RemotingUtils.WriteByte((byte)req, ms);
                RemotingUtils.WriteGuid(p0, ms);
                RemotingUtils.WriteFixedLong(p1, ms);
                RemotingUtils.WriteFixedLong(p2, ms);
                return ms.ToArray();
            }
        }

        public static byte[] Pack(int req, long p0)
        {
            using (var ms = new MemoryStream())
            {
                ms.Write(Encoding.UTF8.GetBytes("ZALSABEX"), 0, 4);
                RemotingUtils.WriteByte((byte)Version, ms);
                RemotingUtils.WriteByte((byte)req, ms);
                RemotingUtils.WriteFixedLong(p0, ms);
                return ms.ToArray();
            }
        }

        public static byte[] Pack(int req, Guid p0, Guid p1)
        {
            using (var ms = new MemoryStream())
            {
                ms.Write(Encoding.UTF8.GetBytes("ZALSABEX"), 0, 4);
                RemotingUtils.WriteByte((byte)Version, ms);
                RemotingUtils.WriteByte((byte)req, ms);
                RemotingUtils.WriteGuid(p0, ms);
                RemotingUtils.WriteGuid(p1, ms);
                return ms.ToArray();
            }
        }

        public static byte[] Pack(int req, Guid p0)
        {
            using (var ms = new MemoryStream())
            {
                ms.Write(Encoding.UTF8.GetBytes("ZALSABEX"), 0, 4);
                RemotingUtils.WriteByte((byte)Version, ms);
                RemotingUtils.WriteByte((byte)req, ms);
                RemotingUtils.WriteGuid(p0, ms);
                return ms.ToArray();
            }
        }

        public static byte[] Pack(int req)
        {
            using (var ms = new MemoryStream())
            {
                ms.Write(Encoding.UTF8.GetBytes("ZALSABEX"), 0, 4);
                RemotingUtils.WriteByte((byte)Version, ms);
                RemotingUtils.WriteByte((byte)req, ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// The array must hold at least 6 bytes, or indexing throws IndexOutOfRangeException before
        /// any FormatException. The checks run in order (header, version, command), so the first
        /// failure decides the message.
        /// </summary>
        public static int ValidateHeader(byte[] header)
        {
            if (header[0] != 'R' || header[1] != 'O' || header[2] != 'O' || header[3] != 'N')
                throw new FormatException("missing 'ZALSABEX' header");
            if (header[4] != Version)
                throw new FormatException($"Invalid version: {header[4]}. Expected {Version}");
            // A zero command is rejected because no code uses it, so the returned value is always
            // 1 to 255.
            if (header[5] == 0)
                throw new FormatException("Missing command");
            return header[5];
        }
    }
}
