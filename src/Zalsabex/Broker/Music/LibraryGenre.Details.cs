/*
 * Builds the detail view of one genre: scored sample albums and performers, album and
 * main-performer counts, a list of subgenres with images, and an image for the genre itself.
 * LibraryGenreUtils holds the static computations, and LibraryGenreDetails runs them in its
 * constructor and again in EndMutation after OnDirty has set its dirty flag. A recompute raises
 * Changed, and it raises Deleted once if the genre has lost its references. Browser entries for
 * subgenres are cached per genre and reused across recomputes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Base;
using MusicDb;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.Kv;

namespace Zalsabex.Broker.Music;
using Image = Zalsabex.Broker.Api.Image;

static class LibraryGenreUtils
{
    public const int SampleAlbumCount = 12;
    public const int SamplePerformerCount = 12;

    /// <summary>
    /// Candidate albums are the genre's albums, leaving out hidden ones unless IncludeHidden is
    /// set, that carry it as a local, metadata or edit genre; candidate performers are those
    /// albums' main performers with it as a local genre, plus the genre's performers with it as a
    /// metadata or edit genre. The HashSets drop duplicates.
    /// </summary>
    public static void
    ComputeAlbumsPerformers(
        LibraryGenre librarygenre,
        GetGenreParameters ps,
        out DataList<AlbumLite> samplealbums,
        out DataList<PerformerLite> sampleperformers,
        out int albumcount,
        out int mainperformercount
    )
    {
        var albums = new HashSet<LibraryAlbum>();
        var performers = new HashSet<LibraryPerformer>();
        foreach (var album in librarygenre.Albums)
        {
            if (ps.IncludeHidden || !album.IsHidden)
            {
                if (album.LocalGenres.Contains(librarygenre))
                {
                    albums.Add(album);
                }
                foreach (var performer in album.MainPerformers)
                {
                    if (performer.LocalGenres.Contains(librarygenre))
                    {
                        performers.Add(performer);
                    }
                }
                if (album.MetadataGenres.Contains(librarygenre))
                {
                    albums.Add(album);
                }
                if (album.EditGenres.Contains(librarygenre))
                {
                    albums.Add(album);
                }
            }
        }

        foreach (var performer in librarygenre.Performers)
        {
            if (performer.MetadataGenres.Contains(librarygenre))
            {
                performers.Add(performer);
            }
            if (performer.EditGenres.Contains(librarygenre))
            {
                performers.Add(performer);
            }
        }
        // When no performer carries the genre directly, the main performers of all matched albums
        // stand in.
        if (performers.Count == 0)
        {
            foreach (var album in albums)
            {
                performers.AddAll(album.MainPerformers);
            }
        }

        // TopN keeps the SampleAlbumCount best-scoring entries, and albums without a main image
        // are never sampled.
        var tmpsampleablums = new TopN<AlbumLite>(SampleAlbumCount);

        foreach (var album in albums)
        {
            if (album.MainImage != null)
            {
                // This is a rather arbitrary scoring system, feel free to change it
                var score = 0;
                if (album.IsPick)
                {
                    score += 100;
                }
                if (album.IsVariousArtists || album.MainPerformers.Any(x => x.IsVariousArtists))
                {
                    score -= 50;
                }
                score += album.MainPerformers.Count(x => x.HasImagesFalseNegativesOk()) * 5;
                // Example: a pick album with two main performers that have images and popularity
                // 0.8 scores 100 + 10 + 4 = 114, while a various-artists album would lose 50; the
                // cast truncates the fraction.
                score += (int)(album.Popularity.GetValueOrDefault() * 5);

                tmpsampleablums.Add(score, album);
            }
        }
        samplealbums = tmpsampleablums.ToDataList();

        var tmpsampleperformers = new TopN<PerformerLite>(SamplePerformerCount);
        foreach (var performer in performers)
        {
            if (performer.IsVariousArtists)
            {
                continue;
            }
            var hasmainalbums = false;
            var score = 0;
            if (performer.HasImagesFalseNegativesOk())
            {
                score += 10;
            }
            // Example: a performer with images (10) and popularity 0.5 (5) who has three main
            // albums, two of them in this genre (10), gets min(5, 3) = 3 more, for 28 in all.
            score += (int)(performer.PerformerPopularity.GetValueOrDefault() * 10);

            foreach (var album in performer.MainAlbums)
            {
                if (album.Genres.Contains(librarygenre))
                {
                    score += 5;
                    hasmainalbums = true;
                }
            }
            if (hasmainalbums)
            {
                // The bonus counts all main albums, not only those in the genre, is capped at 5
                // and applies only when at least one main album is in the genre.
                score += System.Math.Min(5, performer.MainAlbums.Count);
            }

            tmpsampleperformers.Add(score, performer);
        }
        sampleperformers = tmpsampleperformers.ToDataList();

        // The counts use the full candidate sets, not the TopN samples, keeping only entries where
        // HasGenre holds; performers must also be main performers and not various artists.
        var mainperformers = new HashSet<LibraryPerformer>();
        var mainalbums = new HashSet<LibraryAlbum>();

        foreach (var performer in performers)
        {
            if (performer.IsMainPerformer
                && !performer.IsVariousArtists
                && performer.HasGenre(librarygenre)
                )
            {
                mainperformers.Add(performer);
            }
        }
        foreach (var album in albums)
        {
            if (album.HasGenre(librarygenre))
            {
                mainalbums.Add(album);
            }
        }

        mainperformercount = mainperformers.Count;
        albumcount = mainalbums.Count;
    }

    /// <summary>
    /// The image is chosen in this order: the image last assigned to this genre while it was listed
    /// as a subgenre, then the first sample performer with photos, then the metadata photo of the
    /// first sample performer id, and otherwise null.
    /// </summary>
    public static Image ComputeImage(
        Library library,
        LibraryGenre librarygenre,
        IList<PerformerLite> sampleperformers
    )
    {
        if (librarygenre._lastassignedimage != null)
        {
            return librarygenre._lastassignedimage;
        }
        if (sampleperformers.Count > 0)
        {
            foreach (var performer in sampleperformers)
            {
                if (performer.PhotoCount > 0)
                {
                    return performer.Photo;
                }
            }
        }

        if (librarygenre.SamplePerformerIds.Length != 0)
        {
            return library.Images.GetMetadataPerformerPhoto(
                TinySooid.Get(librarygenre.SamplePerformerIds.First())
            );
        }

        return null;
    }

    public static DataList<BrowserGenre>
    ComputeBrowserGenreList(
        this Library library,
        GetGenreParameters p,
        IEnumerable<LibraryGenre> genres,
        Func<LibraryGenre, LibraryBrowserGenre> GetOrCreateBrowserGenre
     )
    {
        // These ids are shared by every genre in this call, so sibling genres tend to receive
        // photos of different performers.
        var used_performerids = new HashSet<long>();
        var tmpbrowsergenres = new List<LibraryBrowserGenre>();

        // This takes the first sample performer with a photo; unless allowdupes is set, it skips
        // any performer with a source id already used, and it records the chosen performer's ids.
        void FindImageWithPerformerPhoto(
            bool allowdupes,
            LibraryGenre librarygenre,
            LibraryBrowserGenre browsergenre
        )
        {
            foreach (LibraryPerformer performer in browsergenre.SamplePerformers)
            {
                if (performer.PhotoCount.GetValueOrDefault() != 0)
                {
                    if (allowdupes || !performer.SourceIds.Any(x => used_performerids.Contains(x)))
                    {
                        foreach (var x in performer.SourceIds)
                        {
                            used_performerids.Add(x);
                        }
                        browsergenre.SetImage(performer.Photo);
                        librarygenre.SetLastAssignedImage(performer.Photo);
                        break;
                    }
                }
            }
        }

        void
        FindImage(LibraryGenre librarygenre, LibraryBrowserGenre browsergenre)
        {
            // HashSet.Add both tests and reserves an id, so only the first sample performer id not
            // yet used by a sibling is looked up.
            if (browsergenre._image == null && librarygenre.SamplePerformerIds.Length != 0)
            {
                foreach (var performerid in librarygenre.SamplePerformerIds)
                {
                    if (used_performerids.Add(performerid))
                    {
                        var img = library.Images.GetMetadataPerformerPhoto(
                            TinySooid.Get(performerid)
                        );
                        browsergenre.SetImage(img);
                        librarygenre.SetLastAssignedImage(img);
                        break;
                    }
                }
            }
            if (
                browsergenre._image == null
                && browsergenre.SamplePerformers.Count > 0
            )
            {
                FindImageWithPerformerPhoto(false, librarygenre, browsergenre);
            }

            // If can't find an image, allow dupes
            if (
                browsergenre._image == null
                && browsergenre.SamplePerformers.Count > 0
            )
            {
                FindImageWithPerformerPhoto(true, librarygenre, browsergenre);
            }
        }

        foreach (var librarygenre in genres)
        {
            var browsergenre = GetOrCreateBrowserGenre(librarygenre);
            tmpbrowsergenres.Add(browsergenre);
            browsergenre.SetImage(null);

            // Genres with at least five sample performers that have photos try library photos
            // before metadata ids; FindImage then acts only if no image was set.
            if (
                browsergenre.SamplePerformers.Count(x => x.PhotoCount > 0) >= 5
            )
            {
                FindImageWithPerformerPhoto(
                    false,
                    librarygenre,
                    browsergenre
                );
            }
            FindImage(librarygenre, browsergenre);
        }

        // Images are assigned to every genre first; after that only genres that have references or
        // are default genres are returned, in descending reference count.
        return tmpbrowsergenres
            .Where(x => x.LibraryGenre.HasReferences || x.LibraryGenre.IsDefaultGenre)
            .OrderByDescending(x => x.LibraryGenre.GetRefCount())
            .Select(x => (BrowserGenre)x)
            .ToDataList();
    }
}

public class LibraryGenreDetails : SharedObject<LibraryGenreDetails, MediaThread>, Genre, GenreLite, IConnectionScopedShared
{
    readonly Library                                  _library;
    readonly LibraryGenre                             _librarygenre;
    private readonly GenreLite                        _genrelite;

    private bool _isdisposed = false;
    private bool _deleted = false;
    private bool _dirty;

    private static Event<Action<GenreLite>> ChangedEvent =
        new Event<Action<GenreLite>>();

    private static Event<Action<Genre>> DeletedEvent = new Event<Action<Genre>>();

    /// <summary>
    /// Reusing these entries across Compute calls keeps one LibraryBrowserGenre per subgenre for
    /// the life of this object.
    /// </summary>
    private Dictionary<LibraryGenre, LibraryBrowserGenre> _browsergenres = new();

    private DataList<BrowserGenre> _subgenres;
    private DataList<PerformerLite> _sampleperformers;
    private DataList<AlbumLite> _samplealbums;
    private int _albumcount;
    private int _mainperformercount;
    private GetGenreParameters    _params;
    private Image                       _image;

    public
    LibraryGenreDetails(Library library, GetGenreParameters p, LibraryGenre librarygenre)
    {
        _librarygenre = librarygenre;
        _genrelite = librarygenre;
        _params = p;
        _library = library;
        Compute();
    }

    /// <summary>
    /// MemberwiseClone is shallow, so copies share the browser-genre dictionary and the computed
    /// lists.
    /// </summary>
    protected override LibraryGenreDetails Copy()
    {
        return (LibraryGenreDetails)this.MemberwiseClone();
    }

    internal LibraryGenre LibraryGenre => _librarygenre;

    public string         Description      => _librarygenre.Description;

    public DataList<BrowserGenre>
                                     Subgenres        => _subgenres;

    public string         Name             => _librarygenre.Name;

    public GenreLite      Parent           => _genrelite.Parent;

    public int            Level            => _librarygenre.Level;

    public bool           IsToplevel       => _librarygenre.IsToplevel;

    public bool           IsDefaultGenre   => _librarygenre.IsDefaultGenre;

    public int            SubgenreCount    => _librarygenre.SubgenreCount;

    public DataList<PerformerLite>
                                     SamplePerformers => _sampleperformers;

    public DataList<AlbumLite>
                                     SampleAlbums     => _samplealbums;

    public bool           IsAvailable      => _genrelite.IsAvailable;

    public int?            AlbumCount       => _albumcount;

    public int?            MainPerformerCount
                                               => _mainperformercount;

    public DataList<TagLite>
                                     Tags             => _genrelite.Tags;

    public Image          Image            => _image;
    LibraryBrowserGenre GetOrCreateBrowserGenre(LibraryGenre genre)
    {
        LibraryBrowserGenre browseritem;
        if (_browsergenres.TryGetValue(genre, out browseritem))
        {
            return browseritem;
        }

        return _browsergenres[genre] = new LibraryBrowserGenre(_library, _params, genre);
    }

    /// <summary>
    /// ComputeImage runs last because it reads the sample performers that the first step has just
    /// produced.
    /// </summary>
    internal void
    Compute()
    {
        LibraryGenreUtils.ComputeAlbumsPerformers(
            _librarygenre,
            _params,
            out _samplealbums,
            out _sampleperformers,
            out _albumcount,
            out _mainperformercount
        );
        _subgenres = LibraryGenreUtils.ComputeBrowserGenreList(
            _library,
            _params,
            _librarygenre.Subgenres,
            GetOrCreateBrowserGenre
        );
        _image = LibraryGenreUtils.ComputeImage(_library, _librarygenre, _sampleperformers);
    }

    ///////////////////////////////////////////////////////////////////////

    public void Destroy()
    {
        // Once this is set, EndMutation returns at once, so no further recompute or event happens.
        _isdisposed = true;
    }

    public void ReleaseAllForOwner(object owner) => Destroy();

    internal void OnDirty()
    {
        _dirty = true;
    }

    ///////////////////////////////////////////////////////////////////////

    internal void OnDirty(LibraryGenre genre)
    {
        // The flag is only recorded here for the genre itself or a direct child; the work waits
        // until EndMutation, so many changes cost one recompute.
        if ((!_isdisposed && genre == _librarygenre) || genre.Parent == _librarygenre)
        {
            _dirty = true;
        }
    }

    ///////////////////////////////////////////////////////////////////////

    internal void
    EndMutation()
    {
        if (_isdisposed)
        {
            return;
        }

        if (_dirty)
        {
            WriteBarrier(false);
            _dirty = false;

            // Changed fires after the new values are in place, and _deleted ensures Deleted fires
            // only the first time a recompute finds the genre without references.
            Compute();

            OnChanged();

            if (!_deleted && !_librarygenre.HasReferences)
            {
                _deleted = true;
                FireEvent(DeletedEvent, x => x(this));
            }
        }
    }

    ///////////////////////////////////////////////////////////////////////

    internal void OnChanged()
    {
        FireEvent(ChangedEvent, x => x(this));
    }

    ///////////////////////////////////////////////////////////////////////

    public event Action<GenreLite> Changed
    {
        add => AddHandler(ChangedEvent, value);
        remove => RemoveHandler(ChangedEvent, value);
    }

    public event Action<Genre> Deleted
    {
        add => AddHandler(DeletedEvent, value);
        remove => RemoveHandler(DeletedEvent, value);
    }
}
