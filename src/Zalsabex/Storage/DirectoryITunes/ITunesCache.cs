/*
 * Keeps an in-memory index of tracks and playlists keyed by Sooid, resolves the file paths
 * recorded for each track to files that exist locally, and writes the index to temp files when it
 * has sat idle. ITunesCache guards both dictionaries with one lock, and most accessors call
 * _EnsureLoaded. That call restarts a one-shot timer and, if the dictionaries were dropped,
 * rebuilds them from the temp files. When the timer fires after five idle minutes, _Unload writes
 * tracks and then playlists, storing playlists only as track keys, and sets both dictionaries to
 * null. TrackNode.GetRemappedPath tries three Unicode forms of its path under the base directory
 * and the XML path, and records the path prefixes it learns in the shared PrefixLens dictionary.
 */
namespace Zalsabex.Storage.DirectoryITunes;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Base;

/// <summary>
/// One track record with its key, recorded path, ordering number and category flags. ITunesCache
/// must be set before GetRemappedPath is called, because _TryBaseDir reads BaseDirectory, XmlPath
/// and PrefixLens from it.
/// </summary>
class TrackNode
{
    public Sooid Key { get; private set; }

    public string OriginalPath;
    public string CachedPath;
    public uint Seq;
    public bool IsPodcast;
    public bool IsAudioBook;
    public bool IsOtherNonmusic;

    /// <summary>
    /// Back-reference to the owning cache; the constructors leave it null, and _EnsureLoaded sets
    /// it when rebuilding nodes from disk.
    /// </summary>
    public ITunesCache ITunesCache;

    /// <summary>
    /// Construct a TrackNode
    /// </summary>
    /// <param name="key">Eight-byte key, representing the file contents (usually the head of the file only)</param>
    /// <param name="path">[file.Name] as provided by iTunes XML.</param>
    /// <param name="seq">0 if not set; otherwise a unique number that indicates the iTunes ordering of this track.</param>
    public TrackNode(Sooid key, string path) : this (key, path, 0)
    {
    }

    /// <summary>
    /// Flags start false and CachedPath null; CachedPath is only filled once GetRemappedPath finds
    /// a file that exists.
    /// </summary>
    public TrackNode (Sooid key, string path, uint seq)
    {
        Key = key;
        OriginalPath = path;
        CachedPath = null;
        Seq = seq;
        IsPodcast = false;
        IsAudioBook = false;
        IsOtherNonmusic = false;
    }

    /// <summary>
    /// Returns the first candidate that exists, trying the raw, FormD and FormC forms of
    /// OriginalPath, each under BaseDirectory and then under XmlPath, and caches the hit. For
    /// example, a name stored as precomposed "é" matches a file named with "e" plus a combining
    /// accent on the FormD pass. If nothing exists, it clears the cache and returns OriginalPath
    /// unchanged.
    /// </summary>
    public string GetRemappedPath()
    {
        // try to avoid calling this more than I have to
        if (Base.IO.LongPathFile.Exists(CachedPath)) {
            return CachedPath;
        }

        foreach (var trypath in new string[]{OriginalPath, OriginalPath.Normalize(System.Text.NormalizationForm.FormD), OriginalPath.Normalize(System.Text.NormalizationForm.FormC)}) {
            var bytes = System.Text.Encoding.UTF8.GetBytes(trypath);
            ITunesData.Logger.WriteDebug("trial_path, str: {0}", trypath);
            // Bytes are logged in hex so Unicode forms that look identical as text can be told
            // apart in the log.
            ITunesData.Logger.WriteDebug("trial_path, bytes: {0}", string.Join("", bytes.Select(x => x.ToString("x"))));

            var base_dir_combined = _TryBaseDir(ITunesCache.BaseDirectory, trypath);
            bytes = System.Text.Encoding.UTF8.GetBytes(base_dir_combined);
            ITunesData.Logger.WriteDebug("base_dir_combined, str: {0}", base_dir_combined);
            ITunesData.Logger.WriteDebug("base_dir_combined, bytes: {0}", string.Join("", bytes.Select(x => x.ToString("x"))));
            if (Base.IO.LongPathFile.Exists(base_dir_combined)) {
                CachedPath = base_dir_combined;
                return base_dir_combined;
            }

            var xml_dir_combined = _TryBaseDir(ITunesCache.XmlPath, trypath);
            bytes = System.Text.Encoding.UTF8.GetBytes(xml_dir_combined);
            ITunesData.Logger.WriteDebug("xml_combined, str: {0}", xml_dir_combined);
            ITunesData.Logger.WriteDebug("xml_combined, bytes: {0}", string.Join("", bytes.Select(x => x.ToString("x"))));

            if (Base.IO.LongPathFile.Exists(xml_dir_combined)) {
                CachedPath = xml_dir_combined;
                return xml_dir_combined;
            }
        }

        // couldn't find anything, try to import path anyway (this will almost surely fail)
        CachedPath = null;
        return OriginalPath;
    }


