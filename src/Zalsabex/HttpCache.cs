/*
 * Keeps HTTP response bodies in an on-disk key-value store held to a byte budget, evicting the
 * least recently used entries first. Each URL has two records. The URL-keyed record holds the
 * serialized CachedRequest. The last-used record has the access time in its key, so a prefix scan
 * reaches the oldest entries first. Public reads and writes take one shared lock. A running total
 * of body sizes, rebuilt from the last-used records at startup, decides when to evict. Storage
 * errors can wipe the database directory and start the cache empty.
 */
using System;
using System.IO;
using System.Text;

using Base;
using System.Web;
using Debug = Eldelin.Debug;
using BinaryHelper = Zalsabex.Broker.Remoting.RemotingUtils;

namespace Zalsabex {
	public class HttpCache : IHttpCache {
		/// <summary>
		/// Tracing is turned on by the httpcachetrace command-line option being present; its value
		/// is ignored.
		/// </summary>
		private static bool _trace = CommandLine.Get("httpcachetrace") != null;
		public HttpCache(string dbpath, int size_mb) {
			// The cast to long comes before the multiply so large budgets do not overflow int:
			// 4096 MB gives 4294967296 bytes, which is beyond int's range.
			_cachesize = (long)size_mb * 1024 * 1024;
			_dbpath = dbpath;
			// If opening or scanning the existing store throws a LevelDb exception, the cache is
			// wiped and rebuilt empty instead of construction failing.
			try {
				Initialize();
				_db.Error += ev_db_error;
			} catch (LevelDb.Exception ex) {
				Log.WriteException("broo/imagecache", ex);
				Reset();
			}
		}

		public void Dispose() {
			_db.Dispose();
		}

		/// <summary>
		/// The constructor reads the fields in the same order that ToByteBuffer writes them, so the
		/// two must be changed together.
		/// </summary>
		public sealed class CachedRequest {
			public ByteBuffer Data { get; set; }
			public string ETag { get; set; }
			public DateTime? Expiration { get; set; }
			/// <summary>
			/// The access time in DateTime ticks; it is also part of the entry's last-used key, so
			/// the stored value must match that key for the key to be found and deleted.
			/// </summary>
			public long LastUsed { get; set; }

			public CachedRequest() { }
			public CachedRequest(ByteBuffer bb) {
				var pos = 0;
				var data = bb.Data;
				Data = BinaryHelper.ReadByteBuffer(data, ref pos);
				ETag = BinaryHelper.ReadOptionalString(data, ref pos);
				Expiration = BinaryHelper.ReadOptionalDateTime(data, ref pos);
				LastUsed = BinaryHelper.ReadLong(data, ref pos);
			}

			public ByteBuffer ToByteBuffer() {
				using (var ms = new ByteBufferStream()) {
					BinaryHelper.WriteByteBuffer(Data, ms);
					BinaryHelper.WriteOptionalString(ETag, ms);
					BinaryHelper.WriteOptionalDateTime(Expiration, ms);
					BinaryHelper.WriteLong(LastUsed, ms);
					return ms.Buffer.Retain();
				}
			}
		}

		// url key:          <byte><url utf8 data>
		// lastused key:     <byte><lastused><url utf8 data>
		// lastused value:   <data length><url>

		private byte URL_KEY = 1;
		/// <summary>
		/// With URL_KEY, this leading byte splits the two kinds of record in one key space, so
		/// LoadPrefixedBy can scan only the last-used records.
		/// </summary>
		private byte LASTUSED_KEY = 2;

		private readonly object _lock = new object();

		private readonly string _dbpath;
		private readonly long _cachesize;
		private LevelDb.Database _db;
		/// <summary>
		/// Total Data length of all stored entries in bytes, kept up to date on every put and
		/// eviction and by the startup scan.
		/// </summary>
		private long _consumedsize;

		private const int CacheClearIntervalMs = 5 * 60 * 1000; // 5 minutes
		/// <summary>
		/// Consulted by ev_db_error to decide whether a storage error calls for wiping and
		/// rebuilding the cache.
		/// </summary>
		private readonly LevelDb.RebuildGate _rebuildgate = new LevelDb.RebuildGate("httpcache", CacheClearIntervalMs, true, "New entries are not cached until the disk is fixed and Zalsabex restarts");

		private void Reset() {
			lock (_lock) {
				Log.WriteWarning("[httpcache] clearing cache due to corruption");

				// remove the leveldb database directory
				try {
					// Any failure to delete the directory is swallowed; Initialize then opens
					// whatever is at the path.
					Directory.Delete(_dbpath, true);
				} catch {}

				Initialize();
				_db.Error += ev_db_error;
			}
		}

