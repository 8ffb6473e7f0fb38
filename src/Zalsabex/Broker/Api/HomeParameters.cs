/*
 * Two by-value parameter types for discover and home data requests, each naming a profile and
 * capping the result size with MaxCount.
 */
using Base;
using MusicDb;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api;

[ByVal]
public sealed class GetDiscoverDataParameters {
    public Sooid ProfileId { get; set; }
    public int BirthYear { get; set; }
    public int MaxCount { get; set; }
}

[ByVal]
public sealed class GetHomeDataParameters {
    public Sooid ProfileId { get; set; }
    public int MaxCount { get; set; }
}
