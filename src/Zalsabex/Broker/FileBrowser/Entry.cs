/*
 * Represents one file or folder on a drive, with a display path, flags and a lazily resolved
 * file-system directory and parent. Entries are built from a file-system entry, from a directory
 * walk, from a bare path or from JSON. Path-built entries start with no directory or parent, and
 * GetFastFSDir fills in both by walking the display path down from the volume's mount directory.
 * GetFSDir first connects Share drives that are not ready, on the entry's own thread. Display
 * paths use forward slashes on NAS drives and backslashes on all other drives.
 */
using System;
using System.Text;
using Zalsabex.Concurrency;
using PribeNia;
using Zalsabex.FileSystem;
using static Zalsabex.AppEnvironmentAccess;
using Zalsabex.Broker.Api;
using Zalsabex.JSONExtensions;

using Base;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;
using DriveType = Zalsabex.Broker.Api.DriveType;

namespace Zalsabex.Broker.FileBrowser
{
    public class Entry : SharedObject<Entry, MiscThread>, FileSystemEntry, IHackAttachedFSEntry
    {
        private Drive _drive;
        private string _name;
        private bool _isdir;
        private long _size;
        private string _disppath;
        private bool _ishidden;
        private bool _is_restricted;
        /// <summary>
        /// Null until a constructor or GetFastFSDir sets it; once set, it is reused.
        /// </summary>
        private IFileSystemDir _dir;
        /// <summary>
        /// Null for roots, and for path-built entries until GetFastFSDir resolves it.
        /// </summary>
        private Entry _parent;

        public Api.Drive Drive { get { return Read(self => self._drive); } }

        public string Name { get { return Read(self => self._name); } }

        public bool IsDirectory { get { return Read(self => self._isdir); } }

        public long Size { get { return Read(self => self._size); } }

        public string DisplayPath { get { return Read(self => self._disppath); } }

        public Entry Parent { get { return Read(self => self._parent); } }

        public bool IsRoot
        {
            get { return Read(self => self._parent == null); }
        }

        public bool IsHidden { get { return Read(self => self._ishidden); } }

        /// <summary>
        /// Only a root can be read-only, and only when SystemInfo.IsNas.
        /// </summary>
        public bool IsReadOnly { get { return Read(self => self._parent == null ? SystemInfo.IsNas : false); } }

        public bool IsRestrictedAccess { get { return Read(self => self._is_restricted); } }

        /// <summary>
        /// Only the drive, isdir and path are stored; NewFromJSON rebuilds the name from the path,
        /// leaves size and hidden at default, and leaves the parent for GetFastFSDir.
        /// </summary>
        public JDictionary ToJSON()
        {
            JDictionary j = new JDictionary();
            j.Add("drive", _drive.ToJSON());
            j.Add("isdir", _isdir);
            j.Add("path", _disppath);
            return j;
        }

        public Result<Tuple<IFileSystemProvider, IFileSystemDir>> GetFastFSDir()
        {
            // Checked before the cache, so an unavailable volume reports NotAvailable even when
            // _dir is already set.
            if (!_drive.Volume.IsAvailable || _drive.Volume.MountDir == null)
            {
                Log.WriteDebug("[broker/filebrowser/entry] GetFSDir: volume was not available {0} {1} : {2}"
                    , _drive.Volume.Title, _drive.Volume.Subtitle ?? "", !_drive.Volume.IsAvailable ? "!volume.IsAvailable" : "volume.MountDir == null");
                return new Result<Tuple<IFileSystemProvider, IFileSystemDir>>(Status.NotAvailable);
            }

            if (_dir != null)
                return new Result<Tuple<IFileSystemProvider, IFileSystemDir>>(Tuple.Create(_drive.Volume.FSP, _dir));

            // no lock because only this thread writes
            using (var fs = _drive.Volume.FSP.Use("broker/filebrowser/entry/GetFSDir"))
            {
                IFileSystemDir root = fs.GetDir(_drive.Volume.MountDir);

                // Root entry for "/", whose name _fixsep turns into "\" on Share drives.
                Entry git = NewFromDirPath(_drive, @"/");
                Entry parent = null;
                IFileSystemDir dir = root;
                // For \Users\me the walk opens Users and then me, building the entries root →
                // Users → me. The Users entry becomes _parent. A root path has no components, so
                // _dir is the mount directory and _parent stays null.
                string[] dirnames = _disppath.Split(_dirseparators, StringSplitOptions.RemoveEmptyEntries);
                foreach (string dirname in dirnames)
                {
                    dir = fs.GetDir(dir, dirname);
                    parent = git;
                    git = new Entry(dir, dirname, parent);
                }

                _dir = dir;
                _parent = parent;

                return new Result<Tuple<IFileSystemProvider, IFileSystemDir>>(Tuple.Create(_drive.Volume.FSP, _dir));
            }
        }

