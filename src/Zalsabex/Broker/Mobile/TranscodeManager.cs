/*
 * Keeps a lock-guarded cache of transcode operations, one per track, quality and file path, with
 * their files under a scratch directory beneath the configured cache location. Every lookup first
 * disposes and drops expired entries, then finds an operation either by its id or by track,
 * quality and path, creating it if absent. GetOrCreateTranscode waits for the operation's
 * initialization only after releasing the lock, so slow setup does not block other lookups.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Base;
using Zalsabex.Broker.Mobile;
using Zalsabex.Logging;
using Eldelin.Broker.Mobile;

namespace Zalsabex.Broker.Mobile
{
	internal class TranscodeManager
	{
		private readonly State _state;
		private readonly string _datadir;
		private Logger Log = new Logger("mobile/transcodemanager", "roonmobiledebug");

		private readonly object _lock = new object();
		private readonly List<TranscodeOperation> _transcodes = new List<TranscodeOperation>();

		public TranscodeManager(State state)
		{
			_state = state;
			_datadir = System.IO.Path.Combine(_state.Config.CacheLocation, "ZalsabexMobileTranscodes");
			try
			{
				// Deleting and recreating the directory discards transcodes left by an earlier
				// run; any failure here is swallowed.
				if (Directory.Exists(_datadir)) Directory.Delete(_datadir, true);
				Directory.CreateDirectory(_datadir);
			}
			catch
			{
			}
		}

		private void Locked_Cleanup()
		{
			var now = DateTime.UtcNow;
			foreach (var i in _transcodes.Where(x => x.Expiration < now).ToList())
			{
				i.Dispose();
				_transcodes.Remove(i);
			}
		}

		public bool TryGetTranscode(string transcodeid, out TranscodeOperation transcode)
		{
			lock (_lock)
			{
				Locked_Cleanup();
				return (transcode = _transcodes.FirstOrDefault(x => x.TranscodeId == transcodeid)) != null;
			}
		}

		public async Task<TranscodeOperation> GetOrCreateTranscode(long trackid, Quality quality, string filepath, JDictionary sourceElement)
		{
			TranscodeOperation transcode;
			lock (_lock)
			{
				Locked_Cleanup();

				transcode = _transcodes.FirstOrDefault(x => x.TrackId == trackid && x.Quality == quality && x.FilePath == filepath);
				if (transcode == null)
				{
					_transcodes.Add(transcode = new(_state, _datadir, trackid, quality, filepath, sourceElement));
				}
				else
				{
					transcode.UpdateExpiration();
				}
			}
			await transcode.InitTask;
			return transcode;
		}
	}
}
