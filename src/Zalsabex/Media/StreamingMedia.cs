/*
 * Opens media from a stream, a local path or an HTTP(S) URL, and can cache HTTP media on disk in
 * encrypted pages. MediaFile exposes a native handle as a read-only Stream, and Create picks the
 * first registered prefix handler, an HTTP(S) source or a local file, in that order.
 * StreamingMediaCache maps each URL to a key id, a length and a last-used time, and removes
 * entries left unused by a timer. Each URL has one StreamingMediaFileImpl, which downloads in the
 * background into 256 KiB pages and serves reads from those pages, or from a ranged HTTP request
 * where a page is missing. StreamingMediaFile handles share that impl by reference count, and
 * ordinals within a domain delay downloads so that lower ordinals finish caching first.
 */
using System;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using Base;
using Base.IO;
using Zalsabex.Audio;

namespace Zalsabex.Media
{
	/// <summary>
	/// Every Stream member goes through native calls on Handle, which derived classes supply;
	/// failing native statuses become plain Exceptions carrying the status.
	/// </summary>
	abstract public class MediaFile : Stream
	{
		internal static IStreamingMediaCache Cache;

		public abstract IntPtr Handle { get; }
		abstract public void   InternalClose();

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		/// <summary>
		/// On every failure mediafile is null: IOException gives IoFailure, and any other exception
		/// is logged and gives UnknownFailure.
		/// </summary>
		public static Status TryCreate(Stream stream, out MediaFile mediafile)
		{
			try
			{
				mediafile = CreateFromStream(stream);
				return Status.Success;
			}
			catch( IOException ) // catch before the base class Exception
			{
				mediafile = null;
				return Status.IoFailure;
			}
			catch( Exception e )
			{
				mediafile = null;
				Log.WriteWarning("[formatdetect] unexpected failure opening file: " + e);
				return Status.UnknownFailure; 
			}
		}

		/// <summary>
		/// FileNotFoundException derives from IOException, so its clause must come first or missing
		/// files would be reported as IoFailure.
		/// </summary>
		public static Status TryCreate(string filename_or_url, out MediaFile mediafile, CacheHints cachehints = null)
		{
			try
			{
				mediafile = Create(filename_or_url, cachehints);
				return Status.Success;
			}
			catch(FileNotFoundException) // catch before the base class IOException
			{
				mediafile = null;
				return Status.FileNotFound;
			}
			catch(IOException) // catch before the base class Exception
			{
				mediafile = null;
				return Status.IoFailure;
			}
			catch(Exception e)
			{
				mediafile = null;
				Log.WriteWarning("[formatdetect] unexpected failure opening file '" + LogRedaction.UrlForLog(filename_or_url) + "': " + e);
				return Status.UnknownFailure; 
			}
		}

		public int TotalBytesRead { get { return Native.raltadex_mediafile_get_total_bytes_read(Handle); } }

		/// <summary>
		/// StreamMediaFile gets 4096 as its second argument here, and 32 * 1024 for URI and
		/// local-file sources.
		/// </summary>
		public static MediaFile CreateFromStream(Stream stream)
		{
			return new StreamMediaFile(stream, 4096);
		}

		public static MediaFile CreateFromStreamingUri(Uri uri)
		{
			return new StreamMediaFile(_OpenRead(uri.ToString()), 32 * 1024);
		}


		/// <summary>
		/// Raises the host's connection limit to 15, then does a blocking GET and returns only the
		/// response body stream.
		/// </summary>
		static System.IO.Stream _OpenRead(string url)
		{
			System.Net.ServicePointManager.FindServicePoint(new Uri(url)).ConnectionLimit = 15;
			return ((HttpWebResponse)WebRequest.Create(url).GetResponse()).GetResponseStream();
		}

		/// <summary>
		/// Dictionary.Add throws on a duplicate prefix; the lock guards against registration
		/// running at the same time as a lookup in Create.
		/// </summary>
		static readonly Dictionary<string, Func<string, MediaFile>> _custom_prefix_handlers = new Dictionary<string, Func<string, MediaFile>>();
		public static void RegisterCustomPrefixHandler(string prefix, Func<string, MediaFile> create_func)
		{
			lock(_custom_prefix_handlers)
				_custom_prefix_handlers.Add(prefix, create_func);
		}
		public static void UnregisterCustomPrefixHandler(string prefix)
		{
			lock(_custom_prefix_handlers)
				_custom_prefix_handlers.Remove(prefix);
		}

