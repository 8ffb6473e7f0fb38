/*
 * Keeps the images that belong to one music database: originals uploaded by the user, remote
 * images known only by URL, and short-lived temp files. Init binds the collection to a Database
 * and opens an ImageDatabase over it. Image objects handed out are cached in a dictionary keyed by
 * image id, and that dictionary and the `_db` reference are guarded by `_lock`. Work moves between
 * the caller's thread, the media thread (used by AddImage, AddTempImage and the metadata stub
 * methods for database work) and the thread pool (file I/O and decoding), and results come back
 * through callbacks posted to the caller's context. GetImageData serves bytes for an id, either
 * scaling a local original or fetching and caching a remote size with ETag revalidation, while
 * RenderImage and GetDisplayImageBytes produce resized, re-encoded output.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Base;
using Base.IO;
using MusicDb;
using Meltelio;
using Zalsabex.Broker.Api;
using System.Text;
using Eldelin.Broker;
using ImageFormat = Meltelio.ImageFormat;

namespace Zalsabex.Broker
{
    /// <summary>
    /// Implements Api.Images so core code can add images through the explicit AddImage adapter
    /// below, and IDisposable to release the ImageDatabase.
    /// </summary>
    public class ImageCollection : IDisposable, Api.Images
    {
        private const int CurrentScaleVersion = 1;
        /// <summary>
        /// Guards `_inmem_images` and the `_db` swap in Init, so a lookup sees either the old
        /// database with its cache or the new one, never a mix.
        /// </summary>
        private readonly object _lock = new();
        private readonly State _state;
        /// <summary>
        /// Null before Init and after Init(null); TryGetImage and the add paths treat null as "not
        /// available".
        /// </summary>
        private ImageDatabase _db;
        private string _imagesdir;
        private string _tempimagesdir;
        private string _cachedir;
        /// <summary>
        /// Compared by reference in Init, so rebinding to the same Database does nothing.
        /// </summary>
        private Database _currentdb;
        /// <summary>
        /// Invoked by AddImage after the original is on disk and before the database store.
        /// </summary>
        internal Action BeforeStoreForTests;
        /// <summary>
        /// Raised by GetImageData when the remote server answers 404 for an image; handlers receive
        /// the image id.
        /// </summary>
        private CallingThreadEvent<Action<long>> ImageNotFoundEvent;
        /// <summary>
        /// Counts only Image objects already materialised in the cache, not every image in the
        /// database.
        /// </summary>
        public int InMemoryImageCount => _inmem_images.Count;

        // In-memory image stub data
        private Dictionary<long, Image> _inmem_images = new();
        
        // Constructor        
        public ImageCollection(State state)
        {
            _state = state;
        }

        /// <summary>
        /// Switching databases disposes the old ImageDatabase and clears the cache, so ids from the
        /// old database cannot resolve against the new one. Passing null tears down and leaves
        /// `_db` null.
        /// </summary>
        public void Init(Database db)
        {
            lock (_lock)
            {
                if (_currentdb == db)
                    return;

                // `_db` is set together with `_currentdb` below, so a non-null current database
                // implies an open `_db` to dispose.
                if (_currentdb != null)
                {
                    _imagesdir = null;
                    _db.Dispose();
                    _db = null;
                    _inmem_images.Clear();
                }

                _currentdb = db;

                if (_currentdb != null)
                {
                    // The originals tree lives inside the database's data directory, under the
                    // configured folder name.
                    _imagesdir = Path.Combine(_currentdb.DataDirectory, _state.Config.ImagesDirectoryName);
                    _tempimagesdir = Path.Combine(_imagesdir, "temp");

                    if (!Directory.Exists(_imagesdir))
                        Directory.CreateDirectory(_imagesdir);

                    // temporary images are deleted every time we start up, and are just valid
                    // in the lifetime of a track being added to the queue.  if the app restarts
                    // it is unlikely to be needed.
                    if (Directory.Exists(_tempimagesdir))
                        Directory.Delete(_tempimagesdir, true);
                    // Recreated empty on every bind, so AddTempImage can write into it without
                    // checking.
                    Directory.CreateDirectory(_tempimagesdir);

                    // The scaled and remote cache sits under the configured cache location,
                    // separate from the originals. The ImageDatabase receives it and builds cache
                    // paths from it (see MakeCachePath in GetImageData).
                    _cachedir = Path.Combine(_state.Config.CacheLocation, "images");
                    if (!Directory.Exists(_cachedir))
                        Directory.CreateDirectory(_cachedir);
                    _db = new ImageDatabase(_currentdb, _cachedir);
                }
            }
        }

        /// <summary>
        /// Both paths are null until Init binds a database.
        /// </summary>
        public string BaseLocalPath => _imagesdir;
        public string BaseLocalTempPath => _tempimagesdir;

        /// <summary>
        /// The caller's context is captured first, so cb_result always runs there, whichever thread
        /// finishes the work. Control goes media thread (choose a name) → thread pool (write the
        /// file) → media thread (build the TempImage) → caller.
        /// </summary>
        public void AddTempImage(ImageFormat format, int w, int h, Action<Stream> writetostream, ResultCallback<TempImage> cb_result)
        {
            var clientcx = CallingThread.Current;

            // we check for media thread (instead of db thread, which this will use) because the TempImages make direct database
            // calls (the AddTempImage and the DestroyTempImage)
            _state.MediaThread.Post(() =>
            {
                var extension = ImageUtils.GetExtension(format);
                // The "n" format gives 32 hex digits with no hyphens, so each temp file name is
                // unique and no two concurrent adds collide.
                var tempkey = Guid.NewGuid().ToString("n");
                var filename = tempkey + extension;
                var path = Path.Combine(_tempimagesdir, filename);

                // Do the disk write on the thread pool
                CallingThread.Current.DoThreadPoolWork(cx =>
                {
                    try
                    {
                        // FileMode.Create truncates any existing file. writetostream runs on a
                        // pool thread, so it must not depend on a particular thread.
                        using (FileStream stream = File.Open(path, FileMode.Create, FileAccess.Write))
                        {
                            writetostream(stream);
                        }

                        // back on media thread to update tracking map
                        cx.Post(() =>
                        {
                            // The TempImage is only built after the file is fully written, so its
                            // key always names an existing file.
                            var image = new TempImage(this, tempkey, format, w, h);

                            // return to calling thread
                            clientcx.Post(() => cb_result(image));
                        });
                    }
                    catch (Exception er)
                    {
                        // A file that failed part way stays in the temp directory until the next
                        // Init deletes that directory. The caller gets UnexpectedError with the
                        // exception message.
                        Log.WriteException("unexpected error adding temp image", er);
                        clientcx.Post(() => cb_result(new Result<TempImage>(Status.UnexpectedError, er.Message)));
                    }
                });
            });
        }

        // Bookkeeping is already complete.  This just deletes the data from disk.
        internal void DestroyTempImage(TempImage image)
        {
            // The path is rebuilt from TempKey and Format exactly as AddTempImage built it, so the
            // two must keep the same naming.
            var extension = ImageUtils.GetExtension(image.Format);
            var filename = image.TempKey + extension;
            var path = Path.Combine(_tempimagesdir, filename);

            CallingThread.Current.DoThreadPoolWork(_ =>
            {
                // Deletion is best effort: a missing file or an I/O error is ignored, and the
                // caller is not told.
                try
                {
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }
                }
                catch 
                {
                }
            });
        }

        // Accessor for core code under Api.Images
        void Api.Images.AddImage(byte[] imagebytes, ResultCallback<Zalsabex.Broker.Api.Image> cb_image)
        {
            // Wraps the bytes in a ByteBuffer and converts Result<Image> to Result<Api.Image>,
            // passing a failure status through unchanged.
            AddImage(ByteBuffer.Get(imagebytes), result =>
            {
                if (result.IsSuccess)
                    cb_image(new Result<Zalsabex.Broker.Api.Image>(result.Value));
                else
                    cb_image(new Result<Zalsabex.Broker.Api.Image>(result));
            });
        }

        // Accessor for Broker.Modules implementation, since we currently want "Api" internal.
        internal Api.Image GetApiImage(string url, long? imageid)
        {
            // The id takes priority. The URL is used only when the id is null or does not resolve.
            if (imageid != null && TryGetImage(imageid.Value, out var image))
                return image;

            return GetApiImageFromUrl(url);
        }

        public static Api.Image GetApiImageFromUrl(string url)
        {
            // Null and empty URLs both mean "no image", so callers get null rather than a UrlImage
            // with no address.
            if (String.IsNullOrEmpty(url))
                return null;

            return new UrlImage(url);
        }

        // Memory efficient method for grabbing non-null images from a set of image ids, ordering by area desc
        public IList<Api.Image> GetApiImageList(IEnumerable<long> imageids)
        {
            // Collected as concrete Image objects so that Sort uses Image's own comparison. Ids
            // that do not resolve are dropped.
            var images = new List<Image>();

            foreach (var id in imageids)
            {
                if (TryGetImage(id, out var image))
                    images.Add(image);
            }

            images.Sort();

            return images.Select(x => (Api.Image)x).ToArray();
        }

        public string GetTempImagePath(string tempkey, string extension)
        {
            // The temp key and extension are combined and resolved inside the temp directory. Null
            // is returned when PathContainment rejects the result.
            return PathContainment.TryResolveContained(
                _tempimagesdir, tempkey + extension, out var path) ? path : null;
        }

        public string GetImagePath(long imageid, string extension)
        {
            if (!TryGetImage(imageid, out var image))
                return null;

            // The directory comes from _MakeImagePath with an empty extension, so the two-level
            // layout is defined in one place. For key "abcdefgh" and ".png" the result is
            // <images>/ab/cd/abcdefgh.png.
            var dir = Path.GetDirectoryName(_MakeImagePath(image.Key, ""));
            return Path.Combine(dir, image.Key + extension);
        }
        
        // Create the full path from the key and extension
        private string _MakeImagePath(string key, string ext)
        {
            // Needs a key of at least four characters, or Substring throws. Keys from
            // ImageIdToImageKey are always eight.
            var dir1 = key.Substring(0, 2);
            var dir2 = key.Substring(2, 2);
            return Path.Combine(Path.Combine(Path.Combine(_imagesdir, dir1), dir2), key + ext);
        }

        // Returns true and sets the path for a local (i.e. user-uploaded) image
        private bool _TryGetLocalOriginalPath(Image image, out string path)
        {
            // Only local (uploaded) images have an original under the images tree. Remote images
            // have no file here.
            if (!image.IsLocal)
            {
                path = null;
                return false;
            }
            path = _MakeImagePath(image.Key, image.Ext);
            return true;
        }
                
        // Add an image given a byte array image (in an original, unknown standard format).  Returns the metadata
        // for this image, or nil if there was an error.
        public void AddImage(ByteBuffer imagebytes, ResultCallback<Image> cb_result)
        {
            // The whole add runs on a pool thread. Each step that reads or writes the database is
            // sent synchronously to the media thread with SendSafe, and every result is posted
            // back to cx.
            CallingThread.Current.DoThreadPoolWork(cx =>
            {
                // We pretend this is an internal image url that we generate a stable hash for, for dupe detection
                var url = "sha1://" + Convert.ToHexStringLower(System.Security.Cryptography.SHA1.HashData(imagebytes.AsSpan()));

                // Check to see if we already have this image.  First we check the url/hash.
                // When we re-upload the same image, we have to make sure the local original is
                // present on disk.
                ImageDatabase db = null;
                Image image = null;
                string originalpath = null;
                // `_db` is captured once into `db`. The later media-thread steps compare `_db` to
                // this value to tell whether Init tore down or rebound the collection in between.
                _state.MediaThread.SendSafe(() =>
                {
                    db = _db;
                    if (db == null)
                        return;

                    Image dupImage = null;
                    if (db.TryGetImageId(url, out var existing_id))
                    {
                        // The URL can map to an id whose record no longer loads. In that case
                        // dupImage stays null and the bytes are treated as a new image.
                        TryGetImage(existing_id, out dupImage);
                    }
                    image = dupImage;

                    // originalpath is set only for a local duplicate; remote duplicates skip the
                    // on-disk check.
                    if (image != null && _TryGetLocalOriginalPath(image, out var imagePath))
                    {
                        originalpath = imagePath;
                    }
                });

                // A null `db` means no database was bound when the lookup ran.
                if (db == null)
                {
                    // Image DB torn down mid-call (teardown/reboot)
                    cx.Post(() => cb_result(Status.NotAvailable));
                    return;
                }

                if (image != null)
                {
                    // Make sure the stored original is actually there; if it is missing,
                    // self-heal from the bytes in hand.
                    if (originalpath != null && !File.Exists(originalpath))
                    {
                        // The missing original is rewritten from the uploaded bytes through the
                        // write-then-publish path, so a concurrent reader never sees a partial
                        // file.
                        if (TryHealOriginal(originalpath, imagebytes.Data, imagebytes.Length))
                        {
                            Log.WriteWarning("[broker/images] healed missing original for image {0} at {1} on reupload",
                                image.ImageId, originalpath);
                        }
                        else
                        {
                            Eldelin.Debug.WriteError("[broker/images] failed to heal missing original for image " +
                                image.ImageId.ToString() + " at " + originalpath);
                            // The duplicate is not returned when its original cannot be restored,
                            // so the caller never gets an image with no file behind it.
                            cx.Post(() => cb_result(Status.UnexpectedError));
                            return;
                        }
                    }

                    // Yeah that dup is the image we found.
                    cx.Post(() => cb_result(image));
                    return;
                }
                    
                // So at this point we know it's new.  Grovel with the bytes, make sure it's an image with valid format.
                var format = Meltelio.Utils.DetectFormat(imagebytes.Data, imagebytes.Length, out var w, out var h, out _);
                // Undetected or unsupported formats are rejected before an id is allocated, so
                // nothing is written or stored.
                if (!ImageUtils.IsSupportedFormat(format))
                {
                    cx.Post(() => cb_result(Status.NotSupported));
                    return;
                }

                // Create the new unique image id for this new image
                try
                {
                    var extension = ImageUtils.GetExtension(format);

                    long imageid = 0;
                    string imagepath = null;
                    _state.MediaThread.SendSafe(() =>
                    {
                        // Second media-thread hop. If the database changed since the lookup,
                        // imagepath stays null and the caller gets NotAvailable.
                        if (_db != db)
                            return;         // teardown raced this call

                        imageid = db.GenerateImageId();
                        // The id becomes an eight-letter key, which picks the path. Id 0 gives key
                        // "aaaaaaaa" and the path <images>/aa/aa/aaaaaaaa plus the format's
                        // extension.
                        imagepath = _MakeImagePath(ImageIdToImageKey(imageid), extension);
                    });

                    if (imagepath == null)
                    {
                        // Image DB torn down mid-call (teardown/reboot)
                        cx.Post(() => cb_result(Status.NotAvailable));
                        return;
                    }

                    // The two-level directory for this key is created on first use.
                    var info = new DirectoryInfo(Path.GetDirectoryName(imagepath));
                    if (!info.Exists)
                        info.Create();

                    // Write directly to disk.
                    using (FileStream stream = File.Open(imagepath, FileMode.Create, FileAccess.Write))
                        stream.Write(imagebytes.Data, 0, imagebytes.Length);

                    // Records the detected size and format. The sizes list starts empty because no
                    // scaled copies exist yet.
                    var dbimage = new MPImage
                    {
                        imageId = imageid,
                        uri = url,
                        localImage = new MPLocalImage
                        {
                            originalWidth = w,
                            originalHeight = h,
                            originalFormat = format.ToString(),
                            sizes = Array.Empty<MPLocalImageSize>()
                        }
                    };
                    image = new Image(dbimage);

                    // Hook point (tests only): after the write to disk and before the
                    // image is stored.
                    BeforeStoreForTests?.Invoke();

                    var stored = false;
                    // The store runs on the media thread and under `_lock`, so TryGetImage on any
                    // thread sees the database record and the cached Image appear together.
                    _state.MediaThread.SendSafe(() =>
                    {
                        lock (_lock)
                        {
                            if (_db != db)
                                return;     // teardown raced this call

                            db.PutImage(dbimage);
                            _inmem_images[imageid] = image;
                            stored = true;
                        }
                    });

                    if (!stored)
                    {
                        // When teardown won the race, the new original is deleted so that no file
                        // is left without a record.
                        try { File.Delete(imagepath); } catch { }
                        cx.Post(() => cb_result(Status.NotAvailable));
                        return;
                    }

                    cx.Post(() => cb_result(image));
                }
                catch (Exception e)
                {
                    Eldelin.Debug.WriteError("[broker/images] addimage failed: " + e);
                    // Errors inside this block, such as I/O failures or an id too large for an
                    // eight-letter key, are reported as InvalidArgument.
                    cx.Post(() => cb_result(Status.InvalidArgument));
                }
            });
        }

        // To support api-side image request from core like album cover images, we need to do these cache roundtrips
        // at the caller's request immediately.
        public async Task<Result<Image>> GetMetadataAlbumCoverStub(Sooid albumid)
        {
            // Must be entered on the media thread.
            _state.MediaThread.Check();
            var url = ImageCache.GetMetadataAlbumCoverUrl(albumid);
            var db = _db;
            if (db == null)
                return Status.NotAvailable;

            Image existingImage = null;
            // we have not implemented the fetched-time verification here, but it is ok since we do not have user
            // uploaded images for album covers yet.
            lock (_lock)
            {
                // An existing stub is reused as-is only when it already has both original
                // dimensions. Otherwise a HEAD request fills them in, and the id is kept (see
                // imageid below).
                if (db.TryGetImageId(url, out var existingImageId)
                    && TryGetImage(existingImageId, out existingImage)
                    && existingImage.OriginalWidth != null
                    && existingImage.OriginalHeight != null)
                {
                    return existingImage;
                }
            }

            // The size placeholder becomes "256sq" and the scheme is swapped for the image server
            // root, giving a fetchable URL. HEAD reads only the headers, which carry the
            // dimensions and features.
            var headUrl = url.Replace("__ZALSABEX_IMAGE_SIZE__", "256sq").Replace("zalsabex://", ImageCache.ImageServerRoot);
            using var result = await EasyHttp.QueryAsync(HttpMethod.Head, new EasyHttp.Params
            {
                Url = headUrl,
            });
            
            // 404 maps to NotFound. Any status other than 200 or 204 is logged and reported as
            // UnexpectedError.
            if (result.StatusCode == 404)
            {
                return Status.NotFound;
            }
            else if (result.StatusCode != 200 && result.StatusCode != 204)
            {
                Log.WriteWarning($"[broker/images] unexpected error HEAD'ing {url}: statuscode={result.StatusCode}");
                return Status.UnexpectedError;
            }

            // `db` was captured before the await, so this detects a rebind that happened while the
            // request was in flight.
            if (_db != db)
                return Status.NotAvailable;     // torn down while the HEAD request was in flight

            // Reusing the existing id makes PutImage overwrite the incomplete record instead of
            // creating a second record for the same URL.
            var imageid = existingImage?.ImageId ?? db.GenerateImageId();
            var headers = ImageCacheResponseHeaders.Parse(result.Headers);
            var upstreamImage = new MPImage
            {
                imageId = imageid,
                uri = url,
                remoteImage = new MPRemoteImage
                {
                    originalWidth = headers.OriginalWidth,
                    originalHeight = headers.OriginalHeight,
                    features = headers.Features,
                    sizes = Array.Empty<MPRemoteImageSize>()
                }
            };
            var upstreamImageStub = new Image(upstreamImage);
            // The database write and the cache update happen under one lock, matching the rule
            // kept by AddImage.
            lock (_lock)
            {
                db.PutImage(upstreamImage);
                _inmem_images[upstreamImage.imageId] = upstreamImageStub;
            }
            return upstreamImageStub;
        }

        /// <summary>
        /// Returns the known image for a URL, or creates a remote stub with no dimensions and no
        /// network access. Must be called on the media thread.
        /// </summary>
        public Image GetMetadataImageStubNoFetch(string url, string defaultAspect = null)
        {
            _state.MediaThread.Check();
            if (_db == null)
                return null;

            if (_db.TryGetImageId(url, out var existingImageId) && TryGetImage(existingImageId, out var existingImage))
            {
                return existingImage;
            }
            else 
            {
                // A new id is allocated only when the URL is unknown or its record fails to load.
                var imageid = _db.GenerateImageId();
                var defaultMpImage = new MPImage
                {
                    imageId = imageid,
                    uri = url,
                    remoteImage = new MPRemoteImage
                    {
                        sizes = Array.Empty<MPRemoteImageSize>(),
                        defaultAspect = defaultAspect,
                    }
                };
                var defaultImageStub = new Image(defaultMpImage);
                lock (_lock)
                {
                    _db.PutImage(defaultMpImage);
                    _inmem_images[defaultMpImage.imageId] = defaultImageStub;
                }
                return defaultImageStub;
            }
        }

        /// <summary>
        /// Performer photos get a "16by7" default aspect and avatars "1by1", written in the same
        /// "NbyM" form that ComputePhysicalSize splits on "by". Album covers get none.
        /// </summary>
        public Image GetMetadataPerformerPhoto(Sooid performerid)
        {
            var url = ImageCache.GetMetadataPerformerPhotoUrl(performerid);
            return GetMetadataImageStubNoFetch(url, defaultAspect: "16by7");
        }

        public Image GetMetadataPerformerAvatar(Sooid performerid)
        {
            var url = ImageCache.GetMetadataPerformerAvatarUrl(performerid);
            return GetMetadataImageStubNoFetch(url, defaultAspect: "1by1");
        }

        public Image GetMetadataAlbumCover(Sooid albumid)
        {
            var url = ImageCache.GetMetadataAlbumCoverUrl(albumid);
            return GetMetadataImageStubNoFetch(url);
        }

        // Find the largest image by area from a collection of image ids
        public bool TryGetBestImage(IEnumerable<long> ids, out Image best)
        {
            // Starting at -1 lets even a zero-area image win the first comparison. On ties the
            // earlier id is kept, so areas 100, 400, 400 select the second id.
            var maxArea = -1;
            best = null;
            foreach (var id in ids)
            {
                if (TryGetImage(id, out var image))
                {
                    if (image.Area > maxArea)
                    {
                        maxArea = image.Area;
                        best = image;
                    }
                }
            }
            return best != null;
        }

        public static string ImageIdToImageKey(long imageid)
        {
            // Writes the id in base 26, least significant digit first, as exactly eight letters
            // a–z. Id 27 gives 27 % 26 = 1 → 'b', then 27 / 26 = 1 → 'b', then six 'a':
            // "bbaaaaaa".
            var mine = imageid;
            var dest = new StringBuilder();

            while (dest.Length < 8)
            {
                dest.Append((char)('a' + (mine % 26)));
                mine /= 26;
            }

            // Any remainder after eight digits means the id needs more than eight letters (above
            // 26^8 − 1 = 208,827,064,575), so it is rejected.
            if (mine > 0)
                throw new InvalidOperationException();
            
            return dest.ToString();
        }

        public static long ImageKeyToImageId(string imagekey)
        {
            // Inverse of ImageIdToImageKey. It reads from the last character because that one is
            // the most significant digit. "bbaaaaaa" gives 0 … then 1, then 1×26 + 1 = 27.
            // Characters are not checked to lie between 'a' and 'z'.
            if (imagekey.Length != 8)
                throw new ArgumentException();

            var ret = 0L;
            ret = (ret * 26) + (imagekey[7] - 'a');
            ret = (ret * 26) + (imagekey[6] - 'a');
            ret = (ret * 26) + (imagekey[5] - 'a');
            ret = (ret * 26) + (imagekey[4] - 'a');
            ret = (ret * 26) + (imagekey[3] - 'a');
            ret = (ret * 26) + (imagekey[2] - 'a');
            ret = (ret * 26) + (imagekey[1] - 'a');
            ret = (ret * 26) + (imagekey[0] - 'a');
            return ret;
        }

        // Get an internal image object from an image id
        public bool TryGetImage(long imageid, out Image ret)
        {
            // Looks in the cache first, then the database. A database hit is cached, so later
            // calls return the same Image instance.
            lock (_lock)
            {
                // A null `_db` here means teardown, or a call before Init. The lookup fails
                // without touching the database.
                if (_db == null)
                {
                    // Teardown, or called before collection inits (on room selection)
                    ret = null;
                    return false;
                }

                if (_inmem_images.TryGetValue(imageid, out ret))
                    return true;

                if (_db.TryGetImage(imageid, out var dbimage))
                {
                    ret = new Image(dbimage);
                    _inmem_images[imageid] = ret;
                    return true;
                }

                ret = null;
                Log.WriteDebug("FAILED TO GET IMAGE " + imageid + " :(");
                return false;
            }
        }

        public Image GetImage(long? imageid)
        {
            // A null id yields null. Otherwise the result is whatever TryGetImage produced, which
            // is null on a miss.
            if (imageid == null)
                return null;

            TryGetImage(imageid.Value, out var ret);
            return ret;
        }

        // Rewrites a local image original from in-hand bytes.
        internal static bool TryHealOriginal(string imagepath, byte[] data, int length)
        {
            // Returns true when the write succeeded, or when a file is at the path even though
            // this write failed.
            try
            {
                var dir = new DirectoryInfo(Path.GetDirectoryName(imagepath));
                if (!dir.Exists)
                    dir.Create();

                WriteFileAtomic(imagepath, data, length);
                return true;
            }
            catch
            {
                return File.Exists(imagepath);
            }
        }

        // write-then-publish, never a truncating overwrite, so a concurrent
        // reader (GetImageData) cannot see a half-written original
        internal static void WriteFileAtomic(string path, byte[] data, int length)
        {
            // The temp name sits beside the target with a unique suffix. CreateNew fails instead
            // of overwriting if that name already exists.
            var tempPath = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
            try
            {
                using (FileStream stream = File.Open(tempPath, FileMode.CreateNew, FileAccess.Write))
                {
                    stream.Write(data, 0, length);
                    // Flush(true) pushes the bytes to disk before the file is published under its
                    // final name.
                    stream.Flush(true);
                }
                AtomicFile.Publish(tempPath, path);
            }
            catch
            {
                // On any failure the temp file is removed and the original exception is rethrown.
                try { File.Delete(tempPath); } catch { }
                throw;
            }
        }

        /// <summary>
        /// Local images whose original file is gone return null. Remote images are returned without
        /// a file check.
        /// </summary>
        public Image GetImageVerified(long imageid)
        {
            if (!TryGetImage(imageid, out var image))
                return null;

            if (_TryGetLocalOriginalPath(image, out var imagePath) && !File.Exists(imagePath))
                return null;

            return image;
        }

        /// <summary>
        /// Seven days, or 604,800 seconds, is sent as CacheMaxAge on every local-image response
        /// from GetImageData.
        /// </summary>
        static readonly int LocalImageMaxAge = (int)TimeSpan.FromDays(7).TotalSeconds;

        public void Dispose()
        {
            _db.Dispose();
        }
        // In-memory image streams

        public class RenderImageResult
        {
            /// <summary>
            /// When SourceImageETagMatch is true, no other member is set and the caller's copy is
            /// still current.
            /// </summary>
            public ImageFormat Format { get; set; }
            public ByteBuffer Data { get; set; }
            public string SourceImageETag { get; set; }
            public bool SourceImageETagMatch { get; set; }
        }

        /// <summary>
        /// Only images with a Url are rendered; for others the method returns without calling
        /// cb_result. It is async void, so the result reaches the caller only through cb_result.
        /// </summary>
        public async void RenderImage(Zalsabex.Broker.Api.Image image, string aspect, ImageFormat? format, ImageScaleMode scale_mode, int? desired_width, int? desired_height, int? constrain_width, int? constrain_height, int? blur_radius, ResultCallback<RenderImageResult> cb_result, string check_source_image_etag = null) {
            if (image.Url != null) {
                // The size token is the larger requested side, defaulting to 1024. Desired 300×200
                // gives "300"; with aspect "1by1" it gives "1by1_300".
                var size = Math.Max(desired_width ?? 1024, desired_height ?? 1024).ToString();
                if (aspect != null) {
                    size = $"{aspect}_{size}";
                }
                var url = image.Url.Replace("__ZALSABEX_IMAGE_SIZE__", size);
                url = url.Replace("broker://", Modules.Core.Api.LocalBaseUrl);
                try {
                    // If-None-Match is sent only when the caller supplies an ETag. Gzip is off so
                    // the body is the raw image bytes.
                    using (var res = await EasyHttp.GetAsync(new() {
                        Url = url,
                        Headers = check_source_image_etag != null ? new Dictionary<string, string> { { "If-None-Match", check_source_image_etag } } : null,
                        AllowGzipCompression = false
                    })) {
                        // A 304 means the caller's copy matches, so nothing is decoded.
                        if (res.StatusCode == 304) {
                            cb_result(new RenderImageResult { SourceImageETagMatch = true });
                            return;
                        }
                        if (res.StatusCode == 200) {
                            ByteBuffer bb;
                            using (var bbs = new ByteBufferStream()) {
                                await res.GetStream().CopyToAsync(bbs);
                                // Retain keeps the buffer alive after the stream is disposed. The
                                // matching Release runs after _FinishRenderImage returns.
                                bb = bbs.Buffer.Retain();
                            }
                            var source_image_etag = res.Headers?.Get("ETag");
                            var orig_size = res.Headers?.Get("original-size");
                            // Decoding and scaling move to the thread pool. cx is where the result
                            // is delivered.
                            CallingThread.Current.DoThreadPoolWork(cx => {
                                format = Meltelio.Utils.DetectFormat(bb.Data, bb.Length, out var origw, out var origh, out _);
                                // The format argument is overwritten: the output is JPEG when the
                                // source is JPEG, and PNG for anything else.
                                format = format == ImageFormat.Jpeg ? ImageFormat.Jpeg : ImageFormat.Png;
                                int? origw_from_header = null;
                                int? origh_from_header = null;
                                if (orig_size != null) {
                                    // A header such as "2000x1500" replaces the decoded size only
                                    // when its area is smaller. With a decoded size of 1024×768,
                                    // 2000x1500 is ignored and 512x384 is used.
                                    var parts = orig_size.Trim().Split('x');
                                    if (parts.Length == 2) {
                                        try {
                                            int x = Base.Utils.ParseInt(parts[0]);
                                            int y = Base.Utils.ParseInt(parts[1]);
                                            // NOTE: This is dubious, because the original size may be larger than what we're getting, but we're still changing the scaling code below
                                            if (x * y < origw * origh) {
                                                origw_from_header = x;
                                                origh_from_header = y;
                                            }
                                        } catch (FormatException) {
                                            Log.WriteWarning("[broker/images] failed to parse original size of image: " + orig_size);
                                        }
                                    }
                                }
                                // A null header-derived size lets _FinishRenderImageToBitmap fall
                                // back to the decoded bitmap's own dimensions.
                                _FinishRenderImage(bb, origw_from_header, origh_from_header, format.Value, scale_mode, desired_width, desired_height, constrain_width, constrain_height, blur_radius, cx, cb_result, source_image_etag, check_source_image_etag);
                                bb.Release();
                            });
                        } else if (res.StatusCode == 404) {
                            // 404 maps to NotFound. Other statuses become NetworkError carrying
                            // the HTTP code.
                            cb_result(Status.NotFound);
                        } else {
                            Log.WriteWarning("[broker/images] while downloading image: got HTTP " + res.StatusCode);
                            cb_result(new Result<RenderImageResult>(Status.NetworkError, "HTTP:" + res.StatusCode));
                        }
                    }
                } catch (Exception error) {
                    Log.WriteWarning("[broker/images] while downloading image: " + error);
                    // Exceptions from the request or the body read are reported as NetworkError
                    // with their message.
                    cb_result(new Result<RenderImageResult>(Status.NetworkError, error.Message));
                }
            }
        }

        private void _FinishRenderImage(ByteBuffer imagebytes, int? original_width_n, int? original_height_n, ImageFormat format, ImageScaleMode scale_mode, int? desired_width_n, int? desired_height_n, int? constrain_width_n, int? constrain_height_n, int? blur_radius_n, CallingThread cx, ResultCallback<RenderImageResult> cb_result, string source_image_etag = null, string check_source_image_etag = null) {
            // With no ETag header, the tag is the SHA-1 hex of the bytes. A match with the
            // caller's tag skips decoding entirely.
            source_image_etag = source_image_etag ?? System.Convert.ToHexStringLower(System.Security.Cryptography.SHA1.HashData(imagebytes.AsSpan()));
            if (source_image_etag == check_source_image_etag) {
                cx.Post(() => cb_result(new RenderImageResult { SourceImageETagMatch = true }));
                return;
            }
            // The bitmap callback is posted to cx, so the encoding below runs on cx's thread and
            // posts again to deliver the result.
            _FinishRenderImageToBitmap(imagebytes, original_width_n, original_height_n, scale_mode, desired_width_n, desired_height_n, constrain_width_n, constrain_height_n, blur_radius_n, cx, result => {
                if (result.IsSuccess) {
                    try {
                        using (var bmp = result.Value) {
                            using (var bbs = new ByteBufferStream()) {
                                // Save's returned object is disposed at once; the encoded bytes
                                // stay in the stream's buffer.
                                bmp.Save(bbs, format).Dispose();
                                var returnvalue = new RenderImageResult {
                                    Format = format,
                                    Data = bbs.Buffer.Retain(),
                                    SourceImageETag = source_image_etag,
                                };
                                cx.Post(() => cb_result(returnvalue));
                            }
                        }
                    } catch (Exception error) {
                        Log.WriteWarning($"while rendering image: {error}");
                        cx.Post(() => cb_result(Status.UnexpectedError));
                    }
                } else {
                    // The failure is forwarded directly because this callback is already running
                    // on cx.
                    cb_result(new Result<RenderImageResult>(result));
                }
            });
        }

        private void _FinishRenderImageToBitmap(ByteBuffer imagebytes, int? original_width_n, int? original_height_n, ImageScaleMode scale_mode, int? desired_width_n, int? desired_height_n, int? constrain_width_n, int? constrain_height_n, int? blur_radius_n, CallingThread cx, ResultCallback<Bitmap> cb_result) {
            try {
                // int.MaxValue is passed as both advisory limits, so the decode requests no size
                // cap.
                var bmp = Bitmap.FromByteBuffer(imagebytes, advisory_max_w: int.MaxValue, advisory_max_h: int.MaxValue);
                // Sizes taken from the header take precedence over the decoded size when computing
                // scale factors.
                var original_width = original_width_n ?? bmp.Width;
                var original_height = original_height_n ?? bmp.Height;
                var desired_width = desired_width_n ?? original_width;
                var desired_height = desired_height_n ?? original_height;
                // Constraints only shrink the target. Desired 800 with constraint 500 gives 500.
                if (constrain_width_n != null) {
                    desired_width = Math.Min(constrain_width_n.Value, desired_width);
                }
                if (constrain_height_n != null) {
                    desired_height = Math.Min(constrain_height_n.Value, desired_height);
                }
                var blur_radius = blur_radius_n ?? 0;
                switch (scale_mode) {
                    // None and Stretch both scale straight to the desired size and ignore the
                    // aspect ratio.
                    case ImageScaleMode.None: {
                        var w = desired_width;
                        var h = desired_height;
                        if (w != bmp.Width || h != bmp.Height) {
                            bmp.Scale(w, h);
                        }
                        break;
                    }
                    case ImageScaleMode.Fit: {
                        // Fit uses the smaller factor, so the whole image fits. A 1000×500
                        // original into 300×300 gives factor 0.3 and 300×150.
                        var scale = Math.Min((double)desired_width / original_width, (double)desired_height / original_height);
                        var w = (int)(original_width * scale);
                        var h = (int)(original_height * scale);
                        if (w != bmp.Width || h != bmp.Height) {
                            bmp.Scale(w, h);
                        }
                        break;
                    }
                    case ImageScaleMode.Fill: {
                        // Fill uses the larger factor, then crops the overflow from the centre. A
                        // 1000×500 original into 300×300 gives factor 0.6, 600×300, and a crop
                        // starting at x = 150.
                        var scale = Math.Max((double)desired_width / original_width, (double)desired_height / original_height);
                        var w = (int)(original_width * scale);
                        var h = (int)(original_height * scale);
                        if (w != bmp.Width || h != bmp.Height) {
                            bmp.Scale(w, h);
                            if (w > desired_width) {
                                bmp.Crop((w - desired_width) / 2, 0, desired_width, desired_height);
                            } else if (h > desired_height) {
                                bmp.Crop(0, (h - desired_height) / 2, desired_width, desired_height);
                            }
                        }
                        break;
                    }
                    case ImageScaleMode.Stretch: {
                        var w = desired_width;
                        var h = desired_height;
                        if (w != bmp.Width || h != bmp.Height) {
                            bmp.Scale(w, h);
                        }
                        break;
                    }
                }
                // Two box-blur passes at the same radius are applied when the radius is positive.
                if (blur_radius > 0) {
                    // NOTE: Not great but works pretty well. To get a true Gaussian blur, box blur multiple times.
                    bmp.BoxBlur(blur_radius);
                    bmp.BoxBlur(blur_radius);
                }
                // Ownership of the bitmap passes to the callback, which disposes it.
                cx.Post(() => cb_result(bmp));
            } catch (Exception error) {
                Eldelin.Debug.WriteWarning("[broker/images] in GetDisplayImageBytes, error when loading/scaling: {0}", error);
                cx.Post(() => cb_result(new Result<Bitmap>(Status.UnexpectedError, error.Message)));
            }
        }

        /// <summary>
        /// Local images are scaled from the original dimensions stored in their database record.
        /// </summary>
        private (int width, int height) ComputePhysicalSize(MPLocalImage image, ImageScaleSpec scaleSpec)
        {
            return ComputePhysicalSize(image.originalWidth, image.originalHeight, scaleSpec);
        }

        /// <summary>
        /// Returns the target pixel size for a spec; a null spec keeps the input size. Default mode
        /// fits the longer side to Size, while Width and Height fix that side.
        /// </summary>
        private (int width, int height) ComputePhysicalSize(int width, int height, ImageScaleSpec scaleSpec)
        {
            // No scaling, return the original size
            if (scaleSpec == null)
                return (width, height);

            var trueWidth = scaleSpec.Size;
            if (scaleSpec.AspectRatio != null)
            {
                // We need to figure out the width and the height of the image.
                var aspectRatioSplit = scaleSpec.AspectRatio.Split(_aspect_seperators, StringSplitOptions.None);
                // "16by7" splits on "by" into 16 and 7. With Size 1024 in Default mode the longer
                // part is the width, giving (1024, 1024×7/16 = 448). Height mode gives (2340,
                // 1024).
                double part_a = Base.Utils.ParseInt(aspectRatioSplit[0]);
                double part_b = Base.Utils.ParseInt(aspectRatioSplit[1]);

                if (scaleSpec.ScaleMode == ImageScaleSpec.Mode.Default)
                {
                    // Whichever one is higher, use that as the 'size' of the image
                    return part_a > part_b ? (scaleSpec.Size, (int)(scaleSpec.Size * part_b / part_a)) : ((int)(scaleSpec.Size * part_a / part_b), scaleSpec.Size);
                }
                else if (scaleSpec.ScaleMode == ImageScaleSpec.Mode.Width)
                {
                    return (scaleSpec.Size, (int)(scaleSpec.Size * part_b / part_a));
                }
                else if (scaleSpec.ScaleMode == ImageScaleSpec.Mode.Height)
                {
                    return ((int)(scaleSpec.Size * part_a / part_b), scaleSpec.Size);
                }
                else
                {
                    throw new ArgumentException("unsupported scale mode");
                }
            }
            else
            {
                if (scaleSpec.ScaleMode == ImageScaleSpec.Mode.Default)
                {
                    // Whichever one is higher, use that as the 'size' of the image
                    double scale = (double)scaleSpec.Size / Math.Max(width, height);
                    return ((int)(scale * width), (int)(scale * height));
                }
                else if (scaleSpec.ScaleMode == ImageScaleSpec.Mode.Width)
                {
                    // Width mode fixes the width. A 2000×1000 original with size 400 gives scale
                    // 0.2 and (400, 200).
                    double scale = (double)scaleSpec.Size / width;
                    return ((int)(scale * width), (int)(scale * height));
                }
                else if (scaleSpec.ScaleMode == ImageScaleSpec.Mode.Height)
                {
                    double scale = (double)scaleSpec.Size / height;
                    return ((int)(scale * width), (int)(scale * height));
                }
                else
                {
                    throw new ArgumentException("unsupported scale mode");
                }
            }
        }

        public async Task<ImageDataResult> GetImageData(long imageId, ImageScaleSpec scaleSpec = null, bool enableQuickAndDirty = false)
        {
            // Needs both the cached Image (returned to the caller) and the raw database record,
            // which drives the local/remote choice and carries cache metadata.
            if (!TryGetImage(imageId, out var image) || !_db.TryGetImage(imageId, out var dbImage))
                return new ImageDataResult { Status = Status.NotFound };

            var key = ImageIdToImageKey(imageId);
            // Local originals keep the extension of their stored format. ".jpg" is used otherwise.
            var ext = dbImage?.localImage != null ? ImageUtils.GetExtension(Base.Utils.Parse<ImageFormat>(dbImage.localImage.originalFormat)) : ".jpg";

            var specString = scaleSpec?.ToString();
            // Scaled copies are cached as JPEG under the ImageDatabase's cache tree, named by key
            // and the spec's string form.
            var cachePath = _db.MakeCachePath(key, $".{scaleSpec}.jpg");
            var now = DateTime.UtcNow;

            // The helper records what happened. The finally block logs it on every exit.
            var loghelper = new GetImageDataLogHelper { ImageId = imageId, ScaleSpec = specString, Key = key, CachePath = cachePath };
            try
            {
            // This dbImage is a local image, that is, an image that the user had uploaded (usually from cover art lookups)
            if (dbImage.localImage != null)
            {
                loghelper.IsLocal = true;
                // A cached scaled copy is served only when the record lists that spec and the file
                // exists.
                var size = dbImage.localImage.sizes.FirstOrDefault(x => x.size == specString);
                if (size != null && File.Exists(cachePath))
                {
                    loghelper.GotLocalFromCache = true;
                    var data = ByteBuffer.FromFile(cachePath);
                    return new ImageDataResult
                    {
                        Status = Status.Success,
                        Image = image,
                        ETag = Convert.ToHexStringLower(System.Security.Cryptography.SHA1.HashData(data.AsSpan())),
                        CacheMaxAge = LocalImageMaxAge,
                        Data = data,
                        ContentType = "image/jpeg",
                    };
                }
                var imagepath = _MakeImagePath(key, ext);
                // A record with no original file on disk is NotFound, not an error.
                if (!File.Exists(imagepath))
                {
                    loghelper.MissingLocalImage = true;
                    return new ImageDataResult { Status = Status.NotFound };
                }
                // With no spec, the original bytes are returned unchanged, with a content type
                // matching their extension.
                if (scaleSpec == null)
                {
                    var data = ByteBuffer.FromFile(imagepath);
                    return new ImageDataResult
                    {
                        Status = Status.Success,
                        Image = image,
                        ETag = Convert.ToHexStringLower(System.Security.Cryptography.SHA1.HashData(data.AsSpan())),
                        CacheMaxAge = LocalImageMaxAge,
                        Data = data,
                        ContentType = ImageUtils.GetContentType(ext)
                    };
                } else {
                    // The target size comes from the spec applied to the stored original
                    // dimensions.
                    var (desiredWidth, desiredHeight) = ComputePhysicalSize(dbImage.localImage, scaleSpec);

                    loghelper.DidScaleLocal = true;
                    var scaleSw = Stopwatch.StartNew();
                    using (var bmp = Bitmap.FromByteBuffer(ByteBuffer.FromFile(imagepath), advisory_max_w: int.MaxValue, advisory_max_h: int.MaxValue))
                    {
                        {
                            // Fill then crop. A 1200×800 original to 500×500 gives factor
                            // max(0.417, 0.625) = 0.625, so 750×500, cropped from x = 125.
                            var scale = Math.Max((double)desiredWidth / dbImage.localImage.originalWidth, (double)desiredHeight / dbImage.localImage.originalHeight);

                            // Math.Max raises a side that truncation left short of the target, so
                            // the crop never asks for more pixels than exist.
                            var w = Math.Max((int)(dbImage.localImage.originalWidth * scale), desiredWidth);
                            var h = Math.Max((int)(dbImage.localImage.originalHeight * scale), desiredHeight);
                            if (w != bmp.Width || h != bmp.Height) {
                                bmp.Scale(w, h);
                                // (else) if scaling is fit (i.e. does not crop) then we should not crop, but it does now
                                if (w > desiredWidth) {
                                    bmp.Crop((w - desiredWidth) / 2, 0, desiredWidth, desiredHeight);
                                } else if (h > desiredHeight) {
                                    bmp.Crop(0, (h - desiredHeight) / 2, desiredWidth, desiredHeight);
                                }
                            }
                        }

                        using (var bbs = new ByteBufferStream())
                        {
                            // Scaled local output is always JPEG. Its ETag is the SHA-1 hex of the
                            // encoded bytes.
                            bmp.Save(bbs, ImageFormat.Jpeg).Dispose();
                            var data = bbs.Buffer.Retain();
                            loghelper.LocalScalingTime = scaleSw.Elapsed;
                            loghelper.Log();
                            return new ImageDataResult
                            {
                                Status = Status.Success,
                                Image = image,
                                ETag = Convert.ToHexStringLower(System.Security.Cryptography.SHA1.HashData(data.AsSpan())),
                                CacheMaxAge = LocalImageMaxAge,
                                Data = data,
                                ContentType = "image/jpeg"
                            };
                        }
                    }
                }
            }
            else if (dbImage.remoteImage != null) 
            {
                loghelper.IsRemote = true;
                // Remote images with no spec are fetched at size "1024".
                if (String.IsNullOrEmpty(specString))
                    specString = "1024";

                var size = dbImage.remoteImage.sizes.FirstOrDefault(x => x.size == specString);
                // A cached copy is served while fresh, or even when stale if quick-and-dirty is
                // allowed. IsQuickAndDirty tells the caller it was stale.
                if (size != null && (now < size.cacheExpiration || enableQuickAndDirty) && File.Exists(cachePath))
                {
                    loghelper.GotRemoteFromCache = true;
                    loghelper.Log();
                    return new ImageDataResult
                    {
                        Status = Status.Success,
                        Image = image,
                        ETag = size.etag,
                        CacheMaxAge = (int)(size.cacheExpiration - now).TotalSeconds,
                        Data = ByteBuffer.FromFile(cachePath),
                        ContentType = "image/jpeg",
                        OriginalWidth = scaleSpec?.AspectRatio == null ? dbImage.remoteImage.originalWidth : null,
                        OriginalHeight = scaleSpec?.AspectRatio == null ? dbImage.remoteImage.originalHeight : null,
                        Features = dbImage.remoteImage.features == null ? null : MessagePack.MessagePackSerializer.SerializeToJson(dbImage.remoteImage.features),
                        IsQuickAndDirty = now >= size.cacheExpiration,
                    };
                }
                // The stored URI is turned into a real request URL by filling the size placeholder
                // and swapping the scheme for the image server root.
                var url = dbImage.uri.Replace("__ZALSABEX_IMAGE_SIZE__", specString).Replace("zalsabex://", ImageCache.ImageServerRoot);
                var requestHeaders = new Dictionary<string, string>();
                // A conditional GET is sent only when there is both a stored ETag and a cached
                // file to fall back on.
                if (size?.etag != null && File.Exists(cachePath))
                {
                    requestHeaders["If-None-Match"] = size.etag;
                }
                var fetchsw = Stopwatch.StartNew();
                loghelper.RemoteUrl = url;
                using (var response = await EasyHttp.QueryAsync(HttpMethod.Get, new()
                {
                    Url = url,
                    Headers = requestHeaders,
                    Trace = false,
                    AllowGzipCompression = false,
                    MinConnectionLimit = 32,
                }))
                {
                    loghelper.RemoteStatusCode = response.StatusCode;
                    loghelper.RemoteFetchTime = fetchsw.Elapsed;
                    if (response.StatusCode == 404)
                    {
                        loghelper.Log();
                        // Subscribers are told which id the server no longer has before NotFound
                        // is returned.
                        ImageNotFoundEvent.Invoke(h => h(imageId));

                        return new ImageDataResult { Status = Status.NotFound };
                    }
                    else if (response.StatusCode == 304) // ETag matches
                    {
                        var notmodifiedheaders = ImageCacheResponseHeaders.Parse(response.Headers);
                        // A 304 extends the cached entry using the response's expiry, or one day
                        // from now if none is given, then persists the record.
                        size.cacheExpiration = notmodifiedheaders.CacheExpiration ?? now + TimeSpan.FromDays(1);
                        size.lastFetch = now;
                        // dbImage object is passed by reference and is shared with GetImage, meaning that size is also updated.
                        _db.PutImage(dbImage);
                        return new ImageDataResult
                        {
                            Status = Status.Success,
                            Image = image,
                            ETag = size.etag,
                            CacheMaxAge = (int)(size.cacheExpiration - now).TotalSeconds,
                            Data = ByteBuffer.FromFile(cachePath),
                            ContentType = "image/jpeg",
                            OriginalWidth = scaleSpec?.AspectRatio == null ? dbImage.remoteImage.originalWidth : null,
                            OriginalHeight = scaleSpec?.AspectRatio == null ? dbImage.remoteImage.originalHeight : null,
                            Features = dbImage.remoteImage.features == null ? null : MessagePack.MessagePackSerializer.SerializeToJson(dbImage.remoteImage.features)
                        };
                    }
                    else if (response.StatusCode != 200)
                    {
                        var error = "<unknown error>";
                        try
                        {
                            error = await response.GetStringAsync();
                        }
                        catch (Exception e) 
                        {
                            error = "<couldn't get content: " + e.Message + ">";
                        }

                        Log.WriteWarning($"[broker/images] unexpected error GET'ing {url}: statuscode={response.StatusCode} error={error}");

                        // On other HTTP errors, a cached copy of this size is still served,
                        // however stale.
                        if (size != null && File.Exists(cachePath))
                        {
                            return new ImageDataResult
                            {
                                Status = Status.Success,
                                Image = image,
                                ETag = size.etag,
                                CacheMaxAge = (int)(size.cacheExpiration - now).TotalSeconds,
                                Data = ByteBuffer.FromFile(cachePath),
                                ContentType = "image/jpeg",
                                OriginalWidth = scaleSpec?.AspectRatio == null ? dbImage.remoteImage.originalWidth : null,
                                OriginalHeight = scaleSpec?.AspectRatio == null ? dbImage.remoteImage.originalHeight : null,
                                Features = dbImage.remoteImage.features == null ? null : MessagePack.MessagePackSerializer.SerializeToJson(dbImage.remoteImage.features)
                            };
                        }

                        return new ImageDataResult { Status = Status.UnexpectedError };
                    }

                    // We're doing a 200 OK here.
                    var headers = ImageCacheResponseHeaders.Parse(response.Headers);
                    // Sizes is copied into a mutable list and the old entry for this spec is
                    // removed; when there was none, Remove(null) changes nothing.
                    dbImage.remoteImage.sizes = dbImage.remoteImage.sizes.ToList();
                    dbImage.remoteImage.sizes.Remove(size);
                    size = new MPRemoteImageSize { size = specString, etag = headers.ETag };
                    {
                        // The expiry comes from the response headers, or defaults to one day from
                        // now.
                        size.cacheExpiration = headers.CacheExpiration ?? now + TimeSpan.FromDays(1);
                    }
                    size.lastFetch = now;
                    dbImage.remoteImage.sizes.Add(size);
                    dbImage.remoteImage.features = headers.Features;
                    dbImage.remoteImage.originalWidth = headers.OriginalWidth;
                    dbImage.remoteImage.originalHeight = headers.OriginalHeight;
                    // The metadata is saved before the body is read and written to the cache file.
                    _db.PutImage(dbImage);
                    // dbImage object is passed by reference and is shared with GetImage, meaning that size is also updated.
                    var data = await response.GetByteBufferAsync();
                    loghelper.RemoteContentLength = data.Length;
                    var creatorInfo = new DirectoryInfo(Path.GetDirectoryName(cachePath));
                    // The cache directory for this key is created on first use.
                    if (!creatorInfo.Exists)
                        creatorInfo.Create();
                    data.WriteToFile(cachePath);
                    return new ImageDataResult
                    {
                        Status = Status.Success,
                        Image = image,
                        ETag = size.etag,
                        CacheMaxAge = (int)(size.cacheExpiration - now).TotalSeconds,
                        Data = data,
                        OriginalWidth = scaleSpec?.AspectRatio == null ? dbImage.remoteImage.originalWidth : null,
                        OriginalHeight = scaleSpec?.AspectRatio == null ? dbImage.remoteImage.originalHeight : null,
                        Features = dbImage.remoteImage.features == null ? null : MessagePack.MessagePackSerializer.SerializeToJson(dbImage.remoteImage.features)
                    };
                }
            }
            else
            {
                // A record that is neither local nor remote cannot be served.
                return new ImageDataResult { Status = Status.UnexpectedError };
            }
            } finally {
                loghelper.Log();
            }
        }

        /// <summary>
        /// Collects facts from one GetImageData call. Log picks one of three trace formats: local,
        /// remote served from cache, or remote fetched.
        /// </summary>
        private class GetImageDataLogHelper
        {
            public long ImageId;
            public string ScaleSpec;
            public string Key;
            public string CachePath;

            public bool IsLocal;
            public bool GotLocalFromCache;
            public bool MissingLocalImage;
            public bool DidScaleLocal;
            public TimeSpan LocalScalingTime;

            public bool IsRemote;
            public TimeSpan RemoteFetchTime;
            public bool GotRemoteFromCache;
            public int RemoteStatusCode;
            public int RemoteContentLength;
            public string RemoteUrl;

            public void Log()
            {
                if (IsLocal)
                    Base.Log.WriteTrace($"GetImageData[Local](id={ImageId} spec={ScaleSpec} key={Key}) => gotfromcache={GotLocalFromCache} missinglocalimage={MissingLocalImage} didscale={DidScaleLocal} scaletime={(int)LocalScalingTime.TotalMilliseconds}), overalltime={(int)Overall.ElapsedMilliseconds}ms");
                else if (GotRemoteFromCache)
                    Base.Log.WriteTrace($"GetImageData[Remote](id={ImageId} spec={ScaleSpec} key={Key}) => got from cache overalltime={(int)Overall.ElapsedMilliseconds}ms");
                else
                    Base.Log.WriteTrace($"GetImageData[Remote](id={ImageId} spec={ScaleSpec} key={Key} uri={RemoteUrl}) => fetched in {(int)RemoteFetchTime.TotalMilliseconds}ms status={RemoteStatusCode} size={RemoteContentLength} overalltime={(int)Overall.ElapsedMilliseconds}ms");
            }

            /// <summary>
            /// Starts when the helper is built, so overall time covers the whole call.
            /// </summary>
            public Stopwatch Overall = Stopwatch.StartNew();
        }

        /// <summary>
        /// Splits aspect strings like "16by7" in ComputePhysicalSize.
        /// </summary>
        static readonly string[] _aspect_seperators = new string[] { "by" };

        /// <summary>
        /// Subscriptions are forwarded to ImageNotFoundEvent, which GetImageData raises on a remote
        /// 404.
        /// </summary>
        public event Action<long> ImageNotFound
        {
            add => ImageNotFoundEvent.Add(value);
            remove => ImageNotFoundEvent.Remove(value);
        }
        
        /// <summary>
        /// Callback form of the Task overload below. Being async void, it reports only through
        /// cb_result.
        /// </summary>
        public async void GetDisplayImageBytes (Api.Image image, ImageScaleSpec spec, ImageFormat format, ResultCallback<ByteBuffer> cb_result) {
            cb_result(await GetDisplayImageBytes(image, spec, format));
        }

        /// <summary>
        /// Ids go through GetImageData, plain URLs are fetched directly, and either result is then
        /// passed through FixScale. Exceptions, including FixScale's FormatException, become
        /// UnexpectedError.
        /// </summary>
        public async Task<Result<ByteBuffer>> GetDisplayImageBytes(Api.Image image, ImageScaleSpec spec = null, ImageFormat outputFormat = ImageFormat.Jpeg)
        {
            try
            {
                if (image == null)
                    return new Result<ByteBuffer>(Status.NotFound);

                if (image.ImageId != null)
                {
                    var result = await GetImageData(image.ImageId.Value, spec);
                    if (result.Status == Status.Success)
                    {
                        return new Result<ByteBuffer>(FixScale(result.Data));
                    }
                    return new Result<ByteBuffer>(result.Status);
                }
                
                if (image.Url != null)
                {
                    using (var res = await EasyHttp.GetAsync(new()
                    {
                        Url = image.Url,
                        AllowGzipCompression = false,
                    }))
                    {
                        if (res.StatusCode == 200)
                        {
                            return new Result<ByteBuffer>(FixScale(await res.GetByteBufferAsync()));
                        }
                        else if (res.StatusCode == 404)
                        {
                            return new Result<ByteBuffer>(Status.NotFound);
                        }
                        else
                        {
                            Log.WriteWarning($"[broker/images] unexpected error GET'ing {EasyHttp.SanitizeUrl(image.Url)}: statuscode={res.StatusCode}");
                            return new Result<ByteBuffer>(Status.UnexpectedError);
                        }
                    }
                }

                // An image with neither an id nor a URL is reported as InvalidArgument.
                return new Result<ByteBuffer>(Status.InvalidArgument);
            }
            catch (Exception e)
            {
                Log.WriteWarning($"[broker/images] in GetDisplayImageBytes: {e}");
                return new Result<ByteBuffer>(Status.UnexpectedError);
            }

            // A local function that captures spec and outputFormat from the enclosing call.
            ByteBuffer FixScale(ByteBuffer bb)
            {
                var format = Meltelio.Utils.DetectFormat(bb.Data, out var w, out var h, out _);
                if (format == ImageFormat.Unknown) {
                    throw new FormatException("invalid image bytes");
                }
                
                // A null spec keeps the detected size, so only a format change can force
                // re-encoding.
                var (w2, h2) = ComputePhysicalSize(w, h, spec);

                // Bytes already at the target size and in the output format are returned
                // unchanged.
                if (w == w2 && h == h2 && format == outputFormat)
                {
                    return bb;
                }

                using var bbs = new ByteBufferStream();
                using (var bmp = Bitmap.FromByteBuffer(bb, int.MaxValue, int.MaxValue))
                {
                    if (w != w2 || h != h2)
                    {
                        // Fill then crop. 800×600 to 400×400 ("1by1", size 400) gives factor
                        // 0.667, 533×400, cropped from x = 66.
                        var scale = Math.Max((double)w2 / w, (double)h2 / h);

                        var newW = (int)(w * scale);
                        var newH = (int)(h * scale);
                        if (newW != bmp.Width || newH != bmp.Height)
                        {
                            bmp.Scale(newW, newH);
                            // (else) if scaling is fit (i.e. does not crop) then we should not crop, but it does now
                            if (newW > w2)
                            {
                                bmp.Crop((newW - w2) / 2, 0, w2, h2);
                            }
                            else if (newH > h2)
                            {
                                bmp.Crop(0, (newH - h2) / 2, w2, h2);
                            }
                        }
                    }
                    // The bitmap is encoded in the requested output format, and the retained
                    // buffer outlives the stream.
                    bmp.Save(bbs, outputFormat).Dispose();
                    return bbs.Buffer.Retain();
                }
            }
        }
    }
}
