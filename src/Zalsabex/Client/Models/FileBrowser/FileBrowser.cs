/*
 * Builds a file chooser's drive list from four drive providers and decides which entries may be
 * picked. The providers are static: the first FileBrowser constructed creates them, and every
 * instance shares them. Each instance subscribes to their Changed events, rebuilds its own Drives
 * from the providers its Enable flags turn on, then raises its own Changed. Discard detaches an
 * instance from the shared providers.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Web;

using Base;
using Zendazo;
using QuameRio;

namespace Zalsabex.Client.Models.FileBrowser
{
	public class ProviderShares : ProviderBroker<Drive>
	{
		public ProviderShares(RootBase root, Broker.Api.Broker broker)
			: base(root, broker, new Broker.Api.GetDrivesOptions {
				EnableShares = true
			})
		{
		}

		protected override Drive NewDriveWrapper(RootBase root, Broker.Api.Broker broker, Broker.Api.Drive d)
		{
			return new Drive(root, broker, d, DriveType.Share);
		}

		/// <summary>
		/// This is asynchronous: cb runs when the broker replies, with the reply status and the new
		/// wrapper, or with null when the call failed.
		/// </summary>
		public void AddShare(string netpath, string username, string password, string workgroup, Action<string, Drive> cb)
		{
			_root.Broker.FileBrowser.AddShareDrive(new Broker.Api.CIFSConfig() {
				NetworkPath = netpath,
				Username = username,
				Password = password,
				Workgroup = workgroup,
			}, new Base.ResultCallback<Broker.Api.Drive>((res) =>
			{
				Drive d = null;

				if (res.IsSuccess)
					Add(res.Value, out d);

				cb(res.Status, res.IsSuccess ? d : null);
			}));
		}

		public void RemoveShareDrive(Drive d)
		{
			_root.Broker.FileBrowser.RemoveShareDrive(d.BrokerDrive);
		}
	}

	public class ProviderDropbox : ProviderBroker<Drive>
	{
		public ProviderDropbox(RootBase root, Broker.Api.Broker broker)
			: base(root, broker, new Broker.Api.GetDrivesOptions
			{
				EnableDropbox = true,
			})
		{
		}
		protected override Drive NewDriveWrapper(RootBase root, Broker.Api.Broker broker, Broker.Api.Drive d)
		{
			return new Drive(root, broker, d, DriveType.Dropbox);
		}
	}

	public class FileBrowser
	{
		RootBase _root;
		bool _enablelocal;
		bool _enableremote;
		bool _enabledropbox;
		bool _enableshares;
		bool _choosedirectory;

		bool _isdiscarded = false;

		ListDataSource<Drive> _drives = new ListDataSource<Drive>();

		/// <summary>
		/// All instances share these, so a later FileBrowser built with a different root still uses
		/// the providers and brokers of the first root.
		/// </summary>
		static ProviderLocal ProviderLocal;
		static ProviderRemote ProviderRemote;
		static ProviderDropbox ProviderDropbox;
		static ProviderShares ProviderShares;

		public FileBrowser(RootBase root)
		{
			_root = root;

			// A null ProviderLocal stands for all four, so this block and its BrokerChanged
			// handler run once, on the first root passed in.
			if (ProviderLocal == null)
			{
				ProviderLocal = new ProviderLocal(root, root.LocalBroker);
				ProviderRemote = new ProviderRemote(root, root.Broker);
				ProviderDropbox = new ProviderDropbox(root, root.Broker);
				ProviderShares = new ProviderShares(root, root.Broker);

				root.BrokerChanged += (oldb, newb) =>
				{
					// A provider moves to the new broker only if it was on the old one;
					// ProviderLocal, built on LocalBroker, is left alone.
					if (oldb == ProviderRemote.Broker)
						ProviderRemote.SetBroker(newb);

					if (oldb == ProviderShares.Broker)
						ProviderShares.SetBroker(newb);

					if (oldb == ProviderDropbox.Broker)
						ProviderDropbox.SetBroker(newb);
				};
			}

			// The static providers hold these handlers, keeping this instance referenced and
			// updated until Discard removes them.
			ProviderLocal.Changed += ev_drivelistchanged;
			ProviderRemote.Changed += ev_drivelistchanged;
			ProviderDropbox.Changed += ev_drivelistchanged;
			ProviderShares.Changed += ev_drivelistchanged;
		}

		public void Discard()
		{
			if (_isdiscarded) return;
			_isdiscarded = true;

			ProviderLocal.Changed -= ev_drivelistchanged;
			ProviderRemote.Changed -= ev_drivelistchanged;
			ProviderDropbox.Changed -= ev_drivelistchanged;
			ProviderShares.Changed -= ev_drivelistchanged;
		}

		/// <summary>
		/// Rebuilds from scratch in a fixed order: local, remote, shares, then Dropbox.
		/// </summary>
		internal void ev_drivelistchanged()
		{
			_drives.Clear();

			if (_enablelocal)
				ProviderLocal.AddDriveWrappers(_drives);

			if (_enableremote)
			{
				// Remote drives are skipped only when local drives are enabled and a non-remote
				// broker is set; with EnableLocal and EnableRemote both true and a local broker,
				// only local drives appear.
				if (_root.Broker == null || _root.Broker.IsRemote() || _enablelocal == false)
					ProviderRemote.AddDriveWrappers(_drives);
			}

			if (_enableshares)
				ProviderShares.AddDriveWrappers(_drives);

			if (_enabledropbox)
				ProviderDropbox.AddDriveWrappers(_drives);

			OnChanged();
		}

		public ListDataSource<Drive> Drives { get { return _drives; } }

		List<string> _allowed_file_extensions = new List<string>();
		HashSet<string> _allowed_file_extensions_hash = new HashSet<string>();
		public IList<string> AllowedFileExtensions
		{
			get { return _allowed_file_extensions; }
			// The lookup set is rebuilt only here, so change the filter by assigning a new list,
			// not by editing the returned one; entries need a leading dot and lower case, like
			// ".flac".
			set
			{
				_allowed_file_extensions = value.ToList();
				_allowed_file_extensions_hash = new HashSet<string>(value);

				OnChanged();
			}
		}

		List<string> _excluded_file_extensions = new List<string>();
		HashSet<string> _excluded_file_extensions_hash = new HashSet<string>();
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

		// Here we check if the entry is a file or directory, and return false if the file or directory
		// does not meet the desired qualities for selection.
		public bool IsEntrySelectable(Broker.Api.FileSystemEntry entry)
		{
			if (entry == null) return false; // Sanity.

			// Directory mode accepts only directories and file mode only files; the extension
			// rules then apply to both.
			if (entry.IsDirectory == false && ChooseDirectory)
				return false;

			if (entry.IsDirectory && ChooseDirectory == false)
				return false;

			// The extension keeps its dot and is lowered: "Track.FLAC" gives ".flac".
			string ext = System.IO.Path.GetExtension(entry.Name).ToLower();

			// An empty allowed list admits any extension; otherwise the extension must be listed.
			if (AllowedFileExtensions.Count > 0 && _allowed_file_extensions_hash.Contains(ext) == false)
				return false;

			// Exclusion wins: an extension in both lists is rejected.
			if (_excluded_file_extensions_hash.Contains(ext))
				return false;

			return true;
		}

		void OnChanged()
		{
			if (Changed != null)
				Changed(this);
		}

		public event Action<FileBrowser> Changed;

		public bool ChooseDirectory
		{
			get { return _choosedirectory; }
			set {
				// Only raises Changed; the drive list is not rebuilt, since this flag affects
				// selectability alone.
				if (_choosedirectory == value) return;
				_choosedirectory = value;
				OnChanged();
			}
		}

		public bool EnableRemote
		{
			get { return _enableremote; }
			set
			{
				// Each Enable setter is a no-op for an unchanged value; otherwise it rebuilds the
				// drives, which raises Changed.
				if (_enableremote == value) return;
				_enableremote = value;
				ev_drivelistchanged();
			}
		}

		public bool EnableLocal
		{
			get { return _enablelocal; }
			set
			{
				if (_enablelocal == value) return;
				_enablelocal = value;
				ev_drivelistchanged();
			}
		}

		public bool EnableShares
		{
			get { return _enableshares; }
			set
			{
				if (_enableshares == value) return;
				_enableshares = value;
				ev_drivelistchanged();
			}
		}

		public bool EnableDropbox
		{
			get { return _enabledropbox; }
			set
			{
				if (_enabledropbox == value) return;
				_enabledropbox = value;
				ev_drivelistchanged();
			}
		}

		public void AddShare(string netpath, string username, string password, string workgroup, Action<string, Drive> cb)
		{
			ProviderShares.AddShare(netpath, username, password, workgroup, cb);
		}

		public void RemoveShare(Drive d)
		{
			ProviderShares.RemoveShareDrive(d);
		}
	}
}