        public Task<Result<Tuple<IFileSystemProvider, IFileSystemDir>>> GetFSDir(System.Threading.CancellationToken token)
        {
            // Only Share drives that are not ready are connected first; everything else resolves
            // right away.
            if (_drive.Type != DriveType.Share || _drive.Volume.IsReadyForUse)
                return Task.FromResult(GetFastFSDir());

            var tcs = new TaskCompletionSource<Result<Tuple<IFileSystemProvider, IFileSystemDir>>>();
            // Connecting runs on the entry's thread and completes the task afterwards; an
            // exception from TryConnect faults the task.
            Post(
                async () =>
                {
                    try
                    {
                        await _drive.Volume.TryConnect();
                        // If TryConnect doesn't make the volume available, this still completes
                        // normally with NotAvailable.
                        tcs.SetResult(GetFastFSDir());
                    }
                    catch (Exception ex)
                    {
                        tcs.TrySetException(ex);
                    }
                });
            return tcs.Task;
        }

        public Entry(Drive d, IFileSystemEntry e, Entry parent)
        {
            _drive = d;
            _name = e.Name;
            _isdir = e.Directory != null;
            _size = e.Size;
            _ishidden = e.IsHidden;
            _dir = e.Directory;
            _parent = parent;
            // _GenPath walks the parent chain, so _name and _parent must be set first.
            // _is_restricted_access then reads _isdir and _disppath.
            _disppath = _GenPath();
            _is_restricted = _is_restricted_access();
        }

        public Entry(IFileSystemDir dir, string dirname, Entry parent)
        {
            // parent must not be null; the drive is taken from it.
            _drive = (Drive)parent.Drive;
            _name = dirname;
            _isdir = true;
            _dir = dir;
            _parent = parent;
            _disppath = _GenPath();
            _ishidden = false;
            _is_restricted = _is_restricted_access();
        }

        public static Entry NewFromJSON(Drive drive, JDictionary j)
        {
            Entry e = NewFromDirPath(drive, j.GetString("path"));
            // NewFromDirPath assumes a directory; the saved flag replaces that, so the restricted
            // flag is computed again.
            e._isdir = j.GetBool("isdir");
            e._is_restricted = e._is_restricted_access();
            return e;
        }

        private Entry() { }

