/*
 * Converts EditOptionalValInfo<PerformerType> objects to and from the broker's tagged binary
 * format. Serialize writes each set field as its local id and value and finishes with id 0.
 * Populate reads ids until that zero, maps each one through props to a local id, and assigns the
 * property. The PerformerType members are nullable enums carried as optional integers, while the
 * three layer flags and two other plain booleans are written only when true.
 */
using Zalsabex.Broker.Remoting;
using System.IO;
using System.Linq;
using Base;
using Eldelin;
using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_EditOptionalValInfo__Eldelin_Broker_Api_PerformerType___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    public Eldelin_Broker_Api_EditOptionalValInfo__Eldelin_Broker_Api_PerformerType___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }
    /// <summary>
    /// The oid is not used; a new instance is returned for Populate to fill.
    /// </summary>
    public object Create(long oid)
    {
        return new Zalsabex.Broker.Api.EditOptionalValInfo<Zalsabex.Broker.Api.PerformerType>();
    }
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Zalsabex.Broker.Api.EditOptionalValInfo<Zalsabex.Broker.Api.PerformerType> target = (Zalsabex.Broker.Api.EditOptionalValInfo<Zalsabex.Broker.Api.PerformerType>)obj;
        int id;
        // Id 0 ends the loop and mirrors the last write in Serialize.
        while ((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            // props is indexed by the wire id and the switch uses its LocalId, so the wire
            // numbering and the case numbers here need not match.
            Zalsabex.Broker.Remoting.PropertyMapping prop = props[id];
            switch (prop.LocalId)
            {
                case 1:
                    // The optional integer is cast straight to the nullable enum: an integer with
                    // no named PerformerType member is still accepted as that number, and null
                    // stays null.
                    target.LocalValue = (Zalsabex.Broker.Api.PerformerType?)RemotingUtils.ReadOptionalInteger(r, ref pos);
                    break;
                case 2:
                    target.MetadataValue = (Zalsabex.Broker.Api.PerformerType?)RemotingUtils.ReadOptionalInteger(r, ref pos);
                    break;
                case 3:
                    target.BaseValue = (Zalsabex.Broker.Api.PerformerType?)RemotingUtils.ReadOptionalInteger(r, ref pos);
                    break;
                case 4:
                    target.ClearBaseValue = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 5:
                    target.BasePreferLocalValue = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 6:
                    target.PreferLocalValue = RemotingUtils.ReadOptionalBoolean(r, ref pos);
                    break;
                case 7:
                    target.EditValue = (Zalsabex.Broker.Api.PerformerType?)RemotingUtils.ReadOptionalInteger(r, ref pos);
                    break;
                case 8:
                    target.Value = (Zalsabex.Broker.Api.PerformerType?)RemotingUtils.ReadOptionalInteger(r, ref pos);
                    break;
                case 9:
                    target.HasLocalLayer = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 10:
                    target.HasMetadataLayer = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 11:
                    target.HasEditLayer = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                default:
                    // Fields without a case here are passed over by the mapping's Skip, which
                    // keeps pos aligned for the next id.
                    prop.Skip(r, ref pos);
                    break;
            }
        }
    }
    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.EditOptionalValInfo<Zalsabex.Broker.Api.PerformerType> source = (Zalsabex.Broker.Api.EditOptionalValInfo<Zalsabex.Broker.Api.PerformerType>)obj;
        if (source.LocalValue.HasValue)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            // The enum is written as its integer value; for example, a LocalValue whose underlying
            // number is 3 goes out as flex int 1 followed by optional integer 3.
            RemotingUtils.WriteOptionalInteger((int?)source.LocalValue, stream);
        }
        if (source.MetadataValue.HasValue)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteOptionalInteger((int?)source.MetadataValue, stream);
        }
        if (source.BaseValue.HasValue)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteOptionalInteger((int?)source.BaseValue, stream);
        }
        if (source.ClearBaseValue)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteBoolean(source.ClearBaseValue, stream);
        }
        if (source.BasePreferLocalValue)
        {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteBoolean(source.BasePreferLocalValue, stream);
        }
        // An explicit false preference is written; only null is left out.
        if (source.PreferLocalValue.HasValue)
        {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteOptionalBoolean(source.PreferLocalValue, stream);
        }
        if (source.EditValue.HasValue)
        {
            RemotingUtils.WriteFlexInt(7, stream);
            RemotingUtils.WriteOptionalInteger((int?)source.EditValue, stream);
        }
        if (source.Value.HasValue)
        {
            RemotingUtils.WriteFlexInt(8, stream);
            RemotingUtils.WriteOptionalInteger((int?)source.Value, stream);
        }
        // A false layer flag is never written, so a reader refreshing an existing object keeps its
        // previous flag value.
        if (source.HasLocalLayer)
        {
            RemotingUtils.WriteFlexInt(9, stream);
            RemotingUtils.WriteBoolean(source.HasLocalLayer, stream);
        }
        if (source.HasMetadataLayer)
        {
            RemotingUtils.WriteFlexInt(10, stream);
            RemotingUtils.WriteBoolean(source.HasMetadataLayer, stream);
        }
        if (source.HasEditLayer)
        {
            RemotingUtils.WriteFlexInt(11, stream);
            RemotingUtils.WriteBoolean(source.HasEditLayer, stream);
        }
        // Zero closes the list; an object with nothing set serializes to this single id.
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
        // Method calls are answered with NotSupported through the callback.
        cb_result((Result<byte[]>)Status.NotSupported);
    }
}
