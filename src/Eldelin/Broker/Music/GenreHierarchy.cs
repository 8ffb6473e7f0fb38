/*
 * Builds the library's genre tree from two sources: a hierarchy of genre nodes fetched from a
 * remote service and cached as a binary file, and per-genre overlays stored in the database. Both
 * sources write into one GenreData record per genre name and queue that record as dirty. Flush
 * then turns each queued record into a LibraryGenre, working out the final description and parent.
 * Load must run first: it reads the cached file, starts the periodic remote check and applies
 * overlays, and later fetches and edits go through the same queue.
 */
using Messaging;
namespace Eldelin.Broker.Music
{
    using GenreName = string;

    public class GenreHierarchy
    {
        #region Constructor

        /// <summary>
        /// The file lives in dbdir; if it is missing there but exists in dbdir's parent directory,
        /// it is moved into dbdir once, so later runs find it directly.
        /// </summary>
        public GenreHierarchy(Library library, string dbdir)
        {
            _library = library;
            _file = Path.Combine(dbdir, "genres_v2.pelravia");
            if (!File.Exists(_file))
            {
                var oldfile = Path.Combine(Path.GetDirectoryName(dbdir), "genres_v2.pelravia");
                if (File.Exists(oldfile))
                {
                    Debug.WriteInfo("[music/genres] moving genres_v2.pelravia from {0} to {1}", oldfile, _file);
                    File.Move(oldfile, _file);
                }
            }
        }

        #endregion

        #region Internal Methods

        internal void RetainGenresIfNeeded()
        {
            return;
        }

