using System;
using System.IO;
using Zalsabex.Broker.Api;

/// <summary>
/// Auto-generated Type adapter for remoting class Eldelin.Broker.Api.OneBox_Stub
/// </summary>
public class Eldelin_Broker_Api_OneBox_Stub_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    /// <summary>
    /// Initialize with context
    /// </summary>
    public Eldelin_Broker_Api_OneBox_Stub_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
        _cx = cx;
    }
    
    /// <summary>
    /// Factory method called for each incoming object of this type
    /// </summary>
    public object Create(long oid) {
        return new Zalsabex.Broker.Api.OneBox_Stub();
    }
    
    /// <summary>
    /// Deserialize incoming data into an object instance
    /// </summary>
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        Zalsabex.Broker.Api.OneBox_Stub hobj = (Zalsabex.Broker.Api.OneBox_Stub)obj;
        int key;
        // Reads tagged fields until a zero tag, which Serialize always writes last; the tag
        // indexes props, so it must be a valid index there.
        while ((key = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            // Dispatch is on LocalId from the mapping, not on the raw tag, so the two numberings
            // can differ.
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
                    hobj.Album = (Zalsabex.Broker.Api.AlbumLite)_cx.GetObject(r, ref pos);
                    break;
                case 6:
                    hobj.Performer = (Zalsabex.Broker.Api.PerformerLite)_cx.GetObject(r, ref pos);
                    break;
                case 7:
                    hobj.OneBox = _cx.GetObject(r, ref pos);
                    break;
                default:
                    // Fields with no known LocalId are skipped through their mapping, so extra
                    // fields from the other side leave pos in step.
                    p.Skip(r, ref pos);
                    break;
            }
        }
    }
    
    /// <summary>
    /// Serialize an object to byte array
    /// </summary>
    public void Serialize(object obj, Stream stream) {
        Zalsabex.Broker.Api.OneBox_Stub hobj = (Zalsabex.Broker.Api.OneBox_Stub)obj;
        // Fields holding their default value are left out entirely, and Populate then leaves that
        // property untouched.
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
        if (hobj.Album!=null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
            // Nested records go through the context so that their own adapters write them.
            _cx.PutObject(hobj.Album, stream, false);
        }
        if (hobj.Performer!=null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream);
            _cx.PutObject(hobj.Performer, stream, false);
        }
        if (hobj.OneBox!=null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(7, stream);
            _cx.PutObject(hobj.OneBox, stream, false);
        }
        // The zero tag ends the record; without it Populate would read past this object.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);    
    }
    
    // The following features are not supported on this platform
    public void Bind(object obj) { }
    public void Unbind(object obj) { }
    
    public void Call(object obj, int methodid, byte[] args, ref int pos,
                     Base.ResultCallback<byte[]> cb_result) {
        // Remote calls always fail with NotSupported.
        cb_result(Base.Status.NotSupported);
    }
    
}