        public static Entry NewFromDirPath(Drive drive, string path)
        {
            Entry e = new Entry();
            e._drive = drive;

            // A root path keeps the separator as its name, converted to the drive's separator;
            // otherwise the last component is the name, e.g. \docs\a.txt gives a.txt.
            if (path == @"/" || path == @"\")
                e._name = e._fixsep(path);
            else
                e._name = System.IO.Path.GetFileName(path);

            e._isdir = true;
            e._disppath = e._fixsep(path);
            e._is_restricted = e._is_restricted_access();
            return e;
        }

        public void GetParent(ResultCallback<FileSystemEntry> cb_result)
        {
            // The callback is posted through clientcx rather than called directly, and gets
            // _parent, which is null for roots and unresolved entries.
            Post(clientcx =>
            {
                clientcx.Post(() => cb_result(_parent));
            });
        }

        public Entry GetParent()
        {
            return Read(self => self._parent);
        }

        public event Action<FileSystemEntry> Changed
        {
            // Handlers are discarded and the event is never raised.
            add { }
            remove { }
        }

        private string _GenPath()
        {
            StringBuilder sb = new StringBuilder();
            _BuildPath(this, sb);

            return _fixsep(sb.ToString());
        }

        private string _fixsep(string path)
        {
            // Reads _drive, so it must be set before any call; NewFromDirPath sets it first.
            DriveType dt = Read(self => self._drive.Type);
            if (dt == DriveType.Share)
                return path.Replace(@"/", @"\");
            else if (dt == DriveType.NAS)
                return path.Replace(@"\", @"/");
            else
                return path.Replace(@"/", @"\");
        }

        /// <summary>
        /// Marks folders on Share drives as restricted when they equal the app data folder or lie
        /// under the user's local app data folder, compared without the "C:" prefix because display
        /// paths have no drive letter.
        /// </summary>
        private bool _is_restricted_access()
        {
            // Files and non-Share drives are never restricted.
            if (!_isdir || _drive?.Type != DriveType.Share)
                return false;

            string path = AppEnvironment.GetLocalApplicationDataDirectory();
            if (path.StartsWith("C:", StringComparison.Ordinal))
                path = path.Substring(2);

            // The app data folder matches only exactly, while anything under LocalApplicationData
            // matches by prefix.
            if (_disppath == path)
                return true;

            string path2 = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            if (path2.StartsWith("C:", StringComparison.Ordinal))
                path2 = path2.Substring(2);

            if (_disppath.StartsWith(path2, StringComparison.Ordinal))
                return true;

            return false;
        }

        private static void _BuildPath(Entry e, StringBuilder sb)
        {
            if (e == null)
                return;

            _BuildPath(e._parent, sb);
            // Recurses to the root first, then appends each name after a '/' unless the builder
            // already ends in a separator. Root names add nothing. Root "\" → Users → me gives
            // "/", "/Users", "/Users/me", and _fixsep makes that \Users\me on Share drives.
            if (sb.Length == 0 || (sb[sb.Length - 1] != '/' && sb[sb.Length - 1] != '\\'))
                sb.Append('/');
            if (e._name != "/" && e._name != @"\")
                sb.Append(e._name);
        }

        protected override Entry Copy()
        {
            // Shallow copy: _drive, _dir and _parent are shared with the original.
            return (Entry)MemberwiseClone();
        }

        public override string ToString()
        {
            return string.Format("FileBrowser.Entry: {0}{1} : {2}", _drive.Title, _drive.Subtitle != null ? ", " + _drive.Subtitle : "", _disppath);
        }

        /// <summary>
        /// Both separators are accepted, because display paths differ by drive type.
        /// </summary>
        private static readonly char[] _dirseparators = { '\\', '/' };

        /// <summary>
        /// A folder gives its own directory with no name; a file gives its parent's directory plus
        /// its name. A file restored from JSON has no parent yet, so its folder comes from its path.
        /// </summary>
        Tuple<IFileSystemProvider, IFileSystemDir, string> IHackAttachedFSEntry.GetAttachedFSPath()
        {
            if (_isdir)
            {
                var r = GetFastFSDir();
                if (!r.IsSuccess)
                    return null;
                // A null name means the directory itself is the target.
                return Tuple.Create(r.Value.Item1, r.Value.Item2, (string)null);
            }

            {
                // Cuts at the last separator but keeps at least one character: \docs\a.txt gives
                // \docs, and \a.txt gives \, the root.
                Entry parent = _parent ?? NewFromDirPath(_drive, _disppath.Substring(0, Math.Max(_disppath.LastIndexOfAny(_dirseparators), 1)));
                var r = parent.GetFastFSDir();
                if (!r.IsSuccess)
                    return null;
                return Tuple.Create(r.Value.Item1, r.Value.Item2, _name);
            }
        }
    }
}
