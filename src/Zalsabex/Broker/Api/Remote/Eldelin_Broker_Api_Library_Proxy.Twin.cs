/*
 * Forwards calls on a library object to a remote peer. Each public method encodes its argument
 * sequence into a byte payload and sends it with _cx.CallMethod, tagged with _oid and its own
 * method number from 587 to 595. It then decodes the reply into a list. All nine methods follow
 * one pattern: the request is built inside a delegate posted to _cx, and the reply handler reads a
 * discarded leading integer, then an element count, then that many elements. The outcome reaches
 * cb_result through a further Post on the ClientContext given to that delegate, and a failed call
 * is passed on by wrapping the failed result without decoding it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

namespace Zalsabex.Broker.Api.Remote {
using Base;

public partial class Eldelin_Broker_Api_Library_Proxy : SharedObject<Eldelin_Broker_Api_Library_Proxy, RemotingThread>, IReferenceTypeProxy, Library {
    /// <summary>
    /// Sends ids under method number 587 and yields the decoded ImportCandidateStatus objects. Its
    /// request layout is the one every method here uses: length prefix, element count, elements.
    /// </summary>
    public void ImportAlbumDirs(IEnumerable<long> ids, ResultCallback<IList<ImportCandidateStatus>> cb_result) {
        // Encoding and sending happen inside the posted delegate, so ids is read when that
        // delegate runs. clientcx is captured here and used later to deliver cb_result.
        _cx.Post(delegate(ClientContext clientcx) {
            using (MemoryStream param = new MemoryStream()) {
                // BeginLengthPrefix returns the stream position that EndLengthPrefix later needs,
                // so the two calls must bracket every payload write and use the same position
                // value.
                int __pkt_len_pos = RemotingUtils.BeginLengthPrefix(param);
                // ids is enumerated twice, once by Count() and once by the foreach, so it must
                // yield the same items both times for the count to match the longs that follow. An
                // empty sequence writes a count of 0 and no elements; a null one makes Count()
                // throw ArgumentNullException inside the delegate.
                RemotingUtils.WriteInteger(ids.Count(), param);
                foreach (long _tmp0 in ids) {
                    RemotingUtils.WriteLong(_tmp0, param);
                }
                // Must run after the last element is written and before ToArray, so the bytes sent
                // include whatever EndLengthPrefix writes at the saved position.
                RemotingUtils.EndLengthPrefix(param, __pkt_len_pos);
                // ToArray copies the stream into a new array, so the bytes passed on stay valid
                // after the using block disposes the stream. For example, ids {7, 9} go out as the
                // prefix, the integer 2, then the longs 7 and 9.
                _cx.CallMethod(_oid, 587, param.ToArray(), delegate(Result<byte[]> result) {
                    if (result.IsSuccess) {
                        int __pkt_pos = 0;
                        byte[] resultval = result.Value;
                        // The reply starts with an integer whose value is not used; reading it
                        // only moves __pkt_pos past it to the element count.
                        RemotingUtils.ReadInteger(resultval, ref __pkt_pos);
                        // _len sets both the loop count and the list's initial capacity; a
                        // negative value would make the List constructor throw
                        // ArgumentOutOfRangeException.
                        int _len = RemotingUtils.ReadInteger(resultval, ref __pkt_pos);
                        var ret = new List<ImportCandidateStatus>(_len);
                        for (int i = 0; i < _len; i++) {
                            // GetObject advances __pkt_pos past each object, so elements must be
                            // read strictly in order. The cast throws InvalidCastException if
                            // another type comes back.
                            ImportCandidateStatus item = (ImportCandidateStatus) _cx.GetObject(resultval, ref __pkt_pos);
                            ret.Add(item);
                        }
                        // The finished list is handed to clientcx through Post rather than invoked
                        // here. With a null cb_result, the remote call and decoding still happen
                        // and the list is dropped.
                        if (cb_result != null) clientcx.Post(delegate { cb_result.Invoke(new Result<IList<ImportCandidateStatus>>(ret)); });
                    } else {
                        // On failure nothing is decoded; the failed byte-array result is wrapped
                        // so its error reaches cb_result as a Result of the declared list type.
                        if (cb_result != null) clientcx.Post(delegate { cb_result.Invoke(new Result<IList<ImportCandidateStatus>>(result)); });
                    }
                });
            }
        });
    }
    /// <summary>
    /// Uses the same request layout as ImportAlbumDirs but sends under method number 588, and the
    /// reply elements are plain longs rather than objects.
    /// </summary>
    public void ImportAlbumDirsAsTracks(IEnumerable<long> ids, ResultCallback<IEnumerable<long>> cb_result) {
        _cx.Post(delegate(ClientContext clientcx) {
            using (MemoryStream param = new MemoryStream()) {
                int __pkt_len_pos = RemotingUtils.BeginLengthPrefix(param);
                RemotingUtils.WriteInteger(ids.Count(), param);
                foreach (long _tmp1 in ids) {
                    RemotingUtils.WriteLong(_tmp1, param);
                }
                RemotingUtils.EndLengthPrefix(param, __pkt_len_pos);
                _cx.CallMethod(_oid, 588, param.ToArray(), delegate(Result<byte[]> result) {
                    if (result.IsSuccess) {
                        int __pkt_pos = 0;
                        byte[] resultval = result.Value;
                        RemotingUtils.ReadInteger(resultval, ref __pkt_pos);
                        int _len = RemotingUtils.ReadInteger(resultval, ref __pkt_pos);
                        var ret = new List<Int64>(_len);
                        for (int i = 0; i < _len; i++) {
                            // Each ReadLong moves __pkt_pos forward, so a reply count of 3 makes
                            // the loop read three longs back to back.
                            Int64 item = RemotingUtils.ReadLong(resultval, ref __pkt_pos);
                            ret.Add(item);
                        }
                        // The List<Int64> is passed to cb_result typed only as IEnumerable<long>.
                        if (cb_result != null) clientcx.Post(delegate { cb_result.Invoke(new Result<IEnumerable<long>>(ret)); });
                    } else {
                        if (cb_result != null) clientcx.Post(delegate { cb_result.Invoke(new Result<IEnumerable<long>>(result)); });
                    }
                });
            }
        });
    }
    /// <summary>
    /// Encodes ids exactly as ImportAlbumDirs does, but under method number 589, and decodes the
    /// reply as TrackExportInfo objects. The same reply decoding is shared by this method and the
    /// six object-list methods below.
    /// </summary>
    public void TrackIds(IEnumerable<long> ids, ResultCallback<IList<TrackExportInfo>> cb_result) {
        _cx.Post(delegate(ClientContext clientcx) {
            using (MemoryStream param = new MemoryStream()) {
                int __pkt_len_pos = RemotingUtils.BeginLengthPrefix(param);
                RemotingUtils.WriteInteger(ids.Count(), param);
                foreach (long _tmpId in ids) {
                    RemotingUtils.WriteLong(_tmpId, param);
                }
                RemotingUtils.EndLengthPrefix(param, __pkt_len_pos);
                // Only the number 589 tells this request apart on the wire from the two import
                // calls, which send the same layout of count and longs.
                _cx.CallMethod(_oid, 589, param.ToArray(), delegate(Result<byte[]> result) {
                    if (result.IsSuccess) {
                        int __pkt_pos = 0;
                        byte[] resultval = result.Value;
                        RemotingUtils.ReadInteger(resultval, ref __pkt_pos);
                        int _len = RemotingUtils.ReadInteger(resultval, ref __pkt_pos);
                        var ret = new List<TrackExportInfo>(_len);
                        for (int i = 0; i < _len; i++) {
                            TrackExportInfo item = (TrackExportInfo) _cx.GetObject(resultval, ref __pkt_pos);
                            ret.Add(item);
                        }
                        if (cb_result != null) clientcx.Post(delegate { cb_result.Invoke(new Result<IList<TrackExportInfo>>(ret)); });
                    } else {
                        if (cb_result != null) clientcx.Post(delegate { cb_result.Invoke(new Result<IList<TrackExportInfo>>(result)); });
                    }
                });
            }
        });
    }
    /// <summary>
    /// Sends AlbumBase objects rather than ids, under method number 590, and receives
    /// TrackExportInfo objects.
    /// </summary>
    public void Albums(IEnumerable<AlbumBase> albums, ResultCallback<IList<TrackExportInfo>> cb_result) {
        _cx.Post(delegate(ClientContext clientcx) {
            using (MemoryStream param = new MemoryStream()) {
                int __pkt_len_pos = RemotingUtils.BeginLengthPrefix(param);
                RemotingUtils.WriteInteger(albums.Count(), param);
                foreach (AlbumBase _tmp2 in albums) {
                    // Each album is written by _cx.PutObject in enumeration order after the count,
                    // so the count and the objects written must agree. Like ids above, albums is
                    // enumerated twice.
                    _cx.PutObject(_tmp2, param, false);
                }
                RemotingUtils.EndLengthPrefix(param, __pkt_len_pos);
                // The reply handler below matches the one in TrackIds; only the outgoing objects
                // and the method number differ.
                _cx.CallMethod(_oid, 590, param.ToArray(), delegate(Result<byte[]> result) {
                    if (result.IsSuccess) {
                        int __pkt_pos = 0;
                        byte[] resultval = result.Value;
                        RemotingUtils.ReadInteger(resultval, ref __pkt_pos);
                        int _len = RemotingUtils.ReadInteger(resultval, ref __pkt_pos);
                        var ret = new List<TrackExportInfo>(_len);
                        for (int i = 0; i < _len; i++) {
                            TrackExportInfo item = (TrackExportInfo) _cx.GetObject(resultval, ref __pkt_pos);
                            ret.Add(item);
                        }
                        if (cb_result != null) clientcx.Post(delegate { cb_result.Invoke(new Result<IList<TrackExportInfo>>(ret)); });
                    } else {
                        if (cb_result != null) clientcx.Post(delegate { cb_result.Invoke(new Result<IList<TrackExportInfo>>(result)); });
                    }
                });
            }
        });
    }
    /// <summary>
    /// Same shape as Albums, with TrackBase objects and method number 591.
    /// </summary>
    public void Tracks(IEnumerable<TrackBase> tracks, ResultCallback<IList<TrackExportInfo>> cb_result) {
        _cx.Post(delegate(ClientContext clientcx) {
            using (MemoryStream param = new MemoryStream()) {
                int __pkt_len_pos = RemotingUtils.BeginLengthPrefix(param);
                RemotingUtils.WriteInteger(tracks.Count(), param);
                foreach (TrackBase _tmp3 in tracks) {
                    _cx.PutObject(_tmp3, param, false);
                }
                RemotingUtils.EndLengthPrefix(param, __pkt_len_pos);
                // Each method here passes a different number from 587 to 595. Besides _oid and the
                // payload, it is the only value in the call that tells the requests apart.
                _cx.CallMethod(_oid, 591, param.ToArray(), delegate(Result<byte[]> result) {
                    if (result.IsSuccess) {
                        int __pkt_pos = 0;
                        byte[] resultval = result.Value;
                        RemotingUtils.ReadInteger(resultval, ref __pkt_pos);
                        int _len = RemotingUtils.ReadInteger(resultval, ref __pkt_pos);
                        var ret = new List<TrackExportInfo>(_len);
                        for (int i = 0; i < _len; i++) {
                            TrackExportInfo item = (TrackExportInfo) _cx.GetObject(resultval, ref __pkt_pos);
                            ret.Add(item);
                        }
                        if (cb_result != null) clientcx.Post(delegate { cb_result.Invoke(new Result<IList<TrackExportInfo>>(ret)); });
                    } else {
                        if (cb_result != null) clientcx.Post(delegate { cb_result.Invoke(new Result<IList<TrackExportInfo>>(result)); });
                    }
                });
            }
        });
    }
    /// <summary>
    /// Same shape as Albums, with WorkBase objects and method number 592.
    /// </summary>
    public void Works(IEnumerable<WorkBase> works, ResultCallback<IList<TrackExportInfo>> cb_result) {
        _cx.Post(delegate(ClientContext clientcx) {
            using (MemoryStream param = new MemoryStream()) {
                int __pkt_len_pos = RemotingUtils.BeginLengthPrefix(param);
                RemotingUtils.WriteInteger(works.Count(), param);
                foreach (WorkBase _tmp4 in works) {
                    _cx.PutObject(_tmp4, param, false);
                }
                RemotingUtils.EndLengthPrefix(param, __pkt_len_pos);
                _cx.CallMethod(_oid, 592, param.ToArray(), delegate(Result<byte[]> result) {
                    if (result.IsSuccess) {
                        int __pkt_pos = 0;
                        byte[] resultval = result.Value;
                        RemotingUtils.ReadInteger(resultval, ref __pkt_pos);
                        int _len = RemotingUtils.ReadInteger(resultval, ref __pkt_pos);
                        var ret = new List<TrackExportInfo>(_len);
                        for (int i = 0; i < _len; i++) {
                            TrackExportInfo item = (TrackExportInfo) _cx.GetObject(resultval, ref __pkt_pos);
                            ret.Add(item);
                        }
                        if (cb_result != null) clientcx.Post(delegate { cb_result.Invoke(new Result<IList<TrackExportInfo>>(ret)); });
                    } else {
                        if (cb_result != null) clientcx.Post(delegate { cb_result.Invoke(new Result<IList<TrackExportInfo>>(result)); });
                    }
                });
            }
        });
    }
    /// <summary>
    /// Same shape as Albums, with PerformanceBase objects and method number 593.
    /// </summary>
    public void Performances(IEnumerable<PerformanceBase> performances, ResultCallback<IList<TrackExportInfo>> cb_result) {
        _cx.Post(delegate(ClientContext clientcx) {
            using (MemoryStream param = new MemoryStream()) {
                int __pkt_len_pos = RemotingUtils.BeginLengthPrefix(param);
                RemotingUtils.WriteInteger(performances.Count(), param);
                foreach (PerformanceBase _tmp5 in performances) {
                    _cx.PutObject(_tmp5, param, false);
                }
                RemotingUtils.EndLengthPrefix(param, __pkt_len_pos);
                // A failed call skips decoding and reaches cb_result through the else branch
                // below.
                _cx.CallMethod(_oid, 593, param.ToArray(), delegate(Result<byte[]> result) {
                    if (result.IsSuccess) {
                        int __pkt_pos = 0;
                        byte[] resultval = result.Value;
                        RemotingUtils.ReadInteger(resultval, ref __pkt_pos);
                        int _len = RemotingUtils.ReadInteger(resultval, ref __pkt_pos);
                        var ret = new List<TrackExportInfo>(_len);
                        for (int i = 0; i < _len; i++) {
                            TrackExportInfo item = (TrackExportInfo) _cx.GetObject(resultval, ref __pkt_pos);
                            ret.Add(item);
                        }
                        if (cb_result != null) clientcx.Post(delegate { cb_result.Invoke(new Result<IList<TrackExportInfo>>(ret)); });
                    } else {
                        if (cb_result != null) clientcx.Post(delegate { cb_result.Invoke(new Result<IList<TrackExportInfo>>(result)); });
                    }
                });
            }
        });
    }
    /// <summary>
    /// Takes PerformerBase objects, the same element type as Performers. The two are encoded
    /// identically and differ only in method number, which is 594 here.
    /// </summary>
    public void Composers(IEnumerable<PerformerBase> composers, ResultCallback<IList<TrackExportInfo>> cb_result) {
        _cx.Post(delegate(ClientContext clientcx) {
            using (MemoryStream param = new MemoryStream()) {
                int __pkt_len_pos = RemotingUtils.BeginLengthPrefix(param);
                RemotingUtils.WriteInteger(composers.Count(), param);
                foreach (PerformerBase _tmp6 in composers) {
                    _cx.PutObject(_tmp6, param, false);
                }
                RemotingUtils.EndLengthPrefix(param, __pkt_len_pos);
                // Sending these objects under 595 instead would produce exactly the bytes and
                // number of a Performers call.
                _cx.CallMethod(_oid, 594, param.ToArray(), delegate(Result<byte[]> result) {
                    if (result.IsSuccess) {
                        int __pkt_pos = 0;
                        byte[] resultval = result.Value;
                        RemotingUtils.ReadInteger(resultval, ref __pkt_pos);
                        int _len = RemotingUtils.ReadInteger(resultval, ref __pkt_pos);
                        var ret = new List<TrackExportInfo>(_len);
                        for (int i = 0; i < _len; i++) {
                            TrackExportInfo item = (TrackExportInfo) _cx.GetObject(resultval, ref __pkt_pos);
                            ret.Add(item);
                        }
                        if (cb_result != null) clientcx.Post(delegate { cb_result.Invoke(new Result<IList<TrackExportInfo>>(ret)); });
                    } else {
                        if (cb_result != null) clientcx.Post(delegate { cb_result.Invoke(new Result<IList<TrackExportInfo>>(result)); });
                    }
                });
            }
        });
    }
    /// <summary>
    /// The last object-list method: PerformerBase objects sent under method number 595.
    /// </summary>
    public void Performers(IEnumerable<PerformerBase> performers, ResultCallback<IList<TrackExportInfo>> cb_result) {
        _cx.Post(delegate(ClientContext clientcx) {
            using (MemoryStream param = new MemoryStream()) {
                int __pkt_len_pos = RemotingUtils.BeginLengthPrefix(param);
                RemotingUtils.WriteInteger(performers.Count(), param);
                foreach (PerformerBase _tmp7 in performers) {
                    _cx.PutObject(_tmp7, param, false);
                }
                RemotingUtils.EndLengthPrefix(param, __pkt_len_pos);
                // As in every method here, cb_result is invoked only through clientcx.Post, in
                // both the success branch and the failure branch.
                _cx.CallMethod(_oid, 595, param.ToArray(), delegate(Result<byte[]> result) {
                    if (result.IsSuccess) {
                        int __pkt_pos = 0;
                        byte[] resultval = result.Value;
                        RemotingUtils.ReadInteger(resultval, ref __pkt_pos);
                        int _len = RemotingUtils.ReadInteger(resultval, ref __pkt_pos);
                        var ret = new List<TrackExportInfo>(_len);
                        for (int i = 0; i < _len; i++) {
                            TrackExportInfo item = (TrackExportInfo) _cx.GetObject(resultval, ref __pkt_pos);
                            ret.Add(item);
                        }
                        if (cb_result != null) clientcx.Post(delegate { cb_result.Invoke(new Result<IList<TrackExportInfo>>(ret)); });
                    } else {
                        if (cb_result != null) clientcx.Post(delegate { cb_result.Invoke(new Result<IList<TrackExportInfo>>(result)); });
                    }
                });
            }
        });
    }
} // End proxy
} // End namespace
