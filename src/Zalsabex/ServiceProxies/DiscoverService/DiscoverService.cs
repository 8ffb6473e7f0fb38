/*
 * Declares the MessagePack data shapes exchanged with a discover service: new-release groups,
 * performer, album and work recommendation responses, mixes, playlists, and the daily-picks
 * request and reply. Most classes use MessagePackObject(true), so each public field is written
 * under a map key equal to its exact field name, and renaming a field changes the wire format. The
 * daily-picks classes instead use MessagePackObject(false) with explicit snake_case Key strings,
 * so their C# property names can change while the keys stay fixed. Many responses extend
 * containers from MetadataService2 and add only id arrays or labels. Each class has a public
 * parameterless constructor the deserializer can use before filling members.
 */
using System.Collections.Generic;
using System.Net.Http;
using Zalsabex.ServiceProxies.MetadataService2;

namespace Zalsabex.ServiceProxies.DiscoverService
{
    [MessagePack.MessagePackObjectAttribute(true)]
    public class NewReleasesContainer
    {
        public IList<NewReleasesGroup> groups;

        /// <summary>
        /// Declared as an interface, so on deserialization MessagePack supplies a concrete
        /// dictionary; entries are keyed by string.
        /// </summary>
        public IDictionary<string, Dependency> deps;

        public NewReleasesContainer() { }
    }

    [MessagePack.MessagePackObjectAttribute(true)]
    public class PerformerIdName
    {
        public string performerId;
        public string name;

        public PerformerIdName() { }
    }

    [MessagePack.MessagePackObjectAttribute(true)]
    public class NewReleasesGroup
    {
        public string type;
        public string[] genres;
        public Album[] albums;
        public NewReleasesGroup() { }
    }

    [MessagePack.MessagePackObjectAttribute(true)]
    public class PerformerIdsRequestBody
    {
        /// <summary>
        /// In key-as-name mode, performerIds = ["a","b"] serializes as the one-entry map
        /// {"performerIds": ["a","b"]}.
        /// </summary>
        public string[] performerIds;

        public PerformerIdsRequestBody() { }
    }

    [MessagePack.MessagePackObjectAttribute(true)]
    public class PerformerHeydayAlbumsResponse : AlbumsWithExtrasContainer
    {
        /// <summary>
        /// Plain ints, so if the key is absent from incoming data the field keeps its default of 0.
        /// </summary>
        public int startYear;
        public int endYear;

        public PerformerHeydayAlbumsResponse() { }
    }

    [MessagePack.MessagePackObjectAttribute(true)]
    public class AlbumMoreFromDateRangeResponse : AlbumsContainer
    {

        public int startYear;
        public int endYear;

        public AlbumMoreFromDateRangeResponse() { }

    }

    [MessagePack.MessagePackObjectAttribute(true)]
    public class AlbumMoreFromGenreResponse : AlbumsContainer
    {
        /// <summary>
        /// One entry per genre grouping; each holds its own album id list and optional year range
        /// instead of embedding albums.
        /// </summary>
        public AlbumMoreFromGenreResponse_Genre[] genres;

        public AlbumMoreFromGenreResponse() { }
    }
    [MessagePack.MessagePackObjectAttribute(true)]
    public class AlbumMoreFromGenreResponse_Genre
    {
        public string genre;
        /// <summary>
        /// Nullable, unlike the int years in the range responses, so a missing or nil year stays
        /// null and is distinct from 0.
        /// </summary>
        public int? startYear;
        public int? endYear;
        public string[] albumIds;

        public AlbumMoreFromGenreResponse_Genre() { }
    }

    [MessagePack.MessagePackObjectAttribute(true)]
    public class WorkMoreFormResponse : WorksContainer
    {

        public string form;

        public WorkMoreFormResponse() { }

    }

    [MessagePack.MessagePackObjectAttribute(true)]
    public class WorksByFormResponse : WorksContainer
    {
        /// <summary>
        /// Each entry pairs a form label with the ids of works under it.
        /// </summary>
        public WorksByFormResponse_Form[] forms;

