/*
 * Builds DMAP-style binary records, each a 4-character ASCII tag, a 4-byte big-endian payload
 * length, then the payload. Leaf values are written in one call. Containers are opened with Begin
 * and closed with End in nested order, and End goes back and fills in the container's length once
 * its contents are written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Zalsabex.Audio.AirPlay.Legacy
{
    internal class DMAPEncoder
    {
        MemoryStream _ms = new MemoryStream();

        /// <summary>
        /// Remembers where a container's length field starts and which tag opened it.
        /// </summary>
        class LengthBackpatch
        {
            public long Offset;
            public string Tag;
        }

        /// <summary>
        /// The innermost open container is on top, so End must close containers in reverse order of
        /// Begin.
        /// </summary>
        Stack<LengthBackpatch> _backpatch = new Stack<LengthBackpatch>();

        public void Begin(string tag)
        {
            if (tag.Length != 4)
                throw new ArgumentException("tag");

            _ms.Write(Encoding.ASCII.GetBytes(tag), 0, 4);
            // Offset is recorded after the tag, so it points at the length field; the zero written
            // next is overwritten by End.
            _backpatch.Push(new LengthBackpatch { Tag = tag, Offset = _ms.Position });
            _WriteInt32(0); // backpatch
        }

        public void WriteString(string tag, string value)
        {
            if (tag.Length != 4)
                throw new ArgumentException("tag");

            _ms.Write(Encoding.ASCII.GetBytes(tag), 0, 4);
            var buf = Encoding.UTF8.GetBytes(value);
            // The length is the UTF-8 byte count, not the character count: "é" gives length 2.
            _WriteInt32(buf.Length);
            _ms.Write(buf, 0, buf.Length);
        }

        /// <summary>
        /// Writes the most significant byte first. For example, 9 becomes 00 00 00 09.
        /// </summary>
        private void _WriteInt32(Int32 i)
        {
            _ms.WriteByte((byte)((i >> 24) & 0xFF));
            _ms.WriteByte((byte)((i >> 16) & 0xFF));
            _ms.WriteByte((byte)((i >> 8) & 0xFF));
            _ms.WriteByte((byte)(i & 0xFF));
        }

        public void WriteByte(string tag, byte value)
        {
            if (tag.Length != 4)
                throw new ArgumentException("tag");

            _ms.Write(Encoding.ASCII.GetBytes(tag), 0, 4);            
            _WriteInt32(1);
            _ms.WriteByte(value);
        }

        /// <summary>
        /// Length is the number of bytes after the length field. With Begin at position 0, the
        /// length field sits at 4–7 and a 9-byte child ends at 17, so 17 − 4 − 4 = 9.
        /// </summary>
        public void End(string tag)
        {
            var t = _backpatch.Pop();
            if (t.Tag != tag)
                throw new InvalidOperationException();

            // backpatch the length
            var cur = _ms.Position;
            _ms.Position = t.Offset;
            _WriteInt32((int)(cur - t.Offset - 4));
            _ms.Position = cur;
        }

        public byte [] ToArray()
        {
            // Rejects output while any container is still open, since its length would still be
            // zero.
            if (_backpatch.Count > 0)
                throw new InvalidOperationException();

            return _ms.ToArray();
        }
    }
}
