using System;
using System.IO;
using System.Collections.Generic;
using Eldelin.Broker.Api;

/// <summary>
/// Auto-generated Type adapter for remoting class Eldelin.Broker.Api.MetadataSearchResult
/// </summary>
public class Eldelin_Broker_Api_MetadataSearchResult_Adapter : Eldelin.Broker.Remoting.ITypeAdapter {
    private readonly Eldelin.Broker.Remoting.IRemotingContext _cx;

    /// <summary>
    /// Initialize with context
    /// </summary>
    public Eldelin_Broker_Api_MetadataSearchResult_Adapter(Eldelin.Broker.Remoting.IRemotingContext cx) {
        _cx = cx;
    }
    
    /// <summary>
    /// Factory method called for each incoming object of this type
    /// </summary>
    public object Create(long oid) {
        return new Eldelin.Broker.Api.MetadataSearchResult();
    }
    
    /// <summary>
    /// Deserialize incoming data into an object instance
    /// </summary>
    public void Populate(Eldelin.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        Eldelin.Broker.Api.MetadataSearchResult hobj = (Eldelin.Broker.Api.MetadataSearchResult)obj;
        int key;
        // Reads tagged fields until the zero tag.
        while ((key = Eldelin.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            Eldelin.Broker.Remoting.PropertyMapping p = props[key];
            switch (p.LocalId) {
                case 1:
                    // Discards the length prefix; the integer after it is the album count.
                    Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    int __l1 = Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    // A count of zero gives an empty list, which is different from the field being
                    // absent.
                    hobj.Albums = new List<Eldelin.Broker.Api.AlbumLite>(__l1);
                    for (int i=0; i<__l1; i++) {
                        Eldelin.Broker.Api.AlbumLite _elem = (Eldelin.Broker.Api.AlbumLite)_cx.GetObject(r, ref pos);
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
        Eldelin.Broker.Api.MetadataSearchResult hobj = (Eldelin.Broker.Api.MetadataSearchResult)obj;
        // A null list is left out entirely, while an empty list is written with a count of zero.
        if (hobj.Albums!=null) {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            // The prefix reserved here is filled in by EndLengthPrefix once the count and the
            // albums have been written.
            int _l1 = Eldelin.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
            Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(hobj.Albums.Count, stream);
            foreach (Eldelin.Broker.Api.AlbumLite _elem in hobj.Albums) {
                 _cx.PutObject(_elem, stream, false);
            }
            Eldelin.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, _l1);
        }
        // The terminator ends the record.
        Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);    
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
