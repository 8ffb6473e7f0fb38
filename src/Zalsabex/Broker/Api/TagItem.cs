/*
 * Tag entry holding its added timestamp and one property per item type it can reference, from
 * album through nested tag.
 */
using Zalsabex.Broker.Remoting;
using Base;
using System;

namespace Zalsabex.Broker.Api
{
    [ByRef]
    public interface TagItem
    {
        DateTime AddedTimestamp { get; }
        AlbumLite Album { get; }
        TrackLite Track { get; }
        PerformerLite Performer { get; }
        PerformerLite Composer { get; }
        WorkLite Work { get; }
        Playlist Playlist { get; }
        BrowserGenre Genre { get; }
        Tag Tag { get; }
    }
}
