/*
 * Bridges the VirtualPerformerLiteQuery interface to the remoting layer. It builds proxies by
 * object id and encodes a query's state as tagged fields. It forwards the query's Page and
 * DataChanged events as notifications and turns numbered method calls into calls on the query.
 * Every remote call answers through cb_result with a Result<byte[]>: EmptyBytes for calls without
 * a value, an encoded value on success, or the failed Result wrapped. Each Bind on an object
 * should be paired with an Unbind. Lists sent by this adapter are a length prefix, an element
 * count, then the elements.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

/// <summary>
/// Holds no state besides the remoting context, and every method works on the obj passed to it.
/// </summary>
public class Zalsabex_Broker_Api_VirtualPerformerLiteQuery_Adapter : ITypeAdapter {
        /// <summary>
        /// Context that encodes and decodes nested objects through PutObject and GetObject, and
        /// delivers dispatched events and notifications.
        /// </summary>
        private readonly IRemotingContext _cx;
    public Zalsabex_Broker_Api_VirtualPerformerLiteQuery_Adapter(IRemotingContext cx) {
            _cx = cx;
    }
    /// <summary>
    /// Reads an element count and rejects it when it is negative or larger than the bytes left
    /// after it, before callers use it as a list capacity. For example, with r.Length 20 and pos at
    /// 8 after the read, 12 passes and 13 throws InvalidDataException.
    /// </summary>
    private static int ReadCount(byte[] r, ref int pos) {
        int count = RemotingUtils.ReadInteger(r, ref pos);
        if (count < 0 || count > r.Length - pos) {
            throw new InvalidDataException("invalid element count: " + count);
        }
        return count;
    }
    /// <summary>
    /// Returns a proxy bound to the context and the given object id; its property values are filled
    /// in later through Populate.
    /// </summary>
    public object Create(long oid) {
        return new Eldelin_Broker_Api_VirtualPerformerLiteQuery_Proxy(_cx, oid);
    }
    /// <summary>
    /// Leaves decoding of the property values to the proxy, which advances pos by what it reads.
    /// obj must be the proxy type made by Create, or the cast throws.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        Eldelin_Broker_Api_VirtualPerformerLiteQuery_Proxy obj_ = (Eldelin_Broker_Api_VirtualPerformerLiteQuery_Proxy)obj;
        obj_.Populate(props, initial, r, ref pos);
    }
    /// <summary>
    /// Writes each property as a flex-int tag followed by its value and skips false, zero and null
    /// values, so an absent tag stands for the default. For example, a query whose only non-default
    /// property is Count 5 encodes as tag 14, integer 5, tag 0.
    /// </summary>
    public void Serialize(object obj, Stream stream) {
        VirtualPerformerLiteQuery obj_ = (VirtualPerformerLiteQuery)obj;
        if (obj_.SelectionContainsLibraryItems) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteBoolean(obj_.SelectionContainsLibraryItems, stream);
        }
        if (obj_.SelectionSupportsExport) {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteBoolean(obj_.SelectionSupportsExport, stream);
        }
        if (obj_.SelectionSupportsComposerExport) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteBoolean(obj_.SelectionSupportsComposerExport, stream);
        }
        if (obj_.SelectionAddableListenLaterItemsCount != 0) {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteInteger(obj_.SelectionAddableListenLaterItemsCount, stream);
        }
        if (obj_.SelectionRemovableListenLaterItemsCount != 0) {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteInteger(obj_.SelectionRemovableListenLaterItemsCount, stream);
        }
        if (obj_.SelectionEditableCount != 0) {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteInteger(obj_.SelectionEditableCount, stream);
        }
        if (obj_.SelectionExportableCount != 0) {
            RemotingUtils.WriteFlexInt(7, stream);
            RemotingUtils.WriteInteger(obj_.SelectionExportableCount, stream);
        }
        if (obj_.SelectionComposerExportableCount != 0) {
            RemotingUtils.WriteFlexInt(8, stream);
            RemotingUtils.WriteInteger(obj_.SelectionComposerExportableCount, stream);
        }
        if (obj_.SelectionIsFavoriteCount != 0) {
            RemotingUtils.WriteFlexInt(9, stream);
            RemotingUtils.WriteInteger(obj_.SelectionIsFavoriteCount, stream);
        }
        if (obj_.SelectionIsBannedCount != 0) {
            RemotingUtils.WriteFlexInt(10, stream);
            RemotingUtils.WriteInteger(obj_.SelectionIsBannedCount, stream);
        }
        if (obj_.SelectionIsIdentifiedCount != 0) {
            RemotingUtils.WriteFlexInt(11, stream);
            RemotingUtils.WriteInteger(obj_.SelectionIsIdentifiedCount, stream);
        }
        // Object-valued properties are encoded by the context through PutObject, not by this
        // adapter.
        if (obj_.SelectionPerformerTags != null) {
            RemotingUtils.WriteFlexInt(12, stream);
            _cx.PutObject(obj_.SelectionPerformerTags, stream, false);
        }
        if (obj_.SelectionComposerTags != null) {
            RemotingUtils.WriteFlexInt(13, stream);
            _cx.PutObject(obj_.SelectionComposerTags, stream, false);
        }
        if (obj_.Count != 0) {
            RemotingUtils.WriteFlexInt(14, stream);
            RemotingUtils.WriteInteger(obj_.Count, stream);
        }
        if (obj_.SelectedCount != 0) {
            RemotingUtils.WriteFlexInt(15, stream);
            RemotingUtils.WriteInteger(obj_.SelectedCount, stream);
        }
        if (obj_.Sections != null) {
            RemotingUtils.WriteFlexInt(16, stream);
            _cx.PutObject(obj_.Sections, stream, false);
        }
        // Tag 0 ends the field list and is written even when every property was skipped, so an
        // all-default query encodes as that single tag.
        RemotingUtils.WriteFlexInt(0, stream);
    }
    /// <summary>
    /// Attaches the forwarding handlers. Without a matching Unbind on the same object, its events
    /// keep reaching this adapter.
    /// </summary>
    public void Bind(object obj) {
        VirtualPerformerLiteQuery obj_ = (VirtualPerformerLiteQuery)obj;
        obj_.Page += ev_Page;
        obj_.DataChanged += ev_DataChanged;
    }
    /// <summary>
    /// Detaches the same method-group handlers that Bind attached, so events from obj are no longer
    /// forwarded.
    /// </summary>
    public void Unbind(object obj) {
        VirtualPerformerLiteQuery obj_ = (VirtualPerformerLiteQuery)obj;
        obj_.Page -= ev_Page;
        obj_.DataChanged -= ev_DataChanged;
    }
    /// <summary>
    /// Forwards a page of elements as notification 180 on the query arg1. The payload is the page
    /// number arg2 followed by a length-prefixed list holding the count and the elements. The
    /// payload is built inside ev, so arg2 and arg3 are read only when DispatchEvent runs ev.
    /// </summary>
    public void ev_Page(VirtualQuery<PerformerLite, PerformerBase> arg1, int arg2, IList<VirtualQueryElement<PerformerLite>> arg3) {
        void ev() {
            using (MemoryStream content = new MemoryStream()) {
                RemotingUtils.WriteInteger(arg2, content);
                // BeginLengthPrefix returns a marker that EndLengthPrefix takes once the list is
                // written, so the two calls bracket exactly the count and the elements.
                int pref = RemotingUtils.BeginLengthPrefix(content);
                RemotingUtils.WriteInteger(arg3.Count, content);
                foreach (VirtualQueryElement<PerformerLite> item in arg3) {
                    _cx.PutObject(item, content, false);
                }
                RemotingUtils.EndLengthPrefix(content, pref);
                _cx.NotifyEvent(arg1, 180, content.ToArray());
            }
        }
        _cx.DispatchEvent(ev);
    }
    /// <summary>
    /// Forwards DataChanged as notification 182 with an empty payload, through the same deferred
    /// dispatch as Page.
    /// </summary>
    public void ev_DataChanged(VirtualQuery<PerformerLite, PerformerBase> obj) {
        void ev() {
            _cx.NotifyEvent(obj, 182, RemotingUtils.EmptyBytes);
        }
        _cx.DispatchEvent(ev);
    }
    /// <summary>
    /// Decodes the arguments for methodid from r starting at pos and calls the matching query
    /// method. Each method answers through a callback, which turns the typed Result into the
    /// Result&lt;byte[]&gt; handed to cb_result. An unknown id throws before any argument is read.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result) {
        VirtualPerformerLiteQuery obj_ = (VirtualPerformerLiteQuery)obj;
        switch (methodid) {
        case 973: {
// RetainPage
            int page_id = RemotingUtils.ReadInteger(r, ref pos);
            // Methods without a value answer with EmptyBytes on success; a failed Result is
            // wrapped into a Result<byte[]> instead.
            obj_.RetainPage(page_id, delegate(Result result) {
                    if (result.IsSuccess) {
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    } else {
                        cb_result(new Result<byte[]>(result));
                    }
                });
            break;
        }
        case 974: {
// ReleasePage
            int page_id = RemotingUtils.ReadInteger(r, ref pos);
            obj_.ReleasePage(page_id, delegate(Result result) {
                    if (result.IsSuccess) {
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    } else {
                        cb_result(new Result<byte[]>(result));
                    }
                });
            break;
        }
        case 975: {
// GetSelected
            obj_.GetSelected(delegate(Result<IList<PerformerBase>> result) {
                    if (result.IsSuccess) {
                        using (MemoryStream content = new MemoryStream()) {
                            int pref = RemotingUtils.BeginLengthPrefix(content);
                            RemotingUtils.WriteInteger(result.Value.Count, content);
                            foreach (PerformerBase item in result.Value) {
                                _cx.PutObject(item, content, false);
                            }
                            RemotingUtils.EndLengthPrefix(content, pref);
                            cb_result(new Result<byte[]>(content.ToArray()));
                        }
                    } else {
                        // The cast to Result selects the same failure-wrapping constructor that
                        // the methods without a value use.
                        cb_result(new Result<byte[]>((Result)result));
                    }
                });
            break;
        }
        case 976: {
// SelectAll
            obj_.SelectAll(delegate(Result result) {
                    if (result.IsSuccess) {
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    } else {
                        cb_result(new Result<byte[]>(result));
                    }
                });
            break;
        }
        case 977: {
// SelectNone
            obj_.SelectNone(delegate(Result result) {
                    if (result.IsSuccess) {
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    } else {
                        cb_result(new Result<byte[]>(result));
                    }
                });
            break;
        }
        case 978: {
// Select
            int size7 = RemotingUtils.ReadInteger(r, ref pos);
            int size8 = ReadCount(r, ref pos);
            List<VirtualQueryElement<PerformerLite>> items7 = new List<VirtualQueryElement<PerformerLite>> (size8);
            for (int n = 0; n < size8; n++) {
                VirtualQueryElement<PerformerLite> cur7 = (VirtualQueryElement<PerformerLite>)_cx.GetObject(r, ref pos);
                // Null elements are dropped, so the query can receive fewer elements than the
                // count. For example, a count of 3 with one null element decodes to 2 elements.
                if (!(cur7 == null)) items7.Add(cur7);
            }
            IEnumerable<VirtualQueryElement<PerformerLite>> elements = items7;
            obj_.Select(elements, delegate(Result result) {
                    if (result.IsSuccess) {
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    } else {
                        cb_result(new Result<byte[]>(result));
                    }
                });
            break;
        }
        case 979: {
// Deselect
            int size7 = RemotingUtils.ReadInteger(r, ref pos);
            int size8 = ReadCount(r, ref pos);
            List<VirtualQueryElement<PerformerLite>> items7 = new List<VirtualQueryElement<PerformerLite>> (size8);
            for (int n = 0; n < size8; n++) {
                VirtualQueryElement<PerformerLite> cur7 = (VirtualQueryElement<PerformerLite>)_cx.GetObject(r, ref pos);
                if (!(cur7 == null)) items7.Add(cur7);
            }
            IEnumerable<VirtualQueryElement<PerformerLite>> elements = items7;
            obj_.Deselect(elements, delegate(Result result) {
                    if (result.IsSuccess) {
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    } else {
                        cb_result(new Result<byte[]>(result));
                    }
                });
            break;
        }
        case 980: {
// NumericIndexOf
            int pos_id = RemotingUtils.ReadInteger(r, ref pos);
            obj_.NumericIndexOf(pos_id, delegate(Result<int> result) {
                    if (result.IsSuccess) {
                        using (MemoryStream content = new MemoryStream()) {
                            RemotingUtils.WriteInteger(result.Value, content);
                            cb_result(new Result<byte[]>(content.ToArray()));
                        }
                    } else {
                        cb_result(new Result<byte[]>((Result)result));
                    }
                });
            break;
        }
        case 981: {
// AlphaIndexOf
            string search = RemotingUtils.ReadString(r, ref pos);
            // The mode arrives as its underlying integer value and is cast back to
            // AlphaIndexOfMode.
            AlphaIndexOfMode mode = (AlphaIndexOfMode)RemotingUtils.ReadInteger(r, ref pos);
            obj_.AlphaIndexOf(search, mode, delegate(Result<int> result) {
                    if (result.IsSuccess) {
                        using (MemoryStream content = new MemoryStream()) {
                            RemotingUtils.WriteInteger(result.Value, content);
                            cb_result(new Result<byte[]>(content.ToArray()));
                        }
                    } else {
                        cb_result(new Result<byte[]>((Result)result));
                    }
                });
            break;
        }
        case 982: {
// AlphaNavNextChars
            RemotingUtils.ReadInteger(r, ref pos);
            int size7 = ReadCount(r, ref pos);
            IList<IList<char>> selected = new List<IList<char>> (size7);
            for (int idx7 = 0; idx7 < size7; idx7++) {
                RemotingUtils.ReadInteger(r, ref pos);
                int size8 = ReadCount(r, ref pos);
                IList<char> items7 = new List<char> (size8);
                for (int n = 0; n < size8; n++) {
                    char item7 = RemotingUtils.ReadChar(r, ref pos);
                    items7.Add(item7);
                }
                ((ICollection<IList<char>>)selected).Add(items7);
            }
            // The histogram items come back as a length-prefixed list, with each item encoded by
            // the context.
            obj_.AlphaNavNextChars(selected, delegate(Result<IList<HistogramItem<char>>> result) {
                    if (result.IsSuccess) {
                        using (MemoryStream content = new MemoryStream()) {
                            int pref = RemotingUtils.BeginLengthPrefix(content);
                            RemotingUtils.WriteInteger(result.Value.Count, content);
                            foreach (HistogramItem<char> item in result.Value) {
                                _cx.PutObject(item, content, false);
                            }
                            RemotingUtils.EndLengthPrefix(content, pref);
                            cb_result(new Result<byte[]>(content.ToArray()));
                        }
                    } else {
                        cb_result(new Result<byte[]>((Result)result));
                    }
                });
            break;
        }
        case 983: {
// AlphaNavIndexOf
            RemotingUtils.ReadInteger(r, ref pos);
            int size7 = ReadCount(r, ref pos);
            IList<IList<char>> chars = new List<IList<char>> (size7);
            for (int idx7 = 0; idx7 < size7; idx7++) {
                RemotingUtils.ReadInteger(r, ref pos);
                int size8 = ReadCount(r, ref pos);
                IList<char> items7 = new List<char> (size8);
                for (int n = 0; n < size8; n++) {
                    char item7 = RemotingUtils.ReadChar(r, ref pos);
                    items7.Add(item7);
                }
                ((ICollection<IList<char>>)chars).Add(items7);
            }
            obj_.AlphaNavIndexOf(chars, delegate(Result<int> result) {
                    if (result.IsSuccess) {
                        using (MemoryStream content = new MemoryStream()) {
                            RemotingUtils.WriteInteger(result.Value, content);
                            cb_result(new Result<byte[]>(content.ToArray()));
                        }
                    } else {
                        cb_result(new Result<byte[]>((Result)result));
                    }
                });
            break;
        }
        case 984: {
// SelectToggle
            VirtualQueryElement<PerformerLite> element = (VirtualQueryElement<PerformerLite>)_cx.GetObject(r, ref pos);
            bool select = RemotingUtils.ReadBoolean(r, ref pos);
            obj_.SelectToggle(element, select, delegate(Result result) {
                    if (result.IsSuccess) {
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    } else {
                        cb_result(new Result<byte[]>(result));
                    }
                });
            break;
        }
        case 985: {
// SelectRange
            VirtualQueryElement<PerformerLite> anchor = (VirtualQueryElement<PerformerLite>)_cx.GetObject(r, ref pos);
            VirtualQueryElement<PerformerLite> add = (VirtualQueryElement<PerformerLite>)_cx.GetObject(r, ref pos);
            bool fill = RemotingUtils.ReadBoolean(r, ref pos);
            obj_.SelectRange(anchor, add, fill, delegate(Result result) {
                    if (result.IsSuccess) {
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    } else {
                        cb_result(new Result<byte[]>(result));
                    }
                });
            break;
        }
        case 986: {
// Unsubscribe
            ((IDisposable)obj_).Dispose();
            break;
        }
        default: {
            // Ids outside 973 to 986 throw, with pos still where the arguments begin.
            throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
        }
    }
}
