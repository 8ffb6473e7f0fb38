/*
 * Represents one file-browser entry on a drive: its name, directory flag, size, hidden and
 * restricted state, display path, optional parent and, once resolved, the directory it maps to on
 * the volume. Fields are set by the constructors or factories and read through `Read` on the
 * shared object. Each constructor builds the display path from the parent chain and then
 * normalizes its separators for the drive type. The restricted flag is computed last, because it
 * depends on the directory flag, the drive and the display path. `GetFastFSDir` lazily resolves
 * the volume directory by walking the display path from the mount point, then caches the directory
 * and the parent it finds.
 */
using System;
using System.IO;

using Base;
using Base;

using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.FileSystem;
using Zalsabex.JSONExtensions;

namespace Zalsabex.Broker.FileBrowser
{
    /// <summary>
    /// Entry in the file browser.
    /// </summary>
    public class Entry : SharedObject<Entry, MiscThread>, FileSystemEntry, /* HACK */ IHackAttachedFSEntry
    {
        // Source drive for the entry
        private Drive _drive;

        /// <summary>
        /// Used both to split the display path into segments and to find the last separator when
        /// locating a file's parent.
        /// </summary>
        private static readonly char[] _dirseparators = new char[] { '\\', '/' };

        public Zalsabex.Broker.Api.Drive Drive { get { return Read(self => self._drive); } }

        // <FileSystemEntry> :

        // Name of individual entry
        private string _name;        
        public string Name { get { return Read(self => self._name); } }

        // Is it a directory?
        private bool _isdir;
        public bool IsDirectory { get { return Read(self => self._isdir); } }

        // Size of the file (if it's not a directory and size is available)
        private long _size;
        public long Size { get { return Read(self => self._size); } }

        // How the path nicely for display
        // Example: NAS/Music/Zalsabex/Bender.mp3
        private string _disppath;
        public string DisplayPath { get { return Read(self => self._disppath); } }

        // </FileSystemEntry>

        // Resolved directory on the volume, if known
        private IFileSystemDir _dir;

        // Entry that this is relative to.
        // May be null 
        private Entry _parent;
        public Entry Parent { get { return Read(self => self._parent); } }

        /// <summary>
        /// Entries made by `NewFromDirPath` have no parent, so they count as roots until
        /// `GetFastFSDir` fills in `_parent`.
        /// </summary>
        public bool IsRoot { get { return Read(self => self._parent == null); } }

        private bool _ishidden;
        public bool IsHidden { get { return Read(self => self._ishidden); } }

        public bool IsReadOnly
        {
            get
            {
                return Read(self => self._parent == null && AppEnvironmentAccess.SystemInfo.IsNas == true);
            }
        }

        private bool _is_restricted;
        public bool IsRestrictedAccess { get { return Read(self => self._is_restricted); } }

        /// <summary>
        /// Serializes the entry (drive, directory flag and display path) to JSON.
        /// </summary>
        public JDictionary ToJSON()
        {
            // Only the drive, directory flag and path are written; `NewFromJSON` reads back `path`
            // and `isdir` and derives the name from the path, so size and hidden state are not
            // restored.
            JDictionary r = new JDictionary();
            r.Add("drive", _drive.ToJSON());
            r.Add("isdir", _isdir);
            r.Add("path", _disppath);

            return r;
        }