		private void Initialize() {
			lock (_lock) {
				// _db is cleared before the old handle is disposed, so the field is not left
				// pointing at a disposed database.
				if (_db != null) {
					var s = _db;
					_db = null;
					s.Dispose();
				}

				_db = new LevelDb.Database(_dbpath);

				var numentries = 0;
				_consumedsize = 0;

				// Only last-used values are read, because their first field is the body length;
				// this rebuilds _consumedsize without deserializing any body.
				foreach (var kv in _db.LoadPrefixedBy([LASTUSED_KEY], 0)) {
					var pos = 0;
					var len = BinaryHelper.ReadLong(kv.Value.Data, ref pos);
					_consumedsize += len;
					++numentries;
				}

				Log.WriteTrace("[httpcache] loaded {0} cache entries from {1}, current: {2}mb / {3}mb", numentries, _dbpath, _consumedsize / 1024 / 1024, _cachesize / 1024 / 1024);
			}
		}

		/// <summary>
		/// Writing the time big-endian after the prefix makes byte order follow time order. For
		/// example, lastused 258 gives bytes 00 00 00 00 00 00 01 02, which sorts before 259. The
		/// URL starts at offset 9, which EnsureCapacity relies on.
		/// </summary>
		private byte[] MakeLastUsedKey(long lastused, string url) {
			var key = new byte[1 + 8 + Encoding.UTF8.GetByteCount(url)];
			key[0] = LASTUSED_KEY;
			key[1] = (byte)((lastused >> 56) & 0xff);
			key[2] = (byte)((lastused >> 48) & 0xff);
			key[3] = (byte)((lastused >> 40) & 0xff);
			key[4] = (byte)((lastused >> 32) & 0xff);
			key[5] = (byte)((lastused >> 24) & 0xff);
			key[6] = (byte)((lastused >> 16) & 0xff);
			key[7] = (byte)((lastused >> 8) & 0xff);
			key[8] = (byte)(lastused & 0xff);
			Encoding.UTF8.GetBytes(url, 0, url.Length, key, 9);
			return key;
		}

		private byte[] MakeUrlKey(string url) {
			var key = new byte[1 + Encoding.UTF8.GetByteCount(url)];
			key[0] = URL_KEY;
			Encoding.UTF8.GetBytes(url, 0, url.Length, key, 1);
			return key;
		}

		/// <summary>
		/// On a hit, the entry's last-used time is refreshed first. With an expiration but no etag,
		/// expired content counts as a miss. With an etag, the etag is cleared while the content is
		/// fresh and returned once it has expired. With no expiration, the stored etag is returned
		/// unchanged.
		/// </summary>
		public bool TryGetCachedRequest(string url, out string etag, out ByteBuffer content) {
			lock (_lock) {
				if (_db.TryGetValue(MakeUrlKey(url), out ByteBuffer bb)) {
					UpdateLastUsedTime(url);

					var req = new CachedRequest(bb);
					etag = req.ETag;

					if (req.Expiration != null) {
						if (etag == null) {
							// Without an etag, expired content cannot be revalidated
							if (DateTime.UtcNow >= req.Expiration.Value) {
								etag = null;
								content = null;
								return false;
							}
						} else if (DateTime.UtcNow < req.Expiration.Value) {
							// If the expiration is within time, the etag is unnecessary
							// since the content has not expired
							etag = null;
						}
					}

					content = req.Data;

					if (_trace) {
						Debug.WriteDebug("[broker/httpcache] CACHE HIT URL={0} ETAG={1} CONTENTLENGTH={2}", url, etag, content.Length);
					}
					return true;
				}

				if (_trace) {
					Debug.WriteDebug("[broker/httpcache] CACHE MISS URL={0}", url);
				}
				etag = null;
				content = null;
				return false;
			}
		}

		/// <summary>
		/// The body length is written first because Initialize reads only this leading long to
		/// total the cache's usage.
		/// </summary>
		private ByteBuffer MakeLastUsedValue(string url, CachedRequest req) {
			using (var ms = new ByteBufferStream()) {
				BinaryHelper.WriteLong(req.Data.Length, ms);
				BinaryHelper.WriteString(url, ms);
				return ms.Buffer.Retain();
			}
		}

