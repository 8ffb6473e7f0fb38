/*
 * Bridges broker RadianceItem objects over the remoting layer. Serialize writes the item's fields
 * as numbered entries ended by 0 and hands the filter list, the supported curves and the current
 * filter to the context's PutObject. Create and Populate build and fill proxies for remote items.
 * Call decodes the argument for three setter ids and relays each setter's outcome through
 * cb_result.
 */
using System;
using System.IO;

using Base;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;
using Eldelin.Broker.Api;


public class Eldelin_Broker_Api_RadianceItem_Adapter : ITypeAdapter {
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_RadianceItem_Adapter(IRemotingContext cx) {
        _cx   = cx;
    }


    public object Create(long oid) {
        return new Eldelin_Broker_Api_RadianceItem_Proxy(_cx, oid);
    }


    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        Eldelin_Broker_Api_RadianceItem_Proxy _this = (Eldelin_Broker_Api_RadianceItem_Proxy)obj;
        _this.Populate(props, initial, r, ref pos);
    }


    /// <summary>
    /// Fields are numbered 1 to 8, and a field is skipped when it is null, false or zero. A Mix of
    /// exactly 0 or a false flag therefore sends nothing and looks the same on the wire as an
    /// absent field.
    /// </summary>
    public void Serialize(object obj, Stream stream) {
        Zalsabex.Broker.Api.RadianceItem _this = (Zalsabex.Broker.Api.RadianceItem)obj;

        if (_this.AvailableFilters != null)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
        if (_this.AvailableFilters != null)
            _cx.PutObject(_this.AvailableFilters, stream, false);

        if (_this.IsLicensed)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
        if (_this.IsLicensed)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(_this.IsLicensed, stream);

        if (_this.SupportsMix)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
        if (_this.SupportsMix)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(_this.SupportsMix, stream);

        if (_this.Mix != 0)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
        if (_this.Mix != 0)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(_this.Mix, stream);

        if (_this.SupportsTargetCurve)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
        if (_this.SupportsTargetCurve)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(_this.SupportsTargetCurve, stream);

        if (_this.SupportedTargetCurves != null)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream);
        if (_this.SupportedTargetCurves != null)
            _cx.PutObject(_this.SupportedTargetCurves, stream, false);

        if (_this.TargetCurve != null)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(7, stream);
        if (_this.TargetCurve != null)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(_this.TargetCurve, stream);

        if (_this.Filter != null)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(8, stream);
        if (_this.Filter != null)
            _cx.PutObject(_this.Filter, stream, false);

        // The 0 tag ends the list, which is why field numbers start at 1.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }


    public void Bind(object obj) {
    }


    public void Unbind(object obj) {
    }


    /// <summary>
    /// Arguments are read from r beginning at pos, which advances past them; the id selects both
    /// the argument type and the setter. Call returns when the setter returns, and the reply is
    /// sent only when the setter invokes its delegate.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result) {
        Zalsabex.Broker.Api.RadianceItem _this = (Zalsabex.Broker.Api.RadianceItem)obj;
        switch(methodid) {
            case 358: {
                double mix = RemotingUtils.ReadDouble(r, ref pos);
                
                // Success is answered with an empty byte payload, because the setter yields no
                // value; a failure is wrapped so that its error travels back instead.
                _this.SetMix(mix, delegate(Result result) { 
                    if (result.IsSuccess)
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    else
                        cb_result(new Result<byte[]>(result));
                });
            } break;
            case 359: {
                string value = RemotingUtils.ReadString(r, ref pos);
                
                _this.SetTargetCurve(value, delegate(Result result) { 
                    if (result.IsSuccess)
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    else
                        cb_result(new Result<byte[]>(result));
                });
            } break;
            case 360: {
                // The filter arrives as an encoded object that the context resolves. A decoded
                // object of any other type makes the cast throw, while null passes the cast.
                Zalsabex.Broker.Api.RadianceFilter filter = (Zalsabex.Broker.Api.RadianceFilter)_cx.GetObject(r, ref pos);
                
                _this.SetFilter(filter, delegate(Result result) { 
                    if (result.IsSuccess)
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    else
                        cb_result(new Result<byte[]>(result));
                });
            } break;
            // Ids outside 358 to 360 are rejected with MissingMethodException rather than ignored.
            default:
                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
