using System;
using System.IO;
using System.Collections.Generic;
using Zalsabex.Broker.Api;

/// <summary>
/// Auto-generated Type adapter for remoting class Eldelin.Broker.Api.MetadataSearchResult
/// </summary>
public class Eldelin_Broker_Api_MetadataSearchResult_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    /// <summary>
    /// Initialize with context
    /// </summary>
    public Eldelin_Broker_Api_MetadataSearchResult_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
        _cx = cx;
    }
    
    /// <summary>
    /// Factory method called for each incoming object of this type
    /// </summary>
    public object Create(long oid) {
        return new Zalsabex.Broker.Api.MetadataSearchResult();
    }
    
    /// <summary>
    /// Deserialize incoming data into an object instance
    /// </summary>
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        Zalsabex.Broker.Api.MetadataSearchResult hobj = (Zalsabex.Broker.Api.MetadataSearchResult)obj;
        int key;
        // Reads tagged fields until the zero tag.
        while ((key = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            Zalsabex.Broker.Remoting.PropertyMapping p = props[key];
            switch (p.LocalId) {
                case 1:
                    // Discards the length prefix; the integer after it is the album count.
                    Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    int __l1 = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    // A count of zero gives an empty list, which is different from the field being
                    // absent.
                    hobj.Albums = new List<Zalsabex.Broker.Api.AlbumLite>(Math.Max(0, Math.Min(__l1, r.Length - pos)));
                    for (int i=0; i<__l1; i++) {
                        Zalsabex.Broker.Api.AlbumLite _elem = (Zalsabex.Broker.Api.AlbumLite)_cx.GetObject(r, ref pos);
                        hobj.Albums.Add(_elem);
                    }
                    break;
                default:
                    // Unknown fields are skipped so that pos stays aligned.
                    p.Skip(r, ref pos);
                    break;
            }
        }
    }
    
    /// <summary>
    /// Serialize an object to byte array
    /// </summary>
    public void Serialize(object obj, Stream stream) {
        Zalsabex.Broker.Api.MetadataSearchResult hobj = (Zalsabex.Broker.Api.MetadataSearchResult)obj;
        // A null list is left out entirely, while an empty list is written with a count of zero.
        if (hobj.Albums!=null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            // The prefix reserved here is filled in by EndLengthPrefix once the count and the
            // albums have been written.
            int _l1 = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(hobj.Albums.Count, stream);
            foreach (Zalsabex.Broker.Api.AlbumLite _elem in hobj.Albums) {
                 _cx.PutObject(_elem, stream, false);
            }
            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, _l1);
        }
        // The terminator ends the record.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);    
    }
    
    // The following features are not supported on this platform
    public void Bind(object obj) { }
    public void Unbind(object obj) { }
    
    public void Call(object obj, int methodid, byte[] args, ref int pos,
                     Base.ResultCallback<byte[]> cb_result) {
        // Remote calls always report NotSupported.
        cb_result(Base.Status.NotSupported);
    }
    
}