		public static MediaFile Create(string filename_or_url, CacheHints cachehints = null)
		{
			cachehints = cachehints ?? CacheHints.Default;

			Func<string, MediaFile> custom_prefix_handler = null;
			lock(_custom_prefix_handlers)
				foreach(var kv in _custom_prefix_handlers)
					if(filename_or_url.StartsWith(kv.Key, StringComparison.Ordinal))
					{
						custom_prefix_handler = kv.Value;
						break;
					}
			// The handler runs after the lock is released, so a slow handler does not block
			// registration or other lookups.
			if(custom_prefix_handler != null)
				return custom_prefix_handler(filename_or_url);
			
			if(filename_or_url.ToLowerInvariant().StartsWith("http://", StringComparison.Ordinal) || filename_or_url.ToLowerInvariant().StartsWith("https://", StringComparison.Ordinal))
			{
				// The static is read once so that the null check and the constructor call see the
				// same cache.
				var cache = Cache;
				if(cache == null)
					return new SeekableUriMediaFile(new Uri(filename_or_url));
				else
					return new CachingSeekableUriMediaFile(cache, new Uri(filename_or_url), cachehints);
			}
			else
			{
				// Sharing Write and Delete lets other processes keep writing, renaming or deleting
				// the file while it is open here.
				return new StreamMediaFile(LongPathFile.Open(filename_or_url, FileMode.Open, FileAccess.Read, FileShare.Read | System.IO.FileShare.Write | System.IO.FileShare.Delete), 32 * 1024);
			}
		}

		public override bool CanRead { get { return true; } }
		public override bool CanSeek { get { return Native.raltadex_mediafile_is_seekable(Handle); } }
		public override bool CanWrite { get { return false; } }
		public override long Length
		{
			get
			{
				var v = -1L;
				var r = Native.raltadex_mediafile_length(Handle, out v);
				if(r != IoStatus.Ok)
					throw new Exception("[mediafile] raltadex_mediafile_length failed with: " + r);
				return v;
			}
		}
		public override long Position
		{
			get
			{
				var v = -1L;
				var r = Native.raltadex_mediafile_tell(Handle, out v);
				if(r != IoStatus.Ok)
					throw new Exception("[mediafile] raltadex_mediafile_tell failed with: " + r);
				return v;
			}
			set
			{
				var r = Native.raltadex_mediafile_seek(Handle, value);
				if(r != IoStatus.Ok)
					throw new Exception("[mediafile] raltadex_mediafile_seek failed with: " + r);
			}
		}
		/// <summary>
		/// The buffer is pinned and the native pointer is offset by offset; Eof is not an error, so
		/// 0 or a short count is returned at end of data.
		/// </summary>
		public override unsafe int Read(byte[] buffer, int offset, int count)
		{
			if(count > buffer.Length) throw new ArgumentException("count cannot be larger than buffer size");

			fixed(byte* buf = buffer)
			{
				IntPtr buf_ptr = IntPtr.Add(new IntPtr(buf), offset);
				IntPtr read;
				var r = Native.raltadex_mediafile_read(Handle, buf_ptr, new IntPtr(count), out read);
				if(r != IoStatus.Ok && r != IoStatus.Eof)
					throw new Exception("[mediafile] raltadex_mediafile_read failed with: " + r);
				return (int)read;
			}
		}
		/// <summary>
		/// The absolute target is computed and then applied through the Position setter. Example:
		/// End with offset -10 on Length 1000 gives 990.
		/// </summary>
		public override long Seek(long offset, SeekOrigin origin)
		{
			long pos;
			switch(origin)
			{
				case SeekOrigin.Begin:
					pos = offset;
					break;
				case SeekOrigin.Current:
					pos = (Position + offset);
					break;
				case SeekOrigin.End:
					pos = (Length + offset);
					break;
				default:
					throw new InvalidOperationException();
			}
			Position = pos;
			return pos;
		}
		/// <summary>
		/// The stream is read-only, so Flush does nothing and both write paths throw.
		/// </summary>
		public override void Flush() { }
		public override void SetLength(long length) { throw new NotImplementedException(); }
		public override void Write(byte[] buffer, int offset, int count) { throw new NotImplementedException(); }
	}



	public sealed class StreamingMediaCache : IStreamingMediaCache, IDisposable
	{

		/// <summary>
		/// Set under _lock; after it is set, Open throws ObjectDisposedException.
		/// </summary>
		bool _isdisposed = false;
		
		public static readonly byte[] IV = Guid.NewGuid().ToByteArray();
		public static readonly byte[] Key = Guid.NewGuid().ToByteArray();

		
		/// <summary>
		/// Every StreamingMediaFileImpl uses this same monitor through its _lock property, so the
		/// cache maps and per-file state are guarded together and impl Wait/PulseAll calls run on
		/// it.
		/// </summary>
		internal readonly object _lock = new object();
		/// <summary>
		/// Holds at most one live impl per URL, from Open until that impl's Dispose calls
		/// FileDisposed.
		/// </summary>
		Dictionary<string, StreamingMediaFileImpl> _files = new Dictionary<string, StreamingMediaFileImpl>();

		// tuple<int keyid, long len, DateTime last_used>
		Dictionary<string, Tuple<int, long, DateTime>> _urls = new Dictionary<string, Tuple<int, long, DateTime>>();

		/// <summary>
		/// Ordinals lists the ordinals of the downloads currently caching in one domain; Remove
		/// takes out one matching entry.
		/// </summary>
		class CacheDomain
		{
			public List<int> Ordinals = new List<int>();
		}
		/// <summary>
		/// Guarded by locking the dictionary itself, not _lock; a domain is removed when its list
		/// empties and is recreated on demand.
		/// </summary>
		Dictionary<string, CacheDomain> _cachedomains = new Dictionary<string, CacheDomain>();

