/*
 * Stores HTTP responses in a LevelDb database keyed by URL. Each value holds a format byte, an
 * absolute UTC expiry and the response bytes. A lookup treats a mismatched format byte or a past
 * expiry as a miss, and a one-shot timer deletes such entries after construction. The nohttpcache
 * command-line switch turns Cache into a no-op and TryGetCache into a miss. Failures during
 * cleanup, caching or lookup are logged as warnings and never thrown.
 */
using System;
using System.Collections.Generic;

using Base;
using LevelDb;
using Zalsabex.Broker;
using Database = LevelDb.Database;
using Exception = System.Exception;
using Zalsabex;

namespace Eldelin.Broker
{
	public interface IHttpCacheOld {
		void Cache(string url, ByteBuffer response, TimeSpan duration);
		bool TryGetCache(string url, out ByteBuffer response);
	}

	/// <summary>
	/// DEPRECATED
	/// This solution is not ideal - a better way would be to mount an actual
	/// http server on the broker's message port, and have full HTTP control
	/// over the process (keep-alive, etc).  Maybe for .Net 5.0...
	/// </summary>
	public class HttpCacheOld : IHttpCacheOld, IDisposable {
		/// <summary>
		/// Written as the first byte of every value. Entries with any other byte are misses and are
		/// removed by cleanup.
		/// </summary>
		private const int Version = 1;
		private readonly Database _db;
		/// <summary>
		/// The switch disables caching whenever it is present, whatever its value.
		/// </summary>
		private bool _ignoreCache = Zalsabex.CommandLine.Get("nohttpcache") != null;

		public HttpCacheOld(string dbpath) {
			try {
				_db = new Database(dbpath);
			}
			catch (Exception x) {
				// A failed open is taken as corruption: the directory is deleted recursively and
				// reopened once. A second failure propagates out of the constructor.
				Debug.WriteWarning("[httpcache] failed to open {0}: {1}. Deleting cache directory.", dbpath, x.Message);

				// if we couldn't open it, it's probably corrupted. delete and try again.
				System.IO.Directory.Delete(dbpath, true);

				_db = new Database(dbpath);
			}

			// Cleanup is scheduled once, 30 000 ms after construction. Nothing here schedules it
			// again.
			CallingThread.Current.AddOneShotTimer(30 * 1000, _CleanCache);
		}
		private void _CleanCache() {
			if (_ignoreCache) return;

			try {
				// Keys are collected first and deleted only after the scan, so the database is not
				// modified while it is being enumerated.
				List<byte[]> toremove = new List<byte[]>();
				foreach (var kvp in _db) {
					int pos = 0;
					var r = kvp.Value.Data;
					if (BinaryHelper.ReadByte(r, ref pos) != Version) {
						toremove.Add(kvp.Key);
						continue;
					}

					if (BinaryHelper.ReadDateTime(r, ref pos) < DateTime.UtcNow) {
						toremove.Add(kvp.Key);
						continue;
					}
					kvp.Value.Release();
				}
				foreach (var b in toremove) {
					_db.Delete(b);
				}
			}
			catch (Exception x) {
				Debug.WriteWarning("[httpcache] "+x);
			}
		}

		public void Dispose() {
			_db.Dispose();
		}
		public void Cache(string url, ByteBuffer response, TimeSpan duration) {
			if (_ignoreCache) return;
			try {
				using (var stream = new ByteBufferStream()) {
					BinaryHelper.WriteByte((byte) Version, stream);
					// The expiry is stored as an absolute time. For example, a 10-minute duration
					// cached at 12:00 UTC stores 12:10 UTC, and reads miss after that.
					BinaryHelper.WriteDateTime(DateTime.UtcNow+duration, stream);
					BinaryHelper.WriteByteBuffer(response, stream);
					// The key is the URL's UTF-8 bytes, so TryGetCache encodes the URL the same
					// way to find the entry.
					_db.Put(System.Text.Encoding.UTF8.GetBytes(url), stream.Buffer);
				}
			}
			catch (Exception x) {
				Debug.WriteWarning("[httpcache] "+x);
			}
		}
		public bool TryGetCache(string url, out ByteBuffer response) {
			if (_ignoreCache) {
				response = null;
				return false;
			}
			try {
				byte[] r;
				if (_db.TryGetValue(System.Text.Encoding.UTF8.GetBytes(url), out r)) {
					var pos = 0;
					if (BinaryHelper.ReadByte(r, ref pos) != Version) {
						response = null;
						return false;
					}
					var t = BinaryHelper.ReadDateTime(r, ref pos);
					// An expired entry is reported as a miss but left in place here.
					if (t < DateTime.UtcNow) {
						response = null;
						return false;
					}
					response = BinaryHelper.ReadByteBuffer(r, ref pos);
					return true;
				}
				response = null;
				return false;
			}
			catch (Exception x) {
				Debug.WriteWarning("[httpcache] "+x);
				response = null;
				return false;
			}
		}
	}
}
