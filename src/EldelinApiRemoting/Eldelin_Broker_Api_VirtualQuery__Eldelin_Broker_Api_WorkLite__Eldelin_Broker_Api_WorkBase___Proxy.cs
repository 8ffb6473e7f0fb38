using System;
using System.IO;
using System.Collections.Generic;
using Zalsabex.Broker.Remoting;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Eldelin.Concurrency;
using Base;
using System.Linq;

/// <summary>
/// All interface members are implemented explicitly, so callers reach them only through
/// VirtualQuery or IReferenceTypeProxy and never through this class type.
/// </summary>
public class Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___Proxy : SharedObject<Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___Proxy,RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.WorkLite, Zalsabex.Broker.Api.WorkBase>, System.IDisposable {
    /// <summary>
    /// The remoting context is used both to send every call and to decode object references out of
    /// reply and event buffers.
    /// </summary>
    readonly IRemotingContext _cx;
    /// <summary>
    /// Every CallMethod passes this id so the receiving side knows which object the call targets.
    /// </summary>
    readonly long _oid;
    
    /// <summary>
    /// Stores the context and id as given; a null context is not checked here and would first fail
    /// with a NullReferenceException when a method or Populate uses it.
    /// </summary>
    internal Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___Proxy(IRemotingContext cx, long oid) {
        _cx = cx;
        _oid = oid;
    }
    
    /// <summary>
    /// MemberwiseClone makes a shallow copy: the clone gets the same context, id and cached counts,
    /// and shares the same sections list reference rather than a copy of it.
    /// </summary>
    protected override Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___Proxy Copy() {
        Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___Proxy h = (Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___Proxy)MemberwiseClone();
        return h;
    }
    
    /// <summary>
    /// Exposes the context to the remoting layer through the proxy interface.
    /// </summary>
    IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context { 
        get {
            return _cx;
        }
    } 
    
    /// <summary>
    /// Exposes the object id to the remoting layer through the proxy interface.
    /// </summary>
    long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId { 
        get {
            return _oid;
        }
    }
    
    // properties
    
    int _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___count;
    /// <summary>
    /// Together with the count field above and the sections field below, these cache the last
    /// values Populate received; until then they hold the defaults 0, 0 and null.
    /// </summary>
    int _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___selectedcount;
    DataList<VirtualQuerySection> _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___sections;
    
    /// <summary>
    /// Puts the cache back to its defaults so that an update replaces the whole state rather than
    /// merging into it: a property missing from an update buffer ends up as 0 or null.
    /// </summary>
    internal void Reset() {
        _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___count = 0;
        _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___selectedcount = 0;
        _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___sections = null;
    }
    
    /// <summary>
    /// Reads (property index, value) pairs from r starting at pos until an index of 0 appears,
    /// advancing pos by ref so the caller can continue after the terminator. Each index selects an
    /// entry in props whose LocalId picks the field. An index past the end of props throws
    /// IndexOutOfRangeException.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
        // On an update, and not on the first fill, the barrier call and Reset run before any value
        // is read, so fields not named in this buffer fall back to their defaults.
        if (!initial) {
            base.WriteBarrier(false);
            Reset();
        }
        int k;
        // Zero ends the list, so no property is ever sent under index 0. Example for a non-initial
        // call whose buffer holds an index mapping to LocalId 2, the integer 5, then 0:
        // selectedcount becomes 5, count stays at the 0 Reset gave it, and sections stays null.
        while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            PropertyMapping p = props[k];
            
