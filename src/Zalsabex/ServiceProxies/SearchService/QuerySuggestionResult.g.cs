using System.Collections.Generic;
using System.Text.Json.Serialization;
using MessagePack;

namespace Zalsabex.ServiceProxies.SearchService;

[MessagePackObject(true)]
public sealed class QuerySuggestionResult
{
    [JsonPropertyName("querySuggestions")]
    public List<QuerySuggestion> QuerySuggestions { get; set; }
}
