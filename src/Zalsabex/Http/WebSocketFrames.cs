using System;

namespace Zalsabex.Http
{
    public enum WebSocketMessageType
    {
        Empty,
        Text,
        Binary,
    }

    /// <summary>
    /// Frame opcodes, https://tools.ietf.org/html/rfc6455#section-5.2
    /// </summary>
    internal enum Opcode
    {
        Continuation = 0,
        Text         = 1,
        Binary       = 2,
        Close        = 8,
        Ping         = 9,
        Pong         = 10,
    }

    internal sealed class WebSocketFrame
    {
        public bool   isLastFrame;
        public Opcode opcode;
        public bool   isMasked;
        public byte[] maskingKey;
        public int    payloadLen;
        public byte[] payloadData;
    }

    /// <summary>
    /// Bytes of an encoded frame (or of the handshake response) that are still to be written.
    /// </summary>
    internal sealed class EncodedFrame
    {
        public byte[] Buffer;
        public int    Offset;
        public int    Count;

        public EncodedFrame(byte[] buffer) : this(buffer, 0, buffer.Length) { }

        public EncodedFrame(byte[] buffer, int offset, int count)
        {
            Buffer = buffer;
            Offset = offset;
            Count  = count;
        }
    }

    internal static class NetworkByteOrder
    {
        public static ushort DecodeUShort(byte[] buffer, int offset)
        {
            return (ushort)((buffer[offset] << 8) | buffer[offset + 1]);
        }

        public static ulong DecodeULong(byte[] buffer, int offset)
        {
            ulong v = 0;
            for (int i = 0; i < 8; i++)
                v = (v << 8) | buffer[offset + i];
            return v;
        }

        public static void EncodeUShort(ushort value, byte[] buffer, int offset)
        {
            buffer[offset]     = (byte)(value >> 8);
            buffer[offset + 1] = (byte)value;
        }

        public static void EncodeULong(ulong value, byte[] buffer, int offset)
        {
            for (int i = 7; i >= 0; i--)
            {
                buffer[offset + i] = (byte)value;
                value >>= 8;
            }
        }
    }

    /// <summary>
    /// Reads one frame from the bytes handed to it, possibly over several calls; unmasks the payload.
    /// </summary>
    internal sealed class WebsocketFrameReader
    {
        readonly WebSocketConnection _connection;

        internal WebSocketFrame _frame = new WebSocketFrame();

        readonly byte[] _header = new byte[14];
        int _headerlen;     // bytes of _header filled
        int _headerneed = 2; // bytes of header known to be needed so far
        int _payloadread;

        public bool FrameReady { get; private set; }

        public WebsocketFrameReader(WebSocketConnection connection)
        {
            _connection = connection;
        }

        /// <summary>
        /// Consumes bytes of the frame from buffer and returns how many were used.
        /// </summary>
        public int HandleData(byte[] buffer, int offset, int count)
        {
            int used = 0;

            while (_headerlen < _headerneed && used < count)
            {
                _header[_headerlen++] = buffer[offset + used++];

                if (_headerlen == 2)
                {
                    _frame.isLastFrame = (_header[0] & 0x80) != 0;
                    _frame.opcode      = (Opcode)(_header[0] & 0x0F);
                    _frame.isMasked    = (_header[1] & 0x80) != 0;

                    int len = _header[1] & 0x7F;
                    _headerneed = 2 + (len == 126 ? 2 : len == 127 ? 8 : 0) + (_frame.isMasked ? 4 : 0);
                }

                if (_headerlen == _headerneed)
                    _ParseHeader();
            }

            if (_headerlen < _headerneed)
                return used;

            int n = Math.Min(count - used, _frame.payloadLen - _payloadread);
            if (n > 0)
            {
                Buffer.BlockCopy(buffer, offset + used, _frame.payloadData, _payloadread, n);
                _payloadread += n;
                used += n;
            }

            if (_payloadread == _frame.payloadLen)
            {
                if (_frame.isMasked)
                {
                    for (int i = 0; i < _frame.payloadLen; i++)
                        _frame.payloadData[i] ^= _frame.maskingKey[i % 4];
                }

                FrameReady = true;
            }

            return used;
        }

        void _ParseHeader()
        {
            int pos = 2;
            long len = _header[1] & 0x7F;

            if (len == 126)
            {
                len = NetworkByteOrder.DecodeUShort(_header, pos);
                pos += 2;
            }
            else if (len == 127)
            {
                ulong l = NetworkByteOrder.DecodeULong(_header, pos);
                if (l > int.MaxValue)
                    throw new InvalidOperationException("websocket frame too large: " + l);
                len = (long)l;
                pos += 8;
            }

            if (_frame.isMasked)
            {
                _frame.maskingKey = new byte[4];
                Buffer.BlockCopy(_header, pos, _frame.maskingKey, 0, 4);
            }

            _frame.payloadLen  = (int)len;
            _frame.payloadData = new byte[len];
        }
    }
}