        public Base.Result< Tuple<IFileSystemProvider, IFileSystemDir> > GetFastFSDir()
        {
            // Check availability - volumes can mount and unmount
            if ((_drive.Volume.IsAvailable == false) || (_drive.Volume.MountDir == null))
            {
                Log.WriteDebug("[broker/filebrowser/entry] GetFSDir: volume was not available {0} {1} : {2}",
                    _drive.Volume.Title, _drive.Volume.Subtitle ?? "", !_drive.Volume.IsAvailable ? "!volume.IsAvailable" : "volume.MountDir == null");
                
                return new Result< Tuple<IFileSystemProvider, IFileSystemDir> >(Status.NotAvailable);
            }

            // Is dir already resolved?
            if (_dir != null)
            {
                return new Result<Tuple<IFileSystemProvider, IFileSystemDir>>(Tuple.Create(_drive.Volume.FSP, _dir));
            }

            using (var service = _drive.Volume.FSP.Use("broker/filebrowser/entry/GetFSDir"))
            {
                IFileSystemDir root = service.GetDir(_drive.Volume.MountDir);

                // Walks the segments, chaining a new `Entry` per segment onto the previous one,
                // starting from a fresh root entry. For "/Music/Rock", `current_dir` ends at Rock
                // and `cur_parent` ends at the Music entry, whose parent is the root. An empty
                // path leaves `cur_parent` null and resolves to the mount directory itself.
                Entry last_entry = NewFromDirPath(_drive, "/");
                Entry cur_parent = null;

                string[] parts = _disppath.Split(_dirseparators, StringSplitOptions.RemoveEmptyEntries);

                IFileSystemDir current_dir = root;

                foreach (string part in parts)
                {
                    current_dir = service.GetDir(current_dir, part);
                    cur_parent = last_entry;
                    // The directory constructor takes its drive from the parent, which is why the
                    // chain starts with a root entry that already carries `_drive`.
                    last_entry = new Entry(current_dir, part, cur_parent);
                }

                // Caching here lets later calls return at the `_dir != null` check without opening
                // the provider again.
                _dir = current_dir;
                _parent = cur_parent;

                return new Result<Tuple<IFileSystemProvider, IFileSystemDir>>(Tuple.Create(_drive.Volume.FSP, _dir));
            }
        }

