/*
 * Buffers a unit of work over a Database. Puts and deletes are held in memory under keys relative
 * to an optional key-space byte. Reads check pending deletes, then pending writes, then preloaded
 * values, and only then fall back to the Database. Preload fills a cache of values read in bulk by
 * prefix, and each cached entry is handed out once and then dropped. Commit turns the pending
 * operations into one WriteBatch with the key-space byte restored, writes it and disposes the
 * transaction. After that, Put, Delete, Preload, TryGetValue, LoadPrefixedByUnordered and Commit
 * throw KvLifecycleException.
 */
using System;
using System.Collections.Generic;
using Base;
using Zalsabex.Kv;
using KeySpaceUtils = Sqlite.Kv.KeySpaceUtils;

namespace LevelDb
{
    public class Transaction : IDisposable, IKvTransaction
    {
        /// <summary>
        /// Gives direct access to the Database. Reads and writes through it neither see nor change
        /// this transaction's pending state.
        /// </summary>
        public Database UnsafeDatabase
        {
            get
            {
                return _db;
            }
        }

        /// <summary>
        /// prefix is the key-space byte put in front of keys sent to the Database. When it is null,
        /// Preload with no arguments scans with an empty prefix and strips nothing.
        /// </summary>
        internal Transaction(Database db, byte? prefix = null)
        {
            _db = db;
            _prefix = prefix;
        }

        /// <summary>
        /// Sets _dead first so later calls fail. A second Dispose finds the maps empty and releases
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            _dead = true;
            _pending_deletes.Clear();
            foreach (var kv in _pending_writes)
                kv.Value.Release();
            _pending_writes.Clear();
            foreach (var kv in _preloaded)
                kv.Value.Release();
            _preloaded.Clear();
        }

        /// <summary>
        /// A put cancels any pending delete of the same key and replaces any earlier pending or
        /// preloaded value, releasing that buffer and taking its bytes off _total. Example: putting
        /// a 3-byte key with a 10-byte value adds 14. Putting it again with a 4-byte value
        /// subtracts 14 and adds 8, leaving 8.
        /// </summary>
        public void Put(byte[] key, ByteBuffer val)
        {
            _CheckLive();
            _pending_deletes.Remove(key);
            _ReleaseIfPresent(_pending_writes, key);
            _ReleaseIfPresent(_preloaded, key);
            // Retain gives the map its own reference, so the caller may release its own buffer
            // after Put returns.
            _pending_writes[key] = val.Retain();
            _total += key.Length + val.Length + 1;
        }

        /// <summary>
        /// Drops any pending or preloaded value for the key so that reads see the delete, then
        /// records the delete. One byte is added to the key length for size accounting.
        /// </summary>
        public void Delete(byte[] key)
        {
            _CheckLive();
            _ReleaseIfPresent(_pending_writes, key);
            _ReleaseIfPresent(_preloaded, key);
            _pending_deletes.Add(key);
            _total += key.Length + 1;
        }

        private void _ReleaseIfPresent(Dictionary<byte[], ByteBuffer> dict, byte[] key)
        {
            ByteBuffer old;
            if (dict.TryGetValue(key, out old))
            {
                _total -= key.Length + old.Length + 1;
                old.Release();
                dict.Remove(key);
            }
        }

        /// <summary>
        /// With no arguments the whole key space is loaded, or an empty prefix when there is no
        /// key-space byte. Otherwise each byte becomes a subprefix under the key-space byte.
        /// Example: with key-space byte 0x05, Preload(0x02, 0x03) loads [05 02] and [05 03].
        /// </summary>
        public void Preload(params byte[] subprefixes)
        {
            _CheckLive();
            if (subprefixes == null || subprefixes.Length == 0)
            {
                _PreloadPrefix(_prefix.HasValue ? new[] { _prefix.Value } : Array.Empty<byte>());
                return;
            }

            foreach (byte sub in subprefixes)
            {
                byte[] prefix;
                if (_prefix.HasValue)
                    prefix = new[] { _prefix.Value, sub };
                else
                    prefix = new[] { sub };
                _PreloadPrefix(prefix);
            }
        }

