/*
 * By-value recommendation records: a featured track with its collaborating performers, a featured
 * album tied to a past release period, a featured album from a much-played style, and a featured
 * album for a decade.
 */
using Base;
using Zalsabex.Broker.Remoting;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;

namespace Zalsabex.Broker.Api;

[ByVal]
public sealed class TrackCollaboration {
    public FeaturedTrack FeaturedTrack { get; set; }
    public DataList<PerformerLite> Performers { get; set; }
}

[ByVal]
public sealed class AlbumReleaseInThePast {
    public FeaturedAlbum FeaturedAlbum { get; set; }
    public AlbumReleaseInThePastPeriod Period { get; set; }
}

[ByVal]
public sealed class FromMuchPlayedStyle {
    public string Style { get; set; }
    public FeaturedAlbum FeaturedAlbum { get;set; }
}

[ByVal]
public sealed class FeaturedDecade {
    public int Decade { get; set; }
    public FeaturedAlbum FeaturedAlbum { get; set; }
}
