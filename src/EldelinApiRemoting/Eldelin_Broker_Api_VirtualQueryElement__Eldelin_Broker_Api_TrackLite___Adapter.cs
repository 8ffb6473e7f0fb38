// ------------------------------------------------------------------
//
//  DON'T EDIT THIS FILE - IT'S GENERATED
//
// ------------------------------------------------------------------

#region Using

using System;
using System.IO;
using Zalsabex.Broker.Remoting;

#pragma warning disable 0169, 1591

#endregion

/// <summary>
/// Bridges one client's remoting context and VirtualQueryElement&lt;TrackLite&gt; objects. Create
/// builds a proxy for a remote object id, and Populate hands incoming property bytes to that proxy.
/// Serialize writes a local element's IsSelected and Data as numbered fields. No event handlers are
/// attached and no method ids are dispatched.
/// </summary>
public class Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_TrackLite___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
    /// <summary>
    /// Instantiates a new type adapter specific to one client.
    /// </summary>
    /// <param name="cx">remoting context</param>
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_TrackLite___Adapter(
      Zalsabex.Broker.Remoting.IRemotingContext cx) {
        _cx = cx;
    }

    /// <summary>
    /// The proxy is given this adapter's context, so it talks to the same client as the adapter
    /// that made it.
    /// </summary>
    public object Create(long oid) {
        return new Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_TrackLite___Proxy(_cx, oid);
    }

    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        var objp = (Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_TrackLite___Proxy)obj;
        objp.Populate(props, initial, r, ref pos);
    }

    /// <summary>
    /// Each field is written as a tag followed by its value, and a tag of 0 ends the record. A
    /// field holding its default (false or null) is left out, so a reader must treat a missing tag
    /// as the default.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream) {
        var o = (global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.TrackLite>)obj;

        // one of the following lines will error if the property is not retained
        if (o.IsSelected != default(bool)) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(o.IsSelected, stream);
        }
        if (o.Data != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(o.Data, stream, false);
        }

        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj) {
    }

    public void Unbind(object obj) {
    }

    /// <summary>
    /// No case is listed, so every method id ends in MissingMethodException.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) {
        var o = (global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.TrackLite>)obj;
        switch (methodid) {
        default: {
            throw new Zalsabex.Broker.Remoting.MissingMethodException(string.Concat("unknown method id: ", methodid.ToString()));
        }
        }
    }
}

#pragma warning restore 0169, 1591
