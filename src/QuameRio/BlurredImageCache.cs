/*
 * Keeps blurred versions of images on disk, keyed by the source image plus blur radius and pass
 * count, with a LevelDb index and a small in-memory map in front. Put writes the blurred image to
 * a randomly named file, then commits two index records in one batch: the image metadata under a
 * 0x01-prefixed key and a 0x02-prefixed last-used record that holds the image key. TryGet checks
 * the memory map, then the index, and rewrites the last-used record on a hit. When the summed file
 * sizes pass the limit, EnsureCapacity drops a quarter of the entries, taken in last-used key
 * order. Index errors can lead to a full wipe and rebuild.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Linq;
using Zendazo;
using LevelDb;
using Meltelio;
using Base;

namespace QuameRio
{
    public sealed class BlurredImageCache : IDisposable
    {
        /// <summary>
        /// Null until Initialize runs.
        /// </summary>
        public static BlurredImageCache Instance { get; private set; }
        /// <summary>
        /// Deletes the directories at path and path + "_1", then opens the cache at path + "_2";
        /// for "/c/blur" it removes "/c/blur" and "/c/blur_1" and uses "/c/blur_2". Deletion errors
        /// are swallowed so startup goes on.
        /// </summary>
        public static void Initialize(string path, int size_mb)
        {
            // Best-effort cleanup of caches left behind by older formats.
            foreach (string suffix in new[] { "", "_1" })
            {
                try
                {
                    string stale = path + suffix;
                    if (Directory.Exists(stale))
                    {
                        Log.WriteInfo("[broo/blurredimagecache] deleting old-format imageblur cache at " + stale);
                        Directory.Delete(stale, true);
                    }
                }
                catch { }
            }

            Instance = new BlurredImageCache(path + "_2", size_mb);
        }

        // This isn't really an in-memory object of any kind,
        // but it keeps a smallish cache of dictionary entries to make accessing the image cache slightly cheaper
        readonly Dictionary<string, ImageSpec> _cache = new Dictionary<string, ImageSpec>();
        /// <summary>
        /// Guards _cache, _db and _consumedsize; Put calls EnsureCapacity while holding it, which
        /// works because C# lock is reentrant for the same thread.
        /// </summary>
        readonly Object _lock = new Object();

        private readonly string _dir;
        private readonly string _dbpath;
        private readonly long _cachesize;
        private Database _db;
        /// <summary>
        /// Running byte total of all indexed files, recounted from the index by InitializeInternal
        /// and adjusted by Put and EnsureCapacity.
        /// </summary>
        private long _consumedsize;

        /// <summary>
        /// Prefix bytes that split the index into two key spaces: image metadata records and
        /// last-used records.
        /// </summary>
        byte IMAGE_KEY = 0x01;
        byte LASTUSED_KEY = 0x02;

        /// <summary>
        /// 300000 ms is five minutes, passed to the rebuild gate as its interval.
        /// </summary>
        const int CacheClearIntervalMs = 300000;
        readonly RebuildGate _rebuildgate = new RebuildGate("blurredimagecache", CacheClearIntervalMs, true,
                                                            "New entries are not cached until the disk is fixed and Zalsabex restarts");

        public BlurredImageCache(string basePath, int size_mb)
        {
            // Multiplying by long literals keeps the math in 64 bits; 4096 MB gives 4294967296
            // bytes, beyond int range.
            _cachesize = size_mb * 1024L * 1024L;
            _dir = Path.Combine(basePath, "data");
            _dbpath = Path.Combine(basePath, "index.db");
            // If opening the index throws, the cache wipes its files and index and opens fresh;
            // the error handler is attached only once a database exists.
            try
            {
                InitializeInternal();
                _db.Error += ev_db_error;
            }
            catch (LevelDb.Exception e)
            {
                Log.WriteException("broo/blurredimagecache", e);
                Reset();
            }
        }

        private string GetPath(string fileKey)
        {
            // Spreads files over two directory levels from the first four characters, so key
            // "ab12cd…" lands in data/ab/12/ab12cd…; GenerateFileKey keys are always long enough.
            return Path.Combine(Path.Combine(Path.Combine(_dir, fileKey.Substring(0,2)), fileKey.Substring(2,2)), fileKey);
        }

        private string GenerateFileKey()
        {
            // 32 hex digits without hyphens, so each write gets a new file name and never
            // overwrites an older entry's file.
            return Guid.NewGuid().ToString("n");
        }
        private void Reset()
        {
            lock (_lock)
            {
                Log.WriteWarning("[broo/blurredimagecache] clearing cache due to corruption");
                // Deletion errors are ignored; InitializeInternal then recreates the data
                // directory and opens the index.
                try { Directory.Delete(_dir, true); }
                catch { }
                try { Directory.Delete(_dbpath, true); }
                catch { }
                InitializeInternal();
                _db.Error += ev_db_error;
            }
        }

        private void InitializeInternal()
        {
            lock (_lock)
            {
                var dirinfo = new DirectoryInfo(_dir);
                if (!dirinfo.Exists) { dirinfo.Create(); }
                // _db is cleared before the old handle is disposed, so it never refers to a
                // disposed database while the new one opens.
                if (_db != null) { var tmp = _db; _db = null; tmp.Dispose(); }
                _db = new Database(_dbpath);
                _consumedsize = 0;
                int initialcount = 0;
                // Only image records carry a size; last-used records are not counted.
                foreach (var kv in _db.LoadPrefixedBy(new byte[] { IMAGE_KEY }))
                {
                    var entry = new CachedImage(kv.Value);
                    long entrysize=entry.Size;
                    _consumedsize += entrysize;
                    initialcount += 1;
                }
                Log.WriteTrace("[broo/blurredimagecache] loaded {0} entries from {1}, current: {2}mb / {3}mb", initialcount, _dbpath, _consumedsize/(1024*1024), _cachesize/(1024*1024));
            }
        }

        private byte[] MakeDatabaseImageKey(string imageKey)
        {
            // One prefix byte plus the UTF-8 bytes, so "abc" becomes [0x01, 'a', 'b', 'c'].
            var key = new byte[Encoding.UTF8.GetByteCount(imageKey) + 1];
            key[0] = IMAGE_KEY;
            Encoding.UTF8.GetBytes(imageKey, 0, imageKey.Length, key, 1);
            return key;
        }

        private byte[] MakeLastUsedKey(long lastused)
        {
            // Big-endian order makes byte order match numeric order for non-negative ticks; ticks
            // 0x0102 give [0x02, 0, 0, 0, 0, 0, 0, 0x01, 0x02].
            byte[] key = new byte[]
            {
                LASTUSED_KEY,
                (byte)((lastused >> 56)&0xff),
                (byte)((lastused >> 48)&0xff),
                (byte)((lastused >> 40)&0xff),
                (byte)((lastused >> 32)&0xff),
                (byte)((lastused >> 24)&0xff),
                (byte)((lastused >> 16)&0xff),
                (byte)((lastused >> 8)&0xff),
                (byte)((lastused >> 0)&0xff)
            };
            return key;
        }


        private void EnsureCapacity()
        {
            lock (_lock)
            {
                // Nothing is evicted while the total is at or below the limit.
                if (_consumedsize <= _cachesize)
                {
                    return;
                }
                var items = new List<(byte[] lastusedkey, string imagekey, CachedImage cachedimage)>();
                long consumed = 0;
                // Collects each last-used record whose image record still exists; a last-used
                // record whose image record is gone is skipped here.
                foreach (var kv in _db.LoadPrefixedBy(new byte[] { LASTUSED_KEY }))
                {
                    var imagekey = Encoding.UTF8.GetString(kv.Value.Data, 0, kv.Value.Length);
                    ByteBuffer value;
                    if (_db.TryGetValue(MakeDatabaseImageKey(imagekey), out value))
                    {
                        var cachedimage = new CachedImage(value);
                        items.Add((kv.Key,imagekey,cachedimage));
                        consumed += cachedimage.Size;
                    }
                }
                if (items.Count == 0)
                {
                    return;
                }
                // Removes a quarter of the entries, at least one: 10 entries remove 2, 3 entries
                // remove 1. One pass can leave the total above the limit; the next Put calls this
                // again.
                var removecount = Math.Max(1, items.Count/4);
                var batch = new WriteBatch();
                long cleared = 0;
                for (int i = 0; i < removecount && i < items.Count; ++i)
                {
                    var (key, imagekey, cachedimage) = items[i];
                    cleared += cachedimage.Size;
                    // File deletion is best-effort; the index records are removed either way.
                    try { File.Delete(GetPath(cachedimage.Key)); }
                    catch { }
                    var imagedbkey = MakeDatabaseImageKey(imagekey);
                    batch.Delete(imagedbkey);
                    batch.Delete(key);
                    // The map key is the prefixed key decoded as UTF-8, the same form Put and
                    // TryGet use for key_str.
                    _cache.Remove(Encoding.UTF8.GetString(imagedbkey, 0, imagedbkey.Length));
                }
                // All deletions commit in one batch, and the running total drops only after that
                // write.
                _db.Write(batch);
                _consumedsize -= cleared;
                Log.WriteTrace("[broo/blurredimagecache] removed {0} items ({1:F1}MB) in batch cleanup, remaining: {2:F1}MB / {3:F1}MB", removecount, cleared/(1024.0*1024.0), _consumedsize/(1024.0*1024.0), _cachesize/(1024.0*1024.0));
            }
        }

        /// <summary>
        /// Builds the lookup key from radius, count and the source; radius 8, count 2 and URI "x"
        /// give "8:2:x[texture_size=…]". A bitmap is keyed by a SHA-256 of its pixel buffer, so
        /// equal pixels and dimensions share an entry.
        /// </summary>
        public string MakeKey(ImageSpec orig, int blurradius, int count)
        {
            switch (orig)
            {
                case UriImageSpec usi:
                    return $"{blurradius}:{count}:{usi.Uri}[texture_size={usi.DesiredTextureSize}]";
                case FileImageSpec f:
                    return $"{blurradius}:{count}:{f.Path}[texture_size={f.DesiredTextureSize}]";
                case BitmapImageSpec bitmapImageSpec:
                {
                    var bitmap = bitmapImageSpec.Bitmap;
                    using var memoryStream = bitmap.Buffer.GetStream();
                    var pixelHash = Convert.ToHexStringLower(SHA256.HashData(memoryStream));
                    return $"{blurradius}:{count}:bmp:{bitmap.Width}x{bitmap.Height}x{bitmap.Channels}:{pixelHash}";
                }
                default:
                    Log.WriteWarning("Unsupported image spec type: {0}", orig.GetType());
                    // Such keys are only as stable as that type's GetHashCode.
                    return $"{blurradius}:{count}:{orig.GetHashCode()}";
            }
        }

        public void Put(ImageSpec orig, int blurradius, int blurcount, ImageSpec blurred)
        {
            var key = MakeKey(orig, blurradius, blurcount);
            var key_bytes = MakeDatabaseImageKey(key);
            // key_str keeps the prefix byte, matching the form EnsureCapacity removes from the
            // map.
            var key_str = Encoding.UTF8.GetString(key_bytes, 0, key_bytes.Length);

            // Cache locally in case the later push to disk fails
            // this is basically just to reduce disk reads on the cache
            var cachekey = GenerateFileKey();
            var cachepath = GetPath(cachekey);
            // The two-level directory may not exist yet for a new file key.
            Directory.CreateDirectory(Path.GetDirectoryName(cachepath));
            long size = 0;
            try
            {
                using var file = File.Open(cachepath, FileMode.Create, FileAccess.ReadWrite);
                // Write directly to the cache file instead of using intermediate memory buffer
                if (blurred is BitmapImageSpec bisb)
                {
                    // The bitmap is saved straight into the file, and the object Save returns is
                    // disposed at once.
                    bisb.Bitmap.Save(file).Dispose();
                }
                else
                {
                    using var blurredStream = blurred.GetImageStream();
                    if(blurredStream == null)
                        throw new System.Exception("null stream for blurred image");
                    blurredStream.CopyTo(file);
                }
                file.Flush();
                // Size is read after the flush; this is what counts toward the limit.
                size = file.Length;
            }
            catch (System.Exception e)
            {
                Log.WriteWarning("[broo/blurredimagecache] failed to persist blurred image: {0}", e.Message);
                try { File.Delete(cachepath); }
                catch { }
                // On a write failure the image is kept only in memory, with no index record, so it
                // is lost when the process ends.
                lock (_lock) { _cache[key_str] = blurred; }
                return;
            }

            lock (_lock)
            {
                // Store the metadata as well as the cached image so we know maxsize when we re-load it (which might be later than we are expecting)
                ByteBuffer outdata;
                CachedImage old_image=null;
                var exists = false;
                // When the key already exists, its old size is subtracted, its last-used record is
                // deleted in the same batch, and its file is deleted after commit.
                if (_db.TryGetValue(key_bytes, out outdata))
                {
                    old_image = new CachedImage(outdata);
                    exists = true;
                }
                if (exists)
                {
                    _consumedsize -= old_image.Size;
                }
                _consumedsize += size;

                var newlastused = DateTime.UtcNow.Ticks;

                var image = new CachedImage()
                {
                    Size = size,
                    Key = cachekey,
                    ETag = null,
                    Expiration = null,
                    OriginalWidth = blurred.OriginalWidth,
                    OriginalHeight = blurred.OriginalHeight,
                    LastUsed = newlastused,
                    OriginalFeatures = blurred.OriginalFeatures,
                };

                var batch = new WriteBatch();
                if (exists)
                {
                    // Delete original last used item
                    batch.Delete(MakeLastUsedKey(old_image.LastUsed));
                }
                // Put new representation
                batch.Put(MakeLastUsedKey(image.LastUsed), Encoding.UTF8.GetBytes(key));
                // Both records go in one batch, so this write never leaves one without the other.
                batch.Put(key_bytes, image.ToByteBuffer());

                _db.Write(batch);

                // Runs after the commit, so the new entry's size is already in the total.
                EnsureCapacity();

                // Expunge residual cache file iff the metadata is safely committed
                if (exists)
                {
                    // The old file goes only after the index points at the new one, so a crash
                    // here leaves a stray file rather than a missing one.
                    try { File.Delete(GetPath(old_image.Key)); } catch { }
                }
                _cache[key_str] = blurred;
            }
        }

        private FileImageSpec _GetImageSpecFromCached(CachedImage meta)
        {
            // The larger side is the requested size; 800 wide with no height gives 800, and no
            // dimensions give 512.
            int size = Math.Max ( meta.OriginalWidth ?? 512, meta.OriginalHeight ?? 512);
            var imagespec = new FileImageSpec(GetPath(meta.Key), size)
                {
                    OriginalWidth = meta.OriginalWidth,
                    OriginalHeight = meta.OriginalHeight,
                    OriginalFeatures = meta.OriginalFeatures
                };

            return imagespec;
        }

        public bool TryGet(ImageSpec orig, int blurradius, int blurcount, out ImageSpec blurred)
        {
            var key = MakeKey(orig, blurradius, blurcount);
            var key_bytes = MakeDatabaseImageKey(key);
            var key_str = Encoding.UTF8.GetString(key_bytes, 0, key_bytes.Length);
            lock (_lock)
            {
                // A memory hit returns what was stored, which may be the original blurred spec
                // rather than a file spec.
                if (_cache.TryGetValue(key_str, out blurred))
                {
                    return true;
                }

                ByteBuffer dbdata;

                if (_db is not null && _db.TryGetValue(key_bytes, out dbdata))
                {
                    var metadata = new CachedImage(dbdata);

                    // Remove old representation and put new one
                    var batch = new WriteBatch();
                    // Deletes the old last-used record and writes one with the current ticks, plus
                    // metadata with the new LastUsed, in one batch, so a read counts as a use for
                    // eviction.
                    batch.Delete(MakeLastUsedKey(metadata.LastUsed));
                    var newLastUsed = metadata.LastUsed = DateTime.UtcNow.Ticks;
                    batch.Put(MakeLastUsedKey(newLastUsed), Encoding.UTF8.GetBytes(key));
                    batch.Put(key_bytes, metadata.ToByteBuffer());
                    _db.Write(batch);

                    // The returned spec points at the stored file; its existence is not checked
                    // here.
                    blurred = _GetImageSpecFromCached(metadata);
                    _cache[key_str] = blurred;
                    return true;
                }
            }
            blurred = null;
            return false;
        }

        public void Dispose()
        {
            lock (_lock)
            {
                _cache.Clear();
                try
                {
                    // Disposal errors are swallowed; Instance still refers to this object
                    // afterward.
                    _db?.Dispose();
                }
                catch { }
            }
        }

        private void ev_db_error(Database db, System.Exception e)
        {
            // Only a Rebuild answer from the gate wipes and reopens the cache; other answers leave
            // it as is.
            if (_rebuildgate.Decide(db, _db, e) == FaultResponse.Rebuild)
            {
                try
                {
                    _db.Dispose();
                    Reset();
                }
                catch (System.Exception innerex)
                {
                    // If the rebuild itself fails, the error is logged and the cache stays in that
                    // state.
                    Log.WriteError("[blurredimagecache] could not clear the cache: " + innerex.Message + " -- the cache is unusable until restart");
                }
            }
        }
    }
}
