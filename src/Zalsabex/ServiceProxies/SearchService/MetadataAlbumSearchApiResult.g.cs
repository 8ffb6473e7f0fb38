using System.Collections.Generic;
using System.Text.Json.Serialization;
using MessagePack;

namespace Zalsabex.ServiceProxies.SearchService;

[MessagePackObject(true)]
public class MetadataAlbumSearchApiResult
{
    [JsonPropertyName("album_ids")]
    public List<string> AlbumIds { get; set; }

    [JsonPropertyName("total_results")]
    public long TotalResults { get; set; }

    [JsonPropertyName("documents")]
    public IReadOnlyCollection<object> Documents { get; set; }
}