        public WorksByFormResponse() { }
    }
    [MessagePack.MessagePackObjectAttribute(true)]
    public class WorksByFormResponse_Form
    {
        public string form;
        public string[] workIds;

        public WorksByFormResponse_Form() { }
    }

    [MessagePack.MessagePackObjectAttribute(true)]
    public class GenresForYouContainer : PerformersContainer
    {
        /// <summary>
        /// Each entry pairs a genre label with performer ids rather than full performer objects.
        /// </summary>
        public GenresForYouContainer_Genre[] genres;

        public GenresForYouContainer() { }
    }
    [MessagePack.MessagePackObjectAttribute(true)]
    public class GenresForYouContainer_Genre
    {
        public string genre;
        public string[] performerIds;

        public GenresForYouContainer_Genre() { }
    }

    [MessagePack.MessagePackObjectAttribute(true)]
    public class PerformerAlsoFromResponse : PerformersWithExtrasContainer
    {
        public string location;
        /// <summary>
        /// Defaults to false when the key is missing from incoming data.
        /// </summary>
        public bool isGroupsOnly;

        public PerformerAlsoFromResponse() { }
    }

    [MessagePack.MessagePackObjectAttribute(true)]
    public class FeaturedCoveredPerformerResponse : TracksContainer
    {
        public string performerName;
        public string performerId;

        public FeaturedCoveredPerformerResponse () { }
    }

    [MessagePack.MessagePackObjectAttribute(true)]
    public class FeaturedCollaborationResponse : TracksContainer
    {
        public string[] performerNames;
        public string[] performerIds;
        /// <summary>
        /// Three-level string map: outer key, then inner key, then a list of strings; a value is
        /// reachable only when both key levels exist.
        /// </summary>
        public Dictionary<string, Dictionary<string, List<string>>> performerCredits;

        public FeaturedCollaborationResponse() { }
    }
    [MessagePack.MessagePackObjectAttribute(true)]
    public class MoreFromCollaboratorsResponse : AlbumsContainer
    {
        public string[] performerNames;
        public string[] performerIds;
        public MoreFromCollaboratorsResponse() { }
    }

    [MessagePack.MessagePackObjectAttribute(true)]
    public class NotablePerformersResponse : AlbumsContainer
    {
        /// <summary>
        /// Uses the extended performer type, so each entry can carry touchstones, a biography and
        /// album, track and work id arrays.
        /// </summary>
        public PerformerWithExtras[] performers;
        public NotablePerformersResponse() { }
    }

    [MessagePack.MessagePackObjectAttribute(true)]
    public class PerformersWithExtrasContainer : PerformersContainer
    {
        /// <summary>
        /// Extra per-performer data; each entry names its performer through its own performerId
        /// field.
        /// </summary>
        public PerformerWithExtras[] performerExtras;

        public PerformersWithExtrasContainer() { }
    }

    [MessagePack.MessagePackObjectAttribute(true)]
    public class PerformerWithExtras
    {
        public string performerId;
        public string[] touchstones;
        public TextBlob biography;
        public string[] albumIds;
        public string[] trackIds;
        public string[] workIds;

        public PerformerWithExtras() { }
    }

    [MessagePack.MessagePackObjectAttribute(true)]
    public class AlbumsWithExtrasContainer : AlbumsContainer
    {
        /// <summary>
        /// Each entry pairs an albumId with a review TextBlob.
        /// </summary>
        public AlbumWithExtras[] albumExtras;

        public AlbumsWithExtrasContainer() { }
    }

    [MessagePack.MessagePackObjectAttribute(true)]
    public class AlbumWithExtras
    {
        public string albumId;
        public TextBlob review;

        public AlbumWithExtras() { }
    }

    [MessagePack.MessagePackObjectAttribute(true)]
    public class PerformersWithSampleTracksContainer : TracksContainer
    {
        /// <summary>
        /// Each entry lists the track ids sampled for one performer.
        /// </summary>
        public PerformerWithSampleTracks[] performers;

        public PerformersWithSampleTracksContainer() { }
    }

