/*
 * Converts EditOptionalRef<PerformanceGrouping> objects to and from the broker's tagged binary
 * format. Serialize emits each set field as its id and value and closes with id 0, and Populate
 * reads ids until that zero and assigns each by its mapped local id. The edited
 * PerformanceGrouping travels as an object reference handled by the remoting context, which makes
 * it the only member that uses _cx.
 */
using Zalsabex.Broker.Remoting;
using System.IO;
using System.Linq;
using Base;
using Eldelin;
using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_EditOptionalRef__Eldelin_Broker_Api_PerformanceGrouping___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    public Eldelin_Broker_Api_EditOptionalRef__Eldelin_Broker_Api_PerformanceGrouping___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }
    public object Create(long oid)
    {
        return new Zalsabex.Broker.Api.EditOptionalRef<Zalsabex.Broker.Api.PerformanceGrouping>();
    }
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Zalsabex.Broker.Api.EditOptionalRef<Zalsabex.Broker.Api.PerformanceGrouping> target = (Zalsabex.Broker.Api.EditOptionalRef<Zalsabex.Broker.Api.PerformanceGrouping>)obj;
        int id;
        // Reading stops at id 0; ids are translated through props, and local ids outside 1 to 5
        // are skipped through the mapping.
        while ((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            Zalsabex.Broker.Remoting.PropertyMapping prop = props[id];
            switch (prop.LocalId)
            {
                case 1:
                    target.ClearBaseValue = RemotingUtils.ReadOptionalBoolean(r, ref pos);
                    break;
                case 2:
                    target.ClearEdits = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 3:
                    target.PreferLocalValue = RemotingUtils.ReadOptionalBoolean(r, ref pos);
                    break;
                case 4:
                    target.ClearPreferLocalValue = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 5:
                    // GetObject resolves the object from the stream; a result of another type
                    // makes the cast throw InvalidCastException.
                    target.EditValue = (Zalsabex.Broker.Api.PerformanceGrouping)(object)_cx.GetObject(r, ref pos);
                    break;
                default:
                    prop.Skip(r, ref pos);
                    break;
            }
        }
    }
    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.EditOptionalRef<Zalsabex.Broker.Api.PerformanceGrouping> source = (Zalsabex.Broker.Api.EditOptionalRef<Zalsabex.Broker.Api.PerformanceGrouping>)obj;
        // ClearBaseValue is nullable here, so an explicit false is sent while null is left out;
        // ClearEdits and ClearPreferLocalValue are sent only when true.
        if (source.ClearBaseValue.HasValue)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteOptionalBoolean(source.ClearBaseValue, stream);
        }
        if (source.ClearEdits)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteBoolean(source.ClearEdits, stream);
        }
        if (source.PreferLocalValue.HasValue)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteOptionalBoolean(source.PreferLocalValue, stream);
        }
        if (source.ClearPreferLocalValue)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteBoolean(source.ClearPreferLocalValue, stream);
        }
        // A null EditValue is omitted, which leaves the reader's current value in place.
        if (source.EditValue != null)
        {
            RemotingUtils.WriteFlexInt(5, stream);
            _cx.PutObject(source.EditValue, stream, false);
        }
        // Zero ends the field list that Populate's loop reads.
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
        // Calls are refused with NotSupported through the callback.
        cb_result((Result<byte[]>)Status.NotSupported);
    }
}
