/*
 * Keeps an in-memory tree of directory and file nodes below one root path. Nodes are keyed by
 * path, using a comparer that follows the filesystem's case sensitivity and ignores the Unicode
 * normalization form. Most public members take _lock and call _EnsureLoaded, which restarts a
 * five-minute one-shot timer. When that timer fires, _Unload writes every file and directory path
 * to a private temp file and drops the dictionary. The next call into _EnsureLoaded rebuilds the
 * tree from that file, so those two methods must write and read the same field order. Dispose
 * deletes the temp file and stops the timer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Eldelin;
using Base;
using Base.IO;
using PetitSearch;

namespace Zalsabex.Storage
{
    public class FileSystemCache : IDisposable
    {
        private string _rootpath;
        private string _unloadpath;
        /// <summary>
        /// Maps every cached directory path, from the root down, to its node; it is null while the
        /// cache is unloaded, which is why _Unload and TryGetFile_NoLoad test it.
        /// </summary>
        private Dictionary<string, DirectoryNode> _dirs;
        /// <summary>
        /// 1000 * 5 * 60 = 300000 ms; the timer's period is Timeout.Infinite, so it fires once per
        /// countdown and ResetUnloadCountdown rearms it.
        /// </summary>
        private const int UnloadAfterMs = 1000 * 5 * 60; // five minutes
        private Timer _unloadtimer;
        bool _disposed;

        public bool IsCaseSensitive { get; private set; }
        public StringComparer PathComparer { get; private set; }

        // We do preserve the case of the path we receive from storages and allow
        // comparisons to be done in a case sensitive way when the underlying filesystem
        // will bear it: both test - a check of if we receive from the OS the file /path/foo
        // when we search for /PATH/FOO and an actual existence check using a comparison
        // both ways - must pass..

        // It is possible to determine that a path is on a case sensitive filesystem by
        // getting a walk entry for /path/foo (without stat'ing it) and then going
        // File.Exists("/PATH/FOO"). It is usually be the first thing you'll find in a
        // walk.

        public FileSystemCache(string rootpath)
        {
            _rootpath = rootpath;
            // The unload file gets a new GUID name under the local data Temp folder, so each
            // instance writes its own file.
            _unloadpath = Path.Combine(AppEnvironment.GetLocalApplicationDataDirectory(), "Temp", Guid.NewGuid().ToString("n"));

            // Must run before the dictionary is built, since PathComparer depends on it and every
            // DirectoryNode takes that comparer for its own dictionaries.
            IsCaseSensitive = _IsFileSystemCaseSensitive(rootpath);
            PathComparer = new NormalizedComparer(IsCaseSensitive);

            _dirs = new Dictionary<string, DirectoryNode>(PathComparer);

            // The callback runs on a thread-pool thread, which is why _Unload takes _lock before
            // touching _dirs.
            _unloadtimer = new Timer((obj) => _Unload(), null, UnloadAfterMs, Timeout.Infinite);

            // The root node is where AddEmptyDirectory stops climbing; _lock is already set here
            // because field initializers run before the constructor body.
            AddEmptyDirectory(_rootpath); // Add the rootpath before any other paths come in
        }

        public IEnumerable<DirectoryNode> Directories
        {
            get
            {
                lock (_lock)
                {
                    _EnsureLoaded();
                    // Returns a copy, so callers can enumerate after the lock is released while
                    // the dictionary changes or is unloaded.
                    return new List<DirectoryNode>(_dirs.Values);
                }
            }
        }

        /// <summary>
        /// Creates nodes for dirpath and any missing ancestors, linking each to its parent. Example
        /// with root /music and only the root cached: adding /music/a/b creates b, finds /music/a
        /// missing and recurses, which creates a and links it under /music, then links b under a.
        /// dirpath is expected to lie below the root, since the climb stops only at the root path;
        /// the re-entrant lock lets the recursion proceed.
        /// </summary>
        public DirectoryNode AddEmptyDirectory(string dirpath)
        {
            lock (_lock)
            {
                _EnsureLoaded();
                var dn = new DirectoryNode(this, dirpath);
                // An existing entry for the same path is replaced by a new empty node and the
                // parent's link is repointed, so calling this on a populated directory drops its
                // files and subdirectory links; _EnsureLoaded checks ContainsKey for that reason.
                _dirs[dirpath] = dn;

                // Trailing separators are trimmed on both sides, so /music/ and /music both count
                // as the root.
                if (!PathComparer.Equals(dirpath.TrimEnd(Path.DirectorySeparatorChar), _rootpath.TrimEnd(Path.DirectorySeparatorChar)))
                {
                    var parentpath = LongPath.GetDirectoryName(dirpath);

                    DirectoryNode parent;
                    if(!_dirs.TryGetValue(parentpath, out parent))
                        parent = AddEmptyDirectory(parentpath);

                    parent.AddSubdirectory(dn);
                }

                return dn;
            }
        }
         
        public void RemoveDirectory(string dirpath)
        {
            lock (_lock)
            {
                _EnsureLoaded();
                var parentpath = LongPath.GetDirectoryName(dirpath);

                // Throws KeyNotFoundException if the parent is not cached. The removed node's
                // cached subdirectories are removed from _dirs as well.
                _dirs[parentpath].RemoveSubdirectory(dirpath);
                DirectoryNode dn;
                // The node may be missing even when the parent listed it; then there are no
                // descendants to clear.
                if (_dirs.TryGetValue(dirpath, out dn))
                    _RemoveDescendants(dn);
                _dirs.Remove(dirpath);
            }
        }

        /// <summary>
        /// Depth-first: removes every cached descendant's path from _dirs while leaving the links
        /// inside the nodes, which go away with the detached subtree.
        /// </summary>
        private void _RemoveDescendants(DirectoryNode dn)
        {
            foreach (var sub in dn.Subdirectories)
            {
                _RemoveDescendants(sub);
                _dirs.Remove(sub.Path);
            }
        }

        public bool ContainsDirectory(string dirpath)
        {
            lock (_lock)
            {
                _EnsureLoaded();
                return _dirs.ContainsKey(dirpath);
            }
        }

        public DirectoryNode GetDirectory(string dirpath)
        {
            lock (_lock)
            {
                _EnsureLoaded();
                // Throws KeyNotFoundException when the directory isn't cached.
                return _dirs[dirpath];
            }
        }

        public bool TryGetDirectory(string dirpath, out DirectoryNode dn)
        {
            lock (_lock)
            {
                _EnsureLoaded();
                return _dirs.TryGetValue(dirpath, out dn);
            }
        }

        public void AddFile(FileNode file)
        {
            lock (_lock)
            {
                _EnsureLoaded();
                _RealAddFile(file);
            }
        }

        /// <summary>
        /// Callers must hold _lock. A missing parent directory is created through
        /// AddEmptyDirectory, and a file with the same path replaces the old node.
        /// </summary>
        private void _RealAddFile(FileNode file)
        {
            var parentpath = LongPath.GetDirectoryName(file.Path);
            DirectoryNode parent = null;
            if (!_dirs.TryGetValue(parentpath, out parent))
                parent = AddEmptyDirectory(parentpath);

            parent.AddFile(file);            
        }

        public void RemoveFile(string filepath)
        {
            lock (_lock)
            {
                _EnsureLoaded();
                var parentpath = LongPath.GetDirectoryName(filepath);

                DirectoryNode parent = null;
                // An uncached parent means there is nothing to remove, so this is a silent no-op.
                if (_dirs.TryGetValue(parentpath, out parent))
                    parent.RemoveFile(filepath);
            }
        }

        public FileNode GetFile(string filepath)
        {
            lock (_lock)
            {
                _EnsureLoaded();
                var parentpath = LongPath.GetDirectoryName(filepath);

                // Throws KeyNotFoundException if either the parent directory or the file is
                // missing.
                return GetDirectory(parentpath).GetFile(filepath);
            }
        }

        public bool TryGetFile(string filepath, out FileNode fn)
        {
            lock (_lock)
            {
                _EnsureLoaded();
                DirectoryNode dn;
                if (_dirs.TryGetValue(LongPath.GetDirectoryName(filepath), out dn))
                {
                    return dn.TryGetFile(filepath, out fn);
                }

                fn = null;
                return false;
            }
        }

        /// <summary>
        /// Looks only at what is already in memory: it neither reloads an unloaded cache nor
        /// restarts the unload countdown, and it returns false while _dirs is null.
        /// </summary>
        public bool TryGetFile_NoLoad(string filepath, out FileNode fn)
        {
            lock (_lock)
            {
                DirectoryNode dn;
                if (_dirs != null && _dirs.TryGetValue(LongPath.GetDirectoryName(filepath), out dn))
                {
                    return dn.TryGetFile(filepath, out fn);
                }

                fn = null;
                return false;
            }
        }

        /// <summary>
        /// Guards _dirs and the load/unload cycle; Monitor locks are re-entrant, which nested calls
        /// such as AddFile into AddEmptyDirectory rely on.
        /// </summary>
        private object _lock = new object();

        public void Dispose()
        {
            lock (_lock)
            {
                if (!_disposed)
                {
                    // Set under the lock, so a timer callback already waiting on _lock sees it and
                    // returns.
                    _disposed = true;
                    Log.WriteDebug("[storage] dispose deleting: " + _unloadpath);
                    try
                    {
                        // Failures are swallowed; the file does not exist if the cache was never
                        // unloaded.
                        File.Delete(_unloadpath);
                    }
                    catch { }

                    _unloadpath = null;
                    _unloadtimer.Dispose();
                }
            }
        }

        private void _Unload()
        {
            // Unlocked early exit; the same test is repeated under the lock because Dispose or a
            // reload can run in between.
            if (_disposed || _dirs == null)
                return;

            lock (_lock)
            {
                if (_disposed || _dirs == null)
                    return;

                StorageUtils.Logger.WriteDebug("-- Unloading fscache --");
                try
                {
                    int count = 0;
                    using (var fs = File.Open(_unloadpath, FileMode.Create, FileAccess.Write))
                    using (var bfs = new BufferedStream(fs))
                    using (var bw = new BinaryWriter(bfs))
                    {
                        // Placeholder for the file count, which is known only after every
                        // directory has been walked.
                        bw.Write(count); // Goes back and updates this later
                        // Files are written first, then every directory path, so empty
                        // directories come back too. Per-directory Seq values are not kept.
                        foreach (var dir in _dirs.Values)
                        {
                            foreach (var file in dir.Files)
                            {
                                var signature = file.Signature_NoLoad;
                                bw.Write(file.Path);
                                bw.Write(file.CreationTime);
                                bw.Write(file.ModificationTime);

                                // A zero length byte means no signature; _EnsureLoaded turns it
                                // back into null, so an empty array also comes back as null.
                                if (signature != null)
                                {
                                    bw.Write((byte)signature.Length);
                                    bw.Write(signature);
                                }
                                else
                                {
                                    bw.Write((byte)0);
                                }

                                bw.Write(file.Seq);

                                ++count;
                            }
                        }

                        // Written after the files, so these paths are read back only once the
                        // files have recreated their parent directories.
                        bw.Write(_dirs.Count);
                        foreach (var dirpath in _dirs.Keys)
                        {
                            bw.Write(dirpath);
                        }

                        // BinaryWriter.Seek flushes the buffered data before moving to the start,
                        // so the real count overwrites the placeholder.
                        bw.Seek(0, SeekOrigin.Begin);
                        bw.Write(count);
                    }

                    // The tree is dropped only after a complete write; on any exception the
                    // in-memory dictionary is kept and the next countdown tries again.
                    _dirs = null;
                }
                catch(Exception e)
                {
                    Log.WriteException("Unloading storage fscache", e);
                }
            }
        }

        /// <summary>
        /// Called under _lock at the start of most public members. Each call pushes the unload back
        /// five minutes, and when the cache is unloaded it rebuilds _dirs from the unload file.
        /// </summary>
        private void _EnsureLoaded()
        {
            ResetUnloadCountdown();
            if (_dirs != null)
                return;

            _dirs = new Dictionary<string, DirectoryNode>(PathComparer);
            // The root is created first, so every path read below has an anchor for
            // AddEmptyDirectory to climb to.
            AddEmptyDirectory(_rootpath); // Add the rootpath before any other paths come in

            try
            {
                using (var fs = File.Open(_unloadpath, FileMode.Open, FileAccess.Read))
                using (var bfs = new BufferedStream(fs))
                using (var br = new BinaryReader(bfs))
                {
                    // The fields are read in the same order Unload writes them: path, ctime,
                    // mtime, signature length and bytes, seq, then the directory paths. The two
                    // methods must stay in step.
                    int count = br.ReadInt32();

                    for(int i = 0; i < count; ++i)
                    {
                        string path = br.ReadString();
                        long ctime = br.ReadInt64();
                        long mtime = br.ReadInt64();
                        byte[] sig = null;
                        int siglen = br.ReadByte();
                        if (siglen > 0)
                        {
                            sig = br.ReadBytes(siglen);
                        }

                        int seq = br.ReadInt32();

                        _RealAddFile(new FileNode(this, path, ctime, mtime, sig, seq));
                    }

                    int dircount = br.ReadInt32();
                    for (int i = 0; i < dircount; ++i)
                    {
                        string dirpath = br.ReadString();
                        // Directories created as parents of files already hold those files, and
                        // AddEmptyDirectory would replace them with empty nodes. Example: /music/a
                        // gets x.mp3 from the file list, so when /music/a appears here it is
                        // skipped and x.mp3 stays.
                        if (!_dirs.ContainsKey(dirpath))
                            AddEmptyDirectory(dirpath);
                    }
                }

                foreach(var kvp in _dirs.Values)
                {
                    // Shrinks each node's subdirectory dictionary after the bulk insert.
                    kvp.TrimExcessIfNeeded();
                }
            }
            catch
            {
                // Leaves the cache unloaded so the next call tries the file again, and rethrows,
                // so a missing or damaged unload file surfaces from whichever member called in.
                _dirs = null;
                throw;
            }
        }

        public void ResetUnloadCountdown()
        {
            if (_disposed)
                return;
            // Rearms the one-shot timer for another full 300000 ms from now.
            _unloadtimer.Change(UnloadAfterMs, Timeout.Infinite);
        }

        /// <summary>
        /// Walks depth-first from the root using an explicit stack. Entries are probed in listing
        /// order, and the first probe that reaches a decision gives the answer. Subdirectories
        /// whose probe was inconclusive are pushed to be searched later, and unreadable directories
        /// are logged and skipped. If no entry yields a decision, for example in an empty tree, the
        /// filesystem is treated as case-insensitive.
        /// </summary>
        private static bool _IsFileSystemCaseSensitive(string rootpath)
        {
            // Use the first file in the filesystem to test for case sensitivity
            var dirstack = new Stack<string>();
            dirstack.Push(rootpath);
            while (dirstack.Count > 0)
            {
                var dir = dirstack.Pop();
                IList<Eldelin.IO.DirectoryEntry> des;
                try
                {
                    des = Eldelin.IO.FastDirectoryScanner.Scan(dir);
                }
                catch (Exception e)
                {
                    Log.WriteException(string.Format("Cannot iterate dir: '{0}'", dir), e);
                    continue;
                }

                foreach (var de in des)
                {
                    var dirpath = LongPath.GetDirectoryName(de.FullPath);
                    var name = LongPath.GetFileName(de.FullPath);

                    // we just want to probe the first directory/file we stumble into

                    if (de.IsDirectory)
                    {
                        bool result;
                        if (_TestCaseSensitive(dirpath, name, isdir: true, result: out result))
                        {
                            Log.WriteDebug("[storage/directory] case sensitivity test, rootpath: {0}, result: {1}", rootpath, result);
                            return result;
                        }

                        dirstack.Push(de.FullPath);
                    }
                    else
                    {
                        bool result;
                        if (_TestCaseSensitive(dirpath, name, false, out result))
                        {
                            Log.WriteDebug("[storage/directory] case sensitivity test, rootpath: {0}, result: {1}", rootpath, result);
                            return result;
                        }
                    }
                };
            }

            Eldelin.Debug.WriteWarning("[storage/directory] cannot assess whether '{0}' is on a case-sensitive filesystem", rootpath);

            return false;
        }

        /// <summary>
        /// Returns false when StorageUtils.TryProbeCaseSensitivity can't decide; otherwise result
        /// holds its answer. The wrapper picks File.Exists or Directory.Exists by entry kind and
        /// remembers the last path checked, only so it can be logged.
        /// </summary>
        private static bool _TestCaseSensitive(string dir, string name, bool isdir, out bool result)
        {
            string probed = null;

            Func<string, bool> checkExists = (path) =>
            {
                probed = path;

                return !isdir ? File.Exists(path) : Directory.Exists(path);
            };

            if (!StorageUtils.TryProbeCaseSensitivity(dir, name, checkExists, out result))
                return false;

            Log.WriteDebug("[storage/directory] case sensitivity, check path: {0}, result: {1}", probed, result);
            return true;
        }
    }

    /// <summary>
    /// Compares paths after converting both to Unicode normalization form D, so a precomposed é
    /// (U+00E9) matches e followed by the combining accent U+0301. Case is ignored only when the
    /// filesystem was found case-insensitive. GetHashCode normalizes the same way, keeping hashes
    /// consistent with Equals for the dictionaries that use this comparer.
    /// </summary>
    public class NormalizedComparer : StringComparer
    {
        StringComparer _base;

        public NormalizedComparer(bool is_case_sensitive)
        {
            _base = is_case_sensitive ? StringComparer.Ordinal : StringComparer.OrdinalIgnoreCase;
        }

        public override int Compare(string a, string b) => _base.Compare(MaybeNormalize(a), MaybeNormalize(b));
        public override bool Equals(string a, string b) => _base.Equals(MaybeNormalize(a), MaybeNormalize(b));
        public override int GetHashCode(string s) => _base.GetHashCode(MaybeNormalize(s)); 

        /// <summary>
        /// String.Normalize throws on invalid Unicode such as a lone surrogate; the raw string is
        /// then compared as it is.
        /// </summary>
        private string MaybeNormalize(string s)
        {
            try
            {
                return s.Normalize(System.Text.NormalizationForm.FormD);
            }
            catch (Exception e)
            {
                StorageUtils.Logger.WriteDebug("exception attempting to normalize string to FormD for comparison ignoring unicode form, string: {0}, exception: {1}", s, e);
                return s;
            }
        }
    }

    /// <summary>
    /// Holds one directory's direct children, keyed by full path rather than name with the owner's
    /// PathComparer. The cache's own _dirs map holds every node, and these dictionaries hold the
    /// links used for walking, removal and unloading.
    /// </summary>
    public class DirectoryNode
    {
        public string Path;
        /// <summary>
        /// Starts at 0 and is not written by _Unload, so it resets to 0 after a reload.
        /// </summary>
        public int Seq;

        Dictionary<string, FileNode> _files;
        Dictionary<string, DirectoryNode> _dirs;

        public DirectoryNode(FileSystemCache owner, string dirpath)
        {
            _files = new Dictionary<string, FileNode>(owner.PathComparer);
            _dirs = new Dictionary<string, DirectoryNode>(owner.PathComparer);

            Path = dirpath;
            Seq = 0;
        }

        public IEnumerable<DirectoryNode> Subdirectories { get { return _dirs.Values; } }
        public IEnumerable<FileNode> Files { get { return _files.Values; } }

        public void AddSubdirectory(DirectoryNode dir)
        {
            _dirs[dir.Path] = dir;
        }

        public void RemoveSubdirectory(string dirpath)
        {
            _dirs.Remove(dirpath);
        }

        public void AddFile(FileNode file)
        {
            _files[file.Path] = file;
        }

        public void RemoveFile(string filepath)
        {
            _files.Remove(filepath);
        }

        public bool ContainsFile(string filepath)
        {
            return _files.ContainsKey(filepath);
        }

        public FileNode GetFile(string filepath)
        {
            return _files[filepath];
        }

        public bool TryGetFile(string filepath, out FileNode fn)
        {
            return _files.TryGetValue(filepath, out fn);
        }

        // Do this to reduce the memory footprint of local Storage (local disable to get rid of the warning)
#pragma warning disable 618
        public void TrimExcessIfNeeded() { _dirs.TrimExcessIfNeeded(); }
#pragma warning restore 618
    }
}
