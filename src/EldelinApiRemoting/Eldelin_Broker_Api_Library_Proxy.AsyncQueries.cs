/*
 * Asynchronous query calls on the library proxy. Each method writes a profile id and a criteria
 * object into a memory buffer; the two virtual queries also write a parameter object. The bytes
 * are sent with CallMethod on _cx for _oid, and the completion handler turns the untyped reply
 * into a typed Result for the caller. All ten methods follow the same order: DispatchAsync
 * supplies a client context, the request is built and sent, and the reply is either decoded from
 * offset zero or forwarded as a failure. A non-null callback is posted through that client context
 * rather than called directly.
 */
using Base;
using Zalsabex.Broker.Api;
using Eldelin.Broker.Muso;
using Zalsabex.Broker;
using Eldelin.Broker.IO;
using Eldelin.Broker.Network;
using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;
using System.IO;
using System.Linq;

/// <summary>
/// Proxy for Zalsabex.Broker.Api.Library
/// </summary>
public partial class Eldelin_Broker_Api_Library_Proxy : SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.Library
{
    /// <summary>
    ///  (void) QueryWorkAsync(System.Sooid profileid, Zalsabex.Broker.Api.WorkQueryCriteria criteria, Base.ResultCallback&lt; Zalsabex.Broker.Api.WorkQueryInfo &gt; result)
    /// </summary>
    public void QueryWorkAsync(System.Sooid profileid, Zalsabex.Broker.Api.WorkQueryCriteria criteria, Base.ResultCallback<Zalsabex.Broker.Api.WorkQueryInfo> cb_result)
    {
        // The work runs inside DispatchAsync, which hands the lambda a client context used later
        // to deliver the callback. The method itself returns nothing, so the outcome reaches the
        // caller only through cb_result.
        _cx.DispatchAsync(clientcx=>{
            // The stream only gathers the serialized arguments. The using block may end before the
            // reply arrives. That is harmless because the handler below never touches the stream,
            // only the result it is given.
            using (var _async_backup = new MemoryStream()) {
                // Arguments are written in parameter order: profile id first, then criteria.
                // Swapping these two writes changes the byte layout of the request.
                Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(profileid, _async_backup);
                _cx.PutObject(criteria, _async_backup, false);
                // ToArray copies the written bytes into a new array, so the request no longer
                // depends on the stream once CallMethod has it. The lambda receives the untyped
                // outcome of the remote call.
                _cx.CallMethod(_oid, 466, _async_backup.ToArray(), (result)=>{
                    // Only a successful result carries reply bytes in result.Value. The failure
                    // branch never reads them.
                    if (result.IsSuccess) {
                        // Decoding starts at the first byte of the reply. GetObject advances
                        // offset by ref, but only one object is read, so the final offset is not
                        // used.
                        int offset = 0;
                        // The cast throws InvalidCastException if the decoded object has another
                        // type. Nothing here catches it, so cb_result would not be called in that
                        // case. A null object casts to null and is delivered as the value.
                        var ret = (Zalsabex.Broker.Api.WorkQueryInfo)_cx.GetObject(result.Value, ref offset);
                        // The callback is posted through clientcx instead of being run on the
                        // thread executing this handler. When cb_result is null the reply is still
                        // decoded, but nothing is posted.
                        if(cb_result!=null) clientcx.Post(()=>cb_result(new Result<Zalsabex.Broker.Api.WorkQueryInfo>(ret)));
                    } else {
                        // A failed call is passed to the Result constructor as it is, so the
                        // caller receives the failure in place of a value, with no decoding
                        // attempted.
                        if(cb_result!=null) clientcx.Post(()=>cb_result(new Result<Zalsabex.Broker.Api.WorkQueryInfo>(result)));
                    }
                });
                // Leaving the lambda here disposes the stream. The request already lives in the
                // array handed to CallMethod.
                return;
            }
        });
    }

