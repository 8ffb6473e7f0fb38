/*
 * Keeps an in-memory cache for each iTunes library, keyed by the library's persistent id, and
 * updates it by scanning an iTunes Library XML file. ScanITunesLibrary drives ScanITunesXml, which
 * copies the XML to a temp file, memory-maps it and walks it with a native byte search. It reads
 * the Date and Library Persistent ID from the header, then cuts the track section and the playlist
 * section into chunks, which _GetTrackInfo and _GetPlaylistInfo parse. Results come back through
 * callbacks, and the id callback must run first because it selects _cur_cache, which the track and
 * playlist callbacks write into. Each scan stamps the nodes it sees with _seq, so any node still
 * holding an older stamp is reported as deleted before _seq is advanced.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Base;
using Microsoft.Win32.SafeHandles;
using Base;
using Zalsabex;
using Zalsabex.Logging;
using System.Web;
using Zalsabex;
using Base.IO;

namespace Zalsabex.Storage.DirectoryITunes {
	/// <summary>
	/// Owns every ITunesCache it creates or adopts; they are disposed either in FreeItunesCache or
	/// in Dispose.
	/// </summary>
	class ITunesData : IDisposable {
		private StorageClient _client;
		/// <summary>
		/// Holds the header Date of each library's last accepted scan; a file whose Date is earlier
		/// than this is ignored.
		/// </summary>
		private Dictionary<string, DateTime> _timesbyid;
		/// <summary>
		/// Caches keyed by the upper-case library persistent id, the same form that GetPlaylistInfo
		/// and AddExistingFile derive from file keys.
		/// </summary>
		private Dictionary<string, ITunesCache> _cachebyid;
		private Dictionary<string, int> _prefixlens;
		private string _basedir;
		/// <summary>
		/// Cache of the library being scanned; the id callback sets it, and the track and playlist
		/// callbacks and the post-scan passes read it.
		/// </summary>
		private ITunesCache _cur_cache;
		private Logger _playlist_logger;


		//----------- API -------------

		public ITunesData(StorageClient client, string basedir) {
			_client = client;
			_basedir = basedir;
			_timesbyid = new Dictionary<string, DateTime>();
			_cachebyid = new Dictionary<string, ITunesCache>();
			_prefixlens = new Dictionary<string, int>();
			_playlist_logger = new Logger("storage/directory/itunes", null, _playlist_logger_gate, null, _playlist_logger_debugflags);
		}

		/// <summary>
		/// Scan generation stamped on every track and playlist seen in a scan. Anything in the
		/// cache that still carries an older value afterwards is treated as deleted. Starts at 1
		/// and rises by one per completed scan.
		/// </summary>
		uint _seq = 1;
		public StorageUtils.PlaylistInfo GetPlaylistInfo(Sooid filekey) {
			if (StorageUtils.IsPlaylistFileKey(filekey)) {
				// The upper-cased first 16 hex digits of the key's Guid serve as the library id
				// for the lookup; ToPlaylistNode puts the library id at the front of the Guid
				// string it builds.
				var libraryid = filekey.GuidData.ToString("n").Substring(0, 16).ToUpper ();
				_playlist_logger.WriteDebug("getplaylistinfo, playlist, libraryid: {0}, library count: {1}", libraryid, _cachebyid.Count);
				if (_cachebyid.TryGetValue(libraryid, out var cache)) {
					if (cache.TryGetPlaylist(filekey, out var playnode)) {
						_playlist_logger.WriteDebug("geplaylistinfo, playlist, name: {0}, key: {1}, track count: {2}", playnode.Name, playnode.Key, playnode.Tracks.Count);
						// Select is lazy, so GetRemappedPath runs only when the PlaylistInfo's
						// sequence is enumerated.
						var filenames = playnode.Tracks.Select(tn => tn.GetRemappedPath());
						return new StorageUtils.PlaylistInfo(playnode.Name, filenames);
					}
				} else {
					Logger.WriteWarning("itunes cache missing, libraryid: {0}, playlist key: {1}", libraryid, filekey);
				}
			}

			// Null covers a key that is not a playlist key, an unknown library, and a playlist the
			// cache does not hold.
			return null;
		}

		public void AddExistingFile(ExistingMediaFile ef) {
			string libraryid;
			ITunesCache cache;
			// Same derivation as GetPlaylistInfo: the upper-cased first 16 hex digits of the key's
			// Guid.
			libraryid = ef.Key.GuidData.ToString("N").Substring(0, 16).ToUpper();

			// An unknown library gets an empty cache with a last time of DateTime(0), the smallest
			// DateTime, so the first real scan of that library always passes the date check in the
			// id callback.
			if (!_cachebyid.TryGetValue(libraryid, out cache)) {
				cache = new ITunesCache(_basedir, _basedir);
				_cachebyid[libraryid] = cache;
				_timesbyid[libraryid] = new DateTime(0);
			}

			// Registers a node that carries only the key, so the cache knows the key before any
			// scan of this library.
			cache.AddPlaylist(new PlaylistNode(ef.Key));
		}

		public void FreeItunesCache(string xmlfilepath, out List<Sooid> deletedplaylists) {
			deletedplaylists = new();

			foreach (var (libary_id, cache) in _cachebyid) {
				// Scans store GetDirectoryName of the XML path in XmlPath, so the given file path
				// is cut to its directory before comparing; every cache from that directory is
				// freed.
				if (cache.XmlPath == Path.GetDirectoryName(xmlfilepath)) {
					Log.WriteTrace("found cache to free, cache path: " + cache.XmlPath);
					// Keys are collected before RemoveAll empties the cache, so the caller can
					// drop those playlists.
					deletedplaylists = deletedplaylists.Concat(cache.PlaylistKeys).ToList();
					cache.RemoveAll();
					cache.Dispose();
					_cachebyid.Remove(libary_id);
					_timesbyid.Remove(libary_id);
				}
			}
		}

		/// <summary>
		/// Native byte search; strnstr wraps it, and callers treat IntPtr.Zero as not found.
		/// </summary>
		[DllImport("storagestringutils", CharSet = CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)] static extern IntPtr memmem(IntPtr haystack, UIntPtr haystack_len, IntPtr needle, UIntPtr needle_len);

		public void ScanITunesLibrary(string filepath, string basedir, out List<Tuple<Sooid, StorageUtils.PlaylistInfo>> curplaylists, out List<Sooid> delplaylists) {
		 	Logger.WriteDebug("Scanning iTunes Library...");

			var timer = DateTime.Now;
			_basedir = basedir;
			var addfiles = new List<TrackNode>();
			var modfiles = new List<TrackNode>();
			var delfiles = new List<Sooid>();
			curplaylists = new();
			var curplaynodes = new List<PlaylistNode>();
			delplaylists = new();

			var libraryid = filepath;

			Stopwatch cbtimer = new Stopwatch();
			
			// Set when the id callback rejects an older file or when donecb reports a failure; a
			// true value skips all the post-scan updates.
			bool scanfailed = false;
			ScanITunesXml(filepath, basedir, _prefixlens, idcb: (id, time) => {
					Logger.WriteTrace("id callback, ID: {0}, time: {1}", id, time);
					id = id.ToUpper();
					// DateTime.Parse reads the header Date text; a FormatException thrown here
					// reaches ScanITunesXml's catch, which ends the scan with donecb(true).
					var newmod = DateTime.Parse(time);
					if (_timesbyid.TryGetValue(id, out var lastmod)) {
						Logger.WriteTrace("id callback, times hit, newmod: {0}, lastmod: {1}", newmod, lastmod);
						// A file whose Date is earlier than the stored one is stale. Returning
						// true makes ScanITunesXml stop at once without calling donecb, so
						// scanfailed has to be set here.
						if (lastmod > newmod) {
							Logger.WriteTrace("file is older than cached file, ignoring");
							scanfailed = true;
							Logger.WriteDebug("scan ignored, failed: {0}", scanfailed);
							return true;
						}

						// Known library: reuse its cache and point XmlPath at this file's
						// directory, which FreeItunesCache matches against.
						_cur_cache = _cachebyid[id];
						_cur_cache.XmlPath = Base.IO.LongPath.GetDirectoryName(filepath);
					} else {
						Logger.WriteTrace("id callback, times miss");
						_cur_cache = new ITunesCache(basedir, Base.IO.LongPath.GetDirectoryName(filepath));
						_cachebyid[id] = _cur_cache;
					}

					libraryid = id;
					// The time is stored before any track is read, so it stays stored even if the
					// rest of the scan fails.
					_timesbyid[id] = newmod;

					return false;
				}, trackcb: tn => 
				{
					cbtimer.Start();
					// Stamp the new node; for a key already cached, the cached node's Seq is
					// updated instead, so the delete pass keeps it.
					tn.Seq = _seq;
					tn.ITunesCache = _cur_cache;
					if(!_cur_cache.TryGetTrack(tn.Key, out var origtn)) {
						Logger.WriteDebug("new tracknode cb, key: {0}", tn.Key);
						addfiles.Add(tn);
					} else {
						Logger.WriteDebug("mod tracknode cb, key: {0}", tn.Key);
						origtn.Seq = tn.Seq;
						// Only a changed OriginalPath counts as a modification; any other
						// difference in the new node is discarded.
						if (tn.OriginalPath != origtn.OriginalPath) {
							modfiles.Add(tn);
						}
					}
					cbtimer.Stop();
					return false;
				}, playlistcb: pn => {
					pn.Seq = _seq;
					// Stamped with the current _seq before being added, which is the value the
					// playlist delete pass compares against.
					_cur_cache.AddPlaylist(pn);
					curplaynodes.Add(pn);
					return false;
				}, donecb: failed => {
					scanfailed = failed;
					Logger.WriteDebug("done cb, failed: {0}", scanfailed);
				});

			Logger.WriteDebug("scan finished, failed: {0}", scanfailed);

			// On failure nothing below runs: no tracks are added, changed or deleted and _seq is
			// not advanced, though playlists already passed to playlistcb stay in the cache.
			if (scanfailed) {
				return;
			}

			Logger.WriteTrace("cbtimer: {0}", cbtimer.ElapsedMilliseconds);

			// Iterates a copy of the keys. A track not stamped with the current _seq was absent
			// from this XML. New tracks are not in the cache yet, so this pass cannot catch them.
			foreach (var itnode_key in new List<Sooid>(_cur_cache.TrackKeys)) {
				if(_cur_cache.GetTrack(itnode_key).Seq != _seq) {
					delfiles.Add(itnode_key);
				}
			}
			foreach (var itplaylist_key in new List<Sooid>(_cur_cache.PlaylistKeys)) {
				Logger.WriteTrace("playlist key: {0}, seq: {1}", itplaylist_key, _cur_cache.GetPlaylist(itplaylist_key).Seq);
				if (_cur_cache.GetPlaylist(itplaylist_key).Seq != _seq) {
					delplaylists.Add(itplaylist_key);
				}
			}

			Logger.WriteDebug("Done scanning in {0} ms, found {1} added and {2} modified files", (DateTime.Now - timer).TotalMilliseconds, addfiles.Count, modfiles.Count);

			foreach (var itn in addfiles) {
				_cur_cache.AddTrack(itn);
			}

			// The cached node keeps its identity and takes the new OriginalPath; CachedPath is
			// cleared because it belonged to the old path.
			foreach (var itn in modfiles) {
				var origtn = _cur_cache.GetTrack(itn.Key);
				origtn.OriginalPath = itn.OriginalPath;
				origtn.CachedPath = null;
			}

			// Each playlist from this scan is returned under its playlist file key, with its name
			// and remapped track paths.
			foreach (var pn in curplaynodes) {
				_cur_cache.AddPlaylist(pn);
				var filenames = pn.Tracks.Select(x => x.GetRemappedPath());
				var plistinfo = new StorageUtils.PlaylistInfo(pn.Name, filenames);
				curplaylists.Add(Tuple.Create(pn.Key, plistinfo));
			}

			foreach (var removeplist in delplaylists) {
				_cur_cache.RemovePlaylist(removeplist);
			}

			// Advance only after a completed scan, so the next scan's stamps differ from every
			// node stamped now.
			_seq++;
		}

		public static Logger Logger = StorageUtils.Logger.WithPrefix("directory").WithPrefix("itunes");

		/// <summary>
		/// Disposes every cache still held; caches already removed by FreeItunesCache were disposed
		/// there.
		/// </summary>
		public void Dispose() {
			Logger.WriteWarning("dispose !!!!");
			foreach (var cache in _cachebyid.Values) {
				cache.Dispose();
			}
		}

		//----------- actual impl -------------

		private readonly static string[]   _playlist_logger_debugflags = { "storagetrace", "playlisttrace" };
		private readonly static Func<bool> _playlist_logger_gate       = BitsManagement.Bits.Gate("zalsabex.broker.storage.trace", "zalsabex.broker.storage.playlist_trace");

		/// <summary>
		/// Fields of one track dict as read from the XML; the three kind flags come either from
		/// keys in the dict or from folder names in the path.
		/// </summary>
		private struct TrackInfo {
			private bool _ispodcast;
			private bool _isaudiobook;
			private bool _isothernonmusic;

			public string ITunesId;
			public string LocalITunesId;
			public string  Location;
			public bool   IsLocalFile;

			public TrackInfo(string id, string localid, bool ispodcast, bool isaudiobook, bool isothernonmusic, string location) {
				ITunesId = id;
				LocalITunesId = localid;
				_ispodcast = ispodcast;
				_isaudiobook = isaudiobook;
				_isothernonmusic = isothernonmusic;

				// A location that fails URI parsing leaves Location null, but IsLocalFile is still
				// computed from the raw string; ScanITunesXml also requires a non-null Location.
				if (location != null) {
					try {
						Location = _PathFromUri(location);
					}
					catch {
						Logger.WriteWarning("failed parsing track location: {0}", location);
					}

					IsLocalFile = location != null && location.StartsWith("file://", StringComparison.Ordinal);
				}

				if (Location != null)
				{
					// Each path component is compared whole and case-sensitively, so a folder must
					// be named exactly Podcasts, Audiobooks, Ringtones or Voice Memos to set a
					// flag; "My Podcasts" does not.
					var pathel = new List<string>(Location.Split(Path.DirectorySeparatorChar));

					if (pathel.Contains("Podcasts"))
					{
						_ispodcast = true;
					}

					if (pathel.Contains("Audiobooks"))
					{
						_isaudiobook = true;
					}

					if (pathel.Contains("Ringtones") || pathel.Contains("Voice Memos"))
					{
						_isothernonmusic = true;
					}
				}
			}

			/// <summary>
			/// The file key is made from Location with its backslashes turned into forward slashes.
			/// The node's path joins basedir and Location, and Path.Combine returns Location
			/// unchanged when Location is rooted.
			/// </summary>
			public TrackNode ToTrackNode(string basedir, string xmlpath, Dictionary<string,int> prefixlens) {
				return new TrackNode(                       
					StorageUtils.MakeNormalFileKey(Location.Replace('\\', '/')),
					Path.Combine(basedir, Location)) {
						IsPodcast = _ispodcast,
						IsAudioBook = _isaudiobook,
						IsOtherNonmusic = _isothernonmusic
				};
			}

			public override string ToString() {
				var sb = new StringBuilder();
				sb.AppendFormat("Track             {0}\n", ITunesId);
				sb.AppendFormat("  Path            {0}\n", Location);
				sb.AppendFormat("  IsPodcast       {0}\n", _ispodcast);
				sb.AppendFormat("  IsAudioBook     {0}\n", _isaudiobook);
				sb.AppendFormat("  IsOtherNonmusic {0}\n", _isothernonmusic);
				return sb.ToString();
			}									
		}

		/// <summary>
		/// Playlist fields read from one playlist dict; Tracks holds only tracks that the track
		/// pass accepted.
		/// </summary>
		private struct PlaylistInfo {
			public string        ITunesId;
			public string        Name;
			public List<TrackNode> Tracks;
			public bool          IsUserDefined;

			public PlaylistInfo(string id, string name, bool userdefined, List<TrackNode> tracks) {
				ITunesId      = id;
				Name          = name;
				IsUserDefined = userdefined;
				Tracks       = tracks;
			}

			/// <summary>
			/// The Guid is parsed from the library id followed by the playlist persistent id. If
			/// the joined text is not a valid Guid string, the constructor throws, and
			/// ScanITunesXml logs and skips that playlist.
			/// </summary>
			public PlaylistNode ToPlaylistNode(string libraryid) {
				return new PlaylistNode( StorageUtils.MakePlaylistFileKey(new Guid(libraryid + ITunesId)), Name, Tracks, seq: 0);
			}

		}

		/// <summary>
		/// Reports through callbacks: idcb once with the library id and the Date text, trackcb for
		/// each local audio track, playlistcb for each user playlist that has tracks, then
		/// donecb(false). If idcb, trackcb or playlistcb returns true, the scan stops without
		/// calling donecb. An unreadable, empty or unparseable file, or an exception from any
		/// callback, ends with donecb(true).
		/// </summary>
		public static unsafe void ScanITunesXml(string xmlpath, string basedir, Dictionary<string,int> prefixlens, Func<string,string,bool> idcb, Func<TrackNode,bool> trackcb, Func<PlaylistNode,bool> playlistcb, Action<bool> donecb) {	
			var stopwatch = new Stopwatch();
			var tpginfo = new Stopwatch();
			var tpgnode = new Stopwatch();
			var trackdb = new Stopwatch();

			// Needles are kept as unmanaged ANSI bytes so memmem can compare raw bytes; their
			// lengths are passed separately, without a terminator.
			IntPtr sp_date           = Marshal.StringToHGlobalAnsi("<key>Date</key><date>");
			IntPtr sp_date_end       = Marshal.StringToHGlobalAnsi("</date>");
			IntPtr sp_libpers_id     = Marshal.StringToHGlobalAnsi("<key>Library Persistent ID</key><string>");
			IntPtr sp_libpers_id_end = Marshal.StringToHGlobalAnsi("</string>");
			IntPtr sp_playlists      = Marshal.StringToHGlobalAnsi("<key>Playlists</key>");
			IntPtr sp_trackid        = Marshal.StringToHGlobalAnsi("<key>Track ID</key>");
			IntPtr sp_plist          = Marshal.StringToHGlobalAnsi("\n\t\t<dict>");

			var all_the_strings = new List<IntPtr> { sp_date, sp_date_end, sp_libpers_id, sp_libpers_id_end, sp_playlists, sp_trackid, sp_plist };

			try {
				// Opening the file first separates an unreadable or empty file from a parse
				// failure; both end with donecb(true).
				using (FileStream fs = new FileStream(xmlpath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
					if (fs.Length == 0) {
						Logger.WriteWarning("zero length xml: {0}", xmlpath);
						donecb(true);
						return;
					}
				}
			} catch(Exception e) {
				Logger.WriteWarning("unreadable xml: {0}", xmlpath);
				Logger.WriteError(e.ToString());
				donecb(true);
				return;				
			}

			//
			// blech. mapping a file directly causes memory spinup. this is a dumb copy of the file via read/write. 
			// 
			string tmpfile = Path.GetTempFileName();
			try {
				// The temp copy is what gets mapped; the outer finally deletes it whatever the
				// outcome.
				File.Copy(xmlpath, tmpfile, true);

				using (FileStream fs = new FileStream(tmpfile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
					// Read-only mapping of the whole temp file, since a capacity of 0 means the
					// file size; leaveOpen is true because fs is closed by its own using.
					using (var mmf = MemoryMappedFile.CreateFromFile(fs, null, 0, MemoryMappedFileAccess.Read, HandleInheritability.None, true)) {
						using (MemoryMappedViewAccessor accessor = mmf.CreateViewAccessor(offset: 0, size: 0, MemoryMappedFileAccess.Read)) {
							using (SafeMemoryMappedViewHandle safeBuffer = accessor.SafeMemoryMappedViewHandle) {
								byte* mmptr = null;
								try {
									safeBuffer.AcquirePointer(ref mmptr);
									long filelen = fs.Length;
									var trackmap = new Dictionary<string, TrackNode>();

									bool done = false;
									var searchpos = ((IntPtr)mmptr);
									// Position of the Playlists key: the track pass stops there
									// and the playlist pass starts there.
									var maxsearchpos = strnstr(searchpos, (ulong)filelen, sp_playlists, (ulong)"<key>Playlists</key>".Length);

									var curtrack = IntPtr.Zero;

									ulong idsearchlen = (ulong)Math.Min(filelen, 1000); 													//iTunes Library.xml files can be large and searching them all can take much longer than needed
									var id_pos = strnstr(searchpos, idsearchlen, sp_date, (ulong)"<key>Date</key><date>".Length) + "<key>Date</key><date>".Length;
									var id_idx = strnstr(searchpos, idsearchlen, sp_libpers_id, (ulong)"<key>Library Persistent ID</key><string>".Length) + "<key>Library Persistent ID</key><string>".Length;					

									// A search that finds nothing returns zero, and zero plus the
									// tag length lies far below the mapping base, so comparing
									// against mmptr detects a missing tag.
									if(id_pos < (long)mmptr || id_idx < (long)mmptr) {
										Logger.WriteDebug("unable to find date or id in xml file, id pos: {0}, date pos: {1}", id_idx, id_pos);
										donecb(true);
										return;
									}

									// Bytes from the start of the value to the end of the file;
									// dividing by sizeof(byte) divides by 1.
									long searchlen = (long)(filelen - (long)(id_pos - (long)mmptr) / sizeof(byte));
									var datepos = strnstr(id_pos, (ulong)searchlen, sp_date_end, (ulong)"</date>".Length);	
															
									searchlen = (long)(filelen - (long)(id_idx - (long)mmptr) / sizeof(byte));
									var idpos = strnstr(id_idx, (ulong)searchlen, sp_libpers_id_end, (ulong)"</string>".Length);

									if(datepos < (long)mmptr || idpos < (long)mmptr) {
										Logger.WriteDebug("unable to find date or id in xml file, id pos: {0}, date pos: {1}", id_idx, id_pos);
										donecb(true);
										return;
									}

									// A value's length is the distance from the end of its opening
									// tag to its closing tag; for example, 20 bytes between <date>
									// and </date> give a datalen of 20.
									int datalen = (int)datepos - (int)id_pos;
									var bytebuf = ByteBuffer.Get(datalen);
									Marshal.Copy(id_pos, bytebuf.Data, 0, datalen);

									string filetime = Encoding.UTF8.GetString(bytebuf.Data, 0, datalen);
									int libraryidlen = (int)idpos - (int)id_idx;

									var fileidbuf = ByteBuffer.Get(libraryidlen);																
									Marshal.Copy(id_idx, fileidbuf.Data, 0, libraryidlen);

									string fileid = Encoding.UTF8.GetString(fileidbuf.Data, 0, libraryidlen);

									// True from idcb ends the scan here. The finally blocks still
									// release the pointer, free the needles and delete the temp
									// file, but donecb is not called.
									if (idcb(fileid, filetime)) {
										return;
									}

									Logger.WriteDebug("date/id checks passed, starting scan for tracks");

									// iterate through tracks
									while (!done) {
										stopwatch.Start();

										searchlen = (long)(filelen - (long)(searchpos - (long)mmptr) / sizeof(byte));
										// A position before the mapping, or a remaining length
										// larger than the file, means the arithmetic has left the
										// file; the loop stops, but the playlist pass still runs.
										if((long)searchpos < (long)mmptr || searchlen > filelen) { //no overflow!
											Logger.WriteWarning("corrupt xml: {0}", xmlpath);
											break;
										}
										var dictpos = strnstr(searchpos, (ulong)searchlen, sp_trackid, (ulong)"<key>Track ID</key>".Length);

										searchpos = (IntPtr)((ulong)dictpos + (ulong)"<key>Track ID</key>".Length);
										// The pass ends when no further key exists or when the hit
										// lies in the playlist section, where playlist entries use
										// the same key.
										done = dictpos == IntPtr.Zero || dictpos > maxsearchpos;

										if (curtrack == IntPtr.Zero) {
											curtrack = dictpos;
										} else {
											// The Playlists key, not a following hit, closes the
											// final track.
											IntPtr endpos = done ? maxsearchpos : dictpos;
											stopwatch.Stop();

											tpginfo.Start();
											var tinfo = _GetTrackInfo(mmptr, curtrack, (int)(endpos - curtrack), tpgnode);			
											tpginfo.Stop();

											stopwatch.Start();
											curtrack = dictpos;

											if (tinfo.IsLocalFile) {
												if ((tinfo.Location != null) && (tinfo.Location.Length > 0) && StorageUtils.IsAudioFile(tinfo.Location)) {
													TrackNode tn = null;

													stopwatch.Stop();
													trackdb.Start();
													try { 
														tn = tinfo.ToTrackNode(basedir, xmlpath, prefixlens);
													} catch(Exception ex) {
														Logger.WriteException(string.Format("invalid track: {0} :: {1}", tinfo.ITunesId, tinfo.Location), ex);
													}
													trackdb.Stop();

													if (tn != null) {
														// Keyed by the file-local Track ID integer, which is
														// how playlist dicts refer to tracks.
														trackmap[tinfo.LocalITunesId] = tn;
														if (trackcb(tn))
															return;
													}
												}
											}
										}
									}

									// iterate through playlists
									done = false;
									// Playlists are split on a newline, two tabs and <dict>, so
									// each playlist dict must be indented exactly two tabs; the
									// last one runs to the end of the file.
									searchpos = maxsearchpos;
									var curplaylist = IntPtr.Zero;
									while (!done) {
										searchlen = (long)(filelen - (long)(searchpos - (long)mmptr) / sizeof(byte));
										if((long)searchpos < (long)mmptr || searchlen > filelen) { //no overflow!
											Logger.WriteWarning("corrupt xml: {0}", xmlpath);
											break;
										}
										var dictpos = strnstr(searchpos, (ulong)searchlen, sp_plist, (ulong)"\n\t\t<dict>".Length);
										searchpos = (IntPtr)((ulong)dictpos + (ulong)"\n\t\t<dict>".Length);
										done = dictpos == IntPtr.Zero;

										if (curplaylist == IntPtr.Zero) {
											curplaylist = dictpos;
										} else {
											IntPtr endpos = done ? new IntPtr(mmptr + filelen) : dictpos;

											var pinfo = _GetPlaylistInfo(mmptr, curplaylist, (int)(endpos - curplaylist), trackmap);
											curplaylist = dictpos;

											// Only user-defined playlists with at least one known
											// track are reported.
											if (pinfo.IsUserDefined && (pinfo.Tracks.Count > 0)) {
												PlaylistNode pn = null;

												try { 
													pn = pinfo.ToPlaylistNode(fileid);
												} catch(Exception ex) {
													Logger.WriteException(string.Format("invalid playlist: {0} :: '{1}'", pinfo.ITunesId, pinfo.Name), ex);
												}

												if(pn != null && playlistcb(pn)) {
													return;
												}
											}
										}
									}

									Logger.WriteTrace("itunes scan timer: {0}", stopwatch.ElapsedMilliseconds);
									Logger.WriteTrace("itunes parse timer: {0}", tpginfo.ElapsedMilliseconds);
									Logger.WriteTrace("itunes track timer: {0}", tpgnode.ElapsedMilliseconds);
									Logger.WriteTrace("itunes node timer: {0}", trackdb.ElapsedMilliseconds);

									// Reached only when no callback asked to stop, and marks a
									// completed scan.
									donecb(false);
								} finally {
									// The pointer is released only if AcquirePointer set it; the
									// needle strings are freed on every path that reaches the
									// mapped view.
									if(mmptr != null) {
										safeBuffer.ReleasePointer();
									}

									foreach(var el in all_the_strings) {
										Marshal.FreeHGlobal(el);
									}
								}
							}
						}
					}
				}
				return;
			} catch(Exception e) {
				Logger.WriteWarning("unparseable xml: {0}", xmlpath);
				Logger.WriteError(e.ToString());
				donecb(true);
				return;				
			} finally {
				try {
					File.Delete(tmpfile);
				} catch { }
			}
		}


		/// <summary>
		/// Decodes one track's byte range as UTF-8 and pulls values out by ordinal search between
		/// known tags; the timer covers only the key extraction.
		/// </summary>
		private static unsafe TrackInfo _GetTrackInfo(byte* mmptr, IntPtr p_data, int datalen, Stopwatch timer) {
			var bytebuf = ByteBuffer.Get(datalen);
			Marshal.Copy(p_data, bytebuf.Data, 0, datalen);

			var data = Encoding.UTF8.GetString(bytebuf.Data, 0, datalen);

			bytebuf.Release();

			timer.Start();

			int prefixlen, p0, p1; string id = null, localid = null, location = null; bool ispodcast = false, isaudiobook = false, isothernonmusic = false;

			(prefixlen, p0) = (_tip_track_id_key.Length, data.IndexOf(_tip_track_id_key, StringComparison.Ordinal));
			// Track ID is the file-local integer that playlists use; Persistent ID is read next as
			// the string id.
			p1 = data.IndexOf(_tip_track_id_val_end,p0+prefixlen,StringComparison.Ordinal);
			localid = data.Substring(p0+prefixlen,p1-p0-prefixlen);

			(prefixlen, p0) = (_tip_persistent_id_key.Length, data.IndexOf(_tip_persistent_id_key, StringComparison.Ordinal));
			p1 = data.IndexOf(_tip_track_id_string_val_end, p0+prefixlen,StringComparison.Ordinal);
			id = data.Substring(p0+prefixlen,p1-p0-prefixlen);

			// Location is optional. A track without it gets a null Location and IsLocalFile false,
			// so the caller skips it.
			if ((p0 = data.IndexOf(_tip_location_key, StringComparison.Ordinal)) != -1) {
				p0 += _tip_location_key.Length;
				p1 = data.IndexOf(_tip_track_id_string_val_end, p0, StringComparison.Ordinal);
				// Location values are XML-escaped in the file, so entities such as &amp; are
				// decoded before the URI is parsed.
				location = HttpUtility.HtmlDecode(data.Substring(p0, p1-p0));
			}

			timer.Stop();

			// Podcast is set from its key; the audiobook and other-nonmusic flags come only from
			// the path, in the TrackInfo constructor.
			if(data.Contains(_tip_podcast_key,    StringComparison.Ordinal)) { ispodcast        = true; }

			return new TrackInfo(id, localid, ispodcast, isaudiobook, isothernonmusic, location);
		}

		private static readonly string _ppi_playlist_persistent_id_key = "<key>Playlist Persistent ID</key><string>";
		private static readonly string _ppi_name_key = "<key>Name</key><string>";
		private static readonly string _ppi_genius_key = "<key>Distinguished Kind</key><integer>";
		private static readonly string _ppi_track_id_key = "<key>Track ID</key><integer>";
		private static readonly string _ppi_master_key = "<key>Master</key><true/>";

		/// <summary>
		/// Reads the id and name of one playlist dict and, for user-defined playlists, its track
		/// references.
		/// </summary>
		private static unsafe PlaylistInfo _GetPlaylistInfo(byte* mmptr, IntPtr p_data, int datalen, Dictionary<string,TrackNode> itunesid_map) {

			string build_playlist_key = _ppi_playlist_persistent_id_key;
			string build_name_key = _ppi_name_key;
			string build_track_key = _ppi_track_id_key;

			var bytebuf = ByteBuffer.Get(datalen);
			Marshal.Copy(p_data, bytebuf.Data, 0, datalen);
			string data = Encoding.UTF8.GetString(bytebuf.Data, 0, datalen);
			bytebuf.Release();

			int id_pos = data.IndexOf(build_playlist_key, StringComparison.Ordinal) + build_playlist_key.Length;
			int id_end = data.IndexOf("</string>", id_pos, StringComparison.Ordinal);
			string id = data.Substring(id_pos, id_end - id_pos);

			int namestart = data.IndexOf(build_name_key, StringComparison.Ordinal) + build_name_key.Length;
			int nameend = data.IndexOf("</string>", namestart, StringComparison.Ordinal);
			// The name is HTML-decoded, so an entity such as &amp; becomes an ampersand.
			string name = HttpUtility.HtmlDecode(data.Substring(namestart, nameend - namestart));

			bool userdefined = true;

			// Not user-defined: the playlist named Library, any dict marked Master, and any dict
			// with a Distinguished Kind key. None of these gets a track list.
			if (name == "Library" || data.Contains(_ppi_master_key, StringComparison.Ordinal)) {
				userdefined = false;
			} else if (data.Contains(_ppi_genius_key, StringComparison.Ordinal)) {
				userdefined = false;
			}

			// get list of track IDs
			int offset = 0; var tracklist = new List<TrackNode>();

			if (userdefined) {
				while (true) {
					// Walks every Track ID entry in order, so a track listed twice is added twice.
					offset = data.IndexOf(build_track_key, offset, StringComparison.Ordinal);
					if (offset == -1) break;
					offset += build_track_key.Length;
					int idEnd = data.IndexOf("</integer>", offset, StringComparison.Ordinal);
					string trackid  = data.Substring(offset, idEnd - offset);

					// Track IDs missing from the map, including those the track pass filtered out,
					// are logged and skipped.
					if (itunesid_map.TryGetValue(trackid, out var tn))
						tracklist.Add(tn); 
					else
						Logger.WriteDebug("itunes: unknown track '{0}' in playlist '{1}' ({2})", trackid, name, id);
				}
			}

			return new PlaylistInfo(id, name, userdefined, tracklist);
		}

		/// <summary>
		/// Converts a file URI to its LocalPath and cuts off a leading \\localhost\ prefix. If
		/// another backslash follows the prefix, one prefix backslash is kept, so
		/// \\localhost\\srv\a.mp3 becomes \\srv\a.mp3, while \\localhost\Music\a.mp3 becomes
		/// Music\a.mp3.
		/// </summary>
		private static string _PathFromUri(string location) {
			var l = new System.Uri(location).LocalPath;
			if (l.StartsWith(@"\\localhost\", StringComparison.Ordinal)) {
				l = l[12] == '\\' ? l.Substring(@"\\localhost\".Length - 1) : l.Substring(@"\\localhost\".Length);
			}
			return l;
		}

		/// <summary>
		/// Returns the last 16 hex digits of the key's Guid, upper-cased: the half that follows the
		/// library id.
		/// </summary>
		private static string _ITunesIdFromFileKey(Sooid filekey) {
			var strip_padding = filekey.GuidData.ToString().Replace("-", "").Substring(16);
			return strip_padding.ToUpper();
		}

		/// <summary>
		/// Returns the first position of the needle within haystack_len bytes; callers treat
		/// IntPtr.Zero as no match.
		/// </summary>
		private static IntPtr strnstr(IntPtr haystack, ulong haystack_len, IntPtr needle, ulong needle_len) {
			return memmem(haystack, (UIntPtr)haystack_len, needle, (UIntPtr)needle_len);
		}


		private static readonly string _tip_track_id_key         = "<key>Track ID</key><integer>";
		private static readonly string _tip_track_id_val_end     = "</integer>";
		private static readonly string _tip_persistent_id_key    = "<key>Persistent ID</key><string>";
		private static readonly string _tip_track_id_string_val_end = "</string>";
		private static readonly string _tip_location_key         = "<key>Location</key><string>";
		private static readonly string _tip_podcast_key          = "<key>Podcast</key><true/>";

		/// <summary>
		/// True when the file exists and can be opened for reading while others may still read or
		/// write it; any failure to open gives false.
		/// </summary>
		public static bool IsReadable(string xmlpath) {
			if(!File.Exists(xmlpath))
				return false;

			try {
				using (FileStream fs = File.Open(xmlpath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
					return true;
				}
			} catch {
				return false;
			}
		}
	}
}
