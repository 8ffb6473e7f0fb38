/// <summary>
/// Encodes EditRequiredValInfo&lt;int&gt; as a tagged binary record and decodes it back. Serialize
/// writes tags 1 to 10 in order, each followed by its value, skipping fields at their default, and
/// always ends with tag 0. Populate reads pairs until that 0 and resolves each tag through props to
/// a local field. BaseValue and Value are plain ints rather than nullable, so 0 is their default
/// and is not sent. Create gives the empty target, and no remote methods are offered.
/// </summary>
public class Eldelin_Broker_Api_EditRequiredValInfo__int___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    public Eldelin_Broker_Api_EditRequiredValInfo__int___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
        _cx = cx;
    }

    public object Create(long oid) {
        // Empty instance for Populate to fill; its plain int fields start at 0.
        return new Zalsabex.Broker.Api.EditRequiredValInfo<int>();
    }

    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        // Only fields with incoming tags are assigned, so omitted ones keep their current values.
        Zalsabex.Broker.Api.EditRequiredValInfo<int> h = (Zalsabex.Broker.Api.EditRequiredValInfo<int>)obj;
        int k;
        // Reads one tag each pass until the closing 0.
        while ((k = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            // The sender's tag indexes props, and LocalId names the field. An out-of-range tag
            // throws IndexOutOfRangeException.
            Zalsabex.Broker.Remoting.PropertyMapping p = props[k];
            switch (p.LocalId) {
            case 1:
                h.LocalValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalInteger(r, ref pos);
                break;
            case 2:
                h.MetadataValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalInteger(r, ref pos);
                break;
            case 3:
                // BaseValue is a plain int read with ReadInteger, while LocalValue, MetadataValue
                // and EditValue are nullable.
                h.BaseValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 4:
                h.BasePreferLocalValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 5:
                h.PreferLocalValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos);
                break;
            case 6:
                h.EditValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalInteger(r, ref pos);
                break;
            case 7:
                h.Value = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 8:
                h.HasLocalLayer = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 9:
                h.HasMetadataLayer = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 10:
                h.HasEditLayer = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                break;
            default:
                // Unrecognised mapped properties are skipped through the mapping so the read
                // position stays in step.
                p.Skip(r, ref pos);
                break;
            }
        }
    }

    public void Serialize(object obj, System.IO.Stream stream) {
        Zalsabex.Broker.Api.EditRequiredValInfo<int> h = (Zalsabex.Broker.Api.EditRequiredValInfo<int>)obj;
        if (h.LocalValue.HasValue) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalInteger(h.LocalValue, stream);
        }

        if (h.MetadataValue.HasValue) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalInteger(h.MetadataValue, stream);
        }

        // Zero is skipped, which matches the 0 that Create's new object already holds. For
        // example, Value 42 plus HasEditLayer gives the tags 7, 42, 10, true, and then 0.
        if (h.BaseValue != 0) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.BaseValue, stream);
        }

        if (h.BasePreferLocalValue) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.BasePreferLocalValue, stream);
        }

        // A null PreferLocalValue writes nothing, leaving the receiver's value unchanged.
        if (h.PreferLocalValue.HasValue) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(h.PreferLocalValue, stream);
        }

        if (h.EditValue.HasValue) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalInteger(h.EditValue, stream);
        }

        if (h.Value != 0) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(7, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.Value, stream);
        }

        if (h.HasLocalLayer) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(8, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.HasLocalLayer, stream);
        }

        if (h.HasMetadataLayer) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(9, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.HasMetadataLayer, stream);
        }

        if (h.HasEditLayer) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(10, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.HasEditLayer, stream);
        }

        // Terminating tag that Populate's loop waits for, written even for an all-default object.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

    /// <summary>
    /// Bind and Unbind perform no work for this type.
    /// </summary>
    public void Bind(object obj) {
    }

    public void Unbind(object obj) {
    }
    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result) {
        // Every method id is answered at once with NotSupported.
        cb_result.Invoke((Base.Result<byte[]>)Base.Status.NotSupported);
    }
}
