/// <summary>
/// Adapter for EditRequiredValInfo&lt;int&gt;. It has the same layout and numbering as the long
/// form (1 to 10), only the values are read and written as ints.
/// </summary>
public class Eldelin_Broker_Api_EditRequiredValInfo__int___Adapter : Eldelin.Broker.Remoting.ITypeAdapter {
    private readonly Eldelin.Broker.Remoting.IRemotingContext _cx;
    public Eldelin_Broker_Api_EditRequiredValInfo__int___Adapter(Eldelin.Broker.Remoting.IRemotingContext cx) {
        _cx = cx;
    }

    public object Create(long oid) {
        return new Eldelin.Broker.Api.EditRequiredValInfo<int>();
    }

    public void Populate(Eldelin.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        Eldelin.Broker.Api.EditRequiredValInfo<int> h = (Eldelin.Broker.Api.EditRequiredValInfo<int>)obj;
        int k;
        // Each wire key is looked up in props and the switch uses its LocalId. Unknown fields are
        // skipped and a zero key ends the loop.
        while ((k = Eldelin.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            Eldelin.Broker.Remoting.PropertyMapping p = props[k];
            switch (p.LocalId) {
            case 1:
                h.LocalValue = Eldelin.Broker.Remoting.RemotingUtils.ReadOptionalInteger(r, ref pos);
                break;
            case 2:
                h.MetadataValue = Eldelin.Broker.Remoting.RemotingUtils.ReadOptionalInteger(r, ref pos);
                break;
            case 3:
                // The required BaseValue is a plain int. When the key is absent it keeps the
                // object's current value, which is 0 after Create.
                h.BaseValue = Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 4:
                h.BasePreferLocalValue = Eldelin.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 5:
                h.PreferLocalValue = Eldelin.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos);
                break;
            case 6:
                h.EditValue = Eldelin.Broker.Remoting.RemotingUtils.ReadOptionalInteger(r, ref pos);
                break;
            case 7:
                // Value is also required, so when nothing is sent the receiver reads 0.
                h.Value = Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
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
    /// Defaults are left out: 0, false and null are never written. Reader and writer must agree on
    /// these defaults for the round trip to stay exact.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream) {
        Eldelin.Broker.Api.EditRequiredValInfo<int> h = (Eldelin.Broker.Api.EditRequiredValInfo<int>)obj;
        if (h.LocalValue.HasValue) {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            Eldelin.Broker.Remoting.RemotingUtils.WriteOptionalInteger(h.LocalValue, stream);
        }

        if (h.MetadataValue.HasValue) {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            Eldelin.Broker.Remoting.RemotingUtils.WriteOptionalInteger(h.MetadataValue, stream);
        }

        // Because 0 is left out, a field cannot be updated from a nonzero value to 0 on an object
        // that is already populated.
        if (h.BaseValue != 0) {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
            Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(h.BaseValue, stream);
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
            Eldelin.Broker.Remoting.RemotingUtils.WriteOptionalInteger(h.EditValue, stream);
        }

        if (h.Value != 0) {
            Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(7, stream);
            Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(h.Value, stream);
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

        // The terminating zero key must come last, or the reader keeps parsing.
        Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj) {
    }

    public void Unbind(object obj) {
    }
    /// <summary>
    /// Calls are rejected with NotSupported, since the type has no methods.
    /// </summary>
    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result) {
        cb_result.Invoke((Base.Result<byte[]>)Base.Status.NotSupported);
    }
}
