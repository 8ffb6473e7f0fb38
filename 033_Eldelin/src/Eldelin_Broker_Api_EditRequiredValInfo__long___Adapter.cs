/// <summary>
/// Adapter for EditRequiredValInfo&lt;long&gt;. It writes properties as (key, value) pairs ended by
/// a zero key, and it reads them back through the peer's property table.
/// </summary>
public class Eldelin_Broker_Api_EditRequiredValInfo__long___Adapter : Eldelin.Broker.Remoting.ITypeAdapter {
    private readonly Eldelin.Broker.Remoting.IRemotingContext _cx;
    public Eldelin_Broker_Api_EditRequiredValInfo__long___Adapter(Eldelin.Broker.Remoting.IRemotingContext cx) {
        _cx = cx;
    }

    public object Create(long oid) {
        return new Eldelin.Broker.Api.EditRequiredValInfo<long>();
    }

    /// <summary>
    /// The key read from the wire indexes props, and the switch runs on the mapping's LocalId. So a
    /// peer may number fields differently, and a LocalId this build does not know is skipped
    /// through its mapping. A key of zero ends the object, which is why field numbers start at 1.
    /// </summary>
    public void Populate(Eldelin.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        Eldelin.Broker.Api.EditRequiredValInfo<long> h = (Eldelin.Broker.Api.EditRequiredValInfo<long>)obj;
        int k;
        // A key at or beyond props.Length makes the array access throw, so keys must fall within
        // the table the peer described.
        while ((k = Eldelin.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            Eldelin.Broker.Remoting.PropertyMapping p = props[k];
            switch (p.LocalId) {
            case 1:
                h.LocalValue = Eldelin.Broker.Remoting.RemotingUtils.ReadOptionalLong(r, ref pos);
                break;
            case 2:
                h.MetadataValue = Eldelin.Broker.Remoting.RemotingUtils.ReadOptionalLong(r, ref pos);
                break;
            case 3:
                // BaseValue is required, so it is read as a plain long. When the key is absent the
                // field keeps its current value, and on a fresh object from Create that is 0.
                h.BaseValue = Eldelin.Broker.Remoting.RemotingUtils.ReadLong(r, ref pos);
                break;
            case 4:
                h.BasePreferLocalValue = Eldelin.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 5:
                h.PreferLocalValue = Eldelin.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos);
                break;
            case 6:
                h.EditValue = Eldelin.Broker.Remoting.RemotingUtils.ReadOptionalLong(r, ref pos);
                break;
            case 7:
                h.Value = Eldelin.Broker.Remoting.RemotingUtils.ReadLong(r, ref pos);
                break;
            case 8:
                h.HasLocalLayer = Eldelin.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 9:
                h.HasMetadataLayer = Eldelin.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 10:
                h.HasEditLayer = Eldelin.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                break;
            default:
                p.Skip(r, ref pos);
                break;
            }
        }
    }

    /// <summary>
    /// A field is written only when it differs from its default: a null optional, 0 or false is
    /// left out, and the reader's default stands in for it. Field numbers here must match the
    /// LocalIds in Populate.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream) {
        Eldelin.Broker.Api.EditRequiredValInfo<long> h = (Eldelin.Broker.Api.EditRequiredValInfo<long>)obj;
        if (h.LocalValue.HasValue) {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            Eldelin.Broker.Remoting.RemotingUtils.WriteOptionalLong(h.LocalValue, stream);
        }

        if (h.MetadataValue.HasValue) {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            Eldelin.Broker.Remoting.RemotingUtils.WriteOptionalLong(h.MetadataValue, stream);
        }

        // Leaving out 0 works only because a freshly created object already holds 0. If Populate
        // runs on an object that holds a nonzero value, that value is not reset.
        if (h.BaseValue != 0L) {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
            Eldelin.Broker.Remoting.RemotingUtils.WriteLong(h.BaseValue, stream);
        }

        if (h.BasePreferLocalValue) {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
            Eldelin.Broker.Remoting.RemotingUtils.WriteBoolean(h.BasePreferLocalValue, stream);
        }

        if (h.PreferLocalValue.HasValue) {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
            Eldelin.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(h.PreferLocalValue, stream);
        }

        if (h.EditValue.HasValue) {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream);
            Eldelin.Broker.Remoting.RemotingUtils.WriteOptionalLong(h.EditValue, stream);
        }

        if (h.Value != 0L) {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(7, stream);
            Eldelin.Broker.Remoting.RemotingUtils.WriteLong(h.Value, stream);
        }

        if (h.HasLocalLayer) {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(8, stream);
            Eldelin.Broker.Remoting.RemotingUtils.WriteBoolean(h.HasLocalLayer, stream);
        }

        if (h.HasMetadataLayer) {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(9, stream);
            Eldelin.Broker.Remoting.RemotingUtils.WriteBoolean(h.HasMetadataLayer, stream);
        }

        if (h.HasEditLayer) {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(10, stream);
            Eldelin.Broker.Remoting.RemotingUtils.WriteBoolean(h.HasEditLayer, stream);
        }

        // The terminating zero key ends Populate's loop. Without it the reader runs on into the
        // bytes that follow.
        Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj) {
    }

    public void Unbind(object obj) {
    }
    /// <summary>
    /// This type exposes no remote methods, so every call is answered with NotSupported through the
    /// callback instead of throwing.
    /// </summary>
    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result) {
        cb_result.Invoke((Base.Result<byte[]>)Base.Status.NotSupported);
    }
}
