/*
 * Client-side proxy calls that forward export and maintenance requests to a remote object and
 * decode its replies. Every method posts its work onto _cx, serializes its arguments into a
 * MemoryStream, and sends them with _cx.CallMethod, addressing the remote object by _oid and a
 * fixed method number. The reply handler either decodes the payload or passes the failed result
 * through unchanged. In both cases the user callback is posted through clientcx, so it runs via
 * that context rather than inside the reply handler. Collection arguments are written as a
 * length-prefixed block holding an element count followed by each element.
 */
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Zalsabex.Concurrency;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

/// <summary>
/// Every method here depends on two shared members: _cx does the serialization and transport, and
/// _oid names the remote instance that receives each numbered call.
/// </summary>
public class Zalsabex_Broker_Api_Library_Proxy : SharedObject<Zalsabex_Broker_Api_Library_Proxy,RemotingThread> , IReferenceTypeProxy , Library 
{
    /// <summary>
    /// Sends method 538 and decodes the reply as a raw byte array. A null cb_result still performs
    /// the remote call, but the result is dropped.
    /// </summary>
    public void DumpToExcel(DumpToExcelSpec spec,ResultCallback<byte[]> cb_result) {
        // clientcx is the context handed to this lambda, and it is kept so the eventual callback
        // can be posted back through it.
        _cx.Post( clientcx => {
            using (var mm = new MemoryStream()) {
                // A single object argument is written directly with PutObject. Unlike the list
                // overloads, it has no length prefix or count.
                _cx.PutObject(spec, mm);
                // ToArray copies the buffer before the using block disposes mm, so the reply
                // lambda never touches the stream.
                _cx.CallMethod(_oid,538 ,mm.ToArray(),result => {
                if (result.IsSuccess) {
                    var i0=0;
                    var s0= result.Value;
                      // i0 is the read cursor. It starts at 0 and ReadByteArray advances it past
                      // the array it consumes.
                      var s1 = RemotingUtils.ReadByteArray(s0, ref i0 ) ;
                    var ret=s1;
                    if (cb_result != null) clientcx.Post(()=>cb_result(new Result<byte[]>(ret)));
                    }
                else { 
                // Building the Result from the failed result carries the remote error through to
                // the caller instead of a value.
                if (cb_result != null) clientcx.Post(()=>cb_result(new Result<byte[]>(result)));
                }
                });
            }
        });
    }
    /// <summary>
    /// Takes the same spec type as the byte-array overload. Only the callback's type parameter
    /// picks this one, which calls method 539 and expects a serialized DumpToExcelResult.
    /// </summary>
    public void DumpToExcel(DumpToExcelSpec spec,ResultCallback<DumpToExcelResult> cb_result) {
        _cx.Post( clientcx => {
            using (var mm = new MemoryStream()) {
                _cx.PutObject(spec, mm);
                _cx.CallMethod(_oid,539 ,mm.ToArray(),result => {
                if (result.IsSuccess) {
                    var i0=0;
                    var s0= result.Value;
                      // GetObject deserializes the next object at i0. The cast throws if the reply
                      // holds a different type.
                      var s1 = (Zalsabex.Broker.Api.DumpToExcelResult)_cx.GetObject(s0, ref i0 ) ;
                    var ret=s1;
                    if (cb_result != null) clientcx.Post(()=>cb_result(new Result<DumpToExcelResult>(ret)));
                    }
                else { 
                if (cb_result != null) clientcx.Post(()=>cb_result(new Result<DumpToExcelResult>(result)));
                }
                });
            }
        });
    }
    /// <summary>
    /// Although it shares the DumpToExcel name, this overload takes a CsvExportSpec, calls method
    /// 540 and yields a CsvExportHandle.
    /// </summary>
    public void DumpToExcel(CsvExportSpec spec,ResultCallback<CsvExportHandle> cb_result) {
        _cx.Post( clientcx => {
            using (var mm = new MemoryStream()) {
                _cx.PutObject(spec, mm);
                _cx.CallMethod(_oid,540 ,mm.ToArray(),result => {
                if (result.IsSuccess) {
                    var i0=0;
                    var s0= result.Value;
                      var s1 = (Zalsabex.Broker.Api.CsvExportHandle)_cx.GetObject(s0, ref i0 ) ;
                    var ret=s1;
                    if (cb_result != null) clientcx.Post(()=>cb_result(new Result<CsvExportHandle>(ret)));
                    }
                else { 
                if (cb_result != null) clientcx.Post(()=>cb_result(new Result<CsvExportHandle>(result)));
                }
                });
            }
        });
    }
    /// <summary>
    /// Method 541 receives a list of tracks. Elements are serialized one by one inside a
    /// length-prefixed block.
    /// </summary>
    public void DumpToExcel(IList<TrackBase> tracks,ResultCallback<DumpToExcelResult> cb_result) {
        _cx.Post( clientcx => {
            using (var mm = new MemoryStream()) {
                // BeginLengthPrefix returns a position, p0, that EndLengthPrefix later uses to
                // fill in the block length. The count and all elements must be written between the
                // two calls.
                var p0  = RemotingUtils.BeginLengthPrefix(mm);
                // For three tracks, this writes the integer 3 followed by three serialized
                // objects, all covered by the prefix.
                RemotingUtils.WriteInteger(tracks.Count,mm);
                    foreach (var item in tracks)
                    {
                    _cx.PutObject(item,mm);

                    }
                RemotingUtils.EndLengthPrefix(mm,p0);
                _cx.CallMethod(_oid,541 ,mm.ToArray(),result => {
                if (result.IsSuccess) {
                    var i0=0;
                    var s0= result.Value;
                      var s1 = (Zalsabex.Broker.Api.DumpToExcelResult)_cx.GetObject(s0, ref i0 ) ;
                    var ret=s1;
                    if (cb_result != null) clientcx.Post(()=>cb_result(new Result<DumpToExcelResult>(ret)));
                    }
                else { 
                if (cb_result != null) clientcx.Post(()=>cb_result(new Result<DumpToExcelResult>(result)));
                }
                });
            }
        });
    }
    /// <summary>
    /// Same layout as the track overload, but for albums, calling method 542.
    /// </summary>
    public void DumpToExcel(IList<AlbumBase> albums,ResultCallback<DumpToExcelResult> cb_result) {
        _cx.Post( clientcx => {
            using (var mm = new MemoryStream()) {
                var p0  = RemotingUtils.BeginLengthPrefix(mm);
                RemotingUtils.WriteInteger(albums.Count,mm);
                    foreach (var item in albums)
                    {
                    _cx.PutObject(item,mm);

                    }
                // Closing the prefix after the loop ensures the recorded length covers every album
                // written.
                RemotingUtils.EndLengthPrefix(mm,p0);
                _cx.CallMethod(_oid,542 ,mm.ToArray(),result => {
                if (result.IsSuccess) {
                    var i0=0;
                    var s0= result.Value;
                      var s1 = (Zalsabex.Broker.Api.DumpToExcelResult)_cx.GetObject(s0, ref i0 ) ;
                    var ret=s1;
                    if (cb_result != null) clientcx.Post(()=>cb_result(new Result<DumpToExcelResult>(ret)));
                    }
                else { 
                if (cb_result != null) clientcx.Post(()=>cb_result(new Result<DumpToExcelResult>(result)));
                }
                });
            }
        });
    }
    /// <summary>
    /// Same layout again for performers, calling method 543.
    /// </summary>
    public void DumpToExcel(IList<PerformerBase> performers,ResultCallback<DumpToExcelResult> cb_result) {
        _cx.Post( clientcx => {
            using (var mm = new MemoryStream()) {
                var p0  = RemotingUtils.BeginLengthPrefix(mm);
                RemotingUtils.WriteInteger(performers.Count,mm);
                    foreach (var item in performers)
                    {
                    _cx.PutObject(item,mm);

                    }
                RemotingUtils.EndLengthPrefix(mm,p0);
                _cx.CallMethod(_oid,543 ,mm.ToArray(),result => {
                if (result.IsSuccess) {
                    var i0=0;
                    var s0= result.Value;
                      // The reply is a single DumpToExcelResult regardless of how many performers
                      // were sent.
                      var s1 = (Zalsabex.Broker.Api.DumpToExcelResult)_cx.GetObject(s0, ref i0 ) ;
                    var ret=s1;
                    if (cb_result != null) clientcx.Post(()=>cb_result(new Result<DumpToExcelResult>(ret)));
                    }
                else { 
                if (cb_result != null) clientcx.Post(()=>cb_result(new Result<DumpToExcelResult>(result)));
                }
                });
            }
        });
    }
    /// <summary>
    /// A single Playlist is sent as one object with no prefix, calling method 544.
    /// </summary>
    public void DumpToExcel(Playlist playlist,ResultCallback<DumpToExcelResult> cb_result) {
        _cx.Post( clientcx => {
            using (var mm = new MemoryStream()) {
                _cx.PutObject(playlist, mm);
                _cx.CallMethod(_oid,544 ,mm.ToArray(),result => {
                if (result.IsSuccess) {
                    var i0=0;
                    var s0= result.Value;
                      var s1 = (Zalsabex.Broker.Api.DumpToExcelResult)_cx.GetObject(s0, ref i0 ) ;
                    var ret=s1;
                    if (cb_result != null) clientcx.Post(()=>cb_result(new Result<DumpToExcelResult>(ret)));
                    }
                else { 
                if (cb_result != null) clientcx.Post(()=>cb_result(new Result<DumpToExcelResult>(result)));
                }
                });
            }
        });
    }
    /// <summary>
    /// Method 545 takes a general sequence, so it is enumerated twice: once for Count and once for
    /// the loop. A lazily generated sequence must yield the same items both times, or the count
    /// will not match the elements written.
    /// </summary>
    public void ImportCandidates(IEnumerable<ImportCandidate> candidates,ResultCallback<IList<ImportCandidateStatus>> cb_result) {
        _cx.Post( clientcx => {
            using (var mm = new MemoryStream()) {
                var p0  = RemotingUtils.BeginLengthPrefix(mm);
                RemotingUtils.WriteInteger(Enumerable.Count(candidates),mm);
                    foreach (var item in candidates)
                    {
                    _cx.PutObject(item,mm);

                    }
                RemotingUtils.EndLengthPrefix(mm,p0);
                _cx.CallMethod(_oid,545 ,mm.ToArray(),result => {
                if (result.IsSuccess) {
                    var i0=0;
                    var s0= result.Value;
                    // The first integer in the reply is read and discarded, matching the
                    // length-prefixed layout the requests use. The integer after it is the element
                    // count.
                    RemotingUtils.ReadInteger(s0,ref i0);
                      var s1 = RemotingUtils.ReadInteger(s0, ref i0 ) ;
                    // Capacity is preset to the decoded count. A count of 0 skips the loop and
                    // delivers an empty list.
                    var ret=new List<Zalsabex.Broker.Api.ImportCandidateStatus>(s1);
                    for ( var i1=0; i1<s1; i1++ ) {
                        // Each status object is deserialized in order, with i0 advancing past it.
                        var item=(ImportCandidateStatus)_cx.GetObject(s0,ref i0);
                        ret.Add( item);
                    
                    }
                    if (cb_result != null) clientcx.Post(()=>cb_result(new Result<IList<ImportCandidateStatus>>(ret)));
                    }
                else { 
                if (cb_result != null) clientcx.Post(()=>cb_result(new Result<IList<ImportCandidateStatus>>(result)));
                }
                });
            }
        });
    }
    /// <summary>
    /// Method 546 sends ids as raw longs via WriteLong rather than as serialized objects. The same
    /// count-then-elements block is used.
    /// </summary>
    public void GetBrokenTrackIds(IEnumerable<long> ids,ResultCallback<IEnumerable<long>> cb_result) {
        _cx.Post( clientcx => {
            using (var mm = new MemoryStream()) {
                var p0  = RemotingUtils.BeginLengthPrefix(mm);
                RemotingUtils.WriteInteger(Enumerable.Count(ids),mm);
                    foreach (var item in ids)
                    {
                    RemotingUtils.WriteLong(item,mm);
                    }
                RemotingUtils.EndLengthPrefix(mm,p0);
                _cx.CallMethod(_oid,546 ,mm.ToArray(),result => {
                if (result.IsSuccess) {
                    var i0=0;
                    var s0= result.Value;
                    // Skips the leading integer before reading the element count, as the other
                    // list replies do.
                    RemotingUtils.ReadInteger(s0,ref i0);
                      var s1 = RemotingUtils.ReadInteger(s0, ref i0 ) ;
                    var ret=new List<long>(s1);
                    for ( var i1=0; i1<s1; i1++ ) {
                        // Each id is read back as a long, so the reply must contain exactly s1
                        // longs after the count.
                        var item=RemotingUtils.ReadLong(s0,ref i0);
                        ret.Add( item);
                        
                    }
                    // The concrete List is handed back typed as IEnumerable<long>.
                    if (cb_result != null) clientcx.Post(()=>cb_result(new Result<IEnumerable<long>>(ret)));
                    }
                else { 
                if (cb_result != null) clientcx.Post(()=>cb_result(new Result<IEnumerable<long>>(result)));
                }
                });
            }
        });
    }
    /// <summary>
    /// Method 547 uses the same raw-long id encoding as the broken-track query. The reply decodes
    /// into TrackExportInfo objects instead of ids.
    /// </summary>
    public void GetTrackExportInfos(IEnumerable<long> ids,ResultCallback<IList<TrackExportInfo>> cb_result) {
        _cx.Post( clientcx => {
            using (var mm = new MemoryStream()) {
                var p0  = RemotingUtils.BeginLengthPrefix(mm);
                RemotingUtils.WriteInteger(Enumerable.Count(ids),mm);
                    foreach (var item in ids)
                    {
                    RemotingUtils.WriteLong(item,mm);
                    }
                RemotingUtils.EndLengthPrefix(mm,p0);
                _cx.CallMethod(_oid,547 ,mm.ToArray(),result => {
                if (result.IsSuccess) {
                    var i0=0;
                    var s0= result.Value;
                    // The leading integer is discarded, and the following integer gives how many
                    // TrackExportInfo objects follow.
                    RemotingUtils.ReadInteger(s0,ref i0);
                      var s1 = RemotingUtils.ReadInteger(s0, ref i0 ) ;
                    var ret=new List<Zalsabex.Broker.Api.TrackExportInfo>(s1);
                    for ( var i1=0; i1<s1; i1++ ) {
                        // Each TrackExportInfo is deserialized with GetObject and cast, advancing
                        // i0 past it.
                        var item=(TrackExportInfo)_cx.GetObject(s0,ref i0);
                        ret.Add( item);
                    
                    }
                    if (cb_result != null) clientcx.Post(()=>cb_result(new Result<IList<TrackExportInfo>>(ret)));
                    }
                else { 
                // On failure, the remote error is passed through as a
                // Result<IList<TrackExportInfo>> with no list built.
                if (cb_result != null) clientcx.Post(()=>cb_result(new Result<IList<TrackExportInfo>>(result)));
                }
                });
            }
        });
    }

}
