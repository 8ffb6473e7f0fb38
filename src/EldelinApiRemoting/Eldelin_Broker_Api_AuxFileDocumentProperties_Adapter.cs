using System;
using System.IO;
using Zalsabex.Broker.Api;

/// <summary>
/// Auto-generated Type adapter for remoting class Eldelin.Broker.Api.AuxFileDocumentProperties
/// </summary>
public class Eldelin_Broker_Api_AuxFileDocumentProperties_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    /// <summary>
    /// Initialize with context
    /// </summary>
    public Eldelin_Broker_Api_AuxFileDocumentProperties_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
        _cx = cx;
    }
    
    /// <summary>
    /// Factory method called for each incoming object of this type
    /// </summary>
    public object Create(long oid) {
        return new Zalsabex.Broker.Api.AuxFileDocumentProperties();
    }
    
    /// <summary>
    /// Deserialize incoming data into an object instance
    /// </summary>
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        Zalsabex.Broker.Api.AuxFileDocumentProperties hobj = (Zalsabex.Broker.Api.AuxFileDocumentProperties)obj;
        int key;
        // Reads tagged fields until a zero tag; each tag is mapped to a LocalId through props.
        while ((key = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            Zalsabex.Broker.Remoting.PropertyMapping p = props[key];
            switch (p.LocalId) {
                case 1:
                    // The format travels as its plain integer value, so the enum numbering must
                    // match on both sides.
                    hobj.Format = (Zalsabex.Broker.Api.DocumentFormat)Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    break;
                default:
                    // An unknown field is skipped, which keeps pos aligned.
                    p.Skip(r, ref pos);
                    break;
            }
        }
    }
    
    /// <summary>
    /// Serialize an object to byte array
    /// </summary>
    public void Serialize(object obj, Stream stream) {
        Zalsabex.Broker.Api.AuxFileDocumentProperties hobj = (Zalsabex.Broker.Api.AuxFileDocumentProperties)obj;
        // A format equal to 0 is not sent, so a reader cannot tell it apart from a missing field.
        if (hobj.Format!=0) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)hobj.Format, stream);
        }
        // The zero tag marks the end of the record.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);    
    }
    
    // The following features are not supported on this platform
    public void Bind(object obj) { }
    public void Unbind(object obj) { }
    
    public void Call(object obj, int methodid, byte[] args, ref int pos,
                     Base.ResultCallback<byte[]> cb_result) {
        cb_result(Base.Status.NotSupported);
    }
    
}
