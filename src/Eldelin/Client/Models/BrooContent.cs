/*
 * Exposes localization and broker description objects to a scripting layer through
 * attribute-declared extension classes, and wraps broker file-browser drives for a file browser.
 * The description container extensions convert a blob's text to a BrooDocument and hand it to a
 * callback: plain text for sources starting with "Rovi", Markdown otherwise. Drive tracks a
 * current directory and its listing, and loads entries asynchronously; a sequence counter ensures
 * only the newest request updates state. Each of Drive's loading-state changes calls NotifyChanged
 * on the root's BrooContext. ProviderBroker fetches the broker's drive list, keeps one Drive
 * wrapper per broker drive and raises Changed when that set changes, while each subclass supplies
 * its drive options and DriveType.
 */
using MarkdownConverter;
using Zalsabex.Broker.Api;
using Eldelin;
using Eldelin.Client.Models;
using Zalsabex.JSONExtensions;
using System;
using System.Collections.Generic;
using System.Linq;
using Zendazo;
using QuameRio;
using Base.Data.Source;

namespace Eldelin.Client.Models
{
	[Extension(typeof(MetadataLocalization))]
	[ExposeMethod("update_language_preferences", "UpdateLanguagePreferences")]
	[ExposeMethod("update_content_preferences", "UpdateContentPreferences")]
	[ExposeMethod("get_native_language_name", "GetNativeDisplayNameByTag")]
	[ExposeMethod("get_source_display_name", "GetSourceDisplayName")]
    public static class brooexposure_MetadataLocalization
    {
        /// <summary>
        /// Backs an exposed property with the content preference list, whose entries have the form
        /// "source:language"; it is built and cached on first read.
        /// </summary>
        public static List<string> property_get_editorial_content_settings(MetadataLocalization localization)
        {
            return localization.ContentPreferences;
        }
    }
}

namespace Eldelin.Client.Models
{
	[Extension(typeof(Zalsabex.Broker.Api.LocalizedDescriptionText))]
	[ExposeProperty("language", "Language")]
	[ExposeProperty("source", "Source")]
	[ExposeProperty("author", "Author")]
	[ExposeProperty("source_url", "SourceUrl")]
	public static class brooexposure_BROKERLocalizedDescriptionText
	{
		public static string property_get_blob_title(LocalizedDescriptionText ltl)
		{
			// Takes the text after the last '/' in SourceUrl, turns underscores into spaces and
			// URL-decodes the result, so ".../Miles_Davis" yields "Miles Davis". If there is no
			// '/', LastIndexOf returns -1 and the whole string is used.
			return Utils.UrlDecode(ltl.SourceUrl.Substring(ltl.SourceUrl.LastIndexOf('/')+1).Replace("_", " "));
		}
	}
	
	[Extension(typeof(Zalsabex.Broker.Api.LocalizedDescriptionContainer))]
	[ExposeProperty("images", "Images")]
	[ExposeProperty("selected_blob", "SelectedBlob")]
	[ExposeProperty("blobs", "Blobs")]

	// method_update_selected_blob: Updates the selected blob and returns the converted text.
	// method_get_broo_document: Converts the currently selected blob.
	public static class brooexposure_BROKERLocalizedDescriptionContainer
	{
		/// <summary>
		/// Converts the current SelectedBlob without changing the selection, so SelectedBlob must
		/// already be set. GetLocalizedTextForBroo sets it to the first blob. The callback runs
		/// synchronously, before this method returns.
		/// </summary>
		public static void method_get_broo_document(LocalizedDescriptionContainer container, Action<BrooDocument> cb)
		{
			BrooDocument doc;
			// Rovi blobs are raw text, not markdown
			if(container.SelectedBlob.Source.StartsWith("Rovi", StringComparison.Ordinal))
				doc=MarkdownConverter.MarkdownConverter.ConvertTextToBroo(container.SelectedBlob.Text);
			else
				doc=MarkdownConverter.MarkdownConverter.ConvertMarkdownToBroo(container.SelectedBlob.Text, true);

			cb(doc);
		}

		public static void method_update_selected_blob(LocalizedDescriptionContainer container, string lang, string source, Action<BrooDocument> cb)
		{
			// First throws InvalidOperationException unless some blob matches both language and
			// source exactly, so callers should pass a pair taken from Blobs. The selection is
			// stored on the container, so later method_get_broo_document calls convert this blob.
			container.SelectedBlob=container.Blobs.First(x => x.Language==lang && x.Source==source);

			BrooDocument doc;
			// Rovi blobs are raw text, while Wikipedia blobs are Markdown
			if(container.SelectedBlob.Source.StartsWith("Rovi", StringComparison.Ordinal))
				doc=MarkdownConverter.MarkdownConverter.ConvertTextToBroo(container.SelectedBlob.Text);
			else
				doc=MarkdownConverter.MarkdownConverter.ConvertMarkdownToBroo(container.SelectedBlob.Text, true);

			cb(doc);
		}
	}
}

