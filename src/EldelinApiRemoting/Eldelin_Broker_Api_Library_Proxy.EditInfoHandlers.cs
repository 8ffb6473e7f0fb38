/*
 * Builds the argument bytes and decodes the replies for a group of remote calls on the proxy. Each
 * request class holds its arguments, the owning proxy and a result callback. Its Send creates a
 * fresh handler, links the handler back to the request and the client context, and writes the
 * arguments into a MemoryStream. It then passes the bytes to _cx.CallMethod with the handler's
 * completion method. Handlers that return lists decode the reply as a skipped integer, an element
 * count and that many objects, and a failed reply is carried over unchanged. The shown handlers
 * post the callback through clientcx instead of calling it directly.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using Base;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;

public partial class Eldelin_Broker_Api_Library_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy,Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy , Zalsabex.Broker.Api.Library {
    private sealed partial class dkq {
        /// <summary>
        /// Reads an album reply the same way the typed handlers below do: it skips one integer,
        /// reads the count, then takes that many objects and casts each to AlbumEditInfo. The
        /// callback and the _cx used for reading are both reached through wax.
        /// </summary>
        internal void way(Result<byte[]> result) {
            if(result.IsSuccess) {
                int read_position = 0;
                byte[] data = result.Value;
                // The first integer is read only to move read_position past it; its value is
                // discarded and the element count follows it.
                RemotingUtils.ReadInteger(data, ref read_position);
                int cnt = RemotingUtils.ReadInteger(data, ref read_position);
                // The capacity comes straight from the reply, so a count of zero gives an empty
                // list that is still delivered, and a negative count makes the List constructor
                // throw ArgumentOutOfRangeException.
                IList<AlbumEditInfo> ret = new List<AlbumEditInfo>(cnt);
                for(int i=0; i<cnt; i++) {
                    // GetObject advances read_position past each object, so the reads must stay in
                    // this order; a reply object of another type throws InvalidCastException at
                    // the cast.
                    AlbumEditInfo tmp = (AlbumEditInfo)wax.wav._cx.GetObject(data, ref read_position);
                    ret.Add(tmp);
                }

                // The callback is handed to clientcx.Post rather than invoked here, so it runs
                // where that context dispatches work; with no callback set, the decoded list is
                // simply dropped.
                if(wax.cb_result!=null) clientcx.Post(()=>wax.cb_result(new Result<IList<AlbumEditInfo>>(ret)));
            } else {
                // Nothing is decoded on failure: the byte result itself goes to the typed Result
                // constructor, so the caller receives the failure instead of a list.
                if(wax.cb_result!=null) clientcx.Post(()=>wax.cb_result(new Result<IList<AlbumEditInfo>>(result)));
            }
        }
    }
    /// <summary>
    /// Pairs a failed byte result with the dkq handler; DeliverFailure builds the typed result and
    /// calls wax.cb_result directly on the current thread rather than through clientcx.Post.
    /// </summary>
    private sealed class AlbumEditInfoResultScope {
        public Result<byte[]> result;
        public Eldelin_Broker_Api_Library_Proxy.dkq handler;
        public AlbumEditInfoResultScope() {}
        internal void DeliverFailure() =>handler.wax.cb_result(new Result<IList<AlbumEditInfo>>(result));
    }
    /// <summary>
    /// Pairs a decoded album list with a result scope; DeliverList reaches the same callback
    /// through scope.handler.wax and calls it directly.
    /// </summary>
    private sealed class AlbumEditInfoListScope {
        public IList<AlbumEditInfo> ret;
        public Eldelin_Broker_Api_Library_Proxy.AlbumEditInfoResultScope scope;
        public AlbumEditInfoListScope() {}
        internal void DeliverList() =>scope.handler.wax.cb_result(new Result<IList<AlbumEditInfo>>(ret));
    }
    /// <summary>
    /// State for one track call: the track arguments, the proxy whose _cx and _oid the call uses,
    /// and the callback that receives the decoded list.
    /// </summary>
    private sealed class TrackEditInfoRequest {
        public IEnumerable<TrackBase> trackids;
        public Eldelin_Broker_Api_Library_Proxy proxy;
        public ResultCallback<IList<TrackEditInfo>> cb_result;
        public TrackEditInfoRequest() {}
        /// <summary>
        /// The body for two tracks is the prefix started at pos, the count 2, then two PutObject
        /// writes; EndLengthPrefix closes it before the bytes are sent.
        /// </summary>
        internal void Send(Eldelin.Concurrency.ClientContext clientcx) {
            // A new handler is made on every Send and points back at this request, so calling Send
            // twice creates two handlers that share these same fields.
            Eldelin_Broker_Api_Library_Proxy.TrackEditInfoHandler h = new Eldelin_Broker_Api_Library_Proxy.TrackEditInfoHandler();
            h.request = this;
            h.clientcx = clientcx;
            using(MemoryStream ms = new MemoryStream()) {
                // pos records where the prefix begins; EndLengthPrefix needs it after the body is
                // written, so the two calls must bracket the count and every item.
                int pos = RemotingUtils.BeginLengthPrefix(ms);
                // trackids is enumerated twice, once by Count and again by the foreach, so it must
                // yield the same items both times for the written count to match; a null sequence
                // throws ArgumentNullException from Count.
                RemotingUtils.WriteInteger(trackids.Count(),ms);
                foreach(TrackBase item in trackids) {
                    // Every PutObject call in these requests passes false as the last argument.
                    proxy._cx.PutObject(item,ms, false);
                }
                RemotingUtils.EndLengthPrefix(ms,pos);
                // ms.ToArray copies the finished block before the stream is disposed; h.OnResult
                // is the completion, so the reply path runs through the handler rather than this
                // request.
                proxy._cx.CallMethod(proxy._oid, 580, ms.ToArray() ,h.OnResult);
            }
        }
    }
    /// <summary>
    /// Reply side of a track call: request supplies both the proxy used for reading objects and the
    /// callback, and clientcx is where that callback is posted.
    /// </summary>
    private sealed class TrackEditInfoHandler {
        public Eldelin.Concurrency.ClientContext clientcx;
        public Eldelin_Broker_Api_Library_Proxy.TrackEditInfoRequest request;
        public TrackEditInfoHandler() {}
        internal void OnResult(Result<byte[]> result) {
            if(result.IsSuccess) {
                int read_position = 0;
                byte[] data = result.Value;
                // The leading integer is skipped without checking its value, matching the layout
                // the album reader uses.
                RemotingUtils.ReadInteger(data, ref read_position);
                int cnt = RemotingUtils.ReadInteger(data, ref read_position);
                IList<TrackEditInfo> ret = new List<TrackEditInfo>(cnt);
                for(int i=0; i<cnt; i++) {
                    // Objects are read through the same proxy's _cx that wrote the request, and
                    // each is cast to TrackEditInfo.
                    TrackEditInfo tmp = (TrackEditInfo)request.proxy._cx.GetObject(data, ref read_position);
                    ret.Add(tmp);
                }

                // A null cb_result means the decoded list is discarded; otherwise the callback is
                // posted through clientcx instead of called on this thread.
                if(request.cb_result!=null) clientcx.Post(()=>request.cb_result(new Result<IList<TrackEditInfo>>(ret)));
            } else {
                // On failure the byte result is passed through to the typed Result, so no reply
                // bytes are read.
                if(request.cb_result!=null) clientcx.Post(()=>request.cb_result(new Result<IList<TrackEditInfo>>(result)));
            }
        }
    }
    /// <summary>
    /// Holds a failed result with its track handler; DeliverFailure reaches cb_result through
    /// handler.request and calls it directly.
    /// </summary>
    private sealed class TrackEditInfoResultScope {
        public Result<byte[]> result;
        public Eldelin_Broker_Api_Library_Proxy.TrackEditInfoHandler handler;
        public TrackEditInfoResultScope() {}
        internal void DeliverFailure() =>handler.request.cb_result(new Result<IList<TrackEditInfo>>(result));
    }
    /// <summary>
    /// Holds a decoded track list; DeliverList reaches the callback through scope.handler.request.
    /// </summary>
    private sealed class TrackEditInfoListScope {
        public IList<TrackEditInfo> ret;
        public Eldelin_Broker_Api_Library_Proxy.TrackEditInfoResultScope scope;
        public TrackEditInfoListScope() {}
        internal void DeliverList() =>scope.handler.request.cb_result(new Result<IList<TrackEditInfo>>(ret));
    }
    /// <summary>
    /// Same layout and wiring as the track request, but with WorkBase items and a different method
    /// number passed to CallMethod.
    /// </summary>
    private sealed class WorkEditInfoRequest {
        public IEnumerable<WorkBase> workids;
        public Eldelin_Broker_Api_Library_Proxy proxy;
        public ResultCallback<IList<WorkEditInfo>> cb_result;
        public WorkEditInfoRequest() {}
        internal void Send(Eldelin.Concurrency.ClientContext clientcx) {
            Eldelin_Broker_Api_Library_Proxy.WorkEditInfoHandler h = new Eldelin_Broker_Api_Library_Proxy.WorkEditInfoHandler();
            h.request = this;
            h.clientcx = clientcx;
            using(MemoryStream ms = new MemoryStream()) {
                int pos = RemotingUtils.BeginLengthPrefix(ms);
                // As with the tracks, workids is enumerated once by Count and once by the foreach,
                // and both passes must agree.
                RemotingUtils.WriteInteger(workids.Count(),ms);
                foreach(WorkBase item in workids) {
                    proxy._cx.PutObject(item,ms, false);
                }
                RemotingUtils.EndLengthPrefix(ms,pos);
                proxy._cx.CallMethod(proxy._oid, 581, ms.ToArray() ,h.OnResult);
            }
        }
    }
    /// <summary>
    /// Decodes the work reply with the same skip, count and object loop as the track handler,
    /// casting each object to WorkEditInfo.
    /// </summary>
    private sealed class WorkEditInfoHandler {
        public Eldelin.Concurrency.ClientContext clientcx;
        public Eldelin_Broker_Api_Library_Proxy.WorkEditInfoRequest request;
        public WorkEditInfoHandler() {}
        internal void OnResult(Result<byte[]> result) {
            if(result.IsSuccess) {
                int read_position = 0;
                byte[] data = result.Value;
                RemotingUtils.ReadInteger(data, ref read_position);
                int cnt = RemotingUtils.ReadInteger(data, ref read_position);
                IList<WorkEditInfo> ret = new List<WorkEditInfo>(cnt);
                for(int i=0; i<cnt; i++) {
                    WorkEditInfo tmp = (WorkEditInfo)request.proxy._cx.GetObject(data, ref read_position);
                    ret.Add(tmp);
                }

                // The callback is posted only when set; the list built above is captured by the
                // lambda.
                if(request.cb_result!=null) clientcx.Post(()=>request.cb_result(new Result<IList<WorkEditInfo>>(ret)));
            } else {
                if(request.cb_result!=null) clientcx.Post(()=>request.cb_result(new Result<IList<WorkEditInfo>>(result)));
            }
        }
    }
    /// <summary>
    /// Failure scope for the work handler; DeliverFailure calls the request's callback directly.
    /// </summary>
    private sealed class WorkEditInfoResultScope {
        public Result<byte[]> result;
        public Eldelin_Broker_Api_Library_Proxy.WorkEditInfoHandler handler;
        public WorkEditInfoResultScope() {}
        internal void DeliverFailure() =>handler.request.cb_result(new Result<IList<WorkEditInfo>>(result));
    }
    /// <summary>
    /// List scope for works; DeliverList calls the callback through the chain of scope, handler and
    /// request.
    /// </summary>
    private sealed class WorkEditInfoListScope {
        public IList<WorkEditInfo> ret;
        public Eldelin_Broker_Api_Library_Proxy.WorkEditInfoResultScope scope;
        public WorkEditInfoListScope() {}
        internal void DeliverList() =>scope.handler.request.cb_result(new Result<IList<WorkEditInfo>>(ret));
    }
    /// <summary>
    /// Performance variant of the id-list request: a prefixed count, then one PutObject per
    /// PerformanceBase.
    /// </summary>
    private sealed class PerformanceEditInfoRequest {
        public IEnumerable<PerformanceBase> performanceids;
        public Eldelin_Broker_Api_Library_Proxy proxy;
        public ResultCallback<IList<PerformanceEditInfo>> cb_result;
        public PerformanceEditInfoRequest() {}
        internal void Send(Eldelin.Concurrency.ClientContext clientcx) {
            Eldelin_Broker_Api_Library_Proxy.PerformanceEditInfoHandler h = new Eldelin_Broker_Api_Library_Proxy.PerformanceEditInfoHandler();
            h.request = this;
            h.clientcx = clientcx;
            using(MemoryStream ms = new MemoryStream()) {
                int pos = RemotingUtils.BeginLengthPrefix(ms);
                RemotingUtils.WriteInteger(performanceids.Count(),ms);
                foreach(PerformanceBase item in performanceids) {
                    proxy._cx.PutObject(item,ms, false);
                }
                RemotingUtils.EndLengthPrefix(ms,pos);
                proxy._cx.CallMethod(proxy._oid, 582, ms.ToArray() ,h.OnResult);
            }
        }
    }
    /// <summary>
    /// Reads PerformanceEditInfo objects in reply order; an empty reply list is still delivered as
    /// an empty list.
    /// </summary>
    private sealed class PerformanceEditInfoHandler {
        public Eldelin.Concurrency.ClientContext clientcx;
        public Eldelin_Broker_Api_Library_Proxy.PerformanceEditInfoRequest request;
        public PerformanceEditInfoHandler() {}
        internal void OnResult(Result<byte[]> result) {
            if(result.IsSuccess) {
                int read_position = 0;
                byte[] data = result.Value;
                RemotingUtils.ReadInteger(data, ref read_position);
                int cnt = RemotingUtils.ReadInteger(data, ref read_position);
                IList<PerformanceEditInfo> ret = new List<PerformanceEditInfo>(cnt);
                for(int i=0; i<cnt; i++) {
                    PerformanceEditInfo tmp = (PerformanceEditInfo)request.proxy._cx.GetObject(data, ref read_position);
                    ret.Add(tmp);
                }

                if(request.cb_result!=null) clientcx.Post(()=>request.cb_result(new Result<IList<PerformanceEditInfo>>(ret)));
            } else {
                if(request.cb_result!=null) clientcx.Post(()=>request.cb_result(new Result<IList<PerformanceEditInfo>>(result)));
            }
        }
    }
    /// <summary>
    /// Failure scope for performances, calling the callback without Post.
    /// </summary>
    private sealed class PerformanceEditInfoResultScope {
        public Result<byte[]> result;
        public Eldelin_Broker_Api_Library_Proxy.PerformanceEditInfoHandler handler;
        public PerformanceEditInfoResultScope() {}
        internal void DeliverFailure() =>handler.request.cb_result(new Result<IList<PerformanceEditInfo>>(result));
    }
    /// <summary>
    /// List scope for performances, calling the callback without Post.
    /// </summary>
    private sealed class PerformanceEditInfoListScope {
        public IList<PerformanceEditInfo> ret;
        public Eldelin_Broker_Api_Library_Proxy.PerformanceEditInfoResultScope scope;
        public PerformanceEditInfoListScope() {}
        internal void DeliverList() =>scope.handler.request.cb_result(new Result<IList<PerformanceEditInfo>>(ret));
    }
    /// <summary>
    /// Performer variant of the id-list request; the reply type matches the query request that
    /// follows.
    /// </summary>
    private sealed class PerformerEditInfoRequest {
        public IEnumerable<PerformerBase> performerids;
        public Eldelin_Broker_Api_Library_Proxy proxy;
        public ResultCallback<IList<PerformerEditInfo>> cb_result;
        public PerformerEditInfoRequest() {}
        internal void Send(Eldelin.Concurrency.ClientContext clientcx) {
            Eldelin_Broker_Api_Library_Proxy.PerformerEditInfoHandler h = new Eldelin_Broker_Api_Library_Proxy.PerformerEditInfoHandler();
            h.request = this;
            h.clientcx = clientcx;
            using(MemoryStream ms = new MemoryStream()) {
                int pos = RemotingUtils.BeginLengthPrefix(ms);
                RemotingUtils.WriteInteger(performerids.Count(),ms);
                foreach(PerformerBase item in performerids) {
                    proxy._cx.PutObject(item,ms, false);
                }
                RemotingUtils.EndLengthPrefix(ms,pos);
                proxy._cx.CallMethod(proxy._oid, 583, ms.ToArray() ,h.OnResult);
            }
        }
    }
    /// <summary>
    /// Reads PerformerEditInfo objects with the same skip and count steps as the other list
    /// handlers.
    /// </summary>
    private sealed class PerformerEditInfoHandler {
        public Eldelin.Concurrency.ClientContext clientcx;
        public Eldelin_Broker_Api_Library_Proxy.PerformerEditInfoRequest request;
        public PerformerEditInfoHandler() {}
        internal void OnResult(Result<byte[]> result) {
            if(result.IsSuccess) {
                int read_position = 0;
                byte[] data = result.Value;
                RemotingUtils.ReadInteger(data, ref read_position);
                int cnt = RemotingUtils.ReadInteger(data, ref read_position);
                IList<PerformerEditInfo> ret = new List<PerformerEditInfo>(cnt);
                for(int i=0; i<cnt; i++) {
                    PerformerEditInfo tmp = (PerformerEditInfo)request.proxy._cx.GetObject(data, ref read_position);
                    ret.Add(tmp);
                }

                if(request.cb_result!=null) clientcx.Post(()=>request.cb_result(new Result<IList<PerformerEditInfo>>(ret)));
            } else {
                if(request.cb_result!=null) clientcx.Post(()=>request.cb_result(new Result<IList<PerformerEditInfo>>(result)));
            }
        }
    }
    /// <summary>
    /// Failure scope for the performer id-list handler.
    /// </summary>
    private sealed class PerformerEditInfoResultScope {
        public Result<byte[]> result;
        public Eldelin_Broker_Api_Library_Proxy.PerformerEditInfoHandler handler;
        public PerformerEditInfoResultScope() {}
        internal void DeliverFailure() =>handler.request.cb_result(new Result<IList<PerformerEditInfo>>(result));
    }
    /// <summary>
    /// List scope for the performer id-list handler.
    /// </summary>
    private sealed class PerformerEditInfoListScope {
        public IList<PerformerEditInfo> ret;
        public Eldelin_Broker_Api_Library_Proxy.PerformerEditInfoResultScope scope;
        public PerformerEditInfoListScope() {}
        internal void DeliverList() =>scope.handler.request.cb_result(new Result<IList<PerformerEditInfo>>(ret));
    }
    /// <summary>
    /// Unlike the id-list requests, sends one parameters object, p, with no length prefix and no
    /// count, yet it expects the same list-shaped reply.
    /// </summary>
    private sealed class PerformerEditInfoQueryRequest {
        public Eldelin_Broker_Api_Library_Proxy proxy;
        public PerformerEditInfoParameters p;
        public ResultCallback<IList<PerformerEditInfo>> cb_result;
        public PerformerEditInfoQueryRequest() {}
        internal void Send(Eldelin.Concurrency.ClientContext clientcx) {
            Eldelin_Broker_Api_Library_Proxy.PerformerEditInfoQueryHandler h = new Eldelin_Broker_Api_Library_Proxy.PerformerEditInfoQueryHandler();
            h.request = this;
            h.clientcx = clientcx;
            using(MemoryStream ms = new MemoryStream()) {
                // The whole argument body is this single PutObject write, so the bytes sent are
                // just p.
                proxy._cx.PutObject(p,ms, false);
                proxy._cx.CallMethod(proxy._oid, 584, ms.ToArray() ,h.OnResult);
            }
        }
    }
    /// <summary>
    /// Although the request had no list, the reply is still read as a skipped integer, a count and
    /// PerformerEditInfo objects.
    /// </summary>
    private sealed class PerformerEditInfoQueryHandler {
        public Eldelin.Concurrency.ClientContext clientcx;
        public Eldelin_Broker_Api_Library_Proxy.PerformerEditInfoQueryRequest request;
        public PerformerEditInfoQueryHandler() {}
        internal void OnResult(Result<byte[]> result) {
            if(result.IsSuccess) {
                int read_position = 0;
                byte[] data = result.Value;
                RemotingUtils.ReadInteger(data, ref read_position);
                int cnt = RemotingUtils.ReadInteger(data, ref read_position);
                IList<PerformerEditInfo> ret = new List<PerformerEditInfo>(cnt);
                for(int i=0; i<cnt; i++) {
                    PerformerEditInfo tmp = (PerformerEditInfo)request.proxy._cx.GetObject(data, ref read_position);
                    ret.Add(tmp);
                }

                // Delivery follows the same rule as every other shown handler: post only when a
                // callback is set.
                if(request.cb_result!=null) clientcx.Post(()=>request.cb_result(new Result<IList<PerformerEditInfo>>(ret)));
            } else {
                if(request.cb_result!=null) clientcx.Post(()=>request.cb_result(new Result<IList<PerformerEditInfo>>(result)));
            }
        }
    }
    /// <summary>
    /// Failure scope for the performer query handler.
    /// </summary>
    private sealed class PerformerEditInfoQueryResultScope {
        public Result<byte[]> result;
        public Eldelin_Broker_Api_Library_Proxy.PerformerEditInfoQueryHandler handler;
        public PerformerEditInfoQueryResultScope() {}
        internal void DeliverFailure() =>handler.request.cb_result(new Result<IList<PerformerEditInfo>>(result));
    }
    /// <summary>
    /// List scope for the performer query handler.
    /// </summary>
    private sealed class PerformerEditInfoQueryListScope {
        public IList<PerformerEditInfo> ret;
        public Eldelin_Broker_Api_Library_Proxy.PerformerEditInfoQueryResultScope scope;
        public PerformerEditInfoQueryListScope() {}
        internal void DeliverList() =>scope.handler.request.cb_result(new Result<IList<PerformerEditInfo>>(ret));
    }
    /// <summary>
    /// Genres are given as plain strings rather than objects, but they keep the prefixed count
    /// layout.
    /// </summary>
    private sealed class GenreEditInfoRequest {
        public IEnumerable<string> genres;
        public Eldelin_Broker_Api_Library_Proxy proxy;
        public ResultCallback<IList<GenreEditInfo>> cb_result;
        public GenreEditInfoRequest() {}
        internal void Send(Eldelin.Concurrency.ClientContext clientcx) {
            Eldelin_Broker_Api_Library_Proxy.GenreEditInfoHandler h = new Eldelin_Broker_Api_Library_Proxy.GenreEditInfoHandler();
            h.request = this;
            h.clientcx = clientcx;
            using(MemoryStream ms = new MemoryStream()) {
                int pos = RemotingUtils.BeginLengthPrefix(ms);
                // genres is counted here and enumerated again below, so the sequence must be
                // stable across both passes.
                RemotingUtils.WriteInteger(genres.Count(),ms);
                foreach(string item in genres) {
                    // Strings are written with WriteString instead of PutObject, so the server
                    // reads these items differently from the object lists.
                    RemotingUtils.WriteString(item,ms);
                }
                RemotingUtils.EndLengthPrefix(ms,pos);
                proxy._cx.CallMethod(proxy._oid, 585, ms.ToArray() ,h.OnResult);
            }
        }
    }
    /// <summary>
    /// Even though strings were sent, the reply holds GenreEditInfo objects read through GetObject.
    /// </summary>
    private sealed class GenreEditInfoHandler {
        public Eldelin.Concurrency.ClientContext clientcx;
        public Eldelin_Broker_Api_Library_Proxy.GenreEditInfoRequest request;
        public GenreEditInfoHandler() {}
        internal void OnResult(Result<byte[]> result) {
            if(result.IsSuccess) {
                int read_position = 0;
                byte[] data = result.Value;
                RemotingUtils.ReadInteger(data, ref read_position);
                int cnt = RemotingUtils.ReadInteger(data, ref read_position);
                IList<GenreEditInfo> ret = new List<GenreEditInfo>(cnt);
                for(int i=0; i<cnt; i++) {
                    GenreEditInfo tmp = (GenreEditInfo)request.proxy._cx.GetObject(data, ref read_position);
                    ret.Add(tmp);
                }

                if(request.cb_result!=null) clientcx.Post(()=>request.cb_result(new Result<IList<GenreEditInfo>>(ret)));
            } else {
                if(request.cb_result!=null) clientcx.Post(()=>request.cb_result(new Result<IList<GenreEditInfo>>(result)));
            }
        }
    }
    /// <summary>
    /// Failure scope for the genre handler.
    /// </summary>
    private sealed class GenreEditInfoResultScope {
        public Result<byte[]> result;
        public Eldelin_Broker_Api_Library_Proxy.GenreEditInfoHandler handler;
        public GenreEditInfoResultScope() {}
        internal void DeliverFailure() =>handler.request.cb_result(new Result<IList<GenreEditInfo>>(result));
    }
    /// <summary>
    /// List scope for the genre handler.
    /// </summary>
    private sealed class GenreEditInfoListScope {
        public IList<GenreEditInfo> ret;
        public Eldelin_Broker_Api_Library_Proxy.GenreEditInfoResultScope scope;
        public GenreEditInfoListScope() {}
        internal void DeliverList() =>scope.handler.request.cb_result(new Result<IList<GenreEditInfo>>(ret));
    }
    /// <summary>
    /// Sends one Playlist object without a prefix or count and expects one DumpToExcelResult back.
    /// </summary>
    private sealed class DumpToExcelRequest {
        public Eldelin_Broker_Api_Library_Proxy proxy;
        public Playlist playlist;
        public ResultCallback<DumpToExcelResult> cb_result;
        public DumpToExcelRequest() {}
        internal void Send(Eldelin.Concurrency.ClientContext clientcx) {
            Eldelin_Broker_Api_Library_Proxy.DumpToExcelHandler h = new Eldelin_Broker_Api_Library_Proxy.DumpToExcelHandler();
            h.request = this;
            h.clientcx = clientcx;
            using(MemoryStream ms = new MemoryStream()) {
                // The playlist is the whole body, written with the same false flag as the other
                // PutObject calls.
                proxy._cx.PutObject(playlist,ms, false);
                proxy._cx.CallMethod(proxy._oid, 586, ms.ToArray() ,h.OnResult);
            }
        }
    }
    private sealed class DumpToExcelHandler {
        public Eldelin.Concurrency.ClientContext clientcx;
        public Eldelin_Broker_Api_Library_Proxy.DumpToExcelRequest request;
        public DumpToExcelHandler() {}
        internal void OnResult(Result<byte[]> result) {
            if(result.IsSuccess) {
                int read_position = 0;
                byte[] data = result.Value;
                // The reply is a single object read from position 0; no leading integer or count
                // is skipped, unlike the list handlers.
                DumpToExcelResult ret = (DumpToExcelResult)request.proxy._cx.GetObject(data, ref read_position);

                // The single decoded value is posted through clientcx when a callback is set.
                if(request.cb_result!=null) clientcx.Post(()=>request.cb_result(new Result<DumpToExcelResult>(ret)));
            } else {
                if(request.cb_result!=null) clientcx.Post(()=>request.cb_result(new Result<DumpToExcelResult>(result)));
            }
        }
    }
    /// <summary>
    /// Failure scope for the single-value handler.
    /// </summary>
    private sealed class DumpToExcelResultScope {
        public Result<byte[]> result;
        public Eldelin_Broker_Api_Library_Proxy.DumpToExcelHandler handler;
        public DumpToExcelResultScope() {}
        internal void DeliverFailure() =>handler.request.cb_result(new Result<DumpToExcelResult>(result));
    }
    /// <summary>
    /// Value scope: DeliverValue passes one DumpToExcelResult rather than a list.
    /// </summary>
    private sealed class DumpToExcelValueScope {
        public DumpToExcelResult ret;
        public Eldelin_Broker_Api_Library_Proxy.DumpToExcelResultScope scope;
        public DumpToExcelValueScope() {}
        internal void DeliverValue() =>scope.handler.request.cb_result(new Result<DumpToExcelResult>(ret));
    }
    /// <summary>
    /// List request for ImportCandidate objects; it uses dlw as its handler instead of a named
    /// handler class.
    /// </summary>
    private sealed class ImportCandidateStatusRequest {
        public IEnumerable<ImportCandidate> candidates;
        public Eldelin_Broker_Api_Library_Proxy proxy;
        public ResultCallback<IList<ImportCandidateStatus>> cb_result;
        public ImportCandidateStatusRequest() {}
        internal void Send(Eldelin.Concurrency.ClientContext clientcx) {
            // The wiring matches the other Send methods: the dlw handler keeps this request and
            // clientcx.
            Eldelin_Broker_Api_Library_Proxy.dlw h = new Eldelin_Broker_Api_Library_Proxy.dlw();
            h.request = this;
            h.clientcx = clientcx;
            using(MemoryStream ms = new MemoryStream()) {
                int pos = RemotingUtils.BeginLengthPrefix(ms);
                RemotingUtils.WriteInteger(candidates.Count(),ms);
                foreach(ImportCandidate item in candidates) {
                    proxy._cx.PutObject(item,ms, false);
                }
                RemotingUtils.EndLengthPrefix(ms,pos);
                // dlw.wdk is the completion passed to CallMethod, in the place the other requests
                // use OnResult.
                proxy._cx.CallMethod(proxy._oid, 587, ms.ToArray() ,h.wdk);
            }
        }
    }
    private sealed partial class dlw {
        /// <summary>
        /// Set by ImportCandidateStatusRequest.Send before CallMethod is invoked.
        /// </summary>
        public Eldelin.Concurrency.ClientContext clientcx;
        /// <summary>
        /// Back-reference to the request that owns the callback, set in Send.
        /// </summary>
        public Eldelin_Broker_Api_Library_Proxy.ImportCandidateStatusRequest request;
        public dlw() {}
    }
}
