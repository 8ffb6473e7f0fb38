/*
 * Writes DMAP-style tag/length/value data: each item is a 4-character ASCII tag, a 4-byte
 * big-endian length and the payload. Begin opens a container with a zero length that End later
 * overwrites. Begin and End calls must therefore nest and pair, and ToArray throws while any
 * container is still open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Zalsabex.Audio.AirPlay
{
    class DMAPEncoder
    {
        MemoryStream _ms = new MemoryStream();
        /// <summary>
        /// Open containers, innermost on top, each holding the position of its length field.
        /// </summary>
        Stack<LengthBackpatch> _backpatch = new Stack<LengthBackpatch>();

        class LengthBackpatch
        {
            public long Offset;
            public string Tag;
        }

        public void Begin(string tag)
        {
            if (tag.Length != 4)
                throw new ArgumentException("tag");

            _ms.Write(Encoding.ASCII.GetBytes(tag), 0, 4);
            // Offset is the length field's position, taken after the tag is written and before the
            // placeholder.
            _backpatch.Push(new LengthBackpatch { Tag = tag, Offset = _ms.Position });
            _WriteInt32(0);
        }

        public void WriteString(string tag, string value)
        {
            if (tag.Length != 4)
                throw new ArgumentException("tag");

            _ms.Write(Encoding.ASCII.GetBytes(tag), 0, 4);
            // The length written is the UTF-8 byte count, not the char count.
            var bytes = Encoding.UTF8.GetBytes(value);
            _WriteInt32(bytes.Length);
            _ms.Write(bytes, 0, bytes.Length);
        }

        void _WriteInt32(int i)
        {
            _ms.WriteByte((byte)((i >> 24) & 0xff));
            _ms.WriteByte((byte)((i >> 16) & 0xff));
            _ms.WriteByte((byte)((i >> 8) & 0xff));
            _ms.WriteByte((byte)(i & 0xff));
        }

        public void WriteByte(string tag, byte value)
        {
            if (tag.Length != 4)
                throw new ArgumentException("tag");

            _ms.Write(Encoding.ASCII.GetBytes(tag), 0, 4);
            _WriteInt32(1);
            _ms.WriteByte(value);
        }

        public void End(string tag)
        {
            var bpatch = _backpatch.Pop();
            if (bpatch.Tag != tag)
                throw new InvalidOperationException();

            long restore = _ms.Position;
            _ms.Position = bpatch.Offset;
            // The length covers everything after the length field; a container holding only
            // WriteByte("abcd", 1) gets 9 (tag 4, length 4, value 1).
            _WriteInt32((int)(restore - (bpatch.Offset + 4)));
            _ms.Position = restore;
        }

        public byte[] ToArray()
        {
            if (_backpatch.Count > 0)
                throw new InvalidOperationException();
            return _ms.ToArray();
        }
    }
}