		/// <summary>
		/// Any existing directory is wiped, and a new random 32-byte AES key is drawn for each
		/// instance, so pages never carry over between instances. The timer first fires after 60 s
		/// and then every 60 s.
		/// </summary>
		public StreamingMediaCache(string cachedbpath)
		{
			if(Directory.Exists(cachedbpath))
				Directory.Delete(cachedbpath, true);

#pragma warning disable 219
			_timer = new System.Threading.Timer((_) => ev_cleanup_db(), null, 60000, 60000);
#pragma warning restore 219
			_pagespath = System.IO.Path.Combine(cachedbpath, "p");
			Directory.CreateDirectory(_pagespath);

			_key = new byte[32];
			RandomNumberGenerator.Fill(_key);
		}

		/// <summary>
		/// Removes _urls entries that have no open file and were last used more than 5 minutes ago;
		/// example: last used 10:00 and checked at 10:06 means removal. Directories are deleted
		/// outside the lock so disk I/O does not block readers, and failures are only logged
		/// because this runs on a timer thread.
		/// </summary>
		void ev_cleanup_db()
		{
			HashSet<string> urls_to_keep;
			lock(_lock)
				urls_to_keep = new HashSet<string>(_files.Keys);

			var ids_to_delete = new List<int>();
			lock(_lock)
			{
				foreach(var kv in _urls.ToList())
				{
					var url = kv.Key;
					var vals = kv.Value;
					var keyid = vals.Item1;
					var lastused = vals.Item3;

					if(!urls_to_keep.Contains(url) && DateTime.UtcNow - lastused > TimeSpan.FromMinutes(5))
					{
						_urls.Remove(url);
						ids_to_delete.Add(keyid);
					}
				}
			}

			foreach(var keyid in ids_to_delete)
			{
				var path = System.IO.Path.Combine(_pagespath, keyid.ToString());
				if (Directory.Exists(path))
				{
					try
					{
						Directory.Delete(path, true);
					}
					catch (System.Exception e)
					{
						Log.WriteError("[mediacache] couldn't delete {0}: {1}", path, e);
					}
				}
			}
		}

		
		#region defs
		/// <summary>
		/// 262144 bytes; page n covers file offsets n*262144 up to (n+1)*262144-1.
		/// </summary>
		internal int PageSize { get { return 1024 * 256; } }
		internal int MinPreloadPages { get { return 1; } } // # of pages before we allow ->Length to be valid
		#endregion

		#region mapping
		/// <summary>
		/// On a miss the outputs are 0, 0 and default(DateTime) and the result is false.
		/// </summary>
		internal bool TryLoad(string url, out int keyid, out long len, out DateTime lastused)
		{
			lock(_lock)
			{
				{
					Tuple<int, long, DateTime> tuple;
					if(_urls.TryGetValue(url, out tuple))
					{
						keyid = tuple.Item1;
						len = tuple.Item2;
						lastused = tuple.Item3;
						return true;
					}
					else
					{
						keyid = 0;
						len = 0;
						lastused = default(DateTime);
						return false;
					}
				}
			}
		}

		/// <summary>
		/// Overwrites any previous tuple for the URL.
		/// </summary>
		internal void Put(string url, int keyid, long len, DateTime lastused)
		{
			lock(_lock) _urls[url] = Tuple.Create(keyid, len, lastused);
		}
		#endregion

		/// <summary>
		/// Pre-incremented under _lock in Open, so the first id is 1 and ids are not reused within
		/// an instance.
		/// </summary>
		int _next_keyid = 0;
		System.Threading.Timer _timer;
		#region page store
		string _pagespath;
		/// <summary>
		/// The page is written under a .tmp name and then moved to .dat, so TryLoad, which opens
		/// only .dat, never sees a half-written page. The encrypted copy is released here; data
		/// stays owned by the caller.
		/// </summary>
		internal void Put(int keyid, int pagen, ByteBuffer data)
		{
			var dir = System.IO.Path.Combine(_pagespath, keyid.ToString());
			if(!Directory.Exists(dir))
				Directory.CreateDirectory(dir);

			var ebuf = Encrypt(data);
			try
			{
				var tmppath  = System.IO.Path.Combine(dir, pagen.ToString() + ".dat.tmp");
				var finpath = System.IO.Path.Combine(dir, pagen.ToString() + ".dat");
				ebuf.WriteToFile(tmppath);
				LongPathFile.Move(tmppath, finpath);
			}
			finally
			{
				ebuf.Release();
			}
		}
		byte[] _key;
		/// <summary>
		/// Page layout on disk: 12-byte nonce, then 16-byte GCM tag, then ciphertext.
		/// </summary>
		const int NonceSize = 12;
		const int TagSize = 16;

