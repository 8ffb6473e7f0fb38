using System.Collections.Generic;
using System.Text.Json.Serialization;
using MessagePack;

namespace Zalsabex.ServiceProxies.SearchService;

[MessagePackObject(true)]
public class TrackMatchCandidateContainer
{
    [JsonPropertyName("candidates")]
    public IList<ServiceProxies.MetadataService2.TrackMatchCandidate> Candidates { get; set; }

    [JsonPropertyName("debug")]
    public Dictionary<string, string> Debug { get; set; }
}
