using System.Collections.Generic;
using System.Text.Json.Serialization;
using MessagePack;

namespace Zalsabex.ServiceProxies.SearchService;

[MessagePackObject(true)]
public class TrackMatchQuery
{
    [JsonPropertyName("title")]
    public string Title { get; set; }

    [JsonPropertyName("lengthMs")]
    public int? LengthMs { get; set; }

    [JsonPropertyName("artists")]
    public IList<string> Artists { get; set; }

    [JsonPropertyName("album")]
    public TrackMatchQueryAlbum Album { get; set; }

    [JsonPropertyName("trackIds")]
    public IList<string> TrackIds { get; set; }
}