        public System.Threading.Tasks.Task<Base.Result<Tuple<IFileSystemProvider, IFileSystemDir>>> GetFSDir(System.Threading.CancellationToken token)
        {
            // The result is computed synchronously and wrapped in an already completed task; the
            // token is not consulted.
            return System.Threading.Tasks.Task.FromResult(GetFastFSDir());
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public Entry(Drive d, IFileSystemEntry e, Entry parent)
        {
            _drive = d;
            _name = e.Name;
            // An entry is a directory exactly when the source entry exposes a directory object.
            _isdir = e.Directory != null;
            _size = e.Size;

            _ishidden = e.IsHidden;

            _dir = e.Directory;
            _parent = parent;

            // `_GenPath` needs `_parent`, `_name` and `_drive` already set, so these assignments
            // must come first.
            _disppath = _GenPath();
            _is_restricted = _is_restricted_access();
        }

        public Entry(IFileSystemDir dir, string dirname, Entry parent)
        {
            // The parent must be non-null here, because the drive is read from it.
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
            Entry r = NewFromDirPath(drive, j.GetString("path"));
            // `NewFromDirPath` always marks the entry as a directory, so the flag is overwritten
            // and the restriction is recomputed with the stored value.
            r._isdir = j.GetBool("isdir");
            r._is_restricted = r._is_restricted_access();

            return r;
        }

        private Entry() { }

        public static Entry NewFromDirPath(Drive drive, string path)
        {
            Entry r = new Entry();
            r._drive = drive;

            // A bare root separator keeps the separator as its name; any other path takes its last
            // segment, so "/Music/a.mp3" gives "a.mp3".
            if ((path == "/") || (path == "\\"))
            {
                r._name = r._fixsep(path);
            }
            else
            {
                r._name = Path.GetFileName(path);
            }

            r._isdir = true;
            // The path is stored as given apart from separators, and no parent is set.
            r._disppath = r._fixsep(path);
            r._is_restricted = r._is_restricted_access();
            return r;
        }

        public void GetParent(ResultCallback< FileSystemEntry > cb_result)
        {
            // Hops onto the object's own thread, then posts the callback to the caller's context
            // with the current parent, which may be null.
            Post( clientcx => 
            {
                clientcx.Post( () => 
                {
                    cb_result((Entry)_parent);
                });
            });
        }

        // WARNING: IT IS ASSUMED THAT PARENT OBJECTS ARE IMMUTABLE
        public Entry GetParent()
        {
            return Read(self => self._parent);
        }

        // Context: [Lock]
        private string _GenPath()
        {
            var sb = new System.Text.StringBuilder();
            // Builds the path from the root down, then converts the separators for the drive type.
            _BuildPath(this, (System.Text.StringBuilder)sb);
            return _fixsep(sb.ToString());
        }

        private string _fixsep(string path)
        {
            // Nas drives get forward slashes; Windows and every other type get backslashes, so
            // "/Music/Rock" becomes "\Music\Rock".
            DriveType type = Read(self => self._drive.Type);

            if (type == DriveType.Windows)
            {
                return path.Replace("/", "\\");
            }
            else if (type == DriveType.Nas)
            {
                return path.Replace("\\", "/");
            }

            return path.Replace("/", "\\");
        }

        // Only directories on local drives can be restricted
        private bool _is_restricted_access()
        {
            if (!_isdir)
            {
                return false;
            }

            Drive d = _drive;
            if (d == null || d.Type != DriveType.Local)
            {
                return false;
            }

            // HACK: Broker doesn't have environment-specific information, which is stored in FSP tree. This knowledge should
            // actually be part of the schema loaded into the FS, but this file browser expects this on a fresh machine.
            string localappdata = AppEnvironment.GetLocalApplicationDataDirectory();
            if (localappdata.StartsWith("C:", StringComparison.Ordinal))
            {
                // Drop C: from local app data path
                localappdata = localappdata.Substring(2);
            }

            string displayPath = _disppath;
            if (displayPath == localappdata)
            {
                return true;
            }

            // Also restrict any sub-directories of the LocalApplicationData directory, such as LocalLow
            string realLocalAppData = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            if (realLocalAppData.StartsWith("C:", StringComparison.Ordinal))
            {
                realLocalAppData = realLocalAppData.Substring(2);
            }

            // An ordinal prefix match also covers sub-directories, and it is case-sensitive.
            if (displayPath.StartsWith(realLocalAppData, StringComparison.Ordinal))
            {
                return true;
            }

            return false;
        }

        // Context: [MiscThread]
        private static void _BuildPath(Entry e, System.Text.StringBuilder sb)
        {
            if (e == null)
            {
                return;
            }

            // Recursing into the parent first puts the root's segments at the front.
            _BuildPath(e._parent, sb);

            // There needs to be a separator
            if (sb.Length == 0 || (sb[sb.Length - 1] != '/' && sb[sb.Length - 1] != '\\'))
            {
                sb.Append('/');
            }

            if ((e._name != "/") && (e._name != "\\"))
            {
                sb.Append(e._name);
            }
        }

        protected override Entry Copy()
        {
            // A shallow copy, so the drive, parent and resolved directory references are shared
            // with the original.
            return (Entry)this.MemberwiseClone();
        }

        // <FileSystemEntry>

        public event Action<FileSystemEntry> Changed { add { } remove { } }

        // </FileSystemEntry>

        public override string ToString()
        {
            // Produces, for example, "FileBrowser.Entry: NAS, Share : /Music"; the subtitle part
            // is left out when the subtitle is null.
            return string.Format ("FileBrowser.Entry: {0}{1} : {2}", _drive.Title, _drive.Subtitle != null ? ", " + _drive.Subtitle : "", _disppath);
        }

        Tuple<IFileSystemProvider, IFileSystemDir, string> IHackAttachedFSEntry.GetAttachedFSPath() 
        {
            // For directories, the result is the entry's own resolved directory with a null file
            // name.
            if (_isdir)
            {
                var result = GetFastFSDir();
                return result.IsSuccess ? Tuple.Create(result.Value.Item1, result.Value.Item2, (string)null) : null;
            }
            else
            {
                // if this is not a directory, we want the reference to this file excluding its actual name first
                Entry parent = _parent ?? NewFromDirPath(_drive, _disppath.Substring(0, Math.Max(_disppath.LastIndexOfAny(_dirseparators), 1)));
                var result = parent.GetFastFSDir();
                // Returns null when the parent directory cannot be resolved; otherwise it pairs
                // that directory with this file's name.
                return result.IsSuccess ? Tuple.Create(result.Value.Item1, result.Value.Item2, _name) : null;
            }
        }
    }
}
