using Eldelin;
using Eldelin.Msg.Metadata;
using Base;
using MusicDb;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Zalsabex;
using Zalsabex.Broker.Api;
using Messaging;
using Debug = Eldelin.Debug;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// Loads the metadata genre hierarchy data.  This data comes from two sources: overlays and metadata.
    /// Overlays are from the database and reflect the possibility of overriding genres.  The metadata is
    /// from metadata or iTunes and is cached in the genre file.
    /// </summary>
    public class GenreHierarchy
    {
        readonly Library _library;
        readonly string _file;
        string _contenthash;
        readonly GenreFetchGate _fetchgate;

        readonly Action<string, ResultCallback<GenresUpdate>> _updategenres;

        /// <summary>
        /// (production) Constructs a GenreHierarchy with the specified database folder.
        /// </summary>
        /// <param name="library">The Library on which to operate.</param>
        /// <param name="dbdir">The database folder, i.e. ".../<serial#>/db".</param>
        public GenreHierarchy(Library library, string dbdir) : this(
            library, dbdir,
            (hash, cb) => library.LegacyMetadataProxy.UpdateGenres(hash, cb),
            () => DateTime.UtcNow)
        { }

        bool _genres_are_retained = false;

        /// <summary>
        /// What genres should be retained?
        /// </summary>
        /// <remarks>
        /// If we have any collections, retain all, otherwise retain nothing.
        /// </remarks>
        internal void RetainGenresIfNeeded()
        {
            // Genres are retained only while at least one streaming collection exists; the flag
            // makes retain and release happen once per transition instead of on every call.
            bool have_retained = _library.State.Metadata.StreamingContext.Collections.Count > 0;
            if (!_genres_are_retained && have_retained)
            {
                Log.WriteInfo("[library] retaining all genres since we have streaming service");
                foreach(
                    var g 
                    in from kv in _genre_load_data select kv.Key)
                {
                    // Only genres already in the load data are retained here; a genre added later
                    // while the flag is set is not retained by this loop.
                    _library.Env.Retain(_library.GetGenre(g));
                }
            }
            if (_genres_are_retained && !have_retained)
            {
                Log.WriteInfo("[library] releasing all genres since we have no streaming service");
                foreach(
                    var g 
                    in from kv in _genre_load_data select kv.Key)
                {
                    _library.Env.Release(_library.GetGenre(g));
                }
            }
            // Updated after both branches so the next call compares against the state just
            // applied.
            _genres_are_retained = have_retained;
        }

        /// <summary>
        /// Keyed with the library's genre name comparer, so names that this comparer treats as
        /// equal share one GenreData record.
        /// </summary>
        Dictionary<string, GenreData> _genre_load_data = new Dictionary<string,GenreData>(LibraryGenre.NameComparer);
        /// <summary>
        /// Records changed since the last Flush; Flush swaps it for a fresh set, so Dirty calls
        /// made during a flush land in the next pass.
        /// </summary>
        HashSet<GenreData> _dirty = new HashSet<GenreData>();
        internal GenreData GetGenreData(string name)
        {
            GenreData data;
            // Returns null when the name is unknown; callers must check.
            _genre_load_data.TryGetValue(name, out data);
            return data;
        }

        public Broker.Api.DataList<string> ToplevelGenreNames
        {
            get { return _toplevelgenrenames; }
        }
        /// <summary>
        /// Replaced as a whole in _Load and never mutated, so readers always see a complete list.
        /// </summary>
        DataList<string> _toplevelgenrenames = EmptyDataList<string>.Instance;

        /// <summary>
        /// (test) Constructs a GenreHierarchy with the specified database folder and allows
        /// overriding of genre fetching.
        /// </summary>
        /// <param name="library">The Library on which to operate.</param>
        /// <param name="dbdir">The database folder, i.e. ".../<serial#>/db".</param>
        /// <param name="updategenres">Function to call to fetch genres from a remote source.</param>
        /// <param name="now">Function to call to determine the current time.</param>
        internal GenreHierarchy(Library library, string dbdir, Action<string, ResultCallback<GenresUpdate>> updategenres, Func<DateTime> now)
        {
            _library = library;
            _updategenres = updategenres;
            _fetchgate = new GenreFetchGate(now);

			// The cache file lives inside the database folder.
			_file = Path.Combine(dbdir, "genres_v2.pelravia");
			
			// One-time migration: a cache left in the parent of dbdir is moved in, but only when
			// no cache exists in dbdir yet.
			if (!File.Exists(_file)) {
				var oldfile = Path.Combine(Path.GetDirectoryName(dbdir), "genres_v2.pelravia");
				if (File.Exists(oldfile)) {
					Debug.WriteInfo("[music/genres] moving genres_v2.pelravia from {0} to {1}",oldfile,_file);
					// File.Move throws if this fails, for example on an IO error, and that
					// exception propagates out of the constructor.
					File.Move(oldfile,_file);
				}
			}
		}

        internal bool FetchDue { get { return _fetchgate.ShouldFetch(); } }

        internal bool FetchFromRemoteIfNeeded()
        {
            return _FetchFromRemoteIfNeeded();
        }

        bool _FetchFromRemoteIfNeeded()
        {
            if (_fetchgate.ShouldFetch()) _FetchFromRemote();
            // Always returns false, whether or not a fetch started; the periodic timer receives
            // this value as its callback result.
            return false;
        }

        void _FetchFromRemote()
        {
            Log.WriteTrace("[music/genres] fetching genre list from remote (contenthash={0})", _contenthash);
            var sw = Stopwatch.StartNew();
            // The cached content hash is sent with the request; it is null until a genre update
            // has loaded.
            _updategenres(_contenthash, result =>
            {
                if (!result.IsSuccess)
                    Log.WriteTrace("[music/genres] failed to get genre update in {0}ms: {1}", sw.ElapsedMilliseconds, result);

                // The gate records the attempt time only on success, so a failed fetch is retried
                // on the next due check.
                _fetchgate.OnResult(result.IsSuccess, () =>
                {
                    Log.WriteTrace("[music/genres] got genre update in {0}ms", sw.ElapsedMilliseconds);

                    // An empty genre list is treated as "unchanged" and leaves both the loaded
                    // data and the cache file alone.
                    if (result.Value.Genres.Count == 0)
                    {
                        Log.WriteTrace("[music/genres] no update required");
                        return;
                    }
                    try
                    {
                        // The update is applied in memory before it is written to disk, so an
                        // update that fails to load is never cached.
                        _Load(result.Value);
                    }
                    catch (Exception err)
                    {
                        Log.WriteException("[music/genres] unusable genre update: ", err); return;
                    }
                    Flush();

                    // The serialized blob gets sent to clients, so we go ahead and cache it
                    // on disk as soon as we get it.
                    Log.WriteTrace("[music/genres] saving genres to {0}", _file);
                    try
                    {
                        // The disk cache is written after _Load has already changed the in-memory
                        // data, so a failed save only loses the cache.
                        File.WriteAllBytes(_file, PELRAVIAMessageHelper.EncodeBinaryMessage(result.Value));
                        Log.WriteTrace("[music/genres] done saving.");
                    }
                    catch (Exception err)
                    {
                        Log.WriteException("error saving genres: ", err);
                    }
                });
            });
        }
        
        public void Load()
        {
            try
            {
                var info = new System.IO.FileInfo(_file);
                if (info.Exists)
                {
                    // If we've got a cached copy, load it before we even get online so that 
                    // we make do immediately.  This is important since it's the first place 
                    // we check and if we get blocked here we're screwed.
                    try
                    {
                        var update = (GenresUpdate)PELRAVIAMessageHelper.DecodeBinaryMessage(File.ReadAllBytes(_file));
                        _Load(update);

                        // Tell the fetch gate the data is there.
                        _fetchgate.NoteCachedAt(info.LastWriteTimeUtc);
                    }
                    catch(Exception err)
                    {
                        Log.WriteException("Error loading genre hierarchy from " + _file, err);
                    }
                }

                // Set up a trigger to check every 72 hours whether the genres are due to be fetched.
                Zalsabex.CallingThread.Current.AddPeriodicTimer(
                    TimeSpan.FromHours(72).TotalMilliseconds,
                    _FetchFromRemoteIfNeeded);

                // Checked once right away because the timer's first tick comes only after 72
                // hours.
                _FetchFromRemoteIfNeeded();

                // Loading the overlays that are stored in the DB.  Note: we no longer take the 
                // overlays as an argument to GenreHierarchy because they need to go through 
                // post-load handling specific to the type of genre (how other types work).  The
                // relevant part of that is that we need to flush the dirty state after loading.
                foreach(var overlay in _library.Database.LoadGenreOverlays())
                {
                    // Overlays are applied after the metadata cache, so user edits take precedence
                    // over cached metadata.
                    LoadOverlay(overlay);
                }
            }
            catch (Exception err)
            {
                Log.WriteException("Error initializing genre hierarchy: ", err);
            }
            finally
            {
                // Flush to ensure that what we loaded actually pushes through
                Flush();
            }
        }

        /// <summary>
        /// Ensures a simple genre with a certain non-empty name.
        /// </summary>
        /// <param name="name"></param>
        public void LoadString(string name)
        {
            // No metadata or overlay is set, so the flushed genre has no parent or description; it
            // is also not stored in _genre_load_data.
            var data = new GenreData() { Genre = name};
            Dirty(data);
            Flush();
        }

        public void EditGenres(IEnumerable<GenreOverlay> overlays)
        {
            foreach(var overlay in overlays)
            {
                LoadOverlay(overlay);
                // Each overlay is written to the database after it is applied in memory, so the
                // stored edits match what Flush pushes.
                _library.Database.PutGenre(overlay);
            }
            _library.Index.DirtyAllGenres();
            Flush();
        }

        public void LoadOverlay(GenreOverlay overlay)
        {
            GenreData data;
            if (!_genre_load_data.TryGetValue(overlay.Genre, out data))
            {
                data = new GenreData() { Genre = overlay.Genre };
                _genre_load_data[overlay.Genre] = data;
            }

            // A missing ClearBaseParent means false, and the metadata parent stays in effect.
            data.Overlay_ClearBaseParent = overlay.ClearBaseParent ?? false;
            data.Overlay_Parent = overlay.Parent;
            // A genre set as its own parent drops the whole parent edit, including the clear flag,
            // and falls back to the metadata parent.
            if (overlay.Parent == data.Genre)
            {
                Debug.WriteWarning("[music/genres] ignoring edit of genre to be its own parent");
                data.Overlay_ClearBaseParent = false;
                data.Overlay_Parent = null;
            }

            // Description resolution order in Flush: metadata, then cleared if flagged, then
            // replaced by a non-null overlay description.
            data.Overlay_ClearBaseDescription = overlay.ClearBaseDescription ?? false;
            data.Overlay_Description = overlay.Description;

            Dirty(data);
        }

        void Dirty(GenreData data)
        {
            _dirty.Add(data);
        }

        // Incrementally updates the genre hierarchy, swap in a new map with the updated genres but let the
        // old map die the normal way.  Because of how we do things (create a new genre with the same name
        // as an old genre, properly migrating all the hierarchical references, etc) outside code doesn't 
        // need to hold a lease on the genre hierarchy.  If the GH were the root of a DRC DAG that we never
        // touched, then we'd need the lease to push out the incoming genre update.
        // tl;dr: Do not for the life of you hold onto a LibraryGenreHierarchy - anyone who needs key changes
        // will hold onto LibraryGenres instead.
        public void Flush()
        {
            if (_dirty.Count == 0)
                return;

            try
            {
                while(_dirty.Count > 0)
                {
                    // Swapped before processing so anything dirtied during the passes below is
                    // picked up by the next loop iteration.
                    var tmp = _dirty;
                    _dirty = new HashSet<GenreData>();

                    // Apply all the structural stuff
                    foreach(var data in tmp)
                    {
                        // Figure out description first
                        var description = data.Metadata_Description;
                        if (data.Overlay_ClearBaseDescription)
                            description = null;
                        if (data.Overlay_Description != null)
                            description = data.Overlay_Description;

                        LibraryGenre genre;
                        if (_library.TryGetGenre(data.Genre, out genre))
                        {
                            genre.Load(_library.Env, data.Genre, data.SamplePerformerIds, description, data.Metadata_Present);
                        }
                        else
                        {
                            genre = new LibraryGenre(_library.Env, data.Genre, data.SamplePerformerIds, description, data.Metadata_Present);
                            _library.AddGenre(genre);
                        }
                    }

                    // Update parents
                    foreach(var data in tmp)
                    {
                        var parentname = data.Metadata_Parent;
                        if (data.Overlay_ClearBaseParent)
                            parentname = null;
                        if (data.Overlay_Parent != null)
                            parentname = data.Overlay_Parent;

                        var genre = _library.GetGenre(data.Genre);
                        // A null parent name clears the parent. A name with no genre depends on
                        // GetGenre, which is not shown.
                        var parent = _library.GetGenre(parentname);
                        genre.SetParent(_library.Env, parent);
                    }
                }
            }
            finally
            {
                // On an exception the remaining dirty entries are dropped, not retried on the next
                // Flush.
                _dirty.Clear();
            }
        }
     
        void _Load(GenresUpdate upd)
        {
            Log.WriteTrace("[music/genres] loading genres (contenthash={0})", upd.ContentHash);
            // The stored hash is replaced even though older genres that are absent from this
            // update stay in _genre_load_data.
            _contenthash = upd.ContentHash;
            int count = 0;
            Debug.WriteInfo("GENRE: name,level,is broad?,is holiday?,is stratified?,is directonly?");
            var toplevelgenrenames = new List<string>();
            foreach (var node in upd.Genres)
            {
                // Roots get a null metadata parent; count ends up as the total number of nodes in
                // the tree, e.g. 3 roots with 4 children each gives 15.
                LoadMetadata(null, node, ref count);
                toplevelgenrenames.Add(node.Title);
            }
            _toplevelgenrenames = toplevelgenrenames.ToDataList();
            Log.WriteTrace("[music/genres] load complete. {0} genres loaded.", count);
        }

        void LoadMetadata(
            string parent, 
            GenreNode genrenode,
            ref int count)
        {
            count += 1;
            GenreData data;
            if (!_genre_load_data.TryGetValue(genrenode.Title, out data))
            {
                data = new GenreData() { Genre = genrenode.Title };
                _genre_load_data[genrenode.Title] = data;
            }
            // A genre that appears more than once in the tree keeps the values from the last
            // occurrence visited.
            data.Metadata_Parent = parent;
            data.Metadata_Present = true;
            data.Metadata_Description = genrenode.Description;
            // A null sample list becomes an empty array, so Flush never passes null sample ids.
            data.SamplePerformerIds = genrenode.SamplePerformerIds?.ToArray() ?? Array.Empty<Sooid>();
            Dirty(data);

            foreach (var child in genrenode.Children)
                LoadMetadata(genrenode.Title, child, ref count);
        }
    }

    /// <summary>
    /// Per-genre merge record. Metadata fields are overwritten on each update, while overlay fields
    /// persist until the next edit.
    /// </summary>
    internal class GenreData
    {
        public string Genre;
        public Sooid[] SamplePerformerIds;

        // From metadata
        public bool Metadata_Present;
        public string Metadata_Parent;
        public string Metadata_Description;

        // From overlays
        public string Overlay_Parent;
        public bool Overlay_ClearBaseParent;
        public string Overlay_Description;
        public bool Overlay_ClearBaseDescription;
    }

    /// <summary>
    /// Owns the knowledge of when genres should be fetched from remote and whether a cached
    /// genre list is still valid.  This is independent of disk and network: the owner is
    /// responsible for reporting what succeeded or was found cached.
    /// </summary>
    internal sealed class GenreFetchGate
    {
        public static readonly TimeSpan Interval = TimeSpan.FromDays(7);
        public static readonly DateTime SchemaEpoch =
            new DateTime(2020, 12, 7, 19, 40, 59, DateTimeKind.Utc).AddTicks(3669090);

        readonly Func<DateTime> _now;
        DateTime _lastattempt = DateTime.MinValue;

        public GenreFetchGate(Func<DateTime> now)
        {
            if (now == null) throw new ArgumentNullException("now");
            _now = now;
        }

        /// <summary>
        /// Record that a cached snapshot is available, dated <paramref name="when"/>.
        /// </summary>
        public void NoteCachedAt(DateTime when) => _lastattempt = when;

        /// <summary>
        /// Due when more than 7 days have passed since the last success, or when the recorded time
        /// is older than SchemaEpoch, which also covers the initial MinValue.
        /// </summary>
        public bool ShouldFetch() => _now() - _lastattempt > Interval || _lastattempt < SchemaEpoch;

        public void OnResult(bool succeeded, Action onsuccess)
        {
            if (onsuccess == null) throw new ArgumentNullException("onsuccess");
            if (!succeeded) return;
            // The time is recorded before onsuccess runs, so a load failure inside the callback
            // still counts as a fetch.
            _lastattempt = _now();
            onsuccess();
        }
    }
}
