/*
 * Encodes and decodes the pieces of a binary message body. Every reader takes the whole buffer r
 * and a cursor pos, checks through _Need that the bytes it needs are there, and moves pos past
 * what it consumed, so a sequence of reads walks the fields in the order the writers appended them
 * to the Stream. Larger forms reuse smaller ones: strings pass through the byte-array form,
 * optionals add a presence byte, arrays repeat the item codec, and objects and messages hand their
 * bodies to IBinaryMessage instances built by BinaryMessageEnvironment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Messaging
{
    /// <summary>
    /// The binary body of an IBinaryMessage: fixed-size little-endian numbers, strings and byte
    /// arrays as an Int32 length (-1 for null) and their bytes, optional values behind one presence
    /// byte, arrays as an Int32 count and their items. Each Read takes what the matching Write put
    /// down, in the same order.
    /// </summary>
    public static class BinaryMessageUtils
    {
        /// <summary>
        /// Writes the whole array in one call; any length prefix is the caller's job.
        /// </summary>
        static void _Write(Stream s, byte[] b) { s.Write(b, 0, b.Length); }

        static void _Need(byte[] r, int pos, int count)
        {
            // Throws before any byte is touched when the span falls outside r: pos 8 and count 4
            // against a 10-byte buffer fail because 12 > 10, and a negative count such as a length
            // of -2 read from the buffer fails here too.
            if (pos < 0 || count < 0 || pos + count > r.Length) throw new FormatException("Binary message is truncated");
        }

        static bool _ReadPresence(byte[] r, ref int pos)
        {
            _Need(r, pos, 1);
            // Any nonzero byte counts as present, not only the 1 that _WritePresence writes.
            return r[pos++] != 0;
        }

        static void _WritePresence(bool present, Stream s) { s.WriteByte(present ? (byte)1 : (byte)0); }

        public static void WriteInteger(int v, Stream s) { _Write(s, BitConverter.GetBytes(v)); }
        /// <summary>
        /// Four bytes are consumed, so a value read at pos 0 leaves pos at 4 for the next field.
        /// </summary>
        public static int ReadInteger(byte[] r, ref int pos) { _Need(r, pos, 4); int v = BitConverter.ToInt32(r, pos); pos += 4; return v; }

        public static void WriteLong(long v, Stream s) { _Write(s, BitConverter.GetBytes(v)); }
        public static long ReadLong(byte[] r, ref int pos) { _Need(r, pos, 8); long v = BitConverter.ToInt64(r, pos); pos += 8; return v; }

        public static void WriteDouble(double v, Stream s) { _Write(s, BitConverter.GetBytes(v)); }
        public static double ReadDouble(byte[] r, ref int pos) { _Need(r, pos, 8); double v = BitConverter.ToDouble(r, pos); pos += 8; return v; }

        /// <summary>
        /// A boolean takes one byte, 1 or 0, the same encoding as the presence byte.
        /// </summary>
        public static void WriteBoolean(bool v, Stream s) { s.WriteByte(v ? (byte)1 : (byte)0); }
        public static bool ReadBoolean(byte[] r, ref int pos) { _Need(r, pos, 1); return r[pos++] != 0; }

        public static void WriteGuid(Guid v, Stream s) { _Write(s, v.ToByteArray()); }
        /// <summary>
        /// The 16 bytes are copied into their own array because this Guid constructor takes a whole
        /// array rather than an offset.
        /// </summary>
        public static Guid ReadGuid(byte[] r, ref int pos) { _Need(r, pos, 16); var b = new byte[16]; Array.Copy(r, pos, b, 0, 16); pos += 16; return new Guid(b); }

        public static void WriteByteArray(byte[] v, Stream s)
        {
            // Null is written as length -1 with no bytes, while an empty array is length 0, so the
            // two stay distinct after a round trip.
            if (v == null) { WriteInteger(-1, s); return; }
            WriteInteger(v.Length, s);
            _Write(s, v);
        }
        public static byte[] ReadByteArray(byte[] r, ref int pos)
        {
            int n = ReadInteger(r, ref pos);
            // Only -1 means null; any other negative length reaches _Need and throws
            // FormatException.
            if (n == -1) return null;
            _Need(r, pos, n);
            var b = new byte[n];
            Array.Copy(r, pos, b, 0, n);
            pos += n;
            return b;
        }

        /// <summary>
        /// The length prefix counts UTF-8 bytes, not characters: "é" is written as length 2
        /// followed by two bytes.
        /// </summary>
        public static void WriteString(string v, Stream s) { WriteByteArray(v == null ? null : Encoding.UTF8.GetBytes(v), s); }
        public static string ReadString(byte[] r, ref int pos)
        {
            int n = ReadInteger(r, ref pos);
            if (n == -1) return null;
            _Need(r, pos, n);
            // Decodes straight from the buffer slice, without the intermediate array that
            // ReadByteArray would allocate.
            string v = Encoding.UTF8.GetString(r, pos, n);
            pos += n;
            return v;
        }

        /// <summary>
        /// A Sooid has no null form on the wire: ReadSooid does not treat -1 as null, so a -1
        /// length fails the _Need check.
        /// </summary>
        public static void WriteSooid(Sooid v, Stream s) { WriteByteArray(v.ToByteArray(), s); }
        public static Sooid ReadSooid(byte[] r, ref int pos)
        {
            int n = ReadInteger(r, ref pos);
            _Need(r, pos, n);
            var v = new Sooid(r, pos, n);
            pos += n;
            return v;
        }

        /// <summary>
        /// An absent value costs one 0 byte; a present int costs that byte plus four, so 5 takes
        /// five bytes in all.
        /// </summary>
        public static void WriteOptionalInteger(int? v, Stream s) { _WritePresence(v.HasValue, s); if (v.HasValue) WriteInteger(v.Value, s); }
        public static int? ReadOptionalInteger(byte[] r, ref int pos) { return _ReadPresence(r, ref pos) ? ReadInteger(r, ref pos) : (int?)null; }

        public static void WriteOptionalLong(long? v, Stream s) { _WritePresence(v.HasValue, s); if (v.HasValue) WriteLong(v.Value, s); }
        public static long? ReadOptionalLong(byte[] r, ref int pos) { return _ReadPresence(r, ref pos) ? ReadLong(r, ref pos) : (long?)null; }

        public static void WriteOptionalDouble(double? v, Stream s) { _WritePresence(v.HasValue, s); if (v.HasValue) WriteDouble(v.Value, s); }
        public static double? ReadOptionalDouble(byte[] r, ref int pos) { return _ReadPresence(r, ref pos) ? ReadDouble(r, ref pos) : (double?)null; }

        public static void WriteOptionalBoolean(bool? v, Stream s) { _WritePresence(v.HasValue, s); if (v.HasValue) WriteBoolean(v.Value, s); }
        public static bool? ReadOptionalBoolean(byte[] r, ref int pos) { return _ReadPresence(r, ref pos) ? ReadBoolean(r, ref pos) : (bool?)null; }

        public static void WriteOptionalGuid(Guid? v, Stream s) { _WritePresence(v.HasValue, s); if (v.HasValue) WriteGuid(v.Value, s); }
        public static Guid? ReadOptionalGuid(byte[] r, ref int pos) { return _ReadPresence(r, ref pos) ? ReadGuid(r, ref pos) : (Guid?)null; }

        public static void WriteOptionalSooid(Sooid? v, Stream s) { _WritePresence(v.HasValue, s); if (v.HasValue) WriteSooid(v.Value, s); }
        public static Sooid? ReadOptionalSooid(byte[] r, ref int pos) { return _ReadPresence(r, ref pos) ? ReadSooid(r, ref pos) : (Sooid?)null; }

        /// <summary>
        /// ToBinary packs the ticks and the Kind into one long, and FromBinary restores both.
        /// </summary>
        public static void WriteOptionalDateTime(DateTime? v, Stream s) { _WritePresence(v.HasValue, s); if (v.HasValue) WriteLong(v.Value.ToBinary(), s); }
        public static DateTime? ReadOptionalDateTime(byte[] r, ref int pos) { return _ReadPresence(r, ref pos) ? DateTime.FromBinary(ReadLong(r, ref pos)) : (DateTime?)null; }

        /// <summary>
        /// A null string is marked by the presence byte alone, so the inner -1 length is never
        /// written by this method.
        /// </summary>
        public static void WriteOptionalString(string v, Stream s) { _WritePresence(v != null, s); if (v != null) WriteString(v, s); }
        public static string ReadOptionalString(byte[] r, ref int pos) { return _ReadPresence(r, ref pos) ? ReadString(r, ref pos) : null; }

        public static void WriteOptionalByteArray(byte[] v, Stream s) { _WritePresence(v != null, s); if (v != null) WriteByteArray(v, s); }
        public static byte[] ReadOptionalByteArray(byte[] r, ref int pos) { return _ReadPresence(r, ref pos) ? ReadByteArray(r, ref pos) : null; }

        public static void WriteStringArray(IEnumerable<string> v, Stream s)
        {
            // The sequence is copied first so its count can be written before the items, and it is
            // enumerated only once.
            var items = new List<string>(v);
            WriteInteger(items.Count, s);
            foreach (var i in items) WriteString(i, s);
        }
        public static List<string> ReadStringArray(byte[] r, ref int pos)
        {
            // The count is taken as written: a negative count gives an empty list, and a count
            // larger than the data stops at the first item that _Need rejects.
            int n = ReadInteger(r, ref pos);
            var items = new List<string>();
            for (int i = 0; i < n; i++) items.Add(ReadString(r, ref pos));
            return items;
        }

        public static void WriteSooidArray(IEnumerable<Sooid> v, Stream s)
        {
            var items = new List<Sooid>(v);
            WriteInteger(items.Count, s);
            foreach (var i in items) WriteSooid(i, s);
        }
        public static List<Sooid> ReadSooidArray(byte[] r, ref int pos)
        {
            int n = ReadInteger(r, ref pos);
            var items = new List<Sooid>();
            for (int i = 0; i < n; i++) items.Add(ReadSooid(r, ref pos));
            return items;
        }

        /// <summary>
        /// A field of a known message type: its body only, as the reader knows the type.
        /// </summary>
        public static void WriteObject(IBinaryMessage v, Stream s) { v.Serialize(s); }
        /// <summary>
        /// Builds an empty instance for the given ids and lets it consume its own body from r;
        /// typename may be null, as ReadMessage passes it.
        /// </summary>
        public static IMessage ReadObject(int schemaid, int typeid, string typename, byte[] r, ref int pos)
        {
            IBinaryMessage m = BinaryMessageEnvironment.Create(schemaid, typeid, typename);
            m.Deserialize(r, ref pos);
            return m;
        }

        public static void WriteOptionalObject(IBinaryMessage v, Stream s) { _WritePresence(v != null, s); if (v != null) WriteObject(v, s); }
        public static IMessage ReadOptionalObject(int schemaid, int typeid, string typename, byte[] r, ref int pos)
        {
            return _ReadPresence(r, ref pos) ? ReadObject(schemaid, typeid, typename, r, ref pos) : null;
        }

        public static void WriteObjectArray<T>(IEnumerable<T> v, Stream s) where T : IBinaryMessage
        {
            var items = new List<T>(v);
            WriteInteger(items.Count, s);
            foreach (var i in items) WriteObject(i, s);
        }
        public static List<T> ReadObjectArray<T>(int schemaid, int typeid, string typename, byte[] r, ref int pos) where T : IBinaryMessage
        {
            int n = ReadInteger(r, ref pos);
            var items = new List<T>();
            // Each item is cast to T, which throws if the environment creates a different message
            // type for these ids.
            for (int i = 0; i < n; i++) items.Add((T)ReadObject(schemaid, typeid, typename, r, ref pos));
            return items;
        }

        /// <summary>
        /// A field that may hold any binary message: its schema and type ids, then its body.
        /// </summary>
        public static void WriteMessage(IMessage v, Stream s)
        {
            var b = v as IBinaryMessage;
            // A message without the binary interface cannot be written here, so this throws
            // NotSupportedException before any byte reaches s.
            if (b == null) throw new NotSupportedException("Message " + v.MessageTypeName + " has no binary form");
            WriteInteger(b.SchemaId, s);
            WriteInteger(b.TypeId, s);
            b.Serialize(s);
        }
        public static IMessage ReadMessage(byte[] r, ref int pos)
        {
            // Schema id then type id, in the order WriteMessage wrote them; these two ints let
            // ReadMessage pick the type without the caller naming it.
            int schemaid = ReadInteger(r, ref pos);
            int typeid = ReadInteger(r, ref pos);
            return ReadObject(schemaid, typeid, null, r, ref pos);
        }

        /// <summary>
        /// The presence byte comes before the schema id, so a null message costs a single byte.
        /// </summary>
        public static void WriteOptionalMessage(IMessage v, Stream s) { _WritePresence(v != null, s); if (v != null) WriteMessage(v, s); }
        public static IMessage ReadOptionalMessage(byte[] r, ref int pos) { return _ReadPresence(r, ref pos) ? ReadMessage(r, ref pos) : null; }
    }
}
