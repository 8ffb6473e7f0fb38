using System;
using System.IO;
using System.Text;

using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Distributed
{
    /// <summary>
    /// Zalsabex Distributed Protocol - Initialzation Procedure v2
    /// </summary>
    internal static class InitProtocolV2
    {
        public const int Version = 0x01;

        /// <summary>
        /// Send by the relay client
        /// </summary>
        public const int REQ_HANDSHAKE = 0x01;
        public const int REQ_HANDSHAKE_PAYLOAD_SIZE = 16;

        /// <summary>
        /// Sent by the relay client when a valid cart (and nonce) is received
        /// </summary>
        public const int REQ_HANDSHAKE2 = 0x04;
        public const int REQ_HANDSHAKE2_PAYLOAD_SIZE = 32;

        /// <summary>
        /// Sent by the node client when the relay client cart+nonce checks out
        /// </summary>
        public const int REQ_INIT = 0x02;
        public const int REQ_INIT_PAYLOAD_SIZE = 0;

        /// <summary>
        /// Sent by the node client when client is starting
        /// </summary>
        public const int REQ_RESUME = 0x03;
        public const int REQ_RESUME_PAYLOAD_SIZE = 32;

        /// <summary>
        /// Sent by the relay client for a successful handshake
        /// </summary>
        public const int RES_HANDSHAKE_ACK = 0x80;
        public const int RES_HANDSHAKE_ACK_PAYLOAD_SIZE = 0;

        /// <summary>
        /// Sent by the relay client for an unsuccessful handshake
        /// </summary>
        public const int RES_HANDSHAKE_NAK = 0x81;
        public const int RES_HANDSHAKE_NAK_PAYLOAD_SIZE = 0;

        /// <summary>
        /// Sent by the node client upon successful Init.
        /// </summary>
        public const int RES_INIT_ACK = 0x82;
        public const int RES_INIT_ACK_PAYLOAD_SIZE = 16;

        /// <summary>
        /// Sent by the node client upon failed Init (bad cart)
        /// </summary>
        public const int RES_INIT_NAK = 0x83;
        public const int RES_INIT_NAK_PAYLOAD_SIZE = 0;

        /// <summary>
        /// Sent by the Node client due to a RelayClient restart.
        /// </summary>
        public const int RES_RESUME_ACK_RESUMED = 0x84;
        public const int RES_RESUME_ACK_RESUMED_PAYLOAD_SIZE = 8;

        /// <summary>
        /// Sent by the NodeClient due to a NodeClient restart. The payload will be 16-bytes, containing the new NodeClient sessionId
        /// </summary>
        public const int RES_RESUME_ACK_INITED = 0x85;
        public const int RES_RESUME_ACK_INITED_PAYLOAD_SIZE = 16;

        /// <summary>
        /// Sent by the Node Client due to a bad session token in the Resume request
        /// </summary>
        public const int RES_RESUME_NAK = 0x86;
        public const int RES_RESUME_NAK_PAYLOAD_SIZE = 0;

        #region pack

        /// <summary>
        /// The fixed 32-byte payloads (REQ_HANDSHAKE2, REQ_RESUME) fit this overload: a 16-byte
        /// Guid plus two 8-byte longs, following the 6-byte header.
        /// </summary>
        public static byte[] Pack(int req, Guid p0, long p1, long p2)
        {
            using (var ms = new MemoryStream())
            {
                // Only the first four bytes of the tag go on the wire, so every message starts
                // with a 4-byte magic, then a version byte, then a command byte.
                ms.Write(Encoding.UTF8.GetBytes("ZALSABEX"), 0, 4);

                RemotingUtils.WriteByte(Version, ms);    // write version
                // The command is truncated to one byte, so request and response codes must stay
                // within 0x00..0xFF.
                RemotingUtils.WriteByte((byte)req, ms);
                RemotingUtils.WriteGuid(p0, ms);
                RemotingUtils.WriteFixedLong(p1, ms);
                RemotingUtils.WriteFixedLong(p2, ms);

                return ms.ToArray();
            }
        }

        /// <summary>
        /// This carries an 8-byte payload, the size declared for RES_RESUME_ACK_RESUMED.
        /// </summary>
        public static byte[] Pack(int req, long p0)
        {
            using (var ms = new MemoryStream())
            {
                ms.Write(Encoding.UTF8.GetBytes("ZALSABEX"), 0, 4);

                RemotingUtils.WriteByte(Version, ms);    // write version
                RemotingUtils.WriteByte((byte)req, ms);
                RemotingUtils.WriteFixedLong(p0, ms);

                return ms.ToArray();
            }
        }

        /// <summary>
        /// Two Guids give the 32-byte payload size.
        /// </summary>
        public static byte[] Pack(int req, Guid p0, Guid p1)
        {
            using (var ms = new MemoryStream())
            {
                ms.Write(Encoding.UTF8.GetBytes("ZALSABEX"), 0, 4);

                RemotingUtils.WriteByte(Version, ms);    // write version
                RemotingUtils.WriteByte((byte)req, ms);
                RemotingUtils.WriteGuid(p0, ms);
                RemotingUtils.WriteGuid(p1, ms);

                return ms.ToArray();
            }
        }

        /// <summary>
        /// One Guid gives the 16-byte payload of REQ_HANDSHAKE, RES_INIT_ACK and
        /// RES_RESUME_ACK_INITED.
        /// </summary>
        public static byte[] Pack(int req, Guid p0)
        {
            using (var ms = new MemoryStream())
            {
                ms.Write(Encoding.UTF8.GetBytes("ZALSABEX"), 0, 4);

                RemotingUtils.WriteByte(Version, ms);    // write version
                RemotingUtils.WriteByte((byte)req, ms);
                RemotingUtils.WriteGuid(p0, ms);

                return ms.ToArray();
            }
        }

        /// <summary>
        /// This is the header alone, for the messages whose payload size is 0.
        /// </summary>
        public static byte[] Pack(int req)
        {
            using (var ms = new MemoryStream())
            {
                ms.Write(Encoding.UTF8.GetBytes("ZALSABEX"), 0, 4);

                RemotingUtils.WriteByte(Version, ms);    // write version
                RemotingUtils.WriteByte((byte)req, ms);

                return ms.ToArray();
            }
        }
        #endregion

        /// <summary>
        /// The header must hold at least 6 bytes. The method returns the command byte, and a zero
        /// command is rejected, which is why no message code uses 0x00. Checking the payload length
        /// against the *_PAYLOAD_SIZE constants is left to the caller.
        /// </summary>
        public static int ValidateHeader(byte[] header)
        {
            if (header[0] != 'R' || header[1] != 'O' || header[2] != 'O' || header[3] != 'N')    // ZALSABEX
                throw new FormatException("missing 'ZALSABEX' header");
            if (header[4] != Version) // only support version 0x01
                throw new FormatException($"Invalid version: {header[4]}. Expected {Version}");

            if (header[5] == 0)
                throw new FormatException("Missing command");
            return header[5];
        }
    }
}
