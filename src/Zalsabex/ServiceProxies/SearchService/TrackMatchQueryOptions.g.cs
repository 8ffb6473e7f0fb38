using System.Text.Json.Serialization;
using MessagePack;

namespace Zalsabex.ServiceProxies.SearchService;

[MessagePackObject(true)]
public class TrackMatchQueryOptions
{
    [JsonPropertyName("lengthMsTolerance")]
    public int? LengthMsTolerance { get; set; }

    [JsonPropertyName("offset")]
    public int? Offset { get; set; }

    [JsonPropertyName("count")]
    public int? Count { get; set; }

    [JsonPropertyName("fuzzy")]
    public bool? IsFuzzy { get; set; }
}
