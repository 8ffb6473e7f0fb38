using System.Text.Json.Serialization;
using MessagePack;

namespace Zalsabex.ServiceProxies.SearchService;

[MessagePackObject(true)]
public class QueryMatchCandidatesRequest
{
    [JsonPropertyName("query")]
    public TrackMatchQuery Query { get; set; }

    [JsonPropertyName("options")]
    public TrackMatchQueryOptions Options { get; set; }
}
