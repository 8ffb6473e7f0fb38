/*
 * Filters library tracks against a track query. The constructor runs once per query and turns the
 * criteria into ready state: it resolves referenced performers, labels, genres, tags and locations
 * to library objects, compiles text filters into regexes, and converts date bounds and "last N
 * days" counts into cutoffs. Accepts then tests one track at a time and returns false at the first
 * check that fails. Album-level checks run first, and their verdicts are stored per album id in a
 * cache that later calls can reuse when use_cache is set. Track-level checks run on every call.
 * NotifyEndUpdates clears that cache and should be called after the library changes, or old album
 * verdicts will be reused.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Base;
using PKSoft;
using Zalsabex.Tidal.Api;
using Zalsabex.Qobuz.Api;
using System.Text.RegularExpressions;
using Zalsabex.Search.PetitSearch;
using Zalsabex.Audio;
using Zalsabex;

namespace Eldelin.Broker.Music
{
    /// <summary>
    /// One instance holds one query's resolved criteria plus the album verdict cache, so it is
    /// built for a given library, profile and criteria and reused for many tracks.
    /// </summary>
    internal class LibraryTrackMatcher
	{
		/// <summary>
		/// Profile key passed to every per-profile lookup (bans, favorites, play counts, last play,
		/// most-played ranking), so the same track can pass for one profile and fail for another.
		/// </summary>
		readonly Guid _profileidguid;
        readonly Library _library;

        /// <summary>
        /// When true, Accepts rejects tracks without references before any other check runs; the
        /// constructor defaults it to true.
        /// </summary>
        readonly bool _requirerefs;

        /// <summary>
        /// Kept whole because Accepts reads many plain flags and lists straight from it on each
        /// call instead of copying them into fields.
        /// </summary>
        Api.TrackQueryCriteria _criteria;
        /// <summary>
        /// Passed to the album filter keys and the text matchers, so the same text filter can match
        /// differently under a different environment.
        /// </summary>
        readonly SortEnv _env;

		/// <summary>
		/// Tags resolved from the library; a tag matches a track through its own AcceptsTrack test,
		/// not by looking at a track field.
		/// </summary>
		readonly LibraryTag[] _requiretags;
		readonly LibraryTag[] _excludetags;

        readonly LibraryLabel[] _requirelabels;
        readonly LibraryLabel[] _excludelabels;

        readonly LibraryGenre[] _requiregenres;
        readonly LibraryGenre[] _excludegenres;

		/// <summary>
		/// Performer lists per credit role, resolved from ids in the constructor; matching uses
		/// Contains or reference comparison against the library's own performer objects, so entries
		/// must come from the same library instance.
		/// </summary>
		readonly LibraryPerformer[] _requiremainperformers;
		readonly LibraryPerformer[] _excludemainperformers;
		readonly LibraryPerformer[] _requireperformers;
		readonly LibraryPerformer[] _excludeperformers;
		readonly LibraryPerformer[] _requireconductors;
		readonly LibraryPerformer[] _excludeconductors;
		readonly LibraryPerformer[] _requireproduction;
		readonly LibraryPerformer[] _excludeproduction;
		readonly LibraryPerformer[] _requirecomposers;
		readonly LibraryPerformer[] _excludecomposers;

		/// <summary>
		/// Null when the criteria leave that bound unset; if either one is set, the album date
		/// block in Accepts runs.
		/// </summary>
		readonly NullDateValue _mindate;
		readonly NullDateValue _maxdate;

        /// <summary>
        /// Import-date range bounds; the maximum is widened to the end of its day when it is
        /// compared.
        /// </summary>
        readonly DateTime?  _minimportdate;
		readonly DateTime?  _maximportdate;

        /// <summary>
        /// Cutoffs fixed at construction from the current local time, so a matcher kept for a long
        /// time keeps its original cutoffs.
        /// </summary>
        readonly DateTime? _playedsince;
        readonly DateTime? _notplayedsince;
        readonly DateTime? _importedsince;
        readonly DateTime? _notimportedsince;

		/// <summary>
		/// Location ids that were found in the library, compared by value with each track's
		/// StorageBackendId.
		/// </summary>
		Guid[] _requirelocations;
		Guid[] _excludelocations;

        /// <summary>
        /// Null unless the criteria name a directory; compared with the track's clumping directory.
        /// </summary>
        string _directory;

        /// <summary>
        /// Each regex stays null when its criteria text is null or empty, and a null regex means
        /// that filter is skipped in Accepts.
        /// </summary>
        internal Regex _keytextfilter;
        internal Regex _keytextfilter_tracktitle;
        internal Regex _keytextfilter_albumtitle;
        internal Regex _keytextfilter_albumperformedby;
        internal Regex _keytextfilter_trackmainperformer;
        internal Regex _keytextfilter_trackcomposer;
        /// <summary>
        /// Unlike the other text filters this is a plain sort-key string, matched exactly rather
        /// than as a pattern.
        /// </summary>
        internal string _keytextfilter_path;

		/// <summary>
		/// Once set by the constructor it is never cleared, so this matcher rejects every track for
		/// its whole lifetime.
		/// </summary>
		bool _forceempty;

        /// <summary>
        /// Only the album verdicts are dropped; the performers, tags, locations and date cutoffs
        /// resolved in the constructor stay as they were.
        /// </summary>
        public void NotifyEndUpdates()
        {
            // Cached album verdicts depend on album data such as ratings, bans and genres, so they
            // must be dropped once a batch of library updates ends or stale results would be
            // reused.
            _album_cache.Clear();
        }

		/// <summary>
		/// Each lookup against the library happens here once, so Accepts only compares objects and
		/// values. The order of the steps does not matter, since each one writes its own fields and
		/// any of them may set _forceempty.
		/// </summary>
		public LibraryTrackMatcher(Library library, System.Sooid profileid, Api.TrackQueryCriteria criteria, SortEnv env, bool requirerefs = true)
		{
            _criteria = criteria;
			_requirerefs = requirerefs;
			// Converted once because every per-profile call in Accepts takes the Guid form.
			_profileidguid = profileid.ToProfileGuid();
            _library = library;
            _env = env;

			// The constructor keeps resolving the rest even after this, though Accepts will not
			// read any of it.
			if(criteria.RequiresMissingItems)
			{
				_forceempty = true;
			}

            // Each text filter is compiled once here instead of on every track; a null or empty
            // criteria string leaves its regex null.
            if( !string.IsNullOrEmpty( _criteria.TextFilter ) )
            {
                _keytextfilter  = TextFilterHelper.GenerateKeyTextFilter(_criteria.TextFilter);
            }
            if (!string.IsNullOrEmpty(_criteria.TrackTitleTextFilter))
            {
                _keytextfilter_tracktitle = TextFilterHelper.GenerateKeyTextFilter(_criteria.TrackTitleTextFilter);
            }
            if (!string.IsNullOrEmpty(_criteria.AlbumTitleTextFilter))
            {
                _keytextfilter_albumtitle = TextFilterHelper.GenerateKeyTextFilter(_criteria.AlbumTitleTextFilter);
            }
            if (!string.IsNullOrEmpty(_criteria.AlbumPerformedByTextFilter))
            {
                _keytextfilter_albumperformedby = TextFilterHelper.GenerateKeyTextFilter(_criteria.AlbumPerformedByTextFilter);
            }
            if (!string.IsNullOrEmpty(_criteria.TrackMainPerformerTextFilter))
            {
                _keytextfilter_trackmainperformer = TextFilterHelper.GenerateKeyTextFilter(_criteria.TrackMainPerformerTextFilter);
            }
            if (!string.IsNullOrEmpty(_criteria.TrackComposerTextFilter))
            {
                _keytextfilter_trackcomposer = TextFilterHelper.GenerateKeyTextFilter(_criteria.TrackComposerTextFilter);
            }

            // Converted with the same sort-key function family as the track's path key, so the
            // exact comparison in Accepts works on like forms rather than raw text.
            if (!string.IsNullOrEmpty(_criteria.PathTextFilter))
            {
                _keytextfilter_path = KeyNameHelper.DefaultSortKey(_criteria.PathTextFilter, true);
            }

            // The Where drops ids the library cannot resolve, so the count comparison just below
            // detects them by the difference in length; for example, 3 requested and 2 resolved
            // sets _forceempty.
            _requiremainperformers = ( from x in criteria.RequireMainPerformers select library.GetPerformerById( x.PerformerId ) ).Where( x => x != null ).ToArray();
            _excludemainperformers = ( from x in criteria.ExcludeMainPerformers select library.GetPerformerById( x.PerformerId ) ).Where( x => x != null ).ToArray();
            // A required performer that the library cannot resolve can never be matched, so the
            // whole query is forced to return nothing instead of silently dropping that
            // requirement. Unresolved excluded performers are simply ignored.
            if( _requiremainperformers.Count() != criteria.RequireMainPerformers.Count() )
            {
                _forceempty = true;
            }

            // The same resolve, drop and count pattern repeats for each credit role, and each
            // role's required list is checked on its own, so one unknown required composer empties
            // the query even if every performer resolved.
            _requireperformers = (from x in criteria.RequirePerformers select library.GetPerformerById(x.PerformerId)).Where(x => x != null).ToArray();
            _excludeperformers = (from x in criteria.ExcludePerformers select library.GetPerformerById(x.PerformerId)).Where(x => x != null).ToArray();
            if( _requireperformers.Count() != criteria.RequirePerformers.Count() )
            {
                _forceempty = true;
            }

            _requirecomposers = (from x in criteria.RequireComposers select library.GetPerformerById(x.PerformerId)).Where(x => x != null).ToArray();
            _excludecomposers = (from x in criteria.ExcludeComposers select library.GetPerformerById(x.PerformerId)).Where(x => x != null).ToArray();
            if( _requirecomposers.Count() != criteria.RequireComposers.Count() )
            {
                _forceempty = true;
            }

            _requireconductors = (from x in criteria.RequireConductors select library.GetPerformerById(x.PerformerId)).Where(x => x != null).ToArray();
            _excludeconductors = (from x in criteria.ExcludeConductors select library.GetPerformerById(x.PerformerId)).Where(x => x != null).ToArray();
            if( _requireconductors.Count() != criteria.RequireConductors.Count() )
            {
                _forceempty = true;
            }

            _requireproduction = (from x in criteria.RequireProduction select library.GetPerformerById(x.PerformerId)).Where(x => x != null).ToArray();
            _excludeproduction = (from x in criteria.ExcludeProduction select library.GetPerformerById(x.PerformerId)).Where(x => x != null).ToArray();
            if( _requireproduction.Count() != criteria.RequireProduction.Count() )
            {
                _forceempty = true;
            }

            // Tags are resolved without any count comparison, so an unknown tag never forces an
            // empty result.
            _requiretags = library.GetTags(criteria.RequireTags).ToArray();
            _excludetags = library.GetTags(criteria.ExcludeTags).ToArray();

            // Only the LocationId of each resolved location is kept, as a Guid, because tracks are
            // matched by StorageBackendId.
            _requirelocations = (from x in criteria.RequireLocations select library.GetLocation(x.LocationId)).Where(x => x != null).Select( x => x.LocationId ).ToArray();
            _excludelocations = (from x in criteria.ExcludeLocations select library.GetLocation(x.LocationId)).Where(x => x != null).Select( x => x.LocationId ).ToArray();
            // Same rule as for performers: an unknown required location forces an empty result,
            // while unknown excluded locations drop out.
            if( _requirelocations.Count() != criteria.RequireLocations.Count() )
            {
                _forceempty = true;
            }

            // Unresolved labels are dropped from both lists without forcing an empty result, so an
            // unknown required label widens the filter rather than emptying it.
            _requirelabels = (from label in _criteria.RequireLabels select library.GetLabel(label)).Where(x => x != null).ToArray();
            // Exclusion labels use the same lookup; an unknown excluded label has no effect.
            _excludelabels = (from label in _criteria.ExcludeLabels select library.GetLabel(label)).Where(x => x != null).ToArray();

            // Genre names from the genre objects and the plain name list are merged and
            // de-duplicated before lookup, so a genre given both ways counts once.
            _requiregenres = library.GetGenres(criteria.RequireGenreObjects.Select( x => x.Name ).Concat( criteria.RequireGenres ).Distinct());
            // Like tags, genres skip the count comparison, so an unknown required genre does not
            // force an empty result.
            _excludegenres = library.GetGenres(criteria.ExcludeGenreObjects.Select( x => x.Name ).Concat( criteria.ExcludeGenres ).Distinct());
			
            // Each bound is converted only when present; an absent bound stays null and Accepts
            // treats it as open on that side.
            if(_criteria.MaxDate != null) _maxdate = _criteria.MaxDate.ToNullDateValue();
            if(_criteria.MinDate != null) _mindate = _criteria.MinDate.ToNullDateValue();

            // Import bounds become plain DateTime values, compared directly with each track's
            // ImportDate.
            if(_criteria.MaxImportDate != null) _maximportdate =  _criteria.MaxImportDate.ToDateTime();
            if(_criteria.MinImportDate != null) _minimportdate = _criteria.MinImportDate.ToDateTime();

            // For example, RequirePlayedInLastNDays = 30 gives a cutoff 30 days before
            // construction, and a track passes only if its last aggregated play is at or after
            // that cutoff.
            if(_criteria.RequirePlayedInLastNDays.HasValue) _playedsince = _MakeSinceDate(_criteria.RequirePlayedInLastNDays.Value);
            if(_criteria.ExcludePlayedInLastNDays.HasValue) _notplayedsince = _MakeSinceDate(_criteria.ExcludePlayedInLastNDays.Value);

            // Import windows use the same cutoff rule as the played windows, but compare against
            // ImportDate.
            if(_criteria.RequireImportedInLastNDays.HasValue) _importedsince = _MakeSinceDate(_criteria.RequireImportedInLastNDays.Value);
            if(_criteria.ExcludeImportedInLastNDays.HasValue) _notimportedsince = _MakeSinceDate(_criteria.ExcludeImportedInLastNDays.Value);

            // Copied as is; no normalisation, so the text must match ClumpingDirectory character
            // for character.
            if(_criteria.RequireInDirectory != null) { _directory = _criteria.RequireInDirectory; }
		}

        /// <summary>
        /// Maps an album id to the verdict of the album-level checks. It is filled during Accepts
        /// whether or not use_cache is set, is read only when use_cache is true, and lasts until
        /// NotifyEndUpdates clears it.
        /// </summary>
        readonly Dictionary<long,bool> _album_cache = new Dictionary<long,bool>();

		/// <summary>
		/// Wraps the same local-time cutoff as _MakeSinceDate in a NullDateValue.
		/// </summary>
		NullDateValue _MakeSinceNullDate(int ndays) { return new NullDateValue(_MakeSinceDate(ndays)); }
		/// <summary>
		/// Uses local time, so the cutoff moves with each matcher built; for example 7 days at
		/// 12:00 gives 12:00 seven days earlier.
		/// </summary>
		DateTime _MakeSinceDate(int ndays)		    { return DateTime.Now - TimeSpan.FromDays(ndays); }

        /// <summary>
        /// Checks run in a fixed order and the first failure returns false: forced empty,
        /// references, album-level checks (cached), then track-level flags, credits, dates, play
        /// data, text, format and file-state checks. Only a track that passes every active check
        /// reaches the final return true.
        /// </summary>
        public bool Accepts(LibraryTrack track, bool use_cache)
		{
			// Set in the constructor when the query asks for missing items or a required reference
			// could not be resolved; no track can pass then.
			if(_forceempty)
			{
				return false;
			}

			// Checked before the cache, so a track without references is rejected even if its
			// album has a cached true verdict.
			if(_requirerefs && !track.HasReferences)
			{
				return false;
			}

            bool accept = true;

            // The cache holds only album-level verdicts; track-level checks below run on every
            // call. A cached true falls through to them, a cached false rejects at once without
            // re-testing the album.
            if(use_cache && _album_cache.TryGetValue(track.Album.AlbumId, out accept))
            {
                // A cached true does not return here; control goes on to the track-level checks
                // after the album block.
                if(!accept)
                {
                    return false;
                }
            }
            else
            {
                // TryGetValue sets accept to false when the album is not cached, so it must be
                // reset here before the album checks start.
                accept = true;

                // Album-level filtering
                if (_criteria.RequireIsBannedAlbum || _criteria.ExcludeIsBannedAlbum)
                {
                    // Bans are read per profile; with both flags set, one of the two always fails,
                    // so the album is rejected.
                    if(_criteria.RequireIsBannedAlbum && !track.Album.GetIsBanned(_profileidguid))
                    {
                        accept = false;
                    }
                    if(_criteria.ExcludeIsBannedAlbum && track.Album.GetIsBanned(_profileidguid))
                    {
                        accept = false;
                    }

                    // Each album block writes the running verdict back so a later call with
                    // use_cache can skip the album checks; an album that passes every block still
                    // gets no entry when no album block is active.
                    _album_cache[track.Album.AlbumId] = accept;
                    if(!accept)
                    {
                        return false;
                    }
                }

                // Ratings are compared by Contains on the album's rating, so a rating absent from
                // a non-empty require list rejects; for example, require {4,5} with a rating of 3
                // sets accept to false.
                if (_criteria.RequireRatings.Count > 0 || _criteria.ExcludeRatings.Count > 0)
                {
                    if(_criteria.RequireRatings.Count > 0 && !_criteria.RequireRatings.Contains(track.Album.Rating))
                    {
                        accept = false;
                    }
                    if(_criteria.ExcludeRatings.Count > 0 && _criteria.ExcludeRatings.Contains(track.Album.Rating))
                    {
                        accept = false;
                    }

                    _album_cache[track.Album.AlbumId] = accept;
                    if(!accept)
                    {
                        return false;
                    }
                }

                // In And mode every required main performer must be on the album; otherwise one is
                // enough. Exclusions reject on any overlap in both modes.
                if (_requiremainperformers.Any() || _excludemainperformers.Any())
                {
                    // The And branch tests each required main performer with Contains on the
                    // album's list; the other branch only needs one shared performer, found
                    // through _Intersects.
                    if(_criteria.MainPerformersMode == Api.CriteriaMode.And)
                    {
                        if(_requiremainperformers.Any() && !_requiremainperformers.All(x => track.Album.MainPerformers.Contains(x)))
                        {
                            accept = false;
                        }
                        if(_excludemainperformers.Any () && _Intersects(_excludemainperformers,track.Album.MainPerformers))
                        {
                            accept = false;
                        }
                    }
                    else
                    {
                        if(_requiremainperformers.Any () && !_Intersects(_requiremainperformers,track.Album.MainPerformers))
                        {
                            accept = false;
                        }
                        if(_excludemainperformers.Any () && _Intersects(_excludemainperformers,track.Album.MainPerformers))
                        {
                            accept = false;
                        }
                    }

                    _album_cache[track.Album.AlbumId] = accept;
                    if(!accept)
                    {
                        return false;
                    }
                }

                if (_requiregenres.Any() || _excludegenres.Any())
                {
                    // Exclusions behave the same in both modes, so only the require side differs
                    // between And and the other mode.
                    if(_criteria.GenresMode == Api.CriteriaMode.And)
                    {
                        // Genres are compared with their ancestry, so requiring a parent genre
                        // also accepts albums tagged only with one of its descendants.
                        if(_requiregenres.Any() && !_requiregenres.All(x => track.Album.Genres.WithAncestry().Contains(x)))
                        {
                            accept = false;
                        }
                        if(_excludegenres.Any() && _excludegenres.Any(x => track.Album.Genres.WithAncestry().Contains(x)))
                        {
                            accept = false;
                        }
                    }
                    else
                    {
                        // For example, requiring two genres where the album's genres with ancestry
                        // contain just one passes here but would fail in And mode.
                        if(_requiregenres.Any() && !_requiregenres.Any(x => track.Album.Genres.WithAncestry().Contains(x)))
                        {
                            accept = false;
                        }
                        if(_excludegenres.Any() && _excludegenres.Any(x => track.Album.Genres.WithAncestry().Contains(x)))
                        {
                            accept = false;
                        }
                    }

                    _album_cache[track.Album.AlbumId] = accept;
                    if(!accept)
                    {
                        return false;
                    }
                }

                // Labels follow the same And and other-mode rules as genres but are compared
                // directly, with no ancestry.
                if (_requirelabels.Any() || _excludelabels.Any())
                {
                    // In And mode every required label must be among the album's labels; any
                    // excluded label present rejects in both modes.
                    if(_criteria.LabelsMode == Api.CriteriaMode.And)
                    {
                        if(_requirelabels.Any() && !_requirelabels.All(x => track.Album.Labels.Contains(x)))
                        {
                            accept = false;
                        }
                        if(_excludelabels.Any() && _excludelabels.Any(x => track.Album.Labels.Contains(x)))
                        {
                            accept = false;
                        }
                    }
                    else
                    {
                        if(_requirelabels.Any() && !_requirelabels.Any(x => track.Album.Labels.Contains(x)))
                        {
                            accept = false;
                        }
                        if(_excludelabels.Any() && _excludelabels.Any(x => track.Album.Labels.Contains(x)))
                        {
                            accept = false;
                        }
                    }

                    _album_cache[track.Album.AlbumId] = accept;
                    if(!accept)
                    {
                        return false;
                    }
                }

                // The album date is read with the ordering's date preference, so changing that
                // preference can change which albums fall inside the range.
                if (_mindate != null || _maxdate != null)
                {
                    // An album without a date under the chosen preference counts as out of range,
                    // so with InvertDateRange it is accepted and without it rejected.
                    if(track.Album.GetDate(_criteria.Ordering.AlbumDatePreference) != null && (_mindate == null || track.Album.GetDate(_criteria.Ordering.AlbumDatePreference) >= _mindate) && (_maxdate == null || track.Album.GetDate(_criteria.Ordering.AlbumDatePreference) <= _maxdate))
                    {
                        // InvertDateRange turns the range into an exclusion window: albums inside
                        // it fail, those outside or undated pass.
                        accept = !_criteria.InvertDateRange;
                    }
                    else
                    {
                        // Reached when the album has no date or is outside the range; for example,
                        // with bounds around the 1990s an album dated in the 1980s gets accept =
                        // InvertDateRange.
                        accept = _criteria.InvertDateRange;
                    }

                    _album_cache[track.Album.AlbumId] = accept;
                    if(!accept)
                    {
                        return false;
                    }
                }

                // Album title text uses the fast matcher against the album's filter key built
                // under _env.
                if (_keytextfilter_albumtitle != null)
                {
                    if(!LibraryUtils.MatchKeyTextFilterFast(_keytextfilter_albumtitle, track.Album.GetFilterKey(_env)))
                    {
                        accept = false;
                    }

                    _album_cache[track.Album.AlbumId] = accept;
                    if(!accept)
                    {
                        return false;
                    }
                }

                // Performed-by text is matched against the album's separate performed-by key, not
                // its title key.
                if (_keytextfilter_albumperformedby != null)
                {
                    if(!LibraryUtils.MatchKeyTextFilterFast(_keytextfilter_albumperformedby, track.Album.GetPerformedByFilterKey(_env)))
                    {
                        accept = false;
                    }

                    _album_cache[track.Album.AlbumId] = accept;
                    if(!accept)
                    {
                        return false;
                    }
                }
            }

			// Whether hidden tracks are counted in the most-played ranking follows the hidden
			// filter, so the top-N set matches what this query can show.
			var countable = _criteria.IncludeHidden || _criteria.RequireHidden;

			// Hidden tracks are rejected unless the query includes or requires them.
			if (!countable && track.IsHidden)
			{
				return false;
			}

			// RequireHidden narrows the result to hidden tracks only, even though it also makes
			// hidden tracks countable above.
			if (_criteria.RequireHidden && !track.IsHidden)
			{
				return false;
			}

            // Each Require/Exclude pair below acts on one boolean of the track: Require rejects
            // when it is false, Exclude when it is true, and setting both rejects every track.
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

			// Favorite and ban state are read per profile, unlike the pick, live and lyrics flags
			// above.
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

			// Required tags work as "any of": one tag whose AcceptsTrack is true is enough, with
			// no And mode.
			if (_requiretags.Any() && !_requiretags.Any(x => x.AcceptsTrack(track)))
			{
				return false;
			}

			if (_excludetags.Any() && _excludetags.Any(x => x.AcceptsTrack(track)))
			{
				return false;
			}

			// Compares Guids by value with the track's storage backend id; an unknown required
			// location has already forced an empty result in the constructor.
			if (_requirelocations.Any() && !_Contains(_requirelocations, track.StorageBackendId))
			{
				return false;
			}

			if (_excludelocations.Any() && _Contains(_excludelocations, track.StorageBackendId))
			{
				return false;
			}

			// The track's performers are fetched only when a performer filter is active, and once
			// for both the require and exclude tests.
			if ( _requireperformers.Any() || _excludeperformers.Any() )
			{
                var performers = track.GetPerformers();

                // And needs every required performer among the track's performers; the other mode
                // needs just one. Any excluded performer present rejects in both modes.
                if(_criteria.PerformersMode == Api.CriteriaMode.And)
                {
                    if(_requireperformers.Any() && !_requireperformers.All(x => performers.Contains(x)))
                    {
                        return false;
                    }
				    if(_excludeperformers.Any() && _excludeperformers.Any(x => performers.Contains(x)))
				    {
				    	return false;
				    }
                }
                else
                {
                    if(_requireperformers.Any() && !_requireperformers.Any(x => performers.Contains(x)))
                    {
                        return false;
                    }
				    if(_excludeperformers.Any() && _excludeperformers.Any(x => performers.Contains(x)))
				    {
				    	return false;
				    }
                }
			}

			// Production credits follow the same And and other-mode rules as performers.
			if ( _requireproduction.Any() || _excludeproduction.Any() )
			{
                var production = track.GetProduction();

                if(_criteria.ProductionMode == Api.CriteriaMode.And)
                {
                    if(_requireproduction.Any() && !_requireproduction.All(x => production.Contains(x)))
                    {
                        return false;
                    }
				    if(_excludeproduction.Any() && _excludeproduction.Any(x=> production.Contains(x)))
				    {
				    	return false;
				    }
                }
                else
                {
                    if(_requireproduction.Any() && !_requireproduction.Any(x => production.Contains(x)))
                    {
                        return false;
                    }
				    if(_excludeproduction.Any() && _excludeproduction.Any(x=> production.Contains(x)))
				    {
				    	return false;
				    }
                }
			}

			// Composers use the same rule set, read through GetComposers.
			if ( _requirecomposers.Any() || _excludecomposers.Any() )
			{
                var composers = track.GetComposers();

                if(_criteria.ComposersMode == Api.CriteriaMode.And)
                {
                    if(_requirecomposers.Any() && !_requirecomposers.All(x => composers.Contains(x)))
                    {
                        return false;
                    }
				    if(_excludecomposers.Any() && _excludecomposers.Any(x => composers.Contains(x)))
				    {
				    	return false;
				    }
                }
                else
                {
                    if(_requirecomposers.Any() && !_requirecomposers.Any(x => composers.Contains(x)))
                    {
                        return false;
                    }
				    if(_excludecomposers.Any() && _excludecomposers.Any(x => composers.Contains(x)))
				    {
				    	return false;
				    }
                }
			}

			// Conductors use the same rule set, read through GetConductors.
			if ( _requireconductors.Any() || _excludeconductors.Any() )
			{
                var conductors = track.GetConductors();

                if(_criteria.ConductorsMode == Api.CriteriaMode.And)
                {
                    if(_requireconductors.Any() && !_requireconductors.All(x => conductors.Contains(x)))
                    {
                        return false;
                    }
				    if(_excludeconductors.Any() && _excludeconductors.Any(x => conductors.Contains(x)))
				    {
				    	return false;
				    }
                }
                else
                {
                    if(_requireconductors.Any() && !_requireconductors.Any(x => conductors.Contains(x)))
                    {
                        return false;
                    }
				    if(_excludeconductors.Any() && _excludeconductors.Any(x => conductors.Contains(x)))
				    {
				    	return false;
				    }
                }
			}

			// A null minimum leaves the range open at the start and a null maximum leaves it open
			// at the end. For example, min 1 March and max 2 March accept an import on 2 March at
			// 18:00 but reject one on 3 March at 00:00; InvertImportDateRange swaps those
			// outcomes.
			if(_minimportdate != null || _maximportdate != null)
			{
                bool ok;
				// The maximum import date is made inclusive of its whole day: a max of 2 March
				// 00:00 allows imports up to 2 March 23:59:59.999.
				if((_minimportdate == null || track.ImportDate >= _minimportdate) && ((_maximportdate != null && track.ImportDate <= ((DateTime) _maximportdate).AddDays(1).AddMilliseconds(-1)) || _maximportdate == null))
                {
                    ok = !_criteria.InvertImportDateRange;
                }
                else
                {
                    ok = _criteria.InvertImportDateRange;
                }

                if(!ok)
                {
                    return false;
                }
			}

			// Rejects tracks imported before the cutoff; for example, RequireImportedInLastNDays =
			// 7 keeps only imports from the last seven days.
			if(_importedsince != null && track.ImportDate < _importedsince)
			{
				return false;
			}

			// Rejects tracks imported after the cutoff, so ExcludeImportedInLastNDays = 7 drops
			// imports from the last seven days.
			if(_notimportedsince != null && track.ImportDate > _notimportedsince)
			{
				return false;
			}

            if(_playedsince != null || _notplayedsince != null)
            {
                // The aggregated last play for this profile is read once and shared by both checks
                // below.
                DateTime? lastplay = track.GetLastPlayAggregated(_profileidguid);

                if (_playedsince != null)
                {
                    // A track that was never played fails a played-since requirement.
                    if (lastplay == null || lastplay < _playedsince)
                    {
                        return false;
                    }
                }

                // A track never played passes the not-played-since check, since it has no play
                // after the cutoff.
                if (_notplayedsince != null && lastplay != null && lastplay > _notplayedsince)
                {
                    return false;
                }
            }

            // The most-played ranking counts hidden tracks only when countable is true, so the
            // top-N set follows the hidden filter. For example, with N = 50 a track ranked 51st is
            // rejected here.
            if (_criteria.RequireInTheMostPlayedN != null)
            {
                // The cast assumes the N value fits in an int.
                if(!_library.Index.GetTracksByMostPlayed(_profileidguid, countable).IsInTopN(track, (int) _criteria.RequireInTheMostPlayedN))
                {
                    return false;
                }
            }

            if (_criteria.ExcludeInTheMostPlayedN != null)
            {
                // Same ranking as the require check; a track inside the top N is rejected.
                if(_library.Index.GetTracksByMostPlayed(_profileidguid, countable).IsInTopN(track, (int) _criteria.ExcludeInTheMostPlayedN))
                {
                    return false;
                }
            }

            if( _keytextfilter != null )
            {
                // The general text filter goes through the full track matcher, which can leave out
                // the main performer when the criteria ask for it.
                if(!LibraryUtils.MatchKeyTextFilter(_keytextfilter, track, _env, _criteria.TextFilterIgnoresMainPerformer))
                {
                    return false;
                }
            }

            // Track title text uses the fast matcher against the track's own filter key, with no
            // environment argument.
            if( _keytextfilter_tracktitle != null )
            {
                if(!LibraryUtils.MatchKeyTextFilterFast(_keytextfilter_tracktitle,track.FilterKey))
                {
                    return false;
                }
            }

            // Null unless the criteria give a path filter; the sort key was built once in the
            // constructor.
            if(_keytextfilter_path != null)
            {
                // The path filter is turned into a sort key in the constructor and must match the
                // track's path sort key exactly, not as a pattern.
                if(!LibraryUtils.ExactMatchKeyTextFilter(_keytextfilter_path, track.GetPathSortKey(_library)))
                {
                    return false;
                }
            }

            if (_keytextfilter_trackmainperformer != null)
            {
                // Starts false, so a track whose credits include no conductor, production or
                // performer entry fails this filter.
                bool foundmatch = false;
                foreach(LibraryCredit credit in track.Credits)
                {
                    // The main-performer text filter looks at conductor, production and performer
                    // credits alike; a track with no such credits fails.
                    if (credit.Type == Api.CreditType.Conductor || credit.Type == Api.CreditType.Production || credit.Type == Api.CreditType.Performer)
                    {
                        foundmatch = LibraryUtils.MatchKeyTextFilter(_keytextfilter_trackmainperformer, credit.Performer,_env);
                        if(foundmatch)
                        {
                            break;
                        }
                    }
                }
                if(!foundmatch)
                {
                    return false;
                }
            }

            if (_keytextfilter_trackcomposer != null)
            {
                // Only composer credits are tested; the loop stops at the first composer that
                // matches.
                bool foundmatch = false;
                foreach(LibraryCredit credit in track.Credits)
                {
                    if (credit.Type == Api.CreditType.Composer)
                    {
                        foundmatch = LibraryUtils.MatchKeyTextFilter(_keytextfilter_trackcomposer, credit.Performer,_env);
                        if(foundmatch)
                        {
                            break;
                        }
                    }
                }
                if(!foundmatch)
                {
                    return false;
                }
            }

			// Local, export and download support are plain track booleans using the same
			// Require/Exclude rule as the earlier flags.
			if(_criteria.RequireIsLocal && !track.IsLocal)
			{
				return false;
			}

			if(_criteria.ExcludeIsLocal && track.IsLocal)
			{
				return false;
			}

			if(_criteria.RequireIsExportSupported && !track.IsExportSupported)
			{
				return false;
			}

			if(_criteria.ExcludeIsExportSupported && track.IsExportSupported)
			{
				return false;
			}

			if(_criteria.RequireIsDownloadSupported && !track.IsDownloadSupported)
			{
				return false;
			}

			if(_criteria.ExcludeIsDownloadSupported && track.IsDownloadSupported)
			{
				return false;
			}

            // Availability is read from IsPlayable.
            if (_criteria.RequireIsAvailable && !track.IsPlayable)
            {
                return false;
            }

            if (_criteria.ExcludeIsAvailable && track.IsPlayable)
            {
                return false;
            }

            // A track counts as MQA when it has an MQA sample rate; a null rate means not MQA.
            if (_criteria.RequireIsMQA)
            {
                if (track.MQASampleRate == null)
                {
                    return false;
                }
            }

            if (_criteria.ExcludeIsMQA)
            {
                if (track.MQASampleRate != null)
                {
                    return false;
                }
            }
            
            // Lossless and lossy are separate properties, each with its own Require/Exclude pair,
            // so both pairs are checked.
            if (_criteria.RequireIsLossless && !track.IsLossless)
            {
                return false;
            }

            if (_criteria.ExcludeIsLossless && track.IsLossless)
            {
                return false;
            }

            if (_criteria.RequireIsLossy && !track.IsLossy)
            {
                return false;
            }

            if (_criteria.ExcludeIsLossy && track.IsLossy)
            {
                return false;
            }

            // The streaming-service flags follow the same pattern, one pair per service.
            if (_criteria.RequireIsTidal && !track.IsTidal)
            {
                return false;
            }

            if (_criteria.ExcludeIsTidal && track.IsTidal)
            {
                return false;
            }

            if (_criteria.RequireIsQobuz && !track.IsQobuz)
            {
                return false;
            }

            if (_criteria.ExcludeIsQobuz && track.IsQobuz)
            {
                return false;
            }

            // Uses the nullable int overload of _Contains, so a track without a sample rate fails
            // a non-empty require list and passes any exclude list.
            if (_criteria.RequireSampleRates.Count > 0 && !_Contains(_criteria.RequireSampleRates, track.SampleRate))
            {
                return false;
            }

            if (_criteria.ExcludeSampleRates.Count > 0 && _Contains(_criteria.ExcludeSampleRates, track.SampleRate))
            {
                return false;
            }

            // Bit-rate limits apply only to tracks with a lossy bit rate; lossless tracks pass
            // both bounds.
            if (track.LossyBitRate != null)
            {
                // For example, MinLossyBitRate = 128 rejects a track at 96; a track with no lossy
                // bit rate never reaches this check.
                if (_criteria.MinLossyBitRate != null && track.LossyBitRate < _criteria.MinLossyBitRate)
                {
                    return false;
                }

                if(_criteria.MaxLossyBitRate != null && track.LossyBitRate > _criteria.MaxLossyBitRate)
                {
                    return false;
                }
            }

            if(_criteria.MinLoudnessRange != null)
            {
                // A track without a loudness range value passes both loudness bounds.
                if(track.LoudnessRange != null && track.LoudnessRange.Value < _criteria.MinLoudnessRange.Value)
                {
                    return false;
                }
            }

            // Same as the minimum: a missing loudness range passes, and a value above the maximum
            // rejects.
            if(_criteria.MaxLoudnessRange != null)
            {
                if(track.LoudnessRange != null && track.LoudnessRange.Value > _criteria.MaxLoudnessRange.Value)
                {
                    return false;
                }
            }

            // Bit depth uses the same nullable int list test as sample rate.
            if (_criteria.RequireBitsPerSample.Count > 0 && !_Contains(_criteria.RequireBitsPerSample, track.BitsPerSample))
            {
                return false;
            }

            if (_criteria.ExcludeBitsPerSample.Count > 0 && _Contains(_criteria.ExcludeBitsPerSample, track.BitsPerSample))
            {
                return false;
            }

            // Channel layouts are compared as display strings through the string-list overload of
            // _Contains.
            if (_criteria.RequireChannelLayout.Count > 0 && !_Contains(_criteria.RequireChannelLayout, track.ChannelLayout))
            {
                return false;
            }

            if (_criteria.ExcludeChannelLayout.Count > 0 && _Contains(_criteria.ExcludeChannelLayout, track.ChannelLayout))
            {
                return false;
            }

            // A streaming-service track can also match a required format through the format mapped
            // from its content source, even when its own file format differs or is null.
            if (_criteria.RequireFileFormats.Count > 0 && !_Contains(_criteria.RequireFileFormats, track.ApiFileFormat) && !(track.ContentSource.IsServiceMedia() && _criteria.RequireFileFormats.Contains(track.ContentSource.StreamingSourceToFileFormat())))
            {
                return false;
            }

            // Mirrors the require check: the track is excluded if either its own format or the
            // format derived from its streaming source is in the list.
            if (_criteria.ExcludeFileFormats.Count > 0 && (_Contains(_criteria.ExcludeFileFormats, track.ApiFileFormat) || (track.ContentSource.IsServiceMedia() && _criteria.ExcludeFileFormats.Contains(track.ContentSource.StreamingSourceToFileFormat()))))
            {
                return false;
            }

            if (_criteria.MinPlayCount != null)
            {
                // With hidden tracks included the plain play count is used; otherwise the
                // aggregated count.
                if((_criteria.IncludeHidden ? track.GetPlayCount(_profileidguid) : track.GetPlayCountAggregated(_profileidguid)) < _criteria.MinPlayCount)
                {
                    return false;
                }
            }

            // Uses the same count choice as the minimum; for example, MaxPlayCount = 10 rejects a
            // track played 11 times.
            if(_criteria.MaxPlayCount != null)
            {
                if((_criteria.IncludeHidden ? track.GetPlayCount(_profileidguid) : track.GetPlayCountAggregated(_profileidguid)) > _criteria.MaxPlayCount)
                {
                    return false;
                }
            }

            // Directory matching is exact string equality against the track's clumping directory.
            if( _directory != null && _directory != track.ClumpingDirectory )
            {
                return false;
            }

            // The corrupt and identified flags use the same Require/Exclude rule as the other
            // track booleans.
            if(_criteria.RequireIsCorrupt && !track.IsCorrupt)
            {
                return false;
            }

            if(_criteria.ExcludeIsCorrupt && track.IsCorrupt)
            {
                return false;
            }

            if(_criteria.RequireIsIdentified && !track.IsIdentified)
            {
                return false;
            }

            if(_criteria.ExcludeIsIdentified && track.IsIdentified)
            {
                return false;
            }

			// Only reached when no active check rejected the track.
			return true;
		}

        /// <summary>
        /// Lite tracks are never accepted by this matcher.
        /// </summary>
        public bool Accepts(TrackLite track)
        {
            return false;
        }

        /// <summary>
        /// The two CheapSet overloads delegate to CheapSet.Intersects, so the argument order makes
        /// no difference to the result.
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
        /// With T constrained to class, == here is reference equality, so two distinct objects with
        /// equal content do not count as shared. The first shared item returns true, and an empty
        /// sequence on either side gives false.
        /// </summary>
        private bool _Intersects<T>(T[] otherset, IEnumerable<T> set) where T : class
        {
            foreach (T item in set)
            {
                foreach (T other in otherset)
                {
                    if (item == other)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Same nested scan as the overload above, with the parameters in the other order, so
        /// callers can pass either order.
        /// </summary>
        private bool _Intersects<T>(IEnumerable<T> set, T[] otherset) where T : class
        {
            foreach (T item in set)
            {
                foreach (T other in otherset)
                {
                    if (item == other)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Only credits whose type matches one of the given types take part; identity is compared
        /// by reference.
        /// </summary>
        private bool _Intersects(LibraryPerformer[] set, ShortList<LibraryCredit> otherset, Api.CreditType type, Api.CreditType type2, Api.CreditType type3)
        {
            // The outer loop walks credits and the inner loop walks performers; a credit of
            // another type is skipped for every performer, and the first reference match returns
            // true.
            for(int i = 0; i<otherset.Count; i++)
            {
                for(int j = 0; j<set.Length; j++)
                {
                    if (otherset[i].Type != type && otherset[i].Type != type2 && otherset[i].Type != type3)
                    {
                        continue;
                    }

                    if(set[j] == otherset[i].Performer)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Two-type form of the same scan: credits of any other type are ignored.
        /// </summary>
        private bool _Intersects(LibraryPerformer[] set, ShortList<LibraryCredit> otherset, Api.CreditType type, Api.CreditType type2)
        {
            for(int i = 0; i<otherset.Count; i++)
            {
                for(int j = 0; j<set.Length; j++)
                {
                    if (otherset[i].Type != type && otherset[i].Type != type2)
                    {
                        continue;
                    }

                    if(set[j] == otherset[i].Performer)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Single-type form; for example, passing Composer makes only composer credits count.
        /// </summary>
        private bool _Intersects(LibraryPerformer[] set, ShortList<LibraryCredit> otherset, Api.CreditType type)
        {
            for(int i = 0; i<otherset.Count; i++)
            {
                for(int j = 0; j<set.Length; j++)
                {
                    if (otherset[i].Type != type)
                    {
                        continue;
                    }

                    if(set[j] == otherset[i].Performer)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Channel layouts are matched by their display string, so entries in the list must use the
        /// same text form.
        /// </summary>
        private bool _Contains(IList<string> set, StreamChannelLayout layout)
        {
            // The layout is turned into a display string once, before the loop, instead of once
            // for each list entry.
            string layout_str = layout.ToDisplayString();

            foreach (string s in set)
            {
                if (s == layout_str)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A track with no format never matches a format list, whether required or excluded.
        /// </summary>
        private bool _Contains(IList<Api.FileFormat> set, Api.FileFormat? single)
        {
            if (single == null)
            {
                return false;
            }

            // Compares the stored format with the nullable argument through lifted equality; null
            // has already returned false above.
            foreach (Api.FileFormat item in set)
            {
                if (item == single)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A null value is never in the list, so a track with no sample rate or bit depth fails a
        /// required list and passes an excluded one.
        /// </summary>
        private bool _Contains(IList<int> set, int? single)
        {
            if (single == null)
            {
                return false;
            }

            // Same lifted comparison; an empty list returns false, though Accepts only calls this
            // after checking Count > 0.
            foreach (int item in set)
            {
                if (item == single)
                {
                    return true;
                }
            }

            return false;
        }

		/// <summary>
		/// Guid is a value type, so == compares the ids by value, not by reference.
		/// </summary>
		private bool _Contains(Guid[] set, Guid single)
		{	
			for(int i=0;i<set.Length;++i)
			{
				if(set[i] == single)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Returns true at the first element present in both arrays, compared by reference; an
		/// empty array on either side gives false.
		/// </summary>
		private bool _Intersects<T>(T[] set, T[] otherset) where T : class
		{
			// Nested scan with no early exit on empty arrays; a zero length on either side simply
			// skips the loops.
			for(int i=0;i<otherset.Length;++i)
			{
				for(int j=0;j<set.Length;++j)
				{
					if(set[j] == otherset[i])
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Membership is by reference, not by value equality.
		/// </summary>
		private bool _Contains<T>(T[] set, T single) where T : class
		{
			// A linear scan that stops at the first hit; a null single matches only a null element
			// in the array.
			for(int i = 0; i < set.Length; ++i)
			{
				if(set[i] == single)
				{
					return true;
				}
			}

			return false;
		}
	}
}
