using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using Eldelin;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker;
using Eldelin.Concurrency;
using Base;

/// <summary>
/// Implements AlbumQueryInfo only as a cache plus remote calls, with no local computation. Every
/// value seen through the interface either came from a Populate call or is the default left by
/// Reset or construction.
/// </summary>
public class Eldelin_Broker_Api_AlbumQueryInfo_Proxy : SharedObject<Eldelin_Broker_Api_AlbumQueryInfo_Proxy, RemotingThread>, IReferenceTypeProxy, AlbumQueryInfo, IDisposable, IChanged<AlbumQueryInfo>
{
    /// <summary>
    /// Remoting context that every remote call and object decode goes through. It is set once in
    /// the constructor and is also exposed as IReferenceTypeProxy.Context.
    /// </summary>
    readonly IRemotingContext _cx;
    /// <summary>
    /// Id of the remote object this proxy mirrors. It is the first argument of every CallMethod
    /// here, so all calls from this instance target the same remote object.
    /// </summary>
    readonly long _oid;
    /// <summary>
    /// The eighteen int fields from here on form "is"/"not" pairs of counts, filled by LocalIds 1
    /// to 18 in Populate. They read as 0 until a message carries them and return to 0 on every
    /// Reset.
    /// </summary>
    private int _backing__Eldelin_Broker_Api_AlbumQueryInfo_ispickcount;
    private int _backing__Eldelin_Broker_Api_AlbumQueryInfo_notispickcount;
    private int _backing__Eldelin_Broker_Api_AlbumQueryInfo_islivecount;
    private int _backing__Eldelin_Broker_Api_AlbumQueryInfo_notislivecount;
    private int _backing__Eldelin_Broker_Api_AlbumQueryInfo_iscompilationcount;
    private int _backing__Eldelin_Broker_Api_AlbumQueryInfo_notiscompilationcount;
    private int _backing__Eldelin_Broker_Api_AlbumQueryInfo_isbootlegcount;
    private int _backing__Eldelin_Broker_Api_AlbumQueryInfo_notisbootlegcount;
    private int _backing__Eldelin_Broker_Api_AlbumQueryInfo_ismqacount;
    private int _backing__Eldelin_Broker_Api_AlbumQueryInfo_notismqacount;
    private int _backing__Eldelin_Broker_Api_AlbumQueryInfo_hasbackcovercount;
    private int _backing__Eldelin_Broker_Api_AlbumQueryInfo_nothasbackcovercount;
    private int _backing__Eldelin_Broker_Api_AlbumQueryInfo_hasadditionalimagescount;
    private int _backing__Eldelin_Broker_Api_AlbumQueryInfo_nothasadditionalimagescount;
    private int _backing__Eldelin_Broker_Api_AlbumQueryInfo_haslinernotescount;
    private int _backing__Eldelin_Broker_Api_AlbumQueryInfo_nothaslinernotescount;
    private int _backing__Eldelin_Broker_Api_AlbumQueryInfo_haspdfcount;
    private int _backing__Eldelin_Broker_Api_AlbumQueryInfo_nothaspdfcount;
    /// <summary>
    /// The histogram list fields from here to labels are filled by LocalIds 19 to 40. Each is
    /// decoded as an object through _cx.GetObject and then cast to its declared list type, so a
    /// stream object of a different type throws InvalidCastException in Populate.
    /// </summary>
    private DataList<HistogramItem<double>> _backing__Eldelin_Broker_Api_AlbumQueryInfo_loudnessrange;
    private DataList<HistogramItem<int>> _backing__Eldelin_Broker_Api_AlbumQueryInfo_ratings;
    private DataList<HistogramItem<Zalsabex.Broker.Api.AlbumType>> _backing__Eldelin_Broker_Api_AlbumQueryInfo_types;
    private DataList<HistogramItem<Zalsabex.Broker.Api.Location>> _backing__Eldelin_Broker_Api_AlbumQueryInfo_locations;
    private DataList<HistogramItem<Zalsabex.Broker.Api.ImageSize>> _backing__Eldelin_Broker_Api_AlbumQueryInfo_mainimagesizes;
    private DataList<HistogramItem<GenreLite>> _backing__Eldelin_Broker_Api_AlbumQueryInfo_allgenres;
    private DataList<HistogramItem<GenreLite>> _backing__Eldelin_Broker_Api_AlbumQueryInfo_toplevelgenres;
    private DataList<HistogramItem<int>> _backing__Eldelin_Broker_Api_AlbumQueryInfo_mediacount;
    private DataList<HistogramItem<int>> _backing__Eldelin_Broker_Api_AlbumQueryInfo_trackcount;
    private DataList<HistogramItem<int>> _backing__Eldelin_Broker_Api_AlbumQueryInfo_years;
    private DataList<HistogramItem<Zalsabex.NullDate>> _backing__Eldelin_Broker_Api_AlbumQueryInfo_importdate;
    private DataList<HistogramItem<Zalsabex.NullDate>> _backing__Eldelin_Broker_Api_AlbumQueryInfo_playdate;
    private DataList<HistogramItem<Zalsabex.Broker.Api.FileFormat>> _backing__Eldelin_Broker_Api_AlbumQueryInfo_fileformat;
    private DataList<HistogramItem<int>> _backing__Eldelin_Broker_Api_AlbumQueryInfo_samplerate;
    private DataList<HistogramItem<int>> _backing__Eldelin_Broker_Api_AlbumQueryInfo_lossybitrate;
    private DataList<HistogramItem<int>> _backing__Eldelin_Broker_Api_AlbumQueryInfo_bitspersample;
    private DataList<HistogramItem<string>> _backing__Eldelin_Broker_Api_AlbumQueryInfo_channellayout;
    private DataList<HistogramItem<PerformerLite>> _backing__Eldelin_Broker_Api_AlbumQueryInfo_composers;
    private DataList<HistogramItem<PerformerLite>> _backing__Eldelin_Broker_Api_AlbumQueryInfo_performers;
    private DataList<HistogramItem<PerformerLite>> _backing__Eldelin_Broker_Api_AlbumQueryInfo_production;
    private DataList<HistogramItem<TagLite>> _backing__Eldelin_Broker_Api_AlbumQueryInfo_tags;
    private DataList<HistogramItem<string>> _backing__Eldelin_Broker_Api_AlbumQueryInfo_labels;
    /// <summary>
    /// Filled by LocalId 41. It sits outside the histogram block but follows the same integer
    /// decoding as the counts.
    /// </summary>
    private int _backing__Eldelin_Broker_Api_AlbumQueryInfo_filteredtotalcount;
    /// <summary>
    /// Internal, so instances are created only within this assembly. No field is set from data
    /// here; the cache stays at defaults until the first Populate.
    /// </summary>
    internal Eldelin_Broker_Api_AlbumQueryInfo_Proxy(IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    /// <summary>
    /// MemberwiseClone is a shallow copy: the int counts are duplicated, but each DataList field in
    /// the copy refers to the same list object as the original. _cx and _oid are shared as well, so
    /// a copy calls the same remote object.
    /// </summary>
    protected override Eldelin_Broker_Api_AlbumQueryInfo_Proxy Copy()
    {
        Eldelin_Broker_Api_AlbumQueryInfo_Proxy obj = (Eldelin_Broker_Api_AlbumQueryInfo_Proxy)MemberwiseClone();

        return obj;
    }

    /// <summary>
    /// Explicit interface members, so Context and ObjectId are visible only when the proxy is used
    /// as IReferenceTypeProxy.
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
    /// Returns every cached value to its default: counts to 0 and lists to null. Populate calls
    /// this before applying a non-initial update. As a result, each update replaces the whole state
    /// rather than merging into it, and any property absent from that message reads as 0 or null
    /// afterwards.
    /// </summary>
    internal void Reset()
    {
        _backing__Eldelin_Broker_Api_AlbumQueryInfo_ispickcount = default(int);
        _backing__Eldelin_Broker_Api_AlbumQueryInfo_notispickcount = default(int);
        _backing__Eldelin_Broker_Api_AlbumQueryInfo_islivecount = default(int);
        _backing__Eldelin_Broker_Api_AlbumQueryInfo_notislivecount = default(int);
        _backing__Eldelin_Broker_Api_AlbumQueryInfo_iscompilationcount = default(int);
        _backing__Eldelin_Broker_Api_AlbumQueryInfo_notiscompilationcount = default(int);
        _backing__Eldelin_Broker_Api_AlbumQueryInfo_isbootlegcount = default(int);
        _backing__Eldelin_Broker_Api_AlbumQueryInfo_notisbootlegcount = default(int);
        _backing__Eldelin_Broker_Api_AlbumQueryInfo_ismqacount = default(int);
        _backing__Eldelin_Broker_Api_AlbumQueryInfo_notismqacount = default(int);
        _backing__Eldelin_Broker_Api_AlbumQueryInfo_hasbackcovercount = default(int);
        _backing__Eldelin_Broker_Api_AlbumQueryInfo_nothasbackcovercount = default(int);
        _backing__Eldelin_Broker_Api_AlbumQueryInfo_hasadditionalimagescount = default(int);
        _backing__Eldelin_Broker_Api_AlbumQueryInfo_nothasadditionalimagescount = default(int);
        _backing__Eldelin_Broker_Api_AlbumQueryInfo_haslinernotescount = default(int);
        _backing__Eldelin_Broker_Api_AlbumQueryInfo_nothaslinernotescount = default(int);
        _backing__Eldelin_Broker_Api_AlbumQueryInfo_haspdfcount = default(int);
        _backing__Eldelin_Broker_Api_AlbumQueryInfo_nothaspdfcount = default(int);
        _backing__Eldelin_Broker_Api_AlbumQueryInfo_loudnessrange = null;
        _backing__Eldelin_Broker_Api_AlbumQueryInfo_ratings = null;
        _backing__Eldelin_Broker_Api_AlbumQueryInfo_types = null;
        _backing__Eldelin_Broker_Api_AlbumQueryInfo_locations = null;
        _backing__Eldelin_Broker_Api_AlbumQueryInfo_mainimagesizes = null;
        _backing__Eldelin_Broker_Api_AlbumQueryInfo_allgenres = null;
        _backing__Eldelin_Broker_Api_AlbumQueryInfo_toplevelgenres = null;
        _backing__Eldelin_Broker_Api_AlbumQueryInfo_mediacount = null;
        _backing__Eldelin_Broker_Api_AlbumQueryInfo_trackcount = null;
        _backing__Eldelin_Broker_Api_AlbumQueryInfo_years = null;
        _backing__Eldelin_Broker_Api_AlbumQueryInfo_importdate = null;
        _backing__Eldelin_Broker_Api_AlbumQueryInfo_playdate = null;
        _backing__Eldelin_Broker_Api_AlbumQueryInfo_fileformat = null;
        _backing__Eldelin_Broker_Api_AlbumQueryInfo_samplerate = null;
        _backing__Eldelin_Broker_Api_AlbumQueryInfo_lossybitrate = null;
        _backing__Eldelin_Broker_Api_AlbumQueryInfo_bitspersample = null;
        _backing__Eldelin_Broker_Api_AlbumQueryInfo_channellayout = null;
        _backing__Eldelin_Broker_Api_AlbumQueryInfo_composers = null;
        _backing__Eldelin_Broker_Api_AlbumQueryInfo_performers = null;
        _backing__Eldelin_Broker_Api_AlbumQueryInfo_production = null;
        _backing__Eldelin_Broker_Api_AlbumQueryInfo_tags = null;
        _backing__Eldelin_Broker_Api_AlbumQueryInfo_labels = null;
        _backing__Eldelin_Broker_Api_AlbumQueryInfo_filteredtotalcount = default;
    }

    /// <summary>
    /// Decodes property values from r starting at pos and advances pos past them. The stream is a
    /// sequence of entries: a flex-int index into props, then that property's value, ended by an
    /// index of 0. For example, if props[2].LocalId is 41, the bytes "2, integer 120, 0" set the
    /// filtered total to 120 and stop. Passing initial=true skips both the reset and the Changed
    /// event, so the first fill does not notify anyone.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        // For an update, WriteBarrier is called before Reset and before any field is written.
        // Reset must come before the loop, because fields set by this message must not be cleared
        // afterwards.
        if (!initial)
        {
            WriteBarrier();
            Reset();
        }

        int ix;

        // Index 0 ends the property list. An index greater than zero must be a valid position in
        // props, or the array access throws.
        while ((ix = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            // Dispatch uses the mapping's LocalId rather than the raw wire index. Only props links
            // the two, so the same stream index can reach different fields under a different
            // mapping table.
            PropertyMapping pm = props[ix];

            switch (pm.LocalId)
            {
                // LocalIds 1 to 18 read one integer each, in the same order as the count fields
                // are declared.
                case 1:
                    _backing__Eldelin_Broker_Api_AlbumQueryInfo_ispickcount = RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 2:
                    _backing__Eldelin_Broker_Api_AlbumQueryInfo_notispickcount = RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 3:
                    _backing__Eldelin_Broker_Api_AlbumQueryInfo_islivecount = RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 4:
                    _backing__Eldelin_Broker_Api_AlbumQueryInfo_notislivecount = RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 5:
                    _backing__Eldelin_Broker_Api_AlbumQueryInfo_iscompilationcount = RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 6:
                    _backing__Eldelin_Broker_Api_AlbumQueryInfo_notiscompilationcount = RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 7:
                    _backing__Eldelin_Broker_Api_AlbumQueryInfo_isbootlegcount = RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 8:
                    _backing__Eldelin_Broker_Api_AlbumQueryInfo_notisbootlegcount = RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 9:
                    _backing__Eldelin_Broker_Api_AlbumQueryInfo_ismqacount = RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 10:
                    _backing__Eldelin_Broker_Api_AlbumQueryInfo_notismqacount = RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 11:
                    _backing__Eldelin_Broker_Api_AlbumQueryInfo_hasbackcovercount = RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 12:
                    _backing__Eldelin_Broker_Api_AlbumQueryInfo_nothasbackcovercount = RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 13:
                    _backing__Eldelin_Broker_Api_AlbumQueryInfo_hasadditionalimagescount = RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 14:
                    _backing__Eldelin_Broker_Api_AlbumQueryInfo_nothasadditionalimagescount = RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 15:
                    _backing__Eldelin_Broker_Api_AlbumQueryInfo_haslinernotescount = RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 16:
                    _backing__Eldelin_Broker_Api_AlbumQueryInfo_nothaslinernotescount = RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 17:
                    _backing__Eldelin_Broker_Api_AlbumQueryInfo_haspdfcount = RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 18:
                    _backing__Eldelin_Broker_Api_AlbumQueryInfo_nothaspdfcount = RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 19:
                    // Object-valued entries hand the stream to _cx.GetObject, which also advances
                    // pos. The result is cast to the field's exact DataList type.
                    _backing__Eldelin_Broker_Api_AlbumQueryInfo_loudnessrange = (DataList<HistogramItem<double>>)_cx.GetObject(r, ref pos);
                    break;
                case 20:
                    _backing__Eldelin_Broker_Api_AlbumQueryInfo_ratings = (DataList<HistogramItem<int>>)_cx.GetObject(r, ref pos);
                    break;
                case 21:
                    _backing__Eldelin_Broker_Api_AlbumQueryInfo_types = (DataList<HistogramItem<Zalsabex.Broker.Api.AlbumType>>)_cx.GetObject(r, ref pos);
                    break;
                case 22:
                    _backing__Eldelin_Broker_Api_AlbumQueryInfo_locations = (DataList<HistogramItem<Zalsabex.Broker.Api.Location>>)_cx.GetObject(r, ref pos);
                    break;
                case 23:
                    _backing__Eldelin_Broker_Api_AlbumQueryInfo_mainimagesizes = (DataList<HistogramItem<Zalsabex.Broker.Api.ImageSize>>)_cx.GetObject(r, ref pos);
                    break;
                case 24:
                    _backing__Eldelin_Broker_Api_AlbumQueryInfo_allgenres = (DataList<HistogramItem<GenreLite>>)_cx.GetObject(r, ref pos);
                    break;
                case 25:
                    _backing__Eldelin_Broker_Api_AlbumQueryInfo_toplevelgenres = (DataList<HistogramItem<GenreLite>>)_cx.GetObject(r, ref pos);
                    break;
                case 26:
                    _backing__Eldelin_Broker_Api_AlbumQueryInfo_mediacount = (DataList<HistogramItem<int>>)_cx.GetObject(r, ref pos);
                    break;
                case 27:
                    _backing__Eldelin_Broker_Api_AlbumQueryInfo_trackcount = (DataList<HistogramItem<int>>)_cx.GetObject(r, ref pos);
                    break;
                case 28:
                    _backing__Eldelin_Broker_Api_AlbumQueryInfo_years = (DataList<HistogramItem<int>>)_cx.GetObject(r, ref pos);
                    break;
                case 29:
                    _backing__Eldelin_Broker_Api_AlbumQueryInfo_importdate = (DataList<HistogramItem<Zalsabex.NullDate>>)_cx.GetObject(r, ref pos);
                    break;
                case 30:
                    _backing__Eldelin_Broker_Api_AlbumQueryInfo_playdate = (DataList<HistogramItem<Zalsabex.NullDate>>)_cx.GetObject(r, ref pos);
                    break;
                case 31:
                    _backing__Eldelin_Broker_Api_AlbumQueryInfo_fileformat = (DataList<HistogramItem<Zalsabex.Broker.Api.FileFormat>>)_cx.GetObject(r, ref pos);
                    break;
                case 32:
                    _backing__Eldelin_Broker_Api_AlbumQueryInfo_samplerate = (DataList<HistogramItem<int>>)_cx.GetObject(r, ref pos);
                    break;
                case 33:
                    _backing__Eldelin_Broker_Api_AlbumQueryInfo_lossybitrate = (DataList<HistogramItem<int>>)_cx.GetObject(r, ref pos);
                    break;
                case 34:
                    _backing__Eldelin_Broker_Api_AlbumQueryInfo_bitspersample = (DataList<HistogramItem<int>>)_cx.GetObject(r, ref pos);
                    break;
                case 35:
                    _backing__Eldelin_Broker_Api_AlbumQueryInfo_channellayout = (DataList<HistogramItem<string>>)_cx.GetObject(r, ref pos);
                    break;
                case 36:
                    _backing__Eldelin_Broker_Api_AlbumQueryInfo_composers = (DataList<HistogramItem<PerformerLite>>)_cx.GetObject(r, ref pos);
                    break;
                case 37:
                    _backing__Eldelin_Broker_Api_AlbumQueryInfo_performers = (DataList<HistogramItem<PerformerLite>>)_cx.GetObject(r, ref pos);
                    break;
                case 38:
                    _backing__Eldelin_Broker_Api_AlbumQueryInfo_production = (DataList<HistogramItem<PerformerLite>>)_cx.GetObject(r, ref pos);
                    break;
                case 39:
                    _backing__Eldelin_Broker_Api_AlbumQueryInfo_tags = (DataList<HistogramItem<TagLite>>)_cx.GetObject(r, ref pos);
                    break;
                case 40:
                    _backing__Eldelin_Broker_Api_AlbumQueryInfo_labels = (DataList<HistogramItem<string>>)_cx.GetObject(r, ref pos);
                    break;

                // The filtered total is the only integer property numbered after the histogram
                // lists.
                case 41:
                    _backing__Eldelin_Broker_Api_AlbumQueryInfo_filteredtotalcount = RemotingUtils.ReadInteger(r, ref pos);
                    break;
                // A LocalId with no case here is passed to the mapping's Skip, which advances pos
                // past its value so the following entries still line up. The value itself is
                // dropped, and the field it maps to keeps its reset default.
                default:
                    pm.Skip(r, ref pos);
                    break;
            }
        }

        // Changed is raised only after the whole message is decoded, so handlers see the complete
        // new state. It fires on every non-initial Populate, even when the values equal the
        // previous ones.
        if (!initial)
        {
            // The handler receives this proxy itself as the AlbumQueryInfo argument.
            FireEvent(System_IChanged__Eldelin_Broker_Api_AlbumQueryInfo___ChangedEvent, h => h(this));
        }
    }

    /// <summary>
    /// This proxy handles no event ids from the remote side. Any id that arrives throws
    /// MissingEventException with the id in its message.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        switch(eid)
        {
            default: throw new MissingEventException("unknown event id: " + eid);
        }

    }
    /// <summary>
    /// A single static Event instance is shared by all proxies of this type. It is the value passed
    /// to AddHandler, RemoveHandler and FireEvent to identify the Changed event.
    /// </summary>
    private static Event<Action<AlbumQueryInfo>> System_IChanged__Eldelin_Broker_Api_AlbumQueryInfo___ChangedEvent = new Event<Action<AlbumQueryInfo>>();

