/*
 * Mirrors a remote folder-item query object on the client, keeping a local snapshot of its
 * selection flags, counts and lists and forwarding each method call to the remote side by object
 * id. Populate decodes a property stream into the backing fields. On every update after the first,
 * it clears all fields before decoding and then raises Changed. NotifyEvent decodes pushed Page
 * and DataChanged events and fires them to handlers registered through the explicit interface
 * events. Each remote call is built inside a Post action and sent with CallMethod under its own
 * method number; the decoded result goes back through the client context's Post to the optional
 * callback. Property getters only read the cached fields through Read and never contact the remote
 * side.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;


//
// PROXY CLASS: Eldelin_Broker_Api_VirtualFolderItemQuery_Proxy
//
public class Eldelin_Broker_Api_VirtualFolderItemQuery_Proxy :
    SharedObject<Eldelin_Broker_Api_VirtualFolderItemQuery_Proxy, RemotingThread>,
    IReferenceTypeProxy,
    VirtualFolderItemQuery
{
    /// <summary>
    /// Remoting context used for every CallMethod, for decoding object references with GetObject
    /// and for encoding them with PutObject.
    /// </summary>
    readonly IRemotingContext _cx;
    /// <summary>
    /// Identifier of the remote object; it is the first argument of every CallMethod, so all calls
    /// from this proxy target that one object.
    /// </summary>
    readonly long _oid;

    /// <summary>
    /// Cached selection flags and counts below are written only by Populate and Reset, and read
    /// only through the getters; each property code's LocalId in Populate picks exactly one of
    /// these fields.
    /// </summary>
    bool _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectioncontainslibraryitems;
    bool _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectioncontainslocalitems;
    bool _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectionsupportsexport;
    bool _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectionsupportsaddtolibrary;
    int _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectioneditablecount;
    int _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectionexportablecount;
    int _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectionisfavoritecount;
    int _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectionisbannedcount;
    int _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectionishiddencount;
    int _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectionnotishiddencount;
    int _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectionisplayablecount;
    int _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectionisidentifiedcount;
    /// <summary>
    /// Object reference decoded by the context; it is null until a property update carries it, and
    /// it becomes null again whenever a later update omits it.
    /// </summary>
    DataList<HistogramItem<TagLite>> _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectiontags;
    bool _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectioncontainstracks;
    bool _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectioncontainsfolders;
    bool _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectioncontainsskippedfiles;
    bool _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectioncontainsauxfiles;
    int _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_filecount;
    int _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_foldercount;
    int _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectedtrackcountrecursive;
    /// <summary>
    /// The three fields ending in count, selectedcount and sections back the members of the generic
    /// VirtualQuery interface rather than VirtualFolderItemQuery, and are filled by LocalIds 21 to
    /// 23.
    /// </summary>
    int _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___count;
    int _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___selectedcount;
    DataList<VirtualQuerySection> _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___sections;

    /// <summary>
    /// Internal, so instances come from remoting code in the same assembly that already knows the
    /// object id; all cached fields start at their defaults until Populate runs.
    /// </summary>
    internal Eldelin_Broker_Api_VirtualFolderItemQuery_Proxy(IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    /// <summary>
    /// MemberwiseClone makes a shallow copy, so the copy shares the same context, object id and
    /// DataList references as the original; only the value-typed flags and counts are copied
    /// independently.
    /// </summary>
    protected override Eldelin_Broker_Api_VirtualFolderItemQuery_Proxy Copy()
    {
        var t = (Eldelin_Broker_Api_VirtualFolderItemQuery_Proxy)MemberwiseClone();
        return t;
    }

    /// <summary>
    /// Exposed only through the IReferenceTypeProxy interface, so remoting code can find the
    /// context and object id without these appearing on the query interfaces.
    /// </summary>
    IRemotingContext IReferenceTypeProxy.Context
    {
        get { return _cx; }
    }

    long IReferenceTypeProxy.ObjectId
    {
        get { return _oid; }
    }

    /// <summary>
    /// Returns every cached field to its type default: false for flags, 0 for counts and null for
    /// lists. Populate calls this before a non-initial update, which makes each update a full
    /// snapshot rather than a delta.
    /// </summary>
    internal void Reset()
    {
        _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectioncontainslibraryitems = false;
        _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectioncontainslocalitems = false;
        _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectionsupportsexport = false;
        _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectionsupportsaddtolibrary = false;
        _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectioneditablecount = 0;
        _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectionexportablecount = 0;
        _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectionisfavoritecount = 0;
        _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectionisbannedcount = 0;
        _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectionishiddencount = 0;
        _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectionnotishiddencount = 0;
        _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectionisplayablecount = 0;
        _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectionisidentifiedcount = 0;
        _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectiontags = null;
        _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectioncontainstracks = false;
        _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectioncontainsfolders = false;
        _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectioncontainsskippedfiles = false;
        _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectioncontainsauxfiles = false;
        _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_filecount = 0;
        _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_foldercount = 0;
        _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectedtrackcountrecursive = 0;
        _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___count = 0;
        _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___selectedcount = 0;
        _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___sections = null;
    }

    /// <summary>
    /// Decodes a property list from r starting at pos and advances pos past it; props maps each
    /// wire code to a PropertyMapping whose LocalId chooses the field. The initial flag separates
    /// the first fill, which neither clears fields nor raises Changed, from later refreshes, which
    /// do both.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        // On a refresh, the fields are cleared after WriteBarrier(false), so a property missing
        // from this update reads as its default afterwards. For example, an update carrying only
        // code-for-LocalId-21 leaves SelectionTags null and every flag false.
        if(!initial) {
            WriteBarrier(false);
            Reset();
        }

        int c;
        // Each entry is a flex-int code followed by its value; a code of 0 ends the list, so
        // props[0] is never looked up and every other code must be a valid index into props.
        while((c = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            var p = props[c];

            // Dispatch is on the mapping's LocalId, not on the raw wire code. Example: if
            // props[4].LocalId is 22, the bytes 4, then an integer 7, then 0, set the selected
            // count to 7 and stop.
            switch(p.LocalId) {
#pragma warning disable 162
            case 1:
                _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectioncontainslibraryitems = RemotingUtils.ReadBoolean(r, ref pos);
                break;

            case 2:
                _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectioncontainslocalitems = RemotingUtils.ReadBoolean(r, ref pos);
                break;

            case 3:
                _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectionsupportsexport = RemotingUtils.ReadBoolean(r, ref pos);
                break;

            case 4:
                _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectionsupportsaddtolibrary = RemotingUtils.ReadBoolean(r, ref pos);
                break;

            case 5:
                _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectioneditablecount = RemotingUtils.ReadInteger(r, ref pos);
                break;

            case 6:
                _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectionexportablecount = RemotingUtils.ReadInteger(r, ref pos);
                break;

            case 7:
                _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectionisfavoritecount = RemotingUtils.ReadInteger(r, ref pos);
                break;

            case 8:
                _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectionisbannedcount = RemotingUtils.ReadInteger(r, ref pos);
                break;

            case 9:
                _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectionishiddencount = RemotingUtils.ReadInteger(r, ref pos);
                break;

            case 10:
                _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectionnotishiddencount = RemotingUtils.ReadInteger(r, ref pos);
                break;

            case 11:
                _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectionisplayablecount = RemotingUtils.ReadInteger(r, ref pos);
                break;

            case 12:
                _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectionisidentifiedcount = RemotingUtils.ReadInteger(r, ref pos);
                break;

            // Property 13 is an object reference rather than a plain value, so it is decoded by
            // the context and cast; the cast throws if the decoded object is of another type.
            case 13:
                _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectiontags = (DataList<HistogramItem<TagLite>>)_cx.GetObject(r, ref pos);
                break;

            case 14:
                _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectioncontainstracks = RemotingUtils.ReadBoolean(r, ref pos);
                break;

            case 15:
                _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectioncontainsfolders = RemotingUtils.ReadBoolean(r, ref pos);
                break;

            case 16:
                _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectioncontainsskippedfiles = RemotingUtils.ReadBoolean(r, ref pos);
                break;

            case 17:
                _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectioncontainsauxfiles = RemotingUtils.ReadBoolean(r, ref pos);
                break;

            case 18:
                _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_filecount = RemotingUtils.ReadInteger(r, ref pos);
                break;

            case 19:
                _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_foldercount = RemotingUtils.ReadInteger(r, ref pos);
                break;

            case 20:
                _backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectedtrackcountrecursive = RemotingUtils.ReadInteger(r, ref pos);
                break;

            case 21:
                _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___count = RemotingUtils.ReadInteger(r, ref pos);
                break;

            case 22:
                _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___selectedcount = RemotingUtils.ReadInteger(r, ref pos);
                break;

            // Property 23 is also decoded as a context object, like property 13, and cast to the
            // section list type.
            case 23:
                _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___sections = (DataList<VirtualQuerySection>)_cx.GetObject(r, ref pos);
                break;
#pragma warning restore 162
            // Unknown LocalIds are not dropped blindly: the mapping's Skip moves pos past that
            // value's encoding, so the codes that follow are still read from the right position.
            default:
                p.Skip(r, ref pos);
                break;
            }
        }

        // Changed fires after all fields are decoded, so handlers see the complete new snapshot;
        // it does not fire on the initial fill.
        if(!initial) FireEvent(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___ChangedEvent, h => h(this));
    }

    /// <summary>
    /// Decodes the payload of a pushed event by its id and raises the matching interface event with
    /// this proxy as the sender.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        switch(eid) {
        // Page event: payload is an integer, one integer that is read and dropped, then an element
        // count and that many element references.
        case 0xab:
            {
                var arg_arg2 = RemotingUtils.ReadInteger(r, ref pos);
                // This integer is read and ignored; only the count that follows sizes the list.
                // Calls such as Select write a BeginLengthPrefix marker before their count in the
                // same position.
                RemotingUtils.ReadInteger(r, ref pos);

                int l2;
                l2 = RemotingUtils.ReadInteger(r, ref pos);
                // The list is sized from the received count; with a count of 0, handlers get an
                // empty list rather than null.
                var arg_arg3 = new List<VirtualQueryElement<FolderItem>>(l2);
                for(var i2 = 0; i2 < l2; i2++) {
                    var v2 = (VirtualQueryElement<FolderItem>)_cx.GetObject(r, ref pos);
                    arg_arg3.Add(v2);
                }

                // Handlers receive the sender, the first integer read from the payload and the
                // decoded element list, in that order.
                FireEvent(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___PageEvent, h => h(this, arg_arg2, arg_arg3));
            }
            break;

        // DataChanged carries no payload, so nothing is read from r and pos stays where it was.
        case 0xad:
            {
                FireEvent(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___DataChangedEvent, h => h(this));
            }
            break;

        // Any other id throws instead of skipping, because nothing here knows how many bytes an
        // unknown event occupies, so the stream could not be read further.
        default:
            throw new MissingEventException("unknown event id: " + eid);
        }
    }

    /// <summary>
    /// The three interface events store their handlers through AddHandler and RemoveHandler under
    /// the static Event keys at the end of the class; FireEvent in NotifyEvent and Populate uses
    /// the same keys.
    /// </summary>
    event Action<VirtualQuery<FolderItem,FolderItem>,int,IList<VirtualQueryElement<FolderItem>>> VirtualQuery<FolderItem,FolderItem>.Page
    {
        add { AddHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___PageEvent, value); }

        remove { RemoveHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___PageEvent, value); }
    }

    event Action<VirtualQuery<FolderItem,FolderItem>> VirtualQuery<FolderItem,FolderItem>.Changed
    {
        add { AddHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___ChangedEvent, value); }

        remove { RemoveHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___ChangedEvent, value); }
    }

    event Action<VirtualQuery<FolderItem,FolderItem>> VirtualQuery<FolderItem,FolderItem>.DataChanged
    {
        add { AddHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___DataChangedEvent, value); }

        remove { RemoveHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___DataChangedEvent, value); }
    }

    /// <summary>
    /// Remote method 0x383 takes no arguments. On success, its reply holds one integer that is read
    /// and dropped, a count and that many track references, which are decoded into a new list.
    /// </summary>
    void VirtualFolderItemQuery.GetSelectedTracksRecursive(Base.ResultCallback<IList<TrackBase>> cb_result)
    {
        // The request is built and sent inside the action given to Post; the clientcx it receives
        // is later used to hand the result to the callback, rather than calling the callback from
        // inside the reply handler.
        Post(clientcx =>
        {
            using(var s5 = new MemoryStream()) {
                // With no arguments, the payload is the empty array from the unused stream.
                _cx.CallMethod(_oid, 0x383, s5.ToArray(), result =>
                {
                    if(result.IsSuccess) {
                        var rp = 0;
                        var rb = result.Value;
                        // The leading integer of a list reply is discarded; the second integer is
                        // the element count.
                        RemotingUtils.ReadInteger(rb, ref rp);
                        var ln = RemotingUtils.ReadInteger(rb, ref rp);
                        var ret = (IList<TrackBase>)new List<TrackBase>(ln);
                        for(int __i6 = 0; __i6 < ln; __i6++) {
                            var v6 = (TrackBase)_cx.GetObject(rb, ref rp);
                            ret.Add(v6);
                        }
                        // A null callback is allowed: the remote call still runs, but its result
                        // is dropped.
                        if(cb_result != null) clientcx.Post(() => cb_result(new Base.Result<IList<TrackBase>>(ret)));
                    }
                    else {
                        // On failure, the failed result is wrapped into a typed Result so the
                        // callback sees the error instead of a list.
                        if(cb_result != null) clientcx.Post(() => cb_result(new Base.Result<IList<TrackBase>>(result)));
                    }
                });
            }
        });
    }

    /// <summary>
    /// Same request and reply shape as GetSelectedTracksRecursive, but sent as method 0x384.
    /// </summary>
    void VirtualFolderItemQuery.GetTracksRecursive(Base.ResultCallback<IList<TrackBase>> cb_result)
    {
        Post(clientcx =>
        {
            using(var s7 = new MemoryStream()) {
                _cx.CallMethod(_oid, 0x384, s7.ToArray(), result =>
                {
                    if(result.IsSuccess) {
                        var rp = 0;
                        var rb = result.Value;
                        RemotingUtils.ReadInteger(rb, ref rp);
                        var ln = RemotingUtils.ReadInteger(rb, ref rp);
                        var ret = (IList<TrackBase>)new List<TrackBase>(ln);
                        for(int __i8 = 0; __i8 < ln; __i8++) {
                            var v8 = (TrackBase)_cx.GetObject(rb, ref rp);
                            ret.Add(v8);
                        }
                        if(cb_result != null) clientcx.Post(() => cb_result(new Base.Result<IList<TrackBase>>(ret)));
                    }
                    else {
                        if(cb_result != null) clientcx.Post(() => cb_result(new Base.Result<IList<TrackBase>>(result)));
                    }
                });
            }
        });
    }

    /// <summary>
    /// Sends the page number as the only argument to method 0x385. The reply carries no value, so
    /// only success or failure reaches the callback through Base.Result.
    /// </summary>
    void VirtualQuery<FolderItem,FolderItem>.RetainPage(int pagen, Base.ResultCallback cb_result)
    {
        Post(clientcx =>
        {
            using(var s9 = new MemoryStream()) {
                RemotingUtils.WriteInteger(pagen, s9);
                _cx.CallMethod(_oid, 0x385, s9.ToArray(), result =>
                {
                    if(cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
                });
            }
        });
    }

    /// <summary>
    /// Mirror of RetainPage, sent as method 0x386 with the same single page-number argument.
    /// </summary>
    void VirtualQuery<FolderItem,FolderItem>.ReleasePage(int pagen, Base.ResultCallback cb_result)
    {
        Post(clientcx =>
        {
            using(var s10 = new MemoryStream()) {
                RemotingUtils.WriteInteger(pagen, s10);
                _cx.CallMethod(_oid, 0x386, s10.ToArray(), result =>
                {
                    if(cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
                });
            }
        });
    }

    /// <summary>
    /// Method 0x387 with no arguments; the reply is decoded exactly like the track lists above, but
    /// into FolderItem references.
    /// </summary>
    void VirtualQuery<FolderItem,FolderItem>.GetSelected(Base.ResultCallback<IList<FolderItem>> cb_result)
    {
        Post(clientcx =>
        {
            using(var s11 = new MemoryStream()) {
                _cx.CallMethod(_oid, 0x387, s11.ToArray(), result =>
                {
                    if(result.IsSuccess) {
                        var rp = 0;
                        var rb = result.Value;
                        RemotingUtils.ReadInteger(rb, ref rp);
                        var ln = RemotingUtils.ReadInteger(rb, ref rp);
                        var ret = (IList<FolderItem>)new List<FolderItem>(ln);
                        for(int __i12 = 0; __i12 < ln; __i12++) {
                            var v12 = (FolderItem)_cx.GetObject(rb, ref rp);
                            ret.Add(v12);
                        }
                        if(cb_result != null) clientcx.Post(() => cb_result(new Base.Result<IList<FolderItem>>(ret)));
                    }
                    else {
                        if(cb_result != null) clientcx.Post(() => cb_result(new Base.Result<IList<FolderItem>>(result)));
                    }
                });
            }
        });
    }

    /// <summary>
    /// Method 0x388 with no arguments; the callback only learns success or failure. Any new
    /// selection counts arrive later through Populate, not through this callback.
    /// </summary>
    void VirtualQuery<FolderItem,FolderItem>.SelectAll(Base.ResultCallback cb_result)
    {
        Post(clientcx =>
        {
            using(var s13 = new MemoryStream()) {
                _cx.CallMethod(_oid, 0x388, s13.ToArray(), result =>
                {
                    if(cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
                });
            }
        });
    }

    /// <summary>
    /// Same as SelectAll but sent as method 0x389.
    /// </summary>
    void VirtualQuery<FolderItem,FolderItem>.SelectNone(Base.ResultCallback cb_result)
    {
        Post(clientcx =>
        {
            using(var s14 = new MemoryStream()) {
                _cx.CallMethod(_oid, 0x389, s14.ToArray(), result =>
                {
                    if(cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
                });
            }
        });
    }

    /// <summary>
    /// Sends the elements as a length-prefixed list to method 0x38a. The sequence is counted with
    /// Count() and then enumerated again, so it must yield the same items both times or the count
    /// will not match the encoded objects.
    /// </summary>
    void VirtualQuery<FolderItem,FolderItem>.Select(IEnumerable<VirtualQueryElement<FolderItem>> elements, Base.ResultCallback cb_result)
    {
        Post(clientcx =>
        {
            using(var s15 = new MemoryStream()) {
                // BeginLengthPrefix returns a handle that EndLengthPrefix later uses to close the
                // prefix once the count and all objects have been written.
                var hl15 = RemotingUtils.BeginLengthPrefix(s15);
                // elements is read inside the action passed to Post, not before it, so changes
                // made to a mutable collection after this call returns can affect what is sent.
                RemotingUtils.WriteInteger(elements.Count(), s15);
                foreach(var v15 in elements) {
                    _cx.PutObject(v15, s15, false);
                }
                RemotingUtils.EndLengthPrefix(s15, hl15);
                _cx.CallMethod(_oid, 0x38a, s15.ToArray(), result =>
                {
                    if(cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
                });
            }
        });
    }

    /// <summary>
    /// Same encoding as Select, sent as method 0x38b.
    /// </summary>
    void VirtualQuery<FolderItem,FolderItem>.Deselect(IEnumerable<VirtualQueryElement<FolderItem>> elements, Base.ResultCallback cb_result)
    {
        Post(clientcx =>
        {
            using(var s16 = new MemoryStream()) {
                var hl16 = RemotingUtils.BeginLengthPrefix(s16);
                RemotingUtils.WriteInteger(elements.Count(), s16);
                foreach(var v16 in elements) {
                    _cx.PutObject(v16, s16, false);
                }
                RemotingUtils.EndLengthPrefix(s16, hl16);
                _cx.CallMethod(_oid, 0x38b, s16.ToArray(), result =>
                {
                    if(cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
                });
            }
        });
    }

    /// <summary>
    /// Sends one integer to method 0x38c; the reply is a bare integer with no leading prefix,
    /// unlike the list replies.
    /// </summary>
    void VirtualQuery<FolderItem,FolderItem>.NumericIndexOf(int value, Base.ResultCallback<int> index)
    {
        Post(clientcx =>
        {
            using(var s17 = new MemoryStream()) {
                RemotingUtils.WriteInteger(value, s17);
                _cx.CallMethod(_oid, 0x38c, s17.ToArray(), result =>
                {
                    if(result.IsSuccess) {
                        var rp = 0;
                        var rb = result.Value;
                        var ret = RemotingUtils.ReadInteger(rb, ref rp);
                        if(index != null) clientcx.Post(() => index(new Base.Result<int>(ret)));
                    }
                    else {
                        if(index != null) clientcx.Post(() => index(new Base.Result<int>(result)));
                    }
                });
            }
        });
    }

    /// <summary>
    /// Method 0x38d takes the string and then the mode as its integer value; the reply is a single
    /// integer, like NumericIndexOf.
    /// </summary>
    void VirtualQuery<FolderItem,FolderItem>.AlphaIndexOf(string value, AlphaIndexOfMode mode, Base.ResultCallback<int> index)
    {
        Post(clientcx =>
        {
            using(var s18 = new MemoryStream()) {
                RemotingUtils.WriteString(value, s18);
                RemotingUtils.WriteInteger((int)mode, s18);
                _cx.CallMethod(_oid, 0x38d, s18.ToArray(), result =>
                {
                    if(result.IsSuccess) {
                        var rp = 0;
                        var rb = result.Value;
                        var ret = RemotingUtils.ReadInteger(rb, ref rp);
                        if(index != null) clientcx.Post(() => index(new Base.Result<int>(ret)));
                    }
                    else {
                        if(index != null) clientcx.Post(() => index(new Base.Result<int>(result)));
                    }
                });
            }
        });
    }

    /// <summary>
    /// Encodes a list of character lists as nested length-prefixed lists and sends it to method
    /// 0x38e; the reply is a list of histogram items decoded like the other list replies.
    /// </summary>
    void VirtualQuery<FolderItem,FolderItem>.AlphaNavNextChars(IList<IList<char>> prefix, Base.ResultCallback<IList<HistogramItem<char>>> chars)
    {
        Post(clientcx =>
        {
            using(var s19 = new MemoryStream()) {
                // Example: for the prefix [[a, b], [c]], this writes the outer prefix and 2, then
                // an inner prefix, 2, a, b and its end, then an inner prefix, 1, c and its end,
                // then closes the outer prefix.
                var hl19 = RemotingUtils.BeginLengthPrefix(s19);
                RemotingUtils.WriteInteger(prefix.Count, s19);
                foreach(var v19 in prefix) {
                    // Each inner list gets its own prefix handle, which must be closed before the
                    // next inner list starts; the outer handle is closed only after all of them.
                    var hl20 = RemotingUtils.BeginLengthPrefix(s19);
                    RemotingUtils.WriteInteger(v19.Count, s19);
                    foreach(var v20 in v19) {
                        RemotingUtils.WriteChar(v20, s19);
                    }
                    RemotingUtils.EndLengthPrefix(s19, hl20);
                }
                RemotingUtils.EndLengthPrefix(s19, hl19);
                _cx.CallMethod(_oid, 0x38e, s19.ToArray(), result =>
                {
                    if(result.IsSuccess) {
                        var rp = 0;
                        var rb = result.Value;
                        RemotingUtils.ReadInteger(rb, ref rp);
                        var ln = RemotingUtils.ReadInteger(rb, ref rp);
                        var ret = (IList<HistogramItem<char>>)new List<HistogramItem<char>>(ln);
                        for(int __i21 = 0; __i21 < ln; __i21++) {
                            var v21 = (HistogramItem<char>)_cx.GetObject(rb, ref rp);
                            ret.Add(v21);
                        }
                        if(chars != null) clientcx.Post(() => chars(new Base.Result<IList<HistogramItem<char>>>(ret)));
                    }
                    else {
                        if(chars != null) clientcx.Post(() => chars(new Base.Result<IList<HistogramItem<char>>>(result)));
                    }
                });
            }
        });
    }

    /// <summary>
    /// Same nested prefix encoding as AlphaNavNextChars, sent to method 0x38f, but the reply is one
    /// bare integer.
    /// </summary>
    void VirtualQuery<FolderItem,FolderItem>.AlphaNavIndexOf(IList<IList<char>> prefix, Base.ResultCallback<int> index)
    {
        Post(clientcx =>
        {
            using(var s22 = new MemoryStream()) {
                var hl22 = RemotingUtils.BeginLengthPrefix(s22);
                RemotingUtils.WriteInteger(prefix.Count, s22);
                foreach(var v22 in prefix) {
                    var hl23 = RemotingUtils.BeginLengthPrefix(s22);
                    RemotingUtils.WriteInteger(v22.Count, s22);
                    foreach(var v23 in v22) {
                        RemotingUtils.WriteChar(v23, s22);
                    }
                    RemotingUtils.EndLengthPrefix(s22, hl23);
                }
                RemotingUtils.EndLengthPrefix(s22, hl22);
                _cx.CallMethod(_oid, 0x38f, s22.ToArray(), result =>
                {
                    if(result.IsSuccess) {
                        var rp = 0;
                        var rb = result.Value;
                        var ret = RemotingUtils.ReadInteger(rb, ref rp);
                        if(index != null) clientcx.Post(() => index(new Base.Result<int>(ret)));
                    }
                    else {
                        if(index != null) clientcx.Post(() => index(new Base.Result<int>(result)));
                    }
                });
            }
        });
    }

    /// <summary>
    /// Writes the element reference and then the isrange flag for method 0x390; the order must
    /// match what the remote side reads.
    /// </summary>
    void VirtualQuery<FolderItem,FolderItem>.SelectToggle(VirtualQueryElement<FolderItem> api_e, bool isrange, Base.ResultCallback cb_result)
    {
        Post(clientcx =>
        {
            using(var s24 = new MemoryStream()) {
                _cx.PutObject(api_e, s24, false);
                RemotingUtils.WriteBoolean(isrange, s24);
                _cx.CallMethod(_oid, 0x390, s24.ToArray(), result =>
                {
                    if(cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
                });
            }
        });
    }

    /// <summary>
    /// Writes both element references and then the flag for method 0x391; only success or failure
    /// comes back.
    /// </summary>
    void VirtualQuery<FolderItem,FolderItem>.SelectRange(VirtualQueryElement<FolderItem> api_e1, VirtualQueryElement<FolderItem> api_e2, bool val, Base.ResultCallback cb_result)
    {
        Post(clientcx =>
        {
            using(var s25 = new MemoryStream()) {
                _cx.PutObject(api_e1, s25, false);
                _cx.PutObject(api_e2, s25, false);
                RemotingUtils.WriteBoolean(val, s25);
                _cx.CallMethod(_oid, 0x391, s25.ToArray(), result =>
                {
                    if(cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
                });
            }
        });
    }

    /// <summary>
    /// Sends method 0x392 with no payload and no reply handler, so any failure is not reported to
    /// the caller; the local cached fields and event handlers are left as they are.
    /// </summary>
    void IDisposable.Dispose()
    {
        Post(clientcx =>
        {
            using(var s26 = new MemoryStream()) {
                _cx.CallMethod(_oid, 0x392, s26.ToArray());
            }
        });
    }

    /// <summary>
    /// Each getter goes through Read with a lambda over self and returns only the value cached by
    /// the last Populate; before any update, it returns the type default.
    /// </summary>
    bool VirtualFolderItemQuery.SelectionContainsLibraryItems
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectioncontainslibraryitems);
        }
    }

    bool VirtualFolderItemQuery.SelectionContainsLocalItems
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectioncontainslocalitems);
        }
    }

    bool VirtualFolderItemQuery.SelectionSupportsExport
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectionsupportsexport);
        }
    }

    bool VirtualFolderItemQuery.SelectionSupportsAddToLibrary
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectionsupportsaddtolibrary);
        }
    }

    int VirtualFolderItemQuery.SelectionEditableCount
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectioneditablecount);
        }
    }

    int VirtualFolderItemQuery.SelectionExportableCount
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectionexportablecount);
        }
    }

    int VirtualFolderItemQuery.SelectionIsFavoriteCount
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectionisfavoritecount);
        }
    }

    int VirtualFolderItemQuery.SelectionIsBannedCount
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectionisbannedcount);
        }
    }

    int VirtualFolderItemQuery.SelectionIsHiddenCount
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectionishiddencount);
        }
    }

    int VirtualFolderItemQuery.SelectionNotIsHiddenCount
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectionnotishiddencount);
        }
    }

    int VirtualFolderItemQuery.SelectionIsPlayableCount
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectionisplayablecount);
        }
    }

    int VirtualFolderItemQuery.SelectionIsIdentifiedCount
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectionisidentifiedcount);
        }
    }

    /// <summary>
    /// Returns the same DataList reference decoded in Populate, or null if the latest update did
    /// not include property 13.
    /// </summary>
    DataList<HistogramItem<TagLite>> VirtualFolderItemQuery.SelectionTags
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectiontags);
        }
    }

    bool VirtualFolderItemQuery.SelectionContainsTracks
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectioncontainstracks);
        }
    }

    bool VirtualFolderItemQuery.SelectionContainsFolders
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectioncontainsfolders);
        }
    }

    bool VirtualFolderItemQuery.SelectionContainsSkippedFiles
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectioncontainsskippedfiles);
        }
    }

    bool VirtualFolderItemQuery.SelectionContainsAuxFiles
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectioncontainsauxfiles);
        }
    }

    int VirtualFolderItemQuery.FileCount
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_VirtualFolderItemQuery_filecount);
        }
    }

    int VirtualFolderItemQuery.FolderCount
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_VirtualFolderItemQuery_foldercount);
        }
    }

    int VirtualFolderItemQuery.SelectedTrackCountRecursive
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_VirtualFolderItemQuery_selectedtrackcountrecursive);
        }
    }

    /// <summary>
    /// Count and SelectedCount are cached like the other values, so they may be behind the remote
    /// object until the next property update.
    /// </summary>
    int VirtualQuery<FolderItem,FolderItem>.Count
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___count);
        }
    }

    int VirtualQuery<FolderItem,FolderItem>.SelectedCount
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___selectedcount);
        }
    }

    /// <summary>
    /// Null until a property update carries LocalId 23, and null again after any later update that
    /// omits it.
    /// </summary>
    DataList<VirtualQuerySection> VirtualQuery<FolderItem,FolderItem>.Sections
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___sections);
        }
    }


    /// <summary>
    /// Static keys shared by all instances; they identify which handler set AddHandler,
    /// RemoveHandler and FireEvent act on.
    /// </summary>
    static readonly Event<Action<VirtualQuery<FolderItem,FolderItem>,int,IList<VirtualQueryElement<FolderItem>>>> Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___PageEvent = new Event<Action<VirtualQuery<FolderItem,FolderItem>,int,IList<VirtualQueryElement<FolderItem>>>>();
    static readonly Event<Action<VirtualQuery<FolderItem,FolderItem>>> Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___ChangedEvent = new Event<Action<VirtualQuery<FolderItem,FolderItem>>>();
    static readonly Event<Action<VirtualQuery<FolderItem,FolderItem>>> Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_FolderItem__Eldelin_Broker_Api_FolderItem___DataChangedEvent = new Event<Action<VirtualQuery<FolderItem,FolderItem>>>();
}
