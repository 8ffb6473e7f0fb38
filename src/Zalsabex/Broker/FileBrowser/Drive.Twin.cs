/*
 * Models one drive for a file browser on top of an IVolume, keeping root and default directory
 * entries plus an error string in step with the volume's availability. The constructor subscribes
 * to the volume's events and, if the volume is available, builds that state inline. Later
 * availability events post a rebuild through Init2. Reads of the changing fields go through Read,
 * while GetEntries and NewFolder post file-system work and hand results back on the caller's
 * context via clientcx.Post.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Base;
using Zalsabex.Concurrency;
using Zalsabex.Broker.Api;
using Zalsabex.FileSystem;

namespace Zalsabex.Broker.FileBrowser
{
    public class Drive : SharedObject<Drive,MiscThread>, Broker.Api.Drive
    {
        /// <summary>
        /// Computed once per process: HOME on Unix and macOS, otherwise HOMEDRIVE plus HOMEPATH
        /// expanded; it is null on Unix when HOME is unset, which Init2 checks.
        /// </summary>
        static string __homedir;
        State         _state;
        Broker.Api.DriveType _type;
        IVolume       _volume;
        string        _error;
        Entry         _defaultdir;
        Entry         _rootdir;
        /// <summary>
        /// Last availability applied by Init2, used only to decide whether an availability event is
        /// worth logging.
        /// </summary>
        bool          _lastvolumeavailable;

        /// <summary>
        /// Both slash kinds count as separators, so Windows and Unix paths split the same way.
        /// </summary>
        static readonly char[] __dirseparators = new[] { '\\', '/' };

        static Drive()
        {
            __homedir = (   Environment.OSVersion.Platform == PlatformID.Unix
                         || Environment.OSVersion.Platform == PlatformID.MacOSX
                        ? Environment.GetEnvironmentVariable("HOME")
                        : Environment.ExpandEnvironmentVariables("%HOMEDRIVE%%HOMEPATH%"));
        }


        public Drive(State state, Broker.Api.DriveType type, IVolume volume)
        {
            _state = state;
            _type = type;
            _volume = volume;
            _defaultdir = null;
            _rootdir = null;
            _error = "NotAvailable";

            // Subscribing before IsAvailable is read means any change after that read still
            // reaches ev_availability_changed.
            _volume.RemovableChanged += ev_removable_changed;
            _volume.AvailabilityChanged += ev_availability_changed;
            _lastvolumeavailable = _volume.IsAvailable;
            // Passing false skips WriteBarrier and OnChanged, since the object is still being
            // constructed.
            if (_volume.IsAvailable)
                Init2(false);
        }
        void ev_availability_changed()
        {
            // Logs only when availability actually differs, but the rebuild below is posted on
            // every event.
            if (_volume.IsAvailable != _lastvolumeavailable)
                Log.WriteDebug("[broker/filebrowser/drive] availability on drive's volume changed: {0}: {1}",
                    _volume.IsAvailable,
                    _volume);

            Post(() =>
                 {
                     Init2(true);
                 });
        }
        void ev_removable_changed()
        {
            // IsRemovable is read live from the volume, so listeners only need notifying; no state
            // is rebuilt.
            Post(() =>
                 {
                     OnChanged();
                 });
        }
        /// <summary>
        /// Chooses one of three cases: not available, available but not ready, or ready. When
        /// isliveobject is true, WriteBarrier comes before the field writes and OnChanged after
        /// them.
        /// </summary>
        void Init2(bool isliveobject)
        {
            if (!_volume.IsAvailable)
            {
                if (isliveobject)
                    WriteBarrier();
                _defaultdir = null;
                _rootdir = null;
                _error = "NotAvailable";
                if (isliveobject)
                    OnChanged();
            }
            else if (!_volume.IsReadyForUse)
            {
                // not ready to serve sub-dirs or fs events
                if (isliveobject)
                    WriteBarrier();
                _defaultdir = null;
                _rootdir = null;
                // Unlike the unavailable case the error is cleared, so a present but not-ready
                // drive reports no error while still having no root.
                _error = null;
                if (isliveobject)
                    OnChanged();
            }
            else
            {
                using (var fs = _volume.FSP.Use("broker/filebrowser/drive/init2"))
                {
                    var vdir = fs.GetDir(_volume.MountDir);
                    // The default directory starts as root and is extended by one entry per home
                    // path component below.
                    var rootdir = Entry.NewFromDirPath(this, "/");
                    Entry defaultdir = rootdir;
                    string dstr = "";
                    if (_type == Broker.Api.DriveType.FileSystem) // only enable the default home dir for file systems, not for media libraries
                    {
                        // Ordinal prefix test: with mount dir /home and HOME /home/user, the home
                        // dir qualifies; otherwise dstr stays empty and no components are walked.
                        if (!string.IsNullOrWhiteSpace(Drive.__homedir) &&
                            Drive.__homedir.StartsWith(_volume.MountDir, StringComparison.Ordinal))
                            dstr = Drive.__homedir;
                    }
                    var sdirs = dstr.Split(__dirseparators, StringSplitOptions.RemoveEmptyEntries);
                    // didx skips the components the mount dir already covers: mount /home (1
                    // component) and sdirs [home, user] walk only user; mount / (0 components)
                    // walks both.
                    int didx = _volume.MountDir.Split(__dirseparators, StringSplitOptions.RemoveEmptyEntries).Length;
                    var curdir = vdir;
                    while (didx < sdirs.Length)
                    {
                        curdir = fs.GetDir(curdir, sdirs[didx]);
                        // Each new Entry takes the previous one as parent, forming a chain from
                        // root down to the home dir.
                        defaultdir = new Entry(curdir, sdirs[didx], defaultdir);
                        didx++;
                    }

                    if (isliveobject)
                        WriteBarrier();
                    // Stays null when no component was walked, so GetEntries falls back to root.
                    _defaultdir = (defaultdir == rootdir ? null : defaultdir);
                    _rootdir = rootdir;
                    _error = null;
                    if (isliveobject)
                        OnChanged();
                }
            }
            
            // Recorded on every path so the next availability event compares against the state
            // just applied.
            _lastvolumeavailable = _volume.IsAvailable;
        }
        public JDictionary ToJSON()
        {
            var json = new JDictionary();
            json.Add("type", _type.ToString());
            json.Add("volume", _volume.ToJSON());

            return json;
        }

        public Guid BrokerId { get { return _state.BrokerId; } }

        public IVolume Volume { get { return _volume; } }
        public string VolumeId { get { return _volume.VolumeId; } }
        public bool IsRemovable { get { return _volume.IsRemovable; } }

        public Broker.Api.DriveType Type { get { return _type; } }

        public string Title { get { return _volume.Title; } }
        public string Subtitle { get { return _volume.Subtitle; } }

        /// <summary>
        /// These go through Read because Init2 can replace the fields in a later rebuild; the other
        /// properties read the volume or fields set only in the constructor.
        /// </summary>
        public Broker.Api.FileSystemEntry Default { get { return Read(self => self._defaultdir); } }
        public Broker.Api.FileSystemEntry Root { get { return Read(self => self._rootdir); } }
        public string Error { get { return Read(self => self._error); } }

        /// <summary>
        /// Resolves entry, or root when entry is null, to a provider and directory, then passes
        /// either that pair or the failure status to cb.
        /// </summary>
        internal void DoFSCall(Broker.Api.FileSystemEntry entry, ResultCallback<Tuple<IFileSystemProvider, IFileSystemDir>> cb)
        {
            Post(async () =>
                 {
                     var ridir = await ((Entry)(entry ?? _rootdir)).GetFSDir();
                     if (!ridir.IsSuccess)
                     {
                         Log.WriteWarning("[broker/filebrowser/drive] DoFSCall: failed because volume is not mounted: {0} : {1}", ridir, entry);
                         cb(ridir.Status);
                         return;
                     }

                     cb(ridir.Value);
                 });
        }

        public void GetEntries(GetEntriesOptions options, Broker.Api.FileSystemEntry entry, ResultCallback<IList<Broker.Api.FileSystemEntry>> cb_result)
        {
            // A null entry falls back to the default dir, then to root, so it opens the home
            // directory when Init2 found one.
            Post(clientcx =>
                 {
                     var edir = entry;
                     if (edir == null)
                     {
                         edir = _defaultdir;
                         if (edir == null)
                             edir = _rootdir;
                     }

                     // Both fallbacks are null when the volume was unavailable or not ready at the
                     // last rebuild, so the reply is NotAvailable without touching the file
                     // system.
                     if (edir == null)
                     {
                         Log.WriteDebug("[broker/filebrowser/drive] GetEntries: failed because drive has no root (yet?). Probably because volume is not available: {0} {1}.",
                                _volume.Title, _volume.Subtitle ?? "");
                         clientcx.Post(() => cb_result(Status.NotAvailable));
                         return;
                     }

                     // Any failure from DoFSCall is forwarded unchanged to cb_result on the
                     // caller's context.
                     DoFSCall(edir, async res =>
                              {
                                  if (res.IsFailure)
                                  {
                                      clientcx.Post(() => cb_result(res.Status));
                                      return;
                                  }

                                  using (var fs = res.Value.Item1.Use("broker/filebrowser/drive/getentries"))
                                  {
                                      Log.WriteDebug("[broker/filebrowser/drive] GetEntries: doing LsDir of {0} {1}, {2}", _volume.Title, _volume.Subtitle ?? "", ((Entry)edir).DisplayPath);
                                      var res2 = await fs.LsDir(res.Value.Item2);
                                      if (!res2.IsSuccess)
                                      {
                                          Log.WriteWarning("[broker/filebrowser/drive] GetEntries: failed to get entries: {0}", res2);
                                          clientcx.Post(() => cb_result(res2.Status));
                                          return;
                                      }

                                      // Only directories and plain files are returned; LsDir
                                      // entries of any other type are dropped.
                                      var l = res2.Value.Select(x => (Broker.Api.FileSystemEntry)x).Where(e => e.Type == FileSystemEntryType.Directory || e.Type == FileSystemEntryType.File).ToList();
                                      clientcx.Post(() => cb_result(l));
                                  }
                              });
                 });
        }
        public void NewFolder(string name, Broker.Api.FileSystemEntry parent, ResultCallback<Broker.Api.FileSystemEntry> cb_result)
        {
            Post(async clientcx =>
                 {
                     // Resolves the parent to its directory handle; a failure status goes straight
                     // back to the caller.
                     var ridir = await ((Entry)parent).GetFSDir();
                     if (!ridir.IsSuccess)
                     {
                         Log.WriteWarning("[broker/filebrowser/drive] NewFolder: failed to mkdir because volume is not mounted: {0} : {1}", ridir, parent);
                         clientcx.Post(() => cb_result(ridir.Status));
                         return;
                     }

                     using (var fs = ridir.Value.Item1.Use("broker/filebrowser/drive/getentries"))
                     {
                         Log.WriteDebug("[broker/filebrowser/drive] NewFolder: doing MkDir(\"{0}\") in {1} {2}, {3}", name, _volume.Title, _volume.Subtitle ?? "", ((Entry)parent).DisplayPath);
                         var res = await fs.MkDir(ridir.Value.Item2, name);
                         if (!res.IsSuccess)
                         {
                             Log.WriteWarning("[broker/filebrowser/drive] NewFolder: failed to mkdir: {0}", res);
                             clientcx.Post(() => cb_result(res.Status));
                             return;
                         }

                         // The new entry is chained to parent, the same way Init2 links the
                         // default directory.
                         var e = new Entry(res.Value, name, (Entry)parent);
                         clientcx.Post(() => cb_result(e));
                     }
                 });
        }

        /// <summary>
        /// MemberwiseClone is shallow, so the copy shares the volume, state and entry references.
        /// </summary>
        protected override Drive Copy()
        {
            return (Drive)this.MemberwiseClone();
        }

        internal void OnChanged()
        {
            FireEvent(ChangedEvent, h => h(this));
        }
        /// <summary>
        /// Static descriptor used by AddHandler, RemoveHandler and FireEvent; OnChanged passes this
        /// drive so handlers can tell which drive changed.
        /// </summary>
        static Zalsabex.Concurrency.Event<Action<Broker.Api.Drive>> ChangedEvent = new Zalsabex.Concurrency.Event<Action<Broker.Api.Drive>>();
        public event Action<Broker.Api.Drive> Changed
        {
            add    { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }
    }
}
