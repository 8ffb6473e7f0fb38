/*
 * Forwards library queries about a performer to a remote object and delivers the decoded reply to
 * the caller's callback. Every method follows the same path: it posts work to _cx, serializes its
 * arguments into a memory buffer, and calls _cx.CallMethod with _oid and a per-method number. It
 * then decodes the reply bytes and posts the callback back through the ClientContext handed to the
 * posted delegate. The methods differ only in that number, in the reply type they cast to, and,
 * for GetPerformerAlsoFrom1, in one extra string argument. None of them returns a value; the
 * outcome reaches the caller only through cb_result.
 */
using System.IO;
using System.Linq;
using Eldelin.Broker;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;
using Zalsabex.Broker.Api;
using Base;

public partial class Eldelin_Broker_Api_Library_Proxy : SharedObject<Eldelin_Broker_Api_Library_Proxy, RemotingThread>, IReferenceTypeProxy, Library
{
    /// <summary>
    /// The method returns as soon as it has posted; the outcome arrives later through cb_result as
    /// a Result holding either the decoded list or the failed reply. Passing null for cb_result
    /// still sends the request but drops the outcome.
    /// </summary>
    public void GetPerformerPlusAppearances(PerformerLite performer, Sooid profileid, ResultCallback<DataList<PerformerWithExtras>> cb_result)
    {
        // Serialization and the remote call happen inside the posted delegate, so they run when
        // _cx processes the post, not on the caller's stack. clientcx is captured here so the
        // reply can be routed back through it.
        _cx.Post(delegate(ClientContext clientcx)
        {
            // The buffer is disposed when this block ends, which can be before the reply arrives.
            // CallMethod therefore receives ms.ToArray(), a separate copy of the bytes, rather
            // than the stream itself.
            using (var ms = new MemoryStream())
            {
                // Arguments are appended in parameter order, performer first and then profileid.
                // The request is just these bytes concatenated, so reordering or inserting a write
                // moves every later value in the payload.
                _cx.PutObject((object)performer, ms, false);
                RemotingUtils.WriteSooid(profileid, ms);
                // The number 642 is all that distinguishes this request from the next two methods.
                // The completion delegate receives a Result of raw bytes.
                _cx.CallMethod(_oid, 642, ms.ToArray(), delegate(Result<byte[]> result)
                {
                    if(result.IsSuccess)
                    {
                        // Decoding starts at offset 0 of the reply. r is passed by ref so
                        // GetObject can move it, though nothing reads it afterward.
                        var r = 0;
                        var v = result.Value;
                        // The cast requires the decoded object to be a DataList of
                        // PerformerWithExtras. If it is any other type, the cast throws inside the
                        // completion delegate and cb_result is never posted.
                        var ret = (DataList<PerformerWithExtras>)_cx.GetObject(v, ref r);
                        // The callback is posted to clientcx instead of being called here, so
                        // cb_result runs through the caller's client context rather than inside
                        // the CallMethod completion. ret is captured by the posted delegate.
                        if (cb_result != null) clientcx.Post(delegate() { cb_result(new Result<DataList<PerformerWithExtras>>(ret));  });
                    }
                    else
                    {
                        // On failure no decoding is attempted. The typed Result is built from the
                        // failed byte result, so cb_result sees a failure instead of a value.
                        if(cb_result != null) clientcx.Post(delegate() { cb_result(new Result<DataList<PerformerWithExtras>>(result));  });
                    }
                });
            }
        });
    }

    /// <summary>
    /// This method has the same signature, argument layout and reply type as
    /// GetPerformerPlusAppearances. Only the number passed to CallMethod differs, 643 here.
    /// </summary>
    public void GetPerformerAppearances(PerformerLite performer, Sooid profileid, ResultCallback<DataList<PerformerWithExtras>> cb_result)
    {
        _cx.Post(delegate(ClientContext clientcx)
        {
            using (var ms = new MemoryStream())
            {
                _cx.PutObject((object)performer, ms, false);
                RemotingUtils.WriteSooid(profileid, ms);
                _cx.CallMethod(_oid, 643, ms.ToArray(), delegate(Result<byte[]> result)
                {
                    if(result.IsSuccess)
                    {
                        var r = 0;
                        var v = result.Value;
                        var ret = (DataList<PerformerWithExtras>)_cx.GetObject(v, ref r);
                        if (cb_result != null) clientcx.Post(delegate() { cb_result(new Result<DataList<PerformerWithExtras>>(ret));  });
                    }
                    else
                    {
                        if(cb_result != null) clientcx.Post(delegate() { cb_result(new Result<DataList<PerformerWithExtras>>(result));  });
                    }
                });
            }
        });
    }

