/// <summary>
/// Converts EditOptionalRefInfo&lt;PerformanceLite&gt; objects to and from a tagged binary record
/// for the broker's remoting layer. Serialize writes each field that is not at its default as a
/// flex-int tag followed by its value, in tag order 1 to 11, and ends the record with tag 0.
/// Populate reads tag/value pairs back until it meets that 0. Nested PerformanceLite values go
/// through the shared remoting context instead of RemotingUtils. Create supplies the empty instance
/// that Populate fills, and the type exposes no callable methods.
/// </summary>
public class Eldelin_Broker_Api_EditOptionalRefInfo__Eldelin_Broker_Api_PerformanceLite___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
    /// <summary>
    /// Context that reads and writes the nested PerformanceLite objects for tags 1, 2, 3, 7 and 8
    /// in both Populate and Serialize.
    /// </summary>
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    public Eldelin_Broker_Api_EditOptionalRefInfo__Eldelin_Broker_Api_PerformanceLite___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
        _cx = cx;
    }

    public object Create(long oid) {
        // Returns a fresh instance with every field at its default; Populate fills it in
        // afterwards.
        return new Zalsabex.Broker.Api.EditOptionalRefInfo<Zalsabex.Broker.Api.PerformanceLite>();
    }

    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        // Fields whose tag does not appear keep whatever value obj already holds, because nothing
        // is reset here.
        Zalsabex.Broker.Api.EditOptionalRefInfo<Zalsabex.Broker.Api.PerformanceLite> h = (Zalsabex.Broker.Api.EditOptionalRefInfo<Zalsabex.Broker.Api.PerformanceLite>)obj;
        int k;
        // Each pass reads one tag, and tag 0 ends the record. An object written with every field
        // at its default is just that 0, so it leaves the target untouched.
        while ((k = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            // The tag is the sender's number and indexes props, and the mapping's LocalId picks
            // the field, so the two sides may number fields differently. A tag past the end of
            // props throws IndexOutOfRangeException.
            Zalsabex.Broker.Remoting.PropertyMapping p = props[k];
            switch (p.LocalId) {
            case 1:
                // The context decodes the nested object and moves pos past it. The cast throws
                // InvalidCastException if the result is not a PerformanceLite.
                h.LocalValue = (Zalsabex.Broker.Api.PerformanceLite)_cx.GetObject(r, ref pos);
                break;
            case 2:
                h.MetadataValue = (Zalsabex.Broker.Api.PerformanceLite)_cx.GetObject(r, ref pos);
                break;
            case 3:
                h.BaseValue = (Zalsabex.Broker.Api.PerformanceLite)_cx.GetObject(r, ref pos);
                break;
            case 4:
                h.ClearBaseValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 5:
                h.BasePreferLocalValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 6:
                // Read as a nullable bool, unlike the plain booleans at tags 4, 5 and 9 to 11, so
                // that an unset state can be carried as well as true and false.
                h.PreferLocalValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos);
                break;
            case 7:
                h.EditValue = (Zalsabex.Broker.Api.PerformanceLite)_cx.GetObject(r, ref pos);
                break;
            case 8:
                h.Value = (Zalsabex.Broker.Api.PerformanceLite)_cx.GetObject(r, ref pos);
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
                // A mapped property that this switch does not handle is stepped over by its own
                // Skip, so pos stays aligned for the next tag.
                p.Skip(r, ref pos);
                break;
            }
        }
    }

    public void Serialize(object obj, System.IO.Stream stream) {
        Zalsabex.Broker.Api.EditOptionalRefInfo<Zalsabex.Broker.Api.PerformanceLite> h = (Zalsabex.Broker.Api.EditOptionalRefInfo<Zalsabex.Broker.Api.PerformanceLite>)obj;
        // Casting to object makes this a reference null check that bypasses any == overload on
        // PerformanceLite. A null field is not written, and the reader's field keeps its prior
        // value.
        if ((object)h.LocalValue != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(h.LocalValue, stream, false);
        }

        if ((object)h.MetadataValue != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(h.MetadataValue, stream, false);
        }

        if ((object)h.BaseValue != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
            _cx.PutObject(h.BaseValue, stream, false);
        }

        // False booleans are left out and only true is sent. An object with just ClearBaseValue
        // set produces the tags 4, true, and then the closing 0.
        if (h.ClearBaseValue) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.ClearBaseValue, stream);
        }

        if (h.BasePreferLocalValue) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.BasePreferLocalValue, stream);
        }

        // A null PreferLocalValue writes nothing, which the reader cannot tell apart from the
        // field being absent.
        if (h.PreferLocalValue.HasValue) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(h.PreferLocalValue, stream);
        }

        if ((object)h.EditValue != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(7, stream);
            _cx.PutObject(h.EditValue, stream, false);
        }

        if ((object)h.Value != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(8, stream);
            _cx.PutObject(h.Value, stream, false);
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

        // Tag 0 closes the record, and Populate's loop needs it to stop, so it is written even
        // when no field was.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

    /// <summary>
    /// Bind and Unbind do nothing for this type.
    /// </summary>
    public void Bind(object obj) {
    }

    public void Unbind(object obj) {
    }
    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result) {
        // Any method id is answered at once, through the callback, with NotSupported.
        cb_result.Invoke((Base.Result<byte[]>)Base.Status.NotSupported);
    }
}
