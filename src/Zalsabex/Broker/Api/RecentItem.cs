/*
 * A by-value record of one recent activity for a profile. It holds a recent id, type strings, a
 * time, a count, and whichever album, track, performer, work, channel, tag, playlist, genre or
 * text the activity concerns.
 */
using System;
using Base;
using MusicDb;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;
using System;

namespace Zalsabex.Broker.Api;

[ByVal]
public sealed class RecentItem {
    public Sooid ProfileId { get; set; }
    public long RecentId { get; set; }
    public string DataType { get; set; }
    public string Type { get; set; }
    public DateTime Time { get; set; }
    public int Count { get; set; }
    public AlbumLite Album { get; set; }
    public TrackLite Track { get; set; }
    public PerformerLite Performer { get; set; }
    public WorkLite Work { get; set; }
    public Channel Channel { get; set; }
    public Tag Tag { get; set; }
    public Playlist Playlist { get; set; }
    public BrowserGenre Genre { get; set; }
    public string Text { get; set; }

    public override string ToString() {
        // The summary object is the first non-null of Album, Track, Performer, Work and Channel,
        // then Text; Tag, Playlist and Genre are never consulted.
        var o = (object)Album ?? (object)Track ?? (object)Performer ?? (object)Work ?? (object)Channel ?? Text;
        return $"[Recent DataType={DataType} Type={Type} Time={Time} Object={o} Count={Count}]";
    }  

    public string ZalsabexMobileRecentId { get; set; }
}