		/// <summary>
		/// Output length is 28 + n, so a full 262144-byte page becomes 262172 bytes. Each call uses
		/// a fresh random nonce; output is released and the exception rethrown on failure,
		/// otherwise the caller must release it.
		/// </summary>
		public ByteBuffer Encrypt(ByteBuffer blob)
		{
			var output = ByteBuffer.Get(NonceSize + TagSize + blob.Length);
			try
			{
				var nonce = new Span<byte>(output.Data, 0, NonceSize);
				RandomNumberGenerator.Fill(nonce);
				using(var gcm = new AesGcm(_key, TagSize))
					gcm.Encrypt(nonce,
						new ReadOnlySpan<byte>(blob.Data, 0, blob.Length),
						new Span<byte>(output.Data, NonceSize + TagSize, blob.Length),
						new Span<byte>(output.Data, NonceSize, TagSize));
			}
			catch
			{
				output.Release();
				throw;
			}
			return output;
		}

		/// <summary>
		/// Inputs shorter than 28 bytes are rejected; example: 262172 bytes yields 262144.
		/// AesGcm.Decrypt throws when the tag does not match, so an altered page or one from
		/// another key fails.
		/// </summary>
		public ByteBuffer Decrypt(ByteBuffer blob)
		{
			if(blob.Length < NonceSize + TagSize)
				throw new CryptographicException("page too short");
			int len = blob.Length - NonceSize - TagSize;
			ByteBuffer output = ByteBuffer.Get(len);
			try
			{
				using(var gcm = new AesGcm(_key, TagSize))
					gcm.Decrypt(new ReadOnlySpan<byte>(blob.Data, 0, NonceSize),
						new ReadOnlySpan<byte>(blob.Data, NonceSize + TagSize, len),
						new ReadOnlySpan<byte>(blob.Data, NonceSize, TagSize),
						new Span<byte>(output.Data, 0, len));
			}
			catch
			{
				output.Release();
				throw;
			}
			return output;
		}

		/// <summary>
		/// Copies through a pooled 32 KiB buffer until Read returns 0 or less, and returns the
		/// buffer even on exception.
		/// </summary>
		public static void CopyStream(Stream from, Stream to)
		{
			var buf = ByteBuffer.Get(32 * 1024);
			try
			{
				while(true)
				{
					int len = from.Read(buf.Data, 0, buf.Length);
					if(len <= 0)
						break;
					to.Write(buf.Data, 0, len);
				}
			}
			finally
			{
				buf.Release();
			}
		}

		/// <summary>
		/// Any failure, such as a missing file or a tag mismatch, becomes false with null data, and
		/// _Read then falls back to the network. On success the caller must release data.
		/// </summary>
		internal bool TryLoad(int keyid, int pagen, out ByteBuffer data)
		{
			try
			{
				var buf = ByteBuffer.FromFile(System.IO.Path.Combine(System.IO.Path.Combine(_pagespath, keyid.ToString()), pagen.ToString() + ".dat"));
				try
				{
					data = Decrypt(buf);
				}
				finally
				{
					buf.Release();
				}
				return true;
			}
			catch
			{
				// cache load failed for some reason
				data = null;
				return false;
			}
		}
		#endregion
		
		#region IStreamingMediaCache
		public IStreamingMediaFile Open(Uri uri, CacheHints cachehints = null)
		{
			return Open(uri.ToString(), cachehints);
		}

		/// <summary>
		/// Looks only at open impls: a URL whose impl has been disposed reports false even if its
		/// pages still exist.
		/// </summary>
		public bool IsFullyCached(string url)
		{
			lock(_lock)
			{
				if(_files.TryGetValue(url, out StreamingMediaFileImpl smfi))
					return smfi.CachingFinished;
				return false;
			}
		}

		// caller does not call Dispose unless IStreamingMediaFile is non-null
		public IStreamingMediaFile Open(string url, CacheHints cachehints = null)
		{
			// The whole lookup-or-create runs under _lock, so concurrent Opens of one URL share a
			// single impl.
			lock(_lock)
			{
				if(_isdisposed)
				{
					throw new ObjectDisposedException("StreamingMediaCache");
				}
				
				{
					StreamingMediaFileImpl smfi;
					if(_files.TryGetValue(url, out smfi))
					{
						// An existing impl gets one more reference, and this call's cachehints are
						// ignored.
						smfi.IncRef(); // client owns outer, we own inner
						return new StreamingMediaFile(smfi);
					}
				}
	
				{
					int keyid;
					long len;
					DateTime lastused;
					// A remembered URL keeps its key id and length; since the length is not -1,
					// the new impl does not download again and reads come from pages or the
					// network.
					if(!TryLoad(url, out keyid, out len, out lastused))
					{
						keyid = ++_next_keyid;
						len = -1;
						lastused = DateTime.UtcNow;
						Put(url, keyid, len, lastused);
					}

					// A new impl starts with refcnt 1, which the returned handle owns; the _files
					// entry does not add to the count.
					return new StreamingMediaFile(_files[url] = new StreamingMediaFileImpl(this, url, keyid, len, lastused, cachehints)); 
				}
			}
		}

		/// <summary>
		/// The key id moves with the URL, so existing pages stay usable under new_url; any _files
		/// entry already at new_url is replaced.
		/// </summary>
		public void RedirectUrl(string old_url, string new_url)
		{
			lock(_lock)
			{
				if(_files.TryGetValue(old_url, out StreamingMediaFileImpl smfi))
				{
					smfi.RedirectUrl(new_url);

					_files.Remove(old_url);
					_files[new_url] = smfi;
				}

				if(TryLoad(old_url, out int keyid, out long len, out DateTime lastused))
				{
					_urls.Remove(old_url);
					Put(new_url, keyid, len, lastused);
				}
			}
		}
		#endregion

