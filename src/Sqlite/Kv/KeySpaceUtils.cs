namespace Sqlite.Kv;

static class KeySpaceUtils
{
    // A key with its one-byte prefix in front, or as is when there is none.
    public static byte[] PrefixKey(byte? _prefix, byte[] key)
    {
        // With no prefix, the caller's own array is returned rather than a copy.
        if (_prefix == null) return key;
        var nk = new byte[key.Length + 1];
        nk[0] = _prefix.Value;
        key.CopyTo(nk, 1);
        return nk;
    }

    // The inverse: the key without its prefix byte.
    public static byte[] StripPrefix(byte? prefix, byte[] key)
    {
        if (prefix == null) return key;
        // A prefixed key must hold at least its prefix byte. An empty key makes a negative array
        // length, which throws.
        var real = new byte[key.Length - 1];
        for (var i = 1; i < key.Length; i++) real[i - 1] = key[i];
        return real;
    }

    // One entry off a scan: its key stripped, its value as is.
    public static KeyValuePair<byte[], T> StripPrefix<T>(byte? prefix, KeyValuePair<byte[], T> kv)
        => new(StripPrefix(prefix, kv.Key), kv.Value);
}
