/*
 * Builds a filtered list of drives from four drive providers and decides which file system entries
 * the user may pick. The providers are static, so the first FileBrowser creates them and every
 * later instance shares them. Each instance subscribes to their Changed events until Discard. A
 * provider change, or a change to an Enable flag, rebuilds Drives from scratch and raises Changed.
 * Extension filters and ChooseDirectory only affect IsEntrySelectable, so they raise Changed
 * without rebuilding the list.
 */
using System;
using System.Collections.Generic;
using Zalsabex.Broker.Api;
using System.Linq;
using QuameRio;

namespace Eldelin.Client.Models.FileBrowser
{
    public class FileBrowser
    {
        private RootBase _root;

        public FileBrowser(RootBase root)
        {
            _root = root;

            // Only the first instance gets here, so the providers and the BrokerChanged handler
            // stay bound to the first root; later roots are not hooked.
            if (ProviderLocal == null)
            {
                ProviderLocal = new ProviderLocal(root, root.LocalBroker);
                ProviderRemote = new ProviderRemote(root, root.Broker);
                ProviderDropbox = new ProviderDropbox(root, root.Broker);
                ProviderShares = new ProviderShares(root, root.Broker);

                // When the root changes broker, each provider still on the old broker moves to the
                // new one; the local provider stays on LocalBroker.
                root.BrokerChanged += (oldb, newb) =>
                    {
                        if (oldb == ProviderRemote.Broker)
                            ProviderRemote.SetBroker(newb);
                        if (oldb == ProviderShares.Broker)
                            ProviderShares.SetBroker(newb);
                        if (oldb == ProviderDropbox.Broker)
                            ProviderDropbox.SetBroker(newb);
                    };
            }

            // Every instance subscribes, so each one rebuilds its own Drives list when a shared
            // provider changes.
            ProviderLocal.Changed += ev_drivelistchanged;
            ProviderRemote.Changed += ev_drivelistchanged;
            ProviderDropbox.Changed += ev_drivelistchanged;
            ProviderShares.Changed += ev_drivelistchanged;
        }

        public void Discard()
        {
            // Later calls return here, so the handlers are removed only once.
            if (_isdiscarded)
                return;

            _isdiscarded = true;

            ProviderLocal.Changed -= ev_drivelistchanged;
            ProviderRemote.Changed -= ev_drivelistchanged;
            ProviderDropbox.Changed -= ev_drivelistchanged;
            ProviderShares.Changed -= ev_drivelistchanged;
        }

        /// <summary>
        /// Clears the list and refills it in a fixed order: local, remote, shares, Dropbox. Remote
        /// drives are added only when there is no broker, the broker is remote, or local drives are
        /// off. For example, with local and remote both enabled on a non-remote broker, only local
        /// drives appear.
        /// </summary>
        internal void ev_drivelistchanged()
        {
            _drives.Clear();
                         
            if (_enablelocal)
            {
                ProviderLocal.AddDriveWrappers(_drives);
            }

            if (_enableremote) if (_root.Broker == null || _root.Broker.IsRemote() || !_enablelocal)
                    ProviderRemote.AddDriveWrappers(_drives);

            if (_enableshares)
                    ProviderShares.AddDriveWrappers(_drives);            

            if (_enabledropbox)
                ProviderDropbox.AddDriveWrappers(_drives);
            
            OnChanged();
        }

        /// <summary>
        /// Each extension list is paired with a hash set that IsEntrySelectable uses for lookups.
        /// </summary>
        private ListDataSource<Drive> _drives = new ListDataSource<Drive>();
        private List<string> _allowed_file_extensions = new List<string>();
        private HashSet<string> _allowed_file_extensions_hash = new HashSet<string>();
        private List<string> _excluded_file_extensions = new List<string>();
        private HashSet<string> _excluded_file_extensions_hash = new HashSet<string>();
        
        public ListDataSource<Drive> Drives { get { return _drives; } }

        public IList<string> AllowedFileExtensions
        {
            get { return _allowed_file_extensions; }
            set
            {
                // The lookup set is built only here, so items added later to the returned list are
                // not seen by IsEntrySelectable.
                _allowed_file_extensions = value.ToList();
                _allowed_file_extensions_hash = new HashSet<string>(value);
                OnChanged();
            }
        }

        public IList<string> ExcludedFileExtensions
        {
            get { return _excluded_file_extensions; }
            set
            {
                _excluded_file_extensions = value.ToList();
                _excluded_file_extensions_hash = new HashSet<string>(value);
                OnChanged();
            }
        }

        /// <summary>
        /// Directories pass only in ChooseDirectory mode, and files only outside it. The lowercased
        /// extension keeps its dot, so "Song.FLAC" gives ".flac", and the filter lists must hold
        /// that form. An empty allow list admits any extension, and exclusion overrides allowing.
        /// </summary>
        public bool IsEntrySelectable(Zalsabex.Broker.Api.FileSystemEntry entry)
        {
            if (entry == null) return false;

            if (!entry.IsDirectory && ChooseDirectory) return false;

            if (entry.IsDirectory && !ChooseDirectory) return false;

            var ext = System.IO.Path.GetExtension(entry.Name).ToLower();

            if (_allowed_file_extensions.Count > 0 && !_allowed_file_extensions_hash.Contains(ext)) return false;

            if (_excluded_file_extensions_hash.Contains(ext)) return false;

            return true;
        }

        public event Action<FileBrowser> Changed;
        private void OnChanged() { if (Changed != null) Changed(this); }

        private bool _choosedirectory;
        public bool ChooseDirectory
        {
            get { return _choosedirectory; }
            // Changed is raised only when the value actually changes.
            set { if (_choosedirectory != value) { _choosedirectory = value; OnChanged(); } }
        }

        private bool _enableremote;
        public bool EnableRemote
        {
            get { return _enableremote; }
            // Rebuilding the drive list also raises Changed.
            set { if (_enableremote != value) { _enableremote = value; ev_drivelistchanged(); } }
        }

        private bool _enablelocal;
        public bool EnableLocal
        {
            get { return _enablelocal; }
            set { if (_enablelocal != value) { _enablelocal = value; ev_drivelistchanged(); } }
        }

        private bool _enableshares;
        public bool EnableShares
        {
            get { return _enableshares; }
            set { if (_enableshares != value) { _enableshares = value; ev_drivelistchanged(); } }
        }

        private bool _enabledropbox;
        public bool EnableDropbox
        {
            get { return _enabledropbox; }
            set { if (_enabledropbox != value) { _enabledropbox = value; ev_drivelistchanged(); } }
        }

        public void AddShare(string netpath, string username, string password, string workgroup, Action<string, Drive> cb)
        {
            ProviderShares.AddShare(netpath, username, password, workgroup, cb);
        }

        public void RemoveShare(Drive d)
        {
            ProviderShares.RemoveShareDrive(d);
        }


        /// <summary>
        /// Static fields, shared by every FileBrowser instance.
        /// </summary>
        static ProviderLocal ProviderLocal;
        static ProviderRemote ProviderRemote;
        static ProviderDropbox ProviderDropbox;
        static ProviderShares ProviderShares;

        private bool _isdiscarded;        
    }
}
