/*
 * Adapts three broker API types for remoting through one shared IRemotingContext. Create builds a
 * proxy for an object id, and Populate hands incoming property bytes to that proxy. Serialize
 * writes an object's state into a stream. Bind and Unbind attach and detach event handlers that
 * forward events through NotifyEvent. Call decodes the arguments for a numeric method id from a
 * byte buffer, runs the method and returns the encoded result through a callback.
 */
using Eldelin.Broker.Api;
public class Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
    /// <summary>
    /// Context for this adapter, set once in the constructor; nested objects go through its
    /// PutObject and GetObject, events go through NotifyEvent, and Create passes it to every proxy
    /// it builds.
    /// </summary>
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
        this._cx = cx;
    }

    /// <summary>
    /// Builds a proxy that holds only the context and the object id; no data is read here, since
    /// property values arrive later through Populate.
    /// </summary>
    public object Create(long oid) {
        return new Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___Proxy(this._cx, oid);
    }

    /// <summary>
    /// The cast throws InvalidCastException unless obj is this adapter's own proxy type; the proxy
    /// reads from r starting at pos and moves pos past what it consumed.
    /// </summary>
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___Proxy proxy = (Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_PerformerLite__Eldelin_Broker_Api_PerformerBase___Proxy)obj;
        proxy.Populate(props, initial, r, ref pos);
    }

    /// <summary>
    /// Tagged format: each field that is present is written as a flex-int tag followed by its
    /// value, and tag 0 ends the record. Zero counts and null Sections are left out, so a reader
    /// must treat a missing tag as its default. Example: Count 5, SelectedCount 0, Sections null
    /// gives tag 1, integer 5, tag 0.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream) {
        Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.PerformerLite, Zalsabex.Broker.Api.PerformerBase> o = (Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.PerformerLite, Zalsabex.Broker.Api.PerformerBase>)obj;
        if (o.Count != 0) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(o.Count, stream);
        }
        if (o.SelectedCount != 0) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(o.SelectedCount, stream);
        }
        if (o.Sections != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
            _cx.PutObject(o.Sections, stream, false);
        }
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

    /// <summary>
    /// Subscribes this adapter's handlers to the target's events; calling Bind twice on one object
    /// adds each handler twice, so each event would then be sent twice.
    /// </summary>
    public void Bind(object obj) {
        Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.PerformerLite, Zalsabex.Broker.Api.PerformerBase> o = (Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.PerformerLite, Zalsabex.Broker.Api.PerformerBase>)obj;
        o.Page += this.ev_Page;
        o.DataChanged += this.ev_DataChanged;
    }

    /// <summary>
    /// Removes the same delegates that Bind added; it must run with the same object for events to
    /// stop being forwarded.
    /// </summary>
    public void Unbind(object obj) {
        Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.PerformerLite, Zalsabex.Broker.Api.PerformerBase> o = (Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.PerformerLite, Zalsabex.Broker.Api.PerformerBase>)obj;
        o.Page -= this.ev_Page;
        o.DataChanged -= this.ev_DataChanged;
    }

    /// <summary>
    /// Event payload: the integer arg2 is written first, then a length-prefixed block holding the
    /// element count and each element in list order. BeginLengthPrefix returns a position that
    /// EndLengthPrefix uses to close the block once its contents are written. The bytes go out
    /// under event id 242 with arg1 as the source.
    /// </summary>
    public void ev_Page(Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.PerformerLite, Zalsabex.Broker.Api.PerformerBase> arg1, int arg2, System.Collections.Generic.IList<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PerformerLite>> arg3) {
        using (System.IO.MemoryStream ms = new System.IO.MemoryStream()) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(arg2, ms);
            int pos = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(ms);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(arg3.Count, ms);
            foreach (var elem2 in arg3) {
                _cx.PutObject(elem2, ms, false);
            }
            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(ms, pos);
            _cx.NotifyEvent(arg1, 242, ms.ToArray());
        }
    }

    /// <summary>
    /// This event has no data, so only the source object and event id 244 are sent, with EmptyBytes
    /// as the payload.
    /// </summary>
    public void ev_DataChanged(Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.PerformerLite, Zalsabex.Broker.Api.PerformerBase> obj) {
        _cx.NotifyEvent(obj, 244, Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes);
    }

    /// <summary>
    /// Arguments are read from r in the exact order the caller wrote them, and pos advances as each
    /// one is read. Results come back through cb_result, possibly later. A method with no return
    /// value answers EmptyBytes on success, and a failure is wrapped and passed on unchanged. An id
    /// with no case throws MissingMethodException.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) {
        Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.PerformerLite, Zalsabex.Broker.Api.PerformerBase> o = (Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.PerformerLite, Zalsabex.Broker.Api.PerformerBase>)obj;
        switch(methodid) {
          // Reads one integer argument; the lambda turns the untyped Result into a byte[] result
          // so every case reports through the same callback type.
          case 1237: {
            int arg0 = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
            o.RetainPage(arg0, (Base.Result result) => {
                if (result.IsSuccess) {
                    cb_result(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Base.Result<byte[]>(result));
                }
            });
            break;
          }
          case 1238: {
            int arg0 = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
            o.ReleasePage(arg0, (Base.Result result) => {
                if (result.IsSuccess) {
                    cb_result(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Base.Result<byte[]>(result));
                }
            });
            break;
          }
          // On success the list is encoded the way ev_Page encodes its elements: a length-prefixed
          // block holding the count, then each object written by the context.
          case 1239: {
            o.GetSelected((Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.PerformerBase>> result) => {
                if (result.IsSuccess) {
                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream()) {
                        int pos__ = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(ms);
                        Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(result.Value.Count, ms);
                        foreach (var elem0 in result.Value) {
                            _cx.PutObject(elem0, ms, false);
                        }
                        Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(ms, pos__);
                        cb_result(new Base.Result<byte[]>(ms.ToArray()));
                    }
                } else {
                    cb_result(new Base.Result<byte[]>(result));
                }
            });
            break;
          }
          case 1240: {
            o.SelectAll((Base.Result result) => {
                if (result.IsSuccess) {
                    cb_result(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Base.Result<byte[]>(result));
                }
            });
            break;
          }
          case 1241: {
            o.SelectNone((Base.Result result) => {
                if (result.IsSuccess) {
                    cb_result(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Base.Result<byte[]>(result));
                }
            });
            break;
          }
          case 1242: {
            // A leading integer is read and discarded before the element count; only sz0 controls
            // how many elements are read.
            Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
            int sz0 = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
            // The initial capacity is limited by the bytes left in r, so a large claimed count
            // cannot reserve a huge list up front; the loop still runs sz0 times. Example: sz0
            // 1000000, r.Length 50, pos 10 gives capacity 40.
            System.Collections.Generic.List<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PerformerLite>> arg0 = new System.Collections.Generic.List<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PerformerLite>>(BoundedCapacity(sz0, r, pos));
            for (int i0 = 0; i0 < sz0; i0++) {
                Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PerformerLite> elem0 = (Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PerformerLite>)_cx.GetObject(r, ref pos);
                arg0.Add(elem0);
            }
            // The list is fully decoded before Select runs, so a failure inside GetObject throws
            // out of Call and cb_result is never invoked.
            o.Select(arg0, (Base.Result result) => {
                if (result.IsSuccess) {
                    cb_result(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Base.Result<byte[]>(result));
                }
            });
            break;
          }
          case 1243: {
            Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
            int sz0 = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
            // Decoded in the same layout as case 1242: a discarded integer, then the count, then
            // that many objects from the context.
            System.Collections.Generic.List<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PerformerLite>> arg0 = new System.Collections.Generic.List<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PerformerLite>>(BoundedCapacity(sz0, r, pos));
            for (int i0 = 0; i0 < sz0; i0++) {
                Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PerformerLite> elem0 = (Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PerformerLite>)_cx.GetObject(r, ref pos);
                arg0.Add(elem0);
            }
            o.Deselect(arg0, (Base.Result result) => {
                if (result.IsSuccess) {
                    cb_result(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Base.Result<byte[]>(result));
                }
            });
            break;
          }
          case 1244: {
            int arg0 = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
            // The integer result is written as the whole response with no length prefix, so the
            // caller reads exactly one integer back.
            o.NumericIndexOf(arg0, (Base.Result<int> result) => {
                if (result.IsSuccess) {
                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream()) {
                        Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(result.Value, ms);
                        cb_result(new Base.Result<byte[]>(ms.ToArray()));
                    }
                } else {
                    cb_result(new Base.Result<byte[]>(result));
                }
            });
            break;
          }
          case 1245: {
            // Reads the string first and then the mode integer; swapping this order would misread
            // both values.
            string arg0 = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
            Zalsabex.Broker.Api.AlphaIndexOfMode arg1 = (Zalsabex.Broker.Api.AlphaIndexOfMode)Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
            o.AlphaIndexOf(arg0, arg1, (Base.Result<int> result) => {
                if (result.IsSuccess) {
                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream()) {
                        Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(result.Value, ms);
                        cb_result(new Base.Result<byte[]>(ms.ToArray()));
                    }
                } else {
                    cb_result(new Base.Result<byte[]>(result));
                }
            });
            break;
          }
          case 1246: {
            Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
            int sz0 = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
            // Nested list: each inner list of chars has its own discarded leading integer and its
            // own count, and each level's capacity is limited by the bytes left in r.
            System.Collections.Generic.List<System.Collections.Generic.IList<char>> arg0 = new System.Collections.Generic.List<System.Collections.Generic.IList<char>>(BoundedCapacity(sz0, r, pos));
            for (int i1 = 0;i1 < sz0; ++i1) {
                Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                int sz1 = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                System.Collections.Generic.List<char> elem1 = new System.Collections.Generic.List<char>(BoundedCapacity(sz1, r, pos));
                for (int i2 = 0;i2 < sz1; ++i2) {
                    char elem2 = Zalsabex.Broker.Remoting.RemotingUtils.ReadChar(r, ref pos);
                    elem1.Add(elem2);
                }
                arg0.Add(elem1);
            }
            // Each histogram item is written by the context inside one length-prefixed block, in
            // the same shape as the GetSelected response.
            o.AlphaNavNextChars(arg0, (Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.HistogramItem<char>>> result) => {
                if (result.IsSuccess) {
                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream()) {
                        int pos__ = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(ms);
                        Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(result.Value.Count, ms);
                        foreach (var elem0 in result.Value) {
                            _cx.PutObject(elem0, ms, false);
                        }
                        Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(ms, pos__);
                        cb_result(new Base.Result<byte[]>(ms.ToArray()));
                    }
                } else {
                    cb_result(new Base.Result<byte[]>(result));
                }
            });
            break;
          }
          case 1247: {
            Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
            int sz0 = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
            // The argument is decoded exactly as in case 1246; only the target method and the
            // single integer response differ.
            System.Collections.Generic.List<System.Collections.Generic.IList<char>> arg0 = new System.Collections.Generic.List<System.Collections.Generic.IList<char>>(BoundedCapacity(sz0, r, pos));
            for (int i1 = 0;i1 < sz0; ++i1) {
                Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                int sz1 = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                System.Collections.Generic.List<char> elem1 = new System.Collections.Generic.List<char>(BoundedCapacity(sz1, r, pos));
                for (int i2 = 0;i2 < sz1; ++i2) {
                    char elem2 = Zalsabex.Broker.Remoting.RemotingUtils.ReadChar(r, ref pos);
                    elem1.Add(elem2);
                }
                arg0.Add(elem1);
            }
            o.AlphaNavIndexOf(arg0, (Base.Result<int> result) => {
                if (result.IsSuccess) {
                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream()) {
                        Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(result.Value, ms);
                        cb_result(new Base.Result<byte[]>(ms.ToArray()));
                    }
                } else {
                    cb_result(new Base.Result<byte[]>(result));
                }
            });
            break;
          }
          case 1248: {
            // The element comes through the context's GetObject and the boolean follows it; the
            // cast throws if the decoded object is of another type.
            Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PerformerLite> arg0 = (Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PerformerLite>)_cx.GetObject(r, ref pos);
            bool arg1 = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
            o.SelectToggle(arg0, arg1, (Base.Result result) => {
                if (result.IsSuccess) {
                    cb_result(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Base.Result<byte[]>(result));
                }
            });
            break;
          }
          case 1249: {
            // Two elements are read in order before the boolean, so the first argument passed to
            // SelectRange is the first object in the buffer.
            Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PerformerLite> arg0 = (Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PerformerLite>)_cx.GetObject(r, ref pos);
            Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PerformerLite> arg1 = (Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PerformerLite>)_cx.GetObject(r, ref pos);
            bool arg2 = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
            o.SelectRange(arg0, arg1, arg2, (Base.Result result) => {
                if (result.IsSuccess) {
                    cb_result(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Base.Result<byte[]>(result));
                }
            });
            break;
          }
          case 1250: {
            // The target is disposed directly, and this case returns without calling cb_result.
            o.Dispose();
            break;
          }
          default:
            throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }

    /// <summary>
    /// Gives a starting capacity for decoded lists. A negative count throws InvalidDataException.
    /// Otherwise the result is the smaller of count and the bytes left in r, never below zero.
    /// Example: count 3, r.Length 8, pos 8 gives 0, and the list then grows as Add is called. The
    /// capacity is only a size hint and never limits how many elements are read.
    /// </summary>
    private static int BoundedCapacity(int count, byte[] r, int pos) {
        if (count < 0) {
            throw new System.IO.InvalidDataException("negative element count: " + count);
        }
        return System.Math.Min(count, System.Math.Max(0, r.Length - pos));
    }
}
/// <summary>
/// Adapter for the element type; it has no events and no callable methods, so only proxy creation,
/// population and serialization do any work.
/// </summary>
public class Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_PerformerLite___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_PerformerLite___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
        this._cx = cx;
    }

    public object Create(long oid) {
        return new Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_PerformerLite___Proxy(this._cx, oid);
    }

    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_PerformerLite___Proxy proxy = (Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_PerformerLite___Proxy)obj;
        proxy.Populate(props, initial, r, ref pos);
    }

    /// <summary>
    /// Uses the tagged format with a 0 terminator: tag 1 appears only when IsSelected is true, so
    /// false is encoded by leaving the field out, and tag 2 appears only when Data is not null.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream) {
        Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PerformerLite> o = (Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PerformerLite>)obj;
        if (o.IsSelected) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(o.IsSelected, stream);
        }
        if (o.Data != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(o.Data, stream, false);
        }
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

    /// <summary>
    /// The element type exposes no events here, so Bind and Unbind have nothing to attach or
    /// detach.
    /// </summary>
    public void Bind(object obj) {
    }

    public void Unbind(object obj) {
    }

    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) {
        // The cast runs before the switch, so an object of the wrong type throws
        // InvalidCastException rather than MissingMethodException.
        Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PerformerLite> o = (Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PerformerLite>)obj;
        switch(methodid) {
          default:
            // Every method id falls to the default case.
            throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
/// <summary>
/// Adapter for the vendor list; Serialize is its only member that writes data.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Vendor___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Vendor___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
        this._cx = cx;
    }

    public object Create(long oid) {
        return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Vendor___Proxy(this._cx, oid);
    }

    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Vendor___Proxy proxy = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Vendor___Proxy)obj;
        proxy.Populate(props, initial, r, ref pos);
    }

    /// <summary>
    /// Untagged format: the count is written, then each element from enumerating the list, with no
    /// terminator, so a reader must rely on the count alone to find the end.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream) {
        Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Vendor> o = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Vendor>)obj;
        Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(o.Count, stream);
        foreach (var elem2 in o) {
            _cx.PutObject(elem2, stream, false);
        }
    }

    public void Bind(object obj) {
    }

    public void Unbind(object obj) {
    }

    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) {
        // No cast is done here, so any object with any method id goes straight to
        // MissingMethodException.
        switch(methodid) {
          default:
            throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
