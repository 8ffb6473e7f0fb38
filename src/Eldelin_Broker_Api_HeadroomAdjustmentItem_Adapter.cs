/*
 * Lets the remoting layer handle HeadroomAdjustmentItem objects. Create wraps a remote object id
 * in a proxy, and Populate passes incoming property bytes to that proxy. Serialize writes a local
 * item's properties as numbered tag/value pairs ending in tag 0. Call decodes one setter argument
 * and reports the outcome through a callback. Create and Populate work on proxies, while Serialize
 * and Call cast to the real item type, so each pair expects a different kind of object.
 */
using System;
using Base;
using System.IO;
using Eldelin.Broker.Remoting;
using Eldelin.Broker.Api;

public class Eldelin_Broker_Api_HeadroomAdjustmentItem_Adapter : ITypeAdapter
{
    readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_HeadroomAdjustmentItem_Adapter(IRemotingContext cx)
    {
        this._cx = cx;
    }
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_HeadroomAdjustmentItem_Proxy(this._cx, oid);
    }
    /// <summary>
    /// Only accepts objects made by Create; anything else fails the cast with InvalidCastException
    /// before any bytes are read.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var x = (Eldelin_Broker_Api_HeadroomAdjustmentItem_Proxy)obj;
        x.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, Stream stream)
    {
        // A property equal to its default is not written at all. For example, an item with
        // SupportsGainDb true, GainDb -3.0 and everything else at its default writes tag 3, true,
        // tag 7, -3.0, then tag 0.
        var x = (HeadroomAdjustmentItem)obj;
        if (x.SupportsClippingIndicator)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteBoolean(x.SupportsClippingIndicator, stream);
        }

        if (x.ClippingIndicator)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteBoolean(x.ClippingIndicator, stream);
        }

        if (x.SupportsGainDb)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteBoolean(x.SupportsGainDb, stream);
        }

        // A value of -0.0 compares equal to 0d and is skipped, while NaN is unequal to everything
        // and is written.
        if (x.MinGainDb != 0d)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteDouble(x.MinGainDb, stream);
        }

        if (x.MaxGainDb != 0d)
        {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteDouble(x.MaxGainDb, stream);
        }

        if (x.GainDbStep != 0d)
        {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteDouble(x.GainDbStep, stream);
        }

        if (x.GainDb != 0d)
        {
            RemotingUtils.WriteFlexInt(7, stream);
            RemotingUtils.WriteDouble(x.GainDb, stream);
        }

        // End of properties
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        var x = (HeadroomAdjustmentItem)obj;
        // The argument is read from r starting at pos, and the ref moves pos past it. Call returns
        // once the setter is invoked, and cb_result runs only when the setter calls back, with
        // empty bytes on success.
        switch (methodid)
        {
            case (int)Eldelin.Broker.Api.HeadroomAdjustmentItem.MethodId.SETCLIPPINGINDICATOR:
            {
                var value = RemotingUtils.ReadBoolean(r, ref pos);
                x.SetClippingIndicator(value, result 
                    =>
                    {
                        if (result.IsSuccess)
                            cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                        else
                            cb_result(new Result<byte[]>(result));
                    });
                break;
            }
            case (int)Eldelin.Broker.Api.HeadroomAdjustmentItem.MethodId.SETGAINDB:
            {
                var value = RemotingUtils.ReadDouble(r, ref pos);
                x.SetGainDb(value, result 
                    =>
                    {
                        if (result.IsSuccess)
                            cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                        else
                            cb_result(new Result<byte[]>(result));
                    });
                break;
            }

            default:
                // Thrown before any callback, so cb_result is never invoked for an unknown id.
                throw new Eldelin.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
        }
    }
}
