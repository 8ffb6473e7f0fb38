using System.Text.Json.Serialization;
using MessagePack;

namespace Zalsabex.ServiceProxies.SearchService;

[MessagePackObject(true)]
public sealed class QuerySuggestion
{
    [JsonPropertyName("query")]
    public string Query { get; set; }
}
