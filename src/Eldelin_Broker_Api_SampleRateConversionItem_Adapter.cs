/*
 * Lets the remoting layer handle SampleRateConversionItem objects. Create and Populate manage
 * proxies for remote ids, Serialize writes a local item's 26 properties as numbered tag/value
 * pairs ending in tag 0, and Call routes nine setter method ids to the item. Several settings are
 * written as three separate tags: a Supports flag, a set of supported values handed to the
 * context's PutObject, and the current value. Setter calls decode one argument from the request
 * bytes, invoke the item's setter, and report success or failure through cb_result once the setter
 * calls back.
 */
using System;
using Base;
using System.IO;
using Eldelin.Broker.Remoting;
using Eldelin.Broker.Api;

public class Eldelin_Broker_Api_SampleRateConversionItem_Adapter : ITypeAdapter
{
    readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_SampleRateConversionItem_Adapter(IRemotingContext cx)
    {
        this._cx = cx;
    }
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_SampleRateConversionItem_Proxy(this._cx, oid);
    }
    /// <summary>
    /// Expects the proxy made by Create. A local SampleRateConversionItem passed here fails the
    /// cast, just as a proxy would fail the cast in Serialize.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var x = (Eldelin_Broker_Api_SampleRateConversionItem_Proxy)obj;
        x.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj, Stream stream)
    {
        // Each property is written only when it differs from its type's default: false, null, 0 or
        // 0d. For example, an item with only SupportsDsdOutputRate true and DsdOutputRate 128
        // writes tag 16, true, tag 18, 128, then tag 0; a current rate of 0 would leave tag 18
        // out.
        var x = (SampleRateConversionItem)obj;
        if (x.SupportsSRCFilterType)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteBoolean(x.SupportsSRCFilterType, stream);
        }

        // Supported-value sets are passed to _cx.PutObject rather than written element by element.
        // The tag is written first, so the context's output directly follows it in the stream.
        if (x.SupportedSRCFilterType != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(x.SupportedSRCFilterType, stream, false);
        }

        if (x.SRCFilterType != null)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteString(x.SRCFilterType, stream);
        }

        if (x.SupportsDSDModulator)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteBoolean(x.SupportsDSDModulator, stream);
        }

        if (x.SupportedDSDModulator != null)
        {
            RemotingUtils.WriteFlexInt(5, stream);
            _cx.PutObject(x.SupportedDSDModulator, stream, false);
        }

        if (x.DSDModulator != null)
        {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteString(x.DSDModulator, stream);
        }

        if (x.SupportsParallelDSDModulator)
        {
            RemotingUtils.WriteFlexInt(7, stream);
            RemotingUtils.WriteBoolean(x.SupportsParallelDSDModulator, stream);
        }

        // ParallelDSDModulator and AllowDSDProcessing are plain booleans, so a false value leaves
        // no entry, the same as an unset one. Only true produces tags 8 and 10.
        if (x.ParallelDSDModulator)
        {
            RemotingUtils.WriteFlexInt(8, stream);
            RemotingUtils.WriteBoolean(x.ParallelDSDModulator, stream);
        }

        if (x.SupportsAllowDSDProcessing)
        {
            RemotingUtils.WriteFlexInt(9, stream);
            RemotingUtils.WriteBoolean(x.SupportsAllowDSDProcessing, stream);
        }

        if (x.AllowDSDProcessing)
        {
            RemotingUtils.WriteFlexInt(10, stream);
            RemotingUtils.WriteBoolean(x.AllowDSDProcessing, stream);
        }

        if (x.SupportsSampleRateConversionMode)
        {
            RemotingUtils.WriteFlexInt(11, stream);
            RemotingUtils.WriteBoolean(x.SupportsSampleRateConversionMode, stream);
        }

        if (x.SupportedSampleRateConversionModes != null)
        {
            RemotingUtils.WriteFlexInt(12, stream);
            _cx.PutObject(x.SupportedSampleRateConversionModes, stream, false);
        }

        if (x.SampleRateConversionMode != null)
        {
            RemotingUtils.WriteFlexInt(13, stream);
            RemotingUtils.WriteString(x.SampleRateConversionMode, stream);
        }

        if (x.SupportsSampleRateConversionRules)
        {
            RemotingUtils.WriteFlexInt(14, stream);
            RemotingUtils.WriteBoolean(x.SupportsSampleRateConversionRules, stream);
        }

        // SampleRateConversionRules is sent under tag 15 with no separate current-value tag,
        // unlike the neighbouring groups.
        if (x.SampleRateConversionRules != null)
        {
            RemotingUtils.WriteFlexInt(15, stream);
            _cx.PutObject(x.SampleRateConversionRules, stream, false);
        }

        if (x.SupportsDsdOutputRate)
        {
            RemotingUtils.WriteFlexInt(16, stream);
            RemotingUtils.WriteBoolean(x.SupportsDsdOutputRate, stream);
        }

        if (x.SupportedDsdOutputRates != null)
        {
            RemotingUtils.WriteFlexInt(17, stream);
            _cx.PutObject(x.SupportedDsdOutputRates, stream, false);
        }

        // DsdOutputRate is an integer compared against 0 and written with WriteInteger, matching
        // the ReadInteger in the SETDSDOUTPUTRATE case.
        if (x.DsdOutputRate != 0)
        {
            RemotingUtils.WriteFlexInt(18, stream);
            RemotingUtils.WriteInteger(x.DsdOutputRate, stream);
        }

        if (x.SupportsDsdOutputGainAdjustmentDb)
        {
            RemotingUtils.WriteFlexInt(19, stream);
            RemotingUtils.WriteBoolean(x.SupportsDsdOutputGainAdjustmentDb, stream);
        }

        // Supported gain adjustments go through PutObject like the other supported-value sets,
        // whereas the current adjustment under tag 21 is written as a raw double.
        if (x.SupportedDsdOutputGainAdjustmentDb != null)
        {
            RemotingUtils.WriteFlexInt(20, stream);
            _cx.PutObject(x.SupportedDsdOutputGainAdjustmentDb, stream, false);
        }

        if (x.DsdOutputGainAdjustmentDb != 0d)
        {
            RemotingUtils.WriteFlexInt(21, stream);
            RemotingUtils.WriteDouble(x.DsdOutputGainAdjustmentDb, stream);
        }

        if (x.SupportsDsdToPcmFilter)
        {
            RemotingUtils.WriteFlexInt(22, stream);
            RemotingUtils.WriteBoolean(x.SupportsDsdToPcmFilter, stream);
        }

        // In this group the current filter (tag 23) comes before its supported values (tag 24),
        // the reverse of the supported-then-current order used by the other groups.
        if (x.DsdToPcmFilter != null)
        {
            RemotingUtils.WriteFlexInt(23, stream);
            RemotingUtils.WriteString(x.DsdToPcmFilter, stream);
        }

        if (x.SupportedDsdToPcmFilterValues != null)
        {
            RemotingUtils.WriteFlexInt(24, stream);
            _cx.PutObject(x.SupportedDsdToPcmFilterValues, stream, false);
        }

        if (x.SupportsDsdToPcmGain)
        {
            RemotingUtils.WriteFlexInt(25, stream);
            RemotingUtils.WriteBoolean(x.SupportsDsdToPcmGain, stream);
        }

        // A gain of exactly 0 or -0.0 is skipped; NaN is not equal to 0d and is written.
        if (x.DsdToPcmGain != 0d)
        {
            RemotingUtils.WriteFlexInt(26, stream);
            RemotingUtils.WriteDouble(x.DsdToPcmGain, stream);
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
        var x = (SampleRateConversionItem)obj;
        // Every case reads one argument from r at pos, with the ref leaving pos just past it, then
        // calls the matching setter and forwards the outcome. Call returns right after the setter
        // is invoked, so the timing of the reply depends on when the setter runs its callback.
        switch (methodid)
        {
            case (int)Eldelin.Broker.Api.SampleRateConversionItem.MethodId.SETSRCFILTERTYPE:
            {
                var value = RemotingUtils.ReadString(r, ref pos);
                x.SetSRCFilterType(value, result 
                    =>
                    {
                        // On success the reply is RemotingUtils.EmptyBytes. On failure a
                        // Result<byte[]> is built from the failed result, so the caller gets the
                        // failure instead of bytes.
                        if (result.IsSuccess)
                            cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                        else
                            cb_result(new Result<byte[]>(result));
                    });
                break;
            }
            case (int)Eldelin.Broker.Api.SampleRateConversionItem.MethodId.SETDSDMODULATOR:
            {
                var value = RemotingUtils.ReadString(r, ref pos);
                x.SetDSDModulator(value, result 
                    =>
                    {
                        if (result.IsSuccess)
                            cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                        else
                            cb_result(new Result<byte[]>(result));
                    });
                break;
            }
            case (int)Eldelin.Broker.Api.SampleRateConversionItem.MethodId.SETPARALLELDSDMODULATOR:
            {
                var value = RemotingUtils.ReadBoolean(r, ref pos);
                x.SetParallelDSDModulator(value, result 
                    =>
                    {
                        if (result.IsSuccess)
                            cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                        else
                            cb_result(new Result<byte[]>(result));
                    });
                break;
            }
            case (int)Eldelin.Broker.Api.SampleRateConversionItem.MethodId.SETALLOWDSDPROCESSING:
            {
                var value = RemotingUtils.ReadBoolean(r, ref pos);
                x.SetAllowDSDProcessing(value, result 
                    =>
                    {
                        if (result.IsSuccess)
                            cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                        else
                            cb_result(new Result<byte[]>(result));
                    });
                break;
            }
            case (int)Eldelin.Broker.Api.SampleRateConversionItem.MethodId.SETSAMPLERATECONVERSIONMODE:
            {
                var value = RemotingUtils.ReadString(r, ref pos);
                x.SetSampleRateConversionMode(value, result 
                    =>
                    {
                        if (result.IsSuccess)
                            cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                        else
                            cb_result(new Result<byte[]>(result));
                    });
                break;
            }
            case (int)Eldelin.Broker.Api.SampleRateConversionItem.MethodId.SETDSDOUTPUTRATE:
            {
                // Read as an integer, matching the WriteInteger encoding that Serialize uses for
                // DsdOutputRate.
                var value = RemotingUtils.ReadInteger(r, ref pos);
                x.SetDsdOutputRate(value, result 
                    =>
                    {
                        if (result.IsSuccess)
                            cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                        else
                            cb_result(new Result<byte[]>(result));
                    });
                break;
            }
            case (int)Eldelin.Broker.Api.SampleRateConversionItem.MethodId.SETDSDOUTPUTGAINADJUSTMENTDB:
            {
                var value = RemotingUtils.ReadDouble(r, ref pos);
                x.SetDsdOutputGainAdjustmentDb(value, result 
                    =>
                    {
                        if (result.IsSuccess)
                            cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                        else
                            cb_result(new Result<byte[]>(result));
                    });
                break;
            }
            case (int)Eldelin.Broker.Api.SampleRateConversionItem.MethodId.SETDSDTOPCMFILTER:
            {
                // The string read here is passed unchanged to SetDsdToPcmFilter. This adapter does
                // not check it against SupportedDsdToPcmFilterValues.
                var id = RemotingUtils.ReadString(r, ref pos);
                x.SetDsdToPcmFilter(id, result 
                    =>
                    {
                        if (result.IsSuccess)
                            cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                        else
                            cb_result(new Result<byte[]>(result));
                    });
                break;
            }
            case (int)Eldelin.Broker.Api.SampleRateConversionItem.MethodId.SETDSDTOPCMGAIN:
            {
                var value = RemotingUtils.ReadDouble(r, ref pos);
                x.SetDsdToPcmGain(value, result 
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
                // Reached for any id outside the nine cases. The exception is thrown before
                // cb_result is called, so whoever calls Call must handle it.
                throw new Eldelin.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
        }
    }
}
