/*
 * Maps each metadata call to a relative path and passes it to the base class's Get, Post or
 * PostConditional. Collections and the cancellation token go along with it, plus, where a call has
 * them, dependency mode, content preferences, languages, extras, tier and timeout. Single ids are
 * placed in the path, escaped with Uri.EscapeDataString. Lists of ids and link data travel in
 * typed request bodies. The track and album translate calls turn their mode and explicit-content
 * enums into names inside the body. TracksRequest builds that body for both the plain and the
 * conditional track call, so the two always send the same fields.
 */
namespace Zalsabex.ServiceProxies.MetadataService2
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using Base;

    /// <summary>
    /// Client of metadata service 2, over <see cref="BaseProxy"/>'s request helpers. The service's
    /// own routes are not in the first commit: the paths below are read from the request and
    /// container classes they carry and from the callers' names, and a setting (OverrideBaseUrl) points the client elsewhere.
    /// </summary>
    public class Proxy : BaseProxy
    {
        /// <summary>
        /// The three static settings are read by the base class through lambdas. Changing one
        /// affects every instance, including proxies created earlier.
        /// </summary>
        public static string OverrideBaseUrl;
        public static string Environment;
        public static string DefaultUrlParam;

        /// <summary>
        /// baseurl and identification are passed through unchanged to the base class, along with
        /// the default address, the protocol version 1 and the "metadataservice2" name.
        /// </summary>
        public Proxy(string baseurl = null, string identification = null) : base(
            "https://metadataservice2.service.example/", 1, "metadataservice2",
            () => OverrideBaseUrl, () => Environment, baseurl, identification, () => DefaultUrlParam)
        {
        }

        public Task<Result<MediaContainer>> GetTracksMedia(IList<string> trackids, IList<string> collections, CancellationToken ctok)
        {
            // The ids go in the request body, not the path, so the route stays "tracks/media"
            // however many ids there are.
            return Post<MediaContainer>("tracks/media", new TracksMediaRequest { trackIds = trackids }, collections, ctok);
        }

        public Task<Result<MediaContainer>> GetAlbumMedia(string albumid, IList<string> collections, CancellationToken ctok)
        {
            // Escaping keeps an id as one path segment. For example, an id "a/b" becomes "a%2Fb",
            // so the path is albums/a%2Fb/media instead of gaining an extra segment.
            return Get<MediaContainer>($"albums/{Uri.EscapeDataString(albumid)}/media", collections, ctok);
        }

        /// <summary>
        /// This overload passes no dependency mode or content preferences, so the base class's
        /// defaults for those apply.
        /// </summary>
        public Task<Result<AlbumContainer>> GetAlbum(string albumid, IList<string> collections = null, CancellationToken ctok = default)
        {
            return Get<AlbumContainer>($"albums/{Uri.EscapeDataString(albumid)}", collections, ctok);
        }

        // The album page's parts with the dependency mode and content preferences spelled out.
        public Task<Result<AlbumContainer>> GetAlbum(string albumid, IList<string> collections, DependencyMode deps, string contentPreferences, CancellationToken ctok = default)
        {
            return Get<AlbumContainer>($"albums/{Uri.EscapeDataString(albumid)}", collections, ctok, contentPreferences: contentPreferences, deps: deps);
        }

        /// <summary>
        /// Same path as the simpler GetAlbumTracks further down, but with dependency mode and
        /// content preferences passed explicitly.
        /// </summary>
        public Task<Result<TracksContainer>> GetAlbumTracks(string albumid, IList<string> collections, DependencyMode deps, string contentPreferences, CancellationToken ctok = default)
        {
            return Get<TracksContainer>($"albums/{Uri.EscapeDataString(albumid)}/tracks", collections, ctok, contentPreferences: contentPreferences, deps: deps);
        }

        public Task<Result<AlbumCreditsContainer>> GetAlbumCredits(string albumid, IList<string> collections, DependencyMode deps, string contentPreferences, CancellationToken ctok = default)
        {
            return Get<AlbumCreditsContainer>($"albums/{Uri.EscapeDataString(albumid)}/credits", collections, ctok, contentPreferences: contentPreferences, deps: deps);
        }

        /// <summary>
        /// Overload resolution picks this form only when deps and contentPreferences are given.
        /// Calls with just an id and collections go to the version further down, which sends
        /// neither.
        /// </summary>
        public Task<Result<AlbumRelationshipsContainer>> GetAlbumRelationships(string albumid, IList<string> collections, DependencyMode deps, string contentPreferences, CancellationToken ctok = default)
        {
            return Get<AlbumRelationshipsContainer>($"albums/{Uri.EscapeDataString(albumid)}/relationships", collections, ctok, contentPreferences: contentPreferences, deps: deps);
        }

        /// <summary>
        /// Performer and work lookups take a dependency mode but no content preferences.
        /// </summary>
        public Task<Result<PerformerContainer>> GetPerformer(string performerid, IList<string> collections, DependencyMode deps, CancellationToken ctok = default)
        {
            return Get<PerformerContainer>($"performers/{Uri.EscapeDataString(performerid)}", collections, ctok, deps: deps);
        }

        public Task<Result<ReferencesContainer>> GetPerformerReferences(string performerid, IList<string> collections, DependencyMode deps, CancellationToken ctok = default)
        {
            return Get<ReferencesContainer>($"performers/{Uri.EscapeDataString(performerid)}/references", collections, ctok, deps: deps);
        }

        public Task<Result<BiographiesContainer>> GetPerformerBiographies(string performerid, IList<string> collections, DependencyMode deps, CancellationToken ctok = default)
        {
            return Get<BiographiesContainer>($"performers/{Uri.EscapeDataString(performerid)}/biographies", collections, ctok, deps: deps);
        }

        public Task<Result<WorkContainer>> GetWork(string workid, IList<string> collections, DependencyMode deps, CancellationToken ctok = default)
        {
            return Get<WorkContainer>($"works/{Uri.EscapeDataString(workid)}", collections, ctok, deps: deps);
        }

        public Task<Result<PartsContainer>> GetWorkParts(string workid, IList<string> collections, DependencyMode deps, CancellationToken ctok = default)
        {
            // Same pattern as GetWork with "/parts" added to the path.
            return Get<PartsContainer>($"works/{Uri.EscapeDataString(workid)}/parts", collections, ctok, deps: deps);
        }

        public Task<Result<AlbumRelationshipsContainer>> GetAlbumRelationships(string albumid, IList<string> collections = null, CancellationToken ctok = default)
        {
            return Get<AlbumRelationshipsContainer>($"albums/{Uri.EscapeDataString(albumid)}/relationships", collections, ctok);
        }

        public Task<Result<TracksContainer>> GetAlbumTracks(string albumid, IList<string> collections = null, CancellationToken ctok = default)
        {
            return Get<TracksContainer>($"albums/{Uri.EscapeDataString(albumid)}/tracks", collections, ctok);
        }

        public Task<Result<TracksContainer>> GetPerformanceTracks(string performanceid, IList<string> collections = null, CancellationToken ctok = default)
        {
            return Get<TracksContainer>($"performances/{Uri.EscapeDataString(performanceid)}/tracks", collections, ctok);
        }

        /// <summary>
        /// Unlike the other performer calls with a dependency mode, deps here is optional and
        /// defaults to DependencyMode.Full.
        /// </summary>
        public Task<Result<PerformerRelationshipsContainer>> GetPerformerRelationships(string performerid, IList<string> collections = null, DependencyMode deps = DependencyMode.Full, CancellationToken ctok = default)
        {
            return Get<PerformerRelationshipsContainer>($"performers/{Uri.EscapeDataString(performerid)}/relationships", collections, ctok, deps: deps);
        }

        public Task<Result<TracksContainer>> GetPerformerTopTracks(string performerid, IList<string> collections = null, CancellationToken ctok = default)
        {
            return Get<TracksContainer>($"performers/{Uri.EscapeDataString(performerid)}/toptracks", collections, ctok);
        }

        public Task<Result<WorksContainer>> GetPerformerWorks(string performerid, IList<string> collections = null, CancellationToken ctok = default)
        {
            return Get<WorksContainer>($"performers/{Uri.EscapeDataString(performerid)}/works", collections, ctok);
        }

        // The performer's albums by the part the performer has on them.
        public Task<Result<AlbumsContainer>> GetPerformerMainAlbums(string performerid, IList<string> collections = null, CancellationToken ctok = default)
        {
            return Get<AlbumsContainer>($"performers/{Uri.EscapeDataString(performerid)}/albums/main", collections, ctok);
        }

        /// <summary>
        /// These album lookups differ from GetPerformerMainAlbums only in the last path segment:
        /// nonmain here, then appearson and producedby.
        /// </summary>
        public Task<Result<AlbumsContainer>> GetPerformerNonMainAlbums(string performerid, IList<string> collections = null, CancellationToken ctok = default)
        {
            return Get<AlbumsContainer>($"performers/{Uri.EscapeDataString(performerid)}/albums/nonmain", collections, ctok);
        }

        public Task<Result<AlbumsContainer>> GetPerformerAppearsOnAlbums(string performerid, IList<string> collections = null, CancellationToken ctok = default)
        {
            return Get<AlbumsContainer>($"performers/{Uri.EscapeDataString(performerid)}/albums/appearson", collections, ctok);
        }

        public Task<Result<AlbumsContainer>> GetPerformerProducedByAlbums(string performerid, IList<string> collections = null, CancellationToken ctok = default)
        {
            return Get<AlbumsContainer>($"performers/{Uri.EscapeDataString(performerid)}/albums/producedby", collections, ctok);
        }

        /// <summary>
        /// dependency_mode defaults to Full and comes before collections in the parameter list,
        /// unlike the Get calls above.
        /// </summary>
        public Task<Result<WorksContainer>> TranslateWorks(IList<string> workids, DependencyMode dependency_mode = DependencyMode.Full, IList<string> collections = null, CancellationToken ctok = default)
        {
            return Post<WorksContainer>("works/translate", new TranslateWorksRequest { workIds = workids }, collections, ctok, deps: dependency_mode);
        }

        public Task<Result<PerformersContainer>> TranslatePerformers(IList<string> performerids, DependencyMode dependency_mode = DependencyMode.Full, IList<string> collections = null, CancellationToken ctok = default)
        {
            return Post<PerformersContainer>("performers/translate", new TranslatePerformersRequest { performerIds = performerids }, collections, ctok, deps: dependency_mode);
        }

        public Task<Result<TracksContainer>> TranslateTracks(IList<string> trackids, TranslateMode mode, ExplicitContent explicitContent, DependencyMode deps, bool rightsfilter, bool freeonly, bool fullfilter, string content_preferences = null, IList<string> languages = null, IList<string> collections = null, IList<string> extras = null, string tidalTier = null, int? requestTimeoutMs = null, CancellationToken ctok = default)
        {
            // collections and extras are passed by position; the other options are named. Leaving
            // requestTimeoutMs or tidalTier null hands the choice to the base class.
            return Post<TracksContainer>("tracks/translate", TracksRequest(trackids, mode, explicitContent, rightsfilter, freeonly, fullfilter), collections, extras, ctok, deps: deps, contentPreferences: content_preferences, languages: languages, tidalTier: tidalTier, requestTimeoutMs: requestTimeoutMs);
        }

        /// <summary>
        /// TranslateTracks with an If-None-Match ETag; the answer's ETag comes back beside the result.
        /// </summary>
        public Task<(Result<TracksContainer> Result, string Etag)> TranslateTracksConditional(IList<string> trackids, string ifNoneMatch, TranslateMode mode, ExplicitContent explicitContent, DependencyMode deps, bool rightsfilter, bool freeonly, bool fullfilter, string contentPreferences = null, IList<string> languages = null, IList<string> collections = null, IList<string> extras = null, string tidalTier = null, int? requestTimeoutMs = null, CancellationToken ctok = default)
        {
            // ifNoneMatch goes to PostConditional with the same body and options as
            // TranslateTracks. The ETag from the reply is returned next to the result.
            return PostConditional<TracksContainer>("tracks/translate", TracksRequest(trackids, mode, explicitContent, rightsfilter, freeonly, fullfilter), ifNoneMatch, collections, extras, ctok, deps: deps, contentPreferences: contentPreferences, languages: languages, tidalTier: tidalTier, requestTimeoutMs: requestTimeoutMs);
        }

        public Task<Result<AlbumsContainer>> TranslateAlbums(IList<string> albumids, TranslateMode mode, ExplicitContent explicitContent, DependencyMode deps, bool rightsfilter, bool freeonly, bool fullfilter, string contentPreferences = null, IList<string> languages = null, IList<string> collections = null, CancellationToken ctok = default)
        {
            // Builds the same fields as TracksRequest but with albumIds. The enums are sent as
            // their member names.
            var body = new TranslateAlbumsRequest { albumIds = albumids, mode = mode.ToString(), explicitContent = explicitContent.ToString(), rightsFilter = rightsfilter, freeOnly = freeonly, fullFilter = fullfilter };
            // Passes null for extras, since this call takes none.
            return Post<AlbumsContainer>("albums/translate", body, collections, null, ctok, deps: deps, contentPreferences: contentPreferences, languages: languages);
        }

        public Task<Result<ResolveSharedArtistLinkResponse>> ResolveSharedArtistLink(ArtistLinkData linkData, DependencyMode deps, string resolveMode, IList<string> collections, CancellationToken ctok = default)
        {
            // The artist request carries no content preferences. The album and track resolvers
            // below put theirs in the request body instead of passing them as a request option.
            return Post<ResolveSharedArtistLinkResponse>("links/artist/resolve", new ResolveSharedArtistLinkRequest { linkData = linkData, resolveMode = resolveMode }, collections, ctok, deps: deps);
        }

        public Task<Result<ResolveSharedAlbumLinkResponse>> ResolveSharedAlbumLink(AlbumLinkData linkData, DependencyMode deps, string contentPreferences, string resolveMode, IList<string> collections, CancellationToken ctok = default)
        {
            return Post<ResolveSharedAlbumLinkResponse>("links/album/resolve", new ResolveSharedAlbumLinkRequest { linkData = linkData, resolveMode = resolveMode, contentPreferences = contentPreferences }, collections, ctok, deps: deps);
        }

        public Task<Result<ResolveSharedTrackLinkResponse>> ResolveSharedTrackLink(TrackLinkData linkData, DependencyMode deps, string contentPreferences, string resolveMode, IList<string> collections, CancellationToken ctok = default)
        {
            return Post<ResolveSharedTrackLinkResponse>("links/track/resolve", new ResolveSharedTrackLinkRequest { linkData = linkData, resolveMode = resolveMode, contentPreferences = contentPreferences }, collections, ctok, deps: deps);
        }

        /// <summary>
        /// Shared by TranslateTracks and TranslateTracksConditional. Changing a field here changes
        /// the body of both.
        /// </summary>
        static TranslateTracksRequest TracksRequest(IList<string> trackids, TranslateMode mode, ExplicitContent explicitContent, bool rightsfilter, bool freeonly, bool fullfilter)
        {
            return new TranslateTracksRequest { trackIds = trackids, mode = mode.ToString(), explicitContent = explicitContent.ToString(), rightsFilter = rightsfilter, freeOnly = freeonly, fullFilter = fullfilter };
        }

        public Task<Result<LyricsContainer>> GetTrackLyrics(string trackid, IList<string> collections = null, CancellationToken ctok = default)
        {
            // The track id is escaped like every other path id, so the route stays
            // tracks/{id}/lyrics.
            return Get<LyricsContainer>($"tracks/{Uri.EscapeDataString(trackid)}/lyrics", collections, ctok);
        }
    }
}