    /// <summary>
    /// Drops a leading part of trackpath and appends the rest to basedir. It uses a learned prefix
    /// from PrefixLens if one matches, otherwise it searches separator positions and learns a new
    /// one. Prefixes learned under one base directory are reused for the other.
    /// </summary>
    private string _TryBaseDir(string basedir, string trackpath)
    {
        ITunesData.Logger.WriteDebug("get local path, trackpath: {0}, basedir: {1}", trackpath, basedir);
        var sep = System.OperatingSystem.IsWindows() ? '\\' : '/';
        // Separators are made native so the search for sep and the prefix matches line up.
        trackpath = StorageUtils.ToNativeDirectorySeparators(trackpath);

        foreach (var kv in this.ITunesCache.PrefixLens)
        {
            ITunesData.Logger.WriteDebug("getlocalpath cache lookup, key: {0}, val: {1}, trackpath: {2}", kv.Key, kv.Value, trackpath);
            // The first matching prefix in dictionary enumeration order wins.
            if (trackpath.StartsWith(kv.Key, StringComparison.Ordinal))
            {
                ITunesData.Logger.WriteDebug("getlocalpath cache hit, ret: {0}", Path.Combine(basedir, trackpath.Substring(kv.Value + 1)));
                // Value + 1 skips the separator after the prefix. For example, with key
                // "/Users/x/Music" (length 14), "/Users/x/Music/a/b.mp3" becomes "a/b.mp3" under
                // basedir.
                return Path.Combine(basedir, trackpath.Substring(kv.Value + 1));
            }
        }

        // take longest prefix, need to find which directory separator is actually truthful...
        int idx = 0;
        // Walks the separators from left to right, starting after position 0. Each candidate is
        // basedir concatenated with the tail that begins at that separator, so the tail supplies
        // the joining separator. With basedir "/home/u/Music" and trackpath
        // "/Users/x/Music/a/b.mp3", it tries ".../Music/x/Music/a/b.mp3", then
        // ".../Music/Music/a/b.mp3", then ".../Music/a/b.mp3", and stops at idx 14 if the last one
        // exists.
        while ((idx = trackpath.IndexOf(sep, idx + 1)) != -1)
        {
            ITunesData.Logger.WriteDebug("get local path, inner loop, path: {0}", string.Concat(basedir.AsSpan(), trackpath.AsSpan(idx)));
            if (File.Exists(string.Concat(basedir.AsSpan(), trackpath.AsSpan(idx))))
            {
                ITunesData.Logger.WriteDebug("get local path, inner loop exit, path: {0}", string.Concat(basedir.AsSpan(), trackpath.AsSpan(idx)));
                break;
            }
        }

        // With no existing file, idx ends at -1, so it falls back to dropping only the first
        // character and learns nothing. Otherwise the stripped prefix and its length are
        // remembered for later tracks.
        if (idx == -1)
            idx = 0;
        else
            this.ITunesCache.PrefixLens[trackpath.Substring(0, idx)] = idx;

        ITunesData.Logger.WriteDebug("GetLocalPath(), cached path: {0}, original path: {1}", CachedPath, OriginalPath);
        return Path.Combine(basedir, trackpath.Substring(idx + 1));
    }
}

/// <summary>
/// A named, ordered list of TrackNode references plus an ordering number. The four-argument
/// constructor keeps the list it is given rather than copying it.
/// </summary>
class PlaylistNode
{
    public Sooid Key { get; private set; }

    public string Name;
    public List<TrackNode> Tracks;
    public uint Seq;

    public PlaylistNode(Sooid key) : this (key, null, new List<TrackNode>(), 0)
    {
    }

    public PlaylistNode(Sooid key, string name, List<TrackNode> tracks, uint seq)
    {
        Key = key;
        Name = name;
        Tracks = tracks;
        Seq = seq;
    }

    /// <summary>
    /// Determine if two playlist nodes are identical.
    /// </summary>
    /// <param name="other">Playlist to compare to.</param>
    /// <returns>true iff playlists are identical</returns>
    public bool Equals(PlaylistNode other)
    {
        if (other == null) return false;

        var o = other;
        // Names are compared with ordinal string equality; Key and Seq are not compared.
        if (this.Name != o.Name) return false;

        if (this.Tracks.Count != o.Tracks.Count) return false;
        for (int i=0; i<this.Tracks.Count; ++i)
        {
            // Tracks are compared by key position by position, so the same tracks in a different
            // order count as a different playlist.
            if (this.Tracks[i].Key != o.Tracks[i].Key) return false;
        }

        return true;
    }
}

