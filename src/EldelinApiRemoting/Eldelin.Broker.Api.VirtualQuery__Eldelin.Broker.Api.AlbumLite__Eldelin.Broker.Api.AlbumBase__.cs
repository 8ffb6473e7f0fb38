/*
 * Exposes a VirtualQuery of AlbumLite and AlbumBase over the remoting context. Create makes a
 * proxy for an object id, and Populate hands incoming property bytes to that proxy. Serialize
 * writes the live query's non-default fields as tagged values. Bind subscribes to the query's Page
 * and DataChanged events and forwards each one as an event notification through the shared
 * context, and Unbind detaches the same handlers. Call decodes a method id and its arguments from
 * the request buffer, runs the matching asynchronous query operation, and answers through
 * cb_result with encoded bytes or the passed-through failure.
 */
using System;
using System.IO;
using System.Collections.Generic;

public class Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    /// <summary>
    /// Shared by every member: proxies are created with it, nested objects are written and read
    /// through PutObject and GetObject, and events leave through NotifyEvent.
    /// </summary>
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___Proxy(_cx, oid);
    }

    /// <summary>
    /// Caps a list's initial capacity by the bytes left in the buffer and never lets it go below
    /// zero. For example, count 1000000 with r.Length 50 and pos 10 gives 40, and a negative count
    /// gives 0. The capacity is only pre-sizing; the read loops still run the full count.
    /// </summary>
    private static int BoundedCapacity(int count, byte[] r, int pos)
    {
        return Math.Max(0, Math.Min(count, r.Length - pos));
    }

    /// <summary>
    /// The cast throws InvalidCastException if obj is not this adapter's proxy type.
    /// </summary>
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___Proxy ob = (Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_AlbumLite__Eldelin_Broker_Api_AlbumBase___Proxy)obj;
        ob.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, System.IO.Stream stream)
    {
        // Count and SelectedCount are written under tags 1 and 2 only when they are non-zero, so a
        // zero value is conveyed by omitting its tag. For example, Count 12 with SelectedCount 0
        // writes tag 1, 12, then tag 0.
        Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.AlbumLite, Zalsabex.Broker.Api.AlbumBase> ob = (Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.AlbumLite, Zalsabex.Broker.Api.AlbumBase>)obj;
        if (ob.Count != 0) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(ob.Count, stream);
        }

        if (ob.SelectedCount != 0) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(ob.SelectedCount, stream);
        }

        // Sections is sent under tag 3 only when it is non-null, and its own encoding is left to
        // the context.
        if (((object)ob.Sections) != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
            _cx.PutObject((object)ob.Sections, stream, false);
        }

        // Tag 0 is always written last and closes the field list, even when no field was written.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

    /// <summary>
    /// Attaches this adapter's handlers so the query's page deliveries and data changes are pushed
    /// out as notifications. Binding the same object twice adds each handler twice, and every event
    /// would then be sent twice.
    /// </summary>
    public void Bind(object obj)
    {
        Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.AlbumLite, Zalsabex.Broker.Api.AlbumBase> ob = (Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.AlbumLite, Zalsabex.Broker.Api.AlbumBase>)obj;

        ob.Page += new System.Action<Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.AlbumLite, Zalsabex.Broker.Api.AlbumBase>, int, System.Collections.Generic.IList<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.AlbumLite>>>(ev_Page);

        ob.DataChanged += new System.Action<Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.AlbumLite, Zalsabex.Broker.Api.AlbumBase>>(ev_DataChanged);

    }

    /// <summary>
    /// Removal works even though new delegate instances are built here, because delegates compare
    /// equal by target and method. This relies on Unbind being called on the same adapter instance
    /// that ran Bind.
    /// </summary>
    public void Unbind(object obj)
    {
        Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.AlbumLite, Zalsabex.Broker.Api.AlbumBase> ob = (Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.AlbumLite, Zalsabex.Broker.Api.AlbumBase>)obj;

        ob.Page -= new System.Action<Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.AlbumLite, Zalsabex.Broker.Api.AlbumBase>, int, System.Collections.Generic.IList<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.AlbumLite>>>(ev_Page);

        ob.DataChanged -= new System.Action<Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.AlbumLite, Zalsabex.Broker.Api.AlbumBase>>(ev_DataChanged);

    }

    /// <summary>
    /// Encodes a page delivery: the integer argument first, then the element list, which is written
    /// as a count followed by each element through PutObject. The result is sent under event id
    /// 234.
    /// </summary>
    public void ev_Page(Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.AlbumLite, Zalsabex.Broker.Api.AlbumBase> arg1, int arg2, System.Collections.Generic.IList<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.AlbumLite>> arg3)
    {
        using (System.IO.MemoryStream ms = new System.IO.MemoryStream()) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(arg2, (System.IO.Stream)ms);
            // The handle returned by BeginLengthPrefix must be passed to EndLengthPrefix after the
            // list is written, so the prefix is closed around exactly the count and the elements.
            int _change_notifier5 = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(ms);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(arg3.Count, (System.IO.Stream)ms);
            foreach (Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.AlbumLite> elem6 in arg3) {
                _cx.PutObject((object)elem6, (System.IO.Stream)ms, false);
            }

            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(ms, _change_notifier5);
            // The bytes are copied out with ToArray inside the using block, before the stream is
            // disposed.
            _cx.NotifyEvent(arg1, 234, ms.ToArray());
        }
    }

    /// <summary>
    /// A data change carries no payload, so EmptyBytes is sent under event id 236.
    /// </summary>
    public void ev_DataChanged(Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.AlbumLite, Zalsabex.Broker.Api.AlbumBase> obj)
    {
        _cx.NotifyEvent((object)obj, 236, Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes);
    }

    /// <summary>
    /// Arguments are read from r in a fixed order per method id, and each read advances pos. The
    /// operation then runs asynchronously, and its callback turns success into result bytes, or
    /// passes the failure through unchanged. An unknown id throws before any callback, so cb_result
    /// is never called for it.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.AlbumLite, Zalsabex.Broker.Api.AlbumBase> nob = (Zalsabex.Broker.Api.VirtualQuery<Zalsabex.Broker.Api.AlbumLite, Zalsabex.Broker.Api.AlbumBase>)obj;
        switch (methodid) {
        case 1209:
        {
            // A single integer argument for RetainPage. The matching ReleasePage call below takes
            // the same shape.
            int _index0 = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
            nob.RetainPage(_index0, delegate(Base.Result result) {
                if (result.IsSuccess) {
                    // Operations that return nothing still answer with EmptyBytes, so the caller
                    // always receives a success reply.
                    cb_result(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
                } else {
                    // Failures are wrapped as a byte-array result built from the original result
                    // rather than encoded, so no payload bytes are produced.
                    cb_result(new Base.Result<byte[]>(result));
                }
            }
            );
        }

        break;
        case 1210:
        {
            int _index1 = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
            nob.ReleasePage(_index1, delegate(Base.Result result) {
                if (result.IsSuccess) {
                    cb_result(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Base.Result<byte[]>(result));
                }
            }
            );
        }

        break;
        case 1211:
        {
            nob.GetSelected(delegate(Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.AlbumBase>> result) {
                if (result.IsSuccess) {
                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream()) {
                        int _change_notifier3 = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(ms);
                        // The selected albums are returned as a length-prefixed list: the count,
                        // then each AlbumBase written through PutObject.
                        Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(result.Value.Count, (System.IO.Stream)ms);
                        foreach (Zalsabex.Broker.Api.AlbumBase elem4 in result.Value) {
                            _cx.PutObject((object)elem4, (System.IO.Stream)ms, false);
                        }

                        Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(ms, _change_notifier3);
                        cb_result(new Base.Result<byte[]>(ms.ToArray()));
                    }
                } else {
                    cb_result(new Base.Result<byte[]>(result));
                }
            }
            );
        }

        break;
        case 1212:
        {
            nob.SelectAll(delegate(Base.Result result) {
                if (result.IsSuccess) {
                    cb_result(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Base.Result<byte[]>(result));
                }
            }
            );
        }

        break;
        case 1213:
        {
            nob.SelectNone(delegate(Base.Result result) {
                if (result.IsSuccess) {
                    cb_result(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Base.Result<byte[]>(result));
                }
            }
            );
        }

        break;
        case 1214:
        {
            // The argument list arrives as a leading integer, then an element count, then that
            // many elements read through GetObject. This is the same order ev_Page writes with
            // BeginLengthPrefix followed by the count.
            int _change_notifier134 = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
            System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.AlbumLite>> _index2;
            int _i135 = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
            // The capacity is bounded so that a large count in a short buffer cannot pre-allocate
            // a huge list. For example, a count of 1000000 with 30 bytes left starts at capacity
            // 30.
            System.Collections.Generic.List<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.AlbumLite>> _arg137 = new System.Collections.Generic.List<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.AlbumLite>>(BoundedCapacity(_i135, r, pos));
            for (int _i136 = 0; _i136 < _i135; _i136++) {
            var elem138 = (Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.AlbumLite>)_cx.GetObject(r, ref pos);
            _arg137.Add(elem138);
            }

            _index2 = _arg137;
            // Select receives the decoded list as an IEnumerable, and the reply follows the same
            // empty-bytes-or-failure pattern.
            nob.Select(_index2, delegate(Base.Result result) {
                if (result.IsSuccess) {
                    cb_result(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Base.Result<byte[]>(result));
                }
            }
            );
        }

        break;
        case 1215:
        {
            // Same list layout as the Select case. Only the target operation, Deselect, differs.
            int _change_notifier130 = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
            System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.AlbumLite>> _index3;
            int _i131 = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
            System.Collections.Generic.List<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.AlbumLite>> _arg133 = new System.Collections.Generic.List<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.AlbumLite>>(BoundedCapacity(_i131, r, pos));
            for (int _i132 = 0; _i132 < _i131; _i132++) {
            var elem134 = (Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.AlbumLite>)_cx.GetObject(r, ref pos);
            _arg133.Add(elem134);
            }

            _index3 = _arg133;
            nob.Deselect(_index3, delegate(Base.Result result) {
                if (result.IsSuccess) {
                    cb_result(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Base.Result<byte[]>(result));
                }
            }
            );
        }

        break;
        case 1216:
        {
            int _index4 = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
            nob.NumericIndexOf(_index4, delegate(Base.Result<int> result) {
                if (result.IsSuccess) {
                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream()) {
                        // The found index is written as a single integer, and an unsuccessful
                        // lookup returns the failure instead.
                        Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(result.Value, (System.IO.Stream)ms);
                        cb_result(new Base.Result<byte[]>(ms.ToArray()));
                    }
                } else {
                    cb_result(new Base.Result<byte[]>(result));
                }
            }
            );
        }

        break;
        case 1217:
        {
            // The search string is read first and the mode second. The mode integer is cast
            // directly to AlphaIndexOfMode, so any value that fits the enum's underlying type is
            // accepted without a range check.
            string _index5 = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
            Zalsabex.Broker.Api.AlphaIndexOfMode _index6 = (Zalsabex.Broker.Api.AlphaIndexOfMode)Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
            nob.AlphaIndexOf(_index5, _index6, delegate(Base.Result<int> result) {
                if (result.IsSuccess) {
                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream()) {
                        Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(result.Value, (System.IO.Stream)ms);
                        cb_result(new Base.Result<byte[]>(ms.ToArray()));
                    }
                } else {
                    cb_result(new Base.Result<byte[]>(result));
                }
            }
            );
        }

        break;
        case 1218:
        {
            int _change_notifier112 = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
            System.Collections.Generic.IList<System.Collections.Generic.IList<char>> _index7;
            int _i113 = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
            // Decodes a list of character lists. The outer and inner lists each use the
            // leading-integer, count, then items layout, and each inner list gets its own bounded
            // capacity.
            _index7 = new System.Collections.Generic.List<System.Collections.Generic.IList<char>>(BoundedCapacity(_i113, r, pos));
            for (int _i114 = 0; _i114 < _i113; _i114++) {
                // Each inner list consumes its own leading integer and count before its characters
                // are read with ReadChar.
                int _change_notifier115 = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                System.Collections.Generic.IList<char> _arg116;
                int _i117 = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                _arg116 = new System.Collections.Generic.List<char>(BoundedCapacity(_i117, r, pos));
                for (int _i118 = 0; _i118 < _i117; _i118++) {
                char elem119 = Zalsabex.Broker.Remoting.RemotingUtils.ReadChar(r, ref pos);
                _arg116.Add(elem119);
                }

                _index7.Add(_arg116);
            }

            nob.AlphaNavNextChars(_index7, delegate(Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.HistogramItem<char>>> result) {
                if (result.IsSuccess) {
                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream()) {
                        int _change_notifier120 = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(ms);
                        Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(result.Value.Count, (System.IO.Stream)ms);
                        // Each HistogramItem of char is written through PutObject inside a
                        // length-prefixed list, the same layout as the GetSelected result.
                        foreach (Zalsabex.Broker.Api.HistogramItem<char> elem121 in result.Value) {
                            _cx.PutObject((object)elem121, (System.IO.Stream)ms, false);
                        }

                        Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(ms, _change_notifier120);
                        cb_result(new Base.Result<byte[]>(ms.ToArray()));
                    }
                } else {
                    cb_result(new Base.Result<byte[]>(result));
                }
            }
            );
        }

        break;
        case 1219:
        {
            int _change_notifier122 = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
            System.Collections.Generic.IList<System.Collections.Generic.IList<char>> _index8;
            // Same nested character-list decoding as the AlphaNavNextChars case, but the result is
            // a single integer index.
            int _i123 = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
            _index8 = new System.Collections.Generic.List<System.Collections.Generic.IList<char>>(BoundedCapacity(_i123, r, pos));
            for (int _i124 = 0; _i124 < _i123; _i124++) {
                int _change_notifier125 = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                System.Collections.Generic.IList<char> _arg126;
                int _i127 = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                _arg126 = new System.Collections.Generic.List<char>(BoundedCapacity(_i127, r, pos));
                for (int _i128 = 0; _i128 < _i127; _i128++) {
                char elem129 = Zalsabex.Broker.Remoting.RemotingUtils.ReadChar(r, ref pos);
                _arg126.Add(elem129);
                }

                _index8.Add(_arg126);
            }

            nob.AlphaNavIndexOf(_index8, delegate(Base.Result<int> result) {
                if (result.IsSuccess) {
                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream()) {
                        Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(result.Value, (System.IO.Stream)ms);
                        cb_result(new Base.Result<byte[]>(ms.ToArray()));
                    }
                } else {
                    cb_result(new Base.Result<byte[]>(result));
                }
            }
            );
        }

        break;
        case 1220:
        {
            // Elements are read back through GetObject and cast to VirtualQueryElement of
            // AlbumLite. The boolean flag follows the element in the buffer.
            var _index9 = (Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.AlbumLite>)_cx.GetObject(r, ref pos);
            bool _index10 = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
            nob.SelectToggle(_index9, _index10, delegate(Base.Result result) {
                if (result.IsSuccess) {
                    cb_result(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Base.Result<byte[]>(result));
                }
            }
            );
        }

        break;
        case 1221:
        {
            var _index11 = (Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.AlbumLite>)_cx.GetObject(r, ref pos);
            // For SelectRange, the two range ends are read in order, start then end, followed by
            // the boolean flag.
            var _index12 = (Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.AlbumLite>)_cx.GetObject(r, ref pos);
            bool _index13 = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
            nob.SelectRange(_index11, _index12, _index13, delegate(Base.Result result) {
                if (result.IsSuccess) {
                    cb_result(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Base.Result<byte[]>(result));
                }
            }
            );
        }

        break;
        // Dispose runs synchronously and cb_result is not invoked, so this call produces no reply.
        case 1222:
            nob.Dispose();
            break;
        // Any id outside the handled set fails immediately with the numeric id in the message.
        default:
            throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }

}
