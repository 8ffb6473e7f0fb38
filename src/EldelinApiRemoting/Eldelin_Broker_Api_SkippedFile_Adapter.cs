using System;
using System.IO;
using Zalsabex.Broker.Api;

/// <summary>
/// Auto-generated Type adapter for remoting class Eldelin.Broker.Api.SkippedFile
/// </summary>
public class Eldelin_Broker_Api_SkippedFile_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    /// <summary>
    /// Initialize with context
    /// </summary>
    public Eldelin_Broker_Api_SkippedFile_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
        _cx = cx;
    }
    
    /// <summary>
    /// Factory method called for each incoming object of this type
    /// </summary>
    public object Create(long oid) {
        return new Zalsabex.Broker.Api.SkippedFile();
    }
    
    /// <summary>
    /// Deserialize incoming data into an object instance
    /// </summary>
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        Zalsabex.Broker.Api.SkippedFile hobj = (Zalsabex.Broker.Api.SkippedFile)obj;
        int key;
        // A zero tag ends the record; every other tag is resolved through props to a LocalId.
        while ((key = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            Zalsabex.Broker.Remoting.PropertyMapping p = props[key];
            switch (p.LocalId) {
                case 1:
                    hobj.ContentLocation = (Zalsabex.Broker.Api.ContentLocation)_cx.GetObject(r, ref pos);
                    break;
                case 2:
                    hobj.Reason = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    break;
                case 3:
                    // The optional readers pair with the optional writers used in Serialize.
                    hobj.FileSize = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalLong(r, ref pos);
                    break;
                case 4:
                    hobj.CreationTime = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalDateTime(r, ref pos);
                    break;
                case 5:
                    hobj.ModificationTime = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalDateTime(r, ref pos);
                    break;
                default:
                    // Unrecognised fields are passed over using their mapping.
                    p.Skip(r, ref pos);
                    break;
            }
        }
    }
    
    /// <summary>
    /// Serialize an object to byte array
    /// </summary>
    public void Serialize(object obj, Stream stream) {
        Zalsabex.Broker.Api.SkippedFile hobj = (Zalsabex.Broker.Api.SkippedFile)obj;
        if (hobj.ContentLocation!=null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(hobj.ContentLocation, stream, false);
        }
        if (hobj.Reason!=null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(hobj.Reason, stream);
        }
        // Only fields that have a value are written, so a null size or time is sent by leaving it
        // out.
        if (hobj.FileSize.HasValue) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalLong(hobj.FileSize, stream);
        }
        if (hobj.CreationTime.HasValue) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalDateTime(hobj.CreationTime, stream);
        }
        if (hobj.ModificationTime.HasValue) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalDateTime(hobj.ModificationTime, stream);
        }
        // The terminator must come after every field.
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
