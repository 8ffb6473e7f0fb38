/*
 * Connects the profile type with the remoting layer. It makes proxies from object ids, forwards
 * property updates to them and serializes a single optional Name field. No remote methods are
 * exposed.
 */
using System;
using System.IO;
using Base;
using Eldelin.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker;
public class Eldelin_Broker_Api_SonarworksSRProfile_Adapter : Eldelin.Broker.Remoting.ITypeAdapter {
	private readonly IRemotingContext _cx;
	public Eldelin_Broker_Api_SonarworksSRProfile_Adapter(IRemotingContext cx) { _cx = cx; }
	public object Create(long oid) { 
		return new Eldelin_Broker_Api_SonarworksSRProfile_Proxy(_cx, oid);
	}
	public void Populate(Eldelin.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		var o = (Eldelin_Broker_Api_SonarworksSRProfile_Proxy)obj;
		o.Populate(props, initial, r, ref pos);
	}
	public void Serialize(object obj, Stream stream) 
	{
		Eldelin.Broker.Api.SonarworksSRProfile o = (Eldelin.Broker.Api.SonarworksSRProfile)obj;

		// Name uses tag 1. When Name is null, only the terminating tag 0 is written.
		if (o.Name != null) {
			RemotingUtils.WriteFlexInt(1, stream);
			RemotingUtils.WriteString(o.Name, stream);
		}

		RemotingUtils.WriteFlexInt(0, stream);
	}
	public void Bind (object obj) 
	{ 
	}
	public void Unbind (object obj) 
	{ 
	}
	public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result) 
	{
		Eldelin.Broker.Api.SonarworksSRProfile o = (Eldelin.Broker.Api.SonarworksSRProfile)obj;

		// With no cases, every method id throws MissingMethodException before cb_result is used.
		switch (methodid) {
			default: throw new Eldelin.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
		}
	}
}
