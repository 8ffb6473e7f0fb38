using System;
using System.IO;
using Eldelin.Broker.Api;

/// <summary>
/// Auto-generated Type adapter for remoting class Eldelin.Broker.Api.SkippedFile
/// </summary>
public class Eldelin_Broker_Api_SkippedFile_Adapter : Eldelin.Broker.Remoting.ITypeAdapter {
    private readonly Eldelin.Broker.Remoting.IRemotingContext _cx;

    /// <summary>
    /// Initialize with context
    /// </summary>
    public Eldelin_Broker_Api_SkippedFile_Adapter(Eldelin.Broker.Remoting.IRemotingContext cx) {
        _cx = cx;
    }
    
    /// <summary>
    /// Factory method called for each incoming object of this type
    /// </summary>
    public object Create(long oid) {
        return new Eldelin.Broker.Api.SkippedFile();
    }
    
    /// <summary>
    /// Deserialize incoming data into an object instance
    /// </summary>
    public void Populate(Eldelin.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        Eldelin.Broker.Api.SkippedFile hobj = (Eldelin.Broker.Api.SkippedFile)obj;
        int key;
        // A zero tag ends the record; every other tag is resolved through props to a LocalId.
        while ((key = Eldelin.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            Eldelin.Broker.Remoting.PropertyMapping p = props[key];
            switch (p.LocalId) {
                case 1:
                    hobj.ContentLocation = (Eldelin.Broker.Api.ContentLocation)_cx.GetObject(r, ref pos);
                    break;
                case 2:
                    hobj.Reason = Eldelin.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    break;
                case 3:
                    // The optional readers pair with the optional writers used in Serialize.
                    hobj.FileSize = Eldelin.Broker.Remoting.RemotingUtils.ReadOptionalLong(r, ref pos);
                    break;
                case 4:
                    hobj.CreationTime = Eldelin.Broker.Remoting.RemotingUtils.ReadOptionalDateTime(r, ref pos);
                    break;
                case 5:
                    hobj.ModificationTime = Eldelin.Broker.Remoting.RemotingUtils.ReadOptionalDateTime(r, ref pos);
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
        Eldelin.Broker.Api.SkippedFile hobj = (Eldelin.Broker.Api.SkippedFile)obj;
        if (hobj.ContentLocation!=null) {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(hobj.ContentLocation, stream, false);
        }
        if (hobj.Reason!=null) {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            Eldelin.Broker.Remoting.RemotingUtils.WriteString(hobj.Reason, stream);
        }
        // Only fields that have a value are written, so a null size or time is sent by leaving it
        // out.
        if (hobj.FileSize.HasValue) {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
            Eldelin.Broker.Remoting.RemotingUtils.WriteOptionalLong(hobj.FileSize, stream);
        }
        if (hobj.CreationTime.HasValue) {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
            Eldelin.Broker.Remoting.RemotingUtils.WriteOptionalDateTime(hobj.CreationTime, stream);
        }
        if (hobj.ModificationTime.HasValue) {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
            Eldelin.Broker.Remoting.RemotingUtils.WriteOptionalDateTime(hobj.ModificationTime, stream);
        }
        // The terminator must come after every field.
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
