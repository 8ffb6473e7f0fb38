using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Timers;
using Timer = System.Timers.Timer;
using System.IO;

using Base.IO;
using Zalsabex.Media;
using Status = Zalsabex.Media.Status;
using Base;

namespace Zalsabex.Storage
{
    // TemporaryFileCache is primarily used for creating temporary file URIs for embedded album art;
    // we use them to create a file URI for the icon URI of a media file archive as one step towards
    // exposing an icon resource (embedded art / album cover) for a media file
    public class TemporaryFileCache
    {
        /// <summary>
        /// Lazy singleton: the nested class's static field is set on first access to Instance, and
        /// type initialization makes that thread-safe.
        /// </summary>
        public static TemporaryFileCache Instance
        {
            get
            {
                return Singleton.i;
            }
        }

        class Singleton
        {
            static internal readonly TemporaryFileCache i = new TemporaryFileCache();
        }

        // TempFile caching (in this case caching the knowledge that there exists a temporary file on disk containing certain embedded art)
        // so that different songs from the same album don't have to do all that work over and over again.

        const int PruneInterval = 60000;
        /// <summary>
        /// Entries older than five minutes are dropped on the next prune. Prunes run every 60
        /// seconds, so an entry lives between 5 and about 6 minutes.
        /// </summary>
        const int CacheLifeSpan = 5 * 60000; // 5 minutes

        private Timer _prunetimer;

        private class TemporaryFile
        {
            public DateTime DateCreated { get; private set; }
            public string Path { get; private set; }

            public TemporaryFile(string path)
            {
                this.Path = path;
                this.DateCreated = DateTime.Now;
            }
        }

        /// <summary>
        /// Keyed by the Base64 form of the image signature, so identical art from different tracks
        /// maps to one file. Every access holds a lock on this dictionary.
        /// </summary>
        Dictionary<string, TemporaryFile> _cache = new Dictionary<string, TemporaryFile>();

        private TemporaryFileCache()
        {
            _prunetimer = new Timer { Interval = PruneInterval };
            // The timer starts disabled and is enabled by the first AddPath.
            _prunetimer.Elapsed += (a, b) => _Prune();
        }

        public string GetPath(byte [] signature)
        {
            lock (_cache)
            {
                // A byte array has reference equality, so it is converted to a string to get a key
                // that compares by value.
                var sig = Convert.ToBase64String(signature);
                TemporaryFile file = null;
                // this can return null
                if (_cache.TryGetValue(sig, out file))
                    return file.Path;
                return null;
            }
        }

        public void AddPath(byte [] signature, string path)
        {
            lock (_cache)
            {
                var sig = Convert.ToBase64String(signature);
                // Adding a signature that is already present replaces the entry and resets its
                // age. The file it pointed to is not deleted.
                _cache[sig] = new TemporaryFile(path);

                if (!_prunetimer.Enabled) {
                    // Semi-lazily start cache pruning timer so we don't resort to an actual
                    // _Timer_ if no one's using embedded cover art
                    _prunetimer.Enabled = true; // Start it running
                }
            }
        }

        private void _Prune()
        {
            lock (_cache)
            {
                DateTime now = DateTime.Now;

                // The keys are copied first because entries are removed inside the loop.
                foreach (string path in new List<string>(_cache.Keys)) {
                    TemporaryFile f = _cache[path];
                    if ((now - f.DateCreated) > new TimeSpan(0, 0, 0, 0, CacheLifeSpan)) {
                        try {
                            // A delete error is swallowed and the entry is dropped anyway, so a
                            // file that could not be deleted is forgotten rather than retried.
                            File.Delete(f.Path);
                        } catch { }
                        _cache.Remove(path);
                    }
                }
                // The timer stops when the cache is empty and restarts on the next AddPath.
                if (_cache.Count == 0) {
                    // Shut down cleanup task if it's empty, to save resources
                    _prunetimer.Enabled = false;
                }
            }
        }
    }

    public static class TemporaryImageCache
    {
        private static bool _cleanedtemp = false;
        private static object _lock = new object();
        private static string _tempdir
        {
            get {
                return Path.Combine(AppEnvironmentAccess.AppEnvironment.TempPath, "zalsabex_storage_images");
            }
        }