		/// <summary>
		/// Called from impl Dispose while _lock is already held (Monitor is reentrant); it removes
		/// by the impl's current Url, which reflects any redirect.
		/// </summary>
		internal void FileDisposed(StreamingMediaFileImpl file)
		{
			lock (_lock)
			{
				_files.Remove(file.Url);
			}
		}
		
		/// <summary>
		/// A second call returns at once; this stops the timer and disposes open impls, but page
		/// directories stay on disk.
		/// </summary>
		public void Dispose()
		{
			lock(_lock)
			{
				if(_isdisposed)
				{
					// already disposed
					return;
				}
				
				_isdisposed = true;
				
				_timer.Dispose();
				
				foreach (var v in _files.Values)
				{
					v.Dispose();
				}
				
				_files.Clear();
			}
		}

		/// <summary>
		/// The caller must hold the _cachedomains lock; a missing domain is created empty.
		/// </summary>
		CacheDomain Locked_GetCacheDomain(string domain)
		{
			if(_cachedomains.TryGetValue(domain, out CacheDomain cd))
				return cd;
			else
				return _cachedomains[domain] = new CacheDomain();
		}

		/// <summary>
		/// Blocks the calling download while a lower ordinal in the same domain is still caching.
		/// Example: with {2, 5} caching, ordinal 5 waits until 2 is removed and PulseAll fires; a
		/// null Ordinal compares false and never waits.
		/// </summary>
		internal void NotifyGotLength(CacheHints cachehints)
		{
			if(cachehints.Domain == null)
				return;
			lock(_cachedomains)
			{
				var cd = Locked_GetCacheDomain(cachehints.Domain);
				while(cd.Ordinals.Count > 0 && cachehints.Ordinal > cd.Ordinals.Min())
					Monitor.Wait(_cachedomains);
			}
		}

		internal void NotifyStartedCaching(CacheHints cachehints)
		{
			if(cachehints.Domain == null || cachehints.Ordinal == null)
				return;
			lock(_cachedomains)
			{
				var cd = Locked_GetCacheDomain(cachehints.Domain);
				cd.Ordinals.Add(cachehints.Ordinal.Value);
			}
		}

		/// <summary>
		/// A disposed file releases its ordinal the same way a finished one does, so waiters are
		/// not stuck.
		/// </summary>
		internal void NotifyDestroyed(CacheHints cachehints)
		{
			NotifyFinishedCaching(cachehints);
		}

		/// <summary>
		/// PulseAll wakes every waiter so each rechecks the current minimum.
		/// </summary>
		internal void NotifyFinishedCaching(CacheHints cachehints)
		{
			if(cachehints.Domain == null || cachehints.Ordinal == null)
				return;
			lock(_cachedomains)
			{
				var cd = Locked_GetCacheDomain(cachehints.Domain);
				cd.Ordinals.Remove(cachehints.Ordinal.Value);
				Monitor.PulseAll(_cachedomains);
				if(cd.Ordinals.Count == 0)
					_cachedomains.Remove(cachehints.Domain);
			}
		}
	}

	// there is at least one client-owned reference and any number of caching references for every _impl
	// if a client calls ->Dispose, we decref, then we drop the cache's reference
	// if the outer reference decrefs to zero, the impl was destroyed already, so we throw an exception
	// there is a single cache-side reference (in cache's _files) from the moment Create returns
	// 
	// caller either gets an object or an exception, so caller can always safely call Dispose
	// caller can safely call Open/Dispose from any thread
	sealed class StreamingMediaFileImpl : IDisposable
	{
		readonly StreamingMediaCache _cache;
		readonly CacheHints _cachehints;

		string _url;
		/// <summary>
		/// -1 means unknown, and Length blocks until it changes.
		/// </summary>
		long _length;
		int  _keyid;
		/// <summary>
		/// Both flags are read and written under _lock; a failure only matters to Length while
		/// _length is still -1.
		/// </summary>
		bool _cachingfailed;
		bool _cachingfinished;
		DateTime _lastused;

		/// <summary>
		/// Bytes downloaded so far, used only in LogPrefix.
		/// </summary>
		long _last_cached_byte;

		object _lock { get { return _cache._lock; } }
		/// <summary>
		/// Starts at 1 for the creating handle; 0 means disposed, and async callbacks check it to
		/// stop work.
		/// </summary>
		int _refcnt = 1;

		HttpWebRequest _imm_request;
		HttpWebResponse _imm_response;
		Stream _imm_stream;
		/// <summary>
		/// The file offset the open immediate stream will deliver next; guarded by _imm_lock.
		/// </summary>
		long _imm_position;
		object _imm_lock = new object();
		// immediate reads kill and restart the HttpWebRequest at-will
		// we abort all outstanding requests with _refcnt == 0

		List<System.Net.WebResponse> _caching_responses = new List<WebResponse>();
		List<Stream> _caching_streams = new List<Stream>();

