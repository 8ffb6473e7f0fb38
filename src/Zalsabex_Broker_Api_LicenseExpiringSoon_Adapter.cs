/*
 * Carries LicenseExpiringSoon's license id, type and expiration between objects and the tagged
 * remoting stream, writing only set fields and closing with tag 0. Populate maps incoming ids
 * through props and skips unknown ones.
 */
using System;
using System.IO;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

public class Zalsabex_Broker_Api_LicenseExpiringSoon_Adapter : ITypeAdapter {
	readonly IRemotingContext _cx;
	public Zalsabex_Broker_Api_LicenseExpiringSoon_Adapter(IRemotingContext cx) { _cx = cx; }

	public object Create(long oid) { return new LicenseExpiringSoon(); }

	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
		var value = (LicenseExpiringSoon)obj;
		int id;
		while ((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
			var pm = props[id];
			switch (pm.LocalId) {
			case 1:
				value.LicenseId = RemotingUtils.ReadString(r, ref pos);
				break;
			case 2:
				value.Type = RemotingUtils.ReadString(r, ref pos);
				break;
			case 3:
				// Expiration is read with the DateTime reader, so the stream must hold the
				// matching WriteDateTime encoding at this point.
				value.Expiration = RemotingUtils.ReadDateTime(r, ref pos);
				break;
			default:
				pm.Skip(r, ref pos);
				break;
			}
		}
	}

	public void Serialize(object obj, System.IO.Stream stream) {
		var value = (LicenseExpiringSoon)obj;
		if (value.LicenseId != null) {
			RemotingUtils.WriteFlexInt(1, stream);
			RemotingUtils.WriteString(value.LicenseId, stream);
		}
		if (value.Type != null) {
			RemotingUtils.WriteFlexInt(2, stream);
			RemotingUtils.WriteString(value.Type, stream);
		}
		// An Expiration equal to default(DateTime) is not written, so a reader sees no tag 3 and
		// leaves the field as it was.
		if (value.Expiration != default) {
			RemotingUtils.WriteFlexInt(3, stream);
			RemotingUtils.WriteDateTime(value.Expiration, stream);
		}
		RemotingUtils.WriteFlexInt(0, stream);
	}

	public void Bind(object obj) { }
	public void Unbind(object obj) { }
	public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result) {
		cb_result(Status.NotSupported);
	}
}
