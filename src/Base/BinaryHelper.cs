/*
 * Writes numbers, GUIDs, dates, strings, byte arrays, optional values and lists to a Stream in a
 * fixed little-endian layout. It reads them back either from a Stream (a few resource readers) or
 * from a byte array with a caller-held position. The buffer readers take `ref int pos` and advance
 * it past each value, so a record must be read by calling the readers in the same order its writer
 * called the writers. Every buffer read first checks with Need that its bytes lie inside the
 * array. A short buffer throws EndOfStreamException before pos moves.
 */
using System;
using System.Collections.Generic;
using System.Buffers.Binary;
using System.IO;
using System.Text;

namespace Base;

/// <summary>
/// The little-endian fixed-width binary layout of the bundled resource files and of the library's
/// stored records and keys: an int is 4 bytes, a long 8, a double 8, a Guid 16, a string or byte
/// array its byte count as an int (-1 for null) and then the bytes, a Sooid its bytes as a byte
/// array. An optional value is a flag byte (0 for null, 1 for a value), then the value; but an
/// optional string is the string's own form, whose -1 stands for null: the records write a
/// string with one and read it with the other.
/// </summary>
public static class BinaryHelper
{
    /// <summary>
    /// Allocates exactly n bytes and throws EndOfStreamException unless ReadFull reports all n were
    /// read. A negative n makes the array allocation itself throw.
    /// </summary>
    static byte[] ReadExactly(Stream s, int n)
    {
        byte[] b = new byte[n];
        if (s.ReadFull(b, 0, n) != n) throw new EndOfStreamException();
        return b;
    }

    public static int ReadInteger(Stream s)
    {
        return BinaryPrimitives.ReadInt32LittleEndian(ReadExactly(s, 4));
    }

    public static double ReadDouble(Stream s)
    {
        return BinaryPrimitives.ReadDoubleLittleEndian(ReadExactly(s, 8));
    }

    /// <summary>
    /// This stream form has no null case. A count of -1 goes straight to ReadExactly, whose
    /// allocation throws.
    /// </summary>
    public static string ReadString(Stream s)
    {
        int n = ReadInteger(s);
        return Encoding.UTF8.GetString(ReadExactly(s, n));
    }

    /// <summary>
    /// Bounds rule for all buffer readers: n must be non-negative and end within the array. For
    /// example, with a 10-byte buffer, pos 8 and n 4, the end would be 12, which is more than 10,
    /// so it throws.
    /// </summary>
    static void Need(byte[] buf, int pos, int n)
    {
        if (n < 0 || pos + n > buf.Length) throw new EndOfStreamException();
    }

    static void Write(Stream s, ReadOnlySpan<byte> b) => s.Write(b);

    public static void WriteByte(byte v, Stream s) => s.WriteByte(v);

    public static void WriteBoolean(bool v, Stream s) => s.WriteByte(v ? (byte)1 : (byte)0);

    public static void WriteInteger(int v, Stream s)
    {
        Span<byte> b = stackalloc byte[4];
        BinaryPrimitives.WriteInt32LittleEndian(b, v);
        Write(s, b);
    }

    public static void WriteLong(long v, Stream s)
    {
        Span<byte> b = stackalloc byte[8];
        BinaryPrimitives.WriteInt64LittleEndian(b, v);
        Write(s, b);
    }

    /// <summary>
    /// Writes the bit pattern as a long, so ulong.MaxValue goes out as -1 and ReadULong's cast
    /// turns it back into ulong.MaxValue.
    /// </summary>
    public static void WriteULong(ulong v, Stream s) => WriteLong((long)v, s);

    public static void WriteDouble(double v, Stream s)
    {
        Span<byte> b = stackalloc byte[8];
        BinaryPrimitives.WriteDoubleLittleEndian(b, v);
        Write(s, b);
    }

    /// <summary>
    /// ToByteArray gives 16 bytes in the same layout that the Guid span constructor in ReadGuid
    /// expects.
    /// </summary>
    public static void WriteGuid(Guid v, Stream s) => Write(s, v.ToByteArray());

