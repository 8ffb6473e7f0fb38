/*
 * Turns library search results into the request objects for two search APIs: a voice search
 * request and a Search3 request. Each builder resolves hit ids against the Library, adds the
 * tracks and main performers of matched albums, and puts the resolved objects into an
 * ApiRequestDependency. It then keeps only the candidate hits whose id matches a dependency
 * object. ToCandidates, GetApiAlbums and the ToApi* mappers are shared by both builders. The
 * Search3 path also reads an A/B test group from Bits.
 */
using MusicDb;
using Base;
using PetitSearch;
using Zalsabex.BitsManagement;
using Zalsabex.Broker.Api;
using Zalsabex.ServiceProxies.SearchService;
using Eldelin;
using SearchQuery = Zalsabex.ServiceProxies.SearchService.SearchQuery;

namespace Zalsabex.Broker.Music;

public static class SearchApiConverter
{
    /// <summary>
    /// Caps how many tracks each album adds to the dependency set and how many track ids an
    /// ApiAlbum lists.
    /// </summary>
    private const int MaxTrackCount = 10;
    /// <summary>
    /// Upper bound on distinct performers listed in an album's credits by GetApiCredits.
    /// </summary>
    private const int MaxCreditCount = 10;

    /// <summary>
    /// Track and artist hit ids must be numeric, since long.Parse throws on any other id. Album ids
    /// go through TryParse, so a non-numeric album id is simply dropped.
    /// </summary>
    public static ApiVoiceSearchRequest BuildApiVoiceRequest( VoiceSearchParameters voiceSearchParameters,
        LibraryVoiceSearchResults librarySearchResults, List<Hit<RescorePlaylistDocument>> playlists,
        Library library)
    {
        var performerIds = librarySearchResults.Artists.Hits
            .Select( x => long.Parse(x.DocumentId) )
            .ToList();

        var trackIds = librarySearchResults.Tracks.Hits
            .Select( x => long.Parse(x.DocumentId) )
            .ToList();

        // Album ids are parsed, de-duplicated and looked up. Ids the library cannot resolve come
        // back null and are filtered out, so later steps can dereference albums without checks.
        var albums = librarySearchResults.Albums.Hits
            .Select<Hit<LibraryAlbumDocument>, long?>(y => long.TryParse(y.DocumentId, out var docId) ? docId : null)
            .Where(x => x != null)
            .Distinct()
            .Select(documentId => library.GetAlbumById(documentId!.Value, false, false))
            .Where( x => x != null)
            .ToList();
        // Each matched album adds at most its 10 most popular tracks. For example, three albums of
        // 25 tracks each add up to 30 ids, and direct track hits come on top of that.
        var trackIdsInAlbums = albums.SelectMany( 
            x => x.Tracks.OrderByDescending( t => t.Popularity ).Take( MaxTrackCount ) ).Select( x => x.TrackId );

        // The HashSet merges direct hits and album tracks, so a track found both ways is fetched
        // once.
        var allTrackIds = new HashSet<long>(trackIds.Union(trackIdsInAlbums));
        // Tracks missing from the library are dropped here. apiTracks and everything derived from
        // libraryTracks only cover ids that resolved.
        var libraryTracks = library.GetTracks(allTrackIds)
            .Where( x => x != null)
            .Select( x => x! )
            .ToList();

        var apiTracks = libraryTracks
            .Select( ToApiTrack )
            .ToList();

        // Hit albums are listed first and carry credits. Albums reached only through a track's
        // Album are appended without credits.
        var apiAlbums = GetApiAlbums(albums, libraryTracks);

        var performerIdsInAlbums = albums.SelectMany( x => x.MainPerformers )
            .Select( x => x.PerformerId );
        
        // Performer ids come from three sources: the main performers of every fetched track's
        // album, the direct artist hits, and the main performers of hit albums. Each id is
        // resolved once, and ids the library cannot find are dropped.
        var apiPerformers = libraryTracks
            .Select( x => x.Album )
            .SelectMany( x => x.MainPerformers )
            .Select( x => x.PerformerId )
            .Union( performerIds )
            .Union( performerIdsInAlbums )
            .Distinct()
            .Select( performerId => library.GetPerformerById(performerId, false, false) )
            .Where( x => x != null)
            .Select( x => x! )
            .Select( ToApiPerformer )
            .ToList();

        // Playlists are not filtered. Each playlist hit becomes both a dependency and a candidate,
        // keyed by the same PlaylistId string.
        var apiPlaylists = playlists.Select(playlistHit => (new ApiPlaylist
        {
            Title = playlistHit.Document.Name,
            ClientPlaylistId = playlistHit.Document.Playlist.PlaylistId.ToString(),
        })).ToList();
        
        var playlistCandidates = playlists.Select(playlist => new Candidate
            {
                ClientObjectId = playlist.Document.Playlist.PlaylistId.ToString(),
                Score = playlist.Score,
                SearchQueries = playlist.SearchQueries
                    .Select(x => new SearchQuery { Query = x.Query, Probability = x.Score }).ToList()
            }).ToList();

        var genres = librarySearchResults.Genres.Hits.Select( ToApiGenre ).ToList();
        
        // Candidates are filtered by matching the hit's DocumentId string against the formatted
        // local id. An album hit "42" whose album resolved is kept, while an unresolved hit is
        // removed. A non-canonical id such as "042" parses to 42 but would not match "42", so it
        // is dropped too. This keeps every candidate pointing at an object present in Deps.
        var referencedAlbums = apiAlbums.Select( x => x.ClientAlbumId ).ToHashSet();
        var albumCandidates = librarySearchResults.Albums
            .Hits
            .Where( x => referencedAlbums.Contains(x.DocumentId) )
            .ToList().ToCandidates();
        
        var referencedPerformers = apiPerformers.Select( x => x.ClientPerformerId ).ToHashSet();
        var artistCandidates = librarySearchResults.Artists
            .Hits
            .Where( x => referencedPerformers.Contains(x.DocumentId) )
            .ToList().ToCandidates();
        
        var referencedTracks = apiTracks.Select( x => x.ClientTrackId ).ToHashSet();
        var trackCandidates = librarySearchResults.Tracks
            .Hits
            .Where( x => referencedTracks.Contains(x.DocumentId) )
            .ToList().ToCandidates();

        // Genre candidates are taken from the hits unfiltered. The voice parameters are copied
        // through, and GenreNames and MoodNames stay null when absent.
        var voiceRequest = new ApiVoiceSearchRequest
        {
            Assistant = voiceSearchParameters.Assistant,
            AlbumName = voiceSearchParameters.AlbumName,
            ArtistName = voiceSearchParameters.ArtistName,
            GenreNames = voiceSearchParameters.GenreNames?.ToList(),
            MediaName = voiceSearchParameters.MediaName,
            MediaType = voiceSearchParameters.MediaType,
            MoodNames = voiceSearchParameters.MoodNames?.ToList(),
            SortOrder = voiceSearchParameters.SortOrder,
            UiLanguage = voiceSearchParameters.UiLanguage,
            Payload = new ApiVoiceSearchCandidatePayload
            {
                AlbumCandidates = albumCandidates,
                ArtistCandidates = artistCandidates,
                TrackCandidates = trackCandidates,
                PlaylistCandidates = playlistCandidates,
                GenreCandidates = librarySearchResults.Genres.Hits.ToCandidates(),
                Deps = new ApiRequestDependency
                {
                    Tracks = apiTracks,
                    Albums = apiAlbums,
                    Performers = apiPerformers,
                    Playlists = apiPlaylists,
                    Genres = genres
                }
            }
        };
        return voiceRequest;
    }
    