namespace Eldelin.Client.Models.FileBrowser
{
	using Base.Data.Source;
	using Base.Observer;
	using QuameRio;
	using Zalsabex.Broker.Api;
	using System;
	using System.Collections.Generic;
	using System.Linq;

	public class Drive {
		private RootBase _root;
		private DriveType _type;
		private Zalsabex.Broker.Api.Drive _d;
		private FileSystemEntry _cwd;
		private bool _isloading;
		private IList<FileSystemEntry> _files;
        private string _errorloading;
		/// <summary>
		/// Incremented by Cd and CdUp. Each async callback captures the value current when its
		/// request started and discards its result if a newer navigation has moved the counter
		/// since.
		/// </summary>
		private int _seq;
		/// <summary>
		/// Guards Init so that it navigates only once.
		/// </summary>
		private bool _init;

		public Drive(RootBase root, Broker broker, Zalsabex.Broker.Api.Drive d, DriveType type) {
			_root = root;
			_type = type;
			_d = d;
		}

		public Zalsabex.Broker.Api.Drive BrokerDrive {
			get { return _d; }
		}
		public DriveType Type {
			get { return _type; }
		}
		public string ErrorLoading {
			get { return _errorloading; }
		}
		public bool IsLoading {
			get { return _isloading; }
		}
		public FileSystemEntry CurrentDirectory {
			get { return _cwd; }
		}
		public bool HasDefault {
			get { return (_d.Default != null); }
		}
		public IList<FileSystemEntry> Files {
			get { return _files; }
		}
		public bool AtHome {
			// Compares by DisplayPath rather than by object, so an entry fetched separately that
			// names the default folder still counts as home.
			get { return (_cwd != null && _d.Default != null && _cwd.DisplayPath == _d.Default.DisplayPath); }
		}
		public bool AtRestrictedAccess {
			get { return (_cwd != null && _cwd.IsRestrictedAccess); }
		}

		/// <summary>
		/// Re-enters Cd with the same directory, which bumps the sequence and makes any load still
		/// in flight be ignored.
		/// </summary>
		public void Refresh() {
			Cd(_cwd);
		}
		public void CdDefault() {
			// Falls back to the drive root when the broker drive has no default folder.
			Cd(_d.Default ?? _d.Root);
		}
		public void CdRoot() {
			Cd(_d.Root);
		}

		/// <summary>
		/// Later calls keep whatever directory the user has reached.
		/// </summary>
		public void Init() {
			if(_init)
				return;
			_init = true;

			CdDefault();
		}

		/// <summary>
		/// Climbs the parent chain one GetParent call at a time; count is how many more steps
		/// remain after this one, and at zero the parent is handed to Cd. For example, CdUp(2)
		/// calls goup(cwd, seq, 1): the first callback recurses on the parent with count 0, and the
		/// second callback calls Cd on the grandparent. A failure at any step clears the loading
		/// flag and records the status without moving.
		/// </summary>
		private void goup(FileSystemEntry dir, int seq, int count) {
			dir.GetParent(new ResultCallback<FileSystemEntry>(res => {
				if(_seq != seq)
					return;

				if(count <= 0) {
					_isloading = false;
					_errorloading = res.IsSuccess ? null : res.Status.ToString();

					_root.LoadContext.BrooContext.NotifyChanged(this);

					// Cd takes a new sequence number and sets the loading flag again right after
					// it was cleared above.
					if(res.IsSuccess)
						Cd(res.Value);
				}
				else {
					if(!res.IsSuccess) {
						_isloading = false;
						_errorloading = res.IsSuccess ? null : res.Status.ToString();
						_root.LoadContext.BrooContext.NotifyChanged(this);
						return;
					}
					goup(res.Value, seq, --count);
				}
			}));
		}
		/// <summary>
		/// With no current directory there is nothing to climb from, so it goes to the root. A
		/// count of zero or less still climbs one level, because goup moves to the parent before
		/// testing the count.
		/// </summary>
		public void CdUp(int count) {
			if(_cwd != null) {
				_isloading = true;
				_root.LoadContext.BrooContext.NotifyChanged(this);

				goup(_cwd, ++_seq, --count);
			}
			else
				CdRoot();
		}

