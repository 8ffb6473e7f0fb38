/*
 * A by-value summary of a profile's listening between FirstDay and LastDay. It holds histograms of
 * top performers, top albums and genres, plus the largest play time in minutes for performers and
 * for albums.
 */
using System;
using Base;
using MusicDb;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Api;

[ByVal]
public sealed class ProfileListeningDetails {
    public string TimeSpanType { get; set; }
    public DateTime FirstDay { get; set; }
    public DateTime LastDay { get; set; }

    public DataList<HistogramItem<PerformerLite>> TopPerformers { get; set; }
    public int MaxPerformerPlayTimeMinutes { get; set; }

    public DataList<HistogramItem<AlbumLite>> TopAlbums { get; set; }
    public int MaxAlbumPlayTimeMinutes { get; set; }

    public DataList<HistogramItem<BrowserGenre>> Genres { get; set; }
}