    /// <summary>
    /// ToBinary packs the ticks and the Kind into one long, and ReadDateTime reverses this with
    /// FromBinary.
    /// </summary>
    public static void WriteDateTime(DateTime v, Stream s) => WriteLong(v.ToBinary(), s);

    /// <summary>
    /// An empty array writes count 0 and no bytes, which is distinct from null's -1.
    /// </summary>
    public static void WriteByteArray(byte[] v, Stream s)
    {
        if (v == null) { WriteInteger(-1, s); return; }
        WriteInteger(v.Length, s);
        s.Write(v, 0, v.Length);
    }

    /// <summary>
    /// Only the first Length bytes of Data are written, and the count matches them.
    /// </summary>
    public static void WriteByteBuffer(ByteBuffer v, Stream s)
    {
        if (v == null) { WriteInteger(-1, s); return; }
        WriteInteger(v.Length, s);
        s.Write(v.Data, 0, v.Length);
    }

    /// <summary>
    /// The count is the UTF-8 byte count, not the char count: "é" is written as count 2 followed by
    /// two bytes.
    /// </summary>
    public static void WriteString(string v, Stream s) => WriteByteArray(v == null ? null : Encoding.UTF8.GetBytes(v), s);

    public static void WriteSooid(Sooid v, Stream s) => WriteByteArray(v.ToByteArray(), s);

    /// <summary>
    /// Optional writers put a WriteBoolean flag first and the value only when present.
    /// WriteOptionalInteger(5) gives 01 05 00 00 00, and null gives the single byte 00.
    /// </summary>
    public static void WriteOptionalBoolean(bool? v, Stream s) { WriteBoolean(v.HasValue, s); if (v.HasValue) WriteBoolean(v.Value, s); }
    public static void WriteOptionalInteger(int? v, Stream s) { WriteBoolean(v.HasValue, s); if (v.HasValue) WriteInteger(v.Value, s); }
    public static void WriteOptionalLong(long? v, Stream s) { WriteBoolean(v.HasValue, s); if (v.HasValue) WriteLong(v.Value, s); }
    public static void WriteOptionalDouble(double? v, Stream s) { WriteBoolean(v.HasValue, s); if (v.HasValue) WriteDouble(v.Value, s); }
    public static void WriteOptionalGuid(Guid? v, Stream s) { WriteBoolean(v.HasValue, s); if (v.HasValue) WriteGuid(v.Value, s); }
    public static void WriteOptionalDateTime(DateTime? v, Stream s) { WriteBoolean(v.HasValue, s); if (v.HasValue) WriteDateTime(v.Value, s); }
    public static void WriteOptionalSooid(Sooid? v, Stream s) { WriteBoolean(v.HasValue, s); if (v.HasValue) WriteSooid(v.Value, s); }
    public static void WriteOptionalString(string v, Stream s) => WriteString(v, s);
    /// <summary>
    /// A present array carries both the flag byte and its own int count. Null writes only the 00
    /// flag, not -1.
    /// </summary>
    public static void WriteOptionalByteArray(byte[] v, Stream s) { WriteBoolean(v != null, s); if (v != null) WriteByteArray(v, s); }

    /// <summary>
    /// A value that is never negative, in one int: -1 stands for null.
    /// </summary>
    public static void WriteOptionalPositiveInteger(int? v, Stream s) => WriteInteger(v ?? -1, s);

    /// <summary>
    /// Null becomes -1 in 8 bytes, and the reader maps any negative long back to null.
    /// </summary>
    public static void WriteOptionalPositiveLong(long? v, Stream s) => WriteLong(v ?? -1, s);

    /// <summary>
    /// Lists: an int count (-1 for null), then each item as its single Write writes it.
    /// </summary>
    public static void WriteLongArray(IList<long> v, Stream s)
    {
        if (v == null) { WriteInteger(-1, s); return; }
        WriteInteger(v.Count, s);
        // Each item takes 8 bytes, so [1, 2] writes 4 + 16 = 20 bytes.
        foreach (var x in v) WriteLong(x, s);
    }