    /// <summary>
    /// Follows the same resolve-then-filter scheme as the voice request, extended with composers,
    /// works, labels and tags. It is also stamped with the profile id and an A/B test group.
    /// </summary>
    public static ApiSearch3Request BuildApiSearch3Request( LibrarySearchResults librarySearchResults, List<Hit<RescorePlaylistDocument>> playlists,
        List<LibraryTagDetails> tags, Library library, Sooid profileId)
    {
        // Performer, composer, work and track hit ids must parse as long, or long.Parse throws
        // before the request is built.
        var performerIds = librarySearchResults.Performers.Hits
            .Select( x => long.Parse(x.DocumentId) )
            .ToList();
        var composerIds = librarySearchResults.Composers.Hits
            .Select( x => long.Parse(x.DocumentId) )
            .ToList();
        var workIds = librarySearchResults.Works.Hits
            .Select( x => long.Parse(x.DocumentId) )
            .ToList();
        var trackIds = librarySearchResults.Tracks.Hits
            .Select( x => long.Parse(x.DocumentId) )
            .ToList();
        
        var albums = librarySearchResults.Albums.Hits
            .Select<Hit<LibraryAlbumDocument>, long?>(y => long.TryParse(y.DocumentId, out var docId) ? docId : null)
            .Where(x => x != null)
            .Distinct()
            .Select(documentId => library.GetAlbumById(documentId!.Value, false, false))
            .Where( x => x != null)
            .ToList();
        var trackIdsInAlbums = albums.SelectMany( 
            x => x.Tracks.OrderByDescending( t => t.Popularity ).Take( MaxTrackCount ) ).Select( x => x.TrackId );
        
        var allTrackIds = new HashSet<long>(trackIds.Union(trackIdsInAlbums));
        var libraryTracks = library.GetTracks(allTrackIds)
            .Where( x => x != null)
            .Select( x => x! )
            .ToList();

        var apiTracks = libraryTracks
            .Select( ToApiTrack )
            .ToList();

        var apiAlbums = GetApiAlbums(albums, libraryTracks);

        var performerIdsInAlbums = albums.SelectMany( x => x.MainPerformers )
            .Select( x => x.PerformerId );
        
        // Works that the library cannot resolve are dropped. The composers of the resolved works
        // feed into the performer set below.
        var works = workIds
            .Select(x => library.GetWorkById(x, false, false))
            .Where(x => x != null)
            .Select(x => x!)
            .ToList();
        var performerIdsInWorks = works.SelectMany( x => x.Composers ).Select(x => x.PerformerId).ToList();
        // Composers share the performer dependency list. This is why composer candidates are
        // filtered against referencedPerformers too.
        var apiPerformers = libraryTracks
            .Select( x => x.Album )
            .SelectMany( x => x.MainPerformers )
            .Select( x => x.PerformerId )
            .Union( performerIds )
            .Union( composerIds )
            .Union( performerIdsInWorks )
            .Union( performerIdsInAlbums )
            .Distinct()
            .Select( performerId => library.GetPerformerById(performerId, false, false) )
            .Where( x => x != null)
            .Select( x => x! )
            .Select( ToApiPerformer )
            .ToList();
        
        var apiWorks = works.Select( ToApiWork ).ToList();

        var apiLabels = librarySearchResults.Labels.Hits.Select( ToApiLabel ).ToList();
        
        var apiPlaylists = playlists.Select(playlistHit => (new ApiPlaylist
        {
            Title = playlistHit.Document.Name,
            ClientPlaylistId = playlistHit.Document.Playlist.PlaylistId.ToString(),
        })).ToList();
        var playlistCandidates = playlists.Select(playlist => new Candidate
            {
                ClientObjectId = playlist.Document.Playlist.PlaylistId.ToString(),
                Score = playlist.Score,
                SearchQueries = playlist.SearchQueries
                    .Select(x => new SearchQuery { Query = x.Query, Probability = x.Score }).ToList()
            }).ToList();

        // Tags are not search hits, so each gets a fixed score of 1 and a single search query: its
        // name with probability 1.
        var apiTags = tags.Select( tag => new ApiTag{ ClientTagId = tag.TagId.ToString(), Title = tag.Name } ).ToList();
        var tagCandidates = tags.Select(x => new Candidate
        {
            ClientObjectId = x.LibraryTag.TagId.ToString(),
            Score = 1,
            SearchQueries = new List<SearchQuery>
            {
                new()
                {
                    Query = x.Name, Probability = 1
                }
            }
        }).ToList();
        
        var genres = librarySearchResults.Genres.Hits.Select( ToApiGenre ).ToList();
        
        var referencedAlbums = apiAlbums.Select( x => x.ClientAlbumId ).ToHashSet();
        var albumCandidates = librarySearchResults.Albums.Hits.Where( x => referencedAlbums.Contains(x.DocumentId) )
            .ToList().ToCandidates();
        
        var referencedPerformers = apiPerformers.Select( x => x.ClientPerformerId ).ToHashSet();
        var performerCandidates = librarySearchResults.Performers.Hits.Where( x => referencedPerformers.Contains(x.DocumentId) )
            .ToList().ToCandidates();
        // Composer hits are checked against the same performer id set, since composers were
        // resolved as performers above.
        var composerCandidates = librarySearchResults.Composers.Hits.Where( x => referencedPerformers.Contains(x.DocumentId) )
            .ToList().ToCandidates();
        
        var referencedTracks = apiTracks.Select( x => x.ClientTrackId ).ToHashSet();
        var trackCandidates = librarySearchResults.Tracks.Hits.Where( x => referencedTracks.Contains(x.DocumentId) )
            .ToList().ToCandidates();

        var referencedWorks = apiWorks.Select(x => x.ClientWorkId).ToHashSet();
        var workCandidates = librarySearchResults.Works.Hits.Where(x => referencedWorks.Contains(x.DocumentId)).ToList()
            .ToCandidates();
        
        // This is "control" by default, or a group name from configuration, or "error" if reading
        // the bit failed.
        var testGroup = GetTestGroup();
        var searchQuery = new ApiSearch3Request
        {
            ProfileId = profileId.ToString(),
            TestGroup = testGroup,
            AlbumCandidates = albumCandidates,
            PerformerCandidates = performerCandidates,
            ComposerCandidates = composerCandidates,
            TrackCandidates = trackCandidates,
            WorkCandidates = workCandidates,
            LabelCandidates = librarySearchResults.Labels.Hits.ToCandidates(),
            PlaylistCandidates = playlistCandidates,
            TagCandidates = tagCandidates,
            GenreCandidates = librarySearchResults.Genres.Hits.ToCandidates(),
            Deps = new ApiRequestDependency
            {
                Tracks = apiTracks,
                Albums = apiAlbums,
                Performers = apiPerformers,
                Works = apiWorks,
                Labels = apiLabels,
                Playlists = apiPlaylists,
                Tags = apiTags,
                Genres = genres
            }
        };
        return searchQuery;
    }

