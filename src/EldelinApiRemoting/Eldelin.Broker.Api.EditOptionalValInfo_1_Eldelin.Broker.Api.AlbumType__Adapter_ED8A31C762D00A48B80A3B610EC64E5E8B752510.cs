/*
 * Carries an EditOptionalValInfo of AlbumType across the remoting layer as id-tagged fields.
 * Serialize writes each of the eleven fields that is set, as its id and value, and ends with a
 * zero. Populate reads id-value pairs until the zero and picks the field from the
 * PropertyMapping's LocalId. AlbumType values travel as optional integers and are cast back to the
 * enum on read. Binding is a no-op and no methods can be called.
 */
using System;
using System.IO;
using Base;
using Zalsabex.Broker.Remoting;

[TypeAdapterFactory("Eldelin.Broker.Api.EditOptionalValInfo<Eldelin.Broker.Api.AlbumType>", "ED8A31C762D00A48B80A3B610EC64E5E8B752510")]
public class Eldelin_Broker_Api_EditOptionalValInfo__Eldelin_Broker_Api_AlbumType___Adapter : ITypeAdapter
{
    readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_EditOptionalValInfo__Eldelin_Broker_Api_AlbumType___Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(Int64 oid)
    {
        var obj = new Zalsabex.Broker.Api.EditOptionalValInfo<Zalsabex.Broker.Api.AlbumType>();
        return obj;
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var x = (Zalsabex.Broker.Api.EditOptionalValInfo<Zalsabex.Broker.Api.AlbumType>)obj;
        int k;
        // Loops until the zero terminator that Serialize writes. Each key is an index into props,
        // and the mapping's LocalId chooses the field. Unknown local ids go to Skip so the
        // following keys still line up.
        while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            PropertyMapping p = props[k];
            switch (p.LocalId)
            {
                case 1:
                    // The integer is cast straight to the enum, so a number with no named
                    // AlbumType member is kept as that number rather than rejected. A null read
                    // stays null.
                    x.LocalValue = (Zalsabex.Broker.Api.AlbumType?)RemotingUtils.ReadOptionalInteger(r, ref pos);
                    break;
                case 2:
                    x.MetadataValue = (Zalsabex.Broker.Api.AlbumType?)RemotingUtils.ReadOptionalInteger(r, ref pos);
                    break;
                case 3:
                    x.BaseValue = (Zalsabex.Broker.Api.AlbumType?)RemotingUtils.ReadOptionalInteger(r, ref pos);
                    break;
                case 4:
                    // Plain flags are sent only when true, so a missing flag leaves the target's
                    // existing value in place rather than clearing it.
                    x.ClearBaseValue = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 5:
                    x.BasePreferLocalValue = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 6:
                    x.PreferLocalValue = RemotingUtils.ReadOptionalBoolean(r, ref pos);
                    break;
                case 7:
                    x.EditValue = (Zalsabex.Broker.Api.AlbumType?)RemotingUtils.ReadOptionalInteger(r, ref pos);
                    break;
                case 8:
                    x.Value = (Zalsabex.Broker.Api.AlbumType?)RemotingUtils.ReadOptionalInteger(r, ref pos);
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
        var x = (Zalsabex.Broker.Api.EditOptionalValInfo<Zalsabex.Broker.Api.AlbumType>)obj;
        // A null optional is left out entirely, and on Populate the matching field then keeps
        // whatever it held before.
        if (x.LocalValue.HasValue)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            // The enum is cast to int? to match the optional-integer read that Populate casts
            // back.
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
        // This terminator ends the Populate loop, so no field may use id 0.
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
        // Every method id, whatever the arguments, gets NotSupported through the callback.
        cb_result(Base.Status.NotSupported);
    }
}
