/*
 * Converts WorkQueryInfo values for the remoting layer. Create and Populate build and fill a proxy
 * for a remote object id. Serialize writes a local value as tag-value pairs, tags 1 to 9, closed
 * by tag 0. Call decodes a method id and its argument from r at pos and runs the matching lookup
 * on a local object. It hands the encoded reply, or the failure, to cb_result once the lookup's
 * callback fires.
 */
using System;
using System.IO;
using Base;
using Zalsabex.Broker;
using Eldelin.Broker.Api;
using Eldelin.Broker.Remoting;

public class Eldelin_Broker_Api_WorkQueryInfo_Adapter : ITypeAdapter 
{
    /// <summary>
    /// This context encodes nested objects through PutObject and is passed to each proxy that
    /// Create makes.
    /// </summary>
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_WorkQueryInfo_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_WorkQueryInfo_Proxy(_cx, oid);
    }
	/// <summary>
	/// The cast throws InvalidCastException unless obj is an
	/// Eldelin_Broker_Api_WorkQueryInfo_Proxy; the proxy reads from r and advances pos.
	/// </summary>
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
	    var h = (Eldelin_Broker_Api_WorkQueryInfo_Proxy) obj;
		h.Populate(props, initial, r, ref pos);
	}
    /// <summary>
    /// Each field is written only when set, as its flex-int tag followed by its value. The trailing
    /// 0 tag closes the record, so an object with no fields set serializes to that single 0.
    /// </summary>
    public void Serialize(object obj, Stream stream)
    {
        var h = (WorkQueryInfo)obj;
        // A count of 0 counts as unset and is not written, so it yields the same bytes as no count
        // at all; any other int goes under tag 1.
        if (h.FilteredTotalCount != default(int))
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteInteger(h.FilteredTotalCount, stream);
        }
        
        if (h.Periods != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            // Tags 2 to 9 send reference-typed members through PutObject with false as the last
            // argument, the same call this adapter uses for every nested value.
            _cx.PutObject(h.Periods, stream, false);
        }
        
        if (h.PerformanceCount != null)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            _cx.PutObject(h.PerformanceCount, stream, false);
        }
        
        if (h.CompositionDate != null)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            _cx.PutObject(h.CompositionDate, stream, false);
        }
        
        if (h.Locations != null)
        {
            RemotingUtils.WriteFlexInt(5, stream);
            _cx.PutObject(h.Locations, stream, false);
        }
        
        if (h.Composers != null)
        {
            RemotingUtils.WriteFlexInt(6, stream);
            _cx.PutObject(h.Composers, stream, false);
        }
        
        if (h.Tags != null)
        {
            RemotingUtils.WriteFlexInt(7, stream);
            _cx.PutObject(h.Tags, stream, false);
        }
        
        if (h.Forms != null)
        {
            RemotingUtils.WriteFlexInt(8, stream);
            _cx.PutObject(h.Forms, stream, false);
        }
        
        if (h.Instrumentations != null)
        {
            RemotingUtils.WriteFlexInt(9, stream);
            _cx.PutObject(h.Instrumentations, stream, false);
        }
        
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
        var h = (WorkQueryInfo) obj;
            
        switch (methodid)
        {
            // Ids 986 to 989 share one shape: read a string argument, call the lookup with it, and
            // reply through its callback. Call itself does not wait; the reply goes out whenever
            // the lookup invokes the callback.
            case 986:
                var x = RemotingUtils.ReadString(r, ref pos);
                h.GetComposers(x, result =>
                {
                    if (result.IsSuccess)
                    {
                        using (var stream = new MemoryStream())
                        {
                            // The reply body is the item count followed by each item via
                            // PutObject, wrapped in a length prefix. BeginLengthPrefix opens the
                            // prefix and EndLengthPrefix closes it with the marker lp that
                            // BeginLengthPrefix returned. For 3 composers, the body is the count 3
                            // and three encoded objects.
                            var lp = RemotingUtils.BeginLengthPrefix(stream);
                            RemotingUtils.WriteInteger(result.Value.Count, stream);
                            foreach (var item in result.Value)
                            {
                                _cx.PutObject(item, stream, false);
                            }
                            RemotingUtils.EndLengthPrefix(stream, lp);
                            cb_result(new Result<byte[]>(stream.ToArray()));
                        }
                    }
                    else
                    {
                        // A failed lookup is forwarded as a failed Result<byte[]> built from the
                        // original result, and no body is encoded.
                        cb_result(new Result<byte[]>(result));
                    }
                });
                break;
            case 987:
                var ax = RemotingUtils.ReadString(r, ref pos);
                h.GetTags(ax, result =>
                {
                    if (result.IsSuccess)
                    {
                        using (var stream = new MemoryStream())
                        {
                            var lp = RemotingUtils.BeginLengthPrefix(stream);
                            RemotingUtils.WriteInteger(result.Value.Count, stream);
                            foreach (var item in result.Value)
                            {
                                _cx.PutObject(item, stream, false);
                            }
                            RemotingUtils.EndLengthPrefix(stream, lp);
                            cb_result(new Result<byte[]>(stream.ToArray()));
                        }
                    }
                    else
                    {
                        cb_result(new Result<byte[]>(result));
                    }
                });
                break;
            case 988:
                var bx = RemotingUtils.ReadString(r, ref pos);
                h.GetForms(bx, result =>
                {
                    if (result.IsSuccess)
                    {
                        using (var stream = new MemoryStream())
                        {
                            var lp = RemotingUtils.BeginLengthPrefix(stream);
                            RemotingUtils.WriteInteger(result.Value.Count, stream);
                            foreach (var item in result.Value)
                            {
                                _cx.PutObject(item, stream, false);
                            }
                            RemotingUtils.EndLengthPrefix(stream, lp);
                            cb_result(new Result<byte[]>(stream.ToArray()));
                        }
                    }
                    else
                    {
                        cb_result(new Result<byte[]>(result));
                    }
                });
                break;
            case 989:
                var cx = RemotingUtils.ReadString(r, ref pos);
                h.GetInstrumentations(cx, result =>
                {
                    if (result.IsSuccess)
                    {
                        using (var stream = new MemoryStream())
                        {
                            var lp = RemotingUtils.BeginLengthPrefix(stream);
                            RemotingUtils.WriteInteger(result.Value.Count, stream);
                            foreach (var item in result.Value)
                            {
                                _cx.PutObject(item, stream, false);
                            }
                            RemotingUtils.EndLengthPrefix(stream, lp);
                            cb_result(new Result<byte[]>(stream.ToArray()));
                        }
                    }
                    else
                    {
                        cb_result(new Result<byte[]>(result));
                    }
                });
                break;
            // Id 990 disposes the local object and never calls cb_result.
            case 990:
                ((IDisposable)h).Dispose();
                break;
            // Any other id throws the remoting MissingMethodException instead of replying through
            // cb_result.
            default:
                throw new Eldelin.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }

    }
}
