using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker;
using Eldelin.Concurrency;
using System.IO;

/// <summary>
/// $namespace: Eldelin.Broker.Api
/// $class: VirtualWorkLiteQuery
/// $remote: VirtualWorkLiteQuery
/// $type: Client
/// </summary>
public class Eldelin_Broker_Api_VirtualWorkLiteQuery_Proxy : SharedObject<Eldelin_Broker_Api_VirtualWorkLiteQuery_Proxy, RemotingThread>, IReferenceTypeProxy, VirtualWorkLiteQuery
{
    /// <summary>
    /// this context
    /// </summary>
    readonly IRemotingContext _cx;

    /// <summary>
    /// this object's id
    /// </summary>
    readonly long _oid;

    /// <summary>
    /// this constructor is along the lines of a factory method
    /// </summary>
    /// <param name="cx">this object's remoting context</param>
    /// <param name="oid">this object's id</param>
    internal Eldelin_Broker_Api_VirtualWorkLiteQuery_Proxy(IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    /// <summary>
    /// Copy!
    /// </summary>
    /// <returns>copy</returns>
    protected override Eldelin_Broker_Api_VirtualWorkLiteQuery_Proxy Copy()
    {
        // A shallow copy is enough because every field is either readonly or replaced wholesale by
        // Populate, so the copy shares the context and id with the original.
        Eldelin_Broker_Api_VirtualWorkLiteQuery_Proxy copy = (Eldelin_Broker_Api_VirtualWorkLiteQuery_Proxy)(MemberwiseClone());

        return copy;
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
    /// Backing store for ${ifc} ${prop}. You should not need to access this field; it is an implementation detail.
    /// </summary>
    bool _backing__Eldelin_Broker_Api_VirtualWorkLiteQuery_selectioncontainslibraryitems;

    /// <summary>
    /// Backing store for ${ifc} ${prop}. You should not need to access this field; it is an implementation detail.
    /// </summary>
    bool _backing__Eldelin_Broker_Api_VirtualWorkLiteQuery_selectionsupportsexport;

    /// <summary>
    /// Backing store for ${ifc} ${prop}. You should not need to access this field; it is an implementation detail.
    /// </summary>
    int _backing__Eldelin_Broker_Api_VirtualWorkLiteQuery_selectioneditablecount;

    /// <summary>
    /// Backing store for ${ifc} ${prop}. You should not need to access this field; it is an implementation detail.
    /// </summary>
    int _backing__Eldelin_Broker_Api_VirtualWorkLiteQuery_selectionexportablecount;

    /// <summary>
    /// Backing store for ${ifc} ${prop}. You should not need to access this field; it is an implementation detail.
    /// </summary>
    int _backing__Eldelin_Broker_Api_VirtualWorkLiteQuery_selectionisfavoritecount;

    /// <summary>
    /// Backing store for ${ifc} ${prop}. You should not need to access this field; it is an implementation detail.
    /// </summary>
    int _backing__Eldelin_Broker_Api_VirtualWorkLiteQuery_selectionisbannedcount;

    /// <summary>
    /// Backing store for ${ifc} ${prop}. You should not need to access this field; it is an implementation detail.
    /// </summary>
    DataList<HistogramItem<TagLite>> _backing__Eldelin_Broker_Api_VirtualWorkLiteQuery_selectiontags;

    /// <summary>
    /// Backing store for ${ifc} ${prop}. You should not need to access this field; it is an implementation detail.
    /// </summary>
    int _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___count;

    /// <summary>
    /// Backing store for ${ifc} ${prop}. You should not need to access this field; it is an implementation detail.
    /// </summary>
    int _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___selectedcount;

    /// <summary>
    /// Backing store for ${ifc} ${prop}. You should not need to access this field; it is an implementation detail.
    /// </summary>
    DataList<VirtualQuerySection> _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___sections;

    #region Boilerplate Members
    /// <summary>
    /// Reset all property backing stores. This is done whenever we're about to overwrite the cached state, either directly
    /// when construction our initial state or indirectly when populating from a remote copy of the object.
    /// </summary>
    internal void Reset()
    {
        _backing__Eldelin_Broker_Api_VirtualWorkLiteQuery_selectioncontainslibraryitems = default(bool);
        _backing__Eldelin_Broker_Api_VirtualWorkLiteQuery_selectionsupportsexport = default(bool);
        _backing__Eldelin_Broker_Api_VirtualWorkLiteQuery_selectioneditablecount = default(int);
        _backing__Eldelin_Broker_Api_VirtualWorkLiteQuery_selectionexportablecount = default(int);
        _backing__Eldelin_Broker_Api_VirtualWorkLiteQuery_selectionisfavoritecount = default(int);
        _backing__Eldelin_Broker_Api_VirtualWorkLiteQuery_selectionisbannedcount = default(int);
        _backing__Eldelin_Broker_Api_VirtualWorkLiteQuery_selectiontags = default(DataList<HistogramItem<TagLite>>);
        _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___count = default(int);
        _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___selectedcount = default(int);
        _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___sections = default(DataList<VirtualQuerySection>);
    }

    /// <summary>
    /// Populate local property caches from a buffer containing property mappings (props) and data (r). Most of the time
    /// this is called by constructors. When that is the case, set initial to true so that we avoid invoking inappropriate
    /// member changed and event handlers prior to bidirectional interface binding being established.
    /// </summary>
    /// <param name="props">mapping from remote property id to the object that knows how to read its value from a buffer</param>
    /// <param name="initial">is this the first setting of the property mapping or an update?</param>
    /// <param name="r">buffer containing the remote object's state</param>
    /// <param name="pos">starting position within that buffer [from which to read the state.
    ///  this should usually be zero]</param>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        // On an update the barrier is taken and every field is cleared before reading, so any
        // property absent from this buffer ends up at its default rather than keeping its old
        // value. The initial fill skips both because the fields already hold defaults.
        if (!initial)
        {
            WriteBarrier(false);

            Reset();
        }

        // The loop reads a property id before each value and stops at id 0, so 0 is the terminator
        // and never a real property. Each id indexes props directly, so an id past the end of
        // props throws rather than being skipped.
        for (int k; (k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0; )
        {
            PropertyMapping p = props[k];

            // Dispatch is on the local id from the mapping, not the id on the wire, so the server
            // may number its properties differently as long as props maps them. Every case must
            // consume exactly the bytes of its value or every following property is read from the
            // wrong offset.
            switch (p.LocalId)
            {
            case 1:
                _backing__Eldelin_Broker_Api_VirtualWorkLiteQuery_selectioncontainslibraryitems = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 2:
                _backing__Eldelin_Broker_Api_VirtualWorkLiteQuery_selectionsupportsexport = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 3:
                _backing__Eldelin_Broker_Api_VirtualWorkLiteQuery_selectioneditablecount = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 4:
                _backing__Eldelin_Broker_Api_VirtualWorkLiteQuery_selectionexportablecount = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 5:
                _backing__Eldelin_Broker_Api_VirtualWorkLiteQuery_selectionisfavoritecount = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 6:
                _backing__Eldelin_Broker_Api_VirtualWorkLiteQuery_selectionisbannedcount = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 7:
                _backing__Eldelin_Broker_Api_VirtualWorkLiteQuery_selectiontags = (DataList<HistogramItem<TagLite>>)_cx.GetObject(r, ref pos);
                break;
            case 8:
                _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___count = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 9:
                _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___selectedcount = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 10:
                _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___sections = (DataList<VirtualQuerySection>)_cx.GetObject(r, ref pos);
                break;
            default:
                // Properties this client has no field for are stepped over by the mapping itself,
                // which keeps pos aligned with what comes after them.
                p.Skip(r, ref pos);
                break;
            }
        }

        // Changed is raised only for updates, after all fields are written, so handlers see the
        // complete new state. The initial fill stays silent because it runs before handlers are
        // bound.
        if (!initial)
        {
            FireEvent<Action<VirtualQuery<WorkLite, WorkBase>>>(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___ChangedEvent, h => h.Invoke(this));
        }
    }

    /// <summary>
    /// Notify of events that occur remotely on server objects
    /// </summary>
    /// <param name="eid">event id</param>
    /// <param name="r">buffer containing event data</param>
    /// <param name="pos">starting position within that buffer [from which to read the state.
    ///  this should usually be zero]</param>
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        switch (eid)
        {
        // The page event hands handlers the page index and the element list decoded here; handlers
        // run through FireEvent rather than on the reading thread directly.
        case 177:
            {
                int arg_arg2;
                IList<VirtualQueryElement<WorkLite>> arg_arg3;

                arg_arg2 = RemotingUtils.ReadInteger(r, ref pos);
                // This integer is read and discarded; it must still be consumed so the element
                // count and elements after it are read from the right position.
                RemotingUtils.ReadInteger(r, ref pos);
                // The list is sized from the count on the wire, so a count of 0 yields an empty
                // page list and the event still fires.
                int arg_arg3_len = RemotingUtils.ReadInteger(r, ref pos);
                arg_arg3 = new List<VirtualQueryElement<WorkLite>>(arg_arg3_len);
                for (int k = 0; k < arg_arg3_len; ++k)
                {
                    VirtualQueryElement<WorkLite> v = (VirtualQueryElement<WorkLite>)_cx.GetObject(r, ref pos);

                    arg_arg3.Add(v);
                }

                FireEvent<Action<VirtualQuery<WorkLite, WorkBase>, int, IList<VirtualQueryElement<WorkLite>>>>(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___PageEvent, h2 => h2.Invoke(this, arg_arg2, arg_arg3));
            }
            break;
        case 179:
            FireEvent<Action<VirtualQuery<WorkLite, WorkBase>>>(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___DataChangedEvent, h => h.Invoke(this));
            break;
        default:
            // An unrecognised event id is not skipped, because its payload length is unknown and
            // the rest of the buffer could not be read safely.
            throw new MissingEventException("unknown event id: " + eid);
        }
    }
    #endregion // Boilerplate Members
    #region Event Members

    /// <summary>
    /// Event dispatch queue
    /// </summary>
    static Event<Action<VirtualQuery<WorkLite, WorkBase>, int, IList<VirtualQueryElement<WorkLite>>>>
        Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___PageEvent
        = new Event<Action<VirtualQuery<WorkLite, WorkBase>, int, IList<VirtualQueryElement<WorkLite>>>>();

    /// <summary>
    /// Notified when a remote page is retrieved from this query's source. The client is responsible for calling Get with the supplied index to retrieve the
    /// new remote data.
    /// </summary>
    event Action<VirtualQuery<WorkLite, WorkBase>, int, IList<VirtualQueryElement<WorkLite>>>
        VirtualQuery<WorkLite, WorkBase>.Page
    {
        add { AddHandler<Action<VirtualQuery<WorkLite, WorkBase>, int, IList<VirtualQueryElement<WorkLite>>>>(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___PageEvent, value); }
        remove { RemoveHandler<Action<VirtualQuery<WorkLite, WorkBase>, int, IList<VirtualQueryElement<WorkLite>>>>(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___PageEvent, value); }
    }
    /// <summary>
    /// Event dispatch queue
    /// </summary>
    static Event<Action<VirtualQuery<WorkLite, WorkBase>>>
        Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___ChangedEvent
        = new Event<Action<VirtualQuery<WorkLite, WorkBase>>>();

    /// <summary>
    /// Notified when the query's remote state has changed. Rebuild the local cache of all pages then take a new reference
    /// to all currently used page indices. [Any new data should arrive to be filtered in the Page event.] Release any
    /// pages the client is not using.
    /// </summary>
    event Action<VirtualQuery<WorkLite, WorkBase>>
        VirtualQuery<WorkLite, WorkBase>.Changed
    {
        add { AddHandler<Action<VirtualQuery<WorkLite, WorkBase>>>(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___ChangedEvent, value); }
        remove { RemoveHandler<Action<VirtualQuery<WorkLite, WorkBase>>>(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___ChangedEvent, value); }
    }

    /// <summary>
    /// Event dispatch queue
    /// </summary>
    static Event<Action<VirtualQuery<WorkLite, WorkBase>>>
        Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___DataChangedEvent
        = new Event<Action<VirtualQuery<WorkLite, WorkBase>>>();

    /// <summary>
    /// Notified when a data property of the query changes. This is a notification to avoid having to propagate events to other interfaces when
    /// the interface itself has not changed. If you care about data properties
    /// you have to be prepared to handle them changing without the interface notifying that it has changed.
    /// </summary>
    event Action<VirtualQuery<WorkLite, WorkBase>>
        VirtualQuery<WorkLite, WorkBase>.DataChanged
    {
        add { AddHandler<Action<VirtualQuery<WorkLite, WorkBase>>>(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___DataChangedEvent, value); }
        remove { RemoveHandler<Action<VirtualQuery<WorkLite, WorkBase>>>(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___DataChangedEvent, value); }
    }
    #endregion // Event Members
    #region Method Members
    /// <summary>
    /// Call RetainPage
    /// </summary>
    /// <param name="pagen">Index into the page list of the current query. [0..#pages - 1]</param>
    /// <param name="cb_result"></param>
    void VirtualQuery<WorkLite, WorkBase>.RetainPage(int pagen, ResultCallback cb_result)
    {
        // All work is posted to the object's own thread, and every callback is posted back to the
        // caller's context, so callbacks never run on the thread that received the reply.
        Post(clientcx => 
        {
            using (MemoryStream memory_stream = new MemoryStream())
            {
                RemotingUtils.WriteInteger(pagen, memory_stream);

                // The callback is only invoked if supplied; the server call is made either way, so
                // passing null is fire-and-forget.
                _cx.CallMethod(_oid, 929, memory_stream.ToArray(), result =>
                {
                    if (cb_result != null)
                        clientcx.Post(() => cb_result(new Result(result)));
                });
            }
        });
    }

    /// <summary>
    /// Call ReleasePage
    /// </summary>
    /// <param name="pagen">Index into the page list of the current query. [0..#pages - 1]</param>
    /// <param name="cb_result"></param>
    void VirtualQuery<WorkLite, WorkBase>.ReleasePage(int pagen, ResultCallback cb_result)
    {
        Post(clientcx => 
        {
            using (MemoryStream memory_stream = new MemoryStream())
            {
                RemotingUtils.WriteInteger(pagen, memory_stream);

                _cx.CallMethod(_oid, 930, memory_stream.ToArray(), result =>
                {
                    if (cb_result != null)
                        clientcx.Post(() => cb_result(new Result(result)));
                });
            }
        });
    }

    /// <summary>
    /// Call GetSelected
    /// </summary>
    /// <param name="cb_result"></param>
    void VirtualQuery<WorkLite, WorkBase>.GetSelected(ResultCallback<IList<WorkBase>> cb_result)
    {
        Post(clientcx => 
        {
            using (MemoryStream memory_stream = new MemoryStream())
            {
                _cx.CallMethod(_oid, 931, memory_stream.ToArray(), result =>
                {
                    // On failure the error result is passed on unchanged, so callers receive
                    // either the decoded list or the server failure, never both.
                    if (result.IsSuccess)
                    {
                        int pos = 0;
                        byte[] r = result.Value;
                        // The leading integer of the reply is read and discarded before the
                        // element count, mirroring the length prefix the client writes in front of
                        // its own lists.
                        RemotingUtils.ReadInteger(r, ref pos);
                        int ret_len = RemotingUtils.ReadInteger(r, ref pos);
                        IList<WorkBase> ret = new List<WorkBase>(ret_len);
                        for (int k = 0; k < ret_len; ++k)
                        {
                            WorkBase v = (WorkBase)_cx.GetObject(r, ref pos);

                            ret.Add(v);
                        }

                        // The callback is optional; with a null callback the reply is still
                        // decoded but nothing is posted back.
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result<IList<WorkBase>>(ret)));
                    }
                    else
                    {
                        if (cb_result != null)
                            clientcx.Post(() => cb_result(new Result<IList<WorkBase>>(result)));
                    }
                });
            }
        });
    }

    /// <summary>
    /// Call SelectAll
    /// </summary>
    /// <param name="cb_result"></param>
    void VirtualQuery<WorkLite, WorkBase>.SelectAll(ResultCallback cb_result)
    {
        Post(clientcx => 
        {
            using (MemoryStream memory_stream = new MemoryStream())
            {
                _cx.CallMethod(_oid, 932, memory_stream.ToArray(), result =>
                {
                    if (cb_result != null)
                        clientcx.Post(() => cb_result(new Result(result)));
                });
            }
        });
    }

    /// <summary>
    /// Call SelectNone
    /// </summary>
    /// <param name="cb_result"></param>
    void VirtualQuery<WorkLite, WorkBase>.SelectNone(ResultCallback cb_result)
    {
        Post(clientcx => 
        {
            using (MemoryStream memory_stream = new MemoryStream())
            {
                _cx.CallMethod(_oid, 933, memory_stream.ToArray(), result =>
                {
                    if (cb_result != null)
                        clientcx.Post(() => cb_result(new Result(result)));
                });
            }
        });
    }

    /// <summary>
    /// Call Select
    /// </summary>
    /// <param name="elements"></param>
    /// <param name="cb_result"></param>
    void VirtualQuery<WorkLite, WorkBase>.Select(IEnumerable<VirtualQueryElement<WorkLite>> elements, ResultCallback cb_result)
    {
        Post(clientcx => 
        {
            using (MemoryStream memory_stream = new MemoryStream())
            {
                // The list is wrapped in a length prefix that EndLengthPrefix fills in once the
                // elements are written, so the server can skip the whole block without decoding
                // each element.
                int memory_pos = RemotingUtils.BeginLengthPrefix(memory_stream);
                // elements is enumerated twice, once by Count and once by the loop, both inside
                // the posted work; a sequence that yields different items on a second pass would
                // send a count that does not match its elements.
                RemotingUtils.WriteInteger(elements.Count(), memory_stream);
                foreach (VirtualQueryElement<WorkLite> v in elements)
                {
                    // Elements are written by the context rather than by value, so each must be an
                    // object the context knows how to encode.
                    _cx.PutObject(v, memory_stream, false);
                }

                RemotingUtils.EndLengthPrefix(memory_stream, memory_pos);

                _cx.CallMethod(_oid, 934, memory_stream.ToArray(), result =>
                {
                    if (cb_result != null)
                        clientcx.Post(() => cb_result(new Result(result)));
                });
            }
        });
    }

    /// <summary>
    /// Call Deselect
    /// </summary>
    /// <param name="elements"></param>
    /// <param name="cb_result"></param>
    void VirtualQuery<WorkLite, WorkBase>.Deselect(IEnumerable<VirtualQueryElement<WorkLite>> elements, ResultCallback cb_result)
    {
        Post(clientcx => 
        {
            using (MemoryStream memory_stream = new MemoryStream())
            {
                int memory_pos = RemotingUtils.BeginLengthPrefix(memory_stream);
                RemotingUtils.WriteInteger(elements.Count(), memory_stream);
                foreach (VirtualQueryElement<WorkLite> v in elements)
                {
                    _cx.PutObject(v, memory_stream, false);
                }

                RemotingUtils.EndLengthPrefix(memory_stream, memory_pos);

                _cx.CallMethod(_oid, 935, memory_stream.ToArray(), result =>
                {
                    if (cb_result != null)
                        clientcx.Post(() => cb_result(new Result(result)));
                });
            }
        });
    }

    /// <summary>
    /// Call NumericIndexOf
    /// </summary>
    /// <param name="value"></param>
    /// <param name="index"></param>
    void VirtualQuery<WorkLite, WorkBase>.NumericIndexOf(int value, ResultCallback<int> index)
    {
        Post(clientcx => 
        {
            using (MemoryStream memory_stream = new MemoryStream())
            {
                RemotingUtils.WriteInteger(value, memory_stream);

                _cx.CallMethod(_oid, 936, memory_stream.ToArray(), result =>
                {
                    if (result.IsSuccess)
                    {
                        int pos = 0;
                        byte[] r = result.Value;
                        int ret = RemotingUtils.ReadInteger(r, ref pos);

                        if (index != null)
                            clientcx.Post(() => index(new Result<int>(ret)));
                    }
                    else
                    {
                        if (index != null)
                            clientcx.Post(() => index(new Result<int>(result)));
                    }
                });
            }
        });
    }

    /// <summary>
    /// Call AlphaIndexOf
    /// </summary>
    /// <param name="value"></param>
    /// <param name="mode"></param>
    /// <param name="index"></param>
    void VirtualQuery<WorkLite, WorkBase>.AlphaIndexOf(string value, AlphaIndexOfMode mode, ResultCallback<int> index)
    {
        Post(clientcx => 
        {
            using (MemoryStream memory_stream = new MemoryStream())
            {
                // The string is written before the mode, and the server reads them in that order.
                RemotingUtils.WriteString(value, memory_stream);
                // The mode travels as its integer value, so renumbering the enum members changes
                // what the server receives.
                RemotingUtils.WriteInteger((int)mode, memory_stream);

                _cx.CallMethod(_oid, 937, memory_stream.ToArray(), result =>
                {
                    if (result.IsSuccess)
                    {
                        int pos = 0;
                        byte[] r = result.Value;
                        int ret = RemotingUtils.ReadInteger(r, ref pos);

                        if (index != null)
                            clientcx.Post(() => index(new Result<int>(ret)));
                    }
                    else
                    {
                        if (index != null)
                            clientcx.Post(() => index(new Result<int>(result)));
                    }
                });
            }
        });
    }

    /// <summary>
    /// Call AlphaNavNextChars
    /// </summary>
    /// <param name="prefix"></param>
    /// <param name="chars"></param>
    void VirtualQuery<WorkLite, WorkBase>.AlphaNavNextChars(IList<IList<char>> prefix, ResultCallback<IList<HistogramItem<char>>> chars)
    {
        Post(clientcx => 
        {
            using (MemoryStream memory_stream = new MemoryStream())
            {
                // The outer list and each inner list get their own length prefix, nested in the
                // same order they are opened. Example: two prefixes of 1 and 2 chars write count
                // 2, then a prefixed count 1 with one char, then a prefixed count 2 with two
                // chars.
                int memory_pos = RemotingUtils.BeginLengthPrefix(memory_stream);
                RemotingUtils.WriteInteger(prefix.Count, memory_stream);
                foreach (IList<char> v in prefix)
                {
                    // Each inner prefix must be closed before the next one opens, or the lengths
                    // recorded for the outer and inner blocks overlap.
                    int memory_pos_v = RemotingUtils.BeginLengthPrefix(memory_stream);
                    RemotingUtils.WriteInteger(v.Count, memory_stream);
                    foreach (char v2 in v)
                    {
                        RemotingUtils.WriteChar(v2, memory_stream);
                    }

                    RemotingUtils.EndLengthPrefix(memory_stream, memory_pos_v);
                }

                RemotingUtils.EndLengthPrefix(memory_stream, memory_pos);

                _cx.CallMethod(_oid, 938, memory_stream.ToArray(), result =>
                {
                    if (result.IsSuccess)
                    {
                        int pos = 0;
                        byte[] r = result.Value;
                        RemotingUtils.ReadInteger(r, ref pos);
                        int ret_len = RemotingUtils.ReadInteger(r, ref pos);
                        IList<HistogramItem<char>> ret = new List<HistogramItem<char>>(ret_len);
                        for (int k = 0; k < ret_len; ++k)
                        {
                            HistogramItem<char> v = (HistogramItem<char>)_cx.GetObject(r, ref pos);

                            ret.Add(v);
                        }

                        if (chars != null)
                            clientcx.Post(() => chars(new Result<IList<HistogramItem<char>>>(ret)));
                    }
                    else
                    {
                        if (chars != null)
                            clientcx.Post(() => chars(new Result<IList<HistogramItem<char>>>(result)));
                    }
                });
            }
        });
    }

    /// <summary>
    /// Call AlphaNavIndexOf
    /// </summary>
    /// <param name="prefix"></param>
    /// <param name="index"></param>
    void VirtualQuery<WorkLite, WorkBase>.AlphaNavIndexOf(IList<IList<char>> prefix, ResultCallback<int> index)
    {
        Post(clientcx => 
        {
            using (MemoryStream memory_stream = new MemoryStream())
            {
                int memory_pos = RemotingUtils.BeginLengthPrefix(memory_stream);
                RemotingUtils.WriteInteger(prefix.Count, memory_stream);
                foreach (IList<char> v in prefix)
                {
                    int memory_pos_v = RemotingUtils.BeginLengthPrefix(memory_stream);
                    RemotingUtils.WriteInteger(v.Count, memory_stream);
                    foreach (char v2 in v)
                    {
                        RemotingUtils.WriteChar(v2, memory_stream);
                    }

                    RemotingUtils.EndLengthPrefix(memory_stream, memory_pos_v);
                }

                RemotingUtils.EndLengthPrefix(memory_stream, memory_pos);

                _cx.CallMethod(_oid, 939, memory_stream.ToArray(), result =>
                {
                    if (result.IsSuccess)
                    {
                        int pos = 0;
                        byte[] r = result.Value;
                        int ret = RemotingUtils.ReadInteger(r, ref pos);

                        if (index != null)
                            clientcx.Post(() => index(new Result<int>(ret)));
                    }
                    else
                    {
                        if (index != null)
                            clientcx.Post(() => index(new Result<int>(result)));
                    }
                });
            }
        });
    }

    /// <summary>
    /// Call SelectToggle
    /// </summary>
    /// <param name="api_e"></param>
    /// <param name="isrange"></param>
    /// <param name="cb_result"></param>
    void VirtualQuery<WorkLite, WorkBase>.SelectToggle(VirtualQueryElement<WorkLite> api_e, bool isrange, ResultCallback cb_result)
    {
        Post(clientcx => 
        {
            using (MemoryStream memory_stream = new MemoryStream())
            {
                // The element goes first and the flag second; swapping them changes the wire
                // layout the server expects.
                _cx.PutObject(api_e, memory_stream, false);
                RemotingUtils.WriteBoolean(isrange, memory_stream);

                _cx.CallMethod(_oid, 940, memory_stream.ToArray(), result =>
                {
                    if (cb_result != null)
                        clientcx.Post(() => cb_result(new Result(result)));
                });
            }
        });
    }

    /// <summary>
    /// Call SelectRange
    /// </summary>
    /// <param name="api_e1"></param>
    /// <param name="api_e2"></param>
    /// <param name="val"></param>
    /// <param name="cb_result"></param>
    void VirtualQuery<WorkLite, WorkBase>.SelectRange(VirtualQueryElement<WorkLite> api_e1, VirtualQueryElement<WorkLite> api_e2, bool val, ResultCallback cb_result)
    {
        Post(clientcx => 
        {
            using (MemoryStream memory_stream = new MemoryStream())
            {
                // The first element is written before the second, so the argument order is part of
                // the wire format.
                _cx.PutObject(api_e1, memory_stream, false);
                _cx.PutObject(api_e2, memory_stream, false);
                RemotingUtils.WriteBoolean(val, memory_stream);

                _cx.CallMethod(_oid, 941, memory_stream.ToArray(), result =>
                {
                    if (cb_result != null)
                        clientcx.Post(() => cb_result(new Result(result)));
                });
            }
        });
    }

    /// <summary>
    /// Call Dispose
    /// </summary>
    void IDisposable.Dispose()
    {
        Post(clientcx => 
        {
            using (MemoryStream memory_stream = new MemoryStream())
            {
                // Dispose posts a call with no reply callback, so a failure on the server is not
                // reported to the caller.
                _cx.CallMethod(_oid, 942, memory_stream.ToArray());
            }
        });
    }
    #endregion // Method Members
    #region Property Members
    /// <summary>
    /// pkg::project:ifc::VirtualWorkLiteQuery::SelectionContainsLibraryItems
    /// </summary>
    bool VirtualWorkLiteQuery.SelectionContainsLibraryItems
    {
        get
        {
            // Reads go through Read so the value comes from the shared snapshot instead of a field
            // that Populate may be rewriting.
            return Read(self => self._backing__Eldelin_Broker_Api_VirtualWorkLiteQuery_selectioncontainslibraryitems);
        }
    }

    /// <summary>
    /// pkg::project:ifc::VirtualWorkLiteQuery::SelectionSupportsExport
    /// </summary>
    bool VirtualWorkLiteQuery.SelectionSupportsExport
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_VirtualWorkLiteQuery_selectionsupportsexport);
        }
    }

    /// <summary>
    /// pkg::project:ifc::VirtualWorkLiteQuery::SelectionEditableCount
    /// </summary>
    int VirtualWorkLiteQuery.SelectionEditableCount
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_VirtualWorkLiteQuery_selectioneditablecount);
        }
    }

    /// <summary>
    /// pkg::project:ifc::VirtualWorkLiteQuery::SelectionExportableCount
    /// </summary>
    int VirtualWorkLiteQuery.SelectionExportableCount
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_VirtualWorkLiteQuery_selectionexportablecount);
        }
    }

    /// <summary>
    /// pkg::project:ifc::VirtualWorkLiteQuery::SelectionIsFavoriteCount
    /// </summary>
    int VirtualWorkLiteQuery.SelectionIsFavoriteCount
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_VirtualWorkLiteQuery_selectionisfavoritecount);
        }
    }

    /// <summary>
    /// pkg::project:ifc::VirtualWorkLiteQuery::SelectionIsBannedCount
    /// </summary>
    int VirtualWorkLiteQuery.SelectionIsBannedCount
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_VirtualWorkLiteQuery_selectionisbannedcount);
        }
    }

    /// <summary>
    /// pkg::project:ifc::VirtualWorkLiteQuery::SelectionTags
    /// </summary>
    DataList<HistogramItem<TagLite>> VirtualWorkLiteQuery.SelectionTags
    {
        get
        {
            // This returns the list object the context produced; after an update or reset this may
            // be a different instance or null.
            return Read(self => self._backing__Eldelin_Broker_Api_VirtualWorkLiteQuery_selectiontags);
        }
    }

    /// <summary>
    /// pkg::project:ifc::VirtualQuery&lt;WorkLite, WorkBase&gt;::Count
    /// </summary>
    int VirtualQuery<WorkLite, WorkBase>.Count
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___count);
        }
    }

    /// <summary>
    /// pkg::project:ifc::VirtualQuery&lt;WorkLite, WorkBase&gt;::SelectedCount
    /// </summary>
    int VirtualQuery<WorkLite, WorkBase>.SelectedCount
    {
        get
        {
            return Read(self => self._backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___selectedcount);
        }
    }

    /// <summary>
    /// pkg::project:ifc::VirtualQuery&lt;WorkLite, WorkBase&gt;::Sections
    /// </summary>
    DataList<VirtualQuerySection> VirtualQuery<WorkLite, WorkBase>.Sections
    {
        get
        {
            // Sections may be null until a buffer containing it has been read, because Reset
            // leaves it at its default.
            return Read(self => self._backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___sections);
        }
    }
    #endregion // Property Members
}
