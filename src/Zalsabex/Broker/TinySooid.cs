/*
 * Assigns each Sooid a compact long and stores the mapping in both directions in key space 1 of a
 * Database. Optional in-memory dictionaries sit in front of the store. A new value packs the
 * Sooid's type byte into the low 8 bits and a per-type counter above it. The counters live under
 * next_ keys and are loaded at construction. Lookups try the caches under _lock, then fall back to
 * the store. The static TinySooid class forwards each call to GlobalDb, which must be set first.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Linq;
using Base;
using LevelDb;
using Zalsabex.Kv;
using PetitSearch;

namespace Zalsabex.Broker
{
public sealed class TinySooidDb : IDisposable
{
   /// <summary>
   /// Retains the database until Dispose. Counters missing from the store start at 1, so an
   /// allocated value is at least 256 and the long 0 stays free for Sooid.Empty.
   /// </summary>
   public TinySooidDb(Database db)
   {
      _lock = new object();
      _db = db.Retain();
      _next = new ulong[256];
      try
      {
         _ks = db.GetKeySpace(1);
         for(int i = 0; i < 256; ++i)
         {
            byte[] buf = null;
            if(_ks.TryGetValue("next_" + i, out buf))
            {
               _next[i] = BitConverter.ToUInt64(buf, 0);
            }
            else
            {
               _next[i] = 1;
            }
         }
      }
      catch
      {
         // If reading the counters fails, the reference taken by Retain is given back before
         // rethrowing.
         _db.Release();
         throw;
      }

      // The caches exist only when this setting is on (default true). With them null, every lookup
      // reads the store.
      if(BitsManagement.Bits.Get("zalsabex.broker.core.cache_tinysooid_lookups").GetBool(true))
      {
         _l2s = new Dictionary<long, Sooid>();
         _s2l = new Dictionary<Sooid, long>();
      }
   }

   private readonly object _lock;
   private readonly ulong[] _next;
   public void Dispose()
   {
      _db.Release();
   }

   /// <summary>
   /// After this, lookups go straight to the store and do not refill the caches until Preload
   /// recreates them.
   /// </summary>
   public void Unload()
   {   
      lock(_lock)
      {
         Eldelin.Debug.WriteInfo("[broker/tinysooid] un-loaded tinysooid db");
         _l2s = null;
         _s2l = null;
      }
   }

   public void Preload()
   {
      lock(_lock)
      {
         // Returns at once if both caches already exist, so a second call does not rescan.
         if(_l2s != null && _s2l != null) return;
         _l2s = new Dictionary<long, Sooid>();
         _s2l = new Dictionary<Sooid, long>();
         var sw = Stopwatch.StartNew();
         foreach(var kv in _ks)
         {
            try
            {
               // Reads only 8-byte keys whose last byte is zero. Reverse entries from _Get meet
               // this on a little-endian machine while the counter stays below 2^48.
               if(8 == kv.Key.Length && 0 == kv.Key[7])
               {
                  long l = (long)BitConverter.ToUInt64(kv.Key, 0);
                  Sooid s = new Sooid(kv.Value.Data, 0, kv.Value.Length);
                  _l2s[l] = s;
                  _s2l[s] = l;
               }
            }
            finally
            {
               // Each value buffer is released whether or not its key matched.
               kv.Value.Release();
            }
         }
         Eldelin.Debug.WriteInfo("[broker/tinysooid] pre-loaded tinysooid db in {0}ms", sw.ElapsedMilliseconds);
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

   /// <summary>
   /// Null and 0 both count as absent, even though TryGet(0) returns Sooid.Empty.
   /// </summary>
   public bool Exists(long? s)
   {
      return s.HasValue && 0 != s.Value && TryGet(s.Value).HasValue;
   }

   /// <summary>
   /// Unlike the long overload, a store hit here is not copied into the caches, and the store read
   /// happens outside _lock.
   /// </summary>
   public long? TryGet(Sooid? s)
   {
      if(!s.HasValue) return null;
      long lo;
      lock(_lock)
      {
         if(_s2l != null && _s2l.TryGetValue(s.Value, out lo))
         {
            return lo;
         }
      }
      byte[] so = s.Value.ToByteArray();
      ByteBuffer b;
      if(_ks.TryGetValue(so, out b))
      {
         try
         {
            return (long)BitConverter.ToUInt64(b.Data, 0);
         }
         finally
         {
            b.Release();
         }
      }
      return null;
   }

   /// <summary>
   /// 0 yields Sooid.Empty rather than null. An unknown value yields null instead of the exception
   /// that _Get throws.
   /// </summary>
   public Sooid? TryGet(long s)
   {
      if(0 == s) return Sooid.Empty;

      lock(_lock)
      {
         Sooid sooid;
         if(_l2s != null && _l2s.TryGetValue(s, out sooid))
         {
            return sooid;
         }
      }

      byte[] from = BitConverter.GetBytes((ulong)s);
      byte[] b;
      if(_ks.TryGetValue(from, out b))
      {
         Sooid sooid = new Sooid(b);
         lock(_lock)
         {
            if(_l2s != null)
            {
               _l2s[s] = sooid;
               _s2l[sooid] = s;
            }
         }
         return sooid;
      }
      else
      {
         return null;
      }
   }

   public Sooid? TryGetNonEmpty(long s)
   {
      if(0 == s) return null;
      return TryGet(s);
   }

   /// <summary>
   /// Finds or allocates, with the whole body under _lock, so two callers with the same new Sooid
   /// cannot both allocate. Example: the first Sooid of type 3 takes counter 1, giving 3 | (1
   /// &lt;&lt; 8) = 259, and next_3 becomes 2; GetType(259) returns 3.
   /// </summary>
   private long _Get(Sooid s)
   {
      lock(_lock)
      {
         if(s.IsEmpty) return 0;
         if(_s2l != null)
         {
            try
            {
               long l;
               if(_s2l.TryGetValue(s, out l))
               {
                  return l;
               }
            }
            catch(KeyNotFoundException)
            {
               throw new KeyNotFoundException(String.Format("sooid not found: {0}", s));
            }
         }
         byte[] so = s.ToByteArray();
         byte[] l2;
         if(_ks.TryGetValue(so, out l2))
         {
            ulong value = BitConverter.ToUInt64(l2, 0);
            // Populate the caches in both directions from the stored mapping.
            if(_s2l != null)
            {
               _s2l[s] = (long)value;
               _l2s[(long)value] = s;
            }
            return (long)value;
         }

         ulong rvalue = _next[s.Type]++;
         ulong value2 = s.Type | (rvalue << 8);
         if(_s2l != null)
         {
            _s2l[s] = (long)value2;
            _l2s[(long)value2] = s;
         }

         // The advanced counter and both directions of the mapping are committed in one
         // transaction. The reverse entry is what Preload and the long lookup read.
         using(var wr = _ks.BeginTransaction())
         {
            l2 = BitConverter.GetBytes(value2);

            wr.Put(Encoding.UTF8.GetBytes("next_" + s.Type), ByteBuffer.Get(BitConverter.GetBytes(rvalue + 1)));
            wr.Put(so, ByteBuffer.Get(l2));
            wr.Put(l2, ByteBuffer.Get(so));
            wr.Commit();
         }
         return (long)value2;
      }
   }

   /// <summary>
   /// Never allocates, and throws KeyNotFoundException when a value has no reverse entry. The store
   /// read runs outside _lock; only the cache accesses are locked.
   /// </summary>
   private Sooid _Get(long s)
   {
      if(0 == s) return Sooid.Empty;

      lock(_lock)
      {
         if(_l2s != null)
         {
            try
            {
               Sooid sooid;
               if(_l2s.TryGetValue(s, out sooid))
               {
                  return sooid;
               }
            }
            catch(KeyNotFoundException)
            {
               throw new KeyNotFoundException(String.Format("sooid not found: {0}", s));
            }
         }
      }

      byte[] from = BitConverter.GetBytes((ulong)s);
      byte[] to;
      if(_ks.TryGetValue(from, out to))
      {
         Sooid sooid = new Sooid(to);
         lock(_lock)
         {
            if(_l2s != null)
            {
               _l2s[s] = sooid;
               _s2l[sooid] = s;
            }
         }
         return sooid;
      }
      else
      {
         throw new KeyNotFoundException(String.Format("sooid not found: {0}", s));
      }
   }

   /// <summary>
   /// Keeps only mappings the vacuum pass visited, matched by either the long or the Sooid, and
   /// copies every next_ counter so allocation continues from the same counters. A null ks_to only
   /// counts entries. The returned map holds the kept entries.
   /// </summary>
   public static Dictionary<long, Sooid> Vacuum(VacuumOperation op, KeySpace ks_from, KeySpace ks_to)
   {
      var ignore = new Dictionary<long, Sooid>();

      var sw = Stopwatch.StartNew();
      int totalCount = 0;

      byte[] nextPrefix = Encoding.UTF8.GetBytes("next_");
      foreach(KeyValuePair<byte[], ByteBuffer> kv in ks_from)
      {
         try
         {
            if(8 == kv.Key.Length && 0 == kv.Key[7])
            {
               long l = (long)BitConverter.ToUInt64(kv.Key, 0);
               Sooid s = new Sooid(kv.Value.Data, 0, kv.Value.Length);
               if(op.DidVisitTinySooid(l) || op.DidVisitSooid(s))
               {
                  ignore[l] = s;
               }
               // Counts reverse entries only, the same set that Preload reads.
               ++totalCount;
            }

            // A byte-wise prefix test for next_ keys, which are copied unchanged.
            bool match = kv.Key.Length >= nextPrefix.Length;
            for(int i = 0; match && i < nextPrefix.Length; ++i)
            {
               if(nextPrefix[i] != kv.Key[i]) match = false;
            }
            if(match && null != ks_to) ks_to.Put(kv.Key, kv.Value);
         }
         finally
         {
            kv.Value.Release();
         }
      }

      // Forward entries of ks_from are never copied as they are. Both directions are rebuilt here
      // from the kept reverse entries.
      foreach(KeyValuePair<long, Sooid> kv in ignore)
      {
         if(null != ks_to)
         {
            ks_to.Put(BitConverter.GetBytes(kv.Key), kv.Value.ToByteArray());
            ks_to.Put(kv.Value.ToByteArray(), BitConverter.GetBytes(kv.Key));
         }
      }

      if(null != ks_to)
      {
         VacuumOperation.Log.WriteInfo($"vacuumed tinysooid db in {sw.ElapsedMilliseconds}ms, keeping {ignore.Count} / {totalCount} entries");
      }
      else
      {
         VacuumOperation.Log.WriteInfo($"validated tinysooid db in {sw.ElapsedMilliseconds}ms, visited {totalCount} entries");
      }

      return ignore;
   }

   public void TrimExcessIfNeeded()
   {
      lock(_lock)
      {
         _l2s?.TrimExcessIfNeeded();
         _s2l?.TrimExcessIfNeeded();
      }
   }

   private readonly Database _db;
   private readonly IKeySpace _ks;
   private Dictionary<long, Sooid> _l2s;
   private Dictionary<Sooid, long> _s2l;
}

public static class TinySooid
{
   public static TinySooidDb GlobalDb { get; set; }

   /// <summary>
   /// Select is deferred, so each enumeration of the result repeats the lookups. It also allocates
   /// values for unknown Sooids.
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

   public static Sooid? TryGet(long s)
   {
      return GlobalDb.TryGet(s);
   }

   public static Sooid? TryGet(long? s)
   {
      return s.HasValue ? GlobalDb.TryGet(s.Value) : (Sooid?)null;
   }

   public static Sooid? TryGetNonEmpty(long s)
   {
      return GlobalDb.TryGetNonEmpty(s);
   }

   public static Sooid? TryGetNonEmpty(long? s)
   {
      return s.HasValue ? GlobalDb.TryGetNonEmpty(s.Value) : (Sooid?)null;
   }

   public static long Get(Sooid s)
   {
      return GlobalDb.Get(s);
   }

   public static Sooid Get(long s)
   {
      return GlobalDb.Get(s);
   }

   /// <summary>
   /// Null maps to null. A present value behaves as in the non-nullable overload, including
   /// throwing when it is unknown.
   /// </summary>
   public static Sooid? Get(long? s)
   {
      return s.HasValue ? GlobalDb.Get(s.Value) : (Sooid?)null;
   }

   public static long? Get(Sooid? s)
   {
      return s.HasValue ? GlobalDb.Get(s.Value) : (long?)null;
   }

   /// <summary>
   /// Reverses the packing in _Get: the low 8 bits are the type byte.
   /// </summary>
   public static byte GetType(long s)
   {
      return (byte)(s & 0xFF);
   }

   public static void TrimExcessIfNeeded()
   {
      GlobalDb.TrimExcessIfNeeded();
   }
}
}