/// <summary>
/// Owns the track and playlist dictionaries, the prefix table and the idle timer. Disposing it
/// deletes the temp files and stops the timer.
/// </summary>
class ITunesCache : IDisposable
{
    /// <summary>
    /// 300 * 1000 ms is five minutes without any access before the index is written out.
    /// </summary>
    private const int UnloadAfterMs = 300 * 1000;

    private Dictionary<Sooid, TrackNode> _tracks;
    private Dictionary<Sooid, PlaylistNode> _playlists;
    /// <summary>
    /// Guards _tracks and _playlists, which the timer callback also changes from a thread-pool
    /// thread.
    /// </summary>
    private object _lock = new object();
    private Timer _unloadtimer;
    /// <summary>
    /// A fresh Guid per instance gives each cache its own temp file names.
    /// </summary>
    private string _trackunloadpath;
    private string _playlistunloadpath;
    private string _tagunloadpath;

    // key is path
    // value is length in characters
    public readonly Dictionary<string, int> PrefixLens;

    /// <summary>
    /// BaseDirectory and XmlPath are the two roots TrackNode tries when resolving a track path.
    /// </summary>
    public string BaseDirectory { get; set; }
    public string XmlPath { get; set; }

    public ITunesCache(string basedir, string xmlpath)
    {
        this.BaseDirectory = basedir;
        this.XmlPath = xmlpath;

        PrefixLens = new Dictionary<string, int>();

        var guid = Guid.NewGuid().ToString("n");
        _trackunloadpath = System.IO.Path.Combine(AppEnvironment.GetLocalApplicationDataDirectory(), "Temp", guid + "_tracks");
        _playlistunloadpath = System.IO.Path.Combine(AppEnvironment.GetLocalApplicationDataDirectory(), "Temp", guid + "_playlists");
        _tagunloadpath = System.IO.Path.Combine(AppEnvironment.GetLocalApplicationDataDirectory(), "Temp", guid + "_tags");

        _tracks = new Dictionary<Sooid, TrackNode>();
        _playlists = new Dictionary<Sooid, PlaylistNode>();

        // The period of -1 makes the timer fire once. ResetUnloadCountdown pushes the due time
        // back on each access.
        _unloadtimer = new Timer(_ => _Unload(), null, UnloadAfterMs, -1);
    }

