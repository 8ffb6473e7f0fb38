using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;

namespace Base;

/// <summary>
/// Reads the little-endian binary layout of the bundled resource files: an int is 4 bytes, a
/// double 8, a string its UTF-8 byte count as an int and then the bytes.
/// </summary>
public static class BinaryHelper
{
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

    public static string ReadString(Stream s)
    {
        int n = ReadInteger(s);
        return Encoding.UTF8.GetString(ReadExactly(s, n));
    }

    public static void WriteByte(byte v, Stream s)
    {
        s.WriteByte(v);
    }

    public static void WriteInteger(int v, Stream s)
    {
        Span<byte> b = stackalloc byte[4];
        BinaryPrimitives.WriteInt32LittleEndian(b, v);
        s.Write(b);
    }

    public static void WriteLong(long v, Stream s)
    {
        Span<byte> b = stackalloc byte[8];
        BinaryPrimitives.WriteInt64LittleEndian(b, v);
        s.Write(b);
    }

    public static void WriteString(string v, Stream s)
    {
        WriteByteArray(Encoding.UTF8.GetBytes(v), s);
    }

    /// <summary>A flag byte (0 for null, 1 for a value), then the string.</summary>
    public static void WriteOptionalString(string? v, Stream s)
    {
        s.WriteByte(v == null ? (byte)0 : (byte)1);
        if (v != null) WriteString(v, s);
    }

    public static void WriteByteArray(byte[] v, Stream s)
    {
        WriteInteger(v.Length, s);
        s.Write(v, 0, v.Length);
    }

    public static void WriteSooid(Sooid v, Stream s)
    {
        WriteByteArray(v.ToByteArray(), s);
    }

    static void Need(byte[] buf, int pos, int n)
    {
        if (n < 0 || pos + n > buf.Length) throw new EndOfStreamException();
    }

    public static byte ReadByte(byte[] buf, ref int pos)
    {
        Need(buf, pos, 1);
        return buf[pos++];
    }

    public static int ReadInteger(byte[] buf, ref int pos)
    {
        Need(buf, pos, 4);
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

    public static byte[] ReadByteArray(byte[] buf, ref int pos)
    {
        int n = ReadInteger(buf, ref pos);
        Need(buf, pos, n);
        byte[] v = buf.AsSpan(pos, n).ToArray();
        pos += n;
        return v;
    }

    public static string ReadString(byte[] buf, ref int pos)
    {
        return Encoding.UTF8.GetString(ReadByteArray(buf, ref pos));
    }

    public static string? ReadOptionalString(byte[] buf, ref int pos)
    {
        return ReadByte(buf, ref pos) == 0 ? null : ReadString(buf, ref pos);
    }

    public static Sooid ReadSooid(byte[] buf, ref int pos)
    {
        return new Sooid(ReadByteArray(buf, ref pos));
    }
}
