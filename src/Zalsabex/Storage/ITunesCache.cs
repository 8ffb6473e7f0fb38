/*
 * Keeps the track and playlist dictionaries of an iTunes library in memory only while they are in
 * use. When a one-shot timer fires, they are written to two per-instance binary temp files and
 * dropped, then read back on the next access. Every public accessor takes the shared lock and
 * calls _EnsureLoaded, which restarts the countdown and reloads if needed, so the timer measures
 * time since the last access. Tracks must be reloaded before playlists, because playlists are
 * stored as track keys only. Dispose deletes the temp files.
 */
namespace Zalsabex.Storage;

using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

// a little yacky - we cache because we don't want to hold a 27MB xml file in memory at all times.
// the cache lets us load the file on demand, but unload after a period of user inactivity.

internal class ITunesCache : IDisposable
{
	public ITunesCache(string itunesxmlpath)
	{
		// The "n" format gives 32 hex digits without hyphens, so each instance gets its own pair
		// of temp file names.
		string id = System.Guid.NewGuid().ToString("n");
		_trackunloadpath = Path.Combine(Zalsabex.AppEnvironment.GetLocalApplicationDataDirectory(), "Temp", id + "_tracks");
		_playlistunloadpath = Path.Combine(Zalsabex.AppEnvironment.GetLocalApplicationDataDirectory(), "Temp", id + "_playlists");
		// The cache starts with empty, loaded dictionaries, so nothing is read from disk until a
		// first unload has written the files.
		_tracks = new Dictionary<Sooid, TrackNode>();
		_playlists = new Dictionary<Sooid, PlaylistNode>();
		// A due time of UnloadAfterMs (300000 ms, five minutes) with an infinite period makes the
		// timer fire once; ResetUnloadCountdown re-arms it on each access.
		_unloadtimer = new System.Threading.Timer((object _) =>
			{
				_Unload();
			}, null, UnloadAfterMs, Timeout.Infinite);
	}

	public void Dispose()
	{
		// Each path is nulled after its block, so a second Dispose call skips both deletions;
		// failures to delete are swallowed.
		if (_trackunloadpath != null)
		{
			try
			{
				File.Delete(_trackunloadpath);
			}
			catch
			{
			}
			_unloadtimer.Dispose();
		}
		_trackunloadpath = null;

		if (_playlistunloadpath != null)
		{
			try
			{
				File.Delete(_playlistunloadpath);
			}
			catch
			{
			}
			_unloadtimer.Dispose();
		}
		_playlistunloadpath = null;
	}

	public IEnumerable<Sooid> TrackKeys
	{
		get
		{
			lock (_lock)
			{
				_EnsureLoaded();
				// A copy is returned so callers can enumerate it after the lock is released and
				// after an unload nulls the dictionary.
				return new List<Sooid>(_tracks.Keys);
			}
		}
	}

	public IEnumerable<TrackNode> Tracks
	{
		get
		{
			lock (_lock)
			{
				_EnsureLoaded();
				return new List<TrackNode>(_tracks.Values);
			}
		}
	}

	public void AddTrack(TrackNode tn)
	{
		lock (_lock)
		{
			_EnsureLoaded();
			// Indexer assignment replaces any node already stored under the same key instead of
			// throwing on a duplicate.
			_tracks[tn.Key] = tn;
		}
	}

	public void RemoveTrack(Sooid filekey)
	{
		lock (_lock)
		{
			_EnsureLoaded();
			_tracks.Remove(filekey);
		}
	}

	public TrackNode GetTrack(Sooid filekey)
	{
		lock (_lock)
		{
			_EnsureLoaded();
			// Throws KeyNotFoundException for an unknown key; TryGetTrack is the non-throwing
			// form.
			return _tracks[filekey];
		}
	}

	public bool TryGetTrack(Sooid filekey, out TrackNode tn)
	{
		lock (_lock)
		{
			_EnsureLoaded();
			return _tracks.TryGetValue(filekey, out tn);
		}
	}

	/// <summary>
	/// Neither reloads nor restarts the countdown: while the data is unloaded it reports false with
	/// a null node.
	/// </summary>
	public bool TryGetTrack_NoLoad(Sooid filekey, out TrackNode tn)
	{
		lock (_lock)
		{
			if (_tracks != null)
			{
				return _tracks.TryGetValue(filekey, out tn);
			}
			else
			{
				tn = null;
				return false;
			}
		}
	}

