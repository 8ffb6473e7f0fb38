/*
 * Defines the MessagePack contracts for the search service: request bodies made of id lists,
 * scored candidates or voice-search fields, responses that hold ranked results plus a dependency
 * map, and the records requests carry about referenced objects. Every class here is marked with
 * keyAsPropertyName, so each property's name is its key on the wire, and renaming a property
 * changes that key. SearchServiceProxy posts ApiSearchRequest, ApiSearch3Request and
 * ApiVoiceSearchRequest and reads back ApiSearchResponse or ApiInstantSearchResponse. SearchQuery
 * and ApiAlbum override equality and hashing, which decides how they behave as set members or
 * dictionary keys.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using MessagePack;
using System;
using Zalsabex.ServiceProxies.InternetRadioService;
using Zalsabex.ServiceProxies.MetadataService2;

namespace Zalsabex.ServiceProxies.SearchService;

/// <summary>
/// Returned by InstantSearch2, InstantSearch3 and VoiceSearch. Unlike ApiSearchResponse, it holds a
/// single TopResults list rather than one list per kind, so entries of every kind share the
/// ApiTopResult shape.
/// </summary>
[MessagePackObject(keyAsPropertyName: true)]
public class ApiInstantSearchResponse
{
    public string Query { get; set; }
    public bool IsClassical { get; set; }
    public string TestGroup { get; set; }
    public List<ApiTopResult> TopResults { get; set; }
    /// <summary>
    /// Values are MetadataService2 Dependency objects keyed by string, the same shape
    /// SearchResultsContainer uses for its deps.
    /// </summary>
    public Dictionary<string, Dependency> Deps { get; set; }
    public List<string> DegradedSlices { get; set; }
}

/// <summary>
/// Returned by Search2 and Search3, with a separate list per result kind. Performers and Composers
/// share ApiPerformerResult, and TopResult is a single entry rather than a list.
/// </summary>
[MessagePackObject(keyAsPropertyName: true)]
public class ApiSearchResponse
{
    public string Query { get; set; }
    public bool IsClassical { get; set; }
    public string TestGroup { get; set; }
    public ApiTopResult TopResult { get; set; }
    public List<ApiAlbumResult> Albums { get; set; }
    public List<ApiPerformerResult> Performers { get; set; }
    public List<ApiPerformerResult> Composers { get; set; }
    public List<ApiTrackResult> Tracks { get; set; }
    public List<ApiWorkResult> Works { get; set; }
    public List<ApiPlaylistResult> Playlists { get; set; }
    public List<ApiTagResult> Tags { get; set; }
    public List<ApiLabelResult> Labels { get; set; }
    public List<ApiGenreResult> Genres { get; set; }
    public List<ApiRadioStationResult> Stations { get; set; }
    public Dictionary<string, Dependency> Deps { get; set; }
    public List<string> DegradedSlices { get; set; }
}


/// <summary>
/// DebuggerDisplay only changes how instances appear in a debugger and has no effect on
/// serialization.
/// </summary>
[DebuggerDisplay("Type: {Type}, ObjectId: {ObjectId}, ClientObjectId: {ClientObjectId} Score: {Score}")]
[MessagePackObject(keyAsPropertyName: true)]
public class ApiTopResult
{
    public string Type { get; set; }
    public string ObjectId { get; set; }
    public string ClientObjectId { get; set; }
    public string[] SearchQueries { get; set; }
    public double Score { get; set; }
    public double NormalizedScore { get; set; }

    /// <summary>
    /// IgnoreMember keeps this out of MessagePack serialization in both directions, so the
    /// formatter never writes or fills it. Being typed object, it holds whatever is set locally.
    /// The other result types below repeat this pattern.
    /// </summary>
    [IgnoreMember]
    public object ScoreExplain { get; set; }
}

[MessagePackObject(keyAsPropertyName: true)]
public class ApiPerformerResult
{
    public string PerformerId { get; set; }
    public string ClientPerformerId { get; set; }
    public double Score { get; set; }
    public string[] SearchQueries { get; set; }

    [IgnoreMember]
    public object ScoreExplain { get; set; }
}

[MessagePackObject(keyAsPropertyName: true)]
public class ApiAlbumResult
{
    public string AlbumId { get; set; }
    public string ClientAlbumId { get; set; }
    public double Score { get; set; }

    public bool IsIdentified { get; set; }
    public string[] SearchQueries { get; set; }

    [IgnoreMember]
    public object ScoreExplain { get; set; }
}

[MessagePackObject(keyAsPropertyName: true)]
public class ApiTrackResult
{
    public string TrackId { get; set; }
    public string ClientTrackId { get; set; }
    public double Score { get; set; }

    public bool IsIdentified { get; set; }
    public string[] SearchQueries { get; set; }

    [IgnoreMember]
    public object ScoreExplain { get; set; }
}

[MessagePackObject(keyAsPropertyName: true)]
public class ApiWorkResult
{
    public string WorkId { get; set; }
    public string ClientWorkId { get; set; }
    public double Score { get; set; }
    public string[] SearchQueries { get; set; }

    [IgnoreMember]
    public object ScoreExplain { get; set; }
}

[MessagePackObject(keyAsPropertyName: true)]
public class ApiPlaylistResult
{
    public string PlaylistId { get; set; }
    public string ClientPlaylistId { get; set; }
    public double Score { get; set; }
    public string[] SearchQueries { get; set; }

    [IgnoreMember]
    public object ScoreExplain { get; set; }
}

[MessagePackObject(keyAsPropertyName: true)]
public class ApiTagResult
{
    public string TagId { get; set; }
    public string ClientTagId { get; set; }
    public double Score { get; set; }
    public string[] SearchQueries { get; set; }

    [IgnoreMember]
    public object ScoreExplain { get; set; }
}

[MessagePackObject(keyAsPropertyName: true)]
public class ApiLabelResult
{
    public string LabelId { get; set; }
    public string ClientLabelId { get; set; }
    public double Score { get; set; }
    public string[] SearchQueries { get; set; }

    [IgnoreMember]
    public object ScoreExplain { get; set; }
}

[MessagePackObject(keyAsPropertyName: true)]
public class ApiGenreResult
{
    public string GenreId { get; set; }
    public string ClientGenreId { get; set; }
    public double Score { get; set; }
    public string[] SearchQueries { get; set; }

    [IgnoreMember]
    public object ScoreExplain { get; set; }
}

/// <summary>
/// Unlike the other result types, it has no ScoreExplain and embeds a full InternetRadioService
/// Station object inline. None of the request types carries a radio-station id or candidate list.
/// </summary>
[MessagePackObject(keyAsPropertyName: true)]
public class ApiRadioStationResult
{
    public string ClientRadioStationId { get; set; }
    public string RadioStationId { get; set; }
    public double Score { get; set; }
    public string[] SearchQueries { get; set; }

    public Station Station { get; set; }
}

/// <summary>
/// Body for Search2 and InstantSearch2. The proxy sends a fresh empty instance when the caller
/// passes none, and since nothing here is initialised, every list can go out as null.
/// </summary>
[MessagePackObject(keyAsPropertyName: true)]
public class ApiSearchRequest
{
    public List<string> AlbumIds { get; set; }
    public List<string> PerformerIds { get; set; }
    public List<string> ComposerIds { get; set; }
    public List<string> TrackIds { get; set; }
    public List<string> WorkIds { get; set; }
    public List<string> PlaylistIds { get; set; }
    public List<string> TagIds { get; set; }
    public List<string> LabelIds { get; set; }
    public List<string> GenreIds { get; set; }
    public ApiRequestDependency Deps { get; set; }
}

/// <summary>
/// Body for Search3 and InstantSearch3, which are also replaced by an empty instance when null.
/// Instead of bare ids, it carries Candidate lists whose entries hold weighted queries, plus
/// ProfileId, TestGroup and a NoCache flag.
/// </summary>
[MessagePackObject(keyAsPropertyName: true)]
public class ApiSearch3Request
{
    public string ProfileId { get; set; }
    public string TestGroup { get; set; }
    public bool NoCache { get; set; }

    public List<Candidate> AlbumCandidates { get; set; }
    public List<Candidate> PerformerCandidates { get; set; }
    public List<Candidate> ComposerCandidates { get; set; }
    public List<Candidate> TrackCandidates { get; set; }
    public List<Candidate> WorkCandidates { get; set; }
    public List<Candidate> PlaylistCandidates { get; set; }
    public List<Candidate> TagCandidates { get; set; }
    public List<Candidate> LabelCandidates { get; set; }
    public List<Candidate> GenreCandidates { get; set; }

    public ApiRequestDependency Deps { get; set; }
}

/// <summary>
/// Body for VoiceSearch. The media, artist and album names travel here rather than in the URL,
/// which carries only count. Payload optionally adds candidates for the kinds listed in
/// ApiVoiceSearchCandidatePayload.
/// </summary>
[MessagePackObject(keyAsPropertyName: true)]
[DebuggerDisplay("MediaName = {MediaName}, ArtistName = {ArtistName}, AlbumName = {AlbumName}")]
public class ApiVoiceSearchRequest
{
    public string Assistant { get; set; }

    public string MediaName { get; set; }
    public string ArtistName { get; set; }
    public string AlbumName { get; set; }
    public List<string> GenreNames { get; set; }
    public List<string> MoodNames { get; set; }
    public string MediaType { get; set; }
    public string SortOrder { get; set; }
    public string UiLanguage { get; set; }

    public ApiVoiceSearchCandidatePayload Payload { get; set; }
}

[MessagePackObject(keyAsPropertyName: true)]
public class ApiVoiceSearchCandidatePayload
{
    public List<Candidate> AlbumCandidates { get; set; }
    public List<Candidate> ArtistCandidates { get; set; }
    public List<Candidate> TrackCandidates { get; set; }
    public List<Candidate> PlaylistCandidates { get; set; }
    public List<Candidate> GenreCandidates { get; set; }

    public ApiRequestDependency Deps { get; set; }
}

/// <summary>
/// Score is a plain double with no NaN guard, unlike SearchQuery.Probability.
/// </summary>
[MessagePackObject(keyAsPropertyName: true)]
public class Candidate
{
    public string ClientObjectId { get; set; }
    public List<SearchQuery> SearchQueries { get; set; }
    public double Score { get; set; }
}

/// <summary>
/// Query alone is the identity. Two instances with different Probability values still compare
/// equal, so adding both to a HashSet keeps only the first.
/// </summary>
[MessagePackObject(keyAsPropertyName: true)]
[DebuggerDisplay("{Query} {Probability}")]
public class SearchQuery
{
    /// <summary>
    /// Stores whatever is assigned, NaN included; only the getter adjusts it.
    /// </summary>
    private double probability;

    public string Query { get; set; }

    public double Probability
    {
        // NaN reads back as 0.0, so MessagePack serialization, which goes through the getter, and
        // any arithmetic on Probability never see NaN. Infinities and negative values pass through
        // unchanged.
        get { return double.IsNaN(probability) ? 0.0 : probability; }
        set { probability = value; }
    }

    /// <summary>
    /// Compares Query with invariant-culture, case-insensitive rules. For example, "Bach" and
    /// "BACH" are equal, and two null queries are also equal. It is reached only after the object
    /// overload has ruled out null and a different type.
    /// </summary>
    protected bool Equals(SearchQuery other)
    {
        return string.Equals(Query, other.Query, StringComparison.InvariantCultureIgnoreCase);
    }

    public override bool Equals(object obj)
    {
        if (ReferenceEquals(null, obj)) return false;
        if (ReferenceEquals(this, obj)) return true;
        // Requires an exact runtime type match, so a subclass instance never equals a plain
        // SearchQuery, even with the same Query.
        if (obj.GetType() != GetType()) return false;
        return Equals((SearchQuery)obj);
    }

    /// <summary>
    /// Lowercases with the invariant culture before hashing, so case variants that Equals treats as
    /// the same share a hash. For example, "Bach" and "BACH" both hash as "bach". A null Query
    /// hashes to 0.
    /// </summary>
    public override int GetHashCode()
    {
        return Query?.ToLowerInvariant().GetHashCode() ?? 0;
    }
}

/// <summary>
/// Used as Deps by ApiSearchRequest, ApiSearch3Request and ApiVoiceSearchCandidatePayload. It has
/// one list per kind and no radio-station list.
/// </summary>
[MessagePackObject(keyAsPropertyName: true)]
public class ApiRequestDependency
{
    public List<ApiAlbum> Albums { get; set; }
    public List<ApiWork> Works { get; set; }
    public List<ApiPerformer> Performers { get; set; }
    public List<ApiTrack> Tracks { get; set; }
    public List<ApiPlaylist> Playlists { get; set; }
    public List<ApiTag> Tags { get; set; }
    public List<ApiLabel> Labels { get; set; }
    public List<ApiGenre> Genres { get; set; }
}

/// <summary>
/// The only dependency record here with custom equality and hashing.
/// </summary>
[MessagePackObject(keyAsPropertyName: true)]
public class ApiAlbum
{
    public string AlbumId { get; set; }
    public string ClientAlbumId { get; set; }
    public string Title { get; set; }
    public string Version { get; set; }
    public List<string> PerformerIds { get; set; }
    public List<ApiCredit> Credits { get; set; }
    public bool IsFavorite { get; set; }
    public bool IsIdentified { get; set; }
    /// <summary>
    /// Nullable, so an unknown popularity stays distinct from a popularity of 0.
    /// </summary>
    public double? Popularity { get; set; }
    public string ReleaseDate { get; set; }
    public string AddedToLibraryDate { get; set; }
    public List<string> TrackIds { get; set; }

    protected bool Equals(ApiAlbum other)
    {
        // Both ids must match under ordinal string comparison. An album with only AlbumId set
        // therefore never equals one with the same AlbumId plus a ClientAlbumId.
        return AlbumId == other.AlbumId && ClientAlbumId == other.ClientAlbumId;
    }

    public override bool Equals(object obj)
    {
        if (ReferenceEquals(null, obj)) return false;
        if (ReferenceEquals(this, obj)) return true;
        if (obj.GetType() != GetType()) return false;
        return Equals((ApiAlbum)obj);
    }

    public override int GetHashCode()
    {
        // Hashes ClientAlbumId when it is set and otherwise AlbumId. This stays consistent with
        // Equals, because equal albums share both ids. At least one id must be non-null before
        // hashing, since the chosen string is dereferenced.
        return (ClientAlbumId ?? AlbumId).GetHashCode();
    }
}

[MessagePackObject(keyAsPropertyName: true)]
public class ApiCredit
{
    public string PerformerId { get; set; }
    public string Name { get; set; }
    public string CreditType { get; set; }
}

[MessagePackObject(keyAsPropertyName: true)]
public class ApiWork
{
    public string WorkId { get; set; }
    public string ClientWorkId { get; set; }
    public string Title { get; set; }
    public List<string> ComposerIds { get; set; }
    public List<string> CatalogNumbers { get; set; }
    public double? Popularity { get; set; }
}

[MessagePackObject(keyAsPropertyName: true)]
public class ApiPerformer
{
    public string PerformerId { get; set; }
    public string ClientPerformerId { get; set; }
    public string Name { get; set; }
    public string[] LocalizedNames { get; set; }
    public bool IsFavorite { get; set; }
    public string[] Aliases { get; set; }
    public double? Popularity { get; set; }
    public double? ComposerPopularity { get; set; }
}

[MessagePackObject(keyAsPropertyName: true)]
public class ApiTrack
{
    public string TrackId { get; set; }
    public string ClientTrackId { get; set; }
    public string Title { get; set; }
    public string AlbumId { get; set; }
    public bool IsFavorite { get; set; }
    public double? Popularity { get; set; }
}

[MessagePackObject(keyAsPropertyName: true)]
public class ApiLabel
{
    public string LabelId { get; set; }
    public string ClientLabelId { get; set; }
    public string Name { get; set; }
}

[MessagePackObject(keyAsPropertyName: true)]
public class ApiPlaylist
{
    public string PlaylistId { get; set; }
    public string ClientPlaylistId { get; set; }
    public string Title { get; set; }
}
    
[MessagePackObject(keyAsPropertyName: true)]
public class ApiTag
{
    public string TagId { get; set; }
    public string ClientTagId { get; set; }
    public string Title { get; set; }
}

[MessagePackObject(keyAsPropertyName: true)]
public class ApiGenre
{
    public string GenreId { get; set; }
    public string ClientGenreId { get; set; }
    public string Title { get; set; }
}

/// <summary>
/// Collections and Count mirror the collections and count arguments the proxy methods take.
/// RequestId is nullable and may be left unset.
/// </summary>
[MessagePackObject(keyAsPropertyName: true)]
public class Search2RequestBrokerParam
{
    public List<string> Collections { get; set; }
    public string Query { get; set; }
    public int Count { get; set; }
    public string ContentPreferences { get; set; }
    public object RequestBody { get; set; }
    public bool IsClassical { get; set; }
    public bool Explain { get; set; }
    public int Version { get; set; }
    public System.Guid? RequestId { get; set; }
}
