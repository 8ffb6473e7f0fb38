/*
 * Stores image records in one keyspace under one-byte key prefixes: MessagePack records by id, an
 * index from source URI to id, and a persisted id counter. Construction converts any old-format
 * binary records and deletes their stale cache files, then schedules a daily sweep that drops
 * remote sizes unfetched for 30 days along with their cached JPEGs. New images take an id from
 * GenerateImageId and are stored by PutImage, which writes the record and its URI entry together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using MessagePack;
using Zalsabex.ServiceProxies;
using Base;
using CachingHelpers;
using LevelDb;
using Eldelin.Broker.Api;
using static Eldelin.Broker.Modules.Core;
using Meltelio;
using Metadata.Musikxml;
using Zalsabex.JSONExtensions;

namespace Eldelin.Broker
{
    public class ImageDatabase : IDisposable
    {
        /// <summary>
        /// Root for the cache paths built by MakeCachePath; migration builds its paths from the
        /// database data directory instead.
        /// </summary>
        private readonly string _cachedir;

        private Database _db;
        /// <summary>
        /// Both are cleared by Dispose; a null _ks makes the daily sweep return early.
        /// </summary>
        private KeySpace _ks;

        private readonly object _lock = new object();
        /// <summary>
        /// Next id to hand out, guarded by _lock; null until the first GenerateImageId call loads
        /// it.
        /// </summary>
        private long? _nextid;

        /// <summary>
        /// Prefixes inside the single keyspace: 1 marks old binary records awaiting migration, 4
        /// current records keyed by id, 2 the URI index, 3 the next-id entry.
        /// </summary>
        public const byte IMAGE_OLD_KEY       = 1;
        public const byte IMAGE_KEY           = 4;
        public const byte URI_TO_IMAGE_ID_KEY = 2;
        public const byte NEXTID_KEY          = 3;

        /// <summary>
        /// Migration runs synchronously here, so old records are converted before any other call;
        /// the cleanup timer belongs to the constructing thread.
        /// </summary>
        public ImageDatabase(Database db, string cachedir)
        {
            _db = db.Retain();
            _ks = db.GetKeySpace(URI_TO_IMAGE_ID_KEY);
            _cachedir = cachedir;

            MigrateIfNeeded();

            CallingThread.Current.AddPeriodicTimer(TimeSpan.FromDays(1), CleanupIfNeeded);
        }

        /// <summary>
        /// Uses the key's first four characters as two directory levels: key "abcd1234" with ext
        /// ".64.jpg" gives &lt;cachedir&gt;/ab/cd/abcd1234.64.jpg. Keys under four characters make
        /// Substring throw.
        /// </summary>
        public string MakeCachePath(String key, String ext)
        {
            var part1 = key.Substring(0, 2);
            var part2 = key.Substring(2, 2);
            return Path.Combine( Path.Combine( Path.Combine(_cachedir, part1), part2), key + ext);
        }


        /// <summary>
        /// Rewrites every current record that has remote sizes, keeping sizes fetched within 30
        /// days and deleting the cached JPEG of each dropped one; the record is written back even
        /// if nothing was dropped. Returns true once Dispose has cleared the keyspace, otherwise
        /// false.
        /// </summary>
        private bool CleanupIfNeeded()
        {
            var ks = _ks;
            if (ks == null)
            {
                return true;
            }
            foreach (var b in ks.LoadPrefixedBy(new byte[] { IMAGE_KEY }))
            {
                var mpimage = MessagePackSerializerSafe.Deserialize<MPImage>(b.Value.Data);
                if (mpimage.remoteImage != null)
                {
                    // One timestamp per record, so its sizes are judged against the same moment:
                    // fetched 31 days ago is dropped, 29 days ago kept.
                    var date = DateTime.UtcNow;
                    var keepers = new List<MPRemoteImageSize>();
                    foreach (var img in mpimage.remoteImage.sizes)
                    {
                        if (date - img.lastFetch > TimeSpan.FromDays(30))
                        {
                            var cacheFileName = MakeCachePath(ImageCollection.ImageIdToImageKey(mpimage.imageId), "." + img.size + ".jpg");
                            // A failed delete is ignored; the size leaves the record regardless.
                            try
                            {
                                File.Delete(cacheFileName);
                            }
                            catch
                            {
                            }
                            // don't keep it on this list
                        }
                        else
                        {
                            keepers.Add(img);
                        }
                    }
                    mpimage.remoteImage.sizes = keepers;
                    PutImage(mpimage);
                }
            }
            return false;
        }

        private void MigrateIfNeeded()
        {
            var keysToDelete = new List<byte[]>();

            var remoteImageIds = new List<long>(); // cached images coming from the image server need to be deleted from the cache dir
            var localImages = new List<long>();// sha1 images need different files deleted from the cache dir
            bool warnedOfMigration = false;
            int recordsMigrated = 0;
            foreach (var kvp in _ks.LoadPrefixedBy(new byte[] { IMAGE_OLD_KEY }))
            {
                if (!warnedOfMigration)
                {
                    Log.WriteInfo("[broker/images] migrating database to support art director");
                    warnedOfMigration = true;
                }
                kvp.Key[0] = IMAGE_KEY;
                int pos = 0;
                var oldimg = new DatabaseImageOld(kvp.Value.Data, ref pos);
                var mpimage = new MPImage { imageId = oldimg.ImageId, uri = oldimg.SourceUrl, };
                if (oldimg.SourceUrl.StartsWith("sha1://", StringComparison.Ordinal))
                {
                    int oldWidth = oldimg.OriginalWidth;
                    int oldHeight = oldimg.OriginalHeight;

                    mpimage.localImage = new MPLocalImage
                    {
                        originalWidth = oldWidth,
                        originalHeight = oldHeight,
                        originalFormat = oldimg.OriginalFormat.HasValue ? oldimg.OriginalFormat.Value.ToString() : "Unknown",
                        sizes = new List<MPLocalImageSize>(),
                    };
                    // Each size is tested against the old mask after shifting left by one: 64
                    // checks bit value 128, 2048 checks 4096.
                    foreach (var size in new int[] { 64, 128, 256, 512, 1024, 2048 })
                    {
                        if ((oldimg.Sizes & (size << 1)) != 0)
                        {
                            mpimage.localImage.sizes.Add(new MPLocalImageSize { size = size + "sq", scaleVersion = oldimg.ScaleVersion });
                        }
                    }
                    localImages.Add(oldimg.ImageId);
                }
                else
                {
                    mpimage.remoteImage = new MPRemoteImage
                    {
                        originalWidth = oldimg.OriginalWidth,
                        originalHeight = oldimg.OriginalHeight,
                        features = MigrateFeatures(oldimg.ImageFeatures),
                        sizes = new List<MPRemoteImageSize>(),
                    };
                    remoteImageIds.Add(oldimg.ImageId);
                }
                PutImage(mpimage);
                // Restores the old prefix so the collected key removes the old record rather than
                // the new one.
                kvp.Key[0] = IMAGE_OLD_KEY;
                keysToDelete.Add(kvp.Key);
                ++recordsMigrated;
            }
            Log.WriteInfo($"[broker/images] migrated {recordsMigrated} records, {remoteImageIds.Count} cached images to clean up");

            // Now clean up cached data for the remote-images (there is potentially a lot of this)
            var cacheDir = Path.Combine(_db.DataDirectory, Config.ImagesDirectoryName);
            var numDeleted = 0;
            // Every file whose name starts with the image key goes. Failures, such as a missing
            // directory, are ignored but still counted, so the total counts images, not files.
            foreach (var imageId in remoteImageIds)
            {
                var realKey = ImageCollection.ImageIdToImageKey(imageId);
                var d1 = realKey.Substring(0, 2);
                var d2 = realKey.Substring(2, 2);
                var realPath = Path.Combine(Path.Combine(Path.Combine(cacheDir, d1), d2), realKey);

                try
                {
                    foreach (var f in Directory.GetFiles(Path.GetDirectoryName(realPath), Path.GetFileName(realPath) + "*"))
                    {
                        File.Delete(f);
                    }
                }
                catch
                {
                } //gobble
                ++numDeleted;
                if (numDeleted % 500 == 0)
                {
                    Log.WriteInfo($"[broker/images]     deleted {numDeleted} cached remote images");
                }
            }
            Log.WriteInfo($"[broker/images]     deleted {numDeleted} cached remote images");
            numDeleted = 0;
            //localImages
            foreach (var imageId in localImages)
            {
                // Only files matching key.*.jpg are removed for local images; other files for the
                // key stay.
                var realKey = ImageCollection.ImageIdToImageKey(imageId);
                var d1 = realKey.Substring(0, 2);
                var d2 = realKey.Substring(2, 2);
                var realPath = Path.Combine(Path.Combine(Path.Combine(cacheDir, d1), d2), realKey);

                try
                {
                    foreach (var f in Directory.GetFiles(Path.GetDirectoryName(realPath), Path.GetFileName(realPath) + ".*.jpg"))
                    {
                        File.Delete(f);
                    }
                }
                catch
                {
                } //gobble
                ++numDeleted;
                if (numDeleted % 500 == 0)
                {
                    Log.WriteInfo($"[broker/images]     deleted {numDeleted} scaled cached local images");
                }
            }
            Log.WriteInfo($"[broker/images]     deleted {numDeleted} scaled cached local images");

            Log.WriteInfo("[broker/images] cleaning up database...");

            // Now, finish the wrap-up
            foreach (var b in keysToDelete)
            {
                _ks.Delete(b);
            }

            Log.WriteInfo("[broker/images] all done!");
        }

        /// <summary>
        /// Turns old face rectangles into {"faces": [{x, y, width, height}, ...]} for
        /// MPRemoteImage.features; null stays null.
        /// </summary>
        object MigrateFeatures(ImageFeaturesOld features)
        {
            if (features == null)
            {
                return null;
            }
            return new Dictionary<string, object> { { "faces", features.Faces.Select(x => new Dictionary<string, object> { { "x", x.X }, { "y", x.Y }, { "width", x.Width }, { "height", x.Height }, }).ToArray() }, };
        }

        public void Dispose()
        {
            _db.Release();
            _db = null;
            _ks = null;
        }

        /// <summary>
        /// Copies every entry into ks_to, or with a null ks_to only counts them; each value is
        /// released after use.
        /// </summary>
        public static void Vacuum(VacuumOperation op, KeySpace ks_from, KeySpace ks_to, string dbdir)
        {
            int n = 0;
            foreach (var kvp in ks_from)
            {
                var k = kvp.Key;
                var v = kvp.Value;
                if (ks_to != null)
                {
                    ks_to.Put(k, v);
                }

                v.Release();
                ++n;
            }
            VacuumOperation.Log.WriteInfo($"processed {n} image entries");
        }

        // generics don't give good results because the it constrains the
        // existing values from callers: instead make these functions
        // unambiguous enough that the right one is chosen inside.

        public byte[] MakeKey(byte k)
        {
            return new[] { k };
        }

        /// <summary>
        /// Prefix byte then the URI's UTF-8 bytes: k 2 and "ab" give {2, 0x61, 0x62}. The array is
        /// sized by UTF-8 byte count, so non-ASCII URIs fit.
        /// </summary>
        public byte[] MakeKey(byte k, string url)
        {
            var keydata = new byte[Encoding.UTF8.GetByteCount(url) + 1];

            keydata[0] = k;
            Encoding.UTF8.GetBytes(url, 0, url.Length, keydata, 1);

            return keydata;
        }

        /// <summary>
        /// Prefix byte then the id little-endian on any platform: k 4 and id 258 give {4, 2, 1, 0,
        /// 0, 0, 0, 0, 0}.
        /// </summary>
        public byte[] MakeKey(byte k, long l)
        {
            return new[] { k, (byte)(l >> 0 & 0xff), (byte)(l >> 8 & 0xff), (byte)(l >> 16 & 0xff), (byte)(l >> 24 & 0xff), (byte)(l >> 32 & 0xff), (byte)(l >> 40 & 0xff), (byte)(l >> 48 & 0xff), (byte)(l >> 56 & 0xff) };
        }

        /// <summary>
        /// Ids start at 1. The stored value is the next id still unused and is written before
        /// returning: with 7 stored, this returns 7 and stores 8.
        /// </summary>
        public long GenerateImageId()
        {
            lock (_lock)
            {
                if (_nextid == null)
                {
                    byte[] bytenextid;
                    if (_ks.TryGetValue(MakeKey(NEXTID_KEY), out bytenextid))
                    {
                        _nextid = BitConverter.ToInt64(bytenextid, 0);
                    }
                    else
                    {
                        _nextid = 1;
                    }
                }

                var nextid = _nextid.Value;
                _nextid = _nextid.Value + 1;

                _ks.Put(MakeKey(NEXTID_KEY), BitConverter.GetBytes(_nextid.Value));

                return nextid;
            }
        }

        /// <summary>
        /// Writes the record and its URI-to-id entry as one batch; a null uri throws before
        /// anything is written.
        /// </summary>
        public void PutImage(MPImage img)
        {
            var wb = _ks.CreateWriteBatch();
            var obytes = MessagePackSerializerSafe.Serialize(img);

            wb.Put(MakeKey(IMAGE_KEY, img.imageId), obytes);

            if (img.uri != null) // e.g. not temp image
            {
                wb.Put(MakeKey(URI_TO_IMAGE_ID_KEY, img.uri), BitConverter.GetBytes(img.imageId));
            }
            else
            {
                throw new InvalidOperationException("can't insert image without uri");
            }

            _ks.Write(wb);
        }

        public bool TryGetImage(long imageid, out MPImage img)
        {
            ByteBuffer value;
            if (_ks.TryGetValue(MakeKey(IMAGE_KEY, imageid), out value))
            {
                img = MessagePackSerializerSafe.Deserialize<MPImage>(value.Data);
                return true;
            }
            img = null;
            return false;
        }

        /// <summary>
        /// Reads the index PutImage writes; imageid is 0 when the URI is unknown.
        /// </summary>
        public bool TryGetImageId(string sourceurl, out long imageid)
        {
            ByteBuffer value;
            if (_ks.TryGetValue(MakeKey(URI_TO_IMAGE_ID_KEY, sourceurl), out value))
            {
                imageid = BitConverter.ToInt64(value.Data, 0);
                return true;
            }
            imageid = 0;
            return false;
        }
    }
}
