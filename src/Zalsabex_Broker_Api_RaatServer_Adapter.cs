/*
 * Maps a RaatServer between its wire form and objects for remoting. Receiving code gets a proxy
 * from Create and fills it through Populate; Serialize writes the server's fields as tagged values
 * followed by a closing tag 0. Call handles just one remote method.
 */
using Zalsabex.Broker.Remoting;
using System;

public class Zalsabex_Broker_Api_RaatServer_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {

	/// <summary>
	/// Shared context: every proxy gets it, and Serialize writes the Devices object through it.
	/// </summary>
	private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

	public Zalsabex_Broker_Api_RaatServer_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
		_cx = cx;
	}

	public object Create(long oid) {
		return new Eldelin_Broker_Api_RaatServer_Proxy(_cx, oid);
	}

	public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
		var h = (Eldelin_Broker_Api_RaatServer_Proxy) obj;
		h.Populate(props, initial, r, ref pos);
	}

	/// <summary>
	/// Each field is written as its tag and value, and only when it is not null, zero or the
	/// default Guid. An empty server therefore comes out as the closing tag 0 alone.
	/// </summary>
	public void Serialize(object obj, System.IO.Stream stream) {
		var h = (Zalsabex.Broker.Api.RaatServer) obj;
		if((h.IPAddress != null)) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.IPAddress, stream);
		}
		if((h.MachineName != null)) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.MachineName, stream);
		}
		if((h.OSVersion != null)) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.OSVersion, stream);
		}
		if((h.Vendor != null)) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.Vendor, stream);
		}
		if((h.Model != null)) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.Model, stream);
		}
		if(h.MachineId != default(System.Guid)) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteGuid(h.MachineId, stream);
		}
		if((h.ConfigVersion != 0)) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(7, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.ConfigVersion, stream);
		}
		if((h.RaatVersion != null)) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(8, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.RaatVersion, stream);
		}
		// The device collection is written as one nested object through the context, not element
		// by element.
		if((h.Devices != null)) {
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(9, stream);
			_cx.PutObject(h.Devices, stream, false);
		}
		Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
	}

	public void Bind(object obj) {}

	public void Unbind(object obj) {}

	/// <summary>
	/// Only id 318 (Refresh) is known; success replies with an empty byte array, failure passes the
	/// error on, and any other id throws MissingMethodException.
	/// </summary>
	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) {
		var k = (Zalsabex.Broker.Api.RaatServer) obj;
		switch (methodid) {
		case 318:
			k.Refresh(
				(Base.Result result) => {
					if (result.IsSuccess) {
						cb_result(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
					}
					else {
						cb_result(new Base.Result<byte[]>(result));
					}
				}
			);
			break;
		default:
			throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
		}
	}
}