    /// <summary>
    /// Reads the Bits entry "zalsabex.broker.search.abtest". Returns "control" when the bit is
    /// missing, or when it is not a JSON dictionary with a group_name key. Returns that key's value
    /// when present.
    /// </summary>
    internal static string GetTestGroup()
    {
        var testGroup = "control";
        try
        {
            var bit = Bits.Get("zalsabex.broker.search.abtest");
            if (bit == null)
            {
                return testGroup;
            }
            
            Log.WriteInfo("[search] bit: {0}", bit);

            // Both conditions must hold. A bit that parses but lacks group_name leaves testGroup
            // at "control".
            if (bit.TryGetJDictionary(out var bitJDictionary) &&
                bitJDictionary.TryGetValue("group_name", out var value))
            {
                testGroup = value.ToString();
            }

            return testGroup;
        }
        catch (Exception)
        {
            // Any exception while reading or parsing the bit is logged and turned into the
            // sentinel group "error" instead of failing the whole request.
            Log.WriteError("Failed to read bit zalsabex.broker.search.abtest");
            return "error";
        }
    }

    /// <summary>
    /// Maps each hit to a Candidate, keeping its DocumentId and Score. Each hit query's Score
    /// becomes a SearchQuery Probability. When a hit has no SearchQueries, the candidate's list is
    /// null rather than empty.
    /// </summary>
    private static List<Candidate> ToCandidates<TDocument>(this IEnumerable<Hit<TDocument>> source)
    {
        return source
            .Select(candidateHit => new Candidate
            {
                ClientObjectId = candidateHit.DocumentId,
                Score = candidateHit.Score,
                SearchQueries = candidateHit.SearchQueries?
                        .Select(x => new SearchQuery { Query = x.Query, Probability = x.Score })
                        .ToList()
            })
            .ToList();
    }

