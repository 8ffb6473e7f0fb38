/*
 * Builds and checks the binary messages of a connection setup exchange. StartMessage writes a
 * header: four marker bytes, a version byte and a command byte. Each Pack overload then appends
 * Guid and fixed long fields, in argument order, for one payload shape. Request codes are small
 * numbers and response codes start at 128, and each code has a declared payload size.
 * ValidateHeader checks a received header and returns the command byte, so the caller can choose
 * the matching payload size.
 */
using System;
using System.IO;
using System.Text;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Distributed {
    internal static class InitProtocolV2 {
        /// <summary>
        /// Written as the fifth header byte; ValidateHeader rejects any message carrying another
        /// value.
        /// </summary>
        public const int Version = 1;

        public const int REQ_HANDSHAKE                       = 1;
        public const int REQ_HANDSHAKE_PAYLOAD_SIZE          = 16;
        public const int REQ_HANDSHAKE2                      = 4;
        public const int REQ_HANDSHAKE2_PAYLOAD_SIZE         = 32;
        public const int REQ_INIT                            = 2;
        public const int REQ_INIT_PAYLOAD_SIZE               = 0;
        public const int REQ_RESUME                          = 3;
        public const int REQ_RESUME_PAYLOAD_SIZE             = 32;

        /// <summary>
        /// Responses are numbered from 128 upward and requests from 1 upward, so a command byte
        /// alone shows the direction of a message.
        /// </summary>
        public const int RES_HANDSHAKE_ACK                   = 128;
        public const int RES_HANDSHAKE_ACK_PAYLOAD_SIZE      = 0;
        public const int RES_HANDSHAKE_NAK                   = 129;
        public const int RES_HANDSHAKE_NAK_PAYLOAD_SIZE      = 0;
        public const int RES_INIT_ACK                        = 130;
        public const int RES_INIT_ACK_PAYLOAD_SIZE           = 16;
        public const int RES_INIT_NAK                        = 131;
        public const int RES_INIT_NAK_PAYLOAD_SIZE           = 0;
        public const int RES_RESUME_ACK_RESUMED              = 132;
        public const int RES_RESUME_ACK_RESUMED_PAYLOAD_SIZE = 8;
        public const int RES_RESUME_ACK_INITED               = 133;
        public const int RES_RESUME_ACK_INITED_PAYLOAD_SIZE  = 16;
        public const int RES_RESUME_NAK                      = 134;
        public const int RES_RESUME_NAK_PAYLOAD_SIZE         = 0;

        private static MemoryStream StartMessage(int req) {
            var ms = new MemoryStream();
            // Only the first 4 bytes of the encoded marker are written, which are the bytes
            // ValidateHeader compares.
            ms.Write(Encoding.UTF8.GetBytes("ZALSABEX"), 0, 4);
            // Cast to byte; every code declared here (up to 134) fits, and so does Version.
            RemotingUtils.WriteByte((byte)Version, ms);
            RemotingUtils.WriteByte((byte)req, ms);
            return ms;
        }

        /// <summary>
        /// Fields are written Guid first, then p1, then p2, and the reader must take them in that
        /// order.
        /// </summary>
        public static byte[] Pack(int req, Guid p0, long p1, long p2) {
            using (var ms = StartMessage(req)) {
                RemotingUtils.WriteGuid(p0, ms);
                RemotingUtils.WriteFixedLong(p1, ms);
                RemotingUtils.WriteFixedLong(p2, ms);
                return ms.ToArray();
            }
        }

        public static byte[] Pack(int req, long p0) {
            using (var ms = StartMessage(req)) {
                RemotingUtils.WriteFixedLong(p0, ms);
                return ms.ToArray();
            }
        }

        public static byte[] Pack(int req, Guid p0, Guid p1) {
            using (var ms = StartMessage(req)) {
                RemotingUtils.WriteGuid(p0, ms);
                RemotingUtils.WriteGuid(p1, ms);
                return ms.ToArray();
            }
        }

        public static byte[] Pack(int req, Guid p0) {
            using (var ms = StartMessage(req)) {
                RemotingUtils.WriteGuid(p0, ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Header only, for commands whose declared payload size is 0.
        /// </summary>
        public static byte[] Pack(int req) {
            using (var ms = StartMessage(req)) {
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Needs at least 6 bytes; a shorter array throws IndexOutOfRangeException before any
        /// FormatException.
        /// </summary>
        public static int ValidateHeader(byte[] header) {
            if (header[0] != 'Z' || header[1] != 'A' || header[2] != 'L' || header[3] != 'S') { // as Pack writes it
                throw new FormatException("missing 'ZALSABEX' header");
            }
            if (header[4] != Version) {
                throw new FormatException($"Invalid version: {header[4]}. Expected {Version}");
            }
            // Zero is the only command value refused; any other byte, even an undeclared one, is
            // returned for the caller to handle.
            if (header[5] == 0) {
                throw new FormatException("Missing command");
            }
            return header[5];
        }
    }
}
