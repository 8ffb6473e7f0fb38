/*
 * Turns library calls for albums, genres, tracks and performers into remote method calls. Each
 * method serializes its arguments into a MemoryStream with RemotingUtils or _cx.PutObject, sends
 * the bytes through _cx.CallMethod with the object id _oid and a fixed method number, then decodes
 * the reply with _cx.GetObject. All work starts inside SafePost, whose lambda receives clientcx,
 * and every outcome reaches the caller by posting cb_result through that clientcx. Single-value
 * methods send one value and read back one object. List methods write a length-prefixed block
 * holding a count and the items, and read back a skipped integer, a count and that many objects.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

public partial class Eldelin_Broker_Api_Library_Proxy
    : SharedObject<Eldelin_Broker_Api_Library_Proxy, RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.Library
{
    /// <summary>
    /// Sends albumid as a single long with no length prefix and expects exactly one serialized
    /// object in the reply, which is cast to AlbumLite.
    /// </summary>
    public void GetAlbum(long albumid, ResultCallback<Zalsabex.Broker.Api.AlbumLite> cb_result)
    {
        // Everything, including serialization, runs inside the SafePost lambda, so the request is
        // built when that lambda runs rather than at the moment GetAlbum is called.
        SafePost(clientcx => {
            using (MemoryStream flat = new MemoryStream()) {
                RemotingUtils.WriteLong(albumid, flat);
                // The request buffer is copied out with ToArray before the using block disposes
                // the stream, so the completion below never touches the disposed MemoryStream.
                _cx.CallMethod(_oid, 716, flat.ToArray(), result => {
                if (result.IsSuccess) {
                    // rpos is the read cursor into the reply bytes; GetObject advances it by
                    // reference, so any further reads would continue where the object ended.
                    int rpos = 0;
                    byte[] bytes = result.Value;
                    // If the reply holds an object of another type, this cast throws
                    // InvalidCastException inside the completion, and cb_result is not posted.
                    Zalsabex.Broker.Api.AlbumLite ret = (Zalsabex.Broker.Api.AlbumLite)_cx.GetObject(bytes, ref rpos);
                    // When cb_result is null the remote call is still made, but its outcome is
                    // dropped. The callback is posted through clientcx rather than invoked
                    // directly from the CallMethod completion.
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.AlbumLite>(ret)));
                } else {
                    // A failed reply is not decoded; the failed result is rewrapped as a Result of
                    // the expected type, so the caller receives the failure instead of a value.
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.AlbumLite>(result)));
                }
                });
            }
        });
    }
    /// <summary>
    /// Sends a list of album ids as longs and reads back a list of AlbumLite objects in the order
    /// the reply holds them.
    /// </summary>
    public void AddAlbums(IEnumerable<long> albumids, ResultCallback<IList<Zalsabex.Broker.Api.AlbumLite>> cb_result)
    {
        SafePost(clientcx => {
            using (MemoryStream flat = new MemoryStream()) {
                // BeginLengthPrefix returns a marker position that EndLengthPrefix needs later to
                // close the block; both calls must wrap the count and all items.
                int mp = RemotingUtils.BeginLengthPrefix(flat);
                // albumids is enumerated twice, once by Count and once by the foreach, so a lazy
                // sequence must yield the same items both times or the count will not match the
                // items written. For ids 5 and 9 the block holds the integer 2, then the longs 5
                // and 9.
                RemotingUtils.WriteInteger(albumids.Count(), flat);
                foreach (long item1 in albumids) {
                    RemotingUtils.WriteLong(item1, flat);
                }
                // Closes the prefixed block opened above, using the marker mp; an empty sequence
                // still produces a block holding only the count 0.
                RemotingUtils.EndLengthPrefix(flat, mp);
                _cx.CallMethod(_oid, 717, flat.ToArray(), result => {
                if (result.IsSuccess) {
                    int rpos = 0;
                    byte[] bytes = result.Value;
                    // The first integer of a list reply is read only to move rpos past it; its
                    // value is not used.
                    RemotingUtils.ReadInteger(bytes, ref rpos);
                    // eret is the element count; with 0 the loop below never runs and an empty
                    // list is delivered.
                    int eret = RemotingUtils.ReadInteger(bytes, ref rpos);
                    // eret is passed as the initial capacity, so the list is sized once for the
                    // number of objects read below.
                    IList<Zalsabex.Broker.Api.AlbumLite> ret = new List<Zalsabex.Broker.Api.AlbumLite>(eret);
                    for (int eix = 0; eix < eret; eix++) {
                        Zalsabex.Broker.Api.AlbumLite ref1 = (Zalsabex.Broker.Api.AlbumLite)_cx.GetObject(bytes, ref rpos);
                        ret.Add(ref1);
                    }
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<Zalsabex.Broker.Api.AlbumLite>>(ret)));
                } else {
                    // Same failure handling as the single-value calls: no bytes are read, and the
                    // error is passed on as a list Result.
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<Zalsabex.Broker.Api.AlbumLite>>(result)));
                }
                });
            }
        });
    }
    /// <summary>
    /// Same request and reply layout as AddAlbums, but each album is written as a full object with
    /// _cx.PutObject instead of a long id.
    /// </summary>
    public void AddAlbumObjs(IEnumerable<Zalsabex.Broker.Api.AlbumBase> albumids, ResultCallback<IList<Zalsabex.Broker.Api.AlbumLite>> cb_result)
    {
        SafePost(clientcx => {
            using (MemoryStream flat = new MemoryStream()) {
                int mp = RemotingUtils.BeginLengthPrefix(flat);
                RemotingUtils.WriteInteger(albumids.Count(), flat);
                foreach (Zalsabex.Broker.Api.AlbumBase item2 in albumids) {
                    // Items are written one after another inside the prefixed block, after the
                    // count, in enumeration order; refless is false here as in every PutObject
                    // call in this file.
                    _cx.PutObject(item2, flat, refless: false);
                }
                RemotingUtils.EndLengthPrefix(flat, mp);
                _cx.CallMethod(_oid, 718, flat.ToArray(), result => {
                if (result.IsSuccess) {
                    int rpos = 0;
                    byte[] bytes = result.Value;
                    RemotingUtils.ReadInteger(bytes, ref rpos);
                    int eret = RemotingUtils.ReadInteger(bytes, ref rpos);
                    IList<Zalsabex.Broker.Api.AlbumLite> ret = new List<Zalsabex.Broker.Api.AlbumLite>(eret);
                    for (int eix = 0; eix < eret; eix++) {
                        Zalsabex.Broker.Api.AlbumLite ref2 = (Zalsabex.Broker.Api.AlbumLite)_cx.GetObject(bytes, ref rpos);
                        ret.Add(ref2);
                    }
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<Zalsabex.Broker.Api.AlbumLite>>(ret)));
                } else {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<Zalsabex.Broker.Api.AlbumLite>>(result)));
                }
                });
            }
        });
    }
    /// <summary>
    /// Sends genre names as strings inside a prefixed block and reads back a list of GenreLite
    /// objects.
    /// </summary>
    public void GetGenres(IEnumerable<string> genres, ResultCallback<IList<Zalsabex.Broker.Api.GenreLite>> cb_result)
    {
        SafePost(clientcx => {
            using (MemoryStream flat = new MemoryStream()) {
                int mp = RemotingUtils.BeginLengthPrefix(flat);
                RemotingUtils.WriteInteger(genres.Count(), flat);
                foreach (string item3 in genres) {
                    // Each string is written with RemotingUtils.WriteString right after the count,
                    // in the order the sequence yields them.
                    RemotingUtils.WriteString(item3, flat);
                }
                RemotingUtils.EndLengthPrefix(flat, mp);
                _cx.CallMethod(_oid, 719, flat.ToArray(), result => {
                if (result.IsSuccess) {
                    int rpos = 0;
                    byte[] bytes = result.Value;
                    RemotingUtils.ReadInteger(bytes, ref rpos);
                    int eret = RemotingUtils.ReadInteger(bytes, ref rpos);
                    IList<Zalsabex.Broker.Api.GenreLite> ret = new List<Zalsabex.Broker.Api.GenreLite>(eret);
                    for (int eix = 0; eix < eret; eix++) {
                        Zalsabex.Broker.Api.GenreLite ref3 = (Zalsabex.Broker.Api.GenreLite)_cx.GetObject(bytes, ref rpos);
                        ret.Add(ref3);
                    }
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<Zalsabex.Broker.Api.GenreLite>>(ret)));
                } else {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<Zalsabex.Broker.Api.GenreLite>>(result)));
                }
                });
            }
        });
    }
    /// <summary>
    /// Same shape as GetAlbum: one long in the request, one object in the reply, cast to TrackLite.
    /// </summary>
    public void GetTrack(long trackid, ResultCallback<Zalsabex.Broker.Api.TrackLite> cb_result)
    {
        SafePost(clientcx => {
            using (MemoryStream flat = new MemoryStream()) {
                RemotingUtils.WriteLong(trackid, flat);
                _cx.CallMethod(_oid, 720, flat.ToArray(), result => {
                if (result.IsSuccess) {
                    int rpos = 0;
                    byte[] bytes = result.Value;
                    Zalsabex.Broker.Api.TrackLite ret = (Zalsabex.Broker.Api.TrackLite)_cx.GetObject(bytes, ref rpos);
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.TrackLite>(ret)));
                } else {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.TrackLite>(result)));
                }
                });
            }
        });
    }
    /// <summary>
    /// Writes the whole track object with PutObject and no length prefix, then reads one TrackLite
    /// from the reply.
    /// </summary>
    public void GetTrackObj(Zalsabex.Broker.Api.TrackBase trackid, ResultCallback<Zalsabex.Broker.Api.TrackLite> cb_result)
    {
        SafePost(clientcx => {
            using (MemoryStream flat = new MemoryStream()) {
                // Unlike the list methods, a single object is written directly to the stream with
                // no count or prefix around it.
                _cx.PutObject(trackid, flat, refless: false);
                _cx.CallMethod(_oid, 721, flat.ToArray(), result => {
                if (result.IsSuccess) {
                    int rpos = 0;
                    byte[] bytes = result.Value;
                    Zalsabex.Broker.Api.TrackLite ret = (Zalsabex.Broker.Api.TrackLite)_cx.GetObject(bytes, ref rpos);
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.TrackLite>(ret)));
                } else {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.TrackLite>(result)));
                }
                });
            }
        });
    }
    /// <summary>
    /// List form of GetTrack: track ids go out as longs in a prefixed block, and TrackLite objects
    /// come back after a skipped integer and a count.
    /// </summary>
    public void GetTracks(IEnumerable<long> trackids, ResultCallback<IList<Zalsabex.Broker.Api.TrackLite>> cb_result)
    {
        SafePost(clientcx => {
            using (MemoryStream flat = new MemoryStream()) {
                int mp = RemotingUtils.BeginLengthPrefix(flat);
                RemotingUtils.WriteInteger(trackids.Count(), flat);
                foreach (long item4 in trackids) {
                    RemotingUtils.WriteLong(item4, flat);
                }
                RemotingUtils.EndLengthPrefix(flat, mp);
                _cx.CallMethod(_oid, 722, flat.ToArray(), result => {
                if (result.IsSuccess) {
                    int rpos = 0;
                    byte[] bytes = result.Value;
                    RemotingUtils.ReadInteger(bytes, ref rpos);
                    int eret = RemotingUtils.ReadInteger(bytes, ref rpos);
                    IList<Zalsabex.Broker.Api.TrackLite> ret = new List<Zalsabex.Broker.Api.TrackLite>(eret);
                    for (int eix = 0; eix < eret; eix++) {
                        Zalsabex.Broker.Api.TrackLite ref4 = (Zalsabex.Broker.Api.TrackLite)_cx.GetObject(bytes, ref rpos);
                        ret.Add(ref4);
                    }
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<Zalsabex.Broker.Api.TrackLite>>(ret)));
                } else {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<Zalsabex.Broker.Api.TrackLite>>(result)));
                }
                });
            }
        });
    }
    /// <summary>
    /// List form of GetTrackObj; each track object is written with PutObject inside the prefixed
    /// block after the count.
    /// </summary>
    public void GetTrackObjs(IEnumerable<Zalsabex.Broker.Api.TrackBase> trackids, ResultCallback<IList<Zalsabex.Broker.Api.TrackLite>> cb_result)
    {
        SafePost(clientcx => {
            using (MemoryStream flat = new MemoryStream()) {
                int mp = RemotingUtils.BeginLengthPrefix(flat);
                RemotingUtils.WriteInteger(trackids.Count(), flat);
                foreach (Zalsabex.Broker.Api.TrackBase item5 in trackids) {
                    _cx.PutObject(item5, flat, refless: false);
                }
                RemotingUtils.EndLengthPrefix(flat, mp);
                _cx.CallMethod(_oid, 723, flat.ToArray(), result => {
                if (result.IsSuccess) {
                    int rpos = 0;
                    byte[] bytes = result.Value;
                    RemotingUtils.ReadInteger(bytes, ref rpos);
                    int eret = RemotingUtils.ReadInteger(bytes, ref rpos);
                    IList<Zalsabex.Broker.Api.TrackLite> ret = new List<Zalsabex.Broker.Api.TrackLite>(eret);
                    for (int eix = 0; eix < eret; eix++) {
                        Zalsabex.Broker.Api.TrackLite ref5 = (Zalsabex.Broker.Api.TrackLite)_cx.GetObject(bytes, ref rpos);
                        ret.Add(ref5);
                    }
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<Zalsabex.Broker.Api.TrackLite>>(ret)));
                } else {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<Zalsabex.Broker.Api.TrackLite>>(result)));
                }
                });
            }
        });
    }
    /// <summary>
    /// Same list layout as GetTracks, but the ids are System.Sooid values written with
    /// RemotingUtils.WriteSooid.
    /// </summary>
    public void GetTracksById(IEnumerable<System.Sooid> trackids, ResultCallback<IList<Zalsabex.Broker.Api.TrackLite>> cb_result)
    {
        SafePost(clientcx => {
            using (MemoryStream flat = new MemoryStream()) {
                int mp = RemotingUtils.BeginLengthPrefix(flat);
                RemotingUtils.WriteInteger(trackids.Count(), flat);
                foreach (System.Sooid item6 in trackids) {
                    // Each Sooid is written in enumeration order; the reply is decoded exactly as
                    // in the other track list methods.
                    RemotingUtils.WriteSooid(item6, flat);
                }
                RemotingUtils.EndLengthPrefix(flat, mp);
                _cx.CallMethod(_oid, 724, flat.ToArray(), result => {
                if (result.IsSuccess) {
                    int rpos = 0;
                    byte[] bytes = result.Value;
                    RemotingUtils.ReadInteger(bytes, ref rpos);
                    int eret = RemotingUtils.ReadInteger(bytes, ref rpos);
                    IList<Zalsabex.Broker.Api.TrackLite> ret = new List<Zalsabex.Broker.Api.TrackLite>(eret);
                    for (int eix = 0; eix < eret; eix++) {
                        Zalsabex.Broker.Api.TrackLite ref6 = (Zalsabex.Broker.Api.TrackLite)_cx.GetObject(bytes, ref rpos);
                        ret.Add(ref6);
                    }
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<Zalsabex.Broker.Api.TrackLite>>(ret)));
                } else {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<Zalsabex.Broker.Api.TrackLite>>(result)));
                }
                });
            }
        });
    }
    /// <summary>
    /// Same single-value shape as GetAlbum and GetTrack, but the reply object is cast to
    /// PerformerLite.
    /// </summary>
    public void GetPerformer(long performerid, ResultCallback<Zalsabex.Broker.Api.PerformerLite> cb_result)
    {
        SafePost(clientcx => {
            using (MemoryStream flat = new MemoryStream()) {
                RemotingUtils.WriteLong(performerid, flat);
                _cx.CallMethod(_oid, 725, flat.ToArray(), result => {
                if (result.IsSuccess) {
                    int rpos = 0;
                    byte[] bytes = result.Value;
                    Zalsabex.Broker.Api.PerformerLite ret = (Zalsabex.Broker.Api.PerformerLite)_cx.GetObject(bytes, ref rpos);
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PerformerLite>(ret)));
                } else {
                    // As in every method here, a null cb_result means neither the success nor the
                    // failure is reported.
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result<Zalsabex.Broker.Api.PerformerLite>(result)));
                }
                });
            }
        });
    }
}
