using System.Text.Json.Serialization;
using MessagePack;

namespace Zalsabex.ServiceProxies.SearchService;

[MessagePackObject(true)]
public class TrackMatchQueryAlbum
{
    [JsonPropertyName("artist")]
    public string Artist { get; set; }

    [JsonPropertyName("title")]
    public string Title { get; set; }
}