        /// <summary>
        /// Returns null when no metadata or overlay has ever been recorded for the name.
        /// </summary>
        internal GenreData GetGenreData(GenreName name)
        {
            GenreData ret;
            _genre_load_data.TryGetValue(name, out ret);
            return ret;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The order matters: cached metadata first, then the remote check, then overlays, so
        /// overlay fields land on the records metadata already created. Flush runs in finally, so
        /// whatever was queued before a failure is still applied.
        /// </summary>
        public void Load()
        {
            try
            {
                var file = new FileInfo(_file);
                if (file.Exists)
                {
                    // A corrupt or unreadable file throws inside the inner try, so the timer,
                    // the remote fetch and the overlay load still run.
                    try
                    {
                        var upd_sav = (GenresUpdate)PELRAVIAMessageHelper.DecodeBinaryMessage(File.ReadAllBytes(_file));
                        _Load(upd_sav);
                        // _last_attempt is assigned only here, from the cache file's write time,
                        // so a file rewritten by a successful fetch delays the next fetch on a
                        // later run.
                        _last_attempt = file.LastWriteTimeUtc;
                    }
                    catch (Exception e)
                    {
                        Log.WriteException($"Error loading genre hierarchy from {_file}", e);
                    }
                }
                CallingThread.Current.AddPeriodicTimer(TimeSpan.FromHours(72).TotalMilliseconds, _FetchFromRemoteIfNeeded);
                _FetchFromRemoteIfNeeded();
                foreach (var o in _library.Database.LoadGenreOverlays())
                    LoadOverlay(o);
            }
            catch (Exception e)
            {
                Log.WriteException("Error initializing genre hierarchy: ", e);
            }
            finally
            {
                Flush();
            }
        }

        /// <summary>
        /// The record made here is not stored in _genre_load_data, so later metadata or overlay
        /// loads for the same name use a separate record. It flushes with Metadata_Present false
        /// and no description, parent or sample performers.
        /// </summary>
        public void LoadString(string name)
        {
            var data = new GenreData
            {
                Genre = name
            };
            Dirty(data);
            Flush();
        }

        /// <summary>
        /// Each overlay is applied in memory and saved to the database. Index genres are then all
        /// marked dirty before the single Flush that rebuilds the affected genres.
        /// </summary>
        public void EditGenres(IEnumerable<MusicDb.GenreOverlay> overlays)
        {
            foreach (var o in overlays)
            {
                LoadOverlay(o);
                _library.Database.PutGenre(o);
            }

            _library.Index.DirtyAllGenres();

            Flush();
        }

        public void LoadOverlay(MusicDb.GenreOverlay overlay)
        {
            // Creates the record on first sight, so an overlay can name a genre the remote
            // hierarchy never mentioned.
            if (!_genre_load_data.TryGetValue(overlay.Genre, out var data))
            {
                data = new GenreData
                {
                    Genre = overlay.Genre
                };
                _genre_load_data[overlay.Genre] = data;
            }

            data.Overlay_ClearBaseParent = overlay.ClearBaseParent.GetValueOrDefault();
            data.Overlay_Parent = overlay.Parent;
            // Rejecting a self-parent resets both the override and the clear flag, so Flush falls
            // back to the metadata parent instead.
            if (overlay.Parent == data.Genre)
            {
                Debug.WriteWarning("[music/genres] ignoring edit of genre to be its own parent");
                data.Overlay_ClearBaseParent = false;
                data.Overlay_Parent = null;
            }

            data.Overlay_ClearBaseDescription = overlay.ClearBaseDescription.GetValueOrDefault();
            data.Overlay_Description = overlay.Description;
            Dirty(data);
        }

        private void Dirty(GenreData data)
        {
            _dirty.Add(data);
        }

        /// <summary>
        /// A genre is built in two passes per batch. The first pass creates or reloads every dirty
        /// genre, and the second sets parents. Because of this, a child can point at a parent from
        /// the same batch in any order.
        /// </summary>
        public void Flush()
        {
            if (_dirty.Count == 0)
                return;

            try
            {
                // The queue is swapped for a fresh set before each batch, so records marked dirty
                // while a batch runs are handled by a later loop pass rather than changing the set
                // being enumerated.
                while (_dirty.Count > 0)
                {
                    var dirty = _dirty;
                    _dirty = new HashSet<GenreData>();

                    foreach (var gb in dirty)
                    {
                        // Description precedence: metadata, removed if the overlay clears it,
                        // replaced if the overlay supplies one. Example: metadata "A" with
                        // clear=true and no overlay gives null; adding overlay "B" gives "B".
                        string desc = gb.Metadata_Description;
                        if (gb.Overlay_ClearBaseDescription)
                            desc = null;
                        if (gb.Overlay_Description != null)
                            desc = gb.Overlay_Description;
                        if (_library.TryGetGenre(gb.Genre, out var genre))
                        {
                            genre.Load(_library.Env, gb.Genre, gb.SamplePerformerIds, desc, gb.Metadata_Present);
                        }
                        else
                        {
                            genre = new LibraryGenre(_library.Env, gb.Genre, gb.SamplePerformerIds, desc,
                                gb.Metadata_Present);
                            _library.AddGenre(genre);
                        }
                    }

                    foreach (var gb in dirty)
                    {
                        // Parent uses the same precedence as the description: metadata parent,
                        // cleared by the flag, replaced by a non-null Overlay_Parent.
                        string parent = gb.Metadata_Parent;
                        if (gb.Overlay_ClearBaseParent)
                            parent = null;

                        if (gb.Overlay_Parent != null)
                            parent = gb.Overlay_Parent;

                        var genre = _library.GetGenre(gb.Genre);
                        var parent_genre = _library.GetGenre(parent);

                        genre.SetParent(_library.Env, parent_genre);
                    }
                }
            }
            finally
            {
                // If a batch throws, the records still queued are dropped here rather than retried
                // by the next Flush.
                _dirty.Clear();
            }
        }

        #endregion

        #region Private Methods

        private bool _FetchFromRemoteIfNeeded()
        {
            // A fetch happens when the last recorded attempt is older than seven days or earlier
            // than a fixed cutoff. _last_attempt starts at DateTime.MinValue, so without a loaded
            // cache file the first call always fetches.
            if (DateTime.UtcNow - _last_attempt > TimeSpan.FromDays(7) ||
                _last_attempt < DateTime.Parse("2020-12-07T19:40:59.3669090Z"))
            {
                _FetchFromRemote();
            }

            return false; /* don't repeat */
        }

        /// <summary>
        /// Sends the current content hash, which is null until a hierarchy has been loaded. The
        /// response arrives in a callback.
        /// </summary>
        private void _FetchFromRemote()
        {
            Log.WriteTrace("[music/genres] fetching genre list from remote (contenthash={0})", _contenthash);
            var sw = Stopwatch.StartNew();
            _library.LegacyMetadataProxy.UpdateGenres(_contenthash, result =>
            {
                if (result.IsSuccess)
                {
                    Log.WriteTrace("[music/genres] got genre update in {0}ms", sw.ElapsedMilliseconds);
                    // An empty genre list in a successful reply means the cached hierarchy is
                    // current, so nothing is loaded, saved or flushed.
                    if (result.Value.Genres.Count == 0)
                    {
                        Log.WriteTrace("[music/genres] no update required");
                    }
                    else
                    {
                        _Load(result.Value);
                        Log.WriteTrace("[music/genres] saving genres to {0}", _file);
                        // A failed save is only logged. The new hierarchy is already loaded and is
                        // still flushed into the library.
                        try
                        {
                            File.WriteAllBytes(_file, PELRAVIAMessageHelper.EncodeBinaryMessage(result.Value));
                            Log.WriteTrace("[music/genres] done saving.");
                        }
                        catch (Exception e)
                        {
                            Log.WriteException($"error saving genres: ", e);
                        }

                        Flush();
                    }

                    return;
                }

                Log.WriteTrace("[music/genres] failed to get genre update in {0}ms: {1}", sw.ElapsedMilliseconds,
                    result);
            });
        }

        /// <summary>
        /// Walks every root node recursively, counting every node but listing only root titles as
        /// top-level names. Records for genres absent from this update keep their earlier metadata
        /// fields.
        /// </summary>
        private void _Load(GenresUpdate upd)
        {
            Log.WriteTrace("[music/genres] loading genres (contenthash={0})", upd.ContentHash);
            _contenthash = upd.ContentHash;
            var count = 0;
            Debug.WriteInfo("GENRE: name,level,is broad?,is holiday?,is stratified?,is directonly?");
            var roots = new List<string>();
            foreach (var genre in upd.Genres)
            {
                LoadMetadata(null, genre, ref count);
                roots.Add(genre.Title);
            }

            _toplevelgenrenames = roots.ToDataList();
            Log.WriteTrace("[music/genres] load complete. {0} genres loaded.", count);
        }

        /// <summary>
        /// Roots arrive with a null parent. Example: root Rock with child Punk raises count by 2
        /// and sets Punk's Metadata_Parent to "Rock". If a title appears twice, the later visit's
        /// parent and description win.
        /// </summary>
        private void LoadMetadata(GenreName parent, GenreNode genrenode, ref int count)
        {
            count++;
            if (!_genre_load_data.TryGetValue(genrenode.Title, out var data))
            {
                data = new GenreData
                {
                    Genre = genrenode.Title
                };
                _genre_load_data[genrenode.Title] = data;
            }

            data.Metadata_Parent = parent;
            data.Metadata_Present = true;
            data.Metadata_Description = genrenode.Description;
            // A missing performer list becomes an empty array, so Flush never passes null for a
            // genre seen in metadata.
            data.SamplePerformerIds = genrenode.SamplePerformerIds?.ToArray() ?? EmptyArray<Sooid>.Instance;
            Dirty(data);

            foreach (var child in genrenode.Children)
                LoadMetadata(genrenode.Title, child, ref count);
        }

        #endregion

        #region Fields

        private readonly Library _library;
        private string _contenthash;
        private readonly string _file;
        private bool _genres_are_retained;

        private DateTime _last_attempt = DateTime.MinValue;

        private HashSet<GenreData> _dirty = new HashSet<GenreData>();

        /// <summary>
        /// Lookups use LibraryGenre.NameComparer, so two names that this comparer treats as equal
        /// share one record.
        /// </summary>
        private Dictionary<string, GenreData> _genre_load_data =
            new Dictionary<string, GenreData>(LibraryGenre.NameComparer);

        DataList<GenreName> _toplevelgenrenames = EmptyDataList<GenreName>.Instance;

        #endregion

        #region Public Properties

        // these are the genres we get from the metadata service directly
        public DataList<GenreName> ToplevelGenreNames => _toplevelgenrenames;

        #endregion
    }

