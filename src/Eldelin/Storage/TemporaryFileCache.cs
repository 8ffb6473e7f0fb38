/*
 * Extracts or copies cover images into a shared temporary directory and remembers where each one
 * went. TemporaryFileCache is a process-wide map from an image signature, Base64-encoded as the
 * key, to a temporary file path; a timer deletes files and entries older than five minutes.
 * TemporaryImageCache computes a signature for each image, returns the cached path when one
 * exists, and otherwise writes the image under a new GUID name and registers it, so identical
 * images share one file while the entry lives. CleanImageTempDirOnce empties the directory once
 * per process.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using Timer = System.Timers.Timer;
using System.IO;

namespace Eldelin.Storage {
    public class TemporaryFileCache {
        public static TemporaryFileCache Instance {
            get {
	            return TemporaryFileCache.Singleton.i;
            }
        }

        /// <summary>
        /// The prune timer starts disabled. AddPath enables it and _Prune disables it again once
        /// the map is empty, so no timer runs while nothing is cached.
        /// </summary>
        private TemporaryFileCache() {
            _prunetimer = new Timer { Interval = PruneInterval };
            _prunetimer.Elapsed += (a, b) => _Prune();
        }

        /// <summary>
        /// Returns null when the signature has no entry, which includes the case where its file was
        /// already pruned.
        /// </summary>
        public string GetPath(byte[] signature) {
            lock(_cache) {
                TemporaryFile tempfile = null;
                if (_cache.TryGetValue(Convert.ToBase64String(signature), out tempfile)) {
                    return tempfile.Path;
                }
                return null;
            }
        }

        /// <summary>
        /// Re-adding a signature replaces its entry and restarts its age.
        /// </summary>
        public void AddPath(byte[] signature, string path) {
            lock(_cache) {
                _cache[Convert.ToBase64String(signature)] = new TemporaryFile(path);
                if (!_prunetimer.Enabled) {
                    _prunetimer.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread from System.Timers.Timer, which is why it takes the lock.
        /// The keys are copied first because entries are removed during the loop. With a 60 s
        /// interval and a 300 s lifespan, a file is deleted on the first tick after it turns five
        /// minutes old, roughly five to six minutes after AddPath.
        /// </summary>
        private void _Prune() {
            lock(_cache) {
                DateTime now = DateTime.Now;

                foreach (String key in new List<String>(_cache.Keys)) {
                    TemporaryFile tempfile = _cache[key];

                    if (now - tempfile.DateCreated > new TimeSpan(0, 0, 0, 0, CacheLifeSpan)) {
                        try {
                            File.Delete(tempfile.Path);
                        } catch {
                        } // doesn't really matter if the deletion failed

                        _cache.Remove(key);
                    }
                }

                if (_cache.Count == 0) {
                    _prunetimer.Enabled = false;
                }
            }
        }

        private class TemporaryFile {
            public DateTime DateCreated { get; private set; }
            public string Path { get; private set; }

            public TemporaryFile(string path) {
                Path = path;
                DateCreated = DateTime.Now;
            }
        }

        /// <summary>
        /// The nested class's static constructor makes the CLR create the instance lazily on first
        /// use of Instance, and type initialization runs only once.
        /// </summary>
        private class Singleton { static Singleton() { } internal static readonly TemporaryFileCache i = new TemporaryFileCache(); }

        #region private vars

        private const int PruneInterval = 60 * 1000;
        private const int CacheLifeSpan = 300 * 1000;
        private Timer _prunetimer;

        private Dictionary<String, TemporaryFile> _cache =
            new Dictionary<String, TemporaryFile>();

        #endregion
    }

    public static class TemporaryImageCache {
        private static bool _cleanedtemp = false;
        private static object _lock = new object();
        private static String _tempdir {
            get {
                return Path.Combine(Base.Utils.GetTempPath(), "zalsabex_storage_images");
            }
        }

        /// <summary>
        /// With both tags and a cover buffer, the buffer is written in its embedded format, keyed
        /// by tags.CoverSignature or by a computed signature. Otherwise the cover is pulled through
        /// TagExtractionService, using mediafile when given, and transcoded to PNG, with a JPEG
        /// attempt if PNG raises ArgumentException; the signature then comes from the transcoded
        /// bytes. Returns the temporary path, or null on failure.
        /// </summary>
        public static string ExtractTagImage(string filepath, Eldelin.Media.Tags tags, Eldelin.Media.MediaFile mediafile = null, Base.ByteBuffer cover = null) {
            if (cover != null) {
                // This Retain is balanced by the Release after the buffer is written.
                cover.Retain();
            }

            byte[] signature = null;
            Eldelin.MediaFileType filetype = MediaFileType.UNKNOWN;
            string path = null, filename = null;

            if (tags != null && cover != null) {
                if (tags.CoverFormat == null) {
                    StorageUtils.Logger.WriteWarning("requested image extraction from track with no embedded cover");
                    return null; // if it wasn't in the database then we shouldn't be trying to extract it
                }
                
                signature = tags.CoverSignature;
                try {
                    if (signature == null) {
                        signature = StorageUtils.GetSignatureForImage(cover);
                        if (signature == null) {
                            StorageUtils.Logger.WriteDebug("Failed to compute signature for embedded cover: " + filepath);
                            return null;
                        }
                    }
                    filetype = StorageUtils.GetFileType(tags.CoverFormat.Value);
                    path = TemporaryFileCache.Instance.GetPath(signature);
                    if (path != null) {
                        return path; // already extracted an image from this track signature
                    }

                    // GUID-based names keep each extraction unique within the shared directory.
                    filename = Guid.NewGuid().ToString("N") + StorageUtils.GetExtensionForImageFileType(filetype);
                    path = Path.Combine(_tempdir, filename);
                    // Shares _lock with CleanImageTempDirOnce, so creating the directory and
                    // recursively deleting it never run at the same time. CreateDirectory does
                    // nothing when the directory already exists.
                    lock(_lock) {
                        Directory.CreateDirectory(_tempdir);
                    }
                    cover.WriteToFile(path);
                    cover.Release();
                } catch {
                    StorageUtils.Logger.WriteDebug("Can't write cover to tempdir: " + filepath);
                    return null;
                }
                // cache the path for others to see
                TemporaryFileCache.Instance.AddPath(signature, path);
                return path;
            } else {
                Eldelin.Media.Status s;
                if (mediafile != null) { //with a meta scanner object we get to skip a step
                    s = Eldelin.Media.ServiceManager.TagExtractionService.GetCover(filepath, mediafile, ref cover);
                } else {
                    s = Eldelin.Media.ServiceManager.TagExtractionService.GetCover(filepath, ref cover);
                }
                if (s != Eldelin.Media.Status.OK) {
                    StorageUtils.Logger.WriteDebug("Failed to extract cover from '" + filepath + "': " + s);
                    return null;
                }
                Base.ByteBuffer outbuffer;
                try {
                    // An ArgumentException from the PNG transcode triggers one JPEG attempt. Any
                    // failure there is reported as a corrupt image.
                    outbuffer = cover.Transcode(Eldelin.ImageFormat.PNG);
                } catch (ArgumentException) { 
					try {
						outbuffer = cover.Transcode(Eldelin.ImageFormat.JPEG);
					} catch{
						StorageUtils.Logger.WriteWarning("Corrupt embedded image: " + filepath);
						return null;
					}
                }
                cover.Release();
                filetype = MediaFileType.PNG;
                signature = StorageUtils.GetSignatureForImage(outbuffer);

                if (signature == null) {
                    StorageUtils.Logger.WriteDebug("Failed to compute signature for embedded cover: " + filepath);
                    return null;
                }
                
                // The lookup happens after transcoding because the key is the signature of the
                // transcoded bytes.
                path = TemporaryFileCache.Instance.GetPath(signature);
                if (path != null) {
                    // already extracted an image from this track signature
                    outbuffer.Release();
                    return path;
                }

                filename = Guid.NewGuid().ToString("N") + StorageUtils.GetExtensionForImageFileType(filetype);
                path = Path.Combine(_tempdir, filename);
                try {
                    lock(_lock) {
                        Directory.CreateDirectory(_tempdir);
                    }
                    outbuffer.WriteToFile(path);
                    outbuffer.Release();
                } catch {
                    StorageUtils.Logger.WriteDebug("Can't write cover to tempdir: " + filepath);
                    return null;
                }
                // cache the path for others to see
                TemporaryFileCache.Instance.AddPath(signature, path);
                return path;
            }
        }

        /// <summary>
        /// Reads the whole stream into a buffer and uses GetImageFileType both to reject unreadable
        /// images and to pick the file extension. It then follows the same signature lookup, write
        /// and register steps as ExtractTagImage, and returns null on failure.
        /// </summary>
        public static string CopyImageFromStream(System.IO.Stream s) {
            byte[] signature = null;
            Eldelin.MediaFileType filetype = MediaFileType.UNKNOWN;
            string filename = null, path = null;
            Base.ByteBuffer inbuffer = Base.ByteBuffer.FromStream(s);

            try {
                filetype = StorageUtils.GetImageFileType(inbuffer);
            } catch {
                StorageUtils.Logger.WriteWarning("Corrupt image from stream");
                inbuffer.Release();
                return null;
            }

            signature = StorageUtils.GetSignatureForImage(inbuffer);
            if (signature == null) {
                StorageUtils.Logger.WriteDebug("Failed to compute signature from stream");
                inbuffer.Release();
                return null;
            }
            path = TemporaryFileCache.Instance.GetPath(signature);
            if (path != null) {
                inbuffer.Release();
                return path;
            }

            filename = Guid.NewGuid().ToString("N") + StorageUtils.GetExtensionForImageFileType(filetype);
            path = Path.Combine(_tempdir, filename);
            try {
                lock(_lock) {
                    Directory.CreateDirectory(_tempdir);
                }
                inbuffer.WriteToFile(path);
                inbuffer.Release();
            } catch {
                StorageUtils.Logger.WriteDebug("Can't write cover to tempdir from stream");
                return null;
            }

            // cache the path for others to see
            TemporaryFileCache.Instance.AddPath(signature, path);
            return path;
        }

        /// <summary>
        /// Deletes the image directory and everything in it at most once per process. If the
        /// deletion throws, the flag stays false and a later call tries again.
        /// </summary>
        public static void CleanImageTempDirOnce() {
            lock (_lock) {
                if (_cleanedtemp) {
                    return;
                }

                if (Directory.Exists(_tempdir)) {
                    Directory.Delete(_tempdir, true);
                }
                _cleanedtemp = true;
            }
        }
    }
}
