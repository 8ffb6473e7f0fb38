/*
 * Keeps an in-memory tree of the directories and files under one root, keyed by full path, and
 * swaps it out to a temporary file when it goes unused. Every locked accessor calls _EnsureLoaded,
 * which restarts a five-minute one-shot timer and, if the tree was unloaded, rebuilds it from that
 * file. When the timer fires, _Unload writes every file record and directory path to disk and
 * drops the map. Path keys are compared with a NormalizedComparer whose case handling comes from
 * probing the real file system at construction.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Eldelin.IO;
using System.Threading;
using System.Linq;
using Base;
using Base.IO;

namespace Eldelin.Storage {
    public class FileSystemCache : IDisposable {
        public bool IsCaseSensitive { get; private set; }
        public bool IsNormalizationSensitive { get; private set; }
        public StringComparer PathComparer { get; private set; }

        /// <summary>
        /// The unload file goes in a Temp folder under the local application data directory with a
        /// fresh GUID name, so each cache instance writes its own file.
        /// </summary>
        public FileSystemCache(string rootpath) {
            _rootpath = rootpath;
            _unloadpath = PathUtils.Combine(new string[] {
                Base.Utils.GetLocalApplicationDataDirectory(),
                "Temp",
                Guid.NewGuid().ToString("n")
            });

            // Must run before any dictionary is created, because the comparer chosen here is fixed
            // into every map of this cache and of its DirectoryNodes.
            IsCaseSensitive = _IsFileSystemCaseSensitive(rootpath);
            PathComparer = new NormalizedComparer(IsCaseSensitive);

            _dirs =
                new Dictionary<string, DirectoryNode>(PathComparer);

            // UnloadTimer requests a file system unload when elapsed
            _unloadtimer = new System.Threading.Timer(_ => _Unload(), null, UnloadAfterMs, -1);
            // Because _dirs already exists at this point, the _EnsureLoaded inside
            // AddEmptyDirectory returns without reading any file.
            AddEmptyDirectory(_rootpath);
        }

        /// <summary>
        /// The snapshot can be enumerated after the lock is released, even while the map changes or
        /// is unloaded.
        /// </summary>
        public IEnumerable<DirectoryNode> Directories {
            get {
                lock (_lock) {
                    _EnsureLoaded();
                    // Don't hand out modifiable references
                    return new List<DirectoryNode>(_dirs.Values);
                }
            }
        }

        /// <summary>
        /// Creates a fresh empty node and links it to its parent, creating missing ancestors
        /// recursively until the root is reached; the lock is re-entrant, so the nested calls do
        /// not block. If dirpath is already cached, the new empty node replaces the old one both in
        /// _dirs and in the parent's subdirectory map.
        /// </summary>
        public DirectoryNode AddEmptyDirectory(string dirpath) {
            lock (_lock) {
                _EnsureLoaded();

                var dn = new DirectoryNode(this, dirpath);
                _dirs[dirpath] = dn;

                // The root has no parent to link to. Trailing separators are trimmed on both
                // sides, so a root given with or without a final separator still matches.
                if (!PathComparer.Equals(dirpath.TrimEnd(Path.DirectorySeparatorChar), _rootpath.TrimEnd(Path.DirectorySeparatorChar))) {
                    string parentdirpath = LongPath.GetDirectoryName(dirpath);

                    DirectoryNode parentdn;
                    // Example: adding /r/a/b when only /r is cached first adds /r/a, which links
                    // itself under /r, and then /r/a/b is linked under /r/a.
                    if (!_dirs.TryGetValue(parentdirpath, out parentdn)) {
                        parentdn = AddEmptyDirectory(parentdirpath);
                    }
                    parentdn.AddSubdirectory(dn);
                }
                return dn;
            }
        }

        public void RemoveDirectory(string dirpath) {
            lock (_lock) {
                _EnsureLoaded();
                string parentdirpath = LongPath.GetDirectoryName(dirpath);
                // Throws if the parent directory is not cached. The removed node's cached
                // subdirectories are removed from _dirs as well.
                _dirs[parentdirpath].RemoveSubdirectory(dirpath);
                // Without this step the unlinked descendants would stay in _dirs, reachable by
                // path and written out again by _Unload.
                DirectoryNode dn;
                if (_dirs.TryGetValue(dirpath, out dn)) {
                    _RemoveDescendants(dn);
                }
                _dirs.Remove(dirpath);
            }
        }

        /// <summary>
        /// Depth-first: each subdirectory's own descendants are removed before the subdirectory
        /// itself. Only _dirs changes, never the node's subdirectory map, so the enumeration stays
        /// valid.
        /// </summary>
        private void _RemoveDescendants(DirectoryNode dn) {
            foreach (var sub in dn.Subdirectories) {
                _RemoveDescendants(sub);
                _dirs.Remove(sub.Path);
            }
        }

        public bool ContainsDirectory(string dirpath) {
            lock (_lock) {
                _EnsureLoaded();
                return _dirs.ContainsKey(dirpath);
            }
        }

        public DirectoryNode GetDirectory(string dirpath) {
            lock (_lock) {
                _EnsureLoaded();
                return _dirs[dirpath];
            }
        }

        public bool TryGetDirectory(string dirpath, out DirectoryNode dn) {
            lock (_lock) {
                _EnsureLoaded();
                return _dirs.TryGetValue(dirpath, out dn);
            }
        }

        public void AddFile(FileNode file) {
            lock (_lock) {
                _EnsureLoaded();
                _RealAddFile(file);
            }
        }

        /// <summary>
        /// Creates the file's parent directory chain on demand, so a file can be added before its
        /// directory; an existing file node with the same path is replaced.
        /// </summary>
        private void _RealAddFile(FileNode file) {
            string parentdirpath = LongPath.GetDirectoryName(file.Path);
            DirectoryNode dn = null;
            if (!_dirs.TryGetValue(parentdirpath, out dn)) {
                dn = AddEmptyDirectory(parentdirpath);
            }
            dn.AddFile(file);
        }

        /// <summary>
        /// Does nothing when the parent directory is not cached, unlike GetFile, which throws.
        /// </summary>
        public void RemoveFile(string filepath) {
            lock (_lock) {
                _EnsureLoaded();
                string parentdirpath = LongPath.GetDirectoryName(filepath);
                if (_dirs.ContainsKey(parentdirpath)) {
                    _dirs[parentdirpath].RemoveFile(filepath);
                }
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException if either the parent directory or the file is missing.
        /// </summary>
        public FileNode GetFile(string filepath) {
            lock (_lock) {
                _EnsureLoaded();
                string parentdirpath = LongPath.GetDirectoryName(filepath);
                var parentdn = GetDirectory(parentdirpath);
                return parentdn.GetFile(filepath);
            }
        }

        public bool TryGetFile(string filepath, out FileNode fn) {
            lock (_lock) {
                _EnsureLoaded();
                DirectoryNode dn;
                if (_dirs.TryGetValue(LongPath.GetDirectoryName(filepath), out dn)) {
                    return dn.TryGetFile(filepath, out fn);
                }
                fn = null;
                return false;
            }
        }

        /// <summary>
        /// Skips _EnsureLoaded, so it neither restarts the unload countdown nor reloads; while the
        /// cache is unloaded (_dirs null) it simply reports false.
        /// </summary>
        public bool TryGetFile_NoLoad(string filepath, out FileNode fn) {
            lock (_lock) {
                DirectoryNode dn;
                if (_dirs != null && _dirs.TryGetValue(LongPath.GetDirectoryName(filepath), out dn)) {
                    return dn.TryGetFile(filepath, out fn);
                }
                fn = null;
                return false;
            }
        }

        /// <summary>
        /// Marks the cache disposed so later timer callbacks and countdown resets do nothing,
        /// deletes the unload file while ignoring any error, and stops the timer. Repeated calls
        /// have no effect.
        /// </summary>
        public void Dispose() {
            lock (_lock) {
                if (!_disposed) {
                    _disposed = true;
                    Log.WriteDebug("[storage] dispose deleting: " + _unloadpath);
                    try {
                        File.Delete(_unloadpath);
                    } catch {
                    }
                    _unloadpath = null;
                    _unloadtimer.Dispose();
                }
            }
        }

        /// <summary>
        /// Runs on a timer thread. The first check avoids taking the lock when there is nothing to
        /// do; the second repeats it under the lock because Dispose or an earlier unload may have
        /// run in between.
        /// </summary>
        private void _Unload() {
            if (_disposed || _dirs == null) {
                return;
            }
            lock (_lock) {
                if (_disposed || _dirs == null) {
                    return;
                }

                StorageUtils.Logger.WriteDebug("-- Unloading fscache --");
                try {
                    int filecount;
                    filecount = 0;
                    // File layout, all written through BinaryWriter: an Int32 record count, then
                    // for each file a length-prefixed path, the creation and modification times, a
                    // signature length byte followed by that many bytes (0 meaning no signature),
                    // and Seq; then an Int32 directory count and each directory path.
                    // _EnsureLoaded reads back exactly this order.
                    using (FileStream file = File.Open(_unloadpath, FileMode.Create, FileAccess.Write)) {
                        using (BufferedStream bufferedfile = new BufferedStream(file)) {
                            using (BinaryWriter w = new BinaryWriter(bufferedfile)) {
                                // Placeholder only: the real count is unknown until the loop
                                // finishes, and it is patched in at offset 0 below.
                                w.Write(filecount);

                                foreach (var dn in _dirs.Values) {
                                    foreach (var fn in dn.Files) {
                                        var signature = fn.Signature_NoLoad;
                                        w.Write(fn.Path);
                                        w.Write(fn.CreationTime);
                                        w.Write(fn.ModificationTime);
                                        if (signature != null) {
                                            w.Write((byte)signature.Length);
                                            w.Write(signature);
                                        } else {
                                            w.Write((byte)0);
                                        }
                                        w.Write(fn.Seq);
                                        ++filecount;
                                    }
                                }

                                // Directory paths are stored separately so that directories
                                // without files, which no file record would recreate, survive a
                                // reload.
                                w.Write(_dirs.Count);
                                foreach (var dirpath in _dirs.Keys) {
                                    w.Write(dirpath);
                                }

                                w.Seek(0, SeekOrigin.Begin);
                                w.Write(filecount);
                            }
                        }
                    }
                    // The map is dropped only after the whole file has been written. On any
                    // failure the exception is logged and the tree stays in memory.
                    _dirs = null;
                } catch (Exception ex) {
                    Log.WriteException("Unloading storage fscache", ex);
                }
            }
        }

        /// <summary>
        /// Callers must hold _lock. Every call restarts the countdown first, so any access
        /// postpones the unload by the full interval.
        /// </summary>
        private void _EnsureLoaded() {
            ResetUnloadCountdown();
            if (_dirs != null) {
                return;
            }

            // _dirs is assigned before AddEmptyDirectory runs, so the nested _EnsureLoaded calls
            // return early instead of starting a second load.
            _dirs =
                new Dictionary<string, DirectoryNode>(PathComparer);

            // The root is re-added before the records are read back, because parents are rebuilt
            // from the paths of the records.
            AddEmptyDirectory(_rootpath);
            try {
                using (var file = File.Open(_unloadpath, FileMode.Open, FileAccess.Read)) {
                    using (var bufferedfile = new BufferedStream(file)) {
                        using (var r = new BinaryReader(bufferedfile)) {
                            int recordcount = r.ReadInt32();
                            for (int i = 0; i < recordcount; ++i) {
                                string path = r.ReadString();
                                long creationtime = r.ReadInt64();
                                long modificationtime = r.ReadInt64();
                                byte[] signature = null;
                                var signaturelength = r.ReadByte();
                                if (signaturelength > 0) {
                                    signature = r.ReadBytes(signaturelength);
                                }
                                int seq = r.ReadInt32();

                                // Rebuilds the parent chain from the path. Example: a record for
                                // /r/a/x with only /r cached creates /r/a, links it under /r, then
                                // adds the file to /r/a.
                                _RealAddFile(new FileNode(this, path, creationtime, modificationtime, signature, seq));
                            }

                            int dircount = r.ReadInt32();
                            for (int i = 0; i < dircount; ++i) {
                                string dirpath = r.ReadString();
                                // The check keeps directories already rebuilt from file records,
                                // because AddEmptyDirectory would replace them with empty nodes
                                // and lose their files.
                                if (!_dirs.ContainsKey(dirpath)) {
                                    AddEmptyDirectory(dirpath);
                                }
                            }
                        }
                    }
                }

                foreach(DirectoryNode dn in _dirs.Values) {
                    dn.TrimExcessIfNeeded();
                }
           } catch {
                // Resetting to null leaves the cache in the unloaded state, so the next access
                // retries the whole load instead of using a partial tree.
                _dirs = null;
                throw;
            }
        }

        /// <summary>
        /// The timer is one-shot (period -1), so each call schedules a single unload UnloadAfterMs
        /// from now and replaces any earlier schedule.
        /// </summary>
        public void ResetUnloadCountdown() {
            if (_disposed) {
                return;
            }
            _unloadtimer.Change(UnloadAfterMs, -1);
        }

        /// <summary>
        /// Walks the tree under rootpath depth-first with an explicit stack and decides from the
        /// first entry whose name contains a cased letter. Unreadable directories are logged and
        /// skipped. Only subdirectories whose names have no cased letters, such as "01", are
        /// descended into. If no entry decides, the file system is treated as case-insensitive.
        /// </summary>
        static bool _IsFileSystemCaseSensitive(string rootpath) {
            bool result;

            Stack<string> dirsleft = new Stack<string>();
            dirsleft.Push(rootpath);
            while (dirsleft.Count > 0) {
                string path = dirsleft.Pop();
                IList<DirectoryEntry> entries;
                try {
                    entries = FastDirectoryScanner.Scan(path);
                } catch (Exception e) {
                    Log.WriteException(string.Format("Cannot iterate dir: '{0}'", path), e);
                    continue;
                }

                foreach (DirectoryEntry entry in entries) {
                    string dir = LongPath.GetDirectoryName(entry.FullPath);
                    string name = LongPath.GetFileName(entry.FullPath);

                    if (entry.IsDirectory) {
                        if (_TestCaseSensitive(dir, name, true, out result)) {
                            Log.WriteDebug("[storage/directory] case sensitivity test, rootpath: {0}, result: {1}", rootpath, result);
                            return result;
                        }
                        dirsleft.Push(entry.FullPath);
                    } else {
                        if (_TestCaseSensitive(dir, name, false, out result)) {
                            Log.WriteDebug("[storage/directory] case sensitivity test, rootpath: {0}, result: {1}", rootpath, result);
                            return result;
                        }
                    }
                }
            }

            Debug.WriteWarning("[storage/directory] cannot assess whether '{0}' is on a case-sensitive filesystem", rootpath);
            return false;
        }

        /// <summary>
        /// Returns true when a decision was made, with result true meaning case-sensitive. A name
        /// with an uppercase letter is probed in all-lowercase form; otherwise a name with a
        /// lowercase letter is probed in all-uppercase form. If that variant does not exist, the
        /// file system is taken as case-sensitive. Example: "Music" probes "music", which exists on
        /// a case-insensitive system, so result is false. Names without cased letters return false
        /// so the caller keeps searching.
        /// </summary>
        static bool _TestCaseSensitive(string dir, string name, bool isdir, out bool result) {
            result = false;
            if (string.IsNullOrEmpty(dir) || string.IsNullOrEmpty(name)) {
                return false;
            }

            if (name.Where(o => char.IsUpper(o)).Any()) {
                string lowcasename = Path.Combine(dir, name.ToLower());
                result = isdir ? !Directory.Exists(lowcasename) : !File.Exists(lowcasename);
                Log.WriteDebug("[storage/directory] case sensitivity, check path: {0}, result: {1}", lowcasename, result);
                return true;
            }

            if (name.Where(o => char.IsLower(o)).Any()) {
                string upcasename = Path.Combine(dir, name.ToUpper());
                Log.WriteDebug("[storage/directory] case sensitivity, check path: {0}, result: {1}", upcasename, result);
                result = isdir ? !Directory.Exists(upcasename) : !File.Exists(upcasename);
                return true;
            }

            return false;
        }

        #region private vars
        /// <summary>
        /// 300 000 ms, which is five minutes without access before an unload.
        /// </summary>
        private const int UnloadAfterMs = 300 * 1000;

        private string _rootpath;
        private string _unloadpath;
        /// <summary>
        /// Null while unloaded; any accessor that calls _EnsureLoaded rebuilds it.
        /// </summary>
        private Dictionary<string, DirectoryNode> _dirs;
        /// <summary>
        /// Guards _dirs and the unload file. Monitor locks are re-entrant, and the nested calls
        /// between public methods rely on that.
        /// </summary>
        private object _lock = new object();
        private System.Threading.Timer _unloadtimer;
        private bool _disposed = false;
        #endregion
    }
}
