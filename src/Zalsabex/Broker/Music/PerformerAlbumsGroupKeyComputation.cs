/*
 * Sorts one performer's albums into named groups, using role scores on the performer to decide
 * which groups exist. The constructor switches groups off by setting their keys to null.
 * GetGroupKey memoizes per album, and GetGroupKeyUncached decides in a fixed priority order:
 * main-performer status, then performing credits, then notable production credits, then composer
 * credits. A null result means the album is placed in no group. Entries are never removed from the
 * cache, so each album keeps the key computed on its first lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;
using Zalsabex.Metadata.Credits;
using CreditType = Zalsabex.Broker.Api.CreditType;

namespace Zalsabex.Broker.Music;

public class PerformerAlbumsGroupKeyComputation
{
    /// <summary>
    /// The performer every credit, main-performer list and work composer is compared against.
    /// </summary>
    readonly LibraryPerformer _performer;
    /// <summary>
    /// Memo of computed keys per album; a null key is stored too, so TryGetValue also returns true
    /// for albums that map to no group.
    /// </summary>
    readonly Dictionary<LibraryAlbum, string> _groupkey_cache = new Dictionary<LibraryAlbum, string>();



    /// <summary>
    /// Each key starts as its group name. The constructor nulls a key to turn its group off, and
    /// GetGroupKeyUncached then returns null wherever that group would have been chosen.
    /// </summary>
    private string _composer_albums_key = "ComposerAlbums";
    private string _bootlegs_key = "Bootlegs";
    private string _main_albums_key = "MainAlbums";
    private string _other_albums_key = "OtherAlbums";
    private string _appearance_albums_key = "AppearanceAlbums";
    private string _compilations_key = "Compilations";
    private string _deemphasized_main_albums_key = "DeemphasizedMainAlbums";
    private string _production_albums_key = "ProductionAlbums";



    public PerformerAlbumsGroupKeyComputation(LibraryPerformer performer, bool libraryonlymode)
    {
        _performer = performer;

        // Largest of four role scores, with a missing score counted as 0. For example,
        // Ensembleness 0.1, Conductorness null, Performerness 0.15 and AlbumArtistness 0.05 give
        // 0.15, which is below the 0.2 checked next.
        var maxterm = new[] {
          _performer.Ensembleness.GetValueOrDefault(),
          _performer.Conductorness.GetValueOrDefault(),
          _performer.Performerness.GetValueOrDefault(),
          _performer.AlbumArtistness.GetValueOrDefault() }.Max();



        var isclassical = _performer.IsClassicalComposer;

        var isancient = _performer.DeathDate.HasValue && _performer.DeathDate.Year < 1877;

        if (isclassical)
        {
            // Every key except the composer key is nulled, so albums can only land in the composer
            // group through composer credits.
            if (isancient || maxterm < 0.2)
            {
                _main_albums_key = null;
                _bootlegs_key = null;
                _other_albums_key = null;
                _appearance_albums_key = null;
                _compilations_key = null;
                _deemphasized_main_albums_key = null;
                _production_albums_key = null;
            }
        }
        if (!isclassical)
        {
            // For non-classical performers the composer group needs both Composerness of at least
            // 0.5 and a genre named Jazz, Classical or Vocal; failing either check disables it.
            if (_performer.Composerness.GetValueOrDefault() < 0.5)
            {
                _composer_albums_key = null;
            }
        }
        if (!isclassical)
        {
            if (!_performer.Genres.Any(x => x.Name == "Jazz" || x.Name == "Classical" || x.Name == "Vocal"))
            {
                _composer_albums_key = null;
            }
        }


        // Outside library-only mode, a performer who keeps a composer group but has
        // AlbumArtistness below 0.01 loses the main, bootleg and other groups. Albums listing them
        // as main performer then fall through to the credit checks.
        if (!libraryonlymode)
        {
            if (_composer_albums_key != null)
            {
                if (_performer.AlbumArtistness.GetValueOrDefault() < 0.01)
                {
                    _main_albums_key = null;
                    _bootlegs_key = null;
                    _other_albums_key = null;
                }
            }
        }


        // Applies whatever other settings were made above, so a Producerness below 0.2 always
        // disables the production group.
        if (_performer.Producerness.GetValueOrDefault() < 0.2)
        {
            _production_albums_key = null;
        }
    }





    /// <summary>
    /// Returns the cached key when present; otherwise it computes the key once and stores it, even
    /// when the key is null.
    /// </summary>
    public string GetGroupKey(LibraryAlbum album)
    {
        string ret;
        var got = _groupkey_cache.TryGetValue(album, out ret);
        if (got)
            return ret;

        ret = GetGroupKeyUncached(album);
        _groupkey_cache[album] = ret;
        return ret;
    }





    private string GetGroupKeyUncached(LibraryAlbum album)
    {
        {
            var main = album.MainPerformers;
            // When the main group is enabled, a main performer is decided here without looking at
            // credits. Types in MainAlbumTypes go to bootlegs or main, and any other type goes to
            // other. With the main key null, control continues to the credit checks.
            if (main.Contains(_performer))
            {
                if (_main_albums_key != null)
                {
                    if (MainAlbumTypes.Contains(album.Type))
                    {
                        if (album.IsBootleg)
                        {
                            return _bootlegs_key;
                        }
                        return _main_albums_key;
                    }
                    else
                    {

                        return _other_albums_key;
                    }
                }
            }
        }


        // Presence scan that stops at the first match: album credits first, then each track's
        // credits and the composers of its performed work. Uncredited albums skip every role pass
        // and get null.
        var credited = false;
        foreach (var credit in album.Credits)
        {
            if (credit.Performer == _performer)
            {
                credited = true;
                break;
            }
        }
        if (!credited)
        {
            foreach (var track in album.Tracks)
            {
                foreach (var credit in track.Credits)
                {
                    if (credit.Performer == _performer)
                    {
                        credited = true;
                        break;
                    }
                }
                if (credited)
                    break;

                if (track.Performance != null)
                {
                    foreach (var perf in track.Performance.Work.Composers)
                    {
                        if (perf == _performer)
                        {
                            credited = true;
                            break;
                        }
                    }
                }
                if (credited)
                    break;
            }
        }

        if (credited)
        {
            // The performer's first album-level credit of a performing type decides the group.
            // Credits of other types are passed over. All four types lead to the same result:
            // compilations for various-artists albums, appearance otherwise.
            foreach (var credit in album.Credits)
            {
                if (credit.Performer == _performer)
                {
                    if (credit.Type == CreditType.Ensemble)
                    {
                        return album.IsVariousArtists ? _compilations_key : _appearance_albums_key;
                    }
                    if (credit.Type == CreditType.Conductor)
                    {
                        return album.IsVariousArtists ? _compilations_key : _appearance_albums_key;
                    }
                    if (credit.Type == CreditType.Performer)
                    {
                        return album.IsVariousArtists ? _compilations_key : _appearance_albums_key;
                    }
                    if (credit.Type == CreditType.MainPerformer)
                    {
                        return album.IsVariousArtists ? _compilations_key : _appearance_albums_key;
                    }
                }
            }
            // Track credits are consulted only when no album-level credit matched.
            foreach (var track in album.Tracks)
            {
                foreach (var credit in track.Credits)
                {
                    if (credit.Performer == _performer)
                    {
                        if (credit.Type == CreditType.Ensemble)
                        {
                            return album.IsVariousArtists ? _compilations_key : _appearance_albums_key;
                        }
                        if (credit.Type == CreditType.Conductor)
                        {
                            return album.IsVariousArtists ? _compilations_key : _appearance_albums_key;
                        }
                        if (credit.Type == CreditType.Performer)
                        {
                            return album.IsVariousArtists ? _compilations_key : _appearance_albums_key;
                        }
                        if (credit.Type == CreditType.MainPerformer)
                        {
                            return album.IsVariousArtists ? _compilations_key : _appearance_albums_key;
                        }
                    }
                }
            }

            // Reached only when no performing credit exists. The credit must be of production type
            // and have a role that CreditUtil treats as notable.
            foreach (var credit in album.Credits)
            {
                if (credit.Performer == _performer)
                {
                    if (credit.Type == CreditType.Production && CreditUtil.IsNotableProductionRole(credit.Role.Name))
                    {
                        return _production_albums_key;
                    }
                }
            }
            foreach (var track in album.Tracks)
            {
                foreach (var credit in track.Credits)
                {
                    if (credit.Performer == _performer)
                    {
                        if (credit.Type == CreditType.Production && CreditUtil.IsNotableProductionRole(credit.Role.Name))
                        {
                            return _production_albums_key;
                        }
                    }
                }
            }

            // Composer credits come last. At track level they include being a composer of the
            // track's performed work.
            foreach (var credit in album.Credits)
            {
                if (credit.Performer == _performer)
                {
                    if (credit.Type == CreditType.Composer)
                    {
                        return _composer_albums_key;
                    }
                }
            }
            foreach (var track in album.Tracks)
            {
                foreach (var credit in track.Credits)
                {
                    if (credit.Performer == _performer)
                    {
                        if (credit.Type == CreditType.Composer)
                        {
                            return _composer_albums_key;
                        }
                    }
                }

                if (track.Performance != null)
                {
                    foreach (var perf in track.Performance.Work.Composers)
                    {
                        if (perf == _performer)
                        {
                            return _composer_albums_key;
                        }
                    }
                }
            }
        }


        // Credited albums land here when no pass matches, for example a production credit whose
        // role is not notable.
        return null;
    }

    /// <summary>
    /// Album types that count as main releases for a main performer.
    /// </summary>
    private static readonly AlbumType[] MainAlbumTypes = new AlbumType[] { AlbumType.Main, AlbumType.Live, AlbumType.ExtendedPlay, AlbumType.Single };
}
