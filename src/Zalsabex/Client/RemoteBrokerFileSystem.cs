/*
 * Each operation combines a directory handle's path with a name, sends it with the volume id to an
 * endpoint named after the operation, and turns the reply into a Result. _QUERY is the one place
 * that sends requests and maps status codes. _QUERYVOID discards the reply body and _QUERYJSON
 * parses it, and both dispose the response before returning. Directory handles are plain objects
 * carrying a normalized path and this service, so creating one sends nothing.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Base;
using Zalsabex.FileSystem;
using System.IO;
using System.Linq;
using Zalsabex.JSONExtensions;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Zalsabex.Client
{
	/// <summary>
	/// Exposes one storage volume of the current broker as a file system, sending every operation
	/// as an HTTP call under that broker's "/remotefs/" path with the volume id as the "drive" field.
	/// </summary>
	public class RemoteBrokerFileSystem : IFileSystemService, IDisposable
	{
		private RootBase _root;
		
		#region IDisposable Support
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		
		/// <summary>
		/// Nothing to release here: the service holds only the root and the volume id, and each
		/// response is disposed where it is read.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
		}
		#endregion

		public RemoteBrokerFileSystem(RootBase root, string volumeid)
		{
			_root = root;
			VolumeId = volumeid;
		}

		/// <summary>
		/// Recomputed on every access by finding the remote broker whose id equals the current
		/// broker's, then trimming any trailing slash before appending the path. With no match it
		/// returns null, which C# concatenation treats as empty, so the request URL is then just
		/// the endpoint name.
		/// </summary>
		public string BaseUrl
		{
			get
			{
				var remotebroker = _root.LocalBroker.DistributedBroker.AllRemoteBrokers.FirstOrDefault(b => b.BrokerId == _root.Broker.BrokerId);
				if(remotebroker != null)
					return remotebroker.BaseUrl.TrimEnd('/') + "/remotefs/";
				return null;
			}
		}
		public string VolumeId
		{
			get;
			private set;
		}
		
		/// <summary>
		/// Normalizes both parts, then joins them with one slash. For example, "\\music" and
		/// "a.mp3" give "/music/a.mp3". A root of "/" becomes "" and gives "/a.mp3". "/music/"
		/// already ends in a slash and gives "/music/a.mp3".
		/// </summary>
		private static string PathCombine(string dir, string name)
		{
			dir = NormalizePath(dir);
			name = NormalizePath(name);
			if(dir.EndsWith('/'))
				return dir + name;
			else
				return dir + "/" + name;
		}

		/// <summary>
		/// Backslashes become forward slashes, and the bare root "/" becomes an empty string, so
		/// the root is sent as an empty path.
		/// </summary>
		private static string NormalizePath(string fullpath)
		{
			fullpath = fullpath.Replace("\\", "/");
			if(fullpath == "/")
				return "";
			return fullpath;
		}

		/// <summary>
		/// Only status 200 counts as success, so any other 2xx code is reported as a network error.
		/// A 404 maps to NotFound without reading the body; the timeout code and other failures
		/// read the body into the message. Exceptions from the request itself propagate to the
		/// caller.
		/// </summary>
		private async Task<Result<IHttpResult>> _QUERY(HttpMethod method, EasyHttp.Params p, CancellationToken canceltoken)
		{
			IHttpResult hres = null;
			try
			{
				hres = await EasyHttp.QueryAsync(method, p, canceltoken);
				if(hres.StatusCode == 404)
					return Status.NotFound;
				if(hres.StatusCode == 998) // timeout
				{
					var body = await hres.GetStringAsync();
					return new Result<IHttpResult>(Status.NetworkTimeout, body);
				}
				if(hres.StatusCode != 200)
				{
					var body = await hres.GetStringAsync();
					if(string.IsNullOrEmpty(body))
						body = "<<NULL>>";
					var msg = string.Format("Received status: {0}, url:{1}, method:{2}, body:{3}", 
						hres.StatusCode, 
						p.Url,
						method,
						body
						);
					return new Result<IHttpResult>(Status.NetworkError, msg);
				}
				// Clearing hres hands the response over to the caller, so the finally block
				// disposes it only on the error paths.
				var result = hres;
				hres = null;
				return new Result<IHttpResult>(result);
			}
			finally
			{
				if(hres != null)
					hres.Dispose();
			}
		}

		/// <summary>
		/// A successful response is disposed unread; a failure is returned with its own status and
		/// message.
		/// </summary>
		private async Task<Result> _QUERYVOID(HttpMethod method, EasyHttp.Params p, CancellationToken canceltoken)
		{
			var ret = await _QUERY(method, p, canceltoken);
			if(ret.IsSuccess == false)
				return ret;
			ret.Value.Dispose();
			return Status.Success;
		}

		private async Task<Result<JDictionary>> _QUERYJSON(HttpMethod method, EasyHttp.Params p, CancellationToken canceltoken)
		{
			var ret = await _QUERY(method, p, canceltoken);
			if(ret.IsSuccess == false)
				return new Result<JDictionary>(ret);
			using(var hres = ret.Value)
			{
				return new Result<JDictionary>(await hres.GetJDictionaryAsync());
			}
		}
		
		public IFileSystemDir GetDir(string fullpath)
		{
			return new RemoteBrokerFileSystemDir()
			{
				Path = NormalizePath(fullpath),
				Service = this
			};
		}

		public async Task<Result<IFileSystemDir>> MkDir(string fullpath, CancellationToken canceltoken)
		{
			fullpath = NormalizePath(fullpath);

			var ret = await _QUERYVOID(HttpMethod.Post, new EasyHttp.Params()
			{
				Url = BaseUrl + "mkdir",
				Content = EasyHttp.ContentFromPostForm("path" , fullpath,
				                                       "drive", VolumeId)
			}, canceltoken);
			if(ret.IsSuccess == false)
				return new Result<IFileSystemDir>(ret);
			
			return new Result<IFileSystemDir>(new RemoteBrokerFileSystemDir()
			{
				Path = fullpath,
				Service = this
			});
		}

		public IFileSystemDir GetDir(IFileSystemDir parent_, string name)
		{
			var rparent = (RemoteBrokerFileSystemDir)parent_;
			
			return new RemoteBrokerFileSystemDir()
			{
				Path = PathCombine(rparent.Path, name),
				Service = this
			};
		}

		/// <summary>
		/// The cast sits inside a try, so a directory handle of another type comes back as
		/// UnexpectedError. Most other methods cast outside any try, letting the cast exception
		/// escape.
		/// </summary>
		public async Task<Result<IFileSystemDir>> MkDir(IFileSystemDir dir_, CancellationToken canceltoken)
		{
			try
			{
				RemoteBrokerFileSystemDir rparent = (RemoteBrokerFileSystemDir)dir_;
				return await MkDir(rparent.Path, canceltoken);				
			}
			catch(Exception exc)
			{
				return new Result<IFileSystemDir>(Status.UnexpectedError, exc.ToString());
			}
		}

		public async Task<Result<IFileSystemDir>> MkDir(IFileSystemDir parent_, string name, CancellationToken canceltoken)
		{
			try
			{
				RemoteBrokerFileSystemDir rparent = (RemoteBrokerFileSystemDir)parent_;
				var path = PathCombine(rparent.Path, name);
				return await MkDir(path, canceltoken);				
			}
			catch(Exception exc)
			{
				return new Result<IFileSystemDir>(Status.UnexpectedError, exc.ToString());
			}
		}

		/// <summary>
		/// NotFound is rewritten with the combined path in its message; any other failure keeps its
		/// own status and message.
		/// </summary>
		public async Task<Result<FileSystemEntryType>> Exists(IFileSystemDir parent_, string name, CancellationToken canceltoken)
		{
			RemoteBrokerFileSystemDir rparent = (RemoteBrokerFileSystemDir)parent_;
			var path = PathCombine(rparent.Path, name);

			var ret = await _QUERYJSON(HttpMethod.Post, new EasyHttp.Params()
			{
				Url = BaseUrl + "exists",
				Content = EasyHttp.ContentFromPostForm("path" , path,
				                                       "drive", VolumeId)
			}, canceltoken);
			if(ret.Status == Status.NotFound)
				return new Result<FileSystemEntryType>(Status.NotFound, $"File/Directory not found: {path}");
			if(ret.IsSuccess == false)
				return new Result<FileSystemEntryType>(ret);

			// The "type" string is matched to the enum ignoring case; an unknown or missing type
			// yields Other rather than an error.
			if(Enum.TryParse(ret.Value.GetString("type"), true, out FileSystemEntryType ret2))
				return ret2;

			return FileSystemEntryType.Other;
		}

		public async Task<Result<List<IFileSystemEntry>>> LsDir(IFileSystemDir dir_, CancellationToken canceltoken)
		{
			RemoteBrokerFileSystemDir dir = (RemoteBrokerFileSystemDir)dir_;
			var ret = await _QUERYJSON(HttpMethod.Post, new EasyHttp.Params()
			{
				Url = BaseUrl + "lsdir",
				Content = EasyHttp.ContentFromPostForm("path", dir.Path,
				                                       "drive", VolumeId)
			}, canceltoken);

			if(ret.Status == Status.NotFound)
				return new Result<List<IFileSystemEntry>>(Status.NotFound, $"Directory not found: {dir.Path}");
			if(ret.IsSuccess == false)
				return new Result<List<IFileSystemEntry>>(ret);

			var results = ret.Value.GetList("entries");
			
			var unit = new List<IFileSystemEntry>();
			// An entry whose type is "folder" gets a directory handle built under this directory's
			// path. Any other type becomes a file entry with no handle, whose size is read as a
			// JSON number and cast to long.
			foreach(var r in (List<object>)results)
			{
				var name = r.GetString("name");
				if(r.GetString("type") == "folder")
				{
					unit.Add(new RemoteBrokerFileSystemDirEntry
					{
						Name = name,
						Directory = new RemoteBrokerFileSystemDir
						{
							Path = PathCombine(dir.Path, name),
							Service = this
						},
						IsHidden = r.GetBool("ishidden")
					});
				} else
				{
					unit.Add(new RemoteBrokerFileSystemDirEntry
					{
						Size = (long)r.GetDouble("size"),
						Name = name,
						IsHidden = r.GetBool("ishidden")
					});				
				}
			}
			return unit;
		}

		public async Task<Result> RmFile(IFileSystemDir dir_, string name, CancellationToken canceltoken)
		{
			var dir = (RemoteBrokerFileSystemDir)dir_;
			var path = PathCombine(dir.Path, name);
			var ret = await _QUERYVOID(HttpMethod.Post, new EasyHttp.Params()
			{
				Url = BaseUrl + "rmfile",
				Content = EasyHttp.ContentFromPostForm("path" , path,
				                                       "drive", VolumeId)
			}, canceltoken);

			if(ret.IsSuccess == false)
				return new Result<IFileSystemDir>(ret);
			return Status.Success;			
		}		

		/// <summary>
		/// Directories go through the same rmfile request as files; nothing here tells the two
		/// apart.
		/// </summary>
		public async Task<Result> RmDir(IFileSystemDir dir_, string name, CancellationToken canceltoken)
		{
			return await RmFile(dir_, name, canceltoken);
		}
		
		public async Task<Result> PutFile(Stream src, IFileSystemDir destdir_, string destfilename, bool overwrite, CancellationToken canceltoken)
		{
			var destdir = (RemoteBrokerFileSystemDir)destdir_;
			var destpath = PathCombine(destdir.Path, destfilename);
			// Uses PUT with path and drive in the query string, since the body carries the raw
			// source stream.
			var ret = await _QUERYVOID(HttpMethod.Put, new EasyHttp.Params()
			{
				Url = BaseUrl + "putfile",
				UrlQueryString = new Dictionary<string, string>
				{
					{"path" , destpath},
					{"drive", VolumeId }
				},
				Content = EasyHttp.ContentFromStream(src)
			}, canceltoken);
			if(ret.IsSuccess == false)
				return new Result<IFileSystemDir>(ret);
			return Status.Success;
		}
		
		public async Task<Result> GetFile(IFileSystemDir parent_, string name, Stream outstream, CancellationToken canceltoken)
		{
			var parent = (RemoteBrokerFileSystemDir)parent_;
			var path = PathCombine(parent.Path, name);
			var ret = await _QUERY(HttpMethod.Post, new EasyHttp.Params()
			{
				Url = BaseUrl + "getfile",
				Content = EasyHttp.ContentFromPostForm("path" , path,
				                                       "drive", VolumeId)
			}, canceltoken);

			if(ret.Status == Status.NotFound)
				return new Result(Status.NotFound, $"File not found: {path}");
			if(ret.IsSuccess == false)
				return ret;
			
			using(var hres = ret.Value)
			{
				using(var s = hres.GetStream())
				{
					// Copies in 32 << 10 = 32768-byte chunks into the caller's stream, which is
					// neither rewound nor closed here. The response stream and the response are
					// disposed afterwards.
					await s.CopyToAsync(outstream, 32 << 10, canceltoken);
				}
				return Status.Success;
			}
		}
		
		public async Task<Result> Move(IFileSystemDir parent_, string name, IFileSystemDir newparent_, string newname, CancellationToken canceltoken)
		{
			var parent = (RemoteBrokerFileSystemDir)parent_;
			var newparent = (RemoteBrokerFileSystemDir)newparent_;
			var frompath = PathCombine(parent.Path, name);
			var topath = PathCombine(newparent.Path, newname);
			
			// Both paths go in one request under this service's single volume id, so source and
			// target are on the same volume.
			var ret = await _QUERYVOID(HttpMethod.Post, new EasyHttp.Params()
			{
				Url = BaseUrl + "move",
				Content = EasyHttp.ContentFromPostForm("from_path" , frompath,
				                                       "to_path"  , topath,
				                                       "drive"    , VolumeId)
			}, canceltoken);
			
			if(ret.IsSuccess == false)				
				return new Result<IFileSystemDir>(ret);
			return Status.Success;
		}
		
		public async Task<Result<FileSystemSpace>> GetSpace(IFileSystemDir dir_, CancellationToken canceltoken)
		{
			RemoteBrokerFileSystemDir dir = (RemoteBrokerFileSystemDir)dir_;
			var ret = await _QUERYJSON(HttpMethod.Post, new EasyHttp.Params()
			{
				Url = BaseUrl + "getspace",
				Content = EasyHttp.ContentFromPostForm("path", dir.Path, "drive", VolumeId)
			}, canceltoken);

			if(ret.Status == Status.NotFound)
	 			return new Result<FileSystemSpace>(Status.NotFound, $"Directory not found: {dir.Path}");
			if(ret.IsSuccess == false)
				return new Result<FileSystemSpace>(ret);

			var foo = ret.Value;
			// The byte counts arrive as JSON longs and are cast to ulong.
			return new FileSystemSpace
			{
				TotalBytes = (ulong)foo.GetLong("total_bytes"),
				AvailableBytes = (ulong)foo.GetLong("available_bytes")
			};
		}
	}
}
