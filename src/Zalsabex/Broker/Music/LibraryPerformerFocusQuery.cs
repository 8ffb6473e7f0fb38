/*
 * Decides which library performers a performer query returns, and in what order. The constructor
 * turns the request criteria into library objects once: places, countries, periods, genres, tags,
 * locations, year ranges and similar-performer sets. Perform walks the library's performers in the
 * comparer's order and keeps those that Accepts passes, so the result stays sorted. Accepts
 * rejects a few kinds of performer outright, then either lets everything else through or runs the
 * chained checks in _AcceptsFiltered. The class also reports its ordering and sort stability,
 * answers alphabetical-navigation lookups for name ordering, and builds a diagnostic key and
 * description from the criteria.
 */
using Zalsabex.Broker.Api;
using Zalsabex.Core.OrderedCache;
using Zalsabex.BitsManagement;
using Base;
using Eldelin;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Eldelin.Broker;
using Eldelin.Broker.Music;
using PerformerRelationshipType = Eldelin.Msg.Metadata.PerformerRelationshipType;

namespace Zalsabex.Broker.Music
  {

    /// <summary>
    /// Keeps no state per call after construction: all resolved filters are fixed in the
    /// constructor, so a changed criteria object needs a new instance.
    /// </summary>
    internal class LibraryPerformerFocusQuery : IQueryCriteria<LibraryPerformer>, IQueryAlphaIndexOf<LibraryPerformer>, IFilteredOrderedQueryCriteria<LibraryPerformer>, IDiagKeyedCriteria
      {
        /// <summary>
        /// Builds the key from the library, the profile id held in _env and the raw criteria, so
        /// two instances with equal inputs get the same bytes.
        /// </summary>
        public byte[] BuildDiagKeyBytes() { return MusicQueryShareKeys.Performer(_library, _env.ProfileId, _criteria); }

        /// <summary>
        /// Formats the requested ordering and direction together with the criteria; it reads the
        /// criteria, not the resolved arrays, so unresolved names still appear in it.
        /// </summary>
        public string DiagDescription { get { return MusicQueryShareKeys.Describe(_criteria.Ordering.Ordering, _criteria.Ordering.Direction, _criteria); } }

        /// <summary>
        /// Kept for the boolean flags and modes that _AcceptsFiltered reads directly; list-valued
        /// criteria are read through the resolved fields below.
        /// </summary>
        private readonly PerformerQueryCriteria _criteria;
        private readonly Library _library;
        /// <summary>
        /// Built once from the requested ordering and direction; Perform, Ordering, SortKeyChanged,
        /// SortIsPositionStable and SortedBase all share this one instance.
        /// </summary>
        private readonly IMutationAwareComparerProvider<ISortablePerformer> _comparer;
        /// <summary>
        /// Carries language, name-order preferences, library and profile into the comparer, the
        /// key-text filter and the localized sort keys used for alphabetical navigation.
        /// </summary>
        private readonly SortEnv _env;
        /// <summary>
        /// Profile id converted to a Guid for the per-profile favorite and banned lookups; _env
        /// keeps the original Sooid form.
        /// </summary>
        private readonly Guid _profileid;
        private readonly PerformerOrdering _ordering;
        /// <summary>
        /// Lowercased copy of the criteria substring, or null when the criteria has none; null
        /// turns the substring check off.
        /// </summary>
        private string _substring;

        /// <summary>
        /// Set only when TextFilter is non-empty; a null regex skips the key-text check entirely.
        /// </summary>
        private Regex _keytextfilter;
        /// <summary>
        /// These resolved arrays are never null after construction: an empty array means that
        /// criterion is off, and names the library cannot resolve are dropped rather than kept.
        /// </summary>
        private LibraryTag[] _requireperformertags;
        private LibraryTag[] _excludeperformertags;
        private LibraryTag[] _requirecomposertags;
        private LibraryTag[] _excludecomposertags;
        private LibraryPlace[] _requirebirthplaces;
        private LibraryPlace[] _excludebirthplaces;
        private LibraryPlace[] _requiredeathplaces;
        private LibraryPlace[] _excludedeathplaces;
        private LibraryCountry[] _requirecountries;
        private LibraryCountry[] _excludecountries;
        private LibraryPeriod[] _requireperiods;
        private LibraryPeriod[] _excludeperiods;
        private LibraryGenre[] _requiregenres;
        private LibraryGenre[] _excludegenres;
        private PerformerType[] _requiretypes;
        private PerformerType[] _excludetypes;
        /// <summary>
        /// Stays at its default unless the criteria gives a minimum or maximum year; the filter
        /// runs only when HasValue is true.
        /// </summary>
        private YearRangeValue _activeduring;
        private YearRangeValue _aliveduring;
        /// <summary>
        /// These three stay null unless SimilarToPerformers has entries; when it does, the
        /// constructor assigns all three together, possibly as empty arrays.
        /// </summary>
        private LibraryPerformer[] _similarperformers;
        private LibraryGenre[] _similarstyles;
        private LibraryGenre[] _similargenres;
        /// <summary>
        /// Location ids that resolved in the library; Accepts compares them with each track's
        /// StorageBackendId.
        /// </summary>
        private Guid[] _requirelocations;
        private Guid[] _excludelocations;
        /// <summary>
        /// Set when a required location cannot be resolved; Accepts then rejects every performer
        /// before any other check.
        /// </summary>
        private bool _forceempty;
        /// <summary>
        /// When true, Accepts applies only the fixed exclusions and skips _AcceptsFiltered.
        /// </summary>
        private readonly bool _passthrough;

        /// <summary>
        /// Reads _env, so it must only be called after _env has been built in the constructor.
        /// </summary>
        private IMutationAwareComparerProvider<ISortablePerformer> GetComparer(PerformerOrdering ordering, OrderingDirection direction) => ComparerFactory.CreatePerformerComparer(_env, ordering, direction);
        /// <summary>
        /// Initial value only; the constructor always replaces it with the direction the comparer
        /// factory reports.
        /// </summary>
        private readonly bool _asc = true;

        /// <summary>
        /// Returns true only when no criterion that _AcceptsFiltered checks is active. It reads the
        /// resolved arrays and the similar sets, so it must run after they are assigned; called
        /// earlier, the Length reads would hit null arrays. IncludeHidden and the Genres,
        /// BirthPlaces and other modes are not listed because they only change how an active
        /// criterion is checked. Any new check added to _AcceptsFiltered needs a matching term
        /// here, or passthrough would skip it.
        /// </summary>
        private bool _ComputeUnfiltered()
          {
            if (_criteria.RequireIsMainPerformer || _criteria.ExcludeIsMainPerformer ||
                _criteria.RequireIsConductor || _criteria.ExcludeIsConductor ||
                _criteria.RequireIsComposer || _criteria.ExcludeIsComposer ||
                _criteria.RequireIsClassicalComposer || _criteria.ExcludeIsClassicalComposer ||
                _requirelocations.Length != 0 || _excludelocations.Length != 0 ||
                _criteria.RequireIsFavorite || _criteria.ExcludeIsFavorite ||
                _criteria.RequireIsBanned || _criteria.ExcludeIsBanned ||
                _substring != null || _keytextfilter != null ||
                _requiregenres.Length != 0 || _excludegenres.Length != 0 ||
                _requirebirthplaces.Length != 0 || _excludebirthplaces.Length != 0 ||
                _requiredeathplaces.Length != 0 || _excludedeathplaces.Length != 0 ||
                _requirecountries.Length != 0 || _excludecountries.Length != 0 ||
                _requireperiods.Length != 0 || _excludeperiods.Length != 0 ||
                _requiretypes.Length != 0 || _excludetypes.Length != 0 ||
                _activeduring.HasValue || _aliveduring.HasValue ||
                _criteria.RequireHasGenres || _criteria.ExcludeHasGenres ||
                _criteria.MinAlbumCount != null || _criteria.MaxAlbumCount != null ||
                _requireperformertags.Length != 0 || _excludeperformertags.Length != 0 ||
                _requirecomposertags.Length != 0 || _excludecomposertags.Length != 0 ||
                _criteria.RequireIsExportSupported || _criteria.ExcludeIsExportSupported ||
                _criteria.RequireIsComposerExportSupported || _criteria.ExcludeIsComposerExportSupported ||
                _similarperformers != null || _similarstyles != null || _similargenres != null)
              {
                return false;
              }
            return true;
          }

        /// <summary>
        /// Order matters here: _env comes first because GetComparer and the key-text filter use it,
        /// and _passthrough comes last because it reads every resolved field.
        /// </summary>
        public LibraryPerformerFocusQuery(Library library, Sooid profileid, PerformerQueryCriteria criteria)
          {
            _criteria = criteria;
            _library = library;
            // Holds the Sooid profile id, unlike _profileid, which holds the Guid form.
            _env = new SortEnv()
              {
                Language = _criteria.UiLanguage,
                Library = _library,
                OrderComposersByLastFirstName = _criteria.Ordering.OrderComposersByLastFirstName,
                OrderByLastFirstName = _criteria.Ordering.OrderByLastFirstName,
                LanguagePreferences = _criteria.LanguagePreferences,
                ProfileId = profileid,
              };
            // Favorite and banned checks take this Guid form of the profile id.
            _profileid = profileid.ToProfileGuid();
            _comparer = GetComparer(_criteria.Ordering.Ordering, _criteria.Ordering.Direction);
            _ordering = criteria.Ordering.Ordering;
            // Asks the factory rather than reading Direction directly, because whether the result
            // runs ascending depends on the ordering as well as the requested direction.
            _asc = ComparerFactory.GetPerformerComparerIsAscending(criteria.Ordering.Ordering, criteria.Ordering.Direction);
            // _AcceptsFiltered passes this value to ContainsInnerStringMustBeLowercase, so it is
            // lowercased once here with the invariant culture instead of once per performer.
            _substring = _criteria.Substring == null ? null : _criteria.Substring.ToLowerInvariant();
            // Both null and empty text leave _keytextfilter null, so an empty filter string
            // matches every performer rather than none.
            if (!string.IsNullOrEmpty(_criteria.TextFilter))
              {
                _keytextfilter = LibraryUtils.GenerateKeyTextFilter(criteria.TextFilter);
              }
            // Unknown places are filtered out. For example, with two required birthplaces where
            // only one resolves, the check uses just the one that resolved; if neither resolves,
            // the array is empty and the criterion is off.
            _requirebirthplaces = _criteria.RequireBirthPlaces.Select(birthplace => _library.GetPlace(birthplace)).Where(x => x != null).ToArray();
            _excludebirthplaces = _criteria.ExcludeBirthPlaces.Select(birthplace => _library.GetPlace(birthplace)).Where(x => x != null).ToArray();
            _requiredeathplaces = _criteria.RequireDeathPlaces.Select(deathplace => _library.GetPlace(deathplace)).Where(x => x != null).ToArray();
            _excludedeathplaces = _criteria.ExcludeDeathPlaces.Select(deathplace => _library.GetPlace(deathplace)).Where(x => x != null).ToArray();
            _requirecountries = _criteria.RequireCountries.Select(country => _library.GetCountry(country)).Where(x => x != null).ToArray();
            _excludecountries = _criteria.ExcludeCountries.Select(country => _library.GetCountry(country)).Where(x => x != null).ToArray();
            _requireperiods = _criteria.RequirePeriods.Select(period => _library.GetPeriod(period)).Where(x => x != null).ToArray();
            _excludeperiods = _criteria.ExcludePeriods.Select(period => _library.GetPeriod(period)).Where(x => x != null).ToArray();
            // Types are copied as given, with no lookup, so every requested type takes part in the
            // check.
            _requiretypes = _criteria.RequireTypes.ToArray();
            _excludetypes = _criteria.ExcludeTypes.ToArray();
            // Names from the plain list and from the genre objects go to GetGenres together;
            // Distinct applies only to the object names before they are appended.
            _requiregenres = _library.GetGenres(criteria.RequireGenres.Concat(criteria.RequireGenreObjects.Select(x => x.Name).Distinct()));
            _excludegenres = _library.GetGenres(criteria.ExcludeGenres.Concat(criteria.ExcludeGenreObjects.Select(x => x.Name).Distinct()));
            // An open end becomes an extreme value. For example, MaxYearActive 1970 with no
            // minimum gives the range Int32.MinValue to 1970, which overlaps any performer active
            // in or before 1970.
            if (_criteria.MinYearActive != null || _criteria.MaxYearActive != null)
              {
                _activeduring = YearRangeValue.FromStartEnd(_criteria.MinYearActive ?? Int32.MinValue, _criteria.MaxYearActive ?? Int32.MaxValue);
              }
            if (_criteria.MinYearAlive != null || _criteria.MaxYearAlive != null)
              {
                _aliveduring = YearRangeValue.FromStartEnd(_criteria.MinYearAlive ?? Int32.MinValue, _criteria.MaxYearAlive ?? Int32.MaxValue);
              }
            // Performer tags and composer tags are resolved separately because _AcceptsFiltered
            // tests them with AcceptsPerformer and AcceptsComposer.
            _requireperformertags = _library.GetTags(criteria.RequirePerformerTags).ToArray();
            _excludeperformertags = _library.GetTags(criteria.ExcludePerformerTags).ToArray();
            _requirecomposertags = _library.GetTags(criteria.RequireComposerTags).ToArray();
            _excludecomposertags = _library.GetTags(criteria.ExcludeComposerTags).ToArray();
            // HashSets remove duplicates when several similar performers share genres or related
            // performers.
            if (criteria.SimilarToPerformers.Count > 0)
              {
                // We're using a bunch of different ways to choose similar performers, and TrackQuery and we'll AND them together.  We only want to deliver one
                // piece of data though, since one AND is the result of a lot of ORs... so, we'll build up sets of perfomers and genres that could match any genre
                // but be careful because they're two different sets - genre must fit either in one or the other, can't flit between the two.
                var similargenres = new HashSet<LibraryGenre>();
                var similarstyles = new HashSet<LibraryGenre>();
                var similarperformers = new HashSet<LibraryPerformer>();

                foreach (var otherperformer in criteria.SimilarToPerformers)
                  {
                    // Unknown ids and performers without references add nothing to any of the
                    // three sets.
                    var p = _library.GetPerformerById(otherperformer.PerformerId, false, false);
                    if (p != null && p.HasReferences)
                      {
                        // This is for TrackQuery; but if I have a representative album (not a bonus disc or whatnot) then I can be used by the other two
                        var a = RadioUtils.GetPrimaryAlbum(profileid, p.MainAlbums);
                        if (a != null)
                          {
                            // Top-level genres and non-top-level genres go to different sets,
                            // matching the two separate checks near the end of _AcceptsFiltered.
                            foreach (var g in p.Genres)
                              {
                                if (g.IsToplevel)
                                  {
                                    similargenres.Add(g);
                                  }
                                else
                                  {
                                    similarstyles.Add(g);
                                  }
                              }
                          }

                        // This is for Performer queries; I just need to get his relationships and then I'm done
                        PerformerData pdata;
                        // Relationships come from the library database record; if the lookup
                        // fails, this performer adds no related performers.
                        if (_library.Database.TryGetValue(p.PerformerId, out pdata, true))
                          {
                            foreach (var rel in pdata.Relationships)
                              {
                                // Only conducted, associated-with and member-of relationships count as
                                // similar. Related performers with no references are skipped
                                // because Accepts would reject them anyway.
                                switch (rel.RelationshipType)
                                  {
                                    case PerformerRelationshipType.Conducted:
                                    case PerformerRelationshipType.IsAssociatedWith:
                                    case PerformerRelationshipType.MemberOf:
                                      var relp = _library.GetPerformerById(rel.PerformerId, false, false);
                                      if (relp != null && relp.HasReferences)
                                        similarperformers.Add(relp);
                                      break;
                                  }
                              }
                          }
                      }
                  }

                // Assigned even when the sets are empty; a non-null but empty _similarperformers
                // makes _AcceptsFiltered reject every performer.
                this._similarstyles = similarstyles.ToArray();
                this._similargenres = similargenres.ToArray();
                this._similarperformers = similarperformers.ToArray();
              }
            // Unknown location ids are dropped here, so the length comparison below shows whether
            // any required id failed to resolve.
            _requirelocations = criteria.RequireLocations.Select(x => _library.GetLocation(x.LocationId)).Where(x => x != null).Select(x => x.LocationId).ToArray();
            _excludelocations = criteria.ExcludeLocations.Select(x => _library.GetLocation(x.LocationId)).Where(x => x != null).Select(x => x.LocationId).ToArray();
            // If any required location failed to resolve, the criterion is
            // unsatisfiable, so force an empty result.
            if (_requirelocations.Length != criteria.RequireLocations.Count)
              {
                _forceempty = true;
              }

            // When the named bit is set to true, passthrough stays off and every performer goes
            // through _AcceptsFiltered even when no criterion is active.
            _passthrough = !Bits.Get("zalsabex.broker.core.rrd1354_legacy").GetBool(false) && _ComputeUnfiltered();
            // Logs the passthrough decision only when query tracing is on.
            if (QueryManager.Trace)
              {
                Log.WriteInfo("[matcher] LibraryPerformerFocusQuery passthrough=" + _passthrough);
              }
          }


        /// <summary>
        /// The forced-empty flag and the three fixed exclusions run before the passthrough
        /// shortcut, so they hold even when no other criterion is active.
        /// </summary>
        public bool Accepts(LibraryPerformer performer)
          {
            if (_forceempty)
              {
                return false;
              }

            // weed out fake performers.  These are the ones that aren't mentioned by any of the albums at all.  They're just strings
            // so they can't be considered anything at all, can't be searched for, etc.  The Zalsabex Broker doesn't currently generate 
            // these kinda performers at all; they used to be used when representing the "artist" line in Tracks, but since that was removed
            // they haven't been used, and were cleaned up when we migrated to the new metadata engine anyway.
            if (!performer.HasReferences)
              {
                return false;
              }

            // Exclude the Various Artists pseudo-performer.
            if (performer.IsVariousArtists)
              {
                return false;
              }

            // Exclude name-only performers: credit placeholders we only know by
            // name, not actual performers.
            if (performer.IsNameOnly)
              {
                return false;
              }

            // Safe to return here only because _ComputeUnfiltered found no active criterion for
            // _AcceptsFiltered to check.
            if (_passthrough)
              {
                return true;
              }

            return _AcceptsFiltered(performer);
          }

        /// <summary>
        /// Runs every active criterion in turn and returns false at the first one that fails, so
        /// the criteria combine with AND. Within one criterion, the mode decides whether required
        /// values combine with AND or OR.
        /// </summary>
        private bool _AcceptsFiltered(LibraryPerformer performer)
          {
            // IncludeHidden decides which album count the main-performer checks read; the
            // album-count limits further down make the same choice.
            if (_criteria.IncludeHidden)
              {
                if (_criteria.RequireIsMainPerformer)
                  {
                    if (performer.MainPerformerAlbumCountIncludingHidden == 0)
                      {
                        return false;
                      }
                  }
                if (_criteria.ExcludeIsMainPerformer)
                  {
                    if (performer.MainPerformerAlbumCountIncludingHidden > 0)
                      {
                        return false;
                      }
                  }
              }
            else
              {
                if (_criteria.RequireIsMainPerformer)
                  {
                    if (performer.MainPerformerAlbumCount == 0)
                      {
                        return false;
                      }
                  }
                if (_criteria.ExcludeIsMainPerformer)
                  {
                    if (performer.MainPerformerAlbumCount > 0)
                      {
                        return false;
                      }
                  }
              }
            // ************************************************************************
            // * YO! You must keep the corresponding fast path up to date with this code.
            // ************************************************************************

            if (_criteria.RequireIsConductor)
              {
                if (!performer.IsConductor)
                  {
                    return false;
                  }
              }
            if (_criteria.ExcludeIsConductor)
              {
                if (performer.IsConductor)
                  {
                    return false;
                  }
              }
            // Composer checks read IsComposer alone, while the classical-composer checks below
            // need IsComposer and IsClassicalComposer together.
            if (_criteria.RequireIsComposer)
              {
                if (!performer.IsComposer)
                  {
                    return false;
                  }
              }
            if (_criteria.ExcludeIsComposer)
              {
                if (performer.IsComposer)
                  {
                    return false;
                  }
              }
            // Requiring a classical composer rejects a performer unless both flags hold; excluding
            // one rejects only when both hold, so a classical flag without IsComposer passes the
            // exclusion.
            if (_criteria.RequireIsClassicalComposer)
              {
                if (!performer.IsComposer || !performer.IsClassicalComposer)
                  {
                    return false;
                  }
              }
            if (_criteria.ExcludeIsClassicalComposer)
              {
                if (performer.IsComposer && performer.IsClassicalComposer)
                  {
                    return false;
                  }
              }
            // With RequireIsComposer, location checks look at the composed tracks; otherwise they
            // look at the performer's own tracks. A required location needs at least one matching
            // track, and any single track on an excluded location rejects the performer.
            if (_criteria.RequireIsComposer)
              {
                if (_requirelocations.Length != 0)
                  {
                    if (!performer.ComposedTracks.Any(track => _Contains(_requirelocations, track.StorageBackendId)))
                      {
                        return false;
                      }
                  }
                if (_excludelocations.Length != 0)
                  {
                    if (performer.ComposedTracks.Any(track => _Contains(_excludelocations, track.StorageBackendId)))
                      {
                        return false;
                      }
                  }
              }
            else
              {
                if (_requirelocations.Length != 0)
                  {
                    if (!performer.Tracks.Any(track => _Contains(_requirelocations, track.StorageBackendId)))
                      {
                        return false;
                      }
                  }
                if (_excludelocations.Length != 0)
                  {
                    if (performer.Tracks.Any(track => _Contains(_excludelocations, track.StorageBackendId)))
                      {
                        return false;
                      }
                  }
              }
            // Favorite and banned state is per profile, looked up with the Guid form of the
            // profile id.
            if (_criteria.RequireIsFavorite)
              {
                if (!performer.GetIsFavorite(_profileid))
                  {
                    return false;
                  }
              }
            if (_criteria.ExcludeIsFavorite)
              {
                if (performer.GetIsFavorite(_profileid))
                  {
                    return false;
                  }
              }
            if (_criteria.RequireIsBanned)
              {
                if (!performer.GetIsBanned(_profileid))
                  {
                    return false;
                  }
              }
            if (_criteria.ExcludeIsBanned)
              {
                if (performer.GetIsBanned(_profileid))
                  {
                    return false;
                  }
              }
            // Matches the lowercased substring against the performer's Name; this check does not
            // use _env.
            if (_substring != null)
              {
                if (!performer.Name.ContainsInnerStringMustBeLowercase(_substring))
                  {
                    return false;
                  }
              }
            // The regex is checked through LibraryUtils, which also receives _env.
            if (_keytextfilter != null)
              {
                if (!LibraryUtils.MatchKeyTextFilter(_keytextfilter, performer, _env))
                  {
                    return false;
                  }
              }

            // WithAncestry is called again for every genre tested. In And mode every required
            // genre must be found, in the other mode any one is enough; the exclusion check is the
            // same in both modes.
            if (_criteria.GenresMode == CriteriaMode.And)
              {
                if (_requiregenres.Length != 0)
                  {
                    if (!_requiregenres.All(x => performer.Genres.WithAncestry().Contains(x)))
                      {
                        return false;
                      }
                  }
                if (_excludegenres.Length != 0)
                  {
                    if (_excludegenres.Any(x => performer.Genres.WithAncestry().Contains(x)))
                      {
                        return false;
                      }
                  }
              }
            else
              {
                if (_requiregenres.Length != 0)
                  {
                    if (!_requiregenres.Any(x => performer.Genres.WithAncestry().Contains(x)))
                      {
                        return false;
                      }
                  }
                if (_excludegenres.Length != 0)
                  {
                    if (_excludegenres.Any(x => performer.Genres.WithAncestry().Contains(x)))
                      {
                        return false;
                      }
                  }
              }
            // Each performer has one BirthPlace, so And mode with two different required places
            // rejects everyone, while the other mode accepts a match with any of them. Exclusion
            // is the same in both modes.
            if (_criteria.BirthPlacesMode == CriteriaMode.And)
              {
                if (_requirebirthplaces.Length != 0)
                  {
                    if (!_requirebirthplaces.All(x => x == performer.BirthPlace))
                      {
                        return false;
                      }
                  }
                if (_excludebirthplaces.Length != 0)
                  {
                    if (_excludebirthplaces.Any(x => x == performer.BirthPlace))
                      {
                        return false;
                      }
                  }
              }
            else
              {
                if (_requirebirthplaces.Length != 0)
                  {
                    if (!_requirebirthplaces.Any(x => x == performer.BirthPlace))
                      {
                        return false;
                      }
                  }
                if (_excludebirthplaces.Length != 0)
                  {
                    if (_excludebirthplaces.Any(x => x == performer.BirthPlace))
                      {
                        return false;
                      }
                  }
              }
            // Same scheme as birthplaces: And mode with more than one distinct required death
            // place can never match a performer's single DeathPlace.
            if (_criteria.DeathPlacesMode == CriteriaMode.And)
              {
                if (_requiredeathplaces.Length != 0)
                  {
                    if (!_requiredeathplaces.All(x => x == performer.DeathPlace))
                      {
                        return false;
                      }
                  }
                if (_excludedeathplaces.Length != 0)
                  {
                    if (_excludedeathplaces.Any(x => x == performer.DeathPlace))
                      {
                        return false;
                      }
                  }
              }
            else
              {
                if (_requiredeathplaces.Length != 0)
                  {
                    if (!_requiredeathplaces.Any(x => x == performer.DeathPlace))
                      {
                        return false;
                      }
                  }
                if (_excludedeathplaces.Length != 0)
                  {
                    if (_excludedeathplaces.Any(x => x == performer.DeathPlace))
                      {
                        return false;
                      }
                  }
              }
            // Same scheme again: the performer's single Country is compared with == against the
            // resolved countries.
            if (_criteria.CountriesMode == CriteriaMode.And)
              {
                if (_requirecountries.Length != 0)
                  {
                    if (!_requirecountries.All(x => x == performer.Country))
                      {
                        return false;
                      }
                  }
                if (_excludecountries.Length != 0)
                  {
                    if (_excludecountries.Any(x => x == performer.Country))
                      {
                        return false;
                      }
                  }
              }
            else
              {
                if (_requirecountries.Length != 0)
                  {
                    if (!_requirecountries.Any(x => x == performer.Country))
                      {
                        return false;
                      }
                  }
                if (_excludecountries.Length != 0)
                  {
                    if (_excludecountries.Any(x => x == performer.Country))
                      {
                        return false;
                      }
                  }
              }
            // Periods is a collection, so And mode here can pass with several required periods,
            // unlike the single-valued place and country checks.
            if (_criteria.PeriodsMode == CriteriaMode.And)
              {
                if (_requireperiods.Length != 0)
                  {
                    if (!_requireperiods.All(x => performer.Periods.Contains(x)))
                      {
                        return false;
                      }
                  }
                if (_excludeperiods.Length != 0)
                  {
                    if (_excludeperiods.Any(x => performer.Periods.Contains(x)))
                      {
                        return false;
                      }
                  }
              }
            else
              {
                if (_requireperiods.Length != 0)
                  {
                    if (!_requireperiods.Any(x => performer.Periods.Contains(x)))
                      {
                        return false;
                      }
                  }
                if (_excludeperiods.Length != 0)
                  {
                    if (_excludeperiods.Any(x => performer.Periods.Contains(x)))
                      {
                        return false;
                      }
                  }
              }
            // Type checks have no mode: a required list means any one of the types, and an
            // excluded list rejects on any match.
            if (_requiretypes.Length != 0)
              {
                if (!_Contains(_requiretypes, performer.Type))
                  {
                    return false;
                  }
              }
            if (_excludetypes.Length != 0)
              {
                if (_Contains(_excludetypes, performer.Type))
                  {
                    return false;
                  }
              }
            // A performer without a known active range fails, because _Overlap returns false when
            // either range has no value.
            if (_activeduring.HasValue)
              {
                if (!_Overlap(_activeduring, performer.YearsActive))
                  {
                    return false;
                  }
              }
            if (_aliveduring.HasValue)
              {
                if (!_Overlap(_aliveduring, performer.YearsAlive))
                  {
                    return false;
                  }
              }
            // Tests the performer's own genres directly, without WithAncestry.
            if (_criteria.RequireHasGenres)
              {
                if (!performer.Genres.Any())
                  {
                    return false;
                  }
              }
            if (_criteria.ExcludeHasGenres)
              {
                if (performer.Genres.Any())
                  {
                    return false;
                  }
              }
            // Both limits are inclusive. For example, MinAlbumCount 2 rejects a performer with one
            // main album and accepts one with two.
            if (_criteria.MinAlbumCount != null)
              {
                int count = _criteria.IncludeHidden ? performer.MainPerformerAlbumCountIncludingHidden : performer.MainPerformerAlbumCount;
                if (count < _criteria.MinAlbumCount.Value)
                  {
                    return false;
                  }
              }
            if (_criteria.MaxAlbumCount != null)
              {
                int count = _criteria.IncludeHidden ? performer.MainPerformerAlbumCountIncludingHidden : performer.MainPerformerAlbumCount;
                if (count > _criteria.MaxAlbumCount.Value)
                  {
                    return false;
                  }
              }
            // Required tags need only one tag to accept the performer; any single excluded tag
            // that accepts it rejects it.
            if (_requireperformertags.Length != 0)
              {
                if (!_requireperformertags.Any(x => x.AcceptsPerformer(performer)))
                  {
                    return false;
                  }
              }
            if (_excludeperformertags.Length != 0)
              {
                if (_excludeperformertags.Any(x => x.AcceptsPerformer(performer)))
                  {
                    return false;
                  }
              }
            if (_requirecomposertags.Length != 0)
              {
                if (!_requirecomposertags.Any(x => x.AcceptsComposer(performer)))
                  {
                    return false;
                  }
              }
            if (_excludecomposertags.Length != 0)
              {
                if (_excludecomposertags.Any(x => x.AcceptsComposer(performer)))
                  {
                    return false;
                  }
              }
            // Export-support and composer-export-support are separate flags, each with its own
            // require and exclude option.
            if (_criteria.RequireIsExportSupported)
              {
                if (!performer.IsExportSupported)
                  {
                    return false;
                  }
              }
            if (_criteria.ExcludeIsExportSupported)
              {
                if (performer.IsExportSupported)
                  {
                    return false;
                  }
              }
            if (_criteria.RequireIsComposerExportSupported)
              {
                if (!performer.IsComposerExportSupported)
                  {
                    return false;
                  }
              }
            if (_criteria.ExcludeIsComposerExportSupported)
              {
                if (performer.IsComposerExportSupported)
                  {
                    return false;
                  }
              }
            // _similarperformers takes priority. Because the constructor assigns all three similar
            // sets together, the style and genre branches below only run when _similarperformers
            // is null.
            if (_similarperformers != null)
              {
                if (!_Contains(_similarperformers, performer))
                  {
                    return false;
                  }
              }
            else if (_similarstyles != null)
              {
                // Collects non-top-level genres from every main album, with duplicates kept, and
                // accepts if any one is also among the similar styles.
                var x = new List<LibraryGenre>();
                foreach (var a in performer.MainAlbums)
                  {
                    x.AddRange(a.Genres.Where(x => !x.IsToplevel));
                  }
                if (!_Intersects(_similarstyles, x.ToArray()))
                  {
                    return false;
                  }
              }
            // Uses every genre of every main album, top-level or not, and accepts on any overlap
            // with the similar genres.
            if (_similarperformers == null && _similargenres != null)
              {
                var x = new List<LibraryGenre>();
                foreach (var a in performer.MainAlbums)
                  {
                    x.AddRange(a.Genres);
                  }
                if (!_Intersects(_similargenres, x.ToArray()))
                  {
                    return false;
                  }
              }
            return true;
          }

        /// <summary>
        /// Alphabetical navigation only makes sense when results are sorted by name, so any other
        /// ordering throws; the helper reads each performer's localized sort key built with _env.
        /// </summary>
        public IList<HistogramItem<char>> AlphaNavNextChars(IEnumerable<LibraryPerformer> performers, IList<IList<char>> prefix)
          {
            if (_ordering == PerformerOrdering.Name)
              {
                return FocusUtil.AlphaNavNextCharsHelper(performers, prefix, performer => performer.GetLocalizedSortKey(_env));
              }
            throw new InvalidOperationException();
          }

        /// <summary>
        /// _asc tells the helper which way the name keys run, so the search matches the order
        /// Perform produced.
        /// </summary>
        public int? AlphaNavIndexOf(IEnumerable<LibraryPerformer> performers, IList<IList<char>> prefix)
          {
            if (_ordering == PerformerOrdering.Name)
              {
                return FocusUtil.AlphaNavIndexOfHelper(performers, prefix, _asc, performer => performer.GetLocalizedSortKey(_env));
              }
            throw new InvalidOperationException();
          }

        /// <summary>
        /// Same name-ordering rule as the navigation methods; mode and value go to the helper
        /// unchanged.
        /// </summary>
        public int? AlphaIndexOf(IEnumerable<LibraryPerformer> performers, AlphaIndexOfMode mode, string value)
          {
            if (_ordering == PerformerOrdering.Name)
              {
                return FocusUtil.AlphaIndexOfHelper(performers, value, _asc, mode, performer => performer.GetLocalizedSortKey(_env));
              }
            throw new InvalidOperationException();
          }

        /// <summary>
        /// Walks the whole ordered sequence once and keeps the order, so the list is sorted by
        /// _comparer without a second sort.
        /// </summary>
        public List<LibraryPerformer> Perform()
          {
            var r = new List<LibraryPerformer>();

            // ************************************************************************
            // * YO! You must keep the corresponding fast path up to date with this code.
            // ************************************************************************

            foreach (var performer in _library.Index.GetOrderedPerformers(_comparer))
              {
                // Goes through Accepts rather than _AcceptsFiltered, so the forced-empty flag, the
                // fixed exclusions and the passthrough shortcut all apply.
                if (this.Accepts(performer))
                  {
                    r.Add(performer);
                  }
              }
            return r;
          }

        /// <summary>
        /// Both CheapSet overloads hand the work to CheapSet.Intersects with the array.
        /// </summary>
        private bool _Intersects<T>(T[] set, CheapSet<T> otherset) where T : class
          {
            return otherset.Intersects(set);
          }

        private bool _Intersects<T>(CheapSet<T> set, T[] otherset) where T : class
          {
            return set.Intersects(otherset);
          }

        /// <summary>
        /// The array overloads use nested loops, which cost the product of both sizes, and compare
        /// with == on a class type, which is reference equality.
        /// </summary>
        private bool _Intersects<T>(T[] otherset, IEnumerable<T> set) where T : class
          {
            foreach (var a in set)
              {
                foreach (var b in otherset)
                  {
                    if (a == b)
                      {
                        return true;
                      }
                  }
              }
            return false;
          }

        private bool _Intersects<T>(IEnumerable<T> set, T[] otherset) where T : class
          {
            foreach (var a in set)
              {
                foreach (var b in otherset)
                  {
                    if (a == b)
                      {
                        return true;
                      }
                  }
              }
            return false;
          }

        /// <summary>
        /// Returns false as soon as either array is empty, because the loops never run.
        /// </summary>
        private bool _Intersects<T>(T[] set, T[] otherset) where T : class
          {
            for (int i = 0; i < otherset.Length; i++)
              {
                for (int j = 0; j < set.Length; j++)
                  {
                    if (set[j] == otherset[i])
                      {
                        return true;
                      }
                  }
              }
            return false;
          }

        /// <summary>
        /// Linear scan; an empty set returns false.
        /// </summary>
        private bool _Contains(Guid[] set, Guid single)
          {
            for (int i = 0; i < set.Length; i++)
              {
                if (set[i] == single)
                  return true;
              }
            return false;
          }

        /// <summary>
        /// r1 is the requested range, r2 the performer's. The four tests cover an end of one range
        /// falling inside the other, which also catches containment. For example, requested 1960 to
        /// 1970 and performer 1965 to 1980 overlap through 1970; 1950 to 1955 against 1960 to 1970
        /// matches no test; 1900 to 2000 against 1960 to 1970 matches through 1960.
        /// </summary>
        private bool _Overlap(YearRangeValue r1, YearRangeValue r2)
          {
            if (!r2.HasValue || !r1.HasValue) return false;
            if (r1.StartYear >= r2.StartYear && r1.StartYear <= r2.EndYear) return true;
            if (r1.EndYear >= r2.StartYear && r1.EndYear <= r2.EndYear) return true;
            if (r2.StartYear >= r1.StartYear && r2.StartYear <= r1.EndYear) return true;
            if (r2.EndYear >= r1.StartYear && r2.EndYear <= r1.EndYear) return true;
            return false;
          }

        #region IQueryCriteria<LibraryPerformer> Members

        /// <summary>
        /// Exposes the same comparer instance that Perform and SortedBase use.
        /// </summary>
        public IComparer<LibraryPerformer> Ordering
          {
            get { return _comparer; }
          }

        /// <summary>
        /// Hands out the comparer's HasChanged delegate, so callers can tell when a performer's
        /// sort key has changed.
        /// </summary>
        public Func<LibraryPerformer, bool> SortKeyChanged { get { return _comparer.CompiledComparer.HasChanged; } }

        /// <summary>
        /// True only when the comparer instance implements IPositionStableOnMutation.
        /// </summary>
        public bool SortIsPositionStable { get { return _comparer is IPositionStableOnMutation; } }

        /// <summary>
        /// The full, unfiltered ordered sequence; callers still have to apply Accepts themselves.
        /// </summary>
        public IEnumerable<LibraryPerformer> SortedBase { get { return _library.Index.GetOrderedPerformers(_comparer); } }

        /// <summary>
        /// No sort-independent upper bound apart from the whole artist set, which
        /// defeats the point of the morphable cache.
        /// </summary>
        public int? EstimatedMaximumCount { get { return null; } }

        /// <summary>
        /// The resolved filter arrays are built once in the constructor and are not refreshed here.
        /// </summary>
        public void NotifyEndUpdates() { }

        #endregion

        /// <summary>
        /// Used for the required and excluded type lists; compares with ==.
        /// </summary>
        private bool _Contains(PerformerType[] set, PerformerType single)
          {
            for (int i = 0; i < set.Length; i++)
              {
                if (set[i] == single)
                  return true;
              }
            return false;
          }

        /// <summary>
        /// A null value never matches, so a null single returns false even if the set holds a null.
        /// </summary>
        private bool _Contains<T>(T[] set, T single) where T : class
          {
            if (single == null) return false;
            for (int i = 0; i < set.Length; i++)
              {
                if (set[i] == single)
                  return true;
              }
            return false;
          }
      }
  }
