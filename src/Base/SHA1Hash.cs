using System;
using System.Buffers.Binary;
using System.Security.Cryptography;

namespace Base;

/// <summary>
/// A 20-byte SHA-1 hash held by value, fit for dictionary keys and for writing into byte keys.
/// </summary>
public readonly struct SHA1Hash : IEquatable<SHA1Hash>
{
    const int Size = 20;

    readonly ulong _a, _b;
    readonly uint _c;

    /// <summary>
    /// Takes the 20 bytes that start at pos.
    /// </summary>
    public SHA1Hash(byte[] data, int pos)
    {
        if (data.Length - pos < Size)
            throw new ArgumentException("a SHA1 hash needs 20 bytes");
        _a = BinaryPrimitives.ReadUInt64BigEndian(data.AsSpan(pos));
        _b = BinaryPrimitives.ReadUInt64BigEndian(data.AsSpan(pos + 8));
        _c = BinaryPrimitives.ReadUInt32BigEndian(data.AsSpan(pos + 16));
    }

    public SHA1Hash(byte[] data) : this(data, 0) { }

    /// <summary>
    /// The hash held in data, or null when there is none (data null or empty).
    /// </summary>
    public static SHA1Hash? Get(byte[] data) => data == null || data.Length == 0 ? null : new SHA1Hash(data);

    /// <summary>
    /// The SHA-1 hash of data.
    /// </summary>
    public static SHA1Hash Compute(byte[] data) => new SHA1Hash(SHA1.HashData(data));

    /// <summary>
    /// The SHA-1 hash of the buffer's content (its first Length bytes).
    /// </summary>
    public static SHA1Hash Compute(ByteBuffer data) => new SHA1Hash(SHA1.HashData(data.AsSpan()));

    /// <summary>
    /// The SHA-1 hash of the text's UTF-8 bytes.
    /// </summary>
    public static SHA1Hash Compute(string text) => Compute(System.Text.Encoding.UTF8.GetBytes(text));

    public void WriteTo(byte[] b, int idx)
    {
        BinaryPrimitives.WriteUInt64BigEndian(b.AsSpan(idx), _a);
        BinaryPrimitives.WriteUInt64BigEndian(b.AsSpan(idx + 8), _b);
        BinaryPrimitives.WriteUInt32BigEndian(b.AsSpan(idx + 16), _c);
    }

    public byte[] ToByteArray()
    {
        var ret = new byte[Size];
        WriteTo(ret, 0);
        return ret;
    }

    public bool Equals(SHA1Hash other) => _a == other._a && _b == other._b && _c == other._c;

    public override bool Equals(object obj) => obj is SHA1Hash h && Equals(h);

    public override int GetHashCode() => HashCode.Combine(_a, _b, _c);

    public static bool operator ==(SHA1Hash x, SHA1Hash y) => x.Equals(y);
    public static bool operator !=(SHA1Hash x, SHA1Hash y) => !x.Equals(y);

    public override string ToString() => Convert.ToHexString(ToByteArray()).ToLowerInvariant();
}