    #region Genre Data Stuffs

    /// <summary>
    /// Passed to LibraryGenre.Load in to give it all the data
    /// it needs to either create itself or reload itself.
    /// </summary>
    internal class GenreData
    {
        #region Methods
        #endregion

        #region Fields
        // Genre for which the data is pertinent
        public string Genre;
        // populated from metadata service genre hierarchy
        public Sooid[] SamplePerformerIds;

        #region Metadata fields
        // TRUE if metadata explicitly indicates there is a genre with this name
        public bool Metadata_Present;
        // parent genre from metadata genre hierarchy
        public string Metadata_Parent;
        // populated from metadata service genre hierarchy
        public string Metadata_Description;
        #endregion

        #region Overlay database fields
        // if non-empty, parent overridden in database.
        public string Overlay_Parent;
        // if true, the parent from the metadata hierarchy needs to be explicitly overridden away in the database.
        public bool Overlay_ClearBaseParent;
        // populated fromlocal database, overriding metadata-supplied description
        public string Overlay_Description;
        /// <summary>
        /// When true, Flush drops Metadata_Description before applying Overlay_Description, which
        /// still takes precedence whenever it is non-null.
        /// </summary>
        public bool Overlay_ClearBaseDescription;
        #endregion

        #endregion
    }

    #endregion
}
