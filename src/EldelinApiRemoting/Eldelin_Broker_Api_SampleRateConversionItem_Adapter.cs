/*
 * Moves SampleRateConversionItem settings across the remoting boundary. Serialize emits up to 26
 * numbered fields, often as a capability flag, then the list of allowed values, then the current
 * choice, and ends with tag 0. Lists go through the context's PutObject, while scalars use the
 * RemotingUtils writers. Create and Populate manage proxies for remote items. Call maps method ids
 * 361 to 369 onto nine setters, decodes one argument for each and reports the outcome through
 * cb_result.
 */
using System;
using System.IO;

using Base;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;


public class Eldelin_Broker_Api_SampleRateConversionItem_Adapter : ITypeAdapter {
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_SampleRateConversionItem_Adapter(IRemotingContext cx) {
        _cx   = cx;
    }


    /// <summary>
    /// Every call builds a new proxy bound to the shared context and the given oid.
    /// </summary>
    public object Create(long oid) {
        return new Eldelin_Broker_Api_SampleRateConversionItem_Proxy(_cx, oid);
    }


    /// <summary>
    /// The cast requires obj to be a proxy from Create; the proxy does the decoding and advances
    /// pos.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        Eldelin_Broker_Api_SampleRateConversionItem_Proxy _this = (Eldelin_Broker_Api_SampleRateConversionItem_Proxy)obj;
        _this.Populate(props, initial, r, ref pos);
    }


    /// <summary>
    /// obj must be the broker item itself, not a proxy, and a field is written only when it is
    /// non-null, true or non-zero. For example, an item with SupportsDsdOutputRate true,
    /// DsdOutputRate 0 and everything else at its default writes tag 16, the boolean, then the
    /// closing 0. Field 18 is omitted because its value is zero.
    /// </summary>
    public void Serialize(object obj, Stream stream) {
        Zalsabex.Broker.Api.SampleRateConversionItem _this = (Zalsabex.Broker.Api.SampleRateConversionItem)obj;

        // A false flag writes nothing, so only true flags reach the stream, each as its tag
        // followed by the value true.
        if (_this.SupportsSRCFilterType)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
        if (_this.SupportsSRCFilterType)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(_this.SupportsSRCFilterType, stream);

        // Collection fields are handed to the context, which writes the object's encoding; only
        // the null check decides whether the field appears.
        if (_this.SupportedSRCFilterType != null)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
        if (_this.SupportedSRCFilterType != null)
            _cx.PutObject(_this.SupportedSRCFilterType, stream, false);

        if (_this.SRCFilterType != null)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
        if (_this.SRCFilterType != null)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(_this.SRCFilterType, stream);

        if (_this.SupportsDSDModulator)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
        if (_this.SupportsDSDModulator)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(_this.SupportsDSDModulator, stream);

        if (_this.SupportedDSDModulator != null)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
        if (_this.SupportedDSDModulator != null)
            _cx.PutObject(_this.SupportedDSDModulator, stream, false);

        if (_this.DSDModulator != null)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream);
        if (_this.DSDModulator != null)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(_this.DSDModulator, stream);

        if (_this.SupportsParallelDSDModulator)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(7, stream);
        if (_this.SupportsParallelDSDModulator)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(_this.SupportsParallelDSDModulator, stream);

        // ParallelDSDModulator is a setting rather than a capability, but it follows the same
        // rule, so false is never sent.
        if (_this.ParallelDSDModulator)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(8, stream);
        if (_this.ParallelDSDModulator)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(_this.ParallelDSDModulator, stream);

        if (_this.SupportsAllowDSDProcessing)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(9, stream);
        if (_this.SupportsAllowDSDProcessing)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(_this.SupportsAllowDSDProcessing, stream);

        if (_this.AllowDSDProcessing)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(10, stream);
        if (_this.AllowDSDProcessing)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(_this.AllowDSDProcessing, stream);

        if (_this.SupportsSampleRateConversionMode)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(11, stream);
        if (_this.SupportsSampleRateConversionMode)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(_this.SupportsSampleRateConversionMode, stream);

        if (_this.SupportedSampleRateConversionModes != null)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(12, stream);
        if (_this.SupportedSampleRateConversionModes != null)
            _cx.PutObject(_this.SupportedSampleRateConversionModes, stream, false);

        if (_this.SampleRateConversionMode != null)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(13, stream);
        if (_this.SampleRateConversionMode != null)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(_this.SampleRateConversionMode, stream);

        if (_this.SupportsSampleRateConversionRules)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(14, stream);
        if (_this.SupportsSampleRateConversionRules)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(_this.SupportsSampleRateConversionRules, stream);

        if (_this.SampleRateConversionRules != null)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(15, stream);
        if (_this.SampleRateConversionRules != null)
            _cx.PutObject(_this.SampleRateConversionRules, stream, false);

        if (_this.SupportsDsdOutputRate)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(16, stream);
        if (_this.SupportsDsdOutputRate)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(_this.SupportsDsdOutputRate, stream);

        if (_this.SupportedDsdOutputRates != null)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(17, stream);
        if (_this.SupportedDsdOutputRates != null)
            _cx.PutObject(_this.SupportedDsdOutputRates, stream, false);

        // DsdOutputRate, field 18, is the only field written with WriteInteger, and a value of 0
        // is treated as unset.
        if (_this.DsdOutputRate != 0)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(18, stream);
        if (_this.DsdOutputRate != 0)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(_this.DsdOutputRate, stream);

        if (_this.SupportsDsdOutputGainAdjustmentDb)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(19, stream);
        if (_this.SupportsDsdOutputGainAdjustmentDb)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(_this.SupportsDsdOutputGainAdjustmentDb, stream);

        if (_this.SupportedDsdOutputGainAdjustmentDb != null)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(20, stream);
        if (_this.SupportedDsdOutputGainAdjustmentDb != null)
            _cx.PutObject(_this.SupportedDsdOutputGainAdjustmentDb, stream, false);

        if (_this.DsdOutputGainAdjustmentDb != 0)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(21, stream);
        // The gain fields, 21 and 26, are doubles compared with 0. A gain of exactly 0 is not
        // sent, while any other value, however small, is written in full.
        if (_this.DsdOutputGainAdjustmentDb != 0)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(_this.DsdOutputGainAdjustmentDb, stream);

        if (_this.SupportsDsdToPcmFilter)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(22, stream);
        if (_this.SupportsDsdToPcmFilter)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(_this.SupportsDsdToPcmFilter, stream);

        // Here the current value, field 23, comes before its list of allowed values, field 24, the
        // reverse of the order in the other groups.
        if (_this.DsdToPcmFilter != null)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(23, stream);
        if (_this.DsdToPcmFilter != null)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(_this.DsdToPcmFilter, stream);

        if (_this.SupportedDsdToPcmFilterValues != null)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(24, stream);
        if (_this.SupportedDsdToPcmFilterValues != null)
            _cx.PutObject(_this.SupportedDsdToPcmFilterValues, stream, false);

        if (_this.SupportsDsdToPcmGain)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(25, stream);
        if (_this.SupportsDsdToPcmGain)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(_this.SupportsDsdToPcmGain, stream);

        if (_this.DsdToPcmGain != 0)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(26, stream);
        if (_this.DsdToPcmGain != 0)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteDouble(_this.DsdToPcmGain, stream);

        // Writing 0 last gives the receiver an end marker even for an item whose fields were all
        // skipped and would otherwise produce no bytes.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }


    public void Bind(object obj) {
    }


    public void Unbind(object obj) {
    }


    /// <summary>
    /// The id chooses both how the single argument is decoded from r at pos and which setter
    /// receives it, and pos is advanced past the argument. Call returns once the setter returns,
    /// and the reply is sent only when the setter invokes the delegate passed to it.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result) {
        Zalsabex.Broker.Api.SampleRateConversionItem _this = (Zalsabex.Broker.Api.SampleRateConversionItem)obj;
        switch(methodid) {
            // Ids 363 and 364 decode booleans, 366 an integer, 367 and 369 doubles, and the rest
            // strings. Each reader must match the caller's encoding, since pos advances by
            // whatever that reader consumes.
            case 361: {
                string srcFilterType = RemotingUtils.ReadString(r, ref pos);
                
                // On success the caller gets an empty byte array, because the setter yields no
                // value; on failure the Result is wrapped so its error reaches the caller. The
                // other cases repeat this mapping.
                _this.SetSRCFilterType(srcFilterType, delegate(Result result) { 
                    if (result.IsSuccess)
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    else
                        cb_result(new Result<byte[]>(result));
                });
            } break;
            case 362: {
                string dsdModulator = RemotingUtils.ReadString(r, ref pos);
                
                _this.SetDSDModulator(dsdModulator, delegate(Result result) { 
                    if (result.IsSuccess)
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    else
                        cb_result(new Result<byte[]>(result));
                });
            } break;
            case 363: {
                bool parallelDsdModulator = RemotingUtils.ReadBoolean(r, ref pos);
                
                _this.SetParallelDSDModulator(parallelDsdModulator, delegate(Result result) { 
                    if (result.IsSuccess)
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    else
                        cb_result(new Result<byte[]>(result));
                });
            } break;
            case 364: {
                bool value = RemotingUtils.ReadBoolean(r, ref pos);
                
                _this.SetAllowDSDProcessing(value, delegate(Result result) { 
                    if (result.IsSuccess)
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    else
                        cb_result(new Result<byte[]>(result));
                });
            } break;
            case 365: {
                string sampleRateConversionMode = RemotingUtils.ReadString(r, ref pos);
                
                _this.SetSampleRateConversionMode(sampleRateConversionMode, delegate(Result result) { 
                    if (result.IsSuccess)
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    else
                        cb_result(new Result<byte[]>(result));
                });
            } break;
            case 366: {
                int rate = RemotingUtils.ReadInteger(r, ref pos);
                
                _this.SetDsdOutputRate(rate, delegate(Result result) { 
                    if (result.IsSuccess)
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    else
                        cb_result(new Result<byte[]>(result));
                });
            } break;
            case 367: {
                double dsdOutputGainAdjustmentDb = RemotingUtils.ReadDouble(r, ref pos);
                
                _this.SetDsdOutputGainAdjustmentDb(dsdOutputGainAdjustmentDb, delegate(Result result) { 
                    if (result.IsSuccess)
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    else
                        cb_result(new Result<byte[]>(result));
                });
            } break;
            case 368: {
                string id = RemotingUtils.ReadString(r, ref pos);
                
                // The string is passed straight to SetDsdToPcmFilter; this adapter does not
                // compare it with SupportedDsdToPcmFilterValues.
                _this.SetDsdToPcmFilter(id, delegate(Result result) { 
                    if (result.IsSuccess)
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    else
                        cb_result(new Result<byte[]>(result));
                });
            } break;
            case 369: {
                double value = RemotingUtils.ReadDouble(r, ref pos);
                
                _this.SetDsdToPcmGain(value, delegate(Result result) { 
                    if (result.IsSuccess)
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    else
                        cb_result(new Result<byte[]>(result));
                });
            } break;
            // Any id outside 361 to 369 throws MissingMethodException before a setter runs, so
            // cb_result is never called for it.
            default:
                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
