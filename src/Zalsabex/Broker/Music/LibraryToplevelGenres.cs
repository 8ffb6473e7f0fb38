/*
 * Keeps the browser list of top-level genres that are referenced or marked default, for one set of
 * GetGenreParameters. The constructor builds the list, OnDirty marks it stale, and EndMutation
 * rebuilds it when stale. LibraryBrowserGenre wrappers are cached per genre and reused across
 * rebuilds. After Destroy, OnDirty(genre) and EndMutation do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;

namespace Zalsabex.Broker.Music;

#pragma clang diagnostic push
#pragma ide diagnostic ignored "OCUnusedGlobalDeclarationInspection"

public class LibraryToplevelGenres : SharedObject<LibraryToplevelGenres, MediaThread>, ToplevelGenres, IConnectionScopedShared
{
    private readonly Library               _library;
    private readonly GetGenreParameters _params;

    private             bool    _isdisposed;
    private             bool    _dirty;
    private             DataList<BrowserGenre>  _genres;
    /// <summary>
    /// Filled by GetOrCreateBrowserGenre and kept across rebuilds, so each genre keeps the same
    /// wrapper object.
    /// </summary>
    private readonly Dictionary<LibraryGenre, LibraryBrowserGenre> _browsergenres = new();

    public LibraryToplevelGenres(Library library, GetGenreParameters p)
    {
        _params  = p;
        _library = library;

        Compute();
    }

    protected override LibraryToplevelGenres Copy()
    {
        return (LibraryToplevelGenres) MemberwiseClone();
    }

    public DataList<BrowserGenre> Genres => _genres;

    public void Destroy()
    {
        _isdisposed = true;
    }

    public void ReleaseAllForOwner(object owner)
    {
        Destroy();
    }

    internal void OnDirty()
    {
        _dirty = true;
    }

    /// <summary>
    /// Only a change to a top-level genre marks the list stale; the parameterless overload marks it
    /// unconditionally.
    /// </summary>
    internal void OnDirty(LibraryGenre genre)
    {
        if (_isdisposed)
        {
            return;
        }

        if (genre.IsToplevel)
        {
            _dirty = true;
        }
    }

    /// <summary>
    /// Default genres are listed even without references.
    /// </summary>
    private void Compute()
    {
        var enumerable = _library.AllGenres
                                 .Where(x => x.IsToplevel && (x.HasReferences || x.IsDefaultGenre));
        _genres = LibraryGenreUtils.ComputeBrowserGenreList(_library, _params, enumerable, GetOrCreateBrowserGenre);
    }

    private LibraryBrowserGenre GetOrCreateBrowserGenre(LibraryGenre genre)
    {
        if (_browsergenres.TryGetValue(genre, out var result))
        {
            return result;
        }
        return _browsergenres[genre] = new LibraryBrowserGenre(_library, _params, genre);
    }

    /// <summary>
    /// Rebuilding waits until here, so several OnDirty calls during one mutation lead to a single
    /// Compute.
    /// </summary>
    internal void EndMutation()
    {
        if (_isdisposed)
        {
            return;
        }

        if (_dirty)
        {
            WriteBarrier();
            _dirty = false;
            Compute();
        }
    }

#pragma clang diagnostic pop
}
