/*
 * Keeps image metadata in one keyspace of a key-value database as MessagePack records keyed by a
 * prefix byte plus a little-endian image id, beside an index from source URI to id and a counter
 * for issuing new ids. Construction first converts any records in an older binary layout
 * (DatabaseImageOld, ImageFeaturesOld) into MPImage records, deletes the cached files those
 * records referred to, and only then removes the old keys. After that, a daily timer deletes
 * remote cache files not fetched for 30 days and rewrites each remote record with the sizes that
 * remain. Image, UrlImage and TempImage expose a stored image, a bare URL and a temporary image
 * through the Api.Image interface.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.IO;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.JSONExtensions;
using MessagePack;
using Meltelio;
using TimeSpan = System.TimeSpan;
using ImageFormat = Meltelio.ImageFormat;
using Utils = Base.Utils;

namespace Zalsabex.Broker
{
    public class ImageDatabase : IDisposable
    {
        /// <summary>
        /// Prefix of records in the older binary layout; MigrateIfNeeded reads these, rewrites them
        /// under IMAGE_KEY and deletes them, so after a successful start none remain.
        /// </summary>
        public const byte IMAGE_OLD_KEY = 1;
        public const byte IMAGE_KEY = 4;          // db key [ k ]
        public const byte URI_TO_IMAGE_ID_KEY = 2; // db key [ k uri_str ]
        /// <summary>
        /// Single-byte key whose value is the next id to issue, stored as the 8 bytes from
        /// BitConverter.
        /// </summary>
        public const byte NEXTID_KEY = 3;          // db key [ k ]

        private Database _db;
        private Kv.IKeySpace _ks;
        private readonly string _cachedir;

        private readonly object _lock = new object();
        /// <summary>
        /// Null until the first GenerateImageId call loads it from NEXTID_KEY; read and written
        /// only under _lock.
        /// </summary>
        private long? _nextid;

        private readonly CallingThread.TimerOwner _cleanupTimer = new CallingThread.TimerOwner();

        public ImageDatabase(Database db, string cachedir)
        {
            // The database is retained for this object's lifetime and released in Dispose; if
            // keyspace lookup or migration throws, the catch releases it here instead, because a
            // failed constructor never reaches Dispose.
            _db = db.Retain();
            try
            {
                _ks = db.GetKeySpace(2);
                _cachedir = cachedir;
                // Migration runs synchronously, so the constructor returns only after every
                // old-format record has been converted and its cached files removed.
                MigrateIfNeeded();
            }
            catch
            {
                _db.Release();
                throw;
            }

            // every day, scan through the images database, purging cached pics
            // that we haven't fetched for a certain period of time

            // just run the background job every day
            const int periodInDays = 1;
            
            // The timer is set up only after migration succeeds, so the first cleanup pass never
            // sees old-format records.
            _cleanupTimer.TrySetTimer(
                () => CallingThread.Current.AddPeriodicTimer(
                          TimeSpan.FromDays(periodInDays), CleanupIfNeeded, null));
        }

        // image key: 5ad62da813aa4486 image id: 5210 dir: 5a/d6
        // 5ad62da813aa4486.64sq.jpg
        // 5ad62da813aa4486.128sq.jpg
        // 5ad62da813aa4486.256sq.jpg
        // 5ad62da813aa4486.512sq.jpg

        public string MakeCachePath(string key, string ext)
        {
            // The first two and the next two characters of the key become nested directories, for
            // example key 5ad62da813aa4486 with ext ".64sq.jpg" gives
            // cachedir/5a/d6/5ad62da813aa4486.64sq.jpg. A key shorter than four characters makes
            // Substring throw.
            var dir1 = key.Substring(0, 2);
            var dir2 = key.Substring(2, 2);
            var cacheroot = Path.Combine(Path.Combine(Path.Combine(_cachedir, dir1), dir2), key);
            // The extension is appended with no separator, so callers must pass it with its
            // leading dot.
            return cacheroot + ext;
        }

        // this is called periodically on a timer to age remote image cache entries
        private bool CleanupIfNeeded()
        {
            // Dispose sets _ks to null; taking a local copy and checking it lets a timer tick
            // after disposal return without touching the database.
            var ks = _ks;
            if(ks == null)
                return true;

            // Visits every current-format record; old-format records carry a different prefix byte
            // and are not seen here.
            foreach (var pair in ks.LoadPrefixedBy(new[] { ImageDatabase.IMAGE_KEY }))
            {
                MPImage img;
                try
                {
                    img = MessagePackSerializer.Deserialize<MPImage>(pair.Value.Data);
                }
                finally
                {
                    // The buffer is released in finally so it is freed even if deserialization
                    // throws.
                    pair.Value.Release();
                }

                // we only care about remote images.  someone else can deal with local images
                var remoteimage = img.remoteImage;
                if (remoteimage == null)
                    continue;

                // ditch remote image cache if we havent fetched
                // it for a while

                var now = DateTime.UtcNow;

                var newsizes = new List<MPRemoteImageSize>();

                foreach (var size in remoteimage.sizes)
                {
                    // A size fetched 31 days ago is over the 30-day limit, so its file is deleted
                    // and it is left out of the new list; one fetched 29 days ago is kept.
                    if (now - size.lastFetch > TimeSpan.FromDays(30))
                    {
                        // nuked!
                        string scaledfile = MakeCachePath(ImageCollection.ImageIdToImageKey(img.imageId), "." + size.size + ".jpg");
                        // A failed delete, such as a file already gone, is ignored, and the size
                        // is still dropped from the record.
                        try { File.Delete(scaledfile); }
                        catch { }
                    }
                    else
                        newsizes.Add(size);
                }

                // Each remote record is written back on every pass, even when none of its sizes
                // expired.
                remoteimage.sizes = newsizes;
                PutImage(img);
            }
            return false;
        }

        private void MigrateIfNeeded()
        {
            var keysToRemove = new List<byte[]>();
            var filesToRemove = new List<long>();
            var localimagesToRemove = new List<long>();
            bool migrationStarted = false;
            int count = 0;
            // Each old record is decoded, written again as an MPImage under IMAGE_KEY, and queued
            // for deletion; file and key removal wait until this loop is done.
            foreach (var pair in _ks.LoadPrefixedBy(new[] { IMAGE_OLD_KEY }))
            {
                if (!migrationStarted)
                {
                    Log.WriteInfo("[broker/images] migrating database to support art director");
                    migrationStarted = true;
                }

                // PutImage builds its own key from the image id, so this prefix byte is set back
                // to IMAGE_OLD_KEY before the key is queued, and the queued key names the old
                // record.
                pair.Key[0] = IMAGE_KEY;

                int pos = 0;
                var o = new DatabaseImageOld(pair.Value.Data, ref pos);
                var mpimg = new MPImage {
                    imageId = o.ImageId,
                    uri = o.SourceUrl,
                };

                if (o.SourceUrl.StartsWith("sha1://", StringComparison.Ordinal))
                {
                    mpimg.localImage = new MPLocalImage()
                    {
                        originalWidth = o.OriginalWidth,
                        originalHeight = o.OriginalHeight,
                        originalFormat = o.OriginalFormat != null ? o.OriginalFormat.ToString() : "Unknown",
                        sizes = new List<MPLocalImageSize>()
                    };

                    // The old Sizes field is a bit mask; for each candidate size s the code tests
                    // bit s << 1, so 64 checks bit value 128 and 2048 checks bit value 4096, and
                    // each match becomes an entry such as "64sq".
                    var sizes = new int[] { 64, 128, 256, 512, 1024, 2048 };
                    foreach (var s in sizes)
                    {
                        if ((o.Sizes & (s << 1)) != 0) // there was a bug in the old image database where they didn't subtract
                        {
                            mpimg.localImage.sizes.Add(new MPLocalImageSize()
                            {
                                size = s + "sq",
                                scaleVersion = o.ScaleVersion,
                            });
                        }
                    }

                    // Local images keep their metadata and sizes, but their scaled files are
                    // removed later so they can be regenerated.
                    localimagesToRemove.Add(o.ImageId);
                }
                else
                {
                    // Remote images start with an empty size list, since every old cached file for
                    // them is deleted below and no fetch times carry over.
                    mpimg.remoteImage = new MPRemoteImage()
                    {
                        originalWidth = o.OriginalWidth,
                        originalHeight = o.OriginalHeight,
                        features = MigrateFeatures(o.ImageFeatures),
                        sizes = new List<MPRemoteImageSize>()
                    };
                    filesToRemove.Add(o.ImageId);
                }

                // The new record and its URI index entry are written before the old key is
                // deleted, so a failure partway leaves the old record to be migrated again on the
                // next start.
                PutImage(mpimg);
                pair.Key[0] = IMAGE_OLD_KEY;
                keysToRemove.Add(pair.Key);
                count++;
            }

            Log.WriteInfo($"[broker/images] migrated {count} records, {filesToRemove.Count} cached images to clean up");

            // Old cached files live under the database's data directory in the configured images
            // folder, not under _cachedir.
            string imagesrootdir = Path.Combine(_db.DataDirectory, Modules.Core.Config.ImagesDirectoryName);
            int deletecount = 0;
            foreach (long imageid in filesToRemove)
            {
                string imagekey = ImageCollection.ImageIdToImageKey(imageid);

                string dir1 = imagekey.Substring(0, 2);
                string dir2 = imagekey.Substring(2, 2);

                string cacheroot = Path.Combine(Path.Combine(Path.Combine(imagesrootdir, dir1), dir2), imagekey);

                // remove all cached remote variants
                try
                {
                    // Deletes every file in the image's directory whose name starts with the image
                    // key, which covers all remote variants whatever their suffix.
                    var delfiles = Directory.GetFiles(Path.GetDirectoryName(cacheroot), Path.GetFileName(cacheroot) + "*");
                    foreach(var delfile in delfiles)
                        File.Delete(delfile);
                }
                catch
                { }

                // The counter counts images processed, not files removed; it still grows when
                // GetFiles throws, for example when the directory does not exist.
                deletecount++;

                if (deletecount % 500 == 0)
                    Log.WriteInfo($"[broker/images]     deleted {deletecount} cached remote images");
            }

            Log.WriteInfo($"[broker/images]     deleted {deletecount} cached remote images");

            deletecount = 0;
            foreach (long imageid in localimagesToRemove)
            {
                string imagekey = ImageCollection.ImageIdToImageKey(imageid);

                string dir1 = imagekey.Substring(0, 2);
                string dir2 = imagekey.Substring(2, 2);

                string cacheroot = Path.Combine(Path.Combine(Path.Combine(imagesrootdir, dir1), dir2), imagekey);

                // remove all cached local resize variants
                try
                {
                    // Only files matching key.*.jpg are deleted, the scaled copies, so a local
                    // original stored under the bare key with another extension does not match
                    // this pattern.
                    var delfiles = Directory.GetFiles(Path.GetDirectoryName(cacheroot), Path.GetFileName(cacheroot) + ".*.jpg");
                    foreach (var delfile in delfiles)
                        File.Delete(delfile);
                }
                catch
                { }

                deletecount++;

                if (deletecount % 500 == 0)
                    Log.WriteInfo($"[broker/images]     deleted {deletecount} scaled cached local images");
            }

            Log.WriteInfo($"[broker/images]     deleted {deletecount} scaled cached local images");

            // remove the old data

            Log.WriteInfo("[broker/images] cleaning up database...");

            // Old keys are deleted only after all new records are written and all file cleanup has
            // run.
            foreach (var key in keysToRemove)
                _ks.Delete(key);

            Log.WriteInfo("[broker/images] all done!");
        }

        private Dictionary<string, object> MigrateFeatures(ImageFeaturesOld features)
        {
            // Old records without features give null, which ImageFeatures.FromMessagePack later
            // maps back to null.
            if (features == null)
                return null;

            var d = new Dictionary<string, object>();
            {
                // Both ImageFeaturesOld constructors set Faces, empty when no faces were stored,
                // so this yields an empty array instead of failing. Each face becomes a map with
                // keys x, y, width and height, the shape the ImageFeatures constructor reads back.
                d["faces"] = features.Faces.Select(x => new Dictionary<string, object>()
                                              {
                                                  { "x", x.X },
                                                  { "y", x.Y },
                                                  { "width", x.Width },
                                                  { "height", x.Height },
                                              }).ToArray();
            }
            return d;

        }

        public void Dispose()
        {
            // The timer is cancelled before the database is released so a later tick does not run
            // against a released database.
            _cleanupTimer.DisposeAndCancel();

            _db.Release();
            _db = null;

            // Clearing the keyspace makes any later CleanupIfNeeded call return at its null check.
            _ks = null;
        }

        public byte[] MakeKey(byte k)
        {
            return new byte[] { k };
        }

        public byte[] MakeKey(byte k, string url)
        {
            // The key is one prefix byte followed by the UTF-8 bytes of the URL, for example
            // prefix 2 and "ab" give the three bytes 2, 'a', 'b'; sizing by byte count handles
            // multi-byte characters.
            var key = new byte[Encoding.UTF8.GetByteCount(url) + 1];
            key[0] = k;
            Encoding.UTF8.GetBytes(url, 0, url.Length, key, 1);
            return key;
        }

        public byte[] MakeKey(byte k, long l)
        {
            // The prefix byte is followed by the id in little-endian order whatever the platform,
            // for example id 5210 (0x145A) gives 4, 0x5A, 0x14 and six zero bytes.
            return new byte[]  {k,
                                (byte)(l & 0xFF), (byte)((l >> 8) & 0xFF), (byte)((l >> 16) & 0xFF), (byte)((l >> 24) & 0xFF),
                                (byte)((l >> 32) & 0xFF), (byte)((l >> 40) & 0xFF), (byte)((l >> 48) & 0xFF), (byte)((l >> 56) & 0xFF) };
        }


        public long GenerateImageId()
        {
            // The lock makes reading the counter, advancing it and storing it one step, so two
            // threads never receive the same id.
            lock (_lock)
            {
                // init nextid if necessary
                if (_nextid == null)
                {
                    byte[] idbytes;
                    // With no stored counter the first id is 1; afterwards the value loaded is the
                    // next id not yet issued.
                    if (_ks.TryGetValue(MakeKey(NEXTID_KEY), out idbytes))
                        _nextid = BitConverter.ToInt64(idbytes, 0);
                    else
                        _nextid = 1;
                }

                var id = _nextid.Value;
                _nextid++;
                // The advanced value is stored before returning, so the first call on an empty
                // database returns 1 and leaves 2 stored, and a restart continues from there.
                _ks.Put(MakeKey(NEXTID_KEY), BitConverter.GetBytes(_nextid.Value));
                return id;
            }
        }

        /// <summary>
        /// Inserts a record into the database mapping imageid->image data and image source url->imageid [0==local image]
        /// </summary>
        public void PutImage(MPImage img)
        {
            // The image record and its URI index entry are written in one transaction; the index
            // maps the UTF-8 URI key to the 8-byte id.
            using (var txn = _ks.BeginTransaction())
            {
                var imgpacked = MessagePackSerializer.Serialize(img);
                txn.Put(MakeKey(IMAGE_KEY, img.imageId), ByteBuffer.Get(imgpacked));

                // insert urltoimageid record in the url keyspace if appropriate
                if (img.uri != null)
                    txn.Put(MakeKey(URI_TO_IMAGE_ID_KEY, img.uri), ByteBuffer.Get(BitConverter.GetBytes(img.imageId)));
                else
                    throw new InvalidOperationException("can't insert image without uri");

                txn.Commit(false);
            }
        }

        public bool TryGetImage(long imageid, out MPImage img)
        {
            ByteBuffer imgpacked;
            // The key matches the one PutImage writes, the IMAGE_KEY byte plus the little-endian
            // id.
            if (_ks.TryGetValue(MakeKey(IMAGE_KEY, imageid), out imgpacked))
            {
                try
                {
                    img = MessagePackSerializer.Deserialize<MPImage>(imgpacked.Data);
                }
                finally
                {
                    // Released in finally so the buffer is freed even if deserialization throws.
                    imgpacked.Release();
                }
                return true;
            }

            img = null;
            return false;
        }

        public bool TryGetImageId(string sourceurl, out long imageid)
        {
            ByteBuffer addr;
            if (_ks.TryGetValue(MakeKey(URI_TO_IMAGE_ID_KEY, sourceurl), out addr))
            {
                try
                {
                    // The stored value is the 8 bytes PutImage wrote with BitConverter, read back
                    // with the same byte order.
                    imageid = BitConverter.ToInt64(addr.Data, 0);
                }
                finally
                {
                    addr.Release();
                }
                return true;
            }
            // On a miss the out value is 0 and the method returns false.
            imageid = 0;
            return false;
        }

        public static void Vacuum(VacuumOperation op, LevelDb.KeySpace ks_from, LevelDb.KeySpace ks_to, string dbdir)
        {
            int count = 0;

            foreach(var pair in ks_from)
            {
                var k = pair.Key;
                var v = pair.Value;

                // With ks_to null nothing is copied, but each value is still released and counted,
                // so the log shows how many entries the source holds.
                ks_to?.Put(k, v);
                v.Release();
                
                count++;
            }

            VacuumOperation.Log.WriteInfo($"processed {count} image entries");
        }


    }


    /// <summary>
    /// MessagePackObject(true) stores each field under its own name as a string key, so renaming a
    /// field in these classes stops existing records from filling it.
    /// </summary>
    [MessagePackObject(true)]
    public class MPImageFeatures
    {
        public IList<MPRect> faces;
    }

    [MessagePackObject(true)]
    public class MPRect
    {
        public int x;
        public int y;
        public int width;
        public int height;
    }
    
    [MessagePackObject(true)]
    public class MPImage
    {
        public long imageId;
        public string uri;
        public MPLocalImage localImage;
        public MPRemoteImage remoteImage;
    }

    [MessagePackObject(true)]
    public class MPLocalImage
    {
        public int originalWidth;
        public int originalHeight;
        public string originalFormat;
        public IList<MPLocalImageSize> sizes;
    }

    [MessagePackObject(true)]
    public class MPLocalImageSize
    {
        /// <summary>
        /// Written as the pixel size plus "sq", for example "64sq", by the migration code.
        /// </summary>
        public string size;
        public int? scaleVersion;
    }

    [MessagePackObject(true)]
    public class MPRemoteImage
    {
        public int? originalWidth;
        public int? originalHeight;
        /// <summary>
        /// After a MessagePack round trip through an object field this is read back as
        /// Dictionary&lt;object, object&gt;, which is the type ImageFeatures casts it to.
        /// </summary>
        public object features;     // this is a Dictionary<string, object>
        public string defaultAspect;
        public IList<MPRemoteImageSize> sizes;
    }

    [MessagePackObject(true)]
    public class MPRemoteImageSize
    {
        /// <summary>
        /// Used as the middle part of the cached file name, "." + size + ".jpg", when the cleanup
        /// pass deletes expired files.
        /// </summary>
        public string size;
        public string etag;
        public DateTime cacheExpiration;
        /// <summary>
        /// Compared with the current UTC time in CleanupIfNeeded; sizes more than 30 days old are
        /// deleted.
        /// </summary>
        public DateTime lastFetch;
    }

    internal class DatabaseImageOld
    {
        /// <summary>
        /// Highest layout version the reader accepts; a record with a larger version byte makes the
        /// constructor throw.
        /// </summary>
        const int Version = 4;
        const string OldImageServerRoot = "http://images.artserver.example/im/1/";

        public long ImageId { get; set; }
        public int Sizes { get; set; }
        public int OriginalWidth { get; set; }
        public int OriginalHeight { get; set; }
        public ImageFeaturesOld ImageFeatures { get; set; }
        public String SourceUrl { get; set; }
        public DateTime? Expiration { get; set; }
        public String ETag { get; set; }
        public DateTime? LastUpdateTime { get; set; }
        public byte LastUpdateStatus { get; set; }
        public ImageFormat? OriginalFormat { get; set; }
        public int? ScaleVersion { get; set; }

        public DatabaseImageOld()
        {
        }

        /// <summary>
        /// Reads fields in a fixed order, advancing pos past each; the version byte read first
        /// decides which trailing fields exist.
        /// </summary>
        public DatabaseImageOld(byte[] r, ref int pos)
        {
            int v = BinaryHelper.ReadByte(r, ref pos);
            if (v > Version)
                throw new InvalidOperationException($"Version {v} > {Version}");

            ImageId = BinaryHelper.ReadLong(r, ref pos);
            Sizes = BinaryHelper.ReadInteger(r, ref pos);
            OriginalWidth = BinaryHelper.ReadInteger(r, ref pos);
            OriginalHeight = BinaryHelper.ReadInteger(r, ref pos);

            SourceUrl = BinaryHelper.ReadOptionalString(r, ref pos);
            Expiration = BinaryHelper.ReadOptionalDateTime(r, ref pos);

            if (SourceUrl != null)
                SourceUrl = SourceUrl.Replace(OldImageServerRoot, "zalsabex://");

            int? formatval = BinaryHelper.ReadOptionalInteger(r, ref pos);
            OriginalFormat = formatval == null ? (ImageFormat?)null : (ImageFormat?)formatval;
            ScaleVersion = BinaryHelper.ReadOptionalInteger(r, ref pos);

            // From version 2 on a flag byte says whether a features block follows; version 1
            // records have neither flag nor block.
            if (v >= 2 && BinaryHelper.ReadBoolean(r, ref pos))
            {
                ImageFeatures = new ImageFeaturesOld(r, ref pos);
            }

            if (v >= 3)
                ETag = BinaryHelper.ReadOptionalString(r, ref pos);

            // Version 4 adds the update time and status; these and the ETag are read to keep pos
            // in step but are not copied by the migration.
            if (v >= 4)
            {
                LastUpdateTime = BinaryHelper.ReadOptionalDateTime(r, ref pos);
                LastUpdateStatus = BinaryHelper.ReadByte(r, ref pos);
            }
        }
    }

    internal class ImageFeaturesOld
    {
        public ShortList4<Api.Rect> Faces;

        public ImageFeaturesOld(JDictionary jfeatures)
        {
            // With no faces entry, or an empty list, Faces is set to an empty list, never left
            // null.
            var faces = jfeatures.GetOptList("faces");
            if (faces != null && faces.Count > 0)
            {
                var list = new List<Api.Rect>(faces.Count);
                foreach (JDictionary faceimg in faces)
                {
                    list.Add(new Api.Rect()
                    {
                        X = faceimg.GetInt("x"),
                        Y = faceimg.GetInt("y"),
                        Width = faceimg.GetInt("width"),
                        Height = faceimg.GetInt("height"),
                    });
                }
                Faces = new ShortList4<Api.Rect>(list.ToArray());
            }
            else
            {
                Faces = new ShortList4<Api.Rect>();
            }
        }

        public ImageFeaturesOld(byte[] r, ref int pos)
        {
            // Layout is a face count, four flexible-length integers per face, then two optional
            // blocks each led by a boolean flag.
            int face_count = BinaryHelper.ReadFlexInt(r, ref pos);
            if (face_count == 0)
                Faces = new ShortList4<Api.Rect>();
            else
            {
                var faces = new Api.Rect[face_count];
                for (int i = 0; i < face_count; i++)
                {
                    // areas
                    var x = BinaryHelper.ReadFlexInt(r, ref pos);
                    var y = BinaryHelper.ReadFlexInt(r, ref pos);
                    var width = BinaryHelper.ReadFlexInt(r, ref pos);
                    var height = BinaryHelper.ReadFlexInt(r, ref pos);

                    faces[i] = ( new Api.Rect() { X = x, Y = y, Width = width, Height = height } );
                }
                Faces = new ShortList4<Api.Rect>(faces);
            }

            // archive

            if (BinaryHelper.ReadBoolean(r, ref pos))
            {
                // The archive values are read only to move pos past them; they are not kept.
                BinaryHelper.ReadFlexInt(r, ref pos);
                BinaryHelper.ReadFlexInt(r, ref pos);
            }

            // physical rect
            if (BinaryHelper.ReadBoolean(r, ref pos))
            {
                // The physical rectangle is likewise read and discarded so pos ends after the
                // whole features block.
                BinaryHelper.ReadFlexInt(r, ref pos);
                BinaryHelper.ReadFlexInt(r, ref pos);
                BinaryHelper.ReadFlexInt(r, ref pos);
                BinaryHelper.ReadFlexInt(r, ref pos);
            }
        }
    }

    public class Image : Api.Image
    {
        private long _imageid;
        private int? _originalwidth;
        private int? _originalheight;
        private ImageFormat? _originalformat;
        private ImageFeatures _imagefeatures;
        private string _ext;
        private string _defaultAspect;

        private bool _isLocal;
        /// <summary>
        /// The URI carries a literal size placeholder between the image key and the extension, so
        /// one string stands for every scaled variant.
        /// </summary>
        private string _uri { get { return "broker:///image/" + ImageCollection.ImageIdToImageKey(_imageid) + ".__ZALSABEX_IMAGE_SIZE__" + _ext; } }
        private string _remoteUri {
            get { return _compressedRemoteUri?.ToString(); }
            // Setting the remote URI stores it in compressed form; the getter rebuilds the string,
            // or gives null when no remote URI was set.
            set { _compressedRemoteUri = new Eldelin.CompressedImageUri(value); }
        }
        private Eldelin.CompressedImageUri _compressedRemoteUri = null;
        
        public Image(MPImage image, Image successor_to = null)
        {
            _imageid = image.imageId;
            _ext = ".jpg";

            // A local image takes precedence when both parts are set. A stored format other than
            // the five listed (e.g. "Unknown" from migration) keeps the default ".jpg" extension.
            if (image.localImage != null)
            {
                _originalwidth = image.localImage.originalWidth;
                _originalheight = image.localImage.originalHeight;
                _originalformat = Utils.Parse<ImageFormat>(image.localImage.originalFormat);
                switch (_originalformat.Value)
                {
                    case ImageFormat.Jpeg: _ext = ".jpg"; break;
                    case ImageFormat.Png: _ext = ".png"; break;
                    case ImageFormat.Gif: _ext = ".gif"; break;
                    case ImageFormat.Tiff: _ext = ".tif"; break;
                    case ImageFormat.Bmp: _ext = ".bmp"; break;
                    default: break;
                }

                _isLocal = true;
            }
            else if (image.remoteImage != null)
            {
                _originalwidth = image.remoteImage.originalWidth;
                _originalheight = image.remoteImage.originalHeight;
                _imagefeatures = ImageFeatures.FromMessagePack(image.remoteImage.features);
                // Both known aspect values map to literal strings and any other value, null
                // included, passes through unchanged, so the result always equals the input.
                _defaultAspect = _SharedAspect(image.remoteImage.defaultAspect);

                // Only remote images record a remote URI; for local images it stays null.
                _remoteUri = image.uri;
            }
            else
            {
                throw new InvalidOperationException("MPImage must have localImage or remoteImage");
            }
        }

        static string _SharedAspect(string aspect)
        {
            switch(aspect)
            {
                case "16by7": return "16by7";
                case "1by1": return "1by1";
                default: return aspect;
            }

        }
        public long ImageId { get { return _imageid; } }
        internal bool IsLocal { get { return _isLocal; } }
        internal string Ext { get { return _ext; } }
        public int? OriginalWidth { get { return _originalwidth; } }
        public int? OriginalHeight { get { return _originalheight; } }
        
        public Api.ImageSize? Size { get { return ImageUtils.GetSize(_originalwidth, _originalheight); } }
        public string Key { get { return ImageCollection.ImageIdToImageKey(ImageId); } }

        internal bool IsBiggerThan(Image other) { return Area > other.Area; }
        internal bool? IsRoughlySquare
        {
            get { 
                if (!_originalwidth.HasValue || !_originalheight.HasValue)
                    return null;
                // NOTE: a very squarish image would be something like 500x480.
                return Math.Abs((double)_originalwidth.Value - _originalheight.Value) / _originalwidth.Value < 0.15;
            } 
        }

        /// <summary>
        /// A missing width or height counts as zero, so an image of unknown size has area 0 and
        /// IsBiggerThan returns false for it against any image.
        /// </summary>
        internal int Area { get { return (_originalwidth ?? 0) * (_originalheight ?? 0); } }

        
        public string DefaultAspect { get { return _defaultAspect; } }

        #region Api.Image

        string Api.Image.Url { get { return _uri; } }
        Api.Broker Api.Image.Broker { get { return Modules.Core.Api; } }
        long? Api.Image.ImageId { get { return _imageid; } }
        string Api.Image.TempKey { get { return null; } }
        int? Api.Image.OriginalWidth { get { return _originalwidth; } }
        int? Api.Image.OriginalHeight { get { return _originalheight; } }
        Api.ImageFeatures Api.Image.OriginalFeatures { get { return _imagefeatures; } }
        /// <summary>
        /// Stored images report no size bit mask and no sequence number through the interface.
        /// </summary>
        int? Api.Image.Sizes { get { return null; } }
        public int? Seq { get { return null; } }
        Api.ImageFormat? Api.Image.OriginalFormat { get { return null; } }

        #endregion

        public override string ToString()
        {
            return string.Format("Image[ImageId={0} OrigW={1} OrigH={2} Uri={3} IsLocal={4} RemoteUri={5}]",
                                 ImageId, OriginalWidth, OriginalHeight, _uri, _isLocal, _remoteUri);
        }
    }

    public class ImageFeatures : Api.ImageFeatures
    {
        private ShortList4<Api.Rect> _faces;

        public static ImageFeatures FromMessagePack(object o)
        {
            // Records written without features give null here, so Image leaves its features null.
            if (o == null)
                return null;

            return new ImageFeatures(o);
        }

        private ImageFeatures(object ofeatures)
        {
            // Without a faces key _faces stays null and Faces returns null; when present, faces is
            // cast to a list of maps and each coordinate goes through Convert.ToInt32, which
            // accepts whatever integer width the serializer produced.
            if(((Dictionary<object, object>)ofeatures).TryGetValue("faces", out object o))
            {
                var facedictlist = (IList<object>)o;
                var lst = new List<Api.Rect>();
                foreach (var d in facedictlist.Cast<Dictionary<object, object>>())
                {
                    lst.Add(new Api.Rect()
                    {
                        X = Convert.ToInt32(d["x"]),
                        Y = Convert.ToInt32(d["y"]),
                        Width = Convert.ToInt32(d["width"]),
                        Height = Convert.ToInt32(d["height"]),
                    }); 
                }
                _faces = new ShortList4<Api.Rect>(lst);
            }
        }

        public IList<Api.Rect> Faces { get { return _faces; } }
    }

    public class UrlImage : Api.Image
    {
        public UrlImage(string url)
        {
            if (String.IsNullOrEmpty(url))
                throw new ArgumentException($"a non-null and non-empty url is required.  url arg: {url}, null? {url == null}");

            Url = url.Replace("zalsabex://", ImageCache.ImageServerRoot);
        }

        #region Api.Image
        public string Url { get; private set; }
        public string TempKey { get { return null; } }
        public Api.Broker Broker { get { return Modules.Core.Api; } }
        public long? ImageId { get { return null; } }
        public int? Seq { get { return null; } }
        public int? Sizes { get { return null; } }
        public int? OriginalWidth { get { return null; } }
        public int? OriginalHeight { get { return null; } }
        public Api.ImageFormat? OriginalFormat { get { return null; } }
        public Api.ImageFeatures OriginalFeatures { get { return null; } }
        public string DefaultAspect { get { return null; } }
        #endregion
    }

    public class TempImage : Api.Image, IDisposable
    {
        private readonly ImageCollection _collection;
        private readonly string _tempimagekey;
        private readonly int _width;
        private readonly int _height;
        private readonly ImageFormat _format;
        private bool _isdisposed;
        private string _uri;

        internal TempImage(ImageCollection collection, string tempimagekey, Meltelio.ImageFormat format, int w, int h)
        {
            _collection = collection;
            _tempimagekey = tempimagekey;
            _width = w;
            _height = h;
            _format = format;
            // The URI ends with the extension for the given format, so it shows the temporary
            // image's type.
            _uri = "broker:///tempimage/" + tempimagekey + ImageUtils.GetExtension(format);
        }

        public ImageFormat Format { get { return _format; } }

        #region Api.Image

        public string TempKey { get { return _tempimagekey; } }
        string Api.Image.Url { get { return _uri; } }
        string Api.Image.TempKey { get { return this._tempimagekey; } }
        Api.Broker Api.Image.Broker { get { return Modules.Core.Api; } }
        long? Api.Image.ImageId { get { return null; } }
        int? Api.Image.Seq { get { return null; } }
        int? Api.Image.OriginalWidth { get { return _width; } }
        int? Api.Image.OriginalHeight { get { return _height; } }
        Api.ImageFormat? Api.Image.OriginalFormat { get { return null; } }
        /// <summary>
        /// Unlike Image and UrlImage, this reports 0 rather than null.
        /// </summary>
        int? Api.Image.Sizes { get { return 0; } }
        Api.ImageFeatures Api.Image.OriginalFeatures { get { return null; } }
        string Api.Image.DefaultAspect { get { return null; } }

        #endregion

        public void Dispose()
        {
            // Dispose is idempotent: the flag ensures the collection is asked to destroy the
            // temporary image only once, however many times Dispose is called.
            if (this._isdisposed)
                return;

            this._isdisposed = true;

            this._collection.DestroyTempImage(this);
        }

        public override string ToString()
        {
            return string.Format("TempImage[TempKey={0} W={1} H={2} Format={3}]", this._tempimagekey, _width, _height, _format);
        }
    }
}
