/*
 * Each public method forwards a Library call to a remote object over the remoting connection and
 * reports its outcome through a callback. Every method follows the same path: PostCall runs a
 * lambda that gets clientcx, the argument is serialized into a MemoryStream, and _cx.CallMethod
 * sends the bytes with _oid and a fixed method number. The reply handler deserializes the returned
 * bytes and posts a success or failure Result through clientcx.Post. The methods share only _cx
 * and _oid, and none of them depends on another having been called first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Eldelin.Concurrency;
using Base;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

public partial class Eldelin_Broker_Api_Library_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Library_Proxy, RemotingThread>, IReferenceTypeProxy, Library
{
    /// <summary>
    /// Sends albumid as method 569 and returns a single AlbumEditInfo read from the reply.
    /// </summary>
    public void GetAlbumInfo(AlbumBase albumid, ResultCallback<AlbumEditInfo> cb_result)
    {
        // Work is queued through PostCall rather than done inline, so this method returns before
        // anything is serialized or sent.
        PostCall(clientcx => {
            using (MemoryStream s = new MemoryStream()) {
                // PutObject writes the argument in _cx's object encoding; GetObject on the reply
                // side reads values back in the same encoding.
                _cx.PutObject(albumid, s);
                // ToArray copies the buffer, so the bytes handed to CallMethod stay valid after
                // the using block disposes the stream.
                _cx.CallMethod(_oid, 569, s.ToArray(), result => {
                    if (result.IsSuccess) {
                        // ri is the read cursor into the reply bytes; GetObject advances it past
                        // each value it decodes.
                        int ri = 0;
                        byte[] resultb = result.Value;
                        AlbumEditInfo ret = (AlbumEditInfo)_cx.GetObject(resultb, ref ri);
                        // A null callback is allowed: the remote call still happens, but the
                        // result is dropped. Results go through clientcx.Post instead of being
                        // invoked from the reply handler.
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result<AlbumEditInfo>(ret)));
                    }
                    else {
                        // On failure the Result is built from the failed call result itself, so
                        // the caller sees the remote error rather than a default value.
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result<AlbumEditInfo>(result)));
                    }
                });
            }
        });
    }
    /// <summary>
    /// Sends the parameter object p as method 570 and returns the AlbumEditInfo the remote side
    /// sends back, decoded exactly as in GetAlbumInfo.
    /// </summary>
    public void SetAlbum(AlbumEditInfoParameters p, ResultCallback<AlbumEditInfo> cb_result)
    {
        PostCall(clientcx => {
            using (MemoryStream s = new MemoryStream()) {
                _cx.PutObject(p, s);
                // Method numbers are sequential across this class, from 569 to 578; each number
                // must match the remote dispatcher's entry for the same operation.
                _cx.CallMethod(_oid, 570, s.ToArray(), result => {
                    if (result.IsSuccess) {
                        int ri = 0;
                        byte[] resultb = result.Value;
                        AlbumEditInfo ret = (AlbumEditInfo)_cx.GetObject(resultb, ref ri);
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result<AlbumEditInfo>(ret)));
                    }
                    else {
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result<AlbumEditInfo>(result)));
                    }
                });
            }
        });
    }
    /// <summary>
    /// Same request and reply shape as GetAlbumInfo, using method 571 with a TrackBase key and a
    /// TrackEditInfo result.
    /// </summary>
    public void GetTrackInfo(TrackBase trackid, ResultCallback<TrackEditInfo> cb_result)
    {
        PostCall(clientcx => {
            using (MemoryStream s = new MemoryStream()) {
                _cx.PutObject(trackid, s);
                _cx.CallMethod(_oid, 571, s.ToArray(), result => {
                    if (result.IsSuccess) {
                        int ri = 0;
                        byte[] resultb = result.Value;
                        TrackEditInfo ret = (TrackEditInfo)_cx.GetObject(resultb, ref ri);
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result<TrackEditInfo>(ret)));
                    }
                    else {
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result<TrackEditInfo>(result)));
                    }
                });
            }
        });
    }
    /// <summary>
    /// Method 572: one WorkBase argument in, one WorkEditInfo out.
    /// </summary>
    public void GetWorkInfo(WorkBase workid, ResultCallback<WorkEditInfo> cb_result)
    {
        PostCall(clientcx => {
            using (MemoryStream s = new MemoryStream()) {
                _cx.PutObject(workid, s);
                _cx.CallMethod(_oid, 572, s.ToArray(), result => {
                    if (result.IsSuccess) {
                        int ri = 0;
                        byte[] resultb = result.Value;
                        WorkEditInfo ret = (WorkEditInfo)_cx.GetObject(resultb, ref ri);
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result<WorkEditInfo>(ret)));
                    }
                    else {
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result<WorkEditInfo>(result)));
                    }
                });
            }
        });
    }
    /// <summary>
    /// Method 573: one PerformanceBase argument in, one PerformanceEditInfo out.
    /// </summary>
    public void GetPerformanceInfo(PerformanceBase performanceid, ResultCallback<PerformanceEditInfo> cb_result)
    {
        PostCall(clientcx => {
            using (MemoryStream s = new MemoryStream()) {
                _cx.PutObject(performanceid, s);
                _cx.CallMethod(_oid, 573, s.ToArray(), result => {
                    if (result.IsSuccess) {
                        int ri = 0;
                        byte[] resultb = result.Value;
                        PerformanceEditInfo ret = (PerformanceEditInfo)_cx.GetObject(resultb, ref ri);
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result<PerformanceEditInfo>(ret)));
                    }
                    else {
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result<PerformanceEditInfo>(result)));
                    }
                });
            }
        });
    }
    /// <summary>
    /// Method 574: one PerformerBase argument in, one PerformerEditInfo out.
    /// </summary>
    public void GetPerformerInfo(PerformerBase performerid, ResultCallback<PerformerEditInfo> cb_result)
    {
        PostCall(clientcx => {
            using (MemoryStream s = new MemoryStream()) {
                _cx.PutObject(performerid, s);
                _cx.CallMethod(_oid, 574, s.ToArray(), result => {
                    if (result.IsSuccess) {
                        int ri = 0;
                        byte[] resultb = result.Value;
                        PerformerEditInfo ret = (PerformerEditInfo)_cx.GetObject(resultb, ref ri);
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result<PerformerEditInfo>(ret)));
                    }
                    else {
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result<PerformerEditInfo>(result)));
                    }
                });
            }
        });
    }
    /// <summary>
    /// Method 575 sends a PerformerEditInfoParameters object and decodes the PerformerEditInfo in
    /// the reply.
    /// </summary>
    public void SetPerformer(PerformerEditInfoParameters p, ResultCallback<PerformerEditInfo> cb_result)
    {
        PostCall(clientcx => {
            using (MemoryStream s = new MemoryStream()) {
                _cx.PutObject(p, s);
                _cx.CallMethod(_oid, 575, s.ToArray(), result => {
                    if (result.IsSuccess) {
                        int ri = 0;
                        byte[] resultb = result.Value;
                        PerformerEditInfo ret = (PerformerEditInfo)_cx.GetObject(resultb, ref ri);
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result<PerformerEditInfo>(ret)));
                    }
                    else {
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result<PerformerEditInfo>(result)));
                    }
                });
            }
        });
    }
    /// <summary>
    /// Method 576 is keyed by a plain string rather than an object, so the request is encoded
    /// differently from its siblings.
    /// </summary>
    public void GetGenreInfo(string genre, ResultCallback<GenreEditInfo> cb_result)
    {
        PostCall(clientcx => {
            using (MemoryStream s = new MemoryStream()) {
                // The genre goes through RemotingUtils.WriteString instead of _cx.PutObject, while
                // the reply is still decoded with GetObject.
                RemotingUtils.WriteString(genre, s);
                _cx.CallMethod(_oid, 576, s.ToArray(), result => {
                    if (result.IsSuccess) {
                        int ri = 0;
                        byte[] resultb = result.Value;
                        GenreEditInfo ret = (GenreEditInfo)_cx.GetObject(resultb, ref ri);
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result<GenreEditInfo>(ret)));
                    }
                    else {
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result<GenreEditInfo>(result)));
                    }
                });
            }
        });
    }
    /// <summary>
    /// Method 577 returns a list, so the reply is decoded as a header followed by that many
    /// TrackEditInfo objects.
    /// </summary>
    public void GetWorksForAlbum(AlbumBase albumid, ResultCallback<IList<TrackEditInfo>> cb_result)
    {
        PostCall(clientcx => {
            using (MemoryStream s = new MemoryStream()) {
                _cx.PutObject(albumid, s);
                _cx.CallMethod(_oid, 577, s.ToArray(), result => {
                    if (result.IsSuccess) {
                        int ri = 0;
                        byte[] resultb = result.Value;
                        // The first integer of the reply is read only to move ri past it; its
                        // value is discarded.
                        RemotingUtils.ReadInteger(resultb, ref ri);
                        // The second integer is the element count and also sets the list's initial
                        // capacity. For example, if count0 is 2, the loop calls GetObject twice,
                        // and each call starts at the ri left by the previous one.
                        int count0 = RemotingUtils.ReadInteger(resultb, ref ri);
                        IList<TrackEditInfo> ret = new List<TrackEditInfo>(count0);
                        // The items must be read in order, because each GetObject call depends on
                        // the cursor position left by the one before it.
                        for (int i0=0; i0<count0; i0++) {
                            TrackEditInfo i = (TrackEditInfo)_cx.GetObject(resultb, ref ri);
                            ret.Add(i);
                        }
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result<IList<TrackEditInfo>>(ret)));
                    }
                    else {
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result<IList<TrackEditInfo>>(result)));
                    }
                });
            }
        });
    }
    /// <summary>
    /// Method 578 sends a collection and gets a list back, using the same header layout in both
    /// directions: a reserved prefix, then a count, then the objects.
    /// </summary>
    public void MarkAlbumsSelected(IEnumerable<AlbumBase> albumids, ResultCallback<IList<AlbumEditInfo>> cb_result)
    {
        PostCall(clientcx => {
            using (MemoryStream s = new MemoryStream()) {
                // BeginLengthPrefix returns a marker that is kept in l_albumids and passed to
                // EndLengthPrefix after the items are written.
                int l_albumids = RemotingUtils.BeginLengthPrefix(s);
                // Count() and the foreach below each enumerate albumids, so the sequence must
                // yield the same items both times for the written count to match the objects that
                // follow.
                RemotingUtils.WriteInteger(albumids.Count(), s);
                foreach (AlbumBase ii in albumids)
                    _cx.PutObject(ii, s);
                // EndLengthPrefix must run after the last PutObject and before ToArray, so the
                // bytes sent include the completed prefix.
                RemotingUtils.EndLengthPrefix(s, l_albumids);
                _cx.CallMethod(_oid, 578, s.ToArray(), result => {
                    if (result.IsSuccess) {
                        int ri = 0;
                        byte[] resultb = result.Value;
                        // The reply uses the same header layout as GetWorksForAlbum: the skipped
                        // integer comes first, then the count of AlbumEditInfo objects.
                        RemotingUtils.ReadInteger(resultb, ref ri);
                        int count0 = RemotingUtils.ReadInteger(resultb, ref ri);
                        IList<AlbumEditInfo> ret = new List<AlbumEditInfo>(count0);
                        for (int i0=0; i0<count0; i0++) {
                            AlbumEditInfo i = (AlbumEditInfo)_cx.GetObject(resultb, ref ri);
                            ret.Add(i);
                        }
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result<IList<AlbumEditInfo>>(ret)));
                    }
                    else {
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result<IList<AlbumEditInfo>>(result)));
                    }
                });
            }
        });
    }
}