    /// <summary>
    /// This is identical to GetPerformerAppearances except that it sends 644. Both give callers the
    /// same reply type and the same callback behaviour.
    /// </summary>
    public void GetPerformerAppearances1(PerformerLite performer, Sooid profileid, ResultCallback<DataList<PerformerWithExtras>> cb_result)
    {
        _cx.Post(delegate(ClientContext clientcx)
        {
            using (var ms = new MemoryStream())
            {
                _cx.PutObject((object)performer, ms, false);
                RemotingUtils.WriteSooid(profileid, ms);
                _cx.CallMethod(_oid, 644, ms.ToArray(), delegate(Result<byte[]> result)
                {
                    if(result.IsSuccess)
                    {
                        var r = 0;
                        var v = result.Value;
                        var ret = (DataList<PerformerWithExtras>)_cx.GetObject(v, ref r);
                        if (cb_result != null) clientcx.Post(delegate() { cb_result(new Result<DataList<PerformerWithExtras>>(ret));  });
                    }
                    else
                    {
                        if(cb_result != null) clientcx.Post(delegate() { cb_result(new Result<DataList<PerformerWithExtras>>(result));  });
                    }
                });
            }
        });
    }

    /// <summary>
    /// Sends the same performer and profileid payload with number 645 and expects a DataList of
    /// WorkLite back. A reply of another type makes the cast below throw.
    /// </summary>
    public void GetWorksByPerformer(PerformerLite performer, Sooid profileid, ResultCallback<DataList<WorkLite>> cb_result)
    {
        _cx.Post(delegate(ClientContext clientcx)
        {
            using (var ms = new MemoryStream())
            {
                _cx.PutObject((object)performer, ms, false);
                RemotingUtils.WriteSooid(profileid, ms);
                _cx.CallMethod(_oid, 645, ms.ToArray(), delegate(Result<byte[]> result)
                {
                    if(result.IsSuccess)
                    {
                        var r = 0;
                        var v = result.Value;
                        var ret = (DataList<WorkLite>)_cx.GetObject(v, ref r);
                        if (cb_result != null) clientcx.Post(delegate() { cb_result(new Result<DataList<WorkLite>>(ret));  });
                    }
                    else
                    {
                        if(cb_result != null) clientcx.Post(delegate() { cb_result(new Result<DataList<WorkLite>>(result));  });
                    }
                });
            }
        });
    }

    /// <summary>
    /// The request shape is the same, with number 646. The reply is cast to a DataList of TrackLite
    /// before being posted to cb_result.
    /// </summary>
    public void GetTracksByPerformer(PerformerLite performer, Sooid profileid, ResultCallback<DataList<TrackLite>> cb_result)
    {
        _cx.Post(delegate(ClientContext clientcx)
        {
            using (var ms = new MemoryStream())
            {
                _cx.PutObject((object)performer, ms, false);
                RemotingUtils.WriteSooid(profileid, ms);
                _cx.CallMethod(_oid, 646, ms.ToArray(), delegate(Result<byte[]> result)
                {
                    if(result.IsSuccess)
                    {
                        var r = 0;
                        var v = result.Value;
                        var ret = (DataList<TrackLite>)_cx.GetObject(v, ref r);
                        if (cb_result != null) clientcx.Post(delegate() { cb_result(new Result<DataList<TrackLite>>(ret));  });
                    }
                    else
                    {
                        if(cb_result != null) clientcx.Post(delegate() { cb_result(new Result<DataList<TrackLite>>(result));  });
                    }
                });
            }
        });
    }

    /// <summary>
    /// Uses number 647 and decodes the reply as a DataList of OneBox_WorksByForm. As in the other
    /// methods, a failed reply skips decoding entirely.
    /// </summary>
    public void GetWorksByFormFromPerformer(PerformerLite performer, Sooid profileid, ResultCallback<DataList<OneBox_WorksByForm>> cb_result)
    {
        _cx.Post(delegate(ClientContext clientcx)
        {
            using (var ms = new MemoryStream())
            {
                _cx.PutObject((object)performer, ms, false);
                RemotingUtils.WriteSooid(profileid, ms);
                _cx.CallMethod(_oid, 647, ms.ToArray(), delegate(Result<byte[]> result)
                {
                    if(result.IsSuccess)
                    {
                        var r = 0;
                        var v = result.Value;
                        var ret = (DataList<OneBox_WorksByForm>)_cx.GetObject(v, ref r);
                        if (cb_result != null) clientcx.Post(delegate() { cb_result(new Result<DataList<OneBox_WorksByForm>>(ret));  });
                    }
                    else
                    {
                        if(cb_result != null) clientcx.Post(delegate() { cb_result(new Result<DataList<OneBox_WorksByForm>>(result));  });
                    }
                });
            }
        });
    }

