/*
 * Maps each Sooid to a compact 64-bit id and back, storing both directions in key space 1 of a
 * LevelDb database along with one allocation counter per type byte. An id holds the type byte in
 * its low 8 bits and that type's counter above them, so TinySooid.GetType can recover the type.
 * Lookups first try two in-memory dictionaries when they exist, then the key space; looking up an
 * unknown Sooid allocates a new id and writes the counter and both rows in one batch. Vacuum keeps
 * only the entries a VacuumOperation reports as visited. TinySooid is a static front end over one
 * shared GlobalDb.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Base;
using LevelDb;

namespace Eldelin.Broker
{
    public sealed class TinySooidDb : IDisposable
    {
        public TinySooidDb(Database db)
        {
            _lock = new object();

            // Retain here is paired with Release in Dispose.
            _db = db.Retain();
            _ks = db.GetKeySpace(1);
            
            // Loads a counter for each of the 256 type values; a type with no stored counter
            // starts at 1, so its first id is type | 1 << 8 and can never be 0.
            for (int i = 0; i < 256; i++)
            {
                byte[] val;
                if (_ks.TryGetValue("next_" + i, out val))
                {
                    _next[i] = BitConverter.ToUInt64(val, 0);
                }
                else
                {
                    _next[i] = 1;
                }
            }

            // This setting, true when unset, decides whether lookups are cached; without the
            // dictionaries every call reads the key space, and Preload can still create them
            // later.
            if (Bits.Get("zalsabex.broker.core.cache_tinysooid_lookups").GetBool(true))
            {
                _l2s = new Dictionary<long, Sooid>();
                _s2l = new Dictionary<Sooid, long>();
            }
        }

        public void Dispose()
        {
            _db.Release();
        }

        public void Unload()
        {
            lock (_lock)
            {
                Debug.WriteInfo("[broker/tinysooid] un-loaded tinysooid db");
                // Both dictionaries are dropped together, and later lookups go straight to the key
                // space until Preload runs.
                _l2s = null;
                _s2l = null;
            }
        }

        public void Preload()
        {
            lock (_lock)
            {
                // Already loaded, so a second Preload skips the scan.
                if (_l2s != null && _s2l != null)
                {
                    return;
                }

                _l2s = new Dictionary<long, Sooid>();
                _s2l = new Dictionary<Sooid, long>();

                var sw = Stopwatch.StartNew();

                foreach (var pair in _ks)
                {
                    // Only 8-byte keys ending in a zero byte are read as id-to-Sooid rows; the
                    // next_ counter keys end in a digit, so they are skipped.
                    if (pair.Key.Length == 8 && pair.Key[7] == 0)
                    {
                        var sooid = new Sooid(pair.Value.Data, 0, pair.Value.Length);
                        var tiny = (long)BitConverter.ToUInt64(pair.Key, 0);
                        _l2s[tiny] = sooid;
                        _s2l[sooid] = tiny;
                    }
                }

                Debug.WriteInfo("[broker/tinysooid] pre-loaded tinysooid db in {0}ms", sw.ElapsedMilliseconds);
            }
        }

        public Sooid Get(long s)
        {
            return _Get(s);
        }

        public long Get(Sooid s)
        {
            return _Get(s);
        }

        public bool Exists(long? s)
        {
            if (s == null)
            {
                return false;
            }

            lock (_lock)
            {
                // Only a cache hit answers early; a miss falls through to the key space, because
                // the cache may hold just part of the entries.
                if (_l2s != null)
                {
                    try
                    {
                        Sooid tmp;
                        if (_l2s.TryGetValue(s.Value, out tmp))
                        {
                            return true;
                        }
                    }
                    catch (KeyNotFoundException)
                    {
                        return false;
                    }
                }
            }

            // Neither Exists nor TryGet adds what it finds in the key space to the cache.
            var key = BitConverter.GetBytes((ulong)s);
            byte[] val;
            if (_ks.TryGetValue(key, out val))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Lookup without allocation: a null or unknown Sooid gives null, while Get assigns a new
        /// id instead.
        /// </summary>
        public long? TryGet(Sooid? s)
        {
            if (s == null)
            {
                return null;
            }

            long tiny;

            lock (_lock)
            {
                if (_s2l != null)
                {
                    if (_s2l.TryGetValue(s.Value, out tiny))
                    {
                        return tiny;
                    }
                }
            }

            var skey = s.Value.ToByteArray();

            ByteBuffer tkey;
            if (_ks.TryGetValue(skey, out tkey))
            {
                var ret = BitConverter.ToUInt64(tkey.Data, 0);
                // The ByteBuffer is released once its 8 bytes have been read.
                tkey.Release();

                return (long)ret;
            }

            return null;
        }

        private long _Get(Sooid s)
        {
            // The lock is held through the database read and the allocation, so two callers cannot
            // both allocate for one Sooid or take the same counter value.
            lock (_lock)
            {
                if (s.IsEmpty)
                {
                    // The empty Sooid maps to 0 without any storage, matching _Get(long), which
                    // turns 0 into Sooid.Empty.
                    return 0;
                }

                if (_s2l != null)
                {
                    try
                    {
                        long ret;
                        if (_s2l.TryGetValue(s, out ret))
                        {
                            return ret;
                        }
                    }
                    catch (KeyNotFoundException)
                    {
                        throw new KeyNotFoundException(string.Format("sooid not found: {0}", s));
                    }
                }

                var skey = s.ToByteArray();

                byte[] tkey;
                if (_ks.TryGetValue(skey, out tkey))
                {
                    var ret = BitConverter.ToUInt64(tkey, 0);

                    // A key-space hit is copied into both dictionaries, so the next lookup in
                    // either direction stays in memory.
                    if (_s2l != null)
                    {
                        _s2l[s] = (long)ret;
                        _l2s[(long)ret] = s;
                    }

                    return (long)ret;
                }
                else
                {
                    // Example: type 3 with counter 5 gives 3 | (5 << 8) = 1283, and the counter
                    // becomes 6.
                    var next = _next[s.Type]++;
                    var ret = s.Type | (next << 8);

                    if (_s2l != null)
                    {
                        _s2l[s] = (long)ret;
                        _l2s[(long)ret] = s;
                    }

                    // The advanced counter and both direction rows go into one write batch, so the
                    // stored counter moves together with the rows that use its value.
                    var wb = _ks.CreateWriteBatch();
                    tkey = BitConverter.GetBytes(ret);

                    wb.Put("next_" + s.Type, BitConverter.GetBytes(next + 1));
                    wb.Put(skey, tkey);
                    wb.Put(tkey, skey);
                    _ks.Write(wb);

                    return (long)ret;
                }
            }
        }

        /// <summary>
        /// Unlike the Sooid overload, this never allocates: an id found in neither the cache nor
        /// the key space throws KeyNotFoundException.
        /// </summary>
        private Sooid _Get(long s)
        {
            if (s == 0)
            {
                return Sooid.Empty;
            }

            // The lock is released during the key-space read and taken again to fill the cache.
            lock (_lock)
            {
                if (_l2s != null)
                {
                    try
                    {
                        Sooid ret;
                        if (_l2s.TryGetValue(s, out ret))
                        {
                            return ret;
                        }
                    }
                    catch (KeyNotFoundException)
                    {
                        throw new KeyNotFoundException(string.Format("sooid not found: {0}", s));
                    }
                }
            }

            var tkey = BitConverter.GetBytes((ulong)s);
            byte[] skey;

            if (_ks.TryGetValue(tkey, out skey))
            {
                var ret = new Sooid(skey);

                lock (_lock)
                {
                    if (_l2s != null)
                    {
                        _l2s[s] = ret;
                        _s2l[ret] = s;
                    }
                }

                return ret;
            }

            throw new KeyNotFoundException(string.Format("sooid not found: {0}", s));
        }

        /// <summary>
        /// Returns the id-to-Sooid pairs that were kept; with ks_to null nothing is written, and
        /// the call only counts and collects them.
        /// </summary>
        public static Dictionary<long, Sooid> Vacuum(VacuumOperation op,
                                                     KeySpace ks_from,
                                                     KeySpace ks_to)
        {
            var map = new Dictionary<long, Sooid>();

            var sw = Stopwatch.StartNew();
            var cnt = 0;
            var prefix = Encoding.UTF8.GetBytes("next_");

            foreach (var pair in ks_from)
            {
                if (pair.Key.Length == 8 && pair.Key[7] == 0)
                {
                    var tiny = (long)BitConverter.ToUInt64(pair.Key, 0);
                    var sooid = new Sooid(pair.Value.Data, 0, pair.Value.Length);

                    // An entry is kept when either its id or its Sooid was visited; cnt counts
                    // every id row seen, kept or not.
                    if (op.DidVisitTinySooid(tiny) || op.DidVisitSooid(sooid))
                    {
                        map[tiny] = sooid;
                    }
                    cnt++;
                }

                // Matching key prefix manually so we don't have to allocate a full string per tinysooid visited
                var matches = true;
                for (int i = 0; i < prefix.Length; i++)
                    if (prefix[i] != pair.Key[i])
                    {
                        matches = false;
                        break;
                    }

                if (matches)
                {
                    if (ks_to != null)
                    {
                        // This is the 'next' counter used to generate new unused tinysooids
                        // All tinysooid types have a counter number, and this is the highest value
                        // that the tiny sooid generator should ever allocate - so we keep the
                        // numbers the same to ensure we never reallocate a tinysooid that is still in use
                        ks_to.Put(pair.Key, pair.Value);
                    }
                }
            }

            // Both directions are written from the kept map, so no row is written for a dropped
            // entry.
            foreach (var f in map)
            {
                if (ks_to != null)
                {
                    ks_to.Put(BitConverter.GetBytes(f.Key), f.Value.ToByteArray());
                    ks_to.Put(f.Value.ToByteArray(), BitConverter.GetBytes(f.Key));
                }
            }

            if (ks_to != null)
            {
                VacuumOperation.Log.WriteInfo("vacuumed tinysooid db in {0}ms, keeping {1} / {2} entries",
                                              sw.ElapsedMilliseconds, map.Count, cnt);
            }
            else
            {
                VacuumOperation.Log.WriteInfo("validated tinysooid db in {0}ms, visited {2} entries",
                                              sw.ElapsedMilliseconds, map.Count, cnt);
            }
            return map;
        }

        /// <summary>
        /// Trims whichever cache dictionaries exist, under the lock.
        /// </summary>
        public void TrimExcessIfNeeded()
        {
            lock (_lock)
            {
                _l2s?.TrimExcessIfNeeded();
                _s2l?.TrimExcessIfNeeded();
            }
        }

        private readonly object _lock;

        private readonly Database _db;
        private readonly KeySpace _ks;

        /// <summary>
        /// One counter per possible type byte, loaded in the constructor and advanced only on the
        /// locked allocation path.
        /// </summary>
        private readonly ulong[] _next = new ulong[256];

        /// <summary>
        /// Cache dictionaries, either both null or both present; _l2s is keyed by id and _s2l by
        /// Sooid.
        /// </summary>
        private Dictionary<long, Sooid> _l2s;
        private Dictionary<Sooid, long> _s2l;
    }

    /// <summary>
    /// Static wrappers that forward to GlobalDb, which must be assigned before any call; the
    /// nullable Get overloads return null for null.
    /// </summary>
    public static class TinySooid
    {
        public static TinySooidDb GlobalDb { get; set;  }

        /// <summary>
        /// Select is lazy, so ids are looked up, and unknown Sooids allocated, only when the result
        /// is enumerated, and again on each enumeration.
        /// </summary>
        public static IEnumerable<long> Get(IEnumerable<Sooid> s)
        {
            return s.Select(x => Get(x));
        }

        public static IEnumerable<Sooid> Get(IEnumerable<long> s)
        {
            return s.Select(x => Get(x));
        }

        public static bool Exists(long s)
        {
            return GlobalDb.Exists(s);
        }

        public static long? TryGet(Sooid s)
        {
            return GlobalDb.TryGet(s);
        }

        public static long Get(Sooid s)
        {
            return GlobalDb.Get(s);
        }

        public static Sooid Get(long s)
        {
            return GlobalDb.Get(s);
        }

        public static Sooid? Get(long? s)
        {
            if (s == null)
            {
                return null;
            }
            return GlobalDb.Get(s.Value);
        }

        public static long? Get(Sooid? s)
        {
            if (s == null)
            {
                return null;
            }
            return GlobalDb.Get(s.Value);
        }

        /// <summary>
        /// Example: id 1283 gives 1283 &amp; 0xff = 3.
        /// </summary>
        public static byte GetType(long s)
        {
            // The type is in the low order byte of the ID
            return (byte)(s & 0xff);
        }

        public static void TrimExcessIfNeeded()
        {
            GlobalDb.TrimExcessIfNeeded();
        }
    }
}
