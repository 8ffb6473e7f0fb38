/*
 * Converts AccountEdit values to and from a tagged property stream for the remoting layer.
 * Serialize writes each non-null property as its numeric id followed by its value, and ends with
 * id 0. Populate reads id/value pairs until it meets 0. It routes each pair through the caller's
 * property mapping to a local id and skips any it does not know. The type exposes no remote
 * methods.
 */
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using System.IO;

public class Eldelin_Broker_Api_AccountEdit_Adapter : ITypeAdapter {

    public Eldelin_Broker_Api_AccountEdit_Adapter(IRemotingContext cx) {
        this._cx= cx;
    }
    public object Create(long oid) { return new AccountEdit(); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        AccountEdit t= (AccountEdit)obj;

        // The wire id indexes props, so incoming numbering goes through LocalId before reaching
        // cases 1 to 4; an id of 0 ends the object.
        for(int id; (id= RemotingUtils.ReadFlexInt(r,ref pos))!=0; ) {
        switch(props[id].LocalId) {
            case 1: t.FirstName= RemotingUtils.ReadString(r,ref pos); break;
            case 2: t.LastName= RemotingUtils.ReadString(r,ref pos); break;
            case 3: t.Email= RemotingUtils.ReadString(r,ref pos); break;
            case 4: t.JoinMailingList= RemotingUtils.ReadOptionalBoolean(r,ref pos); break;
            default: props[id].Skip(r,ref pos); break;
        }
        }

    }
    public void Serialize(object obj, Stream stream) {
        AccountEdit t= (AccountEdit)obj;

        if (t.FirstName != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteString(t.FirstName, stream);
        }
        if (t.LastName != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteString(t.LastName, stream);
        }
        if (t.Email != null) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteString(t.Email, stream);
        }
        // JoinMailingList is nullable, so an unset value is omitted rather than sent as false.
        if (t.JoinMailingList.HasValue) {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteOptionalBoolean(t.JoinMailingList, stream);
        }
        RemotingUtils.WriteFlexInt(0, stream);

    }

    public void Bind(object obj) {}
    public void Unbind(object obj) {}

    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result) {
        cb_result(Status.NotSupported);
    }

    private readonly IRemotingContext _cx;
}
