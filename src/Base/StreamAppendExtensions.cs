/*
 * Writes a buffer's first Length bytes, or a whole array, at the stream's current position.
 */
using System.IO;

namespace Base;

public static class StreamAppendExtensions
{
    public static void Append(this Stream stream, ByteBuffer bytes) => stream.Write(bytes.Data, 0, bytes.Length);
    public static void Append(this Stream stream, byte[] bytes) => stream.Write(bytes, 0, bytes.Length);
}