    /// <summary>
    /// Subscribing and unsubscribing go through the base class's AddHandler and RemoveHandler. This
    /// is an explicit implementation, so Changed is reachable only through
    /// IChanged&lt;AlbumQueryInfo&gt;.
    /// </summary>
    event Action<AlbumQueryInfo> IChanged<AlbumQueryInfo>.Changed
    {
        add
        {
            AddHandler(System_IChanged__Eldelin_Broker_Api_AlbumQueryInfo___ChangedEvent, value);
        }
        remove
        {
            RemoveHandler(System_IChanged__Eldelin_Broker_Api_AlbumQueryInfo___ChangedEvent, value);
        }
    }

    /// <summary>
    /// Asks the remote object for the composer histogram matching textfilter. The answer arrives
    /// only through cb_result and is separate from the cached Composers list; it is neither written
    /// into that cache nor does it raise Changed.
    /// </summary>
    void AlbumQueryInfo.GetComposers(string textfilter, ResultCallback<IList<HistogramItem<PerformerLite>>> cb_result)
    {
        // Work is handed to Post, which supplies clientcx. The callback later goes through
        // clientcx.Post instead of being invoked directly on the thread that receives the reply.
        Post(clientcx =>
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // The only argument is the filter string, encoded by WriteString into the request
                // buffer.
                RemotingUtils.WriteString(textfilter, ms);
                // CallMethod takes the object id, the method number, the encoded argument bytes
                // and a reply handler. The reply is decoded inside that handler.
                _cx.CallMethod(_oid, 957, ms.ToArray(), res =>
                {
                    if (res.IsSuccess)
                    {
                        int pos = 0;
                        byte[] r = res.Value;
                        // The first integer of a successful reply is read and discarded, only to
                        // advance pos to the item count.
                        RemotingUtils.ReadInteger(r, ref pos);
                        // rcount is the number of list items that follow. With 0 the loop does not
                        // run and an empty list is returned.
                        int rcount = RemotingUtils.ReadInteger(r, ref pos);
                        // The capacity is preset to rcount. For example, with rcount 3 the list
                        // holds exactly three items after three GetObject calls, each of which
                        // advances pos past one encoded item.
                        IList<HistogramItem<PerformerLite>> ret = new List<HistogramItem<PerformerLite>>(rcount);
                        for (int i = 0; i < rcount; i++)
                        { 
                            HistogramItem<PerformerLite> self = (HistogramItem<PerformerLite>)_cx.GetObject(r, ref pos);
                            ret.Add(self);
                        }
                        // A null cb_result means the reply is still decoded, but nothing is
                        // delivered.
                        if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<HistogramItem<PerformerLite>>>(ret)));
                    }
                    else
                    {
                        // On failure, the Result is built from the failed response itself, so the
                        // caller receives its error and no list.
                        if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<HistogramItem<PerformerLite>>>(res)));
                    }
                });
            }
        });
    }
    /// <summary>
    /// Identical in structure to GetComposers, with its own method number. It returns performer
    /// histogram items, independently of the cached Performers list.
    /// </summary>
    void AlbumQueryInfo.GetPerformers(string textfilter, ResultCallback<IList<HistogramItem<PerformerLite>>> cb_result)
    {
        Post(clientcx =>
        {
            using (MemoryStream ms = new MemoryStream())
            {
                RemotingUtils.WriteString(textfilter, ms);
                _cx.CallMethod(_oid, 958, ms.ToArray(), res =>
                {
                    if (res.IsSuccess)
                    {
                        int pos = 0;
                        byte[] r = res.Value;
                        RemotingUtils.ReadInteger(r, ref pos);
                        int rcount = RemotingUtils.ReadInteger(r, ref pos);
                        IList<HistogramItem<PerformerLite>> ret = new List<HistogramItem<PerformerLite>>(rcount);
                        for (int i = 0; i < rcount; i++)
                        { 
                            HistogramItem<PerformerLite> self = (HistogramItem<PerformerLite>)_cx.GetObject(r, ref pos);
                            ret.Add(self);
                        }
                        if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<HistogramItem<PerformerLite>>>(ret)));
                    }
                    else
                    {
                        if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<HistogramItem<PerformerLite>>>(res)));
                    }
                });
            }
        });
    }
    /// <summary>
    /// Same request and reply handling as GetComposers, using a separate method number for the
    /// production histogram.
    /// </summary>
    void AlbumQueryInfo.GetProduction(string textfilter, ResultCallback<IList<HistogramItem<PerformerLite>>> cb_result)
    {
        Post(clientcx =>
        {
            using (MemoryStream ms = new MemoryStream())
            {
                RemotingUtils.WriteString(textfilter, ms);
                _cx.CallMethod(_oid, 959, ms.ToArray(), res =>
                {
                    if (res.IsSuccess)
                    {
                        int pos = 0;
                        byte[] r = res.Value;
                        RemotingUtils.ReadInteger(r, ref pos);
                        int rcount = RemotingUtils.ReadInteger(r, ref pos);
                        IList<HistogramItem<PerformerLite>> ret = new List<HistogramItem<PerformerLite>>(rcount);
                        for (int i = 0; i < rcount; i++)
                        { 
                            HistogramItem<PerformerLite> self = (HistogramItem<PerformerLite>)_cx.GetObject(r, ref pos);
                            ret.Add(self);
                        }
                        if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<HistogramItem<PerformerLite>>>(ret)));
                    }
                    else
                    {
                        if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<HistogramItem<PerformerLite>>>(res)));
                    }
                });
            }
        });
    }
    /// <summary>
    /// Same flow as the other filtered lookups, but each decoded item is cast to
    /// HistogramItem&lt;TagLite&gt;.
    /// </summary>
    void AlbumQueryInfo.GetTags(string textfilter, ResultCallback<IList<HistogramItem<TagLite>>> cb_result)
    {
        Post(clientcx =>
        {
            using (MemoryStream ms = new MemoryStream())
            {
                RemotingUtils.WriteString(textfilter, ms);
                _cx.CallMethod(_oid, 960, ms.ToArray(), res =>
                {
                    if (res.IsSuccess)
                    {
                        int pos = 0;
                        byte[] r = res.Value;
                        RemotingUtils.ReadInteger(r, ref pos);
                        int rcount = RemotingUtils.ReadInteger(r, ref pos);
                        IList<HistogramItem<TagLite>> ret = new List<HistogramItem<TagLite>>(rcount);
                        for (int i = 0; i < rcount; i++)
                        { 
                            HistogramItem<TagLite> self = (HistogramItem<TagLite>)_cx.GetObject(r, ref pos);
                            ret.Add(self);
                        }
                        if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<HistogramItem<TagLite>>>(ret)));
                    }
                    else
                    {
                        if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<HistogramItem<TagLite>>>(res)));
                    }
                });
            }
        });
    }
    /// <summary>
    /// Same flow as the other filtered lookups, with string-valued histogram items.
    /// </summary>
    void AlbumQueryInfo.GetLabels(string textfilter, ResultCallback<IList<HistogramItem<string>>> cb_result)
    {
        Post(clientcx =>
        {
            using (MemoryStream ms = new MemoryStream())
            {
                RemotingUtils.WriteString(textfilter, ms);
                _cx.CallMethod(_oid, 961, ms.ToArray(), res =>
                {
                    if (res.IsSuccess)
                    {
                        int pos = 0;
                        byte[] r = res.Value;
                        RemotingUtils.ReadInteger(r, ref pos);
                        int rcount = RemotingUtils.ReadInteger(r, ref pos);
                        IList<HistogramItem<string>> ret = new List<HistogramItem<string>>(rcount);
                        for (int i = 0; i < rcount; i++)
                        { 
                            HistogramItem<string> self = (HistogramItem<string>)_cx.GetObject(r, ref pos);
                            ret.Add(self);
                        }
                        if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<HistogramItem<string>>>(ret)));
                    }
                    else
                    {
                        if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<HistogramItem<string>>>(res)));
                    }
                });
            }
        });
    }
    /// <summary>
    /// Same flow as the other filtered lookups, returning genre histogram items. It is separate
    /// from both cached genre lists, AllGenres and ToplevelGenres.
    /// </summary>
    void AlbumQueryInfo.GetGenres(string textfilter, ResultCallback<IList<HistogramItem<GenreLite>>> cb_result)
    {
        Post(clientcx =>
        {
            using (MemoryStream ms = new MemoryStream())
            {
                RemotingUtils.WriteString(textfilter, ms);
                _cx.CallMethod(_oid, 962, ms.ToArray(), res =>
                {
                    if (res.IsSuccess)
                    {
                        int pos = 0;
                        byte[] r = res.Value;
                        RemotingUtils.ReadInteger(r, ref pos);
                        int rcount = RemotingUtils.ReadInteger(r, ref pos);
                        IList<HistogramItem<GenreLite>> ret = new List<HistogramItem<GenreLite>>(rcount);
                        for (int i = 0; i < rcount; i++)
                        { 
                            HistogramItem<GenreLite> self = (HistogramItem<GenreLite>)_cx.GetObject(r, ref pos);
                            ret.Add(self);
                        }
                        if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<HistogramItem<GenreLite>>>(ret)));
                    }
                    else
                    {
                        if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<HistogramItem<GenreLite>>>(res)));
                    }
                });
            }
        });
    }

    /// <summary>
    /// Disposing only posts a remote call. It does not clear the cached fields or event handlers,
    /// so getters still return the last populated values afterwards.
    /// </summary>
    void IDisposable.Dispose()
    {
        Post(clientcx =>
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // The stream is empty because this call takes no arguments. No reply handler is
                // passed, so the caller gets no result or error from it.
                _cx.CallMethod(_oid, 963, ms.ToArray());
            }
        });
    }

    /// <summary>
    /// Each getter returns its backing field through the base class's Read, passing a lambda that
    /// receives an instance of this type. None of them contacts the remote side. A count reads 0 if
    /// no Populate has supplied it or if the last update omitted it.
    /// </summary>
    int AlbumQueryInfo.IsPickCount
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_AlbumQueryInfo_ispickcount); }
    }
    int AlbumQueryInfo.NotIsPickCount
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_AlbumQueryInfo_notispickcount); }
    }
    int AlbumQueryInfo.IsLiveCount
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_AlbumQueryInfo_islivecount); }
    }
    int AlbumQueryInfo.NotIsLiveCount
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_AlbumQueryInfo_notislivecount); }
    }
    int AlbumQueryInfo.IsCompilationCount
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_AlbumQueryInfo_iscompilationcount); }
    }
    int AlbumQueryInfo.NotIsCompilationCount
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_AlbumQueryInfo_notiscompilationcount); }
    }
    int AlbumQueryInfo.IsBootlegCount
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_AlbumQueryInfo_isbootlegcount); }
    }
    int AlbumQueryInfo.NotIsBootlegCount
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_AlbumQueryInfo_notisbootlegcount); }
    }
    int AlbumQueryInfo.IsMQACount
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_AlbumQueryInfo_ismqacount); }
    }
    int AlbumQueryInfo.NotIsMQACount
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_AlbumQueryInfo_notismqacount); }
    }
    int AlbumQueryInfo.HasBackCoverCount
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_AlbumQueryInfo_hasbackcovercount); }
    }
    int AlbumQueryInfo.NotHasBackCoverCount
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_AlbumQueryInfo_nothasbackcovercount); }
    }
    int AlbumQueryInfo.HasAdditionalImagesCount
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_AlbumQueryInfo_hasadditionalimagescount); }
    }
    int AlbumQueryInfo.NotHasAdditionalImagesCount
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_AlbumQueryInfo_nothasadditionalimagescount); }
    }
    int AlbumQueryInfo.HasLinerNotesCount
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_AlbumQueryInfo_haslinernotescount); }
    }
    int AlbumQueryInfo.NotHasLinerNotesCount
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_AlbumQueryInfo_nothaslinernotescount); }
    }
    int AlbumQueryInfo.HasPdfCount
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_AlbumQueryInfo_haspdfcount); }
    }
    int AlbumQueryInfo.NotHasPdfCount
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_AlbumQueryInfo_nothaspdfcount); }
    }
    /// <summary>
    /// The list getters return the cached DataList reference as it is. Null means no Populate has
    /// carried that property, or the last update left it out after Reset.
    /// </summary>
    DataList<HistogramItem<double>> AlbumQueryInfo.LoudnessRange
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_AlbumQueryInfo_loudnessrange); }
    }
    DataList<HistogramItem<int>> AlbumQueryInfo.Ratings
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_AlbumQueryInfo_ratings); }
    }
    DataList<HistogramItem<Zalsabex.Broker.Api.AlbumType>> AlbumQueryInfo.Types
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_AlbumQueryInfo_types); }
    }
    DataList<HistogramItem<Zalsabex.Broker.Api.Location>> AlbumQueryInfo.Locations
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_AlbumQueryInfo_locations); }
    }
    DataList<HistogramItem<Zalsabex.Broker.Api.ImageSize>> AlbumQueryInfo.MainImageSizes
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_AlbumQueryInfo_mainimagesizes); }
    }
    DataList<HistogramItem<GenreLite>> AlbumQueryInfo.AllGenres
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_AlbumQueryInfo_allgenres); }
    }
    DataList<HistogramItem<GenreLite>> AlbumQueryInfo.ToplevelGenres
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_AlbumQueryInfo_toplevelgenres); }
    }
    DataList<HistogramItem<int>> AlbumQueryInfo.MediaCount
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_AlbumQueryInfo_mediacount); }
    }
    DataList<HistogramItem<int>> AlbumQueryInfo.TrackCount
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_AlbumQueryInfo_trackcount); }
    }
    DataList<HistogramItem<int>> AlbumQueryInfo.Years
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_AlbumQueryInfo_years); }
    }
    DataList<HistogramItem<Zalsabex.NullDate>> AlbumQueryInfo.ImportDate
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_AlbumQueryInfo_importdate); }
    }
    DataList<HistogramItem<Zalsabex.NullDate>> AlbumQueryInfo.PlayDate
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_AlbumQueryInfo_playdate); }
    }
    DataList<HistogramItem<Zalsabex.Broker.Api.FileFormat>> AlbumQueryInfo.FileFormat
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_AlbumQueryInfo_fileformat); }
    }
    DataList<HistogramItem<int>> AlbumQueryInfo.SampleRate
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_AlbumQueryInfo_samplerate); }
    }
    DataList<HistogramItem<int>> AlbumQueryInfo.LossyBitRate
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_AlbumQueryInfo_lossybitrate); }
    }
    DataList<HistogramItem<int>> AlbumQueryInfo.BitsPerSample
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_AlbumQueryInfo_bitspersample); }
    }
    DataList<HistogramItem<string>> AlbumQueryInfo.ChannelLayout
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_AlbumQueryInfo_channellayout); }
    }
    DataList<HistogramItem<PerformerLite>> AlbumQueryInfo.Composers
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_AlbumQueryInfo_composers); }
    }
    DataList<HistogramItem<PerformerLite>> AlbumQueryInfo.Performers
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_AlbumQueryInfo_performers); }
    }
    DataList<HistogramItem<PerformerLite>> AlbumQueryInfo.Production
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_AlbumQueryInfo_production); }
    }
    DataList<HistogramItem<TagLite>> AlbumQueryInfo.Tags
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_AlbumQueryInfo_tags); }
    }
    DataList<HistogramItem<string>> AlbumQueryInfo.Labels
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_AlbumQueryInfo_labels); }
    }

    /// <summary>
    /// Set only by LocalId 41 in Populate. Like the other counts, it is 0 until supplied and after
    /// any update that omits it.
    /// </summary>
    int AlbumQueryInfo.FilteredTotalCount
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_AlbumQueryInfo_filteredtotalcount); }
    }
}