	public IEnumerable<Sooid> PlaylistKeys
	{
		get
		{
			lock (_lock)
			{
				_EnsureLoaded();
				return new List<Sooid>(_playlists.Keys);
			}
		}
	}

	public IEnumerable<PlaylistNode> Playlists
	{
		get
		{
			lock (_lock)
			{
				_EnsureLoaded();
				return new List<PlaylistNode>(_playlists.Values);
			}
		}
	}

	public void AddPlaylist(PlaylistNode pn)
	{
		lock (_lock)
		{
			_EnsureLoaded();
			_playlists[pn.Key] = pn;
		}
	}

	public void RemovePlaylist(Sooid filekey)
	{
		lock (_lock)
		{
			_EnsureLoaded();
			_playlists.Remove(filekey);
		}
	}

	public PlaylistNode GetPlaylist(Sooid filekey)
	{
		lock (_lock)
		{
			_EnsureLoaded();
			return _playlists[filekey];
		}
	}

	public bool TryGetPlaylist(Sooid filekey, out PlaylistNode pn)
	{
		lock (_lock)
		{
			_EnsureLoaded();
			return _playlists.TryGetValue(filekey, out pn);
		}
	}

	/// <summary>
	/// Runs on a thread-pool thread from the timer; holding the lock keeps accessors from touching
	/// the dictionaries while they are written out.
	/// </summary>
	private void _Unload()
	{
		try
		{
			lock (_lock)
			{
				using (FileStream fs = File.Open(_trackunloadpath, FileMode.Create, FileAccess.Write))
				{
					using (BufferedStream bs = new BufferedStream(fs))
					{
						using (BinaryWriter bw = new BinaryWriter(bs))
						{
							// Track record layout is the count, then per track the key,
							// length-prefixed strings, two Int64 times, more strings, the
							// signature, Seq and three flags; _EnsureLoaded must read the fields
							// in exactly this order.
							bw.Write(_tracks.Count);
							foreach (var x in _tracks.Values)
							{
								byte[] sig = x.Signature_NoLoad;

								_WriteSooid(bw, x.Key);
								// Nulls are written as empty strings because BinaryWriter cannot
								// write a null string.
								bw.Write(x.Path ?? "");
								bw.Write(x.CreationTime);
								bw.Write(x.ModificationTime);
								bw.Write(x.ITunesImportDate ?? "");
								bw.Write(x.Composer ?? "");
								bw.Write(x.Grouping ?? "");
								bw.Write(x.PlayCount ?? "");
								if (sig != null)
								{
									// The length fits in one byte and zero marks a missing
									// signature; for example, a 20-byte signature is written as
									// byte 20 followed by its 20 bytes.
									bw.Write((byte)(sig.Length));
									bw.Write(sig);
								}
								else
								{
									bw.Write((byte)0);
								}
								bw.Write(x.Seq);
								bw.Write(x.IsPodcast);
								bw.Write(x.IsAudioBook);
								bw.Write(x.IsOtherNonmusic);
							}
						}
					}
				}

				using (FileStream fs = File.Open(_playlistunloadpath, FileMode.Create, FileAccess.Write))
				{
					using (BufferedStream bs = new BufferedStream(fs))
					{
						using (BinaryWriter bw = new BinaryWriter(bs))
						{
							bw.Write(_playlists.Count);
							foreach (var x in _playlists.Values)
							{
								byte[] sig = x.Signature_NoLoad;

								_WriteSooid(bw, x.Key);
								bw.Write(x.Name ?? "");

								if (sig != null)
								{
									bw.Write((byte)(sig.Length));
									bw.Write(sig);
								}
								else
								{
									bw.Write((byte)0);
								}

								bw.Write(x.Seq);

								// Only the member track keys are saved; loading resolves them
								// against the reloaded track dictionary.
								bw.Write(x.Tracks.Count);
								foreach (var tn in x.Tracks)
								{
									_WriteSooid(bw, tn.Key);
								}
							}
						}
					}
				}

				// The dictionaries are dropped only after both files are written, so a failed
				// write leaves the data in memory.
				_tracks = null;
				_playlists = null;
			}
		}
		catch (Exception e)
		{
			// The exception is logged rather than rethrown so it does not escape the timer
			// callback.
			Base.Log.WriteException("Unloading iTunes fscache", e);
		}
	}

