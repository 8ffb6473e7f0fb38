/*
 * Plain data holders for metadata search output: each hit pairs a value with its score, and a
 * result set groups hits by kind (albums, tracks, performers, composers, works) alongside a search
 * trace.
 */
using System.Collections.Generic;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Metadata;

public class MetadataSearchResult<T>
{
    public MetadataSearchResult(T value,  double score)
    {
        Score = score;
        Value = value;
    }

    public double Score { get; set; }
    public T Value { get; set; }
}

public class MetadataSearchResults
{
    public IList<MetadataSearchResult<AlbumLite>> Albums { get; set; }
    public IList<MetadataSearchResult<TrackLite>> Tracks { get; set; }
    public IList<MetadataSearchResult<PerformerLite>> Performers { get; set; }
    /// <summary>
    /// Composers reuse the performer lite type, so they are told apart only by which list holds
    /// them.
    /// </summary>
    public IList<MetadataSearchResult<PerformerLite>> Composers { get; set; }
    public IList<MetadataSearchResult<WorkLite>> Works { get; set; }
    public SearchCloudTrace Trace { get; set; }
}

internal class PerformerRelationship
{
    public PerformerLite Performer { get; set; }
    public string RelationshipType { get; set; }
}
