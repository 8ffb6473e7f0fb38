using System.IO;

namespace Base;

public static class StreamReadExtensions
{
    /// <summary>
    /// Reads until count bytes are in or the stream ends; returns the number read, which is less
    /// than count only at the end of the stream.
    /// </summary>
    public static int ReadFull(this Stream stream, byte[] buffer, int offset, int count)
    {
        int total = 0;
        while (total < count)
        {
            int n = stream.Read(buffer, offset + total, count - total);
            if (n <= 0) break;
            total += n;
        }
        return total;
    }
}
