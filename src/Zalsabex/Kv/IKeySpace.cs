/*
 * Describes a byte-keyed store that callers can read and write directly or change through
 * transactions it starts. Values come back either as ByteBuffer or as byte arrays. Range and
 * prefix queries yield key/value pairs or bare keys.
 */
using System.Collections.Generic;
using Base;

namespace Zalsabex.Kv
{
    /// <summary>
    /// Enumerating the key space itself yields the same key/ByteBuffer pair type that
    /// LoadPrefixedBy and LoadFrom return.
    /// </summary>
    public interface IKeySpace : global::System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<byte[], Base.ByteBuffer>>, System.Collections.IEnumerable
    {
        IKvTransaction BeginTransaction();
        void Put(byte[] key, ByteBuffer val);
        void Put(byte[] key, byte[] val);
        void Delete(byte[] key);
        bool TryGetValue(byte[] key, out ByteBuffer val);
        bool TryGetValue(byte[] key, out byte[] val);
        bool TryGetValue(string key, out byte[] val);
        int Count();
        IEnumerable<KeyValuePair<byte[], ByteBuffer>> LoadPrefixedBy(byte[] prefix);
        IEnumerable<KeyValuePair<byte[], ByteBuffer>> LoadFrom(byte[] from_key);
        IEnumerable<byte[]> KeysInRange(byte[] start, byte[] end);
    }
}
