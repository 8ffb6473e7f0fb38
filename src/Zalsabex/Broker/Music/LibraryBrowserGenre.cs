/*
 * Wraps a LibraryGenre for the browser and holds a snapshot derived from it: sample albums and
 * performers, album and main-performer counts, and an image, all produced by LibraryGenreUtils
 * from the genre and the request parameters. The constructor runs Compute, so an instance is
 * filled before anyone can read it. Each later Compute replaces the whole snapshot and then raises
 * Changed. Name, level, parent, tags and availability are not stored; every access reads them from
 * the wrapped genre.
 */
using System;
using System.Runtime.CompilerServices;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;

namespace Zalsabex.Broker.Music;
using Image = Zalsabex.Broker.Api.Image;

#pragma clang diagnostic push
#pragma ide diagnostic ignored "OCUnusedGlobalDeclarationInspection"

public class LibraryBrowserGenre : SharedObject<LibraryBrowserGenre, MediaThread>, BrowserGenre, GenreLite
{
    private readonly Library _library;

    private readonly LibraryGenre _librarygenre;
    private readonly GenreLite                _genrelite;
    private readonly GetGenreParameters       _params;

    private DataList<PerformerLite> _sampleperformers;
    private DataList<AlbumLite>     _samplealbums;
    internal Image _image;
    private int _albumcount, _mainperformercount;
    
    /// <summary>
    /// Static, so one event store serves every instance; OnChanged passes this, which is how a
    /// handler tells which genre changed.
    /// </summary>
    private static Event<Action<GenreLite>> ChangedEvent = new();

    public LibraryBrowserGenre(Library library, GetGenreParameters p, LibraryGenre librarygenre)
    {
        _library      = library;
        _librarygenre = librarygenre;
        // The same object is kept a second time as GenreLite; Parent, IsAvailable and Tags are
        // read through that interface.
        _genrelite    = librarygenre;
        _params       = p;

        Compute();
    }

    protected override LibraryBrowserGenre Copy()
    {
        // MemberwiseClone is shallow, so the copy shares the sample lists, the image and the
        // wrapped genre with this instance.
        return (LibraryBrowserGenre) MemberwiseClone();
    }

    /// <summary>
    /// Sample albums and performers are computed first because the image is chosen from the sample
    /// performers.
    /// </summary>
    internal void Compute()
    {
        // The four out arguments write the fields directly, so albums, performers and both counts
        // are replaced together by one call.
        LibraryGenreUtils.ComputeAlbumsPerformers(_librarygenre, _params, out _samplealbums, out _sampleperformers, out _albumcount, out _mainperformercount);
        _image = LibraryGenreUtils.ComputeImage(_library, _librarygenre, _sampleperformers);
        // Fires Changed after every compute, including the one in the constructor.
        OnChanged();
    }

    /// <summary>
    /// Overrides the computed image until the next Compute replaces it.
    /// </summary>
    internal void SetImage(Image image)
    {
        WriteBarrier();
        _image = image;
    }

    internal LibraryGenre LibraryGenre => _librarygenre;

    public string Name => _librarygenre.Name;

    public GenreLite Parent => _genrelite.Parent;

    public int Level => _librarygenre.Level;

    public bool IsToplevel => _librarygenre.IsToplevel;

    public bool IsDefaultGenre => _librarygenre.IsDefaultGenre;

    public int SubgenreCount => _librarygenre.SubgenreCount;

    /// <summary>
    /// Always has a value here, although the interface type is nullable.
    /// </summary>
    public int? AlbumCount => _albumcount;

    public int? MainPerformerCount => _mainperformercount;

    public bool IsAvailable => _genrelite.IsAvailable;

    public DataList<TagLite> Tags => _genrelite.Tags;

    public DataList<AlbumLite> SampleAlbums => _samplealbums;

    public DataList<PerformerLite> SamplePerformers => _sampleperformers;

    public Image Image => _image;

    internal void OnChanged()
    {
        FireEvent(ChangedEvent, h => h(this));
    }

    public event Action<GenreLite> Changed
    {
        add => AddHandler(ChangedEvent, value);
        remove => RemoveHandler(ChangedEvent, value);
    }

#pragma clang diagnostic pop
}
