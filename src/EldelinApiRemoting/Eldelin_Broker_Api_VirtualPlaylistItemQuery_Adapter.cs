/*
 * Bridges a VirtualPlaylistItemQuery to a remoting context. Serialize writes the query's state as
 * numbered, tagged fields. Bind and Unbind attach the query's Page and DataChanged events to
 * handlers that encode their arguments and push them through the context. Call decodes a method id
 * and its arguments from a byte buffer, invokes the matching asynchronous method, and turns its
 * result into reply bytes. Create and Populate build a proxy for an object id and let the proxy
 * fill itself from a buffer. Nested objects go through the shared context in _cx, and every read
 * advances the shared pos cursor, so arguments must be read in exactly the order they were
 * written.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using Base;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Broker.Remoting;

#region Zalsabex.Broker.Api.VirtualPlaylistItemQuery

/// <summary>
/// The adapter keeps no per-query state, so one instance can serve any number of queries; each
/// method receives its target object explicitly.
/// </summary>
public class Eldelin_Broker_Api_VirtualPlaylistItemQuery_Adapter : ITypeAdapter
{
    /// <summary>
    /// This context is used for every object write (PutObject), every object read (GetObject) and
    /// every event notification; it is set once in the constructor and never replaced.
    /// </summary>
    readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_VirtualPlaylistItemQuery_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    /// <summary>
    /// Sizes a list before count elements are decoded, capping the preallocation at the bytes left
    /// in the buffer so a large count read from the buffer cannot reserve a huge list before any
    /// element is decoded; the decode loops still run count times. For example, count 1000000 with
    /// r.Length 100 and pos 40 gives Math.Min(1000000, 60) = 60. If pos has already passed the end,
    /// the negative difference is clamped to 0 by Math.Max.
    /// </summary>
    private static int InitialCapacity(int count, byte[] r, int pos)
    {
        // A negative count cannot describe a list, so it is rejected with InvalidDataException
        // here rather than reaching the List constructor, which would throw
        // ArgumentOutOfRangeException.
        if (count < 0)
            throw new InvalidDataException("invalid element count: " + count);
        return Math.Max(0, Math.Min(count, r.Length - pos));
    }

    /// <summary>
    /// Builds the client-side proxy for a remote object id and hands it the same context, so its
    /// own reads and calls go through the same context as this adapter.
    /// </summary>
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_VirtualPlaylistItemQuery_Proxy(_cx, oid);
    }

    /// <summary>
    /// Decoding is delegated to the proxy, which reads from r and advances pos. obj must be a proxy
    /// of this type, such as one made by Create, or the cast throws InvalidCastException; initial
    /// is passed through unchanged.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_VirtualPlaylistItemQuery_Proxy helper = (Eldelin_Broker_Api_VirtualPlaylistItemQuery_Proxy)obj;
        helper.Populate(props, initial, r, ref pos);
    }

    /// <summary>
    /// Each property is written as a flex-int tag followed by its value, a property holding its
    /// default (false, 0 or null) is skipped, and tag 0 ends the list. For example, a query with
    /// only Count = 5 and SelectedCount = 2 produces tag 18, integer 5, tag 19, integer 2, tag 0.
    /// Tags 1 to 20 identify the properties, so renumbering or reusing a tag changes the wire
    /// format.
    /// </summary>
    public void Serialize(object obj, Stream stream)
    {
        VirtualPlaylistItemQuery target = (VirtualPlaylistItemQuery)obj;

        // Boolean fields are written only when true, so the value after the tag is always true; a
        // false flag shows up only as the tag being absent.
        if (target.SelectionContainsLibraryItems)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteBoolean(target.SelectionContainsLibraryItems, stream);
        }

        if (target.SelectionContainsLocalItems)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteBoolean(target.SelectionContainsLocalItems, stream);
        }

        if (target.SelectionSupportsExport)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteBoolean(target.SelectionSupportsExport, stream);
        }

        if (target.SelectionSupportsAddToLibrary)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteBoolean(target.SelectionSupportsAddToLibrary, stream);
        }

        // Integer counts are omitted only when exactly zero; negative values are nonzero and are
        // written.
        if (target.SelectionAddableListenLaterItemsCount != 0)
        {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteInteger(target.SelectionAddableListenLaterItemsCount, stream);
        }

        if (target.SelectionRemovableListenLaterItemsCount != 0)
        {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteInteger(target.SelectionRemovableListenLaterItemsCount, stream);
        }

        if (target.SelectionEditableCount != 0)
        {
            RemotingUtils.WriteFlexInt(7, stream);
            RemotingUtils.WriteInteger(target.SelectionEditableCount, stream);
        }

        if (target.SelectionExportableCount != 0)
        {
            RemotingUtils.WriteFlexInt(8, stream);
            RemotingUtils.WriteInteger(target.SelectionExportableCount, stream);
        }

        if (target.SelectionIsFavoriteCount != 0)
        {
            RemotingUtils.WriteFlexInt(9, stream);
            RemotingUtils.WriteInteger(target.SelectionIsFavoriteCount, stream);
        }

        if (target.SelectionIsBannedCount != 0)
        {
            RemotingUtils.WriteFlexInt(10, stream);
            RemotingUtils.WriteInteger(target.SelectionIsBannedCount, stream);
        }

        if (target.SelectionIsHiddenCount != 0)
        {
            RemotingUtils.WriteFlexInt(11, stream);
            RemotingUtils.WriteInteger(target.SelectionIsHiddenCount, stream);
        }

        if (target.SelectionNotIsHiddenCount != 0)
        {
            RemotingUtils.WriteFlexInt(12, stream);
            RemotingUtils.WriteInteger(target.SelectionNotIsHiddenCount, stream);
        }

        if (target.SelectionIsPlayableCount != 0)
        {
            RemotingUtils.WriteFlexInt(13, stream);
            RemotingUtils.WriteInteger(target.SelectionIsPlayableCount, stream);
        }

        if (target.SelectionIsAllTidal)
        {
            RemotingUtils.WriteFlexInt(14, stream);
            RemotingUtils.WriteBoolean(target.SelectionIsAllTidal, stream);
        }

        if (target.SelectionIsAllQobuz)
        {
            RemotingUtils.WriteFlexInt(15, stream);
            RemotingUtils.WriteBoolean(target.SelectionIsAllQobuz, stream);
        }

        if (target.SelectionIsAllKKBox)
        {
            RemotingUtils.WriteFlexInt(16, stream);
            RemotingUtils.WriteBoolean(target.SelectionIsAllKKBox, stream);
        }

        // Object-valued properties are handed to the context's PutObject for encoding; a null
        // reference is skipped, so null is never written for these tags.
        if (target.SelectionTags != null)
        {
            RemotingUtils.WriteFlexInt(17, stream);
            _cx.PutObject(target.SelectionTags, stream, false);
        }

        if (target.Count != 0)
        {
            RemotingUtils.WriteFlexInt(18, stream);
            RemotingUtils.WriteInteger(target.Count, stream);
        }

        if (target.SelectedCount != 0)
        {
            RemotingUtils.WriteFlexInt(19, stream);
            RemotingUtils.WriteInteger(target.SelectedCount, stream);
        }

        if (target.Sections != null)
        {
            RemotingUtils.WriteFlexInt(20, stream);
            _cx.PutObject(target.Sections, stream, false);
        }

        // The zero tag ends the field list and is written even when every property was skipped, so
        // an all-default query serializes to this single tag.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    /// <summary>
    /// Subscribes this adapter's handler methods to the query's events so each raised event is
    /// forwarded through the context. Calling Bind twice on one query adds the handlers twice and
    /// forwards each event twice, since C# events allow duplicate subscriptions.
    /// </summary>
    public void Bind(object obj)
    {
        VirtualPlaylistItemQuery target = (VirtualPlaylistItemQuery)obj;

        target.Page += ev_Page;
        target.DataChanged += ev_DataChanged;
    }

    /// <summary>
    /// Detaches the same handler methods Bind added. Because they are instance methods, each -=
    /// removes only one subscription made through this adapter instance.
    /// </summary>
    public void Unbind(object obj)
    {
        VirtualPlaylistItemQuery target = (VirtualPlaylistItemQuery)obj;

        target.Page -= ev_Page;
        target.DataChanged -= ev_DataChanged;
    }

    /// <summary>
    /// Encodes the Page event as the Int32 argument followed by a length-prefixed list block, then
    /// sends it under event id 168 with arg1, the query that raised the event, as the source
    /// object.
    /// </summary>
    public void ev_Page(VirtualQuery<PlaylistItem, PlaylistItemBase> arg1, Int32 arg2, IList<VirtualQueryElement<PlaylistItem>> arg3)
    {
        using (MemoryStream ms = new MemoryStream())
        {
            /*Int32*/
            RemotingUtils.WriteInteger(arg2, ms);

            /*IList<...>*/
            int mark = RemotingUtils.BeginLengthPrefix(ms);
            // Inside the prefixed block the element count comes first, then each element through
            // PutObject. EndLengthPrefix runs only after the last element, so the prefix is
            // completed once the whole block is written.
            RemotingUtils.WriteInteger(arg3.Count, ms);
            foreach (VirtualQueryElement<PlaylistItem> e in arg3)
                _cx.PutObject(e, ms, false);
            RemotingUtils.EndLengthPrefix(ms, mark);

            // ms.ToArray returns a copy of the buffer, so the payload stays valid after the using
            // block disposes the stream.
            _cx.NotifyEvent(arg1, 168, ms.ToArray());// Page
        }
    }

    /// <summary>
    /// DataChanged carries nothing beyond its sender, so only event id 170 and the shared empty
    /// payload are sent.
    /// </summary>
    public void ev_DataChanged(VirtualQuery<PlaylistItem, PlaylistItemBase> obj)
    {
        _cx.NotifyEvent(obj, 170, RemotingUtils.EmptyBytes);// DataChanged
    }

    /// <summary>
    /// Reads the arguments for methodid from r starting at pos, advancing pos past each one, then
    /// calls the asynchronous method on the query. Each completion callback maps a successful
    /// Result to reply bytes, which are empty for methods without a value, and wraps a failed
    /// result into Result&lt;byte[]&gt; so the failure reaches cb_result. The reply arrives
    /// whenever the query invokes its callback, not necessarily before Call returns.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        VirtualPlaylistItemQuery target = (VirtualPlaylistItemQuery)obj;

        switch (methodid)
        {

        // RetainPage and ReleasePage each take one Int32 argument and reply with an empty payload
        // on success.
        case 885://RetainPage
            {
                int arg1 = RemotingUtils.ReadInteger(r, ref pos);
                target.RetainPage(arg1, delegate(Result result)
                {
                    if (result.IsSuccess)
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    else
                        cb_result(new Result<byte[]>(result));
                });
                break;
            }

        case 886://ReleasePage
            {
                int arg1 = RemotingUtils.ReadInteger(r, ref pos);
                target.ReleasePage(arg1, delegate(Result result)
                {
                    if (result.IsSuccess)
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    else
                        cb_result(new Result<byte[]>(result));
                });
                break;
            }

        // GetSelected takes no arguments; its successful list is encoded like the Page event's
        // list, as a prefixed block holding the count and then each element through PutObject.
        case 887://GetSelected
            target.GetSelected(delegate(Result<IList<PlaylistItemBase>> result)
            {
                if (result.IsSuccess)
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        /*IList<...>*/
                        int mark = RemotingUtils.BeginLengthPrefix(ms);
                        RemotingUtils.WriteInteger(result.Value.Count, ms);
                        foreach (PlaylistItemBase e in result.Value)
                            _cx.PutObject(e, ms, false);
                        RemotingUtils.EndLengthPrefix(ms, mark);

                        cb_result(new Result<byte[]>(ms.ToArray()));
                    }
                }
                else
                    cb_result(new Result<byte[]>(result));
            });
            break;

        case 888://SelectAll
            target.SelectAll(delegate(Result result)
            {
                if (result.IsSuccess)
                    cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                else
                    cb_result(new Result<byte[]>(result));
            });
            break;

        case 889://SelectNone
            target.SelectNone(delegate(Result result)
            {
                if (result.IsSuccess)
                    cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                else
                    cb_result(new Result<byte[]>(result));
            });
            break;

        case 890://Select
            {
                // The list argument is read in the same shape ev_Page writes: a leading prefix
                // integer, the element count, then count objects through GetObject.
                int mark = RemotingUtils.ReadInteger(r, ref pos);
                int count = RemotingUtils.ReadInteger(r, ref pos);
                // The list is declared as IEnumerable for the call but built as a List, so the
                // cast back to List for adding items always succeeds. Each GetObject result is
                // cast to VirtualQueryElement<PlaylistItem>, and any other type throws
                // InvalidCastException.
                IEnumerable<VirtualQueryElement<PlaylistItem>> arg1 = new List<VirtualQueryElement<PlaylistItem>>(InitialCapacity(count, r, pos)); { List<VirtualQueryElement<PlaylistItem>> items = (List<VirtualQueryElement<PlaylistItem>>)arg1; for (int idx = 0; idx < count; idx++) { VirtualQueryElement<PlaylistItem> item = (VirtualQueryElement<PlaylistItem>)_cx.GetObject(r, ref pos); items.Add(item); } }
                target.Select(arg1, delegate(Result result)
                {
                    if (result.IsSuccess)
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    else
                        cb_result(new Result<byte[]>(result));
                });
                break;
            }

        // Deselect decodes its list argument exactly as Select does.
        case 891://Deselect
            {
                int mark = RemotingUtils.ReadInteger(r, ref pos);
                int count = RemotingUtils.ReadInteger(r, ref pos);
                IEnumerable<VirtualQueryElement<PlaylistItem>> arg1 = new List<VirtualQueryElement<PlaylistItem>>(InitialCapacity(count, r, pos)); { List<VirtualQueryElement<PlaylistItem>> items = (List<VirtualQueryElement<PlaylistItem>>)arg1; for (int idx = 0; idx < count; idx++) { VirtualQueryElement<PlaylistItem> item = (VirtualQueryElement<PlaylistItem>)_cx.GetObject(r, ref pos); items.Add(item); } }
                target.Deselect(arg1, delegate(Result result)
                {
                    if (result.IsSuccess)
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    else
                        cb_result(new Result<byte[]>(result));
                });
                break;
            }

        // NumericIndexOf reads one Int32 id and replies with the found index encoded as a single
        // integer.
        case 892://NumericIndexOf
            {
                int id = RemotingUtils.ReadInteger(r, ref pos);
                target.NumericIndexOf(id, delegate(Result<Int32> result)
                {
                    if (result.IsSuccess)
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            /*Int32*/
                            RemotingUtils.WriteInteger(result.Value, ms);

                            cb_result(new Result<byte[]>(ms.ToArray()));
                        }
                    }
                    else
                        cb_result(new Result<byte[]>(result));
                });
                break;
            }

        case 893://AlphaIndexOf
            {
                string startsWith = RemotingUtils.ReadString(r, ref pos);
                // The mode travels as an integer and is cast to AlphaIndexOfMode without a range
                // check, so an integer outside the enum's defined values still reaches
                // AlphaIndexOf.
                AlphaIndexOfMode matchFirst = (AlphaIndexOfMode)RemotingUtils.ReadInteger(r, ref pos);
                target.AlphaIndexOf(startsWith, matchFirst, delegate(Result<Int32> result)
                {
                    if (result.IsSuccess)
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            /*Int32*/
                            RemotingUtils.WriteInteger(result.Value, ms);

                            cb_result(new Result<byte[]>(ms.ToArray()));
                        }
                    }
                    else
                        cb_result(new Result<byte[]>(result));
                });
                break;
            }

        // AlphaNavNextChars takes a list of char lists; each inner list carries its own prefix
        // integer and count.
        case 894://AlphaNavNextChars
            {
                int mark = RemotingUtils.ReadInteger(r, ref pos);
                int count = RemotingUtils.ReadInteger(r, ref pos);
                // For example, indexPath [['a'], ['b','c']] is read as an outer prefix and count
                // 2, then an inner prefix, 1 and 'a', then an inner prefix, 2, 'b' and 'c'.
                // InitialCapacity checks both levels, so a negative inner count throws
                // InvalidDataException just as a negative outer count does.
                IList<IList<Char>> indexPath = new List<IList<Char>>(InitialCapacity(count, r, pos)); { List<IList<Char>> list = (List<IList<Char>>)indexPath; for (int idx = 0; idx < count; idx++) { { int inner_mark = RemotingUtils.ReadInteger(r, ref pos); int inner_count = RemotingUtils.ReadInteger(r, ref pos); IList<Char> temp_indexPath = new List<Char>(InitialCapacity(inner_count, r, pos)); { List<Char> list_inner = (List<Char>)temp_indexPath; for (int idx_inner = 0; idx_inner < inner_count; idx_inner++) { Char item_inner = RemotingUtils.ReadChar(r, ref pos); list_inner.Add(item_inner); } } list.Add(temp_indexPath); } } }
                target.AlphaNavNextChars(indexPath, delegate(Result<IList<HistogramItem<Char>>> result)
                {
                    if (result.IsSuccess)
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            /*IList<...>*/
                            int mark_outer = RemotingUtils.BeginLengthPrefix(ms);
                            // The histogram reply uses the same prefixed count-then-objects layout
                            // as the other list replies.
                            RemotingUtils.WriteInteger(result.Value.Count, ms);
                            foreach (HistogramItem<Char> e in result.Value)
                                _cx.PutObject(e, ms, false);
                            RemotingUtils.EndLengthPrefix(ms, mark_outer);

                            cb_result(new Result<byte[]>(ms.ToArray()));
                        }
                    }
                    else
                        cb_result(new Result<byte[]>(result));
                });
                break;
            }

        // AlphaNavIndexOf decodes indexPath with the same nested layout as AlphaNavNextChars but
        // replies with a single Int32.
        case 895://AlphaNavIndexOf
            {
                int mark = RemotingUtils.ReadInteger(r, ref pos);
                int count = RemotingUtils.ReadInteger(r, ref pos);
                IList<IList<Char>> indexPath = new List<IList<Char>>(InitialCapacity(count, r, pos)); { List<IList<Char>> list = (List<IList<Char>>)indexPath; for (int idx = 0; idx < count; idx++) { { int inner_mark = RemotingUtils.ReadInteger(r, ref pos); int inner_count = RemotingUtils.ReadInteger(r, ref pos); IList<Char> temp_indexPath = new List<Char>(InitialCapacity(inner_count, r, pos)); { List<Char> list_inner = (List<Char>)temp_indexPath; for (int idx_inner = 0; idx_inner < inner_count; idx_inner++) { Char item_inner = RemotingUtils.ReadChar(r, ref pos); list_inner.Add(item_inner); } } list.Add(temp_indexPath); } } }
                target.AlphaNavIndexOf(indexPath, delegate(Result<Int32> result)
                {
                    if (result.IsSuccess)
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            /*Int32*/
                            RemotingUtils.WriteInteger(result.Value, ms);

                            cb_result(new Result<byte[]>(ms.ToArray()));
                        }
                    }
                    else
                        cb_result(new Result<byte[]>(result));
                });
                break;
            }

        case 896://SelectToggle
            {
                // The element is read through GetObject before the boolean, matching
                // SelectToggle's parameter order; reading in another order would misalign pos for
                // every later value.
                VirtualQueryElement<PlaylistItem> arg1 = (VirtualQueryElement<PlaylistItem>)_cx.GetObject(r, ref pos);
                Boolean arg2 = RemotingUtils.ReadBoolean(r, ref pos);
                target.SelectToggle(arg1, arg2, delegate(Result result)
                {
                    if (result.IsSuccess)
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    else
                        cb_result(new Result<byte[]>(result));
                });
                break;
            }

        // SelectRange reads two elements and then the boolean, in the order of its parameters.
        case 897://SelectRange
            {
                VirtualQueryElement<PlaylistItem> arg1 = (VirtualQueryElement<PlaylistItem>)_cx.GetObject(r, ref pos);
                VirtualQueryElement<PlaylistItem> arg2 = (VirtualQueryElement<PlaylistItem>)_cx.GetObject(r, ref pos);
                Boolean arg3 = RemotingUtils.ReadBoolean(r, ref pos);
                target.SelectRange(arg1, arg2, arg3, delegate(Result result)
                {
                    if (result.IsSuccess)
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    else
                        cb_result(new Result<byte[]>(result));
                });
                break;
            }

        // Dispose runs synchronously on the query and, unlike every other case, never calls
        // cb_result, so no reply payload is produced.
        case 898://Dispose
            target.Dispose();
            break;

        // An id with no case here throws the remoting MissingMethodException instead of replying
        // through cb_result, so the error surfaces to the caller of Call.
        default:
            throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}

#endregion