        private void _PreloadPrefix(byte[] prefix)
        {
            var timer = System.Diagnostics.Stopwatch.StartNew();
            int n = 0;
            // The key-space byte, when set, is stripped so loaded keys match the transaction's
            // relative keys.
            foreach (var kv in _db.LoadPrefixedBy(prefix, _prefix.HasValue ? 1 : 0))
            {
                if (_pending_deletes.Contains(kv.Key) || _pending_writes.ContainsKey(kv.Key) || _preloaded.ContainsKey(kv.Key))
                {
                    // User has already touched this key in this session — preload must not clobber.
                    kv.Value.Release();
                    continue;
                }

                // The map takes over the reference the Database handed out, until a read consumes
                // it, a write replaces it or Dispose releases it.
                _preloaded[kv.Key] = kv.Value;
                _total += kv.Key.Length + kv.Value.Length;
                n++;
            }

            Log.WriteInfo(
                "[leveldb/transaction] preloaded prefix {0}: {1} entries in {2}ms",
                BitConverter.ToString(prefix),
                n,
                timer.ElapsedMilliseconds);
        }

        // Approximate total size in bytes of pending operations and preloaded entries.
        public int Size
        {
            get
            {
                return _total;
            }
        }

        // Number of pending operations (writes + deletes) not yet flushed to LevelDB.
        public int OpCount
        {
            get
            {
                return _pending_deletes.Count + _pending_writes.Count;
            }
        }

        public bool TryGetValue(byte[] key, out byte[] val)
        {
            _CheckLive();
            val = null;
            // The Count checks skip hashing the key when a collection is empty. A pending delete
            // wins over the Database: the result is false with a null value.
            if (_pending_deletes.Count > 0 && _pending_deletes.Contains(key))
            {
                return false;
            }

            ByteBuffer val_buf;
            if (_pending_writes.Count > 0 && _pending_writes.TryGetValue(key, out val_buf))
            {
                // The pending write stays in the map for later reads and for Commit, so only a
                // copy leaves here.
                val = val_buf.ToArray();
                return true;
            }
            // A read consumes the preloaded value: it is copied, released and removed, so a second
            // read of the same key goes to the Database.
            if (_preloaded.Count > 0 && _preloaded.TryGetValue(key, out val_buf))
            {
                val = val_buf.ToArray();
                val_buf.Release();        // map's reference
                _preloaded.Remove(key);
                return true;
            }

            // Only a Database lookup needs the key-space byte, because the pending maps hold
            // relative keys. _sw adds this lookup's time to ElapsedMilliseconds.
            key = KeySpaceUtils.PrefixKey(_prefix, key);
            _sw.Start();
            bool retval = _db.TryGetValue(key, out val);
            _sw.Stop();
            return retval;
        }

        /// <summary>
        /// Like <see cref="TryGetValue(byte[], out byte[])"/> but returns a buffer instead of
        /// an array: the caller owns one reference and must call
        /// <see cref="ByteBuffer.Release"/> when finished.
        /// </summary>
        public bool TryGetValue(byte[] key, out ByteBuffer val)
        {
            _CheckLive();
            val = null;
            if (_pending_deletes.Count > 0 && _pending_deletes.Contains(key))
            {
                return false;
            }
            if (_pending_writes.Count > 0 && _pending_writes.TryGetValue(key, out val))
            {
                // The map keeps its own reference, so an extra one is taken for the caller to
                // release.
                val.Retain();
                return true;
            }
            if (_preloaded.Count > 0 && _preloaded.TryGetValue(key, out val))
            {
                _preloaded.Remove(key);   // hand the map's reference to the caller
                return true;
            }

            key = KeySpaceUtils.PrefixKey(_prefix, key);
            _sw.Start();
            bool retval = _db.TryGetValue(key, out val);
            _sw.Stop();
            return retval;
        }

        /// <summary>
        /// As an iterator, nothing runs until enumeration starts, including the liveness check.
        /// Database entries shadowed by a pending delete or write are released and skipped.
        /// Matching pending writes are then appended with an extra reference, so results are not in
        /// key order. Preloaded values are not consulted.
        /// </summary>
        public IEnumerable<KeyValuePair<byte[], ByteBuffer>> LoadPrefixedByUnordered(byte[] prefix)
        {
            _CheckLive();
            _sw.Start();
            // The returned keys have the key-space byte stripped, so they can be looked up in the
            // pending sets, which hold relative keys.
            foreach (var kv in _db.LoadPrefixedBy(KeySpaceUtils.PrefixKey(_prefix, prefix), _prefix.HasValue ? 1 : 0))
            {
                if (_pending_deletes.Count > 0 && _pending_deletes.Contains(kv.Key))
                {
                    kv.Value.Release();
                    continue;
                }

                if (_pending_writes.Count > 0 && _pending_writes.ContainsKey(kv.Key))
                {
                    kv.Value.Release();
                    continue;
                }

                yield return kv;
            }
            // Pending keys are relative, so the caller's prefix is compared without the key-space
            // byte.
            foreach (var kv in _pending_writes)
            {
                if (_PrefixMatch(kv.Key, prefix))
                {
                    kv.Value.Retain();
                    yield return kv;
                }
            }
            _sw.Stop();
        }