		// takes ownership of keyid
		internal StreamingMediaFileImpl(StreamingMediaCache cache, string url, int keyid, long len, DateTime lastused, CacheHints cachehints = null)
		{
			_cache = cache;
			_url = url;
			_keyid = keyid;
			_length = len;
			_lastused = lastused;
			_cachehints = cachehints ?? CacheHints.Default;
			_cache.NotifyStartedCaching(_cachehints);
			_StartBuffering();
		}

		string LogPrefix { get { return $"[streamingmediafile] [{_keyid}] [{UrlWithoutQueryForLog}] [cachedbytes={_last_cached_byte}/{_length}]"; } }

		/// <summary>
		/// Raises the host's connection limit to 16, then issues an async GET. A failure before
		/// data transfer is retried for up to 5 attempts in total, with sleeps of 200, 300, 450 and
		/// 675 ms between them on the callback thread.
		/// </summary>
		void _StartBuffering()
		{
			System.Net.ServicePointManager.FindServicePoint(new Uri(_url)).ConnectionLimit = 16;

			int retries = 5;
			int interval = 200;

			if(_length == -1)
			{
				Log.WriteTrace(LogPrefix + " starting caching...");

				Action try_once = null;
				try_once = () =>
				{
					// Stops retrying once the file has been disposed.
					if(_refcnt == 0)
						return;

					var req = (HttpWebRequest)WebRequest.Create(_url);
					req.ReadWriteTimeout = 10000;
					req.BeginGetResponse(resp_ar =>
					{
						bool failed_to_read = false;
						try
						{
							var resp = req.EndGetResponse(resp_ar);

							var stream = resp.GetResponseStream();
							// HttpWebResponse reports -1 when no Content-Length is sent; CacheData
							// then takes the length from the bytes actually read.
							long file_len = resp.ContentLength;

							// Disposed while waiting for headers: close everything and start no
							// reads.
							if(_refcnt == 0)
							{ 
								// disposed while we were getting a response
								try { resp.Close(); } catch { }
								try { stream.Close(); } catch { }
								return;
							}

							// Registered under _lock so that a Dispose that follows can close
							// them.
							lock(_lock)
							{
								_caching_responses.Add(resp);
								_caching_streams.Add(stream);
							}

							// Exceptions after this point are not retried and go straight to
							// HandleCachingException.
							failed_to_read = true;
							Log.WriteTrace($"{LogPrefix} got length {file_len}");
							CacheData(resp, stream, file_len);
						}
						catch(Exception e)
						{
							if((--retries == 0) || failed_to_read)
								HandleCachingException(e);
							else
							{
								System.Threading.Thread.Sleep(interval);
								interval = (int)(interval * 1.5);
								// retry
								try
								{
									Log.WriteTrace(LogPrefix + " retrying request due to " + e.Message);
									try_once();
								}
								catch(Exception e2)
								{
									Log.WriteException(LogPrefix + " try_once", e2);
								}
							}
						}
					}, null);
				};

				try_once();
			}
		}

		string UrlWithoutQueryForLog { get { return LogRedaction.UrlForLog(_url); } }

		/// <summary>
		/// Marks the download failed and wakes Length waiters, which then throw IOException.
		/// </summary>
		void HandleCachingException(Exception e)
		{
			Log.WriteWarning($"{LogPrefix} caching failed: {e} / {e.InnerException}");
			lock(_lock)
			{
				_cachingfailed = true;
				Monitor.PulseAll(_lock);
			}
		}

		/// <summary>
		/// Publishes the length and wakes waiters, then stores it in _urls, so a later Open of the
		/// same URL skips downloading.
		/// </summary>
		void _GotLength(long file_len)
		{
			lock(_lock)
			{
				_length = file_len;
				Monitor.PulseAll(_lock);
			}
			_cache.Put(_url, _keyid, _length, _lastused);
		}

		/// <summary>
		/// Called from Read to keep the entry from cleanup for another 5 minutes.
		/// </summary>
		void _UpdateLastUsed()
		{
			_lastused = DateTime.UtcNow;
			_cache.Put(_url, _keyid, _length, _lastused);
		}

