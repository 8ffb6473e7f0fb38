/*
 * Connects the server-side HeadroomAdjustmentItem to the remoting layer. Create wraps an oid in a
 * proxy that shares this adapter's context, and Populate passes incoming bytes on to that proxy.
 * Serialize writes the item's fields as tag and value pairs, and Call sends setter ids 356 and 357
 * to the item's callback-based setters. The context given to the constructor is the adapter's only
 * state, and Bind and Unbind do nothing.
 */
using System;
using System.IO;

using Base;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;


/// <summary>
/// Adapter for HeadroomAdjustmentItem; its setters are ids 356 and 357.
/// </summary>
public class Eldelin_Broker_Api_HeadroomAdjustmentItem_Adapter : ITypeAdapter {
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_HeadroomAdjustmentItem_Adapter(IRemotingContext cx) {
        _cx   = cx;
    }


    public object Create(long oid) {
        return new Eldelin_Broker_Api_HeadroomAdjustmentItem_Proxy(_cx, oid);
    }


    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        // The cast assumes obj came from Create on this adapter; any other object throws
        // InvalidCastException.
        Eldelin_Broker_Api_HeadroomAdjustmentItem_Proxy _this = (Eldelin_Broker_Api_HeadroomAdjustmentItem_Proxy)obj;
        // The proxy advances pos past what it reads, so the caller must pass the position just
        // after any earlier data.
        _this.Populate(props, initial, r, ref pos);
    }


    /// <summary>
    /// Tags run 1 to 7, then a 0 tag. A bound or step of 0 dB is not sent, so a range of, say, -12
    /// to 0 dB arrives with MaxGainDb absent and must read back as 0.
    /// </summary>
    public void Serialize(object obj, Stream stream) {
        Zalsabex.Broker.Api.HeadroomAdjustmentItem _this = (Zalsabex.Broker.Api.HeadroomAdjustmentItem)obj;

        // A false flag is never written, so the value that follows tag 1 is always true and a
        // missing tag must read as false.
        if (_this.SupportsClippingIndicator)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
        if (_this.SupportsClippingIndicator)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(_this.SupportsClippingIndicator, stream);

        if (_this.ClippingIndicator)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
        if (_this.ClippingIndicator)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(_this.ClippingIndicator, stream);

        if (_this.SupportsGainDb)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
        if (_this.SupportsGainDb)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(_this.SupportsGainDb, stream);

        // A negative zero compares equal to 0, so -0.0 dB is dropped too and reads back as plain
        // 0.
        if (_this.MinGainDb != 0)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
        if (_this.MinGainDb != 0)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(_this.MinGainDb, stream);

        if (_this.MaxGainDb != 0)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
        if (_this.MaxGainDb != 0)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(_this.MaxGainDb, stream);

        if (_this.GainDbStep != 0)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream);
        if (_this.GainDbStep != 0)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(_this.GainDbStep, stream);

        // Zero gain, the neutral setting, is the usual omitted case here.
        if (_this.GainDb != 0)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(7, stream);
        if (_this.GainDb != 0)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(_this.GainDb, stream);

        // The terminator is written even when every field was skipped, so an all-default item is
        // this single tag.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }


    public void Bind(object obj) {
    }


    public void Unbind(object obj) {
    }


    /// <summary>
    /// The arguments are read as a bool for 356 and a double for 357. A mismatch with the sender's
    /// encoding misreads the stream from pos onward.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result) {
        // The cast runs before the switch, so an object of the wrong type throws
        // InvalidCastException even for an unknown id.
        Zalsabex.Broker.Api.HeadroomAdjustmentItem _this = (Zalsabex.Broker.Api.HeadroomAdjustmentItem)obj;
        switch(methodid) {
            case 356: {
                bool value = RemotingUtils.ReadBoolean(r, ref pos);
                
                // The reply goes out from inside the setter's callback and may arrive after Call
                // returns. Success sends an empty payload, and failure passes the setter's Result
                // on.
                _this.SetClippingIndicator(value, delegate(Result result) { 
                    if (result.IsSuccess)
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    else
                        cb_result(new Result<byte[]>(result));
                });
            } break;
            case 357: {
                double value = RemotingUtils.ReadDouble(r, ref pos);
                
                _this.SetGainDb(value, delegate(Result result) { 
                    if (result.IsSuccess)
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    else
                        cb_result(new Result<byte[]>(result));
                });
            } break;
            default:
                // An unknown id throws at once instead of going through cb_result, and nothing is
                // read from r.
                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
