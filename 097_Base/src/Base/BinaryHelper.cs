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
}
