/*
 * Carries one VirtualWorkLiteQuery across the remoting layer in both directions. Serialize writes
 * its state as numbered fields, and Bind hooks its two events so that each firing becomes an
 * encoded notification sent through the shared context. Call decodes a method id and its arguments
 * from a byte buffer, runs the matching asynchronous operation and answers through a callback.
 * Create and Populate work on Eldelin_Broker_Api_VirtualWorkLiteQuery_Proxy instead: Create builds
 * one for an object id and Populate fills it from received bytes. All of these go through the one
 * IRemotingContext passed to the constructor.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using Zalsabex.Broker.Remoting;

public class Zalsabex_Broker_Api_VirtualWorkLiteQuery_Adapter : ITypeAdapter {
    /// <summary>
    /// Shared context that encodes and decodes nested objects (PutObject/GetObject), dispatches
    /// events and sends notifications. The serialize, event and call paths all depend on it.
    /// </summary>
    private readonly IRemotingContext _cx;

    public Zalsabex_Broker_Api_VirtualWorkLiteQuery_Adapter(IRemotingContext cx) {
        this._cx = cx;
    }

    /// <summary>
    /// Each call wraps the id in a new proxy on the same context. Nothing is looked up or cached
    /// here, so two calls with one oid give two distinct instances.
    /// </summary>
    public object Create(long oid) {
        return new Eldelin_Broker_Api_VirtualWorkLiteQuery_Proxy(_cx, oid);
    }

    /// <summary>
    /// Clamps a count read from the payload to the bytes left after pos, and to at least zero. This
    /// keeps the initial List allocation in check. Example: count 1000, r.Length 50, pos 10 gives
    /// capacity 40; count -3 gives 0. The read loops still run count times.
    /// </summary>
    private static int ListCapacity(int count, byte[] r, int pos) {
        return Math.Max(0, Math.Min(count, r.Length - pos));
    }

    /// <summary>
    /// The cast throws if obj is not that proxy type. pos is passed by ref, so the caller's
    /// position moves past whatever the proxy consumes.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        var h = (Eldelin_Broker_Api_VirtualWorkLiteQuery_Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }

    /// <summary>
    /// Writes each property as a flex-int tag (1 to 10) followed by its value, and skips any
    /// property that holds its default. Example: a query with only Count = 5 writes tag 8, the
    /// integer 5, then the closing tag 0.
    /// </summary>
    public void Serialize(object obj, Stream stream) {
        var h = (Zalsabex.Broker.Api.VirtualWorkLiteQuery)obj;
        if (h.SelectionContainsLibraryItems != default(bool)) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteBoolean(h.SelectionContainsLibraryItems, stream);
        }

        if (h.SelectionSupportsExport != default(bool)) {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteBoolean(h.SelectionSupportsExport, stream);
        }

        if (h.SelectionEditableCount != default(int)) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteInteger(h.SelectionEditableCount, stream);
        }

        if (h.SelectionExportableCount != default(int)) {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteInteger(h.SelectionExportableCount, stream);
        }

        if (h.SelectionIsFavoriteCount != default(int)) {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteInteger(h.SelectionIsFavoriteCount, stream);
        }

        if (h.SelectionIsBannedCount != default(int)) {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteInteger(h.SelectionIsBannedCount, stream);
        }

        // Reference-typed fields are left out when null, and otherwise are encoded through the
        // context instead of as primitives.
        if (h.SelectionTags != null) {
            RemotingUtils.WriteFlexInt(7, stream);
            _cx.PutObject(h.SelectionTags, stream);
        }

        if (h.Count != default(int)) {
            RemotingUtils.WriteFlexInt(8, stream);
            RemotingUtils.WriteInteger(h.Count, stream);
        }

        if (h.SelectedCount != default(int)) {
            RemotingUtils.WriteFlexInt(9, stream);
            RemotingUtils.WriteInteger(h.SelectedCount, stream);
        }

        if (h.Sections != null) {
            RemotingUtils.WriteFlexInt(10, stream);
            _cx.PutObject(h.Sections, stream);
        }

        // Tag 0 ends the field list. Field tags start at 1, so a reader can tell the end marker
        // from any field.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    /// <summary>
    /// Subscribes this adapter's instance methods. Unbind must be called on the same adapter,
    /// because C# removes delegates only when both target and method match.
    /// </summary>
    public void Bind(object obj) {
        var h = (Zalsabex.Broker.Api.VirtualWorkLiteQuery)obj;
        h.Page += ev_Page;
        h.DataChanged += ev_DataChanged;
    }

    /// <summary>
    /// Removing a handler that was never added does nothing, so calling this without a prior Bind
    /// does not throw.
    /// </summary>
    public void Unbind(object obj) {
        var h = (Zalsabex.Broker.Api.VirtualWorkLiteQuery)obj;
        h.Page -= ev_Page;
        h.DataChanged -= ev_DataChanged;
    }

    /// <summary>
    /// Sends event 177 with the page index, followed by the page's elements as a length-prefixed,
    /// counted list of context-encoded objects. The lambda holds a reference to arg3, so the list
    /// is enumerated when the dispatched action runs, not when the event fires.
    /// </summary>
    public void ev_Page(Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.WorkLite,Zalsabex.Broker.Api.WorkBase> arg1, int arg2, IList<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.WorkLite>> arg3) {
        _cx.DispatchEvent(() => {
            using (var stream = new MemoryStream()) {
                RemotingUtils.WriteInteger(arg2, stream);
                // Reserves room for a byte length that EndLengthPrefix fills in once the count and
                // elements have been written.
                var lenpos = RemotingUtils.BeginLengthPrefix(stream);
                RemotingUtils.WriteInteger(arg3.Count, stream);
                foreach (var item in arg3) {
                    _cx.PutObject(item, stream);
                }
                RemotingUtils.EndLengthPrefix(stream, lenpos);
                _cx.NotifyEvent(arg1, 177, stream.ToArray());
            }
        });
    }

    /// <summary>
    /// Event 179 carries no data and sends only the query reference with an empty payload.
    /// </summary>
    public void ev_DataChanged(Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.WorkLite,Zalsabex.Broker.Api.WorkBase> obj) {
        _cx.DispatchEvent(() => {
            _cx.NotifyEvent(obj, 179, RemotingUtils.EmptyBytes);
        });
    }

    /// <summary>
    /// Reads the arguments for methodid from r, advancing pos, then calls the matching query
    /// operation. In every case with a callback, success is answered with empty bytes or an encoded
    /// value, and failure is answered by wrapping the failed result so its error reaches the
    /// caller.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) {
        var h = (Zalsabex.Broker.Api.VirtualWorkLiteQuery)obj;
        switch (methodid) {
            case 959: {
                var index = RemotingUtils.ReadInteger(r, ref pos);
                // Void operations reply with EmptyBytes on success. On failure the original result
                // is passed to the Result<byte[]> constructor in place of a value.
                h.RetainPage(index, result => {
                    if (result.IsSuccess) {
                        cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
                    } else {
                        cb_result(new Base.Result<byte[]>(result));
                    }
                });
                break;
            }
            case 960: {
                var index = RemotingUtils.ReadInteger(r, ref pos);
                h.ReleasePage(index, result => {
                    if (result.IsSuccess) {
                        cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
                    } else {
                        cb_result(new Base.Result<byte[]>(result));
                    }
                });
                break;
            }
            case 961: {
                h.GetSelected(result => {
                    if (result.IsSuccess) {
                        using (var stream = new MemoryStream()) {
                            // Encodes the selection with the same length prefix, count and
                            // context-encoded items layout that ev_Page uses.
                            var p0 = RemotingUtils.BeginLengthPrefix(stream);
                            RemotingUtils.WriteInteger(result.Value.Count, stream);
                            foreach (var item in result.Value) {
                                _cx.PutObject(item, stream);
                            }
                            RemotingUtils.EndLengthPrefix(stream, p0);
                            cb_result(new Base.Result<byte[]>(stream.ToArray()));
                        }
                    } else {
                        cb_result(new Base.Result<byte[]>(result));
                    }
                });
                break;
            }
            case 962: {
                h.SelectAll(result => {
                    if (result.IsSuccess) {
                        cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
                    } else {
                        cb_result(new Base.Result<byte[]>(result));
                    }
                });
                break;
            }
            case 963: {
                h.SelectNone(result => {
                    if (result.IsSuccess) {
                        cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
                    } else {
                        cb_result(new Base.Result<byte[]>(result));
                    }
                });
                break;
            }
            case 964: {
                // Reads the integer before the element count so that pos reaches the count.
                var p0 = RemotingUtils.ReadInteger(r, ref pos);
                System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.WorkLite>> p1;
                {
                    var count = RemotingUtils.ReadInteger(r, ref pos);
                    var list = new List<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.WorkLite>>(ListCapacity(count, r, pos));
                    for (int i = 0; i < count; i++) {
                        var item = (Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.WorkLite>)_cx.GetObject(r, ref pos);
                        // Decoded nulls are dropped, so the list handed to Select can be shorter
                        // than count.
                        if (item != null) list.Add(item);
                    }
                    p1 = list;
                }
                h.Select(p1, result => {
                    if (result.IsSuccess) {
                        cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
                    } else {
                        cb_result(new Base.Result<byte[]>(result));
                    }
                });
                break;
            }
            case 965: {
                var p0 = RemotingUtils.ReadInteger(r, ref pos);
                System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.WorkLite>> p1;
                {
                    var count = RemotingUtils.ReadInteger(r, ref pos);
                    var list = new List<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.WorkLite>>(ListCapacity(count, r, pos));
                    for (int i = 0; i < count; i++) {
                        var item = (Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.WorkLite>)_cx.GetObject(r, ref pos);
                        // Same decoding as Select: nulls are skipped and the count read from the
                        // payload drives the loop.
                        if (item != null) list.Add(item);
                    }
                    p1 = list;
                }
                h.Deselect(p1, result => {
                    if (result.IsSuccess) {
                        cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
                    } else {
                        cb_result(new Base.Result<byte[]>(result));
                    }
                });
                break;
            }
            case 966: {
                var position = RemotingUtils.ReadInteger(r, ref pos);
                h.NumericIndexOf(position, result => {
                    if (result.IsSuccess) {
                        using (var stream = new MemoryStream()) {
                            // The index found is returned as a single encoded integer.
                            RemotingUtils.WriteInteger(result.Value, stream);
                            cb_result(new Base.Result<byte[]>(stream.ToArray()));
                        }
                    } else {
                        cb_result(new Base.Result<byte[]>(result));
                    }
                });
                break;
            }
            case 967: {
                var target = RemotingUtils.ReadString(r, ref pos);
                // The enum cast accepts any integer, including values that match no named
                // AlphaIndexOfMode member.
                var mode = (Zalsabex.Broker.Api.AlphaIndexOfMode)RemotingUtils.ReadInteger(r, ref pos);
                h.AlphaIndexOf(target, mode, result => {
                    if (result.IsSuccess) {
                        using (var stream = new MemoryStream()) {
                            RemotingUtils.WriteInteger(result.Value, stream);
                            cb_result(new Base.Result<byte[]>(stream.ToArray()));
                        }
                    } else {
                        cb_result(new Base.Result<byte[]>(result));
                    }
                });
                break;
            }
            case 968: {
                // Reads past the integer before the outer count.
                RemotingUtils.ReadInteger(r, ref pos);
                System.Collections.Generic.IList<System.Collections.Generic.IList<char>> p0;
                {
                    var count = RemotingUtils.ReadInteger(r, ref pos);
                    var list = new List<System.Collections.Generic.IList<char>>(ListCapacity(count, r, pos));
                    for (int i = 0; i < count; i++) {
                        // Each inner character list also has a leading integer before its own
                        // count, and it is read past in the same way.
                        RemotingUtils.ReadInteger(r, ref pos);
                        System.Collections.Generic.IList<char> i0;
                        {
                            var count0 = RemotingUtils.ReadInteger(r, ref pos);
                            var list0 = new List<char>(ListCapacity(count0, r, pos));
                            for (int j = 0; j < count0; j++) {
                                var item = RemotingUtils.ReadChar(r, ref pos);
                                list0.Add(item);
                            }
                            i0 = list0;
                        }
                        list.Add(i0);
                    }
                    p0 = list;
                }
                // Replies with the result items as a length-prefixed, counted list of
                // context-encoded objects, the layout used for selections and pages.
                h.AlphaNavNextChars(p0, result => {
                    if (result.IsSuccess) {
                        using (var stream = new MemoryStream()) {
                            var lenpos = RemotingUtils.BeginLengthPrefix(stream);
                            RemotingUtils.WriteInteger(result.Value.Count, stream);
                            foreach (var item in result.Value) {
                                _cx.PutObject(item, stream);
                            }
                            RemotingUtils.EndLengthPrefix(stream, lenpos);
                            cb_result(new Base.Result<byte[]>(stream.ToArray()));
                        }
                    } else {
                        cb_result(new Base.Result<byte[]>(result));
                    }
                });
                break;
            }
            case 969: {
                // Decodes the nested character lists exactly as case 968 does, then returns a
                // single integer rather than a list.
                RemotingUtils.ReadInteger(r, ref pos);
                System.Collections.Generic.IList<System.Collections.Generic.IList<char>> p0;
                {
                    var count = RemotingUtils.ReadInteger(r, ref pos);
                    var list = new List<System.Collections.Generic.IList<char>>(ListCapacity(count, r, pos));
                    for (int i = 0; i < count; i++) {
                        RemotingUtils.ReadInteger(r, ref pos);
                        System.Collections.Generic.IList<char> i0;
                        {
                            var count0 = RemotingUtils.ReadInteger(r, ref pos);
                            var list0 = new List<char>(ListCapacity(count0, r, pos));
                            for (int j = 0; j < count0; j++) {
                                var item = RemotingUtils.ReadChar(r, ref pos);
                                list0.Add(item);
                            }
                            i0 = list0;
                        }
                        list.Add(i0);
                    }
                    p0 = list;
                }
                h.AlphaNavIndexOf(p0, result => {
                    if (result.IsSuccess) {
                        using (var stream = new MemoryStream()) {
                            RemotingUtils.WriteInteger(result.Value, stream);
                            cb_result(new Base.Result<byte[]>(stream.ToArray()));
                        }
                    } else {
                        cb_result(new Base.Result<byte[]>(result));
                    }
                });
                break;
            }
            case 970: {
                // The element goes through the context's object decoding, then the flag that sets
                // or clears its selection is read.
                var item0 = (Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.WorkLite>)_cx.GetObject(r, ref pos);
                var selected = RemotingUtils.ReadBoolean(r, ref pos);
                h.SelectToggle(item0, selected, result => {
                    if (result.IsSuccess) {
                        cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
                    } else {
                        cb_result(new Base.Result<byte[]>(result));
                    }
                });
                break;
            }
            case 971: {
                var item0 = (Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.WorkLite>)_cx.GetObject(r, ref pos);
                // Both ends of the range are decoded in order before the selection flag, so the
                // flag comes last in the payload.
                var item1 = (Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.WorkLite>)_cx.GetObject(r, ref pos);
                var selected = RemotingUtils.ReadBoolean(r, ref pos);
                h.SelectRange(item0, item1, selected, result => {
                    if (result.IsSuccess) {
                        cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
                    } else {
                        cb_result(new Base.Result<byte[]>(result));
                    }
                });
                break;
            }
            case 972: {
                // Disposes the query and returns without calling cb_result, so no reply is
                // produced for this id.
                h.Dispose();
                break;
            }
            default: {
                // An unrecognised id throws immediately, before cb_result is called.
                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
            }
        }
    }
}