	/// <summary>
	/// Runs with _lock held. A non-null _tracks means the data is loaded; otherwise both files are
	/// read back and the dictionaries rebuilt.
	/// </summary>
	private void _EnsureLoaded()
	{
		ResetUnloadCountdown();
		if (_tracks != null)
		{
			return;
		}

		_tracks = new Dictionary<Sooid, TrackNode>();
		_playlists = new Dictionary<Sooid, PlaylistNode>();
		try
		{
			using (FileStream fs = File.Open(_trackunloadpath, FileMode.Open, FileAccess.Read))
			{
				using (BufferedStream bs = new BufferedStream(fs))
				{
					using (BinaryReader br = new BinaryReader(bs))
					{
						int count = br.ReadInt32();
						for (int i = 0; i < count; i++)
						{
							Sooid skey = _ReadSooid(br);
							string spath = br.ReadString();
							long screatetime = br.ReadInt64();
							long smodtime = br.ReadInt64();
							string situnesimportdate = br.ReadString();
							string scomposer = br.ReadString();
							string sgrouping = br.ReadString();
							string splaycount = br.ReadString();
							byte[] ssig = null;
							int siglen = br.ReadByte();
							if (siglen > 0)
							{
								ssig = br.ReadBytes(siglen);
							}
							uint sseq = br.ReadUInt32();

							// These three fields turn empty strings back into null, while path and
							// grouping keep the empty string.
							if (situnesimportdate.Length == 0)
							{
								situnesimportdate = null;
							}
							if (scomposer.Length == 0)
							{
								scomposer = null;
							}
							if (splaycount.Length == 0)
							{
								splaycount = null;
							}

							// The three flags are read in the object initializer, which runs after
							// the constructor, matching their position after Seq in the file.
							TrackNode tn = new TrackNode(skey, spath, screatetime, smodtime, situnesimportdate, scomposer, sgrouping, splaycount, ssig, sseq)
							{
								IsPodcast = br.ReadBoolean(),
								IsAudioBook = br.ReadBoolean(),
								IsOtherNonmusic = br.ReadBoolean()
							};
							_tracks[tn.Key] = tn;
						}
					}
				}
			}

			using (FileStream fs = File.Open(_playlistunloadpath, FileMode.Open, FileAccess.Read))
			{
				using (BufferedStream bs = new BufferedStream(fs))
				{
					using (BinaryReader br = new BinaryReader(bs))
					{
						int count = br.ReadInt32();
						for (int i = 0; i < count; i++)
						{
							Sooid skey = _ReadSooid(br);
							string sname = br.ReadString();
							byte[] ssig = null;
							int siglen = br.ReadByte();
							if (siglen > 0)
							{
								ssig = br.ReadBytes(siglen);
							}

							uint sseq = br.ReadUInt32();

							List<TrackNode> tracks = new List<TrackNode>();
							{
								int ntracks = br.ReadInt32();
								for (int jj = 0; jj < ntracks; jj++)
								{
									Sooid trackkey = _ReadSooid(br);
									TrackNode tn;
									// Keys with no matching reloaded track are dropped from the
									// playlist.
									if (_tracks.TryGetValue(trackkey, out tn))
									{
										tracks.Add(tn);
									}
								}
							}

							PlaylistNode pn = new PlaylistNode(skey, sname, tracks, ssig, sseq);
							_playlists[pn.Key] = pn;
						}
					}
				}
			}
		}
		catch
		{
			// On any read failure the cache returns to the unloaded state before rethrowing, so
			// the next access retries the load.
			_tracks = null;
			_playlists = null;
			throw;
		}
	}

	private static void _WriteSooid(BinaryWriter bw, Sooid sooid)
	{
		byte[] bytes = sooid.ToArray();
		// Each key is stored as an Int32 byte count followed by the bytes, so a 16-byte key takes
		// 20 bytes; _ReadSooid reads the same shape.
		bw.Write(bytes.Length);
		bw.Write(bytes);
	}

	private static Sooid _ReadSooid(BinaryReader br)
	{
		int len = br.ReadInt32();
		return new Sooid(br.ReadBytes(len));
	}

	private object _lock = new object();
	private Dictionary<Sooid, TrackNode> _tracks;
	private Dictionary<Sooid, PlaylistNode> _playlists;
	private System.Threading.Timer _unloadtimer;
	private const int UnloadAfterMs = 300000;
	private string _trackunloadpath;
	private string _playlistunloadpath;

	public void ResetUnloadCountdown()
	{
		// Moves the single firing to UnloadAfterMs from now; calling it directly keeps the data
		// loaded without reading it.
		_unloadtimer.Change(UnloadAfterMs, Timeout.Infinite);
	}

}
