/*
 * Mirrors a remote track query object on the client side. Populate fills cached selection
 * statistics, counts, tags and sections from a property stream, and the explicit interface getters
 * return those cached values through Read. Each command, such as paging, selection or alphabetic
 * lookup, is serialized into a byte array inside a Post closure and sent with CallMethod under the
 * remote object id. Replies are decoded and handed to the caller's callback through the
 * ClientContext's Post. Incoming notifications arrive through NotifyEvent and are raised as Page
 * or DataChanged, while a non-initial Populate raises Changed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Eldelin.Concurrency;

/// <summary>
/// Implements VirtualTrackLiteQuery and IReferenceTypeProxy. The context and object id given to the
/// constructor identify the remote object for every call, and Read, Post, WriteBarrier, FireEvent,
/// AddHandler and RemoveHandler are inherited rather than defined here.
/// </summary>
public class Eldelin_Broker_Api_VirtualTrackLiteQuery_Proxy
: SharedObject<Eldelin_Broker_Api_VirtualTrackLiteQuery_Proxy,RemotingThread>
, IReferenceTypeProxy
, VirtualTrackLiteQuery
{
    /// <summary>
    /// Context through which every method call is sent and every nested object in a stream is read
    /// or written. It is also exposed as IReferenceTypeProxy.Context.
    /// </summary>
    readonly IRemotingContext      _cx;
    /// <summary>
    /// Id of the remote object. It is passed with each CallMethod alongside a method id, and
    /// exposed as IReferenceTypeProxy.ObjectId.
    /// </summary>
    readonly long _oid;
    /// <summary>
    /// Cached property values start at their defaults and change only in Populate and Reset. The
    /// getters at the end of the class return them as stored, without any remote call.
    /// </summary>
    bool _backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectioncontainslibraryitems;
    bool _backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectioncontainslocalitems;
    bool _backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionsupportsexport;
    bool _backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionsupportsaddtolibrary;
    int _backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionaddablelistenlateritemscount;
    int _backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionremovablelistenlateritemscount;
    int _backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectioneditablecount;
    int _backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionexportablecount;
    int _backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionisfavoritecount;
    int _backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionisbannedcount;
    int _backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionishiddencount;
    int _backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionnotishiddencount;
    int _backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionisplayablecount;
    bool _backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionisalltidal;
    bool _backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionisallqobuz;
    bool _backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionisallkkbox;
    int _backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionisidentifiedcount;
    /// <summary>
    /// Tags and sections are read as whole objects through the context rather than field by field,
    /// so these two fields hold exactly what GetObject returned.
    /// </summary>
    DataList<HistogramItem<TagLite>> _backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectiontags;
    int _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___count;
    int _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___selectedcount;
    DataList<VirtualQuerySection> _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___sections;

    internal Eldelin_Broker_Api_VirtualTrackLiteQuery_Proxy(IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    /// <summary>
    /// Shallow copy via MemberwiseClone. The bool and int fields are duplicated, while the context
    /// and the two list fields refer to the same objects as the source instance.
    /// </summary>
    protected override Eldelin_Broker_Api_VirtualTrackLiteQuery_Proxy Copy()
    {
        var h = (Eldelin_Broker_Api_VirtualTrackLiteQuery_Proxy)MemberwiseClone();
        return h;
    }

    IRemotingContext IReferenceTypeProxy.Context
    {
        get { return _cx; }
    }

    long IReferenceTypeProxy.ObjectId
    {
        get { return _oid; }
    }

    /// <summary>
    /// Returns every cached field to its default. A later Populate then leaves any property missing
    /// from its stream at the default instead of at a stale value from an earlier update.
    /// </summary>
    internal void Reset()
    {
        _backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectioncontainslibraryitems = default(bool);
        _backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectioncontainslocalitems = default(bool);
        _backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionsupportsexport = default(bool);
        _backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionsupportsaddtolibrary = default(bool);
        _backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionaddablelistenlateritemscount = default(int);
        _backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionremovablelistenlateritemscount = default(int);
        _backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectioneditablecount = default(int);
        _backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionexportablecount = default(int);
        _backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionisfavoritecount = default(int);
        _backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionisbannedcount = default(int);
        _backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionishiddencount = default(int);
        _backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionnotishiddencount = default(int);
        _backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionisplayablecount = default(int);
        _backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionisalltidal = default(bool);
        _backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionisallqobuz = default(bool);
        _backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionisallkkbox = default(bool);
        _backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionisidentifiedcount = default(int);
        _backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectiontags = default(DataList<HistogramItem<TagLite>>);
        _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___count = default(int);
        _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___selectedcount = default(int);
        _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___sections = default(DataList<VirtualQuerySection>);
    }

    /// <summary>
    /// Reads property entries from r starting at pos and advances pos past them, so a caller can
    /// keep parsing the same buffer afterwards. props supplies, for each wire key, the LocalId that
    /// selects the field and the Skip used for unknown entries.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        // A first population fills a fresh proxy, so it needs no barrier, no reset and no event.
        // Later updates call WriteBarrier, clear all fields, reread them and then raise Changed.
        if(!initial)
        {
            WriteBarrier(false);
            Reset();
        }

        int k;
        // Each entry is a flex-int key followed by its value, and a key of 0 ends the list, so
        // props[0] is never looked up. Example: keys 4 then 0, with props[4].LocalId equal to 19,
        // read one integer into the count field and stop.
        while((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            var p = props[k];
            // LocalId, not the wire key, picks the field. props therefore maps the sender's
            // numbering onto this class's fixed slots 1 to 21, and two keys with the same LocalId
            // would write the same field, with the later one winning.
            switch (p.LocalId)
            {
            case 1:
                _backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectioncontainslibraryitems = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 2:
                _backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectioncontainslocalitems = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 3:
                _backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionsupportsexport = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 4:
                _backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionsupportsaddtolibrary = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 5:
                _backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionaddablelistenlateritemscount = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 6:
                _backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionremovablelistenlateritemscount = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 7:
                _backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectioneditablecount = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 8:
                _backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionexportablecount = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 9:
                _backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionisfavoritecount = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 10:
                _backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionisbannedcount = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 11:
                _backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionishiddencount = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 12:
                _backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionnotishiddencount = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 13:
                _backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionisplayablecount = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 14:
                _backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionisalltidal = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 15:
                _backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionisallqobuz = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 16:
                _backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionisallkkbox = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 17:
                _backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionisidentifiedcount = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 18:
                _backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectiontags = (DataList<HistogramItem<TagLite>>)_cx.GetObject(r, ref pos);
                break;
            case 19:
                _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___count = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 20:
                _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___selectedcount = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 21:
                _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___sections = (DataList<VirtualQuerySection>)_cx.GetObject(r, ref pos);
                break;
            // An entry whose LocalId has no case is consumed by that mapping's Skip. This moves
            // pos to the next key so parsing stays aligned.
            default:
                p.Skip(r, ref pos);
                break;
            }
        }

        // Changed is raised only after every entry has been read, so handlers observe the complete
        // new set of values rather than a partly updated one.
        if(!initial)
        {
            FireEvent(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___ChangedEvent, h => h((VirtualQuery<TrackLite, TrackBase>)this));
        }
    }

    /// <summary>
    /// The event objects are static, so one object per event kind is shared by all instances of
    /// this class. FireEvent receives the proxy itself as the first handler argument.
    /// </summary>
    static Event<Action<VirtualQuery<TrackLite, TrackBase>, int, IList<VirtualQueryElement<TrackLite>>>> Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___PageEvent = new Event<Action<VirtualQuery<TrackLite, TrackBase>, int, IList<VirtualQueryElement<TrackLite>>>>();
    static Event<Action<VirtualQuery<TrackLite, TrackBase>>> Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___ChangedEvent = new Event<Action<VirtualQuery<TrackLite, TrackBase>>>();
    static Event<Action<VirtualQuery<TrackLite, TrackBase>>> Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___DataChangedEvent = new Event<Action<VirtualQuery<TrackLite, TrackBase>>>();

    /// <summary>
    /// Dispatches a notification by event id and reads its arguments from r at pos. Id 165 raises
    /// Page, id 167 raises DataChanged with no payload, and any other id throws
    /// MissingEventException.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        switch(eid)
        {
            case 165:
            {
                // Page payload layout: an integer passed to handlers as the second argument, an
                // integer that is read and dropped, then a count and that many elements. Example:
                // 3, x, 2, e1, e2 raises Page with 3 and a two-element list.
                var arg2 = RemotingUtils.ReadInteger(r, ref pos);
                RemotingUtils.ReadInteger(r, ref pos);
                var c0 = RemotingUtils.ReadInteger(r, ref pos);
                IList<VirtualQueryElement<TrackLite>> arg3 = new List<VirtualQueryElement<TrackLite>>(c0);
                for(int i = 0; i < c0; i++)
                {
                    var e1 = (VirtualQueryElement<TrackLite>)_cx.GetObject(r, ref pos);
                    arg3.Add(e1);
                }
                FireEvent(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___PageEvent, h => h((VirtualQuery<TrackLite, TrackBase>)this, arg2, arg3));
            }
            break;
            case 167:
            {
                FireEvent(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___DataChangedEvent, h => h((VirtualQuery<TrackLite, TrackBase>)this));
            }
            break;
            default:
                throw new MissingEventException("unknown event id: "+eid);
        }
    }

    /// <summary>
    /// The three interface events only add or remove handlers on the static event objects. Populate
    /// and NotifyEvent are what fire them.
    /// </summary>
    event Action<VirtualQuery<TrackLite, TrackBase>, int, IList<VirtualQueryElement<TrackLite>>> VirtualQuery<TrackLite, TrackBase>.Page
    {
        add { AddHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___PageEvent, value); }
        remove { RemoveHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___PageEvent, value); }
    }

    event Action<VirtualQuery<TrackLite, TrackBase>> VirtualQuery<TrackLite, TrackBase>.Changed
    {
        add { AddHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___ChangedEvent, value); }
        remove { RemoveHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___ChangedEvent, value); }
    }

    event Action<VirtualQuery<TrackLite, TrackBase>> VirtualQuery<TrackLite, TrackBase>.DataChanged
    {
        add { AddHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___DataChangedEvent, value); }
        remove { RemoveHandler(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___DataChangedEvent, value); }
    }
    /// <summary>
    /// Like every command below, the work runs inside Post. Arguments are written to a MemoryStream
    /// and sent with a method id (871 here), and the reply is handed to clientcx.Post rather than
    /// passed straight to the callback.
    /// </summary>
    void VirtualQuery<TrackLite, TrackBase>.RetainPage(int pagen, Base.ResultCallback cb_result)
    {
        Post(
        (ClientContext clientcx) =>
        {
            using(var args = new MemoryStream())
            {
                RemotingUtils.WriteInteger(pagen, args);
            
                _cx.CallMethod(_oid, 871, args.ToArray(), (Base.Result<byte[]> result) =>
                {
                    // The reply body is not read here; only the wrapped result reaches the caller.
                    // A null callback means the reply is ignored, although the call is still sent.
                    if(cb_result != null)
                        clientcx.Post(() => cb_result(new Base.Result(result)));
                });
            }
        });

    }
    void VirtualQuery<TrackLite, TrackBase>.ReleasePage(int pagen, Base.ResultCallback cb_result)
    {
        Post(
        (ClientContext clientcx) =>
        {
            using(var args = new MemoryStream())
            {
                RemotingUtils.WriteInteger(pagen, args);
            
                _cx.CallMethod(_oid, 872, args.ToArray(), (Base.Result<byte[]> result) =>
                {
                    if(cb_result != null)
                        clientcx.Post(() => cb_result(new Base.Result(result)));
                });
            }
        });

    }
    /// <summary>
    /// Sends method 873 with no arguments and decodes the reply as a list of TrackBase objects read
    /// through the context.
    /// </summary>
    void VirtualQuery<TrackLite, TrackBase>.GetSelected(Base.ResultCallback<IList<TrackBase>> cb_result)
    {
        Post(
        (ClientContext clientcx) =>
        {
        
            using(var args = new MemoryStream())
            {
            
                _cx.CallMethod(_oid, 873, args.ToArray(), (Base.Result<byte[]> result) =>
                {
                    if(result.IsSuccess)
                    {
                        var pos = 0;
                        var r = result.Value;
            
                        // The first integer of the reply is read and discarded. The list count
                        // comes next, followed by that many objects, so a count of 0 yields an
                        // empty list rather than null.
                        RemotingUtils.ReadInteger(r, ref pos);
            
                        var c0 = RemotingUtils.ReadInteger(r, ref pos);
                        var ret = new List<TrackBase>(c0);
                        for(int i = 0; i < c0; i++)
                        {
                            var e1 = (TrackBase)_cx.GetObject(r, ref pos);
                            ret.Add(e1);
                        }
        
                        if(cb_result != null)
                            clientcx.Post(() => cb_result(new Base.Result<IList<TrackBase>>(ret)));
                    }
                    else
                    {
                        // On failure the byte result is wrapped in the list result type, so the
                        // caller gets the failed result instead of a list.
                        if(cb_result != null)
                            clientcx.Post(() => cb_result(new Base.Result<IList<TrackBase>>(result)));
                    }
                });
            }
        });

    }
    /// <summary>
    /// SelectAll and SelectNone take no arguments, so an empty array is sent under method 874 or
    /// 875 respectively.
    /// </summary>
    void VirtualQuery<TrackLite, TrackBase>.SelectAll(Base.ResultCallback cb_result)
    {
        Post(
        (ClientContext clientcx) =>
        {
        
            using(var args = new MemoryStream())
            {
            
                _cx.CallMethod(_oid, 874, args.ToArray(), (Base.Result<byte[]> result) =>
                {
                    if(cb_result != null)
                        clientcx.Post(() => cb_result(new Base.Result(result)));
                });
            }
        });

    }
    void VirtualQuery<TrackLite, TrackBase>.SelectNone(Base.ResultCallback cb_result)
    {
        Post(
        (ClientContext clientcx) =>
        {
        
            using(var args = new MemoryStream())
            {
            
                _cx.CallMethod(_oid, 875, args.ToArray(), (Base.Result<byte[]> result) =>
                {
                    if(cb_result != null)
                        clientcx.Post(() => cb_result(new Base.Result(result)));
                });
            }
        });

    }
    void VirtualQuery<TrackLite, TrackBase>.Select(IEnumerable<VirtualQueryElement<TrackLite>> elements, Base.ResultCallback cb_result)
    {
        Post(
        (ClientContext clientcx) =>
        {
            using(var args = new MemoryStream())
            {
                // The count and elements sit inside a length prefix opened here and closed by
                // EndLengthPrefix. elements is enumerated twice, once by Count() and once by
                // foreach, so it must yield the same items both times for the written count to
                // match.
                var pos1 = RemotingUtils.BeginLengthPrefix(args);
                RemotingUtils.WriteInteger(elements.Count(), args);
                foreach(var v in elements)
                {
                    _cx.PutObject(v, args, false);
                }
                RemotingUtils.EndLengthPrefix(args, pos1);
            
                _cx.CallMethod(_oid, 876, args.ToArray(), (Base.Result<byte[]> result) =>
                {
                    if(cb_result != null)
                        clientcx.Post(() => cb_result(new Base.Result(result)));
                });
            }
        });

    }
    /// <summary>
    /// Uses the same encoding as Select and is sent under method id 877.
    /// </summary>
    void VirtualQuery<TrackLite, TrackBase>.Deselect(IEnumerable<VirtualQueryElement<TrackLite>> elements, Base.ResultCallback cb_result)
    {
        Post(
        (ClientContext clientcx) =>
        {
            using(var args = new MemoryStream())
            {
                var pos1 = RemotingUtils.BeginLengthPrefix(args);
                RemotingUtils.WriteInteger(elements.Count(), args);
                foreach(var v in elements)
                {
                    _cx.PutObject(v, args, false);
                }
                RemotingUtils.EndLengthPrefix(args, pos1);
            
                _cx.CallMethod(_oid, 877, args.ToArray(), (Base.Result<byte[]> result) =>
                {
                    if(cb_result != null)
                        clientcx.Post(() => cb_result(new Base.Result(result)));
                });
            }
        });

    }
    /// <summary>
    /// Sends value as one integer and reads a single integer back for the index callback. A failed
    /// call is wrapped as Result&lt;int&gt; without reading any body.
    /// </summary>
    void VirtualQuery<TrackLite, TrackBase>.NumericIndexOf(int value, Base.ResultCallback<int> index)
    {
        Post(
        (ClientContext clientcx) =>
        {
        
            using(var args = new MemoryStream())
            {
                RemotingUtils.WriteInteger(value, args);
            
                _cx.CallMethod(_oid, 878, args.ToArray(), (Base.Result<byte[]> result) =>
                {
                    if(result.IsSuccess)
                    {
                        var pos = 0;
                        var r = result.Value;
            
                        var ret = RemotingUtils.ReadInteger(r, ref pos);
        
                        if(index != null)
                            clientcx.Post(() => index(new Base.Result<int>(ret)));
                    }
                    else
                    {
                        if(index != null)
                            clientcx.Post(() => index(new Base.Result<int>(result)));
                    }
                });
            }
        });

    }
    /// <summary>
    /// mode is written as its integer value after the string. The numeric values of
    /// AlphaIndexOfMode are therefore part of what is sent.
    /// </summary>
    void VirtualQuery<TrackLite, TrackBase>.AlphaIndexOf(string value, AlphaIndexOfMode mode, Base.ResultCallback<int> index)
    {
        Post(
        (ClientContext clientcx) =>
        {
        
            using(var args = new MemoryStream())
            {
                RemotingUtils.WriteString(value, args);
                RemotingUtils.WriteInteger((int)mode, args);
            
                _cx.CallMethod(_oid, 879, args.ToArray(), (Base.Result<byte[]> result) =>
                {
                    if(result.IsSuccess)
                    {
                        var pos = 0;
                        var r = result.Value;
            
                        var ret = RemotingUtils.ReadInteger(r, ref pos);
        
                        if(index != null)
                            clientcx.Post(() => index(new Base.Result<int>(ret)));
                    }
                    else
                    {
                        if(index != null)
                            clientcx.Post(() => index(new Base.Result<int>(result)));
                    }
                });
            }
        });

    }
    void VirtualQuery<TrackLite, TrackBase>.AlphaNavNextChars(IList<IList<char>> prefix, Base.ResultCallback<IList<HistogramItem<char>>> chars)
    {
        Post(
        (ClientContext clientcx) =>
        {
            using(var args = new MemoryStream())
            {
                // Nested encoding: an outer prefix and count, then each inner list in its own
                // prefix with its count and chars. Example: [[a,b],[c]] is written as outer(2,
                // inner(2,a,b), inner(1,c)).
                var pos1 = RemotingUtils.BeginLengthPrefix(args);
                RemotingUtils.WriteInteger(prefix.Count, args);
                foreach(var v in prefix)
                {
                    var pos2 = RemotingUtils.BeginLengthPrefix(args);
                    RemotingUtils.WriteInteger(v.Count, args);
                    foreach(var v0 in v)
                    {
                        RemotingUtils.WriteChar(v0, args);
                    }
                    RemotingUtils.EndLengthPrefix(args, pos2);
                }
                RemotingUtils.EndLengthPrefix(args, pos1);
            
                _cx.CallMethod(_oid, 880, args.ToArray(), (Base.Result<byte[]> result) =>
                {
                    if(result.IsSuccess)
                    {
                        var pos = 0;
                        var r = result.Value;
            
                        // As in GetSelected, one integer is skipped before the count of returned
                        // histogram items.
                        RemotingUtils.ReadInteger(r, ref pos);
            
                        var c0 = RemotingUtils.ReadInteger(r, ref pos);
                        var ret = new List<HistogramItem<char>>(c0);
                        for(int i = 0; i < c0; i++)
                        {
                            var e1 = (HistogramItem<char>)_cx.GetObject(r, ref pos);
                            ret.Add(e1);
                        }
        
                        if(chars != null)
                            clientcx.Post(() => chars(new Base.Result<IList<HistogramItem<char>>>(ret)));
                    }
                    else
                    {
                        if(chars != null)
                            clientcx.Post(() => chars(new Base.Result<IList<HistogramItem<char>>>(result)));
                    }
                });
            }
        });

    }
    /// <summary>
    /// Encodes prefix exactly as AlphaNavNextChars does, but sends method 881 and expects a single
    /// integer back instead of a list.
    /// </summary>
    void VirtualQuery<TrackLite, TrackBase>.AlphaNavIndexOf(IList<IList<char>> prefix, Base.ResultCallback<int> index)
    {
        Post(
        (ClientContext clientcx) =>
        {
            using(var args = new MemoryStream())
            {
                var pos1 = RemotingUtils.BeginLengthPrefix(args);
                RemotingUtils.WriteInteger(prefix.Count, args);
                foreach(var v in prefix)
                {
                    var pos2 = RemotingUtils.BeginLengthPrefix(args);
                    RemotingUtils.WriteInteger(v.Count, args);
                    foreach(var v0 in v)
                    {
                        RemotingUtils.WriteChar(v0, args);
                    }
                    RemotingUtils.EndLengthPrefix(args, pos2);
                }
                RemotingUtils.EndLengthPrefix(args, pos1);
            
                _cx.CallMethod(_oid, 881, args.ToArray(), (Base.Result<byte[]> result) =>
                {
                    if(result.IsSuccess)
                    {
                        var pos = 0;
                        var r = result.Value;
            
                        var ret = RemotingUtils.ReadInteger(r, ref pos);
        
                        if(index != null)
                            clientcx.Post(() => index(new Base.Result<int>(ret)));
                    }
                    else
                    {
                        if(index != null)
                            clientcx.Post(() => index(new Base.Result<int>(result)));
                    }
                });
            }
        });

    }
    /// <summary>
    /// The element is written through the context, followed by isrange as a boolean, and the result
    /// is sent under method 882.
    /// </summary>
    void VirtualQuery<TrackLite, TrackBase>.SelectToggle(VirtualQueryElement<TrackLite> api_e, bool isrange, Base.ResultCallback cb_result)
    {
        Post(
        (ClientContext clientcx) =>
        {
            using(var args = new MemoryStream())
            {
                _cx.PutObject(api_e, args, false);
                RemotingUtils.WriteBoolean(isrange, args);
            
                _cx.CallMethod(_oid, 882, args.ToArray(), (Base.Result<byte[]> result) =>
                {
                    if(cb_result != null)
                        clientcx.Post(() => cb_result(new Base.Result(result)));
                });
            }
        });

    }
    /// <summary>
    /// Arguments are written in a fixed order: api_e1, then api_e2, then val. Swapping this order
    /// changes what method 883 receives.
    /// </summary>
    void VirtualQuery<TrackLite, TrackBase>.SelectRange(VirtualQueryElement<TrackLite> api_e1, VirtualQueryElement<TrackLite> api_e2, bool val, Base.ResultCallback cb_result)
    {
        Post(
        (ClientContext clientcx) =>
        {
            using(var args = new MemoryStream())
            {
                _cx.PutObject(api_e1, args, false);
                _cx.PutObject(api_e2, args, false);
                RemotingUtils.WriteBoolean(val, args);
            
                _cx.CallMethod(_oid, 883, args.ToArray(), (Base.Result<byte[]> result) =>
                {
                    if(cb_result != null)
                        clientcx.Post(() => cb_result(new Base.Result(result)));
                });
            }
        });

    }
    /// <summary>
    /// Sends method 884 with no arguments and no reply callback, so nothing reports whether the
    /// call succeeded. Like the other commands, it is deferred through Post.
    /// </summary>
    void IDisposable.Dispose()
    {
        Post(
        (ClientContext clientcx) =>
        {
            using(var args = new MemoryStream())
            {
            
                _cx.CallMethod(_oid, 884, args.ToArray());
            }
        });

    }
    /// <summary>
    /// Each getter returns a cached field through Read rather than calling the remote object. The
    /// value is whatever the last Populate or Reset left, or the default before any data has
    /// arrived.
    /// </summary>
    bool VirtualTrackLiteQuery.SelectionContainsLibraryItems
    {
        get
        {
            return Read(h => h._backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectioncontainslibraryitems);
        }
    }
    bool VirtualTrackLiteQuery.SelectionContainsLocalItems
    {
        get
        {
            return Read(h => h._backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectioncontainslocalitems);
        }
    }
    bool VirtualTrackLiteQuery.SelectionSupportsExport
    {
        get
        {
            return Read(h => h._backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionsupportsexport);
        }
    }
    bool VirtualTrackLiteQuery.SelectionSupportsAddToLibrary
    {
        get
        {
            return Read(h => h._backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionsupportsaddtolibrary);
        }
    }
    int VirtualTrackLiteQuery.SelectionAddableListenLaterItemsCount
    {
        get
        {
            return Read(h => h._backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionaddablelistenlateritemscount);
        }
    }
    int VirtualTrackLiteQuery.SelectionRemovableListenLaterItemsCount
    {
        get
        {
            return Read(h => h._backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionremovablelistenlateritemscount);
        }
    }
    int VirtualTrackLiteQuery.SelectionEditableCount
    {
        get
        {
            return Read(h => h._backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectioneditablecount);
        }
    }
    int VirtualTrackLiteQuery.SelectionExportableCount
    {
        get
        {
            return Read(h => h._backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionexportablecount);
        }
    }
    int VirtualTrackLiteQuery.SelectionIsFavoriteCount
    {
        get
        {
            return Read(h => h._backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionisfavoritecount);
        }
    }
    int VirtualTrackLiteQuery.SelectionIsBannedCount
    {
        get
        {
            return Read(h => h._backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionisbannedcount);
        }
    }
    int VirtualTrackLiteQuery.SelectionIsHiddenCount
    {
        get
        {
            return Read(h => h._backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionishiddencount);
        }
    }
    int VirtualTrackLiteQuery.SelectionNotIsHiddenCount
    {
        get
        {
            return Read(h => h._backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionnotishiddencount);
        }
    }
    int VirtualTrackLiteQuery.SelectionIsPlayableCount
    {
        get
        {
            return Read(h => h._backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionisplayablecount);
        }
    }
    bool VirtualTrackLiteQuery.SelectionIsAllTidal
    {
        get
        {
            return Read(h => h._backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionisalltidal);
        }
    }
    bool VirtualTrackLiteQuery.SelectionIsAllQobuz
    {
        get
        {
            return Read(h => h._backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionisallqobuz);
        }
    }
    bool VirtualTrackLiteQuery.SelectionIsAllKKBox
    {
        get
        {
            return Read(h => h._backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionisallkkbox);
        }
    }
    int VirtualTrackLiteQuery.SelectionIsIdentifiedCount
    {
        get
        {
            return Read(h => h._backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectionisidentifiedcount);
        }
    }
    DataList<HistogramItem<TagLite>> VirtualTrackLiteQuery.SelectionTags
    {
        get
        {
            return Read(h => h._backing__Eldelin_Broker_Api_VirtualTrackLiteQuery_selectiontags);
        }
    }
    /// <summary>
    /// Count and SelectedCount are filled from entries whose LocalId is 19 and 20.
    /// </summary>
    int VirtualQuery<TrackLite, TrackBase>.Count
    {
        get
        {
            return Read(h => h._backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___count);
        }
    }
    int VirtualQuery<TrackLite, TrackBase>.SelectedCount
    {
        get
        {
            return Read(h => h._backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___selectedcount);
        }
    }
    /// <summary>
    /// Sections comes from the LocalId 21 entry, which is read as an object through the context.
    /// </summary>
    DataList<VirtualQuerySection> VirtualQuery<TrackLite, TrackBase>.Sections
    {
        get
        {
            return Read(h => h._backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___sections);
        }
    }
}
