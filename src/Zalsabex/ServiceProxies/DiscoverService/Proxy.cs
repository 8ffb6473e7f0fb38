/*
 * Exposes a recommendation and discovery web service as one typed method per endpoint. Each method
 * builds a relative path with a query string and hands it to a request helper inherited from
 * MetadataService2.BaseProxy. Most methods call Get with a response type and forward collections
 * and the cancellation token, plus content preferences, preferred languages or text sources where
 * the endpoint takes them. Genre names pass through EscapeGenreName first, mix lookups encode a
 * timestamp, and the vector methods funnel into DtypeVectors, which posts an id list and reshapes
 * the reply. Daily picks post a request object with its own timeout, and three static fields
 * shared by every instance are read through delegates handed to the base.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Zalsabex.ServiceProxies.MetadataService2;



namespace Zalsabex.ServiceProxies.DiscoverService
{
    /// <summary>
    /// The class keeps no per-instance state of its own, so each method is a mapping from arguments
    /// to one request. A new endpoint means one more such method with the right path, response type
    /// and named options.
    /// </summary>
    public class Proxy : MetadataService2.BaseProxy
    {
        /// <summary>
        /// This field is static, so every Proxy in the process shares it. The constructor gives the
        /// base class a lambda that reads the field, so a value assigned after a proxy exists is
        /// still what that lambda returns when it is invoked.
        /// </summary>
        public static string OverrideBaseUrl;
        /// <summary>
        /// Shared across all instances and read only through the `() =&gt; Environment` delegate
        /// passed to the base constructor, never directly in this class.
        /// </summary>
        public static string Environment;
        /// <summary>
        /// Shared like the two fields above and reached by the base class only through the `()
        /// =&gt; DefaultUrlParam` delegate.
        /// </summary>
        public static string DefaultUrlParam;

        /// <summary>
        /// Passes the base constructor a fixed default address, the number 1, the name
        /// "discoverservice", three delegates, baseurl, and null for one further slot; what each
        /// slot means is decided by BaseProxy. The lambdas capture the static fields rather than
        /// copying their values, so a later change to a field is seen by existing instances.
        /// </summary>
        public Proxy (string baseurl = null) :
            base ("https://discover.example/",
                  1,
                  "discoverservice",
                  () => OverrideBaseUrl,
                  () => Environment,
                  baseurl,
                  null,
                  () => DefaultUrlParam
            ) {
        }

        public Task<Base.Result<Zalsabex.ServiceProxies.MetadataService2.AlbumsContainer>> AlbumRecommendedAlbums (string albumId, string profileId = null, int? count = null, IList<string> collections = null, string contentPreferences = null, CancellationToken ctok = default)
        {
            // Interpolating a null profileId or count gives an empty value, so the key is still
            // sent. With albumId "a1", no profile and count 10, the path is
            // albums/a1/recommended/albums?profileId=&count=10.
            return Get<Zalsabex.ServiceProxies.MetadataService2.AlbumsContainer>($"albums/{albumId}/recommended/albums?profileId={profileId}&count={count}", collections, ctok, contentPreferences: contentPreferences);
        }

        public Task<Base.Result<SimilarAlbumsContainer>> AlbumSimilarAlbums (string albumId, string profileId = null, int? count = null, IList<string> collections = null, string contentPreferences = null, CancellationToken ctok = default)
        {
            // Same argument handling as the recommended-albums call. Only the path segment and the
            // response type, SimilarAlbumsContainer, differ, so options added to one Album* method
            // usually belong on its siblings.
            return Get<SimilarAlbumsContainer>($"albums/{albumId}/similar/albums?profileId={profileId}&count={count}", collections, ctok, contentPreferences: contentPreferences);
        }

        public Task<Base.Result<TimelineAlbumsContainer>> AlbumTimelineAlbums (string albumId, string profileId = null, int? count = null, IList<string> collections = null, string contentPreferences = null, CancellationToken ctok = default)
        {
            // The reply decodes into TimelineAlbumsContainer. Ids are interpolated as given, so an
            // albumId must not contain '/' or '?', which would change the path or start the query
            // early.
            return Get<TimelineAlbumsContainer>($"albums/{albumId}/timeline/albums?profileId={profileId}&count={count}", collections, ctok, contentPreferences: contentPreferences);
        }

        public Task<Base.Result<MoreFromCollaboratorsResponse>> AlbumMoreFromCollaborators (string albumId, string profileId = null, int? count = null, IList<string> collections = null, string contentPreferences = null, CancellationToken ctok = default)
        {
            // The segment order here is albums/{albumId}/albums/morefromcollaborators, not
            // albums/{albumId}/{kind}/albums as in the two paths above. Copy paths carefully
            // between these methods.
            return Get<MoreFromCollaboratorsResponse>($"albums/{albumId}/albums/morefromcollaborators?profileId={profileId}&count={count}", collections, ctok, contentPreferences: contentPreferences);
        }

        public Task<Base.Result<PerformersWithExtrasContainer>> PerformerSimilarComposers (string performerId, string profileId = null, int? count = null, IList<string> collections = null, CancellationToken ctok = default)
        {
            // Takes neither contentPreferences nor languages, so only collections and the token
            // reach Get. Omitted named arguments fall back to the helper's own defaults.
            return Get<PerformersWithExtrasContainer>($"performers/{performerId}/composers/similar?profileId={profileId}&count={count}", collections, ctok);
        }

        public Task<Base.Result<PerformersWithExtrasContainer>> PerformerSimilarPerformers (string performerId, string profileId = null, int? count = null, IList<string> collections = null, IList<string> preferredLanguages = null, CancellationToken ctok = default)
        {
            // preferredLanguages is forwarded under the helper's parameter name languages; the
            // name changes only at this boundary.
            return Get<PerformersWithExtrasContainer>($"performers/{performerId}/performers/similar?profileId={profileId}&count={count}", collections, ctok, languages: preferredLanguages);
        }

        public Task<Base.Result<PerformersWithExtrasContainer>> AlbumSimilarPerformers (string albumId, string profileId = null, int? count = null, IList<string> collections = null, IList<string> preferredLanguages = null, CancellationToken ctok = default)
        {
            // Album-scoped like the methods above, but the reply lists performers, and it forwards
            // languages instead of contentPreferences.
            return Get<PerformersWithExtrasContainer>($"albums/{albumId}/performers/similar?profileId={profileId}&count={count}", collections, ctok, languages: preferredLanguages);
        }

        public Task<Base.Result<PerformerHeydayAlbumsResponse>> PerformerHeydayAlbums (string performerId, string profileId = null, int? count = null, IList<string> collections = null, string contentPreferences = null, string textSources = null, CancellationToken ctok = default)
        {
            // The path segment is heydayv2. This is one of the few calls that forwards both
            // contentPreferences and textSources.
            return Get<PerformerHeydayAlbumsResponse>($"performers/{performerId}/albums/heydayv2?profileId={profileId}&count={count}", collections, ctok, contentPreferences: contentPreferences, textSources: textSources);
        }

        public Task<Base.Result<AlbumsWithExtrasContainer>> ProfileNewReleasesV3 (string profileId, int? count = null, IList<string> collections = null, string contentPreferences = null, string textSources = null, CancellationToken ctok = default)
        {
            // The profile id sits in the path, so the query carries only count. For example,
            // profile "p1" with no count gives profiles/p1/albums/newv3?count=.
            return Get<AlbumsWithExtrasContainer>($"profiles/{profileId}/albums/newv3?count={count}", collections, ctok, contentPreferences: contentPreferences, textSources: textSources);
        }

        /// <summary>
        /// Takes profileId before albumId, the reverse of the Album* methods above. Both are
        /// strings, so swapping them in a positional call still compiles and sends the ids to the
        /// wrong places.
        /// </summary>
        public Task<Base.Result<AlbumsWithExtrasContainer>> AlbumNewReleases (string profileId, string albumId, int? count = null, IList<string> collections = null, string contentPreferences = null, CancellationToken ctok = default)
        {
            // This group sends the profile under the query key profile, not profileId, and puts
            // count first. For example, count 20 and profile "p1" give ?count=20&profile=p1.
            return Get<AlbumsWithExtrasContainer>($"albums/{albumId}/albums/new?count={count}&profile={profileId}", collections, ctok, contentPreferences: contentPreferences);
        }

        public Task<Base.Result<AlbumsWithExtrasContainer>> PerformerNewReleases (string profileId, string performerId, int? count = null, IList<string> collections = null, string contentPreferences = null, CancellationToken ctok = default)
        {
            // Same shape as AlbumNewReleases, with the performer id in the path instead of the
            // album id.
            return Get<AlbumsWithExtrasContainer>($"performers/{performerId}/albums/new?count={count}&profile={profileId}", collections, ctok, contentPreferences: contentPreferences);
        }

        public Task<Base.Result<PerformerAlbumsContainer>> PerformerRecommendedAlbums (string profileId, string performerId, int? count = null, IList<string> collections = null, string contentPreferences = null, CancellationToken ctok = default)
        {
            // Decodes into PerformerAlbumsContainer rather than the AlbumsWithExtrasContainer used
            // by the new-release calls just above.
            return Get<PerformerAlbumsContainer>($"performers/{performerId}/albums/recommended?count={count}&profile={profileId}", collections, ctok, contentPreferences: contentPreferences);
        }

        /// <summary>
        /// The six top-* methods for performers and works differ only in the entity path and the
        /// role segment (conductors, ensembles, performers). All of them decode into the same
        /// PerformersContainer type and forward no content options.
        /// </summary>
        public Task<Base.Result<Zalsabex.ServiceProxies.MetadataService2.PerformersContainer>> PerformerTopConductors (string profileId, string performerId, int? count = null, IList<string> collections = null, CancellationToken ctok = default)
        {
            return Get<Zalsabex.ServiceProxies.MetadataService2.PerformersContainer>($"performers/{performerId}/conductors/top?count={count}&profile={profileId}", collections, ctok);
        }

        public Task<Base.Result<Zalsabex.ServiceProxies.MetadataService2.PerformersContainer>> PerformerTopEnsembles (string profileId, string performerId, int? count = null, IList<string> collections = null, CancellationToken ctok = default)
        {
            // Role segment ensembles, with the same profile=/count= query as the other top-*
            // calls.
            return Get<Zalsabex.ServiceProxies.MetadataService2.PerformersContainer>($"performers/{performerId}/ensembles/top?count={count}&profile={profileId}", collections, ctok);
        }

        public Task<Base.Result<Zalsabex.ServiceProxies.MetadataService2.PerformersContainer>> PerformerTopPerformers (string profileId, string performerId, int? count = null, IList<string> collections = null, CancellationToken ctok = default)
        {
            // Role segment performers. The performer id is both the subject in the path and the
            // kind of list returned.
            return Get<Zalsabex.ServiceProxies.MetadataService2.PerformersContainer>($"performers/{performerId}/performers/top?count={count}&profile={profileId}", collections, ctok);
        }

        public Task<Base.Result<Zalsabex.ServiceProxies.MetadataService2.PerformersContainer>> WorkTopConductors (string profileId, string workid, int? count = null, IList<string> collections = null, CancellationToken ctok = default)
        {
            // The work id is interpolated into the path as given, unlike genre names, which are
            // escaped. It must not contain '/' or '?'.
            return Get<Zalsabex.ServiceProxies.MetadataService2.PerformersContainer>($"works/{workid}/conductors/top?count={count}&profile={profileId}", collections, ctok);
        }

        public Task<Base.Result<Zalsabex.ServiceProxies.MetadataService2.PerformersContainer>> WorkTopEnsembles (string profileId, string workid, int? count = null, IList<string> collections = null, CancellationToken ctok = default)
        {
            // The work counterpart of PerformerTopEnsembles; only the entity path changes.
            return Get<Zalsabex.ServiceProxies.MetadataService2.PerformersContainer>($"works/{workid}/ensembles/top?count={count}&profile={profileId}", collections, ctok);
        }

        public Task<Base.Result<Zalsabex.ServiceProxies.MetadataService2.PerformersContainer>> WorkTopPerformers (string profileId, string workid, int? count = null, IList<string> collections = null, CancellationToken ctok = default)
        {
            // Closes the work group. Any change to the query layout should be made to all six
            // top-* methods together.
            return Get<Zalsabex.ServiceProxies.MetadataService2.PerformersContainer>($"works/{workid}/performers/top?count={count}&profile={profileId}", collections, ctok);
        }

        public Task<Base.Result<Zalsabex.ServiceProxies.MetadataService2.WorksContainer>> PerformerTopWorks (string profileId, string performerId, int? count = null, IList<string> collections = null, CancellationToken ctok = default)
        {
            // Returns WorksContainer, so the list holds works rather than performers even though
            // the path is performer-scoped.
            return Get<Zalsabex.ServiceProxies.MetadataService2.WorksContainer>($"performers/{performerId}/works/top?count={count}&profile={profileId}", collections, ctok);
        }

        public Task<Base.Result<AlbumMoreFromDateRangeResponse>> AlbumMoreFromDateRange (string albumId, string profileId = null, int? count = null, IList<string> collections = null, string contentPreferences = null, CancellationToken ctok = default)
        {
            // Sends count, unlike AlbumMoreFromGenre below, which has no count parameter.
            return Get<AlbumMoreFromDateRangeResponse>($"albums/{albumId}/albums/morefromdaterange?profileId={profileId}&count={count}", collections, ctok, contentPreferences: contentPreferences);
        }

        public Task<Base.Result<AlbumMoreFromGenreResponse>> AlbumMoreFromGenre (string albumId, string profileId = null, IList<string> collections = null, string contentPreferences = null, CancellationToken ctok = default)
        {
            // No count parameter exists, so the query carries only profileId. For example,
            // albums/a1/albums/morefromgenre?profileId=p1, or profileId= when no profile is given.
            return Get<AlbumMoreFromGenreResponse>($"albums/{albumId}/albums/morefromgenre?profileId={profileId}", collections, ctok, contentPreferences: contentPreferences);
        }

        public Task<Base.Result<NotablePerformersResponse>> AlbumNotableContributors (string albumId, string profileId = null, IList<string> collections = null, IList<string> preferredLanguages = null, CancellationToken ctok = default)
        {
            // Without a count, the query holds only profileId; the languages list is forwarded so
            // the helper can pass it on.
            return Get<NotablePerformersResponse>($"albums/{albumId}/performers/notablecontributors?profileId={profileId}", collections, ctok, languages: preferredLanguages);
        }

        public Task<Base.Result<Zalsabex.ServiceProxies.MetadataService2.PerformersContainer>> PerformerNotableBandMembers (string performerId, string profileId = null, IList<string> collections = null, CancellationToken ctok = default)
        {
            // Forwards only collections and the token; band members come back as a
            // PerformersContainer.
            return Get<Zalsabex.ServiceProxies.MetadataService2.PerformersContainer>($"performers/{performerId}/performers/notablebandmembers?profileId={profileId}", collections, ctok);
        }

        public Task<Base.Result<WorkMoreFormResponse>> WorkMoreForm (string profileId, string workId, int? count = null, IList<string> collections = null, CancellationToken ctok = default)
        {
            // The path segment is moreform and the reply type is WorkMoreFormResponse. It uses the
            // count-first profile= query layout.
            return Get<WorkMoreFormResponse>($"works/{workId}/works/moreform?count={count}&profile={profileId}", collections, ctok);
        }

        public Task<Base.Result<PerformerAlsoFromResponse>> PerformerAlsoFrom (string profileId, string performerId, int? count = null, IList<string> collections = null, string textSources = null, CancellationToken ctok = default)
        {
            // Forwards textSources without contentPreferences, the only call here that does so.
            return Get<PerformerAlsoFromResponse>($"performers/{performerId}/performers/alsofrom?count={count}&profile={profileId}", collections, ctok, textSources: textSources);
        }

        public Task<Base.Result<Zalsabex.ServiceProxies.MetadataService2.WorksContainer>> GenreTopWorks (string profileId, string genre, int? count = null, IList<string> collections = null, CancellationToken ctok = default)
        {
            // Genre names go through EscapeGenreName before interpolation, so a slash inside a
            // name does not split the path. The method is not async, so a null genre throws
            // NullReferenceException directly to the caller instead of through the returned task.
            return Get<Zalsabex.ServiceProxies.MetadataService2.WorksContainer>($"genres/{EscapeGenreName (genre)}/works/top?count={count}&profile={profileId}", collections, ctok);
        }

        public Task<Base.Result<Zalsabex.ServiceProxies.MetadataService2.PerformersContainer>> GenreTopPerformers (string profileId, string genre, int? count = null, IList<string> collections = null, CancellationToken ctok = default)
        {
            // Same genre handling as GenreTopWorks; only the role segment and the response type
            // change.
            return Get<Zalsabex.ServiceProxies.MetadataService2.PerformersContainer>($"genres/{EscapeGenreName (genre)}/performers/top?count={count}&profile={profileId}", collections, ctok);
        }

        public Task<Base.Result<PerformersWithExtrasContainer>> GenreTopComposers (string profileId, string genre, int? count = null, IList<string> collections = null, CancellationToken ctok = default)
        {
            // Returns PerformersWithExtrasContainer, not the plain PerformersContainer that
            // GenreTopPerformers uses.
            return Get<PerformersWithExtrasContainer>($"genres/{EscapeGenreName (genre)}/composers/top?count={count}&profile={profileId}", collections, ctok);
        }

        public Task<Base.Result<Zalsabex.ServiceProxies.MetadataService2.AlbumsContainer>> GenreTopAlbums (string profileId, string genre, int? count = null, IList<string> collections = null, string contentPreferences = null, CancellationToken ctok = default)
        {
            // The genre top-albums call forwards contentPreferences, as the track and release
            // variants below do.
            return Get<Zalsabex.ServiceProxies.MetadataService2.AlbumsContainer>($"genres/{EscapeGenreName (genre)}/albums/top?count={count}&profile={profileId}", collections, ctok, contentPreferences: contentPreferences);
        }

        public Task<Base.Result<Zalsabex.ServiceProxies.MetadataService2.TracksContainer>> GenreTopTracks (string profileId, string genre, int? count = null, IList<string> collections = null, string contentPreferences = null, CancellationToken ctok = default)
        {
            // Decodes into TracksContainer; the escaping and query layout match the other genre
            // calls.
            return Get<Zalsabex.ServiceProxies.MetadataService2.TracksContainer>($"genres/{EscapeGenreName (genre)}/tracks/top?count={count}&profile={profileId}", collections, ctok, contentPreferences: contentPreferences);
        }

        public Task<Base.Result<AlbumsWithExtrasContainer>> GenreRecommendedAlbums (string profileId, string genre, int? count = null, IList<string> collections = null, string contentPreferences = null, CancellationToken ctok = default)
        {
            // Recommended albums come back with extras, like the new-release calls, rather than as
            // the plain albums container.
            return Get<AlbumsWithExtrasContainer>($"genres/{EscapeGenreName (genre)}/albums/recommended?count={count}&profile={profileId}", collections, ctok, contentPreferences: contentPreferences);
        }

        public Task<Base.Result<PerformersWithExtrasContainer>> GenreRecommendedPerformers (string profileId, string genre, int? count = null, IList<string> collections = null, IList<string> preferredLanguages = null, CancellationToken ctok = default)
        {
            // The only genre call that forwards preferred languages.
            return Get<PerformersWithExtrasContainer>($"genres/{EscapeGenreName (genre)}/performers/recommended?count={count}&profile={profileId}", collections, ctok, languages: preferredLanguages);
        }

        public Task<Base.Result<AlbumsWithExtrasContainer>> GenreNewReleases (string profileId, string genre, int? count = null, IList<string> collections = null, string contentPreferences = null, string textSources = null, CancellationToken ctok = default)
        {
            // Forwards both contentPreferences and textSources, matching ProfileNewReleasesV3.
            return Get<AlbumsWithExtrasContainer>($"genres/{EscapeGenreName (genre)}/albums/new?count={count}&profile={profileId}", collections, ctok, contentPreferences: contentPreferences, textSources: textSources);
        }

        public Task<Base.Result<WorksByFormResponse>> ComposerWorksByForm (string performerId, string profileId = null, IList<string> collections = null, CancellationToken ctok = default)
        {
            // Composer works are addressed by a performer id under performers/. The query is
            // profileId= with no count.
            return Get<WorksByFormResponse>($"performers/{performerId}/works/byform?profileId={profileId}", collections, ctok);
        }

        public Task<Base.Result<WorksByFormResponse>> GenreWorksByForm (string genre, string profileId = null, IList<string> collections = null, CancellationToken ctok = default)
        {
            // genre comes first and profileId is optional, the reverse of the other Genre*
            // methods, where profileId is required and leads. Positional callers must take care.
            return Get<WorksByFormResponse>($"genres/{EscapeGenreName (genre)}/works/byform?profileId={profileId}", collections, ctok);
        }

        public Task<Base.Result<FeaturedCoveredPerformerResponse>> FeaturedCoveredPerformer (string profileId, int? count = null, IList<string> collections = null, string contentPreferences = null, CancellationToken ctok = default)
        {
            // The profile id is in the path, so only count goes in the query, empty when null.
            return Get<FeaturedCoveredPerformerResponse>($"profiles/{profileId}/featured/coveredperformer?count={count}", collections, ctok, contentPreferences: contentPreferences);
        }

        public Task<Base.Result<FeaturedCollaborationResponse>> FeaturedCollaboration (string profileId, int? count = null, IList<string> collections = null, string contentPreferences = null, CancellationToken ctok = default)
        {
            // Same layout as FeaturedCoveredPerformer with the collaboration segment.
            return Get<FeaturedCollaborationResponse>($"profiles/{profileId}/featured/collaboration?count={count}", collections, ctok, contentPreferences: contentPreferences);
        }

        public Task<Base.Result<FeaturedCoveredPerformerResponse>> PerformerFeaturedCoveredPerformer (string profileId, string performerId, int? count = null, IList<string> collections = null,
                                                                                   string contentPreferences = null, CancellationToken ctok = default)
        {
            // The performer variant adds the profile as the query key profileId after count, not
            // the profile= key of the top and new-release group.
            return Get<FeaturedCoveredPerformerResponse>($"performers/{performerId}/featured/coveredperformer?count={count}&profileId={profileId}", collections, ctok, contentPreferences: contentPreferences);
        }

        public Task<Base.Result<FeaturedCollaborationResponse>> PerformerFeaturedCollaboration (string profileId, string performerId, int? count = null, IList<string> collections = null,
                                                                                string contentPreferences = null, CancellationToken ctok = default)
        {
            // Mirrors PerformerFeaturedCoveredPerformer with the collaboration segment and its own
            // response type.
            return Get<FeaturedCollaborationResponse>($"performers/{performerId}/featured/collaboration?count={count}&profileId={profileId}", collections, ctok, contentPreferences: contentPreferences);
        }

        public Task<Base.Result<PerformersWithExtrasContainer>> RecommendedPerformers (string profileId, int? count = null, IList<string> collections = null,
                                                    IList<string> preferredLanguages = null, CancellationToken ctok = default)
        {
            // profileId appears twice, once in the path and again as the profile query key. For
            // example, profiles/p1/performers/recommended?count=10&profile=p1.
            return Get<PerformersWithExtrasContainer>($"profiles/{profileId}/performers/recommended?count={count}&profile={profileId}", collections, ctok, languages: preferredLanguages);
        }

        public Task<Base.Result<Zalsabex.ServiceProxies.MetadataService2.TracksContainer>> WorkTopTracks (string profileId, string work, int? count = null, IList<string> collections = null,
                                                             string contentPreferences = null, CancellationToken ctok = default)
        {
            // The work id parameter is named work and is interpolated as given.
            return Get<Zalsabex.ServiceProxies.MetadataService2.TracksContainer>($"works/{work}/tracks/top?count={count}&profile={profileId}", collections, ctok, contentPreferences: contentPreferences);
        }

        public Task<Base.Result<Zalsabex.ServiceProxies.MetadataService2.TracksContainer>> PerformerTopTracks (string profileId, string performer, int? count = null, IList<string> collections = null,
                                                                 string contentPreferences = null, CancellationToken ctok = default)
        {
            // Same as WorkTopTracks with a performer path. Note the parameter is named performer,
            // not performerId, for callers using named arguments.
            return Get<Zalsabex.ServiceProxies.MetadataService2.TracksContainer>($"performers/{performer}/tracks/top?count={count}&profile={profileId}", collections, ctok, contentPreferences: contentPreferences);
        }

        public Task<Base.Result<GenresForYouContainer>> GenresForYou (string profileId, int? count = null, IList<string> collections = null, CancellationToken ctok = default)
        {
            // The profile id is only in the path, and the query carries count alone.
            return Get<GenresForYouContainer>($"profiles/{profileId}/genres?count={count}", collections, ctok);
        }

        /// <summary>
        /// Replaces every '/' with '_', so "Rock/Pop" becomes "Rock_Pop" and stays one path
        /// segment; no other character is changed. It is private and used by the Genre* methods and
        /// GenreWorksByForm; a null name throws NullReferenceException here.
        /// </summary>
        private string EscapeGenreName (string g)
        {
            return g.Replace ("/", "_");
        }

        public Task<Base.Result<MixesContainer>> ProfileMixes (string profileId, System.DateTime localTime, IList<string> collections = null, IList<string> preferredLanguages = null, CancellationToken ctok = default)
        {
            // The path is built by concatenation. localTime is formatted with the round-trip "o"
            // specifier and passed through UrlEncoding.Encode, because that text holds ':' and,
            // for local times, '+'. The DateTime Kind changes the text: UTC ends in Z, local ends
            // with its offset, and unspecified has neither.
            return Get<MixesContainer>("mixes/profiles/" + profileId + "/mixes?localTime=" + Zalsabex.UrlEncoding.Encode(localTime.ToString ("o")), collections, ctok, languages: preferredLanguages);
        }

        public Task PrefetchProfileMixes (string profileId, System.DateTime localTime, IList<string> collections = null, IList<string> preferredLanguages = null, CancellationToken ctok = default)
        {
            // Uses the same path and arguments as ProfileMixes with defer=true added first, sent
            // through Query with HttpMethod.Get. The returned Task carries no decoded body, so
            // callers can only await completion.
            return Query(HttpMethod.Get, "mixes/profiles/" + profileId + "/mixes?defer=true&localTime=" + Zalsabex.UrlEncoding.Encode(localTime.ToString ("o")), collections, ctok, languages: preferredLanguages);
        }

        public Task<Base.Result<MixContainer>> Mix (string mixId, IList<string> collections = null, string contentPreferences = null, IList<string> preferredLanguages = null, CancellationToken ctok = default)
        {
            // The mix id is appended as given. This call forwards both contentPreferences and
            // languages.
            return Get<MixContainer>("mixes/" + mixId, collections, ctok, contentPreferences: contentPreferences, languages: preferredLanguages);
        }

        public Task<Base.Result<PlaylistsContainer>> ZalsabexEditorialPlaylists (string profileId, IList<string> collections = null, string contentPreferences = null, CancellationToken ctok = default)
        {
            // Fixed path with profileId appended as given; a null profileId concatenates as an
            // empty string.
            return Get<PlaylistsContainer>("playlists/zalsabex/editorial?profileId=" + profileId, collections, ctok, contentPreferences: contentPreferences);
        }

        public Task<Base.Result<PlaylistContainer>> Playlist (string playlistId, IList<string> collections = null, string contentPreferences = null, CancellationToken ctok = default)
        {
            // Plain id lookup under playlists/, decoded into PlaylistContainer.
            return Get<PlaylistContainer>("playlists/" + playlistId, collections, ctok, contentPreferences: contentPreferences);
        }

        /// <summary>
        /// Posts {"itemIds": [...]} to the given relative path and reshapes the reply into a map
        /// from id to vector. Each id is boxed to object to fill the JList. Because the method is
        /// async, a null itemIds makes Select throw into the returned task rather than to the
        /// caller.
        /// </summary>
        public async Task<Base.Result<IDictionary<string, double[]>>> DtypeVectors (string path, IList<string> itemIds, CancellationToken ctok)
        {
            var r = await PostJSON (path, new Base.JDictionary { { "itemIds", new Base.JList (itemIds.Select (x => (object) x)) } }, ctok);
            // On success the reply must hold a "vectors" object whose values are lists of boxed
            // doubles. Keys are cast to string. A different shape throws InvalidCastException, and
            // so does a boxed integer in a list, since unboxing to double needs an exact double.
            // For example, {"vectors": {"t1": [0.5, 1.0]}} gives t1 mapped to [0.5, 1.0].
            if (r.IsSuccess) {
                return new Base.Result<IDictionary<string, double[]>> (((Base.JDictionary) r.Value["vectors"]).ToDictionary (kv => (string) kv.Key, kv => ((Base.JList) kv.Value).Select (x => (double) x).ToArray ()));
            } else {
                // A failed response is wrapped in a new Result of the dictionary type built from
                // r, so callers get the same result type either way.
                return new Base.Result<IDictionary<string, double[]>> (r);
            }
        }

        public Task<Base.Result<IDictionary<string, double[]>>> TrackVectors (IList<string> itemIds, IList<string> collections = null,
                                                   string contentPreferences = null, CancellationToken ctok = default)
        {
            // This and each sibling wrapper below differ only in the path under utilities/ that
            // they hand to DtypeVectors.
            return DtypeVectors ("utilities/vectors/track", itemIds, ctok);
        }

        public Task<Base.Result<IDictionary<string, double[]>>> AlbumVectors (IList<string> itemIds, IList<string> collections = null,
                                                   string contentPreferences = null, CancellationToken ctok = default)
        {
            // Album ids go to the vectors/album path; the reply is reshaped the same way as for
            // tracks.
            return DtypeVectors ("utilities/vectors/album", itemIds, ctok);
        }

        public Task<Base.Result<IDictionary<string, double[]>>> PerformerVectors (IList<string> itemIds, IList<string> collections = null,
                                                   string contentPreferences = null, CancellationToken ctok = default)
        {
            // Performer ids use the vectors/performer path.
            return DtypeVectors ("utilities/vectors/performer", itemIds, ctok);
        }

        public Task<Base.Result<IDictionary<string, double[]>>> WorkVectors (IList<string> itemIds, IList<string> collections = null,
                                                   string contentPreferences = null, CancellationToken ctok = default)
        {
            // Work ids use the vectors/work path.
            return DtypeVectors ("utilities/vectors/work", itemIds, ctok);
        }

        public Task<Base.Result<IDictionary<string, double[]>>> ComposerVectors (IList<string> itemIds, IList<string> collections = null,
                                                   string contentPreferences = null, CancellationToken ctok = default)
        {
            // Composer ids use their own vectors/composer path, even though composers appear as
            // performers elsewhere in this class.
            return DtypeVectors ("utilities/vectors/composer", itemIds, ctok);
        }

        public Task<Base.Result<IDictionary<string, double[]>>> TrackAudioVectors (IList<string> itemIds, IList<string> collections = null,
                                                   string contentPreferences = null, CancellationToken ctok = default)
        {
            // The audio_vectors paths form a second family beside vectors and return the same
            // id-to-array shape.
            return DtypeVectors ("utilities/audio_vectors/track", itemIds, ctok);
        }

        public Task<Base.Result<IDictionary<string, double[]>>> TrackAudioVectorsByRecording (IList<string> itemIds, IList<string> collections = null,
                                                   string contentPreferences = null, CancellationToken ctok = default)
        {
            // This track variant adds a by_recording segment before track; the id list is sent the
            // same way.
            return DtypeVectors ("utilities/audio_vectors/by_recording/track", itemIds, ctok);
        }

        public Task<Base.Result<IDictionary<string, double[]>>> AlbumAudioVectors (IList<string> itemIds, IList<string> collections = null,
                                                   string contentPreferences = null, CancellationToken ctok = default)
        {
            // Album audio vectors under audio_vectors/album.
            return DtypeVectors ("utilities/audio_vectors/album", itemIds, ctok);
        }

        public Task<Base.Result<IDictionary<string, double[]>>> PerformerAudioVectors (IList<string> itemIds, IList<string> collections = null,
                                                   string contentPreferences = null, CancellationToken ctok = default)
        {
            // Performer audio vectors, the last path in the audio family.
            return DtypeVectors ("utilities/audio_vectors/performer", itemIds, ctok);
        }

        public Task<Base.Result<DailyPicksBoxesContainer>> DailyPicksAsync (
            string profileId,
            System.DateTime localTime,
            string[] blacklist = null,
            bool forceRefresh = false,
            string[] recentlyAddedAlbums = null,
            bool recentlyAddedOnly = false,
            bool newReleasesOnly = false,
            IList<string> collections = null,
            string contentPreferences = null,
            string coreId = null,
            string accountId = null,
            string machineName = null,
            CancellationToken ctok = default)
        {
            // Null arrays become empty arrays, so Blacklist and RecentlyAddedAlbums are never null
            // in the request, while CoreId, AccountId and MachineName stay null when not given.
            // localTime uses the same "o" format as the mix calls, but here it goes in the body,
            // so no URL encoding is applied.
            var req = new DailyPicksRequest {
                LocalTime = localTime.ToString ("o"),
                Blacklist = blacklist ?? System.Array.Empty<string>(),
                ForceRefresh = forceRefresh,
                RecentlyAddedAlbums = recentlyAddedAlbums ?? System.Array.Empty<string>(),
                RecentlyAddedOnly = recentlyAddedOnly,
                NewReleasesOnly = newReleasesOnly,
                CoreId = coreId,
                AccountId = accountId,
                MachineName = machineName
            };

            // Unlike the other calls, this posts the request object through Post and passes
            // contentPreferences by position. It sets a request timeout of 120000 ms, which is two
            // minutes.
            return Post<DailyPicksBoxesContainer> (
                "profiles/" + profileId + "/dailypicks",
                req,
                collections,
                ctok,
                contentPreferences,
                requestTimeoutMs: 120000);
        }

    }
}
