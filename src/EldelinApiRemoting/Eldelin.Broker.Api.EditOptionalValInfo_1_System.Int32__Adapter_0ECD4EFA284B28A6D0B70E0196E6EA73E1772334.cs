/*
 * Carries an EditOptionalValInfo of int across the remoting layer as id-tagged fields ended by a
 * zero. Serialize emits only the fields that hold a value or a true flag, in id order from 1 to
 * 11. Populate reads pairs until the zero and applies each by the PropertyMapping's LocalId. Pair
 * order does not matter to Populate, and a repeated id simply overwrites the earlier value. Calls
 * are answered with NotSupported, and binding does nothing.
 */
using System;
using System.IO;
using Base;
using Zalsabex.Broker.Remoting;

[TypeAdapterFactory("Eldelin.Broker.Api.EditOptionalValInfo<System.Int32>", "0ECD4EFA284B28A6D0B70E0196E6EA73E1772334")]
public class Eldelin_Broker_Api_EditOptionalValInfo__int___Adapter : ITypeAdapter
{
    readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_EditOptionalValInfo__int___Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(Int64 oid)
    {
        var obj = new Zalsabex.Broker.Api.EditOptionalValInfo<int>();
        return obj;
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        // The cast throws InvalidCastException if obj is not an EditOptionalValInfo<int> like the
        // one Create returns.
        var x = (Zalsabex.Broker.Api.EditOptionalValInfo<int>)obj;
        int k;
        // Reads keys until zero. Each key indexes props, and LocalId chooses the field. Any
        // LocalId outside 1 to 11 goes to Skip, which consumes the value so the next key is read
        // from the right place.
        while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            PropertyMapping p = props[k];
            switch (p.LocalId)
            {
                case 1:
                    // Optional integers map one to one onto the int? fields, and a null on the
                    // wire stays null rather than becoming 0.
                    x.LocalValue = (int?)RemotingUtils.ReadOptionalInteger(r, ref pos);
                    break;
                case 2:
                    x.MetadataValue = (int?)RemotingUtils.ReadOptionalInteger(r, ref pos);
                    break;
                case 3:
                    x.BaseValue = (int?)RemotingUtils.ReadOptionalInteger(r, ref pos);
                    break;
                case 4:
                    // Flags arrive only when the sender's flag was true, so an absent flag leaves
                    // the target's current value in place.
                    x.ClearBaseValue = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 5:
                    x.BasePreferLocalValue = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 6:
                    x.PreferLocalValue = RemotingUtils.ReadOptionalBoolean(r, ref pos);
                    break;
                case 7:
                    x.EditValue = (int?)RemotingUtils.ReadOptionalInteger(r, ref pos);
                    break;
                case 8:
                    x.Value = (int?)RemotingUtils.ReadOptionalInteger(r, ref pos);
                    break;
                case 9:
                    x.HasLocalLayer = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 10:
                    x.HasMetadataLayer = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 11:
                    x.HasEditLayer = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                default:
                    p.Skip(r, ref pos);
                    break;
            }
        }
    }

    public void Serialize(object obj, Stream stream)
    {
        var x = (Zalsabex.Broker.Api.EditOptionalValInfo<int>)obj;
        // Null optionals and false flags are skipped. With every field unset, the output is just
        // the single zero terminator.
        if (x.LocalValue.HasValue)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteOptionalInteger((int?)x.LocalValue, stream);
        }
        if (x.MetadataValue.HasValue)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteOptionalInteger((int?)x.MetadataValue, stream);
        }
        if (x.BaseValue.HasValue)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteOptionalInteger((int?)x.BaseValue, stream);
        }
        if (x.ClearBaseValue)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteBoolean(x.ClearBaseValue, stream);
        }
        if (x.BasePreferLocalValue)
        {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteBoolean(x.BasePreferLocalValue, stream);
        }
        if (x.PreferLocalValue.HasValue)
        {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteOptionalBoolean(x.PreferLocalValue, stream);
        }
        if (x.EditValue.HasValue)
        {
            RemotingUtils.WriteFlexInt(7, stream);
            RemotingUtils.WriteOptionalInteger((int?)x.EditValue, stream);
        }
        if (x.Value.HasValue)
        {
            RemotingUtils.WriteFlexInt(8, stream);
            RemotingUtils.WriteOptionalInteger((int?)x.Value, stream);
        }
        if (x.HasLocalLayer)
        {
            RemotingUtils.WriteFlexInt(9, stream);
            RemotingUtils.WriteBoolean(x.HasLocalLayer, stream);
        }
        if (x.HasMetadataLayer)
        {
            RemotingUtils.WriteFlexInt(10, stream);
            RemotingUtils.WriteBoolean(x.HasMetadataLayer, stream);
        }
        if (x.HasEditLayer)
        {
            RemotingUtils.WriteFlexInt(11, stream);
            RemotingUtils.WriteBoolean(x.HasEditLayer, stream);
        }
        // Ends the field list; Populate stops here.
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
        // Reports NotSupported for any method id.
        cb_result(Base.Status.NotSupported);
    }
}
