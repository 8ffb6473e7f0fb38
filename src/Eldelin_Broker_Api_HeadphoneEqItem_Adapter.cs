/*
 * Connects HeadphoneEqItem objects with the remoting wire format. It makes proxies for remote
 * object ids, passes incoming property data on to those proxies, writes local objects as a tagged
 * field list and dispatches numbered method calls to a local instance. Each call answers only
 * through cb_result.
 */
using System;
using System.IO;
using Base;
using Eldelin.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker;
public class Eldelin_Broker_Api_HeadphoneEqItem_Adapter : Eldelin.Broker.Remoting.ITypeAdapter {
	private readonly IRemotingContext _cx;
	public Eldelin_Broker_Api_HeadphoneEqItem_Adapter(IRemotingContext cx) { _cx = cx; }
	public object Create(long oid) { 
		return new Eldelin_Broker_Api_HeadphoneEqItem_Proxy(_cx, oid);
	}
	public void Populate(Eldelin.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		// obj must be a proxy made by Create; any other type makes this cast throw
		// InvalidCastException.
		var o = (Eldelin_Broker_Api_HeadphoneEqItem_Proxy)obj;
		o.Populate(props, initial, r, ref pos);
	}
	public void Serialize(object obj, Stream stream) 
	{
		Eldelin.Broker.Api.HeadphoneEqItem o = (Eldelin.Broker.Api.HeadphoneEqItem)obj;

		// Each non-null property is written as its tag (1 to 7) followed by its value, and null
		// properties are left out entirely. Object values go through the context, while strings
		// are written directly.
		if (o.Vendors != null) {
			RemotingUtils.WriteFlexInt(1, stream);
			_cx.PutObject(o.Vendors, stream, false);
		}
		if (o.Products != null) {
			RemotingUtils.WriteFlexInt(2, stream);
			_cx.PutObject(o.Products, stream, false);
		}
		if (o.SelectedPreset != null) {
			RemotingUtils.WriteFlexInt(3, stream);
			_cx.PutObject(o.SelectedPreset, stream, false);
		}
		if (o.UpdatedPreset != null) {
			RemotingUtils.WriteFlexInt(4, stream);
			_cx.PutObject(o.UpdatedPreset, stream, false);
		}
		if (o.BaseUrl != null) {
			RemotingUtils.WriteFlexInt(5, stream);
			RemotingUtils.WriteString(o.BaseUrl, stream);
		}
		if (o.CustomUrl != null) {
			RemotingUtils.WriteFlexInt(6, stream);
			RemotingUtils.WriteString(o.CustomUrl, stream);
		}
		if (o.LoadStatus != null) {
			RemotingUtils.WriteFlexInt(7, stream);
			RemotingUtils.WriteString(o.LoadStatus, stream);
		}

		// Tag 0 closes the field list, which is why no property uses tag 0.
		RemotingUtils.WriteFlexInt(0, stream);
	}
	public void Bind (object obj) 
	{ 
	}
	public void Unbind (object obj) 
	{ 
	}
	/// <summary>
	/// Arguments are read from r starting at pos, in the order the target method takes them, and
	/// pos is moved past them.
	/// </summary>
	public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result) 
	{
		Eldelin.Broker.Api.HeadphoneEqItem o = (Eldelin.Broker.Api.HeadphoneEqItem)obj;
		switch (methodid) {
			case 436: {
				var preset = (Eldelin.Broker.Api.OHDPreset)_cx.GetObject(r, ref pos);
				// On success an empty byte array is sent, since SetPreset returns no value. A
				// failed Result is wrapped into the byte-array result instead.
				o.SetPreset(preset, delegate (Result result){
					if (result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			}
			case 437: {
				var fileName = RemotingUtils.ReadString(r, ref pos);
				o.ExportToParametricEQ(fileName, delegate (Result result){
					if (result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			}
			case 438: {
				// Load takes no arguments, so nothing is read from r and pos stays where it was.
				o.Load(delegate (Result result){
					if (result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			}
			case 439: {
				var url = RemotingUtils.ReadString(r, ref pos);
				o.SetCustomUrl(url, delegate (Result result){
					if (result.IsSuccess) {
						cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Result<byte[]>(result));
					}
				});
				break;
			}
			// An id not handled above throws here and never reaches cb_result.
			default: throw new Eldelin.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
		}
	}
}