    /// <summary>
    /// The HashSet keeps the first occurrence of each AlbumId. Because the hit albums are processed
    /// first, an album that is both a hit and a track's album keeps its credits.
    /// </summary>
    private static List<ApiAlbum> GetApiAlbums(List<LibraryAlbum> libraryAlbums, List<LibraryTrack> allLibraryTracks)
    {
        var albumIds = new HashSet<long>();
        var albums = new List<ApiAlbum>();
        foreach (var album in libraryAlbums)
        {
            if ( !albumIds.Contains(album.AlbumId) )
            {
                albumIds.Add(album.AlbumId);
                var apiAlbum = ToApiAlbum(album, true);
                albums.Add(apiAlbum);
            }
        }

        // Each fetched track contributes its own Album. Many tracks usually share an album, and
        // the check below adds it only once.
        var allApiTrackAlbums = allLibraryTracks.Select( x => x.Album );
        foreach (var album in allApiTrackAlbums)
        {
            if (!albumIds.Contains(album.AlbumId))
            {
                albumIds.Add(album.AlbumId);
                var apiAlbum = ToApiAlbum(album, false);
                albums.Add(apiAlbum);
            }
        }

        return albums;
    }

    /// <summary>
    /// ClientTrackId is the local numeric id, and TrackId is set only when TinySooid can encode the
    /// linked Zalsabex id.
    /// </summary>
    public static ApiTrack ToApiTrack( LibraryTrack libraryTrack )
    {
        return new ApiTrack
        {
            ClientTrackId = $"{libraryTrack.TrackId}",
            TrackId = TinySooid.Get(libraryTrack.ZalsabexTrackId)?.ToString(),
            Popularity = libraryTrack.Popularity,
            Title = libraryTrack.Title,
            IsFavorite = libraryTrack.GetIsFavoriteAnyProfile(),
            AlbumId = $"{libraryTrack.Album.AlbumId}"
        };
    }