    public static void WriteStringList(ICollection<string> v, Stream s)
    {
        if (v == null) { WriteInteger(-1, s); return; }
        WriteInteger(v.Count, s);
        foreach (var x in v) WriteString(x, s);
    }

    public static void WriteSooidList(ICollection<Sooid> v, Stream s)
    {
        if (v == null) { WriteInteger(-1, s); return; }
        WriteInteger(v.Count, s);
        foreach (var x in v) WriteSooid(x, s);
    }

    public static byte ReadByte(byte[] buf, ref int pos)
    {
        Need(buf, pos, 1);
        // The byte at pos is returned, and then pos moves past it.
        return buf[pos++];
    }

    /// <summary>
    /// Any nonzero byte reads as true, not only 1.
    /// </summary>
    public static bool ReadBoolean(byte[] buf, ref int pos) => ReadByte(buf, ref pos) != 0;

    public static int ReadInteger(byte[] buf, ref int pos)
    {
        Need(buf, pos, 4);
        // The value is read at pos, and then pos advances by 4.
        int v = BinaryPrimitives.ReadInt32LittleEndian(buf.AsSpan(pos, 4));
        pos += 4;
        return v;
    }

    public static long ReadLong(byte[] buf, ref int pos)
    {
        Need(buf, pos, 8);
        long v = BinaryPrimitives.ReadInt64LittleEndian(buf.AsSpan(pos, 8));
        pos += 8;
        return v;
    }

    /// <summary>
    /// Reinterprets the long's bits as a ulong, which reverses WriteULong.
    /// </summary>
    public static ulong ReadULong(byte[] buf, ref int pos) => (ulong)ReadLong(buf, ref pos);

    /// <summary>
    /// A variable-length int, 7 bits a byte, as the remoting layer writes it.
    /// </summary>
    public static int ReadFlexInt(byte[] buf, ref int pos) => Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(buf, ref pos);

    /// <summary>
    /// Skips over an 8-byte value after the same bounds check a read would make.
    /// </summary>
    public static void SkipLong(byte[] buf, ref int pos) { Need(buf, pos, 8); pos += 8; }

    public static double ReadDouble(byte[] buf, ref int pos)
    {
        Need(buf, pos, 8);
        double v = BinaryPrimitives.ReadDoubleLittleEndian(buf.AsSpan(pos, 8));
        pos += 8;
        return v;
    }

    public static Guid ReadGuid(byte[] buf, ref int pos)
    {
        Need(buf, pos, 16);
        // The 16 bytes are taken in the layout that Guid.ToByteArray produces in WriteGuid.
        var v = new Guid(buf.AsSpan(pos, 16));
        pos += 16;
        return v;
    }

    public static DateTime ReadDateTime(byte[] buf, ref int pos) => DateTime.FromBinary(ReadLong(buf, ref pos));

    public static byte[] ReadByteArray(byte[] buf, ref int pos)
    {
        int n = ReadInteger(buf, ref pos);
        // Any negative count, not only -1, reads as null, with pos left just past the 4-byte
        // count.
        if (n < 0) return null;
        Need(buf, pos, n);
        // ToArray copies the bytes, so the result does not share storage with buf.
        byte[] v = buf.AsSpan(pos, n).ToArray();
        pos += n;
        return v;
    }

    public static ByteBuffer ReadByteBuffer(byte[] buf, ref int pos)
    {
        var v = ReadByteArray(buf, ref pos);
        // A -1 count stays null, and any other array is handed to ByteBuffer.Get.
        return v == null ? null : ByteBuffer.Get(v);
    }

    public static string ReadString(byte[] buf, ref int pos)
    {
        int n = ReadInteger(buf, ref pos);
        // Same null rule as ReadByteArray. A count of 0 gives an empty string.
        if (n < 0) return null;
        Need(buf, pos, n);
        string v = Encoding.UTF8.GetString(buf, pos, n);
        pos += n;
        return v;
    }

    public static void SkipString(byte[] buf, ref int pos)
    {
        int n = ReadInteger(buf, ref pos);
        // A zero or negative count skips only the count itself. A positive count also skips that
        // many bytes after a bounds check.
        if (n > 0) { Need(buf, pos, n); pos += n; }
    }

