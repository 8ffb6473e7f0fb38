/*
 * Decides whether a library track matches one track query. The constructor turns the criteria's
 * ids, names, day counts and text filters into library objects, compiled regexes and absolute
 * cut-off times. It also settles two shortcuts: a force-empty flag when no track can match, and a
 * passthrough flag when no criterion is active. Accepts applies those shortcuts and otherwise
 * calls _AcceptsFiltered, which runs album-level checks first, with a per-album verdict cache, and
 * then track-level checks, stopping at the first failure. The cache is the only state that changes
 * between calls, and its entries stay until NotifyEndUpdates clears them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using Zalsabex.Audio;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.BitsManagement;

namespace Zalsabex.Broker.Music;

/// <summary>
/// One instance serves one criteria object for its whole life. Everything built in the constructor
/// is then only read, except _album_cache, which Accepts fills as tracks pass through.
/// </summary>
internal class LibraryTrackMatcher
{
    /// <summary>
    /// Drops every cached album verdict, so the next Accepts call for any album reruns the album
    /// checks against that album's current data.
    /// </summary>
    public void NotifyEndUpdates()
    {
        _album_cache.Clear();
    }

    /// <summary>
    /// The order of steps matters here: _passthrough is computed last because _ComputeUnfiltered
    /// reads the arrays, regexes and date fields filled in above it. If requirerefs is left at its
    /// default of true, Accepts rejects any track without references before looking at any
    /// criterion.
    /// </summary>
    public LibraryTrackMatcher(Library library, System.Sooid profileid, TrackQueryCriteria criteria, SortEnv env, bool requirerefs = true)
    {
        _album_cache = new Dictionary<long, bool>();
        _criteria = criteria;
        _requirerefs = requirerefs;
        // This Guid is the profile key used for per-profile flags such as favorite and banned, for
        // play counts and last plays, and for the most-played index.
        _profileidguid = Broker.Extensions.ToProfileGuid(profileid);
        _library = library;
        _env = env;

        // A query that asks for missing items cannot be met by a library track here, so the
        // matcher is set to reject every track up front.
        if (criteria.RequiresMissingItems)
        {
            _forceempty = true;
        }

        // Each text filter is compiled to a key regex only when its string is non-empty. A null
        // regex field is how _ComputeUnfiltered and _AcceptsFiltered tell that a filter is
        // switched off.
        if (!string.IsNullOrEmpty(_criteria.TextFilter))
        {
            _keytextfilter = TextFilterHelper.GenerateKeyTextFilter(_criteria.TextFilter, true);
        }

        if (!string.IsNullOrEmpty(_criteria.TrackTitleTextFilter))
        {
            _keytextfilter_tracktitle = TextFilterHelper.GenerateKeyTextFilter(_criteria.TrackTitleTextFilter, true);
        }

        if (!string.IsNullOrEmpty(_criteria.AlbumTitleTextFilter))
        {
            _keytextfilter_albumtitle = TextFilterHelper.GenerateKeyTextFilter(_criteria.AlbumTitleTextFilter, true);
        }

        if (!string.IsNullOrEmpty(_criteria.AlbumPerformedByTextFilter))
        {
            _keytextfilter_albumperformedby = TextFilterHelper.GenerateKeyTextFilter(_criteria.AlbumPerformedByTextFilter, true);
        }

        if (!string.IsNullOrEmpty(_criteria.TrackMainPerformerTextFilter))
        {
            _keytextfilter_trackmainperformer = TextFilterHelper.GenerateKeyTextFilter(_criteria.TrackMainPerformerTextFilter, true);
        }

        if (!string.IsNullOrEmpty(_criteria.TrackComposerTextFilter))
        {
            _keytextfilter_trackcomposer = TextFilterHelper.GenerateKeyTextFilter(_criteria.TrackComposerTextFilter, true);
        }

        // The path filter stays a sort-key string rather than a regex, because it is later
        // compared with ExactMatchKeyTextFilter against the track's path sort key instead of being
        // pattern-matched.
        if (!string.IsNullOrEmpty(_criteria.PathTextFilter))
        {
            _keytextfilter_path = Zalsabex.KeyNameHelper.DefaultSortKey(_criteria.PathTextFilter, true);
        }

        // Ids that the library cannot resolve are dropped. Losing an id from a require list would
        // quietly widen the query, so a count mismatch forces an empty result. For example, three
        // required ids with one unknown resolve to two performers; 2 != 3, so nothing matches.
        // Unknown ids in exclude lists are simply left out.
        _requiremainperformers = criteria.RequireMainPerformers.Select(x => library.GetPerformerById(x.PerformerId)).Where(x => x != null).ToArray();
        _excludemainperformers = criteria.ExcludeMainPerformers.Select(x => library.GetPerformerById(x.PerformerId)).Where(x => x != null).ToArray();
        if (_requiremainperformers.Length != criteria.RequireMainPerformers.Count)
        {
            _forceempty = true;
        }

        // The same resolve-and-compare rule as for main performers applies to the track-level
        // performer, composer, conductor and production credits below.
        _requireperformers = criteria.RequirePerformers.Select(x => library.GetPerformerById(x.PerformerId)).Where(x => x != null).ToArray();
        _excludeperformers = criteria.ExcludePerformers.Select(x => library.GetPerformerById(x.PerformerId)).Where(x => x != null).ToArray();
        if (_requireperformers.Length != criteria.RequirePerformers.Count)
        {
            _forceempty = true;
        }

        _requirecomposers = criteria.RequireComposers.Select(x => library.GetPerformerById(x.PerformerId)).Where(x => x != null).ToArray();
        _excludecomposers = criteria.ExcludeComposers.Select(x => library.GetPerformerById(x.PerformerId)).Where(x => x != null).ToArray();
        if (_requirecomposers.Length != criteria.RequireComposers.Count)
        {
            _forceempty = true;
        }

        _requireconductors = criteria.RequireConductors.Select(x => library.GetPerformerById(x.PerformerId)).Where(x => x != null).ToArray();
        _excludeconductors = criteria.ExcludeConductors.Select(x => library.GetPerformerById(x.PerformerId)).Where(x => x != null).ToArray();
        if (_requireconductors.Length != criteria.RequireConductors.Count)
        {
            _forceempty = true;
        }

        _requireproduction = criteria.RequireProduction.Select(x => library.GetPerformerById(x.PerformerId)).Where(x => x != null).ToArray();
        _excludeproduction = criteria.ExcludeProduction.Select(x => library.GetPerformerById(x.PerformerId)).Where(x => x != null).ToArray();
        if (_requireproduction.Length != criteria.RequireProduction.Count)
        {
            _forceempty = true;
        }

        _requiretags = library.GetTags(criteria.RequireTags).ToArray();
        _excludetags = library.GetTags(criteria.ExcludeTags).ToArray();

        // Locations are kept as LocationId Guids, the key that _AcceptsFiltered compares with
        // track.StorageBackendId. A required location that does not resolve forces an empty
        // result, just as for performers.
        _requirelocations = criteria.RequireLocations.Select(x => library.GetLocation(x.LocationId)).Where(x => x != null).Select(x => x.LocationId).ToArray();
        _excludelocations = criteria.ExcludeLocations.Select(x => library.GetLocation(x.LocationId)).Where(x => x != null).Select(x => x.LocationId).ToArray();
        if (_requirelocations.Length != criteria.RequireLocations.Count)
        {
            _forceempty = true;
        }

        // Labels for which GetLabel returns null are dropped with no count check, so an unknown
        // label never forces an empty result.
        _requirelabels = _criteria.RequireLabels.Select(label => library.GetLabel(label)).Where(x => x != null).ToArray();
        _excludelabels = _criteria.ExcludeLabels.Select(label => library.GetLabel(label)).Where(x => x != null).ToArray();

        // Genre names are taken from both the genre objects and the plain name list. Distinct
        // removes a name given in both before the single GetGenres lookup.
        _requiregenres = library.GetGenres(criteria.RequireGenreObjects.Select(x => x.Name).Concat(criteria.RequireGenres).Distinct());
        _excludegenres = library.GetGenres(criteria.ExcludeGenreObjects.Select(x => x.Name).Concat(criteria.ExcludeGenres).Distinct());

        // An absent bound leaves its nullable field without a value. _ComputeUnfiltered and the
        // range checks rely on that to tell a set bound from an unset one.
        if (_criteria.MaxDate != null)
        {
            _maxdate = _criteria.MaxDate.ToNullDateValue();
        }
        if (_criteria.MinDate != null)
        {
            _mindate = _criteria.MinDate.ToNullDateValue();
        }
        if (_criteria.MaxImportDate != null)
        {
            _maximportdate = _criteria.MaxImportDate.ToDateTime();
        }
        if (_criteria.MinImportDate != null)
        {
            _minimportdate = _criteria.MinImportDate.ToDateTime();
        }

        // Relative day windows become absolute cut-off times once per matcher, so every track
        // checked by this instance is compared against the same instant, however long the scan
        // takes.
        if (_criteria.RequirePlayedInLastNDays.HasValue)
        {
            _playedsince = _MakeSinceDate(_criteria.RequirePlayedInLastNDays.Value);
        }

        if (_criteria.ExcludePlayedInLastNDays.HasValue)
        {
            _notplayedsince = _MakeSinceDate(_criteria.ExcludePlayedInLastNDays.Value);
        }

        if (_criteria.RequireImportedInLastNDays.HasValue)
        {
            _importedsince = _MakeSinceDate(_criteria.RequireImportedInLastNDays.Value);
        }

        if (_criteria.ExcludeImportedInLastNDays.HasValue)
        {
            _notimportedsince = _MakeSinceDate(_criteria.ExcludeImportedInLastNDays.Value);
        }

        // This is later compared with track.ClumpingDirectory by plain string equality, so only
        // tracks in exactly this directory pass, not tracks in its subdirectories.
        if (_criteria.RequireInDirectory != null)
        {
            _directory = _criteria.RequireInDirectory;
        }

        // Migration bit. Implementation routed through BITS so it's easy
        // to switch easily between the previous version and the new one.
        _passthrough = !Bits.Get("zalsabex.broker.core.rrd1354_legacy").GetBool() && _ComputeUnfiltered();
        // This is trace output only. It records whether the passthrough shortcut is active for
        // this matcher.
        if (QueryManager.Trace)
        {
            Log.WriteInfo($"[matcher] LibraryTrackFocusQuery passthrough={_passthrough}");
        }
    }

    private NullDateValue _MakeSinceNullDate(int ndays)
    {
        return new NullDateValue(_MakeSinceDate(ndays));
    }

    /// <summary>
    /// Gives the cut-off for a window of ndays days back from the current local time. For example,
    /// ndays = 7 gives now minus seven 24-hour periods, and ndays = 0 gives now.
    /// </summary>
    private DateTime _MakeSinceDate(int ndays)
    {
        return DateTime.Now - TimeSpan.FromDays(ndays);
    }

    /// <summary>
    /// The checks run cheapest first: the force-empty flag, then the reference requirement, then
    /// either the passthrough shortcut or the full filter. use_cache only matters in the full
    /// filter, where it lets an album's verdict be reused for its other tracks.
    /// </summary>
    public bool Accepts(LibraryTrack track, bool use_cache)
    {
        if (_forceempty)
        {
            return false;
        }

        if (_requirerefs && !track.HasReferences)
        {
            return false;
        }

        // In passthrough no criterion is active, so visibility is the only thing left to decide. A
        // hidden track passes only when IncludeHidden is set.
        if (_passthrough)
        {
            return _criteria.IncludeHidden || !track.IsHidden;
        }
        
        return _AcceptsFiltered(track, use_cache);
    }

    // Some common-case boolean/range/most-played checks that must stay cheap.
    // When there is literally nothing to filter on, bypass them all and hit
    // right here.
    private bool _ComputeUnfiltered()
    {
        // Returns true only when every listed criterion is off: each resolved array is empty, each
        // regex and the path key are null, each optional bound has no value and each require or
        // exclude flag is false. IncludeHidden is not in the list because the passthrough branch
        // in Accepts applies it itself. A criterion checked in _AcceptsFiltered but missing from
        // this list would be ignored whenever passthrough is on.
        if (_criteria.RequireIsBannedAlbum ||
            _criteria.ExcludeIsBannedAlbum ||
            _criteria.RequireRatings.Count > 0 ||
            _criteria.ExcludeRatings.Count > 0 ||
            _requiremainperformers.Length > 0 ||
            _excludemainperformers.Length > 0 ||
            _requiregenres.Length > 0 ||
            _excludegenres.Length > 0 ||
            _requirelabels.Length > 0 ||
            _excludelabels.Length > 0 ||
            _mindate.HasValue ||
            _maxdate.HasValue ||
            _keytextfilter_albumtitle != null ||
            _keytextfilter_albumperformedby != null ||
            _criteria.RequireHidden ||
            _criteria.RequireIsPick ||
            _criteria.ExcludeIsPick ||
            _criteria.RequireIsLive ||
            _criteria.ExcludeIsLive ||
            _criteria.RequireHasLyrics ||
            _criteria.ExcludeHasLyrics ||
            _criteria.RequireIsFavorite ||
            _criteria.ExcludeIsFavorite ||
            _criteria.RequireIsBanned ||
            _criteria.ExcludeIsBanned ||
            _requiretags.Length > 0 ||
            _excludetags.Length > 0 ||
            _requirelocations.Length > 0 ||
            _excludelocations.Length > 0 ||
            _requireperformers.Length > 0 ||
            _excludeperformers.Length > 0 ||
            _requireproduction.Length > 0 ||
            _excludeproduction.Length > 0 ||
            _requirecomposers.Length > 0 ||
            _excludecomposers.Length > 0 ||
            _requireconductors.Length > 0 ||
            _excludeconductors.Length > 0 ||
            _minimportdate.HasValue ||
            _maximportdate.HasValue ||
            _importedsince.HasValue ||
            _notimportedsince.HasValue ||
            _playedsince.HasValue ||
            _notplayedsince.HasValue ||
            _criteria.RequireInTheMostPlayedN.HasValue ||
            _criteria.ExcludeInTheMostPlayedN.HasValue ||
            _keytextfilter != null ||
            _keytextfilter_tracktitle != null ||
            _keytextfilter_path != null ||
            _keytextfilter_trackmainperformer != null ||
            _keytextfilter_trackcomposer != null ||
            _criteria.RequireIsLocal ||
            _criteria.ExcludeIsLocal ||
            _criteria.RequireIsExportSupported ||
            _criteria.ExcludeIsExportSupported ||
            _criteria.RequireIsDownloadSupported ||
            _criteria.ExcludeIsDownloadSupported ||
            _criteria.RequireIsAvailable ||
            _criteria.ExcludeIsAvailable ||
            _criteria.RequireIsMQA ||
            _criteria.ExcludeIsMQA ||
            _criteria.RequireIsLossless ||
            _criteria.ExcludeIsLossless ||
            _criteria.RequireIsLossy ||
            _criteria.ExcludeIsLossy ||
            _criteria.RequireIsTidal ||
            _criteria.ExcludeIsTidal ||
            _criteria.RequireIsQobuz ||
            _criteria.ExcludeIsQobuz ||
            _criteria.RequireSampleRates.Count > 0 ||
            _criteria.ExcludeSampleRates.Count > 0 ||
            _criteria.MinLossyBitRate != null ||
            _criteria.MaxLossyBitRate != null ||
            _criteria.MinLoudnessRange != null ||
            _criteria.MaxLoudnessRange != null ||
            _criteria.RequireBitsPerSample.Count > 0 ||
            _criteria.ExcludeBitsPerSample.Count > 0 ||
            _criteria.RequireChannelLayout.Count > 0 ||
            _criteria.ExcludeChannelLayout.Count > 0 ||
            _criteria.RequireFileFormats.Count > 0 ||
            _criteria.ExcludeFileFormats.Count > 0 ||
            _criteria.MinPlayCount != null ||
            _criteria.MaxPlayCount != null ||
            _directory != null ||
            _criteria.RequireIsCorrupt ||
            _criteria.ExcludeIsCorrupt ||
            _criteria.RequireIsIdentified ||
            _criteria.ExcludeIsIdentified)
        {
            return false;
        }
        
        return true;
    }

    /// <summary>
    /// Works in two phases. Album-level criteria come first, and their verdict can be cached per
    /// AlbumId. Track-level criteria follow and are evaluated for every track. Each check returns
    /// false at the first failure, so a later check never runs for a track that an earlier check
    /// has already rejected.
    /// </summary>
    private bool _AcceptsFiltered(LibraryTrack track, bool use_cache)
    {
        // Starts as true. With caching on and a cached true verdict, the album block below is then
        // skipped and the track goes straight to the track-level checks.
        var cache_matched = true;
        if (use_cache)
        {
            // Rather than checking all the variations of album criteria for everytrack, cache our results, if a different track for the same album (or from the same album as two of our tracks) comes through then we can skip past all the checks. A perfect for a huge long checklist
            if (_album_cache.TryGetValue(track.Album.AlbumId, out cache_matched) == true)
            {
                // A cached false rejects the track at once. A cached true falls through, and the
                // condition just below finds the same entry and skips every album check.
                if (cache_matched == false)
                {
                    return false;
                }
                // We cache the tracks we've checked, if the track matches the cached result, then skip the rest of the album criteria checking, it's definitely true.
            }
        }

        // Runs the album checks when caching is off or the album has no verdict yet. Verdicts are
        // written to _album_cache even when use_cache is false, so a later call with caching on
        // can reuse them.
        if (use_cache == false || _album_cache.TryGetValue(track.Album.AlbumId, out cache_matched) == false)
        {
            cache_matched = true;
            // Each active album group writes its outcome to the cache before it can return. A
            // failing album is therefore stored as false, and an album that passes every active
            // group ends up stored as true. When no album criterion is active, nothing is stored
            // for the album.
            if (_criteria.RequireIsBannedAlbum || _criteria.ExcludeIsBannedAlbum )
            {
                if (_criteria.RequireIsBannedAlbum && track.Album.GetIsBanned(_profileidguid) == false)
                {
                    cache_matched = false;
                }
                if (_criteria.ExcludeIsBannedAlbum && track.Album.GetIsBanned(_profileidguid) == true)
                {
                    cache_matched = false;
                }

                _album_cache[track.Album.AlbumId] = cache_matched;
                if (cache_matched == false)
                {
                    return false;
                }

            }

            if (_criteria.RequireRatings.Count > 0 || _criteria.ExcludeRatings.Count > 0)
            {
                // Ratings are tested by membership of the album's Rating. An album whose rating
                // appears in both lists fails on the exclude test.
                if (_criteria.RequireRatings.Count > 0 && _criteria.RequireRatings.Contains(track.Album.Rating) == false)
                {
                    cache_matched = false;
                }
                if (_criteria.ExcludeRatings.Count > 0 && _criteria.ExcludeRatings.Contains(track.Album.Rating) == true)
                {
                    cache_matched = false;
                }

                _album_cache[track.Album.AlbumId] = cache_matched;
                if (cache_matched == false)
                {
                    return false;
                }

            }

            if (_requiremainperformers.Length != 0 || _excludemainperformers.Length != 0)
            {
                // In And mode every listed main performer must be on the album, while any other
                // mode needs just one of them. In both modes the album is rejected if any excluded
                // performer is on it.
                if (_criteria.MainPerformersMode == CriteriaMode.And)
                {
                    if (_requiremainperformers.Length != 0 && !_requiremainperformers.All(x => track.Album.MainPerformers.Contains(x)))
                    {
                        cache_matched = false;
                    }
                    if (_excludemainperformers.Length != 0 && _Intersects(_excludemainperformers, track.Album.MainPerformers))
                    {
                        cache_matched = false;
                    }
                }
                else
                {
                    if (_requiremainperformers.Length != 0 && !_Intersects(_requiremainperformers, track.Album.MainPerformers))
                    {
                        cache_matched = false;
                    }
                    if (_excludemainperformers.Length != 0 && _Intersects(_excludemainperformers, track.Album.MainPerformers))
                    {
                        cache_matched = false;
                    }
                }

                _album_cache[track.Album.AlbumId] = cache_matched;
                if (cache_matched == false)
                {
                    return false;
                }

            }

            if (_requiregenres.Length != 0 || _excludegenres.Length != 0)
            {
                if (_criteria.GenresMode == CriteriaMode.And)
                {
                    // Required and excluded genres are looked up in the album's genres after
                    // WithAncestry has been applied, not only in the album's own genre list. Modes
                    // work as for performers: And needs all required genres, any other mode needs
                    // one.
                    if (_requiregenres.Length != 0 && !_requiregenres.All(x => track.Album.Genres.WithAncestry().Contains(x)))
                    {
                        cache_matched = false;
                    }
                    if (_excludegenres.Length != 0 && _excludegenres.Any(x => track.Album.Genres.WithAncestry().Contains(x)))
                    {
                        cache_matched = false;
                    }
                }
                else
                {
                    if (_requiregenres.Length != 0 && !_requiregenres.Any(x => track.Album.Genres.WithAncestry().Contains(x)))
                    {
                        cache_matched = false;
                    }
                    if (_excludegenres.Length != 0 && _excludegenres.Any(x => track.Album.Genres.WithAncestry().Contains(x)))
                    {
                        cache_matched = false;
                    }
                }

                _album_cache[track.Album.AlbumId] = cache_matched;
                if (cache_matched == false)
                {
                    return false;
                }

            }

            if (_requirelabels.Length != 0 || _excludelabels.Length != 0)
            {
                if (_criteria.LabelsMode == CriteriaMode.And)
                {
                    // Labels use the same rule as genres, tested with Contains on the album's
                    // label collection.
                    if (_requirelabels.Length != 0 && !_requirelabels.All(x => track.Album.Labels.Contains(x)))
                    {
                        cache_matched = false;
                    }
                    if (_excludelabels.Length != 0 && _excludelabels.Any(x => track.Album.Labels.Contains(x)))
                    {
                        cache_matched = false;
                    }
                }
                else
                {
                    if (_requirelabels.Length != 0 && !_requirelabels.Any(x => track.Album.Labels.Contains(x)))
                    {
                        cache_matched = false;
                    }
                    if (_excludelabels.Length != 0 && _excludelabels.Any(x => track.Album.Labels.Contains(x)))
                    {
                        cache_matched = false;
                    }
                }

                _album_cache[track.Album.AlbumId] = cache_matched;
                if (cache_matched == false)
                {
                    return false;
                }

            }

            if (_mindate.HasValue || _maxdate.HasValue)
            {
                // An album with no date under the chosen date preference fails the range, and both
                // bounds are inclusive. For example, with only a min date set, an undated album
                // gets flag = false, and with InvertDateRange on it becomes true and passes.
                var state = track.Album.GetDate(_criteria.Ordering.AlbumDatePreference);
                var flag = state.HasValue && (_mindate.HasValue == false || track.Album.GetDate(_criteria.Ordering.AlbumDatePreference) >= _mindate) && (_maxdate.HasValue == false || track.Album.GetDate(_criteria.Ordering.AlbumDatePreference) <= _maxdate);
                if (_criteria.InvertDateRange)
                {
                    flag = !flag;
                }
                // cache_matched takes the range result directly. This replaces the true left by
                // the earlier album groups, which is correct because any earlier failure would
                // already have returned.
                cache_matched = flag;
                _album_cache[track.Album.AlbumId] = cache_matched;
                if (cache_matched == false)
                {
                    return false;
                }

            }

            if (_keytextfilter_albumtitle != null)
            {
                // The album title filter is matched against the album's filter key as built for
                // this sort environment, with the fast key matcher.
                if (LibraryUtils.MatchKeyTextFilterFast(_keytextfilter_albumtitle, track.Album.GetFilterKey(_env)) == false)
                {
                    cache_matched = false;
                }
                _album_cache[track.Album.AlbumId] = cache_matched;
                if (cache_matched == false)
                {
                    return false;
                }

            }

            if (_keytextfilter_albumperformedby != null)
            {
                // The performed-by filter works like the title filter but uses the album's
                // performed-by filter key.
                if (LibraryUtils.MatchKeyTextFilterFast(_keytextfilter_albumperformedby, track.Album.GetPerformedByFilterKey(_env)) == false)
                {
                    cache_matched = false;
                }
                _album_cache[track.Album.AlbumId] = cache_matched;
                if (cache_matched == false)
                {
                    return false;
                }

            }
        }

        // IncludeHidden admits hidden tracks alongside visible ones. RequireHidden keeps only
        // hidden tracks. With RequireHidden alone, hidden tracks are still admitted by the check
        // just below.
        var include_hidden = _criteria.IncludeHidden || _criteria.RequireHidden;
        if (!include_hidden && track.IsHidden)
        {
            return false;
        }
        if (_criteria.RequireHidden && !track.IsHidden)
        {
            return false;
        }

        if (_criteria.RequireIsPick && !track.IsPick)
        {
            return false;
        }
        if (_criteria.ExcludeIsPick && track.IsPick)
        {
            return false;
        }

        if (_criteria.RequireIsLive && !track.IsLive)
        {
            return false;
        }
        if (_criteria.ExcludeIsLive && track.IsLive)
        {
            return false;
        }

        if (_criteria.RequireHasLyrics && !track.HasLyrics)
        {
            return false;
        }
        if (_criteria.ExcludeHasLyrics && track.HasLyrics)
        {
            return false;
        }
        
        // Favorite and banned are per-profile states and are read with the profile Guid computed
        // in the constructor.
        if (_criteria.RequireIsFavorite && !track.GetIsFavorite(_profileidguid))
        {
            return false;
        }
        if (_criteria.ExcludeIsFavorite && track.GetIsFavorite(_profileidguid))
        {
            return false;
        }
        
        if (_criteria.RequireIsBanned && !track.GetIsBanned(_profileidguid))
        {
            return false;
        }
        if (_criteria.ExcludeIsBanned && track.GetIsBanned(_profileidguid))
        {
            return false;
        }
        
        // One accepting tag is enough to satisfy the require list. Any accepting tag in the
        // exclude list rejects the track.
        if (_requiretags.Length > 0 && !_requiretags.Any(x => x.AcceptsTrack(track)))
        {
            return false;
        }
        if (_excludetags.Length > 0 && _excludetags.Any(x => x.AcceptsTrack(track)))
        {
            return false;
        }

        // The track's storage backend id is tested against the resolved LocationId Guids by linear
        // scan.
        if (_requirelocations.Length > 0 && _Contains(_requirelocations, track.StorageBackendId) == false)
        {
            return false;
        }
        if (_excludelocations.Length > 0 && _Contains(_excludelocations, track.StorageBackendId))
        {
            return false;
        }

        // Track-level credits follow the same And-or-any rule as album main performers, but they
        // are fetched per track and never cached. Each credit list is fetched once and shared by
        // its require and exclude tests.
        if (_requireperformers.Length != 0 || _excludeperformers.Length != 0)
        {
            var performers = track.GetPerformers();
            if (_criteria.PerformersMode == CriteriaMode.And)
            {
                if (_requireperformers.Length != 0 && !_requireperformers.All(x => performers.Contains(x)))
                {
                    return false;
                }
                if (_excludeperformers.Length != 0 && _excludeperformers.Any(x => performers.Contains(x)))
                {
                    return false;
                }
            }
            else
            {
                if (_requireperformers.Length != 0 && !_requireperformers.Any(x => performers.Contains(x)))
                {
                    return false;
                }
                if (_excludeperformers.Length != 0 && _excludeperformers.Any(x => performers.Contains(x)))
                {
                    return false;
                }
            }
        }

        if (_requireproduction.Length != 0 || _excludeproduction.Length != 0)
        {
            var production = track.GetProduction();
            if (_criteria.ProductionMode == CriteriaMode.And)
            {
                if (_requireproduction.Length != 0 && !_requireproduction.All(x => production.Contains(x)))
                {
                    return false;
                }
                if (_excludeproduction.Length != 0 && _excludeproduction.Any(x => production.Contains(x)))
                {
                    return false;
                }
            }
            else
            {
                if (_requireproduction.Length != 0 && !_requireproduction.Any(x => production.Contains(x)))
                {
                    return false;
                }
                if (_excludeproduction.Length != 0 && _excludeproduction.Any(x => production.Contains(x)))
                {
                    return false;
                }
            }
        }

        if (_requirecomposers.Length != 0 || _excludecomposers.Length != 0)
        {
            var composers = track.GetComposers();
            if (_criteria.ComposersMode == CriteriaMode.And)
            {
                if (_requirecomposers.Length != 0 && !_requirecomposers.All(x => composers.Contains(x)))
                {
                    return false;
                }
                if (_excludecomposers.Length != 0 && _excludecomposers.Any(x => composers.Contains(x)))
                {
                    return false;
                }
            }
            else
            {
                if (_requirecomposers.Length != 0 && !_requirecomposers.Any(x => composers.Contains(x)))
                {
                    return false;
                }
                if (_excludecomposers.Length != 0 && _excludecomposers.Any(x => composers.Contains(x)))
                {
                    return false;
                }
            }
        }

        if (_requireconductors.Length != 0 || _excludeconductors.Length != 0)
        {
            var conductors = track.GetConductors();
            if (_criteria.ConductorsMode == CriteriaMode.And)
            {
                if (_requireconductors.Length != 0 && !_requireconductors.All(x => conductors.Contains(x)))
                {
                    return false;
                }
                if (_excludeconductors.Length != 0 && _excludeconductors.Any(x => conductors.Contains(x)))
                {
                    return false;
                }
            }
            else
            {
                if (_requireconductors.Length != 0 && !_requireconductors.Any(x => conductors.Contains(x)))
                {
                    return false;
                }
                if (_excludeconductors.Length != 0 && _excludeconductors.Any(x => conductors.Contains(x)))
                {
                    return false;
                }
            }
        }

        if (_minimportdate.HasValue || _maximportdate.HasValue)
        {
            // The max import date is widened to the last millisecond of its day: a bound at 00:00
            // admits imports up to 23:59:59.999 on that same day. The min bound is used exactly as
            // given.
            var flag = (!_minimportdate.HasValue || track.ImportDate >= _minimportdate) && (!_maximportdate.HasValue || track.ImportDate <= _maximportdate.Value.AddDays(1).AddMilliseconds(-1));
            if (_criteria.InvertImportDateRange)
            {
                flag = !flag;
            }
            if (!flag)
            {
                return false;
            }
        }

        // Imported-in-last-N keeps tracks imported at or after the cut-off. The exclude form below
        // drops tracks imported after it.
        if (_importedsince.HasValue && track.ImportDate < _importedsince)
        {
            return false;
        }

        if (_notimportedsince.HasValue && track.ImportDate > _notimportedsince)
        {
            return false;
        }

        if (_playedsince.HasValue || _notplayedsince.HasValue)
        {
            // A track that was never played fails the played-in-last-N test but passes the
            // not-played test. The exclude test only fires when a last play exists and is newer
            // than its cut-off.
            var lastplay = track.GetLastPlayAggregated(_profileidguid);
            if (_playedsince.HasValue)
            {
                if (lastplay.HasValue == false || lastplay < _playedsince)
                {
                    return false;
                }

            }

            if (_notplayedsince.HasValue && lastplay.HasValue && lastplay > _notplayedsince)
            {
                return false;
            }
        }

        // include_hidden is passed to the most-played index, so the top-N ranking counts hidden
        // tracks exactly when hidden tracks are admitted above. A track passes the require form
        // only if IsInTopN places it within the first N.
        if (_criteria.RequireInTheMostPlayedN.HasValue && !_library.Index.GetTracksByMostPlayed(_profileidguid, include_hidden).IsInTopN(track, _criteria.RequireInTheMostPlayedN.Value))
        {
            return false;
        }

        if (_criteria.ExcludeInTheMostPlayedN.HasValue && _library.Index.GetTracksByMostPlayed(_profileidguid, include_hidden).IsInTopN(track, _criteria.ExcludeInTheMostPlayedN.Value))
        {
            return false;
        }

        // The general text filter checks the track against several of its fields through
        // MatchKeyTextFilter. TextFilterIgnoresMainPerformer is passed on so that the helper can
        // leave out the main performer.
        if (_keytextfilter != null && LibraryUtils.MatchKeyTextFilter(_keytextfilter, track, _env, _criteria.TextFilterIgnoresMainPerformer) == false)
        {
            return false;
        }

        if (_keytextfilter_tracktitle != null && LibraryUtils.MatchKeyTextFilterFast(_keytextfilter_tracktitle, track.FilterKey) == false)
        {
            return false;
        }

        // The path filter needs an exact key match with the track's path sort key, which is
        // resolved through the library.
        if (_keytextfilter_path != null && LibraryUtils.ExactMatchKeyTextFilter(_keytextfilter_path, track.GetPathSortKey(_library)) == false)
        {
            return false;
        }

        // Passes if the performer of any Performer, Conductor or MainPerformer credit matches the
        // regex, and the loop stops at the first match. A track with no such credit keeps matched
        // = false and is rejected.
        if (_keytextfilter_trackmainperformer != null)
        {
            var matched = false;
            foreach (var credit in track.Credits)
            {
                if (credit.Type == CreditType.Performer || credit.Type == CreditType.Conductor || credit.Type == CreditType.MainPerformer)
                {
                    matched = LibraryUtils.MatchKeyTextFilter(_keytextfilter_trackmainperformer, credit.Performer, _env);
                    if (matched)
                    {
                        break;
                    }
                }
            }
            if (!matched)
            {
                return false;
            }

        }

        // Works like the performer text filter but looks only at Composer credits, so a track with
        // no composer credit is rejected.
        if (_keytextfilter_trackcomposer != null)
        {
            var matched = false;
            foreach (var credit in track.Credits)
            {
                if (credit.Type == CreditType.Composer)
                {
                    matched = LibraryUtils.MatchKeyTextFilter(_keytextfilter_trackcomposer, credit.Performer, _env);
                    if (matched)
                    {
                        break;
                    }
                }
            }
            if (!matched)
            {
                return false;
            }

        }

        if (_criteria.RequireIsLocal && !track.IsLocal)
        {
            return false;
        }

        if (_criteria.ExcludeIsLocal && track.IsLocal)
        {
            return false;
        }

        if (_criteria.RequireIsExportSupported && !track.IsExportSupported)
        {
            return false;
        }

        if (_criteria.ExcludeIsExportSupported && track.IsExportSupported)
        {
            return false;
        }

        if (_criteria.RequireIsDownloadSupported && !track.IsDownloadSupported)
        {
            return false;
        }

        if (_criteria.ExcludeIsDownloadSupported && track.IsDownloadSupported)
        {
            return false;
        }

        // Availability is read from IsPlayable, and MQA is read from whether MQASampleRate has a
        // value.
        if (_criteria.RequireIsAvailable && !track.IsPlayable)
        {
            return false;
        }

        if (_criteria.ExcludeIsAvailable && track.IsPlayable)
        {
            return false;
        }

        if (_criteria.RequireIsMQA && track.MQASampleRate == null)
        {
            return false;
        }

        if (_criteria.ExcludeIsMQA && track.MQASampleRate != null)
        {
            return false;
        }

        // Nullable flags are compared with true. A track whose IsLossless is unknown counts as not
        // lossless, so it fails the require test and passes the exclude test. The lossy, Tidal and
        // Qobuz flags work the same way.
        if (_criteria.RequireIsLossless && track.IsLossless != true)
        {
            return false;
        }

        if (_criteria.ExcludeIsLossless && track.IsLossless == true)
        {
            return false;
        }

        if (_criteria.RequireIsLossy && track.IsLossy != true)
        {
            return false;
        }

        if (_criteria.ExcludeIsLossy && track.IsLossy == true)
        {
            return false;
        }

        if (_criteria.RequireIsTidal && track.IsTidal != true)
        {
            return false;
        }

        if (_criteria.ExcludeIsTidal && track.IsTidal == true)
        {
            return false;
        }

        if (_criteria.RequireIsQobuz && track.IsQobuz != true)
        {
            return false;
        }

        if (_criteria.ExcludeIsQobuz && track.IsQobuz == true)
        {
            return false;
        }

        // _Contains returns false when the track's value is null, so such a track fails a require
        // list and passes an exclude list. The same holds for bits per sample below.
        if (_criteria.RequireSampleRates.Count > 0 && _Contains(_criteria.RequireSampleRates, track.SampleRate) == false)
        {
            return false;
        }

        if (_criteria.ExcludeSampleRates.Count > 0 && _Contains(_criteria.ExcludeSampleRates, track.SampleRate))
        {
            return false;
        }

        // Bit-rate bounds apply only to tracks that report a lossy bit rate. Tracks without a
        // value pass both bounds, and both comparisons are inclusive.
        if (track.LossyBitRate != null)
        {
            if (_criteria.MinLossyBitRate != null && track.LossyBitRate < _criteria.MinLossyBitRate)
            {
                return false;
            }

            if (_criteria.MaxLossyBitRate != null && track.LossyBitRate > _criteria.MaxLossyBitRate)
            {
                return false;
            }

        }

        // Loudness bounds are likewise skipped for tracks with no LoudnessRange, so those tracks
        // pass.
        if (_criteria.MinLoudnessRange.HasValue && track.LoudnessRange != null && track.LoudnessRange < _criteria.MinLoudnessRange)
        {
            return false;
        }

        if (_criteria.MaxLoudnessRange.HasValue && track.LoudnessRange != null && track.LoudnessRange > _criteria.MaxLoudnessRange)
        {
            return false;
        }

        if (_criteria.RequireBitsPerSample.Count > 0 && _Contains(_criteria.RequireBitsPerSample, track.BitsPerSample) == false)
        {
            return false;
        }

        if (_criteria.ExcludeBitsPerSample.Count > 0 && _Contains(_criteria.ExcludeBitsPerSample, track.BitsPerSample))
        {
            return false;
        }

        // Channel layouts are compared through their display strings, because the criteria hold
        // layout names rather than layout values.
        if (_criteria.RequireChannelLayout.Count > 0 && _Contains(_criteria.RequireChannelLayout, track.ChannelLayout) == false)
        {
            return false;
        }

        if (_criteria.ExcludeChannelLayout.Count > 0 && _Contains(_criteria.ExcludeChannelLayout, track.ChannelLayout))
        {
            return false;
        }

        // A track whose own file format is not in the list can still pass if it comes from a
        // streaming service whose mapped file format is listed.
        if (_criteria.RequireFileFormats.Count > 0 && _Contains(_criteria.RequireFileFormats, track.ApiFileFormat) == false)
        {
            if (!track.ContentSource.IsServiceMedia() || !_criteria.RequireFileFormats.Contains(Zalsabex.Broker.Api.Utils.StreamingSourceToFileFormat(track.ContentSource)))
            {
                return false;
            }
        }

        // The exclude list mirrors the require test. Either the track's own format or, for service
        // media, the mapped streaming format being listed rejects the track.
        if (_criteria.ExcludeFileFormats.Count > 0)
        {
            if (_Contains(_criteria.ExcludeFileFormats, track.ApiFileFormat) || (track.ContentSource.IsServiceMedia() && _criteria.ExcludeFileFormats.Contains(Zalsabex.Broker.Api.Utils.StreamingSourceToFileFormat(track.ContentSource))))
            {
                return false;
            }
        }

        if (_criteria.MinPlayCount.HasValue)
        {
            // IncludeHidden picks GetPlayCount over GetPlayCountAggregated. Both bounds are
            // inclusive, so MinPlayCount = 3 keeps a track with exactly 3 plays.
            var playcount = (_criteria.IncludeHidden ? track.GetPlayCount(_profileidguid) : track.GetPlayCountAggregated(_profileidguid));
            if (playcount < _criteria.MinPlayCount)
            {
                return false;
            }

        }

        if (_criteria.MaxPlayCount.HasValue)
        {
            var playcount = (_criteria.IncludeHidden ? track.GetPlayCount(_profileidguid) : track.GetPlayCountAggregated(_profileidguid));
            if (playcount > _criteria.MaxPlayCount)
            {
                return false;
            }

        }

        // The comparison is an exact, case-sensitive string match with the track's clumping
        // directory.
        if (_directory != null && _directory != track.ClumpingDirectory)
        {
            return false;
        }

        if (_criteria.RequireIsCorrupt && !track.IsCorrupt)
        {
            return false;
        }
        if (_criteria.ExcludeIsCorrupt && track.IsCorrupt)
        {
            return false;
        }

        if (_criteria.RequireIsIdentified && !track.IsIdentified)
        {
            return false;
        }
        if (_criteria.ExcludeIsIdentified && track.IsIdentified)
        {
            return false;
        }

        return true;
    }

    public bool Accepts(TrackLite track)
    {
        return false;
    }

    /// <summary>
    /// This overload and the next forward to CheapSet.Intersects in either argument order, so
    /// callers can pass the array first or second.
    /// </summary>
    private bool _Intersects<T>(T[] item, CheapSet<T> set) where T : class
    {
        return set.Intersects(item);
    }

    private bool _Intersects<T>(CheapSet<T> set, T[] otherset) where T : class
    {
        return set.Intersects(otherset);
    }

    /// <summary>
    /// Fallback for any enumerable. It is a nested scan using reference equality (== on a
    /// class-constrained T) that returns at the first shared element, so it costs up to set size
    /// times array length.
    /// </summary>
    private bool _Intersects<T>(T[] otherset, IEnumerable<T> set) where T : class
    {
        foreach (var tt in set)
        {
            for (var i = 0; i < otherset.Length; i++)
            {
                if (tt == otherset[i])
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Same scan as the overload above with the arguments swapped. An empty set or array yields
    /// false.
    /// </summary>
    private bool _Intersects<T>(IEnumerable<T> set, T[] otherset) where T : class
    {
        foreach (var tt in set)
        {
            for (var i = 0; i < otherset.Length; i++)
            {
                if (tt == otherset[i])
                {
                    return true;
                }
            }
        }

        return false;
    }

    private bool _Intersects(LibraryPerformer[] set, ShortList<LibraryCredit> otherset, CreditType type, CreditType type2, CreditType type3)
    {
        for (var i = 0; i < otherset.Count; i++)
        {
            for (var j = 0; j < set.Length; j++)
            {
                if (otherset[i].Type != type && otherset[i].Type != type2 && otherset[i].Type != type3)
                {
                    continue;
                }
                if (set[j] == otherset[i].Performer)
                {
                    return true;
                }
            }
        }

        return false;
    }

    private bool _Intersects(LibraryPerformer[] set, ShortList<LibraryCredit> otherset, CreditType type, CreditType type2)
    {
        for (var i = 0; i < otherset.Count; i++)
        {
            for (var j = 0; j < set.Length; j++)
            {
                if (otherset[i].Type != type && otherset[i].Type != type2)
                {
                    continue;
                }
                if (set[j] == otherset[i].Performer)
                {
                    return true;
                }
            }
        }

        return false;
    }

    private bool _Intersects(LibraryPerformer[] set, ShortList<LibraryCredit> otherset, CreditType type)
    {
        for (var i = 0; i < otherset.Count; i++)
        {
            for (var j = 0; j < set.Length; j++)
            {
                if (otherset[i].Type != type)
                {
                    continue;
                }
                if (set[j] == otherset[i].Performer)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Converts the layout to its display string once, then compares it with each name using
    /// ordinal, case-sensitive string equality.
    /// </summary>
    private bool _Contains(IList<string> set, StreamChannelLayout layout)
    {
        var name = layout.ToDisplayString();
        foreach (var item in set)
        {
            if (item == name)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// A null format is never a member, so a track with no format fails require lists and passes
    /// exclude lists.
    /// </summary>
    private bool _Contains(IList<FileFormat> set, FileFormat? single)
    {
        if (single.HasValue == false)
        {
            return false;
        }

        foreach (var item in set)
        {
            if (item == single.Value)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// As with file formats, a null value returns false before the list is scanned.
    /// </summary>
    private bool _Contains(IList<int> set, int? single)
    {
        if (single.HasValue == false)
        {
            return false;
        }

        foreach (var item in set)
        {
            if (item == single.Value)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Linear scan over the resolved location Guids, which compares Guid values rather than
    /// references.
    /// </summary>
    private bool _Contains(Guid[] set, Guid single)
    {
        for (var i = 0; i < set.Length; i++)
        {
            if (set[i] == single)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Reference-equality intersection of two arrays. It returns true at the first shared element
    /// and false if either array is empty.
    /// </summary>
    private bool _Intersects<T>(T[] set, T[] otherset) where T : class
    {
        for (var i = 0; i < otherset.Length; i++)
        {
            for (var j = 0; j < set.Length; j++)
            {
                if (set[j] == otherset[i])
                {
                    return true;
                }
            }
        }

        return false;
    }

    private bool _Contains<T>(T[] set, T single) where T : class
    {
        for (var i = 0; i < set.Length; i++)
        {
            if (set[i] == single)
            {
                return true;
            }
        }

        return false;
    }

    private readonly Guid _profileidguid;
    private readonly Library _library;
    /// <summary>
    /// When true, Accepts rejects tracks without references before any other criterion is checked.
    /// </summary>
    private readonly bool _requirerefs;
    private TrackQueryCriteria _criteria;
    private readonly SortEnv _env;
    private readonly LibraryTag[] _requiretags;
    private readonly LibraryTag[] _excludetags;
    private readonly LibraryLabel[] _requirelabels;
    private readonly LibraryLabel[] _excludelabels;
    private readonly LibraryGenre[] _requiregenres;
    private readonly LibraryGenre[] _excludegenres;
    /// <summary>
    /// Resolved library objects. Unknown ids are already removed, so a require list may only be
    /// shorter than the criteria when _forceempty is set.
    /// </summary>
    private readonly LibraryPerformer[] _requiremainperformers;
    private readonly LibraryPerformer[] _excludemainperformers;
    private readonly LibraryPerformer[] _requireperformers;
    private readonly LibraryPerformer[] _excludeperformers;
    private readonly LibraryPerformer[] _requireconductors;
    private readonly LibraryPerformer[] _excludeconductors;
    private readonly LibraryPerformer[] _requireproduction;
    private readonly LibraryPerformer[] _excludeproduction;
    private readonly LibraryPerformer[] _requirecomposers;
    private readonly LibraryPerformer[] _excludecomposers;
    /// <summary>
    /// Album date bounds, compared with the album date chosen by the ordering's date preference.
    /// </summary>
    private readonly Zalsabex.NullDateValue _mindate;
    private readonly Zalsabex.NullDateValue _maxdate;
    private readonly DateTime? _minimportdate;
    private readonly DateTime? _maximportdate;
    /// <summary>
    /// Absolute cut-offs made by _MakeSinceDate from the criteria's last-N-days values. They have a
    /// value only when the matching window is set.
    /// </summary>
    private readonly DateTime? _playedsince;
    private readonly DateTime? _notplayedsince;
    private readonly DateTime? _importedsince;
    private readonly DateTime? _notimportedsince;
    /// <summary>
    /// LocationId Guids, not location objects, so membership is tested against
    /// track.StorageBackendId.
    /// </summary>
    private Guid[] _requirelocations;
    private Guid[] _excludelocations;
    private string _directory;
    /// <summary>
    /// Album verdicts keyed by AlbumId: true once all active album criteria have passed, false once
    /// one has failed. The entries are cleared only by NotifyEndUpdates.
    /// </summary>
    private readonly Dictionary<long, bool> _album_cache;
    /// <summary>
    /// Null when the matching filter string was null or empty. _ComputeUnfiltered and
    /// _AcceptsFiltered rely on that null.
    /// </summary>
    internal Regex _keytextfilter;
    internal Regex _keytextfilter_tracktitle;
    internal Regex _keytextfilter_albumtitle;
    internal Regex _keytextfilter_albumperformedby;
    internal Regex _keytextfilter_trackmainperformer;
    internal Regex _keytextfilter_trackcomposer;
    /// <summary>
    /// A sort key for exact matching, not a regex.
    /// </summary>
    internal string _keytextfilter_path;
    /// <summary>
    /// Set only in the constructor. When true, Accepts rejects every track before any other check.
    /// </summary>
    private bool _forceempty;
    /// <summary>
    /// True when the legacy bit is off and _ComputeUnfiltered finds no active criterion. Accepts
    /// then decides on references and visibility alone.
    /// </summary>
    private readonly bool _passthrough;
}
