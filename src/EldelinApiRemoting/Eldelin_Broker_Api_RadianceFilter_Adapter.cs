/*
 * Converts broker RadianceFilter values to and from the remoting wire format. Serialize turns a
 * local filter into a stream of numbered fields ended by tag 0. Create and Populate build and fill
 * a proxy that stands for a remote filter identified by oid. Call dispatches incoming method ids,
 * and this type accepts none. The remoting context passed at construction is kept and handed to
 * each proxy.
 */
using System;
using System.IO;

using Base;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;
using Eldelin.Broker.Api;


public class Eldelin_Broker_Api_RadianceFilter_Adapter : ITypeAdapter {
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_RadianceFilter_Adapter(IRemotingContext cx) {
        _cx   = cx;
    }


    /// <summary>
    /// Each call returns a new proxy that shares the adapter's context; proxies are not cached by
    /// oid here.
    /// </summary>
    public object Create(long oid) {
        return new Eldelin_Broker_Api_RadianceFilter_Proxy(_cx, oid);
    }


    /// <summary>
    /// obj must be a proxy made by Create, or the cast throws; the proxy reads from r starting at
    /// pos and advances pos.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        Eldelin_Broker_Api_RadianceFilter_Proxy _this = (Eldelin_Broker_Api_RadianceFilter_Proxy)obj;
        _this.Populate(props, initial, r, ref pos);
    }


    /// <summary>
    /// Each field is written as its number and then its value, and only when the value differs from
    /// null or the type's default. For example, a filter with only FilterId set yields tag 1, then
    /// the string, then tag 0.
    /// </summary>
    public void Serialize(object obj, Stream stream) {
        Zalsabex.Broker.Api.RadianceFilter _this = (Zalsabex.Broker.Api.RadianceFilter)obj;

        if (_this.FilterId != null)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
        if (_this.FilterId != null)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(_this.FilterId, stream);

        if (_this.MeasureTimestamp != default(DateTime))
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
        if (_this.MeasureTimestamp != default(DateTime))
            Zalsabex.Broker.Remoting.RemotingUtils.WriteDateTime(_this.MeasureTimestamp, stream);

        if (_this.EndpointDisplayName != null)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
        if (_this.EndpointDisplayName != null)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(_this.EndpointDisplayName, stream);

        if (_this.BrokerDisplayName != null)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
        if (_this.BrokerDisplayName != null)
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(_this.BrokerDisplayName, stream);

        if (_this.EndpointId != default(System.Sooid))
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
        if (_this.EndpointId != default(System.Sooid))
            Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(_this.EndpointId, stream);

        if (_this.BrokerId != default(Guid))
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream);
        if (_this.BrokerId != default(Guid))
            Zalsabex.Broker.Remoting.RemotingUtils.WriteGuid(_this.BrokerId, stream);

        // Tag 0 closes the field list, so the end of the object is marked even when every field
        // was skipped.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }


    public void Bind(object obj) {
    }


    public void Unbind(object obj) {
    }


    /// <summary>
    /// No method ids are defined for filters, so every id reaches the default branch and throws.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result) {
        Zalsabex.Broker.Api.RadianceFilter _this = (Zalsabex.Broker.Api.RadianceFilter)obj;
        switch(methodid) {
            default:
                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
