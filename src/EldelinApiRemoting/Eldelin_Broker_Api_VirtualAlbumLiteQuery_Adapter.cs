/*
 * Connects a VirtualAlbumLiteQuery to a remoting context so it can be used as a remote object.
 * Create and Populate handle the proxy side, and Serialize writes the query's state as tagged
 * fields. Bind and Unbind attach the query's Page and DataChanged events to handlers that forward
 * them through the context as numbered events. Call turns an incoming method id and its argument
 * bytes into a call on the query. Most cases send their reply, encoded as bytes, to a callback
 * once the query's own callback returns.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Base;

public class Eldelin_Broker_Api_VirtualAlbumLiteQuery_Adapter : ITypeAdapter
{
    /// <summary>
    /// Shared remoting context, used to build proxies, to read and write nested objects, and to
    /// raise events.
    /// </summary>
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_VirtualAlbumLiteQuery_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    /// <summary>
    /// Builds a proxy bound to this context and the given object id; nothing is looked up or cached
    /// here.
    /// </summary>
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_VirtualAlbumLiteQuery_Proxy(_cx, oid);
    }

    /// <summary>
    /// Passes the work to the proxy, which reads from r starting at pos and advances pos. An obj
    /// that is not this proxy type throws InvalidCastException at the cast.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var t = (Eldelin_Broker_Api_VirtualAlbumLiteQuery_Proxy)obj;
        t.Populate(props, initial, r, ref pos);
    }

    /// <summary>
    /// Writes a flag number followed by its value for each field that differs from its default,
    /// then a closing 0. False, zero and null fields are left out, so a missing number means the
    /// default. For example, a query whose only non-default fields are SelectionSupportsExport =
    /// true and Count = 3 writes 3, true, 15, 3, 0.
    /// </summary>
    public void Serialize(object obj, Stream stream)
    {
        var t = (VirtualAlbumLiteQuery)obj;
        // Each boolean is written only inside its own true branch, so the value that follows the
        // flag number is always true.
        if (t.SelectionContainsLibraryItems) 
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteBoolean(t.SelectionContainsLibraryItems, stream);
        }
        if (t.SelectionContainsLocalItems) 
        {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteBoolean(t.SelectionContainsLocalItems, stream);
        }
        if (t.SelectionSupportsExport) 
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteBoolean(t.SelectionSupportsExport, stream);
        }
        if (t.SelectionSupportsAddToLibrary) 
        {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteBoolean(t.SelectionSupportsAddToLibrary, stream);
        }
        // From here on, integer fields are skipped when they are 0, in the same way the booleans
        // above are skipped when false.
        if (t.SelectionAddableListenLaterItemsCount != 0) 
        {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteInteger(t.SelectionAddableListenLaterItemsCount, stream);
        }
        if (t.SelectionRemovableListenLaterItemsCount != 0) 
        {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteInteger(t.SelectionRemovableListenLaterItemsCount, stream);
        }
        if (t.SelectionEditableCount != 0) 
        {
            RemotingUtils.WriteFlexInt(7, stream);
            RemotingUtils.WriteInteger(t.SelectionEditableCount, stream);
        }
        if (t.SelectionExportableCount != 0) 
        {
            RemotingUtils.WriteFlexInt(8, stream);
            RemotingUtils.WriteInteger(t.SelectionExportableCount, stream);
        }
        if (t.SelectionIsFavoriteCount != 0) 
        {
            RemotingUtils.WriteFlexInt(9, stream);
            RemotingUtils.WriteInteger(t.SelectionIsFavoriteCount, stream);
        }
        if (t.SelectionIsBannedCount != 0) 
        {
            RemotingUtils.WriteFlexInt(10, stream);
            RemotingUtils.WriteInteger(t.SelectionIsBannedCount, stream);
        }
        if (t.SelectionIsHiddenCount != 0) 
        {
            RemotingUtils.WriteFlexInt(11, stream);
            RemotingUtils.WriteInteger(t.SelectionIsHiddenCount, stream);
        }
        if (t.SelectionNotIsHiddenCount != 0) 
        {
            RemotingUtils.WriteFlexInt(12, stream);
            RemotingUtils.WriteInteger(t.SelectionNotIsHiddenCount, stream);
        }
        if (t.SelectionIsIdentifiedCount != 0) 
        {
            RemotingUtils.WriteFlexInt(13, stream);
            RemotingUtils.WriteInteger(t.SelectionIsIdentifiedCount, stream);
        }
        // Reference-typed fields go through the context's PutObject rather than RemotingUtils.
        // They are skipped only when null, so an empty collection is still written.
        if (t.SelectionTags != null) 
        {
            RemotingUtils.WriteFlexInt(14, stream);
            _cx.PutObject(t.SelectionTags, stream, false);
        }
        if (t.Count != 0) 
        {
            RemotingUtils.WriteFlexInt(15, stream);
            RemotingUtils.WriteInteger(t.Count, stream);
        }
        if (t.SelectedCount != 0) 
        {
            RemotingUtils.WriteFlexInt(16, stream);
            RemotingUtils.WriteInteger(t.SelectedCount, stream);
        }
        if (t.Sections != null) 
        {
            RemotingUtils.WriteFlexInt(17, stream);
            _cx.PutObject(t.Sections, stream, false);
        }
        // Closing flag 0. Field numbers run from 1 to 17, so 0 cannot be taken for a field.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    /// <summary>
    /// Subscribes this adapter's handlers to the query's events. Each call adds another
    /// subscription, so binding twice sends every event twice. Unbind must be called with the same
    /// object to detach them.
    /// </summary>
    public void Bind(object obj)
    {
        var t = (VirtualAlbumLiteQuery)obj;
        t.Page += ev_Page;
        t.DataChanged += ev_DataChanged;
    }

    public void Unbind(object obj)
    {
        var t = (VirtualAlbumLiteQuery)obj;
        t.Page -= ev_Page;
        t.DataChanged -= ev_DataChanged;
    }

    /// <summary>
    /// Sends page notifications as event 174 against the query that raised them. The payload is the
    /// page index, followed by a block that holds the element count and then each element.
    /// </summary>
    public void ev_Page(VirtualQuery<AlbumLite, AlbumBase> arg1, int arg2, IList<VirtualQueryElement<AlbumLite>> arg3)
    {
        using (var m = new MemoryStream())
        {
            RemotingUtils.WriteInteger(arg2, m);
            // The count and the elements sit between BeginLengthPrefix and EndLengthPrefix, which
            // share the returned position. The page index is written before that block.
            var pos = RemotingUtils.BeginLengthPrefix(m);
            RemotingUtils.WriteInteger(arg3.Count, m);
            foreach(var p in arg3)
            {
                _cx.PutObject(p, m, false);
            }
            RemotingUtils.EndLengthPrefix(m, pos);
            _cx.NotifyEvent(arg1, 174, m.ToArray());
        }
    }

    /// <summary>
    /// Sends event 176 with an empty payload. A data change carries no detail beyond the sender.
    /// </summary>
    public void ev_DataChanged(VirtualQuery<AlbumLite, AlbumBase> obj)
    {
        _cx.NotifyEvent(obj, 176, RemotingUtils.EmptyBytes);
    }

    /// <summary>
    /// r holds the arguments and pos is a cursor that each read moves forward, so reads must follow
    /// the caller's write order exactly. Operations that return nothing reply with EmptyBytes on
    /// success. On failure, the query's result is wrapped in Result&lt;byte[]&gt;, so its error is
    /// passed on instead of bytes.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        var t = (VirtualAlbumLiteQuery)obj;
        switch (methodid)
        {
        // Reads a page index and passes it to RetainPage; the reply on success is empty.
        case 915:
        {
            var index = RemotingUtils.ReadInteger(r, ref pos);
            t.RetainPage(index, result =>
            {
                if (result.IsSuccess) cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                else cb_result(new Result<byte[]>(result));
            });
            break;
        }
        // Works like 915 but calls ReleasePage.
        case 916:
        {
            var index = RemotingUtils.ReadInteger(r, ref pos);
            t.ReleasePage(index, result =>
            {
                if (result.IsSuccess) cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                else cb_result(new Result<byte[]>(result));
            });
            break;
        }
        // Replies with a block that holds the count of selected items followed by each item, the
        // same layout as the list part of the page event.
        case 917:
        {
            t.GetSelected(result =>
            {
                if (result.IsSuccess)
                {
                    using (var m = new MemoryStream())
                    {
                        var lenpos = RemotingUtils.BeginLengthPrefix(m);
                        RemotingUtils.WriteInteger(result.Value.Count, m);
                        foreach(var x in result.Value)
                        {
                            _cx.PutObject(x, m, false);
                        }
                        RemotingUtils.EndLengthPrefix(m, lenpos);
                        cb_result(new Result<byte[]>(m.ToArray()));
                    }
                }
                else cb_result(new Result<byte[]>(result));
            });
            break;
        }
        case 918:
        {
            t.SelectAll(result =>
            {
                if (result.IsSuccess) cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                else cb_result(new Result<byte[]>(result));
            });
            break;
        }
        case 919:
        {
            t.SelectNone(result =>
            {
                if (result.IsSuccess) cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                else cb_result(new Result<byte[]>(result));
            });
            break;
        }
        case 920:
        {
            // The first integer is read only to move pos past it, and its value is discarded. Next
            // come a count and then that many elements. For example, a count of 2 leads to two
            // GetObject calls.
            RemotingUtils.ReadInteger(r, ref pos);
            IEnumerable<VirtualQueryElement<AlbumLite>> items;
            var count = RemotingUtils.ReadInteger(r, ref pos);
            // The capacity is capped by InitialCapacity, but the loop still reads count elements.
            var list = new List<VirtualQueryElement<AlbumLite>>(InitialCapacity(count, r, pos));
            for (var i = 0; i < count; i++)
            {
                var element = (VirtualQueryElement<AlbumLite>)_cx.GetObject(r, ref pos);
                list.Add(element);
            }
            items = list;
            t.Select(items, result =>
            {
                if (result.IsSuccess) cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                else cb_result(new Result<byte[]>(result));
            });
            break;
        }
        case 921:
        {
            // Decoded the same way as 920, but the list is passed to Deselect.
            RemotingUtils.ReadInteger(r, ref pos);
            IEnumerable<VirtualQueryElement<AlbumLite>> items;
            var count = RemotingUtils.ReadInteger(r, ref pos);
            var list = new List<VirtualQueryElement<AlbumLite>>(InitialCapacity(count, r, pos));
            for (var i = 0; i < count; i++)
            {
                var element = (VirtualQueryElement<AlbumLite>)_cx.GetObject(r, ref pos);
                list.Add(element);
            }
            items = list;
            t.Deselect(items, result =>
            {
                if (result.IsSuccess) cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                else cb_result(new Result<byte[]>(result));
            });
            break;
        }
        case 922:
        {
            // An integer goes in, and the reply is that single integer result with no length
            // prefix.
            var item = RemotingUtils.ReadInteger(r, ref pos);
            t.NumericIndexOf(item, result =>
            {
                if (result.IsSuccess)
                {
                    using (var m = new MemoryStream())
                    {
                        RemotingUtils.WriteInteger(result.Value, m);
                        cb_result(new Result<byte[]>(m.ToArray()));
                    }
                }
                else cb_result(new Result<byte[]>(result));
            });
            break;
        }
        case 923:
        {
            var prefix = RemotingUtils.ReadString(r, ref pos);
            // The prefix string is read before the mode integer, and the integer is cast straight
            // to AlphaIndexOfMode.
            var mode = (AlphaIndexOfMode)RemotingUtils.ReadInteger(r, ref pos);
            t.AlphaIndexOf(prefix, mode, result =>
            {
                if (result.IsSuccess)
                {
                    using (var m = new MemoryStream())
                    {
                        RemotingUtils.WriteInteger(result.Value, m);
                        cb_result(new Result<byte[]>(m.ToArray()));
                    }
                }
                else cb_result(new Result<byte[]>(result));
            });
            break;
        }
        case 924:
        {
            RemotingUtils.ReadInteger(r, ref pos);
            // Decodes a list of character lists. The outer level has a skipped integer, a count
            // and then the inner lists. Each inner list has a skipped integer, a character count
            // and then its characters. For example, [[a,b]] reads skip, 1, skip, 2, a, b.
            IList<IList<char>> sels;
            var count = RemotingUtils.ReadInteger(r, ref pos);
            sels = new List<IList<char>>(InitialCapacity(count, r, pos));
            for (var i = 0; i < count; i++)
            {
                RemotingUtils.ReadInteger(r, ref pos);
                IList<char> chars;
                var charCount = RemotingUtils.ReadInteger(r, ref pos);
                chars = new List<char>(InitialCapacity(charCount, r, pos));
                for (var j = 0; j < charCount; j++)
                {
                    var c = RemotingUtils.ReadChar(r, ref pos);
                    chars.Add(c);
                }
                sels.Add(chars);
            }
            // Each returned value goes through PutObject inside a length-prefixed block that
            // starts with the count.
            t.AlphaNavNextChars(sels, result =>
            {
                if (result.IsSuccess)
                {
                    using (var m = new MemoryStream())
                    {
                        var lenpos = RemotingUtils.BeginLengthPrefix(m);
                        RemotingUtils.WriteInteger(result.Value.Count, m);
                        foreach(var x in result.Value)
                        {
                            _cx.PutObject(x, m, false);
                        }
                        RemotingUtils.EndLengthPrefix(m, lenpos);
                        cb_result(new Result<byte[]>(m.ToArray()));
                    }
                }
                else cb_result(new Result<byte[]>(result));
            });
            break;
        }
        case 925:
        {
            RemotingUtils.ReadInteger(r, ref pos);
            IList<IList<char>> sels;
            var count = RemotingUtils.ReadInteger(r, ref pos);
            sels = new List<IList<char>>(InitialCapacity(count, r, pos));
            for (var i = 0; i < count; i++)
            {
                RemotingUtils.ReadInteger(r, ref pos);
                IList<char> chars;
                var charCount = RemotingUtils.ReadInteger(r, ref pos);
                chars = new List<char>(InitialCapacity(charCount, r, pos));
                for (var j = 0; j < charCount; j++)
                {
                    var c = RemotingUtils.ReadChar(r, ref pos);
                    chars.Add(c);
                }
                sels.Add(chars);
            }
            // Decodes its input the same way as 924, but the reply is a single integer instead of
            // a list.
            t.AlphaNavIndexOf(sels, result =>
            {
                if (result.IsSuccess)
                {
                    using (var m = new MemoryStream())
                    {
                        RemotingUtils.WriteInteger(result.Value, m);
                        cb_result(new Result<byte[]>(m.ToArray()));
                    }
                }
                else cb_result(new Result<byte[]>(result));
            });
            break;
        }
        case 926:
        {
            // Reads the element first and then the select flag, in that order.
            var item = (VirtualQueryElement<AlbumLite>)_cx.GetObject(r, ref pos);
            var isSelect = RemotingUtils.ReadBoolean(r, ref pos);
            t.SelectToggle(item, isSelect, result =>
            {
                if (result.IsSuccess) cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                else cb_result(new Result<byte[]>(result));
            });
            break;
        }
        case 927:
        {
            // Reads two range endpoints and then the select flag; SelectRange receives them in
            // that order.
            var item1 = (VirtualQueryElement<AlbumLite>)_cx.GetObject(r, ref pos);
            var item2 = (VirtualQueryElement<AlbumLite>)_cx.GetObject(r, ref pos);
            var isSelect = RemotingUtils.ReadBoolean(r, ref pos);
            t.SelectRange(item1, item2, isSelect, result =>
            {
                if (result.IsSuccess) cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                else cb_result(new Result<byte[]>(result));
            });
            break;
        }
        // Disposes the query directly and never invokes cb_result, so this case sends no reply. A
        // query that does not implement IDisposable throws at the cast.
        case 928:
        {
            ((IDisposable)t).Dispose();
            break;
        }
        default:
            // The name is fully qualified because both System and Zalsabex.Broker.Remoting are
            // imported and each has a MissingMethodException.
            throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }

    /// <summary>
    /// Limits the capacity to the bytes left after pos, with a floor of 0. For example, count 1000,
    /// length 50 and pos 10 give 40. A negative count or a null r gives 0, so a large or negative
    /// count cannot cause a large allocation before any reads happen.
    /// </summary>
    private static int InitialCapacity(int count, byte[] r, int pos)
    {
        var remaining = r == null ? 0 : r.Length - pos;
        return Math.Max(0, Math.Min(count, remaining));
    }
}
