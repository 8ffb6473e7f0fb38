/*
 * Converts ProfileEdit values to and from the remoting property stream, using an id/value layout
 * ended by id 0. Besides optional strings and an image, the type carries two plain booleans,
 * RemoveImage and RemoveBirthDate, which are written only when true. Populate walks the incoming
 * pairs, maps each wire id to a local id through props and skips unrecognised ones.
 */
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using System.IO;

public class Eldelin_Broker_Api_ProfileEdit_Adapter : ITypeAdapter {

    public Eldelin_Broker_Api_ProfileEdit_Adapter(IRemotingContext cx) {
        this._cx= cx;
    }
    public object Create(long oid) { return new ProfileEdit(); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        ProfileEdit t= (ProfileEdit)obj;

        for(int id; (id= RemotingUtils.ReadFlexInt(r,ref pos))!=0; ) {
        switch(props[id].LocalId) {
            case 1: t.Name= RemotingUtils.ReadString(r,ref pos); break;
            // RemoveImage and RemoveBirthDate are non-nullable, so when they are absent the object
            // keeps its current value; only a value that is sent changes them.
            case 2: t.RemoveImage= RemotingUtils.ReadBoolean(r,ref pos); break;
            case 3: t.Image= RemotingUtils.ReadByteArray(r,ref pos); break;
            case 4: t.RemoveBirthDate= RemotingUtils.ReadBoolean(r,ref pos); break;
            case 5: t.BirthDate= RemotingUtils.ReadString(r,ref pos); break;
            case 6: t.ScrobblerToken= RemotingUtils.ReadString(r,ref pos); break;
            case 7: t.FacebookAuth= RemotingUtils.ReadString(r,ref pos); break;
            case 8: t.TwitterAuth= RemotingUtils.ReadString(r,ref pos); break;
            default: props[id].Skip(r,ref pos); break;
        }
        }

    }
    public void Serialize(object obj, Stream stream) {
        ProfileEdit t= (ProfileEdit)obj;

        if (t.Name != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteString(t.Name, stream);
        }
        // False is never written, so a reader cannot tell false from unset; for example,
        // RemoveImage false with Image null produces no entries for ids 2 and 3.
        if (t.RemoveImage) {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteBoolean(t.RemoveImage, stream);
        }
        if (t.Image != null) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteByteArray(t.Image, stream);
        }
        if (t.RemoveBirthDate) {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteBoolean(t.RemoveBirthDate, stream);
        }
        if (t.BirthDate != null) {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteString(t.BirthDate, stream);
        }
        if (t.ScrobblerToken != null) {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteString(t.ScrobblerToken, stream);
        }
        if (t.FacebookAuth != null) {
            RemotingUtils.WriteFlexInt(7, stream);
            RemotingUtils.WriteString(t.FacebookAuth, stream);
        }
        if (t.TwitterAuth != null) {
            RemotingUtils.WriteFlexInt(8, stream);
            RemotingUtils.WriteString(t.TwitterAuth, stream);
        }
        // The terminating 0 is required because Populate stops only on id 0, and without it would
        // read past this object's data.
        RemotingUtils.WriteFlexInt(0, stream);

    }

    public void Bind(object obj) {}
    public void Unbind(object obj) {}

    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result) {
        cb_result(Status.NotSupported);
    }

    private readonly IRemotingContext _cx;
}
