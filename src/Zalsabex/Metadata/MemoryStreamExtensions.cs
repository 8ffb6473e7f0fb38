/*
 * Writes a whole byte array at the stream's current position and advances it.
 */
using System.IO;

namespace Zalsabex.Metadata;

public static class MemoryStreamExtensions
{
    public static void Append(this MemoryStream stream, byte[] values)
    {
        stream.Write(values, 0, values.Length);
    }
}
