/*
 * Forwards library queries (extended track info, artist lists, discover data, a full collection
 * dump, two server paths and spreadsheet exports) to a remote object by encoding arguments into a
 * byte payload and calling `_cx.CallMethod` with `_oid`. Every method follows the same path: queue
 * work on `_cx.ClientContext`, write the arguments in parameter order, make the call, then decode
 * the reply and hand a `Base.Result` to `cb_result` through `_.Post`. List arguments and list
 * replies share one layout: a length-prefixed block holding an integer count followed by that many
 * elements. No method returns anything directly; the outcome reaches the caller only through the
 * callback.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Zalsabex.Broker;
using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;
using Eldelin.Msg.Music;
using Eldelin.Msg.Music.Dump;
using Base;
using Base;

public partial class Eldelin_Broker_Api_Library_Proxy:Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy,Zalsabex.Broker.RemotingThread>,Zalsabex.Broker.Remoting.IReferenceTypeProxy,Zalsabex.Broker.Api.Library {
    // @public Task<ExtendedTrackInfo> GetExtendedTrackInfoAsync(long trackid, ExtendedTrackInfoIntent intent)
    public void remote_SharedObject_GetExtendedTrackInfoAsync(long trackid,Zalsabex.Broker.Api.ExtendedTrackInfoIntent intent,Base.ResultCallback<Zalsabex.Broker.Api.ExtendedTrackInfo> cb_result) {
        // The work is queued rather than run inline, so this method returns before any encoding
        // happens and a faulty argument only surfaces inside the queued work.
        _cx.ClientContext.Post((_) => {
            // The payload is copied out with `ToArray` before the stream is disposed, so the
            // completion handler, which may run later, never touches the disposed stream.
            using(MemoryStream stream=new MemoryStream()){
            // Arguments are written in parameter order, id first and then the intent as its
            // integer value, and the receiving side must read them in that same order.
            Zalsabex.Broker.Remoting.RemotingUtils.WriteLong(trackid,stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)intent,stream);
            // The lambda runs when the call completes; on success `result.Value` is the reply
            // payload, and otherwise `result` carries the failure.
            _cx.CallMethod(_oid,744,stream.ToArray(),(result)=>{
                if(result.IsSuccess){
                    // `pos` is the read cursor into the reply, and each read advances it past what
                    // it consumed.
                    int pos=0;
                    byte[] buff=result.Value;
                    // The decoded object is cast to the expected type, so a reply holding a
                    // different non-null type throws `InvalidCastException` here.
                    var ret=(Zalsabex.Broker.Api.ExtendedTrackInfo)_cx.GetObject(buff,ref pos);
                    // A null `cb_result` still costs the full round trip and decode; the result is
                    // then simply dropped.
                    if(cb_result != null) _.Post(()=>cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.ExtendedTrackInfo>(ret)));
                } else {
                    // On failure nothing is decoded, and the `Result` is built from the failed
                    // call result so that its error is passed through.
                    if(cb_result != null) _.Post(()=>cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.ExtendedTrackInfo>(result)));
                }
            });
            }
        },null);
    }
    // @public Task<IList<ExtendedTrackInfo>> GetExtendedTrackInfoAsync(IEnumerable<TrackBase> tracks, ExtendedTrackInfoIntent intent)
    public void remote_SharedObject_GetExtendedTrackInfoAsync(System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.TrackBase> tracks,Zalsabex.Broker.Api.ExtendedTrackInfoIntent intent,Base.ResultCallback<System.Collections.Generic.IList<Zalsabex.Broker.Api.ExtendedTrackInfo>> cb_result) {
        _cx.ClientContext.Post((_) => {
            using(MemoryStream stream=new MemoryStream()){
            // `BeginLengthPrefix` returns a marker that `EndLengthPrefix` uses to fill in the size
            // of the block written in between, which brackets the count and all elements.
            int _1_=Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream); {
            // `tracks` is enumerated twice, once by `Count()` and once by the `foreach`, so it
            // must yield the same items both times or the count will not match the elements
            // written; a null `tracks` makes `Count()` throw.
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(tracks.Count(),stream);
            foreach(var item in tracks){
            // Each track is written as a whole object through `PutObject`, in enumeration order.
            _cx.PutObject(item,stream,false);}
            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream,_1_);}
            // The intent goes after the closed list block, matching the parameter order.
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)intent,stream);
            _cx.CallMethod(_oid,745,stream.ToArray(),(result)=>{
                if(result.IsSuccess){
                    int pos=0;
                    byte[] buff=result.Value;
                    // The first integer of the reply is the list block's length prefix; its value
                    // is not needed here, so it is read only to move `pos` past it.
                    Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(buff,ref pos);
                    System.Collections.Generic.IList<Zalsabex.Broker.Api.ExtendedTrackInfo> ret=null;
                    // The element count follows the prefix; for a count of 3, three objects are
                    // then read in sequence.
                    int _1_=Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(buff,ref pos);
                    // The count is used as the initial capacity, and a count of 0 yields an empty
                    // list rather than null.
                    ret=new System.Collections.Generic.List<Zalsabex.Broker.Api.ExtendedTrackInfo>(_1_);
                    for(int _2_=0;_2_ < _1_;_2_++){
                    // Each element is decoded from the current `pos` and cast, so the elements
                    // keep the order in which they were sent.
                    var _3_=(Zalsabex.Broker.Api.ExtendedTrackInfo)_cx.GetObject(buff,ref pos);
                    ret.Add(_3_);}
                    if(cb_result != null) _.Post(()=>cb_result.Invoke(new Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.ExtendedTrackInfo>>(ret)));
                } else {
                    if(cb_result != null) _.Post(()=>cb_result.Invoke(new Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.ExtendedTrackInfo>>(result)));
                }
            });
            }
        },null);
    }
    // @public Task<IList<ExtendedTrackInfo>> GetExtendedTrackInfoAsync(IEnumerable<long> trackids, ExtendedTrackInfoIntent intent)
    public void remote_SharedObject_GetExtendedTrackInfoAsync(System.Collections.Generic.IEnumerable<long> trackids,Zalsabex.Broker.Api.ExtendedTrackInfoIntent intent,Base.ResultCallback<System.Collections.Generic.IList<Zalsabex.Broker.Api.ExtendedTrackInfo>> cb_result) {
        _cx.ClientContext.Post((_) => {
            using(MemoryStream stream=new MemoryStream()){
            int _1_=Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream); {
            // The ids are enumerated twice here as well, by `Count()` and by the `foreach`; for
            // ids {5, 5} the block holds count 2 followed by both longs, because duplicates are
            // sent unchanged.
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(trackids.Count(),stream);
            foreach(var item in trackids){
            Zalsabex.Broker.Remoting.RemotingUtils.WriteLong(item,stream);}
            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream,_1_);}
            // The intent again follows the list block.
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)intent,stream);
            _cx.CallMethod(_oid,746,stream.ToArray(),(result)=>{
                if(result.IsSuccess){
                    int pos=0;
                    byte[] buff=result.Value;
                    // This skips the reply's length prefix, in the same way as the track-based
                    // overload.
                    Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(buff,ref pos);
                    System.Collections.Generic.IList<Zalsabex.Broker.Api.ExtendedTrackInfo> ret=null;
                    int _1_=Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(buff,ref pos);
                    ret=new System.Collections.Generic.List<Zalsabex.Broker.Api.ExtendedTrackInfo>(_1_);
                    for(int _2_=0;_2_ < _1_;_2_++){
                    var _3_=(Zalsabex.Broker.Api.ExtendedTrackInfo)_cx.GetObject(buff,ref pos);
                    ret.Add(_3_);}
                    if(cb_result != null) _.Post(()=>cb_result.Invoke(new Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.ExtendedTrackInfo>>(ret)));
                } else {
                    if(cb_result != null) _.Post(()=>cb_result.Invoke(new Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.ExtendedTrackInfo>>(result)));
                }
            });
            }
        },null);
    }
    // @public Task<IList<PerformerLite>> GetArtistListAsync(string keyname)
    public void remote_SharedObject_GetArtistListAsync(string keyname,Base.ResultCallback<System.Collections.Generic.IList<Zalsabex.Broker.Api.PerformerLite>> cb_result) {
        _cx.ClientContext.Post((_) => {
            using(MemoryStream stream=new MemoryStream()){
            // The key name is the whole payload, written as a single string.
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(keyname,stream);
            _cx.CallMethod(_oid,747,stream.ToArray(),(result)=>{
                if(result.IsSuccess){
                    int pos=0;
                    byte[] buff=result.Value;
                    // The performer list reply uses the same prefix, count and elements layout as
                    // the track info lists.
                    Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(buff,ref pos);
                    System.Collections.Generic.IList<Zalsabex.Broker.Api.PerformerLite> ret=null;
                    int _1_=Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(buff,ref pos);
                    ret=new System.Collections.Generic.List<Zalsabex.Broker.Api.PerformerLite>(_1_);
                    for(int _2_=0;_2_ < _1_;_2_++){
                    var _3_=(Zalsabex.Broker.Api.PerformerLite)_cx.GetObject(buff,ref pos);
                    ret.Add(_3_);}
                    if(cb_result != null) _.Post(()=>cb_result.Invoke(new Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.PerformerLite>>(ret)));
                } else {
                    if(cb_result != null) _.Post(()=>cb_result.Invoke(new Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.PerformerLite>>(result)));
                }
            });
            }
        },null);
    }
    // @public Task<DiscoverResult> GetDiscoverDataAsync(GetDiscoverDataParameters ps)
    public void remote_SharedObject_GetDiscoverDataAsync(Zalsabex.Broker.Api.GetDiscoverDataParameters ps,Base.ResultCallback<Zalsabex.Broker.Api.DiscoverResult> cb_result) {
        _cx.ClientContext.Post((_) => {
            using(MemoryStream stream=new MemoryStream()){
            // The parameter object is sent as a single object through `PutObject`, with no list
            // framing.
            _cx.PutObject(ps,stream,false);
            _cx.CallMethod(_oid,759,stream.ToArray(),(result)=>{
                if(result.IsSuccess){
                    int pos=0;
                    byte[] buff=result.Value;
                    var ret=(Zalsabex.Broker.Api.DiscoverResult)_cx.GetObject(buff,ref pos);
                    if(cb_result != null) _.Post(()=>cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.DiscoverResult>(ret)));
                } else {
                    if(cb_result != null) _.Post(()=>cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.DiscoverResult>(result)));
                }
            });
            }
        },null);
    }
    // @public Task<Collection> DumpAllAsync()
    public void remote_SharedObject_DumpAllAsync(Base.ResultCallback<Eldelin.Msg.Music.Dump.Collection> cb_result) {
        _cx.ClientContext.Post((_) => {
            using(MemoryStream stream=new MemoryStream()){
            // With no arguments, `ToArray` yields a zero-length payload, and the call is still
            // made.
            _cx.CallMethod(_oid,760,stream.ToArray(),(result)=>{
                if(result.IsSuccess){
                    int pos=0;
                    byte[] buff=result.Value;
                    // The collection is decoded with `ReadMessage` rather than `GetObject`, so its
                    // reply encoding differs from the API objects elsewhere in this class.
                    var ret=(Eldelin.Msg.Music.Dump.Collection)Zalsabex.Broker.Remoting.RemotingUtils.ReadMessage(buff,ref pos);
                    if(cb_result != null) _.Post(()=>cb_result.Invoke(new Base.Result<Eldelin.Msg.Music.Dump.Collection>(ret)));
                } else {
                    if(cb_result != null) _.Post(()=>cb_result.Invoke(new Base.Result<Eldelin.Msg.Music.Dump.Collection>(result)));
                }
            });
            }
        },null);
    }
    // @public Task<string> GetCDLibraryPath()
    public void remote_SharedObject_GetCDLibraryPath(Base.ResultCallback<string> cb_result) {
        _cx.ClientContext.Post((_) => {
            using(MemoryStream stream=new MemoryStream()){
            _cx.CallMethod(_oid,761,stream.ToArray(),(result)=>{
                if(result.IsSuccess){
                    int pos=0;
                    byte[] buff=result.Value;
                    // The reply holds only a string, decoded with `ReadString`.
                    var ret=Zalsabex.Broker.Remoting.RemotingUtils.ReadString(buff,ref pos);
                    if(cb_result != null) _.Post(()=>cb_result.Invoke(new Base.Result<string>(ret)));
                } else {
                    if(cb_result != null) _.Post(()=>cb_result.Invoke(new Base.Result<string>(result)));
                }
            });
            }
        },null);
    }
    // @public Task<string> GetDatabasePath()
    public void remote_SharedObject_GetDatabasePath(Base.ResultCallback<string> cb_result) {
        _cx.ClientContext.Post((_) => {
            using(MemoryStream stream=new MemoryStream()){
            // There are no arguments here, so the payload is empty, as in the library path
            // request.
            _cx.CallMethod(_oid,762,stream.ToArray(),(result)=>{
                if(result.IsSuccess){
                    int pos=0;
                    byte[] buff=result.Value;
                    var ret=Zalsabex.Broker.Remoting.RemotingUtils.ReadString(buff,ref pos);
                    if(cb_result != null) _.Post(()=>cb_result.Invoke(new Base.Result<string>(ret)));
                } else {
                    if(cb_result != null) _.Post(()=>cb_result.Invoke(new Base.Result<string>(result)));
                }
            });
            }
        },null);
    }
    // @public byte[] DumpToExcel(DumpToExcelSpec spec)
    public void remote_SharedObject_DumpToExcel(Zalsabex.Broker.Api.DumpToExcelSpec spec,Base.ResultCallback<byte[]> cb_result) {
        _cx.ClientContext.Post((_) => {
            using(MemoryStream stream=new MemoryStream()){
            // The spec is sent as one object, and the same encoding is used by `DumpToExcelFile`.
            _cx.PutObject(spec,stream,false);
            _cx.CallMethod(_oid,763,stream.ToArray(),(result)=>{
                if(result.IsSuccess){
                    int pos=0;
                    byte[] buff=result.Value;
                    // The reply is raw bytes read with `ReadByteArray`, not an object that is
                    // decoded further.
                    var ret=Zalsabex.Broker.Remoting.RemotingUtils.ReadByteArray(buff,ref pos);
                    if(cb_result != null) _.Post(()=>cb_result.Invoke(new Base.Result<byte[]>(ret)));
                } else {
                    if(cb_result != null) _.Post(()=>cb_result.Invoke(new Base.Result<byte[]>(result)));
                }
            });
            }
        },null);
    }
    // @public DumpToExcelResult DumpToExcelFile(DumpToExcelSpec spec)
    public void remote_SharedObject_DumpToExcelFile(Zalsabex.Broker.Api.DumpToExcelSpec spec,Base.ResultCallback<Zalsabex.Broker.Api.DumpToExcelResult> cb_result) {
        _cx.ClientContext.Post((_) => {
            using(MemoryStream stream=new MemoryStream()){
            // The request is encoded the same way as in `DumpToExcel`, but the reply is decoded as
            // a result object.
            _cx.PutObject(spec,stream,false);
            _cx.CallMethod(_oid,764,stream.ToArray(),(result)=>{
                if(result.IsSuccess){
                    int pos=0;
                    byte[] buff=result.Value;
                    // A reply that is not a `DumpToExcelResult` fails the cast here.
                    var ret=(Zalsabex.Broker.Api.DumpToExcelResult)_cx.GetObject(buff,ref pos);
                    if(cb_result != null) _.Post(()=>cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.DumpToExcelResult>(ret)));
                } else {
                    if(cb_result != null) _.Post(()=>cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.DumpToExcelResult>(result)));
                }
            });
            }
        },null);
    }
    // @public DumpToExcelResult DumpToExcelFile(IList<TrackBase> tracks)
    public void remote_SharedObject_DumpToExcelFile(System.Collections.Generic.IList<Zalsabex.Broker.Api.TrackBase> tracks,Base.ResultCallback<Zalsabex.Broker.Api.DumpToExcelResult> cb_result) {
        _cx.ClientContext.Post((_) => {
            using(MemoryStream stream=new MemoryStream()){
            int _1_=Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream); {
            // Because `tracks` is an `IList`, its `Count` property is read without a separate
            // enumeration pass; a null list throws here, inside the queued work.
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(tracks.Count,stream);
            foreach(var item in tracks){
            // Each track is written with `PutObject` inside the length-prefixed block, as in the
            // enumerable overload.
            _cx.PutObject(item,stream,false);}
            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream,_1_);}
            _cx.CallMethod(_oid,765,stream.ToArray(),(result)=>{
                if(result.IsSuccess){
                    int pos=0;
                    byte[] buff=result.Value;
                    // The reply is a single result object with no list framing, even though the
                    // request carried a list.
                    var ret=(Zalsabex.Broker.Api.DumpToExcelResult)_cx.GetObject(buff,ref pos);
                    if(cb_result != null) _.Post(()=>cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.DumpToExcelResult>(ret)));
                } else {
                    if(cb_result != null) _.Post(()=>cb_result.Invoke(new Base.Result<Zalsabex.Broker.Api.DumpToExcelResult>(result)));
                }
            });
            }
        },null);
    }
}
