using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Base;

/// <summary>
/// A byte array and the count of its bytes in use, shared by reference counting: Get hands out a
/// buffer holding one reference, Retain adds one, Release drops one. Data may be longer than
/// Length; only the first Length bytes are the content. With EnableCensus set, CensusOutstanding
/// counts the buffers got and not yet released.
/// </summary>
public sealed class ByteBuffer
{
    public static readonly ByteBuffer Empty = new ByteBuffer(Array.Empty<byte>(), 0, counted: false);

    public static bool EnableCensus;
    static long _census;

    public static long CensusOutstanding => Interlocked.Read(ref _census);

    int _refs = 1;
    readonly bool _counted;

    ByteBuffer(byte[] data, int length, bool counted)
    {
        Data = data;
        Length = length;
        _counted = counted && EnableCensus;
        if (_counted)
            Interlocked.Increment(ref _census);
    }

    public byte[] Data { get; }

    /// <summary>
    /// The count of bytes in use; a reader that filled less than it got trims it.
    /// </summary>
    public int Length { get; set; }

    public ArraySegment<byte> DataView => new ArraySegment<byte>(Data, 0, Length);

    /// <summary>
    /// A buffer of length bytes. clear is kept for callers that fill the whole buffer themselves;
    /// a new buffer always starts zeroed.
    /// </summary>
    public static ByteBuffer Get(int length, bool clear = true)
    {
        if (length < 0)
            throw new ArgumentOutOfRangeException(nameof(length));
        return length == 0 ? Empty : new ByteBuffer(new byte[length], length, counted: true);
    }

    public static ByteBuffer Get(long length) => Get(checked((int) length));

    /// <summary>
    /// Wraps the array as it is (no copy): the buffer's content is the whole array.
    /// </summary>
    public static ByteBuffer Get(byte[] data)
    {
        if (data == null)
            throw new ArgumentNullException(nameof(data));
        return new ByteBuffer(data, data.Length, counted: true);
    }

    /// <summary>
    /// Wraps the first length bytes of data (no copy).
    /// </summary>
    internal static ByteBuffer Wrap(byte[] data, int length) => new ByteBuffer(data, length, counted: true);

    public static ByteBuffer FromFile(string path) => Get(File.ReadAllBytes(path));

    /// <summary>
    /// Reads the stream from its current position to its end.
    /// </summary>
    public static ByteBuffer FromStream(Stream s)
    {
        using var ms = new MemoryStream();
        s.CopyTo(ms);
        return Get(ms.ToArray());
    }

    public static async Task<ByteBuffer> FromStreamAsync(Stream s, CancellationToken ct = default)
    {
        using var ms = new MemoryStream();
        await s.CopyToAsync(ms, ct).ConfigureAwait(false);
        return Get(ms.ToArray());
    }

    public ByteBuffer Retain()
    {
        if (this != Empty)
            Interlocked.Increment(ref _refs);
        return this;
    }

    public void Release()
    {
        if (this == Empty)
            return;
        if (Interlocked.Decrement(ref _refs) == 0 && _counted)
            Interlocked.Decrement(ref _census);
    }

    public Span<byte> AsSpan() => new Span<byte>(Data, 0, Length);

    /// <summary>
    /// A copy of the content.
    /// </summary>
    public byte[] ToArray() => AsSpan().ToArray();

    /// <summary>
    /// A read-only stream over the content (no copy).
    /// </summary>
    public Stream ToStream() => new MemoryStream(Data, 0, Length, writable: false);

    public void WriteToFile(string path)
    {
        using var f = new FileStream(path, FileMode.Create, FileAccess.Write);
        f.Write(Data, 0, Length);
    }
}

public static class ByteBufferEncodingExtensions
{
    /// <summary>
    /// Decodes the buffer's content (its first Length bytes).
    /// </summary>
    public static string GetString(this System.Text.Encoding encoding, ByteBuffer buffer) => encoding.GetString(buffer.Data, 0, buffer.Length);
}
