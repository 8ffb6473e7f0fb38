/// <summary>
/// Serializes EditOptionalValInfo&lt;long&gt; to and from a tagged binary record. Serialize writes
/// a flex-int tag and value for each field that is present, ordered 1 to 11, and finishes with 0.
/// Populate walks those pairs until the 0, translating each tag through props to a local field. The
/// value fields are nullable longs, while PreferLocalValue stays a nullable bool and the flags are
/// plain bools. Create supplies the blank object, and calls are rejected as unsupported.
/// </summary>
public class Eldelin_Broker_Api_EditOptionalValInfo__long___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    public Eldelin_Broker_Api_EditOptionalValInfo__long___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
        _cx = cx;
    }

    public object Create(long oid) {
        // Blank instance whose fields Populate sets later.
        return new Zalsabex.Broker.Api.EditOptionalValInfo<long>();
    }

    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        // Fields not named by an incoming tag keep their present values, because Populate clears
        // nothing.
        Zalsabex.Broker.Api.EditOptionalValInfo<long> h = (Zalsabex.Broker.Api.EditOptionalValInfo<long>)obj;
        int k;
        // One tag per iteration, and 0 terminates the record.
        while ((k = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            // props turns the sender's tag into a mapping whose LocalId chooses the field. A tag
            // outside the array throws IndexOutOfRangeException.
            Zalsabex.Broker.Remoting.PropertyMapping p = props[k];
            switch (p.LocalId) {
            case 1:
                // The long-valued fields at tags 1, 2, 3, 7 and 8 are read as nullable longs with
                // ReadOptionalLong.
                h.LocalValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalLong(r, ref pos);
                break;
            case 2:
                h.MetadataValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalLong(r, ref pos);
                break;
            case 3:
                h.BaseValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalLong(r, ref pos);
                break;
            case 4:
                h.ClearBaseValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 5:
                h.BasePreferLocalValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 6:
                // Tag 6 holds a nullable bool even in this long variant, so it uses
                // ReadOptionalBoolean.
                h.PreferLocalValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos);
                break;
            case 7:
                h.EditValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalLong(r, ref pos);
                break;
            case 8:
                h.Value = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalLong(r, ref pos);
                break;
            case 9:
                h.HasLocalLayer = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 10:
                h.HasMetadataLayer = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 11:
                h.HasEditLayer = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                break;
            default:
                // Properties the switch does not know are skipped by their mapping, keeping pos on
                // the next tag.
                p.Skip(r, ref pos);
                break;
            }
        }
    }

    public void Serialize(object obj, System.IO.Stream stream) {
        Zalsabex.Broker.Api.EditOptionalValInfo<long> h = (Zalsabex.Broker.Api.EditOptionalValInfo<long>)obj;
        // Presence, not size, decides: a LocalValue of 0 has a value and is written as tag 1
        // followed by 0, while null writes nothing.
        if (h.LocalValue.HasValue) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalLong(h.LocalValue, stream);
        }

        if (h.MetadataValue.HasValue) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalLong(h.MetadataValue, stream);
        }

        if (h.BaseValue.HasValue) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalLong(h.BaseValue, stream);
        }

        // Plain booleans appear only when true. For example, HasEditLayer alone yields the tags
        // 11, true, and then 0.
        if (h.ClearBaseValue) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.ClearBaseValue, stream);
        }

        if (h.BasePreferLocalValue) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.BasePreferLocalValue, stream);
        }

        // A null PreferLocalValue is omitted, so the reader keeps whatever it had for that field.
        if (h.PreferLocalValue.HasValue) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(h.PreferLocalValue, stream);
        }

        if (h.EditValue.HasValue) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(7, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalLong(h.EditValue, stream);
        }

        if (h.Value.HasValue) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(8, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalLong(h.Value, stream);
        }

        if (h.HasLocalLayer) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(9, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.HasLocalLayer, stream);
        }

        if (h.HasMetadataLayer) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(10, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.HasMetadataLayer, stream);
        }

        if (h.HasEditLayer) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(11, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.HasEditLayer, stream);
        }

        // The 0 tag ends the record and is required for Populate's loop to stop.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

    /// <summary>
    /// Bind and Unbind are no-ops here.
    /// </summary>
    public void Bind(object obj) {
    }

    public void Unbind(object obj) {
    }
    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result) {
        // Any method call completes immediately with NotSupported through cb_result.
        cb_result.Invoke((Base.Result<byte[]>)Base.Status.NotSupported);
    }
}