		public void PutCachedRequest(string url, string etag, TimeSpan? max_age, ByteBuffer content) {
			lock (_lock) {
				var req = new CachedRequest {
					Data = content,
					ETag = etag,
					Expiration = (max_age != null) ? DateTime.UtcNow + max_age : null,
					LastUsed = DateTime.UtcNow.Ticks
				};

				if (_trace) {
					Debug.WriteDebug("[broker/httpcache] PUT CACHED URL={0} ETAG={1} MAX_AGE={2} CONTENTLENGTH={3}", url, etag, max_age, content.Length);
				}

				// When an entry is replaced, its old records are deleted and its size released
				// before EnsureCapacity, so eviction neither counts nor removes the stale copy.
				if (_db.TryGetValue(MakeUrlKey(url), out ByteBuffer bb)) {
					var oldreq = new CachedRequest(bb);

					// release the old entry's size; the new size is added below
					_consumedsize -= oldreq.Data.Length;
					var delbatch = new LevelDb.WriteBatch();
					delbatch.Delete(MakeUrlKey(url));
					delbatch.Delete(MakeLastUsedKey(oldreq.LastUsed, url));
					_db.Write(delbatch);
					EnsureCapacity(content.Length);
					_consumedsize += req.Data.Length;
					if (_trace) {
						Debug.WriteDebug("[broker/httpcache] consumedsize => {0}", _consumedsize);
					}

					var batch = new LevelDb.WriteBatch();
					// remove old last-used key from db
					batch.Delete(MakeLastUsedKey(oldreq.LastUsed, url));
					// save the last used key & time
					batch.Put(MakeLastUsedKey(req.LastUsed, url), MakeLastUsedValue(url, req));
					// write request to cache
					batch.Put(MakeUrlKey(url), req.ToByteBuffer());
					_db.Write(batch);
				} else {
					// For a new URL, room is made and the size counted, then both records go into
					// one batch so they are written together.
					EnsureCapacity(content.Length);
					_consumedsize += req.Data.Length;
					if (_trace) {
						Debug.WriteDebug("[broker/httpcache] consumedsize => {0}", _consumedsize);
					}

					var batch = new LevelDb.WriteBatch();
					// save the last used time
					batch.Put(MakeLastUsedKey(req.LastUsed, url), MakeLastUsedValue(url, req));
					// write request to cache
					batch.Put(MakeUrlKey(url), req.ToByteBuffer());
					_db.Write(batch);
				}
			}
		}

		/// <summary>
		/// The time is part of the last-used key, so a new key is written and the old one deleted
		/// in the same batch, and the URL record is rewritten with the new LastUsed.
		/// </summary>
		public void UpdateLastUsedTime(string url) {
			if (_db.TryGetValue(MakeUrlKey(url), out ByteBuffer bb)) {
				if (_trace) {
					Debug.WriteDebug("[broker/httpcache] UPDATING LAST USED URL={0}", url);
				}
				var req = new CachedRequest(bb);
				var batch = new LevelDb.WriteBatch();
				// remove old last-used key
				batch.Delete(MakeLastUsedKey(req.LastUsed, url));
				// save new last used time
				req.LastUsed = DateTime.UtcNow.Ticks;
				batch.Put(MakeLastUsedKey(req.LastUsed, url), MakeLastUsedValue(url, req));
				// resave the request with the updated value
				batch.Put(MakeUrlKey(url), req.ToByteBuffer());
				_db.Write(batch);
			}
		}

		/// <summary>
		/// Evicts entries oldest first until len more bytes fit strictly under the budget. Example:
		/// with a budget of 100, 90 used and len 20, entries are removed until usage drops below
		/// 80. If the scan runs out first, the caller still stores the entry.
		/// </summary>
		private void EnsureCapacity(long len) {
			lock (_lock) {
				if (_consumedsize + len < _cachesize) {
					return;
				}

				foreach (var kv in _db.LoadPrefixedBy([LASTUSED_KEY], 0)) {
					if (_consumedsize + len < _cachesize) {
						return;
					}

					// The URL follows the 1-byte prefix and the 8-byte time in the last-used key.
					var url = Encoding.UTF8.GetString(kv.Key, 9, kv.Key.Length - 9);
					// A last-used record with no matching URL record is skipped and left in place.
					if (_db.TryGetValue(MakeUrlKey(url), out ByteBuffer bb)) {
						var req = new CachedRequest(bb);

						// release the entry's size
						_consumedsize -= req.Data.Length;
						if (_trace) {
							Debug.WriteDebug("[broker/httpcache] consumedsize => {0}", _consumedsize);
						}

						var batch = new LevelDb.WriteBatch();
						if (_trace) {
							Debug.WriteDebug("[broker/httpcache] AT CAPACITY, DELETING URL={0}", url);
						}
						// remove url mapping
						batch.Delete(MakeUrlKey(url));
						// remove last-used mapping
						batch.Delete(kv.Key);
						_db.Write(batch);
					}
				}
			}
		}

		/// <summary>
		/// When the gate answers Rebuild, the store is closed and wiped; if rebuilding throws, the
		/// error is only logged.
		/// </summary>
		private void ev_db_error(LevelDb.Database db, System.Exception e) {
			if (_rebuildgate.Decide(db, _db, e) == LevelDb.FaultResponse.Rebuild) {
				try {
					_db.Dispose();
					Reset();
				} catch (System.Exception ex) {
					Log.WriteError("[httpcache] could not clear the cache: " + ex.Message + " -- the cache is unusable until restart");
				}
			}
		}
	}
}
