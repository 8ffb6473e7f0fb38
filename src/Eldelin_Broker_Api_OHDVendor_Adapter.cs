/*
 * Connects OHDVendor objects with the remoting layer. It makes proxies from object ids, forwards
 * property updates to them and writes a local vendor as a tagged field list ending in tag 0. The
 * type exposes no remote methods, and binding and unbinding have no effect.
 */
using System;
using System.IO;
using Base;
using Eldelin.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker;
public class Eldelin_Broker_Api_OHDVendor_Adapter : Eldelin.Broker.Remoting.ITypeAdapter {
	private readonly IRemotingContext _cx;
	public Eldelin_Broker_Api_OHDVendor_Adapter(IRemotingContext cx) { _cx = cx; }
	public object Create(long oid) { 
		return new Eldelin_Broker_Api_OHDVendor_Proxy(_cx, oid);
	}
	public void Populate(Eldelin.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		// This cast fails for anything other than a proxy made by Create.
		var o = (Eldelin_Broker_Api_OHDVendor_Proxy)obj;
		o.Populate(props, initial, r, ref pos);
	}
	public void Serialize(object obj, Stream stream) 
	{
		Eldelin.Broker.Api.OHDVendor o = (Eldelin.Broker.Api.OHDVendor)obj;

		// Tags 1 to 4 carry strings and tags 5 to 7 carry objects written through the context. A
		// null property writes neither its tag nor its value.
		if (o.VendorId != null) {
			RemotingUtils.WriteFlexInt(1, stream);
			RemotingUtils.WriteString(o.VendorId, stream);
		}
		if (o.Name != null) {
			RemotingUtils.WriteFlexInt(2, stream);
			RemotingUtils.WriteString(o.Name, stream);
		}
		if (o.OfficialName != null) {
			RemotingUtils.WriteFlexInt(3, stream);
			RemotingUtils.WriteString(o.OfficialName, stream);
		}
		if (o.Blurb != null) {
			RemotingUtils.WriteFlexInt(4, stream);
			RemotingUtils.WriteString(o.Blurb, stream);
		}
		if (o.Logo != null) {
			RemotingUtils.WriteFlexInt(5, stream);
			_cx.PutObject(o.Logo, stream, false);
		}
		if (o.Products != null) {
			RemotingUtils.WriteFlexInt(6, stream);
			_cx.PutObject(o.Products, stream, false);
		}
		if (o.AllPresets != null) {
			RemotingUtils.WriteFlexInt(7, stream);
			_cx.PutObject(o.AllPresets, stream, false);
		}

		// Tag 0 is the terminator, so a vendor whose properties are all null is sent as this
		// single tag.
		RemotingUtils.WriteFlexInt(0, stream);
	}
	/// <summary>
	/// Bind and Unbind do nothing for this type, so the order of calls to them does not matter.
	/// </summary>
	public void Bind (object obj) 
	{ 
	}
	public void Unbind (object obj) 
	{ 
	}
	public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result) 
	{
		Eldelin.Broker.Api.OHDVendor o = (Eldelin.Broker.Api.OHDVendor)obj;

		// No method ids are handled, so every Call throws MissingMethodException and cb_result is
		// never invoked.
		switch (methodid) {
			default: throw new Eldelin.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
		}
	}
}