        /// <summary>
        /// Checks byte by byte that key begins with prefix. An empty prefix matches every key.
        /// </summary>
        private bool _PrefixMatch(byte[] key, byte[] prefix)
        {
            if (key.Length < prefix.Length)
            {
                return false;
            }
            for (int i = 0; i < prefix.Length; i++)
            {
                if (key[i] != prefix[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Both key lists are lazy views of the live collections, so they must not be enumerated
        /// across a Put, Delete or Commit.
        /// </summary>
        public IEnumerable<byte[]> PendingDeleteKeys
        {
            get
            {
                foreach (var kv in _pending_deletes)
                    yield return kv;
            }
        }

        public IEnumerable<byte[]> PendingWriteKeys
        {
            get
            {
                foreach (var kv in _pending_writes)
                    yield return kv.Key;
            }
        }

        private void _CheckLive()
        {
            if (_dead)
                throw new KvLifecycleException("transaction has already been committed or disposed");
        }

        /// <summary>
        /// With nothing pending this returns early, but finally still disposes, so the transaction
        /// is finished either way. If the batch write throws, Dispose still runs and the pending
        /// operations are discarded. Preloaded entries are never written.
        /// </summary>
        public void Commit(bool trace=false)
        {
            _CheckLive();
            _sw.Start();
            try
            {
                if (_pending_deletes.Count + _pending_writes.Count == 0)
                {
                    return;
                }
                // Unused preloaded entries force the trace log even when trace is false.
                if (trace || _preloaded.Count > 0)
                {
                    Log.WriteTrace("[transactionaldb] committing {0} writes, {1} deletes. {2} preloaded keys not used",
                         _pending_writes.Count, _pending_deletes.Count, _preloaded.Count);
                }
                // The batch has no prefix of its own, so each key is prefixed here instead.
                using (var writer = new WriteBatch(null))
                {
                    foreach (var key in _pending_deletes)
                    {
                        writer.Delete(KeySpaceUtils.PrefixKey(_prefix, key));
                    }
                    foreach (var kv in _pending_writes)
                    {
                        writer.Put(KeySpaceUtils.PrefixKey(_prefix, kv.Key), kv.Value);
                        // This releases the transaction's reference to each value once it is
                        // queued. The map is cleared afterwards so Dispose does not release them again.
                        kv.Value.Release();
                    }
                    _pending_writes.Clear();
                    _db.Write(writer);
                }
            }
            finally
            {
                Dispose();
            }
            _sw.Stop();
        }

        public double ElapsedMilliseconds
        {
            get
            {
                return _sw.ElapsedMilliseconds;
            }
        }

        readonly Database _db;

        /// <summary>
        /// Approximate byte count reported by Size: key plus value plus one for each pending write,
        /// key plus one for each delete, and key plus value for each preloaded entry.
        /// </summary>
        int _total;
        HashSet<byte[]> _pending_deletes = new HashSet<byte[]> (ByteArrayEqualityComparer.Instance);
        Dictionary<byte[], ByteBuffer> _pending_writes = new Dictionary<byte[], ByteBuffer> (ByteArrayEqualityComparer.Instance);
        /// <summary>
        /// Values read by Preload, each holding one reference until a read consumes it, a write
        /// replaces it or Dispose releases it.
        /// </summary>
        Dictionary<byte[], ByteBuffer> _preloaded = new Dictionary<byte[], ByteBuffer>(ByteArrayEqualityComparer.Instance);
        System.Diagnostics.Stopwatch _sw = new System.Diagnostics.Stopwatch();
        /// <summary>
        /// Key-space byte, or null when the transaction has none.
        /// </summary>
        byte? _prefix;
        bool _dead;

    }
}
