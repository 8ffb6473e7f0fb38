/*
 * Routes file-browser calls to three drive lists (attached drives, Dropbox and network shares)
 * that share one State object. Work runs through Post on the module's own thread, and results go
 * back to the caller through its client context. HandleWebRequest serves the /remotefs/ commands.
 * For each command it finds the volume by drive id, asks that volume's drive for a provider and
 * base directory, then runs a command delegate. The delegate checks paths, opens a service with
 * Use and maps the result to 200, 404 or 500. _RunCallback turns path rejections into 400 and any
 * other exception into 500.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Sources;
using System.Collections.Generic;
using Zalsabex.Broker.Dropbox;
using Zalsabex.Concurrency;
using Zalsabex.FileSystem;
using Zalsabex.Http;
using Zalsabex.JSONExtensions;
using Base;
using BrokerApi = Zalsabex.Broker.Api;
using Eldelin.Broker.FileBrowser;

namespace Zalsabex.Broker.FileBrowser
{
	public class Module : SharedRequestProcessor<Module, MiscThread>, BrokerApi.FileBrowser
	{
		/// <summary>
		/// The same State instance is handed to all three drive lists in the constructor, so they
		/// all work on shared state.
		/// </summary>
		internal readonly State						_state;

		private DriveListAttached			_dl_attached;
		private DriveListDropbox			_dl_dropbox;
		private DriveListShares				_dl_shares;

		public DriveListAttached							AttachedDrives { get { return _dl_attached; } }
		// The share watcher went with its bit (cifs_watcher_enable, retired), so there is none.
		BrokerApi.CIFSWatcher BrokerApi.FileBrowser.CIFSWatcher { get { return null; } }

		/// <summary>
		/// Builds each drive list once, and the module keeps these instances for its lifetime.
		/// </summary>
		public Module(State state)
		{
			_state = state;
			_dl_attached = new DriveListAttached(_state);
			_dl_dropbox = new DriveListDropbox(_state);
			_dl_shares = new DriveListShares(_state);
		}

		public override void Init()
		{
			// Starts the one-time volume initialisation without awaiting it, so Init returns
			// before that work finishes.
			VolumeAttached.InitOnce().Forget();
		}

		public void GetDrives(BrokerApi.GetDrivesOptions options, Base.ResultCallback<BrokerApi.Drives> cb_result)
		{
			// The subscriptions run on the module's thread, and cb_result is posted back through
			// clientcx so it runs in the caller's context rather than here.
			Post(delegate(ClientContext clientcx) {
				Drives			d = new Drives();

				// Each enabled option subscribes the same Drives object to one list; with no
				// option enabled, d comes back empty.
				if(options.EnableAttached)
					_dl_attached.Subscribe(d);

				if(options.EnableDropbox)
					_dl_dropbox.Subscribe(d);

				if(options.EnableShares)
					_dl_shares.Subscribe(d);

				clientcx.Post(() => { cb_result(d); });
			});
		}

		public void AddShareDrive(BrokerApi.CIFSConfig config, Base.ResultCallback<BrokerApi.Drive> cb_result)
		{
			// AddShareDrive is awaited inside the posted delegate, and the result is only
			// delivered to cb_result once it completes.
			SharedObject<Module, MiscThread>.Post(async delegate(ClientContext clientcx) {
				var res = await _dl_shares.AddShareDrive(config);
				clientcx.Post(() => { cb_result(res); });
			});
		}

		public void RemoveShareDrive(BrokerApi.Drive drive)
		{
			Post(delegate() {
				// The cast to the concrete Drive type throws InvalidCastException for any other
				// BrokerApi.Drive implementation.
				_dl_shares.RemoveShareDrive((Drive)drive);
			});
		}



		/// <summary>
		/// Picks the parser from the drive.type field: "Attached", "Dropbox" or "Share". Any other
		/// value throws with the type and the whole JSON on one line.
		/// </summary>
		public Entry EntryFromJSON(Base.JDictionary j)
		{
			if(j.GetObject("drive").ToJDictionary().GetString("type") == "Attached")
				return _dl_attached.EntryFromJSON(j);
			if(j.GetObject("drive").ToJDictionary().GetString("type") == "Dropbox")
				return _dl_dropbox.EntryFromJSON(j);
			if(j.GetObject("drive").ToJDictionary().GetString("type") == "Share")
				return _dl_shares.EntryFromJSON(j);
			throw new Exception(string.Format("unsupported filesystem entry({0}): {1}", j.GetObject("drive").ToJDictionary().GetString("type"), j.ToOneLine()));
		}

		public Entry EntryFromAttachedPath(string path)
		{
			return _dl_attached.EntryFromPath(path);
		}

		public Entry EntryFromCIFS(string path, string username, string password, string workgroup)
		{
			return _dl_shares.EntryFromCIFS(path, username, password, workgroup);
		}

		/// <summary>
		/// Only attached drives have a separate parser for this format; every other type falls
		/// through to EntryFromJSON and its type check.
		/// </summary>
		public Entry EntryFrom13JSON(Base.JDictionary j)
		{
			if(j.GetObject("drive").ToJDictionary().GetString("type") == "Attached")
				return _dl_attached.EntryFrom13JSON(j);
			return EntryFromJSON(j);
		}

		protected override Module Copy()
		{
			// A shallow clone, so the copy shares _state and the same drive list instances as the
			// original.
			return (Module)this.MemberwiseClone();
		}

		public void HandleWebRequest(HttpTransaction tx)
		{
			// The shared helper for every command: it resolves the drive id to a volume on the
			// module's thread, then hands the provider and base directory to the command delegate.
			Action<string, Func<Tuple<IFileSystemProvider, IFileSystemDir>, Task>>		use = delegate(string driveid, Func<Tuple<IFileSystemProvider, IFileSystemDir>, Task> cb) {
				Post(delegate(ClientContext clientcx) {
					IVolume					volume;

					// The lists are searched in attached, Dropbox, share order, and the first
					// volume found wins.
					volume = _dl_attached.VolumeFromId(driveid);
					if(volume == null)
						volume = _dl_dropbox.VolumeFromId(driveid);
					if(volume == null)
						volume = _dl_shares.VolumeFromId(driveid);

					if(volume == null) {
						tx.Response.Respond(HttpStatusCode.NotFound, "NotFound");
						return;
					}

					// A failure to get the provider and base directory is answered with 500 and
					// the result text, and the command delegate never runs.
					volume.Drive.DoFSCall(null, delegate(Base.Result<Tuple<IFileSystemProvider, IFileSystemDir>> res) {
						if(res.IsFailure) {
							tx.Response.Respond(HttpStatusCode.InternalServerError, res.ToString());
							return;
						}
						_RunCallback(tx, cb, res.Value);
					});
				});
			};

			// The prefix is cut by length, not matched, so the request path must begin with
			// /remotefs/; for example /remotefs/lsdir gives "lsdir".
			string				command = tx.Request.Path.Substring("/remotefs/".Length);
			switch(command) {
				case "mkdir": {
					string					driveid = tx.Request.Data["drive"], path = tx.Request.Data["path"];
					use(driveid, async delegate(Tuple<IFileSystemProvider, IFileSystemDir> t) {
						// The path is checked inside the delegate so that its ArgumentException
						// reaches _RunCallback and becomes a 400 response.
						_CheckPath(path);
						// The service from Use carries a label naming the command and is disposed
						// when the using block ends.
						using(var fs = t.Item1.Use("broker/filebrowser/webhandler/mkdir")) {
							Base.Result<IFileSystemDir>		res = await fs.MkDir(t.Item2, path, CancellationToken.None);
							if(res.IsSuccess)
								tx.Response.Respond(HttpStatusCode.OK);
							else if(res.Status == Base.Status.NotFound)
								tx.Response.Respond(HttpStatusCode.NotFound, res.ToString());
							else
								tx.Response.Respond(HttpStatusCode.InternalServerError, res.ToString());
						}
					});
					break;
				}

				case "exists": {
					string					driveid = tx.Request.Data["drive"], path = tx.Request.Data["path"];
					use(driveid, async delegate(Tuple<IFileSystemProvider, IFileSystemDir> t) {
						_CheckPath(path);
						using(var fs = t.Item1.Use("broker/filebrowser/webhandler/exists")) {
							// On success, the entry type is sent as the lowercased enum name under
							// "type".
							Base.Result<FileSystemEntryType>	res = await fs.Exists(t.Item2, path, CancellationToken.None);
							if(res.IsSuccess)
								tx.Response.Respond(HttpStatusCode.OK, new Base.JDictionary() { { "type", res.Value.ToString().ToLower() } }.ToOneLine());
							else if(res.Status == Base.Status.NotFound)
								tx.Response.Respond(HttpStatusCode.NotFound, res.ToString());
							else
								tx.Response.Respond(HttpStatusCode.InternalServerError, res.ToString());
						}
					});
					break;
				}

				case "lsdir": {
					string					driveid = tx.Request.Data["drive"], path = tx.Request.Data["path"];
					use(driveid, async delegate(Tuple<IFileSystemProvider, IFileSystemDir> t) {
						_CheckPath(path);
						using(var fs = t.Item1.Use("broker/filebrowser/webhandler/lsdir")) {
							// The path is resolved to a directory against the drive's base
							// directory before it is listed.
							IFileSystemDir					dir = fs.GetDir(t.Item2, path);
							Base.Result<List<IFileSystemEntry>>	res = await fs.LsDir(dir, CancellationToken.None);
							if(res.IsSuccess)
								tx.Response.Respond(HttpStatusCode.OK, new Base.JDictionary() { { "entries", new Base.JList(res.Value.Select(e => e.Directory != null
									? new Base.JDictionary() { { "name", e.Name }, { "type", "folder" }, { "ishidden", e.IsHidden } }
									: new Base.JDictionary() { { "name", e.Name }, { "type", "file" }, { "ishidden", e.IsHidden }, { "size", e.Size } })) } }.ToOneLine());
							else if(res.Status == Base.Status.NotFound)
								tx.Response.Respond(HttpStatusCode.NotFound, res.ToString());
							else
								tx.Response.Respond(HttpStatusCode.InternalServerError, res.ToString());
						}
					});
					break;
				}

				case "rmfile": {
					string					driveid = tx.Request.Data["drive"], path = tx.Request.Data["path"];
					use(driveid, async delegate(Tuple<IFileSystemProvider, IFileSystemDir> t) {
						_CheckPath(path);
						using(var fs = t.Item1.Use("broker/filebrowser/webhandler/rmfile")) {
							Base.Result						res = await fs.RmFile(t.Item2, path, CancellationToken.None);
							if(res.IsSuccess)
								tx.Response.Respond(HttpStatusCode.OK);
							else if(res.Status == Base.Status.NotFound)
								tx.Response.Respond(HttpStatusCode.NotFound, res.ToString());
							else
								tx.Response.Respond(HttpStatusCode.InternalServerError, res.ToString());
						}
					});
					break;
				}

				case "move": {
					string					driveid = tx.Request.Data["drive"], frompath = tx.Request.Data["from_path"], topath = tx.Request.Data["to_path"];
					use(driveid, async delegate(Tuple<IFileSystemProvider, IFileSystemDir> t) {
						_CheckPath(frompath);
						_CheckPath(topath);
						using(var fs = t.Item1.Use("broker/filebrowser/webhandler/move")) {
							// Both paths are resolved against the same base directory, so a move
							// stays within one drive.
							Base.Result						res = await fs.Move(t.Item2, frompath, t.Item2, topath, CancellationToken.None);
							if(res.IsSuccess)
								tx.Response.Respond(HttpStatusCode.OK);
							else if(res.Status == Base.Status.NotFound)
								tx.Response.Respond(HttpStatusCode.NotFound, res.ToString());
							else
								tx.Response.Respond(HttpStatusCode.InternalServerError, res.ToString());
						}
					});
					break;
				}

				case "putfile": {
					// The drive, path and overwrite values come from the query string because the
					// request body carries the file content; overwrite is on only for "1".
					string					driveid = tx.Request.QueryData["drive"], path = tx.Request.QueryData["path"];
					bool					overwrite = tx.Request.QueryData["overwrite"] == "1";
					using(HttpBufferStream stream = new HttpBufferStream()) {
						// Body streaming starts before the volume lookup, so incoming data is
						// pushed into the buffer stream that PutFile later reads.
						tx.Request.BeginStreamingRequestBody(stream.Push);
						use(driveid, async delegate(Tuple<IFileSystemProvider, IFileSystemDir> t) {
							_CheckPath(path);
							using(var fs = t.Item1.Use("broker/filebrowser/webhandler/putfile")) {
								Base.Result					res = await fs.PutFile(stream, t.Item2, path, overwrite, CancellationToken.None);
								if(res.IsSuccess)
									tx.Response.Respond(HttpStatusCode.OK);
								else if(res.Status == Base.Status.NotFound)
									tx.Response.Respond(HttpStatusCode.NotFound, res.ToString());
								else
									tx.Response.Respond(HttpStatusCode.InternalServerError, res.ToString());
							}
						});
					}
					break;
				}

				case "getfile": {
					string					driveid = tx.Request.Data["drive"], path = tx.Request.Data["path"];
					use(driveid, async delegate(Tuple<IFileSystemProvider, IFileSystemDir> t) {
						_CheckPath(path);
						// The whole file is buffered in memory before any response is sent.
						MemoryStream	ms = new MemoryStream();
						try {
							using(var fs = t.Item1.Use("broker/filebrowser/webhandler/getfile")) {
								Base.Result					res = await fs.GetFile(t.Item2, path, ms, CancellationToken.None);
								if(res.IsSuccess) {
									ms.Position = 0;
									tx.Response.Respond(HttpStatusCode.OK, ms);
									// Setting ms to null passes ownership to the response, so the
									// finally block disposes the stream only on the error paths.
									ms = null;
								} else if(res.Status == Base.Status.NotFound)
									tx.Response.Respond(HttpStatusCode.NotFound, res.ToString());
								else
									tx.Response.Respond(HttpStatusCode.InternalServerError, res.ToString());
							}
						} finally { ms?.Dispose(); }
					});
					break;
				}

				case "getspace": {
					string					driveid = tx.Request.Data["drive"], path = tx.Request.Data["path"];
					use(driveid, async delegate(Tuple<IFileSystemProvider, IFileSystemDir> t) {
						_CheckPath(path);
						using(var fs = t.Item1.Use("broker/filebrowser/webhandler/getspace")) {
							IFileSystemDir					dir = fs.GetDir(t.Item2, path);
							Base.Result<FileSystemSpace>	res = await fs.GetSpace(dir, CancellationToken.None);
							if(res.IsSuccess)
								tx.Response.Respond(HttpStatusCode.OK, new Base.JDictionary() { { "total_bytes", res.Value.TotalBytes }, { "available_bytes", res.Value.AvailableBytes } }.ToOneLine());
							else if(res.Status == Base.Status.NotFound)
								tx.Response.Respond(HttpStatusCode.NotFound, res.ToString());
							else
								tx.Response.Respond(HttpStatusCode.InternalServerError, res.ToString());
						}
					});
					break;
				}

				default:
					// Unknown commands get 404 with the command name in the body.
					tx.Response.Respond(HttpStatusCode.NotFound, $"Unsupported API call: {command}");
					break;
			}
		}

		/// <summary>
		/// A null path passes. Otherwise the path is split on both / and \ and any segment exactly
		/// equal to ".." throws. For example, "a/../b" is rejected, while "a..b" passes because its
		/// segment is "a..b".
		/// </summary>
		private static void _CheckPath(string path)
		{
			if(path == null)
				return;
			foreach(string segment in path.Split('/', '\\'))
				if(segment == "..")
					throw new ArgumentException(string.Format("invalid path: {0}", path));
		}

		/// <summary>
		/// Declared async void so the caller does not wait on it, which means every exception has
		/// to be handled here. A failing Respond is only logged, because an exception escaping an
		/// async void method has no caller to observe it.
		/// </summary>
		private static async void _RunCallback(HttpTransaction tx, Func<Tuple<IFileSystemProvider, IFileSystemDir>, Task> cb, Tuple<IFileSystemProvider, IFileSystemDir> arg)
		{
			try {
				await cb(arg);
			} catch(ArgumentException e) {
				Base.Log.WriteWarning("[broker/filebrowser/webhandler] rejected request: {0}", e.Message);
				try {
					tx.Response.Respond(HttpStatusCode.BadRequest, e.Message);
				} catch(Exception e2) {
					Base.Log.WriteWarning("[broker/filebrowser/webhandler] failed to send 400: {0}", e2);
				}
			} catch(Exception e) {
				Base.Log.WriteException("[broker/filebrowser/webhandler] callback faulted", e);
				try {
					tx.Response.Respond(HttpStatusCode.InternalServerError, e.ToString());
				} catch(Exception e2) {
					Base.Log.WriteWarning("[broker/filebrowser/webhandler] failed to send 500: {0}", e2);
				}
			}
		}
	}
}
