/*
 * Client-side proxy calls that forward lyrics, listen-later and persistent-ID requests to a remote
 * object over the remoting connection `_cx`, addressed by `_oid` plus a fixed number per method.
 * Every method runs its whole body through `_cx.ExecuteOnClientContext`, writes its arguments into
 * a `MemoryStream` and hands the bytes to `_cx.CallMethod`. The reply callback then decodes the
 * returned bytes with a shared cursor `__pos`. It wraps the value or the failure in a typed
 * `Result` and posts it to `cb_result` through the captured client context. Collection arguments
 * and collection replies are framed the same way: a length-prefix region that holds an element
 * count followed by the elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Base;
using Eldelin.Concurrency;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

public partial class Eldelin_Broker_Api_Library_Proxy : SharedObject<Eldelin_Broker_Api_Library_Proxy, RemotingThread>, IReferenceTypeProxy, Library {
    /// <summary>
    /// Sends the performers as a counted list and returns the remote list of `TrackExportInfo`.
    /// `Count()` and the `foreach` each enumerate `performers`, so the sequence must yield the same
    /// items on both passes, or the written count will not match the elements. A null sequence
    /// makes `Count()` throw.
    /// </summary>
    public void ExportTracksByID(IEnumerable<PerformerBase> performers, ResultCallback<IList<TrackExportInfo>> cb_result) {
        // `clientcx` is captured here so that the reply, which arrives in a later callback, can be
        // posted back to this same context.
        _cx.ExecuteOnClientContext(clientcx => {
                using (var ms = new MemoryStream()) {
                    // The position returned here must be passed to `EndLengthPrefix` after the
                    // last element, so that the prefix encloses both the count and every element.
                    int __lengthPosition = RemotingUtils.BeginLengthPrefix(ms);
                    // The count is written before the elements so the receiver knows how many
                    // objects to read.
                    RemotingUtils.WriteInteger(performers.Count(), ms);
                    foreach (var param_performers_0 in performers) {
                        _cx.PutObject(param_performers_0, ms, false);
                    }
                    RemotingUtils.EndLengthPrefix(ms, __lengthPosition);
                    // `ToArray` copies the stream's bytes into a new array, so disposing `ms` when
                    // the `using` block ends does not affect the payload already handed to
                    // `CallMethod`.
                    _cx.CallMethod(_oid, 595, ms.ToArray(), delegate(Result<byte[]> result) {
                            if (result.IsSuccess) {
                                // Every read advances `__pos` past what it consumed, so the reads
                                // must follow the exact order in which the remote side wrote the
                                // reply.
                                int __pos = 0;
                                var __res = result.Value;
                                // The leading integer of the list reply is read only to move the
                                // cursor past it and is then discarded. Only the count that
                                // follows is used. For example, a reply holding that integer, then
                                // 3, then three objects yields a list of three.
                                RemotingUtils.ReadInteger(__res, ref __pos);
                                var ret_size = RemotingUtils.ReadInteger(__res, ref __pos);
                                // The count is used as the initial capacity, so a negative count
                                // makes the `List` constructor throw
                                // `ArgumentOutOfRangeException`.
                                IList<TrackExportInfo> ret = new List<TrackExportInfo>(ret_size);
                                for (int ret_index = 0; ret_index < ret_size; ret_index++) {
                                    // Each element is cast directly, so an object of another type
                                    // throws `InvalidCastException`, while a null reference passes
                                    // the cast and is added as null.
                                    var ret_elem = (TrackExportInfo)_cx.GetObject(__res, ref __pos);
                                    ret.Add(ret_elem);
                                }
                                // With a null `cb_result` the remote call still runs and its
                                // result is dropped. `Post` makes the callback run on the client
                                // context rather than inside the reply callback.
                                if (null != cb_result) clientcx.Post(() => cb_result(new Result<IList<TrackExportInfo>>(ret)));
                            } else {
                                // On failure, the untyped `Result` is converted into the typed
                                // one, so the caller receives the failure instead of a value.
                                if (null != cb_result) clientcx.Post(() => cb_result(new Result<IList<TrackExportInfo>>((Result)result)));
                            }
                        });
                }
            });
    }
    /// <summary>
    /// Sends one track object and decodes a single `Lyrics` object from the start of the reply.
    /// </summary>
    public void GetLyrics(TrackBase track, ResultCallback<Lyrics> cb_result) {
        _cx.ExecuteOnClientContext(clientcx => {
                using (var ms = new MemoryStream()) {
                    _cx.PutObject(track, ms, false);
                    _cx.CallMethod(_oid, 596, ms.ToArray(), delegate(Result<byte[]> result) {
                            if (result.IsSuccess) {
                                int __pos = 0;
                                var __res = result.Value;
                                // The reply holds exactly one object at position 0, with no count
                                // before it.
                                var ret = (Lyrics)_cx.GetObject(__res, ref __pos);
                                if (null != cb_result) clientcx.Post(() => cb_result(new Result<Lyrics>(ret)));
                            } else {
                                if (null != cb_result) clientcx.Post(() => cb_result(new Result<Lyrics>((Result)result)));
                            }
                        });
                }
            });
    }
    /// <summary>
    /// The three strings are written in the fixed order artist, album, track with no field markers,
    /// so the remote side can only tell them apart by that order.
    /// </summary>
    public void SearchLyrics(string artist, string album, string track, ResultCallback<Lyrics> cb_result) {
        _cx.ExecuteOnClientContext(clientcx => {
                using (var ms = new MemoryStream()) {
                    RemotingUtils.WriteString(artist, ms);
                    RemotingUtils.WriteString(album, ms);
                    RemotingUtils.WriteString(track, ms);
                    _cx.CallMethod(_oid, 597, ms.ToArray(), delegate(Result<byte[]> result) {
                            if (result.IsSuccess) {
                                int __pos = 0;
                                var __res = result.Value;
                                var ret = (Lyrics)_cx.GetObject(__res, ref __pos);
                                if (null != cb_result) clientcx.Post(() => cb_result(new Result<Lyrics>(ret)));
                            } else {
                                if (null != cb_result) clientcx.Post(() => cb_result(new Result<Lyrics>((Result)result)));
                            }
                        });
                }
            });
    }
    /// <summary>
    /// Sends the profile object followed by a counted list of language strings, and returns one
    /// `DataList` object.
    /// </summary>
    public void GetListenLaterToday(Profile profile, IList<string> languageSettings, ResultCallback<DataList<ListenLaterItem>> cb_result) {
        _cx.ExecuteOnClientContext(clientcx => {
                using (var ms = new MemoryStream()) {
                    _cx.PutObject(profile, ms, false);
                    // The length prefix wraps only the string list. The profile is written before
                    // it, outside the prefix.
                    int __lengthPosition = RemotingUtils.BeginLengthPrefix(ms);
                    // `Count` is the `IList` property here, so the list is counted without a
                    // separate enumeration. A null list throws when `Count` is read.
                    RemotingUtils.WriteInteger(languageSettings.Count, ms);
                    foreach (var param_languageSettings_0 in languageSettings) {
                        RemotingUtils.WriteString(param_languageSettings_0, ms);
                    }
                    RemotingUtils.EndLengthPrefix(ms, __lengthPosition);
                    _cx.CallMethod(_oid, 614, ms.ToArray(), delegate(Result<byte[]> result) {
                            if (result.IsSuccess) {
                                int __pos = 0;
                                var __res = result.Value;
                                var ret = (DataList<ListenLaterItem>)_cx.GetObject(__res, ref __pos);
                                if (null != cb_result) clientcx.Post(() => cb_result(new Result<DataList<ListenLaterItem>>(ret)));
                            } else {
                                if (null != cb_result) clientcx.Post(() => cb_result(new Result<DataList<ListenLaterItem>>((Result)result)));
                            }
                        });
                }
            });
    }
    /// <summary>
    /// The profile ID is written with `WriteSooid` rather than `PutObject`. The reply is a bare
    /// integer with no object framing.
    /// </summary>
    public void GetListenLaterTodayCount(Sooid profileid, ResultCallback<int> cb_result) {
        _cx.ExecuteOnClientContext(clientcx => {
                using (var ms = new MemoryStream()) {
                    RemotingUtils.WriteSooid(profileid, ms);
                    _cx.CallMethod(_oid, 615, ms.ToArray(), delegate(Result<byte[]> result) {
                            if (result.IsSuccess) {
                                int __pos = 0;
                                var __res = result.Value;
                                // The count is read directly from position 0 of the reply.
                                int ret = RemotingUtils.ReadInteger(__res, ref __pos);
                                if (null != cb_result) clientcx.Post(() => cb_result(new Result<int>(ret)));
                            } else {
                                if (null != cb_result) clientcx.Post(() => cb_result(new Result<int>((Result)result)));
                            }
                        });
                }
            });
    }
    /// <summary>
    /// Same request shape as `GetListenLaterTodayCount`, but the reply is decoded as a double.
    /// </summary>
    public void GetListenLaterTodaySize(Sooid profileid, ResultCallback<double> cb_result) {
        _cx.ExecuteOnClientContext(clientcx => {
                using (var ms = new MemoryStream()) {
                    RemotingUtils.WriteSooid(profileid, ms);
                    _cx.CallMethod(_oid, 616, ms.ToArray(), delegate(Result<byte[]> result) {
                            if (result.IsSuccess) {
                                int __pos = 0;
                                var __res = result.Value;
                                double ret = RemotingUtils.ReadDouble(__res, ref __pos);
                                if (null != cb_result) clientcx.Post(() => cb_result(new Result<double>(ret)));
                            } else {
                                if (null != cb_result) clientcx.Post(() => cb_result(new Result<double>((Result)result)));
                            }
                        });
                }
            });
    }
    /// <summary>
    /// Sends one album object and decodes a single `PersistentAlbumId` object from the reply.
    /// </summary>
    public void GetAlbumId(AlbumBase album, ResultCallback<PersistentAlbumId> cb_result) {
        _cx.ExecuteOnClientContext(clientcx => {
                using (var ms = new MemoryStream()) {
                    _cx.PutObject(album, ms, false);
                    _cx.CallMethod(_oid, 619, ms.ToArray(), delegate(Result<byte[]> result) {
                            if (result.IsSuccess) {
                                int __pos = 0;
                                var __res = result.Value;
                                var ret = (PersistentAlbumId)_cx.GetObject(__res, ref __pos);
                                if (null != cb_result) clientcx.Post(() => cb_result(new Result<PersistentAlbumId>(ret)));
                            } else {
                                if (null != cb_result) clientcx.Post(() => cb_result(new Result<PersistentAlbumId>((Result)result)));
                            }
                        });
                }
            });
    }
    /// <summary>
    /// Has the same counted-list request and reply framing as `ExportTracksByID`, applied to albums
    /// and album IDs. The reply count comes from the remote side and need not equal the number of
    /// albums sent.
    /// </summary>
    public void GetAlbumIds(IEnumerable<AlbumBase> albums, ResultCallback<IList<PersistentAlbumId>> cb_result) {
        _cx.ExecuteOnClientContext(clientcx => {
                using (var ms = new MemoryStream()) {
                    int __lengthPosition = RemotingUtils.BeginLengthPrefix(ms);
                    RemotingUtils.WriteInteger(albums.Count(), ms);
                    foreach (var param_albums_0 in albums) {
                        _cx.PutObject(param_albums_0, ms, false);
                    }
                    RemotingUtils.EndLengthPrefix(ms, __lengthPosition);
                    _cx.CallMethod(_oid, 620, ms.ToArray(), delegate(Result<byte[]> result) {
                            if (result.IsSuccess) {
                                int __pos = 0;
                                var __res = result.Value;
                                // The leading integer is skipped here, as in the other list
                                // replies, before the element count is read.
                                RemotingUtils.ReadInteger(__res, ref __pos);
                                var ret_size = RemotingUtils.ReadInteger(__res, ref __pos);
                                IList<PersistentAlbumId> ret = new List<PersistentAlbumId>(ret_size);
                                for (int ret_index = 0; ret_index < ret_size; ret_index++) {
                                    var ret_elem = (PersistentAlbumId)_cx.GetObject(__res, ref __pos);
                                    ret.Add(ret_elem);
                                }
                                if (null != cb_result) clientcx.Post(() => cb_result(new Result<IList<PersistentAlbumId>>(ret)));
                            } else {
                                if (null != cb_result) clientcx.Post(() => cb_result(new Result<IList<PersistentAlbumId>>((Result)result)));
                            }
                        });
                }
            });
    }
    /// <summary>
    /// Sends one track object and decodes a single `PersistentTrackId` object from the reply.
    /// </summary>
    public void GetTrackId(TrackBase track, ResultCallback<PersistentTrackId> cb_result) {
        _cx.ExecuteOnClientContext(clientcx => {
                using (var ms = new MemoryStream()) {
                    _cx.PutObject(track, ms, false);
                    _cx.CallMethod(_oid, 621, ms.ToArray(), delegate(Result<byte[]> result) {
                            if (result.IsSuccess) {
                                int __pos = 0;
                                var __res = result.Value;
                                var ret = (PersistentTrackId)_cx.GetObject(__res, ref __pos);
                                if (null != cb_result) clientcx.Post(() => cb_result(new Result<PersistentTrackId>(ret)));
                            } else {
                                if (null != cb_result) clientcx.Post(() => cb_result(new Result<PersistentTrackId>((Result)result)));
                            }
                        });
                }
            });
    }
    /// <summary>
    /// Has the same counted-list framing as `GetAlbumIds`, applied to tracks. `tracks` is
    /// enumerated twice, once by `Count()` and once by the loop, so both passes must agree.
    /// </summary>
    public void GetTrackIds(IEnumerable<TrackBase> tracks, ResultCallback<IList<PersistentTrackId>> cb_result) {
        _cx.ExecuteOnClientContext(clientcx => {
                using (var ms = new MemoryStream()) {
                    int __lengthPosition = RemotingUtils.BeginLengthPrefix(ms);
                    RemotingUtils.WriteInteger(tracks.Count(), ms);
                    foreach (var param_tracks_0 in tracks) {
                        _cx.PutObject(param_tracks_0, ms, false);
                    }
                    RemotingUtils.EndLengthPrefix(ms, __lengthPosition);
                    _cx.CallMethod(_oid, 622, ms.ToArray(), delegate(Result<byte[]> result) {
                            if (result.IsSuccess) {
                                int __pos = 0;
                                var __res = result.Value;
                                // The leading integer is skipped here so that the following read
                                // gets the element count.
                                RemotingUtils.ReadInteger(__res, ref __pos);
                                var ret_size = RemotingUtils.ReadInteger(__res, ref __pos);
                                IList<PersistentTrackId> ret = new List<PersistentTrackId>(ret_size);
                                for (int ret_index = 0; ret_index < ret_size; ret_index++) {
                                    var ret_elem = (PersistentTrackId)_cx.GetObject(__res, ref __pos);
                                    ret.Add(ret_elem);
                                }
                                if (null != cb_result) clientcx.Post(() => cb_result(new Result<IList<PersistentTrackId>>(ret)));
                            } else {
                                if (null != cb_result) clientcx.Post(() => cb_result(new Result<IList<PersistentTrackId>>((Result)result)));
                            }
                        });
                }
            });
    }
}