		public void NewFolder(string name, Action<string, FileSystemEntry> cb) {
			// Creates the folder under the current directory. The callback gets the status and the
			// new entry, or null on failure; the listing is not reloaded here.
			_d.NewFolder(name, _cwd, new ResultCallback<FileSystemEntry>(res => { cb(res.Status, res.IsSuccess ? res.Value : null); }));
		}

		/// <summary>
		/// The directory is set at once, so until the callback lands CurrentDirectory already names
		/// the new folder while Files still holds the previous listing.
		/// </summary>
		public void Cd(FileSystemEntry dir) {
			_cwd = dir;
			int seq = ++_seq;

			_isloading = true;
			_root.LoadContext.BrooContext.NotifyChanged(this);

			_d.GetEntries(null, _cwd, new ResultCallback<IList<FileSystemEntry>>(res => {
				if(_seq != seq)
					return;
				_isloading = false;
                _errorloading = res.IsSuccess ? null : res.Status.ToString();
				// Drops hidden entries, puts directories first (OrderByDescending on a bool places
				// true first) and sorts each group by Name. On failure Files becomes null and
				// ErrorLoading holds the status.
				_files = res.IsSuccess ? res.Value.Where(x => !x.IsHidden).OrderByDescending(x => x.IsDirectory).ThenBy(x => x.Name).ToList() : null;
				_root.LoadContext.BrooContext.NotifyChanged(this);
			}));
		}
	}
	public abstract class ProviderBroker<T> where T : Drive {
		protected RootBase _root;
		protected Zalsabex.Broker.Api.Broker _broker;
		/// <summary>
		/// Bumped by every SetBroker. GetDrives results and DriveList handlers from an earlier
		/// broker compare against it and do nothing once it has moved on.
		/// </summary>
		private long _seq;
		private Zalsabex.Broker.Api.GetDrivesOptions _options;
		private Zalsabex.Broker.Api.Drives _brokerdrives;
		/// <summary>
		/// Keyed by the broker's drive object, so a drive keeps its wrapper, including its current
		/// directory, across list changes.
		/// </summary>
		private Dictionary<Zalsabex.Broker.Api.Drive, T> _drives = new Dictionary<Zalsabex.Broker.Api.Drive, T>();

		protected abstract T NewDriveWrapper(RootBase root, Zalsabex.Broker.Api.Broker broker, Zalsabex.Broker.Api.Drive d);

		public ProviderBroker(RootBase root, Zalsabex.Broker.Api.Broker broker, Zalsabex.Broker.Api.GetDrivesOptions options) {
			_root = root;
			_options = options;
			SetBroker(broker);
		}

		/// <summary>
		/// Clears all wrappers and raises Changed before requesting drives, so listeners see an
		/// empty set until the new list arrives. A null broker leaves the provider empty, and a
		/// failed GetDrives result is ignored.
		/// </summary>
		public void SetBroker(Zalsabex.Broker.Api.Broker broker) {
			_broker = broker;
			_brokerdrives = null;
			_drives.Clear();
			OnChanged();
			long seq = ++_seq;

			if(broker == null)
				return;
		
			_broker.FileBrowser.GetDrives(_options, new ResultCallback<Zalsabex.Broker.Api.Drives>(res => {
				if(!res.IsSuccess)
					return;
				if(_seq != seq)
					return;

				_brokerdrives = res.Value;
				foreach(Zalsabex.Broker.Api.Drive d in _brokerdrives.DriveList)
					_drives[d] = NewDriveWrapper(_root, _broker, d);
				// After a later SetBroker the sequence check makes this handler return
				// immediately. Otherwise it diffs the new list against _drives and raises Changed
				// only if a wrapper was added or removed.
				_brokerdrives.DriveList.Changed += delegate(IDataSource _) {
					if(_seq != seq)
						return;

					bool dirty = false;

					// Every known drive starts as a removal candidate and is struck off when it is
					// still present in the list.
					var toremove = new HashSet<Zalsabex.Broker.Api.Drive>(_drives.Keys);
					foreach(var d in _brokerdrives.DriveList) {
						Drive drive;
						if(Add(d, out drive))
							dirty = true;	
						toremove.Remove(d);
					}
					foreach(var d in toremove) {
						_drives.Remove(d);
						dirty = true;
					}

					if(dirty)
						OnChanged();
				};

				OnChanged();
			}));
		}
		/// <summary>
		/// Returns true only when a new wrapper was created; an existing wrapper is returned
		/// unchanged.
		/// </summary>
		protected bool Add(Zalsabex.Broker.Api.Drive bd, out Drive drive) {
			if(!_drives.ContainsKey(bd)) {
				drive = _drives[bd] = NewDriveWrapper(_root, _broker, bd);	
				return true;
			}
			else {
				drive = _drives[bd];
				return false;
			}
		}

