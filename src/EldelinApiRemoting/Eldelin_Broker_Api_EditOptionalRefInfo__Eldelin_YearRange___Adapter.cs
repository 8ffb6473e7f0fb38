/*
 * Converts EditOptionalRefInfo<YearRange> objects to and from the broker's tagged binary format,
 * one field at a time. Serialize writes each set field as its id followed by its value and ends
 * with a zero id. Populate reads ids until that zero, maps each one through the props table to a
 * local id, and assigns the matching property. YearRange values go through the shared YearRange
 * custom value codec inside a length prefix, while the flags and the optional preference are
 * written directly. Create only supplies an instance for Populate to fill, and remote method calls
 * are refused.
 */
using Zalsabex.Broker.Remoting;
using System.IO;
using System.Linq;
using Base;
using Eldelin;
using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_EditOptionalRefInfo__Eldelin_YearRange___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    public Eldelin_Broker_Api_EditOptionalRefInfo__Eldelin_YearRange___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }
    /// <summary>
    /// The oid is not used; a new instance is built and left for Populate to fill.
    /// </summary>
    public object Create(long oid)
    {
        return new Zalsabex.Broker.Api.EditOptionalRefInfo<Zalsabex.YearRange>();
    }
    /// <summary>
    /// The initial flag is not consulted: a field missing from the stream leaves the target's
    /// current value unchanged, whether the object is new or being refreshed.
    /// </summary>
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Zalsabex.Broker.Api.EditOptionalRefInfo<Zalsabex.YearRange> target = (Zalsabex.Broker.Api.EditOptionalRefInfo<Zalsabex.YearRange>)obj;
        int id;
        // Id 0 marks the end of the field list and matches the zero Serialize writes last, so no
        // property can use id 0.
        while ((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            // The wire id indexes props, and the switch uses the mapped LocalId, so the sender's
            // numbering may differ from the 1 to 11 used here; an id past the end of props throws
            // IndexOutOfRangeException.
            Zalsabex.Broker.Remoting.PropertyMapping prop = props[id];
            switch (prop.LocalId)
            {
                case 1:
                    // Consumes the integer that Serialize's BeginLengthPrefix/EndLengthPrefix pair
                    // places ahead of the value, then the codec reads the YearRange itself; cases
                    // 2, 3, 7 and 8 follow the same two-step read.
                    RemotingUtils.ReadInteger(r, ref pos);
                    target.LocalValue = ((ICustomValue<Zalsabex.YearRange>)CustomValues.Eldelin_Broker_Api_YearRange_CustomValue).Read(r, ref pos);
                    break;
                case 2:
                    RemotingUtils.ReadInteger(r, ref pos);
                    target.MetadataValue = ((ICustomValue<Zalsabex.YearRange>)CustomValues.Eldelin_Broker_Api_YearRange_CustomValue).Read(r, ref pos);
                    break;
                case 3:
                    RemotingUtils.ReadInteger(r, ref pos);
                    target.BaseValue = ((ICustomValue<Zalsabex.YearRange>)CustomValues.Eldelin_Broker_Api_YearRange_CustomValue).Read(r, ref pos);
                    break;
                case 4:
                    target.ClearBaseValue = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 5:
                    target.BasePreferLocalValue = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 6:
                    // Read as a nullable boolean, unlike the plain flags around it.
                    target.PreferLocalValue = RemotingUtils.ReadOptionalBoolean(r, ref pos);
                    break;
                case 7:
                    RemotingUtils.ReadInteger(r, ref pos);
                    target.EditValue = ((ICustomValue<Zalsabex.YearRange>)CustomValues.Eldelin_Broker_Api_YearRange_CustomValue).Read(r, ref pos);
                    break;
                case 8:
                    RemotingUtils.ReadInteger(r, ref pos);
                    target.Value = ((ICustomValue<Zalsabex.YearRange>)CustomValues.Eldelin_Broker_Api_YearRange_CustomValue).Read(r, ref pos);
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
                    // Ids with no case here are passed over by the mapping's Skip, so reading
                    // continues at the next id.
                    prop.Skip(r, ref pos);
                    break;
            }
        }
    }
    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.EditOptionalRefInfo<Zalsabex.YearRange> source = (Zalsabex.Broker.Api.EditOptionalRefInfo<Zalsabex.YearRange>)obj;
        // The cast to object makes this a plain reference null check that bypasses any == operator
        // YearRange may define; a null value is not written at all.
        if ((object)source.LocalValue != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            // start1 carries what EndLengthPrefix needs to complete the prefix after the codec has
            // written the value.
            int start1 = RemotingUtils.BeginLengthPrefix(stream);
            ((ICustomValue<Zalsabex.YearRange>)CustomValues.Eldelin_Broker_Api_YearRange_CustomValue).WriteTo(source.LocalValue, stream);
            RemotingUtils.EndLengthPrefix(stream, start1);
        }
        if ((object)source.MetadataValue != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            int start2 = RemotingUtils.BeginLengthPrefix(stream);
            ((ICustomValue<Zalsabex.YearRange>)CustomValues.Eldelin_Broker_Api_YearRange_CustomValue).WriteTo(source.MetadataValue, stream);
            RemotingUtils.EndLengthPrefix(stream, start2);
        }
        if ((object)source.BaseValue != null)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            int start3 = RemotingUtils.BeginLengthPrefix(stream);
            ((ICustomValue<Zalsabex.YearRange>)CustomValues.Eldelin_Broker_Api_YearRange_CustomValue).WriteTo(source.BaseValue, stream);
            RemotingUtils.EndLengthPrefix(stream, start3);
        }
        // Plain flags are written only when true, so a false flag is omitted and the reader keeps
        // whatever value its target already had.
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
        // Only a null preference is skipped; an explicit false is still sent, unlike the plain
        // flags.
        if (source.PreferLocalValue.HasValue)
        {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteOptionalBoolean(source.PreferLocalValue, stream);
        }
        if ((object)source.EditValue != null)
        {
            RemotingUtils.WriteFlexInt(7, stream);
            int start4 = RemotingUtils.BeginLengthPrefix(stream);
            ((ICustomValue<Zalsabex.YearRange>)CustomValues.Eldelin_Broker_Api_YearRange_CustomValue).WriteTo(source.EditValue, stream);
            RemotingUtils.EndLengthPrefix(stream, start4);
        }
        if ((object)source.Value != null)
        {
            RemotingUtils.WriteFlexInt(8, stream);
            int start5 = RemotingUtils.BeginLengthPrefix(stream);
            ((ICustomValue<Zalsabex.YearRange>)CustomValues.Eldelin_Broker_Api_YearRange_CustomValue).WriteTo(source.Value, stream);
            RemotingUtils.EndLengthPrefix(stream, start5);
        }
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
        // Worked example: an object whose only set member is HasEditLayer=true is written as flex
        // int 11, the boolean true, then flex int 0.
        RemotingUtils.WriteFlexInt(0, stream);
    }
    /// <summary>
    /// Bind and Unbind do nothing for this type.
    /// </summary>
    public void Bind(object obj)
    {
    }
    public void Unbind(object obj)
    {
    }
    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
    {
        // Every method call on this type is answered through the callback with NotSupported
        // instead of an exception.
        cb_result((Result<byte[]>)Status.NotSupported);
    }
}
