/*
 * Builds and reads a binary property list ("bplist00") holding one dictionary whose keys are
 * strings and whose values are strings or byte arrays. The constructor writes the header, then
 * _write_dictionary lays out, in order, the dictionary object, its key strings, its values, the
 * offset table and the 32-byte trailer. _write_string and _write_binary append each object and
 * record where it starts in _offset_table, and ToArray returns the finished bytes. ParseBinary
 * works back from the trailer to the offset table, reads the top dictionary and returns each key
 * with its value bytes, using the big-endian Decode helpers; TryParseBinary wraps it without
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.IO;
using System.Text;

namespace Zalsabex.Audio.AirPlay.Legacy
{
internal class BinaryPlist
    {
        /// <summary>
        /// Every object reference is written as one byte, so only objects 0 to 255 can be
        /// addressed; the dictionary itself is object 0.
        /// </summary>
        private readonly byte _object_ref_size = 1;
        private ushort _refcount;
        private byte _offset_byte_size;
        readonly MemoryStream _stream;
        /// <summary>
        /// Start position of each object in the order it was written, which is also its reference
        /// number.
        /// </summary>
        private List<uint> _offset_table = new List<uint>();

        public BinaryPlist(Dictionary<string, object> dict)
        {
            _stream = new MemoryStream();
            _stream.Write(Encoding.ASCII.GetBytes("bplist00"), 0, 8);
            _write_dictionary(dict);
        }

        void _write_dictionary(Dictionary<string, object> dict)
        {
            // Keys take references 1 to Count and values Count+1 to 2*Count; a dictionary with
            // three entries gives _refcount 6 and seven objects in all.
            _refcount = (ushort)(dict.Count * 2);
            _offset_table.Add((uint)_stream.Position);
            // Dictionary marker: high nibble 0xD, low nibble the count, with 15 meaning the real
            // count follows as a 0x12 integer of four big-endian bytes.
            _stream.WriteByte((byte)(0xd0 + Math.Min(dict.Count, 15)));

            if (dict.Count >= 15)
            {
                _stream.WriteByte(0x12);
                var cBytes = BitConverter.GetBytes((uint)dict.Count);
                if (BitConverter.IsLittleEndian)
                    Array.Reverse(cBytes);
                _stream.Write(cBytes, 0, cBytes.Length);
            }

            // Key references, then value references, one byte each; because keys and then values
            // are written next in this same order, reference i lands on the i-th object written
            // after the dictionary.
            for (byte i = 1; i <= _refcount; i++)
                _stream.WriteByte(i);

            var keys = new List<string>();
            var objects = new List<object>();
            foreach (var entry in dict)
            {
                keys.Add(entry.Key);
                objects.Add(entry.Value);
            }

            foreach (var key in keys)
                _write_string(key);

            foreach (var obj in objects)
            {
                // Any value that is not a string must be a byte[], or the cast throws
                // InvalidCastException.
                if (obj.GetType() == "".GetType())
                    _write_string((string)obj);
                else
                    _write_binary((byte[])obj);
            }

            // Position just before the offset table; the trailer stores it as the table's offset.
            var fileSz = _stream.Position;
            // Offsets are written as one byte while the table starts at or below 255, else as two
            // big-endian bytes. Example: one entry with key "a" and a three-byte value puts the
            // dictionary at 8, the key at 11, the value at 13 and the table at 17, written as 08
            // 0B 0D.
            if (fileSz > 0xff)
                _offset_byte_size = 2;
            else
                _offset_byte_size = 1;

            foreach (var offset in _offset_table)
            {
                if (_offset_byte_size > 1)
                {
                    byte[] snipBytes = BitConverter.GetBytes((ushort)offset);
                    if (BitConverter.IsLittleEndian)
                        Array.Reverse(snipBytes);
                    _stream.Write(snipBytes, 0, snipBytes.Length);
                }
                else
                    _stream.WriteByte((byte)offset);
            }

            //Trailer
            _stream.Write(new byte[6], 0, 6);
            // The trailer is 32 bytes: six unused bytes, offset size, reference size, then three
            // eight-byte big-endian fields for object count, top object (0) and offset table
            // position, each written as four zero bytes plus a four-byte value.
            _stream.WriteByte(_offset_byte_size);
            _stream.WriteByte(_object_ref_size);
            _stream.Write(new byte[4], 0, 4);

            // The object count covers every key and value plus the dictionary itself.
            byte[] buf = BitConverter.GetBytes(_refcount + 1u);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(buf);
            _stream.Write(buf, 0, buf.Length);

            _stream.Write(new byte[4], 0, 4);
            _stream.Write(new byte[4], 0, 4);
            _stream.Write(new byte[4], 0, 4);

            byte[] fS = BitConverter.GetBytes((uint)fileSz);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(fS);
            _stream.Write(fS, 0, fS.Length);
        }

        private void _write_string(string str)
        {
            _offset_table.Add((uint)_stream.Position);
            // ASCII string marker 0x5; lengths of 15 or more follow as 0x10 and one byte, or as
            // 0x11 and two big-endian bytes when above 255.
            _stream.WriteByte((byte)(0x50 + Math.Min(str.Length, 15)));
            if (str.Length >= 15)
            {
                if (str.Length > 0xff)
                {
                    _stream.WriteByte(0x11);
                    byte[] strLen = BitConverter.GetBytes((ushort)str.Length);
                    if (BitConverter.IsLittleEndian)
                        Array.Reverse(strLen);
                    _stream.Write(strLen, 0, strLen.Length);
                }
                else
                {
                    _stream.WriteByte(0x10);
                    _stream.WriteByte((byte)str.Length);
                }
            }
            // Encoding.ASCII writes '?' for characters outside ASCII.
            _stream.Write(Encoding.ASCII.GetBytes(str), 0, str.Length);
        }

        private void _write_binary(byte[] buf)
        {
            _offset_table.Add((uint)_stream.Position);
            // Data marker 0x4, with the same length scheme as strings, followed by the raw bytes.
            _stream.WriteByte((byte)(0x40 + Math.Min(buf.Length, 15)));
            if (buf.Length >= 15)
            {
                if (buf.Length > 0xff)
                {
                    _stream.WriteByte(0x11);
                    byte[] strLen = BitConverter.GetBytes((ushort)buf.Length);
                    if (BitConverter.IsLittleEndian)
                        Array.Reverse(strLen);
                    _stream.Write(strLen, 0, strLen.Length);
                }
                else
                {
                    _stream.WriteByte(0x10);
                    _stream.WriteByte((byte)buf.Length);
                }
            }
            _stream.Write(buf, 0, buf.Length);
        }

        public byte[] ToArray()
        {
            return _stream.ToArray();
        }

        public static string ByteArrayToHex(byte[] ba)
        {
            // Each byte becomes two lowercase hex digits and a colon, including after the last, so
            // {0x0A, 0xFF} gives "0a:ff:".
            var hex = new StringBuilder(ba.Length * 2);
            foreach (var b in ba)
                hex.AppendFormat("{0:x2}:", b);
            return hex.ToString();
        }

        public static bool TryParseBinary(byte[] bplist, out Dictionary<string, byte[]> dict)
        {
            try
            {
                // Any exception from parsing, such as an index error on a cut-off buffer, yields
                // false and an empty dictionary.
                dict = ParseBinary(bplist);
                return true;
            }
            catch (Exception)
            {
                dict = new Dictionary<string, byte[]>();
                return false;
            }
        }

        public static Dictionary<string, byte[]> ParseBinary(byte[] bplist)
        {
            // 32 bytes is the trailer's size, so nothing shorter can hold one.
            if (bplist == null || bplist.Length < 32)
                throw new InvalidDataException("Binary plist is too short.");

            // Only the low four bytes of each eight-byte trailer field are read: offset table
            // position, top object index (read into trailerOffset) and object count; the two size
            // bytes sit just before the count field.
            var tableOffset = DecodeUInt(bplist, bplist.Length - 4);
            var trailerOffset = DecodeUInt(bplist, bplist.Length - 12);
            var elementCount = DecodeUInt(bplist, bplist.Length - 20);
            var derefSz = bplist[bplist.Length - 25];
            var offsetSz = bplist[bplist.Length - 26];

            // Zero sizes are rejected, and the whole offset table must fit between tableOffset and
            // the end of the buffer.
            if (derefSz == 0 || offsetSz == 0)
                throw new InvalidDataException("Invalid binary plist trailer.");
            if (tableOffset > bplist.Length ||
                (long)elementCount * offsetSz > bplist.Length - (long)tableOffset)
                throw new InvalidDataException("Invalid binary plist offset table.");

            var objOffsets = new Dictionary<int, int>();
            for (var i = 0; i < elementCount; i++)
                objOffsets[i] = ReadVarInt(bplist, (int)(tableOffset + (i * offsetSz)), offsetSz);

            // The top object is read as a dictionary, each key as a string and each value as data;
            // the marker's type nibble is not checked, so a string value comes back as its ASCII
            // bytes.
            var dictionary = ReadDictionary(bplist, objOffsets[(int)trailerOffset], derefSz);
            var ret = new Dictionary<string, byte[]>();
            foreach (var kv in dictionary)
            {
                string key = ReadString(bplist, objOffsets[kv.Key]);
                byte[] value = ReadArray(bplist, objOffsets[kv.Value]);
                // A later key with the same text replaces the earlier value.
                ret[key] = value;
            }

            return ret;
        }

        private static Dictionary<int, int> ReadDictionary(byte[] buffer, int offset, int ref_size)
        {
            // The low nibble is the entry count, or 15 when a separate integer follows; ReadLong
            // returns how many bytes that integer took, so offset moves past it.
            var kind = buffer[offset] & 0x0F;
            offset++;

            long count;
            if (kind == 15)
                offset += ReadLong(buffer, offset, out count);
            else
                count = (kind);

            // All key and value references must fit in the rest of the buffer before any is read.
            if (count < 0 || offset > buffer.Length || count * 2 * ref_size > buffer.Length - offset)
                throw new InvalidDataException("Invalid binary plist dictionary length.");

            var keys = new Dictionary<int, int>();
            for (var i = 0; i < count; i++)
            {
                int key = ReadVarInt(buffer, offset, ref_size);
                // Key references fill the first count slots and value references the next count,
                // so the value for key i sits count*ref_size bytes further on.
                int value = ReadVarInt(buffer, (int)(offset + (count * ref_size)), ref_size);
                // Two keys with the same reference collapse into one entry.
                keys[key] = value;
                offset += ref_size;
            }

            return keys;
        }

        private static string ReadString(byte[] buffer, int offset)
        {
            var kind = buffer[offset] & 0x0F;
            offset++;

            long count;
            if (kind == 15)
                offset += ReadLong(buffer, offset, out count);
            else
                count = kind;

            // The stated length must fit in the bytes after the marker.
            if (count < 0 || offset > buffer.Length || count > buffer.Length - offset)
                throw new InvalidDataException("Invalid binary plist string length.");

            return Encoding.ASCII.GetString(buffer, offset, (int)count);
        }

        private static byte[] ReadArray(byte[] buffer, int offset)
        {
            var kind = buffer[offset] & 0x0F;
            offset++;

            long count;
            if (kind == 15)
                offset += ReadLong(buffer, offset, out count);
            else
                count = kind;

            if (count < 0 || offset > buffer.Length || count > buffer.Length - offset)
                throw new InvalidDataException("Invalid binary plist data length.");

            var ret = new byte[(int)count];
            Buffer.BlockCopy(buffer, offset, ret, 0, (int)count);
            return ret;
        }

        private static int ReadVarInt(byte[] buffer, int offset, int int_size)
        {
            // Big-endian unsigned value of 1, 2 or 3 bytes; any other size reads four bytes.
            switch (int_size)
            {
                case 1:
                    return (int)buffer[offset];
                case 2:
                    return DecodeUShort(buffer, offset);
                case 3:
                    return (int)DecodeUInt24(buffer, offset);
                default:
                    return (int)DecodeUInt(buffer, offset);
            }
        }

        private static int ReadLong(byte[] buffer, int offset, out long val)
        {
            var intSize = 0;
            var intType = buffer[offset];
            // Integer markers 0x10, 0x11 and 0x12 hold a 1-, 2- or 4-byte big-endian value; the
            // return counts the marker too, so 11 01 2C sets val to 300 and returns 3.
            switch (intType)
            {
                case 0x10:
                    intSize = 2;
                    val = buffer[offset + 1];
                    break;
                case 0x11:
                    intSize = 3;
                    val = DecodeUShort(buffer, offset + 1);
                    break;
                case 0x12:
                    intSize = 5;
                    val = DecodeUInt(buffer, offset + 1);
                    break;
                default:
                    intSize = 7;
                    val = (long)DecodeULong(buffer, offset + 1);
                    break;
            }

            return intSize;
        }

        /// <summary>
        /// Big-endian: the byte at pos is the most significant.
        /// </summary>
        public static ulong DecodeULong(byte[] buffer, int pos)
        {
            return ((ulong)buffer[pos] << 56) | ((ulong)buffer[pos + 1] << 48) |
                   ((ulong)buffer[pos + 2] << 40) | ((ulong)buffer[pos + 3] << 32) |
                   ((ulong)buffer[pos + 4] << 24) | ((ulong)buffer[pos + 5] << 16) |
                   ((ulong)buffer[pos + 6] << 8) | buffer[pos + 7];
        }

        public static uint DecodeUInt(byte[] buffer, int pos)
        {
            return (uint)((buffer[pos] << 24) | (buffer[pos + 1] << 16)
                | (buffer[pos + 2] << 8) | buffer[pos + 3]);
        }

        public static uint DecodeUInt24(byte[] buffer, int pos)
        {
            return (uint)((buffer[pos + 0] << 16) | (buffer[pos + 1] << 8) | buffer[pos + 2]);
        }

        public static ushort DecodeUShort(byte[] buffer, int pos)
        {
            return (ushort)((buffer[pos] << 8) | buffer[pos + 1]);
        }
    }
}