    [MessagePack.MessagePackObjectAttribute(true)]
    public class PerformerWithSampleTracks
    {
        public string performerId;
        public string[] trackIds;

        public PerformerWithSampleTracks() { }
    }

    [MessagePack.MessagePackObjectAttribute(true)]
    public class PerformersWithSampleWorksContainer : WorksContainer
    {
        /// <summary>
        /// Reuses PerformerWithExtras rather than a sample-works type, so entries carry all of its
        /// id arrays and biography field.
        /// </summary>
        public PerformerWithExtras[] performers;

        public PerformersWithSampleWorksContainer() { }
    }

    [MessagePack.MessagePackObjectAttribute(true)]
    public class SimilarAlbumsContainer: AlbumsContainer
    {
        public string similarityType;
        public SimilarAlbumsContainer () { }
    }

    [MessagePack.MessagePackObjectAttribute(true)]
    public class PerformerAlbumsContainer : AlbumsContainer
    {

        public string[] recommendedAlbumIds;
        public string[] latestAlbumIds;
        public string[] appearsOnAlbumIds;

        /// <summary>
        /// Plain bool, so an absent key reads as false.
        /// </summary>
        public bool isComposer;

        public PerformerAlbumsContainer() { }
    }

    [MessagePack.MessagePackObjectAttribute(true)]
    public class TimelineAlbumsContainer : AlbumsContainer
    {
        public bool isFallback;

        public TimelineAlbumsContainer() { }
    }

    [MessagePack.MessagePackObjectAttribute(true)]
    public class PerformerMixDescription
    {
        public string performerId;
        public string performerName;
        public string[] touchstones;

        public PerformerMixDescription () { }
    }

    [MessagePack.MessagePackObjectAttribute(true)]
    public class GenreMixDescription
    {
        public string genreName;
        public string[] samplePerformerIds;
        public string[] touchstones;

        public GenreMixDescription() { }
    }

    [MessagePack.MessagePackObjectAttribute(true)]
    public class Mix
    {
        public string mixId;

        /// <summary>
        /// A plain string beside two separately nullable description objects; nothing here ties the
        /// string to which object is filled, and null members are written as nil.
        /// </summary>
        public string descriptionType;
        public PerformerMixDescription performerMixDescription;
        public GenreMixDescription genreMixDescription;

        public Mix() { }
    }

    [MessagePack.MessagePackObjectAttribute(true)]
    public class MixContainer : TracksContainer
    {
        public Mix mix;

        public MixContainer() { }
    }

    [MessagePack.MessagePackObjectAttribute(true)]
    public class MixesContainer
    {
        public Mix[] mixes;

        public MixesContainer () { }
    }

    [MessagePack.MessagePackObjectAttribute(true)]
    public class PlaylistContainer : TracksContainer
    {
        public Playlist playlist;

        public PlaylistContainer() { }
    }

    [MessagePack.MessagePackObjectAttribute(true)]
    public class Playlist
    {
        public string playlistId;
        public string name;
        public string imageUri;

        public int trackCount;
        /// <summary>
        /// Whole seconds as an int; for example 3725 means 62 minutes 5 seconds.
        /// </summary>
        public int lengthSeconds;

        public string curatedBy;
        public string description;

        public string externalLink;

        public string[] genres;

        public Playlist () { }
    }

    [MessagePack.MessagePackObjectAttribute(true)]
    public class PlaylistsContainer
    {
        public Playlist[] playlists;
        /// <summary>
        /// MessagePack's built-in DateTime handling writes a timestamp and reads it back as UTC, so
        /// a local DateTimeKind is not kept.
        /// </summary>
        public System.DateTime created;
        public double creationWallTime;
        public PlaylistsContainer() { }
    }

    /// <summary>
    /// Explicit string keys: LocalTime is written under "local_time", so renaming the C# property
    /// leaves the wire format unchanged.
    /// </summary>
    [MessagePack.MessagePackObjectAttribute(false)]
    public class DailyPicksRequest
    {
        [MessagePack.Key("local_time")]
        public string LocalTime { get; set; }

