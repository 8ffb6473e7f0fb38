/*
 * Runs one music search across the local library and remote services and keeps the merged results
 * for readers. Compute first clears per-search state, then searches the library index, the user's
 * playlists and the profile's tags together. Those local hits go into a single streaming search
 * request, whose response is mapped back to library or metadata objects, grouped into versions and
 * stored in shared lists, while a separate concert search fills the song and venue lists. After
 * both searches finish, the lists and the resolved top result are turned into a
 * UnifiedSearchEvent. EndMutation reruns Compute only when storage backends or logged-in services
 * changed since ResetCachingState last recorded them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Base;
using PetitSearch;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Metadata;
using Zalsabex.ServiceProxies.InternetRadioService;
using Zalsabex.ServiceProxies.SearchService;
using Zalsabex;
using Zalsabex.Broker.Zenvenex;
using Zalsabex.BitsManagement;
using Zalsabex.Concurrency;
using Zalsabex.Logging;
using Zalsabex.Search.PetitSearch.SpellingCorrection;
using Zalsabex.Search.Utils;
using Zalsabex;
using static Base.Status;

namespace Zalsabex.Broker.Music;

/// <summary>
/// Copy must return this same type because the class passes itself to SharedObject. Top-result
/// fields and the search event are read through Read, while the list properties hand out the
/// SharedList instances themselves.
/// </summary>
public class UnifiedSearchResults : SharedObject<UnifiedSearchResults, MediaThread>, Api.UnifiedSearchResults, IDisposable, IUnifiedSearchResults
{
    private readonly Zalsabex.Logging.Logger Log = new Logger("music/search", "searchdebug", Bits.Gate("zalsabex.broker.music.search.debug"));

    private readonly SearchParameters _params;
    private readonly Library          _library;

    private bool _isdisposed;

    /// <summary>
    /// Storage backend sequence recorded at the last Compute; EndMutation compares it with the live
    /// value to decide whether to search again.
    /// </summary>
    private int _last_storage_backend_set_seq = 0;

    /// <summary>
    /// Logged-in media sources recorded at the last Compute; EndMutation compares them by set
    /// equality, so their order does not matter.
    /// </summary>
    private HashSet<MediaSource> _last_logged_in_services = new HashSet<MediaSource>();
    /// <summary>
    /// Copied from the streaming response, written into the search event and exposed as
    /// IsClassical.
    /// </summary>
    private bool _is_classical_search;
    private UnifiedSearchEvent _unified_search_event;
    /// <summary>
    /// Set to a fresh empty LibrarySearchResults on every Compute by ClearResultState.
    /// </summary>
    private LibrarySearchResults _library_results;
    // service results
    private readonly SharedList<PerformerLite>    _performers     = new SharedList<PerformerLite>();
    private readonly SharedList<PerformerLite>    _composers      = new SharedList<PerformerLite>();
    private readonly SharedList<WorkLite>         _works          = new SharedList<WorkLite>();
    /// <summary>
    /// Filled only by the concert search in ZenvenexSearch, and left unchanged when that search
    /// returns null or throws.
    /// </summary>
    private readonly SharedList<ZenvenexSong>         _nugssongs      = new SharedList<ZenvenexSong>();
    private readonly SharedList<ZenvenexVenue>        _nugsvenues     = new SharedList<ZenvenexVenue>();
    private readonly SharedList<AlbumLiteVersions> _albumversions   = new SharedList<AlbumLiteVersions>();
    private readonly SharedList<TrackLiteVersions> _trackversions   = new SharedList<TrackLiteVersions>();
    private readonly SharedList<Channel>       _channels    = new SharedList<Channel>();
    private readonly SharedList<LabelLite>     _labels      = new SharedList<LabelLite>();
    private readonly SharedList<Tag>           _tags        = new SharedList<Tag>();
    private readonly SharedList<BrowserGenre>  _genres      = new SharedList<BrowserGenre>();
    private readonly SharedList<Api.Playlist>      _playlists   = new SharedList<Api.Playlist>();
    // metadata results

    private readonly List<AlbumLite>     _meta_albums     = new List<AlbumLite>();
    private readonly List<TrackLite>     _meta_tracks     = new List<TrackLite>();
    private readonly List<WorkLite>      _meta_works      = new List<WorkLite>();
    private readonly List<PerformerLite> _meta_performers = new List<PerformerLite>();
    private readonly List<PerformerLite> _meta_composers  = new List<PerformerLite>();

    /// <summary>
    /// Cleared at the start of every Compute and again on Dispose.
    /// </summary>
    private readonly SharedList<TopSearchResult> _top_results = new SharedList<TopSearchResult>();

    /// <summary>
    /// Overall top result. SetTopResult sets the field that matches the response's top result type,
    /// and DetermineTopResults reports the first non-null field in the order album, track,
    /// performer, composer, work.
    /// </summary>
    private AlbumLiteVersions _top_album;
    private TrackLiteVersions _top_track;
    private PerformerLite     _top_performer;
    private PerformerLite     _top_composer;
    private WorkLite          _top_work;

    /// <summary>
    /// Library-side top result. It is set when the resolved performer, composer or work is a
    /// library object, or, for albums and tracks, when the response names the top result by a
    /// client id.
    /// </summary>
    private AlbumLiteVersions _top_lib_album;
    private TrackLiteVersions _top_lib_track;
    private PerformerLite     _top_lib_performer;
    private PerformerLite     _top_lib_composer;
    private WorkLite          _top_lib_work;
    private SearchTrace _client_trace;

    public UnifiedSearchResults(Library library, SearchParameters p, SearchTrace searchTrace)
    {
        _library = library;
        _params  = p;

        _client_trace = searchTrace;
        // The Id is the first 8 hex digits of a new GUID in "N" format, which has 32 digits and no
        // hyphens. Collections is read here and read again in FinishPopulatingSearchEvent.
        _unified_search_event = new UnifiedSearchEvent()
        {
            Id          = Guid.NewGuid().ToString("N")[..8],
            Query       = p.Terms,
            Collections = _library.State.Metadata.StreamingContext.Collections,
        };
    }

    /// <summary>
    /// Sort key for album versions: library copies get -1, the preferred service 0, any other
    /// source 1. For example, versions [other service, preferred, library] are ordered library,
    /// preferred, other.
    /// </summary>
    private static int GetStreamingAlbumPriority(AlbumLite album, MediaSource? preferredStreamingService)
    {
        if (album.Source == MediaSource.Library)
            return -1;

        return album.ContentSource == preferredStreamingService ? 0 : 1;
    }

    /// <summary>
    /// Same ranking as GetStreamingAlbumPriority, but it reads the preferred service from the
    /// library on each call; it is used as the OrderBy key in ExtractPreferredTrackTitles.
    /// </summary>
    private int GetStreamingTrackPriority(TrackLite track)
    {
        if (track.Source == MediaSource.Library)
            return -1;

        return track.ContentSource == _library.LibraryApi.PreferredStreamingService ? 0 : 1;
    }

    /// <summary>
    /// Ranks the profile's tags against the query with an in-memory index and returns details for
    /// at most 10 hits. These details are sent in the streaming request and later matched back to
    /// ClientTagId.
    /// </summary>
    private async Task<List<LibraryTagDetails>> ComputeTags(string query)
    {
        var profile = _library.State.Accounts.GetProfile(_params.ProfileId);
        // Without a profile there is nothing to build tag details with, so the streaming request
        // gets no tags.
        if (profile == null)
            return [];

        // Deleted tags are left out. The index is built again from scratch on every call, so it
        // always reflects the current tag set.
        var documents = _library.TagManager.Tags.Where(x => !x.IsDeleted).Select(tag => new RescoreTagDocument
        {
            Id = tag.TagId.ToString(),
            Name = tag.Name,
            Tag = tag,
        }).ToList();

        var tagIndex = SearchIndex<RescoreTagDocument>.Create(storeDocuments: true);
        await tagIndex.IndexDocuments(documents);

        var results = await tagIndex.Search(new SearchRequest(query, Size: 10));

        return results.Hits.Select(x => x.Document.Tag.GetDetails(_library, profile)).ToList();
    }

    /// <summary>
    /// Ranks every playlist against the query and returns at most 10 hits with their stored
    /// documents. StreamingSearch needs these documents to turn returned playlist ids back into
    /// playlists.
    /// </summary>
    private async Task<List<Hit<RescorePlaylistDocument>>> ComputePlaylists(string query)
    {
        var documents = _library.PlaylistManager.AllPlaylists.Select(x => new RescorePlaylistDocument
        {
            Id = x.PlaylistId.ToString(),
            Name = x.Name,
            ItemCountScore = Math.Log(1 + (x.ItemCount ?? 0)),
            Playlist = x,
        }).ToList();

        var playlistIndex = SearchIndex<RescorePlaylistDocument>.Create(storeDocuments: true);
        await playlistIndex.IndexDocuments(documents);

        var results = await playlistIndex.Search(new SearchRequest(query, Size: 10));

        return results.Hits.ToList();
    }

    public Task<Result> Compute(CancellationToken cancellationToken)
    {
        return ComputeSearch2(cancellationToken);
    }

    /// <summary>
    /// Order matters. Caching state is recorded first, old results are cleared, then local searches
    /// finish before the streaming search that consumes them starts. The concert search runs
    /// alongside the streaming search.
    /// </summary>
    public async Task<Result> ComputeSearch2(CancellationToken cancellationToken)
    {
        WriteBarrier();

        // Recording the storage sequence and logged-in services before searching makes EndMutation
        // compare against the state this run used.
        ResetCachingState();

        ClearResultState();

        // An invalid query returns Success after the clearing above, without starting the trace or
        // any search.
        if (!QueryValidator.IsValidQuery(_params.Terms))
        {
            return Success;
        }

        _client_trace.Start("search_complete");

        Log.WriteTrace($"starting search for query {_params.Terms}");

        // Cancellation is checked only here; after this point the token is passed on to the
        // library, streaming and concert searches.
        if (cancellationToken.IsCancellationRequested) return Status.Canceled;

        // These three searches run at the same time and all must complete, because the streaming
        // request is built from their results.
        var librarySearchTask       = _library.Index.SearchIndex.SearchLibrary2(_params.Terms, _params.MaxCount, _client_trace, cancellationToken);
        var computePlaylistsTask    = ComputePlaylists(_params.Terms);
        var computeTagsTask         = ComputeTags(_params.Terms);

        // If any of the three tasks faults, this await rethrows and no streaming or concert search
        // starts.
        await Task.WhenAll(librarySearchTask, computePlaylistsTask, computeTagsTask);

        // Reading Result here does not block, because WhenAll has already completed all three
        // tasks.
        var serviceSearchTask = StreamingSearch(librarySearchTask.Result, computePlaylistsTask.Result, computeTagsTask.Result, cancellationToken);
        var zenvenexSearchTask    = ZenvenexSearch(_params.Terms, _client_trace, cancellationToken);

        await Task.WhenAll(serviceSearchTask, zenvenexSearchTask);

        _client_trace.Finish("search_complete");
        _unified_search_event.ResponseTimeInMs = _client_trace["search_complete"];

        // This runs only after both searches are done, so the event is built from the final
        // contents of every list.
        FinishPopulatingSearchEvent();

        // Only the streaming search decides the returned status. A failed live-concert search is
        // logged inside ZenvenexSearch and does not change the result.
        return serviceSearchTask.Result;
    }

    /// <summary>
    /// Converts every result list into event items, using the profile for performer and composer
    /// favourites, then fills in the top results.
    /// </summary>
    private void FinishPopulatingSearchEvent()
    {
        _unified_search_event.IsClassical = _is_classical_search;
        _unified_search_event.Collections = _library.State.Metadata.StreamingContext.Collections;

        var profile = _library.State.Accounts.GetProfile(_params.ProfileId);
        _unified_search_event.Performers = ConvertToSearchResults(_performers, p => ToSearchResultEventItem(p, profile, isPerformer: true));
        _unified_search_event.Composers = ConvertToSearchResults(_composers, c => ToSearchResultEventItem(c, profile, isPerformer: false));
        _unified_search_event.Albums    = ConvertToSearchResults(_albumversions, ToSearchResultEventItem);
        // Empty version groups are filtered out because the track converter reads Tracks[0].
        _unified_search_event.Tracks    = ConvertToSearchResults(_trackversions.Where(tv => tv.Tracks.Count > 0), ToSearchResultEventItem);
        _unified_search_event.Songs     = ConvertToSearchResults(_nugssongs, ToSearchResultEventItem);
        _unified_search_event.Venues    = ConvertToSearchResults(_nugsvenues, ToSearchResultEventItem);
        _unified_search_event.Works     = ConvertToSearchResults(_works, ToSearchResultEventItem);
        _unified_search_event.Genres    = ConvertToSearchResults(_genres, ToSearchResultEventItem);
        _unified_search_event.Labels    = ConvertToSearchResults(_labels, ToSearchResultEventItem);
        _unified_search_event.Channels  = ConvertToSearchResults(_channels, ToSearchResultEventItem);
        _unified_search_event.Playlists = ConvertToSearchResults(_playlists, ToSearchResultEventItem);
        _unified_search_event.Tags      = ConvertToSearchResults(_tags, ToSearchResultEventItem);

        DetermineTopResults(profile);
    }

    /// <summary>
    /// Both chains check album, track, performer, composer and then work, and report the first
    /// non-null one; if all are null the event gets null.
    /// </summary>
    private void DetermineTopResults(Api.Profile profile)
    {
        _unified_search_event.TopResult = _top_album != null
            ? ToSearchResultEventItem(_top_album)
            : _top_track != null
                ? ToSearchResultEventItem(_top_track)
                : _top_performer != null
                    ? ToSearchResultEventItem(_top_performer, profile, isPerformer: true)
                    : _top_composer != null
                        ? ToSearchResultEventItem(_top_composer, profile, isPerformer: false)
                        : _top_work != null
                            ? ToSearchResultEventItem(_top_work)
                            : null;

        _unified_search_event.LibraryTopResult = _top_lib_album != null
            ? ToSearchResultEventItem(_top_lib_album)
            : _top_lib_track != null
                ? ToSearchResultEventItem(_top_lib_track)
                : _top_lib_performer != null
                    ? ToSearchResultEventItem(_top_lib_performer, profile, isPerformer: true)
                    : _top_lib_composer != null
                        ? ToSearchResultEventItem(_top_lib_composer, profile, isPerformer: false)
                        : _top_lib_work != null
                            ? ToSearchResultEventItem(_top_lib_work)
                            : null;
    }

    private List<SearchResultEventItem> ConvertToSearchResults<T>(IEnumerable<T> items, Func<T, SearchResultEventItem> converter)
    {
        return items.Select(converter).ToList();
    }

    /// <summary>
    /// Tags come from the local tag manager, so their event items are always marked as library
    /// items and identified.
    /// </summary>
    private static SearchResultEventItem ToSearchResultEventItem(Tag tag)
    {
        return new SearchResultEventItem
        {
            Id = tag.TagId.ToString(),
            MainLabel      = tag.Name,
            IsLibraryItem  = true,
            IsIdentified   = true,
        };
    }

    private static SearchResultEventItem ToSearchResultEventItem(Api.Playlist playlist)
    {
        return new SearchResultEventItem
        {
            Id = playlist.PlaylistId.ToString(),
            MainLabel      = playlist.Name,
            MetaInfo       = LibraryUtils.MediaSourceToStrings(playlist.Source),
            IsLibraryItem  = true,
            IsIdentified   = true,
        };
    }

    /// <summary>
    /// SecondaryLabels holds the channel location as a one-element list, or null when the location
    /// is blank.
    /// </summary>
    private static SearchResultEventItem ToSearchResultEventItem(Channel channel)
    {
        return new SearchResultEventItem
        {
            Id               = channel.ChannelId.ToString(),
            MainLabel        = channel.Name,
            SecondaryLabels  = string.IsNullOrWhiteSpace(channel.Location) ? null : [channel.Location],
            IsLibraryItem    = channel.IsInLibrary,
            IsIdentified     = true,
        };
    }

    /// <summary>
    /// The label name serves as the Id, and no MainLabel is set.
    /// </summary>
    private static SearchResultEventItem ToSearchResultEventItem(LabelLite label)
    {
        return new SearchResultEventItem
        {
            Id = label.Name,
            IsLibraryItem  = true,
            IsIdentified   = true,
        };
    }

    private static SearchResultEventItem ToSearchResultEventItem(BrowserGenre genre)
    {
        return new SearchResultEventItem
        {
            Id = genre.Name,
            HasImage = genre.Image != null,
        };
    }

    /// <summary>
    /// The song title serves as the Id, so two songs with the same title get the same Id.
    /// </summary>
    private static SearchResultEventItem ToSearchResultEventItem(ZenvenexSong song)
    {
        return new SearchResultEventItem()
        {
            Id = song.Title,
            MainLabel = song.Title,
            IsLibraryItem = false,
            IsIdentified = true,
        };
    }

    private static SearchResultEventItem ToSearchResultEventItem(ZenvenexVenue venue)
    {
        return new SearchResultEventItem()
        {
            Id = venue.Id.ToString(),
            MainLabel = venue.Name,
            IsLibraryItem = false,
            IsIdentified = true,
        };
    }

    /// <summary>
    /// Id uses the service work id when present, otherwise WorkId. Only LibraryWork instances count
    /// as library items, and IsFavorite is always false.
    /// </summary>
    private static SearchResultEventItem ToSearchResultEventItem(WorkLite workLite)
    {
        bool idLibraryItem = workLite is LibraryWork;
        var sooid = TinySooid.Get(workLite.ZalsabexWorkId ?? workLite.WorkId).ToString();
        return new SearchResultEventItem
        {
            Id = sooid,
            HasImage = workLite.Images?.Count > 0,
            IsFavorite = false,
            IsIdentified = true,
            IsLibraryItem = idLibraryItem,
            Type = "work",
        };
    }

    /// <summary>
    /// Uses the first version, which is the preferred one after the ordering in
    /// ExtractPreferredTrackTitles. Tracks not from the library count as identified; library tracks
    /// use their own IsIdentified flag. A title is sent only for unidentified tracks.
    /// </summary>
    private static SearchResultEventItem ToSearchResultEventItem(TrackLiteVersions trackLiteVersions)
    {
        var track = trackLiteVersions.Tracks[0];
        var libraryTrack    = track as LibraryTrack;
        var isLibraryItem   = libraryTrack != null;
        var isIdentified    = !isLibraryItem || (libraryTrack?.IsIdentified ?? true);

        // The id falls back in order: the stored service track id, then the one
        // TryGetZalsabexTrackId finds, then the local TrackId.
        var sooid = TinySooid.Get(track.ZalsabexTrackId ?? track.TryGetZalsabexTrackId() ?? track.TrackId).ToString();

        return new SearchResultEventItem
        {
            Id             = sooid,
            HasImage       = track.Album?.Image != null,
            IsFavorite     = libraryTrack?.GetIsFavoriteAnyProfile() ?? false,
            IsIdentified   = isIdentified,
            MainLabel      = isIdentified ? null : libraryTrack?.Title,
            IsLibraryItem  = isLibraryItem,
            Type           = "track",
        };
    }

    /// <summary>
    /// Mirrors the track converter for the first, preferred album version. Unidentified library
    /// albums also send their PerformedBy as a one-element SecondaryLabels list.
    /// </summary>
    private static SearchResultEventItem ToSearchResultEventItem(AlbumLiteVersions albumLiteVersions)
    {
        var album = albumLiteVersions.Albums[0];
        var libraryAlbum = album as LibraryAlbum;
        var isLibraryItem = libraryAlbum != null;
        var isIdentified = !isLibraryItem || (libraryAlbum?.IsIdentified ?? true);

        var sooid = TinySooid.Get(album.ZalsabexAlbumId ?? album.TryGetZalsabexAlbumId() ?? album.AlbumId).ToString();
        return new SearchResultEventItem
        {
            Id = sooid,
            HasImage       = album.Image != null,
            IsFavorite     = libraryAlbum?.GetIsFavoriteAnyProfile() ?? false,
            IsIdentified   = isIdentified,
            MainLabel      = isIdentified ? null : libraryAlbum?.Title,
            SecondaryLabels = isIdentified ? null : (libraryAlbum?.PerformedBy == null ? null : [libraryAlbum?.PerformedBy]),
            IsLibraryItem  = isLibraryItem,
            Type           = "album",
        };
    }

    /// <summary>
    /// Only a LibraryPerformer whose IsIdentified is true counts as identified; every other
    /// performer is sent with its name as MainLabel. The favourite flag is read for the given
    /// profile.
    /// </summary>
    private static SearchResultEventItem ToSearchResultEventItem(PerformerLite performer, Api.Profile profile, bool isPerformer)
    {
        bool isIdentified = performer is LibraryPerformer libraryPerformer && libraryPerformer.IsIdentified;

        var sooid = TinySooid.Get(performer.ZalsabexPerformerId ?? performer.PerformerId).ToString();

        return new SearchResultEventItem
        {
            Id = sooid,
            HasImage       = performer.Avatar != null,
            IsFavorite     = performer.IsFavorite[profile],
            IsIdentified   = isIdentified,
            MainLabel      = isIdentified ? null : performer.Name,
            IsLibraryItem  = performer is LibraryPerformer,
            Type           = isPerformer ? "performer" : "composer",
        };
    }

    /// <summary>
    /// Sends the local hits to the streaming search, then resolves each kind of returned id into
    /// library or metadata objects and replaces the matching result list. On failure it returns the
    /// error status and leaves every list as it was.
    /// </summary>
    private async Task<Result> StreamingSearch(LibrarySearchResults libraryResults, List<Hit<RescorePlaylistDocument>> playlists, List<LibraryTagDetails> tags, CancellationToken cancellationToken)
    {
        var context = _library.State.Metadata.RecommendationContext;
        var searchTask = await GetSearchResult(libraryResults, playlists, tags, cancellationToken, context);

        if (!searchTask.IsSuccess)
            return new Result(searchTask);

        var serviceResult = searchTask.Value;
        // This runs before any of the conversions below, which resolve ids through the same
        // context.
        context.InflateDependencies(serviceResult.Deps);

        var performers = serviceResult.Performers.Select(apiPerformerResult => ToPerformerLite(context, apiPerformerResult.ClientPerformerId, apiPerformerResult.PerformerId));
        _performers.Replace(performers);

        var composers = serviceResult.Composers.Select(apiPerformerResult => ToPerformerLite(context, apiPerformerResult.ClientPerformerId, apiPerformerResult.PerformerId));
        _composers.Replace(composers);

        var works = serviceResult.Works.Select(apiWorkResult => ToWorkLite(context, apiWorkResult.ClientWorkId, apiWorkResult.WorkId));
        _works.Replace(works);

        // Tracks are replaced here, before SetTopResult, because the track case there looks
        // through _trackversions; albums are passed to it as a list instead.
        var trackLiteVersions = ToTrackLiteVersions(context, serviceResult);
        _trackversions.Replace(trackLiteVersions);

        var albumLiteVersions = ToAlbumLiteVersions(context, serviceResult);
        _albumversions.Replace(albumLiteVersions);

        // Returned playlists are mapped back by PlaylistId to the local hits sent in the request.
        // ToDictionary requires those hits to have distinct ids.
        var playlistById = playlists.ToDictionary(x => x.Document.Playlist.PlaylistId);

        _playlists.Replace(serviceResult.Playlists.Select(x => playlistById[new(x.ClientPlaylistId)].Document.Playlist));

        // Tags are matched by comparing ClientTagId with the string form of the local TagId.
        var tagById = tags.ToDictionary(x => x.TagId.ToString());
        _tags.Replace(serviceResult.Tags.Select(x => tagById[x.ClientTagId]));

        // Labels the library cannot find, or that are not LabelLite, are dropped.
        _labels.Replace(serviceResult.Labels.Select(x =>
        {
            if (!_library.TryGetLabel(x.ClientLabelId, out var label))
                return null;
            return label as LabelLite;
        }).Where(x => x != null));

        var getGenreParameters = new GetGenreParameters()
        {
            IncludeHidden = _params.IncludeHidden,
        };
        // ClientGenreId is preferred over GenreId, and genres the library cannot resolve are
        // dropped before the browser list is built with the IncludeHidden setting.
        var serviceGenres = serviceResult.Genres
            .Select(x => _library.TryGetGenre(x.ClientGenreId ?? x.GenreId, out var genre) ? genre : null)
            .Where(g => g != null);

        var browserGenres = LibraryGenreUtils.ComputeBrowserGenreList(_library, getGenreParameters, serviceGenres, g => new LibraryBrowserGenre(_library, getGenreParameters, g)).ToList();

        _genres.Replace(browserGenres);

        // Channels are replaced only when stations come back; otherwise they stay empty from
        // ClearResultState.
        if (serviceResult.Stations is { Count: > 0 })
        {
            var countryCode = _library.State.Radio.CountryCode;
            // Stations without an id are skipped, and so are stations with no stream playable in
            // the current radio country.
            var allStations = serviceResult.Stations
                .Where(x => x.Station != null && !string.IsNullOrEmpty(x.Station.stationId))
                .Select(x => x.Station)
                .Where(x => IsStationAvailableInCountry(x, countryCode))
                .ToArray();
            var stationsContainer = new StationsContainer { stations = allStations };
            var stationChannels = _library.State.Radio.RealizeStations(stationsContainer);
            _channels.Replace(stationChannels);
        }


        SetTopResult(searchTask, albumLiteVersions, context);

        _is_classical_search = serviceResult.IsClassical;
        _unified_search_event.TestGroup = serviceResult.TestGroup;
        // Replaces the query stored at construction with the one the response reports.
        _unified_search_event.Query = serviceResult.Query;
        _unified_search_event.IsClassical = serviceResult.IsClassical;

        return new Result(Success);
    }

    /// <summary>
    /// A station is kept when no country is known, when it has no streams, or when any stream is
    /// unrestricted or lists the country. For example, with country "DE", streams restricted to
    /// ["FR"] and to [] make the station available.
    /// </summary>
    private static bool IsStationAvailableInCountry(Station station, string countryCode)
    {
        if (countryCode == null) return true;
        if (station.streams == null || station.streams.Length == 0) return true;

        return station.streams.Any(s => s.restrictedToCountries == null || s.restrictedToCountries.Length == 0 || s.restrictedToCountries.Contains(countryCode));
    }

    /// <summary>
    /// Concert search. Songs and venues are stored; failures are logged and reported as
    /// UnexpectedError, which ComputeSearch2 does not pass on.
    /// </summary>
    private async Task<Result> ZenvenexSearch(string terms, SearchTrace clientTrace, CancellationToken cancellationToken)
    {
        var zenvenex = _library.State.Zenvenex;
        try
        {
            clientTrace.Start(nameof(ZenvenexSearch));

            var result = await zenvenex.Search(terms, cancellationToken);

            if (result is not null)
            {
                _nugsvenues.Replace(result.Venues.ToList());
                _nugssongs.Replace(result.Songs.ToList());
                // Albums are counted in the log but are not stored.
                Log.WriteTrace("[zenvenex] Search result: {0} albums, {1} venues, {2} songs",
                    result.Albums.Count,
                    result.Venues.Count,
                    result.Songs.Count);
            }
        }
        catch (Exception e)
        {
            Log.WriteException("[zenvenex] Search failed", e);
            return UnexpectedError;
        }
        finally
        {
            // The trace span is closed whether the search succeeds or throws.
            clientTrace.Finish(nameof(ZenvenexSearch));
        }

        return Success;
    }

    /// <summary>
    /// Builds the request from the local library, playlist and tag hits, and sends it with the
    /// search terms, result limit and content preferences.
    /// </summary>
    private async Task<Base.Result<ApiSearchResponse>> GetSearchResult(LibrarySearchResults libraryResults, List<Hit<RescorePlaylistDocument>> playlists, List<LibraryTagDetails> tags, CancellationToken cancellationToken, Context context)
    {
        var request = SearchApiConverter.BuildApiSearch3Request(libraryResults, playlists, tags, _library, _params.ProfileId);
        return await _library.State.Metadata.Search3(request, context, _params.Terms, _params.MaxCount, _library.LibraryApi.ContentPreferencesString, cancellationToken);
    }

    /// <summary>
    /// Resolves the response's top result into one of the top-result fields. It must run after the
    /// album and track versions are built, because it picks the matching version group.
    /// </summary>
    private void SetTopResult(Result<ApiSearchResponse> searchTask, List<AlbumLiteVersions> albumLiteVersions, Context context)
    {
        var topResult = searchTask.Value.TopResult;
        if (topResult == null)
        {
            return;
        }

        switch (topResult.Type)
        {
            case "album":
                // A client id is parsed as a local album id and matched against each version's
                // AlbumId or a library album's ExternalAlbumId. The same group then also becomes
                // the library top album.
                if (topResult.ClientObjectId != null)
                {
                    var clientAlbumId = long.Parse(topResult.ClientObjectId);
                    _top_album = albumLiteVersions.FirstOrDefault(x => x.Albums.Any(a => a.AlbumId == clientAlbumId || a is LibraryAlbum la && la.ExternalAlbumId == clientAlbumId));
                    _top_lib_album = _top_album;
                }
                else
                if (topResult.ObjectId != null)
                {
                    // Without a client id, the metadata id is resolved through the context to an
                    // album id before matching, and only the overall top album is set.
                    var albumId = new Sooid(topResult.ObjectId);
                    var album = context.GetAlbumLite(albumId);
                    var brokerAlbumId = album.AlbumId;
                    _top_album = albumLiteVersions.FirstOrDefault(x => x.Albums.Any(a => a.AlbumId == brokerAlbumId || a is LibraryAlbum la && la.ExternalAlbumId == brokerAlbumId));
                }
                break;
            case "performer":
            {
                // A performer that resolves to a LibraryPerformer is also recorded as the library
                // top performer.
                var performer = ToPerformerLite(context, topResult.ClientObjectId, topResult.ObjectId);
                if (performer is LibraryPerformer)
                    _top_lib_performer = performer;

                _top_performer = performer;
                break;
            }
            case "composer":
            {
                var performer = ToPerformerLite(context, topResult.ClientObjectId, topResult.ObjectId);
                if (performer is LibraryPerformer)
                    _top_lib_composer = performer;

                _top_composer = performer;
                break;
            }
            case "track":
                if (topResult.ClientObjectId != null)
                {
                    var clientTrackId = long.Parse(topResult.ClientObjectId);
                    _top_track = _trackversions.FirstOrDefault(x => x.Tracks.Any(a => a.TrackId == clientTrackId || a is LibraryTrack lt && lt.ExternalTrackId == clientTrackId));
                    _top_lib_track = _top_track;
                }
                else
                if (topResult.ObjectId != null)
                {
                    var trackId = new Sooid(topResult.ObjectId);
                    var track = context.GetTrackLite(trackId);
                    var brokerTrackId = track.TrackId;
                    _top_track = _trackversions.FirstOrDefault(x => x.Tracks.Any(a => a.TrackId == brokerTrackId || a is LibraryTrack lt && lt.ExternalTrackId == brokerTrackId));
                }
                break;
            case "work":
            {
                var work = ToWorkLite(context, topResult.ClientObjectId, topResult.ObjectId);
                if (work is LibraryWork)
                    _top_lib_work = work;

                _top_work = work;
                break;
            }
            default:
                // Unknown types leave every top-result field unchanged.
                Log.WriteDebug($"[search] top result type unresolved {topResult.Type}");
                break;
        }
    }

    /// <summary>
    /// Turns service album hits into album objects. Client ids become library albums, and metadata
    /// ids become the library copy when one exists, otherwise the metadata album. The objects are
    /// then grouped into versions.
    /// </summary>
    private List<AlbumLiteVersions> ToAlbumLiteVersions(Context metadataContext, ApiSearchResponse serviceResult)
    {
        var allAlbumResults = new List<AlbumLite>();
        foreach (var apiResult in serviceResult.Albums)
        {
            if (apiResult.ClientAlbumId != null && long.TryParse(apiResult.ClientAlbumId, out var clientAlbumId))
            {
                var result = _library.GetAlbumById(clientAlbumId);
                var primaryAlbum = _library.MapToPrimaryAlbum(result);
                if (result != null)
                {
                    // When the library maps an album to a different primary album, the primary is
                    // added first and the album itself after it; an id the library cannot find
                    // adds neither.
                    if (primaryAlbum != null && primaryAlbum != result)
                        allAlbumResults.Add(primaryAlbum);

                    allAlbumResults.Add(result);
                }
            }
            else
            {
                var albumId = new Sooid(apiResult.AlbumId);
                var album = metadataContext.GetAlbumLite(albumId);
                var libraryAlbum = _library.GetAlbumById(album);
                allAlbumResults.Add(libraryAlbum ?? album);
            }
        }

        return ExtractPreferredAlbumLiteVersions(allAlbumResults, _library.LibraryApi.PreferredStreamingService);
    }

    /// <summary>
    /// Groups albums that share an album id into one AlbumLiteVersions. ToLookup keeps groups in
    /// order of first appearance, so the ranking from the service is preserved.
    /// </summary>
    private static List<AlbumLiteVersions> ExtractPreferredAlbumLiteVersions(List<AlbumLite> allAlbumResults, MediaSource? preferredStreamingService)
    {
        var dedupedByZalsabexId = allAlbumResults
            .ToLookup(x => x.TryGetZalsabexAlbumId() ?? x.AlbumId)
            .Select(x => x.ToList())
            .ToList();

        var versions = new List<AlbumLiteVersions>();

        // In this mode every group is sorted by the quality comparer, with no library-first rule.
        if (preferredStreamingService == MediaSource.Streaming)
        {
            // Show all versions
            foreach (var metadataAlbumLiteList in dedupedByZalsabexId)
            {
                metadataAlbumLiteList.Sort(AlbumLiteQualityComparer.Instance);
                versions.Add(new Eldelin.Broker.AlbumLiteVersions(metadataAlbumLiteList));
            }
        }
        else
        {
            foreach (var metadataAlbumLiteList in dedupedByZalsabexId)
            {
                // Otherwise the library copy comes first, then the preferred service, then other
                // sources. OrderBy is stable, so ties keep their service order.
                var ordered = metadataAlbumLiteList.OrderBy(albumVersion => GetStreamingAlbumPriority(albumVersion, preferredStreamingService));
                versions.Add(new Eldelin.Broker.AlbumLiteVersions(ordered));
            }
        }

        return versions;
    }

    /// <summary>
    /// Works like ToAlbumLiteVersions but has no primary-track mapping; client ids the library
    /// cannot find are dropped.
    /// </summary>
    private List<TrackLiteVersions> ToTrackLiteVersions(Context metadataContext, ApiSearchResponse serviceResult)
    {
        var allTrackResults = new List<TrackLite>();
        foreach (var apiResult in serviceResult.Tracks)
        {
            if (apiResult.ClientTrackId != null && long.TryParse(apiResult.ClientTrackId, out var clientTrackId))
            {
                var primaryTrackResult = _library.GetTrackById(clientTrackId);
                if (primaryTrackResult != null)
                    allTrackResults.Add(primaryTrackResult);
            }
            else
            {
                var trackId = new Sooid(apiResult.TrackId);
                var track = metadataContext.GetTrackLite(trackId);
                var libraryTrack = _library.GetTrackById(track);
                allTrackResults.Add(libraryTrack ?? track);
            }
        }

        return ExtractPreferredTrackTitles(allTrackResults);
    }

    /// <summary>
    /// Track counterpart of ExtractPreferredAlbumLiteVersions; it reads the preferred service from
    /// the library instead of taking it as a parameter.
    /// </summary>
    private List<TrackLiteVersions> ExtractPreferredTrackTitles(List<TrackLite> allTrackResults)
    {
        var dedupedByZalsabexId = allTrackResults
            .ToLookup(x => x.TryGetZalsabexTrackId() ?? x.TrackId)
            .Select(x => x.ToList())
            .ToList();

        var versions = new List<TrackLiteVersions>();

        if (_library.LibraryApi.PreferredStreamingService == MediaSource.Streaming)
        {
            // Show all versions
            foreach (var metadataTrackList in dedupedByZalsabexId)
            {
                metadataTrackList.Sort(TrackLiteQualityComparer.Instance);
                versions.Add(new Eldelin.Broker.TrackLiteVersions(metadataTrackList));
            }
        }
        else
        {
            foreach (var metadataTrackLiteList in dedupedByZalsabexId)
            {
                var ordered = metadataTrackLiteList.OrderBy(GetStreamingTrackPriority);
                versions.Add(new Eldelin.Broker.TrackLiteVersions(ordered));
            }
        }

        return versions;
    }

    /// <summary>
    /// A numeric client id returns the library lookup as it is. Otherwise the metadata work is
    /// resolved and replaced by its library copy when one exists.
    /// </summary>
    private WorkLite ToWorkLite(Context metadataContext, string clientWorkId, string workId)
    {
        if (clientWorkId != null && long.TryParse(clientWorkId, out var zalsabexWorkId))
        {
            return _library.GetWorkById(zalsabexWorkId);
        }
        else
        {
            var sId = new Sooid(workId);
            var workLite = metadataContext.GetWorkLite(sId);
            var libraryWork = _library.GetWorkById(workLite);
            return libraryWork ?? workLite;
        }
    }

    /// <summary>
    /// Same resolution as ToWorkLite, except that the library lookup for a metadata performer asks
    /// for an exact match.
    /// </summary>
    private PerformerLite ToPerformerLite(Context metadataContext, string clientPerformerId, string performerId)
    {
        if (clientPerformerId != null && long.TryParse(clientPerformerId, out var zalsabexPerformerId))
        {
            return _library.GetPerformerById(zalsabexPerformerId);
        }
        else
        {
            var sId = new Sooid(performerId);
            var performer = metadataContext.GetPerformerLite(sId);
            var libraryPerformer = _library.GetPerformerById(performer, exactMatch: true);
            return libraryPerformer ?? performer;
        }
    }

    /// <summary>
    /// Clears the metadata lists, channels and top results, and starts a fresh library result set
    /// before a new search.
    /// </summary>
    private void ClearResultState()
    {
        _meta_albums.Clear();
        _meta_tracks.Clear();
        _meta_performers.Clear();
        _meta_works.Clear();
        _meta_composers.Clear();
        _channels.Clear();
        _top_results.Clear();
        _library_results = new LibrarySearchResults();
    }

    private void ResetCachingState()
    {
        _last_storage_backend_set_seq = _library.StorageManager.LiveStorageBackendSetSeq;
        _last_logged_in_services = LibraryUtils.GetLoggedInMediaSources(_library);
    }

    /// <summary>
    /// MemberwiseClone makes a shallow copy, so the copy shares the same list instances, event
    /// object and library with this one.
    /// </summary>
    protected override UnifiedSearchResults Copy()
    {
        return (UnifiedSearchResults)MemberwiseClone();
    }

    /// <summary>
    /// These properties return the shared lists themselves, so readers see later Replace and Clear
    /// calls on them.
    /// </summary>
    public DataList<AlbumLiteVersions> Albums  => _albumversions;
    public DataList<TrackLiteVersions> Tracks  => _trackversions;

    public DataList<ZenvenexSong>     ZenvenexSongs   => _nugssongs;
    public DataList<ZenvenexVenue>    ZenvenexVenues  => _nugsvenues;
    public DataList<PerformerLite> Performers => _performers;
    public DataList<PerformerLite> Composers  => _composers;
    public DataList<WorkLite>      Works      => _works;
    public DataList<Channel>      Channels    => _channels;
    public DataList<LabelLite>    Labels      => _labels;
    public DataList<Tag>          Tags        => _tags;
    public DataList<BrowserGenre> Genres      => _genres;
    public DataList<Api.Playlist>     Playlists   => _playlists;

    public DataList<TopSearchResult> TopSearchResults => _top_results;

    public AlbumLiteVersions TopAlbum     => Read(self => self._top_album);
    public TrackLiteVersions TopTrack     => Read(self => self._top_track);
    public PerformerLite     TopPerformer => Read(self => self._top_performer);
    public PerformerLite     TopComposer  => Read(self => self._top_composer);
    public WorkLite          TopWork      => Read(self => self._top_work);

    public AlbumLiteVersions TopLibraryAlbum     => Read(self => self._top_lib_album);
    public TrackLiteVersions TopLibraryTrack     => Read(self => self._top_lib_track);
    public PerformerLite     TopLibraryPerformer => Read(self => self._top_lib_performer);
    public PerformerLite     TopLibraryComposer  => Read(self => self._top_lib_composer);
    public WorkLite          TopLibraryWork      => Read(self => self._top_lib_work);

    public bool IsClassical => Read(self => self._is_classical_search);

    public SearchResultState SearchResultState { get; set; }

    public UnifiedSearchEvent SearchPageEvent => Read(self => self._unified_search_event);

    /// <summary>
    /// Called after each batch of library changes. The results are computed again only when the
    /// live storage backends or the logged-in services changed since the last compute, which is
    /// what ResetCachingState records.
    /// </summary>
    public void EndMutation()
    {
        // After Dispose has run, library changes no longer start a search.
        if (_isdisposed) return;
        if (_last_storage_backend_set_seq == _library.StorageManager.LiveStorageBackendSetSeq
            && _last_logged_in_services.SetEquals(LibraryUtils.GetLoggedInMediaSources(_library)))
            return;
        // The search is started without awaiting it and cannot be canceled, so EndMutation returns
        // before the results are updated.
        _ = Compute(CancellationToken.None);
    }

    public void Dispose()
    {
        // The clearing runs inside a Post callback, and the flag makes repeated Dispose calls
        // clear only once.
        Post(() =>
        {
            if (_isdisposed) return;

            _isdisposed = true;

            _albumversions.Clear();
            _trackversions.Clear();
            _performers.Clear();
            _composers.Clear();
            _works.Clear();
            _top_results.Clear();
        });
    }
}
