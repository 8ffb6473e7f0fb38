/// <summary>
/// Reads and writes EditOptionalValInfo&lt;bool&gt; as a tagged binary record. Serialize emits a
/// flex-int tag and a value for each field that is set, ascending from 1 to 11, and then a closing
/// 0. Populate consumes pairs until that 0 and maps each sender tag to a local field through the
/// props table. Every value here is a nullable or plain bool written with RemotingUtils, so no
/// nested objects are involved. Create gives Populate an empty instance to fill, and remote calls
/// are refused.
/// </summary>
public class Eldelin_Broker_Api_EditOptionalValInfo__bool___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    public Eldelin_Broker_Api_EditOptionalValInfo__bool___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
        _cx = cx;
    }

    public object Create(long oid) {
        // New instance with default fields, ready for Populate.
        return new Zalsabex.Broker.Api.EditOptionalValInfo<bool>();
    }

    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        // Populate only assigns fields whose tags arrive, and the rest keep their current values.
        Zalsabex.Broker.Api.EditOptionalValInfo<bool> h = (Zalsabex.Broker.Api.EditOptionalValInfo<bool>)obj;
        int k;
        // Reads one tag per pass and stops at 0, which Serialize always writes last.
        while ((k = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            // The incoming tag indexes props and LocalId selects the field, so sender and receiver
            // numbering can differ. A tag beyond the array throws IndexOutOfRangeException.
            Zalsabex.Broker.Remoting.PropertyMapping p = props[k];
            switch (p.LocalId) {
            case 1:
                // Tags 1, 2, 3, 6, 7 and 8 carry nullable bools and are read with
                // ReadOptionalBoolean, while 4, 5 and 9 to 11 carry plain bools.
                h.LocalValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos);
                break;
            case 2:
                h.MetadataValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos);
                break;
            case 3:
                h.BaseValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos);
                break;
            case 4:
                h.ClearBaseValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 5:
                h.BasePreferLocalValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 6:
                h.PreferLocalValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos);
                break;
            case 7:
                h.EditValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos);
                break;
            case 8:
                h.Value = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos);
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
                // Unknown mapped properties are skipped through their mapping so that the next
                // ReadFlexInt starts on a tag.
                p.Skip(r, ref pos);
                break;
            }
        }
    }

    public void Serialize(object obj, System.IO.Stream stream) {
        Zalsabex.Broker.Api.EditOptionalValInfo<bool> h = (Zalsabex.Broker.Api.EditOptionalValInfo<bool>)obj;
        // The test is HasValue, not truth, so a LocalValue of false is still sent as tag 1
        // followed by false, while null sends nothing.
        if (h.LocalValue.HasValue) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(h.LocalValue, stream);
        }

        if (h.MetadataValue.HasValue) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(h.MetadataValue, stream);
        }

        if (h.BaseValue.HasValue) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(h.BaseValue, stream);
        }

        // Plain booleans are written only when true. With ClearBaseValue false the tag is left
        // out, and a fresh reader object already holds false.
        if (h.ClearBaseValue) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.ClearBaseValue, stream);
        }

        if (h.BasePreferLocalValue) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.BasePreferLocalValue, stream);
        }

        // A null here is indistinguishable on the wire from an absent field, so the receiver keeps
        // its old PreferLocalValue.
        if (h.PreferLocalValue.HasValue) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(h.PreferLocalValue, stream);
        }

        if (h.EditValue.HasValue) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(7, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(h.EditValue, stream);
        }

        if (h.Value.HasValue) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(8, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(h.Value, stream);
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

        // Closing tag that ends Populate's loop; it is written even when every field was left out.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

    /// <summary>
    /// Nothing to bind or unbind for this type.
    /// </summary>
    public void Bind(object obj) {
    }

    public void Unbind(object obj) {
    }
    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result) {
        // No remote methods: every methodid gets NotSupported through the callback right away.
        cb_result.Invoke((Base.Result<byte[]>)Base.Status.NotSupported);
    }
}
