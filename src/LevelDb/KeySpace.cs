/*
 * Exposes one slice of a shared Database as its own key-value store by putting a fixed prefix byte
 * in front of every key on the way in and, for scans, removing it on the way out. The string and
 * byte-array overloads of Put, Delete and TryGetValue convert their arguments, with strings as
 * UTF-8, and funnel into the byte-array and ByteBuffer forms, which add the prefix. Scans pass the
 * Database a count of leading bytes to strip, so results come back as keys relative to the
 * keyspace. Transactions and write batches made here carry the same prefix byte, and Write rejects
 * a batch carrying any other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Base;
using Zalsabex.Kv;
using KeySpaceUtils = Sqlite.Kv.KeySpaceUtils;

namespace LevelDb
{
    public class KeySpace : IEnumerable<KeyValuePair <byte[], ByteBuffer>>, IKeySpace
    {
        /// <summary>
        /// Two KeySpace objects built over the same Database with the same prefix byte see the same
        /// data. _prefixKey is built once here so that whole-keyspace scans need no allocation on
        /// each call.
        /// </summary>
        public KeySpace(Database db, byte prefix)
        {
            _prefix = prefix;
            _db = db;
            _prefixKey = new byte[] { _prefix };
        }

        /// <summary>
        /// The transaction keeps keys relative to this keyspace and adds the prefix byte itself
        /// whenever it reads from or writes to the Database.
        /// </summary>
        public Transaction BeginTransaction()
        {
            return new Transaction(_db, _prefix);
        }

        IKvTransaction IKeySpace.BeginTransaction()
        {
            return BeginTransaction();
        }

        public void Put(string key, ByteBuffer val)
        {
            Put(System.Text.Encoding.UTF8.GetBytes(key), val);
        }

        public void Put(string key, byte[] val)
        {
            Put(System.Text.Encoding.UTF8.GetBytes(key), ByteBuffer.Get(val));
        }

        public void Put(byte[] key, string val)
        {
            Put(key, System.Text.Encoding.UTF8.GetBytes(val));
        }

        public void Put(string key, string val)
        {
            Put(System.Text.Encoding.UTF8.GetBytes(key), System.Text.Encoding.UTF8.GetBytes(val));
        }

        public void Put(byte[] key, byte[] val)
        {
            Put(key, ByteBuffer.Get(val));
        }

        /// <summary>
        /// Every Put overload ends here. For example, with prefix 0x07 the key [0x41] is stored in
        /// the Database as [0x07, 0x41].
        /// </summary>
        public void Put(byte[] key, ByteBuffer val)
        {
            key = KeySpaceUtils.PrefixKey(_prefix, key);
            _db.Put(key, val);
        }

        public void Delete(string key)
        {
            Delete(System.Text.Encoding.UTF8.GetBytes(key));
        }

        public void Delete(byte[] key)
        {
            key = KeySpaceUtils.PrefixKey(_prefix, key);
            _db.Delete(key);
        }

        /// <summary>
        /// The string and byte-array TryGetValue overloads copy the value out of the buffer and
        /// release it in finally. The caller gets a standalone result, and the buffer reference is
        /// dropped even if decoding throws. On a miss the out value is null.
        /// </summary>
        public bool TryGetValue(byte[] key, out string val)
        {
            ByteBuffer buf;
            if (TryGetValue(key, out buf))
            {
                try { val = Encoding.UTF8.GetString(buf.AsSpan()); return true; }
                finally { buf.Release(); }
            }
            val = null;
            return false;
        }

        public bool TryGetValue(string key, out string val)
        {
            ByteBuffer buf;
            if (TryGetValue(System.Text.Encoding.UTF8.GetBytes(key), out buf))
            {
                try { val = Encoding.UTF8.GetString(buf.AsSpan()); return true; }
                finally { buf.Release(); }
            }
            val = null;
            return false;
        }

        public bool TryGetValue(string key, out byte[] val)
        {
            ByteBuffer buf;
            if (TryGetValue(System.Text.Encoding.UTF8.GetBytes(key), out buf))
            {
                try { val = buf.ToArray(); return true; }
                finally { buf.Release(); }
            }
            val = null;
            return false;
        }

        public bool TryGetValue(byte[] key, out byte[] val)
        {
            ByteBuffer buf;
            if (TryGetValue(key, out buf))
            {
                try { val = buf.ToArray(); return true; }
                finally { buf.Release(); }
            }
            val = null;
            return false;
        }

        /// <summary>
        /// Unlike the other scans, this asks the Database to strip nothing and removes the keyspace
        /// byte afterwards with StripPrefix. The given prefix is relative to the keyspace.
        /// </summary>
        public IEnumerable<KeyValuePair<byte[], ByteBuffer>> LoadPrefixedBy(byte[] prefix)
        {
            prefix = KeySpaceUtils.PrefixKey (_prefix, prefix);
            foreach (var keyVal in _db.LoadPrefixedBy(prefix, 0))
            {
                var strippedKeyVal = KeySpaceUtils.StripPrefix(_prefix, keyVal);
                yield return strippedKeyVal;
            }
        }

        public bool Contains(byte[] key)
        {
            key = KeySpaceUtils.PrefixKey(_prefix, key);
            return _db.Contains(key);
        }

        /// <summary>
        /// The buffer comes straight from the Database. The overloads above release it, so callers
        /// of this overload must release it themselves.
        /// </summary>
        public bool TryGetValue(byte[] key, out ByteBuffer val)
        {
            key = KeySpaceUtils.PrefixKey(_prefix, key);
            return _db.TryGetValue(key, out val);
        }

        // Count the number of keys stored in the keyspace
        public int Count()
        {
            // Passes 0 bytes to strip because only the number of keys matters here.
            return _db.KeysPrefixedWith(_prefixKey, 0).Count();
        }

        // Return all user-keys stored in the keyspace, with the prefix stripped.
        public IEnumerable<byte[]> Keys
        {
            get
            {
                // Stripping _prefixKey.Length (one byte) turns the stored key [0x07, 0x41, 0x42]
                // under prefix 0x07 into [0x41, 0x42].
                foreach (var fullKey in _db.KeysPrefixedWith(_prefixKey, _prefixKey.Length))
                    yield return fullKey;
            }
        }

        public IEnumerable<byte[]> KeysPrefixedWith(byte[] prefix)
        {
            prefix = KeySpaceUtils.PrefixKey(_prefix, prefix);
            // The 1 strips the keyspace byte, the same length as _prefixKey, so the results are
            // relative keys.
            foreach (var fullKey in _db.KeysPrefixedWith(prefix, 1))
                yield return fullKey;
        }

        /// <summary>
        /// Both bounds get the prefix byte, so with byte-wise ordering every key between them also
        /// starts with it. Returned keys have that byte stripped.
        /// </summary>
        public IEnumerable<byte[]> KeysInRange(byte[] start, byte[] end)
        {
            start = KeySpaceUtils.PrefixKey(_prefix, start);
            end   = KeySpaceUtils.PrefixKey(_prefix, end);
            foreach (var fullKey in _db.KeysInRange(start, end, 1))
                yield return fullKey;
        }

        /// <summary>
        /// Only the start key gets the prefix byte, and one byte is stripped from each returned
        /// key.
        /// </summary>
        public IEnumerable<KeyValuePair<byte[], ByteBuffer>> LoadFrom(byte[] from_key)
        {
            from_key = KeySpaceUtils.PrefixKey(_prefix, from_key);
            foreach (var keyVal in _db.LoadFrom(from_key, 1))
                yield return keyVal;
        }

        public IEnumerable<KeyValuePair<byte[], ByteBuffer>> LoadInRange(byte[] start, byte[] end)
        {
            start = KeySpaceUtils.PrefixKey(_prefix, start);
            end   = KeySpaceUtils.PrefixKey(_prefix, end);
            foreach (var keyVal in _db.LoadInRange(start, end, 1))
                yield return keyVal;
        }

        /// <summary>
        /// Enumerating a KeySpace yields every pair under the prefix byte with that byte removed.
        /// The non-generic enumerator below does the same.
        /// </summary>
        public IEnumerator<KeyValuePair<byte[], ByteBuffer>> GetEnumerator()
        {
            foreach (var keyVal in _db.LoadPrefixedBy(_prefixKey, _prefixKey.Length))
                yield return keyVal;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            foreach (var entry in _db.LoadPrefixedBy(_prefixKey, _prefixKey.Length))
                yield return entry;
        }

        // Send a whole batch to the underlying database at once.
        // Must have as its prefix our prefix - throw InvalidOperationException if not.
        public void Write(WriteBatch batch)
        {
            if(batch._prefix != _prefix)
                throw new InvalidOperationException();
            _db.Write(batch);
        }

        // Create a batch which must have this keyspace's prefix.
        public WriteBatch CreateWriteBatch()
        {
            return new WriteBatch(_prefix);    
        }


        /// <summary>
        /// One-byte array holding _prefix, reused for the whole-keyspace scans in Count, Keys and
        /// both enumerators.
        /// </summary>
        readonly byte[] _prefixKey;
        byte _prefix;
        Database _db;
    }
}