        /// <summary>
        /// Returns a temp file path holding the cover image, or null on any failure. If the caller
        /// passes a cover, it is retained here, and each path through the method must release it
        /// once.
        /// </summary>
        public static string ExtractTagImage(string filepath, Tags tags, Media.MediaFile mediafile = null, ByteBuffer cover = null)
        {
            // we're gonna hold a strong reference to cover, so don't forget to release it
            if (cover != null)
                cover.Retain();

            byte [] signature = null;
            MediaFileType filetype;

            // With tags and a cover both given, the cover is the embedded art described by the
            // tags. Otherwise the cover is fetched through TagExtractionService.
            if (tags != null && cover != null)
            {
                // Tags refer to embedded cover art
                if (tags.CoverFormat == null)
                {
                    //Caching will not prevent us repeatedly attempting the cover extraction because we never actually end up with a file or signature to cache
                    StorageUtils.Logger.WriteWarning("requested image extraction from track with no embedded cover");
                    // This return comes after the Retain above with no Release.
                    return null;
                }
                signature = tags.CoverSignature;
                if (signature == null)
                {
                    // if Tags contains a CoverFormat it should always contain a CoverSignature but just in case
                    signature = StorageUtils.GetSignatureForImage(cover);
                    if (signature == null)
                    {
                        StorageUtils.Logger.WriteDebug("Failed to compute signature for embedded cover: " + filepath);
                        cover.Release();
                        return null;
                    }
                }
                filetype = StorageUtils.GetFileType(tags.CoverFormat.Value);
            }
            else
            {
                // Tags refer to separate file on disk
                Status status;
                if (mediafile != null)
                {
                    // On success, GetCover fills the cover. The comment below treats it as
                    // not populated when the status is not Success.
                    status = Zalsabex.Media.ServiceManager.TagExtractionService.GetCover(filepath, mediafile, out cover);
                }
                else
                {
                    status = Zalsabex.Media.ServiceManager.TagExtractionService.GetCover(filepath, out cover);
                }
                if (status != Status.Success)
                {
                    StorageUtils.Logger.WriteDebug("Failed to extract cover from '" + filepath + "': " + status.ToString());
                    // cover hasn't been populated so it shouldn't have refcount 1; nothing to release
                    return null;
                }
                try
                {
                    filetype = StorageUtils.GetImageFileType(cover);
                }
                catch
                {
                    StorageUtils.Logger.WriteWarning("Corrupt embedded image: " + filepath);
                    cover.Release();
                    return null;
                }

                signature = StorageUtils.GetSignatureForImage(cover);
                if (signature == null)
                {
                    StorageUtils.Logger.WriteDebug("Failed to compute signature for embedded cover: " + filepath);
                    cover.Release();
                    return null;
                }
            }

            // A cache hit reuses the existing file, so the new buffer is only released and nothing
            // is written.
            string path = TemporaryFileCache.Instance.GetPath(signature);
            if (path != null)
            {
                cover.Release();
                return path;
            }

            string extension = StorageUtils.GetExtensionForImageFileType(filetype);
            // The file name is taken from a new unique identifier plus the image-type extension.
            string outname = Guid.NewGuid().ToString("N") + extension;
            path = Path.Combine(_tempdir, outname);

            // Only a caller who passed tags without a cover reaches this point with a null cover,
            // so the image is fetched once more.
            if (cover == null)
            {
                var status = Zalsabex.Media.ServiceManager.TagExtractionService.GetCover(filepath, out cover);
                if (status != Status.Success)
                {
                    StorageUtils.Logger.WriteDebug("Failed to extract cover from '" + filepath + "': " + status.ToString());
                    return null;
                }
            }

            try
            {
                // Creating the directory and cleaning it share _lock, so CleanImageTempDirOnce
                // cannot delete the folder while it is being created.
                lock (_lock)
                {
                    Directory.CreateDirectory(_tempdir);
                }

                cover.WriteToFile(path);
                cover.Release();
            }
            catch
            {
                StorageUtils.Logger.WriteDebug("Can't write cover to tempdir: " + filepath);
                return null;
            }

            // The file is registered only after it has been written, so the cache never holds a
            // path to a half-written image.
            TemporaryFileCache.Instance.AddPath(signature, path);

            return path;
        }

