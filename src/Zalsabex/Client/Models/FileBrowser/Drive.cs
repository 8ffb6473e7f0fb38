/*
 * Wraps one broker drive as a browsable directory view that holds the current directory, its
 * visible entries and the loading and error state. Every navigation call ends in Cd, which sets
 * the state, notifies the root's BrooContext, and then fills Files from an asynchronous GetEntries
 * callback. A shared sequence number lets only the most recent request update the state, so
 * earlier callbacks that finish late are dropped.
 */
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models.FileBrowser
{
    public class Drive
	{
		private RootBase _root;
		private DriveType _type;
		private Broker.Api.Drive _d;
		private FileSystemEntry _cwd;
		private bool _isloading;
		private IList<FileSystemEntry> _files;
		private string _errorloading;

		/// <summary>
		/// Incremented by every Cd and CdUp; each async callback compares the value it captured
		/// with this field and returns early if a newer request has started.
		/// </summary>
		private int _seq;
		private bool _init;

		public Drive(RootBase root, Broker.Api.Broker broker, Broker.Api.Drive d, DriveType type)
		{
			_root = root;
			_type = type;
			_d = d;
		}

		public Broker.Api.Drive BrokerDrive { get { return _d; } }
		public DriveType Type { get { return _type; } }
        public string ErrorLoading { get { return _errorloading; } }
        public bool IsLoading { get { return _isloading; } }
        public FileSystemEntry CurrentDirectory {get {return _cwd;} }
	    public bool HasDefault { get { return _d.Default != null; } }
	    public IList<FileSystemEntry> Files { get {return _files; } }
	    /// <summary>
	    /// True only when a current directory and a default entry both exist and their DisplayPath
	    /// values are equal.
	    /// </summary>
	    public bool AtHome { get { return _cwd != null && _d.Default != null && _cwd.DisplayPath == _d.Default.DisplayPath; } }
	    public bool AtRestrictedAccess { get { return _cwd != null && _cwd.IsRestrictedAccess; } }

		public void Refresh()
		{
			Cd(_cwd);
		}

		public void CdDefault()
		{
			Cd(_d.Default ?? _d.Root);
		}

		public void CdRoot()
		{
			Cd(_d.Root);
		}

		/// <summary>
		/// Runs only once per instance: it moves to the default directory, or to Root when there is
		/// no default; later calls do nothing.
		/// </summary>
		public void Init()
		{
			if (_init) return;
			_init = true;
			CdDefault();
		}

		/// <summary>
		/// Walks parents recursively, one GetParent per level, and calls Cd on the parent reached
		/// once count hits zero; a failure at any level clears the loading flag and stores the
		/// status text.
		/// </summary>
		private void goup(FileSystemEntry dir, int seq, int count)
		{
			dir.GetParent(res =>
			              {
			              	// Discards the result if another navigation has started since this
			              	// walk began.
			              	if (_seq != seq) return;
			              	if (count <= 0)
			              	{
			              		_isloading = false;
			              		_errorloading = res.IsSuccess ? null : res.Status.ToString();
			              		_root.LoadContext.BrooContext.NotifyChanged(this);
			              		if (res.IsSuccess) Cd(res.Value);
			              	}
			              	else
			              	{
			              		if (res.IsSuccess)
			              			goup(res.Value, seq, count - 1);
			              		else
			              		{
			              			_isloading = false;
			              			_errorloading = res.IsSuccess ? null : res.Status.ToString();
			              			_root.LoadContext.BrooContext.NotifyChanged(this);
			              		}
			              	}
			              });
		}
		/// <summary>
		/// The count is decremented before goup, so CdUp(1) runs one GetParent and then Cd on that
		/// parent, and CdUp(2) moves up two levels; with no current directory it goes to Root.
		/// </summary>
		public void CdUp(int count)
		{
			if (_cwd != null)
			{
				_isloading = true;
				_root.LoadContext.BrooContext.NotifyChanged(this);
				// A new sequence number is taken here, and every recursive step keeps it.
				goup(_cwd, ++_seq, --count);
			}
			else
				CdRoot();
		}
		public void NewFolder(string name, System.Action<string, FileSystemEntry> cb)
		{
			_d.NewFolder(name, _cwd, res => cb((string)res.Status, res.IsSuccess ? res.Value : null));
		}
		/// <summary>
		/// Sets the current directory right away, before loading, so CurrentDirectory shows the
		/// target while IsLoading is true.
		/// </summary>
		public void Cd(FileSystemEntry dir)
		{
			_cwd = dir;
			int seq = ++_seq;
			_isloading = true;
			_root.LoadContext.BrooContext.NotifyChanged(this);
            _d.GetEntries(null, _cwd, res =>
			                               {
			                               	// Only the newest Cd may write Files and the flags.
			                               	if (_seq != seq) return;
			                               	_isloading = false;
			                               	_errorloading = res.IsSuccess ? null : res.Status.ToString();
			                               	// Hidden entries are removed, directories come first
			                               	// because OrderByDescending puts true before false,
			                               	// and names are sorted within each group; on failure
			                               	// Files becomes null.
			                               	_files = res.IsSuccess ?  res.Value.Where(x => !x.IsHidden).OrderByDescending(x => x.IsDirectory).ThenBy(x => x.Name).ToList() : null;
			                               	_root.LoadContext.BrooContext.NotifyChanged(this);
			                               });
		}
	}
}
