/*
 * Lets the remoting layer handle RadianceItem objects. Create and Populate manage proxies for
 * remote ids, Serialize writes a local item's eight properties as tag/value pairs ending in tag 0,
 * and Call routes three setter method ids to the item. Collection and filter properties are not
 * written inline but handed to the context's PutObject. The filter argument of a call is read back
 * through GetObject, so both directions depend on the shared context for object encoding.
 */
using System;
using Base;
using System.IO;
using Eldelin.Broker.Remoting;
using Eldelin.Broker.Api;

public class Eldelin_Broker_Api_RadianceItem_Adapter : ITypeAdapter
{
    readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_RadianceItem_Adapter(IRemotingContext cx)
    {
        this._cx = cx;
    }
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_RadianceItem_Proxy(this._cx, oid);
    }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var x = (Eldelin_Broker_Api_RadianceItem_Proxy)obj;
        x.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, Stream stream)
    {
        var x = (RadianceItem)obj;
        // A non-null reference goes through _cx.PutObject right after its tag. A null list or
        // filter writes neither a tag nor a value.
        if (x.AvailableFilters != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(x.AvailableFilters, stream, false);
        }

        if (x.IsLicensed)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteBoolean(x.IsLicensed, stream);
        }

        if (x.SupportsMix)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteBoolean(x.SupportsMix, stream);
        }

        // A Mix of exactly 0 or -0.0 is skipped; any other value, NaN included, is written as a
        // double under tag 4.
        if (x.Mix != 0d)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteDouble(x.Mix, stream);
        }

        if (x.SupportsTargetCurve)
        {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteBoolean(x.SupportsTargetCurve, stream);
        }

        if (x.SupportedTargetCurves != null)
        {
            RemotingUtils.WriteFlexInt(6, stream);
            _cx.PutObject(x.SupportedTargetCurves, stream, false);
        }

        // An empty TargetCurve string is not null and is still written; only null is skipped.
        if (x.TargetCurve != null)
        {
            RemotingUtils.WriteFlexInt(7, stream);
            RemotingUtils.WriteString(x.TargetCurve, stream);
        }

        if (x.Filter != null)
        {
            RemotingUtils.WriteFlexInt(8, stream);
            _cx.PutObject(x.Filter, stream, false);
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
        var x = (RadianceItem)obj;
        // Each case reads its argument from r at pos, with the ref moving pos past it, and then
        // calls the setter. The reply is empty bytes on success or a result built from the
        // failure, sent only when the setter calls back.
        switch (methodid)
        {
            case (int)Eldelin.Broker.Api.RadianceItem.MethodId.SETMIX:
            {
                var value = RemotingUtils.ReadDouble(r, ref pos);
                x.SetMix(value, result 
                    =>
                    {
                        if (result.IsSuccess)
                            cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                        else
                            cb_result(new Result<byte[]>(result));
                    });
                break;
            }
            case (int)Eldelin.Broker.Api.RadianceItem.MethodId.SETTARGETCURVE:
            {
                var value = RemotingUtils.ReadString(r, ref pos);
                x.SetTargetCurve(value, result 
                    =>
                    {
                        if (result.IsSuccess)
                            cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                        else
                            cb_result(new Result<byte[]>(result));
                    });
                break;
            }
            case (int)Eldelin.Broker.Api.RadianceItem.MethodId.SETFILTER:
            {
                // GetObject decodes the filter through the context. A null passes the cast and
                // reaches SetFilter as null, while an object of another type throws
                // InvalidCastException before SetFilter runs.
                var filter = (RadianceFilter)_cx.GetObject(r, ref pos);
                x.SetFilter(filter, result 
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
                // An unknown id throws without calling cb_result.
                throw new Eldelin.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
        }
    }
}