		/// <summary>
		/// Fills one pooled page-sized buffer through chained async reads and writes it as page
		/// pagen each time it is full. Example: 614400 bytes gives full pages 0 and 1, and a
		/// 90112-byte page 2 on EOF. The length is published after the first full page or, for
		/// smaller files, at EOF.
		/// </summary>
		void CacheData(WebResponse response, Stream stream, long file_len)
		{
			ByteBuffer buf = ByteBuffer.Get(_cache.PageSize);
			// buf is nulled before release, so any repeated call releases it only once.
			Action releasebuf = delegate
			{
				ByteBuffer tmp = buf;
				buf = null;
				if (tmp != null)
					tmp.Release();
			};

			int pagen = 0;
			int off = 0;
			long totalread = 0;
			AsyncCallback cb = null;
			cb = delegate(IAsyncResult ar)
			{
				int r = -1;
				
				try
				{
					// Each callback first checks for disposal and, if so, tears down instead of
					// reading on.
					if(_refcnt == 0)
					{
						releasebuf();
						response.Close();
						stream.Close();
						_cache.NotifyFinishedCaching(_cachehints);
						return;
					}
				}
				catch(Exception e)
				{
					releasebuf();
					Log.WriteException(LogPrefix + " disposing streamingmediafile", e);
					_cache.NotifyFinishedCaching(_cachehints);
					return;
				}
				
				try
				{
					r = stream.EndRead(ar);
					if (r == 0)
					{
						// done
						if (file_len == -1)
							file_len = totalread;
						// The short final page is stored only when the byte count matches; on a
						// mismatch _cachingfinished stays false and missing pages are later read
						// over the network.
						if (totalread != file_len)
						{
							Log.WriteWarning($"{LogPrefix} real len was {totalread}, was expecting {file_len}");
						}
						else
						{
							buf.Length = off;
							_cache.Put(_keyid, pagen, buf);
						}

						releasebuf();
						response.Close();
						stream.Close();
						lock (_lock)
						{
							_cachingfinished = (totalread == file_len);
						}
						// With no Content-Length, the first-page _GotLength passed -1 and left the
						// length unknown; this call sets the real total.
						_GotLength(file_len);
						Log.WriteTrace(LogPrefix + " finished caching");
						_cache.NotifyFinishedCaching(_cachehints);
					}
					else if (r > 0)
					{
						totalread += r;
						off += r;
						_last_cached_byte = totalread;

						// Put encrypts into its own buffer before returning, so buf can be
						// refilled right away.
						if (off == _cache.PageSize)
						{
							_cache.Put(_keyid, pagen, buf);
							off = 0;
							// True only after the first page, since MinPreloadPages is 1.
							if (++pagen == _cache.MinPreloadPages)
							{
								_GotLength(file_len);
								// May block this download while a lower ordinal in the domain is
								// still caching.
								_cache.NotifyGotLength(_cachehints);
							}
						}

						// Reads into the space left in the current page.
						stream.BeginRead(buf.Data, off, buf.Length - off, cb, null);
					}
				}
				catch (Exception e)
				{
					releasebuf();
					HandleCachingException(e);
					response.Close();
					stream.Close();
					_cache.NotifyFinishedCaching(_cachehints);
				}
			};

			try
			{
				// Starts the read chain; a synchronous failure is handled the same way as a
				// failure inside a callback.
				stream.BeginRead(buf.Data, off, buf.Length - off, cb, null);
			}
			catch (Exception e)
			{
				releasebuf();
				HandleCachingException(e);
				response.Close();
				stream.Close();
				_cache.NotifyFinishedCaching(_cachehints);
			}
		}

		/// <summary>
		/// The running download keeps its original request; only later immediate requests use the
		/// new URL.
		/// </summary>
		internal void RedirectUrl(string url)
		{
			lock (_lock)
			{
				_url = url;
			}
		}

		internal string Url { get { return _url; } }
		internal bool CachingFinished { get { lock(_lock) return _cachingfinished; } }

		// owner must call DecRef after calling IncRef (no reason to do this library side, as adding a ref requires fiddling with id mapping, etc, etc)
		internal void IncRef()
		{
			lock(_lock)
			{
				if(_refcnt == 0)
				{
					throw new InvalidOperationException("IncRef at 0");
				}
				_refcnt++;
			}
		}

		// owner decrements ref if they ever get reference
		internal void DecRef()
		{
			// Reaching zero disposes the impl while _lock is still held.
			lock(_lock)
			{
				if(_refcnt == 0)
				{
					throw new InvalidOperationException("DecRef past 0");
				}
				
				if(0 == --_refcnt)
				{
					Dispose();
				}
			}
		}
		
		/// <summary>
		/// Rechecks after every Wait, because PulseAll signals a length, a failure or a disposal.
		/// </summary>
		public long Length
		{
			get
			{
				lock(_lock)
				{
					if(_refcnt == 0)
#pragma warning disable
						throw new ObjectDisposedException("length on closed file");
					while(_length == -1)
					{
						if(_cachingfailed)
							throw new IOException("streaming media failed due to network");
						Monitor.Wait(_lock);
						if(_cachingfailed)
							throw new IOException("streaming media failed due to network");
						if (_refcnt == 0)
							throw new ObjectDisposedException("length on closed file");
					}
					
					return _length;
				}
			}
		}

		/// <summary>
		/// Clamps the count at end of file: Length 1000, file_off 900, count 500 gives 100. Past
		/// the end, for example file_off 1200, the count goes negative and _Read returns 0. Length
		/// is read outside the lock because it may block.
		/// </summary>
		public int Read(long file_off, byte[] buf, int off, int count)
		{
			lock(_lock)
			{
				_UpdateLastUsed();
				
				if(_refcnt == 0)
#pragma warning restore
					throw new ObjectDisposedException("read on closed file");
				
				if(file_off < 0)
					throw new IOException("invalid seek");
			}
			if(file_off + count > Length)
				count = (int)(Length - file_off);
			return _Read(file_off, buf, off, count);
		}

