/*
 * A by-value record of one listen-later entry for a profile: the media id, its state and
 * timestamp, and the album, track or performer it refers to, along with a data type string and an
 * image.
 */
using System;
using Base;
using MusicDb;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;
using System;


namespace Zalsabex.Broker.Api;

[ByVal]
public sealed class ListenLaterItem {
    public Sooid ProfileId { get; set; }
    public long MediaId { get; set; }
    public ListenLaterState State { get; set; }
    public DateTime Timestamp { get; set; }
    public AlbumLite Album { get; set; }
    public TrackLite Track { get; set; }
    public PerformerLite Performer { get; set; }
    public string DataType { get; set; }
    public Image Image { get; set; }

    /// <summary>
    /// These six getters always return null and have no setters, so only Album, Track or Performer
    /// can ever carry the entry's object.
    /// </summary>
    public WorkLite Work { get { return null; } }
    public Channel Channel { get { return null; } }
    public Tag Tag { get { return null; } }
    public Playlist Playlist { get { return null; } }
    public BrowserGenre Genre { get { return null; } }
    public string Text { get { return null; } }

    public override string ToString() {
        // Uses the first non-null of Album, Track and Performer; if all three are null, the Object
        // part of the text is empty.
        var o = (object)Album ?? (object)Track ?? Performer;
        return $"[ListenLaterItem DataType={DataType} Time={Timestamp} Object={o}]";
    }  
}
