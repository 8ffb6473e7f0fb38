/*
 * Carries an EditOptionalVal of bool across the remoting layer as id-tagged fields ended by a
 * zero. Serialize writes each of the five fields only when it is set. Populate reads pairs until
 * the zero and applies each by the PropertyMapping's LocalId, skipping ids it does not know.
 * Remote calls are not supported.
 */
using System;
using System.IO;
using Base;
using Zalsabex.Broker.Remoting;

[TypeAdapterFactory("Eldelin.Broker.Api.EditOptionalVal<System.Boolean>")]
public class Eldelin_Broker_Api_EditOptionalVal__bool___Adapter : ITypeAdapter
{
    readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_EditOptionalVal__bool___Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(Int64 oid)
    {
        var obj = new Zalsabex.Broker.Api.EditOptionalVal<bool>();
        return obj;
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var x = (Zalsabex.Broker.Api.EditOptionalVal<bool>)obj;
        int k;
        // Key zero ends the object. Other keys index props, and LocalId, not the key, selects the
        // field.
        while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            PropertyMapping p = props[k];
            switch (p.LocalId)
            {
                case 1:
                    x.ClearBaseValue = RemotingUtils.ReadOptionalBoolean(r, ref pos);
                    break;
                case 2:
                    x.ClearEdits = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 3:
                    x.PreferLocalValue = RemotingUtils.ReadOptionalBoolean(r, ref pos);
                    break;
                case 4:
                    x.ClearPreferLocalValue = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 5:
                    // EditValue holds three states: true, false or null. Unlike the plain flags, a
                    // false EditValue is still written, since Serialize omits only null.
                    x.EditValue = RemotingUtils.ReadOptionalBoolean(r, ref pos);
                    break;
                default:
                    p.Skip(r, ref pos);
                    break;
            }
        }
    }

    public void Serialize(object obj, Stream stream)
    {
        var x = (Zalsabex.Broker.Api.EditOptionalVal<bool>)obj;
        // Optional fields are written when HasValue, and plain flags only when true. Omitted
        // fields keep their prior value on the reader.
        if (x.ClearBaseValue.HasValue)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteOptionalBoolean(x.ClearBaseValue, stream);
        }
        if (x.ClearEdits)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteBoolean(x.ClearEdits, stream);
        }
        if (x.PreferLocalValue.HasValue)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteOptionalBoolean(x.PreferLocalValue, stream);
        }
        if (x.ClearPreferLocalValue)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteBoolean(x.ClearPreferLocalValue, stream);
        }
        if (x.EditValue.HasValue)
        {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteOptionalBoolean(x.EditValue, stream);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
    {
        // Any method id is answered with NotSupported.
        cb_result(Base.Status.NotSupported);
    }
}