		/// <summary>
		/// Serves whole cached pages and recurses for the next one. Example: file_off 300000 gives
		/// page 1 at offset 37856. The first missing page hands the entire remainder to a network
		/// read, which can cross page boundaries.
		/// </summary>
		int _Read(long file_off, byte[] buf, int off, int count)
		{
			if(count == 0 || file_off >= Length)
				return 0;

			if(count == 0)
				return 0;

			int pagen = (int)(file_off / _cache.PageSize);
			int page_off = (int)(file_off % _cache.PageSize);

			{
				ByteBuffer page_buf;
				if(_cache.TryLoad(_keyid, pagen, out page_buf))
				{
					int r;
					try
					{
						r = Math.Min(count, page_buf.Length - page_off);
						Buffer.BlockCopy(page_buf.Data, page_off, buf, off, r);
					}
					finally
					{
						page_buf.Release();
					}
					count    -= r;
					off      += r;
					file_off += r;
					return r + _Read(file_off, buf, off, count);
				}
			}

			return _ReadImmediate(file_off, buf, off, count);
		}

		/// <summary>
		/// Closing and nulling makes the next _ReadImmediate open a new ranged request.
		/// </summary>
		void _KillImmediate()
		{
			lock(_imm_lock)
			{
				if(_imm_response != null)
					try { _imm_response.Close(); } catch {}
				if(_imm_stream != null)
					try { _imm_stream.Close(); } catch {}
				_imm_response = null;
				_imm_request = null;
				_imm_stream = null;
			}
		}

		/// <summary>
		/// Reuses the open HTTP stream when the requested offset equals where the last read ended;
		/// otherwise it opens a new request with Range "bytes=file_off-". Example: after reading
		/// 0-4095, a read at 4096 reuses the stream and a read at 8192 restarts it. Reads loop
		/// until count is met or the stream ends.
		/// </summary>
		int _ReadImmediate(long file_off, byte[] buf, int off, int count)
		{
			try
			{
				Stream rs;
				// Fetched before taking _imm_lock because Length may block.
				long length = Length;

				lock(_imm_lock)
				{
					if(file_off != _imm_position)
					{
						Log.WriteTrace($"{LogPrefix} killing previous immediate read because {file_off} != {_imm_position}");
						_KillImmediate();
					}
					_imm_position = file_off;

					if(this._imm_request == null)
					{
						Log.WriteTrace($"{LogPrefix} starting immediate read at off={file_off} length={length}");
						this._imm_request = (HttpWebRequest)WebRequest.Create(_url);
						_imm_request.ReadWriteTimeout = 10000;
						_imm_request.AddRange(_imm_position);
						_imm_response = (HttpWebResponse)_imm_request.GetResponse();
						_imm_stream   = _imm_response.GetResponseStream();
					}

					rs = _imm_stream;

					int imm_alreadyread = 0;
					while(count > 0)
					{
						int r = rs.Read(buf, off, count);
						if(r <= 0)
							break;
						off += r;
						file_off += r;
						count -= r;
						imm_alreadyread += r;
					}

					lock(_imm_lock)
					{
						_imm_position += imm_alreadyread;
					}

					return imm_alreadyread;
				}
			}
			catch(Exception e)
			{
				// The connection is dropped, so the next call opens a new request even at the same
				// offset.
				Log.WriteWarning(LogPrefix + " in immediate read: " + e);
				_KillImmediate();
				throw;
			}
		}
		
		/// <summary>
		/// Forces the count to 0 whatever it was, releases the domain ordinal, and wakes Length
		/// waiters, which then throw ObjectDisposedException. It closes every connection, so
		/// callbacks stop, and unregisters from the cache. Pages and the _urls entry remain until
		/// cleanup.
		/// </summary>
		public void Dispose()
		{
			lock(_lock)
			{
				_refcnt = 0;
				if(_cachehints != null)
					_cache.NotifyDestroyed(_cachehints);

				Monitor.PulseAll(_lock);

				_KillImmediate();

				foreach(var r in _caching_responses)
					try { r.Close(); } catch { }
				foreach(var s in _caching_streams)
					try { s.Close(); } catch { }
				
				_cache.FileDisposed(this);
			}
		}
	}

	// this is a reference
	public sealed class StreamingMediaFile : IStreamingMediaFile, IDisposable
	{
		/// <summary>
		/// An int so that Interlocked.Exchange can be used on it.
		/// </summary>
		int _isdisposed = 0; // 0: no, 1: yes

		StreamingMediaFileImpl _impl;

		/// <summary>
		/// Takes over one reference already counted for it, either the new impl's initial 1 or the
		/// IncRef in Open.
		/// </summary>
		internal StreamingMediaFile(StreamingMediaFileImpl impl) { _impl = impl; }

		public long Length { get { return _impl.Length; } }
		public int Read(long file_off, byte[] buf, int off, int count)
		{
			return _impl.Read(file_off, buf, off, count);
		}
		
		public void Dispose()
		{
			// atomically decrement _refcnt exactly once, and skip further calls
			if(Interlocked.Exchange(ref _isdisposed, 1) == 0)
			{
				// Dropping the last handle's reference disposes the shared impl and stops its
				// download.
				_impl.DecRef();
			}
		}
	}
}
