// ------------------------------------------------------------------
//
//  DON'T EDIT THIS FILE - IT'S GENERATED
//
// ------------------------------------------------------------------

#region Using

using System;
using System.IO;
using System.Collections.Generic;
using Zalsabex.Broker.Remoting;

#pragma warning disable 0169, 1591

#endregion

/// <summary>
/// Connects VirtualQuery&lt;TrackLite, TrackBase&gt; objects to one client's remoting context.
/// Outbound, Serialize writes Count, SelectedCount and Sections as tagged fields, and Bind
/// subscribes ev_Page and ev_DataChanged so that Page and DataChanged events become NotifyEvent
/// messages. Inbound, Call reads a method's arguments from r at pos according to a numeric method
/// id. It then invokes the matching query operation and turns that operation's asynchronous Result
/// into bytes passed to cb_result. Bind and Unbind must be paired on the same adapter instance so
/// that the handlers removed are the ones that were added.
/// </summary>
public class Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
    /// <summary>
    /// Instantiates a new type adapter specific to one client.
    /// </summary>
    /// <param name="cx">remoting context</param>
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    /// <summary>
    /// The context is kept for the adapter's lifetime; every proxy, event notification and object
    /// read or written goes through it.
    /// </summary>
    public Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___Adapter(
      Zalsabex.Broker.Remoting.IRemotingContext cx) {
        _cx = cx;
    }

    /// <summary>
    /// Each call makes a new proxy for the given oid over the shared context.
    /// </summary>
    public object Create(long oid) {
        return new Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___Proxy(_cx, oid);
    }

    /// <summary>
    /// obj must be a proxy made by this adapter; any other type fails the cast with
    /// InvalidCastException. Decoding advances pos past the bytes consumed.
    /// </summary>
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        var objp = (Eldelin_Broker_Api_VirtualQuery__Eldelin_Broker_Api_TrackLite__Eldelin_Broker_Api_TrackBase___Proxy)obj;
        objp.Populate(props, initial, r, ref pos);
    }

    /// <summary>
    /// Tags 1 to 3 mark Count, SelectedCount and Sections, and tag 0 ends the record; zero counts
    /// and a null Sections are skipped. For Count 0, SelectedCount 5 and Sections null, the output
    /// is tag 2, the integer 5, then tag 0.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream) {
        var o = (global::Zalsabex.Broker.Api.VirtualQuery<global::Zalsabex.Broker.Api.TrackLite, global::Zalsabex.Broker.Api.TrackBase>)obj;

        // one of the following lines will error if the property is not retained
        if (o.Count != default(int)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(o.Count, stream);
        }
        if (o.SelectedCount != default(int)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(o.SelectedCount, stream);
        }
        if (o.Sections != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
            _cx.PutObject(o.Sections, stream, false);
        }

        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj) {
        var o = (global::Zalsabex.Broker.Api.VirtualQuery<global::Zalsabex.Broker.Api.TrackLite, global::Zalsabex.Broker.Api.TrackBase>)obj;
        // The handlers are instance methods, so Unbind only removes them when called on this same
        // adapter. A second Bind without an Unbind would subscribe them twice and send each event
        // twice.
        o.Page += ev_Page;
        o.DataChanged += ev_DataChanged;
    }

    public void Unbind(object obj) {
        var o = (global::Zalsabex.Broker.Api.VirtualQuery<global::Zalsabex.Broker.Api.TrackLite, global::Zalsabex.Broker.Api.TrackBase>)obj;
        o.Page -= ev_Page;
        o.DataChanged -= ev_DataChanged;
    }

    /// <summary>
    /// The payload holds the page number arg2, then a block with the element count and each element
    /// written through the context. arg1 is the query the notification is attached to.
    /// </summary>
    public void ev_Page(global::Zalsabex.Broker.Api.VirtualQuery<global::Zalsabex.Broker.Api.TrackLite, global::Zalsabex.Broker.Api.TrackBase> arg1, int arg2, System.Collections.Generic.IList<global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.TrackLite>> arg3) {
        using (var resultStream = new MemoryStream()) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(arg2, resultStream);
            // The count and the elements are written between BeginLengthPrefix and EndLengthPrefix
            // so that they form one prefixed block; the page number stays outside it.
            var resultLengthPrefix = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(resultStream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(arg3.Count, resultStream);
            foreach (var d in arg3) {
                _cx.PutObject(d, resultStream, false);
            }
            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(resultStream, resultLengthPrefix);
            _cx.NotifyEvent(arg1, 222, resultStream.ToArray());
        }
    }

    public void ev_DataChanged(global::Zalsabex.Broker.Api.VirtualQuery<global::Zalsabex.Broker.Api.TrackLite, global::Zalsabex.Broker.Api.TrackBase> obj) {
        // The event carries no values besides the query, so the shared empty array is sent instead
        // of building a stream.
        var resultBytes = Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes;
        _cx.NotifyEvent(obj, 224, resultBytes);
    }

    /// <summary>
    /// Bounds list preallocation by the bytes left in r, so a large declared size cannot reserve
    /// more than that. For size 1000000, r.Length 50 and pos 20, the capacity is 30, and a negative
    /// size gives 0. The list still grows if more elements are read.
    /// </summary>
    private static int InitialCapacity(int size, byte[] r, int pos) {
        return Math.Max(0, Math.Min(size, r.Length - pos));
    }

    /// <summary>
    /// Arguments are read from r in the order the client wrote them, and each read moves pos
    /// forward, so reordering the reads in a case shifts every later value. Replies go through
    /// cb_result from inside the operation's callback, which may run after Call returns. Operations
    /// without a value reply with EmptyBytes on success, and a failure passes the original Result
    /// through.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) {
        var o = (global::Zalsabex.Broker.Api.VirtualQuery<global::Zalsabex.Broker.Api.TrackLite, global::Zalsabex.Broker.Api.TrackBase>)obj;
        switch (methodid) {
        case 1167: {
            var arg1 = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
            // The page number is the only argument.
            o.RetainPage(arg1, (Base.Result result) => {
                if( result.IsSuccess ) {
                    cb_result(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Base.Result<byte[]>(result));
                }
            }
            );
        }
        break;
        case 1168: {
            var arg1 = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
            // Same shape as RetainPage, but calls ReleasePage.
            o.ReleasePage(arg1, (Base.Result result) => {
                if( result.IsSuccess ) {
                    cb_result(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Base.Result<byte[]>(result));
                }
            }
            );
        }
        break;
        case 1169: {
            // The selected items are written in the same form as the Page event's list, a prefixed
            // block with the count followed by each item, but without a page number before it.
            o.GetSelected((Base.Result<IList<global::Zalsabex.Broker.Api.TrackBase>> result) => {
                if( result.IsSuccess ) {
                    using (var resultStream = new MemoryStream()) {
                        var resultLengthPrefix = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(resultStream);
                        Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(result.Value.Count, resultStream);
                        foreach (var d in result.Value) {
                            _cx.PutObject(d, resultStream, false);
                        }
                        Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(resultStream, resultLengthPrefix);
                        cb_result(new Base.Result<byte[]>(resultStream.ToArray()));
                    }
                } else {
                    cb_result(new Base.Result<byte[]>(result));
                }
            }
            );
        }
        break;
        case 1170: {
            // SelectAll and SelectNone take no arguments, so nothing is read from r and pos is
            // left unchanged.
            o.SelectAll((Base.Result result) => {
                if( result.IsSuccess ) {
                    cb_result(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Base.Result<byte[]>(result));
                }
            }
            );
        }
        break;
        case 1171: {
            o.SelectNone((Base.Result result) => {
                if( result.IsSuccess ) {
                    cb_result(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Base.Result<byte[]>(result));
                }
            }
            );
        }
        break;
        case 1172: {
            // The leading integer is read only to move pos past it. The list size comes from the
            // next integer, and a size of zero or less leaves the list empty.
            Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
            int sizeArg1 = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
            var arg1 = new global::System.Collections.Generic.List<global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.TrackLite>>(InitialCapacity(sizeArg1, r, pos));
            for( int idArg1 = 0; idArg1 < sizeArg1; idArg1++ ) {
                // Each element is decoded by the context and cast; an object of another type
                // throws InvalidCastException before Select runs.
                var el = (global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.TrackLite>)_cx.GetObject(r, ref pos);
                arg1.Add(el);
            }
            // The whole list is decoded before Select is invoked, so a decoding failure throws
            // before the operation is reached.
            o.Select(arg1, (Base.Result result) => {
                if( result.IsSuccess ) {
                    cb_result(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Base.Result<byte[]>(result));
                }
            }
            );
        }
        break;
        case 1173: {
            // Same list decoding as the Select case, here for Deselect.
            Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
            int sizeArg1 = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
            var arg1 = new global::System.Collections.Generic.List<global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.TrackLite>>(InitialCapacity(sizeArg1, r, pos));
            for( int idArg1 = 0; idArg1 < sizeArg1; idArg1++ ) {
                var el = (global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.TrackLite>)_cx.GetObject(r, ref pos);
                arg1.Add(el);
            }
            o.Deselect(arg1, (Base.Result result) => {
                if( result.IsSuccess ) {
                    cb_result(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Base.Result<byte[]>(result));
                }
            }
            );
        }
        break;
        case 1174: {
            var arg1 = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
            o.NumericIndexOf(arg1, (Base.Result<int> result) => {
                if( result.IsSuccess ) {
                    using (var resultStream = new MemoryStream()) {
                        // The index is returned as a single integer, with no length prefix.
                        Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(result.Value, resultStream);
                        cb_result(new Base.Result<byte[]>(resultStream.ToArray()));
                    }
                } else {
                    cb_result(new Base.Result<byte[]>(result));
                }
            }
            );
        }
        break;
        case 1175: {
            var arg1 = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
            // The mode arrives as an integer and is cast to AlphaIndexOfMode with no range check,
            // so an undefined value reaches AlphaIndexOf unchanged.
            var arg2 = (global::Zalsabex.Broker.Api.AlphaIndexOfMode)Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
            o.AlphaIndexOf(arg1, arg2, (Base.Result<int> result) => {
                if( result.IsSuccess ) {
                    using (var resultStream = new MemoryStream()) {
                        Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(result.Value, resultStream);
                        cb_result(new Base.Result<byte[]>(resultStream.ToArray()));
                    }
                } else {
                    cb_result(new Base.Result<byte[]>(result));
                }
            }
            );
        }
        break;
        case 1176: {
            // Decodes a list of char lists. The outer list has a skipped integer and a count; then
            // each inner list has its own skipped integer, count and chars. For the sequences "ab"
            // and "c", the counts read are 2, then 2 with chars a and b, then 1 with char c.
            Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
            int sizeArg1 = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
            var arg1 = new global::System.Collections.Generic.List<global::System.Collections.Generic.IList<char>>(InitialCapacity(sizeArg1, r, pos));
            for( int idArg1 = 0; idArg1 < sizeArg1; idArg1++ ) {
                Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                int sizeArg2 = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                var lst = new global::System.Collections.Generic.List<global::System.Char>(InitialCapacity(sizeArg2, r, pos));
                for( int idArg2 = 0; idArg2 < sizeArg2; idArg2++ ) {
                    var val = Zalsabex.Broker.Remoting.RemotingUtils.ReadChar(r, ref pos);
                    lst.Add(val);
                }
                arg1.Add(lst);
            }
            // The histogram items are returned in the same prefixed count-then-items form as in
            // GetSelected.
            o.AlphaNavNextChars(arg1, (Base.Result<IList<global::Zalsabex.Broker.Api.HistogramItem<char>>> result) => {
                if( result.IsSuccess ) {
                    using (var resultStream = new MemoryStream()) {
                        var resultLengthPrefix = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(resultStream);
                        Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(result.Value.Count, resultStream);
                        foreach (var d in result.Value) {
                            _cx.PutObject(d, resultStream, false);
                        }
                        Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(resultStream, resultLengthPrefix);
                        cb_result(new Base.Result<byte[]>(resultStream.ToArray()));
                    }
                } else {
                    cb_result(new Base.Result<byte[]>(result));
                }
            }
            );
        }
        break;
        case 1177: {
            Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
            int sizeArg1 = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
            var arg1 = new global::System.Collections.Generic.List<global::System.Collections.Generic.IList<char>>(InitialCapacity(sizeArg1, r, pos));
            for( int idArg1 = 0; idArg1 < sizeArg1; idArg1++ ) {
                // The inner lists use the same layout as in AlphaNavNextChars; only the reply
                // differs, which is a single integer.
                Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                int sizeArg2 = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                var lst = new global::System.Collections.Generic.List<global::System.Char>(InitialCapacity(sizeArg2, r, pos));
                for( int idArg2 = 0; idArg2 < sizeArg2; idArg2++ ) {
                    var val = Zalsabex.Broker.Remoting.RemotingUtils.ReadChar(r, ref pos);
                    lst.Add(val);
                }
                arg1.Add(lst);
            }
            o.AlphaNavIndexOf(arg1, (Base.Result<int> result) => {
                if( result.IsSuccess ) {
                    using (var resultStream = new MemoryStream()) {
                        Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(result.Value, resultStream);
                        cb_result(new Base.Result<byte[]>(resultStream.ToArray()));
                    }
                } else {
                    cb_result(new Base.Result<byte[]>(result));
                }
            }
            );
        }
        break;
        case 1178: {
            // The element is read before the boolean, matching the order in which the client
            // writes them.
            var arg1 = (global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.TrackLite>)_cx.GetObject(r, ref pos);
            var arg2 = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
            o.SelectToggle(arg1, arg2, (Base.Result result) => {
                if( result.IsSuccess ) {
                    cb_result(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Base.Result<byte[]>(result));
                }
            }
            );
        }
        break;
        case 1179: {
            // Both range endpoints are read through the context before the flag.
            var arg1 = (global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.TrackLite>)_cx.GetObject(r, ref pos);
            var arg2 = (global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.TrackLite>)_cx.GetObject(r, ref pos);
            var arg3 = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
            o.SelectRange(arg1, arg2, arg3, (Base.Result result) => {
                if( result.IsSuccess ) {
                    cb_result(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
                } else {
                    cb_result(new Base.Result<byte[]>(result));
                }
            }
            );
        }
        break;
        case 1180: {
            // Dispose runs synchronously and cb_result is never called, so this id produces no
            // reply.
            o.Dispose();
        }
        break;
        default: {
            // Any id outside 1167 to 1180 ends here.
            throw new Zalsabex.Broker.Remoting.MissingMethodException(string.Concat("unknown method id: ", methodid.ToString()));
        }
        }
    }
}

#pragma warning restore 0169, 1591
