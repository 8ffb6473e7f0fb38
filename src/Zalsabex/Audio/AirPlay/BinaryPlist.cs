/*
 * Builds and reads a small binary property list: a "bplist00" header, the objects, a table of
 * object offsets and a 32-byte trailer, with every multi-byte integer big-endian. The constructor
 * writes the whole list in one go: a single top dictionary whose keys are strings and whose values
 * are strings or byte arrays. ToArray hands back the bytes. ParseBinary goes the other way. It
 * starts from the trailer to find the offset table, then reads the top dictionary, then each key
 * and value by object number. Both directions handle only one-level dictionaries.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;

namespace Zalsabex.Audio.AirPlay
{
    internal class BinaryPlist
    {
        /// <summary>
        /// Number of object references in the dictionary, one per key and one per value. The
        /// trailer's object count is this value plus one for the dictionary itself.
        /// </summary>
        ushort _refcount;
        /// <summary>
        /// Every reference is written as a single byte.
        /// </summary>
        readonly byte _object_ref_size = 1;
        byte _offset_byte_size;
        readonly MemoryStream _stream;
        /// <summary>
        /// File offset of each object in the order written: the dictionary first (object 0), then
        /// the keys, then the values. An entry's index is the object number that references point
        /// at.
        /// </summary>
        List<uint> _offset_table = new List<uint>();

        public BinaryPlist(Dictionary<string, object> dict)
        {
            _stream = new MemoryStream();
            // Object offsets are counted from the start of the stream, so after this eight-byte
            // magic the first object sits at offset 8.
            _stream.Write(Encoding.ASCII.GetBytes("bplist00"), 0, 8);
            _write_dictionary(dict);
        }

        private void _write_dictionary(Dictionary<string, object> dict)
        {
            // With n entries, keys become objects 1..n and values become objects n+1..2n; for 3
            // entries _refcount is 6.
            _refcount = (ushort)(dict.Count * 2);
            _offset_table.Add((uint)_stream.Position);
            
            // Dictionary marker: high nibble 0xD, low nibble the entry count, where 15 means the
            // count follows as an integer object.
            _stream.WriteByte((byte)(0xD0 + Math.Min(dict.Count, 15)));

            if (dict.Count >= 15)
            {
                // Larger counts follow as a 4-byte integer object; 20 entries give 0xDF, 0x12, 00
                // 00 00 14.
                _stream.WriteByte(0x12);
                byte[] intarray = BitConverter.GetBytes((uint)dict.Count);
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(intarray);
                }
                _stream.Write(intarray, 0, intarray.Length);
            }

            // All key references come first, then all value references, so with 3 entries the
            // bytes are 1 2 3 for the keys and 4 5 6 for the values.
            for(byte i = 1; i <= _refcount; i++)
            {
                _stream.WriteByte(i);
            }

            // Keys and values are copied in one pass, so both lists share the dictionary's
            // enumeration order. Key i is then object i+1 and its value is object n+i+1, which
            // matches the references just written.
            List<string> keyarray = new List<string>();
            List<object> valarray = new List<object>();

            foreach (var item in dict)
            {
                keyarray.Add(item.Key);
                valarray.Add(item.Value);
            }

            foreach (string key in keyarray)
            {
                _write_string(key);
            }

            foreach (var val in valarray)
            {
                // A string value becomes a string object. Any other value is cast to byte[], so a
                // value of another type throws InvalidCastException, and a null value throws on
                // GetType.
                if (val.GetType() == "".GetType())
                {
                    _write_string((string)val);
                }
                else
                {
                    _write_binary((byte[])val);
                }
            }

            // The offset table starts right after the last object. If that position fits in a
            // byte, so does every object's offset, because all objects come before it; otherwise
            // each entry gets two bytes.
            long offset_table_start = _stream.Position;
            if (offset_table_start > 0xFF)
            {
                _offset_byte_size = 2;
            }
            else
            {
                _offset_byte_size = 1;
            }

            foreach (uint offset in _offset_table)
            {
                if (_offset_byte_size > 1)
                {
                    byte[] offsetarray = BitConverter.GetBytes((ushort)offset);
                    if (BitConverter.IsLittleEndian)
                    {
                        Array.Reverse(offsetarray);
                    }
                    _stream.Write(offsetarray, 0, offsetarray.Length);
                }
                else
                {
                    _stream.WriteByte((byte)offset);
                }
            }

            // Trailer, 32 bytes: six unused bytes, the offset entry size and the reference size,
            // then three 8-byte big-endian fields, each written as four zero bytes followed by a
            // 4-byte value.
            _stream.Write(new byte[6], 0, 6);
            _stream.WriteByte(_offset_byte_size);
            _stream.WriteByte(_object_ref_size);
            _stream.Write(new byte[4], 0, 4);

            // Object count is the references plus the dictionary, for example 7 for 3 entries.
            byte[] refcountarray = BitConverter.GetBytes((uint)_refcount+1);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(refcountarray);
            }
            _stream.Write(refcountarray, 0, refcountarray.Length);

            // These eight zero bytes make the top object 0, the dictionary; the four zero bytes
            // after them are the high half of the offset-table position.
            _stream.Write(new byte[4], 0, 4);
            _stream.Write(new byte[4], 0, 4);
            _stream.Write(new byte[4], 0, 4);

            byte[] offsetstartarray = BitConverter.GetBytes((uint)offset_table_start);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(offsetstartarray);
            }
            _stream.Write(offsetstartarray, 0, offsetstartarray.Length);
        }

        private void _write_string(string str)
        {
            // The offset is recorded before the object is written, so the object's number is its
            // index in the offset table.
            _offset_table.Add((uint)_stream.Position);

            // ASCII string marker is 0x5n. A length of 15 or more puts 0x5F here and the length
            // after it as an integer object: 20 chars give 0x5F 0x10 0x14, and 300 chars give 0x5F
            // 0x11 0x01 0x2C.
            _stream.WriteByte((byte)(0x50 + Math.Min(str.Length, 15)));
            if (str.Length >= 15)
            {
                if (str.Length > 0xFF)
                {
                    _stream.WriteByte(0x11);
                    byte[] intarray = BitConverter.GetBytes((ushort)str.Length);
                    if (BitConverter.IsLittleEndian)
                    {
                        Array.Reverse(intarray);
                    }
                    _stream.Write(intarray, 0, intarray.Length);
                }
                else
                {
                    _stream.WriteByte(0x10);
                    _stream.WriteByte((byte)str.Length);
                }
            }

            // Encoding.ASCII yields one byte per char, so str.Length is also the byte count;
            // characters outside ASCII are replaced, not widened.
            _stream.Write(Encoding.ASCII.GetBytes(str), 0, str.Length);
        }

        private void _write_binary(byte[] buf)
        {
            _offset_table.Add((uint)_stream.Position);

            // Same layout as _write_string, but with the data marker 0x4n and the raw bytes as the
            // payload.
            _stream.WriteByte((byte)(0x40 + Math.Min(buf.Length, 15)));
            if (buf.Length >= 15)
            {
                if (buf.Length > 0xFF)
                {
                    _stream.WriteByte(0x11);
                    byte[] intarray = BitConverter.GetBytes((ushort)buf.Length);
                    if (BitConverter.IsLittleEndian)
                    {
                        Array.Reverse(intarray);
                    }
                    _stream.Write(intarray, 0, intarray.Length);
                }
                else
                {
                    _stream.WriteByte(0x10);
                    _stream.WriteByte((byte)buf.Length);
                }
            }

            _stream.Write(buf, 0, buf.Length);
        }

        /// <summary>
        /// Returns a copy of everything written, from the header through the trailer.
        /// </summary>
        public byte[] ToArray()
        {
            return _stream.ToArray();
        }

        public static bool TryParseBinary(byte[] bplist, out
            Dictionary<String, byte[]> dict)
        {
            // Any failure, such as an index outside a truncated or malformed buffer, comes back as
            // false with an empty dictionary instead of an exception.
            try
            {
                dict = ParseBinary(bplist);
                return true;
            }
            catch (Exception)
            {
                dict = new Dictionary<String, byte[]>();
                return false;
            }
        }

        public static Dictionary<String, byte[]> ParseBinary(byte[] bplist)
        {
            // Trailer fields are read from the end of the buffer, and only the low four bytes of
            // each 8-byte field are used. On the writer's output, -4 is the offset-table position,
            // -12 the top object, -20 the object count, and -25 and -26 the reference and offset
            // sizes.
            uint offset_table_offset = DecodeUInt(bplist, bplist.Length - 4);
            uint top_object = DecodeUInt(bplist, bplist.Length - 12);
            uint num_objects = DecodeUInt(bplist, bplist.Length - 20);
            byte ref_size = bplist[bplist.Length - 25];
            byte offset_byte_size = bplist[bplist.Length - 26];

            // Maps object number to file offset, read from offset-table entries of
            // offset_byte_size bytes each.
            Dictionary<int, int> offsets = new Dictionary<int, int>();
            for (int i = 0; i < num_objects; i++)
            {
                offsets[i] = ReadVarInt(bplist, (int)(offset_table_offset + i * offset_byte_size), offset_byte_size);
            }

            Dictionary<int, int> top_dict = ReadDictionary(bplist, offsets[(int)top_object], ref_size);

            Dictionary<String, byte[]> plist = new Dictionary<string, byte[]>();
            // Each entry pairs a key reference with a value reference. Keys are read as strings,
            // and values as the payload after the marker whatever the object type, so a string
            // value comes back as its ASCII bytes. A repeated key keeps the last value.
            foreach (var item in top_dict)
            {
                string key = ReadString(bplist, offsets[item.Key]);
                byte[] val = ReadArray(bplist, offsets[item.Value]);
                plist[key] = val;
            }

            return plist;
        }
        
        static Dictionary<int, int> ReadDictionary(byte[] buffer, int offset, int ref_size)
        {
            // Low nibble is the entry count; 15 means the real count follows as an integer object,
            // and offset moves past that object.
            long count = buffer[offset] & 0x0F; offset++;
            if (count == 0x0F)
            {
                offset += ReadLong(buffer, offset, out count);
            }

            var dict = new Dictionary<int, int>();
            for (int i = 0; i < count; i++)
            {
                int key = ReadVarInt(buffer, offset, ref_size);
                // Key references come first and value references start count*ref_size bytes later,
                // so entry i's value is read at the same index in the second block.
                int value = ReadVarInt(buffer, (int)(offset + count * ref_size), ref_size);
                dict[key] = value;
                offset += ref_size;
            }

            return dict;
        }

        static string ReadString(byte[] buffer, int offset)
        {
            long count = buffer[offset] & 0x0F; offset++;
            if (count == 0x0F)
            {
                offset += ReadLong(buffer, offset, out count);
            }

            return Encoding.ASCII.GetString(buffer, offset, (int)count);
        }

        static byte[] ReadArray(byte[] buffer, int offset)
        {
            long count = buffer[offset] & 0x0F; offset++;
            if (count == 0x0F)
            {
                offset += ReadLong(buffer, offset, out count);
            }

            byte[] ret = new byte[count];
            Buffer.BlockCopy(buffer, offset, ret, 0, (int)count);
            return ret;
        }

        /// <summary>
        /// Reads a big-endian unsigned integer of 1, 2 or 3 bytes; any other size reads 4 bytes.
        /// </summary>
        static int ReadVarInt(byte[] buffer, int offset, int int_size)
        {
            if (int_size == 1)
            {
                return buffer[offset];
            }
            else if (int_size == 2)
            {
                return DecodeUShort(buffer, offset);
            }
            else if (int_size == 3)
            {
                return (int)DecodeUInt24(buffer, offset);
            }
            else
            {
                return (int)DecodeUInt(buffer, offset);
            }
        }

        /// <summary>
        /// Picks the width from the integer object's marker (0x10, 0x11 or 0x12 for 1, 2 or 4
        /// bytes). It returns the size including the marker so the caller can skip past it, for
        /// example 3 for 0x11.
        /// </summary>
        static int ReadLong(byte[] buffer, int offset, out long val)
        {
            int ret;
            switch (buffer[offset])
            {
                case 0x10:
                    ret = 2;
                    val = buffer[offset + 1];
                    break;
                case 0x11:
                    ret = 3;
                    val = DecodeUShort(buffer, offset + 1);
                    break;
                case 0x12:
                    ret = 5;
                    val = DecodeUInt(buffer, offset + 1);
                    break;
                default:
                    ret = 7;
                    val = (long)DecodeULong(buffer, offset + 1);
                    break;
            }

            return ret;
        }

        /// <summary>
        /// The byte at pos is the most significant, as in the decoders below; for example 01 2C
        /// decodes to 300 in DecodeUShort.
        /// </summary>
        public static ulong DecodeULong(byte[] buffer, int pos)
        {
            return ((ulong)buffer[pos + 0]) << 56 |
                ((ulong)buffer[pos + 1]) << 48 |
                ((ulong)buffer[pos + 2]) << 40 |
                ((ulong)buffer[pos + 3]) << 32 |
                ((ulong)buffer[pos + 4]) << 24 |
                ((ulong)buffer[pos + 5]) << 16 |
                ((ulong)buffer[pos + 6]) << 8 |
                ((ulong)buffer[pos + 7]);
        }

        public static uint DecodeUInt(byte[] buffer, int pos)
        {
            return ((uint)buffer[pos + 0]) << 24 |
                ((uint)buffer[pos + 1]) << 16 |
                ((uint)buffer[pos + 2]) << 8 |
                ((uint)buffer[pos + 3]);
        }

        public static uint DecodeUInt24(byte[] buffer, int pos)
        {
            return ((uint)buffer[pos + 0]) << 16 |
                ((uint)buffer[pos + 1]) << 8 |
                ((uint)buffer[pos + 2]);
        }

        public static ushort DecodeUShort(byte[] buffer, int pos)
        {
            return (ushort)((buffer[pos] << 8) | buffer[pos + 1]);
        }
    }
}