    /// <summary>
    /// A string inside a key: its UTF-8 byte count as an int, then the bytes, read at offset.
    /// </summary>
    public static string ReadNetString(byte[] buf, int offset) => ReadString(buf, ref offset);

    /// <summary>
    /// The bytes ReadNetString takes for this string: the int count and the UTF-8 bytes.
    /// </summary>
    public static int GetNetStringByteCount(string v) => 4 + Encoding.UTF8.GetByteCount(v);

    /// <summary>
    /// Reads the byte-array form that WriteSooid produces and passes it to the Sooid constructor.
    /// </summary>
    public static Sooid ReadSooid(byte[] buf, ref int pos) => new Sooid(ReadByteArray(buf, ref pos));

    /// <summary>
    /// Optional readers read the flag byte first and read the value only if the flag is nonzero.
    /// The input 00 gives null and advances pos by 1.
    /// </summary>
    public static bool? ReadOptionalBoolean(byte[] buf, ref int pos) => ReadBoolean(buf, ref pos) ? ReadBoolean(buf, ref pos) : null;
    public static int? ReadOptionalInteger(byte[] buf, ref int pos) => ReadBoolean(buf, ref pos) ? ReadInteger(buf, ref pos) : null;
    public static long? ReadOptionalLong(byte[] buf, ref int pos) => ReadBoolean(buf, ref pos) ? ReadLong(buf, ref pos) : null;
    public static double? ReadOptionalDouble(byte[] buf, ref int pos) => ReadBoolean(buf, ref pos) ? ReadDouble(buf, ref pos) : null;
    public static Guid? ReadOptionalGuid(byte[] buf, ref int pos) => ReadBoolean(buf, ref pos) ? ReadGuid(buf, ref pos) : null;
    public static DateTime? ReadOptionalDateTime(byte[] buf, ref int pos) => ReadBoolean(buf, ref pos) ? ReadDateTime(buf, ref pos) : null;
    public static Sooid? ReadOptionalSooid(byte[] buf, ref int pos) => ReadBoolean(buf, ref pos) ? ReadSooid(buf, ref pos) : null;
    public static string ReadOptionalString(byte[] buf, ref int pos) => ReadString(buf, ref pos);
    /// <summary>
    /// The flag byte is followed by the array's own count, matching WriteOptionalByteArray.
    /// </summary>
    public static byte[] ReadOptionalByteArray(byte[] buf, ref int pos) => ReadBoolean(buf, ref pos) ? ReadByteArray(buf, ref pos) : null;

    public static int? ReadOptionalPositiveInteger(byte[] buf, ref int pos)
    {
        int v = ReadInteger(buf, ref pos);
        // Any negative value reads as null, so -5 is treated the same as -1.
        return v < 0 ? null : v;
    }

    public static long? ReadOptionalPositiveLong(byte[] buf, ref int pos)
    {
        long v = ReadLong(buf, ref pos);
        return v < 0 ? null : v;
    }

    public static long[] ReadLongArray(byte[] buf, ref int pos)
    {
        // Reads the count first, then n longs, each bounds-checked as it is read.
        int n = ReadInteger(buf, ref pos);
        if (n < 0) return null;
        var v = new long[n];
        for (int i = 0; i < n; i++) v[i] = ReadLong(buf, ref pos);
        return v;
    }

    public static string[] ReadStringList(byte[] buf, ref int pos)
    {
        int n = ReadInteger(buf, ref pos);
        if (n < 0) return null;
        var v = new string[n];
        // Each element uses the string form, so a -1 element count inside the list yields a null
        // entry.
        for (int i = 0; i < n; i++) v[i] = ReadString(buf, ref pos);
        return v;
    }

    public static List<Sooid> ReadSooidList(byte[] buf, ref int pos)
    {
        int n = ReadInteger(buf, ref pos);
        if (n < 0) return null;
        var v = new List<Sooid>(n);
        // The list is created with capacity n, and each Sooid is read in its byte-array form.
        for (int i = 0; i < n; i++) v.Add(ReadSooid(buf, ref pos));
        return v;
    }
}
