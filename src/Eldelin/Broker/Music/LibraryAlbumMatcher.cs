/*
 * Decides whether a library album satisfies a saved album query for one profile. The constructor
 * resolves the performer, genre, tag, label and location references in the criteria against the
 * library into arrays. It also turns day counts into fixed cutoff times and, when similarity is
 * requested, gathers the genres, styles and influence-linked albums to compare with. When a
 * required item cannot be found, it raises a flag that makes every album fail. Accepts then runs
 * the album through a long chain of require and exclude tests and returns false at the first one
 * that fails. The private _Intersects and _Contains overloads do the membership work, by reference
 * for library objects and by value for ids and enums.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Base;
using Zalsabex.Audio;
using Eldelin.Broker.Api;
using Eldelin.Msg.Metadata;
using Eldelin.Msg.Types;
using Zalsabex;

namespace Eldelin.Broker.Music
{
    /// <summary>
    /// Tests one album against a saved AlbumQueryCriteria. All lookups against the library run once
    /// in the constructor, so Accepts only compares the album with prepared arrays. Criteria that
    /// name performers, albums or downloads missing from the library make every album fail.
    /// </summary>
    internal class LibraryAlbumMatcher
    {
        /// <summary>
        /// Profile key for per-profile state: favorites, bans, ratings, last-play times and the
        /// most-played index all take this value in Accepts.
        /// </summary>
        private readonly Guid _profileid;
        private readonly Library _library;
        private readonly bool _requirerefs;

        /// <summary>
        /// Accepts reads flags, modes, numeric limits and per-track value lists straight from this
        /// object rather than from prepared arrays.
        /// </summary>
        private AlbumQueryCriteria _criteria;
        /// <summary>
        /// Passed unchanged to the key text filter match, and used nowhere else in this class.
        /// </summary>
        private readonly SortEnv _env;

        /// <summary>
        /// Main-performer filter resolved to library objects. Ids the library does not know are
        /// dropped. When that happens to the require list, it also raises _forceempty.
        /// </summary>
        private readonly LibraryPerformer[] _requiremainperformers;
        private readonly LibraryPerformer[] _excludemainperformers;

        /// <summary>
        /// Resolved tag objects. Each one decides album membership itself through AcceptsAlbum,
        /// instead of the matcher comparing tag lists.
        /// </summary>
        private readonly LibraryTag[] _requiretags;
        private readonly LibraryTag[] _excludetags;

        private readonly LibraryLabel[] _requirelabels;
        private readonly LibraryLabel[] _excludelabels;

        /// <summary>
        /// Genre filters are tested against each album genre together with its ancestors, not
        /// against the album genres alone.
        /// </summary>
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

        /// <summary>
        /// Album types and main-image sizes are plain values copied from the criteria without any
        /// library lookup, so they never affect _forceempty.
        /// </summary>
        private readonly AlbumType[] _requiretypes;
        private readonly AlbumType[] _excludetypes;

        private readonly ImageSize[] _requiremainimagesizes;
        private readonly ImageSize[] _excludemainimagesizes;

        /// <summary>
        /// Release-date bounds. They stay unset when the criteria give no bound, so HasValue is
        /// false and that side of the range is open.
        /// </summary>
        private readonly NullDateValue _mindate;
        private readonly NullDateValue _maxdate;
        /// <summary>
        /// Import-date bounds. The constructor moves the maximum to the last millisecond of its day
        /// and leaves the minimum as converted.
        /// </summary>
        private readonly DateTime? _minimportdate;
        private readonly DateTime? _maximportdate;

        /// <summary>
        /// Cutoff moments computed from the last-N-days criteria. A null value means that test is
        /// off in Accepts.
        /// </summary>
        private readonly DateTime? _playedsince;
        private readonly DateTime? _notplayedsince;
        private readonly DateTime? _importedsince;
        private readonly DateTime? _notimportedsince;

        /// <summary>
        /// Compiled only when the criteria text is non-empty. It stays null otherwise, and that
        /// skips the text test entirely.
        /// </summary>
        private readonly Regex _keytextfilter;

        /// <summary>
        /// True only when the criteria named at least one album to be similar to. The three arrays
        /// below are assigned only in that case and stay null otherwise, so they must not be read
        /// unless this flag is set.
        /// </summary>
        private readonly bool _similarto;
        private readonly LibraryAlbum[] _similaralbums;
        private readonly LibraryGenre[] _similarstyles;
        private readonly LibraryGenre[] _similargenres;

        /// <summary>
        /// Location ids that survived lookup. Accepts compares them by value with each track's
        /// StorageBackendId.
        /// </summary>
        private readonly Guid[] _requirelocations;
        private readonly Guid[] _excludelocations;

        /// <summary>
        /// Album ids copied from the criteria as given. The constructor does not check whether the
        /// library holds those albums.
        /// </summary>
        private readonly long[] _requiredownloadedalbumids;
        private readonly long[] _excludedownloadedalbumids;

        /// <summary>
        /// Raised during construction when the criteria cannot be satisfied. It is never cleared
        /// afterwards, and Accepts checks it before anything else.
        /// </summary>
        private bool _forceempty;

        /// <summary>
        /// The since-dates are fixed when the matcher is built. A matcher kept alive for a long
        /// time keeps comparing against that original moment.
        /// </summary>
        private NullDateValue _MakeSinceNullDate( int ndays )
        {
            return new NullDateValue( _MakeSinceDate( ndays ) );
        }

        private DateTime _MakeSinceDate( int ndays )
        {
            // Uses local time. For example, ndays = 7 at noon on the 10th gives noon on the 3rd.
            return DateTime.Now - TimeSpan.FromDays( ndays );
        }

        /// <summary>
        /// Every step here writes its own field, so the order of resolution does not matter.
        /// Because _forceempty can only be raised, any single failing step is enough to make the
        /// matcher reject every album.
        /// </summary>
        public LibraryAlbumMatcher( Library library, Sooid profileid, AlbumQueryCriteria criteria, SortEnv env,
            bool requirerefs = true )
        {
            _criteria = criteria;
            _requirerefs = requirerefs;

            // Converted once here, so the many per-profile lookups in Accepts all reuse the same
            // Guid.
            _profileid = profileid.ToProfileGuid();

            _library = library;
            _env = env;

            // The criteria decide this flag on their own. When it is set, the rest of setup still
            // runs, but Accepts never gets past its first check.
            if( criteria.RequiresMissingItems )
            {
                _forceempty = true;
            }

            if( string.IsNullOrEmpty( criteria.TextFilter ) == false )
            {
                // The filter text is turned into a regex once here, instead of on every Accepts
                // call.
                _keytextfilter = LibraryUtils.GenerateKeyTextFilter( criteria.TextFilter );
            }

            // No count comparison follows the tag, genre or label lookups. Unlike the performer
            // lists, an unknown name here therefore never raises _forceempty.
            _requiretags = library.GetTags( criteria.RequireTags ).ToArray();
            _excludetags = library.GetTags( criteria.ExcludeTags ).ToArray();

            // Genre names come from two sources, plain strings and genre objects reduced to their
            // Name, and both are resolved in one lookup. For example, one name in RequireGenres
            // and two objects in RequireGenreObjects give a single lookup over three names.
            _requiregenres =
                library.GetGenres(
                    criteria.RequireGenres.Concat( criteria.RequireGenreObjects.Select( x => x.Name ) ) );
            _excludegenres =
                library.GetGenres(
                    criteria.ExcludeGenres.Concat( criteria.ExcludeGenreObjects.Select( x => x.Name ) ) );

            _requirelabels = library.GetLabels( criteria.RequireLabels );
            _excludelabels = library.GetLabels( criteria.ExcludeLabels );

            _requiremainperformers =
                criteria.RequireMainPerformers.Select( x => library.GetPerformerById( x.PerformerId ) ).Where(
                    x => x != null ).ToArray();
            _excludemainperformers =
                criteria.ExcludeMainPerformers.Select( x => library.GetPerformerById( x.PerformerId ) ).Where(
                    x => x != null ).ToArray();

            // Any required main performer that is not in the library forces an empty result,
            // because the requirement cannot be met. Unknown excluded performers are simply
            // dropped, since excluding them changes nothing.
            if( _requiremainperformers.Count() != criteria.RequireMainPerformers.Count )
            {
                _forceempty = true;
            }

            // These use the same pattern as main performers. Accepts matches them against the
            // album's full performer credit set rather than its main performers.
            _requireperformers =
                criteria.RequirePerformers.Select( x => library.GetPerformerById( x.PerformerId ) ).Where( x =>
                    x != null ).ToArray();
            _excludeperformers =
                criteria.ExcludePerformers.Select( x => library.GetPerformerById( x.PerformerId ) ).Where( x =>
                    x != null ).ToArray();

            // For example, two required performers of which the library knows only one give an
            // array of length 1 against a count of 2. The matcher then rejects every album.
            if( _requireperformers.Count() != criteria.RequirePerformers.Count )
            {
                _forceempty = true;
            }

            // The production, composer and conductor lists below repeat the same drop-unknown and
            // force-empty pattern. Each is checked against its own credit set in Accepts.
            _requireproduction =
                criteria.RequireProduction.Select( x => library.GetPerformerById( x.PerformerId ) ).Where( x =>
                    x != null ).ToArray();
            _excludeproduction =
                criteria.ExcludeProduction.Select( x => library.GetPerformerById( x.PerformerId ) ).Where( x =>
                    x != null ).ToArray();

            if( _requireproduction.Count() != criteria.RequireProduction.Count )
            {
                _forceempty = true;
            }

            _requirecomposers =
                criteria.RequireComposers.Select( x => library.GetPerformerById( x.PerformerId ) ).Where( x =>
                    x != null ).ToArray();
            _excludecomposers =
                criteria.ExcludeComposers.Select( x => library.GetPerformerById( x.PerformerId ) ).Where( x =>
                    x != null ).ToArray();

            if( _requirecomposers.Count() != criteria.RequireComposers.Count )
            {
                _forceempty = true;
            }

            _requireconductors =
                criteria.RequireConductors.Select( x => library.GetPerformerById( x.PerformerId ) ).Where( x =>
                    x != null ).ToArray();
            _excludeconductors =
                criteria.ExcludeConductors.Select( x => library.GetPerformerById( x.PerformerId ) ).Where( x =>
                    x != null ).ToArray();

            if( _requireconductors.Count() != criteria.RequireConductors.Count )
            {
                _forceempty = true;
            }

            // Unknown locations are dropped from both lists without forcing empty. A filter that
            // requires only missing locations therefore ends up with an empty array, and the
            // location test is skipped.
            _requirelocations =
                criteria.RequireLocations.Select( x => library.GetLocation( x.LocationId ) ).Where( x => x != null ).Select
                    ( x => x.LocationId ).ToArray();
            _excludelocations =
                criteria.ExcludeLocations.Select( x => library.GetLocation( x.LocationId ) ).Where( x => x != null ).Select
                    ( x => x.LocationId ).ToArray();

            // Only the require list is compared by count afterwards. The exclude list is used
            // exactly as given.
            _requiredownloadedalbumids = criteria.RequireDownloadedAlbumIds.ToArray();
            _excludedownloadedalbumids = criteria.ExcludeDownloadedAlbumIds.ToArray();
            // The length always equals the count here, because ToArray copies every entry and no
            // filter runs in between. This check therefore never forces empty.
            if( _requiredownloadedalbumids.Length != criteria.RequireDownloadedAlbumIds.Count )
            {
                _forceempty = true;
            }

            // Each last-N-days value becomes a fixed cutoff at this moment. For example,
            // RequirePlayedInLastNDays = 30 becomes the current local time minus 30 days, and
            // Accepts compares the album's last play against it.
            if( criteria.RequireImportedInLastNDays != null )
            {
                _importedsince = _MakeSinceDate( criteria.RequireImportedInLastNDays.Value );
            }

            if( criteria.ExcludeImportedInLastNDays != null )
            {
                _notimportedsince = _MakeSinceDate( criteria.ExcludeImportedInLastNDays.Value );
            }

            if( criteria.RequirePlayedInLastNDays != null )
            {
                _playedsince = _MakeSinceDate( criteria.RequirePlayedInLastNDays.Value );
            }

            if( criteria.ExcludePlayedInLastNDays != null )
            {
                _notplayedsince = _MakeSinceDate( criteria.ExcludePlayedInLastNDays.Value );
            }

            // Release-date bounds are converted to NullDateValue so that Accepts can compare them
            // directly with the album's preferred date.
            if( criteria.MaxDate != null )
            {
                _maxdate = criteria.MaxDate.ToNullDateValue();
            }

            if( criteria.MinDate != null )
            {
                _mindate = criteria.MinDate.ToNullDateValue();
            }

            if( criteria.MaxImportDate != null )
            {
                // Makes the maximum import date inclusive of its whole day. For example, a max of
                // 5 March becomes 5 March 23:59:59.999, so albums imported at any time that day
                // still pass.
                _maximportdate = criteria.MaxImportDate.ToDateTime().AddDays( 1 ).AddMilliseconds( -1 );
            }

            if( criteria.MinImportDate != null )
            {
                // The minimum is used exactly as converted, with none of the end-of-day adjustment
                // applied to the maximum above.
                _minimportdate = criteria.MinImportDate.ToDateTime();
            }

            // These are read through _criteria, the field assigned at the top of the constructor,
            // which holds the same object as the parameter.
            _requiretypes = _criteria.RequireTypes.ToArray();
            _excludetypes = _criteria.ExcludeTypes.ToArray();

            _requiremainimagesizes = _criteria.RequireMainImageSizes.ToArray();
            _excludemainimagesizes = _criteria.ExcludeMainImageSizes.ToArray();

            // Similarity is built from the chosen albums that are present and referenced. Their
            // genres are split into top-level genres and sub-level styles, and the albums they
            // list as influences are collected. Chosen albums that are missing add nothing.
            if( criteria.SimilarToAlbums.Count > 0 )
            {
                // HashSets keep each genre and each album only once, even when several chosen
                // albums share them.
                HashSet<LibraryGenre> similar = new HashSet<LibraryGenre>();
                HashSet<LibraryGenre> similarstyles = new HashSet<LibraryGenre>();
                HashSet<LibraryAlbum> similaralbums = new HashSet<LibraryAlbum>();

                foreach( AlbumLite similarto in criteria.SimilarToAlbums )
                {
                    LibraryAlbum album = library.GetAlbumById( similarto.AlbumId );
                    // Only chosen albums that are both present in the library and referenced
                    // contribute genres and influence links here.
                    if( album != null && album.HasReferences )
                    {
                        foreach( LibraryGenre genre in album.Genres )
                        {
                            if( genre.IsToplevel )
                            {
                                similar.Add( genre );
                            }
                            else
                            {
                                similarstyles.Add( genre );
                            }
                        }

                        AlbumData data;
                        // The stored album data is read for its relationships. Only Influence
                        // relationships count, and the linked album must itself be present and
                        // referenced before it is added.
                        if( library.Database.TryGetValue( album.AlbumId, out data, true ) )
                        {
                            foreach( AlbumRelationshipData rel in data.Relationships )
                            {
                                if( rel.RelationshipType == AlbumRelationshipType.Influence )
                                {
                                    LibraryAlbum other = library.GetAlbumById( rel.AlbumId );
                                    if( other != null && other.HasReferences )
                                    {
                                        similaralbums.Add( other );
                                    }
                                }
                            }
                        }
                    }
                }

                // Used only when the chosen albums have no genres at all. It borrows genres from
                // their main performers. Various-artists and soundtrack performers are skipped
                // because they would bring in unrelated genres.
                if( similar.Count == 0 && similarstyles.Count == 0 )
                {
                    // This fallback takes every chosen album the library returns, whether it is
                    // referenced or not. Distinct makes a performer shared by several chosen
                    // albums contribute its genres once.
                    foreach(
                        LibraryPerformer performer in
                            criteria.SimilarToAlbums.Select( x => library.GetAlbumById( x.AlbumId ) ).Where( x => x != null ).SelectMany(
                                x => x.MainPerformers ).Where( x => x.IsVariousArtists == false && x.IsSoundtrack == false ).
                                Distinct() )
                    {
                        foreach( LibraryGenre genre in performer.Genres )
                        {
                            if( genre.IsToplevel )
                            {
                                similar.Add( genre );
                            }
                            else
                            {
                                similarstyles.Add( genre );
                            }
                        }
                    }
                }

                // For example, when the chosen albums carry only top-level genres, the styles
                // array is empty. Accepts then tests overlap against the genre array instead.
                _similarto = true;
                _similarstyles = similarstyles.ToArray();
                _similargenres = similar.ToArray();
                _similaralbums = similaralbums.ToArray();
            }
        }

        /// <summary>
        /// Checks run from cheapest to costliest and stop at the first failure. The most-played
        /// index, the text regex and the per-track scans come late. Returns true only if every
        /// configured criterion passes.
        /// </summary>
        public bool Accepts( LibraryAlbum album )
        {
            // The forced-empty flag rejects every album before any other work is done.
            if( _forceempty )
            {
                return false;
            }

            // An album without references is always rejected, whatever the criteria say.
            if( album.HasReferences == false )
            {
                return false;
            }

            // Asking for hidden albums or duplicates implies hidden albums must be visible. The
            // same flag is passed to the most-played index and to the contiguity test so their
            // notion of the library matches.
            bool includeall = _criteria.IncludeHidden || _criteria.RequireHidden || _criteria.RequireDuplicates;

            // With RequireHidden, only hidden albums pass. With IncludeHidden or RequireDuplicates
            // alone, hidden and visible albums both pass. With none of the three set, hidden
            // albums are rejected.
            if( _criteria.RequireHidden )
            {
                if( album.IsHidden == false )
                {
                    return false;
                }
            }

            if( includeall == false )
            {
                if( album.IsHidden )
                {
                    return false;
                }
            }

            // Each Require and Exclude pair below is checked independently. Setting both halves of
            // one pair rejects every album, because no album can both have and lack the same flag.
            if( _criteria.RequireIsPick )
            {
                if( album.IsPick == false )
                {
                    return false;
                }
            }

            if( _criteria.ExcludeIsPick )
            {
                if( album.IsPick )
                {
                    return false;
                }
            }

            // An album counts as live if it is flagged live or if any one of its tracks is live.
            // Exclusion uses the same test, so a studio album containing a single live track is
            // excluded.
            if( _criteria.RequireIsLive )
            {
                // The track scan runs only when the album flag alone does not settle the
                // requirement.
                if( album.IsLive == false )
                {
                    if( album.Tracks.Any( x => x.IsLive ) == false )
                    {
                        return false;
                    }
                }
            }

            if( _criteria.ExcludeIsLive )
            {
                if( album.IsLive || album.Tracks.Any( x => x.IsLive ) )
                {
                    return false;
                }
            }

            if( _criteria.RequireIsCompilation )
            {
                if( album.IsCompilation == false )
                {
                    return false;
                }
            }

            if( _criteria.ExcludeIsCompilation )
            {
                if( album.IsCompilation )
                {
                    return false;
                }
            }

            if( _criteria.RequireIsBootleg )
            {
                if( album.IsBootleg == false )
                {
                    return false;
                }
            }

            if( _criteria.ExcludeIsBootleg )
            {
                if( album.IsBootleg )
                {
                    return false;
                }
            }

            // Favorite and banned state are looked up for this profile, so the same album can pass
            // for one profile and fail for another.
            if( _criteria.RequireIsFavorite )
            {
                if( album.GetIsFavorite( _profileid ) == false )
                {
                    return false;
                }
            }

            if( _criteria.ExcludeIsFavorite )
            {
                if( album.GetIsFavorite( _profileid ) )
                {
                    return false;
                }
            }

            if( _criteria.RequireIsBanned )
            {
                if( album.GetIsBanned( _profileid ) == false )
                {
                    return false;
                }
            }

            if( _criteria.ExcludeIsBanned )
            {
                if( album.GetIsBanned( _profileid ) )
                {
                    return false;
                }
            }

            if( _criteria.RequireRatings.Count > 0 )
            {
                // A rating set for this profile overrides the album's own rating. If neither
                // exists, the nullable null is what gets looked up in the list.
                if( _criteria.RequireRatings.Contains( album.GetRating( _profileid ) ?? album.Rating ) == false )
                {
                    return false;
                }
            }

            // Exclusion resolves the rating the same way. For example, a profile rating of 2 on an
            // album whose own rating is 5 is tested as 2.
            if( _criteria.ExcludeRatings.Count > 0 )
            {
                if( _criteria.ExcludeRatings.Contains( album.GetRating( _profileid ) ?? album.Rating ) )
                {
                    return false;
                }
            }

            // In And mode every required main performer must be present. Otherwise one is enough.
            // Exclusion rejects on any match in both modes.
            if( _criteria.MainPerformersMode == CriteriaMode.And )
            {
                // For example, in And mode a requirement for performers A and B rejects an album
                // whose only main performer is A. In the other mode that album passes.
                if( _requiremainperformers.Length > 0 )
                {
                    if( _requiremainperformers.All( x => album.MainPerformers.Contains( x ) ) == false )
                    {
                        return false;
                    }
                }

                if( _excludemainperformers.Length > 0 )
                {
                    if( _Intersects( _excludemainperformers, album.MainPerformers ) )
                    {
                        return false;
                    }
                }
            }
            else
            {
                if( _requiremainperformers.Length > 0 )
                {
                    if( _Intersects( _requiremainperformers, album.MainPerformers ) == false )
                    {
                        return false;
                    }
                }

                if( _excludemainperformers.Length > 0 )
                {
                    if( _Intersects( _excludemainperformers, album.MainPerformers ) )
                    {
                        return false;
                    }
                }
            }

            // WithAncestry is recomputed inside each lambda, once for every genre in the filter
            // list. In And mode only the require side changes, and exclusion still rejects on any
            // single match.
            if( _criteria.GenresMode == CriteriaMode.And )
            {
                if( _requiregenres.Length > 0 )
                {
                    // Genre tests include ancestors, so requiring a top-level genre also matches
                    // albums tagged only with one of its styles.
                    if( _requiregenres.All( x => album.Genres.WithAncestry().Contains( x ) ) == false )
                    {
                        return false;
                    }
                }

                if( _excludegenres.Length > 0 )
                {
                    if( _excludegenres.Any( x => album.Genres.WithAncestry().Contains( x ) ) )
                    {
                        return false;
                    }
                }
            }
            else
            {
                if( _requiregenres.Length > 0 )
                {
                    if( _requiregenres.Any( x => album.Genres.WithAncestry().Contains( x ) ) == false )
                    {
                        return false;
                    }
                }

                if( _excludegenres.Length > 0 )
                {
                    if( _excludegenres.Any( x => album.Genres.WithAncestry().Contains( x ) ) )
                    {
                        return false;
                    }
                }
            }

            // Tags have no And mode. Any one required tag accepting the album is enough.
            if( _requiretags.Length > 0 )
            {
                // Each tag's AcceptsAlbum decides membership, so a tag can accept albums by its
                // own rule rather than by a stored tag list.
                if( _requiretags.Any( x => x.AcceptsAlbum( album ) ) == false )
                {
                    return false;
                }
            }

            if( _excludetags.Length > 0 )
            {
                if( _excludetags.Any( x => x.AcceptsAlbum( album ) ) )
                {
                    return false;
                }
            }

            // Labels are compared with the album's own label collection, with no ancestry. And
            // mode needs every required label, the other mode needs one, and any excluded label
            // rejects the album.
            if( _criteria.LabelsMode == CriteriaMode.And )
            {
                if( _requirelabels.Length > 0 )
                {
                    if( _requirelabels.All( x => album.Labels.Contains( x ) ) == false )
                    {
                        return false;
                    }
                }

                if( _excludelabels.Length > 0 )
                {
                    if( _excludelabels.Any( x => album.Labels.Contains( x ) ) )
                    {
                        return false;
                    }
                }
            }
            else
            {
                if( _requirelabels.Length > 0 )
                {
                    if( _requirelabels.Any( x => album.Labels.Contains( x ) ) == false )
                    {
                        return false;
                    }
                }

                if( _excludelabels.Length > 0 )
                {
                    if( _excludelabels.Any( x => album.Labels.Contains( x ) ) )
                    {
                        return false;
                    }
                }
            }

            // The album type must be one of the required types and none of the excluded ones. For
            // example, two required types accept an album of either type.
            if( _requiretypes.Length > 0 )
            {
                if( _Contains( _requiretypes, album.Type ) == false )
                {
                    return false;
                }
            }

            if( _excludetypes.Length > 0 )
            {
                if( _Contains( _excludetypes, album.Type ) )
                {
                    return false;
                }
            }

            // The credit set is fetched only when a performer filter is active, which avoids
            // building it for every album.
            if( _requireperformers.Length > 0 || _excludeperformers.Length > 0 )
            {
                // GetPerformers is called once here, and the resulting set serves both the require
                // test and the exclude test.
                HashSet<LibraryPerformer> performers = album.GetPerformers();

                if( _criteria.PerformersMode == CriteriaMode.And )
                {
                    if( _requireperformers.Length > 0 )
                    {
                        if( _requireperformers.All( x => performers.Contains( x ) ) == false )
                        {
                            return false;
                        }
                    }

                    if( _excludeperformers.Length > 0 )
                    {
                        if( _excludeperformers.Any( x => performers.Contains( x ) ) )
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    if( _requireperformers.Length > 0 )
                    {
                        if( _requireperformers.Any( x => performers.Contains( x ) ) == false )
                        {
                            return false;
                        }
                    }

                    if( _excludeperformers.Length > 0 )
                    {
                        if( _excludeperformers.Any( x => performers.Contains( x ) ) )
                        {
                            return false;
                        }
                    }
                }
            }

            if( _requireproduction.Length > 0 || _excludeproduction.Length > 0 )
            {
                // Same structure as the performer test, using the album's production credits
                // instead.
                HashSet<LibraryPerformer> production = album.GetProduction();

                if( _criteria.ProductionMode == CriteriaMode.And )
                {
                    if( _requireproduction.Length > 0 )
                    {
                        if( _requireproduction.All( x => production.Contains( x ) ) == false )
                        {
                            return false;
                        }
                    }

                    if( _excludeproduction.Length > 0 )
                    {
                        if( _excludeproduction.Any( x => production.Contains( x ) ) )
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    if( _requireproduction.Length > 0 )
                    {
                        if( _requireproduction.Any( x => production.Contains( x ) ) == false )
                        {
                            return false;
                        }
                    }

                    if( _excludeproduction.Length > 0 )
                    {
                        if( _excludeproduction.Any( x => production.Contains( x ) ) )
                        {
                            return false;
                        }
                    }
                }
            }

            if( _requirecomposers.Length > 0 || _excludecomposers.Length > 0 )
            {
                // Both branches fetch the composer set the same way. Only the require test differs
                // between them, All in one and Any in the other.
                if( _criteria.ComposersMode == CriteriaMode.And )
                {
                    HashSet<LibraryPerformer> composers = album.GetComposers();
                    if( _requirecomposers.Length > 0 )
                    {
                        if( _requirecomposers.All( x => composers.Contains( x ) ) == false )
                        {
                            return false;
                        }
                    }

                    if( _excludecomposers.Length > 0 )
                    {
                        if( _excludecomposers.Any( x => composers.Contains( x ) ) )
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    HashSet<LibraryPerformer> composers = album.GetComposers();
                    if( _requirecomposers.Length > 0 )
                    {
                        if( _requirecomposers.Any( x => composers.Contains( x ) ) == false )
                        {
                            return false;
                        }
                    }

                    if( _excludecomposers.Length > 0 )
                    {
                        if( _excludecomposers.Any( x => composers.Contains( x ) ) )
                        {
                            return false;
                        }
                    }
                }
            }

            if( _requireconductors.Length > 0 || _excludeconductors.Length > 0 )
            {
                // Same structure again, using the album's conductor credits.
                HashSet<LibraryPerformer> conductors = album.GetConductors();

                if( _criteria.ConductorsMode == CriteriaMode.And )
                {
                    if( _requireconductors.Length > 0 )
                    {
                        if( _requireconductors.All( x => conductors.Contains( x ) ) == false )
                        {
                            return false;
                        }
                    }

                    if( _excludeconductors.Length > 0 )
                    {
                        if( _excludeconductors.Any( x => conductors.Contains( x ) ) )
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    if( _requireconductors.Length > 0 )
                    {
                        if( _requireconductors.Any( x => conductors.Contains( x ) ) == false )
                        {
                            return false;
                        }
                    }

                    if( _excludeconductors.Length > 0 )
                    {
                        if( _excludeconductors.Any( x => conductors.Contains( x ) ) )
                        {
                            return false;
                        }
                    }
                }
            }

            // Locations are tested per track. An album split across two locations meets a
            // requirement for either one, because a single track on a required location is enough.
            if( _requirelocations.Length > 0 )
            {
                if( album.Tracks.Any( track => _Contains( _requirelocations, track.StorageBackendId ) ) == false )
                {
                    return false;
                }
            }

            // A single track on an excluded location rejects the whole album.
            if( _excludelocations.Length > 0 )
            {
                if( album.Tracks.Any( track => _Contains( _excludelocations, track.StorageBackendId ) ) )
                {
                    return false;
                }
            }

            // Contains here is the LINQ search over the array, a linear scan of the given ids by
            // value.
            if( _requiredownloadedalbumids.Length > 0 )
            {
                if( _requiredownloadedalbumids.Contains( album.AlbumId ) == false )
                {
                    return false;
                }
            }

            if( _excludedownloadedalbumids.Length > 0 )
            {
                if( _excludedownloadedalbumids.Contains( album.AlbumId ) )
                {
                    return false;
                }
            }

            // An album with no date fails the range test. With InvertDateRange set, undated albums
            // pass instead, along with those outside the range.
            if( _mindate.HasValue || _maxdate.HasValue )
            {
                // The kind of date comes from the criteria's ordering preference, so the range
                // test uses the same date the sort uses. For example, an album dated before the
                // minimum fails. With InvertDateRange it passes instead, and an album inside the
                // range fails.
                bool hasdate = album.GetDate( _criteria.Ordering.AlbumDatePreference ).HasValue &&
                               ( _mindate.HasValue == false || album.GetDate( _criteria.Ordering.AlbumDatePreference ) >= _mindate ) &&
                               ( _maxdate.HasValue == false || album.GetDate( _criteria.Ordering.AlbumDatePreference ) <= _maxdate );
                if( _criteria.InvertDateRange )
                {
                    hasdate = !hasdate;
                }

                if( hasdate == false )
                {
                    return false;
                }
            }

            // These presence tests use the same preferred date but do not depend on the range
            // test. Combining RequireHasDate with an inverted range lets through only dated albums
            // that fall outside the range.
            if( _criteria.ExcludeHasDate )
            {
                if( album.GetDate( _criteria.Ordering.AlbumDatePreference ).HasValue )
                {
                    return false;
                }
            }

            if( _criteria.RequireHasDate )
            {
                if( album.GetDate( _criteria.Ordering.AlbumDatePreference ).HasValue == false )
                {
                    return false;
                }
            }

            if( _minimportdate != null || _maximportdate != null )
            {
                // Unlike the release-date test, the import date is compared directly and has no
                // missing-value case. Inverting the test selects albums imported outside the
                // range.
                bool hasimportdate = ( _minimportdate == null || album.ImportDate >= _minimportdate.Value ) &&
                                     ( _maximportdate == null || album.ImportDate <= _maximportdate.Value );
                if( _criteria.InvertImportDateRange )
                {
                    hasimportdate = !hasimportdate;
                }

                if( hasimportdate == false )
                {
                    return false;
                }
            }

            if( _importedsince != null )
            {
                // For example, with a 7-day requirement, an album imported 10 days ago is earlier
                // than the cutoff and fails, while one imported 3 days ago passes.
                if( album.ImportDate < _importedsince )
                {
                    return false;
                }
            }

            if( _notimportedsince != null )
            {
                // This is the mirror test. With 7 days, an album imported 3 days ago is later than
                // the cutoff and fails.
                if( album.ImportDate > _notimportedsince )
                {
                    return false;
                }
            }

            // Last-play time is aggregated for this profile. An album that was never played fails
            // "played since" but passes "not played since".
            if( _playedsince != null || _notplayedsince != null )
            {
                DateTime? lastplay = album.GetLastPlayAggregated( _profileid );

                if( _playedsince != null )
                {
                    if( lastplay == null || lastplay < _playedsince )
                    {
                        return false;
                    }
                }

                // For example, "not played in 30 days" rejects an album last played 5 days ago and
                // accepts one last played 60 days ago.
                if( _notplayedsince != null && lastplay != null )
                {
                    if( lastplay > _notplayedsince )
                    {
                        return false;
                    }
                }
            }

            if( _criteria.RequireInTheMostPlayedN != null )
            {
                // The index is requested with includeall, so hidden albums are ranked only when
                // they are also allowed to pass. For example, with N = 10 the album must be
                // reported by IsInTopN as within the top 10 for this profile.
                LibraryMostPlayed<LibraryAlbum> content = _library.Index.GetAlbumsByMostPlayed( _profileid, includeall );
                if( content.IsInTopN( album, _criteria.RequireInTheMostPlayedN.Value ) == false )
                {
                    return false;
                }
            }

            if( _criteria.ExcludeInTheMostPlayedN != null )
            {
                // The index is fetched again here on its own, so this test does not depend on the
                // require test above having run.
                LibraryMostPlayed<LibraryAlbum> content = _library.Index.GetAlbumsByMostPlayed( _profileid, includeall );
                if( content.IsInTopN( album, _criteria.ExcludeInTheMostPlayedN.Value ) )
                {
                    return false;
                }
            }

            if( _keytextfilter != null )
            {
                // The album is matched against the regex prepared in the constructor, with _env
                // passed along to the matcher.
                if( LibraryUtils.MatchKeyTextFilter( _keytextfilter, album, _env ) == false )
                {
                    return false;
                }
            }

            if( _criteria.MinTrackCount != null )
            {
                // Count limits are inclusive. A minimum of 10 accepts an album of exactly 10
                // tracks, and a maximum of 10 rejects only albums of 11 or more.
                if( album.Tracks.Count < _criteria.MinTrackCount.Value )
                {
                    return false;
                }
            }

            if( _criteria.MaxTrackCount != null )
            {
                if( album.Tracks.Count > _criteria.MaxTrackCount.Value )
                {
                    return false;
                }
            }

            if( _criteria.RequireHasBackCover )
            {
                if( album.HasBackCover == false )
                {
                    return false;
                }
            }

            if( _criteria.ExcludeHasBackCover )
            {
                if( album.HasBackCover )
                {
                    return false;
                }
            }

            if( _criteria.RequireHasAdditionalImages )
            {
                if( album.HasAdditionalImages == false )
                {
                    return false;
                }
            }

            if( _criteria.ExcludeHasAdditionalImages )
            {
                if( album.HasAdditionalImages )
                {
                    return false;
                }
            }

            if( _criteria.RequireHasLinerNotes )
            {
                if( album.HasLinerNotes == false )
                {
                    return false;
                }
            }

            if( _criteria.ExcludeHasLinerNotes )
            {
                if( album.HasLinerNotes )
                {
                    return false;
                }
            }

            if( _criteria.RequireHasPdf )
            {
                if( album.HasPdf == false )
                {
                    return false;
                }
            }

            if( _criteria.ExcludeHasPdf )
            {
                if( album.HasPdf )
                {
                    return false;
                }
            }

            if( _criteria.RequireHasGenres )
            {
                // Only the album's own genres are counted here, with no ancestry involved.
                if( album.Genres.Count() == 0 )
                {
                    return false;
                }
            }

            if( _criteria.ExcludeHasGenres )
            {
                if( album.Genres.Count() > 0 )
                {
                    return false;
                }
            }

            if( _criteria.MinImageCount != null )
            {
                // Image and media count limits are inclusive in the same way as the track count
                // limits.
                if( album.ImageCount < _criteria.MinImageCount.Value )
                {
                    return false;
                }
            }

            if( _criteria.MaxImageCount != null )
            {
                if( album.ImageCount > _criteria.MaxImageCount.Value )
                {
                    return false;
                }
            }

            if( _criteria.MinMediaCount != null )
            {
                if( album.MediaCount < _criteria.MinMediaCount.Value )
                {
                    return false;
                }
            }

            if( _criteria.MaxMediaCount != null )
            {
                if( album.MediaCount > _criteria.MaxMediaCount.Value )
                {
                    return false;
                }
            }

            if( _criteria.RequireIsExportSupported )
            {
                // At least one exportable track is needed. All is true on an empty track list, so
                // an album with no tracks fails. The exclusion rejects the album as soon as any
                // track is exportable.
                if( album.Tracks.All( x => x.IsExportSupported == false ) )
                {
                    return false;
                }
            }

            if( _criteria.ExcludeIsExportSupported )
            {
                if( album.Tracks.Any( x => x.IsExportSupported ) )
                {
                    return false;
                }
            }

            if( _criteria.RequireIsDownloadSupported )
            {
                // Download support is read from a flag on the album itself, not scanned per track.
                if( album.IsDownloadSupported == false )
                {
                    return false;
                }
            }

            if( _criteria.ExcludeIsDownloadSupported )
            {
                if( album.IsDownloadSupported )
                {
                    return false;
                }
            }

            if( _criteria.RequireIsMQA )
            {
                // A track counts as MQA when its MQA sample rate is not null. One such track
                // satisfies the requirement, and one such track also triggers the exclusion.
                if( album.Tracks.All( x => x.MQASampleRate == null ) )
                {
                    return false;
                }
            }

            if( _criteria.ExcludeIsMQA )
            {
                if( album.Tracks.Any( x => x.MQASampleRate != null ) )
                {
                    return false;
                }
            }

            if( _criteria.RequireSampleRates.Count > 0 )
            {
                // A track with no sample rate never matches. For example, required rates of 44100
                // and 96000 accept an album if any of its tracks runs at either rate.
                if( album.Tracks.Any( x => _Contains( _criteria.RequireSampleRates, x.SampleRate ) ) == false )
                {
                    return false;
                }
            }

            if( _criteria.ExcludeSampleRates.Count > 0 )
            {
                if( album.Tracks.Any( x => _Contains( _criteria.ExcludeSampleRates, x.SampleRate ) ) )
                {
                    return false;
                }
            }

            // The album fails only when every track is a lossy track below the minimum. Lossless
            // tracks, whose bit rate is null, stop it from failing, and an album with no tracks
            // always fails.
            if( _criteria.MinLossyBitRate != null )
            {
                // For example, with a minimum of 192, an album whose tracks are all lossy at 128
                // fails, while an album with one 128 track and one 256 track passes.
                if( album.Tracks.All( x => x.LossyBitRate != null && x.LossyBitRate < _criteria.MinLossyBitRate.Value ) )
                {
                    return false;
                }
            }

            if( _criteria.MaxLossyBitRate != null )
            {
                // This is the same rule turned around. With a maximum of 256, the album fails only
                // when every track is lossy and above 256.
                if( album.Tracks.All( x => x.LossyBitRate != null && x.LossyBitRate > _criteria.MaxLossyBitRate.Value ) )
                {
                    return false;
                }
            }

            if( _criteria.MinLoudnessRange != null )
            {
                // An album without a loudness range passes both loudness limits.
                if( album.LoudnessRange != null && album.LoudnessRange.Value < _criteria.MinLoudnessRange.Value )
                {
                    return false;
                }
            }

            if( _criteria.MaxLoudnessRange != null )
            {
                // Both loudness limits are inclusive, so a value equal to the limit passes.
                if( album.LoudnessRange != null && album.LoudnessRange.Value > _criteria.MaxLoudnessRange.Value )
                {
                    return false;
                }
            }

            if( _criteria.RequireBitsPerSample.Count > 0 )
            {
                // Bit depth uses the same per-track, any-match rule as sample rate, and a track
                // with no value never matches.
                if( album.Tracks.Any( x => _Contains( _criteria.RequireBitsPerSample, x.BitsPerSample ) ) == false )
                {
                    return false;
                }
            }

            if( _criteria.ExcludeBitsPerSample.Count > 0 )
            {
                if( album.Tracks.Any( x => _Contains( _criteria.ExcludeBitsPerSample, x.BitsPerSample ) ) )
                {
                    return false;
                }
            }

            if( _criteria.RequireChannelLayout.Count > 0 )
            {
                // Channel layouts are matched on any track through their display string.
                if( album.Tracks.Any( x => _Contains( _criteria.RequireChannelLayout, x.ChannelLayout ) ) == false )
                {
                    return false;
                }
            }

            if( _criteria.ExcludeChannelLayout.Count > 0 )
            {
                if( album.Tracks.Any( x => _Contains( _criteria.ExcludeChannelLayout, x.ChannelLayout ) ) )
                {
                    return false;
                }
            }

            if( _criteria.RequireFileFormats.Count > 0 )
            {
                // Streaming albums have no file format on their tracks. Their content source is
                // mapped to a format so that filters can name a service just as they name a file
                // format.
                if( album.Tracks.Any( x => _Contains( _criteria.RequireFileFormats, x.ApiFileFormat ) ) == false )
                {
                    // for these purposes, count streaming services as a file format too

                    if( !Utils.IsServiceMedia( album.ContentSource ) ||
                        !_criteria.RequireFileFormats.Contains( Utils.StreamingSourceToFileFormat( album.ContentSource ) ) )
                    {
                        // Reached when the album is not service media, or when its mapped service
                        // format is not among the required formats.
                        return false;
                    }
                }
            }

            if( _criteria.ExcludeFileFormats.Count > 0 )
            {
                // Either a track with an excluded format or an excluded mapped service format
                // rejects the album.
                if( album.Tracks.Any( x => _Contains( _criteria.ExcludeFileFormats, x.ApiFileFormat ) ) ||
                    ( Utils.IsServiceMedia( album.ContentSource ) &&
                      _criteria.ExcludeFileFormats.Contains( Utils.StreamingSourceToFileFormat( album.ContentSource ) ) ) )
                {
                    return false;
                }
            }

            if( _criteria.RequireMultipleFileFormats )
            {
                // Tracks with no format count as one distinct value, a null.
                if( album.Tracks.Select( x => x.ApiFileFormat ).Distinct().Count() < 2 )
                {
                    // For example, tracks all of one format give one distinct value and fail. The
                    // same tracks plus one track with no format give two values and pass. An empty
                    // album gives zero and fails.
                    return false;
                }
            }

            if( _criteria.ExcludeMultipleFileFormats )
            {
                // An album of one format, an album where every track lacks a format, and an empty
                // album all have at most one distinct value, so all of them pass this exclusion.
                if( album.Tracks.Select( x => x.ApiFileFormat ).Distinct().Count() > 1 )
                {
                    return false;
                }
            }

            if( _criteria.RequireDuplicates )
            {
                // The album passes when it is itself marked as a duplicate, or when its duplicate
                // count is nonzero.
                if( album.IsDuplicate == false && album.DuplicateCount == 0 )
                {
                    return false;
                }
            }

            // The album passes if it is one of the influence-linked albums, or if its genres
            // overlap the gathered set. Styles take precedence: when any sub-level genre was
            // collected, top-level genres are ignored for the overlap test.
            if( _similarto )
            {
                // The variable genre holds the influence-album test, and style holds the genre
                // overlap test. Overlap uses the album's own genres without ancestry. For example,
                // when styles were gathered, an album sharing only a top-level genre fails unless
                // it is influence-linked.
                bool genre = _Contains( _similaralbums, album );
                bool style = _similarstyles.Length > 0
                    ? _Intersects( _similarstyles, album.Genres )
                    : _Intersects( _similargenres, album.Genres );
                if( !genre && !style )
                {
                    return false;
                }
            }

            if( _criteria.RequireHasCorruptTracks )
            {
                // Corruption is checked per track, and one corrupt track decides both the
                // requirement and the exclusion.
                if( album.Tracks.Any( x => x.IsCorrupt ) == false )
                {
                    return false;
                }
            }

            if( _criteria.ExcludeHasCorruptTracks )
            {
                if( album.Tracks.Any( x => x.IsCorrupt ) )
                {
                    return false;
                }
            }

            if( _criteria.RequireIsIdentified )
            {
                if( album.IsIdentified == false )
                {
                    return false;
                }
            }

            if( _criteria.ExcludeIsIdentified )
            {
                if( album.IsIdentified )
                {
                    return false;
                }
            }

            if( _criteria.RequireHasMainImage )
            {
                // Main-image presence is tested by a null check on the album's MainImage.
                if( album.MainImage == null )
                {
                    return false;
                }
            }

            if( _criteria.ExcludeHasMainImage )
            {
                if( album.MainImage != null )
                {
                    return false;
                }
            }

            if( _criteria.RequireContiguousTracks )
            {
                if( album.AreTracksContiguous( includeall ) == false )
                {
                    return false;
                }
            }

            if( _criteria.ExcludeContiguousTracks )
            {
                if( album.AreTracksContiguous( includeall ) )
                {
                    return false;
                }
            }

            if( _requiremainimagesizes.Length > 0 )
            {
                // A size requirement rejects an album with no main image, or one whose image has
                // no size, before any size is compared.
                if( album.MainImage == null || album.MainImage.Size == null ||
                    _Contains( _requiremainimagesizes, album.MainImage.Size.Value ) == false )
                {
                    return false;
                }
            }

            if( _excludemainimagesizes.Length > 0 )
            {
                // Albums whose main image is missing or has no size pass the exclusion.
                if( album.MainImage != null && album.MainImage.Size != null &&
                    _Contains( _excludemainimagesizes, album.MainImage.Size.Value ) )
                {
                    return false;
                }
            }

            // With no criterion set, every referenced album that is not hidden reaches this line.
            return true;
        }

        /// <summary>
        /// Every _Intersects and _Contains overload on classes compares by reference, so library
        /// objects must be the same shared instances held by the library.
        /// </summary>
        private bool _Intersects<T>( T[] set, CheapSet<T> otherset ) where T : class
        {
            // Delegates to CheapSet's own Intersects, passing the array as the argument.
            return otherset.Intersects( set );
        }

        private bool _Intersects<T>( CheapSet<T> set, T[] otherset ) where T : class
        {
            // Same delegation as above, with the CheapSet given first.
            return set.Intersects( otherset );
        }

        /// <summary>
        /// A nested scan that costs the set size times the array size and returns on the first
        /// shared instance. If either side is empty, the loops never run and the result is false.
        /// </summary>
        private bool _Intersects<T>( T[] otherset, IEnumerable<T> set ) where T : class
        {
            foreach( T p in set )
            {
                foreach( T t in otherset )
                {
                    if( ReferenceEquals( p, t ) )
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The same scan as the overload above, with the parameters in the other order.
        /// </summary>
        private bool _Intersects<T>( IEnumerable<T> set, T[] otherset ) where T : class
        {
            foreach( T p in set )
            {
                foreach( T t in otherset )
                {
                    if( ReferenceEquals( p, t ) )
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Compares each credit's Performer by reference with the array entries, not the credit
        /// object itself.
        /// </summary>
        private bool _Intersects( LibraryPerformer[] set, ShortList<LibraryCredit> otherset )
        {
            for( int i = 0; i < otherset.Count; i++ )
            {
                for( int j = 0; j < set.Length; j++ )
                {
                    if( ReferenceEquals( set[ j ], otherset[ i ].Performer ) )
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Array-to-array version of the scan. It returns false when either array is empty.
        /// </summary>
        private bool _Intersects<T>( T[] set, T[] otherset ) where T : class
        {
            for( int i = 0; i < otherset.Length; i++ )
            {
                for( int j = 0; j < set.Length; j++ )
                {
                    if( ReferenceEquals( set[ j ], otherset[ i ] ) )
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Layouts are compared by their display string, so the filter's strings must match
        /// ToDisplayString exactly, including case.
        /// </summary>
        private bool _Contains( IList<string> set, StreamChannelLayout layout )
        {
            // The display string is built once per call, not once per entry, and then compared
            // with each entry using ordinal string equality.
            string layoutString = layout.ToDisplayString();

            foreach( var item in set )
            {
                if( item == layoutString )
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A track with no value never matches, so it can neither satisfy a requirement nor trigger
        /// an exclusion.
        /// </summary>
        private bool _Contains( IList<FileFormat> set, FileFormat? single )
        {
            if( single == null )
            {
                return false;
            }

            foreach( var item in set )
            {
                if( item == single.Value )
                {
                    return true;
                }
            }

            return false;
        }

        private bool _Contains( IList<int> set, int? single )
        {
            // Same null rule as the file-format overload. A track with no value matches nothing,
            // so it neither meets a required sample rate or bit depth nor triggers an exclusion of
            // one.
            if( single == null )
            {
                return false;
            }

            foreach( var item in set )
            {
                if( item == single.Value )
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Guids are compared by value here, unlike the reference comparison used for library
        /// objects.
        /// </summary>
        private bool _Contains( Guid[] set, Guid single )
        {
            for( int i = 0; i < set.Length; i++ )
            {
                if( set[ i ] == single )
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Image sizes and album types are compared with ==, by value.
        /// </summary>
        private bool _Contains( ImageSize[] set, ImageSize single )
        {
            for( int i = 0; i < set.Length; i++ )
            {
                if( set[ i ] == single )
                {
                    return true;
                }
            }

            return false;
        }

        private bool _Contains( AlbumType[] set, AlbumType single )
        {
            for( int i = 0; i < set.Length; i++ )
            {
                if( set[ i ] == single )
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A reference search used by the similar-albums test. A different object carrying the same
        /// album id would not match.
        /// </summary>
        private bool _Contains<T>( T[] set, T single ) where T : class
        {
            for( int i = 0; i < set.Length; i++ )
            {
                if( ReferenceEquals( set[ i ], single ) )
                {
                    return true;
                }
            }

            return false;
        }
    }
}