    /// <summary>
    /// Returns a single OneBox_PerformerAlsoFrom rather than a list. The request uses number 648
    /// and carries only performer and profileid.
    /// </summary>
    public void GetPerformerAlsoFrom(PerformerLite performer, Sooid profileid, ResultCallback<OneBox_PerformerAlsoFrom> cb_result)
    {
        _cx.Post(delegate(ClientContext clientcx)
        {
            using (var ms = new MemoryStream())
            {
                _cx.PutObject((object)performer, ms, false);
                RemotingUtils.WriteSooid(profileid, ms);
                _cx.CallMethod(_oid, 648, ms.ToArray(), delegate(Result<byte[]> result)
                {
                    if(result.IsSuccess)
                    {
                        var r = 0;
                        var v = result.Value;
                        var ret = (OneBox_PerformerAlsoFrom)_cx.GetObject(v, ref r);
                        if (cb_result != null) clientcx.Post(delegate() { cb_result(new Result<OneBox_PerformerAlsoFrom>(ret));  });
                    }
                    else
                    {
                        if(cb_result != null) clientcx.Post(delegate() { cb_result(new Result<OneBox_PerformerAlsoFrom>(result));  });
                    }
                });
            }
        });
    }

    /// <summary>
    /// This is the only method with a third argument. textsources is written after profileid, so
    /// its payload is the GetPerformerAlsoFrom layout plus a trailing string, sent under number
    /// 649.
    /// </summary>
    public void GetPerformerAlsoFrom1(PerformerLite performer, Sooid profileid, string textsources, ResultCallback<OneBox_PerformerAlsoFrom> cb_result)
    {
        _cx.Post(delegate(ClientContext clientcx)
        {
            using (var ms = new MemoryStream())
            {
                _cx.PutObject((object)performer, ms, false);
                RemotingUtils.WriteSooid(profileid, ms);
                // WriteString appends textsources at the end of the buffer. Keeping it last leaves
                // performer and profileid at the same positions they hold in every other request
                // here.
                RemotingUtils.WriteString(textsources, ms);
                _cx.CallMethod(_oid, 649, ms.ToArray(), delegate(Result<byte[]> result)
                {
                    if(result.IsSuccess)
                    {
                        var r = 0;
                        var v = result.Value;
                        var ret = (OneBox_PerformerAlsoFrom)_cx.GetObject(v, ref r);
                        if (cb_result != null) clientcx.Post(delegate() { cb_result(new Result<OneBox_PerformerAlsoFrom>(ret));  });
                    }
                    else
                    {
                        if(cb_result != null) clientcx.Post(delegate() { cb_result(new Result<OneBox_PerformerAlsoFrom>(result));  });
                    }
                });
            }
        });
    }

    /// <summary>
    /// Uses number 650 and expects a single OneBox_FeaturedCoveredPerformer. Like every method
    /// here, it returns at once and reports only through cb_result.
    /// </summary>
    public void GetFeaturedCoveredPerformer(PerformerLite performer, Sooid profileid, ResultCallback<OneBox_FeaturedCoveredPerformer> cb_result)
    {
        _cx.Post(delegate(ClientContext clientcx)
        {
            using (var ms = new MemoryStream())
            {
                _cx.PutObject((object)performer, ms, false);
                RemotingUtils.WriteSooid(profileid, ms);
                _cx.CallMethod(_oid, 650, ms.ToArray(), delegate(Result<byte[]> result)
                {
                    if(result.IsSuccess)
                    {
                        var r = 0;
                        var v = result.Value;
                        var ret = (OneBox_FeaturedCoveredPerformer)_cx.GetObject(v, ref r);
                        if (cb_result != null) clientcx.Post(delegate() { cb_result(new Result<OneBox_FeaturedCoveredPerformer>(ret));  });
                    }
                    else
                    {
                        if(cb_result != null) clientcx.Post(delegate() { cb_result(new Result<OneBox_FeaturedCoveredPerformer>(result));  });
                    }
                });
            }
        });
    }

    /// <summary>
    /// Uses number 651 and expects a single OneBox_FeaturedCollaboration. The request payload is
    /// the same performer-then-profileid pair as in the others.
    /// </summary>
    public void GetFeaturedCollaboration(PerformerLite performer, Sooid profileid, ResultCallback<OneBox_FeaturedCollaboration> cb_result)
    {
        _cx.Post(delegate(ClientContext clientcx)
        {
            using (var ms = new MemoryStream())
            {
                _cx.PutObject((object)performer, ms, false);
                RemotingUtils.WriteSooid(profileid, ms);
                _cx.CallMethod(_oid, 651, ms.ToArray(), delegate(Result<byte[]> result)
                {
                    if(result.IsSuccess)
                    {
                        var r = 0;
                        var v = result.Value;
                        var ret = (OneBox_FeaturedCollaboration)_cx.GetObject(v, ref r);
                        if (cb_result != null) clientcx.Post(delegate() { cb_result(new Result<OneBox_FeaturedCollaboration>(ret));  });
                    }
                    else
                    {
                        // When cb_result is null, the failed reply is discarded without notice,
                        // just as a successful decode would be.
                        if(cb_result != null) clientcx.Post(delegate() { cb_result(new Result<OneBox_FeaturedCollaboration>(result));  });
                    }
                });
            }
        });
    }
}
