using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Base;
using Eldelin;
using Eldelin.Concurrency;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;

/// <summary>
/// Remote reference proxy.
/// </summary>
public class Eldelin_Broker_Api_VirtualPlaylistItemQuery_Proxy
    : SharedObject<Eldelin_Broker_Api_VirtualPlaylistItemQuery_Proxy, RemotingThread>, IReferenceTypeProxy, VirtualPlaylistItemQuery, VirtualQuery<Zalsabex.Broker.Api.PlaylistItem, Zalsabex.Broker.Api.PlaylistItemBase>, IDisposable {

    /// <summary>
    /// The remoting context used for every outgoing call, every object decoded with GetObject and
    /// every element encoded with PutObject; Copy shares it with the clone.
    /// </summary>
    readonly IRemotingContext _cx;
    /// <summary>
    /// Identifier of the remote object; it is the target of every CallMethod in this class and is
    /// exposed through IReferenceTypeProxy.ObjectId.
    /// </summary>
    readonly long _oid;

    /// <summary>
    /// Cached property values, one for each LocalId 1 to 20 in the order Populate's switch assigns
    /// them. They hold defaults until the first Populate and are read only through the interface
    /// getters at the end of the class.
    /// </summary>
    bool _backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectioncontainslibraryitems;
    bool _backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectioncontainslocalitems;
    bool _backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectionsupportsexport;
    bool _backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectionsupportsaddtolibrary;
    int _backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectionaddablelistenlateritemscount;
    int _backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectionremovablelistenlateritemscount;
    int _backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectioneditablecount;
    int _backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectionexportablecount;
    int _backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectionisfavoritecount;
    int _backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectionisbannedcount;
    int _backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectionishiddencount;
    int _backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectionnotishiddencount;
    int _backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectionisplayablecount;
    bool _backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectionisalltidal;
    bool _backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectionisallqobuz;
    bool _backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectionisallkkbox;
    /// <summary>
    /// Filled by Populate case 17 with whatever object _cx.GetObject decodes, cast to this list
    /// type. An incoming object of another type throws InvalidCastException, and Reset sets it back
    /// to null.
    /// </summary>
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.TagLite>> _backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectiontags;
    /// <summary>
    /// This integer, the next one (LocalIds 18 and 19) and the sections list (LocalId 20) back the
    /// generic VirtualQuery members Count, SelectedCount and Sections rather than the
    /// playlist-specific ones above.
    /// </summary>
    int _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PlaylistItem__Eldelin_Broker_Api_PlaylistItemBase___count;
    int _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PlaylistItem__Eldelin_Broker_Api_PlaylistItemBase___selectedcount;
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.VirtualQuerySection> _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PlaylistItem__Eldelin_Broker_Api_PlaylistItemBase___sections;

    /// <summary>
    /// Only stores the context and id and reads no property, so getters return false, 0 or null
    /// until Populate runs with initial set to true.
    /// </summary>
    internal Eldelin_Broker_Api_VirtualPlaylistItemQuery_Proxy(IRemotingContext cx, long oid) { _cx = cx; _oid = oid; }

    /// <summary>
    /// MemberwiseClone makes a shallow copy: the clone shares _cx, _oid and the same DataList
    /// references, and the value-type fields are copied as they stand at the moment of the call.
    /// </summary>
    protected override Eldelin_Broker_Api_VirtualPlaylistItemQuery_Proxy Copy() {
        Eldelin_Broker_Api_VirtualPlaylistItemQuery_Proxy h = (Eldelin_Broker_Api_VirtualPlaylistItemQuery_Proxy)MemberwiseClone();
        return h;
    }


    /// <summary>
    /// These explicit implementations let the remoting layer get the context and remote id of this
    /// proxy without adding public members to the class.
    /// </summary>
    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    long IReferenceTypeProxy.ObjectId { get { return _oid; } }


    /// <summary>
    /// Puts every cached property back to its default. Populate calls it before a non-initial
    /// update, so a property missing from the payload ends up false, 0 or null instead of keeping
    /// its previous value.
    /// </summary>
    internal void Reset() {
        _backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectioncontainslibraryitems = false;
        _backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectioncontainslocalitems = false;
        _backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectionsupportsexport = false;
        _backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectionsupportsaddtolibrary = false;
        _backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectionaddablelistenlateritemscount = 0;
        _backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectionremovablelistenlateritemscount = 0;
        _backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectioneditablecount = 0;
        _backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectionexportablecount = 0;
        _backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectionisfavoritecount = 0;
        _backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectionisbannedcount = 0;
        _backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectionishiddencount = 0;
        _backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectionnotishiddencount = 0;
        _backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectionisplayablecount = 0;
        _backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectionisalltidal = false;
        _backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectionisallqobuz = false;
        _backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectionisallkkbox = false;
        _backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectiontags = null;
        _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PlaylistItem__Eldelin_Broker_Api_PlaylistItemBase___count = 0;
        _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PlaylistItem__Eldelin_Broker_Api_PlaylistItemBase___selectedcount = 0;
        _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PlaylistItem__Eldelin_Broker_Api_PlaylistItemBase___sections = null;
    }

    /// <summary>
    /// Decodes a property update from r starting at pos and leaves pos just after the terminating
    /// zero key. Each key k indexes props, and that mapping's LocalId picks the field; unknown
    /// LocalIds are skipped with p.Skip so the rest of the payload still parses. Example: keys
    /// mapping to LocalIds 18 and 19, then 0, set Count and SelectedCount; on a non-initial call
    /// every other field has just been reset, so it reads as its default.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
        // On the initial fill the fields are still at their defaults, so no barrier, reset or
        // event is needed. Later updates call WriteBarrier(false) first and then clear the old
        // state before reading.
        if (!initial) {
            WriteBarrier(false);
            Reset();
        }
        // A key of 0 ends the list, so props[0] is never used, and a key at or beyond props.Length
        // throws IndexOutOfRangeException. The continue in the default branch resumes this same
        // loop, just as break would.
        Int32 k; while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) { var p = props[k]; switch (p.LocalId) {
    case 1:
        _backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectioncontainslibraryitems = RemotingUtils.ReadBoolean(r, ref pos);
        break;
    case 2:
        _backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectioncontainslocalitems = RemotingUtils.ReadBoolean(r, ref pos);
        break;
    case 3:
        _backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectionsupportsexport = RemotingUtils.ReadBoolean(r, ref pos);
        break;
    case 4:
        _backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectionsupportsaddtolibrary = RemotingUtils.ReadBoolean(r, ref pos);
        break;
    case 5:
        _backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectionaddablelistenlateritemscount = RemotingUtils.ReadInteger(r, ref pos);
        break;
    case 6:
        _backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectionremovablelistenlateritemscount = RemotingUtils.ReadInteger(r, ref pos);
        break;
    case 7:
        _backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectioneditablecount = RemotingUtils.ReadInteger(r, ref pos);
        break;
    case 8:
        _backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectionexportablecount = RemotingUtils.ReadInteger(r, ref pos);
        break;
    case 9:
        _backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectionisfavoritecount = RemotingUtils.ReadInteger(r, ref pos);
        break;
    case 10:
        _backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectionisbannedcount = RemotingUtils.ReadInteger(r, ref pos);
        break;
    case 11:
        _backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectionishiddencount = RemotingUtils.ReadInteger(r, ref pos);
        break;
    case 12:
        _backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectionnotishiddencount = RemotingUtils.ReadInteger(r, ref pos);
        break;
    case 13:
        _backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectionisplayablecount = RemotingUtils.ReadInteger(r, ref pos);
        break;
    case 14:
        _backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectionisalltidal = RemotingUtils.ReadBoolean(r, ref pos);
        break;
    case 15:
        _backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectionisallqobuz = RemotingUtils.ReadBoolean(r, ref pos);
        break;
    case 16:
        _backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectionisallkkbox = RemotingUtils.ReadBoolean(r, ref pos);
        break;
    case 17:
        // Object-valued properties are decoded through the context rather than RemotingUtils, so
        // their byte layout is whatever _cx.GetObject reads; pos is advanced past it by that call.
        _backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectiontags = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.TagLite>>)_cx.GetObject(r, ref pos);
        break;
    case 18:
        _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PlaylistItem__Eldelin_Broker_Api_PlaylistItemBase___count = RemotingUtils.ReadInteger(r, ref pos);
        break;
    case 19:
        _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PlaylistItem__Eldelin_Broker_Api_PlaylistItemBase___selectedcount = RemotingUtils.ReadInteger(r, ref pos);
        break;
    case 20:
        _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PlaylistItem__Eldelin_Broker_Api_PlaylistItemBase___sections = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.VirtualQuerySection>)_cx.GetObject(r, ref pos);
        break;
            default: p.Skip(r, ref pos); continue; } }
        // Changed is raised once per update, after all fields have been assigned, so handlers see
        // the whole new set of values. No event fires on the initial fill.
        if (!initial) {
            FireEvent(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PlaylistItem__Eldelin_Broker_Api_PlaylistItemBase___ChangedEvent, h => { h((VirtualQuery<Zalsabex.Broker.Api.PlaylistItem,Zalsabex.Broker.Api.PlaylistItemBase>)this); });
        }
    }

    /// <summary>
    /// Dispatches a pushed event by id. Only 168 and 170 are handled, and any other id throws
    /// MissingEventException without reading from r.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
        switch (eid) {
    case 168:
        // Page payload: the first integer becomes the int argument of Page handlers. The next
        // integer is read and ignored, at the position where this class's list encoders place a
        // length prefix. A count and that many elements follow.
        int arg_arg2 = RemotingUtils.ReadInteger(r, ref pos);
        RemotingUtils.ReadInteger(r, ref pos);
        int arg_arg3_c = RemotingUtils.ReadInteger(r, ref pos);
        // The count is both the initial capacity and the loop bound, so a count of 0 gives an
        // empty list. Each decoded element is cast, and an object of another type throws
        // InvalidCastException.
        var arg_arg3 = new List<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PlaylistItem>>(arg_arg3_c);
        for (int k = 0; k < arg_arg3_c; k++) {
            Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PlaylistItem> arg_arg3_v = (Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PlaylistItem>)_cx.GetObject(r, ref pos);
            arg_arg3.Add(arg_arg3_v);
        }
            FireEvent(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PlaylistItem__Eldelin_Broker_Api_PlaylistItemBase___PageEvent, h => { h((VirtualQuery<Zalsabex.Broker.Api.PlaylistItem, Zalsabex.Broker.Api.PlaylistItemBase>)this, arg_arg2, arg_arg3); });
            break;
    case 170:
            // Event 170 carries no payload, so pos is not advanced.
            FireEvent(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PlaylistItem__Eldelin_Broker_Api_PlaylistItemBase___DataChangedEvent, h => { h((VirtualQuery<Zalsabex.Broker.Api.PlaylistItem, Zalsabex.Broker.Api.PlaylistItemBase>)this); });
            break;
            default: throw new MissingEventException("unknown event id: " + eid);
        }
    }


    /// <summary>
    /// Static keys shared by all instances of this proxy. The explicit event accessors below
    /// register handlers under these keys with AddHandler and RemoveHandler, and FireEvent raises
    /// them from NotifyEvent and Populate.
    /// </summary>
    static readonly Event<Action<VirtualQuery<Zalsabex.Broker.Api.PlaylistItem, Zalsabex.Broker.Api.PlaylistItemBase>, int, IList<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PlaylistItem>>>> Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PlaylistItem__Eldelin_Broker_Api_PlaylistItemBase___PageEvent
        = new Event<Action<VirtualQuery<Zalsabex.Broker.Api.PlaylistItem, Zalsabex.Broker.Api.PlaylistItemBase>, int, IList<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PlaylistItem>>>>();
    /// <summary>
    /// Page handlers receive the query, the integer decoded first in event 168 and the decoded
    /// element list.
    /// </summary>
    event Action<VirtualQuery<Zalsabex.Broker.Api.PlaylistItem, Zalsabex.Broker.Api.PlaylistItemBase>, int, IList<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PlaylistItem>>> VirtualQuery<Zalsabex.Broker.Api.PlaylistItem, Zalsabex.Broker.Api.PlaylistItemBase>.Page { add { AddHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PlaylistItem__Eldelin_Broker_Api_PlaylistItemBase___PageEvent, value); } remove { RemoveHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PlaylistItem__Eldelin_Broker_Api_PlaylistItemBase___PageEvent, value); } }
    static readonly Event<Action<VirtualQuery<Zalsabex.Broker.Api.PlaylistItem, Zalsabex.Broker.Api.PlaylistItemBase>>> Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PlaylistItem__Eldelin_Broker_Api_PlaylistItemBase___ChangedEvent
        = new Event<Action<VirtualQuery<Zalsabex.Broker.Api.PlaylistItem, Zalsabex.Broker.Api.PlaylistItemBase>>>();
    event Action<VirtualQuery<Zalsabex.Broker.Api.PlaylistItem, Zalsabex.Broker.Api.PlaylistItemBase>> VirtualQuery<Zalsabex.Broker.Api.PlaylistItem, Zalsabex.Broker.Api.PlaylistItemBase>.Changed { add { AddHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PlaylistItem__Eldelin_Broker_Api_PlaylistItemBase___ChangedEvent, value); } remove { RemoveHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PlaylistItem__Eldelin_Broker_Api_PlaylistItemBase___ChangedEvent, value); } }
    static readonly Event<Action<VirtualQuery<Zalsabex.Broker.Api.PlaylistItem, Zalsabex.Broker.Api.PlaylistItemBase>>> Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PlaylistItem__Eldelin_Broker_Api_PlaylistItemBase___DataChangedEvent
        = new Event<Action<VirtualQuery<Zalsabex.Broker.Api.PlaylistItem, Zalsabex.Broker.Api.PlaylistItemBase>>>();
    event Action<VirtualQuery<Zalsabex.Broker.Api.PlaylistItem, Zalsabex.Broker.Api.PlaylistItemBase>> VirtualQuery<Zalsabex.Broker.Api.PlaylistItem, Zalsabex.Broker.Api.PlaylistItemBase>.DataChanged { add { AddHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PlaylistItem__Eldelin_Broker_Api_PlaylistItemBase___DataChangedEvent, value); } remove { RemoveHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PlaylistItem__Eldelin_Broker_Api_PlaylistItemBase___DataChangedEvent, value); } }

    /// <summary>
    /// Sends pagen as the only argument to method 885. The reply bytes are not decoded: the
    /// callback gets only a Result built from the raw outcome, and with a null callback the outcome
    /// is dropped.
    /// </summary>
    void VirtualQuery<Zalsabex.Broker.Api.PlaylistItem, Zalsabex.Broker.Api.PlaylistItemBase>.RetainPage(int pagen, ResultCallback cb_result) {
        Post(clientcx =>
        { using (var wr = new MemoryStream()) {
            RemotingUtils.WriteInteger(pagen, wr);
            // Every call here has the same shape: the payload array is taken from wr before the
            // call is made, and the callback goes through clientcx.Post instead of being invoked
            // directly inside the CallMethod reply handler.
            _cx.CallMethod(_oid, 885, wr.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
                });
        }});
    }

    /// <summary>
    /// Mirrors RetainPage, using method 886 with the same page number encoding and the same
    /// result-only callback.
    /// </summary>
    void VirtualQuery<Zalsabex.Broker.Api.PlaylistItem, Zalsabex.Broker.Api.PlaylistItemBase>.ReleasePage(int pagen, ResultCallback cb_result) {
        Post(clientcx =>
        { using (var wr = new MemoryStream()) {
            RemotingUtils.WriteInteger(pagen, wr);
            _cx.CallMethod(_oid, 886, wr.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
                });
        }});
    }

    /// <summary>
    /// Return a list of the API objects for the current selection
    /// </summary>
    void VirtualQuery<Zalsabex.Broker.Api.PlaylistItem, Zalsabex.Broker.Api.PlaylistItemBase>.GetSelected(ResultCallback<IList<Zalsabex.Broker.Api.PlaylistItemBase>> cb_result) {
        Post(clientcx =>
        { using (var wr = new MemoryStream()) {
            // The request payload is empty because nothing was written to the stream, so
            // wr.ToArray() returns a zero-length array.
            _cx.CallMethod(_oid, 887, wr.ToArray(), result =>
                {
                    if (result.IsSuccess) {
                        var ofs = 0;
                        var arr = result.Value;
                        // The leading integer is read and discarded, matching the slot the
                        // encoders here fill with a length prefix; the second integer is the
                        // element count. A count of 0 yields an empty, non-null list.
                        RemotingUtils.ReadInteger(arr, ref ofs);
                        var ret_count = RemotingUtils.ReadInteger(arr, ref ofs);
                        var ret = new List<Zalsabex.Broker.Api.PlaylistItemBase>(ret_count);
                        for (int k = 0; k < ret_count; k++) {
                            var ret_v = (Zalsabex.Broker.Api.PlaylistItemBase)_cx.GetObject(arr, ref ofs);
                            ret.Add(ret_v);
                        }
                        if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<Zalsabex.Broker.Api.PlaylistItemBase>>(ret)));
                    } else {
                        // On failure the reply is not parsed. The typed Result is built from the
                        // failed result so that its error reaches the callback.
                        if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<Zalsabex.Broker.Api.PlaylistItemBase>>(result)));
                    }
                });
        }});
    }

    /// <summary>
    /// Selects all elements of this query. The change event will be fired if necessary
    /// </summary>
    void VirtualQuery<Zalsabex.Broker.Api.PlaylistItem, Zalsabex.Broker.Api.PlaylistItemBase>.SelectAll(ResultCallback cb_result) {
        Post(clientcx =>
        { using (var wr = new MemoryStream()) {
            // Takes no arguments, and the callback reports only success or failure. SelectedCount
            // and the other cached values change only when Populate runs.
            _cx.CallMethod(_oid, 888, wr.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
                });
        }});
    }

    /// <summary>
    /// Clears the selection of this query. The change event will be fired if necessary
    /// </summary>
    void VirtualQuery<Zalsabex.Broker.Api.PlaylistItem, Zalsabex.Broker.Api.PlaylistItemBase>.SelectNone(ResultCallback cb_result) {
        Post(clientcx =>
        { using (var wr = new MemoryStream()) {
            // Same empty-payload, result-only pattern as SelectAll, with method 889.
            _cx.CallMethod(_oid, 889, wr.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
                });
        }});
    }

    /// <summary>
    /// Select a set of elements. Each element must have been previously retained. The change
    /// event will be fired if necessary
    /// </summary>
    void VirtualQuery<Zalsabex.Broker.Api.PlaylistItem, Zalsabex.Broker.Api.PlaylistItemBase>.Select(IEnumerable<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PlaylistItem>> elements, ResultCallback cb_result) {
        // elements is enumerated twice, once by Count() and once by foreach. It must yield the
        // same sequence both times, or the written count will not match the elements that follow.
        Post(clientcx =>
        { using (var wr = new MemoryStream()) {
            { int len_pos = RemotingUtils.BeginLengthPrefix(wr);
            RemotingUtils.WriteInteger(elements.Count(), wr);
            foreach (var elements_item in elements)
            { _cx.PutObject(elements_item, wr, false); }
            RemotingUtils.EndLengthPrefix(wr, len_pos); }
            _cx.CallMethod(_oid, 890, wr.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
                });
        }});
    }

    /// <summary>
    /// Deselect a set of elements. Each element must have been previously retained. The change
    /// event will be fired if necessary.
    /// </summary>
    void VirtualQuery<Zalsabex.Broker.Api.PlaylistItem, Zalsabex.Broker.Api.PlaylistItemBase>.Deselect(IEnumerable<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PlaylistItem>> elements, ResultCallback cb_result) {
        // Same encoding as Select, sent to method 891, and the same double-enumeration rule
        // applies.
        Post(clientcx =>
        { using (var wr = new MemoryStream()) {
            { int len_pos = RemotingUtils.BeginLengthPrefix(wr);
            RemotingUtils.WriteInteger(elements.Count(), wr);
            foreach (var elements_item in elements)
            { _cx.PutObject(elements_item, wr, false); }
            RemotingUtils.EndLengthPrefix(wr, len_pos); }
            _cx.CallMethod(_oid, 891, wr.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
                });
        }});
    }

    /// <summary>
    /// Returns the index of the element with the smallest identifier greater than or equal
    /// to the supplied value, or Count if there is no such value.
    /// </summary>
    void VirtualQuery<Zalsabex.Broker.Api.PlaylistItem, Zalsabex.Broker.Api.PlaylistItemBase>.NumericIndexOf(int value, ResultCallback<int> index) {
        // The reply is one integer read from the start of the reply bytes and delivered as
        // Result<int>. On failure nothing is read and the error is forwarded.
        Post(clientcx =>
        { using (var wr = new MemoryStream()) {
            RemotingUtils.WriteInteger(value, wr);
            _cx.CallMethod(_oid, 892, wr.ToArray(), result =>
                {
                    if (result.IsSuccess) {
                        var ofs = 0;
                        var arr = result.Value;
                        var ret = RemotingUtils.ReadInteger(arr, ref ofs);
                        if (index != null) clientcx.Post(() => index(new Result<int>(ret)));
                    } else {
                        if (index != null) clientcx.Post(() => index(new Result<int>(result)));
                    }
                });
        }});
    }

    /// <summary>
    /// Returns the index of the element with the requested value, or Count if there is no such
    /// element
    /// </summary>
    void VirtualQuery<Zalsabex.Broker.Api.PlaylistItem, Zalsabex.Broker.Api.PlaylistItemBase>.AlphaIndexOf(string value, AlphaIndexOfMode mode, ResultCallback<int> index) {
        // The string is written first and the mode follows as its underlying int value, so the
        // order of these two writes is part of the request format.
        Post(clientcx =>
        { using (var wr = new MemoryStream()) {
            RemotingUtils.WriteString(value, wr);
            RemotingUtils.WriteInteger(((int)mode), wr);
            _cx.CallMethod(_oid, 893, wr.ToArray(), result =>
                {
                    if (result.IsSuccess) {
                        var ofs = 0;
                        var arr = result.Value;
                        var ret = RemotingUtils.ReadInteger(arr, ref ofs);
                        if (index != null) clientcx.Post(() => index(new Result<int>(ret)));
                    } else {
                        if (index != null) clientcx.Post(() => index(new Result<int>(result)));
                    }
                });
        }});
    }

    /// <summary>
    /// prefix is encoded as nested length-prefixed lists: the outer count, then for each inner list
    /// its own prefix, count and characters. Example: [['a','b'],['c']] writes count 2, then count
    /// 2 with 'a','b', then count 1 with 'c'. A null prefix or inner list throws
    /// NullReferenceException when its Count is read.
    /// </summary>
    void VirtualQuery<Zalsabex.Broker.Api.PlaylistItem, Zalsabex.Broker.Api.PlaylistItemBase>.AlphaNavNextChars(IList<IList<char>> prefix, ResultCallback<IList<Zalsabex.Broker.Api.HistogramItem<char>>> chars) {
        Post(clientcx =>
        { using (var wr = new MemoryStream()) {
            { int len_pos = RemotingUtils.BeginLengthPrefix(wr);
            RemotingUtils.WriteInteger(prefix.Count, wr);
            foreach (var prefix_item in prefix)
            { { int item_len_pos = RemotingUtils.BeginLengthPrefix(wr);
            RemotingUtils.WriteInteger(prefix_item.Count, wr);
            foreach (var prefix_item_item in prefix_item)
            { RemotingUtils.WriteChar(prefix_item_item, wr); }
            RemotingUtils.EndLengthPrefix(wr, item_len_pos); }}
            RemotingUtils.EndLengthPrefix(wr, len_pos); }
            _cx.CallMethod(_oid, 894, wr.ToArray(), result =>
                {
                    if (result.IsSuccess) {
                        var ofs = 0;
                        var arr = result.Value;
                        // Same reply layout as GetSelected: an ignored leading integer, then a
                        // count and that many histogram items decoded by the context.
                        RemotingUtils.ReadInteger(arr, ref ofs);
                        var ret_count = RemotingUtils.ReadInteger(arr, ref ofs);
                        var ret = new List<Zalsabex.Broker.Api.HistogramItem<char>>(ret_count);
                        for (int k = 0; k < ret_count; k++) {
                            var ret_v = (Zalsabex.Broker.Api.HistogramItem<char>)_cx.GetObject(arr, ref ofs);
                            ret.Add(ret_v);
                        }
                        if (chars != null) clientcx.Post(() => chars(new Result<IList<Zalsabex.Broker.Api.HistogramItem<char>>>(ret)));
                    } else {
                        if (chars != null) clientcx.Post(() => chars(new Result<IList<Zalsabex.Broker.Api.HistogramItem<char>>>(result)));
                    }
                });
        }});
    }

    /// <summary>
    /// Uses the same nested prefix encoding as AlphaNavNextChars, but sends it to method 895 and
    /// expects a single integer back instead of a list.
    /// </summary>
    void VirtualQuery<Zalsabex.Broker.Api.PlaylistItem, Zalsabex.Broker.Api.PlaylistItemBase>.AlphaNavIndexOf(IList<IList<char>> prefix, ResultCallback<int> index) {
        Post(clientcx =>
        { using (var wr = new MemoryStream()) {
            { int len_pos = RemotingUtils.BeginLengthPrefix(wr);
            RemotingUtils.WriteInteger(prefix.Count, wr);
            foreach (var prefix_item in prefix)
            { { int item_len_pos = RemotingUtils.BeginLengthPrefix(wr);
            RemotingUtils.WriteInteger(prefix_item.Count, wr);
            foreach (var prefix_item_item in prefix_item)
            { RemotingUtils.WriteChar(prefix_item_item, wr); }
            RemotingUtils.EndLengthPrefix(wr, item_len_pos); }}
            RemotingUtils.EndLengthPrefix(wr, len_pos); }
            _cx.CallMethod(_oid, 895, wr.ToArray(), result =>
                {
                    if (result.IsSuccess) {
                        var ofs = 0;
                        var arr = result.Value;
                        var ret = RemotingUtils.ReadInteger(arr, ref ofs);
                        if (index != null) clientcx.Post(() => index(new Result<int>(ret)));
                    } else {
                        if (index != null) clientcx.Post(() => index(new Result<int>(result)));
                    }
                });
        }});
    }

    /// <summary>
    /// Writes the element and then isrange. The callback carries only the outcome, not the new
    /// selection.
    /// </summary>
    void VirtualQuery<Zalsabex.Broker.Api.PlaylistItem, Zalsabex.Broker.Api.PlaylistItemBase>.SelectToggle(Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PlaylistItem> api_e, bool isrange, ResultCallback cb_result) {
        Post(clientcx =>
        { using (var wr = new MemoryStream()) {
            _cx.PutObject(api_e, wr, false);
            RemotingUtils.WriteBoolean(isrange, wr);
            _cx.CallMethod(_oid, 896, wr.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
                });
        }});
    }

    /// <summary>
    /// Both elements are encoded before the flag, in argument order, so swapping api_e1 and api_e2
    /// changes the request bytes.
    /// </summary>
    void VirtualQuery<Zalsabex.Broker.Api.PlaylistItem, Zalsabex.Broker.Api.PlaylistItemBase>.SelectRange(Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PlaylistItem> api_e1, Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PlaylistItem> api_e2, bool val, ResultCallback cb_result) {
        Post(clientcx =>
        { using (var wr = new MemoryStream()) {
            _cx.PutObject(api_e1, wr, false);
            _cx.PutObject(api_e2, wr, false);
            RemotingUtils.WriteBoolean(val, wr);
            _cx.CallMethod(_oid, 897, wr.ToArray(), result =>
                {
                    if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
                });
        }});
    }

    /// <summary>
    /// Sends method 898 with an empty payload through the CallMethod overload that takes no reply
    /// callback, so a failed call is never reported to the caller. The locally cached fields are
    /// left as they are.
    /// </summary>
    void IDisposable.Dispose() {
        Post(clientcx =>
        { using (var wr = new MemoryStream()) {
            _cx.CallMethod(_oid, 898, wr.ToArray());
        }});
    }

    /// <summary>
    /// Every getter below returns the value cached by the most recent Populate, read through Read.
    /// No getter contacts the remote object, so values change only when a new update is populated.
    /// </summary>
    bool VirtualPlaylistItemQuery.SelectionContainsLibraryItems { get { return Read(self => self._backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectioncontainslibraryitems); } }
    bool VirtualPlaylistItemQuery.SelectionContainsLocalItems { get { return Read(self => self._backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectioncontainslocalitems); } }
    bool VirtualPlaylistItemQuery.SelectionSupportsExport { get { return Read(self => self._backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectionsupportsexport); } }
    bool VirtualPlaylistItemQuery.SelectionSupportsAddToLibrary { get { return Read(self => self._backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectionsupportsaddtolibrary); } }
    int VirtualPlaylistItemQuery.SelectionAddableListenLaterItemsCount { get { return Read(self => self._backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectionaddablelistenlateritemscount); } }
    int VirtualPlaylistItemQuery.SelectionRemovableListenLaterItemsCount { get { return Read(self => self._backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectionremovablelistenlateritemscount); } }
    int VirtualPlaylistItemQuery.SelectionEditableCount { get { return Read(self => self._backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectioneditablecount); } }
    int VirtualPlaylistItemQuery.SelectionExportableCount { get { return Read(self => self._backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectionexportablecount); } }
    int VirtualPlaylistItemQuery.SelectionIsFavoriteCount { get { return Read(self => self._backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectionisfavoritecount); } }
    int VirtualPlaylistItemQuery.SelectionIsBannedCount { get { return Read(self => self._backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectionisbannedcount); } }
    int VirtualPlaylistItemQuery.SelectionIsHiddenCount { get { return Read(self => self._backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectionishiddencount); } }
    int VirtualPlaylistItemQuery.SelectionNotIsHiddenCount { get { return Read(self => self._backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectionnotishiddencount); } }
    int VirtualPlaylistItemQuery.SelectionIsPlayableCount { get { return Read(self => self._backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectionisplayablecount); } }
    bool VirtualPlaylistItemQuery.SelectionIsAllTidal { get { return Read(self => self._backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectionisalltidal); } }
    bool VirtualPlaylistItemQuery.SelectionIsAllQobuz { get { return Read(self => self._backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectionisallqobuz); } }
    bool VirtualPlaylistItemQuery.SelectionIsAllKKBox { get { return Read(self => self._backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectionisallkkbox); } }
    /// <summary>
    /// Returns the same list reference Populate stored, or null before any update sets it or after
    /// a reset.
    /// </summary>
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.TagLite>> VirtualPlaylistItemQuery.SelectionTags { get { return Read(self => self._backing__Eldelin_Broker_Api_VirtualPlaylistItemQuery_selectiontags); } }
    /// <summary>
    /// Count and SelectedCount are cached integers like the others, so after a non-initial update
    /// that omits them they read 0.
    /// </summary>
    int VirtualQuery<Zalsabex.Broker.Api.PlaylistItem, Zalsabex.Broker.Api.PlaylistItemBase>.Count { get { return Read(self => self._backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PlaylistItem__Eldelin_Broker_Api_PlaylistItemBase___count); } }
    int VirtualQuery<Zalsabex.Broker.Api.PlaylistItem, Zalsabex.Broker.Api.PlaylistItemBase>.SelectedCount { get { return Read(self => self._backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PlaylistItem__Eldelin_Broker_Api_PlaylistItemBase___selectedcount); } }
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.VirtualQuerySection> VirtualQuery<Zalsabex.Broker.Api.PlaylistItem, Zalsabex.Broker.Api.PlaylistItemBase>.Sections { get { return Read(self => self._backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PlaylistItem__Eldelin_Broker_Api_PlaylistItemBase___sections); } }

}