        [MessagePack.Key("blacklist")]
        public string[] Blacklist { get; set; }

        /// <summary>
        /// Non-nullable bool, so it is always written, as false unless set.
        /// </summary>
        [MessagePack.Key("force_refresh")]
        public bool ForceRefresh { get; set; }

        /// <summary>
        /// Nullable: an unset seed is sent as nil, which the receiver can tell apart from seed 0.
        /// </summary>
        [MessagePack.Key("seed")]
        public int? Seed { get; set; }

        [MessagePack.Key("recently_added_albums")]
        public string[] RecentlyAddedAlbums { get; set; }

        [MessagePack.Key("recently_added_only")]
        public bool RecentlyAddedOnly { get; set; }

        [MessagePack.Key("new_releases_only")]
        public bool NewReleasesOnly { get; set; }

        [MessagePack.Key("core_id")]
        public string CoreId { get; set; }

        [MessagePack.Key("account_id")]
        public string AccountId { get; set; }

        [MessagePack.Key("machine_name")]
        public string MachineName { get; set; }
    }

    [MessagePack.MessagePackObjectAttribute(false)]
    public class DailyPicksBoxesContainer
    {
        [MessagePack.Key("container_type")]
        public string ContainerType { get; set; }

        [MessagePack.Key("boxes")]
        public DailyPicksBox[] Boxes { get; set; }

        [MessagePack.Key("timestamp")]
        public string Timestamp { get; set; }

        [MessagePack.Key("generated_for_date")]
        public string GeneratedForDate { get; set; }

        [MessagePack.Key("source")]
        public string Source { get; set; }

        /// <summary>
        /// Array of ids under a fixed snake_case key; null is written as nil, not as an empty
        /// array.
        /// </summary>
        [MessagePack.Key("processed_zalsabex_ids")]
        public string[] ProcessedZalsabexIds { get; set; }

        /// <summary>
        /// Nests a MetadataService2 container inside this explicit-key map, so one payload mixes
        /// snake_case keys with field-name keys.
        /// </summary>
        [MessagePack.Key("seed_albums")]
        public AlbumsContainer SeedAlbums { get; set; }

        [MessagePack.Key("seed_performers")]
        public PerformersContainer SeedPerformers { get; set; }

        /// <summary>
        /// Plain bool defaulting to false when the key is absent.
        /// </summary>
        [MessagePack.Key("transient_error_retryable")]
        public bool TransientErrorRetryable { get; set; }
    }

    [MessagePack.MessagePackObjectAttribute(false)]
    public class DailyPicksBox
    {
        [MessagePack.Key("box_type")]
        public string BoxType { get; set; }

        [MessagePack.Key("performer_id")]
        public string PerformerId { get; set; }

        [MessagePack.Key("album_id")]
        public string AlbumId { get; set; }

        [MessagePack.Key("reason")]
        public string Reason { get; set; }

        /// <summary>
        /// Typed as object, so MessagePack reads whatever arrives as primitives, arrays or
        /// dictionaries without mapping it to a class; callers have to inspect the runtime type.
        /// </summary>
        [MessagePack.Key("onebox")]
        public object OneBox { get; set; }

        [MessagePack.Key("discover_response")]
        public DailyPicksDiscoverResponse DiscoverResponse { get; set; }
    }

    [MessagePack.MessagePackObjectAttribute(false)]
    public class DailyPicksDiscoverResponse
    {
        [MessagePack.Key("response_type")]
        public string ResponseType { get; set; }

        /// <summary>
        /// Untyped like OneBox: the value is kept as generic MessagePack data, while the two typed
        /// members below hold specific decoded shapes.
        /// </summary>
        [MessagePack.Key("data")]
        public object Data { get; set; }

        /// <summary>
        /// Typed alternative to Data; either may be null depending on what the sender filled.
        /// </summary>
        [MessagePack.Key("album_more_from_genre_response")]
        public AlbumMoreFromGenreResponse AlbumMoreFromGenreResponse { get; set; }

        [MessagePack.Key("albums_container")]
        public AlbumsContainer AlbumsContainer { get; set; }
    }
}