    /// <summary>
    /// Deletes both temp files, ignoring failures, and disposes the timer. The paths are then set
    /// to null so a second call does nothing.
    /// </summary>
    public void Dispose()
    {
        if (_trackunloadpath != null)
        {
            try
            {
                File.Delete(_trackunloadpath);
            }
            catch
            {
                // ignore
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
                // ignore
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
                // Returns a copy so callers can enumerate it outside the lock while others add or
                // remove tracks.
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
            // A track with the same key replaces the earlier one.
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
            // The indexer throws KeyNotFoundException when the key is absent; use TryGetTrack to
            // avoid that.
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

    // optimization to avoid loading the fscache unless we really need to
    public bool TryGetTrack_NoLoad(Sooid filekey, out TrackNode tn)
    {
        lock (_lock)
        {
            // Reads only when the index is in memory and does not restart the countdown. While the
            // index is unloaded, it returns false even for tracks stored on disk.
            if (_tracks != null)
            {
                return _tracks.TryGetValue(filekey, out tn);
            }

            tn = null;
            return false;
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

    public void RemoveAll()
    {
        lock (_lock)
        {
            _EnsureLoaded();
            // Loading first also restarts the countdown; the previous contents are then discarded.
            _tracks = new Dictionary<Sooid, TrackNode>();
            _playlists = new Dictionary<Sooid, PlaylistNode>();
        }
    }

    // write everything to disk and release memory; we'll load it back automatically on first access
    private void _Unload()
    {
        // Format: an int count, then for each track its length-prefixed key, path, Seq and three
        // flags. The playlist file holds key, name, Seq, track count and each track key.
        // CachedPath is not saved.
        try
        {
            lock (_lock)
            {
                using (var file = File.Open(_trackunloadpath, FileMode.Create, FileAccess.Write))
                using (var buffer = new BufferedStream(file))
                using (var writer = new BinaryWriter(buffer))
                {
                    writer.Write(_tracks.Count);
                    foreach (var n in _tracks.Values)
                    {
                        _WriteSooid(writer, n.Key);
                        // A null path or name is written as empty, so it comes back as "" rather
                        // than null after a reload.
                        writer.Write(n.OriginalPath ?? "");
                        writer.Write(n.Seq);
                        writer.Write(n.IsPodcast);
                        writer.Write(n.IsAudioBook);
                        writer.Write(n.IsOtherNonmusic);
                    }
                }

                using (var file = File.Open(_playlistunloadpath, FileMode.Create, FileAccess.Write))
                using (var buffer = new BufferedStream(file))
                using (var writer = new BinaryWriter(buffer))
                {
                    writer.Write(_playlists.Count);
                    foreach (var n in _playlists.Values)
                    {
                        _WriteSooid(writer, n.Key);
                        writer.Write(n.Name ?? "");
                        writer.Write(n.Seq);
                        writer.Write(n.Tracks.Count);
                        foreach (var t in n.Tracks)
                        {
                            _WriteSooid(writer, t.Key);
                        }
                    }
                }

                // The dictionaries are dropped only after both files are written; if a write
                // throws, the exception is logged and the data stays in memory.
                _tracks = null;
                _playlists = null;
            }
        }
        catch (Exception e)
        {
            ITunesData.Logger.WriteException("Unloading iTunes fscache", e);
        }
    }

    // must be called with the lock held, and before using _tracks or _playlists
    private void _EnsureLoaded()
    {
        // The countdown restarts on every access, even when the data is already in memory.
        this.ResetUnloadCountdown();

        if (_tracks != null)
            return;

        _tracks = new Dictionary<Sooid, TrackNode>();
        _playlists = new Dictionary<Sooid, PlaylistNode>();

        try {
            // Before the first unload this path is not reached, because the constructor leaves
            // _tracks non-null.
            using (var file = File.Open(_trackunloadpath, FileMode.Open, FileAccess.Read))
            using (var buffer = new BufferedStream(file))
            using (var reader = new BinaryReader(buffer))
            {
                int count = reader.ReadInt32();

                for (int i = 0; i < count; ++i)
                {
                    var k = _ReadSooid(reader);
                    var p = reader.ReadString();
                    var s = reader.ReadUInt32();
                    // Object initializers run in textual order, so the three flags are read in the
                    // same order _Unload wrote them.
                    var track_node = new TrackNode(k, p, s) {
                        ITunesCache = this,
                        IsPodcast = reader.ReadBoolean(),
                        IsAudioBook = reader.ReadBoolean(),
                        IsOtherNonmusic = reader.ReadBoolean()
                    };
                    _tracks[track_node.Key] = track_node;
                }
            }

            using (var file = File.Open(_playlistunloadpath, FileMode.Open, FileAccess.Read))
            using (var buffer = new BufferedStream(file))
            using (var reader = new BinaryReader(buffer))
            {
                int count = reader.ReadInt32();

                for (int i = 0; i < count; ++i)
                {
                    var k = _ReadSooid(reader);
                    var n = reader.ReadString();
                    var s = reader.ReadUInt32();
                    var t = new List<TrackNode>();

                    int tcount = reader.ReadInt32();
                    for (int j = 0; j < tcount; ++j)
                    {
                        var tk = _ReadSooid(reader);
                        // A playlist entry whose track key is missing from _tracks is dropped
                        // silently, so a reloaded playlist can be shorter.
                        if (_tracks.TryGetValue(tk, out var track_node))
                        {
                            t.Add(track_node);
                        }
                    }

                    // Playlists point at the same TrackNode objects held in _tracks.
                    var pn = new PlaylistNode(k, n, t, s);
                    _playlists[pn.Key] = pn;
                }
            }
        }
        catch
        {
            // Both dictionaries are reset to null so the next access retries the load instead of
            // seeing partial data; the exception still reaches the caller.
            _tracks = null;
            _playlists = null;
            throw;
        }
    }

    /// <summary>
    /// Writes the key as a length-prefixed byte array, which _ReadSooid reads back.
    /// </summary>
    private static void _WriteSooid(BinaryWriter bw, Sooid sooid)
    {
        var bytes = sooid.ToArray();
        bw.Write(bytes.Length);
        bw.Write(bytes);
    }

    private static Sooid _ReadSooid(BinaryReader br)
    {
        var len = br.ReadInt32();
        var key = new Sooid(br.ReadBytes(len));
        return key;
    }

    public void ResetUnloadCountdown()
    {
        // Due in UnloadAfterMs with no period, which restarts the one-shot countdown.
        _unloadtimer.Change(UnloadAfterMs, -1);
    }
}