    /// <summary>
    /// ComposerIds are local performer ids as strings, matching the ClientPerformerId of performers
    /// resolved from these works' composers.
    /// </summary>
    public static ApiWork ToApiWork( LibraryWork w )
    {
        return new ApiWork
        {
            ClientWorkId = TinySooid.Get(w.WorkId).ToString() ?? $"{w.WorkId}",
            WorkId = TinySooid.Get(w.ZalsabexWorkId)?.ToString(),
            Title = w.Title,
            CatalogNumbers = w.CatalogNumbers.Select(x => x.Number).ToList(),
            Popularity = w.Popularity,
            ComposerIds = w.Composers.Select(c => c.PerformerId.ToString()).ToList()
        };
    }

    /// <summary>
    /// A genre hit has no separate name field here, so its DocumentId serves as both id and title.
    /// </summary>
    public static ApiGenre ToApiGenre( Hit<LibraryGenreDocument> hit )
    {
        var name = hit.DocumentId;
        return new ApiGenre
        {
            ClientGenreId = hit.DocumentId,
            Title = name
        };
    }
    
    /// <summary>
    /// As with genres, the label hit's DocumentId is used as both the client id and the display
    /// name.
    /// </summary>
    public static ApiLabel ToApiLabel( Hit<LibraryLabelDocument> hit )
    {
        var name = hit.DocumentId;
        return new ApiLabel
        {
            ClientLabelId = hit.DocumentId!,
            Name = name
        };
    }

