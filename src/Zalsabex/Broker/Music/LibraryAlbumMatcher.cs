/*
 * Decides whether each library album satisfies an album query's criteria. The constructor turns
 * the criteria into ready-to-test state: it looks names and ids up as library objects, turns day
 * counts into cutoff times and builds a similarity profile from reference albums. At the end it
 * works out whether any filter is active at all. Accepts then checks each album against that
 * state. Criteria that can never be met set a flag that rejects every album. If nothing filters,
 * only the hidden state is checked; otherwise _AcceptsFiltered runs its checks in turn and returns
 * false at the first one that fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Zalsabex.Broker.Api;
using Bits = Zalsabex.BitsManagement.Bits;
using Zalsabex.Audio;
using AlbumRelationshipType = Eldelin.Msg.Metadata.AlbumRelationshipType;

namespace Zalsabex.Broker.Music {
   /// <summary>
   /// One instance serves one query. All lookups and cutoff times are fixed at construction, so
   /// each Accepts call only reads fields and the album.
   /// </summary>
   internal class LibraryAlbumMatcher {
      /// <summary>
      /// Profile key taken from the Sooid through ToProfileGuid. It selects the per-profile
      /// favorite, banned, rating, last-play and most-played data used by the filters.
      /// </summary>
      private readonly Guid _profileid;
      private readonly Library _library;

      private readonly bool _requirerefs;

      /// <summary>
      /// Flags, modes and numeric bounds are read from the criteria at match time rather than
      /// copied into fields. Only values that need lookup or conversion get their own field below.
      /// </summary>
      private AlbumQueryCriteria _criteria;
      private readonly SortEnv _env;
      /// <summary>
      /// The performer arrays hold only the ids the library resolved; ids it cannot find are
      /// dropped. For each required list, the constructor compares the resolved length with the
      /// criteria count to detect a lost id.
      /// </summary>
      private readonly LibraryPerformer[] _requiremainperformers;
      private readonly LibraryPerformer[] _excludemainperformers;
      private readonly LibraryTag[] _requiretags;
      private readonly LibraryTag[] _excludetags;
      private readonly LibraryLabel[] _requirelabels;
      private readonly LibraryLabel[] _excludelabels;
      private readonly LibraryGenre[] _requiregenres;
      private readonly LibraryGenre[] _excludegenres;
      private readonly LibraryPerformer[] _requireperformers;
      private readonly LibraryPerformer[] _excludeperformers;
      private readonly LibraryPerformer[] _requireproduction;
      private readonly LibraryPerformer[] _excludeproduction;
      private readonly LibraryPerformer[] _requirecomposers;
      private readonly LibraryPerformer[] _excludecomposers;
      private readonly LibraryPerformer[] _requireconductors;
      private readonly LibraryPerformer[] _excludeconductors;
      private readonly AlbumType[] _requiretypes;
      private readonly AlbumType[] _excludetypes;
      private readonly ImageSize[] _requiremainimagesizes;
      private readonly ImageSize[] _excludemainimagesizes;
      /// <summary>
      /// These bounds are left unassigned when the matching criterion is absent. Both
      /// _ComputeUnfiltered and _AcceptsFiltered use HasValue to tell whether a bound is active.
      /// </summary>
      private readonly NullDateValue _mindate;
      private readonly NullDateValue _maxdate;
      private readonly DateTime?     _minimportdate;
      private readonly DateTime?     _maximportdate;
      /// <summary>
      /// The played and imported cutoffs are computed once from DateTime.Now in the constructor. A
      /// matcher kept alive for a long time keeps the cutoffs of its creation moment.
      /// </summary>
      private readonly DateTime?     _playedsince;
      private readonly DateTime?     _notplayedsince;
      private readonly DateTime?     _importedsince;
      private readonly DateTime?     _notimportedsince;
      /// <summary>
      /// Null when the criteria have no text filter. Otherwise the filter is built once here and
      /// reused for every album.
      /// </summary>
      private readonly Regex _keytextfilter;

      /// <summary>
      /// Set whenever SimilarToAlbums is non-empty, even if the profile built from them turns out
      /// empty.
      /// </summary>
      private readonly bool _similarto;
      private readonly LibraryAlbum[] _similaralbums;
      private readonly LibraryGenre[] _similarstyles;
      private readonly LibraryGenre[] _similargenres;
      private readonly Guid[]                      _requirelocations;
      private readonly Guid[]                      _excludelocations;
      private readonly long[] _requiredownloadedalbumids;
      private readonly long[] _excludedownloadedalbumids;

      /// <summary>
      /// Once true, Accepts rejects every album before any other check. It is set only inside the
      /// constructor.
      /// </summary>
      private bool _forceempty;
      /// <summary>
      /// True means no filter is active, so Accepts skips _AcceptsFiltered and checks only hidden
      /// state.
      /// </summary>
      private readonly bool _passthrough;

      private NullDateValue _MakeSinceNullDate(int ndays) { return new NullDateValue(_MakeSinceDate(ndays)); }
      /// <summary>
      /// Subtracts whole days from the current local time and keeps the time of day. For example,
      /// ndays = 30 gives the moment exactly thirty days before now.
      /// </summary>
      private DateTime _MakeSinceDate(int ndays) { return DateTime.Now - TimeSpan.FromDays(ndays); }

      /// <summary>
      /// The order matters. Every resolved array and cutoff must be filled before
      /// _ComputeUnfiltered runs at the end, because it tests their lengths and HasValue.
      /// </summary>
      public LibraryAlbumMatcher(Library library, Sooid profileid, AlbumQueryCriteria criteria, SortEnv env, bool requirerefs = true) {
         _criteria    = criteria;
         _requirerefs = requirerefs;
         _profileid  = profileid.ToProfileGuid();
         _library    = library;
         _env = env;

         // When the criteria ask for missing items, no album from this matcher qualifies, so
         // everything is rejected up front.
         if (criteria.RequiresMissingItems) _forceempty = true;

         // An empty or null text filter leaves _keytextfilter null, which turns the text check
         // off.
         if (!(string.IsNullOrEmpty(criteria.TextFilter)))
            _keytextfilter = LibraryUtils.GenerateKeyTextFilter(criteria.TextFilter);

         // Tags, genres and labels are looked up by name. The genre lists merge plain names with
         // the Name of each genre object. Unlike the performer lists, these lookups never set
         // _forceempty.
         _requiretags = _library.GetTags(criteria.RequireTags).ToArray();
         _excludetags = _library.GetTags(criteria.ExcludeTags).ToArray();
         _requiregenres = _library.GetGenres(criteria.RequireGenres.Concat(criteria.RequireGenreObjects.Select(x => x.Name)));
         _excludegenres = _library.GetGenres(criteria.ExcludeGenres.Concat(criteria.ExcludeGenreObjects.Select(x => x.Name)));
         _requirelabels = _library.GetLabels(criteria.RequireLabels);
         _excludelabels = _library.GetLabels(criteria.ExcludeLabels);
         _requiremainperformers = criteria.RequireMainPerformers.Select(x => _library.GetPerformerById(x.PerformerId)).Where(x => (x != null)).ToArray();
         _excludemainperformers = criteria.ExcludeMainPerformers.Select(x => _library.GetPerformerById(x.PerformerId)).Where(x => (x != null)).ToArray();
         // Example: two required main performers where only one id resolves gives Length 1 against
         // Count 2. That forces empty results, whatever MainPerformersMode is set to. The same
         // check follows each required performer-type list below, while exclude lists drop unknown
         // ids silently.
         if (_requiremainperformers.Length != criteria.RequireMainPerformers.Count) _forceempty = true;
         _requireperformers = criteria.RequirePerformers.Select(x => _library.GetPerformerById(x.PerformerId)).Where(x => (x != null)).ToArray();
         _excludeperformers = criteria.ExcludePerformers.Select(x => _library.GetPerformerById(x.PerformerId)).Where(x => (x != null)).ToArray();
         if (_requireperformers.Length != criteria.RequirePerformers.Count) _forceempty = true;
         _requireproduction = criteria.RequireProduction.Select(x => _library.GetPerformerById(x.PerformerId)).Where(x => (x != null)).ToArray();
         _excludeproduction = criteria.ExcludeProduction.Select(x => _library.GetPerformerById(x.PerformerId)).Where(x => (x != null)).ToArray();
         if (_requireproduction.Length != criteria.RequireProduction.Count) _forceempty = true;
         _requirecomposers = criteria.RequireComposers.Select(x => _library.GetPerformerById(x.PerformerId)).Where(x => (x != null)).ToArray();
         _excludecomposers = criteria.ExcludeComposers.Select(x => _library.GetPerformerById(x.PerformerId)).Where(x => (x != null)).ToArray();
         if (_requirecomposers.Length != criteria.RequireComposers.Count) _forceempty = true;
         _requireconductors = criteria.RequireConductors.Select(x => _library.GetPerformerById(x.PerformerId)).Where(x => (x != null)).ToArray();
         _excludeconductors = criteria.ExcludeConductors.Select(x => _library.GetPerformerById(x.PerformerId)).Where(x => (x != null)).ToArray();
         if (_requireconductors.Length != criteria.RequireConductors.Count) _forceempty = true;

         // Locations are kept as LocationId values, later compared with each track's
         // StorageBackendId. Location ids the library does not know are dropped and do not force
         // empty results.
         _requirelocations = criteria.RequireLocations.Select(x => _library.GetLocation(x.LocationId)).Where(x => (x != null)).Select(x => x.LocationId).ToArray();
         _excludelocations = criteria.ExcludeLocations.Select(x => _library.GetLocation(x.LocationId)).Where(x => (x != null)).Select(x => x.LocationId).ToArray();

         // Downloaded album ids are copied as they are, with no library lookup.
         _requiredownloadedalbumids = criteria.RequireDownloadedAlbumIds.ToArray();
         _excludedownloadedalbumids = criteria.ExcludeDownloadedAlbumIds.ToArray();
         if (_requiredownloadedalbumids.Length != criteria.RequireDownloadedAlbumIds.Count) _forceempty = true;

         // Example: RequireImportedInLastNDays = 7 stores now minus seven days. Later, albums
         // imported before that moment are rejected.
         if (criteria.RequireImportedInLastNDays.HasValue)
            _importedsince = _MakeSinceDate(criteria.RequireImportedInLastNDays.Value);
         if (criteria.ExcludeImportedInLastNDays.HasValue)
            _notimportedsince = _MakeSinceDate(criteria.ExcludeImportedInLastNDays.Value);

         if (criteria.RequirePlayedInLastNDays.HasValue)
            _playedsince = _MakeSinceDate(criteria.RequirePlayedInLastNDays.Value);
         if (criteria.ExcludePlayedInLastNDays.HasValue)
            _notplayedsince = _MakeSinceDate(criteria.ExcludePlayedInLastNDays.Value);

         if (criteria.MaxDate != null) _maxdate = criteria.MaxDate.ToNullDateValue();
         if (criteria.MinDate != null) _mindate = criteria.MinDate.ToNullDateValue();
         // The maximum import date is pushed to the last millisecond of its day. If ToDateTime
         // yields 00:00 of a day, the bound becomes 23:59:59.999 of that same day, so imports
         // during that whole day still pass the <= test.
         if (criteria.MaxImportDate != null) _maximportdate = criteria.MaxImportDate.ToDateTime().AddDays(1).AddMilliseconds(-1);
         if (criteria.MinImportDate != null) _minimportdate = criteria.MinImportDate.ToDateTime();

         _requiretypes            = _criteria.RequireTypes.ToArray();
         _excludetypes            = _criteria.ExcludeTypes.ToArray();
         _requiremainimagesizes   = _criteria.RequireMainImageSizes.ToArray();
         _excludemainimagesizes   = _criteria.ExcludeMainImageSizes.ToArray();

         // Builds a similarity profile: top-level genres, non-top-level styles, and albums the
         // database records as similar to the reference albums. The reference albums themselves
         // are not added to the album set; they can match only through their genres.
         if (criteria.SimilarToAlbums.Count > 0) {
            // generate a "similarity profile" from the given albums
            HashSet<LibraryGenre> genres = new HashSet<LibraryGenre>(); // toplevel
            HashSet<LibraryGenre> styles = new HashSet<LibraryGenre>(); // all non-toplevel
            HashSet<LibraryAlbum> albums = new HashSet<LibraryAlbum>();

            // Reference albums that are unknown or have no references add nothing to the profile.
            foreach (AlbumLite rdal in criteria.SimilarToAlbums) {
               LibraryAlbum ralbum = _library.GetAlbumById(rdal.AlbumId);
               if (ralbum != null && ralbum.HasReferences) {
                  foreach (LibraryGenre rgen in ralbum.Genres) {
                     if (rgen.IsToplevel) genres.Add(rgen);
                     else styles.Add(rgen);
                  }
                  AlbumData adal;
                  // Relationship data comes from the library database, keyed by album id. Only
                  // SimilarAlbum relationships that point at albums with references are kept.
                  if (_library.Database.TryGetValue(ralbum.AlbumId, out adal)) {
                     foreach (AlbumRelationshipData era in adal.Relationships) {
                        if (era.RelationshipType == AlbumRelationshipType.SimilarAlbum) {
                           LibraryAlbum res = _library.GetAlbumById(era.AlbumId);
                           if (res != null && res.HasReferences)
                              albums.Add(res);
                        }
                     }
                  }
               }
            }

            // When the reference albums carry no genres, the genres of their main performers are
            // used instead. Various-artists and soundtrack performers are skipped, and Distinct
            // visits each performer once.
            if (genres.Count == 0 && styles.Count == 0) {
               // try again with the main performers' genre sets
               foreach (LibraryPerformer rp in criteria.SimilarToAlbums.Select(x => _library.GetAlbumById(x.AlbumId))
                 .Where(x => x != null && x.HasReferences)
                 .SelectMany(x => x.MainPerformers)
                 .Where(x => !x.IsVariousArtists && !x.IsSoundtrack).Distinct()) {
                  foreach (LibraryGenre rgen in rp.Genres) {
                     if (rgen.IsToplevel) genres.Add(rgen);
                     else styles.Add(rgen);
                  }
               }
            }

            // store the sets in a form more convenient for query evaluation
            _similarto = true;
            // If every source came up empty, all three arrays are empty. Then _AcceptsFiltered
            // rejects every album, since nothing can match.
            _similarstyles = styles.ToArray();
            _similargenres = genres.ToArray();
            _similaralbums = albums.ToArray();
         }

         // Passthrough is tried only while this bit reads false, its default, and is kept only
         // when _ComputeUnfiltered finds no active filter. If the bit reads true, _AcceptsFiltered
         // always runs.
         _passthrough = !Bits.Get("zalsabex.broker.core.rrd1354_legacy").GetBool(false);
         if (_passthrough)
            _passthrough = _ComputeUnfiltered();
         if (QueryManager.Trace)
            Base.Log.WriteInfo($"[matcher] LibraryAlbumFocusQuery passthrough={_passthrough}");
      }

      /// <summary>
      /// Checks run in this order: forced-empty state, then the references check, then passthrough
      /// or the full filter. An album without references is rejected in every mode.
      /// </summary>
      public bool Accepts(LibraryAlbum album) {
         if (_forceempty) return false;
         if (!album.HasReferences) return false;
         // On the passthrough path, hidden albums pass only with IncludeHidden. RequireHidden and
         // RequireDuplicates cannot reach this path, because _ComputeUnfiltered returns false for
         // them.
         if (_passthrough)
            return _criteria.IncludeHidden || !album.IsHidden;
         return _AcceptsFiltered(album);
      }

      /// <summary>
      /// Returns true only when every criterion that _AcceptsFiltered can test is inactive. A
      /// filter added to _AcceptsFiltered also needs a line here; otherwise passthrough would skip
      /// it.
      /// </summary>
      private bool _ComputeUnfiltered() {
         if (_criteria.RequireHidden) return false;
         if (_criteria.RequireIsPick) return false;
         if (_criteria.ExcludeIsPick) return false;
         if (_criteria.RequireIsLive) return false;
         if (_criteria.ExcludeIsLive) return false;
         if (_criteria.RequireIsCompilation) return false;
         if (_criteria.ExcludeIsCompilation) return false;
         if (_criteria.RequireIsBootleg) return false;
         if (_criteria.ExcludeIsBootleg) return false;
         if (_criteria.RequireIsFavorite) return false;
         if (_criteria.ExcludeIsFavorite) return false;
         if (_criteria.RequireIsBanned) return false;
         if (_criteria.ExcludeIsBanned) return false;
         if (_criteria.RequireRatings.Count > 0) return false;
         if (_criteria.ExcludeRatings.Count > 0) return false;
         // From here on, the resolved arrays are tested instead of the raw criteria lists. A
         // criterion whose ids all failed to resolve therefore counts as inactive.
         if (_requiremainperformers.Length != 0) return false;
         if (_excludemainperformers.Length != 0) return false;
         if (_requiregenres.Length != 0) return false;
         if (_excludegenres.Length != 0) return false;
         if (_requiretags.Length != 0) return false;
         if (_excludetags.Length != 0) return false;
         if (_requirelabels.Length != 0) return false;
         if (_excludelabels.Length != 0) return false;
         if (_requiretypes.Length != 0) return false;
         if (_excludetypes.Length != 0) return false;
         if (_requireperformers.Length != 0) return false;
         if (_excludeperformers.Length != 0) return false;
         if (_requireproduction.Length != 0) return false;
         if (_excludeproduction.Length != 0) return false;
         if (_requirecomposers.Length != 0) return false;
         if (_excludecomposers.Length != 0) return false;
         if (_requireconductors.Length != 0) return false;
         if (_excludeconductors.Length != 0) return false;
         if (_requirelocations.Length != 0) return false;
         if (_excludelocations.Length != 0) return false;
         if (_requiredownloadedalbumids.Length != 0) return false;
         if (_excludedownloadedalbumids.Length != 0) return false;
         if (_mindate.HasValue) return false;
         if (_maxdate.HasValue) return false;
         if (_criteria.ExcludeHasDate) return false;
         if (_criteria.RequireHasDate) return false;
         if (_minimportdate.HasValue) return false;
         if (_maximportdate.HasValue) return false;
         if (_importedsince.HasValue) return false;
         if (_notimportedsince.HasValue) return false;
         if (_playedsince.HasValue) return false;
         if (_notplayedsince.HasValue) return false;
         if (_criteria.RequireInTheMostPlayedN.HasValue) return false;
         if (_criteria.ExcludeInTheMostPlayedN.HasValue) return false;
         if (_keytextfilter != null) return false;
         if (_criteria.MinTrackCount.HasValue) return false;
         if (_criteria.MaxTrackCount.HasValue) return false;
         if (_criteria.RequireHasBackCover) return false;
         if (_criteria.ExcludeHasBackCover) return false;
         if (_criteria.RequireHasAdditionalImages) return false;
         if (_criteria.ExcludeHasAdditionalImages) return false;
         if (_criteria.RequireHasLinerNotes) return false;
         if (_criteria.ExcludeHasLinerNotes) return false;
         if (_criteria.RequireHasPdf) return false;
         if (_criteria.ExcludeHasPdf) return false;
         if (_criteria.RequireHasGenres) return false;
         if (_criteria.ExcludeHasGenres) return false;
         if (_criteria.MinImageCount.HasValue) return false;
         if (_criteria.MaxImageCount.HasValue) return false;
         if (_criteria.MinMediaCount.HasValue) return false;
         if (_criteria.MaxMediaCount.HasValue) return false;
         if (_criteria.RequireIsExportSupported) return false;
         if (_criteria.ExcludeIsExportSupported) return false;
         if (_criteria.RequireIsDownloadSupported) return false;
         if (_criteria.ExcludeIsDownloadSupported) return false;
         if (_criteria.RequireIsMQA) return false;
         if (_criteria.ExcludeIsMQA) return false;
         if (_criteria.RequireSampleRates.Count > 0) return false;
         if (_criteria.ExcludeSampleRates.Count > 0) return false;
         if (_criteria.MinLossyBitRate.HasValue) return false;
         if (_criteria.MaxLossyBitRate.HasValue) return false;
         if (_criteria.MinLoudnessRange.HasValue) return false;
         if (_criteria.MaxLoudnessRange.HasValue) return false;
         if (_criteria.RequireBitsPerSample.Count > 0) return false;
         if (_criteria.ExcludeBitsPerSample.Count > 0) return false;
         if (_criteria.RequireChannelLayout.Count > 0) return false;
         if (_criteria.ExcludeChannelLayout.Count > 0) return false;
         if (_criteria.RequireFileFormats.Count > 0) return false;
         if (_criteria.ExcludeFileFormats.Count > 0) return false;
         if (_criteria.RequireMultipleFileFormats) return false;
         if (_criteria.ExcludeMultipleFileFormats) return false;
         if (_criteria.RequireDuplicates) return false;
         // _similarto counts as active even with an empty profile, so a similarity query never
         // takes the passthrough path.
         if (_similarto) return false;
         if (_criteria.RequireHasCorruptTracks) return false;
         if (_criteria.ExcludeHasCorruptTracks) return false;
         if (_criteria.RequireIsIdentified) return false;
         if (_criteria.ExcludeIsIdentified) return false;
         if (_criteria.RequireHasMainImage) return false;
         if (_criteria.ExcludeHasMainImage) return false;
         if (_criteria.RequireContiguousTracks) return false;
         if (_criteria.ExcludeContiguousTracks) return false;
         if (_requiremainimagesizes.Length != 0) return false;
         if (_excludemainimagesizes.Length != 0) return false;

         return true;
      }
      /// <summary>
      /// Each block tests one criterion and returns false as soon as the album fails it. An album
      /// that reaches the end has passed every active criterion.
      /// </summary>
      private bool _AcceptsFiltered(LibraryAlbum album) {
         // This flag is true when hidden albums may count in this query. It is passed to the
         // most-played index and to the contiguous-tracks check, so both consider the same albums
         // as the hidden rules here.
         var rtd = _criteria.IncludeHidden || _criteria.RequireHidden || _criteria.RequireDuplicates;
         if (_criteria.RequireHidden && !album.IsHidden) 
            return false;
         // Hidden albums are let through by IncludeHidden, RequireHidden or RequireDuplicates. For
         // example, a hidden album with only RequireDuplicates set passes this step.
         if (!_criteria.IncludeHidden && !_criteria.RequireHidden && !_criteria.RequireDuplicates && album.IsHidden) 
            return false;

         if (_criteria.RequireIsPick && !album.IsPick) return false;
         if (_criteria.ExcludeIsPick && album.IsPick) return false;

         // An album counts as live if it is marked live itself or if any one of its tracks is
         // live.
         if (_criteria.RequireIsLive && !album.IsLive && !album.Tracks.Any(x => x.IsLive)) return false;
         if (_criteria.ExcludeIsLive && (album.IsLive || album.Tracks.Any(x => x.IsLive))) return false;
         if (_criteria.RequireIsCompilation && !album.IsCompilation) return false;
         if (_criteria.ExcludeIsCompilation && album.IsCompilation) return false;
         if (_criteria.RequireIsBootleg && !album.IsBootleg) return false;
         if (_criteria.ExcludeIsBootleg && album.IsBootleg) return false;
         if (_criteria.RequireIsFavorite && !album.GetIsFavorite(_profileid)) return false;
         if (_criteria.ExcludeIsFavorite && album.GetIsFavorite(_profileid)) return false;
         if (_criteria.RequireIsBanned && !album.GetIsBanned(_profileid)) return false;
         if (_criteria.ExcludeIsBanned && album.GetIsBanned(_profileid)) return false;
         // The profile's own rating comes first, and the album's Rating is used when the profile
         // has none. Example: no profile rating, album Rating 4, RequireRatings {4, 5} → accepted.
         if (_criteria.RequireRatings.Count > 0) {
            if (!_criteria.RequireRatings.Contains(album.GetRating(_profileid) ?? album.Rating)) return false;
         }
         if (_criteria.ExcludeRatings.Count > 0) {
            if (_criteria.ExcludeRatings.Contains(album.GetRating(_profileid) ?? album.Rating)) return false;
         }

         // In And mode every required main performer must be present, in Or mode at least one. In
         // both modes, any excluded performer on the album rejects it.
         if (_criteria.MainPerformersMode == CriteriaMode.And) {
            if (_requiremainperformers.Length != 0 && !_requiremainperformers.All(x => album.MainPerformers.Contains(x))) return false;
            if (_excludemainperformers.Length != 0 && _Intersects(_excludemainperformers, album.MainPerformers)) return false;
         } else {
            if (_requiremainperformers.Length != 0 && !_Intersects(_requiremainperformers, album.MainPerformers)) return false;
            if (_excludemainperformers.Length != 0 && _Intersects(_excludemainperformers, album.MainPerformers)) return false;
         }

         // Genres are matched against the set returned by WithAncestry rather than the album's
         // bare genre list. The And/Or rule works as for performers.
         if (_criteria.GenresMode == CriteriaMode.And) {
            if (_requiregenres.Length != 0 && !_requiregenres.All(x => album.Genres.WithAncestry().Contains(x))) return false;
            if (_excludegenres.Length != 0 && _excludegenres.Any(x => album.Genres.WithAncestry().Contains(x))) return false;
         } else {
            if (_requiregenres.Length != 0 && !_requiregenres.Any(x => album.Genres.WithAncestry().Contains(x))) return false;
            if (_excludegenres.Length != 0 && _excludegenres.Any(x => album.Genres.WithAncestry().Contains(x))) return false;
         }

         // Tags have no mode. Matching any one required tag is enough, and each tag decides
         // membership through its own AcceptsAlbum.
         if (_requiretags.Length != 0 && !_requiretags.Any(x => x.AcceptsAlbum(album))) return false;
         if (_excludetags.Length != 0 && _excludetags.Any(x => x.AcceptsAlbum(album))) return false;

         if (_criteria.LabelsMode == CriteriaMode.And) {
            if (_requirelabels.Length != 0 && !_requirelabels.All(x => album.Labels.Contains(x))) return false;
            if (_excludelabels.Length != 0 && _excludelabels.Any(x => album.Labels.Contains(x))) return false;
         } else {
            if (_requirelabels.Length != 0 && !_requirelabels.Any(x => album.Labels.Contains(x))) return false;
            if (_excludelabels.Length != 0 && _excludelabels.Any(x => album.Labels.Contains(x))) return false;
         }

         // Album types are tested for membership only. An album has a single Type, so there is no
         // And/Or choice.
         if (_requiretypes.Length != 0 && !_Contains(_requiretypes, album.Type)) return false;
         if (_excludetypes.Length != 0 && _Contains(_excludetypes, album.Type)) return false;

         // The performer, production, composer and conductor lists are read from the album only
         // when a require or exclude list is active. Each is read once and then reused for both
         // checks.
         if (_requireperformers.Length != 0 || _excludeperformers.Length != 0) {
            var performers = album.GetPerformers();
            if (_criteria.PerformersMode == CriteriaMode.And) {
               if (_requireperformers.Length != 0 && !_requireperformers.All(x => performers.Contains(x))) return false;
               if (_excludeperformers.Length != 0 && _excludeperformers.Any(x => performers.Contains(x))) return false;
            } else {
               if (_requireperformers.Length != 0 && !_requireperformers.Any(x => performers.Contains(x))) return false;
               if (_excludeperformers.Length != 0 && _excludeperformers.Any(x => performers.Contains(x))) return false;
            }
         }

         if (_requireproduction.Length != 0 || _excludeproduction.Length != 0) {
            var production = album.GetProduction();
            if (_criteria.ProductionMode == CriteriaMode.And) {
               if (_requireproduction.Length != 0 && !_requireproduction.All(x => production.Contains(x))) return false;
               if (_excludeproduction.Length != 0 && _excludeproduction.Any(x => production.Contains(x))) return false;
            } else {
               if (_requireproduction.Length != 0 && !_requireproduction.Any(x => production.Contains(x))) return false;
               if (_excludeproduction.Length != 0 && _excludeproduction.Any(x => production.Contains(x))) return false;
            }
         }

         if (_requirecomposers.Length != 0 || _excludecomposers.Length != 0) {
            if (_criteria.ComposersMode == CriteriaMode.And) {
               var composers = album.GetComposers();
               if (_requirecomposers.Length != 0 && !_requirecomposers.All(x => composers.Contains(x))) return false;
               if (_excludecomposers.Length != 0 && _excludecomposers.Any(x => composers.Contains(x))) return false;
            } else {
               var composers = album.GetComposers();
               if (_requirecomposers.Length != 0 && !_requirecomposers.Any(x => composers.Contains(x))) return false;
               if (_excludecomposers.Length != 0 && _excludecomposers.Any(x => composers.Contains(x))) return false;
            }
         }

         if (_requireconductors.Length != 0 || _excludeconductors.Length != 0) {
            var conductors = album.GetConductors();
            if (_criteria.ConductorsMode == CriteriaMode.And) {
               if (_requireconductors.Length != 0 && !_requireconductors.All(x => conductors.Contains(x))) return false;
               if (_excludeconductors.Length != 0 && _excludeconductors.Any(x => conductors.Contains(x))) return false;
            } else {
               if (_requireconductors.Length != 0 && !_requireconductors.Any(x => conductors.Contains(x))) return false;
               if (_excludeconductors.Length != 0 && _excludeconductors.Any(x => conductors.Contains(x))) return false;
            }
         }

         // One track on a required storage backend is enough to pass. One track on an excluded
         // backend is enough to reject, so an album spread over both kinds of backend fails an
         // exclude.
         if (_requirelocations.Length != 0) {
            if (!album.Tracks.Any(track => _Contains(_requirelocations, track.StorageBackendId)))
               return false;
         }

         if (_excludelocations.Length != 0) {
            if (album.Tracks.Any(track => _Contains(_excludelocations, track.StorageBackendId)))
               return false;
         }

         // Downloaded-album filters compare the album's AlbumId directly with the ids taken from
         // the criteria.
         if (_requiredownloadedalbumids.Length != 0 && !_requiredownloadedalbumids.Contains(album.AlbumId))
            return false;

         if (_excludedownloadedalbumids.Length != 0 && _excludedownloadedalbumids.Contains(album.AlbumId))
            return false;

         // The date checked is the one the ordering's AlbumDatePreference picks. Without
         // inversion, an undated album fails the range. With InvertDateRange the result flips, so
         // undated albums and albums outside the range pass, and albums inside it fail.
         if (_mindate.HasValue || _maxdate.HasValue) {
            var accepted = album.GetDate(_criteria.Ordering.AlbumDatePreference).HasValue
                           && (!_mindate.HasValue || album.GetDate(_criteria.Ordering.AlbumDatePreference) >= _mindate)
                           && (!_maxdate.HasValue || album.GetDate(_criteria.Ordering.AlbumDatePreference) <= _maxdate);
            if (_criteria.InvertDateRange) accepted = !accepted;
            if (!accepted) return false;
         }

         if (_criteria.ExcludeHasDate && album.GetDate(_criteria.Ordering.AlbumDatePreference).HasValue)
            return false;

         if (_criteria.RequireHasDate && !album.GetDate(_criteria.Ordering.AlbumDatePreference).HasValue)
            return false;

         // Both import bounds are inclusive. Inversion works as for the release date, but every
         // album has an ImportDate here.
         if (_minimportdate.HasValue || _maximportdate.HasValue) {
            var accepted = (!_minimportdate.HasValue || album.ImportDate >= _minimportdate)
                           && (!_maximportdate.HasValue || album.ImportDate <= _maximportdate);
            if (_criteria.InvertImportDateRange) accepted = !accepted;
            if (!accepted) return false;
         }

         // _importedsince keeps albums imported at or after its cutoff. _notimportedsince keeps
         // albums imported at or before its cutoff, so a value of 30 keeps albums imported at
         // least thirty days ago.
         if (_importedsince.HasValue && album.ImportDate < _importedsince)
            return false;

         if (_notimportedsince.HasValue && album.ImportDate > _notimportedsince)
            return false;

         // Uses the profile's aggregated last play. A required recent play rejects albums that
         // were never played. The not-played cutoff rejects only an album with a play after the
         // cutoff, so albums never played pass it.
         if (_playedsince.HasValue || _notplayedsince.HasValue) {
            var lastplay = album.GetLastPlayAggregated(_profileid);
            if (_playedsince.HasValue) {
               if (!lastplay.HasValue || lastplay < _playedsince)
                  return false;
            }
            if (_notplayedsince.HasValue && lastplay.HasValue && lastplay > _notplayedsince)
               return false;
         }

         // The most-played ranking is fetched from the library index for each album tested.
         // IsInTopN then decides whether the album is in the first N entries.
         if (_criteria.RequireInTheMostPlayedN.HasValue) {
            var mostplayed = _library.Index.GetAlbumsByMostPlayed(_profileid, rtd);
            if (!mostplayed.IsInTopN(album, _criteria.RequireInTheMostPlayedN.Value))
               return false;
         }

         if (_criteria.ExcludeInTheMostPlayedN.HasValue) {
            var mostplayed = _library.Index.GetAlbumsByMostPlayed(_profileid, rtd);
            if (mostplayed.IsInTopN(album, _criteria.ExcludeInTheMostPlayedN.Value))
               return false;
         }

         // Matches the regex built in the constructor against the album, using the sort
         // environment given at construction.
         if (_keytextfilter != null && !LibraryUtils.MatchKeyTextFilter(_keytextfilter, album, _env))
            return false;

         // Track, image and media count bounds are inclusive. Example: MinTrackCount 10 accepts an
         // album with exactly 10 tracks.
         if (_criteria.MinTrackCount.HasValue && album.Tracks.Count < _criteria.MinTrackCount.Value)
            return false;

         if (_criteria.MaxTrackCount.HasValue && album.Tracks.Count > _criteria.MaxTrackCount.Value)
            return false;

         if (_criteria.RequireHasBackCover && !album.HasBackCover) return false;
         if (_criteria.ExcludeHasBackCover && album.HasBackCover) return false;
         if (_criteria.RequireHasAdditionalImages && !album.HasAdditionalImages) return false;
         if (_criteria.ExcludeHasAdditionalImages && album.HasAdditionalImages) return false;
         if (_criteria.RequireHasLinerNotes && !album.HasLinerNotes) return false;
         if (_criteria.ExcludeHasLinerNotes && album.HasLinerNotes) return false;
         if (_criteria.RequireHasPdf && !album.HasPdf) return false;
         if (_criteria.ExcludeHasPdf && album.HasPdf) return false;
         if (_criteria.RequireHasGenres && !album.Genres.Any()) return false;
         if (_criteria.ExcludeHasGenres && album.Genres.Any()) return false;

         if (_criteria.MinImageCount.HasValue && album.ImageCount < _criteria.MinImageCount.Value)
            return false;

         if (_criteria.MaxImageCount.HasValue && album.ImageCount > _criteria.MaxImageCount.Value)
            return false;

         if (_criteria.MinMediaCount != null && album.MediaCount < _criteria.MinMediaCount) return false;
         if (_criteria.MaxMediaCount != null && album.MediaCount > _criteria.MaxMediaCount) return false;

         // Require needs at least one track that supports export. An album with no tracks fails,
         // because All over an empty list is true.
         if (_criteria.RequireIsExportSupported) {
            if (album.Tracks.All(x => !x.IsExportSupported))
               return false;
         }

         if (_criteria.ExcludeIsExportSupported) {
            if (album.Tracks.Any(x => x.IsExportSupported))
               return false;
         }

         // Download support is a property of the whole album, not of its tracks.
         if (_criteria.RequireIsDownloadSupported) {
            if (!album.IsDownloadSupported) { 
               return false; 
            }
         }

         if (_criteria.ExcludeIsDownloadSupported) {
            if (album.IsDownloadSupported) { 
               return false; 
            }
         }

         // A track counts as MQA when its MQASampleRate is set. One such track is enough for the
         // require filter and enough to reject under the exclude filter.
         if (_criteria.RequireIsMQA) {
            if (album.Tracks.All(x => x.MQASampleRate == null)) 
               return false;
         }

         if (_criteria.ExcludeIsMQA) {
            if (album.Tracks.Any(x => x.MQASampleRate != null)) 
               return false;
         }

         // A track with no sample rate never matches either list, because _Contains returns false
         // for null.
         if (_criteria.RequireSampleRates.Count > 0) {
            if (!album.Tracks.Any(x => _Contains(_criteria.RequireSampleRates, x.SampleRate)))
               return false;
         }

         if (_criteria.ExcludeSampleRates.Count > 0) {
            if (album.Tracks.Any(x => _Contains(_criteria.ExcludeSampleRates, x.SampleRate)))
               return false;
         }

         // The album is rejected only when every track has a lossy bit rate and all of them fall
         // below the minimum. Example: tracks at 128 and one with no lossy rate, min 192 → the
         // null track makes All false, so the album passes. An album with no tracks is rejected.
         if (_criteria.MinLossyBitRate.HasValue) {
            if (album.Tracks.All(x => x.LossyBitRate != null && x.LossyBitRate < _criteria.MinLossyBitRate.Value)) 
               return false;
         }

         if (_criteria.MaxLossyBitRate.HasValue) {
            if (album.Tracks.All(x => x.LossyBitRate != null && x.LossyBitRate > _criteria.MaxLossyBitRate.Value)) 
               return false;
         }

         // An album whose loudness range is unknown passes both loudness bounds.
         if (_criteria.MinLoudnessRange.HasValue) {
            if (album.LoudnessRange.HasValue && album.LoudnessRange < _criteria.MinLoudnessRange)
               return false;
         }

         if (_criteria.MaxLoudnessRange.HasValue) {
            if (album.LoudnessRange.HasValue && album.LoudnessRange > _criteria.MaxLoudnessRange)
               return false;
         }

         if (_criteria.RequireBitsPerSample.Count > 0) {
            if (!album.Tracks.Any(x => _Contains(_criteria.RequireBitsPerSample, x.BitsPerSample)))
               return false;
         }

         if (_criteria.ExcludeBitsPerSample.Count > 0) {
            if (album.Tracks.Any(x => _Contains(_criteria.ExcludeBitsPerSample, x.BitsPerSample)))
               return false;
         }

         // Channel layouts are matched by comparing each track layout's display string with the
         // strings in the criteria.
         if (_criteria.RequireChannelLayout.Count > 0) {
            if (!album.Tracks.Any(x => _Contains(_criteria.RequireChannelLayout, x.ChannelLayout)))
               return false;
         }

         if (_criteria.ExcludeChannelLayout.Count > 0) {
            if (album.Tracks.Any(x => _Contains(_criteria.ExcludeChannelLayout, x.ChannelLayout)))
               return false;
         }

         // Besides the track formats, a service-media album also matches through the format mapped
         // from its ContentSource. That mapped format can satisfy a require or trigger an exclude.
         if (_criteria.RequireFileFormats.Count > 0)
         {
            if (!album.Tracks.Any(x => _Contains(_criteria.RequireFileFormats, x.ApiFileFormat)) && 
               !(Api.Utils.IsServiceMedia(album.ContentSource) && _criteria.RequireFileFormats.Contains(Api.Utils.StreamingSourceToFileFormat(album.ContentSource))))
            {
               return false;
            }
         }

         if (_criteria.ExcludeFileFormats.Count > 0)
         {
            if (album.Tracks.Any(x => _Contains(_criteria.ExcludeFileFormats, x.ApiFileFormat)) 
             || (Api.Utils.IsServiceMedia(album.ContentSource) && _criteria.ExcludeFileFormats.Contains(Api.Utils.StreamingSourceToFileFormat(album.ContentSource))))
            {
               return false;
            }
         }

         // Counts the distinct track formats. Require passes only with two or more, and exclude
         // rejects as soon as there are two or more.
         if (_criteria.RequireMultipleFileFormats)
         {
            if (album.Tracks.Select(x => x.ApiFileFormat).Distinct().Count() < 2)
            {
               return false;
            }
         }

         if (_criteria.ExcludeMultipleFileFormats)
         {
            if (album.Tracks.Select(x => x.ApiFileFormat).Distinct().Count() > 1)
            {
               return false;
            }
         }

         // An album counts as a duplicate if it is flagged as one or if it has a nonzero duplicate
         // count.
         if (_criteria.RequireDuplicates)
         {
            if (!album.IsDuplicate && album.DuplicateCount == 0)
            {
               return false;
            }
         }

         // An album passes if it is one of the similar albums, or if it shares a genre with the
         // profile. Styles are used when the profile has any, and top-level genres only when it
         // has none. Example: profile styles {A}, genres {B} → an album with only B fails unless
         // it is in _similaralbums.
         if (_similarto)
         {
            var accepted = _Contains(_similaralbums, album)
                           || (_similarstyles.Length != 0 ? _Intersects(_similarstyles, album.Genres)
                                                          : _Intersects(_similargenres, album.Genres));
            if (!accepted) return false;
         }

         // Require needs at least one corrupt track, so an album with no tracks fails it.
         if (_criteria.RequireHasCorruptTracks)
         {
            if (album.Tracks.All(x => !x.IsCorrupt))
            {
               return false;
            }
         }

         if (_criteria.ExcludeHasCorruptTracks)
         {
            if (album.Tracks.Any(x => x.IsCorrupt))
            {
               return false;
            }
         }

         if (_criteria.RequireIsIdentified && !album.IsIdentified) return false;
         if (_criteria.ExcludeIsIdentified && album.IsIdentified) return false;
         if (_criteria.RequireHasMainImage && album.MainImage == null) return false;
         if (_criteria.ExcludeHasMainImage && album.MainImage != null) return false;
         // The contiguity check gets the same hidden-inclusion flag that the most-played lookups
         // receive.
         if (_criteria.RequireContiguousTracks && !album.AreTracksContiguous(rtd)) return false;
         if (_criteria.ExcludeContiguousTracks && album.AreTracksContiguous(rtd)) return false;
         if (_requiremainimagesizes.Length != 0) {
            // An album without a main image, or with an image of unknown size, fails the required
            // size filter and passes the excluded one.
            if (album.MainImage == null || album.MainImage.Size == null || !_Contains(_requiremainimagesizes, album.MainImage.Size.Value)) { 
               return false; 
            }

         }
         // An album with no main image or a size-less one is never rejected by the exclude list.
         if (_excludemainimagesizes.Length != 0) {
            if (album.MainImage != null && album.MainImage.Size != null && _Contains(_excludemainimagesizes, album.MainImage.Size.Value)) { 
               return false; 
            }
         }

         return true;
      }

      /// <summary>
      /// These two overloads pass the work to CheapSet.Intersects, whichever side holds the set.
      /// </summary>
      private bool _Intersects<T>(T[] set, Base.CheapSet<T> otherset) where T : class {
         return otherset.Intersects(set);
      }
      private bool _Intersects<T>(Base.CheapSet<T> set, T[] otherset) where T : class {
         return set.Intersects(otherset);
      }
      /// <summary>
      /// Brute-force nested scan that stops at the first shared item. Because T is constrained to
      /// class, == here compares references, so two distinct but equal-valued objects do not match.
      /// </summary>
      private bool _Intersects<T>(T[] otherset, IEnumerable<T> set) where T : class {
         foreach (var pi in set) {
            foreach (var po in otherset) {
               if (pi == po) return true;
            }
         }
         return false;
      }
      private bool _Intersects<T>(IEnumerable<T> set, T[] otherset) where T : class {
         foreach (var pi in set) {
            foreach (var po in otherset) {
               if (pi == po) return true;
            }
         }
         return false;
      }
      /// <summary>
      /// Compares the Performer of each credit with the array by reference. A single shared
      /// performer is enough.
      /// </summary>
      private bool _Intersects(LibraryPerformer[] set, ShortList<LibraryCredit> otherset) {
         for (int i = 0; i < otherset.Count; i++) {
            for (int l = 0; l < set.Length; l++) {
               if (set[l] == otherset[i].Performer) return true;
            }
         }
         return false;
      }
      /// <summary>
      /// Nested scan over two arrays with reference equality. If either array is empty, the result
      /// is false.
      /// </summary>
      private bool _Intersects<T>(T[] set, T[] otherset) where T : class {
         for (int i = 0; i < otherset.Length; i++) {
            for (int l = 0; l < set.Length; l++) {
               if (set[l] == otherset[i]) return true;
            }
         }
         return false;
      }


      /// <summary>
      /// Converts the layout to its display string once and compares it with each entry using
      /// ordinal, case-sensitive string equality.
      /// </summary>
      private bool _Contains(IList<string> set, StreamChannelLayout layout)
      {
         string layoutStr = layout.ToDisplayString();

         foreach (string s in set)
         {
            if (s == layoutStr) return true;
         }

         return false;
      }

      /// <summary>
      /// A null format never matches, so tracks without a known format pass exclude lists and fail
      /// require lists.
      /// </summary>
      private bool _Contains(IList<FileFormat> set , FileFormat? single) {
         if (single == null) return false;
         foreach (var item in set) {
            if (item == single.Value) return true;
         }
         return false;
      }
      /// <summary>
      /// Same null rule as the format overload. It is used for sample rates and bits per sample.
      /// </summary>
      private bool _Contains(IList<int> set, int? single) {
         if (single == null) return false;
         foreach (var count in set) {
            if (count == single.Value) return true;
         }
         return false;
      }
      /// <summary>
      /// The Guid, ImageSize and AlbumType overloads are plain linear scans that compare by value.
      /// </summary>
      private bool _Contains(Guid[] set, Guid single) {
         for (int i = 0; i < set.Length; i++) {
            if (set[i] == single) return true;
         }
         return false;
      }
      private bool _Contains(ImageSize[] set, ImageSize single) {
         for (int i = 0; i < set.Length; i++) {
            if (set[i] == single) return true;
         }
         return false;
      }
      private bool _Contains(AlbumType[] set, AlbumType single) {
         for (int i = 0; i < set.Length; i++) {
            if (set[i] == single) return true;
         }
         return false;
      }
      /// <summary>
      /// Reference-equality scan used for the similar-albums array. The album must be the very
      /// instance the library returned.
      /// </summary>
      private bool _Contains<T>(T[] set, T single) where T: class {
         for (int i = 0; i < set.Length; i++) {
            if (set[i] == single) return true;
         }
         return false;
      }
   }
}
