/*
 * Client-side calls on a remote library object, one per numbered remote method (725 to 734). Each
 * call posts work onto `_cx` and encodes its arguments into a `MemoryStream`. It then sends them
 * with `CallMethod` to the object identified by `_oid` and decodes the reply bytes into lite
 * objects or lists. Outcomes are wrapped in a `Result` and handed to `clientcx.Post`, the context
 * received by the outer post, rather than invoked on the spot. Lists use one framing in both
 * directions: a length prefix, an element count, then the elements in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Eldelin;
using Eldelin.Concurrency;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;
using Base;
using Zalsabex.Broker.Api;

public partial class Eldelin_Broker_Api_Library_Proxy : SharedObject<Eldelin_Broker_Api_Library_Proxy,RemotingThread>, 
    IReferenceTypeProxy, 
    Library 
{
    /// <summary>
    /// Sends the long id as the only argument to method 725, reads one object from the reply and
    /// casts it to `PerformerLite`. When `cb_result` is null the request is still sent, but the
    /// outcome is discarded.
    /// </summary>
    public void GetPerformer(long performerid, ResultCallback<PerformerLite> cb_result)
    {
        // The argument encoding and the call run inside this posted lambda, so they happen after
        // `_cx` runs it, not during `GetPerformer`. The `clientcx` parameter is captured here and
        // later used to deliver the result.
        _cx.Post((ClientContext clientcx) => 
        {
            // `ToArray` copies the buffered bytes into a new array, so disposing the stream at the
            // end of this block does not affect the payload handed to `CallMethod`.
            using (var args = new MemoryStream())
            {
                 RemotingUtils.WriteLong(performerid, args);
                 
                _cx.CallMethod(_oid, 725, args.ToArray(), result => 
                {
                if (result.IsSuccess)
                {
                    // `i` is the read cursor into `resultBytes`. It is passed by ref so each
                    // `GetObject` or `Read` call moves it past exactly what it consumed.
                    var i=0;
                    var resultBytes = result.Value;
                    
                    // A reply object of another type makes the cast throw `InvalidCastException`,
                    // while a null object casts to null and is delivered as a successful null
                    // result.
                    var ret = (PerformerLite)_cx.GetObject(resultBytes, ref i);
                    
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result<PerformerLite>(ret)));
                }
                else
                {
                    // Nothing is decoded on failure. The received result is passed to the `Result`
                    // constructor instead of a value.
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result<PerformerLite>(result)));
                }
                });
            }
        });
    }
    
    /// <summary>
    /// Same flow as the id overload, but the argument is a whole `PerformerBase` written by
    /// `PutObject` with the flag false, and the target is method 726.
    /// </summary>
    public void GetPerformer(PerformerBase performerid, ResultCallback<PerformerLite> cb_result)
    {
        _cx.Post((ClientContext clientcx) => 
        {
            using (var args = new MemoryStream())
            {
                 _cx.PutObject(performerid, args, false);
                 
                _cx.CallMethod(_oid, 726, args.ToArray(), result => 
                {
                if (result.IsSuccess)
                {
                    var i=0;
                    var resultBytes = result.Value;
                    
                    var ret = (PerformerLite)_cx.GetObject(resultBytes, ref i);
                    
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result<PerformerLite>(ret)));
                }
                else
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result<PerformerLite>(result)));
                }
                });
            }
        });
    }
    
    /// <summary>
    /// Batch lookup through method 727. Ids are written as one length-prefixed block, and the reply
    /// is decoded into a list in the order the elements appear.
    /// </summary>
    public void PerformerLite(IEnumerable<long> performerids, ResultCallback<IList<PerformerLite>> cb_result)
    {
        _cx.Post((ClientContext clientcx) => 
        {
            using (var args = new MemoryStream())
            {
                 // `BeginLengthPrefix` returns the position where the prefix goes, and
                 // `EndLengthPrefix` below fills it in once the block is complete. For three ids
                 // the block holds the count 3 followed by three longs.
                 var lengthsAt = RemotingUtils.BeginLengthPrefix(args);
                 
                     // `performerids` is enumerated twice, once by `Count` and once by the
                     // `foreach`, so it must yield the same items both times for the written count
                     // to match. A null sequence throws `ArgumentNullException` here.
                     RemotingUtils.WriteInteger(performerids.Count(), args);
                    
                    foreach (var item in performerids)
                    {
                          RemotingUtils.WriteLong(item, args);
                        }
                    
                 RemotingUtils.EndLengthPrefix(args, lengthsAt);
            
                _cx.CallMethod(_oid, 727, args.ToArray(), result => 
                {
                if (result.IsSuccess)
                {
                    var i=0;
                    var resultBytes = result.Value;
                    
                     // The first integer of the reply is read only to advance `i`. The second one,
                     // read next, is the number of elements that follow.
                     RemotingUtils.ReadInteger(resultBytes, ref i);
                     var ret_count = RemotingUtils.ReadInteger(resultBytes, ref i);
                     
                    // The count is used as the list capacity, so a negative count throws
                    // `ArgumentOutOfRangeException`. A count of zero skips the loop and delivers
                    // an empty list.
                    IList<PerformerLite> ret = new List<PerformerLite>(ret_count);
                    for (var ret_i = 0; ret_i < ret_count; ret_i++)
                    {
                        // Elements are decoded one after another from the shared cursor, so each
                        // `GetObject` must consume exactly its own bytes for the next one to start
                        // at the right place.
                        var ret_element =(PerformerLite)_cx.GetObject(resultBytes, ref i);
                        ret.Add(ret_element);
                    }
                    
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<PerformerLite>>(ret)));
                }
                else
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<PerformerLite>>(result)));
                }
                });
            }
        });
    }
    
    /// <summary>
    /// Batch form taking `PerformerBase` objects for method 728. Each item goes through `PutObject`
    /// inside the same length-prefix and count framing used by the long-id batch.
    /// </summary>
    public void PerformerLite(IEnumerable<PerformerBase> performerids, ResultCallback<IList<PerformerLite>> cb_result)
    {
        _cx.Post((ClientContext clientcx) => 
        {
            using (var args = new MemoryStream())
            {
                 var lengthsAt = RemotingUtils.BeginLengthPrefix(args);
                 
                     RemotingUtils.WriteInteger(performerids.Count(), args);
                    
                    foreach (var item in performerids)
                    {
                         _cx.PutObject(item, args, false);
                        }
                    
                 RemotingUtils.EndLengthPrefix(args, lengthsAt);
            
                _cx.CallMethod(_oid, 728, args.ToArray(), result => 
                {
                if (result.IsSuccess)
                {
                    var i=0;
                    var resultBytes = result.Value;
                    
                     RemotingUtils.ReadInteger(resultBytes, ref i);
                     var ret_count = RemotingUtils.ReadInteger(resultBytes, ref i);
                     
                    IList<PerformerLite> ret = new List<PerformerLite>(ret_count);
                    for (var ret_i = 0; ret_i < ret_count; ret_i++)
                    {
                        var ret_element =(PerformerLite)_cx.GetObject(resultBytes, ref i);
                        ret.Add(ret_element);
                    }
                    
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<PerformerLite>>(ret)));
                }
                else
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<PerformerLite>>(result)));
                }
                });
            }
        });
    }
    
    /// <summary>
    /// Fetches one `WorkLite` by long id through method 729, decoding the reply the same way as
    /// `GetPerformer`.
    /// </summary>
    public void GetWork(long workid, ResultCallback<WorkLite> cb_result)
    {
        _cx.Post((ClientContext clientcx) => 
        {
            using (var args = new MemoryStream())
            {
                 RemotingUtils.WriteLong(workid, args);
                 
                _cx.CallMethod(_oid, 729, args.ToArray(), result => 
                {
                if (result.IsSuccess)
                {
                    var i=0;
                    var resultBytes = result.Value;
                    
                    var ret = (WorkLite)_cx.GetObject(resultBytes, ref i);
                    
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result<WorkLite>(ret)));
                }
                else
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result<WorkLite>(result)));
                }
                });
            }
        });
    }
    
    /// <summary>
    /// Object form of the work lookup: the `WorkBase` is written with `PutObject` and sent to
    /// method 730.
    /// </summary>
    public void GetWork(WorkBase workid, ResultCallback<WorkLite> cb_result)
    {
        _cx.Post((ClientContext clientcx) => 
        {
            using (var args = new MemoryStream())
            {
                 _cx.PutObject(workid, args, false);
                 
                _cx.CallMethod(_oid, 730, args.ToArray(), result => 
                {
                if (result.IsSuccess)
                {
                    var i=0;
                    var resultBytes = result.Value;
                    
                    var ret = (WorkLite)_cx.GetObject(resultBytes, ref i);
                    
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result<WorkLite>(ret)));
                }
                else
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result<WorkLite>(result)));
                }
                });
            }
        });
    }
    
    /// <summary>
    /// Batch work lookup by long ids through method 731. Like the performer batch, `workids` is
    /// enumerated twice and must stay stable between the count and the loop.
    /// </summary>
    public void WorkLite(IEnumerable<long> workids, ResultCallback<IList<WorkLite>> cb_result)
    {
        _cx.Post((ClientContext clientcx) => 
        {
            using (var args = new MemoryStream())
            {
                 var lengthsAt = RemotingUtils.BeginLengthPrefix(args);
                 
                     RemotingUtils.WriteInteger(workids.Count(), args);
                    
                    foreach (var item in workids)
                    {
                          RemotingUtils.WriteLong(item, args);
                        }
                    
                 RemotingUtils.EndLengthPrefix(args, lengthsAt);
            
                _cx.CallMethod(_oid, 731, args.ToArray(), result => 
                {
                if (result.IsSuccess)
                {
                    var i=0;
                    var resultBytes = result.Value;
                    
                     RemotingUtils.ReadInteger(resultBytes, ref i);
                     var ret_count = RemotingUtils.ReadInteger(resultBytes, ref i);
                     
                    IList<WorkLite> ret = new List<WorkLite>(ret_count);
                    for (var ret_i = 0; ret_i < ret_count; ret_i++)
                    {
                        var ret_element =(WorkLite)_cx.GetObject(resultBytes, ref i);
                        ret.Add(ret_element);
                    }
                    
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<WorkLite>>(ret)));
                }
                else
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<WorkLite>>(result)));
                }
                });
            }
        });
    }
    
    /// <summary>
    /// Batch work lookup for `WorkBase` objects through method 732, with the same request and reply
    /// framing as the other batch calls.
    /// </summary>
    public void WorkLite(IEnumerable<WorkBase> workids, ResultCallback<IList<WorkLite>> cb_result)
    {
        _cx.Post((ClientContext clientcx) => 
        {
            using (var args = new MemoryStream())
            {
                 var lengthsAt = RemotingUtils.BeginLengthPrefix(args);
                 
                     RemotingUtils.WriteInteger(workids.Count(), args);
                    
                    foreach (var item in workids)
                    {
                         _cx.PutObject(item, args, false);
                        }
                    
                 RemotingUtils.EndLengthPrefix(args, lengthsAt);
            
                _cx.CallMethod(_oid, 732, args.ToArray(), result => 
                {
                if (result.IsSuccess)
                {
                    var i=0;
                    var resultBytes = result.Value;
                    
                     RemotingUtils.ReadInteger(resultBytes, ref i);
                     var ret_count = RemotingUtils.ReadInteger(resultBytes, ref i);
                     
                    IList<WorkLite> ret = new List<WorkLite>(ret_count);
                    for (var ret_i = 0; ret_i < ret_count; ret_i++)
                    {
                        var ret_element =(WorkLite)_cx.GetObject(resultBytes, ref i);
                        ret.Add(ret_element);
                    }
                    
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<WorkLite>>(ret)));
                }
                else
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<WorkLite>>(result)));
                }
                });
            }
        });
    }
    
    /// <summary>
    /// Sends a length-prefixed list of `Sooid` values to method 733 and receives a list of pairs,
    /// each combining a `Sooid` with a long.
    /// </summary>
    public void TrackDuration(IEnumerable<Sooid> trackids, ResultCallback<IList<Tuple<Sooid,long>>> cb_result)
    {
        _cx.Post((ClientContext clientcx) => 
        {
            using (var args = new MemoryStream())
            {
                 var lengthsAt = RemotingUtils.BeginLengthPrefix(args);
                 
                     RemotingUtils.WriteInteger(trackids.Count(), args);
                    
                    foreach (var item in trackids)
                    {
                          // Each id is written with `WriteSooid`, which the reply side mirrors
                          // with `ReadSooid`.
                          RemotingUtils.WriteSooid(item, args);
                        }
                    
                 RemotingUtils.EndLengthPrefix(args, lengthsAt);
            
                _cx.CallMethod(_oid, 733, args.ToArray(), result => 
                {
                if (result.IsSuccess)
                {
                    var i=0;
                    var resultBytes = result.Value;
                    
                     RemotingUtils.ReadInteger(resultBytes, ref i);
                     var ret_count = RemotingUtils.ReadInteger(resultBytes, ref i);
                     
                    IList<Tuple<Sooid,long>> ret = new List<Tuple<Sooid,long>>(ret_count);
                    for (var ret_i = 0; ret_i < ret_count; ret_i++)
                    {
                         // Each pair in the reply is preceded by its own integer, which is read
                         // only to skip it before the two fields.
                         RemotingUtils.ReadInteger(resultBytes, ref i);
                        // C# evaluates arguments left to right, so the `Sooid` is read before the
                        // long, matching their order in the reply bytes.
                        var ret_element =Tuple.Create(RemotingUtils.ReadSooid(resultBytes, ref i),RemotingUtils.ReadLong(resultBytes, ref i));
                        ret.Add(ret_element);
                    }
                    
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<Tuple<Sooid,long>>>(ret)));
                }
                else
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<Tuple<Sooid,long>>>(result)));
                }
                });
            }
        });
    }
    
    /// <summary>
    /// Sends a single `AlbumBase` to method 734 and receives a list of `TrackLite`. The request has
    /// no length prefix because it carries one object, while the reply uses the list layout.
    /// </summary>
    public void LoadSources(AlbumBase album, ResultCallback<IList<TrackLite>> cb_result)
    {
        _cx.Post((ClientContext clientcx) => 
        {
            using (var args = new MemoryStream())
            {
                 _cx.PutObject(album, args, false);
                 
                _cx.CallMethod(_oid, 734, args.ToArray(), result => 
                {
                if (result.IsSuccess)
                {
                    var i=0;
                    var resultBytes = result.Value;
                    
                     // As in the batch calls, the leading integer is skipped and the next one
                     // gives how many `TrackLite` objects follow.
                     RemotingUtils.ReadInteger(resultBytes, ref i);
                     var ret_count = RemotingUtils.ReadInteger(resultBytes, ref i);
                     
                    IList<TrackLite> ret = new List<TrackLite>(ret_count);
                    for (var ret_i = 0; ret_i < ret_count; ret_i++)
                    {
                        var ret_element =(TrackLite)_cx.GetObject(resultBytes, ref i);
                        ret.Add(ret_element);
                    }
                    
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<TrackLite>>(ret)));
                }
                else
                {
                    // On failure the callback receives a `Result` built from the failed reply, and
                    // no tracks are read.
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<TrackLite>>(result)));
                }
                });
            }
        });
    }
}