        public static string CopyImageFromStream(Stream s)
        {
            byte [] signature = null;
            MediaFileType filetype;
            // The whole stream is read into memory before the image type is detected.
            ByteBuffer image = ByteBuffer.FromStream(s);

            try
            {
                filetype = StorageUtils.GetImageFileType(image);
            }
            catch
            {
                StorageUtils.Logger.WriteWarning("Corrupt image from stream");
                image.Release();
                return null;
            }

            signature = StorageUtils.GetSignatureForImage(image);
            if (signature == null)
            {
                StorageUtils.Logger.WriteDebug("Failed to compute signature from stream");
                image.Release();
                return null;
            }

            string path = TemporaryFileCache.Instance.GetPath(signature);
            if (path != null)
            {
                image.Release();
                return path;
            }

            string extension = StorageUtils.GetExtensionForImageFileType(filetype);
            string outname = Guid.NewGuid().ToString("N") + extension;
            path = Path.Combine(_tempdir, outname);

            try
            {
                lock (_lock)
                {
                    Directory.CreateDirectory(_tempdir);
                }
                image.WriteToFile(path);
                image.Release();
            }
            catch
            {
                StorageUtils.Logger.WriteDebug("Can't write cover to tempdir from stream");
                return null;
            }

            TemporaryFileCache.Instance.AddPath(signature, path);

            return path;
        }   

        /// <summary>
        /// Deletes the whole image temp folder at most once per process. Files written before the
        /// first call are lost, and so are the cache entries that point to them.
        /// </summary>
        public static void CleanImageTempDirOnce()
        {
            lock (_lock)
            {
                if (_cleanedtemp)
                    return;
                if (Directory.Exists(_tempdir))
                    Directory.Delete(_tempdir, true);
                _cleanedtemp = true;
            }
        }
    }

    public static class StorageConstants
    {
        /// <summary>
        /// Returns null rather than an empty string when the platform has no Music folder.
        /// </summary>
        public static string DefaultMusicFolder
        {
            get
            {
                var dir = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);

                if (!String.IsNullOrEmpty(dir))
                    return dir;

                return null;
            }
        }

        // Default ignore patterns used by LocalStorageBackend and CifsBackend
        // Prior to this they were comprised of various other patterns which doesn't allow callers to easily identify their intent
        public static string [] DefaultIgnorePatterns
        {
            get
            {
                // The patterns use the platform separator. The internal overloads take the
                // separator as a parameter so either style can be produced.
                return GetDefaultIgnorePatterns(Path.DirectorySeparatorChar);
            }
        }

        internal static string [] GetDefaultIgnorePatterns(char sep)
        {
            // Entries wrapped in separators match a whole path segment. For example, "/tmp/"
            // matches a folder named tmp but not tmpfiles, and "/." matches any hidden entry whose
            // name starts with a dot.
            return new string[] { sep + "tmp" + sep, sep + "temp" + sep, sep + ".", ".pmbmf" + sep, sep + "#snapshot" + sep };
        }

        // Mandatory ignore pattersn used by LocalStorageBackend and CifsBackend
        public static string [] MandatoryIgnorePatterns
        {
            get
            {
                return GetMandatoryIgnorePatterns(Path.DirectorySeparatorChar);
            }
        }

        internal static string [] GetMandatoryIgnorePatterns(char sep)
        {
            // The first two entries have no separators, so they match anywhere in a path,
            // including inside a file name.
            return new string[] { ".md5cache_", "PribeNias", sep + "system volume information" + sep, sep + "@eaDir" + sep };
        }

        public static string PatternToIgnoreITunes
        {
            get
            {
                return GetPatternToIgnoreITunes(Path.DirectorySeparatorChar);
            }
        }

        internal static string GetPatternToIgnoreITunes(char sep)
        {
            return sep + "iTunes" + sep;
        }
    }
}
