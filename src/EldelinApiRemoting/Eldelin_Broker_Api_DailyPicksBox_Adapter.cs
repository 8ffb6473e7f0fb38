using System;
using System.IO;
using Zalsabex.Broker.Api;

/// <summary>
/// Auto-generated Type adapter for remoting class Eldelin.Broker.Api.DailyPicksBox
/// </summary>
public class Eldelin_Broker_Api_DailyPicksBox_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    /// <summary>
    /// Initialize with context
    /// </summary>
    public Eldelin_Broker_Api_DailyPicksBox_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
        _cx = cx;
    }
    
    /// <summary>
    /// Factory method called for each incoming object of this type
    /// </summary>
    public object Create(long oid) {
        return new Zalsabex.Broker.Api.DailyPicksBox();
    }
    
    /// <summary>
    /// Deserialize incoming data into an object instance
    /// </summary>
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        Zalsabex.Broker.Api.DailyPicksBox hobj = (Zalsabex.Broker.Api.DailyPicksBox)obj;
        int key;
        // Loops until the zero tag; each key must index props, and dispatch uses the mapped
        // LocalId.
        while ((key = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            Zalsabex.Broker.Remoting.PropertyMapping p = props[key];
            switch (p.LocalId) {
                case 1:
                    hobj.ObjectId = Zalsabex.Broker.Remoting.RemotingUtils.ReadSooid(r, ref pos);
                    break;
                case 2:
                    hobj.OneBoxType = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    break;
                case 3:
                    hobj.Reason = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    break;
                case 4:
                    hobj.ItemType = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    break;
                case 5:
                    // The lists come back through the context, so the cast assumes the sender
                    // wrote a DataList of the matching element type.
                    hobj.Albums = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite>)_cx.GetObject(r, ref pos);
                    break;
                case 6:
                    hobj.Performers = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PerformerLite>)_cx.GetObject(r, ref pos);
                    break;
                case 7:
                    hobj.Tracks = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.TrackLite>)_cx.GetObject(r, ref pos);
                    break;
                case 8:
                    hobj.SeedAlbum = (Zalsabex.Broker.Api.AlbumLite)_cx.GetObject(r, ref pos);
                    break;
                case 9:
                    hobj.SeedPerformer = (Zalsabex.Broker.Api.PerformerLite)_cx.GetObject(r, ref pos);
                    break;
                default:
                    // Unknown fields are skipped so that pos stays aligned with the rest of the
                    // record.
                    p.Skip(r, ref pos);
                    break;
            }
        }
    }
    
    /// <summary>
    /// Serialize an object to byte array
    /// </summary>
    public void Serialize(object obj, Stream stream) {
        Zalsabex.Broker.Api.DailyPicksBox hobj = (Zalsabex.Broker.Api.DailyPicksBox)obj;
        // Tags 1 to 9 here must match the LocalIds that Populate handles; a field left at null or
        // default is not written and is not reset on read.
        if (hobj.ObjectId!=default(System.Sooid)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(hobj.ObjectId, stream);
        }
        if (hobj.OneBoxType!=null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(hobj.OneBoxType, stream);
        }
        if (hobj.Reason!=null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(hobj.Reason, stream);
        }
        if (hobj.ItemType!=null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(hobj.ItemType, stream);
        }
        if (hobj.Albums!=null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
            // The lists are written as whole objects through the context rather than element by
            // element, unlike the List fields in other adapters.
            _cx.PutObject(hobj.Albums, stream, false);
        }
        if (hobj.Performers!=null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream);
            _cx.PutObject(hobj.Performers, stream, false);
        }
        if (hobj.Tracks!=null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(7, stream);
            _cx.PutObject(hobj.Tracks, stream, false);
        }
        if (hobj.SeedAlbum!=null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(8, stream);
            _cx.PutObject(hobj.SeedAlbum, stream, false);
        }
        if (hobj.SeedPerformer!=null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(9, stream);
            _cx.PutObject(hobj.SeedPerformer, stream, false);
        }
        // The closing zero tag is what stops the read loop in Populate.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);    
    }
    
    // The following features are not supported on this platform
    public void Bind(object obj) { }
    public void Unbind(object obj) { }
    
    public void Call(object obj, int methodid, byte[] args, ref int pos,
                     Base.ResultCallback<byte[]> cb_result) {
        // Invoking methods on this record is not supported, so every call reports NotSupported.
        cb_result(Base.Status.NotSupported);
    }
    
}
