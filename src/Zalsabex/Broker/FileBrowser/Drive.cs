/*
 * Exposes one IVolume as a browsable drive, keeping a root entry, an optional home-based default
 * entry and an error string that are rebuilt whenever the volume's availability changes. Events
 * raised on the volume thread are posted onto the drive's own thread, where Init2 recomputes state
 * inside a write barrier and then fires Changed. Fields changed by Init2 are exposed through Read,
 * while the other properties forward straight to the volume. GetEntries and NewFolder post work
 * that connects the volume, resolves a directory through Entry.GetFSDir, calls the file system
 * provider and posts the result back to the caller's context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Concurrency;
using Zalsabex.FileSystem;
using Zalsabex.Broker.Api;
using DriveType = Zalsabex.Broker.Api.DriveType;

namespace Zalsabex.Broker.FileBrowser
{
    public class Drive : SharedObject<Drive, MiscThread>, Api.Drive
    {
        /// <summary>
        /// Set once by the static constructor; it can be null or blank, which Init2 treats as
        /// having no home directory.
        /// </summary>
        static string __homedir;
        /// <summary>
        /// Both separators are accepted so that Unix and Windows style paths split the same way.
        /// </summary>
        static readonly char[] __dirseparators = { '\\', '/' };

        // -------------------------------------------------------------------
        // state attributes
        // -------------------------------------------------------------------

        State                          _state;
        DriveType                      _type;
        IVolume                        _volume;
        /// <summary>
        /// "NotAvailable" while the volume is unavailable and null otherwise, including while the
        /// volume is available but not yet ready.
        /// </summary>
        string                         _error;
        Entry                          _defaultdir; // only for DriveType.Home
        Entry                          _rootdir;
        bool                           _lastvolumeavailable; // always touched by volume thread


        // -------------------------------------------------------------------
        // constructor
        // -------------------------------------------------------------------
        static Drive()
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix ||
                Environment.OSVersion.Platform == PlatformID.MacOSX)
            {
                __homedir = Environment.GetEnvironmentVariable("HOME");
            }
            else
            {
                __homedir = Environment.ExpandEnvironmentVariables("%HOMEDRIVE%%HOMEPATH%");
            }
        }


        // called on the allocator's thread.
        public Drive(State state, DriveType type, IVolume volume)
        {
            _state = state;
            _type = type;
            _volume = volume;
            _defaultdir = null;
            _rootdir = null;
            // Holds until Init2 runs; it stays this way if the volume is unavailable at
            // construction.
            _error = "NotAvailable";

            // Subscribing before IsAvailable is read means a change that arrives after the read
            // still posts a fresh Init2.
            _volume.RemovableChanged += ev_removable_changed;
            _volume.AvailabilityChanged += ev_availability_changed;

            _lastvolumeavailable = _volume.IsAvailable;
            if (_volume.IsAvailable)
            {
                // false because the object is not shared yet, so no write barrier or Changed event
                // is needed.
                Init2(false);
            }
        }


        // called on volume thread (when the availability of the volume changes)
        void ev_availability_changed()
        {
            // Only the log depends on a real change; Init2 is posted every time.
            if (_volume.IsAvailable != _lastvolumeavailable) {
                Log.WriteDebug("[broker/filebrowser/drive] availability on drive's volume changed: {0}: {1}",
                    _volume.IsAvailable, _volume);
            }

            // Init2 reads the volume's state when it runs on the drive thread, not the state at
            // the moment the event fired.
            Post(() => {
                // we're on our self's thread
                Init2(true);
            });
        }


        // called on volume thread (when the removable-state of the volume changes)
        void ev_removable_changed()
        {
            // Removable state is not cached here, so firing Changed is enough for listeners to
            // read IsRemovable again.
            Post(OnChanged);
        }


        // called on our self's thread.
        void Init2(bool isliveobject)
        {
            // Three cases: unavailable sets the error, available but not ready clears both
            // directories and the error, and ready builds the directories.
            if (!_volume.IsAvailable) {
                // On a live object each mutation is wrapped by WriteBarrier and OnChanged, which
                // expects the write lock to be held.
                if (isliveobject) WriteBarrier(false);
                _defaultdir = null;
                _rootdir = null;
                _error = "NotAvailable";
                if (isliveobject) OnChanged();
            }
            else if (!_volume.IsReadyForUse) {
                if (isliveobject) WriteBarrier(false);
                _defaultdir = null;
                _rootdir = null;
                _error = null;
                if (isliveobject) OnChanged();
            }
            else {
                using (var fsp = _volume.FSP.Use("broker/filebrowser/drive/init2")) {
                    // root_dir starts at the mount directory and is then reused as the cursor
                    // while walking down toward home.
                    var root_dir = fsp.GetDir(_volume.MountDir);
                    var default1 = Entry.NewFromDirPath(this, "/");
                    Entry defaultcurrent = default1;
                  
                    // split homedir and see if any suffixes match the volume.MountDir, 
                    // so we know whether to create a default dir, and if yes, what it should be.
                    // if MountDir is "/", this will not create a subst path.

                    var homepath = "";
                    if (_type == DriveType.Home &&
                        !string.IsNullOrWhiteSpace(__homedir) &&
                        __homedir.StartsWith(_volume.MountDir, StringComparison.Ordinal))
                    {
                        // example: __homedir = "/home/emp", _volume.MountDir = "/home"
                        // example: __homedir = "C:\\Users\\emp", _volume.MountDir = "C:\\"

                        homepath = __homedir;
                    }

                    // Components already covered by MountDir are skipped. With home "/home/emp"
                    // and mount "/home", the mount has 1 part and arr is ["home","emp"], so one
                    // step adds "emp" under "/". With "C:\\Users\\emp" and mount "C:\\", arr is
                    // ["C:","Users","emp"], so "Users" and then "emp" are added. An empty homepath
                    // gives no steps.
                    var __arr = homepath.Split(__dirseparators, StringSplitOptions.RemoveEmptyEntries);
                    for (var i = _volume.MountDir.Split(__dirseparators, StringSplitOptions.RemoveEmptyEntries).Length;
                             i < __arr.Length;
                             ++i)
                    {
                        root_dir = fsp.GetDir(root_dir, __arr[i]);
                        defaultcurrent = new Entry(root_dir, __arr[i], defaultcurrent);
                    }

                    if (isliveobject) WriteBarrier(false);
                    // If no step ran, the default stays null, so GetEntries falls back to the
                    // root.
                    _defaultdir = ReferenceEquals(defaultcurrent, default1) ? null : defaultcurrent;
                    _rootdir = default1;
                    _error = null;
                    if (isliveobject) OnChanged();
                }
            }

            // Records the value the next availability event compares against for its log line.
            _lastvolumeavailable = _volume.IsAvailable;
        }


        // This function is called from Volume thread
        public JDictionary ToJSON()
        {
            // Only the type and the volume are serialized; directories and the error are left out.
            var jd = new JDictionary();
            jd.Add("type", _type.ToString());
            jd.Add("volume", _volume.ToJSON());
            return jd;
        }


        public Guid   BrokerId    { get { return _state.BrokerId; } }
        public IVolume Volume    { get { return _volume; } }
        public string VolumeId    { get { return _volume.VolumeId; } }
        public bool   IsRemovable { get { return _volume.IsRemovable; } }
        public DriveType Type     { get { return _type; } }
        public string Title       { get { return _volume.Title; } }
        public string Subtitle    { get { return _volume.Subtitle; } }
        /// <summary>
        /// These three go through Read because Init2 replaces them on the drive thread.
        /// </summary>
        public FileSystemEntry Default { get { return Read((self) => self._defaultdir); } }
        public FileSystemEntry Root    { get { return Read((self) => self._rootdir); } }
        public string          Error   { get { return Read((self) => self._error); } }


        // This function is called from FileSystemAccess threads
        internal void DoFSCall(FileSystemEntry entry, ResultCallback<Tuple<IFileSystemProvider, IFileSystemDir>> cb)
        {
            // cb receives either the failure Status or the provider/directory pair. A null entry
            // means the root, and the entry must be an Entry created by this drive.
            Post(async () => {
                await _volume.TryConnect();

                // we're on our self's thread
                var e = entry ?? _rootdir;
                Result<Tuple<IFileSystemProvider, IFileSystemDir>> res = await ((Entry) e).GetFSDir(System.Threading.CancellationToken.None);
                if (res.IsFailure) {
                    Log.WriteWarning("[broker/filebrowser/drive] DoFSCall: failed because volume is not mounted: {0} : {1}", res, entry);
                    cb(res.Status);
                    return;
                }
                cb(res.Value);
            });
        }


        public void GetEntries(GetEntriesOptions options, FileSystemEntry entry, ResultCallback<IList<FileSystemEntry>> cb_result)
        {
            // clientcx is the caller's context; every outcome, success or failure, is delivered by
            // posting back to it.
            Post(async (clientcx) => {
                await _volume.TryConnect();

                // we're on the volume's thread (caller called Drive.Post())
                FileSystemEntry edir = entry ?? _defaultdir ?? _rootdir;
                // Both directories are null until Init2 has seen a ready volume.
                if (edir == null) {
                    Log.WriteDebug("[broker/filebrowser/drive] GetEntries: failed because drive has no root (yet?). Probably because volume is not available: {0} {1}.",
                        _volume.Title,
                        _volume.Subtitle ?? "");
                    clientcx.Post(()=> {
                        cb_result(Status.NotAvailable);
                    });
                    return;
                }

                // DoFSCall posts once more onto the drive thread, so the directory is resolved in
                // a second queued step.
                DoFSCall(edir, async (res) => {
                    if (res.IsFailure) {
                        clientcx.Post(()=> {
                            cb_result(res.Status);
                        });
                        return;
                    }
                    // The provider is held in use only for the duration of the listing.
                    using (var fs = res.Value.Item1.Use("broker/filebrowser/drive/getentries"))
                    {
                        Log.WriteDebug("[broker/filebrowser/drive] GetEntries: doing LsDir of {0} {1}, {2}", 
                            _volume.Title, 
                            _volume.Subtitle ?? "",
                            ((Entry) edir).DisplayPath);
                        Result<List<IFileSystemEntry>> res2 = await fs.LsDir(res.Value.Item2, System.Threading.CancellationToken.None);
                        if (res2.IsFailure) {
                            Log.WriteWarning("[broker/filebrowser/drive] GetEntries: failed to get entries: {0}", res2);
                            clientcx.Post(()=> {
                                cb_result(res2.Status);
                            });
                            return;
                        }

                        // Each listed item is wrapped as a child of edir, and hidden items are
                        // dropped from the list.
                        var l = res2.Value.Select(e2 => (FileSystemEntry) new Entry(this, e2, (Entry) edir)).Where(e2 => !((Entry) e2).IsHidden).ToList();
                        clientcx.Post(()=> {
                            cb_result(l);
                        });
                    }
                });
            });
        }


        /// <summary>
        /// Unlike GetEntries, parent has no fallback and must be an Entry belonging to this drive.
        /// </summary>
        public void NewFolder(string name, FileSystemEntry parent, ResultCallback<FileSystemEntry> cb_result)
        {
            Post(async (clientcx) => {
                await _volume.TryConnect();

                // we're on the volume's thread (caller called Drive.Post())
                Result<Tuple<IFileSystemProvider, IFileSystemDir>> ridir = await ((Entry) parent).GetFSDir(System.Threading.CancellationToken.None);
                if (ridir.IsFailure) {
                    Log.WriteWarning("[broker/filebrowser/drive] NewFolder: failed to mkdir because volume is not mounted: {0} : {1}", ridir, parent);
                    clientcx.Post(()=> {
                        cb_result(ridir.Status);
                    });
                    return;
                }

                using (var fs = ridir.Value.Item1.Use("broker/filebrowser/drive/getentries"))
                {
                    Log.WriteDebug("[broker/filebrowser/drive] NewFolder: doing MkDir(\"{0}\") in {1} {2}, {3}", 
                        name,
                        _volume.Title, 
                        _volume.Subtitle ?? "",
                        ((Entry) parent).DisplayPath);
                    // On success the new directory is wrapped as a child Entry of parent, using
                    // the given name.
                    Result<IFileSystemDir> res = await fs.MkDir(ridir.Value.Item2, name, System.Threading.CancellationToken.None);
                    if (res.IsFailure) {
                        Log.WriteWarning("[broker/filebrowser/drive] NewFolder: failed to mkdir: {0}", res);
                        clientcx.Post(()=> {
                            cb_result(res.Status);
                        });
                        return;
                    }

                    var l = new Entry(res.Value, name, (Entry) parent);
                    clientcx.Post(()=> {
                        cb_result(l);
                    });
                }
            });
        }


        /// <summary>
        /// Shallow copy, so the volume and Entry references are shared between the original and the
        /// copy.
        /// </summary>
        protected override Drive Copy()
        {
            return (Drive) MemberwiseClone();
        }


        // Writelock must be held
        internal void OnChanged()
        {
            // The cast matches the handler type Action<Api.Drive>.
            FireEvent(ChangedEvent, h => h((Api.Drive) this));
        }


        public event Action<Api.Drive> Changed
        {
            add    { AddHandler   (ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }

        /// <summary>
        /// Static descriptor passed to AddHandler, RemoveHandler and FireEvent to identify the
        /// Changed event for every drive.
        /// </summary>
        static Event<Action<Api.Drive>> ChangedEvent = new Event<Action<Api.Drive>>();
    }
}
