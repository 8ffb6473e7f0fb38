/// <summary>
/// Moves EditRequiredValInfo&lt;long&gt; through a tagged binary record in both directions.
/// Serialize emits tags 1 to 10 in order for fields not at their default and ends with tag 0, and
/// Populate reads the pairs back until that 0, mapping each tag via props. BaseValue and Value are
/// plain longs that are sent only when nonzero, while the other value fields are nullable longs.
/// PreferLocalValue is a nullable bool. Create provides the blank object, and calls are refused.
/// </summary>
public class Eldelin_Broker_Api_EditRequiredValInfo__long___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    public Eldelin_Broker_Api_EditRequiredValInfo__long___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
        _cx = cx;
    }

    public object Create(long oid) {
        // Fresh instance whose plain long fields start at 0 before Populate runs.
        return new Zalsabex.Broker.Api.EditRequiredValInfo<long>();
    }

    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        // Populate leaves any field without an incoming tag as it was.
        Zalsabex.Broker.Api.EditRequiredValInfo<long> h = (Zalsabex.Broker.Api.EditRequiredValInfo<long>)obj;
        int k;
        // Loops over tag/value pairs and ends at tag 0.
        while ((k = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            // Tag k indexes props, and LocalId then chooses the field. A tag past the array's end
            // throws IndexOutOfRangeException.
            Zalsabex.Broker.Remoting.PropertyMapping p = props[k];
            switch (p.LocalId) {
            case 1:
                h.LocalValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalLong(r, ref pos);
                break;
            case 2:
                h.MetadataValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalLong(r, ref pos);
                break;
            case 3:
                // Plain long read with ReadLong, unlike the nullable fields at tags 1, 2 and 6.
                h.BaseValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadLong(r, ref pos);
                break;
            case 4:
                h.BasePreferLocalValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 5:
                h.PreferLocalValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos);
                break;
            case 6:
                h.EditValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalLong(r, ref pos);
                break;
            case 7:
                h.Value = Zalsabex.Broker.Remoting.RemotingUtils.ReadLong(r, ref pos);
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
                // The mapping skips properties this switch does not handle, so pos lands on the
                // next tag.
                p.Skip(r, ref pos);
                break;
            }
        }
    }

    public void Serialize(object obj, System.IO.Stream stream) {
        Zalsabex.Broker.Api.EditRequiredValInfo<long> h = (Zalsabex.Broker.Api.EditRequiredValInfo<long>)obj;
        if (h.LocalValue.HasValue) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalLong(h.LocalValue, stream);
        }

        if (h.MetadataValue.HasValue) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalLong(h.MetadataValue, stream);
        }

        // Only 0L is left out, so a BaseValue of -1 is written as tag 3 followed by -1. A reused
        // reader object keeps its old BaseValue when 0 is sent this way.
        if (h.BaseValue != 0L) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteLong(h.BaseValue, stream);
        }

        if (h.BasePreferLocalValue) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.BasePreferLocalValue, stream);
        }

        // A null value writes nothing and looks like an absent field to the reader.
        if (h.PreferLocalValue.HasValue) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(h.PreferLocalValue, stream);
        }

        if (h.EditValue.HasValue) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalLong(h.EditValue, stream);
        }

        if (h.Value != 0L) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(7, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteLong(h.Value, stream);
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

        // Closing 0, needed so that Populate's loop stops.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

    /// <summary>
    /// No binding work for this type.
    /// </summary>
    public void Bind(object obj) {
    }

    public void Unbind(object obj) {
    }
    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result) {
        // Calls are not supported, and the callback receives NotSupported immediately.
        cb_result.Invoke((Base.Result<byte[]>)Base.Status.NotSupported);
    }
}