    /// <summary>
    ///  (void) QueryHistoryAsync(System.Sooid profileid, Zalsabex.Broker.Api.HistoryQueryCriteria criteria, Base.ResultCallback&lt; Zalsabex.Broker.Api.Query&lt; Zalsabex.Broker.Api.HistoryPlay &gt; &gt; result)
    /// </summary>
    public void QueryHistoryAsync(System.Sooid profileid, Zalsabex.Broker.Api.HistoryQueryCriteria criteria, Base.ResultCallback<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.HistoryPlay>> cb_result)
    {
        // Same path as QueryWorkAsync. Only the constant passed to CallMethod and the reply type
        // differ: here the reply is decoded as a Query of HistoryPlay.
        _cx.DispatchAsync(clientcx=>{
            using (var _async_backup = new MemoryStream()) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(profileid, _async_backup);
                _cx.PutObject(criteria, _async_backup, false);
                _cx.CallMethod(_oid, 467, _async_backup.ToArray(), (result)=>{
                    if (result.IsSuccess) {
                        int offset = 0;
                        // The whole reply must decode to one object of this exact Query type. A
                        // different decoded type fails the cast and skips the callback.
                        var ret = (Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.HistoryPlay>)_cx.GetObject(result.Value, ref offset);
                        if(cb_result!=null) clientcx.Post(()=>cb_result(new Result<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.HistoryPlay>>(ret)));
                    } else {
                        // Even for a failure, the caller is only reached through clientcx.Post,
                        // and only when cb_result is not null.
                        if(cb_result!=null) clientcx.Post(()=>cb_result(new Result<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.HistoryPlay>>(result)));
                    }
                });
                return;
            }
        });
    }

    /// <summary>
    ///  (void) QueryHistoryIndexAsync(System.Sooid profileid, Zalsabex.Broker.Api.HistoryQueryCriteria criteria, Base.ResultCallback&lt; Zalsabex.Broker.Api.HistoryQueryInfo &gt; result)
    /// </summary>
    public void QueryHistoryIndexAsync(System.Sooid profileid, Zalsabex.Broker.Api.HistoryQueryCriteria criteria, Base.ResultCallback<Zalsabex.Broker.Api.HistoryQueryInfo> cb_result)
    {
        // Takes the same HistoryQueryCriteria type as QueryHistoryAsync, but passes its own
        // constant to CallMethod and expects a HistoryQueryInfo reply rather than a Query.
        _cx.DispatchAsync(clientcx=>{
            using (var _async_backup = new MemoryStream()) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(profileid, _async_backup);
                _cx.PutObject(criteria, _async_backup, false);
                _cx.CallMethod(_oid, 468, _async_backup.ToArray(), (result)=>{
                    if (result.IsSuccess) {
                        int offset = 0;
                        // The reply is cast to HistoryQueryInfo. A reply holding a Query of
                        // HistoryPlay would fail this cast.
                        var ret = (Zalsabex.Broker.Api.HistoryQueryInfo)_cx.GetObject(result.Value, ref offset);
                        if(cb_result!=null) clientcx.Post(()=>cb_result(new Result<Zalsabex.Broker.Api.HistoryQueryInfo>(ret)));
                    } else {
                        if(cb_result!=null) clientcx.Post(()=>cb_result(new Result<Zalsabex.Broker.Api.HistoryQueryInfo>(result)));
                    }
                });
                return;
            }
        });
    }

    /// <summary>
    ///  (void) QueryCountryLiteAsync(System.Sooid profileid, Zalsabex.Broker.Api.CountryQueryCriteria criteria, Base.ResultCallback&lt; Zalsabex.Broker.Api.Query&lt; Zalsabex.Broker.Api.CountryLite &gt; &gt; result)
    /// </summary>
    public void QueryCountryLiteAsync(System.Sooid profileid, Zalsabex.Broker.Api.CountryQueryCriteria criteria, Base.ResultCallback<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.CountryLite>> cb_result)
    {
        // The steps are the same as QueryWorkAsync, with CountryQueryCriteria as input and a Query
        // of CountryLite as the reply.
        _cx.DispatchAsync(clientcx=>{
            using (var _async_backup = new MemoryStream()) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(profileid, _async_backup);
                // The method does not check criteria before writing it. A null criteria goes to
                // PutObject unchanged, and any error that PutObject raises happens inside the
                // dispatched lambda, not in the caller.
                _cx.PutObject(criteria, _async_backup, false);
                _cx.CallMethod(_oid, 469, _async_backup.ToArray(), (result)=>{
                    if (result.IsSuccess) {
                        int offset = 0;
                        var ret = (Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.CountryLite>)_cx.GetObject(result.Value, ref offset);
                        // ret is captured by the posted lambda, so the decoded object is the one
                        // the callback later sees.
                        if(cb_result!=null) clientcx.Post(()=>cb_result(new Result<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.CountryLite>>(ret)));
                    } else {
                        if(cb_result!=null) clientcx.Post(()=>cb_result(new Result<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.CountryLite>>(result)));
                    }
                });
                return;
            }
        });
    }

    /// <summary>
    ///  (void) QueryPlaceLiteAsync(System.Sooid profileid, Zalsabex.Broker.Api.PlaceQueryCriteria criteria, Base.ResultCallback&lt; Zalsabex.Broker.Api.Query&lt; Zalsabex.Broker.Api.PlaceLite &gt; &gt; result)
    /// </summary>
    public void QueryPlaceLiteAsync(System.Sooid profileid, Zalsabex.Broker.Api.PlaceQueryCriteria criteria, Base.ResultCallback<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.PlaceLite>> cb_result)
    {
        // The steps are the same as QueryWorkAsync, with PlaceQueryCriteria as input and a Query
        // of PlaceLite as the reply.
        _cx.DispatchAsync(clientcx=>{
            using (var _async_backup = new MemoryStream()) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(profileid, _async_backup);
                _cx.PutObject(criteria, _async_backup, false);
                // Each method in this file passes its own constant here, rising by one from 466 to
                // 475 in file order.
                _cx.CallMethod(_oid, 470, _async_backup.ToArray(), (result)=>{
                    if (result.IsSuccess) {
                        int offset = 0;
                        var ret = (Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.PlaceLite>)_cx.GetObject(result.Value, ref offset);
                        if(cb_result!=null) clientcx.Post(()=>cb_result(new Result<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.PlaceLite>>(ret)));
                    } else {
                        if(cb_result!=null) clientcx.Post(()=>cb_result(new Result<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.PlaceLite>>(result)));
                    }
                });
                return;
            }
        });
    }

    /// <summary>
    ///  (void) QueryLabelLiteAsync(System.Sooid profileid, Zalsabex.Broker.Api.LabelQueryCriteria criteria, Base.ResultCallback&lt; Zalsabex.Broker.Api.Query&lt; Zalsabex.Broker.Api.LabelLite &gt; &gt; result)
    /// </summary>
    public void QueryLabelLiteAsync(System.Sooid profileid, Zalsabex.Broker.Api.LabelQueryCriteria criteria, Base.ResultCallback<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.LabelLite>> cb_result)
    {
        // The steps are the same as QueryWorkAsync, with LabelQueryCriteria as input and a Query
        // of LabelLite as the reply.
        _cx.DispatchAsync(clientcx=>{
            using (var _async_backup = new MemoryStream()) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(profileid, _async_backup);
                _cx.PutObject(criteria, _async_backup, false);
                _cx.CallMethod(_oid, 471, _async_backup.ToArray(), (result)=>{
                    if (result.IsSuccess) {
                        int offset = 0;
                        var ret = (Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.LabelLite>)_cx.GetObject(result.Value, ref offset);
                        if(cb_result!=null) clientcx.Post(()=>cb_result(new Result<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.LabelLite>>(ret)));
                    } else {
                        // The failure result is wrapped at the moment of posting, inside the
                        // posted lambda, on whatever thread clientcx runs it.
                        if(cb_result!=null) clientcx.Post(()=>cb_result(new Result<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.LabelLite>>(result)));
                    }
                });
                return;
            }
        });
    }

    /// <summary>
    ///  (void) QueryCreditRoleLiteAsync(System.Sooid profileid, Zalsabex.Broker.Api.CreditRoleQueryCriteria criteria, Base.ResultCallback&lt; Zalsabex.Broker.Api.Query&lt; Zalsabex.Broker.Api.CreditRoleLite &gt; &gt; result)
    /// </summary>
    public void QueryCreditRoleLiteAsync(System.Sooid profileid, Zalsabex.Broker.Api.CreditRoleQueryCriteria criteria, Base.ResultCallback<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.CreditRoleLite>> cb_result)
    {
        // The steps are the same as QueryWorkAsync, with CreditRoleQueryCriteria as input and a
        // Query of CreditRoleLite as the reply.
        _cx.DispatchAsync(clientcx=>{
            using (var _async_backup = new MemoryStream()) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(profileid, _async_backup);
                _cx.PutObject(criteria, _async_backup, false);
                _cx.CallMethod(_oid, 472, _async_backup.ToArray(), (result)=>{
                    if (result.IsSuccess) {
                        int offset = 0;
                        var ret = (Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.CreditRoleLite>)_cx.GetObject(result.Value, ref offset);
                        if(cb_result!=null) clientcx.Post(()=>cb_result(new Result<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.CreditRoleLite>>(ret)));
                    } else {
                        if(cb_result!=null) clientcx.Post(()=>cb_result(new Result<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.CreditRoleLite>>(result)));
                    }
                });
                return;
            }
        });
    }

    /// <summary>
    ///  (void) QueryTagAsync(System.Sooid profileid, Zalsabex.Broker.Api.TagQueryCriteria criteria, Base.ResultCallback&lt; Zalsabex.Broker.Api.Query&lt; Zalsabex.Broker.Api.Tag &gt; &gt; result)
    /// </summary>
    public void QueryTagAsync(System.Sooid profileid, Zalsabex.Broker.Api.TagQueryCriteria criteria, Base.ResultCallback<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.Tag>> cb_result)
    {
        // The steps are the same as QueryWorkAsync, with TagQueryCriteria as input and a Query of
        // Tag as the reply.
        _cx.DispatchAsync(clientcx=>{
            using (var _async_backup = new MemoryStream()) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(profileid, _async_backup);
                _cx.PutObject(criteria, _async_backup, false);
                _cx.CallMethod(_oid, 473, _async_backup.ToArray(), (result)=>{
                    if (result.IsSuccess) {
                        int offset = 0;
                        // Tag is used directly as the element type, not a Lite variant like the
                        // neighbouring queries.
                        var ret = (Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.Tag>)_cx.GetObject(result.Value, ref offset);
                        if(cb_result!=null) clientcx.Post(()=>cb_result(new Result<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.Tag>>(ret)));
                    } else {
                        if(cb_result!=null) clientcx.Post(()=>cb_result(new Result<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.Tag>>(result)));
                    }
                });
                return;
            }
        });
    }

    /// <summary>
    ///  (void) QueryVirtualAlbumLiteAsync(System.Sooid profileid, Zalsabex.Broker.Api.AlbumQueryCriteria criteria, Zalsabex.Broker.Api.VirtualQueryParameters queryparams, Base.ResultCallback&lt; Zalsabex.Broker.Api.VirtualAlbumLiteQuery &gt; result)
    /// </summary>
    public void QueryVirtualAlbumLiteAsync(System.Sooid profileid, Zalsabex.Broker.Api.AlbumQueryCriteria criteria, Zalsabex.Broker.Api.VirtualQueryParameters queryparams, Base.ResultCallback<Zalsabex.Broker.Api.VirtualAlbumLiteQuery> cb_result)
    {
        // This method and QueryVirtualWorkLiteAsync are the only ones here that send a third
        // argument, a VirtualQueryParameters object.
        _cx.DispatchAsync(clientcx=>{
            using (var _async_backup = new MemoryStream()) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(profileid, _async_backup);
                _cx.PutObject(criteria, _async_backup, false);
                // queryparams is written after criteria, so the request holds profile id,
                // criteria, then parameters. Moving this write before criteria changes the request
                // layout.
                _cx.PutObject(queryparams, _async_backup, false);
                _cx.CallMethod(_oid, 474, _async_backup.ToArray(), (result)=>{
                    if (result.IsSuccess) {
                        int offset = 0;
                        // The reply is a VirtualAlbumLiteQuery rather than a generic Query, so it
                        // is cast to that type directly.
                        var ret = (Zalsabex.Broker.Api.VirtualAlbumLiteQuery)_cx.GetObject(result.Value, ref offset);
                        if(cb_result!=null) clientcx.Post(()=>cb_result(new Result<Zalsabex.Broker.Api.VirtualAlbumLiteQuery>(ret)));
                    } else {
                        if(cb_result!=null) clientcx.Post(()=>cb_result(new Result<Zalsabex.Broker.Api.VirtualAlbumLiteQuery>(result)));
                    }
                });
                return;
            }
        });
    }

    /// <summary>
    ///  (void) QueryVirtualWorkLiteAsync(System.Sooid profileid, Zalsabex.Broker.Api.WorkQueryCriteria criteria, Zalsabex.Broker.Api.VirtualQueryParameters queryparams, Base.ResultCallback&lt; Zalsabex.Broker.Api.VirtualWorkLiteQuery &gt; result)
    /// </summary>
    public void QueryVirtualWorkLiteAsync(System.Sooid profileid, Zalsabex.Broker.Api.WorkQueryCriteria criteria, Zalsabex.Broker.Api.VirtualQueryParameters queryparams, Base.ResultCallback<Zalsabex.Broker.Api.VirtualWorkLiteQuery> cb_result)
    {
        // Mirrors QueryVirtualAlbumLiteAsync, but with WorkQueryCriteria, the same criteria type
        // QueryWorkAsync uses, plus the extra parameters object.
        _cx.DispatchAsync(clientcx=>{
            using (var _async_backup = new MemoryStream()) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(profileid, _async_backup);
                _cx.PutObject(criteria, _async_backup, false);
                // As in the album variant, parameters follow criteria in the buffer.
                _cx.PutObject(queryparams, _async_backup, false);
                _cx.CallMethod(_oid, 475, _async_backup.ToArray(), (result)=>{
                    if (result.IsSuccess) {
                        int offset = 0;
                        var ret = (Zalsabex.Broker.Api.VirtualWorkLiteQuery)_cx.GetObject(result.Value, ref offset);
                        // Success delivers the decoded VirtualWorkLiteQuery through clientcx. A
                        // null callback means the decoded value is dropped.
                        if(cb_result!=null) clientcx.Post(()=>cb_result(new Result<Zalsabex.Broker.Api.VirtualWorkLiteQuery>(ret)));
                    } else {
                        if(cb_result!=null) clientcx.Post(()=>cb_result(new Result<Zalsabex.Broker.Api.VirtualWorkLiteQuery>(result)));
                    }
                });
                // As in every method here, the return only ends the lambda and disposes the
                // stream; the remote call continues independently.
                return;
            }
        });
    }
}
