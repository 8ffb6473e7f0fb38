/*
 * Converts ProfileCreate values to and from the remoting property stream. Serialize emits each
 * non-null property as its local id and value, strings and the image byte array alike, and
 * terminates with id 0. Populate consumes id/value pairs until 0 and maps each wire id through
 * props to a local id. It hands unknown ids to that mapping's Skip so the read position stays
 * aligned. Remote calls are answered with NotSupported.
 */
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using System.IO;

public class Eldelin_Broker_Api_ProfileCreate_Adapter : ITypeAdapter {

    public Eldelin_Broker_Api_ProfileCreate_Adapter(IRemotingContext cx) {
        this._cx= cx;
    }
    public object Create(long oid) { return new ProfileCreate(); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        ProfileCreate t= (ProfileCreate)obj;

        // Ids here index props, so they follow the sender's numbering; LocalId translates them to
        // the cases 1 to 6 below.
        for(int id; (id= RemotingUtils.ReadFlexInt(r,ref pos))!=0; ) {
        switch(props[id].LocalId) {
            case 1: t.Name= RemotingUtils.ReadString(r,ref pos); break;
            case 2: t.BirthDate= RemotingUtils.ReadString(r,ref pos); break;
            case 3: t.Image= RemotingUtils.ReadByteArray(r,ref pos); break;
            case 4: t.ScrobblerToken= RemotingUtils.ReadString(r,ref pos); break;
            case 5: t.FacebookAuth= RemotingUtils.ReadString(r,ref pos); break;
            case 6: t.TwitterAuth= RemotingUtils.ReadString(r,ref pos); break;
            default: props[id].Skip(r,ref pos); break;
        }
        }

    }
    public void Serialize(object obj, Stream stream) {
        ProfileCreate t= (ProfileCreate)obj;

        if (t.Name != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteString(t.Name, stream);
        }
        if (t.BirthDate != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteString(t.BirthDate, stream);
        }
        // Image is a raw byte array; a null image is omitted, while an empty array is still
        // written.
        if (t.Image != null) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteByteArray(t.Image, stream);
        }
        if (t.ScrobblerToken != null) {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteString(t.ScrobblerToken, stream);
        }
        if (t.FacebookAuth != null) {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteString(t.FacebookAuth, stream);
        }
        if (t.TwitterAuth != null) {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteString(t.TwitterAuth, stream);
        }
        RemotingUtils.WriteFlexInt(0, stream);

    }

    public void Bind(object obj) {}
    public void Unbind(object obj) {}

    /// <summary>
    /// Any method id yields Status.NotSupported, and neither args nor pos is read.
    /// </summary>
    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result) {
        cb_result(Status.NotSupported);
    }

    private readonly IRemotingContext _cx;
}
