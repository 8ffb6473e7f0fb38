/*
 * Connects an MQA element type to broker remoting. The proxy is created and populated through the
 * shared context. Serialize writes up to six optional fields, each as a tag followed by its value,
 * and ends with tag 0. Bind and Unbind are no-ops, and Call throws for every method id.
 */
using System;

using Base;
using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;
using Eldelin.Broker.Api;

public class Eldelin_Broker_Api_MQASignalPathElement_Adapter : ITypeAdapter
{
	private readonly IRemotingContext _cx;
	public Eldelin_Broker_Api_MQASignalPathElement_Adapter(IRemotingContext cx)
	{
		_cx = cx;
	}
	public object Create(long oid)
	{
		return new Eldelin_Broker_Api_MQASignalPathElement_Proxy(_cx, oid);
	}
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		var ob = (Eldelin_Broker_Api_MQASignalPathElement_Proxy)obj;
		ob.Populate(props, initial, r, ref pos);
	}
	public void Serialize(object obj, System.IO.Stream stream)
	{
		var ob = (MQASignalPathElement)obj;

		if (ob.Subtype != null)
		{
			// Tags 1 to 3 carry Subtype, LightState and OriginalSampleRate as strings. Each is
			// written only when it is non-null, so OriginalSampleRate travels as text.
			RemotingUtils.WriteFlexInt(1, stream);
			RemotingUtils.WriteString(ob.Subtype, stream);
		}

		if (ob.LightState != null)
		{
			RemotingUtils.WriteFlexInt(2, stream);
			RemotingUtils.WriteString(ob.LightState, stream);
		}

		if (ob.OriginalSampleRate != null)
		{
			RemotingUtils.WriteFlexInt(3, stream);
			RemotingUtils.WriteString(ob.OriginalSampleRate, stream);
		}

		if (ob.OutputSampleRate != null)
		{
			RemotingUtils.WriteFlexInt(4, stream);
			// Tags 4 and 5 carry the nullable output sample rate and bit depth through the
			// optional-integer writer.
			RemotingUtils.WriteOptionalInteger(ob.OutputSampleRate, stream);
		}

		if (ob.OutputBitsPerSample != null)
		{
			RemotingUtils.WriteFlexInt(5, stream);
			RemotingUtils.WriteOptionalInteger(ob.OutputBitsPerSample, stream);
		}

		if (ob.OutputHasMQASignalling != null)
		{
			RemotingUtils.WriteFlexInt(6, stream);
			// Tag 6 carries the nullable signalling flag through the optional-boolean writer. When
			// it is null, the flag is left out entirely rather than sent as false.
			RemotingUtils.WriteOptionalBoolean(ob.OutputHasMQASignalling, stream);
		}

		// For example, if only OutputSampleRate is set, the stream holds tag 4, the integer, and
		// then this closing 0.
		RemotingUtils.WriteFlexInt(0, stream);
	}
	public void Bind(object obj)
	{
	}
	public void Unbind(object obj)
	{
	}
	public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
	{
		var ob = (MQASignalPathElement)obj;
		switch (methodid)
		{
		default:
			throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
		}
	}
}
