using System;
using System.IO;
using Eldelin.Broker.Api;

/// <summary>
/// Auto-generated Type adapter for remoting class Eldelin.Broker.Api.AuxFileImageProperties
/// </summary>
public class Eldelin_Broker_Api_AuxFileImageProperties_Adapter : Eldelin.Broker.Remoting.ITypeAdapter {
    private readonly Eldelin.Broker.Remoting.IRemotingContext _cx;

    /// <summary>
    /// Initialize with context
    /// </summary>
    public Eldelin_Broker_Api_AuxFileImageProperties_Adapter(Eldelin.Broker.Remoting.IRemotingContext cx) {
        _cx = cx;
    }
    
    /// <summary>
    /// Factory method called for each incoming object of this type
    /// </summary>
    public object Create(long oid) {
        return new Eldelin.Broker.Api.AuxFileImageProperties();
    }
    
    /// <summary>
    /// Deserialize incoming data into an object instance
    /// </summary>
    public void Populate(Eldelin.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        Eldelin.Broker.Api.AuxFileImageProperties hobj = (Eldelin.Broker.Api.AuxFileImageProperties)obj;
        int key;
        // Loops until the zero tag; dispatch uses the mapped LocalId.
        while ((key = Eldelin.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            Eldelin.Broker.Remoting.PropertyMapping p = props[key];
            switch (p.LocalId) {
                case 1:
                    // The enum is carried as its integer value.
                    hobj.Format = (Eldelin.Broker.Api.ImageFormat)Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 2:
                    hobj.Width = Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 3:
                    hobj.Height = Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 4:
                    hobj.Bpp = Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 5:
                    hobj.Type = Eldelin.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    break;
                default:
                    p.Skip(r, ref pos);
                    break;
            }
        }
    }
    
    /// <summary>
    /// Serialize an object to byte array
    /// </summary>
    public void Serialize(object obj, Stream stream) {
        Eldelin.Broker.Api.AuxFileImageProperties hobj = (Eldelin.Broker.Api.AuxFileImageProperties)obj;
        if (hobj.Format!=0) {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            Eldelin.Broker.Remoting.RemotingUtils.WriteInteger((int)hobj.Format, stream);
        }
        // A zero Width, Height or Bpp is left out, and on read the property keeps whatever the
        // object already held.
        if (hobj.Width!=0) {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(hobj.Width, stream);
        }
        if (hobj.Height!=0) {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
            Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(hobj.Height, stream);
        }
        if (hobj.Bpp!=0) {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
            Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(hobj.Bpp, stream);
        }
        if (hobj.Type!=null) {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
            Eldelin.Broker.Remoting.RemotingUtils.WriteString(hobj.Type, stream);
        }
        // The terminator closes the record.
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
