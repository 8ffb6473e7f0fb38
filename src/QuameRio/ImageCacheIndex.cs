/*
 * Keeps the index for an on-disk image cache in a key-value database. It holds records keyed by
 * URL for files under a data directory, small inline blobs stored in the database itself, a
 * last-used index, and a stored running byte total. Each mutating method takes the shared lock and
 * commits its changes in one write batch, so an entry, its last-used key and the stored total
 * change together. Opening validates or recomputes the total, and a corrupt database or a gated
 * error wipes everything through Reset. EnsureCapacity evicts the oldest entries until a requested
 * length fits under the limit.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Base;
using Zendazo.Runtime;
using BinaryHelper = Zalsabex.Broker.Remoting.RemotingUtils;

namespace QuameRio
{
    public sealed class ImageCacheIndex : IDisposable
    {
        /// <summary>
        /// The app's image cache, set by Initialize at startup; null until then.
        /// </summary>
        public static ImageCacheIndex Instance { get; private set; }

        /// <summary>
        /// Construction may wipe the whole cache if the database throws while opening.
        /// </summary>
        public static void Initialize(string path, int size_mb)
        {
            Instance = new ImageCacheIndex(path, size_mb);
        }

        /// <summary>
        /// Cached image files live here, nested two levels deep by GetPath.
        /// </summary>
        readonly string _dir;
        /// <summary>
        /// Scratch directory, emptied and recreated on every Initialize.
        /// </summary>
        readonly string _tmp;
        /// <summary>
        /// The database is a directory, which is why Reset deletes it recursively.
        /// </summary>
        readonly string _dbpath;
        readonly long _cachesize;
        /// <summary>
        /// Guards _db and _consumedsize, and is exposed as SyncRoot so callers can hold it across
        /// several calls.
        /// </summary>
        readonly object _lock = new object();

        LevelDb.Database _db;
        /// <summary>
        /// Sum of image record sizes plus the full length of inline values, 8-byte header included;
        /// it is persisted under SizeKey in the same batch as every change that alters it.
        /// </summary>
        long _consumedsize;

        const int CacheClearIntervalMs = 5 * 60 * 1000;

        /// <summary>
        /// Consulted in ev_db_error to decide whether a database error should trigger a rebuild.
        /// </summary>
        readonly LevelDb.RebuildGate _rebuildgate = new LevelDb.RebuildGate(
            "imagespec",
            CacheClearIntervalMs,
            true,
            "New entries are not cached until the disk is fixed and Zalsabex restarts");

        static readonly byte[] SizeKey = new byte[] { SIZE_KEY };
        /// <summary>
        /// Each key starts with one of these bytes: 1 for an image record by URL, 2 for a last-used
        /// index entry, 3 for an inline blob, 4 for the single stored total.
        /// </summary>
        const byte URL_KEY = 1, LASTUSED_KEY = 2, INLINE_KEY = 3, SIZE_KEY = 4;
        /// <summary>
        /// Inline values begin with their last-used time as 8 big-endian bytes of ticks.
        /// </summary>
        const int InlineHeaderLength = 8;

        public ImageCacheIndex(string path, int size_mb)
        {
            // The 1024L factors keep the math in long; 4096 MB is 4,294,967,296 bytes, beyond int
            // range.
            _cachesize = size_mb * 1024L * 1024L;
            _dir = Path.Combine(path, "data");
            _tmp = Path.Combine(path, "tmp");
            _dbpath = Path.Combine(path, "index.db");

            // Only database exceptions trigger the wipe; directory errors from Initialize
            // propagate to the caller.
            try
            {
                this.Initialize();
                this._db.Error += this.ev_db_error;
            }
            catch (LevelDb.Exception ex)
            {
                Log.WriteException("zendazo/imagecache", ex);
                this.Reset();
            }
        }

        void Reset()
        {
            lock (_lock)
            {
                Log.WriteWarning("[zendazo/imagecache] clearing cache due to corruption");

                // The open handle is released first so the database files can be deleted.
                if (_db != null)
                {
                    // The field is cleared before Dispose, and Dispose errors are ignored, so the
                    // reset continues regardless.
                    var dispose = _db;
                    _db = null;
                    try { dispose.Dispose(); } catch { }
                }

                // Failed deletes are ignored; Initialize recreates the directories it needs.
                try { Directory.Delete(_dir, true); } catch { }
                try { Directory.Delete(_tmp, true); } catch { }
                try { Directory.Delete(_dbpath, true); } catch { }

                // Initialize takes the same lock again, which is fine because Monitor locks are
                // reentrant.
                this.Initialize();
                this._db.Error += this.ev_db_error;
            }
        }

        void Initialize()
        {
            lock (_lock)
            {
                var info = new DirectoryInfo(_dir);
                if (!info.Exists)
                {
                    info.Create();
                }

                info = new DirectoryInfo(_tmp);
                // Leftover temp files from an earlier run are discarded; if deletion fails, Create
                // on the existing directory does nothing.
                if (info.Exists)
                {
                    try
                    {
                        Directory.Delete(_tmp, true);
                    }
                    catch { }
                }

                info.Create();

                // Any previous handle on the same path is closed before reopening.
                if (_db != null)
                {
                    var dispose = _db;
                    _db = null;
                    dispose.Dispose();
                }

                _db = new LevelDb.Database(_dbpath);

                ByteBuffer value;
                // A missing key leaves value null, which falls through to the walk below.
                _db.TryGetValue(SizeKey, out value);

                try
                {
                    // Only an exact 8-byte value is trusted; anything else is recomputed by
                    // walking all records and then stored.
                    if (value != null && value.Length == 8)
                    {
                        _consumedsize = BinaryPrimitives.ReadInt64BigEndian(value.Data.AsSpan(0, 8));
                    }
                    else
                    {
                        _consumedsize = WalkConsumedSize();

                        using var wb = new LevelDb.WriteBatch();
                        PutConsumedSize(wb);

                        _db.Write(wb);
                    }
                }
                finally
                {
                    // Released in finally so the buffer is returned even if the walk or write
                    // throws.
                    value?.Release();
                }

                Log.WriteTrace("[zendazo/imagecache] opened {0}, current: {1}mb / {2}mb",
                    _dbpath, _consumedsize / (1024L * 1024L), _cachesize / (1024L * 1024L));
            }
        }

        internal long ConsumedSize
        {
            get { lock (_lock) { return _consumedsize; } }
        }

        // Walks every record, to rebuild the running total for older caches.
        // The total is maintained as entries are added and removed.
        internal long WalkConsumedSize()
        {
            lock (_lock)
            {
                long total = 0;

                // Image records contribute their stored size field, not their record length.
                foreach (var kv in _db.LoadPrefixedBy(new byte[] { URL_KEY }, 0))
                {
                    total += ReadImageSize(kv.Value);
                    kv.Value.Release();
                }

                foreach (var kv in _db.LoadPrefixedBy(new byte[] { INLINE_KEY }, 0))
                {
                    // Inline values count their full stored length, matching what PutInline adds.
                    total += kv.Value.Length;
                    kv.Value.Release();
                }

                return total;
            }
        }

        void PutConsumedSize(LevelDb.WriteBatch wb)
        {
            var sizebytes = new byte[8];
            // Big-endian to match the ReadInt64BigEndian in Initialize.
            BinaryPrimitives.WriteInt64BigEndian(sizebytes, _consumedsize);
            wb.Put(SizeKey, sizebytes);
        }

        // ImageInfo.Size is the first field.
        static long ReadImageSize(ByteBuffer record)
        {
            var offset = 0;
            // The size is the first long in the record, read through the remoting helper at offset
            // 0.
            return BinaryHelper.ReadLong(record.Data, ref offset);
        }

        // Size and Key, in that order -- this is the disk cleanup path.
        static string ReadImageFileKey(ByteBuffer record)
        {
            var offset = 0;
            // The size is read and discarded only to advance the offset to the file key string.
            BinaryHelper.ReadLong(record.Data, ref offset);
            return BinaryHelper.ReadString(record.Data, ref offset);
        }

        byte[] MakeLastUsedKey(long lastused, string url)
        {
            // Layout is prefix 2, 8 big-endian tick bytes, then the UTF-8 URL; "ab" gives 11
            // bytes. Big-endian makes byte-wise key order follow numeric order for non-negative
            // ticks, so entries sort oldest first.
            var buf = new byte[Encoding.UTF8.GetByteCount(url) + 9];
            buf[0] = LASTUSED_KEY;
            BinaryPrimitives.WriteInt64BigEndian(buf.AsSpan(1, 8), lastused);
            Encoding.UTF8.GetBytes(url, 0, url.Length, buf, 9);
            return buf;
        }

        static byte[] MakePrefixedKey(byte prefix, string url)
        {
            var buf = new byte[Encoding.UTF8.GetByteCount(url) + 1];
            buf[0] = prefix;
            Encoding.UTF8.GetBytes(url, 0, url.Length, buf, 1);
            return buf;
        }

        byte[] MakeUrlKey(string url) => MakePrefixedKey(URL_KEY, url);
        byte[] MakeInlineKey(string url) => MakePrefixedKey(INLINE_KEY, url);

        /// <summary>
        /// Passing old removes the previous size and last-used key of the same URL; without it the
        /// replaced size stays counted and a stale index entry remains. Example: total 1000, old
        /// size 300, new size 500 gives 1200.
        /// </summary>
        public void WriteImageRecord(
            string url,
            ByteBuffer record,
            long size,
            long lastused,
            (long Size, long LastUsed)? old)
        {
            lock (_lock)
            {
                using var wb = new LevelDb.WriteBatch();

                if (old != null)
                {
                    _consumedsize -= old.Value.Size;
                    wb.Delete(this.MakeLastUsedKey(old.Value.LastUsed, url));
                }

                _consumedsize += size;
                // All index information is in the key, so the value is empty.
                wb.Put(this.MakeLastUsedKey(lastused, url), new byte[0]);
                wb.Put(this.MakeUrlKey(url), record);
                PutConsumedSize(wb);

                _db.Write(wb);
            }
        }

        /// <summary>
        /// The total drops by size whether or not the file delete succeeds.
        /// </summary>
        public void DeleteImageRecord(
            string url,
            long size,
            long lastused,
            string filekey)
        {
            lock (_lock)
            {
                _consumedsize -= size;

                try
                {
                    // Delete errors, including Substring errors in GetPath for keys shorter than 4
                    // characters, are swallowed.
                    File.Delete(GetPath(filekey));
                }
                catch { }

                using var wb = new LevelDb.WriteBatch();
                wb.Delete(this.MakeLastUsedKey(lastused, url));
                wb.Delete(this.MakeUrlKey(url));
                PutConsumedSize(wb);

                _db.Write(wb);
            }
        }

        /// <summary>
        /// The stored value is the timestamp header plus data, so 100 data bytes add 108 to the
        /// total.
        /// </summary>
        public void PutInline(string key, ReadOnlySpan<byte> data)
        {
            lock (_lock)
            {
                var dbkey = this.MakeInlineKey(key);
                var value = new byte[InlineHeaderLength + data.Length];
                var now = DateTime.UtcNow.Ticks;
                BinaryPrimitives.WriteInt64BigEndian(value, now);
                data.CopyTo(value.AsSpan(InlineHeaderLength));

                using var wb = new LevelDb.WriteBatch();

                ByteBuffer old;
                // On overwrite, the old length is subtracted and its index key is rebuilt from the
                // timestamp in its header.
                if (_db.TryGetValue(dbkey, out old))
                {
                    try
                    {
                        _consumedsize -= old.Length;
                        wb.Delete(this.MakeLastUsedKey(ReadInlineLastUsed(old), key));
                    }
                    finally
                    {
                        old.Release();
                    }
                }

                _consumedsize += value.Length;
                wb.Put(this.MakeLastUsedKey(now, key), new byte[0]);
                wb.Put(dbkey, value);
                PutConsumedSize(wb);

                _db.Write(wb);
            }
        }

        /// <summary>
        /// Returns a copy of the payload without its header, or null if the key is absent or the
        /// value is shorter than 8 bytes.
        /// </summary>
        public byte[] GetInline(string key)
        {
            lock (_lock)
            {
                ByteBuffer value;
                if (!_db.TryGetValue(this.MakeInlineKey(key), out value))
                    return null;

                try
                {
                    if (value.Length < InlineHeaderLength)
                        return null;

                    // Copied with ToArray because the buffer is released in the finally block.
                    return value.Data.AsSpan(InlineHeaderLength, value.Length - InlineHeaderLength).ToArray();
                }
                finally
                {
                    value.Release();
                }
            }
        }

        /// <summary>
        /// Updates the timestamp in both the header and the index; the length is unchanged, so the
        /// total is not rewritten.
        /// </summary>
        public void TouchInline(string key)
        {
            lock (_lock)
            {
                var dbkey = this.MakeInlineKey(key);

                ByteBuffer current;
                if (!_db.TryGetValue(dbkey, out current))
                    return;

                byte[] value;
                long oldLastUsed;
                try
                {
                    if (current.Length < InlineHeaderLength)
                        return;

                    value = current.Data.AsSpan(0, current.Length).ToArray();
                    oldLastUsed = ReadInlineLastUsed(current);
                }
                finally
                {
                    current.Release();
                }

                var now = DateTime.UtcNow.Ticks;

                using var wb = new LevelDb.WriteBatch();
                wb.Delete(this.MakeLastUsedKey(oldLastUsed, key));
                BinaryPrimitives.WriteInt64BigEndian(value.AsSpan(0, 8), now);
                wb.Put(this.MakeLastUsedKey(now, key), new byte[0]);
                wb.Put(dbkey, value);

                _db.Write(wb);
            }
        }

        static long ReadInlineLastUsed(ByteBuffer value)
        {
            return BinaryPrimitives.ReadInt64BigEndian(value.Data.AsSpan(0, 8));
        }

        public object SyncRoot => _lock;
        public string TempDirectory => _tmp;

        /// <summary>
        /// The buffer is handed to the caller unreleased, unlike the other reads here, which
        /// release theirs.
        /// </summary>
        public bool TryGetImageRecord(string url, out ByteBuffer record)
        {
            lock (_lock)
            {
                return _db.TryGetValue(this.MakeUrlKey(url), out record);
            }
        }

        /// <summary>
        /// Moves the index entry from oldlastused to lastused and rewrites the record; the total is
        /// not touched.
        /// </summary>
        public void TouchImageRecord(
            string url,
            long oldlastused,
            long lastused,
            ByteBuffer record)
        {
            lock (_lock)
            {
                using var wb = new LevelDb.WriteBatch();
                wb.Delete(this.MakeLastUsedKey(oldlastused, url));
                wb.Put(this.MakeLastUsedKey(lastused, url), new byte[0]);
                wb.Put(this.MakeUrlKey(url), record);
                _db.Write(wb);
            }
        }

        /// <summary>
        /// Example: key "a1b2c3" maps to data/a1/b2/a1b2c3.
        /// </summary>
        public string GetPath(string key)
        {
            // Two sets of 2 allow faster filesystem operations through directory size.
            return Path.Combine(Path.Combine(Path.Combine(_dir, key.Substring(0, 2)), key.Substring(2, 2)), key);
        }

        /// <summary>
        /// The test is strictly below the limit. With limit 100, consumed 90 and len 15, the method
        /// evicts until consumed is at most 84.
        /// </summary>
        internal void EnsureCapacity(long len)
        {
            lock (_lock)
            {
                if (_consumedsize + len < _cachesize)
                    return;

                // Index keys are walked in key order; each URL is tried as an image record first,
                // then as an inline blob.
                foreach (var kv in _db.LoadPrefixedBy(new byte[] { LASTUSED_KEY }, 0))
                {
                    if (_consumedsize + len < _cachesize)
                        return;

                    kv.Value.Release();

                    // The URL follows the 1-byte prefix and the 8-byte timestamp.
                    var url = Encoding.UTF8.GetString(kv.Key, 9, kv.Key.Length - 9);

                    using var wb = new LevelDb.WriteBatch();

                    ByteBuffer record;
                    if (_db.TryGetValue(this.MakeUrlKey(url), out record))
                    {
                        _consumedsize -= ReadImageSize(record);

                        try
                        {
                            File.Delete(this.GetPath(ReadImageFileKey(record)));
                        }
                        catch { }

                        record.Release();
                        wb.Delete(this.MakeUrlKey(url));
                    }
                    else
                    {
                        ByteBuffer inline;
                        if (_db.TryGetValue(this.MakeInlineKey(url), out inline))
                        {
                            _consumedsize -= inline.Length;
                            inline.Release();
                            wb.Delete(this.MakeInlineKey(url));
                        }
                    }

                    // The index key is removed even when neither record exists. Each eviction
                    // commits its own batch, so progress survives a later failure.
                    wb.Delete(kv.Key);
                    PutConsumedSize(wb);

                    _db.Write(wb);
                }
            }
        }

        void ev_db_error(LevelDb.Database db, System.Exception e)
        {
            // The gate receives both the database that raised the error and the currently held
            // handle.
            var response = this._rebuildgate.Decide(db, this._db, e);
            if (response == LevelDb.FaultResponse.Rebuild)
            {
                try
                {
                    this._db.Dispose();
                    this.Reset();
                }
                catch (System.Exception ex)
                {
                    Log.WriteError("[imagespec] could not clear the cache: " + ex.Message +
                                   " -- the cache is unusable until restart");
                }
            }
        }

        public void Dispose()
        {
            _db.Dispose();
        }
    }
}