		/// <summary>
		/// Appends to ret without clearing it, ordering by DriveType, then Title, then Subtitle;
		/// null titles compare as empty strings.
		/// </summary>
		public void AddDriveWrappers(ListDataSource<T> ret) {
			var s = new ListDataSource<T>(_drives.Values);
			s.Sort((a, b) => {
				// Subtracting the enum values orders by their underlying numbers.
				int d = a.Type - b.Type;
				if(d != 0) return d;
				d = string.Compare(a.BrokerDrive.Title ?? "", b.BrokerDrive.Title ?? "");
				if(d != 0) return d;
				d = string.Compare(a.BrokerDrive.Subtitle ?? "", b.BrokerDrive.Subtitle ?? "");
				return d;
			});

			ret.AddRange(s);
		}

		public Zalsabex.Broker.Api.Broker Broker {
			get { return _broker; }
		}
		public event Action Changed;
		protected void OnChanged() {
			// Copying the delegate first means an unsubscribe between the null check and the call
			// cannot leave a null to invoke.
			var changed = Changed;
			if (changed != null)
				changed();
		}
	}
	public class ProviderRemote : ProviderBroker<Drive> {
		public ProviderRemote(RootBase root, Zalsabex.Broker.Api.Broker broker) : base(root, broker, new Zalsabex.Broker.Api.GetDrivesOptions() { EnableAttached = true }) {
		}
		protected override Drive NewDriveWrapper(RootBase root, Zalsabex.Broker.Api.Broker broker, Zalsabex.Broker.Api.Drive d) {
			return new Drive(root, broker, d, DriveType.Remote);
		}
	}
	public class ProviderLocal : ProviderBroker<Drive> {
		public ProviderLocal(RootBase root, Zalsabex.Broker.Api.Broker broker) : base(root, broker, new Zalsabex.Broker.Api.GetDrivesOptions() { EnableAttached = true }) {
		}
		protected override Drive NewDriveWrapper(RootBase root, Zalsabex.Broker.Api.Broker broker, Zalsabex.Broker.Api.Drive d) {
			return new Drive(root, broker, d, DriveType.Local);
		}
	}
	public class ProviderShares : ProviderBroker<Drive> {

		public ProviderShares(RootBase root, Zalsabex.Broker.Api.Broker broker) : base(root, broker, new Zalsabex.Broker.Api.GetDrivesOptions() { EnableShares = true }) {
		}

		protected override Drive NewDriveWrapper(RootBase root, Zalsabex.Broker.Api.Broker broker, Zalsabex.Broker.Api.Drive d) {
			return new Drive(root, broker, d, DriveType.Share);
		}
		/// <summary>
		/// On success the wrapper goes into _drives at once through Add. If the DriveList later
		/// reports the same broker drive object, that existing wrapper is reused. The callback
		/// receives the wrapper, or null on failure, along with the status.
		/// </summary>
		public void AddShare(string netpath, string username, string password, string workgroup, Action<string, Drive> cb) {
			_root.Broker.FileBrowser.AddShareDrive(new CIFSConfig() { NetworkPath= netpath, Username= username, Password= password, Workgroup= workgroup }, new ResultCallback<Zalsabex.Broker.Api.Drive>(res => {
				Drive d = null;
				if(res.IsSuccess)
					Add(res.Value, out d);
				cb(res.Status, (res.IsSuccess) ? d : null);
			}));
		}
		/// <summary>
		/// Only asks the broker to remove the share; the wrapper leaves _drives when the DriveList
		/// handler no longer sees the drive.
		/// </summary>
		public void RemoveShareDrive(Drive d) {
			_root.Broker.FileBrowser.RemoveShareDrive(d.BrokerDrive);
		}
	}
	public class ProviderDropbox : ProviderBroker<Drive> {
		public ProviderDropbox(RootBase root, Zalsabex.Broker.Api.Broker broker) : base(root, broker, new Zalsabex.Broker.Api.GetDrivesOptions() { EnableDropbox = true }) {
		}
		protected override Drive NewDriveWrapper(RootBase root, Zalsabex.Broker.Api.Broker broker, Zalsabex.Broker.Api.Drive d) {
			return new Drive(root, broker, d, DriveType.Dropbox);
		}
	}
}
