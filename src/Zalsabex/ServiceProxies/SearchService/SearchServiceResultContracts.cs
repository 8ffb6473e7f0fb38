/*
 * Holds the response contracts for the GET searches: SearchResultsContainer from Search,
 * InternetRadioSearchResultsContainer from InternetRadioSearch, and
 * MetadataPerformerSearchApiResult from PerformerSearchInternal. Most members use lowercase names,
 * and under keyAsPropertyName those exact spellings are the MessagePack keys.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using MessagePack;
using Zalsabex.ServiceProxies.MetadataService2;

namespace Zalsabex.ServiceProxies.SearchService;

[MessagePackObject(keyAsPropertyName: true)]
public class AlbumResult
{
    public Album album;
    public double score;
}

[MessagePackObject(keyAsPropertyName: true)]
public class TrackResult
{
    public Track track;
    public double score;
}

[MessagePackObject(keyAsPropertyName: true)]
public class PerformerResult
{
    public Performer performer;
    public double score;
}

[MessagePackObject(keyAsPropertyName: true)]
public class WorkResult
{
    public Work work;
    public double score;
}

[MessagePackObject(keyAsPropertyName: true)]
public class SearchResultsContainer
{
    public IList<AlbumResult> albums;
    public IList<TrackResult> tracks;
    public IList<WorkResult> works;
    public IList<PerformerResult> performers;
    public IList<PerformerResult> composers;
    public IDictionary<string, Dependency> deps;

    public SearchCloudTrace trace;
}

/// <summary>
/// Holds per-kind timings as nested objects plus request-wide timings and cache fields. MessagePack
/// serializes both the properties and the public fields. genre is singular, unlike the other kinds,
/// and that spelling is its key.
/// </summary>
[MessagePackObject(keyAsPropertyName: true)]
public class SearchCloudTrace
{
    public SearchCloudTypeTrace tracks { get; set; }
    public SearchCloudTypeTrace albums { get; set; }

    public SearchCloudTypeTrace works { get; set; }
    public SearchCloudTypeTrace performers { get; set; }

    public SearchCloudTypeTrace composers { get; set; }

    public SearchCloudTypeTrace genre { get; set; }

    public double requestedSize;
    public double totalRequestTimeInMs;
    public double elasticInternalTimeMs;
    public double elasticResultParsingMs;
    public double metadataFetchingMs;
    public double resultBuildingMs;

    public bool isCacheHit;
    public double cacheResponseTimeMs;
}

[MessagePackObject(keyAsPropertyName: true)]
public class SearchCloudTypeTrace
{
    public double elasticTimeInMs { get; set; }
    public double totalResults { get; set; }
    public double metadataFetchingTimeInMs { get; set; }
}

[MessagePackObject(keyAsPropertyName: true)]
public class InternetRadioSearchResultsContainer
{
    public IList<TrackResult> tracks;
    public IDictionary<string, Dependency> deps;
    public List<string> degradedSlices;
}

[MessagePackObject(keyAsPropertyName: true)]
public class MetadataPerformerSearchApiResult
{
    /// <summary>
    /// JsonPropertyName affects only System.Text.Json, giving snake_case JSON names. MessagePack
    /// still keys these members by their C# names, such as PerformerIds.
    /// </summary>
    [JsonPropertyName("performer_ids")]
    public List<string> PerformerIds { get; set; }

    [JsonPropertyName("total_results")]
    public long TotalResults { get; set; }

    /// <summary>
    /// Typed as objects, so each entry keeps whatever shape the deserializer produces.
    /// </summary>
    [JsonPropertyName("documents")]
    public IReadOnlyCollection<object> Documents { get; set; }
}
