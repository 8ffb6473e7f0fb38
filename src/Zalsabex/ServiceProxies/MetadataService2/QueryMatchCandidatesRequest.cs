/*
 * A request that pairs a track match query with options that may be null, each keyed by its field
 * name.
 */
namespace Zalsabex.ServiceProxies.MetadataService2;

using MessagePack;

[MessagePackObject(true)]
public class QueryMatchCandidatesRequest
{
  public TrackMatchQuery query;
  public TrackMatchQueryOptions? options;
}