    /// <summary>
    /// ClientPerformerId is the local numeric id, which candidate filtering matches against.
    /// LocalizedNames stays null when the performer has no LocalizedName.
    /// </summary>
    public static ApiPerformer ToApiPerformer( LibraryPerformer libraryPerformer )
    {
        return new ApiPerformer
        {
            ClientPerformerId = $"{libraryPerformer.PerformerId}",
            PerformerId = TinySooid.Get(libraryPerformer.ZalsabexPerformerId)?.ToString(),
            Name = libraryPerformer.Name,
            Aliases = libraryPerformer.AlsoKnownAs.ToArray(),
            LocalizedNames = libraryPerformer.LocalizedName?.List.Select( x => x.Text ).ToArray(),
            Popularity = libraryPerformer.PerformerPopularity,
            ComposerPopularity = libraryPerformer.ComposerPopularity,
            IsFavorite = libraryPerformer.GetIsFavoriteAnyProfile()
        };
    }
    
    /// <summary>
    /// Credits are computed only for albums that were themselves search hits. Other albums get an
    /// empty list.
    /// </summary>
    public static ApiAlbum ToApiAlbum(LibraryAlbum libraryAlbum, bool includeCredits)
    {
        var credits = includeCredits ? GetApiCredits(libraryAlbum) : [];
        
        // TrackIds takes the first 10 tracks in the album's stored order, unlike the builders,
        // which pick album tracks by popularity.
        return new ApiAlbum
        {
            ClientAlbumId = $"{libraryAlbum.AlbumId}",
            AlbumId = TinySooid.Get(libraryAlbum.ZalsabexAlbumId)?.ToString(),
            Title = libraryAlbum.Title,
            Version = libraryAlbum.Version,
            Popularity = libraryAlbum.Popularity,
            IsFavorite = libraryAlbum.GetIsFavoriteAnyProfile(),
            IsIdentified = libraryAlbum.IsIdentified,
            PerformerIds = libraryAlbum.MainPerformers.Select(x => x.PerformerId.ToString()).ToList(),
            Credits = credits,
            ReleaseDate = libraryAlbum.ReleaseDate.ToYYYYMMDDString(),
            AddedToLibraryDate = libraryAlbum.ImportDate.ToYYYYMMDDString(),
            TrackIds = libraryAlbum.Tracks.Take( MaxTrackCount ).Select( x => x.TrackId.ToString() ).ToList()
        };
    }

    /// <summary>
    /// Credits are ordered by the higher of a performer's two popularity scores. A credit with no
    /// performer sorts as 0 and is skipped. Each performer is listed once and the list stops at 10.
    /// For example, credits A(performer 5), B(composer 9), A(performer 5) give B, then A.
    /// </summary>
    private static List<ApiCredit> GetApiCredits(LibraryAlbum libraryAlbum)
    {
        var addedPerformerIds = new HashSet<long>();
        var credits = new List<ApiCredit>();
        var libraryCredits = libraryAlbum.Credits.OrderByDescending(x =>
            Math.Max(x.Performer?.PerformerPopularity ?? 0, x.Performer?.ComposerPopularity ?? 0));
        foreach (var credit in libraryCredits)
        {
            if (credit.Performer != null && !addedPerformerIds.Contains(credit.Performer.PerformerId))
            {
                // The limit is checked only when a new performer would be added, so duplicate or
                // performer-less credits after the tenth entry do nothing.
                if (credits.Count >= MaxCreditCount)
                {
                    break;
                }
                credits.Add(new ApiCredit
                {
                    PerformerId = credit.Performer.PerformerId.ToString(), CreditType = credit.Type.ToString(), Name = credit.Performer.Name
                });
                addedPerformerIds.Add(credit.Performer.PerformerId);
            }
        }
        return credits;
    }
}
