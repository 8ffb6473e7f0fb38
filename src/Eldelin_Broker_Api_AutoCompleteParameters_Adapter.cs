/*
 * Maps an AutoCompleteParameters object to and from a tagged binary record. Serialize writes each
 * field that differs from its default as a flex-int tag followed by the value, and ends with tag
 * 0. Populate reads tags until 0 and routes each one through the property table into a field.
 * Remote method calls are not supported.
 */
using System.IO;

using Base;
using Zalsabex.Broker.Remoting;

// Eldelin.Broker.Api.AutoCompleteParameters
// Eldelin.Broker.Api.AutoCompleteParameters

public class Eldelin_Broker_Api_AutoCompleteParameters_Adapter : ITypeAdapter {
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_AutoCompleteParameters_Adapter(IRemotingContext cx) {
        _cx = cx;
    }

    public object Create(long oid) {
        return new Eldelin.Broker.Api.AutoCompleteParameters();
    }

    /// <summary>
    /// Each tag indexes props, and the mapping's LocalId picks the field. Unknown ids are passed
    /// over with p.Skip, so later fields still parse. A field that is missing from the record keeps
    /// the value it already had on obj.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        Eldelin.Broker.Api.AutoCompleteParameters v = (Eldelin.Broker.Api.AutoCompleteParameters)obj;
        int key;
        while ((key = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            PropertyMapping p = props[key];
            switch (p.LocalId) {
            case 1:
                v.ProfileId = RemotingUtils.ReadSooid(r, ref pos);
                break;
            case 2:
                v.Terms = RemotingUtils.ReadString(r, ref pos);
                break;
            case 3:
                v.MaxCount = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 4:
                v.IncludeHidden = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            default:
                p.Skip(r, ref pos);
                break;
            }
        }
    }

    public void Serialize(object obj, System.IO.Stream stream) {
        Eldelin.Broker.Api.AutoCompleteParameters x = (Eldelin.Broker.Api.AutoCompleteParameters)obj;
        if (x.ProfileId != default(Sooid)) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteSooid(x.ProfileId, stream);
        }
        if (x.Terms != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteString(x.Terms, stream);
        }
        // A zero MaxCount or a false IncludeHidden is never written, so a reader cannot tell it
        // apart from an absent field. For a freshly created object, the whole record is just the
        // single terminator 0.
        if (x.MaxCount != 0) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteInteger(x.MaxCount, stream);
        }
        if (x.IncludeHidden) {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteBoolean(x.IncludeHidden, stream);
        }
        // Tag 0 ends the record, which is the stop condition of Populate's read loop.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj) {
    }

    public void Unbind(object obj) {
    }

    /// <summary>
    /// Every method id is refused through the callback, so calls never fail silently.
    /// </summary>
    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result) {
        cb_result(Status.NotSupported);
    }
}