            switch (p.LocalId) {
                    
                case 1:
                    _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___count = RemotingUtils.ReadInteger(r, ref pos);
                    break;
                    
                case 2:
                    _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___selectedcount = RemotingUtils.ReadInteger(r, ref pos);
                    break;
                    
                case 3:
                    // The sections value is an object reference decoded by the context, not inline
                    // data, and the cast throws InvalidCastException if a different type comes
                    // back.
                    _backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___sections = (DataList<VirtualQuerySection>)_cx.GetObject(r, ref pos);
                    break;
                    
                // Skip consumes the value of a property this class does not cache, so the next
                // index is still read from the right position.
                default:
                    p.Skip(r, ref pos);
                    break;
            }
        }
        // Changed is raised only for updates, after every field has been set, so handlers see the
        // complete new state; the initial fill raises nothing.
        if (!initial) {
            FireEvent<Action<VirtualQuery<WorkLite, WorkBase>>>(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___ChangedEvent, h => h((VirtualQuery<WorkLite, WorkBase>)this));
        }
    }
    
    // events
    
    static Eldelin.Concurrency.Event<System.Action<VirtualQuery<WorkLite, WorkBase>, int, IList<VirtualQueryElement<WorkLite>>>> Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___PageEvent = new Eldelin.Concurrency.Event<Action<VirtualQuery<WorkLite, WorkBase>, int, IList<VirtualQueryElement<WorkLite>>>>();
    /// <summary>
    /// These Event objects are static, so one of each, including the Page event declared just
    /// above, exists for all instances of this class; handlers are added and removed on them
    /// through the event accessors below.
    /// </summary>
    static Eldelin.Concurrency.Event<System.Action<VirtualQuery<WorkLite, WorkBase>>> Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___ChangedEvent = new Eldelin.Concurrency.Event<System.Action<VirtualQuery<WorkLite, WorkBase>>>();
    static Eldelin.Concurrency.Event<System.Action<VirtualQuery<WorkLite, WorkBase>>> Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___DataChangedEvent = new Eldelin.Concurrency.Event<System.Action<VirtualQuery<WorkLite, WorkBase>>>();
    
    /// <summary>
    /// Dispatches an incoming event by id and decodes its arguments from r at pos. Id 238 is Page
    /// and 240 is DataChanged. Any other id throws MissingEventException.
    /// </summary>
    void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
        switch (eid) {
                
            case 238: {
                // The first integer becomes the event's int argument.
                int arg_arg2 = RemotingUtils.ReadInteger(r, ref pos);
                // This integer is read only to move pos past it; skipping the read would make the
                // element count come from the wrong bytes.
                RemotingUtils.ReadInteger(r, ref pos);
                int n = RemotingUtils.ReadInteger(r, ref pos);
                // The list is pre-sized to n; a negative n would make the List constructor throw
                // ArgumentOutOfRangeException.
                IList<VirtualQueryElement<WorkLite>> arg_arg3 = new System.Collections.Generic.List<VirtualQueryElement<WorkLite>>(n);
                for (int i = 0; i < n; i++) {
                    // Each element is decoded by the context as an object reference and cast,
                    // which throws InvalidCastException on a mismatched type.
                    VirtualQueryElement<WorkLite> e = (VirtualQueryElement<WorkLite>)_cx.GetObject(r, ref pos);
                    arg_arg3.Add(e);
                }
                // Every Page handler receives the same list instance, so a change one handler
                // makes to it is visible to the next.
                FireEvent<Action<VirtualQuery<WorkLite, WorkBase>, int, IList<VirtualQueryElement<WorkLite>>>>(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___PageEvent, h => h((VirtualQuery<WorkLite, WorkBase>)this, arg_arg2, arg_arg3));
                break;
            }
                
            case 240:
                FireEvent<Action<VirtualQuery<WorkLite, WorkBase>>>(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___DataChangedEvent, h => h((VirtualQuery<WorkLite, WorkBase>)this));
                break;
                
            default:
                throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
        }
    }
    
    /// <summary>
    /// Page handlers go onto the shared static Page event through AddHandler and RemoveHandler.
    /// </summary>
    event System.Action<VirtualQuery<WorkLite, WorkBase>, int, IList<VirtualQueryElement<WorkLite>>> VirtualQuery<WorkLite, WorkBase>.Page {
        add { AddHandler<Action<VirtualQuery<WorkLite, WorkBase>, int, IList<VirtualQueryElement<WorkLite>>>>(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___PageEvent, value); }
        remove { RemoveHandler<Action<VirtualQuery<WorkLite, WorkBase>, int, IList<VirtualQueryElement<WorkLite>>>>(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___PageEvent, value); }
    }
    
    /// <summary>
    /// Changed handlers are raised from Populate, not from NotifyEvent.
    /// </summary>
    event System.Action<VirtualQuery<WorkLite, WorkBase>> VirtualQuery<WorkLite, WorkBase>.Changed {
        add { AddHandler<Action<VirtualQuery<WorkLite, WorkBase>>>(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___ChangedEvent, value); }
        remove { RemoveHandler<Action<VirtualQuery<WorkLite, WorkBase>>>(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___ChangedEvent, value); }
    }
    
    /// <summary>
    /// DataChanged handlers are raised when event id 240 arrives.
    /// </summary>
    event System.Action<VirtualQuery<WorkLite, WorkBase>> VirtualQuery<WorkLite, WorkBase>.DataChanged {
        add { AddHandler<Action<VirtualQuery<WorkLite, WorkBase>>>(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___DataChangedEvent, value); }
        remove { RemoveHandler<Action<VirtualQuery<WorkLite, WorkBase>>>(Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___DataChangedEvent, value); }
    }
    
    /// <summary>
    /// Sends the page number under method 1223. The reply payload is not decoded; the callback only
    /// learns success or failure through Result. With a null callback the call is still sent and
    /// the outcome is dropped.
    /// </summary>
    void VirtualQuery<WorkLite, WorkBase>.RetainPage(Int32 pagen, ResultCallback cb_result) {
        Post((ClientContext clientcx) => {
                using (MemoryStream w = new MemoryStream()) {
                    RemotingUtils.WriteInteger(pagen, w);
                    // The reply handler does not call cb_result itself; it hands it to
                    // clientcx.Post, so the callback runs through the ClientContext rather than
                    // where the reply arrives.
                    _cx.CallMethod(_oid, 1223, w.ToArray(), (Result<byte[]> result) => {
                            if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
                        });
                }
            });
    }
    
    /// <summary>
    /// Counterpart of RetainPage with the same payload (one integer page number) sent under method
    /// 1224.
    /// </summary>
    void VirtualQuery<WorkLite, WorkBase>.ReleasePage(Int32 pagen, ResultCallback cb_result) {
        Post((ClientContext clientcx) => {
                using (MemoryStream w = new MemoryStream()) {
                    RemotingUtils.WriteInteger(pagen, w);
                    _cx.CallMethod(_oid, 1224, w.ToArray(), (Result<byte[]> result) => {
                            if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
                        });
                }
            });
    }
    
    /// <summary>
    /// Sends an empty argument buffer under method 1225. On success the reply is read as one unused
    /// integer, a count n, then n object references cast to WorkBase. On failure the failed result
    /// is wrapped in the typed Result and no decoding happens.
    /// </summary>
    void VirtualQuery<WorkLite, WorkBase>.GetSelected(ResultCallback<IList<WorkBase>> cb_result) {
        Post((ClientContext clientcx) => {
                using (MemoryStream w = new MemoryStream()) {
                    _cx.CallMethod(_oid, 1225, w.ToArray(), (Result<byte[]> result) => {
                            if (result.IsSuccess) {
                                int pos = 0;
                                var r = result.Value;
                                RemotingUtils.ReadInteger(r, ref pos);
                                int n = RemotingUtils.ReadInteger(r, ref pos);
                                var ret = new System.Collections.Generic.List<WorkBase>(n);
                                for (int i = 0; i < n; i++) {
                                    WorkBase e = (WorkBase)_cx.GetObject(r, ref pos);
                                    ret.Add(e);
                                }
                                if (cb_result != null) clientcx.Post(() => cb_result(new Result<System.Collections.Generic.IList<WorkBase>>(ret)));
                            } else {
                                if (cb_result != null) clientcx.Post(() => cb_result(new Result<System.Collections.Generic.IList<WorkBase>>(result)));
                            }
                        });
                }
            });
    }
    
    /// <summary>
    /// Sends no arguments under method 1226 and reports only success or failure.
    /// </summary>
    void VirtualQuery<WorkLite, WorkBase>.SelectAll(ResultCallback cb_result) {
        Post((ClientContext clientcx) => {
                using (MemoryStream w = new MemoryStream()) {
                    _cx.CallMethod(_oid, 1226, w.ToArray(), (Result<byte[]> result) => {
                            if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
                        });
                }
            });
    }
    
    /// <summary>
    /// Sends no arguments under method 1227 and reports only success or failure.
    /// </summary>
    void VirtualQuery<WorkLite, WorkBase>.SelectNone(ResultCallback cb_result) {
        Post((ClientContext clientcx) => {
                using (MemoryStream w = new MemoryStream()) {
                    _cx.CallMethod(_oid, 1227, w.ToArray(), (Result<byte[]> result) => {
                            if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
                        });
                }
            });
    }
    
    /// <summary>
    /// Writes a length-prefixed block holding a count and then each element as an object reference,
    /// sent under method 1228. The sequence is enumerated twice, once by Count and once by foreach,
    /// so a lazily produced sequence must yield the same items both times or the count and the
    /// written elements disagree.
    /// </summary>
    void VirtualQuery<WorkLite, WorkBase>.Select(IEnumerable<VirtualQueryElement<WorkLite>> elements, ResultCallback cb_result) {
        Post((ClientContext clientcx) => {
                using (MemoryStream w = new MemoryStream()) {
                    // lp is the marker BeginLengthPrefix returns; EndLengthPrefix takes it back to
                    // close this same block once everything inside has been written.
                    int lp = RemotingUtils.BeginLengthPrefix(w);
                    RemotingUtils.WriteInteger(elements.Count(), w);
                    foreach (var e in elements) { _cx.PutObject(e, w, false); }
                    RemotingUtils.EndLengthPrefix(w, lp);
                    _cx.CallMethod(_oid, 1228, w.ToArray(), (Result<byte[]> result) => {
                            if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
                        });
                }
            });
    }
    
    /// <summary>
    /// Same encoding as Select, sent under method 1229, including the double enumeration of
    /// elements.
    /// </summary>
    void VirtualQuery<WorkLite, WorkBase>.Deselect(IEnumerable<VirtualQueryElement<WorkLite>> elements, ResultCallback cb_result) {
        Post((ClientContext clientcx) => {
                using (MemoryStream w = new MemoryStream()) {
                    int lp = RemotingUtils.BeginLengthPrefix(w);
                    RemotingUtils.WriteInteger(elements.Count(), w);
                    foreach (var e in elements) { _cx.PutObject(e, w, false); }
                    RemotingUtils.EndLengthPrefix(w, lp);
                    _cx.CallMethod(_oid, 1229, w.ToArray(), (Result<byte[]> result) => {
                            if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
                        });
                }
            });
    }
    
    /// <summary>
    /// Sends one integer under method 1230 and reads the reply as a single integer, which is passed
    /// to the callback named index.
    /// </summary>
    void VirtualQuery<WorkLite, WorkBase>.NumericIndexOf(Int32 value, ResultCallback<Int32> index) {
        Post((ClientContext clientcx) => {
                using (MemoryStream w = new MemoryStream()) {
                    RemotingUtils.WriteInteger(value, w);
                    _cx.CallMethod(_oid, 1230, w.ToArray(), (Result<byte[]> result) => {
                            if (result.IsSuccess) {
                                int pos = 0;
                                var r = result.Value;
                                int ret = RemotingUtils.ReadInteger(r, ref pos);
                                if (index != null) clientcx.Post(() => index(new Result<int>(ret)));
                            } else {
                                if (index != null) clientcx.Post(() => index(new Result<int>(result)));
                            }
                        });
                }
            });
    }
    
    /// <summary>
    /// Writes the string followed by the mode's integer value, sent under method 1231; the reply is
    /// a single integer.
    /// </summary>
    void VirtualQuery<WorkLite, WorkBase>.AlphaIndexOf(String value, AlphaIndexOfMode mode, ResultCallback<Int32> index) {
        Post((ClientContext clientcx) => {
                using (MemoryStream w = new MemoryStream()) {
                    RemotingUtils.WriteString(value, w);
                    RemotingUtils.WriteInteger((int)mode, w);
                    _cx.CallMethod(_oid, 1231, w.ToArray(), (Result<byte[]> result) => {
                            if (result.IsSuccess) {
                                int pos = 0;
                                var r = result.Value;
                                int ret = RemotingUtils.ReadInteger(r, ref pos);
                                if (index != null) clientcx.Post(() => index(new Result<int>(ret)));
                            } else {
                                if (index != null) clientcx.Post(() => index(new Result<int>(result)));
                            }
                        });
                }
            });
    }
    
    /// <summary>
    /// Encodes prefix as nested length-prefixed lists, sent under method 1232. For example,
    /// [['a','b'],['c']] becomes an outer block with count 2, holding an inner block with count 2
    /// and chars a, b, then an inner block with count 1 and char c. The reply is read like
    /// GetSelected's: an unused integer, a count, then HistogramItem references.
    /// </summary>
    void VirtualQuery<WorkLite, WorkBase>.AlphaNavNextChars(IList<IList<char>> prefix, ResultCallback<IList<HistogramItem<char>>> chars) {
        Post((ClientContext clientcx) => {
                using (MemoryStream w = new MemoryStream()) {
                    int lp = RemotingUtils.BeginLengthPrefix(w);
                    RemotingUtils.WriteInteger(prefix.Count(), w);
                    // Each inner list gets its own prefix marker, lp1, which must be closed before
                    // the next inner list starts so the blocks nest rather than overlap.
                    foreach (var e in prefix) { int lp1 = RemotingUtils.BeginLengthPrefix(w); RemotingUtils.WriteInteger(e.Count(), w); foreach (var e1 in e) { RemotingUtils.WriteChar(e1, w); }  RemotingUtils.EndLengthPrefix(w, lp1); }
                    RemotingUtils.EndLengthPrefix(w, lp);
                    _cx.CallMethod(_oid, 1232, w.ToArray(), (Result<byte[]> result) => {
                            if (result.IsSuccess) {
                                int pos = 0;
                                var r = result.Value;
                                RemotingUtils.ReadInteger(r, ref pos);
                                int n = RemotingUtils.ReadInteger(r, ref pos);
                                var ret = new System.Collections.Generic.List<HistogramItem<char>>(n);
                                for (int i = 0; i < n; i++) {
                                    HistogramItem<char> e = (HistogramItem<char>)_cx.GetObject(r, ref pos);
                                    ret.Add(e);
                                }
                                if (chars != null) clientcx.Post(() => chars(new Result<System.Collections.Generic.IList<HistogramItem<char>>>(ret)));
                            } else {
                                if (chars != null) clientcx.Post(() => chars(new Result<System.Collections.Generic.IList<HistogramItem<char>>>(result)));
                            }
                        });
                }
            });
    }
    
    /// <summary>
    /// Uses the same nested prefix encoding as AlphaNavNextChars under method 1233, but the reply
    /// is a single integer.
    /// </summary>
    void VirtualQuery<WorkLite, WorkBase>.AlphaNavIndexOf(IList<IList<char>> prefix, ResultCallback<Int32> index) {
        Post((ClientContext clientcx) => {
                using (MemoryStream w = new MemoryStream()) {
                    int lp = RemotingUtils.BeginLengthPrefix(w);
                    RemotingUtils.WriteInteger(prefix.Count(), w);
                    foreach (var e in prefix) { int lp1 = RemotingUtils.BeginLengthPrefix(w); RemotingUtils.WriteInteger(e.Count(), w); foreach (var e1 in e) { RemotingUtils.WriteChar(e1, w); }  RemotingUtils.EndLengthPrefix(w, lp1); }
                    RemotingUtils.EndLengthPrefix(w, lp);
                    _cx.CallMethod(_oid, 1233, w.ToArray(), (Result<byte[]> result) => {
                            if (result.IsSuccess) {
                                int pos = 0;
                                var r = result.Value;
                                int ret = RemotingUtils.ReadInteger(r, ref pos);
                                if (index != null) clientcx.Post(() => index(new Result<int>(ret)));
                            } else {
                                if (index != null) clientcx.Post(() => index(new Result<int>(result)));
                            }
                        });
                }
            });
    }
    
    /// <summary>
    /// Writes the element reference and then the boolean, in that order, under method 1234; the
    /// order must match what the receiving side reads.
    /// </summary>
    void VirtualQuery<WorkLite, WorkBase>.SelectToggle(VirtualQueryElement<WorkLite> api_e, Boolean isrange, ResultCallback cb_result) {
        Post((ClientContext clientcx) => {
                using (MemoryStream w = new MemoryStream()) {
                    _cx.PutObject(api_e, w, false);
                    RemotingUtils.WriteBoolean(isrange, w);
                    _cx.CallMethod(_oid, 1234, w.ToArray(), (Result<byte[]> result) => {
                            if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
                        });
                }
            });
    }
    
    /// <summary>
    /// Writes both element references and then the boolean under method 1235.
    /// </summary>
    void VirtualQuery<WorkLite, WorkBase>.SelectRange(VirtualQueryElement<WorkLite> api_e1, VirtualQueryElement<WorkLite> api_e2, Boolean val, ResultCallback cb_result) {
        Post((ClientContext clientcx) => {
                using (MemoryStream w = new MemoryStream()) {
                    _cx.PutObject(api_e1, w, false);
                    _cx.PutObject(api_e2, w, false);
                    RemotingUtils.WriteBoolean(val, w);
                    _cx.CallMethod(_oid, 1235, w.ToArray(), (Result<byte[]> result) => {
                            if (cb_result != null) clientcx.Post(() => cb_result(new Result(result)));
                        });
                }
            });
    }
    
    /// <summary>
    /// Sends method 1236 without a reply handler, so the caller learns nothing about completion or
    /// failure. The cached fields and registered handlers are left as they are.
    /// </summary>
    void System.IDisposable.Dispose() {
        Post((ClientContext clientcx) => {
                using (MemoryStream w = new MemoryStream()) {
                    _cx.CallMethod(_oid, 1236, w.ToArray());
                }
            });
    }
    
    /// <summary>
    /// Returns the cached value through Read instead of asking the remote side, so it reflects only
    /// the last Populate and is 0 before the first one.
    /// </summary>
    Int32 VirtualQuery<WorkLite, WorkBase>.Count {
        get {
            return Read(self => self._backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___count);
        }
    }
    
    /// <summary>
    /// Returns the cached selected count through Read; like Count, it is 0 until Populate sets it.
    /// </summary>
    Int32 VirtualQuery<WorkLite, WorkBase>.SelectedCount {
        get {
            return Read(self => self._backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___selectedcount);
        }
    }
    
    /// <summary>
    /// Returns the cached list reference, which is null before Populate sets it and after an update
    /// that omits it.
    /// </summary>
    DataList<VirtualQuerySection> VirtualQuery<WorkLite, WorkBase>.Sections {
        get {
            return Read(self => self._backing__Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_WorkLite__Eldelin_Broker_Api_WorkBase___sections);
        }
    }
}
