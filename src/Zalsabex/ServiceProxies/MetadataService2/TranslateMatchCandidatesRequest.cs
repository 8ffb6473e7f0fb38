/*
 * A request that lists track IDs along with match options that may be null, each serialized under
 * its field name.
 */
namespace Zalsabex.ServiceProxies.MetadataService2;

using System.Collections.Generic;
using MessagePack;

[MessagePackObject(true)]
public class TranslateMatchCandidatesRequest
{
  public IList< string > trackIds;
  public TrackMatchQueryOptions? options;
}
